/*
 * Drives a serial-attached gauge through its text menu: it reaches a prompt, switches the gauge
 * into a reading mode, reads column headings, streams data lines into runs, parses the show-data
 * dump into the tool's variable table, and moves configuration and firmware over XMODEM. Most
 * operations follow one order: open the port, setToFastMode or Ctrl-X, waitForPrompt to recognise
 * an identifier string, then commandGauge with a menu command. The data field is shared by every
 * method and holds the latest reply. readingMode is polled by the long loops, so changing it from
 * another thread ends them. isPiezo switches the port to single-line handling and selects
 * alternate parsing paths. Long operations run on background threads started by setFequencyMode,
 * startGetConfig, startUploadConfig and setZeroMotorRTD.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MELDARA.Common;
using System.Collections.Generic;

namespace MELDARA.Gauge
{
    /// <summary>
    /// Class ESPGaugeIO is the specialized interface to talk to the ESP Gauges.
    /// </summary>
    public class ESPGaugeIO : BaseGaugeIO
    {
        //
        // private static data members
        //
        private const byte CtrlC    = (byte) 'C' - (byte) '@'; // 0x03
        /// <summary>
        /// Each control byte is the letter's ASCII code minus '@' (0x40), the usual Ctrl-key
        /// mapping: 'E' 0x45 gives 0x05, 'X' 0x58 gives 0x18, and '[' 0x5B gives 0x1B, the Escape
        /// byte.
        /// </summary>
        private const byte CtrlE    = (byte) 'E' - (byte) '@'; // 0x05
        private const byte CtrlN    = (byte) 'N' - (byte) '@'; // 0x0e
        private const byte CtrlU    = (byte) 'U' - (byte) '@'; // ^U
        private const byte CtrlX    = (byte) 'X' - (byte) '@'; // ^X
        private const byte CtrlEsc  = (byte) '[' - (byte) '@'; // 0x1b

        /// <summary>
        /// Single-character menu commands. setMode casts the mode digit to a byte and sends it
        /// after the prompt. startReadTool sends the show-data command as the strings "5C" or "5",
        /// and uploadFirmware sends 'U' after the firmware control byte.
        /// </summary>
        private const char ESPMeasureModeCmd    = '1'; 
        private const char ESPCalibrateModeCmd  = '2';
        private const char ESPAuditModeCmd      = '3';
        private const char ESPSendDataCmd       = '4';
        private const char ESPShowDataCmd       = '5';
        private const char ESPZeroMotorCmd      = '6';
        private const char ESPResetMotorCmd     = '7';
        private const char ESPContinueCmd       = 'C';
        private const char ESPUploadCmd         = 'U';
        /// <summary>
        /// Control-byte commands built from the constants above. Ctrl-X (ESPCancelCmd) is the byte
        /// sent before almost every prompt search, and canReopenPortOnCommand keys on the same
        /// value.
        /// </summary>
        private const byte ESPResetCmd          = CtrlC;
        private const byte ESPReceiveDataCmd    = CtrlE;
        private const byte ESPNewFirmwareCmd    = CtrlN;
        private const byte ESPUploadFirmwareCmd = CtrlU;
        private const byte ESPCancelCmd         = CtrlX;
        private const byte ESPEscapeCmd         = CtrlEsc;

        /// <summary>
        /// Reply keywords matched by substring. parseColumnHeadings skips lines holding the mode
        /// words. "FAST" is sent to leave slow output. "NOW" marks readiness for a config download,
        /// and "BEGIN" together with "TRANSFER" marks readiness for an upload.
        /// </summary>
        private const string ESPAuditStr        = "Audit";
        private const string ESPCalibrateStr    = "Calibrate";
        private const string ESPCompleteStr     = "COMPLETE";
        private const string ESPDateStr         = "Date";
        private const string ESPEnabledStr      = "Enabled";
        private const string ESPFirmwareStr     = "Firmware";
        private const string ESPMeasureStr      = "Measure";
        private const string ESPRevisionStr     = "Revision";
        private const string ESPFastStr         = "FAST";
        private const string ESPNowStr          = "NOW";
        private const string ESPOkayStr         = "OKAY";
        private const string ESPQuitStr         = "Quit";
        private const string ESPSlowStr         = "SLOW";
        private const string ESPTransferStr     = "TRANSFER";
        private const string ESPXModemReadStr   = "X-Modem read";
        private const string ESPXModemWriteStr  = "X-Modem write";

        /// <summary>
        /// Identifier strings that may appear in a prompt reply. waitForPrompt and getMoreData scan
        /// ESP2000IDs in array order and stop at the first substring hit. A reply holding
        /// "CAP-MESPv" therefore matches CAP_MESPID first, so setPrompt receives "CAP-MESP".
        /// ESP1800ID and MULTIESPID are not in that array.
        /// </summary>
        private const string ESP1800ID      = "REDA-SURVEYOR";
        private const string ESP2000ID      = "ESP2000";
        private const string ESP2000ID2     = "E-Surv";
        public const string CAP_MESPID      = "CAP-MESP";
        public const string QTZ_MESPID      = "QTZ-MESP";
        public const string MULTIESPID      = "Multi-ESP";
        public const string CAP_MESPIDV     = "CAP-MESPv";
        public const string QTZ_MESPIDV     = "QTZ-MESPV";
        private const string ESP1500_VALUE  = "ValueESP1";
        public const string QTZ_STRMESP     = "QStrmESP1";
        public const string CAP_STRMESP     = "CStrmESP1";
        public const string PZO_PESPID      = "PZO-PESP";
        public const string PZO_PESPID2     = "P-ESP";

        public const string CAP_2WAY        = "C2WayESP0";
        public const string QTZ_2WAY        = "Q2WayESP0";
        public const string VAL_2WAY        = "ValueESP2";


        //
        // private data members
        //
        private string[] ESP2000IDs = { ESP2000ID, ESP2000ID2, CAP_MESPID, QTZ_MESPID, CAP_MESPIDV, 
            QTZ_MESPIDV, ESP1500_VALUE, QTZ_STRMESP, CAP_STRMESP, PZO_PESPID, PZO_PESPID2,
            CAP_2WAY, QTZ_2WAY, VAL_2WAY};
        //
        private string[] Modes = { ESPMeasureStr, ESPCalibrateStr, ESPAuditStr };
        // retries/waits data members
        public  int waitForFirstLineOfData = 5000; // blocked wait
        /// <summary>
        /// waitForDataEvent bounds each dataEvent wait in the setMode loop. waitForHeaders caps the
        /// total time spent reading headings or show data. waitXmodemRetry is a count, not a time:
        /// with 3, the do/while(--retry &gt;= 0) loops make up to four attempts. waitBeginTransfer
        /// is the pause before re-reading for BEGIN TRANSFER. waitWriteTimeout temporarily replaces
        /// the port write timeout during uploadConfig.
        /// </summary>
        public  int waitForDataEvent = 2000;    // blocked wait
        public  int waitForHeaders = 10000;     // non-blocked wait
        public  int waitXmodemRetry = 3;        // non-blocked wait
        public  int waitBeginTransfer = 500;    // non-blocked wait
        public  int waitWriteTimeout = 1000;    // non-blocked wait
        // C# we have more control of what a wait means
        private int waitAfterPrompt = 800;      // batched duration

        /// <summary>
        /// Same object as tool, cast to ESPGauge. It is assigned in setTool, setMode,
        /// startReadTool, parseShowData and getTool, and it is null when tool is not an ESPGauge.
        /// </summary>
        public ESPGauge espGauge; // shortcut to the base class tool

        // Multi channel data
        public List<GaugePoint> goodZeroingPoints;

        /// <summary>
        /// Becomes true from the constructor flag, from a single-line port, or when a reply
        /// contains "P-ESP". No method in this class sets it back to false.
        /// </summary>
        public bool isPiezo;
  
        //
        //
        public ESPGaugeIO(GaugeStorageMode mode, SerialCommPort port, bool pzo=false)
            : base("ESP", mode, port )
        {
            // A piezo flag forces the port into single-line mode. Otherwise a port that is already
            // single-line is taken to mean a piezo gauge. Either way, single-line ports get a 1000
            // ms quiet wait after commands.
            this.isPiezo = pzo;
            if (isPiezo)
            {
                port.setSingleLine(true);
            }
            else if (port.isSingleLine)
            {
                isPiezo = true;
            }
            if( port.isSingleLine )
                waitForQuietAfterCommand = 1000;
        }


        //
        //
        public string getReadingHdr(int index)
        {
            // The header text depends on the current readingMode. Frequency, Info and the other
            // modes fall through to an empty string.
            if (readingMode == GaugeReadingMode.Calibrate)
            {
                return espGauge.getCalHdr(index);
            }
            else if (readingMode == GaugeReadingMode.Audit)
            {
                return espGauge.getAuditHdr(index);
            }
            return "";
        }

        //
        //
        public int getReadingHdrCount()
        {
            // Mirrors getReadingHdr: modes other than Calibrate and Audit report zero headers.
            if (readingMode == GaugeReadingMode.Calibrate)
            {
                return espGauge.getCalHdrCount();
            }
            else if (readingMode == GaugeReadingMode.Audit)
            {
                return espGauge.getAuditHdrCount();
            }
            return 0;
        }

        //
        //
        protected override bool canReopenPortOnCommand(byte command)
        {
            // The base class may reopen the port only for the Ctrl-X cancel byte. Every other
            // command uses the port as it is.
            return command == CtrlX;
        }

        
        // handler for gauges that pause until you press something
        private void checkForPause()
        {
            // there another one of these silly things
            if (data.Contains("<C>PauseOff"))
            {
                // ESPContinueCmd + "" turns the char into a one-character string for write. The
                // wait for input is expected to time out, and the lines that follow are appended
                // to data instead of replacing it. This runs only from getMoreData, and only after
                // full lines arrived.
                port.write(ESPContinueCmd + "");
                port.waitForInput(waitForInputAfterCommand); // will timeout
                port.waitForQuiet(waitForQuietAfterCommand);
                data += port.getAllLinesReceived();
            }
        }

        //
        //
        public void setToFastMode()
        {
            // Ctrl-X is sent first, and its raw reply decides the next step. A '>' in that reply
            // is taken as a prompt already in fast output, so FAST is sent only when no '>' came
            // back.
            commandGauge(ESPCancelCmd);
            data = port.getAllReceived();
            if (!data.Contains(">")) // already in fast mode
                commandGauge(ESPFastStr);
        }

        //NOTE: spy pro doesn't need this func but does no harm besides some speed
        public bool waitForSpyPro()
        {
            // Probes a single-line gauge by writing 'T' up to ten times and accumulating every
            // reply until "P-ESP" shows up. Each round waits 50 ms for input and, if data arrived,
            // 50 ms for quiet. On a hit it forces single-line mode, sets isPiezo, and sets the
            // model to "PESP" when none is known.
            bool retVal = false;

            if (!port.isOpen())
                port.open();

            //don't want to modify waitForQuiet or this one skips by quick response.
            int tries = 10;
            // data accumulates across all ten rounds, so an identifier split over two reads still
            // matches.
            data = "";
            do
            {
                port.write((byte)'T');
                port.waitForInput(50);
                if (port.hasNewData())
                {
                    port.waitForQuiet(50);
                }
                data = data + port.getAllReceived();
                // The 30 ms quiet wait before leaving lets the rest of the prompt drain from the
                // port.
                if (data.Contains(PZO_PESPID2))
                {
                    if( !isPiezo )
                        port.setSingleLine(true);
                    isPiezo = true;

                    if (tool != null && tool.model.Length == 0)
                        tool.model = "PESP";
                    retVal = true;

                    port.waitForQuiet(30);
                    break;
                }
                tries--;
            } while (tries > 0 && retVal == false );

            return retVal;
        }



        //
        //
        public bool waitForPrompt(byte command)
        {
            //as of now the only place using retries
            int retries = this.waitForPromptRetries;

            // Each pass reopens the port if needed and resends the command. The loop always runs
            // at least once, even when waitForPromptRetries is zero or less, and it stops early
            // when SerialCommPort.shutdown is set.
            do
            {
                if (!port.isOpen())
                    port.open();

                commandGauge(command);

                // A reply of three characters or fewer is treated as incomplete, so pending bytes
                // are appended. For piezo gauges, up to ten more 100 ms quiet waits are made until
                // "P-ESP" arrives.
                if (data.Length <= 3)
                {
                    data = data + port.getAllReceived();
                    for (int i = 0; !data.Contains(PZO_PESPID2) && isPiezo && (i < 10); i++)
                    {
                        port.waitForQuiet(100);
                        data = data + port.getAllReceived();
                    }
                    // A piezo gauge that is still almost silent after a '$' command is sent FAST,
                    // and its answer is appended to data.
                    if (data.Length < 3 && isPiezo && command == (byte)'$')
                    {
                        commandGauge(ESPFastStr);
                        data = data + port.getAllReceived();
                    }
                }

                if (data.Length > 0)
                {
                    // The first identifier found, in array order, becomes the gauge prompt that
                    // parseShowData later looks for. A "P-ESP" reply also switches the port and
                    // tool to piezo handling before success is returned.
                    for (int i = 0; i < this.ESP2000IDs.Length; i++)
                    {
                        if (data.Contains(this.ESP2000IDs[i]))
                        {
                            espGauge.setPrompt(ESP2000IDs[i]);
                            if (data.Contains(PZO_PESPID2))
                            {
                                if (!isPiezo)
                                    port.setSingleLine(true);
                                isPiezo = true;

                                if (tool != null)
                                    tool.model = "PESP";
                            }
                            port.clearError();
                            return true;
                        }
                    }
                    // With no identifier found, the port buffer is cleared so the next pass starts
                    // from a fresh reply.
                    port.clearBuffer();

                    // At a boot loader prompt, piezo gauges are sent 'U', while other gauges only
                    // report the prompt through portUpdate code 1. Any other non-empty reply is
                    // answered with FAST.
                    if (data.Contains("boot loader"))
                    {
                        // see if we need to call 'U' - ESPUploadCmd
                        if (isPiezo)
                        {
                            port.write((byte)ESPUploadCmd);
                        }
                        else
                        {
                            portUpdate(1, "Received Boot loader prompt" );
                        }
                    }
                    else
                    {
                        commandGauge(ESPFastStr);
                    }
                }
                else if( isPiezo )
                {
                    // An empty reply from a piezo gauge is also answered with FAST. Non-piezo
                    // gauges just retry.
                    commandGauge(ESPFastStr);
                    data = data + port.getAllReceived();
                }

                retries--;
            } while (retries > 0 && !SerialCommPort.shutdown);
            return false;
        }

        //
        //
        public bool waitForPromptSlowResponse( byte command, string prompt )
        {
            // The command is sent once, and the loop then only reads. There is no wait between
            // passes in this method, so the time covered depends on how long getAllReceived
            // blocks.
            int retries = waitForPromptRetries;

            commandGauge(command);

            do
            {
                // data is cleared at the start of each pass, so a pass matches the prompt only
                // within what that single read returns.
                data = "";
                if (data.Length < 3)
                {
                    data = data + port.getAllReceived();
                }
    
                if (data.Length > 0 && data.Contains(prompt) )
                {
                    port.clearError();
                    return true;
                }

                retries--;
            } while (retries > 0 && !SerialCommPort.shutdown );
            return false;
        }

        //
        //
        public override void setTool(BaseGauge tool)
        {
            // Links the tool and this IO object both ways and caches the ESPGauge cast, which is
            // null for other tool types.
            this.tool = tool;
            tool.ToolIO = this;
            espGauge = tool as ESPGauge;
        }

        //
        //
        public override void setFequencyMode()
        {
            // Re-entry is ignored while a frequency run is starting or active, which keeps a
            // second reader thread from starting.
            if (readingMode == GaugeReadingMode.Frequency || readingMode == GaugeReadingMode.StartFrequency )
            {
                return;
            }
            clearErrors();

            // StartFrequency must be set before the thread starts: setMode reads it to pick
            // runType "B", BurnIn points and the measure column mapping, then moves the mode to
            // Frequency.
            readingMode = GaugeReadingMode.StartFrequency;

            // make sure previouse transision thread has completed
            if (reader != null)
            checkTranistionThread();

            // start thread
            reader = new Thread(new ThreadStart(this.startFrequencyMode));
            // Thread name example: model type "ESP" with comString "COM3" and port 3 gives
            // "ESP-FreqMode:COM3 3".
            reader.Name = String.Format("{0}-FreqMode:{1} {2}", modelType, port.comString, port.port);
            reader.Start();
        }

        //
        //
        public override void startAuditMode()
        {
            // Sends '3'. Since readingMode is not StartFrequency here, setMode chooses Audit with
            // runType "A".
            setMode(ESPAuditModeCmd);
        }

        //
        //
        public override void startCalibrationMode()
        {
            setMode(ESPCalibrateModeCmd);
        }

        //
        //
        public override void startFrequencyMode()
        {
            setMode(ESPMeasureModeCmd);
        }

        public void setMode(char mode)
        {
            // Defaults are used for Audit: Combined points and runType "A". The other branches
            // override both.
            GaugePointType gpType = GaugePointType.Combined;
            string runType = "A";  // default is dark red, changes per operator/firmware

            resetFlag = false;
            if (tool == null)
            {
                espGauge = new ESPGauge();
                tool = espGauge;
            }
            tool.toolIO = this;

            // The choice is made from readingMode first and only then from mode. So StartFrequency
            // always wins, and any mode other than '2' that arrives without it becomes Audit.
            if (readingMode == GaugeReadingMode.StartFrequency)
            {
                readingMode = GaugeReadingMode.Frequency;
                runType = "B";
                gpType = GaugePointType.BurnIn;
            }
            else if (mode == ESPCalibrateModeCmd)
            {
                readingMode = GaugeReadingMode.Calibrate;
                runType = "C";
            }
            else
            {
                readingMode = GaugeReadingMode.Audit;
            }

            // gaugeState is the mode this call serves. Every loop below runs only while
            // readingMode still equals it, so another thread can end streaming by changing
            // readingMode.
            GaugeReadingMode gaugeState = readingMode;

            // open up port on driver level, not quite into i/o mode
            //
            openPort();
            // On an open failure the method returns before any run starts, leaving readingMode at
            // the value set above.
            if (port.hasError())
            {
                setError(String.Format("Error opening port: {0} {1}\n", port.port, port.getError()));
                return;
            }
            else
            {
                // SpyPro models and piezo gauges need single-line port handling before the prompt
                // exchange.
                if (GaugeTypes.isSpyPro(modelType) || isPiezo )
                    port.setSingleLine(true);
                string str;

                // get to the prompt
                //
                if (!waitForPrompt(ESPCancelCmd))
                {
                    // The message carries the port error text only when the port reports one.
                    str = String.Format("Error waiting for prompt: {0}\n", port.port);
                    if (port.hasError())
                        str = String.Format("Error Waiting For Prompt: {0} {1}\n", port.port, port.getError());

                    setError(str);
                    return;
                }

                // send the command to get into the mode
                //
                commandGauge((byte)mode);
                // Parses the mode command's reply still held in data, then reads more lines until
                // two header lines are seen or the wait runs out.
                parseColumnHeadings(mode);   // fill up models column headings
                port.clearBuffer();   // cleanup the memory used at this level

                // map to our known fields
                //
                if (runType == "B")
                    espGauge.mapMeasureDataColumns();
                else
                    espGauge.mapDataColumns(runType);

                // Without a column map no line can be parsed. resetFlag is set to request a reset,
                // and the method returns without starting a run.
                if (!espGauge.hasDataMap())
                {
                    resetFlag = true;
                    setError("Invalid Column Headings Returned");
                    return;
                }

                // error condition unknown column headdings
                if (espGauge.expectedCols - 2 != espGauge.expectedColsMapped)
                {
                    // expectedCols minus two should equal the mapped count. A mismatch is only
                    // logged, and streaming continues with the columns that did map.
                    Logger.writeItem("ESPGaugeIO", String.Format("Port {0}. Unrecognized Column Header Found", port.port));
                }

                // Hooks this object's event into the port so that WaitOne below wakes as lines
                // arrive.
                port.dataEvent = dataEvent;

                // send the headings as received by the gauge
                //
                if (runType.Equals("C")) 
                {
                    // "{0,21}" right-aligns the three spaces in a 21-character field, so each
                    // header line is preceded by 22 spaces in total. Calibrate shows the cal
                    // headers, and every other run shows the audit headers.
                    portUpdate(0, string.Format("{0,21} {1}\n", "   ", espGauge.calHdr1));
                    portUpdate(0, string.Format("{0,21} {1}\n", "   ", espGauge.calHdr2));
                }
                else
                {
                    portUpdate(0, string.Format("{0,21} {1}\n", "   ", espGauge.auditHdr1));
                    portUpdate(0, string.Format("{0,21} {1}\n", "   ", espGauge.auditHdr2));
                }

                // Waits up to waitForFirstLineOfData for the first signalled line. A timeout is
                // not an error here.
                dtUpdatedData = System.DateTime.Now;
                if (dataEvent.WaitOne(waitForFirstLineOfData, false) == true)
                {
                    data = port.getLine();  // this is raw data
                }

                try
                {
                    // A null serialNumber throws at this point. The catch below then records the
                    // error, and tool.stopRun still runs after it.
                    if (!tool.serialNumber.Equals(expectedSerialNumber))
                    {
                        Logger.writeItem("ESPGaugeIO.SetMode", "Tools serial number " + tool.serialNumber + " doesn't match expected serial number " + expectedSerialNumber);
                        // Only a SpyPro reporting 12345678 is handled: it takes the expected
                        // serial when one is set, and otherwise an error is raised.
                        if (GaugeTypes.isSpyPro(tool.Model) && tool.serialNumber.Equals("12345678"))
                        {
                            if (!String.IsNullOrEmpty(expectedSerialNumber))
                                tool.serialNumber = expectedSerialNumber;
                            else
                            {
                                Logger.writeItem("ESPGaugeIO.SetMode", "Gauge serial number 12345678 detected restarting gauge.");
                                setError("Gauge serial number 12345678 detected restarting gauge..");
                            }
                        }
                    }

                    // If another thread already changed readingMode, no run is started and the
                    // method goes straight to stopRun.
                    if (readingMode == gaugeState)
                    {
                        tool.startRun(storageMode, gpType, runType, savingToDB);
                        // Storage options are applied to the run manager that startRun just
                        // created, so this must follow startRun.
                        tool.CurrentRunMgr.setStorageOptions(storageRate, storageRetention, storageSelection);
                        do
                        {
                            // Each outer pass waits up to waitForDataEvent for a signal. Without
                            // one, data stays empty and the inner loop is skipped.
                            data = "";
                            if (dataEvent.WaitOne(waitForDataEvent, false))
                            {
                                data = port.getLine();
                            }
                        
                            // A port error is recorded each pass. When the port is fine, earlier
                            // errors are cleared, so an error lasts only until the next healthy
                            // pass.
                            if (port.hasError())
                            {
                                setError(port.getError());
                            }
                            else if (hasErrors())
                            {
                                clearErrors();

                            }
                            // Lines of two characters or fewer, including empty reads, end the
                            // inner loop. getLine at its end pulls the next queued line.
                            while (readingMode == gaugeState && (data.Length > 2 && !SerialCommPort.shutdown))
                            {
                                string cmd;
                                if (readingMode == gaugeState)
                                {
                                    dtUpdatedData = System.DateTime.Now;
                                    // Each line is prefixed with the local timestamp, giving
                                    // "<DateTime>, <raw line>", and that combined text is what
                                    // parseData and handleData receive.
                                    cmd = string.Format("{0}, {1}", dtUpdatedData, data);
                                    lastCombinedPoint = new GaugePoint();
                                    // A fresh point is parsed for each line. It is added to the
                                    // run only when autoInsertPoints is set, while handleData is
                                    // called for every successful parse.
                                    if (espGauge.parseData(lastCombinedPoint, dtUpdatedData, cmd, true))
                                    {
                                        tool.setSavingData(savingToDB);

                                        if (autoInsertPoints)
                                        {
                                            tool.addPoint(lastCombinedPoint);
                                        }
                                        handleData(cmd);
                                    }
                                    else
                                    {
                                        // error resulted
                                        Logger.writeItem("ESPGaugeIO", String.Format("Port {0}. Error Parsing Gauge Data. Receieved: '{1}'", port.port, data));
                                        // A line that fails to parse triggers a mode restart when
                                        // it contains SLOW, or when it is shaped like two hex
                                        // pairs with spaces and no commas, such as "3F 0A ...".
                                        bool resetMode = false;
                                        if (data.Contains(ESPSlowStr)) // sometime the comet goes into slow mode
                                        {
                                            resetMode = true;
                                        }
                                        if (     !data.Contains(",") 
                                            &&  data.Length > 5
                                            &&  "0123456789ABCDEF".Contains(data[0])
                                            &&  "0123456789ABCDEF".Contains(data[1])
                                            &&  data[2] == ' '
                                            &&  "0123456789ABCDEF".Contains(data[3])
                                            &&  "0123456789ABCDEF".Contains(data[4])
                                            &&  data[5] == ' ')
                                        {
                                            resetMode = true;
                                        }
                                        // The restart returns to fast output, regains the prompt,
                                        // resends the same mode command and reads fresh headings.
                                        // The existing run and gaugeState are kept.
                                        if(resetMode)
                                        {
                                            Logger.writeItem("ESPGaugeIO", String.Format("Port {0}. Resetting to FAST mode", port.port));
                                            clearErrors();
                                            setToFastMode();
                                            // get to the prompt
                                            //
                                            if (!waitForPrompt(ESPCancelCmd))
                                            {
                                                // A failed prompt only records the error. The mode
                                                // command and heading read below still run.
                                                string str2 = String.Format("Error waiting for prompt: {0}\n", port.port);
                                                if (port.hasError())
                                                    str2 = String.Format("Error Waiting For Prompt: {0} {1}\n", port.port, port.getError());
                                                setError(str2);
                                            }

                                            // send the command to get into the mode
                                            //
                                            commandGauge((byte)mode);
                                            parseColumnHeadings(mode);   // fill up models column headings
                                            port.clearBuffer();   // cleanup the memory used at this level
                                        }
                                    }
                                }
                                data = port.getLine();
                            }

                            // Drops any lines left queued once the inner loop ends on a short
                            // line.
                            port.clearReadLines();
                        }
                        while (readingMode == gaugeState && !SerialCommPort.shutdown);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends streaming for this mode. The error text names the mode
                    // that was running.
                    setError(String.Format("Error in I/O Mode = {0}\n{1}\n", gaugeState, ex.Message));
                }

                // close the run
                //
                tool.stopRun();
            }
            // Runs on every path, including the error returns, so callers see no lingering error
            // after setMode returns.
            clearErrors(); // error to qpc
        }

        //
        //
        public void parseColumnHeadings(char type)
        {
            // The local tool hides the field and is the ESPGauge cast. It is null, and throws
            // below, when the tool is another type.
            ESPGauge tool = this.tool as ESPGauge;
            Parser parser = new Parser();
            bool moreData = true;
            DateTime t1 = DateTime.Now;

            // enabledStr is reset so that a heading block without an "Enabled" line leaves it
            // empty.
            tool.enabledStr = "";
            int nLines = 0;
            // Each pass reparses whatever is in data. The first pass uses the mode command's
            // reply, and later passes use one line read after waiting for quiet.
            do
            {
                parser.openString(data);
                while (!parser.eof())
                {
                    parser.readLine();
                    // Blank lines, mode banners and "Ctrl^X" lines are skipped, so they do not use
                    // up one of the two header slots.
                    if (parser.isBlankLine() == false &&
                        parser.contains(ESPMeasureStr) == false &&
                        parser.contains(ESPCalibrateStr) == false &&
                        parser.contains(ESPAuditStr) == false &&
                        parser.contains("Ctrl^X") == false)
                    {
                        // The "Enabled" line is stored whole and trimmed, and it does not count as
                        // a header line.
                        if (parser.contains(ESPEnabledStr))
                            tool.enabledStr = parser.getLine().Trim();
                        else if (nLines < 2)
                        {
                            nLines ++;
                            // Headings are comma-separated. squeezeSpaces returning zero words
                            // leaves that header slot unfilled.
                            parser.splitLine(",", true, false);
                            if (parser.squeezeSpaces() > 0)
                            {
                                string[] strings = parser.getWordArray();
                                string strLine = parser.getLine();
                                if (nLines == 1)
                                {
                                    if (type.Equals(ESPCalibrateModeCmd))
                                    {
                                        tool.calibrationHdrs = strings;
                                        tool.calHdr1 = strLine;
                                    }
                                    else
                                    {
                                        tool.auditHdrs = strings;
                                        tool.auditHdr1 = strLine;
                                    }
                                }
                                if (nLines == 2)
                                {
                                    if (type.Equals(ESPCalibrateModeCmd))
                                    {
                                        tool.calibrationHdrs2 = strings;
                                        tool.calHdr2 = strLine;
                                    }
                                    else
                                    {
                                        tool.auditHdrs2 = strings;
                                        tool.auditHdr2 = strLine;
                                    }
                                    moreData = false;
                                }


                            }
                        }
                    }
                }
                // The timeout is checked only when a read returns nothing. A gauge that keeps
                // sending lines without two headers keeps the loop going until shutdown or the
                // port closes.
                if (moreData)
                {
                    port.waitForInput(waitForInputAfterCommand);
                    port.waitForQuiet(waitForQuietAfterCommand);
                    data = port.readLine();
                    if (data.Length == 0)
                    {
                        TimeSpan timeSpan = System.DateTime.Now.Subtract(t1);
                        if (timeSpan.TotalMilliseconds > waitForHeaders)
                        {
                            setError("Can't read header data for cal or audit or measure mode\n");
                            moreData = false;
                        }
                    }
                }
            } while (moreData && !SerialCommPort.shutdown && port.isOpen());

            // Runs after every exit from the loop, including a timeout.
            tool.setDefaultModel();
        }


//---------------------------------------------------------------------


        //
        //
        public override void downloadMemory()
        {
            // Downloading memory is the same operation as reading the tool.
            readTool();
        }

        //
        //
        public override void startReadTool()
        {
            // Info mode is set before any port work. hasVariableListMethod is false throughout
            // this method.
            readingMode = GaugeReadingMode.Info;
            bool hasVariableListMethod = false;

            if (tool == null)
            {
                espGauge = new ESPGauge();
                tool = espGauge;
                if (isPiezo)
                {
                    tool.model = "PESP";
                }
            }
            tool.toolIO = this;
            clearErrors();

            /*
             * if we are in reset mode resetFlag is set and resetCount is also set
             * try to detect problems by using longer wait times and force comport
             * with FTDI to comPort mode.   This is used for bugger up gauges
             */
            if (resetCounter == 1)
            {
                // On the first reset attempt the character timings grow by half, truncated to int:
                // 100 becomes 150, and 101 becomes 151. The port is closed and a new COM port is
                // obtained when one is attached.
                waitReadChar = (int)((double)waitReadChar * 1.5);
                waitWriteChar = (int)((double)waitWriteChar * 1.5);
                this.port.close();
                if (port != null && port.hasComPort())
                {
                    port.getNewComPort();
                }
            }
            try
            {
                byte expectedInfo;

                openPort();
                if (port.hasError())
                {
                    string str = string.Format("Error Opening Gauge {0}.  {1}", port.port, port.getError());
                    setError(str);
                    return;
                }

                // Ctrl-X is the expected prompt trigger. Piezo gauges are probed with
                // waitForSpyPro instead.
                expectedInfo = ESPCancelCmd;

                if (isPiezo)
                {
                    if (!waitForSpyPro())
                    {
                        portUpdate(4, string.Format("ESP Gauge Not Found (no prompt) on {0}...\n", port.port));
                        doneReading();
                        close();
                        return;
                    }
                }
                else if (!waitForPrompt(expectedInfo))
                {
                    portUpdate(4, string.Format("ESP Gauge Not Found (no prompt) on {0}...\n", port.port));
                    doneReading();
                    close();
                    return;
                }
                
                // Non-piezo gauges get "5C". Piezo gauges get "5" and are then polled for their
                // prompt.
                if (!isPiezo)
                    commandGauge("5C");
                else
                {
                    commandGauge("5");
                    // just in case this is a slow sever and got some data, retry
                    int retries = 10;
                    // retries drops only on a 250 ms round that adds no bytes. A gauge that keeps
                    // sending therefore keeps the loop alive until "P-ESP>" appears.
                    while (!data.Contains("P-ESP>") && retries > 0)
                    {
                        Thread.Sleep(250);
                        Logger.writeItem("ESPGaugeIO.startReadTool", "Retry waiting for 'P-ESP' prompt");
                        int len = data.Length;
                        data = data + port.getAllLinesReceived();
                        if (data.Length == len)
                        {
                            retries--;
                        }
                    }
                    // Piezo output can contain NUL characters, and they are stripped before
                    // parsing.
                    data = data.Replace("\0", string.Empty);
                }


                // A non-empty reply is parsed right away. Otherwise the show-data request is
                // rebuilt from scratch.
                if (data.Length > 0)
                {
                    parseShowData();
                    if (hasVariableListMethod)
                        espGauge.setDefaultModel();
                }
                else
                {
                    // do/while(retries-- > 0) starting at 5 allows up to six attempts. Setting
                    // retries to 0 after a success ends the loop, because 0 > 0 is false.
                    int retries = 5;
                    do
                    {
                        // Each attempt sends FAST, then Ctrl-X to reach the prompt, then the '5'
                        // show-data command.
                        commandGauge(ESPFastStr);
                        commandGauge(ESPCancelCmd);
                        commandGauge((byte)ESPShowDataCmd);
                        if (data.Length > 0)
                        {
                            if (isPiezo)
                            {
                                // A piezo dump arrives in pieces, so getCommandResponse is
                                // repeated until it returns nothing, and every piece is joined.
                                StringBuilder sb = new StringBuilder();
                                sb.Append(data);
                                do
                                {
                                    getCommandResponse();
                                    sb.Append(data);
                                } while (data.Length > 0);
                                data = sb.ToString();
                                data = data.Replace("\0", string.Empty);
                            }
                            parseShowData();
                            if (hasVariableListMethod)
                                espGauge.setDefaultModel();
                            // no need to se soft reset since it worked, AKA there is nothing wrong with the comport
                            retries = 0;
                        }
                    } while (retries-- > 0 && !SerialCommPort.shutdown);
                }
                // Reached only when no exception was thrown, so a successful read clears the reset
                // state used above.
                resetFlag = false;
                resetCounter = 0;

                close();
                doneReading();
            }
            catch (Exception ex)
            {
                close();
                doneReading();
                setError(string.Format("Error reading port {0}", ex.Message));
            }
            // Runs after both the success path and the catch path. The early returns for a missing
            // prompt skip it.
            portUpdate(3, string.Format("Found {0} on {1}...\n", "ESP", port.port));
        }


        //
        private void parseShowData()
        {
            // A reply without "Firmware" is not a show-data dump. Nothing is parsed, and
            // hasShowData is left unchanged.
            if (data.IndexOf("Firmware") < 0)
                return;

            if (tool == null)
            {
                espGauge = new ESPGauge();
                tool = espGauge;
                tool.toolIO = this;
            }

            // The raw dump is kept in toolInfoText, and getMoreData appends each later batch.
            // variables is cleared so the parse rebuilds it from scratch.
            tool.toolInfoText = data;
            tool.variables.Clear();


            string varName = "";
            string fieldName = "";
            string fieldValue;
            bool moreData = true;
            DateTime startReadData = DateTime.Now;

            // The port data threshold is raised to 60 before reading the dump.
            port.setDataThreshHold(60);

            string chan = "";
            int arrayIndex = 0;
            // colCount is the width above which column 1 is joined with column 2 in channel rows.
            // It starts at 9, becomes 6 once ToolData.RTDSampCount exists, and becomes the heading
            // word count after a CHAN row.
            int colCount = 9;
            Parser parser = new Parser();
            do
            {
                parser.openString(data);
                while (!parser.eof())
                {
                    int i;

                    parser.readLine();
                    parser.trimLine();

                    if (isPiezo)
                    {
                        parser.removeBinaryZero();
                    }

                    if (parser.isBlankLine() == false &&
                        parser.contains("5 - Show Data") == false &&
                        parser.contains("5C - Show Data") == false &&
                        parser.contains("PauseOff") == false)
                    {
                        //data is now properly formatted, with multiple spaces removed
                        if (parser.contains("Enabled"))
                        {
                            moreData = false;
                        }

                        // Section lines contain "**", or "----" for piezo gauges. They set varName
                        // and reset the channel and CalTemp index for the lines that follow.
                        if (parser.contains("**") || (isPiezo && parser.contains("----")))
                        {
                            parser.splitLine("*", true, true); // squeeze spaces
                            chan = "";
                            arrayIndex = 0;
                            // A piezo section line with a single field carries its name on the
                            // next line, so one more line is read, refilling data from the port if
                            // the parser is at its end. The extra readLine afterwards skips one
                            // line past the name.
                            if (isPiezo && parser.dataCount() == 1)
                            {
                                if (parser.eof())
                                {
                                    moreData = getMoreData(startReadData);
                                    parser.openString(data);
                                }
                                parser.readLine();
                                parser.trimLine();
                                parser.splitLine("*", true, true); // squeeze spaces
                                // An "Intake" name has its first character replaced by "1", so the
                                // digit check below turns it into a channel section.
                                if (parser[0].Contains("Intake"))
                                    parser[0] = "1" + parser[0].Substring(1);

                                varName = parser[0];
                                if (parser.eof())
                                {
                                    moreData = getMoreData(startReadData);
                                    parser.openString(data);
                                }
                                parser.readLine();
                            }
                            else
                            {
                                varName = parser[1];
                            }
                            // One or two leading digits become a channel number: "12Pressure"
                            // gives "Chan12" and "3Temp" gives "Chan3". A third digit stays in the
                            // name and is ignored.
                            if (varName.Length > 0)
                            {
                                if ("1234567890".Contains(varName[0]))
                                {
                                    chan += varName.Substring(0, 1);
                                    varName = varName.Substring(1);
                                    if (varName.Length > 0 && "1234567890".Contains(varName[0]))
                                    {
                                        chan += varName.Substring(0, 1);
                                        varName = varName.Substring(1);
                                    }
                                }
                                if (chan.Length > 0)
                                {
                                    varName = string.Format("Chan{0}", chan);
                                }
                            }

                        }
                        else if (varName.Equals("HeaderData", StringComparison.InvariantCultureIgnoreCase) || varName.Equals("ESP-2000Header", StringComparison.InvariantCultureIgnoreCase) || varName.Equals("ESP-2000"))
                        {
                            // Inside the header sections, "=>" lines are stored as name/value
                            // pairs, and every other line is a table row.
                            parser.splitLine(" ", true, true);

                            if (parser.contains("=>"))
                            {
                                parser.splitLine("=>", true, true); // squeeze spaces
                                if (parser.dataCount() > 0)
                                {
                                    fieldName = parser[0];
                                    fieldValue = parser[1];
                                    string key = string.Format("{0}.{1}", varName, fieldName);
                                    if (!tool.variables.Contains(key))
                                    {
                                        tool.variables.Add(key, fieldValue);
                                    }
                                }
                            }
                            else
                            {
                                // The row is split on spaces. Piezo rows of three words or fewer,
                                // and the "Sensor SN" row, are skipped.
                                parser.splitLine(" ", true, true); // squeeze spaces
                                int cols = parser.dataCount();
                                if (cols <= 3 && isPiezo)
                                    continue;
                                if (isPiezo && parser[0] == "Sensor" && parser[1] == "SN")
                                {
                                    continue;
                                }
                                // The slot array is padded to at least 9 entries, or 10 for piezo
                                // gauges, so the fixed indexes below stay in range on short rows.
                                if (cols < 9)
                                    cols = 9;
                                if (isPiezo && cols < 10)
                                    cols = 10;
                                // check if this supports 6 RTDs
                                if (tool.variables.Contains("ToolData.RTDSampCount"))
                                    colCount = 6;

                                // Words are copied into slots. The first word decides whether the
                                // row is the CHAN heading row or a numbered channel row.
                                string[] strings = new string[cols];
                                int count = 0;
                                bool isHeaderRTD = false;
                                for (i = 0; i < parser.dataCount(); i++)
                                {
                                    if (parser[i].Equals("ON", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        try
                                        {
                                            Int32.Parse(parser[0]);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    strings[count] = parser[i];
                                    if (i == 0)
                                    {
                                        // A row starting with "CHAN" is the heading row. Its word
                                        // count becomes the new colCount for later rows.
                                        if (strings[0].Equals("CHAN") == false)
                                            chan = "Chan" + strings[0];
                                        else
                                        {
                                            chan = "Headings";
                                            isHeaderRTD = true;
                                            colCount = parser.dataCount();
                                        }
                                        fieldName = chan;
                                    }
                                    // SpyPro has Config names split into two columns
                                    if (!isHeaderRTD && i == 1 && parser.dataCount() > colCount)
                                    {
                                        // When a data row has more words than colCount, words 1
                                        // and 2 are joined without a space: "Motor" and "Temp"
                                        // become "MotorTemp" in strings[1].
                                        if (i + 1 < parser.dataCount())
                                            strings[count] += parser[++i];
                                    }
                                    count++;
                                }
                                // Unfilled slots are set to empty strings, so later reads never
                                // meet null.
                                for (; count < cols; count++)
                                {
                                    strings[count] = "";
                                }

                                // For a channel row, strings[0] is the channel number and
                                // strings[1] the channel name. The key "<name>.Chan" maps the name
                                // back to the number unless it is already present.
                                if (isHeaderRTD == false)
                                {
                                    fieldName = string.Format("Chan{0}", strings[0]);
                                    // make chan strings[0]
                                    string key = string.Format("{0}.Chan", strings[1]);
                                    // The first row for a name keeps its channel number, and a
                                    // later row with the same name does not overwrite it.
                                    if (!tool.variables.Contains(key))
                                    {
                                        tool.variables.Add(key, strings[0]);
                                    }

                                    tool.variables.Add(string.Format("{0}.Name", fieldName), strings[1]);
                                    // Piezo rows carry the configuration across two slots, so
                                    // every later field sits one slot further right than in the
                                    // non-piezo layout.
                                    if (isPiezo)
                                    {
                                        tool.variables.Add(string.Format("{0}.Config", fieldName), strings[2] + strings[3]);
                                        tool.variables.Add(string.Format("{0}.Enabled", fieldName), strings[4].ToUpper().Contains("ON"));
                                        tool.variables.Add(string.Format("{0}.DataLen", fieldName), strings[5]);
                                        tool.variables.Add(string.Format("{0}.Decimals", fieldName), strings[6]);
                                        tool.variables.Add(string.Format("{0}.StreamEnabled", fieldName), strings[7].ToUpper().Contains("ON"));
                                        tool.variables.Add(string.Format("{0}.StreamLen", fieldName), strings[8]);
                                        tool.variables.Add(string.Format("{0}.Warm", fieldName), strings[9]);
                                    }
                                    else
                                    {
                                        tool.variables.Add(string.Format("{0}.Config", fieldName), strings[2]);
                                        tool.variables.Add(string.Format("{0}.Enabled", fieldName), strings[3].ToUpper().Equals("ON"));
                                        tool.variables.Add(string.Format("{0}.DataLen", fieldName), strings[4]);
                                        tool.variables.Add(string.Format("{0}.Decimals", fieldName), strings[5]);
                                        tool.variables.Add(string.Format("{0}.acqType", fieldName), ESPChannel.getTypeFromText(strings[6]));
                                        tool.variables.Add(string.Format("{0}.AbortCount", fieldName), strings[7]);
                                        tool.variables.Add(string.Format("{0}.AcqVariable", fieldName), strings[8]);
                                    }
                                }
                                else
                                {
                                    // The heading row is stored whole as a string array under
                                    // "<varName>.Headings".
                                    string key = string.Format("{0}.{1}", varName, fieldName);
                                    if (!tool.variables.Contains(key))
                                    {
                                        tool.variables.Add(key, strings);
                                    }
                                }
                            }
                        }
                        else // all other info, expecting "=>" delim but some stuff has ':'
                        {
                            //ToolData.ConsoleName => ESP 1800
                            String delimStr = "=>";
                            // Lines are split on "=>". Piezo lines without it fall back to ':'.
                            if (!parser.contains(delimStr) && isPiezo)
                            {
                                delimStr = ":";
                            }
                            parser.splitLine(delimStr, true, true); // split on delim, squeeze spaces out

                            if (parser.dataCount() > 0)
                            {
                                try
                                {
                                    fieldName = parser[0];
                                    fieldValue = parser[1];
                                    if (isPiezo)
                                    {
                                        fieldValue = fieldValue.Replace('\0', ' ');
                                    }
                                    // For piezo gauges, SensorSN is always stored as "None", and
                                    // CrystalData fields lose their name, giving the key
                                    // "CrystalData.".
                                    if (isPiezo && fieldName.Equals("SensorSN"))
                                        fieldValue = "None";
                                    if (isPiezo && varName == "CrystalData")
                                    {
                                        fieldName = "";
                                    }
                                    // A CalTemp[...] name sets arrayIndex, taken after the comma
                                    // when there is one. "<varName>.CalTemps" keeps the largest
                                    // index seen, and a stored value that does not parse is left
                                    // unchanged.
                                    if( fieldName.StartsWith("CalTemp") && fieldName.Contains("[") )
                                    {
                                        if (fieldName.Contains(","))
                                        {
                                            int loc = fieldName.IndexOf(",");
                                            arrayIndex = Parser.splitVarIndex(fieldName.Substring(loc));
                                        }
                                        else
                                        {
                                            arrayIndex = Parser.splitVarIndex(fieldName);
                                        }
                                        // arrayIndex persists for the following coefficient lines
                                        // in the same section and is reset at the next section
                                        // line.
                                        string strval = arrayIndex.ToString();
                                        string key = string.Format("{0}.CalTemps", varName);
                                        if (tool.variables.ContainsKey(key))
                                        {
                                            int val = 0;
                                            if (Int32.TryParse((string)tool.variables[key], out val) && arrayIndex > val)
                                            {
                                                tool.variables[key] = strval;
                                            }
                                        }
                                        else
                                        {
                                            tool.variables.Add(key, strval);
                                        }                                            
                                    }
                                    // need to fix the format issue where names is [x,y] and Comet somehow thinks that is fw1.0 format
                                    // this was changed to look like this PrCoef[1][1]  so that we can parse falls to my advantage the
                                    // display is 1 less then the actual location
                                    if (fieldName.StartsWith("PrCoef") || fieldName.StartsWith("TcCoef"))
                                    {
                                        // Coefficient names are rewritten with the current CalTemp
                                        // index minus one. If arrayIndex is 3 and splitVarIndex
                                        // yields 2 for the name, "PrCoef[2]" becomes
                                        // "PrCoef[2,2]".
                                        int loc = fieldName.IndexOf("[");
                                        string tmpName = fieldName.Substring(0, loc);
                                        int index = Parser.splitVarIndex(fieldName);
                                        fieldName = string.Format("{0}[{1},{2}]", tmpName, arrayIndex -1, index);
                                    }

                                    // Every delimited field is stored as "<varName>.<fieldName>"
                                    // even when it also feeds a tool property below.
                                    string key1 = string.Format("{0}.{1}",varName, fieldName);
                                    tool.variables.Add(key1, fieldValue);
                                    // && binds tighter than ||: the test is (ESP and Firmware) or
                                    // ApplicationFirmware. A "Multi" section marks the gauge as
                                    // multi, and its Revision and Date become the tool's firmware
                                    // fields.
                                    if (varName.Contains("ESP") && varName.Contains("Firmware") || varName.Contains("ApplicationFirmware"))
                                    {
                                        if (varName.Contains("Multi"))
                                        {
                                            espGauge.isMulti = true;
                                        }
                                        if (fieldName.Equals("Revision"))
                                        {
                                            this.tool.firmwareRev = fieldValue.Trim();  // get rid of null
                                        }
                                        if (fieldName.Equals("Date"))
                                        {
                                            this.tool.firmwareDate = fieldValue;
                                        }
                                    }
                                    // get the date and serial number if exists
                                    if (varName.Contains("ToolData"))
                                    {

                                        // A new ToolNum or ToolSN that differs from the known
                                        // serial moves the old value into prevSerialNumber. An
                                        // empty or null serial is simply replaced.
                                        if (fieldName.Contains("ToolNum") || fieldName.Contains("ToolSN"))
                                        {
                                            if (tool.serialNumber != null && tool.serialNumber.Length > 0)
                                            {
                                                if (!tool.serialNumber.Equals(fieldValue))
                                                {
                                                    tool.prevSerialNumber = tool.serialNumber;
                                                    tool.serialNumber = fieldValue;
                                                }
                                            }
                                            else
                                            {
                                                tool.serialNumber = fieldValue;
                                            }
                                        }
                                        else if (fieldName.Equals("ToolDate"))
                                        {
                                            this.tool.toolDate = fieldValue;
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                // The dump ends when the parser's last line holds the prompt found earlier by
                // waitForPrompt. An "Enabled" line also ends it.
                if (parser.contains(this.espGauge.getPrompt()))
                    moreData = false;
                //if no data is found and end of file is found try to read more data
                if (moreData)
                {
                    moreData = this.getMoreData(startReadData);
                }
            } while (moreData && !SerialCommPort.shutdown && port.isOpen());

            // hasShowData is set whenever the loop ended by its own rule, including a getMoreData
            // timeout. It is not set when shutdown or a closed port ended the loop.
            if (!moreData)
                hasShowData = true;
        }


        /// <summary>
        /// This reads the next batch of lines. It returns false when a prompt id arrives on its
        /// own, or when the wait passes the limit. The elapsed time is compared in milliseconds
        /// against waitForHeaders.
        /// </summary>
        private bool getMoreData(DateTime start)
        {
            bool beGood = true;
            port.waitForInput(waitForInputAfterCommand);
            port.waitForQuiet(waitForQuietAfterCommand);
            // Complete lines are read first. Only when none are available is the raw buffer read,
            // which is where a bare prompt without a newline ends up.
            data = port.getAllLinesReceived();
            if (data.Length == 0)
            {
                data = port.getAllReceived();
                if (data.Length > 0)
                {
                    // A prompt id in an unterminated buffer means the gauge has finished the dump,
                    // so no timeout check is needed.
                    for (int i = 0; i < this.ESP2000IDs.Length; i++)
                    {
                        if (data.Contains(this.ESP2000IDs[i]))
                        {
                            beGood = false;
                            break;
                        }
                    }
                }
                if (beGood)
                {
                    TimeSpan timeSpan = DateTime.Now.Subtract(start);
                    if (timeSpan.TotalMilliseconds > waitForHeaders)
                    {
                        string err = string.Format("Can't read show data from comm {0} {1} {2}", port.comString, tool.model, tool.serialNumber);
                        beGood = false;
                        setError(err);
                    }
                }
            }
            else
            {
                // A batch of full lines may end at a pause marker, so checkForPause may send 'C'
                // and append the rest.
                checkForPause();
            }
            if (isPiezo)
            {
                data = data.Replace("\0", string.Empty);
            }
            // Every batch, even an empty one, is appended to the raw text kept on the tool.
            tool.toolInfoText = tool.toolInfoText + data;
            return beGood;
        }


        //
        //
        public bool allowAutoUpload()
        {
            ESPGauge espGauge = tool as ESPGauge;
            try
            {
                // Models containing "1500" and streaming gauges always qualify. Other gauges need
                // firmware 1.3 or later: 1.2 gives false and 1.3 gives true.
                if (espGauge.Model != null) {
                    if (espGauge.Model.Contains("1500"))
                        return true;
                }
                if (espGauge.isStreaming)
                {
                    return true;
                }
                // An exception, such as a null tool or a revision getFirmwareVal cannot read, is
                // logged and the method answers false.
                if (espGauge.getFirmwareVal() < 1.3) // old ESP only
                {
                    return false;
                }
                return true;
            }
            catch (Exception ) // ignore null pointer
            {
                Logger.writeItem("ESPGaugeIO.allowAutoUpload", "Uknown model or firmware");
            }
            return false;
        }


        /**
         * set grab config based on type of gauge
         */
        public bool getConfigSupported()
        {
            ESPGauge espGauge = tool as ESPGauge;
            // Model families, streaming, piezo and SpyPro gauges always support config reads. This
            // method has no catch, so a null tool or model throws to the caller.
            if (espGauge.Model.Contains("1500") ||
                espGauge.isStreaming ||
                espGauge.isPiezo || 
                GaugeTypes.isSpyPro( espGauge.model ) ||
                espGauge.Model.Contains("2500") )
            {
                return true;
            }
            // The firmware gate applies only when a revision is known: 2.1 gives false, 2.2 gives
            // true, and an empty revision gives true.
            if (espGauge.FirmwareRev.Length > 0)
            {
                if (espGauge.getFirmwareVal() < 2.2) // old ESP only
                {
                    return false;
                }
            }
            return true;
        }

        //
        //
        public override void startGetConfig()
        {
            // The mode is set before the thread starts, so pollers see StartDownload right away.
            readingMode = GaugeReadingMode.StartDownload;
            Thread temp = new Thread(this.beginGetConfig);
            temp.Name = "beginGetConfig";
            temp.Start();
        }

        //
        //
        public void beginGetConfig()
        {
            getConfig();
        }

        //
        //
        public bool getConfig()
        {
            // savedMode is restored at the end on every path, including exceptions.
            bool retVal = false;
            byte[] buffer = null;
            SerialCommPort.DataMode savedMode= port.currentDataMode;

            try
            {
                // A fresh config replaces any earlier one, so a failed read leaves default values
                // rather than stale ones.
                espGauge.config = new ESPConfig(espGauge);
                espGauge.toolType = espGauge.config.toolType;
                // Unsupported gauges return true with only the default config and no port traffic.
                if (getConfigSupported() == false)
                    return true;

                readingMode = GaugeReadingMode.StartDownload;
                openPort();

                // Up to three overall attempts are made, and each one needs the prompt first. The
                // inner loop's ++retryCount < 1 condition gives exactly one transfer try per
                // attempt.
                int overallRetryCount = 0; // sometime the Comet takes too long to respond on the serial port
                // The piezo transfer runs with single-line handling off, and it is turned back on
                // after the catch.
                if (isPiezo)
                    port.setSingleLine(false);
                do
                {
                    if (waitForPrompt(ESPCancelCmd))
                    {
                        data = "";

                        int retryCount = 0;
                        do
                        {
                            port.clearBuffer();
                            if (isPiezo)
                            {
                                // The piezo gauge is sent Ctrl-E with a 50 ms write delay, then
                                // polled ten times with 10 ms quiet waits for "NOW".
                                port.writeDelay = 50;
                                port.write(ESPReceiveDataCmd);

                                int tries = 10;
                                do
                                {
                                    port.waitForQuiet(10);
                                    data = data + port.getAllReceived();
                                    if (data.Contains(ESPNowStr))
                                    {
                                        break;
                                    }
                                    tries--;
                                } while (tries > 0);

                                if (data.Contains(ESPNowStr))
                                {
                                    if (!data.EndsWith(ESPNowStr))
                                    {
                                        retVal = false;
                                    }
                                    // A reply containing "TIME" skips the download and counts as a
                                    // failed attempt.
                                    if(!data.Contains("TIME"))
                                    {
                                        buffer = port.xmodemDownload(false);
                                        readingMode = GaugeReadingMode.Done;
                                        if (buffer != null)
                                        {
                                            retVal = true;
                                            StringBuilder sb = new StringBuilder();
                                            // A successful piezo download is written to the log as
                                            // a dump of the received bytes.
                                            Writers.writeDump(sb, buffer, buffer.Length);
                                            Logger.writeItem("ESPGauge.getConfig", sb.ToString());
                                        }
                                        else
                                        {
                                            retVal = false;
                                        }
                                    }
                                    else
                                    {
                                        retVal = false;
                                    }
                                }
                                else
                                {
                                    retVal = false;
                                }
                            }
                            else if (waitForPrompt(ESPReceiveDataCmd, ESPNowStr))
                            {
                                // Non-piezo gauges use the two-argument prompt wait for "NOW"
                                // after Ctrl-E, then the XMODEM download with the true flag.
                                buffer = port.xmodemDownload(true);
                                readingMode = GaugeReadingMode.Done;
                                if (buffer != null)
                                {
                                    retVal = true;
                                }
                            }
                            if (retVal)
                                break;
                        } while (++retryCount < 1); // xmodem fail retry
                    }
                    // The first successful transfer ends the attempts. Otherwise the next attempt
                    // starts with a new prompt search.
                    if (retVal)
                    {
                        break;
                    }
                } while (++overallRetryCount < 3); // ESTAB not found retry - need to find/add a better retry mechanism
                // The port returns to text mode whether the transfer worked or not.
                port.setToText();

                // Only a received buffer is parsed. Failure leaves readingMode at Error.
                if (!retVal)
                {
                    readingMode = GaugeReadingMode.Error;
                }
                else
                {
                    espGauge.config.parse(buffer);
                }

                // The tool serial comes from the config even after a failed transfer, so it then
                // takes the new config's default value.
                this.tool.serialNumber = espGauge.config.serial;
            }
            catch (Exception ex)
            {
                retVal = false;
                Logger.writeItem("ESPGaugeIO.getConfig", string.Format("Exception while trying to get configuration '{0}'  Port {1}", ex.Message, port.port));
                setError(string.Format("Error getting config on port {0}", port.port));
            }
            //return port back to original mode
            if (isPiezo)
                port.setSingleLine(true);

            // Restores the data mode saved on entry, after setToText and after any error.
            port.currentDataMode = savedMode;
            return retVal;
        }

        //
        //
        public override BaseGauge getTool(int idx)
        {
            // A single gauge is served, so any index above zero gets null.
            if (idx > 0)
                return null;
            // A missing tool or missing ESPGauge cast is replaced by a new ESPGauge. For piezo
            // gauges it gets the "PESP" model and piezo tool type.
            if (tool == null || espGauge == null)
            {
                espGauge = new ESPGauge();
                if( isPiezo )
                {
                    espGauge.isPiezo = true;
                    espGauge.model = "PESP";
                    espGauge.toolType = ESPConfig.gtPESP;
                }
                tool = espGauge;
            }
            return espGauge;
        }

        public override bool uploadFirmware( string filename )
        {
            // Piezo gauges use the base class upload path.
            if( isPiezo )
                return base.uploadFirmware( filename );
 
            bool retval = true;
            byte[] buffer;
            // read entire file into memoery
            FileInfo fi = new FileInfo(filename);
            // The whole file is read into memory. An empty file is reported through portUpdate
            // code 2 and ends the upload.
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            using (BinaryReader rdr = new BinaryReader(fs))
            {
                buffer = rdr.ReadBytes((int)fi.Length);

                if (buffer == null || buffer.Length == 0)  // should never happen
                {
                    portUpdate(2, "Can't read file");
                    return false;
                }
            }

            // Without a known gauge, startReadTool runs first to identify it, and any error from
            // that read aborts the upload.
            ESPGauge tool = this.tool as ESPGauge;
            if (tool == null)
            {
                startReadTool();
                if (hasErrors())
                    return false;
                tool = this.tool as ESPGauge;
            }

            // according to comet documentation - need to determine
            // COmetID.model and COmetID.FirmwareRev 
            byte cmd = ESPUploadFirmwareCmd; //' ^U'
            // A non-multi gauge of type 22 uses Ctrl-N instead of Ctrl-U to start the firmware
            // upload. A gauge not found has no config, and the prompt check below reports it.
            if( tool.config != null && !tool.config.isMulti() &&  GaugeTypes.getGaugeTypeInt(tool.model) == 22 )
            {
                cmd = ESPNewFirmwareCmd;
            }

            if (!port.isOpen())
                port.open();

            portUpdate(11, "Begin Upload");
            // With waitXmodemRetry at 3, the do/while(--retryCount >= 0) loop makes up to four
            // attempts, each starting again from fast output and the prompt.
            int retryCount = this.waitXmodemRetry; // for some reason we need to try to upload twice
            do
            {
                // A missing prompt aborts at once instead of using another attempt.
                setToFastMode();
                if (!waitForPrompt(ESPCancelCmd)) 
                {
                    portUpdate(2, "Can't get Prompt with Ctrl-X");
                    return false;
                }
                // The firmware control byte is sent first, then 'U'. If BEGIN TRANSFER is not in
                // the reply, one delayed extra read is made.
                commandGauge(cmd);
                commandGauge((byte)ESPUploadCmd);

                if( !data.Contains( "BEGIN TRANSFER") )
                {
                    Thread.Sleep(waitBeginTransfer);
                    getCommandResponse();
                }

                if (data.Contains("BEGIN TRANSFER")) break;

            } while (--retryCount >= 0 && !SerialCommPort.shutdown);

            if( data.Contains( "BEGIN TRANSFER") )
            {
                // Progress events are routed through serialPortUpdate during the binary transfer.
                // Removing a new delegate for the same method and target unhooks it, because
                // delegates compare by target and method.
                port.listener += new EventHandler(this.serialPortUpdate);
                port.currentDataMode = SerialCommPort.DataMode.Binary;
                try
                {
                    retval = port.xmodemUpload(buffer, 0, buffer.Length);
                    port.listener -= new EventHandler(this.serialPortUpdate);
                    portUpdate(12, "Upload Completee");
                }
                catch (Exception)
                {
                    retval = false;
                }
                // The port goes back to text mode after the transfer, whether it succeeded or
                // threw.
                port.currentDataMode = SerialCommPort.DataMode.Text;
            }
            else
            {
                portUpdate(12, "Upload failed. Gauge not responding.");
                retval = false;
            }

            return retval;
        }


        //
        //
        public override void startUploadConfig()
        {
            // The mode is set before the thread starts, so callers polling readingMode see
            // StartUpload at once.
            readingMode = GaugeReadingMode.StartUpload;
            Thread beginUpload = new Thread(this.beginUploadConfig);
            beginUpload.Start();
        }

        //
        //
        public void beginUploadConfig()
        {
            uploadConfig();
        }

        //
        //
        public bool uploadConfig()
        {
            ESPGauge espGauge = tool as ESPGauge;
            readingMode = GaugeReadingMode.StartUpload;
            bool retVal = true;
            // The write timeout is saved so it can be restored on every path that reaches the end
            // of the method.
            int savedTimeout = port.getWriteTimeout();
            try
            {
                //** save                
                //
                setToFastMode();

                // errorMsg is cleared after setToFastMode, so only errors from the upload itself
                // remain.
                errorMsg = "";

                // The upload uses waitWriteTimeout for writes until the saved value is restored.
                port.writeTimeout = waitWriteTimeout;
                readingMode = GaugeReadingMode.Upload;

                // A SpyPro config needs channel 5 to have a polyFit of zero or more. A negative
                // value aborts with an error before any transfer.
                if (GaugeTypes.isSpyPro(espGauge.model) &&
                    espGauge.config.channels[5].polyFit < 0)
                {
                    setError("Spy Pro Motor RTD Missing");
                    return false;
                }

                //obtain tool config
                byte[] buffer = espGauge.config.createConfig();

                // The config buffer is built before the prompt wait, so a prompt failure returns
                // without touching the buffer.
                if (!waitForPrompt( ESPCancelCmd))
                {
                    readingMode = GaugeReadingMode.Error;
                    setError("Failed waiting for prompt");
                    return false;
                }

                // Each attempt sends '4' and, when needed, re-reads after waitBeginTransfer. Both
                // "BEGIN" and "TRANSFER" must appear before the upload starts.
                int retry = waitXmodemRetry; // for some reason we need to try to upload twice
                do
                {
                    commandGauge((byte)ESPSendDataCmd);
                    // The two words are checked separately, so they may arrive on different lines.
                    if (!data.Contains("BEGIN") || !data.Contains(ESPTransferStr))
                    {
                        Thread.Sleep(waitBeginTransfer);
                        data = port.getAllLinesReceived();
                    }
                    if (data.Contains("BEGIN") && data.Contains(ESPTransferStr)) break;
                } while (--retry >= 0);
                if (data.Contains("BEGIN") && data.Contains(ESPTransferStr))
                {
                    // Non-piezo gauges reporting firmware "1.6" get an extra wait for input before
                    // the XMODEM upload.
                    if (espGauge.firmwareRev.Equals("1.6") && !espGauge.isPiezo)
                    {
                        port.waitForInput(this.waitBeginTransfer);
                    }
                    try
                    {
                        retVal = port.xmodemUpload(buffer, 0, buffer.Length);
                        if (!retVal)
                        {
                            setError("Error from xmodemUpload " + port.getError());
                            readingMode = GaugeReadingMode.Error;
                        }
                        else
                        {
                            readingMode = GaugeReadingMode.Done;
                        }
                    }
                    catch (Exception ex)
                    {
                        retVal = false;
                        setError("Exception in xmodemUpload " + ex.Message);
                        readingMode = GaugeReadingMode.Error;
                    }
                    port.currentDataMode = SerialCommPort.DataMode.Text;
                }
                else
                {
                    setError("Failed waiting for 'BEGIN TRANSFER'");
                    readingMode = GaugeReadingMode.Error;
                    retVal = false;
                }
            }
            catch (Exception ex)
            {
                Logger.writeItem("ESPGaugeIO.uploadConfig", string.Format("Error uploading config for gauge '{0}'.  {1}",espGauge.serialNumber, ex.Message));
                retVal = false;
            }
            // Runs after both the normal path and the catch path. The early returns inside the try
            // skip it.
            port.writeTimeout = savedTimeout;
            return retVal;
        }

        /// <summary>
        /// The zeroing sequence runs on the shared reader thread field, named after model, COM
        /// string and port.
        /// </summary>
        public void setZeroMotorRTD()
        {
            reader = new Thread(this.startZeroMotorRTD);
            reader.Name = String.Format("{0}-setZeroMotorRTD:{1} {2}", this.modelType, port.comString, port.port);
            reader.Start();
        }

        private void startZeroMotorRTD()
        {
            // Each run starts with an empty list, which testMotorTempLogic fills with clones of
            // accepted points.
            goodZeroingPoints = new List<GaugePoint>();
            bool passedTest = false;
            // Errors must be cleared first, because every later step checks errorFlag before
            // running.
            clearErrors();   // has to be cleared before it can add new errors
            readingMode = GaugeReadingMode.Measurment;

            portUpdate(9, string.Format("Start Zero Motor RTD on {0}...\n", port.port));
            try
            {
                // open up port on driver level, not quite into i/o mode
                openPort();
                if (port.hasError())
                {
                    string str = string.Format("Error Opening Gauge {0}.  {1} During Zero Motor RTD", port.port, port.getError());
                    setError(str);
                    return;
                }

                // Fast output, a pause of waitAfterPrompt and a prompt are needed before any mode
                // change. Without a prompt the sequence ends as not found.
                setToFastMode();
                Thread.Sleep(waitAfterPrompt);
                if (!waitForPrompt(ESPCancelCmd))
                {
                    portUpdate(2, string.Format("ESP Gauge Not Found (no prompt) on {0} during Zero Motor RTD...\n", port.port));
                    doneReading();
                    close();
                    return;
                }

                if (!errorFlag && !SerialCommPort.shutdown)
                {
                    // Warm-up check: in calibration mode, consecutive TempFrequency readings must
                    // differ by at most 1. The lower bound of -1 never rejects, because the
                    // difference is absolute.
                    portUpdate(1, string.Format("Compairing Intake RTD between sequential points\n"));
                    setToFastMode();
                    Thread.Sleep(waitAfterPrompt);
                    setCalibrationMode();
                    // Setting readingMode to Done after the test ends any loop that runs while
                    // readingMode keeps its mode, such as the streaming loop in setMode.
                    passedTest=testMotorTempLoop(-1, 1, true);
                    readingMode = GaugeReadingMode.Done;
                    Thread.Sleep(1000);

                    if (!passedTest)
                    {
                        doneReading();
                        close();
                        return;
                    }

                // When the run holds point data, streaming is stopped and audit mode is entered
                // briefly, then ended by setting Done.
                if ((tool != null) && (tool.gaugeRunMgr != null) && (tool.gaugeRunMgr.cdata != null) && (!SerialCommPort.shutdown))
                    {
                        stopStreamingData();
                        setToFastMode();
                        Thread.Sleep(waitAfterPrompt);
                        setAuditMode();
                        Thread.Sleep(1000);
                        readingMode = GaugeReadingMode.Done;
                        Thread.Sleep(1000);
                    }
                }

                // The motor reset and zero commands run only if no error has been recorded so far.
                if (!errorFlag && !SerialCommPort.shutdown)
                {
                    stopStreamingData();
                    setToFastMode();
                    Thread.Sleep(waitAfterPrompt);
                    resetAndZeroMotorTemperature();

                }

                // Calibration check: TempFrequency minus MotorRTDOhms must fall between -105 and
                // 50 for at least three points.
                if (!errorFlag && !SerialCommPort.shutdown)
                {
                    portUpdate(1, string.Format("Calibrate mode test please wait.\n"));
                    setToFastMode();
                    Thread.Sleep(waitAfterPrompt);
                    setCalibrationMode();
                    // The result is ANDed into passedTest, so any failed stage fails the whole
                    // sequence.
                    bool retVal = testMotorTempLoop(-105, 50);
                    passedTest &= retVal;
                    readingMode = GaugeReadingMode.Done;
                    Thread.Sleep(1000);
                }
                if (!errorFlag && !SerialCommPort.shutdown)
                {
                    stopStreamingData();
                }
                // The audit check runs only if every stage so far passed. Using & on two bools
                // gives the same result as &&.
                if (!errorFlag & passedTest && !SerialCommPort.shutdown)
                {
                    portUpdate(1, string.Format("Audit mode test please wait.\n"));
                    setToFastMode();
                    Thread.Sleep(waitAfterPrompt);
                    setAuditMode();
                    // Audit check window: the difference must lie between -0.5 and 0.5.
                    bool retVal = testMotorTempLoop(-.5, .5);
                    passedTest &= retVal;
                    readingMode = GaugeReadingMode.Done;
                    Thread.Sleep(1000);
                }
                if (!errorFlag && !SerialCommPort.shutdown)
                {
                    stopStreamingData();
                    if (passedTest)
                    {
                        portUpdate(1, string.Format("Zeroing Completed: Passed\n"));
                    }
                    else
                    {
                        portUpdate(1, string.Format("Zeroing Completed: Failed\n"));
                    }
                }
                // The mode is set to Done before the port closes, so pollers stop waiting.
                readingMode = GaugeReadingMode.Done;
                close();
                if (readingMode != GaugeReadingMode.Error)
                {
                    doneReading();
                }
            }
            catch (Exception ex)
            {
                close();
                doneReading();
                setError(string.Format("Error reading port {0}\n", ex.Message));

            }
            if (readingMode != GaugeReadingMode.Error)
            {
                portUpdate(10, string.Format("Done with Zero Motor RTD on {0}...\n", port.port));
            }
        }

        /// <summary>
        /// Returns the gauge to fast output and then tries for the prompt. Each waitForPrompt has
        /// its own internal retries.
        /// </summary>
        private void stopStreamingData()
        {
            setToFastMode();
            Thread.Sleep(waitAfterPrompt);
            // Up to six prompt calls are made with 500 ms gaps: the sixth failure raises
            // promptLoop to 6 and breaks. A failure here is not reported.
            int promptLoop = 0;
            while (!waitForPrompt(ESPCancelCmd))
            {
                Thread.Sleep(500);
                if (++promptLoop > 5)
                {
                    break;
                }
            }
 
        }

        /// <summary>
        /// Three stages run in order: Ctrl-X, the reset-motor command '7', then the zero-motor
        /// command '6'. Each stage gets up to six prompt calls 500 ms apart, with waitAfterPrompt
        /// between stages.
        /// </summary>
        private void resetAndZeroMotorTemperature()
        {
            portUpdate(1, string.Format("Zeroing gauge please wait.\n"));
            int promptLoop = 0;
            while (!waitForPrompt(ESPCancelCmd))
            {
                Thread.Sleep(500);
                if (++promptLoop > 5)
                {
                    break;
                }
            }
            Thread.Sleep(waitAfterPrompt);
            promptLoop = 0;
            // A stage that never sees a prompt id still moves on to the next one, and nothing here
            // reports it.
            while (!waitForPrompt((byte)ESPResetMotorCmd))  // can't get response - will never get right "OKAY"
            {
                Thread.Sleep(500);
                if (++promptLoop > 5)
                {
                    break;
                }
            }
            Thread.Sleep(waitAfterPrompt);
            promptLoop = 0;
            while (!waitForPrompt((byte)ESPZeroMotorCmd))    //can't get response - will never get right "successful" message
            {
                Thread.Sleep(500);
                if (++promptLoop > 5)
                {
                    break;
                }
            }

            portUpdate(1, string.Format("Zeroing complete\n"));
        }

        /// <summary>
        /// initial: waiting for the run to begin. readfirstpoint and readingstream: points are
        /// being evaluated. The test only checks whether the state is at least readfirstpoint.
        /// </summary>
        private enum dataStreamState
        {
            initial = 0,
            readfirstpoint,
            readingstream
        };

        /// <summary>
        /// Polls the current run once a second until testMotorTempLogic sets done, readingMode
        /// becomes Done or Error, or shutdown is set.
        /// </summary>
        private bool testMotorTempLoop(double minDiff, double maxDiff, bool performWarmUpTest = false)
        {
            dataStreamState zState;
            bool passedTest    = true;
            bool done = false;
            int goodCount = 0;
            int loopCount = 0;
            // previousCount and previousGaugeSeq start at -1, so the first point counts once
            // evaluation begins.
            int previousCount = -1;
            int previousGaugeSeq = -1;
            zState = dataStreamState.initial;
            while (!done && readingMode != GaugeReadingMode.Done && readingMode != GaugeReadingMode.Error && !SerialCommPort.shutdown)
            {
                Thread.Sleep(1000);
                if (tool.CurrentRunMgr != null && tool.CurrentRunMgr.lastCombinedPoint != null)
                {
                    // Evaluation starts only when the run is seen holding exactly one point with
                    // Seq 0. Until then no point is tested.
                    if ((zState == dataStreamState.initial) && (tool.CurrentRunMgr.cdata.Count == 1) && (tool.CurrentRunMgr.lastCombinedPoint.Seq == 0))
                    {
                        zState = dataStreamState.readfirstpoint;
                    }

                    // A point is tested only when both the run's point count and the gauge
                    // sequence number have grown since the last test, so a repeated or reordered
                    // point is skipped.
                    if ((zState >= dataStreamState.readfirstpoint) && 
                    (tool.CurrentRunMgr.cdata.Count > previousCount) &&
                    (tool.CurrentRunMgr.lastCombinedPoint.Seq > previousGaugeSeq))
                    {
                        previousCount = tool.CurrentRunMgr.cdata.Count;
                        previousGaugeSeq = tool.CurrentRunMgr.lastCombinedPoint.Seq;
                        testMotorTempLogic(minDiff, maxDiff, ref passedTest, ref done, ref goodCount, performWarmUpTest);
                    }
                }
                else
                {
                    // With no run data yet, "Waiting for gauge data" is reported on the first idle
                    // pass and then every 15th pass, about every 15 seconds.
                    if (loopCount % 15 == 0)
                    {
                        portUpdate(1, string.Format("Waiting for gauge data\n"));
                    }
                    loopCount++;

                }
            }  // update loop
            return passedTest;
        }

        /// <summary>
        /// Updates passedTest, done and goodCount through ref parameters for testMotorTempLoop.
        /// </summary>
        private void testMotorTempLogic(double minDiff, double maxDiff, ref bool passedTest, ref bool done, ref int goodCount, bool performWarmUpTest = false)
        {
            // Limits on the run's total point count: 10 for the warm-up test and 6 for the others.
            int maxWarmUpDataPoints = performWarmUpTest == true ? 10 : 6;
            int length = tool.CurrentRunMgr.cdata.Count;
            
            if (performWarmUpTest)
            {
                // length > 2 means the run must hold at least three points before the last two are
                // compared.
                if (length>2)               //Need 2 points to get difference.
                {
                    GaugePoint x = tool.CurrentRunMgr.cdata[length - 2];
                    GaugePoint y = tool.CurrentRunMgr.cdata[length - 1];
                    double diff = Math.Abs(x.TempFrequency - y.TempFrequency);

                    portUpdate(1, string.Format("Seq {0}  diffWarmUp Reading: {1}\n", tool.CurrentRunMgr.lastCombinedPoint.seq, diff));

                    if (diff >= minDiff && diff <= maxDiff)
                    {
                        goodCount++;
                    }
                }
            }
            else
            {
                // Non-warm-up tests compare the latest point's TempFrequency with its
                // MotorRTDOhms. In-window points are cloned into goodZeroingPoints.
                double diff = tool.CurrentRunMgr.lastCombinedPoint.TempFrequency - tool.CurrentRunMgr.lastCombinedPoint.MotorRTDOhms;

                portUpdate(1, string.Format("Seq {0}  Diff Reading: {1}\n", tool.CurrentRunMgr.lastCombinedPoint.seq, diff));
                if (diff >= minDiff && diff <= maxDiff)
                {
                    goodZeroingPoints.Add(tool.CurrentRunMgr.lastCombinedPoint.clone());
                    goodCount++;
                }
            }
            // The limit is checked before the good count, so exceeding it fails the test even when
            // the third good point came on the same call. The error text names the comparison for
            // the current mode.
            if (length > maxWarmUpDataPoints)
            {
                String comparisonType = "";
                if (performWarmUpTest)
                {
                    comparisonType = "WarmUp Test  -  Sequential Motor Intake RTD";
                }
                else if (readingMode == GaugeReadingMode.Audit)
                {
                    comparisonType = "Temperature to RTD";
                }
                else
                {
                    comparisonType = "Temperature Frequency to RTD";
                }
                setError(comparisonType + " comparison failed after " + maxWarmUpDataPoints.ToString()+ 
                            " points" + Environment.NewLine);
                passedTest = false;
                done = true;
            }
            else if (goodCount > 2)
            {
                // Three in-window points pass. For example, with the limit of 6, good diffs at
                // points 2, 4 and 5 finish the test before a seventh point would fail it.
                done = true;
            }
        }
    }
}
