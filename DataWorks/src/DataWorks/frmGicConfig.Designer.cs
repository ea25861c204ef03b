using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using MELDARA.Gauge;

namespace DataWorks
{
    partial class frmGICConfig
    {
        /// <summary>
        /// Download reads the device, Upload writes it; progressMeterStart starts whichever is set.
        /// </summary>
        private enum Modes { Download, Upload, None }

        private static T Place<T>(Control parent, T c, string name, string text, int x, int y, int width) where T : Control
        {
            c.Name = name;
            if (text != null)
                c.Text = text;
            c.Location = new Point(x, y);
            c.Width = width;
            parent.Controls.Add(c);
            return c;
        }

        private static Label Lbl(Control parent, string name, string text, int x, int y)
        {
            return Place(parent, new Label(), name, text, x, y, 115);
        }

        private static CheckBox Chk(Control parent, string name, string text, int x, int y)
        {
            return Place(parent, new CheckBox(), name, text, x, y, 160);
        }

        /// <summary>
        /// Item positions are the device's numbering: FillForm selects by the device value.
        /// </summary>
        private static ComboBox Cmb(Control parent, string name, int x, int y, params object[] items)
        {
            ComboBox cb = Place(parent, new ComboBox(), name, null, x, y, 160);
            cb.DropDownStyle = ComboBoxStyle.DropDownList;
            cb.Items.AddRange(items);
            return cb;
        }

        private static SpinEdit Spin(Control parent, string name, int x, int y, decimal min, decimal max, decimal step)
        {
            SpinEdit se = Place(parent, new SpinEdit(), name, null, x, y, 120);
            se.Properties.MinValue = min;
            se.Properties.MaxValue = max;
            se.Properties.Increment = step;
            se.Properties.IsFloatValue = step < 1;
            return se;
        }

        private static TextBox Txt(Control parent, string name, int x, int y)
        {
            TextBox tb = Place(parent, new TextBox(), name, null, x, y, 170);
            tb.ReadOnly = true;
            return tb;
        }

        private static GroupBox Grp(Control parent, string name, string text, int x, int y, int w, int h)
        {
            GroupBox gb = Place(parent, new GroupBox(), name, text, x, y, w);
            gb.Height = h;
            return gb;
        }

        private TabPage Page(string name, string text)
        {
            TabPage tp = new TabPage(text);
            tp.Name = name;
            tabControl1.TabPages.Add(tp);
            return tp;
        }

        private static GridColumn Col(GridColumn col, string name, string caption, string field, int index, RepositoryItem edit)
        {
            col.Name = name;
            col.Caption = caption;
            col.FieldName = field;
            col.Visible = true;
            col.VisibleIndex = index;
            col.ColumnEdit = edit;
            return col;
        }

