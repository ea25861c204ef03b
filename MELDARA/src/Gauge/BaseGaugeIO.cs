/*
 * Provides the shared serial I/O and reading-mode state machine for gauge connections; concrete
 * gauges override the start* methods that each mode thread runs. Mode changes (readTool,
 * setCalibrationMode, setAuditMode) set readingMode and start a new reader thread; the two mode
 * setters first stop any earlier reader. waitToPoll, waitForPause and waitForDone coordinate with
 * that thread through readingMode, resetFlag, dataEvent and SerialCommPort.shutdown. Commands go
 * through openPort, commandGauge and getCommandResponse, which leave the reply in data. Errors,
 * received data and upload progress reach subscribers as GaugeIOEvent objects through the listener
 * event, and uploadFirmware sends a file by XMODEM once the gauge answers with a begin-transfer
 * banner.
 */
using System;
using System.Threading;
using System.Linq;
using System.Text;
using MELDARA.Common;

namespace MELDARA.Gauge
{
    public abstract class BaseGaugeIO
    {
        public bool autoInsertPoints=true;
        /// <summary>
        /// The single gauge of the base class; getTool(int) returns it as index 0, and
        /// getGaugeCount reports 0 while it is null.
        /// </summary>
        public BaseGauge tool;   
        public string modelType;
        public bool hasShowData;
        public bool resetFlag;
        public bool errorFlag;
        public string errorMsg;
        public int resetCounter;
        public int gaugeType;
        public bool savingToDB;
        public GaugeStorageMode storageMode;
        public double storageRate;
        public double storageRetention;
        public string storageSelection;
        public string updatedData;
        public DateTime dtUpdatedData;
        public GaugePoint lastCombinedPoint;

        public SerialCommPort port;
        public string data;

        /// <summary>
        /// Set by resetGauge and checkTranistionThread to wake a reader thread blocked on it;
        /// because it is auto-reset, each Set releases one waiter.
        /// </summary>
        public AutoResetEvent dataEvent=new AutoResetEvent(false);

        public GaugeReadingMode _readingMode;
        /// <summary>
        /// Mode in force when waitForPause began; waitForDone uses it to decide whether a paused
        /// reader can go straight to Done.
        /// </summary>
        public GaugeReadingMode pausedReadingMode;
        /// <summary>
        /// Stamped when the reader actually enters Paused, by waitForPause or waitToPoll.
        /// </summary>
        public DateTime pauseStarted;
        public GaugeReadingMode readingMode
        {
            get { return _readingMode; }
            set { _readingMode = value; }
        }

        /// <summary>
        /// Static, so it counts constructed instances across all subclasses rather than identifying
        /// one; nothing here decrements it.
        /// </summary>
        public static int id=0;

        /// <summary>
        /// Thread running the current mode's start* method; a new one is created on each mode
        /// change.
        /// </summary>
        public Thread reader;

        /// <summary>
        /// Total attempts per waitForPrompt call: with 3, the command is sent at most three times.
        /// </summary>
        public int waitForPromptRetries =3;
        /// <summary>
        /// Millisecond timeouts that openPort passes to port.setTimeouts.
        /// </summary>
        public int waitWriteChar = 800;
        public int waitReadChar = 800;
        /// <summary>
        /// Milliseconds of silence getCommandResponse waits for, so that a multi-line reply is
        /// complete before it is read.
        /// </summary>
        public int waitForQuietAfterCommand = 300;
        /// <summary>
        /// Milliseconds getCommandResponse waits for the first reply after a command.
        /// </summary>
        public int waitForInputAfterCommand = 3000;
        /// <summary>
        /// Bound on begin-transfer passes in uploadFirmware; the loop condition allows this many
        /// passes after the first.
        /// </summary>
        public int waitXmodemRetry = 50;
        public int waitXModemInterval = 100;
        public int waitBeginTransfer = 500;

