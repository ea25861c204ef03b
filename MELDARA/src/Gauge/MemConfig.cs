using System;
using System.Collections.Generic;
using System.Text;

namespace MELDARA.Gauge
{
    using DBData;
    using MELDARA.Common;
using System.IO;

    /// <summary>
    /// Holds every value decoded from one tool's files in fields, so the read methods,
    /// parseMemoryData, createImage and saveToDB pass data only through this shared state and
    /// depend on being called in a workable order.
    /// </summary>
    public class MemConfig
    {
        /// <summary>
        /// Current Revision of the TestData
        /// </summary>
        private int format;

        /// <summary>
        /// Configuration of the gauge
        /// </summary>
        public int toolType;

        /// <summary>
        /// Third byte of the image or info file; it selects optional sections, e.g. the gain byte
        /// for PMR, voltage blocks above 3 on non-PMR tools, and the end-address trim at 5.
        /// </summary>
        private int revision;

        /// <summary>
        /// Passed into MemDataU on the toolType 17 path and then replaced by the value that reader
        /// reports.
        /// </summary>
        private byte dataFileType;

        public string gaugeSN;

        public string dateFmt;

        public string path;

        public string rootName;

        public string fileName;

        /// <summary>
        /// Defaults to 50 in init; for QMR it is read from the image and sets how far the padding
        /// after the first header block runs.
        /// </summary>
        private int revIDLength;     // Pmr, QMR and later

        private int firmIDLength;     // Pmr, QMR and later

        public string firmwareRev;

        //************** PMR and later ******************//
        public int toolInternalRevision;

        public byte ToolConfigID1;

        public byte ToolConfigID2;

        public byte ToolConfigRev;

        /// <summary>
        /// Used both as the header-array limit in readHeaderFile and as the length limit for the
        /// serial and operator strings in the config block.
        /// </summary>
        public const int MaxExtNoHeaders = 30;

        public const int MaxExtHeaderLen = 30;

        public byte origToolType;

        public byte origRevision;

        public double startTimeDbl;

        public byte TestNo;

        public byte ToolConfigGaugeType;

        public byte ToolCalibRev;

        public byte ToolCalibGaugeType;

        /// <summary>
        /// Size of every restarts array built here; it also bounds the restart reads in the info
        /// file and the PMR image.
        /// </summary>
        public const int IntegraQMR_Rev0_MaxRestarts = 100;

        public byte DataRecordedFlag;

        public byte LastInterval;

        public byte RestartAddress;

        public byte MaxRestarts;

        public byte TempRange;

        public byte GaugeType;

        public byte GraphType;

        public byte PrtTimeFormat;

        public const int IntegraQMRStandard = 0;

        public const int IntegraQMRImproved = 1;

        public const int IntegraQMREnhanced = 2;

        public const int IntegraQMRMultiTest = 3;

        public const int IntegraQMRII_PhaseII = 4;

        public const int IntegraQMRII_PhaseIIMultiTest = 5;

        /// <summary>
        /// Divisor that turns second-based sample rates and EMS timer counts into hours, the unit
        /// of GaugePoint.et.
        /// </summary>
        public const int SecPerHr = 3600;

        public const double IntegraQMR_Rev0_StartupDelay_1 = 0.006944444444444444;
        public const double IntegraQMR_Rev0_StartupDelay_2 = 0.008333333333333333;
        public const double IntegraQMR_Rev0_StartupDelay_3 = 0.008333333333333333;
        public const double PMR_Rev0_StartupDelay = 0.008333333333333333;

        public const int TMemRev0_EMS2000MaxIntervals = 8;

        public const int ems2000Rev0NoBytesPerLine = 64;

        public const int ems2000Rev0NoLinesPerPage = 8;

        public const int ems2000Rev0NoPagesPerBlock = 16;

        /// <summary>
        /// Also passed as the maximum length when QMSSN is written by createConfig and createImage.
        /// </summary>
        public const int ems2000Rev0NoBlocks = 255;

        public const int ems2000Rev0NoSections = 2;

        /// <summary>
        /// Equals ems2000Rev0NoBytesPerLine times ems2000Rev0NoLinesPerPage, 64 × 8.
        /// </summary>
        public const int ems2000Rev0NoBytesPerPage = 512;

        /// <summary>
        /// Equals ems2000Rev0NoBytesPerPage times ems2000Rev0NoPagesPerBlock, 512 × 16.
        /// </summary>
        public const int ems2000Rev0NoBytesPerBlock = 8192;

        /// <summary>
        /// Current Graphing options displayed to the client
        /// </summary>
        private int[] graphOption;

        /// <summary>
        /// Calibration Data
        /// </summary>
        public MELDARA.Cal.CalibrationData calData;
        //*************** Pmr

        public string QMSSN;

        public double TeMult;

        public double PrMult;
        //********************* End Pmr

        public byte GType, gain;

        //*************** Pmr
        public int softwareRevLen;
        // Software revision is after Gain in structure, before firm
        public string softwareRev;

        /// <summary>
        /// Set in readPMROrQMRHeader when toolType is 15; isPMR returns it and most later parsing
        /// branches on it, so it must be set before parseMemoryData, parseWellTestProc or
        /// readInfoFile run.
        /// </summary>
        public bool pmrFlag;

        /// <summary>
        /// Set only on the toolType 17 path in readMemoryImage.
        /// </summary>
        public bool ficFlag;
        //*************** end Pmr

        public byte[] tempGates;

        public byte[] pressGates;

        /// <summary>
        /// Counted by the EMS parser for records whose pressure and temperature are both zero;
        /// readInfoFileEMS loads it from the file.
        /// </summary>
        public uint noBadPoints;

        public uint noBadTimePoints;

        public uint refFreq;

        public uint noTimesProgrammed;

        //*************** EMS
        public int emsGaugeType;

        public DateTime lastProgDate;
        //********************* end EMS
        public bool emsFlag;

        public GaugeDataManager dataManager;

        /// <summary>
        /// Point collection built by parseMemoryData, readMemoryImageEMS or readTestFile;
        /// setStartTime, saveToDB and getDataManager all use it, and saveToDB dereferences it
        /// without a null check.
        /// </summary>
        public GaugeRunMgr rawData;

        public BatteryPack batteryPack;

        /// <summary>
        /// Memory Information
        /// </summary>
        public int imageLength;

        public int calDataLength;

        public int wellTestProcLength;

        public int backupWellTestProcLength;

        public int voltageDataLength;

        /// <summary>
        /// Number of bytes left in the image after the backup data; readMemoryImage sets it and
        /// createImage copies exactly that many bytes of memoryData.
        /// </summary>
        public int rawDataLength;

        public int backupVoltageLength;

        public int testDataLength;

        public int backupTestDataLength;


        /************************************************ DATA ***********************************************/
        /// <summary>
        /// Memory Image of Memory Configuration
        /// </summary>
        public byte[] wellTestProcData;

        public byte[] backupWellTestProcData;

        public byte[] batteryVoltageData;

        public byte[] backupBatteryVoltageData;

        public byte[] backupTestData;

        /// <summary>
        /// Raw sample bytes that parseMemoryData walks in six-byte records.
        /// </summary>
        public byte[] memoryData;

        public byte[] image;

        /// <summary>
        /// Restart table bytes for PMR tools, which parseWellTestProc decodes from index 1 onward;
        /// it must be set before that call.
        /// </summary>
        public byte[] restartData;
        /**************************************** End DATA **************************************************/

        public string[] headerDefinition;

        /// <summary>
        /// Values parallel to headerDefinition by index; the named accessors read fixed slots and
        /// updateHeaderData stores both arrays row by row.
        /// </summary>
        public string[] headerText;

        public DateTime progDate, readDate, startingDate;

        public MemWellTestProc wtProc, wtProc1, wtProc2;

        /// <summary>
        /// Byte offsets into the raw data where the tool restarted, expected in ascending order;
        /// unused slots hold 0xFFFFFFFF.
        /// </summary>
        public long[] restarts;

        /// <summary>
        /// Cleared by parseMemoryData when the restart list is not ascending, in which case no
        /// points are parsed.
        /// </summary>
        public bool validRestarts;


        public string firmwareID;

        public string operatorName;

        public DateTime setupDate;

        public string boardSN;

        public string XDucerSN;

        public double tp;

        public DateTime endTime;

        public double elapsedTimeFromStart;

        public double batteryUsage;

        /// <summary>
        /// Bounds of the parsed region in memData; parseMemoryData sets dpStartAdr to 0 and
        /// dpEndAdr to the end-marker offset or the buffer length.
        /// </summary>
        public uint dpStartAdr, dpEndAdr, startingAddress;

        private uint endingAddress;

        private uint imageStartAdr;

        public uint totalSamples;

        public int revIDAddress, firmIDAddress, calibDataAddress,
                   wtProcAddress, buwtProcAddress, voltageAddress,
                   buVoltageAddress, backupDataAddress;

        public int restartAddressPMR, restartLengthPMR, restartsAddress,
                   buwtLength, backupDataLength;

        /// <summary>
        /// Index of the first and last parsed point; lastDataPt starts at -1 so that lastDataPt + 1
        /// is the point count, and the zoom pair is reset to the same values after parsing.
        /// </summary>
        private long firstDataPt, lastDataPt, zoomFirst, zoomLast;

