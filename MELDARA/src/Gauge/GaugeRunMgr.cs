using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MELDARA.Common;

namespace MELDARA.Gauge
{
    /// <summary>
    /// A run header: one row of the GaugeRun table of CalData.
    /// </summary>
    public class GaugeRun
    {
        internal static string dbName = "CalData";
        public int gaugeRunID, gaugeID, calBatchDtlID, calDataID, wellID;
        public string gaugeSN = "", gaugeType = "", dataType = "", pointType = "", source = "", tempSrc = "", path = "";
        public DateTime started = DateTime.MinValue, ended = DateTime.MinValue;
        public int pointCount;

        internal const string dbColumns = "GaugeRunID,GaugeID,GaugeSN,GaugeType,CalBatchDtlID,CalDataID,WellID,Started,Ended,"
            + "DataType,PointType,Source,TempSrc,Path,PointCount";

        internal void readDB(DCDataSet rs)
        {
            gaugeRunID = rs.GetInt32(0); gaugeID = rs.GetInt32(1); gaugeSN = rs.GetStringTrimmed(2); gaugeType = rs.GetStringTrimmed(3);
            calBatchDtlID = rs.GetInt32(4); calDataID = rs.GetInt32(5); wellID = rs.GetInt32(6);
            started = rs.GetDateTime(7); ended = rs.GetDateTime(8); dataType = rs.GetStringTrimmed(9); pointType = rs.GetStringTrimmed(10);
            source = rs.GetStringTrimmed(11); tempSrc = rs.GetStringTrimmed(12); path = rs.GetStringTrimmed(13); pointCount = rs.GetInt32(14);
        }

        /// <summary>
        /// Inserts the row (setting gaugeRunID) or updates it.
        /// </summary>
        public bool updateRun()
        {
            List<object> v = new List<object> { gaugeID, gaugeSN, gaugeType, calBatchDtlID, calDataID, wellID, started, ended,
                dataType, pointType, source, tempSrc, path, pointCount };
            string cols = dbColumns.Substring(dbColumns.IndexOf(',') + 1);
            if (gaugeRunID <= 0)
            {
                gaugeRunID = BaseGauge.dbInsert(dbName, string.Format("Insert into GaugeRun ({0}) values ({1}?)", cols,
                    new StringBuilder().Insert(0, "?,", v.Count - 1)), v.ToArray());
                return gaugeRunID > 0;
            }
            v.Add(gaugeRunID);
            return BaseGauge.dbExec(dbName, "Update GaugeRun set " + cols.Replace(",", "=?,") + "=? where GaugeRunID=?", v.ToArray()) >= 0;
        }
    }

    public class GaugeEvent
    {
        public int runidx;
        public int seq;
    }

    /// <summary>
    /// A run with its points. Points keep min/max, get seq and elapsed hours as they are added,
    /// and while saving go to the export text file and, in a database mode with CalData present,
    /// to GaugeCombinedPt.
    /// </summary>
    public class GaugeRunMgr : GaugeRun
    {
        public enum DataFilterTypes { None }

        /// <summary>
        /// Folder for export files when no file was named (DataWorks sets its data folder).
        /// </summary>
        public static string exportPath = "";

        public List<GaugePoint> cdata = new List<GaugePoint>();
        public GaugePoint minPoint = new GaugePoint(), maxPoint = new GaugePoint();
        public GaugePoint lastCombinedPoint;
        public List<GaugeEvent> events = new List<GaugeEvent>();
        public List<string> serialNumbers = new List<string>();
        public List<GaugeFeature> EnabledFeatures = new List<GaugeFeature>();
        public Dictionary<string, string> FeatureUnits = new Dictionary<string, string>();
        public List<string> HighSpeedChans = new List<string>();
        public GaugeStorageMode storageMode = GaugeStorageMode.SQLTable;
        public GaugePointType dataPointType = GaugePointType.Combined;
        public bool saveToDB, usesDischarge, usesVibration, hasVibration;
        public string tempUnits = "", pressUnits = "", dischTempUnits = "", dischPressUnits = "", motorRTDTempUnits = "";
        public string firmWare = "", program = "", exportFile = "", dataFile = "";
        public double storageRate, storageRetention, ambientPressOffset;
        public double maxPressure;      // highest calculated pressure; 0 for frequency-only runs
        public string storageSelection = "";
        public StreamWriter writer;
        int nextSeq;
        int savedCount;     // points of cdata already written while saving

