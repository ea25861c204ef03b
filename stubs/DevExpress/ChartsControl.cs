// Stands in for the DevExpress ChartControl: draws its series, axes, titles and annotations with GDI+.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.XtraCharts.Printing;

namespace DevExpress.XtraCharts
{
    public class ChartControl : Control, System.ComponentModel.ISupportInitialize
    {
        static readonly Color[] palette = { Color.SteelBlue, Color.OrangeRed, Color.ForestGreen, Color.Goldenrod, Color.MediumPurple, Color.Sienna, Color.DeepPink, Color.Teal };
        static readonly Font titleFont = new Font("Tahoma", 14f);
        readonly ToolTip tip = new ToolTip();
        string tipText;
        Rectangle plot;
        Point drag;
        bool dragging;

        public ChartControl()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            Series = new SeriesCollection(this);
            Titles = new ChartTitleCollection(this);
            AnnotationRepository = new AnnotationCollection(this);
        }

        public SeriesCollection Series { get; }
        public ChartTitleCollection Titles { get; }
        public AnnotationCollection AnnotationRepository { get; }
        public AnnotationCollection Annotations => AnnotationRepository;
        public Diagram Diagram { get; internal set; }
        public CrosshairOptions CrosshairOptions { get; } = new CrosshairOptions();
        public ChartOptionsPrint OptionsPrint { get; } = new ChartOptionsPrint();
        public SeriesBase SeriesTemplate { get; } = new SeriesBase();
        /// <summary>
        /// BeginInit and EndInit do nothing in this stub, unlike DevExpress, which holds back chart
        /// updates between them; here each collection change repaints at once unless that
        /// collection's own BeginUpdate/EndUpdate is used.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }

        public void RefreshData()
        {
            foreach (Series s in Series) s.stale = true;
            Invalidate();
        }

        /// <summary>
        /// Uses the WinForms PrintPreviewDialog with a landscape PrintDocument instead of the
        /// DevExpress preview; with SizeMode None the chart is drawn at the control's own size from
        /// the top-left of the page margins, and only Stretch fills the margin bounds.
        /// </summary>
        public void ShowPrintPreview()
        {
            var doc = new PrintDocument();
            doc.DefaultPageSettings.Landscape = true;
            doc.PrintPage += (s, e) =>
            {
                Rectangle m = e.MarginBounds;
                draw(e.Graphics, OptionsPrint.SizeMode == PrintSizeMode.Stretch ? m : new Rectangle(m.Location, Size));
            };
            using (var dlg = new PrintPreviewDialog { Document = doc }) dlg.ShowDialog(FindForm());
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e) => draw(e.Graphics, ClientRectangle);

        XYDiagram2D diagram => Diagram as XYDiagram2D;
        List<Axis2D> yAxes(XYDiagram2D d) { var l = new List<Axis2D> { d.axisY }; l.AddRange(d.secondary); return l; }
        Axis2D yAxisOf(Series s, XYDiagram2D d)
        {
            var a = (s.View as SwiftPlotSeriesViewBase)?.AxisY as SwiftPlotDiagramSecondaryAxisY;
            return a != null && d.secondary.Contains(a) ? a : d.axisY;
        }
        Color colorOf(Series s) => s.View.Color.IsEmpty ? palette[Series.IndexOf(s) % palette.Length] : s.View.Color;

        static void fit(Axis2D a, IEnumerable<double> vals, bool pad)
        {
            RangeBase w = a.WholeRange, v = a.VisualRange;
            if (w.Auto)
            {
                double lo = double.MaxValue, hi = double.MinValue;
                foreach (double x in vals) if (!double.IsNaN(x) && !double.IsInfinity(x)) { lo = Math.Min(lo, x); hi = Math.Max(hi, x); }
                if (lo > hi) { lo = 0; hi = 1; }
                if (lo == hi) { lo -= 1; hi += 1; }
                double m = pad ? (hi - lo) * 0.05 : 0;
                w.min = lo - m; w.max = hi + m;
            }
            if (v.Auto) { v.min = w.min; v.max = w.max; }
            if (!(v.max > v.min)) v.max = v.min + 1;
        }