        /// <summary>
        /// Slots in headerText used by the accessors; they match positions 1, 2, 3 and 9 of
        /// defaultHeaders.
        /// </summary>
        private int client_name_hdr_index = 1,
                    gauge_number_hdr_index = 2,
                    well_name_hdr_index = 3,
                    date_time_hdr_index = 9;

        private int prtFormat;

        private int toolCalibLen;

        private int toolConfigLen;

        /// <summary>
        /// Sentinel for a temperature, pressure or voltage that has not been read yet;
        /// parseMemoryData compares against it before reusing earlier values.
        /// </summary>
        public const double InvalidDataPt = -100000.0;

        /// <summary>
        /// Shared by every instance: setDefaultHeaders assigns this array itself, not a copy, to
        /// headerDefinition.
        /// </summary>
        public static string[] defaultHeaders =
                    new string[] {
	"Company",  //0
	"Client",   //1
	"Gauge Number",  //2
	"Well Name",   //3
	"Well Number", //4
	"Test Number", //5
	"Field Name",  //6
	"County",  //7
	"State",  //8
	"Date of Test",  //9
	"Type of Test",  //10
	"Well Status",  //11
    "BHP on Bottom",  //12
    "BHP off Bottom",  //13
	"Bottom Gauge Number",   //14
	"Starting Tubing Pressure",  //15
	"Starting Casing Pressure",  //16
	"Ending Tubing Pressure",  //17
	"Ending Casing Pressure",  //18
	"Depth of Tool",  //19
	"Surface Elevation",  //20
	"Tool Zero Point",  //21
	"Tubing Size",  //22
	"Bottom Hole Temperature",  //23
	"Test Operator",  //24
    "Comments"  //25
    };

        /// <summary>
        /// Calls init but leaves restarts, graphOption, the three procedures, path and rootName
        /// unset; the path constructor sets those but does not call init.
        /// </summary>
        public MemConfig()
        {
            init();
            fileName = "";
        }

        /// <summary>
        /// Splits the full name at its last backslash into path, which keeps the backslash, and
        /// rootName minus its first character, so readFile can swap that character; e.g.
        /// C:\g\M123.dat gives path C:\g\ and rootName 123.dat. Without a backslash both stay null.
        /// </summary>
        public MemConfig(string fn)
        {
            fileName = fn;
            // Every slot starts as 0xFFFFFFFF, which parseMemoryData leaves out of its restart
            // count.
            restarts = new long[IntegraQMR_Rev0_MaxRestarts];
            for (int i = 0; i < restarts.Length; i++)
            {
                //break all restarts
                restarts[i] = 0xFFFFFFFF;
            }

            graphOption = new int[4];
            wtProc = new MemWellTestProc();
            wtProc1 = new MemWellTestProc();
            wtProc2 = new MemWellTestProc();

            int index = fn.LastIndexOf('\\');

            if (index >= 0)
            {
                rootName = fn.Substring(index + 1);
                rootName = rootName.Substring(1); // remove file type letter
                path = fn.Substring(0, index + 1);
            }
        }

        /// <summary>
        /// Sets length defaults and the config ID bytes; calDataLength ends as 0x3FFF because it is
        /// assigned after the chained reset to zero. The gate arrays are rebuilt with four fixed
        /// values.
        /// </summary>
        public void init()
        {
            revIDLength = 50;
            firmIDLength = 12;

            ToolConfigID1 = 0xA5;
            ToolConfigID2 = 0x5A;
            ToolConfigRev = 1;

            imageLength = calDataLength = wellTestProcLength =
            backupWellTestProcLength = voltageDataLength = rawDataLength =
            backupVoltageLength = testDataLength = backupTestDataLength = 0;

            calDataLength = 0x3FFF;
            wellTestProcData = null;
            backupWellTestProcData = null;
            memoryData = null;
            backupTestData = null;
            batteryVoltageData = null;
            tempGates = new byte[4];
            pressGates = new byte[4];
            tempGates[0] = pressGates[0] = 25;
            tempGates[1] = pressGates[1] = 50;
            tempGates[2] = pressGates[2] = 75;
            tempGates[3] = pressGates[3] = 90;
        }



        /********************** Accessors ***********************/

        public string ClientName
        {
            // Creates the blank default header set on first access, so this and the other
            // accessors work before a header file is read.
            get
            {
                if (headerText == null)
                {
                    setDefaultHeaders();
                }

                return headerText[client_name_hdr_index];
            }

            set
            {
                if (headerText == null)
                {
                    setDefaultHeaders();
                }

                headerText[client_name_hdr_index] = value;
            }
        }

        public string GaugeNumberHdr
        {
            get
            {
                if (headerText == null)
                {
                    setDefaultHeaders();
                }

                return headerText[gauge_number_hdr_index];
            }

            set
            {
                if (headerText == null)
                {
                    setDefaultHeaders();
                }

                headerText[gauge_number_hdr_index] = value;
            }
        }

        public string WellName
        {
            get
            {
                if (headerText == null)
                {
                    setDefaultHeaders();
                }

                return headerText[well_name_hdr_index];
            }

            set
            {
                if (headerText == null)
                {
                    setDefaultHeaders();
                }

                headerText[well_name_hdr_index] = value;
            }
        }

