/*
 * Drives a serial or Modbus temperature chamber or bath as a Controller. setCommands picks the
 * command strings and a protocol path from the model text. readTemp, readSetTemp and setTemp then
 * pass to one of three readers: readXU343 for binary frames, readNeslab for three-byte replies,
 * and readOtherTempSetPoint for text or Modbus registers. getReading opens the port, reads and
 * corrects the temperature, updates reached-point and fail-point state, reads the boost heater and
 * set point, then closes. setTemp writes a set point, confirms it by reading it back, and works
 * out how many minutes isSetPointWaitExceeded allows before the wait counts as exceeded.
 */
using System;
using System.Text;
using MELDARA.Common;

namespace MELDARA.Cal
{
    public class TempController : Controller
    {
        /// <summary>
        /// Minutes allowed to reach the set point, compared with elapsed minutes in
        /// isSetPointWaitExceeded; setTemp sets it on each confirmed set point, and 0 turns the
        /// check off.
        /// </summary>
        public double maxSetPointWait;
        public const string SETPOINT = "s=";        // Write Command Set (CN1100 CN1152 CN900)
        public const string SETPOINT_READ = "s=";   // Read Cmmand Set  ! different command  (Weiss WK-64)
        public const string TEMP_READ = "t=";       // Read command Set and Cmmand Set  (CN1100 CN1152 CN900)

        public const string READ_BOOST = "f1";       // MELDARA extension not available on really old chambers 
        public const string SET_BOOST_ON = "f1=1";   // MELDARA extension not available on really old chambers 
        public const string SET_BOOST_OFF = "f1=0";   // MELDARA extension not available on really old chambers 

        public const string FLK6020_SETPOINT_READ = "s";
        public const string FLK6020_TEMP_READ = "t";

        public const string NESLAB_SETPOINT = "WD";
        public const string NESLAB_SETPOINT_READ = "RD";
        public const string NESLAB_TEMP_READ = "RA";

        public const string ESPEC_TEMP_READ = "TEMP?";
        public const string ESPEC_SETPOINT = "CONSTANT SET ,TEMP,";

        /// <summary>
        /// Commands chosen by setCommands from the model; an unrecognized model keeps the default
        /// s= and t= set.
        /// </summary>
        string setPointCommand;
        string setPointReadCommand;
        string readTempCommand;
        /// <summary>
        /// Protocol flags set by setCommands; readTemp, readSetTemp, setTemp, open and the boost
        /// heater methods branch on them.
        /// </summary>
        bool isNeslab = false;
        bool isXU343 = false;
        /// <summary>
        /// Busy-wait flags that readNeslab and readOtherTempSetPoint hold for the length of a read;
        /// each is released in a finally block, so an exception does not leave the next read
        /// waiting.
        /// </summary>
        bool NeslabLock = false;
        bool OtherTempLock = false;
        /// <summary>
        /// True for Neslab and Fluke 6020 models; setReachedPoint, getReading and setTemp touch the
        /// boost heater only when it is set.
        /// </summary>
        bool supportBoostHeater = false;

        public double roomTemperature = 25;

        public override bool isTempController()
        {
            return true;
        }

