using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace MELDARA.Gauge
{
    /// <summary>
    /// Tab page content for one gauge: a chart of the run's enabled channels against elapsed
    /// hours, the run's points in a grid, a sample period box and a Clear button that hands the
    /// clearing to the owner through clearData.
    /// </summary>
    public class ucChartForm2TabInfo : UserControl
    {
        public enum Mode { RealTime }
        public delegate void ClearData(object sender);

        public Mode CurrentMode = Mode.RealTime;
        public ClearData clearData;
        public GaugeRunMgr gaugeRunManager;
        public Chart chart1;
        public DataGridView gcRawData;
        public NumericUpDown sampleRate;
        public Label lblSampleRate;
        public Button btnClear;

        public ucChartForm2TabInfo()
        {
            chart1 = new Chart { Dock = DockStyle.Fill };
            ChartArea area = new ChartArea("main");
            area.AxisX.Title = "Elapsed Time - Hrs";
            chart1.ChartAreas.Add(area);
            chart1.Legends.Add(new Legend("legend"));
            gcRawData = new DataGridView { Dock = DockStyle.Bottom, Height = 160, ReadOnly = true, AllowUserToAddRows = false };
            lblSampleRate = new Label { Text = "Sample Period (s)", AutoSize = true, Left = 4, Top = 8 };
            sampleRate = new NumericUpDown { Left = 110, Top = 4, Width = 70 };
            btnClear = new Button { Text = "Clear", Left = 190, Top = 3 };
            btnClear.Click += delegate { if (clearData != null) clearData(this); };
            Panel top = new Panel { Dock = DockStyle.Top, Height = 30 };
            top.Controls.AddRange(new Control[] { lblSampleRate, sampleRate, btnClear });
            Controls.Add(chart1);
            Controls.Add(gcRawData);
            Controls.Add(top);
        }

        /// <summary>
        /// Redraws one series per enabled channel (inlet pressure and temperature when none are
        /// set) and rebinds the grid to the run's points, on the UI thread when a reader's thread asks.
        /// </summary>
        public void RefreshData()
        {
            if (InvokeRequired) { BeginInvoke((Action)RefreshData); return; }
            chart1.Series.Clear();
            gcRawData.DataSource = null;
            if (gaugeRunManager == null)
                return;
            List<GaugeFeature> features = gaugeRunManager.EnabledFeatures.Count > 0 ? gaugeRunManager.EnabledFeatures
                : new List<GaugeFeature> { GaugeFeature.IPress, GaugeFeature.ITemp };
            GaugeChannel ch = new GaugeChannel();
            foreach (GaugeFeature f in features)
            {
                Series s = new Series(f.ToString()) { ChartType = SeriesChartType.FastLine, ChartArea = "main", Legend = "legend" };
                ch.feature = f;
                foreach (GaugePoint p in gaugeRunManager.cdata.ToArray())
                    s.Points.AddXY(p.et, ch.getValue(p));
                chart1.Series.Add(s);
            }
            gcRawData.DataSource = gaugeRunManager.cdata;
        }
    }
}