        public DateTime TestDateTime
        {
            get { return startingDate; }
            // Keeps three places in step: startingDate, the start time of rawData when it exists,
            // and header slot 9 as text in year-month-day 24-hour form.
            set
            {
                startingDate = value;
                setStartTime(value);

                if (headerText == null)
                {
                    setDefaultHeaders();
                }

                headerText[date_time_hdr_index] = value.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }


        /********************** End Accessors ***********************/




        public void setDefaultHeaders()
        {
            // headerDefinition refers to the static defaultHeaders array, so writing into it would
            // change the labels for all instances; headerText gets fresh empty strings of the same
            // length, 26.
            headerDefinition = defaultHeaders;
            headerText = new String[defaultHeaders.Length];

            for (int i = 0; i < defaultHeaders.Length; i++)
            {
                headerText[i] = "";
            }
        }

        public String getGaugeType()
        {

            return GaugeTypes.getMemToolsModel(toolType);
        }

        public String getTempRange()
        {
            // Maps codes 0 to 2 to fixed label text; any other code is shown raw, e.g. 5 gives
            // Range=5.
            String ret = "";
            String UNITS = PhysicalUnits.DegC;

            if (TempRange == 0)
            {
                ret = String.Format("150 {0}/300", UNITS);
            }
            else if (TempRange == 1)
            {
                ret = String.Format("177 {0}/350", UNITS);
            }
            else if (TempRange == 2)
            {
                ret = String.Format("165 {0}/329", UNITS);
            }
            else
            {
                ret = "Range=" + TempRange;
            }

            return ret;
        }

        /**************** Read EMSFile ******************/
        public void readInfoFileEMS(BinaryReader reader)
        {
            // Reads the EMS info layout field by field in a fixed order, so every read must match
            // the file's byte layout. A blank procedure name gets the serial number plus Test.
            progDate = Parser.readDATiR(reader);
            wtProc = new MemWellTestProc();
            wtProc.readFromFile(reader, false, false, 8);
            tempGates = new byte[4];
            pressGates = new byte[4];

            // gaugeSN here still holds whatever was loaded earlier, since this file's own serial
            // is read further down.
            if (wtProc.procName.Length == 0)
            {
                wtProc.procName = gaugeSN + " Test";
            }

            for (int i = 0; i < 4; i++)
            {
                tempGates[i] = reader.ReadByte();
            }

            for (int i = 0; i < 4; i++)
            {
                pressGates[i] = reader.ReadByte();
            }

            gaugeSN = Parser.readShortString(reader);
            operatorName = Parser.readShortString(reader);
            tp = reader.ReadDouble();
            endTime = Parser.getDTFromRealTime(reader.ReadDouble());
            // qTTUpdate and timeAdj are read only to keep the stream aligned; their values are not
            // stored.
            DateTime qTTUpdate = Parser.getDTFromRealTime(reader.ReadDouble());
            DateTime timeAdj = Parser.getDTFromRealTime(reader.ReadDouble());
            lastProgDate = Parser.getDTFromRealTime(reader.ReadDouble());
            startingAddress = reader.ReadUInt32();
            totalSamples = reader.ReadUInt32();
            noBadPoints = reader.ReadUInt32();
            noBadTimePoints = reader.ReadUInt32();
            // These five fields are stored as 16-bit values in the EMS layout and are widened into
            // the int and long fields.
            prtFormat = reader.ReadInt16();
            firstDataPt = reader.ReadInt16();
            lastDataPt = reader.ReadInt16();
            zoomFirst = reader.ReadInt16();
            zoomLast = reader.ReadInt16();
            emsGaugeType = reader.ReadByte();
            GraphType = reader.ReadByte();
            PrtTimeFormat = reader.ReadByte();
        }

        public void readMemoryImageEMS(BinaryReader reader)
        {
            // Reads the EMS image in fixed-offset regions: an identity block at the start, the
            // well test procedure at 8 KB and a summary block at 15 KB. Each offset is shifted by
            // 3 for the format, tool type and revision bytes already consumed.
            ToolConfigID1 = reader.ReadByte();
            ToolConfigID2 = reader.ReadByte();
            ToolConfigRev = reader.ReadByte();
            reader.ReadByte();     //file type
            gaugeSN = Parser.readShortString(reader, 20);
            operatorName = Parser.readShortString(reader, 20);
            setupDate = Parser.getDTFromRealTime(reader.ReadDouble());
            //******** Seek to wellTestProc ******************//

            reader.BaseStream.Seek(8 * 1024 + 3, SeekOrigin.Begin);

            // 8 * 1024 + 3 = 8195 is where the seek above places the procedure.
            wtProc.readFromEMSMemFile(reader, 8);

            if (wtProc.procName.Length == 0)
            {
                wtProc.procName = gaugeSN + " Test";
            }

            // Read temp and press
            int header = 15 * 1024;
            // 15 * 1024 + 3 = 15363; the config ID bytes read here overwrite those read at the
            // start of the image.
            reader.BaseStream.Seek(header + 3, SeekOrigin.Begin);

            ToolConfigID1 = reader.ReadByte();
            ToolConfigID2 = reader.ReadByte();
            ToolConfigRev = reader.ReadByte();
            noTimesProgrammed = reader.ReadUInt32();
            refFreq = reader.ReadUInt32();
            lastProgDate = Parser.getDTFromRealTime(reader.ReadDouble());
            tempGates = new byte[4];
            pressGates = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                tempGates[i] = reader.ReadByte();
            }
            for (int i = 0; i < 4; i++)
            {
                pressGates[i] = reader.ReadByte();
            }

            // Also has calData at 3FFFH    ***************
            //******************** Done with Summary Page ***********************

            startingAddress = 6 * 4096 + 3;
            // Sample records begin at byte 6 * 4096 + 3 = 24579 and run to the end marker or the
            // end of the file.
            reader.BaseStream.Seek(startingAddress, System.IO.SeekOrigin.Begin);

            // Counters are reset so the loop below counts from zero; lastDataPt at -1 means no
            // point yet.
            totalSamples = 0;
            firstDataPt = 0L;
            lastDataPt = -1L;
            noBadTimePoints = 0;

            long tick = 0;
            int seq = 0;
            // For toolType 10, which always holds when reached from readMemoryImage, the
            // calibration is loaded from the C file before any point is converted, because calData
            // is used inside the loop.
            if (toolType == 10) // NEW EHS
            {
                readFile("C"); // EHS: calibration comes from the Calibration File
            }

            // *************** Initialize Graph Array **********
            rawData = new GaugeRunMgr();
            rawData.gaugeSN = gaugeSN;
            rawData.dataPointType = GaugePointType.Single;
            rawData.setSavingData(false);
            // Any read past the end throws and ends parsing silently, keeping the points already
            // added.
            try
            {

                double realTime;
                double temp, press;
                byte HiByteTime, LowByteTime;
                byte HiByteTemp, MidByteTemp, LowByteTemp;
                byte HiBytePress, MidBytePress, LowBytePress;
                uint timeInteger;
                uint tempRaw = 0, pressRaw;

                while (true)
                {
                    // Each record is 8 bytes: a 16-bit time count, then 24-bit pressure and 24-bit
                    // temperature, each assembled high byte first below.
                    HiByteTime = reader.ReadByte();
                    LowByteTime = reader.ReadByte();
                    HiBytePress = reader.ReadByte();
                    MidBytePress = reader.ReadByte();
                    LowBytePress = reader.ReadByte();
                    HiByteTemp = reader.ReadByte();
                    MidByteTemp = reader.ReadByte();
                    LowByteTemp = reader.ReadByte();

                    timeInteger = (uint)HiByteTime << 8;
                    timeInteger += LowByteTime;

                    pressRaw = (uint)HiBytePress << 16;
                    pressRaw += (uint)MidBytePress << 8;
                    pressRaw += LowBytePress;

                    tempRaw = (uint)HiByteTemp << 16;
                    tempRaw += (uint)MidByteTemp << 8;
                    tempRaw += LowByteTemp;

                    // A record with both 24-bit fields all ones is the end marker.
                    if ((pressRaw == 0xFFFFFF) && (tempRaw == 0xFFFFFF))
                    {
                        break;
                    }

                    // The sample is counted only while data remains after it.
                    if (reader.BaseStream.Position < reader.BaseStream.Length)
                    {
                        totalSamples++;
                    }

                    // Seconds combine tick, which counts good points, weighted by 65536 with the
                    // 16-bit count; e.g. tick 1 and count 100 give 65636 s, or about 18.23 h after
                    // the division below.
                    realTime = (tick * 65536.0 + timeInteger);

                    // A record with both values zero is counted as bad and does not advance tick
                    // or seq.
                    if ((pressRaw > 0) || (tempRaw > 0))
                    {
                        temp = calData.getCalcTemp(tempRaw);
                        // Pressure calibration is given both the raw temperature and the raw
                        // pressure.
                        press = calData.getCalcPress((double)tempRaw, (double)pressRaw);

                        realTime /= SecPerHr;

                        GaugePoint p = new GaugePoint();
                        p.seq = ++seq;
                        p.et = realTime;
                        p.tempFreq = tempRaw;
                        p.pressFreq = pressRaw;
                        p.calcPr = press;
                        p.calcTe = temp;

                        rawData.addPoint(p);

                        p.et = realTime;

                        tick++;
                    }
                    else
                    {
                        noBadPoints++;
                    }

                    // always exit loop if at end of file
                    if (reader.BaseStream.Position >= reader.BaseStream.Length)
                        break;
                }
            }
            catch (Exception)
            {
            }

            zoomFirst = firstDataPt;
            zoomLast = lastDataPt;
        }

        public void readAltMemoryImage(BinaryReader reader)
        {
            // temporary routine to read alternate image files
            reader.ReadByte();
            // Reads one byte it discards, the original tool type and revision, a start time as a
            // double, then skips 26 bytes; nothing else of the image is parsed on this path.
            origToolType = reader.ReadByte();
            origRevision = reader.ReadByte();
            startTimeDbl = reader.ReadDouble();
            int alt = 26;
            reader.ReadBytes(alt);
        }

        private void readPMROrQMRHeader(BinaryReader mreader)
        {
            // Copies the rest of the image, after the three bytes already read, into image and
            // parses from that copy, so every position found here counts from file byte 3. At the
            // end the outer reader is moved to the matching file position so readMemoryImage can
            // continue with the configuration that follows.
            int toCopy = (int)(mreader.BaseStream.Length - 3);
            image = mreader.ReadBytes(toCopy);

            BinaryReader reader = new BinaryReader(new MemoryStream(image));

            pmrFlag = (toolType == 15);    // PMR

            if (pmrFlag)
            {   // PMR

                // PMR images start here with a single byte, which is skipped; QMR images start
                // with a 16-bit length of the revision block read by readHighInt16.
                reader.ReadByte();
            }
            else
            {   // QMR
                revIDAddress = 0;

                revIDLength = Parser.readHighInt16(reader);
            }

            // TestNo chooses which restart segment parseMemoryData starts from.
            TestNo = reader.ReadByte();

            readDate = Parser.getDTFromRealTime(reader.ReadDouble());
            startingDate = Parser.getDTFromRealTime(reader.ReadDouble());
            tp = reader.ReadDouble();

            if (pmrFlag)
            {   // PMR
                // Only revision 1 PMR images carry a gain byte at this point.
                if (revision == 1)
                {
                    gain = reader.ReadByte();
                }

                // PMR sections are each a 32-bit length followed by data, and each address below
                // is taken after its length field; e.g. calibration at 100 with length 50 puts the
                // procedure length at 150 and the procedure data at 154.
                softwareRevLen = reader.ReadInt32();
                revIDAddress = (int)reader.BaseStream.Position;
                softwareRev = Parser.readCString(reader, softwareRevLen);
                firmIDLength = reader.ReadInt32();
                firmIDAddress = (int)reader.BaseStream.Position;
                firmwareRev = Parser.readCString(reader, firmIDLength);

                calDataLength = reader.ReadInt32();
                calibDataAddress = (int)reader.BaseStream.Position;
                wtProcAddress = calibDataAddress + calDataLength;
                reader.BaseStream.Seek(wtProcAddress, SeekOrigin.Begin);

                wellTestProcLength = reader.ReadInt32();
                wtProcAddress += 4;
                restartAddressPMR = wtProcAddress + wellTestProcLength;
                reader.BaseStream.Seek(restartAddressPMR, SeekOrigin.Begin);

                restartLengthPMR = reader.ReadInt32();
                restartAddressPMR += 4;
                buwtProcAddress = restartAddressPMR + restartLengthPMR;
                reader.BaseStream.Seek(buwtProcAddress, SeekOrigin.Begin);

                buwtLength = reader.ReadInt32();
                buwtProcAddress += 4;
                backupDataAddress = buwtProcAddress + buwtLength;
                reader.BaseStream.Seek(backupDataAddress, SeekOrigin.Begin);

                backupDataLength = reader.ReadInt32();
                backupDataAddress += 4;
                // Raw data starts right after the backup data; the reader then returns to the
                // calibration section, where the tool configuration block is read.
                startingAddress = (uint)(backupDataAddress + backupDataLength);
                reader.BaseStream.Seek(calibDataAddress, SeekOrigin.Begin);
            }
            else
            {   // QMR
                // posn is just past the header fields, and padding is read until position
                // revIDLength + 2; e.g. with length 50 the fields end at 27, so 25 bytes are
                // skipped, landing at 52.
                int posn = (int)reader.BaseStream.Position;
                // read padding to align buffers
                for (int i = posn - 2; i < revIDLength; i++)
                    reader.ReadByte();

                firmIDAddress = (int)reader.BaseStream.Position;
                firmIDLength = Parser.readHighInt16(reader);
                firmwareRev = Parser.readCString(reader, firmIDLength);

                // Each QMR section is a 16-bit length followed by its data, so the next section
                // starts at address + length + 2.
                calibDataAddress = (int)reader.BaseStream.Position;
                calDataLength = Parser.readHighInt16(reader);

                posn = (int)reader.BaseStream.Position;
                wtProcAddress = calibDataAddress + calDataLength + 2;
                reader.BaseStream.Seek(wtProcAddress, SeekOrigin.Begin);

                wellTestProcLength = Parser.readHighInt16(reader);
                buwtProcAddress = wtProcAddress + wellTestProcLength + 2;
                reader.BaseStream.Seek(buwtProcAddress, SeekOrigin.Begin);

                backupWellTestProcLength = Parser.readHighInt16(reader);
                buwtLength = backupWellTestProcLength;

                // These adjustments turn copy positions into file positions: +3 for the skipped
                // file header, and +2 more for the procedure addresses so they point past the
                // length field.
                wtProcAddress += 5;
                calibDataAddress += 3;
                buwtProcAddress += 5;
                firmIDAddress += 3;
                // Returns to just after the calibration length, where the configuration block
                // starts.
                reader.BaseStream.Seek(posn, SeekOrigin.Begin);
            }

            ToolConfigID1 = reader.ReadByte();
            ToolConfigID2 = reader.ReadByte();
            ToolConfigRev = reader.ReadByte();
            ToolConfigGaugeType = reader.ReadByte();

            // Config revision 1 and all PMR tools use the extended block with temperature range
            // and length-limited short strings, with PMR adding the transducer serial; other QMR
            // configs hold only serial and operator as C strings.
            if ((ToolConfigRev == 1) || (pmrFlag))
            {

                TempRange = reader.ReadByte();

                gaugeSN = Parser.readShortString(reader, MaxExtNoHeaders);
                boardSN = Parser.readShortString(reader, MaxExtNoHeaders);

                if (pmrFlag)
                {
                    XDucerSN = Parser.readShortString(reader, MaxExtNoHeaders);
                }
                operatorName = Parser.readShortString(reader, MaxExtNoHeaders);
            }
            else
            {
                gaugeSN = Parser.readCString(reader, MaxExtNoHeaders);
                operatorName = Parser.readCString(reader, MaxExtNoHeaders);
            }
            // Aligns the outer reader with the copy so the next read in readMemoryImage starts on
            // the setup date.
            mreader.BaseStream.Seek(reader.BaseStream.Position + 3, SeekOrigin.Begin);
        }