        /// <summary>
        /// Sets Celsius units, a window of 2 degrees either side of the set point and 0.2 fail
        /// point fractions, then picks commands. The model-specific commands come from whatever
        /// model holds at this moment, so a later model change needs another setCommands call.
        /// </summary>
        public override void init()
        {
            base.init();
            readingUnits = "C";
            minTolerance = 2;
            maxTolerance = 2;
            maxFailPointPercent = .2;
            minFailPointPercent = .2;

            setCommands();
        }
        /// <summary>
        /// Resets to the default commands and flags, then matches the upper-cased model against
        /// substrings in a fixed order, and the first match wins. A model text containing neslab in
        /// any case selects WD, RD and RA with binary replies. A model containing both ESPEC and
        /// XU343 is treated as ESPEC. A null model keeps the defaults.
        /// </summary>
        public void setCommands()
        {
            setPointCommand = SETPOINT;
            setPointReadCommand = SETPOINT_READ;
            readTempCommand = TEMP_READ;
            isNeslab = false;
            isXU343 = false;
            supportBoostHeater = false;
            if (model != null)
            {
                string modelCheck = model.ToUpper();

                if (modelCheck.Contains("NESLAB"))
                {
                    setPointCommand = NESLAB_SETPOINT;
                    setPointReadCommand = NESLAB_SETPOINT_READ;
                    readTempCommand = NESLAB_TEMP_READ;                    
                    isNeslab = true;
                    supportBoostHeater = true;  
                }
                else if (modelCheck.Contains("FLUKE 6020"))
                {
                    // Fluke 6020 reads use bare s and t, but set points are still written with the
                    // default s= command.
                    setPointReadCommand = FLK6020_SETPOINT_READ;
                    readTempCommand = FLK6020_TEMP_READ;
                    supportBoostHeater = true;    
                }
                else if (modelCheck.Contains("ESPEC"))
                {
                    // ESPEC returns temperature and set point in one comma-separated reply, so
                    // both reads use the same query and readOtherTempSetPoint picks the field.
                    readTempCommand = ESPEC_TEMP_READ;
                    setPointReadCommand = ESPEC_TEMP_READ;
                    setPointCommand = ESPEC_SETPOINT;
                    setLineTerminator("\r\n");
                }
                else if (modelCheck.Contains("XU343")  && !isModbus)
                {
                    // Binary frames use no line terminator; characters 129 and 2 are 0x81 and
                    // 0x02, the start code and set point command of the frame laid out in setTemp.
                    setLineTerminator("");
                    StringBuilder tempSetPointCommand = new StringBuilder();
                    tempSetPointCommand.Append((char)129);
                    tempSetPointCommand.Append((char)2);
                    setPointCommand = tempSetPointCommand.ToString();
                    isXU343 = true;
                }             
            }
         }

        /// <summary>
        /// Marks the point reached when the last reading lies inside setPoint - minTolerance to
        /// setPoint + maxTolerance, ends included. With setPoint 50 and both tolerances 2, a
        /// reading of 48.0 counts and 47.9 does not. On success it stamps dtReachedPoint, which
        /// isSetPointWaitExceeded compares with dtSetPoint, and sends boost heater off without
        /// opening the port itself.
        /// </summary>
        public bool setReachedPoint()
        {
            double minPoint = setPoint - minTolerance;
            double maxPoint = setPoint + maxTolerance;


            if (reading >= minPoint && reading <= maxPoint)
            {
                reachedPoint = true;
                dtReachedPoint = DateTime.Now;
                if (supportBoostHeater)
                {
                    setBoostHeaterNow(false);
                }
                
                return true;
            }
            return false;
        }

        public override void getReading()
        {
            lastError = "";
            
            // Manual controllers are not polled, and lastError stays empty.
            if (isManual())
                return;

           bool deviceRead = false;
            try
            {
                // A failed open only sets lastError; reading and its history keep their previous
                // values.
                if (open() == false)
                {
                    lastError = "Error Opening Port";
                    return;
                }
                clearBuffer();
                readingStr = readTemp();
                // An empty or errored reply zeroes the reading and its history, so the next good
                // read reports its delta from 0.
                if (hasError() || string.IsNullOrEmpty(readingStr))
                {
                    readingStr = "Error";
                    deltaReadingFmt = "Error";
                    reading = prevReading = deltaReading = 0;
                    return;
                }
               
                // prevReading holds the corrected value of the last poll, so deltaReading compares
                // corrected values: 24.8 then 25.1 gives "0.30 C".
                prevReading = reading;
                if (readingStr.Length > 0)
                {
                    // Invariant culture makes a dot decimal parse the same under any system
                    // locale; a non-numeric reply throws and lands in the catch below.
                    reading = double.Parse(readingStr, System.Globalization.CultureInfo.InvariantCulture);
                    deviceRead = true;
                    // rawValue keeps the uncorrected device value; with corrections on, the
                    // corrected value replaces both reading and its text, formatted to three
                    // decimals.
                    rawValue = reading;
                    if (usingCorrections)
                    {
                        reading = correction.getCorrectedValue(rawValue);
                        readingStr = reading.ToString("F3");
                    }
                    

                }
                deltaReading = reading - prevReading;
                dtReading = DateTime.Now;
                readingFmt = readingStr;
                deltaReadingFmt = string.Format("{0:F2} {1}",deltaReading,readingUnits);
                
                // Until the point is reached, each poll tests the window. After that the window is
                // not tested again here, and dtFailPoint goes back to MinValue on each poll where
                // stillAtSetPoint holds.
                if (!reachedPoint)
                {
                    setReachedPoint();
                }
                else
                {
                    if (stillAtSetPoint())
                    {
                        dtFailPoint = DateTime.MinValue;
                    }
                }
                if (supportBoostHeater)
                {
                    readBoostHeater();
                    
                }
                readSetTemp();  //something relies on setPointFmt on all controllers so attempt to always read it rather than just on startup
                // close, clearError and cacheReading run only when every step above completed
                // without an exception.
                close();
                clearError();
                cacheReading();

            }
            catch (Exception ex)
            {
                lastError = ex.Message;   
                // A value parsed before the exception is kept as reading; if the failure came
                // earlier, reading is zeroed.
                if (!deviceRead)
                {
                    reading = 0;
                }
                setError("Error Reading Temp " + ex.Message);
               
            }
        }

