/*
 * Keeps one gauge, its calibration sensors and a list of raw data runs, and moves them between the
 * calibration database, calibration and run files, and CSV exports. Loading fills the shared
 * fields gauge and gaugeRuns, either from database rows (by in-process id, batch detail or
 * calibration header) or from EGC, EGP, EGX, ARD, MEM and raw text files found next to each other
 * on disk. autoPickPoints then reads the loaded runs at the end of each calibration step, places
 * the chosen points into every sensor's pressure by temperature grid and generates coefficients.
 * writeAll, synchToDatabase and replaceCalibration save the result, and the write methods export
 * it as CSV. Most methods assume gauge is set and gaugeRuns is non-null, so a loader must run
 * first; errors are gathered in messages or logged rather than thrown where the code catches them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MELDARA.Common;
using MELDARA.Cal;
using System.IO;

namespace MELDARA.Gauge {
    /// <summary>
    /// A mutable holder whose methods read and replace the public fields below in place; callers
    /// see the loaded gauge and runs through these fields rather than through return values.
    /// </summary>
    public class GaugeDataManager {
        /// <summary>
        /// The gauge being worked on. loadMEMFile and getGaugeCoefficentsFromGaugeID replace it,
        /// while checkGaugeRuns and loadFiles build one only when it is still null.
        /// </summary>
        public BaseGauge gauge;
        /// <summary>
        /// Runs of raw points for the gauge. It stays null until a loader or hasRawData runs;
        /// loadDataPoints, combineRuns, autoPickSteps and the write methods loop over it without a
        /// null check.
        /// </summary>
        public List<GaugeRunMgr> gaugeRuns;
        /// <summary>
        /// Audit report from the most recent loadARDFile call, or null when that file was missing
        /// or failed to read. loadFiles clears it at the start of each sibling pass.
        /// </summary>
        public AuditReportData audit;
        /// <summary>
        /// Text of the mismatches found by loadFiles, or of the step and coefficient problems found
        /// by autoPickPoints; each of these methods overwrites it.
        /// </summary>
        public string messages;
        /// <summary>
        /// Static, so every instance shares one map from header text to column code. loadTextFile
        /// builds it on first use.
        /// </summary>
        static Dictionary<string, short> columnDictionary;
        /// <summary>
        /// The first CalibrationData object created by the latest loadFiles call. It stays the
        /// object read from the files even when that pass switches to the audit report's
        /// calibration.
        /// </summary>
        public CalibrationData firstLoadedCalibration;
        /// <summary>
        /// Result of combineRuns: one run holding the points of all runs, sorted by time.
        /// </summary>
        public GaugeRunMgr combinedRun=null;
        /// <summary>
        /// Label of the stage autoPickPoints reached most recently. It is not reset on return, so
        /// after an exception it still shows the stage that was running.
        /// </summary>
        public string lastAutoAction;
        public GaugeDataManager() {
        }
        /// <summary>
        /// Makes a new manager with a cloned gauge and the same run list object. Both managers
        /// therefore share one list, so runs added, removed or cleared through either one show in
        /// both; all other fields start empty.
        /// </summary>
        public GaugeDataManager Clone() {
            GaugeDataManager d=new GaugeDataManager();
            d.gauge = gauge.Clone();
            d.gaugeRuns = gaugeRuns;
            return d;
        }
        /// <summary>
        /// Builds a gauge object for the model and fills its serial and sensor name, but does not
        /// store it in this.gauge. gsn must have at least one character, because its last character
        /// is read before any check.
        /// </summary>
        public BaseGauge createGauge(string model, string gsn, string SensorName) {
            BaseGauge g = GaugeTypes.getGauge(model);
            // A trailing I, D or V marks the sensor and is cut from the gauge serial. For example,
            // 12345D gives serial 12345, and the sensor name defaults to 12345D.
            char c=gsn[gsn.Length-1];
            if (c == 'I' || c == 'D' || c == 'V') {
                g.serialNumber = gsn.Substring(0, gsn.Length - 1);
                if (SensorName == null || SensorName=="") {
                    SensorName = gsn;
                }
            } else {
                g.serialNumber = gsn;
            }
            if (String.IsNullOrEmpty(g.sensor)) {
                g.sensor = SensorName;
            }else if (String.IsNullOrEmpty(g.sensor2)) {
                g.sensor2 = SensorName;
            } else if (String.IsNullOrEmpty(g.sensor3)) {
                g.sensor3 = SensorName;
            }
            // In every case the primary sensor ends up as SensorName, and sensor2 and sensor3 are
            // cleared below, so the returned gauge holds exactly one sensor name.
            g.sensor = SensorName;
            g.model = model;
            g.type = "";
            g.memToolsType = -1;
            g.sensor2 = g.sensor3 = "";
            g.firmwareDate = "";
            g.firmwareRev = "";
            g.configDate = "";
            g.workOrder = "";
            return g;
        }
        /// <summary>
        /// Only ever clears flags, never sets them, and does nothing unless a gauge with sensors
        /// and at least one run exist. autoPickPoints calls it after loading run points.
        /// </summary>
        public void setSensorFlags() {
            if (gauge != null && gauge.sensors != null && gaugeRuns!=null && gaugeRuns.Count>0) {
                foreach (GaugeSensor s in gauge.sensors) {
                    // The discharge temperature frequency is turned off when no loaded run
                    // recorded it.
                    if (s.isDischarge() && s.tempFreqEnabled) {
                        bool found = false;
                        // One run that recorded a discharge temperature frequency is enough to
                        // keep the flag on.
                        foreach (GaugeRunMgr r in gaugeRuns) {
                            if (r.hasDischTempFreq()) {
                                found = true;
                                break;
                            }
                        }
                        if (!found) {
                            s.tempFreqEnabled = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Loads the gauge and its runs for an in-process record. includePoints also loads each
        /// run's raw points.
        /// </summary>
        public void loadFromInProcess(int id, bool includePoints=true) {
            // A sensor linked to the in-process id is preferred. Otherwise the gauge is found
            // through the batch detail.
            List<GaugeSensor> sensors = GaugeSensor.getListWhere(String.Format("InProcessID={0}", id));
            GaugeSensor sensor;
            // When several sensors point at the same in-process id, the first one returned decides
            // the header and gauge.
            if (sensors.Count > 0) {
                sensor = sensors[0];
                loadFromCalHdr(sensor.calHdrID, sensor.gaugeID, includePoints);
                return;
            }
            StringBuilder d = new StringBuilder();
            // id is an int, so only digits are placed into the query text.
            d.AppendFormat("Select gaugeID,calbatchdtlid from calbatchDtl where InprocessID={0}", id);
            DCDataSet gauge = new DCDataSet(DataConnections.getConnection("CalData"), d.ToString());
            if (gauge.Read()) {
                int gaugeID = gauge.GetInt32(0);
                int calbatchdtlid = gauge.GetInt32(1);
                // The first row of the batch detail is used. A gauge id of 0 is accepted here; a
                // negative id, or no row at all, leaves the manager unchanged.
                if (gaugeID >= 0) {
                    getGaugeCoefficentsFromGaugeID(gaugeID, calbatchdtlid);
                    if (includePoints) {
                        loadDataPoints();
                    }
                }
            }
        }
        /// <summary>
        /// Replaces gaugeRuns with the runs tied to the batch detail row, then builds the gauge and
        /// optionally the points through checkGaugeRuns.
        /// </summary>
        public void loadFromCalBatch(int calBatchDtlId, int gaugeID, bool loadPoints) {
            gaugeRuns = GaugeRunMgr.getListWhere(String.Format("CalBatchDtlID = {0}", calBatchDtlId));
            checkGaugeRuns(gaugeID,loadPoints);
        }
        // Load from Calibration Header
        public void loadFromCalHdr(int calHdrId, int gaugeID, bool loadPoints) {
            // When no runs are tied to the header, all runs of the gauge are used instead.
            gaugeRuns = GaugeRunMgr.getListWhere(String.Format("CalDataID = {0}", calHdrId));
            if (gaugeRuns.Count == 0) {
                gaugeRuns = GaugeRunMgr.getListWhere(String.Format("GaugeID = {0}", gaugeID));
            }
            checkGaugeRuns(gaugeID, loadPoints);
        }
        /// <summary>
        /// Shared last step of the database loaders. It needs gaugeRuns to be set, and links the
        /// gauge back to this manager before getSensors and getCalibrations run.
        /// </summary>
        void checkGaugeRuns(int gaugeID, bool loadPoints) {
            int id=0;
            // The first run's id only decides whether the gauge is built. For example, no runs and
            // a gaugeID of 0 leave gauge as it was.
            if (gaugeRuns.Count > 0) {
                id = gaugeRuns[0].gaugeRunID;
            }
            // The gauge is built only when a run or the gauge id is positive, and an existing
            // gauge object is kept.
            if (id > 0 || gaugeID>0) {                
                if (gauge == null) {
                    gauge = GaugeTypes.getGaugeModelFromDB(gaugeID);
                }                
                if (gauge != null) {
                    gauge.dataManager = this;
                    gauge.getSensors();
                    gauge.getCalibrations();
                }
            }
            // Points are loaded whether or not a gauge could be built.
            if (loadPoints) {
                loadDataPoints();
            }
        }
        /// <summary>
        /// Each run loads its points with no filter. gaugeRuns must not be null.
        /// </summary>
        public void loadDataPoints() {
            foreach (GaugeRunMgr rm in gaugeRuns) {
                rm.getPoints(GaugeRunMgr.DataFilterTypes.None);
            }
        }
        /// <summary>
        /// Refreshes runs for the gauge's batch detail. It needs gauge to be set, because both
        /// branches read gauge.calBatchDtlID.
        /// </summary>
        public void getLatestData() {
            // With no runs loaded yet, the full set for the batch detail is read, points included.
            if (gaugeRuns == null || gaugeRuns.Count==0) {
                loadFromCalBatch(gauge.calBatchDtlID, gauge.gaugeID, true);
                checkGaugeRuns(gauge.gaugeID,true);
            } else {
                // Only runs started after the last loaded run are fetched. If there are none, the
                // last run is topped up with its newer points.
                List<GaugeRunMgr> runs = GaugeRunMgr.getListWhere(String.Format("CalBatchDtlID = {0} and started > '{1}'", gauge.calBatchDtlID, DataConnection.GetDateString(gaugeRuns[gaugeRuns.Count-1].started)));
                // New runs are appended in the order the query returns them, and each one loads
                // its points at once.
                foreach (GaugeRunMgr r in runs) {
                    gaugeRuns.Add(r);
                    r.getPoints(GaugeRunMgr.DataFilterTypes.None);
                }
                // The last list entry is treated as the newest run, both for the start-time query
                // above and for the top-up below.
                if (runs.Count == 0) {
                    gaugeRuns[gaugeRuns.Count - 1].getLatestPoints();
                }
            }
            // CurrentRunMgr is moved only when more than one run is loaded.
            if (gauge != null && gaugeRuns != null && gaugeRuns.Count > 1) {
                gauge.CurrentRunMgr = gaugeRuns[gaugeRuns.Count - 1];
            }
        }
        /// <summary>
        /// Builds combinedRun from every run in gaugeRuns, reloading each run's points first.
        /// Elapsed time is then counted again from the earliest point across all runs.
        /// </summary>
        public void combineRuns() {
            GaugeRunMgr gr;
            TimeSpan ts;
            DateTime firstPoint;

            // combinedRun is replaced even when there are no runs, so after the early return it is
            // an empty run.
            combinedRun = new GaugeRunMgr();
            foreach (GaugeRunMgr gm in gaugeRuns) {
                gm.getPoints(GaugeRunMgr.DataFilterTypes.None);
                combinedRun.addRun(gm);
            }
            if (gaugeRuns.Count == 0) {
                return;
            }
            // The point types, batch detail id and gauge id of the combined run come from the
            // first run in the list.
            combinedRun.pointType=gaugeRuns[0].pointType;
            combinedRun.dataPointType = gaugeRuns[0].dataPointType;
            // Min and max are checked across all added runs before the data is sorted.
            combinedRun.minPoint.checkMinMax(combinedRun.minPoint, combinedRun.maxPoint);
            // sort
            combinedRun.cdata.Sort((GaugePoint x, GaugePoint y)=> {
                // Points are ordered by timestamp, so points from overlapping runs interleave.
                // List.Sort is not stable, so points with equal times may change order.
                return DateTime.Compare(x.dt,y.dt);
            });
            // Reading the first point requires at least one point after all runs were added.
            firstPoint = combinedRun.cdata[0].dt;
            foreach (GaugePoint p in combinedRun.cdata) {
                ts = p.dt.Subtract(firstPoint);
                // Elapsed time is counted in hours from the earliest point. For example, a point
                // 90 minutes later gets et = 1.5.
                p.et = ts.TotalHours;
            }
            // started and ended are the earliest and latest times after sorting, not the first
            // run's own start and end.
            combinedRun.started = firstPoint;
            combinedRun.ended = combinedRun.cdata[combinedRun.cdata.Count-1].dt;

            combinedRun.calBatchDtlID = gaugeRuns[0].calBatchDtlID;
            combinedRun.gaugeID = gaugeRuns[0].gaugeID;
        }
        /// <summary>
        /// Replaces both gaugeRuns and gauge from the database. Unlike checkGaugeRuns, it rebuilds
        /// the gauge even if one is already loaded.
        /// </summary>
        public void getGaugeCoefficentsFromGaugeID(int gaugeID, int calbatchdtlid) {
            string filter = String.Format("GaugeID = {0} ", gaugeID);
            // A batch detail id of 0 or less leaves the filter on the gauge alone, so every run of
            // the gauge is loaded. For example, gaugeID 7 and calbatchdtlid 42 give "GaugeID = 7
            // and calbatchdtlid = 42".
            if (calbatchdtlid>0) {
                filter += String.Format("and calbatchdtlid = {1}",gaugeID,calbatchdtlid);
            }
            gaugeRuns = GaugeRunMgr.getListWhere(filter);
            
            gauge = GaugeTypes.getGaugeModelFromDB(gaugeID);
            if (gauge != null) {
                gauge.dataManager = this;
                gauge.getSensors();
                gauge.getCalibrations();
            }
        }
        /// <summary>
        /// True only when every sensor has a calibration with a positive header id. With no gauge
        /// or no sensor list the result is false; an empty sensor list gives true.
        /// </summary>
        public bool hasCalDataInDB() {
            bool ret = false;
            if (gauge != null && gauge.sensors != null) {
                ret = true;
                foreach (GaugeSensor s in gauge.sensors) {
                    if (s.calibration != null) {
                        if (s.calibration.calHdrID <= 0) {
                            ret = false;
                        }
                    } else {
                        ret = false;
                    }
                }
            }
            return ret;
        }    
        /// <summary>
        /// Quotes are doubled for an SQL literal, so a'b becomes a''b. Null passes through as null.
        /// </summary>
        static string escapeSqlText(string value) {
            if (value == null) {
                return null;
            }
            return value.Replace("'", "''");
        }
        /// <summary>
        /// Needs gauge to be set, since the query is keyed on its serial number. startDate is
        /// placed into the query as text, so it must be in a form the database accepts as a date.
        /// </summary>
        public void getRunsSince(string startDate) {
            if (gaugeRuns == null) {
                gaugeRuns = new List<GaugeRunMgr>();
            }
            // Clear empties the existing list object, which also empties it for any manager
            // sharing it through Clone, before the list is replaced by the query result.
            gaugeRuns.Clear();
            StringBuilder sb = new StringBuilder();

            // Quotes in the serial and the date are doubled by escapeSqlText, so the values stay
            // inside their quoted literals.
            sb.AppendFormat("GaugeSN='{0}'",escapeSqlText(gauge.serialNumber));
            if (!String.IsNullOrWhiteSpace(startDate)) {
                sb.AppendFormat("and Started >= '{0}'",escapeSqlText(startDate));
            }
            // The runs just read are combined at once, which reloads every run's points.
            gaugeRuns = GaugeRunMgr.getListWhere(sb.ToString());
            combineRuns();
        }
        /// <summary>
        /// True when any run has, or can get through checkDatabase, a positive run id. It may
        /// change the list and the runs' gauge ids, and it needs gauge to be set.
        /// </summary>
        public bool hasRawDataInDB() {
            bool ret = false;
            // With no run list, the current run becomes the only run checked.
            if (gaugeRuns == null && gauge.CurrentRunMgr != null) {
                gaugeRuns = new List<GaugeRunMgr>();
                gaugeRuns.Add(gauge.CurrentRunMgr);
            }
            if (gaugeRuns != null) {
                foreach (GaugeRunMgr rm in gaugeRuns) {
                    // A run with no gauge id takes the gauge's id before it is checked;
                    // synchToDatabase relies on this.
                    if (rm.gaugeID <= 0) {
                        rm.gaugeID = gauge.gaugeID;
                    }
                    if (rm.gaugeRunID > 0) {
                        ret = true;
                    } else {
                        // A run without an id is looked up in the database, which may assign one.
                        rm.checkDatabase();
                        if (rm.gaugeRunID > 0) {
                            ret = true;
                        }
                    }
                }
            } else if (gauge.gaugeID>=0) {
                // With no runs in memory, the check falls back to counting GaugeRun rows for the
                // gauge.
                return DataConnections.getConnection("CalData").getCount("GaugeRun", String.Format("GaugeID={0}", gauge.gaugeID))>0;
            }
            return ret;
        }
        /// <summary>
        /// Unlike hasRawDataInDB, this checks only points in memory and makes no database call.
        /// </summary>
        public bool hasRawData() {
            if (gaugeRuns == null && gauge.CurrentRunMgr != null) {
                gaugeRuns = new List<GaugeRunMgr>();
                gaugeRuns.Add(gauge.CurrentRunMgr);
            }
            if (gaugeRuns == null) {
                return false;
            }
            // Returns true at the first run that has points; an empty list gives false.
            foreach (GaugeRunMgr rm in gaugeRuns) {
                if (rm.hasPoints()) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first run, or null when no run list exists. An empty but non-null list
        /// throws when index 0 is read.
        /// </summary>
        public GaugeRunMgr getRawData() {
            GaugeRunMgr ret = null;
            if(gaugeRuns != null) {
                ret = gaugeRuns[0];
            }
            return ret;
        }
		#region Loading Methods
        /// <summary>
        /// Reads an audit report file into this.audit and attaches it to calData. A missing file
        /// leaves audit null and calData unchanged, and loadFiles reads this.audit afterwards.
        /// </summary>
        public void loadARDFile(CalibrationData calData, string filename) {
            audit = null;
            // A read error is logged and leaves no audit report. The calibration gets the audit report only after a full
            // read.
            try {
                if (File.Exists(filename)) {
                    // The path is stored before reading, so calData.path is set even if the read
                    // then fails.
                    calData.path = filename;
                    audit = new AuditReportData();
                    using (BinaryReader f = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read))) {
                        audit.read(f);
                        calData.auditReport = audit;
                        f.Close();
                    }
                }
            } catch (Exception ex) {
                audit = null;
                Logger.writeItem("GaugeDataManager.loadARDFile", ex.Message);
            }
        }
        /// <summary>
        /// Reads the point file into the calibration. Errors are not caught here and reach the
        /// caller.
        /// </summary>
        public void loadEGPFile(CalibrationData caldata, string filename) {
            using (StreamReader reader = new StreamReader(filename)) {
                caldata.readPoints(reader);
                reader.Close();
            }
        }
        /// <summary>
        /// Reads a name/value calibration file. Each recognised name fills part of caldata, and
        /// calibration and audit points are placed into grids by matching their pressure and
        /// temperature to the levels listed earlier in the file. Points that match no free cell are
        /// logged.
        /// </summary>
        public void loadEGXFile(CalibrationData caldata, string filename) {
			Parser p=new Parser();
			string nam, val;
            nam = val = "";
            string tempUnits = "F";
            string calPointFormat = "";

            // audProductionpressures holds the calibration pressure levels from the pressures
            // line. auditTemps receives the values of the audit pressure line and is compared with
            // each audit point's pressure below.
            double[] audProductionpressures;
            double[] auditTemps = null;
            audProductionpressures = new double[15];
            {
                // tempUnits starts as F and is changed only by a temperatureunits line, so that
                // line must come before the temperature and point lines it should affect.
                CalibrationTemp cTemp;
                StringBuilder sbMessages = new StringBuilder();
                StreamReader reader = new StreamReader(filename);
                try {
                    #region read loop
                    p.setInpStream(reader);
                    // Lines are read until the end of the file, and each switch branch continues
                    // the loop.
                    while (!p.eof()) {
                        p.readNameVal(ref nam, ref val);
                        // Names that start with '#' are comment lines and are skipped.
                        if (nam.StartsWith("#")) { // comment
                            continue;
                        }
                        switch (nam.ToLower()) {
                            // serialnumber and sensorname both set gaugeSN and SensorName, so
                            // whichever of them comes later in the file wins.
                            case "serialnumber": {
                                    caldata.gaugeSN = val;
                                    caldata.SensorName = val;
                                    continue;
                                }
                            case "sensorname": {
                                    caldata.gaugeSN = val;
                                    caldata.SensorName = val;
                                    continue;
                                }
                            // The model is stored through setGaugeModel, which compareCalData and
                            // loadFiles read back with getGaugeModel.
                            case "model": {
                                    caldata.setGaugeModel(val);
                                    continue;
                                }
                            case "curvefit": {
                                    // The value is lowercased first, so any value containing
                                    // "quartz" in any case selects CurveFit. Every other value
                                    // selects Original.
                                    if (val.ToLower().Equals("quartz") || val.ToLower().Contains("quartz")) {
                                        caldata.CalibType = (byte)CalibrationData.CalibrationTypes.CurveFit;
                                    } else {
                                        caldata.CalibType = (byte)CalibrationData.CalibrationTypes.Original;
                                    }
                                    continue;
                                }
                            case "temperatureunits": {
                                    tempUnits = val;
                                    continue;
                                }
                            // The fit orders are stored as bytes, so any value read here is cast
                            // to byte.
                            case "tefit": {
                                    caldata.TeFit = (byte)p.getInt(1);
                                    continue;
                                }
                            case "prfit": {
                                    caldata.PrFit = (byte)p.getInt(1);
                                    continue;
                                }
                            case "prfitte": {
                                    caldata.PrFitTe = (byte)p.getInt(1);
                                    continue;
                                }
                            case "tscalefactor": {
                                    caldata.TScaleFactor = p.getDouble(1);
                                    continue;
                                }
                            case "toffset": {
                                    caldata.TOffset = p.getDouble(1);
                                    continue;
                                }
                            case "tfreqmult": {
                                    caldata.TFreqMult = p.getDouble(1);
                                    continue;
                                }
                            case "pscalefactor": {
                                    caldata.PScaleFactor = p.getDouble(1);
                                    continue;
                                }
                            case "poffset": {
                                    caldata.POffset = p.getDouble(1);
                                    continue;
                                }
                            case "pfreqmult": {
                                    caldata.PFreqMult = p.getDouble(1);
                                    continue;
                                }
                            // The number of comma-separated values sets NoTeAuditPts, and a fresh
                            // array replaces any earlier audit temperature list. The audit report
                            // is created on demand.
                            case "audittemps": {
                                    if (caldata.auditReport == null) {
                                        caldata.auditReport = new AuditReportData();
                                    }
                                    p.splitLine(val, ",");
                                    caldata.auditReport.NoTeAuditPts = (byte)p.dataCount();
                                    caldata.auditReport.auditTemps = new CalibrationTemp[caldata.auditReport.NoTeAuditPts];
                                    for (int i = 0; i < caldata.auditReport.NoTeAuditPts; i++) {
                                        caldata.auditReport.auditTemps[i] = cTemp = new CalibrationTemp();
                                        cTemp.temperature = p.getDouble(i);
                                        // For Celsius files the original reading is kept in
                                        // tempFreq before the value is turned into Fahrenheit. For
                                        // example, 100 °C is stored as 212 °F with tempFreq 100.
                                        if (tempUnits.Equals("C")) {
                                            cTemp.tempFreq = cTemp.temperature;
                                            cTemp.temperature = PhysicalUnits.DegCToF(cTemp.temperature);
                                        }
                                    }
                                    continue;
                                }
                            // NoTemps and NoTePts both take the value count. Celsius values become
                            // Fahrenheit but, unlike audit temperatures, the original reading is
                            // not kept; 20 °C, for example, is stored as 68.
                            case "temperatures": {
                                    p.splitLine(val, ",");
                                    caldata.NoTemps = (byte)p.dataCount();
                                    caldata.NoTePts = caldata.NoTemps;
                                    caldata.calTemps = new CalibrationTemp[caldata.NoTemps];
                                    for (int i = 0; i < caldata.NoTePts; i++) {
                                        caldata.calTemps[i]=cTemp = new CalibrationTemp();
                                        cTemp.temperature = p.getDouble(i);
                                        if (tempUnits.Equals("C")) {
                                            cTemp.temperature = PhysicalUnits.DegCToF(cTemp.temperature);
                                        }
                                    }
                                    continue;
                                }
                            // Needs an earlier temperatures line, since it uses NoTePts and writes
                            // into the calTemps entries that line created.
                            case "temperaturefrequencies": {
                                    p.splitLine(val, ",");
                                    for (int i = 0; i < caldata.NoTePts; i++) {
                                        caldata.calTemps[i].tempFreq = p.getDouble(i);
                                    }
                                    continue;
                                }
                            // Both spellings fill the same audit pressure list. Its array has 15
                            // slots, like the calibration levels.
                            case "audpressures":
                            case "auditpressures": {
                                    p.splitLine(val, ",");
                                    if (caldata.auditReport == null) {
                                        caldata.auditReport = new AuditReportData();
                                    }
                                    caldata.auditReport.NoPrAuditPts = (byte)p.dataCount();
                                    if (auditTemps==null) {
                                        auditTemps = new double[15];
                                    }
                                    for (int i = 0; i < caldata.auditReport.NoPrAuditPts; i++) {
                                        auditTemps[i] = p.getDouble(i);
                                    }
                                    continue;
                                }
                            case "pressures": {
                                    p.splitLine(val, ",");
                                    // Only nonzero pressures count as levels, and the level array
                                    // has 15 slots. More than 15 values in the line throw an index
                                    // error.
                                    int cnt = (byte)p.dataCount();
                                    byte j = 0;
                                    for (int i = 0; i < cnt; i++) {
                                        audProductionpressures[i] = p.getDouble(i);
                                        if (audProductionpressures[i] != 0) {
                                            j++;
                                        }
                                    }
                                    // Zero values still take a slot, but only nonzero values are
                                    // counted. For example, 14.7, 1000, 0 gives NoPrPts 2.
                                    caldata.NoPrPts = j;
                                    if (caldata.auditReport == null) {
                                        caldata.auditReport = new AuditReportData();
                                    }
                                    // The audit pressure count falls back to the calibration count
                                    // only if no audit pressure line came earlier, so the order of
                                    // lines in the file matters.
                                    if (caldata.auditReport.NoPrAuditPts <= 0) {
                                        caldata.auditReport.NoPrAuditPts = caldata.NoPrPts;
                                    }
                                    continue;
                                }
                            // The format must be set before the first point line, since each
                            // point's fields are read according to it.
                            case "calpointformat": {
                                    calPointFormat = val;
                                    continue;
                                }
                            case "audpoint":
                            case "calpoint": {
                                    // The kind of point comes from the name: audpoint fills the
                                    // audit grid, calpoint fills the calibration grid.
                                    bool isAudit = false;
                                    if (nam.ToLower().StartsWith("aud")) {
                                        isAudit = true;
                                    }
                                    // Both grids are sized when the first point is seen, from the
                                    // counts read so far. The pressure and temperature lines must
                                    // therefore come before any point lines in the file.
                                    if (isAudit && caldata.auditReport.auditPoints == null) {
                                        // An audit point needs an earlier audit line, because the
                                        // audit report must already exist here.
                                        caldata.auditReport.auditPoints = new CalibrationPoint[caldata.auditReport.NoPrAuditPts, caldata.auditReport.NoTeAuditPts];
                                    }
                                    // The calibration grid is created on the first point of either
                                    // kind, so audit points also fix its size.
                                    if (caldata.calPoints == null) {
                                        caldata.calPoints = new CalibrationPoint[caldata.NoPrPts, caldata.NoTePts];
                                    }
                                    CalibrationPoint newPoint = new CalibrationPoint();
                                    p.splitLine(val, ",");
                                    double d = 0;
                                    int ptr=0;
                                    // The point's field order follows calPointFormat: an optional
                                    // leading temperature, then an optional temperature frequency,
                                    // then pressure and pressure frequency. Fields that fail to
                                    // parse leave d at 0.
                                    if (calPointFormat.StartsWith("Temperature,")) {
                                        double.TryParse(p[ptr++], out d);
                                        if (tempUnits.Equals("C")) {
                                            d = PhysicalUnits.DegCToF(d);
                                            newPoint.extTemp = d;
                                        } else {
                                            newPoint.extTemp = d;
                                        }
                                    } 
                                    if (calPointFormat.Contains("TemperatureFrequency")) {
                                        double.TryParse(p[ptr++],out d);
                                        newPoint.tempFreq = d;
                                    }
                                    // Pressure and pressure frequency are always read, so every
                                    // point line needs at least two fields after any optional
                                    // temperature fields.
                                    double.TryParse(p[ptr++],out d);
                                    newPoint.extPressure = d;
                                    double.TryParse(p[ptr++],out d);
                                    newPoint.pressFreq = d;

                                    int prIndex=-1;
                                    int tmIndex = -1;
                                    bool found=false;
                                    double tolerance;
                                    if (isAudit) {
                                        // Without an audit pressure line, audit points are matched
                                        // against the calibration pressure levels.
                                        if (auditTemps == null) {
                                            auditTemps = audProductionpressures;
                                        }
                                        for (int i = 0; i < caldata.auditReport.NoPrAuditPts; i++) {
                                            // Each pressure level matches within ±5, widened to
                                            // ±15 at the 402 and 602 levels. For example, a
                                            // reading of 590 falls into the 602 level (587..617).
                                            tolerance = 5;
                                            if (auditTemps[i] == 402 || auditTemps[i] == 602) {
                                                tolerance = 15;
                                            }
                                            if(auditTemps[i]-tolerance<=newPoint.extPressure && auditTemps[i]+tolerance>=newPoint.extPressure){
                                                prIndex = i;
                                                for (int j = 0; j < caldata.auditReport.NoTeAuditPts; j++) {
                                                    // Audit temperatures match within ±10 °F. The first
                                                    // matching temperature whose cell is still empty
                                                    // takes the point, so a repeat reading spills into
                                                    // the next matching temperature.
                                                    if (caldata.auditReport.auditTemps[j].temperature-10 <= newPoint.extTemp && caldata.auditReport.auditTemps[j].temperature+10 >= newPoint.extTemp) {
                                                        tmIndex = j;
                                                        if (caldata.auditReport.auditPoints[prIndex, tmIndex] == null) {
                                                            caldata.auditReport.auditPoints[prIndex, tmIndex] = newPoint;
                                                            found = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                            } 
                                            // Scanning stops once the point is stored. If a
                                            // pressure level matched but no matching temperature
                                            // cell was free, the next pressure level is tried.
                                            if (found) {
                                                break;
                                            }
                                        }
                                    } else {
                                        // Calibration points are matched against the NoPrPts
                                        // pressure levels and the NoTemps temperatures.
                                        for (int i = 0; i < caldata.NoPrPts; i++) {
                                            tolerance = 5;
                                            if (audProductionpressures[i] == 402 || audProductionpressures[i]==602) {
                                                tolerance = 15;
                                            }
                                            if (audProductionpressures[i] - tolerance <= newPoint.extPressure && audProductionpressures[i] + tolerance >= newPoint.extPressure) {
                                                prIndex = i;
                                                for (int j = 0; j < caldata.NoTemps; j++) {
                                                    // Calibration temperatures match within ±9 °F of the
                                                    // level, with both ends inclusive.
                                                    if (caldata.calTemps[j].temperature-9 <= newPoint.extTemp && newPoint.extTemp <= caldata.calTemps[j].temperature+9) {
                                                        // sensor without temp curve fit
                                                        if (caldata.calTemps[j].tempFreq == 0) {
                                                            // The temperature frequency is copied before the
                                                            // duplicate check, so even a point that is then
                                                            // rejected can fill an empty tempFreq.
                                                            caldata.calTemps[j].tempFreq=newPoint.tempFreq;
                                                        }
                                                        tmIndex = j;
                                                        // If the cell is already filled, the later duplicate
                                                        // is not stored. Because found stays false, it is
                                                        // reported as unmatched.
                                                        if (caldata.calPoints[prIndex, tmIndex] != null) {
                                                            break;
                                                        }
                                                        caldata.calPoints[prIndex, tmIndex] = newPoint;
                                                        found = true;
                                                        break;
                                                    }
                                                }
                                            } 
                                            if (found) {
                                                break;
                                            }
                                        }
                                    }
                                    // The message gives the parser's line number and the point's
                                    // temperature and pressure.
                                    if (!found) {
                                        sbMessages.AppendFormat("Line {0} Point doesnt match temperature or pressure level for temp={1}, press={2}\n", p.lineno, newPoint.extTemp, newPoint.extPressure);
                                    }
                                    continue;
                                }
                            // Unknown names are ignored without a message.
                            default:
                                continue;
                        }
                    }
                    #endregion
                    reader.Close();
                }
                finally {
                    reader?.Dispose ();
                }
                // All unmatched points are written to the log as a single entry after the file is
                // closed.
                if(sbMessages.Length>0) {
                    Logger.writeItem("GaugeDataManger.loadEGXFile", sbMessages.ToString());                
                }
                // Coefficients are generated only when the file did not supply TCCoeff, so
                // coefficients given in the file are kept as they are.
                if(caldata!=null && caldata.TCCoeff==null) {
                    caldata.generateCoefficients();
                }
            }
        }
        /// <summary>
        /// Records the path, then lets the calibration read its own coefficient file format.
        /// </summary>
        public void loadEGCFile(CalibrationData caldata, string filename) {
            caldata.path = filename;
            using (StreamReader reader = new StreamReader(filename)) {
                caldata.read(reader);
                reader.Close();
            }
        }
        /// <summary>
        /// A memory-tool file replaces the gauge with a MemGauge read from it. No runs or
        /// calibration files are loaded for it.
        /// </summary>
        public void loadMEMFile(string filename) {
            MemGauge memGauge = new MemGauge();
            memGauge.read(filename);
            gauge = memGauge;
        }
        /// <summary>
        /// Loads every calibration file set that belongs to the named file's gauge, plus its raw
        /// runs. The serial and sensor tag come from the file name, sibling sensors' file sets are
        /// then loaded in turn, and raw text runs are added to gaugeRuns last.
        /// </summary>
        public void loadFiles(string filename) {
			string filebase;
            string ext="";
			int dotpos,onepos;
            messages = "";
            
            // Without a dot, or with a dot only at the first character, ext and filebase stay
            // empty, no calibration branch runs and the method returns before reading runs.
            onepos = dotpos = filename.LastIndexOf('.');
			if(dotpos>0) {
				onepos = dotpos;
                ext = filename.Substring(dotpos + 1).ToLower();
                filebase = filename.Substring(0, dotpos);
			} else {
				filebase = "";
			}
            // Contains is used, so any extension that includes mem takes this path.
            if (ext.Contains("mem")) {
                loadMEMFile(filename);
                return;
            }
            #region set base filename
            // Only backslashes separate folders here, so with forward slashes the whole name
            // counts as the file name.
            int pos=filename.LastIndexOf("\\");
            pos++;
            string gSN ="";
            string ptyp = "";
            int i;
            // Leading digits of the file name form the gauge serial, and path ends right after
            // them. For example, C:\d\12345-INLET.egc gives gSN 12345 and path C:\d\12345.
            for (i = pos; i < onepos; i++) {
                char wch=filename[i];
                if(!char.IsNumber(wch)) {
                    break;
                }
                gSN += wch.ToString();
                pos++;
            }
            // path is the folder plus the serial digits. The sibling bases below are built by
            // adding a tag to it.
            string path = filename.Substring(0,pos);
            List<string> wverList = new List<string>();
            wverList.Add("-OUTLET");
            wverList.Add("-INLET");
            // One dash between the serial and the tag is skipped, so 12345-INLET and 12345INLET
            // give the same tag.
            if (filename[pos]=='-') {
                pos++;
            }
            // Whatever follows the serial and an optional dash, up to the extension and with
            // spaces dropped, is the sensor-type tag. In the example above it is INLET.
            for(i=pos;i<onepos;i++) {
                char wch=filename[i];
                if(wch!=' ') {
                    ptyp+=wch.ToString();
                }
            }
            // An INLET or OUTLET tag leaves the other one as the sibling file to load next. For
            // example, the INLET file is followed by C:\d\12345-OUTLET.
            int xpos= wverList.IndexOf("-"+ptyp.ToUpper());
            if (xpos < 0) {
                xpos = wverList.IndexOf(ptyp.ToUpper());
            }
            // When the tag is neither INLET nor OUTLET, single-letter sensor tags are tried
            // instead.
            if (xpos >=0 ) {
                wverList.RemoveAt(xpos);
            } else {
                // A tag such as D-2 is cut to its first letter, D.
                if(ptyp.Length>1 && ptyp[1]=='-') {
                    ptyp=ptyp.Substring(0,1);
                }
                wverList.Clear();
                // I, D and V tags list the other two as siblings, and any other tag lists P and V.
                // For example, tag D leads to the bases C:\d\12345I and C:\d\12345V, with no dash
                // added. A tag not in the chosen list leaves no siblings.
                if("IDV".IndexOf(ptyp)>-1) {
                    wverList.Add("D");
                    wverList.Add("I");
                    wverList.Add("V");
                }else {
                    wverList.Add("P");
                    wverList.Add("V");
                }
                xpos = wverList.IndexOf(ptyp.ToUpper());
                if (xpos >= 0) {
                    wverList.RemoveAt(xpos);
                } else {
                    wverList.Clear();
                }
            }
            #endregion
            string[] wlist=null;
            CalibrationData c1=null;
            string calMessages = "";
            // Each call starts with no first calibration, so the field describes only the latest
            // load.
            firstLoadedCalibration = null;
            
            // Any of the four calibration extensions loads the whole file set for that base,
            // whichever of its files was named.
            if (ext.Contains("egc") || ext.Contains("egp") || ext.Contains("egx") || ext.Contains("ard")) {
                #region Load Either the Coef File ('EGC'), Points File ('EGP'), Cal File ('EGX'), or Audit File ('ARD')              
                FileInfo XFile;
                FileInfo XaceFile;
                FileInfo MemSen08File;
                FileInfo rdFile;
                // Set the first time any pass finds an EGC file, and not cleared for later passes.
                bool useEGCFile = false;
                // The first pass loads the named base. Each later pass loads the next sibling base
                // until the list is empty.
                while (true) {      // this will break if it happens through all files names
                    // Clearing audit for each pass stops one sibling's audit report from being
                    // applied to the next sibling.
                    audit = null;
                    string egcfilebase = filebase + ".egc";
                    string basefilebase = filebase + ".egp";
                    string datafilebase = filebase + ".egx";
                    string audfilebase = filebase + ".ard";
                    XFile = new FileInfo(egcfilebase);
                    XaceFile = new FileInfo(basefilebase);
                    MemSen08File = new FileInfo(datafilebase);
                    rdFile = new FileInfo(audfilebase);

                    // A sibling is loaded only if it has at least a coefficient, point or cal
                    // file. An audit file on its own is not enough.
                    if (XFile.Exists || XaceFile.Exists || MemSen08File.Exists) {
                        // Each sibling gets its own calibration object.
                        c1 = new CalibrationData();
                        // Fix so creating new calibration does not replace current point data in database
                        if (firstLoadedCalibration == null) {
                            firstLoadedCalibration = c1;
                        }
                        // Files are read in the order EGC, EGP, EGX, ARD, so a later reader can
                        // overwrite fields set by an earlier one.
                        if (XFile.Exists) {
                            useEGCFile = true;
                            loadEGCFile(c1, egcfilebase);
                        }
                        if (XaceFile.Exists) {
                            loadEGPFile(c1, basefilebase);
                        }
                        // An EGX file also sets the serial that later names the gauge and the raw
                        // file search.
                        if (MemSen08File.Exists) {
                            loadEGXFile(c1, datafilebase);
                            gSN = c1.gaugeSN;
                        }
                        if (rdFile.Exists) {
                            loadARDFile(c1, audfilebase);
                        }
                        {
                            // When an audit report exists, its electronic calibration replaces the
                            // one from the files. The motor temperature fields are kept from the
                            // files, and any mismatches go to messages.
                            if (audit != null) {
                                if (compareCalData(c1, audit.elecData, ref calMessages) > 0) {
                                    messages = calMessages;
                                }
                                // The motor temperature fields from the files are copied into the
                                // audit calibration before it replaces c1.
                                audit.elecData.MotorTempResistor = c1.MotorTempResistor;
                                audit.elecData.MotorTempFlag = c1.MotorTempFlag;
                                c1 = audit.elecData;                                // Use calibration data from audit report
                                c1.auditReport = audit;
                            }
                        }

                        // EGC coefficients are recomputed into derived values. Without an EGX file
                        // the serial is set to a fixed placeholder.
                        if (useEGCFile) {
                            c1.calcAfterCoefficientsChange();
                        } else {
                            if(!MemSen08File.Exists) {
                                gSN = "UNKNOWN123";
                                c1.gaugeSN = gSN;
                            }
                        }

                        // An empty sensor name falls back to the gauge serial. SensorName must not
                        // be null here.
                        string tsensorName=c1.SensorName; // sensor name from within file
                        if (tsensorName.Length == 0) {
                            tsensorName = c1.gaugeSN;
                        }
                        // Only the first pass creates the gauge; later siblings are added to the
                        // same gauge.
                        if (gauge == null) {
                            gauge = createGauge(c1.getGaugeModel(), gSN, tsensorName); 
                            gauge.createSensors(tsensorName,"");
                        }
                        if (gauge.sensors == null) {
                            gauge.createSensors(tsensorName, "");
                        }
                        // The sensor is looked up by gauge serial and the name read from the file.
                        GaugeSensor s = gauge.findSensor(gauge.serialNumber, c1.SensorName);
                        // With no match and more than one sensor, s stays null and this
                        // calibration is not attached to any sensor.
                        if (s == null) {
                            if (gauge.sensors.Count == 1) {
                                // A lone sensor of the opposite inlet/discharge kind does not take
                                // this calibration; a new sensor is added for it instead.
                                if ((gauge.sensors[0].isInlet() && c1.isDischarge()) || (gauge.sensors[0].isDischarge() && c1.isInlet())) {
                                    s = new GaugeSensor();
                                    gauge.addSensor(s);
                                } else {
                                    s = gauge.sensors[0];
                                }
                            }
                        }
                        if (s != null) {
                            s.calibration = c1;
                            s.sensorName = tsensorName;
                            s.sensorSN = c1.SensorSN;
                            s.audit = audit;
                        }
                    }
                    // The loop ends when no sibling base is left; otherwise the next tag is taken
                    // off the front of the list.
                    if (wverList.Count == 0) {
                        break;
                    } else {
                        filebase = path + wverList[0];
                        wverList.RemoveAt(0);
                    }
                }
                #endregion
                // Raw run files are searched in the folder above path and named <serial>*.txt.
                pos = path.LastIndexOf("\\");
                // For example, path C:\d\12345 with serial 12345 searches C:\d for 12345*.txt. If
                // an EGX file changed gSN, the EGX serial is used in the pattern.
                string p1 = path.Substring(0, pos);
                string wval = gSN + "*.txt";
                wlist = Directory.GetFiles(p1, wval);    // search for then raw data files
            } else if (ext.Contains("txt") || ext.Contains("csv")) {
                // A text or CSV file is loaded as the only raw run, and no calibration files are
                // read for it.
                wlist = new string[1];
                wlist[0] = filename;
            }
            // Memory-tool calibrations carry no raw text runs, so loading ends here.
            if (c1 != null && c1.isMemoryTool) {
                return;
            }
            // no raw data read in, so leave
            if (wlist == null || wlist.Length == 0) {
                return;
            }
            // Runs are appended to any list already loaded rather than replacing it.
            if (gaugeRuns == null) {
                gaugeRuns = new List<GaugeRunMgr>();
            }
            foreach (string w in wlist) {
                GaugeRunMgr gm = new GaugeRunMgr();
                // Runs read from files are marked as not saving, and loadTextFile also clears
                // saveToDB.
                gm.setSavingData(false);
                // The result of loadTextFile is not checked, so a file that yields no points still
                // adds an empty run.
                loadTextFile(gm, w);
                // A run whose file carries no serial gets the serial from the file name, listed
                // once in serialNumbers.
                if (gm.gaugeSN == null || gm.gaugeSN.Length == 0) {
                    gm.gaugeSN = gSN;
                    if (gm.serialNumbers == null) {
                        gm.serialNumbers = new List<string>();
                    }
                    if (!gm.serialNumbers.Contains(gSN)) {
                        gm.serialNumbers.Add(gSN);
                    }
                }
                gaugeRuns.Add(gm);
            }
        }
        #endregion
        // Write out all data, for now all to the big gauge table
        public void writeAll() {
            // Needs gauge to be set. The gauge, each sensor's calibration and every run are saved
            // in that order.
            BaseGauge w = gauge;
            List<GaugeSensor> sensors;
            // The gauge is saved first so its id exists before the runs are stamped with it.
            w.updateDB(true);
            sensors = w.sensors;
            if (sensors != null) {
                foreach (GaugeSensor s in sensors) {
                    s.updateCalibration();
                }
            }
            if (gaugeRuns != null) {
                // Each run takes the gauge's values even if it was read with a different serial or
                // model.
                foreach (GaugeRunMgr rm in gaugeRuns) {
                    // Every run is re-stamped with the gauge's id, serial and model and marked for
                    // saving.
                    rm.gaugeID = gauge.gaugeID;
                    rm.gaugeSN = gauge.serialNumber;
                    rm.gaugeType = gauge.Model;
                    rm.saveToDB = true;
                    rm.updateDB();
                }
            }
        }
        /// <summary>
        /// Compare calibration data from ARD or EGX files, should match
        /// </summary>
        /// <param name="egcCal"></param>
        /// <param name="ardCal"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public int compareCalData(CalibrationData egcCal, CalibrationData ardCal, ref string msg) {
            // Counts the fields where the two calibrations differ and lists each one as "name:
            // first second" in msg. egcCal decides how many coefficients, temperatures and points
            // are compared, so ardCal's arrays must be at least as large. egcCal's string fields
            // must not be null.
            int cnt = 0;
            StringBuilder sb = new StringBuilder();
            string t1, t2;
            if (egcCal.rev != ardCal.rev) {
                sb.AppendFormat("Rev: {0} {1}\n", egcCal.rev, ardCal.rev);
                cnt++;
            }
            // String fields are compared with Equals, so a null on the egcCal side throws.
            if (!egcCal.gaugeSN.Equals(ardCal.gaugeSN)) {
                sb.AppendFormat("GaugeSN: {0} {1}\n", egcCal.gaugeSN, ardCal.gaugeSN);
                cnt++;

            }
            if (!egcCal.GaugePR.Equals(ardCal.GaugePR)) {
                sb.AppendFormat("GaugePR: {0} {1}\n", egcCal.GaugePR, ardCal.GaugePR);
                cnt++;
            }
            if (!egcCal.DateCalib.Equals(ardCal.DateCalib)) {
                sb.AppendFormat("DateCalib: {0} {1}\n", egcCal.DateCalib, ardCal.DateCalib);
                cnt++;
            }
            if (!egcCal.DateVerified.Equals(ardCal.DateVerified)) {
                sb.AppendFormat("DateVerified: {0} {1}\n", egcCal.DateVerified, ardCal.DateVerified);
                cnt++;
            }

            // The model is compared in the text form that getGaugeModel returns.
            if (!egcCal.getGaugeModel().Equals(ardCal.getGaugeModel())) {
                sb.AppendFormat("Model: {0} {1}\n", egcCal.getGaugeModel(), ardCal.getGaugeModel());
                cnt++;
            }

            // Frequency multipliers, types, fit orders, scale factors and offsets are compared
            // exactly, as raw values.
            if (egcCal.TFreqMult != ardCal.TFreqMult) {
                sb.AppendFormat("TFreqMult: {0} {1}\n", egcCal.TFreqMult, ardCal.TFreqMult);
                cnt++;
            }
            if (egcCal.PFreqMult != ardCal.PFreqMult) {
                sb.AppendFormat("PFreqMult: {0} {1}\n", egcCal.PFreqMult, ardCal.PFreqMult);
                cnt++;
            }

            if (egcCal.CalibType != ardCal.CalibType) {
                sb.AppendFormat("CalibType: {0} {1}\n", egcCal.CalibType, ardCal.CalibType);
                cnt++;
            }
            if (egcCal.TeGenMode != ardCal.TeGenMode) {
                sb.AppendFormat("TeGenMode: {0} {1}\n", egcCal.TeGenMode, ardCal.TeGenMode);
                cnt++;
            }
            if (egcCal.PrGenMode != ardCal.PrGenMode) {
                sb.AppendFormat("PrGenMode: {0} {1}\n", egcCal.PrGenMode, ardCal.PrGenMode);
                cnt++;
            }
            if (egcCal.TeFit != ardCal.TeFit) {
                sb.AppendFormat("TeFit: {0} {1}\n", egcCal.TeFit, ardCal.TeFit);
                cnt++;
            }
            if (egcCal.PrFit != ardCal.PrFit) {
                sb.AppendFormat("PrFit: {0} {1}\n", egcCal.PrFit, ardCal.PrFit);
                cnt++;
            }
            if (egcCal.PrFitTe != ardCal.PrFitTe) {
                sb.AppendFormat("PrFitTe: {0} {1}\n", egcCal.PrFitTe, ardCal.PrFitTe);
                cnt++;
            }
            
            if (egcCal.TScaleFactor != ardCal.TScaleFactor) {
                sb.AppendFormat("TScaleFactor: {0} {1}\n", egcCal.TScaleFactor, ardCal.TScaleFactor);
                cnt++;
            }
            if (egcCal.PScaleFactor != ardCal.PScaleFactor) {
                sb.AppendFormat("PScaleFactor: {0} {1}\n", egcCal.PScaleFactor, ardCal.PScaleFactor);
                cnt++;
            }
            if (egcCal.POffset != ardCal.POffset) {
                sb.AppendFormat("POffset: {0} {1}\n", egcCal.POffset, ardCal.POffset);
                cnt++;
            }
            if (egcCal.TOffset != ardCal.TOffset) {
                sb.AppendFormat("TOffset: {0} {1}\n", egcCal.TOffset, ardCal.TOffset);
                cnt++;
            }
            // check coeffcients
            for (int i = 0; i < egcCal.TeFit; i++) {
                // Coefficients that differ only past ten decimals are not counted. For example,
                // 1.00000000001 and 1.00000000002 both print as 1.0000000000.
                if (egcCal.TCoeff[i] != ardCal.TCoeff[i]) {
                    t1 = egcCal.TCoeff[i].ToString("F10");
                    t2 = ardCal.TCoeff[i].ToString("F10");
                    if (!t1.Equals(t2)) {
                        sb.AppendFormat("TCoeff[{0}]  {1}   {2}\n", i, egcCal.TCoeff[i], ardCal.TCoeff[i]);
                        cnt++;
                    }
                }
            }
            // The pressure coefficients are compared as a square PrFit by PrFit block.
            for (int i = 0; i < egcCal.PrFit; i++) {
                for (int j = 0; j < egcCal.PrFit; j++) {
                    if (egcCal.PrCoeff[i, j] != ardCal.PrCoeff[i, j]) {
                        t1 = egcCal.PrCoeff[i, j].ToString("F10");
                        t2 = ardCal.PrCoeff[i, j].ToString("F10");
                        if (!t1.Equals(t2)) {
                            sb.AppendFormat("PrCoeff[{0},{1}]  {2}   {3}\n",i,j, egcCal.PrCoeff[i, j], ardCal.PrCoeff[i, j]);
                            cnt++;
                        }
                    }
                }
            }
            // check temp settings            
            if (egcCal.NoTePts != ardCal.NoTePts) {
                // The counts are compared, but the loops below still use egcCal's counts.
                sb.AppendFormat("NoTePts: {0} {1}\n", egcCal.NoTePts, ardCal.NoTePts);
                cnt++;
            }
            if (egcCal.NoPrPts != ardCal.NoPrPts) {
                sb.AppendFormat("NoPrPts: {0} {1}\n", egcCal.NoPrPts, ardCal.NoPrPts);
                cnt++;
            }
            // Each calibration temperature is compared by its temperature and its frequency.
            for (int i = 0; i < egcCal.NoTePts; i++) {
                CalibrationTemp tegcCal=egcCal.calTemps[i];
                CalibrationTemp tardCal=ardCal.calTemps[i];
                if (tegcCal.temperature != tardCal.temperature) {
                    sb.AppendFormat("CalTemp[{0}].temperature  {1} {2}\n", i, tegcCal.temperature, tardCal.temperature);
                    cnt++;
                }
                if (tegcCal.tempFreq != tardCal.tempFreq) {
                    sb.AppendFormat("CalTemp[{0}].tempFreq  {1} {2}\n", i, tegcCal.tempFreq, tardCal.tempFreq);
                    cnt++;
                }
            }
            // now calpoints                        
            bool nullerror=false;
            // Cells empty in both grids are skipped. A cell empty in only one grid counts once,
            // and a cell filled in both compares four fields.
            for (int i = 0; i < egcCal.NoPrPts; i++) {
                for (int j = 0; j < egcCal.NoTePts; j++) {
                    CalibrationPoint predCal=egcCal.calPoints[i, j];
                    CalibrationPoint pardCal=ardCal.calPoints[i, j];
                    if(predCal!=null || pardCal!=null) {
                        if(predCal == null || pardCal==null) {
                            // Only the first null/non-null mismatch is written out, but every one
                            // is counted.
                            if (!nullerror) {
                                sb.AppendFormat("CalPoints[{0},{1}]  At least one doesnt match\n",i,j);
                            }
                            nullerror = true;
                            cnt++;
                        } else {
                            if (predCal.tempFreq != pardCal.tempFreq) {
                                sb.AppendFormat("CalPoints[{0},{1}].tempFreq  {2} {3}\n", i, j, predCal.tempFreq, pardCal.tempFreq);
                                cnt++;
                            }
                            if (predCal.extTemp != pardCal.extTemp) {
                                sb.AppendFormat("CalPoints[{0},{1}].extTemp   {2} {3}\n", i, j, predCal.extTemp, pardCal.extTemp);
                                cnt++;
                            }
                            // pressFreq are slightly different between the files
                            if (Math.Round(predCal.pressFreq, 4) != Math.Round(pardCal.pressFreq, 4)) {
                                // Pressure frequencies match when they agree to four decimals. For
                                // example, 1234.56781 and 1234.56779 both round to 1234.5678.
                                sb.AppendFormat("CalPoints[{0},{1}].pressFreq   {2} {3}\n", i, j, predCal.pressFreq, pardCal.pressFreq);
                                cnt++;
                            }
                            if (predCal.extPressure != pardCal.extPressure) {
                                sb.AppendFormat("CalPoints[{0},{1}].extPressure   {2} {3}\n", i, j, predCal.extPressure, pardCal.extPressure);
                                cnt++;
                            }
                        }
                    }
                }
            }

            // msg is filled only when the caller passes a non-null string. The count is returned
            // either way.
            if (msg != null) {
                msg = sb.ToString();
            }
            return cnt;
        }
        /// <summary>
        /// Copies the first suitable sensor calibration into the FSK configuration: channel 1 gets
        /// the temperature coefficients and channel 2 the pressure fit. Nothing happens without a
        /// gauge, sensors or config.
        /// </summary>
        public void loadFSKConfig(FSKConfig config) {
            CalibrationData calData=null;

            if (gauge == null || gauge.sensors == null || gauge.sensors.Count == 0 || config==null) {
                return;
            }
            bool found=false;
            // Sensors are checked in list order. Sensors without a calibration are skipped.
            for (int i = 0; i < gauge.sensors.Count; i++) {
                calData = gauge.sensors[i].calibration;
                if (calData != null) {
                    // A sensor qualifies when its calibration and the config are both discharge,
                    // both inlet or both vibration.
                    bool discCal=config.isDischarge() && calData.isDischarge();
                    bool inletCal=config.isInlet() && calData.isInlet();
                    bool vibCal = config.isVibration() && calData.isVibration();
                    if (discCal || vibCal || inletCal) {
                        FSKChannel fc=null;
                        if (discCal || inletCal) {
                            found = true;
                            fc = config.channels[1];
                            fc.serial = calData.SensorName;
                            // Only curve-fit calibrations get the converted copy. Any other type
                            // hands over the calibration's own TCoeff array, so channel and
                            // calibration then share one array.
                            if (calData.CalibType == (byte)CalibrationData.CalibrationTypes.CurveFit) {
                                if(calData.TCoeff!=null) {
                                    fc.coeff = new double[calData.TCoeff.Length];
                                    for (int i1 = 0; i1 < calData.TCoeff.Length; i1++) {
                                        // Coefficients are turned from Celsius to Fahrenheit
                                        // output: every term is multiplied by 1.8, then 32 is
                                        // added to the constant term. For example, c0 = 100, c1 =
                                        // 2 becomes 212, 3.6.
                                        fc.coeff[i1] = calData.TCoeff[i1] * 1.8;
                                        if (i1 == 0) {
                                            // Only the constant term takes the +32 offset; the
                                            // higher-order terms only scale.
                                            fc.coeff[i1] += 32;
                                        }
                                    }
                                } else {
                                    fc.coeff = null;
                                }                                
                            } else {
                                fc.coeff = calData.TCoeff;
                            }
                            fc.polyFit = calData.TeFit;

                            // Channel 2 receives the pressure fit, temperature list, temperature
                            // compensation coefficients and dates of the same calibration.
                            fc = config.channels[2];
                            // The channel's calib type is one higher than CalibType.
                            fc.calibType = calData.CalibType+1;
                            fc.polyFit = calData.PrFit;
                            fc.prCoeff = calData.PrCoeff;
                            fc.calTemps = calData.calibTemps;
                            fc.noOfTemps = calData.NoTemps;
                            fc.serial = calData.SensorName;
                            fc.tcCoeff = calData.TCCoeff;
                            fc.tCompFit = calData.TeFit;
                            fc.dateCalib = calData.DateCalib;
                            fc.dateVerified = calData.DateVerified;
                            
                        }
                        // A vibration match fills channel 1 with the raw coefficients and leaves
                        // channel 2 unchanged.
                        if (vibCal) {
                            found = true;
                            fc = config.channels[1];
                            fc.serial = calData.SensorName;
                            fc.coeff = calData.TCoeff;
                            fc.polyFit = calData.TeFit;
                        }
                        // The first sensor whose kind matches the config fills the channels.
                        if (found) {
                            break;
                        }
                    }
                }
            }
        }
        #region Read Text
        /// <summary>
        /// Reads one raw text run into rd. The first loop scans header lines for the gauge type,
        /// serials, file revision and column headings, until a Calibration or Audit marker or an
        /// ESP Enabled block. The second loop turns each data row into a point. Returns false when
        /// no header was recognised or the headers are rejected; otherwise true when at least one
        /// point was added.
        /// </summary>
        public bool loadTextFile(GaugeRunMgr rd, string filename) {
            // ESP rows have no times of their own and are spaced 12 seconds apart.
            double tdelta=12;

            // The path is recorded before the file is opened.
            rd.path = filename;
            rd.saveToDB = false;
            bool alldone;
            int fileVer = 0;
            Parser p = new Parser();
            // p.find moves to the next line that contains any of these twelve markers; the checks
            // below test which one it was.
            string[] stops = new string[12];
            stops[0] = "GaugeSN";
            stops[1] = "Gauges";
            stops[2] = "Column Heading";
            stops[3] = "Calibration Data";
            stops[4] = "Audit Data";
            stops[5] = "Enabled";
            stops[6] = "Type";
            stops[7] = "Firmware";
            stops[8] = "Software";
            stops[9] = "File Revision";
            stops[10] = "FSK";
            stops[11] = "SPS";

            p.open(filename);
            alldone = false;
            // cols maps each header field position to a column code, with 0 meaning unmapped. A
            // header with more than 24 fields throws when its extra fields are stored.
            int[] cols = new int[24];
            if (columnDictionary == null) {
                initColumnDictionary();
            }
            // Points are added to any list the run already holds.
            if (rd.cdata == null) {
                rd.cdata = new List<GaugePoint>();
            }
            bool colHeadingLine = false;
            int noItem = 0;
            while (p.find(stops)) {
                // A gauge-type line gives the type after its colon, or the whole trimmed line. The
                // next line is read in case it holds the serial.
                if (p.contains("SPS") || p.contains("FSK") || p.contains("ESP") || p.contains("SCOUT-3000")) {
                    if (p.contains(":")) {
                        p.splitLine(":", true);
                        rd.gaugeType = p[1];
                    } else {
                        rd.gaugeType = p.getLine().Trim();
                    }
                    p.readLine();
                    if (p.contains("SERIAL")) {
                        p.splitLine(":", true);
                        rd.gaugeSN = p[1];
                    }
                }
                if (p.contains("File Revision")) {
                    p.splitLine(":", true);
                    // The revision decides how data rows are read later. Version 1 rows are split
                    // on commas. A revision that is not a number makes Convert.ToInt32 throw.
                    fileVer = Convert.ToInt32(p[1].Replace(",", string.Empty).Trim());
                }
                // Any line containing Type replaces the gauge type with the text after its colon.
                if (p.contains("Type")) {
                    p.splitLine(":", true);
                    rd.gaugeType = p[1].Replace(",", string.Empty).Trim();
                }
                if (p.contains("Firmware")) {
                    p.splitLine(":", true);
                    rd.firmWare = p[1].Trim();
                }
                if (p.contains("Software")) {
                    p.splitLine(":", true);
                    rd.program = p[1].Trim();
                }
                // The line is split on colons and commas, and field 1 holds the first serial.
                // Finding it also counts as finding the header, and the gauge's serial, if a gauge
                // exists, is set to it.
                if (p.contains("GaugeSN") || p.contains("Gauges")) {
                    p.splitLine(":,", true);
                    colHeadingLine = true;
                    // A trailing I, D, V or P is cut off the run's serial.
                    string lastchar = p[1].Substring(p[1].Length - 1, 1);
                    if ("IDVP".Contains(lastchar)) {
                        rd.gaugeSN = p[1].Substring(0, p[1].Length - 1);
                    } else {
                        rd.gaugeSN = p[1];
                    }
                    rd.gaugeSN=rd.gaugeSN.Trim();
                    rd.usesDischarge = false;
                    rd.usesVibration = false;
                    if (gauge != null) {
                        gauge.serialNumber = rd.gaugeSN;
                    }
                    // More than two fields means a list of sensor serials. A D or V in a serial
                    // marks the discharge or vibration data in use.
                    if (p.dataCount() > 2) {
                        rd.serialNumbers = new List<string>();
                        for (int serialNo = 1; serialNo < p.dataCount(); serialNo++) {
                            if (gauge != null) {
                                gauge.addSensor(p[serialNo].Trim(), "");
                            }
                            rd.serialNumbers.Add(p[serialNo].Trim());
                            if (p[serialNo].Contains("D")) {
                                rd.usesDischarge = true;
                            }
                            if (p[serialNo].Contains("V")) {
                                rd.usesVibration = true;
                            }
                        }
                    }
                }
                // The line after the marker holds the comma-separated headers. All column codes
                // are cleared first, so only the latest heading line counts.
                if (p.contains("Column Heading")) {
                    colHeadingLine = true;
                    p.skipLine();
                    p.splitLine();
                    string fldname;

                    for (int i = 0; i < cols.Length; i++) {
                        cols[i] = 0;
                    }
                    bool o1duplicate=false, onematch=false;
                    // Data rows are later accepted only when their field count equals this header
                    // count.
                    noItem = p.dataCount();
                    // First pass: each header is checked against the gauge features, and any unit
                    // in parentheses is recorded for that feature.
                    for (int i = 0; i < p.dataCount(); ++i) {
                        string unit = "";
                        fldname = p[i];
                        bool haveUnit = false;
                        // A unit in parentheses is removed from the header and stored per feature
                        // with degree signs and brackets stripped.
                        if (fldname.Contains("(")) {
                            int sPosUnits = fldname.IndexOf('(');
                            int ePosUnits = fldname.IndexOf(')') + 1;
                            unit = fldname.Substring(sPosUnits, ePosUnits - sPosUnits);
                            p[i]=p[i].Replace(unit, string.Empty);
                            haveUnit = true;
                        }
                        if (unit.Length == 0) {
                            unit = fldname;
                        }
                        GaugeFeature gf = GaugeFeature.None;
                        // A gauge object is built for each header, using the run's type and
                        // serial, just to look up the feature, so the serial line must come before
                        // the heading line.
                        gf = createGauge(rd.gaugeType, rd.gaugeSN, rd.gaugeSN).GetGaugeFeatureByColumnName(p[i].Replace("+HS", string.Empty).Trim());                        
                        if (gf != GaugeFeature.None) {
                            rd.EnabledFeatures.Add(gf);
                            if (haveUnit) {
                                rd.FeatureUnits.Add(gf.ToString(), unit.Replace("°", string.Empty).Replace("(", string.Empty).Replace(")", string.Empty));
                            }
                        }
                    }
                    // Second pass: upper-case headers give the high-speed channel list and the
                    // column code for each position.
                    for (int i = 0; i < p.dataCount(); ++i) {
                        fldname = p[i].ToUpper();
                        // track high speed 
                        if (fldname.Contains("+HS")) {
                            // Only these exact upper-case spellings, dots included, add a
                            // high-speed channel.
                            switch (fldname) {
                                case "INLETTEMP.+HS":
                                    rd.HighSpeedChans.Add("IT");
                                    break;
                                case "INLETPRESS.+HS":
                                    rd.HighSpeedChans.Add("IP");
                                    break;
                                case "DISCHARGEPRESS+HS":
                                    rd.HighSpeedChans.Add("DP");
                                    break;
                                case "VIBX+HS":
                                    rd.HighSpeedChans.Add("VX");
                                    break;
                                case "VIBY+HS":
                                    rd.HighSpeedChans.Add("VY");
                                    break;
                                case "WATERCUT+HS":
                                    rd.HighSpeedChans.Add("WC");
                                    break;
                                case "LINEVOLT+HS":
                                    rd.HighSpeedChans.Add("LV");
                                    break;
                                case "LEAKAGE+HS":
                                    rd.HighSpeedChans.Add("LA");
                                    break;
                                case "MOTORTEMP+HS":
                                    rd.HighSpeedChans.Add("MT");
                                    break;
                                case "WYE+HS":
                                    rd.HighSpeedChans.Add("WY");
                                    break;
                            }
                        }
                        // Headers are matched after removing +HS, dots and outer spaces. For
                        // example, INLETTEMP.+HS becomes INLETTEMP.
                        fldname = fldname.Replace("+HS", string.Empty).Replace(".", string.Empty).Trim();
                        if (columnDictionary.ContainsKey(fldname)) {
                            int fld = columnDictionary[fldname];
                            // Duplicates are checked only among nonzero codes already stored.
                            if (fld != 0) {
                                // A nonzero code that appears twice makes the headers ambiguous.
                                for (int j = 0; j < cols.Length; j++) {
                                    if (fld == cols[j]) {
                                        o1duplicate = true;
                                    }
                                }
                            }
                            cols[i] = fld;
                            // Codes 12 and 13 mark the run as having vibration data.
                            if (fld == 12 || fld == 13) {
                                rd.hasVibration = true;
                            }
                        } else {
                            onematch=true;
                        }
                    }
                    // Any unknown or repeated header aborts the load with a message, and false is
                    // returned.
                    if(o1duplicate  || onematch) {
                        // The message box blocks until the user closes it, then the method returns
                        // false.
                        System.Windows.Forms.MessageBox.Show("Raw Data File Contains Ambiguous or Un-recognized Column Headers");
                        colHeadingLine = false;
                        return colHeadingLine;
                    }

                }
                // The Calibration or Audit marker ends the header scan. The data rows follow.
                if (p.contains("Calibration Data") || p.contains("Audit")) {
                    if (p.contains("Audit")) {
                        rd.dataType = "A";
                    } else {
                        rd.dataType = "C";
                    }
                    break;
                }
                // For gauge types other than SPS and FSK, an Enabled line starts an ESP block: the
                // Enabled line, then two header lines. A blank first header line is skipped.
                if (p.contains("Enabled") && !(rd.gaugeType == "SPS" || rd.gaugeType == "FSK")) {
                
                    string lnEnabled=p.getLine();
                    p.skipLine();
                    string lnHdr1=p.getLine();
                    p.skipLine();
                    if(string.IsNullOrEmpty(lnHdr1)) {
                        lnHdr1=p.getLine();
                        p.skipLine();
                    }
                    string lnHdr2=p.getLine();
                    // The block is parsed only when the loaded gauge is an ESPGauge. Either way it
                    // ends the header scan.
                    ESPGauge espGauge = gauge as ESPGauge;
                    if (espGauge != null) {
                        espGauge.enabledStr = lnEnabled;
                        espGauge.calHdr1 = lnHdr1;
                        espGauge.calHdr2 = lnHdr2;
                        // Each header line is split on commas with repeated spaces squeezed, and
                        // the words are stored so mapDataColumns can map the data columns.
                        p.splitLine(espGauge.calHdr1, ",", true);
                        p.squeezeSpaces();
                        espGauge.calibrationHdrs = p.getWordArray();
                        p.splitLine(espGauge.calHdr2, ",", true);
                        p.squeezeSpaces();
                        espGauge.calibrationHdrs2 = p.getWordArray();
                        espGauge.mapDataColumns("C");
                        espGauge.hasDataMap();
                        // DAta beginning
                        p.skipLine();
                        string tmestr = "";
                        DateTime sdate;
                        if (DateTime.TryParse(tmestr, out sdate)) {
                            
                            while (!p.eof()) {
                                GaugePoint wp = new GaugePoint();
                                string ln = p.getLine();
                                wp.dt=sdate;
                                if (espGauge.parseData(wp, sdate, ln, false)) {
                                    wp.dt = sdate;
                                    rd.addPoint(wp);
                                }
                                sdate += TimeSpan.FromSeconds(tdelta);
                                p.skipLine();
                            }
                        }
                        // With points read, the run's start, end and count come from the first and
                        // last points, and a CAL FREQ header sets point type B.
                        if (rd.cdata != null && rd.cdata.Count > 0) {
							rd.started = rd.cdata[0].dt;
							rd.ended = rd.cdata[rd.cdata.Count - 1].dt;
                            rd.pointCount = rd.cdata.Count;
                            // check column name for pcp vs B
                            if(espGauge.calibrationHdrs2.Contains("CAL FREQ")) {
                                rd.pointType = "B";
                            }
                        }
                    }
                    colHeadingLine = true;
                    break;                    

                }
                // Lines that none of the checks above ended on are passed over before the next
                // marker search.
                p.skipLine();
            }
            // Without a serial, heading or ESP block, the file is treated as having no usable
            // data.
            if (!colHeadingLine) {
                return false;
            }

            // Audit files of other gauge types move codes 18, 19, 27, 20 and 28 to 22 through 26.
            if (rd.isAuditData() && !rd.gaugeType.Equals("GIC") && !rd.gaugeType.Equals("SPS") && !rd.gaugeType.Equals("FSK") && !rd.gaugeType.Contains("ESP") && !rd.gaugeType.Equals("Scout-3000")) {
                    // Every slot, mapped or not, goes through the switch; codes not listed keep
                    // their value.
                    for (int i = 0; i < cols.Length; i++) {
                        int n = cols[i];
                        switch (n) {
                            case 18:
                                n = 22;
                                break;
                            case 19:
                                n = 23;
                                break;
                            case 27:
                                n = 24;
                                break;
                            case 20:
                                n = 25;
                                break;
                            case 28:
                                n = 26;
                                break;
                        }
                        cols[i] = n;
                    }
            } 
            string s;
            GaugePoint w;
            // firstDate is the origin for elapsed time.
            DateTime firstDate=DateTime.MinValue;
            int firstRead = 0;
            int bcols = 0;
            // Each pass reads one row. colHeadingLine now means "keep this row" and starts true
            // for each row.
            while (!p.eof()) {
                colHeadingLine = true;
                // Version 1 rows are read as whole lines and split on commas; other versions use
                // the parser's readNext.
                if (fileVer != 1) {
                    p.readNext();
                } else {
                    p.readLine();
                    p.splitLine(",", false);
                }
                // Rows whose field count differs from the header are skipped.
                if (p.dataCount() != noItem) {
                    colHeadingLine = false;
                    continue;
                }
                // init gives each point its starting values before the row fills it.
                w = new GaugePoint();
                w.init();
                // Date and time sit in separate fields when the first has '-' and the second ':'.
                if(p[0].Contains("-") && p[1].Contains(":")) {
                    w.dt=p.getDateTime(p[0] + " " + p[1]);
                } else if (fileVer == 1) {
                    w.dt = p.getDateTime(p[0]);
                } else {
                    // The date comes from the leading fields, and an invalid date marks the row
                    // for rejection.
                    w.dt = p.getDateTime(0, 3);
                    if (!p.validDate) {
                        colHeadingLine = false;
                    }
                }
                // The first row read sets the origin for elapsed hours, even if that row is later
                // rejected.
                if (firstRead++ == 0) {
                    firstDate = w.dt;
                }
                // For example, a row 30 minutes after the first one gets et = 0.5.
                w.et = w.dt.Subtract(firstDate).TotalHours;
                // External pressure and temperature sit in fields 3 and 4 when both columns are
                // present. Non-numeric text reads as 0.
                if (p.dataCount() >  4 && cols.Contains(4) && cols.Contains(5) ) {
                    if (p.isNumeric(3)) {
                        w.extPress = p.getDouble(3);
                    } else {
                        w.extPress = 0;
                    }
                    if (p.isNumeric(4)) {
                        w.extTemp = p.getDouble(4);
                    } else {
                        w.extTemp = 0;
                    }
                    // With external pressure and temperature present, mapped fields start at
                    // position 5, otherwise at 2.
                    bcols = 5;
                } else {
                    bcols = 2;                    
                }
                // bcols is where mapped data fields start: 2 or 5 by default, 4 for GIC, and 3 for
                // SPS, FSK, ESP and SCOUT-3000 (1 in file version 1).
                if (rd.gaugeType.Equals("GIC")) {
                    bcols = 4;                    
                }
                if (rd.gaugeType.Equals("SPS") || rd.gaugeType.Equals("FSK") || rd.gaugeType.Contains("ESP") || rd.gaugeType.Equals("SCOUT-3000")) {
                    bcols = 3;
                    if (fileVer == 1) {
                        bcols = 1;
                    }
                }
               
                // Header position i and data field i share an index, so cols[i] names the meaning
                // of field i.
                for (int i = bcols; i < cols.Length; i++) {
                    int n = cols[i];
                    // A zero code ends the mapped columns.
                    if (n == 0) {
                        break;
                    }
                    // Code 6 only sets the run's serial when none was read from the header.
                    if (n == 6) { // serial number
                        if (rd.gaugeSN == null || rd.gaugeSN.Length == 0) {
                            rd.gaugeSN = p[i];
                        }
                        continue;
                    } else {
                        // Every other code is written into the point by ESPGauge.setPoint.
                        ESPGauge.setPoint(w, n, p[i]);
                    }
                }
                // Calibration rows are kept only with a positive pressure frequency and, where
                // used, nonzero discharge or vibration temperature frequencies.
                if (rd.dataType.Equals("C")) {
                    // A calibration row with pressure frequency of zero or below is rejected.
                    if (w.pressFreq <= 0 && !alldone) {
                        colHeadingLine = false;
                    }

                    // Runs with discharge data also need both discharge frequencies nonzero.
                    if (rd.usesDischarge) {
                        if (w.dischPressFreq == 0 || w.dischTempFreq == 0) {
                            colHeadingLine = false;
                        }
                    }
                    if (rd.usesVibration) {
                        if (w.vibeTempFreq == 0) {
                            colHeadingLine = false;
                        }
                    }
                }

                // Only rows that passed every check become points.
                if (colHeadingLine) {
                    rd.addPoint(w);
                    
                }
            }
            // started and ended are the first and last accepted points in file order.
            if (rd.cdata != null && rd.cdata.Count > 0) {
                w = rd.cdata[0];
                rd.started = w.dt;
                w = rd.cdata[rd.cdata.Count - 1];
                rd.ended = w.dt;
            }
            return rd.cdata.Count > 0;
        }
        #endregion
        // Dictionary used to convert header for each column to a column number
        public static void initColumnDictionary() {
            // Many header spellings share one column code. Codes 12 and 13 mark vibration X and Y.
            columnDictionary = new Dictionary<string, short>();
            // Dictionary.Add throws on a repeated key, so each spelling may appear only once, and
            // a second call rebuilds the whole map.
            columnDictionary.Add("DATE", (short)1);
            columnDictionary.Add("TIME", (short)3);
            columnDictionary.Add("YEAR", (short)2);
            columnDictionary.Add("DATE/TIME", (short)1);
            columnDictionary.Add("PRESS", (short)4);
            columnDictionary.Add("TEMP", (short)5);
            columnDictionary.Add("SERIALNUMBER", (short)6);
            columnDictionary.Add("GAUGESN", (short)6);
            columnDictionary.Add("SERIAL", (short)6);
            columnDictionary.Add("INTAKETEMP", (short)9);
            columnDictionary.Add("INLETTEMP", (short)9);
            columnDictionary.Add("GAUGETEMP", (short)9);
            columnDictionary.Add("GAUGEETTEMPFREQ", (short)9);
            columnDictionary.Add("ITEMPFREQ", (short)9);
            columnDictionary.Add("TEMPFREQ", (short)9);
            columnDictionary.Add("INTAKERTDOHMS", (short)9);
            columnDictionary.Add("INLETRTDOHMS", (short)9);
            columnDictionary.Add("INLETTEMPFREQ.", (short)14);
            columnDictionary.Add("INLETPRESS", (short)7);
            columnDictionary.Add("INTAKEPRES", (short)7);
            columnDictionary.Add("GAUGEPRES", (short)7);
            columnDictionary.Add("PRESSFREQ", (short)7);
            columnDictionary.Add("IPRESSFREQ", (short)7);
            columnDictionary.Add("INTAKEPRESFREQ", (short)7);
            columnDictionary.Add("INLETPRESFREQ", (short)7);
            columnDictionary.Add("PRES FREQ", (short)7);
            columnDictionary.Add("INLETPRESSFREQ.", (short)7);

            columnDictionary.Add("OUTLETTEMPFREQ", (short)10);
            columnDictionary.Add("DTEMPFREQ", (short)10);
            columnDictionary.Add("DISCHARGETEMPFREQ.", (short)10);
            columnDictionary.Add("DISCHARGETEMP", (short)10);

            columnDictionary.Add("OUTLETPRESS", (short)11);
            columnDictionary.Add("OUTLETPRESFREQ", (short)11);
            columnDictionary.Add("DPRESS", (short)11);
            columnDictionary.Add("DISCHARGEPRESS", (short)11);
            columnDictionary.Add("DPRESSFREQ", (short)11);
            columnDictionary.Add("DISCHARGEPRESSFREQ.", (short)11);

            columnDictionary.Add("MOTORTEMP",(short)8);      // need when not a dual gauge
            columnDictionary.Add("MOTORRTDOHMS",(short)8);   
            
            columnDictionary.Add("VIBXGS", (short)12);
            columnDictionary.Add("VIBYGS", (short)13);
            columnDictionary.Add("VIBXABSGS", (short)12);
            columnDictionary.Add("VIBYABSGS", (short)13);
            columnDictionary.Add("VIBEX", (short)12);
            columnDictionary.Add("VIBEY", (short)13);
            columnDictionary.Add("VIBX%DUTY", (short)12);
            columnDictionary.Add("VIBY%DUTY", (short)13);
            columnDictionary.Add("VIBX", (short)12);
            columnDictionary.Add("VIBY", (short)13);

            columnDictionary.Add("VTEMPFREQ", (short)14);

            columnDictionary.Add("WATERCUT", (short)15);
            columnDictionary.Add("LINEADC", (short)16);
            columnDictionary.Add("LINEAMPS", (short)16);
            columnDictionary.Add("LINEMAMPS", (short)16);
            columnDictionary.Add("LINEmAMPS", (short)16);
            columnDictionary.Add("LEAKAGE", (short)16);

            columnDictionary.Add("LINEVOLT", (short)21);
            // SPARE1 and VIBZ share code 17, and WYE uses code 33.
            columnDictionary.Add("SPARE1", (short)17);
            columnDictionary.Add("VIBZ", (short)17);
            columnDictionary.Add("WYE", (short)33);
        }
        public string getBaseFileName(string path) {
            string ret = path;
            // Returns the text after the last backslash, or the whole path if there is none.
            int pos = path.LastIndexOf("\\");
            // For example, C:\d\a.txt gives a.txt, and a path ending in a backslash gives an empty
            // string.
            if (pos >= 0) {
                ret = path.Substring(pos = pos + 1);
            }
            return ret;
        }
        /// <summary>
        /// Looks for a stable stretch at the start of each run and turns it into temperature or
        /// pressure steps. Each run is tested once, on its first point and the stableTime points
        /// after it.
        /// </summary>
        public List<CalibrationStep> autoPickSteps() {
            List<CalibrationStep> ret = new List<CalibrationStep>();
            double tempp, press;
            // The same ±0.02 band is used for temperature and for pressure.
            double tolerance1=0.02;
            double tolerance2=0.02;
            int sensorCount;
            int testTime=0;
            // A step counts as stable when the next samples stay within ±0.02 of the first in both
            // temperature and pressure.
            int stableTime=5;
            // cstep is the step being extended. The first stable run fills it; later stable runs
            // either extend it or start a new one.
            CalibrationStep cstep = new CalibrationStep();
            cstep.stepType = "";
            cstep.tempPoint = 0;
            cstep.value = 0;
            cstep.Start = DateTime.MinValue;
            
            // The windows have stableTime slots and are reused for every run.
            double[] temps=new double[stableTime];
            double[] presses=new double[stableTime];
            tempp = press = 0;
            sensorCount = 0;
            GaugePoint gp;
            DateTime stb = DateTime.MinValue;
            DateTime edb = DateTime.MinValue;

            foreach (GaugeRunMgr r in gaugeRuns) {
                sensorCount = 0;
                int k = 0;
                if (r.cdata != null) {
                    // sensorCount is 0 here, so the reference point is always the run's first
                    // point.
                    gp = r.cdata[sensorCount];
                    stb = gp.dt;
                    tempp = gp.extTemp;
                    press = gp.extPress;
                    // Up to stableTime points after the reference fill the windows, and edb
                    // becomes the time of the last point read.
                    for (int i = sensorCount + 1; i <= sensorCount + stableTime; i++) {
                        if (i < r.cdata.Count) {
                            gp = r.cdata[i];
                            edb = gp.dt;
                            temps[k] = gp.extTemp;
                            presses[k++] = gp.extPress;
                        }
                    }
                }
                bool allGoodTemps = true;
                bool allGoodPress = true;
                k = 0;
                // The scan stops at the first sample outside the band. For example, a reference
                // temperature of 100.00 and a sample of 100.03 end the scan and the run gives no
                // step.
                for (; k < stableTime && allGoodTemps && allGoodPress; k++) {
                    if (temps[k] > tempp + tolerance1 || temps[k] < tempp - tolerance1) {
                        allGoodTemps = false;
                    }
                    if (presses[k] > press + tolerance2 || presses[k] < press - tolerance2) {
                        allGoodPress = false;
                    }
                }

                // The two flags are combined with the non-short-circuit &, which gives the same
                // result as && here.
                if (allGoodTemps & allGoodPress) {
                    // The first stable run always opens a temperature step at its reference
                    // temperature.
                    if (ret.Count == 0) {
                        cstep.tempPoint = tempp;
                        cstep.Start = stb;
                        cstep.stepType = "T";
                        cstep.value = tempp;
                        cstep.valueType = "T";
                        ret.Add(cstep);
                    } else if (cstep.tempPoint != tempp) {
                        cstep = new CalibrationStep();
                        cstep.tempPoint = tempp;
                        cstep.stepType = "T";
                        cstep.Start = stb;
                        cstep.value = press;
                        cstep.valueType = "T";
                        ret.Add(cstep);
                    } else if (cstep.isPressure() && cstep.value != press) {
                        cstep = new CalibrationStep();
                        cstep.tempPoint = tempp;
                        cstep.stepType = "P";
                        cstep.Start = stb;
                        cstep.value = press;
                        cstep.valueType = "P";
                        ret.Add(cstep);
                    }
                    // Each stable run moves the current step's end to the last sample time read.
                    cstep.dtEnded = edb;
                }
                sensorCount += k;
            }
            return ret;
        }
        /// <summary>
        /// Finds the calibration batch of the first run and picks points with that batch's steps.
        /// gaugeRuns needs at least one run; with no batch found, the result is false.
        /// </summary>
        public bool autoPickPoints() {
            bool ret = false;
            GaugeRunMgr rm = gaugeRuns[0];

            // The batch is found through the first run's batch detail id.
            List<CalibrationBatch> cbs = CalibrationBatch.getListWhere(String.Format("calbatchID in (select calbatchID from calbatchdtl where calbatchdtlid='{0}')", rm.calBatchDtlID),true,true);
            // The first batch returned supplies the steps, and getSteps receives this manager.
            if (cbs.Count > 0) {
                CalibrationBatch cb = cbs[0];
                ret = autoPickPoints(cb.getSteps(this));
            }
            return ret;
        }
		/// <summary>
		/// Keeps only enabled steps, gives a null step type an empty string, and passes them on as
		/// plain calibration steps.
		/// </summary>
		public bool autoPickPoints(List<CalibrationStepSynch> steps) {
			List<CalibrationStep> fsteps=new List<CalibrationStep>();
			foreach(CalibrationStepSynch c in steps) {
				if(c.Enabled) {
					if(c.stepType==null) {
						c.stepType="";
					}
					fsteps.Add(c);
				}
			}
			return autoPickPoints(fsteps);
		}
        /// <summary>
        /// For each enabled reference step, takes the raw point shortly before the step ends and
        /// adds it to every sensor's grid at the current temperature and pressure index, then
        /// checks the points and generates coefficients. Problems are gathered in messages and make
        /// the result false, but processing goes on wherever it can.
        /// </summary>
        public bool autoPickPoints(List<CalibrationStep> steps) {
            bool ret = true;
            messages = "";

            // MaxValue stands for no reference step found. With it, only undated runs load points
            // below.
            DateTime dateLastDataStarted = DateTime.MaxValue;
            StringBuilder sb=new StringBuilder();

            // No steps at all give an immediate false with a message.
            if (steps == null || steps.Count == 0) {
                messages = "No Calibration Steps Found";
                return false;
            }
			// lastAutoAction is updated at each stage so its last value shows how far the method
			// got.
			lastAutoAction="initPickPoints";
			foreach (CalibrationStep s in steps) {
				if (s != null && s.isRefStep() && s.Enabled) {
					dateLastDataStarted = s.dtStarted;
					break;
				}
			}
            // A step with an unset time is reported and makes the result false, but is still
            // processed later.
            foreach (CalibrationStep cs in steps) {
                if (cs != null && cs.isRefStep() && cs.Enabled) {
                    // Dates in 1980 or earlier count as unset times.
                    if (dateLastDataStarted.Year <= 1980 || cs.dtEnded.Year <= 1980) {
                        sb.AppendFormat("Invalid start/stop times for step #{0}  TempPoint {1}  {2} {3}\r\n", cs.seq, cs.tempPoint, cs.stepType, cs.value);
                        ret = false;
                    }
                }
            }
            
            // get points in runs if needed
            {

				lastAutoAction="initGetPoints";
                // Runs that already have points are not reloaded.
                foreach (GaugeRunMgr r in gaugeRuns) {
                    // Only runs from the first reference step onward, or undated runs, have their
                    // points loaded.
                    if (r.started >= dateLastDataStarted || r.started.Year<1980) {
                        if(!r.hasPoints()) {
                            r.getPoints(GaugeRunMgr.DataFilterTypes.None);
                        }
                    }
                }
            }
            // Sensor flags are updated now that run points are loaded.
            this.setSensorFlags();
            // Each point is sampled 120 s before the step ends.
            double seconds = 120;   //2 min
            #region open sensors
            lastAutoAction = "initGetSensors";
            // gauge.sensors must not be null. Each sensor gets its calibration if missing, is
            // stamped with the gauge's date, model, id and serial, and has its earlier calibration
            // points cleared.
            foreach(GaugeSensor s in gauge.sensors) {
				if(s.calibration==null) {
					s.getCalibration();
				}
                if (s.calibration != null) {
					// An unset calibration date on the gauge keeps the calibration's own
					// DateCalib.
					if(gauge.calibrated!=DateTime.MinValue) {
						s.calibration.DateCalib=gauge.calibrated.ToString("MM-dd-yyyy");
					}
					s.calibration.setGaugeModel(gauge.Model);
					s.calibration.gaugeID=gauge.gaugeID;
                    s.calibration.gaugeSN=gauge.serialNumber;
                }
                s.clearCalPoints();
                // ESP gauges give their calibrations the process type as model, which defaults to
                // ESP.
                if(gauge.Model!=null && gauge.Model.Equals("ESP")) {
                    if(String.IsNullOrEmpty(gauge.processType)) {
                        gauge.processType = "ESP";
                    }
                    s.calibration.setGaugeModel(gauge.processType);
                }
            }
            #endregion
            
            // Indexes start at -1 so the first step of each kind raises them to 0.
            int tempCount = -1;
            int presCount = -1;
            int auditTempCount = -1;
            int auditPresCount = -1;
            int cn = 0;
            foreach (CalibrationStep st in steps) {
                // cn counts every step, enabled or not. After the increment it is the index of the
                // following step, which the temperature lookup below reads.
                lastAutoAction=string.Format("StepLoop {0}",cn++);
				if(st.isRefStep() && st.Enabled) {
					// seconds is reset for each step, because the temperature search below lowers
					// it.
					seconds = 120;
					// A new temperature restarts the pressure index, so points fill a [pressure,
					// temperature] grid.
					if (st.isTemp()) {
						if (st.isAudit()) {
							auditTempCount++;
							auditPresCount = -1;
						} else {
							tempCount++;
							presCount = -1;
						}
					} else {
						if (st.isAudit()) {
							auditPresCount++;
						} else
							presCount++;
					}

					// last readings in cal data
					DateTime sd = st.dtEnded.Subtract(TimeSpan.FromSeconds(seconds));   //2min
					// foundRun is the run that covers the sample time; wld and wlf are only
					// partial overlaps kept as fallbacks.
					GaugeRunMgr foundRun = null;
					GaugeRunMgr wld = null, wlf = null;
					bool gradeA = false;
					// look for two min limit before time on step
					foreach (GaugeRunMgr rm in gaugeRuns) {
						// The first run that strictly spans the sample time and has points is
						// taken. Otherwise the last run spanning the step start is kept as wld,
						// and the last run starting inside the step as wlf.
						if (rm.started < sd && rm.ended > sd && rm.hasPoints()) {
							foundRun = rm;
							break;
						} else {
							if (rm.started < st.dtStarted && rm.ended > st.dtStarted) {
								wld = rm;
							}
							if (rm.started < st.dtEnded && rm.started > st.dtStarted) {
								wlf = rm;
							}
						}
					}
					// update data based on what use sees in datagrid    
					// there does appear to be some rounding going on in the cal points or GIC,
					// otherwise it wouldn't work this way 
					// the software uses full precision, so, slight differences will result

					DateTime dstart = st.dtStarted;
					// dstart, dend and match bound the later search for a point with good
					// readings. A temperature step may replace them with those of its pressure
					// step.
					DateTime dend = st.dtEnded;
					double match = st.value;
					// A temperature step takes its point from the next 14.7 psi pressure step at
					// the same temperature. The lead time shrinks by 10 s per try down to 0, for
					// at most 13 tries.
					if (st.isTemp() && steps.Count > cn) {
						// The step after this one is checked, and for a calibration step one
						// further step if that one is a pressure step not at 14.7, so cn + 1 must
						// also be a valid index then.
						bool wloop = false;
						do {
							CalibrationStep nst = steps[cn];
							if (nst.isPressure() && nst.SetPoint != 14.7 && !st.isAudit()) {
								nst = steps[cn + 1];
							}
							// An audit temperature step always looks for a 14.7 value.
							if (st.isAudit()) {
								match = 14.7;
							}
							// SetPoint is compared exactly with 14.7, and the pressure step must
							// share this step's temperature point.
							if (nst.isPressure() && nst.SetPoint == 14.7 && nst.tempPoint == st.tempPoint) {
								match = nst.value;
								sd = nst.dtEnded.Subtract(TimeSpan.FromSeconds(seconds));
								foreach (GaugeRunMgr rm in gaugeRuns) {
									if (rm.started < sd && rm.ended > sd && rm.hasPoints()) {
										foundRun = rm;
										dstart = nst.dtStarted;
										dend = nst.dtEnded;
										wloop = true;
										break;
									}
								}
							}
							// Each failed try lowers the lead time by 10 s, and the sample time of
							// the next try moves to match it.
							if (!wloop) {
								seconds -= 10;
							}
						}
						while (!wloop && seconds >= 0);

					}

					// unable to find raw data that works for this step (maybe not logged?)
					if (foundRun == null) {
						// Without a run covering the sample time, a run that only partly overlaps
						// the step is used, preferring one that starts inside it, and a warning is
						// logged.
						if (wld != null || wlf != null) {
							sb.AppendFormat("Possible Incomplete Step #{0}  @{1}  TempPoint {2}  {3} {4}\r\n", st.seq, sd, st.tempPoint, st.stepType, st.value);
							if (wlf != null) {
								foundRun = wlf;
							} else {
								foundRun = wld;
							}
						}
					}
					// A step with no run at all is reported and skipped, and the result becomes
					// false.
					if (foundRun == null) {
						sb.AppendFormat("Can't find data for step #{0}  @{1}  TempPoint {2}  {3} {4}\r\n", st.seq, sd, st.tempPoint, st.stepType, st.value);
						ret = false;
						continue;
					}
					// T or P
					char stepType = st.isTemp() ? 'T' : 'P';
					char auditType = st.isAudit() ? 'A' : 'C';
					char pressType = 'I';
					if (auditType.Equals('A')) {
						lastAutoAction=string.Format("StepLoop {0} SensorLoop Audit",cn-1);
					} else {
						lastAutoAction=string.Format("StepLoop {0} SensorLoop",cn-1);
					}
					GaugePoint gp = null;
					bool havePoint = false;
					lastAutoAction="initgetPoints";
					// The point nearest after the sample time across the run's channels is found,
					// then given a corrected pressure.
					gp = foundRun.getCorrectedPressurePoint(foundRun.getNextCombinedPoint(sd));
					// Points missing external temperature or pressure are searched again within
					// the step for the expected values.
					if (gp != null && ((gp.extTemp==0 && st.tempPoint!=0) || gp.extPress==0)) {
						lastAutoAction="fixbadpoint";
						// The search is limited to the step's start and end and aims at its
						// temperature point and the match value.
						gp = foundRun.getNextCombinedPoint(dstart, dend, gp, st.tempPoint, match);
						if ((gp.extTemp==0 && st.tempPoint!=0) || gp.extPress==0) {
							sb.AppendFormat("Error pick points for Temp {0} Press {1}",st.tempPoint,st.value);
						}
					}
					if (gp != null) {
						havePoint = true;
					}
					if (havePoint) {
						// Every sensor receives the same point, and each calibration records that
						// sensor's type.
						foreach (GaugeSensor s in gauge.sensors) {
							pressType = s.getSensorType();
							s.calibration.sensorType = pressType;

							// Audit points use their own temperature and pressure indexes.
							if (st.isAudit()) {
								s.addCalPoint(stepType, auditType, auditTempCount, auditPresCount, gp);
							} else {
								s.addCalPoint(stepType, auditType, tempCount, presCount, gp);
								// The temperature count follows the highest temperature index. The
								// pressure count only grows.
								s.calibration.NoTePts = (byte)(tempCount + 1);
								s.calibration.NoTemps=(byte)s.calibration.getNoOfUpTemps();
								if ((presCount + 1) > s.calibration.NoPrPts) {
									s.calibration.NoPrPts = (byte)(presCount + 1);
								}
							}
						}
					}
                }
            }
			lastAutoAction="Missing Point Check";
            // Each sensor's calibration is checked for missing points, even after earlier
            // failures, and the reasons are added to the messages.
            foreach (GaugeSensor s in gauge.sensors) {
                if (s.calibration.pointCheck() == false) {
                    sb.Append(s.calibration.coeffGenError);
                    ret = false;
                }
            }
            // Coefficients are generated only if no earlier step failed.
            if (ret) {
				lastAutoAction="Gen Coefficients";
                foreach (GaugeSensor s in gauge.sensors) {
                    try {
                        // Each calibration takes the sensor's name and id and the gauge model, and
                        // its pressure range is set, before generation.
                        s.calibration.SensorName = s.sensorName;
                        s.calibration.sensorID = s.sensorID;
                        s.calibration.setGaugeModel(gauge.model);
                        s.calibration.setPressureRange();
                        // set order of generation
                        if (gauge.Model != null && gauge.Model.Equals("ESP") && gauge.processType!=null) {
                            s.calibration.setGaugeModel(gauge.processType);
                        }

                        // Quartz models use fits 3/3/3, except SpyPro, which uses a temperature
                        // fit of 2.
                        if(GaugeTypes.isCalModelQuartz(gauge.model)) {
                            s.calibration.CalibType = (byte)CalibrationData.CalibrationTypes.CurveFit;
                            if(!GaugeTypes.isSpyPro(gauge.model)) {

                                s.calibration.TeFit = 3;

                            } else {
                                s.calibration.TeFit=2;
                            }
                            s.calibration.PrFit = 3;
                            s.calibration.PrFitTe = 3;
                        }
                        // The result is false if any sensor fails.
                        bool generated = s.calibration.generateCoefficients();
                        if (generated == false) {
                            ret = false;
                            sb.Append("Coefficient Generation Error '" + s.calibration.coeffGenError + "' Sensor " + s.sensorName);
                        }else {	// new recalc if in files loaded
							// After a successful generation, derived values are recomputed and the
							// calibration date is set to now.
							s.calibration.calcAfterCoefficientsChange();
							s.calibration.setCalDate(DateTime.Now);
						}
                    } catch (Exception ex) {
                        // An exception for one sensor is recorded and the next sensor is still
                        // processed.
                        sb.Append(string.Format("Error generating coefficients for sensor {0}. {1}", s.sensorName, ex.Message));
                        sb.Append(s.calibration.coeffGenError);
                        ret = false;
                    }
                }
            }
            // messages is replaced by this run's text, which is empty when nothing went wrong.
            this.messages = sb.ToString();
            return ret;
        }
        #region Write CSV
        /// <summary>
        /// Writes one sensor's CSV in four parts: a header, a point list, a frequency grid with
        /// sensitivities, and a capacitance grid. sensor.calibration must be set. The writer is
        /// flushed after each part, and the caller closes it.
        /// </summary>
        public void writeSensorCSV(StreamWriter writer,GaugeSensor sensor) {
            #region write header
            StringBuilder sb = new StringBuilder();

            // Each header line is a label and a value written by Writers.writeCSVLine; the empty
            // pair ends the block.
            Writers.writeCSVLine(sb, "Gauge Serial Number: ", gauge.serialNumber);
            Writers.writeCSVLine(sb, "Sensor Serial Number: ", sensor.sensorName);
            Writers.writeCSVLine(sb, "Range:  ", gauge.getProcessPressure().ToString());
            Writers.writeCSVLine(sb, "Date Calibrated:  ", sensor.calibration.DateCalib);
            Writers.writeCSVLine(sb, "Date Verified:  ", sensor.calibration.DateVerified);
            Writers.writeCSVLine(sb, "Model:  ", gauge.Model);
            Writers.writeCSVLine(sb, "", "");
            writer.Write(sb.ToString());
            sb.Clear();
            writer.Flush();
            #endregion
            CalibrationData cal = sensor.calibration;
            CalibrationPoint cpt;
            // One row per temperature and pressure pair. Missing points leave empty rows.
            string[,] vals = new string[cal.NoTePts * cal.NoPrPts, 6];
            int curRow = 0, curCol = 0;
            // Rows run through all pressures for each temperature, so a point lands in row j ×
            // NoPrPts + i. For example, 3 temperatures and 4 pressures give 12 rows of six fields.
            for (int j = 0; j < cal.NoTePts; j++) {
                CalibrationTemp ct = cal.calTemps[j];
                for (int i = 0; i < cal.NoPrPts; i++) {
                    curCol = 0;
                    cpt = cal.calPoints[i, j];
                    if (cpt != null) {
                        // Temperatures are written in Celsius. Stored values are Fahrenheit.
                        vals[curRow, curCol++] = PhysicalUnits.DegFToC(ct.temperature).ToString();
                        vals[curRow, curCol++] = ct.tempFreq.ToString();
                        // Calculated pressure and pressure frequency follow the temperature
                        // fields, then the point's calculated temperature in Celsius and its
                        // temperature frequency.
                        vals[curRow, curCol++] = cpt.pressCalc.ToString();
                        vals[curRow, curCol++] = cpt.pressFreq.ToString();
                        vals[curRow, curCol++] = PhysicalUnits.DegFToC(cpt.tempCalc).ToString();
                        vals[curRow, curCol++] = cpt.tempFreq.ToString();
                    }
                    curRow++;
                }
            }
            Writers.writeCSVGrid(sb, vals);
            Writers.writeCSVLine(sb, "", "");
            writer.Write(sb.ToString());
            writer.Flush();
            sb.Clear();

            #region Panel 2
            double sensorMaxTemp, sensorMinTemp, sensorMaxPress, sensorMinPress;
            // The extremes start at the opposite ends of the double range, so the first value
            // replaces both.
            sensorMinTemp = sensorMinPress = double.MaxValue;
            sensorMaxTemp = sensorMaxPress = double.MinValue;
            int maxTempIndex, maxPressIndex, minTempIndex, minPressIndex;
            maxTempIndex = maxPressIndex = minTempIndex = minPressIndex = -1;
            #region compute points min and max
            curCol = 0;
            curRow = 1;
            // vals is indexed [pressure, temperature], with index 0 of each side holding the
            // labels; one extra slot on each side holds the sensitivities.
            vals = new string[cal.NoPrPts + 2, cal.NoTePts + 2];
            for (int i = 0; i < cal.NoTePts; i++) {
                // Calculated temperatures, converted to Celsius, fill the label slots and decide
                // which temperature index is coldest and which hottest.
                double mT = PhysicalUnits.DegFToC(cal.calTemps[i].tempCalc);
                vals[0, curRow++] = mT.ToString();
                if (mT < sensorMinTemp) {
                    sensorMinTemp=mT;
                    minTempIndex=i;
                }
                if (mT > sensorMaxTemp) {
                    sensorMaxTemp = mT;
                    maxTempIndex=i;
                }
            }
            // The label slot after the last temperature marks the temperature sensitivity entries.
            vals[0, curRow] = "Hz/C";
            curCol = 1;
            curRow = 0;
            // Pressure labels come from the first temperature column, so those points must exist.
            // They also give the indexes of the lowest and highest pressures.
            for (int i = 0; i < cal.NoPrPts; i++) {
                cpt = cal.calPoints[i, curRow];
                vals[curCol++, curRow] = cpt.pressCalc.ToString();
                if (cpt.pressCalc < sensorMinPress) {
                    sensorMinPress = cpt.pressCalc;
                    minPressIndex=i;
                }
                if (cpt.pressCalc > sensorMaxPress) {
                    sensorMaxPress = cpt.pressCalc;
                    maxPressIndex=i;
                }
            }
            // The label slot after the last pressure marks the pressure sensitivity entries.
            vals[curCol, 0] = "Hz/PSI";
            curCol = 1;curRow = 1;
            double pressRange = sensorMaxPress - sensorMinPress;
            double tempRange = sensorMaxTemp - sensorMinTemp;
            // mult scales every frequency in the sensitivity and capacitance parts.
            double mult = 8;
            if(GaugeTypes.isPCP(gauge.Model)) {
                // PCP models scale frequencies by 0x200 (512) instead of 8. The factor feeds both
                // the sensitivity and the capacitance panels.
                mult = 0x200;
            }
            curRow = 1;
            for (int i = 0; i < cal.NoTePts; i++) {
                curCol = 1;
                for (int j = 0; j < cal.NoPrPts; j++) {
                    // Every cell of the grid must hold a point here, since each pressure frequency
                    // is read without a null check.
                    cpt = cal.calPoints[j, i];
                    vals[curCol++, curRow] = cpt.pressFreq.ToString();
                }                
                // Pressure sensitivity at each temperature is (frequency at the highest pressure −
                // frequency at the lowest) / pressure range × mult. For example, 1100 − 1000 Hz
                // over 5000 psi × 8 gives 0.16.
                double sensitivity=(cal.calPoints[maxPressIndex,i].pressFreq-cal.calPoints[minPressIndex,i].pressFreq)/pressRange*mult;
                vals[curCol++, curRow] = sensitivity.ToString();
                curRow++;
            }
            // Temperature sensitivities go into the slot under the Hz/C label, one per pressure.
            curRow = cal.NoTePts + 1;
            curCol = 1;
            for (int j = 0; j < cal.NoPrPts; j++) {
                // Temperature sensitivity for each pressure column is (frequency at the hottest
                // temperature − frequency at the coldest) / temperature range × mult, in the same
                // units as the Hz/C row.
                double tempSensitivity = (cal.calPoints[j, maxTempIndex].pressFreq - cal.calPoints[j, minTempIndex].pressFreq) / tempRange*mult;
                vals[curCol++, curRow] = tempSensitivity.ToString();
            }
            Writers.writeCSVLine(sb,"Gauge Frequency (Hz)", "");
            Writers.writeCSVGrid(sb, vals);
            Writers.writeCSVLine(sb, "", "");
            writer.Write(sb.ToString());
            writer.Flush();            
            #endregion
            #region compute capacitance      
            // The capacitance part reuses vals, so the temperature and pressure labels stay and
            // only the frequency cells are overwritten; a missing point leaves its cell empty.
            curCol = 1;
            for (; curCol <= cal.NoPrPts; curCol++) {
                curRow = 1;
                for (; curRow <= cal.NoTePts; curRow++) {
                    vals[curCol, curRow] = "";
                    cpt = cal.calPoints[curCol-1,curRow-1];
                    if (cpt != null) {
                        double freqx=cpt.pressFreq * mult;
                        // Capacitance comes from the scaled frequency as 1/(0.000788768·f²),
                        // divided by 1E-12. For example, f·mult = 1000 Hz gives 1/788.768 ≈
                        // 0.0012678, and 1.2678E9 after the division.
                        double capA = 1.0 / (0.0007887680000000001 * (freqx) * (freqx)) / 1E-12;
                        vals[curCol, curRow] = capA.ToString();
                    }
                }
            }
            curCol = cal.NoPrPts + 1;
            curRow = 1;
            for (; curRow <= cal.NoTePts; curRow++) {
                vals[curCol, curRow + 1] = "";
            }
            // The builder is cleared here because the frequency text was written without clearing
            // it.
            sb.Clear();
            Writers.writeCSVLine(sb,"Capacitance", "");
            Writers.writeCSVGrid(sb,vals);
            writer.Write(sb.ToString());
            writer.Flush();
            sb.Clear();
            #endregion

            #endregion
        }
        /// <summary>
        /// Writes one CSV per sensor into the folder, named after the sensor, for at most the first
        /// two sensors. gauge.sensors must hold at least one entry.
        /// </summary>
        public void writeCombinedCSV(string path) {
            if (!path.EndsWith("\\")) {
                path=path+"\\";
            }
            GaugeSensor sensor;
            sensor = gauge.sensors[0];
            if (sensor == null) {
                return;
            }
            // StreamWriter creates the file or overwrites an existing one.
            StreamWriter w=new StreamWriter(string.Format("{0}{1}.CSV",path,sensor.sensorName));
            writeSensorCSV(w, sensor);
            w.Close();
            // Sensors after the second one get no file.
            if (gauge.sensors.Count > 1) {
                sensor = gauge.sensors[1];
                // A second sensor whose name ends in V gets no CSV.
                if (!sensor.sensorName.EndsWith("V")) {
                    w=new StreamWriter(string.Format("{0}{1}.CSV",path,sensor.sensorName));
                    writeSensorCSV(w, sensor);
                    w.Close();
                }
            }
        }
		#endregion
		#region Write Cal Test Data
		/// <summary>
		/// Writes every run's points into one CSV with a single header. Optional discharge and
		/// vibration columns appear when any run with points uses them.
		/// </summary>
		public void writeRunData(string filename) {
			bool usesDisch=false;
			bool usesVib=false;
			// Motor RTD columns are always written.
			bool usesMotorTemp=true;
			
			// Only runs with points decide which optional columns exist.
			foreach(GaugeRunMgr rm in gaugeRuns) {
				if(rm.getPointCount()>0) {
					usesDisch=usesDisch || rm.usesDischarge;
					usesVib=usesVib || rm.usesVibration;
				}
			}
			StringBuilder ln=new StringBuilder();
			
			// The header order matches the write order below: date, elapsed hours, external
			// readings, pressure and temperature frequencies and calculated values, then the
			// optional groups.
			ln.Append("Date, ET, ExtTemp, ExtPress, PressureFreq, PressCalc, TempFreq, TempCalc ");
			if(usesDisch) {
				ln.Append(", DischPressureFreq, DischPressCalc ");
			}
			if(usesVib) {
				ln.Append(", VibX,  VibY");
			}
			if(usesMotorTemp) {
				ln.Append(", MotorRTDOhms, MotorRTDCalc");
			}
			StreamWriter writer=new StreamWriter(filename);
			// AutoFlush writes each row to the file as it is written.
			writer.AutoFlush=true;
			writer.WriteLine(ln.ToString());

			foreach(GaugeRunMgr rm in gaugeRuns) {
				// Every run writes with the union of discharge and vibration columns so the rows
				// line up.
				rm.usesDischarge=usesDisch;
				rm.usesVibration=usesVib;
				// Runs keep these flag values and this writer reference after the method returns.
				rm.writer=writer;
				// Every run's cdata must be non-null.
				foreach(GaugePoint wp in rm.cdata) {
					
					// Dates use a sortable 24-hour format, and elapsed time is written in hours as
					// stored.
					writer.Write("{0},{1},",wp.RunDateTime.ToString("yyyy-MM-dd HH:mm:ss"),wp.et);
					writer.Write("{0},{1},",wp.extTemp,wp.extPress);
					// The calculated temperature is written in Celsius.
					double cc=PhysicalUnits.DegFToC(wp.CalculatedTemperature);
					writer.Write("{0},{1},{2},{3}",wp.PressureFrequency,wp.CalculatedPressure,wp.tempFreq,cc);
					if(usesDisch) {
						writer.Write(",{0},{1}",wp.DischargePressureFrequency,wp.DischargeCalculatedPressure);
					}
					if(usesVib) {
						writer.Write(",{0},{1}",wp.vibeX,wp.vibeY);
					}
					if(usesMotorTemp) {
						writer.Write(",{0},{1}",wp.motorRTDOhms,wp.MotorRTDCalculated);					
					}
					writer.WriteLine();
				}
			}
			
			writer.Close();
		}
		// dataType C-calibration P-audit
		public void writeLabAnalysisFile(string filename, string dataType) {
			// Only C is checked, so any other value writes all runs.
			bool isCalData=dataType.Equals("C");
			bool usesDisch=false;
			bool usesVib=false;
			// The optional columns come from the runs that will be written and have points.
			foreach(GaugeRunMgr rm in gaugeRuns) {
				// For calibration exports only calibration runs are written. Other exports include
				// every run.
				if(!isCalData || rm.isCalData()) {
					if(rm.getPointCount()>0) {
						usesDisch=usesDisch || rm.usesDischarge;
						usesVib=usesVib || rm.usesVibration;
					}
				}
			}
			
            // The first run opens the file and writes the header, even when it is not a
            // calibration run, and its writer is used for every run.
            gaugeRuns[0].exportFile=filename;
			gaugeRuns[0].writeFileHeader(usesDisch,usesVib,isCalData);
			StreamWriter writer=gaugeRuns[0].writer;
            foreach (GaugeRunMgr rm in gaugeRuns) {
				if(!isCalData || rm.isCalData()) {
					// Each written run is switched to text storage and given the shared flags and
					// writer, then restored to its own storage mode.
					GaugeStorageMode ov=rm.storageMode;
					// Runs are written as text through the first run's writer, then their storage
					// mode is restored.
					rm.storageMode=GaugeStorageMode.Text;
					rm.usesDischarge=usesDisch;
					rm.usesVibration=usesVib;
					rm.writer=writer;
					rm.flushAllPoints();
					rm.storageMode=ov;
				}
            }
            // Closing here ends the shared writer; only the first run's writer reference is
            // cleared.
            writer.Close();
            gaugeRuns[0].writer=null;
		}
		#endregion
        //Update any objects that arent in the db as needed
        public void synchToDatabase() {
            // The gauge takes its database id before sensors are matched.
            gauge.gaugeID = gauge.getDBID(true);
            if (gauge.gaugeID > 0) { // match (one created in db) up with one created from file - gauge saves on updatedb, so both will get id
                // The database sensors of the gauge are fetched. Every sensor in memory that
                // shares a name or serial with one of them takes its sensor id and calibration
                // header id; sensorName and sensorSN must not be null.
                List<GaugeSensor> wds=GaugeSensor.getListWhere(String.Format("GaugeID={0}",gauge.gaugeID));
                foreach(GaugeSensor d in wds) {
                    if(gauge.sensors!=null) {
                        foreach(GaugeSensor s in gauge.sensors) {
                            // Sensors are matched to database rows by name or by serial.
                            if(s.sensorName.Equals(d.sensorName) || s.sensorSN.Equals(d.sensorSN)) {
                                s.sensorID=d.sensorID;
                                s.calHdrID=d.calHdrID;
                                s.gaugeID=gauge.gaugeID;
                            }
                        }
                    }
                }
            }            
            // correct gaugerun gauge id that used serial key of file
            hasRawDataInDB();
        }
        /// <summary>
        /// Each sensor updates its own in-process calibration.
        /// </summary>
        public void updateInProcessCal() {
            foreach (GaugeSensor s in gauge.sensors) {
                s.updateInprocessCal();
            }
        }
		// replaces the in process calibration
		public void replaceCalibration() {
			// check the dates on the calibrations
            foreach (GaugeSensor s in gauge.sensors) {
                // A saved calibration takes its date from the database. Otherwise the date is
                // parsed from DateCalib, or set to now when DateCalib is empty.
                if (s.calHdrID > 0) {
                    // The date is read from the database; if it is still unset, now is used.
                    s.calibration.getDateFromDB();
                    if (s.calibration.calDate == DateTime.MinValue) {
                        s.calibration.setCalDate(DateTime.Now);
                    }
                    // The gauge's calibrated date ends up as the last sensor's date.
                    gauge.calibrated = s.calibration.calDate;
                } else {
                    if (s.calibration.calDate == DateTime.MinValue) {
                        if (s.calibration.DateCalib != null && s.calibration.DateCalib.Length > 0) {

                            DateTime dt;
                            // A DateCalib that does not parse leaves calDate unset, and the
                            // gauge's calibrated date then takes that unset value.
                            if (DateTime.TryParse(s.calibration.DateCalib, out dt)) {
                                s.calibration.setCalDate(dt);
                            }
                        } else {
                            s.calibration.setCalDate(DateTime.Now);
                        }
                    }
                    gauge.calibrated = s.calibration.calDate;
                }
            }
            // After the dates are set, the gauge, calibrations and runs are all saved.
            writeAll();
        }
        #region Methods to Calc Speciflc Types
        /// <summary>
        /// Passes the temperature and the caller's found, average temperature frequency and average
        /// motor RTD to each run in turn.
        /// </summary>
        public void getAverageMotorRTD(double temp, ref int found, ref double avgTempFreq, ref double avgMotorRTD) {
            // The locals avgTF and avgRTD go to every run, so each run sees what earlier runs left
            // in them; only found and the two averages reach the caller.
            double avgTF = 0;
            double avgRTD = 0;
            if (gaugeRuns != null) {
                foreach (GaugeRunMgr rm in gaugeRuns) {
                    rm.getAverageMotorRTD(temp, ref found, ref avgTF, ref avgTempFreq, ref avgRTD, ref avgMotorRTD);
                }
            }
        }
        #endregion

        /// <summary>
        /// Each run applies the same adjustment to its raw start date, in whatever unit the run
        /// uses.
        /// </summary>
        public void onAdjustRawStartDate(double adj) {
            foreach (GaugeRunMgr gm in gaugeRuns) {
                gm.onAdjustRawStartDate(adj);
            }
        }

    }
}