        /// <summary>
        /// Milliseconds between polls in waitToPoll, consumed in 500 ms slices, so 15000 gives 30
        /// slices.
        /// </summary>
        public int pollingRate = 15000;

        /// <summary>
        /// Last command text; a byte command is stored as a one-character string.
        /// </summary>
        public string lastCommand;
        public bool usesDTR;
        public EventArgs e;

        public string expectedSerialNumber;

        protected EventHandler _listener;
        /// <summary>
        /// Add skips a handler already in the invocation list, so subscribing the same handler
        /// twice still yields one call per event.
        /// </summary>
        public event EventHandler listener
        {
            add
            {
                if ((this._listener == null) || (!this._listener.GetInvocationList().Contains(value)))
                {
                    this._listener = (EventHandler)Delegate.Combine(this._listener, value);
                }
            }
            remove
            {
                this._listener = (EventHandler)Delegate.Remove(this._listener, value);
            }
        }

        public BaseGaugeIO(string modelType,GaugeStorageMode mode,SerialCommPort port)
            : base()
        {
            // Bumps the shared instance counter before anything else.
            id++;
            this.dtUpdatedData = DateTime.MinValue;
            lastCombinedPoint = null;
            this.modelType = modelType;
            this.storageMode = mode;
            if (port != null)
            {
                
                this.port = port;
                // Configures the supplied port for line-oriented input with data events. The other
                // constructor leaves port null, and members that use port, such as openPort and
                // commandGauge, need one.
                port.setDataThreshHold(1);
                port.readByLine = true;
                port.useDataEvents = true;
            }
        }

        public BaseGaugeIO(string modelType, GaugeStorageMode mode)
            : base()
        {
            id++;
            this.dtUpdatedData = DateTime.MinValue;
            lastCombinedPoint = null;
            this.modelType = modelType;
            this.storageMode = mode;
        }

        /// <summary>
        /// Stores the mode and pushes it into the run manager of every gauge reported by
        /// getGaugeCount and getTool, skipping null gauges or managers; subclasses with several
        /// gauges are covered by overriding those two methods.
        /// </summary>
        public void setStorageMode(GaugeStorageMode storageMode)
        {
            this.storageMode = storageMode;
            for(int i=0;i<this.getGaugeCount();i++)
            {
                BaseGauge gauge = this.getTool(i);
                if ((gauge != null) && (gauge.CurrentRunMgr != null))
                    gauge.CurrentRunMgr.storageMode = storageMode;
            }
        }

        /// <summary>
        /// This and getLastReceivedData both return updatedData, which handleData sets.
        /// </summary>
        public string getLastReportedData()
        {
            return this.updatedData;
        }
        public string getLastReceivedData()
        {
            return this.updatedData;
        }
        public DateTime getLastReceivedDate()
        {
            return this.dtUpdatedData;
        }
        public GaugePoint getLastCombinedPoint()
        {
            return this.lastCombinedPoint;
        }
        /// <summary>
        /// Returns false to say the rate was not applied; subclasses that support a polling rate
        /// override it.
        /// </summary>
        public virtual bool SetPollingRate(int rate)
        {
            return false;
        }

        public SerialCommPort getPort()
        {
            return this.port;
        }

        public GaugeReadingMode getReadingMode()
        {
            return this.readingMode;
        }

        /// <summary>
        /// Keeps the options and forwards them to every gauge's run manager, using the same
        /// getGaugeCount/getTool iteration as setStorageMode.
        /// </summary>
        public virtual void setStorageOptions(double rate,double retention,string selection)
        {
            this.storageRate = rate;
            this.storageRetention = retention;
            this.storageSelection = selection;
            for (int i=0;i<this.getGaugeCount();i++)
            {
                BaseGauge gauge = this.getTool(i);
                if ((gauge != null) && (gauge.CurrentRunMgr != null))
                    gauge.CurrentRunMgr.setStorageOptions(rate, retention, selection);
            }
        }

