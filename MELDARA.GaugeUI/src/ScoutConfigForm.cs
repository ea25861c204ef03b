/*
 * Lets a user view and edit a Scout unit's configuration over Modbus and watch its live readings.
 * On load the form replaces the caller-supplied io with a new ScoutGaugeIO on the same port. It
 * then pauses any reading thread and runs a modal ProgressBox that is given this form as its
 * progress meter. After that it fills the RCM grid from io.board and restarts readings. Send To
 * Unit copies the grid back into io.board and repeats the pause, modal box and restart in Upload
 * mode. progressMeterStart and progressMeterUpdate carry gauge I/O events to the box, and the
 * readings grid is refreshed through a callback that may arrive on a worker thread.
 */
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using MELDARA.Gauge;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace MELDARA.GaugeUI
{
    public class ScoutConfigForm : Form, Common.IProgressMeter
    {
        /// <summary>
        /// Selects which operation progressMeterStart begins; None begins neither.
        /// </summary>
        enum Modes { Download, Upload, None }
        CommonUI.GridViewHelper dwGrid = new CommonUI.GridViewHelper();
        /// <summary>
        /// Must already hold a port when the form loads, because the Load handler reads io.port to
        /// build its replacement.
        /// </summary>
        public ScoutGaugeIO io;
        private CommonUI.ProgressBox pb;
        /// <summary>
        /// Not initialized, so it holds Download, the enum's zero value, until assigned; the dialog
        /// shown on load therefore sees Download mode.
        /// </summary>
        private Modes currentMode;
        /// <summary>
        /// Reading mode saved by setReadingPaused and put back by resetRedingMode.
        /// </summary>
        private GaugeReadingMode oldReadingMode;
        /// <summary>
        /// Signature used to re-post updateReadings onto the UI thread.
        /// </summary>
        private delegate void UpdateReading(ScoutSurface board);
        ScoutSurface scoutSurface = new ScoutSurface();
        ScoutUnits _units = new ScoutUnits();

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraBars.Bar bar1;
        private DevExpress.XtraBars.Bar bar2;
        private DevExpress.XtraBars.Bar bar6;
        private DevExpress.XtraBars.BarManager barManager2;
        private DevExpress.XtraBars.Bar bar7;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnSendToUnit;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnSaveToFile;
        private DevExpress.XtraBars.BarEditItem barEditItemConfigurations;
        private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit repositoryItemLookUpEdit1;
        private DevExpress.XtraBars.BarDockControl barDockControl1;
        private DevExpress.XtraBars.BarDockControl barDockControl2;
        private DevExpress.XtraBars.BarDockControl barDockControl3;
        private DevExpress.XtraBars.BarDockControl barDockControl4;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tpRCM;
        private DevExpress.XtraGrid.GridControl gcRCM;
        private DevExpress.XtraGrid.Views.Grid.GridView gvRCM;
        private System.Windows.Forms.TabPage tpReadings;
        private DevExpress.XtraGrid.GridControl gcReading;
        private DevExpress.XtraGrid.Views.Grid.GridView gvReading;

        public ScoutConfigForm()
        {
            InitializeComponent();
        }

        private void ScoutConfigForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes the gauge connection on every close, including the one progressMeterUpdate
            // triggers after a completed transfer.
            io.close();
        }

        private void ScoutConfigForm_Load(object sender, EventArgs e)
        {
            // Only the port is carried over from the io set by the caller; the board state is read
            // afresh through the new instance.
            io = new ScoutGaugeIO(GaugeStorageMode.v3dot00, io.port);
            // Readings must stop before the dialog talks to the unit; this blocks until the
            // reading thread has exited.
            setReadingPaused();

            pb = new CommonUI.ProgressBox();
            pb.iProgressMeter = this;
            pb.ShowInTaskbar = false;
            pb.ShowIcon = false;
            pb.StartPosition = FormStartPosition.CenterParent;
            // Modal: returns only when the box closes, so the grid below is filled from io.board
            // after the transfer.
            pb.ShowDialog(this);

            currentMode = Modes.None;
            FillRCM();
            StartGettingGaugeReading();
        }

        private void FillRCM()
        {
            // Row order here is what ReadRCM depends on: Revision, Map Type, Modbus Slave ID,
            // Modbus Baud.
            DataTable dt = new DataTable("RCM");
            dt.Columns.Add("Description", typeof(string));
            dt.Columns.Add("Settings", typeof(string));
            dt.Columns.Add("ReadOnly", typeof(bool));

            DataRow drRevision = dt.NewRow();
            drRevision["Description"] = "Revision";
            drRevision["Settings"] = io.board.Revision;
            drRevision["ReadOnly"] = true;
            dt.Rows.Add(drRevision);

            // ReadOnly is left unset (DBNull) on this row; it is the one cell customRowCellEdit
            // gives a drop-down.
            DataRow drMapType = dt.NewRow();
            drMapType["Description"] = "Map Type";
            // A map type N past the end of ScoutUnits.mapType is shown as the text "MapType=N"
            // instead of indexing out of range.
            if (io.board.MapType < ScoutUnits.mapType.Length)
            {
                drMapType["Settings"] = ScoutUnits.mapType[io.board.MapType];
            }
            else
            {
                drMapType["Settings"] = string.Format("MapType={0}", io.board.MapType);
            }
            dt.Rows.Add(drMapType);

            DataRow drModbusaddress = dt.NewRow();
            drModbusaddress["Description"] = "Modbus Slave ID";
            drModbusaddress["Settings"] = io.board.ModbusAddress;
            drModbusaddress["ReadOnly"] = true;
            dt.Rows.Add(drModbusaddress);

            DataRow drModbusbaud = dt.NewRow();
            drModbusbaud["Description"] = "Modbus Baud";
            drModbusbaud["Settings"] = ScoutUnits.modbusBaud[io.board.BaudRate];
            drModbusbaud["Readonly"] = true;
            dt.Rows.Add(drModbusbaud);

            gcRCM.DataSource = null;
            gcRCM.DataSource = dt;
            gvRCM.PopulateColumns();
            dwGrid.configureGridView(gvRCM, true, 10);

            // Removing before adding keeps a single subscription however many times FillRCM runs.
            gvRCM.CustomRowCellEdit -= customRowCellEdit;
            gvRCM.CustomRowCellEdit += customRowCellEdit;
        }

        private void ReadRCM()
        {
            // Commits a cell still being edited so its value is in the DataTable before it is
            // read.
            gvRCM.PostEditor();
            DataTable dt = (DataTable)gcRCM.DataSource;

            // Rows are read by position, so they must stay in FillRCM's order; byte.Parse throws
            // on non-numeric text or values over 255 in the Revision and Slave ID rows.
            int i = 0;
            io.board.Revision = byte.Parse(dt.Rows[i++]["Settings"].ToString());
            // Map type and baud go back through ScoutUnits.GetByteIndex against the same arrays
            // FillRCM indexed for display.
            io.board.MapType = ScoutUnits.GetByteIndex(ScoutUnits.mapType, dt.Rows[i++]["Settings"].ToString());
            io.board.ModbusAddress = byte.Parse(dt.Rows[i++]["Settings"].ToString());
            io.board.BaudRate = ScoutUnits.GetByteIndex(ScoutUnits.modbusBaud, dt.Rows[i++]["Settings"].ToString());
        }

        private RepositoryItemComboBox combBoxControl;

        private void InitializeRepositoryItems()
        {
            combBoxControl = new RepositoryItemComboBox();
            combBoxControl.AppearanceDropDown.TextOptions.HAlignment = HorzAlignment.Center;
            // Hiding the text editor means a value can only be picked from the list, not typed.
            combBoxControl.TextEditStyle = TextEditStyles.HideTextEditor;
            combBoxControl.AppearanceDropDown.Font = dwGrid._font;
        }

        #region ProgressMeter
        public void progressMeterStart(Common.IProgressMeter pb)
        {
            // Each unsubscribe-then-subscribe pair leaves one handler on the port and one on io,
            // even across repeated dialogs.
            io.port.listener -= progressMeterUpdate;
            io.port.listener += progressMeterUpdate;

            io.listener -= progressMeterUpdate;
            io.listener += progressMeterUpdate;

            // None matches no case, so nothing is started.
            switch (currentMode)
            {
                case Modes.Download:
                    {
                        io.StartModbusConfig();
                        break;
                    }
                case Modes.Upload:
                    {
                        io.StartUploadModbusConfig();
                        break;
                    }
            }

        }

        public void progressMeterUpdate(object sender, EventArgs e)
        {
            // Gauge I/O events are translated into progress-meter events and fed back through this
            // same method, so they end in the second branch.
            if (e is GaugeIOEvent)
            {
                GaugeIOEvent ioe = (GaugeIOEvent)e;
                // A completed reading request sends a close event, then still falls through and
                // forwards its message below.
                if (ioe.type == GaugeIOEventType.GET_READING && ioe.message == "Complete")
                {
                    progressMeterUpdate(this, Common.ProgressMeterEvent.close());
                }

                if (ioe.type == GaugeIOEventType.READING_RECEVIED)
                {
                    progressMeterUpdate(this, Common.ProgressMeterEvent.meterEvent(Convert.ToDouble(ioe.message)));
                    return;
                }
                progressMeterUpdate(this, Common.ProgressMeterEvent.meterEvent(ioe.message));
            }
            else if (e is Common.ProgressMeterEvent)
            {
                Common.ProgressMeterEvent pme = (Common.ProgressMeterEvent)e;
                if (pme.type == Common.ProgressMeterEventType.Message && pme.message.Contains("Downloading Channel"))
                {
                    // A "Downloading Channel" message sets the bar maximum to 3 and is still
                    // forwarded to the box at the end.
                    pb.progressMeterUpdate(this, Common.ProgressMeterEvent.setBarMax(3));
                }

                if (pme.type == Common.ProgressMeterEventType.Complete || pme.type == Common.ProgressMeterEventType.Error)
                {
                    // Complete passes the event to the box and closes this form; Error closes only
                    // the box and leaves the form open.
                    if (pme.type == Common.ProgressMeterEventType.Complete)
                    {
                        pb.progressMeterUpdate(this, e);
                        this.Close();
                    }
                    else pb.progressMeterUpdate(this, Common.ProgressMeterEvent.close());
                    System.Threading.Thread.Sleep(500);
                    return;
                }
                pb.progressMeterUpdate(this, e);
            }
        }

        #endregion

        private void customRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            // A fresh combo is built on each call, so the items added below never pile up across
            // cells or repaints.
            InitializeRepositoryItems();
            // Null keeps the default editor for every cell except the Map Type setting.
            e.RepositoryItem = null;
            // Item 0 is the Description column, so the row is picked by its label.
            if (sender == gvRCM && e.Column == gvRCM.Columns["Settings"] && ((DataRowView)gvRCM.GetRow(e.RowHandle)).Row.ItemArray[0].ToString() == "Map Type")
            {
                foreach (string value in ScoutUnits.mapType)
                {
                    combBoxControl.Items.Add(value);
                }
                e.RepositoryItem = combBoxControl;
            }
        }

        #region New Readings
        /// <summary>
        /// Passed to io.StartGetReading as the callback for each new board state. Each value is
        /// rounded to two decimals and stored in a string column, e.g. 12.3456 shows as 12.35.
        /// </summary>
        private void updateReadings(ScoutSurface board)
        {
			DataTable dt = new DataTable();
            dt.Columns.Add("Description", typeof(string));
			dt.Columns.Add("Reading", typeof(string));

            DataRow dr = dt.NewRow();
            dr["Description"] = "Inlet Pressure";
            dr["Reading"] = System.Math.Round(board.lastReading.CalculatedPressure, 2);
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr["Description"] = "Inlet Temperature";
            dr["Reading"] = System.Math.Round(board.lastReading.CalculatedTemperature, 2);
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr["Description"] = "Motor Temperature";
            dr["Reading"] = System.Math.Round(board.lastReading.MotorRTDOhms, 2);
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr["Description"] = "Discharge Pressure";
            dr["Reading"] = System.Math.Round(board.lastReading.DischargeCalculatedPressure, 2);
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr["Description"] = "Vibration X";
            dr["Reading"] = System.Math.Round(board.lastReading.VibrationX, 2);
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr["Description"] = "Leakage Current";
            dr["Reading"] = System.Math.Round(board.lastReading.Leakage, 2);
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr["Description"] = "SPS Voltage";
            dr["Reading"] = System.Math.Round(board.lastReading.LineVolt, 2);
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr["Description"] = "Duty Cycle";
            dr["Reading"] = System.Math.Round(board.lastReading.lineADC, 2);
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr["Description"] = "Delta Pressure";
            dr["Reading"] = System.Math.Round(board.lastReading.pressFreq, 2);
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr["Description"] = "Flow";
            dr["Reading"] = System.Math.Round(board.lastReading.tempFreq, 2);
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr["Description"] = "Elapsed Time";
            dr["Reading"] = System.Math.Round(board.lastReading.vibeCalcTe, 2);
            dt.Rows.Add(dr);

            // Off the UI thread the call is re-posted with BeginInvoke and the table built here is
            // dropped; the UI-thread run rebuilds the table and binds it.
            if (gcReading.InvokeRequired)
            {
                UpdateReading dd = new UpdateReading(updateReadings);
                this.BeginInvoke(dd, new object[] { board });
                return;
            }

            gcReading.DataSource = null;
            gcReading.DataSource = dt;
            gvReading.PopulateColumns();
            dwGrid.configureGridView(gvReading, true, 10);
        }

        private void StartGettingGaugeReading()
        {
            // Restores the saved reading mode before deciding whether to poll.
            resetRedingMode();
            // Only map type 3 gets live readings; for any other value the Readings tab is removed.
            // The Contains check keeps the tab from being added twice.
            if (io.board.MapType == 3)
            {
                if (!tabControl1.TabPages.Contains(tpReadings))
                {
                    tabControl1.TabPages.Add(tpReadings);
                }
                io.StartGetReading(updateReadings);
            }
            else tabControl1.TabPages.Remove(tpReadings);
        }
        #endregion

        private void bbtnSendToUnit_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Grid values go into io.board first, so a parse failure stops here before readings
            // are paused.
            ReadRCM();

            currentMode = Modes.Upload;
            setReadingPaused();
            pb = new CommonUI.ProgressBox();
            pb.iProgressMeter = this;
            pb.ShowInTaskbar = false;
            pb.ShowIcon = false;
            pb.StartPosition = FormStartPosition.CenterParent;
            // Modal; if the upload completes, progressMeterUpdate closes this form.
            pb.ShowDialog(this);
            // Back to None, so later dialogs start nothing unless a mode is set again.
            currentMode = Modes.None;
            StartGettingGaugeReading();
        }

        #region Pause Reading
        private void setReadingPaused()
        {
            // Each call overwrites the saved mode, so it must be restored with resetRedingMode
            // before pausing again or the Paused mode would be saved instead.
            oldReadingMode = io.readingMode;
            io.readingMode = GaugeReadingMode.Paused;
            // Polls every 100 ms on the calling thread until the reading thread is gone or was
            // never started.
            while (io.GetReadings != null && io.GetReadings.IsAlive)
            {
                System.Threading.Thread.Sleep(100);
            }        
        }

        private void resetRedingMode()
        {
            // HighSpeed is not restored as is; it comes back as LowPower.
            if (oldReadingMode == GaugeReadingMode.HighSpeed) oldReadingMode = GaugeReadingMode.LowPower;
            io.readingMode = oldReadingMode;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer layout: toolbar bar7 holds only the Send To Unit button, and both tab pages
        /// start in tabControl1 until StartGettingGaugeReading removes the Readings page for map
        /// types other than 3.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScoutConfigForm));
            DevExpress.Utils.SuperToolTip superToolTip1 = new DevExpress.Utils.SuperToolTip();
            DevExpress.Utils.ToolTipTitleItem toolTipTitleItem1 = new DevExpress.Utils.ToolTipTitleItem();
            DevExpress.Utils.ToolTipItem toolTipItem1 = new DevExpress.Utils.ToolTipItem();
            this.bar1 = new DevExpress.XtraBars.Bar();
            this.bar2 = new DevExpress.XtraBars.Bar();
            this.bar6 = new DevExpress.XtraBars.Bar();
            this.barManager2 = new DevExpress.XtraBars.BarManager(this.components);
            this.bar7 = new DevExpress.XtraBars.Bar();
            this.bbtnSendToUnit = new DevExpress.XtraBars.BarLargeButtonItem();
            this.barDockControl1 = new DevExpress.XtraBars.BarDockControl();
            this.barDockControl2 = new DevExpress.XtraBars.BarDockControl();
            this.barDockControl3 = new DevExpress.XtraBars.BarDockControl();
            this.barDockControl4 = new DevExpress.XtraBars.BarDockControl();
            this.bbtnSaveToFile = new DevExpress.XtraBars.BarLargeButtonItem();
            this.barEditItemConfigurations = new DevExpress.XtraBars.BarEditItem();
            this.repositoryItemLookUpEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
            this.tpRCM = new System.Windows.Forms.TabPage();
            this.gcRCM = new DevExpress.XtraGrid.GridControl();
            this.gvRCM = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tpReadings = new System.Windows.Forms.TabPage();
            this.gcReading = new DevExpress.XtraGrid.GridControl();
            this.gvReading = new DevExpress.XtraGrid.Views.Grid.GridView();
            ((System.ComponentModel.ISupportInitialize)(this.barManager2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemLookUpEdit1)).BeginInit();
            this.tpRCM.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gcRCM)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvRCM)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.tpReadings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gcReading)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvReading)).BeginInit();
            this.SuspendLayout();
            // 
            // bar1
            // 
            this.bar1.BarName = "Tools";
            this.bar1.DockCol = 0;
            this.bar1.DockRow = 0;
            this.bar1.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar1.Text = "Tools";
            // 
            // bar2
            // 
            this.bar2.BarName = "Tools";
            this.bar2.DockCol = 0;
            this.bar2.DockRow = 0;
            this.bar2.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar2.Text = "Tools";
            // 
            // bar6
            // 
            this.bar6.BarName = "Tools";
            this.bar6.DockCol = 0;
            this.bar6.DockRow = 0;
            this.bar6.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar6.Text = "Tools";
            // 
            // barManager2
            // 
            this.barManager2.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.bar7});
            this.barManager2.DockControls.Add(this.barDockControl1);
            this.barManager2.DockControls.Add(this.barDockControl2);
            this.barManager2.DockControls.Add(this.barDockControl3);
            this.barManager2.DockControls.Add(this.barDockControl4);
            this.barManager2.Form = this;
            this.barManager2.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.bbtnSendToUnit,
            this.bbtnSaveToFile,
            this.barEditItemConfigurations});
            this.barManager2.MaxItemId = 4;
            this.barManager2.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemLookUpEdit1});
            // 
            // bar7
            // 
            this.bar7.BarName = "Tools";
            this.bar7.DockCol = 0;
            this.bar7.DockRow = 0;
            this.bar7.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar7.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.bbtnSendToUnit)});
            this.bar7.Text = "Tools";
            // 
            // bbtnSendToUnit
            // 
            this.bbtnSendToUnit.Caption = "Send To Unit";
            this.bbtnSendToUnit.Id = 0;
            this.bbtnSendToUnit.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnSendToUnit.LargeGlyph")));
            this.bbtnSendToUnit.Name = "bbtnSendToUnit";
            this.bbtnSendToUnit.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbtnSendToUnit_ItemClick);
            // 
            // barDockControl1
            // 
            this.barDockControl1.CausesValidation = false;
            this.barDockControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControl1.Location = new System.Drawing.Point(0, 0);
            this.barDockControl1.Size = new System.Drawing.Size(1028, 49);
            // 
            // barDockControl2
            // 
            this.barDockControl2.CausesValidation = false;
            this.barDockControl2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControl2.Location = new System.Drawing.Point(0, 450);
            this.barDockControl2.Size = new System.Drawing.Size(1028, 0);
            // 
            // barDockControl3
            // 
            this.barDockControl3.CausesValidation = false;
            this.barDockControl3.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControl3.Location = new System.Drawing.Point(0, 49);
            this.barDockControl3.Size = new System.Drawing.Size(0, 401);
            // 
            // barDockControl4
            // 
            this.barDockControl4.CausesValidation = false;
            this.barDockControl4.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControl4.Location = new System.Drawing.Point(1028, 49);
            this.barDockControl4.Size = new System.Drawing.Size(0, 401);
            // 
            // bbtnSaveToFile
            // 
            this.bbtnSaveToFile.Caption = "Save To file";
            this.bbtnSaveToFile.Glyph = ((System.Drawing.Image)(resources.GetObject("bbtnSaveToFile.Glyph")));
            this.bbtnSaveToFile.Id = 1;
            this.bbtnSaveToFile.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnSaveToFile.LargeGlyph")));
            this.bbtnSaveToFile.Name = "bbtnSaveToFile";
            // 
            // barEditItemConfigurations
            // 
            this.barEditItemConfigurations.Caption = "Choose Configuration";
            this.barEditItemConfigurations.Edit = this.repositoryItemLookUpEdit1;
            this.barEditItemConfigurations.Hint = "Choose Configuration";
            this.barEditItemConfigurations.Id = 3;
            this.barEditItemConfigurations.Name = "barEditItemConfigurations";
            toolTipTitleItem1.Text = "Choose Configuration";
            toolTipItem1.LeftIndent = 6;
            toolTipItem1.Text = "Choose Configuration";
            superToolTip1.Items.Add(toolTipTitleItem1);
            superToolTip1.Items.Add(toolTipItem1);
            this.barEditItemConfigurations.SuperTip = superToolTip1;
            this.barEditItemConfigurations.Width = 250;
            // 
            // repositoryItemLookUpEdit1
            // 
            this.repositoryItemLookUpEdit1.AutoHeight = false;
            this.repositoryItemLookUpEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemLookUpEdit1.Name = "repositoryItemLookUpEdit1";
            this.repositoryItemLookUpEdit1.NullText = "";
            // 
            // tpRCM
            // 
            this.tpRCM.Controls.Add(this.gcRCM);
            this.tpRCM.Location = new System.Drawing.Point(4, 22);
            this.tpRCM.Name = "tpRCM";
            this.tpRCM.Padding = new System.Windows.Forms.Padding(3);
            this.tpRCM.Size = new System.Drawing.Size(1020, 375);
            this.tpRCM.TabIndex = 0;
            this.tpRCM.Text = "RCM Control";
            this.tpRCM.UseVisualStyleBackColor = true;
            // 
            // gcRCM
            // 
            this.gcRCM.Cursor = System.Windows.Forms.Cursors.Default;
            this.gcRCM.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gcRCM.Location = new System.Drawing.Point(3, 3);
            this.gcRCM.MainView = this.gvRCM;
            this.gcRCM.MenuManager = this.barManager2;
            this.gcRCM.Name = "gcRCM";
            this.gcRCM.Size = new System.Drawing.Size(1014, 369);
            this.gcRCM.TabIndex = 0;
            this.gcRCM.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvRCM});
            // 
            // gvRCM
            // 
            this.gvRCM.GridControl = this.gcRCM;
            this.gvRCM.Name = "gvRCM";
            this.gvRCM.OptionsView.ShowGroupPanel = false;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tpRCM);
            this.tabControl1.Controls.Add(this.tpReadings);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 49);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(1028, 401);
            this.tabControl1.TabIndex = 8;
            // 
            // tpReadings
            // 
            this.tpReadings.Controls.Add(this.gcReading);
            this.tpReadings.Location = new System.Drawing.Point(4, 22);
            this.tpReadings.Name = "tpReadings";
            this.tpReadings.Padding = new System.Windows.Forms.Padding(3);
            this.tpReadings.Size = new System.Drawing.Size(1020, 375);
            this.tpReadings.TabIndex = 1;
            this.tpReadings.Text = "Readings";
            this.tpReadings.UseVisualStyleBackColor = true;
            // 
            // gcReading
            // 
            this.gcReading.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gcReading.Location = new System.Drawing.Point(3, 3);
            this.gcReading.MainView = this.gvReading;
            this.gcReading.MenuManager = this.barManager2;
            this.gcReading.Name = "gcReading";
            this.gcReading.Size = new System.Drawing.Size(1014, 369);
            this.gcReading.TabIndex = 0;
            this.gcReading.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvReading});
            // 
            // gvReading
            // 
            this.gvReading.GridControl = this.gcReading;
            this.gvReading.Name = "gvReading";
            this.gvReading.OptionsView.ShowGroupPanel = false;
            // 
            // ScoutConfigForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1028, 450);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.barDockControl3);
            this.Controls.Add(this.barDockControl4);
            this.Controls.Add(this.barDockControl2);
            this.Controls.Add(this.barDockControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ScoutConfigForm";
            this.Text = "ScoutConfigForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ScoutConfigForm_FormClosing);
            this.Load += new System.EventHandler(this.ScoutConfigForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.barManager2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemLookUpEdit1)).EndInit();
            this.tpRCM.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gcRCM)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvRCM)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tpReadings.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gcReading)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvReading)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