        /******************** Read Image File *************************/
        public void readMemoryImage(BinaryReader reader)
        {
            // The first three bytes pick the layout; types 52 and 10 are handled entirely by their
            // own readers and return early.
            format = reader.ReadByte();
            toolType = reader.ReadByte();
            revision = reader.ReadByte();

            if (toolType == 52)
            {
                readAltMemoryImage(reader);
                return;
            }

            if (toolType == 10)   // New EHS
            {
                emsFlag = true;
                readMemoryImageEMS(reader);
                return;
            }

            emsFlag = false;

            // Tool type 17 images are read by MemDataU in numbered sections from the file start:
            // section 0 once, section 1 origRevision times, section 2 for the software revision
            // and section 3 twice.
            if (toolType == 17)
            {
                ficFlag = true;
                MemDataU tool = new MemDataU(dataFileType);

                reader.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
                tool.read(reader, 0);
                dataFileType = tool.dataFileType;
                origToolType = tool.origToolType;
                int count = tool.origRevision;
                StringBuilder sns = new StringBuilder();
                // Serial numbers are joined with commas, e.g. three reads give A,B,C.
                for (int i = 0; i < count; i++)
                {
                    tool.read(reader, 1);
                    if (i > 0)
                    {
                        sns.Append(",");
                    }

                    sns.Append(tool.gaugeSN);
                }
                gaugeSN = sns.ToString();

                tool.read(reader, 2);
                // A software revision longer than 30 characters is replaced by Unknown.
                if (tool.softRev.Length > 30)
                {
                    softwareRev = "Unknown";
                }
                else
                {
                    softwareRev = tool.softRev;
                }

                for (int i = 0; i < 2; i++)
                {
                    tool.read(reader, 3);

                    if (tool.temp > 1000.0)
                    {
                        calData = new MELDARA.Cal.CalibrationData();
                    }
                }
            }
            else
            {
                readPMROrQMRHeader(reader);
            }

            //********************** Configuration 
            setupDate = Parser.getDTFromRealTime(reader.ReadDouble());
            // The configuration continues from where the header readers left the stream: setup
            // date, calibration revision, calibration block, QMS serial, multipliers and gauge
            // type, the same order createImage writes them in.
            ToolCalibRev = reader.ReadByte();
            calData = new MELDARA.Cal.CalibrationData();
            calData.readElecRev2(reader);
            QMSSN = Parser.readShortString(reader);
            TeMult = reader.ReadDouble();
            PrMult = reader.ReadDouble();

            GType = reader.ReadByte();

            // Jumps to the procedure address found in the header; for QMR it already includes the
            // +5 adjustment.
            reader.BaseStream.Seek(wtProcAddress, SeekOrigin.Begin);
            if (wtProc == null)
            {
                wtProc = new MemWellTestProc();
            }

            if (wtProc2 == null)
            {
                wtProc2 = new MemWellTestProc();
            }

            wtProc.readFromTool(reader, isPMR(), true);
            // wtProc1 refers to the same object as wtProc, so renaming it renames wtProc too.
            wtProc1 = wtProc;
            wtProc1.procName = "Tool - " + gaugeSN;

            if (pmrFlag)
            {   // PMR
                // PMR restart table: every slot is reset, then 4-byte values are read from one
                // byte into the section until the backup procedure begins or 100 entries are read.
                reader.BaseStream.Seek(restartAddressPMR + 1, SeekOrigin.Begin);
                int buwtStart = restartAddressPMR + restartLengthPMR;
                for (int i = 0; i < restarts.Length; i++)
                {
                    restarts[i] = 0xFFFFFFFF;
                }

                for (int i = 0; i < IntegraQMR_Rev0_MaxRestarts; i++)
                {
                    if (reader.BaseStream.Position >= buwtStart)
                    {
                        break;
                    }
                    restarts[i] = Parser.readLowInt(reader, 4);
                }
                wtProc.restarts = restarts;
                backupWellTestProcLength = buwtLength;
            }

            //******************* Backup Well Test Procedure **************
            reader.BaseStream.Seek(buwtProcAddress, SeekOrigin.Begin);

            // Skipped when the backup procedure length is zero; the name below is still set.
            if (backupWellTestProcLength != 0)
            {
                wtProc2.readFromTool(reader, pmrFlag, (backupDataAddress != 0));
            }

            wtProc2.procName = "Tool (BU) - " + gaugeSN;
            // totalSamples comes from the procedure and caps the number of records parseMemoryData
            // reads.
            totalSamples = (uint)wtProc.totalSamples;

            if (!pmrFlag)
            {
                // Non-PMR images above revision 3 carry battery voltage and backup voltage
                // sections after the backup procedure; read errors are ignored and leave the
                // remaining fields as they were.
                if (revision > 3)
                {

                    voltageAddress = buwtProcAddress + backupWellTestProcLength + 2;
                    reader.BaseStream.Seek(voltageAddress, SeekOrigin.Begin);
                    try
                    {
                        voltageDataLength = Parser.readHighInt16(reader);
                        batteryVoltageData = reader.ReadBytes(voltageDataLength);
                        buVoltageAddress = voltageAddress + voltageDataLength + 4;
                        reader.BaseStream.Seek(buVoltageAddress, SeekOrigin.Begin);
                        backupVoltageLength = Parser.readHighInt16(reader);
                        backupBatteryVoltageData = reader.ReadBytes(backupVoltageLength);
                        backupDataAddress = buVoltageAddress + backupVoltageLength + 4;
                    }
                    catch { };
                }
            }

            // Revision 2 images continue right after the backup procedure.
            if (revision == 2)
            {
                reader.BaseStream.Seek(buwtProcAddress + backupWellTestProcLength + 2, SeekOrigin.Begin);
            }

            // *************** Read buckup data

            if (backupDataAddress != 0)
            {
                // The backup test data length comes from a 32-bit field for QMR and from the PMR
                // header for PMR.
                reader.BaseStream.Seek(backupDataAddress, SeekOrigin.Begin);
                if (!pmrFlag)
                {
                    backupTestDataLength = Parser.readHighInt32(reader);
                }
                else
                {
                    backupTestDataLength = backupDataLength;
                }

                backupTestData = reader.ReadBytes(backupTestDataLength);
            }

            // Whatever follows the backup data up to the end of the file is raw memory; its start
            // becomes startingAddress, and parsing runs only when bytes remain.
            startingAddress = (uint)reader.BaseStream.Position;
            rawDataLength = (int)(reader.BaseStream.Length -
                reader.BaseStream.Position);

            if (rawDataLength > 0)
            {
                memoryData = reader.ReadBytes(rawDataLength);
                parseMemoryData();
            }
        }