        public bool needsReset()
        {
            return this.resetFlag;
        }

        /// <summary>
        /// Marks the connection for reset and drives the reader to finish: resetFlag ends
        /// waitToPoll early, Done satisfies waitForDone, and setting dataEvent wakes a thread
        /// blocked on it.
        /// </summary>
        public virtual void resetGauge()
        {
            this.resetCounter++;
            this.resetFlag = true;
            this.hasShowData = false;
            this.readingMode = GaugeReadingMode.Done;
            this.dataEvent.Set();
        }

        public int getResetCount()
        {
            return resetCounter;
        }

        public bool hasToolInfo()
        {
            return this.hasShowData;
        }

        public virtual void close()
        {
            this.doneReading();
            if (this.port!=null)
                this.port.close();
        }

        /// <summary>
        /// Leaves Error untouched, so hasErrors keeps reporting the failure after the reader stops.
        /// </summary>
        public void doneReading()
        {
            if (this.readingMode != GaugeReadingMode.Error)
                this.readingMode=GaugeReadingMode.Done;
        }

        public bool hasErrors()
        {
            if((readingMode==GaugeReadingMode.Error)||(errorFlag))
                return true;

            return false;
        }

        public string getErrorMsg()
        {
            return errorMsg;
        }

        public void setSaveToDB(bool save)
        {
            savingToDB = save;
        }

        public void setAutoPointSave(bool save)
        {
            this.autoInsertPoints = save;
        }

        /// <summary>
        /// Records the raw text and forwards it to subscribers as a RECEIVED_DATA event.
        /// </summary>
        public void handleData(string data)
        {
            updatedData = data;
            GaugeIOEvent e = new GaugeIOEvent((int)GaugeIOEventType.RECEIVED_DATA, data);
            this.portUpdate(this, e);
        }

        /// <summary>
        /// ERROR events are also written to the log, tagged with the model type.
        /// </summary>
        protected void portUpdate(int type, string msg)
        {
            if (type == (int)GaugeIOEventType.ERROR)
                Logger.writeItem(string.Format("{0}GaugeIO.portUpdate",this.modelType),msg);
            GaugeIOEvent e = new GaugeIOEvent(type, msg);
            this.portUpdate(this, e);
        }

        private void portUpdate(object sender, EventArgs e)
        {
            if (_listener!=null)
            {
                this._listener(sender,e);
            }
        }

        /// <summary>
        /// Translates serial-port progress events during firmware upload: MESSAGE becomes ERROR,
        /// END becomes UPLOAD_DONE and UPDATE becomes NEW_PROGRESS, the last two carrying the
        /// percent as text; other types produce no event.
        /// </summary>
        protected void serialPortUpdate(object sender, EventArgs e)
        {
            if (_listener != null)
            {
                ProgressMeterEvent me = e as ProgressMeterEvent;
                GaugeIOEvent ge = null;
                if (me.type == ProgressMeterEventType.MESSAGE)
                    ge = new GaugeIOEvent((int)GaugeIOEventType.ERROR, me.message);
                else if (me.type == ProgressMeterEventType.END)
                    ge = new GaugeIOEvent((int)GaugeIOEventType.UPLOAD_DONE, me.percent.ToString());
                else if (me.type == ProgressMeterEventType.UPDATE)
                    ge = new GaugeIOEvent((int)GaugeIOEventType.NEW_PROGRESS, me.percent.ToString());

                if (ge != null)
                    _listener(this, ge);
            }
        }

        public void clearErrors()
        {
            this.errorFlag = false;
            this.errorMsg = "";
        }

