using System;
using MELDARA.Common;
using MELDARA.Gauge;

namespace MELDARA.Cal
{
    /// <summary>
    /// One step of a calibration batch: hold a temperature (valueType "T") or a pressure ("P") for
    /// time minutes. stepType says what the step is for; groupType "T" on a pressure step of a
    /// schedule repeats it at every temperature, "M" on a temperature step means the gauges are moved
    /// by hand. tsMinutes is the run time before the last restart.
    /// </summary>
    public class CalibrationStep
    {
        public enum PausedReason { None, Batch }

        public static string[] validValueTypes = { "T", "P" };
        public static string[] validStepTypes = { "Calibration", "Audit", "Pre-Pressure" };

        public int calBatchStepsID, seq;
        public double tempPoint, value, time;
        public string groupType = "", valueType = "", stepType = "";
        public bool disabled, transitionToNext;
        public PausedReason pausedReason;
        public DateTime dtLastUpdate = DateTime.MinValue, dtStarted = DateTime.MinValue, dtPaused = DateTime.MinValue,
            dtRestart = DateTime.MinValue, dtLastAdj = DateTime.MinValue, dtEnded = DateTime.MinValue,
            dtStartEstimate = DateTime.MinValue, dtEndEstimate = DateTime.MinValue;
        public TimeSpan tsMinutes;

        public double SetPoint { get { return value; } set { this.value = value; } }
        public DateTime Start { get { return dtStarted; } set { dtStarted = value; } }
        public bool Enabled { get { return !disabled; } set { disabled = !value; } }

        /// <summary>Minutes from start to end once both are known, else the planned time.</summary>
        public double Duration
        {
            get
            {
                if (dtStarted != DateTime.MinValue && dtEnded > dtStarted) return dtEnded.Subtract(dtStarted).TotalMinutes;
                return time;
            }
        }

        public bool isTemp() { return valueType == "T"; }
        public bool isPressure() { return valueType == "P"; }
        public bool isAudit() { return "Audit".Equals(stepType, StringComparison.OrdinalIgnoreCase); }
        public bool isManual() { return groupType == "M"; }

        /// <summary>Steps whose readings are calibration or audit points; a pre-pressure is not.</summary>
        public bool isRefStep() { return !"Pre-Pressure".Equals(stepType, StringComparison.OrdinalIgnoreCase); }

        private bool isRunning()
        {
            return dtRestart != DateTime.MinValue && dtPaused == DateTime.MinValue && dtEnded == DateTime.MinValue;
        }

        public TimeSpan getElapsed()
        {
            TimeSpan ts = tsMinutes;
            if (isRunning()) ts += DateTime.Now.Subtract(dtRestart);
            return ts;
        }

        public void setElapsed(double minutes)
        {
            tsMinutes = TimeSpan.FromMinutes(minutes);
        }

        public void start()
        {
            DateTime now = DateTime.Now;
            tsMinutes = getElapsed();
            if (dtStarted == DateTime.MinValue) dtStarted = now;
            dtRestart = now;
            dtPaused = dtEnded = DateTime.MinValue;
            pausedReason = PausedReason.None;
            updateStep();
        }

        public void pause(PausedReason reason)
        {
            if (isRunning())
            {
                tsMinutes = getElapsed();
                dtPaused = DateTime.Now;
            }
            pausedReason = reason;
            updateStep();
        }

        public void unPause()
        {
            if (dtPaused != DateTime.MinValue)
            {
                dtPaused = DateTime.MinValue;
                dtRestart = DateTime.Now;
            }
            pausedReason = PausedReason.None;
            updateStep();
        }

        public void finished()
        {
            DateTime now = DateTime.Now;
            tsMinutes = getElapsed();
            if (dtStarted == DateTime.MinValue) dtStarted = dtRestart = now;
            dtEnded = now;
            updateStep();
        }

        /// <summary>Forgets every time of the step, as if never run.</summary>
        public void reset()
        {
            dtStarted = dtPaused = dtRestart = dtLastAdj = dtEnded = DateTime.MinValue;
            dtStartEstimate = dtEndEstimate = DateTime.MinValue;
            tsMinutes = TimeSpan.Zero;
            pausedReason = PausedReason.None;
        }

        internal CalibrationStep copy()
        {
            return (CalibrationStep)MemberwiseClone();
        }

        /// <summary>
        /// Saves the times of a stored step (calBatchStepsID set); false for an unsaved one.
        /// </summary>
        public bool updateStep()
        {
            if (calBatchStepsID <= 0) return false;
            dtLastUpdate = DateTime.Now;
            return BaseGauge.dbExec("CalData", "Update CalBatchSteps set Enabled=?,Started=?,Ended=?,StartEstimate=?,EndEstimate=?,Paused=?,Restart=?," +
                "LastAdj=?,LastUpdate=?,PausedReason=?,Elapsed=? where CalBatchStepsID=?", disabled ? "N" : "Y", dtStarted, dtEnded,
                dtStartEstimate, dtEndEstimate, dtPaused, dtRestart, dtLastAdj, dtLastUpdate, pausedReason.ToString(),
                tsMinutes.TotalMinutes, calBatchStepsID) >= 0;
        }
    }
}