        static double step(double span, int pixels, int spacing)
        {
            double raw = span / Math.Max(1, pixels / spacing), p = Math.Pow(10, Math.Floor(Math.Log10(raw))), f = raw / p;
            return (f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10) * p;
        }
        static IEnumerable<double> ticks(RangeBase r, double st)
        {
            for (double v = Math.Ceiling(r.min / st) * st; v <= r.max + st * 1e-9; v += st) yield return Math.Abs(v) < st * 1e-9 ? 0 : v;
        }
        static string fmt(double st) => "F" + Math.Max(0, Math.Min(10, (int)-Math.Floor(Math.Log10(st))));
        static float clamp(double v) => (float)Math.Max(-1e6, Math.Min(1e6, v));
        float px(Axis2D a, double v, Rectangle p) => clamp(p.Left + (v - a.VisualRange.min) / (a.VisualRange.max - a.VisualRange.min) * p.Width);
        float py(Axis2D a, double v, Rectangle p) => clamp(p.Bottom - (v - a.VisualRange.min) / (a.VisualRange.max - a.VisualRange.min) * p.Height);

        void draw(Graphics g, Rectangle r)
        {
            using (var b = new SolidBrush(BackColor)) g.FillRectangle(b, r);
            var center = new StringFormat { Alignment = StringAlignment.Center };
            foreach (ChartTitle t in Titles)
            {
                Font f = t.Font ?? titleFont;
                float h = g.MeasureString(t.Text, f).Height;
                using (var b = new SolidBrush(t.TextColor.IsEmpty ? Color.Black : t.TextColor)) g.DrawString(t.Text, f, b, new RectangleF(r.X, r.Y + 4, r.Width, h), center);
                r.Y += (int)h + 4; r.Height -= (int)h + 4;
            }
            XYDiagram2D d = diagram;
            if (d == null) return;
            var shown = Series.Where(s => s.Visible).ToList();
            if (shown.Count > 0)
            {
                int lh = Font.Height + 2, lw = (int)shown.Max(s => g.MeasureString(s.Name, Font).Width) + 30;
                for (int i = 0; i < shown.Count; i++)
                {
                    int y = r.Top + 8 + i * lh;
                    using (var pen = new Pen(colorOf(shown[i]), 2)) g.DrawLine(pen, r.Right - lw, y + lh / 2, r.Right - lw + 16, y + lh / 2);
                    g.DrawString(shown[i].Name, Font, Brushes.Black, r.Right - lw + 20, y);
                }
                r.Width -= lw + 4;
            }
            List<Axis2D> ys = yAxes(d);
            fit(d.axisX, shown.SelectMany(s => s.Points.Select(p => p.arg)), false);
            foreach (Axis2D a in ys) fit(a, shown.Where(s => yAxisOf(s, d) == a).SelectMany(s => s.Points.Select(p => p.value)), true);

            // Axis bands: primary Y on the left, secondary Y axes side by side on the right.
            Func<Axis2D, int> band = a =>
            {
                double st = step(a.VisualRange.max - a.VisualRange.min, r.Height, 40);
                Font lf = a.Label.Font ?? Font;
                int w = (int)Math.Max(g.MeasureString(a.VisualRange.min.ToString(fmt(st)), lf).Width, g.MeasureString(a.VisualRange.max.ToString(fmt(st)), lf).Width) + 8;
                return w + (a.Title.Visible ? (a.Title.Font ?? Font).Height + 6 : 0);
            };
            int left = band(d.axisY), right = ys.Skip(1).Sum(band) + 10;
            int bottom = (d.axisX.Label.Font ?? Font).Height + 10 + (d.axisX.Title.Visible ? (d.axisX.Title.Font ?? Font).Height + 6 : 0);
            var p = new Rectangle(r.Left + left, r.Top + 10, r.Width - left - right, r.Height - 10 - bottom);
            if (p.Width < 10 || p.Height < 10) return;
            plot = p;

            Axis2D ax = d.axisX;
            double sx = step(ax.VisualRange.max - ax.VisualRange.min, p.Width, 80);
            using (var lb = new SolidBrush(ax.Label.TextColor.IsEmpty ? Color.Black : ax.Label.TextColor))
                foreach (double v in ticks(ax.VisualRange, sx))
                {
                    float x = px(ax, v, p);
                    g.DrawLine(Pens.Gainsboro, x, p.Top, x, p.Bottom);
                    if (ax.Tickmarks.Visible) g.DrawLine(Pens.Gray, x, p.Bottom, x, p.Bottom + 4);
                    g.DrawString(v.ToString(fmt(sx)), ax.Label.Font ?? Font, lb, x, p.Bottom + 5, center);
                }
            if (ax.Title.Visible)
                using (var tb = new SolidBrush(ax.Title.TextColor.IsEmpty ? Color.Black : ax.Title.TextColor))
                    g.DrawString(ax.Title.Text, ax.Title.Font ?? Font, tb, p.Left + p.Width / 2, p.Bottom + (ax.Label.Font ?? Font).Height + 8, center);

            int edge = p.Right;
            for (int i = 0; i < ys.Count; i++)
            {
                Axis2D a = ys[i];
                bool primary = i == 0;
                int x0 = primary ? p.Left : edge, w = primary ? left : band(a);
                double st = step(a.VisualRange.max - a.VisualRange.min, p.Height, 40);
                Font lf = a.Label.Font ?? Font;
                var sf = new StringFormat { Alignment = primary ? StringAlignment.Far : StringAlignment.Near, LineAlignment = StringAlignment.Center };
                using (var pen = new Pen(a.Color.IsEmpty ? Color.Gray : a.Color))
                using (var lb = new SolidBrush(a.Label.TextColor.IsEmpty ? Color.Black : a.Label.TextColor))
                {
                    g.DrawLine(pen, x0, p.Top, x0, p.Bottom);
                    foreach (double v in ticks(a.VisualRange, st))
                    {
                        float y = py(a, v, p);
                        if (primary) g.DrawLine(Pens.Gainsboro, p.Left, y, p.Right, y);
                        g.DrawLine(pen, x0 - (primary ? 4 : 0), y, x0 + (primary ? 0 : 4), y);
                        g.DrawString(v.ToString(fmt(st)), lf, lb, primary ? x0 - 5 : x0 + 5, y, sf);
                    }
                }
                if (a.Title.Visible)
                {
                    Font tf = a.Title.Font ?? Font;
                    var state = g.Save();
                    g.TranslateTransform(primary ? r.Left + 2 : x0 + w - tf.Height - 6, p.Top + p.Height / 2f);
                    g.RotateTransform(primary ? -90 : 90);
                    using (var tb = new SolidBrush(a.Title.TextColor.IsEmpty ? Color.Black : a.Title.TextColor))
                        g.DrawString(a.Title.Text, tf, tb, 0, primary ? 0 : -tf.Height, center);
                    g.Restore(state);
                }
                if (!primary) edge += w;
            }
            g.DrawLine(Pens.Gray, p.Left, p.Bottom, p.Right, p.Bottom);

            var clip = g.Clip;
            g.SetClip(p);
            foreach (Series s in shown)
            {
                Axis2D ay = yAxisOf(s, d);
                using (var pen = new Pen(colorOf(s), 1.5f))
                {
                    var run = new List<PointF>();
                    Action flush = () => { if (run.Count > 1) g.DrawLines(pen, run.ToArray()); else if (run.Count == 1) g.DrawRectangle(pen, run[0].X - 1, run[0].Y - 1, 2, 2); run.Clear(); };
                    foreach (SeriesPoint pt in s.Points)
                    {
                        if (double.IsNaN(pt.value) || double.IsNaN(pt.arg)) { flush(); continue; }
                        run.Add(new PointF(px(ax, pt.arg, p), py(ay, pt.value, p)));
                    }
                    flush();
                }
            }
            foreach (TextAnnotation t in AnnotationRepository.OfType<TextAnnotation>())
            {
                SeriesPoint pt = (t.AnchorPoint as SeriesPointAnchorPoint)?.point;
                if (pt == null || pt.series == null || !Series.Contains(pt.series) || !pt.series.Visible) continue;
                float x = px(ax, pt.arg, p), y = py(yAxisOf(pt.series, d), pt.value, p);
                float len = (float)((t.ShapePosition as RelativePosition)?.ConnectorLength ?? 30) * 0.707f;
                SizeF sz = g.MeasureString(t.text, Font);
                var box = new RectangleF(x + len, y - len - sz.Height, sz.Width + 4, sz.Height + 2);
                g.DrawLine(Pens.DimGray, x, y, x + len, y - len);
                g.FillRectangle(Brushes.LightYellow, box);
                g.DrawRectangle(Pens.DimGray, box.X, box.Y, box.Width, box.Height);
                g.DrawString(t.text, Font, Brushes.Black, box.X + 2, box.Y + 1);
            }
            g.Clip = clip;
        }

