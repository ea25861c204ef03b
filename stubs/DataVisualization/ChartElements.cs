// Stands in for the .NET Framework chart control (System.Windows.Forms.DataVisualization), which Mono does not implement.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType { Line = 3, FastLine = 6 }
    public enum AxisType { Primary, Secondary }
    public enum AxisName { X, Y, X2, Y2 }
    public enum ChartColorPalette { Bright = 1, BrightPastel = 12 }
    public enum ChartElementType { Axis = 3 }
    public enum DateTimeIntervalType { Number = 1, Milliseconds = 9 }

    public class ChartElement
    {
        internal Chart chart;
        public string Name { get; set; }
    }

    /// <summary>Chart element list; changes redraw the chart.</summary>
    public class ChartNamedElementCollection<T> : Collection<T> where T : ChartElement
    {
        internal readonly Chart chart;
        internal ChartNamedElementCollection(Chart c) { chart = c; }
        /// <summary>
        /// Names are not checked here, so an element whose name is already in the collection is
        /// added anyway. The library rejects such a duplicate name.
        /// </summary>
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); item.chart = chart; chart.Invalidate(); }
        protected override void ClearItems() { base.ClearItems(); chart.Invalidate(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); chart.Invalidate(); }
    }

    public class ChartAreaCollection : ChartNamedElementCollection<ChartArea>
    {
        internal ChartAreaCollection(Chart c) : base(c) { }
        // Axis changes made between these two calls are drawn once, at the resume.
        public void SuspendUpdates() { chart.suspended++; }
        public void ResumeUpdates() { if (--chart.suspended <= 0) { chart.suspended = 0; chart.Invalidate(); } }
    }

    public class ChartArea : ChartElement
    {
        public Color BackColor { get; set; }
        public Axis AxisX { get; }
        public Axis AxisY { get; }
        public Axis AxisY2 { get; }
        public Cursor CursorX { get; } = new Cursor();
        public Cursor CursorY { get; } = new Cursor();
        public ChartArea() : this("") { }
        public ChartArea(string name)
        {
            Name = name;
            AxisX = new Axis(this, AxisName.X);
            AxisY = new Axis(this, AxisName.Y);
            AxisY2 = new Axis(this, AxisName.Y2);
        }
    }

    /// <summary>Mouse cursor of an area: with IsUserSelectionEnabled a drag over the plot zooms to the dragged range.</summary>
    public class Cursor
    {
        public DateTimeIntervalType IntervalType { get; set; }
        public bool IsUserEnabled { get; set; }
        public bool IsUserSelectionEnabled { get; set; }
        public Color SelectionColor { get; set; } = Color.LightGray;
    }

    public class LabelStyle { public string Format { get; set; } = ""; }
    public class Grid { public Color LineColor { get; set; } = Color.Black; }

    /// <summary>
    /// A chart axis. Minimum/Maximum are worked out from the data (rounded to a tick) until set;
    /// setting them zooms or scrolls the view.
    /// </summary>
    public class Axis
    {
        readonly ChartArea area;
        double min = double.NaN, max = double.NaN;
        public AxisName AxisName { get; }
        public string Title { get; set; } = "";
        public Color LineColor { get; set; } = Color.Black;
        public LabelStyle LabelStyle { get; } = new LabelStyle();
        public Grid MajorGrid { get; } = new Grid();
        public Grid MinorGrid { get; } = new Grid();

        internal Axis(ChartArea a, AxisName n) { area = a; AxisName = n; }

        public double Minimum { get { return double.IsNaN(min) ? auto(false) : min; } set { min = value; changed(); } }
        public double Maximum { get { return double.IsNaN(max) ? auto(true) : max; } set { max = value; changed(); } }

        void changed()
        {
            if (area.chart != null && area.chart.suspended == 0)
                area.chart.Invalidate();
        }

        double auto(bool upper)
        {
            double lo = double.MaxValue, hi = double.MinValue;
            if (area.chart != null)
                foreach (Series s in area.chart.Series)
                    if (AxisName == AxisName.X || (s.YAxisType == AxisType.Secondary) == (AxisName == AxisName.Y2))
                        foreach (DataPoint p in s.Points)
                        {
                            double v = AxisName == AxisName.X ? p.XValue : p.YValues[0];
                            if (double.IsNaN(v) || double.IsInfinity(v)) continue;
                            lo = Math.Min(lo, v);
                            hi = Math.Max(hi, v);
                        }
            if (lo > hi) { lo = 0; hi = 100; }
            if (hi == lo) { lo -= 1; hi += 1; }
            double step = niceStep((hi - lo) / 5);
            return upper ? Math.Ceiling(hi / step) * step : Math.Floor(lo / step) * step;
        }

        internal static double niceStep(double raw)
        {
            double e = Math.Pow(10, Math.Floor(Math.Log10(raw))), f = raw / e;
            return (f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10) * e;
        }

        /// <summary>Axis value at a pixel of the chart control (x for the X axis, y otherwise).</summary>
        public double PixelPositionToValue(double position)
        {
            Rectangle p = area.chart.plotRect(area.chart.ClientRectangle);
            double lo = Minimum, hi = Maximum;
            return AxisName == AxisName.X ? lo + (position - p.Left) / p.Width * (hi - lo)
                : lo + (p.Bottom - position) / p.Height * (hi - lo);
        }

        // "{0.0000}" and "{0:0.0000}" both mean the .NET format 0.0000.
        internal string label(double v, double step)
        {
            v = Math.Round(v, Math.Max(0, Math.Min(15, (int)-Math.Floor(Math.Log10(step)) + 1)));
            string f = LabelStyle.Format ?? "";
            if (f.StartsWith("{") && f.EndsWith("}"))
                f = f.Substring(1, f.Length - 2);
            if (f.StartsWith("0:"))
                f = f.Substring(2);
            return v.ToString(f);
        }
    }

    public class Legend : ChartElement
    {
        public Legend() : this("") { }
        public Legend(string name) { Name = name; }
    }

    /// <summary>A series is drawn as a line in the chart's first area, listed in its legend.</summary>
    public class Series : ChartElement
    {
        public string ChartArea { get; set; } = "";
        public string Legend { get; set; } = "";
        /// <summary>
        /// The default chart type here is Line, while the library's default chart type is Column.
        /// </summary>
        public SeriesChartType ChartType { get; set; } = SeriesChartType.Line;
        public AxisType YAxisType { get; set; }
        public DataPointCollection Points { get; }
        public Series() : this("") { }
        public Series(string name) { Name = name; Points = new DataPointCollection(this); }
    }

    public class DataPoint
    {
        public double XValue { get; set; }
        public double[] YValues { get; set; }
        public DataPoint(double xValue, double yValue) { XValue = xValue; YValues = new[] { yValue }; }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        readonly Series series;
        internal DataPointCollection(Series s) { series = s; }
        /// <summary>
        /// Only inserts and clears redraw the chart in this stub, so removing a single point does
        /// not repaint. The library redraws on every change to the points.
        /// </summary>
        protected override void InsertItem(int index, DataPoint item) { base.InsertItem(index, item); series.chart?.Invalidate(); }
        protected override void ClearItems() { base.ClearItems(); series.chart?.Invalidate(); }

        public int AddXY(double xValue, double yValue)
        {
            Add(new DataPoint(xValue, yValue));
            return Count - 1;
        }

        /// <summary>Replaces the points with the named properties of the two sources, item by item.</summary>
        public void DataBindXY(IEnumerable xValue, string xField, IEnumerable yValue, string yFields)
        {
            Clear();
            IEnumerator ye = yValue.GetEnumerator();
            foreach (object x in xValue)
            {
                if (!ye.MoveNext())
                    break;
                // The yFields argument is read here as one property name. The library accepts a
                // comma-separated list of Y field names.
                AddXY(field(x, xField), field(ye.Current, yFields));
            }
        }

        static double field(object o, string name)
        {
            object v = TypeDescriptor.GetProperties(o)[name].GetValue(o);
            return v is DateTime d ? d.ToOADate() : Convert.ToDouble(v);
        }
    }

    public class HitTestResult
    {
        public Axis Axis { get; set; }
    }
}