        public GaugeRunMgr()
        {
            minPoint.initMin();
            maxPoint.initMax();
        }

        #region points
        /// <summary>
        /// Appends p: seq is the next number from 0, an unset elapsed time is counted in hours from
        /// the first point, min/max are widened and the point becomes the last one. While saving it
        /// is written at once.
        /// </summary>
        public void addPoint(GaugePoint p)
        {
            p.seq = nextSeq++;
            if (p.et == 0 && cdata.Count > 0 && p.dt != DateTime.MinValue && cdata[0].dt != DateTime.MinValue)
                p.et = p.dt.Subtract(cdata[0].dt).TotalHours;
            cdata.Add(p);
            minPoint.copyMin(p);
            maxPoint.copyMax(p);
            lastCombinedPoint = p;
            pointCount = cdata.Count;
            if (p.calcPr > maxPressure)
                maxPressure = p.calcPr;
            if (saveToDB)
                writePending();
        }

        /// <summary>
        /// Appends the points of another run (for combining); they keep their seq.
        /// </summary>
        public void addRun(GaugeRunMgr run)
        {
            foreach (GaugePoint p in run.cdata)
            {
                cdata.Add(p);
                minPoint.copyMin(p);
                maxPoint.copyMax(p);
                lastCombinedPoint = p;
            }
            foreach (string sn in run.serialNumbers)
            {
                if (!serialNumbers.Contains(sn))
                    serialNumbers.Add(sn);
            }
            events.AddRange(run.events);
            usesDischarge |= run.usesDischarge;
            usesVibration |= run.usesVibration;
            if (string.IsNullOrEmpty(gaugeSN)) gaugeSN = run.gaugeSN;
            if (string.IsNullOrEmpty(gaugeType)) gaugeType = run.gaugeType;
            if (string.IsNullOrEmpty(dataType)) dataType = run.dataType;
            pointCount = cdata.Count;
        }

        /// <summary>
        /// After the points were cleared: numbering restarts at 0 and min/max are reset.
        /// </summary>
        public void resetSequence()
        {
            nextSeq = 0;
            savedCount = cdata.Count;
            minPoint.initMin();
            maxPoint.initMax();
            lastCombinedPoint = cdata.Count > 0 ? cdata[cdata.Count - 1] : null;
        }

        public bool hasPoints()
        {
            return cdata != null && cdata.Count > 0;
        }

        public int getPointCount()
        {
            return cdata == null ? 0 : cdata.Count;
        }

        public List<GaugePoint> getCombinedPoints()
        {
            return cdata;
        }

        public GaugePoint getLastCombinedPoint()
        {
            return lastCombinedPoint;
        }

        public bool isAuditData()
        {
            return dataType == "A" || dataPointType == GaugePointType.AUDIT;
        }

        public bool isCalData()
        {
            return dataType == "C";
        }

        public bool hasDischTempFreq()
        {
            return cdata != null && cdata.Exists(p => p.dischTempFreq != 0);
        }

