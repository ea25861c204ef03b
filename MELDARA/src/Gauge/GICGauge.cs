/*
 * Reads and writes the binary image of a four-channel gauge. GICConfig decodes a packed
 * little-endian configuration block into public fields, and createConfig writes the same fields
 * back in the same byte order, so the two methods must change together. For calibration images,
 * readHeaders seeks to fixed offsets to parse each channel's text calibration and its vibration
 * fit into the GICGauge objects held in channels. readFile then walks 1024-byte data blocks from
 * offset 0x1400, decoding delta-compressed time and frequency records, applying each channel's
 * calibration and appending points to the gauge while logging every decoded record to a CSV dump.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using MELDARA.Common;
using MELDARA.Cal;

namespace MELDARA.Gauge
{

    /// <summary>
    /// The field order in parseConfigInfo and createConfig defines the image layout, so adding a
    /// field means inserting its read and its write at the same position in both.
    /// </summary>
    public class GICConfig
    {


        // 104 bytes + Channel size*4 + Intervals*28 + 5 column lengths 
        // 409 bytes total Config Length
        private byte[] image = null;

        // 4380 bytes total after headers
        // productTypes Header ProductA Header ProductB Header ProdudctC
        // before records  

        // cUnit inTunit pUnit rRatio 1120Ah
        // dR1 dR2 dR3-1 dR3-2 dS1 dS2
        // a-b-x0-x1-x2     c-n-S-TW-T1
        // ws-ws-ws-ws  ws-ws-ws-ws  ws-ws-ws-ws  ws-ws-ws-ws    2002h
        // wc-wc-wc-wc-wc-wc-wc-wc-wc-wc-wc-wc  2030h 
        // vs1vs2 vs3 v.. 2040
        
        // fLimitValue[mustBeZeroIfManual],mLimitHi,mLimitLow 25B8
        // A ... S B ... T C ... T  25c2, 25C4
        // off1-2 2602
        // uc[4][80]    26A0 
        
        ushort controlWord;
        // 0=Signture, 1= Filter, 2=Port, 3=PLL, 4=Run, 5=Product, 6=Ack, 7=Cascade,
        // 8=Mode, 9=Mux, 10=Vib, 11=FTD2XX, 12=ch1, 13=ch2, 14=ch3, 15=ch4
        // enable 8-15 bits 

        public bool enabledMuxChan4;
        /// <summary>
        /// Each of these enabled flags is one bit of controlWord: bit 0 Sig, 1 Filter, 2 Port, 3
        /// PLL, 4 Run, 5 Revision, 8 Mode, 9 Mux, 10 Vibration, and 12 to 15 Mux channels 1 to 4.
        /// Bits 6, 7 and 11 have no flag. Parsing ignores them, and createConfig writes them as
        /// zero.
        /// </summary>
        public bool enabledMuxChan3;
        public bool enabledMuxChan2;
        public bool enabledMuxChan1;
        public bool enabledVibration;
        public bool enabledMux;
        public bool enabledMode;
        public bool enabledRevision;
        public bool enabledRun;
        public bool enabledPLL;
        public bool enabledPort;
        public bool enabledFilter;
        public bool enabledSig;


        // Line and switch voltages in tenths of volts
        public byte switchVolts;
        public byte lineVolts;

        // bit 15 true = Real time format, bytes 12-14 time format, byte 11 temp unit, bytes 0-3 index to temp unit
        private ushort units;

        /// <summary>
        /// These four fields are unpacked from the units word by parseConfigInfo and packed back by
        /// createConfig. timeFormat must stay within 0 to 7 and pressureUnit within 0 to 15,
        /// because createConfig shifts and ORs them without masking, so larger values spill into
        /// the neighbouring fields.
        /// </summary>
        public bool realTimeFormat;
        public int timeFormat;
        public bool temperatureUnit;
        public int pressureUnit;

        // ppm conventional pressure ratio for 8th and up   absolute 10, gauge 1, sealed 0
        public ushort pressureRatio;
        // watchdog timer for Modbus
        public ushort modbusWatchDogCount;
        public ushort modbusWatchDogCounter;
        public ushort vibControlSamples;
        public ushort vibRatio;

        // common for all channels
        // 5-byte timing both lohi
        // bits 31..28 dividend, 24..26 0=High res time, 1=Delta P, 2=Delta T  20..22 escape value type  18 line/switch
        // sampleType 23..20 type of sample 0-4, 22..20 escape type,  19-18 power save   5-0 line/switch sample counter

        //   uint event dt    hi lo hi lo hi lo hi lo hi  lo  hi lo hi lo
        //    0   0  30 00 60 00 61 00 60 0  61  0 62  0 63 00 62 00
        //   dt is difference (1/1000s) between counts, delta =    dt<<6 + delta;
        public ushort sampleRateHigh;
        public ushort sampleRateLow;

        //   10000s, 100s, 1s, lh, lh,
        //  event dt bytes seconds/10000s  seconds/100s   seconds/1s  11.4 days+
        // elapsedclock, lohi, 11.5 days 
        // use low 16 bits of sampleRate and event data to tell if elapsed clock is just low

        public Int32 elapsedTime;
        public byte sampleType;
        // bits 31..28 dividend, 24..26 0=High res time, 1=Delta P, 2=Delta T  20..22 escape value type,  18 line/switch
        public byte muxChannel;
        public ushort sampleCounter;    // bits 0-13

        /// <summary>
        /// initConfig creates five entries. parse and createConfig iterate the array, so its length
        /// sets how many 30-byte interval records are read or written.
        /// </summary>
        public GICInterval[] intervals;

        // channel data
        public List<GICGauge> gauges;
        /// <summary>
        /// initConfig creates four entries on its first call and keeps them afterwards. readHeader
        /// may create or replace entries. Every slot must be non-null before parseConfigInfo or
        /// createConfig runs, since their loops dereference each entry. readFile rebuilds gauges
        /// from the non-null slots.
        /// </summary>
        public GICGauge[] channels;



        public UInt16 vibrationMonitorCount;   // vibration sample interval

        // analog output DAC settings
        public Int32 defaultDACValue;   // DAC default value 0V
        public Int32 DACValue4ma;      // DAC value 4ma
        public Int32 DACValue20ma;      // DAC value 20ma
        public double loopValue4mA;
        public double loopValue20mA;

        // alarm
        public double alarmLow;
        public double alarmHigh;

        // modbus
        public byte modbusAddress;
        public byte modbusBaud;

        // adc display column properties
        public byte displayType;
        public byte delimiter;
        /// <summary>
        /// parseConfigInfo overwrites this array in place, so the six-entry array from initConfig
        /// must exist before parsing.
        /// </summary>
        public byte[] colDataType;        // Channel, Date, Pressure, Temperature, Vib X , Vib Y

        // memory eeprom header
        public ushort memoryBlocks;   // memory blocks full 12 bits
        public byte flags;            // 7 bytes wrap, always new intverval, HiLo, LoHi32, FLASH_EXP
        /// <summary>
        /// These five booleans are bits of flags: bit 0 MemWrap, 1 NewInterval, 2 Lohi16, 3 LoHi32,
        /// 4 FlashExp. readFile declares a local NewInterval that hides this field, so the data
        /// walk neither reads nor changes it.
        /// </summary>
        public bool FlashExp;
        public bool LoHi32;
        public bool Lohi16;
        public bool NewInterval;
        public bool MemWrap;


        /// <summary>
        /// Packed form of the eight flags below, lowest bit first: 0 enabled420, 1 Modbus, 2 LCD, 3
        /// expansion memory, 4 real time clock, 5 justify columns, 6 420 temperature loop, 7 420
        /// smoothing. createConfig recomputes it from the flags before writing, so the 0x20 set by
        /// initConfig is never written as such.
        /// </summary>
        private byte enableValue;

        public bool enabled420;
        public bool enabled420TempLoop;
        public bool enabled420Smoothing;
        public bool enabledModbus;
        public bool enabledLCD;
        public bool enabledExapnsionMemory;
        public bool enabledRealTimeClock;
        public bool enabledJustifyColumns;

        public string revision;

        /// <summary>
        /// One sampling interval as edited in memory. method, mode and escape hold display strings
        /// that map to byte indices in the lookup arrays used by parseConfigInfo and createConfig.
        /// sampleRate and duration are stored in the image at ten times their value here.
        /// </summary>
        public class GICInterval
        {
            public string method { get; set; }
            public string mode { get; set; }
            public string escape { get; set; }
            public byte nextInterval { get; set; }   // gauge requires 1=enabled
            public int sampleRate { get; set; }
            public int duration { get; set; }
            public double deltaValue { get; set; }
            public double escapeValue { get; set; }
            public Int16 pressureRatio { get; set; }
        }

        // update the GIC configuration record to the defaults  
        // order of load public follow the array of memory locations

        public GICConfig()
        {
            initConfig();
        }

        /// <summary>
        /// Resets the configuration fields to defaults. Gauges that already exist keep their
        /// objects and calibration, and only their config fields are reset. Fields such as
        /// enabledSig, enabledPort, enabledMux, the unpacked unit fields and the memory flag
        /// booleans are not set here, so they keep earlier values until parseConfigInfo assigns
        /// them.
        /// </summary>
        public void initConfig()
        {
            // 58 is 0x3A, which is bits 1, 3, 4 and 5 and matches the four flags set next.
            // createConfig rebuilds controlWord from the flags, so the flags are what count.
            controlWord = 58;
            enabledFilter = true;
            enabledPLL = true;
            enabledRun = true;
            enabledRevision = true;
            // 0=Signture, 1= Filter, 2=Port, 3=PLL, 4=Run, 5=Revision, 6=Ack, 7=Cascade,
            // 8=Mode, 9=Mux, 10=Vib, 11=FTD2XX, 12..15 = ch1..ch4
            switchVolts = 100;
            lineVolts = 180;
            // 12288 is 0x3000, which puts 3 in the time format bits 12 to 14. The unpacked fields
            // are set separately, and createConfig repacks units from them.
            units = 12288;
            timeFormat = (int)MELDARA.Gauge.timeFormat.DDDHHMMSS;
            pressureRatio = 10;
            modbusWatchDogCount = 0;
            modbusWatchDogCounter = 0;

            // Gauges are created only on the first call. Later calls keep the same objects, with
            // their serial numbers and sensors, and reset only their configuration fields.
            if (channels == null)
            {
                channels = new GICGauge[4];
                for (int i = 0; i < 4; i++)
                {
                    channels[i] = new GICGauge();
                }
            }
            foreach (GICGauge g in channels)
            {
                if (g != null)
                {
                    g.initConfig();
                }
            }

            sampleRateHigh = 0;
            sampleRateLow = 10;
            elapsedTime = 0;
            sampleType = 0;
            enableValue = 0x20;

            // Each call builds a fresh array, so any GICInterval reference taken earlier no longer
            // belongs to the configuration. method, mode and escape stay null on these defaults.
            intervals = new GICInterval[5];
            for (int i = 0; i < 5; i++)
            {
                intervals[i] = new GICInterval();
                intervals[i].sampleRate = 10;
                intervals[i].deltaValue = 2;
                intervals[i].pressureRatio = 10;
            }

            vibrationMonitorCount = 120;
            defaultDACValue = 49125;
            // DACValue20ma (0x14000 = 81920) is five times DACValue4ma (0x4000 = 16384), and the
            // loop values 4000 and 20000 keep the same 1 to 5 ratio. The alarm limits 2000 and
            // 22000 lie outside that loop range.
            DACValue4ma = 0x4000;
            DACValue20ma = 0x14000;
            loopValue4mA = 4.0e3;
            loopValue20mA = 20.0e3;
            alarmLow = 2.0e3;
            alarmHigh = 22.0e3;

            modbusAddress = 1;
            modbusBaud = 6;

            displayType = 2;

            delimiter = 4;      // sampleCounter
            colDataType = new byte[] { 1, 3, 5, 0, 0, 0 };		// Channel Date Time Pressure Temperature

            flags = 0;				// Flags

            memoryBlocks = 0;

            enabled420 = false;
            enabled420TempLoop = false;
            enabled420Smoothing = false;
            enabledModbus = false;
            enabledLCD = false;
            enabledExapnsionMemory = false;
            enabledRealTimeClock = false;
            enabledJustifyColumns = false;
        }

        // parse the GIC configuration record
        public void parse(byte[] bytes, string type)
        {
            // A null buffer leaves all state untouched. type is compared exactly and
            // case-sensitively, so any value other than CFG or CAL only records the buffer in
            // image. A null type throws.
            if (bytes == null) return;
            image = bytes;

            BinaryReader br = new BinaryReader(new MemoryStream(bytes, false));
            if (type.Equals("CFG"))
            {
                // Defaults are restored first, so a CFG image replaces the previous configuration
                // instead of merging with it.
                initConfig();
                parseConfigInfo(br);
            }
            if (type.Equals("CAL"))
            {   // load file configuration
                // A CAL image goes through readHeaders without calling initConfig, so the
                // configuration fields keep their current values.
                readHeaders(br);
            }
        }

        // read the header records in
        public void parseConfigInfo(BinaryReader reader)
        {
            // read 104 bytes of config data plus
            // memory configuration for each data record (d bytes) (total bytes = d * c)
            // memory configuration for each interval (e bytes) (total bytes e * i)
            // mem_config parameters and index with default filter time 
            controlWord = reader.ReadUInt16();
            // The masks follow the bit map given on the flag fields. For example, a word of 0x1213
            // sets Sig, Filter, Run, Mux and MuxChan1.
            enabledSig = (controlWord & 0x0001) > 0;
            enabledFilter = (controlWord & 0x0002) > 0;
            enabledPort = (controlWord & 0x0004) > 0;
            enabledPLL = (controlWord & 0x0008) > 0;
            enabledRun = (controlWord & 0x0010) > 0;
            enabledRevision = (controlWord & 0x0020) > 0;
            enabledMode = (controlWord & 0x0100) > 0;
            enabledMux = (controlWord & 0x0200) > 0;
            enabledVibration = (controlWord & 0x0400) > 0;
            enabledMuxChan1 = (controlWord & 0x1000) > 0;
            enabledMuxChan2 = (controlWord & 0x2000) > 0;
            enabledMuxChan3 = (controlWord & 0x4000) > 0;
            enabledMuxChan4 = (controlWord & 0x8000) > 0; 

            // The fixed header is 12 bytes: control word 2, two volt bytes, units 2, pressure
            // ratio 2 and two watchdog words.
            switchVolts = reader.ReadByte();
            lineVolts = reader.ReadByte();

            units = reader.ReadUInt16();
            // Bits 4 to 7 and 9 to 11 of units are ignored.
            pressureUnit = units & 0x0f;
            temperatureUnit = (units & 0x100) > 0;
            timeFormat = (units >> 12) & 7;
            realTimeFormat = (units & 0x8000) > 0;
            pressureRatio = reader.ReadUInt16();
            modbusWatchDogCount = reader.ReadUInt16();
            modbusWatchDogCounter = reader.ReadUInt16();
            // channel specific config (16 bytes)
            foreach (GICGauge g in channels)
            {
                // Channel data is grouped by field rather than by channel: 4 bytes per gauge here,
                // then 6 per gauge, then 2, which makes 48 bytes for four gauges at offsets 12 to
                // 59. createConfig writes the same three loops in the same order.
                g.vibControlSamples = reader.ReadUInt16();
                g.vibRatio = reader.ReadUInt16();
            }
            foreach (GICGauge g in channels)
            {
                g.vibRefCount = reader.ReadUInt16();
                g.tempRefCount = reader.ReadUInt16();
                g.pressRefCount = reader.ReadUInt16();
            }
            foreach (GICGauge g in channels)
            {
                g.pressSampleCount = reader.ReadUInt16();
            }
            // This block starts at offset 60 and takes 13 bytes, ending with enableValue at offset
            // 72.
            sampleRateHigh = reader.ReadUInt16();
            sampleRateLow = reader.ReadUInt16();
            elapsedTime = reader.ReadInt32();
            sampleType = reader.ReadByte();
            muxChannel = reader.ReadByte();
            sampleCounter = reader.ReadUInt16();
            enableValue = reader.ReadByte();
            // enableValue is widened to two bytes only to build the BitArray. With BitConverter on
            // a little-endian host, indices 0 to 7 are its own bits, lowest first, and indices 8
            // to 15 are not read.
            BitArray bits = new BitArray(BitConverter.GetBytes((short)enableValue).ToArray());
            enabled420 = System.Convert.ToBoolean(bits[0]);
             enabled420TempLoop = System.Convert.ToBoolean(bits[6]);
             enabled420Smoothing = System.Convert.ToBoolean(bits[7]);
             enabledModbus = System.Convert.ToBoolean(bits[1]);
             enabledLCD = System.Convert.ToBoolean(bits[2]);
             enabledExapnsionMemory = System.Convert.ToBoolean(bits[3]);
             enabledRealTimeClock = System.Convert.ToBoolean(bits[4]);
             enabledJustifyColumns = System.Convert.ToBoolean(bits[5]);


            // 4 bytes per interval interval data (20 bytes)
            foreach (GICInterval i in intervals)
            {
                // Each stored byte indexes these arrays. A method byte above 2, a mode above 1 or
                // an escape above 4 throws IndexOutOfRangeException out of parse, and the fields
                // read before it keep their new values.
                string[] methods = { "Delta Time", "Delta Pressure", "Delta Temperature" };
                string[] modes = { "Normal", "Power Save" };
                string[] escapes = { "Escape Off", "Pressure Less Than", "Pressure Greater Than", "Temperature Less Than", "Temperature Greater Than" };

                i.method = methods[reader.ReadByte()];
                i.mode = modes[reader.ReadByte()];
                i.escape = escapes[reader.ReadByte()];
                i.nextInterval = reader.ReadByte();

                // the byte after next interval, should be eight-byte boundary..

                i.sampleRate = (int)reader.ReadInt32() / 10;
                i.duration = (int)reader.ReadInt32() / 10;
                i.deltaValue = reader.ReadDouble();
                i.escapeValue = reader.ReadDouble();
                i.pressureRatio = (short)reader.ReadInt16();
            }

            // frequency multipliers (32 bytes)
            foreach (GICGauge g in channels)
            {
                // Two doubles per gauge, 64 bytes in all, at offsets 223 to 286.
                g.tempFreqMultiplier = reader.ReadDouble();
                g.pressFreqMultiplier = reader.ReadDouble();
            }

            // output parameters (16 bytes + 7 bytes column)
            vibrationMonitorCount = reader.ReadUInt16();
            // The output block starts at offset 287 with the 2-byte vibrationMonitorCount. Three
            // Int32 DAC values and four doubles follow, then four single bytes up to offset 336.
            defaultDACValue = reader.ReadInt32();
            DACValue4ma = reader.ReadInt32();
            DACValue20ma = reader.ReadInt32();
            loopValue4mA = reader.ReadDouble();
            loopValue20mA = reader.ReadDouble();
            alarmLow = reader.ReadDouble();
            alarmHigh = reader.ReadDouble();
            modbusAddress = reader.ReadByte();
            modbusBaud = reader.ReadByte();
            displayType = reader.ReadByte();
            // A byte of 0xFF is replaced with the initConfig default, 2 here and 4 for delimiter.
            if (displayType == 0xff) displayType = 2;

            delimiter = reader.ReadByte();
            if (delimiter == 0xff) delimiter = 4; // sampleCounter

            // column data types
            for (int i = 0; i < 6; i++)
            {
                // Offsets 337 to 342.
                colDataType[i] = reader.ReadByte();
            }

            // memory configuration fields (flags 1 byte, memoryblock 2)
            flags = reader.ReadByte();

            // flags is at offset 343 and memoryBlocks at 344 and 345, then one vibType byte per
            // gauge follows, so a four-channel image is 350 bytes.
            MemWrap = (flags & 0x01) > 0;
            NewInterval = (flags & 0x02) > 0;
            Lohi16 = (flags & 0x04) > 0;
            LoHi32 = (flags & 0x08) > 0;
            FlashExp = (flags & 0x10) > 0;
            memoryBlocks = reader.ReadUInt16();
            foreach (GICGauge g in channels)
            {
                g.vibType = reader.ReadByte();
            }
        }

        // given a series of 4k or 8k blocks, read the channel calibration records
        public void readHeaders(BinaryReader br)
        {
            // Calibration headers are text records at offsets 0, 0x300, 0x600 and 0x900, 768 bytes
            // apart. The explicit seeks matter because readHeader reads through a StreamReader,
            // which buffers ahead and can leave the base stream past the end of the record. The
            // first header is read from wherever the stream currently stands.
            readHeader(br, 1);
            br.BaseStream.Seek(0x300, SeekOrigin.Begin);
            readHeader(br, 2);
            br.BaseStream.Seek(0x600, SeekOrigin.Begin);
            readHeader(br, 3);
            br.BaseStream.Seek(0x900, SeekOrigin.Begin);
            readHeader(br, 4);

            // Vibration fits sit in 256-byte slots at 0xC00 + 0x100 * index. Index 0 is read
            // whenever it has a serial number. The other three also skip gauges whose serial
            // contains E-.
            if (channels[0] != null && channels[0].serialNumber != null)
            {
                br.BaseStream.Seek(0xc00, SeekOrigin.Begin);
                readVibData(br, 0);
            }
            if ((channels[1] != null) && (channels[1] != null) && (channels[1].serialNumber != null) && !channels[1].serialNumber.Contains("E-"))
            {
                br.BaseStream.Seek(0xd00, SeekOrigin.Begin);
                readVibData(br, 1);
            }
            if ((channels[2] != null) && (channels[2] != null) && (channels[2].serialNumber != null) && !channels[2].serialNumber.Contains("E-"))
            {
                br.BaseStream.Seek(0xe00, SeekOrigin.Begin);
                readVibData(br, 2);

            }
            if ((channels[3] != null) && (channels[3] != null) && (channels[3].serialNumber != null) && !channels[3].serialNumber.Contains("E-"))
            {
                br.BaseStream.Seek(0xf00, SeekOrigin.Begin);
                readVibData(br, 3);
            }

        }

        // load a set of calibration and data records from disk
        public void readFile(byte[] data)
        {
            // The byte-array overload skips readHeaders, so channels must already hold calibrated
            // gauges. The file overload reads the headers from the same stream first.
            BinaryReader reader = new BinaryReader(new MemoryStream(data));
            readFile(reader, false);
        }
        public void readFile(string fileName)
        {
            BinaryReader reader = new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read));
            readFile(reader, true);
        }

        /// <summary>
        /// Every record starts with a flag byte and a channel byte. The first record in each
        /// 1024-byte block carries a 7-byte absolute time, and later ones carry a 1 to 4 byte time
        /// delta. Any exception inside the record loop, including running out of data, is logged to
        /// the dump and ends the walk. The reader and dump are closed either way, but exceptions
        /// from readHeaders propagate.
        /// </summary>
        public void readFile(BinaryReader br, bool ReadHeader)
        {
            
            CalibrationData calibration = null;
            gauges = new List<GICGauge>();

            // Create or overwrite the "record dump" file.
            string dir = Path.GetDirectoryName(Application.LocalUserAppDataPath);
            string file = string.Format("{0}\\rawdata_dump.csv", dir);
            if (File.Exists(file) == false)
            {
                FileStream fs = System.IO.File.Create(file);
                if (fs != null && fs.CanWrite)
                {
                    fs.Close();
                }
            }
            StreamWriter f = new StreamWriter(file);
 
            // 0x1400 is 5120, so block n starts at 0x1400 + 1024 * n.
            int dataStart = 0x1400;        // 5K memory
            int blockSize = 1024;

            if (ReadHeader) readHeaders(br);

            br.BaseStream.Seek(dataStart, SeekOrigin.Begin);
            bool NewInterval = true;
            int BlockNr = 0;
            double dTime = 0;
            int i = 0;
               
            // Ts is the running timestamp. Deltas are added to it, and it moves to a new absolute
            // time only when that time forms a valid DateTime.
            DateTime Ts = new DateTime(1900,1,1);
            try
            {
                do
                {
                    i++;
                    byte data1 = br.ReadByte();
                    byte data2 = br.ReadByte();
                    // Flag byte: bits 7 and 6 give the delta length minus one, bits 5 and 4 the
                    // value length minus one (3 meaning a 4-byte absolute value), bit 3 the sign,
                    // and bits 1 and 0 the type (0 pressure, 1 temperature, 2 not stored). For
                    // example, 0x51 gives a 2-byte delta and a 2-byte positive temperature value.
                    byte Nbytes = (byte)((data1 & 0xc0) >> 6);
                    byte Npress = (byte)((data1 & 0x30) >> 4);
                    byte sign = (byte)((data1 & 0x08) >> 3);
                    byte cType = (byte)(data1 & 0x03);

                    // The channel byte indexes channels directly. A value of 4 or more throws and
                    // ends the walk through the outer catch.
                    GICGauge gg = channels[data2];

                    // Each new point starts with the frequencies of the point getLastCombinedPoint
                    // returns, so the frequency this record does not carry is carried forward.
                    GaugePoint LastPoint = gg.getLastCombinedPoint();
                    GaugePoint p = new GaugePoint();
                    if (LastPoint != null)
                    {
                        p.tempFreq = LastPoint.tempFreq;
                        p.pressFreq = LastPoint.pressFreq;
                    }

          
                    if (NewInterval)
                    {
                        // read the time type, and absolute time, no fractional parts
                        byte[] array = br.ReadBytes(7);
                        int timeType = array[0];

                        int sec = array[1] & 0x3f;
                        int min = array[2] & 0x3f;
                        int hour = array[3] & 0x1f;
                        int day = array[4] & 0x1f;
                        int month = (array[5] & 0xf0) >> 4;
                        int year = ((array[5] & 0x0f) << 8) | array[6];
                        DateTime dt = DateTime.MinValue;
                        try
                        {
                            dt = new DateTime(year, month, day, hour, min, sec);
                            Ts = dt;
                        }
                        catch (Exception e)
                        {
                            // An impossible date, such as month 0, gives the point
                            // DateTime.MinValue, while Ts keeps its previous value.
                            dt = DateTime.MinValue;
                            f.WriteLine(string.Format("Crashed at {0:x}  recno {1} {2}",br.BaseStream.Position, i, e.Message));
                        }
                        p.dt = dt;
                    }
                    else
                    {
                        // add fractional time stamp in tenths of seconds
                        dTime = 0.0;
                   
                        // The delta is Nbytes + 1 bytes, most significant first, in tenths of a
                        // second. For example, bytes 0x01 0x2C give 300, so 30.0 s is added to Ts.
                        for (int j = 0; j <= Nbytes; j++)
                        {
                            byte d = br.ReadByte();
                            dTime = 256*dTime + d;
                        }
                        dTime /= 10;
                        Ts += TimeSpan.FromSeconds(dTime);

                        p.dt = Ts;

                    }
                    // re-assemble the datat stream into a single value
                    double cData = 0.0;
                    // Values of up to three bytes are read most significant first. Npress 3 reads
                    // a 4-byte value through Parser.readHighInt32.
                    if (Npress < 3)
                    {
                        for (int j = 0; j < (Npress + 1); j++)
                        {
                            byte d = br.ReadByte();

                            cData = 256 * cData + d;
                        }
                    }
                    else
                    {
                        cData = MELDARA.Common.Parser.readHighInt32(br);
                    }

                    // A point is stored only for a block's first record or for a delta above 0.1
                    // s. A delta of one tenth is exactly 0.1 and fails the test, and a zero delta
                    // marks the end of the block below.
                    if ((dTime > 0.1) | NewInterval)
                    {

                        // convert to usec, save points and calculate here
                        cData /= 1.0e3;

                        double val = 0.0;

                        if (sign != 0)
                        {
                            cData = -cData;
                        }

                        // adjust if not absolute
                        if (Npress < 3 && LastPoint!=null)
                        {
                            val = cData;
                            switch (cType)
                            {
                                case 0:
                                    cData += LastPoint.pressFreq;
                                    break;
                                case 1:
                                    cData += LastPoint.tempFreq;
                                    break; 
                                case 2:    // vibration CH0-3 not calibrated.
                                default:
                                    break;
                            }
                        }

                        // Type 2 and any other type change neither frequency, but the point is
                        // still added below with the carried-forward values.
                        switch (cType)
                        {
                            case 0:
                                p.pressFreq = cData;
                                break;
                            case 1:
                                p.tempFreq = cData;
                                break;
                            case 2:
                                break;

                        }
                        // Calibration comes from the gauge's first sensor. A zero frequency skips
                        // that calculation, leaving calcPr or calcTe as the new GaugePoint holds
                        // them.
                        calibration = gg.sensors[0].calibration;

                        if (calibration != null)
                        {
                            if (p.pressFreq != 0.0)
                                p.calcPr = calibration.getCalcPress(p.tempFreq, p.pressFreq);

                            if (p.tempFreq != 0.0)
                                p.calcTe = calibration.getCalcTemp(p.tempFreq);

                        }

                        // One CSV row per stored point: channel, time, type, final value, delta,
                        // calculated pressure and calculated temperature.
                        f.Write("{0}, {1}, {2}, {3}, {4}, {5}, {6}\r\n", data2, p.dt.ToString("yyyy-MM-dd HH:mm:ss"), cType, cData, val, p.calcPr, p.calcTe);

                        // store the points locally
                        gg.addPoint(p);

                    }

                    // offset is the byte position inside the current block. For example, in block
                    // 2, which starts at 0x1C00, position 0x1C00 + 1021 gives 1021.
                    int pos = (int)br.BaseStream.Position;
                    int offset = pos - (BlockNr * blockSize) - dataStart;

                    // A block ends at a zero-delta record or once more than 1020 of its bytes are
                    // used. The next block is then read from its start, and its first record
                    // carries an absolute time; after block 2 the seek goes to 0x1400 + 3 * 1024 =
                    // 0x2000.
                    if ((dTime < 0.1 && !NewInterval) || (offset > 1020))
                    {
                        f.WriteLine(string.Format("End Block #{0} At {1:x}",BlockNr,br.BaseStream.Position));
                        BlockNr++;
                        NewInterval = true;

                        // seek forward to next block
                        br.BaseStream.Seek(dataStart + BlockNr * blockSize, SeekOrigin.Begin);

                    }
                    else
                    {
                        NewInterval = false;
                    }


                    // Flushing after each record keeps the dump complete up to the record that
                    // raised an exception.
                    f.Flush();
                } while (br.BaseStream.Position < br.BaseStream.Length);
            }
            catch (Exception e)
            {
                f.WriteLine(string.Format("Crashed at {0:x}  recno {1} {2}", br.BaseStream.Position, i, e.Message));
            }
            br.Close();
            f.Close();
 
            // gauges lists every non-null channel slot in channel order, including channels that
            // had no records.
            for (int i1 = 0; i1 < 4; i1++)
            {
                if (channels[i1] != null)
                {
                    gauges.Add(channels[i1]);
                }
            }
        }

        // util. function

        public bool readHeader(BinaryReader br, int channel)
        {
            // Reads one text calibration record from the current stream position into channel,
            // which is 1-based, and returns C.read's result. On failure the channel slot is left
            // as it was.
            bool success = true;

            CalibrationData C = new CalibrationData();
            // Left undisposed: disposing a StreamReader closes its base stream, and readHeaders
            // seeks that stream again after this call.
            StreamReader sr = new StreamReader(br.BaseStream);

            // A record starting with N is taken as having no calibration. A placeholder gauge with
            // serial 1234 and one sensor is put in channels[0], and true is returned without
            // reading further.
            if (sr.Peek() == 'N')
            {
                // handle NO CAL file, improvise a single point.....
                GICGauge g = new MELDARA.Gauge.GICGauge();
                channels[0] = g;
                g.serialNumber = "1234";
                g.type = "GIC";
                g.model = "GIC";
                g.addSensor(C.SensorName, "1234P");
                success = true;
                return success;
            }


            // Only when CalibrationData.read reports success is the gauge created or reused and
            // given the serial number, sensor, calibration and model.
            success = C.read(sr);

            if (success)
            {
                if (channels[channel - 1] == null) channels[channel - 1] = new GICGauge();

                GICGauge g = channels[channel - 1];
               
                g.type = "GIC";
                channels[channel - 1] = g;
                g.serialNumber = C.gaugeSN;
                g.addSensor(C.SensorName, C.SensorSN);
                g.sensors[0].calibration = C;
                g.model = C.getGaugeModel();
            }
            return success;
        }

        // reads and interprets vibration data
        public bool readVibData(BinaryReader br, int channel)
        {
           // Slot layout: a 24-byte serial string, a 24-byte calibration date string, a double
           // multiplier, an Int16 fit order, then fit + 1 double coefficients. For example, order
           // 2 reads 3 coefficients, 82 bytes in all.
           bool success = true;
            GICGauge g = this.channels[channel];

            string sn = MELDARA.Common.Parser.readCString(br, 24);           // serial number
            string calibrationDate = MELDARA.Common.Parser.readCString(br, 24);  // last calibration date
            double Xchar = br.ReadDouble();
            int vibFit = br.ReadInt16();
            // Orders above 5 return false, with nothing read past the order field.
            if (vibFit <=5)
            {
                double[] coeffs = new double[vibFit+1];
                for (int i=0;i<(vibFit+1);i++)
                {
                    coeffs[i] = br.ReadDouble();
                }
                // An empty serial string consumes the coefficients but stores nothing, and success
                // stays true.
                if (sn.Length > 0)
                {
                    g.addSensor(sn,sn);
                    // The sensor is added under the vibration serial as both name and serial, then
                    // looked up with the gauge serial. The fit goes into a fresh calibration only
                    // if that lookup finds the sensor.
                    GaugeSensor gs = g.findSensor(g.serialNumber, sn);
                    if (gs != null)
                    {
                        gs.newCalibration();
                        gs.calibration.TFreqMult = Xchar;
                        
                        gs.calibration.TCoeff = coeffs;
                        gs.calibration.TeFit = (byte)vibFit;
                        gs.calibration.DateCalib = calibrationDate;
                    }
                }
            }
            else
            {
                success = false;
            }
            
            return success;
        }
        /// <summary>
        /// Writes the fields in the order parseConfigInfo reads them, 350 bytes with four channels.
        /// controlWord, units, enableValue and flags are recomputed from their boolean and unit
        /// fields first, overwriting the values parse stored.
        /// </summary>
        public byte[] createConfig()
        {
            MemoryStream ms = new MemoryStream(1000);
            BinaryWriter writer = new BinaryWriter(ms);
            controlWord = 0;
            // With only enabledFilter, enabledPLL, enabledRun and enabledRevision set, this gives
            // 0x3A, the initConfig default of 58.
            controlWord = enabledSig ? (ushort)0x01 : (ushort)0x00 ;
            controlWord |= enabledFilter? (ushort)0x02 : (ushort)0x00;
            controlWord |= enabledPort ? (ushort)0x04 : (ushort)0x00;
            controlWord |= enabledPLL ? (ushort)0x08 : (ushort)0x00;
            controlWord |= enabledRun ? (ushort)0x10 : (ushort)0x00;
            controlWord |= enabledRevision ? (ushort)0x20 : (ushort)0x00;
            controlWord |= 0x00;
            controlWord |= 0x00;
            controlWord |= enabledMode? (ushort)0x0100 : (ushort)0x00;
            controlWord |= enabledMux ? (ushort)0x0200 : (ushort)0x00;
            controlWord |= enabledVibration ? (ushort)0x0400 : (ushort)0x00;
            controlWord |= 0x00;
            controlWord |= enabledMuxChan1 ? (ushort)0x1000 : (ushort)0x00;
            controlWord |= enabledMuxChan2 ? (ushort)0x2000 : (ushort)0x00;
            controlWord |= enabledMuxChan3 ? (ushort)0x4000 : (ushort)0x00;
            controlWord |= enabledMuxChan4 ? (ushort)0x8000 : (ushort)0x00;

            writer.Write(controlWord);
            writer.Write(switchVolts);
            writer.Write(lineVolts);
            units = 0;
            // For example, realTimeFormat true, timeFormat 3, temperatureUnit true and
            // pressureUnit 2 give 0x8000 | 0x3000 | 0x100 | 2 = 0xB102.
            units = realTimeFormat ? (ushort)0x8000 : (ushort)0x00;
            units |= (ushort)(this.timeFormat << 12);
            units |= temperatureUnit ? (ushort)0x100 : (ushort)0x00;
            units |= (ushort)this.pressureUnit;
            writer.Write(units);
            writer.Write(pressureRatio);
            writer.Write(modbusWatchDogCount);
            writer.Write(modbusWatchDogCounter);
            
            foreach (GICGauge g in channels)
            {
                writer.Write(g.vibControlSamples);
                writer.Write(g.vibRatio);
            }
            foreach (GICGauge g in channels)
            {
                writer.Write(g.vibRefCount);
                writer.Write(g.tempRefCount);
                writer.Write(g.pressRefCount);
            }
            foreach (GICGauge g in channels)
            {
                writer.Write(g.pressSampleCount);
            }
            writer.Write(sampleRateHigh);
            writer.Write(sampleRateLow);
            writer.Write(elapsedTime);
            writer.Write(sampleType);
            writer.Write(muxChannel);
            writer.Write(sampleCounter);
            // The bits sit in the positions parseConfigInfo reads, and ConvertToByte packs index 0
            // as the lowest bit. For example, enabled420 and enabledJustifyColumns alone give
            // 0x21.
            BitArray s = new BitArray(8);
            s[0] = enabled420;
            s[1] = enabledModbus;
            s[2] = enabledLCD;
            s[3] = enabledExapnsionMemory;
            s[4] = enabledRealTimeClock;
            s[5] = enabledJustifyColumns;
            s[6] = enabled420TempLoop;
            s[7] = enabled420Smoothing;
            enableValue = ConvertToByte(s);
            writer.Write(enableValue);
            foreach (GICInterval i in intervals)
            {
                string[] methods = { "Delta Time", "Delta Pressure", "Delta Temperature" };
                string[] modes = { "Normal", "Power Save" };
                string[] escapes = { "Escape Off", "Pressure Less Than", "Pressure Greater Than", "Temperature Less Than", "Temperature Greater Than" };

                // Array.IndexOf returns -1 for a string not in the list, including the null left
                // by initConfig. The byte cast turns that into 0xFF, which lies outside every
                // lookup array in parseConfigInfo.
                writer.Write((byte)Array.IndexOf(methods, i.method));
                writer.Write((byte)Array.IndexOf(modes, i.mode));
                writer.Write((byte)Array.IndexOf(escapes, i.escape));
                writer.Write(i.nextInterval);

                // the byte after next interval, should be eight-byte boundary..

                writer.Write(i.sampleRate * 10);
                writer.Write(i.duration * 10);
                writer.Write(i.deltaValue);
                writer.Write(i.escapeValue);
                writer.Write(i.pressureRatio);
            }
            foreach (var g in channels)
            {
                writer.Write(g.tempFreqMultiplier);
                writer.Write(g.pressFreqMultiplier);
            }
            writer.Write(vibrationMonitorCount);
            writer.Write(defaultDACValue);
            writer.Write(DACValue4ma);
            writer.Write(DACValue20ma);
            writer.Write(loopValue4mA);
            writer.Write(loopValue20mA);
            writer.Write(alarmLow);
            writer.Write(alarmHigh);
            writer.Write(modbusAddress);
            writer.Write(modbusBaud);
            writer.Write(displayType);
            writer.Write(delimiter);

            // column data types
            for (int i = 0; i < 6; i++)
            {
                writer.Write(colDataType[i]);
            }

            // Bits 5 to 7 stay zero, and parseConfigInfo ignores them.
            flags = 0;
            flags = this.MemWrap ? (byte)0x01 : (byte)0x00;
            flags |= this.NewInterval ? (byte)0x02 : (byte)0x00;
            flags |= this.Lohi16 ? (byte)0x04 : (byte)0x00;
            flags |= this.LoHi32 ? (byte)0x08 : (byte)0x00;
            flags |= this.FlashExp ? (byte)0x10 : (byte)0x00;
            flags |= 0x00;
            flags |= 0x00;
            flags |= 0x00;
            writer.Write(flags);

            writer.Write(memoryBlocks);
            foreach (var g in channels)
            {
                writer.Write(g.vibType);
            }

            byte[] bites = ms.ToArray();

            // Closing the writer also closes the MemoryStream, so the array is taken before the
            // close.
            writer.Close();
            return bites;
        }

        /// <summary>
        /// chan is 1-based, and the first sensor's calibration is written as text by writeEGC. The
        /// flush is needed because StreamWriter buffers text, and without it the array could be
        /// short or empty.
        /// </summary>
        public byte[] createChannelCalibration(int chan)
        {
            MemoryStream ms = new MemoryStream(2000);
            StreamWriter sw = new StreamWriter(ms);
            channels[chan - 1].sensors[0].calibration.writeEGC(sw, "L");
            sw.Flush();
            ms.Seek(0, SeekOrigin.Begin);
            return ms.ToArray();
        }

        /// <summary>
        /// Packs exactly eight bits into one byte, with index 0 as the least significant bit. Any
        /// other count throws ArgumentException.
        /// </summary>
        private byte ConvertToByte(BitArray bits)
        {
            if (bits.Count != 8)
            {
                throw new ArgumentException("bits");
            }
            byte[] bytes = new byte[1];
            bits.CopyTo(bytes, 0);
            return bytes[0];
        }

        /// <summary>
        /// Copies up to 32 bits into an int with index 0 lowest, then keeps only the low 16, so
        /// bits 16 to 31 are dropped.
        /// </summary>
        private ushort ConvertBittArrayToUshort(BitArray bits)
        {
            if (bits.Length > 32)
                throw new ArgumentException("Argument length shall be at most 32 bits.");

            int[] array = new int[1];
            bits.CopyTo(array, 0);
            return (ushort)array[0];
        }


        /// <summary>
        /// Writes the low 16 bits of v high byte first, the reverse of BinaryWriter's own
        /// little-endian order. For example, 0x12345 writes 0x23 then 0x45.
        /// </summary>
        public void writeHigh16(BinaryWriter writer, int v)
        {
            int hi = v & 0x0000ff00;
            int lo =  (v & 0x000000ff);

            hi = (hi >> 8);
            writer.Write((byte)(hi & 0xff));
            writer.Write((byte)(lo & 0xff));
        }

    }


    // gauge channles
    // 64 bytes total per channel for config
    public class GICGauge : BaseGauge
    {
        // need to calibrate vibration with pressure and set temperature

        public ushort vibControlSamples; //  number of samples before a vib control sample
        public ushort vibRatio;      // must be 1
        public ushort vibRefCount;   // avg n counts to time constant     
        public ushort tempRefCount;  // read temperature
        public ushort pressRefCount;     // read pressure
        public ushort pressSampleCount;      // discard count for gating problems

        /// <summary>
        /// Read and written as two doubles per gauge in the frequency multiplier section,
        /// temperature first.
        /// </summary>
        public double tempFreqMultiplier;
        public double pressFreqMultiplier;

        /// <summary>
        /// One byte per gauge, at the very end of the config image.
        /// </summary>
        public byte vibType;
 
        /// <summary>
        /// Sets only the configuration fields above and leaves the serial number, sensors and
        /// points alone, so GICConfig.initConfig can reset a gauge without losing its calibration.
        /// </summary>
        public void initConfig()
        {
            vibControlSamples = 1;
            vibRatio = 1;
            vibRefCount = 800;
            tempRefCount = 2000;
            pressRefCount = 2000;
            pressSampleCount = 1;

            tempFreqMultiplier = 1.0;
            pressFreqMultiplier = 1.0;
            vibType = 1;
     
        }
    }
}
