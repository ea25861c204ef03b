/*
 * Shows a gauge's configuration in a form and lets the user edit it. The Load handler builds the
 * serial link from the application's current interface settings, then downloads the configuration
 * and copies it into the controls. saveConfig copies the controls back and uploads them. Both
 * transfers run under a modal ProgressBox that is given this form as its IProgressMeter.
 * progressMeterStart hooks up progress updates and starts whichever transfer the shared
 * currentMode field names. FillForm and ReadForm map between gicIO.config and the controls in
 * opposite directions, converting scaled numbers, packed bit fields and boolean-to-index pairs.
 */
using System;
using System.Windows.Forms;

using MELDARA.Common;
using MELDARA.CommonUI;
using MELDARA.Gauge;
using MELDARA.GaugeUI;

namespace DataWorks
{
    public partial class frmGICConfig : Form, IProgressMeter
    {
        /// <summary>
        /// Assigned only in the Load handler from the application singleton. saveConfig and
        /// GetConfig call PleaseConnect on it outside their try blocks, so both need the form to
        /// have loaded first.
        /// </summary>
        private DataWorksAppClass app;
        /// <summary>
        /// Created in the Load handler on top of serailComPort. Its config object is the one record
        /// that FillForm reads from and ReadForm writes into before startUploadConfig runs.
        /// </summary>
        private GICGaugeIO gicIO;
        /// <summary>
        /// Receives its connection string in the Load handler before gicIO is built on it.
        /// </summary>
        private SerialCommPort serailComPort = new SerialCommPort();
        private GICConfig gicConfig = new GICConfig();

        /// <summary>
        /// Replaced by a new modal ProgressBox for every download and upload, so it lives for one
        /// transfer only.
        /// </summary>
        private ProgressBox pb;
        /// <summary>
        /// Tells progressMeterStart which transfer to start. It is set to Download or Upload just
        /// before the progress dialog opens, and set back to None after the dialog closes or an
        /// exception is caught.
        /// </summary>
        private Modes currentMode;

