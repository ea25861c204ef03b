/*
 * Drives an LCR meter over a serial port by writing text commands and then polling the port's
 * received lines for the replies. Callers use getInductance, getCapacitance, openTest or
 * shortTest. Each one sets up the meter, triggers it, scans received lines by index until the
 * wanted replies arrive or a tick-count limit passes, and closes the port. Results are left in
 * public fields, and the *Ready flags and readTimedOut tell the caller which values are valid.
 * Progress is raised through the listener event as a MeterEvent whose StatusValue moves between
 * StatusMin and StatusMax.
 */
using System;
using System.Threading;

namespace MELDARA.Common
{
    public class LCRMeter
    {
        // *********** LCR meter class implementation **************

        public bool resistanceReady;
        /// <summary>
        /// Each quantity has a parsed primary value, a parsed secondary value (_q) and the raw
        /// primary and secondary reply text. Its units are taken from the secondary reply.
        /// getLCRReading clears all of these before every reading.
        /// </summary>
        public double resistance;
        public double resistance_q;
        public string resistanceUnits;
        public string resistancePrimary;
        public string resistanceSecondary;
        public bool inductanceReady;
        public double inductance;
        public double inductance_q;
        public string inductanceUnits;
        public string inductancePrimary;
        public string inductanceSecondary;
        public bool capacitanceReady;
        public double capacitance;
        public double capacitance_q;
        public string capacitanceUnits;
        public string capacitancePrimary;
        public string capacitanceSecondary;
        /// <summary>
        /// openTest and shortTest set the Ready flag when a line starting with OPEN: or SHOR: is
        /// seen. The Status flag becomes true when that line contains OK and false when it contains
        /// FAIL. It keeps its previous value for any other reply, or when no reply arrives in time.
        /// </summary>
        public bool OpenTestReady;
        public bool OpenTestStatus;
        public bool ShortTestReady;
        public bool ShortTestStatus;
        /// <summary>
        /// Set true by getLCRReading when its poll loop ran out of time or any exception was
        /// caught.
        /// </summary>
        public bool readTimedOut;
        /// <summary>
        /// When true, getLCRReading sends the LCRVolt level and the LEVE commands before its usual
        /// setup.
        /// </summary>
        public bool resetVoltage = false;

        // The core of the LCR meter commands is stored here so we can change it someday.


        public string LCRFreq = "10.0000";
        /// <summary>
        /// LCRFreq goes into the MAIN:FREQ command only for capacitance, since inductance always
        /// uses 0.30000. LCRVolt goes into MAIN:VOLT only when resetVoltage is set. Both are sent
        /// exactly as stored.
        /// </summary>
        public string LCRVolt = "1.000";

        public SerialCommPort commPort;

        /// <summary>
        /// Copied into the port's writeDelay each time open runs, so a change takes effect on the
        /// next open.
        /// </summary>
        public int writeDelay = 100;

        public LCRMeter(SerialCommPort port)
        {
            commPort = port;

            // The read loops below take replies as whole lines through getLine(index), so the port
            // is put into line mode here.
            commPort.readByLine = true; 
        }

        public bool isOpen()
        {
            return commPort.isOpen();
        }

        /// <summary>
        /// Starts fresh every time: the port's buffer is cleared, and an already open port is
        /// closed with a 200 ms pause before reopening. A COMU? query is then written.
        /// getLCRReading always goes through here; openTest and shortTest do so only when the port
        /// is closed.
        /// </summary>
        public void open()
        {
            commPort.writeDelay = writeDelay;
            commPort.clearBuffer();

            if (commPort.isOpen())
            {
                commPort.close();
                System.Threading.Thread.Sleep(200);
            }
            commPort.open();

            commPort.write("COMU?\n\r"); // Check on the port.
            
        }

