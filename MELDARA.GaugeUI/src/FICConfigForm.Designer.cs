namespace MELDARA.GaugeUI
{
    partial class FICConfigForm
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FICConfigForm));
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
            DevExpress.Utils.SuperToolTip superToolTip7 = new DevExpress.Utils.SuperToolTip();
            DevExpress.Utils.ToolTipTitleItem toolTipTitleItem7 = new DevExpress.Utils.ToolTipTitleItem();
            DevExpress.Utils.ToolTipItem toolTipItem7 = new DevExpress.Utils.ToolTipItem();
            DevExpress.Utils.SuperToolTip superToolTip8 = new DevExpress.Utils.SuperToolTip();
            DevExpress.Utils.ToolTipTitleItem toolTipTitleItem8 = new DevExpress.Utils.ToolTipTitleItem();
            DevExpress.Utils.ToolTipItem toolTipItem8 = new DevExpress.Utils.ToolTipItem();
            DevExpress.Utils.SuperToolTip superToolTip9 = new DevExpress.Utils.SuperToolTip();
            DevExpress.Utils.ToolTipTitleItem toolTipTitleItem9 = new DevExpress.Utils.ToolTipTitleItem();
            DevExpress.Utils.ToolTipItem toolTipItem9 = new DevExpress.Utils.ToolTipItem();
            DevExpress.Utils.SuperToolTip superToolTip10 = new DevExpress.Utils.SuperToolTip();
            DevExpress.Utils.ToolTipTitleItem toolTipTitleItem10 = new DevExpress.Utils.ToolTipTitleItem();
            DevExpress.Utils.ToolTipItem toolTipItem10 = new DevExpress.Utils.ToolTipItem();
            DevExpress.Utils.SuperToolTip superToolTip11 = new DevExpress.Utils.SuperToolTip();
            DevExpress.Utils.ToolTipTitleItem toolTipTitleItem11 = new DevExpress.Utils.ToolTipTitleItem();
            DevExpress.Utils.ToolTipItem toolTipItem11 = new DevExpress.Utils.ToolTipItem();
            DevExpress.Utils.SuperToolTip superToolTip12 = new DevExpress.Utils.SuperToolTip();
            DevExpress.Utils.ToolTipTitleItem toolTipTitleItem12 = new DevExpress.Utils.ToolTipTitleItem();
            DevExpress.Utils.ToolTipItem toolTipItem12 = new DevExpress.Utils.ToolTipItem();
            DevExpress.Utils.SuperToolTip superToolTip13 = new DevExpress.Utils.SuperToolTip();
            DevExpress.Utils.ToolTipTitleItem toolTipTitleItem13 = new DevExpress.Utils.ToolTipTitleItem();
            DevExpress.Utils.ToolTipItem toolTipItem13 = new DevExpress.Utils.ToolTipItem();
            this.barManager1 = new DevExpress.XtraBars.BarManager(this.components);
            this.bar1 = new DevExpress.XtraBars.Bar();
            this.bbtnSendToUnit = new DevExpress.XtraBars.BarLargeButtonItem();
            this.bbtnSendSensor = new DevExpress.XtraBars.BarLargeButtonItem();
            this.bbtnResetOEM = new DevExpress.XtraBars.BarLargeButtonItem();
            this.bbtnResetSurface = new DevExpress.XtraBars.BarLargeButtonItem();
            this.bbtnSync = new DevExpress.XtraBars.BarLargeButtonItem();
            this.bbtnUnSync = new DevExpress.XtraBars.BarLargeButtonItem();
            this.bbtnClearEEProm = new DevExpress.XtraBars.BarLargeButtonItem();
            this.bbtnSave = new DevExpress.XtraBars.BarLargeButtonItem();
            this.bbtnLoad = new DevExpress.XtraBars.BarLargeButtonItem();
            this.btnStartSave = new DevExpress.XtraBars.BarLargeButtonItem();
            this.btnStopSave = new DevExpress.XtraBars.BarLargeButtonItem();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.bbtnStartSave = new DevExpress.XtraBars.BarButtonItem();
            this.bbtnStopSave = new DevExpress.XtraBars.BarButtonItem();
            this.barLargeButtonItem1 = new DevExpress.XtraBars.BarLargeButtonItem();
            this.xtraTabControl1 = new DevExpress.XtraTab.XtraTabControl();
            this.tpFICConfig = new DevExpress.XtraTab.XtraTabPage();
            this.gcFICConfig = new DevExpress.XtraGrid.GridControl();
            this.gvFICConfig = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.tpSampleRate = new DevExpress.XtraTab.XtraTabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rgOnlys = new DevExpress.XtraEditors.RadioGroup();
            this.seSampelRate = new DevExpress.XtraEditors.SpinEdit();
            this.cbGauge = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.cbMode = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tpSensorConfig = new DevExpress.XtraTab.XtraTabPage();
            this.gcSensorConfig = new DevExpress.XtraGrid.GridControl();
            this.gvSensorConfig = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.tpOEMMap = new DevExpress.XtraTab.XtraTabPage();
            this.gcOEM = new DevExpress.XtraGrid.GridControl();
            this.gvOEM = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.dockPanel2 = new DevExpress.XtraBars.Docking.DockPanel();
            this.controlContainer1 = new DevExpress.XtraBars.Docking.ControlContainer();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabControl1)).BeginInit();
            this.xtraTabControl1.SuspendLayout();
            this.tpFICConfig.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gcFICConfig)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvFICConfig)).BeginInit();
            this.tpSampleRate.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.rgOnlys.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.seSampelRate.Properties)).BeginInit();
            this.tpSensorConfig.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gcSensorConfig)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvSensorConfig)).BeginInit();
            this.tpOEMMap.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gcOEM)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvOEM)).BeginInit();
            this.dockPanel2.SuspendLayout();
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
            this.bbtnSendSensor,
            this.bbtnResetOEM,
            this.bbtnResetSurface,
            this.bbtnSync,
            this.bbtnUnSync,
            this.bbtnClearEEProm,
            this.bbtnSave,
            this.bbtnLoad,
            this.bbtnStartSave,
            this.bbtnStopSave,
            this.barLargeButtonItem1,
            this.btnStartSave,
            this.btnStopSave});
            this.barManager1.MaxItemId = 18;
            // 
            // bar1
            // 
            this.bar1.BarName = "Tools";
            this.bar1.DockCol = 0;
            this.bar1.DockRow = 0;
            this.bar1.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.bar1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.bbtnSendToUnit),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbtnSendSensor),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbtnResetOEM),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbtnResetSurface),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbtnSync),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbtnUnSync),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbtnClearEEProm),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbtnSave),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbtnLoad),
            new DevExpress.XtraBars.LinkPersistInfo(this.btnStartSave),
            new DevExpress.XtraBars.LinkPersistInfo(this.btnStopSave)});
            this.bar1.Text = "Tools";
            // 
            // bbtnSendToUnit
            // 
            this.bbtnSendToUnit.Caption = "Send To Unit";
            this.bbtnSendToUnit.Id = 0;
            this.bbtnSendToUnit.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnSendToUnit.LargeGlyph")));
            this.bbtnSendToUnit.Name = "bbtnSendToUnit";
            toolTipTitleItem1.Text = "Send To Unit";
            toolTipItem1.LeftIndent = 6;
            toolTipItem1.Text = "This will send the FIC configuration and any Sensor configuration changes that have been made to the FIC.";
            superToolTip1.Items.Add(toolTipTitleItem1);
            superToolTip1.Items.Add(toolTipItem1);
            this.bbtnSendToUnit.SuperTip = superToolTip1;
            this.bbtnSendToUnit.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbtnSendToUnit_ItemClick);
            // 
            // bbtnSendSensor
            // 
            this.bbtnSendSensor.Caption = "Send Sensor Configuration";
            this.bbtnSendSensor.Id = 1;
            this.bbtnSendSensor.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnSendSensor.LargeGlyph")));
            this.bbtnSendSensor.Name = "bbtnSendSensor";
            superToolTip2.AllowHtmlText = DevExpress.Utils.DefaultBoolean.True;
            toolTipTitleItem2.Text = "Send Sensor Configuration";
            toolTipItem2.LeftIndent = 6;
            toolTipItem2.Text = "This sends <b>Only</b> the sensor address changes.";
            superToolTip2.Items.Add(toolTipTitleItem2);
            superToolTip2.Items.Add(toolTipItem2);
            this.bbtnSendSensor.SuperTip = superToolTip2;
            this.bbtnSendSensor.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbtnSendSensor_ItemClick);
            // 
            // bbtnResetOEM
            // 
            this.bbtnResetOEM.Caption = "Restore Factory Settings";
            this.bbtnResetOEM.Id = 2;
            this.bbtnResetOEM.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnResetOEM.LargeGlyph")));
            this.bbtnResetOEM.Name = "bbtnResetOEM";
            toolTipTitleItem3.Text = "Restore Factory Setting";
            toolTipItem3.LeftIndent = 6;
            toolTipItem3.Text = "This will set the FIC back to factory defaults";
            superToolTip3.Items.Add(toolTipTitleItem3);
            superToolTip3.Items.Add(toolTipItem3);
            this.bbtnResetOEM.SuperTip = superToolTip3;
            this.bbtnResetOEM.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbtnResetOEM_ItemClick);
            // 
            // bbtnResetSurface
            // 
            this.bbtnResetSurface.Caption = "Reboot FIC";
            this.bbtnResetSurface.Id = 5;
            this.bbtnResetSurface.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnResetSurface.LargeGlyph")));
            this.bbtnResetSurface.Name = "bbtnResetSurface";
            toolTipTitleItem4.Text = "Reboot Board";
            toolTipItem4.LeftIndent = 6;
            toolTipItem4.Text = "Sends a reboot command to the FIC.";
            superToolTip4.Items.Add(toolTipTitleItem4);
            superToolTip4.Items.Add(toolTipItem4);
            this.bbtnResetSurface.SuperTip = superToolTip4;
            this.bbtnResetSurface.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbtnResetSurface_ItemClick);
            // 
            // bbtnSync
            // 
            this.bbtnSync.Caption = "Sync'd";
            this.bbtnSync.Glyph = ((System.Drawing.Image)(resources.GetObject("bbtnSync.Glyph")));
            this.bbtnSync.Id = 6;
            this.bbtnSync.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnSync.LargeGlyph")));
            this.bbtnSync.Name = "bbtnSync";
            toolTipTitleItem5.Text = "Unsyncronize Sensor Control";
            toolTipItem5.LeftIndent = 6;
            toolTipItem5.Text = "This will clear any saved sensor control and upon FIC power cycle default settings will be used.";
            superToolTip5.Items.Add(toolTipTitleItem5);
            superToolTip5.Items.Add(toolTipItem5);
            this.bbtnSync.SuperTip = superToolTip5;
            this.bbtnSync.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbtnUnSync_ItemClick);
            // 
            // bbtnUnSync
            // 
            this.bbtnUnSync.Caption = "Not Sync'd";
            this.bbtnUnSync.Glyph = ((System.Drawing.Image)(resources.GetObject("bbtnUnSync.Glyph")));
            this.bbtnUnSync.Id = 7;
            this.bbtnUnSync.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnUnSync.LargeGlyph")));
            this.bbtnUnSync.Name = "bbtnUnSync";
            toolTipTitleItem6.Text = "Syncronize Sensor Control";
            toolTipItem6.LeftIndent = 6;
            toolTipItem6.Text = "Click here to syncronize sensor control. This will save the sensor control information into the memory of the FIC so that it will be retained after a power cycle.";
            superToolTip6.Items.Add(toolTipTitleItem6);
            superToolTip6.Items.Add(toolTipItem6);
            this.bbtnUnSync.SuperTip = superToolTip6;
            this.bbtnUnSync.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbtnUnSync_ItemClick);
            // 
            // bbtnClearEEProm
            // 
            this.bbtnClearEEProm.Caption = "Clear EEProm";
            this.bbtnClearEEProm.Id = 8;
            this.bbtnClearEEProm.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnClearEEProm.LargeGlyph")));
            this.bbtnClearEEProm.Name = "bbtnClearEEProm";
            toolTipTitleItem7.Text = "Clear EEProm";
            toolTipItem7.LeftIndent = 6;
            toolTipItem7.Text = "Clears any saved gauge configurations from the FIC";
            superToolTip7.Items.Add(toolTipTitleItem7);
            superToolTip7.Items.Add(toolTipItem7);
            this.bbtnClearEEProm.SuperTip = superToolTip7;
            this.bbtnClearEEProm.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbtnClearEEProm_ItemClick);
            // 
            // bbtnSave
            // 
            this.bbtnSave.Caption = "Save To Disk";
            this.bbtnSave.Id = 9;
            this.bbtnSave.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnSave.LargeGlyph")));
            this.bbtnSave.Name = "bbtnSave";
            toolTipTitleItem8.Text = "Save To Disk";
            toolTipItem8.LeftIndent = 6;
            toolTipItem8.Text = "Save current configuration setting (FIC Configuration & OEM Map) to the PC.";
            superToolTip8.Items.Add(toolTipTitleItem8);
            superToolTip8.Items.Add(toolTipItem8);
            this.bbtnSave.SuperTip = superToolTip8;
            this.bbtnSave.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbtnSave_ItemClick);
            // 
            // bbtnLoad
            // 
            this.bbtnLoad.Caption = "Load From Disk";
            this.bbtnLoad.Id = 10;
            this.bbtnLoad.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnLoad.LargeGlyph")));
            this.bbtnLoad.Name = "bbtnLoad";
            toolTipTitleItem9.Text = "Load Config";
            toolTipItem9.LeftIndent = 6;
            toolTipItem9.Text = "Load a configuration settings (FIC Configuration & OEM Map) file from the PC.";
            superToolTip9.Items.Add(toolTipTitleItem9);
            superToolTip9.Items.Add(toolTipItem9);
            this.bbtnLoad.SuperTip = superToolTip9;
            this.bbtnLoad.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbtnLoad_ItemClick);
            // 
            // btnStartSave
            // 
            this.btnStartSave.Caption = "Start Save";
            this.btnStartSave.Id = 16;
            this.btnStartSave.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("btnStartSave.LargeGlyph")));
            this.btnStartSave.Name = "btnStartSave";
            toolTipTitleItem10.Text = "Start Save";
            toolTipItem10.LeftIndent = 6;
            toolTipItem10.Text = "This will save all current Real-Time data and any new data recieved.";
            superToolTip10.Items.Add(toolTipTitleItem10);
            superToolTip10.Items.Add(toolTipItem10);
            this.btnStartSave.SuperTip = superToolTip10;
            this.btnStartSave.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnStartSave_ItemClick);
            // 
            // btnStopSave
            // 
            this.btnStopSave.Caption = "Stop Save";
            this.btnStopSave.Id = 17;
            this.btnStopSave.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("btnStopSave.LargeGlyph")));
            this.btnStopSave.Name = "btnStopSave";
            toolTipTitleItem11.Text = "Stop Save";
            toolTipItem11.LeftIndent = 6;
            toolTipItem11.Text = "Stop saving of Real-Time data.";
            superToolTip11.Items.Add(toolTipTitleItem11);
            superToolTip11.Items.Add(toolTipItem11);
            this.btnStopSave.SuperTip = superToolTip11;
            this.btnStopSave.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.btnStopSave_ItemClick);
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Size = new System.Drawing.Size(1063, 49);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 476);
            this.barDockControlBottom.Size = new System.Drawing.Size(1063, 0);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 49);
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 427);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(1063, 49);
            this.barDockControlRight.Size = new System.Drawing.Size(0, 427);
            // 
            // bbtnStartSave
            // 
            this.bbtnStartSave.Caption = "StartSave";
            this.bbtnStartSave.Glyph = ((System.Drawing.Image)(resources.GetObject("bbtnStartSave.Glyph")));
            this.bbtnStartSave.Id = 13;
            this.bbtnStartSave.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnStartSave.LargeGlyph")));
            this.bbtnStartSave.Name = "bbtnStartSave";
            toolTipTitleItem12.Text = "Start Save";
            toolTipItem12.LeftIndent = 6;
            toolTipItem12.Text = "This will save all avialbe Real-Time data and any new data recieved.";
            superToolTip12.Items.Add(toolTipTitleItem12);
            superToolTip12.Items.Add(toolTipItem12);
            this.bbtnStartSave.SuperTip = superToolTip12;
            // 
            // bbtnStopSave
            // 
            this.bbtnStopSave.Caption = "Stop Save";
            this.bbtnStopSave.Glyph = ((System.Drawing.Image)(resources.GetObject("bbtnStopSave.Glyph")));
            this.bbtnStopSave.Id = 14;
            this.bbtnStopSave.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnStopSave.LargeGlyph")));
            this.bbtnStopSave.Name = "bbtnStopSave";
            toolTipTitleItem13.Text = "Stop Save";
            toolTipItem13.LeftIndent = 6;
            toolTipItem13.Text = "This will stop the saving of Real-Time data.";
            superToolTip13.Items.Add(toolTipTitleItem13);
            superToolTip13.Items.Add(toolTipItem13);
            this.bbtnStopSave.SuperTip = superToolTip13;
            // 
            // barLargeButtonItem1
            // 
            this.barLargeButtonItem1.Caption = "Start Save";
            this.barLargeButtonItem1.Glyph = ((System.Drawing.Image)(resources.GetObject("barLargeButtonItem1.Glyph")));
            this.barLargeButtonItem1.Id = 15;
            this.barLargeButtonItem1.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("barLargeButtonItem1.LargeGlyph")));
            this.barLargeButtonItem1.Name = "barLargeButtonItem1";
            // 
            // xtraTabControl1
            // 
            this.xtraTabControl1.AppearancePage.HeaderDisabled.BackColor = System.Drawing.Color.Lime;
            this.xtraTabControl1.AppearancePage.HeaderDisabled.ForeColor = System.Drawing.Color.Black;
            this.xtraTabControl1.AppearancePage.HeaderDisabled.Options.UseBackColor = true;
            this.xtraTabControl1.AppearancePage.HeaderDisabled.Options.UseForeColor = true;
            this.xtraTabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xtraTabControl1.Location = new System.Drawing.Point(0, 49);
            this.xtraTabControl1.Name = "xtraTabControl1";
            this.xtraTabControl1.SelectedTabPage = this.tpFICConfig;
            this.xtraTabControl1.Size = new System.Drawing.Size(1063, 427);
            this.xtraTabControl1.TabIndex = 0;
            this.xtraTabControl1.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tpFICConfig,
            this.tpSampleRate,
            this.tpSensorConfig,
            this.tpOEMMap});
            this.xtraTabControl1.SelectedPageChanged += new DevExpress.XtraTab.TabPageChangedEventHandler(this.xtraTabControl1_SelectedPageChanged);
            // 
            // tpFICConfig
            // 
            this.tpFICConfig.Controls.Add(this.gcFICConfig);
            this.tpFICConfig.Name = "tpFICConfig";
            this.tpFICConfig.Size = new System.Drawing.Size(1057, 399);
            this.tpFICConfig.Text = "FIC Configuration";
            // 
            // gcFICConfig
            // 
            this.gcFICConfig.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gcFICConfig.Location = new System.Drawing.Point(0, 0);
            this.gcFICConfig.MainView = this.gvFICConfig;
            this.gcFICConfig.MenuManager = this.barManager1;
            this.gcFICConfig.Name = "gcFICConfig";
            this.gcFICConfig.Size = new System.Drawing.Size(1057, 399);
            this.gcFICConfig.TabIndex = 0;
            this.gcFICConfig.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvFICConfig});
            // 
            // gvFICConfig
            // 
            this.gvFICConfig.GridControl = this.gcFICConfig;
            this.gvFICConfig.Name = "gvFICConfig";
            this.gvFICConfig.OptionsView.ShowGroupPanel = false;
            this.gvFICConfig.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.gvFICConfig_ShowingEditor);
            // 
            // tpSampleRate
            // 
            this.tpSampleRate.Controls.Add(this.groupBox1);
            this.tpSampleRate.Name = "tpSampleRate";
            this.tpSampleRate.Size = new System.Drawing.Size(1057, 399);
            this.tpSampleRate.Text = "Sensor Control";
            this.tpSampleRate.Resize += new System.EventHandler(this.tpSampleRate_Resize);
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.Color.Transparent;
            this.groupBox1.Controls.Add(this.rgOnlys);
            this.groupBox1.Controls.Add(this.seSampelRate);
            this.groupBox1.Controls.Add(this.cbGauge);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.cbMode);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Location = new System.Drawing.Point(207, 57);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(317, 178);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            // 
            // rgOnlys
            // 
            this.rgOnlys.Enabled = false;
            this.rgOnlys.Location = new System.Drawing.Point(81, 107);
            this.rgOnlys.MenuManager = this.barManager1;
            this.rgOnlys.Name = "rgOnlys";
            this.rgOnlys.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 12F);
            this.rgOnlys.Properties.Appearance.Options.UseFont = true;
            this.rgOnlys.Properties.Columns = 1;
            this.rgOnlys.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem("temp", "Temperature Only"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem("Press", "Pressure Only")});
            this.rgOnlys.Size = new System.Drawing.Size(172, 50);
            this.rgOnlys.TabIndex = 13;
            // 
            // seSampelRate
            // 
            this.seSampelRate.EditValue = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.seSampelRate.Location = new System.Drawing.Point(171, 77);
            this.seSampelRate.MenuManager = this.barManager1;
            this.seSampelRate.Name = "seSampelRate";
            this.seSampelRate.Properties.Appearance.Font = new System.Drawing.Font("Arial", 12F);
            this.seSampelRate.Properties.Appearance.Options.UseFont = true;
            this.seSampelRate.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.seSampelRate.Size = new System.Drawing.Size(121, 24);
            this.seSampelRate.TabIndex = 12;
            this.seSampelRate.ValueChanged += new System.EventHandler(this.seSampelRate_ValueChanged);
            // 
            // cbGauge
            // 
            this.cbGauge.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbGauge.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbGauge.FormattingEnabled = true;
            this.cbGauge.Location = new System.Drawing.Point(171, 11);
            this.cbGauge.Name = "cbGauge";
            this.cbGauge.Size = new System.Drawing.Size(121, 26);
            this.cbGauge.TabIndex = 7;
            this.cbGauge.SelectedIndexChanged += new System.EventHandler(this.cbGauge_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(55, 14);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(110, 18);
            this.label4.TabIndex = 6;
            this.label4.Text = "Select Sensor:";
            // 
            // cbMode
            // 
            this.cbMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMode.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbMode.FormattingEnabled = true;
            this.cbMode.Items.AddRange(new object[] {
            "Normal T/P",
            "Fast Mode"});
            this.cbMode.Location = new System.Drawing.Point(171, 43);
            this.cbMode.Name = "cbMode";
            this.cbMode.Size = new System.Drawing.Size(121, 26);
            this.cbMode.TabIndex = 1;
            this.cbMode.SelectedIndexChanged += new System.EventHandler(this.cbMode_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(65, 46);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 18);
            this.label1.TabIndex = 0;
            this.label1.Text = "Select Mode:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(13, 78);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(156, 18);
            this.label2.TabIndex = 4;
            this.label2.Text = "Sample Period (sec):";
            // 
            // tpSensorConfig
            // 
            this.tpSensorConfig.Controls.Add(this.gcSensorConfig);
            this.tpSensorConfig.Name = "tpSensorConfig";
            this.tpSensorConfig.Size = new System.Drawing.Size(1057, 399);
            this.tpSensorConfig.Text = "Sensor Configuration";
            // 
            // gcSensorConfig
            // 
            this.gcSensorConfig.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gcSensorConfig.Location = new System.Drawing.Point(0, 0);
            this.gcSensorConfig.MainView = this.gvSensorConfig;
            this.gcSensorConfig.MenuManager = this.barManager1;
            this.gcSensorConfig.Name = "gcSensorConfig";
            this.gcSensorConfig.Size = new System.Drawing.Size(1057, 399);
            this.gcSensorConfig.TabIndex = 0;
            this.gcSensorConfig.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvSensorConfig});
            // 
            // gvSensorConfig
            // 
            this.gvSensorConfig.GridControl = this.gcSensorConfig;
            this.gvSensorConfig.Name = "gvSensorConfig";
            this.gvSensorConfig.OptionsView.ShowGroupPanel = false;
            // 
            // tpOEMMap
            // 
            this.tpOEMMap.Controls.Add(this.gcOEM);
            this.tpOEMMap.Name = "tpOEMMap";
            this.tpOEMMap.Size = new System.Drawing.Size(1057, 399);
            this.tpOEMMap.Text = "OEMMap";
            // 
            // gcOEM
            // 
            this.gcOEM.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gcOEM.Location = new System.Drawing.Point(0, 0);
            this.gcOEM.MainView = this.gvOEM;
            this.gcOEM.MenuManager = this.barManager1;
            this.gcOEM.Name = "gcOEM";
            this.gcOEM.Size = new System.Drawing.Size(1057, 399);
            this.gcOEM.TabIndex = 0;
            this.gcOEM.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvOEM});
            // 
            // gvOEM
            // 
            this.gvOEM.GridControl = this.gcOEM;
            this.gvOEM.Name = "gvOEM";
            this.gvOEM.OptionsView.ShowGroupPanel = false;
            // 
            // dockPanel2
            // 
            this.dockPanel2.Controls.Add(this.controlContainer1);
            this.dockPanel2.Dock = DevExpress.XtraBars.Docking.DockingStyle.Float;
            this.dockPanel2.FloatLocation = new System.Drawing.Point(276, 232);
            this.dockPanel2.ID = new System.Guid("c86905cc-feb2-4ed3-aa23-c9ee1a2a2461");
            this.dockPanel2.Location = new System.Drawing.Point(0, 0);
            this.dockPanel2.Name = "dockPanel2";
            this.dockPanel2.OriginalSize = new System.Drawing.Size(200, 200);
            this.dockPanel2.Size = new System.Drawing.Size(200, 200);
            this.dockPanel2.Text = "dockPanel1";
            // 
            // controlContainer1
            // 
            this.controlContainer1.Location = new System.Drawing.Point(3, 22);
            this.controlContainer1.Name = "controlContainer1";
            this.controlContainer1.Size = new System.Drawing.Size(194, 175);
            this.controlContainer1.TabIndex = 0;
            // 
            // FICConfigForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1063, 476);
            this.Controls.Add(this.xtraTabControl1);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FICConfigForm";
            this.Text = "FIC Config Form";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FICConfigForm_FormClosing);
            this.Load += new System.EventHandler(this.FICConfigForm_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FICConfigForm_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabControl1)).EndInit();
            this.xtraTabControl1.ResumeLayout(false);
            this.tpFICConfig.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gcFICConfig)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvFICConfig)).EndInit();
            this.tpSampleRate.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.rgOnlys.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.seSampelRate.Properties)).EndInit();
            this.tpSensorConfig.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gcSensorConfig)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvSensorConfig)).EndInit();
            this.tpOEMMap.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gcOEM)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvOEM)).EndInit();
            this.dockPanel2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private DevExpress.XtraBars.BarManager barManager1;
        private DevExpress.XtraBars.Bar bar1;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraTab.XtraTabControl xtraTabControl1;
        private DevExpress.XtraTab.XtraTabPage tpFICConfig;
        private DevExpress.XtraGrid.GridControl gcFICConfig;
        private DevExpress.XtraGrid.Views.Grid.GridView gvFICConfig;
        private DevExpress.XtraTab.XtraTabPage tpSensorConfig;
        private DevExpress.XtraGrid.GridControl gcSensorConfig;
        private DevExpress.XtraGrid.Views.Grid.GridView gvSensorConfig;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnSendToUnit;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnSendSensor;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnResetOEM;
        private DevExpress.XtraTab.XtraTabPage tpOEMMap;
        private DevExpress.XtraBars.Docking.DockPanel dockPanel2;
        private DevExpress.XtraBars.Docking.ControlContainer controlContainer1;
        private DevExpress.XtraTab.XtraTabPage tpSampleRate;
        private System.Windows.Forms.ComboBox cbMode;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox1;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnResetSurface;
        private System.Windows.Forms.ComboBox cbGauge;
        private System.Windows.Forms.Label label4;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnSync;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnUnSync;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnClearEEProm;
        private DevExpress.XtraEditors.SpinEdit seSampelRate;
        private DevExpress.XtraGrid.GridControl gcOEM;
        private DevExpress.XtraGrid.Views.Grid.GridView gvOEM;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnSave;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnLoad;
        private DevExpress.XtraEditors.RadioGroup rgOnlys;
        private DevExpress.XtraBars.BarLargeButtonItem btnStartSave;
        private DevExpress.XtraBars.BarLargeButtonItem btnStopSave;
        private DevExpress.XtraBars.BarButtonItem bbtnStartSave;
        private DevExpress.XtraBars.BarButtonItem bbtnStopSave;
        private DevExpress.XtraBars.BarLargeButtonItem barLargeButtonItem1;
    }
}
