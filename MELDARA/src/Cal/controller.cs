using System;
using System.Collections.Generic;
using System.Threading;
using MELDARA.Common;

namespace MELDARA.Cal
{
    /// <summary>
    /// A pressure or temperature source, meter or relay from the Controllers table. The port comes
    /// from comm and config: a VISA resource (config "visa=..." or a comm holding "::"), Modbus RTU
    /// when isModbus, otherwise a serial port string such as "COM3,9600,N,8,1". Subclasses override
    /// the reading and set point methods; this class keeps the shared state machine.
    /// Set points go through nextPoint/nextPointRequest (a proxy): a caller asks, the polling
    /// thread sends with setNextPoint.
    /// </summary>
    public class Controller
    {
        // Controllers table
        public int controllerID;
        public string location = "", type = "", model = "", serialNumber = "", defaultComm = "", config = "";
        public string name = "", machineName = "";
        public bool enabled, readOnly, isModbus, tempControllerFlag;
        public double MinSetPoint, MaxSetPoint, minTolerance, maxTolerance, MaxRiseTime, MaxFallTime;
        public double minFailPointPercent, maxFailPointPercent, ambientPressOffset, multiplier = 1;
        public int addressofReading, addressofSetPoint, modbusAddress;
        public ControllerNIST nistInfo;

        // I/O
        public string comm = "";
        public string ioType = "";
        public string otherSettings = "";
        public int channel;
        public SerialCommPort commPort;
        public VisaPort visaPort;
        public ModBus modbus;
        /// <summary>Null keeps the port's own terminator: "\r" on serial, the VISA port's "\r\n".</summary>
        protected string lineTerminator;

        // reading state
        public double reading, prevReading, deltaReading, rawValue;
        public string readingStr = "", readingFmt = "", deltaReadingFmt = "", readingUnits = "";
        public DateTime dtReading = DateTime.MinValue;
        public bool usingCorrections;
        public CtrlCorrection correction;
        public bool cachingPoints = true, recordingPoints = true, boostHeaterStatus;
        /// <summary>Readings kept while cachingPoints is set, newest last, at most 100.</summary>
        public List<double> cache = new List<double>();

        // set point state
        public double setPoint, prevSetPoint, nextPoint;
        public string setPointFmt = "";
        public DateTime dtSetPoint = DateTime.MinValue, dtReachedPoint = DateTime.MinValue, dtFailPoint = DateTime.MinValue;
        public bool reachedPoint, nextPointRequest, resendSetPoint;

        public string lastError = "";

        public string ControllerName { get { return getName(); } }

        /// <summary>
        /// Takes the batch comm or the table's, clears reading and set point state and loads the
        /// correction in effect today, which turns usingCorrections on when one exists.
        /// </summary>
        public virtual void init()
        {
            if (string.IsNullOrEmpty(comm)) comm = defaultComm;
            reachedPoint = nextPointRequest = resendSetPoint = false;
            dtSetPoint = dtReachedPoint = dtFailPoint = DateTime.MinValue;
            clearError();
            if (correction == null && controllerID > 0)
            {
                correction = CtrlCorrection.getEffective(controllerID, DateTime.Now);
                usingCorrections = correction.ctrlCorrectionID > 0;
            }
        }

        /// <summary>
        /// config is "key=value;key=value" and is kept whole in otherSettings for subclasses. The keys
        /// read here are visa (the VISA resource) and channel.
        /// </summary>
        public virtual void parseConfig()
        {
            otherSettings = config ?? "";
            Parser p = new Parser();
            p.readMap(otherSettings, ";");
            string visa = p["visa"];
            if (!string.IsNullOrEmpty(visa)) ioType = visa;
            int ch = p.getMapInt("channel");
            if (ch > 0) channel = ch;
        }

        /// <summary>
        /// A record is "name,type,model,serial,comm,config" (the factory has already dropped a
        /// leading "key="). An empty record changes nothing.
        /// </summary>
        public virtual void parseRecord(string record)
        {
            if (string.IsNullOrEmpty(record)) return;
            string[] f = record.Split(new char[] { ',' }, 6);
            name = f[0].Trim();
            if (f.Length > 1) type = f[1].Trim();
            if (f.Length > 2) model = f[2].Trim();
            if (f.Length > 3) serialNumber = f[3].Trim();
            if (f.Length > 4) comm = defaultComm = f[4].Trim();
            if (f.Length > 5) config = f[5].Trim();
            parseConfig();
        }

