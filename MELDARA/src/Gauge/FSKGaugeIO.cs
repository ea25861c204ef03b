/*
 * Reads and configures surface boards and their downhole gauges over one serial port, in two ways.
 * In test-cal mode it drives the board's text menu with control codes, waits for echoed prompts,
 * steps through channels one by one and moves config images by XModem. Otherwise it reads board
 * settings and channel registers through Modbus and writes settings back the same way. Both ways
 * fill the shared boards list through getSurfaceBoard, and getTool and getGaugeCount index the
 * gauges in that list. setMode then polls those gauges in a loop, or hands over to a line-reading
 * loop in test-cal mode, until readingMode changes elsewhere; long operations can also be started
 * on their own threads.
 */
using System;
using System.Collections.Generic;
using FTD2XX_NET;
using System.IO;
using System.Threading;
using System.Text;

using MELDARA.Common;

namespace MELDARA.Gauge
{
    /// <summary>
    /// Talks to FSK surface boards: a serial menu protocol for test-cal mode and XModem configs,
    /// and Modbus for board settings and live readings.
    /// </summary>
    public class FSKGaugeIO : BaseGaugeIO
    {
        /// <summary>
        /// Menu control codes for test-cal mode. After each is sent, the board echoes the menu
        /// letter 'A' + code - 1 and a caption. locateChannel builds the same letter, so code 5
        /// waits for '^E'. In this class resetSurfaceFSK sends the reset code, startReadTestCal the
        /// firmware code, getOverallConfig the get-config code, getConfig the cal-from code and
        /// uploadConfig the cal-to code.
        /// </summary>
        private const byte Rev0_FSK_Host              = 94;
        private const byte Rev0_FSK_FindGauges        = 1;
        private const byte Rev0_FSK_ShutDown          = 2;
        private const byte Rev0_FSK_Reset             = 3;
        private const byte Rev0_FSK_CalibToGauge      = 4;
        private const byte Rev0_FSK_CalibFromGauge    = 5;
        private const byte Rev0_FSK_TryGauge          = 6;
        private const byte Rev0_FSK_EditGauge         = 7;
        private const byte Rev0_FSK_StopGauge         = 8;
        private const byte Rev0_FSK_GaugeStatus       = 9;
        private const byte Rev0_FSK_GaugeAddress      = 10; 
        private const byte Rev0_FSK_GaugeSerial       = 11;
        private const byte Rev0_FSK_EditConfig        = 12;
        private const byte Rev0_FSK_FirmwareInfo      = 13;
        private const byte Rev0_FSK_AnalysisLine      = 14;
        private const byte Rev0_FSK_GetConfig         = 15;
        private const byte Rev0_FSK_ProgramConfig     = 16;
        private const byte Rev0_FSK_EraseProgram      = 17;
        private const byte Rev0_FSK_ToggleAutoVolt    = 18;
        private const byte Rev0_FSK_SyncGauges        = 19;
        private const byte Rev0_FSK_UnSyncGauges      = 21;
        private const byte Rev0_FSK_AdjustVoltage     = 22;
        private const byte Rev0_FSK_StatusSRO         = 26;
        private const byte Rev0_FSK_Esc               = 27;

        /// <summary>
        /// Register offset added to holdingRegisterBase to read the board status.
        /// GetCurrentFICStatus reads one register there and maps its first byte through
        /// FSKSurface.surfaceStatus.
        /// </summary>
        private const short FSK_RegStatusGages = 104;

        private const short FSK_GaugeTypeQtz    = 1;
        private const short FSK_GaugeTypeCap    = 2;
        private const short FSK_GaugeTypeVib    = 3;
        private const short FSK_GaugeTypeQTIEG  = 4;

        /// <summary>
        /// Captions the board echoes for its menu entries. startReadTestCal waits for the firmware
        /// caption after sending its code. The other waits in this class use shorter text such as
        /// 'Reset', 'NOW' or the bare '^' prefix.
        /// </summary>
        private const string Rev0_FSK_ShutDownStr       = "^B Shut Down";
        private const string Rev0_FSK_CalibToGaugeStr   = "^D Cal TO Gage";
        private const string Rev0_FSK_CalibFromGaugeStr = "^E Cal FROM Gage";
        private const string Rev0_FSK_TryGaugeStr       = "^F Try Gage";
        private const string Rev0_FSK_EditGaugeStr      = "^G Edit Gage";
        private const string Rev0_FSK_StopGaugeStr      = "^H Stop Gage";
        private const string Rev0_FSK_GaugeStatusStr    = "^I Gage Status";
        private const string Rev0_FSK_GaugeAddressStr   = "^J Gage Address";
        private const string Rev0_FSK_GaugeSerialStr    = "^K Gage Serial";
        private const string Rev0_FSK_EditConfigStr     = "^L Edit Config";
        private const string Rev0_FSK_FirmwareInfoStr   = "^M Firmware Info";
        private const string Rev0_FSK_AnalysisLineStr   = "^N Analyze Line";
        private const string Rev0_FSK_GetConfigStr      = "^O Get Config";
        private const string Rev0_FSK_ProgramConfigStr  = "^P Program Config";
        private const string Rev0_FSK_EraseProgramStr   = "^Q Erase Gage Prog";
        private const string Rev0_FSK_ToggleAutoVoltStr = "^M Toggle AutoVolt";
        private const string Rev0_FSK_AdjustVoltageStr  = "^V Adjust Voltage";
        private const string Rev0_FSK_AutoVoltOnStr     = "Auto Volt is On";
        private const string Rev0_FSK_AutoVoltOffStr    = "Auto Volt is Off";
        /// <summary>
        /// locateChannel finds this label in the reply and cuts the text just past it before
        /// pulling out the channel and address numbers.
        /// </summary>
        private const string Rev0_FSK_ChanNoStr         = "Chan No =>";

        private const string Rev0_FSK_NoneStr           = "None";
        private const string Rev0_FSK_OkayStr           = "Okay";
        private const string Rev0_FSK_XferBeginStr       = "BEGIN TRANSFER";
        private const string Rev0_FSK_XferCompleteStr    = "TRANSFER COMPLETE";
        private const string Rev0_FSK_XferOkayStr        = "Transfer OKAY";
        private const string Rev0_FSK_XmodemReceiveStr    = "Receive XModem Data NOW";

        /// <summary>
        /// Substrings looked for in the text that GetCurrentFICStatus returns. readSurfaceBoard and
        /// RebootSurfaceBoard poll until the running text appears, and readSurfaceBoard also treats
        /// the idle text as a board with no gauges.
        /// </summary>
        private const string Rev0_FSK_StatusRunStr     =   "Running";
        private const string Rev0_FSK_StatusIdleStr    =   "Idling";
        // Status reads left unanswered before a board is given up for lost.
        private const int FSK_StatusNoAnswerLimit = 3;

        /// <summary>
        /// Function codes that FICFunctionRegister writes as the first byte of the function
        /// register, with the gauge index as the second byte. This class sends the reboot, clear,
        /// sync toggle and idle/stop codes through it, and setGaugeAddress writes the value 7
        /// directly on 2.x firmware.
        /// </summary>
        private const short FSK_FuncCode_Reboot = 1;
        private const short FSK_FuncCode_ClearEEProm = 2;
        private const short FSK_FuncCode_ToggleSync = 3;
        private const short FSK_FuncCode_ReadGaugeStatus = 4;
        private const short FSK_FuncCode_ReadGaugeControl = 5;
        private const short FSK_FuncCode_WriteGaugeControl = 6;
        private const short FSK_FuncCode_ChangeGaugeAddress = 7;
        private const short FSK_FuncCode_ScanAllGaugeAddress = 8;
        private const short FSK_FuncCode_ShowDownSurface = 9;
        private const short FSK_FuncCode_IdleStopGauge = 10;
        private const short FSK_FuncCode_TryStartGauge = 11;
        private const short FSK_FuncCode_ReadGaugeInfo = 12;

        private const int FSK_GaugeError_IllegalCommand = 1;
        private const int FSK_GaugeError_IllegalAddress = 2;
        private const int FSK_GaugeError_IllegalData = 3;
        private const int FSK_GaugeError_SurfaceFailure = 4;
        private const int FSK_GaugeError_SurfaceBusy = 6;
        private const int FSK_GaugeError_NoGaugeResponse = 129;
        private const int FSK_GaugeError_InvalidGauge = 130;
        private const int FSK_GaugeError_InvalidCommand = 131;
        private const int FSK_GaugeError_IllegalData2 = 133;
        private const int FSK_GaugeError_UknownExceptionFromGauge = 134;
        private const int FSK_GaugeError_CRCError = 135;
        private const int FSK_GaugeError_UnknownCommand = 136;
        private const int FSK_GaugeError_BadResponseSize = 137;
        private const int FSK_GaugeError_CalFuncNotSet = 138;
        private const int FSK_GaugeError_CalDataTooBig = 139;
        private const int FSK_GaugeError_GaugeFlashFail = 140;

        /// <summary>
        /// Mode characters for setMode and testCalSetMode. Only the calibrate character is tested,
        /// so any other character, the audit one included, starts an audit run with run mode 'A'.
        /// </summary>
        private const char CalibrateModeCmd      = '2';
        private const char AuditModeCmd          = '3';
        private const byte SurfFuncReboot        = 0x01;

        public bool escapeFlag;
        public bool testCalMode;
        /// <summary>
        /// Milliseconds that setMode sleeps between polling cycles. SetPollingRate replaces it.
        /// </summary>
        public int pollingInterval = 5000;
        /// <summary>
        /// Milliseconds that testCalSetMode waits on the data event when no complete line is
        /// buffered. After a timeout the loop only checks its exit conditions and waits again.
        /// </summary>
        public int waitForDataEvent = 2000;
        public int waitWriteTimeout = 1000;
        public int waitXmodemRetry = 10;
        public int waitXModemInterval = 100;
        /// <summary>
        /// Modbus link over the same serial port. uploadConfigModbus replaces it with a new
        /// instance after switching the port's address and speed, so other code should not keep its
        /// own reference to it.
        /// </summary>
        public ModBus modBus;
        /// <summary>
        /// The config being worked on. uploadConfig(FSKConfig) and uploadConfigs set it before
        /// sending, and getConfig sets it after a download. getConfig sets it to null first, and
        /// startReadTestCal's loop goes on only while it is non-null.
        /// </summary>
        public FSKConfig config;
        /// <summary>
        /// Every surface board found so far. getSurfaceBoard creates the list on first use and adds
        /// boards to it. getTool, getGaugeCount and the polling loops read it in order.
        /// </summary>
        public List<FSKSurface> boards;
        public static int callCount = 0;

        /// <summary>
        /// The ModBus object wraps the same port handed to the base class. DTR use is on by
        /// default, and startReadTestCal turns it off when the text menu is used.
        /// </summary>
        public FSKGaugeIO(GaugeStorageMode mode, SerialCommPort port)
            : base("FSK", mode, port)
        {
            modBus = new ModBus(port);
            this.usesDTR = true;
        }
        /// <summary>
        /// Stores the rate in milliseconds for the sleep between setMode cycles and always returns
        /// true. The loop reads the field each time, so the new rate takes effect at the next
        /// sleep.
        /// </summary>
        public override bool SetPollingRate(int rate)
        {
            this.pollingInterval = rate;
            return true;
        }
        /// <summary>
        /// Turns a flat gauge index into a gauge, walking the boards in list order. For example,
        /// with two counted boards holding 2 and 3 gauges, index 3 is past the first board, so the
        /// offset becomes 2 and gauges[1] of the second board is returned. An index at or past the
        /// total returns null.
        /// </summary>
        public override BaseGauge getTool(int idx)
        {
            int offset = 0;
            int gagueIdx = -1;
            FSKGauge gauge = null;
            if (this.boards != null)
            {
                foreach (FSKSurface b in this.boards)
                {
                    // Boards with address 0 are skipped unless in test-cal mode. The index counts
                    // through the gauges of the remaining boards in order.
                    if (b.address == 0 && testCalMode == false)
                        continue;
                    if (b.gauges != null)
                    {
                        if (idx < offset + b.gauges.Count)
                        {
                            gagueIdx = idx - offset;
                            gauge = b.gauges[gagueIdx];
                            return gauge;
                        }
                        offset += b.gauges.Count;
                    }
                }
            }
            return gauge;
        }
        /// <summary>
        /// Boards whose gauge list is still null add nothing to the total.
        /// </summary>
        public override int getGaugeCount()
        {
            int count = 0;
            if (this.boards != null)
            {
                foreach (FSKSurface b in this.boards)
                {
                    // Counts over the same boards as getTool, so the indexes and the count agree.
                    if (b.address == 0 && testCalMode == false)
                        continue;
                    if (b.gauges != null)
                    {
                        count += b.gauges.Count;
                    }
                }
            }
            return count;
        }
        /// <summary>
        /// Makes the gauge the current tool and registers it with the first board, which
        /// getSurfaceBoard(0) supplies and creates when no board exists yet. The unit names are
        /// looked up in the FSKUnits tables with the board's unit codes, so those codes must be
        /// valid indexes. Either branch that adds the gauge sets its channel number to 1.
        /// </summary>
        public override void setTool(BaseGauge gauge)
        {
            gauge.ToolIO = this;
            this.tool = gauge;
            FSKGauge fskGauge = gauge as FSKGauge;
            FSKSurface b = getSurfaceBoard(0);
            // The first gauge on a board also gets the board's units. Later gauges are added only
            // if their serial is not present yet.
            if (b.gauges == null)
            {
                b.gauges = new List<FSKGauge>();
                fskGauge.channelNo = 1;
                fskGauge.TempUnit = FSKUnits.temperatureUnits[b.tempUnits];
                fskGauge.PressUnit = FSKUnits.pressureUnits[b.pressUnits];
                fskGauge.VibUnit   = FSKUnits.vibrationUnits[b.vibUnits];
                b.gauges.Add(fskGauge);
            }
            else
            {
                bool foundOne = false;
                foreach (FSKGauge g in b.gauges)
                {
                    if (g.serialNumber.Equals(gauge.SerialNumber))
                    {
                        foundOne = true;
                        break;
                    }
                }
                if (foundOne == false)
                {
                    b.gauges.Add(fskGauge);
                    fskGauge.channelNo = 1;
                }
            }
        }

