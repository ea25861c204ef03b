using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using MELDARA.Common;

namespace MELDARA.Gauge
{
    /// <summary>
    /// Base of every gauge: identity (row of the Gauges table in CalData), sensors, channels and
    /// the current run, whose points the gauge IO adds while reading.
    /// </summary>
    public class BaseGauge
    {
        #region identity
        public int gaugeID = -1;
        public string serialNumber, prevSerialNumber = "", model = "", type = "", comm = "", comType = "";
        public string firmwareRev = "", firmwareDate = "", configDate = "", workOrder = "", batterySN = "";
        public string sensor = "", sensor2 = "", sensor3 = "", partNo = "", toolDate = "", toolInfoText = "";
        public int memToolsType = -1, emsToolsType = -1;
        public DateTime calibrated = DateTime.MinValue;
        public Hashtable variables = new Hashtable();
        public GaugeImage image;

        public string SerialNumber { get { return serialNumber; } set { serialNumber = value; } }
        public string Model { get { return model; } set { model = value; } }
        public string GaugeType { get { return type; } set { type = value; } }
        public string ComType { get { return comType; } set { comType = value; } }
        public string DefaultComm { get { return comm; } set { comm = value; } }
        public string FirmwareRev { get { return firmwareRev; } set { firmwareRev = value; } }
        public string ConfigDate { get { return configDate; } set { configDate = value; } }
        public int MemToolsType { get { return memToolsType; } set { memToolsType = value; } }
        public string Sensor { get { return sensor; } set { sensor = value; } }
        public string Sensor2 { get { return sensor2; } set { sensor2 = value; } }
        public string Sensor3 { get { return sensor3; } set { sensor3 = value; } }
        #endregion

        #region calibration batch and office process
        public int calBatchDtlID, xferDtlID, xferFromDtlID, processID;
        public string calBatchStatus = "", position = "", tempSrc = "", pressSrc = "", comment = "";
        public string processType = "", processPress = "", processTemp = "";
        public bool autoConfig;
        public double ambientPressOffset;
        public string Comment { get { return comment; } set { comment = value; } }
        #endregion

        #region links
        public List<GaugeSensor> sensors;
        public List<GaugeFeature> EnabledChannels;
        public Dictionary<string, string> FeatureUnits;
        public List<string> HighSpeedChannels;
        public GaugeRunMgr gaugeRunMgr;
        public BaseGaugeIO toolIO;
        public GaugeDataManager dataManager;

        public GaugeRunMgr CurrentRunMgr { get { return gaugeRunMgr; } set { gaugeRunMgr = value; } }
        public BaseGaugeIO ToolIO { get { return toolIO; } set { toolIO = value; } }
        #endregion

        static string dbName = "CalData";

        public BaseGauge()
        {
            sensors = new List<GaugeSensor>();
            EnabledChannels = new List<GaugeFeature>();
            FeatureUnits = new Dictionary<string, string>();
            HighSpeedChannels = new List<string>();
        }

        /// <summary>
        /// Copy with its own sensor and channel lists; the run, IO and data manager are shared.
        /// </summary>
        public BaseGauge Clone()
        {
            BaseGauge g = (BaseGauge)MemberwiseClone();
            g.sensors = new List<GaugeSensor>();
            foreach (GaugeSensor s in sensors)
                g.sensors.Add(s.Clone());
            g.EnabledChannels = new List<GaugeFeature>(EnabledChannels);
            g.FeatureUnits = new Dictionary<string, string>(FeatureUnits);
            g.HighSpeedChannels = new List<string>(HighSpeedChannels);
            g.variables = (Hashtable)variables.Clone();
            return g;
        }

        #region channels
        public void addChannel(GaugeFeature feature)
        {
            if (!EnabledChannels.Contains(feature))
                EnabledChannels.Add(feature);
        }

        /// <summary>
        /// Base gauges have exactly the channels added to EnabledChannels.
        /// </summary>
        public virtual bool hasFeature(GaugeFeature feature)
        {
            return EnabledChannels.Contains(feature);
        }

        public virtual void FillEnabledChannels()
        {
            foreach (GaugeFeature f in Enum.GetValues(typeof(GaugeFeature)))
            {
                if (hasFeature(f) && !EnabledChannels.Contains(f))
                    EnabledChannels.Add(f);
            }
        }

        public virtual void FillHighSpeedChannels()
        {
        }

        public virtual string GaugeFeatureUnits(GaugeFeature feature)
        {
            string units;
            return FeatureUnits.TryGetValue(feature.ToString(), out units) ? units : "";
        }

        public virtual string IdentifyModel(GaugePoint point)
        {
            return model;
        }