        #region port
        public virtual bool open()
        {
            if (portOpen()) return true;
            string port = string.IsNullOrEmpty(comm) ? defaultComm : comm;
            if (ioType.Length == 0 && port.Contains("::")) ioType = port;
            bool ok;
            if (ioType.Length > 0 && !isModbus)
            {
                if (visaPort == null) visaPort = new VisaPort();
                visaPort.ioType = ioType;
                if (lineTerminator != null) visaPort.setLineTerminator(lineTerminator);
                ok = visaPort.open();
                if (!ok) setError(visaPort.getError());
                return ok;
            }
            if (port.Length == 0)
            {
                setError("No port configured");
                return false;
            }
            if (commPort == null || commPort.comString != port) commPort = new SerialCommPort(port);
            if (isModbus)
            {
                modbus = new ModBus(commPort);
                modbus.address = modbusAddress;
                modbus.open();
            }
            else
            {
                commPort.open();
            }
            ok = commPort.isOpen();
            if (!ok) setError(string.Format("Error opening {0} {1}", port, commPort.getError()));
            return ok;
        }

        public virtual bool isOpen()
        {
            return portOpen();
        }

        private bool portOpen()
        {
            if (visaPort != null && visaPort.isOpen()) return true;
            return commPort != null && commPort.isOpen();
        }

        public void close()
        {
            realclose();
        }

        public virtual void realclose()
        {
            if (visaPort != null) visaPort.realClose();
            if (commPort != null) commPort.close();
        }

        public void setLineTerminator(string lt)
        {
            lineTerminator = lt;
            if (visaPort != null) visaPort.setLineTerminator(lt);
        }

        private bool usingVisa()
        {
            return visaPort != null && visaPort.isOpen();
        }

        /// <summary>
        /// Sends a command that needs no reply. On Modbus the command is a register address, which is
        /// read into modbus.record.
        /// </summary>
        public bool sendCommand(string cmd)
        {
            if (isModbus && modbus != null)
                return modbus.sendCommand(ModbusBase.cmd_MBReadRegs, (short)int.Parse(cmd), 1);
            if (usingVisa()) return visaPort.SendCmd(cmd);
            if (commPort == null) return false;
            if (!commPort.isOpen()) commPort.open();
            commPort.write(cmd + (lineTerminator ?? "\r"));
            return !commPort.hasError();
        }

        /// <summary>
        /// Sends a query whose reply is read later; VISA counts it as an expected reply.
        /// </summary>
        public void sendString(string cmd)
        {
            if (usingVisa()) visaPort.sendString(cmd);
            else sendCommand(cmd);
        }

        /// <summary>
        /// Returns "" when nothing arrives. VISA takes a queued reply first, then reads once.
        /// </summary>
        public string readLine()
        {
            string s = "";
            if (usingVisa())
            {
                s = visaPort.getLine();
                if (s.Length == 0) s = visaPort.GetData() ?? "";
            }
            else if (commPort != null)
            {
                s = commPort.readLine() ?? "";
            }
            return s.Trim('\r', '\n');
        }

        public string readLine(int ms)
        {
            if (usingVisa() || commPort == null) return readLine();
            return (commPort.readLine(ms) ?? "").Trim('\r', '\n');
        }

        public string getLine()
        {
            if (usingVisa()) return visaPort.getLine();
            return commPort == null ? "" : commPort.getLine();
        }

        public bool hasNewData()
        {
            if (usingVisa()) return visaPort.hasNewData();
            return commPort != null && commPort.hasNewData();
        }

        public void clearBuffer()
        {
            if (visaPort != null) visaPort.clearBuffer();
            if (commPort != null) commPort.clearBuffer();
        }

        public void clearBinary()
        {
            if (commPort != null) commPort.binaryClear();
        }

        public void waitForQuiet(int ms)
        {
            if (commPort != null && commPort.isOpen()) commPort.waitForQuiet(ms);
            else Thread.Sleep(ms);
        }
        #endregion

        #region readings
        /// <summary>
        /// A plain controller (relay, hi-pot) only takes a number from a line the device has sent.
        /// </summary>
        public virtual void getReading()
        {
            if (isManual() || !open()) return;
            if (!hasNewData()) return;
            readingStr = readLine();
            try
            {
                prevReading = reading;
                rawValue = reading = getNumber(readingStr);
                if (usingCorrections) reading = correction.getCorrectedValue(rawValue);
                deltaReading = reading - prevReading;
                dtReading = DateTime.Now;
                readingFmt = string.Format("{0:F2} {1}", reading, readingUnits);
                deltaReadingFmt = string.Format("{0:F2} {1}", deltaReading, readingUnits);
                cacheReading();
                clearError();
            }
            catch (Exception ex)
            {
                setError(string.Format("Error reading '{0}' {1}", readingStr, ex.Message));
            }
        }