        /// <summary>
        /// Adds the board's settings to a gauge's variables under keys that begin 'Sfc.'.
        /// readSurfaceBoard calls it for each channel right after clearing that gauge's variables,
        /// and startReadTestCal calls it once for the first gauge. The static register base is
        /// stored as hex text, and the three float flags as 'Yes' or 'No'.
        /// </summary>
        private void addBoardVariables(BaseGauge tool, FSKSurface board)
        {
            tool.variables.Add("Sfc.Blk2", board.blockID2);
            tool.variables.Add("Sfc.Blk1", board.blockID1);
            tool.variables.Add("Sfc.CtrlWord", board.controlWord);
            tool.variables.Add("Sfc.LineVoltSetting", board.lineVoltSetting);
            tool.variables.Add("Sfc.CommVoltSetting", board.comVoltSetting);
            tool.variables.Add("Sfc.TargetSignal", board.targetSignal);
            tool.variables.Add("Sfc.GlobalRate", board.globalSetting);
            tool.variables.Add("Sfc.FirmwareRev", board.firmwareRev);
            tool.variables.Add("Sfc.SurfaceRev", board.surfaceRev);
            tool.variables.Add("Sfc.WordOrder", board.wordOrder);
            tool.variables.Add("Sfc.StaticRegBase", board.staticRegisterBase.ToString("X"));
            tool.variables.Add("Sfc.PressMult", board.pressMult);
            tool.variables.Add("Sfc.TempMult", board.tempMult);
            tool.variables.Add("Sfc.UsesTempFloat", (board.usesTempFloat()?"Yes":"No"));
            tool.variables.Add("Sfc.UsesPressFloat", (board.usesPressFloat()?"Yes":"No"));
            tool.variables.Add("Sfc.UsesVibFloat", (board.usesVibFloat()?"Yes":"No"));
            tool.variables.Add("Sfc.PressUnits", board.pressUnits);
            tool.variables.Add("Sfc.TempUnits", board.tempUnits);
        }

        /// <summary>
        /// Discovers boards and gauges over Modbus, or through the text menu in test-cal mode. The
        /// port's address setting picks one address, a list, or a scan of 1 to 8, and
        /// readSurfaceBoard reads each address into boards. Afterward empty boards are pruned,
        /// every gauge is marked FSK and gets its enabled channels filled, the count is reported
        /// and the port is closed. readingMode stays Info for the whole read except during the
        /// scan.
        /// </summary>
        public override void startReadTool()
        {
            this.readingMode = GaugeReadingMode.Info;
            clearErrors();

            if (testCalMode == true)
            {
                startReadTestCal();
                return;
            }

            int startAddress, stopAddress;
            bool scanAddresses = false;
            // An empty address, "NONE", "SCAN", "ALL" or "0" scans addresses 1 to 8. A list
            // separated by commas or semicolons reads each listed address.
            if (string.IsNullOrEmpty(this.port.address) || this.port.address.ToUpper().Equals("NONE") 
                                || this.port.address.ToUpper().Equals("SCAN")
                                || this.port.address.ToUpper().Equals("ALL")
                                || this.port.address.Equals("0"))
                scanAddresses = true;
            if (scanAddresses == false &&
                (this.port.address.Contains(",") || this.port.address.Contains(";")))
            {
                // Each listed field is read as an integer and passed to readSurfaceBoard without
                // the scanning flag, so an address with no board is reported as an error instead
                // of being skipped.
                Parser data = new Parser();
                data.splitLine(this.port.address, ",;", true, true);
                for (int i = 0; i < data.dataCount(); i++)
                {
                    startAddress = data.getInt(i);
                    readSurfaceBoard(startAddress);
                }
            }
            else
            {
                if (scanAddresses)
                {
                    this.readingMode = GaugeReadingMode.StartInfo;
                    // Modbus addresses 1 to 8 are tried in turn.
                    for (int i = 1; i <= 8; i++)
                    {
                        this.portUpdate(1, string.Format("Searching Modbus Address: {0}\n", i));
                        readSurfaceBoard(i,true);
                    }
                    this.readingMode = GaugeReadingMode.Info;
                }
                else
                {
                    // A single address is parsed with int.Parse, so the setting must be a plain
                    // integer such as '3' here. Text that is not a number throws from this method.
                    startAddress = int.Parse(this.port.address);
                    readSurfaceBoard(startAddress);
                }
            }
            // Boards without gauges are removed from the end back, and the first board is always
            // kept.
            int k = 0;
            if (boards != null && boards.Count > 0)
            {
                // For example, boards holding 2, 0 and 0 gauges end as one board. Boards holding
                // 0, 3 and 0 end as two, and the empty first board is kept.
                k = boards.Count - 1;
                while(k >= 0)
                {
                    if (k > 0)
                    {
                        if (boards[k].gauges == null || boards[k].gauges.Count == 0)
                        {
                            boards.RemoveAt(k);
                        }
                    }
                    k--;
                }
            }
            // hasShowData is set whether or not any gauges were found.
            this.hasShowData = true;
            if (boards != null)
            {
                foreach (FSKSurface board in boards)
                {
                    if (board.gauges != null)
                    {
                        foreach (FSKGauge gauge in board.gauges)
                        {
                            gauge.GaugeType = "FSK";
                            gauge.FillEnabledChannels();
                        }
                    }
                }
            }
            // The count comes from getGaugeCount, so boards still at address 0 are left out here
            // unless test-cal mode is on.
            int count = this.getGaugeCount();
            if (count <= 0)
            {
                portUpdate(4, string.Format("No Gauges Found on Port {0}", this.port.getPortName()));
            }
            else
            {
                portUpdate(3, string.Format("Found {0} Gauges on Port {1}", count, this.port.getPortName()));
            }
            // The port is closed before the final progress message, and setMode opens it again
            // when a run starts.
            this.close();
            this.portUpdate(1, "Download Complete");
        }
        public override void startCalibrationMode()
        {
            this.setMode(CalibrateModeCmd);
        }
        public override void startAuditMode()
        {
            this.setMode(AuditModeCmd);
        }
        /// <summary>
        /// Runs a calibrate or audit session on the boards read by startReadTool until readingMode
        /// is changed elsewhere or the port shuts down. With no boards it returns at once. Each
        /// cycle reads every channel of every gauge on boards with a nonzero address, turns a
        /// gauge's channels into one GaugePoint, reports a text line and then sleeps
        /// pollingInterval. In test-cal mode the work passes to testCalSetMode once the mode is
        /// set. Every started run is stopped at the end.
        /// </summary>
        public void setMode(char mode)
        {
            if (boards == null)
                return;
            this.openPort();
            // 'A' is the run mode for audit and 'C' the one for calibrate. It is handed to each
            // gauge's startRun.
            string runMode = "A";
            bool hasValue = false;
            string tempData;
            if (this.port.hasError())
            {
                string msg = string.Format("Error opening port: {0}\n", this.port.getError());
                this.setError(msg);
                return;
            }
            this.port.clearBuffer();

            if (mode == CalibrateModeCmd)
            {
                this.readingMode = GaugeReadingMode.Calibrate;
                runMode = "C";
            }
            else
            {
                this.readingMode = GaugeReadingMode.Audit;
            }
            // The timestamp and resetFlag are reset before the session so old values are not
            // carried in. In test-cal mode resetFlag is also an exit condition of testCalSetMode's
            // loop.
            this.dtUpdatedData = DateTime.Now;
            this.resetFlag = false;

            if (testCalMode == true)
            {
                testCalSetMode(mode);
                return;
            }

            // hasValue remembers the saving state last given to the gauges, starting from
            // savingToDB, so a change of savingToDB during the run is passed on once.
            hasValue = savingToDB;
            // currentMode is the snapshot the loops compare against. Another thread ends the
            // session by giving readingMode any other value.
            GaugeReadingMode currentMode = readingMode;
            double p1 = 0.0;
            double p2 = 0.0;
            tempData = "";
            double temp1 = 0.0;
            double temp2 = 0.0;
            double dtemp1 = 0.0;
            double dtemp2 = 0.0;
            double xvib = 0.0;
            double yvib = 0.0;
            double vibeTemp = 0.0;
            GaugePoint p;
            // Binary mode is set once before the polling loop, because every Modbus read depends
            // on it.
            this.port.setToBinary(20);
            foreach (FSKSurface board in boards)
            {
                if (board.address != 0)
                {
                    // Runs are started only for boards with a nonzero address, and those boards
                    // need a non-null gauge list here. Units and storage options are copied into
                    // each run manager before polling starts.
                    foreach (FSKGauge gauge in board.gauges)
                    {
                        gauge.startRun(storageMode, GaugePointType.Combined, runMode, this.savingToDB);
                        gauge.CurrentRunMgr.tempUnits = board.getTempUnits();
                        gauge.CurrentRunMgr.pressUnits = board.getPressUnits();
                        gauge.CurrentRunMgr.setStorageOptions(storageRate, storageRetention, storageSelection);
                    }
                }
            }
            try
            {
                byte[] gHealth = new byte[3];
                while (true)
                {
                    // data is cleared at the start of every cycle, not for each gauge.
                    this.data = "";
                    foreach (FSKSurface board in boards)
                    {
                        if (board.address != 0)
                        {
                            // Each nested loop checks the mode so that a mode change stops the
                            // reads partway through a cycle.
                            if (this.readingMode != currentMode)
                                break;

                            this.dtUpdatedData = DateTime.Now;
                            // wordOrder 0 means multi-register values are read high word first.
                            bool isBigEndianWordOrder = (board.wordOrder == 0);
                            bool hasTempFloat = board.usesTempFloat();
                            bool hasPressFloat = board.usesPressFloat();
                            bool hasVibFloat = board.usesVibFloat();
                            foreach (FSKGauge gauge in board.gauges)
                            {
                                if (this.readingMode != currentMode)
                                    break;

                                this.dtUpdatedData = DateTime.Now;
                                // The values are cleared for each gauge, so a channel that did not
                                // answer leaves zero in the point instead of the previous gauge's
                                // reading.
                                xvib = yvib = 0;
                                temp1 = temp2 = 0.0;
                                p1 = p2 = 0.0;
                                dtemp1 = dtemp2 = 0.0;
                                vibeTemp = 0.0;

                                // A gauge with no configs produces no point for this cycle.
                                if (gauge.configs.Count != 0 && gauge.configs.Count > 0)
                                {
                                    bool foundChannel = false;
                                    foreach (FSKConfig config in gauge.configs)
                                    {
                                        foreach (FSKChannel chan in config.channels)
                                        {
                                            if (this.readingMode != currentMode)
                                                break;

                                            // Each channel has a block of 27 registers starting at
                                            // staticRegisterBase, and channel addresses start at
                                            // 32. For example, address 34 with base 1000 reads
                                            // registers 1054 to 1080.
                                            short dataAddr = (short)(board.staticRegisterBase + (chan.addr - 32) * 27);
                                            modBus.address = board.address;
                                            // Function code 3 is the Modbus read of holding
                                            // registers. When the read fails, the channel is
                                            // skipped and keeps its old values, and the gauge
                                            // still gets a point if another of its channels
                                            // answered.
                                            if (modBus.sendCommand((byte)3, dataAddr, 27))
                                            {
                                                // The reader takes the reply in a fixed order: tool
                                                // type, revision, one skipped value, two health
                                                // bytes, packet and error counts, low and high
                                                // signal, time, then pressure, temperature, and X
                                                // and Y vibration. A change in this order moves
                                                // every later field, so the polling loop and
                                                // GetOneReading must keep the same layout.
                                                BinaryReader reader = new BinaryReader(new MemoryStream(modBus.record.data, false));
                                                foundChannel = true;
                                                chan.toolType = reader.ReadByte();
                                                chan.toolRev = reader.ReadByte();
                                                // surfaceRev decides the word order of this field
                                                // only. The value is read just to move past it.
                                                if (board.surfaceRev > 0)
                                                    Parser.readAltInt(true, reader);
                                                else
                                                    Parser.readAltInt(false, reader);

                                                // The two health bytes are stored in reverse order
                                                // into gHealth.
                                                gHealth[1] = reader.ReadByte();
                                                gHealth[0] = reader.ReadByte();

                                                // From here on, multi-register fields follow the
                                                // board's word order. The skipped field above
                                                // follows surfaceRev instead.
                                                chan.packetCount = Parser.readAltInt(isBigEndianWordOrder, reader);
                                                chan.errorCount = Parser.readAltInt(isBigEndianWordOrder, reader);
                                                // A zero packet count leaves errorPercent at its
                                                // previous value instead of dividing by zero.
                                                if (chan.packetCount != 0)
                                                {
                                                    chan.errorPercent = chan.errorCount / chan.packetCount;
                                                }
                                                chan.lowSignal = reader.ReadByte();
                                                chan.hiSignal = reader.ReadByte();
                                                // The raw value counts tenths of a second and is
                                                // converted to hours. For example, 36000 gives 1.0.
                                                chan.gtime = (double)(Parser.readAltInt(isBigEndianWordOrder, reader) * 0.1) / 3600.0;
                                                // The board's flags choose float or integer encoding
                                                // for each measurement, and each result is scaled by
                                                // the board's multiplier. For example, an integer
                                                // 12345 with pressMult 0.1 gives 1234.5. The two
                                                // vibration axes share one flag and one multiplier.
                                                if (hasPressFloat)
                                                {
                                                    chan.press = Parser.readAltSingle(isBigEndianWordOrder, reader) * board.pressMult;
                                                }
                                                else
                                                {
                                                    chan.press = Parser.readAltInt(isBigEndianWordOrder, reader) * board.pressMult;
                                                }
                                                if (hasTempFloat)
                                                {
                                                    chan.temp = Parser.readAltSingle(isBigEndianWordOrder, reader) * board.tempMult;
                                                }
                                                else
                                                {
                                                    chan.temp = Parser.readAltInt(isBigEndianWordOrder, reader) * board.tempMult;
                                                }
                                                if (hasVibFloat)
                                                {
                                                    chan.xvib = Parser.readAltSingle(isBigEndianWordOrder, reader) * board.vibMult;
                                                }
                                                else
                                                {
                                                    chan.xvib = Parser.readAltInt(isBigEndianWordOrder, reader) * board.vibMult;
                                                }
                                                if (hasVibFloat)
                                                {
                                                    chan.yvib = Parser.readAltSingle(isBigEndianWordOrder, reader) * board.vibMult;
                                                }
                                                else
                                                {
                                                    chan.yvib = Parser.readAltInt(isBigEndianWordOrder, reader) * board.vibMult;
                                                }
                                                // A pressure channel fills the discharge pair (p1,
                                                // temp1) when isDischarge is true and the other pair
                                                // (p2, temp2) otherwise. If a gauge has two channels
                                                // of the same kind, the one read later overwrites
                                                // the earlier values.
                                                if (chan.isPressure())
                                                {
                                                    if (!chan.isDischarge())
                                                    {
                                                        p2 = chan.press;
                                                        temp2 = chan.temp;
                                                    }
                                                    else
                                                    {
                                                        p1 = chan.press;
                                                        temp1 = chan.temp;
                                                    }
                                                }
                                                // A vibration channel's temperature goes to
                                                // vibeTemp, apart from the pressure temperatures. A
                                                // channel that is both pressure and vibration sets
                                                // both.
                                                if (chan.isVibration())
                                                {
                                                    xvib = chan.xvib;
                                                    yvib = chan.yvib;
                                                    vibeTemp = chan.temp;
                                                }
                                            }
                                        }
                                    }
                                    // A point is made only when at least one channel answered, and
                                    // only if the mode did not change during the reads.
                                    if (foundChannel == true && this.readingMode == currentMode)
                                    {
                                        // Raw and calculated fields receive the same numbers here,
                                        // because this path does no conversion of its own.
                                        p = new GaugePoint();
                                        p.dt = this.dtUpdatedData;
                                        p.tempFreq = temp2;
                                        p.pressFreq = p2;
                                        p.dischTempFreq = temp1;
                                        p.dischPressFreq = p1;
                                        p.vibeX = xvib;
                                        p.vibeY = yvib;
                                        p.vibeTempFreq = vibeTemp;
                                        p.calcPr = p2;
                                        p.calcTe = temp2;
                                        p.dischCalcTe = temp1;
                                        p.dischCalcPr = p1;
                                        // lastCombinedPoint holds the point of the most recent
                                        // gauge, so after a cycle it belongs to the last gauge
                                        // that answered.
                                        this.lastCombinedPoint = p;
                                        if (this.autoInsertPoints)
                                        {
                                            gauge.addPoint(p);
                                        }
                                        // '2' is CalibrateModeCmd. Calibration lines have 4
                                        // fields. Audit lines have 6, and dtemp1 and dtemp2 are
                                        // always 0 there.
                                        if (mode == '2')
                                        {
                                            tempData = string.Format("{0}, {1}, {2:F4}, {3:F4}\n", 
                                                        this.dtUpdatedData, gauge.serialNumber, p.tempFreq, p.pressFreq);
                                        }
                                        else
                                        {
                                            tempData = string.Format("{0}, {1}, {2:F4}, {3:F4}, {4:F4}, {5:F4}\n", 
                                                        this.dtUpdatedData, gauge.serialNumber, 
                                                        p.tempFreq, dtemp1, p.pressFreq, dtemp2);
                                        }
                                        // Follows changes to savingToDB made during the run,
                                        // updating the gauge only when the flag changed.
                                        if (hasValue == false && this.savingToDB == true)
                                        {
                                            hasValue = gauge.setSavingData(this.savingToDB);
                                        }
                                        else if (hasValue == true && this.savingToDB == false)
                                        {
                                            hasValue = gauge.setSavingData(this.savingToDB);
                                        }
                                        // tool and updatedData are set before portUpdate, so a
                                        // listener sees the gauge and the text line just produced.
                                        this.tool = gauge;
                                        this.updatedData = tempData;
                                        this.portUpdate(0, tempData);
                                    }                                    
                                }
                            }
                        }
                    }
                    if (this.readingMode == currentMode)
                    {
                        // Sleeps only while the mode is unchanged, so a mode change ends the loop
                        // without waiting a full polling interval.
                        Thread.Sleep(this.pollingInterval);
                    }
                    // SerialCommPort.shutdown is a static flag shared by all ports. It is tested
                    // once per cycle after the sleep, so shutting down can take up to one
                    // pollingInterval.
                    if (this.readingMode != currentMode || SerialCommPort.shutdown)
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the whole session, and the message records the mode that was
                // active.
                this.setError(string.Format("Error in I/Mode = {0}\n{1}\n", currentMode, ex.Message));
            }
            // Runs after the loop ends for any reason, including an exception, so every started
            // run is stopped.
            foreach (FSKSurface board in boards)
            {
                if (board.gauges != null)
                {
                    foreach (FSKGauge gauge in board.gauges)
                    {
                        gauge.stopRun();
                    }
                }
            }
            this.clearErrors();
            // An Error state set during the run is kept. Any other state becomes Done.
            if (this.readingMode != GaugeReadingMode.Error)
            {
                this.readingMode = GaugeReadingMode.Done;
            }
        }

        /// <summary>
        /// Discovers the board and its gauges through the board's text menu. It resets the board,
        /// reads the firmware revision and the overall configuration, then downloads one config per
        /// channel with getConfig and groups the configs into gauges by serial, all on the first
        /// board. A failed reset closes the port and returns, and later failures are reported while
        /// the method goes on where it can. It sets testCalMode and turns DTR use off, and both
        /// stay set afterward.
        /// </summary>
        public void startReadTestCal()
        {
            this.testCalMode = true;
            this.usesDTR = false;
            this.clearErrors();

            if (this.resetSurfaceFSK() == false)
            {
                this.close();
                return;
            }

            this.portUpdate(1, string.Format("{0} Begin Reading (Test-Cal)\n", this.port.getPortName()));
            bool readOk = false;
            string bigString = "";  // Firmware rev must be found in 1st data sent

            // Stale input is flushed only when the port is already open.
            if (this.port.isOpen())
                this.port.flush();
            int tryCount = 3;
            do
            {
                // Up to 3 attempts, 10 s apart. The firmware text must come in the first data
                // received, so what came with the prompt is kept.
                readOk = this.waitForPrompt(Rev0_FSK_FirmwareInfo, Rev0_FSK_FirmwareInfoStr);
                if (readOk == false)
                    Thread.Sleep(10000);

                bigString = this.data;
                if (readOk)
                    break;
            } while (--tryCount > 0 && !SerialCommPort.shutdown);
            if (readOk == false || SerialCommPort.shutdown)
                return;

            // getSurfaceBoard(0) returns the first board in the list, creating it if the list is
            // empty. All test-cal data is stored on that board.
            FSKSurface board = this.getSurfaceBoard(0);

            DateTime start = DateTime.Now;
            TimeSpan ts;
            bool foundInfo = false;
            // Wait for "Firmware Rev" in BigString
            do
            {
                // Collects lines for up to 20 s. The firmware revision is the line after the first
                // line that contains "Info".
                this.port.waitForNewLine(3000);
                bigString += this.port.getAllReceived();
                string[] lines = bigString.Split('\n');
                foundInfo = false;
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].Contains("Info") && i < lines.Length - 1)
                    {
                        board.firmwareRev = lines[i + 1].Trim();
                        foundInfo = true;
                        break;
                    }
                }

