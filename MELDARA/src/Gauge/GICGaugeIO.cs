/*
 * Drives a GIC gauge over a serial port. Control bytes are answered by text prompts, and XMODEM
 * carries the main configuration, per-channel calibration blocks and a memory dump. A blocking
 * calibration/audit loop turns delimited text lines into GaugePoints. The shared GICConfig in
 * config is created lazily by several paths: parseData and downloadCalibration fill it,
 * uploadConfig and SaveImageFile serialize it, and setMode reads its column layout and channel
 * array. Uploads and downloads first read the revision through getFirmwareRevision and proceed
 * only when isSupported accepts it; long operations run on named background threads and report
 * back through portUpdate and setError.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Data.SqlClient;

using MELDARA.Common;

namespace MELDARA.Gauge
{
    public class GICGaugeIO : BaseGaugeIO
    {
        /// <summary>
        /// Each Ctrl constant holds the ASCII control code of its letter (Ctrl-D is 4, Ctrl-Z is
        /// 26); the first three are plain command numbers sent the same way through waitForPrompt
        /// or commandGauge.
        /// </summary>
        private const byte GIC_UploadConfig = 1;
        private const byte GIC_SendConfig = 2;
        private const byte Hardware_Reset = 3;
        private const byte CtrlD = 4;
        private const byte CtrlE = 5;
        private const byte CtrlF = 6;
        private const byte CtrlI = 9;
        private const byte CtrlM = 13;
        private const byte CtrlN = 14;
        private const byte CtrlS = 19;
        private const byte CtrlZ = 26;

        /// <summary>
        /// isSupported compares the gauge's reported revision, with "REV" stripped, against these
        /// strings.
        /// </summary>
        private string[] supportedFirmware = {"4.51"};

        public GICGauge gicGuage;
        /// <summary>
        /// Shared by every transfer and by the reading loop; null until parseData, downloadConfig,
        /// downloadMem or startReadTool creates it.
        /// </summary>
        public GICConfig config;

        /// <summary>
        /// Milliseconds setMode waits on dataEvent before reading a line regardless of whether the
        /// event fired.
        /// </summary>
        public int waitForDataEvent = 2000;
        public int waitForFirstLineOfData = 5000;

        public GICGaugeIO(GaugeStorageMode mode, SerialCommPort port)
            : base("GIC", mode, port)
        {
            usesDTR = true;
            waitReadChar = 1000;
        }

        /// <summary>
        /// Index 0 returns tool rather than channels[0]; startReadTool sets tool to channels[0],
        /// but setTool and setMode can replace it. Indexes 1 to 3 read config.channels directly,
        /// and any other index returns null.
        /// </summary>
        public override BaseGauge getTool(int idx)
        {
            if (idx == 0)
                return tool;
            else if (idx == 1)
                return config.channels[1];
            else if (idx == 2)
                return config.channels[2];
            else if (idx == 3)
                return config.channels[3];
            else
                return null;
        }

        /// <summary>
        /// Counts the four mux-channel enable flags, not the non-null channel slots, and returns 0
        /// until both config and its channel array exist; with channels 1 and 3 enabled the result
        /// is 2.
        /// </summary>
        public override int getGaugeCount()
        {
            if (config == null || config.channels == null)
                return 0;

            int count = 0;
            if (config.enabledMuxChan1)
                count++;
            if (config.enabledMuxChan2)
                count++;
            if (config.enabledMuxChan3)
                count++;
            if (config.enabledMuxChan4)
                count++;
            return count;
        }

        /// <summary>
        /// Null input is ignored; otherwise config is created if needed and the bytes go to
        /// config.parse with the type tag, which the callers in this class pass as "CFG".
        /// </summary>
        public void parseData(byte[] bytes, string type)
        {
            if (bytes == null)
                return;
            if (config == null)
                config = new GICConfig();
            config.parse(bytes, type);
        }

        /// <summary>
        /// Downloads each enabled mux channel in order 1 to 4 and reads its calibration header into
        /// config. valid is shared across channels and only downloadChannelCal ever sets it, and
        /// only to true, so the result is true when at least one channel transferred, not
        /// necessarily all.
        /// </summary>
        public bool downloadCalibration()
        {
            bool valid = false; ;
            byte[] bytes = null;

            if (config != null)
            {
                if (config.enabledMuxChan1)
                {
                    bytes = downloadChannelCal(1, ref valid);
                    if (bytes != null)
                    {
                        BinaryReader rdr = new BinaryReader(new MemoryStream(bytes, false)); //Little Indian
                        // readHeader receives the same 1-based channel number that was just
                        // downloaded.
                        config.readHeader(rdr, 1);
                    }
                }

                if (config.enabledMuxChan2)
                {
                    bytes = downloadChannelCal(2, ref valid);
                    if (bytes != null)
                    {
                        BinaryReader rdr = new BinaryReader(new MemoryStream(bytes, false)); //Little Indian
                        config.readHeader(rdr, 2);
                    }
                }

                if (config.enabledMuxChan3)
                {
                    bytes = downloadChannelCal(3, ref valid);
                    if (bytes != null)
                    {
                        BinaryReader rdr = new BinaryReader(new MemoryStream(bytes, false)); //Little Indian
                        config.readHeader(rdr, 3);
                    }
                }

                if (config.enabledMuxChan4)
                {
                    bytes = downloadChannelCal(4, ref valid);
                    if (bytes != null)
                    {
                        BinaryReader rdr = new BinaryReader(new MemoryStream(bytes, false)); //Little Indian
                        config.readHeader(rdr, 4);
                    }
                }
            }
            else
            {
                for (int i = 1; i <= 4; i++)
                {
                    bytes = downloadChannelCal(i, ref valid);
                    if (bytes != null)
                    {
                        BinaryReader rdr = new BinaryReader(new MemoryStream(bytes, false)); //Little Indian
                        config.readHeader(rdr, i);
                    }
                }
            }

            return valid;
        }

        /// <summary>
        /// Returns at once after starting uploadConfig on a new thread; progress and failure come
        /// back only through portUpdate and setError.
        /// </summary>
        public void startUploadConfig()
        {
            Thread thrd = new Thread(new ThreadStart(uploadConfig));
            thrd.Name = "Upload GIC Config";
            thrd.Start();
        }

        /// <summary>
        /// Reads the revision fresh and proceeds only when isSupported accepts it. The main
        /// configuration is sent first; then each enabled channel that has sensors gets its
        /// calibration, and the first channel failure stops the sequence. After every channel there
        /// is a 6 s pause before the next Ctrl-D menu.
        /// </summary>
        private void uploadConfig()
        {
            clearErrors();
            getFirmwareRevision();
            if (isSupported())
            {
                //Upload the GIC main config.
                byte[] bytes = config.createConfig();
                if (bytes != null)
                {
                    portUpdate((int)ProgressMeterEventType.Progress, "Uploading Configuration");
                    // Command 1 must be answered by "transfer" and Ctrl-S by "NOW" before the
                    // XMODEM send; the hasErrors check below picks up any setError raised inside.
                    uploadConfig(GIC_UploadConfig, "transfer", "NOW", bytes);
                    if (hasErrors())
                        return;
                    bool valid = false;

                    //Upload each channel's config
                    if (config.enabledMuxChan1 && config.channels[0].sensors != null)
                    {
                        // uploadCalibration takes the 1-based channel number, while the sensors
                        // test uses the 0-based array slot, so channel 1 is channels[0].
                        uploadCalibration(1, ref valid);
                        if (!valid)
                        {
                            setError("Error uploading calibration data");
                            return;
                        }
                        Thread.Sleep(6000);
                    }
                    if (config.enabledMuxChan2 && config.channels[1].sensors != null)
                    {
                        uploadCalibration(2, ref valid);
                        if (!valid)
                        {
                            setError("Error uploading calibration data");
                            return;
                        }
                        Thread.Sleep(6000);
                    }
                    if (config.enabledMuxChan3 && config.channels[2].sensors != null)
                    {
                        uploadCalibration(3, ref valid);
                        if (!valid)
                        {
                            setError("Error uploading calibration data");
                            return;
                        }
                        Thread.Sleep(6000);
                    }
                    if (config.enabledMuxChan4 && config.channels[3].sensors != null)
                    {
                        uploadCalibration(4, ref valid);
                        if (!valid)
                        {
                            setError("Error uploading calibration data");
                            return;
                        }
                        Thread.Sleep(6000);
                    }
                    portUpdate((int)ProgressMeterEventType.Progress, "Upload Config Complete");
                }
            }
        }

        /// <summary>
        /// Handshake: command byte, wait for prompt1, then Ctrl-S, wait for prompt2, then the
        /// XMODEM transfer. If the transfer succeeds, the clock is reset after a 4 s settle time.
        /// A failed prompt or an exception is reported through setError.
        /// </summary>
        private void uploadConfig(byte command, string prompt1, string prompt2, byte[] bytes)
        {
            try
            {
                readingMode = GaugeReadingMode.StartUpload;
                if (!waitForPrompt(command, prompt1))
                {
                    setError("Error uploading configuration");
                    return;
                }
                // SerialCommPort.shutdown is a static flag tested between the handshake steps, so
                // a shutdown ends the sequence without recording an error.
                if (SerialCommPort.shutdown)
                    return;
                if (!waitForPrompt(CtrlS, prompt2)) //CtrlS
                {
                    setError("Error uploading configuration");
                    return;
                }
                if (SerialCommPort.shutdown)
                    return;
                // When xmodemUpload returns false no error is set here and the clock reset is
                // skipped; readingMode still ends as Done.
                if (port.xmodemUpload(bytes, 0, bytes.Length))
                {
                    Thread.Sleep(4000);
                    ResetRTC();
                }
                readingMode = GaugeReadingMode.Done;
            }
            catch
            {
                readingMode = GaugeReadingMode.Done;
                setError("Error uploading configuration");
            }
        }

        /// <summary>
        /// Sends the PC's local time after the Ctrl-N "&gt;" prompt, and only when the real-time
        /// clock is enabled. The "HH" format is 24-hour, so 14:05 is sent as
        /// "14:05".
        /// </summary>
        public void ResetRTC()
        {
            //Send RTC reset.
            if (config.enabledRealTimeClock)
            {
                // The time is sent whether or not waitForPrompt saw ">".
                waitForPrompt(CtrlN, ">");
                // MMM uses the current culture's abbreviated month name, and the trailing carriage
                // return ends the input line.
                commandGauge(DateTime.Now.ToString("dd-MMM-yy HH:mm:ss") + '\r');
                Thread.Sleep(3000);
            }
        }

        /// <summary>
        /// Sends Ctrl-D and expects "(1-4", then the channel digit and "Cal Data". Next it types
        /// the temperature and pressure frequency multipliers of the channel's first sensor as text
        /// lines. Finally it sends Ctrl-S, waits for "NOW" and XMODEM-sends the block from
        /// createChannelCalibration. Only the Ctrl-S prompt and the transfer decide the final value
        /// of valid.
        /// </summary>
        private void uploadCalibration(int chanNumber, ref bool valid)
        {
            valid = false;
            clearErrors();
            readingMode = GaugeReadingMode.Upload;
            portUpdate((int)ProgressMeterEventType.Progress, "Send calibration data for channel " + chanNumber);

            // chanNumber is 1-based throughout, so channel 2 reads channels[1] for its
            // multipliers.
            byte[] bytes = config.createChannelCalibration(chanNumber);
            valid = waitForPrompt(CtrlD, "(1-4"); //CtrlD
            if (valid)
                valid = waitForPrompt(chanNumber.ToString(), "Cal Data");

            //Send temperature sensitivity factor
            commandGauge(config.channels[chanNumber - 1].sensors[0].calibration.TFreqMult.ToString() + '\r');
            Thread.Sleep(100);
            //Send pressure sensitivity factor
            commandGauge(config.channels[chanNumber - 1].sensors[0].calibration.PFreqMult.ToString() + '\r');
            Thread.Sleep(100);
            valid = waitForPrompt(CtrlS, "NOW");

            if (valid)
            {
                // serialPortUpdate is attached only around the transfer, so port progress events
                // reach this object only during the upload.
                port.listener += serialPortUpdate;
                valid = port.xmodemUpload(bytes, 0, bytes.Length);
                port.listener -= serialPortUpdate;
            }
        }

        /// <summary>
        /// Starts downloadConfig on a new thread and returns; results arrive through portUpdate and
        /// setError.
        /// </summary>
        public void startDownloadConfig()
        {
            Thread thrd = new Thread(new ThreadStart(downloadConfig));
            thrd.Name = "Download GIC Config";
            thrd.Start();
        }

        /// <summary>
        /// Reads the revision only when config has none, so a cached revision is reused. The
        /// sequence is command 2, "Waiting to send", then an XMODEM receive after "NOW" and a 5 s
        /// pause. The bytes are parsed as "CFG" and the channel calibrations are downloaded. An
        /// unsupported revision sets an error; a failed transfer only leaves readingMode at Error.
        /// </summary>
        public void downloadConfig()
        {
            if (config == null)
                config = new GICConfig();

            if (config.revision == null)
                getFirmwareRevision();
            if (isSupported())
            {
                bool valid = false;
                byte[] bytes = downloadConfig(GIC_SendConfig, "Waiting to send", "NOW", ref valid);
                Thread.Sleep(5000);
                if (bytes != null)
                {
                    parseData(bytes, "CFG");
                    portUpdate(7, "Getting Calibration Data");
                    Thread.Sleep(1000);
                    downloadCalibration();
                    portUpdate((int)ProgressMeterEventType.Progress, "Download Config Complete");
                }
            }
            else
            {
                setError("Incompatible Firmware Revision");
            }
        }


        /// <summary>
        /// Sends Ctrl-E and the channel digit without checking either prompt. It then polls the
        /// received text for "NOW" every 50 ms for up to 200 s and XMODEM-receives one block. It
        /// returns null and leaves readingMode at Error on failure, timeout or shutdown; valid
        /// becomes true on success and is otherwise left as the caller passed it.
        /// </summary>
        public byte[] downloadChannelCal(int chan, ref bool valid)
        {
            portUpdate((int)ProgressMeterEventType.Progress, string.Format("Downloading Channel {0} Calibration Data", chan));
            waitForPrompt(CtrlE, "(1-4)");
            Thread.Sleep(1000);
            waitForPrompt(chan.ToString(), "Cal Data");
            Thread.Sleep(2000);

            DateTime start = DateTime.Now;
            TimeSpan span;
            int timeOut = 200;
            byte[] bytes = null;
            // Seeding with data lets a "NOW" already captured by the preceding prompt wait count.
            string receivedData = data;
            readingMode = GaugeReadingMode.StartDownload;
            do
            {
                receivedData += port.getAllReceived();
                if (receivedData.Contains("NOW"))
                {
                    bytes = port.xmodemDownload(true);
                    if (bytes == null)
                    {
                        readingMode = GaugeReadingMode.Error;
                        port.sendMessage(ProgressMeterEventType.Error, port.getError());
                    }
                    else
                    {
                        readingMode = GaugeReadingMode.Done;
                        valid = true;
                    }
                }
                else
                    Thread.Sleep(50);
                span = DateTime.Now.Subtract(start);
            }
            while (span.TotalSeconds < timeOut && bytes == null && readingMode != GaugeReadingMode.Error && readingMode != GaugeReadingMode.Done && !SerialCommPort.shutdown);
            // setToText runs on every exit from the loop, whether the transfer succeeded, failed
            // or timed out.
            port.setToText();
            if (bytes == null)
                readingMode = GaugeReadingMode.Error;
            return bytes;
        }

        /// <summary>
        /// Sends the command byte until prompt1, then polls for prompt2 for up to 200 s and
        /// XMODEM-receives. Ctrl-E adds the calibration selection "5" before the transfer and,
        /// after a successful one, sends the hardware-reset command and waits 3 s. The
        /// parameterless downloadConfig passes command 2, which skips both Ctrl-E branches.
        /// </summary>
        public byte[] downloadConfig(byte command, string prompt1, string prompt2, ref bool valid)
        {
            valid = false;
            clearErrors();
            readingMode = GaugeReadingMode.StartDownload;
            valid = waitForPrompt(command, prompt1);
            // rcvdData is taken before the early return so prompt2 text already in data counts
            // toward the first poll.
            string rcvdData = data;
            if (!valid || SerialCommPort.shutdown)
                return null;

            if (command == CtrlE)
            {
                port.sendMessage(ProgressMeterEventType.Progress, "Downloading Calibration Data");
                waitForPrompt("5", "Cal Data");
            }

            DateTime start = DateTime.Now;
            TimeSpan span;
            int timeOut = 200;
            byte[] bytes = null;
            do
            {
                rcvdData += port.getAllReceived();
                if (rcvdData.Contains(prompt2))
                {
                    bytes = port.xmodemDownload(true);
                    if (bytes == null)
                    {
                        readingMode = GaugeReadingMode.Error;
                        port.sendMessage(ProgressMeterEventType.Error, port.getError());
                    }
                    else
                    {
                        readingMode = GaugeReadingMode.Done;
                        port.sendMessage(ProgressMeterEventType.Progress, "Download Complete");
                        valid = true;
                    }
                }
                else
                    Thread.Sleep(50);
                span = DateTime.Now.Subtract(start);
            }
            while (span.TotalSeconds < timeOut && !valid && readingMode != GaugeReadingMode.Error && readingMode != GaugeReadingMode.Done && !SerialCommPort.shutdown);
            port.setToText();
            if (!valid)
                readingMode = GaugeReadingMode.Error;
            else if (command == CtrlE)
            {
                commandGauge(Hardware_Reset);
                port.sendMessage(ProgressMeterEventType.Progress,"Resetting...");
                Thread.Sleep(3000);
            }
            return bytes;
        }

        /// <summary>
        /// Starts downloadMem on a background thread and returns.
        /// </summary>
        public override void downloadMemory()
        {
            Thread thrd = new Thread(new ThreadStart(downloadMem));
            thrd.Name = "Download Memory";
            thrd.Start();
           
        }

        /// <summary>
        /// Sends Ctrl-F and waits for "NOW". It scans the reply text for a size to set the progress
        /// maximum, then XMODEM-receives with serialPortUpdate attached, sends "N", and passes the
        /// bytes to config.readFile. When the text lacks "are", the size step is skipped and only a
        /// generic progress message is shown.
        /// </summary>
        public void downloadMem ()
        {
            byte[] bytes = null;
            Thread.Sleep(2000);
            waitForPrompt(CtrlF, "NOW");
            Thread.Sleep(2000);

            //check for memory size
            string s = data.ToString();


            // The size is the text from 8 characters past the start of "are" up to 11 characters
            // before "block"; with "are" at index 20 and "block" at 45, the start is 28 and the
            // length is 45 - 11 - 28 = 6.
            int endstr = s.IndexOf("are");
            if ( endstr >= 0)
            {
                int endnumbers = s.IndexOf("block");
                endstr += 8;
                int end = endnumbers - 11 - endstr;

                string strmemsize = s.Substring(endstr, end);
                int memsize = 0;
               
                // A non-numeric slice leaves memsize at 0 and sends neither progress message.
                if (Int32.TryParse(strmemsize, out memsize))
                {
                    // The parsed number is scaled by 1024, so 512 is reported as "PBMAX:524288".
                    memsize *= 1024;
                    portUpdate(1, string.Format("PBMAX:{0}", memsize));
                    portUpdate(7, string.Format("Downloading memory...{0} bytes", memsize));
                }
            }
            else
                portUpdate(7, "Downloading memory...");


            port.listener += serialPortUpdate;
            bytes = port.xmodemDownload(true);
            port.listener -= serialPortUpdate;
            Thread.Sleep(1000);
            commandGauge("N");
            Thread.Sleep(1000);
            if (config == null)
                config = new GICConfig();
            // Success reports "Done" twice, with event codes 1 and then 14, 3 s apart; a null
            // transfer sets an error suggesting a connection check or power cycle.
            if (bytes != null)
            {
                config.readFile(bytes);
                portUpdate(1, "Done");
                Thread.Sleep(3000);
                portUpdate(14, "Done");
            }
            else
                setError("Error downloading memory. Please check your connection and/or cycle power on the GIC to try again.");
        }

        //Read all the current data from the config.
        public override void startReadTool()
        {
            // Runs synchronously on the calling thread: it opens the port, waits 2 s and performs
            // the whole downloadConfig handshake, so it blocks for the full transfer.
            if (config == null)
                config = new GICConfig();

            openPort();
            if (hasErrors())
                return;

            Thread.Sleep(2000);

            downloadConfig();

            // Any error from the download is reported as "Invalid Configuration File" and the
            // method stops before readingMode is set to Done.
            if (hasErrors())
            {
                setError("Invalid Configuration File");
                return;
            }

            if (config != null)
            {
                // Slot i gets keys built from its 1-based number, so slot 0 yields
                // "Channel1.serial" and "Channel1.model" and also becomes tool. Hashtable.Add
                // throws on an existing key, so the variables table must not already hold these
                // keys.
                int num = 0;
                for (int i = 0; i < 4; i++)
                {
                    num = i + 1;
                    GICGauge cg = config.channels[i];

                    if (i == 0)
                        tool = cg;

                    if (cg != null)
                    {
                        if (cg.variables == null)
                            cg.variables = new Hashtable();

                        if (cg.serialNumber != null)
                            cg.variables.Add("Channel" + num + ".serial", cg.SerialNumber);

                        if (cg.model != null)
                            cg.variables.Add("Channel" + num + ".model", cg.model);
                    }
                }

            }

            // The count reported here comes from the enable flags through getGaugeCount, not from
            // how many slots were filled.
            portUpdate((int)ProgressMeterEventType.End, "Download Complete");
            readingMode = GaugeReadingMode.Done;
            if (getGaugeCount() > 0)
                portUpdate(3, string.Format("Found {0} GIC Gauge(s) on {1}...\n",
                    getGaugeCount().ToString(), port.port));
            else
                portUpdate((int)ProgressMeterEventType.Error, string.Format("No  {0} Gauges Found on {1}...\n", "GIC", port.port));
        }


        /// <summary>
        /// Runs setMode on the calling thread, which stays in its read loop until readingMode
        /// changes or shutdown is set.
        /// </summary>
        public override void startCalibrationMode()
        {
            setMode('C');
        }

        public override void startAuditMode()
        {
            setMode('A');
        }

        /// <summary>
        /// Blocking read loop for calibration ('C') or audit (any other char). It loads config if
        /// absent, opens the port and counts configured columns. Each line is split on the
        /// configured delimiter, its fields are mapped to a GaugePoint by colDataType, and the
        /// point is added to the channel gauge named by the first field, with a run started on that
        /// gauge when none is active. It returns only when another thread changes readingMode or
        /// shutdown is set.
        /// </summary>
        public void setMode(char mode)
        {
            string runType = "A";

            clearErrors();

            // A readingMode of Error, whether left by this download or by an earlier operation,
            // stops setMode below.
            if (config == null)
                startReadTool();

            if (config == null || readingMode == GaugeReadingMode.Error)
            {
                setError("Can't read configuration");
                return;
            }

            resetFlag = false;

            if (mode == 'C')
            {
                readingMode = GaugeReadingMode.Calibrate;
                runType = "C";
            }
            else
                readingMode = GaugeReadingMode.Audit;
            // Both loops run only while readingMode still equals this saved entry mode.
            GaugeReadingMode entryReadingMode = readingMode;
            openPort();
            if (port.hasError())
            {
                setError("Error opening port: " + port.getError());
                return;
            }

            dtUpdatedData = DateTime.Now;

            Parser parser = new Parser();
            int numColumns = 0;
            // Counts nonzero entries among the first six colDataType slots, so types {1,2,4,0,0,0}
            // give 3; a line with fewer parsed fields than this is logged and ends the inner loop.
            for (int i = 0; i < 6; i++)
            {
                if (config.colDataType[i] != 0)
                    numColumns++;
            }
            if (numColumns == 0)
            {
                setError("No Configured Columns");
                return;
            }
            do
            {
                data = "";
                // A line is read whether or not dataEvent fires within waitForDataEvent ms; the
                // wait only paces the outer loop.
                if (dataEvent.WaitOne(waitForDataEvent, false))
                    data = port.getLine();
                else
                    data = port.getLine(); //00099:1.01:365.1:1.01:365.1:24:38:38:8:5:12:11:24:38:36
                
                // A port error is recorded; otherwise any earlier error is cleared, so the error
                // state reflects only the latest read.
                if (port.hasError())
                    setError(port.getError());
                else if (hasErrors())
                    clearErrors();
                // Drains queued lines without waiting; a line of 2 characters or fewer ends the
                // drain and returns to the timed wait.
                while (readingMode == entryReadingMode && data.Length > 2 && !SerialCommPort.shutdown)
                {
                    //00001:0.00:0.00:0.00:0.00:011.04:000.07:00:00
                    string[] delims = { ",", ":", ";", "|", "\t" };
                    // config.delimiter indexes this array: 0 is comma, 1 colon, 2 semicolon, 3
                    // pipe and 4 tab.
                    parser.splitLine(data, delims[config.delimiter], false, true);
                    if (parser.dataCount() < numColumns)
                    {
                        Logger.writeItem("GICGaugeIO", string.Format("Port {0}. Error Parsing Gauge Data. Received: '{1}'", port.port, data));
                        break;
                    }

                    GaugePoint point = new GaugePoint();
                    point.RunDateTime = DateTime.Now;
                    // j walks the fields after the channel number. Each positive column type
                    // advances it once, and a clock column advances it once more when the clock is
                    // enabled. Example: with types {1,2,...} and the clock on, the clock takes
                    // fields 1 and 2, and temperature frequency is read from field 3.
                    int j = 1;
                    int chanNumber = -1;
                    // The first field is a 1-based channel number, so "00002" selects channels[1].
                    // Zero or negative values are clamped to channel 0. A value beyond the
                    // channel array is skipped.
                    if (Int32.TryParse(parser[0], out chanNumber) && chanNumber <= config.channels.Length)
                    {
                        chanNumber--;
                        if (chanNumber < 0)
                            chanNumber = 0;
                        for (int i = 0; i < 6; i++)
                        {
                            if (config.colDataType[i] > 0)
                            {
                                // A field that throws while being read or parsed is logged and the
                                // point keeps its default for that value; j still advances, so
                                // later columns stay aligned.
                                try
                                {
                                    switch (config.colDataType[i])
                                    {
                                        case 1: //real time clock
                                            if (config.enabledRealTimeClock)
                                                j++;
                                            break;
                                        case 2: //temperature frequency
                                            point.tempFreq = Double.Parse(parser[j]);
                                            break;
                                        case 3: //calculated temperature
                                            point.calcTe = Double.Parse(parser[j]);
                                            break;
                                        case 4: //pressure frequency
                                            point.pressFreq = Double.Parse(parser[j]);
                                            break;
                                        case 5: //calculated pressure
                                            point.calcPr = Double.Parse(parser[j]);
                                            break;
                                        case 6: //line ADC
                                            point.lineADC = Double.Parse(parser[j]);
                                            break;
                                        case 7: //motor RTD
                                            point.motorRTDOhms = Double.Parse(parser[j]);
                                            break;
                                        case 8: //line voltage ADC
                                            int.Parse(parser[j]); //lineVoltADC
                                            break;
                                        case 9: //line voltage
                                            point.lineVolt = Double.Parse(parser[j]);
                                            break;
                                        case 13: //vibration temperature
                                            string vibeTemp = parser[j];
                                            break;
                                        case 14: //vibration X
                                            point.vibeX = Double.Parse(parser[j]);
                                            break;
                                        case 15: //vibration Y
                                            point.vibeY = Double.Parse(parser[j]);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                catch
                                {
                                    Logger.writeItem("GICGaugeIO", string.Format("Port {0}. Error Parsing Gauge Data Col[{1}. Receieved: '{2}'", port.port, j, data));
                                }
                                j++;
                            }
                        }

                        // An empty slot gets a new GICGauge bound to this IO object, which also
                        // becomes tool.
                        GICGauge g = config.channels[chanNumber];
                        if (g == null)
                        {
                            g = new GICGauge();
                            g.toolIO = this;
                            config.channels[chanNumber] = g;
                            tool = g;
                        }

                        // A run starts on the first point for each gauge, using storageMode, the
                        // Combined point type, "A" or "C", and the current storage rate, retention
                        // and selection.
                        if (g.CurrentRunMgr == null)
                        {
                            g.startRun(storageMode, GaugePointType.Combined, runType, savingToDB);
                            g.CurrentRunMgr.setStorageOptions(storageRate, storageRetention, storageSelection);
                        }

                        //Sometimes GIC returns these temps as blank. 
                        if ((point.calcTe != 0) && (point.tempFreq == 0))
                            point.tempFreq = point.calcTe;


                        if (point.calcPr != 0 && point.pressFreq == 0)
                            point.pressFreq = point.calcPr;

                        // handleData receives the raw line only after the point has been stored
                        // and recorded as lastCombinedPoint.
                        g.addPoint(point);

                        lastCombinedPoint = point;
                        tool.setSavingData(savingToDB);
                        handleData(data);
                    }

                    // The next line is read immediately; a line whose first field is not a number
                    // or is above the channel count is passed over without a point.
                    data = port.getLine();
                }
                port.clearReadLines();
            }
            while (readingMode == entryReadingMode && !SerialCommPort.shutdown);
        }



        /// <summary>
        /// Sends Ctrl-I and, when data contains "REV", stores the text from "REV" onward with '~'
        /// turned into spaces and trimmed, so "xxREV 4.51~" becomes "REV 4.51". data is overwritten
        /// with that tail, config must already exist, and a reply without "REV" leaves revision
        /// unchanged.
        /// </summary>
        public void getFirmwareRevision()
        {
            portUpdate((int)ProgressMeterEventType.Progress, "Getting Firmware Revision");
            waitForPrompt(CtrlI, "REV");
            if (data.Contains("REV"))
            {
                data = data.Substring(data.IndexOf("REV"));
                config.revision = data.Replace('~', ' ').Trim();
            }
        }

        /// <summary>
        /// Writes exactly the bytes that uploadConfig sends as the main configuration.
        /// </summary>
        public void SaveImageFile(string fileName)
        {
            File.WriteAllBytes(fileName, config.createConfig());
        }

        /// <summary>
        /// Reads the whole file into memory and parses it as a "CFG" block, creating config if
        /// needed.
        /// </summary>
        public void ReadImageFile(string fileName)
        {
            byte[] bytes = null;
            using (BinaryReader rdr = new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read)))
            {
                long length = new FileInfo(fileName).Length;
                bytes = rdr.ReadBytes((int)length);
            }
            parseData(bytes, "CFG");
        }

        /// <summary>
        /// Besides tool, keeps gicGuage as the GICGauge view of the same object; it is null when
        /// the tool is another gauge type.
        /// </summary>
        public override void setTool(BaseGauge tool)
        {
            if (tool != null)
            {
                this.tool = tool;
                tool.ToolIO = this;
                gicGuage = tool as GICGauge;
            }
            tool.ToolIO = this;
        }

        /// <summary>
        /// Strips "REV" and surrounding spaces from config.revision and compares the rest with each
        /// listed version. A null revision returns false, and with the list as it stands only a
        /// stripped revision of exactly "4.51" returns true, so "REV 4.51" is accepted and "REV
        /// 4.5" is not.
        /// </summary>
        public bool isSupported()
        {
            foreach (string v in supportedFirmware)
            {
                if (config.revision == null)
                    return false;
                string rev = config.revision.Replace("REV", "").Trim();
                if (rev != null)
                {
                    if (v == rev) // Supported
                    {
                        if (rev != "4.51")
                        {
                            string[] parts = rev.Split('.');
                            if (parts.Length > 1)
                            {
                                if (v == parts[0]) //Compatible
                                    return true;
                                else
                                    return false;
                            }
                            else
                                return false;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sends Ctrl-Z until "Memory", then answers "Y" without checking that prompt's result.
        /// After a 3 s wait it resets the real-time clock when that is enabled.
        /// </summary>
        public void EraseMemory()
        {
            portUpdate((int)MELDARA.Common.ProgressMeterEventType.Progress, "Erasing Memory");
            waitForPrompt(CtrlZ, "Memory");
            commandGauge("Y");
            Thread.Sleep(3000);
            ResetRTC();
            portUpdate((int)ProgressMeterEventType.Progress, "Memory Erase Complete");
        }
    }
}