        private System.ComponentModel.IContainer components;
        private TabControl tabControl1;
        private TabPage tpHardware;
        private CheckBox cbMutliplexer;
        private CheckBox cbRealTimeClock;
        private CheckBox cbExpansionMem;
        private CheckBox cbLCD;
        private CheckBox cbModbus;
        private CheckBox cb420mA;
        private TabPage tpUnits;
        private Label lblFirmwareRev;
        private TabPage tpHost;
        private TabPage tpGauge;
        private TabPage tpVibration;
        private TabPage tp420ma;
        private GroupBox groupBox4;
        private Label lbl420AlarmMax;
        private Label lbl420AlarmMin;
        private GroupBox groupBox3;
        private Label lbl20mASpan;
        private Label lbl4mASpan;
        private GroupBox groupBox2;
        private RadioButton rb420Press;
        private RadioButton rb420Temp;
        private CheckBox cbSmoothing;
        private TabPage tpModbus;
        private GroupBox gbChannel4;
        private GroupBox gbChannel3;
        private GroupBox gbChannel2;
        private GroupBox gbChannel1;
        private Label label9;
        /// <summary>
        /// Shows switchVolts in steps of 0.05. FillForm multiplies the stored byte by 0.05 and
        /// ReadForm divides by 0.05 to get the byte back.
        /// </summary>
        private DevExpress.XtraEditors.SpinEdit seSwitchVolts;
        private CheckBox cbMuxChan4Enabled;
        private CheckBox cbMuxChan3Enabled;
        private CheckBox cbMuxChan2Enabled;
        private CheckBox cbMuxChan1Enabled;
        private Label label13;
        private DevExpress.XtraEditors.SpinEdit seMuxChan4Counts;
        private Label label12;
        private DevExpress.XtraEditors.SpinEdit seMuxChan3Counts;
        private Label label11;
        private DevExpress.XtraEditors.SpinEdit seMuxChan2Counts;
        private Label label10;
        private DevExpress.XtraEditors.SpinEdit seMuxChan1Counts;
        private Label label8;
        /// <summary>
        /// Shows lineVolts in steps of 0.1, scaled the same way as seSwitchVolts.
        /// </summary>
        private DevExpress.XtraEditors.SpinEdit seLineVolts;
        private CheckBox cbJustifyColumnData;
        private Label label14;
        private ComboBox cbTimeFormat;
        private ComboBox cbRealTimeFormat;
        private DevExpress.XtraBars.Bar bar1;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnDownloadConfig;
        private DevExpress.XtraBars.BarLargeButtonItem barLargeButtonItem1;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        public DevExpress.XtraBars.BarManager barManager1;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnSaveConfig;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnLoadConfig;
        /// <summary>
        /// Each of the four vibration group boxes holds one channel's enable box, type list, sample
        /// count and ratio. ReadForm packs these into that channel's vibControlSamples, vibType and
        /// vibRatio.
        /// </summary>
        private GroupBox gbVibChan4;
        private Label label24;
        private Label label25;
        private Label label26;
        private CheckBox cbVibChan4;
        private ComboBox cbVibChanType4;
        private DevExpress.XtraEditors.SpinEdit spVibChanSampCount4;
        private DevExpress.XtraEditors.SpinEdit spVibChanRatio4;
        private GroupBox gbVibChan3;
        private Label label21;
        private Label label22;
        private Label label23;
        private CheckBox cbVibChan3;
        private ComboBox cbVibChanType3;
        private DevExpress.XtraEditors.SpinEdit spVibChanSampCount3;
        private DevExpress.XtraEditors.SpinEdit spVibChanRatio3;
        private GroupBox gbVibChan2;
        private Label label18;
        private Label label19;
        private Label label20;
        private CheckBox cbVibChan2;
        private ComboBox cbVibChanType2;
        private DevExpress.XtraEditors.SpinEdit spVibChanSampCount2;
        private DevExpress.XtraEditors.SpinEdit spVibChanRatio2;
        private GroupBox gbVibChan1;
        private Label label17;
        private Label label16;
        private Label label15;
        private CheckBox cbVibChan1;
        private ComboBox cbVibChanType1;
        private DevExpress.XtraEditors.SpinEdit spVibChanSampCount1;
        private DevExpress.XtraEditors.SpinEdit spVibChanRatio1;
        private Label label27;
        /// <summary>
        /// Shows the stored 32-bit sample-rate value divided by 10. The stored value is split
        /// across sampleRateHigh and sampleRateLow.
        /// </summary>
        private DevExpress.XtraEditors.SpinEdit seSampleRate;
        private Label label28;
        private ComboBox cbTemUnits;
        private Label label4;
        private ComboBox cbPressureUnits;
        private DevExpress.XtraEditors.SpinEdit seAlarmMax;
        private DevExpress.XtraEditors.SpinEdit seAlarmMin;
        private DevExpress.XtraEditors.SpinEdit seLoop20mA;
        private DevExpress.XtraEditors.SpinEdit seLoop4mA;
        private Label label5;
        private DevExpress.XtraEditors.SpinEdit seModbusAdd;
        private Label label3;
        private ComboBox cbModbusWordOrder;
        private Label label2;
        private ComboBox cbModbusLongOrder;
        private Label label1;
        private ComboBox cbModbusBaud;
        private Label label6;
        private ComboBox cbDisplayType;
        private Label label7;
        private ComboBox cbDelimiter;
        private GroupBox groupBox1;
        private Label label34;
        private Label label33;
        private Label label32;
        private Label label31;
        private Label label30;
        private Label label29;
        private ComboBox cbColDataTypeChan6;
        private ComboBox cbColDataTypeChan5;
        private ComboBox cbColDataTypeChan4;
        private ComboBox cbColDataTypeChan3;
        private ComboBox cbColDataTypeChan2;
        private ComboBox cbColDataTypeChan1;
        private GroupBox gbExpansionMemory;
        private CheckBox cbMemWrap;
        private Label label35;
        private ComboBox cbMemoryType;
        /// <summary>
        /// The calibration boxes for each channel are filled only when that channel has a serial
        /// number. ReadForm does not read them back.
        /// </summary>
        private TextBox txtCalDate1;
        private Label label39;
        private TextBox txtCallPress1;
        private Label label38;
        private TextBox txtCalType1;
        private Label label37;
        private TextBox txtCalSerial1;
        private Label label36;
        private Button btnChangeCal1;
        private TextBox txtCalDate4;
        private Label label48;
        private TextBox txtCallPress4;
        private Label label49;
        private TextBox txtCalType4;
        private Label label50;
        private TextBox txtCalSerial4;
        private Label label51;
        private Button btnChangeCal4;
        private TextBox txtCalDate3;
        private Label label44;
        private TextBox txtCallPress3;
        private Label label45;
        private TextBox txtCalType3;
        private Label label46;
        private TextBox txtCalSerial3;
        private Label label47;
        private Button btnChangeCal3;
        private TextBox txtCalDate2;
        private Label label40;
        private TextBox txtCallPress2;
        private Label label41;
        private TextBox txtCalType2;
        private Label label42;
        private TextBox txtCalSerial2;
        private Label label43;
        private Button btnChangeCal2;
        private TabPage tpSample;
        private BindingSource gICIntervalBindingSource;
        /// <summary>
        /// FillForm binds this grid directly to gicIO.config.intervals, so committed cell edits go
        /// into that list's own items.
        /// </summary>
        private DevExpress.XtraGrid.GridControl gcSample;
        private DevExpress.XtraGrid.Views.Grid.GridView gvSample;
        private DevExpress.XtraGrid.Columns.GridColumn colmethod;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox riMethod;
        private DevExpress.XtraGrid.Columns.GridColumn colmode;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox riMode;
        private DevExpress.XtraGrid.Columns.GridColumn colInterval;
        private DevExpress.XtraGrid.Columns.GridColumn colescape;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox riEscape;
        private DevExpress.XtraGrid.Columns.GridColumn colsampleRate;
        private DevExpress.XtraGrid.Columns.GridColumn colduration;
        private DevExpress.XtraGrid.Columns.GridColumn coldeltaValue;
        private DevExpress.XtraGrid.Columns.GridColumn colpressureRatio;
        private DevExpress.XtraEditors.Repository.RepositoryItemSpinEdit riPressureRatio;
        private DevExpress.XtraGrid.Columns.GridColumn colescapeValue;
        private DevExpress.XtraGrid.Columns.GridColumn colnextInterval;
        private DevExpress.XtraEditors.Repository.RepositoryItemSpinEdit riNextInterval;
        private TabPage tpTemp = new TabPage();