                ts = DateTime.Now.Subtract(start);
            } while (ts.TotalSeconds < 20 && !SerialCommPort.shutdown && !foundInfo && this.readingMode != GaugeReadingMode.Done);

            if (foundInfo == false)
            {
                this.portUpdate(1, string.Format("{0} Firmware not found\n", this.port.getPortName()));
            }
            // A failed overall config read is only reported. The channel downloads still run, and
            // the board keeps whatever settings it already had.
            if (this.getOverallConfig(board) == false)
            {
                this.portUpdate(1, string.Format("{0} Error reading overal configuration\n", this.port.getPortName()));
            }                

            // The gauge list is replaced, so gauges from an earlier read of this board are
            // dropped.
            board.gauges = new List<FSKGauge>();
            int chanNo = 1;
            this.config = null;
            // firstTime is never cleared, so the second half of the loop condition keeps the loop
            // going whenever config is non-null, even when getConfig returned false.
            bool firstTime = true;
            List<string> channels = new List<string>();
            FSKGauge gauge;
            // Each getConfig call locates the next channel not yet in channels and downloads its
            // config. The loop ends when no channel is left.
            while ((this.getConfig(channels) == true && this.config != null)
                    || (firstTime == true && this.config != null))
            {
                gauge = null;
                // The lookup uses the full config serial, before the suffix letter is removed
                // below.
                foreach (FSKGauge g in board.gauges)
                {
                    if (g.serialMatch(this.config.serial))
                        gauge = g;
                }
                if (gauge == null)
                {
                    gauge = new FSKGauge();
                    gauge.serialNumber = this.config.serial;
                    gauge.Model = "FSK";
                    board.gauges.Add(gauge);
                    tool = gauge;
                }
                if (gauge.configs == null)
                    gauge.configs = new List<FSKConfig>();
                gauge.configs.Add(this.config);
                switch (gauge.serialNumber[gauge.serialNumber.Length - 1])
                {
                    case 'D':
                    case 'P':
                    case 'I':
                    case 'V':
                        gauge.serialNumber = gauge.serialNumber.Substring(0, gauge.serialNumber.Length - 1);
                        this.portUpdate(3, string.Format("{0} Found Gauge {1}\n", this.port.getPortName(), gauge.serialNumber));
                        break;
                    default:
                        this.portUpdate(3, string.Format("{0} Added Config {1}\n", this.port.getPortName(), this.config.serial));
                        break;
                }
                // hdrAdr ends up as the Modbus address of the last config added to the gauge.
                gauge.hdrAdr = this.config.modbusAddress.ToString();
                gauge.channelNo = 1;
                // chanNo counts configs across all gauges, not within one gauge. The second config
                // found gets Chan2 keys even if it belongs to a different gauge from the first.
                gauge.variables.Add(string.Format("Chan{0}.SfcChan", chanNo), this.config.surfChan);
                gauge.variables.Add(string.Format("Chan{0}.Adr", chanNo), this.config.modbusAddress);
                gauge.variables.Add(string.Format("Chan{0}.Blk1", chanNo), this.config.blockID1);
                gauge.variables.Add(string.Format("Chan{0}.Blk2", chanNo), this.config.blockID2);
                gauge.variables.Add(string.Format("Chan{0}.Type", chanNo), this.config.toolType.ToString());
                gauge.variables.Add(string.Format("Chan{0}.Rev", chanNo), this.config.toolRevision);
                gauge.variables.Add(string.Format("Chan{0}.Serial", chanNo), this.config.serial);
                gauge.variables.Add(string.Format("Chan{0}.Date", chanNo), this.config.toolDate);

                gauge.variables.Add(string.Format("Chan{0}.TempGate", chanNo), this.config.tempGate.ToString());
                gauge.variables.Add(string.Format("Chan{0}.PressGate", chanNo), this.config.pressGate.ToString());
                gauge.variables.Add(string.Format("Chan{0}.CtrlWord", chanNo), this.config.controlWord.ToString("X"));
                gauge.variables.Add(string.Format("Chan{0}.VibCount", chanNo), this.config.vibCount.ToString());
                gauge.variables.Add(string.Format("Chan{0}.Rate", chanNo), this.config.sampleRate.ToString());
                // One set of sensor keys is added for each channel in the config, numbered by the
                // channel's own chanNo.
                foreach (FSKChannel chan in this.config.channels)
                {
                    gauge.variables.Add(string.Format("Chan{0}.Sensor{1}.Serial", chanNo, chan.chanNo),
                                        chan.serial);
                    gauge.variables.Add(string.Format("Chan{0}.Sensor{1}.Fit", chanNo, chan.chanNo),
                                        chan.polyFit);
                    gauge.variables.Add(string.Format("Chan{0}.Sensor{1}.Mult", chanNo, chan.chanNo),
                                        chan.multiplier);
                    gauge.variables.Add(string.Format("Chan{0}.Sensor{1}.Resistor", chanNo, chan.chanNo),
                                        chan.resistor);
                }
                chanNo++;
            }
            // The board always ends up with at least one gauge, so the board variables and the
            // gauge count have somewhere to go.
            if (board.gauges.Count > 0)
            {
                gauge = board.gauges[0];
            }
            else
            {
                gauge = new FSKGauge();
                gauge.Model = "FSK";
                board.gauges.Add(gauge);
            }
            // this.boards[0] is the same board that getSurfaceBoard(0) returned above.
            addBoardVariables(gauge, this.boards[0]);
            // Escape returns the board to its menu before the port closes.
            this.port.writeLine(SerialCommPort.Ctrl_Esc);
            this.close();

