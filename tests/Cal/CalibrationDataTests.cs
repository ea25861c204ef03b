/*
 * Checks calibration fitting against a grid built from a known quadratic pressure surface, with
 * temperature frequency linear in degrees C. The shared grid builder feeds every test. The first
 * theory fits the grid, compares computed values with the surface at points between grid nodes,
 * then round-trips the coefficients through writeEGC and read. The second test gives an order-2
 * pressure fit only two pressure rows, so the fit must fail. The third stores the fit and an audit
 * report for a new sensor in the database and loads them back; it needs Db.open before any of
 * that.
 */
using System;
using System.IO;
using MELDARA.Cal;
using MELDARA.Common;
using MELDARA.Gauge;
using Xunit;

namespace Tests.Cal
{
    /// <summary>
    /// Coefficients fitted to a grid made from a known pressure/temperature surface must give the
    /// surface back between the grid points.
    /// </summary>
    public class CalibrationDataTests
    {
        /// <summary>
        /// Grid temperatures in degrees C. They are stored as F through DegCToF, but calTemps and
        /// calPoints take their frequencies from these C values.
        /// </summary>
        static readonly double[] temps = { 25, 75, 125, 175 };
        /// <summary>
        /// Five pressure frequencies 500 apart, so the surface offset x runs from 0 to 2000.
        /// </summary>
        static readonly double[] pfs = { 30000, 30500, 31000, 31500, 32000 };

        /// <summary>
        /// Linear, so a first-order temperature fit can invert it exactly: 25 C gives 101250 and
        /// 100 C gives 105000.
        /// </summary>
        static double tempFreq(double c) { return 100000 + 50 * c; }

        /// <summary>
        /// Quadratic in the pressure offset and linear in temperature, with a cross term, to match
        /// PrFit 2 and PrFitTe 1. For example, pf 31234 at 100 C gives x 1234, so 1000 + 617 +
        /// 15.22756 + (0.2 + 0.1234) * 100 = 1664.56756.
        /// </summary>
        static double surface(double pf, double c)
        {
            double x = pf - 30000;
            return 1000 + 0.5 * x + 1e-5 * x * x + (0.2 + 1e-4 * x) * c;
        }

        /// <summary>
        /// Fills noPr pressure rows by four temperature columns. calPoints is indexed [pressure,
        /// temperature]. clearPoints runs before the counts and points are set so that nothing from
        /// the constructor remains.
        /// </summary>
        internal static CalibrationData grid(CalibrationData.CalibrationTypes type, int noPr)
        {
            CalibrationData cal = new CalibrationData();
            cal.clearPoints();
            cal.CalibType = (byte)type;
            cal.TeFit = 1;
            cal.PrFit = 2;
            cal.PrFitTe = 1;
            cal.NoTePts = (byte)temps.Length;
            cal.NoPrPts = (byte)noPr;
            for (int j = 0; j < temps.Length; j++)
            {
                cal.calTemps[j] = new CalibrationTemp { temperature = PhysicalUnits.DegCToF(temps[j]), tempFreq = tempFreq(temps[j]) };
                for (int i = 0; i < noPr; i++)
                    cal.calPoints[i, j] = new CalibrationPoint { prIdx = i, teIdx = j, extTemp = PhysicalUnits.DegCToF(temps[j]),
                        tempFreq = tempFreq(temps[j]), pressFreq = pfs[i], extPressure = surface(pfs[i], temps[j]) };
            }
            return cal;
        }