        /// <summary>
        /// Sends val only while no set point has been recorded, that is while dtSetPoint is still
        /// MinValue. dtSetPoint is stamped only on a confirmed or read-only set, so an unconfirmed
        /// attempt is tried again on the next call.
        /// </summary>
        public override void checkSetPoint(double val)
        {

            // this gets called at an odd spot.  For burnin it just gets some start variables.
            // the CNTempcontroller sets setPoint at start but this one doesn't so i'm just duping that code
            if (dtSetPoint == DateTime.MinValue)
            {
                setTemp(val);
                setReachedPoint();
            }
        }
      

        /// <summary>
        /// Polls the XU343 in binary mode. It sends "20", then collects 4-byte frames: start byte
        /// 129, command number, low byte and high byte. The value is (high × 256 + low) / 10, so
        /// low 0x77 and high 0x01 give 37.5. Command 0 is kept as the temperature and command 2 as
        /// the set point. The result is the value for the requested command, formatted to two
        /// decimals, or empty if that frame never arrived.
        /// </summary>
        public string readXU343(string command)
        {
            string deviceData = "";
            bool readDone = false;
            float tempSetPoint = 0;
            float tempReading = 0;
            bool getReading = false;
            bool getSetPoint = false;
            StringBuilder readingLog = new StringBuilder();
            int respCount = 0;
            DateTime startTime = DateTime.Now;
            clearBuffer();
            commPort.setToBinary(1000);
            clearBinary();
            commPort.currentDataMode = MELDARA.Common.SerialCommPort.DataMode.Binary;
            sendString("20");
            commPort.readBinary();
            byte startChar = 0;
            byte readCommand = 0;
            byte byteData0 = 0;
            byte byteData1 = 0;
            int maxCommand = 0;
            do
            {
                this.waitForQuiet(150);
                int command_num = -1;
                int MyDataSize = commPort.getBinaryDataSize();
                int MyTotalDataSize = commPort.bytesToRead(); 

                // Bytes other than 129 are consumed and dropped one at a time, so parsing picks up
                // again at the next start byte; an incomplete frame at the end of the buffer is
                // dropped.
                while (commPort.hasNewData())
                {
                    if (commPort.getByte(ref startChar))
                    {
                        if (startChar == 129)
                        {

                            if (commPort.getByte(ref readCommand))
                            {
                                if (readCommand > maxCommand)
                                {
                                    maxCommand = readCommand;
                                }

                                if (commPort.getByte(ref byteData0))
                                {
                                    if (commPort.getByte(ref byteData1))
                                    {
                                        readingLog.AppendFormat("{0:X2}", startChar);
                                        readingLog.AppendFormat("{0:X2}", readCommand);
                                        readingLog.AppendFormat("{0:X2}", byteData0);
                                        readingLog.AppendFormat("{0:X2}", byteData1);

                                        command_num = readCommand;
                                        byte chr1 = byteData0;
                                        float bytevalue = (byteData1 << 8) + chr1;

                                        switch (command_num)
                                        {
                                            case 0://Temperature
                                            case 2://Upper limit
                                            case 10://Control temp
                                            case 22://Lower limit
                                        { // 1 decimal
                                            bytevalue = bytevalue / 10;

                                            if (command_num == 0)
                                            {
                                                tempReading = bytevalue;
                                                getReading = true;
                                            }
                                            if (command_num == 2)
                                            {
                                                tempSetPoint = bytevalue;
                                                getSetPoint = true;
                                            }
                                            break;}
                                        };
                                    }
                                }
                            }                            
                        }
                    }
                    // maxCommand carries across passes, so once any command of 26 or higher has
                    // appeared, every later inner iteration counts toward the three that end the
                    // poll.
                    if (maxCommand >= 26)
                    {
                        if (++respCount > 2)
                        {
                            readDone = true;
                        }

                    }
                }
              TimeSpan timeWaiting = DateTime.Now.Subtract(startTime);
                // Hard limit of 8 seconds, so a silent device still returns, with an empty string.
                if (timeWaiting.TotalMilliseconds > 8000)
                {
                    readDone = true;
                }
            } while (!readDone);

            deviceData = "";
            if (command == SETPOINT_READ & getSetPoint == true)
            {
                deviceData = tempSetPoint.ToString("F2"); ;
            }
            if (command == TEMP_READ & getReading == true)
            {
                deviceData = tempReading.ToString("F2"); ;
            }

            return deviceData;

        }

