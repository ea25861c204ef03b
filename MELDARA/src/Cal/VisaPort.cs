/*
 * Wraps the visa32 VISA calls for one instrument session. open builds an "::INSTR" resource string
 * from ioType, opens a resource manager on first use and a session into vi, and puts serial (ASRL)
 * resources into remote mode. SendCmd writes a command plus the line terminator. GetData, getInt,
 * getFloat, getDouble and readValue read replies, parsing text for serial resources and using
 * viScanf otherwise. sendString, hasNewData and getLine emulate a line queue by counting expected
 * replies, and failures are recorded through setError, which also logs them.
 */
using System;
using MELDARA.Common;
using System.Collections.Generic;

namespace MELDARA.Cal
{
    public class VisaPort
    {
        public string gpib;
        /// <summary>
        /// VISA resource name. A leading "ASRL" selects serial handling in open, getInt, getFloat
        /// and getDouble, and open appends "::INSTR" when it is missing.
        /// </summary>
        public string ioType;
        /// <summary>
        /// Resource manager handle; 0 means none is open, so open creates one and realClose closes
        /// and resets it.
        /// </summary>
        public int videfaultRM = 0;
        public int vi = 0;
        /// <summary>
        /// Status of the most recent VISA call; SendCmd and GetData treat negative values as
        /// errors.
        /// </summary>
        public int errorStatus = 0;
        public bool connected = false;
        public int timeout = 2000;
        public string systemRemoteCommand = "SYSTem:REMote";
        public string systemLocalCommand = "SYSTem:LOCal";
        private string lineTerminator = "\r\n";

        private List<string> dataQueue;
        /// <summary>
        /// Replies still awaited. sendString adds one, GetData and getLine each remove one without
        /// going below 0, and hasNewData reports nothing while it is 0.
        /// </summary>
        private int expectedCount = 0;
        /// <summary>
        /// Time of the last send or consumed line; hasNewData stops waiting 15 seconds after it.
        /// </summary>
        private DateTime expStart;
        private string lastError;

        public void clearError()
        {
            lastError = "";
        }

        public void disConnect()
        {
            clearError();
            connected = false;
        }

        /// <summary>
        /// Closes any existing session first, then opens the default resource manager if none is
        /// held, and then a session on the resource, so "GPIB0::22" becomes "GPIB0::22::INSTR".
        /// Returns false with the error text set when either VISA call fails.
        /// </summary>
        public bool open()
        {
            bool retVal = true;


            if (connected == true)
            {
                errorStatus = visa32.viClose(vi);
            }

            if (ioType == null)
            {
               ioType = "";
            }
            string command = ioType;
             
            
             
            try
            {
                 if (!ioType.EndsWith("::INSTR"))
                 {
                    command = string.Format("{0}::INSTR",ioType);
                 }
                 


                if (videfaultRM == 0)
                {
                    errorStatus = visa32.viOpenDefaultRM(out videfaultRM);
                    if (errorStatus != 0)
                    {
                        retVal = false;
                        setError( string.Format("Error {0} Opening RM on {1}",getVisaError(errorStatus),command));
                      }
                }
                
                errorStatus = visa32.viOpen(videfaultRM, command, 0, 0, out vi);
                if (errorStatus != 0)
                {
                    connected = false;
                    retVal = false;
                    setError(string.Format("Error {0} Connecting to {1}", getVisaError(errorStatus), command));
                }
                else
                {
                    connected = true;
                }
                if (ioType.StartsWith("ASRL"))
                {
                  
                    SendCmd(systemRemoteCommand);
                }
                
                
            }
            catch (Exception ex)
            {
                Logger.writeItem("VisaPort.open: ", string.Format("{0} {1} ", command, ex.Message));
            }
            
            return retVal;
        }

        /// <summary>
        /// Stores timeout and applies it in milliseconds to the current session; open does not
        /// reapply it, so a session opened later lacks it until this is called again.
        /// </summary>
        public void setTimeout(int timeout)
        {
            this.timeout = timeout;
            errorStatus = visa32.viSetAttribute(vi, visa32.VI_ATTR_TMO_VALUE, timeout);
        }