        private void InitializeComponent()
        {
            string[] colTypes = { "None", "Real Time Clock", "Temperature Frequency", "Temperature", "Pressure Frequency", "Pressure",
                "Line ADC", "Motor RTD", "Line Voltage ADC", "Line Voltage", "Type 10", "Type 11", "Type 12", "Vibration Temperature", "Vibration X", "Vibration Y" };
            string[] fourTypes = { "Type 0", "Type 1", "Type 2", "Type 3" };
            components = new System.ComponentModel.Container();
            tabControl1 = new TabControl { Name = "tabControl1", Dock = DockStyle.Fill };

            tpHardware = Page("tpHardware", "Hardware");
            lblFirmwareRev = Place(tpHardware, new Label(), "lblFirmwareRev", "Revision:", 12, 12, 300);
            cbMutliplexer = Chk(tpHardware, "cbMutliplexer", "Multiplexer", 12, 40);
            cbRealTimeClock = Chk(tpHardware, "cbRealTimeClock", "Real Time Clock", 12, 64);
            cbExpansionMem = Chk(tpHardware, "cbExpansionMem", "Expansion Memory", 12, 88);
            cbLCD = Chk(tpHardware, "cbLCD", "LCD", 12, 112);
            cbModbus = Chk(tpHardware, "cbModbus", "Modbus", 12, 136);
            cb420mA = Chk(tpHardware, "cb420mA", "4-20mA Output", 12, 160);
            gbExpansionMemory = Grp(tpHardware, "gbExpansionMemory", "Expansion Memory", 300, 40, 300, 90);
            label35 = Lbl(gbExpansionMemory, "label35", "Memory Type", 10, 24);
            cbMemoryType = Cmb(gbExpansionMemory, "cbMemoryType", 120, 21, "Standard", "Flash");
            cbMemWrap = Chk(gbExpansionMemory, "cbMemWrap", "Memory Wrap", 10, 54);
            label9 = Lbl(tpHardware, "label9", "Switch Volts", 12, 200);
            seSwitchVolts = Spin(tpHardware, "seSwitchVolts", 130, 197, 0, 12.75m, 0.05m);
            label8 = Lbl(tpHardware, "label8", "Line Volts", 12, 228);
            seLineVolts = Spin(tpHardware, "seLineVolts", 130, 225, 0, 25.5m, 0.1m);
            label27 = Lbl(tpHardware, "label27", "Sample Rate (s)", 12, 256);
            seSampleRate = Spin(tpHardware, "seSampleRate", 130, 253, 1, 429496729.5m, 0.1m);

            tpUnits = Page("tpUnits", "Units");
            label4 = Lbl(tpUnits, "label4", "Pressure Units", 12, 15);
            cbPressureUnits = Cmb(tpUnits, "cbPressureUnits", 130, 12, SpsUnits.pressureUnits);
            label28 = Lbl(tpUnits, "label28", "Temperature Units", 12, 43);
            cbTemUnits = Cmb(tpUnits, "cbTemUnits", 130, 40, SpsUnits.temperatureUnits);
            label14 = Lbl(tpUnits, "label14", "Time Format", 12, 71);
            cbTimeFormat = Cmb(tpUnits, "cbTimeFormat", 130, 68);
            cbRealTimeFormat = Cmb(tpUnits, "cbRealTimeFormat", 300, 68, "24 Hour", "AM/PM");

            tpHost = Page("tpHost", "Host Output");
            label6 = Lbl(tpHost, "label6", "Display Type", 12, 15);
            cbDisplayType = Cmb(tpHost, "cbDisplayType", 130, 12, fourTypes);
            label7 = Lbl(tpHost, "label7", "Delimiter", 12, 43);
            cbDelimiter = Cmb(tpHost, "cbDelimiter", 130, 40, "Comma", "Colon", "Semicolon", "Pipe", "Tab");
            cbJustifyColumnData = Chk(tpHost, "cbJustifyColumnData", "Justify Column Data", 12, 70);
            groupBox1 = Grp(tpHost, "groupBox1", "Output Columns", 12, 100, 320, 200);
            label29 = Lbl(groupBox1, "label29", "Column 1", 10, 25);
            label30 = Lbl(groupBox1, "label30", "Column 2", 10, 53);
            label31 = Lbl(groupBox1, "label31", "Column 3", 10, 81);
            label32 = Lbl(groupBox1, "label32", "Column 4", 10, 109);
            label33 = Lbl(groupBox1, "label33", "Column 5", 10, 137);
            label34 = Lbl(groupBox1, "label34", "Column 6", 10, 165);
            cbColDataTypeChan1 = Cmb(groupBox1, "cbColDataTypeChan1", 120, 22, colTypes);
            cbColDataTypeChan2 = Cmb(groupBox1, "cbColDataTypeChan2", 120, 50, colTypes);
            cbColDataTypeChan3 = Cmb(groupBox1, "cbColDataTypeChan3", 120, 78, colTypes);
            cbColDataTypeChan4 = Cmb(groupBox1, "cbColDataTypeChan4", 120, 106, colTypes);
            cbColDataTypeChan5 = Cmb(groupBox1, "cbColDataTypeChan5", 120, 134, colTypes);
            cbColDataTypeChan6 = Cmb(groupBox1, "cbColDataTypeChan6", 120, 162, colTypes);

            tpGauge = Page("tpGauge", "Gauges");
            gbChannel1 = Grp(tpGauge, "gbChannel1", "Channel 1", 6, 6, 310, 205);
            gbChannel2 = Grp(tpGauge, "gbChannel2", "Channel 2", 322, 6, 310, 205);
            gbChannel3 = Grp(tpGauge, "gbChannel3", "Channel 3", 6, 215, 310, 205);
            gbChannel4 = Grp(tpGauge, "gbChannel4", "Channel 4", 322, 215, 310, 205);
            cbMuxChan1Enabled = Chk(gbChannel1, "cbMuxChan1Enabled", "Enabled", 10, 18);
            label10 = Lbl(gbChannel1, "label10", "Sample Count", 10, 46);
            seMuxChan1Counts = Spin(gbChannel1, "seMuxChan1Counts", 120, 43, 0, 65535, 1);
            label36 = Lbl(gbChannel1, "label36", "Serial", 10, 74);
            txtCalSerial1 = Txt(gbChannel1, "txtCalSerial1", 120, 71);
            label37 = Lbl(gbChannel1, "label37", "Type", 10, 98);
            txtCalType1 = Txt(gbChannel1, "txtCalType1", 120, 95);
            label38 = Lbl(gbChannel1, "label38", "Pressure", 10, 122);
            txtCallPress1 = Txt(gbChannel1, "txtCallPress1", 120, 119);
            label39 = Lbl(gbChannel1, "label39", "Cal Date", 10, 146);
            txtCalDate1 = Txt(gbChannel1, "txtCalDate1", 120, 143);
            btnChangeCal1 = Place(gbChannel1, new Button(), "btnChangeCal1", "Change Calibration", 120, 170, 170);
            cbMuxChan2Enabled = Chk(gbChannel2, "cbMuxChan2Enabled", "Enabled", 10, 18);
            label11 = Lbl(gbChannel2, "label11", "Sample Count", 10, 46);
            seMuxChan2Counts = Spin(gbChannel2, "seMuxChan2Counts", 120, 43, 0, 65535, 1);
            label43 = Lbl(gbChannel2, "label43", "Serial", 10, 74);
            txtCalSerial2 = Txt(gbChannel2, "txtCalSerial2", 120, 71);
            label42 = Lbl(gbChannel2, "label42", "Type", 10, 98);
            txtCalType2 = Txt(gbChannel2, "txtCalType2", 120, 95);
            label41 = Lbl(gbChannel2, "label41", "Pressure", 10, 122);
            txtCallPress2 = Txt(gbChannel2, "txtCallPress2", 120, 119);
            label40 = Lbl(gbChannel2, "label40", "Cal Date", 10, 146);
            txtCalDate2 = Txt(gbChannel2, "txtCalDate2", 120, 143);
            btnChangeCal2 = Place(gbChannel2, new Button(), "btnChangeCal2", "Change Calibration", 120, 170, 170);
            cbMuxChan3Enabled = Chk(gbChannel3, "cbMuxChan3Enabled", "Enabled", 10, 18);
            label12 = Lbl(gbChannel3, "label12", "Sample Count", 10, 46);
            seMuxChan3Counts = Spin(gbChannel3, "seMuxChan3Counts", 120, 43, 0, 65535, 1);
            label47 = Lbl(gbChannel3, "label47", "Serial", 10, 74);
            txtCalSerial3 = Txt(gbChannel3, "txtCalSerial3", 120, 71);
            label46 = Lbl(gbChannel3, "label46", "Type", 10, 98);
            txtCalType3 = Txt(gbChannel3, "txtCalType3", 120, 95);
            label45 = Lbl(gbChannel3, "label45", "Pressure", 10, 122);
            txtCallPress3 = Txt(gbChannel3, "txtCallPress3", 120, 119);
            label44 = Lbl(gbChannel3, "label44", "Cal Date", 10, 146);
            txtCalDate3 = Txt(gbChannel3, "txtCalDate3", 120, 143);
            btnChangeCal3 = Place(gbChannel3, new Button(), "btnChangeCal3", "Change Calibration", 120, 170, 170);
            cbMuxChan4Enabled = Chk(gbChannel4, "cbMuxChan4Enabled", "Enabled", 10, 18);
            label13 = Lbl(gbChannel4, "label13", "Sample Count", 10, 46);
            seMuxChan4Counts = Spin(gbChannel4, "seMuxChan4Counts", 120, 43, 0, 65535, 1);
            label51 = Lbl(gbChannel4, "label51", "Serial", 10, 74);
            txtCalSerial4 = Txt(gbChannel4, "txtCalSerial4", 120, 71);
            label50 = Lbl(gbChannel4, "label50", "Type", 10, 98);
            txtCalType4 = Txt(gbChannel4, "txtCalType4", 120, 95);
            label49 = Lbl(gbChannel4, "label49", "Pressure", 10, 122);
            txtCallPress4 = Txt(gbChannel4, "txtCallPress4", 120, 119);
            label48 = Lbl(gbChannel4, "label48", "Cal Date", 10, 146);
            txtCalDate4 = Txt(gbChannel4, "txtCalDate4", 120, 143);
            btnChangeCal4 = Place(gbChannel4, new Button(), "btnChangeCal4", "Change Calibration", 120, 170, 170);

            tpVibration = Page("tpVibration", "Vibration");
            gbVibChan1 = Grp(tpVibration, "gbVibChan1", "Channel 1", 6, 6, 310, 135);
            gbVibChan2 = Grp(tpVibration, "gbVibChan2", "Channel 2", 322, 6, 310, 135);
            gbVibChan3 = Grp(tpVibration, "gbVibChan3", "Channel 3", 6, 145, 310, 135);
            gbVibChan4 = Grp(tpVibration, "gbVibChan4", "Channel 4", 322, 145, 310, 135);
            cbVibChan1 = Chk(gbVibChan1, "cbVibChan1", "Enabled", 10, 18);
            label17 = Lbl(gbVibChan1, "label17", "Type", 10, 46);
            cbVibChanType1 = Cmb(gbVibChan1, "cbVibChanType1", 120, 43, fourTypes);
            label16 = Lbl(gbVibChan1, "label16", "Sample Count", 10, 74);
            spVibChanSampCount1 = Spin(gbVibChan1, "spVibChanSampCount1", 120, 71, 0, 16383, 1);
            label15 = Lbl(gbVibChan1, "label15", "Ratio", 10, 102);
            spVibChanRatio1 = Spin(gbVibChan1, "spVibChanRatio1", 120, 99, 0, 65535, 1);
            cbVibChan2 = Chk(gbVibChan2, "cbVibChan2", "Enabled", 10, 18);
            label18 = Lbl(gbVibChan2, "label18", "Type", 10, 46);
            cbVibChanType2 = Cmb(gbVibChan2, "cbVibChanType2", 120, 43, fourTypes);
            label19 = Lbl(gbVibChan2, "label19", "Sample Count", 10, 74);
            spVibChanSampCount2 = Spin(gbVibChan2, "spVibChanSampCount2", 120, 71, 0, 16383, 1);
            label20 = Lbl(gbVibChan2, "label20", "Ratio", 10, 102);
            spVibChanRatio2 = Spin(gbVibChan2, "spVibChanRatio2", 120, 99, 0, 65535, 1);
            cbVibChan3 = Chk(gbVibChan3, "cbVibChan3", "Enabled", 10, 18);
            label21 = Lbl(gbVibChan3, "label21", "Type", 10, 46);
            cbVibChanType3 = Cmb(gbVibChan3, "cbVibChanType3", 120, 43, fourTypes);
            label22 = Lbl(gbVibChan3, "label22", "Sample Count", 10, 74);
            spVibChanSampCount3 = Spin(gbVibChan3, "spVibChanSampCount3", 120, 71, 0, 16383, 1);
            label23 = Lbl(gbVibChan3, "label23", "Ratio", 10, 102);
            spVibChanRatio3 = Spin(gbVibChan3, "spVibChanRatio3", 120, 99, 0, 65535, 1);
            cbVibChan4 = Chk(gbVibChan4, "cbVibChan4", "Enabled", 10, 18);
            label24 = Lbl(gbVibChan4, "label24", "Type", 10, 46);
            cbVibChanType4 = Cmb(gbVibChan4, "cbVibChanType4", 120, 43, fourTypes);
            label25 = Lbl(gbVibChan4, "label25", "Sample Count", 10, 74);
            spVibChanSampCount4 = Spin(gbVibChan4, "spVibChanSampCount4", 120, 71, 0, 16383, 1);
            label26 = Lbl(gbVibChan4, "label26", "Ratio", 10, 102);
            spVibChanRatio4 = Spin(gbVibChan4, "spVibChanRatio4", 120, 99, 0, 65535, 1);

            tp420ma = Page("tp420ma", "4-20mA");
            groupBox2 = Grp(tp420ma, "groupBox2", "Loop Source", 12, 6, 200, 75);
            rb420Press = Place(groupBox2, new RadioButton(), "rb420Press", "Pressure", 10, 20, 150);
            rb420Temp = Place(groupBox2, new RadioButton(), "rb420Temp", "Temperature", 10, 44, 150);
            cbSmoothing = Chk(tp420ma, "cbSmoothing", "Smoothing", 230, 20);
            groupBox3 = Grp(tp420ma, "groupBox3", "Span", 12, 90, 300, 85);
            lbl4mASpan = Lbl(groupBox3, "lbl4mASpan", "4mA ()", 10, 25);
            seLoop4mA = Spin(groupBox3, "seLoop4mA", 130, 22, -1000000000, 1000000000, 0.1m);
            lbl20mASpan = Lbl(groupBox3, "lbl20mASpan", "20mA ()", 10, 53);
            seLoop20mA = Spin(groupBox3, "seLoop20mA", 130, 50, -1000000000, 1000000000, 0.1m);
            groupBox4 = Grp(tp420ma, "groupBox4", "Alarm", 12, 185, 300, 85);
            lbl420AlarmMin = Lbl(groupBox4, "lbl420AlarmMin", "Minimum ()", 10, 25);
            seAlarmMin = Spin(groupBox4, "seAlarmMin", 130, 22, -1000000000, 1000000000, 0.1m);
            lbl420AlarmMax = Lbl(groupBox4, "lbl420AlarmMax", "Maximum ()", 10, 53);
            seAlarmMax = Spin(groupBox4, "seAlarmMax", 130, 50, -1000000000, 1000000000, 0.1m);

            tpModbus = Page("tpModbus", "Modbus");
            label5 = Lbl(tpModbus, "label5", "Address", 12, 15);
            seModbusAdd = Spin(tpModbus, "seModbusAdd", 130, 12, 0, 255, 1);
            label1 = Lbl(tpModbus, "label1", "Baud", 12, 43);
            cbModbusBaud = Cmb(tpModbus, "cbModbusBaud", 130, 40, "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200");
            label2 = Lbl(tpModbus, "label2", "Long Order", 12, 71);
            cbModbusLongOrder = Cmb(tpModbus, "cbModbusLongOrder", 130, 68, FSKUnits.wordOrder);
            label3 = Lbl(tpModbus, "label3", "Word Order", 12, 99);
            cbModbusWordOrder = Cmb(tpModbus, "cbModbusWordOrder", 130, 96, FSKUnits.wordOrder);

            tpSample = Page("tpSample", "Sample Intervals");
            gICIntervalBindingSource = new BindingSource(components) { DataSource = typeof(GICConfig.GICInterval) };
            riMethod = new RepositoryItemComboBox();
            riMethod.Items.AddRange(new object[] { "Delta Time", "Delta Pressure", "Delta Temperature" });
            riMode = new RepositoryItemComboBox();
            riMode.Items.AddRange(new object[] { "Normal", "Power Save" });
            riEscape = new RepositoryItemComboBox();
            riEscape.Items.AddRange(new object[] { "Escape Off", "Pressure Less Than", "Pressure Greater Than", "Temperature Less Than", "Temperature Greater Than" });
            riPressureRatio = new RepositoryItemSpinEdit { MinValue = 0, MaxValue = 32767 };
            riNextInterval = new RepositoryItemSpinEdit { MinValue = 0, MaxValue = 255 };
            gcSample = new DevExpress.XtraGrid.GridControl { Name = "gcSample", Dock = DockStyle.Fill };
            gvSample = new DevExpress.XtraGrid.Views.Grid.GridView { Name = "gvSample", GridControl = gcSample };
            gcSample.MainView = gvSample;
            gcSample.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gvSample });
            gcSample.RepositoryItems.AddRange(new RepositoryItem[] { riMethod, riMode, riEscape, riPressureRatio, riNextInterval });
            gvSample.Columns.AddRange(new GridColumn[] {
                colInterval = Col(new GridColumn(), "colInterval", "Interval", "", 0, null),
                colmethod = Col(new GridColumn(), "colmethod", "Method", "method", 1, riMethod),
                colmode = Col(new GridColumn(), "colmode", "Mode", "mode", 2, riMode),
                colsampleRate = Col(new GridColumn(), "colsampleRate", "Sample Rate", "sampleRate", 3, null),
                colduration = Col(new GridColumn(), "colduration", "Duration", "duration", 4, null),
                coldeltaValue = Col(new GridColumn(), "coldeltaValue", "Delta Value", "deltaValue", 5, null),
                colpressureRatio = Col(new GridColumn(), "colpressureRatio", "Pressure Ratio", "pressureRatio", 6, riPressureRatio),
                colescape = Col(new GridColumn(), "colescape", "Escape", "escape", 7, riEscape),
                colescapeValue = Col(new GridColumn(), "colescapeValue", "Escape Value", "escapeValue", 8, null),
                colnextInterval = Col(new GridColumn(), "colnextInterval", "Next Interval", "nextInterval", 9, riNextInterval) });
            gcSample.DataSource = gICIntervalBindingSource;
            tpSample.Controls.Add(gcSample);