        /// <summary>
        /// Runs once per calibration type, so both CurveFit and Original must reproduce the same
        /// surface.
        /// </summary>
        [Theory]
        [InlineData(CalibrationData.CalibrationTypes.CurveFit)]
        [InlineData(CalibrationData.CalibrationTypes.Original)]
        public void coefficientsGiveTheSurfaceBackAndSurviveEgc(CalibrationData.CalibrationTypes type)
        {
            CalibrationData cal = grid(type, pfs.Length);
            // coeffGenError is the assert message, so a failed fit reports its reason.
            Assert.True(cal.generateCoefficients(), cal.coeffGenError);
            // One fitted temperature for each of the four grid columns.
            Assert.Equal(4, cal.NoTemps);
            Assert.True(cal.CurveFitError < 1e-3);
            // The answer comes back in C, even though the grid stores temperatures as F.
            Assert.Equal(100, cal.getCalcTemp(tempFreq(100)), 6);
            // Both values lie off the grid: 31234 lies between the 31000 and 31500 rows, and 100 C
            // between 75 and 125. The expected value is about 1664.568.
            Assert.Equal(surface(31234, 100), cal.getCalcPress(tempFreq(100), 31234), 3);
            Assert.Equal(surface(30100, 160), cal.getCalcPress(tempFreq(160), 30100), 3);

            // Writes the EGC text into memory. Flush moves the StreamWriter's buffer into the
            // stream, and the reset to position 0 lets the reader start at the beginning; without
            // either, read sees nothing.
            MemoryStream ms = new MemoryStream();
            StreamWriter w = new StreamWriter(ms);
            cal.writeEGC(w, "L");
            w.Flush();
            ms.Position = 0;
            CalibrationData back = new CalibrationData();
            Assert.True(back.read(new StreamReader(ms)));
            Assert.Equal(cal.CalibType, back.CalibType);
            // 60 C is another off-grid point. Agreement to nine places shows the EGC text keeps
            // the coefficients at close to full precision.
            Assert.Equal(cal.getCalcTemp(tempFreq(60)), back.getCalcTemp(tempFreq(60)), 9);
            Assert.Equal(cal.getCalcPress(tempFreq(60), 31700), back.getCalcPress(tempFreq(60), 31700), 9);
        }

        [Fact]
        public void tooFewPressuresFailTheFit()
        {
            // Only two pressure points, too few for the order-2 pressure fit that grid sets.
            CalibrationData cal = grid(CalibrationData.CalibrationTypes.CurveFit, 2);
            Assert.False(cal.generateCoefficients());
            Assert.Contains("Pressure fit of order 2", cal.coeffGenError);
        }

        /// <summary>
        /// The sensor stores its calibration (header, coefficients, points, audit) the way the
        /// program does, and the sensor's latest calibration loads back computing the same values.
        /// </summary>
        [Theory]
        [InlineData(CalibrationData.CalibrationTypes.CurveFit)]
        [InlineData(CalibrationData.CalibrationTypes.Original)]
        public void calibrationIsStoredAndLoadedBack(CalibrationData.CalibrationTypes type)
        {
            // Opens the database connections that GaugeSensor and getCalibrationData use.
            Db.open();
            CalibrationData cal = grid(type, pfs.Length);
            Assert.True(cal.generateCoefficients());
            cal.setGaugeModel("QTD");
            AuditReportData audit = new AuditReportData();
            audit.ReportDate = "2024-01-02 03:04:05";
            audit.NoTeAuditPts = 2;
            audit.NoPrAuditPts = 1;
            // One pressure row by two temperatures, matching NoPrAuditPts 1 and NoTeAuditPts 2.
            // auditPoints is shaped [1, 2].
            audit.auditTemps = new CalibrationTemp[] { new CalibrationTemp { temperature = 100 }, new CalibrationTemp { temperature = 200 } };
            audit.auditPoints = new CalibrationPoint[,] { { new CalibrationPoint { extPressure = 1500 }, new CalibrationPoint { extPressure = 2500 } } };
            cal.auditReport = audit;
            GaugeSensor s = new GaugeSensor();
            // A random suffix keeps the sensor unique in a database that keeps rows between runs.
            s.sensorName = s.sensorSN = "CAL" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The sensor is saved first so that it has a sensorID before its calibration is
            // attached and stored.
            Assert.True(s.update());
            s.calibration = cal;
            s.updateCalibration();
            // Storing the calibration gives it a header ID and copies that ID onto the sensor.
            Assert.True(s.sensorID > 0 && s.calHdrID == cal.calHdrID && cal.calHdrID > 0);

            CalibrationData back = new CalibrationData();
            Assert.True(back.getCalibrationData(s.sensorID, 0));
            Assert.Equal("QTD", back.getGaugeModel());
            Assert.Equal(s.sensorName, back.SensorName);
            Assert.Equal(cal.getCalcPress(tempFreq(100), 31234), back.getCalcPress(tempFreq(100), 31234), 6);
            // The stored point at pressure 31500 and 125 C must come back unchanged.
            Assert.Equal(cal.calPoints[3, 2].extPressure, back.calPoints[3, 2].extPressure);
            Assert.NotNull(back.auditReport);
            Assert.Equal("2024-01-02 03:04:05", back.auditReport.ReportDate);
            Assert.Equal(200, back.auditReport.auditTemps[1].temperature);
            Assert.Equal(2500, back.auditReport.auditPoints[0, 1].extPressure);
        }
    }
}
