/*
 * Reads temperatures for the Controller framework from a SCPI-style instrument on one channel, 101
 * by default. init sets the defaults and calls parseConfig, which picks the measurement mode from
 * otherSettings: 2-wire RTD, 4-wire RTD or a thermocouple type. open pushes a configured
 * thermocouple type to the instrument. getReading opens the port on demand, readTemp queries the
 * units and a measurement with retries, and handleReading parses the value, applies corrections,
 * updates deltas and formatted text, and checks whether the set point is reached. getLastReading
 * collects replies to the askFor queries, which subclasses send without waiting.
 */
using System;
using System.Text;


namespace MELDARA.Cal
{
    public class Agilent : Controller
    {
        /// <summary>
        /// Mode flags set by parseConfig. readTemp checks tempRTD first, then tempRTD4Wire, then
        /// the thermocouple type.
        /// </summary>
        public bool tempRTD4Wire; 
        public bool tempRTD;
        public int NumRdgs;
        public double TotTime;
        public float TrigCount;
        public short NumChan;
        /// <summary>
        /// Trimmed text of the most recent readTemp result, including an empty one.
        /// </summary>
        private string lastReading;
        /// <summary>
        /// Thermocouple type from the tcoupletype setting. When it is non-empty it overrides both
        /// RTD flags and is used on open and in every measure command.
        /// </summary>
        private string tcoupleType;
        
        /// <summary>
        /// Sets defaults of read-only, Celsius units and a band of 5 either side of the set point,
        /// then derives the mode from the current settings.
        /// </summary>
        public override void init()
        {
            channel = 101;
            readOnly = true;
            readingUnits = "C";
            minTolerance = 5;
            maxTolerance = 5;

            lastReading = "";
            tcoupleType = "";
            parseConfig();
        }

        public override void parseConfig()
        {
            try
            {
                // The base settings are parsed before otherSettings is read as a ';'-separated
                // map.
                base.parseConfig();

                Common.Parser p = new Common.Parser();
                p.readMap(otherSettings, ";");
                // Both flags are reset first, so a reparse without a wire entry falls back to the
                // plain Measure:Temperature query.
                tempRTD = false;
                tempRTD4Wire = false;
                int wire = p.getMapInt("wire");
                if (wire == 4)
                {
                    tempRTD4Wire = true;
                }
                else if (wire == 2)
                {
                    tempRTD4Wire = false;
                }

                // A wire value of 2, or the text RTD, sets tempRTD. A value of 4 sets only
                // tempRTD4Wire, so readTemp sends FRTD.
                System.Collections.Hashtable map = p.getMap();
                if (map != null && map.Count > 0)
                {
                    string tempWire = (string)map["wire"];
                    if (tempWire != null)
                    {
                        if (tempWire == "RTD" || wire == 2)
                        {
                            tempRTD = true;
                        }
                    }
                    // A non-empty thermocouple type clears both RTD flags, whatever wire says.
                    tcoupleType = p["tcoupletype"];
                    if (tcoupleType != null && tcoupleType.Length > 0)
                    {
                        tempRTD4Wire = false;
                        tempRTD = false;
                    }
                }

            }
            catch (Exception e)
            {
                // Failures are recorded rather than thrown, and the flags keep whatever was set
                // before the exception.
                setError(String.Format("Error parsing config. {0}", e.Message));
            }
        }

        /// <summary>
        /// Configures the thermocouple type on the channel each time the port opens. The result is
        /// the base open result alone.
        /// </summary>
        public override bool open()
        {
            bool ret = base.open();
            if (tcoupleType != null && tcoupleType.Length > 0)
            {
                sendCommand( String.Format("TEMPerature:TRANsducer:TCouple:TYPE {0} ,(@{1})",
                    tcoupleType, channel ));
            }
            return ret;
        }

        /// <summary>
        /// Returns the instrument's raw reply line. If the port cannot be opened, it returns empty
        /// and sets lastError.
        /// </summary>
        public string getTCoupleType()
        {
            if (!(isOpen() || open()))
            {
                lastError = "Error Opening Port";
                return "";
            }
            sendCommand(String.Format("TEMPerature:TRANsducer:TCouple:TYPE? (@{0})",
                        channel));
            return readLine();
        }

