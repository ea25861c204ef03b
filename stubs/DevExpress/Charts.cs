// Stands in for DevExpress.XtraCharts (series, diagrams, axes, annotations); drawn by ChartsControl.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraCharts
{
    /// <summary>
    /// Spline views are drawn as straight segments between the points in ChartsControl.cs, not as
    /// the smoothed curve DevExpress draws for a spline series.
    /// </summary>
    public enum ViewType { Spline, SwiftPlot }
    public enum ScaleType { Numerical }
    public enum PointView { Argument }
    public enum DataFilterCondition { Equal, NotEqual, GreaterThan, GreaterThanOrEqual, LessThan }
    public enum ConjunctionTypes { And }

    public class TitleBase
    {
        public string Text { get; set; } = "";
        public Font Font { get; set; }
        public Color TextColor { get; set; }
    }
    public class ChartTitle : TitleBase { }
    public class AxisTitle : TitleBase
    {
        public bool Visible { get; set; }
        public DefaultBoolean Visibility { get => Visible ? DefaultBoolean.True : DefaultBoolean.False; set => Visible = value == DefaultBoolean.True; }
    }
    public class AxisLabel { public Font Font { get; set; } public Color TextColor { get; set; } }
    /// <summary>
    /// MinorVisible is stored but never read, so no minor tick marks are drawn, unlike DevExpress,
    /// which draws them when it is true; Visible is honoured here only on the X axis, and Y axes
    /// always draw their tick marks.
    /// </summary>
    public class Tickmarks { public bool Visible { get; set; } = true; public bool MinorVisible { get; set; } = true; }
    /// <summary>
    /// Pattern is never read in this stub, whereas DevExpress uses it to format the axis value
    /// label shown with the crosshair.
    /// </summary>
    public class CrosshairAxisLabelOptions { public string Pattern { get; set; } }
    public class CrosshairOptions { public string GroupHeaderPattern { get; set; } }

    // Auto ranges are worked out on each draw and their values written back here.
    public class RangeBase
    {
        internal double min, max;
        public bool Auto { get; set; } = true;
        public double MinValue { get => min; set { min = value; Auto = false; } }
        public double MaxValue { get => max; set { max = value; Auto = false; } }
        public void SetMinMaxValues(double minValue, double maxValue) { min = minValue; max = maxValue; Auto = false; }
    }

    public class Axis2D
    {
        public AxisTitle Title { get; } = new AxisTitle();
        public AxisLabel Label { get; } = new AxisLabel();
        public RangeBase VisualRange { get; } = new RangeBase();
        public RangeBase WholeRange { get; } = new RangeBase();
        public RangeBase Range => WholeRange;
        public Tickmarks Tickmarks { get; } = new Tickmarks();
        public CrosshairAxisLabelOptions CrosshairAxisLabelOptions { get; } = new CrosshairAxisLabelOptions();
        public Color Color { get; set; }
    }
    public class AxisX : Axis2D { }
    public class AxisY : Axis2D { }
    public class SwiftPlotDiagramAxisX : Axis2D { }
    public class SwiftPlotDiagramAxisYBase : Axis2D { }
    public class SwiftPlotDiagramAxisY : SwiftPlotDiagramAxisYBase { }
    public class SwiftPlotDiagramSecondaryAxisY : SwiftPlotDiagramAxisYBase { }
    public class SwiftPlotDiagramSecondaryAxisYCollection : List<SwiftPlotDiagramSecondaryAxisY> { }

    public abstract class Diagram { }
    public class RangeControlNumericGridOptions { public double GridSpacing { get; set; } = 1; }
    public abstract class XYDiagram2D : Diagram
    {
        public bool EnableAxisXZooming { get; set; }
        public bool EnableAxisYZooming { get; set; }
        public bool EnableAxisXScrolling { get; set; }
        public bool EnableAxisYScrolling { get; set; }
        public RangeControlNumericGridOptions RangeControlNumericGridOptions { get; } = new RangeControlNumericGridOptions();
        internal abstract Axis2D axisX { get; }
        internal abstract Axis2D axisY { get; }
        internal virtual IList<SwiftPlotDiagramSecondaryAxisY> secondary => new SwiftPlotDiagramSecondaryAxisY[0];
    }
    public class XYDiagram : XYDiagram2D
    {
        public AxisX AxisX { get; } = new AxisX();
        public AxisY AxisY { get; } = new AxisY();
        internal override Axis2D axisX => AxisX;
        internal override Axis2D axisY => AxisY;
    }
    public class SwiftPlotDiagram : XYDiagram2D
    {
        public SwiftPlotDiagramAxisX AxisX { get; } = new SwiftPlotDiagramAxisX();
        public SwiftPlotDiagramAxisY AxisY { get; } = new SwiftPlotDiagramAxisY();
        public SwiftPlotDiagramSecondaryAxisYCollection SecondaryAxesY { get; } = new SwiftPlotDiagramSecondaryAxisYCollection();
        internal override Axis2D axisX => AxisX;
        internal override Axis2D axisY => AxisY;
        internal override IList<SwiftPlotDiagramSecondaryAxisY> secondary => SecondaryAxesY;
    }

    public abstract class SeriesViewBase { public Color Color { get; set; } }
    public abstract class SwiftPlotSeriesViewBase : SeriesViewBase { public SwiftPlotDiagramAxisYBase AxisY { get; set; } }
    public class SwiftPlotSeriesView : SwiftPlotSeriesViewBase { }
    public class SplineSeriesView : SeriesViewBase { }

    public class PointOptions { public PointView PointView { get; set; } }
    public class SeriesLabelBase { public PointOptions PointOptions { get; } = new PointOptions(); }

    public class SeriesPoint
    {
        internal readonly double arg;
        internal readonly double[] values;
        internal Series series;
        public SeriesPoint(double argument, params double[] values) { arg = argument; this.values = values; }
        internal double value => values.Length > 0 ? values[0] : double.NaN;
    }
    public class SeriesPointCollection : Collection<SeriesPoint>
    {
        readonly Series owner;
        internal SeriesPointCollection(Series s) { owner = s; }
        protected override void InsertItem(int index, SeriesPoint item) { item.series = owner; base.InsertItem(index, item); }
    }

    public class DataFilter
    {
        internal readonly string column;
        internal readonly DataFilterCondition condition;
        internal readonly object value;
        /// <summary>
        /// dataType is discarded; both sides are always compared as doubles through Series.num,
        /// whereas DevExpress uses the given type to interpret the filter value.
        /// </summary>
        public DataFilter(string columnName, string dataType, DataFilterCondition condition, object value) { column = columnName; this.condition = condition; this.value = value; }
        internal bool test(object v)
        {
            int c = Comparer.Default.Compare(Series.num(v), Series.num(value));
            switch (condition)
            {
                case DataFilterCondition.Equal: return c == 0;
                case DataFilterCondition.NotEqual: return c != 0;
                case DataFilterCondition.GreaterThan: return c > 0;
                case DataFilterCondition.GreaterThanOrEqual: return c >= 0;
                case DataFilterCondition.LessThan: return c < 0;
                default: return c <= 0;
            }
        }
    }
    public class DataFilterCollection : List<DataFilter> { }
    public class ValueDataMemberCollection : List<string> { }

    public class SeriesBase { public string CrosshairLabelPattern { get; set; } }

    public class Series : SeriesBase
    {
        readonly SeriesPointCollection points, bound;
        object boundSource;
        string boundKey;
        internal bool stale = true;

        public Series(string name, ViewType viewType)
        {
            Name = name;
            View = viewType == ViewType.SwiftPlot ? new SwiftPlotSeriesView() : (SeriesViewBase)new SplineSeriesView();
            points = new SeriesPointCollection(this);
            bound = new SeriesPointCollection(this);
        }
        public string Name { get; set; }
        public SeriesViewBase View { get; }
        public ScaleType ArgumentScaleType { get; set; }
        public object DataSource { get; set; }
        public string ArgumentDataMember { get; set; }
        public ValueDataMemberCollection ValueDataMembers { get; } = new ValueDataMemberCollection();
        public DataFilterCollection DataFilters { get; } = new DataFilterCollection();
        public ConjunctionTypes DataFiltersConjunctionMode { get; set; }
        /// <summary>
        /// LabelsVisibility, Label and ToolTipPointPattern are stored but never read, so no point
        /// labels or point tooltips appear, unlike DevExpress, which draws point labels when
        /// LabelsVisibility is True.
        /// </summary>
        public DefaultBoolean LabelsVisibility { get; set; }
        public SeriesLabelBase Label { get; } = new SeriesLabelBase();
        public bool Visible { get; set; } = true;
        public object Tag { get; set; }
        public string ToolTipPointPattern { get; set; }

        // Bound series read their points from the data source; they are read again after RefreshData.
        public SeriesPointCollection Points => DataSource == null ? points : bind();

        internal static double num(object o) =>
            o == null || o is DBNull ? double.NaN : o is DateTime d ? d.ToOADate() : Convert.ToDouble(o);

        SeriesPointCollection bind()
        {
            string key = ArgumentDataMember + "|" + string.Join("|", ValueDataMembers) + "|" + DataFilters.Count;
            if (!stale && key == boundKey && DataSource == boundSource) return bound;
            stale = false; boundKey = key; boundSource = DataSource;
            bound.Clear();
            object list = ListBindingHelper.GetList(DataSource);
            IList rows = list as IList ?? (list as IEnumerable)?.Cast<object>().ToList();
            PropertyDescriptorCollection props = ListBindingHelper.GetListItemProperties(DataSource);
            PropertyDescriptor pa = props.Find(ArgumentDataMember ?? "", true);
            PropertyDescriptor[] pv = ValueDataMembers.Select(m => props.Find(m ?? "", true)).ToArray();
            var pf = DataFilters.Select(f => new { f, p = props.Find(f.column ?? "", true) }).ToArray();
            for (int i = 0; rows != null && i < rows.Count; i++)
            {
                object row = rows[i];
                if (pf.Length > 0)
                {
                    Func<int, bool> ok = j => pf[j].p != null && pf[j].f.test(pf[j].p.GetValue(row));
                    bool pass = Enumerable.Range(0, pf.Length).All(ok);
                    if (!pass) continue;
                }
                bound.Add(new SeriesPoint(pa == null ? i : num(pa.GetValue(row)), pv.Select(p => p == null ? double.NaN : num(p.GetValue(row))).ToArray()));
            }
            return bound;
        }
    }

    public abstract class AnnotationAnchorPoint { }
    public class SeriesPointAnchorPoint : AnnotationAnchorPoint
    {
        internal readonly SeriesPoint point;
        public SeriesPointAnchorPoint(SeriesPoint point) { this.point = point; }
    }
    public abstract class AnnotationShapePosition { }
    public class RelativePosition : AnnotationShapePosition { public double ConnectorLength { get; set; } = 30; }
    public abstract class Annotation
    {
        public AnnotationAnchorPoint AnchorPoint { get; set; }
        public AnnotationShapePosition ShapePosition { get; set; }
        /// <summary>
        /// RuntimeMoving is never read, so annotations here cannot be dragged, whereas in
        /// DevExpress true lets the user move them at run time.
        /// </summary>
        public bool RuntimeMoving { get; set; }
    }
    public class TextAnnotation : Annotation
    {
        internal readonly string text;
        /// <summary>
        /// name is dropped and the class has no Name property, whereas DevExpress keeps it as the
        /// annotation's Name.
        /// </summary>
        public TextAnnotation(string name, string text) { this.text = text; }
    }

    // Changes repaint the owning chart; BeginUpdate/EndUpdate batch them.
    public class ChartCollection<T> : Collection<T>
    {
        internal readonly ChartControl owner;
        int locks;
        internal ChartCollection(ChartControl owner) { this.owner = owner; }
        public void BeginUpdate() => locks++;
        public void EndUpdate() { if (--locks <= 0) { locks = 0; owner.Invalidate(); } }
        void changed() { if (locks == 0) owner.Invalidate(); }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); changed(); }
        protected override void SetItem(int index, T item) { base.SetItem(index, item); changed(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); changed(); }
        protected override void ClearItems() { base.ClearItems(); changed(); }
    }
    public class SeriesCollection : ChartCollection<Series>
    {
        internal SeriesCollection(ChartControl owner) : base(owner) { }
        // The first series decides the diagram, as in the chart it stands in for.
        protected override void InsertItem(int index, Series item)
        {
            if (owner.Diagram == null) owner.Diagram = item.View is SwiftPlotSeriesViewBase ? (Diagram)new SwiftPlotDiagram() : new XYDiagram();
            base.InsertItem(index, item);
        }
    }
    public class ChartTitleCollection : ChartCollection<ChartTitle> { internal ChartTitleCollection(ChartControl owner) : base(owner) { } }
    public class AnnotationCollection : ChartCollection<Annotation> { internal AnnotationCollection(ChartControl owner) : base(owner) { } }
}

namespace DevExpress.XtraCharts.Printing
{
    public enum PrintSizeMode { None, Stretch }
    public class ChartOptionsPrint { public PrintSizeMode SizeMode { get; set; } }
}