        /// <summary>
        /// Text file column name of each feature; the names are those GaugeDataManager's column
        /// dictionary reads back (a trailing "." and case do not matter).
        /// </summary>
        public static readonly Dictionary<GaugeFeature, string> featureColumns = new Dictionary<GaugeFeature, string> {
            { GaugeFeature.ITemp, "InletTemp." }, { GaugeFeature.IPress, "InletPress." },
            { GaugeFeature.DTemp, "DischargeTemp" }, { GaugeFeature.DPress, "DischargePress" },
            { GaugeFeature.MotorRTD, "MotorTemp" }, { GaugeFeature.VibX, "VibX" }, { GaugeFeature.VibY, "VibY" },
            { GaugeFeature.VibZ, "VibZ" }, { GaugeFeature.VibT, "VTempFreq" }, { GaugeFeature.WaterCut, "WaterCut" },
            { GaugeFeature.Leakage, "Leakage" }, { GaugeFeature.LineVolt, "LineVolt" }, { GaugeFeature.Wye, "Wye" },
            { GaugeFeature.Spare, "Spare1" } };

        /// <summary>
        /// Feature of a text file column, e.g. "InletPress." gives IPress; unknown names give None.
        /// </summary>
        public GaugeFeature GetGaugeFeatureByColumnName(string name)
        {
            string n = (name ?? "").Replace(".", "").Trim().ToUpper();
            foreach (KeyValuePair<GaugeFeature, string> kv in featureColumns)
            {
                if (kv.Value.Replace(".", "").ToUpper() == n)
                    return kv.Key;
            }
            return GaugeFeature.None;
        }
        #endregion

        #region runs
        /// <summary>
        /// Starts a new current run stamped with this gauge; a run still saving is stopped first.
        /// Saving starts at once when asked or when the mode is a text mode.
        /// </summary>
        public virtual void startRun(GaugeStorageMode mode, GaugePointType dPointType, string datatype, bool saveToDB)
        {
            if (gaugeRunMgr != null && gaugeRunMgr.saveToDB)
                gaugeRunMgr.setSavingData(false);
            GaugeRunMgr run = new GaugeRunMgr();
            run.gaugeID = gaugeID;
            run.gaugeSN = serialNumber;
            run.gaugeType = model;
            run.calBatchDtlID = calBatchDtlID;
            run.storageMode = mode;
            run.dataPointType = dPointType;
            run.dataType = datatype ?? "";
            run.EnabledFeatures = new List<GaugeFeature>(EnabledChannels);
            run.FeatureUnits = new Dictionary<string, string>(FeatureUnits);
            run.HighSpeedChans = new List<string>(HighSpeedChannels);
            run.started = DateTime.Now;
            run.firmWare = firmwareRev;
            foreach (GaugeSensor s in sensors)
                run.serialNumbers.Add(s.sensorName);
            if (dataManager != null && dataManager.gaugeRuns != null)
                dataManager.gaugeRuns.Add(run);
            gaugeRunMgr = run;
            if (saveToDB || mode == GaugeStorageMode.Text || mode == GaugeStorageMode.TEXT)
                run.setSavingData(true);
        }

        /// <summary>
        /// Adds to the current run, starting a plain combined run first when there is none.
        /// </summary>
        public void addPoint(GaugePoint p)
        {
            if (gaugeRunMgr == null)
                startRun(GaugeStorageMode.SQLTable, GaugePointType.Combined, "A", false);
            gaugeRunMgr.addPoint(p);
        }

        /// <summary>
        /// Ends the current run: saving is stopped (pending points written) and the end time set.
        /// The run stays current so its points can still be shown.
        /// </summary>
        public void stopRun()
        {
            if (gaugeRunMgr == null)
                return;
            gaugeRunMgr.setSavingData(false);
            gaugeRunMgr.ended = gaugeRunMgr.lastCombinedPoint != null ? gaugeRunMgr.lastCombinedPoint.dt : DateTime.Now;
        }

        public bool hasPoints()
        {
            return gaugeRunMgr != null && gaugeRunMgr.hasPoints();
        }

        public GaugePoint getLastCombinedPoint()
        {
            return gaugeRunMgr == null ? null : gaugeRunMgr.getLastCombinedPoint();
        }

        /// <summary>
        /// Switches saving of the current run; returns whether it is saving afterwards.
        /// </summary>
        public bool setSavingData(bool save)
        {
            return gaugeRunMgr != null && gaugeRunMgr.setSavingData(save);
        }
        #endregion

        #region sensors
        public void addSensor(GaugeSensor s)
        {
            s.gaugeID = gaugeID;
            s.gaugeSN = serialNumber;
            sensors.Add(s);
        }

        /// <summary>
        /// Adds a sensor unless one with that name is already there.
        /// </summary>
        public void addSensor(string name, string sn)
        {
            foreach (GaugeSensor s in sensors)
            {
                if (s.sensorName == name)
                    return;
            }
            GaugeSensor gs = new GaugeSensor();
            gs.sensorName = name;
            gs.sensorSN = sn;
            addSensor(gs);
        }