        /// <summary>
        /// Sends the new type and queries it back, so the result is what the instrument reports.
        /// tcoupleType is not changed, so readTemp keeps using the configured type.
        /// </summary>
        public string setTCoupleType(string type)
        {
            if (!(isOpen() || open()))
            {
                lastError = "Error Opening Port";
                return "";
            }
            sendCommand(String.Format("TEMPerature:TRANsducer:TCouple:TYPE {0} ,(@{1})",
                    type, channel));
            
            return getTCoupleType();
        }

        private DateTime lastLoggedTemp = DateTime.Now;

        /// <summary>
        /// lastError is cleared up front. In manual mode the instrument is not queried and the
        /// previous reading stands.
        /// </summary>
        public override void getReading()
        {
            lastError = "";
            if (isManual())
            {
                return;
            }
            try
            {
                if (!(isOpen() || open()))
                {
                    lastError = "Error Opening Port";
                    return;
                }

                readingStr = readTemp();
                handleReading(readingStr);

                // An empty reading leaves the error set by readTemp in place.
                if (readingStr.Length > 0)
                    clearError();
            }
            catch (Exception e)
            {
                // Any exception, including a non-numeric reply from handleReading, zeroes the
                // reading and records the message.
                lastError = e.Message;
                reading = 0;
                setError("Error Reading Temp " + e.Message);
            }
        }