        /// <summary>
        /// Index from start on of the point numbered seq, -1 when there is none.
        /// </summary>
        public int getPointIndex(int runidx, int seq, int start)
        {
            for (int i = Math.Max(start, 0); i < cdata.Count; i++)
            {
                if (cdata[i].seq == seq)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// First point at or after dt, null when the run ends before.
        /// </summary>
        public GaugePoint getNextCombinedPoint(DateTime dt)
        {
            return cdata.Find(p => p.dt >= dt);
        }

        /// <summary>
        /// Point between start and end whose system values are set (temperature only when temp is
        /// not 0) and closest to temp and press; gp when none qualifies.
        /// </summary>
        public GaugePoint getNextCombinedPoint(DateTime start, DateTime end, GaugePoint gp, double temp, double press)
        {
            GaugePoint best = null;
            double bestDiff = double.MaxValue;
            foreach (GaugePoint p in cdata)
            {
                if (p.dt < start || p.dt > end || p.extPress == 0 || (temp != 0 && p.extTemp == 0))
                    continue;
                double diff = Math.Abs(p.extPress - press) + (temp != 0 ? Math.Abs(p.extTemp - temp) : 0);
                if (diff <= bestDiff)
                {
                    best = p;
                    bestDiff = diff;
                }
            }
            return best ?? gp;
        }

        /// <summary>
        /// Copy of gp with the run's ambient pressure offset added to the system pressure.
        /// </summary>
        public GaugePoint getCorrectedPressurePoint(GaugePoint gp)
        {
            if (gp == null)
                return null;
            GaugePoint c = gp.clone();
            c.extPress += ambientPressOffset;
            return c;
        }

        /// <summary>
        /// Adds to the running sums (found, tempFreqSum, rtdSum) the points whose system
        /// temperature in F is within 3 of temp, and sets the averages from the sums.
        /// </summary>
        public void getAverageMotorRTD(double temp, ref int found, ref double tempFreqSum, ref double avgTempFreq,
            ref double rtdSum, ref double avgMotorRTD)
        {
            foreach (GaugePoint p in cdata)
            {
                if (Math.Abs(PhysicalUnits.DegCToF(p.extTemp) - temp) <= 3)
                {
                    found++;
                    tempFreqSum += p.tempFreq;
                    rtdSum += p.motorRTDOhms;
                }
            }
            if (found > 0)
            {
                avgTempFreq = tempFreqSum / found;
                avgMotorRTD = rtdSum / found;
            }
        }

        /// <summary>
        /// Dates the points from dt on using their elapsed hours (memory downloads carry only
        /// elapsed time).
        /// </summary>
        public void setStartTime(DateTime dt)
        {
            started = dt;
            foreach (GaugePoint p in cdata)
                p.dt = dt.AddHours(p.et);
            ended = cdata.Count > 0 ? cdata[cdata.Count - 1].dt : dt;
        }

        /// <summary>
        /// Moves the run and its points by adj hours.
        /// </summary>
        public void onAdjustRawStartDate(double adj)
        {
            foreach (GaugePoint p in cdata)
                p.dt = p.dt.AddHours(adj);
            started = started.AddHours(adj);
            ended = ended.AddHours(adj);
        }

        /// <summary>
        /// Sets the point type letter from dataPointType: C combined, S single, B burn-in, A audit.
        /// </summary>
        public void setTextTypes()
        {
            pointType = "CSBA".Substring((int)dataPointType, 1);
            if (string.IsNullOrEmpty(dataType))
                dataType = dataPointType == GaugePointType.AUDIT ? "A" : "C";
        }

        public void setStorageOptions(double rate, double retention, string selection)
        {
            storageRate = rate;
            storageRetention = retention;
            storageSelection = selection;
        }
        #endregion

        #region saving
        bool usesDB()
        {
            return storageMode == GaugeStorageMode.SQLTable || storageMode == GaugeStorageMode.DB
                || storageMode == GaugeStorageMode.GAUGES_AND_DATA;
        }

        /// <summary>
        /// Saving on: the export file is opened with its header and, in a database mode with CalData
        /// present, the run row is stored; then every point not yet written is written. Saving off:
        /// pending points are written, the file closed and the run row updated. Returns saveToDB.
        /// </summary>
        public bool setSavingData(bool save)
        {
            if (save && !saveToDB)
            {
                saveToDB = true;
                if (writer == null && !string.IsNullOrEmpty(getExportName()))
                    writeFileHeader(usesDischarge, usesVibration, isCalData());
                if (usesDB() && DataConnections.getConnection(dbName) != null)
                    updateRun();
                savedCount = 0;
                writePending();
            }
            else if (!save && saveToDB)
            {
                writePending();
                saveToDB = false;
                if (writer != null)
                {
                    writer.Close();
                    writer = null;
                }
                if (gaugeRunID > 0)
                {
                    ended = lastCombinedPoint != null ? lastCombinedPoint.dt : ended;
                    updateRun();
                }
            }
            return saveToDB;
        }

        void writePending()
        {
            for (; savedCount < cdata.Count; savedCount++)
            {
                GaugePoint p = cdata[savedCount];
                if (writer != null)
                    writePoint(p);
                if (gaugeRunID > 0 && p.rawDataDtlID <= 0)
                    insertPoint(p);
            }
            if (writer != null)
                writer.Flush();
        }

        /// <summary>
        /// Names the export file when none is set: exportPath\serial_yyyyMMddHHmmss.csv. Gives
        /// dataFile, empty when there is neither a file nor a folder.
        /// </summary>
        public string getExportName()
        {
            if (string.IsNullOrEmpty(exportFile) && !string.IsNullOrEmpty(exportPath))
                exportFile = Path.Combine(exportPath, string.Format("{0}_{1:yyyyMMddHHmmss}.csv", gaugeSN,
                    started == DateTime.MinValue ? DateTime.Now : started));
            dataFile = exportFile ?? "";
            return dataFile;
        }

        /// <summary>
        /// Columns after date, time, serial and system pressure and temperature: the enabled
        /// features that have a text column, or else inlet temperature and pressure plus
        /// discharge and vibration when used.
        /// </summary>
        List<GaugeFeature> exportColumns(bool usesDisch, bool usesVib)
        {
            List<GaugeFeature> cols = new List<GaugeFeature>();
            foreach (GaugeFeature f in EnabledFeatures)
            {
                GaugeFeature c = columnFeature(f);
                if (BaseGauge.featureColumns.ContainsKey(c) && !cols.Contains(c))
                    cols.Add(c);
            }
            if (cols.Count == 0)
            {
                cols.Add(GaugeFeature.ITemp);
                cols.Add(GaugeFeature.IPress);
                if (usesDisch) { cols.Add(GaugeFeature.DTemp); cols.Add(GaugeFeature.DPress); }
                if (usesVib) { cols.Add(GaugeFeature.VibX); cols.Add(GaugeFeature.VibY); }
            }
            return cols;
        }

        static GaugeFeature columnFeature(GaugeFeature f)
        {
            switch (f)
            {
                case GaugeFeature.ITempFreq: return GaugeFeature.ITemp;
                case GaugeFeature.IPressFreq: return GaugeFeature.IPress;
                case GaugeFeature.DTempFreq: return GaugeFeature.DTemp;
                case GaugeFeature.DPressFreq: return GaugeFeature.DPress;
                default: return f;
            }
        }

        static readonly Dictionary<string, GaugeFeature> hsCodes = new Dictionary<string, GaugeFeature> {
            { "IT", GaugeFeature.ITemp }, { "IP", GaugeFeature.IPress }, { "DP", GaugeFeature.DPress }, { "DT", GaugeFeature.DTemp },
            { "VX", GaugeFeature.VibX }, { "VY", GaugeFeature.VibY }, { "VZ", GaugeFeature.VibZ }, { "WC", GaugeFeature.WaterCut },
            { "LV", GaugeFeature.LineVolt }, { "LA", GaugeFeature.Leakage }, { "MT", GaugeFeature.MotorRTD }, { "WY", GaugeFeature.Wye } };

        /// <summary>
        /// Opens exportFile and writes the header GaugeDataManager.loadTextFile reads back:
        /// "Type: t", "GaugeSN: sn[, sensors]", "Column Heading", the column names (unit in
        /// brackets, "+HS" for high-speed channels), then "Calibration Data" or "Audit Data".
        /// </summary>
        public bool writeFileHeader(bool usesDisch, bool usesVib, bool isCalData)
        {
            if (string.IsNullOrEmpty(getExportName()))
                return false;
            if (writer != null)
                writer.Close();
            writer = new StreamWriter(exportFile, false);
            writer.WriteLine("Type: {0}", gaugeType);
            StringBuilder sb = new StringBuilder("GaugeSN: " + gaugeSN);
            if (serialNumbers.Count > 1)
                sb.Append(", " + string.Join(", ", serialNumbers));
            writer.WriteLine(sb.ToString());
            if (!string.IsNullOrEmpty(firmWare))
                writer.WriteLine("Firmware: {0}", firmWare);
            writer.WriteLine("Column Heading");
            sb = new StringBuilder("Date, Time, GaugeSN, Press, Temp");
            foreach (GaugeFeature f in exportColumns(usesDisch, usesVib))
            {
                sb.Append(", " + BaseGauge.featureColumns[f]);
                string units;
                if (FeatureUnits.TryGetValue(f.ToString(), out units) && units.Length > 0)
                    sb.AppendFormat("({0})", units);
                foreach (KeyValuePair<string, GaugeFeature> hs in hsCodes)
                {
                    if (hs.Value == f && HighSpeedChans.Contains(hs.Key))
                        sb.Append("+HS");
                }
            }
            writer.WriteLine(sb.ToString());
            writer.WriteLine(isCalData ? "Calibration Data" : "Audit Data");
            writer.Flush();
            return true;
        }

        /// <summary>
        /// One row: yyyy-MM-dd, HH:mm:ss.fff, serial, system pressure, system temperature, then
        /// the column values.
        /// </summary>
        void writePoint(GaugePoint p)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0:yyyy-MM-dd}, {0:HH:mm:ss.fff}, {1}, {2}, {3}", p.dt, gaugeSN, p.extPress, p.extTemp);
            GaugeChannel ch = new GaugeChannel();
            foreach (GaugeFeature f in exportColumns(usesDischarge, usesVibration))
            {
                ch.feature = f;
                sb.Append(", " + (f == GaugeFeature.Spare ? p.spare1 : ch.getValue(p)));
            }
            writer.WriteLine(sb.ToString());
        }