        /// <summary>
        /// Writes a series of setting queries followed by COMU:OVER and COMU:OFF. commands. It
        /// reads no replies and leaves the port open.
        /// </summary>
        public void test()
        {
            // For test purposes - use this to query the LCR meter settings.

            open();

            commPort.write("MAIN:SPEE?\n\r"); 
            commPort.write("MAIN:DISP?\n\r"); 
            commPort.write("MAIN:MODE?\n\r"); 
            commPort.write("MAIN:CIRC?\n\r"); 
            commPort.write("MAIN:FREQ?\n\r"); 
            commPort.write("MAIN:VOLT?\n\r"); 
            commPort.write("MAIN:TRIG?\n\r");
            commPort.write("MAIN:R.H.?\n\r");
            commPort.write("MAIN:C.V.?\n\r");

            commPort.write("MAIN:BIAS?\n\r");
            commPort.write("MAIN:PPM.?\n\r");

            commPort.write("SORT:NOMV?\n\r");

            commPort.write("MEMO:NUMB?\n\r");
            commPort.write("OFFS:OPEN?\n\r");
            commPort.write("STEP:AVER?\n\r");
            commPort.write("COMU:MONO?\n\r");

            commPort.write("COMU:OVER\n\r");
            commPort.write("COMU:OFF.\n\r");

        }


        public void close()
        {
            commPort.close();
        }

        /// <summary>
        /// Results land in the inductance fields, plus the resistance fields only when
        /// includeResistance is true.
        /// </summary>
        public void getInductance(bool includeResistance)
        {
            getLCRReading("I", includeResistance);
        }

        public void getCapacitance()
        {
            getLCRReading("C", true); // Always samples resistance!!
        }

        /// <summary>
        /// Adds to the event's StatusValue and raises listener. With no subscriber, StatusValue is
        /// not touched at all.
        /// </summary>
        private void IncrementCounter(MeterEvent e, int Value = 1)
        {
            if (listener != null)
            {
                e.StatusValue += Value;
                listener(this, e);
            }

        }

        /// <summary>
        /// Sets an absolute StatusValue instead of adding. The poll loops and TimeDelay use it to
        /// report elapsed milliseconds.
        /// </summary>
        private void SetCounter(MeterEvent e, int Value)
        {
            if (listener != null)
            {
                e.StatusValue = Value;
                listener(this, e);
            }

        }