        /// <summary>
        /// Builds the message from the best context available. With a tool attached, it uses the
        /// model and serial number, leaving out a serial of "0". Without a tool, it uses the port
        /// name, and failing that the model type. It then sets errorFlag and Error mode, which end
        /// waitForDone and waitToPoll, logs the message and raises an ERROR event.
        /// </summary>
        public virtual void setError(string msg)
        {
            StringBuilder sb = new StringBuilder();
            if (tool != null)
            {
                if (!string.IsNullOrEmpty(tool.model))
                {
                    sb.AppendFormat("Model: {0}", tool.model);
                }
                if (!string.IsNullOrEmpty(tool.SerialNumber)&&!tool.SerialNumber.Equals("0"))
                {
                    sb.AppendFormat("Serial #: {0}", tool.SerialNumber);
                }
                sb.AppendFormat(" Error:{0}", msg);
                errorMsg = sb.ToString();
            }
            else if(port!=null)
            {
                errorMsg = string.Format("Error {0}: {1} ",getPort().port,msg);
            }
            else
            {
                errorMsg = modelType + "GaugeIOError " + msg;
            }
            errorFlag = true;
            this.readingMode = GaugeReadingMode.Error;
            Logger.writeItem(string.Format("{0}GaugeIO.setError",this.modelType), this.errorMsg);
            this.portUpdate((int)GaugeIOEventType.ERROR, errorMsg);
        }

        /// <summary>
        /// Caches getTool(0) in tool on first use; in the base class getTool(0) returns tool
        /// itself, so this matters only when a subclass override supplies the gauge.
        /// </summary>
        public BaseGauge getTool()
        {
            if (tool == null)
                tool = getTool(0);

            return tool;
        }

        public virtual BaseGauge getTool(int idx)
        {
            if (idx==0)
            return tool;
            return null;
        }
        public virtual int getGaugeCount()
        {
            int i = 0;
            if (tool != null)
                i = 1;
            return i;
        }

        /// <summary>
        /// Links both directions, so tool must not be null.
        /// </summary>
        public virtual void setTool(BaseGauge tool)
        {
            this.tool = tool;
            tool.ToolIO = this;
        }

        /// <summary>
        /// Prepares the port for a text command. It obtains a port object if needed, applies the
        /// read and write timeouts and clears any stale error. It then opens the port if it is
        /// closed, sets or clears DTR per usesDTR, switches to text mode and empties the buffers. A
        /// port error left at the end goes through setError, putting the connection into Error
        /// mode.
        /// </summary>
        public void openPort()
        {
            if (!port. hasComPort())
            port.getNewComPort();
            
            port.setTimeouts(waitReadChar, waitWriteChar);
            port.clearError();
            if (!port.isOpen())
            {
                port.open();
            }
            if (this.usesDTR)
                port.setDTR();
            else
                port.clearDTR();
            port.setToText();
            port.clearAll();
            if (port.hasError())
            {
                this.setError(port.getError());
            }
        }

        /// <summary>
        /// Waits up to waitForInputAfterCommand for a first reply, then until the line has been
        /// quiet for waitForQuietAfterCommand, and stores every received line in data, replacing
        /// its previous contents.
        /// </summary>
        protected void getCommandResponse()
        {
            port.waitForInput(waitForInputAfterCommand);
            port.waitForQuiet(waitForQuietAfterCommand);
            this.data = port.getAllLinesReceived();
        }

        /// <summary>
        /// Subclasses return true for commands that may be resent once on a freshly opened port
        /// after a write error.
        /// </summary>
        protected virtual bool canReopenPortOnCommand(byte command)
        {
            return false;
        }

        /// <summary>
        /// Unlike the string overload this does not call openPort, so the port must already be
        /// open. On a write error, if the subclass allows it, the port is closed, reacquired,
        /// reopened and the byte is sent once more before the reply is collected.
        /// </summary>
        public void commandGauge(byte command)
        {
            this.lastCommand = " ";
            // Turns the byte into a one-character string; 0x53, for example, becomes "S".
            this.lastCommand = this.lastCommand.Replace(' ', (char)command);
            port.write(command);
            if (port.hasError()&&canReopenPortOnCommand(command))
            {
                Logger.defaultLog.write_item(string.Format("{0}GaugeIo.commandGauge",this.modelType), string.Format("Reopening Gauge"));
                if (port.isOpen())
                    port.close();
                port.getNewComPort();
                port.open();
                if (this.usesDTR)
                    port.setDTR();
                port.write(command);
            }
            this.getCommandResponse();
        }