        /// <summary>
        /// Writes every point to writer (set by writeFileHeader or by the caller).
        /// </summary>
        public void flushAllPoints()
        {
            if (writer == null)
                return;
            foreach (GaugePoint p in cdata)
                writePoint(p);
            writer.Flush();
        }
        #endregion

        #region database
        void insertPoint(GaugePoint p)
        {
            object[] v = p.dbValues();
            object[] all = new object[v.Length + 1];
            all[0] = gaugeRunID;
            v.CopyTo(all, 1);
            p.rawDataDtlID = BaseGauge.dbInsert(dbName, string.Format("Insert into GaugeCombinedPt (GaugeRunID,{0}) values (?{1})",
                GaugePoint.dbColumns, new StringBuilder().Insert(0, ",?", v.Length)), all);
        }

        /// <summary>
        /// Stores the run row and, when saving, the points not stored yet.
        /// </summary>
        public bool updateDB()
        {
            return saveToDB ? update() : updateRun();
        }

        /// <summary>
        /// Stores the run row and every point not stored yet.
        /// </summary>
        public bool update()
        {
            ended = lastCombinedPoint != null ? lastCombinedPoint.dt : ended;
            if (!updateRun())
                return false;
            foreach (GaugePoint p in cdata)
            {
                if (p.rawDataDtlID <= 0)
                    insertPoint(p);
            }
            savedCount = cdata.Count;
            return true;
        }

