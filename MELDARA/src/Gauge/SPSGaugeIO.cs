/*
 * Talks Modbus, over a serial port or TCP, to an SPS surface board that relays one gauge, keeping
 * a single SPSSurface board and SPSGauge tool as shared state. readConfiguration checks the board
 * with WaitToCommunicate and reads its version, coils, holding registers and OEM registers, then
 * readHeaderData unpacks the gauge's size-prefixed configuration packets into board.espHeader.
 * setMode runs a blocking loop that rereads and parses the OEM registers into combined points for
 * the tool's current run. Program writes coils, control registers and, for two-way gauges, the
 * bytes from UpdateToolControl and SetStreamConfig, then reads everything back. Registers are
 * addressed from board.holdingRegisterBase: +16 flags, +17 status/error, +39 tool control.
 * Failures go through setError and portUpdate, and most long loops recheck readingMode so that
 * setting it to Done ends them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using MELDARA.Common;

namespace MELDARA.Gauge
{
    /// <summary>
    /// Every method works on the shared board and tool, so only one gauge per board is served
    /// through this class.
    /// </summary>
    public class SPSGaugeIO : BaseGaugeIO
    {
        /// <summary>
        /// The one board whose parsed registers and ESP header all reads and writes use;
        /// readConfiguration creates it when null and Program replaces it before reading back.
        /// </summary>
        public SPSSurface board;
        /// <summary>
        /// Every request leaves its reply in modBus.record, and the next request overwrites it, so
        /// each reply must be parsed or copied before another command is sent.
        /// </summary>
        public MELDARA.Common.ModbusBase modBus;
        /// <summary>
        /// setMode compares its argument with this character to choose a calibration run; any other
        /// character gives an audit run.
        /// </summary>
        private const char CalibrateModeCmd = '2';
        private const char AuditModeCmd = '3';
        /// <summary>
        /// Both flags gate steps of Program: sendGaugeConfig the stream configuration write,
        /// sendCoilConfig the coil write and the port settings update that follows it.
        /// </summary>
        public bool sendGaugeConfig = true;
        public bool sendCoilConfig = true;
        /// <summary>
        /// Set by WaitToCommunicate from the board's flag register and by readConfiguration once
        /// control registers are read; cleared before reconfiguration or an erase so the next check
        /// asks the board.
        /// </summary>
        public bool hasGaugeInfo = false;
        /// <summary>
        /// Set when no usable gauge was found, by WaitToCommunicate and by startReadTool's outcome
        /// checks; cleared when gauges are reported.
        /// </summary>
        public bool noGaugeMode = false;
        public Thread PollAdcThread;
        public Thread threadProgram;
        /// <summary>
        /// Prompt bytes handed to waitForPrompt during the Scout handshake.
        /// </summary>
        private const byte CtrlQ = 17;
        private const byte CtrlS = 19;
        /// <summary>
        /// When set, the last six channel config bytes of a PESP channel packet are assigned to
        /// channels in a different order, and the flag is shown in the packet size log.
        /// </summary>
        public bool isDataWorks = false;
        /// <summary>
        /// Marks that a setMode polling loop is running; a later setMode call checks it before
        /// starting its own loop.
        /// </summary>
        public bool inReader = false;
        /// <summary>
        /// Filled only by the constructors that create the board and gauge pair, one entry each.
        /// </summary>
        private List<SPSSurface> boards;
        private List<SPSGauge> gauges;

        /// <summary>
        /// Sets up only the base class with no port; no transport, board or tool is created here.
        /// </summary>
        public SPSGaugeIO(GaugeStorageMode mode)
            : base("SPS", mode, null)
        {
        }

        /// <summary>
        /// Creates a serial Modbus transport but no board or tool; startReadTool creates the tool
        /// and readConfiguration the board when needed.
        /// </summary>
        public SPSGaugeIO(GaugeStorageMode mode, SerialCommPort port)
            : base("SPS", mode, port)
        {
            modBus = new ModBus(port);
        }

        /// <summary>
        /// With Scout set, the handshake runs on the port before any Modbus traffic, and its result
        /// is not used. A board and gauge pair is created only when the base class has not already
        /// supplied a tool.
        /// </summary>
        public SPSGaugeIO(GaugeStorageMode mode, SerialCommPort port, bool Scout)
            : base("SPS", mode, port)
        {
            modBus = new ModBus(port);

            if (Scout)
                SetScoutToDirectTalkMode();

            boards = new List<SPSSurface>();
            gauges = new List<SPSGauge>();
            if (tool == null)
            {
                board = new SPSSurface();
                tool = (BaseGauge)new SPSGauge();
                tool.toolIO = this;
                boards.Add(board);
                gauges.Add((SPSGauge)tool);
            }

            clearErrors();
        }

        /// <summary>
        /// Same setup as the serial constructor but over ModbusTCP, so port stays unset and
        /// WaitToCommunicate skips its serial preparation.
        /// </summary>
        public SPSGaugeIO(GaugeStorageMode mode, string ip, ushort ipPort, int slaveid, bool isTCPASCII)
            :base("SPS", mode)
        {
            modBus = new ModbusTCP(ip, ipPort, slaveid, isTCPASCII);
            boards = new List<SPSSurface>();
            gauges = new List<SPSGauge>();
            if (tool == null)
            {
                board = new SPSSurface();
                tool = new SPSGauge();
                tool.toolIO = this;
                boards.Add(board);
                gauges.Add((SPSGauge)tool);
            }
            clearErrors();
        }

        /// <summary>
        /// Only one gauge is served, so index 0 returns it and every other index returns null.
        /// </summary>
        public override BaseGauge getTool(int idx)
        {
            if (idx == 0)
                return tool;
            else
                return null;
        }

        /// <summary>
        /// Stores the rate used by the poll wait and by setMode's stall timeout; the result is
        /// always true.
        /// </summary>
        public override bool SetPollingRate(int rate)
        {
            pollingRate = rate;
            return true;
        }

        /// <summary>
        /// The loop body runs exactly once. Success needs a CtrlQ prompt carrying the text MUX USB
        /// followed by a CtrlS prompt; any exception returns false.
        /// </summary>
        public bool SetScoutToDirectTalkMode()
        {
            bool Success = false;

            try
            {
                for (int i = 0; i < 1; i++)
                {
                    openPort();
                    // Sync data mode and DTR are set on the port before waiting for the prompts.
                    port.currentDataMode = SerialCommPort.DataMode.modeSync;
                    port.setDTR();

                    // The second prompt is awaited only after the first matched; otherwise Success
                    // stays false.
                    if (waitForPrompt(CtrlQ, "MUX USB"))
                    {
                        Success = waitForPrompt(CtrlS, "");
                    }

                    if (Success)
                        break;
                }
            }
            catch
            {
                return false;
            }

            return Success;
        }

        /// <summary>
        /// Reads the configuration synchronously, then classifies the result into three outcomes
        /// reported with portUpdate codes 4, 2 and 3: no gauge, a gauge whose serial is "0", or
        /// gauges found.
        /// </summary>
        public override void startReadTool()
        {
            // Info mode lets WaitToCommunicate return at once once hasGaugeInfo is set, avoiding a
            // second flag query during the read.
            readingMode = GaugeReadingMode.Info;
            if (tool == null)
            {
                tool = new SPSGauge();
                tool.toolIO = this;
            }

            clearErrors();

            Logger.writeItem("SPSGaugeIO.startReadTool", "Reading configuration");
            readConfiguration();
            // Stops when the board reported no gauge data or fewer than one packet; the port stays
            // open and noGaugeMode keeps its previous value.
            if (!hasGaugeInfo || board.packetCount < 1)
            {
                setError(" Cannot Read Sensor Data.");
                return;
            }
            // Channel lists are filled only after the header has been parsed into the board by
            // readConfiguration.
            tool.GaugeType = "SPS";
            tool.FillEnabledChannels();
            tool.FillHighSpeedChannels();
            doneReading();
            // The port is closed after a good read; setMode and WaitToCommunicate open it again
            // when they next talk.
            close();
            Logger.writeItem("SPSGaugeIO.startReadTool", "Download Complete");
            portUpdate(8, "Download Complete");
            // hasShowData is cleared first and set again only in the gauges-found branch.
            hasShowData = false;
            int gaugeCount = this.getGaugeCount();
            // One gauge with a missing or blank serial counts the same as no gauge at all.
            if (gaugeCount == 0 || (gaugeCount == 1 && (tool == null || string.IsNullOrWhiteSpace(tool.serialNumber))))
            {
                noGaugeMode = true;
                portUpdate(4, string.Format("No Gauges Found on Port {0}", modBus.portName()));
                Logger.writeItem("SPSGaugeIO.startReadTool", string.Format("No Gauges Found on Port {0}", modBus.portName()));
            }
            else if (tool.serialNumber.Equals("0"))
            {
                noGaugeMode = true;
                portUpdate(2, string.Format("SPS Not Ready on Port {0}", modBus.portName()));
                Logger.writeItem("SPSGaugeIO.startReadTool", string.Format("SPS Not Read on Port {0}", modBus.portName()));
            }
            else
            {
                hasShowData = true;
                noGaugeMode = false;
                portUpdate(3, string.Format("Found {0} Gauges on Port {1}", gaugeCount, modBus.portName()));
                Logger.writeItem("SPSGaugeIO.startReadTool", string.Format("Found {0} Gauges on Port {1}", gaugeCount, modBus.portName()));
            }
        }

        /// <summary>
        /// Runs ClearSPSConfiguration on its own named thread and returns at once; results arrive
        /// only through portUpdate and setError.
        /// </summary>
        public void startClearSPSConfig()
        {
            new Thread(new ThreadStart(ClearSPSConfiguration))
            {
                Name = "Clear SPS Config"
            }.Start();
        }

        /// <summary>
        /// Reads up to 128 bytes with function 0x18 from address 0x0100 and parses them into
        /// board.espHeader and the tool serial, then keeps the raw bytes as the tool image. Returns
        /// true without any request when the transport uses a transport header, false when reading
        /// is stopped or the read fails. Parse exceptions are reported with the step name held in
        /// strActivity and thrown again.
        /// </summary>
        public bool readHeaderData()
        {
            string strActivity = "Read Fifo";
            if (modBus.usesTransportHdr)
            {
                return true;
            }

            try
            {
                portUpdate(1, "Reading Gauge Data");

                // Up to 3 attempts, each under a 3000 timeout that goes back to 1000 afterwards; a
                // failure closes the transport and waits 250 ms. A successful reply of 20 or more
                // bytes ends the loop early.
                int tries = 3;
                bool success = false;
                for (; tries > 0; tries--)
                {
                    if (readingMode == GaugeReadingMode.Done)
                        return false;

                    modBus.modbus_timeout = 3000;
                    try
                    {
                        success = modBus.sendCommand(0x18, 0x0100, 128, string.Empty);
                    }
                    catch
                    {
                        success = false;
                    }
                    if (!success)
                    {
                        modBus.close();
                        Thread.Sleep(250);
                    }
                    modBus.modbus_timeout = 1000;
                    if (success && modBus.record.datalen >= 20)
                        break;
                }

                // Continues from the tries the first loop left, down to zero inclusive, with the
                // same request and timeouts; a reply of 20 or more bytes ends it.
                for (; tries >= 0; tries--)
                {
                    if (readingMode == GaugeReadingMode.Done)
                        return false;

                    modBus.modbus_timeout = 3000;
                    try
                    {
                        success = modBus.sendCommand(0x18, 0x0100, 128, string.Empty);
                    }
                    catch (Exception)
                    {
                        success = false;
                    }
                    if (!success)
                    {
                        modBus.close();
                        Thread.Sleep(250);
                    }
                    modBus.modbus_timeout = 1000;
                    if (modBus.record.datalen >= 20)
                        break;
                }

                // Only a failed last call or an empty reply aborts; a short non-empty reply is
                // still parsed.
                if (!success || modBus.record.datalen == 0)
                {
                    string str = string.Format("Error Reading Header from Gauge {0} Adr={1}.  {2}", modBus.portName(), modBus.address, modBus.getError());
                    setError(str);
                    modBus.close();
                    return false;
                }

                if (modBus.record.datalen > 0)
                {
                    // totalCount sums packet sizes to bound the walk; pktSize holds the current
                    // packet's size byte.
                    int totalCount = 0;
                    int pktSize = 0;
                    BinaryReader breader = new BinaryReader((Stream)new MemoryStream(modBus.record.data));
                    strActivity = "parse 1";
                    // The first 16-bit value of the reply is read and not used; packets start
                    // after it.
                    Parser.readHighInt16(breader);
                    portUpdate(1, "Reading Gauge Data");
                    // Each packet is a size byte, a body whose layout depends on that size, and
                    // one extra byte read and dropped. The walk ends at a zero size or once the
                    // sizes reach 209. Example: sizes 6, 16, 19, then 0 give totalCount 41 and
                    // stop.
                    do
                    {
                        bool toolParsed = false;
                        pktSize = breader.ReadByte();
                        Logger.writeItem("SPSGaugeIO.readHeaderData", string.Format("Packet Size {0}. {1}", pktSize, isDataWorks ? "DW" : ""));

                        // The header is created with default ESP settings so any packet has
                        // channels to fill even when no type packet comes first.
                        if (board.espHeader == null)
                        {
                            ESPGauge gauge = new ESPGauge();
                            board.espHeader = new ESPConfig(gauge);
                            board.espHeader.setDefaults(board.espHeader.toolType);
                            Logger.writeItem("SPSGaugeIO.readHeaderData", string.Format("Allocating ESP Header tooltype = {0}", board.espHeader.toolType));
                        }

                        // Type packet, 5 body bytes: tool-type byte, model byte, 3-byte serial.
                        // Type bits: 7 two-way, 6 streaming (kept as 64 or 0), 4..2 pressure
                        // range, 1..0 temperature range; model bits: 7..5 transducer type, 4..0
                        // tool module. Example: type 0xC9 gives two-way, streaming 64, pressure
                        // range 2, temperature range 1.
                        if (pktSize == 5 || pktSize == 6)
                        {
                            { strActivity = "parse 2"; board.espHeader.configToolType = breader.ReadByte(); board.espHeader.configToolModel = breader.ReadByte(); board.espHeader.binSerial = Parser.readInt(breader, 3); tool.serialNumber = board.espHeader.binSerial.ToString(); board.espHeader.gauge.isTwoWay = (board.espHeader.configToolType & 128) > 0; board.espHeader.streamingEnabled = board.espHeader.configToolType & 64; board.espHeader.pressureRange = (board.espHeader.configToolType >> 2) & 7; board.espHeader.temperatureRange = board.espHeader.configToolType & 3; board.espHeader.transducerType = (board.espHeader.configToolModel >> 5) & 7; board.espHeader.toolModule = board.espHeader.configToolModel & 31; }
                            toolParsed = true;
                        }
                        else if (pktSize == 16)
                        {
                            strActivity = "parse 3";
                            portUpdate(1, "Reading Channel Data");
                            // Channel packet: 12 config bytes for channels 1 to 12 and a 3-byte
                            // serial, 15 bytes, plus the trailing byte makes 16.
                            bool chan7Enabled = false;
                            bool chan12Enabled = false;
                            ESPChannel espChannel;

                            /* test if volt/vibz sensor found under Hex Wye/Spare*/
                            ESPChannel chan7 = new ESPChannel(); ESPChannel chan12 = new ESPChannel();
                            // For a header not yet typed as PESP, the 12 bytes are first split in
                            // plain order; channels named Chan 7 and Chan 12 both enabled are
                            // taken to mean a PESP gauge.
                            if (!board.espHeader.isPESP())
                            {
                                strActivity = "parse 4";
                                // The start of the config bytes is saved so they can be parsed
                                // again after switching to PESP defaults.
                                long origPos = breader.BaseStream.Position;
                                for (int i = 1; i <= 12; ++i)
                                {
                                    byte configbit = breader.ReadByte();
                                    espChannel = board.espHeader.channels[i];
                                    espChannel.splitConfigBits(configbit);
                                    if (espChannel.name.Contains("Chan 7"))
                                    {
                                        chan7Enabled = espChannel.enabled;
                                        chan7 = espChannel;
                                    }
                                    if (espChannel.name.Equals("Chan 12"))
                                    {
                                        chan12Enabled = espChannel.enabled;
                                        chan12 = espChannel;
                                    }
                                }
                                // On detection the header gets PESP defaults, which replace the
                                // channel settings just split, and the stream is rewound so the
                                // PESP block below reads the same 12 bytes again.
                                if (chan7Enabled && chan12Enabled)
                                {
                                    strActivity = "parse 5";
                                    board.espHeader.gauge.model = "PESP";
                                    board.espHeader.gauge.setDefaultModel();
                                    board.espHeader.gauge.toolType = ESPConfig.gtPESP;
                                    board.espHeader.setDefaults(ESPConfig.gtPESP);
                                    breader.BaseStream.Position = origPos;

                                    // The low 5 bits of this byte later choose the image model
                                    // from ESPUnits.toolModules, here entry 7.
                                    board.toolControlByte = 0x7;

                                    // The spare and flow louds are relabelled and take the
                                    // decimals read for channels 12 and 7 before the reset to PESP
                                    // defaults.
                                    board.spareLoud.descr = "Vibration Z";
                                    board.spareLoud.type = OEMLoudType.Vibe;
                                    board.spareLoud.setUnitType();
                                    board.spareLoud.dec = (short)chan12.dec;

                                    board.flowLoud.descr = "Wye";
                                    board.flowLoud.type = OEMLoudType.Volt;
                                    board.flowLoud.setUnitType();
                                    board.flowLoud.dec = (short)chan7.dec;

                                    // Each channel loud whose description contains Z or Wye takes
                                    // the same decimals, keeping the channel list in step with the
                                    // spare and flow louds.
                                    for (int i = 0; i < board.channelLouds.Count(); i++)
                                    {
                                        if (board.channelLouds[i].descr.Contains("Z"))
                                            board.channelLouds[i].dec = board.spareLoud.dec;

                                        if (board.channelLouds[i].descr.Contains("Wye"))
                                            board.channelLouds[i].dec = board.flowLoud.dec;
                                    }
                                }
                            }

                            // Reached with the stream at the first config byte in both PESP cases:
                            // already PESP on entry, or just detected and rewound. Channels 1 to 6
                            // are always in order.
                            if (board.espHeader.isPESP())
                            {
                                strActivity = "parse 6";
                                byte configbit = breader.ReadByte();
                                board.espHeader.channels[1].splitConfigBits(configbit);
                                configbit = breader.ReadByte();
                                board.espHeader.channels[2].splitConfigBits(configbit);
                                configbit = breader.ReadByte();
                                board.espHeader.channels[3].splitConfigBits(configbit);
                                configbit = breader.ReadByte();
                                board.espHeader.channels[4].splitConfigBits(configbit);
                                configbit = breader.ReadByte();
                                board.espHeader.channels[5].splitConfigBits(configbit);
                                configbit = breader.ReadByte();
                                board.espHeader.channels[6].splitConfigBits(configbit);
                                strActivity = "parse 7";
                                // Plain order maps the last six bytes to channels 7 to 12; with
                                // isDataWorks they go to channels 12, 9, 10, 7, 11 and 8.
                                if (!isDataWorks)
                                {
                                    configbit = breader.ReadByte();
                                    board.espHeader.channels[7].splitConfigBits(configbit);
                                    configbit = breader.ReadByte();
                                    board.espHeader.channels[8].splitConfigBits(configbit);
                                    configbit = breader.ReadByte();
                                    board.espHeader.channels[9].splitConfigBits(configbit);
                                    configbit = breader.ReadByte();
                                    board.espHeader.channels[10].splitConfigBits(configbit);
                                    configbit = breader.ReadByte();
                                    board.espHeader.channels[11].splitConfigBits(configbit);
                                    configbit = breader.ReadByte();
                                    board.espHeader.channels[12].splitConfigBits(configbit);
                                }
                                else if (isDataWorks) //has items swapped around
                                {
                                    configbit = breader.ReadByte();
                                    board.espHeader.channels[12].splitConfigBits(configbit);
                                    configbit = breader.ReadByte();
                                    board.espHeader.channels[9].splitConfigBits(configbit);
                                    configbit = breader.ReadByte();
                                    board.espHeader.channels[10].splitConfigBits(configbit);
                                    configbit = breader.ReadByte();
                                    board.espHeader.channels[7].splitConfigBits(configbit);
                                    configbit = breader.ReadByte();
                                    board.espHeader.channels[11].splitConfigBits(configbit);
                                    configbit = breader.ReadByte();
                                    board.espHeader.channels[8].splitConfigBits(configbit);
                                }
                            }
                            strActivity = "parse 8";
                            // toolParsed is set only by the type branch in the same pass, so a
                            // channel packet always reads its 3-byte serial here and replaces the
                            // serial number.
                            if (!toolParsed)
                            {
                                board.espHeader.binSerial = Parser.readInt(breader, 3);
                                tool.serialNumber = board.espHeader.binSerial.ToString();
                            }
                        }
                        else if ((pktSize == 0x13 || /* 19 */
                                  (board.espHeader.streamingEnabled != 0 && pktSize == 0x17))) /* 23 */
                        {
                            // Streaming packet, size 19, or 23 when the header's streaming bit is
                            // set: 16-bit stream configurations, starting with channels 2, 1, 3, 5
                            // and 6 in every layout.
                            portUpdate(1, "Reading Streaming Data");
                            board.espHeader.channels[2].splitStreamConfigScout(Parser.readHighInt16(breader));
                            board.espHeader.channels[1].splitStreamConfigScout(Parser.readHighInt16(breader));
                            board.espHeader.channels[3].splitStreamConfigScout(Parser.readHighInt16(breader));
                            board.espHeader.channels[5].splitStreamConfigScout(Parser.readHighInt16(breader));
                            board.espHeader.channels[6].splitStreamConfigScout(Parser.readHighInt16(breader));
                            // A 19-byte packet for a non-PESP header adds channels 10, 9, 11 and
                            // 8: nine values make 18 bytes plus the trailing byte. Channel 12 is
                            // disabled when the array has an index 12.
                            if (pktSize == 0x13 && !board.espHeader.isPESP()) //Not a PESP, has items swapped around
                            {
                                strActivity = "parse 9";
                                board.espHeader.channels[10].splitStreamConfigScout(Parser.readHighInt16(breader));
                                board.espHeader.channels[9].splitStreamConfigScout(Parser.readHighInt16(breader));
                                board.espHeader.channels[11].splitStreamConfigScout(Parser.readHighInt16(breader));
                                board.espHeader.channels[8].splitStreamConfigScout(Parser.readHighInt16(breader));
                                if (board.espHeader.channels.Length > 12)
                                    board.espHeader.channels[12].enabled = false;
                            }
                            else
                            {
                                // Otherwise channels 7, 10, 11 and 9 follow, and from firmware
                                // major 4 also 8 and 12: eleven values, 22 bytes, plus the
                                // trailing byte give the 23.
                                strActivity = "parse 10";
                                board.espHeader.channels[7].splitStreamConfigScout(Parser.readHighInt16(breader));
                                board.espHeader.channels[10].splitStreamConfigScout(Parser.readHighInt16(breader));
                                board.espHeader.channels[11].splitStreamConfigScout(Parser.readHighInt16(breader));
                                board.espHeader.channels[9].splitStreamConfigScout(Parser.readHighInt16(breader));
                                // Below firmware major 4 no values for channels 8 and 12 are read,
                                // so both are disabled.
                                if (Convert.ToInt32(board.firmwareMajor) >= 4)
                                {
                                    board.espHeader.channels[8].splitStreamConfigScout(Parser.readHighInt16(breader));
                                    board.espHeader.channels[12].splitStreamConfigScout(Parser.readHighInt16(breader));
                                }
                                else
                                {
                                    board.espHeader.channels[8].enabled = false;
                                    board.espHeader.channels[12].enabled = false;
                                }
                            }
                        }
                        // The byte after each body is read and not used before the next size byte.
                        breader.ReadByte();
                        totalCount += pktSize;
                    } while (totalCount < 209 && pktSize != 0);
                    // The image holds the raw reply bytes, not the parsed header, with the serial
                    // found above and a model picked by the low 5 bits of board.toolControlByte.
                    tool.image = new GaugeImage();
                    tool.image.serialNumber = tool.serialNumber;
                    tool.image.config = modBus.record.data;
                    tool.image.model = ESPUnits.toolModules[board.toolControlByte & 31];
                    StringBuilder sb = new StringBuilder();

                    sb.Append(string.Format("\r\nGaugeSN {0}\r\n", tool.serialNumber));
                    // Logs one line per non-null channel with its enable, decimals, data length,
                    // name and stream flags.
                    for (int ch = 0; ch < board.espHeader.channels.Count(); ch++)
                    {
                        if (board.espHeader.channels[ch] != null)
                            sb.AppendFormat("Chan[{0}].{4} Enabled={1} Dec={2} Len={3}, StrmChanEn={5}, StrmEn={6} StrmL={7}\r\n", ch,
                                board.espHeader.channels[ch].enabled,
                                board.espHeader.channels[ch].dec,
                                board.espHeader.channels[ch].dataLen,
                                board.espHeader.channels[ch].name, board.espHeader.channels[ch].streamChanEnabled ? "1" : "0", board.espHeader.channels[ch].streamEnabled ? "1" : "0", board.espHeader.channels[ch].streamDataLen);
                    }

                    MELDARA.Common.Logger.writeItem("SPSGaugeIO.readHeaderData", sb.ToString());

                }
            }
            catch (Exception ex)
            {
                // The message names the step in strActivity, then the exception is thrown on to
                // readConfiguration's handler.
                setError(string.Format("Exception reading header: {0}  at {1}  during: '{2}'", ex.Message, modBus.portName(), strActivity));
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Reads the board in a fixed order, each reply overwriting modBus.record: version info, 19
        /// coils, control and status registers, OEM registers, then the gauge header. A failed step
        /// records an error, closes the transport and skips the rest; exceptions are caught and
        /// reported with the step held in strActivity.
        /// </summary>
        public void readConfiguration()
        {
            // Marks the time of this read attempt before any traffic.
            dtUpdatedData = DateTime.Now;
            string strActivity = "Wait 1";
            try
            {
                // Any exception while preparing or querying the board makes this false and ends
                // the read with portUpdate code 2.
                if (!WaitToCommunicate())
                {
                    portUpdate(2, "Error reading SPS");
                    return;
                }

                // Up to 3 info reads, stopped early when reading becomes Done. Only a report ID
                // starting with L counts as success; a NUL start, an empty ID or any other text
                // leaves failed set.
                int maxRetries = 3;
                bool failed = true;
                portUpdate(1, "Reading Board Info");
                for (; maxRetries > 0 && readingMode != GaugeReadingMode.Done; maxRetries--)
                {
                    try
                    {
                        if (readingMode != GaugeReadingMode.Done)
                        {
                            strActivity = "read Info";
                            modBus.getInfo();
                            if (!string.IsNullOrEmpty(modBus.reportID))
                            {
                                if (modBus.reportID.StartsWith("\0", StringComparison.Ordinal))
                                    failed = true;
                                else if (modBus.reportID.StartsWith("L"))
                                    failed = false;
                            }
                        }
                        else
                            failed = true;
                    }
                    catch
                    {
                        failed = true;
                    }

                    if (!failed)
                        break;
                }

                if (failed)
                {
                    setError(string.Format("Unable to read SPS Version on port {0}", modBus.portName()));
                    modBus.close();
                }
                else
                {
                    // Even after a usable ID, an error the transport still holds aborts the read.
                    if (modBus.hasError())
                    {
                        string str = string.Format("Error Reading Info From Gauge {0} Adr={1}.  {2}", modBus.portName(), modBus.address, modBus.getError());
                        setError(str);
                        modBus.close();
                    }
                    else
                    {
                        strActivity = string.Format("parse Info ID='{0}'", modBus.reportID);
                        if (board == null)
                            board = new SPSSurface();
                        // The report ID becomes the firmware revision, and parsing it sets the
                        // firmwareMajor used below to choose register counts.
                        board.firmwareRev = modBus.reportID;
                        board.parseFirmwareRevision();
                        portUpdate(1, "Reading Control Registers");
                        strActivity = "read coils";
                        // Function 1 reads 19 coils from address 0, the same count
                        // ProgramConfigCoils writes back.
                        if (!modBus.sendCommand(1, (short)0, 19))
                        {
                            string str = string.Format("Error Reading Registers (CFG) from Gauge {0} Adr={1}.  {2}", modBus.portName(), modBus.address, modBus.getError());
                            setError(str);
                            modBus.close();
                        }
                        else
                        {
                            // The coil reply is copied because the holding read below replaces
                            // modBus.record.data; the copy is parsed again after the control
                            // registers, so coil values are applied last.
                            byte[] buffer = new byte[(int)modBus.record.datalen];
                            Array.Copy((Array)modBus.record.data, (Array)buffer, (long)modBus.record.datalen);
                            strActivity = "parse coils";
                            board.parseConfigCoils(modBus.record.data, 8);
                            // Firmware major above 3 reads one more register: 40 instead of 39.
                            int byteCount = 38 + 1;
                            if (Convert.ToInt32(board.firmwareMajor) > 3)
                                byteCount = 38 + 2;
                            strActivity = "read holding";
                            if (!modBus.sendCommand(3, (short)board.holdingRegisterBase, byteCount))
                            {
                                setError("Error reading control registers from SPS");
                                modBus.close();
                            }
                            else
                            {
                                // From here the board counts as holding gauge data, which the
                                // WaitToCommunicate call below can confirm or clear.
                                hasGaugeInfo = true;
                                strActivity = "parse tool ctrl";
                                // Byte 78 is the high byte of register 39 from the holding base,
                                // the same tool control register readToolControl reads at
                                // holdingRegisterBase + 39.
                                board.parseToolControl(modBus.record.data[78]);
                                // Copies the header's current PESP state; readHeaderData below can
                                // still change the header's type.
                                board.isPESP = board.espHeader.isPESP();
                                // Control and then status registers are parsed from one reader
                                // over the holding reply, in that order.
                                BinaryReader breader = new BinaryReader((Stream)new MemoryStream(modBus.record.data, false));
                                strActivity = "parse ctrl";
                                board.parseControlRegisters(breader);
                                strActivity = "parse stat";
                                board.parseStatusRegisters(breader, 0);
                                strActivity = "parse cfg";
                                board.parseConfigCoils(buffer, buffer.Length);
                                portUpdate(1, "Reading OEM Registers");
                                strActivity = "read oem";
                                // On success the OEM reply is left in modBus.record for
                                // parseOEMRegister below.
                                readOEMRegisters();
                                SPSGauge sPSGauge = (SPSGauge)tool;
                                strActivity = "parse oem";
                                board.parseOEMRegister(sPSGauge, modBus.record.data);
                                // The board's latest combined point becomes this object's current
                                // point right after the OEM registers are parsed.
                                lastCombinedPoint = board.lastCombinedPoint;
                                sPSGauge.board = board;
                                // Keeps the serial held before readHeaderData sets the one
                                // reported by the gauge.
                                sPSGauge.prevSerialNumber = sPSGauge.serialNumber;
                                // The table is cleared and refilled on each read with the board's
                                // firmware, IDs, register bases and the gauge serial.
                                if (sPSGauge.variables == null)
                                    sPSGauge.variables = new Hashtable();
                                sPSGauge.variables.Clear();
                                sPSGauge.variables.Add("Board.Firmware", board.firmwareRev);
                                sPSGauge.variables.Add("Board.SlaveID", board.slaveID);
                                sPSGauge.variables.Add("Gauge.Serial", sPSGauge.serialNumber);
                                sPSGauge.variables.Add("Board.OEMRegBase", board.oemHoldingRegisterBase);
                                sPSGauge.variables.Add("Board.holdingRegisterBase", board.holdingRegisterBase);
                                strActivity = "wait 2";
                                // In Info or Done mode this returns at once since hasGaugeInfo was
                                // just set; in other modes it queries the flag register and can
                                // clear hasGaugeInfo, which skips the header read.
                                WaitToCommunicate();
                                if (hasGaugeInfo)
                                {
                                    strActivity = "read hdr";
                                    if (readHeaderData())
                                        portUpdate(1, "Download Config Complete");
                                    else
                                        portUpdate(2, "Error downloading data");
                                }
                                else
                                    portUpdate(1, "Download Config Complete");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one rethrown by readHeaderData, ends the read with the
                // step name and portUpdate code 2.
                setError(string.Format("Exception reading configuration: {0}  at {1}  during: '{2}'", ex.Message, modBus.portName(), strActivity));
                portUpdate(2, "Error downloading data");
            }
        }

        /// <summary>
        /// Reads as many holding registers from the OEM base as the channel louds need, len / 2
        /// each in integer division. Example: louds of length 4, 4 and 6 ask for 2 + 2 + 3 = 7
        /// registers. On success the reply stays in modBus.record; on failure or exception an error
        /// is recorded and the transport closed.
        /// </summary>
        public void readOEMRegisters()
        {
            try
            {
                int totalRegSize = 0;
                foreach (OEMLoud oemLoud in board.channelLouds)
                    totalRegSize += oemLoud.len / 2;
                if (modBus.sendCommand(3, (short)board.oemHoldingRegisterBase, totalRegSize))
                    return;
                string str = string.Format("Error Reading OEM Registers  from SPS Port:{0} Adr:{1}.  {2}", modBus.portName(), modBus.address, modBus.getError());
                setError(str);
                modBus.close();
            }
            catch (Exception ex)
            {
                setError(string.Format("Exception Reading OEM Registers Port:{0} Adr:{1}. {2}", ex.Message, modBus.address, ex.Message));
                modBus.close();
            }
        }

        /// <summary>
        /// Reads 39 control registers, or 38 on an SPS3000, from the holding base, leaving the
        /// reply in modBus.record. Both failure paths record an error; only a refused request
        /// closes the transport.
        /// </summary>
        public void readControlRegisters()
        {
            int holdingCount = 39;
            if (board.isSPS3000)
                holdingCount = 38;
            try
            {
                if (modBus.sendCommand(3, (short)board.holdingRegisterBase, holdingCount))
                    return;
                string str = string.Format("Error Reading Control Registers from SPS Port:{0} Adr:{1}.  {2}", modBus.portName(), modBus.address, modBus.getError());
                setError(str);
                modBus.close();
            }
            catch (Exception ex)
            {
                setError(string.Format("Error reading port {0} Address {1}", ex.Message, modBus.address));
            }
        }

        public override void startAuditMode()
        {
            // The character equals AuditModeCmd, so setMode starts an audit run.
            setMode('3');
        }

        public override void startCalibrationMode()
        {
            // The character equals CalibrateModeCmd, so setMode starts a calibration run with run
            // type C.
            setMode('2');
        }

        /// <summary>
        /// Runs an audit or calibration session on the calling thread until the reading mode
        /// changes, a reset is flagged or the serial subsystem shuts down. Each pass reads and
        /// parses the OEM registers, checks that the gauge packet counter still moves, stores the
        /// combined point in the tool's run and waits for the next poll.
        /// </summary>
        public void setMode(char mode)
        {
            string runType = "A";

            // Without a board or channel louds the configuration is read first; finding no gauges
            // ends the call.
            if (board == null || board.channelLouds == null)
            {
                startReadTool();
                if (getGaugeCount() == 0)
                    return;
            }

            // An error from that read, or one left from earlier, ends the call before the port is
            // opened.
            if (readingMode == GaugeReadingMode.Error)
                return;

            // With another loop active: while it is paused or pausing only the mode is switched
            // and this call goes on below; otherwise it waits up to 20000 for that loop to end and
            // returns if it is still running.
            if (inReader)
            {
                Logger.writeItem("SPSGaugeIO.setMode", string.Format("Already in Reader Thread id {0}", BaseGaugeIO.id));
                if (readingMode == GaugeReadingMode.Pausing || readingMode == GaugeReadingMode.Paused)
                {
                    if (mode == CalibrateModeCmd)
                    {
                        readingMode = GaugeReadingMode.Calibrate;
                        runType = "C";
                    }
                    else
                    {
                        readingMode = GaugeReadingMode.Audit;
                    }
                }
                else
                {
                    waitForDone(20000);
                    if (inReader)
                    {
                        readingMode = GaugeReadingMode.Audit;
                        Logger.writeItem("SPSGaugeIO.setMode", string.Format("Cant top previous reader id {0}", BaseGaugeIO.id));
                        return;
                    }
                }
            }

            // The transport is opened when needed; an open error ends the call through setError
            // only.
            if (!modBus.isOpen())
                modBus.open();

            if (modBus.hasError())
            {
                string str = "Error opening port: " + modBus.getError() + "\n";
                setError(str);
            }
            else
            {
                // Pending data is cleared and the mode chosen; myLoopMode captures it, so any
                // later change of readingMode, from any thread, ends the loop.
                modBus.clearData();
                if (mode == CalibrateModeCmd)
                {
                    readingMode = GaugeReadingMode.Calibrate;
                    runType = "C";
                }
                else
                {
                    readingMode = GaugeReadingMode.Audit;
                }
                // resetFlag cleared here lets another thread end the loop by setting it.
                resetFlag = false;
                GaugeReadingMode myLoopMode = readingMode;
                if (board == null)
                {
                    Logger.writeItem("SPSGaugeIO.setMode", string.Format("Board went null after Start Reading Loop id {0}", BaseGaugeIO.id));
                    this.close();
                }
                else
                {
                    Logger.writeItem("SPSGaugeIO.setMode", string.Format("Start Reading Loop id {0}", BaseGaugeIO.id));
                    inReader = true;
                    // A run is started on the tool before any point is read, with the storage
                    // options set next.
                    tool.startRun(storageMode, GaugePointType.Combined, runType, savingToDB);
                    tool.CurrentRunMgr.setStorageOptions(storageRate, storageRetention, storageSelection);
                    // Each loud's units value is used as an index into the SpsUnits tables to
                    // label the run's temperature and pressure units.
                    tool.CurrentRunMgr.tempUnits = SpsUnits.temperatureUnits[(int)board.intakeTemperatureLoud.units];
                    tool.CurrentRunMgr.pressUnits = SpsUnits.pressureUnits[(int)board.intakePressureLoud.units];
                    tool.CurrentRunMgr.dischTempUnits = SpsUnits.temperatureUnits[(int)board.intakeTemperatureLoud.units];
                    tool.CurrentRunMgr.dischPressUnits = SpsUnits.pressureUnits[(int)board.intakePressureLoud.units];
                    tool.CurrentRunMgr.motorRTDTempUnits = SpsUnits.temperatureUnits[(int)board.motorTemperatureLoud.units];

                    // -1 means no baseline yet; lastPkCountDT records when the packet counter last
                    // changed.
                    double lastPkCount = -1;
                    DateTime lastPkCountDT = DateTime.Now;
                    while (myLoopMode == readingMode && !resetFlag && !SerialCommPort.shutdown)
                    {
                        // Read OEM
                        portUpdate(1, "Reading OEM Registers");
                        readOEMRegisters();

                        // Retries when the read left readingMode at Error: up to four more reads,
                        // each after restoring the loop mode, clearing errors, closing the
                        // transport and waiting 500 ms. If all fail the mode stays Error and the
                        // check below ends the loop.
                        if (readingMode == GaugeReadingMode.Error)
                        {
                            int retryCount = 4;
                            Logger.writeItem("SPSGaugeIO.setMode", string.Format(@"Retrying OEM Read"));
                            do
                            {
                                readingMode = myLoopMode;
                                clearErrors();
                                modBus.close();
                                Thread.Sleep(500);
                                readOEMRegisters();
                                if (readingMode != GaugeReadingMode.Error)
                                    break;
                                retryCount--;
                            }
                            while (retryCount > 0 && !SerialCommPort.shutdown);
                        }

                        if (readingMode != myLoopMode)
                            break;
                        if (SerialCommPort.shutdown)
                            break;

                        // Parse OEM
                        try
                        {
                            board.parseOEMRegister(tool as SPSGauge, modBus.record.data);
                        }
                        catch (Exception ex)
                        {
                            Logger.writeItem("SPSGaugeIO.setMode", string.Format("Exception parsing oem registers {0}", ex.Message));
                            continue;
                        }

                        // Until the gauge has reported at least two packets, the pass waits one
                        // second and starts over without storing a point.
                        if ((tool as SPSGauge).packetCount < 2)
                        {
                            Logger.writeItem("SPSGaugeIO.setMode", string.Format(@"Waiting for {0} of 2 packets", (tool as SPSGauge).packetCount));
                            portUpdate(1, string.Format(@"Waiting for {0} of 2 data packs", (tool as SPSGauge).packetCount));
                            Thread.Sleep(1000);
                            continue;
                        }

                        // The first counter value becomes the baseline and any change restarts the
                        // timer; no change for longer than the timeout reports loss of gauge comms
                        // and skips storing.
                        if (lastPkCount == -1)
                        {
                            lastPkCount = (tool as SPSGauge).packetCount;
                            lastPkCountDT = DateTime.Now;
                        }
                        else if ((tool as SPSGauge).packetCount != lastPkCount)
                        {
                            lastPkCount = (tool as SPSGauge).packetCount;
                            lastPkCountDT = DateTime.Now;
                        }
                        else
                        {
                            TimeSpan ts = DateTime.Now.Subtract(lastPkCountDT);
                            int timeOut = 60000;
                            // The timeout is 60000, or twice pollingRate when pollingRate is
                            // larger: pollingRate 90000 gives 180000, pollingRate 40000 keeps
                            // 60000.
                            if (timeOut < pollingRate)
                                timeOut = pollingRate * 2;

                            if (ts.TotalMilliseconds > timeOut)
                            {
                                // The register packs a status index in the high byte and an error
                                // index in the low byte: 0x0203 shows StatusCodes[2] and
                                // ErrorCodes[3]. A failed read returns 0 and shows entry 0 of
                                // each.
                                int errReg = readStatusErrorRegister();
                                int idxStat = errReg >> 8;
                                int idxErr = errReg & 255;

                                portUpdate(15, "Loss of Gauge Comm. No Change in Packet count:" +
                                    SpsUnits.StatusCodes[idxStat] + ":" + SpsUnits.ErrorCodes[idxErr]);
                                Thread.Sleep(1000);
                                continue;
                            }
                        }

                        // The board's newest point becomes current; it is added to the run only
                        // when autoInsertPoints is set, but is always sent through portUpdate code
                        // 0.
                        lastCombinedPoint = board.lastCombinedPoint;

                        dtUpdatedData = lastCombinedPoint.dt;
                        tool.setSavingData(savingToDB);
                        if (autoInsertPoints)
                        {
                            tool.addPoint(lastCombinedPoint);
                        }

                        // The line carries the point's time, the serial and the temperature and
                        // pressure frequencies to four decimals.
                        string str = string.Format("{0}, {1}, {2:F4}, {3:F4}\n", lastCombinedPoint.dt.ToString("MM/dd/yyyy HH:mm:ss"), tool.serialNumber, lastCombinedPoint.tempFreq, lastCombinedPoint.pressFreq);
                        portUpdate(0, str);
                        do
                        {
                            // Waits one poll interval, and keeps waiting while the mode is Paused
                            // or Pausing, unless a shutdown or reset arrives.
                            waitToPoll(readingMode);
                            if (readingMode != GaugeReadingMode.Paused)
                            {
                                if (readingMode != GaugeReadingMode.Pausing)
                                    break;
                            }
                        }
                        while (!SerialCommPort.shutdown && !resetFlag);
                    }


                    // After the loop the reader flag is cleared and the run stopped; the mode ends
                    // as Done unless it is already Error or Done.
                    Logger.writeItem("SPSGaugeIO.setMode", string.Format("Stopping Gauge Runs id={0}", BaseGaugeIO.id));
                    inReader = false;
                    tool.stopRun();
                    clearErrors();
                    if (readingMode != GaugeReadingMode.Error && readingMode != GaugeReadingMode.Done)
                        readingMode = GaugeReadingMode.Done;
                }
            }
        }


        /// <summary>
        /// Runs Program on its own named thread, kept in threadProgram.
        /// </summary>
        public void startProgram()
        {
            threadProgram = new Thread(new ThreadStart(Program));
            threadProgram.Name = "Programming Stream";
            threadProgram.Start();
        }

        /// <summary>
        /// Writes the edited board settings: amp and baud limits are checked, then coils
        /// (optional), control registers and, for two-way gauges, the stream configuration. Once
        /// control registers are accepted the board and tool are replaced and the configuration
        /// read back. readingMode is StartUpload during the work and Done at the end in every case.
        /// </summary>
        public void Program()
        {
            Logger.writeItem("SPSGaugeIO.Program", string.Format("Start programming SPS {0}", BaseGaugeIO.id));
            readingMode = GaugeReadingMode.StartUpload;
            // A non-empty message from the limit check stops all writes.
            string checkHighLow = CheckHighLow();
            if (!string.IsNullOrEmpty(checkHighLow))
            {
                setError(checkHighLow);
            }
            else
            {
                // The address and baud are taken before any write, because after the coil write
                // the transport is rebuilt with them.
                int modbusAddress = board.modbusAddress;
                string str;
                // modbusBaud is a 1-based index into SpsUnits.modbusBaud, whose entry minus "
                // Baud" gives the speed text; value 3 uses entry 2. Out-of-range values are set to
                // 4 with speed 9600.
                if (board.modbusBaud >= 1 && board.modbusBaud <= SpsUnits.modbusBaud.Count())
                {
                    str = SpsUnits.modbusBaud[board.modbusBaud - 1].Replace(" Baud", string.Empty).Trim();
                }
                else
                {
                    board.modbusBaud = 4;
                    str = "9600";
                }
                if (sendCoilConfig)
                {
                    portUpdate(1, "Sending Coil Configuration To SPS");
                    // Port settings change only after the coil write succeeds; a failed coil write
                    // still goes on to the control registers.
                    if (ProgramConfigCoils())
                    {
                        portUpdate(1, "Coil Configuration Sucessfully Sent To SPS");
                        portUpdate(1, "Updating Com Port Setting.");
                        // The transport is closed and checked every 100 ms until it reports closed
                        // before its settings change.
                        modBus.close();
                        while (modBus.isOpen())
                            System.Threading.Thread.Sleep(100);
                        // Without a serial port only the Modbus address changes; with one, the old
                        // speed digits in comString are replaced by the new speed, address and
                        // speed set, and a new ModBus built on the port.
                        if (!(port is object))
                        {
                            modBus.address = modbusAddress;
                        }
                        else
                        {
                            port.comString = port.comString.Replace(port.speed.ToString(), str);
                            port.address = modbusAddress.ToString();
                            port.speed = Convert.ToInt32(str);
                            modBus = new ModBus(port);
                        }
                        portUpdate(1, "Com Port Setting Updated Sucessfully");
                    }
                    else
                        portUpdate(2, "Error sending coil configuration to SPS");
                }
                portUpdate(1, "Sending Control Registers To SPS");
                // Only accepted control registers lead to the stream write and the read-back.
                if (ProgramControlRegisters())
                {
                    portUpdate(1, "Control Registers Sucessfully Sent To SPS");
                    // The stream configuration goes out only when enabled and isTwoWay passes its
                    // firmware and tool checks.
                    if (sendGaugeConfig && isTwoWay())
                    {
                        portUpdate(1, "Sending Sensor Configuration To SPS");
                        if (ProgramStream())
                            portUpdate(1, "Sensor Configuration Sucessfully Sent To SPS");
                        else
                            portUpdate(2, "Error sending sensor configration to SPS");
                    }
                    // A fresh board and tool with hasGaugeInfo cleared make readConfiguration ask
                    // the board rather than keep old state.
                    board = new SPSSurface();
                    tool = new SPSGauge();
                    tool.toolIO = this;
                    hasGaugeInfo = false;
                    readConfiguration();
                }
                else
                    portUpdate(2, "Error sending control register to SPS");
            }
            Logger.writeItem("SPSGaugeIO.Program", string.Format("Done programming SPS {0}", BaseGaugeIO.id));
            readingMode = GaugeReadingMode.Done;
        }

        /// <summary>
        /// Up to 5 attempts to write the composed control registers with function 16 at the holding
        /// base: 15 registers, or 13 on an SPS3000, 500 ms apart after a refused write. A failed
        /// WaitToCommunicate returns false at once; an exception returns the last result.
        /// </summary>
        private bool ProgramControlRegisters()
        {
            bool flag = false;
            try
            {
                for (int index = 5; index > 0; --index)
                {
                    if (WaitToCommunicate())
                    {
                        int registerCount = 15;
                        if (board.isSPS3000)
                            registerCount = 13;
                        byte[] registers = board.composeControlRegisters();
                        // A cleared run flag in the board's control settings is logged as putting
                        // the SPS in idle mode.
                        if (!board.ctrlRegRun)
                            Logger.writeItem("SPSGaugeIO.programControlRegister", "Putting SPS In Idle Mode");
                        flag = modBus.sendCommandBytes(16, (short)board.holdingRegisterBase, registerCount, registers);
                        if (!flag)
                            Thread.Sleep(500);
                        if (flag)
                            break;
                    }
                    else
                        return false;
                }
            }
            catch
            {
                return flag;
            }
            return flag;
        }

        /// <summary>
        /// Writes the board's composed coil bytes as 19 coils from address 0 with function 15, the
        /// layout readConfiguration reads; any failure or exception gives false.
        /// </summary>
        private bool ProgramConfigCoils()
        {
            try
            {
                if (!WaitToCommunicate())
                    return false;
                byte[] coilBytes = board.composeConfigCoils();
                // The coil bytes are dumped to the default log before sending.
                Logger.defaultLog.dump_item("ConfigCoils", coilBytes, coilBytes.Length);
                if (!modBus.sendCommandBytes((byte)15, 0, 19, coilBytes))
                    return false;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Up to 3 attempts to write only the SaveConfig bit into the tool control register at
        /// holding base + 39, each accepted write followed by a restart. A refused write tries
        /// again; an accepted write or an exception ends the loop.
        /// </summary>
        private void ClearSPSConfiguration()
        {
            if (!WaitToCommunicate())
                return;
            for (int index = 3; index > 0; --index)
            {
                try
                {
                    if (modBus.sendCommandBytes((byte)6, (int)(short)(board.holdingRegisterBase + 39), 1, UpdateToolControl(true, false, 0)))
                    {
                        // Clearing hasGaugeInfo makes the next WaitToCommunicate query the board
                        // instead of trusting the erased state.
                        hasGaugeInfo = false;
                        if (RestartSPS())
                        {
                            portUpdate(1, "Erasing Complete");
                            break;
                        }
                        else
                        {
                            portUpdate(2, "Error erasing and restarting SPS");
                            readingMode = GaugeReadingMode.Done;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception records an error and sets the mode to Done, which also ends
                    // other loops watching readingMode.
                    setError(string.Format("Error erasing SPS on Port {0} Address {1}", ex.Message, modBus.address));
                    readingMode = GaugeReadingMode.Done;
                    break;
                }
            }
        }

        /// <summary>
        /// Builds the 16-bit tool control value: bit 7 SaveConfig, bit 6 parity, bits 4..0 write
        /// size (masked to 0..31), high byte the header's tool model. Example: save true, parity
        /// false, size 4, model 0x25 gives 0x2584. Needs board.espHeader to be set.
        /// </summary>
        private byte[] UpdateToolControl(bool SaveSPSConfig, bool Parity, int WriteSize)
        {
            MemoryStream output = new MemoryStream(1000);
            BinaryWriter binaryWriter = new BinaryWriter((Stream)output);

            /* Write Calibrator.SaveConfig bit to 1 when Erasing configuration to restart SPS to Idle Mode
             * bit 7 SaveConfig
             * bit 6 Address/Parity Byte
             * bit 4-0 Write Size
             * high byte Tool Model
             */
            ushort toolControl = 0;
            toolControl |= (ushort)((SaveSPSConfig ? 1 : 0) << 7);
            toolControl |= (ushort)((Parity ? 1 : 0) << 6);
            toolControl |= (ushort)(WriteSize & 31);
            toolControl |= (ushort)(board.espHeader.configToolModel << 8);

            // The value is written through writeHigh16, the counterpart of the readHighInt16 used
            // when reading it back.
            Writers.writeHigh16(binaryWriter, toolControl);
            byte[] array = output.ToArray();
            binaryWriter.Close();
            return array;
        }

        /// <summary>
        /// Sets firmwareBoot and writes the composed flags to the register at holding base + 16
        /// with function 6, up to 3 times with no delay; true on the first accepted write.
        /// </summary>
        public bool RestartSPS()
        {
            board.firmwareBoot = true;
            byte[] buffer = new byte[2];
            board.composeFlags(buffer);
            for (int index = 3; index > 0; --index)
            {
                if (modBus.sendCommandBytes((byte)6, (int)(short)(board.holdingRegisterBase + 16), 1, buffer))
                {
                    portUpdate(1, "Restart sent to SPS");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the tool control value (SaveConfig, write size 4) and the 4 stream bytes as 3
        /// registers at holding base + 39, up to 3 tries. After an accepted write it polls that
        /// register every 5 s, up to 12 times, then the flag register. flag stays true while no
        /// write was accepted, which returns false; reading becoming Done or an exception also
        /// returns false, otherwise true.
        /// </summary>
        private bool ProgramStream()
        {
            bool flag = true;
            try
            {
                if (!WaitToCommunicate())
                    return false;

                for (int index = 3; index > 0; --index)
                {
                    if (readingMode == GaugeReadingMode.Done)
                        return false;
                    byte[] toolControlRegister = UpdateToolControl(true, false, 4);
                    byte[] streamConfigBytes = SetStreamConfig();
                    // Tool control bytes come first, then the stream bytes: 2 + 4 = 6 bytes, sent
                    // as 3 registers.
                    byte[] dest = new byte[toolControlRegister.Length + streamConfigBytes.Length];
                    Buffer.BlockCopy((Array)toolControlRegister, 0, (Array)dest, 0, toolControlRegister.Length);
                    Buffer.BlockCopy((Array)streamConfigBytes, 0, (Array)dest, toolControlRegister.Length, streamConfigBytes.Length);

                    Logger.defaultLog.dump_item("StreamConfig", dest, dest.Length);

                    // Starting count shown before the first poll, the same as the write size put
                    // into the tool control value.
                    int packetCount2 = 4;

                    // Logs the four stream configuration bytes in hex.
                    Logger.writeItem("SPSGaugeIO.programStream", string.Format("Programming Tool [ {0:x2} {1:x2} {2:x2} {3:x2}]", streamConfigBytes[0], streamConfigBytes[1], streamConfigBytes[2], streamConfigBytes[3]));

                    if (modBus.sendCommandBytes((byte)16, (int)(short)(board.holdingRegisterBase + 39), dest.Length / 2, dest))
                    {
                        for (int index2 = 0; index2 < 12; ++index2)
                        {
                            portUpdate(1, string.Format("Waiting for SPS to program down hole tool bytes to send {0}", packetCount2));
                            Thread.Sleep(5000);
                            modBus.sendCommand((byte)3, (short)(board.holdingRegisterBase + 39), 1);
                            // The low 4 bits of the tool control register are read back as the
                            // count still to send; zero ends the wait.
                            packetCount2 = (Parser.readHighInt16(new BinaryReader((Stream)new MemoryStream(modBus.record.data, false))) & 0xF);
                            if (packetCount2 <= 0)
                                break;
                        }
                        // An accepted write clears flag, which ends the retries and starts the
                        // second wait.
                        flag = false;
                    }
                    Thread.Sleep(10);
                    if (!flag)
                        break;
                }
                if (!flag)
                {
                    flag = true;
                    for (int index = 0; index < 12; ++index)
                    {
                        portUpdate(1, string.Format("Waiting for SPS to get data packets", new object[0]));
                        Thread.Sleep(5000);
                        // Bit 4 of the first reply byte of the flag register set ends the wait.
                        modBus.sendCommand((byte)3, (short)(board.holdingRegisterBase + 16), 1);
                        if (((int)modBus.record.data[0] & 16) != 0)
                            flag = false;
                        if (readingMode == GaugeReadingMode.Done)
                            return false;
                        if (!flag)
                            break;
                    }
                    // flag is cleared after the second wait whether or not bit 4 was seen, so the
                    // result is true.
                    flag = false;
                }
            }
            catch (Exception ex)
            {
                setError(string.Format("Error programming SPS on Port {0} Address {1}", ex.Message, modBus.address));
                modBus.close();
                return false;
            }
            if (flag)
                return false;
            return true;
        }

        /// <summary>
        /// Packs the header's enable and stream flags into 4 bytes whose bit positions depend on
        /// whether the header is PESP. Byte 0 holds enables, byte 1 more enables in its high nibble
        /// and stream flags of channels 2, 1, 3 and 5 in bits 3..0, byte 2 stream flags and the
        /// tool data type, byte 3 the modulation. Channel 4 has no bit.
        /// </summary>
        public byte[] SetStreamConfig()
        {
            MemoryStream output = new MemoryStream(1000);
            BinaryWriter binaryWriter = new BinaryWriter((Stream)output);

            byte enableBits = 0;
            // Channels 1, 2, 3, 5 and 6 take bits 7, 6, 5, 3 and 2 of byte 0; bit 4 stays clear.
            enableBits |= (byte)((board.espHeader.channels[1].enabled ? 1 : 0) << 7);
            enableBits |= (byte)((board.espHeader.channels[2].enabled ? 1 : 0) << 6);
            enableBits |= (byte)((board.espHeader.channels[3].enabled ? 1 : 0) << 5);
            enableBits |= (byte)((board.espHeader.channels[5].enabled ? 1 : 0) << 3);
            enableBits |= (byte)((board.espHeader.channels[6].enabled ? 1 : 0) << 2);
            // Bits 1 and 0 take channels 12 and 9 on a PESP, otherwise only bit 0 takes channel 8.
            if (board.espHeader.isPESP())
            {
                enableBits |= (byte)((board.espHeader.channels[12].enabled ? 1 : 0) << 1);
                enableBits |= (byte)(board.espHeader.channels[9].enabled ? 1 : 0);
            }
            else
            {
                enableBits |= (byte)(board.espHeader.channels[8].enabled ? 1 : 0);
            }
            binaryWriter.Write(enableBits);

            byte enableStreamBits = 0;
            // The high nibble carries enables of channels 10, 7, 11 and 8 on a PESP, or 9, 10 and
            // 11 otherwise.
            if (board.espHeader.isPESP())
            {
                enableStreamBits |= (byte)((board.espHeader.channels[10].enabled ? 1 : 0) << 7);
                enableStreamBits |= (byte)((board.espHeader.channels[7].enabled ? 1 : 0) << 6);
                enableStreamBits |= (byte)((board.espHeader.channels[11].enabled ? 1 : 0) << 5);
                enableStreamBits |= (byte)((board.espHeader.channels[8].enabled ? 1 : 0) << 4);
            }
            else
            {
                enableStreamBits |= (byte)((board.espHeader.channels[9].enabled ? 1 : 0) << 7);
                enableStreamBits |= (byte)((board.espHeader.channels[10].enabled ? 1 : 0) << 6);
                enableStreamBits |= (byte)((board.espHeader.channels[11].enabled ? 1 : 0) << 5);
            }
            enableStreamBits |= (byte)((board.espHeader.channels[2].streamEnabled ? 1 : 0) << 3);
            enableStreamBits |= (byte)((board.espHeader.channels[1].streamEnabled ? 1 : 0) << 2);
            enableStreamBits |= (byte)((board.espHeader.channels[3].streamEnabled ? 1 : 0) << 1);
            enableStreamBits |= (byte)(board.espHeader.channels[5].streamEnabled ? 1 : 0);
            binaryWriter.Write(enableStreamBits);

            byte streamBits = 0;
            // Bit 7 of byte 2 is channel 6's stream flag in both layouts.
            streamBits |= (byte)((board.espHeader.channels[6].streamEnabled ? 1 : 0) << 7);
            if (board.espHeader.isPESP())
            {
                streamBits |= (byte)((board.espHeader.channels[7].streamEnabled ? 1 : 0) << 6);
                streamBits |= (byte)((board.espHeader.channels[10].streamEnabled ? 1 : 0) << 5);
                streamBits |= (byte)((board.espHeader.channels[11].streamEnabled ? 1 : 0) << 4);
                streamBits |= (byte)((board.espHeader.channels[9].streamEnabled ? 1 : 0) << 3);
                // Stream bits for channels 8 and 12 are set only from firmware major 4, matching
                // the values readHeaderData reads for that firmware.
                if (Convert.ToInt32(board.firmwareMajor) >= 4)
                {
                    streamBits |= (byte)((board.espHeader.channels[8].streamEnabled ? 1 : 0) << 2);
                    streamBits |= (byte)((board.espHeader.channels[12].streamEnabled ? 1 : 0) << 1);
                }
            }
            else
            {
                streamBits |= (byte)((board.espHeader.channels[10].streamEnabled ? 1 : 0) << 6);
                streamBits |= (byte)((board.espHeader.channels[9].streamEnabled ? 1 : 0) << 5);
                streamBits |= (byte)((board.espHeader.channels[11].streamEnabled ? 1 : 0) << 4);
                streamBits |= (byte)((board.espHeader.channels[8].streamEnabled ? 1 : 0) << 3);
            }
            // Bit 0 is set when toolDataType converts to true, that is when it is non-zero.
            streamBits |= (byte)(Convert.ToBoolean(board.espHeader.toolDataType) ? 1 : 0);
            binaryWriter.Write(streamBits);

            // Scheme goes in bits 5..4 and rate in bits 3..0, higher bits masked off: scheme 2 and
            // rate 5 give 0x25.
            byte modulationBits = 0;
            modulationBits |= (byte)((int)board.espHeader.toolModulationScheme << 4 & 48);
            modulationBits |= (byte)((int)board.espHeader.toolModulationRate & 15);
            binaryWriter.Write(modulationBits);
            byte[] array = output.ToArray();
            binaryWriter.Close();
            return array;
        }

        /// <summary>
        /// Opens the transport if needed, reads the one tool control register at holding base + 39
        /// and parses the first reply byte, its high byte.
        /// </summary>
        public void readToolControl()
        {
            try
            {
                if (!modBus.isOpen())
                    modBus.open();
                modBus.sendCommand((byte)3, (short)(board.holdingRegisterBase + 39), 1);
                board.parseToolControl(modBus.record.data[0]);
            }
            catch (Exception ex)
            {
                // The error path also posts the same status as a finished download.
                setError(string.Format("Error reading port {0} Address {1}", ex.Message, modBus.address));
                portUpdate(1, "Download Config Complete");
            }
        }

        /// <summary>
        /// Reads the register at holding base + 17 and joins its two reply bytes, first byte high:
        /// 0x02 and 0x03 give 0x0203. Any failure gives 0.
        /// </summary>
        public int readStatusErrorRegister()
        {
            try
            {
                if (!modBus.sendCommand(3, (short)(board.holdingRegisterBase + 17), 1))
                    return 0;
                else
                    return ((int)modBus.record.data[1]) | ((int)modBus.record.data[0]) << 8;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Prepares the serial port, then decides whether the board holds gauge data. Returns true
        /// in every case except an exception, which gives false; the outcome is left in
        /// hasGaugeInfo and noGaugeMode.
        /// </summary>
        public bool WaitToCommunicate()
        {
            if (port is object)
            {
                // Serial only: buffers cleared, DTR raised and the port put in binary mode with
                // 17000.
                port.binaryClear();
                port.setDTR();
                port.setToBinary(17000);
            }
            try
            {
                if (board is object)
                {
                    // In Done or Info mode a known gauge needs no new query.
                    if (readingMode == GaugeReadingMode.Done || readingMode == GaugeReadingMode.Info)
                    {
                        if (hasGaugeInfo)
                            return true;
                    }
                    // Bit 4 and bits 7 and 5 of the first reply byte all clear means no gauge
                    // data; any of them set means gauge data.
                    modBus.sendCommand(3, (short)(board.holdingRegisterBase + 16), 1);
                    if (((int)modBus.record.data[0] & 16) == 0 && ((int)modBus.record.data[0] & 160) == 0)
                    {
                        hasGaugeInfo = false;
                        noGaugeMode = true;
                        return true;
                    }
                    else
                    {
                        hasGaugeInfo = true;
                        noGaugeMode = false;
                        return true;
                    }

                }
                else
                {
                    // With no board yet nothing is sent and the port counts as having no gauge.
                    hasGaugeInfo = false;
                    noGaugeMode = true;
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string when all limits pass, otherwise the first failed check's
        /// message. Each later check runs only while no message is set.
        /// </summary>
        public string CheckHighLow()
        {
            string str = string.Empty;
            if (board.lowAmp < 4.0 || board.lowAmp > 20.0)
            {
                // When low amp is outside 4..20 and hasToolInfo is false, both amp values are
                // reset to 4 and 23, which pass the later checks: lowAmp 2 becomes 4 and highAmp
                // 23.
                if (!hasToolInfo())
                {
                    board.lowAmp = 4.0;
                    board.highAmp = 23.0;
                }
                else
                    str = "Low Amp must be between 4mA and 20mA";
            }
            // High amp must lie in 22..50, low amp must be below high amp, and min baud below max
            // baud.
            if (string.IsNullOrEmpty(str) && (board.highAmp < 22.0 || board.highAmp > 50.0))
                str = "High Amp must be between 22mA and 50mA";
            if (string.IsNullOrEmpty(str) && board.lowAmp >= board.highAmp)
                str = "Low Amp must be lower than High Amp";
            if (string.IsNullOrEmpty(str) && board.minBaud >= board.maxBaud)
                str = "Min Baud must be lower than Max Buad";
            return str;
        }

        /// <summary>
        /// True only for slaveID 76 with firmware major 3 or more, or slaveID 83 with 5 or more,
        /// when a header exists, gauge data is known and flag is still set.
        /// </summary>
        public bool isTwoWay()
        {
            bool flag = true;
            if (board.espHeader == null || (board.slaveID == 76 && Convert.ToInt32(board.firmwareMajor) < 3 || (board.slaveID == 83 && Convert.ToInt32(board.firmwareMajor) < 5)))
                flag = false;
            else if (!board.espHeader.isTwoWay())
            {
                // When the header does not report two-way, the tool control register is read and a
                // tool module of 0 makes the result false.
                readToolControl();
                if (board.espHeader.toolModule == 0)
                    flag = false;
            }
            if ((board.slaveID == 76 && Convert.ToInt32(board.firmwareMajor) >= 3 || board.slaveID == 83 && Convert.ToInt32(board.firmwareMajor) >= 5) && (hasGaugeInfo && board.espHeader != null & flag))
                return true;
            return false;
        }

        /* Calculation of needed Baud Rate */
        public double CalculateStreamRate()
        {
            // Adds streamDiff + 6 bits for each enabled streaming channel 1 to 12 and counts
            // enabled channels that do not stream; the bits needed are divided by
            // board.baudSetting and rounded to one decimal.
            double baudRate = 0.0;
            double chanStreamLength = 0.0;
            double numChansNotStreaming = 0.0;
            for (int index = 1; index <= 12; ++index)
            {
                ESPChannel channel = board.espHeader.channels[index];
                if (channel.enabled)
                {
                    if (channel.streamEnabled)
                        chanStreamLength += (double)(channel.streamDiff + 6);
                    else
                        ++numChansNotStreaming;
                }
            }
            // Each 8-bit group costs 11 bits. With a non-streaming channel the length is cut to
            // whole groups plus one: 34 becomes 32, 1 + 4 = 5 groups, 55 bits.
            if (numChansNotStreaming != 0.0)
            {
                chanStreamLength -= chanStreamLength % 8.0;
                double idType = 1.0 + chanStreamLength / 8.0;
                double bitsNeeded = idType * 11.0;
                baudRate = Math.Round(bitsNeeded / (double)board.baudSetting, 1);
            }
            else
            {
                // With every enabled channel streaming the partial group counts as a fraction: 34
                // gives 4 groups plus 2/8, 11 × 4.25 = 46.75 bits.
                double idType = (chanStreamLength - chanStreamLength % 8.0) / 8.0;
                double remainder = chanStreamLength - idType * 8.0;
                double bitsNeeded = 11.0 * (idType + remainder / 8.0);
                baudRate = Math.Round(bitsNeeded / (double)board.baudSetting, 1);
            }
            return baudRate;
        }

        public double CalculateFillerRate()
        {
            // Returns how many stream-rate units the non-streaming data takes in the padding left
            // after the streaming bits, or 0 when every enabled channel streams.
            double fillerRate = 0.0;
            double streamLength = 0.0;
            double nonStreamLength = 0.0;
            double nonStreamCount = 0.0;
            // A defaults-only config of the same tool type gives fallback lengths, matched by
            // channel name, for enabled channels whose dataLen is 0.
            ESPConfig espConfig = new ESPConfig(new ESPGauge());
            espConfig.setDefaults(board.espHeader.toolType);
            for (int index = 1; index <= 12; ++index)
            {
                ESPChannel channel = board.espHeader.channels[index];
                if (channel.streamEnabled && channel.enabled)
                {
                    streamLength += (double)(channel.streamDiff + 6);
                    continue;
                }
                if (channel.enabled)
                {
                    ++nonStreamCount;
                    if (channel.dataLen == 0)
                    {
                        foreach (ESPChannel chan2 in espConfig.channels)
                        {
                            if (channel.name.Equals(chan2.name))
                                nonStreamLength += (double)chan2.dataLen;
                        }
                    }
                    else
                        nonStreamLength += (double)channel.dataLen;
                }
            }
            if (nonStreamCount != 0.0)
            {
                // streamLength becomes the bits up to the next multiple of 8, a full 8 when
                // already aligned: 34 gives 40 − 34 = 6, 32 gives 8.
                streamLength = (1.0 + (streamLength - streamLength % 8.0) / 8.0) * 8.0 - streamLength;
                // Non-stream bits are divided by that padding and rounded up to whole units: 18
                // over 6 gives 3, 20 over 6 gives 1 + 18 / 6 = 4.
                if (nonStreamLength % streamLength == 0.0)
                    nonStreamLength /= streamLength;
                else
                    nonStreamLength = 1.0 + (nonStreamLength - nonStreamLength % streamLength) / streamLength;
                // The unit count times CalculateStreamRate, rounded to one decimal, is the filler
                // rate.
                fillerRate = Math.Round(nonStreamLength * CalculateStreamRate(), 1);
            }
            else
                fillerRate = 0.0;
            return fillerRate;
        }
    }
}
