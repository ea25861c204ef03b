/*
 * Wraps a DevExpress ChartControl: the caller attaches a control with setControl, sizes the series
 * slots and the Value grid with openData, then either fills Value cells or binds each slot to a
 * data source with setDataSourceSeries, and finally calls update. update rebuilds the control's
 * series only while needSeriesRebuilt is set, and it reapplies axis titles, the Y range and the
 * chart title on every call. rebuildSeries does not clear the flag, so once it is set every later
 * update rebuilds again. Series are built either as SwiftPlot views bound to data sources or as
 * Spline views.
 */
using DevExpress.XtraCharts;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MELDARA.CommonUI
{
    public class Charting
    {
        /// <summary>
        /// Must be set through setControl before update or refreshTitles, which dereference it
        /// directly.
        /// </summary>
        ChartControl chartControl;

        #region Public Interface

        // Public Properties
        public double[,] Value;         // not used by SwiftPlot yet

        // Private Properties
        private double ymin, ymax;      // Range of Y axis. 
        /// <summary>
        /// One entry per series, in the same order as the first index of Value.
        /// </summary>
        public ChartingSeries[] series;
        private int pointCount;         // chart data, not readable from external component
        private String yAxisTitle, xAxisTitle, chartTitle;
        private bool needSeriesRebuilt = false;
        /// <summary>
        /// Chooses which rebuild path rebuildSeries takes; nothing here sets it, so it stays false
        /// and the Spline path runs.
        /// </summary>
        private bool useSwiftPlot = false;

        public void setChartTitle(String title) { this.chartTitle = title; }
        public void setYAxisTitle(String title) { this.yAxisTitle = title; }
        public void setXAxisTitle(String title) { this.xAxisTitle = title; }

        public void setControl(Object chartCtrl)
        {
            // The "as" cast leaves null for a null argument or any other type, so both cases raise
            // the exception below.
            this.chartControl = chartCtrl as ChartControl;
            if (this.chartControl == null)
            {
                throw new Exception("Chart Control Type not supported");
            }
        }

        public void openData(ChartingDataType type, int seriesCount, int pointCount)
        {
            // Value is indexed [series, point]; calling openData again discards earlier values and
            // data-source bindings.
            this.Value = new double[seriesCount, pointCount];
            this.series = new ChartingSeries[seriesCount];
            for (int i = 0; i < seriesCount; i++)
            {
                this.series[i] = new ChartingSeries();
            }
            this.pointCount = pointCount;
            this.needSeriesRebuilt = true;
        }

        public void closeData(ChartingDataType type)
        {
            this.needSeriesRebuilt = true;
        }

        public void setDataSourceSeries(int index, String name, Object datasource, String xprop, String yprop)
        {
            // Requires a prior openData and an index below its seriesCount; otherwise the array
            // access throws.
            ChartingSeries s = this.series[index];
            s.label = name;
            s.dataSource = datasource;
            s.xPropertName = xprop;
            s.yPropertyName = yprop;
        }

        /// <summary>
        /// Each series is bound by property names and gets a palette colour in turn; with the seven
        /// colours, the eighth series wraps back to Red.
        /// </summary>
        private void rebuildSwiftPlotSeries()
        {
            int colorIndex = 0;
            for (int i = 0; i < series.Length; i++)
            {
                ChartingSeries s = series[i];
                var chartSeries = new DevExpress.XtraCharts.Series(s.label, ViewType.SwiftPlot);

                chartSeries.ArgumentScaleType = ScaleType.Numerical;
                chartSeries.DataSource = s.dataSource;
                chartSeries.ArgumentDataMember = s.xPropertName;
                chartSeries.ValueDataMembers.AddRange(new string[] { s.yPropertyName });

                if (chartSeries.View != null)
                {
                    chartSeries.View.Color = colors[colorIndex++];
                    if (colorIndex >= colors.Length)
                    {
                        colorIndex = 0;
                    }
                }
                chartControl.Series.Add(chartSeries);
            }
        }

        public void setSeriesRefresh()
        {
            this.needSeriesRebuilt = true;
        }

        public void setPointCount(int pointcount)
        {
            // Does not set the rebuild flag, and it must not exceed the point count given to
            // openData, or reading Value during a rebuild throws IndexOutOfRangeException.
            this.pointCount = pointcount;
        }

        /// <summary>
        /// Palette used only by the SwiftPlot path; the Spline path takes each ChartingSeries.color
        /// instead.
        /// </summary>
        Color[] colors = { Color.Red, Color.Green, Color.Blue, Color.Black, Color.Orange, Color.Azure, Color.Cyan };

        private void rebuildSeries()
        {
            // https://documentation.devexpress.com/WindowsForms/DevExpressXtraChartsChartControl_Series_AddingRemovingClearingtopic.aspx

            chartControl.Series.Clear();
            // Existing series are cleared first, so after a rebuild the control holds exactly one
            // chart series per entry in series.
            chartControl.Series.BeginUpdate();

            if (useSwiftPlot)
            {
                rebuildSwiftPlotSeries();
            }
            else
            {
                for (int i = 0; i < this.series.Length; i++)
                {
                    // Spline path: labels are hidden and the colour comes from the series entry,
                    // which is Color.Empty unless a caller set it.
                    var chartSeries = new DevExpress.XtraCharts.Series(series[i].label, ViewType.Spline);

                    chartSeries.ArgumentScaleType = ScaleType.Numerical;
                    chartSeries.View.Color = series[i].color;
                    chartSeries.LabelsVisibility = DevExpress.Utils.DefaultBoolean.False;

                    // A non-null data source takes precedence, and the Value row for that series
                    // is then ignored.
                    if (series[i].dataSource != null)
                    {
                        chartSeries.DataSource = series[i].dataSource;
                        chartSeries.ArgumentScaleType = ScaleType.Numerical;
                        chartSeries.ArgumentDataMember = series[i].xPropertName;
                        chartSeries.ValueDataMembers.AddRange(new string[] { series[i].yPropertyName });
                    }
                    else
                    {
                        SeriesPoint point;
                        for (int j = 0; j < pointCount; j++)
                        {
                            // Arguments are numbered from 1; with pointCount 3, row i is plotted
                            // at x = 1, 2, 3 with values Value[i,0..2].
                            point = new SeriesPoint(j + 1, Value[i, j]);
                            chartSeries.Points.Add(point);
                        }
                        chartSeries.Label.PointOptions.PointView = PointView.Argument;
                        chartSeries.Visible = true;
                    }
                    chartControl.Series.Add(chartSeries);
                    this.chartControl.Visible = true;
                }
            }
            chartControl.Series.EndUpdate();
        }

        public void update()
        {
            // Titles and range are refreshed even when no rebuild is pending.
            if (this.needSeriesRebuilt)
            {
                rebuildSeries();
            }
            refreshTitles();
      }

        public void clearLegend()
        {

        }

        public void setRange(double min, double max)
        {
            // Stored only; refreshTitles applies the range just when min < max, so setRange(0, 0)
            // leaves the axis range unchanged.
            this.ymin = min;
            this.ymax = max;
        }

        public void getRange(out double min, out double max)
        {
            min = this.ymin;
            max = this.ymax;
        }

        // The function covers both SwiftPlot and DevExpress XYDiagram.
        public void refreshTitles()
        {
            // Tries the SwiftPlot diagram first, then the XY diagram; if the control exposes
            // neither, only the chart title below is updated.
            SwiftPlotDiagram diagram = this.chartControl.Diagram as SwiftPlotDiagram;
            if (diagram != null)
            {
                SwiftPlotDiagramAxisY axisY = diagram.AxisY;
                axisY.Title.Text = yAxisTitle;
                axisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
                axisY.Title.TextColor = Color.Red;
                if (ymin < ymax)
                {
                    axisY.Range.SetMinMaxValues(ymin, ymax);
                }

                SwiftPlotDiagramAxisX axisX = diagram.AxisX;
                axisX.Title.Text = xAxisTitle;
                axisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            }
            else
            {
                XYDiagram xydiag = this.chartControl.Diagram as XYDiagram;
                if (xydiag != null)
                {
                    xydiag.AxisY.Title.Text = yAxisTitle;
                    xydiag.AxisY.Title.Visible = true;
                    xydiag.AxisY.Title.TextColor = Color.Red;
                    if (ymin < ymax)
                    {
                        xydiag.AxisY.Range.SetMinMaxValues(ymin, ymax);
                    }

                    xydiag.AxisX.Title.Text = xAxisTitle;
                    xydiag.AxisX.Title.Visible = true;
                    xydiag.AxisX.Title.TextColor = Color.Red;
                }
            }

            // A null chart title leaves existing control titles untouched; otherwise they are
            // replaced by a single new title.
            if (chartTitle != null)
            {
                this.chartControl.Titles.Clear();
                this.chartControl.Titles.Add(new ChartTitle());
                this.chartControl.Titles[0].Text = this.chartTitle;
            }
        }


        #endregion
    }
    /// <summary>
    /// Plain holder for one series: color is read only by the Spline path, and a non-null
    /// dataSource switches that path from Value points to property binding.
    /// </summary>
    public class ChartingSeries
    {
        public String label;
        public Color color;

        public Object dataSource;
        public String xPropertName;
        public String yPropertyName;


    }
}