        /// <summary>
        /// Sends the command in binary mode and expects exactly 3 bytes: high, low and a carriage
        /// return (13). The value is (high × 256 + low) / 10, so 0x01 0x2C 0x0D gives 30. Values
        /// outside the open range -20 to 200 are rejected. Up to 5 attempts are made, stopping at
        /// the first accepted value; the result is empty when all of them fail.
        /// </summary>
        public string readNeslab(string command)
        {
            string deviceData = "";
            int tries = 5;
            
            // Waits in 100 ms steps while another Neslab read holds the flag.
            while (NeslabLock == true)
            {
                System.Threading.Thread.Sleep(100);
            }
            NeslabLock = true;
            try
            {
            do
            {
                clearBuffer();
            
                commPort.setToBinary(1000);
                clearBinary();
                sendString(command);
                waitForQuiet(300);
                byte[] dataBytes = new byte[5];
                int read = commPort.read(dataBytes, 3, 1000, 10000);
               
                if (read == 3 && dataBytes[2] == 13)
                {
                    double d = (dataBytes[0] * 256) + dataBytes[1];
                    d = d / 10;
                    if (d > -20 && d < 200)
                    {
                        deviceData = d.ToString();
                        clearError();
                    }
                    else
                    {
                        Logger.writeItem("TempController.readNeslab", string.Format("Reading out of range:{0} : Last {1} : Retry : {2} Command: {3}",d,this.reading,tries, command));
                        deviceData = "";
                    }
                }
                else
                {
                    Logger.writeItem("TempController.readNeslab", string.Format("Recieved to many bytes or no carrage return in byte 3 Recieved: {0} Tries: {1} Data:{2} Command:{3}", read, tries, BitConverter.ToString(dataBytes), command));
                    deviceData = "";
                    System.Threading.Thread.Sleep(100);

                }

            } while (--tries > 0 && deviceData.Length == 0);
            }
            finally
            {
                NeslabLock = false;
            }

            return deviceData;

        }

        //share the same command for getting settemp and getting temp so make a poll for either one