        public frmGICConfig()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The steps must run in this order: the port gets its connection string, gicIO is built on
        /// that port, and only then can GetConfig download. The port name is lower-cased and joined
        /// to ComSettings with a comma, so a name of COM3 gives "com3," followed by the settings
        /// text.
        /// </summary>
        private void frmGICConfig_Load(object sender, EventArgs e)
        {
            app = DataWorksAppClass.getInstance();
            serailComPort.setCommString(string.Format("{0},{1}",app.CurrentIntefaceType.ComPortName.ToLower(),app.CurrentIntefaceType.ComSettings));
            gicIO = new GICGaugeIO(GaugeStorageMode.R900PC, serailComPort);
            GetConfig();
        }

        /// <summary>
        /// Public entry point for uploading; it does nothing unless PleaseConnect returns true.
        /// ReadForm copies every control into gicIO.config before the dialog opens, so the upload
        /// sends what the form shows. Any exception from ReadForm or the dialog is caught,
        /// reported, and leaves the mode at None. One example is an OverflowException from a scaled
        /// value beyond the byte range.
        /// </summary>
        public void saveConfig()
        {
            if (app.PleaseConnect())
            {
                try
                {
                    // Must be set before ShowDialog, because progressMeterStart reads it to choose
                    // startUploadConfig.
                    currentMode = Modes.Upload;
                    ReadForm();
                    pb = new MELDARA.CommonUI.ProgressBox();
                    pb.iProgressMeter = this;
                    pb.ShowInTaskbar = false;
                    pb.ShowIcon = false;
                    pb.StartPosition = FormStartPosition.CenterParent;
                    // ShowDialog blocks until the progress box is closed, so the reset to None
                    // below happens only after that.
                    pb.ShowDialog(this);
                    currentMode = Modes.None;
                }
                catch (Exception e)
                {
                    currentMode = Modes.None;
                    MessageBox.Show(string.Format("Error uploading configuration {0}", e.ToString()));
                }
            }
        }

