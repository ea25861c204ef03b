/*
 * Drives a pressure controller over the base Controller's instrument link, using one of two
 * command sets: SCPI-style strings for models whose name contains "DH" or "DWT", and short query
 * strings for all others. A new target goes through setPress, or through ventPressure when the
 * target is 14.7. setPress writes the value, reads it back with readSetPressNoClose to confirm it
 * and stamps dtSetPoint. readPress polls the instrument, parses the reply, updates reading and
 * latches reachedPoint once the reading is inside the tolerance band. The overrides that report
 * setpoint state compare reading, setPoint and the dtSetPoint, dtReachedPoint, dtVentSent,
 * dtVented and dtFailPoint timestamps. init must run first, because it calls setCommands, and the
 * command fields are null until then.
 */
using MELDARA.Common;
using System;
using System.Linq;
using System.Text;
using System.Threading;

namespace MELDARA.Cal
{
    public class PressController : Controller
    {
        /// <summary>
        /// Stamped when a vent command is sent. isVenting and hasSetPointFailed compare it with
        /// dtVented, and a send time later than the confirm time means a vent is still pending.
        /// Both fields start at MinValue, so no vent is pending at first.
        /// </summary>
        private DateTime dtVentSent = DateTime.MinValue;

        private DateTime dtVented = DateTime.MinValue;
        /// <summary>
        /// Sentinel setpoint meaning "vent to atmosphere". Any setpoint exactly equal to it goes to
        /// ventPressure and is judged by vent status, not by the tolerance band. The comparisons
        /// are exact double equality.
        /// </summary>
        public const double ventPressureConst = 14.7;
        public bool hasSetRange;
        /// <summary>
        /// Last trimmed reply to the reservoir query. isReservoirLevelOK is true only for "1", so
        /// the initial "1" reads as OK until reservoirCheck runs, and reservoirCheck empties it
        /// first.
        /// </summary>
        public string resLevel = "1";
        /// <summary>
        /// Command set for models that do not match "DH" or "DWT". setCommands copies either this
        /// set or the DWT_ set into the instance fields below.
        /// </summary>
        private static string PCPH_VENT = "VENT=1";
        private static string PCPH_VENTQUERY = "VENT?";
        private static string PCPH_RESLEV = "RESLEV?";
        private static string PCPH_READPRESS = "QPRR?";
        private static string PCPH_SETPRESS = "PS";
        private static string PCPH_TARGETPRESS = "TP?";
        private static string PCPH_STAT = "STAT?";