        public virtual string getLastReading()
        {
            lock (readingFmt)
            {
                return readingFmt;
            }
        }

        public void cacheReading()
        {
            if (cachingPoints)
            {
                lock (cache)
                {
                    cache.Add(reading);
                    if (cache.Count > 100) cache.RemoveAt(0);
                }
            }
            if (recordingPoints)
                Logger.defaultLog.write_item(getName(), string.Format("Reading {0}", readingFmt));
        }

        /// <summary>
        /// The number at the front of a reply once any leading text is skipped: "R, 100.5 psi" gives
        /// 100.5.
        /// </summary>
        public double getNumber(string s)
        {
            s = s.Trim();
            int i = 0;
            while (i < s.Length && !char.IsDigit(s[i]) && s[i] != '-' && s[i] != '+' && s[i] != '.') i++;
            return Parser.splitNextNumber(s.Substring(i));
        }
        #endregion

        #region set points
        /// <summary>
        /// Records the new point; devices that take a set point override this and send it.
        /// </summary>
        public virtual void setNextPoint(double val)
        {
            prevSetPoint = setPoint;
            setPoint = val;
            dtSetPoint = DateTime.Now;
            reachedPoint = false;
            setPointFmt = string.Format("{0:F2} {1}", setPoint, readingUnits);
            if (val == nextPoint) nextPointRequest = false;
            resendSetPoint = false;
        }

        /// <summary>
        /// Asks for val through the proxy when it is not the point already set.
        /// </summary>
        public virtual void checkSetPoint(double val)
        {
            if (dtSetPoint == DateTime.MinValue || setPoint != val)
            {
                nextPoint = val;
                nextPointRequest = true;
            }
        }

        public virtual string getSetPoint()
        {
            return setPointFmt;
        }

        public virtual bool stillAtSetPoint()
        {
            return dtSetPoint == DateTime.MinValue || atThisPoint(setPoint);
        }

        public virtual bool atThisPoint(double value)
        {
            return reading >= value - minTolerance && reading <= value + maxTolerance;
        }

        public virtual bool isSetPointReached()
        {
            if (!reachedPoint && dtSetPoint != DateTime.MinValue && atThisPoint(setPoint))
            {
                reachedPoint = true;
                dtReachedPoint = DateTime.Now;
            }
            return reachedPoint || dtSetPoint == DateTime.MinValue;
        }

        /// <summary>
        /// True once MaxRiseTime (rising) or MaxFallTime minutes pass without reaching the point; with
        /// resendSetPoint the point is sent again instead.
        /// </summary>
        public virtual bool isSetPointWaitExceeded()
        {
            if (dtSetPoint == DateTime.MinValue || dtReachedPoint > dtSetPoint) return false;
            double maxTime = setPoint > reading ? MaxRiseTime : MaxFallTime;
            if (maxTime <= 0 || DateTime.Now.Subtract(dtSetPoint).TotalMinutes <= maxTime) return false;
            if (resendSetPoint)
            {
                setNextPoint(setPoint);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fails when the reading stays outside setPoint ± the fail percentages for 3 minutes; the
        /// first reading out of the band only starts the clock.
        /// </summary>
        public virtual bool hasSetPointFailed()
        {
            if (dtSetPoint == DateTime.MinValue) return false;
            double minVal = setPoint - Math.Abs(setPoint) * minFailPointPercent;
            double maxVal = setPoint + Math.Abs(setPoint) * maxFailPointPercent;
            if (reading >= minVal && reading <= maxVal) return false;
            if (dtFailPoint < dtReachedPoint || dtFailPoint == DateTime.MinValue)
            {
                dtFailPoint = DateTime.Now;
                return false;
            }
            return DateTime.Now.Subtract(dtFailPoint).TotalMinutes >= 3;
        }
        #endregion

        public virtual bool isTempController()
        {
            return tempControllerFlag;
        }

        public bool isManual()
        {
            return "MANUAL".Equals(model, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The Name column, or model-serial when it is empty (the form getFromName splits).
        /// </summary>
        public string getName()
        {
            if (!string.IsNullOrEmpty(name)) return name;
            return string.Format("{0}-{1}", model, serialNumber);
        }

        public string getDisplayName()
        {
            return getName();
        }

        #region errors
        public void setError(string msg)
        {
            lastError = msg ?? "";
            Logger.defaultLog.write_item(getName(), lastError);
        }

        public void clearError()
        {
            lastError = "";
        }

        public bool hasError()
        {
            return !string.IsNullOrEmpty(lastError);
        }
        #endregion
    }
}