        /// <summary>
        /// Downloads the device configuration under the modal progress box, then fills the form.
        /// The error text from gicIO is shown if it is not empty, but FillForm still runs and does
        /// its own null check on the config. Exceptions are caught, reported with their full text,
        /// and leave the mode at None.
        /// </summary>
        private void GetConfig()
        {
            if (app.PleaseConnect())
            {
                try
                {
                    // Set before the dialog opens so that progressMeterStart picks
                    // startDownloadConfig.
                    currentMode = Modes.Download;

                    pb = new MELDARA.CommonUI.ProgressBox();
                    pb.iProgressMeter = this;
                    pb.ShowInTaskbar = false;
                    pb.ShowIcon = false;
                    pb.StartPosition = FormStartPosition.CenterParent;
                    pb.ShowDialog(this);

                    if (gicIO.getErrorMsg() != "")
                    {
                        MessageBox.Show(gicIO.getErrorMsg());
                    }

                    FillForm();
                    currentMode = Modes.None;
                }
                catch (Exception e)
                {
                    currentMode = Modes.None;
                    MessageBox.Show(string.Format("Error getting configuration {0}", e.ToString()));
                }
            }
        }


        /// <summary>
        /// Copies gicIO.config into the controls. It indexes four channels and six column types,
        /// and uses each stored number directly as a list position. A value outside a list's range
        /// makes SelectedIndex throw, and GetConfig's catch reports that. Several controls are
        /// first forced to a fixed state, Checked true or SelectedIndex -1. The real value assigned
        /// next then counts as a change whenever it differs, so the control raises its changed
        /// event.
        /// </summary>
        private void FillForm() 
        {
            // With no config there is nothing to copy, and the controls keep their earlier values.
            if (null == gicIO.config)
            {
                MessageBox.Show("Error reading configuration data");
                return ;
            }

            // Forced to true first, so that a false from the device below changes the Checked
            // state and raises CheckedChanged.
            cbRealTimeClock.Checked = true;
            cbMutliplexer.Checked = true;
            cbExpansionMem.Checked = true;

            lblFirmwareRev.Text = string.Format("Revision: {0}", gicIO.config.revision);
            cb420mA.Checked = gicIO.config.enabled420;
            cbModbus.Checked = gicIO.config.enabledModbus;
            cbLCD.Checked = gicIO.config.enabledLCD;
            cbExpansionMem.Checked = gicIO.config.enabledExapnsionMemory;
            cbRealTimeClock.Checked = gicIO.config.enabledRealTimeClock;
            cbMutliplexer.Checked = gicIO.config.enabledMux;
            // The memory type list maps false to index 0 and true to index 1. ReadForm reverses
            // this with Convert.ToBoolean, where any non-zero index reads as true, including -1
            // for no selection.
            cbMemoryType.SelectedIndex = Convert.ToInt32(gicIO.config.FlashExp);
            cbMemWrap.Checked = gicIO.config.MemWrap;

            // true maps to the "AM/PM" item and false to "24 Hour". FindStringExact returns -1
            // when no item has that exact text, which clears the selection.
            if (gicIO.config.realTimeFormat == true)
            {
                cbRealTimeFormat.SelectedIndex = cbRealTimeFormat.FindStringExact("AM/PM");
            }
            else
            {
                cbRealTimeFormat.SelectedIndex = cbRealTimeFormat.FindStringExact("24 Hour");
            }

            // Cleared first so the assignments below raise SelectedIndexChanged whenever the
            // stored index is not -1.
            cbTemUnits.SelectedIndex = -1;
            cbPressureUnits.SelectedIndex = -1;
            cbTemUnits.SelectedIndex = Convert.ToInt32(gicIO.config.temperatureUnit);
            cbPressureUnits.SelectedIndex = gicIO.config.pressureUnit;
            // The clock box's handler runs only when its state changes, so the format is set here too.
            selectTimeFormat();
            
            cbJustifyColumnData.Checked = gicIO.config.enabledJustifyColumns;

            cbDisplayType.SelectedIndex = gicIO.config.displayType;
            cbDelimiter.SelectedIndex = gicIO.config.delimiter;

            // The six column lists match entries 0 to 5 of colDataType, and each stored byte is
            // used as the list position.
            cbColDataTypeChan1.SelectedIndex = gicIO.config.colDataType[0];
            cbColDataTypeChan2.SelectedIndex = gicIO.config.colDataType[1];
            cbColDataTypeChan3.SelectedIndex = gicIO.config.colDataType[2];
            cbColDataTypeChan4.SelectedIndex = gicIO.config.colDataType[3];
            cbColDataTypeChan5.SelectedIndex = gicIO.config.colDataType[4];
            cbColDataTypeChan6.SelectedIndex = gicIO.config.colDataType[5];

            // Forced to true first, like the hardware boxes above, so a false channel flag
            // produces a state change.
            cbMuxChan1Enabled.Checked = true;
            cbMuxChan2Enabled.Checked = true;
            cbMuxChan3Enabled.Checked = true;
            cbMuxChan4Enabled.Checked = true;

            cbMuxChan1Enabled.Checked = gicIO.config.enabledMuxChan1;
            cbMuxChan2Enabled.Checked = gicIO.config.enabledMuxChan2;
            cbMuxChan3Enabled.Checked = gicIO.config.enabledMuxChan3;
            cbMuxChan4Enabled.Checked = gicIO.config.enabledMuxChan4;

            seMuxChan1Counts.Value = gicIO.config.channels[0].pressSampleCount;
            seMuxChan2Counts.Value = gicIO.config.channels[1].pressSampleCount;
            seMuxChan3Counts.Value = gicIO.config.channels[2].pressSampleCount;
            seMuxChan4Counts.Value = gicIO.config.channels[3].pressSampleCount;

            // switchVolts is a byte in steps of 0.05, so a stored 100 shows as 5. lineVolts uses
            // steps of 0.1, so a stored 120 shows as 12.
            seSwitchVolts.Value = Convert.ToDecimal(gicIO.config.switchVolts * 0.05);
            seLineVolts.Value = Convert.ToDecimal(gicIO.config.lineVolts * 0.1);
            // Rebuilds the 32-bit value from its two 16-bit halves and divides by 10. High 1 and
            // low 4464 give 65536 + 4464 = 70000, shown as 7000. Decimal division keeps the
            // tenths, so 70005 shows as 7000.5.
            seSampleRate.Value = ((decimal)gicIO.config.sampleRateLow + (decimal)(gicIO.config.sampleRateHigh << 16)) / 10;

            // Only channels with a serial number get calibration text; for the others the four
            // boxes keep any earlier text. Each channel shows only the first sensor's calibration.
            if (null != gicIO.config.channels[0].serialNumber)
            {
                txtCalSerial1.Text = gicIO.config.channels[0].serialNumber;
                txtCalType1.Text = gicIO.config.channels[0].sensors[0].calibration.getGaugeModel();
                txtCalDate1.Text = gicIO.config.channels[0].sensors[0].calibration.DateCalib;
                txtCallPress1.Text = gicIO.config.channels[0].sensors[0].calibration.GaugePR;
            }

            if (null != gicIO.config.channels[1].serialNumber)
            {
                txtCalSerial2.Text = gicIO.config.channels[1].serialNumber;
                txtCalType2.Text = gicIO.config.channels[1].sensors[0].calibration.getGaugeModel();
                txtCalDate2.Text = gicIO.config.channels[1].sensors[0].calibration.DateCalib;
                txtCallPress2.Text = gicIO.config.channels[1].sensors[0].calibration.GaugePR;
            }

            if (null != gicIO.config.channels[2].serialNumber)
            {
                txtCalSerial3.Text = gicIO.config.channels[2].serialNumber;
                txtCalType3.Text = gicIO.config.channels[2].sensors[0].calibration.getGaugeModel();
                txtCalDate3.Text = gicIO.config.channels[2].sensors[0].calibration.DateCalib;
                txtCallPress3.Text = gicIO.config.channels[2].sensors[0].calibration.GaugePR;
            }

            if (null != gicIO.config.channels[3].serialNumber)
            {
                txtCalSerial4.Text = gicIO.config.channels[3].serialNumber;
                txtCalType4.Text = gicIO.config.channels[3].sensors[0].calibration.getGaugeModel();
                txtCalDate4.Text = gicIO.config.channels[3].sensors[0].calibration.DateCalib;
                txtCallPress4.Text = gicIO.config.channels[3].sensors[0].calibration.GaugePR;
            }

            // Both radio buttons are set in each branch. ReadForm stores only rb420Temp.Checked,
            // so pressure mode is recorded as that flag being false.
            if (gicIO.config.enabled420TempLoop == true)
            {
                rb420Temp.Checked = true;
                rb420Press.Checked = false;
            }
            else
            {
                rb420Press.Checked = true;
                rb420Temp.Checked = false;
            }

            cbSmoothing.Checked = gicIO.config.enabled420Smoothing;

            // Convert.ToDecimal throws OverflowException for a double that is NaN, infinite or
            // beyond decimal range, and GetConfig catches it.
            seLoop4mA.Value = Convert.ToDecimal(gicIO.config.loopValue4mA);
            seLoop20mA.Value = Convert.ToDecimal(gicIO.config.loopValue20mA);
            seAlarmMin.Value = Convert.ToDecimal(gicIO.config.alarmLow);
            seAlarmMax.Value = Convert.ToDecimal(gicIO.config.alarmHigh);

            seModbusAdd.Value = Convert.ToDecimal(gicIO.config.modbusAddress);
            // The baud setting is stored as a list position. The long and word orders are booleans
            // mapped to index 0 or 1, as with the memory type.
            cbModbusBaud.SelectedIndex = gicIO.config.modbusBaud;
            cbModbusLongOrder.SelectedIndex = Convert.ToInt32(gicIO.config.LoHi32);
            cbModbusWordOrder.SelectedIndex = Convert.ToInt32(gicIO.config.Lohi16);

            // Forced to true first so a cleared enable bit below changes the Checked state.
            cbVibChan2.Checked = true;
            cbVibChan3.Checked = true;
            cbVibChan4.Checked = true;

            // vibControlSamples packs an enable flag in bit 15 (0x8000) and the sample count in
            // the low 14 bits (0x3fff). For example, 0x8064 reads as enabled with 100 samples.
            // ReadForm rebuilds the word from the flag and the count alone, so bit 14 is cleared
            // on save unless the count itself sets it.
            cbVibChan1.Checked = (0 != (gicIO.config.channels[0].vibControlSamples & 0x8000));
            spVibChanSampCount1.Value = Convert.ToDecimal(gicIO.config.channels[0].vibControlSamples & 0x3fff);
            spVibChanRatio1.Value = Convert.ToDecimal(gicIO.config.channels[0].vibRatio);
            cbVibChanType1.SelectedIndex = gicIO.config.channels[0].vibType;

            cbVibChan2.Checked = (0 != (gicIO.config.channels[1].vibControlSamples & 0x8000));
            spVibChanSampCount2.Value = Convert.ToDecimal(gicIO.config.channels[1].vibControlSamples & 0x3fff);
            spVibChanRatio2.Value = Convert.ToDecimal(gicIO.config.channels[1].vibRatio);
            cbVibChanType2.SelectedIndex = gicIO.config.channels[1].vibType;

            cbVibChan3.Checked = (0 != (gicIO.config.channels[2].vibControlSamples & 0x8000));
            spVibChanSampCount3.Value = Convert.ToDecimal(gicIO.config.channels[2].vibControlSamples & 0x3fff);
            spVibChanRatio3.Value = Convert.ToDecimal(gicIO.config.channels[2].vibRatio);
            cbVibChanType3.SelectedIndex = gicIO.config.channels[2].vibType;

            cbVibChan4.Checked = (0 != (gicIO.config.channels[3].vibControlSamples & 0x8000));
            spVibChanSampCount4.Value = Convert.ToDecimal(gicIO.config.channels[3].vibControlSamples & 0x3fff);
            spVibChanRatio4.Value = Convert.ToDecimal(gicIO.config.channels[3].vibRatio);
            cbVibChanType4.SelectedIndex = gicIO.config.channels[3].vibType;
                
            // The grid edits the config's own intervals list, so ReadForm only has to commit any
            // open edit rather than copy rows back.
            gcSample.DataSource = gicIO.config.intervals;
        }

