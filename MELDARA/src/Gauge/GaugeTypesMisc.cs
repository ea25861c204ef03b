using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MELDARA.Common;

namespace MELDARA.Gauge
{
    /// <summary>
    /// Configuration image read from a gauge.
    /// </summary>
    public class GaugeImage
    {
        public string serialNumber = "";
        public string model = "";
        public byte[] config;
    }

    /// <summary>
    /// Bench test limits of an accuracy spec.
    /// </summary>
    [Serializable]
    public class BenchTestSpec
    {
    }

    /// <summary>
    /// ESP header channel slots, the ESPConfig channel numbers.
    /// </summary>
    public class ChannelOutputTypes
    {
        public enum Type
        {
            Xtal = 0, IntakePressure, IntakeTemp, DischargePressure, DischargeTemp, MotorTemp, VibX, Flow,
            WaterCut, LineVoltage, VibY, GroundLeakage, VibZ
        }
    }

    /// <summary>
    /// Inclusive range of register numbers.
    /// </summary>
    public class IntRange
    {
        public int Min { get; set; }
        public int Max { get; set; }

        public IntRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public bool IsOverlapping(IntRange r)
        {
            return Min <= r.Max && r.Min <= Max;
        }
    }

    /// <summary>
    /// Accuracy spec of a group of gauge models: a row of the GaugeAccuracy table of CalData.
    /// Gauges, AuditTemps and AuditPressPoints are comma separated lists.
    /// </summary>
    public class GaugeAccuracy
    {
        public int gaugeAccuracyID;
        public string name = "", modelType = "", gauges = "", auditTemps = "", auditPressPoints = "";
        public double minPressure, maxPressure;
        public bool curveFit, hysteresisTest, repeatTest, customerCertificate, sendCalData;
        public double maxCFPressError, maxHysteresisError, maxRepeatError, maxOverallPressError, maxCFTempError;
        public double maxAuditPressError, maxAuditTempError;
        public int curveFitIndex;
        public BenchTestSpec benchTestSpec;

