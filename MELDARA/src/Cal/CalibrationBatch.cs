using System;
using System.Collections.Generic;
using System.Text;
using MELDARA.Common;
using System.Windows.Forms;

using MELDARA.Gauge;

namespace MELDARA.Cal
{
    /// <summary>
    /// Class CalibrationBatch
    /// 
    /// This class stores information about an entire batch of gauges being calibrated at the same time in the same oven
    /// </summary>
    public class CalibrationBatch
    {
        /// <summary>
        /// Store the enumerated type for different batch statuses 
        /// </summary>
        public enum CalBatchStatus { 
            /// <summary>
            /// Enum values are cast to indexes into statusString, so each value must equal the
            /// position of its database text in that array; adding or reordering a member without
            /// updating the array breaks status mapping both ways.
            /// </summary>
            Created      = 0, 
            NotStarted   = 1, 
            Waiting      = 2, 
            Started      = 3,
            Transfer     = 4,
            Finished     = 5, 
            Paused       = 6,
            Cancel       = 7,
            Cancelled    = 8
        };
        /// <summary>
        /// Timestamp on latest status change
        /// </summary>
        public DateTime dtStatus;

        /// <summary>
        /// Store the enumerated type for different batch statuses 
        /// </summary>
        private CalBatchStatus status;

        /// <summary>
        /// Store the strings that the batch status is stored as in the database 
        /// </summary>
        private string[] statusString = new string[]{"Created","Not Started","Waiting","Started","Transfer", "Finished", "Paused", "Cancel", "Cancelled" };

        /// <summary>
        /// Use for initial display of location on main dialog
        /// </summary>
        public static string location = "";

        /// <summary>
        /// Store the string field that represents the calibration batch type stored in the database
        /// </summary>
        public string batchType;

        /// <summary>
        /// Store the string field that represents the pressure controller used for this calibration batch 
        /// </summary>
        public string pressureController;

        /// <summary>
        /// Store the string field that represents the temperature controller used for this calibration batch 
        /// </summary>
        public string temperatureController;

        /// <summary>
        /// Store the string field that represents the serial port connection to the temperature controller used for this batch 
        /// </summary>
        public string tempComm;

        /// <summary>
        /// Store the string field that represents the serial port connection to the pressure controller used for this batch 
        /// </summary>
        public string pressComm;

        /// <summary>
        /// Store the string field that displays the caliration batch 
        /// </summary>
        public string calBatch;

        /// <summary>
        /// Store the integer ID from the database for the current batch 
        /// </summary>
        public int calBatchID;

        /// <summary>
        /// Store the string field that store the operator of the batch 
        /// </summary>
        public string operatorName;

        /// <summary>
        /// Store the ID that represents the database field for the current operator running this batch 
        /// </summary>
        public int operatorID;

        /// <summary>
        /// Each calibration batch instance has a list of gauges, stored in this instance variable 
        /// </summary>
        public List<BaseGauge> gauges;

        /// <summary>
        /// Each calibration batch has one pressure controller, defined by this instance varible 
        /// </summary>
        public Controller pressController;

        /// <summary>
        /// Each calibration batch has one temperature controller, defined by this instance varible 
        /// </summary>
        public Controller tempController;

        /// <summary>
        /// Each calibration includes a set of time related variable that are stored in this class 
        /// </summary>
        public CalibrationTimes calTimes;

        /// <summary>
        /// Stores the pressure range for this batch...not currently used
        /// </summary>
        private double pressureRange;
        /// <summary>
        /// The string displayed on the dialog for an error message. 
        /// </summary>
        public string errorMessage;
        /// <summary>
        /// The string displayed on the dialog for information.
        /// </summary>
        public string infoMessage;

        #region FTA Only Vars

        /// <summary>
        /// The storage rate for an FTA during the idle period.
        /// </summary>
        public double storageRate;
        /// <summary>
        /// The storage retention time for an FTA during the idle period.
        /// </summary>
        public double storageRetention;

        /// <summary>
        /// What to do with the FTA at the end of it's ise
        /// The are recalibrate, Reset Lifetime, Send to storage, Remove from service
        /// </summary>
        public string storageSelection;
        #endregion

        #region ESP Only Vars

        /// <summary>
        /// ESP temperature crystal frequency
        /// </summary>
        public double tempCrystalFreq;
        /// <summary>
        /// ESP pressure crystal frequency
        /// </summary>
        public double pressCrystalFreq;

        /// <summary>
        /// Number of frequencies read from ESP at each step to be averaged for one value PER SEC.
        /// </summary>
        public int numberOfPoints;

        /// <summary>
        /// Number of calibration offset values to be averaged for final value.
        /// </summary>
        public int avergageCount;

        /// <summary>
        /// Gets or sets a value indicating whether to apply de rotation to the calibration
        /// </summary>
        /// <value>
        /// <c>true</c> if [apply de rotation]; otherwise, <c>false</c>.
        /// </value>
        public bool applyDerotation;

        /// <summary>
        /// Minimums the Q for use at Calibration points
        /// </summary>
        public double minQ;

        /// <summary>
        /// Stores the temperature setpoint for the controlling system when calibration is finished.
        /// </summary>
        /// <value>
        /// The temperature setpoint.
        /// </value>
        public double finishingTempSetPoint;
        /// <summary>
        /// Stores the pressure setpoint for the controlling system when calibration is finished.
        /// </summary>
        /// <value>
        /// The pressure setpoint.
        /// </value>
        public double finishingPressSetPoint;
        #endregion

        /// <summary>
        /// When this flag indicates that after selection and start, the gauges are to start in their Audit element
        /// </summary>
        public bool startGaugesInAudit;

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationBatch" /> class.
        /// </summary>
        public CalibrationBatch() { 
            // Defaults below mark a batch as unsaved: calBatchID of -1 makes updateDB insert
            // rather than update, and empty strings keep the SQL builders from writing the word
            // null.
            gauges = new List<BaseGauge>();
            operatorName = calBatch = tempComm = pressComm = batchType = "";
            pressureController = temperatureController = "";
            calBatchID = operatorID = -1;
            calTimes = new CalibrationTimes();
            // These finishing set points match the fallbacks getListWhere applies when the
            // database holds zero.
            finishingTempSetPoint = 25;
            finishingPressSetPoint = 14.7;
            startGaugesInAudit = false;
            getExtraDefaults();
        }


        /// <summary>
        /// Gets the extra defaults.
        /// </summary>
        public void getExtraDefaults()
        {
            // Defaults for the extra settings; getExtras overwrites only the names it finds in
            // CalBatchExtra, so any missing row keeps these values.
            tempCrystalFreq = 4000000.0;
            pressCrystalFreq = 4362382.0;
            numberOfPoints = 500;
            avergageCount = 4;
            applyDerotation = false;
            minQ = 40;
        }