            barManager1 = new BarManager(components);
            bar1 = new Bar { BarName = "Tools", Text = "Tools", DockCol = 0, DockRow = 0, DockStyle = BarDockStyle.Top };
            bbtnDownloadConfig = new BarLargeButtonItem { Caption = "Read Configuration", Id = 0, Name = "bbtnDownloadConfig" };
            barLargeButtonItem1 = new BarLargeButtonItem { Caption = "Write Configuration", Id = 1, Name = "barLargeButtonItem1" };
            bbtnSaveConfig = new BarLargeButtonItem { Caption = "Save To File", Id = 2, Name = "bbtnSaveConfig" };
            bbtnLoadConfig = new BarLargeButtonItem { Caption = "Load From File", Id = 3, Name = "bbtnLoadConfig" };
            barDockControlTop = new BarDockControl { CausesValidation = false, Dock = DockStyle.Top, Size = new Size(640, 47) };
            barDockControlBottom = new BarDockControl { CausesValidation = false, Dock = DockStyle.Bottom };
            barDockControlLeft = new BarDockControl { CausesValidation = false, Dock = DockStyle.Left };
            barDockControlRight = new BarDockControl { CausesValidation = false, Dock = DockStyle.Right };
            barManager1.Bars.AddRange(new Bar[] { bar1 });
            barManager1.DockControls.Add(barDockControlTop);
            barManager1.DockControls.Add(barDockControlBottom);
            barManager1.DockControls.Add(barDockControlLeft);
            barManager1.DockControls.Add(barDockControlRight);
            barManager1.Form = this;
            barManager1.Items.AddRange(new BarItem[] { bbtnDownloadConfig, barLargeButtonItem1, bbtnSaveConfig, bbtnLoadConfig });
            barManager1.MaxItemId = 4;
            bar1.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
                new LinkPersistInfo(bbtnDownloadConfig), new LinkPersistInfo(barLargeButtonItem1),
                new LinkPersistInfo(bbtnSaveConfig), new LinkPersistInfo(bbtnLoadConfig) });

            // Handlers, found in both halves of the class.
            foreach (CheckBox cb in new CheckBox[] { cbMutliplexer, cbRealTimeClock, cbExpansionMem, cbMuxChan1Enabled, cbMuxChan2Enabled,
                cbMuxChan3Enabled, cbMuxChan4Enabled, cbVibChan1, cbVibChan2, cbVibChan3, cbVibChan4 })
                cb.CheckedChanged += new System.EventHandler(cbMuxChan1Enabled_CheckedChanged);
            foreach (Button btn in new Button[] { btnChangeCal1, btnChangeCal2, btnChangeCal3, btnChangeCal4 })
                btn.Click += new System.EventHandler(ChangeCalibration);
            cbTimeFormat.SelectedIndexChanged += new System.EventHandler(cbTimeFormat_SelectedIndexChanged);
            cbTemUnits.SelectedIndexChanged += new System.EventHandler(cbTemUnits_SelectedIndexChanged);
            cbPressureUnits.SelectedIndexChanged += new System.EventHandler(cbTemUnits_SelectedIndexChanged);
            rb420Temp.CheckedChanged += new System.EventHandler(rb420Temp_CheckedChanged);
            gvSample.CustomColumnDisplayText += new DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventHandler(gvSample_CustomColumnDisplayText);
            bbtnDownloadConfig.ItemClick += new ItemClickEventHandler(bbtnDownloadConfig_ItemClick);
            barLargeButtonItem1.ItemClick += new ItemClickEventHandler(barLargeButtonItem1_ItemClick);
            bbtnSaveConfig.ItemClick += new ItemClickEventHandler(bbtnSaveConfig_ItemClick);
            bbtnLoadConfig.ItemClick += new ItemClickEventHandler(bbtnLoadConfig_ItemClick);

            ClientSize = new Size(660, 520);
            Controls.Add(tabControl1);
            Controls.Add(barDockControlLeft);
            Controls.Add(barDockControlRight);
            Controls.Add(barDockControlBottom);
            Controls.Add(barDockControlTop);
            Name = "frmGICConfig";
            Text = "GIC-2000 Configuration";
            StartPosition = FormStartPosition.CenterParent;
            Load += new System.EventHandler(frmGICConfig_Load);
            FormClosing += new FormClosingEventHandler(frmGICConfig_FormClosing);
        }
    }
}

// frmGicConfig.Events.cs names this namespace in a using only.
namespace MELDARA.GaugeUI.GageViews { }
