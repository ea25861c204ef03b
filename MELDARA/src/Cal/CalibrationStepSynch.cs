/*
 * Extends a calibration step with bath, external pressure and temperature, averaged pressure and
 * temperature frequencies, a real time and an index range. The copy constructor carries over a
 * base step's fields and leaves the added properties at their defaults for the caller to set.
 */
namespace MELDARA.Cal {
  public class CalibrationStepSynch:CalibrationStep {
    public int Bath { get; set; }
    public double ExtPressure { get; set; }
    public double ExtTemp { get; set; }
    public double AvgPressureHz { get; set; }
    public double AvgTempHz { get; set; }
    public double RealTime { get; set; }
    public int FromIdx { get; set; }
    public int ToIdx { get; set; }

    public CalibrationStepSynch():base() {
    }

    /// <summary>
    /// The base's parameterless constructor still runs implicitly before these assignments.
    /// </summary>
    public CalibrationStepSynch(CalibrationStep step) {
      tempPoint = step.tempPoint;
      disabled = step.disabled;
      groupType = step.groupType;
      valueType = step.valueType;
      value = step.value;
      time = step.time;
      stepType = step.stepType;
      seq = step.seq;
      calBatchStepsID = step.calBatchStepsID;
      dtLastUpdate = step.dtLastUpdate;
      dtStarted = step.dtStarted;
      dtPaused = step.dtPaused;
      dtRestart = step.dtRestart;
      dtLastAdj = step.dtLastAdj;
      tsMinutes = step.tsMinutes;
      dtEnded = step.dtEnded;
      dtStartEstimate = step.dtStartEstimate;
      transitionToNext = step.transitionToNext;
    }
  }
}
