/*
 * Holds the pass/fail limits for one gauge group and checks measured errors against them.
 * Pressure, hysteresis, repeatability and audit-pressure limits are stored as percentages and
 * scaled by the range passed in, while temperature limits are used as given. Each check passes a
 * value equal to its limit and fails only one above it. The pressure, hysteresis, repeat and
 * overall checks treat a limit of zero as no limit, but the audit and temperature checks do not.
 */
using System;
using System.Xml.Serialization;
using MELDARA.Cal;

using MELDARA.Common;

namespace MELDARA.Gauge
{
    /// <summary>
    /// As a struct it is copied on assignment, though copies share the same auditPressPoints array.
    /// Its default value has auditPressPoints null and every limit 0.
    /// </summary>
    [Serializable]
    public struct GaugeSpec {
        public string group;
        public bool curveFit;
        public bool hysteresisTest;
        public bool repeatTest;  // Test repeatability with ISO,CC, or any user defined
        // spec values

        public double   maxCFPressError;
        public double   maxHysteresisError;
        public double   maxRepeatError;
        public double   maxOverallPressError;
        public double   maxCFTempError;

        public double       auditTemp;
        public double[]     auditPressPoints;
        public double       maxAuditPressError;
        public double       maxAuditTempError;
        public bool customerCertificate;
        public bool sendCalData;     // send cal data ?
        public int id;
        public DateTime effectiveDate;
        public bool officialSpec;     // is it the official spec
        public BenchTestSpec benchTestSpec;
        public int curveFitIndex;

        #region constructor
        /// <summary>
        /// auditPressPoints always gets a new two-element array from apress1 and apress2, and
        /// curveFitIndex is 2 when the argument is omitted.
        /// </summary>
        public GaugeSpec(string group, bool cf, bool ht, bool rt,   double pressError,double hystError,double repeatError,
            double overallError, double cfTempError, double auditTemp, double apress1, double apress2, 
            double auditPressError, double auditTempError, bool cc, bool sendCalData, BenchTestSpec benchTest, int curvefitindex = 2) {
            this.group = group;
            curveFit = cf;
            hysteresisTest = ht;
            repeatTest = rt;
            maxCFPressError = pressError;
            maxHysteresisError = hystError;
            maxRepeatError = repeatError;
            maxOverallPressError = overallError;
            maxCFTempError = cfTempError;
            this.auditTemp = auditTemp;
            auditPressPoints = new double[2] { apress1, apress2 };
            maxAuditPressError = auditPressError;
            maxAuditTempError = auditTempError;
            // officialSpec starts true and id at 0 whatever arguments are
            // passed.
            customerCertificate = cc;
            this.sendCalData = sendCalData;
            id = 0;
            effectiveDate = DateTime.MinValue;
            officialSpec = true;
            benchTestSpec = benchTest;
            curveFitIndex = curvefitindex;
        }
        #endregion

        #region pass/fail
        /// <summary>
        /// Compares directly with maxCFTempError, with no range scaling; a limit of 0 fails every
        /// positive value.
        /// </summary>
        public bool temperaturePassed(double val) {
            bool result = true;
            double spec = getTemperatureSpec();
            if (val > spec)
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// With range 5000 and maxCFPressError 0.05, the limit is 2.5, so 2.5 passes and 2.6 fails.
        /// No absolute value is taken, so a negative val always passes.
        /// </summary>
        public bool pressurePassed(double range, double val) {
            bool result = true;
            double spec = getPressureSpec(range);
            if (spec > 0 && val > spec) {
                result = false;
            }
            return result;
        }
        public bool overallPassed(double val) {
            bool result = true;
            if (maxOverallPressError > 0 && val > maxOverallPressError) {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Unlike pressurePassed, a limit of 0 is enforced here: when maxAuditPressError is 0, any
        /// positive error fails.
        /// </summary>
        public bool auditPressurePassed(double range, double val) {
            bool result = true;
            double spec = getAuditPressureSpec(range);
            if (val > spec) {
                result = false;
            }
            return result;
        }
        public bool auditTemperaturePassed(double val) {
            bool result = true;
            double spec = getAuditTemperatureSpec();

            if (val > spec) {
                result = false;
            }
            return result;
        }

        public bool hysteresisPassed(double range, double val)
        {
            bool result = true;
            double spec = getHystersisSpec(range);
            if (spec > 0 && val > spec)
            {
                result = false;
            }
            return result;
        }
        public bool repeatPassed(double range, double val)
        {
            bool result = true;
            double spec = getRepeatSpec(range);
            if (spec > 0 && val > spec)
            {
                result = false;
            }
            return result;
        }
        #endregion

        #region get specs
        /// <summary>
        /// Returns 0 when the percentage is zero or negative; otherwise, for example, 0.1 % of a
        /// 10000 range gives 10.
        /// </summary>
        public double getAuditPressureSpec(double range) {
            double spec = 0;
            if (maxAuditPressError > 0) {
                spec = range * (maxAuditPressError / 100.0);
            }
            return spec;
        }

        public double getPressureSpec(double range) {
            double spec = 0;
            if (maxCFPressError > 0) {
                spec = range * (maxCFPressError / 100.0);
            }
            return spec;
        }

        public double getHystersisSpec(double range) {
            double spec = 0;
            if (maxHysteresisError > 0) {
                spec = range * (maxHysteresisError / 100.0);
            }
            return spec;
        }

        public double getRepeatSpec(double range)
        {
            double spec = 0;
            if (maxRepeatError > 0)
            {
                spec = range * (maxRepeatError / 100.0);
            }
            return spec;
        }

        public double getTemperatureSpec() {
            return maxCFTempError;
        }

        public double getAuditTemperatureSpec() {
            return maxAuditTempError;
        }
        #endregion
    }
}