        // Crosshair: the points nearest the pointer's argument, shown with the series patterns.
        static string pattern(string pat, Series s, double arg, double val) =>
            Regex.Replace(pat, @"\{([SAV])(?::([^}]*))?\}", m => m.Groups[1].Value == "S" ? s?.Name : (m.Groups[1].Value == "A" ? arg : val).ToString(m.Groups[2].Value));

        void crosshair(Point at)
        {
            XYDiagram2D d = diagram;
            string text = null;
            if (d != null && plot.Contains(at))
            {
                RangeBase rx = d.axisX.VisualRange;
                double x = rx.min + (at.X - plot.Left) * (rx.max - rx.min) / plot.Width, arg = double.NaN;
                var sb = new StringBuilder();
                foreach (Series s in Series.Where(s => s.Visible))
                {
                    SeriesPoint best = null;
                    foreach (SeriesPoint pt in s.Points) if (best == null || Math.Abs(pt.arg - x) < Math.Abs(best.arg - x)) best = pt;
                    if (best == null) continue;
                    if (double.IsNaN(arg)) arg = best.arg;
                    sb.AppendLine(pattern(s.CrosshairLabelPattern ?? SeriesTemplate.CrosshairLabelPattern ?? "{S}: {V}", s, best.arg, best.value));
                }
                if (sb.Length > 0) text = pattern(CrosshairOptions.GroupHeaderPattern ?? "{A}", null, arg, 0) + Environment.NewLine + sb;
            }
            if (text == tipText) return;
            tipText = text;
            if (text == null) tip.Hide(this); else tip.Show(text, this, at.X + 16, at.Y + 16);
        }