        /// <summary>
        /// Command set chosen when the model contains "DH" or "DWT". readPress, setPress and
        /// resetPress also send several DWT strings literally rather than through the instance
        /// fields.
        /// </summary>
        private static string DWT_VENT = "SYStem:PRESSure:STATus 1";
        private static string DWT_VENTQUERY = "SYStem:PRESSure:STATus?";
        private static string DWT_RESLEV = "SENS:TANKLEVEL?";
        private static string DWT_READPRESS = "SENS:PRESS:DATA?";
        private static string DWT_SETPRESS = "SOURce:ORDer:DATA";
        private static string DWT_TARGETPRESS = "SOURce:ORDer:DATA?";
        private static string DWT_STAT = "SYStem:GENeration:STATus?";
        /// <summary>
        /// vented short-circuits isVented. ventSent stops ventPressure(false) from resending the
        /// vent command on every status poll. setPress clears both before handling any new target.
        /// </summary>
        public bool vented;
        public bool ventSent;
        private string ventCommand;
        private string ventQuery;
        private string resLevelQuery;
        private string pressureQuery;
        private string setPressureCommand;
        private string setPressureQuery;
        private string statusQuery;
        /// <summary>
        /// Set to true only by setCommands. It selects the DWT branches for timeouts, remote/local
        /// mode, delays and reply parsing.
        /// </summary>
        public bool isDWT;
        public DateTime dtResetPoint;
        /// <summary>
        /// Returns a DWT unit to local mode. open hands it to the port, and realclose sends it
        /// while the link is still open.
        /// </summary>
        private static string systemLocalCommand = "SYS:MODE LOC";
        /// <summary>
        /// After the base open succeeds, a DWT unit gets a 5000 timeout on its port and is switched
        /// to remote mode. Non-DWT units get no extra setup.
        /// </summary>
        public override bool open()
        {
            var retVal = base.open();
            if (retVal)
            {
                if (isDWT)
                {
                    if (this.visaPort != null)
                    {
                        this.visaPort.setTimeout(5000);
                    }
                    this.sendCommand("SYS:MODE REM");
                    this.visaPort.systemLocalCommand = PressController.systemLocalCommand;
                }
            }
            return retVal;
        }
        /// <summary>
        /// On a DWT the local-mode command is sent and the VISA timeout attribute set to 0 while
        /// the port is still open, before base.realclose tears the link down.
        /// </summary>
        public override void realclose()
        {
            if (this.isOpen())
            {
                if (isDWT)
                {
                    this.sendCommand(PressController.systemLocalCommand);
                    visa32.viSetAttribute(this.visaPort.vi, visa32.VI_ATTR_TMO_VALUE, 0);
                }
            }
            base.realclose();
        }
        /// <summary>
        /// The ±2 psi band is used by stillAtSetPoint, atThisPoint and readPress. The 10% fail band
        /// is used by hasSetPointFailed. Command strings are chosen before base.init runs.
        /// </summary>
        public override void init()
        {
            this.minTolerance = 2.0;
            this.maxTolerance = 2.0;
            this.readingUnits = "psi";
            this.maxFailPointPercent = .10;
            this.minFailPointPercent = .10;
            this.setCommands();
            base.init();
        }
        /// <summary>
        /// The match is a case-sensitive substring test, so any model containing "DH" or "DWT" gets
        /// the SCPI set and a CRLF line terminator. A null model, or any other model, falls through
        /// to the default set.
        /// </summary>
        public void setCommands()
        {
            if (this.model != null)
            {
                if (model.Contains("DH") || model.Contains("DWT"))
                {
                    this.ventCommand = DWT_VENT;
                    this.ventQuery = DWT_VENTQUERY;
                    this.resLevelQuery = DWT_RESLEV;
                    this.pressureQuery = DWT_READPRESS;
                    this.setPressureCommand = DWT_SETPRESS;
                    this.setPressureQuery = DWT_TARGETPRESS;
                    this.statusQuery = DWT_STAT;
                    this.isDWT = true;
                    this.setLineTerminator("\r\n");
                    return;
                }
            }
            this.ventCommand = PCPH_VENT;
            this.ventQuery = PCPH_VENTQUERY;
            this.resLevelQuery = PCPH_RESLEV;
            this.pressureQuery = PCPH_READPRESS;
            this.setPressureCommand = PCPH_SETPRESS;
            this.setPressureQuery = PCPH_TARGETPRESS;
            this.statusQuery = PCPH_STAT;
        }
        /// <summary>
        /// For the vent setpoint the answer is true only when vented, and isVented may query the
        /// device. Otherwise the band is inclusive: setPoint 100 with tolerance 2 accepts readings
        /// 98 to 102.
        /// </summary>
        public override bool stillAtSetPoint()
        {
            if (this.setPoint == PressController.ventPressureConst)
            {
                if (this.isVented())
                    return true;
            }
            else
            {
                double minVal = this.setPoint - this.minTolerance;
                double maxVal = this.setPoint + this.maxTolerance;

                if (this.reading >= minVal && this.reading <= maxVal)
                {
                    return true;
                }
                //this is new, only for last point, we may not have a setpoint, thus if we are readonly and no setpoint we can assume we are just measuring and therefore we are at setpoint.
                if (this.dtSetPoint == DateTime.MinValue)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Same inclusive ±tolerance test around an arbitrary value. For value 50, a reading of
        /// 51.9 is true and 52.1 is false. A value of 14.7 is judged by vent status instead.
        /// </summary>
        public override bool atThisPoint(double value)
        {
            if (value == PressController.ventPressureConst)
            {
                if (this.isVented())
                    return true;
                else
                    return false;
            }

            double minVal = value - minTolerance;
            double maxVal = value + maxTolerance;

            if (this.reading >= minVal && this.reading <= maxVal)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True from the moment a vent command is stamped until a later confirmation stamps
        /// dtVented.
        /// </summary>
        public bool isVenting()
        {
            if (dtVentSent > dtVented)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Uses the cached flag when set. Otherwise it polls vent status through
        /// ventPressure(false), which resends the vent command only if none was sent since the last
        /// setPress.
        /// </summary>
        private bool isVented()
        {
            if (this.vented)
            {
                return true;
            }
            return this.ventPressure(false);
        }
        /// <summary>
        /// Sends the vent command when forced or not yet sent, then polls status up to maxtries
        /// times. Returns whether venting was confirmed, sets or clears the error to match, and
        /// opens and closes the port itself.
        /// </summary>
        private bool ventPressure(bool forceVentSent)
        {
            string retStr = "";//=1 is working.
            int retries = 0;
            bool parsed = false;
            int maxtries = 20;
            this.open();
            try
            {
                if (forceVentSent || this.ventSent == false)
                {
                    Logger.defaultLog.write_item(this.getName(), "Venting Pressure");
                    if (isDWT)
                    {
                        sendCommand(ventCommand);
                        // DWT units get a 5 s pause after the vent command before polling begins.
                        Thread.Sleep(5000);
                    }
                    else
                    {
                        this.sendCommand(ventCommand);
                    }
                    // dtSetPoint is restamped here, so the wait timers in isSetPointWaitExceeded
                    // start from the vent. The old target is kept in prevSetPoint, and
                    // reachedPoint is cleared until confirmation.
                    this.dtVentSent = DateTime.Now;
                    this.dtSetPoint = DateTime.Now;
                    this.prevSetPoint = this.setPoint;
                    this.setPoint = PressController.ventPressureConst;
                    this.ventSent = true;
                    this.setPointFmt = "Venting";
                    this.reachedPoint = false;
                }
                Logger.defaultLog.write_item(this.getName(), "Venting Pressure Query");
                do
                {
                    this.sendString(this.ventQuery);
                    retStr = this.readLine();
                    Logger.defaultLog.write_item(this.getName(), string.Format("Vent Query Try #{0} Returned {1}", retries, retStr));
                    // On a DWT the stored reading is checked first: anything below 16 psi (near
                    // atmosphere, e.g. 14.9) confirms the vent at once, without judging the status
                    // reply.
                    if (this.isDWT)
                    {
                        if (this.reading < 16.0)
                        {
                            this.dtVented = DateTime.Now;
                            this.dtReachedPoint = DateTime.Now;
                            this.setPointFmt = "Vented";
                            parsed = true;
                            this.reachedPoint = true;
                            this.vented = true;
                            break;
                        }
                        else
                        {
                            // When the reply has no '0', a fresh pressure is read, and a drop of
                            // more than 20 from the previous reading counts as vented. For
                            // example, 150 falling to 15 is a drop of 135, which confirms.
                            if (!retStr.Contains("0"))
                            {
                                this.readPress();
                                if (this.prevReading - this.reading > 20)
                                {
                                    this.dtVented = DateTime.Now;
                                    this.dtReachedPoint = DateTime.Now;
                                    this.setPointFmt = "Vented";
                                    parsed = true;
                                    this.reachedPoint = true;
                                    this.vented = true;
                                    break;
                                }
                                else
                                {
                                    Logger.defaultLog.write_item(this.getName(), string.Format("Vent didn't actually happen Previous:{0} Current:{1} Returned {2}", this.prevReading, this.reading, retStr));
                                }
                            }
                            // Still not vented, so the command is resent with another 5 s wait.
                            // Across 20 tries a DWT vent check can therefore take well over 100 s.
                            if (!vented)
                            {
                                sendCommand(ventCommand);
                                Thread.Sleep(5000);
                            }
                        }
                    }
                    else
                    {
                        if (isDWT == false)
                        {
                            // A non-DWT unit confirms with a reply containing "=1" or exactly "1".
                            // Any other reply waits 1 s before the next query.
                            if (retStr.Contains("=1") || retStr.Equals("1"))
                            {
                                this.dtVented = DateTime.Now;
                                this.dtReachedPoint = DateTime.Now;
                                this.setPointFmt = "Vented";
                                parsed = true;
                                this.reachedPoint = true;
                                this.vented = true;
                                break;
                            }
                        }
                        Thread.Sleep(1000);
                    }
                    retries++;
                }
                while (!this.vented && retries < maxtries);
            }
            catch (Exception ex)
            {
                Logger.defaultLog.write_item(getName(), string.Format("Error Venting Pressure. Query ='{0}' Exception '{1}'", this.ventQuery, ex.Message));
            }

            Logger.defaultLog.write_item(this.getName(), "Venting Pressure Confirmation Check");
            if (parsed)
            {
                Logger.defaultLog.write_item(this.getName(), string.Format("Venting Pressure Confirmed. Received '{0}'", retStr));
                this.clearError();
                this.vented = true;
            }
            else
            {
                this.setError(string.Format("Venting Pressure Not Confirmed. Received '{0}'", retStr));
            }
            // Runs only when the loop stopped early after more than one query. Replies still
            // queued from earlier queries are read off so the next command does not read a stale
            // line.
            if (retries < maxtries)
            {
                if (retries > 1)
                {
                    while (this.hasNewData())
                    {
                        retStr = this.readLine();
                    }
                }
            }
            this.close();
            return parsed;
        }
        /// <summary>
        /// Forces the vent command out even if one was already sent. setPress uses this path for
        /// the 14.7 target.
        /// </summary>
        public void ventPressure()
        {
            this.ventPressure(true);
            return;
        }
        /// <summary>
        /// Sends up to 3 queries, 100 ms apart, and accepts only "1" or "0". The buffer is cleared
        /// before and after. On failure resLevel keeps the last reply, so isReservoirLevelOK is
        /// false. This method does not open or close the port.
        /// </summary>
        public void reservoirCheck()
        {
            int retries = 0;
            bool parsed = false;
            this.clearBuffer();
            this.resLevel = "";
            do
            {
                this.sendString(this.resLevelQuery);
                this.resLevel = this.readLine().Trim();
                if (this.resLevel.Equals("1") || this.resLevel.Equals("0"))
                {
                    parsed = true;
                }
                else
                {
                    Thread.Sleep(100);
                }
                retries++;
            }
            while (!parsed && retries < 3);
            this.clearBuffer();
            if (!parsed)
            {
                this.setError(string.Format("Error Reading Reservoir Level Did not Receive 0 or 1,  received='{0}'", resLevel));
            }
        }
        /// <summary>
        /// Returns the current reading. If the port cannot be opened, the previous reading comes
        /// back unchanged. Each call makes up to 3 query attempts.
        /// </summary>
        public virtual double readPress()
        {
            try
            {
                if (this.open() == false)
                {
                    return this.reading;
                }
                this.clearBuffer();
                string strTmp;
                int retries = 0;
                bool parsed = false;
                #region DWT STUFF
                //Added the do/while, this queries the DWT 3 times in search of a valid reading
                do
                {
                    // A DWT is switched to OUTPUT, given 1 s, then queried. For a vent or zero
                    // target with an output below 100, the barometer function is read instead.
                    // Otherwise the output query is repeated, so an attempt can query twice.
                    if (isDWT)//if there is an issue reading dont kill other readings.
                    {
                        sendString("SENSE:PRESSure:Function OUTPUT");
                        Thread.Sleep(1000);
                        sendString("SENS:PRESS:DATA?");
                        readingStr = strTmp = readLine(500);
                        if (this.setPoint == PressController.ventPressureConst || this.setPoint == 0)
                        {
                            double outputVal;
                            if (Double.TryParse(readingStr, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out outputVal) && outputVal < 100)
                            {
                                sendString("SENSE:PRESSure:Function BAROMETER");
                                Thread.Sleep(1000);
                                sendString("SENS:PRESS:DATA?");
                                readingStr = strTmp = readLine(500);
                                double bpress = 0;
                                Double.TryParse(readingStr, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out bpress);
                                // Scales the barometer value by the psi-per-hectopascal factor so
                                // it matches readingUnits. strTmp keeps the raw barometer text
                                // while readingStr holds the converted number.
                                bpress = bpress * 0.0145037738;//convert pumpa
                                readingStr = bpress.ToString();
                            }
                            else
                            {
                                sendString("SENSE:PRESSure:Function OUTPUT");
                                Thread.Sleep(1000);
                                sendString("SENS:PRESS:DATA?");
                                readingStr = strTmp = readLine(500);
                            }
                        }
                        else
                        {
                            sendString("SENSE:PRESSure:Function OUTPUT");
                            Thread.Sleep(1000);
                            sendString("SENS:PRESS:DATA?");
                            readingStr = strTmp = readLine(500);
                        }
                    }
                    else
                    {
                        this.sendString(this.pressureQuery);
                        readingStr = strTmp = this.readLine(500);
                    }
                    // A non-DWT reply must start with "R," or "NR,". A DWT reply must parse to a
                    // number above 0, so a zero or negative reading counts as a failed attempt and
                    // is retried.
                    if (isDWT == false)
                    {
                        if (readingStr.StartsWith("R,") || readingStr.StartsWith("NR,"))
                        {
                            parsed = true;
                        }
                    }
                    else
                    {
                        if (readingStr.Length > 0)
                        {
                            double dwtVal;
                            if (Double.TryParse(readingStr, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out dwtVal) && dwtVal > 0)
                                parsed = true;
                        }
                    }
                    retries++;
                }
                while (!parsed && retries < 3);

                // For each attempt after the first, one more line is read with a 250 ms timeout;
                // for example, 3 attempts lead to 2 extra reads. A late valid line is adopted. For
                // a DWT any non-empty line is accepted here without a number check.
                if (!parsed || !isDWT)
                {
                    while (retries > 1)//clear out junk in buffer if any,don't want multiple readings queued up.
                    {
                        strTmp = this.readLine(250);
                        if (parsed == false && strTmp.Length > 0)
                        {
                            if (isDWT || strTmp.StartsWith("R,") || strTmp.StartsWith("NR,"))
                            {
                                parsed = true;
                                readingStr = strTmp;
                            }
                        }
                        retries--;
                    }
                }
                if (parsed == false)
                {
                    if (!isDWT)
                    {
                        this.setError(string.Format("Error Reading Pressure Did not Receive 'R,###' or 'NR,###',  received='{0}'", strTmp));
                    }
                    else
                    {
                        this.setError(string.Format("Error Reading DWT Pressure did not receive anything '{0}'", strTmp));
                    }
                }
                if (parsed)
                {
                    this.clearError();
                    string valStr;
                    // For non-DWT replies the value is the second comma field, cut at its first
                    // space, then trimmed. For example, "R,12.34 psi" yields "12.34".
                    if (!isDWT)
                    {
                        Parser cLine = new Parser();
                        cLine.splitLine(readingStr, ",");
                        valStr = cLine[1];
                        cLine.splitLine(valStr, " ");
                        valStr = cLine[0].Trim();
                    }
                    else
                        valStr = readingStr.Trim();
                    this.lastError = "";//redundant.
                    try
                    {
                        if (valStr.Length > 0)
                        {
                            // prevReading feeds deltaReading and the vent drop test in
                            // ventPressure.
                            this.prevReading = this.reading;
                            this.reading = getNumber(valStr);
                            this.deltaReading = this.reading - this.prevReading;
                            this.dtReading = DateTime.Now;
                            lock (readingFmt)
                            {
                                readingFmt = string.Format("{0:F2} {1}", reading, readingUnits);
                            }
                            deltaReadingFmt = string.Format("{0:F2} {1}", this.deltaReading, this.readingUnits);
                            // reachedPoint latches the first time a reading lands inside the band,
                            // stamping dtReachedPoint. It stays true until setPress or
                            // ventPressure clears it.
                            if (this.reachedPoint == false)
                            {
                                double minVal = this.setPoint - this.minTolerance;
                                double maxVal = this.setPoint + this.maxTolerance;
                                if (this.reading >= minVal && this.reading <= maxVal)
                                {
                                    this.reachedPoint = true;
                                    this.dtReachedPoint = DateTime.Now;
                                }
                            }
                            this.cacheReading();
                        }
                        this.clearError();
                    }
                    catch (Exception e)
                    {
                        this.setError(string.Format("Exception Reading Pressure response '{0}' {1}",strTmp, e.Message));
                    }
                }
                this.close();
                #endregion
            }
            catch (Exception ag)
            {
                this.setError(string.Format("Exception Reading Pressure {0}", ag.Message));
            }

            return this.reading;
        }
        public bool isReservoirLevelOK()
        {
            return this.resLevel.Equals("1");
        }
        //Proxy pattern see controller.cs
        public override void setNextPoint(double val)
        {
            this.setPress(val);
            if (val == this.nextPoint)
            {
                this.nextPointRequest = false;
            }
            this.resendSetPoint = false;
        }
        /// <summary>
        /// For the vent setpoint a confirmed vent is enough. An unconfirmed vent falls through to
        /// reachedPoint, which ventPressure cleared. A controller that never had a set time reports
        /// reached.
        /// </summary>
        public override bool isSetPointReached()
        {
            if (this.setPoint == PressController.ventPressureConst)
            {
                if (this.isVented())
                {
                    return true;
                }
            }
            if (this.reachedPoint || this.dtSetPoint == DateTime.MinValue)
            {
                return true;
            }
            return false;
        }
        //setpoint exceeds the max riost rate over the max rise time; or the reading shows no movement towards set point? no, this is handled with resendsetpoint;
        public override bool isSetPointWaitExceeded()
        {
            if (this.dtReachedPoint > this.dtSetPoint)
            {
                return false;
            }
            if (this.setPoint > 0)
            {
                if (this.setPoint == PressController.ventPressureConst)
                {
                    if (this.isVented())
                        return false;
                }
                // The limit in minutes depends on direction: MaxRiseTime when the reading is below
                // target, MaxFallTime otherwise, and 10 if that value is not positive. For
                // example, a target of 500, a reading of 200 and MaxRiseTime 10 time out after
                // more than 10 minutes.
                TimeSpan diffTS = DateTime.Now.Subtract(this.dtSetPoint);
                double maxTime = 10;
                if (this.setPoint > this.reading)
                {
                    maxTime = this.MaxRiseTime;
                }
                else
                {
                    maxTime = this.MaxFallTime;
                }
                if (maxTime <= 0)
                {
                    maxTime = 10;
                }
                if (diffTS.TotalMinutes > maxTime)
                {
                    //HighPressRising machine measuring to alot and waiting forever.
                    //write to log
                    Logger.writeItem("PressController.isSetPointWaitExceeded", string.Format("Total Minutes past maxtime '{0}',MaxRiseTime '{1}', MaxFallTime '{2}',Previous SetPoint '{3}', Reading {4}", maxTime, MaxRiseTime, MaxFallTime, prevSetPoint, reading));
                    // If a resend is requested, the target is written again through setNextPoint.
                    // On confirmation setPress restamps dtSetPoint and the wait restarts;
                    // setNextPoint also clears resendSetPoint.
                    if (this.resendSetPoint)
                    {
                        Logger.writeItem("PressController.isSetPointWaitExceeded", string.Format("Resending setpoint of {0} Last Reading: {1}", this.setPoint, this.reading));
                        this.setNextPoint(this.setPoint);
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Rewrites the current target without touching prevSetPoint, dtSetPoint, reachedPoint or
        /// the vent flags; it stamps dtResetPoint instead. The DWT pauses are shorter than in
        /// setPress. A read-only controller only records the value.
        /// </summary>
        public virtual void resetPress(double resetPoint)
        {
            if (this.readOnly)
            {
                this.setPoint = resetPoint;
                this.dtResetPoint = DateTime.Now;
                this.setPointFmt = string.Format("{0:F2} {1}", this.setPoint, this.readingUnits);
                Logger.defaultLog.write_item(this.getName(), string.Format("Readonly Controller will wait for Pressure Point {0} Cant reset", this.setPoint));
                return;
            }
            if (this.open() == false)
            {
                return;
            }
            this.clearBuffer();
            Logger.defaultLog.write_item(this.getName(), string.Format("Resetting Press Point {0} ", resetPoint));
            bool good = false;
            int retries = 0;
            do
            {
                if (this.isDWT)
                {
                    this.sendString("SOURce:ORDer:FUNCtion PRES");
                    Thread.Sleep(100);
                    this.sendString("SOURce:ORDer:DATA " + String.Format("{0:F2}", resetPoint));
                    Thread.Sleep(4000);
                    this.sendString("SYS:GEN:STAT 1");
                }
                else
                {
                    this.sendString(this.setPressureCommand + " " + String.Format("{0:F2}", resetPoint));
                }
                //Monarch 6100 was successful, monarch 7500/7700 was not
                if (this.readSetPressNoClose() == resetPoint)
                {
                    good = true;
                }
                Thread.Sleep(100);
                if (good)
                {
                    break;
                }
            }
            while (++retries < 3);
            if (good)
            {
                this.setPoint = resetPoint;
                this.setPointFmt = string.Format("{0} {1}", this.setPoint, this.readingUnits);
                this.dtResetPoint = DateTime.Now;
                Logger.defaultLog.write_item(this.getName(), string.Format("Reset Confirmed Press Point {0}", this.setPointFmt));
                this.clearError();
            }
            else
            {
                this.setError(string.Format("Reset Not Confirmed Press Point {0}", resetPoint));
            }
            this.close();
        }
        /// <summary>
        /// A read-only controller only records the new target and its time. Otherwise reachedPoint
        /// and both vent flags are cleared first, so they are reset even if the write below is not
        /// confirmed.
        /// </summary>
        public virtual void setPress(double newSetPoint)
        {
            if (this.readOnly)
            {
                this.prevSetPoint = this.setPoint;
                this.setPoint = newSetPoint;
                this.setPointFmt = string.Format("{0:F2} {1}", this.setPoint, this.readingUnits);
                this.dtSetPoint = DateTime.Now;
                Logger.defaultLog.write_item(this.getName(), string.Format("Readonly Controller will wait for Pressure Point {0}", this.setPoint));
                return;
            }
            this.reachedPoint = false;
            this.vented = false;
            this.ventSent = false;
            // 14.7 is handled as a vent rather than written as a pressure target.
            if (newSetPoint == ventPressureConst)
            {
                this.ventPressure();
                return;
            }
            if (this.open() == false)
            {
                return;
            }
            this.clearBuffer();
            Logger.defaultLog.write_item(this.getName(), string.Format("Setting Press Point {0} ", newSetPoint));
            bool good = false;
            int retries = 0;
            do
            {
                // Each DWT attempt waits at least 40 s (5, 30 and 5 s), so three unconfirmed
                // attempts take over two minutes.
                if (this.isDWT)
                {
                    this.sendString("SOURce:ORDer:FUNCtion PRES");
                    Thread.Sleep(5000);
                    this.sendString("SOURce:ORDer:DATA " + String.Format("{0:F2}", newSetPoint));
                    Thread.Sleep(30000);
                    this.sendString("SYS:GEN:STAT 1");
                    Thread.Sleep(5000);
                }
                else
                {
                    this.sendString(this.setPressureCommand + " " + String.Format("{0:F2}", newSetPoint));
                }
                //Monarch 6100 was successful, monarch 7500/7700 was not
                if (this.readSetPressNoClose() == newSetPoint)
                {
                    good = true;
                }
                Thread.Sleep(100);
                if (good)
                {
                    break;
                }
            }
            while (++retries < 3);
            // On success the old target moves to prevSetPoint and dtSetPoint starts the wait
            // timers. On failure setPoint stays as it was and only the error is set.
            if (good)
            {
                this.prevSetPoint = this.setPoint;
                this.setPoint = newSetPoint;
                this.setPointFmt = string.Format("{0} {1}", this.setPoint, this.readingUnits);
                this.dtSetPoint = DateTime.Now;
                Logger.defaultLog.write_item(this.getName(), string.Format("Confirmed Press Point {0}", this.setPointFmt));
                this.clearError();
            }
            else
            {
                this.setError(string.Format("Not Confirmed Press Point {0}", newSetPoint));
            }
            this.close();
        }
        /// <summary>
        /// An unconfirmed vent fails once it has been pending for more than 15 minutes. Other
        /// targets fail when the reading stays outside ±10% of setPoint.
        /// </summary>
        public override bool hasSetPointFailed()
        {
            if (this.setPoint == PressController.ventPressureConst)
            {
                if (this.isVented())
                {
                    return false;
                }
                if (this.dtVentSent > this.dtVented)
                {
                    TimeSpan ts = DateTime.Now.Subtract(this.dtVentSent);
                    if (ts.TotalMinutes > 15)
                    {
                        return true;
                    }
                    return false;
                }
            }
            // Outside the band means at or above max, or below min. For setPoint 200 that is
            // readings of 220 or more, or below 180.
            double minVal = this.setPoint - this.setPoint * this.minFailPointPercent;
            double maxVal = this.setPoint + this.setPoint * this.maxFailPointPercent;
            if (this.reading >= maxVal || this.reading < minVal)
            {
                // The first out-of-band call after the point was reached, or with neither time
                // set, only starts the fail timer. Failure is reported when a later out-of-band
                // call finds at least 3 minutes have passed since that start.
                if (this.dtFailPoint < this.dtReachedPoint || (this.dtFailPoint == DateTime.MinValue && this.dtReachedPoint == DateTime.MinValue))
                {
                    this.dtFailPoint = DateTime.Now;
                    return false;
                }
                TimeSpan diff = DateTime.Now.Subtract(this.dtFailPoint);
                if (diff.TotalMinutes < 3)
                {
                    return false;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Wraps the read in its own open/close. setPress and resetPress call the NoClose variant
        /// inside their already open session.
        /// </summary>
        public double readSetPress()
        {
            this.open();
            double ret = this.readSetPressNoClose();
            this.close();
            return ret;
        }
        /// <summary>
        /// Returns 0 when the reply is empty, contains "ERR", fails to parse or throws. The first
        /// space-separated token is parsed with the invariant culture. Exceptions are logged with a
        /// stack trace rather than passed to setError.
        /// </summary>
        public virtual double readSetPressNoClose()
        {
            double setPressure = 0;
            try
            {
                clearBuffer();
                Logger.writeItem("PressController.readSetPressNoClose", string.Format("Sending {0}", this.setPressureQuery));
                sendString(setPressureQuery);
                string setPressureStr = readLine();
                Logger.writeItem("PressController.readSetPressNoClose", string.Format("Read {0}", setPressureStr));
                string origStr = setPressureStr;
                Parser cline = new Parser();
                if (setPressureStr == null || setPressureStr.Length == 0)
                {
                    setError(string.Format("Reading Set Point Received Nothing "));
                }
                else
                {
                    clearError();
                }
                cline.splitLine(setPressureStr, " ");
                setPressureStr = cline[0];
                if (!setPressureStr.Contains("ERR"))
                {
                    try
                    {
                        setPressure = Double.Parse(setPressureStr, System.Globalization.CultureInfo.InvariantCulture);
                        clearError();
                    }
                    catch (Exception)
                    {
                        setPressure = 0;
                        setError(string.Format("Reading Set Point Received '{0}' error parsing ", origStr));
                    }
                }
                else
                {
                    setError(string.Format("Error from Pressure system: {0}", setPressureStr));
                }
            }
            catch (Exception err)
            {
                System.Text.StringBuilder trace = new System.Text.StringBuilder();
                trace.AppendFormat("Exception setting pressure '{0}'\r\n", err.Message);
                var st = new System.Diagnostics.StackTrace(err, true);
                foreach (var frame in st.GetFrames())
                {
                    trace.AppendLine(frame.GetFileName() + ": " + frame.GetMethod() + ": " + frame.GetFileLineNumber());
                }
                string msg = trace.ToString();
                Logger.writeItem("PressController.readSetPressNoClose", msg);
            }
            return setPressure;
        }
        /// <summary>
        /// Reports true when the status reply contains a '1' anywhere in the text.
        /// </summary>
        public bool readPressControl()
        {
            this.open();

            this.sendString(this.statusQuery);
            string val = this.readLine();
            this.close();
            if (val.Contains("1"))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Models "MANUAL" and "BURN" (compared upper-cased) are never polled, so their reading
        /// keeps whatever value it already has.
        /// </summary>
        public override void getReading()
        {
            if (this.model.ToUpper().Equals("MANUAL"))
            {
                return;
            }
            if(this.model.ToUpper().Equals("BURN"))
            {
                return;
            }
            readPress();
        }
        /// <summary>
        /// Reads semicolon-separated settings from otherSettings. maxrisetime defaults to 10 and
        /// maxfalltime to 20 when missing or not positive. A positive MaxRiseTime or MaxFallTime
        /// already present is kept. Any exception becomes the controller's error.
        /// </summary>
        public override void parseConfig()
        {
            try
            {
                base.parseConfig();
                Parser cline = new Parser();
                cline.readMap(this.otherSettings, ";");
                int timeVal = cline.getMapInt("maxrisetime");
                if (timeVal <= 0)
                {
                    timeVal = 10;
                }
                if (this.MaxRiseTime <= 0)
                {
                    this.MaxRiseTime = timeVal;
                }
                timeVal = cline.getMapInt("maxfalltime");
                if (timeVal <= 0)
                {
                    timeVal = 20;
                }
                if (this.MaxFallTime <= 0)
                {
                    this.MaxFallTime = timeVal;
                }
            }
            catch (Exception ex)
            {
                this.setError(string.Format("Error parsing config. {0}", ex.Message));
            }
        }
    }
}
