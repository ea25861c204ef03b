// Stands in for the .NET Framework chart control (System.Windows.Forms.DataVisualization), which Mono does not implement.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// Line chart drawn with GDI+: the series of the first chart area against its X, Y and (when a
    /// series uses it) secondary Y axis, with axis titles and a legend on the right.
    /// </summary>
    public class Chart : Control, ISupportInitialize
    {
        static readonly int[] bright = { 0x008000, 0x0000FF, 0x800080, 0x00FF00, 0xFF00FF, 0x008080, 0xFFFF00, 0x808080,
            0x00FFFF, 0x000080, 0x800000, 0xFF0000, 0x808000, 0xC0C0C0, 0xFF6347, 0xFFE4B5 };
        static readonly int[] brightPastel = { 0x418CF0, 0xFCB441, 0xE0400A, 0x056492, 0xBFBFBF, 0x1A3B69, 0xFFE382, 0x129CDD,
            0xCA6B4B, 0x005CDB, 0xF3D288, 0x506381, 0xF1B9A8, 0xE0830A, 0x7893BE };

        internal int suspended;
        bool selecting;
        Point selStart;
        Rectangle selection;

        public ChartAreaCollection ChartAreas { get; }
        public ChartNamedElementCollection<Series> Series { get; }
        public ChartNamedElementCollection<Legend> Legends { get; }
        public ChartColorPalette Palette { get; set; } = ChartColorPalette.BrightPastel;
        public PrintingManager Printing { get; }

        public Chart()
        {
            ChartAreas = new ChartAreaCollection(this);
            Series = new ChartNamedElementCollection<Series>(this);
            Legends = new ChartNamedElementCollection<Legend>(this);
            Printing = new PrintingManager(this);
            BackColor = Color.White;
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public void BeginInit() { }
        public void EndInit() { }

        bool usesY2()
        {
            foreach (Series s in Series)
                if (s.YAxisType == AxisType.Secondary)
                    return true;
            return false;
        }

        Color color(int i)
        {
            int[] p = Palette == ChartColorPalette.Bright ? bright : brightPastel;
            return Color.FromArgb(255, Color.FromArgb(p[i % p.Length]));
        }

        int legendWidth()
        {
            if (Legends.Count == 0 || Series.Count == 0)
                return 0;
            int w = 0;
            foreach (Series s in Series)
                w = Math.Max(w, TextRenderer.MeasureText(s.Name ?? "", Font).Width);
            return w + 40;
        }

        // Plot area inside bounds, leaving room for labels, titles and the legend.
        internal Rectangle plotRect(Rectangle b)
        {
            int fh = Font.Height;
            int left = b.Left + 70 + fh, right = b.Right - legendWidth() - (usesY2() ? 70 + fh : 20);
            return Rectangle.FromLTRB(left, b.Top + 10, Math.Max(left + 1, right), Math.Max(b.Top + 11, b.Bottom - 2 * fh - 16));
        }

        static float toPixel(double v, double min, double max, int p0, int p1)
        {
            return (float)Math.Max(-1e6, Math.Min(1e6, p0 + (v - min) / (max - min) * (p1 - p0)));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            draw(e.Graphics, ClientRectangle);
            if (selecting && ChartAreas.Count > 0)
                using (Brush b = new SolidBrush(Color.FromArgb(100, ChartAreas[0].CursorX.SelectionColor)))
                    e.Graphics.FillRectangle(b, selection);
        }

        internal void draw(Graphics g, Rectangle bounds)
        {
            using (Brush b = new SolidBrush(BackColor))
                g.FillRectangle(b, bounds);
            if (ChartAreas.Count == 0)
                return;
            // Only the first chart area is drawn in this stub, and every series is drawn into it
            // whatever its ChartArea name. The library lays out each area and draws in it only the
            // series that name it.
            ChartArea a = ChartAreas[0];
            Rectangle p = plotRect(bounds);
            if (!a.BackColor.IsEmpty)
                using (Brush b = new SolidBrush(a.BackColor))
                    g.FillRectangle(b, p);
            drawAxis(g, a.AxisX, p);
            drawAxis(g, a.AxisY, p);
            if (usesY2())
                drawAxis(g, a.AxisY2, p);

            double x0 = a.AxisX.Minimum, x1 = a.AxisX.Maximum;
            double[] y0 = { a.AxisY.Minimum, a.AxisY2.Minimum }, y1 = { a.AxisY.Maximum, a.AxisY2.Maximum };
            g.SetClip(p);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Each series is drawn as a plain polyline here whatever its ChartType. The library
            // draws each series according to its chart type.
            for (int i = 0; i < Series.Count; i++)
            {
                Series s = Series[i];
                int k = s.YAxisType == AxisType.Secondary ? 1 : 0;
                List<PointF> pts = new List<PointF>(s.Points.Count);
                foreach (DataPoint d in s.Points)
                    pts.Add(new PointF(toPixel(d.XValue, x0, x1, p.Left, p.Right), toPixel(d.YValues[0], y0[k], y1[k], p.Bottom, p.Top)));
                if (pts.Count > 1)
                    using (Pen pen = new Pen(color(i)))
                        g.DrawLines(pen, pts.ToArray());
            }
            g.ResetClip();
            g.SmoothingMode = SmoothingMode.Default;

            // In this stub, once any Legend exists, it lists every series and ignores
            // Series.Legend and the legend's own settings. The library lists a series only in the
            // legend it names.
            if (legendWidth() == 0)
                return;
            int x = bounds.Right - legendWidth() + 6, y = p.Top, fh = Font.Height;
            using (Pen border = new Pen(Color.Gray))
                g.DrawRectangle(border, x - 4, y - 4, legendWidth() - 10, Series.Count * (fh + 4) + 6);
            using (Brush tb = new SolidBrush(ForeColor))
                for (int i = 0; i < Series.Count; i++, y += fh + 4)
                {
                    using (Pen pen = new Pen(color(i), 2))
                        g.DrawLine(pen, x, y + fh / 2, x + 20, y + fh / 2);
                    g.DrawString(Series[i].Name, Font, tb, x + 24, y);
                }
        }

        void drawAxis(Graphics g, Axis ax, Rectangle p)
        {
            double min = ax.Minimum, max = ax.Maximum;
            bool horiz = ax.AxisName == AxisName.X;
            int fh = Font.Height, p0 = horiz ? p.Left : p.Bottom, p1 = horiz ? p.Right : p.Top;
            double step = Axis.niceStep((max - min) / Math.Max(2, (horiz ? p.Width / 90 : p.Height / 40)));
            using (Pen grid = new Pen(ax.MajorGrid.LineColor))
            using (Pen line = new Pen(ax.LineColor))
            using (Brush tb = new SolidBrush(ForeColor))
            {
                if (max > min && step > 0 && !double.IsInfinity(step))
                {
                    double first = Math.Ceiling(min / step) * step;
                    int n = (int)Math.Min(200, Math.Floor((max - first) / step + 1e-9));
                    for (int i = 0; i <= n; i++)
                    {
                        double v = first + i * step;
                        float px = toPixel(v, min, max, p0, p1);
                        string s = ax.label(v, step);
                        SizeF sz = g.MeasureString(s, Font);
                        if (horiz)
                        {
                            g.DrawLine(grid, px, p.Top, px, p.Bottom);
                            g.DrawString(s, Font, tb, px - sz.Width / 2, p.Bottom + 4);
                        }
                        else if (ax.AxisName == AxisName.Y)
                        {
                            g.DrawLine(grid, p.Left, px, p.Right, px);
                            g.DrawString(s, Font, tb, p.Left - sz.Width - 4, px - sz.Height / 2);
                        }
                        else
                            g.DrawString(s, Font, tb, p.Right + 4, px - sz.Height / 2);
                    }
                }
                StringFormat center = new StringFormat { Alignment = StringAlignment.Center };
                if (horiz)
                {
                    g.DrawLine(line, p.Left, p.Bottom, p.Right, p.Bottom);
                    g.DrawString(ax.Title, Font, tb, p.Left + p.Width / 2f, p.Bottom + fh + 8, center);
                    return;
                }
                int x = ax.AxisName == AxisName.Y ? p.Left : p.Right;
                g.DrawLine(line, x, p.Top, x, p.Bottom);
                GraphicsState st = g.Save();
                g.TranslateTransform(ax.AxisName == AxisName.Y ? p.Left - 70 - fh : p.Right + 70 + fh, p.Top + p.Height / 2f);
                g.RotateTransform(ax.AxisName == AxisName.Y ? -90 : 90);
                g.DrawString(ax.Title, Font, tb, 0, 0, center);
                g.Restore(st);
            }
        }

        /// <summary>Finds the axis (with its labels) under a point; Axis is null when there is none.</summary>
        public HitTestResult HitTest(int x, int y, ChartElementType requestedElement)
        {
            HitTestResult r = new HitTestResult();
            // This stub only hit-tests axes, and any other requested element type gives an empty
            // result. The library hit-tests every kind of chart element.
            if (requestedElement != ChartElementType.Axis || ChartAreas.Count == 0)
                return r;
            ChartArea a = ChartAreas[0];
            Rectangle p = plotRect(ClientRectangle);
            if (x >= p.Left && x <= p.Right && y > p.Bottom)
                r.Axis = a.AxisX;
            else if (y >= p.Top && y <= p.Bottom && x < p.Left)
                r.Axis = a.AxisY;
            else if (y >= p.Top && y <= p.Bottom && x > p.Right && x < p.Right + 70 + Font.Height && usesY2())
                r.Axis = a.AxisY2;
            return r;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (ChartAreas.Count > 0 && e.Button == MouseButtons.Left && plotRect(ClientRectangle).Contains(e.Location)
                && (ChartAreas[0].CursorX.IsUserSelectionEnabled || ChartAreas[0].CursorY.IsUserSelectionEnabled))
            {
                selecting = true;
                selStart = e.Location;
                selection = Rectangle.Empty;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!selecting)
                return;
            ChartArea a = ChartAreas[0];
            Rectangle p = plotRect(ClientRectangle);
            selection = Rectangle.Intersect(p, Rectangle.FromLTRB(
                a.CursorX.IsUserSelectionEnabled ? Math.Min(selStart.X, e.X) : p.Left,
                a.CursorY.IsUserSelectionEnabled ? Math.Min(selStart.Y, e.Y) : p.Top,
                a.CursorX.IsUserSelectionEnabled ? Math.Max(selStart.X, e.X) : p.Right,
                a.CursorY.IsUserSelectionEnabled ? Math.Max(selStart.Y, e.Y) : p.Bottom));
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!selecting)
                return;
            selecting = false;
            ChartArea a = ChartAreas[0];
            if (a.CursorX.IsUserSelectionEnabled && selection.Width > 2)
                zoom(a.AxisX, selection.Left, selection.Right);
            if (a.CursorY.IsUserSelectionEnabled && selection.Height > 2)
                zoom(a.AxisY, selection.Bottom, selection.Top);
            Invalidate();
        }

        static void zoom(Axis ax, int from, int to)
        {
            // The stub zooms by overwriting the axis Minimum and Maximum. The library zooms
            // through the axis ScaleView instead and leaves Minimum and Maximum as they were set.
            double lo = ax.PixelPositionToValue(from), hi = ax.PixelPositionToValue(to);
            ax.Minimum = lo;
            ax.Maximum = hi;
        }
    }

    /// <summary>Prints the chart scaled into the page margins.</summary>
    public class PrintingManager
    {
        readonly Chart chart;
        PrintDocument doc;
        internal PrintingManager(Chart c) { chart = c; }

        public PrintDocument PrintDocument
        {
            get
            {
                if (doc == null)
                {
                    doc = new PrintDocument();
                    // Mono's printer graphics place text in points whatever the page unit, so the
                    // page is drawn in points (the margins are in hundredths of an inch).
                    doc.PrintPage += (s, e) =>
                    {
                        e.Graphics.PageUnit = GraphicsUnit.Point;
                        Rectangle m = e.MarginBounds;
                        chart.draw(e.Graphics, Rectangle.Round(new RectangleF(m.X * 0.72f, m.Y * 0.72f, m.Width * 0.72f, m.Height * 0.72f)));
                    };
                }
                return doc;
            }
        }

        public void Print(bool showPrintDialog)
        {
            if (showPrintDialog)
                using (PrintDialog d = new PrintDialog { Document = PrintDocument })
                    if (d.ShowDialog() != DialogResult.OK)
                        return;
            PrintDocument.Print();
        }
    }
}
