/*
 * Reads an FIC board's configuration through an FSKGaugeIO connection and shows it in four tabs:
 * board parameters, sensor control (mode and sample period), sensor Modbus addresses and the OEM
 * register map. The form lets the user edit these and writes them back to the board. Each device
 * operation follows one pattern: set currentMode, call ShowProgressForm, whose modal ProgressBox
 * calls back into progressMeterStart to start the matching io operation, and then reset the mode
 * to None. Most write operations end with ClearAll, which reconnects at the board's configured
 * Modbus address and baud, downloads the configuration again and refills every grid. Edited cells
 * are copied back into io.boards[0] by ReadGrids and readoemView before an upload. Per-gauge
 * real-time tabs are added by tabUpdate, fed by portUpdate and removed by StopRealTime.
 */
using MELDARA.Common;
using MELDARA.CommonUI;
using MELDARA.Gauge;
using MELDARA.GaugeUI;
using DevExpress.XtraEditors.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace MELDARA.GaugeUI
{
    public partial class FICConfigForm : Form, IProgressMeter
    {
        /// <summary>
        /// Shared grid helper. It supplies the font used by the labels and combo drop-downs, grid
        /// styling, lookup of a row by the start of its Parameter text, and saving and loading of
        /// grid contents.
        /// </summary>
        GridViewHelper dwGridView = new GridViewHelper();
        /// <summary>
        /// Connection to the board. Load and ClearAll replace it with a new instance built on the
        /// old one's port, so a caller must assign an io with a usable port before the form loads.
        /// </summary>
        public FSKGaugeIO io;
        /// <summary>
        /// The ProgressBox from the latest ShowProgressForm call. progressMeterUpdate forwards
        /// progress, error and close events to it.
        /// </summary>
        private ProgressBox pb;
        /// <summary>
        /// Chooses the operation that progressMeterStart starts. It starts as Download, so the
        /// first ShowProgressForm call, made in Load, reads the board's configuration.
        /// </summary>
        private Modes currentMode = Modes.Download;
        /// <summary>
        /// Shared grid editor, recreated by InitRepositoryItems each time customRowCellEdit runs.
        /// Each cell therefore starts with an empty item list before its own choices are added.
        /// </summary>
        RepositoryItemComboBox comboBoxControl;
        /// <summary>
        /// Shared spin editor, recreated per cell like comboBoxControl. Its range and step are then
        /// set for the row and column being edited.
        /// </summary>
        RepositoryItemSpinEdit spinControl;
        /// <summary>
        /// mapsFouled is set by oemBaseChanged when two register ranges overlap. oemMapFouled is
        /// set by recaclulateOEMAddresses when two OEM rows share a non-zero order. Either flag
        /// makes Send To Unit show a message instead of uploading.
        /// </summary>
        bool mapsFouled = false, oemMapFouled = false;
        /// <summary>
        /// Set while recaclulateOEMAddresses runs. A second call waits on it for a short time and
        /// gives up if it is still set.
        /// </summary>
        bool inRecalcRegMap = false;
        /// <summary>
        /// Address a sensor row held before its Address cell was edited.
        /// gvSensorConfig_CellValueChanged gives this address to the row that held the new one.
        /// </summary>
        int lastOrder = 0;
        /// <summary>
        /// Names the last overlapping pair of register maps found by oemBaseChanged. Send To Unit
        /// shows it again when it refuses to upload.
        /// </summary>
        String msg = "";
        /// <summary>
        /// Set only by setAdmin. When true, a configuration file saved from other firmware can be
        /// loaded after confirmation.
        /// </summary>
        bool bolAdmin = false;
        /// <summary>
        /// Set when the progress box reports an error. Load then skips filling the grids and
        /// reports a load error.
        /// </summary>
        public bool closeMe = false;
        /// <summary>
        /// Source of the shown configuration, either "FIC" after a download or the message returned
        /// when a file is loaded. SetFormText puts it in the title.
        /// </summary>
        string loadedFrom = "";
        string lastDirectory = "";
        /// <summary>
        /// Operations that progressMeterStart dispatches on. ShowProgressForm is always called with
        /// one of these set, and the mode is set back to None afterwards.
        /// </summary>
        private enum Modes
        {
            ChanMod,
            Download,
            Upload,
            Erase,
            None,
            Reset,
            Restart,
            SampleRate,
            ToggleSync,
            ClearEEProm
        }
        /// <summary>
        /// Lets StartRealTime run tabUpdate on the UI thread through Invoke.
        /// </summary>
        private delegate void UpdateTabDelegate(int mode);
        /// <summary>
        /// Only builds the designer controls. Reading the board waits until Load, because io is
        /// assigned by the caller after construction.
        /// </summary>
        public FICConfigForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Spin defaults are 1 to 255 in whole steps, which is the range used for the Modbus Slave
        /// ID row. The text box of both editors is hidden, so a value can only come from the spin
        /// buttons or the drop-down list.
        /// </summary>
        private void InitRepositoryItems()
        {
            spinControl = new RepositoryItemSpinEdit() { MaxValue = 255, MinValue = 1, Increment = 1, IsFloatValue = false,TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor};
            comboBoxControl = new RepositoryItemComboBox() { AppearanceDropDown = { Font = dwGridView._font, TextOptions = { HAlignment = DevExpress.Utils.HorzAlignment.Center } },TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor };

        }
        /// <summary>
        /// Builds a one-row-per-parameter table from io.boards[0]. The Parameter text in column 0
        /// is the key that ReadGrids, customRowCellEdit, autoVoltChanged and
        /// gvFICConfig_ShowingEditor match on, so renaming a row breaks the round trip. Firmware
        /// Revision must stay first, because bbtnLoad_ItemClick compares row 0 with a loaded file.
        /// The ReadOnly column is read by gvFICConfig_ShowingEditor to block editing.
        /// </summary>
        private void FillSurfaceGrid()
        {
            DataTable dt = new DataTable() { TableName = "Surface" };
            dt.Columns.Add("Parameter", typeof(string));
            dt.Columns.Add("Setting", typeof(string));
            dt.Columns.Add("Units", typeof(string));
            dt.Columns.Add("Decimals", typeof(string));
            dt.Columns.Add("ReadOnly", typeof(bool));

            DataRow dr1 = dt.NewRow();
            dr1[0] = "Firmware Revision";
            dr1[1] = io.boards[0].firmwareRev;
            dr1["ReadOnly"] = true;
            dt.Rows.Add(dr1);

            dr1 = dt.NewRow();
            dr1[0] = "Modbus Slave ID";
            // modbusConfig packs the slave ID in the high byte and the baud index plus one in the
            // low byte. For example, 0x0503 gives slave ID 5 and modbusBaud[2].
            dr1[1] = (io.boards[0].modbusConfig >> 8);
            dt.Rows.Add(dr1);

            dr1 = dt.NewRow();
            dr1[0] = "Modbus Baud";
            // The low byte is one-based, so it is reduced by one before indexing. A low byte of 0
            // gives index -1 and throws.
            dr1[1] = (FSKUnits.modbusBaud[(io.boards[0].modbusConfig & 0xFF)-1]);
            dt.Rows.Add(dr1);

            dr1 = dt.NewRow();
            // The label shows the range from base to base+266. oemBaseChanged rebuilds it with the
            // same offsets, and ReadGrids finds the row by the text before the range, so the
            // numbers in the label may change freely.
            dr1[0] = "Holding Registers (" + io.boards[0].holdingRegisterBase + " - " + (io.boards[0].holdingRegisterBase + 266) + ")";
            dr1[1] = io.boards[0].holdingRegisterBase;
            dr1["ReadOnly"] = true;
            dt.Rows.Add(dr1);

            dr1 = dt.NewRow();
            dr1[0] = "Static Registers (" + io.boards[0].staticRegisterBase + " - " + (io.boards[0].staticRegisterBase + 451) + ")";
            dr1[1] = io.boards[0].staticRegisterBase;
            dr1["ReadOnly"] = true;
            dt.Rows.Add(dr1);

            dr1 = dt.NewRow();
            dr1[0] = "OEM Registers (" + io.boards[0].oemRegisterBase + " - " + (io.boards[0].oemRegisterBase + 83) + ")";
            dr1[1] = io.boards[0].oemRegisterBase;
            dt.Rows.Add(dr1);

            dr1 = dt.NewRow();
            dr1[0] = "OEM Register Word Order";
            // oemWordOrder is an index into FSKUnits.wordOrder. ReadGrids turns the chosen text
            // back into that index.
            dr1[1] = FSKUnits.wordOrder[io.boards[0].oemWordOrder];
            dt.Rows.Add(dr1);

            dr1 = dt.NewRow();
            dr1[0] = "Auto Volt";
            dr1[1] = (io.boards[0].AutoVolt?"On":"Off");
            dt.Rows.Add(dr1);

            dr1 = dt.NewRow();
            dr1[0] = "Line Setting";
            //if autovolt is on it will use the set default
            dr1[1] = Math.Round(io.boards[0].lineVolt,2);
            dr1[2] = "V";
            // Line Setting is read-only while AutoVolt is on, and Signal Setting below is
            // read-only while it is off, so only one of the two can be edited at a time.
            // autoVoltChanged flips both flags when the Auto Volt cell changes.
            if (io.boards[0].AutoVolt)
            {
                dr1["ReadOnly"] = true;
            }
            dt.Rows.Add(dr1);

            dr1 = dt.NewRow();
            dr1[0] = "Com Setting";
            dr1[1] = Math.Round(io.boards[0].comVolt, 2);
            dr1[2] = "V";
            dt.Rows.Add(dr1);

            dr1 = dt.NewRow();
            dr1[0] = "Signal Setting";
            dr1[1] = Math.Round(io.boards[0].sigTarget, 2);
            dr1[2] = "mA";
            if(!io.boards[0].AutoVolt)
            {
                dr1["ReadOnly"] = true;
            }
            dt.Rows.Add(dr1);

            dr1 = dt.NewRow();
            // The three unit rows leave Setting empty and use the Units and Decimals columns.
            // These hold text from FSKUnits, which ReadGrids turns back into indexes.
            dr1[0] = "Temperature Units";
            dr1["Units"] = FSKUnits.temperatureUnits[io.boards[0].tempUnits];
            dr1["Decimals"] = FSKUnits.surfaceDecimals[io.boards[0].tempDecPl];
            dt.Rows.Add(dr1);

            dr1 = dt.NewRow();
            dr1[0] = "Pressure Units";
            dr1["Units"] = FSKUnits.pressureUnits[io.boards[0].pressUnits];
            dr1["Decimals"] = FSKUnits.surfaceDecimals[io.boards[0].pressDecPl];
            dt.Rows.Add(dr1);

            dr1 = dt.NewRow();
            dr1[0] = "Vibration Units";
            dr1["Units"] = FSKUnits.vibrationUnits[io.boards[0].vibUnits];
            dr1["Decimals"] = FSKUnits.surfaceDecimals[io.boards[0].vibDecPl];
            dt.Rows.Add(dr1);

            // Clearing the source first makes the grid drop the old table's columns before
            // PopulateColumns builds columns for the new table.
            gcFICConfig.DataSource = null;
            gcFICConfig.DataSource = dt;
            gvFICConfig.PopulateColumns();

            dwGridView.configureGridView(gvFICConfig,true, 10);
            // Removing before adding keeps a single subscription when the grid is filled again
            // after ClearAll or a reboot.
            gvFICConfig.CustomRowCellEdit -= customRowCellEdit;
            gvFICConfig.CustomRowCellEdit += customRowCellEdit;
        }
        /// <summary>
        /// Builds one row for each address from 32 to 48, 17 rows in all, so row handle i holds
        /// address 32+i. Each row takes its serial and type from the first ram channel at that
        /// address, and rows with no channel keep an empty serial. OldAddress keeps the board's
        /// current address, so bbtnSendSensor can send only the rows whose Address changed.
        /// </summary>
        private void FillSensorGrid()
        {
            DataTable dt = new DataTable("Sensor");
            dt.Columns.Add("Address", typeof(string));
            dt.Columns.Add("Serial Number", typeof(string));
            dt.Columns.Add("Sensor Type", typeof(string));
            dt.Columns.Add("OldAddress", typeof(string));
            dt.Columns.Add("ReadOnly", typeof(bool));

            for (int i = 32; i <= 48; i++)
            {
                DataRow dr1 = dt.NewRow();
                dr1[0] = i;
                foreach (FSKChannel fchan in io.boards[0].ramChannels)
                {
                    if (fchan.addr == i)
                    {
                        dr1[1] = fchan.serial;
                        // toolType is one-based into FSKUnits.sensorTypes, and 0 marks a disabled
                        // sensor. For example, toolType 2 shows sensorTypes[1].
                        if (fchan.toolType > 0)
                        {
                            dr1[2] = FSKUnits.sensorTypes[fchan.toolType - 1];
                        }
                        else
                        {
                            dr1[2] = "Disabled";
                        }
                        dr1[3] = fchan.addr;
                        break;
                    }
                }

                dt.Rows.Add(dr1);
            }
            gcSensorConfig.DataSource = null;
            gcSensorConfig.DataSource = dt;
            gvSensorConfig.PopulateColumns();

            dwGridView.configureGridView(gvSensorConfig,true, 10);
            gvSensorConfig.CustomRowCellEdit -= customRowCellEdit;
            gvSensorConfig.CustomRowCellEdit += customRowCellEdit;
            gvSensorConfig.CellValueChanged -= gvSensorConfig_CellValueChanged;
            gvSensorConfig.CellValueChanged += gvSensorConfig_CellValueChanged;
            gvSensorConfig.Columns["Address"].AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
        }
        /// <summary>
        /// Copies the FIC grid back into io.boards[0] and, unless the board is in NoGaugeMode, the
        /// OEM grid as well. PostEditor first commits a value still held in an open editor, which
        /// would otherwise be lost.
        /// </summary>
        private void ReadGrids()
        {
            gvFICConfig.PostEditor();
            for (int i = 0; i < gvFICConfig.DataRowCount; i++)
            {
                DataRowView r1 = (DataRowView)gvFICConfig.GetRow(i);
                switch (r1["Parameter"].ToString())
                {
                    case "Modbus Slave ID":
                        // This row overwrites all of modbusConfig and clears the baud byte, and
                        // the Modbus Baud row then ORs its index in. This relies on
                        // FillSurfaceGrid placing Slave ID before Baud. For example, ID 5 and baud
                        // index 2 give 5<<8 | 3 = 0x0503.
                        io.boards[0].modbusConfig = Convert.ToByte(r1["Setting"].ToString()) << 8;
                        break;
                    case "Modbus Baud":
                        io.boards[0].modbusConfig |= (FSKUnits.GetByteIndex(FSKUnits.modbusBaud, r1["Setting"].ToString()))+1;
                        break;
                    case "OEM Register Word Order":
                        io.boards[0].oemWordOrder = (FSKUnits.GetByteIndex(FSKUnits.wordOrder, r1["Setting"].ToString()));
                        break;
                    case "Auto Volt":
                        // Writes AutoVoltRam, not AutoVolt, which FillSurfaceGrid reads. "On"
                        // gives true and any other text gives false.
                        io.boards[0].AutoVoltRam = (r1["Setting"].ToString() == "On" ? 1 : 0) == 1 ? true : false;
                        break;
                    case "Line Setting":
                        io.boards[0].lineVolt = Convert.ToDouble(r1["Setting"]);
                        break;
                    case "Com Setting":
                        io.boards[0].comVolt = Convert.ToDouble(r1["Setting"]);
                        break;
                    case "Signal Setting":
                        io.boards[0].sigTarget = Convert.ToDouble(r1["Setting"]);
                        break;
                    case "Temperature Units":
                        io.boards[0].tempUnits = (FSKUnits.GetByteIndex(FSKUnits.temperatureUnits, r1["Units"].ToString()));
                        io.boards[0].tempDecPl = (FSKUnits.GetByteIndex(FSKUnits.surfaceDecimals, r1["Decimals"].ToString()));
                        break;
                    case "Pressure Units":
                        io.boards[0].pressUnits = (FSKUnits.GetByteIndex(FSKUnits.pressureUnits, r1["Units"].ToString()));
                        io.boards[0].pressDecPl = (FSKUnits.GetByteIndex(FSKUnits.surfaceDecimals, r1["Decimals"].ToString()));
                        break;
                    case "Vibration Units":
                        io.boards[0].vibUnits = (FSKUnits.GetByteIndex(FSKUnits.vibrationUnits, r1["Units"].ToString()));
                        io.boards[0].vibDecPl = (FSKUnits.GetByteIndex(FSKUnits.surfaceDecimals, r1["Decimals"].ToString()));
                        break;
                    default:
                        // Register rows are matched by the text before the range, because the
                        // range in the label changes with the base.
                        if (r1["Parameter"].ToString().Contains("OEM Registers ("))
                        { io.boards[0].oemRegisterBase = Convert.ToInt32(r1["Setting"]); }
                        else if (r1["Parameter"].ToString().Contains("Holding Registers ("))
                        { io.boards[0].holdingRegisterBase = Convert.ToInt32(r1["Setting"]); }
                        else if (r1["Parameter"].ToString().Contains("Static Registers ("))
                        { io.boards[0].staticRegisterBase = Convert.ToInt32(r1["Setting"]); }
                        break;
                }
            }
            // The global units and decimals are pushed into every loud entry of matching type
            // first. readoemView then runs and overwrites them from the OEM grid, so for rows it
            // writes, the OEM grid's values win.
            if (!io.boards[0].NoGaugeMode)
            {
                foreach (FSKChannel f1 in io.boards[0].ramChannels)
                {
                    foreach (OEMLoud ol1 in f1.loud)
                    {
                        switch (ol1.type)
                        {
                            case OEMLoudType.Temperature:
                                ol1.units = io.boards[0].tempUnits;
                                ol1.dec = io.boards[0].tempDecPl;
                                break;
                            case OEMLoudType.Press_0_1:
                                ol1.units = io.boards[0].pressUnits;
                                ol1.dec = io.boards[0].pressDecPl;
                                break;
                            case OEMLoudType.Vibration:
                                ol1.units = io.boards[0].vibUnits;
                                ol1.dec = io.boards[0].vibDecPl;
                                break;
                        }
                    }
                }
                readoemView();
            }
        }
        /// <summary>
        /// Called by the ProgressBox through IProgressMeter once it is shown. Real-time reading
        /// stops first so its traffic does not mix with the operation. progressMeterUpdate is
        /// subscribed to both the port and io, removing it first so repeated operations do not add
        /// duplicate subscriptions. The branch then starts the io call matching currentMode. A
        /// thrown exception is only shown in a message box, and closing the box is left to later
        /// events.
        /// </summary>
        public void progressMeterStart(IProgressMeter pb)
        {
            StopRealTime();
            io.port.listener -= progressMeterUpdate;
            io.port.listener += progressMeterUpdate;
            io.listener -= progressMeterUpdate;
            io.listener += progressMeterUpdate;
            if (currentMode == Modes.Download)
            {
                try
                {
                    io.startDownloadConfigModubs();
                    // Set only when the download starts without throwing, so a failed read leaves
                    // the previous title source.
                    loadedFrom = "FIC";
                    SetFormText();
                }
                catch (Exception e)
                {
                    MessageBox.Show(String.Format("Error reading FIC: {0}", e.Message));
                }
            }
            else if (currentMode == Modes.Upload)
            {
                try
                {
                    io.startUploadConfigModbus(io.boards[0].address);
                }
                catch (Exception e)
                {
                    MessageBox.Show(String.Format("Error: {0}", e.Message));
                }
            }
            else if (currentMode == Modes.Reset)
            {
                try
                {
                    io.startResetFICModbus(io.boards[0].address);
                }
                catch (Exception e)
                {
                    MessageBox.Show(String.Format("Error: {0}", e.Message));
                }
            } 
            else if (currentMode == Modes.Restart)
            {
                try
                {
                    io.startSurfaceReset(io.boards[0].address);
                }
                catch (Exception e)
                {
                    MessageBox.Show(String.Format("Error: {0}", e.Message));
                }
            }
            else if (currentMode == Modes.ToggleSync)
            {
                try
                {
                    io.startToggleSync(io.boards[0].address);
                }
                catch (Exception e)
                {
                    MessageBox.Show(String.Format("Error: {0}", e.Message));
                }
            }
            else if (currentMode == Modes.ClearEEProm)
            {
                try
                {
                    io.startClearEEProm(io.boards[0].address);
                }
                catch (Exception e)
                {
                    MessageBox.Show(String.Format("Error: {0}", e.Message));
                }
            }
            else if (currentMode == Modes.SampleRate)
            {
                try
                {
                    // ReadSensorControl writes the on-screen mode, period and ratio into the
                    // selected channel and returns that channel's position in ramChannels.
                    io.startSetSampleRate(io.boards[0].address, ReadSensorControl(),true);
                }
                catch (Exception e)
                {
                    MessageBox.Show(String.Format("Error: {0}", e.Message));
                }
            }
        }
        /// <summary>
        /// Has two roles. A GaugeIOEvent from io is turned into a ProgressMeterEvent and passed
        /// back into this method with the form as sender. A ProgressMeterEvent is forwarded to the
        /// progress box pb, with special handling for errors and termination.
        /// </summary>
        public void progressMeterUpdate(object sender, EventArgs e)
        {
            if (e is GaugeIOEvent)
            {

                GaugeIOEvent ge = (GaugeIOEvent)e;
                // Both success and error close the progress box. After a successful upload,
                // real-time reading restarts only if io reports at least one gauge.
                if (ge.type == GaugeIOEventType.UploadBoardSuccessful || ge.type == GaugeIOEventType.Error)
                {
                    progressMeterUpdate(this, ProgressMeterEvent.close());
                    if (ge.type == GaugeIOEventType.UploadBoardSuccessful)
                    {
                        if (io.getGaugeCount() > 0)
                        {
                            StartRealTime();
                        }  
                    }
                }
                else if (ge.type == GaugeIOEventType.Terminate && ge.message.Contains("Complete"))
                {
                    progressMeterUpdate(this, ProgressMeterEvent.close());
                }
                else if (ge.type == GaugeIOEventType.NoToolFound)
                {
                    if (io.boards != null)
                    {
                        if (!io.boards[0].NoGaugeMode)
                        {
                            StartRealTime();
                        }
                    }
                }
                else if (ge.type == GaugeIOEventType.ReceivedPercentage)
                {
                    //update from string
                    progressMeterUpdate(this, ProgressMeterEvent.meterEvent(Convert.ToDouble(ge.message)));
                }
                else
                {
                    progressMeterUpdate(this, ProgressMeterEvent.meterEvent(ge.message));
                }
            }
            else
            {
                ProgressMeterEvent pme = e as ProgressMeterEvent;
                if (pme != null)
                {
                    // A text message containing "Found" sets the bar to three steps.
                    if (pme.type == ProgressMeterEventType.TextMessage && pme.message.Contains("Found"))
                    { pb.progressMeterUpdate(this, ProgressMeterEvent.setBarMax(3)); }//factory(0) & port(1) & toolRead(2)
                    // An error is shown in the box and sets closeMe, which makes Load take its
                    // error branch. Terminate closes the box instead. The 500 ms sleep blocks
                    // whichever thread raised the event.
                    if (pme.type == ProgressMeterEventType.Error || pme.type == ProgressMeterEventType.Terminate)
                    {
                        if (pme.type == ProgressMeterEventType.Error)
                        {
                            pb.progressMeterUpdate(this, pme);
                            closeMe = true;
                        }
                        else
                        {
                            pb.progressMeterUpdate(this, ProgressMeterEvent.close());
                        }

                        System.Threading.Thread.Sleep(500);
                    }
                    else
                    { pb.progressMeterUpdate(this, e); }
                }
            }
        }
        /// <summary>
        /// Sets fonts, selects Normal mode and rebuilds io on the caller's port. ShowProgressForm
        /// then downloads the configuration, because currentMode starts as Download, and returns
        /// once the box closes. The grids are filled only if no error was reported, boards exist
        /// and a firmware revision was read. Otherwise an error event is sent to the progress box.
        /// </summary>
        private void FICConfigForm_Load(object sender, EventArgs e)
        {
            KeyPreview = true;
            label1.Font = dwGridView._font;
            label2.Font = dwGridView._font;
            rgOnlys.Font = dwGridView._font;
            cbMode.Font = dwGridView._font;
            cbMode.SelectedIndex = 0;
            seSampelRate.Font = dwGridView._font;


            // Needs io already set by the caller, because the new connection is built on io.port.
            // A null io throws here.
            io = new FSKGaugeIO(GaugeStorageMode.Ram, io.port);//this is suppsed to be the tool port set in formmain
            ShowProgressForm();

            if (!closeMe && io.boards != null && io.boards[0].firmwareRev != "")
            {
                //set buttons based on current configuration
                SetButtons();
                FillEntireForm();
            }
            else
            {
                progressMeterUpdate(this, ProgressMeterEvent.error("Error Loading Configuration From FIC"));
            }    
        }
        /// <summary>
        /// Refills every tab from io.boards[0] and afterwards restores the tab that was selected,
        /// which rebuilding the tabs may change. Any revision text containing "2.", such as "2.4"
        /// or "12.0", takes the error branch, as does a missing ram channel list. Any exception
        /// while filling is also turned into the same error event.
        /// </summary>
        private void FillEntireForm()
        {
            int selTab = xtraTabControl1.SelectedTabPageIndex; 
            try
            {
                if (!io.boards[0].firmwareRev.Contains("2.") ) // this would be calling a5,a6 commads that wouldn't be recognized
                {
                    if (io.boards[0].ramChannels != null)
                    {
                        FillSurfaceGrid();
                        // Without gauges only the FIC Configuration tab stays visible. The sensor,
                        // OEM map and sensor control tabs are hidden.
                        if (!io.boards[0].NoGaugeMode)
                        {
                            fillOEMView();
                            // The address tab is shown only when io allows sensor Modbus changes.
                            // The check is repeated when addresses are sent.
                            if (io.CanChangeSensorModbus())
                            {
                                tpSensorConfig.PageVisible = true;
                                FillSensorGrid();
                            }
                            else
                            {
                                tpSensorConfig.PageVisible = false;
                            }
                            FillSampleRates();
                        }
                        else
                        {
                            tpSensorConfig.PageVisible = false;
                            tpOEMMap.PageVisible = false;
                            tpSampleRate.PageVisible = false;
                        }
                        SetSyncButtons();
                    }
                    else
                    {
                        progressMeterUpdate(this, ProgressMeterEvent.error("Error Loading Configuration From FIC"));
                    }    
                }
                else
                {
                    progressMeterUpdate(this, ProgressMeterEvent.error("Error Loading Configuration From FIC"));
                }
            }
            catch
            {
                progressMeterUpdate(this, ProgressMeterEvent.error("Error Loading Configuration From FIC"));
            }
            xtraTabControl1.SelectedTabPageIndex = selTab;
        }
        /// <summary>
        /// Exactly one of the pair is visible at a time, matching the board's sync state. Both
        /// buttons call bbtnUnSync_ItemClick, so clicking either one toggles sync.
        /// </summary>
        private void SetSyncButtons()
        {
            if (io.boards[0].SyncStatus)
            {
                bbtnSync.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                bbtnUnSync.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            }
            else
            {
                bbtnSync.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                bbtnUnSync.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
            }
        }
        /// <summary>
        /// Raised by the Auto Volt combo that customRowCellEdit attaches. It flips only the
        /// ReadOnly flags: "On" locks Line Setting and unlocks Signal Setting, "Off" does the
        /// reverse. The board value changes only when ReadGrids runs on Send To Unit.
        /// </summary>
        private void autoVoltChanged(object sender, System.EventArgs e)
        {
            DevExpress.XtraEditors.ComboBoxEdit cb = (DevExpress.XtraEditors.ComboBoxEdit)sender;
            for (int i = 0; i < gvFICConfig.DataRowCount; i++)
            {
                DataRowView r1 = (DataRowView)gvFICConfig.GetRow(i);
                if(r1[0].Equals("Line Setting"))
                {
                    if(cb.EditValue.Equals("On"))
                    {
                        r1["ReadOnly"] = true;
                    }
                    else
                    {
                        r1["ReadOnly"] = false;
                    }
                }
                if (r1[0].Equals("Signal Setting"))
                {
                    if (cb.EditValue.Equals("Off"))
                    {
                        r1["ReadOnly"] = true;
                    }
                    else
                    {
                        r1["ReadOnly"] = false;
                    }
                }
            }
        }
        /// <summary>
        /// Reads the focused row's address before PostEditor commits the new value, so lastOrder
        /// holds the old address. The commit then raises gvSensorConfig_CellValueChanged, which
        /// performs the swap.
        /// </summary>
        void onGaugeModbusChange(object sender, EventArgs e)
        {
            DataRowView dr = (DataRowView)gvSensorConfig.GetFocusedRow();
            lastOrder = Convert.ToInt32(dr[0]);
            gvSensorConfig.PostEditor();
        }
        /// <summary>
        /// Commits the edited order, length or decimals so that the register addresses are
        /// recalculated from the new value.
        /// </summary>
        void oemOrderChanged(object sender, EventArgs e)
        {
            gvOEM.PostEditor();
            recaclulateOEMAddresses();
        }
        /// <summary>
        /// Raised when a register base spin changes. It rebuilds the three ranges (holding base to
        /// +266, OEM base to +83, static base to +451) and checks each pair for overlap. For
        /// example, holding base 0 gives 0-266 and OEM base 200 gives 200-283, which overlap. If
        /// more than one pair overlaps, msg names the last one checked. Row labels are rewritten
        /// with the new ranges and the OEM addresses are recalculated, because they depend on the
        /// OEM base.
        /// </summary>
        void oemBaseChanged(object sender, EventArgs e)
        {
            //added this to post any editor value to it's cell, the value held in the spin control wasn't taking otherwise
            gvFICConfig.PostEditor();
            IntRange reg = new IntRange(0, 0), oem = new IntRange(0, 0), stat = new IntRange(0, 0);
            // Rows are looked up by the start of their Parameter text, because the label's range
            // part changes.
            DataRowView holdRow = dwGridView.GetDataRow(gvFICConfig, 0, "Holding Registers");
            DataRowView statRow = dwGridView.GetDataRow(gvFICConfig, 0, "Static Registers");
            DataRowView oemRow = dwGridView.GetDataRow(gvFICConfig, 0, "OEM Registers");
            reg = new IntRange(Convert.ToInt32(holdRow["Setting"]), (Convert.ToInt32(holdRow["Setting"]) + 266));
            oem = new IntRange(Convert.ToInt32(oemRow["Setting"]), (Convert.ToInt32(oemRow["Setting"]) + 83));
            stat = new IntRange(Convert.ToInt32(statRow["Setting"]), (Convert.ToInt32(statRow["Setting"]) + 451));
            msg = "";
            if (oem.IsOverlapping(reg))
            {
                msg = "OEM & Holding";
            }
            if (oem.IsOverlapping(stat))
            {
                msg = "OEM & Static";
            }
            if (reg.IsOverlapping(stat))
            {
                msg = "Static & Holding";
            }
            if (msg.Length > 0)
            {
                mapsFouled = true;
                MessageBox.Show(String.Format("The following register maps are overlapping {0}", msg));
            }
            else
            {
                mapsFouled = false;
            }
            // Rewrites each label in place. ReadGrids still finds the rows because it matches only
            // the text before the range.
            for (int i = 0; i < gvFICConfig.RowCount; i++)
            {
                DataRowView dr = (DataRowView)gvFICConfig.GetRow(i);
                if (dr["Parameter"].ToString().Contains("Holding Registers"))
                { dr["Parameter"] = String.Format("Holding Registers ({0} - {1})", reg.Min, reg.Max); }
                if (dr["Parameter"].ToString().Contains("Static Registers"))
                { dr["Parameter"] = String.Format("Static Registers ({0} - {1})", stat.Min, stat.Max); }
                if (dr["Parameter"].ToString().Contains("OEM Registers"))
                { dr["Parameter"] = String.Format("OEM Registers ({0} - {1})", oem.Min, oem.Max); }
            }
            gvFICConfig.PostEditor();
            gvFICConfig.RefreshData();
            recaclulateOEMAddresses();
        }
        /// <summary>
        /// Chooses the editor for each cell the grid draws or edits. Fresh repository items are
        /// built first, so each cell gets its own range and list. A null RepositoryItem leaves the
        /// grid's default text editor. The Parameter tests are separate ifs, so a later match would
        /// replace an earlier one, and none of the names overlap.
        /// </summary>
        void customRowCellEdit(object sender, DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventArgs e)
        {
            InitRepositoryItems(); // moved to be able to set font for comboBoxControl
            e.RepositoryItem = null;
            if (sender == gvFICConfig)
            {
                DataRowView dr = (DataRowView)gvFICConfig.GetRow(e.RowHandle);
                if (e.Column == gvFICConfig.Columns["Setting"])
                {
                    if (dr[0].Equals("Modbus Slave ID")) { e.RepositoryItem = spinControl; }
                    if (dr[0].Equals("Modbus Baud"))
                    {
                        foreach (string sU in FSKUnits.modbusBaud) { comboBoxControl.Items.Add(sU); }
                        e.RepositoryItem = comboBoxControl;
                    }
                    if (dr[0].Equals("OEM Register Word Order"))
                    {
                        foreach (string sU in FSKUnits.wordOrder) { comboBoxControl.Items.Add(sU); }
                        e.RepositoryItem = comboBoxControl;
                    }
                    if (dr[0].ToString().Contains("OEM Registers (") || dr[0].ToString().Contains("Holding Registers (") || dr[0].ToString().Contains("Static Registers ("))
                    {
                        // The three register bases take whole numbers from 0 to 65535. A change
                        // goes through oemBaseChanged to check overlaps and relabel the rows.
                        spinControl.MinValue = 0;
                        spinControl.MaxValue = 65535;
                        spinControl.IsFloatValue = false;
                        spinControl.ValueChanged += oemBaseChanged;
                        e.RepositoryItem = spinControl;
                    }
                    if (dr[0].Equals("Auto Volt"))
                    {
                        comboBoxControl.Items.AddRange(new[] { "On", "Off" });
                        comboBoxControl.SelectedIndexChanged +=autoVoltChanged;
                        e.RepositoryItem = comboBoxControl;
                    }
                    // Line voltage is 0-33 V and Com voltage 0-16.5 V, both in steps of 0.01.
                    if (dr[0].Equals("Line Setting"))
                    {
                        spinControl.MaxValue = 33;
                        spinControl.MinValue = 0;
                        spinControl.Increment = .01M;
                        spinControl.IsFloatValue = true;
                        e.RepositoryItem = spinControl;
                    }
                    if (dr[0].Equals("Com Setting"))
                    {
                        spinControl.MaxValue = 16.5M;
                        spinControl.MinValue = 0;
                        spinControl.Increment = .01M;
                        spinControl.IsFloatValue = true;
                        e.RepositoryItem = spinControl;
                    }
                    // Signal target is 0-125 mA in steps of 1. It gets a spin only while editable,
                    // and otherwise keeps the default editor, which ShowingEditor blocks anyway.
                    if (dr[0].Equals("Signal Setting") && !dr["ReadOnly"].ToString().Equals("True"))
                    {
                        spinControl.MaxValue = 125;
                        spinControl.MinValue = 0;
                        spinControl.Increment = 1;
                        spinControl.IsFloatValue = true;
                        e.RepositoryItem = spinControl;
                    }
                }
                if (e.Column == gvFICConfig.Columns["Units"])
                {
                    if (dr[0].Equals("Temperature Units"))
                    {
                        foreach (string sU in FSKUnits.temperatureUnits) { comboBoxControl.Items.Add(sU); }
                        comboBoxControl.SelectedIndexChanged += ficChangeUnits;
                        e.RepositoryItem = comboBoxControl;
                    }
                    if (dr[0].Equals("Pressure Units"))
                    {
                        foreach (string sU in FSKUnits.pressureUnits) { comboBoxControl.Items.Add(sU); }
                        comboBoxControl.SelectedIndexChanged += ficChangeUnits;
                        e.RepositoryItem = comboBoxControl;
                    }
                }
                if (e.Column == gvFICConfig.Columns["Decimals"])
                {
                    // All three unit rows get a decimals list. A change is copied to matching OEM
                    // rows by ficChangeDecimals.
                    if (dr[0].Equals("Temperature Units") || dr[0].Equals("Pressure Units") || dr[0].Equals("Vibration Units"))
                    {
                        foreach (string sU in FSKUnits.surfaceDecimals) { comboBoxControl.Items.Add(sU); }
                        comboBoxControl.SelectedIndexChanged += ficChangeDecimals;
                        e.RepositoryItem = comboBoxControl;
                    }
                }
            }
            if (sender == gvSensorConfig)
            {
                // The range 32-48 matches the 17 rows of FillSensorGrid. EditValueChanged records
                // the old address before the new value is committed.
                if (e.Column == gvSensorConfig.Columns["Address"])
                {
                    spinControl.MinValue = 32;
                    spinControl.MaxValue = 48;
                    spinControl.Increment = -1;
                    spinControl.EditValueChanged += onGaugeModbusChange;
                    e.RepositoryItem = spinControl;
                }
            }
            // OEM editors are chosen only while the title contains "Admin", which SetFormText adds
            // when bolAdmin is set. setAdmin(true) is also what attaches this handler to gvOEM.
            if (sender == gvOEM && Text.Contains("Admin"))
            {
                if (e.Column == gvOEM.Columns["Order"])
                {
                    spinControl.MinValue = 0;
                    // Order runs from 0, which excludes the row from the register map, up to one
                    // more than the row count.
                    spinControl.MaxValue = gvOEM.RowCount + 1;
                    spinControl.Increment = 1;
                    spinControl.EditValueChanged += oemOrderChanged;
                    e.RepositoryItem = spinControl;
                }
                if (e.Column == gvOEM.Columns["Length"])
                {
                    // The Length list is filled only for firmware whose revision does not contain
                    // "2.", matching fillOEMView, which shows plain numbers for those revisions.
                    if (!io.boards[0].firmwareRev.Contains("2."))
                    {
                        foreach (string sU in FSKUnits.length) { comboBoxControl.Items.Add(sU); }
                    }
                    comboBoxControl.EditValueChanged += oemOrderChanged;
                    e.RepositoryItem = comboBoxControl;
                }
                if (e.Column == gvOEM.Columns["Units"])
                {
                    // The unit list follows the row's Description. Rows that are neither
                    // Temperature nor Pressure get an empty list.
                    DataRowView dr = (DataRowView)gvOEM.GetRow(e.RowHandle);
                    comboBoxControl.Items.Clear();
                    if (dr["Description"].ToString().Equals("Temperature"))
                    {
                        foreach (string sU in FSKUnits.temperatureUnits) { comboBoxControl.Items.Add(sU); }
                    }
                    else if (dr["Description"].ToString().Equals("Pressure"))
                    {
                        foreach (string sU in FSKUnits.pressureUnits) { comboBoxControl.Items.Add(sU); }
                    }
                    e.RepositoryItem = comboBoxControl;
                }
                if (e.Column == gvOEM.Columns["Description"])
                {
                    // Only the shared slot that can hold either Pressure or Vibration X can switch
                    // between the two. oemChangedVibration then moves its units to the new family.
                    DataRowView dr = (DataRowView)gvOEM.GetRow(e.RowHandle);
                    if (dr["Description"].ToString().Equals("Pressure") || dr["Description"].ToString().Equals("Vibration X"))
                    {
                        comboBoxControl.Items.Add("Pressure");
                        comboBoxControl.Items.Add("Vibration X");
                        comboBoxControl.SelectedIndexChanged += oemChangedVibration;
                        e.RepositoryItem = comboBoxControl;
                    }
                }
                if (e.Column == gvOEM.Columns["Decimals"])
                {
                    // OEM decimals are limited to 0-3.
                    spinControl.MinValue = 0;
                    spinControl.MaxValue = 3;
                    spinControl.Increment = 1;
                    spinControl.EditValueChanged += oemOrderChanged;
                    e.RepositoryItem = spinControl;
                }
            }
        }
        /// <summary>
        /// Blocks editing on locked cells. Line and Signal Setting follow their ReadOnly flag.
        /// Vibration Units may only change its Decimals cell, found through the column name
        /// "colDecimals" that PopulateColumns gives the Decimals column. Holding Registers, Static
        /// Registers and Firmware Revision are blocked while flagged ReadOnly. setAdmin clears that
        /// flag only for Holding Registers.
        /// </summary>
        void gvFICConfig_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DataRow dr = gvFICConfig.GetFocusedDataRow();
            if (dr[0].Equals("Line Setting")|| dr[0].Equals("Signal Setting"))
            {
                if (dr["ReadOnly"].ToString().ToUpper().Equals("TRUE"))
                {
                    e.Cancel = true;
                }
            }
            if (dr[0].Equals("Vibration Units") && !gvFICConfig.FocusedColumn.Name.Equals("colDecimals"))
            {
                e.Cancel = true;
            }
            if (dr["Parameter"].ToString().Contains("Holding Registers") && dr["ReadOnly"].ToString().ToUpper().Equals("TRUE"))
            { e.Cancel = true; }
            if (dr["Parameter"].ToString().Contains("Static Registers") && dr["ReadOnly"].ToString().ToUpper().Equals("TRUE"))
            { e.Cancel = true; }
            if (dr["Parameter"].ToString().Contains("Firmware Revision") && dr["ReadOnly"].ToString().ToUpper().Equals("TRUE"))
            { e.Cancel = true; }
        }
        /// <summary>
        /// Attached only in admin mode, replacing the helper's handler. RegMap, Channel and Sensor
        /// are always blocked, since RegMap is computed and the other two describe the hardware.
        /// Description may only change on rows currently named Pressure or Vibration X.
        /// </summary>
        void gvOEM_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string[] NoEdits = new[] { "RegMap", "Channel", "Sensor" };
            DataRow dr = gvOEM.GetFocusedDataRow();
            if (NoEdits.Contains(gvOEM.FocusedColumn.Name.Replace("col", string.Empty).Trim()))
            {
                e.Cancel = true;
            }
            if (gvOEM.FocusedColumn.Name.Replace("col", string.Empty).Trim() == "Description" && !dr["Description"].ToString().Equals("Pressure") &&!dr["Description"].ToString().Equals("Vibration X"))
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Swaps addresses so that no two rows share one. Row handle h holds address 32+h, so the
        /// row already at the new address is found by offset. For example, focus on handle 3
        /// (address 35), lastOrder 35, new value 38: the offset is 38-32-(35-32) = 3, so handle 6
        /// gets 35. Focus then moves to handle 6, and sorting by address puts the rows back in
        /// order.
        /// </summary>
        void gvSensorConfig_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            if (e.Column == gvSensorConfig.Columns["Address"])
            {
                DataRowView afterRow = (DataRowView)gvSensorConfig.GetFocusedRow();
                int newAddress = Convert.ToInt32(afterRow[0]);

                DataRowView beforeRow = (DataRowView)gvSensorConfig.GetRow(gvSensorConfig.FocusedRowHandle + (newAddress - 32 - (lastOrder - 32)));
                beforeRow[0] = lastOrder;
                afterRow[0] = newAddress;
                gvSensorConfig.FocusedRowHandle = newAddress - 32;
                gvSensorConfig.Columns["Address"].SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
            }
        }
        /// <summary>
        /// Copies a unit change from the FIC grid to every OEM row whose Description contains the
        /// matching word. "Vib" covers Vibration X, Y and Z.
        /// </summary>
        void ficChangeUnits(object sender, EventArgs e)
        {
            gvFICConfig.PostEditor();
            DataRowView dr = (DataRowView)gvFICConfig.GetFocusedRow();
            String val = ((DevExpress.XtraEditors.ComboBoxEdit)sender).Text;
            for (int i = 0; i < gvOEM.RowCount; i++)
            {
                DataRowView oemRow = (DataRowView)gvOEM.GetRow(i);
                if (dr[0].Equals("Temperature Units") && oemRow["Description"].ToString().Contains("Temp"))
                {
                    oemRow["Units"] = val;
                }
                else if (dr[0].Equals("Pressure Units") && oemRow["Description"].ToString().Contains("Press"))
                {
                    oemRow["Units"] = val;
                }
                else if (dr[0].Equals("Vibration Units") && oemRow["Description"].ToString().Contains("Vib"))
                {
                    oemRow["Units"] = val;
                }
            }
        }
        /// <summary>
        /// Copies a decimals change to matching OEM rows in the same way. A choice containing
        /// "IEEE" is not copied, because the OEM Decimals column holds a digit count.
        /// </summary>
        void ficChangeDecimals(object sender, EventArgs e)
        {
            gvFICConfig.PostEditor();
            DataRowView dr = (DataRowView)gvFICConfig.GetFocusedRow();
            String val = ((DevExpress.XtraEditors.ComboBoxEdit)sender).Text;
            for (int i = 0; i < gvOEM.RowCount; i++)
            {
                DataRowView oemRow = (DataRowView)gvOEM.GetRow(i);
                if (dr[0].Equals("Temperature Units") && oemRow["Description"].ToString().Contains("Temp"))
                {
                    if (!val.Contains("IEEE")) { oemRow["Decimals"] = val; }
                }
                else if (dr[0].Equals("Pressure Units") && oemRow["Description"].ToString().Contains("Press"))
                {
                    if (!val.Contains("IEEE")) { oemRow["Decimals"] = val; }
                }
                else if (dr[0].Equals("Vibration Units") && oemRow["Description"].ToString().Contains("Vib"))
                {
                    if (!val.Contains("IEEE")) { oemRow["Decimals"] = val; }
                }
            }
        }
        /// <summary>
        /// When the shared slot switches between Pressure and Vibration X, units not valid for the
        /// new kind are reset to the first unit of that kind. Valid units are kept.
        /// </summary>
        void oemChangedVibration(object sender, EventArgs e)
        {
            DevExpress.XtraEditors.ComboBoxEdit cb = (DevExpress.XtraEditors.ComboBoxEdit)sender;
            DataRow focusRow = gvOEM.GetFocusedDataRow();
            if (cb.EditValue.Equals("Vibration X") && !FSKUnits.vibrationUnits.Contains(focusRow["Units"].ToString()))
            {
                focusRow["Units"] = FSKUnits.vibrationUnits[0];
            }
            if (cb.EditValue.Equals("Pressure") && !FSKUnits.pressureUnits.Contains(focusRow["Units"].ToString()))
            {
                focusRow["Units"] = FSKUnits.pressureUnits[0];
            }
        }

        /// <summary>
        /// Leaves admin mode first, which closes any open editor. On the sensor control tab only
        /// the sensor control settings are sent. On other tabs, overlapping maps or duplicate
        /// orders block the upload. Otherwise the grids are read into the board, changed sensor
        /// addresses are applied, the board is uploaded and ClearAll reconnects and downloads
        /// again. In both paths, tool info is read again afterwards when the board has gauges.
        /// </summary>
        private void bbtnSendToUnit_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            setAdmin(false);
            if (!xtraTabControl1.SelectedTabPage.Equals(tpSampleRate))
            {
                if (!mapsFouled && !oemMapFouled)
                {
                    ReadGrids();
                    //Set up the sensors Modbus addressing
                    if (tpSensorConfig.PageVisible && io.CanChangeSensorModbus())
                    {
                        for (int i = 0; i < gvSensorConfig.DataRowCount; i++)
                        {
                            DataRowView sensorRow = (DataRowView)gvSensorConfig.GetRow(i);
                            foreach (FSKChannel fc1 in io.boards[0].ramChannels)
                            {
                                // Channels are matched by serial number. An address is changed
                                // only when the grid's text differs from the channel's current
                                // address.
                                if (sensorRow["Serial Number"].Equals(fc1.serial) && !sensorRow["Address"].Equals(fc1.addr.ToString()))
                                {
                                    fc1.addr = Convert.ToByte(sensorRow["Address"]);
                                }
                            }
                        }
                    }
                    // ClearAll reconnects using the modbusConfig that ReadGrids just wrote, so a
                    // new slave ID or baud takes effect for the download that follows the upload.
                    // ClearAll sets Download itself, and None is set again afterwards.
                    currentMode = Modes.Upload;
                    ShowProgressForm();
                    ClearAll();//re-pulses the tool channels with the new information, so the buffer is full of message with 32 as Address
                    currentMode = Modes.None;
                }
                else
                {
                    if (mapsFouled)
                    {
                        MessageBox.Show(String.Format("OEM Map is overlapping {0}", msg));
                    }
                    if (oemMapFouled)
                    {
                        MessageBox.Show(String.Format("OEM Map has errors"));
                    }
                }
            }
            else
            {
                // Sends the selected gauge's mode and period through ReadSensorControl, then
                // reloads everything, since the sync state may have changed.
                currentMode = Modes.SampleRate;
                ShowProgressForm();
                currentMode = Modes.None;
                ClearAll();
                SetSyncButtons();
            }
            if (io.boards != null && !io.boards[0].NoGaugeMode)
            {
                io.readToolInfo();
            }
        }

        /// <summary>
        /// For each row that has a serial, the gauge is moved from OldAddress to Address when the
        /// two differ. Both columns hold strings, so the texts are compared. Real-time reading
        /// restarts whether or not any address was sent.
        /// </summary>
        private void bbtnSendSensor_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            StopRealTime();
            if (io.CanChangeSensorModbus())
            {
                for (int i = 0; i < gvSensorConfig.DataRowCount; i++)
                {
                    DataRowView dr = (DataRowView)gvSensorConfig.GetRow(i);

                    if (!string.IsNullOrEmpty(dr[1].ToString()))
                    {
                        if (!dr[3].Equals(dr[0])) { io.setGaugeAddress(io.boards[0].address, Convert.ToInt32(dr[3].ToString()), Convert.ToInt32(dr[0].ToString())); }
                    }
                }
            }
            else
            {
                MessageBox.Show("Sensor temperature is to high to change the modbus address. Must be below 80°C", "Out Of Temperature", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            StartRealTime();
        }

        /// <summary>
        /// Restores factory settings on the board, then reconnects and reloads, because the Modbus
        /// address and baud may have changed.
        /// </summary>
        private void bbtnResetOEM_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            currentMode = Modes.Reset;
            ShowProgressForm();
            currentMode = Modes.None;
            ClearAll();
            StartRealTime();
        }
        /// <summary>
        /// Maps each OEM grid row back to a loud entry. Channel rows find their slot by position of
        /// Description in desc: Vibration X shares slot 4 with Pressure and Vibration Z shares slot
        /// 6 with TBD. For example, channel "3" with "Vibration Y" gives ramChannels[2].loud[5].
        /// Rows with no channel are the board-wide Voltage and Current entries.
        /// </summary>
        private void readoemView()
        {
            gvOEM.PostEditor();
            //Reads the Grid and updates the boards config parameters
            string[] desc = new string[] { "Serial Number", "Packet Time", "Packet Count", "Temperature", "Pressure", "Vibration Y", "TBD" };
            for (int i = 0; i < gvOEM.RowCount; i++)
            {
                DataRowView dr = (DataRowView)gvOEM.GetRow(i);
                if (!string.IsNullOrEmpty(dr["Channel"].ToString()))
                {
                    int c = 0;
                    foreach (string sU in desc)
                    {
                        string d = dr["Description"].ToString();
                        if (d.Equals("Vibration X")) { d = "Pressure"; }
                        if (d.Equals("Vibration Z")) { d = "TBD"; }
                        if (sU.Equals(d)) { break; }
                        c++;
                    }
                    OEMLoud ol1 = io.boards[0].ramChannels[Convert.ToInt32(dr["Channel"].ToString())-1].loud[c];
                    ol1.order = Convert.ToInt16(dr["Order"].ToString());
                    // Length is stored one-based as an index into FSKUnits.length. A lookup result
                    // of 255 would give 256, which is stored as 0.
                    ol1.len = (short)(FSKUnits.GetByteIndex(FSKUnits.length, dr["Length"].ToString()) + 1);

                    if (ol1.len == 256) { ol1.len = 0; }
                    // Slot 3 is temperature and always uses the IEEE-754 float type. Slot 4 takes
                    // pressure units and the 0-1 float type only when named Pressure. As Vibration
                    // X it stores units 0 and type None.
                    if (c == 3)
                    {
                        ol1.units = FSKUnits.GetByteIndex(FSKUnits.temperatureUnits, dr["Units"].ToString());
                        ol1.unitType = OEMLoudUnitType.Ieee754Float;
                    }
                    if (c == 4)
                    {
                        if (dr["Description"].ToString().Equals("Pressure"))
                        {
                            ol1.units = FSKUnits.GetByteIndex(FSKUnits.pressureUnits, dr["Units"].ToString());
                            ol1.unitType = OEMLoudUnitType.IeeeFloat0_1;
                        }
                        else
                        {
                            ol1.units = 0;
                            ol1.unitType = OEMLoudUnitType.None;
                        }
                    }
                    if (c == 5)
                    {
                        ol1.units = FSKUnits.GetByteIndex(FSKUnits.vibrationUnits, dr["Units"].ToString());
                    }
                    // Slot 0, the serial number, keeps its decimals. Every other slot takes them
                    // from the grid.
                    if (c > 0)
                    {
                        ol1.dec = Convert.ToInt16(dr["Decimals"].ToString());
                    }
                }
                else
                {
                    if (dr["Description"].ToString().Equals("Voltage"))
                    {
                        io.boards[0].voltageLoud.order = Convert.ToInt16(dr["Order"].ToString());
                        io.boards[0].voltageLoud.len = (short)(FSKUnits.GetByteIndex(FSKUnits.length, dr["Length"].ToString()) + 1);
                        io.boards[0].voltageLoud.dec = Convert.ToInt16(dr["Decimals"].ToString());
                    }
                    else if (dr["Description"].ToString().Equals("Current"))
                    {
                        io.boards[0].currentLoud.order = Convert.ToInt16(dr["Order"].ToString());
                        io.boards[0].currentLoud.len = (short)(FSKUnits.GetByteIndex(FSKUnits.length, dr["Length"].ToString()) + 1);
                        io.boards[0].currentLoud.dec = Convert.ToInt16(dr["Decimals"].ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Builds seven rows for each of the first eight channels, then a Voltage row and a Current
        /// row, 58 rows in all. It needs at least eight ram channels with seven loud entries each.
        /// Firmware containing "2." shows Length as the stored value minus one. Other firmware
        /// shows the FSKUnits.length text at that index. The grid is read-only until
        /// setAdmin(true), and register addresses are calculated at the end.
        /// </summary>
        private void fillOEMView()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Order", typeof(string));
            dt.Columns.Add("Length", typeof(string));
            dt.Columns.Add("RegMap", typeof(string));
            dt.Columns.Add("Channel", typeof(string));
            dt.Columns.Add("Sensor", typeof(string));
            dt.Columns.Add("Description", typeof(string));
            dt.Columns.Add("Units", typeof(string));
            dt.Columns.Add("Decimals", typeof(string));
            dt.Columns.Add("ReadOnly", typeof(bool));

            DataRow dr1;
            for (int i = 0; i < 8; i++)
            {
                dr1 = dt.NewRow();
                List<OEMLoud> louds = io.boards[0].ramChannels[i].loud;
                OEMLoud loud = louds[0];
                dr1["Order"] = (loud).order;
                dr1["Channel"] = i + 1;
                dr1["Sensor"] = io.boards[0].ramChannels[i].serial;
                dr1["Description"] = "Serial Number";
                dr1["Length"] = (io.boards[0].firmwareRev.Contains("2.")?(loud.len - 1).ToString(): FSKUnits.length[loud.len - 1]);
                dr1["Decimals"] = loud.dec;
                dt.Rows.Add(dr1);

                dr1 = dt.NewRow();
                loud = louds[1];
                dr1["Order"] = (loud).order;
                dr1["Channel"] = i + 1;
                dr1["Sensor"] = io.boards[0].ramChannels[i].serial;
                dr1["Description"] = "Packet Time";
                dr1["Length"] = (io.boards[0].firmwareRev.Contains("2.") ? (loud.len - 1).ToString() : FSKUnits.length[loud.len - 1]);
                dr1["Decimals"] = loud.dec;
                dt.Rows.Add(dr1);

                dr1 = dt.NewRow();
                loud = louds[2];
                dr1["Order"] = (loud).order;
                dr1["Channel"] = i + 1;
                dr1["Sensor"] = io.boards[0].ramChannels[i].serial;
                dr1["Description"] = "Packet Count";
                dr1["Length"] = (io.boards[0].firmwareRev.Contains("2.") ? (loud.len - 1).ToString() : FSKUnits.length[loud.len - 1]);
                dr1["Decimals"] = loud.dec;
                dt.Rows.Add(dr1);

                dr1 = dt.NewRow();
                loud = louds[3];
                dr1["Order"] = (loud).order;
                dr1["Channel"] = i + 1;
                dr1["Sensor"] = io.boards[0].ramChannels[i].serial;
                dr1["Description"] = "Temperature";
                dr1["Units"] = FSKUnits.temperatureUnits[loud.units];
                dr1["Length"] = (io.boards[0].firmwareRev.Contains("2.") ? (loud.len - 1).ToString() : FSKUnits.length[loud.len - 1]);
                dr1["Decimals"] = loud.dec;
                dt.Rows.Add(dr1);

                dr1 = dt.NewRow();
                loud = louds[4];
                dr1["Order"] = (loud).order;
                dr1["Channel"] = i + 1;
                dr1["Sensor"] = io.boards[0].ramChannels[i].serial;
                // Slot 4 is shown as Vibration X when the serial contains "V" and as Pressure
                // otherwise. Vibration X always shows the first vibration unit.
                if (!io.boards[0].ramChannels[i].serial.Contains("V"))
                {
                    dr1["Description"] = "Pressure";
                    dr1["Units"] = FSKUnits.pressureUnits[loud.units];
                }
                else
                {
                    dr1["Description"] = "Vibration X";
                    dr1["Units"] = FSKUnits.vibrationUnits[0];
                }
                dr1["Length"] = (io.boards[0].firmwareRev.Contains("2.") ? (loud.len - 1).ToString() : FSKUnits.length[loud.len - 1]);
                dr1["Decimals"] = loud.dec;
                dt.Rows.Add(dr1);

                dr1 = dt.NewRow();
                loud = louds[5];
                dr1["Order"] = (loud).order;
                dr1["Channel"] = i + 1;
                dr1["Sensor"] = io.boards[0].ramChannels[i].serial;
                dr1["Description"] = "Vibration Y";
                dr1["Units"] = FSKUnits.vibrationUnits[loud.units];
                dr1["Length"] = (io.boards[0].firmwareRev.Contains("2.") ? (loud.len - 1).ToString() : FSKUnits.length[loud.len - 1]);
                dr1["Decimals"] = loud.dec;
                dt.Rows.Add(dr1);

                dr1 = dt.NewRow();
                loud = louds[6];
                dr1["Order"] = (loud).order;
                dr1["Channel"] = i + 1;
                dr1["Sensor"] = io.boards[0].ramChannels[i].serial;
                dr1["Description"] = "TBD";
                dr1["Length"] = (io.boards[0].firmwareRev.Contains("2.") ? (loud.len - 1).ToString() : FSKUnits.length[loud.len - 1]);
                dr1["Decimals"] = loud.dec;
                dr1["ReadOnly"] = true;
                dt.Rows.Add(dr1);
            }
            dr1 = dt.NewRow();
            OEMLoud tempVoltage = io.boards[0].voltageLoud;
            dr1["Order"] = (tempVoltage).order;
            dr1["Description"] = "Voltage";
            dr1["Units"] = FSKUnits.voltageUnits[tempVoltage.units];
            dr1["Length"] = (io.boards[0].firmwareRev.Contains("2.") ? (tempVoltage.len - 1).ToString() : FSKUnits.length[tempVoltage.len - 1]);
            dr1["Decimals"] = tempVoltage.dec;
            dr1["ReadOnly"] = false;
            dt.Rows.Add(dr1);

            dr1 = dt.NewRow();
            OEMLoud tempCurrent = io.boards[0].currentLoud;
            dr1["Order"] = (tempCurrent).order;
            dr1["Description"] = "Current";
            dr1["Units"] = FSKUnits.currentUnits[tempCurrent.units];
            dr1["Length"] = (io.boards[0].firmwareRev.Contains("2.") ? (tempCurrent.len - 1).ToString() : FSKUnits.length[tempCurrent.len - 1]);
            dr1["Decimals"] = tempCurrent.dec;
            dr1["ReadOnly"] = false;
            dt.Rows.Add(dr1);

            gcOEM.DataSource = null;
            gcOEM.DataSource = dt;
            gvOEM.PopulateColumns();
            gvOEM.OptionsBehavior.Editable = false;

            dwGridView.configureGridView(gvOEM,false, 10);

            recaclulateOEMAddresses();
        }

        /// <summary>
        /// Reboots the board and refills from the same io without reconnecting, so the board's
        /// Modbus settings are assumed unchanged.
        /// </summary>
        private void bbtnResetSurface_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            currentMode = Modes.Restart;
            ShowProgressForm();
            currentMode = Modes.None;
            FillEntireForm();
            StartRealTime();
        }

        /// <summary>
        /// Stops real-time reading and its save files before closing the board connection.
        /// </summary>
        private void FICConfigForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            StopRealTime();
            io.close();
        }

        /// <summary>
        /// ShowDialog is modal, so the caller's next line runs only after the progress box closes.
        /// Because the box calls progressMeterStart through iProgressMeter, the operation runs
        /// while the box is open. A new box is made for each operation.
        /// </summary>
        private void ShowProgressForm()
        {
            pb = new ProgressBox();
            pb.iProgressMeter = this;
            pb.ShowInTaskbar = false;
            pb.ShowIcon = false;
            pb.StartPosition = FormStartPosition.CenterParent;
            pb.ShowDialog(this);
        }
        /// <summary>
        /// Reconnects at the slave ID and baud stored in modbusConfig, then downloads and refills
        /// every tab. A baud entry such as "9600 Baud" becomes "9600". Every occurrence of the old
        /// speed's digits in comString is replaced with the new speed before the speed itself
        /// changes.
        /// </summary>
        private void ClearAll()
        {
            currentMode = Modes.Download;
            io.close();
            string baud = FSKUnits.modbusBaud[(io.boards[0].modbusConfig & 0xFF) - 1].Replace(" Baud", string.Empty).Trim();
            io.port.address = (io.boards[0].modbusConfig >> 8).ToString();
            io.port.comString = io.port.comString.Replace(io.port.speed.ToString(), baud);
            io.port.speed = Convert.ToInt32(baud);

            // The new connection has no downloaded boards until ShowProgressForm runs the Download
            // set above.
            io = new FSKGaugeIO(GaugeStorageMode.Ram, io.port);//this is suppsed to be the tool port set in formmain
            ShowProgressForm();
            FillEntireForm();
        }  

        /// <summary>
        /// Sends the sync toggle, then shows the button for the board's sync state and restarts
        /// real-time reading.
        /// </summary>
        private void bbtnUnSync_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            currentMode = Modes.ToggleSync;
            ShowProgressForm();
            currentMode = Modes.None;
            SetSyncButtons();
            StartRealTime();
        }

        private void xtraTabControl1_SelectedPageChanged(object sender, DevExpress.XtraTab.TabPageChangedEventArgs e)
        {
            SetButtons();
        }
        /// <summary>
        /// Chooses toolbar buttons for the selected tab. Sensor addresses show only Send Sensor.
        /// Sensor control shows only Send To Unit. The OEM map adds Save, Load and the reset
        /// buttons. Real-time pages, whose names contain "Real", show only the save pair that
        /// matches io.savingToDB. The FIC tab shows send and reset plus the sync pair. With no
        /// gauges only Reboot is forced visible. Clear EEProm ends up hidden in every case.
        /// </summary>
        private void SetButtons()
        {
            if (!io.boards[0].NoGaugeMode)
            {
                if (xtraTabControl1.SelectedTabPage == tpSensorConfig)
                {
                    bbtnSendToUnit.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnResetOEM.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnResetSurface.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnLoad.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnSendSensor.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                    bbtnSync.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnUnSync.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    btnStartSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    btnStopSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                }
                else if (xtraTabControl1.SelectedTabPage == tpSampleRate)
                {
                    bbtnSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnLoad.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnResetOEM.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnSync.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnUnSync.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnSendToUnit.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                    bbtnSendSensor.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnResetSurface.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    btnStartSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    btnStopSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                }
                else if (xtraTabControl1.SelectedTabPage == tpOEMMap)
                {
                    bbtnSendToUnit.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                    bbtnResetOEM.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                    bbtnResetSurface.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                    bbtnSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                    bbtnLoad.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                    bbtnSendSensor.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    btnStartSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    btnStopSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                }
                else if (xtraTabControl1.SelectedTabPage.Name.Contains("Real"))
                {
                    bbtnSendToUnit.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnResetOEM.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnResetSurface.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnLoad.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnSendSensor.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnSync.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnUnSync.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    if (io.savingToDB)
                    {
                        btnStartSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                        btnStopSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                    }
                    else
                    {
                        btnStartSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                        btnStopSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    }
                }
                else
                {
                    bbtnSendToUnit.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                    bbtnResetOEM.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                    bbtnResetSurface.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                    bbtnSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnLoad.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    bbtnSendSensor.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    btnStartSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    btnStopSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    SetSyncButtons();
                }
            }
            else
            {
                bbtnResetOEM.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                bbtnResetSurface.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                bbtnSync.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                bbtnUnSync.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                btnStartSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                btnStopSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            }
            bbtnClearEEProm.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
        }
        /// <summary>
        /// Asks for confirmation, clears the board's stored configuration, then reconnects and
        /// reloads.
        /// </summary>
        private void bbtnClearEEProm_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (MessageBox.Show("This will clear any saved configuration from the FIC do you wish to continue?", "Clear EEProm", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
            {
                currentMode = Modes.ClearEEProm;
                ShowProgressForm();
                currentMode = Modes.None;
                ClearAll();
                SetSyncButtons();
            }
        }

        /// <summary>
        /// Assigns Modbus register addresses to OEM rows in order of their Order value. If a
        /// recalculation is already flagged, it sleeps in 100 ms steps and gives up after eleven
        /// sleeps, about 1.1 s, on the UI thread. Non-zero orders must be unique, or the map is
        /// flagged and nothing is recalculated.
        /// </summary>
        private void recaclulateOEMAddresses()
        {
            int whileC = 0;
            oemMapFouled = false;
            while(inRecalcRegMap)
            {
                if (whileC > 10)
                {
                    return;
                }
                else
                {
                    System.Threading.Thread.Sleep(100);
                }
                whileC++;
            }
            if (gvFICConfig.RowCount < 1) { return; } //somehow this is getting called with out gvFICCOnfig being filled
            inRecalcRegMap = true;
            List<int> ordersUsed = new List<int>();
            for (int i = 0; i < gvOEM.RowCount; i++)
            {
                DataRow dr = gvOEM.GetDataRow(i);
                if (Convert.ToInt32(dr["Order"].ToString()) != 0)//don't count order 0
                {
                    if (!ordersUsed.Contains(Convert.ToInt32(dr["Order"].ToString())))
                    {
                        ordersUsed.Add(Convert.ToInt32(dr["Order"].ToString()));
                    }
                    else
                    {
                        oemMapFouled = true;
                        MessageBox.Show("OEM Map has duplicate numbers in the Order column");
                        inRecalcRegMap = false;
                        return;
                    }
                }
            }
            DataRowView dfic = dwGridView.GetDataRow(gvFICConfig, 0, "OEM Registers");
            try
            {
                
                string ov = dfic[1].ToString();
                Int32 baseV = 0, newVal;
                int totalRegs = 0;
                Int32.TryParse(ov, out baseV);
                // sort of the OEMMap by the User assigned order value
                // it was fairly straight forward to put a sort on the data table with gridviews.sort,
                // but testing showed that it didn't retain a permanent sort order so we use a temp list
                List<int[]> al = new List<int[]>();
                // Each entry holds the order, the byte length and the row index. It is inserted
                // before the first entry with a larger order, so equal orders keep their row
                // sequence and the list stays sorted.
                for (int i = 0; i < gvOEM.RowCount; i++)
                {
                    int index = 0;
                    int[] temp = new int[5];
                    string val = gvOEM.GetRowCellValue(i, gvOEM.Columns["Order"]).ToString();
                    Int32.TryParse(val, out newVal);
                    temp[index++] = newVal;
                    // Order 0 removes a row from the map: its length becomes 0 and a Vibration Z
                    // slot goes back to TBD. A non-zero order turns a TBD slot into Vibration Z
                    // with units "Abs g".
                    if (newVal == 0)
                    {
                        gvOEM.SetRowCellValue(i, gvOEM.Columns["Length"], 0);
                        if(gvOEM.GetRowCellValue(i, gvOEM.Columns["Description"]).Equals("Vibration Z"))
                        {
                            gvOEM.SetRowCellValue(i, gvOEM.Columns["Description"], "TBD");
                            gvOEM.SetRowCellValue(i, gvOEM.Columns["Units"], string.Empty);
                            gvOEM.SetRowCellValue(i, gvOEM.Columns["ReadOnly"], true);
                        }
                    }
                    else if (gvOEM.GetRowCellValue(i, gvOEM.Columns["Description"]).Equals("TBD"))
                    {
                        gvOEM.SetRowCellValue(i, gvOEM.Columns["Description"], "Vibration Z");
                        gvOEM.SetRowCellValue(i, gvOEM.Columns["Units"], "Abs g");
                        gvOEM.SetRowCellValue(i, gvOEM.Columns["ReadOnly"], false);
                    }
                    val = gvOEM.GetRowCellValue(i, gvOEM.Columns["Length"]).ToString();
                    // A row given an order but length 0 defaults to 32.
                    if (newVal != 0 && val.Equals("0"))
                    {
                        gvOEM.SetRowCellValue(i, gvOEM.Columns["Length"], 32);
                        val = "32";
                    }
                    // Bit lengths become bytes, so 32 gives 4 and 16 gives 2. The IEEE-754 Float
                    // length counts as 4 bytes.
                    if (!val.Equals("IEEE-754 Float"))
                    {
                        Int32.TryParse(val, out newVal);
                        newVal = newVal / 8;
                    }
                    else
                    {
                        newVal = 4;
                    }
                    temp[index++] = newVal;
                    temp[index++] = i;
                    bool added = false;
                    for (int j = 0; j < al.Count; j++)
                    {
                        if (al[j][0] > temp[0])
                        {
                            al.Insert(j, temp);
                            added = true;
                            break;
                        }
                    }
                    if (!added)
                    {
                        al.Add(temp);
                    }
                }
                // we have the Map sorted now, so as we assign the FIC OEM Map values we can just sequentially add the packet lengths together to get the base address of the bext packet
                newVal = 40001 + baseV; //this much is in for every gauge its base value and ordering is cross referenced to the oemRegisterBase 
                foreach (int[] a in al)
                {
                    if (a[0] == 0)
                    { 
                        gvOEM.SetRowCellValue(a[2],gvOEM.Columns["RegMap"], 0);
                    }
                    else
                    { 
                        gvOEM.SetRowCellValue(a[2],gvOEM.Columns["RegMap"], newVal);
                        totalRegs = (a[1] < 1 ? 0 : (a[1] < 3 ? 1 : 2));
                        newVal = newVal + totalRegs;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(String.Format("Error: {0}",e.Message));
            }
            inRecalcRegMap = false;
        }

        /// <summary>
        /// Commits open editors and the current rows, then saves the FIC grid, plus the OEM grid
        /// when the board has gauges. The helper chooses the file, updates lastDirectory and fills
        /// msg, which is then shown.
        /// </summary>
        private void bbtnSave_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            List<DevExpress.XtraGrid.GridControl> controlList = new List<DevExpress.XtraGrid.GridControl>();
            string msg = "";
            gcFICConfig.FocusedView.PostEditor();
            gvFICConfig.UpdateCurrentRow();

            gcOEM.FocusedView.PostEditor();
            gvOEM.UpdateCurrentRow();

            controlList.Add(gcFICConfig);
            if (!io.boards[0].NoGaugeMode)
            {
                controlList.Add(gcOEM);
            }
            
            dwGridView.SaveConfigurations("FIC", controlList, ref lastDirectory, ref msg);
            
            MessageBox.Show(msg);

        }

        /// <summary>
        /// Loads saved grids into the form without sending them. Send To Unit reads them into the
        /// board later. Row 0 of both tables is the firmware revision, compared after removing NUL
        /// characters and trimming. A mismatch is refused unless in admin mode, where the user may
        /// accept it and the connected revision is written into the loaded table.
        /// </summary>
        private void bbtnLoad_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            string msg = "";
            DataSet ds = dwGridView.LoadConfigurations("FIC", ref lastDirectory, ref msg);
            bool newVersion = false;
            if (ds != null)
            {
                DataRowView dr = (DataRowView)gvFICConfig.GetRow(0);
                dr["Setting"] = dr["Setting"].ToString().Replace("\0", string.Empty).Trim();
                if (!dr["Setting"].ToString().Equals(ds.Tables[0].Rows[0]["Setting"].ToString().Replace("\0", string.Empty).Trim()))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("Configuration file firmware version doesn't match currently connected FIC firmware\n");
                    sb.AppendFormat("File Firmware:\t{0}\n", ds.Tables[0].Rows[0]["Setting"].ToString().Replace("\0", string.Empty).Trim());
                    sb.AppendFormat("Connected FIC Firmware:\t{0}", dr["Setting"].ToString());
                    if (!bolAdmin)
                    {
                        MessageBox.Show(sb.ToString());
                        return;
                    }
                    else
                    {
                        sb.Append("\n Do you wish to update this file to the connected FIC's Firmware revision?");
                        if (MessageBox.Show(sb.ToString(), "Different Firmware's", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            newVersion = true;
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                // Leaves admin mode before rebinding, closing any open editor on the grids being
                // replaced.
                setAdmin(false);
                gcFICConfig.DataSource = null;
                gcFICConfig.DataSource = ds.Tables[0];
                dwGridView.configureGridView(gvFICConfig,true, 10);
                if (newVersion)
                {
                    gvFICConfig.SetRowCellValue(0, "Setting", dr["Setting"]);
                }
                // With more than two tables, the second is the OEM map. Otherwise the file is
                // treated as a no-gauge configuration and the gauge tabs are hidden.
                if (ds.Tables.Count > 2)
                {
                    gcOEM.DataSource = null;
                    gcOEM.DataSource = ds.Tables[1];
                    dwGridView.configureGridView(gvOEM,false, 10);
                }
                else
                {
                    io.boards[0].NoGaugeMode = true;
                    xtraTabControl1.SelectedTabPageIndex = 0;
                    tpSensorConfig.PageVisible = false;
                    tpOEMMap.PageVisible = false;
                    tpSampleRate.PageVisible = false;
                    SetButtons();
                }
                loadedFrom = msg;
                SetFormText();
                MessageBox.Show(String.Format("File loaded sucessfully: {0}",msg));
            }
            else
            {
                MessageBox.Show(String.Format("Error loading file: {0}",msg));
            }
        }
        /// <summary>
        /// Switches OEM map editing. Admin mode makes the OEM grid editable with per-cell editors
        /// and gvOEM_ShowingEditor, clears every ReadOnly flag and unlocks Holding Registers.
        /// Leaving admin mode reverses this, locks TBD rows and puts back the helper's
        /// ShowingEditor. Static Registers stay locked either way. Editors are closed first so that
        /// no pending edit survives the switch.
        /// </summary>
        private void setAdmin(bool admin)
        {
            gvOEM.CloseEditor();
            gvFICConfig.CloseEditor();
            this.Focus();//lost focus on editor after hitting button
            bolAdmin = admin;
            if (!admin)
            {
                gvOEM.OptionsBehavior.Editable = false;
                gvOEM.CustomRowCellEdit -= customRowCellEdit;
                for (int i = 0; i < gvOEM.RowCount; i++)
                {
                    DataRowView dr = (DataRowView)gvOEM.GetRow(i);
                    if (dr["Description"].ToString().Equals("TBD"))
                    {
                        dr["ReadOnly"] = true;
                    }
                }
                gvOEM.RefreshData();
                gvOEM.ShowingEditor -= gvOEM_ShowingEditor;
                gvOEM.ShowingEditor -= dwGridView.ShowingEditor;
                gvOEM.ShowingEditor += dwGridView.ShowingEditor;
                for (int i = 0; i < gvFICConfig.RowCount; i++)
                {
                    DataRowView dr = (DataRowView)gvFICConfig.GetRow(i);
                    if (dr["Parameter"].ToString().Contains("Holding Registers"))
                    { dr["ReadOnly"] = true; }
                }
                gvFICConfig.RefreshData();
                SetFormText();
            }
            else
            {
                gvOEM.OptionsBehavior.Editable = true;
                gvOEM.CustomRowCellEdit -= customRowCellEdit;
                gvOEM.CustomRowCellEdit += customRowCellEdit;
                for (int i = 0; i < gvOEM.RowCount; i++)
                {
                    DataRowView dr = (DataRowView)gvOEM.GetRow(i);
                    dr["ReadOnly"] = false;
                }
                gvOEM.RefreshData();
                gvOEM.ShowingEditor -= dwGridView.ShowingEditor;
                gvOEM.ShowingEditor -= gvOEM_ShowingEditor;
                gvOEM.ShowingEditor += gvOEM_ShowingEditor;
                for (int i = 0; i < gvFICConfig.RowCount; i++)
                {
                    DataRowView dr = (DataRowView)gvFICConfig.GetRow(i);
                    if (dr["Parameter"].ToString().Contains("Holding Registers"))
                    { dr["ReadOnly"] = false; }
                }
                gvFICConfig.RefreshData();
                SetFormText();
            }
        }

        /// <summary>
        /// Keeps the sensor control box centred in the page. For example, a 1057x399 page and a
        /// 317x178 box give left 370 and top 110.
        /// </summary>
        private void tpSampleRate_Resize(object sender, EventArgs e)
        {
            Rectangle bounds = groupBox1.Parent.ClientRectangle;
            groupBox1.Left = (bounds.Width - groupBox1.Width) / 2;
            groupBox1.Top = (bounds.Height - groupBox1.Height) / 2;
        }
        /// <summary>
        /// Lists every channel that has a serial and is not a vibration sensor. Selecting the first
        /// entry raises cbGauge_SelectedIndexChanged, which loads that gauge's mode and period into
        /// the controls.
        /// </summary>
        private void FillSampleRates()
        {
            cbGauge.Items.Clear();
            int gaugeCount = 0;
            foreach (FSKChannel fc in io.boards[0].ramChannels)
            {
                if (!string.IsNullOrEmpty(fc.serial) && !fc.isVibration()) 
                {
                    cbGauge.Items.Add(fc.serial);
                }
                gaugeCount++;
            }
            if (cbGauge.Items.Count > 0)
            {
                cbGauge.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Finds the channel whose serial is selected and applies the chosen mode and its period
        /// range. If no serial matches, a new FSKChannel outside ramChannels receives the mode, so
        /// the board is unchanged.
        /// </summary>
        private void cbMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (io.boards != null)
            {
                FSKChannel selected = new FSKChannel();
                foreach (FSKChannel fchans in io.boards[0].ramChannels)
                {
                    if (fchans.serial.Equals(cbGauge.SelectedItem))
                    {
                        selected = fchans;
                        break;
                    }
                }
                if (selected != null)
                {
                    setGaugeMode(selected);
                    setSampleRateRange(selected.currentMode);
                }
            }
        }
        /// <summary>
        /// Normal mode (index 0) raises a period below 1 s to 1. Fast mode (index 1) lowers a
        /// period of 1 s or more to 0.9. Periods from 0.6 to below 1 give Fast. Shorter periods
        /// give FastLowTemp or FastLowPress depending on the radio choice, so 0.4 with Pressure
        /// Only gives FastLowPress. With no radio item selected, the mode is left as it was.
        /// </summary>
        private void setGaugeMode(FSKChannel fc)
        {
            if (cbMode.SelectedIndex == 0)
            {
                if (Convert.ToDouble(seSampelRate.Text) < 1){seSampelRate.Text = "1";}
                fc.currentMode = FSKChannel.SelectedModes.Normal;
            }
            if (cbMode.SelectedIndex == 1)
            {
                if (Convert.ToDouble(seSampelRate.Text) >= 1){seSampelRate.Text = "0.9";}
                if (Convert.ToDouble(seSampelRate.Text) < 1 && Convert.ToDouble(seSampelRate.Text) >= .6) //fast mode sampe rate
                {
                    fc.currentMode = FSKChannel.SelectedModes.Fast;
                }
                else if (Convert.ToDouble(seSampelRate.Text) < .6)
                {
                    if (rgOnlys.SelectedIndex == 0)
                    {
                        fc.currentMode = FSKChannel.SelectedModes.FastLowTemp;
                    }
                    else if (rgOnlys.SelectedIndex == 1)
                    {
                        fc.currentMode = FSKChannel.SelectedModes.FastLowPress;
                    }
                }
            }
        }
        /// <summary>
        /// Loads the selected gauge's mode into the controls. The low modes take their period from
        /// tempGate or pressGate. Setting cbMode.SelectedIndex raises cbMode_SelectedIndexChanged
        /// when the index changes. A period outside the spin range is replaced by the minimum, so 5
        /// s in a fast mode becomes 0.1.
        /// </summary>
        private void cbGauge_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (io.boards != null)
            {
                FSKChannel selected = new FSKChannel();
                foreach (FSKChannel fchans in io.boards[0].ramChannels)
                {
                    if (fchans.serial.Equals(cbGauge.SelectedItem))
                    {
                        selected = fchans;
                        break;
                    }
                }
                if (selected != null)
                {
                    if (selected.currentMode == FSKChannel.SelectedModes.Normal)
                    {
                        cbMode.SelectedIndex = 0;
                    }
                    if (selected.currentMode == FSKChannel.SelectedModes.Fast)
                    {
                        cbMode.SelectedIndex = 1;
                        rgOnlys.Enabled = false;
                     }
                    if (selected.currentMode == FSKChannel.SelectedModes.FastLowTemp)
                    {
                        cbMode.SelectedIndex = 1;
                        selected.sampleRate = selected.tempGate;
                        rgOnlys.SelectedIndex = 0;
                        rgOnlys.Enabled = true;

                    }
                    if (selected.currentMode == FSKChannel.SelectedModes.FastLowPress)
                    {
                        cbMode.SelectedIndex = 1;
                        selected.sampleRate = selected.pressGate;
                        rgOnlys.SelectedIndex = 1;
                        rgOnlys.Enabled = true;
                    }
                    setSampleRateRange(selected.currentMode);
                    if (selected.sampleRate >= (double)seSampelRate.Properties.MinValue && selected.sampleRate <= (double)seSampelRate.Properties.MaxValue)
                    {
                        seSampelRate.Text = selected.sampleRate.ToString();
                    }
                    else
                    {
                        selected.sampleRate = (double)seSampelRate.Properties.MinValue;
                        seSampelRate.Text = selected.sampleRate.ToString();
                    }
                }
            }
        }
        /// <summary>
        /// Normal mode fixes the period at 1 and makes the spin read-only with a 1-65535
        /// whole-number range. The fast modes allow 0.1-0.9 in steps of 0.1. Before the radio group
        /// is enabled or disabled, a disabled group is reset to Pressure Only. The group is enabled
        /// only for periods below 0.6.
        /// </summary>
        private void setSampleRateRange(FSKChannel.SelectedModes fc)
        {
            switch (fc)
            {
                case FSKChannel.SelectedModes.Normal:
                    if (seSampelRate.Value != 1) { seSampelRate.Value = 1; }
                    seSampelRate.Properties.IsFloatValue = false;
                    seSampelRate.Properties.Increment = 1;
                    seSampelRate.Properties.MinValue = 1;
                    seSampelRate.Properties.MaxValue = 65535;
                    seSampelRate.ReadOnly = true;
                    break;
                case FSKChannel.SelectedModes.FastLowTemp:
                case FSKChannel.SelectedModes.FastLowPress:
                case FSKChannel.SelectedModes.Fast:
                    seSampelRate.Properties.IsFloatValue = true;
                    seSampelRate.Properties.Increment = 0.1M;
                    seSampelRate.Properties.MinValue = 0.1M;
                    seSampelRate.Properties.MaxValue = 0.9M;
                    seSampelRate.ReadOnly = false;
                    break;
            }
            double v = Convert.ToDouble(seSampelRate.Text);
            if (!rgOnlys.Enabled) { rgOnlys.SelectedIndex = 1; }
            if (v < .6)
            {
                rgOnlys.Enabled = true;
            }
            else
            {
                rgOnlys.Enabled = false;
            }
        }
        /// <summary>
        /// Applies the same radio-group rule as setSampleRateRange whenever the period changes, so
        /// the temperature or pressure choice is offered only below 0.6 s.
        /// </summary>
        private void seSampelRate_ValueChanged(object sender, EventArgs e)
        {
            double newRate = Convert.ToDouble(seSampelRate.Text);
            if (io.boards != null)
            {
                FSKChannel selected = new FSKChannel();
                foreach (FSKChannel fchans in io.boards[0].ramChannels)
                {
                    if (fchans.serial.Equals(cbGauge.SelectedItem))
                    {
                        selected = fchans;
                        break;
                    }
                }
                if (selected != null)
                {
                    if(!rgOnlys.Enabled) { rgOnlys.SelectedIndex = 1; }
                    if (newRate < .6)
                    {
                        rgOnlys.Enabled = true;
                    }
                    else
                    {
                        rgOnlys.Enabled = false;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the selected channel's position in ramChannels, or the channel count when no
        /// serial matches. The channel is changed in place: Ratio is 100 for an enabled Pressure
        /// Only choice and 0 otherwise, and the mode and period come from the controls before
        /// ChnageSelectedMode applies them.
        /// </summary>
        private int ReadSensorControl()
        {
            int sI = 0;
            if (io.boards != null)
            {
                FSKChannel selected = new FSKChannel();
                foreach (FSKChannel fchans in io.boards[0].ramChannels)
                {
                    if (fchans.serial.Equals(cbGauge.SelectedItem))
                    {
                        selected = fchans;
                        break;
                    }
                    sI++;
                }
                if (selected != null)
                {
                    selected.Ratio = 0;
                    if (rgOnlys.Enabled && rgOnlys.SelectedIndex == 1)
                    {
                        selected.Ratio = 100;
                    }
                }
                setGaugeMode(selected);
                selected.sampleRate = Convert.ToDouble(seSampelRate.Text);
                selected.ChnageSelectedMode(selected.currentMode);
            }
            return sI;
        }
        /// <summary>
        /// Ctrl+Shift+G switches admin mode, using the title to tell the current state. Every key
        /// is marked handled.
        /// </summary>
        private void FICConfigForm_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Control && e.Shift && e.KeyCode == (Keys.G))
            {
                if(this.Text.Contains("Admin")) { setAdmin(false); } else { setAdmin(true); }
            }
            e.Handled = true;
        }
        /// <summary>
        /// The admin marker in the title is also what customRowCellEdit checks before giving OEM
        /// cells their editors.
        /// </summary>
        private void SetFormText()
        {
            this.Text = String.Format("FIC Config Form (Image Loaded From:{0}) {1}", loadedFrom, bolAdmin ? "*Admin Mode*" : string.Empty);
        }
        /// <summary>
        /// Callback given to each real-time tab's user control. After confirmation it stops saving
        /// if active, clears the first two chart series, empties the run data and restarts its
        /// sequence. The grid is then rebound to the emptied data.
        /// </summary>
        private void ClearData(object sender)
        {
            if (MessageBox.Show("This will stop the saving of data and clear both the graph and data grid do you wish to continue?", "Stop Saving", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                ucChartForm2TabInfo ucInfo = (ucChartForm2TabInfo)sender;
                if (io.tool.CurrentRunMgr.saveToDB)
                {
                    bbtnStartSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
                    bbtnStopSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
                    onStopSaving();
                }
                if (ucInfo.chart1.Series.Count > 0)
                {
                    ucInfo.chart1.Series[0].Points.Clear();
                    if (ucInfo.chart1.Series.Count > 1)
                    { ucInfo.chart1.Series[1].Points.Clear(); }
                }
                ucInfo.gcRawData.DataSource = null;
                ucInfo.gaugeRunManager.cdata.Clear();
                ucInfo.gaugeRunManager.resetSequence();
                ucInfo.gcRawData.DataSource = ucInfo.gaugeRunManager.cdata;
            }
        }
        /// <summary>
        /// While auditing or configuring sensors with no gauges, tabs that already show data are
        /// removed, and waiting tabs are kept. Each gauge without a tab tagged with its serial gets
        /// a hidden tab. Its Name ends in "-Real-Time", which StopRealTime and SetButtons match.
        /// Its Text says it is waiting until portUpdate sees data. Only the first gauge's tab shows
        /// the polling period control, from 0.1 to 300 s with a default of 5.
        /// </summary>
        private void tabUpdate(int mode)
        {
            if (io.readingMode == GaugeReadingMode.SensorAudit || io.readingMode == GaugeReadingMode.SensorConfig)
            {
                if (io.getGaugeCount() <= 0)
                {
                    List<DevExpress.XtraTab.XtraTabPage> toRemove = new List<DevExpress.XtraTab.XtraTabPage>();
                    foreach (DevExpress.XtraTab.XtraTabPage tp in xtraTabControl1.TabPages)
                    {
                        if (tp.Text.Contains("Real") && !tp.Text.Contains("Waiting"))
                        { toRemove.Add(tp); }
                    }
                    foreach (DevExpress.XtraTab.XtraTabPage tp in toRemove)
                    {
                        xtraTabControl1.TabPages.Remove(tp);
                    }
                }
            }
            for (int i = 0; i < io.getGaugeCount(); i++)
            {
                FSKGauge curGauge = (FSKGauge)io.getTool(i);
                bool found = false;
                foreach (DevExpress.XtraTab.XtraTabPage tp in xtraTabControl1.TabPages)
                {
                    if (tp.Tag != null && tp.Tag as string == curGauge.serialNumber)
                    {
                            found = true;
                            break;
                    }
                }
                if (!found)
                {
                    ucChartForm2TabInfo ss = new ucChartForm2TabInfo();
                    ss.Dock = DockStyle.Fill;
                    ss.CurrentMode = ucChartForm2TabInfo.Mode.RealTime;

                    if (i == 0)//hide sample rate other than for X30 gauge
                    {
                        ss.sampleRate.Minimum = 0.1M;
                        ss.sampleRate.Maximum = 300;
                        ss.sampleRate.DecimalPlaces = 1;
                        ss.sampleRate.Increment = 0.1M;
                        ss.sampleRate.Value = 5M;
                        ss.sampleRate.Visible = true;
                        ss.lblSampleRate.Visible = true;
                    }
                    else
                    { ss.sampleRate.Visible = false; ss.lblSampleRate.Visible = false; }

                    ss.clearData = new ucChartForm2TabInfo.ClearData(ClearData);
                    ss.gaugeRunManager = curGauge.CurrentRunMgr;

                    DevExpress.XtraTab.XtraTabPage p = new DevExpress.XtraTab.XtraTabPage();
                    p.Name = p.Text = String.Format("{0}-Real-Time", curGauge.SerialNumber);
                    p.Controls.Add(ss);
                    p.Text = "Real Time Waiting On Gauge Data";
                    p.PageVisible = false;
                    p.Tag = curGauge.serialNumber; // going to use this to identity the page will just allowing duplicate addition
                    addTabPage(p);
                }
            }
        }
        /// <summary>
        /// Runs tabUpdate on the UI thread in both branches. Invoke from the UI thread runs it at
        /// once. When the board has gauges, portUpdate is subscribed once, and audit mode is
        /// requested unless io is already reading raw or audit data.
        /// </summary>
        private void StartRealTime()
        {
            UpdateTabDelegate g1 = new UpdateTabDelegate(tabUpdate);

            if (io.boards == null || io.boards[0].NoGaugeMode)
            {
                this.Invoke(g1, new object[] { 0 });
            }
            else if (!io.boards[0].NoGaugeMode && (io.boards[0].gauges != null))
            {
                this.Invoke(g1, new object[] { 0 });
                io.listener -= portUpdate;
                io.listener += portUpdate;
                if (io.readingMode != GaugeReadingMode.RawData && io.readingMode != GaugeReadingMode.Audit)
                {
                    io.setAuditMode();
                }
            }
        }
        /// <summary>
        /// Removes every page whose Name contains "Real", ends any saving and stops io from raising
        /// real-time data. Its caller progressMeterStart relies on this before each device
        /// operation.
        /// </summary>
        private void StopRealTime()
        {
            List<DevExpress.XtraTab.XtraTabPage> toRemove = new List<DevExpress.XtraTab.XtraTabPage>();
            foreach (DevExpress.XtraTab.XtraTabPage tp in xtraTabControl1.TabPages)
            {
                if (tp.Name.Contains("Real"))
                { toRemove.Add(tp); }
            }
            foreach (DevExpress.XtraTab.XtraTabPage tp in toRemove)
            {
                xtraTabControl1.TabPages.Remove(tp);
            }
            if(io.savingToDB) { onStopSaving(); }
            io.listener -= portUpdate;
            io.readingMode = GaugeReadingMode.None;
        }
        private void addTabPage(DevExpress.XtraTab.XtraTabPage tp)
        {
            xtraTabControl1.TabPages.Add(tp);
        }
        /// <summary>
        /// Restarts real-time tabs after an upload or completed run when gauges exist. New data is
        /// handled on the UI thread: tabs already showing data are refreshed for each gauge whose
        /// serial appears in their text and that has data, and are made visible. The visible period
        /// control sets the polling rate in ms, so 5 s gives 5000. Controls that are not chart tabs
        /// fail the cast and are skipped.
        /// </summary>
        private void portUpdate(object sender, EventArgs e)
        {
            if (e is GaugeIOEvent)
            {
                GaugeIOEvent ee = (GaugeIOEvent)e;
                if (ee.type == GaugeIOEventType.UploadBoardSuccessful)
                {
                    if (io.getGaugeCount() > 0)
                    {
                        StartRealTime();
                    }
                }
                else if (ee.type == GaugeIOEventType.Terminate)
                {
                    if (ee.message.Contains("Complete") && io.getGaugeCount() > 0)
                    {
                        StartRealTime();
                    }
                }
                if (ee.type == GaugeIOEventType.NewData)
                {
                    if (this.InvokeRequired)
                    {
                        // The tab pages are updated on the UI thread, because new data arrives
                        // from IO events.
                        this.BeginInvoke(new Action(() => { portUpdate(sender, e); }));
                        return;
                    }
                    DevExpress.XtraTab.XtraTabPage tpToRemove = null;
                    foreach (DevExpress.XtraTab.XtraTabPage temp in xtraTabControl1.TabPages)
                    {
                        string name = temp.Text;
                        if (name.Contains("Real") && !name.Contains("Waiting"))
                        {
                            foreach (Control c in temp.Controls)
                            {
                                try
                                {
                                    ucChartForm2TabInfo ss = (ucChartForm2TabInfo)c;
                                    if (ss != null)
                                    {
                                        //this could be a problem because it rebinds the graph back to the current runmanger
                                        foreach (FSKGauge gauge in io.boards[0].gauges)
                                        {
                                            if (temp.Text.Contains(gauge.SerialNumber) && gauge.CurrentRunMgr.cdata.Count > 0)
                                            {
                                                if (ss.gaugeRunManager == null)
                                                { ss.gaugeRunManager = gauge.CurrentRunMgr;}
                                                ss.RefreshData();
                                                temp.PageVisible = true;
                                            }
                                        }
                                        if (ss.sampleRate.Visible)
                                        {
                                            io.SetPollingRate(Convert.ToInt32(Convert.ToDouble(ss.sampleRate.Value) * 1000.0));
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                        // A page still titled as waiting is removed once io.tool has more than two
                        // data points. Otherwise setTabText retitles it, which drops the word
                        // "Waiting", so later events reach the refresh branch above.
                        if (name.Contains("Real") && name.Contains("Waiting") && io.tool.CurrentRunMgr.cdata.Count > 2)
                        { tpToRemove = temp;}
                        else if (name.Contains("Real") && name.Contains("Waiting"))
                        { setTabText(temp, io.tool.CurrentRunMgr.cdata.Count.ToString()); }
                    }
                    if (tpToRemove != null)
                        xtraTabControl1.TabPages.Remove(tpToRemove);
                }
            }
        }

        /// <summary>
        /// Shows Stop Save instead of Start Save before asking for a folder. Cancelling the folder
        /// dialog leaves the buttons switched.
        /// </summary>
        private void btnStartSave_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            btnStartSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            btnStopSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
            onStartSaving();
        }

        private void btnStopSave_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            btnStartSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
            btnStopSave.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            onStopSaving();
        }
        /// <summary>
        /// After a folder is chosen, each gauge gets a file named by serial and the current time as
        /// yyyyMMddhhmmss, where hh is the 12-hour clock. A counter suffix such as "_1" or "_2" is
        /// added until the name is free. Each run manager is given the file, the enabled and
        /// high-speed channels and units, and storage mode and saving are switched on. An exception
        /// stops the loop and is shown.
        /// </summary>
        private void onStartSaving()
        {
            GaugeStorageMode gu = GaugeStorageMode.Teac;
            StringBuilder sb = new StringBuilder();
            FolderBrowserDialog folderDlg = new FolderBrowserDialog();
            folderDlg.Description = "Select Save Location";
            if (folderDlg.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    foreach (BaseGauge gauge in io.boards[0].gauges)
                    { 
                        int counter = 0;
                        string dataFile = "";
                        do
                        {
                            if (counter == 0)
                            {
                                dataFile =String.Format("{0}\\{1}_{2}{3}{4}{5}{6}{7}.csv", folderDlg.SelectedPath, gauge.SerialNumber, DateTime.Now.ToString("yyyy"),
                                    DateTime.Now.ToString("MM"), DateTime.Now.ToString("dd"), DateTime.Now.ToString("hh"),
                                    DateTime.Now.ToString("mm"), DateTime.Now.ToString("ss")); 
                            }
                            else
                            {
                                dataFile = String.Format("{0}\\{1}_{2}{3}{4}{5}{6}{7}_{8}.csv", folderDlg.SelectedPath, gauge.SerialNumber, DateTime.Now.ToString("yyyy"),
                                    DateTime.Now.ToString("MM"), DateTime.Now.ToString("dd"), DateTime.Now.ToString("hh"),
                                    DateTime.Now.ToString("mm"), DateTime.Now.ToString("ss"), counter); 
                            }
                            counter++;
                        } while (System.IO.File.Exists(dataFile));
                        gauge.CurrentRunMgr.exportFile = dataFile;
                        gauge.CurrentRunMgr.EnabledFeatures = gauge.EnabledChannels; 
                        gauge.CurrentRunMgr.HighSpeedChans = gauge.HighSpeedChannels; 
                        gauge.CurrentRunMgr.FeatureUnits = gauge.FeatureUnits; 

                        gauge.toolIO.setStorageMode(gu);
                        gauge.toolIO.setSaveToDB(true);
                        gauge.CurrentRunMgr.setSavingData(true);
                        gauge.gaugeRunMgr.getExportName();
                        sb.AppendFormat("Saving Sensor {0} to ", gauge.serialNumber);
                        if (!string.IsNullOrEmpty(gauge.CurrentRunMgr.dataFile))
                        {
                            sb.AppendFormat(" file '{0}'", gauge.CurrentRunMgr.dataFile);
                        }
                        else
                        {
                            sb.AppendFormat(" folder '{0}'", GaugeRunMgr.exportPath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
        /// <summary>
        /// Turns off database saving and data saving on every gauge of the board.
        /// </summary>
        private void onStopSaving()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Saved Data to file ");
            foreach (BaseGauge gauge in io.boards[0].gauges)
            {
                gauge.toolIO.setSaveToDB(false);
                gauge.setSavingData(false);
                sb.Append(gauge.CurrentRunMgr.dataFile);
            }
        }
        /// <summary>
        /// Marshals to the UI thread when needed, then titles the page with its name and the point
        /// count, for example "S1-Real-Time-Point 1 of 2".
        /// </summary>
        private void setTabText(DevExpress.XtraTab.XtraTabPage tp, string text)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(() => { setTabText(tp, text); }));
                return;
            }
            tp.Text = String.Format("{0}-Point {1} of 2", tp.Name, text);
        }
    }
}
