using System;
using System.Collections.Generic;
using MELDARA.Common;
using MELDARA.Gauge;

namespace MELDARA.Cal
{
    /// <summary>
    /// The steps of a batch and its times. getTimes loads the schedule for a gauge type and process
    /// levels from the CalTimes table, expandSteps turns it into allSteps and calcTimeEstimates
    /// dates every step from the current one on.
    /// </summary>
    public class CalibrationTimes
    {
        public List<CalibrationStep> allSteps = new List<CalibrationStep>();
        /// <summary>The schedule as stored, before expandSteps.</summary>
        public List<CalibrationStep> schedule = new List<CalibrationStep>();
        public int currStepIdx;
        public string gaugeType, processPress, processTemp;
        public DateTime dtStarted = DateTime.MinValue, dtRestarted = DateTime.MinValue, dtEndDate = DateTime.MinValue;
        public DateTime dtStartEstimate = DateTime.MinValue, dtEndEstimate = DateTime.MinValue;
        public TimeSpan tsElapsed, tsRunStepsActual;

        /// <summary>
        /// Loads the schedule rows for the gauge type and levels that name no pressure controller or
        /// this one, then expands and dates them.
        /// </summary>
        public void getTimes(string pc, string gt, string pp, string pt)
        {
            gaugeType = gt;
            processPress = pp;
            processTemp = pt;
            schedule.Clear();
            DCDataSet ds = BaseGauge.dbQuery("CalData", "Select TempPoint,GroupType,Seq,ValueType,Value,Time,StepType,PressController from CalTimes " +
                "where GaugeType=? and PressureLevel=? and TempLevel=? order by Seq", gt, pp, pt);
            while (ds.Read())
            {
                string ctrl = ds.GetStringTrimmed(7);
                if (ctrl.Length > 0 && ctrl != pc) continue;
                CalibrationStep s = new CalibrationStep();
                s.tempPoint = ds.GetDouble(0);
                s.groupType = ds.GetStringTrimmed(1);
                s.seq = ds.GetInt32(2);
                s.valueType = ds.GetStringTrimmed(3);
                s.value = ds.GetDouble(4);
                s.time = ds.GetDouble(5);
                s.stepType = ds.GetStringTrimmed(6);
                schedule.Add(s);
            }
            ds.Close();
            expandSteps();
            calcTimeEstimates();
        }

        /// <summary>
        /// Copies the schedule into allSteps in order. Each temperature step is followed by the
        /// schedule's group "T" pressure steps; every other step appears once. Steps take the last
        /// temperature as tempPoint and are numbered from 0.
        /// </summary>
        public void expandSteps()
        {
            allSteps = new List<CalibrationStep>();
            List<CalibrationStep> group = schedule.FindAll(s => s.isPressure() && s.groupType == "T");
            double temp = 0;
            foreach (CalibrationStep t in schedule)
            {
                if (group.Contains(t)) continue;
                if (t.isTemp()) temp = t.value;
                CalibrationStep s = t.copy();
                s.tempPoint = temp;
                allSteps.Add(s);
                if (!t.isTemp()) continue;
                foreach (CalibrationStep g in group)
                {
                    CalibrationStep c = g.copy();
                    c.tempPoint = temp;
                    allSteps.Add(c);
                }
            }
            for (int i = 0; i < allSteps.Count; i++) allSteps[i].seq = i;
        }

        public double getMaxPressure()
        {
            double max = 0;
            foreach (CalibrationStep s in (allSteps.Count > 0 ? allSteps : schedule))
            {
                if (s.isPressure() && s.value > max) max = s.value;
            }
            return max;
        }

        /// <summary>Null once currStepIdx is past the last step.</summary>
        public CalibrationStep getCurrentStep()
        {
            if (allSteps == null || currStepIdx < 0 || currStepIdx >= allSteps.Count) return null;
            return allSteps[currStepIdx];
        }

        public bool isManualTempSet()
        {
            foreach (CalibrationStep s in allSteps)
            {
                if (s.isTemp() && s.isManual()) return true;
            }
            return false;
        }

        /// <summary>
        /// Steps before the current one keep their actual times and sum into tsRunStepsActual. The
        /// current step ends its planned time after its own start (counting run time only, from now);
        /// each later enabled step starts when the one before ends. Disabled steps get no dates.
        /// </summary>
        public void calcTimeEstimates()
        {
            DateTime now = DateTime.Now;
            DateTime t = now;
            tsRunStepsActual = TimeSpan.Zero;
            for (int i = 0; i < allSteps.Count; i++)
            {
                CalibrationStep s = allSteps[i];
                if (s.disabled)
                {
                    s.dtStartEstimate = s.dtEndEstimate = DateTime.MinValue;
                    continue;
                }
                if (i < currStepIdx)
                {
                    tsRunStepsActual += s.getElapsed();
                    s.dtStartEstimate = s.dtStarted;
                    s.dtEndEstimate = s.dtEnded;
                    continue;
                }
                if (i == currStepIdx && s.dtStarted != DateTime.MinValue)
                {
                    s.dtStartEstimate = s.dtStarted;
                    t = now.AddMinutes(Math.Max(0, s.time - s.getElapsed().TotalMinutes));
                }
                else
                {
                    s.dtStartEstimate = t;
                    t = t.AddMinutes(s.time);
                }
                s.dtEndEstimate = t;
            }
            dtEndEstimate = (currStepIdx >= allSteps.Count && dtEndDate != DateTime.MinValue) ? dtEndDate : t;
            dtStartEstimate = dtStarted;
            if (dtStartEstimate == DateTime.MinValue)
            {
                CalibrationStep first = allSteps.Find(s => !s.disabled);
                dtStartEstimate = first != null ? first.dtStartEstimate : now;
            }
        }

        /// <summary>
        /// Reloads the batch's stored steps in seq order and dates them.
        /// </summary>
        public void refreshSteps(int calBatchID)
        {
            allSteps = new List<CalibrationStep>();
            DCDataSet ds = BaseGauge.dbQuery("CalData", "Select CalBatchStepsID,TempPoint,GroupType,Seq,ValueType,Value,Time,StepType,Enabled,Started,Ended," +
                "Paused,Restart,LastAdj,LastUpdate,PausedReason,Elapsed from CalBatchSteps where CalBatchID=? order by Seq", calBatchID);
            while (ds.Read())
            {
                CalibrationStep s = new CalibrationStep();
                s.calBatchStepsID = ds.GetInt32(0);
                s.tempPoint = ds.GetDouble(1);
                s.groupType = ds.GetStringTrimmed(2);
                s.seq = ds.GetInt32(3);
                s.valueType = ds.GetStringTrimmed(4);
                s.value = ds.GetDouble(5);
                s.time = ds.GetDouble(6);
                s.stepType = ds.GetStringTrimmed(7);
                s.disabled = ds.GetStringTrimmed(8) == "N";
                s.dtStarted = ds.GetDateTime(9);
                s.dtEnded = ds.GetDateTime(10);
                s.dtPaused = ds.GetDateTime(11);
                s.dtRestart = ds.GetDateTime(12);
                s.dtLastAdj = ds.GetDateTime(13);
                s.dtLastUpdate = ds.GetDateTime(14);
                Enum.TryParse(ds.GetStringTrimmed(15), out s.pausedReason);
                s.tsMinutes = TimeSpan.FromMinutes(ds.GetDouble(16));
                allSteps.Add(s);
            }
            ds.Close();
            calcTimeEstimates();
        }
    }
}