        // Zoom with the wheel and scroll by dragging, on the axes the diagram allows.
        static void shift(RangeBase r, double f) { double s = (r.max - r.min) * f; r.SetMinMaxValues(r.min + s, r.max + s); }
        static void zoom(RangeBase r, double at, double f) { double c = r.min + (r.max - r.min) * at; r.SetMinMaxValues(c - (c - r.min) * f, c + (r.max - c) * f); }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (e.Button == MouseButtons.Left && plot.Contains(e.Location)) { drag = e.Location; dragging = true; }
        }
        protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); dragging = false; }
        protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); tipText = null; tip.Hide(this); }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            XYDiagram2D d = diagram;
            if (!dragging || d == null) { crosshair(e.Location); return; }
            if (d.EnableAxisXScrolling) shift(d.axisX.VisualRange, -(e.X - drag.X) / (double)plot.Width);
            if (d.EnableAxisYScrolling) foreach (Axis2D a in yAxes(d)) shift(a.VisualRange, (e.Y - drag.Y) / (double)plot.Height);
            drag = e.Location;
            Invalidate();
        }
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            XYDiagram2D d = diagram;
            if (d == null || !plot.Contains(e.Location)) return;
            double f = e.Delta > 0 ? 0.8 : 1.25;
            if (d.EnableAxisXZooming) zoom(d.axisX.VisualRange, (e.X - plot.Left) / (double)plot.Width, f);
            if (d.EnableAxisYZooming) foreach (Axis2D a in yAxes(d)) zoom(a.VisualRange, (plot.Bottom - e.Y) / (double)plot.Height, f);
            Invalidate();
        }
    }
}