        /// <summary>
        /// Finds the stored run of this gauge serial and start time when gaugeRunID is not set.
        /// </summary>
        public void checkDatabase()
        {
            if (gaugeRunID > 0)
                return;
            DCDataSet rs = BaseGauge.dbQuery(dbName, "Select GaugeRunID from GaugeRun where GaugeSN=? and Started=?", gaugeSN, started);
            if (rs == null)
                return;
            if (rs.Read())
                gaugeRunID = rs.GetInt32(0);
            rs.Close();
        }

        /// <summary>
        /// Loads the points of a run that has none: the stored ones, or else those of the run's
        /// text file. Points already in memory are kept.
        /// </summary>
        public void getPoints(DataFilterTypes filter)
        {
            if (hasPoints())
                return;
            cdata = new List<GaugePoint>();
            resetSequence();
            if (gaugeRunID > 0)
                readPoints(-1);
            if (cdata.Count == 0 && !string.IsNullOrEmpty(path) && File.Exists(path))
            {
                string sn = gaugeSN;
                new GaugeDataManager().loadTextFile(this, path);
                if (string.IsNullOrEmpty(gaugeSN))
                    gaugeSN = sn;
            }
        }

        /// <summary>
        /// Adds the stored points newer than the last one loaded.
        /// </summary>
        public void getLatestPoints()
        {
            readPoints(lastCombinedPoint != null ? lastCombinedPoint.seq : -1);
        }

        void readPoints(int afterSeq)
        {
            DCDataSet rs = BaseGauge.dbQuery(dbName, string.Format("Select GaugeCombinedPtID,{0} from GaugeCombinedPt where GaugeRunID=? and Seq>? order by Seq",
                GaugePoint.dbColumns), gaugeRunID, afterSeq);
            if (rs == null)
                return;
            while (rs.Read())
            {
                GaugePoint p = new GaugePoint();
                p.rawDataDtlID = rs.GetInt32(0);
                p.readDB(rs, 1);
                int seq = p.seq;
                addPoint(p);
                p.seq = seq;
                nextSeq = seq + 1;
            }
            rs.Close();
            savedCount = cdata.Count;
        }

        /// <summary>
        /// Runs (without points) matching where, an SQL condition on GaugeRun columns.
        /// </summary>
        public static List<GaugeRunMgr> getListWhere(string where)
        {
            List<GaugeRunMgr> list = new List<GaugeRunMgr>();
            DataConnection dc = DataConnections.getConnection(dbName);
            if (dc == null)
                return list;
            DCDataSet rs = dc.openCursor(string.Format("Select {0} from GaugeRun where {1} order by Started", dbColumns, where));
            while (rs.Read())
            {
                GaugeRunMgr r = new GaugeRunMgr();
                r.readDB(rs);
                list.Add(r);
            }
            rs.Close();
            return list;
        }
        #endregion
    }
}
