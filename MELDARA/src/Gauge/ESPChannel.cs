/*
 * Holds the settings of one acquisition channel and converts between packed configuration integers
 * and separate fields. There are two layouts. In the 16-bit one, used when isPiezo is set, enable,
 * stream, decimation, data length and motor sensor bits all share `config`. In the 8-bit one,
 * `config` and `streamConfig` are separate bytes. splitStreamConfigScout decodes a third 16-bit
 * stream layout. Each constructor picks a layout by which decoder it calls, and the set methods
 * write back into the layout chosen by isPiezo.
 */
using System;
namespace MELDARA.Gauge
{
    public class ESPChannel
    {

        /// <summary>
        /// Both tables are indexed by acqType in the same order. acqDesc gives display text, and
        /// acqDescHdr gives the short names that getTypeFromText matches.
        /// </summary>
        public static string[] acqDesc = new string[] { "Off", "Time Gate", "Reciprocal", "Duty Cycle", "Abs(Duty)", "ADC", "SPI", "ADCPk" };
        public static string[] acqDescHdr = new string[] { "Off", "Time Gate", "Recip", "PK_DC", "Abs(Duty)", "ADC", "SPI", "ADCPk" };
        public static string[] motorTempSensorDesc = new string[] { "RTD", "Thermocouple Type J", "Thermocouple Type K", "User Defined" };

        public int index;
        public string name;
        public int config;
        public bool enabled;
        public int dataLen;
        public int dec;
        // stream
        public int streamConfig;
        public bool streamChanEnabled;
        public bool streamEnabled;
        public int streamDataLen;
        public int streamDec;
        public int streamDiff;

        public int acqType;  
        public int timeGateOrAbortCount;

        public int warmTimeOrAcqVariable;
        public int sampleRateHi;
        public int sampleRateLo;

        public int coeffPtr;
        public String serial;
        public int polyFit;

        public double multiplier;
        public double[] coeff;
        public double resistor;
        public double freq;
        public int tCompFit;
        public double[] tc;

        public int calibType;
        public int noOfTemps;
        public double[] calTemps;
        public double[,] prCoeff;  // [3,7] 3 rows 7 cols  i knew this but just needed a reminder.
        public double[,] tcCoeff;  // [3,3] 3 rows 3 cols

        public int motorTempSensor;
        public bool isPiezo;    // For SSS 
        public int refCount;    // For Signal Chain.

        /// <summary>
        /// AcqGate and AbortCount share one field, so setting either one changes both.
        /// </summary>
        public int AcqGate
        {
            get {return timeGateOrAbortCount; }
            set { timeGateOrAbortCount = value; }
        }
       
        public int AbortCount
        {
            get { return timeGateOrAbortCount; }
            set { timeGateOrAbortCount = value; }
        }
        public int AcqWarm
        {
            get { return warmTimeOrAcqVariable; }
            set { warmTimeOrAcqVariable = value; }
        }

        public ESPChannel()
        {
        }

        public ESPChannel(int chNo, string n, int cfg, int atype, int acount, int avar, string serial, int fit, double mult)
        {
            index = chNo;
            name = n;
            splitConfigBitsPESP(cfg);
            acqType = atype;
            timeGateOrAbortCount = acount;
            warmTimeOrAcqVariable = avar;
            this.serial = serial;
            polyFit = fit;
            multiplier = mult;
            // Set after decoding; it selects the 16-bit layout for later set calls and forces
            // setAcq to Off.
            isPiezo = true;
        }

        public ESPChannel(int chNo, string n, int cfg, int atype, int acount, int avar, 
                          String serial, int fit, double mult, double res)
        {
            index = chNo;
            name = n;
            splitConfigBits(cfg);
            acqType = atype;
            timeGateOrAbortCount = acount;
            warmTimeOrAcqVariable = avar;
            this.serial = serial;
            polyFit = fit;
            multiplier = mult;
            resistor = res;
        }

        /// <summary>
        /// Copies only the name, the two enable flags, the multiplier and the two data lengths.
        /// Everything else, including isPiezo, acqType, config and the coefficients, keeps its
        /// default.
        /// </summary>
        public ESPChannel Clone()
        {
            ESPChannel ret = new ESPChannel();

            ret.name = name;
            ret.enabled = enabled;
            ret.streamEnabled = streamEnabled;
            ret.multiplier = multiplier;
            ret.dataLen = dataLen;
            ret.streamDataLen = streamDataLen;

            return ret;
        }
        //GetTypeText
        public string getTypeText()
        {
            if (acqType < acqDesc.Length)
                return acqDesc[acqType];
            else
                return "";
        }

        //GetTypeFromText
        public static int getTypeFromText(String text)
        {
            // A text with no match returns 0, the same as "Off". For example, "Recip" gives 2, but
            // "Reciprocal" gives 0.
            int i, type = 0;

            for (i = 0; i < acqDescHdr.Length; i++)
            {
                if (text.Equals(acqDescHdr[i], StringComparison.InvariantCultureIgnoreCase))
                {
                    type = i;
                    break;
                }
            }
            return type;
        }

