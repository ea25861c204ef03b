/*
 * Holds one gauge sensor's identity and its calibration, and moves them between memory and two
 * named database connections. Row saves go to `GaugeSensors` on the `CalData` connection. Progress
 * and results go to an `InProcess` table on `GRCOFFICE`. Every statement is built by formatting
 * values into SQL text, with text values passed through `sqlText`. `updateCalibration` saves the
 * calibration and then its audit before syncing `calHdrID` back to this sensor's row. The sensor
 * type, derived from `sensorName`, drives how points are added and which figures are reported.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MELDARA.Common;
using MELDARA.Cal;
namespace MELDARA.Gauge
{
    public class GaugeSensor
    {
        public int sensorID;
        public int gaugeID;
        public string gaugeSN;
        public int calHdrID;
        public int inProcessID;
        public string inProcStatus;
        public string sensorName;
        public string sensorSN;
        public string firmware;
        public string firmwareDate;
        public string operatorName;
        public string transducer;
        public string pCB_SN;
        public int tempRange;
        /// <summary>
        /// Not reset by `clear` and not copied by `Clone`, so a clone always starts with the value
        /// true.
        /// </summary>
        public bool tempFreqEnabled=true;

        public CalibrationData calibration;
        public AuditReportData audit;
        static string dbName = "CalData";

        public GaugeSensor()
        {
            clear();
        }
        
        /// <summary>
        /// Copies the identity fields and deep-clones calibration and audit through their own
        /// `clone` methods when present. `tempFreqEnabled` keeps the new instance's value of true.
        /// </summary>
        public GaugeSensor Clone()
        {
            GaugeSensor sensor = new GaugeSensor();
            sensor.sensorID = this.sensorID;
            sensor.gaugeID = this.gaugeID;
            sensor.gaugeSN = this.gaugeSN;
            sensor.sensorName = this.sensorName;
            sensor.sensorSN = this.sensorSN;
            sensor.firmware = this.firmware;
            sensor.firmwareDate = this.firmwareDate;
            sensor.inProcessID = this.inProcessID;
            sensor.pCB_SN = this.pCB_SN;
            sensor.calHdrID = this.calHdrID;
            sensor.transducer = this.transducer;
            sensor.tempRange = this.tempRange;
            sensor.operatorName = this.operatorName;
            sensor.inProcStatus = this.inProcStatus;
            if (calibration != null)
            {
                sensor.calibration = calibration.clone(); 
            }
            
            if (audit != null)
            {
	            sensor.audit = audit.clone();
	        }
            return sensor;
        }

        /// <summary>
        /// Resets identity fields, with `tempRange` set to -1. `transducer`, `inProcStatus`,
        /// `calibration` and `audit` are left as they are.
        /// </summary>
        public void clear()
        {
            sensorID = 0;
            gaugeID = 0;
            gaugeSN = "";
            sensorName = "";
            sensorSN = "";
            firmware = "";
            firmwareDate = "";
            inProcessID = 0;
            pCB_SN = "";
            calHdrID = 0;
            tempRange = -1;
            operatorName = "";
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal: `a'b` becomes
        /// `a''b`. Null passes through and is then formatted as an empty string by `AppendFormat`.
        /// </summary>
        static string sqlText(string value)
        {
            if (value == null)
                return value;
            return value.Replace("'", "''");
        }

        public bool insert()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Insert into GaugeSensors ");
            sb.Append("([GaugeID],[GaugeSN],[SensorName],[SensorSN],[Firmware],[FirmwareDate],[InProcessID],[PCB_SN],[CalHdrID],[transducer],tempRange,operatorName) ");
            sb.Append("values ( ");
            sb.AppendFormat("{0},'{1}','{2}','{3}','{4}','{5}',{6},'{7}',{8},'{9}','{10}','{11}')",
                gaugeID, sqlText(gaugeSN), sqlText(sensorName), sqlText(sensorSN), sqlText(firmware), sqlText(firmwareDate), inProcessID, sqlText(pCB_SN), calHdrID, sqlText(transducer), tempRange, sqlText(operatorName));
            // `sensorID` is passed by reference along with the identity column name `sensorID`.
            return DataConnections.getConnection(dbName).insertIdentity(sb.ToString(), "sensorID", ref sensorID);
        }

        /// <summary>
        /// A sensor without a positive ID is inserted instead, so callers can use this for both new
        /// and existing rows.
        /// </summary>
        public bool update()
        {
            if (sensorID <= 0)
                return insert();
            StringBuilder sb = new StringBuilder();
            sb.Append("Update GaugeSensors set ");
            sb.AppendFormat("[GaugeID]={0},[GaugeSN]='{1}',[SensorName]='{2}',[SensorSN]='{3}',[Firmware]='{4}',[FirmwareDate]='{5}',[InProcessID]={6},[PCB_SN]='{7}'" +
                    ",[CalHdrID]={8},[transducer]='{9}', [tempRange]={10}, [operatorName]='{11}'", 
                    gaugeID, sqlText(gaugeSN), sqlText(sensorName), sqlText(sensorSN), sqlText(firmware), sqlText(firmwareDate), inProcessID, sqlText(pCB_SN), calHdrID, sqlText(transducer), tempRange, sqlText(operatorName));
            sb.AppendFormat(" Where SensorID = {0}",sensorID);
            return DataConnections.getConnection(dbName).execSQL(sb.ToString(), 30);
        }

        /// <summary>
        /// Writes only `InProcessID`, but a sensor with no ID still gets a full insert.
        /// </summary>
        public bool updateInproc()
        {
            if (sensorID <= 0)
                return insert();
            
            StringBuilder sb = new StringBuilder();
            sb.Append("Update GaugeSensors set ");
            sb.AppendFormat("[InProcessID]={0}", inProcessID);
            sb.AppendFormat(" Where SensorID = {0}", sensorID);
            return DataConnections.getConnection(dbName).execSQL(sb.ToString(), 30);
        }

        /// <summary>
        /// Returns false when no in-process record is linked. Hysteresis is written as half of
        /// `PrHyst`, so 0.30 becomes '0.15'.
        /// </summary>
        public bool updateInprocessCal()
        {
            if (inProcessID == 0)
                return false;

            StringBuilder sb = new StringBuilder();
            if (calibration != null)
            {
                if (calibration.sensorType != 'V')
                {
                    sb.AppendFormat("Update InProcess set [Over all]='{0:F2}',[Curve Fit Error]='{1:F2}',[Hysteresis]='{2:F2}', [Repeat]='{3:F2}',[Max Temp Error]='{4:F4}',"
                        + "[Audit Press]='{5:F2}',[Audit Temp]='{6:F2}',[Curve Type]='{7}',[T Fit]='{8}',[P Fit]='{9}',[DACSStatus]='{10}' where ID={11}",
                        calibration.OverallError, calibration.CurveFitError, calibration.PrHyst / 2.0, calibration.LTPrRepeat, calibration.TempError,
                        calibration.AuditPressError, calibration.AuditTempError, calibration.getCurveFitName(), calibration.TeFit, calibration.PrFit, sqlText(inProcStatus), inProcessID);
                }
                else
                {
                    // For vibration sensors the pressure-related figures are written as zero,
                    // which F2 renders as '0.00'. Temperature error and fit details are still
                    // reported.
                    sb.AppendFormat("Update InProcess set [Over all]='{0:F2}',[Curve Fit Error]='{1:F2}',[Hysteresis]='{2:F2}', [Repeat]='{3:F2}',[Max Temp Error]='{4:F4}',"
                        + "[Audit Press]='{5:F2}',[Audit Temp]='{6:F2}',[Curve Type]='{7}',[T Fit]='{8}',[P Fit]='{9}',[DACSStatus]='{10}' where ID={11}",
                        0, 0, 0, 0, calibration.TempError,
                        0, 0, calibration.getCurveFitName(), calibration.TeFit, calibration.PrFit, sqlText(inProcStatus), inProcessID);
                }
            }
            else
            {
                // Without a calibration, only the status is updated.
                sb.AppendFormat("Update InProcess set [DACSStatus]='{0}' where ID={1}", sqlText(inProcStatus), inProcessID);
            }

            return DataConnections.getConnection("GRCOFFICE").execSQL(sb.ToString(), 30);
        }

        public bool updateInProcess(string status, string start, string estCompletion)
        {
            bool ret = true;
            if (inProcessID <= 0)
                return false;

            DataConnection dc = DataConnections.getConnection("GRCOFFICE");
            StringBuilder sb = new StringBuilder();
            // Rows whose status is already 'Complete' are left unchanged by the WHERE clause.
            sb.AppendFormat("Update InProcess set Calibration='{0}',[Start P-Cal]='{1}',[estimated completion]='{2}' Where ID={3} and status <> 'Complete'", sqlText(status), sqlText(start), sqlText(estCompletion), inProcessID);
            try
            {
                // The result of `execSQL` is ignored, so only a thrown exception makes this method
                // return false.
                dc.execSQL(sb.ToString(), 30);
            }
            catch (Exception ex)
            {
                MELDARA.Common.Logger.defaultLog.write_item("SQL EX:", string.Format(" Msg={0}\n{1}", ex.Message, sb.ToString()));
                ret = false;
            }
            return ret;
        }
            
        /// <summary>
        /// The order matters: the header must be saved before the points and the audit, because the
        /// audit takes `calHdrID` from the saved calibration. Each later step runs only if the
        /// previous ones succeeded.
        /// </summary>
        public void updateCalibration()
        {
            if (calibration == null)
                return;

            calibration.gaugeID = gaugeID;
            calibration.sensorID = sensorID;
            calibration.SensorSN = sensorSN;
            calibration.SensorName = sensorName;
            calibration.gaugeSN = gaugeSN;
            bool ok = true;
            ok = calibration.updateCalHdrAndCoeffs();
            if (ok)
                ok = calibration.updateCalDataPoints();

            AuditReportData audit = calibration.auditReport;
            if (ok && audit != null)
            {
                audit.calHdrID = calibration.calHdrID;
                audit.updateAuditHdr();
                calibration.auditHdrID = audit.auditHdrID;
                audit.updateCoeffs();
                // Audit points are stored through the calibration's point writer under type "A",
                // with the audit's grid dimensions cast to int.
                ok = calibration.updateCalDataPoints(audit.calHdrID, "A", audit.auditPoints, (int)audit.NoPrAuditPts, (int)audit.NoTeAuditPts);
            }

            // This runs even when a save step failed, and writes the sensor row again whenever the
            // header ID differs.
            if (calHdrID != calibration.calHdrID)
            {
                calHdrID = calibration.calHdrID;
                this.update();
            }
        }

        /// <summary>
        /// `where` is appended as raw SQL. The reads below use column positions 0 to 12, so the
        /// SELECT list and the reads must stay in the same order.
        /// </summary>
        public static List<GaugeSensor> getListWhere(String where)
        {
            List<GaugeSensor> items = new List<GaugeSensor>();
            StringBuilder sb = new StringBuilder();
            sb.Append("Select [SensorID],[GaugeID],[GaugeSN],[SensorName],[SensorSN],[Firmware],[FirmwareDate],[InProcessID],[PCB_SN],[CalHdrID],[transducer], tempRange, OperatorName");
            sb.AppendFormat(" from GaugeSensors where {0}",where);
            DCDataSet dc = DataConnections.getConnection(dbName).openCursor(sb.ToString());
            while (dc.Read())
            {
                GaugeSensor gs = new GaugeSensor();
                gs.sensorID = dc.GetInt32(0);
                gs.gaugeID = dc.GetInt32(1);
                gs.gaugeSN = dc.GetStringTrimmed(2);
                gs.sensorName = dc.GetStringTrimmed(3);
                gs.sensorSN = dc.GetStringTrimmed(4);
                gs.firmware = dc.GetStringTrimmed(5);
                gs.firmwareDate = dc.GetStringTrimmed(6);
                gs.inProcessID = dc.GetInt32(7);
                gs.pCB_SN = dc.GetStringTrimmed(8);
                gs.calHdrID = dc.GetInt32(9);
                gs.transducer = dc.GetStringTrimmed(10);
                gs.tempRange = dc.GetInt32(11);
                gs.operatorName = dc.GetStringTrimmed(12);
                items.Add(gs);
            }
            dc.Close();
            return items;
        }

        /// <summary>
        /// Replaces any existing calibration with an empty one. `gaugeID` is not copied here;
        /// `updateCalibration` sets it.
        /// </summary>
        public void newCalibration()
        {
            calibration = new CalibrationData();
            calibration.sensorType = this.getSensorType();
            calibration.sensorID = sensorID;
            calibration.SensorSN = sensorSN;
            calibration.gaugeSN = gaugeSN;
            calibration.SensorName = sensorName;
        }

        /// <summary>
        /// Creates a calibration on demand so there is always one to clear.
        /// </summary>
        public void clearCalPoints()
        {
            if (calibration == null)
                newCalibration();
            calibration.clearPoints();
        }

        /// <summary>
        /// The sensor type and `tempFreqEnabled` are passed with each point, so `addPoint` receives
        /// this sensor's type alongside the point.
        /// </summary>
        public void addCalPoint(Char stepType, Char pointType, int tePt, int prPt, GaugePoint pt)
        {
            if (calibration == null)
                newCalibration();
            calibration.addPoint(getSensorType(), pointType, stepType, tePt, prPt, tempFreqEnabled, pt);
        }

        /// <summary>
        /// Always starts from a fresh calibration. On a failed load, the names are filled in so the
        /// empty calibration still identifies the sensor.
        /// </summary>
        public bool getCalibration()
        {
            newCalibration();
            if (!calibration.getCalibrationData(sensorID, calHdrID))
            {
                calibration.SensorName = sensorName;
                calibration.gaugeSN = gaugeSN;
                return false;
            }
            return true;
        }

        public bool isDischarge()
        {
            if (getSensorType() == 'D')
                return true;
            return false;
        }

        public bool isInlet()
        {
            if (getSensorType() == 'I')
                return true;
            return false;
        }

        public bool isVibration()
        {
            if (getSensorType() == 'V')
                return true;
            return false;
        }

        /// <summary>
        /// Defaults to 'I'. A name containing "-OUT" or ending in "D" gives 'D', and a trailing "V"
        /// overrides that: "X-OUT-V" is 'V' and "ABCD" is 'D'.
        /// </summary>
        public char getSensorType()
        {
            Char sensorType = 'I';
            if (sensorName.Contains("-OUT") || sensorName.EndsWith("D"))
                sensorType = 'D';
            if (sensorName.EndsWith("V"))
                sensorType = 'V';

            return sensorType;
        }
    };
}
