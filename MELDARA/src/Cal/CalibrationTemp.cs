using System;

namespace MELDARA.Cal
{
    /// <summary>
    /// One calibration or audit temperature level: the standard temperature (deg F), the sensor's
    /// temperature frequency there and what the fit makes of it.
    /// </summary>
    public class CalibrationTemp : ICloneable
    {
        public double temperature;
        public double tempFreq;
        public double tempCalc;
        public double tempError;
        public double tempFreqAdj;
        public double tempFreqAvg;

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