        /// <summary>
        /// Opens and prepares the port on every call; the reopen decision is made using the
        /// command's first character.
        /// </summary>
        public void commandGauge(string command)
        {
            this.openPort();
            this.lastCommand = command;
            port.write(command);
            if (port.hasError()&&canReopenPortOnCommand((byte)command[0]))
            {
                Logger.defaultLog.write_item(string.Format("{0}GaugeIo.commandGauge", this.modelType), string.Format("Reopening Gauge"));
                port.getNewComPort();
                port.open();
                if (this.usesDTR)
                    port.setDTR();
                port.write(command);
            }
            this.getCommandResponse();
        }

        /// <summary>
        /// Converts the byte to a one-character command string and defers to the string overload.
        /// </summary>
        public bool waitForPrompt(byte command, string prompt="")
        {
            string prmpt = " ";
            prmpt = prmpt.Replace(' ', (char)command);
            return waitForPrompt(prmpt, prompt);
        }

        /// <summary>
        /// Sends the command up to waitForPromptRetries times, stopping early on shutdown. A reply
        /// under three characters is extended with getAllReceived output. With a prompt, success
        /// requires the reply to contain it; with none, any non-empty reply counts. Success clears
        /// the port error.
        /// </summary>
        public bool waitForPrompt(string command, string prompt="")
        {
            this.lastCommand = command;
            int retries = waitForPromptRetries;
            do
            {
                data = "";
                this.commandGauge(command);
                if (data.Length<3)
                {
                    data += port.getAllReceived();
                }
                if (!String.IsNullOrEmpty(prompt))
                {
                    if ((data.Length > 0) && (data.Contains(prompt)))
                    {
                        port.clearError();
                        return true;
                    }
                }
                else if(data.Length>0)
                {
                    port.clearError();
                    return true;
                }
            } while ((--retries > 0)&&(!SerialCommPort.shutdown));
            return false;
        }
        /// <summary>
        /// Asks the reader to stop and waits for it. A pause taken from Done or None resolves
        /// straight to Done. Active modes and the pause states become Stopping, so the reader
        /// thread must reach Done itself, and None becomes Done at once. Returns true only for
        /// Done, so Error or a timeout gives false.
        /// </summary>
        public bool waitForDone(int timeout)
        {
            if (readingMode == GaugeReadingMode.Paused)
            {
                if (pausedReadingMode == GaugeReadingMode.Done||pausedReadingMode==GaugeReadingMode.None)
                    readingMode = GaugeReadingMode.Done;
            }
            if ((readingMode == GaugeReadingMode.Audit) || (readingMode == GaugeReadingMode.Calibrate) 
                || (readingMode == GaugeReadingMode.Info)
                || (readingMode == GaugeReadingMode.Paused) || (readingMode == GaugeReadingMode.Pausing))
                readingMode = GaugeReadingMode.Stopping;
            else if (readingMode == GaugeReadingMode.None)
                readingMode = GaugeReadingMode.Done;
            else
                Logger.defaultLog.write_item("BaseGaugeIO.waitforDone", string.Format("Waiting for Done from mode {0} ", readingMode));
            // Polls in 100 ms steps, so a timeout of 5000 gives 50 checks; using them all leaves
            // counter at -1, which the check below logs.
            int counter = timeout / 100;
            while ((readingMode != GaugeReadingMode.Done) && (readingMode!=GaugeReadingMode.Error)
                && ((counter-- > 0))&&(!SerialCommPort.shutdown))
            {
                Thread.Sleep(100);
            }
            if (counter <= 0)
                Logger.defaultLog.write_item("BaseGaugeIO.waitforDone", string.Format("Timeout mode = {0} ", readingMode));
            return (readingMode == GaugeReadingMode.Done);
        }