        /******************* Parse Memory Image ***********************/
        public void parseMemoryData()
        {
            // Converts memoryData into rawData using wtProc for sample counts, rates and restarts,
            // calData for conversion and the header fields. The procedure and the calibration must
            // be loaded before it runs.
            batteryUsage = 0;

            if (tp == 0)
            {
                tp = 1;
            }

            if (startingDate.Year < 1988)    // new tools are created with
            {                            //  1900 for startingDate
                startingDate = DateTime.Now;
            }

            // Restarts must not decrease, and unused 0xFFFFFFFF slots equal each other, so they
            // pass. E.g. {100, 500, 0xFFFFFFFF, …} is valid with 2 restarts counted, while {500,
            // 100, …} stops parsing with no points.
            restarts = wtProc.restarts;
            validRestarts = true;
            int noRestarts = 0;
            long restarted = 0;

            for (int i = 0; i < restarts.Length - 1; i++)
            {
                if (restarts[i] > restarts[i + 1])
                {
                    validRestarts = false;
                    break;
                }

                if (restarts[i] < 0xFFFFFF)
                {
                    noRestarts++;
                }
            }

            // Returning here leaves rawData, totalSamples and the data range as they were before
            // the call.
            if (!validRestarts)
            {
                return;
            }

            int val = 1;
            bool isMain = true;
            // val is 1 and isMain is true, so the main memory and voltage buffers are used.
            byte[] memData = (val != 0) ? memoryData : backupTestData;
            byte[] voltageData = (isMain) ? batteryVoltageData : backupBatteryVoltageData;
            int readVoltages = 0,
                noVoltages = 0;

            if (voltageData != null)
            {
                noVoltages = voltageData.Length;
            }

            // offset defaults to the full buffer length, so without an end marker the data runs to
            // the end.
            int restartNo = 0,
                sec = 0,
                offset = memData.Length;

            // PMR data ends at the first run of four 0xAA bytes, or at a line feed, carriage
            // return and space followed by the text Enter; offset becomes the index where that run
            // starts.
            if (isPMR())
            {
                if (memData.Length > 4)
                {
                    for (int i = 0; i < memData.Length - 4; i++)
                    {
                        byte b1, b2, b3, b4;

                        b1 = memData[i];
                        b2 = memData[i + 1];
                        b3 = memData[i + 2];
                        b4 = memData[i + 3];

                        if (b1 == 0xAA && b2 == 0xAA && b3 == 0xAA && b4 == 0xAA)
                        {
                            offset = i;
                            break;
                        }

                        if (b1 == 10 && b2 == 13 && b3 == 32 && b4 == 'E')
                        {
                            b1 = memData[i + 4];
                            b2 = memData[i + 5];
                            b3 = memData[i + 6];
                            b4 = memData[i + 7];

                            if (b1 == 'n' && b2 == 't' && b3 == 'e' && b4 == 'r')
                            {
                                offset = i;
                                break;
                            }
                        }
                    }
                }
            }

            restartNo = 0;

            // TestNo selects the starting restart: 0 uses restarts[0], 1 keeps restarted at 0, and
            // 3 steps twice to use restarts[2], stopping early if fewer restarts were counted.
            if (TestNo == 0)
            {
                restarted = restarts[restartNo];
            }
            else
            {
                restartNo = 0;

                for (int i = 0; (i < (TestNo - 1)) && (restartNo < noRestarts); i++)
                {
                    restarted = restarts[++restartNo];
                }
            }

            imageStartAdr = (uint)sec;
            dpStartAdr = (uint)sec;
            dpEndAdr = (uint)offset;

            // Non-PMR revision 5 images and PMR multi-test runs advance restartNo and, if it is
            // still under the count, take the entry after that; one byte is then dropped from the
            // end of the range.
            if (!pmrFlag)
            {
                if (revision == 5)
                {
                    if (++restartNo < noRestarts)
                    {
                        restarted = restarts[++restartNo];
                    }

                    dpEndAdr--;
                }
            }
            else
            {
                if (wtProc.multiTestMode)
                {
                    if (++restartNo < noRestarts)
                    {
                        restarted = restarts[++restartNo];
                    }

                    dpEndAdr--;
                }
            }

            // A value at or above 0xFFFFFF, such as an unused slot, means parsing starts at offset
            // 0.
            if (restarted >= 0xFFFFFF)
            {
                restarted = 0;
            }

            // sec is the byte offset of the current record; dpStartAdr is 0 here, so parsing
            // starts at the restart offset and stops before endData.
            sec = (int)dpStartAdr + (int)restarted;
            int endData = (int)dpEndAdr + 1;

            rawData = new GaugeRunMgr();
            rawData.gaugeSN = gaugeSN;
            rawData.dataPointType = GaugePointType.Single;
            rawData.setSavingData(false);

            firstDataPt = 0L;
            lastDataPt = -1L;

            // Times are in hours; timeStep, 1/120 h or 30 s, is added at each restart boundary.
            double timeDelta = (1.0 / 120.0), etHours, sampleRate = 1.0;
            double temp = InvalidDataPt, press = InvalidDataPt,
                   xtemp = InvalidDataPt, xpress = InvalidDataPt,
                   prevTemp = InvalidDataPt, prevPress = InvalidDataPt;

            int samples = 0;

            //**************** Parse Binary Image

            int voltageSeq = 3;
            // adjDataPoints adds one extra sample to the first interval.
            bool addPressureAdjustment = wtProc.adjDataPoints;
            int totalPoints = (int)totalSamples;
            int tempCount = 0;

            int seq = 0;
            double timeStep = (1.0 / 120.0);
            CurrentReq crq = new CurrentReq();

            double secondsInXMsecs = 1.0;

            if (isPMR())
            {
                secondsInXMsecs = 1.0;
                timeDelta = timeStep = (1.0 / 120.0);
            }

            try
            {
                // Runs at most totalSamples + 1 times and only while a full 6-byte record fits
                // before endData.
                while ((totalPoints-- >= 0) && (sec + 5 < endData))
                {
                    // When the current interval is used up, the next of up to 20 intervals is
                    // loaded, skipping those with zero samples. For the first one, timeDelta is
                    // pulled back one sample period so the first point lands at 1/120 h: with a 1
                    // s rate, 1/120 − 1/3600 + 1/3600 = 0.00833 h.
                    while ((samples == 0) && (tempCount < 20))
                    {
                        samples = wtProc.sampleCounts[tempCount];
                        sampleRate = wtProc.sampleRate[tempCount] / secondsInXMsecs;

                        if (tempCount == 0)
                        {
                            timeDelta -= sampleRate / SecPerHr;
                            samples += addPressureAdjustment ? 1 : 0;
                        }
                        tempCount++;
                    }

                    // At a restart offset other than 0 a 1/120 h gap is added, then restartNo
                    // moves ahead until a restart larger than the current one is found or the
                    // count runs out.
                    if (sec >= restarted)
                    {
                        if (sec > 0)
                        {
                            timeDelta += timeStep;
                        }

                        do
                        {
                            if (restartNo < noRestarts)
                            {
                                if (restarts[++restartNo] > restarted)
                                {
                                    restarted = restarts[restartNo];
                                    break;
                                }
                            }
                        } while (restartNo < noRestarts);
                    }

                    if (sec + 5 < endData)
                    {
                        double voltage = InvalidDataPt;

                        // Each record advances time by one sample period, e.g. a 60 s rate adds
                        // 60/3600 = 0.0167 h.
                        timeDelta += sampleRate / SecPerHr;

                        // Each record holds 3 bytes of temperature followed by 3 of pressure.
                        temp = MemGauge.bufGetDoubleNo(sec, 3, false, memData);
                        press = MemGauge.bufGetDoubleNo(sec + 3, 3, false, memData);

                        // Non-PMR raw values are adjusted by gauge type: types 2 and 3 halve the
                        // pressure when the rate exceeds 1 s, and other types replace each
                        // positive value v with 7195000 / v × 10000.
                        if (!isPMR())
                        {
                            if ((GaugeType >= 2) && (GaugeType <= 3))
                            {
                                if (sampleRate > 1.0)
                                {
                                    press = press / 2.0;
                                }
                            }
                            else
                            {
                                if (temp > 0)
                                {
                                    temp = 7195000.0 / temp * 10000.0;
                                }

                                if (press > 0)
                                {
                                    press = 7195000.0 / press * 10000.0;
                                }

                            }
                        }
                        sec += 6;

                        bool RTData = (sec > restarted) ? true : false;

                        // For the last full record, the previous record's values are used instead
                        // when one exists.
                        if (sec + 5 >= endData)
                        {
                            // Data back is final data
                            if (xtemp > InvalidDataPt)
                            {
                                temp = xtemp;
                            }

                            if (xpress > InvalidDataPt)
                            {
                                press = xpress;
                            }
                        }

                        xtemp = temp;
                        xpress = press;

                        // Points past the current restart offset reuse the previous point's raw
                        // values when there are any. Otherwise a voltage is read on the first such
                        // point and every third one after it (1, 4, 7), while stored bytes remain,
                        // converted linearly from the byte.
                        if (RTData && (prevTemp != InvalidDataPt))
                        {
                            temp = prevTemp;
                            press = prevPress;
                        }
                        else if (voltageSeq == 3)
                        {
                            if ((readVoltages < noVoltages) && voltageData != null)
                            {
                                voltage = voltageData[readVoltages++] * 0.01723 - 0.54298;
                            }

                            voltageSeq = 1;
                        }
                        else
                        {
                            voltageSeq++;
                        }

                        etHours = timeDelta;

                        // Calibration converts the raw values, while prevTemp and prevPress keep
                        // the raw values for reuse.
                        double tCalcTe = calData.getCalcTemp(temp);
                        double tCalcPr = calData.getCalcPress(temp, press);

                        prevTemp = temp;
                        prevPress = press;

                        GaugePoint p = new GaugePoint();
                        p.seq = ++seq;
                        p.et = etHours;
                        p.tempFreq = temp;
                        p.pressFreq = press;
                        p.calcPr = tCalcPr;
                        p.calcTe = tCalcTe;

                        if (voltageData != null)
                        {
                            p.lineVolt = voltage;
                        }

                        rawData.addPoint(p);

                        p.et = etHours;
                        lastDataPt++;

                        // Battery usage accumulates per point from the calculated temperature, the
                        // rate and the config gauge type.
                        batteryUsage += crq.calcBatteryUsage(tCalcTe, sampleRate, ToolConfigGaugeType);
                    }
                    samples--;
                }
            }
            catch (Exception ex2)
            {
                // Errors are logged and parsing stops; the points already added stay, and the
                // counts below reflect them.
                Logger.defaultLog.write_item("MemConfig", String.Format("Error Reading Points: {0}", ex2.Message));
            }

            zoomFirst = firstDataPt;
            zoomLast = lastDataPt;
            // totalSamples becomes the number of points actually added, and elapsedTimeFromStart
            // the final time in hours.
            totalSamples = (uint)(lastDataPt + 1);
            elapsedTimeFromStart = timeDelta;
        }



