/*
 * Builds DevExpress SwiftPlot charts and data grids from gauge run data. The chart has two build
 * paths. updateChart overlays every gauge in the gauges list, using loadGaugeSeries for each one.
 * initChart draws one run in a mode chosen by the discharge, vibration and motor-temperature
 * flags, which its overloads set first. createGaugeSeries stamps each series with a one-letter Tag
 * ("P", "T", "R" or "V"), and after the series are added both paths use that tag to move series
 * onto secondary Y axes. Both paths also set rawDataSeries, which refreshAnnotation later indexes
 * to place event markers, so annotations belong after a chart load. The initDataGrid overloads
 * bind run points to a DevExpress grid or a WinForms DataGridView, renaming and hiding columns by
 * gauge model and feature.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using DevExpress.XtraCharts;
using MELDARA.Gauge;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid;
using System.Linq;
using DataView = System.Data.DataView;
using FontStyle = System.Drawing.FontStyle;
using MELDARA.Cal;
using DevExpress.XtraBars;
using MELDARA.CommonUI;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid.Views.Layout;
using MELDARA.Common;

namespace MELDARA.GaugeUI
{
    /// <summary>
    /// configureGridView is inherited from GridViewUtils and used only by the DataGridView overload
    /// of initDataGrid. Each instance draws into the single chart control handed to its
    /// constructor.
    /// </summary>
    public class GaugeChartUtil: GridViewUtils
    {
        /// <summary>
        /// Every chart method reads this control's Diagram through a direct cast to
        /// SwiftPlotDiagram, so a diagram of any other type throws InvalidCastException.
        /// </summary>
        DevExpress.XtraCharts.ChartControl gaugesChart;
        /// <summary>
        /// Filled by addGauge, singleGauge or updateChart(list). updateChart draws every entry, and
        /// initChart searches it by gaugeID to find the gauge behind a run. Null entries are
        /// skipped in both places.
        /// </summary>
        public List<BaseGauge> gauges;
        /// <summary>
        /// Reset at the start of each updateChart and set only there, when some gauge with points
        /// has audit data or graphCalcValues is on. initChart never touches it.
        /// </summary>
        bool hasChartData = false;

        /// <summary>
        /// Inserted into the temperature axis title only when updateChart plots calculated values.
        /// </summary>
        public string tempUnits = "C";
        /// <summary>
        /// Appended to the title that initChart(GaugeRunMgr) builds once the run has points.
        /// </summary>
        string sensorName = "";
        /// <summary>
        /// These three mode flags are written only by initChart(rd, discharge, vib, motorTemp).
        /// They persist, so a later direct call to initChart(rd) still uses the last mode set.
        /// </summary>
        bool isDischarge = false;
        bool isVibration = false;
        bool isMotorTemp = false;

        /// <summary>
        /// Points to the pressure (or Vib X) series added most recently. refreshAnnotation indexes
        /// its Points with the run's point index, so that index must match the order of the series'
        /// points.
        /// </summary>
        Series rawDataSeries = null;

        System.Drawing.Font AxisLableFont = new System.Drawing.Font("Arial", 11);
        System.Drawing.Font AxisTitleFont = new System.Drawing.Font("Arial", 14);

        public string defaultChartTitle;
        /// <summary>
        /// When true, quartz analog gauges get no REF series and no REF axis in either chart path.
        /// </summary>
        public bool excludeRef = false;
        /// <summary>
        /// Forces calculated pressure and temperature in place of frequency counts even for
        /// non-audit data.
        /// </summary>
        public bool graphCalcValues = false;
        /// <summary>
        /// graphExtTemp and graphExtPress add the system temperature and pressure series in
        /// addSystemSeries.
        /// </summary>
        public bool graphExtTemp = false;
        public bool graphExtPress = false;

        /// <summary>
        /// Seven-color palette read by index. loadGaugeSeries starts at index 0 (Red, Green), and
        /// initChart hands addSystemSeries index 2, so system series start at Blue.
        /// </summary>
        Color[] colors = new Color[] { Color.Red, Color.Green, Color.Blue, Color.Black, Color.Orange, Color.Azure, Color.Cyan };

        public GaugeChartUtil(ChartControl ctrl)
        {
            gaugesChart = ctrl;
            gauges = new List<BaseGauge>();
            defaultChartTitle = "Temperature / Pressure Data";
        }

        /// <summary>
        /// Duplicates are detected by the list's Equals check and silently ignored.
        /// </summary>
        public void addGauge(BaseGauge gauge)
        {
            if (!gauges.Contains(gauge))
            {
                gauges.Add(gauge);
            }
        }

        /// <summary>
        /// Does nothing if the gauge isn't in the list.
        /// </summary>
        public void removeGauge(BaseGauge gauge)
        {
            gauges.Remove(gauge);
        }

        public bool hasData()
        {
            return hasChartData;
        }

        /// <summary>
        /// Clears the existing list object rather than replacing it. If that list was handed in
        /// through updateChart(list), the caller's list is emptied too.
        /// </summary>
        public void singleGauge(BaseGauge gauge)
        {
            gauges.Clear(); 
            gauges.Add(gauge);
        }

        /// <summary>
        /// Widens the current visible Y ranges so the extremes of every run fit; it doesn't rebuild
        /// series. It reads SecondaryAxesY[0], which updateChart always creates and initChart
        /// creates outside vibration mode or for REF. Without a secondary axis, that index throws.
        /// </summary>
        public void updateRanges(List<BaseGauge> gauges)
        {
            GaugePoint gMin = new GaugePoint();
            GaugePoint gMax = new GaugePoint();
            gMin.initMin();
            gMax.initMax();
            foreach (BaseGauge bg in gauges)
            {
                if (bg != null && bg.CurrentRunMgr != null)
                {
                    // Only gauges that have a run manager add their minPoint and maxPoint to the
                    // combined extremes.
                    gMin.copyMin(bg.CurrentRunMgr.minPoint);
                    gMax.copyMax(bg.CurrentRunMgr.maxPoint);
                }
            }
            gMin.checkMinMax(gMin, gMax);
            SwiftPlotDiagram diagram = (SwiftPlotDiagram)gaugesChart.Diagram;
            if (diagram != null)
            {
                SwiftPlotDiagramAxisY axisY = diagram.AxisY;
                // Pressure is re-ranged only when the extremes plus a 3000 margin fall outside the
                // visible range. Example: visible 10000..20000 with a minimum of 8000 gives 5000 <
                // 10000, which triggers the re-range.
                if (gMin.pressFreq - 3000 < axisY.VisualRange.MinValue || gMax.pressFreq + 3000 > axisY.VisualRange.MaxValue)
                {
                    axisY.VisualRange.Auto = true;
                    double diff = gMax.pressFreq - gMin.pressFreq;
                    double tmin = gMin.pressFreq - 3000;
                    double tmax = gMax.pressFreq + 3000;
                    // A narrow spread uses the spread itself as the margin and keeps Auto on.
                    // Example: 30000..31000 gives diff 1000 and a range of 29000..32000. A spread
                    // of 30000..35000 keeps the 3000 margin, giving 27000..38000 with Auto off.
                    if(diff < 3000)
                    {
                        tmin = gMin.pressFreq - diff; ;
                        tmax = gMax.pressFreq + diff;
                    }else
                    {
                        axisY.VisualRange.Auto = false;
                    }
                    // When the spread is zero, the two bounds coincide, so the range is left as it
                    // was.
                    if(tmin < tmax)
                    {
                        axisY.VisualRange.SetMinMaxValues(tmin, tmax);
                    }
                }
                SwiftPlotDiagramSecondaryAxisY axisY2 = diagram.SecondaryAxesY[0];
                // Temperature is widened with a fixed 20-unit margin on each side. Example:
                // 500..600 becomes 480..620 whenever either end leaves the visible range.
                if (gMin.tempFreq < axisY2.VisualRange.MinValue || gMax.tempFreq > axisY2.VisualRange.MaxValue)
                {
                    axisY2.VisualRange.Auto = false;
                    axisY2.VisualRange.SetMinMaxValues(gMin.tempFreq - 20.0, gMax.tempFreq + 20.0);
                }
            }
        }

        /// <summary>
        /// Stores the caller's list reference itself, so later changes to that list also change
        /// what updateChart draws.
        /// </summary>
        public void updateChart(List<BaseGauge> gauges)
        {
            this.gauges = gauges;
            updateChart();
        }

        /// <summary>
        /// Rebuilds the chart from scratch. It clears the series, adds series for every gauge that
        /// has points, and gathers the combined extremes. It then sets the axis titles and ranges
        /// and rebuilds the secondary axes, binding "T" and "R" series to them.
        /// </summary>
        public void updateChart()
        {          
            GaugePoint gMin = new GaugePoint();
            GaugePoint gMax = new GaugePoint();
            gMin.initMin();
            gMax.initMax();
            string pressTitle = "";
            string tempTitle = "";
            int tempPadding = 20;
            int pressPadding = 20;

            gaugesChart.Series.Clear();
            hasChartData = false;

            GaugeRunMgr g;
            // Once any gauge is quartz analog, this stays true for the rest of the loop. Every
            // later gauge with points then overwrites refFreq with its first point's spare1, so
            // the last such gauge decides the REF fallback.
            bool isQuartzAnalog = false;
            double refFreq = 7194919.13;
            foreach (BaseGauge gg in gauges)
            {
                if (gg != null && GaugeTypes.isQuartzAnalog(gg.Model))
                {
                    isQuartzAnalog = true;
                }
                if (gg != null && gg.hasPoints())
                {
                    bool isAudit = true;
                    if (!gg.CurrentRunMgr.isAuditData())
                    {
                        isAudit = false;
                    }
                    g = gg.CurrentRunMgr;
                    if (isQuartzAnalog)
                    {
                        refFreq = g.cdata[0].spare1;
                    }
                    // Titles are rewritten for each gauge with points, so with a mix of audit and
                    // raw gauges the last one decides both axis titles.
                    if (isAudit || graphCalcValues)
                    {
                        hasChartData = true;
                        pressTitle = "Pressure - PsiA";
                        tempTitle = String.Format("Temperature - {0}", tempUnits);
                        tempPadding = 5;
                        pressPadding = 5;
                    }
                    else
                    {
                        pressTitle = "Pressure Frequency - Hz";
                        tempTitle = "Temperature Frequency - Hz";
                    }

                    gMin.copyMin(g.minPoint);
                    gMax.copyMax(g.maxPoint);
                    loadGaugeSeries(gg);
                }
            }
            SwiftPlotDiagram diagram = (SwiftPlotDiagram)gaugesChart.Diagram;
            if (diagram != null)
            {
                SwiftPlotDiagramAxisY axisY = diagram.AxisY;
                axisY.Title.Text = pressTitle;
                axisY.Title.Visible = true;
                axisY.Title.TextColor = Color.Red;
                axisY.Title.Font = AxisTitleFont;
                axisY.Label.Font = AxisLableFont;
                if (graphCalcValues)
                {
                    // Example: calculated pressure 2..100 with padding 5 gives -3, which is raised
                    // to 0 because the maximum is non-negative. The range becomes 0..105.
                    if (gMin.CalculatedPressure < gMax.CalculatedPressure)
                    {
                        axisY.WholeRange.Auto = true;
                        double tt = gMin.CalculatedPressure - pressPadding;
                        if(tt < 0 && gMax.CalculatedPressure >= 0)
                        {
                            tt = 0;
                        }
                        axisY.WholeRange.SetMinMaxValues(tt, gMax.CalculatedPressure + pressPadding);
                    }
                }
                else if (gMin.pressFreq < gMax.pressFreq)
                {
                    axisY.WholeRange.Auto = false;
                    // Frequency ranges are floored at zero whatever the maximum is.
                    double t = gMin.pressFreq - pressPadding;
                    if (t < 0) t = 0;
                    axisY.WholeRange.SetMinMaxValues(t, gMax.pressFreq + pressPadding);
                }
                SwiftPlotDiagramAxisX axisX = diagram.AxisX;
                axisX.Title.Text = "Elapsed Time - Hrs";
                axisX.Title.Visible = true;
                axisX.Title.TextColor = Color.Blue;
                axisX.Title.Font = AxisTitleFont;
                axisX.Label.Font = AxisLableFont;
                // Secondary axes are cleared and recreated on every call so temperature and REF
                // axes don't pile up over repeated updates.
                diagram.SecondaryAxesY.Clear();
                SwiftPlotDiagramSecondaryAxisY axisY2 =  new SwiftPlotDiagramSecondaryAxisY();
                axisY2.Title.Visible = true;
                axisY2.Title.Text = tempTitle;
                axisY2.Title.TextColor = Color.Green;
                axisY2.Label.TextColor = Color.Green;
                axisY2.Title.Font = AxisTitleFont;
                axisY2.Label.Font = AxisLableFont;
                if (graphCalcValues)
                {
                    // The temperature range is set only when min < max. With a single value, or no
                    // data, the axis keeps its default range.
                    if (gMin.CalculatedTemperature < gMax.CalculatedTemperature)
                    {
                        axisY2.WholeRange.Auto = true;
                        double tt = gMin.CalculatedTemperature - tempPadding;
                        axisY2.WholeRange.SetMinMaxValues(tt, gMax.CalculatedTemperature + tempPadding);
                    }
                }
                else if (gMin.tempFreq < gMax.tempFreq)
                {
                    axisY2.WholeRange.Auto = false;
                    double t = gMin.tempFreq - tempPadding;
                    axisY2.WholeRange.SetMinMaxValues(t, gMax.tempFreq + tempPadding);
                }
                diagram.SecondaryAxesY.Add(axisY2);
                SwiftPlotDiagramSecondaryAxisY axisRef = null;
                if (isQuartzAnalog && !this.excludeRef)
                {
                    axisRef = new SwiftPlotDiagramSecondaryAxisY();
                    axisRef.Title.Visible = true;
                    axisRef.Title.Text = "REF - Hz";
                    axisRef.Title.TextColor = Color.Blue;
                    axisRef.Label.TextColor = Color.Blue;
                    axisRef.Title.Font = AxisTitleFont;
                    axisRef.Label.Font = AxisLableFont;
                    // The REF range is the spare1 extremes ±20. A bound above 1e11 is replaced
                    // from refFreq instead: the max becomes refFreq + 1000 and the min becomes
                    // refFreq - 20.
                    double max = gMax.spare1 + 20.0;
                    if (max > 100000000000)
                    {
                        max = refFreq + 1000;
                    }
                    double min = gMin.spare1 - 20.0;
                    if (min > 100000000000)
                    {
                        min = refFreq - 20;
                    }
                    axisRef.VisualRange.Auto = false;
                    axisRef.VisualRange.SetMinMaxValues(min, max);
                    diagram.SecondaryAxesY.Add(axisRef);
                }
                // Series are moved by tag only when there is more than one. "T" goes to the
                // temperature axis and "R" to the REF axis, and all others stay on the primary Y
                // axis. Tag must be non-null, which createGaugeSeries guarantees.
                if (gaugesChart.Series.Count > 1)
                {
                    for (int i = 0; i < gaugesChart.Series.Count; i++)
                    {
                        Series s = gaugesChart.Series[i];
                        if (s.Tag.Equals("T"))
                        {
                            ((SwiftPlotSeriesViewBase)s.View).AxisY = axisY2;
                        }
                        if (s.Tag.Equals("R"))
                        {
                            ((SwiftPlotSeriesViewBase)s.View).AxisY = axisRef;                      
                        }
                    }
                }
                // Zooming and scrolling on both axes are turned off whenever any drawn gauge is
                // quartz analog.
                if(!isQuartzAnalog)
                {
                    diagram.EnableAxisXZooming = true;
                    diagram.EnableAxisYZooming = true;
                    diagram.EnableAxisXScrolling = true;
                    diagram.EnableAxisYScrolling = true;
                }else
                {
                    diagram.EnableAxisXZooming = false;
                    diagram.EnableAxisYZooming = false;
                    diagram.EnableAxisXScrolling = false;
                    diagram.EnableAxisYScrolling = false;
                }
                // The crosshair header and the X axis label show elapsed time with five decimals.
                gaugesChart.CrosshairOptions.GroupHeaderPattern = "Time: {A:F5}";
                diagram.AxisX.CrosshairAxisLabelOptions.Pattern = "Time: {A:F5}";
            }
            // The chart title is reset to defaultChartTitle on every update.
            gaugesChart.Titles.Clear();
            gaugesChart.Titles.Add(new ChartTitle());
            gaugesChart.Titles[0].Text = defaultChartTitle;
            gaugesChart.Update();
        }
    

        public void refreshData()
        {
            gaugesChart.RefreshData();
        }

        /// <summary>
        /// Adds system pressure and temperature series, named from the serial number plus "-SysP"
        /// or "-SysT", when graphExtPress or graphExtTemp is set. cindex is passed by ref so colors
        /// continue from the caller's position. Example: a start of 2 gives Blue for pressure, then
        /// Black for temperature.
        /// </summary>
        protected void addSystemSeries(GaugeRunMgr gr, ref int cindex)
        {
            string pressure = "Pressure";
            string temperature = "Temperature";
            string sname = String.Format("{0}-Sys", gr.gaugeSN);
            if (graphExtPress)
            {
                Series s = createGaugeSeries(gr, sname + "P", pressure, "P", colors[cindex++]);
                gaugesChart.Series.Add(s);
            }
            if (graphExtTemp)
            {
                if (cindex > colors.Length) cindex = 0;
                Series s2 = createGaugeSeries(gr, sname + "T", temperature, "T", colors[cindex++]);
                gaugesChart.Series.Add(s2);
            }
            if (cindex > colors.Length) cindex = 0;
        }

        /// <summary>
        /// Adds one gauge's pressure and temperature series, a REF series for quartz analog models
        /// unless excluded, then the optional system series. A null gauge, or one without points,
        /// adds nothing.
        /// </summary>
        public void loadGaugeSeries(BaseGauge gt)
        {
            if (gt == null || !gt.hasPoints())
            {
                return;
            }
            // The palette index restarts at 0 for every gauge, so each overlaid gauge's pressure
            // and temperature series get the same Red and Green. They differ only by the
            // serial-number series name.
            int ci = 0;
            string pressure = "PressureFrequency";
            string temperature = "TempFrequency";
            bool isAudit = true;
            GaugeRunMgr gr = gt.CurrentRunMgr;
            if (!gr.isAuditData())
            {
                isAudit = false;
            }
            // Only these four gauge classes switch to the calculated columns, and only for audit
            // data or graphCalcValues. All other gauges always plot the frequency columns.
            if (gt is MemGauge || gt is GICGauge || gt is SPSGauge || gt is XTQGauge)
            {
                if (isAudit || graphCalcValues)
                {
                    pressure = "CalculatedPressure";
                    temperature = "CalculatedTemperature";
                }
            }

            Series pSeries = createGaugeSeries(gr, gt.serialNumber, pressure, "P", Color.Red);
            if (pSeries.View != null)
            {
                pSeries.View.Color = colors[ci++];
                if (ci > colors.Length) ci = 0;
            }
            // After updateChart, this holds the pressure series of the last gauge drawn.
            rawDataSeries = pSeries;
            gaugesChart.Series.Add(pSeries);

            Series tSeries = createGaugeSeries(gr, gt.serialNumber, temperature, "T", Color.Green);
            tSeries.Visible = true;
            if (tSeries.View != null)
            {
                if (ci >= colors.Length) ci = 0;
                tSeries.View.Color = colors[ci++];
                if (ci > colors.Length) ci = 0;
            }
            gaugesChart.Series.Add(tSeries);

            // The REF series plots Spare1 on the "R" axis and keeps only points below 1e11. Any
            // exception while creating or filtering it is ignored, so the P and T series stay.
            if (GaugeTypes.isQuartzAnalog(gt.model) && !this.excludeRef)
            {
                try
                {
                    Series rSeries = createGaugeSeries(gr, gt.serialNumber, "Spare1", "R", Color.Blue);
                    gaugesChart.Series.Add(rSeries);
                    DataFilter df = new DataFilter("Spare1", "System.double", DataFilterCondition.LessThan, 100000000000.0);
                    rSeries.DataFiltersConjunctionMode = DevExpress.XtraCharts.ConjunctionTypes.And;
                    rSeries.DataFilters.Add(df);
                }
                catch (Exception)
                {

                }
            }
            // ci is 2 here, so system series continue with Blue and Black.
            addSystemSeries(gr, ref ci);
        }

        

        #region GRID
        /// <summary>
        /// Binds rd.cdata and generates one column per property. It then sets captions and
        /// visibility by gauge class, model string and features. Every column is looked up by field
        /// name, so the point type must expose all of them or the lookup yields no column and the
        /// access throws.
        /// </summary>
        public void initDataGrid(BaseGauge g, GaugeRunMgr rd, GridControl textGrid, GridView gridView)
        {
            if (rd == null)
            {
                return;
            }
            bool hasData = false;
            if (rd.cdata != null)
            {
                if (rd.cdata != null)
                {
                    textGrid.DataSource = rd.cdata;
                }
                else
                {
                    hasData = true;
                }
            }

            if (hasData)
            {
                return;
            }
            // Columns must exist before the caption and visibility changes below can find them.
            gridView.PopulateColumns();
            gridView.Columns["TempFrequency"].Caption = "Temp. Count.";
            gridView.Columns["PressureFrequency"].Caption = "Press. Count.";
            // Elapsed hours are shown as days.hours:minutes:seconds through ElapsedTimeFormat.
            // Example: 25.5 displays as 01.01:30:00.
            gridView.Columns["ElapsedTime"].DisplayFormat.Format = (IFormatProvider)new ElapsedTimeFormat();
            if (rd.cdata != null)
            {
                gridView.Columns["CalculatedPressure"].Visible = false;
                gridView.Columns["CalculatedTemperature"].Visible = false;
                // GIC gauges show calculated values instead of raw counts.
                if (g is GICGauge)
                {
                    gridView.Columns["CalculatedPressure"].Visible = true;
                    gridView.Columns["CalculatedTemperature"].Visible = true;
                    gridView.Columns["TempFrequency"].Visible = false;
                    gridView.Columns["PressureFrequency"].Visible = false;                    
                }
                gridView.Columns["Temperature"].Caption = "System Temp";
                gridView.Columns["Pressure"].Caption = "System Press";
                gridView.Columns["DischargeCalculatedPressure"].Visible = false;
                gridView.Columns["DischargeCalculatedTemperature"].Visible = false;
                gridView.Columns["RawDataDtlID"].Visible = false;
                gridView.Columns["VibTemperatureFrequency"].Visible = false;
                gridView.Columns["MotorRTDOhms"].Caption = "Motor RTD";
                gridView.Columns["DischargeTemperatureFrequency"].Visible = false;
                gridView.Columns["DischargePressureFrequency"].Visible = false;
                // The branches are checked in order. A model containing "QTD" or "DQT" shows the
                // calculated columns under frequency captions and skips the quartz analog and
                // SpyPro branches.
                if (g.model.Contains("QTD") || g.model.Contains("DQT"))
                {
                    gridView.Columns["CalculatedTemperature"].Visible = true;
                    gridView.Columns["CalculatedPressure"].Visible = true;
                    gridView.Columns["CalculatedTemperature"].Caption = "Temp. Freq.";
                    gridView.Columns["CalculatedPressure"].Caption = "Press. Freq.";
                }
                else if (GaugeTypes.isQuartzAnalog(g.model))
                {
                    gridView.Columns["Spare1"].Visible = true;
                    gridView.Columns["Spare1"].Caption = "Ref";
                }
                else if (GaugeTypes.isSpyPro(g.model))
                {
                    gridView.Columns["Spare1"].Visible = true;
                    gridView.Columns["Spare1"].Caption = "Vib Z";
                    gridView.Columns["VibTempCalc"].Visible = true;
                    gridView.Columns["VibTempCalc"].Caption = "WYE";
                }
                else {
                    gridView.Columns["Spare1"].Visible = false;
                }
                // Each feature check either hides its columns or gives them a readable caption.
                if (!g.hasFeature(GaugeFeature.MotorRTD))
                {
                    gridView.Columns["MotorRTDOhms"].Visible = false;
                }
                else
                {
                    gridView.Columns["MotorRTDOhms"].Caption = "Motor Temp";
                }
                if (!g.hasFeature(GaugeFeature.DPress))
                {
                    gridView.Columns["DischargePressureFrequency"].Visible = false;
                    gridView.Columns["DischargeCalculatedPressure"].Visible = false;
                }
                else
                {
                    gridView.Columns["DischargePressureFrequency"].Caption = "Discharge Pressure";
                }
                if (!g.hasFeature(GaugeFeature.Vibration))
                {
                    gridView.Columns["VibTemperatureFrequency"].Visible = false;
                    gridView.Columns["VibrationX"].Visible = false;
                    gridView.Columns["VibrationY"].Visible = false;
                }
                else
                {
                    gridView.Columns["VibTemperatureFrequency"].Caption = "Vib. Temperature";
                }
            }
            foreach (GridColumn c in gridView.Columns)
            {
                // DateTime columns are shown with the time first, then the date.
                if (c.ColumnType == typeof(DateTime)){
                    c.DisplayFormat.FormatString = "HH:mm:ss yyyy-MM-dd";
                }
            }
            foreach (GridColumn c in gridView.Columns)
            {
                c.AppearanceCell.Font = AxisLableFont;
            }
            // Best-fit runs after the larger cell font is applied so column widths account for it.
            gridView.BestFitColumns();
        }

        /// <summary>
        /// Binds the run's combined points instead of cdata and enables multi-select. A null or
        /// empty run unbinds the grid and drops its columns. Any exception, such as a main view
        /// that isn't a GridView or no RunDateTime column, is swallowed and the grid is left partly
        /// set up.
        /// </summary>
        public void initDataGrid(GaugeRunMgr rd, GridControl textGrid)
        {
            try
            {
                GridView gridView = textGrid.MainView as GridView;
                if (rd == null || !rd.hasPoints())
                {
                    textGrid.DataSource = null;
                    gridView.Columns.Clear();
                }
                else
                {
                    textGrid.DataSource = rd.getCombinedPoints();
                    gridView.Columns["RunDateTime"].DisplayFormat.FormatString = "yyyy-MM-dd HH:mm:ss";
                    gridView.OptionsSelection.MultiSelect = true;
                    textGrid.RefreshDataSource();
                    foreach (GridColumn c in gridView.Columns)
                    {
                        c.AppearanceCell.Font = AxisLableFont;
                    }
                }
            }
            catch
            { }
        }
        #endregion

        /// <summary>
        /// Takes the sensor name and the discharge and vibration modes from the calibration and
        /// always turns motor-temperature mode off. A null calibration changes nothing and draws
        /// nothing.
        /// </summary>
        public void initChart(CalibrationData calWithFocus, GaugeRunMgr rd)
        {
            if (calWithFocus != null)
            {
                this.sensorName = calWithFocus.SensorName;
                //Update Chart
                initChart(rd, calWithFocus.isDischarge(), calWithFocus.isVibration(), false);
            }
        }

        public void initChart(GaugeRunMgr rd, bool discharge, bool vib, bool motorTemp)
        {
            this.isDischarge = discharge;
            this.isVibration = vib;
            this.isMotorTemp = motorTemp;
            initChart(rd);
        }

        /// <summary>
        /// Creates a SwiftPlot series with ElapsedTime as a numeric argument and one value column,
        /// bound to rd.cdata when rd isn't null. The Tag holds seriesType so the chart builders can
        /// later bind it to an axis. "P", "T", "R" and "V" each get their own crosshair label; any
        /// other tag keeps the default.
        /// </summary>
        public Series createGaugeSeries(GaugeRunMgr rd, string seriesName, string rangeLabel, string seriesType, Color color)
        {
            Series series = new Series(seriesName, ViewType.SwiftPlot);
            series.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            if (rd != null)
            {
                series.DataSource = rd.cdata;
            }
            series.ArgumentDataMember = "ElapsedTime";
            series.ValueDataMembers.AddRange(new string[] { rangeLabel });
            if (series.View != null)
            {
                series.View.Color = color;
            }
            series.Tag = seriesType;
            if (seriesType.Equals("P"))
            {
                series.CrosshairLabelPattern = "{S} Press {V:F2}";
            }
            if (seriesType.Equals("T"))
            {
                series.CrosshairLabelPattern = "{S} Temp {V:F2}";
            }
            if (seriesType.Equals("R"))
            {
                series.CrosshairLabelPattern = "{S} Ref {V:F2}";
            }
            if (seriesType.Equals("V"))
            {
                series.CrosshairLabelPattern = "{S} Vib {V:F2}";
            }
            series.Visible = true;
            return series;
        }

        /// <summary>
        /// Draws a single run. The plotted columns are chosen in a fixed order: frequency by
        /// default, then audit or calculated, then discharge, then vibration, then motor
        /// temperature, and later choices win. Example: discharge and motor temperature together
        /// plot DischargePressureFrequency against MotorRTDOhms.
        /// </summary>
        public void initChart(GaugeRunMgr rd)
        {
            if (rd == null)
            {
                return;
            }
            if (sensorName == null || sensorName.Length > 0)
            {
                if (rd != null && rd.serialNumbers != null && rd.serialNumbers.Count > 0)
                {
                    sensorName = rd.serialNumbers[0];
                }
            }
            bool isQuartzAnalog = false;
            double refFreq = 7194919.13;
            string prangeArgument = "PressureFrequency";
            string trangeArgument = "TempFrequency";
            string title = defaultChartTitle;
            // Raw frequency runs get wide pads (3000 pressure, 50 temperature); audit or
            // calculated runs get 10 and 2.
            int tempPad = 50;
            int pressPad = 3000;         
            BaseGauge bg = null;
            // Looks up the gauge object for this run by gaugeID, only for the SpyPro vibration
            // checks. If it isn't in gauges, those checks are skipped.
            foreach(BaseGauge b in gauges)
            {
                if(b!=null && b.gaugeID == rd.gaugeID)
                {
                    bg = b;
                    break;
                }
            }
            if (rd != null && rd.cdata.Count > 0)
            {
                // A run counts as quartz analog if either its serial number or its gauge type
                // matches, and refFreq then comes from its first point's spare1.
                if (GaugeTypes.isQuartzAnalog(rd.gaugeSN) || GaugeTypes.isQuartzAnalog(rd.gaugeType))
                {
                    isQuartzAnalog = true;
                    refFreq = rd.cdata[0].spare1;
                }
                if (rd.isAuditData() || graphCalcValues)
                {
                    pressPad = 10;
                    tempPad = 2;
                    // True audit points plot the calculated columns. Other runs shown with
                    // graphCalcValues plot the system Pressure and Temperature columns instead.
                    if (rd.dataPointType == GaugePointType.AUDIT)
                    {
                        prangeArgument = "CalculatedPressure";
                        trangeArgument = "CalculatedTemperature";
                    }
                    else
                    {
                       prangeArgument = "Pressure";
                       trangeArgument = "Temperature";
                    }
                    title = "Audit Data";
                }
                title += String.Format(" {0}",sensorName);
            }
            if (isDischarge)
            {
                prangeArgument = "DischargePressureFrequency";
                trangeArgument = "DischargeTemperatureFrequency";
            }
            if (isVibration)
            {
                prangeArgument = "VibrationX";
                if (bg != null && GaugeTypes.isSpyPro(bg.model))
                {
                    trangeArgument = "VibrationX";
                }
                // The vibration title replaces any audit title and sensor name and uses the run's
                // serial number.
                title = "Vibration Data " + rd.gaugeSN; 
            }
            if (isMotorTemp)
            {
                trangeArgument = "MotorRTDOhms";
            }

            Series pSeries = null;
            Series tSeries = null;
            Series xSeries = null;
            Series ySeries = null;
            
            if (!isVibration)
            {
                pSeries = createGaugeSeries(rd, "Gauge Press.", prangeArgument, "P", Color.Red);
                tSeries = createGaugeSeries(rd, "Gauge Temp.", trangeArgument, "T", Color.Green);
            }
            else
            {
                // In vibration mode, the first series plots prangeArgument, which is VibrationX.
                pSeries = createGaugeSeries(rd, "Vib X", prangeArgument, "V", Color.Green);
                tSeries = createGaugeSeries(rd, "Vib Y", "VibrationY", "V", Color.Red);
                if (bg != null && GaugeTypes.isSpyPro(bg.model))
                {
                    xSeries = createGaugeSeries(rd, "Vib Z", "Spare1", "V", Color.Blue);
                }
            }
            // Old series and annotations are removed before the new series are added.
            gaugesChart.Series.Clear();
            gaugesChart.Annotations.Clear();
            // For quartz analog runs, points whose plotted value is 1e11 or more are dropped from
            // both main series.
            if (isQuartzAnalog)
            {
                DataFilter df = new DataFilter(prangeArgument, "System.double", DataFilterCondition.LessThan, 100000000000.0);
                pSeries.DataFiltersConjunctionMode = DevExpress.XtraCharts.ConjunctionTypes.And;
                pSeries.DataFilters.Add(df);
                DataFilter df2 = new DataFilter(trangeArgument, "System.double", DataFilterCondition.LessThan, 100000000000.0);
                tSeries.DataFiltersConjunctionMode = DevExpress.XtraCharts.ConjunctionTypes.And;
                tSeries.DataFilters.Add(df2);
            }
            // The first series, pressure or Vib X, becomes the anchor series for
            // refreshAnnotation.
            rawDataSeries = pSeries;
            gaugesChart.Series.Add(pSeries);
            gaugesChart.Series.Add(tSeries);
            if (xSeries != null)
            {
                gaugesChart.Series.Add(xSeries);
            }
            if (ySeries != null)
            {
                gaugesChart.Series.Add(ySeries);
            }
            // Starting at 2 gives the system series Blue and Black instead of the Red and Green
            // already used.
            int ci = 2;
            addSystemSeries(rd, ref ci);
            Series rSeries = null;
            if (isQuartzAnalog && !this.excludeRef)
            {
                try
                {
                    rSeries = createGaugeSeries(rd, rd.gaugeSN, "Spare1", "R", Color.Blue);
                    gaugesChart.Series.Add(rSeries);
                    DataFilter df3 = new DataFilter("Spare1", "System.double", DataFilterCondition.LessThan, 100000000000.0);
                    rSeries.DataFiltersConjunctionMode = DevExpress.XtraCharts.ConjunctionTypes.And;
                    rSeries.DataFilters.Add(df3);
                }
                catch (Exception)
                {

                }
            }
            gaugesChart.Titles.Clear();
            gaugesChart.Titles.Add(new ChartTitle());
            gaugesChart.Titles[0].Text = title;
            SwiftPlotDiagram diagram = (SwiftPlotDiagram)gaugesChart.Diagram;
            if (diagram != null)
            {
                diagram.SecondaryAxesY.Clear();
                diagram.AxisY.Title.TextColor = System.Drawing.Color.Red;
                diagram.AxisY.Label.TextColor = System.Drawing.Color.Red;
                diagram.AxisY.Title.Font = AxisTitleFont;
                diagram.AxisY.Label.Font = AxisLableFont;
                diagram.AxisX.Title.Text = "Elapsed Time-Hrs";
                diagram.AxisX.Title.TextColor = System.Drawing.Color.Blue;
                diagram.AxisX.Label.TextColor = System.Drawing.Color.Blue;
                diagram.AxisX.Title.Visible = true;
                diagram.AxisX.Title.Font = AxisTitleFont;
                diagram.AxisX.Label.Font = AxisLableFont;
                diagram.EnableAxisXZooming = true;
                diagram.EnableAxisYZooming = true;
                diagram.EnableAxisXScrolling = true;
                diagram.EnableAxisYScrolling = true;
                // The green temperature axis exists only outside vibration mode, and every "T"
                // series is bound to it.
                if (!isVibration)
                {
                    SwiftPlotDiagramSecondaryAxisY secAxisY = new SwiftPlotDiagramSecondaryAxisY();
                    secAxisY.Color = Color.Green;
                    secAxisY.Title.TextColor = System.Drawing.Color.Green;
                    secAxisY.Label.TextColor = System.Drawing.Color.Green;
                    secAxisY.Title.Font = AxisTitleFont;
                    secAxisY.Label.Font = AxisLableFont;
                    diagram.SecondaryAxesY.Add(secAxisY);
                    foreach (Series s in gaugesChart.Series)
                    {
                        if (s.Tag.Equals("T"))
                        {
                            ((SwiftPlotSeriesViewBase)s.View).AxisY = secAxisY;
                        }
                    }
                    if (rd != null)
                    {
                        // Audit and calculated ranges use the calcPr and calcTe extremes plus the
                        // small pads. Any exception is ignored, leaving the default ranges.
                        if (rd.isAuditData() || graphCalcValues)
                        {
                            try
                            {
                                diagram.AxisY.WholeRange.SetMinMaxValues(rd.minPoint.calcPr - pressPad, rd.maxPoint.calcPr + pressPad);
                                secAxisY.WholeRange.SetMinMaxValues(rd.minPoint.calcTe - tempPad, rd.maxPoint.calcTe + tempPad);
                            }
                            catch (Exception)
                            {

                            }
                        }
                        else if (rd != null)
                        {
                            // Very low pressure counts get a pad of 10 in place of 3000. Example:
                            // 5..25 gives an axis of -5..35.
                            if (rd.minPoint.pressFreq < 20 && rd.maxPoint.pressFreq < 30)
                            {
                                pressPad = 10;
                            }
                            try
                            {
                                if (!isDischarge)
                                {
                                    // Each range is set only when max exceeds min, so a flat run
                                    // keeps the default range.
                                    if (rd.maxPoint.pressFreq > rd.minPoint.pressFreq)
                                    {
                                        diagram.AxisY.WholeRange.SetMinMaxValues(rd.minPoint.pressFreq - pressPad, rd.maxPoint.pressFreq + pressPad);
                                    }
                                    if (rd.minPoint.tempFreq < rd.maxPoint.tempFreq)
                                    {
                                        secAxisY.WholeRange.SetMinMaxValues(rd.minPoint.tempFreq - tempPad, rd.maxPoint.tempFreq + tempPad);
                                    }
                                }
                                else
                                {

                                    // Discharge extremes are computed directly from the points. A
                                    // non-empty cdata is needed here, because Min and Max throw on
                                    // an empty sequence.
                                    double dpmin = rd.cdata.Min(x => x.dischPressFreq);
                                    double dpmax = rd.cdata.Max(x => x.dischPressFreq);
                                    double tpmin = rd.cdata.Min(x => x.dischTempFreq);
                                    double tpmax = rd.cdata.Max(x => x.dischTempFreq);
                                    if (dpmax > dpmin)
                                    {
                                        // The bounds come out to 95% of the minimum and 105% of
                                        // the maximum. Example: 2000..2400 gives 1900..2520.
                                        diagram.AxisY.WholeRange.SetMinMaxValues(dpmin - (dpmin - dpmin * 0.95), dpmax + (dpmax - dpmax * 0.95));
                                    }
                                    if (tpmax > tpmin)
                                    {
                                        secAxisY.WholeRange.SetMinMaxValues(tpmin - (tpmin - tpmin * 0.95), tpmax + (tpmax - tpmax * 0.95));
                                    }
                                }
                                // The visible X range starts at 0 and ends at the last combined
                                // point's elapsed time. This happens only for non-audit,
                                // non-vibration runs.
                                diagram.AxisX.VisualRange.SetMinMaxValues(0, rd.lastCombinedPoint.ElapsedTime);
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }

                SwiftPlotDiagramSecondaryAxisY secAxisYRef = null;
                int sc = 0;
                // The REF axis spans refFreq ±80. Example: a refFreq of 1000 gives 920..1080. Only
                // the REF series created above is bound to it.
                if (isQuartzAnalog && !this.excludeRef)
                {
                    secAxisYRef = new SwiftPlotDiagramSecondaryAxisY();
                    sc++;
                    secAxisYRef.Title.Visible = true;
                    secAxisYRef.Title.Text = "REF - Hz";
                    secAxisYRef.Title.TextColor = System.Drawing.Color.Blue;
                    secAxisYRef.Label.TextColor = System.Drawing.Color.Blue;
                    double max = refFreq + 80;
                    double min = refFreq - 80;
                    secAxisYRef.WholeRange.Auto = false;
                    secAxisYRef.WholeRange.SetMinMaxValues(min, max);
                    diagram.SecondaryAxesY.Add(secAxisYRef);
                    if (rSeries != null)
                    {
                        ((SwiftPlotSeriesViewBase)rSeries.View).AxisY = secAxisYRef;
                    }
                }
                diagram.AxisX.Tickmarks.MinorVisible = false;
                diagram.AxisX.Tickmarks.Visible = false;
                foreach (Series s in gaugesChart.Series)
                {
                    // Tooltips show the argument to four decimals and the value to three.
                    s.ToolTipPointPattern = "{A:F4} {V:F3}";
                }

                gaugesChart.SeriesTemplate.CrosshairLabelPattern = "{A}";
            }
        }

        /// <summary>
        /// The chart is stretched to fill the printed page.
        /// </summary>
        public void printPreview()
        {
            gaugesChart.OptionsPrint.SizeMode = DevExpress.XtraCharts.Printing.PrintSizeMode.Stretch;
            gaugesChart.ShowPrintPreview();
        }

        /// <summary>
        /// Adds a movable text label "P&lt;pcount&gt;" anchored to the rawDataSeries point at the
        /// event's index, with a connector 50 long. An index below zero means the event has no
        /// point, and nothing is added.
        /// </summary>
        public void refreshAnnotation(GaugeRunMgr rd, int pcount, GaugeEvent gevent)
        {
            int p = rd.getPointIndex(gevent.runidx, gevent.seq, 0);
            if (p >= 0)
            {
                string title = String.Format("P{0}", pcount);
                TextAnnotation ann = new TextAnnotation(title, title);
                SeriesPointAnchorPoint sp = new SeriesPointAnchorPoint(rawDataSeries.Points[p]);
                RelativePosition rp = new RelativePosition();
                rp.ConnectorLength = 50;
                ann.ShapePosition = rp;
                ann.AnchorPoint = sp;
                ann.RuntimeMoving = true;
                gaugesChart.AnnotationRepository.Add(ann);
            }
        }

        /// <summary>
        /// Numbers the labels P0, P1 and so on in event order, with Begin/EndUpdate batching the
        /// redraw. Old labels are cleared only when the run has events; with none, the existing
        /// ones stay.
        /// </summary>
        public void refreshAnnotations(GaugeRunMgr rd)
        {
            if (rd.events != null && rd.events.Count > 0)
            {
                gaugesChart.AnnotationRepository.BeginUpdate();
                gaugesChart.AnnotationRepository.Clear();
                int pcount = 0;
                foreach (GaugeEvent gevent in rd.events)
                {
                    refreshAnnotation(rd, pcount++, gevent);
                }
                gaugesChart.AnnotationRepository.EndUpdate();
            }
        }

        /// <summary>
        /// Widens or narrows the visible Y range by the grid spacing times the wheel lines.
        /// Example: Delta 120 with 3 scroll lines gives a multiplier of 3. A spacing of 10 then
        /// moves each bound outward by 30, and a negative Delta moves them inward.
        /// </summary>
        private void onGraphMouseWheel(object sender, MouseEventArgs e)
        {
            SwiftPlotDiagram diagram = (SwiftPlotDiagram)gaugesChart.Diagram;
            double gridSpacing = diagram.RangeControlNumericGridOptions.GridSpacing;
            int multiplier = e.Delta * SystemInformation.MouseWheelScrollLines / 120;
            gridSpacing *= multiplier;
            double tempMin = (double)diagram.AxisY.VisualRange.MinValue;
            double tempMax = (double)diagram.AxisY.VisualRange.MaxValue;
            tempMin = tempMin - gridSpacing;
            tempMax += gridSpacing;
            diagram.AxisY.VisualRange.MinValue = tempMin;
            diagram.AxisY.VisualRange.MaxValue = tempMax;
        }

        /// <summary>
        /// Leaves the chart and gauge list unset, so only the grid methods that don't touch them
        /// fit an instance built this way.
        /// </summary>
        public GaugeChartUtil()
        {
        }

        /// <summary>
        /// Unbinds the grid and clears its columns first, so a null or empty run leaves the grid
        /// blank. Exceptions are swallowed.
        /// </summary>
        public void initDataGrid(GaugeRunMgr rd, DataGridView grid)
        {
            try
            {
                grid.DataSource = null;
                grid.Columns.Clear();
                if (rd == null || !rd.hasPoints())
                {
                    return;
                }
                grid.DataSource = rd.getCombinedPoints();                
            }
            catch
            { }
        }

        public void initDataGrid(DataGridView grid)
        {
            base.configureGridView(grid, false);
        }

        /// <summary>
        /// Returns itself for any requested format type and ignores the format string. The value is
        /// always read as hours: 1.75 prints as 00.01:45:00.
        /// </summary>
        private class ElapsedTimeFormat : IFormatProvider, ICustomFormatter
        {
            public object GetFormat(System.Type type)
            {
                return this;
            }

            public string Format(string format, object arg, IFormatProvider formatProvider)
            {
                return TimeSpan.FromHours(Convert.ToDouble(arg)).ToString("dd\\.hh\\:mm\\:ss");
            }
        }
    }
}