        /// <summary>
        /// rtype "I" selects mode LQ at 0.30000 and "C" selects mode CD at LCRFreq. Any other value
        /// sends no mode or frequency, and the loop then waits only for resistance, if it was
        /// requested. Before polling, the method sleeps about 1.1 s, or about 2.2 s with
        /// resistance.
        /// </summary>
        public void getLCRReading(string rtype, bool includeResistance)
        {
            // Everything is reset first, so a reading that fails before any reply leaves zeros,
            // empty strings and false flags rather than values from the previous call.
            resistanceReady = false;
            inductanceReady = false;
            capacitanceReady = false;

            capacitance = 0.0;
            capacitance_q = 0.0;
            capacitancePrimary = "";
            capacitanceSecondary = "";
            capacitanceUnits = "";
            inductance = 0.0;
            inductance_q = 0.0;
            inductancePrimary = "";
            inductanceSecondary = "";
            inductanceUnits = "";
            resistance = 0.0;
            resistance_q = 0.0;
            resistancePrimary = "";
            resistanceSecondary = "";
            resistanceUnits = "";
            readTimedOut = false;

            // Status bar updates
            MeterEvent e = new MeterEvent();
            e.StatusMin = 0;
            e.StatusValue = 0;
            // The setup phase raises the counter once per step. With resetVoltage on, rtype "I" or
            // "C" and resistance included, that is 4 + 3 + 2 + 7 + 2 + 1 = 19 steps, within this
            // maximum of 20.
            e.StatusMax = 20;
            // --

            try
            {
                int readIndex = commPort.readIndex;
                open();

                readIndex = 0;

                // Puts the trigger into manual, sends the LCRVolt level, then writes LEVE:MENU
                // followed by LEVE:MAIN.
                if (this.resetVoltage)
                {
                    commPort.write("MAIN:TRIG:MANU\n\r");
                    IncrementCounter(e);

                    commPort.write(string.Format("MAIN:VOLT {0}\n\r", LCRVolt));
                    IncrementCounter(e);

                    commPort.write("LEVE:MENU\n\r");
                    IncrementCounter(e);

                    commPort.write("LEVE:MAIN\n\r");
                    IncrementCounter(e);
                }

                // The speed, mode and trigger commands are each written here and again after the
                // circuit, frequency, C.V. and COMU:OVER commands.
                commPort.write("MAIN:SPEE:SLOW\n\r");
                IncrementCounter(e);

                if (rtype.Equals("I"))
                    commPort.write("MAIN:MODE:LQ\n\r");

                if (rtype.Equals("C"))
                    commPort.write("MAIN:MODE:CD\n\r");

                IncrementCounter(e);

                commPort.write("MAIN:TRIG:MANU\n\r");
                IncrementCounter(e);

                if (rtype.Equals("I"))
                {
                    commPort.write("MAIN:CIRC:SERI\n\r");
                    IncrementCounter(e);
                    commPort.write("MAIN:FREQ 0.30000\n\r");
                    IncrementCounter(e);
                }

                if (rtype.Equals("C"))
                {
                    commPort.write("MAIN:CIRC:SERI\n\r");
                    IncrementCounter(e);
                    commPort.write(string.Format("MAIN:FREQ {0}\n\r", LCRFreq));
                    IncrementCounter(e);
                }


                commPort.write("MAIN:C.V.:OFF.\n\r");
                IncrementCounter(e);
         
                commPort.write("COMU:OVER\n\r");
                IncrementCounter(e);

                commPort.write("MAIN:SPEE:SLOW\n\r");
                IncrementCounter(e);

                if (rtype.Equals("I"))
                    commPort.write("MAIN:MODE:LQ\n\r");

                if (rtype.Equals("C"))
                    commPort.write("MAIN:MODE:CD\n\r");

                IncrementCounter(e);

                commPort.write("MAIN:TRIG:MANU\n\r");
                IncrementCounter(e);

                // Polling sets readMode from the last MAIN:MODE line seen. Each later PRIM or SECO
                // line is stored as inductance, resistance or capacitance according to that mode.
                commPort.write("MAIN:MODE?\n\r"); // Return could be LQ or RQ
                IncrementCounter(e);

                // Send a trigger command and get the result.

                System.Threading.Thread.Sleep(100);
                // MAIN:STAR triggers a measurement. The port is flushed, then the thread waits 1 s
                // before the next command is written.
                commPort.write("MAIN:STAR\n\r");
                commPort.flush();
                IncrementCounter(e);
                System.Threading.Thread.Sleep(1000);



                // If resistance requested, read the resistance as well.

                if (includeResistance)
                {
                    // Switches to mode RQ and triggers again. readMode must change to RQ through a
                    // MAIN:MODE line before the next PRIM/SECO pair is stored as resistance.
                    commPort.write("MAIN:MODE:RQ\n\r");
                    IncrementCounter(e);
                    System.Threading.Thread.Sleep(100);
                    commPort.write("MAIN:STAR\n\r");
                    commPort.flush();
                    IncrementCounter(e);
                    System.Threading.Thread.Sleep(1000);
                }

                // The mode is set back to LQ or CD after both triggers.
                if (rtype.Equals("I"))
                    commPort.write("MAIN:MODE:LQ\n\r");

                if (rtype.Equals("C"))
                    commPort.write("MAIN:MODE:CD\n\r");

                IncrementCounter(e);

                int startCount = System.Environment.TickCount;
                // The loop is limited by elapsed milliseconds, not by passes. maxCount 10000
                // allows about 10 s, and count is the TickCount difference, which is also the
                // progress value.
                int maxCount = 10000;
                int count = 0;

                string data2 = "";
                string readMode = "";

                e.StatusMin = 0;
                e.StatusMax = maxCount;
                e.StatusValue = 0;

                // Runs while any requested value still lacks its ready flag. Example: rtype "I"
                // with includeResistance false ends as soon as an LQ SECO line arrives, because
                // that branch also marks resistance ready.
                while (((!resistanceReady && includeResistance) || (!inductanceReady && rtype.Equals("I")) || (!capacitanceReady && rtype.Equals("C"))) && (count < maxCount))
                {
                    count = System.Environment.TickCount - startCount;
                    SetCounter(e, count);

                    data2 = commPort.getLine(readIndex);

                    // readIndex moves only past non-empty lines. An empty result means nothing new
                    // yet, so the same index is read again.
                    if (data2.Length > 0)
                        readIndex++;

                    if (!data2.StartsWith("MAIN:TRIG"))
                    {

                        if (data2.StartsWith("MAIN:MODE"))
                        {
                            // The mode is the two characters from index 10, so a line "MAIN:MODE
                            // LQ" gives "LQ". A line shorter than 12 characters throws, and the
                            // reading ends as timed out.
                            readMode = data2.Substring(10, 2);
                        }
                        else if (data2.StartsWith("MAIN:PRIM"))
                        {
                            // The value follows the nine-character prefix. PRIM lines store only
                            // the number and raw text; the ready flags are set by the matching
                            // SECO line, so each reading needs both lines.
                            string val = data2.Substring(9).Trim();
                            int pos = 0;
                            double v = getNumber(val, ref pos);

                            if (pos < val.Length)
                            {
                                string units = val.Substring(pos);
                            }
                            
                            if (readMode.Equals("LQ"))
                            {
                                inductance = v;
                                inductancePrimary = val;
                            }

                            else if (readMode.Equals("RQ"))
                            {
                                // Resistance and capacitance are stored as absolute values, while
                                // inductance keeps its sign.
                                resistance = Math.Abs(v);
                                resistancePrimary = val;

                            }

                            else if (readMode.Equals("CD"))
                            {
                                capacitance = Math.Abs(v);
                                capacitancePrimary = val;
                            }
                            else if (readMode.Equals("CR"))
                            {
                                // CR replies are stored exactly like CD replies.
                                capacitance = Math.Abs(v);
                                capacitancePrimary = val;
                            }
                        }
                        else if (data2.StartsWith("MAIN:SECO"))
                        {
                            string val = data2.Substring(9).Trim();
                            int pos = 0;
                            double v = getNumber(val, ref pos);

                            string units = "";

                            if (pos < val.Length)
                            {
                                units = val.Substring(pos);
                            }

                            // A SECO line completes a reading: the secondary value, its raw text
                            // and its units are stored, and the ready flag is set.
                            if (readMode.Equals("LQ"))
                            {
                                inductance_q = v;
                                inductanceSecondary = val;
                                inductanceReady = true;
                                inductanceUnits = units;

                                // Without a resistance request, resistance is marked ready with
                                // zeros so the loop condition can end. The flag is cleared again
                                // after the loop.
                                if (!includeResistance)
                                {
                                    resistance = 0.0;
                                    resistance_q = 0.0;
                                    resistanceReady = true;
                                }

                            }
                            else if (readMode.Equals("RQ"))
                            {
                                resistance_q = Math.Abs(v);
                                resistanceSecondary = val;
                                resistanceReady = true;
                                resistanceUnits = units;
                            }
                            else if (readMode.Equals("CD"))
                            {
                                capacitance_q = Math.Abs(v);
                                capacitanceSecondary = val;
                                capacitanceReady = true;
                                capacitanceUnits = units;
                            }
                            else if (readMode.Equals("CR"))
                            {
                                capacitance_q = Math.Abs(v);
                                capacitanceSecondary = val;
                                capacitanceReady = true;
                                capacitanceUnits = units;
                            }

                        }
                        else
                        {
                            // Empty lines and unrecognised lines both pause 100 ms before the next
                            // poll.
                            System.Threading.Thread.Sleep(100);
                        }

                    }

                }
                // Only an exit by time is flagged. Ending with count below maxCount means every
                // requested flag was set.
                if (count >= maxCount)
                {
                    readTimedOut = true;
                }

            }
            catch (Exception)
            {
                // Any exception, whether from the port or from parsing a reply, is reported only
                // through readTimedOut. Execution then continues to COMU:OFF. and close below.
                readTimedOut = true;
            }

            // Resistance is reported ready only when it was asked for, which undoes the
            // placeholder set in the LQ branch.
            if (includeResistance == false)
            {
                resistanceReady = false;
            }

            // Written in every case that reaches this point, including after a caught exception.
            commPort.write("COMU:OFF.\n\r");

            // Disconnect from the analyzer.
            close();
        }