        private string readOtherTempSetPoint(string command, bool readingSetTemp = false)
        {
            // Reads for models that are neither Neslab nor serial XU343, with up to 3 attempts
            // while the result is empty. Text replies must contain C, so "t: 25.3 C" is stripped
            // to "25.3". ESPEC replies split on commas, with field 0 as temperature and field 1 as
            // set point. Modbus sends addressofReading or addressofSetPoint and returns (data[0] ×
            // 256 + data[1]) × multiplier from modbus.record, so bytes 0x00 0xFA with multiplier
            // 0.1 give 25.
            string deviceData = "";
            int tries = 3;

            while (OtherTempLock == true)
            {
                System.Threading.Thread.Sleep(100);
            }
            OtherTempLock = true;
            try
            {
            do
            {
                clearBuffer();
                if (!isModbus)
                {
                    sendCommand(command);

                    waitForQuiet(100);
                    deviceData = readLine().Trim();
                    if (model == null || !model.ToUpper().Contains("ESPEC"))
                    {
                        // A reply without C gets one more line read; if that also lacks C, this
                        // attempt yields nothing.
                        if (!deviceData.Contains("C"))
                        {
                            waitForQuiet(100);
                            deviceData = readLine();

                        }

                        if (!deviceData.Contains("C"))
                        {
                            deviceData = "";
                        }

                        if (deviceData.Length > 0)
                        {
                            deviceData = deviceData.Replace("t:", "");
                            deviceData = deviceData.Replace(TEMP_READ, "");
                            deviceData = deviceData.Replace(SETPOINT, "");
                            deviceData = deviceData.Replace("se", "");
                            deviceData = deviceData.Replace("set:", "");
                            deviceData = deviceData.Replace("C", "");
                            deviceData = deviceData.Trim();
                        }
                    }
                    else
                    {
                        //each line contains mode in first slot seems like cosntant is temp and off is set temp
                        if (deviceData.Contains(","))
                        {
                            string[] words = deviceData.Split(',');
                            if (!readingSetTemp) //reading temp
                            {
                                deviceData = words[0];
                            }
                            else //reading setpoint
                            {
                                deviceData = words[1];
                                // An OFF set point field switches the chamber to constant mode,
                                // throws away the next reply line and repeats the query once. A
                                // reply still without a comma yields empty, and the outer loop
                                // tries again.
                                if (deviceData.ToUpper().Equals("OFF"))
                                {
                                    MELDARA.Common.Logger.defaultLog.write_item("TempController::ReadTempSetPoint", "Oven not in constant mode trying to switch modes");
                                    clearBuffer();
                                    sendCommand("MODE,CONSTANT");
                                    //this clears the new error message that causes problems and then lets us 
                                    //try and read again
                                    readLine();
                                    sendCommand(command);
                                    waitForQuiet(100);
                                    deviceData = readLine().Trim();
                                    if(deviceData.Contains(",")) 
                                    {
                                          words = deviceData.Split(',');
                                          deviceData = words[1];
                                    }
                                    else
                                    {
                                        deviceData = "";
                                    }

                                }
                            }
                            deviceData = deviceData.Trim();
                        }
                    }

                }
                else // either setpoint or current temp
                {
                    if (readingSetTemp)
                    {
                        sendCommand(addressofSetPoint.ToString());
                    }
                    else
                    {
                        sendCommand(addressofReading.ToString());
                    }
                    deviceData = ((modbus.record.data[0] * 256 + modbus.record.data[1]) * multiplier).ToString();
                }
            } while (--tries > 0 && (deviceData.Length == 0 || string.IsNullOrEmpty(deviceData)));
            }
            finally
            {
                OtherTempLock = false;
            }

            return deviceData;
        }

        /// <summary>
        /// Makes up to 3 attempts through the model's reader, stopping early on a value or when
        /// SerialCommPort.shutdown is set. A Neslab value of exactly "0", or one more than 5
        /// degrees from a positive previous reading, is discarded and retried: after 30.0, a new
        /// 35.5 is rejected and 34.9 accepted. Exceptions are logged and rethrown to getReading.
        /// </summary>
        public string readTemp()
        {
            string deviceData = "";
            try
            {
                int cycles = 0;
                do
                {
                    clearError();
                    if (isXU343 == true && !isModbus)
                    {
                        deviceData = readXU343(readTempCommand);
                    }
                    else if (isNeslab == true)
                    {
                        deviceData = readNeslab(readTempCommand);
                        if (deviceData.Length > 0)
                        {
                            // Neslab Maximum delta 5 degrees per second change temperature

                            if (deviceData.Equals("0") || (reading > 0 && Math.Abs(reading - Convert.ToDouble(deviceData, System.Globalization.CultureInfo.InvariantCulture)) > 5))
                            {
                                deviceData = "";
                            }
                           
                        }

                    }
                    else
                    {
                        deviceData = readOtherTempSetPoint(readTempCommand);
                    }

                } while (++cycles < 3 && deviceData.Length == 0 && SerialCommPort.shutdown != true);

            }
            catch (Exception ex)
            {
                Logger.writeItem("TempController.ReadTemp", string.Format("Error: {0}", ex.Message));
                throw ex;
            }
            return deviceData;
        }


