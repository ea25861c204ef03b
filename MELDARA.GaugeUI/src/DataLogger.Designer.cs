namespace MELDARA.GaugeUI
{
	partial class DataLogger
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataLogger));
			DevExpress.Utils.SuperToolTip superToolTip7 = new DevExpress.Utils.SuperToolTip();
			DevExpress.Utils.ToolTipTitleItem toolTipTitleItem7 = new DevExpress.Utils.ToolTipTitleItem();
			DevExpress.Utils.ToolTipItem toolTipItem7 = new DevExpress.Utils.ToolTipItem();
			DevExpress.Utils.SuperToolTip superToolTip8 = new DevExpress.Utils.SuperToolTip();
			DevExpress.Utils.ToolTipTitleItem toolTipTitleItem8 = new DevExpress.Utils.ToolTipTitleItem();
			DevExpress.Utils.ToolTipItem toolTipItem8 = new DevExpress.Utils.ToolTipItem();
			DevExpress.Utils.SuperToolTip superToolTip12 = new DevExpress.Utils.SuperToolTip();
			DevExpress.Utils.ToolTipTitleItem toolTipTitleItem12 = new DevExpress.Utils.ToolTipTitleItem();
			DevExpress.Utils.ToolTipItem toolTipItem12 = new DevExpress.Utils.ToolTipItem();
			DevExpress.Utils.SuperToolTip superToolTip14 = new DevExpress.Utils.SuperToolTip();
			DevExpress.Utils.ToolTipTitleItem toolTipTitleItem15 = new DevExpress.Utils.ToolTipTitleItem();
			DevExpress.Utils.ToolTipItem toolTipItem15 = new DevExpress.Utils.ToolTipItem();
			DevExpress.Utils.SuperToolTip superToolTip15 = new DevExpress.Utils.SuperToolTip();
			DevExpress.Utils.ToolTipTitleItem toolTipTitleItem16 = new DevExpress.Utils.ToolTipTitleItem();
			DevExpress.Utils.ToolTipItem toolTipItem16 = new DevExpress.Utils.ToolTipItem();
			DevExpress.Utils.SuperToolTip superToolTip16 = new DevExpress.Utils.SuperToolTip();
			DevExpress.Utils.ToolTipTitleItem toolTipTitleItem17 = new DevExpress.Utils.ToolTipTitleItem();
			DevExpress.Utils.ToolTipItem toolTipItem17 = new DevExpress.Utils.ToolTipItem();
			System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Com1");
			System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Com2");
			System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Com3");
			System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Com4");
			System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("TCP/IP");
			System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Datalogger", new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3,
            treeNode4,
            treeNode5});
			this.barManager1 = new DevExpress.XtraBars.BarManager(this.components);
			this.bar1 = new DevExpress.XtraBars.Bar();
			this.bbtnSaveToDisk = new DevExpress.XtraBars.BarLargeButtonItem();
			this.bbtnLoadFromDisk = new DevExpress.XtraBars.BarLargeButtonItem();
			this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
			this.bbtnSendToUnit = new DevExpress.XtraBars.BarLargeButtonItem();
			this.bbtnSaveToFile = new DevExpress.XtraBars.BarLargeButtonItem();
			this.barEditItemConfigurations = new DevExpress.XtraBars.BarEditItem();
			this.repositoryItemLookUpEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
			this.bbtnClear = new DevExpress.XtraBars.BarLargeButtonItem();
			this.bbtnStartSave = new DevExpress.XtraBars.BarLargeButtonItem();
			this.bbtnStopSave = new DevExpress.XtraBars.BarLargeButtonItem();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.splitContainer2 = new System.Windows.Forms.SplitContainer();
			this.gcHeader = new DevExpress.XtraGrid.GridControl();
			this.gvHeader = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.gcMap = new DevExpress.XtraGrid.GridControl();
			this.gvMap = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.toolTipController1 = new DevExpress.Utils.ToolTipController(this.components);
			this.dataGridView1 = new System.Windows.Forms.DataGridView();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.addDeviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.removeDeviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemLookUpEdit1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
			this.splitContainer2.Panel1.SuspendLayout();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gcHeader)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gvHeader)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gcMap)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gvMap)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
			this.contextMenuStrip1.SuspendLayout();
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
            new DevExpress.XtraBars.LinkPersistInfo(this.bbtnSaveToDisk),
            new DevExpress.XtraBars.LinkPersistInfo(this.bbtnLoadFromDisk)});
			this.bar1.Text = "Tools";
			// 
			// bbtnSaveToDisk
			// 
			this.bbtnSaveToDisk.Caption = "Save To Disk";
			this.bbtnSaveToDisk.Id = 6;
			this.bbtnSaveToDisk.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnSaveToDisk.LargeGlyph")));
			this.bbtnSaveToDisk.Name = "bbtnSaveToDisk";
			toolTipTitleItem7.Text = "Save To Disk";
			toolTipItem7.LeftIndent = 6;
			toolTipItem7.Text = "Save this configuration to the hard drive.";
			superToolTip7.Items.Add(toolTipTitleItem7);
			superToolTip7.Items.Add(toolTipItem7);
			this.bbtnSaveToDisk.SuperTip = superToolTip7;
			this.bbtnSaveToDisk.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.bbtnSaveToDisk_ItemClick);
			// 
			// bbtnLoadFromDisk
			// 
			this.bbtnLoadFromDisk.Caption = "Load From Disk";
			this.bbtnLoadFromDisk.Id = 7;
			this.bbtnLoadFromDisk.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnLoadFromDisk.LargeGlyph")));
			this.bbtnLoadFromDisk.Name = "bbtnLoadFromDisk";
			toolTipTitleItem8.Text = "Load From Disk";
			toolTipItem8.LeftIndent = 6;
			toolTipItem8.Text = "Loads a saved configuration from the disk that then can be \"Sent To Unit\".";
			superToolTip8.Items.Add(toolTipTitleItem8);
			superToolTip8.Items.Add(toolTipItem8);
			this.bbtnLoadFromDisk.SuperTip = superToolTip8;
			this.bbtnLoadFromDisk.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
			// 
			// barDockControlTop
			// 
			this.barDockControlTop.CausesValidation = false;
			this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
			this.barDockControlTop.Margin = new System.Windows.Forms.Padding(4);
			this.barDockControlTop.Size = new System.Drawing.Size(1320, 62);
			// 
			// barDockControlBottom
			// 
			this.barDockControlBottom.CausesValidation = false;
			this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.barDockControlBottom.Location = new System.Drawing.Point(0, 791);
			this.barDockControlBottom.Margin = new System.Windows.Forms.Padding(4);
			this.barDockControlBottom.Size = new System.Drawing.Size(1320, 0);
			// 
			// barDockControlLeft
			// 
			this.barDockControlLeft.CausesValidation = false;
			this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.barDockControlLeft.Location = new System.Drawing.Point(0, 62);
			this.barDockControlLeft.Margin = new System.Windows.Forms.Padding(4);
			this.barDockControlLeft.Size = new System.Drawing.Size(0, 729);
			// 
			// barDockControlRight
			// 
			this.barDockControlRight.CausesValidation = false;
			this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.barDockControlRight.Location = new System.Drawing.Point(1320, 62);
			this.barDockControlRight.Margin = new System.Windows.Forms.Padding(4);
			this.barDockControlRight.Size = new System.Drawing.Size(0, 729);
			// 
			// bbtnSendToUnit
			// 
			this.bbtnSendToUnit.Caption = "Send To Unit";
			this.bbtnSendToUnit.Id = 0;
			this.bbtnSendToUnit.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnSendToUnit.LargeGlyph")));
			this.bbtnSendToUnit.Name = "bbtnSendToUnit";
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
			toolTipTitleItem12.Text = "Choose Configuration";
			toolTipItem12.LeftIndent = 6;
			toolTipItem12.Text = "Choose Configuration";
			superToolTip12.Items.Add(toolTipTitleItem12);
			superToolTip12.Items.Add(toolTipItem12);
			this.barEditItemConfigurations.SuperTip = superToolTip12;
			// 
			// repositoryItemLookUpEdit1
			// 
			this.repositoryItemLookUpEdit1.AutoHeight = false;
			this.repositoryItemLookUpEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.repositoryItemLookUpEdit1.Name = "repositoryItemLookUpEdit1";
			this.repositoryItemLookUpEdit1.NullText = "";
			// 
			// bbtnClear
			// 
			this.bbtnClear.Caption = "Clear Unit";
			this.bbtnClear.Glyph = ((System.Drawing.Image)(resources.GetObject("bbtnClear.Glyph")));
			this.bbtnClear.Id = 5;
			this.bbtnClear.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnClear.LargeGlyph")));
			this.bbtnClear.Name = "bbtnClear";
			toolTipTitleItem15.Text = "Clear Unit";
			toolTipItem15.LeftIndent = 6;
			toolTipItem15.Text = "Set sensor configuration to default.";
			superToolTip14.Items.Add(toolTipTitleItem15);
			superToolTip14.Items.Add(toolTipItem15);
			this.bbtnClear.SuperTip = superToolTip14;
			// 
			// bbtnStartSave
			// 
			this.bbtnStartSave.Caption = "Start Save";
			this.bbtnStartSave.Id = 8;
			this.bbtnStartSave.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnStartSave.LargeGlyph")));
			this.bbtnStartSave.Name = "bbtnStartSave";
			toolTipTitleItem16.Text = "Start Save";
			toolTipItem16.LeftIndent = 6;
			toolTipItem16.Text = "This will save all current Real-Time data and any new data recieved.";
			superToolTip15.Items.Add(toolTipTitleItem16);
			superToolTip15.Items.Add(toolTipItem16);
			this.bbtnStartSave.SuperTip = superToolTip15;
			// 
			// bbtnStopSave
			// 
			this.bbtnStopSave.Caption = "Stop Save";
			this.bbtnStopSave.Id = 9;
			this.bbtnStopSave.LargeGlyph = ((System.Drawing.Image)(resources.GetObject("bbtnStopSave.LargeGlyph")));
			this.bbtnStopSave.Name = "bbtnStopSave";
			toolTipTitleItem17.Text = "Stop Save";
			toolTipItem17.LeftIndent = 6;
			toolTipItem17.Text = "Stop saving of Real-Time data.";
			superToolTip16.Items.Add(toolTipTitleItem17);
			superToolTip16.Items.Add(toolTipItem17);
			this.bbtnStopSave.SuperTip = superToolTip16;
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 62);
			this.splitContainer1.Margin = new System.Windows.Forms.Padding(4);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.treeView1);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
			this.splitContainer1.Panel2.Controls.Add(this.dataGridView1);
			this.splitContainer1.Size = new System.Drawing.Size(1320, 729);
			this.splitContainer1.SplitterDistance = 200;
			this.splitContainer1.SplitterWidth = 5;
			this.splitContainer1.TabIndex = 4;
			// 
			// treeView1
			// 
			this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView1.HideSelection = false;
			this.treeView1.Location = new System.Drawing.Point(0, 0);
			this.treeView1.Margin = new System.Windows.Forms.Padding(4);
			this.treeView1.Name = "treeView1";
			treeNode1.Name = "Node1";
			treeNode1.Text = "Com1";
			treeNode2.Name = "Node2";
			treeNode2.Text = "Com2";
			treeNode3.Name = "Node3";
			treeNode3.Text = "Com3";
			treeNode4.Name = "Node4";
			treeNode4.Text = "Com4";
			treeNode5.Name = "Node5";
			treeNode5.Text = "TCP/IP";
			treeNode6.Name = "Node0";
			treeNode6.Text = "Datalogger";
			this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode6});
			this.treeView1.Size = new System.Drawing.Size(200, 729);
			this.treeView1.TabIndex = 0;
			this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
			this.treeView1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.treeView1_MouseMove);
			this.treeView1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeView1_MouseUp);
			// 
			// splitContainer2
			// 
			this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer2.Location = new System.Drawing.Point(0, 0);
			this.splitContainer2.Margin = new System.Windows.Forms.Padding(4);
			this.splitContainer2.Name = "splitContainer2";
			this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer2.Panel1
			// 
			this.splitContainer2.Panel1.Controls.Add(this.gcHeader);
			// 
			// splitContainer2.Panel2
			// 
			this.splitContainer2.Panel2.Controls.Add(this.gcMap);
			this.splitContainer2.Size = new System.Drawing.Size(1115, 729);
			this.splitContainer2.SplitterDistance = 267;
			this.splitContainer2.SplitterWidth = 5;
			this.splitContainer2.TabIndex = 1;
			// 
			// gcHeader
			// 
			this.gcHeader.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gcHeader.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
			this.gcHeader.Location = new System.Drawing.Point(0, 0);
			this.gcHeader.MainView = this.gvHeader;
			this.gcHeader.Margin = new System.Windows.Forms.Padding(4);
			this.gcHeader.MenuManager = this.barManager1;
			this.gcHeader.Name = "gcHeader";
			this.gcHeader.Size = new System.Drawing.Size(1115, 267);
			this.gcHeader.TabIndex = 0;
			this.gcHeader.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvHeader});
			// 
			// gvHeader
			// 
			this.gvHeader.GridControl = this.gcHeader;
			this.gvHeader.Name = "gvHeader";
			this.gvHeader.OptionsView.ShowGroupPanel = false;
			this.gvHeader.CustomDrawEmptyForeground += new DevExpress.XtraGrid.Views.Base.CustomDrawEventHandler(this.gvHeader_CustomDrawEmptyForeground);
			this.gvHeader.CustomRowFilter += new DevExpress.XtraGrid.Views.Base.RowFilterEventHandler(this.gvHeader_CustomRowFilter);
			// 
			// gcMap
			// 
			this.gcMap.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gcMap.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
			this.gcMap.Location = new System.Drawing.Point(0, 0);
			this.gcMap.MainView = this.gvMap;
			this.gcMap.Margin = new System.Windows.Forms.Padding(4);
			this.gcMap.MenuManager = this.barManager1;
			this.gcMap.Name = "gcMap";
			this.gcMap.Size = new System.Drawing.Size(1115, 457);
			this.gcMap.TabIndex = 1;
			this.gcMap.ToolTipController = this.toolTipController1;
			this.gcMap.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvMap});
			this.gcMap.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gcMap_MouseDown);
			// 
			// gvMap
			// 
			this.gvMap.GridControl = this.gcMap;
			this.gvMap.Name = "gvMap";
			this.gvMap.OptionsSelection.MultiSelect = true;
			this.gvMap.OptionsView.ShowGroupPanel = false;
			this.gvMap.CustomDrawEmptyForeground += new DevExpress.XtraGrid.Views.Base.CustomDrawEventHandler(this.gvHeader_CustomDrawEmptyForeground);
			// 
			// toolTipController1
			// 
			this.toolTipController1.GetActiveObjectInfo += new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler(this.toolTipController1_GetActiveObjectInfo);
			// 
			// dataGridView1
			// 
			this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGridView1.Location = new System.Drawing.Point(0, 0);
			this.dataGridView1.Margin = new System.Windows.Forms.Padding(4);
			this.dataGridView1.Name = "dataGridView1";
			this.dataGridView1.Size = new System.Drawing.Size(1115, 729);
			this.dataGridView1.TabIndex = 0;
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addDeviceToolStripMenuItem,
            this.removeDeviceToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(188, 56);
			// 
			// addDeviceToolStripMenuItem
			// 
			this.addDeviceToolStripMenuItem.Name = "addDeviceToolStripMenuItem";
			this.addDeviceToolStripMenuItem.Size = new System.Drawing.Size(187, 26);
			this.addDeviceToolStripMenuItem.Text = "Add Device";
			this.addDeviceToolStripMenuItem.Click += new System.EventHandler(this.addDeviceToolStripMenuItem_Click);
			// 
			// removeDeviceToolStripMenuItem
			// 
			this.removeDeviceToolStripMenuItem.Name = "removeDeviceToolStripMenuItem";
			this.removeDeviceToolStripMenuItem.Size = new System.Drawing.Size(187, 26);
			this.removeDeviceToolStripMenuItem.Text = "Remove Device";
			this.removeDeviceToolStripMenuItem.Click += new System.EventHandler(this.removeDeviceToolStripMenuItem_Click);
			// 
			// DataLogger
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1320, 791);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.barDockControlLeft);
			this.Controls.Add(this.barDockControlRight);
			this.Controls.Add(this.barDockControlBottom);
			this.Controls.Add(this.barDockControlTop);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "DataLogger";
			this.Text = "Data Pro";
			((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemLookUpEdit1)).EndInit();
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.splitContainer2.Panel1.ResumeLayout(false);
			this.splitContainer2.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
			this.splitContainer2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gcHeader)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gvHeader)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gcMap)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gvMap)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private DevExpress.XtraEditors.Repository.RepositoryItemSpinEdit spinControl;
		private DevExpress.XtraEditors.Repository.RepositoryItemComboBox combBoxControl;
        private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit lookUpEdit;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox comboBoxControlEnabler;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit roTextBox;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit textEdit;        
		private DevExpress.XtraBars.BarManager barManager1;
        private DevExpress.XtraBars.Bar bar1;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnSendToUnit;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnClear;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnSaveToDisk;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnLoadFromDisk;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnStartSave;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnStopSave;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraBars.BarLargeButtonItem bbtnSaveToFile;
        private DevExpress.XtraBars.BarEditItem barEditItemConfigurations;
        private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit repositoryItemLookUpEdit1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem addDeviceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removeDeviceToolStripMenuItem;
        private DevExpress.XtraGrid.GridControl gcHeader;
        private DevExpress.XtraGrid.Views.Grid.GridView gvHeader;
        private DevExpress.XtraGrid.GridControl gcMap;
        private DevExpress.XtraGrid.Views.Grid.GridView gvMap;
        
        private System.Collections.Generic.Dictionary<string, MELDARA.Common.MBMap> maps = new System.Collections.Generic.Dictionary<string, MELDARA.Common.MBMap>();
        private MELDARA.Common.MBMap currentMap = new MELDARA.Common.MBMap("", "", 0);
        private MELDARA.CommonUI.GridViewHelper gridviewHelper = new MELDARA.CommonUI.GridViewHelper();
        private string defualtDLMap = System.IO.Path.Combine(System.Environment.CurrentDirectory, @"configs\DataPro\DataPro.mbm");
        private string defaultDirectory = System.IO.Path.Combine(System.Environment.CurrentDirectory, @"configs\DataPro");

        private System.Collections.ArrayList dataLoggerParameters = new System.Collections.ArrayList();
        private DevExpress.Utils.ToolTipController toolTipController1;
        private System.Collections.ArrayList fouls = new System.Collections.ArrayList();
        private System.Windows.Forms.ToolTip toolTip1;

    }
}