        /// <summary>
        /// Spins on TickCount for DelayTime milliseconds, raising listener with the elapsed time.
        /// The calling thread stays busy for the whole wait.
        /// </summary>
        private void TimeDelay(int DelayTime)
        {
            MeterEvent e = new MeterEvent();

            int startCount = System.Environment.TickCount;
            int count = 0;

            e.StatusMin = 0;
            e.StatusMax = DelayTime;
            e.StatusValue = 0;

            while (count < DelayTime)
            {
                count = System.Environment.TickCount - startCount;
                SetCounter(e, count);
            }

            return;
        }

        /// <summary>
        /// Enters the offset menu, sends OFFS:OPEN and waits 15 s, then scans for about 2 s for a
        /// line starting OPEN:. Unlike getLCRReading, it reuses an already open port and scans from
        /// the port's readIndex taken before the commands, rather than from 0.
        /// </summary>
        public void openTest()
        {
            // Status bar updates
            MeterEvent e = new MeterEvent();
            e.StatusMin = 0;
            e.StatusValue = 0;
            e.StatusMax = 10;
            // --

            if (!commPort.isOpen())
                open();

            int readIndex = commPort.readIndex;

            commPort.write("COMU:OVER\n\r");
            IncrementCounter(e);

            commPort.write("LEVE:OFFS\n\r");
            IncrementCounter(e);
            System.Threading.Thread.Sleep(1000);

            commPort.write("OFFS:OPEN\n\r");
            IncrementCounter(e);
            TimeDelay(15000);

            commPort.write("COMU:OFF.\n\r");
            IncrementCounter(e);


            // Ready is cleared only here, after the commands, so it is meaningful only once this
            // method returns.
            OpenTestReady = false;

            int startCount = System.Environment.TickCount;
            int maxCount = 2000;
            int count = 0;
            string data2 = "";

            e.StatusMin = 0;
            e.StatusMax = maxCount;
            e.StatusValue = 0;


            while (!OpenTestReady && (count < maxCount))
            {
                count = System.Environment.TickCount - startCount;
                SetCounter(e, count);

                data2 = commPort.getLine(readIndex);

                if (data2.Length > 0)
                    readIndex++;

                if (data2.StartsWith("OPEN:"))
                {
                    OpenTestReady = true;
                    if (data2.Contains("OK"))
                    {
                        OpenTestStatus = true;
                    }
                    else if (data2.Contains("FAIL"))
                    {
                        OpenTestStatus = false;
                    }
                }
            }

            close();
        }

