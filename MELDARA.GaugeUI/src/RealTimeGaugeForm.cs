/*
 * Shows live readings from gauges reached through a PortManager, with one tab per gauge holding a
 * chart above a read-only grid. The manager's listener event delivers GaugeIOEvent objects to
 * portUpdate, usually on a non-UI thread. portUpdate moves the work to the UI thread with
 * BeginInvoke or Invoke, adds or removes gauges through updateGaugeCount, and calls refreshChart
 * when a transfer packet arrives. The gauges list, the gaugeChartUtil list and the tab pages are
 * kept in step and found by serial number, which is also each tab's text. Callers set portManager
 * and portStatus through setPortSetting or setDefaultPort before beginScan, which subscribes the
 * listener and starts scanning; closing the form unsubscribes and closes every port's gauge IO.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using MELDARA.Common;
using DevExpress.XtraBars;
using MELDARA.Gauge;
using DevExpress.XtraCharts;
using System.Text;
using DevExpress.Utils;
using DevExpress.Data;
using MELDARA.CommonUI;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using System.IO;

namespace MELDARA.GaugeUI {
	/// <summary>
	/// Application form that is used for visualisation the information received via serial port.
	/// Allows user to view the charted information received by another thread.
	/// </summary>
	public class RealTimeGaugeForm : Form, IProgressMeter{
		/// <summary>
		/// Progress meter handed in by progressMeterStart; progressMeterUpdate forwards events to
		/// it.
		/// </summary>
		private IProgressMeter ipb = null;

		/// <summary>
		/// Set by setPortSetting, setDefaultPort or onFindGauge; WndProc and beginScan dereference
		/// it without a null check, so it must be assigned before the form receives a device-change
		/// message or a scan starts.
		/// </summary>
		public PortManager portManager = null;
		/// <summary>
		/// Port used by beginScan, the Start Realtime button, the sample-rate editor and
		/// FormClosing; onFindGauge replaces it with the port the user picked.
		/// </summary>
		public PortStatus portStatus = null;

		/// <summary>
		/// Latest data file reported by a gauge's run manager; refreshChart and onStartSaving
		/// overwrite it, so the last gauge with a file wins.
		/// </summary>
		public string RealTimeSavedFileName = "";
		/// <summary>
		/// Re-entry guard: refreshChart returns at once while it is set, and threadRefreshChart
		/// skips queueing another refresh.
		/// </summary>
		private bool inRefresh = false;
		/// <summary>
		/// Each gauge here has a tab whose text is its serial number and one GaugeChartUtil whose
		/// first gauge carries the same serial.
		/// </summary>
		private List<BaseGauge> gauges;
		private List<GaugeChartUtil> gaugeChartUtil;
		private bool usingShortMenu = false;
		/// <summary>
		/// Set by progressMeterStart and cleared when a CLOSE or ERROR progress event passes
		/// through progressMeterUpdate; portUpdate forwards port messages as progress only while it
		/// is true.
		/// </summary>
		private bool useProgressbar = false;

		private System.ComponentModel.IContainer components = null;
		private DevExpress.XtraBars.BarManager barManager1;
		private DevExpress.XtraBars.Bar bar1;
		private DevExpress.XtraBars.BarSubItem toolInfoButton;
		private DevExpress.XtraBars.BarButtonItem barButtonItem3;
		private DevExpress.XtraBars.Bar bar3;
		private DevExpress.XtraBars.BarStaticItem statusLine;
		private DevExpress.XtraBars.BarDockControl barDockControlTop;
		private DevExpress.XtraBars.BarDockControl barDockControlBottom;
		private DevExpress.XtraBars.BarDockControl barDockControlLeft;
		private DevExpress.XtraBars.BarDockControl barDockControlRight;
		public DevExpress.XtraBars.BarSubItem preferencesItem;
		/// <summary>
		/// Read by getStorageMode each time a port is added, so toggling it affects only ports
		/// added afterwards.
		/// </summary>
		public DevExpress.XtraBars.BarCheckItem saveToTextCheck;
		private DevExpress.XtraBars.BarLargeButtonItem startRealTimeButton;
		private DevExpress.XtraBars.BarLargeButtonItem bbtnStartSave;
		private DevExpress.XtraBars.BarLargeButtonItem findGaugeButton;
		private System.Windows.Forms.TabControl tabControl1;
		public DevExpress.XtraBars.BarLargeButtonItem bbtnStopSave;
		private DevExpress.XtraBars.BarStaticItem barStaticItem1;
		public DevExpress.XtraEditors.Repository.RepositoryItemSpinEdit repositoryItemSpinEdit1;
		/// <summary>
		/// Enabled by beginScan only when the gauge IO accepts a polling rate; its editor is
		/// repositoryItemSpinEdit1.
		/// </summary>
		public DevExpress.XtraBars.BarEditItem sampleRate;

		/// <summary>
		/// Constructor that initiates the gauges list
		/// </summary>
		public RealTimeGaugeForm() {
			InitializeComponent();
			// Both lists start empty and are filled and emptied only through updateGaugeCount.
			gauges = new List<BaseGauge>();
			gaugeChartUtil = new List<GaugeChartUtil>();
		}

		/// <summary>
		/// Callback to handle serial port state changes
		/// </summary>
		/// <param name="msg">Contains the status</param>
		protected override void WndProc(ref Message msg) {
			int wParam;
			// Device-change notifications go to the port manager with WParam narrowed to int;
			// base.WndProc still runs for every message, including these.
			if (msg.Msg == PortManager.WM_DEVICECHANGE) {
				wParam = (int)msg.WParam;
				portManager.handleWindowsMessage(wParam);
			}// if
			base.WndProc(ref msg);
		}

		/// <summary>
		/// Application form load event, will clear the status line
		/// </summary>
		/// <param name="sender">Form object</param>
		/// <param name="e">Event specific arguments</param>
		private void RealTimeGaugeForm_Load(object sender, EventArgs e) {
			// Clears the designer's placeholder caption.
			statusLine.Caption = "";
		}

		/// <summary>
		/// Touches a control, so it must be called on the UI thread.
		/// </summary>
		public void setStatusMsg(string msg) {
			statusLine.Caption = msg;
		}

		/// <summary>
		/// Updates the number of Gauges found on the realtime port and updates the Status LIne
		/// </summary>
		/// <param name="add">True to add false to remove</param>
		/// <param name="caption">The text to display on the status line</param>
		/// <param name="portStatus">Port Status to update</param>
		public void updateGaugeCount(bool add, string caption, PortStatus portStatus) {
			if (portStatus.gaugeIO != null) {
				var pio = portStatus.gaugeIO;
				if (add)	{
					// Temporary: the caption argument overwrites this at the end of the method.
					statusLine.Caption = string.Format("Started {0}", pio.getPort().port);

                    // Blocks the UI thread for 100 ms before the storage and audit modes are sent
                    // to the IO.
                    System.Threading.Thread.Sleep(100);
					// TRANSIENT alone, or TRANSIENT | TEXT when the Save Data to Text item is
					// checked.
					pio.setStorageMode(getStorageMode());
					pio.setAuditMode();
				}
				else
					pio.close();

				var gc = pio.getGaugeCount();
				for (int i = 0; i < gc; i++) {
					var gauge = pio.getTool(i);
					if (gauge != null) {
						// Ties each tool to this IO, so later setStorageMode and setSaveToDB calls
						// through gauge.toolIO reach the same port.
						gauge.toolIO = pio;
						// Membership is decided by List.Contains, that is, by BaseGauge.Equals.
						if (!gauges.Contains(gauge)) {
							if (add) {
								gauges.Add(gauge);
								// createTab must run before getChartControl: the chart is found by
								// tab text, and createTab also assigns a serial number when the
								// gauge has none.
								createTab(gauge);

								var gcu = new GaugeChartUtil(getChartControl(gauge.serialNumber));
								gcu.addGauge(gauge);
								gaugeChartUtil.Add(gcu);
							}
						}
						else if(!add) {
							gauges.Remove(gauge);
							removeTab(gauge);
							// Helpers are matched on their first gauge's serial. The break after
							// Remove is required, because continuing to enumerate a list that has
							// just changed throws InvalidOperationException.
							foreach (var gcu in gaugeChartUtil) {
								if (gcu.gauges[0].SerialNumber == gauge.SerialNumber) {
									gcu.removeGauge(gauge);
									gaugeChartUtil.Remove(gcu);
									break;
								}
							}
							
						}
					}
				}
				// Redraws every chart, not only those whose gauge changed.
				foreach (var gcu in gaugeChartUtil) {
					gcu.updateChart();
				}
			}
			statusLine.Caption = caption;
		}

		/// <summary>
		/// Creates a tab in the tab control and adds data grid and charting control.
		/// </summary>
		/// <param name="gauge">Gauge that contains the data to display</param>
		private void createTab(BaseGauge gauge) {
			var gaugePage = new TabPage();
			SplitContainer splContainer = new SplitContainer();
			GridControl gridControl = new GridControl();
			GridView gridview = new GridView();
			ChartControl ctlChart = new ChartControl();

			ctlChart.Dock = DockStyle.Fill;
			gridControl.ViewCollection.Add(gridview);
			gridControl.Dock = DockStyle.Fill;

			splContainer.Dock = DockStyle.Fill;
			splContainer.Orientation = Orientation.Horizontal;
			splContainer.Panel2.Controls.Add(gridControl);
			splContainer.Panel1.Controls.Add(ctlChart);

			// A gauge with no serial is named from the tab count plus one: with two tabs open it
			// becomes "Gauge#3". Its type and model are also set to fixed strings.
			if(gauge.serialNumber == null) {
				gaugePage.Text = string.Format("Gauge#{0}", (tabControl1.TabPages.Count + 1).ToString());
				gauge.serialNumber = gaugePage.Text;
				gauge.GaugeType = "QTIEG";
				gauge.model = "GIC";
			}
			// The tab text is the key that removeTab, getGridControl and getChartControl search
			// for.
			gaugePage.Text = gauge.SerialNumber;
			gaugePage.Controls.Add(splContainer);
			tabControl1.TabPages.Add(gaugePage);
		}

		/// <summary>
		/// Remove a tab with a sensor.
		/// </summary>
		/// <param name="gauge"></param>
		private void removeTab(BaseGauge gauge) {
			// Removes only the first tab whose text matches. Returning right after Remove avoids
			// enumerating the collection after it has changed.
			foreach (TabPage tp in tabControl1.TabPages) {
				if (tp.Text == gauge.SerialNumber) {
                    tabControl1.TabPages.Remove(tp);
                    return;
				}
			}
		}

		/// <summary>
		/// Download finished
		/// </summary>
		/// <param name="ps">Port that is done</param>
		private void downloadFinished(PortStatus ps) {
			
		}

		/// <summary>
		/// Event callback that handles the information received by the port thread
		/// </summary>
		/// <param name="sender">Port object</param>
		/// <param name="e">Event specific arguments</param>
		private void portUpdate(object sender, EventArgs e) {
			if (e is GaugeIOEvent) {
				var gevent = (GaugeIOEvent)e;

                if (useProgressbar) {
                    if(gevent.type == (GaugeIOEventType.MasterDebugLevel))
                        progressMeterUpdate(this, ProgressMeterEvent.meterEvent(Convert.ToDouble(gevent.message)));
                    else
                        progressMeterUpdate(this, ProgressMeterEvent.meterEvent(gevent.message));
                }

				if (gevent.type == GaugeIOEventType.AddingPort || gevent.type == GaugeIOEventType.RemovingPort) {
					var ps = (PortStatus)gevent.obj;
					string _caption = "";
					bool add = gevent.type == GaugeIOEventType.AddingPort;
					if (add) {
						_caption = string.Format("Adding {0} on {1}", ps.model, ps.Port);
					}
					else {
						_caption = string.Format("Removing {0}", ps.Port);
					}

					// BeginInvoke queues updateGaugeCount on the UI thread and returns without
					// waiting. When the guard fails the add or remove is dropped, and the gauges
					// list never sees it.
					SetCBItemCallback d = new SetCBItemCallback(updateGaugeCount);
					if (this.Created && this.Visible && !this.IsDisposed) //prevent race condition after the form is disposed.
						this.BeginInvoke(d, new object[] { add, _caption, ps });
				}

				if(gevent.type == GaugeIOEventType.DownloadFinished) {
                    // Closes the progress meter before queueing downloadFinished; this BeginInvoke
                    // has no visibility guard.
                    progressMeterUpdate(this, ProgressMeterEvent.close());

					var ps = (PortStatus) gevent.obj;
					DownloadFinishedCallback d = new DownloadFinishedCallback(downloadFinished);
					this.BeginInvoke(d, new object[] {ps});
				}

				if (gevent.type == GaugeIOEventType.MasterError) {
					progressMeterUpdate(this, ProgressMeterEvent.error(gevent.message));

					// The message box is shown on the event's thread and blocks it until
					// dismissed; CloseForm then moves Close onto the UI thread.
					MessageBox.Show(gevent.message);
					RealTimeGaugeForm.CloseForm(this);
				}

				if (gevent.type == GaugeIOEventType.TransferPacketReceived) {
					// threadRefreshChart handles the thread switch and skips the refresh while one
					// is already running.
					threadRefreshChart();
				}

				if(gevent.type == GaugeIOEventType.StatusUpdate || gevent.type == GaugeIOEventType.DownloadStatusUpdate) {
					if (this.Created && this.Visible && !this.IsDisposed) //prevent race condition after the form is disposed.
						this.Invoke((MethodInvoker)delegate {
						statusLine.Caption = gevent.message;
					});
				}

			}// if
		}// func

		private GaugeStorageMode getStorageMode() {
			// Flags value: with the checkbox ticked the result is TRANSIENT | TEXT.
			GaugeStorageMode mode = GaugeStorageMode.TRANSIENT;
			if (saveToTextCheck.Checked) mode |= GaugeStorageMode.TEXT;
			return mode;
		}

        /// <summary>
        /// Returns the features in the fixed order of cols, matched by enum name. Features whose
        /// name is not listed are dropped and duplicates are kept; for example [VibX, ITemp]
        /// becomes [ITemp, VibX]. The work is cols.Length times data.Count.
        /// </summary>
        List<GaugeFeature> OrderGaugeFeatures(List<GaugeFeature> data) {
            string[] cols = new string[] { "ITempFreq", "ITemp", "IPressFreq", "IPress", "DTempFreq", "DTemp", "DPressFreq", "DPress", "VibX", "VibY", "VibZ", "WaterCut", "LineVolt", "Leakage", "MotorRTD", "Wye" };

            List<GaugeFeature> newList = new List<GaugeFeature>();
            for (int i = 0; i < cols.Length; i++) {
                foreach (var item in data) {
                    if(item.ToString().Equals(cols[i])) {
                        newList.Add(item);
                    }
                }
            }

            return newList;
        }

		/// <summary>
		/// Updates the charting control with all added gauges.
		/// </summary>
		void refreshChart() {

			if (inRefresh) return;
			inRefresh = true;
			try {
				// Declared once outside the loop; it is overwritten whenever a gauge's run manager
				// has a non-blank tempUnits.
				string tempUnit = "C";
				for (var i = 0; i <= gauges.Count - 1; i++) {
					var gl = gauges[i];
                    // Writes the ordered list back onto the gauge, so any feature not named in
                    // OrderGaugeFeatures is removed from EnabledChannels itself.
                    gl.EnabledChannels = OrderGaugeFeatures(gl.EnabledChannels);
					var data = gl.EnabledChannels;
                    var units = gl.FeatureUnits;
                    var hsAtoDs = gl.HighSpeedChannels;

					GridControl gcChart = getGridControl(gl.serialNumber);
					// The cast holds because createTab added a GridView to the control's views.
					GridView gvGridView = (GridView)gcChart.MainView;

					ChartControl ctlChart = getChartControl(gl.serialNumber);

					GaugeChartUtil gcu = getChartUtil(gl.SerialNumber);

					// Re-applied on every pass, keeping the grid read-only with no group panel or
					// filtering.
					gvGridView.OptionsView.ShowGroupPanel = false;
					gvGridView.OptionsBehavior.ReadOnly = true;
					gvGridView.OptionsBehavior.Editable = false;
					gvGridView.OptionsCustomization.AllowFilter = false;

					if(gcChart.DataSource == null) {
						if (gl != null) {
							gcu.initDataGrid(gl, gl.CurrentRunMgr, gcChart, gvGridView);


                            //load the ordered items into the datagrid. Hide all columsn that are not defined.
                            gvGridView.Columns["Temperature"].Visible = false;
                            gvGridView.Columns["Pressure"].Visible = false;

                            // With no enabled features, the column layout from initDataGrid is
                            // kept apart from the two columns hidden above.
                            if (data.Count > 0) {

                                //hide all columns
                                foreach (GridColumn item in gvGridView.Columns) {
                                    // A VisibleIndex of -1 hides a column. Setting Visible true in
                                    // the switch below gives a column a non-negative index, which
                                    // the ordering loop relies on to tell shown columns from
                                    // hidden ones.
                                    item.VisibleIndex = -1;
                                }

                                //show basic stats
                                gvGridView.Columns["Seq"].VisibleIndex = 0;
                                gvGridView.Columns["ElapsedTime"].VisibleIndex = 1;
                                gvGridView.Columns["RunDateTime"].VisibleIndex = 2;

                                // One builder is reused, and each case clears it before building a
                                // caption.
                                StringBuilder sb = new StringBuilder();
                                foreach (var item in data) {
                                    string unit = "";
                                    // Maps each feature to a grid field and captions it with its
                                    // unit and a " +HS" marker when the feature's two-letter code
                                    // is among the high-speed channels. For example, ITemp with
                                    // unit "F" and "IT" in HighSpeedChannels gives "ITemp (°F)
                                    // +HS". Temperature units get a degree sign; frequency
                                    // captions carry no unit.
                                    switch (item) {
                                        case GaugeFeature.ITempFreq:
                                            gvGridView.Columns["TempFrequency"].Caption = "ITemp Freq";
                                            gvGridView.Columns["TempFrequency"].Visible = true;
                                            break;

                                        case GaugeFeature.ITemp:
                                            sb.Clear();
                                            sb.Append("ITemp");
                                            if (units.TryGetValue(item.ToString(), out unit)) sb.AppendFormat(" (°{0})", unit);
                                            if (hsAtoDs.Contains("IT")) sb.Append(" +HS");
                                            gvGridView.Columns["CalculatedTemperature"].Caption = sb.ToString();
                                            gvGridView.Columns["CalculatedTemperature"].Visible = true;
                                            break;

                                        case GaugeFeature.IPressFreq:
                                            gvGridView.Columns["PressureFrequency"].Caption = "IPress Freq";
                                            gvGridView.Columns["PressureFrequency"].Visible = true;
                                            break;

                                        case GaugeFeature.IPress:
                                            sb.Clear();
                                            sb.Append("IPress");
                                            if (units.TryGetValue(item.ToString(), out unit)) sb.AppendFormat(" ({0})", unit);
                                            if (hsAtoDs.Contains("IP")) sb.Append(" +HS");
                                            gvGridView.Columns["CalculatedPressure"].Caption = sb.ToString();
                                            gvGridView.Columns["CalculatedPressure"].Visible = true;
                                            break;

                                        case GaugeFeature.DTempFreq:
                                            gvGridView.Columns["DischargeTemperatureFrequency"].Caption = "DTemp Freq";
                                            gvGridView.Columns["DischargeTemperatureFrequency"].Visible = true;
                                            break;

                                        case GaugeFeature.DTemp:
                                            sb.Clear();
                                            sb.Append("DTemp");
                                            if (units.TryGetValue(item.ToString(), out unit)) sb.AppendFormat(" (°{0})", unit);
                                            if (hsAtoDs.Contains("DT")) sb.Append(" +HS");
                                            gvGridView.Columns["DischargeCalculatedTemperature"].Caption = sb.ToString();
                                            gvGridView.Columns["DischargeCalculatedTemperature"].Visible = true;
                                            break;

                                        case GaugeFeature.DPressFreq:
                                            gvGridView.Columns["DischargePressureFrequency"].Caption = "DPress Freq";
                                            gvGridView.Columns["DischargePressureFrequency"].Visible = true;
                                            break;

                                        case GaugeFeature.DPress:
                                            sb.Clear();
                                            sb.AppendFormat("DPress");
                                            if (units.TryGetValue(item.ToString(), out unit)) sb.AppendFormat(" ({0})", unit);
                                            if (hsAtoDs.Contains("DP")) sb.Append(" +HS");
                                            gvGridView.Columns["DischargeCalculatedPressure"].Caption = sb.ToString();
                                            gvGridView.Columns["DischargeCalculatedPressure"].Visible = true;
                                            break;

                                        case GaugeFeature.VibX:
                                            sb.Clear();
                                            sb.Append("Vib X");
                                            if (units.TryGetValue(item.ToString(), out unit)) sb.AppendFormat(" ({0})", unit);
                                            if (hsAtoDs.Contains("VX")) sb.Append(" +HS");
                                            gvGridView.Columns["VibrationX"].Caption = sb.ToString();
                                            gvGridView.Columns["VibrationX"].Visible = true;
                                            break;

                                        case GaugeFeature.VibY:
                                            sb.Clear();
                                            sb.Append("Vib Y");
                                            if (units.TryGetValue(item.ToString(), out unit)) sb.AppendFormat(" ({0})", unit);
                                            if (hsAtoDs.Contains("VY")) sb.Append(" +HS");
                                            gvGridView.Columns["VibrationY"].Caption = sb.ToString();
                                            gvGridView.Columns["VibrationY"].Visible = true;
                                            break;

                                        case GaugeFeature.VibZ:
                                            sb.Clear();
                                            sb.Append("Vib Z");
                                            if (units.TryGetValue(item.ToString(), out unit)) sb.AppendFormat(" ({0})", unit);
                                            if (hsAtoDs.Contains("VZ")) sb.Append(" +HS");
                                            // VibZ is shown in the Spare1 field.
                                            gvGridView.Columns["Spare1"].Caption = sb.ToString();
                                            gvGridView.Columns["Spare1"].Visible = true;
                                            break;

                                        case GaugeFeature.Wye:
                                            sb.Clear();
                                            sb.Append("Wye");
                                            if (units.TryGetValue(item.ToString(), out unit)) sb.AppendFormat(" ({0})", unit);
                                            if (hsAtoDs.Contains("WY")) sb.Append(" +HS");
                                            // Wye is shown in the VibTempCalc field.
                                            gvGridView.Columns["VibTempCalc"].Caption = sb.ToString();
                                            gvGridView.Columns["VibTempCalc"].Visible = true;
                                            break;
                                            
                                        case GaugeFeature.WaterCut:
                                            sb.Clear();
                                            sb.Append("Water Cut");
                                            if (units.TryGetValue(item.ToString(), out unit)) sb.AppendFormat(" ({0})", unit);
                                            if (hsAtoDs.Contains("WC")) sb.Append(" +HS");
                                            gvGridView.Columns["WaterCut"].Caption = sb.ToString();
                                            gvGridView.Columns["WaterCut"].Visible = true;
                                            break;

                                        case GaugeFeature.LineVolt:
                                            sb.Clear();
                                            sb.Append("Line Volt");
                                            if (units.TryGetValue(item.ToString(), out unit)) sb.AppendFormat(" ({0})", unit);
                                            if (hsAtoDs.Contains("LV")) sb.Append(" +HS");
                                            gvGridView.Columns["LineVolt"].Caption = sb.ToString();
                                            gvGridView.Columns["LineVolt"].Visible = true;
                                            break;

                                        case GaugeFeature.Leakage:
                                            sb.Clear();
                                            sb.Append("Leakage");
                                            if (units.TryGetValue(item.ToString(), out unit)) sb.AppendFormat(" ({0})", unit);
                                            if (hsAtoDs.Contains("LA")) sb.Append(" +HS");
                                            gvGridView.Columns["Leakage"].Caption = sb.ToString();
                                            gvGridView.Columns["Leakage"].Visible = true;
                                            break;

                                        case GaugeFeature.MotorRTD:
                                            sb.Clear();
                                            sb.Append("Motor Temp");
                                            if (units.TryGetValue(item.ToString(), out unit)) sb.AppendFormat(" (°{0})", unit);
                                            if (hsAtoDs.Contains("MT")) sb.Append(" +HS");
                                            // MotorRTD is shown in the MotorRTDOhms field.
                                            gvGridView.Columns["MotorRTDOhms"].Caption = sb.ToString();
                                            gvGridView.Columns["MotorRTDOhms"].Visible = true;
                                            break;

                                    }
                                }

                                string[] cols = new string[] { //These are the names we'll show in the grid, AND they're in the order that they should be shown in.
                                        "Seq", "ElapsedTime", "RunDateTime",
                                        "TempFrequency", "CalculatedTemperature",
                                        "PressureFrequency", "CalculatedPressure",
                                        "DischargeTemperatureFrequency", "DischargeCalculatedTemperature",
                                        "DischargePressureFrequency", "DischargeCalculatedPressure",
                                            
                                        "VibrationX", "VibrationY", "Spare1", //spare1 is vibZ
                                        "WaterCut", "LineVolt", "Leakage", "MotorRTDOhms", "VibTempCalc"

                                    };

                                 
                                //now we arrange the columns in the right order.
                                int index = 0;
                                // Gives shown columns consecutive indexes in cols order, skipping
                                // hidden ones. If only Seq, ElapsedTime, RunDateTime and
                                // CalculatedPressure are shown, they get 0 to 3. Every other
                                // column was hidden above and stays hidden.
                                for(int j = 0; j < cols.Length; j++) {
                                    foreach (GridColumn col in gvGridView.Columns) {
                                        if(col.FieldName.Equals(cols[j]) && col.VisibleIndex > -1) {
                                            col.VisibleIndex = index++;

                                            col.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
                                            col.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
                                        }
                                    }
                                }


                            }

                            // Only a run manager with a non-blank unit replaces the default.
                            if (gl.CurrentRunMgr != null && !string.IsNullOrWhiteSpace(gl.CurrentRunMgr.tempUnits))
                                tempUnit = gl.CurrentRunMgr.tempUnits;
						}
						else {
                            gcChart.DataSource = null;
							gvGridView.Columns.Clear();
						}
                        // The helper gets the unit before redrawing.
                        gcu.tempUnits = tempUnit;
						gcu.updateChart();

						//show the newest item...
						gvGridView.Columns["RunDateTime"].SortOrder = ColumnSortOrder.Descending;
						
					}
					else {
						// Redraws only when the chart has no series yet; otherwise only the data
						// is refreshed.
						if(ctlChart.Series.Count == 0)
							gcu.updateChart();

						gcu.refreshData();
						gvGridView.RefreshData();
						// With the descending RunDateTime sort set on the first pass, the first
						// row is the newest reading.
						gvGridView.MoveFirst();
						
					}

					// Follows the data file of the helper's first gauge.
					if (gcu.gauges.Count > 0 && gcu.gauges[0].CurrentRunMgr.dataFile != null)
						RealTimeSavedFileName = gcu.gauges[0].CurrentRunMgr.dataFile;
				}
			}
			catch (Exception ex) {
				// Only the message is logged; gauges later in the list are not processed on this
				// pass.
				MELDARA.Common.Logger.writeItem("RealTimeGaugeForm.refreshChart", ex.Message);
			}
			// Reset after the catch, so a failed pass does not block later refreshes.
			inRefresh = false;
		}

		/// <summary>
		/// Returns the chart util
		/// </summary>
		/// <param name="serial">Serial Number</param>
		/// <returns>Chart Util</returns>
		private GaugeChartUtil getChartUtil(string serial) {
			foreach(var gcu in gaugeChartUtil) {
				if (gcu.gauges[0].SerialNumber == serial) return gcu;
			}
			return null;
		}

		/// <summary>
		/// Returns the grid control
		/// </summary>
		/// <param name="serial">Serial Number</param>
		/// <returns>Grid Control</returns>
		private GridControl getGridControl(string serial) {
			foreach (TabPage tp in tabControl1.TabPages) {
				if (tp.Text == serial) {
					foreach (Control ctl in tp.Controls) {
						if (ctl.GetType() == typeof(SplitContainer)) {
							foreach (Control child in ((SplitContainer)ctl).Panel2.Controls) {
								if (child.GetType() == typeof(GridControl)) {
									return (GridControl)child;
								}
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the chart control
		/// </summary>
		/// <param name="serial">Serial Number</param>
		/// <returns>Chart Control</returns>
		private ChartControl getChartControl(string serial) {
			foreach (TabPage tp in tabControl1.TabPages) {
				if (tp.Text == serial) {
					foreach (Control ctl in tp.Controls) {
						if (ctl.GetType() == typeof(SplitContainer)) {
							foreach(Control child in ((SplitContainer)ctl).Panel1.Controls) {
								if(child.GetType() == typeof(ChartControl)) {
									return (ChartControl) child;
								}
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Runs a thread to refresh the chart
		/// </summary>
		private void threadRefreshChart() {
			// Off the UI thread the refresh is queued with BeginInvoke. The inRefresh check only
			// skips while a refresh is executing, so several queued refreshes can still run one
			// after another.
			if (this.InvokeRequired) {
                if (inRefresh) return;
                this.BeginInvoke((MethodInvoker)delegate {
                    try {
                        refreshChart();
                    }
                    catch (Exception ex) {
                        Logger.writeItem("RealTimegaugeForm.threadRefreshChart",ex.Message);
                    }
                });
			}
			else
				refreshChart();
		}

		/// <summary>
		/// Callback that handles the form closing event and stops the port communication thread
		/// </summary>
		/// <param name="sender">Form object</param>
		/// <param name="e">Event specific arguments</param>
		private void RealTimeGaugeForm_FormClosed(object sender, FormClosedEventArgs e) {
			// Unsubscribes first so no further port events reach the closing form, then closes and
			// clears the gauge IO on every port the manager returns.
			portManager.listener -= portUpdate;
			foreach(var port in portManager.getPorts()) {
				if(port.gaugeIO != null) {
					port.gaugeIO.close();
					port.gaugeIO = null;
				}
			}
		}

		/// <summary>
		/// Asks for a port and a model type. The port list starts with no selection (-1) and the
		/// model defaults to the first entry. Nothing changes unless the dialog returns OK and the
		/// chosen name resolves to a port; that port then gets the model, is rescanned and becomes
		/// portStatus.
		/// </summary>
		private void onFindGauge() {
			InputDialog id = new InputDialog();

			id.clearControls();
			id.addLabel("Port: ");
			id.Text = "Find Gauge on Port";
			id.addComboBox(portManager.getPortNames(), -1);
			id.addNewLine();
			id.addLabel("Model Type:");
			id.addComboBox(new string[] { "MEM", "ESP", "FSK", "SPS", "SCOUT", "GIC" }, 0);
			if (id.ShowDialog() == DialogResult.OK) {
				var fp = id.getValueByName("CTRL1");
				var mt = id.getValueByName("CTRL3");
				var port = portManager.getPort(fp);
				if (port != null) {
					port.model = mt;
					portManager.scanPort(port);
					portStatus = port;
				}
			}
		}

		/// <summary>
		/// Used to set the Port when the user is using the Toll Strip menu to select the port
		/// This forces the external settings to be used instead of the settings
		/// </summary>
		/// <param name="mgr">The Port Manager</param>
		/// <param name="portname">The name of the port to use</param>
		/// <param name="portsettings">The settings for the port</param>
		public bool setPortSetting(PortManager mgr, string portname, string portsettings, string UnitType, int modbusSlaveAddress) {
            bool rv = false;

            portManager = mgr;

			if(portManager != null) {
				portStatus = portManager.getPort(portname);
				portStatus.Parameters = portsettings;

				portStatus.model = UnitType;
                portStatus.Address = modbusSlaveAddress.ToString();
                rv = true;
			}

            return rv;
		}

		/// <summary>
		/// Unlike the three-argument overload, this leaves the port's model unchanged.
		/// </summary>
		public void setDefaultPort(PortManager mgr, string portname) {
			portManager = mgr;
			portStatus = portManager.getPort(portname);
		}

		/// <summary>
		/// Sets the Port to use for when the USER is not using the toolstrip menu
		/// </summary>
		/// <param name="mgr">Port Manager</param>
		/// <param name="portname">Port to use</param>
		/// <param name="gaugeType">GaugeType to use</param>
		public void setDefaultPort(PortManager mgr, string portname, string gaugeType) {
			portManager = mgr;
			portStatus = portManager.getPort(portname);
			portStatus.model = gaugeType;
		}

		/// <summary>
		/// Starts the port scan.
		/// </summary>
		/// <param name="autoScan">True to start the scan automatically after enumeration</param>
		public void beginScan(bool autoScan) {
			portManager.listener -= portUpdate;
			portManager.listener += portUpdate;
			portManager.checkInitPorts();
            portManager.scanPort(portStatus, autoScan);

            if (portStatus.gaugeIO.GetType() == typeof(FSKGaugeIO)) {
                repositoryItemSpinEdit1.MinValue = Convert.ToDecimal(.1);
                repositoryItemSpinEdit1.MaxValue = 300;
                repositoryItemSpinEdit1.Increment = Convert.ToDecimal(.1);
                repositoryItemSpinEdit1.IsFloatValue = true;
            } else {
                repositoryItemSpinEdit1.MinValue = Convert.ToDecimal(1);
                repositoryItemSpinEdit1.MaxValue = 300;
                repositoryItemSpinEdit1.Increment = Convert.ToDecimal(1);
                repositoryItemSpinEdit1.IsFloatValue = false;
            }

                //if the setting has the # of seconds that we can set...
                if (portStatus.gaugeIO.SetPollingRate(5000)) {
                    sampleRate.EditValue = 5;
                    sampleRate.Enabled = true;
                } else {
                    sampleRate.Enabled = false;
                }
		}

		/// <summary>
		/// Starts the port scan
		/// </summary>
		/// <param name="ps">Port Status to start</param>
		/// <param name="autoScan">True to start the scan automatically after enumeration</param>
		public void beginScan(PortStatus ps, bool autoScan) {

			// Unlike beginScan(bool), this does not subscribe portUpdate, so events reach this
			// form only if that call subscribed it earlier.
			portManager.scanPort(ps,autoScan);

		}

		/// <summary>
		/// Starts the port scan automatically after enumeration
		/// </summary>
		/// <param name="ps">Port Status to start</param>
		public void beginScan(PortStatus ps) {
			beginScan(ps,true);
		}

		/// <summary>
		/// Wired to the Find Gauge button, which the designer hides.
		/// </summary>
		private void barButtonItem4_ItemClick(object sender, ItemClickEventArgs e) {
			onFindGauge();
		}

		/// <summary>
		/// Shared by Start Saving and Stop Saving and told apart by caption text, so changing
		/// either caption changes which branch runs. FormClosing treats a hidden Start button as
		/// "saving in progress".
		/// </summary>
		private void barButtonItem2_ItemClick(object sender, ItemClickEventArgs e) {
			if (e.Item.Caption == "Start Saving") {
				bbtnStartSave.Visibility = BarItemVisibility.Never;
				bbtnStopSave.Visibility = BarItemVisibility.Always;
				onStartSaving();
			}
			else {
				bbtnStartSave.Visibility = BarItemVisibility.Always;
				bbtnStopSave.Visibility = BarItemVisibility.Never;
				onStopSaving();
			}
		}

		/// <summary>
		/// Called to start saving data to DB and text
		/// </summary>
		private void onStartSaving() {
			GaugeStorageMode mode = GaugeStorageMode.DB;
			StringBuilder sb = new StringBuilder();

			// Expands to <folder>\<serial>_<yyyy><MM><dd><hh><mm><ss>; "hh" is the 12-hour clock
			// hour.
			const string fmt = "{0}\\{1}_{2}{3}{4}{5}{6}{7}";

			String save_path = "";
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.Description = "Select Save Location";
            if (fbd.ShowDialog(this) != DialogResult.OK) return;
            save_path = fbd.SelectedPath;

			try {
				foreach(var gl in gauges) {
					int i = 0; //counter so we can add a suffix to the file name if it exists
					string tempPath = "";

					// The first try has no suffix and i becomes 1; each existing file moves on to
					// _1, _2 and so on. DateTime.Now is read again on each try.
					do {

						if (i == 0) {
							tempPath = string.Format(fmt + ".csv", new object[] { save_path, gl.SerialNumber, DateTime.Now.ToString("yyyy"), DateTime.Now.ToString("MM"), DateTime.Now.ToString("dd"), DateTime.Now.ToString("hh"), DateTime.Now.ToString("mm"), DateTime.Now.ToString("ss") });
						}
						else {
							tempPath = string.Format(fmt + "_{8}.csv", new object[] { save_path, gl.SerialNumber, DateTime.Now.ToString("yyyy"), DateTime.Now.ToString("MM"), DateTime.Now.ToString("dd"), DateTime.Now.ToString("hh"), DateTime.Now.ToString("mm"), DateTime.Now.ToString("ss"), i });
						}
						i++;
					} while (File.Exists(tempPath));

					// The run manager receives the export path and the current channels,
					// high-speed channels and units before saving is switched on.
					gl.CurrentRunMgr.exportFile = tempPath;
					gl.CurrentRunMgr.EnabledFeatures = gl.EnabledChannels;
					gl.CurrentRunMgr.HighSpeedChans = gl.HighSpeedChannels;
					gl.CurrentRunMgr.FeatureUnits = gl.FeatureUnits;

					// DB alone replaces the TRANSIENT or TEXT mode set when the port was added.
					gl.toolIO.setStorageMode(mode);
					gl.toolIO.setSaveToDB(true);

					gl.CurrentRunMgr.setSavingData(true);
					gl.gaugeRunMgr.getExportName();

					sb.AppendFormat("Saving Sensor {0} to ", gl.serialNumber);
					// Names the gauge's data file when it has one, otherwise the shared
					// GaugeRunMgr.exportPath folder.
					if(!string.IsNullOrEmpty(gl.CurrentRunMgr.dataFile)) {
						sb.AppendFormat(" file '{0}'", gl.CurrentRunMgr.dataFile);
						RealTimeSavedFileName = gl.CurrentRunMgr.dataFile;
					}
					else
						sb.AppendFormat(" folder '{0}'", GaugeRunMgr.exportPath);
				}
			}
			catch (System.Exception ex) {
				// An exception stops the loop for the remaining gauges; the status line still
				// shows what was built before it.
				MessageBox.Show(ex.Message);
			}
			statusLine.Caption = sb.ToString();
		}

		/// <summary>
		/// Called to stop saving data
		/// </summary>
		private void onStopSaving() {
			StringBuilder sb = new StringBuilder();
			sb.Append("Saved Data to file ");
			foreach (var gl in gauges) {
				gl.toolIO.setSaveToDB(false);
				gl.setSavingData(false);
				sb.Append(gl.CurrentRunMgr.dataFile);
			}
			statusLine.Caption = sb.ToString();

		}

		private void saveToTextCheck_CheckedChanged(object sender, ItemClickEventArgs e) {
			var check = saveToTextCheck.Checked;
		}

		/// <summary>
		/// Wired to the Start Realtime button: with no port chosen yet it opens the Find Gauge
		/// dialog, otherwise it rescans the current port without auto-scan.
		/// </summary>
		private void barButtonItem1_ItemClick(object sender, ItemClickEventArgs e) {
			if(portStatus == null) {
				onFindGauge();
			}
			else {
				beginScan(portStatus,false);
			}
		}

		private void RealTimeGaugeForm_FormClosing(object sender, FormClosingEventArgs e) {
			// Prompts only when the form is visible and saving is in progress. Answering No
			// cancels the close; answering Yes closes the current port's IO, and FormClosed closes
			// the rest.
			if(this.Visible && bbtnStartSave.Visibility == BarItemVisibility.Never) {
				if(MessageBox.Show("Are you sure you want to stop saving data?", "Stop Save",MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.No) {
					e.Cancel = true;
					return;
				}
				if(portStatus.gaugeIO != null)
					portStatus.gaugeIO.close();
				e.Cancel = false;
			}
		}


		#region async multithread delegats

		/// <summary>
		/// Closes a form safely
		/// </summary>
		/// <param name="form">Form to close</param>
		private static void CloseForm(Form form) {
			// Off the UI thread it re-enters itself through Invoke, which waits until the form has
			// closed.
			if (form.InvokeRequired) {
				CloseMethod d = new CloseMethod(RealTimeGaugeForm.CloseForm);
				form.Invoke(d, new object[] { form });
			}
			else {
				form.Close();
			} 
		}

        /// <summary>
        /// Ignores anything that is not a ProgressMeterEvent. CLOSE and ERROR both send a close to
        /// ipb, clear useProgressbar and block the calling thread for 500 ms; every other event is
        /// forwarded to ipb unchanged.
        /// </summary>
        public void progressMeterUpdate(object sender, EventArgs e) {
            ProgressMeterEvent pm = e as ProgressMeterEvent;
            if(pm != null) {
                //if we're done, drop the progress bar.
                if (pm.type == ProgressMeterEventType.CLOSE || pm.type == ProgressMeterEventType.ERROR) {
                    if (pm.type == ProgressMeterEventType.CLOSE) {
                        ipb.progressMeterUpdate(this, ProgressMeterEvent.close());
                    }
                    else {
                        ipb.progressMeterUpdate(this, ProgressMeterEvent.close());
                    }
                        
                    useProgressbar = false;
                    System.Threading.Thread.Sleep(500);
                }
                else
                    ipb.progressMeterUpdate(this, e);
            }
        }

        /// <summary>
        /// Must come before progress events arrive, since progressMeterUpdate forwards them to ipb.
        /// </summary>
        public void progressMeterStart(IProgressMeter pb) {
            useProgressbar = true;
            ipb = pb;
        }

		/// <summary>
		/// Delegate types for Invoke and BeginInvoke; their signatures must match the methods they
		/// wrap.
		/// </summary>
		private delegate void CloseMethod(Form form);
		private delegate void DownloadFinishedCallback(PortStatus ps);
		private delegate void SetCBItemCallback(bool add, string text, PortStatus ps);
		private delegate void StatusUpdateCallback(string text);
		#endregion

        private void repositoryItemSpinEdit1_EditValueChanged(object sender, EventArgs e) {
            // The spin value is in seconds and is scaled to milliseconds, so 2.7 becomes 2700.
            decimal seconds = Convert.ToDecimal((sender as SpinEdit).EditValue);
            // Multiplying as a decimal keeps fractional FSK steps exact, so 0.1 gives 100 ms. The
            // success result that beginScan tests is not checked here.
            portStatus.gaugeIO.SetPollingRate(Convert.ToInt32(seconds * 1000));
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			// components holds barManager1, which was created with this container, so disposing it
			// also disposes the bars.
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Builds the toolbar, status bar and tab area and wires every handler. Start Realtime,
		/// Find Gauge and the status line start hidden, and Stop Saving shows only at run time. The
		/// sample-rate editor starts at whole seconds 1–300, which beginScan later changes. The
		/// form's FormClosing, FormClosed and Load events are hooked up here.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RealTimeGaugeForm));
			this.barManager1 = new DevExpress.XtraBars.BarManager(this.components);
			this.bar1 = new DevExpress.XtraBars.Bar();
			this.startRealTimeButton = new DevExpress.XtraBars.BarLargeButtonItem();
			this.bbtnStartSave = new DevExpress.XtraBars.BarLargeButtonItem();
			this.bbtnStopSave = new DevExpress.XtraBars.BarLargeButtonItem();
			this.findGaugeButton = new DevExpress.XtraBars.BarLargeButtonItem();
			this.bar3 = new DevExpress.XtraBars.Bar();
			this.statusLine = new DevExpress.XtraBars.BarStaticItem();
			this.barStaticItem1 = new DevExpress.XtraBars.BarStaticItem();
			this.sampleRate = new DevExpress.XtraBars.BarEditItem();
			this.repositoryItemSpinEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemSpinEdit();
			this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
			this.preferencesItem = new DevExpress.XtraBars.BarSubItem();
			this.saveToTextCheck = new DevExpress.XtraBars.BarCheckItem();
			this.toolInfoButton = new DevExpress.XtraBars.BarSubItem();
			this.barButtonItem3 = new DevExpress.XtraBars.BarButtonItem();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemSpinEdit1)).BeginInit();
			this.SuspendLayout();
			// 
			// barManager1
			// 
			this.barManager1.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
				this.bar1,
				this.bar3});
			this.barManager1.DockControls.Add(this.barDockControlTop);
			this.barManager1.DockControls.Add(this.barDockControlBottom);
			this.barManager1.DockControls.Add(this.barDockControlLeft);
			this.barManager1.DockControls.Add(this.barDockControlRight);
			this.barManager1.Form = this;
			this.barManager1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
				this.statusLine,
				this.preferencesItem,
				this.toolInfoButton,
				this.barButtonItem3,
				this.saveToTextCheck,
				this.startRealTimeButton,
				this.bbtnStartSave,
				this.findGaugeButton,
				this.bbtnStopSave,
				this.barStaticItem1,
				this.sampleRate});
			this.barManager1.MaxItemId = 19;
			this.barManager1.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
				this.repositoryItemSpinEdit1});
			this.barManager1.StatusBar = this.bar3;
			// 
			// bar1
			// 
			this.bar1.BarName = "Tools";
			this.bar1.DockCol = 0;
			this.bar1.DockRow = 0;
			this.bar1.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
			this.bar1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
				new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.startRealTimeButton, DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph),
				new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.bbtnStartSave, DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph),
				new DevExpress.XtraBars.LinkPersistInfo(this.bbtnStopSave),
				new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.PaintStyle, this.findGaugeButton, DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph)});
			this.bar1.OptionsBar.DisableClose = true;
			this.bar1.OptionsBar.DisableCustomization = true;
			this.bar1.OptionsBar.DrawDragBorder = false;
			this.bar1.OptionsBar.MultiLine = true;
			this.bar1.OptionsBar.UseWholeRow = true;
			this.bar1.Text = "Tools";
			// 
			// startRealTimeButton
			// 
			this.startRealTimeButton.Caption = "Start Realtime";
			this.startRealTimeButton.Glyph = ((System.Drawing.Image)(resources.GetObject("startRealTimeButton.Glyph")));
			this.startRealTimeButton.Id = 12;
			this.startRealTimeButton.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("startRealTimeButton.LargeGlyph")));
			this.startRealTimeButton.Name = "startRealTimeButton";
			this.startRealTimeButton.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
			this.startRealTimeButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem1_ItemClick);
			// 
			// bbtnStartSave
			// 
			this.bbtnStartSave.Caption = "Start Saving";
			this.bbtnStartSave.Glyph = ((System.Drawing.Image)(resources.GetObject("bbtnStartSave.Glyph")));
			this.bbtnStartSave.Id = 14;
			this.bbtnStartSave.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnStartSave.LargeGlyph")));
			this.bbtnStartSave.Name = "bbtnStartSave";
			this.bbtnStartSave.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem2_ItemClick);
			// 
			// bbtnStopSave
			// 
			this.bbtnStopSave.Caption = "Stop Saving";
			this.bbtnStopSave.Id = 16;
			this.bbtnStopSave.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnStopSave.LargeGlyph")));
			this.bbtnStopSave.Name = "bbtnStopSave";
			this.bbtnStopSave.Visibility = DevExpress.XtraBars.BarItemVisibility.OnlyInRuntime;
			this.bbtnStopSave.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem2_ItemClick);
			// 
			// findGaugeButton
			// 
			this.findGaugeButton.Caption = "Find Gauge";
			this.findGaugeButton.Glyph = ((System.Drawing.Image)(resources.GetObject("findGaugeButton.Glyph")));
			this.findGaugeButton.Id = 15;
			this.findGaugeButton.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("findGaugeButton.LargeGlyph")));
			this.findGaugeButton.Name = "findGaugeButton";
			this.findGaugeButton.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
			this.findGaugeButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem4_ItemClick);
			// 
			// bar3
			// 
			this.bar3.BarName = "Status bar";
			this.bar3.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Bottom;
			this.bar3.DockCol = 0;
			this.bar3.DockRow = 0;
			this.bar3.DockStyle = DevExpress.XtraBars.BarDockStyle.Bottom;
			this.bar3.HideWhenMerging = DevExpress.Utils.DefaultBoolean.False;
			this.bar3.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
				new DevExpress.XtraBars.LinkPersistInfo(this.statusLine),
				new DevExpress.XtraBars.LinkPersistInfo(this.barStaticItem1),
				new DevExpress.XtraBars.LinkPersistInfo(this.sampleRate)});
			this.bar3.OptionsBar.AllowQuickCustomization = false;
			this.bar3.OptionsBar.DrawDragBorder = false;
			this.bar3.OptionsBar.UseWholeRow = true;
			this.bar3.Text = "Status bar";
			// 
			// statusLine
			// 
			this.statusLine.Caption = "Status Line";
			this.statusLine.Id = 0;
			this.statusLine.Name = "statusLine";
			this.statusLine.TextAlignment = System.Drawing.StringAlignment.Near;
			this.statusLine.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
			// 
			// barStaticItem1
			// 
			this.barStaticItem1.Caption = "Sample Rate (sec):";
			this.barStaticItem1.Id = 17;
			this.barStaticItem1.Name = "barStaticItem1";
			this.barStaticItem1.TextAlignment = System.Drawing.StringAlignment.Near;
			// 
			// sampleRate
			// 
			this.sampleRate.Caption = "Sample Rate";
			this.sampleRate.Edit = this.repositoryItemSpinEdit1;
			this.sampleRate.Id = 18;
			this.sampleRate.Name = "sampleRate";
			// 
			// repositoryItemSpinEdit1
			// 
			this.repositoryItemSpinEdit1.AutoHeight = false;
			this.repositoryItemSpinEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
				new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.repositoryItemSpinEdit1.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Default;
			this.repositoryItemSpinEdit1.IsFloatValue = false;
			this.repositoryItemSpinEdit1.Mask.EditMask = "N00";
			this.repositoryItemSpinEdit1.MaxValue = new decimal(new int[] {
				300,
				0,
				0,
				0});
			this.repositoryItemSpinEdit1.MinValue = new decimal(new int[] {
				1,
				0,
				0,
				0});
			this.repositoryItemSpinEdit1.Name = "repositoryItemSpinEdit1";
			this.repositoryItemSpinEdit1.EditValueChanged += new System.EventHandler(this.repositoryItemSpinEdit1_EditValueChanged);
			// 
			// barDockControlTop
			// 
			this.barDockControlTop.CausesValidation = false;
			this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
			this.barDockControlTop.Size = new System.Drawing.Size(979, 49);
			// 
			// barDockControlBottom
			// 
			this.barDockControlBottom.CausesValidation = false;
			this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.barDockControlBottom.Location = new System.Drawing.Point(0, 643);
			this.barDockControlBottom.Size = new System.Drawing.Size(979, 25);
			// 
			// barDockControlLeft
			// 
			this.barDockControlLeft.CausesValidation = false;
			this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.barDockControlLeft.Location = new System.Drawing.Point(0, 49);
			this.barDockControlLeft.Size = new System.Drawing.Size(0, 594);
			// 
			// barDockControlRight
			// 
			this.barDockControlRight.CausesValidation = false;
			this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.barDockControlRight.Location = new System.Drawing.Point(979, 49);
			this.barDockControlRight.Size = new System.Drawing.Size(0, 594);
			// 
			// preferencesItem
			// 
			this.preferencesItem.Caption = "Preferences";
			this.preferencesItem.Glyph = ((System.Drawing.Image)(resources.GetObject("preferencesItem.Glyph")));
			this.preferencesItem.Id = 2;
			this.preferencesItem.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("preferencesItem.LargeGlyph")));
			this.preferencesItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
				new DevExpress.XtraBars.LinkPersistInfo(this.saveToTextCheck)});
			this.preferencesItem.Name = "preferencesItem";
			// 
			// saveToTextCheck
			// 
			this.saveToTextCheck.Caption = "Save Data to Text";
			this.saveToTextCheck.Id = 8;
			this.saveToTextCheck.Name = "saveToTextCheck";
			this.saveToTextCheck.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.saveToTextCheck_CheckedChanged);
			// 
			// toolInfoButton
			// 
			this.toolInfoButton.Caption = "Tools";
			this.toolInfoButton.Glyph = ((System.Drawing.Image)(resources.GetObject("toolInfoButton.Glyph")));
			this.toolInfoButton.Id = 5;
			this.toolInfoButton.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
				new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem3)});
			this.toolInfoButton.Name = "toolInfoButton";
			// 
			// barButtonItem3
			// 
			this.barButtonItem3.Caption = "Tool Info";
			this.barButtonItem3.Id = 6;
			this.barButtonItem3.Name = "barButtonItem3";
			// 
			// tabControl1
			// 
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 49);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.Padding = new System.Drawing.Point(6, 10);
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(979, 594);
			this.tabControl1.TabIndex = 9;
			// 
			// RealTimeGaugeForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(979, 668);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.barDockControlLeft);
			this.Controls.Add(this.barDockControlRight);
			this.Controls.Add(this.barDockControlBottom);
			this.Controls.Add(this.barDockControlTop);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "RealTimeGaugeForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Real Time Gauge";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RealTimeGaugeForm_FormClosing);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.RealTimeGaugeForm_FormClosed);
			this.Load += new System.EventHandler(this.RealTimeGaugeForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemSpinEdit1)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion
	}//class

}//namespace