        public void setAcq(int type, int count, int var)
        {
            // The count and variable are still stored even when the type is forced to 0.
            if (isPiezo)
                type = 0;  // Off
            acqType = type;
            timeGateOrAbortCount = count;
            warmTimeOrAcqVariable = var;
        }


        //saConfigStream
        public void splitStreamConfig(byte val)
        {
            int myVal = (int)val;
            splitStreamConfig(myVal);
        }

        /// <summary>
        /// Bit 7 is enable, bits 4-6 are decimation, and the low nibble is the length minus 6.
        /// Example: 0x93 gives enabled, dec 1 and length 9.
        /// </summary>
        public void splitStreamConfig(int val)
        {
            streamConfig = val;
            streamEnabled = (val & 0x80) > 0;
            streamDec = (int)((val & 0x70) >> 4);
            streamDataLen = (int)((val & 0xf) + 6);
        }

        /// <summary>
        /// Length (bits 4-8) has no +6 offset here. The decoded values are also copied into the
        /// main fields so that both views agree.
        /// </summary>
        public void splitStreamConfigScout(int val)
        {
            streamChanEnabled = (val & 0x8000) > 0;
            streamEnabled = (val & 0x4000) > 0;
            streamDec = (int)((val & 0x3000) >> 12);
            streamDataLen = (int)((val & 0x1F0) >> 4);
            streamDiff = (int)(val & 0xf);

            enabled = streamChanEnabled;
            dec = streamDec;
            dataLen = streamDataLen;
        }

        // saConfig
        public void splitConfigBitsPESP(int val)
        {
            config = val;

            enabled = (val & 0x8000) > 0;
            streamEnabled = (val & 0x4000) > 0;
            dec = (int)((val & 0x3000) >> 12);
            dataLen = (int)((val & 0x1F0) >> 4);
            streamDataLen = (int)(val & 0xF) + 6;
            streamChanEnabled = enabled;
            streamDec = dec;
            motorTempSensor = (int)(val & 0x600) >> 9;

        }

        public void splitConfigBits(int val)
        {
            config = val;

            // Bit 7 is enable, bits 5-6 are decimation, and bits 0-4 are the data length.
            enabled = ((val & 0x80) > 0);
            dec = (int)((val & 0x60) >> 5);
            dataLen = (int)(val & 0x1F);
        }

        public void setConfigBits(bool enabled, int dataLen, int dec)
        {
            // Resetting config clears the stream and motor sensor bits in the 16-bit layout, so
            // setStreamConfig and setMotorRTD must be called after this. Decimation keeps 2 bits
            // and length keeps 5, so a length of 33 encodes as 1.
            config = 0;

            this.enabled = enabled;
            this.dataLen = dataLen;

            this.dec = dec;

            if (isPiezo)
            {
                config |= (enabled) ? 0x8000 : 0;
                config |= (dec & 0x03) << 12;
                config |= (dataLen & 0x1f) << 4;
            }
            else
            {
                // In the 8-bit layout a disabled channel encodes as 0, so its dec and length are
                // not kept in config.
                if (enabled)
                {
                    config |= 0x80;

                    config |= (byte)((dec & 0x03) << 5);
                    config |= (byte)(dataLen & 0x1f);
                }
            }
        }

        /// <summary>
        /// Types outside 0-3 are ignored. The mask clears bits 9-10 and everything above bit 15,
        /// and type 2 sets 0x400. motorTempSensor itself is not updated.
        /// </summary>
        public void setMotorRTD(int type)
        {
            if (type >= 0 && type <= 3)
            {
                config &= 0xF9FF; // mask off the 2 bits.
                type <<= 9;
                config |= (type << 0);
            }
        }

        public void setStreamConfig(bool enabled, int dataLen)
        {
            // In the 16-bit layout the stream bits go into config, so streamConfig stays 0.
            streamConfig = 0;

            this.streamEnabled = enabled;
            this.streamDataLen = dataLen;
            if (isPiezo)
            {
                config &= 0xBFF0;     // Clear the bits so that we can set them with this function.

                if (enabled)
                    config |= 0x4000;

                // Example: a length of 10 stores 4 in the low nibble. Only lengths 6 to 21 survive
                // the round trip through the decoders.
                config |= (streamDataLen - 6) & 0xf;
            }
            else
            {
                if (enabled)
                    streamConfig |= 0x80;

                Byte x = (byte)(dataLen - 6);
                x &= 0x0f;
                streamConfig |= x;
            }
        }

        /// <summary>
        /// Drops the coefficient tables and the fit order. calTemps and tc are not touched.
        /// </summary>
        public void clearCoeff()
        {
            prCoeff = null;
            tcCoeff = null;
            coeff = null;
            polyFit = 0;
        }
    }
}