        /// <summary>
        /// Replaces the sensors with one named name (its serial too), on the board pcbSN.
        /// </summary>
        public void createSensors(string name, string pcbSN)
        {
            sensors = new List<GaugeSensor>();
            GaugeSensor gs = new GaugeSensor();
            gs.sensorName = gs.sensorSN = name ?? "";
            gs.pCB_SN = pcbSN ?? "";
            addSensor(gs);
        }

        /// <summary>
        /// Sensor matching name by name or serial; gaugeSN, when given, must be this gauge's or
        /// the sensor's gauge serial.
        /// </summary>
        public GaugeSensor findSensor(string gaugeSN, string name)
        {
            foreach (GaugeSensor s in sensors)
            {
                if ((string.IsNullOrEmpty(gaugeSN) || gaugeSN == serialNumber || gaugeSN == s.gaugeSN)
                    && (s.sensorName == name || s.sensorSN == name))
                    return s;
            }
            return null;
        }

        /// <summary>
        /// Loads the stored sensors of gaugeID; a gauge with no stored sensors keeps its own.
        /// </summary>
        public void getSensors()
        {
            if (gaugeID <= 0)
                return;
            List<GaugeSensor> list = GaugeSensor.getListWhere(string.Format("GaugeID={0}", gaugeID));
            if (list.Count > 0)
                sensors = list;
        }

        public bool hasCalibration()
        {
            return sensors.Count > 0 && sensors[0].calibration != null;
        }

        public void getCalibrations()
        {
            foreach (GaugeSensor s in sensors)
                s.getCalibration();
        }
        #endregion

        /// <summary>
        /// Numeric part of the firmware revision, e.g. "V2.10b" gives 2.1; none gives 0.
        /// </summary>
        public double getFirmwareVal()
        {
            Match m = Regex.Match(firmwareRev ?? "", @"\d+(\.\d+)?");
            double v;
            return m.Success && double.TryParse(m.Value, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out v) ? v : 0;
        }

        /// <summary>
        /// Pressure range from processPress, "5K" being 5000; an unreadable value gives 0.
        /// </summary>
        public double getProcessPressure()
        {
            string s = (processPress ?? "").Trim().ToUpper();
            double mult = s.EndsWith("K") ? 1000 : 1;
            double v;
            return double.TryParse(s.TrimEnd('K'), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out v) ? v * mult : 0;
        }

        #region database
        /// <summary>
        /// Command on a new open connection of the named database. Values are passed as
        /// parameters in place of the ? markers of sql (named @pN for SQL Server); null and
        /// DateTime.MinValue or MaxValue go in as NULL.
        /// </summary>
        internal static DbCommand dbCommand(string db, string sql, object[] values)
        {
            DataConnection dc = DataConnections.getConnection(db);
            if (dc == null)
                return null;
            DbCommand cmd = dc.getNewConnector("");
            bool named = cmd is System.Data.SqlClient.SqlCommand;
            StringBuilder sb = new StringBuilder();
            int n = 0;
            foreach (char c in sql)
            {
                if (c != '?')
                {
                    sb.Append(c);
                    continue;
                }
                DbParameter p = cmd.CreateParameter();
                p.ParameterName = "@p" + n;
                object v = values[n];
                if (v is DateTime && ((DateTime)v == DateTime.MinValue || (DateTime)v == DateTime.MaxValue)) v = null;
                p.Value = v is char ? v.ToString() : v ?? DBNull.Value;
                cmd.Parameters.Add(p);
                sb.Append(named ? p.ParameterName : "?");
                n++;
            }
            cmd.CommandText = sb.ToString();
            return cmd;
        }

        /// <summary>
        /// Runs an update or delete; gives the rows changed, or -1 on failure (logged).
        /// </summary>
        internal static int dbExec(string db, string sql, params object[] values)
        {
            DbCommand cmd = null;
            try
            {
                cmd = dbCommand(db, sql, values);
                return cmd == null ? -1 : cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.defaultLog.write_item("SQL EX:", string.Format(" Msg={0}\r\nSQL={1}", e.Message, sql));
                return -1;
            }
            finally
            {
                if (cmd != null)
                    cmd.Connection.Close();
            }
        }