        /// <summary>
        /// Sends val through setTemp. nextPointRequest is cleared only when val equals the pending
        /// nextPoint, while resendSetPoint is cleared every time, whether or not the set point was
        /// confirmed.
        /// </summary>
        public override void setNextPoint(double val)
        {
		    setTemp(val);
            if (val == nextPoint)
            {
                nextPointRequest = false;
            }
            resendSetPoint = false;
        }

        /// <summary>
        /// Returns true only when the point has not been reached since the last set point, setPoint
        /// and maxSetPointWait are both positive, and more than maxSetPointWait minutes have passed
        /// since dtSetPoint. A 30 minute wait checked 31 minutes after the set point, with no
        /// reached point, returns true. Set points at or below zero never time out.
        /// </summary>
        public override bool isSetPointWaitExceeded()
        {
           if (dtReachedPoint > dtSetPoint)
           {
               return false;
           }
         
            if(setPoint > 0  && maxSetPointWait > 0)
            {
                TimeSpan timeWaiting = DateTime.Now.Subtract(dtSetPoint);
        	    if(timeWaiting.TotalMinutes > maxSetPointWait)
                {
                    // With resendSetPoint set, the set point is sent again instead and false is
                    // returned; a confirmed resend restamps dtSetPoint and starts a new wait.
                    if (resendSetPoint == true)
			        {
				        setNextPoint(setPoint);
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
        /// Returns the text last written by setTemp or readSetTemp, without querying the device.
        /// </summary>
        public override string getSetPoint()
        {
            return setPointFmt;
        }


        /// <summary>
        /// For read-only controllers it only records the target and its time. Otherwise it writes
        /// the set point up to 3 times and reads it back after each write. A write counts only when
        /// the parsed echo equals newSetPoint exactly, and setPoint, setPointFmt and dtSetPoint
        /// change only on that confirmation. A confirmed rise above a positive reading sets
        /// maxSetPointWait and turns on the boost heater where supported.
        /// </summary>
        public void setTemp(double newSetPoint)
        {
            if (readOnly == true)
            {
                setPoint = newSetPoint;
                setPointFmt = string.Format("{0:f2} {1}", setPoint, readingUnits);
                dtSetPoint = DateTime.Now;
                MELDARA.Common.Logger.defaultLog.write_item(getName(), string.Format("Readonly Controller will wait for Temp Point {0}", setPoint));
                return;
            }
            try
            {
                reachedPoint = false;
                // A failed open returns quietly, with reachedPoint already cleared.
                if (open() == false)
                {
                    return;
                }
                if (isNeslab == true || (isXU343 && !isModbus))
                {
                    commPort.setToBinary(1000);
                }
                int i = 0;
                bool spValid = false;
                clearBuffer();
                MELDARA.Common.Logger.defaultLog.write_item(getName(), string.Format("Setting Temp Point {0}", newSetPoint));
                do
                {
                    if (!isModbus)
                    {
                        clearBuffer();
                        if (isXU343)
                        {
                            commPort.currentDataMode = SerialCommPort.DataMode.Binary;

                            // XU343 frame value in tenths of a degree, low byte first: 37.5
                            // becomes 375 = 0x0177 and is sent as "81 02 77 01". Negative values
                            // go as two's complement, so -5.0 is sent as CE FF.
                            int temperature = (int)(newSetPoint * 10);
                            StringBuilder commandSet = new StringBuilder();
                            commandSet.AppendFormat("81 02 {0:X2} {1:X2}", (byte)((temperature & 0x00FF)), (byte)((temperature & 0xFF00) >> 8));
                            sendString(commandSet.ToString());

    //                        81 02 xx xx 
	   //                         -   Setpoint
	   //                         |   2 bytes
    //                            |
					//--------------
					//|
					//[ 81        02           2 bytes        ]
					//  Start Code  Command    Value as
					//              to set PiD setpoint (1/10 degrees C)

                        }
                        else if(!isNeslab) 
                        {
                            // Text models append the default double text, as in "s=37.5" or, for
                            // ESPEC, "CONSTANT SET ,TEMP,37.5"; Neslab gets one decimal, as in
                            // "WD37.5".
                            sendString(setPointCommand + newSetPoint);
                        }
                        else
                        {
                            sendString(string.Format("{0}{1:F1}", setPointCommand, newSetPoint));
                        }
                        if (isNeslab == true || isXU343 == true)
                        {
                            waitForQuiet(200);
                            clearBinary();
                        }
                    }
                    else
                    {
                        //using modbus
                        byte[] commandBytes = BitConverter.GetBytes((Int16)Convert.ToInt32(newSetPoint / multiplier));
                        // Register value is newSetPoint / multiplier as a 16-bit integer, reversed
                        // from BitConverter order so the high byte goes first on a little-endian
                        // machine. 37.5 with multiplier 0.1 gives 375, sent as 0x01 0x77 with
                        // function code 6 (write single register).
                        Array.Reverse(commandBytes);
                        modbus.sendCommandBytes((byte)6, addressofSetPoint, 1, commandBytes);
                    }

                    // The read-back also refreshes setPointFmt. An empty or non-numeric echo
                    // throws in double.Parse, which records a parse error and allows another
                    // attempt.
                    string check = readSetTemp();
                    MELDARA.Common.Logger.defaultLog.write_item(getName(), string.Format("New Temp Point {0}", check));
                    try
                    {
                        if (double.Parse(check, System.Globalization.CultureInfo.InvariantCulture) == newSetPoint)
                        {
                            spValid = true;
                            if (newSetPoint > 0 && newSetPoint > reading)
                            {
                                if (supportBoostHeater)
                                {
                                    setBoostHeaterNow(true);
                                }

                                if (MaxRiseTime <= 0)
                                {
                                    // Allows 6 minutes per degree of rise with a 30 minute floor,
                                    // unless MaxRiseTime overrides it. From 25 to 100 gives 75 /
                                    // 10 × 60 = 450 minutes; from 25 to 28 gives 18, raised to 30.
                                    maxSetPointWait = Math.Abs(newSetPoint - reading) / 10 * 60;
                                    if (maxSetPointWait < 30)
                                    {
                                        maxSetPointWait = 30;
                                    }

                                }
                                else
                                {
                                    maxSetPointWait = MaxRiseTime;
                                }
                                // for some reason readings that are within this wait time were failed by fail point sub system
                                MELDARA.Common.Logger.defaultLog.write_item(getName(), string.Format("Waiting {0} minutes to reach SetPoint of {1:F2} From {2:F2}", maxSetPointWait, newSetPoint, reading));
                            }
                            else
                            {
                                // Falling or equal targets, and targets at or below 0, get no wait
                                // limit.
                                maxSetPointWait = 0;
                            }
                        }
                        clearError();
                    }
                    catch (Exception)
                    {
                        setError(string.Format("Received '{0}' Error parsing", check));
                    }
                    if (spValid == true)
                    {
                        break;
                    }
                } while (++i < 3 && SerialCommPort.shutdown != true);
                if (spValid == true)
                {
                    setPoint = newSetPoint;
                    setPointFmt = string.Format("{0:f2} {1}", setPoint, readingUnits);
                    dtSetPoint = DateTime.Now;
                    MELDARA.Common.Logger.defaultLog.write_item(getName(), string.Format("Confirmed Temp Point {0}", setPointFmt));
                }
                else
                {
                    MELDARA.Common.Logger.defaultLog.write_item(getName(), string.Format("Not Confirmed Temp Point {0}", setPoint));
                }
                close();

            }
            catch (Exception ex)
            {
                setError(string.Format("Failed to Set Temp Point {0}: {1}", setPoint, ex.Message));
                throw ex;
            }
        }

        /// <summary>
        /// Makes up to 3 attempts through the model's reader, stopping early on a value or at
        /// shutdown, and treats an exact "0" as no answer.
        /// </summary>
        public string readSetTemp()
        {

            string deviceData = "";
            try
            {
                int cycles = 0;
                do
                {
                    clearError();
                    if (isXU343 == true && !isModbus)
                    {
                        deviceData = readXU343(setPointReadCommand);
                    }
                    else if (isNeslab == true)
                    {
                        deviceData = readNeslab(setPointReadCommand);
                    }
                    else
                    {
                        deviceData = readOtherTempSetPoint(setPointReadCommand, true);
                    }
                    if (deviceData.Length > 0 && deviceData.Equals("0"))
                    {
                        deviceData = "";
                    }

                } while (++cycles < 3 && deviceData.Length == 0 && SerialCommPort.shutdown != true);
            }
            catch (Exception ex)
            {
                Logger.writeItem("TempController.ReadTemp", string.Format("Error: {0}", ex.Message));
                throw ex;
            }
            // setPointFmt is refreshed even when nothing was read. deviceData is a string, so the
            // f2 specifier does not reformat it: "25.3" becomes "25.3 C" and an empty result
            // becomes " C".
            setPointFmt = string.Format("{0:f2} {1}", deviceData, readingUnits);

            return deviceData;
        }


        /// <summary>
        /// For non-Neslab models it sends f1, discards the first line read and parses the second
        /// after removing "f1:". "1" means on; "0", any other text, a failure or a Neslab model all
        /// report off. The result is also stored in boostHeaterStatus.
        /// </summary>
        public bool readBoostHeater()
        {
           
            string value = "";
            bool getHeaterStatus = false;

            if (isNeslab == false)
            {
                try
                {
                    if (open() == false)
                    {
                        return false;
                    }
                    clearBuffer();
                    sendString(READ_BOOST);
                    System.Threading.Thread.Sleep(100);
                    value = readLine();
                    System.Threading.Thread.Sleep(100);
                    value = readLine();
                    if (value.Length > 0)
                    {
                        value = value.Replace("f1:", "");
                        value = value.Replace("\r\n", "");
                        value = value.Trim();

                    }

                    switch (value)
                    {
                        case "0":
                            getHeaterStatus = false;
                            break;
                        case "1":
                            getHeaterStatus = true;
                            break;
                    }
                    close();
                    clearError();
                }
                catch (Exception ex)
                {
                    setError(string.Format("Error Reading Boost Heater {0}", ex.Message));
                }
            }
            boostHeaterStatus = getHeaterStatus;
            return getHeaterStatus;
        }

        /// <summary>
        /// Opens the port around setBoostHeaterNow, which itself sends on whatever port state the
        /// caller left, as in setReachedPoint and setTemp.
        /// </summary>
        public void setBoostHeater(bool setHeater)
        {
            clearError();
            open();
            setBoostHeaterNow(setHeater);
            close();
        }
        
        /// <summary>
        /// Stores the requested state in boostHeaterStatus before sending, so the status shows the
        /// request even when the command fails or, for Neslab, is never sent.
        /// </summary>
        public void setBoostHeaterNow(bool setHeater)
        {
            boostHeaterStatus = setHeater;
            if (isNeslab == false)
            {
                try
                {
                    string cmd = setHeater ? SET_BOOST_ON : SET_BOOST_OFF;
                    sendString(cmd);
                }
                catch (Exception )
                {
                    setError("Error Setting Boost Heater");
         
                }
            }
        }

        public override bool open()
        {
            
            bool portOpened = base.open();
            // After a successful open, Neslab and serial XU343 ports have the data-received
            // listener turned off; their replies are fetched by the polled reads in readNeslab and
            // readXU343.
            if (portOpened == true)
            {
                if (isNeslab == true || (isXU343 && !isModbus == true))
                {
                    commPort.disableDataReceivedListener();
                }
               
            }
            // ESPEC models get RTS raised on every open, even when the base open failed.
            if (model != null && model.ToUpper().Contains("ESPEC"))
            {   // this was part of the old startup.. and works, although they may have been preserving RTS for another purpose that I'm not doing
                commPort.setRTS();
            }
            return portOpened;
        }
    }

}
