/*
 * Shows gauge run data as a line chart and a read-only grid, with a checked list of gauge serial
 * numbers choosing what is drawn. currentMode is read once when the form loads: in Download mode
 * the form sets up the port and opens a modal ProgressBox that is given this form as its
 * IProgressMeter, while File mode only hides the erase button. progressMeterStart sets
 * useProgressbar and scans the port on a new thread, and portUpdate then handles the gauge events
 * from the port manager's listener. It forwards progress to the box, marshals telegram events to
 * updateGaugeCount, and on OPENFILE_COMPLETE closes the box and marshals updateGaugeList to fill
 * gaugeList and the parallel grm list. Checking a gauge rebuilds the chart series and grid columns
 * from that gauge's run manager, and toolbar buttons erase gauge memory, save each run to text or
 * print the chart.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

using MELDARA.Common;
using MELDARA.Gauge;
using MELDARA.CommonUI;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using DevExpress.Utils;
using DevExpress.XtraBars;



namespace DataWorks
{
    public partial class frmPlotData : Form, IProgressMeter 
    {
        #region Variables
        /// <summary>
        /// Set only in frmPlotData_Load, so downloadMemory and the erase handler depend on the form
        /// having loaded first.
        /// </summary>
        DataWorksAppClass app;
        /// <summary>
        /// Given a comm string in frmPlotData_Load built from the interface's port name in lower
        /// case and its settings, so "COM3" with "9600,N,8,1" becomes "com3,9600,N,8,1".
        /// </summary>
        private SerialCommPort serailComPort = new SerialCommPort();
        /// <summary>
        /// Comes from the app in Download mode or from setPortSetting; beginScan dereferences it,
        /// so one of these must have set it first.
        /// </summary>
        public PortManager portManager = null;
        /// <summary>
        /// Port record whose gaugeIO supplies the channel configuration, the erase call and the
        /// close on exit.
        /// </summary>
        public PortStatus portStatus = null;
        /// <summary>
        /// Created in downloadMemory; progressMeterUpdate forwards every event to it, so it must
        /// exist before any progress or PBMAX event arrives.
        /// </summary>
        ProgressBox pb = null;

        /// <summary>
        /// Kept in step with gaugeList.Items by AddGauges, so item i of the list and grm[i]
        /// describe the same gauge; RefreshChart indexes grm by list position and relies on this.
        /// </summary>
        private List<GaugeRunMgr> grm = new List<GaugeRunMgr>();
        /// <summary>
        /// True from progressMeterStart until OPENFILE_COMPLETE; while true, portUpdate forwards
        /// progress text and gaugeList_ItemCheck skips refreshing the chart and grid.
        /// </summary>
        private bool useProgressbar = false;

        /// <summary>
        /// Download pulls memory from a connected gauge, File skips the download and hides the
        /// erase button, and None does neither; downloadMemory falls back to None if setup throws.
        /// </summary>
        public enum Modes
        {
            Download,
            File,
            None
        }

        /// <summary>
        /// Must be set before the form is shown, because frmPlotData_Load reads it only once.
        /// </summary>
        public Modes currentMode = Modes.None;

        /// <summary>
        /// These axis titles double as data field names: with spaces removed they name properties
        /// of the cdata rows, so "Pressure Frequency" binds the field PressureFrequency.
        /// RefreshChart overwrites y1Axis and y2Axis for each checked gauge.
        /// </summary>
        string y1Axis = "Pressure Frequency";
        string y2Axis = "Temp Frequency";
        string xAxis = "Elapsed Time";

        /// <summary>
        /// Signatures used with BeginInvoke to move work from the listener thread onto the form's
        /// UI thread.
        /// </summary>
        private delegate void DownloadFinishedCallback();
        private delegate void SetCBItemCallback(bool add, string text, PortStatus ps);
        private delegate void StatusUpdateCallback(string text);
        #endregion

        #region Class Methods
        /// <summary>
        /// Preform necessary setup for plotting data. 
        /// </summary>
        public frmPlotData()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Downloads memory if in gauge download mode.
        /// </summary>
        private void frmPlotData_Load(object sender, EventArgs e)
        {
            // Read in every mode, before the mode checks, so later handlers can use app.
            app = DataWorksAppClass.getInstance();
            if(currentMode == Modes.Download)
            {
                portManager = app.portManager;
                // Example: port name "COM3" and settings "9600,N,8,1" give "com3,9600,N,8,1".
                serailComPort.setCommString(string.Format("{0},{1}", app.CurrentIntefaceType.ComPortName.ToLower(),
                app.CurrentIntefaceType.ComSettings));
                portStatus = portManager.getPort(app.CurrentIntefaceType.ComPortName);
                // The port record takes the interface's model name before the download starts.
                portStatus.model = app.CurrentIntefaceType.Name;

                // Blocks until the progress box closes, since downloadMemory shows it with
                // ShowDialog, so the chart zoom setup below runs only after the download has
                // finished or failed.
                downloadMemory();
            }
            if (currentMode == Modes.File)
            {
                // Erasing needs the gauge on portStatus, which this mode does not set up here, so
                // the button is hidden.
                bbtnEraseMemory.Visibility = BarItemVisibility.Never;
            }
            // Adds mouse-wheel zoom and scroll to chart1 in every mode, using a zoom factor of
            // 0.01.
            ChartExtension extension = new ChartExtension(chart1);
            extension.ZoomMouseWheelReversed = false;
            extension.ZoomFactor = 0.01;
            extension.AddZoomAndScroll();
        }

        /// <summary>
        /// Sets up everything necessary to download memory.
        /// Connects to the gauge in progress bar mode. Every file type downloaded fills in for the progress bar
        /// Displays any issues in downloading gauge data.
        /// </summary>
        private void downloadMemory()
        {
            // If the connection attempt returns false, no box is shown and currentMode stays
            // Download with an empty gauge list.
            if (app.PleaseConnect())
            {
                try
                {
                    // The box is handed this form as its meter, so progress and close events reach
                    // it through progressMeterUpdate.
                    pb = new ProgressBox();
                    pb.iProgressMeter = this;

                    pb.ShowInTaskbar = false;
                    pb.ShowIcon = false;
                    pb.StartPosition = FormStartPosition.CenterParent;
                    // Modal with this form as owner; it returns once a close event reaches the
                    // box, which portUpdate sends on OPENFILE_COMPLETE.
                    pb.ShowDialog(this);
                }
                catch (Exception e)
                {
                    // Resetting the mode keeps the form from acting as a download after a failed
                    // setup; the full exception text goes to the user.
                    currentMode = Modes.None;
                    MessageBox.Show(string.Format("Error downloading data {0}", e.ToString()));
                }
            }
        }

        /// <summary>
        /// Sets the plotting mode
        /// </summary>
        public void setMode(Modes m)
        {
            // Has to be called before Show, because frmPlotData_Load reads the mode only once.
            currentMode = m;
        }

        /// <summary>
        /// If downloading data from a memory telegram, calls necessary functions to download the data.
        /// </summary>
        public void beginScan(bool autoScan)
        {
            // Removing before adding keeps a single subscription when beginScan runs more than
            // once; removing a handler that is not attached does nothing, since delegates compare
            // by target and method.
            portManager.listener -= new EventHandler(portUpdate);
            portManager.listener += new EventHandler(portUpdate);
            portManager.checkInitPorts();
            // Runs on the thread started by progressMeterStart, so the events raised by this scan
            // reach portUpdate on a thread other than the UI thread.
            portManager.scanPort(portStatus, autoScan);
        }

        /// <summary>
        /// Watch for gauge IO events. 
        /// Updates progress bar for memory downloading.
        /// Notifies completion of file open.
        /// </summary>
        /// <param name="sender">the object that triggered event</param>
        /// <param name="e">The event</param>
        private void portUpdate(object sender, EventArgs e)
        {
            // Runs on whichever thread raises the listener, so any UI work below goes through
            // Invoke or BeginInvoke; events that are not GaugeIOEvent are ignored.
            if (e is GaugeIOEvent)
            {
                GaugeIOEvent gioe = (GaugeIOEvent)e;
                // Progress is forwarded only during a download. PBMAX messages are skipped here
                // and handled further down, OPENFILEPROGRESS messages must parse as a number, and
                // any other message is shown as text.
                if (useProgressbar)
                {
                    if (gioe.message.ToUpper().Contains("PBMAX"))
                    {
                        
                    }
                    else if (gioe.type == GaugeIOEvent.IOType.OPENFILEPROGRESS)
                        progressMeterUpdate(this, ProgressMeterEvent.meterEvent(Convert.ToDouble(gioe.message)));
                    else
                        progressMeterUpdate(this, ProgressMeterEvent.meterEvent(gioe.message));
                }
                // Both the end of a telegram and a retry start trigger updateGaugeCount, which
                // starts the memory download either way; the add flag is true only for
                // TELEGRAM_END and the caption is always empty.
                if (gioe.type == GaugeIOEvent.IOType.TELEGRAM_END || gioe.type == GaugeIOEvent.IOType.TELEGRAM_RETRYSTART)
                {
                    PortStatus m = (PortStatus)gioe.obj;
                    string cbitem = string.Empty;

                    bool addCBitem = (gioe.type == GaugeIOEvent.IOType.TELEGRAM_END);
                    SetCBItemCallback s = new SetCBItemCallback(updateGaugeCount);
                    // BeginInvoke needs a created window handle, so events that arrive while the
                    // form is not created, hidden or disposed are dropped.
                    if (this.Created && this.Visible && !this.IsDisposed)
                    {
                        this.BeginInvoke(s, new object[] { addCBitem, cbitem, m });
                    }
                }
                if (gioe.type == GaugeIOEvent.IOType.MEM_BEGIN ||
                    gioe.type == GaugeIOEvent.IOType.MEM_END)
                {
                    if (this.Created && this.Visible && !this.IsDisposed)
                    {
                        MethodInvoker me = delegate
                        {

                        };
                        this.Invoke(me);
                    }
                }
                // The total for the bar arrives as text after a colon and is scaled down by 1000,
                // so "PBMAX:250000" sends an increment of 250; a message with no colon makes
                // words[1] throw. This path runs whether or not useProgressbar is set.
                if (gioe.type == GaugeIOEvent.IOType.MEM_BEGIN &&
                    gioe.message.ToUpper().Contains("PBMAX"))
                {
                    string[] words = gioe.message.Split(':');
                    progressMeterUpdate(this, ProgressMeterEvent.meterEvent(ProgressMeterEventType.meterIncrement, string.Empty, Convert.ToDouble(words[1]) / 1000d));
                }


                //Notifies Done
                if (gioe.type == GaugeIOEvent.IOType.OPENFILE_COMPLETE)
                {
                    // Closes the progress box, which lets ShowDialog in downloadMemory return.
                    progressMeterUpdate(this, ProgressMeterEvent.close());
                    // Cleared before updateGaugeList is queued, so the automatic check of the
                    // first gauge in AddGauges refreshes the chart and grid.
                    useProgressbar = false;
                    DownloadFinishedCallback done = new DownloadFinishedCallback(updateGaugeList);
                    if (this.Created && this.Visible && !this.IsDisposed)
                    {
                        this.BeginInvoke(done);
                    }
                }

            }

        }
        #endregion

        #region Gauge IO Callback
        /// <summary>
        /// Adds every enabled multiplexer channel's gauge to the gauge list
        /// </summary>
        private void updateGaugeList()
        {
            // Only a gauge whose modelType is "GIC" is expanded into list entries; any other model
            // leaves the list empty.
            BaseGaugeIO b = portStatus.gaugeIO;

            if(b.modelType == "GIC")
            {
                GICGaugeIO io = b as GICGaugeIO;
                // Channels 1 to 4 map to gauges[0] to gauges[3], and only enabled channels are
                // added. With channels 1 and 3 enabled, gauges[0] and gauges[2] land at list
                // positions 0 and 1, so grm positions do not match channel numbers.
                if(io.config.enabledMuxChan1)
                {
                    AddGauges(io.config.gauges[0].CurrentRunMgr);
                }
                if(io.config.enabledMuxChan2)
                {
                    AddGauges(io.config.gauges[1].CurrentRunMgr);
                }
                if(io.config.enabledMuxChan3)
                {
                    AddGauges(io.config.gauges[2].CurrentRunMgr);
                }
                if(io.config.enabledMuxChan4)
                {
                    AddGauges(io.config.gauges[3].CurrentRunMgr);
                }
            }
        }

        /// <summary>
        /// Adds the gauge serial number onto the checked listbox and keeps its run manager
        /// </summary>
        public void AddGauges(GaugeRunMgr gm)
        {
            // Adding the serial and the run manager together keeps gaugeList and grm
            // index-aligned, which RefreshChart depends on.
            gaugeList.Items.Add(gm.gaugeSN);
            grm.Add(gm);
            // The list holds at least the item just added, so the first gauge is checked again
            // after every call.
            if(gaugeList.Items.Count > 0)
            {
                gaugeList.Items[0].CheckState = CheckState.Checked;
            }
        }

        /// <summary>
        /// Starts the memory download of the port's gauge IO.
        /// </summary>
        private void updateGaugeCount(bool add, string caption, PortStatus portStatus)
        {
            // Uses the PortStatus carried by the event, not the portStatus field, which this
            // parameter hides; a port with no gaugeIO is skipped.
            BaseGaugeIO mem = portStatus.gaugeIO;

            if(mem != null)
                mem.downloadMemory();
        }

        private void downloadFinished(PortStatus ps)
        {
        }
        #endregion

        /// <summary>
        /// Sets the port manager, port name, comm settings, unit type for dataworks
        /// </summary>
        public bool setPortSetting(PortManager mgr, string portname, string portsettings, string UnitType, int modbusSlaveAddress)
        {
            // Returns true only when a manager is supplied; portManager is assigned even when mgr
            // is null.
            bool val = false;
            portManager = mgr;
            if(portManager != null)
            {
                portStatus = portManager.getPort(portname);
                portStatus.Parameters = portsettings;
                portStatus.model = UnitType;
                portStatus.Parameters = portsettings;
                // The slave address is stored as text, so 1 becomes "1".
                portStatus.Address = modbusSlaveAddress.ToString();
                val = true;
            }
            return val;
        }
        #region iProgress Meter Methods
        /// <summary>
        /// Watch for progress bar updates
        /// </summary>
        public void progressMeterStart(IProgressMeter ipb)
        {
            // Set before the thread starts so the first progress events from the scan are
            // forwarded to the box.
            useProgressbar = true;
            // A Thread is a foreground thread by default, so it keeps the process alive until
            // beginScan returns.
            Thread th = new Thread(delegate()
            {
                beginScan(false);
            });
            th.Start();
        }

        /// <summary>
        /// Update the progress bar when opening file or downloading memory
        /// </summary>
        /// <param name="sender">Iprogress updater</param>
        /// <param name="e">iprogres event e</param>
        public void progressMeterUpdate(object sender, EventArgs e)
        {
            // Anything that is not a ProgressMeterEvent is ignored.
            ProgressMeterEvent pme = e as ProgressMeterEvent;
            if (pme != null)
            {
                // A meterEnd is turned into a close event, so both end and close shut the box.
                if (pme.type == ProgressMeterEventType.meterClose || pme.type == ProgressMeterEventType.meterEnd)
                {
                    if (pme.type == ProgressMeterEventType.meterClose)
                        pb.progressMeterUpdate(this, e);
                    else
                        pb.progressMeterUpdate(this, ProgressMeterEvent.close());
                    // Blocks the thread that raised the event for half a second after a close;
                    // when the close comes from portUpdate, that is the listener thread.
                    Thread.Sleep(500);
                }
                else
                    pb.progressMeterUpdate(this, e);
                
            }
        }
        #endregion
        #region Grid and Chart Updates
        /// <summary>
        /// Refresh Plot and grid upon click event.
        /// </summary>
        private void gaugeList_ItemCheck(object sender, DevExpress.XtraEditors.Controls.ItemCheckEventArgs e)
        {
            // Checks made while a download is still running do not redraw anything.
            if(!useProgressbar)
            {
                RefreshChart();
                RefreshGrid();
            }
        }
        /// <summary>
        /// Refreshes the chart to show which gauges are checked
        /// </summary>        
        private void RefreshChart()
        {
            // Clears every series, including Series1 from the designer, then adds one pressure and
            // one temperature series for each checked gauge.
            chart1.Series.Clear();
            int count = 0;
            int i = 0;

            // i counts every item, checked or not, so grm[i] stays the run manager of the current
            // item.
            foreach(CheckedListBoxItem eli in gaugeList.Items)
            {
                if(eli.CheckState == CheckState.Checked)
                {
                    Series p1 = new Series();
                    p1.Name = string.Format("{0} Pressure", eli.ToString());
                    p1.ChartType = SeriesChartType.FastLine;
                    // y1Axis and y2Axis are set for each checked gauge. A gauge with a nonzero
                    // maxPressure binds to the calculated fields, otherwise to the frequency
                    // fields.
                    if (grm[i].maxPressure != 0)
                    {
                        y1Axis = "Calculated Pressure";
                    }
                    else
                    {
                        y1Axis = "Pressure Frequency";
                    }
                    Series p2 = new Series();
                    p2.Name = string.Format("{0} Temperature", eli.ToString());
                    p2.ChartType = SeriesChartType.FastLine;
                    // Temperature goes on the secondary Y axis, so the two series can use
                    // different scales.
                    p2.YAxisType = AxisType.Secondary;
                    if (grm[i].maxPressure != 0)
                    {
                        y2Axis = "CalculatedTemperature";
                    }
                    else
                    {
                        y2Axis = "Temp Frequency";
                    }
                    // X and Y both come from the gauge's cdata rows. For a gauge with maxPressure
                    // 0, ElapsedTime is plotted against PressureFrequency and TempFrequency;
                    // otherwise against CalculatedPressure and CalculatedTemperature.
                    p1.Points.DataBindXY(grm[i].cdata, xAxis.Replace(" ", string.Empty), grm[i].cdata, y1Axis.Replace(" ", string.Empty));
                    p2.Points.DataBindXY(grm[i].cdata, xAxis.Replace(" ", string.Empty), grm[i].cdata, y2Axis.Replace(" ", string.Empty));
                    
                    // Titles are overwritten for each checked gauge, so the last checked gauge
                    // decides the axis titles.
                    chart1.ChartAreas[0].AxisX.Title = xAxis;
                    chart1.ChartAreas[0].AxisY.Title = y1Axis;
                    chart1.ChartAreas[0].AxisY2.Title = y2Axis;
                    chart1.Series.Add(p1);
                    chart1.Series.Add(p2);
                    chart1.Invalidate();
                    count++;
                }
                i++;
            }
        }
        /// <summary>
        /// Fills the Grid with raw data depending on which gauge is selected
        /// </summary>
        private void RefreshGrid()
        {
            // The grid follows the selected item, not the checked ones. If two run managers share
            // a serial number, the last match is the one shown.
            foreach (GaugeRunMgr gr in grm)
            {
                if (gr.gaugeSN == gaugeList.SelectedItem.ToString())
                {
                    gridControl1.DataSource = gr.cdata;
                    // Columns are rebuilt from the cdata fields, and every named column lookup
                    // below needs that field to exist.
                    gridView1.PopulateColumns();
                    if (gr.gaugeType == "GIC")
                    {
                        // For GIC gauges the discharge, vibration, spare, motor and detail-id
                        // columns are hidden and the rest stay as populated.
                        gridView1.Columns["Temperature"].Visible = false;
                        gridView1.Columns["Pressure"].Visible = false;
                        gridView1.Columns["DischargeCalculatedPressure"].Visible = false;
                        gridView1.Columns["DischargeCalculatedTemperature"].Visible = false;
                        gridView1.Columns["DischargePressureFrequency"].Visible = false;
                        gridView1.Columns["DischargeTemperatureFrequency"].Visible = false;
                        gridView1.Columns["Spare1"].Visible = false;
                        gridView1.Columns["RawDataDtlID"].Visible = false;
                        gridView1.Columns["MotorRTDOhms"].Visible = false;
                        gridView1.Columns["VibTemperatureFrequency"].Visible = false;
                        gridView1.Columns["VibrationX"].Visible = false;
                        gridView1.Columns["VibrationY"].Visible = false;
                    }

                    // For these types the grid shows only the standard columns plus the gauge's
                    // enabled features, captioned and ordered.
                    if (gr.gaugeType == "SPS" || GaugeTypes.isFSK(gr.gaugeType))
                    {
                        // Writes the reordered list back to the run manager, so features are
                        // visited in a fixed order.
                        gr.EnabledFeatures = OrderGaugeFeatures(gr.EnabledFeatures);
                        //
                        // HS DATA Columns
                        //
                        List<string> highSpeedChannels = gr.HighSpeedChans;
                        Dictionary<string, string> units = gr.FeatureUnits;

                        //
                        // Hide all columns
                        //
                        foreach (GridColumn column in gridView1.Columns)
                        {
                            // A VisibleIndex of -1 hides a column; the renumbering below treats
                            // any column above -1 as shown.
                            column.VisibleIndex = -1;
                        }

                        //
                        // Set Standard Values
                        //
                        gridView1.Columns["ElapsedTime"].VisibleIndex = 1;
                        gridView1.Columns["RunDateTime"].VisibleIndex = 2;

                        //
                        // Set Enabled Features
                        //
                        StringBuilder sb = new StringBuilder();
                        string unit = string.Empty;
                        foreach (GaugeFeature gf in gr.EnabledFeatures)
                        {
                            switch (gf)
                            {
                                case GaugeFeature.ITempFreq:
                                    gridView1.Columns["TempFrequency"].Caption = "ITemp Freq";
                                    gridView1.Columns["TempFrequency"].Visible = true;
                                    break;
                                // Captions follow one pattern: name, optional unit looked up by
                                // the enum name, then " +HS" when the matching two-letter code is
                                // a high-speed channel. A unit "C" with "IT" listed gives "ITemp
                                // (°C) +HS".
                                case GaugeFeature.ITemp:
                                    sb.Clear();
                                    sb.Append("ITemp");
                                    if (units.TryGetValue(gf.ToString(), out unit))
                                        sb.AppendFormat(" (°{0})", unit);
                                    if (highSpeedChannels.Contains("IT"))
                                        sb.Append(" +HS");
                                    gridView1.Columns["CalculatedTemperature"].Caption = sb.ToString();
                                    gridView1.Columns["CalculatedTemperature"].Visible = true;
                                    break;
                                case GaugeFeature.IPressFreq:
                                    gridView1.Columns["PressureFrequency"].Caption = "IPress Freq";
                                    gridView1.Columns["PressureFrequency"].Visible = true;
                                    break;
                                case GaugeFeature.IPress:
                                    sb.Clear();
                                    sb.Append("IPress");
                                    if (units.TryGetValue(gf.ToString(), out unit))
                                        sb.AppendFormat(" ({0})", unit);
                                    if (highSpeedChannels.Contains("IP"))
                                        sb.Append(" +HS");
                                    gridView1.Columns["CalculatedPressure"].Caption = sb.ToString();
                                    gridView1.Columns["CalculatedPressure"].Visible = true;
                                    break;
                                case GaugeFeature.DTempFreq:
                                    gridView1.Columns["DischargeTemperatureFrequency"].Caption = "DTemp Freq";
                                    gridView1.Columns["DischargeTemperatureFrequency"].Visible = true;
                                    break;
                                case GaugeFeature.DTemp:
                                    sb.Clear();
                                    sb.Append("DTemp");
                                    if (units.TryGetValue(gf.ToString(), out unit))
                                        sb.AppendFormat(" (°{0})", unit);
                                    if (highSpeedChannels.Contains("DT"))
                                        sb.Append(" +HS");
                                    gridView1.Columns["DischargeCalculatedTemperature"].Caption = sb.ToString();
                                    gridView1.Columns["DischargeCalculatedTemperature"].Visible = true;
                                    break;
                                case GaugeFeature.DPressFreq:
                                    gridView1.Columns["DischargePressureFrequency"].Caption = "DPress Freq";
                                    gridView1.Columns["DischargePressureFrequency"].Visible = true;
                                    break;
                                case GaugeFeature.DPress:
                                    sb.Clear();
                                    sb.Append("DPres");
                                    if (units.TryGetValue(gf.ToString(), out unit))
                                        sb.AppendFormat(" ({0})", unit);
                                    if (highSpeedChannels.Contains("DP"))
                                        sb.Append(" +HS");
                                    gridView1.Columns["DischargeCalculatedPressure"].Caption = sb.ToString();
                                    gridView1.Columns["DischargeCalculatedPressure"].Visible = true;
                                    break;
                                case GaugeFeature.VibX:
                                    sb.Clear();
                                    sb.Append("Vib X");
                                    if (units.TryGetValue(gf.ToString(), out unit))
                                        sb.AppendFormat(" ({0})", unit);
                                    if (highSpeedChannels.Contains("VX"))
                                        sb.Append(" +HS");
                                    gridView1.Columns["VibrationX"].Caption = sb.ToString();
                                    gridView1.Columns["VibrationX"].Visible = true;
                                    break;
                                case GaugeFeature.VibY:
                                    sb.Clear();
                                    sb.Append("Vib Y");
                                    if (units.TryGetValue(gf.ToString(), out unit))
                                        sb.AppendFormat(" ({0})", unit);
                                    if (highSpeedChannels.Contains("VY"))
                                        sb.Append(" +HS");
                                    gridView1.Columns["VibrationY"].Caption = sb.ToString();
                                    gridView1.Columns["VibrationY"].Visible = true;
                                    break;
                                case GaugeFeature.VibZ:
                                    // The Vib Z reading is shown in the Spare1 column.
                                    gridView1.Columns["Spare1"].Caption = "Vib Z";
                                    gridView1.Columns["Spare1"].Visible = true;
                                    break;
                                case GaugeFeature.WaterCut:
                                    sb.Clear();
                                    sb.Append("Water Cut");
                                    if (units.TryGetValue(gf.ToString(), out unit))
                                        sb.AppendFormat(" ({0})", unit);
                                    if (highSpeedChannels.Contains("WC"))
                                        sb.Append(" +HS");
                                    gridView1.Columns["WaterCut"].Caption = sb.ToString();
                                    gridView1.Columns["WaterCut"].Visible = true;
                                    break;
                                case GaugeFeature.LineVolt:
                                    sb.Clear();
                                    sb.Append("Line Volt");
                                    if (units.TryGetValue(gf.ToString(), out unit))
                                        sb.AppendFormat(" ({0})", unit);
                                    if (highSpeedChannels.Contains("LV"))
                                        sb.Append(" +HS");
                                    gridView1.Columns["LineVolt"].Caption = sb.ToString();
                                    gridView1.Columns["LineVolt"].Visible = true;
                                    break;
                                case GaugeFeature.Leakage:
                                    sb.Clear();
                                    sb.Append("Leakage");
                                    if (units.TryGetValue(gf.ToString(), out unit))
                                        sb.AppendFormat(" ({0})", unit);
                                    if (highSpeedChannels.Contains("LA"))
                                        sb.Append(" +HS");
                                    gridView1.Columns["Leakage"].Caption = sb.ToString();
                                    gridView1.Columns["Leakage"].Visible = true;
                                    break;
                                case GaugeFeature.MotorRTD:
                                    sb.Clear();
                                    sb.Append("Motor Temp");
                                    if (units.TryGetValue(gf.ToString(), out unit))
                                        sb.AppendFormat(" (°{0})", unit);
                                    if (highSpeedChannels.Contains("MT"))
                                        sb.Append(" +HS");
                                    gridView1.Columns["MotorRTDOhms"].Caption = sb.ToString();
                                    gridView1.Columns["MotorRTDOhms"].Visible = true;
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Fixes the left-to-right order of the shown columns. Seq is never shown
                        // here, so it is skipped, and a gauge with only ITemp enabled gets
                        // ElapsedTime 0, RunDateTime 1 and CalculatedTemperature 2.
                        String[] displayOrder = new String[] { "Seq", "ElapsedTime", "RunDateTime", "TempFrequency", "CalculatedTemperature", "PressureFrequency", "CalculatedPressure", "DischargeTemperatureFrequency", "DischargeCalculatedTemperature", "DischargePressureFrequency", "DischargeCalculatedPressure", "VibrationX", "VibrationY", "Spare1", "WaterCut", "LineVolt", "Leakage", "MotorRTDOhms" };
                        int cnt = 0;
                        for (int i = 0; i < displayOrder.Length; i++)
                        {
                            foreach (GridColumn column in gridView1.Columns)
                            {
                                if (column.FieldName.Equals(displayOrder[i]) && column.VisibleIndex > -1)
                                {
                                    // cnt rises only for shown columns, so the shown columns are
                                    // numbered without gaps from 0 and centered.
                                    column.VisibleIndex = cnt++;
                                    column.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
                                    column.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
                                }
                            }
                        }
                    }
                    //Adjust Formatting for enabled columns
                    gridView1.Columns["ElapsedTime"].DisplayFormat.FormatType = FormatType.Numeric;
                    // Applied for every gauge type; n4 shows four decimals, so 12.34567 shows as
                    // 12.3457.
                    gridView1.Columns["ElapsedTime"].DisplayFormat.FormatString = "n4";
                    gridView1.Columns["RunDateTime"].DisplayFormat.FormatString = "D";
                    gridView1.Columns["CalculatedPressure"].DisplayFormat.FormatType = FormatType.Numeric;
                    // n2 rounds to two decimals with group separators, so 1234.567 shows as
                    // 1,234.57 in an English culture.
                    gridView1.Columns["CalculatedPressure"].DisplayFormat.FormatString = "n2";
                    gridView1.Columns["CalculatedTemperature"].DisplayFormat.FormatType = FormatType.Numeric;
                    gridView1.Columns["CalculatedTemperature"].DisplayFormat.FormatString = "n2";
                }
            }
        }

        /// <summary>
        /// Sorts features by their enum names into the order of sortedList. [VibX, ITemp] becomes
        /// [ITemp, VibX]; a feature whose name is not listed is dropped, and duplicates are all
        /// kept.
        /// </summary>
        private List<GaugeFeature> OrderGaugeFeatures(List<GaugeFeature> data)
        {
            string[] sortedList = new string[]{
                "ITempFreq",
                "ITemp",
                "IPressFreq",
                "IPress",
                "DTempFreq",
                "DTemp",
                "DPressFreq",
                "DPress",
                "VibX",
                "VibY",
                "VibZ",
                "WaterCut",
                "LineVolt",
                "Leakage",
                "MotorRTD"
            };
            List<GaugeFeature> ordered = new List<GaugeFeature>();
            for (int i = 0; i < sortedList.Length; i++)
            {
                foreach (GaugeFeature feature in data)
                {
                    if (feature.ToString().Equals(sortedList[i]))
                        ordered.Add(feature);
                }
            }

            return ordered;
        }
        #endregion

        /// <summary>
        /// Closes the gauge IO only when a port was set up, by Load in Download mode or by
        /// setPortSetting.
        /// </summary>
        private void frmPlotData_FormClosing(object sender, FormClosingEventArgs e)
        {
            if(portStatus != null)
                portStatus.gaugeIO.close();
        }

        #region Toolbar Methods
        //Currently erases all GIC memory.
        private void bbtnSaveConfig_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Acts only for the "GIC-2000" interface; for any other interface the click does
            // nothing and shows no message.
            if (app.CurrentIntefaceType.Name.Equals("GIC-2000"))
            {
                DialogResult dr = MessageBox.Show("Are you sure you want to erase the GIC Memory?", "Confirm Memory Erase",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if(dr == DialogResult.Yes)
                {
                    // Becomes null if the port's gaugeIO is not a GICGaugeIO.
                    GICGaugeIO io = portStatus.gaugeIO as GICGaugeIO;
                    // The user confirms before the connection attempt; if connecting fails,
                    // nothing is erased and no message appears.
                    if(app.PleaseConnect())
                    {
                        io.EraseMemory();
                        MessageBox.Show("Memory Erased");
                    }
                }
            }
        }
        //Saves each gauges information to a file type selected from SaveFileDialog
        private void bbtnSaveData_ItemClick(object sender, ItemClickEventArgs e)
        {
            // One dialog per gauge, in list order, with the file name cleared each time so one
            // gauge's name is not offered for the next.
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Select Save Location";
            dlg.Filter = "Text Files |*.txt";
            dlg.DefaultExt = "txt";
            foreach(GaugeRunMgr gauge in grm)
            {
                dlg.FileName = string.Empty;
                if(dlg.ShowDialog(this) == DialogResult.OK && !dlg.FileName.Equals(string.Empty))
                {
                    // The export path, data type and header are set up before storageMode and the
                    // discharge and vibration flags are set and the points are flushed; the writer
                    // is then closed and cleared.
                    gauge.exportFile = dlg.FileName;
                    gauge.dataType = "A";
                    gauge.writeFileHeader(false, false, false);
                    gauge.storageMode = GaugeStorageMode.DataComplete;
                    gauge.usesDischarge = false;
                    gauge.usesVibration = false;
                    StreamWriter writer = gauge.writer;
                    gauge.flushAllPoints();
                    writer.Close();
                    gauge.writer = null;
                }
                else
                    return;
            }
            MessageBox.Show("Save Complete");
        }
		
		//Prints the current chart in landscape form only.
        private void bbtnPrinting_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Landscape is set again before each print; Print(true) shows the print dialog first.
            chart1.Printing.PrintDocument.DefaultPageSettings.Landscape = true;
            chart1.Printing.Print(true); 
        }
        #endregion               
    }
}
