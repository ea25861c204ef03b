/*
 * Holds the state of one gauge channel: its serial tag, calibration coefficients, packet counters,
 * a list of OEMLoud entries, and the control-word flags, gates and sample rate of its control
 * program. The serial tag drives classification: isVibration, isPressure, isTemperature and
 * isDischarge test substrings of it. parseControlProgram and SetGaugeSampling branch on
 * isVibration, so serial must be set before those run. parseControlProgram reads the control
 * program, unpacks the control word into the boolean flags and calls SetSelectedMode.
 * ChnageSelectedMode goes the other way, setting flags from a chosen mode and recomputing gates
 * through CalcGateTimes, and SetGaugeSampling repacks the flags and writes the control word, the
 * gates or vibCount, and a rate chosen by currentMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MELDARA.Common;
using MELDARA.Cal;
using System.IO;

namespace MELDARA.Gauge
{
    public class FSKChannel
    {
        public bool enabled;
        public string serial;		// Channel Serial Tag
        /// <summary>
        /// FSKConfig.createConfig and parseConfigInfo set this to the channel's list index;
        /// createConfig's pressure branch tests for index 2.
        /// </summary>
        public int chanNo;			// 0 = XTal, 1 = Temp, 2 = Press, 3 = Vibe
        /// <summary>
        /// Byte offset of this channel's entry in the config image: parseConfigInfo seeks to it,
        /// and createConfig replaces it with the position where it wrote the entry.
        /// </summary>
        public int coeffPtr;		// Absolute Pointer to Channels
        /// <summary>
        /// Highest coefficient index: coefficient arrays are sized polyFit + 1 and are read and
        /// written from index polyFit down to 0.
        /// </summary>
        public int polyFit;			// Polynomial Fit for Breakpoint
        public double multiplier;	// Multiplier

        public int tCompFit;				// Polynomial Fit for Temp Comp
        public double[] tc;			// Temperature Coefficients 
        public int calibType;
        public int noOfTemps;
        public double[] calTemps;
        /// <summary>
        /// Indexed [temperature, term] when calibType is 1, otherwise a square table of size
        /// polyFit + 1 in both dimensions.
        /// </summary>
        public double[,] prCoeff;
        /// <summary>
        /// Only columns 1 and 0 are read or written for each temperature.
        /// </summary>
        public double[,] tcCoeff;
        public double[] coeff;

        // User Parameters
        public double resistor;
        public double freq;	    

        public System.DateTime timeStamp;
        public double gtime;					// Time since last reset
        public int packetCount;
        public int errorCount;
        public int hiSignal;
        public int lowSignal;
        public double errorPercent;

        public int toolType;
        public int toolRev;
        public int control;

        /// <summary>
        /// These flags mirror bits of control: 0x01 TempEnabled, 0x02 PressEnabled, 0x04 Mode, 0x08
        /// Echo, 0x10 Busy, 0x20 CalF, 0x40 Sec.
        /// </summary>
        public bool TempEnabled;
        public bool PressEnabled;
        public bool Mode;
        public bool Echo;
        public bool Sec;
        public bool Busy;
        public bool CalF;
        /// <summary>
        /// After parsing, a non-vibration channel holds seconds (raw byte / 10); a vibration
        /// channel keeps the raw byte, which also feeds vibCount.
        /// </summary>
        public double tempGate;
        public double pressGate;
        /// <summary>
        /// Seconds after parsing; when Sec is clear the raw value was in tenths and is divided by
        /// 10.
        /// </summary>
        public double sampleRate;
        public int vibCount; // VibCount
        /// <summary>
        /// SetGaugeSampling passes this to CalcSampleRatio in the single-channel modes.
        /// </summary>
        public int Ratio;

        /// <summary>
        /// Each alias shares its value with a primary member, so Normal == NormalTP and a switch
        /// cannot list both.
        /// </summary>
        public enum SelectedModes { NormalTP, AutoTP, TempOnly, PressOnly, Normal = NormalTP, Fast = AutoTP, FastLowTemp = TempOnly, FastLowPress = PressOnly };

        // GENII PROGRAMMING ATTRIBUTES
        public SelectedModes currentMode;
        public double temp;
        public double press;
        public string units;

        public byte addr;

        // VIBRATION or Other parameters
        public double xvib;
        public double yvib;
        /// <summary>
        /// Created on the first addLoud; parseLoud leaves exactly seven entries.
        /// </summary>
        public List<OEMLoud> loud;

        public string dateCalib;
        public string dateVerified;

        // Constructors
        public FSKChannel()
        {
            // serial stays null here; isTemperature returns false for null, but the other
            // predicates call serial.Contains directly and would throw.
            polyFit = 0;
            multiplier = 1;
        }
        /// <summary>
        /// FSKConfig.setDefaults uses this overload for the vibration axes, with fit 1 and
        /// multiplier 1.
        /// </summary>
        public FSKChannel(string serial, int fit, double mult)
        {
            this.serial = serial;
            this.polyFit = fit;
            this.multiplier = mult;
        }
        public FSKChannel(string serial)
        {
            this.serial = serial;
            this.polyFit = 0;
            this.multiplier = 1;
        }

        /// <summary>
        /// Copies only the calibration dates, type, fit and temperature count; the coefficient
        /// arrays are not taken from calData here.
        /// </summary>
        public void setCoefficients(CalibrationData calData)
        {
            this.dateCalib = calData.DateCalib;
            this.dateVerified = calData.DateVerified;
            this.calibType = calData.CalibType;
            this.polyFit = calData.PrFit;
            this.noOfTemps = calData.NoTemps;
        }

        /// <summary>
        /// isVibration is checked before the arrays are dropped, so vibration channels keep coeff,
        /// prCoeff, tcCoeff and calTemps; tc is cleared for every channel.
        /// </summary>
        public void clearCoeffs()
        {
            dateCalib = "";
            dateVerified = "";
            calibType = 0;
            polyFit = 0;
            noOfTemps = 0;
            if (!isVibration())
            {
                coeff = null;
                prCoeff = null;
                tcCoeff = null;
                calTemps = null;
            }
            tc = null;
        }

        public bool isDischarge()
        {
            // Case-sensitive, so any uppercase D anywhere in the serial matches.
            return (serial.Contains("D"));
        }
        public bool isXtal()
        {
            return (serial.Contains("Xtal"));
        }
        public bool isVibration()
        {
            // A 'V' counts unless the serial contains VOLT in any case, and VIB in any case always
            // counts: "LineVoltNo" is not vibration, "VibXSN" is.
            return ((serial.Contains("V") && !serial.ToUpper().Contains("VOLT")) || serial.ToUpper().Contains("VIB"));
        }
        public bool isPressure()
        {
            // Assume ends with "P/A" if the other are not on this gauge..
            bool isInlet = (serial.ToUpper().Contains("PR") || serial.EndsWith("P") || serial.EndsWith("I") || serial.EndsWith("D") 
                || (!isVibration() && !isTemperature() && !serial.ToUpper().Contains("XTAL") && !serial.ToUpper().Contains("VOLT")));
            return (isInlet);
        }
        public bool isTemperature()
        {
            // Any TE in any case matches, e.g. "IntTeGSN" or "TempGSN".
            return (serial != null  && serial.ToUpper().Contains("TE"));
        }

        public void addLoud(OEMLoudType type)
        {
            addLoud(new OEMLoud(type));
        }
        public void addLoud(ushort bits)
        {
            addLoud(new OEMLoud(bits));
        }
        /// <summary>
        /// Appends to loud, creating the list on first use.
        /// </summary>
        public void addLoud(OEMLoud l)
        {
            if (loud == null)
            {
                loud = new List<OEMLoud>();
            }
            loud.Add(l);
        }

        /// <summary>
        /// Clears existing entries first, so a second call replaces the list instead of appending;
        /// reads seven 16-bit words, each wrapped in an OEMLoud by addLoud.
        /// </summary>
        public void parseLoud(System.IO.BinaryReader reader)
        {
            if (loud != null)
            {
                loud.Clear();
            }

            ushort bits;
            for (int i = 0; i < 7; i++)
            {
                bits = (ushort)Parser.readHighInt16(reader);
                addLoud(bits);
            }
        }


        /// <summary>
        /// loud must hold at least seven entries, as parseLoud leaves it; each entry's control word
        /// is written in the same 16-bit form parseLoud reads.
        /// </summary>
        public void composeLoud(BinaryWriter bw)
        {
            for (int i = 0; i < 7; i++)
            {
                int temp1 = loud[i].getControlWord();
                Writers.writeHigh16(bw, temp1);
            }
        }

        public void parseCounts(System.IO.BinaryReader reader)
        {
            // Field order is fixed: two 32-bit counters, then the low signal before the high
            // signal.
            packetCount = Parser.readHighInt32(reader);
            errorCount = Parser.readHighInt32(reader);
            lowSignal = Parser.readHighInt16(reader);
            hiSignal = Parser.readHighInt16(reader);
        }

        /// <summary>
        /// Reads in order: tool type and revision bytes, an 8-byte serial, the control word, two
        /// gate bytes, the sample rate, then eight trailing bytes that are read and discarded.
        /// serial is assigned before the isVibration check further down, which depends on it.
        /// </summary>
        public void parseControlProgram(System.IO.BinaryReader reader)
        {
            toolType = reader.ReadByte();
            toolRev = reader.ReadByte();

            // Get Serial #
            byte[] bytes = new byte[9];
            for (int i = 0; i < 8; i++) { bytes[i] = reader.ReadByte(); }
            bytes[8] = 0;
            // Trim does not remove NUL characters, so a leading NUL empties the serial and
            // trailing NULs are stripped by the loop below.
            serial = Encoding.ASCII.GetString(bytes,0,8).Trim();
            if (serial.Length > 0 && serial[0] == 0)
            {
                serial = "";
            }
            else
            {
                bytes[8] = 0;
            }
            while (serial.Length > 0 && serial[serial.Length-1] == 0)
            {
                serial = serial.Remove(serial.Length - 1);
            }

            control = Parser.readHighInt16(reader);

            // Only the seven low bits become flags; higher bits stay in control, and
            // SetGaugeSampling keeps them.
            TempEnabled = (control & 0x01) > 0;
            PressEnabled = (control & 0x02) > 0;
            Mode = (control & 0x04) > 0;
            Echo = (control & 0x08) > 0;
            Busy = (control & 0x10) > 0;
            CalF = (control & 0x20) > 0;
            Sec = (control & 0x40) > 0;

            tempGate = (double)reader.ReadByte();
            pressGate = (double)reader.ReadByte();

            // For Vibration, we do not divide by 10 and instead use Vibcount.
            if (isVibration())
            {   vibCount = (int)(tempGate * 256 + pressGate);    }
            else
            {   tempGate = tempGate / 10.0; pressGate = pressGate / 10.0; }

            sampleRate = Parser.readHighInt16(reader);

            // Set ChannelMode from parsed control word..
            this.SetSelectedMode();

            // With Sec clear the rate is in tenths, so a raw 25 becomes 2.5.
            if (!Sec) // It is not in Seconds yet...
            { sampleRate = sampleRate / 10.0;  }

            // Remaining Bytes (Extra/NA)
            for (int i = 0; i < 8; i++)
            { bytes[i] = reader.ReadByte(); }

        }

        /// <summary>
        /// Writes three 16-bit words: the control word rebuilt from the flags, the gate word, and a
        /// rate from CalcSampleRate or CalcSampleRatio depending on currentMode.
        /// </summary>
        public void SetGaugeSampling(BinaryWriter bw)
        {
            //Some Reserved bits that we need
            int temp = control >> 7;
            // The bits above 0x40 were saved in temp, so only the seven flag bits come from the
            // booleans.
            control = 0;
            control |= (byte)((TempEnabled) ? 0x01 : 0x00);
            control |= (byte)((PressEnabled) ? 0x02 : 0x00);
            control |= (byte)((Mode) ? 0x04 : 0x00);
            control |= (byte)((Echo) ? 0x08 : 0x00);
            control |= (byte)((Busy) ? 0x10 : 0x00);
            control |= (byte)((CalF) ? 0x20 : 0x00);
            control |= (byte)((Sec) ? 0x40 : 0x00);
            // Restores the saved upper bits.
            control |= (temp << 7);

            // Gates are written in tenths, one byte each, except on vibration where vibCount is
            // written; a value over 25.5 s loses its high bits in createHigh16.
            Writers.writeHigh16(bw, control); Writers.writeHigh16(bw, isVibration() ? createHigh16(vibCount >> 8, vibCount) : createHigh16((int)(tempGate * 10), (int)(pressGate * 10)));

            long sampRate = 0;
            // The two-channel modes write the rate itself, and the single-channel modes write
            // Ratio scaled against sampleRate.
            switch (currentMode)
            {
                case SelectedModes.NormalTP:
                case SelectedModes.AutoTP:
                    sampRate = CalcSampleRate((float)sampleRate);
                    break;
                case SelectedModes.TempOnly:
                case SelectedModes.PressOnly:
                    sampRate = CalcSampleRatio(this.Ratio);
                    break;
            }
            Writers.writeHigh16(bw, (int)sampRate);
        }

        /// <summary>
        /// Packs equal temperature and pressure gates, in tenths, as gate &lt;&lt; 8 | gate. The
        /// rate is reduced by 0.38 in total and halved, then clamped to 0.1..2.3. Example: 2.0
        /// gives 1.62, then 0.81, which rounds to 0.8 and becomes 8, giving 8 * 256 + 8 = 2056.
        /// </summary>
        public long CalcTimeGates(float sampRate)
        {
            sampRate = (float)(Math.Round(sampRate, 1) - 0.09 - 0.29);
            sampRate = sampRate / 2;
            if (sampRate < 0.1) { sampRate = 0.1f; }
            if (sampRate > 2.3) { sampRate = 2.3f; }
            long temp = (long)(Math.Round(sampRate, 1) * 10);
            return SHL(temp, 8) | temp;
        }
        /// <summary>
        /// Shifts by multiplying with 2^Places, so SHL(3, 8) = 768.
        /// </summary>
        public long SHL(long Num, int Places)
        {
            return (long)(Num * Math.Pow(2, Places));
        }

        /// <summary>
        /// Clamps the rate to 0.1..255, then encodes it in seconds if SingRateInSeconds holds and
        /// in tenths otherwise: 3.0 gives 3, and 2.5 gives 25.
        /// </summary>
        public long CalcSingleRate(float SingRate)
        {
            long dblTemp = 0;
            if (SingRate < 0.1) { SingRate = 0.1f; }
            if (SingRate > 255) { SingRate = 255; }
            if (SingRateInSeconds(SingRate))
            {
                dblTemp = (long)(Math.Round(SingRate, 0));
            }
            else
            {
                dblTemp = (long)(Math.Round((SingRate * 10), 0));
            }
            return dblTemp;
        }

        public bool SingRateInSeconds(float SingRate)
        {
            bool blnTemp = false;
            // True above 25.5, or when the value is whole after rounding to one decimal.
            if (SingRate > 25.5) { blnTemp = true; }
            else if (((Math.Round(SingRate, 1)) * 10) % 10 == 0) { blnTemp = true; }
            else { blnTemp = false; }
            return blnTemp;
        }

        /// <summary>
        /// Same encoding as CalcSingleRate over 0.6..65535, using SampRateInSeconds: 10 gives 10,
        /// 2.5 gives 25, and 7000.3 gives 7000.
        /// </summary>
        public long CalcSampleRate(float SampRate)
        {
            long dblTemp = 0;
            if (SampRate < 0.6) { SampRate = 0.6f; }
            if (SampRate > 65535) { SampRate = 65535; }
            if (SampRateInSeconds(SampRate))
            {
                dblTemp = (long)(Math.Round(SampRate, 0));
            }
            else
            {
                dblTemp = (long)(Math.Round((SampRate * 10), 0));
            }

            return dblTemp;
        }

        public bool SampRateInSeconds(float SampRate)
        {
            bool blnTemp = false;
            // 6553.5 is the largest value whose tenths, 65535, still fit 16 bits.
            if (SampRate > 6553.5) { blnTemp = true; }
            else if (((Math.Round(SampRate, 1)) * 10) % 10 == 0) { blnTemp = true; }
            else { blnTemp = false; }
            return blnTemp;
        }

        /// <summary>
        /// Clamps the ratio against sampleRate, then encodes it in seconds or tenths according to
        /// sampleRate. A ratio of 0 skips all clamping and yields 0. Example: rate 5 and ratio 3
        /// gives a floor of 2 * 5 = 10, encoded as 10; rate 2.5 and ratio 12 gives a floor of 25,
        /// encoded as 250.
        /// </summary>
        public long CalcSampleRatio(float SampRatio)
        {
            long dblTemp = 0;
            float sec_sampleRate = (float)sampleRate;
            //2.5 Sec = (10 (2.5 sec sample) and 65535(max allowable)
            //2.5 Sec Ticks
            //5 Sec   = (2  (5 sec sample) and 65535(max allowable)
            //5 Sec Ticks
            //10 Sec  = (1  (10 sec sample) and 65535(max allowable)
            if (SampRatio != 0)
            {
                if (SampRateInSeconds(sec_sampleRate))
                {
                    if (SampRatio < 1) { SampRatio = 1; }
                    else if (SampRatio > 65535) { SampRatio = 65535; }
                }
                else
                {
                    if (SampRatio < 10) { SampRatio = 10; }
                    else if (SampRatio > 6553.5) { SampRatio = 6553.5f; }
                }
                //Check that Ratio isn't out of bounds.
                if (sec_sampleRate == 2.5)
                {
                    if (SampRatio - (10 * sec_sampleRate) < 0) { SampRatio = (float)(10 * sec_sampleRate); }
                }
                else if (sec_sampleRate == 5)
                {
                    if (SampRatio - (2 * sec_sampleRate) < 0) { SampRatio = (float)(2 * sec_sampleRate); }
                }
                else
                {
                    if (SampRatio - (sec_sampleRate) < 0) { SampRatio = sec_sampleRate; }
                }
            }
            //Calc ratio
            if (SampRateInSeconds(sec_sampleRate))
            {
                dblTemp = (long)(Math.Round(SampRatio, 0));
            }
            else
            {
                dblTemp = (long)(Math.Round((SampRatio * 10), 0));
            }

            return dblTemp;
        }

        // Call this after parsing Control Word.. assigns "CurrentMode"
        public void SetSelectedMode()
        {
            // follows modes defined in gsr code.
            if (PressEnabled && TempEnabled && Sec && !Echo) { currentMode = SelectedModes.NormalTP; }
            // Later checks overwrite earlier ones, so a disabled channel wins: with TempEnabled
            // clear the result is PressOnly even if Echo is set. With both channels enabled and
            // Sec and Echo both clear, no assignment runs and currentMode keeps its previous
            // value.
            if (PressEnabled && TempEnabled && Echo) { currentMode = SelectedModes.AutoTP; }
            if (!PressEnabled) { currentMode = SelectedModes.TempOnly; }
            if (!TempEnabled) { currentMode = SelectedModes.PressOnly; }
        }

        /// <summary>
        /// Derives tempGate and pressGate in seconds from sampleRate and currentMode. In
        /// single-channel modes the other side gets a fixed 3, which is 0.3 s. Example for TempOnly
        /// at 2.5: CalcSingleRate gives 25, packed as 25 * 256 + 3 = 6403, so tempGate is 2.5 and
        /// pressGate is 0.3.
        /// </summary>
        public void CalcGateTimes()
        {
            long sampRate = 0;
            switch (currentMode)
            {
                case SelectedModes.NormalTP:
                case SelectedModes.AutoTP:
                    sampRate = CalcTimeGates((float)sampleRate);
                    break;
                case SelectedModes.TempOnly:
                    sampRate = SHL(CalcSingleRate((float)sampleRate), 8) + 3;
                    break;
                case SelectedModes.PressOnly:
                    sampRate = SHL(3, 8) + CalcSingleRate((float)sampleRate);
                    break;
            }
            tempGate = ((sampRate >> 8) / 10.0);
            pressGate = (((sampRate & 255) / 10.0));
        }

        /// <summary>
        /// Sec is derived from the rate, with under 1 s or fractional rates counted in tenths, and the gates are
        /// recomputed, so sampleRate must already be set before this is called.
        /// </summary>
        public void ChnageSelectedMode(SelectedModes m)
        {
            // Sets currentMode directly instead of deriving it through SetSelectedMode; Sec and
            // Mode are not set from the mode table.
            currentMode = m;
            switch (m)
            {
                case SelectedModes.NormalTP:
                    TempEnabled = true;
                    PressEnabled = true;
                    Mode = false;
                    Echo = false;
                    Busy = false;
                    CalF = false;

                    break; // Temp and Press Normal
                case SelectedModes.AutoTP:
                    TempEnabled = true;
                    PressEnabled = true;
                    Mode = false;
                    Echo = true;
                    Busy = false;
                    CalF = false;

                    break; // Temp and Press Auto
                case SelectedModes.TempOnly:
                    TempEnabled = true;
                    PressEnabled = false;
                    Mode = false;
                    Echo = true;
                    Busy = false;
                    CalF = false;

                    break; // Temp Only
                case SelectedModes.PressOnly:
                    TempEnabled = false;
                    PressEnabled = true;
                    Mode = false;
                    Echo = true;
                    Busy = false;
                    CalF = false;

                    break; // Press Only
            }
            if (this.sampleRate < 1.0 || !SampRateInSeconds((float)this.sampleRate)) { this.Sec = false; }
            else { this.Sec = true; }
            // Runs after Sec and the flags are settled.
            this.CalcGateTimes();
        }

        /// <summary>
        /// Keeps only the low byte of each argument: createHigh16(0x123, 0x45) = 0x2345.
        /// </summary>
        public int createHigh16(int high, int low)
        {
            int k = ((high << 8) & 0xff00) | (low & 0x00ff);
            return k;
        }

    }
}