        /// <summary>
        /// Remembers the current mode, then for Audit, Calibrate or Info requests Pausing and polls
        /// for up to 50 × 100 ms = 5 s. It stops when the reader acknowledges with Paused
        /// (waitToPoll does this) or returns to its previous mode. Whatever happened, the mode is
        /// then forced to Paused, errors are cleared and pauseStarted is stamped; it always returns
        /// true.
        /// </summary>
        public bool waitForPause()
        {
            int counter = 0;
            int maxCount=50;
            if (readingMode != GaugeReadingMode.Paused)
            {
                pausedReadingMode = readingMode;
                if ((readingMode == GaugeReadingMode.Audit) || (readingMode == GaugeReadingMode.Calibrate) || (readingMode == GaugeReadingMode.Info))
                {
                    this.readingMode = GaugeReadingMode.Pausing;
                    while (counter++<maxCount)
                    {
                        Thread.Sleep(100);
                        if ((readingMode == GaugeReadingMode.Paused) || (readingMode == pausedReadingMode)
                            || (SerialCommPort.shutdown))
                            break;
                    }
                }

                if (readingMode != GaugeReadingMode.Paused)
                {
                    clearErrors();
                    this.readingMode = GaugeReadingMode.Paused;
                    this.pauseStarted = DateTime.Now;
                }
            }

            return true;
        }

        /// <summary>
        /// Sleeps out one polling interval in 500 ms slices for a reader in mode rmode, staying
        /// responsive to control changes. With pollingRate 15000 it waits 30 slices. A rate below
        /// 500 gives a counter of 0, which ends after a single slice. It returns true without
        /// waiting when the mode is neither rmode nor a pause state.
        /// </summary>
        public bool waitToPoll(GaugeReadingMode rmode)
        {
            if ((readingMode == rmode) || (readingMode==GaugeReadingMode.Pausing)
                || (readingMode==GaugeReadingMode.Paused))
            {
                int consulationRate = 500;
                int quantumCounter = pollingRate / consulationRate;
                int lastPollingRate = pollingRate;
                do
                {
                    // Acknowledges a pause request from waitForPause, which is polling for Paused.
                    if (readingMode == GaugeReadingMode.Pausing)
                    {
                        pauseStarted = DateTime.Now;
                        readingMode = GaugeReadingMode.Paused;
                    }
                    Thread.Sleep(consulationRate);
                    if (lastPollingRate != pollingRate)
                    {
                        quantumCounter = pollingRate / consulationRate - quantumCounter;
                        lastPollingRate = pollingRate;
                    }
                    // Ends when the slices run out, on a switch to any mode other than rmode or
                    // the pause states (Stopping, Error, a new mode), on shutdown, or when a reset
                    // is flagged.
                    if ((--quantumCounter <= 0) || ((readingMode != rmode) && (readingMode != GaugeReadingMode.Pausing) && (readingMode!= GaugeReadingMode.Paused))
                        ||SerialCommPort.shutdown||resetFlag)
                        break;
                } while (true);
            }
            return true;
        }

        public virtual void downloadMemory()
        {
            
        }
        
        public virtual void readToolInfo()
        {
            readTool();
        }

        /// <summary>
        /// Ends any audit or calibration mode, then starts startReadTool on a new thread named from
        /// the model and port.
        /// </summary>
        public virtual void readTool()
        {  
            if ((readingMode == GaugeReadingMode.Audit) || (readingMode == GaugeReadingMode.Calibrate))
            {
                this.doneReading();
            }
            readingMode = GaugeReadingMode.StartInfo;
            reader = new Thread(new ThreadStart(this.startReadTool));
            reader.Name = string.Format("{0}-InfoMode: {1} {2}",modelType,port!=null?port.comString:"",port!=null?port.port:"");
            reader.Start();
        }