        /// <summary>
        /// Doubles single quotes so a value can be placed inside a quoted SQL string
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static string sqlText(string value)
        {
            // Only single quotes are doubled, so the result is meant to sit inside '...' in a
            // statement; a null value passes through and formats as an empty string.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Add a gauge to the list of items for this batch 
        /// </summary>
        /// <param name="g">Gauge being added</param>
        public void addGauge(BaseGauge g) { 
            gauges.Add(g);       
        }

        /// <summary>
        /// Gets the cal batch ID.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public string getCalBatchID(string id)
        {
            // Returns an empty string when no detail row matches; if several match, the last one
            // read wins.
            String av = "";
            String SQL = "SELECT CalBatchID FROM CalBatchDtl WHERE CalBatchDtlID='" + sqlText(id) + "'";
            DCDataSet ir =  DataConnections.getConnection("CalData").openCursor(SQL);
            while (ir.Read())
            {
                av = ir.GetInt32(0).ToString();
            }
            ir.Close();
            return av;
        }

        /// <summary>
        /// Add a controller to a calibration batch 
        /// </summary>
        /// <param name="ctrl">Controller to be added</param>
        public void addController(Controller ctrl) {
            // Any controller whose type contains TEMP, in any case, becomes the temperature
            // controller; every other type replaces the pressure controller, so adding a second
            // one of the same kind overwrites the first.
            if (ctrl.type.ToUpper().Contains("TEMP"))
            {
                temperatureController = ctrl.getName();
                tempController = ctrl;
            }
            else
            {
                pressureController = ctrl.getName();
                pressController = ctrl;
            }
        }
        /// <summary>
        /// Gets the controller.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public Controller getController(String name)
        {
            // Only names starting with BATH select the temperature controller; anything else,
            // including an unknown name, returns the pressure controller, which may be null.
            if(name.ToUpper().StartsWith("BATH"))
                return tempController;
            return pressController;
        }
        /// <summary>
        /// Remove a controller from the calibration batch 
        /// </summary>
        /// <param name="ctrl">Controller to be removed</param>
        public void removeController( Controller ctrl) {
            if (ctrl == null)
                return;
            // This compares against pressController, so pressController must be set when this is
            // called; a controller that does not match model and serial number is assumed to be
            // the temperature controller and clears it.
            if (ctrl.model.Equals(pressController.model) && ctrl.serialNumber.Equals(pressController.serialNumber)) {
                pressController = null;
                pressureController = "";
            }else {
                tempController = null;
                temperatureController = "";
            }     
        }

        /// <summary>
        /// Removes the gauge from the list of gauges
        /// </summary>
        /// <param name="gt">The gauge.</param>
        public void removeGauge(BaseGauge gt) {
            // idx tracks the position of g so RemoveAt can be used; the method returns right after
            // removing, because continuing the foreach after changing the list would throw.
            int idx = -1;
            foreach (BaseGauge  g in gauges)
            {
                idx++;
                if (gt.SerialNumber.Equals(g.SerialNumber))
                {
                    gauges.RemoveAt(idx);
                    // A gauge that was never saved has no detail row, so only a positive ID leads
                    // to a delete.
                    if (gt.calBatchDtlID > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendFormat("Delete from calbatchdtl where calbatchdtlid = {0}",gt.calBatchDtlID);
                        DataConnections.getConnection("CalData").execSQL(sb.ToString());
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// Finds the gauge matching the serial number (sn)
        /// </summary>
        /// <param name="sn">The sn.</param>
        /// <returns>BaseGauge.</returns>
        public BaseGauge findGauge(string sn) {
            BaseGauge gs = null;
            // ToUpper returns a new string and its result is not kept, so the COM and PORT
            // searches below are case sensitive.
            sn.ToUpper();
            // The text from COM or PORT onward is cut off, then anything after the first space;
            // for example "12345 COM3" becomes "12345". Only the first exact serial number match
            // is returned, or null.
            int x = sn.IndexOf("COM");
            if (x < 0)
                x = sn.IndexOf("PORT");
            if (x >= 0)
                sn = sn.Substring(0, x);
            int y = sn.IndexOf(" ");
            if (y > 0)
                sn = sn.Substring(0, y);
            foreach (BaseGauge g in gauges)
            {
                if (g.SerialNumber.Equals(sn) )
                {
                    gs = g;
                    break;
                }
            }
            return gs;
        }


        /// <summary>
        /// Gets the default times.
        /// </summary>
        public void getDefaultTimes() {
            String pc, pt, pp,  gt;
            pc = pt = pp = gt = "";

            // All gauges are expected to share the process settings, so the first gauge alone
            // supplies them.
            if (gauges != null && gauges.Count > 0)
            {
                //use the first gauge in the list to get the defaults, they better all be the same
                BaseGauge g = gauges[0];
                if (g != null)
                {
                    pp = g.processPress;
                    pt = g.processTemp;
                    gt = g.processType;
                } 
            }
            else
            {
                // With no gauges, fixed defaults are used so calTimes can still look up a
                // schedule.
                gt = ("ESP-2000");
                pt = "150C";
                pp = "5K";
            }
            // PPCH is the controller model assumed when no pressure controller is set.
            if (pressController != null)
                pc = pressController.model;
            else
                pc = "PPCH";
            //get cal times based on these parameters.
            //load from database if entered 
            calTimes.getTimes(pc,gt,pp,pt);

        }

        /// <summary>
        /// Sets the pressure system parameters.
        /// </summary>
        public void setPressureSystemParameters() {
            //calculate a range for the pressure system to be set too
            //fudge factor is 50 psia
            pressureRange = calTimes.getMaxPressure() + 50 ;
        }

        /// <summary>
        /// Sets the status.
        /// </summary>
        /// <param name="stat">The stat.</param>
        public void setStatus(string stat)
        {
            // i follows the array position, which is the enum value; text that matches no entry
            // leaves the status unchanged.
            int i = 0;
            foreach(string s in statusString)
            {
                if (s.Equals(stat))
                {
                    this.status = (CalBatchStatus)i;
                    return;
                }
                i++;
            }
            return;
        }

        /// <summary>
        /// Gets the status string.
        /// </summary>
        /// <returns></returns>
        public string getStatusString() {
            // The array has nine entries for the nine enum values, so any defined status indexes
            // it.
            return ( statusString[(int)status]);
        }

        /// <summary>
        /// Updates the database.
        /// </summary>
        public void updateDB() {
            // A new batch is inserted along with its details, steps and extras in one pass; an
            // existing batch writes header, status, detail rows and extras as separate statements.
            if (calBatchID <= 0)
                insertBatch();
            else
            {
                updateBatch();
                updateStatus();
                updateDetails();
                saveExtras();
            }
        }

        /// <summary>
        /// Sets the automatic configuration.
        /// </summary>
        /// <param name="gauge">The gauge.</param>
        /// <param name="flag">if set to <c>true</c> [flag].</param>
        public void setAutoConfig(BaseGauge gauge, bool flag)
        {
            DataConnection dc = DataConnections.getConnection("CalData");
            gauge.autoConfig = flag;
            // Only gauges that already have a detail row are written; others keep the flag in
            // memory until they are inserted.
            if (gauge.calBatchDtlID > 0)
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("Update CalBatchDtl set autoConfig = '{0}' where CalBatchDtlID = {1}", gauge.autoConfig ? 'Y' : 'N', gauge.calBatchDtlID);
                    dc.execSQL(sb.ToString());
                }
                catch (Exception ex)
                {
                }
            }
        }
        /// <summary>
        /// Sets the automatic configuration.
        /// </summary>
        /// <param name="flag">if set to <c>true</c> [flag].</param>
        public void setAutoConfig(bool flag)
        {
            foreach (BaseGauge g in gauges)
                setAutoConfig(g, flag);
        }

        /// <summary>
        /// Gets the automatic configuration.
        /// </summary>
        /// <returns></returns>
        public bool getAutoConfig()
        {
            // True when every gauge has autoConfig set, and also true for an empty batch.
            bool flag = true;
            foreach (BaseGauge g in gauges)
            {
                if (!g.autoConfig)
                    flag = false;
            }
            return flag;
        }
        /// <summary>
        /// Used to update the Calbatchdtl table when gauges are changed, added or deleted
        /// </summary>
        public void updateDetails()
        {
            StringBuilder sb = new StringBuilder();
            DataConnection dc = DataConnections.getConnection("CalData");

            //first read what is in the database
            int[] read = dc.getIntArray("CalBatchDtl", "CalBatchDtlID", string.Format("CalbatchID={0}", this.calBatchID));
            //we need to see if any entries need to be deleted because the serialnumber is no longer here
            Boolean flag = false;
            //see if the database has anything it should not
            foreach (int r in read)
            {
                // flag is reset for each database row; it ends true only when some gauge in memory
                // owns that detail ID.
                flag = false;
                foreach (BaseGauge g in gauges)
                {
                    if (g.calBatchDtlID == r)
                    {
                        flag = true;
                        break;
                    }
                }
                // A row no gauge claims is deleted, which also removes rows left behind by gauges
                // taken out through other paths.
                if (flag == false)
                {
                    sb.Clear();
                    sb.AppendFormat("Delete from Calbatchdtl where calbatchdtlid = {0}", r);
                    dc.execSQL(sb.ToString());
                }
            }
            //now if the list has any that the database does not .. add or update it

            foreach (BaseGauge g in gauges)
            {
                sb.Clear();
                try
                {
                    //Update needs to also insert the gauge.
                   g.updateDB(false);

                    // A detail ID of zero or less means no row exists yet; insertIdentity writes
                    // the new ID back into the gauge, so the next update takes the else branch.
                    if (g.calBatchDtlID <= 0)
                    {
                        sb.Append("Insert into CalBatchDtl (CalBatchID,GaugeID,GaugeSN,Comport,InProcessID,Position,AutoConfig,TempSrc,WorkOrder,Comment,AmbientPressOffset,PressSrc) Values (");
                        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},'{2}','{3}',{4},'{5}','{6}','{7}','{8}','{9}',{10},'{11}')",
                                calBatchID, g.gaugeID, sqlText(g.SerialNumber), sqlText(g.DefaultComm), g.processID, sqlText(g.position),g.autoConfig?'Y':'N',
                                sqlText(g.tempSrc),sqlText(g.workOrder),sqlText(g.Comment),g.ambientPressOffset,sqlText(g.pressSrc));
                        dc.insertIdentity(sb.ToString(), "CalBatchDtlID", ref g.calBatchDtlID);
                    }
                    else
                    {
                        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Update CalBatchDtl set Comport = '{0}',TempSrc='{1}',Position='{2}',Comment='{3}',WorkOrder='{4}',GaugeSN='{5}',AmbientPressOffset={6},PressSrc='{7}' where CalBatchDtlID = {8}",
                            sqlText(g.DefaultComm),sqlText(g.tempSrc), sqlText(g.position),sqlText(g.Comment),sqlText(g.workOrder), sqlText(g.serialNumber),g.ambientPressOffset,sqlText(g.pressSrc),g.calBatchDtlID);
                        dc.execSQL(sb.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // A failure for one gauge is only logged, so the other gauges are still saved.
                    Logger.writeItem("CalibrationBatch.updateDetails", string.Format("Exception {0}", ex.Message));
                }
            }
        }
        /// <summary>
        /// Used to reset the calibration batch to any step and remove the time estimates from all later steps.
        /// The batch is set to Started not complete and EndDate is invalid.
        /// Batch is saved to the database
        /// </summary>
        /// <param name="stepidx"></param>
        public void resetToStep(int stepidx)
        {
            // The end date is cleared before the status change so updateStatus writes endDate as
            // NULL.
            calTimes.dtEndDate = DateTime.MinValue;
            calTimes.currStepIdx = stepidx;
            // Setting Started first runs the pause/unpause handling in setStatus and writes one
            // status record; for step 0 the status is then forced back to NotStarted without
            // another log entry.
            setStatus(CalibrationBatch.CalBatchStatus.Started);
            calTimes.dtEndDate = DateTime.MinValue;
            if (stepidx == 0)
            {
                // Going back to the first step also clears the accumulated run time, because no
                // step time should count.
                calTimes.tsElapsed = TimeSpan.FromMinutes(0); ;
                calTimes.tsRunStepsActual = TimeSpan.FromMinutes(0);
                status = CalBatchStatus.NotStarted;
            }
            // This write records NotStarted for step 0, since status was changed directly above.
            updateStatus();
            int x = 0;
            foreach (CalibrationStep s in calTimes.allSteps)
            {
                // Steps before stepidx keep their recorded times; only this step and later ones
                // are reset and saved.
                if (x >= stepidx)
                {
                    s.reset();
                    s.updateStep();
                }
                x++;
            }
        }


        /// <summary>
        /// Gets the update status satement.
        /// </summary>
        /// <returns></returns>
        public string getUpdateStatusSatement()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Update CalBatch set status='{0}'", getStatusString());
            // MinValue means unset, so start and restart dates are left out rather than written as
            // the minimum date.
            if (calTimes.dtStarted != DateTime.MinValue)
            {
                sb.AppendFormat(",startDate='{0}'", calTimes.dtStarted);
            }
            if (calTimes.dtRestarted != DateTime.MinValue)
            {
                sb.AppendFormat(",restartDate='{0}'", calTimes.dtRestarted);
            }
            // Both MinValue and MaxValue mean no end date, and endDate is then written as NULL.
            if (calTimes.dtEndDate != DateTime.MinValue && calTimes.dtEndDate != DateTime.MaxValue)
            {
                sb.AppendFormat(",endDate='{0}'", calTimes.dtEndDate);
            }
            else
            {
                sb.Append(",endDate=NULL");
            }
            // elapsed is saved in minutes; getListWhere reads it back with TimeSpan.FromMinutes
            // into tsElapsed.
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ",elapsed='{0}', currentStep={1}", calTimes.tsRunStepsActual.TotalMinutes, calTimes.currStepIdx);
            sb.AppendFormat(",storageRate={0}, storageRetention={1},storageSelection='{2}'", storageRate, storageRetention, sqlText(storageSelection));