        /// <summary>
        /// Follows the same sequence as openTest, using OFFS:SHOR and a SHOR: reply to fill
        /// ShortTestReady and ShortTestStatus.
        /// </summary>
        public void shortTest()
        {
            // Status bar updates
            MeterEvent e = new MeterEvent();
            e.StatusMin = 0;
            e.StatusValue = 0;
            e.StatusMax = 10;
            // --

            if (!commPort.isOpen())
                open();

            int readIndex = commPort.readIndex;

            commPort.write("COMU:OVER\n\r");
            IncrementCounter(e);

            commPort.write("LEVE:OFFS\n\r");
            IncrementCounter(e);
            System.Threading.Thread.Sleep(1000);

            commPort.write("OFFS:SHOR\n\r");
            IncrementCounter(e);
            TimeDelay(15000);


            commPort.write("COMU:OFF.\n\r");
            IncrementCounter(e);


            ShortTestReady = false;

            int startCount = System.Environment.TickCount;
            int maxCount = 2000;
            int count = 0;
            string data2;

            e.StatusMin = 0;
            e.StatusMax = maxCount;
            e.StatusValue = 0;


            while (!ShortTestReady && (count < maxCount))
            {
                count = System.Environment.TickCount - startCount;
                SetCounter(e, count);

                data2 = commPort.getLine(readIndex);

                if (data2.Length > 0)
                    readIndex++;

                if (data2.StartsWith("SHOR:"))
                {
                    ShortTestReady = true;
                    if (data2.Contains("OK"))
                    {
                        ShortTestStatus = true;
                    }
                    else if (data2.Contains("FAIL"))
                    {
                        ShortTestStatus = false;
                    }
                }
            }

            close();
        }

        /// <summary>
        /// Keeps every digit, '.' and '-' in value, wherever they appear, and sets pos to the
        /// number of characters kept. Example: "-3.30mH" yields -3.3 with pos 5, so Substring(pos)
        /// gives "mH". pos equals the start of the units only when all kept characters come first.
        /// </summary>
        double getNumber(string value, ref int pos)
        {
            string s = "";

            // Null or empty input returns 0 and leaves pos as the caller passed it.
            if ((value == null) || (value.Length == 0))
                return 0; // Numeric error.

            pos = 0;

            foreach (char c in value)
            {
                if (Char.IsNumber(c) || c.Equals('.') || c.Equals('-'))
                {
                    s += c;
                    pos++;
                }
            }

            // A string with no numeric characters, such as units alone, gives 0 with pos 0.
            if (s.Length == 0)
                s = "0.0";

            // Parsing uses the invariant culture, so '.' is always the decimal mark whatever the
            // locale.
            return double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Raised with a MeterEvent during setup steps, poll loops and TimeDelay. Nothing is
        /// reported while no handler is attached.
        /// </summary>
        public event EventHandler listener;

    }

}