        /// <summary>
        /// Called from outside the reader thread while it is still alive, this wakes the reader
        /// through dataEvent and gives it 5 s to exit. After that it aborts the reader. Exceptions
        /// from the join or abort are swallowed. Callers check that reader is not null first.
        /// </summary>
        protected void checkTranistionThread()
        {
            if (!Thread.CurrentThread.Equals(reader) && reader.IsAlive)
            {
                this.dataEvent.Set();
                try
                {
                    if (!reader.Join(5000))
                    {
                        Logger.defaultLog.write_item(string.Format("{0} GaugeIO Transition",modelType), string.Format("{0} Stopping previous reader Thread", port != null ? port.port : ""));
                        reader.Abort();
                    }
                }
                catch (Exception)
                {
                }
            }

        }

        public virtual void setFequencyMode()
        {
        }

        /// <summary>
        /// Does nothing if calibration is already running or starting. Setting StartCalibration
        /// before stopping the old reader means a reader in waitToPoll sees its mode change and
        /// exits, so the join can finish without an abort.
        /// </summary>
        public virtual void setCalibrationMode()
        {
            if ((readingMode == GaugeReadingMode.Calibrate) || (readingMode == GaugeReadingMode.StartCalibration))
                return;
            this.clearErrors();
            readingMode = GaugeReadingMode.StartCalibration;
            if (reader != null)
                checkTranistionThread();
            reader = new Thread(new ThreadStart(this.startCalibrationMode));
            reader.Name = string.Format("{0}-CalMode:{1}",modelType,port!=null?port.comString:"QTA");
            reader.Start();
        }
        /// <summary>
        /// Follows the same pattern as setCalibrationMode, but existing errors are not cleared.
        /// </summary>
        public virtual void setAuditMode()
        {
            if ((readingMode == GaugeReadingMode.Audit) || (readingMode == GaugeReadingMode.StartAudit))
                return;
            readingMode = GaugeReadingMode.StartAudit;
            if (reader != null)
                checkTranistionThread();
            reader = new Thread(new ThreadStart(this.startAuditMode));
            reader.Name = string.Format("{0}-AudMode: {1}",modelType,port!=null?port.comString:"TCP");
            reader.Start();
        }
        public virtual void startFrequencyMode()
        {
        }

        public virtual void startCalibrationMode()
        {
        }

        public virtual void startAuditMode()
        {
        }

        public virtual void startReadTool()
        {
        }

        public virtual void startUploadConfig()
        {
        }

        public virtual void startGetConfig()
        {
        }

        /// <summary>
        /// Runs uploadFirmware on a separate thread; its return value is discarded, so the outcome
        /// reaches callers only as listener events.
        /// </summary>
        public virtual void beginUploadFirmware(string filename)
        {
            Thread uploadThread=new Thread(new ThreadStart(delegate()
            {
                this.uploadFirmware(filename);
                return;
            }));
            uploadThread.Name="BaseGaugeIO.beginUploadFirmware";
            uploadThread.Start();
        }