            // totalSteps is written only when a step list exists, so a missing list leaves the
            // stored count alone.
            if (calTimes.allSteps != null)
                sb.AppendFormat( ",totalSteps={0}", calTimes.allSteps.Count);
            sb.AppendFormat(" Where CalBatchID={0}", calBatchID);
            return sb.ToString();
        }
        /// <summary>
        /// Updates the status.
        /// </summary>
        public void updateStatus() {

            string s = getUpdateStatusSatement();
            // Any database error is ignored here, so a failed status write does not stop the
            // caller.
            try
            {
                DataConnection dc = DataConnections.getConnection("CalData");
                dc.execSQL(s);
            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// Updates the database batch record
        /// </summary>
        public void updateBatch()
        {
            StringBuilder sb = new StringBuilder();
            DataConnection dc = DataConnections.getConnection("CalData");
            sb.AppendFormat("Update Calbatch set CalbatchType='{0}',status='{1}' ", sqlText(batchType), getStatusString());
            // The controller columns are written only when both controllers exist, so a batch with
            // one controller keeps its stored values.
            if (tempController != null && pressController != null)
            {
                sb.AppendFormat(",Bath='{0}',PressureSystem='{1}',BathComm='{2}',PressComm='{3}'",
                    sqlText(tempController.getName()), sqlText(pressController.getName()), sqlText(tempController.comm), sqlText(pressController.comm));
            }

            // Step columns are written only when every field they use is present, so nulls never
            // end up in the text.
            if (calTimes != null && calTimes.allSteps != null && calTimes.gaugeType != null &&
                calTimes.processPress != null && calTimes.processTemp != null)
            {
                sb.AppendFormat(",CurrentStep={0},TotalSteps={1},stepGaugeType='{2}',pressureLevel='{3}',tempLevel='{4}'",
                    calTimes.currStepIdx, calTimes.allSteps.Count, sqlText(calTimes.gaugeType), sqlText(calTimes.processPress), sqlText(calTimes.processTemp));
            }
            // Unlike updateStatus, the storage numbers are quoted here.
            sb.AppendFormat(",StorageRate='{0}',StorageRetention='{1}',StorageSelection='{2}'", storageRate, storageRetention, sqlText(storageSelection));
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ",FinishedTempSetPoint={0},FinishedPressSetPoint={1}", this.finishingTempSetPoint, this.finishingPressSetPoint);
            sb.AppendFormat(" WHERE CalBatchID={0}", calBatchID);
            dc.execSQL(sb.ToString());
        }

        /// <summary>
        /// Inserts the batch.
        /// </summary>
        private void insertBatch()
        {

            StringBuilder sb = new StringBuilder();
            DataConnection dc = DataConnections.getConnection("CalData");

            // Without a name, the batch gets one built from the current time; the lookup uses
            // minute precision to find earlier batches in the same minute.
            if (string.IsNullOrWhiteSpace(this.calBatch))
            {
                string dts = System.DateTime.Now.ToString("yyyyMMddHHmm");
                sb.AppendFormat("Select max(calbatch) from calbatch where calbatch like '{0}%'", dts);
                DCDataSet cursor = dc.openCursor(sb.ToString());
                // The new name uses seconds, for example 20240101120530-0, while the search above
                // matched only the yyyyMMddHHmm prefix.
                dts = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                string maxcb = dts + "-0";
                //if we get a match, we need to increment the registered drops.
                while (cursor.Read())
                {
                    maxcb = cursor.GetStringTrimmed(0);
                }
                cursor.Close();
                // When an earlier name was found, the number after the first dash is raised by
                // one: "202401011205-3" becomes "202401011205-4". A name with no dash is dropped
                // and the default is used.
                if (maxcb.Length > 0)
                {
                    int idx = maxcb.IndexOf("-");
                    if (idx > 0)
                    {
                        idx++;
                        string num = maxcb.Substring(idx);
                        int val = 0;
                        // A suffix that does not parse counts as 0, so the new name ends in -1.
                        int.TryParse(num, out val);
                        val++;
                        
                        maxcb = string.Format("{0}-{1}",maxcb.Substring(0,idx-1),val);
                    }
                    else
                        maxcb = "";
                }
                if( maxcb.Length <= 0)
                    maxcb = dts + "-0";

                this.calBatch = maxcb;
            }
           

             // The builder still holds the name lookup, so it is cleared before the insert is
             // built.
             sb.Clear();
            sb.Append("Insert into CalBatch (location,CalBatch,CalBatchType,Operator,OperatorID,status");
            // Optional column lists here must match the optional value lists below in both
            // condition and order.
            if (tempController != null && pressController != null)
            {
                sb.Append(",Bath,PressureSystem,BathComm,PressComm");
            }
            if (calTimes != null && calTimes.allSteps != null && calTimes.gaugeType != null &&
                calTimes.processPress != null && calTimes.processTemp != null)
            {
                sb.Append( ",TotalSteps,stepGaugeType,pressureLevel,tempLevel");
            }
            sb.Append(",StorageRate,StorageRetention,StorageSelection,FinishedTempSetPoint,FinishedPressSetPoint ");
            sb.Append(") Values (");
            sb.AppendFormat("'{0}','{1}','{2}','{3}','{4}','{5}'", sqlText(location), sqlText(calBatch), sqlText(batchType), sqlText(operatorName), operatorID, getStatusString());
            if (tempController != null && pressController != null)
            {
                sb.AppendFormat(",'{0}','{1}','{2}','{3}'", sqlText(tempController.getName()), sqlText(pressController.getName()), sqlText(tempController.comm), sqlText(pressController.comm));
            }
            if (calTimes != null && calTimes.allSteps != null && calTimes.gaugeType != null &&
                calTimes.processPress != null && calTimes.processTemp != null)
            {
                sb.AppendFormat(",{0},'{1}','{2}','{3}'",
                    calTimes.allSteps.Count, sqlText(calTimes.gaugeType), sqlText(calTimes.processPress), sqlText(calTimes.processTemp));
            }
            sb.AppendFormat(",{0},{1},'{2}'", storageRate, storageRetention, sqlText(storageSelection));
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ",{0},{1}", finishingTempSetPoint, finishingPressSetPoint);
            sb.Append(")");
            // insertIdentity fills calBatchID, which the detail, step and extra rows below need,
            // so those follow the header insert.
            dc.insertIdentity(sb.ToString(), "CalBatchID", ref calBatchID);

            foreach (BaseGauge g in gauges)
            {
                // Gauges with no serial number are not saved themselves, but still get a detail
                // row.
                if (g.serialNumber.Length > 0)
                    g.updateDB(false);
                //We must insert the calbatchdtl for every gauge here
                sb.Remove(0, sb.Length);

                // Unlike updateDetails, this insert writes no PressSrc column.
                sb.Append("Insert into CalBatchDtl (CalBatchID,GaugeID,GaugeSN,Comport,InProcessID,Position,AutoConfig,TempSrc,WorkOrder,Comment,AmbientPressOffset) Values (");
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},'{2}','{3}',{4},'{5}','{6}','{7}','{8}','{9}',{10})",
                        calBatchID, g.gaugeID, sqlText(g.SerialNumber), sqlText(g.DefaultComm), g.processID, sqlText(g.position),g.autoConfig?'Y':'N',
                        sqlText(g.tempSrc),sqlText(g.workOrder),sqlText(g.Comment),g.ambientPressOffset);
                dc.insertIdentity(sb.ToString(), "CalBatchDtlID", ref g.calBatchDtlID);
            }
            if (calTimes != null)
            {
                // Steps are expanded from the schedule when none exist, so a new batch always
                // stores its step list when one can be built.
                if (calTimes.allSteps == null || calTimes.allSteps.Count == 0)
                    calTimes.expandSteps();
                if (calTimes.allSteps != null)
                {
                    foreach (CalibrationStep step in calTimes.allSteps)
                    {
                        insertStep(step);
                    }
                }
            }
            // The header row was inserted with the status held before this, and only the in-memory
            // value is set to NotStarted here.
            status = CalBatchStatus.NotStarted;
            //save Extras
            saveExtras();
        }

        /// <summary>
        /// Checks to see if there are any XTQ gauges in this batch
        /// </summary>
        /// <returns></returns>
        public bool hasXTQ()
        {
            bool flag = false;
            foreach (BaseGauge g in gauges)
            {
                if (g.model.Contains("XTQ"))
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        }
        /// <summary>
        /// hasExtras this batch
        /// </summary>
        /// <returns></returns>
        public bool hasExtras() {
            bool flag = false;
            // Extras are saved only for batches with an XTQ gauge or with audit start set; any
            // other batch has its extras rows removed.
            if (hasXTQ() || startGaugesInAudit)
                flag = true;
            return flag;
        }
        /// <summary>
        /// Saves the extra batch settings to the local database
        /// </summary>
        public void saveExtras()
        {
            StringBuilder sb = new StringBuilder();
            // Old extras are always deleted first so re-saving never creates duplicate names.
            sb.AppendFormat("Delete from CalBatchExtra where CalbatchID={0}", calBatchID);
            DataConnection dc = DataConnections.getConnection("CalData");
            if (dc != null)
            {
                dc.execSQL(sb.ToString());
            }
            if (hasExtras())
            {
                // EN and EV are matched by position and must stay the same length and order;
                // getExtras reads the same names.
                String[] EN = {"TempCrystal", "PressCrystal","FreqPoints","AvgCount","MinQ","DeRotation","StartInAudit"};
                String[] EV = { this.tempCrystalFreq.ToString(), this.pressCrystalFreq.ToString(), this.numberOfPoints.ToString(),
                                this.avergageCount.ToString(),this.minQ.ToString(), this.applyDerotation ? "Y":"N",
                                this.startGaugesInAudit? "Y" : "N" };
                for ( int x = 0 ; x < EN.Length ; x++ )
                {
                    String name = EN[x];
                    String val = EV[x];
                    sb.Clear();
                    sb.AppendFormat("Insert into CalbatchExtra (CalBatchID, ExtraName, ExtraValue)  Values ( {0}, '{1}','{2}') ", calBatchID, name, val);
                    dc.execSQL(sb.ToString());
                }
            }
        }
        /// <summary>
        /// Gets the extras from the local database
        /// </summary>
        public void getExtras()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Select ExtraName, ExtraValue from CalbatchExtra where CalbatchId = {0}", calBatchID);
            DataConnection dc = DataConnections.getConnection("CalData");
            DCDataSet cur = dc.openCursor(sb.ToString());
            while (cur.Read())
            {
                string name = cur.GetStringTrimmed(0);
                string val = cur.GetStringTrimmed(1);
                switch (name)
                {
                    case "TempCrystal":
                        double.TryParse(val, out tempCrystalFreq);
                        break;
                    case "PressCrystal":
                        double.TryParse(val, out pressCrystalFreq);
                        break;
                    case "DeRotation":
                        // Only an exact "Y" counts as true.
                        this.applyDerotation = val.Equals("Y");
                        break;
                    case "FreqPoints":
                        // A value that fails to parse sets the field to 0 rather than keeping the
                        // default.
                        int.TryParse(val, out numberOfPoints);
                        break;
                    case "AvgCount":
                        int.TryParse(val, out avergageCount);
                        break;
                    case "MinQ":
                        double.TryParse(val, out minQ);
                        break;
                    case "StartInAudit":
                        this.startGaugesInAudit = val.Equals("Y");
                        break;
                }
            }
            cur.Close();
        }


        /// <summary>
        /// Inserts the step.
        /// </summary>
        /// <param name="step">The step.</param>
        private void insertStep(CalibrationStep step)
        {
            DataConnection dc = DataConnections.getConnection("CalData");
            StringBuilder sb = new StringBuilder();

            sb.Append("Insert into CalBatchSteps ( CalBatchID, TempPoint, GroupType, Seq, ValueType,Value,Time, StepType, Enabled ) Values (");
            // Enabled is stored as the inverse of disabled, with Y for enabled.
            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0},'{1}','{2}',{3},'{4}',{5},{6},'{7}','{8}' )", calBatchID, step.tempPoint, sqlText(step.groupType), step.seq, sqlText(step.valueType), step.value, step.time, sqlText(step.stepType), step.disabled ? "N" : "Y");
            dc.insertIdentity(sb.ToString(), "CalBatchStepsID", ref step.calBatchStepsID);
        }

        /// <summary>
        /// Replaces the steps.
        /// </summary>
        public bool replaceSteps() {
            bool flag = true;
            try
            {
                DataConnection dc = DataConnections.getConnection("CalData");
                StringBuilder sb = new StringBuilder();
                // All stored steps are deleted before reinsertion, so each step gets a new
                // calBatchStepsID from insertStep.
                sb.AppendFormat("Delete from calbatchSteps where calbatchID = '{0}'", calBatchID);

                dc.execSQL(sb.ToString());
                sb.Clear();
                foreach (CalibrationStep step in calTimes.allSteps)
                {
                    insertStep(step);
                    step.updateStep();
                }
            }
            catch (Exception ex)
            {
                // Any failure returns false, and steps already deleted may not have been
                // reinserted.
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Determines whether this instance is paused.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is paused; otherwise, <c>false</c>.
        /// </returns>
        public bool isPaused() {
            return (status == CalBatchStatus.Paused) ? true : false;
        }

        /// <summary>
        /// Determines whether this instance is finished.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is finished; otherwise, <c>false</c>.
        /// </returns>
        public bool isFinished()
        {
            return (status == CalBatchStatus.Finished) ? true : false;
        }
        /// <summary>
        /// Determines whether this instance is transfer.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is transfer; otherwise, <c>false</c>.
        /// </returns>
        public bool isTransfer()
        {
            return (status == CalBatchStatus.Transfer) ? true : false;
        }

        /// <summary>
        /// Determines whether this instance is waiting.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is waiting; otherwise, <c>false</c>.
        /// </returns>
        public bool isWaiting()
        {
            return (status == CalBatchStatus.Waiting) ? true : false;
        }
        /// <summary>
        /// Sets the status to paused.
        /// </summary>
        public void pause() {
            // A finished batch can no longer be paused or moved to waiting.
            if (status != CalBatchStatus.Finished)
            {
                setStatus(CalBatchStatus.Paused);
            }
        }

        /// <summary>
        /// Sets the status to waiting
        /// </summary>
        public void unPause() {
            if (status != CalBatchStatus.Finished)
            {
                setStatus(CalBatchStatus.Waiting);
            }
        }
        /// <summary>
        /// Sets the status and updates the database
        /// </summary>
        /// <param name="stat">The stat.</param>
        public void setStatus(CalBatchStatus stat)
        {
            setStatus(stat, true);
        }

        /// <summary>
        /// Sets the status and updates the database if so desired
        /// </summary>
        /// <param name="stat">The stat.</param>
        /// <param name="updateRecord">if set to <c>true</c> [update record].</param>
        public void setStatus(CalBatchStatus stat,bool updateRecord) {
            // Setting the same status again does nothing: no pause handling, log entry or database
            // write.
            if (status == stat)
                return;

            String oldStat = getStatusString();
            //added for status changes to be added to the log file.. important for iSO FTA
            if (status == CalBatchStatus.Paused && stat != CalBatchStatus.Paused) //restart
            {
                calTimes.getCurrentStep().unPause();
                calTimes.calcTimeEstimates();
            }
            else if (stat == CalBatchStatus.Paused)
            {
                calTimes.getCurrentStep().pause(CalibrationStep.PausedReason.Batch);
            }
            status = stat;
            // dtStatus is taken just before logging, and restart copies it into the step restart
            // time.
            dtStatus = DateTime.Now;
                MELDARA.Common.Logger.defaultLog.write_item("CalBatch", string.Format("Batch {0} ({4}) Status Change: From '{1}' TO '{2}' Step {3}", calBatch,oldStat,getStatusString(),calTimes.currStepIdx,calBatchID));
            if (updateRecord)
            {
            updateStatus();
                
            }
        }
        /// <summary>
        /// When a batch has been paused , this is used to set it running.
        /// The start step is already started and the time is NOT checked for end of step.
        /// Thhis will happen in the next poll. 
        /// </summary>
        public void restart()
        {
            // Waiting, not Started, is set so the next poll starts step timing; the step restart
            // time then matches the status change.
            setStatus(CalibrationBatch.CalBatchStatus.Waiting);
            CalibrationStep step = this.calTimes.getCurrentStep();
            if (step != null)
                step.dtRestart = this.dtStatus;

        }
        /// <summary>
        /// Updates the current step Gauges InProcess fields
        /// </summary>
        public void updateInProcess()
        {
            try
            {
                // Needs a temperature controller and a current step; any failure, such as a
                // missing controller, is only logged.
                string pos = string.Format("Bath {0}/{1}C",this.tempController.serialNumber,
                    calTimes.getCurrentStep().tempPoint);
                string estdate = DataConnection.GetDateString(calTimes.dtEndEstimate);
                string dtstarted;
                // The real start date is used once the batch has started, or else the estimated
                // start.
                if (this.calTimes.dtStarted != DateTime.MinValue)
                    dtstarted = MELDARA.Common.DataConnection.GetDateString(calTimes.dtStarted);
                else
                     dtstarted = MELDARA.Common.DataConnection.GetDateString(calTimes.dtStartEstimate);
                foreach (BaseGauge g in gauges)
                {
                    foreach (GaugeSensor s in g.sensors)
                    {
                        s.updateInProcess(pos, dtstarted, estdate);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.defaultLog.write_item("CalBatch", string.Format("Error updating InProcess Table {0}", ex.Message));
            }
        }

        /// <summary>
        ///Sets the batch as completed and updates the database 
        /// </summary>
        public void complete()
        {
            StringBuilder sb = new StringBuilder();
            DataConnection dc = DataConnections.getConnection("CalData");
            // The database row is written first; setStatus then logs and writes the status record
            // again, and does nothing if already Finished.
            sb.AppendFormat("Update CalBatch set EndDate = '{0}', status='Finished' where CalBatchID='{1}'",
                DataConnection.GetDateString(DateTime.Now), calBatchID);
            dc.execSQL(sb.ToString());
            setStatus(CalBatchStatus.Finished);
        }

        /// <summary>
        /// Sets the batch as cancelled and updates the database
        /// </summary>
        public void cancel()
        {
            StringBuilder sb = new StringBuilder();
            DataConnection dc = DataConnections.getConnection("CalData");
            // Unlike complete, the in-memory status is not changed here.
            sb.AppendFormat("Update CalBatch set EndDate = '{0}', status='Cancelled' where CalBatchID='{1}'",
                DataConnection.GetDateString(DateTime.Now), calBatchID);
            dc.execSQL(sb.ToString());
            DataConnection office = MELDARA.Common.DataConnections.getConnection("GRCOFFICE");
            foreach (BaseGauge g in gauges)
            {
                foreach (GaugeSensor s in g.sensors)
                {
                    s.updateInProcess("AWC", "", "");
                }
            }
        }

        /// <summary>
        /// Determines whether this instance is manual.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is manual; otherwise, <c>false</c>.
        /// </returns>
        public bool isManual()
        {
                // Both controllers must be set: manual means a manual pressure controller with a
                // manual or read-only temperature controller.
                return (pressController.model.ToUpper().Equals("MANUAL") &&
                     (tempController.model.ToUpper().Equals("MANUAL") || tempController.readOnly) );
        }
        /// <summary>
        /// Gets a string that consists of the number of each gauge in the list
        /// </summary>
        /// <returns></returns>
        public string getTypeCounts()
        {
            List<String> types = new List<String>();
            List<int> counts = new List<int>();

            foreach (BaseGauge g in gauges)
            {
                // types and counts share indexes, so counts[i] is the number of gauges with model
                // types[i].
                if (!types.Contains(g.model))
                {
                    types.Add(g.model);
                    counts.Add(1);
                }
                else
                {
                    int index = types.FindIndex(item => item == g.model);
                    if (index >= 0 && index < counts.Count)
                    {
                        counts[index]++;
                    }
                }
            }

            StringBuilder sb = new StringBuilder();
            int idx = 0;
            foreach (string s in types)
            {
                // Gives text like "3 - ESP,1 - XTQ," with a trailing comma; an empty batch gives
                // an empty string.
                sb.AppendFormat("{0} - {1},", counts[idx++], s);

            }
            return sb.ToString();

        }
        /// <summary>
        /// Gets the details of the batch from the database and the list of gauges are loaded with each gauge's information.
        /// </summary>
        public void getDetails()
        {
            // The list is rebuilt from the database, so gauges in memory that were never saved are
            // dropped.
            gauges.Clear();
            DataConnection dc = DataConnections.getConnection("CalData");
            StringBuilder sb = new StringBuilder();
            sb.Append("select CalBatchDtlID,XferDtlID, xferFromDtlID, a.GaugeSN, b.model, a.GaugeID,a.InProcessID,ComPort,Position,b.gaugeType,b.MemToolsType,b.Sensor,");
            sb.Append("b.Sensor2,b.Sensor3,b.Firmware,b.ConfigDate,a.WorkOrder,b.FirmwareDate,a.AutoConfig,a.TempSrc,a.Comment,a.AmbientPressOffset,a.PressSrc from CalBatchDtl a, Gauges b ");
            sb.AppendFormat("Where CalBatchID = {0} and (a.GaugeID = b.GaugeID) order by GaugeSN", this.calBatchID);
            DCDataSet rs = dc.openCursor(sb.ToString());
            while (rs.Read())
            {
                int calbatchdtlid = rs.GetInt32(0);
                int xferId = rs.GetInt32(1);
                int xferFromId = rs.GetInt32(2);
                string gaugeSN = rs.GetStringTrimmed(3);
                // The model from the joined Gauges row picks the gauge class.
                BaseGauge g = GaugeTypes.getGauge(rs.GetStringTrimmed(4));

                g.gaugeID = rs.GetInt32(5);
                g.processID = rs.GetInt32(6);
                g.comm = rs.GetStringTrimmed(7);
                g.position = rs.GetStringTrimmed(8);
                g.processType = rs.GetStringTrimmed(9);
                g.memToolsType = rs.GetInt32(10);
                g.sensor = rs.GetString(11);
                g.sensor2 = rs.GetString(12);
                g.sensor3 = rs.GetString(13);
                g.firmwareRev = rs.GetString(14);
                g.configDate = rs.GetDateString(15);
                g.workOrder = rs.GetString(16);
                g.firmwareDate = rs.GetString(17);
                g.autoConfig = rs.GetBooleanChar(18);
                g.tempSrc = rs.GetStringTrimmed(19);
                g.Comment = rs.GetString(20);
                g.ambientPressOffset = rs.GetDouble(21);
                g.pressSrc = rs.GetStringTrimmed(22);
                g.calBatchDtlID = calbatchdtlid;
                g.xferDtlID = xferId;
                g.xferFromDtlID = xferFromId;
                g.serialNumber = gaugeSN;
                // processType read from the database is replaced with the model.
                g.processType = g.Model;
                g.getSensors();
                gauges.Add(g);
            }
            rs.Close();

            //now load the calBatchDtls to find agauges that are not in the gauge table
            //they probably are on the office wip..but we need them up and working before goin to office
            List<CalBatchDtl> list = CalBatchDtl.getListWhere( string.Format("CalbatchID='{0}'",this.calBatchID));
            if (list != null && list.Count > 0)
            {
                foreach (CalBatchDtl bd in list)
                {
                    bool isDup = false;
                    foreach (BaseGauge gg in gauges)
                    {
                        // Gauge ID zero is never counted as a match, so unsaved gauges do not
                        // block others.
                        if (gg.gaugeID != 0 && gg.gaugeID == bd.gaugeID)
                        {
                            isDup = true;
                            break;
                        }

                    }
                    if (!isDup)
                    {
                        // Quartz analog serial numbers build a QTA gauge straight from the detail
                        // row and create its sensors from the serial number.
                        if (GaugeTypes.isQuartzAnalog(bd.gaugeSN))
                        {
                            BaseGauge g = GaugeTypes.getGauge("QTA");
                            g.calBatchDtlID = bd.calBatchDtlID;
                            g.comm = bd.comPort;
                            g.serialNumber = bd.gaugeSN;
                            g.position = bd.position;
                            g.calBatchStatus = bd.status;
                            g.autoConfig = bd.autoConfig;
                            g.xferDtlID = bd.xferDtlID;
                            g.xferFromDtlID = bd.xferFromDtlID;
                            gauges.Add(g);
                            g.createSensors(g.serialNumber, "");
                        }
                        else if (bd.gaugeID <= 0 )
                        {
                            //could have DUP entries in both batchdtl and gaugerun..
                            bd.gaugeID = dc.getMaxInt("gaugeRun", "gaugeID", string.Format("calbatchdtlid={0}", bd.calBatchDtlID));
                            if (bd.gaugeID > 0)
                            {
                                BaseGauge g = BaseGauge.getByID(bd.gaugeID);
                                g.calBatchDtlID = bd.calBatchDtlID;
                                g.comm = bd.comPort;
                                if (string.IsNullOrWhiteSpace(bd.gaugeSN))
                                    bd.gaugeSN = g.serialNumber;
                                g.position = bd.position;
                                g.calBatchStatus = bd.status;
                                g.autoConfig = bd.autoConfig;
                                g.xferDtlID = bd.xferDtlID;
                                g.xferFromDtlID = bd.xferFromDtlID;
                                gauges.Add(g);
                                updateCalBatchDtl(g);
                            }
                        }
                    }
                }
            }
            foreach (BaseGauge gs in gauges)
            {
                //pull the processd from sensors, should have been processed already by now, but this is an option
                //like SPORT runs to allow single gauges verification..
                if (gs.processID == 0)
                {
                    if (gs.sensors.Count > 0)
                        gs.processID = gs.sensors[0].inProcessID;
                    if (gs.processID == 0)
                        gs.getInprocessID();
                }
                //check for office ingo if process ID found but sensors are not
                if (gs.processID > 0 )
                {
                    try
                    {
                        // Office lookup failures are ignored so one gauge cannot stop the batch
                        // from loading.
                        gs.getOfficeInfo();
                    }
                    catch
                    {
                    }
                }
            }
            if (calTimes == null)
                calTimes = new CalibrationTimes();
            // Steps are reloaded for this batch ID on every load.
            calTimes.refreshSteps(calBatchID);
        }



        /// <summary>
        /// Formats the time span . used to show hours:mins
        /// </summary>
        /// <param name="span">The span.</param>
        /// <returns></returns>
        public string formatTimeSpan(TimeSpan span)
        {

            // Hours are not limited to 24, so 26.5 hours shows as 26:30:00; a negative span gives
            // a negative hour part.
            int h = (int)Math.Floor(span.TotalHours);
            int m = span.Minutes;
            int s = span.Seconds;
            return String.Format("{0:D2}:{1:D2}:{2:D2}", h, m, s);
        }

        /// <summary>
        /// Gets the elapsed time string.
        /// </summary>
        /// <returns></returns>
        public string getElapsedTimeString() {
            // Uses the first start date, so time spent paused is included.
            TimeSpan span = DateTime.Now.Subtract(calTimes.dtStarted);
            return this.formatTimeSpan(span);
        }

        /// <summary>
        /// Gets the remaining time string.
        /// </summary>
        /// <returns></returns>
        public string getRemainingTimeString() {
            TimeSpan span = calTimes.dtEndEstimate.Subtract(DateTime.Now);
            return this.formatTimeSpan(span);
        }
        /// <summary>
        /// Gets the total time string.
        /// </summary>
        /// <returns></returns>
        public string getTotalTimeString() {
            // currStepIdx must be a valid index here, so this fails once the batch has moved past
            // its last step.
            return this.formatTimeSpan(this.calTimes.tsRunStepsActual + this.calTimes.allSteps[this.calTimes.currStepIdx].getElapsed());
        }

        /// <summary>
        /// Determines whether batch calibration has been started.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is started; otherwise, <c>false</c>.
        /// </returns>
        public bool isStarted()
        {
            return ((this.calTimes.dtStarted != DateTime.MinValue) && (this.status != CalBatchStatus.NotStarted));
        }
        

        /// <summary>
        /// Starts the current step
        /// </summary>
        public void startStep() {
            CalibrationStep step = calTimes.getCurrentStep();
            step.start();
            // Only step seq 0 sets the batch start date; starting it again after that records a
            // restart instead.
            if (step.seq == 0)
            {
                if (this.calTimes.dtStarted == DateTime.MinValue)
                    calTimes.dtStarted = step.dtStarted;
                else
                    calTimes.dtRestarted = step.dtRestart;
            }
            calTimes.calcTimeEstimates();
            Logger.defaultLog.write_item("CalBatch", string.Format("Batch {0} Start    Step {1}/{2} Type-{3} {4:F1} For {5:F0} Minutes.  Estimated End: {6}", calBatch, step.seq, calTimes.allSteps.Count, step.stepType, step.value, step.tsMinutes.TotalMinutes, step.dtEndEstimate.ToShortTimeString()));
            // The status is not written here; it is saved later by updateStatus or updateDB.
            setStatus(CalBatchStatus.Started, false);
        }

        /// <summary>
        /// Skip to the next step
        /// </summary>
        public void skipStep() {
            CalibrationStep step = calTimes.getCurrentStep();
            if (step.dtStarted == DateTime.MinValue)
            {
                step.dtStarted = step.dtRestart = DateTime.Now;
            }
            moveToNextStep();
        }

        /// <summary>
        /// Moves to next step. If there are no more steps, the Batch is flagged as finished
        /// </summary>
        public void moveToNextStep() {
            CalibrationStep last = calTimes.getCurrentStep();
            last.finished();
            Logger.defaultLog.write_item("CalBatch", string.Format("Batch {0} Finished Step {1}/{2} Type-{3} {4:F1}  For {5:F0} Minutes", calBatch,  last.seq, calTimes.allSteps.Count, last.stepType, last.value,last.tsMinutes.TotalMinutes));
            // Disabled steps are skipped; currStepIdx may end equal to the step count, which means
            // finished.
            do
            {
                //hop to next point
                calTimes.currStepIdx++;
            }
            while (calTimes.currStepIdx < calTimes.allSteps.Count && calTimes.allSteps[calTimes.currStepIdx].disabled);
            if (calTimes.currStepIdx >= calTimes.allSteps.Count)
            {
                // The batch end date is the finish time of the last step run.
                calTimes.dtEndDate = last.dtEnded;
                setStatus(CalBatchStatus.Finished, false);
            }
            else
            {
                // After a manual temperature step the batch waits in Transfer, because the gauges
                // must be moved by hand.
                if (last.isTemp() && last.isManual() )
                {
                    setStatus(CalBatchStatus.Transfer, false);
                }
                else
                {
                   setStatus(CalBatchStatus.Waiting, false);
                }
            }
            calTimes.calcTimeEstimates();
            

        }

        /// <summary>
        /// Snapshots the calibration times..very handy when debugging.
        /// Takes a snapshot of the current progress including times
        /// </summary>
        /// <param name="sb">String builder to write in</param>
        public void snapShot(StringBuilder sb)
        {
            int i = 0;
            sb.AppendFormat("Batch {0}  Step {1}\r\n", this.calBatch, calTimes.currStepIdx);
            foreach (CalibrationStep g in calTimes.allSteps)
            {
                // The labels are reversed against the code: steps before the current one print
                // estimates, and the current and later ones print actual times.
                if (i < calTimes.currStepIdx)
                {
                    sb.AppendFormat("{0} {1} {2} {3} {4}   Estimate\r\n", i++, g.stepType, g.value, g.dtStartEstimate,
                        g.dtEndEstimate);
                }
                else
                {
                    sb.AppendFormat("{0} {1} {2} {3} {4}  \r\n", i++, g.stepType, g.value, g.dtStarted,
                        g.dtEnded);
                }
            }
        }
        /// <summary>
        /// Updates the gauge number in CalBatchDtl
        /// </summary>
        /// <param name="g">gauge to update</param>
        /// <returns></returns>
        public bool updateCalBatchDtl(BaseGauge g)
        {
            bool flag = true;
            DataConnection dc = DataConnections.getConnection("CalData");
            StringBuilder sb = new StringBuilder();
            try
            {
                // Used after a detail row is joined to a gauge found through gaugeRun, so both the
                // ID and serial number are stored.
                sb.AppendFormat("update CalBatchDtl set GaugeID = {0}, GaugeSN='{1}' where CalBatchDTLID= {2}", g.gaugeID, sqlText(g.serialNumber), g.calBatchDtlID);
                dc.execSQL(sb.ToString());
            }
            catch
            {
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// Replaces a gauge sn with a new sn
        /// </summary>
        /// <param name="gaugeID"></param>
        /// <param name="newsn"></param>
        /// <returns></returns>
        public bool replaceSerialNumber(int gaugeID, string newsn)
        {
            bool flag = true;
            DataConnection dc = DataConnections.getConnection("CalData");
            DataConnection oc = DataConnections.getConnection("GRCOFFICE");
            StringBuilder sb = new StringBuilder();
            string oldsn = "";
            try
            {
                sb.AppendFormat("update CalBatchDtl set GaugeSN = '{0}' where GaugeID= {1}", sqlText(newsn), gaugeID);
                dc.execSQL(sb.ToString());
                sb.Clear();
                sb.AppendFormat("update Gauges set GaugeSN = '{0}' where GaugeID= {1}", sqlText(newsn), gaugeID);
                dc.execSQL(sb.ToString());
                sb.Clear();
                sb.AppendFormat("update GaugeRun set GaugeSN = '{0}' where GaugeID= {1}", sqlText(newsn), gaugeID);
                dc.execSQL(sb.ToString());
                List<GaugeSensor> sensors = GaugeSensor.getListWhere(string.Format("GaugeID={0}", gaugeID));
                String newsnfull;
                foreach (GaugeSensor s in sensors)
                {
                    newsnfull = newsn;
                    // For a sensor name with a dash, the new name takes the new serial's part
                    // after its first dash; a newsn without a dash makes tokens[1] throw, which
                    // the catch reports.
                    if (s.sensorName.IndexOf('-') >= 0)
                    {
                        string[] tokens = newsnfull.Split(new char[] { '-' });
                        newsnfull = string.Format("{0}-{1}", newsn, tokens[1]);
                    }
                    // oldsn keeps the serial number from the last sensor, and that value selects
                    // the certificate rows renamed below.
                    if (!oldsn.Equals(s.gaugeSN))
                    {
                        oldsn = s.gaugeSN;
                    }
                    s.gaugeSN = newsn;
                    s.sensorName = newsnfull;
                    s.sensorSN = newsnfull;
                    s.update();
                    sb.Clear();
                    sb.AppendFormat("update CalHdr set GaugeSN = '{0}', sensorSN='{1}',sensorName='{2}' where calhdrID = {3}", sqlText(newsn), sqlText(s.sensorSN), sqlText(s.sensorName), s.calHdrID);
                    dc.execSQL(sb.ToString());
                }
                sb.Clear();
                // When no sensors exist, oldsn stays empty, so this update matches only blank
                // serials.
                sb.AppendFormat("update espcertificates set Serial='{0}' where Serial='{1}'", sqlText(newsn), sqlText(oldsn));
                oc.execSQL(sb.ToString());
            }
            catch (Exception ex)
            {
                // The failing statement is included in the message; earlier updates are not
                // undone.
                errorMessage = string.Format("Error Changing SN: {0}\n{1}\n{2}", newsn, ex.Message, sb.ToString());

                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Gets the calibration batch by detail ID
        /// </summary>
        /// <param name="calbatchDtlID">The calbatch DTL ID.</param>
        /// <returns></returns>
        public static CalibrationBatch getBatchForDetail(int calbatchDtlID)
        {
            string sql = string.Format("SELECT CalBatchID From CalBatchDtl WHERE CalBatchDtlID={0}",calbatchDtlID);
            DCDataSet reader = DataConnections.getConnection("CalData").openCursor(sql);
            // The reader is closed only when a row is found; a batch is returned only when exactly
            // one matches.
            if (reader.Read())
            {
                int calBatchId = reader.GetInt32(0);
                reader.Close();
                List<CalibrationBatch> list = getListWhere(string.Format("CalBatchID= {0}", calBatchId));
                if (list.Count == 1)
                    return list[0];
            }
            return null;
        }
        /// <summary>
        /// Gets the calibration batch list give the where clause
        /// </summary>
        /// <param name="where">The where.</param>
        /// <returns></returns>
        public static List<CalibrationBatch> getListWhere(string where, bool GetExtras=true, bool GetDetails=true)
        {
            List<CalibrationBatch> alc = new List<CalibrationBatch>();
            StringBuilder sb = new StringBuilder();
            sb.Append("select CalBatchID,CalBatch,Status,CalBatchType,Operator,OperatorID,Bath,BathComm,PressComm,PressureSystem,");
            sb.Append("StepGaugeType,PressureLevel,TempLevel,CurrentStep,StartDate,RestartDate,EndDate,Elapsed,StorageRate,StorageRetention,StorageSelection,FinishedTempSetPoint,FinishedPressSetPoint from CalBatch");
            // where is added as raw SQL text, so callers must build it with values already quoted.
            sb.AppendFormat(" where {0}", where);
            DataConnection dc = DataConnections.getConnection("CalData");
            DCDataSet rs = dc.openCursor(sb.ToString());
            while (rs.Read())
            {
                CalibrationBatch batch = new CalibrationBatch();
                batch.calBatchID = rs.GetInt32(0);
                batch.calBatch = rs.GetStringTrimmed(1);
                string s = rs.GetStringTrimmed(2);
                // Status is set from its stored text; unknown text leaves the status at Created.
                batch.setStatus(s);
                batch.batchType = rs.GetStringTrimmed(3);
                batch.operatorName = rs.GetStringTrimmed(4);
                batch.operatorID = rs.GetInt32(5);
                batch.temperatureController = rs.GetStringTrimmed(6);
                batch.tempComm = rs.GetStringTrimmed(7);
                batch.pressComm = rs.GetStringTrimmed(8);
                batch.pressureController = rs.GetStringTrimmed(9);
                //CalTimes
                batch.calTimes = new CalibrationTimes();
                batch.calTimes.gaugeType = rs.GetStringTrimmed(10);
                batch.calTimes.processPress = rs.GetStringTrimmed(11);
                batch.calTimes.processTemp = rs.GetStringTrimmed(12);
                batch.calTimes.currStepIdx = rs.GetInt32(13);
                batch.calTimes.dtStarted = rs.GetDateTime(14);
                batch.calTimes.dtRestarted = rs.GetDateTime(15);
                batch.calTimes.dtEndDate = rs.GetDateTime(16);
                // A missing or invalid elapsed value leaves tsElapsed unchanged instead of failing
                // the load.
                try
                {
                    batch.calTimes.tsElapsed = TimeSpan.FromMinutes(rs.GetDouble(17));
                }
                catch (Exception ex)
                {
                }
                //FTA fields
                batch.storageRate = rs.GetDouble(18);
                batch.storageRetention = rs.GetDouble(19);
                batch.storageSelection = rs.GetStringTrimmed(20);
                batch.finishingTempSetPoint = rs.GetDouble(21);
                // Zero is read as unset and replaced with the constructor defaults.
                if (batch.finishingTempSetPoint == 0)
                    batch.finishingTempSetPoint = 25;
                batch.finishingPressSetPoint = rs.GetDouble(22);
                if (batch.finishingPressSetPoint == 0)
                    batch.finishingPressSetPoint = 14.7;

                if (GetDetails)
                    batch.getDetails();
                if (GetExtras)
                    batch.getExtras();
                alc.Add(batch);

            }
            rs.Close();
            return alc;
        }
        /// <summary>
        /// Reads DWT files from list of Q numbers 
        /// </summary>
        /// <param name="IDs"></param>
        /// <param name="bolUseDWTTemps"></param>
        public void processDWTLogs(List<string> IDs,bool bolUseDWTTemps = true)
        {
            // Existing steps are cleared; the steps rebuilt from the logs replace them in the
            // database at the end.
            this.calTimes.allSteps.Clear();

            List<ExtTempPress> monitorList = new List<ExtTempPress>();

            foreach (string s in IDs)
            {
                ExtTempPress temp = new ExtTempPress();
                temp.importDWTLog(s);
                monitorList.Add(temp);
            }
            // Sorting by start date makes step sequence numbers follow time order.
            monitorList.Sort(delegate(ExtTempPress x, ExtTempPress y)
            {
                return DateTime.Compare(x.startDate, y.startDate);
            });
            processDWTFiles(monitorList, false,bolUseDWTTemps);
         }

        /// <summary>
        /// Reads DWT files an populates the dialog steps and loads gauge runs with external temp and press data
        /// </summary>
        /// <param name="filenames"></param>
        /// <param name="bolUseDWTTemps">True to use the DWT files temp settings as external temps.</param>
        public void processDWTFiles(string[] filenames, bool bolUseDWTTemps = true)
        {
            this.calTimes.allSteps.Clear();

            List<ExtTempPress> monitorList = new List<ExtTempPress>();

            foreach (string s in filenames)
            {
                ExtTempPress temp = new ExtTempPress();
                temp.importDWT(s);
                monitorList.Add(temp);
            }
            monitorList.Sort(delegate(ExtTempPress x, ExtTempPress y)
            {
                return DateTime.Compare(x.startDate, y.startDate);
            });
            processDWTFiles(monitorList, true,bolUseDWTTemps);
        }

        /// <summary>
        /// If bolUseDWTTemps is true, we need to eed the external temps into the gauge run,at the same time as the external pressure.
        /// </summary>
        /// <param name="files"></param>
        /// <param name="fromFiles">True when the data was read from files, false when read from logs</param>
        /// <param name="bolUseDWTTemps">True to use the DWT temps as external temps.</param>
        private void processDWTFiles(List<ExtTempPress> files, bool fromFiles, bool bolUseDWTTemps = true)
        {
            int seq = 0;
            StringBuilder sb = new StringBuilder();
            foreach (ExtTempPress  f  in files)
            {
                String file = f.fileName;

                //We can get gage run by using the gaugeSN from the DWT file and matching it to a gauge in the batch
                //then one of it's runs.
                //once found, set it's external pressure (and temp) from the DWT file
                foreach ( BaseGauge g in this.gauges)
                {
                    //if we previously loaded from caldata, then the datasource is empty
                    //we need to fill the run with all the points.
                    if (g.dataManager == null)
                    {
                        // Gauges loaded only from the database have no data manager, so their runs
                        // and points are loaded and saved before external values are applied.
                        g.loadFromCalBatchDtl();
                        //loaded from file..have to pull the points since they arein the files.
                        foreach (MELDARA.Gauge.GaugeRunMgr mgr in g.dataManager.gaugeRuns)
                        {
                            mgr.getPoints(GaugeRunMgr.DataFilterTypes.None);
                            mgr.update();
                        }
                    }
                    //check every run
                    foreach ( GaugeRun run in g.dataManager.gaugeRuns )
                    {
                        //sort of a pre pressure step ... 
                        sb.Clear();
                        int cnter = 0;
                        foreach (ExtTempPressDtl dt in f.data)
                        {
                            // For the first reading only, the ten minutes before it are given
                            // ambient pressure, as a pre-pressure period, when that window lies
                            // inside the run.
                            if (++cnter == 1)
                            {
                                DateTime dtLess = dt.started.Subtract(TimeSpan.FromMinutes(10));
                                if (dtLess > run.started && dt.started < run.ended)
                                {
                                    run.tempSrc = f.comments;
                                    //update the points in the range using the header range stored in the database
                                    if (bolUseDWTTemps)
                                    {
                                        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Update GaugeCombinedPt set ExtPress = {0}, ExtTemp={1} ", dt.ambPress, dt.temperature);
                                        sb.AppendFormat("where gaugeRunID = {0}", run.gaugeRunID);
                                        sb.AppendFormat(" and dt > '{0}' and dt <= '{1}'", dtLess, dt.started);
                                    }
                                    else
                                    {
                                        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Update GaugeCombinedPt set ExtPress = {0} ", dt.ambPress);
                                        sb.AppendFormat("where gaugeRunID = {0}", run.gaugeRunID);
                                        sb.AppendFormat(" and dt > '{0}' and dt <= '{1}'",dtLess,dt.started);
                                    }
                                    DataConnections.getConnection("CalData").execSQL(sb.ToString());
                                }
                            }
                            // Each reading inside the run writes its pressure, and the temperature
                            // if asked, to points between its start and finish; readings with no
                            // finish time are skipped.
                            if (dt.started  > run.started && dt.started < run.ended)
                            {
                                run.tempSrc = f.comments;
                                //update the points in the range using the header range stored in the database
                                sb.Clear();
                                if (dt.finished != System.DateTime.MinValue)
                                {
                                    if (bolUseDWTTemps)
                                    {
                                        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Update GaugeCombinedPt set ExtPress = {0}, ExtTemp={1} ", dt.pressure, dt.temperature);
                                        sb.AppendFormat("where gaugeRunID = {0}", run.gaugeRunID);
                                        sb.AppendFormat(" and dt >= '{0}' and dt <= '{1}'", dt.started, dt.finished);
                                    }
                                    else
                                    {
                                        sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Update GaugeCombinedPt set ExtPress = {0} ", dt.pressure);
                                        sb.AppendFormat("where gaugeRunID = {0}", run.gaugeRunID);
                                        sb.AppendFormat(" and dt >= '{0}' and dt <= '{1}'", dt.started, dt.finished);
                                    }
                                    DataConnections.getConnection("CalData").execSQL(sb.ToString());
                                }
                            }

                        }
                    }
                }

                // Each file starts with a ten-minute temperature step ending at the file's start,
                // matching the ambient window above.
                CalibrationStep temp = new CalibrationStep();
                temp.SetPoint = f.getTempPoint();
                temp.tempPoint = temp.SetPoint;
                temp.valueType = "T";
                temp.stepType = "Calibration";
                // need to identify audit steps in the log file name just from the name 
                if (file != null && file.Contains("AUDIT") || f.comments.Contains("AUDIT"))
                {
                    temp.stepType = "Audit";
                }
                temp.Enabled = true;
                temp.dtRestart = temp.dtStarted = f.startDate.Subtract(TimeSpan.FromMinutes(10));
                temp.dtEnded = f.startDate;
                temp.time = 10;
                temp.setElapsed(temp.time);
                temp.seq = seq++;
                this.calTimes.allSteps.Add(temp);
                int cnt = 0;
                CalibrationStep last = temp;
                foreach ( ExtTempPressDtl d  in f.data)
                {
                    // Only readings with a pressure point become steps; each inherits the file's
                    // temperature point.
                    if (d.pressPoint != 0)
                    {
                        temp = new CalibrationStep();
                        temp.SetPoint = d.pressPoint;
                        temp.tempPoint = last.tempPoint; ;
                        temp.valueType = "P";
                        //added to identify audit steps from file name
                        temp.stepType = "Calibration";
                        if (file != null && file.Contains("AUDIT") || f.comments.Contains("AUDIT"))
                        {
                            temp.stepType = "Audit";
                        }
                        temp.groupType = "T";
                        temp.seq = seq++;
                        cnt++;
                        // cnt was raised above, so this checks two readings ahead in f.data rather
                        // than the next one; a 14.7 there marks this step as pre-pressure.
                        if (cnt + 1 < f.data.Count && f.data[cnt + 1].pressPoint == 14.7)  //next step is ambient so this is a pre-pressure
                        {
                            temp.stepType = "Pre-Pressure";
                        }
                        temp.Enabled = true;
                        temp.dtRestart = temp.dtStarted = d.started;
                        temp.dtEnded = d.finished;
                        temp.time = d.duration;
                        temp.setElapsed(temp.Duration);
                        this.calTimes.allSteps.Add(temp);
                    }
                }
            }
            // Replaces all stored steps for the batch with the rebuilt list.
            this.replaceSteps();
        }
        /// <summary>
        /// Gets the steps for a manual  run and updates the time estimates
        /// </summary>
        /// <param name="mgr">The MGR.</param>
        /// <returns></returns>
        public List<CalibrationStep> getSteps(GaugeDataManager mgr)
        {
            List<CalibrationStep> steps = null;
            bool isAuto = false;
            BaseGauge g = mgr.gauge;
            // A transferred gauge starts from the steps of the batch it came from; that list is
            // changed in place below.
            if (g.xferFromDtlID > 0)
            {
                CalibrationBatch batch = CalibrationBatch.getBatchForDetail(g.xferFromDtlID);
                steps = batch.calTimes.allSteps;
            }
            // With no steps, or a manual temperature setup, the data manager picks the steps
            // itself.
            if (this.calTimes.allSteps == null || calTimes.allSteps.Count == 0)
                isAuto = true;
            else if (this.calTimes.isManualTempSet())
                isAuto = true;
            if (isAuto)
            {
                steps = mgr.autoPickSteps();
            }
            else if (steps != null)
            {
                // Enabled steps of this batch are added after the source batch's steps.
                foreach (CalibrationStep s in calTimes.allSteps)
                {
                    if (s.Enabled)
                        steps.Add(s);
                }
            }
            else
            {
                // Otherwise this batch's list is returned itself, disabled steps included.
                steps = calTimes.allSteps;
            }
            
            return steps;
        }


    }
}