        /// <summary>
        /// Does the reverse of FillForm: writes every editable control into gicIO.config, which
        /// must already exist because nothing here creates it. Casting SelectedIndex to byte turns
        /// -1 (no selection) into 255. Decimal-to-byte and decimal-to-ushort conversions throw
        /// OverflowException when out of range, and saveConfig catches that. The firmware label and
        /// calibration boxes are not read.
        /// </summary>
        private void ReadForm() 
        {
            gicIO.config.enabled420 = cb420mA.Checked;
            gicIO.config.enabledModbus = cbModbus.Checked;
            gicIO.config.enabledLCD = cbLCD.Checked;
            gicIO.config.enabledExapnsionMemory = cbExpansionMem.Checked;
            gicIO.config.enabledRealTimeClock = cbRealTimeClock.Checked;
            gicIO.config.enabledMux = cbMutliplexer.Checked;

            gicIO.config.FlashExp = Convert.ToBoolean(cbMemoryType.SelectedIndex);
            gicIO.config.MemWrap = cbMemWrap.Checked;

            // Compares the visible text, not the index. Any text other than exactly AM/PM,
            // including empty text, stores false.
            if ("AM/PM" == cbRealTimeFormat.Text)
            {
                gicIO.config.realTimeFormat = true;
            }
            else
            {
                gicIO.config.realTimeFormat = false;
            }

            gicIO.config.temperatureUnit = Convert.ToBoolean(cbTemUnits.SelectedIndex);
            gicIO.config.pressureUnit = cbPressureUnits.SelectedIndex;
            // FillForm does not set cbTimeFormat from a config field directly; it calls
            // selectTimeFormat instead.
            gicIO.config.timeFormat = cbTimeFormat.SelectedIndex;

            gicIO.config.enabledJustifyColumns = cbJustifyColumnData.Checked;

            gicIO.config.displayType = (byte)cbDisplayType.SelectedIndex;
            gicIO.config.delimiter = (byte)cbDelimiter.SelectedIndex;

            gicIO.config.colDataType[0] = (byte)cbColDataTypeChan1.SelectedIndex;
            gicIO.config.colDataType[1] = (byte)cbColDataTypeChan2.SelectedIndex;
            gicIO.config.colDataType[2] = (byte)cbColDataTypeChan3.SelectedIndex;
            gicIO.config.colDataType[3] = (byte)cbColDataTypeChan4.SelectedIndex;
            gicIO.config.colDataType[4] = (byte)cbColDataTypeChan5.SelectedIndex;
            gicIO.config.colDataType[5] = (byte)cbColDataTypeChan6.SelectedIndex;

            gicIO.config.enabledMuxChan1 = cbMuxChan1Enabled.Checked;
            gicIO.config.enabledMuxChan2 = cbMuxChan2Enabled.Checked;
            gicIO.config.enabledMuxChan3 = cbMuxChan3Enabled.Checked;
            gicIO.config.enabledMuxChan4 = cbMuxChan4Enabled.Checked;

            gicIO.config.channels[0].pressSampleCount = (ushort)seMuxChan1Counts.Value;
            gicIO.config.channels[1].pressSampleCount = (ushort)seMuxChan2Counts.Value;
            gicIO.config.channels[2].pressSampleCount = (ushort)seMuxChan3Counts.Value;
            gicIO.config.channels[3].pressSampleCount = (ushort)seMuxChan4Counts.Value;

            // Divides back into steps: 5.00 / 0.05 = 100 and 12.0 / 0.1 = 120. Convert.ToByte
            // rounds halfway cases to even and throws OverflowException above 255, which means a
            // switch value over 12.75.
            gicIO.config.switchVolts = Convert.ToByte(seSwitchVolts.Value / 0.05m);
            gicIO.config.lineVolts = Convert.ToByte(seLineVolts.Value / 0.1m);
            // Scales by 10, then splits into 16-bit halves. 7000 × 10 = 70000 gives a high half of
            // 70000 >> 16 = 1 and a low half of 70000 & 0xFFFF = 4464. The cast to uint truncates,
            // so 7000.57 is stored as 70005.
            gicIO.config.sampleRateHigh = (ushort)((uint)(seSampleRate.Value * 10) >> 16);
            gicIO.config.sampleRateLow = (ushort)((uint)(seSampleRate.Value * 10) & 0xFFFF);

            gicIO.config.enabled420TempLoop = rb420Temp.Checked;
            gicIO.config.enabled420Smoothing = cbSmoothing.Checked;
    
            gicIO.config.loopValue4mA = Convert.ToDouble(seLoop4mA.Value);
            gicIO.config.loopValue20mA = Convert.ToDouble(seLoop20mA.Value);
            gicIO.config.alarmLow = Convert.ToDouble(seAlarmMin.Value);
            gicIO.config.alarmHigh = Convert.ToDouble(seAlarmMax.Value);

            // The explicit decimal-to-byte cast throws OverflowException for addresses above 255.
            gicIO.config.modbusAddress = (byte)seModbusAdd.Value;
            gicIO.config.modbusBaud = (byte)cbModbusBaud.SelectedIndex;
            gicIO.config.LoHi32 = Convert.ToBoolean(cbModbusLongOrder.SelectedIndex);
            gicIO.config.Lohi16 = Convert.ToBoolean(cbModbusWordOrder.SelectedIndex);

            // The enable flag sets 0x8000, then the count is ORed in without a mask. The count
            // must therefore stay at or below 0x3fff (16383) to keep clear of the flag bits.
            // Enabled with 100 samples gives 0x8064.
            gicIO.config.channels[0].vibControlSamples = (ushort)(cbVibChan1.Checked ? (ushort)0x8000 : 0);
            gicIO.config.channels[0].vibControlSamples |= (ushort)spVibChanSampCount1.Value;
            gicIO.config.channels[0].vibRatio = (ushort)spVibChanRatio1.Value;
            gicIO.config.channels[0].vibType = (byte)cbVibChanType1.SelectedIndex;

            gicIO.config.channels[1].vibControlSamples = (ushort)(cbVibChan2.Checked ? (ushort)0x8000 : 0);
            gicIO.config.channels[1].vibControlSamples |= (ushort)spVibChanSampCount2.Value;
            gicIO.config.channels[1].vibRatio = (ushort)spVibChanRatio2.Value;
            gicIO.config.channels[1].vibType = (byte)cbVibChanType2.SelectedIndex;

            gicIO.config.channels[2].vibControlSamples = (ushort)(cbVibChan3.Checked ? (ushort)0x8000 : 0);
            gicIO.config.channels[2].vibControlSamples |= (ushort)spVibChanSampCount3.Value;
            gicIO.config.channels[2].vibRatio = (ushort)spVibChanRatio3.Value;
            gicIO.config.channels[2].vibType = (byte)cbVibChanType3.SelectedIndex;

            gicIO.config.channels[3].vibControlSamples = (ushort)(cbVibChan4.Checked ? (ushort)0x8000 : 0);
            gicIO.config.channels[3].vibControlSamples |= (ushort)spVibChanSampCount4.Value;
            gicIO.config.channels[3].vibRatio = (ushort)spVibChanRatio4.Value;
            gicIO.config.channels[3].vibType = (byte)cbVibChanType4.SelectedIndex;

            // Commits the cell being edited and the current row into the bound intervals list.
            // Without this, a value typed but not yet confirmed would be missing from the upload.
            gvSample.CloseEditor();
            gvSample.UpdateCurrentRow();
        }

        /// <summary>
        /// IProgressMeter entry point. It attaches progressMeterUpdate to the progress listeners,
        /// then starts the transfer that currentMode names. With Modes.None it starts nothing.
        /// </summary>
        public void progressMeterStart(IProgressMeter pb)
        {
            //Remove any existing listener
            gicIO.port.listener -= new EventHandler(progressMeterUpdate);
            // Removing before adding keeps one subscription even though this runs for every
            // transfer. Delegate removal matches on target and method, so a new EventHandler
            // instance still removes the earlier one.
            gicIO.port.listener += new EventHandler(progressMeterUpdate);

            //Remove any existing listener
            gicIO.listener -= new EventHandler(progressMeterUpdate);
            // The same updater is also attached to gicIO's own listener event, guarded against
            // duplicates in the same way.
            gicIO.listener += new EventHandler(progressMeterUpdate);
            

            switch (currentMode)
            {
                case Modes.Download:
                    // Starts the download whose result GetConfig copies into the form after the
                    // dialog has closed.
                    gicIO.startDownloadConfig();
                    break;
                case Modes.Upload:
                    // Sends the values that saveConfig's call to ReadForm placed in gicIO.config.
                    gicIO.startUploadConfig();
                    break;
            }
        }
    }
}