        /******************************** Read File Routines *************************************/

        public void readHeaderFile(BinaryReader reader)
        {
            // Replaces both header arrays with those read from the H file using the
            // MaxExtNoHeaders and MaxExtHeaderLen limits; the accessors then use this file's
            // slots.
            headerDefinition = Parser.readShortStringArray(reader, MaxExtNoHeaders, MaxExtHeaderLen);
            headerText = Parser.readShortStringArray(reader, MaxExtNoHeaders, MaxExtHeaderLen);
        }

        public bool isPMR()
        {
            return pmrFlag;
        }

        public bool isEMS()
        {
            return emsFlag;
        }

        public void parseWellTestProc()
        {
            // Rebuilds wtProc from wellTestProcData, which must be set. PMR restarts come from
            // restartData as 4-byte values from index 1 until fewer than 4 bytes remain, e.g. 9
            // bytes give 2 restarts; QMR restarts come from the procedure itself.
            BinaryReader reader = new BinaryReader(new MemoryStream(wellTestProcData));

            // ****create new object for data
            wtProc = new MemWellTestProc();
            wtProc.readFromTool(reader, isPMR(), true);
            wtProc1 = wtProc;
            totalSamples = (uint)wtProc.totalSamples;

            if (isPMR())
            {
                restarts = new long[IntegraQMR_Rev0_MaxRestarts];
                wtProc1.restarts = restarts;

                for (int i = 0; i < IntegraQMR_Rev0_MaxRestarts; i++)
                {
                    restarts[i] = 0xFFFFFFFF;
                }

                int len = restartData.Length;
                int ptr = 1;

                for (int i = 0; i < IntegraQMR_Rev0_MaxRestarts; i++)
                {
                    if (ptr + 4 > len)
                    {
                        break;
                    }
                    restarts[i] = Parser.readLowInt(restartData, ptr, 4);
                    ptr += 4;
                }
            }
            else // QMR
            {
                restarts = wtProc.restarts;
            }
        }

        public void postToolDownload()
        {
            // Parses the downloaded memory and marks the run source as Download, which saveToDB
            // checks when it links an existing gauge record.
            parseMemoryData();

            if (rawData != null)
            {
                rawData.source = "Download";
            }
        }

        public void readLiquidLevelParams(BinaryReader reader)
        {
            // Reads and discards two bytes, a short string, two doubles and six ints, only to move
            // the reader past this block.
            reader.ReadByte();
            reader.ReadByte();

            Parser.readShortString(reader);
            reader.ReadDouble();
            reader.ReadDouble();

            for (int i = 0; i < 6; i++)
            {
                reader.ReadInt32();
            }
        }

