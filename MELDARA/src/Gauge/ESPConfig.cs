/*
 * Holds one gauge's ESP configuration block and converts it between three forms: the binary image
 * exchanged with the gauge, a Hashtable of named variables, and rows of a defaults database.
 * setDefaults builds the channel array for the tool type and firmware. parse lays a downloaded
 * image over those defaults, and createConfig writes the channels back into an image whose pointer
 * table is patched once the coefficient block positions are known. PESP gauges take their own
 * parse and write paths, with a 15-entry channel array and doubles where the other layouts use
 * PIC_OS floats. Most methods assume channels already exists, so setDefaults or parse normally
 * runs first; the match and calibration methods then work on that array.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using MELDARA.Cal;
using MELDARA.Common;
using System.Collections.Generic;
using System.Linq;


namespace MELDARA.Gauge
{
    /// <summary>
    /// This class represents the ESP-nnnn configuration block only, not the whole gauge.
    /// It also handles the PESP Gauge Type
    /// </summary>
    public class ESPConfig
    {
        #region ESPTypes for some Gauges and Tools
        /// <summary>
        /// Row of configTypes. The methods in this class read only genModel and espCalType: they
        /// index rows by position or search them by model substring.
        /// </summary>
        private class ESPConfigType
        {
            public int espCalType;
            public int genType;
            public string intModel;
            public string genModel;
            public string firmWareRev;
            public ESPConfigType(int t, int gt, string intm, string gmodel, string rev)
            {
                this.espCalType = t;
                this.genType = gt;
                this.intModel = intm;
                this.genModel = gmodel;
                this.firmWareRev = rev;
            }
        }
        // Configure different gauge limitations:
        private static string dbName = "CalData";
        /// <summary>
        /// Row position equals espCalType in every entry (0 through 15), which is what lets
        /// getDefaultModel index the array directly with a type number. Several internal models
        /// share one generic model; MESP-2000 and ESP-2000 both have genModel "ESP-2000". A model
        /// lookup therefore returns the first such row.
        /// </summary>
        private static ESPConfigType[] configTypes = new ESPConfigType[]
		{
			//                   espCalType gente intModel genModel     firmwareRev
			new ESPConfigType(0, 0, "ESP-1800","ESP-1800",  ""),
			new ESPConfigType(1, 1, "ESP-2000","ESP-2000",  "1.6"),
			new ESPConfigType(2, 2, "ESP-2500","ESP-2500", "2.22"),
			new ESPConfigType(3, 5, "QESP-3000","QESP-3000",  "2.3"),
			new ESPConfigType(4, 0, "MESP-1800","ESP-1800",  "3.0"),
			new ESPConfigType(5, 1, "MESP-2000","ESP-2000",  "3.0"),
			new ESPConfigType(6, 2, "MESP-2500","ESP-2500", "3.0"),
			new ESPConfigType(7, 3, "MESP-3500","ESP-3500", "3.0"),
			new ESPConfigType(8, 4, "QMESP-2500","QESP-2500",  "3.1"),
			new ESPConfigType(9, 6, "QMESP-3500","QESP-3500", "3.1" ),
            new ESPConfigType(10, 9, "ESP-1500","ESP-1500",  "2.0"),
            new ESPConfigType(11, 11, "PESP","PESP",  "1.0"),
            new ESPConfigType(12, 12, "Cap-2Way","Cap-2Way",  "6.0b"),
            new ESPConfigType(13, 13, "QTZ-2Way","QTZ-2Way",  ""),
            new ESPConfigType(14, 14, "VAL-2Way","VAL-2Way",  ""),
            new ESPConfigType(15, 15, "ESP-3500","ESP-3500",  "6.0e")

		};

        /// <summary>
        /// Copies each row's generic model in table order, so a name's position in the result is
        /// that row's espCalType. Names shared by several rows, such as "ESP-2000" at positions 1
        /// and 5, appear once for each row.
        /// </summary>
        public static string[] getTypes()
        {
            string[] types = new string[configTypes.Length];
            int n = 0;
            foreach (ESPConfigType t in configTypes)
            {
                types[n++] = t.genModel;
            }
            return types;
        }
        /// <summary>
        /// Indexes the table by position, which equals espCalType, so a type number maps straight
        /// to its generic model. A type outside 0..15 throws IndexOutOfRangeException.
        /// </summary>
        public static string getDefaultModel(int type)
        {
            return configTypes[type].genModel;
        }
        /// <summary>
        /// Walks the rows in order and returns the espCalType of the first row whose generic model
        /// contains the argument as a case-sensitive ordinal substring. For example, "ESP-3500"
        /// matches row 7 before row 15 and returns 7, and "ESP-25" returns 2 before reaching
        /// "QESP-2500". When no row matches, the fallback is 3. A null argument throws at the
        /// ToUpper call.
        /// </summary>
        public static int getTypeFromModel(string model)
        {
            model.ToUpper();
            foreach (ESPConfigType t in configTypes)
            {
                if (t.genModel.Contains(model))
                {
                    return t.espCalType;
                }
            }

            // if not found return the default
            return 3;
        }

		/// <summary>
		/// Decided only by toolType. The constructor sets it to gtPESP for piezo gauges, and
		/// setDefaults replaces it with its argument, so the answer follows whichever of those ran
		/// last.
		/// </summary>
		public bool isPESP()
		{
			if (toolType == gtPESP)
			{
				return true;
			}
			return false;
		}

        // indexes for bitstreams to know the Flow device in 2Way Gauges and so on
        public const int gtESP1800 = 0;
        /// <summary>
        /// Each tool type number equals the espCalType of the configTypes row for that model;
        /// gtESPVALUE (10) is the ESP-1500 row. gtESP3500 (15) also sets the PESP channel array
        /// length, so PESP channel indices run from 0 to 14.
        /// </summary>
        public const int gtESP2000 = 1;
        public const int gtESP2500 = 2;
        public const int gtQESP3000 = 3;
        public const int gtMESP1800 = 4;
        public const int gtMESP2000 = 5;
        public const int gtMESP2500 = 6;
        public const int gtMESP3500 = 7;
        public const int gtQMESP2500 = 8;
        public const int gtQMESP3500 = 9;
        public const int gtESPVALUE = 10;
        
        // ESP 2way [PESP] and flow
        public const int gtPESP = 11;
        /// <summary>
        /// The two-way and flow types (12 to 14) have no cases in the default or acquisition
        /// switches of setDefaults, so they keep the generic settings built for their firmware
        /// branch.
        /// </summary>
        public const int gtCap2Way = 12;
        public const int gtQTZ2Way = 13;
        public const int gtVAL2Way = 14;
        // ESP 3500 6.0
        public const int gtESP3500 = 15;
        
        #endregion

        #region Channel Constants -- Do Not CHANGE -- used for IndexOf() indexes on array
		public const int ctNone = 0;
		public const int ctMELDARAFreq = 1;
		public const int ctHPFreq = 2;
		public const int ctQuartz = 3;
		public const int ctHP2Freq = 4;

		// Acq. Types
		public const int atNone = 0;
		/// <summary>
		/// These codes are stored in ESPChannel.acqType. Numerically, the value 6 that setDefaults
		/// uses for duty-cycle vibration equals atSPI, and the default vibration value 4 equals
		/// atAbsDuty.
		/// </summary>
		public const int atGate = 1;
		public const int atRecip = 2;
		public const int atPosDuty = 3;
		public const int atAbsDuty = 4;
		public const int atADC = 5;
		public const int atSPI = 6;
        public const int atADCPeak = 7; 

		// Channel Names
		public const int chIntP = 1;
		/// <summary>
		/// Indices into the 13-entry non-PESP channel array, where index 0 is the crystal entry and
		/// 1 to 12 are sensors. The non-PESP image writes its per-channel sections in this index
		/// order.
		/// </summary>
		public const int chIntT = 2;
		public const int chDisP = 3;
		public const int chDisT = 4;
		public const int chMotT = 5;
		public const int chVibX = 6;
		public const int chFlow = 7;
		public const int chWatC = 8;
		public const int chVolt = 9;
		public const int chVibY = 10;
		public const int chAmps = 11;
		public const int chCh12 = 12;


        /// <summary>
        /// PESP indices 7 to 14 reuse numbers that the non-PESP set gives to other channels; for
        /// example, 7 is chFlow there and 10 is chVibY. setPESPDefaults fills indices 7 to 14 under
        /// these PESP names.
        /// </summary>
        public const int chPESPVibY = 7;
        public const int chPESPVibZ = 8;
        public const int chPESPWaterCut = 9;
        public const int chPESPVoltDC = 10;
        public const int chPESPCurrent = 11;
        public const int chPESPWye = 12;
        public const int chPESPFlow = 13;
        public const int chPESPSpare = 14;

        #endregion

        #region Private Constants -- Do Not CHANGE
		/// <summary>
		/// ESPNumChannels plus one sizes the non-PESP channel array at 13 entries. The same bound
		/// limits which channels getVariables exports.
		/// </summary>
		private const int ESPNumChannels = 12;
		private const int ESPNumCoefPtrs = 13;
		/// <summary>
		/// Fixed byte width of the serial, date and per-channel serial text fields in both layouts.
		/// The PESP firmware revision field uses 8 instead.
		/// </summary>
		private const int ESPTextSize = 10;
		private const int ESPHeaderOffset = 2;
		private const int ESPCoefOffset = 3;
		/// <summary>
		/// setDefaults stores one of these crystal frequencies in channels[0].freq. Firmware 4.0
		/// and above, streaming, and multirate gauges move to the 7.195 MHz value.
		/// </summary>
		private const double ESPXtalFreq = 4096000.0;
        private const double ESPXtalFreqCMESP = 6144000.0;
        private const double ESPXtalFreqCMESP_NEW = 7195000.0;
        private const double ESPXtalFreqQMESP = 7195000.0; // Quartz
        private const double ESPLineVoltDivider = 20.0;
        private const double ESPDefaultSerial = 12345678;
        private const double PICAbortTicker = 0.2;
        private const double PICTimeGateMult = 15.625; //set for 32ms time gate base
        /// <summary>
        /// On old ESP-2000 images without a size word, createConfig follows every data byte with
        /// this value, doubling the image length.
        /// </summary>
        private const byte PIC_retlw = 0x34; // intrinsic to certain script lookups
        #endregion

        #region Fields
        /// <summary>
        /// Filled only from the PESP image text and written back by createConfigPESP; the non-PESP
        /// layouts neither read nor write it.
        /// </summary>
        public string firmwareRevStr;
        /// <summary>
        /// Compared by exact equality with 1.6 and 2.3 in setDefaults and setOldDefaults, so nearby
        /// values such as 2.31 fall through to other branches. A value of 0 means unknown, and
        /// setDefaults and usesConfigSize then refetch it from the gauge.
        /// </summary>
        public double firmwareRev;      // revision number, like 2.23         
		/// <summary>
		/// setDefaults may force this to 1 (gtESP2000) for firmware below 2.2 on non-value gauges.
		/// That choice then drives the old-firmware layout decisions in createConfig.
		/// </summary>
		public int toolType;            // defaults and feature switch to control boardess operationa 
		/// <summary>
		/// createConfig, createConfigPESP, setVariables (when channels is null) and
		/// highSpeedSettingsMatch read gauge members directly, so they need a gauge. The is* flag
		/// methods instead answer false when it is null.
		/// </summary>
		public ESPGauge gauge;
        /// <summary>
        /// Leading size word of the last parsed image, read only when the layout carries one.
        /// </summary>
        private int blockSize;          // size of downloaded config in bytes
		public string serial; // serial number in ascii string on gauge
		public string toolDate;
		/// <summary>
		/// 3-byte numeric serial from the image. Both writers recompute it from the gauge's serial
		/// text before writing, and text that is not a number gives 0.
		/// </summary>
		public int binSerial;// numeric serial number from gauge memory
		/// <summary>
		/// 13 entries (0 to 12) for non-PESP tools or 15 (0 to 14) for PESP. Index 0 holds the
		/// crystal or reference block that other channels' pointers are checked against.
		/// </summary>
		public ESPChannel[] channels;   // list of channels
        /// <summary>
        /// Zero means off. The parse paths store the raw bit 0x40 rather than 1, and the writers
        /// test it with Convert.ToBoolean or != 0, so any nonzero value counts as enabled.
        /// </summary>
        public int streamingEnabled;       
		
        // Only on ESP3500 and above.
		public int configToolModel;
		public int configToolType;
		public int pressureRange;
		public int temperatureRange;
		public int transducerType;
		public int toolModule;

        /// <summary>
        /// Baud bytes that createConfig writes when the gauge streams but streamingEnabled is 0.
        /// The instance slowBaud55 values are used when streaming is enabled or the gauge is
        /// two-way.
        /// </summary>
        public const int slowBaudScale = 26;
        public const int slowBaudCounter = 17;
        public const int slowBaudPeriod1 = 0xF0;
        public const int slowBaudPeriod2 = 0xF1;

        /// <summary>
        /// The last four baud bytes, either read from an image or recorded by createConfig as it
        /// writes them.
        /// </summary>
        public int cfgBaudScale;
        public int cfgBaudCounter;
        public int cfgBaudPeriod1;
        public int cfgBaudPeriod2;

        /// <summary>
        /// Rebuilt from scratch by each getVariables call, which also returns it.
        /// </summary>
        Hashtable variables;



        // list of errors produced while writing configuration
        StringBuilder errors;


        /// <summary>
        /// The byte array last passed to parse, held by reference.
        /// </summary>
        public byte[] image;

        // Nonvolatile parameters of old firmware
        private int rtdCnt = 32768;
        /// <summary>
        /// Old ESP-2000 words (rtdCnt, waterCnt, presGate). parse reads them right after the serial
        /// and date only for firmware up to 2.22 on a gauge that is not streaming, multirate or
        /// value. createConfig writes them back in its no-size-word path. The initial values stand
        /// until an image supplies new ones.
        /// </summary>
        private int waterCnt = 4096;
        /// <summary>
        /// Rounds to 78.
        /// </summary>
        private int presGate = (int)Math.Round(78.125);
        #endregion
        #region ESP 1.5 Fields
        public int toolModulationScheme;
        public int toolModulationRate;
        public int toolDataType;// ADPCM or Plain
        #endregion

        #region Setup
        /// <summary>
        /// Constructor -- create an instance of a default configuration for the
        /// given gauge type.
        /// </summary>
        /// <param name="gt">Gauge Type</param>
        public ESPConfig(ESPGauge gt)
		{
			// Channels are not built here; they stay null until setDefaults, parse, setOldDefaults
			// or setVariables creates them. A piezo gauge is switched to gtPESP so later calls
			// take the PESP layout, and firmwareRev is read now so setDefaults does not need to
			// fetch it.
			gauge = gt;
			toolType = gt.toolType;
			if (gt.isPiezo)
			{
				 toolType = gtPESP;
			}
            // before setDefaults because it needs to know the FW in setDefaults()
            this.firmwareRev = gt.getFirmwareVal();

        }
        #endregion
        #region slowBaud55Scale PROPERTIES
        /// <summary>
        /// Instance baud bytes that createConfig writes when streamingEnabled is nonzero or the
        /// gauge is two-way, also copying them into the cfgBaud fields.
        /// </summary>
        public int slowBaud55Scale = 14;
        public int slowBaud55Counter = 43;
        public int slowBaud55Period1 = 0xFD;
        public int slowBaud55Period2 = 0xfe;
        #endregion

        #region isMulti()

        /// <summary>
        /// Test if this is a multirate firmware >= 4.0
        /// </summary>
        /// <returns>True for firmware 4.0 and higher</returns>

		public bool isMulti()
        {
            // isMulti, isMultiV, isTwoWay and isStreaming all defer to gauge flags and answer
            // false when there is no gauge. A config without a gauge therefore takes the plainest
            // branch of every layout decision.
            return gauge != null && gauge.isMulti;
        }
        #endregion
        #region isMultiV()
        public bool isMultiV()
        {
            return gauge != null && gauge.isMultiV;
        }
        #endregion
        #region isVibrate()

        /// <summary>
        /// test if vibration processing is present
        /// </summary>
        /// <returns></returns>
        public bool isVibrate()
		{
            // Need this function because gauge may not be connected to know its custom
            // configuration where vibration is a per sensor item.
			if( channels == null)
			{
				return false;
			}
            // Vibration counts as present when either the X or the Y vibration channel is enabled.
            // With channels not yet built, the answer is false.
            if (!channels[chVibX].enabled && !channels[chVibY].enabled)
            {
                return false;
            }

			return true;
		}
        #endregion
        #region isTwoWay()
        public bool isTwoWay()
        {
            return gauge != null && gauge.isTwoWay;
        }
        #endregion
        #region isStreaming()
        public bool isStreaming()
        {
            return gauge != null && gauge.isStreaming;
        }
        #endregion
        #region isValue()
        /// <summary>
        /// Test if the gauge is a value gauge; 1500 models are always value gauges
        /// </summary>
        public bool isValue()
        {
            // Has a side effect. A model name containing "1500", such as "ESP-1500", sets
            // gauge.isValue to true for good, and every later call returns true without testing
            // the model again.
            if (gauge != null)
            {
                if (!gauge.isValue && gauge.Model.Contains("1500"))
                {
                    gauge.isValue = true;
                }
                return gauge.isValue;
            }
            return false;
        }
        #endregion
        #region getChannelNameIndex(), getEnabledChannelNames()
        /// <summary>
        /// Find the index of the channel with the given name
        /// </summary>
        /// <returns>channel index or -1 if not found</returns>
        public int getChannelNameIndex(string n)
        {
            // First exact, case-sensitive name match wins. The index counts every entry, including
            // those with null names, so it can be used directly on channels. The result is -1 when
            // nothing matches or channels is null.
            int index = 0;
            if (channels != null)
            {
                foreach (ESPChannel ch in channels)
                {
                    if (ch.name != null && ch.name.Equals(n))
                    {
                        return index;
                    }
                    index++;
                }
            }
            return -1;
        }

        /// <summary>
        /// Names of all enabled channels
        /// </summary>
        /// <returns>names or null if no channel is enabled</returns>
        public string[] getEnabledChannelNames()
        {
            // Two passes: one counts the enabled channels to size the array, the next fills it in
            // index order. The method returns null, not an empty array, when channels is missing
            // or nothing is enabled.
            string[] names;
            int count = 0;
            if (channels == null)
            {
                return null;
            }
            foreach (ESPChannel ch in channels)
            {
                if (ch.enabled)
                {
                    count++;
                }
            }
            if (count == 0)
            {
                return null;
            }
            names = new string[count];
            count = 0;
            foreach (ESPChannel ch in channels)
            {
                if (ch.enabled)
                {
                    names[count++] = ch.name;
                }
            }
            return names;
        }
        #endregion
        #region getDefaultConfigFromDB()
        /// <summary>
        /// Get Configuration From DB
        /// </summary>
        /// <param name="partNumber">PartNumber</param>
        /// <param name="configType">ConfigType</param>
        /// <returns>Configured Gauge</returns>
        public bool getDefaultConfigFromDB(string partNumber, string configType)
        {

            // Loads defaults in two queries: the header row with the latest effective date for the
            // part number, then that header's channel rows for configType, ordered by channel
            // number. These rows are merged by name into the existing channels. The method returns
            // true only when both queries return rows, and header fields are applied only in that
            // case. channels must already exist, because the temporary array is sized from it.
            StringBuilder query = new StringBuilder();
            bool found = false;
            int headerID = -1;
            bool isTwoWayFromDB = false;
            bool isStreaming = false;
            string model = "";
            string pressure = "";
            string temperature = "";
            // Single quotes are doubled so the values stay inside the quoted SQL literals built
            // below; null becomes an empty string.
            string safePartNumber = (partNumber ?? "").Replace("'", "''");
            string safeConfigType = (configType ?? "").Replace("'", "''");

            #region load header

            // The subquery picks the latest effective date for the part, and the outer condition
            // limits rows to that same part number. If several rows share that date, the loop
            // below keeps the values of the last row read.
            query.Append("SELECT ESPConfigHdrId, PartNumber,TwoWay,Stream,[Model],Press,Temp,EfectiveDate,operator From DefaultESPConfigHdr WHERE");
            //get Max
            query.AppendFormat(" EfectiveDate =(SELECT max(EfectiveDate) from DefaultESPConfigHdr where PartNumber='{0}')", safePartNumber);
            //get for partNumber
            query.AppendFormat(" AND PartNumber='{0}'", safePartNumber);
            //execute query

            DCDataSet reader = DataConnections.getConnection(dbName).openCursor(query.ToString());

            // Each row overwrites the locals, so only the last row's values are used.
            while (reader.Read())
            {

                headerID = reader.GetInt32(0);
                isTwoWayFromDB = reader.GetBit(2);
                isStreaming = reader.GetBit(3);
                model = reader.GetStringTrimmed(4);
                pressure = reader.GetStringTrimmed(5);
                temperature = reader.GetStringTrimmed(6);

                found = true;
            }

            #endregion

            if (found)
            {
                found = false;
                // Sized from the current channel array. More channel rows than channels would
                // throw IndexOutOfRangeException at the row index; fewer rows leave trailing nulls
                // that the merge skips.
                ESPChannel[] tmpchannels = new ESPChannel[this.channels.Length];
                #region load channels

                query.Clear();
                query.AppendFormat("SELECT [ESPConfigChanId],[ESPConfigHdrId],[chanNumber],[chanName],[enabled],[datalen],[decimals],[type],[warmtime],[gatetime],[streamenabled],[streamlen] FROM [DefaultESPConfigChans]  WHERE [ESPConfigHdrId] = {0} AND configType='{1}' ORDER BY chanNumber", headerID, safeConfigType);

                 reader = DataConnections.getConnection(dbName).openCursor(query.ToString());

                 int x = 0;
                 while (reader.Read())
                 {  
                     //ParseObject
                     tmpchannels[x] = new ESPChannel();
                     tmpchannels[x].name = reader.GetStringTrimmed(3);
                    tmpchannels[x].enabled = reader.GetBit(4);
                    tmpchannels[x].dataLen = reader.GetInt32(5);
                    tmpchannels[x].dec = reader.GetInt32(6);
                    tmpchannels[x].acqType = reader.GetInt32(7);
                    tmpchannels[x].AcqWarm = reader.GetInt32(8);
                    tmpchannels[x].AcqGate = reader.GetInt32(9);
                    tmpchannels[x].streamEnabled = reader.GetBit(10);
                    tmpchannels[x].streamDataLen = reader.GetInt32(11);

                    x++;
                    found = true;
                }
                #endregion

                if (found)
                {
                    #region default config
                     this.gauge.isTwoWay = isTwoWayFromDB;
                     streamingEnabled = isStreaming?1:0;

                    //Toolmodel
                     this.toolModule = Array.IndexOf(ESPUnits.toolModules, model);
                    
                    //Pressure
                    this.pressureRange = Array.IndexOf(ESPUnits.pressureRanges, Convert.ToInt32(pressure));

                    //temp
                    this.temperatureRange = Array.IndexOf(ESPUnits.temperatureRanges, Convert.ToInt32(temperature));

                    // Rows are matched to channels by exact name, and only the first matching
                    // channel is updated. Rows whose name matches no channel are dropped, and
                    // channels without a row keep their current values.
                    foreach (ESPChannel newChan in tmpchannels)
                                    {
                                        if (newChan != null)
                                        {
                                            foreach (ESPChannel config in this.channels)
                                            {
                                                if (newChan.name.Equals(config.name))
                                                {
                                                    config.enabled = newChan.enabled;
                                                    config.dataLen = newChan.dataLen;
                                                    config.dec = newChan.dec;
                                                    config.acqType =
                                                        newChan.acqType;
                                                    config.AcqWarm = newChan.AcqWarm;
                                                    config.AcqGate =
                                                        newChan.AcqGate;
                                                    config.streamEnabled =
                                                        newChan.streamEnabled;
                                                    config.streamDataLen =
                                                        newChan.streamDataLen;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                    #endregion
                }
                
            }

            return found;

        }



        #endregion
		#region setDelefaults
        /// <summary>
        /// setOldDefaults does not use any firmware version specific defaults; mainly used for old logs, and errors 
        /// </summary>
        /// <param name="hasCalibration">hasCalibration</param>
        public void setOldDefaults(bool hasCalibration)
        {
            // Builds the channels first if they are missing. The overrides below apply only to
            // firmware exactly 1.6 on non-PESP tools and turn discharge pressure off. With
            // calibration, inlet pressure takes a width argument of 20 instead of 24 and line
            // voltage 12 instead of 16, each with its own multiplier.
            if (channels == null)
            {
                setDefaults(toolType);
            }
            if (firmwareRev == 1.6 && !isPESP())
            {
                channels[chDisP].setConfigBits(false, 0, 0);
                if (hasCalibration)// calibration per sensor, not per channel
                {
                    channels[chIntP].setConfigBits(true, 20, 1);
                    channels[chIntT].setConfigBits(true, 16, 1);
                    channels[chMotT].setConfigBits(true, 16, 1);
                    channels[chWatC].setConfigBits(true, 16, 0);
                    channels[chVolt].setConfigBits(true, 12, 1);
                    channels[chVolt].multiplier = 0.0463867188;
                }
                else
                {
                    channels[chIntP].setConfigBits(true, 24, 1);
                    channels[chIntT].setConfigBits(true, 16, 1);
                    channels[chMotT].setConfigBits(true, 16, 1);
                    channels[chWatC].setConfigBits(true, 16, 0);
                    channels[chVolt].setConfigBits(true, 16, 1);
                    channels[chVolt].multiplier = 0.09375;
                }

            }
        }
        #endregion
        #region setPESPDefaults()
        /// <summary>
        /// setPESPDefaults channels description
        /// </summary>
        public void setPESPDefaults()
        {
            // Model 20 ; Type 77
            configToolModel = 0x14; // 20 Model
            configToolType = 0x4D;  // 77 Type

            // Replaces any earlier array with 15 entries (gtESP3500). Every index from 0 to 14 is
            // filled: the crystal at 0, shared channel names at 1 to 6, and PESP names at 7 to 14.
            // Loaded values are lost.
            channels = new ESPChannel[gtESP3500];
            channels[0] = new ESPChannel(0, "Xtal", 0, 0, 0, 0, "XtalSN", 0, 0);
            channels[chIntP] = new ESPChannel(chIntP, "Inlet Press", 0x8180, 6, 0, 1, "IntPrGSN", 0, 1);
            channels[chIntT] = new ESPChannel(chIntT, "Inlet Temp", 0x8180, 6, 0, 1, "IntTeGSN", 0, 1);
            channels[chDisP] = new ESPChannel(chDisP, "Outlet Press", 0x8180, 6, 0, 1, "DisPrGSN", 0, 1);
            channels[chDisT] = new ESPChannel(chDisT, "Outlet Temp", 0, 6, 0, 1, "DisTeGSN", 0, 1);
            channels[chMotT] = new ESPChannel(chMotT, "Motor Temp", 0x8180, 6, 0, 1, "MotTeGSN", 0, 1.0);
            channels[chVibX] = new ESPChannel(chVibX, "Vibration X", 0xA0C0, 6, 0, 1, "VibeXSN", 1, 1.0);
            channels[chPESPVibY] = new ESPChannel(chPESPVibY, "Vibration Y", 0xA0C0, 6, 0, 1, "VibeYSN", 1, 1.0);
            channels[chPESPVibZ] = new ESPChannel(chPESPVibZ, "Vibration Z", 0xA0C0, 6, 0, 1, "VibeZSN", 1, 1.0);
            channels[chPESPWaterCut] = new ESPChannel(chPESPWaterCut, "WaterCut", 0xA0C0, 5, 0, 1, "WaterCutS", 0, 0.5);
            channels[chPESPVoltDC] = new ESPChannel(chPESPVoltDC, "VoltDC", 0xA0C0, 5, 0, 1, "LineVoltS", 0, 0.074462365);
            channels[chPESPCurrent] = new ESPChannel(chPESPCurrent, "Current", 0xA0C0, 5, 0, 1, "LineAmpSN", 0, 0.021505376);
            channels[chPESPWye] = new ESPChannel(chPESPWye, "Wye", 0xA0C0, 5, 0, 1, "WyePtPkSN", 0, 1.0);
            channels[chPESPFlow] = new ESPChannel(chPESPFlow, "Flow", 0, 5, 0, 1, "DefaultSN", 0, 1.0);
            channels[chPESPSpare] = new ESPChannel(chPESPSpare, "Spare", 0, 5, 0, 1, "none", 0, 1.0); 
            
        }
        #endregion
        #region parse
        /// <summary>
        /// parse relevant configuration information from a byte array
        /// </summary>
        /// <param name="bytes">pic data structure as an array</param>
        public void parse(byte[] bytes)
		{
            // A null image leaves every field unchanged, including the previous image.
            if (bytes == null)
            {
                return;
            }
            this.image = bytes;
			BinaryReader reader = new BinaryReader(new MemoryStream(bytes,false));
			// Channels are rebuilt from defaults first, so anything the image does not carry keeps
			// its default value. toolType becomes gauge.toolType here, or gtESP2000 without a
			// gauge, replacing the constructor's choice; parseConfigInfo branches on it.
			if (gauge != null)
				setDefaults(gauge.toolType);
			else
				setDefaults(ESPConfig.gtESP2000);
			parseConfigInfo(reader);

		}
        #endregion
        #region usesSlowBaud()
        /// <summary>
        /// Uses the Slow Baud Attribute
        /// </summary>
        /// <returns>bool</returns>
		public bool usesSlowBaud()
		{
			// The slow baud block is present exactly when the gauge streams, so this test and
			// isStreaming always agree.
			if (this.isStreaming())
			{
				return true;
			}

			return false;
		}
        #endregion
        #region createConfigPESP()
		public byte[] createConfigPESP()
		{
			// Writes the PESP image in this order: size word, type and model bytes, serial,
			// revision and date text, 14 config words, a 3-byte serial and pad byte, and 14
			// four-byte acquisition entries. A 16-word pointer table follows, then one coefficient
			// block per channel using doubles. The pointer table is written twice: first to
			// reserve space, then again after the blocks, so each word holds the absolute stream
			// position of its channel's block.
			MemoryStream ms = new MemoryStream(1000);
			BinaryWriter writer = new BinaryWriter(ms);
			errors = new StringBuilder();
            
			// Placeholder size, replaced at the end by the stream length.
			int bs = 0x01E8;
			configToolType = 0;
            // Worked example: temperatureRange 2 and pressureRange 3 with streaming and two-way on
            // give 0x02 | 0x0C | 0x40 | 0x80 = 0xCE, which parseConfigInfoPESP splits back apart.
            // The values come from gauge.config, not necessarily from this instance.
            configToolType |= (byte)(this.gauge.config.temperatureRange & 0x03);
            configToolType |= (byte)((this.gauge.config.pressureRange & 0x07) << 2);
            configToolType |= (byte)(Convert.ToBoolean(this.streamingEnabled) ? 0x40 : 0);
            configToolType |= (byte)(this.gauge.isTwoWay ? 0x80 : 0);
            configToolModel = 0;
            // For example, transducerType 2 and toolModule 5 give (2 << 5) | 5 = 0x45.
            configToolModel |= (byte)((this.gauge.config.transducerType & 0x07) << 5);
            configToolModel |= (byte)(this.gauge.config.toolModule & 0x1F);

			Writers.writeHigh16(writer, (ushort)bs);		// 0080

			writer.Write((byte)configToolType);		// 0082
			writer.Write((byte)configToolModel);		// 0083
			// The serial text comes from the gauge, not from this.serial.
			Writers.writeString(writer, this.gauge.serialNumber, ESPTextSize);	// 0084
            Writers.writeString(writer, this.firmwareRevStr, 8);	//008E
            Writers.writeString(writer, this.toolDate, ESPTextSize);	// 0096
			
            // Write out the Config Bytes  
			for (int chan = 1; chan < gtESP3500; ++chan)
			{
				// One 16-bit config word for each of channels 1 to 14; channel 0 has none.
				Writers.writeHigh16(	// 00A0  
					writer, 
					(ushort)channels[chan].config);
			}
			
			// TryParse sets binSerial to 0 when the gauge serial is not all digits.
			int.TryParse(this.gauge.SerialNumber, out binSerial);
            
            Writers.writeIntMSB(writer, binSerial, 3);// 00B4
			writer.Write((byte)0x00);// 00B7

			// Write Out Acquisition Config byte pairs
            for (int chan = 1; chan < gtESP3500; ++chan)
			{
                // Four bytes per channel: acquisition type, abort count, warm time and a zero pad.
                // The byte casts keep only the low 8 bits.
                writer.Write((byte)channels[chan].acqType);// 00B8 Acq type sResp
				writer.Write((byte)channels[chan].timeGateOrAbortCount);
                writer.Write((byte)channels[chan].AcqWarm);
				writer.Write((byte)0x00);
			}

			// start of coefficient list pointers
			long offset = writer.BaseStream.Position;

			// write out the addresses
            for (int i = 0; i < gtESP3500; i++)
			{
				// First pass: the words are stale coeffPtr values that only reserve room for 15
				// pointers. The extra word after the loop repeats channel 14's pointer to make 16;
				// the short casts keep the low 16 bits.
				Writers.writeHigh16(
					writer,
					(short)(channels[i].coeffPtr));
			}
			Writers.writeHigh16(
				writer,
				(short)(channels[gtESP3500 -1].coeffPtr));

            // first List is channel 0 Serial Number , Crystal freq and valFreq
			channels[0].coeffPtr = (int)writer.BaseStream.Position;   

			// Channel 0 block: 10-byte serial, order byte, zero byte, multiplier double and a zero
			// double, so 28 bytes when the serial takes its full width.
			Writers.writeString(writer, channels[0].serial, 10);
			writer.Write((byte)channels[0].polyFit);
			writer.Write((byte)0x00);
			writer.Write((double)channels[0].multiplier);  
           
			writer.Write((double)0);

            // channel list
            // Write out the coefficients
            for (int chan = 1; chan < gtESP3500; chan++)
            {
                ESPChannel ch = channels[chan];
                // The block's absolute position is recorded before writing, so the second pointer
                // pass can point at it.
                ch.coeffPtr = (int)writer.BaseStream.Position;   			

                Writers.writeString(
					writer, ch.serial, 10);
				writer.Write((byte)ch.polyFit);
                // A channel with an empty serial gets only its serial and order bytes.
                // parseConfigInfoPESP also stops after the serial when it is empty.
                if (ch.serial.Length != 0)
                {
                    writer.Write((byte)ch.calibType);
                    writer.Write((double)ch.multiplier);
                    int order = ch.polyFit;	// up to 5
                    // Pressure channels carry a square pressure matrix of (order+1)² doubles,
                    // written from the highest index down. Example: order 2 writes 9 values, [2,2]
                    // first and [0,0] last.
                    if (chan == chIntP || chan == chDisP)
                    {
                        if (ch.polyFit > 0)
                        {
                            for (int t = order; t >= 0; t--)
                            {
                                for (int v = order; v >= 0; v--)
                                {
                                    writer.Write((double)ch.prCoeff[t, v]);
                                }
                            }
                        }
                    }
                    else if (chan == chMotT && ch.motorTempSensor == (int)eMotorTempSensors.UserDefined)
                    {
                        // User-defined motor temperature: the resistor comes first, then order*2
                        // coefficients from coeff[order*2] down to coeff[1]. For example, order 3
                        // writes six values, coeff[6] to coeff[1]. Orders of 0, or 20 and above,
                        // write only the resistor.
                        writer.Write((double)ch.resistor);
                        if (order > 0 && order < 20)
                        {
                            for (int i = (order * 2); i > 0; i--)
                            {
                                writer.Write((double)ch.coeff[i]);
                            }
                        }
                    }
                    else
                    {
                        // Other channels write polyFit+1 coefficients, highest index first; order
                        // 2 writes coeff[2], coeff[1] and coeff[0].
                        if (ch.polyFit > 0)
                        {
                            for (int i = ch.polyFit; i >= 0; i--)
                            {
                                writer.Write((double)ch.coeff[i]);
                            }
                        }
                    }
                }
            }

			// Rewinds to the pointer table and overwrites the placeholders with the real block
			// positions.
			writer.BaseStream.Seek(offset, SeekOrigin.Begin);
            for (int i = 0; i < gtESP3500; ++i)
			{
				Writers.writeHigh16(writer, 
					(short)(channels[i].coeffPtr));
			}
			Writers.writeHigh16(writer, 
				(short)(channels[gtESP3500 -1].coeffPtr));

			// The size word holds the total stream length, counting the size word itself.
			writer.BaseStream.Seek(0, SeekOrigin.Begin);
			Writers.writeHigh16(writer, (short)writer.BaseStream.Length);

			return ms.ToArray();
		}
        #endregion

        #region parseConfigInfoPESP
        private void parseConfigInfoPESP(BinaryReader reader)
        {
            
            // Reads the fields in the same order createConfigPESP writes them. Field widths must
            // match exactly, because every later read depends on the position left by the one
            // before.
            blockSize = Parser.readHighInt16(reader);
            configToolType = reader.ReadByte();
            configToolModel = reader.ReadByte();
            // The packed bits are decoded only for gauges with the TwoWay feature; other gauges
            // keep their defaults. For example, type byte 0xCE gives two-way on, streamingEnabled
            // 0x40, pressureRange (0x0C >> 2) = 3 and temperatureRange 2.
            if (this.gauge.hasFeature(GaugeFeature.TwoWay))
            {
                this.gauge.isTwoWay = (configToolType & 0x80) > 0;
                this.streamingEnabled = configToolType & 0x40;
                this.pressureRange = (configToolType & 0X1C) >> 2;
                this.temperatureRange = configToolType & 0x03;
                this.transducerType = (configToolModel & 0XE0) >> 5;
                this.toolModule = configToolModel & 0x1F;
            }

            this.serial = Parser.readCString(reader, ESPTextSize);
            string rev = Parser.readCString(reader, 8);
            this.firmwareRevStr = rev;
            // When the text does not parse, firmwareRev becomes 0, which makes setDefaults and
            // usesConfigSize fetch it from the gauge again.
            double.TryParse(rev, out firmwareRev);
            this.toolDate = Parser.readCString(reader, ESPTextSize);

            
            // Configuration Word Configuration Bit
            for (int chan = 1; chan < gtESP3500; ++chan)
            {
                // Fourteen 16-bit words, decoded by the PESP-specific splitter rather than the
                // byte splitter of the non-PESP layout.
                int config = Parser.readHighInt16(reader);
                channels[chan].splitConfigBitsPESP(config);
            }

            // Serial Number
			this.binSerial = Parser.readInt(reader, 3);
			reader.ReadByte(); // make it even

			// Number of Coefficients for each Channel
			for (int chan = 1; chan < gtESP3500; ++chan)
			{
				// The fourth byte of each entry is read and discarded to keep the entries four
				// bytes wide.
				channels[chan].acqType = reader.ReadByte();
				channels[chan].timeGateOrAbortCount = reader.ReadByte();
				channels[chan].warmTimeOrAcqVariable = reader.ReadByte();
				reader.ReadByte();
			}

            // Provides an index to where the Coefficient Data Block begins. - should be right after config block
			for (int ptr = 0; ptr < gtESP3500; ++ptr)
			{
				// Reads the first 15 pointer words. The 16th is left unread, because each block is
				// reached by seeking to its absolute position.
				channels[ptr].coeffPtr = Parser.readHighInt16(reader);
			}

			// Coefficient Data Block Offset
            int blockOffset = channels[0].coeffPtr;
            // A channel whose pointer lies before channel 0's block or beyond the end of the
            // stream is skipped and keeps its defaults. Channel 0's own block is not read back
            // here.
            for (int ptr = 1; ptr <= 14; ++ptr)
            {
                ESPChannel ch = channels[ptr];
                if (ch.coeffPtr >= blockOffset && ch.coeffPtr <= reader.BaseStream.Length)
                {
                    reader.BaseStream.Seek(ch.coeffPtr, SeekOrigin.Begin);
                    ch.serial = Parser.readCString(reader, ESPTextSize);

                    // An empty serial means the writer stored nothing further for this channel.
                    if (ch.serial.Length != 0)
                    {
                        // serialnumber:
                        ch.polyFit = reader.ReadByte();
                        int order = ch.polyFit;
                        int calType = reader.ReadByte();
                        ch.multiplier = reader.ReadDouble();

                        // The case labels are the non-PESP channel constants. By number they cover
                        // indices 1 to 10 and 12, so channels 11, 13 and 14 read only the serial,
                        // order, calibration byte and multiplier.
                        switch (ptr)
                        {
                            case chIntP:
                            case chDisP:
                                // Only pressure channels keep the calibration type byte; for every
                                // other channel it is read and ignored.
                                ch.calibType = calType;
                                if (order > 0)
                                {
                                    // Square matrix. Order 2 allocates 3x3 and reads nine doubles
                                    // from [2,2] down to [0,0], the same order the writer uses.
                                    ch.prCoeff = new double[ch.polyFit + 1, ch.polyFit + 1];
                                    for (int t = order; t >= 0; t--)
                                    {
                                        for (int v = order; v >= 0; v--)
                                        {
                                            ch.prCoeff[t, v] = reader.ReadDouble();
                                        }
                                    }
                                }
                                break;
                            case chMotT:
                                // The sensor kind comes from the channel's existing state, not
                                // from the image, so it must already be set when parsing starts.
                                if (ch.motorTempSensor == (int)eMotorTempSensors.UserDefined)
                                {
                                    ch.resistor = reader.ReadDouble();
                                    if (order >0 && order < 20)
                                    {
                                        // Allocates (order+1)*2 slots and reads order*2 values
                                        // into indices order*2 down to 1. Order 3 gives eight
                                        // slots, fills [6] to [1], and leaves [0] and [7] at zero.
                                        ch.coeff = new double[(order+1)*2];
                                    for (int i = (order * 2); i > 0; i--)
                                    {
                                        ch.coeff[i] = reader.ReadDouble();
                                    }
                                    }
                                }
                                else
                                {
                                    // Sensors other than RTD read no coefficients, because their
                                    // order is forced to 0. RTD sensors read order+1 values.
                                    if (ch.motorTempSensor != (int)eMotorTempSensors.RTD)
                                    {
                                        order = 0;
                                    }
                                    if (order > 0)
                                    {
                                        ch.coeff = new double[order + 1];
                                        for (int i = order; i >= 0; i--)
                                        {
                                            ch.coeff[i] = reader.ReadDouble();
                                        }
                                    }
                                }

                                break;
                            case chIntT:
                            case chDisT:
                            case chVibX:
                            case chFlow:
                            case chWatC:
                            case chVolt:
                            case chVibY:
                            case chCh12:
                                // Only orders 1 to 4 read coefficients here.
                                if (order > 0 && order < 5)
                                {
                                    ch.coeff = new double[order + 1];
                                    for (int i = order; i >= 0; i--)
                                    {
                                        ch.coeff[i] = reader.ReadDouble();
                                    }
                                }
                                break;

                        }
                    }
                }
            }
        }
        #endregion
        #region parseConfigInfo()
        /// <summary>
        /// parse config info from binary reader, 
        /// for the CMESP missing inlet data, and channel coeffptr 
        /// </summary>        
        private void parseConfigInfo(BinaryReader reader)
        {
			// PESP tools use their own layout entirely.
			if (this.isPESP())
			{
				parseConfigInfoPESP(reader); 
				return;
			}
            
			// The little-endian size word is read only when usesConfigSize is true. createConfig
			// makes the same decision before writing; if the two disagree, every later field
			// shifts by two bytes.
			if (usesConfigSize())
			{
				blockSize = reader.ReadUInt16();
			}
			this.serial = Parser.readCString(reader, ESPTextSize);
			this.toolDate = Parser.readCString(reader, ESPTextSize);

			// Nonvolatile parameters
			if (this.firmwareRev <=2.22 && this.toolType == ESPConfig.gtESP2000 && ! this.isStreaming())
            {
                // Three little-endian 16-bit words on old single-rate ESP-2000 firmware.
                if (!this.isMulti() && !this.isValue())
                {
                    rtdCnt = reader.ReadUInt16();
                    waterCnt = reader.ReadUInt16();
                    presGate = reader.ReadUInt16();
                }
            }
            // Always parse the streaming data
            if (this.isStreaming() )
            {
                // Streaming images carry two packed bytes here. They are decoded into fields only
                // for two-way gauges or the listed prompts; otherwise only configToolModel is
                // kept.
                int stream = reader.ReadByte();
                this.configToolModel = reader.ReadByte();

                if (gauge != null )
                {
                    // Check if the gauge has more than 12 Channels (ESP Persiscope)
                    if ( gauge.hasFeature(GaugeFeature.TwoWay) ||
                         gauge.getPrompt().Equals("C2WayESP0")||
                         gauge.getPrompt().Equals("Q2WayESP0")||
                         gauge.getPrompt().Equals("ValueESP2"))
                    {
                        
                            this.gauge.isTwoWay = (stream & 0x80) > 0;
                            this.streamingEnabled = stream & 0x40;
                            this.pressureRange = (stream & 0X1C) >> 2;
                            this.temperatureRange = stream & 0x03;
                            this.transducerType = (configToolModel & 0XE0) >> 5;
                            this.toolModule = configToolModel & 0x1F;
                            
                    }

                }
            }

            // Configuration Word Configuration Bit
            for (int chan = 1; chan <= 12; ++chan)
			{
				// One config byte for each of channels 1 to 12, where the PESP layout uses words.
				int config = reader.ReadByte();
				channels[chan].splitConfigBits(config);
			}

			// Serial Number
			this.binSerial = Parser.readInt(reader,3);
			// Pad byte that completes the 3-byte serial to an even width.
			reader.ReadByte(); // make it even

			// Data Window Configuration
            // Test if just stream
            if (this.isStreaming() )
            {
                // Stream Config
                // Do NOT change this pairing it must match acqTable.
                // YeS | No |   Channel   | Offset | Bit Length
                // ____|____|_____________|________|___________
                //  N  | Y  | Inlet Temp  |    0   |   8
                //  Y  | Y  | Inlet Prs   |    2   |  16
                //  N  | Y  | Disch Prs   |    0   |   *
                //  Y  | Y  | Motor Temp  |    4   |   8
                //  Y  | Y  | Vibe 1      |    6   |   6
                //  Y  | Y  | Vibe 2      |    8   |   6
                //  Y  | Y  | Voltage     |   10   |   8
                //  Y  | Y  | Ampere      |   12   |   8
                //  N  | N  | Water Cut   |   14   |   8

                // Set the Enabled States
                channels[chIntT].splitStreamConfig(reader.ReadByte());
                channels[chIntP].splitStreamConfig(reader.ReadByte());
                channels[chDisP].splitStreamConfig(reader.ReadByte());
                channels[chMotT].splitStreamConfig(reader.ReadByte());
                channels[chVibX].splitStreamConfig(reader.ReadByte());
                channels[chVibY].splitStreamConfig(reader.ReadByte());
                channels[chVolt].splitStreamConfig(reader.ReadByte());
                channels[chAmps].splitStreamConfig(reader.ReadByte());
                channels[chWatC].splitStreamConfig(reader.ReadByte());
				// The tenth stream byte is skipped; createConfig writes zero there.
				reader.ReadByte();
                // not used from file
            }

			// Get the intitial Acquisition Parameters
            for (int chan = 1; chan <= 12; ++chan)
			{
				// Four bytes per channel. On multirate or slow-baud gauges, channels 6 and 10
				// (vibration X and Y) carry a big-endian 16-bit value and the others a byte plus
				// pad. Otherwise every channel carries a little-endian 16-bit value. createConfig
				// makes the same split.
				ESPChannel ch = channels[chan];
				ch.acqType = reader.ReadByte();
				ch.timeGateOrAbortCount = reader.ReadByte();
				if (this.isMulti() || this.usesSlowBaud())
				{
					// Poll[6], Poll[10] with 16-bit non-volatile variable.
					if (chan == 6 || chan == 10)
						ch.warmTimeOrAcqVariable = Parser.readHighInt16(reader);
					else // normal processing
					{
						ch.warmTimeOrAcqVariable = reader.ReadByte();
						reader.ReadByte(); // make it even (skip odd byte)
					}
				}
				else // firmware < 4.0 use 16-bit as is.
				{
					ch.warmTimeOrAcqVariable = reader.ReadUInt16();
				}
            }

            // Four baud bytes are present on streaming and two-way gauges, as createConfig writes
            // them.
            if (usesSlowBaud() || this.isTwoWay())
            {
                // Present exactly when the gauge streams or is two-way, matching the condition
                // createConfig uses before writing them.
                cfgBaudScale = reader.ReadByte();//Baud Scale
                cfgBaudCounter = reader.ReadByte();//Baud Counter
                cfgBaudPeriod1 = reader.ReadByte();//Baud Rate Cfg
                cfgBaudPeriod2 = reader.ReadByte();//Baud Modulation 
            }
			// The first pointer word belongs to channel 0's block.
			int headOffset = reader.ReadUInt16();

			// pointers are offset by the block size word if it is downloaded
			int ptrOffset = 2;
			// When a size word is present, pointers are stored relative to the byte after it,
			// because createConfig subtracts 2, so 2 is added back to get positions in this array.
			// For example, a block at 0x0150 is stored as 0x014E and read back as 0x0150. Without
			// a size word the stored value is used as is.
			if (!usesConfigSize())
			{
				ptrOffset = 0;
			}
			channels[0].coeffPtr = headOffset + ptrOffset;

			// Provides an index to where the Coefficient Data Block begins.
            for (int chan = 1; chan <= 12; ++chan)
			{
				ESPChannel ch = channels[chan];
                ch.coeffPtr = reader.ReadUInt16() + ptrOffset;
            }


			// Coefficient Data Block Offset
            int blockOffset = headOffset;
            // Disabled channels point at the shared default entry. That entry lies 16 bytes before
            // channel 0's block, below headOffset even after the +2, so those channels are skipped
            // and keep their defaults.
            for (int chan = 1; chan <= 12; ++chan)
            {
                ESPChannel ch = channels[chan];
                if (ch.coeffPtr >= blockOffset && ch.coeffPtr <= reader.BaseStream.Length)
                {
                    reader.BaseStream.Seek(ch.coeffPtr, SeekOrigin.Begin);
                    ch.serial = Parser.readCString(reader, ESPTextSize);

                    // serialnumber:
                    ch.polyFit = reader.ReadByte();
                    ch.multiplier = PIC_OS.readPICFloat(reader);

                    int order = ch.polyFit;

                    // Inside this switch, continue jumps straight to the next channel. That is how
                    // the amps, channel 12 and water-cut cases end.
                    switch (chan)
                    {
                        case chAmps:
                        case chCh12:
                            // not used
                            continue;
                        case chIntP:
                        case chDisP:
                            {
                                // Two-point layout: a temperature count, the temperatures, then
                                // for each temperature polyFit+1 pressure coefficients (highest
                                // first) and two temperature coefficients. For example, 3
                                // temperatures at order 2 give 3 + 3*(3+2) = 18 floats. The arrays
                                // get one extra row beyond the count, which stays zero.
                                ch.calibType = reader.ReadByte();
                                if (ch.calibType == (int)eCalibrationType.TwoPoint)
                                {
                                    ch.noOfTemps = reader.ReadByte();
                                    if (ch.noOfTemps > 0)
                                    {
                                        ch.calTemps = new double[ch.noOfTemps + 1];
                                        for (int n = 0; n < ch.noOfTemps; n++)
                                        {
                                            ch.calTemps[n] = PIC_OS.readPICFloat(reader);
                                        }
                                        if (order > 0)
                                        {
                                            ch.prCoeff = new double[ch.noOfTemps + 1, ch.polyFit + 1];
                                            ch.tcCoeff = new double[ch.noOfTemps + 1, ch.polyFit + 1];
                                            for (int t = 0; t < ch.noOfTemps; t++)
                                            {
                                                for (int v = ch.polyFit; v >= 0; v--)
                                                {
                                                    ch.prCoeff[t, v] = PIC_OS.readPICFloat(reader);
                                                }
                                                for (int v = 1; v >= 0; v--)
                                                {
                                                    ch.tcCoeff[t, v] = PIC_OS.readPICFloat(reader);
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (order > 0)
                                {
                                    // Any other calibration type uses a square matrix of
                                    // (order+1)^2 floats, highest indices first.
                                    ch.prCoeff = new double[ch.polyFit + 1, ch.polyFit + 1];
                                    for (int t = order; t >= 0; t--)
                                    {
                                        for (int v = order; v >= 0; v--)
                                        {
                                            ch.prCoeff[t, v] = PIC_OS.readPICFloat(reader);
                                        }
                                    }
                                }
                            }
                            break;
                        case chWatC:
                                     
                            // The test reduces to isMulti() && isMultiV(); only then is the
                            // water-cut resistor not read.
                            if ((this.isMulti())&&(!this.isMulti() || this.isMultiV()))
                                continue;
                            ch.resistor = PIC_OS.readPICFloat(reader);
                            continue;
                        case chIntT:
                        case chDisT:
                        case chMotT:

                            // Temperature blocks start with the resistor, then polyFit+1
                            // coefficients, highest first.
                            ch.resistor = PIC_OS.readPICFloat(reader);
                            if (order > 0)
                            {
                                ch.coeff = new double[ch.polyFit + 1];
                                while (order >= 0)
                                {
                                    ch.coeff[order--] = PIC_OS.readPICFloat(reader);
                                }
                            }
                            break;

                        case chVolt:
                            if (order > 0)
                            {
                                ch.coeff = new double[ch.polyFit + 1];
                                while (order >= 0)
                                {
                                    ch.coeff[order--] = PIC_OS.readPICFloat(reader);
                                }
                            }
                            break;
                        case chVibX:
                            // must check Vibration coefficient tag name;
                            // depends on acquisition type
                            if (ch.serial.Contains("VibrateNo") ||
                                ch.serial.Contains("Vibe"))// ADC || SPI
                            {
                                // Vibration blocks carry data only when the serial holds
                                // "VibrateNo" or "Vibe": polyFit+1 coefficients, then a tCompFit
                                // byte and tCompFit+1 temperature-correction values. The Y channel
                                // below uses the same layout.
                                if (order > 0)
                                {
                                    ch.coeff = new double[ch.polyFit + 1];
                                    while (order >= 0)
                                    {
                                        ch.coeff[order--] = PIC_OS.readPICFloat(reader);
                                    }
                                }
                                // Read the temperature correction polynomial
                                ch.tCompFit = reader.ReadByte();
                                if (ch.tCompFit > 0)
                                {
                                    ch.tc = new double[ch.tCompFit + 1];
                                    for (int n = ch.tCompFit; n >= 0; n--)
                                    {
                                        ch.tc[n] = PIC_OS.readPICFloat(reader);
                                    }
                                }
                            }
                            break;

                        case chVibY:
                            // must check Vibration coefficient tag name;
                            // depends on acquisition type
                            if (ch.serial.Contains("VibrateNo") ||
                                ch.serial.Contains("Vibe"))// ADC || SPI
                            {
                                if (order > 0)
                                {
                                    ch.coeff = new double[ch.polyFit + 1];
                                    while (order >= 0)
                                    {
                                        ch.coeff[order--] = PIC_OS.readPICFloat(reader);
                                    }
                                }
                                // Read the temperature correction polynomial
                                ch.tCompFit = reader.ReadByte();
                                if (ch.tCompFit > 0)
                                {
                                    ch.tc = new double[ch.tCompFit + 1];
                                    for (int n = ch.tCompFit; n >= 0; n--)
                                    {
                                        ch.tc[n] = PIC_OS.readPICFloat(reader);
                                    }
                                }
                            }
                            break;
                    }
                }
            }

            // Channel 0 is read last: serial, order byte, multiplier, crystal frequency, then
            // order+1 coefficients when the order is above zero. This replaces the default
            // frequency set by setDefaults.
            ESPChannel x = channels[0]; // Xtal serial first
            reader.BaseStream.Seek(x.coeffPtr, SeekOrigin.Begin);
			x.serial = Parser.readCString(reader, ESPTextSize);
			int o = reader.ReadByte();		// always linear 
			x.polyFit = o;
			x.multiplier = PIC_OS.readPICFloat(reader);
			x.freq = PIC_OS.readPICFloat(reader);

			if (o > 0)
			{
				x.coeff = new double[x.polyFit+1];
				while (o >= 0)
				{
					x.coeff[o--] = PIC_OS.readPICFloat(reader);
				}
			} 
        	
        }
        #endregion
        #region Defaults
		/// <summary>
		/// Set up defaults for 'type' and firmware
		/// </summary>
		/// <param name="type">Tool Type Enum</param>
		public void setDefaults(int type)
		{
			// Rebuilds the channels from scratch, discarding loaded values. The branches are tried
			// in order: streaming, multirate with variable data (isMultiV), multirate or firmware
			// exactly 2.3, firmware exactly 1.6, then everything else.
			toolType = type;
            // A firmware value of 0 is treated as unknown and refetched when there is a gauge.
            if (this.firmwareRev == 0 && this.gauge != null)
            {
                this.firmwareRev = gauge.getFirmwareVal();
            }
			
			// PESP returns before any non-PESP default is set.
			if (this.toolType == ESPConfig.gtPESP)
			{
				setPESPDefaults();
				return;
			}

            // 13 entries, indices 0 to 12.
            channels = new ESPChannel[ESPNumChannels + 1];

            // Non-value tools below firmware 2.2 are forced to type 1 (gtESP2000). That selects
            // the ESP-2000 switch cases and, in createConfig, the old layout paths.
            if (this.firmwareRev < 2.2 && !this.isValue())
            {
                this.toolType = 1;
            }
            double xtal = ESPXtalFreq; // computed based on model, fw, and stream disabled          
                        
            // The streaming branch also resets streamingEnabled to 0; highSpeedSettings sets it to
            // 1 when the product code asks for streamed channels.
            if (this.gauge != null && this.isStreaming())
            {
                xtal = ESPXtalFreqCMESP_NEW;
                this.streamingEnabled = 0;
                configToolModel = 0; // ESP-2000   
				
				serial = "ESP-2000";
				toolDate = "10-OCT-10";				

                channels[chIntP] = new ESPChannel(chIntP, "Inlet Press", 0xB8, 2, 15, 2, "IntPrGSN", 0, 1.0,  0.0);
                channels[chIntT] = new ESPChannel(chIntT, "Inlet Temp", 0xB0, 2, ESPConfig.atADC, 2, "IntTeGSN", 0, 1.0, 1210);
                channels[chDisP] = new ESPChannel(chDisP, "Outlet Press", 0x00, 2, 10, 4, "DisPrGSN", 0, 1.0,  0.0);
                channels[chDisT] = new ESPChannel(chDisT, "Outlet Temp", 0x00, 2, 4, 2, "DisTeGSN", 0, 1.0, 1210);
                channels[chMotT] = new ESPChannel(chMotT, "Motor Temp", 0xB0, 2, ESPConfig.atADC, 2, "MotTeGSN", 0, 1.0, 1210);

                channels[chVibX] = new ESPChannel(chVibX, "Vibration X", 0xCC, 7, 10, 1000, "XVibrateNo", 1, 1.0, 0);
                channels[chFlow] = new ESPChannel(chFlow, "Flow", 0, 2, 10, 4, "none", 0, 1.0, 0);
                channels[chWatC] = new ESPChannel(chWatC, "Water Cut", 0x88, 5, ESPConfig.atADC, 0, "WaterCutNo", 0, 0.50, 0);
                channels[chVolt] = new ESPChannel(chVolt, "Line Voltage", 0xAA, 5, ESPConfig.atADC, 0, "LineVoltNo", 0, 0.02029304, 0);
                channels[chVibY] = new ESPChannel(chVibY, "Vibration Y", 0xCC, 7, 10, 1000, "YVibrateNo", 1, 1.0, 0);
                channels[chAmps] = new ESPChannel(chAmps, "LineAmpsNo", 0xCC, 5, atADC, 0, "none", 1, 0.073260073, 0);
                channels[chCh12] = new ESPChannel(chCh12, "Spare", 0, 2, 10, 4, "none", 1, 1.0, 0);
       
                // stream configuration defaults
                channels[chIntT].splitStreamConfig(2);
                channels[chIntP].splitStreamConfig(6+128);
                channels[chDisP].splitStreamConfig(6);
                channels[chMotT].splitStreamConfig(2);
                channels[chVibX].splitStreamConfig(4);
                channels[chVibY].splitStreamConfig(4);
                channels[chVolt].splitStreamConfig(2);
                channels[chAmps].splitStreamConfig(2);
                channels[chWatC].splitStreamConfig(0);
                
                //set default polyfit..
                ESPChannel ch = channels[chVibX];
                // Streaming configs skip the non-streaming block below, so these linear vibration
                // coefficients are the ones they keep.
                ch.coeff = new double[2];
                ch.coeff[0] = -26.934211;
                ch.coeff[1] = 0.01315789;
                ESPChannel ch1 = channels[chVibY];
                ch1.coeff = new double[2];
                ch1.coeff[0] = -26.934211;
                ch1.coeff[1] = 0.01315789;

                
            }

            else if (isMultiV())
            {
                serial = "12345678";
                toolDate = "21-OCT-07";
                channels[chIntP] = new ESPChannel(chIntP, "Inlet Press", 0xB8, 2, 29, 4, "IntPrGSN", 0, 1.0,  0.0);
                channels[chIntT] = new ESPChannel(chIntT, "Inlet Temp", 0xB0, 2, 4, 2, "IntTeGSN", 0, 1.0, 1210);
                channels[chDisP] = new ESPChannel(chDisP, "Outlet Press", 0xB8, 2, 29, 4, "DisPrGSN", 0, 1.0,  0.0);
                channels[chDisT] = new ESPChannel(chDisT, "Outlet Temp", 0x00, 2, 4, 2, "DisTeGSN", 0, 1.0, 1210);
                channels[chMotT] = new ESPChannel(chMotT, "Motor Temp", 0xB0, 2, 4, 2, "MotTeGSN", 0, 1.0, 1210);
                channels[chVibX] = new ESPChannel(chVibX, "Vibration X", 0xCC, 6, 10, 1000, "VibeXSN", 1, 1.0, 0);
                channels[chFlow] = new ESPChannel(chFlow, "Chan 7", 0, 1, 10, 4, "none", 0, 1.0, 0);
                channels[chWatC] = new ESPChannel(chWatC, "Water Cut", 0x88, 5, ESPConfig.atADC, 0, "WaterCutNo", 0, 0.50, 0);
                channels[chVolt] = new ESPChannel(chVolt, "Line Voltage", 0xB0, 5, ESPConfig.atADC, 0, "LineVoltNo", 0, 0.074462365, 0);
                channels[chVibY] = new ESPChannel(chVibY, "Vibration Y", 0xCC, 6, 10, 1000, "VibeYSN", 1, 100.0, 0);
                channels[chAmps] = new ESPChannel(chAmps, "Line Amps", 0xCC, 5, ESPConfig.atADC, 0, "LineAmpsNo", 1, 0.021505376, 0);
                channels[chCh12] = new ESPChannel(chCh12, "Chan 12", 0, 1, 10, 4, "none", 1, 1.0, 0);
                // Either condition selects the newer crystal; otherwise ESPXtalFreq stays unless
                // the duty-cycle block below replaces it.
                if (this.firmwareRev >= 4.1)
                {
                    xtal = ESPXtalFreqCMESP_NEW;
                }
                else if (isMulti())
                {
                    xtal = ESPXtalFreqCMESP_NEW;
                }
                // This branch is reached only without streaming, so the non-streaming block below
                // overwrites these vibration coefficients.
                ESPChannel ch = channels[6];
                ch.coeff = new double[2];
				ch.coeff[0] = 0.01315789;
				ch.coeff[1] = -26.934211;
				ESPChannel ch2 = channels[10];
				ch2.coeff = new double[2];
				ch2.coeff[0] = 0.01315789;
                ch2.coeff[1] = -26.934211;
            }

            else if (isMulti() || this.firmwareRev == 2.3 && !isPESP()) // PESP doesnt use this check, QMESP does
            {
                // In the test above, && binds tighter than ||, so this branch covers every
                // multirate gauge plus firmware exactly 2.3 on non-PESP tools.
                serial = "12345678";
                if (this.firmwareRev == 2.3)
                {
                    toolDate = "01-MAY-07";
                }
                else
                {
                    toolDate = "21-OCT-07";
                }
                channels[chIntP] = new ESPChannel(chIntP, "Inlet Press", 0xB8, 2, 29, 4, "IntPrGSN", 0, 1.0,  0.0);
                channels[chIntT] = new ESPChannel(chIntT, "Inlet Temp", 0xB0, 2, 4, 2, "IntTeGSN", 0, 1.0, 1210);
                channels[chDisP] = new ESPChannel(chDisP, "Disch. Press", 0x00, 2, 29, 4, "DisPrGSN", 0, 1.0,  0.0);
                channels[chDisT] = new ESPChannel(chDisT, "Disch. Temp", 0x00, 2, 4, 2, "DisTeGSN", 0, 1.0,  0.0);
                channels[chMotT] = new ESPChannel(chMotT, "Motor Temp", 0xB0, 2, 4, 2, "MotTeGSN", 0, 1.0, 1210);
                channels[chVibX] = new ESPChannel(chVibX, "Vibration X", 0xA8, 4, 10, 3, "XVibrateNo", 1, 100.0, 0);
                channels[chFlow] = new ESPChannel(chFlow, "Chan 7", 0, 1, 10, 4, "none", 0, 1.0, 0);
                channels[chWatC] = new ESPChannel(chWatC, "Water Cut", 0x00, 2, ESPConfig.atADC, 3, "WaterCutNo", 0, 1.0, 34000);
                channels[chVolt] = new ESPChannel(chVolt, "Line Voltage", 0xB0, 5, ESPConfig.atADC, 0, "LineVoltNo", 0, 0.086647116, 0);
                channels[chVibY] = new ESPChannel(chVibY, "Vibration Y", 0xA8, 4, 10, 3, "YVibrateNo", 1, 100.0, 0);
                channels[chAmps] = new ESPChannel(chAmps, "LineAmpsNo", 0xCC, 5, ESPConfig.atADC, 0, "LineAmpsNo", 1, 0.020853698, 0);
                channels[chCh12] = new ESPChannel(chCh12, "Chan 12", 0, 1, 10, 4, "none", 0, 1.0,  0);

                ESPChannel ch = channels[chVibX];
                ch.coeff = new double[2];
                ch.coeff[0] = 100;
                ch.coeff[1] = -12.5;
                ESPChannel ch2 = channels[chVibY];
                ch2.coeff = new double[2];
                ch2.coeff[0] = 100;
                ch2.coeff[1] = -12.5;
            }
            else if ((this.firmwareRev == 1.6) && !isPESP())
            {
                // Firmware exactly 1.6 on non-PESP tools.
                serial = "ESP-2000";
                toolDate = "01-DEC-00";
                channels[chIntP] = new ESPChannel(chIntP, "Inlet Press", 0xB8, 1, 31, 78, "IntPrGSN", 0, 1.0,  0.0);
                channels[chIntT] = new ESPChannel(chIntT, "Inlet Temp", 0xB0, 2, 31, 32768, "IntTeGSN", 0, 1.0, 1210);
                channels[chDisP] = new ESPChannel(chDisP, "Outlet Press", 0x00, 1, 31, 78, "OutPrGSN", 0, 1.0,  0.0);
                channels[chDisT] = new ESPChannel(chDisT, "Outlet Temp", 0x00, 2, 31, 32768, "OutTeGSN", 0, 1.0,  0.0);
                channels[chMotT] = new ESPChannel(chMotT, "Motor Temp", 0xB0, 2, 31, 32768, "MotTeGSN", 0, 1.0, 1210);
                channels[chVibX] = new ESPChannel(chVibX, "Vibration X", 0, 4, 7, 1000, "XVibrateNo", 1, 100.0, 0);
                channels[chFlow] = new ESPChannel(chFlow, "Flow", 0, 1, 31, 31, "none", 0, 1.0, 0);
                channels[chWatC] = new ESPChannel(chWatC, "Water Cut", 0x90, 2, 31, 2048, "WaterCutNo", 0, 1.0, 27400);
                channels[chVolt] = new ESPChannel(chVolt, "Line Volts", 0xB0, 5, 4, 4, "LineVoltNo", 0, 0.0009375, 1);
                channels[chVibY] = new ESPChannel(chVibY, "Spare1", 0, 4, 7, 1000, "YVibrateNo", 1, 100.0, 0);
                channels[chAmps] = new ESPChannel(chAmps, "Spare2", 0, 1, 11, 1024, "none", 1, 1.0, 0);
                channels[chCh12] = new ESPChannel(chCh12, "Spare3", 0, 1, 11, 1024, "none", 1, 1.0, 0);

                ESPChannel ch = channels[chVibX];
                ch.coeff = new double[2];
                ch.coeff[0] = 100;
                ch.coeff[1] = -12.5;
                ESPChannel ch2 = channels[chVibY];
                ch2.coeff = new double[2];
                ch2.coeff[0] = 100;
                ch2.coeff[1] = -12.5;
            }
            else
            {
                // Fallback for every firmware not matched above.
                serial = "ESP-2000";
                toolDate = "01-DEC-00";
                channels[chIntP] = new ESPChannel(chIntP, "Inlet Press", 0xB8, 1, 31, 78, "IntPrGSN", 0, 1.0, 0.0);
                channels[chIntT] = new ESPChannel(chIntT, "Inlet Temp", 0xB0, 2, 31, 32768, "IntTeGSN", 0, 1.0, 1210);
                channels[chDisP] = new ESPChannel(chDisP, "Outlet Press", 0x00, 1, 31, 78, "OutPrGSN", 0, 1.0, 0.0);
                channels[chDisT] = new ESPChannel(chDisT, "Chan 4 TBD", 0x00, 2, 31, 32768, "OutTeGSN", 0, 1.0, 0.0);
                channels[chMotT] = new ESPChannel(chMotT, "Motor Temp", 0xB0, 2, 31, 32768, "MotTeGSN", 0, 1.0, 1210);
                channels[chVibX] = new ESPChannel(chVibX, "Vibration X", 0, 4, 7, 1000, "XVibrateNo", 1, 100.0, 0);
                channels[chFlow] = new ESPChannel(chFlow, "Chan 7 TBD", 0, 1, 31, 31, "none", 0, 1.0, 0);
                channels[chWatC] = new ESPChannel(chWatC, "Water Cut", 0x90, 2, 31, 2048, "WaterCutNo", 0, 1.0, 27400);
                channels[chVolt] = new ESPChannel(chVolt, "Line Voltage", 0xB0, 5, 4, 4, "LineVoltNo", 0, 0.0009275, 1);
                channels[chVibY] = new ESPChannel(chVibY, "Vibration Y", 0, 4, 7, 1000, "YVibrateNo", 1, 100.0, 0);
                channels[chAmps] = new ESPChannel(chAmps, "Leakage mA", 0, 1, 11, 1024, "none", 1, 1.0, 0);
                channels[chCh12] = new ESPChannel(chCh12, "Chan 12", 0x0, 1, 11, 1024, "none", 1, 1.0, 0);

                ESPChannel ch = channels[chVibX];
                ch.coeff = new double[2];
                ch.coeff[0] = 100;
                ch.coeff[1] = -12.5;
                ESPChannel ch2 = channels[chVibY];
                ch2.coeff = new double[2];
                ch2.coeff[0] = 100;
                ch2.coeff[1] = -12.5;


            }
			
            // Channel 0 gets the crystal chosen above, order 0 and multiplier 1.0, so no
            // coefficients follow its block when it is written.
            channels[0] = new ESPChannel();
            channels[0].freq = xtal;
            channels[0].serial = "XtalGSN";
            channels[0].polyFit = 0;
            channels[0].multiplier = 1.0;

            // Everything from here on applies to non-streaming configs only; streaming configs
            // keep the values set in their branch.
            if (! isStreaming())
            {
                // Channels by default report 24 bits
                // But for smaller bit len does not read properly
                channels[chIntP].setConfigBits(true, 24, 1);
                channels[chIntT].setConfigBits(true, 16, 1);
                // Motor temperature bits are set only for tool types above gtMESP1800, that is 5
                // and up.
                if( toolType > ESPConfig.gtMESP1800)
                {
                    channels[chMotT].setConfigBits(true, 16, 0);
                }
                channels[chVolt].setConfigBits(true, 16, 1);
                // Below firmware 4.0, vibration uses pulse settings. From 4.0 it uses duty cycle,
                // which also moves the crystal to the newer value, sets vibration acquisition to 6
                // and sets both pressure gates to 25. Each branch above allocates two-element
                // vibration coefficient arrays, which these writes require.
                if (this.firmwareRev < 4.0 && !this.isPESP())
                {
                    // Pulse mode
                    channels[chVibX].polyFit = 1;
                    channels[chVibX].multiplier = 100.0;
                    channels[chVibX].coeff[0] = -12.5;
                    channels[chVibX].coeff[1] = 0.25;
                }
                else
                {
                    // duty cycle mode
                    channels[chVibX].multiplier = 1.0;
                    channels[chVibX].coeff[0] = -26.934211;
                    channels[chVibX].coeff[1] = 0.01315789;
                    channels[0].freq = xtal = ESPXtalFreqCMESP_NEW;
                    channels[chVibX].acqType = 6;
                    channels[chIntP].AcqGate = 25;
                    channels[chDisP].AcqGate = 25;
                }
                // Vibration Y copies X's order, multiplier, coefficients and acquisition type.
                channels[chVibY].polyFit = channels[chVibX].polyFit;
                channels[chVibY].multiplier = channels[chVibX].multiplier;
                channels[chVibY].coeff[0] = channels[chVibX].coeff[0];
                channels[chVibY].coeff[1] = channels[chVibX].coeff[1];
                channels[chVibY].acqType = channels[chVibX].acqType;

                // Per-type bit widths. Types without a case keep the generic settings above.
                switch (this.toolType)
                {
                    case ESPConfig.gtESP2000:
                        channels[chIntP].setConfigBits(true, 16, 1);
                        channels[chDisP].setConfigBits(true, 16, 1);
                        channels[chWatC].setConfigBits(true, 24, 1);
                        break;
                    case ESPConfig.gtESP2500:
                        channels[chVibX].setConfigBits(true, 12, 3);
                        channels[chWatC].setConfigBits(true, 16, 0);
                        channels[chVibY].setConfigBits(true, 12, 3);
                        break;
                    case ESPConfig.gtQESP3000:
                        channels[chDisP].setConfigBits(true, 24, 1);
                        channels[chVibX].setConfigBits(true, 12, 3);
                        channels[chWatC].setConfigBits(true, 16, 0);
                        channels[chVibY].setConfigBits(true, 12, 3);
                        channels[chAmps].setConfigBits(false, 0, 0);
                        break;
                    case ESPConfig.gtMESP1800:
                        channels[chAmps].setConfigBits(true, 16, 2);
                        break;
                    case ESPConfig.gtMESP2000:
                        channels[chAmps].setConfigBits(false, 16, 2);
                        break;
                    case ESPConfig.gtMESP2500:
                    case ESPConfig.gtQMESP2500:
                        channels[chVibX].setConfigBits(true, 10, 2);
                        channels[chVibY].setConfigBits(true, 10, 2);
                        channels[chAmps].setConfigBits(true, 16, 2);
                        break;
                    case ESPConfig.gtMESP3500:
                    case ESPConfig.gtQMESP3500:
                        channels[chDisP].setConfigBits(true, 24, 1);
                        channels[chVibX].setConfigBits(true, 10, 2);
                        channels[chVibY].setConfigBits(true, 10, 2);
                        if (this.firmwareRev >= 4.1)
                        {
                            channels[chVibX].setConfigBits(true, 12, 2);
                            channels[chVibX].warmTimeOrAcqVariable = 1000;
                            channels[chVibY].setConfigBits(true, 12, 2);
                            channels[chDisP].AcqGate = channels[chIntP].AcqGate;
                            channels[chVibY].warmTimeOrAcqVariable = channels[chVibX].warmTimeOrAcqVariable;
                        }
                        channels[chAmps].setConfigBits(true, 12, 2);
                        break;
                }

				// set up defaults for acquisition for all channels
				// will be overridden by gauge preference file
				channels[1].calibType = 1;
				channels[2].calibType = 1;
				channels[3].calibType = 1;


				byte vibType = 4;// freqType

				// ESP-2500 and QESP-3000 get fixed acquisition settings and return. MESP-1800,
				// MESP-2000 and QMESP-3500 continue to the explicit settings below, and every
				// other type returns here with acquisition as constructed.
				switch(toolType)
				{
                    case ESPConfig.gtESP2500:
					case ESPConfig.gtQESP3000:
                        int gate = 11;
                        int vibGate = 8;
                        int flowGate = 12;
                        int adcGate = 3;
                        channels[chIntP].setAcq(2, gate, 10240);
                        channels[chIntT].setAcq(2, gate, 32768);
                        channels[chDisP].setAcq(2, gate, 10240);
                        channels[chDisT].setAcq(2, gate, 32768);
                        channels[chMotT].setAcq(2, gate, 32768);
                        channels[chVibX].setAcq(vibType, vibGate, 1000);
                        channels[chFlow].setAcq(1, flowGate, 31);
                        channels[chWatC].setAcq(2, gate, 2048);
                        channels[chVolt].setAcq(5, adcGate, 4);
                        channels[chVibY].setAcq(vibType, vibGate, 1000);
                        channels[chAmps].setAcq(2, gate, 4096);
                        channels[chCh12].setAcq(2, gate, 4096);
                        return;

					case ESPConfig.gtMESP1800:
					case ESPConfig.gtMESP2000:
                    case ESPConfig.gtQMESP3500:
						break;
					default:
						return;
				}

				if  (this.firmwareRev >= 4.0 )
				{
                    vibType = 6;
                }
                channels[chIntP].acqType = atRecip;

                // Of types 8 and 9, only QMESP-3500 gets this far, because QMESP-2500 returned
                // above; it gets gate 6.
                if ((this.toolType >= ESPConfig.gtQMESP2500) && (this.toolType <= ESPConfig.gtQMESP3500))
                {
                    channels[chIntP].AcqGate = 6;
                }
                else
                {
                    if (this.firmwareRev >= 4.1)
                    {
                        channels[chIntP].AcqGate = 25;
                    }
                    else{
                        channels[chIntP].AcqGate = 29; // test for pressure issue
                    }
                }
                channels[chIntP].AcqWarm = 8;
                channels[chIntT].acqType = atRecip;
                channels[chIntT].AcqGate = 4;
                channels[chIntT].AcqWarm = 4;
                channels[chDisP].acqType = atRecip;
                // Discharge pressure uses the same gate as inlet pressure.
                channels[chDisP].AcqGate = channels[chIntP].AcqGate;
                channels[chDisP].AcqWarm = 8;
                channels[chDisT].acqType = atRecip;
				channels[chDisT].AcqGate = 4;
				channels[chDisT].AcqWarm = 4;
                channels[chMotT].acqType = atRecip;
				channels[chMotT].AcqGate = 4;
				channels[chMotT].AcqWarm = 4;
                channels[chVibX].acqType = vibType;
				channels[chVibX].AcqGate = 10;
				channels[chVibX].AcqWarm = 6;
                channels[chFlow].acqType = atGate;
				channels[chFlow].AcqGate = 4;
				channels[chFlow].AcqWarm = 4;
                channels[chWatC].acqType = atRecip;
				channels[chWatC].AcqGate = 4;
				channels[chWatC].AcqWarm = 4;
                channels[chVolt].acqType = atADC;
                channels[chVolt].AcqGate = 5;
                channels[chVolt].AcqWarm = 0;
                channels[chVibY].acqType = vibType;
				channels[chVibY].AcqGate = 10;
				channels[chVibY].AcqWarm = 6;
                channels[chAmps].acqType = atADC;
                channels[chAmps].AcqGate = 5;
                channels[chAmps].AcqWarm = 0;
                channels[chCh12].acqType = atRecip;
				channels[chCh12].AcqGate = 4;
				channels[chCh12].AcqWarm = 4;

				// From firmware 4.0, water cut switches to ADC and both vibration channels get the
				// 16-bit acquisition variable 1000. createConfig writes that value big-endian on
				// multirate or streaming gauges.
				if (this.firmwareRev >= 4.0)
				{
                    channels[chWatC].acqType = atADC;
                    channels[chWatC].AcqGate = 5;
                    channels[chWatC].AcqWarm = 0;

                    channels[chVibX].acqType = vibType;
                    channels[chVibX].AcqGate = 10;
                    channels[chVibX].warmTimeOrAcqVariable = 1000;

                    channels[chVibY].acqType = vibType;
                    channels[chVibY].AcqGate = 10;
                    channels[chVibY].warmTimeOrAcqVariable = channels[chVibX].warmTimeOrAcqVariable;
				}

			}
		}
        #endregion
		#region writeHigh16()
		/// <summary>
		/// Utility function to Swap the Bytes correctly as written into the array
		/// </summary>
		/// <param name="writer">binary writer</param>
		/// <param name="v">value to set</param>
		public void writeHigh16(BinaryWriter writer, int v)
		{
			// swap the low byte and the high byte.
			int t = v & 0xFF00;
			// Writes the high byte first: v = 0x1234 writes 0x12 then 0x34, the reverse of
			// BinaryWriter.Write(Int16). Bits above 16 are dropped.
			int i = v & 0x00FF;
			t = t >> 8;
			writer.Write((byte)(t & 0x00FF));
			writer.Write((byte)(i & 0x00FF));
		}
		#endregion
        #region usesConfigSize()

        /// <summary>
        /// Test if FW support downloading of firmware block size
        /// </summary>
        /// <returns>True if FW supports and also depending on gauge</returns>
        public bool usesConfigSize()
        {
            // True for multirate, multirate-variable, streaming or value gauges. Otherwise, with a
            // gauge, firmware up to 2.22 gives false; without a gauge the answer is true.
            // firmwareRev is refreshed from the gauge when it is 0.
            bool ret = true;
            if (this.isMulti() || this.isMultiV() || this.isStreaming() || isValue())
            {
                return ret;
            }
            if (this.gauge != null && this.firmwareRev == 0)
            {
                this.firmwareRev = gauge.getFirmwareVal();
            }
            if (this.gauge != null && this.firmwareRev <= 2.22 && !this.isValue())
                ret = false;
            
            return ret;
        }
        #endregion
        #region createConfig
        /// <summary>
        /// Create Config
        /// CMESP ok
        /// </summary>
        /// <returns>config or messages</returns>
        public byte[] createConfig()
		{
			// PESP tools are written by their own method.
			if (this.isPESP())
			{
				return createConfigPESP();
			}
			// Layout order: optional size word, serial and date, old-firmware words, streaming
			// bytes, 12 config bytes, a 3-byte serial, then the stream and acquisition sections.
			// Baud bytes, the 13-word pointer table, a shared default entry and the coefficient
			// blocks follow. Pointers are written twice, once to reserve space and once after the
			// blocks are placed.
			MemoryStream ms = new MemoryStream(1000);
			BinaryWriter writer = new BinaryWriter(ms);
            errors = new StringBuilder();
            PIC_OS.clearWriteErrors();

            // When this is false, we are parsing legacy configuration
            bool canDownloadConfigSize = usesConfigSize();
           
            // Estimate config size in 8bits
			int bs = 0x02ED;

	        ESPChannel ch;
            if (canDownloadConfigSize)
			{
                // Placeholder size in little-endian order, replaced by the real length at the end.
                writer.Write((Int16)bs);
			}

            // The serial text comes from the gauge, not from this.serial.
            Writers.writeString(writer, gauge.serialNumber, ESPTextSize);
            Writers.writeString(writer, this.toolDate, ESPTextSize);
			
			// fixup remaining fields
			if (this.firmwareRev <= 2.22 && this.toolType == ESPConfig.gtESP2000 && !canDownloadConfigSize)
			{
				// Two big-endian words, then presGate as a single byte.
				writeHigh16(writer, rtdCnt);
                writeHigh16(writer, waterCnt);
				writer.Write((byte)presGate);
			}
            
            if (this.isStreaming() )
            {
                // Check if the gauge has more than 12 Channels (ESP Persiscope)
                if (this.gauge != null &&
                    (this.gauge.hasFeature(GaugeFeature.TwoWay) ||
                     this.gauge.getPrompt().Equals("C2WayESP0") ||
                     this.gauge.getPrompt().Equals("Q2WayESP0") ||
                     this.gauge.getPrompt().Equals("ValueESP2")))
                {
                    
                        // Same packing as createConfigPESP. For example, temperatureRange 2,
                        // pressureRange 3, streaming and two-way give 0xCE.
                        ushort stream = 0;
                        stream |= (byte)(this.gauge.config.temperatureRange & 0x03);
                        stream |= (byte)((((int)this.gauge.config.pressureRange) & 0x07) << 2);
                        stream |= (byte)(Convert.ToBoolean(this.streamingEnabled) ? 0x40 : 0);
                        stream |= (byte)(this.gauge.isTwoWay ? 0x80 : 0);
                        writer.Write((byte)stream);
                        stream = 0;
                        stream |= (byte)((((int)this.gauge.config.transducerType) & 0x07) << 5);
                        stream |= (byte)(((int)this.gauge.config.toolModule) & 0x1F);
                        writer.Write((byte)stream);

                }
                else
                {
                    // Other streaming gauges write streamingEnabled and configToolModel as raw
                    // bytes.
                    writer.Write((byte)streamingEnabled);
                    writer.Write((byte)configToolModel);
                }
            }

            // Config word configuration bits
            for (int chan = 1; chan <= 12; ++chan)
            { ch = channels[chan];
                // One byte per channel; the cast keeps the low 8 bits of the config value.
                writer.Write((byte)ch.config);
			}
			// binSerial becomes 0 when the gauge serial is not all digits.
			int.TryParse(this.gauge.serialNumber, out binSerial);
			Writers.writeIntMSB(writer, binSerial, 3);
			// The non-short-circuit | gives the same result as || here: this section is skipped
			// only for ESP-2000 tools without a size word.
			if (!(this.toolType == ESPConfig.gtESP2000) | canDownloadConfigSize )
			{
				writer.Write((byte)0x00);
                if (this.isStreaming() )
                {
                    // Nine stream bytes in the order parseConfigInfo reads them, followed by a
                    // zero.
                    writer.Write((byte)channels[chIntT].streamConfig);
                    writer.Write((byte)channels[chIntP].streamConfig);
                    writer.Write((byte)channels[chDisP].streamConfig);
                    writer.Write((byte)channels[chMotT].streamConfig);
                    writer.Write((byte)channels[chVibX].streamConfig);
                    writer.Write((byte)channels[chVibY].streamConfig);
                    writer.Write((byte)channels[chVolt].streamConfig);
                    writer.Write((byte)channels[chAmps].streamConfig);
                    writer.Write((byte)channels[chWatC].streamConfig);
                    writer.Write((byte)0x00);
                }
				for (int chan = 1; chan <= 12; ++chan)
				{
					ch = channels[chan];
					writer.Write((byte)ch.acqType);
					writer.Write((byte)ch.timeGateOrAbortCount);
					// Multirate or streaming gauges write vibration X and Y as big-endian 16-bit
					// and the other channels as a byte plus pad. parseConfigInfo splits the same
					// way, because usesSlowBaud equals isStreaming and channels 6 and 10 are
					// vibration X and Y.
					if (this.isMulti() || this.isStreaming())
					{
						if ( chan == chVibX || chan == chVibY)
						{
							writeHigh16(writer, ch.warmTimeOrAcqVariable);
						}
						else
						{
							writer.Write((byte)ch.warmTimeOrAcqVariable);
							writer.Write((byte)0x00);
						}
					}
					else
					{
						// Otherwise every channel's value is a little-endian 16-bit word.
						writer.Write((Int16)ch.warmTimeOrAcqVariable);
					}
				}
			}
            // The 55 baud set is used when streaming is enabled or the gauge is two-way. The
            // constant slow set is used only by streaming gauges whose streamingEnabled is 0.
            if (usesSlowBaud() || this.isTwoWay() )
            {

                if ((this.streamingEnabled != 0)||(this.isTwoWay()))
                {
                    writer.Write((byte)slowBaud55Scale);//Baud Scale
                    writer.Write((byte)slowBaud55Counter);//Baud Counter
                    writer.Write((byte)slowBaud55Period1);//Baud Rate Cfg
                    writer.Write((byte)slowBaud55Period2);//Baud Modulation 
                    this.cfgBaudScale = slowBaud55Scale;
                    this.cfgBaudCounter = slowBaud55Counter;
                    this.cfgBaudPeriod1 = slowBaud55Period1;
                    this.cfgBaudPeriod2 = slowBaud55Period2;
                }
                else
                {
                    writer.Write((byte)slowBaudScale);//Baud Scale
                    writer.Write((byte)slowBaudCounter);//Baud Counter
                    writer.Write((byte)slowBaudPeriod1);//Baud Rate Cfg
                    writer.Write((byte)slowBaudPeriod2);//Baud Modulation 
                    this.cfgBaudScale = slowBaudScale;
                    this.cfgBaudCounter = slowBaudCounter;
                    this.cfgBaudPeriod1 = slowBaudPeriod1;
                    this.cfgBaudPeriod2 = slowBaudPeriod2;
                }

            }

            // offset2 keeps the start of the pointer table for the rewrite pass after the
            // coefficient blocks.
            int offset1 = (int)writer.BaseStream.Position;
			int offset2 = offset1;
			// start of coefficient list pointers at offset1
            ch = channels[0];
            // in fw 1.6 high order byte is always 0x008
			if (this.toolType == ESPConfig.gtESP2000 && !canDownloadConfigSize)
			{
				// Old ESP-2000 images without a size word use big-endian pointers; all others use
				// little-endian. This first pass writes stale values only to reserve 13 words.
				writeHigh16(writer, ch.coeffPtr);
			}
			else
			{
				writer.Write((Int16)ch.coeffPtr);
			}
			for (int chnum = 1; chnum <= 12; ++chnum)
			{
				ch = channels[chnum];
				if (this.toolType == ESPConfig.gtESP2000 && !canDownloadConfigSize)
				{
					writeHigh16(writer, ch.coeffPtr);
				}
				else
				{
					writer.Write((Int16)ch.coeffPtr);
				}
			}

			// build a default channel entry for ch that have no data
			int chdfp = (int)ms.Position;
			// offset from the end of the config block to get absolute address
			if (this.toolType == ESPConfig.gtESP2000 && !canDownloadConfigSize)
			{
				// Shared default entry for channels that have no block: a name, order 0, the
				// multiplier bytes and a pad, 16 bytes in all when the name takes its full width.
				Writers.writeString(writer, "(none)", ESPTextSize);
            }
            else
            {
				Writers.writeString(writer, "(default)", ESPTextSize);
            }

			writer.Write((byte)0x00);	// polyfit
			writer.Write((byte)0x7F);	// multiplier - 1.0
			writer.Write((byte)0x00);
			writer.Write((byte)0x00);
			writer.Write((byte)0x00);
			writer.Write((byte)0x00);
			// pad
			// (2, because count includes addr and checksum for this block to be correct)
			int ptrOffset = -2;

			// in fw 1.6, the addresses were NOT in Block0, so no offset needed
			if (!canDownloadConfigSize)
			{
				// With a size word, pointers are stored relative to the byte after it;
				// parseConfigInfo adds the 2 back. Without one, stream positions are used
				// directly.
				ptrOffset = 0;
			}

			// translate chdfp to file positions;
			chdfp += ptrOffset;
			// Channel 0's block starts here.
			offset1 = (int)writer.BaseStream.Position;
			// Note: ms.Position == writer.BaseStream.Position, same base

			// Write out the coefficient table
			ch = channels[0];
			// set up defauls for ch0 fields, etc.
			if (ch.serial.Length == 0)
			{
				// ch already refers to channels[0], so this default serial is also the one written
				// below.
				channels[0].serial = "XtalGSN";
			}
			// For example, a block at stream position 0x0100 gets the pointer 0x00FE when a size
			// word is present.
			ch.coeffPtr = offset1 + ptrOffset;
			Writers.writeString(writer, ch.serial, ESPTextSize);
			writer.Write((byte)ch.polyFit);
            PIC_OS.writePICFloat(writer, ch.multiplier);
            PIC_OS.writePICFloat(writer, ch.freq);
			// Channel 0 block: serial, order, multiplier, crystal frequency, then order+1
			// coefficients highest first, the order parseConfigInfo reads back last.
			int order = ch.polyFit;		// if polyfit is 0 not to write that
			if (order > 0)
			{
				while (order >= 0)
				{
                    PIC_OS.writePICFloat(writer, ch.coeff[order--]);
				}
			}

			// write in the coefficient tables, use defaults if
			// the channel is disabled or the serial number is null
			for (int chan = 1; chan <= 12; ++chan)
			{
				ch = channels[chan];
				// Disabled channels get no block and point at the shared default entry, which
				// parseConfigInfo skips.
				if (! ch.enabled)
				{
					ch.coeffPtr = chdfp;
					continue;
				}
				offset1 = (int)writer.BaseStream.Position;
				ch.coeffPtr = offset1 + ptrOffset;
				string sn = ch.serial;
				if (ch.enabled)
				{
					// Placeholder serials are replaced by the channel name so the block carries a
					// label. The header below is skipped only when the name itself contains a
					// placeholder word.
					if (sn.Contains("none") || sn.Contains("default"))
					{
						sn = ch.name;
						ch.serial = sn;
					}
				}
				order = ch.polyFit;
                // An amps channel without coefficients is written with order 0.
                if (chan == chAmps && ch.coeff == null)
				{
					order = 0;
				}
				if (! sn.Contains("none") && ! sn.Contains("default"))
				{
					Writers.writeString(writer, ch.serial, ESPTextSize);
					writer.Write((byte)order);
                    PIC_OS.writePICFloat(writer, ch.multiplier);
				}
				else
				{
					order = 0;
				}
				switch (chan)
				{
					case chIntP:	// 0x2000 gate
					case chDisP:	// 0x8000 gate
                        // Serial Number and poly farray
                        // PR1 or (PR1 and PR2)
						writer.Write((byte)ch.calibType);
						if ((int)ch.calibType == (int)eCalibrationType.TwoPoint)
						{
							writer.Write((byte)ch.noOfTemps);
                            for (int n = 0; n < ch.noOfTemps; n++)
							{
                                PIC_OS.writePICFloat(writer, ch.calTemps[n]);
							}
							if (order > 0)
							{
								for (int n = 0; n < ch.noOfTemps; n++)
								{
									for (int i = order; i >= 0; i--)
									{
                                        PIC_OS.writePICFloat(writer, ch.prCoeff[n, i]);
									}
									for (int i = 1; i >= 0; i--)
									{
                                        PIC_OS.writePICFloat(writer, ch.tcCoeff[n, i]);
									}
								}
							}
						}
						else
						{
							if (order > 0)
							{
								for (int t = order; t >= 0; t--)
								{
									for (int v = order; v >= 0; v--)
									{
                                        PIC_OS.writePICFloat(writer, ch.prCoeff[t, v]);
									}
								}
							}
						}
						break;
					case chIntT:	// 0x1000 Time Gate
					case chMotT:	// 0x1080 Time Gate <-- 16384 
						// A zero motor-temperature resistor is replaced by 1210 before writing.
						// Inlet temperature writes whatever value it holds.
						if (chan == chMotT && ch.resistor == 0.0)
						{
	                        ch.resistor = 1210;
						}
						// Resistor, polyfit value
                        PIC_OS.writePICFloat(writer, ch.resistor);
						if (order > 0)
						{
							while (order >= 0)
							{
								PIC_OS.writePICFloat(writer, ch.coeff[order--]);
							} // while
						} // if
						break;
					case chVolt:	// 0x3000 ADC
						if (order > 0)
						{
							while (order >= 0)
							{
								PIC_OS.writePICFloat(writer, ch.coeff[order--]);
							}
						}
						break;
					case chVibX:	// 0x1080 Time Gate [ESP-2000]
					case chVibY:	// 0x3000 ADC [ESP 2000]
						// coefficient set
						if (sn.Contains("VibrateNo") || sn.Contains("Vibe"))
						{
							// Vibration blocks get coefficients only for serials holding
							// "VibrateNo" or "Vibe", followed by a tCompFit byte and its
							// coefficients. Other vibration channels are pointed at the default
							// entry instead.
							if (order > 0)
							{
								while (order >= 0)
								{
									PIC_OS.writePICFloat(writer, ch.coeff[order--]);
								}
							}
                            // Temperature correction polynomial degree
							writer.Write((byte)ch.tCompFit);
							if (ch.tCompFit > 0)
							{
								for (int n = ch.tCompFit; n >= 0; n--)
								{
									PIC_OS.writePICFloat(writer, ch.tc[n]);
								}
							}
						}
						else // must clear disabled parameters
						{
							// reserved for unused channels
							ch.coeffPtr = chdfp;
						}
						break;
					case chWatC:	// 0x0080 24-bit grey	"RtdCntNo"
						// Water cut writes only the resistor after the header.
						PIC_OS.writePICFloat(writer, ch.resistor);
						break;
					// Reached by discharge temperature, flow, amps and channel 12. Disabled
					// channels never get this far, so these keep just the serial, order and
					// multiplier header.
					default:
                        // the resultant FILE array and the memory array only match
                        // at the channels that have an actual file system object
						if (! ch.enabled)
						{
							ch.coeffPtr = chdfp;
						}
						break;
				}
			}
            
            // trailing bytes for old firmware
            if (this.toolType == ESPConfig.gtESP2000 && !canDownloadConfigSize)
			{
				// Fixed trailing bytes of the old ESP-2000 layout.
				writer.Write((byte)0x7F);		// polyfit 
				writer.Write((byte)0x00);		// multiplier
				writer.Write((byte)0x00);		// multiplier
				writer.Write((byte)0x00);		// multiplier
				writer.Write((byte)0x00);		// freq
            }

			// Rewrite the cofficient pointer list;
            // Since they are the first value to get written, and were left blank, rewrite them
			writer.BaseStream.Seek(offset2, SeekOrigin.Begin);
			// Second pass: overwrites the pointer table with the positions recorded while the
			// blocks were written.
			if (this.toolType == ESPConfig.gtESP2000 && !canDownloadConfigSize)
			{
				writeHigh16(writer, channels[0].coeffPtr);
			}
			else
			{
				writer.Write((Int16)channels[0].coeffPtr);
			}
			// rest of them here
			for (int chan = 1; chan <= 12; chan++)
			{
				ch = channels[chan];
				if (this.toolType == ESPConfig.gtESP2000 && !canDownloadConfigSize && this.isPESP() == false)
				{
					writeHigh16(writer, ch.coeffPtr);
				}
				else
				{
					writer.Write((Int16)ch.coeffPtr);
				}

			}

			// backup to set the config byte count;
			int newlen = (int)writer.BaseStream.Length;
			// The size word holds the full image length, counting itself.
			if (canDownloadConfigSize)
			{
				writer.BaseStream.Seek(0, SeekOrigin.Begin);
                writer.Write((Int16)newlen);
            }
			byte[] b = ms.ToArray();

			if (!this.isPESP() && this.firmwareRev <= 2.23 && this.toolType == ESPConfig.gtESP2000 && !canDownloadConfigSize)
			{
				// Each byte is followed by PIC_retlw, so a, b, c becomes a, R, b, R, c, R and the
				// image doubles in length.
				byte[] xfred = new byte[b.Length * 2];
				int ct = 0;
				for (int i = 0; i < b.Length; i++)
				{
					xfred[ct++] = b[i];
					xfred[ct++] = PIC_retlw;
				}
				b = xfred;
			}
            
             // Write errors collected by PIC_OS while converting floats are added to errors, then
             // cleared for the next build.
             if (PIC_OS.errors != null)
            {
                this.errors.Append(PIC_OS.errors.ToString());
                PIC_OS.clearWriteErrors();
            }
			return b;
        }
        #endregion
        #region getHexInt(), getVarInt(), getVarDouble()
        /// <summary>
        /// Find Hex of the Number in the Hastable. The values there are accepted as string
        /// or double but those with only Numbers.
        /// </summary>
        private int getHexInt(Hashtable vars, string name)
        {
            // Strings are read as hex with or without the prefix: "1A" and "0x1A" both give 26. A
            // boxed int is returned as is. Any other boxed type, bad text or a missing key gives
            // 0, because exceptions are swallowed.
            int ret = 0;
            try
            {
                if (vars.Contains(name))
                {
                    if (vars[name] is string)
                    {
                        string s = (string)vars[name];
                        if (!s.StartsWith("0x"))
                            s = "0x" + s;
                        ret = (int)Convert.ToUInt32(s, 16);
                    }
                    else
                    {
                        ret = (int)vars[name];
                    }

                }
            }
            catch (System.Exception)
            { }
            return ret;
        }
        /// <summary>
        /// Method to return an int from a Hastable, if the value is a String its only
        /// accepts the numbers in it like "3 dec" for 3
        /// </summary>
        private int getVarInt(Hashtable vars, string name)
        {
            // Strings go through Parser.splitNextNumber and are truncated to int. Only a boxed int
            // passes the direct cast; anything else, or a missing key, gives 0.
            int ret = 0;
            try
            {
                if (vars.Contains(name))
                {
                    if (vars[name] is string)
                    {
                        ret = (int)Parser.splitNextNumber((string)vars[name]);
                    }
                    else
                    {
                        ret = (int)vars[name];
                    }

                }
            }
            catch (System.Exception)
            { }
            return ret;
        }

        private double getVarDouble(Hashtable vars, string name)
        {
            // Only a boxed double passes the direct cast, so a boxed int gives 0 just like a
            // missing key or a failure.
            double ret = 0.0;
            try
            {
                if (vars.Contains(name))
                {
                    if (vars[name] is string)
                    {
                        ret = Parser.splitNextNumber((string)vars[name]);
                    }
                    else
                    {
                        ret = (double)vars[name];
                    }

                }
            }
            catch (System.Exception)
            { }
            return ret;
        }


        #endregion
        #region setVariables ()
        /// <summary>
        /// Copy variables into the channels
        /// </summary>
        /// <param name="variables"></param>
        public bool setVariables(Hashtable variables, bool isShowData)
        {

            // Copies channels 1 to 12 from the table. An exception in one channel marks the result
            // false and leaves that channel's remaining fields unchanged, but the loop carries on
            // with the next channel.
            bool ok = true;
            if (this.channels == null)
            {
                // When channels is missing, the defaults come from the gauge's tool type, so a
                // gauge is needed here.
                setDefaults(gauge.toolType);

            }
            // ESP CHANNELS!!!
            ESPChannel ch;
            for (int chan = 1; chan <= 12; ++chan)
            {
                ch = channels[chan];
                try
                {
                    // A missing Config key gives config 0.
                    ch.splitConfigBits(getHexInt(variables, "Chan" + chan + ".Config"));
                    // The lowercase acqType key matches what getVariables writes. abortCount and
                    // acqVariable are tried first in lowercase; since Hashtable keys are
                    // case-sensitive, a table from getVariables yields 0 there and falls back to
                    // the capitalized keys below.
                    ch.acqType = getVarInt(variables, "Chan" + chan + ".acqType");
                    ch.timeGateOrAbortCount = getVarInt(variables, "Chan" + chan + ".abortCount");
                    ch.warmTimeOrAcqVariable = getVarInt(variables, "Chan" + chan + ".acqVariable");
                    if (ch.timeGateOrAbortCount == 0)
                    {
                        ch.timeGateOrAbortCount = getVarInt(variables, "Chan" + chan + ".AbortCount");
                        ch.warmTimeOrAcqVariable = getVarInt(variables, "Chan" + chan + ".AcqVariable");
                    }
                    // A missing Enabled key unboxes null and throws, which ends this channel's
                    // update and makes the result false.
                    ch.enabled = (bool)variables["Chan" + chan + ".Enabled"];
                    ch.splitStreamConfig(getHexInt(variables, "Chan" + chan + ".StreamConfig"));
                    string oldSN = ch.serial;
                    // A missing serial keeps the old one. Missing order, multiplier or resistor
                    // keys overwrite those fields with 0.
                    ch.serial = (string)variables["Chan" + chan + ".SerialNo"];
                    if (ch.serial == null)
                    {
                        ch.serial = oldSN;
                    }
                    ch.polyFit = getVarInt(variables, "Chan" + chan + ".PolyFit");
                    ch.multiplier = getVarDouble(variables, "Chan" + chan + ".Multiplier");
                    ch.resistor = getVarDouble(variables, "Chan" + chan + ".Resistor");
                    if (chan == chIntP || chan == chDisP)
                    {
                        ch.calibType = getVarInt(variables, "Chan" + chan + ".CalType");

                        // The count comes from "CalTemps" or else "NoOfTemps", and the arrays are
                        // sized exactly to it. Temperatures are keyed from 1: channel 1's second
                        // temperature is "Chan1.CalTemp[2]", or else "Chan1.CalTemp[0,2]".
                        // Pressure channels with other calibration types get no matrix from the
                        // table.
                        if (ch.calibType == (int)eCalibrationType.TwoPoint)
                        {
                            string countKey = "Chan" + chan + ".CalTemps";
                            if (!variables.ContainsKey(countKey))
                            {
                                countKey = "Chan" + chan + ".NoOfTemps";
                            }
                            int noTemps = getVarInt(variables, countKey);
                            ch.noOfTemps = noTemps;
                            ch.calTemps = new double[noTemps];
                            ch.prCoeff = new double[noTemps, ch.polyFit + 1];
                            ch.tcCoeff = new double[noTemps, 2];
                            for (int temp = 0; temp < noTemps; temp++)
                            {
                                string key;
                                key = "Chan" + chan + ".CalTemp[" + (temp + 1) + "]";
                                if (!variables.ContainsKey(key))
                                {
                                    key = "Chan" + chan + ".CalTemp[0," + ((temp)+1) + "]";
                                }
                                ch.calTemps[temp] = getVarDouble(variables, key);
                                for (int n = 0; n <= ch.polyFit; n++)
                                {
                                    // Both spellings are accepted; getVariables writes "PrCoeff"
                                    // for two-point data.
                                    key = "Chan" + chan + ".PrCoef[" + temp + "," + n + "]";
                                    if (!variables.ContainsKey(key))
                                    {
                                        key = "Chan" + chan + ".PrCoeff[" + temp + "," + n + "]";
                                    }
                                    ch.prCoeff[temp, n] = getVarDouble(variables, key);
                                }
                                for (int n = 0; n < 2; n++)
                                {
                                    key = "Chan" + chan + ".TcCoef[" + temp + "," + n + "]";
                                    if (!variables.ContainsKey(key))
                                    {
                                        key = "Chan" + chan + ".TcCoeff[" + temp + "," + n + "]";
                                    }
                                    ch.tcCoeff[temp, n] = getVarDouble(variables, key);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Coefficients are replaced only when the order is above zero, keyed
                        // "A[n]" or else "coeff[n]"; with order 0 the existing array stays.
                        if (ch.polyFit > 0)
                        {
                            ch.coeff = new double[ch.polyFit + 1];
                            for (int n = 0; n <= ch.polyFit; n++)
                            {
                                string key = "Chan" + chan + ".A[" + n + "]";
                                if (!variables.ContainsKey(key))
                                {
                                    key = "Chan" + chan + ".coeff[" + n + "]";
                                }
                                ch.coeff[n] = getVarDouble(variables, key);
                            }
                        }
                    }

                } catch (System.Exception)
                    {
                        ok = false;
                    }
            }

            return ok;
        }
        #endregion
		#region get Variables
		/// <summary>
		/// Convert configuration to a set of name/value pairs in hashtable.
		/// </summary>
		/// <returns></returns>
		public Hashtable getVariables()
		{
			// A new table on each call, because Hashtable.Add throws on a duplicate key. Only
			// channels 0 to 12 are exported, so PESP channels 13 and 14 are left out.
			this.variables = new Hashtable();


            this.variables.Add("ToolSerialNumber", this.serial);
            this.variables.Add("ToolDate", this.toolDate);
            // The numeric serial, unlike ToolSerialNumber, which is the text.
            this.variables.Add("SerialNumber", this.binSerial);
			// ESP Channels
			if (this.channels != null)
			{
				ESPChannel ch;
				for (int chan = 0; chan < ESPConfig.ESPNumChannels + 1; chan++)
				{
					ch = channels[chan];
					this.variables.Add("Chan" + chan + ".Config", ch.config);
					this.variables.Add("Chan" + chan + ".Enabled", ch.enabled);
					this.variables.Add("Chan" + chan + ".Decimals", ch.dec);
					this.variables.Add("Chan" + chan + ".DataLen", ch.dataLen);
					this.variables.Add("Chan" + chan + ".acqType", ch.acqType);
					this.variables.Add("Chan" + chan + ".AbortCount", ch.timeGateOrAbortCount);
					this.variables.Add("Chan" + chan + ".AcqVariable", ch.warmTimeOrAcqVariable);
					this.variables.Add("Chan" + chan + ".CoefPtr", ch.coeffPtr);
					this.variables.Add("Chan" + chan + ".SerialNo", ch.serial);
					this.variables.Add("Chan" + chan + ".PolyFit", ch.polyFit);
					this.variables.Add("Chan" + chan + ".Multiplier", ch.multiplier);
					this.variables.Add("Chan" + chan + ".Resistor", ch.resistor);
					this.variables.Add("Chan" + chan + ".StreamConfig", ch.streamConfig);
					this.variables.Add("Chan" + chan + ".StreamEnabled", ch.streamEnabled);
					this.variables.Add("Chan" + chan + ".StreamDataLen", ch.streamDataLen);

					// Every element of the coefficient array is exported, whatever polyFit says.
					if (ch.coeff != null && ch.coeff.Length > 0)
					{
						for (int x = 0; x < ch.coeff.Length; x++)
						{
							this.variables.Add("Chan" + chan + ".coeff[" + x + "]", ch.coeff[x]);
						}
					}
					// Temperature-correction values are exported only for channels 6 and 10.
					if (chan == 6 || chan == 10)
					{
						if (ch.tc != null && ch.tc.Length > 0)
						{
							for (int x = 0; x < ch.tc.Length; x++)
							{
								this.variables.Add("Chan" + chan + ".tc[" + x + "]", ch.tc[x]);
							}
						}
					}
					if (chan == chDisP || chan == chIntP)
					{
						this.variables.Add("Chan" + chan + ".CalType", ch.calibType);
                        if (ch.calibType == (int)eCalibrationType.TwoPoint)
						{
							this.variables.Add("Chan" + chan + ".NoOfTemps", ch.noOfTemps);
						}
						// Temperatures are exported for any calibration type, keyed from 1.
						// calTemps must hold at least noOfTemps values.
						for (int i = 0; i < ch.noOfTemps; i++)
						{
							this.variables.Add("Chan" + chan + ".CalTemp[" + (i + 1) + "]", ch.calTemps[i]);
						}
                        if (ch.calibType == (int)eCalibrationType.TwoPoint)
						{
							// Two-point data is keyed PrCoeff[temp,n]. TcCoeff entries are added
							// for n of 0 and 1, and an exception from the tcCoeff lookup just
							// leaves that entry out.
							if (ch.noOfTemps > 0 && ch.polyFit > 0)
							{
								for (int temp = 0; temp < ch.noOfTemps; temp++)
								{
									for (int n = ch.polyFit; n >= 0; n--)
									{
										this.variables.Add("Chan" + chan + ".PrCoeff[" + temp + "," + n + "]",
											ch.prCoeff[temp, n]);
										if (n < 2)
										{
											try
											{
												this.variables.Add("Chan" + chan + ".TcCoeff[" + temp + "," + n + "]",
													ch.tcCoeff[temp, n]);
											} catch (System.Exception)
											{
											}
										}
									}
								}
							}
						}
						else if (ch.polyFit > 0)
						{
							// Square pressure matrices are exported under "PrCoef[t,v]" keys,
							// highest indices first.
							for (int t = ch.polyFit; t >= 0; t--)
							{
								for (int v = ch.polyFit; v >= 0; v--)
								{

									this.variables.Add("Chan" + ch.index + ".PrCoef[" + t + "," + v + "]",
										ch.prCoeff[t, v]);
								}
							}
						}

					}
					if (chan == 0)
					{
						// The crystal frequency of channel 0.
						this.variables.Add("Chan0.DefaultFreq", ch.freq);
					}
				}
			}



            return variables;
		}
        #endregion
		#region clear Coefficients for setAcq
		/// <summary>
		/// Clear Coefficients to enable default coefficients (based on acquisition type)
		/// </summary>
		public void clearCoeffs()
		{
			// Needs channels built; clears only channels 1 to 5.
			this.channels[chIntP].clearCoeff();
			this.channels[chIntT].clearCoeff();
			this.channels[chDisP].clearCoeff();
			this.channels[chDisT].clearCoeff();
			this.channels[chMotT].clearCoeff();
		}
        #endregion
		#region compareValues
		/// <summary>
		/// Compare Coefficients and polyfit only
		/// </summary>
		/// <param name="msg">errors encountered</param>
		/// <param name="cfg">configuration to compare</param>
		/// <returns>match</returns>
        public bool coefficientMatch(StringBuilder msg, ESPConfig cfg)
        {
            // Checks every channel even after a mismatch, so msg collects every difference.
            bool ok = true;
            for (int n = 1; n <= 12; ++n )
            {
                if (!this.coefficientChannelMatch(msg, n, cfg))
                {
                    ok = false;
                }
            }
            return ok;
        }


        public bool coefficientChannelMatch(StringBuilder msg, int channo, ESPConfig cfg)
        {
            bool match = true;
            // Both configurations need a channel at channo.
            ESPChannel ch = channels[channo];
            ESPChannel ch2 = cfg.channels[channo];
                if (ch.polyFit != ch2.polyFit)
                {
                    msg.AppendFormat("Channel {0} Curve Fit Order is {1} should be {2}\r\n",
                        ch.name, ch.polyFit, ch2.polyFit);
                    match = false;
                }
                if (ch.calibType != ch2.calibType)
                {
                    msg.AppendFormat("Channel {0} CalibrationType is {1} should be {2}\r\n",
                        ch.name, ch.calibType, ch2.calibType);
                    match = false;
                }
                if (ch.noOfTemps != ch2.noOfTemps)
                {
                    msg.AppendFormat("Channel {0} Number of Temperatures is {1} should be {2}\r\n",
                        ch.name, ch.noOfTemps, ch2.noOfTemps);
                    match = false;
                }
                else
                {
                    // Temperatures are compared rounded to 3 decimals, so 25.0004 and 25.0001
                    // count as equal.
                    for (int t = 0; t < ch.noOfTemps; t++)
                    {
                        if (Math.Round(ch.calTemps[t], 3) != Math.Round(ch2.calTemps[t], 3))
                        {
                            msg.AppendFormat("Channel {0} Temperature[{1}] is {2} should be {3}\r\n",
                                ch.name, t, ch.calTemps[t], ch2.calTemps[t]);
                            match = false;
                        }
                    }
                    // Coefficients are checked only when order, type, count and temperatures all
                    // matched for this channel.
                    if (match)
                    {
                        // One null array against a present one is a mismatch with no message; two
                        // null arrays are not compared.
                        if (ch.coeff != null || ch2.coeff != null)
                        {
                            if (ch.coeff == null || ch2.coeff == null)
                            {
                                match = false;
                            }
                            else
                            {
                                // Indices 0 to polyFit-1 are compared, rounded to 5 decimals.
                                for (int n = 0; n < ch.polyFit; n++)
                                {
                                    if (Math.Round(ch.coeff[n], 5) != Math.Round(ch2.coeff[n], 5))
                                    {
                                        msg.AppendFormat("Channel {0} Coefficient[{1}] is {2} should be {3}\r\n",
                                            ch.name, n, ch.coeff[n], ch2.coeff[n]);
                                        match = false;
                                    }
                                }
                            }
                        }

                        // Pressure rows are compared only for t below noOfTemps, so a count of 0
                        // compares no pressure coefficients.
                        for (int t = 0; t < ch.noOfTemps; t++)
                        {
                            if (ch.prCoeff != null || ch2.prCoeff != null)
                            {
                                if (ch.prCoeff == null || ch2.prCoeff == null)
                                {
                                    match = false;
                                }
                                else
                                {
                                    for (int n = 0; n < ch.polyFit; n++)
                                    {
                                        // Rounds to 6 decimals, scales by a million and truncates.
                                        // For example, 1.2345674 gives 1234567 and 1.2345676 gives
                                        // 1234568, so those differ.
                                        double test1 = (Math.Round((ch.prCoeff[t, n]), 6) * Math.Pow(10, 6.0));
                                        double test2 = (Math.Round((ch2.prCoeff[t, n]), 6) * Math.Pow(10.0, 6.0));
                                        if (Math.Truncate(test1) != Math.Truncate(test2))
                                        {
                                            msg.AppendFormat("PRCoeff[{0},{1}] is {2:E17} should be {3:E17}\r\n", t, n, ch.prCoeff[t, n], ch2.prCoeff[t, n]);

                                            match = false;
                                        }
                                    }
                                }
                            }

                            // Temperature coefficients 0 and 1 are compared, rounded to 5
                            // decimals, only for two-point calibration.
                            if (ch.calibType == (int)eCalibrationType.TwoPoint)
                            {
                                if (ch.tcCoeff != null || ch2.tcCoeff != null)
                                {
                                    for (int n = 0; n < 2; n++)
                                    {
                                        double test1 = Math.Round(ch.tcCoeff[t, n], 5);
                                        double test2 = Math.Round(ch2.tcCoeff[t, n], 5);
                                        if (test1 != test2)
                                        {
                                            msg.AppendFormat("TCCoeff[{0},{1}] is {2:E17} should be {3:E17}\r\n", t, n, ch.tcCoeff[t, n], ch2.tcCoeff[t, n]);
                                            match = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            return match;
        }
		/// <summary>
		/// CompareChannelValues
		/// </summary>
		/// <param name="msg">errors encountered</param>
		/// <param name="channo">channel number</param>
		/// <param name="cfg">configuration to compare</param>
		/// <returns>match</returns>
        public bool channelMatch(StringBuilder msg, int channo, ESPConfig cfg)
        {
            // The result ignores msg; messages are added only when msg is non-null.
            bool ok = this.channels[channo].enabled == cfg.channels[channo].enabled &&
                this.channels[channo].streamEnabled == cfg.channels[channo].streamEnabled &&
                this.channels[channo].streamDataLen == cfg.channels[channo].streamDataLen;
            string ch = channels[channo].name;
            if (this.channels[channo].enabled != cfg.channels[channo].enabled &&
                msg != null)
            {
                msg.AppendFormat("Channel {0} should be {1}\r\n",
                    ch, (cfg.channels[channo].enabled) ? "Enabled" : "Disabled");
            }
            if (this.channels[channo].streamEnabled != cfg.channels[channo].streamEnabled &&
                msg != null)
            {
                msg.AppendFormat("Channel {0} Stream should be {1}\r\n",
                    ch, (cfg.channels[channo].streamEnabled) ? "Enabled" : "Disabled");
            }
            if (this.channels[channo].streamDataLen != cfg.channels[channo].streamDataLen &&
                msg != null)
            {
                msg.AppendFormat("Channel {0} Stream Bit size should be {1}\r\n",
                    ch, cfg.channels[channo].streamDataLen);
            }
            return ok;
        }
		/// <summary>
		/// Configuration Match returns true if the passed ESPConfig written to disk matches
		/// calculated PIC data assignments.  Uses the compare functions for all of the 
		/// aspects of configuration.
		/// Highspeed settings are considered only if
		/// Non Polyfit settings and channel enabled states match
		/// </summary>
		/// <param name="msg">compare messages buffer (more debug messages)</param>
		/// <param name="cfg">desired configuration on gauge</param>
		/// <returns>test for configuration match in coef and flags</returns>
        public bool configurationMatch(StringBuilder msg, ESPConfig cfg)
        {
            // Coefficients cover channels 1 to 12, but the state check walks every index of
            // this.channels, including 0, so cfg.channels must be at least as long.
            bool ok = true;
            if (this.coefficientMatch(msg, cfg) == false)
            {
                ok = false;
            }

            int n = 0;
            foreach (ESPChannel ch in this.channels)
            {
                if (!this.channelMatch(msg, n++, cfg))
                {
                    ok = false;
                }
            }

            // High-speed settings are checked only when everything else matched, using the gauge's
            // part number.
            if (ok)
            {
                if (!this.highSpeedSettingsMatch(msg, gauge.partNo))
                {
                    ok = false;
                }
            }
            return ok;
        }
		/// <summary>
		/// Calculates if the settings in this object's channels match the high speed
		/// settings for the gauge part number.
		/// </summary>
        public bool highSpeedSettingsMatch(StringBuilder msg, string productCode)
        {
            bool ok = true;
            // Builds a reference config on the same gauge with defaults for this tool type,
            // applies the product code to it, then compares streaming and channels 1, 3, 2 and 5.
            // streamingEnabled is compared by integer value.
            ESPConfig tmpCfg = new ESPConfig(gauge);
            tmpCfg.setDefaults(this.toolType);
            tmpCfg.highSpeedSettings(productCode);
            if (this.streamingEnabled != tmpCfg.streamingEnabled)
            {
                if (msg != null)
                    msg.AppendFormat("Streaming Should be {0}\r\n",
	                    (tmpCfg.streamingEnabled > 0) ? "Enabled" : "Disabled");
                ok = false;
            }
            if (!this.channelMatch(msg, chIntP, tmpCfg))
            {
                ok = false;
            }
            if (!this.channelMatch(msg, chDisP, tmpCfg))
            {
                ok = false;
            }
            if (!this.channelMatch(msg, chIntT, tmpCfg))
            {
                ok = false;
            }
            if (!this.channelMatch(msg, chMotT, tmpCfg))
            {
                ok = false;
            }
            return ok;
        }
        #endregion
        #region HighSpeedSettings
		public void highSpeedSettings(string productCode)
		{
			// Text up to and including the first '-' is dropped. The remainder needs at least four
			// characters, or the index reads below throw.
			string pcode = productCode;
			// move the model part to when we really know what it is
			if (productCode.Contains("-"))
			{
				pcode = pcode.Substring(pcode.IndexOf("-") + 1);
			}
			// chars 1-4 are firmware stream/dn
			char chan1 = pcode[0];
			// By position, characters 0 to 3 control channels 1, 3, 2 and 5 in that order; the
			// seventh character sets the stream width.
			char chan3 = pcode[1];
			char chan2 = pcode[2];
			char chan5 = pcode[3];
			char serialdig7 = ' ';
			if (pcode.Length >= 7)
			{
				serialdig7 = pcode[6];
			}

            string statuses_I = "GHIJKLMNOPQR";
            string statuses_J = "FGHIJKLMN";
            // Letters G to R enable channels 1 and 3 with the seventh-character width; F to N
            // enable channels 2 and 5 at 7 bits. For example, "XY-GAHB12C" becomes "GAHB12C":
            // channel 1 streams 11 bits and channel 2 streams 7. This method only sets streaming,
            // never clears it.
            if (statuses_I.Contains(chan1))
            {
                this.streamingEnabled = 1;
                this.channels[0x01].enabled = true;
                this.channels[0x01].streamEnabled = true;
                this.channels[0x01].streamDataLen = this.getStreamBitWidth(serialdig7);
            }
			if (statuses_I.Contains(chan3))
			{
				this.streamingEnabled = 1;
				this.channels[0x03].enabled = true;
				this.channels[0x03].streamEnabled = true;
				this.channels[0x03].streamDataLen = this.getStreamBitWidth(serialdig7);
			}
			if (statuses_J.Contains(chan2))
			{
				this.streamingEnabled = 1;
				this.channels[0x02].enabled = true;
				this.channels[0x02].streamEnabled = true; // 7 bit is optional
				this.channels[0x02].streamDataLen = 7;
			}
			if (statuses_J.Contains(chan5))
			{
				this.streamingEnabled = 1;
				this.channels[0x05].enabled = true;
				this.channels[0x05].streamEnabled = true; // 7 bit is optional
				this.channels[0x05].streamDataLen = 7;
			}
        }
		/// <summary>
		/// GetThe Streaming bit width
		/// </summary>
		/// <param name="dig7"></param>
		/// <returns></returns>
        public int getStreamBitWidth(char dig7)
        {
            // 'A' to 'F' map to 9 to 14 bits; any other character, including the space used for
            // short codes, gives 9.
            int ret = 9;
            /*
             *A	9	Flow Press	Flow Temp
				B	10	Flow Press	Flow Temp	Motor Freq
				C	11	Flow Press	Flow Temp	Motor Freq	Water Cut
				D	12	Flow Press	Flow Temp	Motor Freq	Water Cut	Line Volts
				E	13	Flow Press	Flow Temp	Motor Freq	Water Cut	Line Volts	     Line Amps
				F	14	Flow Press	Flow Temp	Motor Freq	Water Cut	Line Volts  	Line Amps	Intake P

             */
            switch (dig7)
            {
                case 'A':
                    ret = 9;
                    break;
                case 'B':
                    ret = 10;
                    break;
                case 'C':
                    ret = 11;
                    break;
                case 'D':
                    ret = 12;
                    break;
                case 'E':
                    ret = 13;
                    break;
                case 'F':
                    ret = 14;
                    break;
            }

            return ret;
        }
        #endregion
        #region loadSensorCalibration()

        /// <summary>
        /// Copy calibration from a sensor to the appropriate channels
        /// </summary>
        /// <returns>False if sensor is missing calibration, channel, calibration or something</returns>
        public bool loadSensorCalibration(GaugeSensor sensor)
        {
            // Logs and returns false for a sensor without calibration. Otherwise it copies the
            // data into the pressure channel and the matching temperature channel, and inlet
            // calibrations also update motor temperature.
            bool ok = true;
            CalibrationData calibration = sensor.calibration;
            string sensorName = sensor.sensorName;
            string context = "ESPConfig.loadSensorCalibration";
            
            if (calibration == null)
            {
                Logger.writeItem(context, string.Format("Sensor {0} missing calibration data.", sensorName));
                ok = false;
            }
            else
            {
               /*The intent of this code is to replace Pr values of interest only. For example, Inlet data, if 
                * we are writing an outlet calibration, we don't want the system track the port name in this
                * point, but also we need to catch, the pressureGauge and tempGauge Channels part for the sensor
                * passed*/

                int pressureChannel = chIntP; //1
                // With neither discharge nor inlet reported, the inlet channels are the default
                // choice.
                int tempChannel = chIntT; //2
                //obtaining the index of Discharge port calibration in the class attribute to inform value
                if (calibration.isDischarge())
                {
                    pressureChannel = chDisP; //3 
                    tempChannel = chDisT; //4
                }
                else if (calibration.isInlet())
                {
                    pressureChannel = chIntP; //1
                    tempChannel = chIntT; //2
                }

                //Rules to avoid NullPointerException in updated configuration object
                ESPChannel pChannel = this.channels[pressureChannel];
                ESPChannel tChannel = this.channels[chMotT];
                // Only the pressure channel and the motor-temperature channel are checked here;
                // the chosen temperature channel is checked later. Below, the calibration's type
                // number is stored one higher on the channel, so calibration type 0 becomes
                // calibType 1.
                if (pChannel == null ||
                    tChannel == null)
                {
                    Logger.writeItem(context, 
                        string.Format("Sensor {0} missing channel data.", sensorName));
                    ok = false;
                }
                else
                {
                    //this channel is for Inlet or Outlet and then
                    //we inform values for both
                    this.channels[pressureChannel].calibType =
                        calibration.CalibType + 1;
                    this.channels[pressureChannel].polyFit = calibration.PrFit;
                    this.channels[pressureChannel].prCoeff = calibration.PrCoeff;
                    this.channels[pressureChannel].calTemps = calibration.calibTemps;
                    this.channels[pressureChannel].noOfTemps = calibration.NoTemps;

                    //The serial is little endian and the calibration data is big endian
                    if (pressureChannel == chIntP || pressureChannel == chDisP)
                    {
                        this.channels[pressureChannel].serial = calibration.gaugeSN;
                    }
                    //Clock frequencies and multi channel definitions
                    if (calibration.PFreqMult != 1.0)
                    {
                        // Multipliers are replaced only when the calibration value is not exactly
                        // 1.0; otherwise the channel keeps its current one.
                        this.channels[pressureChannel].multiplier = calibration.PFreqMult;
                    }
                    if (calibration.TFreqMult != 1.0)
                    {
                        this.channels[tempChannel].multiplier = calibration.TFreqMult;
                    }
                    this.channels[pressureChannel].tcCoeff = calibration.TCCoeff;
                    //after the Temperature Calibration do the follow to the tempChannel and Chan. 5
                    this.channels[pressureChannel].tCompFit = calibration.TeFit;
                    if (tempChannel == chIntT || tempChannel == chDisT)
                    {
                        double[] tcoeffs = calibration.TCoeff;

                        //quartz temperature correction
						if (calibration.usingQuartzTempCorrection())
						{
							// Quartz sensors use a six-element array filled by
							// generateTempCorrections. If that fails, the temperature channels are
							// left untouched.
							tcoeffs = new double[6];
							if (!calibration.generateTempCorrections(tcoeffs))
							{
								Logger.writeItem(context, string.Format("Generating temp corrections failed for '{0}'.", sensorName));
								ok = false;
							}
						}
						if (ok)
						{
							tChannel = this.channels[tempChannel];
							if (tChannel == null)
							{
								Logger.writeItem(context, string.Format("Sensor {0} missing temperature channel data.", sensorName));
								ok = false;
							}
						}
						if (ok)
                        {
                            // For inlet calibrations not from a Spy device, inlet temperature and
                            // motor temperature end up holding the same array.
                            tChannel.coeff = tcoeffs;
                            tChannel.polyFit = calibration.TeFit;
                            //Conditional for SPY
                            if (tempChannel == chIntT)
                            {
                                if (!(calibration.isSpyPro))
                                {
                                    //If the device in the gauge is other than SPy..
                                    //Assigned temperature polynomial to inlet temperature
                                    tChannel = this.channels[chMotT];
                                    tChannel.coeff = tcoeffs;
                                    tChannel.polyFit = calibration.TeFit;
                                }
                                else
                                {
                                    //Otherwise, SPy Motor Temperature behavior
                                    tChannel = this.channels[chMotT];
                                    tChannel.coeff = calibration.motorRTDCoeff.coeffs;
                                    // Spy devices take motor temperature from motorRTDCoeff, with
                                    // the order one less than eqnOrder (for example, 4 gives 3).
                                    tChannel.polyFit = (calibration.motorRTDCoeff.eqnOrder - 1);
                                }
                            }
                        }
                    }
                }
            }
            return ok;
        }
        #endregion
        #region loadSensorCalibrations()
        /// <summary>
        /// Copy calibration from all sensors to the appropriate channels
        /// </summary>
        /// <returns>False if sensor is missing calibration, channel, calibration or something</returns>
        public bool loadSensorCalibrations()
        {
            // Every sensor is processed even after a failure; null sensors are logged and skipped,
            // and any failure makes the result false. A missing gauge, an empty sensor list or
            // missing channels return false before any sensor is loaded.
            bool ret = true;
            string context = "GaugeDataManager.loadSensorCalibrations";
            if (this.gauge == null)
            {
                Logger.writeItem(context, "Gauge is null");
                return false;
            }
            if (this.gauge.sensors == null || this.gauge.sensors.Count == 0)
            {
                Logger.writeItem(context, string.Format("Sensors missing calibration data. {0}", this.gauge.serialNumber));
                return false;
            }
            if (this.channels == null)
            {
                Logger.writeItem(context, string.Format("Missing channel data. {0}", this.gauge.serialNumber));
                return false;
            }
            for (int n = 0; n < this.gauge.sensors.Count; ++n)
            {
                if (this.gauge.sensors[n] == null)
                {
                    Logger.writeItem(context, string.Format("Missing sensor data. {0}  sensor[{1}]", this.gauge.serialNumber, n));
                    ret = false;
                    continue;
                }
                if (!this.loadSensorCalibration(this.gauge.sensors[n]))
                {
                    ret = false;
                }
            }

            return ret;
        }
        #endregion
    }
}