        /// <summary>
        /// Returns the instrument to local mode, then closes the session and the resource manager.
        /// The manager is closed even when no session was connected, and a failure is logged while
        /// the port is still marked disconnected.
        /// </summary>
        public void realClose()
        {
            if (connected == true) 
            {
                try
                {
                    SendCmd(systemLocalCommand);
                    errorStatus = visa32.viClose(vi);
                    errorStatus = visa32.viClose(videfaultRM);
                    videfaultRM = 0;
                    
                    connected = false;
                }
                catch (Exception ex)
                {
                    Logger.writeItem("VisaPort.realClose: ", string.Format("{0} {1} ",ioType, ex.Message));
                }  
            }
            if(videfaultRM != 0)
            {
                errorStatus = visa32.viClose(videfaultRM);
                videfaultRM = 0;
            }
            connected = false;
        }

        public bool isOpen()
        {
            return connected;
        }

        /// <summary>
        /// Applies 115200 baud, 8 data bits and the other fixed serial settings only when ioType is
        /// exactly "ASRL"; a name such as "ASRL1" skips them.
        /// </summary>
        public void setASRL()
        {
            if (ioType.CompareTo("ASRL") == 0)
            {
                ioType = "ASRL";
                errorStatus = visa32.viSetAttribute(vi, visa32.VI_ATTR_ASRL_BAUD, 115200);
                errorStatus = visa32.viSetAttribute(vi, visa32.VI_ATTR_ASRL_DATA_BITS, 8);
                errorStatus = visa32.viSetAttribute(vi, visa32.VI_ATTR_ASRL_PARITY, (short)0);
                errorStatus = visa32.viSetAttribute(vi, visa32.VI_ATTR_ASRL_STOP_BITS, (short)10);
                errorStatus = visa32.viSetAttribute(vi, visa32.VI_ATTR_ASRL_FLOW_CNTRL, (short)1);

                SendCmd("SYSTem:REMote");
            }
            
        }

        public void setLineTerminator(string lt)
        {
            lineTerminator = lt;
        }

        /// <summary>
        /// Appends lineTerminator to every command; returns false and sets the error when viPrintf
        /// reports a negative status or throws.
        /// </summary>
        public bool SendCmd(string SCPICmd)
         {
            bool retStatus = true;
            try
            {
                errorStatus = visa32.viPrintf(vi, SCPICmd + lineTerminator);

                if (errorStatus < 0)
                {
                    setError(string.Format("I/O Error Sending '{0}' Status={1}",SCPICmd,errorStatus));
                    retStatus = false;
                }
            }
            catch (Exception ex)
            {
                setError(string.Format("I/O Error Sending '{0}' Exception '{1}'", SCPICmd, ex.Message));
                retStatus = false;
            }
            return retStatus;
         }

         /// <summary>
         /// Reads up to 100 bytes with one viRead. Returns null on a failing status or an
         /// exception, except for one status value that is let through so its data is still
         /// examined. A reply with CR or LF in its last two characters is trimmed, so "1.234\r\n"
         /// gives "1.234". A reply without one is returned as is but sets a timeout error, and an
         /// empty read returns null.
         /// </summary>
         public string GetData()
         {
             string retVal = null;
            try
            {
                string getData;
                int maxBytes = 100;
                errorStatus = visa32.viRead(vi, out getData, maxBytes);

                if (errorStatus < 0 && errorStatus != -1073807339)
                {
                    setError(string.Format("GetData Error {0} ", getVisaError(errorStatus)));
                    return retVal;
                }

                string temp = getData;
                if (temp.Length > 0)
                {
                    if (temp[temp.Length - 1] == '\r' || temp[temp.Length -1] == '\n' ||
                        temp[temp.Length - 2] == '\r' || temp[temp.Length -2] == '\n')
                    {
                        temp = temp.TrimEnd(null);
                    }
                    else
                    {
                        setError(string.Format("Timed out with data '{0}", temp));
                    }
                    retVal = temp;

                    if (--expectedCount < 0)
                    {
                        expectedCount = 0;
                    }
                }
                else
                {
                    setError(string.Format("Timed out with no data GetData Error  {0} ", getVisaError(errorStatus)));
                }
            }
            catch (Exception ex)
            {
                setError(string.Format("GetData Exception '{0}'", ex.Message));
            }


            return retVal;
         }