        static string[] items(string list)
        {
            return (list ?? "").Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static List<double> numbers(string list)
        {
            List<double> v = new List<double>();
            double d;
            foreach (string s in items(list))
            {
                if (double.TryParse(s.Trim(), out d))
                    v.Add(d);
            }
            return v;
        }

        public bool matchesModel(string model)
        {
            foreach (string g in items(gauges))
            {
                if (g.Trim().Equals(model ?? "", StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when pressure lies in MinPressure..MaxPressure; a MaxPressure of 0 has no top.
        /// </summary>
        public bool matchesPressure(double pressure)
        {
            return pressure >= minPressure && (maxPressure <= 0 || pressure <= maxPressure);
        }

        public double getMinAuditTemp()
        {
            List<double> t = numbers(auditTemps);
            return t.Count > 0 ? t.Min() : 0;
        }

        public double[] getAuditPressPoints()
        {
            return numbers(auditPressPoints).ToArray();
        }

        /// <summary>
        /// Curve fit model index; 2 (the default of the built-in specs) when not set.
        /// </summary>
        public int getModelIndex()
        {
            return curveFitIndex > 0 ? curveFitIndex : 2;
        }

        /// <summary>
        /// Records matching where (an SQL condition, empty for all).
        /// </summary>
        public static List<GaugeAccuracy> getListWhere(string where)
        {
            List<GaugeAccuracy> list = new List<GaugeAccuracy>();
            DataConnection dc = DataConnections.getConnection("CalData");
            if (dc == null)
                return list;
            string sql = "Select GaugeAccuracyID,Name,ModelType,Gauges,MinPressure,MaxPressure,CurveFit,HysteresisTest,RepeatTest,"
                + "MaxCFPressError,MaxHysteresisError,MaxRepeatError,MaxOverallPressError,MaxCFTempError,AuditTemps,AuditPressPoints,"
                + "MaxAuditPressError,MaxAuditTempError,CustomerCertificate,SendCalData,CurveFitIndex from GaugeAccuracy";
            if (!string.IsNullOrWhiteSpace(where))
                sql += " where " + where;
            DCDataSet rs = dc.openCursor(sql);
            while (rs.Read())
            {
                GaugeAccuracy a = new GaugeAccuracy();
                int i = 0;
                a.gaugeAccuracyID = rs.GetInt32(i++); a.name = rs.GetStringTrimmed(i++); a.modelType = rs.GetStringTrimmed(i++);
                a.gauges = rs.GetStringTrimmed(i++); a.minPressure = rs.GetDouble(i++); a.maxPressure = rs.GetDouble(i++);
                a.curveFit = rs.GetBooleanChar(i++); a.hysteresisTest = rs.GetBooleanChar(i++); a.repeatTest = rs.GetBooleanChar(i++);
                a.maxCFPressError = rs.GetDouble(i++); a.maxHysteresisError = rs.GetDouble(i++); a.maxRepeatError = rs.GetDouble(i++);
                a.maxOverallPressError = rs.GetDouble(i++); a.maxCFTempError = rs.GetDouble(i++);
                a.auditTemps = rs.GetStringTrimmed(i++); a.auditPressPoints = rs.GetStringTrimmed(i++);
                a.maxAuditPressError = rs.GetDouble(i++); a.maxAuditTempError = rs.GetDouble(i++);
                a.customerCertificate = rs.GetBooleanChar(i++); a.sendCalData = rs.GetBooleanChar(i++); a.curveFitIndex = rs.GetInt32(i++);
                list.Add(a);
            }
            rs.Close();
            return list;
        }
    }

    /// <summary>
    /// Names of the Scout setting codes; the index is the code.
    /// </summary>
    public class ScoutUnits
    {
        public static readonly string[] mapType = new string[] { "Almag", "Austenite", "Non-Magnetic" };
        public static readonly string[] modbusBaud = SpsUnits.modbusBaud;

        /// <summary>
        /// Index of value in list, 255 when absent.
        /// </summary>
        public static byte GetByteIndex(string[] list, string value)
        {
            int i = Array.IndexOf(list, value);
            return (byte)(i < 0 ? 255 : i);
        }
    }

    /// <summary>
    /// Scout control block: the first 1024-byte block of a map file (revision bytes included),
    /// kept as read and written back unchanged.
    /// </summary>
    public struct ScoutControlStruct
    {
        const int blockSize = 1024;
        public byte[] data;

        public void read(BinaryReader reader, byte rev)
        {
            reader.BaseStream.Seek(0, SeekOrigin.Begin);
            data = reader.ReadBytes(blockSize);
        }

        public void write(BinaryWriter writer, byte rev)
        {
            if (data != null)
                writer.Write(data, 0, Math.Min(data.Length, blockSize - (int)writer.BaseStream.Position));
        }
    }

    /// <summary>
    /// A header packet of a Scout map file and the data packets joined to it. A packet fills the
    /// rest of its 1024-byte block: a header holds its start date (Parser.readDATiR) and elapsed
    /// seconds (UInt32); data packet bodies are kept raw.
    /// </summary>
    public class ScoutDataHeader
    {
        const int blockSize = 1024;
        public byte headerID;
        public DateTime startDate, dataStart;
        public double elapsedTime, prevHeaderElapsedTime;
        public List<byte[]> packets = new List<byte[]>();

        static byte[] restOfBlock(BinaryReader reader)
        {
            long pos = reader.BaseStream.Position;
            int len = (int)(blockSize - pos % blockSize) % blockSize;
            return reader.ReadBytes(len);
        }

        public void read(BinaryReader reader, byte type, byte id)
        {
            headerID = id;
            try
            {
                startDate = Parser.readDATiR(reader);
            }
            catch (ArgumentOutOfRangeException)
            {
                startDate = DateTime.MinValue;
            }
            elapsedTime = reader.ReadUInt32();
            restOfBlock(reader);
        }

        /// <summary>
        /// Keeps a data or status packet (types 3, 4, 5 and 7); false for any other type.
        /// </summary>
        public bool readDataPacket(BinaryReader reader, byte type)
        {
            if (type != 3 && type != 4 && type != 5 && type != 7)
                return false;
            packets.Add(restOfBlock(reader));
            return true;
        }
    }

    /// <summary>
    /// XTQ gauges are read by the surface system, not through a port protocol of their own: the
    /// info read only marks the tool as shown.
    /// </summary>
    public class XTQGaugeIO : BaseGaugeIO
    {
        public XTQGaugeIO(GaugeStorageMode mode, SerialCommPort port)
            : base("XTQ", mode, port)
        {
            tool = new XTQGauge();
            tool.ToolIO = this;
        }

        public override void readTool()
        {
            hasShowData = true;
            readingMode = GaugeReadingMode.Done;
            resetFlag = false;
        }
    }
}

namespace MELDARA.Comm
{
}

namespace DBData
{
}