        public void readInfoFile(BinaryReader reader)
        {
            format = reader.ReadByte();
            toolType = reader.ReadByte();
            revision = reader.ReadByte();

            if (toolType == 10)   // New EHS
            {
                readInfoFileEMS(reader);
                return;
            }

            progDate = Parser.readDATiR(reader);
            readDate = Parser.readDATiR(reader);
            startingDate = Parser.readDATiR(reader);
            // Applies the start time to rawData only if points are already loaded.
            setStartTime(startingDate);

            wtProc.readFromFile(reader, isPMR());

            // Revision 2 info files carry only the main procedure.
            if (revision != 2)
            {
                wtProc1.readFromFile(reader, isPMR());
                wtProc2.readFromFile(reader, isPMR());
            }

            bool hasLiquidLevelParams = false;

            // PMR stores 64-bit restarts and always has liquid-level parameters; other tools store
            // 32-bit restarts and have those parameters only for format 4, tool type 9, revision 8
            // or later.
            if (isPMR())
            {
                for (int i = 0; i < IntegraQMR_Rev0_MaxRestarts; i++)
                {
                    restarts[i] = reader.ReadInt64();
                }
                hasLiquidLevelParams = true;
            }
            else
            {
                for (int i = 0; i < IntegraQMR_Rev0_MaxRestarts; i++)
                {
                    restarts[i] = (int)reader.ReadInt32();
                }

                if ((format == 4) && (toolType == 9) && (revision >= 8))
                {
                    hasLiquidLevelParams = true;
                }
            }

            if (hasLiquidLevelParams)
            {
                readLiquidLevelParams(reader);
            }

            if (isPMR())
            {
                softwareRev = Parser.readShortString(reader);
            }

            // Each string replaces the current value only when it is not empty, and the serial
            // must also be under 20 characters.
            string temp = "";
            temp = Parser.readShortString(reader);

            if (temp.Length > 0)
            {
                firmwareID = temp;
            }

            temp = "";
            temp = Parser.readShortString(reader);

            if ((temp.Length > 0) && temp.Length < 20)
            {
                gaugeSN = temp;
            }

            temp = "";
            temp = Parser.readShortString(reader);
            if (temp.Length > 0)
            {
                boardSN = temp;
            }

            if (isPMR() && (revision > 0))
            {
                gain = reader.ReadByte();
            }

            tp = reader.ReadDouble();
            endTime = Parser.getDTFromRealTime(reader.ReadDouble());
            batteryUsage = reader.ReadDouble();

            // The address block differs by tool: PMR lists a restarts address and no data-point or
            // voltage addresses, while the others list data-point bounds, the ending address and
            // voltage addresses.
            if (isPMR())
            {
                startingAddress = reader.ReadUInt32();
                imageStartAdr = reader.ReadUInt32();
                totalSamples = reader.ReadUInt32();
                revIDAddress = reader.ReadInt32();
                firmIDAddress = reader.ReadInt32();
                calibDataAddress = reader.ReadInt32();
                wtProcAddress = reader.ReadInt32();
                restartsAddress = reader.ReadInt32();
                buwtProcAddress = reader.ReadInt32();
            }
            else
            {
                dpStartAdr = reader.ReadUInt32();
                dpEndAdr = reader.ReadUInt32();
                startingAddress = reader.ReadUInt32();
                endingAddress = reader.ReadUInt32();
                imageStartAdr = reader.ReadUInt32();
                totalSamples = reader.ReadUInt32();
                revIDAddress = reader.ReadInt32();
                firmIDAddress = reader.ReadInt32();
                calibDataAddress = reader.ReadInt32();
                wtProcAddress = reader.ReadInt32();
                buwtProcAddress = reader.ReadInt32();
                voltageAddress = reader.ReadInt32();
                buVoltageAddress = reader.ReadInt32();
            }
            backupDataAddress = reader.ReadInt32();
            firstDataPt = reader.ReadInt64();
            lastDataPt = reader.ReadInt64();
            zoomFirst = reader.ReadInt64();
            zoomLast = reader.ReadInt64();
            prtFormat = reader.ReadInt16();
            toolCalibLen = reader.ReadInt16();
            toolConfigLen = reader.ReadInt16();


            TestNo = reader.ReadByte();
            ToolConfigRev = reader.ReadByte();
            ToolCalibRev = reader.ReadByte();
            DataRecordedFlag = reader.ReadByte();

            // These trailing bytes may be missing; a short file leaves the remaining fields
            // unchanged.
            try
            {
                LastInterval = reader.ReadByte();
                RestartAddress = reader.ReadByte();
                MaxRestarts = reader.ReadByte();
                TempRange = reader.ReadByte();
                GaugeType = reader.ReadByte();
                GraphType = reader.ReadByte();
                PrtTimeFormat = reader.ReadByte();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates a fresh calibration and reads it, followed by the same four fields that follow
        /// the calibration block in the memory image.
        /// </summary>
        public void readCalibrationFile(BinaryReader reader)
        {
            // Read all binary values into calData
            calData = new MELDARA.Cal.CalibrationData();
            calData.readBinary(reader);

            QMSSN = Parser.readShortString(reader);
            TeMult = reader.ReadDouble();
            PrMult = reader.ReadDouble();
            GType = reader.ReadByte();
        }

        public void readTestFile(BinaryReader reader)
        {
            // Appends points from the T file to rawData, continuing the sequence after the last
            // point already held; if that last seq is 0 or less, numbering restarts at count + 1.
            GaugePoint p;
            int seq = 1;

            if (rawData == null)
            {
                rawData = new GaugeRunMgr
                {
                    dataPointType = GaugePointType.Single
                };
            }
            else if (rawData.cdata != null && rawData.cdata.Count > 0)
            {
                p = rawData.cdata[rawData.cdata.Count - 1];
                seq = p.seq + 1;

                if (seq <= 0)
                {
                    seq = rawData.cdata.Count + 1;
                }
            }

            // Each record holds five doubles, a line-voltage double except for tool type 10, and
            // two ints. Wall time is startingDate plus et hours, so startingDate must be set
            // first. A short final record throws and ends reading without being added.
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                p = new GaugePoint();
                try
                {
                    p.seq = seq++;
                    p.et = reader.ReadDouble();
                    p.dt = startingDate.Add(TimeSpan.FromHours(p.et));
                    p.pressFreq = reader.ReadDouble();
                    p.tempFreq = reader.ReadDouble();
                    p.calcTe = reader.ReadDouble();
                    p.calcPr = reader.ReadDouble();

                    if (toolType != 10) // do NOT PARSE LINE VOLTAGE FOR EHS
                    {
                        p.lineVolt = reader.ReadDouble();
                    }

                    p.depComIndex = reader.ReadInt32();
                    p.eventLogIndex = reader.ReadInt32();

                    rawData.addPoint(p);
                }
                catch
                {
                    break;
                }
            }
        }

        public void readFiles()
        {
            // The memory image is read first so rawData and pmrFlag exist when the info file
            // applies the start time and picks its layout.
            readFile("M");
            readFile("H");
            readFile("I");
        }

        public void readFile(String fileType)
        {
            string fileName;

            string ft = "";

            if (fileType.Length > 1)
            {
                ft = fileType.Substring(0, 1);
            }
            else
            {
                ft = fileType;
            }

            fileName = path + ft + rootName;

            FileInfo fi = new FileInfo(fileName);

            if (fi.Exists)
            {
                // Open File

                using (FileStream reader = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {

                    BinaryReader r = new BinaryReader(reader);

                    if (ft.Equals("M"))
                    {
                        readMemoryImage(r);
                    }
                    else if (ft.Equals("H"))
                    {
                        readHeaderFile(r);
                    }
                    else if (ft.Equals("I"))
                    {
                        readInfoFile(r);
                    }
                    else if (ft.Equals("C"))
                    {
                        readCalibrationFile(r);
                    }
                    else if (ft.Equals("T"))
                    {
                        readTestFile(r);
                        // After a test file, rawData keeps its path and the start time is applied
                        // again to the whole run.
                        rawData.path = fileName;
                        setStartTime(startingDate);
                    }
                    reader.Close();
                }
            }
        }

        /********************* End Read File Routines *********************************/

        public byte[] createConfig()
        {

            // Writes the config IDs, calibration revision, calibration block, QMS serial,
            // multipliers and gauge type. GetBuffer returns the stream's whole internal buffer,
            // which can be longer than the bytes written.
            MemoryStream memStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memStream);

            writer.Write(ToolConfigID1);
            writer.Write(ToolConfigID2);
            writer.Write(ToolConfigRev);
            writer.Write(ToolCalibRev);
            calData.writeElecRev2(writer);
            Writers.writeString(writer, QMSSN, MemConfig.ems2000Rev0NoBlocks);
            writer.Write(TeMult);
            writer.Write(PrMult);
            writer.Write(GType);

            return memStream.GetBuffer();
        }

        public void createImage()
        {
            // Sizes image from the stored lengths according to toolInternalRevision, held in a
            // local that hides the revision field; revision 0 only allocates the array. E.g.
            // revision 2 with lengths 50, 12, 0x3FFF, 100 and 100 and no test data gives 16655
            // bytes.
            int revision = this.toolInternalRevision;

            if (revision == 0)
            {
                imageLength = calDataLength + wellTestProcLength +
                                 testDataLength;
            }

            if ((revision > 0) && (revision < 4))
            {
                imageLength = 2 + revIDLength + 2 + firmIDLength + 2 +
                                 calDataLength + 2 + wellTestProcLength + 2 +
                                 backupWellTestProcLength + testDataLength;
            }

            if (revision > 3)
            {
                imageLength = 2 + revIDLength + 2 + firmIDLength + 2 +
                                 calDataLength + 2 + wellTestProcLength + 2 +
                                 backupWellTestProcLength + 4 + voltageDataLength +
                                 4 + rawDataLength + 4 +
                                 backupVoltageLength + 4 + backupTestDataLength;
            }

            image = new byte[imageLength];

            BinaryWriter writer = new BinaryWriter(
                new MemoryStream(image));

            // Writes a QMR-style layout: a length-prefixed revision block padded to revIDLength +
            // 2, firmware, calibration with config, then the two procedures. Revisions above 3 add
            // voltage and backup sections with 32-bit lengths before the raw data.
            if (revision > 0)
            {
                Writers.writeHigh16(writer, revIDLength);
                // The single byte written here sits where readPMROrQMRHeader reads TestNo.
                writer.Write((byte)1);

                writer.Write(Parser.getRealTime(DateTime.Now));
                writer.Write(Parser.getRealTime(startingDate));
                writer.Write(tp);

                // Pads the revision block with zeros up to position revIDLength + 2.
                for (int i = (int)writer.BaseStream.Position - 2; i < revIDLength; i++)
                    writer.Write((byte)0);

                Writers.writeHigh16(writer, firmIDLength);
                Writers.writePascalString(writer, firmwareRev, 12);
                Writers.writeHigh16(writer, calDataLength);
                writer.Write(ToolConfigID1);
                writer.Write(ToolConfigID2);
                writer.Write(ToolConfigRev);
                writer.Write(ToolConfigGaugeType);

                if (ToolConfigRev == 1)
                {
                    writer.Write(TempRange);
                    Writers.writePascalString(writer, gaugeSN, MemConfig.MaxExtNoHeaders);
                    Writers.writePascalString(writer, boardSN, MemConfig.MaxExtNoHeaders);
                    Writers.writePascalString(writer, operatorName, MemConfig.MaxExtNoHeaders);
                }
                else
                {
                    Writers.writePascalString(writer, gaugeSN, MemConfig.MaxExtNoHeaders);
                    Writers.writePascalString(writer, operatorName, MemConfig.MaxExtNoHeaders);
                }

                writer.Write(Parser.getRealTime(setupDate));
                writer.Write(ToolCalibRev);

                calData.writeElecRev2(writer);
                Writers.writeString(writer, QMSSN, ems2000Rev0NoBlocks);
                writer.Write(TeMult);
                writer.Write(PrMult);
                writer.Write(GType);
                Writers.writeHigh16(writer, wellTestProcLength);
                writer.Write(wellTestProcData, 0, wellTestProcLength);
                Writers.writeHigh16(writer, backupWellTestProcLength);
                writer.Write(backupWellTestProcData, 0, backupWellTestProcLength);

                if (revision > 3)
                {
                    Writers.writeHigh32(writer, voltageDataLength);
                    writer.Write(batteryVoltageData, 0, voltageDataLength);
                    Writers.writeHigh32(writer, backupVoltageLength);
                    writer.Write(backupBatteryVoltageData, 0, backupVoltageLength);
                    Writers.writeHigh32(writer, backupTestDataLength);
                    writer.Write(backupTestData, 0, backupTestDataLength);
                }
                writer.Write(memoryData, 0, rawDataLength);
            }
        }

        public string getMemoryText()
        {
            // Lists each buffer's length, then dumps each buffer capped at 50000 bytes.
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("Well Test Size: {0}\n", wellTestProcLength);
            sb.AppendFormat("Backup Well Test Size: {0}\n", backupWellTestProcLength);
            sb.AppendFormat("Battery Voltage Data Size: {0}\n", voltageDataLength);
            sb.AppendFormat("Raw Data Size: {0}\n", rawDataLength);
            sb.AppendFormat("Backup Test Data Sze: {0}\n", backupTestDataLength);
            sb.AppendFormat("Backup Voltage Data Sze: {0}\n", backupVoltageLength);

            sb.AppendFormat("\nWell Test\n");
            const int maxData = 50000;
            Writers.writeDump(sb, wellTestProcData, wellTestProcLength < maxData ? wellTestProcLength : maxData);
            sb.AppendFormat("\nBackup Well Test\n");
            Writers.writeDump(sb, backupWellTestProcData, backupWellTestProcLength < maxData ? backupWellTestProcLength : maxData);
            sb.AppendFormat("\nBattery Voltage Data\n");
            Writers.writeDump(sb, batteryVoltageData, voltageDataLength < maxData ? voltageDataLength : maxData);
            sb.AppendFormat("\nRaw Data\n");
            Writers.writeDump(sb, memoryData, rawDataLength < maxData ? rawDataLength : maxData);
            sb.AppendFormat("\nBackup Test Data\n");
            Writers.writeDump(sb, backupTestData, backupTestDataLength < maxData ? backupTestDataLength : maxData);
            sb.AppendFormat("\nBackup Voltage Data\n");
            Writers.writeDump(sb, backupBatteryVoltageData, backupVoltageLength < maxData ? backupVoltageLength : maxData);

            return sb.ToString();
        }

        public void setStartTime(DateTime dt)
        {
            // Does nothing until rawData exists; otherwise endTime is taken from the run after the
            // start time is applied.
            if (rawData != null)
            {
                rawData.setStartTime(dt);
                endTime = rawData.ended;
            }
        }


        /// <summary>
        /// Save battery information to the db.
        /// </summary>
        /// <returns>true if stored</returns>
        public bool updateBatteryData()
        {
            // Returns false only when there is no battery pack; otherwise saves the pack and its
            // usage and returns true.
            bool ret = true;

            if (batteryPack == null)
            {
                return false;
            }

            batteryPack.update();
            batteryPack.updateUsage();

            return ret;
        }

        public void updateHeaderData()
        {
            // Replaces this run's header rows: it deletes all rows for the gaugeRunID, then
            // inserts one row per definition with its index as Seq. Single quotes are doubled
            // inside the values, and any error stops the remaining inserts without being reported.
            if (rawData == null)
            {
                return;
            }

            if (headerDefinition == null)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("Delete from GaugeRunHdr where GaugeRunID = {0}", rawData.gaugeRunID);

            DataConnection gdb = DataConnections.getConnection("CalData");

            gdb.execSQL(sb.ToString(), 30);
            int num = 0;

            try
            {
                for (int i = 0; i < headerDefinition.Length; i++)
                {
                    sb.Remove(0, sb.Length);
                    sb.Append("Insert into GaugeRunHdr ( GaugeRunID, Seq, VarName, VarValue ) ");
                    sb.AppendFormat("Values ({0},{1},'{2}','{3}')", rawData.gaugeRunID, i,
                        (headerDefinition[i] ?? "").Replace("'", "''"),
                        (headerText[i] ?? "").Replace("'", "''"));

                    gdb.insertIdentity(sb.ToString(), "GaugeRunHdrID", ref num);
                }
            }
            catch (Exception)
            {
            }
        }

        public void saveToDB(string path, MemGauge gauge,
                                GaugeStorageMode mode, DateTime startTime,
                                BatteryPack bp, Well well)
        {
            // When path is given, the image is rebuilt and written as MDATA_ followed by serial,
            // run start date and _MT2.MEM, which needs rawData for the date.
            if (path != null)
            {
                createImage();
                FileStream fw = new FileStream(path + String.Format("MDATA_{0}_{1}_MT2.MEM",
                                        gauge.serialNumber, rawData.started.ToString("MM-dd-yy")), FileMode.Create);
                fw.Write(image, 0, image.Length);
                fw.Close();
            }

            // A gauge without an ID is looked up; if no record exists one is created, and a
            // downloaded run whose record is found updates it with the battery serial.
            if (gauge.gaugeID < 0)
            {
                int gaugeID = gauge.getDBID(false);
                if (gaugeID < 0)
                {
                    gauge.getOrCreateGaugeRecord();
                }
                else if (rawData != null && rawData.source.Equals("Download"))
                {
                    gauge.gaugeID = gaugeID;

                    if (bp != null)
                    {
                        gauge.batterySN = bp.serialNumber;
                    }

                    gauge.updateDB(true);
                }
            }

            // MinValue and MaxValue mean no start time was given.
            if (startTime != DateTime.MinValue && startTime != DateTime.MaxValue)
            {
                setStartTime(startTime);
            }

            batteryPack = bp;

            // A battery that differs from the gauge's recorded one updates the gauge record before
            // usage is added for this run's start date, usage and elapsed hours.
            if (batteryPack != null)
            {
                if (!batteryPack.serialNumber.Equals(gauge.batterySN))
                {
                    gauge.updateDB(true);
                }

                batteryPack.addUsage(startingDate, batteryUsage, elapsedTimeFromStart, gauge.toolType);
            }

            // The run is stored before the procedure, so rawData.gaugeRunID is read only after the
            // setSavingData calls.
            rawData.storageMode = mode;

            if (well != null)
            {
                rawData.wellID = well.wellID;
            }

            rawData.gaugeSN = gauge.serialNumber;
            rawData.gaugeID = gauge.gaugeID;
            rawData.storageMode = mode;
            rawData.setTextTypes();
            rawData.setSavingData(true);
            rawData.setSavingData(false);

            /******************** QMR and WELL TEST PROCEDURES **************/

            wtProc.gaugeID = gauge.gaugeID;
            wtProc.gaugeRunID = rawData.gaugeRunID;

            if (wtProc.procName.Length == 0)
            {
                wtProc.procName = String.Format("Test {0}", gauge.serialNumber);
            }

            wtProc.updateDB();

            /************************ CALIBRATION DATA ***********************/
            calData.gaugeID = gauge.gaugeID;
            calData.gaugeSN = gauge.serialNumber;

            // The calibration is attached to the first sensor when the gauge has sensors;
            // otherwise sensorID is set to -1.
            if ((gauge.sensors != null) & (gauge.sensors.Count > 0))
            {
                gauge.sensors[0].calibration = calData;
                calData.sensorID = gauge.sensors[0].sensorID;
                gauge.sensors[0].updateCalibration();
            }
            else
            {
                calData.sensorID = -1;
            }


            /********************** End Calibration Data *************************/

            /*********************** Battery Volatage Info ***********************/
            updateBatteryData();

            /******************** Header and other Information ******************/
            updateHeaderData();
        }

        public MemGauge createGauge(BatteryPack bp)
        {
            MemGauge tool = new MemGauge();

            copyToGauge(tool, bp);
            return tool;
        }

        public void copyToGauge(MemGauge gauge, BatteryPack bp)
        {
            // Fills the gauge's identity fields from the loaded data and rebuilds its sensors from
            // the transducer and board serials; calData must be loaded for the calibration date.
            gauge.serialNumber = gaugeSN;
            gauge.Model = GaugeTypes.getMemToolsModel(toolType);
            gauge.calibrated = Parser.getShortDate(this.calData.DateCalib);
            gauge.splitFirmwareID(firmwareRev);
            gauge.sensor = XDucerSN;
            gauge.memToolsType = toolType;

            if (bp != null)
            {
                gauge.batterySN = bp.serialNumber;
            }

            //****** Clear Sensors *********//
            gauge.sensors.Clear();
            gauge.createSensors(XDucerSN, boardSN);
        }

        public void copyFromGauge(MemGauge tool)
        {
            // Takes the config fields from a gauge; setting GaugeNumberHdr creates the default
            // headers if none exist yet.
            ToolConfigID1 = tool.toolConfigID1;
            ToolConfigID2 = tool.toolConfigID2;
            ToolConfigRev = tool.toolConfigRev;
            ToolConfigGaugeType = tool.toolConfigGaugeType;

            gaugeSN = tool.toolConfigGaugeSN;
            operatorName = tool.toolConfigBoardOperator;
            setupDate = Parser.getDTFromRealTime(tool.toolConfigSetupDate);
            TempRange = tool.toolConfigTempRange;
            boardSN = tool.toolConfigBoardSN;
            XDucerSN = tool.toolConfigXDucerSN;

            GaugeNumberHdr = gaugeSN;
        }

        /*
         * Create a GaugeDataManager object to manage data
         */
        public GaugeDataManager getDataManager()
        {
            // Built once and cached, so later reassignment of rawData or calData does not change
            // the objects it holds. Its gauge gets sensors built from gaugeSN, and the first
            // sensor gets calData.
            if (dataManager == null)
            {
                GaugeDataManager dman = new GaugeDataManager();


                dman.firstLoadedCalibration = calData;
                dman.gaugeRuns = new List<GaugeRunMgr>();
                dman.gaugeRuns.Add(rawData);



                dman.combinedRun = rawData;
                dman.gauge = new MemGauge();
                dman.gauge.serialNumber = gaugeSN;
                dman.gauge.gaugeRunMgr = rawData;
                dman.gauge.calibrated = calData.calDate;
                dman.gauge.firmwareRev = firmwareRev;
                dman.gauge.createSensors(gaugeSN, "");
                dman.gauge.sensors[0].calibration = calData;

                dataManager = dman;
            }

            return dataManager;
        }
    }
}
