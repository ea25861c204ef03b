/*
 * Reads an SPS unit's configuration over a Modbus link, shows it in editable DevExpress grids,
 * writes the edited values back, and then streams live sensor readings into a chart tab. Load
 * builds the SPSGaugeIO link and shows a modal ProgressBox, while progressMeterStart runs whatever
 * action currentMode names. Gauge events arrive in progressMeterUpdate, and after success or error
 * the form listens through portUpdate instead. A one-second WinForms timer (OnTick) turns the
 * flags those handlers set (Downloaded, foundNewGauges, CommLoss, closeMe) into grid refills, tab
 * changes, form closing and automatic reconnects. readGrids reads back the fixed row order that
 * FillForm writes, so the two must change together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using MELDARA.Gauge;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Data;
using MELDARA.CommonUI;
using MELDARA.Common;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.Utils;
using System.Drawing;
using System.IO;
using System.Timers;
using System.Threading;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace MELDARA.GaugeUI
{
    /// <summary>
    /// Implements IProgressMeter so it can be handed to each ProgressBox as iProgressMeter and
    /// receive its start and update calls.
    /// </summary>
    public class SPSConfigForm : Form, IProgressMeter
    {
        /// <summary>
        /// Link to the unit. Load creates it only when the caller leaves it null: from ipAddress,
        /// ipport, slaveId and isTCPASCII when port is null, otherwise from the serial port.
        /// bbtnClear_ItemClick replaces it with a new instance.
        /// </summary>
        public SPSGaugeIO io;
        public string ipAddress;
        public int ipport;
        /// <summary>
        /// Copied onto io.modBus.maxRegisterReadGroup whenever a TCP link is created, both in Load
        /// and after a clear.
        /// </summary>
        public int maxRegisterReadGroup;
        public bool isTCPASCII;
        public int slaveId;
        public SerialCommPort port;
        /// <summary>
        /// Changes only the device-type label in FillForm, and only when the slave ID is not 0x4c.
        /// </summary>
        public bool Scout;
        private ProgressBox pb;
        public bool isDataWorks;
        /// <summary>
        /// Re-entry guard for recalculateOEMAddresses. That method writes a cell of
        /// gridViewCtrlReg, which raises CellValueChanged, which calls recalculateOEMAddresses
        /// again.
        /// </summary>
        private bool inRecalcRegMap = false;
        /// <summary>
        /// Set by edits in the control-register and OEM map grids, and cleared after a successful
        /// startProgram.
        /// </summary>
        public bool mapChanged = false;
        public bool oemChanged = false;
        /// <summary>
        /// Read and cleared here but not set here. Together with oemChanged it decides whether Send
        /// asks about the coil configuration.
        /// </summary>
        public bool spsCoilChanged = false;
        /// <summary>
        /// Index of the control-register row whose description contains "40001+". The SPS base row
        /// is assumed to be the row just above it.
        /// </summary>
        private int baseAddressRow = 0;
        private RepositoryItemSpinEdit oemDisplayOrderSpin, spinControl;
        private RepositoryItemComboBox combBoxControl;
        private RepositoryItemLookUpEdit lookUpEdit;
        private RepositoryItemComboBox comboBoxControlEnabler;
        private RepositoryItemTextEdit roTextBox;
        /// <summary>
        /// Order value of the focused OEM row before the spin edit is posted.
        /// gridViewOemConfigPart2_CellValueChanged compares it with the new value to find the row
        /// to swap with.
        /// </summary>
        private int lastOrder = 0;
        /// <summary>
        /// Result of the last overlap check in recalculateOEMAddresses. While it is true, Send
        /// refuses to program and does not refill the form.
        /// </summary>
        private bool MapsOverlap;
        private GridViewHelper dataWorksGridView = new GridViewHelper();
        private string loadedFrom = "";
        private string lastDirectory = "";
        /// <summary>
        /// Phase of the form. Callers set it before showing a ProgressBox so progressMeterStart
        /// knows what to do. OnTick advances Downloaded and CommLoss, and portUpdate sets CommLoss.
        /// </summary>
        private enum Modes { Download, Downloaded, Stream, Upload, Erase, CommLoss, Reconnecting, None };
        private Modes currentMode = Modes.Download;
        /// <summary>
        /// Makes the grids show extra engineering rows. readGrids shifts its row indices to match,
        /// so this must not change between FillForm and readGrids.
        /// </summary>
        private bool showAll;
        private bool bolAdmin;
        /// <summary>
        /// Set when the first progress dialog is closed with its red X, or when an Error progress
        /// event arrives. OnTick closes the form on its next tick once this is set.
        /// </summary>
        public bool closeMe;
        /// <summary>
        /// Set by any cell change in the tool configuration grid and cleared when that grid is
        /// rebuilt. Send asks about the sensor configuration only while it is true.
        /// </summary>
        private bool boltoolConfigChanged;
        /// <summary>
        /// Borderless pop-up window shown on communication loss. It is created lazily and closed
        /// and nulled when new data arrives.
        /// </summary>
        private Form SPSError;
        private System.Windows.Forms.Timer monitorTimer;
        private int monitorInterval = 1000;
        /// <summary>
        /// Stops OnTick from re-entering while a tick is still running. The lock alone would not do
        /// this, because the timer ticks on the UI thread, a C# lock is re-entrant on the same
        /// thread, and message boxes inside FillForm pump messages.
        /// </summary>
        private bool inTick = false;
        object tickLock = new object();
        /// <summary>
        /// Time of the last automatic restart. OnTick waits timeToWait seconds after it before
        /// trying again.
        /// </summary>
        DateTime lastRestart = DateTime.Now;
        /// <summary>
        /// Seconds between automatic restarts. It grows by 60 only when a restart happens within 10
        /// seconds of the window opening, so quick repeated failures back off.
        /// </summary>
        int timeToWait = 60;
        /// <summary>
        /// Set by StopRealTime so OnTick does nothing. It is cleared again after Send and Clear
        /// finish.
        /// </summary>
        bool stopping = false;
        /// <summary>
        /// Set by FOUND events, or by NewData when there are no tabs. OnTick reacts by rebuilding
        /// the real-time tab and refilling the grids.
        /// </summary>
        bool foundNewGauges = false;

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraBars.BarManager barManager1;
        private DevExpress.XtraBars.Bar bar1;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnSendToUnit;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnSaveToFile;
        private DevExpress.XtraBars.BarEditItem barEditItemConfigurations;
        private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit repositoryItemLookUpEdit1;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnClear;
        private DevExpress.XtraTab.XtraTabControl tabControl;
        private DevExpress.XtraTab.XtraTabPage tpCtrlReg;
        private DevExpress.XtraGrid.GridControl gridCtrlReg;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewCtrlReg;
        private DevExpress.XtraTab.XtraTabPage tpStatusReg;
        private DevExpress.XtraGrid.GridControl gridStat;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewStat;
        private DevExpress.XtraTab.XtraTabPage tpADCReg;
        private DevExpress.XtraGrid.GridControl gridADC;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewADC;
        private DevExpress.XtraTab.XtraTabPage tpToolConfig;
        private DevExpress.XtraGrid.GridControl gridToolCfg;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewToolCfg;
        private DevExpress.XtraTab.XtraTabPage tpGaugeInfo;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView2;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView3;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView4;
        private DevExpress.XtraGrid.GridControl gcGaugeInfo;
        private DevExpress.XtraGrid.Views.Grid.GridView gvGaugeInfo;
        private DevExpress.XtraTab.XtraTabPage tpOEMMap;
        private DevExpress.XtraGrid.GridControl gridOemConfigPart2;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewOemConfigPart2;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView6;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnSaveToDisk;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnLoadFromDisk;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnStartSave;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnStopSave;

        /// <summary>
        /// Signature used by updateADCConfig to re-invoke itself on the UI thread through
        /// BeginInvoke.
        /// </summary>
        public delegate void UpdateAdc(SPSSurface board);

        #region Constructor

        public SPSConfigForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the control-register, status, ADC, tool and OEM grids from io.board, hooks the
        /// edit handlers, and recomputes OEM addresses. The row order in the control-register table
        /// is a contract that readGrids reads back by index. Any exception stops filling at that
        /// point without a message.
        /// </summary>
        private void FillForm()
        {
            try
            {
                int row = 0;
                DataTable dt = new DataTable();

                // An Error event goes through progressMeterUpdate, which sets closeMe, so OnTick
                // will close the form. Filling still continues below.
                if (Convert.ToInt32(io.board.firmwareMajor) == 0)
                {
                    this.progressMeterUpdate(this, ProgressMeterEvent.error("Error Loading Configuration From SPS"));
                }
                // The Clear button appears only for slave ID 0x4c with firmware major 3 or higher,
                // or slave ID 0x53 with major 5 or higher. For example, 0x4c with major 2 hides
                // it.
                if ((io.board.slaveID == 0x4c && (Convert.ToInt32(io.board.firmwareMajor) >= 3)) || (io.board.slaveID == 0x53 && (Convert.ToInt32(io.board.firmwareMajor) >= 5)))
                {
                    bbtnClear.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                }
                else
                {
                    bbtnClear.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                }

                InitializeRepositoryItems();
                dt = new DataTable("CtrlRegs");
                dt.Columns.Add("Description", typeof(String));
                dt.Columns.Add("Data", typeof(String));
                dt.Columns.Add("Units", typeof(String));
                dt.Columns.Add("ReadOnly", typeof(bool));

                DataRow dr = dt.NewRow();
                dr[0] = "SPS Firmware Version";
                dr[1] = string.Format("{0}.{1:00}", io.board.firmwareMajor, io.board.firmwareMinor);
                dr[3] = true;
                dt.Rows.Add(dr);

                // Slave ID 0x4c takes priority over the Scout flag when choosing the device-type
                // label.
                if (io.board.slaveID == 0x4c)
                {
                    dr = dt.NewRow();
                    dr[0] = "Connected Device Type";
                    dr[1] = "SPS-1500";
                    dr[3] = true;
                }
                else if (Scout)
                {
                    dr = dt.NewRow();
                    dr[0] = "Connected Device Type";
                    dr[1] = "Scout-3000";
                    dr[3] = true;
                }
                else
                {
                    dr = dt.NewRow();
                    dr[0] = "Connected Device Type";
                    dr[1] = "SPS-3000";
                    dr[3] = true;
                }

                dt.Rows.Add(dr);

                // Rows 2 to 5 (slave ID, baud and the two register bases) are found again by
                // description through GetDataRow. Only the rows after them are read back by
                // position.
                dr = dt.NewRow();
                dr[0] = "Modbus Slave ID";
                dr[1] = io.board.modbusAddress;
                dr[2] = "";
                dr[3] = false;
                dt.Rows.Add(dr);

                dr = dt.NewRow();
                dr[0] = "Modbus Baud";
                // modbusBaud is 1-based into SpsUnits.modbusBaud. An out-of-range value, such as
                // 0, is overwritten on io.board with 4 and shows the fourth entry.
                if (io.board.modbusBaud >= 1 && io.board.modbusBaud <= SpsUnits.modbusBaud.Length)
                   dr[1] = SpsUnits.modbusBaud[io.board.modbusBaud - 1];
                else
                {
                    io.board.modbusBaud = 4;
                    dr[1] = SpsUnits.modbusBaud[io.board.modbusBaud - 1];
                }
                dr[2] = "";
                dr[3] = false;
                dt.Rows.Add(dr);

                dr = dt.NewRow();
                dr[0] = "SPS Hold Register Base";
                dr[1] = io.board.holdingRegisterBase;
                dr[2] = "";
                dr[3] = false;
                dt.Rows.Add(dr);

                dr = dt.NewRow();
                dr[0] = "OEM Register Base Offset (40001+)";
                dr[1] = io.board.oemHoldingRegisterBase;
                dr[2] = "";
                dr[3] = false;
                dt.Rows.Add(dr);

                // The optional row shifts every later row down by one. readGrids starts at row 7
                // instead of 6 to match.
                if (showAll)
                {
                    dr = dt.NewRow();
                    dr[0] = "Modbus Reference";
                    dr[1] = io.board.revision;
                    dt.Rows.Add(dr);
                }

                dr = dt.NewRow();
                dr[0] = "Line Voltage Setting";
                dr[1] = io.board.powerOnVolts.ToString("F1");
                dr[2] = "V";
                dt.Rows.Add(dr);

                dr = dt.NewRow();
                dr[0] = "Modbus Watchdog";
                dr[1] = io.board.modbusWatchDog ? "On" : "Off";
                dt.Rows.Add(dr);

                dr = dt.NewRow();
                dr[0] = "Safe Voltage";
                dr[1] = io.board.SafeVoltage ? "On" : "Off";
                dt.Rows.Add(dr);

                dr = dt.NewRow();
                dr[0] = "AUTOA: Auto Analyze";
                dr[1] = io.board.ctrlRegAutoA ? "On" : "Off";
                dt.Rows.Add(dr);

                dr = dt.NewRow();
                dr[0] = "Receiver Pull-down control";
                dr[1] = io.board.ctrlRegRCVPD ? "On" : "Off";
                dt.Rows.Add(dr);

                dr = dt.NewRow();
                dr[0] = "AUTOV: Auto Volt";
                dr[1] = io.board.ctrlRegAutoV ? "On" : "Off";
                dt.Rows.Add(dr);

                dr = dt.NewRow();
                dr[0] = "AUTOB: Auto Baud";
                dr[1] = io.board.ctrlRegAutoB ? "On" : "Off";
                dt.Rows.Add(dr);

                if (showAll)
                {
                    dr = dt.NewRow();
                    dr[0] = "RUN: Operation Control";
                    dr[1] = io.board.ctrlRegRun ? "On" : "Off";
                    dt.Rows.Add(dr);
                }

                dr = dt.NewRow();
                dr[0] = "Max Baud";
                dr[1] = io.board.maxBaud;
                dr[2] = "bps";
                dt.Rows.Add(dr);

                dr = dt.NewRow();
                dr[0] = "Min Baud";
                dr[1] = io.board.minBaud;
                dr[2] = "bps";
                dt.Rows.Add(dr);

                if (showAll)
                {
                    dr = dt.NewRow();
                    dr[0] = "DC-DC Regulator Tolerance set the DC-DC Convert regulation limits";
                    dr[1] = io.board.dcReg.ToString("F1");
                    dr[2] = "%";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr[0] = "Line Voltage Tolerance";
                    dr[1] = io.board.lineVoltTol.ToString("F1");
                    dr[2] = "%";
                    dt.Rows.Add(dr);
                }

                dr = dt.NewRow();
                dr[0] = "No Tool Amp";
                dr[1] = io.board.noToolAmp.ToString("F1");
                dr[2] = "mA";
                dt.Rows.Add(dr);

                dr = dt.NewRow();
                dr[0] = "Low Amp";
                dr[1] = io.board.lowAmp.ToString("F1");
                dr[2] = "mA";
                dt.Rows.Add(dr);

                dr = dt.NewRow();
                dr[0] = "High Amp";
                dr[1] = io.board.highAmp.ToString("F2");
                dr[2] = "mA";
                dt.Rows.Add(dr);

                if (showAll)
                {
                    dr = dt.NewRow();
                    dr[0] = "Warm Time - controls the amount of time the SPS allows the DC-DC Converter to power-on and become stable (default .8sec)";
                    dr[1] = io.board.dcWarmTime.ToString("F1");
                    dr[2] = "sec";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr[0] = "Power Off Time -controls how long the SPS will idle before reconnecting tool power (default val 5 sec)";
                    dr[1] = io.board.powerOffTime.ToString("F1");
                    dr[2] = "sec";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr[0] = "Amps Timeout - controls the amount of time the SPS will spend trying to establish acceptable line voltage and current";
                    dr[1] = io.board.ampsTimeOut.ToString("F1");
                    dr[2] = "sec";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr[0] = "Volt Timeout- Controls If line voltage does not become stable and in regulation within the value specified by Volts Timeout, the SPS resets and tries again.";
                    dr[1] = io.board.voltsTimeOut.ToString("F1");
                    dr[2] = "sec";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr[0] = "Amps Stable Time byte dictates how long line current must be stable when the SPS is verifying tool current";
                    dr[1] = io.board.ampStableTime.ToString("F1");
                    dr[2] = "sec";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr[0] = "Sync Bits Measure indicates the number of Sync bits used to calculate baud timing when measuring tool signal ";
                    dr[1] = io.board.syncBitsMeasure.ToString("F1");
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr[0] = "Signal Wait tells how long the SPS will wait for a valid tool signal transition";
                    dr[1] = io.board.sigWaitTime.ToString("F1");
                    dr[2] = "sec";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr[0] = "Signal Measure Time is the amount of time the SPS gets to detect and measure Sync Bits";
                    dr[1] = io.board.sigMeasTime.ToString("F1");
                    dr[2] = "sec";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr[0] = "Timer Stable Count";
                    dr[1] = io.board.timer0StableCount.ToString("F1");
                    dr[2] = "sec";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr[0] = "Sync Wait controls how long the SPS will wait for the end of the tool Sync Packet.";
                    dr[1] = io.board.syncWait.ToString("F1");
                    dr[2] = "sec";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr[0] = "Max Packet Errors tells the SPS the amount of transmission errors that will be allowed before aborting and starting over in the synchronization phase.";
                    dr[1] = io.board.maxPacketErrors.ToString("F1");
                    dr[2] = "count";
                    dt.Rows.Add(dr);
                }

                // The LCD rows exist only for boards that are not SPS3000, and they come last.
                // readGrids reads them only under the same test.
                if (!io.board.isSPS3000)
                {
                    dr = dt.NewRow();
                    dr[0] = "LCD Backlight Control";
                    dr[1] = io.board.Backlight ? "On" : "Off";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr[0] = "LCD Scroll Timer";
                    dr[1] = io.board.ScrollTimer.ToString("F1");
                    dr[2] = "sec";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr[0] = "LCD Firmware Info";
                    dr[1] = io.board.firmwareDisplay ? "On" : "Off";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr[0] = "LCD Tool Comm Settings";
                    dr[1] = io.board.toolInfoDisplay ? "On" : "Off";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr[0] = "Display Modbus Info Control (Address and Baud)";
                    dr[1] = io.board.MBInfoDisplay ? "On" : "Off";
                    dt.Rows.Add(dr);

                    if (showAll)
                    {
                        dr = dt.NewRow();
                        dr[0] = "Display Imbalance Voltage Control";
                        dr[1] = io.board.startImbalanceDisplay ? "On" : "Off";
                        dt.Rows.Add(dr);
                    }

                    dr = dt.NewRow();
                    dr[0] = "Display Tool Operational Setting Control";
                    dr[1] = io.board.opSet ? "On" : "Off";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr[0] = "LCD Signal Levels";
                    dr[1] = io.board.sigLevels ? "On" : "Off";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr[0] = "LCD Line Voltage";
                    dr[1] = io.board.LVControl ? "On" : "Off";
                    dt.Rows.Add(dr);

                    dr = dt.NewRow();
                    dr[0] = "LCD Time Since Power UP";
                    dr[1] = io.board.RTControl ? "On" : "Off";
                    dt.Rows.Add(dr);
                }

                gridCtrlReg.DataSource = dt;

                dt = new DataTable("Stats");
                dt.Columns.Add("Description", typeof(String));
                dt.Columns.Add("Data", typeof(String));
                dt.Columns.Add("Units", typeof(String));
                // Pre-allocates the status rows so each one can be filled by index with ++row.
                for (int i = 0; i < 22; i++)
                {
                    dt.Rows.Add();
                }

                row = 0;
                dt.Rows[row][0] = "Tool Type";
                dt.Rows[row][1] = io.board.toolType;

                dt.Rows[++row][0] = "Analyzer On";
                dt.Rows[row][1] = io.board.statRegAutoA ? "On" : "Off";

                dt.Rows[++row][0] = "DATP";
                dt.Rows[row][1] = io.board.statRegRCVPD ? "On" : "Off";

                dt.Rows[++row][0] = "DFIFO: This controls how many Data packets the SPS will send back with the Read FIFO command.";
                dt.Rows[row][1] = io.board.dataFifo.ToString();

                dt.Rows[++row][0] = "REBOOT: Setting this bit to 1 will cause an immediate reset to be performed.";
                dt.Rows[row][1] = io.board.firmwareBoot ? "On" : "Off";

                dt.Rows[++row][0] = "This bit reflects the state of the DC-DC Converter.";
                dt.Rows[row][1] = io.board.dcdcConfigure ? "On" : "Off";

                dt.Rows[++row][0] = "This bit reflects the state of the Line Connect Transistor.";
                dt.Rows[row][1] = io.board.lineVoltConfig ? "On" : "Off";

                dt.Rows[++row][0] = "AUTOA: Auto Analyze";
                dt.Rows[row][1] = io.board.statRegAutoA ? "On" : "Off";

                dt.Rows[++row][0] = "Receiver Pull-down control";
                dt.Rows[row][1] = io.board.statRegRCVPD ? "On" : "Off";

                dt.Rows[++row][0] = "AUTOV: Automatically adjust tool voltage after every packet.";
                dt.Rows[row][1] = io.board.statRegAutoV ? "On" : "Off";

                dt.Rows[++row][0] = "AUTOB: Automatically adjust tool baud after every packet.";
                dt.Rows[row][1] = io.board.statRegAutoB ? "On" : "Off";

                dt.Rows[++row][0] = "RUN: Operation Control";
                dt.Rows[row][1] = io.board.statRegRun ? "On" : "Off";

                dt.Rows[++row][0] = "Status Code";
                dt.Rows[row][1] = io.board.statusError.ToString("X");

                dt.Rows[++row][0] = "Line Set";
                dt.Rows[row][1] = io.board.lineSet.ToString("F2");
                dt.Rows[row][2] = "volt";

                dt.Rows[++row][0] = "Positive Going Voltage Reference Level.";
                dt.Rows[row][1] = io.board.voltageRefPos.ToString("F2");
                dt.Rows[row][2] = "volt";

                dt.Rows[++row][0] = "Negative Going Voltage Reference Level.";
                dt.Rows[row][1] = io.board.voltageRefNeg.ToString("F2");
                dt.Rows[row][2] = "volt";

                dt.Rows[++row][0] = "Tool baud clock setting";
                dt.Rows[row][1] = io.board.baudSetting.ToString("F3");
                dt.Rows[row][2] = "baud";

                dt.Rows[++row][0] = "Elapsed Time";
                dt.Rows[row][1] = io.board.elapsedTime;
                dt.Rows[row][2] = "sec";

                dt.Rows[++row][0] = "Packet Count";
                dt.Rows[row][1] = io.board.packetCount;
                dt.Rows[row][2] = "count";

                dt.Rows[++row][0] = "The lower limit of the tool signal level";
                dt.Rows[row][1] = io.board.signalLevelLow.ToString("F2");

                dt.Rows[++row][0] = "The high limit of the tool signal level";
                dt.Rows[row][1] = io.board.signalLevelHigh.ToString("F2");

                gridStat.DataSource = dt;

                // Called here on the UI thread, so updateADCConfig binds its table directly.
                this.updateADCConfig(io.board);

                FillGaugeGrids();

                dataWorksGridView.configureGridView(gridViewCtrlReg, true, 10);

                // Each handler is removed before it is added, because FillForm runs many times and
                // removing an absent delegate does nothing. This keeps exactly one subscription.
                gridViewCtrlReg.CellValueChanged -= new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(onOEMConfigChanged);
                gridViewCtrlReg.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(onOEMConfigChanged);
                gridViewCtrlReg.CustomRowCellEdit -= new CustomRowCellEditEventHandler(customRowCellEdit);
                gridViewCtrlReg.CustomRowCellEdit += new CustomRowCellEditEventHandler(customRowCellEdit);

                dataWorksGridView.configureGridView(gridViewStat, false, 10);

                // Runs last, after both the control-register grid and the OEM map grid hold data,
                // because it reads from both.
                recalculateOEMAddresses();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the OEM map tab only when io reports gauge info. Shows the tool config and sensor
        /// info tabs only for two-way links without a transport header. Shows the status tab only
        /// in showAll mode.
        /// </summary>
        private void FillGaugeGrids()
        {
            if (io.hasGaugeInfo)
            {
                this.updateOEMMap();
                tpOEMMap.PageVisible = true;
            }
            else
            {
                tpOEMMap.PageVisible = false;
            }

            if (io.isTwoWay() && !io.modBus.usesTransportHdr)
            {
                updateToolConfig();
                tpToolConfig.PageVisible = true;
                updateToolInfo();
                tpGaugeInfo.PageVisible = true;
            }
            else
            {
                tpToolConfig.PageVisible = false;
                tpGaugeInfo.PageVisible = false;
            }

            tpStatusReg.PageVisible = false;
            if (showAll)
            {
                tpStatusReg.PageVisible = true;

            }
        }

        /// <summary>
        /// Builds io if the caller did not supply one, starts the monitor timer, then blocks in a
        /// modal ProgressBox while progressMeterStart downloads in Download mode.
        /// </summary>
        private void SPSConfigForm_Load(object sender, EventArgs e)
        {
            currentMode = Modes.Download;
            this.KeyPreview = true;
            if (io == null)
            {
                if (port == null)
                {
                    // A null port means a TCP link. The register group size is applied only to
                    // that path.
                    io = new SPSGaugeIO(GaugeStorageMode.STATISTIC, ipAddress, (UInt16)ipport, slaveId, isTCPASCII);
                    io.modBus.maxRegisterReadGroup = maxRegisterReadGroup;
                }
                else
                {
                    io = new SPSGaugeIO(GaugeStorageMode.STATISTIC, port, false);
                }
            }

            io.isDataWorks = isDataWorks;
            // Started before the modal dialog so ticks can run. OnTick still ignores them until
            // the form is visible.
            startTimer();
            pb = new ProgressBox();
            pb.iProgressMeter = this;
            pb.ShowInTaskbar = false;
            pb.ShowIcon = false;
            pb.StartPosition = FormStartPosition.CenterParent;
            pb.ShowDialog(this);
            
            // Closing the dialog with its red X abandons the form. closeMe makes the first visible
            // tick close it.
            if (pb.redXClosed)
            {
                currentMode = Modes.None;
                closeMe = true;
                return;
            }
            // OnTick sees Downloaded on its next tick and does the first FillForm there.
            currentMode = Modes.Downloaded;
        }

        /// <summary>
        /// Turns the grid contents into an SPSSurface to program. It returns null only when the
        /// baud text is not in SpsUnits.modbusBaud. Values hidden when showAll is off are taken
        /// unchanged from io.board.
        /// </summary>
        private SPSSurface readGrids()
        {
            int row = 0;
            List<OEMLoud> louds = new List<OEMLoud>();

            // Posts any open cell editor and commits the current row, so values still being typed
            // are included.
            gridViewOemConfigPart2.PostEditor();
            gridViewOemConfigPart2.UpdateCurrentRow();
            gridViewCtrlReg.PostEditor();
            gridViewCtrlReg.UpdateCurrentRow();
            SPSSurface newBoard = this.io.board;
            newBoard.firmwareRev = this.io.board.firmwareRev;
            newBoard.firmwareMajor = this.io.board.firmwareMajor;
            newBoard.firmwareMinor = this.io.board.firmwareMinor;
            newBoard.isSPS3000 = io.board.isSPS3000;
            newBoard.slaveID = io.board.slaveID;

            DataTable ggi = (DataTable)gridOemConfigPart2.DataSource;

            // Each entry in io.board.channelLouds is matched to a grid row by description. A loud
            // with no matching row stays a new OEMLoud of the same type with nothing else set.
            if (ggi != null)
            {
                for (int i = 0; i < io.board.channelLouds.Count(); i++)
                {
                    row = 0;
                    OEMLoud ggic = new OEMLoud(io.board.channelLouds[i].type);

                    foreach (DataRow dr in ggi.Rows)
                    {
                        if (dr[1].ToString().Equals(io.board.channelLouds[i].descr))
                        {
                            ggic.order = Int16.Parse(dr[0].ToString());
                            ggic.descr = dr[1].ToString();
                            ggic.dec = Int16.Parse(dr[3].ToString());
                            // The unit text is turned back into its index in SpsUnits.getUnits. An
                            // unknown text becomes index 0.
                            int index = Array.FindIndex<string>(SpsUnits.getUnits(ggic.descr), (s) => s.Equals(dr[4].ToString()));    /// Index of this element
                            ggic.units = (byte)(index == -1 ? 0 : index);
                            // The grid shows length in bits and the board stores bytes. For
                            // example, a Length of 32 becomes len 4.
                            ggic.len = Int16.Parse((Convert.ToInt16(dr[5].ToString()) / 8).ToString());
                            ggic.coilNumber = Int16.Parse(dr[6].ToString());
                            break;
                        }
                    }

                    louds.Add(ggic);
                }

                newBoard.channelLouds = louds;
            }

            ////// lets start reading the control registers

            ggi = (DataTable)gridCtrlReg.DataSource;
            newBoard.modbusAddress = byte.Parse(dataWorksGridView.GetDataRow(gridViewCtrlReg, 0, "Modbus Slave ID")[1].ToString());
            string baud = dataWorksGridView.GetDataRow(gridViewCtrlReg, 0, "Modbus Baud")[1].ToString();
            // Array.IndexOf is 0-based and the board value is 1-based, so the stored value is bNum
            // + 1.
            int bNum = Array.IndexOf(SpsUnits.modbusBaud, baud);
            if (bNum == -1)
            {
                MessageBox.Show("Error in baud rate configuration");
                return null;
            }
            newBoard.modbusBaud = Convert.ToByte(bNum + 1);
            newBoard.holdingRegisterBase = int.Parse(dataWorksGridView.GetDataRow(gridViewCtrlReg, 0, "SPS Hold Register Base")[1].ToString());
            newBoard.oemHoldingRegisterBase = int.Parse(dataWorksGridView.GetDataRow(gridViewCtrlReg, 0, "OEM Register Base Offset (40001+)")[1].ToString());

            if (showAll)
                newBoard.revision = byte.Parse(dataWorksGridView.GetDataRow(gridViewCtrlReg, 0, "Modbus Reference")[1].ToString());
            else
                newBoard.revision = io.board.revision;

            // Line Voltage Setting is row 6, or row 7 when the Modbus Reference row is present.
            // Each later field is read with ++row in the same order FillForm wrote it.
            if (showAll)
                row = 7;
            else
                row = 6;

            newBoard.powerOnVolts = double.Parse(ggi.Rows[row][1].ToString());
            newBoard.modbusWatchDog = (ggi.Rows[++row][1].ToString() == "On") ? true : false;
            newBoard.SafeVoltage = (ggi.Rows[++row][1].ToString() == "On") ? true : false;
            newBoard.ctrlRegAutoA = (ggi.Rows[++row][1].ToString() == "On") ? true : false;
            newBoard.ctrlRegRCVPD = (ggi.Rows[++row][1].ToString() == "On") ? true : false;
            newBoard.ctrlRegAutoV = (ggi.Rows[++row][1].ToString() == "On") ? true : false;
            newBoard.ctrlRegAutoB = (ggi.Rows[++row][1].ToString() == "On") ? true : false;
            if (showAll)
                newBoard.ctrlRegRun = (ggi.Rows[++row][1].ToString() == "On") ? true : false;
            else
                newBoard.ctrlRegRun = io.board.ctrlRegRun;

            newBoard.maxBaud = int.Parse(ggi.Rows[++row][1].ToString());
            newBoard.minBaud = int.Parse(ggi.Rows[++row][1].ToString());

            if (showAll)
            {
                newBoard.dcReg = double.Parse(ggi.Rows[++row][1].ToString());
                newBoard.lineVoltTol = double.Parse(ggi.Rows[++row][1].ToString());
            }
            else
            {
                newBoard.dcReg = io.board.dcReg;
                newBoard.lineVoltTol = io.board.lineVoltTol;
            }

            newBoard.noToolAmp = double.Parse(ggi.Rows[++row][1].ToString());
            newBoard.lowAmp = double.Parse(ggi.Rows[++row][1].ToString());
            newBoard.highAmp = double.Parse(ggi.Rows[++row][1].ToString());

            if (showAll)
            {
                newBoard.dcWarmTime = double.Parse(ggi.Rows[++row][1].ToString());
                newBoard.powerOffTime = double.Parse(ggi.Rows[++row][1].ToString());
                newBoard.ampsTimeOut = double.Parse(ggi.Rows[++row][1].ToString());
                newBoard.voltsTimeOut = double.Parse(ggi.Rows[++row][1].ToString());
                newBoard.ampStableTime = double.Parse(ggi.Rows[++row][1].ToString());
                newBoard.syncBitsMeasure = double.Parse(ggi.Rows[++row][1].ToString());
                newBoard.sigWaitTime = double.Parse(ggi.Rows[++row][1].ToString());
                newBoard.sigMeasTime = double.Parse(ggi.Rows[++row][1].ToString());
                newBoard.timer0StableCount = double.Parse(ggi.Rows[++row][1].ToString());
                newBoard.syncWait = double.Parse(ggi.Rows[++row][1].ToString());
                newBoard.maxPacketErrors = (int)double.Parse(ggi.Rows[++row][1].ToString());
            }
            else
            {
                newBoard.dcWarmTime = io.board.dcWarmTime;
                newBoard.powerOffTime = io.board.powerOffTime;
                newBoard.ampsTimeOut = io.board.ampsTimeOut;
                newBoard.voltsTimeOut = io.board.voltsTimeOut;
                newBoard.ampStableTime = io.board.ampStableTime;
                newBoard.syncBitsMeasure = io.board.syncBitsMeasure;
                newBoard.sigWaitTime = io.board.sigWaitTime;
                newBoard.sigMeasTime = io.board.sigMeasTime;
                newBoard.timer0StableCount = io.board.timer0StableCount;
                newBoard.syncWait = io.board.syncWait;
                newBoard.maxPacketErrors = io.board.maxPacketErrors;
            }

            if (!newBoard.isSPS3000)
            {
                newBoard.Backlight = (ggi.Rows[++row][1].ToString() == "On") ? true : false;
                newBoard.ScrollTimer = double.Parse(ggi.Rows[++row][1].ToString());
                newBoard.firmwareDisplay = (ggi.Rows[++row][1].ToString() == "On") ? true : false;
                newBoard.toolInfoDisplay = (ggi.Rows[++row][1].ToString() == "On") ? true : false;
                newBoard.MBInfoDisplay = (ggi.Rows[++row][1].ToString() == "On") ? true : false;

                if (showAll)
                {
                    newBoard.startImbalanceDisplay = (ggi.Rows[++row][1].ToString() == "On") ? true : false;
                }
                else
                    newBoard.startImbalanceDisplay = io.board.startImbalanceDisplay;


                newBoard.opSet = (ggi.Rows[++row][1].ToString() == "On") ? true : false;
                newBoard.sigLevels = (ggi.Rows[++row][1].ToString() == "On") ? true : false;
                newBoard.LVControl = (ggi.Rows[++row][1].ToString() == "On") ? true : false;
                newBoard.RTControl = (ggi.Rows[++row][1].ToString() == "On") ? true : false;
            }

            // Tool channels are matched in order. row advances only when a channel's name equals
            // that row's description, channels with empty names are skipped, and the loop stops
            // once all rows are used. The grid's filter hides rows only in the view, so hidden
            // rows are still in the DataTable.
            if (io.isTwoWay())
            {
                ggi = (DataTable)gridToolCfg.DataSource;
                row = 0;
                gridViewToolCfg.PostEditor();
                foreach (ESPChannel c in newBoard.espHeader.channels)
                {
                    if (!string.IsNullOrEmpty(c.name) && c.name.Equals(ggi.Rows[row][0].ToString()))
                    {
                        c.name = ggi.Rows[row][0].ToString();
                        c.enabled = (ggi.Rows[row][1].ToString() == "On") ? true : false;
                        c.streamEnabled = (ggi.Rows[row][2].ToString() == "On") ? true : false;
                        c.multiplier = double.Parse(ggi.Rows[row][3].ToString());
                        c.dataLen = int.Parse(ggi.Rows[row][4].ToString());
                        c.streamDataLen = int.Parse(ggi.Rows[row][5].ToString());
                        row++;
                    }
                    if (row >= ggi.Rows.Count)
                        break;
                }
            }
            else
            {
                newBoard.espHeader = io.board.espHeader;
            }

            return newBoard;
        }

        /// <summary>
        /// Builds the ADC readings table for board. When called off the UI thread, it re-invokes
        /// itself on the UI thread, where the table is built again and bound.
        /// </summary>
        private void updateADCConfig(SPSSurface board)
        {
            DataTable dt = new DataTable("ADCConfig");
            int rowsToAdd = 13;
            int row = 0;

            dt.Columns.Add("Description", typeof(String));
            dt.Columns.Add("Data", typeof(String));
            dt.Columns.Add("Units", typeof(String));

            // The table has 6 rows without showAll: line amps now/min/max and line volts
            // now/min/max.
            if (!showAll)
            {
                rowsToAdd = 6;
            }

            for (int i = 0; i < rowsToAdd; i++)
            {
                dt.Rows.Add();
            }

            row = 0;
            dt.Rows[row][0] = "Line Amps Now";
            dt.Rows[row][1] = board.adcLineAmps.ToString("F2");
            dt.Rows[row][2] = "mA";

            dt.Rows[++row][0] = "Line Amps Min";
            dt.Rows[row][1] = board.adcMinLineAmps.ToString("F2");
            dt.Rows[row][2] = "mA";

            dt.Rows[++row][0] = "Line Amps Max";
            dt.Rows[row][1] = board.adcMaxLineAmps.ToString("F2");
            dt.Rows[row][2] = "mA";

            if (showAll)
            {
                dt.Rows[++row][0] = "Reference Voltage";
                dt.Rows[row][1] = board.adcRefVolts.ToString("F2");
                dt.Rows[row][2] = "V";

                dt.Rows[++row][0] = "Reference Voltage Min";
                dt.Rows[row][1] = board.adcMinRefVolts.ToString("F2");
                dt.Rows[row][2] = "V";

                dt.Rows[++row][0] = "Reference Voltage Max";
                dt.Rows[row][1] = board.adcMaxRefVolts.ToString("F2");
                dt.Rows[row][2] = "V";
            }

            dt.Rows[++row][0] = "Line Voltage Now";
            dt.Rows[row][1] = board.adcLineVolts.ToString("F2");
            dt.Rows[row][2] = "V";

            dt.Rows[++row][0] = "Line Voltage Min";
            dt.Rows[row][1] = board.adcMinLineVolts.ToString("F2");
            dt.Rows[row][2] = "V";

            dt.Rows[++row][0] = "Line Voltage Max";
            dt.Rows[row][1] = board.adcMaxLineVolts.ToString("F2");
            dt.Rows[row][2] = "V";

            if (showAll)
            {
                dt.Rows[++row][0] = "DC-DC Voltage Now";
                dt.Rows[row][1] = board.adcDCVolts.ToString("F2");
                dt.Rows[row][2] = "V";

                dt.Rows[++row][0] = "DC-DC Voltage Min";
                dt.Rows[row][1] = board.adcMinDCVolts.ToString("F2");
                dt.Rows[row][2] = "V";

                dt.Rows[++row][0] = "DC-DC Voltage Max";
                dt.Rows[row][1] = board.adcMaxDCVolts.ToString("F2");
                dt.Rows[row][2] = "V";

                if (!io.board.isSPS3000)
                {
                    dt.Rows[++row][0] = "Imbalance Voltage (SPS-1500 only)";
                    dt.Rows[row][1] = board.adcImbalanceVoltage.ToString("F2");
                    dt.Rows[row][2] = "V";
                }
            }

            // The DataTable is built on the calling thread, but binding the grid must happen on
            // the control's thread.
            if (gridADC.InvokeRequired)
            {
                UpdateAdc d = this.updateADCConfig;
                this.BeginInvoke(d, new object[] { board });
            }
            else
            {
                gridADC.DataSource = null;
                gridADC.DataSource = dt;
                gridViewADC.PopulateColumns();
                if (gridViewADC.Columns["Description"] != null)
                    gridViewADC.Columns["Description"].OptionsColumn.ReadOnly = true;
                gridViewADC.BestFitColumns();
                dataWorksGridView.configureGridView(gridViewADC, true, 10);
            }
        }

        /// <summary>
        /// Fills the sensor info grid with serial number, sensor type, and the temperature and
        /// pressure ranges. The ranges are indexed from espHeader fields.
        /// </summary>
        private void updateToolInfo()
        {
            DataTable dt = new DataTable("ToolInfo");
            DataRow dr;
            string text = "Only available if a 'High Speed' channel is enabled.";

            bool stream = false;
            foreach (ESPChannel c in io.board.espHeader.channels)
            {
                if (c.streamEnabled)
                    stream = true;
            }

            dt.Columns.Add("Parameter", typeof(String));
            dt.Columns.Add("Reading", typeof(String));

            dr = dt.NewRow();
            dr[0] = "Sensor Serial";
            dr[1] = io.board.espHeader.binSerial;
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr[0] = "Sensor Type";
            dr[1] = ESPUnits.toolModules[io.board.espHeader.toolModule];
            dt.Rows.Add(dr);


            dr = dt.NewRow();
            dr[0] = "Max Temperature (°C)";
            // The ranges are shown when header streaming is on or any channel has high speed
            // enabled. Otherwise the notice text fills the cell.
            if ((io.board.espHeader.streamingEnabled != 0) | stream)
                dr[1] = ESPUnits.temperatureRanges[io.board.espHeader.temperatureRange];
            else
                dr[1] = text;
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr[0] = "Max Pressure (PSI)";
            if ((io.board.espHeader.streamingEnabled != 0) | stream)
                dr[1] = string.Format("{0:n0}", ESPUnits.pressureRanges[io.board.espHeader.pressureRange]);
            else
                dr[1] = text;
            dt.Rows.Add(dr);

            gcGaugeInfo.DataSource = dt;
            dataWorksGridView.configureGridView(gvGaugeInfo, true, 10);                        
        }

        /// <summary>
        /// Builds the tool configuration grid from the espHeader channels. It renames some
        /// channels, works out each row's estimated update rate, marks read-only rows, hides helper
        /// columns and rows, and adds red highlighting for "Off".
        /// </summary>
        private void updateToolConfig()
        {
            DataTable dt = new DataTable("ToolConfiguration");
            DataRow dr;

            dt.Columns.Add("Description", typeof(String));
            dt.Columns.Add("Channel Enabled", typeof(String));
            dt.Columns.Add("High Speed Enabled", typeof(String));
            dt.Columns.Add("Mulitiplier", typeof(String));
            dt.Columns.Add("Bits", typeof(String));
            dt.Columns.Add("Difference", typeof(String));
            dt.Columns.Add("UpdateRate", typeof(String));
            dt.Columns.Add("ReadOnly", typeof(bool));

            dt.Columns["UpdateRate"].Caption = "Est. Update Rate (Sec.)";

            foreach (ESPChannel c in io.board.espHeader.channels)
            {
                if (c != null && !string.IsNullOrEmpty(c.name))
                {
                    dr = dt.NewRow();
                    // The renames change c.name on io.board itself. readGrids and
                    // recalculateUpdateRate later match grid rows to channels by these new names.
                    if (c.name.Contains("Out")) c.name = c.name.Replace("Outlet", "Discharge");
                    // For tool modules above 6, the discharge temperature channel becomes "Chan 4
                    // TBD". The next line then leaves it alone because it already contains TBD.
                    if ((io.board.espHeader.toolModule > 6) && c.name.Equals("Discharge Temp")) c.name = "Chan 4 TBD";
                    if (c.name.Contains("Chan") && !c.name.Contains("TBD")) c.name = string.Format("{0} TBD", c.name);
                    dr["Description"] = c.name;
                    dr["Channel Enabled"] = c.enabled ? "On" : "Off";
                    dr["High Speed Enabled"] = c.streamEnabled ? "On" : "Off";
                    dr["Mulitiplier"] = c.multiplier;
                    dr["Bits"] = c.dataLen;
                    dr["Difference"] = c.streamDataLen;

                    // Enabled channels show the stream rate when high speed is on and the filler
                    // rate when it is off. Disabled channels show "N/a".
                    if (c.enabled)
                        dr["UpdateRate"] = c.streamEnabled ? io.CalculateStreamRate() : io.CalculateFillerRate();
                    else
                        dr["UpdateRate"] = "N/a";

                    if (c.name.Contains("Chan")) dr["ReadOnly"] = true;
                    // Discharge rows are read-only unless the module name matches one of the two
                    // exceptions tested here. The bounds check keeps the toolModules lookup in
                    // range.
                    if (c.name.Contains("Discharge") && io.board.espHeader.toolModule >= 0 &&
                        io.board.espHeader.toolModule < ESPUnits.toolModules.Length &&
                        !ESPUnits.toolModules[io.board.espHeader.toolModule].ToString().Contains("3500") &&
                        !ESPUnits.toolModules[io.board.espHeader.toolModule].ToString().Equals("Spy Pro 11")) dr["ReadOnly"] = true;
                    dt.Rows.Add(dr);
                }
            }

            gridToolCfg.DataSource = dt;

            gridViewToolCfg.CustomRowCellEdit -= new CustomRowCellEditEventHandler(customRowCellEdit);
            gridViewToolCfg.CustomRowCellEdit += new CustomRowCellEditEventHandler(customRowCellEdit);
            dataWorksGridView.configureGridView(gridViewToolCfg, true, 10);
            gridViewToolCfg.Columns["Mulitiplier"].Visible = false;
            gridViewToolCfg.Columns["Bits"].Visible = false;
            gridViewToolCfg.Columns["Difference"].Visible = false;
            // A fresh table means no unsent tool edits. The filter that follows hides the Xtal,
            // Flow and Spare rows, and every row ending in " TBD", which includes all renamed
            // "Chan" rows.
            boltoolConfigChanged = false;

            // flter out 
            gridViewToolCfg.ActiveFilterString = "[Description]<>'Xtal' AND [Description]<>'Flow' AND [Description]<>'Spare' AND [Description] NOT LIKE '% TBD'";

            #region Format Rule for color change
            // Two value rules colour a cell's text red when it equals "Off", one for Channel
            // Enabled and one for High Speed Enabled.
            DevExpress.XtraGrid.GridFormatRule fr = new GridFormatRule();

            DevExpress.XtraEditors.FormatConditionRuleValue cnd = new DevExpress.XtraEditors.FormatConditionRuleValue();

            // Specify the rule's target column.
            fr.Column = gridViewToolCfg.Columns["Channel Enabled"];
            // Specify appearance settings to be applied if a cell value
            // lies in the specified value range.            
            cnd.Appearance.ForeColor = Color.Red;
            // Use the 'Equal' condition.
            cnd.Condition = DevExpress.XtraEditors.FormatCondition.Equal;
            cnd.Value1 = "Off";

            fr.Rule = cnd;

            // Add the rule as follows:
            gridViewToolCfg.FormatRules.Add(fr);



            // Create a format rule using the code technique (without a Format rule).
            fr = new GridFormatRule();
            cnd = new DevExpress.XtraEditors.FormatConditionRuleValue();

            // Specify the rule's target column.
            fr.Column = gridViewToolCfg.Columns["High Speed Enabled"];
            // Specify appearance settings to be applied if a cell value
            // lies in the specified value range.            
            cnd.Appearance.ForeColor = Color.Red;
            // Use the 'Equal' condition.
            cnd.Condition = DevExpress.XtraEditors.FormatCondition.Equal;
            cnd.Value1 = "Off";

            fr.Rule = cnd;

            // Add the rule as follows:
            gridViewToolCfg.FormatRules.Add(fr);
            #endregion
        }

        /// <summary>
        /// Builds the OEM map grid from channelLouds. It shows the register address, decimals, unit
        /// and length in bits for each loud, and wires the edit handlers.
        /// </summary>
        public void updateOEMMap()
        {
            DataTable dt = new DataTable("OEMMap");
            dt.Columns.Add("Order", typeof(String));
            dt.Columns.Add("OEM Register Parameter", typeof(String));
            dt.Columns.Add("RegMap", typeof(int));
            dt.Columns.Add("DecPts", typeof(int));
            dt.Columns.Add("Unit", typeof(String));
            dt.Columns.Add("Length", typeof(int));
            dt.Columns.Add("Coil#", typeof(int));

            int baseAddress = 0;
            int registerAddress = 0;
            int length = 0;

            if (io.board.channelLouds != null)
            {
                foreach (OEMLoud ggi in io.board.channelLouds)
                {
                    DataRow dr = dt.NewRow();

                    // Addresses advance by half the running byte length. For example, with an OEM
                    // base of 100 and louds of 2, 4 and 2 bytes, the addresses are 40101, 40102
                    // and 40104.
                    baseAddress = 40001 + io.board.oemHoldingRegisterBase;
                    registerAddress = baseAddress + (length / 2);

                    dr[0] = ggi.order;
                    dr[1] = ggi.descr;
                    dr[2] = registerAddress;
                    dr[3] = ggi.dec;
                    // A parameter with no unit list gets an empty unit. Otherwise ggi.units
                    // indexes that list.
                    dr[4] = SpsUnits.getUnits(ggi.descr).Length == 0 ? string.Empty : SpsUnits.getUnits(ggi.descr)[ggi.units];
                    dr[5] = ggi.len * 8;
                    dr[6] = ggi.coilNumber;
                    dt.Rows.Add(dr);
                    length += ggi.len;
                }

                gridOemConfigPart2.DataSource = null;
                gridOemConfigPart2.DataSource = dt;
                gridViewOemConfigPart2.PopulateColumns();
                gridViewOemConfigPart2.BestFitColumns();
                dataWorksGridView.configureGridView(gridViewOemConfigPart2, false, 10);
                // Order, DecPts and Length get spin editors, Coil# is hidden, and change handlers
                // are attached once through remove-then-add.
                gridOemConfigPart2.RepositoryItems.Add(this.oemDisplayOrderSpin);
                gridViewOemConfigPart2.Columns["Order"].ColumnEdit = this.oemDisplayOrderSpin;
                gridViewOemConfigPart2.Columns["DecPts"].ColumnEdit = this.spinControl;
                gridViewOemConfigPart2.Columns["Length"].ColumnEdit = this.spinControl;
                gridViewOemConfigPart2.Columns["Coil#"].Visible = false;
                gridViewOemConfigPart2.CellValueChanged -= new CellValueChangedEventHandler(gridViewOemConfigPart2_CellValueChanged);
                gridViewOemConfigPart2.CellValueChanged += new CellValueChangedEventHandler(gridViewOemConfigPart2_CellValueChanged);
                gridViewOemConfigPart2.CustomRowCellEdit -= new CustomRowCellEditEventHandler(customRowCellEdit);
                gridViewOemConfigPart2.CustomRowCellEdit += new CustomRowCellEditEventHandler(customRowCellEdit);
                tpOEMMap.PageVisible = true;
            }
            else
            {
                tpOEMMap.PageVisible = false;
            }
        }

        /// <summary>
        /// Calculates preceeding addresses in the map.
        /// </summary>
        private void recalculateOEMAddresses()
        {
            // Returns when a recalculation is already running, or when the control grid has no
            // rows yet, such as before the first FillForm.
            if (inRecalcRegMap) return;

            if (gridViewCtrlReg.RowCount < 1) return;

            // Scans every row, so the last row whose description contains "40001+" wins.
            for (int row = 0; row < gridViewCtrlReg.DataRowCount; row++)
            {
                if (gridViewCtrlReg.GetRowCellValue(row, gridViewCtrlReg.Columns[0]).ToString().Contains("40001+"))
                {
                    baseAddressRow = row;
                }
            }

            inRecalcRegMap = true;
            try
            {
                string oemBaseText = gridViewCtrlReg.GetRowCellValue(baseAddressRow, gridViewCtrlReg.Columns[1]) as string;

                int oemMapBaseAddress = 0;
                if (int.TryParse(oemBaseText, out oemMapBaseAddress))
                {
                    List<int[]> orderAryList = new List<int[]>();
                    // Collects [order, bytes, row] for each OEM row and keeps the list sorted by
                    // order. A new entry goes before the first larger order, so equal orders keep
                    // their grid order.
                    for (int x = 0; x < gridViewOemConfigPart2.RowCount; x++)
                    {
                        int[] ary = new int[5];
                        int i = 0;

                        int tmpOrder = 0;
                        int.TryParse(gridViewOemConfigPart2.GetRowCellValue(x, gridViewOemConfigPart2.Columns["Order"]).ToString(), out tmpOrder);

                        ary[i++] = tmpOrder;

                        int tmpLen = 0;
                        int.TryParse(gridViewOemConfigPart2.GetRowCellValue(x, gridViewOemConfigPart2.Columns["Length"]).ToString(), out tmpLen);
                        ary[i++] = tmpLen / 8;

                        ary[i++] = x;

                        bool added = false;
                        for (int y = 0; y < orderAryList.Count; y++)
                        {
                            if (orderAryList[y][0] > ary[0])
                            {
                                orderAryList.Insert(y, ary);
                                added = true;
                                break;
                            }
                        }

                        if (!added)
                        {
                            orderAryList.Add(ary);
                        }
                    }

                    // calculate starting address
                    int oemGaugeRegister = 40001 + oemMapBaseAddress;
                    // Rows with order 0 get RegMap 0 and take no address. The others get
                    // consecutive addresses: 1 register when bytes is 1 or 2, 2 registers when
                    // bytes is 3 or more, and none when bytes is 0.
                    foreach (int[] ary in orderAryList)
                    {
                        if (ary[0] == 0)
                        {
                            gridViewOemConfigPart2.SetRowCellValue(ary[2], gridViewOemConfigPart2.Columns["RegMap"], 0);
                        }
                        else
                        {
                            gridViewOemConfigPart2.SetRowCellValue(ary[2], gridViewOemConfigPart2.Columns["RegMap"], oemGaugeRegister);
                            oemGaugeRegister += (ary[1] < 1) ? 0 : (ary[1] < 3) ? 1 : 2;
                        }
                    }
                    // confirm is conflict in OEM Map
                    int sStart = Convert.ToInt32(gridViewCtrlReg.GetRowCellValue(baseAddressRow - 1, gridViewCtrlReg.Columns[1]) as string) + 40001;
                    // The SPS control map is taken to span 50 registers from its base. For
                    // example, a base of 0 gives 40001 to 40051.
                    int spsEnd = sStart + 50;

                    // The ranges overlap when the SPS start is at or below the next free OEM
                    // address and the OEM start is at or below the SPS end. For example, SPS 40001
                    // to 40051 with an OEM start of 40101 does not overlap.
                    if ((sStart <= oemGaugeRegister) && (oemMapBaseAddress + 40001 <= spsEnd))
                    {
                        MapsOverlap = true;
                        MessageBox.Show("OEM and SPS Control maps are over lapping.");
                    }
                    else
                    {
                        // Writing the range into the description raises CellValueChanged on this
                        // grid. inRecalcRegMap is still true here, so the nested call returns at
                        // once.
                        gridViewCtrlReg.SetRowCellValue(baseAddressRow - 1, gridViewCtrlReg.Columns[0], string.Format("SPS Hold Register Base ({0} - {1})", sStart, spsEnd));
                        MapsOverlap = false;
                    }
                }
            }
            catch(Exception ex)
            {
                ex.ToString();
            }
            inRecalcRegMap = false;
        }

        /// <summary>
        /// Marks the configuration as edited. Only edits in the control-register grid trigger an
        /// address recalculation here, because OEM grid edits recalculate in their own handler.
        /// </summary>
        private void onOEMConfigChanged(object sender, EventArgs e)
        {
            oemChanged = true;
            mapChanged = true;
            if (sender == gridViewCtrlReg)
            {
                recalculateOEMAddresses();
            }
        }

        /// <summary>
        /// Creates a fresh set of editors each time it runs, with default ranges. Spin and combo
        /// changes route to onOEMConfigChanged, and changes to the order spin go to onOrderChanged.
        /// </summary>
        private void InitializeRepositoryItems()
        {
            EventHandler changedEvent = new EventHandler(onOEMConfigChanged);
            // Increment is -1, so the spin's up arrow lowers the order number.
            oemDisplayOrderSpin = new RepositoryItemSpinEdit { MaxValue = 99, MinValue = 0, Increment = -1, IsFloatValue = false };
            oemDisplayOrderSpin.TextEditStyle = TextEditStyles.DisableTextEditor;
            oemDisplayOrderSpin.EditValueChanged += new EventHandler(onOrderChanged);

            spinControl = new RepositoryItemSpinEdit { MaxValue = 255, MinValue = 0, Increment = 1, IsFloatValue = false };
            spinControl.TextEditStyle = TextEditStyles.DisableTextEditor;
            spinControl.EditValueChanged += changedEvent;

            comboBoxControlEnabler = new RepositoryItemComboBox();
            comboBoxControlEnabler.Items.AddRange(new object[] { "On", "Off" });
            comboBoxControlEnabler.DropDownRows = 2;
            comboBoxControlEnabler.AppearanceDropDown.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            comboBoxControlEnabler.TextEditStyle = TextEditStyles.DisableTextEditor;
            comboBoxControlEnabler.AppearanceDropDown.Font = dataWorksGridView._font;
            comboBoxControlEnabler.EditValueChanged += changedEvent;

            combBoxControl = new RepositoryItemComboBox();
            combBoxControl.AppearanceDropDown.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            combBoxControl.TextEditStyle = TextEditStyles.DisableTextEditor;
            combBoxControl.AppearanceDropDown.Font = dataWorksGridView._font;
            combBoxControl.EditValueChanged += changedEvent;

            lookUpEdit = new RepositoryItemLookUpEdit();
            lookUpEdit.AppearanceDropDown.Font = dataWorksGridView._font;
            lookUpEdit.ShowHeader = false;
            lookUpEdit.ShowFooter = false;

            spinControl.EditValueChanged += changedEvent;

            roTextBox = new RepositoryItemTextEdit { ReadOnly = true };
        }

        /// <summary>
        /// Chooses an editor for each cell as it is shown. Because InitializeRepositoryItems runs
        /// first on every call, ranges set for one cell do not carry over to the next.
        /// </summary>
        void customRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            InitializeRepositoryItems();
            e.RepositoryItem = null;

            # region gridViewOemConfigPart2.do it

            if (sender == gridViewOemConfigPart2)
            {
                GridColumn column = e.Column;

                var orderColumn = gridViewOemConfigPart2.Columns["Order"];

                // Length and DecPts reuse the order spin with their own ranges. Length steps 16 to
                // 32 in steps of 16, and DecPts steps 0 to 3 in steps of 1.
                if (e.Column == gridViewOemConfigPart2.Columns["Length"])
                {
                    oemDisplayOrderSpin.MinValue = 16;
                    oemDisplayOrderSpin.MaxValue = 32;
                    oemDisplayOrderSpin.Increment = 16;
                    e.RepositoryItem = this.oemDisplayOrderSpin;
                }
                if (e.Column == gridViewOemConfigPart2.Columns["DecPts"])
                {
                    oemDisplayOrderSpin.MinValue = 0;
                    oemDisplayOrderSpin.MaxValue = 3;
                    oemDisplayOrderSpin.Increment = 1;
                    e.RepositoryItem = this.oemDisplayOrderSpin;
                }
                // The unit list depends on the row's parameter, so a new combo is built from
                // SpsUnits.getUnits for that parameter.
                if (e.Column == gridViewOemConfigPart2.Columns["Unit"])
                {
                    combBoxControl = new RepositoryItemComboBox();
                    combBoxControl.AppearanceDropDown.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
                    combBoxControl.TextEditStyle = TextEditStyles.DisableTextEditor;
                    combBoxControl.AppearanceDropDown.Font = dataWorksGridView._font;

                    var stringArray = SpsUnits.getUnits(((DataRowView)gridViewOemConfigPart2.GetRow(e.RowHandle))[1].ToString());

                    for (int i = 0; i < stringArray.Length; i++)
                    {
                        string item = stringArray[i];
                        combBoxControl.Items.Add(item);
                    }

                    e.RepositoryItem = this.combBoxControl;
                }
            }

            #endregion

            // In the tool grid, every column except Description gets an On/Off combo. The two
            // enable columns get a separate combo whose change recalculates update rates.
            if (sender == gridViewToolCfg)
            {
                if (e.Column == gridViewToolCfg.Columns["Multiplier"])
                {
                    e.RepositoryItem = this.spinControl;
                }
                else if (e.Column != gridViewToolCfg.Columns["Description"])
                {
                    comboBoxControlEnabler.EditValueChanged += new EventHandler(toolConfigChanged);
                    e.RepositoryItem = this.comboBoxControlEnabler;
                }
                if ((e.Column == gridViewToolCfg.Columns["Channel Enabled"]) || (e.Column == gridViewToolCfg.Columns["High Speed Enabled"]))
                {
                    EventHandler changedEvent = new EventHandler(recalculateUpdateRate);

                    comboBoxControlEnabler = new RepositoryItemComboBox();
                    comboBoxControlEnabler.Items.AddRange(new object[] { "On", "Off" });
                    comboBoxControlEnabler.DropDownRows = 2;
                    comboBoxControlEnabler.AppearanceDropDown.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
                    comboBoxControlEnabler.TextEditStyle = TextEditStyles.DisableTextEditor;
                    comboBoxControlEnabler.AppearanceDropDown.Font = dataWorksGridView._font;
                    comboBoxControlEnabler.EditValueChanged += changedEvent;
                    e.RepositoryItem = this.comboBoxControlEnabler;
                }
            }

            // Each control-register value is edited within limits picked by its description. Rows
            // not listed fall through to the On/Off check or to plain text.
            if (sender == gridViewCtrlReg && e.Column == gridViewCtrlReg.Columns["Data"])
            {
                string description = ((DataRowView)gridViewCtrlReg.GetRow(e.RowHandle)).Row.ItemArray[0].ToString();

                switch (description)
                {
                    case "Modbus Slave ID":
                        spinControl.MinValue = 1;
                        spinControl.MaxValue = 254;
                        e.RepositoryItem = this.spinControl;
                        break;
                    case "Modbus Baud":
                        combBoxControl.Items.Clear();
                        string[] stringArray = SpsUnits.modbusBaud;
                        for (int i = 0; i < stringArray.Length; i++)
                        {
                            string item = stringArray[i];
                            combBoxControl.Items.Add(item);
                        }
                        e.RepositoryItem = this.combBoxControl;
                        break;
                    case "Line Voltage Setting":
                        spinControl.IsFloatValue = true;
                        spinControl.Increment = 0.1M;
                        spinControl.MinValue = 40M;
                        spinControl.MaxValue = 80M;
                        e.RepositoryItem = this.spinControl;
                        break;
                    case "Max Baud":
                    case "Min Baud":
                        spinControl.MinValue = 2;
                        spinControl.MaxValue = 10;
                        e.RepositoryItem = this.spinControl;
                        break;
                    case "Line Voltage Tolerance":
                        spinControl.MinValue = 0M;
                        spinControl.MaxValue = 100M;
                        e.RepositoryItem = this.spinControl;
                        break;
                    case "No Tool Amp":
                        spinControl.IsFloatValue = true;
                        spinControl.Increment = 0.1M;
                        spinControl.MinValue = 0M;
                        // 76 is 0x4c, so that slave ID gets a ceiling of 40 and every other ID
                        // gets 50.
                        spinControl.MaxValue = io.board.slaveID == 76 ? 40 : 50;
                        e.RepositoryItem = this.spinControl;
                        break;
                    case "Low Amp":
                    case "High Amp":
                        spinControl.IsFloatValue = true;
                        spinControl.Increment = 0.1M;
                        spinControl.MinValue = 0M;
                        spinControl.MaxValue = io.board.slaveID == 76 ? 40 : 50;
                        e.RepositoryItem = this.spinControl;
                        break;
                }
            }


            #region replace data in grid on off will be readonly

            // Any cell still without an editor whose value is exactly "On" or "Off" gets the
            // On/Off combo.
            if (e.RepositoryItem == null && e.CellValue != null)
            {
                if (e.CellValue.Equals("On") || e.CellValue.Equals("Off"))
                {
                    e.RepositoryItem = this.comboBoxControlEnabler;
                }
            }

            #endregion
        }

        /// <summary>
        /// Points the shared lookup editor at stringArray, sizes its drop-down to the number of
        /// entries, and assigns it to the cell. It returns the same args object.
        /// </summary>
        private CustomRowCellEditEventArgs AddLookUpEdit(CustomRowCellEditEventArgs e, string[] stringArray)
        {
            lookUpEdit.ValueMember = lookUpEdit.DisplayMember = "Column";
            lookUpEdit.DataSource = stringArray;
            lookUpEdit.DropDownRows = stringArray.Count();
            e.RepositoryItem = this.lookUpEdit;
            return e;
        }

        /// <summary>
        /// Reads the focused row's order before posting the edit, so lastOrder holds the old value
        /// when CellValueChanged runs.
        /// </summary>
        private void onOrderChanged(object sender, EventArgs e)
        {
            DataRowView dr = (DataRowView)gridViewOemConfigPart2.GetFocusedRow();
            lastOrder = Convert.ToInt32(dr[0]);
            gridViewOemConfigPart2.PostEditor();
        }

        /// <summary>
        /// Keeps OEM display orders unique after an order spin. It then recomputes addresses for
        /// Order, DecPts and Length edits, and re-sorts the grid by address.
        /// </summary>
        void gridViewOemConfigPart2_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column == gridViewOemConfigPart2.Columns["Order"])
            {

                DataRowView dr = (DataRowView)gridViewOemConfigPart2.GetFocusedRow();
                int newOrder = Convert.ToInt32(dr[0]);

                // Assumes the rows are shown in order sequence. For example, moving from order 3
                // to 4 picks the row one below the focused row as the one to swap with.
                DataRowView replaceDR = (DataRowView)gridViewOemConfigPart2.GetRow(gridViewOemConfigPart2.FocusedRowHandle + (newOrder - lastOrder));// (newOrder - lastOrder) gives us offset

                //Update original row
                if (lastOrder == 0 && newOrder > 0)
                {
                    // A row entering the map from order 0 gets defaults: 1 decimal and 16 bits.
                    // Serial Number and Packet Time get 32 bits.
                    if (!dr[1].ToString().Equals("Serial Number"))
                    {
                        dr[3] = 1;     /// Defualted to 1 decimal place
                        dr[5] = 16;
                    }

                    if (dr[1].ToString().Equals("Serial Number") || dr[1].ToString().Equals("Packet Time"))
                        dr[5] = 32;

                }

                // A plain swap: the displaced row takes the old order.
                if (replaceDR != null && Convert.ToInt32(replaceDR[0]) != 0 && newOrder != 1)
                {
                    replaceDR[0] = lastOrder;
                }
                else
                {
                    // Otherwise every row with a non-zero order is renumbered 1, 2, 3 in grid
                    // order.
                    int count = 1;

                    if (newOrder != 1)
                    {
                        for (int i = 0; i < gridViewOemConfigPart2.DataRowCount; i++)
                        {
                            DataRowView r = (DataRowView)gridViewOemConfigPart2.GetRow(i);

                            if (Convert.ToInt32(r[0]) != 0)
                            {
                                r[0] = count++;
                            }
                        }
                    }
                    else
                    {
                        // When the edited row moves to 1, the other non-zero rows are numbered
                        // from 2. The edited row is recognised by its description.
                        count = 2;

                        for (int i = 0; i < gridViewOemConfigPart2.DataRowCount; i++)
                        {
                            DataRowView r = (DataRowView)gridViewOemConfigPart2.GetRow(i);

                            if (Convert.ToInt32(r[0]) != 0 && !r[1].ToString().Equals(dr[1].ToString()))
                            {
                                r[0] = count++;
                            }
                        }
                    }
                }

                // Sorting by RegMap is turned off while orders change, then turned back on after
                // recalculation, so the grid re-sorts once.
                gridViewOemConfigPart2.Columns["RegMap"].SortOrder = DevExpress.Data.ColumnSortOrder.None;
            }

            if (e.Column == gridViewOemConfigPart2.Columns["Order"] ||
                e.Column == gridViewOemConfigPart2.Columns["DecPts"] ||
                e.Column == gridViewOemConfigPart2.Columns["Length"])
            {
                this.oemChanged = true;
                this.mapChanged = true;

                recalculateOEMAddresses();

                gridViewOemConfigPart2.Columns["RegMap"].SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
            }
        }


        /// <summary>
        /// Asks which parts to send, stops real-time reading, runs programming in a modal
        /// ProgressBox in Stream mode, then refills the form and restarts real-time reading.
        /// </summary>
        private void bbtnSendToUnit_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            this.io.sendGaugeConfig = false;

            // The sensor prompt appears only when the tool grid was edited on a two-way link.
            // Cancel aborts before anything is stopped.
            if (boltoolConfigChanged && io.isTwoWay())
            {
                DialogResult res = MessageBox.Show("Do you wish to send the Sensor Configuration?", "Send Sensor Configuration",
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (res == DialogResult.Yes)
                {
                    this.io.sendGaugeConfig = true;
                }
                else if (res == DialogResult.Cancel)
                {
                    return;
                }
                else
                    this.io.sendGaugeConfig = false;
            }
            // The coil configuration is offered after OEM map edits or spsCoilChanged. Without
            // either, sendCoilConfig is cleared.
            if (this.oemChanged || this.spsCoilChanged)
            {
                DialogResult res = MessageBox.Show("Do you wish to send the SPS Coil Configuration?", "Send  SPS Coil Configuration",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (res == DialogResult.Yes)
                {
                    this.io.sendCoilConfig = true;
                }
                else if (res == DialogResult.Cancel)
                {
                    return;
                }
                else
                    this.io.sendCoilConfig = false;
            }
            else
            {
                this.io.sendCoilConfig = false;
            }


            StopRealTime();
            currentMode = Modes.Stream;
            // Wait calls sit before and after the modal programming dialog, with 20000 as the
            // limit.
            io.waitForDone(20000);
            stopping = false;

            pb = new ProgressBox();
            pb.iProgressMeter = this;
            pb.ShowInTaskbar = false;
            pb.ShowIcon = false;
            pb.StartPosition = FormStartPosition.CenterParent;
            pb.ShowDialog(this);
            io.waitForDone(20000);
           
            // After an overlap the grids keep the user's edits instead of reloading from the
            // board.
            if (!MapsOverlap)
            {
                FillForm();
                SetButtons();
            }

            currentMode = Modes.None;
            startTimer();

            if(io.noGaugeMode)
                Logger.writeItem("SPSConfigForm.bbtnSendToUnit_ItemClick", "In No Gauge mode after programming\r\n");

            if (!io.noGaugeMode)
            {
                Logger.writeItem("SPSConfigForm.bbtnSendToUnit_ItemClick", "Restarting realtime\r\n");
                StartRealTime();
                io.setAuditMode();
            }
        }

        #endregion

        #region Upload / Download

        /// <summary>
        /// Runs the work for the mode set before the ProgressBox was shown. First it subscribes
        /// progressMeterUpdate to io, and to the serial port if there is one, once each through
        /// remove-then-add.
        /// </summary>
        public void progressMeterStart(IProgressMeter pb)
        {
            if (io.port != null)
            {
                io.port.listener -= new EventHandler(progressMeterUpdate);
                io.port.listener += new EventHandler(progressMeterUpdate);
            }
            io.listener -= new EventHandler(progressMeterUpdate);
            io.listener += new EventHandler(progressMeterUpdate);

            // Download starts audit mode to read the unit. Failures close the dialog and report
            // the message.
            if (currentMode == Modes.Download)
            {
                try
                {
                    // change to audit mode
                    io.setAuditMode();

                    loadedFrom = "SPS";
                    SetFormText();
                }
                catch (Exception e)
                {
                    progressMeterUpdate(this, ProgressMeterEvent.close());
                    MessageBox.Show(string.Format("Error retrieving the configuration: {0}", e.Message));
                }
            }

            // Stream reads the grids into a board and programs it. A null board, column errors or
            // overlapping maps close the dialog without programming. Change flags are cleared only
            // after startProgram is called.
            if (currentMode == Modes.Stream)
            {
                try
                {
                    SPSSurface newBoard = this.readGrids();
                    if (newBoard == null)
                    {
                        this.progressMeterUpdate(this, ProgressMeterEvent.close());
                        if (io.port != null)
                            io.port.listener -= new EventHandler(progressMeterUpdate);
                        return;
                    }
                    io.board = newBoard;
                    if (gridViewCtrlReg.HasColumnErrors)
                    {
                        this.progressMeterUpdate(this, ProgressMeterEvent.close());
                        MessageBox.Show("There are errors on the configuration screen please correct them and try sending the configuration to the unit again.");
                    }
                    else if (false == MapsOverlap)
                    {
                        io.startProgram();
                        oemChanged = mapChanged = spsCoilChanged = false;
                    }
                    else
                    {
                        this.progressMeterUpdate(this, ProgressMeterEvent.close());
                        MessageBox.Show("OEM and SPS Control maps are over lapping.");
                        if (io.port != null)
                            io.port.listener -= new EventHandler(progressMeterUpdate);
                    }
                }
                catch (Exception e)
                {
                    if (io.port != null)
                        io.port.listener -= new EventHandler(progressMeterUpdate);
                    this.progressMeterUpdate(this, ProgressMeterEvent.close());
                    MessageBox.Show(string.Format("Error programming stream configuration: {0}", e.Message));
                }
            }
            // Erase asks io to clear the stored configuration. Any exception closes the dialog
            // with a message.
            if (currentMode == Modes.Erase)
            {
                try
                {
                    io.startClearSPSConfig();
                }
                catch (Exception e)
                {
                    this.progressMeterUpdate(this, ProgressMeterEvent.close());
                    MessageBox.Show(string.Format("Error erasing configuration: {0}", e.Message));
                }
            }
        }

        /// <summary>
        /// Responsible for updating the progress bar.
        /// Determines type and number of data types.
        /// </summary>
        public void progressMeterUpdate(object sender, EventArgs e)
        {
            // Gauge events are converted into ProgressMeterEvents and fed back into this method.
            // ProgressMeterEvents go to the ProgressBox, except that Error and Success end the
            // progress phase.
            if (e is GaugeIOEvent)
            {
                GaugeIOEvent t = (GaugeIOEvent)e;
                // A status update with "Complete" closes the dialog. A percent event carries a
                // numeric progress value in its message.
                if ((t.type == GaugeIOEventType.StatusUpdate) && t.message.Contains("Complete"))
                {
                    progressMeterUpdate(this, ProgressMeterEvent.close());
                }
                else if (t.type == GaugeIOEventType.PERCENT)
                {
                    this.progressMeterUpdate(this, ProgressMeterEvent.meterEvent(Convert.ToDouble(t.message)));
                }
                else if (pb.Visible)
                {
                    this.progressMeterUpdate(this, ProgressMeterEvent.meterEvent(t.message));
                }
                else
                {
                    this.progressMeterUpdate(this, ProgressMeterEvent.meterEvent(t.message));
                }

                // FOUND outside programming flags new gauges; OnTick then builds the real-time
                // tab and refills the grids.
                if (t.type == GaugeIOEventType.FOUND && currentMode != Modes.Stream)
                {
                    this.foundNewGauges = true;
                    return;
                }
            }
            else
            {
                ProgressMeterEvent pme = e as ProgressMeterEvent;
                if (pme != null)
                {
                    // A "Downloading Channel" start sets the bar maximum to 3 and goes no further.
                    if ((pme.type == ProgressMeterEventType.ProgressStart) && pme.message.Contains("Downloading Channel"))
                    {
                        pb.progressMeterUpdate(this, ProgressMeterEvent.setBarMax(3));
                        return;
                    }

                    // Error or Success ends the dialog phase. Progress listeners are removed,
                    // portUpdate is attached for real-time events, and an Error also sets closeMe
                    // so the form will close.
                    if (pme.type == ProgressMeterEventType.Error || pme.type == ProgressMeterEventType.Success)
                    {
                        if (io.port != null)
                        {
                            io.port.listener -= new EventHandler(progressMeterUpdate);
                        }
                        io.listener -= new EventHandler(progressMeterUpdate);
                        
                        if (pme.type == ProgressMeterEventType.Error)
                        {
                            pb.progressMeterUpdate(this, pme);
                            closeMe = true;
                        }
                        else
                        {
                            pb.progressMeterUpdate(this, ProgressMeterEvent.close());
                        }

                        io.listener -= new EventHandler(portUpdate);
                        io.listener += new EventHandler(portUpdate);

                        if (io.port != null)
                        {
                            io.port.listener -= new EventHandler(progressMeterUpdate);
                            io.port.listener += new EventHandler(portUpdate);
                        }

                        // Blocks the calling thread for half a second before returning.
                        Thread.Sleep(500);                        
                        return;
                    }

                    pb.progressMeterUpdate(this, e);
                }
            }
        }



        #endregion

        /// <summary>
        /// Stops real-time reading and the timer, closes the loss pop-up, marks io as CLOSING, then
        /// closes the Modbus link and io.
        /// </summary>
        private void SPSConfigForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            StopRealTime();
            CloseSPSError();
            io.readingMode = GaugeReadingMode.CLOSING;
            if (io.modBus != null)
            {
                io.modBus.close();
            }
            io.close();
        }

        /// <summary>
        /// Blocks editing of "Chan 7" and "Chan 4" rows, and of "Out" rows unless the module name
        /// contains 3500.
        /// </summary>
        private void gridViewToolCfg_ShowingEditor(object sender, CancelEventArgs e)
        {
            DataRow dr = gridViewToolCfg.GetFocusedDataRow();
            if (dr[0].ToString().Contains("Chan 7")) e.Cancel = true;
            if (dr[0].ToString().Contains("Chan 4")) e.Cancel = true;
            if (dr[0].ToString().Contains("Out"))
            {
                if (!ESPUnits.toolModules[io.board.espHeader.toolModule].ToString().Contains("3500"))
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Blocks the Unit editor on Spare rows, comparing the focused column's text with "Unit".
        /// </summary>
        private void gridViewOemConfigPart2_ShowingEditor(object sender, CancelEventArgs e)
        {
            DataRow dr = gridViewOemConfigPart2.GetFocusedDataRow();
            if (dr[1].ToString().Contains("Spare"))
            {
                if (gridViewOemConfigPart2.FocusedColumn.ToString().Equals("Unit"))
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// After confirmation, erases the unit in Erase mode, then rebuilds io and downloads again
        /// in Download mode. FillForm runs right after the second dialog instead of waiting for
        /// OnTick.
        /// </summary>
        private void bbtnClear_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (MessageBox.Show("This will erase any saved 'Sensor' configurations in the SPS and perform a SPS restart do you wish to continue?", "Erase Sensor Configuration",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
            {
                return;
            }
            StopRealTime();

            
            currentMode = Modes.Erase;
            pb = new ProgressBox();
            pb.iProgressMeter = this;
            pb.ShowInTaskbar = false;
            pb.ShowIcon = false;
            pb.StartPosition = FormStartPosition.CenterParent;
            pb.ShowDialog(this);

            currentMode = Modes.Download;
            /// re-read configuration 
            if (io.port == null)
            {
                // On a TCP link the old connection is closed before a new one is opened to the
                // same address. On a serial link the same port object is reused.
                if (io.modBus != null)
                {
                    io.modBus.close();
                }
                io.close();
                io = new SPSGaugeIO(GaugeStorageMode.STATISTIC, ipAddress, (UInt16)ipport, slaveId, isTCPASCII);
                io.modBus.maxRegisterReadGroup = maxRegisterReadGroup;
            }
            else
                io = new SPSGaugeIO(GaugeStorageMode.STATISTIC, io.port, false);
            pb = new ProgressBox();
            pb.iProgressMeter = this;
            pb.ShowInTaskbar = false;
            pb.ShowIcon = false;
            pb.StartPosition = FormStartPosition.CenterParent;
            pb.ShowDialog(this);
            FillForm();
            currentMode = Modes.None;
            stopping = false;
            startTimer();

            if (io.noGaugeMode)
                Logger.writeItem("SPSConfigForm.bbtnSendToUnit_ItemClick", "In No Gauge mode after programming\r\n");

            if (!io.noGaugeMode)
            {
                Logger.writeItem("SPSConfigForm.bbtnSendToUnit_ItemClick", "Restarting realtime\r\n");
                StartRealTime();
                io.setAuditMode();
            }
        }

        /// <summary>
        /// Commits pending edits in the three editable grids, then saves them. The sensor info, OEM
        /// map and tool grids are included only when the sensor info grid has data.
        /// </summary>
        private void bbtnSaveToDisk_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            string filename = "";
            gridCtrlReg.FocusedView.PostEditor();
            gridViewCtrlReg.UpdateCurrentRow();

            gridOemConfigPart2.FocusedView.PostEditor();
            gridViewOemConfigPart2.UpdateCurrentRow();

            gridToolCfg.FocusedView.PostEditor();
            gridViewToolCfg.UpdateCurrentRow();

            List<DevExpress.XtraGrid.GridControl> gridControl = new List<DevExpress.XtraGrid.GridControl>();
            gridControl.Add(gridCtrlReg);

            if (gcGaugeInfo.DataSource != null)
            {
                gridControl.Add(gcGaugeInfo);
                gridControl.Add(gridOemConfigPart2);
                gridControl.Add(gridToolCfg);
            }

            dataWorksGridView.SaveConfigurations("SPS", gridControl, ref lastDirectory, ref filename);
            MessageBox.Show(filename);
        }

        /// <summary>
        /// Loads a saved set of tables and replaces the grids with them after checks. Sensor types
        /// must be compatible, and firmware must match unless the user is in admin mode and agrees
        /// to overwrite the version.
        /// </summary>
        private void bbtnLoadFromDisk_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            string filename = "";
            bool changedReg = false;
            DataSet ds = dataWorksGridView.LoadConfigurations("SPS", ref lastDirectory, ref filename);
            DataTable head;
            DataTable ctrl = new DataTable();
            DataTable rtDt = new DataTable();
            DataTable oemDt = new DataTable();
            DataTable statCfgDt = new DataTable();

            if (ds != null)
            {
                // Tables are picked by name. Missing ones stay empty, which skips the sensor check
                // and the OEM and tool replacement.
                foreach (DataTable dt in ds.Tables)
                {
                    switch (dt.TableName)
                    {
                        case "Hash":
                            head = dt.Copy();
                            break;
                        case "CtrlRegs":
                            ctrl = dt.Copy();
                            break;
                        case "ToolInfo":
                            rtDt = dt.Copy();
                            break;
                        case "OEMMap":
                            oemDt = dt.Copy();
                            break;
                        case "ToolConfiguration":
                            statCfgDt = dt.Copy();
                            break;
                    }
                }

                DataTable cur = ((DataTable)gridCtrlReg.DataSource).Copy();

                // check that SPS type is same
                if ((gcGaugeInfo.DataSource != null) && (rtDt.Rows.Count > 0))
                {
                    // Row 1 of sensor info is Sensor Type. Legacy or ESP types match each other,
                    // and other types match only when both contain "Spy".
                    DataRow currentRow = ((DataTable)gcGaugeInfo.DataSource).Rows[1];
                    DataRow fileRow = rtDt.Rows[1];
                    bool equalTool = false;
                    if (fileRow[1].Equals("Legacy") || fileRow[1].ToString().Contains("ESP"))
                    {
                        if (currentRow[1].Equals("Legacy") || currentRow[1].ToString().Contains("ESP"))
                        {
                            equalTool = true;
                        }
                    }
                    else
                    {
                        if (fileRow[1].ToString().Contains("Spy") && currentRow[1].ToString().Contains("Spy"))
                        {
                            equalTool = true;
                        }
                    }

                    if (!equalTool)
                    {
                        MessageBox.Show("File sensor type is not compatible with sensor type connected to SPS");
                        return;
                    }
                }

                // Ensure correct Firmware revision
                StringBuilder sb = new StringBuilder();
                // Row 0 of the control table is the firmware version text, compared as a string
                // with the connected unit's value.
                sb.Append("Configuration file firmware version doesn't match currently connected SPS firmware\n");
                sb.AppendFormat("File Firmware:\t{0}\n", ctrl.Rows[0]["Data"].ToString());
                sb.AppendFormat("Connected SPS Firmware:\t{0}", cur.Rows[0]["Data"].ToString());
                if (!cur.Rows[0]["Data"].ToString().Equals(ctrl.Rows[0]["Data"].ToString()))
                {
                    if (!bolAdmin)
                    {
                        MessageBox.Show(sb.ToString());
                        return;
                    }
                    else
                    {
                        sb.Append("\n Do you wish to update this file to the connected SPS's Firmware revision?");
                        if (MessageBox.Show(sb.ToString(), "Different Firmware's", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            changedReg = true;
                        else
                            return;
                    }
                }

                // Loading always leaves admin mode, even after an admin override.
                this.setAdmin(false);

                gridCtrlReg.DataSource = null;
                gridCtrlReg.DataSource = ctrl;

                if (rtDt.Rows.Count > 0)
                {
                    gridOemConfigPart2.DataSource = null;
                    gridOemConfigPart2.DataSource = oemDt;
                    dataWorksGridView.configureGridView(gridViewOemConfigPart2, false, 10);
                }

                dataWorksGridView.configureGridView(gridViewCtrlReg, true, 10);

                // The tool grid is replaced only when the file's sensor type equals the connected
                // module name.
                if ((statCfgDt.Rows.Count > 0) && (rtDt.Rows[1]["Reading"].ToString().Equals(ESPUnits.toolModules[io.board.espHeader.toolModule])))
                {
                    gridToolCfg.DataSource = null;
                    gridToolCfg.DataSource = statCfgDt;
                    dataWorksGridView.configureGridView(gridViewToolCfg, false, 10);
                }
                // After an admin override, the loaded table takes the connected unit's firmware
                // text so it matches the unit.
                if (changedReg)
                {
                    gridViewCtrlReg.SetRowCellValue(0, "Data", cur.Rows[0]["Data"].ToString());
                }
                    
                this.loadedFrom = filename;
                SetFormText();
                MessageBox.Show(string.Format("File loaded sucessfully: {0}", filename));
            }
            else
            {
                MessageBox.Show(string.Format("Error loading file: {0}", filename));
            }
        }

        /// <summary>
        /// KeyUp detects admin mode by finding "Admin" in this title.
        /// </summary>
        private void SetFormText()
        {
            this.Text = string.Format("SPS Config Form (Image Loaded From:{0}) {1}", loadedFrom, bolAdmin ? "*Admin Mode*" : string.Empty);
        }

        /// <summary>
        /// Ctrl+Shift+G toggles admin mode. Every key release is marked as handled.
        /// </summary>
        private void SPSConfigForm_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Control && e.Shift && e.KeyCode == Keys.G)
            {
                if (this.Text.Contains("Admin"))
                {
                    setAdmin(false);
                }
                else
                {
                    setAdmin(true);
                }
            }

            e.Handled = true;
        }

        private void setAdmin(bool admin)
        {
            this.bolAdmin = admin;

            SetFormText();
        }

        /// <summary>
        /// Posts the edit at once, so CellValueChanged fires while the combo is still open.
        /// </summary>
        private void toolConfigChanged(object sender, EventArgs e)
        {
            gridViewToolCfg.PostEditor();
        }

        /// <summary>
        /// Any tool grid change marks the sensor configuration for the next Send prompt.
        /// </summary>
        private void gridViewToolCfg_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            this.boltoolConfigChanged = true;
        }

        /// <summary>
        /// Blocks editing of the parameter name and register address columns, found by their
        /// designer names.
        /// </summary>
        private void gridViewOemConfigPart2_ShowingEditor_1(object sender, CancelEventArgs e)
        {
            GridView gridView = sender as GridView;

            if(gridView.FocusedColumn.Name.Equals("colOEMRegisterParameter"))
            {
                e.Cancel = true;
                return;
            }
            if (gridView.FocusedColumn.Name.Equals("colRegMap"))
                e.Cancel = true;
        }

        /// <summary>
        /// Wired to ShowingEditor. It stops High Speed from being edited while both Channel Enabled
        /// and High Speed are Off.
        /// </summary>
        private void gridViewToolCfg_ShownEditor(object sender, CancelEventArgs e)
        {
            GridView gridView = (GridView)sender;
            DataRowView dr = (DataRowView)gridView.GetFocusedRow();
            if (dr["Channel Enabled"].ToString().Equals("Off") && gridView.FocusedColumn.Name.Equals("colHighSpeedEnabled") && dr["High Speed Enabled"].ToString().Equals("Off"))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Copies the tool grid back onto the board's channels by name, then recomputes every row's
        /// estimated rate. Two passes are needed because io's rate calculations are made after all
        /// channel flags are updated.
        /// </summary>
        private void recalculateUpdateRate(object sender, EventArgs e)
        {
            // loop over channels, calculate pseudo update value
            gridViewToolCfg.PostEditor();
            DataTable dt = (DataTable)gridToolCfg.DataSource;

            foreach (DataRow dr in dt.Rows)
            {
                foreach (ESPChannel c in io.board.espHeader.channels)
                {
                    if (!String.IsNullOrEmpty(c.name) && c.name.Equals(dr[0].ToString()))
                    {
                        c.name = dr[0].ToString();
                        c.enabled = (dr[1].ToString() == "On") ? true : false;
                        c.streamEnabled = (dr[2].ToString() == "On") ? true : false;
                        c.multiplier = double.Parse(dr[3].ToString());
                        c.dataLen = int.Parse(dr[4].ToString());
                        c.streamDataLen = int.Parse(dr[5].ToString());
                    }
                }
            }

            foreach (DataRow dr in dt.Rows)
            {
                foreach (ESPChannel c in io.board.espHeader.channels)
                {
                    if (!String.IsNullOrEmpty(c.name) && c.name.Equals(dr[0].ToString()))
                    {
                        if (c.enabled)
                        {
                            dr["UpdateRate"] = c.streamEnabled ? io.CalculateStreamRate() : io.CalculateFillerRate();
                        }
                        else
                        {
                            dr["UpdateRate"] = "N/a";
                        }
                    }
                }
            }

            gridViewToolCfg.RefreshData();
        }

        /// <summary>
        /// Replaces any old real-time tabs with a new hidden chart tab for the current tool, adds a
        /// waiting tab if none exists, and routes io events to portUpdate. Nothing happens in
        /// no-gauge mode.
        /// </summary>
        private void StartRealTime()
        {
            DevExpress.XtraTab.XtraTabPage tp;
            List<DevExpress.XtraTab.XtraTabPage> list = new List<DevExpress.XtraTab.XtraTabPage>();
            DevExpress.XtraTab.XtraTabPage waitingForData = null;

            // The waiting tab is kept so its point count carries on, and every other "Real" tab is
            // removed.
            foreach (DevExpress.XtraTab.XtraTabPage xTP in tabControl.TabPages)
            {
                if (xTP.Name.Contains("Real") && !xTP.Name.Contains("Waiting"))
                    list.Add(xTP);
                if (xTP.Name.Contains("Waiting"))
                    waitingForData = xTP;
            }

            foreach (DevExpress.XtraTab.XtraTabPage xTP in list)
            {
                tabControl.TabPages.Remove(xTP);
            }

            if (!io.noGaugeMode)
            {
                tp = new DevExpress.XtraTab.XtraTabPage();
                ucChartForm2TabInfo uc = new ucChartForm2TabInfo();
                tp.Name = tp.Text = string.Format("{0}-Real-Time", io.tool.prevSerialNumber);
                uc.Dock = DockStyle.Fill;
                uc.CurrentMode = ucChartForm2TabInfo.Mode.RealTime;
                uc.clearData = new ucChartForm2TabInfo.ClearData(ClearData);
                uc.sampleRate.Minimum = 1;
                uc.sampleRate.Maximum = 300;
                uc.sampleRate.DecimalPlaces = 0;
                uc.sampleRate.Increment = 1;
                uc.sampleRate.Value = 5;
                uc.sampleRate.Visible = true;
                uc.lblSampleRate.Visible = true;
                uc.gaugeRunManager = io.tool.CurrentRunMgr;
                tp.Controls.Add(uc);
                // The tab stays hidden until portUpdate has more than 2 points to show.
                tp.PageVisible = false;

                if (tabControl.InvokeRequired)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        addTabPage(tp);
                    }));
                }
                else
                {
                    addTabPage(tp);
                }

                if (waitingForData == null)
                {
                    DevExpress.XtraTab.XtraTabPage waitingTP = new DevExpress.XtraTab.XtraTabPage();
                    waitingTP.Name = waitingTP.Text = "Real Time Waiting On Gauge Data";
                    waitingTP.PageEnabled = false;
                    addTabPage(waitingTP);
                }

                io.listener -= new EventHandler(portUpdate);
                io.listener += new EventHandler(portUpdate);
            }
        }

        /// <summary>
        /// Pauses reading unless io is already CLOSED.
        /// </summary>
        private void PauseRealTime()
        {
            if (io.readingMode != GaugeReadingMode.CLOSED)
                io.readingMode = GaugeReadingMode.PAUSED;
        }

        /// <summary>
        /// Stops the timer, sets stopping so OnTick does nothing, ends any saving, detaches
        /// portUpdate, marks io STOPPED, and removes every "Real" tab, including the waiting tab.
        /// </summary>
        private void StopRealTime()
        {
            stopTimer();
            stopping = true;
            if (io.savingToDB)
            {
                this.onStopSaving();
            }
            io.listener -= new EventHandler(portUpdate);
            io.readingMode = GaugeReadingMode.STOPPED;

            List<DevExpress.XtraTab.XtraTabPage> list = new List<DevExpress.XtraTab.XtraTabPage>();
            foreach (DevExpress.XtraTab.XtraTabPage xTP in tabControl.TabPages)
            {
                if (xTP.Name.Contains("Real"))
                    list.Add(xTP);
            }

            foreach (DevExpress.XtraTab.XtraTabPage xTP in list)
            {
                tabControl.TabPages.Remove(xTP);
            }
        }

        /// <summary>
        /// Called by the chart control. After confirmation it stops saving, clears both chart
        /// series and the run data, resets the sequence, and rebinds the raw data grid.
        /// </summary>
        private void ClearData(object sender)
        {
            if (MessageBox.Show("This will stop the saving of data and clear both the graph and data grid do you wish to continue?", "Stop Saving",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                ucChartForm2TabInfo uc = (ucChartForm2TabInfo)sender;
                if (io.tool.CurrentRunMgr.saveToDB)
                {
                    this.bbtnStartSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                    this.bbtnStopSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    onStopSaving();
                }
                if (uc.chart1.Series.Count > 0)
                {
                    uc.chart1.Series[0].Points.Clear();
                    if (uc.chart1.Series.Count > 1)
                        uc.chart1.Series[1].Points.Clear();
                }

                uc.gcRawData.DataSource = null;
                uc.gaugeRunManager.cdata.Clear();

                uc.gaugeRunManager.resetSequence();
                uc.gcRawData.DataSource = uc.gaugeRunManager.cdata;
            }
        }

        private void addTabPage(DevExpress.XtraTab.XtraTabPage tp)
        {
            tabControl.TabPages.Add(tp);
        }

        /// <summary>
        /// Handles real-time events. Type value 15 opens the loss pop-up, FOUND sets the rebuild
        /// flag, and NewData refreshes the matching chart tab and the waiting tab.
        /// </summary>
        private void portUpdate(object sender, EventArgs e)
        {
            if (e is GaugeIOEvent)
            {
                GaugeIOEvent t = (GaugeIOEvent)e;

                if (t.type == 15)
                {
                    // A loss reported while already reconnecting keeps the Reconnecting state.
                    if (currentMode != Modes.Reconnecting)
                    {
                        currentMode = Modes.CommLoss;
                    }
                    SPSLossOfGaugeCom(t.message);
                    return;
                }

                if (t.type == GaugeIOEventType.FOUND)
                {
                    foundNewGauges = true;
                    return;
                }

                // New data closes any loss window and refreshes the real-time page.
                if (t.type == GaugeIOEventType.NewData)
                {
                    this.CloseSPSError();

                    DevExpress.XtraTab.XtraTabPage waitingForData = null;
                    // New data with no tabs means the layout must be rebuilt, which OnTick does
                    // through foundNewGauges.
                    if (tabControl.TabPages.Count == 0)
                    {
                        foundNewGauges = true;
                        return;
                    }
                    foreach (DevExpress.XtraTab.XtraTabPage xTP in tabControl.TabPages)
                    {
                        if (xTP.Text.Contains("Real") && !xTP.Text.Contains("Waiting"))
                        {
                            foreach (Control c in xTP.Controls)
                            {
                                try
                                {
                                    ucChartForm2TabInfo uc = (ucChartForm2TabInfo)c;
                                    if (uc != null)
                                    {
                                        // Only the tab whose text contains the current serial
                                        // number is refreshed, and only once the run has data.
                                        if (xTP.Text.Contains(io.tool.serialNumber) && io.tool.CurrentRunMgr != null && io.tool.CurrentRunMgr.cdata.Count > 0)
                                        {
                                            if (uc.gaugeRunManager == null)
                                            {
                                                uc.gaugeRunManager = io.tool.CurrentRunMgr;
                                            }

                                            // On the first point from a transport-header link,
                                            // channels whose readings are all zero so far are
                                            // disabled, and the enabled-channel list is rebuilt
                                            // from them.
                                            if (io.tool.CurrentRunMgr.cdata.Count == 1 && io.modBus.usesTransportHdr)
                                            {
                                                SetButtons();
                                                if (io.tool.CurrentRunMgr.cdata.Max(x => x.dischCalcPr) == 0)
                                                    io.board.espHeader.channels[3].enabled = false;
                                                if (io.tool.CurrentRunMgr.cdata.Max(x => x.Wye) == 0)
                                                    io.board.espHeader.channels[12].enabled = false;
                                                if (io.tool.CurrentRunMgr.cdata.Max(x => x.Leakage) == 0)
                                                    io.board.espHeader.channels[11].enabled = false;
                                                if (io.tool.CurrentRunMgr.cdata.Max(x => x.spare1) == 0)
                                                    io.board.espHeader.channels[8].enabled = false;

                                                io.tool.FillEnabledChannels();
                                                io.tool.CurrentRunMgr.EnabledFeatures = io.tool.EnabledChannels;

                                                uc = new ucChartForm2TabInfo();
                                                xTP.Name = xTP.Text = string.Format("{0}-Real-Time", io.tool.prevSerialNumber);
                                                uc.Dock = DockStyle.Fill;
                                                uc.CurrentMode = ucChartForm2TabInfo.Mode.RealTime;
                                                uc.clearData = new ucChartForm2TabInfo.ClearData(ClearData);
                                                uc.sampleRate.Minimum = 1;
                                                uc.sampleRate.Maximum = 300;
                                                uc.sampleRate.DecimalPlaces = 0;
                                                uc.sampleRate.Increment = 1;
                                                uc.sampleRate.Value = 5;
                                                uc.sampleRate.Visible = true;
                                                uc.lblSampleRate.Visible = true;
                                                uc.gaugeRunManager = io.tool.CurrentRunMgr;
                                            }

                                            uc.RefreshData();
                                            if (uc.gaugeRunManager.cdata.Count > 2)
                                                xTP.PageVisible = true;
                                        }
                                        // sampleRate is in seconds and the polling rate is in
                                        // milliseconds. For example, 5 becomes 5000.
                                        io.SetPollingRate(Convert.ToInt32(Convert.ToDouble(uc.sampleRate.Value) * 1000));
                                    }
                                }
                                catch (Exception fe)
                                {
                                    string mess = fe.Message;
                                    mess.ToString();
                                }
                            }
                        }
                        // With more than 2 points the waiting tab is removed after the loop. Until
                        // then its title shows the count.
                        if (xTP.Text.Contains("Real") && xTP.Text.Contains("Waiting") && io.tool.CurrentRunMgr.cdata.Count > 2)
                        {
                            waitingForData = xTP;
                        }
                        else if (xTP.Text.Contains("Real") && xTP.Text.Contains("Waiting"))
                        {
                            setTabText(xTP, io.tool.CurrentRunMgr.cdata.Count.ToString());
                        }
                    }
                    if (waitingForData != null)
                        tabControl.TabPages.Remove(waitingForData);
                }
            }
        }

        /// <summary>
        /// Shows or updates the loss pop-up from a message of colon-separated parts. The first part
        /// goes to the top label and the second to the status label, with an optional third for the
        /// error line. At least two parts are expected.
        /// </summary>
        private void SPSLossOfGaugeCom(string msg)
        {
            if (!IsDisposed)
            {
                // The pop-up and its three labels are created once and then found by name on later
                // calls.
                if (SPSError == null)
                {
                    SPSError = new Form();
                    SPSError.AutoSize = true;
                    SPSError.FormBorderStyle = FormBorderStyle.None;
                    SPSError.StartPosition = FormStartPosition.CenterScreen;
                    SPSError.BackColor = Color.Salmon;
                    Label lbl = new Label();
                    lbl.Font = new Font("Arial", 24, FontStyle.Bold);
                    lbl.Name = "Message";
                    lbl.Location = new Point(10, 25);
                    lbl.AutoSize = true;
                    Label connStatus = new Label();
                    connStatus.Font = new Font("Arial", 24, FontStyle.Bold);
                    connStatus.Name = "SPSStatus";
                    connStatus.Location = new Point(10, 75);
                    connStatus.AutoSize = true;
                    Label err = new Label();
                    err.Font = new Font("Arial", 24, FontStyle.Bold);
                    err.Name = "SPSError";
                    err.Location = new Point(10, 125);
                    err.AutoSize = true;
                    SPSError.Controls.Add(lbl);
                    SPSError.Controls.Add(err);
                    SPSError.Controls.Add(connStatus);
                }

                // Creation may run on the caller's thread. Showing and label updates are sent to
                // the UI thread with a blocking Invoke.
                if (InvokeRequired)
                {
                    Invoke(new Action<string>(SPSLossOfGaugeCom), msg);
                }
                else
                {
                    if (!SPSError.IsDisposed)
                    {
                        if (!SPSError.Visible)
                        {
                            SPSError.Show(this);
                        }
                        string[] message = msg.Split(':');
                        (SPSError.Controls.Find("Message", true)[0] as Label).Text = message[0];
                        (SPSError.Controls.Find("SPSStatus", true)[0] as Label).Text = message[1];
                        Label spsError = (SPSError.Controls.Find("SPSError", true)[0] as Label);
                        if (message.Length > 2)
                            spsError.Text = message[2];
                    }
                }
            }
        }

        /// <summary>
        /// Closes the pop-up on the UI thread and nulls it, so the next loss builds a new one.
        /// </summary>
        private void CloseSPSError()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(CloseSPSError));
            }
            else
            {
                if (SPSError != null)
                {
                    SPSError.Close();
                    SPSError = null;
                }
            }
        }

        private void tabControl_SelectedPageChanged(object sender, DevExpress.XtraTab.TabPageChangedEventArgs e)
        {
            SetButtons();
        }

        /// <summary>
        /// Real-time tabs show only Start or Stop Save, whichever matches the saving state.
        /// Configuration tabs show the config buttons, unless the link uses a transport header, in
        /// which case all buttons are hidden.
        /// </summary>
        private void SetButtons()
        {
            if (tabControl.SelectedTabPage.Name.Contains("Real"))
            {
                bbtnSendToUnit.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                bbtnClear.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                bbtnSaveToDisk.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                bbtnLoadFromDisk.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;

                if (io.savingToDB)
                {
                    bbtnStartSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnStopSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                }
                else
                {
                    bbtnStartSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                    bbtnStopSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                }
            }
            else
            {
                if (!io.modBus.usesTransportHdr)
                {
                    bbtnSendToUnit.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                    bbtnClear.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                    bbtnSaveToDisk.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                    bbtnLoadFromDisk.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                    bbtnStartSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnStopSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                }
                else
                {
                    bbtnSendToUnit.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnClear.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnSaveToDisk.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnLoadFromDisk.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnStartSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnStopSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                }
            }
        }

        /// <summary>
        /// Asks for a folder, picks an unused CSV name built from the serial number and the current
        /// time, and switches the tool to saving both gauges and data.
        /// </summary>
        private void onStartSaving()
        {
            GaugeStorageMode m = GaugeStorageMode.GAUGES_AND_DATA;
            StringBuilder sb = new StringBuilder();
            FolderBrowserDialog folderDlg = new FolderBrowserDialog();
            folderDlg.Description = "Select Save Location";
            if (folderDlg.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            try
            {
                int i = 0;
                string fileName = "";
                // The first try has no suffix, and later tries add _1, _2 and so on until the file
                // does not exist. The "hh" format gives the 12-hour clock hour.
                do
                {
                    if (i == 0)
                    {
                        fileName = string.Format("{0}\\{1}_{2}{3}{4}{5}{6}{7}.csv", folderDlg.SelectedPath, io.tool.SerialNumber,
                            System.DateTime.Now.ToString("yyyy"), System.DateTime.Now.ToString("MM"), System.DateTime.Now.ToString("dd"),
                            System.DateTime.Now.ToString("hh"), System.DateTime.Now.ToString("mm"), System.DateTime.Now.ToString("ss"));
                    }
                    else
                    {
                        fileName = string.Format("{0}\\{1}_{2}{3}{4}{5}{6}{7}_{8}.csv", folderDlg.SelectedPath, io.tool.SerialNumber,
                            System.DateTime.Now.ToString("yyyy"), System.DateTime.Now.ToString("MM"), System.DateTime.Now.ToString("dd"),
                            System.DateTime.Now.ToString("hh"), System.DateTime.Now.ToString("mm"), System.DateTime.Now.ToString("ss"), i);
                    }
                    i++;
                }
                while (File.Exists(fileName));

                io.tool.CurrentRunMgr.exportFile = fileName;
                io.tool.gaugeRunMgr.gaugeType = "SPS";
                io.tool.toolIO.setStorageMode(m);
                io.tool.toolIO.setSaveToDB(true);

                io.tool.CurrentRunMgr.setSavingData(true);
                io.tool.gaugeRunMgr.getExportName();

                sb.AppendFormat("Saving Sensor {0} to ", io.tool.serialNumber);
                if (!string.IsNullOrEmpty(io.tool.CurrentRunMgr.dataFile))
                {
                    sb.AppendFormat(" file '{0}'", io.tool.CurrentRunMgr.dataFile);
                }
                else
                {
                    sb.AppendFormat(" folder '{0}'", GaugeRunMgr.exportPath);
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Turns off database saving on io and data saving on the tool.
        /// </summary>
        private void onStopSaving()
        {
            io.setSaveToDB(false);
            io.tool.setSavingData(false);
        }

        private void bbtnStartSave_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            bbtnStartSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            bbtnStopSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
            onStartSaving();
        }

        private void bbtnStopSave_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            bbtnStartSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
            bbtnStopSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            onStopSaving();
        }

        /// <summary>
        /// Sets the waiting tab's title to "&lt;name&gt;-Point n of 2", moving to the UI thread if
        /// needed.
        /// </summary>
        private void setTabText(DevExpress.XtraTab.XtraTabPage tp, string text)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() =>
                {
                    setTabText(tp, text);
                }));
            }
            else
            {
                tp.Text = string.Format("{0}-Point {1} of 2", tp.Name, text);
            }
        }

        /// <summary>
        /// Enforces No Tool Amp &lt; Low Amp &lt; High Amp and Min Baud &lt; Max Baud against the
        /// other rows' current values. Rows whose value is not numeric are not checked.
        /// </summary>
        private void gridViewCtrlReg_ValidateRow(object sender, DevExpress.XtraGrid.Views.Base.ValidateRowEventArgs e)
        {
            GridView gv = sender as GridView;
            GridColumn descCol = gv.Columns[0];
            GridColumn valCol = gv.Columns[1];

            string descText = (string)gv.GetRowCellValue(e.RowHandle, descCol);
            double c;
            if (!double.TryParse(gv.GetRowCellValue(e.RowHandle, valCol).ToString(), out c))
                return;
            switch (descText)
            {
                case "No Tool Amp":
                    if (Convert.ToDouble(dataWorksGridView.GetDataRow(gv, 0, "Low Amp")[1]) <= c)
                    {
                        e.Valid = false;
                        gv.SetColumnError(valCol, "No Tool Amp must be less than Low Amp");
                    }
                    break;
                case "Min Baud":
                    if (Convert.ToDouble(dataWorksGridView.GetDataRow(gv, 0, "Max Baud")[1]) <= c)
                    {
                        e.Valid = false;
                        gv.SetColumnError(valCol, "Min Baud must be less than Max Baud");
                    }
                    break;
                case "Max Baud":
                    if (Convert.ToDouble(dataWorksGridView.GetDataRow(gv, 0, "Min Baud")[1]) >= c)
                    {
                        e.Valid = false;
                        gv.SetColumnError(valCol, "Max Baud must be greater than Min Baud");
                    }
                    break;
                case "Low Amp":
                    if (Convert.ToDouble(dataWorksGridView.GetDataRow(gv, 0, "High Amp")[1]) <= c)
                    {
                        e.Valid = false;
                        gv.SetColumnError(valCol, "Low Amp must be less than High Amp");
                    }
                    if (Convert.ToDouble(dataWorksGridView.GetDataRow(gv, 0, "No Tool Amp")[1]) >= c)
                    {
                        e.Valid = false;
                        gv.SetColumnError(valCol, "Low Amp must be greater than No Tool Amp");
                    }
                    break;
                case "High Amp":
                    if (Convert.ToDouble(dataWorksGridView.GetDataRow(gv, 0, "Low Amp")[1]) >= c)
                    {
                        e.Valid = false;
                        gv.SetColumnError(valCol, "High Amp must be greater than Low Amp");
                    }
                    break;
            }
        }

        /// <summary>
        /// Suppresses the grid's own invalid-row message. The column error set during validation
        /// stays on the cell, and Send checks HasColumnErrors.
        /// </summary>
        private void gridViewCtrlReg_InvalidRowException(object sender, DevExpress.XtraGrid.Views.Base.InvalidRowExceptionEventArgs e)
        {
            e.ExceptionMode = DevExpress.XtraEditors.Controls.ExceptionMode.NoAction;
        }

        #region Monitor Timer

        /// <summary>
        /// Starts the Monitor Timer
        /// </summary>
        public void startTimer()
        {
            // The timer is created and its handler attached only once, so calling this again just
            // restarts it.
            if (monitorTimer == null)
            {
                monitorTimer = new System.Windows.Forms.Timer();
                monitorTimer.Interval = monitorInterval;
                monitorTimer.Tick += new EventHandler(OnTick);
            }
            monitorTimer.Enabled = true;
            monitorTimer.Start();
        }

        /// <summary>
        /// Stops the Monitor Timer
        /// </summary>
        public void stopTimer()
        {
            if (monitorTimer != null)
            {
                monitorTimer.Enabled = false;
                monitorTimer.Stop();
            }
        }

        /// <summary>
        /// Runs each second on the UI thread. It closes the form when asked, does the first fill
        /// after download, rebuilds tabs for new gauges, moves comm-loss state forward, and
        /// restarts reading when data stops.
        /// </summary>
        protected void OnTick(Object s, EventArgs ea)
        {
            // Ticks are skipped while the form is hidden, a tick is in progress, or real-time
            // reading is stopping.
            if (!this.Visible || inTick || stopping) return;
            if (this.closeMe)
            {
                this.Close();
                return;
            }
            lock (tickLock)
            {
                inTick = true;
                try
                {
                    if (currentMode == Modes.Downloaded)
                    {
                        // The first fill happens only if no gauge rebuild is pending, the form is
                        // not closing and firmware data has been read. Either way the Downloaded
                        // state is consumed.
                        if (!foundNewGauges && !closeMe && io.board != null && io.board.firmwareMajor != null)
                        {
                            FillForm();
                            SetButtons();
                        }
                        currentMode = Modes.None;
                    }
                    if (foundNewGauges)
                    {
                        StartRealTime();
                        foundNewGauges = false;
                        FillForm();
                        SetButtons();
                    }
                    // A loss becomes Reconnecting while reading is still in progress, and is
                    // cleared otherwise.
                    if (currentMode == Modes.CommLoss)
                    {
                        if (io.readingMode == GaugeReadingMode.IN_PROGRESS)
                        {
                            currentMode = Modes.Reconnecting;
                        }
                        else
                        {
                            currentMode = Modes.None;
                        }
                    }
                    if (currentMode != Modes.Stream)
                    {
                        // Restart conditions: reading is suspended, closing or idle, the run has
                        // more than 2 points, and the last point is older than 3 polling
                        // intervals.
                        if (io.readingMode == GaugeReadingMode.SUSPENDED ||
                            io.readingMode == GaugeReadingMode.CLOSING ||
                            io.readingMode == GaugeReadingMode.IDLE)
                        {
                            if (io.tool != null && io.tool.CurrentRunMgr != null && io.tool.CurrentRunMgr.cdata.Count > 2)
                            {
                                GaugePoint gp = io.tool.CurrentRunMgr.getLastCombinedPoint();
                                TimeSpan ts = DateTime.Now.Subtract(gp.dt);
                                if (ts.TotalMilliseconds > (io.pollingRate * 3))
                                {
                                    ts = DateTime.Now.Subtract(lastRestart);
                                    if (ts.TotalSeconds > timeToWait)
                                    {
                                        // Backoff example: with timeToWait at 60, a restart at 65
                                        // s raises it to 120. A restart first attempted at 200 s
                                        // leaves it unchanged.
                                        if (ts.TotalSeconds > timeToWait && ts.TotalSeconds < (timeToWait + 10))
                                        {
                                            timeToWait += 60;
                                        }
                                        lastRestart = DateTime.Now;
                                        // A suspended link has its errors cleared and is set to
                                        // IDLE, then the Modbus link is closed before audit mode
                                        // starts again.
                                        if (io.readingMode == GaugeReadingMode.SUSPENDED)
                                        {
                                            io.clearErrors();
                                            io.readingMode = GaugeReadingMode.IDLE;
                                        }
                                        if(io.modBus != null)
                                        {
                                            io.modBus.close();
                                        }
                                        Logger.writeItem("SPSConfigForm.sendCommandBytes", "Restarting SPS\r\n");
                                        io.setAuditMode();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    string message = ex.Message;
                    message.ToString();
                }
                inTick = false;
            }
        }

        #endregion

        /// <summary>
        /// Disposes the designer's component container, then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a top toolbar with six buttons and six grid tabs. Note that the tool
        /// grid's ShowingEditor runs gridViewToolCfg_ShownEditor and the OEM grid's ShowingEditor
        /// runs gridViewOemConfigPart2_ShowingEditor_1.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SPSConfigForm));
            DevExpress.Utils.SuperToolTip superToolTip1 = new DevExpress.Utils.SuperToolTip();
            DevExpress.Utils.ToolTipTitleItem toolTipTitleItem1 = new DevExpress.Utils.ToolTipTitleItem();
            DevExpress.Utils.ToolTipItem toolTipItem1 = new DevExpress.Utils.ToolTipItem();
            DevExpress.Utils.SuperToolTip superToolTip2 = new DevExpress.Utils.SuperToolTip();
            DevExpress.Utils.ToolTipTitleItem toolTipTitleItem2 = new DevExpress.Utils.ToolTipTitleItem();
            DevExpress.Utils.ToolTipItem toolTipItem2 = new DevExpress.Utils.ToolTipItem();
            DevExpress.Utils.SuperToolTip superToolTip3 = new DevExpress.Utils.SuperToolTip();
            DevExpress.Utils.ToolTipTitleItem toolTipTitleItem3 = new DevExpress.Utils.ToolTipTitleItem();
            DevExpress.Utils.ToolTipItem toolTipItem3 = new DevExpress.Utils.ToolTipItem();
            DevExpress.Utils.SuperToolTip superToolTip4 = new DevExpress.Utils.SuperToolTip();
            DevExpress.Utils.ToolTipTitleItem toolTipTitleItem4 = new DevExpress.Utils.ToolTipTitleItem();
            DevExpress.Utils.ToolTipItem toolTipItem4 = new DevExpress.Utils.ToolTipItem();
            DevExpress.Utils.SuperToolTip superToolTip5 = new DevExpress.Utils.SuperToolTip();
            DevExpress.Utils.ToolTipTitleItem toolTipTitleItem5 = new DevExpress.Utils.ToolTipTitleItem();
            DevExpress.Utils.ToolTipItem toolTipItem5 = new DevExpress.Utils.ToolTipItem();
            DevExpress.Utils.SuperToolTip superToolTip6 = new DevExpress.Utils.SuperToolTip();
            DevExpress.Utils.ToolTipTitleItem toolTipTitleItem6 = new DevExpress.Utils.ToolTipTitleItem();
            DevExpress.Utils.ToolTipItem toolTipItem6 = new DevExpress.Utils.ToolTipItem();
            this.barManager1 = new DevExpress.XtraBars.BarManager(this.components);
            this.bar1 = new DevExpress.XtraBars.Bar();
            this.bbtnSendToUnit = new DevExpress.XtraBars.BarLargeButtonItem();
            this.bbtnClear = new DevExpress.XtraBars.BarLargeButtonItem();
            this.bbtnSaveToDisk = new DevExpress.XtraBars.BarLargeButtonItem();
            this.bbtnLoadFromDisk = new DevExpress.XtraBars.BarLargeButtonItem();
            this.bbtnStartSave = new DevExpress.XtraBars.BarLargeButtonItem();
            this.bbtnStopSave = new DevExpress.XtraBars.BarLargeButtonItem();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.bbtnSaveToFile = new DevExpress.XtraBars.BarLargeButtonItem();
            this.barEditItemConfigurations = new DevExpress.XtraBars.BarEditItem();
            this.repositoryItemLookUpEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
            this.tpGaugeInfo = new DevExpress.XtraTab.XtraTabPage();
            this.gcGaugeInfo = new DevExpress.XtraGrid.GridControl();
            this.gvGaugeInfo = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.tpToolConfig = new DevExpress.XtraTab.XtraTabPage();
            this.gridToolCfg = new DevExpress.XtraGrid.GridControl();
            this.gridViewToolCfg = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.tpADCReg = new DevExpress.XtraTab.XtraTabPage();
            this.gridADC = new DevExpress.XtraGrid.GridControl();
            this.gridViewADC = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridView2 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.tpStatusReg = new DevExpress.XtraTab.XtraTabPage();
            this.gridStat = new DevExpress.XtraGrid.GridControl();
            this.gridViewStat = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridView3 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.tpCtrlReg = new DevExpress.XtraTab.XtraTabPage();
            this.gridCtrlReg = new DevExpress.XtraGrid.GridControl();
            this.gridViewCtrlReg = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridView4 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.tabControl = new DevExpress.XtraTab.XtraTabControl();
            this.tpOEMMap = new DevExpress.XtraTab.XtraTabPage();
            this.gridOemConfigPart2 = new DevExpress.XtraGrid.GridControl();
            this.gridViewOemConfigPart2 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridView6 = new DevExpress.XtraGrid.Views.Grid.GridView();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemLookUpEdit1)).BeginInit();
            this.tpGaugeInfo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gcGaugeInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvGaugeInfo)).BeginInit();
            this.tpToolConfig.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridToolCfg)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewToolCfg)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.tpADCReg.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridADC)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewADC)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView2)).BeginInit();
            this.tpStatusReg.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridStat)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewStat)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView3)).BeginInit();
            this.tpCtrlReg.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridCtrlReg)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewCtrlReg)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).BeginInit();
            this.tabControl.SuspendLayout();
            this.tpOEMMap.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridOemConfigPart2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewOemConfigPart2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView6)).BeginInit();
            this.SuspendLayout();
            // 
            // barManager1
            // 
            this.barManager1.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.bar1});
            this.barManager1.DockControls.Add(this.barDockControlTop);
            this.barManager1.DockControls.Add(this.barDockControlBottom);
            this.barManager1.DockControls.Add(this.barDockControlLeft);
            this.barManager1.DockControls.Add(this.barDockControlRight);
            this.barManager1.Form = this;
            this.barManager1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.bbtnSendToUnit,
            this.bbtnSaveToFile,
            this.barEditItemConfigurations,
            this.bbtnClear,
            this.bbtnSaveToDisk,
            this.bbtnLoadFromDisk,
            this.bbtnStartSave,
            this.bbtnStopSave});
            this.barManager1.MaxItemId = 10;
            this.barManager1.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemLookUpEdit1});
            // 
            // bar1
            // 
            this.bar1.BarName = "Tools";
            this.bar1.DockCol = 0;
            this.bar1.DockRow = 0;
            this.bar1.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.bbtnSendToUnit),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbtnClear),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbtnSaveToDisk),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbtnLoadFromDisk),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbtnStartSave),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbtnStopSave)});
            this.bar1.Text = "Tools";
            // 
            // bbtnSendToUnit
            // 
            this.bbtnSendToUnit.Caption = "Send To Unit";
            this.bbtnSendToUnit.Id = 0;
            this.bbtnSendToUnit.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnSendToUnit.LargeGlyph")));
            this.bbtnSendToUnit.Name = "bbtnSendToUnit";
            this.bbtnSendToUnit.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbtnSendToUnit_ItemClick);
            // 
            // bbtnClear
            // 
            this.bbtnClear.Caption = "Clear Unit";
            this.bbtnClear.Glyph = ((System.Drawing.Image)(resources.GetObject("bbtnClear.Glyph")));
            this.bbtnClear.Id = 5;
            this.bbtnClear.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnClear.LargeGlyph")));
            this.bbtnClear.Name = "bbtnClear";
            toolTipTitleItem1.Text = "Clear Unit";
            toolTipItem1.LeftIndent = 6;
            toolTipItem1.Text = "Set sensor configuration to default.";
            superToolTip1.Items.Add(toolTipTitleItem1);
            superToolTip1.Items.Add(toolTipItem1);
            this.bbtnClear.SuperTip = superToolTip1;
            this.bbtnClear.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbtnClear_ItemClick);
            // 
            // bbtnSaveToDisk
            // 
            this.bbtnSaveToDisk.Caption = "Save To Disk";
            this.bbtnSaveToDisk.Id = 6;
            this.bbtnSaveToDisk.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnSaveToDisk.LargeGlyph")));
            this.bbtnSaveToDisk.Name = "bbtnSaveToDisk";
            toolTipTitleItem2.Text = "Save To Disk";
            toolTipItem2.LeftIndent = 6;
            toolTipItem2.Text = "Save this configuration to the hard drive.";
            superToolTip2.Items.Add(toolTipTitleItem2);
            superToolTip2.Items.Add(toolTipItem2);
            this.bbtnSaveToDisk.SuperTip = superToolTip2;
            this.bbtnSaveToDisk.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbtnSaveToDisk_ItemClick);
            // 
            // bbtnLoadFromDisk
            // 
            this.bbtnLoadFromDisk.Caption = "Load From Disk";
            this.bbtnLoadFromDisk.Id = 7;
            this.bbtnLoadFromDisk.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnLoadFromDisk.LargeGlyph")));
            this.bbtnLoadFromDisk.Name = "bbtnLoadFromDisk";
            toolTipTitleItem3.Text = "Load From Disk";
            toolTipItem3.LeftIndent = 6;
            toolTipItem3.Text = "Loads a saved configuration from the disk that then can be \"Sent To Unit\".";
            superToolTip3.Items.Add(toolTipTitleItem3);
            superToolTip3.Items.Add(toolTipItem3);
            this.bbtnLoadFromDisk.SuperTip = superToolTip3;
            this.bbtnLoadFromDisk.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbtnLoadFromDisk_ItemClick);
            // 
            // bbtnStartSave
            // 
            this.bbtnStartSave.Caption = "Start Save";
            this.bbtnStartSave.Id = 8;
            this.bbtnStartSave.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnStartSave.LargeGlyph")));
            this.bbtnStartSave.Name = "bbtnStartSave";
            toolTipTitleItem4.Text = "Start Save";
            toolTipItem4.LeftIndent = 6;
            toolTipItem4.Text = "This will save all current Real-Time data and any new data recieved.";
            superToolTip4.Items.Add(toolTipTitleItem4);
            superToolTip4.Items.Add(toolTipItem4);
            this.bbtnStartSave.SuperTip = superToolTip4;
            this.bbtnStartSave.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbtnStartSave_ItemClick);
            // 
            // bbtnStopSave
            // 
            this.bbtnStopSave.Caption = "Stop Save";
            this.bbtnStopSave.Id = 9;
            this.bbtnStopSave.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnStopSave.LargeGlyph")));
            this.bbtnStopSave.Name = "bbtnStopSave";
            toolTipTitleItem5.Text = "Stop Save";
            toolTipItem5.LeftIndent = 6;
            toolTipItem5.Text = "Stop saving of Real-Time data.";
            superToolTip5.Items.Add(toolTipTitleItem5);
            superToolTip5.Items.Add(toolTipItem5);
            this.bbtnStopSave.SuperTip = superToolTip5;
            this.bbtnStopSave.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbtnStopSave_ItemClick);
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Size = new System.Drawing.Size(1025, 49);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 680);
            this.barDockControlBottom.Size = new System.Drawing.Size(1025, 0);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 49);
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 631);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(1025, 49);
            this.barDockControlRight.Size = new System.Drawing.Size(0, 631);
            // 
            // bbtnSaveToFile
            // 
            this.bbtnSaveToFile.Id = 4;
            this.bbtnSaveToFile.Name = "bbtnSaveToFile";
            // 
            // barEditItemConfigurations
            // 
            this.barEditItemConfigurations.Caption = "Choose Configuration";
            this.barEditItemConfigurations.Edit = this.repositoryItemLookUpEdit1;
            this.barEditItemConfigurations.EditWidth = 250;
            this.barEditItemConfigurations.Hint = "Choose Configuration";
            this.barEditItemConfigurations.Id = 3;
            this.barEditItemConfigurations.Name = "barEditItemConfigurations";
            toolTipTitleItem6.Text = "Choose Configuration";
            toolTipItem6.LeftIndent = 6;
            toolTipItem6.Text = "Choose Configuration";
            superToolTip6.Items.Add(toolTipTitleItem6);
            superToolTip6.Items.Add(toolTipItem6);
            this.barEditItemConfigurations.SuperTip = superToolTip6;
            // 
            // repositoryItemLookUpEdit1
            // 
            this.repositoryItemLookUpEdit1.AutoHeight = false;
            this.repositoryItemLookUpEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemLookUpEdit1.Name = "repositoryItemLookUpEdit1";
            this.repositoryItemLookUpEdit1.NullText = "";
            // 
            // tpGaugeInfo
            // 
            this.tpGaugeInfo.Controls.Add(this.gcGaugeInfo);
            this.tpGaugeInfo.Name = "tpGaugeInfo";
            this.tpGaugeInfo.Size = new System.Drawing.Size(1019, 602);
            this.tpGaugeInfo.Text = "Sensor Info";
            // 
            // gcGaugeInfo
            // 
            this.gcGaugeInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gcGaugeInfo.Location = new System.Drawing.Point(0, 0);
            this.gcGaugeInfo.MainView = this.gvGaugeInfo;
            this.gcGaugeInfo.MenuManager = this.barManager1;
            this.gcGaugeInfo.Name = "gcGaugeInfo";
            this.gcGaugeInfo.Size = new System.Drawing.Size(1019, 602);
            this.gcGaugeInfo.TabIndex = 0;
            this.gcGaugeInfo.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvGaugeInfo});
            // 
            // gvGaugeInfo
            // 
            this.gvGaugeInfo.GridControl = this.gcGaugeInfo;
            this.gvGaugeInfo.Name = "gvGaugeInfo";
            this.gvGaugeInfo.OptionsView.ShowGroupPanel = false;
            // 
            // tpToolConfig
            // 
            this.tpToolConfig.Controls.Add(this.gridToolCfg);
            this.tpToolConfig.Name = "tpToolConfig";
            this.tpToolConfig.Size = new System.Drawing.Size(1019, 602);
            this.tpToolConfig.Text = "Sensor Config";
            // 
            // gridToolCfg
            // 
            this.gridToolCfg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridToolCfg.Location = new System.Drawing.Point(0, 0);
            this.gridToolCfg.MainView = this.gridViewToolCfg;
            this.gridToolCfg.Name = "gridToolCfg";
            this.gridToolCfg.Size = new System.Drawing.Size(1019, 602);
            this.gridToolCfg.TabIndex = 24;
            this.gridToolCfg.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewToolCfg});
            // 
            // gridViewToolCfg
            // 
            this.gridViewToolCfg.GridControl = this.gridToolCfg;
            this.gridViewToolCfg.Name = "gridViewToolCfg";
            this.gridViewToolCfg.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.gridViewToolCfg_ShownEditor);
            this.gridViewToolCfg.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewToolCfg_CellValueChanged);
            // 
            // gridView1
            // 
            this.gridView1.Name = "gridView1";
            // 
            // tpADCReg
            // 
            this.tpADCReg.Controls.Add(this.gridADC);
            this.tpADCReg.Name = "tpADCReg";
            this.tpADCReg.Size = new System.Drawing.Size(1019, 602);
            this.tpADCReg.Text = "ADC Reg";
            // 
            // gridADC
            // 
            this.gridADC.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridADC.Location = new System.Drawing.Point(0, 0);
            this.gridADC.MainView = this.gridViewADC;
            this.gridADC.Name = "gridADC";
            this.gridADC.Size = new System.Drawing.Size(1019, 602);
            this.gridADC.TabIndex = 24;
            this.gridADC.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewADC});
            // 
            // gridViewADC
            // 
            this.gridViewADC.GridControl = this.gridADC;
            this.gridViewADC.Name = "gridViewADC";
            // 
            // gridView2
            // 
            this.gridView2.Name = "gridView2";
            // 
            // tpStatusReg
            // 
            this.tpStatusReg.Controls.Add(this.gridStat);
            this.tpStatusReg.Name = "tpStatusReg";
            this.tpStatusReg.Size = new System.Drawing.Size(1019, 602);
            this.tpStatusReg.Text = "Status Reg";
            // 
            // gridStat
            // 
            this.gridStat.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridStat.Location = new System.Drawing.Point(0, 0);
            this.gridStat.MainView = this.gridViewStat;
            this.gridStat.Name = "gridStat";
            this.gridStat.Size = new System.Drawing.Size(1019, 602);
            this.gridStat.TabIndex = 24;
            this.gridStat.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewStat});
            // 
            // gridViewStat
            // 
            this.gridViewStat.GridControl = this.gridStat;
            this.gridViewStat.Name = "gridViewStat";
            // 
            // gridView3
            // 
            this.gridView3.Name = "gridView3";
            // 
            // tpCtrlReg
            // 
            this.tpCtrlReg.Controls.Add(this.gridCtrlReg);
            this.tpCtrlReg.Name = "tpCtrlReg";
            this.tpCtrlReg.Size = new System.Drawing.Size(1019, 603);
            this.tpCtrlReg.Text = "Ctrl Reg";
            // 
            // gridCtrlReg
            // 
            this.gridCtrlReg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridCtrlReg.Location = new System.Drawing.Point(0, 0);
            this.gridCtrlReg.MainView = this.gridViewCtrlReg;
            this.gridCtrlReg.Name = "gridCtrlReg";
            this.gridCtrlReg.Size = new System.Drawing.Size(1019, 603);
            this.gridCtrlReg.TabIndex = 23;
            this.gridCtrlReg.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewCtrlReg});
            // 
            // gridViewCtrlReg
            // 
            this.gridViewCtrlReg.GridControl = this.gridCtrlReg;
            this.gridViewCtrlReg.Name = "gridViewCtrlReg";
            this.gridViewCtrlReg.InvalidRowException += new DevExpress.XtraGrid.Views.Base.InvalidRowExceptionEventHandler(this.gridViewCtrlReg_InvalidRowException);
            this.gridViewCtrlReg.ValidateRow += new DevExpress.XtraGrid.Views.Base.ValidateRowEventHandler(this.gridViewCtrlReg_ValidateRow);
            // 
            // gridView4
            // 
            this.gridView4.Name = "gridView4";
            // 
            // tabControl
            // 
            this.tabControl.AppearancePage.HeaderDisabled.BackColor = System.Drawing.Color.Lime;
            this.tabControl.AppearancePage.HeaderDisabled.ForeColor = System.Drawing.Color.Black;
            this.tabControl.AppearancePage.HeaderDisabled.Options.UseBackColor = true;
            this.tabControl.AppearancePage.HeaderDisabled.Options.UseForeColor = true;
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 49);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedTabPage = this.tpCtrlReg;
            this.tabControl.Size = new System.Drawing.Size(1025, 631);
            this.tabControl.TabIndex = 5;
            this.tabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tpCtrlReg,
            this.tpStatusReg,
            this.tpADCReg,
            this.tpToolConfig,
            this.tpGaugeInfo,
            this.tpOEMMap});
            this.tabControl.SelectedPageChanged += new DevExpress.XtraTab.TabPageChangedEventHandler(this.tabControl_SelectedPageChanged);
            // 
            // tpOEMMap
            // 
            this.tpOEMMap.Controls.Add(this.gridOemConfigPart2);
            this.tpOEMMap.Name = "tpOEMMap";
            this.tpOEMMap.Size = new System.Drawing.Size(1019, 603);
            this.tpOEMMap.Text = "OEM Map";
            // 
            // gridOemConfigPart2
            // 
            this.gridOemConfigPart2.Cursor = System.Windows.Forms.Cursors.Default;
            this.gridOemConfigPart2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridOemConfigPart2.Location = new System.Drawing.Point(0, 0);
            this.gridOemConfigPart2.MainView = this.gridViewOemConfigPart2;
            this.gridOemConfigPart2.Name = "gridOemConfigPart2";
            this.gridOemConfigPart2.Size = new System.Drawing.Size(1019, 603);
            this.gridOemConfigPart2.TabIndex = 23;
            this.gridOemConfigPart2.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewOemConfigPart2,
            this.gridView6});
            // 
            // gridViewOemConfigPart2
            // 
            this.gridViewOemConfigPart2.GridControl = this.gridOemConfigPart2;
            this.gridViewOemConfigPart2.Name = "gridViewOemConfigPart2";
            this.gridViewOemConfigPart2.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.gridViewOemConfigPart2_ShowingEditor_1);
            // 
            // gridView6
            // 
            this.gridView6.GridControl = this.gridOemConfigPart2;
            this.gridView6.Name = "gridView6";
            // 
            // SPSConfigForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1025, 680);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SPSConfigForm";
            this.Text = "SPS Configuration";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SPSConfigForm_FormClosing);
            this.Load += new System.EventHandler(this.SPSConfigForm_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.SPSConfigForm_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemLookUpEdit1)).EndInit();
            this.tpGaugeInfo.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gcGaugeInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvGaugeInfo)).EndInit();
            this.tpToolConfig.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridToolCfg)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewToolCfg)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.tpADCReg.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridADC)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewADC)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView2)).EndInit();
            this.tpStatusReg.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridStat)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewStat)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView3)).EndInit();
            this.tpCtrlReg.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridCtrlReg)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewCtrlReg)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.tpOEMMap.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridOemConfigPart2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewOemConfigPart2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView6)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