            this.hasShowData = true;
            // testCalMode is true here, so getGaugeCount also counts a board still at address 0.
            int count = this.getGaugeCount();
            this.portUpdate((count > 0 ? 3 : 4), string.Format("Found {0} Gauges on Port {1},{2}\n", count, this.port.getPortName(),
                                                            this.port.comString));
        }

        /// <summary>
        /// Runs a test-cal session, in which the board streams text lines that each name a gauge
        /// serial and up to four numbers. Lines are matched by serial to gauges on the first board,
        /// and lines of the same cycle are merged into one point. The loop runs until readingMode
        /// changes or resetFlag is set, and every run is stopped afterward. It does not sleep
        /// between lines, because the wait on the data event paces it.
        /// </summary>
        public void testCalSetMode(char mode)
        {
            string runMode = "A";
            bool hasValue = this.savingToDB;
            GaugeReadingMode startingMode = this.readingMode;
            GaugeReadingMode currentMode;
            // The port is given this object's dataEvent, which the loop below waits on when no
            // full line is buffered.
            this.port.dataEvent = this.dataEvent;
            this.openPort();
            this.port.clearAll();

            if (mode == CalibrateModeCmd)
            {
                this.readingMode = GaugeReadingMode.Calibrate;
                runMode = "C";
            }
            else
            {
                this.readingMode = GaugeReadingMode.Audit;
            }
            currentMode = readingMode;
            FSKSurface board = getSurfaceBoard(0);
            foreach (FSKGauge gauge in board.gauges)
            {
                gauge.startRun(this.storageMode, GaugePointType.Combined, runMode, this.savingToDB);
                gauge.CurrentRunMgr.setStorageOptions(this.storageRate, this.storageRetention, this.storageSelection);
            }
            Parser data = new Parser();
            this.data = "";
            // setMode clears resetFlag just before calling this method, so only a reset during the
            // session ends the loop that way.
            while (currentMode == readingMode && this.resetFlag == false)
            {
                try
                {
                    // Takes a line that is already buffered first, and only otherwise waits up to
                    // waitForDataEvent ms for the data event.
                    if (this.port.hasNewLine())
                    {
                        this.data = port.getLine();
                    }
                    else if (this.dataEvent.WaitOne(waitForDataEvent, false))
                    {
                        this.data = port.getLine();
                    }
                    // After a port error the loop retries, and readingMode still controls when it
                    // ends.
                    if (this.port.hasError())
                    {
                        this.setError(this.port.getError());
                        continue;
                    }
                    if (this.hasErrors())
                    {
                        this.clearErrors();
                    }
                    // Empty or one-character lines produce no point, and neither do lines read
                    // when the port reported an error.
                    if (this.data != null && this.data.Length > 1)
                    {
                        // Fields are split on tab and space. Field 1 is the serial number and
                        // fields 2 to 5 are numbers.
                        data.splitLine(this.data, "\t ", true, false);
                        foreach (FSKGauge gauge in board.gauges)
                        {
                            // A line whose serial field matches no gauge is dropped. The loop does
                            // not stop at the first match.
                            if (gauge.serialMatch(data[1]))
                            {
                                bool append = false;
                                string serial = data[1];
                                // For example, channel fields 7.0 and 7.4 share the floor 7, so a
                                // 'V' line after a 'P' line with those values fills the vibration
                                // fields of the point that the 'P' line created.
                                double chan = data.getDouble(2);
                                double p2 = data.getDouble(3);
                                double p3 = data.getDouble(4);
                                double p4 = data.getDouble(5);
                                this.lastCombinedPoint = gauge.getLastCombinedPoint();
                                // Lines whose channel field has the same integer part as the last
                                // point (kept in spare1) are merged into that point, not made into
                                // a new one.
                                if (this.lastCombinedPoint != null && 
                                    Math.Floor(chan) == Math.Floor(this.lastCombinedPoint.spare1))
                                {
                                    append = true;
                                }
                                GaugePoint p;
                                if (append)
                                {
                                    p = this.lastCombinedPoint;
                                }
                                else
                                {
                                    p = new GaugePoint();
                                    p.dt = DateTime.Now;
                                    p.spare1 = chan;
                                }
                                // The serial's last letter picks which point fields get the
                                // numbers. Field 2 goes to a temperature field for every handled
                                // suffix, field 3 to pressure or X vibration, and field 4 to Y
                                // vibration only for 'V'. Other suffixes leave the point's fields
                                // unchanged.
                                if (serial.EndsWith("I") || serial.EndsWith("P"))
                                {
                                    p.pressFreq = p3;
                                    p.tempFreq = p2;
                                }
                                if (serial.EndsWith("V"))
                                {
                                    p.vibeTempFreq = p2;
                                    p.vibeX = p3;
                                    p.vibeY = p4;
                                }
                                if (serial.EndsWith("D"))
                                {
                                    p.dischPressFreq = p3;
                                    p.dischTempFreq = p2;
                                }
                                // Only a new point goes through setSavingData. Its result becomes
                                // hasValue and decides whether later merged lines are written
                                // back.
                                if (append == false)
                                {
                                    hasValue = gauge.setSavingData(this.savingToDB);
                                    if (this.autoInsertPoints)
                                    {
                                        gauge.addPoint(p);
                                    }
                                }
                                else
                                {
                                    // A merged point is written back only when saving is on.
                                    if (hasValue)
                                    {
                                        p.update();
                                    }
                                }
                                this.lastCombinedPoint = p;
                                this.tool = gauge;
                                this.updatedData = this.data;
                                // Without automatic insertion, only the line that opened a new
                                // point is reported.
                                if (this.autoInsertPoints == false)
                                {
                                    if (append == false)
                                    {
                                        this.portUpdate(0, this.data);
                                    }
                                }
                                else
                                {
                                    this.portUpdate(0, this.data);
                                }
                            }
                        }
                        continue;
                    }
                    continue;
                }
                catch (Exception ex)
                {
                    // startingMode is the mode from before this session began, so the message
                    // shows that value rather than the calibrate or audit mode.
                    this.setError(string.Format("Error in I/O Mode = {0}\n{1}\n", startingMode, ex.Message));
                    continue;
                }
            }
            foreach (FSKGauge gauge in board.gauges)
            {
                gauge.stopRun();
            }
        }

        /// <summary>
        /// Runs uploadConfigs on a new named thread and returns at once. Progress and errors arrive
        /// through the usual reporting.
        /// </summary>
        public void startUploadConfig()
        {
            Thread tread = new Thread(this.uploadConfigs);
            tread.Name = string.Format("FSKIO {0} Upload CFG", this.port.getPortName());
            tread.Start();
        }

        /// <summary>
        /// Uploads every config of every gauge on the first board in turn. The result of each
        /// upload is not checked, so later configs are still sent after a failure. uploadConfig
        /// closes the port at its end and opens it at its start when needed.
        /// </summary>
        public void uploadConfigs()
        {
            foreach (FSKGauge gauge in this.getSurfaceBoard(0).gauges)
            {
                foreach (FSKConfig c in gauge.configs)
                {
                    // Coefficients are cleared before each image is built and sent.
                    c.clearCoeffs();
                    byte[] data = c.createConfig();
                    this.config = c;
                    this.uploadConfig(data);
                }
            }
        }

        /// <summary>
        /// Sends one config image. locateChannel selects the channel with the 'Cal TO' code, then
        /// the method waits up to 20 s for the gauge's ready text and sends the image by XModem.
        /// this.config must be set first, because it supplies the serial, surface channel and
        /// Modbus address. The port is closed at the end whatever the result.
        /// </summary>
        public bool uploadConfig(byte[] image)
        {
            bool good = false;
            string tempData;
            const int timeout = 20; // seconds
            readingMode = GaugeReadingMode.Upload;
            // loop starts at 3 and the test is --loop > 0, so there are at most 3 attempts. After
            // the third, loop drops to 0 and the retries end.
            int loop = 3;
            int tOut, tIn;
            tOut = port.getReadTimeout();
            tIn = port.getWriteTimeout();
            // The timeouts are changed to 2 s for the upload and restored at the end, whatever the
            // outcome.
            port.setTimeouts(2000, 2000);
            Logger.writeItem("FSKIO.uploadConfig", string.Format("Locating Channel {0}  {1}  MBAddr:{2}",
                            this.config.serial, this.port.comString, this.config.modbusAddress));
            if (this.port.isOpen() == false)
                this.openPort();
            do
            {
                this.port.clearError();
                try
                {
                    // With a null list, locateChannel accepts only the exact channel and address
                    // pair, and running through the board's whole list without seeing it counts as
                    // failure.
                    if (this.locateChannel(Rev0_FSK_CalibToGauge, config.surfChan, 
                                        (int)this.config.modbusAddress, null))
                    {
                        DateTime start = DateTime.Now;
                        do
                        {
                            port.clearError();
                            // tempData is reassigned on each 100 ms pass rather than accumulated.
                            tempData = port.getAllReceived();
                            // XModem-CRC receivers send repeated 'C' characters, so "CCC" or
                            // "TRANSFER" means the gauge is ready for the image.
                            if (tempData.Contains("TRANSFER") || tempData.Contains("CCC"))
                            {
                                Logger.writeItem("FSKIO.uploadConfig", string.Format("Begin Upload FSK Config {0}  {1}  MBAddr:{2}  Len={3}", 
                                    this.config.serial, this.port.comString, this.config.modbusAddress, image.Length));
                                tempData = "";
                                try
                                {
                                    // xmodemUpload sends the whole image from offset 0. A false
                                    // result is logged with the port's error text, and the outer
                                    // loop tries again.
                                    good = port.xmodemUpload(image, 0, image.Length);
                                    if (good == false)
                                    {
                                        tempData = "Error from xmodemUpload " + port.getError();
                                        Logger.writeItem("FSKIO.uploadConfig", string.Format("XmodemUpload Failed. FSK Config {0}  {1}  MBAddr:{2}\n{3} {4}\n", 
                                            this.config.serial, this.port.comString, this.config.modbusAddress, getErrorMsg(), tempData));
                                    }
                                    else
                                    {
                                        readingMode = GaugeReadingMode.Done;
                                        // The new Modbus address is taken on only after a good
                                        // upload.
                                        if (config.newModbusAddress > 0)
                                        {
                                            config.modbusAddress = (byte)config.newModbusAddress;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    good = false;
                                    tempData = "Exception in xmodemUpload " + ex.Message;
                                    Logger.writeItem("FSKIO.uploadConfig", string.Format("{0} {1}", this.port.comString, tempData));
                                }
                                // The port goes back to separated data mode whether the upload
                                // worked or not.
                                port.currentDataMode = SerialCommPort.DataMode.Separated;
                                // An error is set only when the upload failed or threw. The break
                                // leaves the wait loop either way.
                                if (tempData.Length > 0)
                                    setError(tempData);
                                break;
                            }
                            Thread.Sleep(100);
                            TimeSpan ts = DateTime.Now.Subtract(start);
                            // The wait ends after 20 s, on Error or Done, or on shutdown. A
                            // timeout without the ready text counts as a failed attempt.
                            if (ts.TotalSeconds >= timeout || this.readingMode == GaugeReadingMode.Error
                                || this.readingMode == GaugeReadingMode.Done || SerialCommPort.shutdown)
                                break;                            
                        } while (true);
                    }
                    else
                    {
                        Logger.writeItem("FSKIO.uploadConfig", string.Format("Locate Channel failed. FSK Config {0}  {1}  MBAddr:{2}\n{3}\n",
                                this.config.serial, this.port.comString, this.config.modbusAddress, getErrorMsg()));
                    }
                }
                catch (Exception ex)
                {
                    Logger.writeItem("FSKIO.uploadConfig", string.Format("Locate Channel failed. FSK Config {0}  {1}  MBAddr:{2}\n{3}\n Exc={4}",
                            this.config.serial, this.port.comString, this.config.modbusAddress, getErrorMsg(), ex.Message));
                }
                if (good == true)
                    break;
            } while (--loop > 0);
            // A success message goes to handleData. On failure, the errors set above are the only
            // report.
            if (good == true)
            {
                this.handleData(string.Format("Upload complete on port {0}", this.port.getPortName()));
            }
            // Any text still waiting is read and discarded before the port closes and the earlier
            // timeouts are restored.
            tempData = port.getAllReceived();
            port.close();
            port.setTimeouts(tOut, tIn);
            return good;
        }

        /// <summary>
        /// Builds the image from the config and keeps the config in this.config, which
        /// uploadConfig(byte[]) needs for its channel lookup.
        /// </summary>
        public bool uploadConfig(FSKConfig cfg)
        {
            this.config = cfg;
            byte[] data = cfg.createConfig();
            return this.uploadConfig(data);
        }

        /// <summary>
        /// Downloads the board's overall configuration. The get-config code is sent and 'NOW' is
        /// awaited, then the bytes arrive by XModem and go to parseOverallConfig. Returns true only
        /// when bytes were received, and leaves readingMode as Done or Error. Afterward it drains
        /// text for up to 1 s, and stops early when it sees 'OK'.
        /// </summary>
        public bool getOverallConfig(FSKSurface board)
        {
            bool foundIt = false;
            this.readingMode = GaugeReadingMode.StartDownload;
            string tempData = "";
            // The board answers with "NOW" right before it starts sending by XModem.
            foundIt = this.waitForPrompt(Rev0_FSK_GetConfig, "NOW");
            if (foundIt == false || SerialCommPort.shutdown)
                return foundIt;
            tempData = this.data;
            DateTime start = DateTime.Now;
            TimeSpan ts;
            byte[] bData = null;
            foundIt = false;
            do
            {
                // The loop runs at most once in practice, because a null download sets Error and a
                // good one sets Done.
                bData = port.xmodemDownload(true);
                if (bData == null)
                {
                    this.readingMode = GaugeReadingMode.Error;
                }
                else
                {
                    readingMode = GaugeReadingMode.Done;
                    foundIt = true;
                }
                Thread.Sleep(50);
                ts = DateTime.Now.Subtract(start);
            } while (ts.TotalSeconds < 200 && foundIt == false
                && this.readingMode != GaugeReadingMode.Error
                && this.readingMode != GaugeReadingMode.Done
                && SerialCommPort.shutdown == false);
            // Text mode is restored before the trailing status text is read.
            port.setToText();
            if (foundIt == false)
            {
                this.readingMode = GaugeReadingMode.Error;
            }
            else
            {
                board.parseOverallConfig(bData);
            }

            start = DateTime.Now;
            // Ignore "BEGIN-END; and Okay
            do
            {
                tempData = this.port.getAllReceived();
                ts = DateTime.Now.Subtract(start);
            } while (tempData.Contains("OK") == false &&
                ts.TotalMilliseconds < 1000 && SerialCommPort.shutdown == false);

            return foundIt;
        }

        /// <summary>
        /// Returns false without the long wait when the 'Reset' prompt is not seen, the mode became
        /// Error or the port reports an error. startReadTestCal then closes the port and stops. A
        /// good reset takes at least 22 s.
        /// </summary>
        public bool resetSurfaceFSK()
        {
            bool goodOne = false;
            this.readingMode = GaugeReadingMode.Resetting;
            this.portUpdate(1, string.Format("{0} Resetting Surface Board\n", this.port.getPortName()));
            // Escape is sent first so the board is at its menu when the reset code is sent.
            this.port.writeLine(SerialCommPort.Ctrl_Esc);
            goodOne = this.waitForPrompt(Rev0_FSK_Reset, "Reset");
            if (goodOne == false || this.readingMode == GaugeReadingMode.Error || this.port.hasError())
            {                
                this.portUpdate(2, string.Format("Error {0} Resetting Surface Board\n", this.getErrorMsg()));
                return false;
            }
            // Waits 22 s for the board to finish rebooting before anything else is sent.
            Thread.Sleep(22000);
            this.portUpdate(1, "Surface Board Reset\n");
            return goodOne;
        }

        /// <summary>
        /// Starts with an empty channel list, so the first channel the board shows is taken.
        /// </summary>
        public bool getConfig()
        {
            List<string> channels = new List<string>();
            return this.getConfig(channels);
        }

	    /// <summary>
	    /// Downloads the config of the next channel not yet in channels. locateChannel selects that
	    /// channel and appends its 'chan,adr' pair, then this method waits up to 20 s for 'NOW',
	    /// receives the image by XModem and parses it into a new FSKConfig in this.config. Returns
	    /// true when a config was parsed, or when locateChannel reported the end of the list with
	    /// Done. In that case config stays null, which ends startReadTestCal's loop. A failure
	    /// leaves readingMode as Error.
	    /// </summary>
	    public bool getConfig(List<string> channels)
        {
            bool foundIt = false;
            this.readingMode = GaugeReadingMode.StartDownload;
            DateTime start = DateTime.Now;
            TimeSpan ts;
            string tempData = "";
            bool firstTime = true;
            this.config = null;

	        if (this.locateChannel(Rev0_FSK_CalibFromGauge, channels)) 
            {
                start = DateTime.Now;
                // At the end of the list locateChannel has already set Done, so this block is
                // skipped and nothing is downloaded.
                if (this.readingMode != GaugeReadingMode.Done
                    && this.readingMode != GaugeReadingMode.Error
                    && SerialCommPort.shutdown == false)
                {
                    do
                    {
                        // Text is accumulated across passes, so 'NOW' is found even when it
                        // arrives split over two reads.
                        tempData += port.getAllReceived();
                        if (tempData.Contains("NOW"))
                        {
                            if (channels.Count > 0)
                            {
                                Logger.writeItem("FSKGaugeIO.getConfig", string.Format("Start download Config Info For {0} port {1}",
                                    channels[channels.Count - 1], this.port.port));
                            }
                            else
                            {
                                Logger.writeItem("FSKGaugeIO.getConfig", string.Format("Start download Config Info For unlisted channel"));
                            }
                            byte[] bData = port.xmodemDownload(true);
                            // Pauses 4 s after the download before the config is parsed and the
                            // next command is sent.
                            Thread.Sleep(4000);
                            if (bData == null)
                            {
                                this.readingMode = GaugeReadingMode.Error;
                                Logger.writeItem("FSKGaugeIO.getConfig", string.Format("Download Config failed port {0} ",
                                    this.port.port));
                            }
                            else
                            {
                                this.config = new FSKConfig();
                                try
                                {
                                    // The last entry in channels is the "chan,adr" pair that
                                    // locateChannel just selected. The surface channel is the part
                                    // before the comma.
                                    string str = channels[channels.Count - 1];
                                    int idx = str.IndexOf(',');
                                    // For the pair '3,4', surfChan is 3. int.Parse throws when the
                                    // part before the comma is not a number, and the catch below
                                    // turns that into an error.
                                    this.config.surfChan = int.Parse(str.Substring(0, idx));
                                    this.config.parse(bData, -1);
                                    this.portUpdate(1, string.Format("Found {0} {1}\r\n", str, this.config.serial));
                                    readingMode = GaugeReadingMode.Done;
                                    foundIt = true;
                                }
                                catch (Exception ex)
                                {
                                    this.setError(string.Format("Error reading configuration {0}", ex.Message));
                                }
                            }
                        }
                        else
                        {
                            Thread.Sleep(50);
                        }
                        ts = DateTime.Now.Subtract(start);
                    } while (this.readingMode != GaugeReadingMode.Done && ts.TotalSeconds < 20
                        && foundIt == false
                        && this.readingMode != GaugeReadingMode.Error
                        && this.readingMode != GaugeReadingMode.Done
                        && SerialCommPort.shutdown == false);                    
                }
            }
            // firstTime is always true here, so a Done state from locateChannel, such as the end
            // of the channel list, counts as found.
            if (firstTime && readingMode == GaugeReadingMode.Done)
            {
                foundIt = true;
            }

            // Text mode is restored whatever happened, ready for the next menu command.
            this.port.setToText();
            if (foundIt == false)
            {
                this.readingMode = GaugeReadingMode.Error;
            }
            return foundIt;
        }

        /// <summary>
        /// Passes -1 for channel and address, so a pair is selected because channels does not hold
        /// it yet, not by an exact match.
        /// </summary>
        public bool locateChannel(byte ctrlCode, List<string> channels)
        {
            return locateChannel(ctrlCode, -1, -1, channels);
        }

        /// <summary>
        /// Opens a channel-selecting menu by control code, steps through the board's channel list
        /// with 'D' until a suitable channel and address pair is shown, and selects it with Ctrl-M.
        /// Returns true when a channel was selected, or, when a list was passed, when the board's
        /// list came round again. On failure readingMode becomes Error. Each pair must arrive
        /// within 10 s of the previous step.
        /// </summary>
        public bool locateChannel(byte ctrlCode, int chan, int adr, List<string> channels)
	    {
            bool foundIt = false;
            // Turns a control code into the menu letter it is echoed as. Code 4 gives 'D' and the
            // prompt "^D", the prefix of "^D Cal TO Gage".
            char chCode = (char)('A' + (ctrlCode - 1));
            string prompt = "^" + chCode;
            string tempData;
            if (chan >= 0)
            {
                Logger.writeItem("FSKIO.locateChannel", string.Format("Locate Channel {0} {1} For ^{2}", chan, adr, chCode));
            }
            else
            {
                StringBuilder s = new StringBuilder();
                if (channels != null && channels.Count > 0)
                {
                    s.Append("Locate next Channel after ");
                    foreach (string str in channels)
                    {
                        s.AppendFormat("(chan,adr)='{0}',", str); 
                    }
                }
                else
                {
                    s.Append("Locate first channel");
                }
                Logger.writeItem("FSKIO.locateChannel", s.ToString());
            }
            tempData = "";
            // Escape and a 1 s pause put the board at its main menu before the control code is
            // sent.
            this.port.writeLine(SerialCommPort.Ctrl_Esc);
            Thread.Sleep(1000);
            // tempData starts with the text received along with the prompt, because the first
            // channel line may already be in it.
            foundIt = this.waitForPrompt(ctrlCode, prompt);
            tempData = this.data;
            if (foundIt == false)
            {
                if (this.config != null)
                {
                    Logger.writeItem("FSKIO.locateChannel", string.Format("Control code '{3}' not received FSK Config {0}  {1}  MBAddr:{2}",
                        this.config.serial, this.port.comString, this.config.modbusAddress, prompt));
                }
                else
                {
                    Logger.writeItem("FSKIO.locateChannel", string.Format("Control code '{0}' not received {1}",
                        prompt, this.port.comString));
                }
                return false;
            }
            foundIt = false;
            DateTime t1 = DateTime.Now;
            TimeSpan ts;
            int timeout = 10;
            int retryCount = 0;
            int foundChan = 0, foundAdr = 0;
            Parser dat = new Parser();
            bool foundChanno = false;
            List<string> foundList = new List<string>();
            do
            {
                tempData += port.getAllReceived();
                // After the first pair, any text with a comma is taken as the next pair, because
                // the board prints the label only for the first channel.
                if (tempData.Contains("Chan No") || (foundList.Count > 0 && tempData.Contains(",")))
                {
                    // Chan No =>1, Adr=>0x04          First Time Only
                    foundChanno = true;
                    int idx = tempData.IndexOf(FSKGaugeIO.Rev0_FSK_ChanNoStr);
                    if (idx >= 0)
                    {
                        // Skips 11 characters from the start of "Chan No =>", which is 10 long, so
                        // the character after the arrow is dropped as well.
                        tempData = tempData.Substring(idx + 11).Trim();
                    }
                    // Splits on comma, space and backspace. When the text starts with a separator
                    // the first field is empty, so the numbers move up one slot.
                    dat.splitLine(tempData, ", \b", true, true);
                    if (dat[0].Length == 0)
                    {
                        foundChan = dat.getInt(1);
                        foundAdr = dat.getInt(2);
                    }
                    else
                    {
                        foundChan = dat.getInt(0);
                        foundAdr = dat.getInt(1);
                    }
                    bool isConfigChannel = ((foundChan == chan) && (foundAdr == adr));
                    // Pairs are kept as 'chan,adr' text. channels stores the same format, and
                    // getConfig later splits it at the comma.
                    string tempConfigString = string.Format("{0},{1}", foundChan, foundAdr);
                    // When a channel/address pair comes round a second time, the board has cycled
                    // through its whole list, so the search ends here.
                    if (foundList.Contains(tempConfigString))
                    {
                        // Only a caller that passed a list sees the wrap as success. With a null
                        // list the search ends as a failure. Escape is sent in both cases.
                        if (channels != null)
                        {
                            this.readingMode = GaugeReadingMode.Done;
                            foundIt = true;
                        }
                        this.port.writeLine(SerialCommPort.Ctrl_Esc);
                        Logger.writeItem("FSKIO.locateChannel", string.Format("End of Channel List  Port {0}",
                                this.port.port));
                        break;
                    }
                    foundList.Add(tempConfigString);
                    // && binds tighter than ||. A pair is taken if it is not yet listed, or if it
                    // is the exact channel and address asked for.
                    if (channels != null && 
                            channels.Contains(tempConfigString) == false || isConfigChannel)
                    {
                        // This list is local, so a caller that passed null sees nothing added.
                        if (channels == null)
                            channels = new List<string>();
                        channels.Add(tempConfigString);
                        // Ctrl-M selects the shown channel. The 6 s pause gives the board time to
                        // start its XModem prompt before the caller reads.
                        this.port.write(SerialCommPort.Ctrl_M);
                        Thread.Sleep(6000);
                        foundIt = true;
                        Logger.writeItem("FSKIO.locateChannel", string.Format("FoundChannel '{0}' on  Port {1}",
                                tempConfigString, this.port.port));
                        break;
                    }
                    else
                    {
                        // 'D' asks for the next channel. The text buffer and the timer restart, so
                        // each channel gets its own 10 s window.
                        this.port.write((byte)'D');
                        Thread.Sleep(2000);
                        tempData = "";  // Start accumulating a new Chan # and adr
                        t1 = DateTime.Now;
                    }
                }
                else
                {
                    Thread.Sleep(50);
                }
                ts = DateTime.Now.Subtract(t1);
                // retryCount only grows, one step per 2 s with no match. Nothing else reads it.
                if (ts.TotalMilliseconds > (retryCount + 1) * 2000)
                {
                    retryCount++;
                }
            } while ((ts.TotalSeconds < timeout) 
                    && foundIt == false
                    && this.readingMode != GaugeReadingMode.Error
                    && this.readingMode !=  GaugeReadingMode.Done
                    && SerialCommPort.shutdown == false);

            // Text mode is restored on every exit path.
            port.setToText();
	        if (foundIt == false)
	        {
		        this.readingMode = GaugeReadingMode.Error;
                if (foundChanno == false)
                {
		            // Ctrl-C is sent only when no "Chan No" text ever arrived, so the board is
		            // pushed back to its menu.
		            this.port.write(SerialCommPort.Ctrl_C); // Escape to start over
                    Logger.writeItem("FSKIO.locateChannel", string.Format("Didn't find Channel prompt. Resetting Port {0}",
                            this.port.port));
		        }
	        }
            return foundIt;
        }


        /// <summary>
        /// Reads one surface board over Modbus. It opens the link, reads the report ID and 74
        /// config coils, polls the status until the board runs, then reads three holding-register
        /// blocks that parseHoldingRegs turns into settings and RAM channels. Each channel is then
        /// attached to a gauge by serial, reusing a gauge already on this board or on the first
        /// board before making a new one. When scanning, an address with no report ID returns
        /// silently. Other failures set an error, close the port and return.
        /// </summary>
        private void readSurfaceBoard(int addr, bool scanning = false)
	    {
            int numGauges = 0;
            FSKSurface board = null;
            this.dtUpdatedData = DateTime.Now;
            try
            {
                this.modBus.address = addr;
                if (modBus.isOpen() == false )
                    modBus.open();
                if (this.modBus.isOpen() == false || this.modBus.hasError())
                {
                    string msg = string.Format("Error Opening Modbus {0}. Adr={1} {2}", 
                                            this.port.getPortName(), addr, this.port.getError());
                    this.setError(msg);
                    this.port.close();
                    this.portUpdate(2, msg);
                    return;
                }
                // The buffer is cleared, DTR raised and binary mode set before getInfo, whose
                // reply fills modBus.reportID.
                this.port.binaryClear();
                this.port.setDTR();
                this.port.setToBinary(17000);
                try
                {
                    this.modBus.getInfo();
                }
                catch
                {
                    this.setError("Error reading FIC");
                    this.port.close();
                    this.portUpdate(2, "Error reading FIC");
                    return;
                }
                // While scanning, an empty or zero report ID means no board at this address, and
                // it is skipped without an error.
                if ((scanning == true) && (modBus.reportID.Length == 0 || modBus.reportID[0] == 0x00))
                {
                    return;
                }
                if (this.modBus.hasError())
                {
                    this.setError("Error reading FIC");
                    this.port.close();
                    this.portUpdate(2, "Error reading FIC");
                    return;
                }
                // getSurfaceBoard also matches a board still at address 0, so a board made earlier
                // with address 0 is claimed by the first address read and takes that address.
                board = this.getSurfaceBoard(addr);
                if (board.address == 0)
                    board.address = addr;
                // firmwareRev holds the report ID text. FICFunctionRegister and setGaugeAddress
                // later check it for '2.' to choose register addresses.
                board.firmwareRev = modBus.reportID;

                if (this.modBus.hasError())
                {
                    this.setError("Error Reading Version Info From FIC");
                    this.port.close();
                    this.portUpdate(2, "Error Reading Version Info From FIC");
                    return;
                }
                // Reads 74 coils from coil 0. parseConfigCoils decodes the board settings from
                // them.
                if (this.modBus.sendCommand((byte)1, 0x0000, 74) == false)
                {
                    string msg = string.Format("Error Reading Coil Registers from Gauge {0} Adr={1}.  {2}", 
                                            this.port.getPortName(), addr, this.port.getError());
                    this.setError(msg);
                    this.port.close();
                    this.portUpdate(2, msg);
                    return;
                }
                board.parseConfigCoils(this.modBus.record.data);
                this.portUpdate(1, string.Format("FIC found firmware: {0}", board.firmwareRev));
                string status = "";
                // unanswered counts empty status replies over the whole wait and is never reset,
                // so 3 empty replies, in a row or not, end the read.
                int unanswered = 0;

                // Polls once a second until the status has "Running". "Idling" switches the board
                // to no-gauge mode, and the failure states or a board that stops answering stop
                // the read.
                while (status.Contains(Rev0_FSK_StatusRunStr) == false && board.NoGaugeMode == false)
                {
                    status = GetCurrentFICStatus(addr);
                    if (status.Equals("EEFailure") || status.Equals("Flash Failure") || status.Equals("Overcurrent"))
                    {
                        return;
                    }
                    if (status.Length == 0 && ++unanswered >= FSK_StatusNoAnswerLimit)
                    {
                        this.setError("Error Reading Status From FIC");
                        this.port.close();
                        this.portUpdate(2, "Error Reading Status From FIC");
                        return;
                    }
                    if (status.Contains(Rev0_FSK_StatusIdleStr))
                    {
                        board.NoGaugeMode = true;
                    }

                    this.portUpdate(1, string.Format("FIC Status: {0}", status));
                    Thread.Sleep(1000);
                    if (SerialCommPort.shutdown)
                    {
                        this.port.close();
                        return;
                    }
                }

                // The three reads below hold (124 + 124 + 18) * 2 = 532 bytes. The array has 542.
                board.holdingRegs = new byte[542];           
                int regOffs = 0;
                int[] countList = { 124, 124, 18 };
                // For holdingRegisterBase 100, the reads cover 124 registers at 100, 124 at 224
                // and 18 at 348.
                for (int i = 0; i < 3; i++)
                {
                    // regOffs counts bytes and registers are 2 bytes each. The blocks start at
                    // base, base + 124 and base + 248.
                    if (this.modBus.sendCommand((byte)3, (short)(board.holdingRegisterBase + (regOffs / 2)), countList[i]) == false)
                    {
                        this.setError(string.Format("FSK {0}  Adr={1} Can't Read Holding Registers\n" +
                            "Please verify connection and Interface parameters.", this.port.getPortName(), addr));
                    }
                    else
                    {
                        Array.Copy(this.modBus.record.data, 0, board.holdingRegs, regOffs, countList[i] * 2);
                    }
                    // The offset advances even when a read fails. Later blocks still land at their
                    // fixed positions, and the failed part stays zero.
                    regOffs += (countList[i] * 2);
                }
                board.parseHoldingRegs(board.holdingRegs);
                board.channels = new List<FSKChannel>();
                // Only the first channelCount RAM channels are used, in order, so channel i keeps
                // index i.
                for (int i = 0; i < board.channelCount; i++)
                {
                    // A channel address of 0 falls back to 32 + its index, so the register formula
                    // base + (addr - 32) * 27 puts it at block i.
                    if (board.ramChannels[i].addr == 0)
                        board.ramChannels[i].addr = (byte)(32 + i);
                    board.channels.Add(board.ramChannels[i]);
                }
                if (board.gauges == null)
                {
                    board.gauges = new List<FSKGauge>();
                }
                else
                {
                    // addressFound is cleared on existing gauges, and set again below for each
                    // gauge that a channel matches.
                    foreach (FSKGauge g in board.gauges)
                    {
                        g.addressFound = false;
                    }
                }
                string serialNum = "";
                int chanNo = 0;
                FSKChannel chan;
                FSKGauge gauge;
                for (int i = 0; i < board.channelCount; i++)
                {
                    chan = board.channels[i];
                    serialNum = "";
                    if (chan.serial.Length > 0)
                    {
                        switch (chan.serial.ToUpper()[chan.serial.Length - 1])
                        {
                            case 'D':
                            case 'P':
                            case 'I':
                            case 'V':
                                serialNum = chan.serial.Substring(0, chan.serial.Length - 1);
                                break;
                            default:
                                serialNum = chan.serial.Trim();
                                break;
                        }
                    }
                    gauge = null;
                    foreach (FSKGauge g in board.gauges)
                    {
                        // A serial containing ")#" is adopted by the first channel checked. It
                        // takes that channel's serial and loses its ID and configs.
                        if (g.serialMatch(chan.serial) || g.serialNumber.Contains(")#"))
                        {
                            if (g.serialNumber.Contains(")#"))
                            {
                                if(g.serialNumber.Equals(serialNum) == false)
                                {
                                    g.serialNumber = serialNum;
                                    g.gaugeID = -1;
                                }
                                g.configs.Clear();
                            }
                            tool = g;
                            gauge = g;
                            // Each matched channel opens a new empty config on the gauge and is
                            // added to the gauge's last config below, so each config made here
                            // holds one channel.
                            gauge.configs.Add(new FSKConfig());
                            gauge.addSensor(chan.serial,"");
                            gauge.TempUnit = FSKUnits.temperatureUnits[board.tempUnits];
                            gauge.PressUnit = FSKUnits.pressureUnits[board.pressUnits];
                            gauge.VibUnit = FSKUnits.vibrationUnits[board.vibUnits];
                            g.addressFound = true;
                            break;
                        }
                    }
                    // Gauges not on this board are looked for on the first board before a new one
                    // is created.
                    if (gauge == null)
                    {
                        foreach (FSKGauge g in this.boards[0].gauges)
                        {
                            if (g.serialMatch(chan.serial))
                            {
                                gauge = g;
                                gauge.addressFound = true;
                                gauge.configs.Add(new FSKConfig());
                                break;
                            }
                        }
                        if (gauge == null)
                        {
                            gauge = new FSKGauge();
                            gauge.Model = "FSK";
                            gauge.toolIO = this;
                            gauge.configs.Add(new FSKConfig());
                            gauge.serialNumber = serialNum; 
                            gauge.addressFound = true;
                        }
                        // A gauge found on the first board is also added to this board's list, so
                        // it can appear in both lists when this is a different board.
                        board.gauges.Add(gauge); 
                        if (chan.serial != null & chan.serial.Length > 0)
						{
							gauge.addSensor(chan.serial,"");
						}
                    }
                    // The variables are cleared for each channel, so a gauge with several channels
                    // keeps the entries of its last channel plus the counts added after this loop.
                    gauge.variables.Clear();
                    gauge.variables.Add("ReportID", modBus.reportID);
                    // config is the gauge's last config, the one added for this channel above, so
                    // chanNo is that config's channel count.
                    FSKConfig config = gauge.configs[gauge.configs.Count - 1];
                    config.channels.Add(chan);
                    chanNo = config.channels.Count;
                    addBoardVariables(gauge, board);
                    {
                        string pfx = string.Format("Board{0}.Channel{1}", board.address, chanNo);
                        gauge.variables.Add(string.Format("{0}.Type", pfx), chan.toolType);
                        gauge.variables.Add(string.Format("{0}.Rev", pfx), chan.toolRev);
                        gauge.variables.Add(string.Format("{0}.Control", pfx), chan.control);
                        gauge.variables.Add(string.Format("{0}.tempGate", pfx), chan.tempGate);
                        gauge.variables.Add(string.Format("{0}.pressGate", pfx), chan.pressGate);
                        gauge.variables.Add(string.Format("{0}.sampleRate", pfx), chan.sampleRate);
                        gauge.variables.Add(string.Format("{0}.addr", pfx), chan.addr);
                        gauge.variables.Add(string.Format("{0}.serial", pfx), chan.serial);
                        // Control bit 2 (value 4) set means triggered mode, and clear means
                        // polled.
                        if ((chan.control & 4) > 0)
                        {
                            gauge.variables.Add(string.Format("{0}.ControlMode", pfx), "Trig");
                        }
                        else
                        {
                            gauge.variables.Add(string.Format("{0}.ControlMode", pfx), "Poll");
                        }
                    }
                }
                // This pass lists each gauge's record layout from its first config. Any exception
                // in it is caught and dropped, so the board read still finishes and clears the
                // counters below.
                try
                {
                    foreach (FSKGauge g in board.gauges)
                    {
                        if (g == null || g.configs == null || g.configs.Count == 0)
                            continue;
                        // Only the first config is listed. A null record still advances the record
                        // number cnt2.
                        g.variables.Add("ChannelCount", g.configs[0].channels.Count);
                        int cnt = 0;
                        foreach (FSKChannel ch in g.configs[0].channels)
                        {
                            if (ch == null)
                                continue;
                            cnt++;
                            int cnt2 = 0;
                            int spaceCounter = 0;
                            numGauges++;
                            foreach (OEMLoud ol in ch.loud)
                            {
                                cnt2++;
                                if (ol == null)
                                    continue;
                                g.variables.Add(string.Format("Channel{0}.Loud{1}.Type", cnt, cnt2), ol.type);
                                g.variables.Add(string.Format("Channel{0}.Loud{1}.Len", cnt, cnt2), ol.len);
                                g.variables.Add(string.Format("Channel{0}.Loud{1}.Order", cnt, cnt2), ol.order);
                                g.variables.Add(string.Format("Channel{0}.Loud{1}.Units", cnt, cnt2), ol.unitType);
                                g.variables.Add(string.Format("Channel{0}.Loud{1}.Dec", cnt, cnt2), ol.dec);
                                // LoudRecSize is the sum of the len fields of the channel's
                                // records.
                                spaceCounter += ol.len;
                            }
                            g.variables.Add(string.Format("Channel{0}.LoudRecSize", cnt), spaceCounter);
                        }
                    }
                }
                catch (Exception) { }
                // resetFlag and resetCounter are cleared only after a read that got this far.
                this.resetFlag = false;
                this.resetCounter = 0;
            }
            catch (Exception ex)
            {
                // An exception anywhere above is reported with the Modbus address that was being
                // read.
                this.setError(string.Format("Error reading port {0} Address {1}", ex.Message, modBus.address));
                this.portUpdate(2, string.Format("Error reading port {0} Address {1}", ex.Message, modBus.address));
            }
            // The final message reports channelCount. It is sent whenever a board record was
            // obtained, even if a later step failed.
            if (board != null)
            {
                this.portUpdate(1, string.Format("FSK Found {0} Gauges on Address {1}\n", board.channelCount, modBus.address));
            }
        }

        /// <summary>
        /// Reads every channel once and builds one combined point per gauge without starting a run.
        /// Pressure in units 7 is converted as noted below.
        /// </summary>
        public void GetOneReading()
        {
            // Unlike setMode, this visits every board, including one at address 0, and makes a
            // point for every gauge with configs even when none of its channels answered. It keeps
            // only the last point, in lastCombinedPoint. No point is added to a gauge, and
            // updatedData is set to an empty string.
            GaugePoint p;
            string tempData = "";
            double temp1 = 0.0;
            double temp2 = 0.0;
            double p1 = 0.0;
            double p2 = 0.0;
            double xvib = 0.0;
            double yvib = 0.0;
            double vibeTemp = 0.0;
            byte[] gHealth = new byte[3];
            this.data = "";
            // The port is opened directly and its buffer cleared. An open failure sets an error
            // and returns before any read.
            this.port.open();
            if (this.port.hasError())
            {
                string msg = string.Format("Error opening port: {0}\n", this.port.getError());
                this.setError(msg);
                return;
            }
            this.port.clearBuffer();
            foreach (FSKSurface board in this.boards)
            {
                this.dtUpdatedData = DateTime.Now;
                bool isBigEndianWordOrder = (board.wordOrder == 0);
                bool hasTempFloat = board.usesTempFloat();
                bool hasPressFloat = board.usesPressFloat();
                bool hasVibFloat = board.usesVibFloat();

                foreach (FSKGauge gauge in board.gauges)
                {
                    this.dtUpdatedData = DateTime.Now;
                    xvib = yvib = 0;
                    temp1 = temp2 = 0.0;
                    p1 = p2 = 0.0;
                    vibeTemp = 0.0;

                    if (gauge.configs.Count != 0 && gauge.configs.Count > 0)
                    {
                        foreach (FSKConfig config in gauge.configs)
                        {
                            foreach (FSKChannel chan in config.channels)
                            {
                                // Uses the same per-channel layout as the polling loop: base +
                                // (addr - 32) * 27, read as 27 registers.
                                short dataAddr = (short)(board.staticRegisterBase + (chan.addr - 32) * 27);
                                this.modBus.address = board.address;
                                if (this.modBus.sendCommand((byte)3, dataAddr, 27))
                                {
                                    BinaryReader reader = new BinaryReader(new MemoryStream(this.modBus.record.data, false));

                                    chan.toolType = reader.ReadByte();
                                    chan.toolRev = reader.ReadByte();
                                    if (board.surfaceRev > 0)
                                        Parser.readAltInt(true, reader);
                                    else
                                        Parser.readAltInt(false, reader);

                                    gHealth[1] = reader.ReadByte();
                                    gHealth[0] = reader.ReadByte();

                                    chan.packetCount = Parser.readAltInt(isBigEndianWordOrder, reader);
                                    chan.errorCount = Parser.readAltInt(isBigEndianWordOrder, reader);
                                    if (chan.packetCount != 0)
                                    {
                                        chan.errorPercent = chan.errorCount / chan.packetCount;
                                    }
                                    chan.lowSignal = reader.ReadByte();
                                    chan.hiSignal = reader.ReadByte();
                                    chan.gtime = (double)(Parser.readAltInt(isBigEndianWordOrder, reader) * 0.1) / 3600.0;
                                    if (hasPressFloat)
                                    {
                                        chan.press = Parser.readAltSingle(isBigEndianWordOrder, reader) * board.pressMult;
                                    }
                                    else
                                    {
                                        chan.press = Parser.readAltInt(isBigEndianWordOrder, reader) * board.pressMult;
                                    }
                                    if (hasTempFloat)
                                    {
                                        chan.temp = Parser.readAltSingle(isBigEndianWordOrder, reader) * board.tempMult;
                                    }
                                    else
                                    {
                                        chan.temp = Parser.readAltInt(isBigEndianWordOrder, reader) * board.tempMult;
                                    }
                                    if (hasVibFloat)
                                    {
                                        chan.xvib = Parser.readAltSingle(isBigEndianWordOrder, reader) * board.vibMult;
                                    }
                                    else
                                    {
                                        chan.xvib = Parser.readAltInt(isBigEndianWordOrder, reader) * board.vibMult;
                                    }
                                    if (hasVibFloat)
                                    {
                                        chan.yvib = Parser.readAltSingle(isBigEndianWordOrder, reader) * board.vibMult;
                                    }
                                    else
                                    {
                                        chan.yvib = Parser.readAltInt(isBigEndianWordOrder, reader) * board.vibMult;
                                    }
                                    if (chan.isPressure())
                                    {
                                        if (!chan.isDischarge())
                                        {
                                            p2 = chan.press;
                                            temp2 = chan.temp;
                                            if (board.pressUnits == 7)
                                            {
                                                // With pressUnits 7 the value is divided by
                                                // 0.0689475728, the bar value of one psi. For
                                                // example, 1 gives about 14.5038.
                                                p2 = p2 / 0.0689475728;
                                            }
                                        }
                                        else
                                        {
                                            p1 = chan.press;
                                            if (board.pressUnits == 7)
                                            {
                                                p1 = p1 / 0.0689475728;
                                            }
                                            temp1 = chan.temp;
                                        }
                                    }
                                    if (chan.isVibration())
                                    {
                                        xvib = chan.xvib;
                                        yvib = chan.yvib;
                                        vibeTemp = chan.temp;
                                    }
                                }
                            }
                        }
                        p = new GaugePoint();
                        p.dt = this.dtUpdatedData;
                        p.tempFreq = temp2;
                        p.pressFreq = p2;
                        p.dischTempFreq = temp1;
                        p.dischPressFreq = p1;
                        p.vibeX = xvib;
                        p.vibeY = yvib;
                        p.vibeTempFreq = vibeTemp;
                        p.calcPr = p2;
                        p.calcTe = temp2;
                        p.dischCalcTe = temp1;
                        p.dischCalcPr = p1;
                        this.lastCombinedPoint = p;
                        this.tool = gauge;
                        this.updatedData = tempData;
                    }
                }
            }
        }

		/// <summary>
		/// Returns true unless a channel's last temperature is above the limit for the board's
		/// temperature units, and returns true when there are no channels. For example, with
		/// tempUnits 1, a reading of 85 is above 80 and gives false, while 450 is ignored.
		/// </summary>
		public bool CanChangeSensorModbus()
		{
			bool returnValue = true;
            // Takes a fresh reading of every channel first, so the temperature check uses current
            // values.
            GetOneReading();
            foreach (FSKSurface board in this.boards)
            {
                foreach (FSKGauge gauge in board.gauges)
                {
                    foreach (FSKConfig config in gauge.configs)
                    {
                        foreach (FSKChannel chan in config.channels)
                        {
                            // The limit is 0xB0 (176), or 0x50 (80) when tempUnits is 1. Readings
                            // of 400 or more are not counted against it.
                            int maxTemp = 0xB0;
                            if(board.tempUnits == 1)
                            {
                                maxTemp = 0x50;
                            }
                            if (chan.temp > maxTemp && chan.temp < 400)
                            {
                                returnValue = false;
                            }
                        }
                    }
                }  
            }
			return returnValue;
		}

        public void startDownloadConfigModubs()
        {
            // These helpers run the long operations on a new named thread so the caller is not
            // blocked.
            Thread tread = new Thread((ThreadStart)startReadTool);
            tread.Name = "Download Configuration";
            tread.Start();
        }

        /// <summary>
        /// Runs uploadConfigModbus on a new named thread for the given board address.
        /// </summary>
        public void startUploadConfigModbus(int boardAddress)
        {
            Thread tread = new Thread(new ThreadStart(delegate()
            {
                uploadConfigModbus(boardAddress);
            }));
            tread.Name = "Upload Config Modbus";
            tread.Start();
        }

        /// <summary>
        /// Runs resetFICTODefault on its own thread.
        /// </summary>
        public void startResetFICModbus(int boardAddress)
        {
            Thread tread = new Thread(new ThreadStart(delegate()
            {
                resetFICTODefault(boardAddress);
            }));
            tread.Name = "Reset FIC default";
            tread.Start();
        }

		/// <summary>
		/// Runs RebootSurfaceBoard on its own thread. The reboot then waits for the board and reads
		/// all boards again.
		/// </summary>
		public void startSurfaceReset(int boardAddress)
        {
			Thread tread = new Thread(new ThreadStart(delegate()
            {
                RebootSurfaceBoard(boardAddress);
            }));
            tread.Name = "Reset";
            tread.Start();

		}
        
		/// <summary>
		/// Runs ToggleSync on its own thread.
		/// </summary>
		public void startToggleSync(int boardAddress)
        {
			Thread tread = new Thread(new ThreadStart(delegate()
            {
                ToggleSync(boardAddress);
            }));
            tread.Name = "Toggle Sync";
            tread.Start();
		}

        /// <summary>
        /// Runs the clear for all 8 gauge indexes on its own thread.
        /// </summary>
        public void startClearEEProm(int boardAddress)
        {
            Thread tread = new Thread(new ThreadStart(delegate()
            {
                ClearEEProm(boardAddress);
            }));
            tread.Name = "Clear EEProm";
            tread.Start();
        }

        /// <summary>
        /// Runs SetSampleRate on its own thread with the given gauge index and reboot choice.
        /// </summary>
        public void startSetSampleRate(int boardAddress, int gaugeNumber, bool reboot)
        {
            Thread tread = new Thread(new ThreadStart(delegate()
            {
                SetSampleRate(boardAddress, gaugeNumber, reboot);
            }));
            tread.Name = "Set Sample Rate";
            tread.Start();
        }
        

        /// <summary>
        /// Writes edited settings back to a board in order: the config coils, then the line and
        /// comm voltages, then surface control. Each step runs only when the one before succeeded.
        /// The address and baud used to reopen the port are taken from modbusConfig before the
        /// coils are written.
        /// </summary>
        public void uploadConfigModbus(int boardAddress)
        {
            if (this.modBus.isOpen() == false)
                this.modBus.open();
            FSKSurface surfaceBoard = getSurfaceBoard(boardAddress);
            // modbusConfig holds the address in its high byte and a 1-based baud index in its low
            // byte. For example, 0x0104 means address 1 and modbusBaud[3].
            int saveGModbusAddress = (surfaceBoard.modbusConfig >> 8) & 0xFF;
            // The ' Baud' suffix is removed from the table entry so that the rest converts to an
            // integer speed below.
            string baud = FSKUnits.modbusBaud[((surfaceBoard.modbusConfig & 0xFF) - 1)].Replace(" Baud", string.Empty).Trim();
            if (changeConfigCoils(boardAddress))
            {
                this.modBus.close();
                // Waits in 100 ms steps, with no time limit, until the link reports closed.
                while (this.modBus.isOpen() == true)
                {
                    Thread.Sleep(100);
                }
                // After the coils are written, the port is reopened at the address and baud read
                // from modbusConfig before the write. Later writes go through the new ModBus
                // object.
                this.port.comString = this.port.comString.Replace(this.port.speed.ToString(), baud);
                this.port.address = saveGModbusAddress.ToString();
                this.port.speed = Convert.ToInt32(baud);
                modBus = new ModBus(port);

                if (changeVoltagesModbus(boardAddress))
                {
                    if (changeSurfaceControlModbus(boardAddress))
                    {
                        portUpdate(1, "Complete");
                    }
                    else
                    {
                        portUpdate(2, "Error setting the configuration coils");
                    }
                }
                else
                {
                    portUpdate(2, "Error setting Line/Com voltages");
                }
            }
            else
            {
                portUpdate(2, "Error setting Surface Control");
            }
        }

        /// <summary>
        /// Writes the surface control bits, on surfaceRev 1 boards only. For any other revision it
        /// returns false, which uploadConfigModbus reports as an error. Function 0x10 writes one
        /// register here. For example, run control and global rate on give 1 | 4 = 5, sent as 0x00
        /// then 0x05.
        /// </summary>
        public bool changeSurfaceControlModbus(int boardAddress)
        {
            bool results = false;
            FSKSurface surfaceBoard = getSurfaceBoard(boardAddress);
            if (surfaceBoard.surfaceRev == 1)
            {
                byte[] data = new byte[2];
                ushort sfcCtrl = 0x0;
                // The control bits are run control = 1, auto volt = 2, global rate = 4 and
                // pull-down = 8. Only the low nibble is sent.
                sfcCtrl |= (byte)(surfaceBoard.BoardRunControlRam ? 1 : 0);
                sfcCtrl |= (byte)(surfaceBoard.AutoVoltRam ? 2 : 0);
                sfcCtrl |= (byte)(surfaceBoard.GlobalSampleRateRam ? 4 : 0);
                sfcCtrl |= (byte)(surfaceBoard.RcvrPullDownRam ? 8 : 0);
                data[0] = 0x00;
                data[1] = (byte)(sfcCtrl & 0xF);
                results = this.modBus.sendCommandBytes(0x10, surfaceBoard.holdingRegisterBase, 1, data);
                if (results)
                {
                    // Register base + 100 gets the high byte of flagRegister, with the control
                    // nibble still in the low byte.
                    data[0] = (byte)((surfaceBoard.flagRegister & 0xFF00) >> 8);
                    // The second write is made only when the first succeeded, and the result
                    // returned is that of the last write made.
                    results = this.modBus.sendCommandBytes(0x10, surfaceBoard.holdingRegisterBase+100, 1, data);
                } 
            }
            return results;
        }

        /// <summary>
        /// Writes the voltages and the signal target, on surfaceRev 1 boards only, using function
        /// 0x06 for single registers. The value returned is that of the last of the four writes.
        /// </summary>
        public bool changeVoltagesModbus(int boardAddress)
        {
            bool results = false;
            FSKSurface surfaceBoard = getSurfaceBoard(boardAddress);
            if (surfaceBoard.surfaceRev == 1)
            {
                byte[] data = new byte[2];
                // Line voltage uses 0.129 per count and comm voltage 0.065 per count. For example,
                // 12.9 gives 100 and 6.5 gives 100. Values are truncated to a byte.
                data[0] = (byte)(surfaceBoard.lineVolt / 0.129);
                data[1] = (byte)(surfaceBoard.comVolt / 0.065);
                // The same voltage word is written at +1 and +101, and the signal target at +2 and
                // +102.
                results = this.modBus.sendCommandBytes(0x06, surfaceBoard.holdingRegisterBase + 1, 1, data);
                results = this.modBus.sendCommandBytes(0x06, surfaceBoard.holdingRegisterBase + 101, 1, data);

                // The target is scaled at 0.122 per count and sent high byte first. For a quotient
                // of 500 (0x1F4) the bytes are 0x01 and 0xF4.
                double targetSig = surfaceBoard.sigTarget / 0.122;
                data[0] = (byte)(((int)targetSig & 0xFF00) >> 8);
                data[1] = (byte)((int)targetSig & 0x00FF);
                results = this.modBus.sendCommandBytes(0x06, surfaceBoard.holdingRegisterBase + 2, 1, data);
                results = this.modBus.sendCommandBytes(0x06, surfaceBoard.holdingRegisterBase + 102, 1, data);
            }
            return results;
        }

        /// <summary>
        /// Writes the board's config coil image, built by composeConfigCoils, with function 0x0F.
        /// retryCount starts at 3 and is tested after each failed try with retryCount-- &gt; 0, so
        /// there are up to 4 tries, 100 ms apart. The first success returns at once.
        /// </summary>
        public bool changeConfigCoils(int boardAddress)
        {
            bool results = false;
            int retryCount = 3;
            FSKSurface surfaceBoard = getSurfaceBoard(boardAddress);
            portUpdate(1, "Updating Surface Control...");
            MemoryStream holdingRegisters = new MemoryStream(1000);
            BinaryWriter writer = new BinaryWriter(holdingRegisters);
            surfaceBoard.composeConfigCoils(writer);
            byte[] data = holdingRegisters.ToArray();
            do
            {
                // In no-gauge mode only the first 7 coils are written, instead of 74.
                if (!surfaceBoard.NoGaugeMode)
                {
                    results = this.modBus.sendCommandBytes(0x0F, 0, 74, data);
                }
                else if (surfaceBoard.NoGaugeMode)
                {
                    results = this.modBus.sendCommandBytes(0x0F, 0, 7, data);
                }
                if (results == false)
                { 
                    Thread.Sleep(100);   
                }
                if (results == true)
                {
                    return results;
                }
            } while (retryCount-- > 0);
            return results;
        }
        /// <summary>
        /// Asks the board to move one gauge from one Modbus address to another. The gauge index is
        /// the position of the first RAM channel with the old address, so an old address held by
        /// ramChannels[2] gives 2. The four bytes are 'G', the index, 'S' and the new address, and
        /// on 2.x firmware they are split across two writes.
        /// </summary>
        public bool setGaugeAddress(int boardAddress, int gaugeAddressFrom, int gaugeAddressTo)
        {
            bool results = false;
            FSKSurface surfaceBoard = getSurfaceBoard(boardAddress);
            int gaugeNumber = 0;
            if (surfaceBoard != null)
            {
                byte[] data = new byte[4];
                FSKChannel selectedGauge = new FSKChannel();
                // gaugeNumber is the index of the first RAM channel with the old address. With no
                // match it ends at the channel count.
                foreach (FSKChannel ram in surfaceBoard.ramChannels)
                {
                    if (ram.addr == gaugeAddressFrom)
                    {
                        selectedGauge = ram;
                        break;
                    }
                    gaugeNumber++;
                }
                ushort modifierKey = (ushort)'G'; 
                ushort subModifierKey = (ushort)'S'; 
                data[0] = (byte)modifierKey;
                data[1] = (byte)gaugeNumber;
                data[2] = (byte)subModifierKey;
                data[3] = (byte)gaugeAddressTo;
                portUpdate(1, string.Format("Updating Modbus Address For Sensor S/N:{0}", selectedGauge.serial));
                int address = 264;
                // On 2.x firmware the address change is two single-register writes, at 259 and
                // 266. Otherwise one two-register write goes to 264.
                if (surfaceBoard.firmwareRev.Contains("2."))
                {
                    byte[] data_1 = new byte[2];
                    data_1[0] = data[2];
                    data_1[1] = data[3];
                    address = 259 + surfaceBoard.holdingRegisterBase;
                    // The second single-register write follows the layout FICFunctionRegister uses
                    // at 266 on this firmware: code 7, which is FSK_FuncCode_ChangeGaugeAddress,
                    // then the gauge index.
                    results = this.modBus.sendCommandBytes(0x06, address, 1, data_1);
                    data_1[0] = 0x07;
                    data_1[1] = data[1];
                    address = 266 + surfaceBoard.holdingRegisterBase;
                    results = this.modBus.sendCommandBytes(0x06, address, 1, data_1);
                }
                else
                {
                    address += surfaceBoard.holdingRegisterBase;
                    results = this.modBus.sendCommandBytes(0x10, address, 2, data);
                } 
                // The local channel address is updated whatever the write returned.
                selectedGauge.addr = (byte)gaugeAddressTo;
            }
            return results;
        }

        /// <summary>
        /// For example, with boards at addresses 1 and 3, asking for 3 returns the second board,
        /// asking for 0 returns the first, and asking for 5 appends a new initialized board with
        /// address 5.
        /// </summary>
        public FSKSurface getSurfaceBoard(int addr)
        {
            FSKSurface board = null;
            if (this.boards == null)
                this.boards = new List<FSKSurface>();
            if (this.boards.Count > 0)
            {
                foreach (FSKSurface b in this.boards)
                {
                    // Address 0, or any board with address 0, matches the first such board. With
                    // no match a new board is created and stored.
                    if (b.address == addr || (addr == 0) || (b.address == 0))
                    {
                        board = b;
                        break;
                    }
                }
            }
            if (board == null)
            {
                board = new FSKSurface();
                board.init();
                board.address = addr;
                this.boards.Add(board);
            }
            return board;
        }
        
        /// <summary>
        /// Writes the default coil image from composeDefualts over all 74 coils. On success the
        /// board object records address 1 and baud index 4, but the port keeps its current address
        /// and speed. 'Complete' is reported whether or not the write succeeded.
        /// </summary>
        public void resetFICTODefault(int boardAddress)
        {
			FSKSurface surfaceBoard = getSurfaceBoard(boardAddress);
            MemoryStream holdingRegisters = new MemoryStream(1000);
            BinaryWriter writer = new BinaryWriter(holdingRegisters);
            surfaceBoard.composeDefualts(writer);
            
            portUpdate(1, "Reseting FIC To Defaults");
            byte[] data = holdingRegisters.ToArray();
            if (this.modBus.isOpen() == false)
            {
                this.modBus.open();
            }
            if (this.modBus.sendCommandBytes(0x0F, 0, 74, data))
            {
                surfaceBoard.surfaceModbusAdd = 0x01;
                surfaceBoard.surfaceBaud = 0x04;
                // Matches the default values above: (1 << 8) | 4 = 0x0104, address 1, baud index
                // 4.
                surfaceBoard.modbusConfig = (1 << 8) | (4);
            }
            portUpdate(1, "Complete");
        }

        /// <summary>
        /// Returns false when boards is null.
        /// </summary>
        public bool usesZenith()
        {
			// Only the first board's revision is checked.
			if( boards != null && boards[0].surfaceRev >= 1)
			{
				return true;
			}
			return false;
        }

		/// <summary>
		/// The result of the reboot write is not checked, and the status loop below decides the
		/// outcome. SetSampleRate passes showComplete false to skip the re-read.
		/// </summary>
		private void RebootSurfaceBoard(int boardAddress, bool showComplete = true)
		{
			portUpdate(1,"Reboot sent surface board");
			FICFunctionRegister(boardAddress, FSK_FuncCode_Reboot);
			string status = "";
			int unanswered = 0;

            // Waits for "Running" after the reboot, polling once a second, and stops on a failure
            // status, a board that does not answer again, or shutdown.
            while(status.Contains(Rev0_FSK_StatusRunStr) == false)
            {
                status = GetCurrentFICStatus(boardAddress);
				if (status.Equals("EEFailure") || status.Equals("Flash Failure") || status.Equals("Overcurrent"))
				{
					return;
				}
				if (status.Length == 0 && ++unanswered >= FSK_StatusNoAnswerLimit)
				{
					portUpdate(2, "FIC did not answer after the reboot");
					return;
				}
                portUpdate(1,string.Format("FIC Status: {0}", status));
				Thread.Sleep(1000);          
                if (SerialCommPort.shutdown)
                {
                    this.port.close();
                    return;
                }
            }
			if(showComplete == true)
			{
                // The boards are read again after the reboot so the shown settings match the
                // board.
                startReadTool();
                portUpdate(1, "Complete");
			}
		}

        /// <summary>
        /// gaugeNumber indexes ramChannels. No command is sent for a slot with no serial.
        /// </summary>
        private void ShutdownGauge(int boardAddress, int gaugeNumber)
        {

            FSKSurface surfaceBoard = getSurfaceBoard(boardAddress);
            if (!string.IsNullOrEmpty(surfaceBoard.ramChannels[gaugeNumber].serial))
            {
                this.portUpdate(1, string.Format("Stopping sensor: {0} from sampling",surfaceBoard.ramChannels[gaugeNumber].serial));
                this.FICFunctionRegister(boardAddress,FSK_FuncCode_IdleStopGauge,gaugeNumber);
            }

        }

        /// <summary>
        /// Clears all 8 gauge indexes. ToggleSync passes ShowComplete false so that only its own
        /// completion message is shown.
        /// </summary>
        private void ClearEEProm(int boardAddress, bool ShowComplete = true)
        {
            // Clears gauges 0 to 7 in turn.
            for(int gauge = 0; gauge < 8; gauge++)
            {
                ClearEEProm(boardAddress, gauge);
            }
            if (ShowComplete == true)
            {
				this.portUpdate(1, "Complete");
            }
        }

		/// <summary>
		/// Reports the channel's serial, or 'Uknown' when it is null, then sends the clear code for
		/// that gauge index.
		/// </summary>
		private void ClearEEProm(int boardAddress, int gaugeNumber)
		{
			FSKSurface surfaceBoard = getSurfaceBoard(boardAddress);
            this.portUpdate(1, string.Format("Clearing EEProm Setting For Sensor:{0}", 
				((surfaceBoard.ramChannels[gaugeNumber].serial != null) ? surfaceBoard.ramChannels[gaugeNumber].serial : "Uknown")));
			this.FICFunctionRegister(boardAddress, FSK_FuncCode_ClearEEProm, gaugeNumber);
		}

        private void ToggleSync(int boardAddress, bool ShowComplete = true)
        {
			FSKSurface surfaceBoard = getSurfaceBoard(boardAddress);
            portUpdate(1, string.Format("Setting Sync to {0}", 
				surfaceBoard.SyncStatus ? "Off" : "On"));
            FICFunctionRegister(boardAddress, FSK_FuncCode_ToggleSync);
			// The local flag flips after the command is sent. Turning sync off also clears the
			// EEPROM of all 8 gauges.
			surfaceBoard.SyncStatus = !surfaceBoard.SyncStatus;
			if(surfaceBoard.SyncStatus == false)
			{
				ClearEEProm(boardAddress, false);
			}
            if (ShowComplete == true)
            {
				this.portUpdate(1, "Complete");
            }
        }

        /// <summary>
        /// Writes two registers (four bytes) with function 0x10: the code, the gauge index, then
        /// the data high byte and low byte. For example, code 10 for gauge 3 with no data sends
        /// 0x0A 0x03 0x00 0x00 to holdingRegisterBase + 264. Opens the Modbus link first if needed
        /// and returns the result of the write.
        /// </summary>
        private bool FICFunctionRegister(int boardAddress, int funcCode, int gaugeNumber = 0, int data = 0)
        {
            FSKSurface surfaceBoard = getSurfaceBoard(boardAddress);
            byte[] funcRegister = new byte[4];
            int address = 264;
            // The function register is at 264, or 266 on 2.x firmware, past the holding base.
            if (surfaceBoard.firmwareRev.Contains("2."))
            {
                address = 266;
            }
            address += surfaceBoard.holdingRegisterBase;
            funcRegister[0] = (byte)funcCode;
            funcRegister[1] = (byte)gaugeNumber;
            // data is sent high byte first. For example, 0x1234 becomes 0x12 then 0x34.
            funcRegister[2] = (byte)(data >> 8);
            funcRegister[3] = (byte)(data & 0x00FF);
            if (this.modBus.isOpen() == false)
                this.modBus.open();
            return this.modBus.sendCommandBytes(0x10, address, 2, funcRegister);
        }

		/// <summary>
		/// Programs the sampling settings of one gauge index from 0 to 7. The optional reboot runs
		/// first and waits for the board to run again. When the chosen RAM channel is busy, every
		/// other gauge is stopped, the three registers composed by SetGaugeSampling are written,
		/// and the function register is written with code 134 for that gauge. 'Complete' is
		/// reported in every case.
		/// </summary>
		private void SetSampleRate(int boardAddress, int gaugeNumber, bool Reboot = false)
		{
			FSKSurface surfaceBoard = getSurfaceBoard(boardAddress);
			FSKChannel ram = new FSKChannel();
            MemoryStream holdingRegisters = new MemoryStream(1000);
            BinaryWriter writer = new BinaryWriter(holdingRegisters);
            bool Found = true;
        	// This is the sampling block of one gauge: 163 + 8 * gaugeNumber + 5 registers past
        	// the holding base. Gauge 2 gives 184 before the base is added.
        	int HoldingAddress = 163 + (8 * gaugeNumber);
			HoldingAddress += 5;
            for (int ramGauge = 0; ramGauge < 8; ramGauge++)
            {
                if (ramGauge == gaugeNumber)
                {
					ram = surfaceBoard.ramChannels[ramGauge];
					// Found is false when the chosen gauge is not idle, and only in that case are
					// the new sampling settings sent.
					if(ram.Busy)
					{
						Found = false;
					}
                }

            }
			if(Reboot == true)
			{
				RebootSurfaceBoard(boardAddress, false);
			}
			if(Found == false)
			{
	            // All other gauges are stopped before the sampling block is written.
	            for (int ramGauge = 0; ramGauge < 8; ramGauge++)
	            {
	                if (ramGauge != gaugeNumber)
	                {
	                    ShutdownGauge(boardAddress, ramGauge);
	                }
	            }
				ram.SetGaugeSampling(writer);
				HoldingAddress += surfaceBoard.holdingRegisterBase;
				// The result of this write is not checked. Only the function register write below
				// can set an error.
				this.modBus.sendCommandBytes(0x10, HoldingAddress, 3, holdingRegisters.ToArray());
				// A short pause after the register write, before the function register is set.
				System.Threading.Thread.Sleep(100);
				if (FICFunctionRegister(boardAddress, FSK_GaugeError_UknownExceptionFromGauge, gaugeNumber) == false)
				{
					setError("Error sending program to downhole sensor from FIC");
				}
			}
            this.portUpdate(1, "Complete");
		}

        /// <summary>
        /// Reads the status register and returns its text, or an empty string when the read fails,
        /// which callers count as an unanswered poll. For example, a first byte of 2 with a second
        /// byte of 5 gives 'Scanning Gauge Address:5'.
        /// </summary>
        private string GetCurrentFICStatus(int boardAddress)
		{
            string status = "";
            FSKSurface surfaceBoard = getSurfaceBoard(boardAddress);
            if (this.modBus.sendCommand((byte)3, (short)(surfaceBoard.holdingRegisterBase + FSK_RegStatusGages), 1))
            {
                BinaryReader reader = new BinaryReader(new MemoryStream(this.modBus.record.data, false));
                int firstByte = reader.ReadByte();
                int secondByte = reader.ReadByte();

                if (firstByte < FSKSurface.surfaceStatus.Length)
                {
                    // Status 2 carries the gauge address being scanned in its second byte. Codes
                    // past the table give "Unknown Status".
                    if (firstByte == 2)
                    {
                        status = string.Format("Scanning Gauge Address:{0}", secondByte.ToString());
                    }
                    else
                    {
                        status = string.Format("{0}", FSKSurface.surfaceStatus[firstByte]);
                    }
                }
                else
                {
                    status = "Unknown Status";
                }
            }
			return status;
		}


    }
}