        /// <summary>
        /// Called from both the polled path (getReading) and the asynchronous path
        /// (getLastReading).
        /// </summary>
        void handleReading(string readingStr)
        {
            // While an error is flagged, reading, prevReading and deltaReading are all zeroed, so
            // callers see 0 instead of a stale value.
            if (hasError())
            {
                readingStr = "Error";
                deltaReadingFmt = "Error";
                reading = prevReading = deltaReading = 0;
                return;
            }
            prevReading = reading;
            // An empty string leaves reading unchanged, so deltaReading comes out 0. Parsing uses
            // the invariant culture, so '.' is the decimal point on any locale.
            if (readingStr.Length > 0)
            {
                reading = Double.Parse(readingStr, System.Globalization.CultureInfo.InvariantCulture);
                rawValue = reading;
                // rawValue keeps the uncorrected value while reading holds the corrected one.
                if (usingCorrections)
                {
                    reading = correction.getCorrectedValue(rawValue);
                    readingStr = reading.ToString("F3");
                }
            }
            deltaReading = reading - prevReading;

            dtReading = DateTime.Now;
            // getLastReading reads readingFmt under this same lock.
            lock (readingFmt)
            {
                readingFmt = String.Format("{0:F2}{1}",
                    reading, readingUnits);
            }
            deltaReadingFmt = String.Format("{0:F2} {1}", deltaReading, readingUnits);

            cacheReading();

            // The point is reached the first time a reading falls inside [setPoint - minTolerance,
            // setPoint + maxTolerance], and only once dtSetPoint is set. The flag is never cleared
            // here. For example, setPoint 100 with both tolerances at 5 accepts 95.0 through
            // 105.0.
            if (!reachedPoint && dtSetPoint > DateTime.MinValue)
            {
                double low = setPoint - minTolerance;
                double high = setPoint + maxTolerance;
                if (reading >= low && reading <= high)
                {
                    reachedPoint = true;
                    dtReachedPoint = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Clears pending input, then makes up to three attempts. It stops early on a non-empty
        /// reply or when the serial shutdown flag is set. Each attempt first asks for the channel's
        /// unit, whose reply replaces readingUnits, then sends the measure command for the mode.
        /// Returns the trimmed reply, or empty if every attempt failed.
        /// </summary>
        public string readTemp()
        {
            string ret = "";
            clearBuffer();
            try
            {
                int readCount = 0;
                do
                {
                    sendString(String.Format("Unit:Temperature? (@{0})", channel));
                    readingUnits = readLine();
                    if (readingUnits == null) readingUnits = "";
                    
                    string cmd = "" ;
                    if (tempRTD)
                    {
                        cmd = String.Format("Measure:Temperature? RTD,(@{0})", channel);
                    }
                    else if (tempRTD4Wire)
                    {
                        cmd = String.Format("Measure:Temperature? FRTD,(@{0})", channel);
                    }
                    else if(tcoupleType != null && tcoupleType.Length > 0)
                    {
                        cmd = String.Format("Measure:Temperature? TCouple,{0},(@{1})",tcoupleType, channel);
                    }
                    else
                    {
                        cmd = String.Format("Measure:Temperature? (@{0})", channel);
                    }
                    
                    sendString( cmd );
                    string readStr = readLine();
                    if (readStr != null)
                        ret = readStr.Trim();
                    if (ret == null) ret = "";

                    if (ret.Length == 0)
                    {
                        //Wait for 1 second and try again
                        waitForQuiet(1000);

                        readStr = readLine();
                        if(readStr != null)
                            ret = readStr.Trim();

                        // A second empty read flags an error naming the command that was sent, and
                        // the loop may still retry.
                        if (ret.Length == 0)
                        {
                            setError(String.Format("Error Reading Temp Received Empty String. After {0} ",cmd));
                        }
                        else
                        {
                            clearError();
                        }
                    }
                    else
                    {
                        clearError();
                    }
                } while (++readCount < 3 && ret.Length == 0 && !Common.SerialCommPort.shutdown);
            }
            catch (Exception e)
            {
                throw e;
            }
            lastReading = ret;
            return ret;
        }

        /// <summary>
        /// Drains the error queue. Each SYSTem:ERRor? reply is split at its first comma into a code
        /// and text, and querying stops at code 0. Entries are joined without separators: replies
        /// "12,Bad value" then "0,No error" yield "Error Number: 12,Bad value". A reply without a
        /// comma, or a code outside the Int16 range, ends the loop and appends the exception
        /// message instead.
        /// </summary>
        public string checkErrors()
        { //failure notification checker
            int errorinteger;
            string errordescript;
            System.Text.StringBuilder returnvalue = new StringBuilder();
            try
            {
                sendString("SYSTem:ERRor?");
                errordescript = readLine();
                errorinteger = Convert.ToInt16(
                        errordescript.Substring(0, errordescript.IndexOf(","))
                    );
                errordescript = errordescript.Substring(errordescript.IndexOf(",") + 1, 
                    errordescript.Length - Convert.ToInt16(errordescript.IndexOf(",")) - 1);
                while (errorinteger != 0)
                {
                    returnvalue.AppendFormat("Error Number: {0},{1}", errorinteger.ToString(), errordescript);
                    sendString("SYSTem:ERRor?");
                    errordescript = readLine();
                    errorinteger = Convert.ToInt16(
                        errordescript.Substring(0, errordescript.IndexOf(","))
                    );
                    errordescript = errordescript.Substring(errordescript.IndexOf(",") + 1, 
                        errordescript.Length - Convert.ToInt16(errordescript.IndexOf(",")) - 1);
                }
            }
            catch (Exception e)
            {
                returnvalue.AppendFormat("Error {0} Occurred when checking for comm errors", e.Message);
            }
            return returnvalue.ToString();
        }

        /// <summary>
        /// The askFor methods only send the query. getLastReading picks up the reply later through
        /// hasNewData and getLine.
        /// </summary>
        public void askForCurrent()
        {
            sendString("MEASure:CURRent?");
        }

        public void askForVoltage()
        {
            sendString("MEASure:VOLTage?");
        }

        public void askForCount()
        {
            sendString("READ?");
        }

        /// <summary>
        /// A waiting line is trimmed and the error cleared, so handleReading parses it rather than
        /// zeroing. The result is readingFmt plus an extra newline; with no new data it repeats the
        /// last formatted value.
        /// </summary>
        public override string getLastReading()
        {
            string ret = "";
            if (hasNewData())
            {
                string line = getLine().Trim();
                clearError();
                readingFmt = line + "\n";
                handleReading(line);
            }
            lock (readingFmt)
            {
                ret = readingFmt + "\n";
            }
            return ret;
        }

        /// <summary>
        /// Returns the instrument to local front-panel control before the base class closes the
        /// port, but only while the port is open.
        /// </summary>
        public override void realclose()
        {
            if (isOpen())
            {
                sendString("SYSTem:LOCal");
            }
            base.realclose();
        }
    }
}