        /// <summary>
        /// Loads the whole file, cycles the port and sends byte 0x55 repeatedly until the reply
        /// contains "BEGIN TRANSFER". It then switches the port to binary, relays progress through
        /// serialPortUpdate during the XMODEM transfer, and restores text mode. Failures are
        /// reported as ERROR events, and the port is left closed.
        /// </summary>
        public virtual bool uploadFirmware(string filename)
        {
            bool success = false;
            byte[] fileData;
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(filename);
            Byte command = 0x55;
            int retryCount = this.waitXmodemRetry;
            string response = "";
            DateTime startTime = DateTime.Now;
            bool portOpen = false;
            try
            {
                using (System.IO.FileStream filereader = new System.IO.FileStream(filename, System.IO.FileMode.Open))
                {
                    System.IO.BinaryReader reader = new System.IO.BinaryReader(filereader);
                    fileData = reader.ReadBytes((int)fileInfo.Length);
                    if ((fileData == null) || (fileData.Length == 0))
                    {
                        portUpdate((int)GaugeIOEventType.ERROR, "Can't read file");
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                this.portUpdate((int)GaugeIOEventType.ERROR, string.Format("Can't read file {0}",e.Message));
                return false;
            }
            // Cycles the port before the handshake.
            this.port.close();
            this.port.open();
            this.portUpdate((int)GaugeIOEventType.UPLOAD_MESSAGE, "Begin Upload");

            // Each pass either waits for the port to open or runs one handshake round; it repeats
            // until the banner arrives, retries run out, or shutdown.
            do
            {
                if (this.port.isOpen())
                {
                    portOpen = true;
                    int counter = 60;
                    // Single-line ports get up to 60 sends one second apart, checking the
                    // accumulated reply after each, so one pass can last a minute.
                    if (port.isSingleLine)
                    {
                        while (counter-- > 0)
                        {
                            this.port.write(command);
                            Thread.Sleep(1000);
                            response += port.getAllLinesReceived().ToUpper();
                            if (response.Contains("BEGIN TRANSFER"))
                                break;
                        }
                    }
                    else
                    {
                        // Other ports get up to 60 sends 66 ms apart, stopping as soon as any data
                        // arrives, then a short wait and a read for the banner.
                        while (counter-- > 0)
                        {
                            this.port.write(command);
                            Thread.Sleep(66);
                            if (port.hasNewData())
                                break;
                        }

                        this.port.waitForInput(this.waitXModemInterval);
                        response += port.getAllLinesReceived().ToUpper();
                        if (response.Contains("BEGIN TRANSFER"))
                            break;
                        Thread.Sleep(waitBeginTransfer);
                        response += port.getAllLinesReceived().ToUpper();
                        // This break leaves the outer retry loop, so on this path the handshake
                        // gives up 10 s after the start even if retries remain.
                        if (DateTime.Now.Subtract(startTime).TotalSeconds > 10.0)
                            break;

                    }
                }
                else
                {
                    Thread.Sleep(100);
                    if (DateTime.Now.Subtract(startTime).TotalSeconds > 10.0)
                        break;
                    this.port.open();
                }
                if (response.Contains("BEGIN TRANSFER"))
                    break;
            } while ((--retryCount >= 0) && (!SerialCommPort.shutdown));
            if (response.Contains("BEGIN TRANSFER"))
            {

                // Binary mode and the progress relay are in effect only for the transfer.
                this.port.currentDataMode = SerialCommPort.DataMode.BinaryRead;
                this.port.listener += serialPortUpdate;
                try
                {
                    success = this.port.xmodemUpload(fileData, 0, fileData.Length);
                    this.port.currentDataMode = SerialCommPort.DataMode.TextLines;
                    this.port.listener -= serialPortUpdate;
                    if (success)
                        this.portUpdate((int)GaugeIOEventType.UPLOAD_COMPLETE, "Upload Complete");
                }
                catch(Exception)
                {
                    success = false;
                }
            }

            // Distinguishes a port that never opened, reporting the port error, from a gauge that
            // did not answer, including the raw reply received.
            if (!success)
            {
                success = false;
                string errMsg = "Upload failed. Gauge not responding.";
                if (!portOpen)
                    errMsg +=  string.Format(" Can't open port {0}. {1}. ",port.port,port.getError());
                else
                    errMsg += string.Format("COMM='{0}'  Received='{1}'",port.comString, response);
                this.portUpdate((int)GaugeIOEventType.ERROR, errMsg);
            }
            // Closes the port on success and on failure alike.
            this.port.close();
            return success;
        }
    }
}