        /// <summary>
        /// Runs an insert and gives the new identity, or -1 on failure (logged).
        /// </summary>
        internal static int dbInsert(string db, string sql, params object[] values)
        {
            DbCommand cmd = null;
            try
            {
                cmd = dbCommand(db, sql, values);
                if (cmd == null)
                    return -1;
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                cmd.CommandText = "Select @@IDENTITY";
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (Exception e)
            {
                Logger.defaultLog.write_item("SQL Insert Identity Error: ", string.Format(" Msg={0}\r\nSQL={1}", e.Message, sql));
                return -1;
            }
            finally
            {
                if (cmd != null)
                    cmd.Connection.Close();
            }
        }

        /// <summary>
        /// Opens a query; closing the result closes its connection. Null without the database.
        /// </summary>
        internal static DCDataSet dbQuery(string db, string sql, params object[] values)
        {
            DbCommand cmd = dbCommand(db, sql, values);
            return cmd == null ? null : new DCDataSet(cmd.ExecuteReader(CommandBehavior.CloseConnection));
        }

        static object dateOrNull(string s)
        {
            DateTime d;
            return DateTime.TryParse(s, out d) ? (object)d : DBNull.Value;
        }

        /// <summary>
        /// Stores the Gauges row (inserted when gaugeID is not set); with sensors true the sensors
        /// are stamped with the gauge and stored too.
        /// </summary>
        public bool updateDB(bool sensorsToo)
        {
            object[] v = { model, serialNumber, type, memToolsType, sensor, sensor2, sensor3, firmwareRev,
                dateOrNull(configDate), workOrder, firmwareDate, batterySN, gaugeID };
            bool ok;
            if (gaugeID <= 0)
            {
                Array.Resize(ref v, v.Length - 1);
                gaugeID = dbInsert(dbName, "Insert into Gauges (Model,GaugeSN,GaugeType,MemToolsType,Sensor,Sensor2,Sensor3,Firmware,"
                    + "ConfigDate,WorkOrder,FirmwareDate,BatterySN) values (?,?,?,?,?,?,?,?,?,?,?,?)", v);
                ok = gaugeID > 0;
            }
            else
            {
                ok = dbExec(dbName, "Update Gauges set Model=?,GaugeSN=?,GaugeType=?,MemToolsType=?,Sensor=?,Sensor2=?,Sensor3=?,"
                    + "Firmware=?,ConfigDate=?,WorkOrder=?,FirmwareDate=?,BatterySN=? where GaugeID=?", v) >= 0;
            }
            if (ok && sensorsToo)
            {
                foreach (GaugeSensor s in sensors)
                {
                    s.gaugeID = gaugeID;
                    s.gaugeSN = serialNumber;
                    s.update();
                }
            }
            return ok;
        }

        /// <summary>
        /// GaugeID stored for this serial number (the newest when several); with create true a
        /// missing gauge is inserted. -1 when there is none.
        /// </summary>
        public int getDBID(bool create)
        {
            int id = -1;
            DCDataSet rs = dbQuery(dbName, "Select GaugeID from Gauges where GaugeSN=? order by GaugeID", serialNumber);
            if (rs != null)
            {
                while (rs.Read())
                    id = rs.GetInt32(0);
                rs.Close();
            }
            if (id <= 0 && create)
            {
                gaugeID = -1;
                if (updateDB(false))
                    id = gaugeID;
            }
            return id;
        }

        /// <summary>
        /// Makes sure gaugeID names a stored gauge, finding it by serial number or inserting it.
        /// </summary>
        public int getOrCreateGaugeRecord()
        {
            if (gaugeID <= 0)
                gaugeID = getDBID(true);
            return gaugeID;
        }

        public static BaseGauge getByID(int id)
        {
            return GaugeTypes.getGaugeModelFromDB(id);
        }

        /// <summary>
        /// Builds the data manager with the runs of this gauge's batch detail (points not loaded).
        /// </summary>
        public void loadFromCalBatchDtl()
        {
            dataManager = new GaugeDataManager();
            dataManager.gauge = this;
            dataManager.loadFromCalBatch(calBatchDtlID, gaugeID, false);
        }

        /// <summary>
        /// Open office process (InProcess on GRCOFFICE) of this serial number, 0 when none.
        /// </summary>
        public int getInprocessID()
        {
            DCDataSet rs = dbQuery("GRCOFFICE", "Select ID from InProcess where [Serial Number]=? and status <> 'Complete' order by ID", serialNumber);
            if (rs != null)
            {
                while (rs.Read())
                    processID = rs.GetInt32(0);
                rs.Close();
            }
            return processID;
        }

        /// <summary>
        /// Reads model, work order and process pressure and temperature of processID.
        /// </summary>
        public bool getOfficeInfo()
        {
            bool found = false;
            DCDataSet rs = dbQuery("GRCOFFICE", "Select [Model],[Work Order],[Pressure],[Temperature] from InProcess where ID=?", processID);
            if (rs != null)
            {
                if (rs.Read())
                {
                    processType = rs.GetStringTrimmed(0);
                    workOrder = rs.GetStringTrimmed(1);
                    processPress = rs.GetStringTrimmed(2);
                    processTemp = rs.GetStringTrimmed(3);
                    found = true;
                }
                rs.Close();
            }
            return found;
        }
        #endregion
    }
}