         /// <summary>
         /// Serial resources parse the GetData text, which throws on non-numeric text; other
         /// resources let viScanf parse the reply.
         /// </summary>
         public int getInt()
         {
             int retVal = 0;

             if (ioType.StartsWith("ASRL"))
             {
                 // Serial replies are parsed from text.
                 retVal = Convert.ToInt32(GetData());
             }
             else
             {
                 errorStatus = visa32.viScanf(vi, "%d", out retVal);
             }
             
             return retVal;

         }

         public float getFloat()
         {
             float retVal;

             if (ioType.StartsWith("ASRL"))
             {
                 // Converts with the current culture, unlike getDouble, which uses invariant
                 // culture.
                 retVal = Convert.ToSingle(GetData());
             }
             else
             {
                 errorStatus = visa32.viScanf(vi, "%f", out retVal);
             }

             return retVal;

         }
         public double getDouble()
         {
             double retVal = 0;

             if (ioType.StartsWith("ASRL"))
            {
                retVal = Convert.ToDouble(GetData(), System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                errorStatus = visa32.viScanf(vi, "%lf", out retVal);
            }
    
             return retVal;
         }


        public void clearBuffer()
        {
            if (dataQueue != null)
            {
                dataQueue.Clear();
            }
            expectedCount = 0;
        }

        /// <summary>
        /// Pops the oldest line queued by hasNewData, or returns "" when the queue is empty; each
        /// pop lowers expectedCount and restarts the 15 second window.
        /// </summary>
        public string getLine()
        {
            string retVal = "";
            if (dataQueue != null && dataQueue.Count > 0)
            {
                retVal = dataQueue[0];
                dataQueue.RemoveAt(0);
                if (--expectedCount < 0)
                {
                    expectedCount = 0;
                }
                expStart = DateTime.Now;
            }
            return retVal;
        }

        /// <summary>
        /// Returns 0 when GetData gives null or text that does not parse.
        /// </summary>
        public double readValue()
        {
            string val = GetData();
            double retVal = 0;
            try
            {
                if (val != null)
                {
                    retVal = double.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
                retVal = 0;
            }

            return retVal;
        }

        /// <summary>
        /// Counts one more expected reply before writing, so hasNewData will poll for it.
        /// </summary>
        public void sendString(string msg)
        {
            expectedCount++;
            expStart = DateTime.Now;
            SendCmd(msg);
        }

        /// <summary>
        /// Polls only while replies are expected, and queued lines are returned first. After 15
        /// seconds without progress, expectedCount is zeroed and the window restarted, yet one
        /// GetData is still attempted. A received line is queued and the count raised again because
        /// GetData already lowered it, so one sendString, GetData and getLine take the count
        /// through 1, 0, 1, 0.
        /// </summary>
        public bool hasNewData()
        {
            if (expectedCount == 0)
            {
                return false;
            }
            if (dataQueue == null)
            {
                dataQueue = new List<string>();
            }
            if (dataQueue.Count > 0)
            {
                return true;
            }
            if (DateTime.Now.Subtract(expStart).TotalSeconds > 15)
            {
                // try clearing it out after 15 seconds
                expectedCount = 0;
                expStart = DateTime.Now;
            }
            string d = GetData();
            if (d != null && d.Length > 0)
            {
                dataQueue.Add(d);
                expectedCount++;
                return true;
            }
            return false;
        }

        public bool hasError()
        {
            // A null lastError is set to empty, so a new port reports no error.
            if (lastError == null)
            {
                lastError = "";
            }
            return lastError.Length > 0;
        }
         public string getError()
         {
             if (lastError == null)
             {
                 lastError = "";
             }
             return lastError;
         }

         public void setError(string msg)
         {
             lastError = msg;
             Logger.writeItem("VisaPort",msg);
         }

 
        /// <summary>
        /// Formats a status as its number, adding a short text for three known codes, as in
        /// "-1073807343 Remote Source Not found (check VISA ID)"; other codes get the number alone.
        /// </summary>
        public string getVisaError(int id)
        {
            string st ="";
            if (id == -1073807346)
            {
                st = "Invalid Object";
            }
            if (id == -1073807360)
            {
                st = "System Error";
            }
            if (id == -1073807343)
            {
                st = "Remote Source Not found (check VISA ID)";
            }
            
            return string.Format("{0} {1}",id.ToString(),st);
        }
    }
}
