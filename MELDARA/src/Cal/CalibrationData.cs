/*
 * Holds one sensor's calibration, turns its measured points into fitted coefficients, and uses
 * those coefficients to compute temperature and pressure from frequencies. Points arrive through
 * addPoint, the .egc/.egp text parser, the binary record or the CalHdr, CalPoints and CalCoeffs
 * tables. generateCoefficients fills TCoeff, PrCoeff, TCCoeff and calibTemps from those points and
 * ends in calcAfterCoefficientsChange, which recomputes each point's computed values and the
 * summary errors. getCalcTemp and getCalcPress read the same normalization fields that
 * generateCoefficients sets, so those fields and the coefficient arrays must travel together. The
 * same field set is written and read back as text, as a binary record and as database rows, and
 * each reader depends on its writer's field order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MELDARA.Common;
using MELDARA.Gauge;

namespace MELDARA.Cal
{
    /// <summary>
    /// The calibration of one sensor: its points, its fits and what they compute.
    /// Frequencies are normalized before any fit: t = (tempFreq*TFreqMult - TOffset)/TScaleFactor and
    /// p = (pressFreq*PFreqMult - POffset)/PScaleFactor.
    /// Temperature (deg C) = sum TCoeff[k] t^k, k = 0..TeFit.
    /// CurveFit pressure (psi) = sum PrCoeff[i,j] p^i t^j, i = 0..PrFit, j = 0..PrFitTe.
    /// Original (breakpoint) pressure: row j of PrCoeff is the pressure polynomial in p at calibTemps[j]
    /// (deg C); between breakpoints j and j+1 it changes by (TCCoeff[j,0] + TCCoeff[j,1] p) per degree.
    /// Standard temperatures of points and levels are kept in deg F, pressures in psi.
    /// </summary>
    public class CalibrationData
    {
        /// <summary>
        /// The numeric values are what CalibType holds, and they index coeffTypes, so Original
        /// reads as "Original" and CurveFit as "Curve Fit".
        /// </summary>
        public enum CalibrationTypes { Original = 0, CurveFit = 1 }
        public static string[] coeffTypes = { "Original", "Curve Fit" };
        /// <summary>
        /// Must stay in ascending order, because setPressureRange takes the first entry at or above
        /// the highest point pressure.
        /// </summary>
        public static string[] pressureRanges = { "1500", "2500", "5000", "6500", "10000", "15000", "20000" };
        /// <summary>
        /// Size of the grids made by clearPoints and ensureGrid: 35 pressure rows by 15 temperature
        /// columns, with calTemps 15 long.
        /// </summary>
        const int MaxTemps = 15, MaxPress = 35;
        /// <summary>
        /// Every number in the text forms is written and parsed with the invariant culture, so the
        /// decimal separator is '.' whatever the machine's locale.
        /// </summary>
        static CultureInfo ci = CultureInfo.InvariantCulture;

        public byte rev;
        public string gaugeSN = "", SensorName = "", SensorSN = "", GaugePR = "", DateCalib = "", DateVerified = "";
        public string path = "", source = "", coeffGenError = "";
        public char sensorType = 'I';
        /// <summary>
        /// A calHdrID of 0 or less means no CalHdr row exists yet; updateCalHdrAndCoeffs inserts
        /// one and stores the new ID here.
        /// </summary>
        public int gaugeID, sensorID, calHdrID, auditHdrID;
        /// <summary>
        /// Stays MinValue until setCalDate, a binary read or a database load sets it.
        /// </summary>
        public DateTime calDate = DateTime.MinValue;
        public AuditReportData auditReport;
        private string model = "";
        /// <summary>
        /// Set only by readElecRev2; readBinary uses the same field reader but leaves this flag
        /// alone.
        /// </summary>
        private bool memoryTool;

        /// <summary>
        /// CalibType selects the fit form (see CalibrationTypes); TeFit, PrFit and PrFitTe are
        /// polynomial orders, so a fit of order n has n+1 coefficients.
        /// </summary>
        public byte CalibType, TeGenMode, PrGenMode, TeFit, PrFit, PrFitTe;
        /// <summary>
        /// Multipliers and scales default to 1 and offsets to 0, which makes normT and normP the
        /// identity until a fit or a read sets them.
        /// </summary>
        public double TFreqMult = 1, PFreqMult = 1, TScaleFactor = 1, TOffset, PScaleFactor = 1, POffset;
        public double[] TCoeff;
        /// <summary>
        /// The shape depends on CalibType. Original has one row per calibration temperature and
        /// PrFit+1 columns. CurveFit is square, max(PrFit,PrFitTe)+1 on a side, and row i holds the
        /// temperature polynomial for p^i.
        /// </summary>
        public double[,] PrCoeff;
        /// <summary>
        /// Used by the Original form only: row j holds the constant and p terms of the pressure
        /// change per deg C from breakpoint j, and the last row copies the one before it.
        /// </summary>
        public double[,] TCCoeff;
        /// <summary>
        /// Breakpoint temperatures in deg C, one per PrCoeff row in the Original form.
        /// </summary>
        public double[] calibTemps;

        /// <summary>
        /// NoTePts and NoPrPts give the measured grid size; NoTemps is how many temperature columns
        /// take part in the fit, and 0 means all NoTePts columns do.
        /// </summary>
        public byte NoTePts, NoPrPts, NoTemps;
        /// <summary>
        /// Indexed by temperature index; a slot stays null when no level was recorded for it.
        /// </summary>
        public CalibrationTemp[] calTemps = new CalibrationTemp[MaxTemps];
        /// <summary>
        /// Indexed [pressure index, temperature index]. It is null until clearPoints, ensureGrid or
        /// a read creates it, and after a binary or database read it is sized exactly NoPrPts by
        /// NoTePts.
        /// </summary>
        public CalibrationPoint[,] calPoints;

        /// <summary>
        /// Pressure errors are in psi and TempError is in deg F; calcAfterCoefficientsChange
        /// recomputes all of these except the two audit errors.
        /// </summary>
        public double OverallError, CurveFitError, PrHyst, LTPrRepeat, TempError, AuditPressError, AuditTempError;
        public double MotorTempResistor;
        public bool MotorTempFlag;
        public CtrlCorrection motorRTDCoeff = new CtrlCorrection();

        public bool isSpyPro { get { return GaugeTypes.isSpyPro(model); } }
        /// <summary>Read from a memory tool's calibration record, or of a memory tool model.</summary>
        public bool isMemoryTool { get { return memoryTool || GaugeTypes.isMemoryTool(model); } }

        /// <summary>
        /// A null model is stored as an empty string, so the GaugeTypes checks and the writers
        /// never receive null.
        /// </summary>
        public void setGaugeModel(string m) { model = m ?? ""; }
        public string getGaugeModel() { return model; }
        /// <summary>
        /// 'D' is discharge and 'V' is vibration; any other letter, including the default 'I',
        /// counts as inlet.
        /// </summary>
        public bool isDischarge() { return sensorType == 'D'; }
        public bool isVibration() { return sensorType == 'V'; }
        public bool isInlet() { return !isDischarge() && !isVibration(); }

        public string getCurveFitName()
        {
            // A CalibType outside the table is shown as its number, so 5 reads as "5".
            return CalibType < coeffTypes.Length ? coeffTypes[CalibType] : CalibType.ToString();
        }

        public void setCalDate(DateTime dt)
        {
            calDate = dt;
            // Keeps the text date in step with calDate, written as month-day-year with a
            // four-digit year.
            DateCalib = dt.ToString("MM-dd-yyyy");
        }

        public CalibrationData clone()
        {
            // MemberwiseClone copies references, so each array is replaced below; auditReport and
            // motorRTDCoeff stay shared with the source.
            CalibrationData c = (CalibrationData)MemberwiseClone();
            if (TCoeff != null) c.TCoeff = (double[])TCoeff.Clone();
            if (PrCoeff != null) c.PrCoeff = (double[,])PrCoeff.Clone();
            if (TCCoeff != null) c.TCCoeff = (double[,])TCCoeff.Clone();
            if (calibTemps != null) c.calibTemps = (double[])calibTemps.Clone();
            if (calTemps != null)
            {
                // A new array is made so that replacing a slot in the copy leaves the source's
                // slot alone; each element goes through its own Clone.
                c.calTemps = new CalibrationTemp[calTemps.Length];
                for (int i = 0; i < calTemps.Length; i++)
                    if (calTemps[i] != null) c.calTemps[i] = (CalibrationTemp)calTemps[i].Clone();
            }
            if (calPoints != null)
            {
                c.calPoints = new CalibrationPoint[calPoints.GetLength(0), calPoints.GetLength(1)];
                for (int i = 0; i < calPoints.GetLength(0); i++)
                    for (int j = 0; j < calPoints.GetLength(1); j++)
                        if (calPoints[i, j] != null) c.calPoints[i, j] = (CalibrationPoint)calPoints[i, j].Clone();
            }
            return c;
        }

        #region points
        public void clearPoints()
        {
            // Both grids are remade empty at full size and the counts drop to 0, while the
            // coefficients and errors are kept as they were.
            calTemps = new CalibrationTemp[MaxTemps];
            calPoints = new CalibrationPoint[MaxPress, MaxTemps];
            NoTePts = NoPrPts = NoTemps = 0;
            // The audit report's points are cleared too, when a report exists.
            if (auditReport != null) auditReport.clearPoints();
        }

        /// <summary>
        /// pointType 'A' goes to the audit report. stepType 'T' records the temperature level tePt,
        /// any other the point [prPt, tePt]. The frequencies are picked by sensor as in the audit.
        /// </summary>
        public void addPoint(char sensorType, char pointType, char stepType, int tePt, int prPt, bool useDischTempFreq, GaugePoint point)
        {
            // Audit points never enter the calibration grid; a missing report is created empty on
            // first use.
            if (pointType == 'A')
            {
                if (auditReport == null)
                {
                    auditReport = new AuditReportData();
                    auditReport.clearPoints();
                }
                auditReport.addPoint(sensorType, stepType, tePt, prPt, useDischTempFreq, point);
                return;
            }
            // The grids may still be null after construction or a text read, so they are made
            // before indexing.
            ensureGrid();
            double tempFreq = point.TempFrequency;
            double pressFreq = point.pressFreq;
            // Discharge sensors always use the discharge pressure frequency, and they use the
            // discharge temperature frequency only when useDischTempFreq is set; otherwise they
            // keep the shared temperature frequency.
            if (sensorType == 'D')
            {
                pressFreq = point.dischPressFreq;
                if (useDischTempFreq) tempFreq = point.dischTempFreq;
            }
            if (sensorType == 'V')
            {
                // Vibration sensors carry no pressure, so pressFreq is 0 and the later pressure
                // steps skip them.
                tempFreq = point.VibTemperatureFrequency;
                pressFreq = 0;
            }
            // The point reports deg C; levels and points are kept in deg F.
            double stdTemp = PhysicalUnits.DegCToF(point.Temperature);
            if (stepType == 'T')
            {
                CalibrationTemp t = new CalibrationTemp();
                t.temperature = stdTemp;
                t.tempFreq = tempFreq;
                // A later call with the same temperature index replaces this level.
                calTemps[tePt] = t;
            }
            else
            {
                CalibrationPoint p = new CalibrationPoint();
                p.extTemp = stdTemp;
                p.tempFreq = tempFreq;
                p.extPressure = point.Pressure;
                p.pressFreq = pressFreq;
                p.rawDataDtlID = point.RawDataDtlID;
                p.runidx = point.seq;
                // A repeated [pressure, temperature] pair replaces the earlier point.
                calPoints[prPt, tePt] = p;
            }
        }

        private void ensureGrid()
        {
            // Only missing grids are made. Existing ones are kept, even when a binary or database
            // read left them smaller than MaxPress by MaxTemps.
            if (calPoints == null) calPoints = new CalibrationPoint[MaxPress, MaxTemps];
            if (calTemps == null) calTemps = new CalibrationTemp[MaxTemps];
        }

        private CalibrationPoint pointAt(int i, int j)
        {
            // Indexes past the grid's end read as an empty cell instead of throwing, so loops over
            // NoPrPts and NoTePts work on grids of any size.
            if (calPoints == null || i >= calPoints.GetLength(0) || j >= calPoints.GetLength(1)) return null;
            return calPoints[i, j];
        }

        private CalibrationTemp tempAt(int j)
        {
            return (calTemps == null || j >= calTemps.Length) ? null : calTemps[j];
        }

        /// <summary>Temperature levels that rise from the first one; the rest repeat earlier ones.</summary>
        public int getNoOfUpTemps()
        {
            // Counting stops at the first missing level or the first level not hotter than the one
            // before it. Levels of 50, 100, 150 and 100 F give 3.
            int n = 0;
            while (n < NoTePts && tempAt(n) != null && (n == 0 || tempAt(n).temperature > tempAt(n - 1).temperature)) n++;
            return n;
        }

        /// <summary>Pressures of the first temperature that rise from the first one.</summary>
        public int getNoOfUpPress()
        {
            return upPress(0);
        }

        private int upPress(int j)
        {
            // Applies the same rule down column j by external pressure. Pressures of 0, 5000,
            // 10000, 5000 and 0 psi give 3, and the last two count as falling points in
            // calcAfterCoefficientsChange.
            int n = 0;
            while (n < NoPrPts && pointAt(n, j) != null && (n == 0 || pointAt(n, j).extPressure > pointAt(n - 1, j).extPressure)) n++;
            return n;
        }

        private int fitTemps()
        {
            // Once a fit or a read sets NoTemps, it limits which temperature columns are fitted
            // and which count toward CurveFitError; with 0, every measured column takes part.
            return NoTemps > 0 ? NoTemps : NoTePts;
        }

        /// <summary>The calibration temperatures in deg F.</summary>
        public double[] getTemperatures()
        {
            List<double> list = new List<double>();
            // Missing levels are skipped, so the array can be shorter than the column count.
            for (int j = 0; j < fitTemps(); j++)
                if (tempAt(j) != null) list.Add(tempAt(j).temperature);
            return list.ToArray();
        }

        /// <summary>
        /// False, with the missing cells listed in coeffGenError, unless every level and point of the
        /// NoPrPts by NoTePts grid is there.
        /// </summary>
        public bool pointCheck()
        {
            StringBuilder sb = new StringBuilder();
            // An empty grid is reported as one message instead of a list of cells.
            if (NoPrPts == 0 || NoTePts == 0) sb.Append("No calibration points\r\n");
            for (int j = 0; j < NoTePts; j++)
            {
                if (tempAt(j) == null) sb.AppendFormat("Missing temperature {0}\r\n", j);
                for (int i = 0; i < NoPrPts; i++)
                    if (pointAt(i, j) == null) sb.AppendFormat("Missing point pressure {0} temperature {1}\r\n", i, j);
            }
            // coeffGenError is overwritten on each call, so an earlier fit message is replaced
            // here.
            coeffGenError = sb.ToString();
            return sb.Length == 0;
        }

        /// <summary>The smallest range holding the highest calibration pressure, else the largest.</summary>
        public void setPressureRange()
        {
            // The maximum starts at 0, so with no points the first and smallest range is chosen.
            double max = 0;
            for (int i = 0; i < NoPrPts; i++)
                for (int j = 0; j < NoTePts; j++)
                    if (pointAt(i, j) != null) max = Math.Max(max, pointAt(i, j).extPressure);
            // This default covers a maximum above every range: 25000 psi gives "20000", while 4800
            // psi gives "5000" in the loop.
            GaugePR = pressureRanges[pressureRanges.Length - 1];
            foreach (string r in pressureRanges)
            {
                if (double.Parse(r, ci) >= max)
                {
                    GaugePR = r;
                    break;
                }
            }
        }
        #endregion

        #region fits
        private static double scaled(double v, double mult, double offset, double scale)
        {
            // A zero scale is treated as 1, so an unset or read-back zero never divides by zero.
            // For example, v=1150 with mult 1, offset 1100 and scale 100 gives 0.5.
            return (v * mult - offset) / (scale == 0 ? 1 : scale);
        }

        private double normT(double tf) { return scaled(tf, TFreqMult, TOffset, TScaleFactor); }
        private double normP(double pf) { return scaled(pf, PFreqMult, POffset, PScaleFactor); }

        /// <summary>Offset and scale that map the values onto -1..1.</summary>
        private static void setScale(List<double> v, double mult, out double offset, out double scale)
        {
            // Min and max are taken after the multiplier, matching normT and normP, which multiply
            // before subtracting the offset.
            double min = double.MaxValue, max = double.MinValue;
            foreach (double d in v)
            {
                min = Math.Min(min, d * mult);
                max = Math.Max(max, d * mult);
            }
            // For example, 1000 and 1200 Hz with mult 1 give offset 1100 and scale 100, mapping
            // them to -1 and 1. A single value or equal values give scale 1 with the value as
            // offset, and no values give offset 0 and scale 1.
            offset = v.Count > 0 ? (max + min) / 2 : 0;
            scale = (v.Count > 0 && max > min) ? (max - min) / 2 : 1;
        }

        private static double[] fit(List<double> x, List<double> y, int order)
        {
            // Returns order+1 coefficients, which the rest of the class reads with index k as the
            // power of x.
            double[] sol = new double[order + 1];
            // Fewer points than coefficients cannot fix the polynomial, so null is returned before
            // polyFit is called. Null also reports a polyFit failure, and each caller checks for
            // it.
            if (x.Count < order + 1) return null;
            if (!MathHelper.polyFit(x.ToArray(), y.ToArray(), MathHelper.DefaultMaxLoops, x.Count, order + 1, sol)) return null;
            return sol;
        }

        private static double row(double[,] c, int r, double x, int maxOrder)
        {
            double v = 0;
            // Evaluates row r by Horner's method, highest power first, limited by maxOrder and the
            // column count. Row [1, 2, 3] at x=2 gives 3, then 3*2+2=8, then 8*2+1=17, which
            // equals 1+2*2+3*4.
            for (int k = Math.Min(maxOrder, c.GetLength(1) - 1); k >= 0; k--) v = v * x + c[r, k];
            return v;
        }

        /// <summary>
        /// Fits the temperature polynomial (TeFit) and, except on vibration sensors, the pressure
        /// coefficients from the points of the rising temperatures (NoTemps, else NoTePts). The
        /// frequency offsets and scales are set first. On failure coeffGenError says why.
        /// </summary>
        public bool generateCoefficients()
        {
            // Cleared first so that a successful fit leaves no stale message.
            coeffGenError = "";
            int noTe = fitTemps();
            List<double> tf = new List<double>(), pf = new List<double>(), tx = new List<double>(), ty = new List<double>();
            // The first pass visits every present point of the fit columns. Each pressure
            // frequency feeds the pressure scaling, but only points with a nonzero temperature
            // frequency feed the temperature fit, with targets in deg C.
            for (int j = 0; j < noTe; j++)
            {
                for (int i = 0; i < NoPrPts; i++)
                {
                    CalibrationPoint p = pointAt(i, j);
                    if (p == null) continue;
                    pf.Add(p.pressFreq);
                    if (p.tempFreq == 0) continue;
                    tf.Add(p.tempFreq);
                    ty.Add(PhysicalUnits.DegFToC(p.extTemp));
                }
            }
            // With too few usable points for a TeFit-order polynomial, the temperature fit falls
            // back to the recorded levels' frequencies and temperatures. For example, TeFit 3
            // needs 4 points.
            if (tf.Count < TeFit + 1)
            {
                tf.Clear();
                ty.Clear();
                for (int j = 0; j < noTe; j++)
                {
                    if (tempAt(j) == null || tempAt(j).tempFreq == 0) continue;
                    tf.Add(tempAt(j).tempFreq);
                    ty.Add(PhysicalUnits.DegFToC(tempAt(j).temperature));
                }
            }
            // The temperature scaling comes from exactly the frequencies being fitted, so they
            // span -1..1, and the fit and every later normT call share it.
            setScale(tf, TFreqMult, out TOffset, out TScaleFactor);
            foreach (double f in tf) tx.Add(normT(f));
            TCoeff = fit(tx, ty, TeFit);
            if (TCoeff == null)
            {
                coeffGenError = string.Format("Temperature fit of order {0} failed with {1} points", TeFit, tx.Count);
                return false;
            }
            // A vibration sensor stops after the temperature fit, so PrCoeff, TCCoeff, calibTemps
            // and NoTemps keep whatever they held.
            if (isVibration())
            {
                calcAfterCoefficientsChange();
                return true;
            }
            // The pressure scaling spans every point's pressure frequency across all fit columns,
            // including points without a temperature frequency.
            setScale(pf, PFreqMult, out POffset, out PScaleFactor);
            double[][] rows = new double[noTe][];
            double[] colT = new double[noTe];
            double[] colC = new double[noTe];
            // For each temperature column, this builds a pressure polynomial of order PrFit in
            // normalized frequency. It also records the column's mean normalized temperature
            // frequency (colT) and its temperature in deg C (colC), taken from the level when one
            // was recorded and from the points' mean otherwise.
            for (int j = 0; j < noTe; j++)
            {
                List<double> x = new List<double>(), y = new List<double>();
                double tsum = 0, csum = 0;
                for (int i = 0; i < NoPrPts; i++)
                {
                    CalibrationPoint p = pointAt(i, j);
                    if (p == null) continue;
                    x.Add(normP(p.pressFreq));
                    y.Add(p.extPressure);
                    tsum += normT(p.tempFreq);
                    csum += PhysicalUnits.DegFToC(p.extTemp);
                }
                rows[j] = fit(x, y, PrFit);
                // One failing column fails the whole fit, while TCoeff and both scalings already
                // assigned in this call stay in place.
                if (rows[j] == null)
                {
                    coeffGenError = string.Format("Pressure fit of order {0} failed at temperature {1} with {2} points", PrFit, j, x.Count);
                    return false;
                }
                // x.Count is at least PrFit+1 here, because fit returned a result, so the averages
                // never divide by zero.
                colT[j] = tsum / x.Count;
                colC[j] = tempAt(j) != null ? PhysicalUnits.DegFToC(tempAt(j).temperature) : csum / x.Count;
            }
            // calibTemps and NoTemps are set before the form is chosen, so both forms record the
            // breakpoints and the fitted column count.
            calibTemps = colC;
            NoTemps = (byte)noTe;
            if (CalibType == (byte)CalibrationTypes.CurveFit)
            {
                // In the CurveFit form, the i-th coefficient of every column's polynomial is
                // refitted against colT with order PrFitTe, for each power i of p. With PrFit 3
                // and PrFitTe 2 the result is a 4 by 4 matrix whose rows 0..3 fill columns 0..2,
                // while column 3 stays 0.
                int n = Math.Max(PrFit, PrFitTe) + 1;
                PrCoeff = new double[n, n];
                for (int i = 0; i <= PrFit; i++)
                {
                    List<double> y = new List<double>();
                    for (int j = 0; j < noTe; j++) y.Add(rows[j][i]);
                    // colT is an array, so it is wrapped as a new list for fit.
                    double[] c = fit(new List<double>(colT), y, PrFitTe);
                    if (c == null)
                    {
                        coeffGenError = string.Format("Temperature compensation of order {0} failed with {1} temperatures", PrFitTe, noTe);
                        return false;
                    }
                    for (int k = 0; k <= PrFitTe; k++) PrCoeff[i, k] = c[k];
                }
            }
            else
            {
                // In the Original form, the column polynomials are kept as they are, one PrCoeff
                // row per breakpoint, and TCCoeff gets a matching row per breakpoint.
                PrCoeff = new double[noTe, PrFit + 1];
                TCCoeff = new double[noTe, 2];
                for (int j = 0; j < noTe; j++)
                    for (int k = 0; k <= PrFit; k++) PrCoeff[j, k] = rows[j][k];
                // For each pair of neighbouring breakpoints, the pressure change per deg C is
                // sampled at the pressure frequencies of column j. For example, rows giving 5000
                // and 5010 psi at one p, with colC 25 and 75, give y = 10/50 = 0.2 psi per deg C.
                for (int j = 0; j + 1 < noTe; j++)
                {
                    List<double> x = new List<double>(), y = new List<double>();
                    for (int i = 0; i < NoPrPts; i++)
                    {
                        if (pointAt(i, j) == null) continue;
                        double p = normP(pointAt(i, j).pressFreq);
                        x.Add(p);
                        y.Add((row(PrCoeff, j + 1, p, PrFit) - row(PrCoeff, j, p, PrFit)) / (colC[j + 1] - colC[j]));
                    }
                    // The samples are fitted as a straight line in p, or as a constant when there
                    // is one point. With no points in column j, the fit is null and that TCCoeff
                    // row stays 0, so getCalcPress applies no slope on that segment.
                    double[] c = fit(x, y, x.Count > 1 ? 1 : 0);
                    if (c == null) continue;
                    TCCoeff[j, 0] = c[0];
                    TCCoeff[j, 1] = c.Length > 1 ? c[1] : 0;
                }
                // The last breakpoint has no next one, so it repeats the previous slope; the
                // segment search in getCalcPress stops one row short of it.
                if (noTe > 1)
                {
                    TCCoeff[noTe - 1, 0] = TCCoeff[noTe - 2, 0];
                    TCCoeff[noTe - 1, 1] = TCCoeff[noTe - 2, 1];
                }
            }
            // Every successful path ends here, so the points' computed values and the summary
            // errors match the new coefficients.
            calcAfterCoefficientsChange();
            return true;
        }

        /// <summary>Temperature in deg C; the frequency itself when there is no fit.</summary>
        public double getCalcTemp(double tempFreq)
        {
            // Without a temperature fit, the frequency passes through unchanged, which keeps the
            // point tables filled before a fit.
            if (TCoeff == null || TCoeff.Length == 0) return tempFreq;
            // The order passed on is the smaller of TeFit and the coefficient count TCoeff holds,
            // so it never exceeds the coefficients present.
            return MathHelper.solveEquation(TCoeff, normT(tempFreq), Math.Min(TeFit, TCoeff.Length - 1));
        }

        /// <summary>Pressure in psi; the pressure frequency itself when there is no fit.</summary>
        public double getCalcPress(double tempFreq, double pressFreq)
        {
            // Without pressure coefficients, the pressure frequency passes through unchanged.
            if (PrCoeff == null) return pressFreq;
            double p = normP(pressFreq);
            int rows = PrCoeff.GetLength(0);
            if (CalibType == (byte)CalibrationTypes.CurveFit)
            {
                // In the CurveFit form, each PrCoeff row is evaluated as a polynomial in the
                // normalized temperature frequency t. Those values then act as the coefficients of
                // a polynomial in p, combined by Horner's method from the highest row down.
                double t = normT(tempFreq), sum = 0;
                for (int i = rows - 1; i >= 0; i--) sum = sum * p + row(PrCoeff, i, t, PrCoeff.GetLength(1) - 1);
                return sum;
            }
            // In the Original form, only the first NoTemps rows are breakpoints; a single row, or
            // no breakpoint temperatures, uses row 0 with no temperature correction.
            if (NoTemps > 0 && NoTemps < rows) rows = NoTemps;
            if (rows == 1 || calibTemps == null) return row(PrCoeff, 0, p, PrFit);
            // The breakpoint segment is chosen by the computed temperature in deg C, the same unit
            // as calibTemps.
            double temp = getCalcTemp(tempFreq);
            // j moves up while the temperature is past the next breakpoint, but never beyond
            // rows-2, so temperatures outside the range extrapolate from the end segments. With
            // calibTemps 25, 75 and 125, a temperature of 100 gives j=1, 150 also gives j=1, and
            // 10 gives j=0 with an offset of -15.
            int j = 0;
            while (j < rows - 2 && j + 1 < calibTemps.Length && temp > calibTemps[j + 1]) j++;
            // The slope is in psi per deg C at this p, taken from TCCoeff row j; a missing or
            // short TCCoeff gives no correction.
            double slope = (TCCoeff == null || j >= TCCoeff.GetLength(0)) ? 0 : TCCoeff[j, 0] + TCCoeff[j, 1] * p;
            // For example, row j giving 5000 psi, a slope of 0.2, temp 100 and calibTemps[j] of 75
            // give 5000 + 0.2*25 = 5005 psi.
            return row(PrCoeff, j, p, PrFit) + slope * (temp - calibTemps[j]);
        }

        /// <summary>
        /// Refreshes every point's computed values and errors and the summary errors: CurveFitError
        /// (largest pressure error at the rising temperatures), TempError (largest temperature error,
        /// deg F), PrHyst (largest error change between a falling pressure and the rising one
        /// nearest it), LTPrRepeat (the same between a repeated temperature and the first one nearest
        /// it) and OverallError = CurveFitError + PrHyst/2 + LTPrRepeat.
        /// </summary>
        public void calcAfterCoefficientsChange()
        {
            int noTe = fitTemps();
            // The summary errors restart at 0 and only grow through Math.Max below.
            CurveFitError = TempError = PrHyst = LTPrRepeat = 0;
            for (int j = 0; j < NoTePts; j++)
            {
                CalibrationTemp ct = tempAt(j);
                if (ct != null)
                {
                    // Levels get a computed temperature and an error, but they do not enter
                    // TempError, which comes from the points only.
                    ct.tempCalc = PhysicalUnits.DegCToF(getCalcTemp(ct.tempFreq));
                    ct.tempError = ct.tempCalc - ct.temperature;
                }
                for (int i = 0; i < NoPrPts; i++)
                {
                    CalibrationPoint p = pointAt(i, j);
                    if (p == null) continue;
                    p.tempCalc = PhysicalUnits.DegCToF(getCalcTemp(p.tempFreq));
                    p.tempError = p.tempCalc - p.extTemp;
                    TempError = Math.Max(TempError, Math.Abs(p.tempError));
                    // Vibration points get temperature values only, so their pressure fields keep
                    // their earlier values.
                    if (isVibration()) continue;
                    p.pressCalc = getCalcPress(p.tempFreq, p.pressFreq);
                    p.pressError = p.pressCalc - p.extPressure;
                    // Columns past the fit, which are repeated temperatures, are computed but do
                    // not count toward CurveFitError.
                    if (j < noTe) CurveFitError = Math.Max(CurveFitError, Math.Abs(p.pressError));
                }
            }
            if (!isVibration())
            {
                for (int j = 0; j < NoTePts; j++)
                {
                    int up = upPress(j);
                    int refCol = j;
                    // A repeated temperature column is compared with the fit column whose level
                    // temperature is nearest; it is skipped when no level is available on either
                    // side.
                    if (j >= noTe)
                    {
                        refCol = -1;
                        for (int k = 0; k < noTe && tempAt(j) != null; k++)
                            if (tempAt(k) != null && (refCol < 0 || Math.Abs(tempAt(k).temperature - tempAt(j).temperature) < Math.Abs(tempAt(refCol).temperature - tempAt(j).temperature)))
                                refCol = k;
                        if (refCol < 0) continue;
                    }
                    // For fit columns, only the falling points after the rising run are checked,
                    // each against the rising point of the same column nearest in pressure. For
                    // repeated columns, every point is checked against the nearest-pressure point
                    // among all of refCol's points.
                    for (int i = (j < noTe ? up : 0); i < NoPrPts; i++)
                    {
                        CalibrationPoint p = pointAt(i, j), q = null;
                        if (p == null) continue;
                        for (int k = 0; k < (j < noTe ? up : NoPrPts); k++)
                        {
                            CalibrationPoint r = pointAt(k, refCol);
                            if (r != null && (q == null || Math.Abs(r.extPressure - p.extPressure) < Math.Abs(q.extPressure - p.extPressure))) q = r;
                        }
                        if (q == null) continue;
                        // This is the change in pressure error between the two points, whatever
                        // its sign. For example, errors of +0.4 and -0.2 psi give 0.6.
                        double d = Math.Abs(p.pressError - q.pressError);
                        if (j < noTe) PrHyst = Math.Max(PrHyst, d);
                        else LTPrRepeat = Math.Max(LTPrRepeat, d);
                    }
                }
            }
            // For example, CurveFitError 1.0, PrHyst 0.6 and LTPrRepeat 0.3 give 1.0 + 0.3 + 0.3 =
            // 1.6 psi.
            OverallError = CurveFitError + PrHyst / 2 + LTPrRepeat;
        }

        /// <summary>
        /// A curve fit whose temperature frequency is offset or scaled cannot go to a gauge channel,
        /// which only multiplies the frequency; generateTempCorrections rewrites it for the channel.
        /// </summary>
        public bool usingQuartzTempCorrection()
        {
            // A TScaleFactor of 0 counts as no scaling here, just as normT treats it as 1.
            return CalibType == (byte)CalibrationTypes.CurveFit && TCoeff != null &&
                (TOffset != 0 || (TScaleFactor != 0 && TScaleFactor != 1));
        }

        /// <summary>
        /// Fills tc with the same temperature polynomial in u = tempFreq*TFreqMult, the channel's own
        /// variable: sum TCoeff[k] ((u - TOffset)/TScaleFactor)^k expanded. False when it does not fit.
        /// </summary>
        public bool generateTempCorrections(double[] tc)
        {
            // An order of -1 marks no fit. A polynomial with more terms than tc can hold returns
            // false before tc is touched.
            int order = TCoeff == null ? -1 : Math.Min(TeFit, TCoeff.Length - 1);
            if (order < 0 || order >= tc.Length) return false;
            double s = TScaleFactor == 0 ? 1 : TScaleFactor;
            // tc is cleared because each term below adds into it.
            Array.Clear(tc, 0, tc.Length);
            // Expands ((u - TOffset)/s)^k with the binomial theorem: term m of power k adds
            // TCoeff[k]·C(k,m)·(-TOffset)^(k-m)/s^k to tc[m]. For example, TCoeff [a0, a1] with
            // TOffset 100 and s 50 gives tc = [a0 - 2a1, a1/50].
            for (int k = 0; k <= order; k++)
            {
                double binom = 1;
                for (int m = 0; m <= k; m++)
                {
                    tc[m] += TCoeff[k] * binom * Math.Pow(-TOffset, k - m) / Math.Pow(s, k);
                    // Turns C(k,m) into C(k,m+1); for k=2 the values run 1, 2, 1.
                    binom = binom * (k - m) / (m + 1);
                }
            }
            return true;
        }
        #endregion

        #region text files
        /// <summary>
        /// Writes the .egc form: one "Name=value" line per field, a row per PrCoeff/TCCoeff line and
        /// "End". mode "L" ends lines with LF alone, as a gauge stores them; anything else with CRLF.
        /// </summary>
        public void writeEGC(StreamWriter w, string mode)
        {
            // The writer's NewLine is changed and is left that way after the call.
            w.NewLine = mode == "L" ? "\n" : "\r\n";
            w.WriteLine("GaugeSN={0}", gaugeSN);
            w.WriteLine("SensorName={0}", SensorName);
            w.WriteLine("SensorSN={0}", SensorSN);
            w.WriteLine("Model={0}", model);
            w.WriteLine("SensorType={0}", sensorType);
            w.WriteLine("GaugePR={0}", GaugePR);
            w.WriteLine("DateCalib={0}", DateCalib);
            w.WriteLine("DateVerified={0}", DateVerified);
            w.WriteLine("Rev={0}", rev);
            w.WriteLine("CalibType={0}", CalibType);
            w.WriteLine("TeGenMode={0}", TeGenMode);
            w.WriteLine("PrGenMode={0}", PrGenMode);
            w.WriteLine("TeFit={0}", TeFit);
            w.WriteLine("PrFit={0}", PrFit);
            w.WriteLine("PrFitTe={0}", PrFitTe);
            // NoTePts, NoPrPts and the points are not written, so this form carries the fits
            // without the measured grid.
            w.WriteLine("NoTemps={0}", NoTemps);
            // The "R" format with the invariant culture writes doubles that parse back to the same
            // value.
            foreach (KeyValuePair<string, double> kv in scalars()) w.WriteLine("{0}={1}", kv.Key, kv.Value.ToString("R", ci));
            if (TCoeff != null) w.WriteLine("TCoeff={0}", join(TCoeff));
            if (calibTemps != null) w.WriteLine("CalibTemps={0}", join(calibTemps));
            // Each row becomes "PrCoeff[i]=c0,c1,...", the indexed form that parse gathers back
            // into a matrix.
            writeRows(w, "PrCoeff", PrCoeff);
            writeRows(w, "TCCoeff", TCCoeff);
            w.WriteLine("End");
        }

        /// <summary>
        /// writeElecRev2 writes these seven values positionally and readElec reads them back in
        /// this same order by hand, so changing this list means changing readElec too.
        /// </summary>
        private KeyValuePair<string, double>[] scalars()
        {
            return new KeyValuePair<string, double>[] {
                new KeyValuePair<string, double>("TFreqMult", TFreqMult), new KeyValuePair<string, double>("PFreqMult", PFreqMult),
                new KeyValuePair<string, double>("TScaleFactor", TScaleFactor), new KeyValuePair<string, double>("TOffset", TOffset),
                new KeyValuePair<string, double>("PScaleFactor", PScaleFactor), new KeyValuePair<string, double>("POffset", POffset),
                new KeyValuePair<string, double>("MotorTempResistor", MotorTempResistor) };
        }

        private static string join(IEnumerable values)
        {
            StringBuilder sb = new StringBuilder();
            // Produces comma-separated values with no trailing comma; an empty sequence gives an
            // empty string.
            foreach (double d in values) sb.Append(sb.Length > 0 ? "," : "").Append(d.ToString("R", ci));
            return sb.ToString();
        }

        private static void writeRows(StreamWriter w, string key, double[,] a)
        {
            if (a == null) return;
            for (int i = 0; i < a.GetLength(0); i++)
            {
                double[] r = new double[a.GetLength(1)];
                for (int j = 0; j < r.Length; j++) r[j] = a[i, j];
                w.WriteLine("{0}[{1}]={2}", key, i, join(r));
            }
        }

        /// <summary>
        /// Throws on any field that is not a number, including the empty string that an empty value
        /// gives; parse turns that into a false result.
        /// </summary>
        private static double[] split(string val)
        {
            string[] f = val.Split(',');
            double[] d = new double[f.Length];
            for (int i = 0; i < f.Length; i++) d[i] = double.Parse(f[i].Trim(), ci);
            return d;
        }

        private static double[,] toMatrix(List<double[]> rows)
        {
            // No rows means no matrix. Rows may be ragged or missing, so the width is that of the
            // longest row and anything absent stays 0: rows [1,2] and [3] give [[1,2],[3,0]].
            if (rows.Count == 0) return null;
            int cols = 0;
            foreach (double[] r in rows) cols = Math.Max(cols, r == null ? 0 : r.Length);
            double[,] a = new double[rows.Count, cols];
            for (int i = 0; i < rows.Count; i++)
                for (int j = 0; rows[i] != null && j < rows[i].Length; j++) a[i, j] = rows[i][j];
            return a;
        }

        /// <summary>
        /// Reads a .egc calibration (as writeEGC writes it) up to "End" or the end of the stream.
        /// False when nothing was recognised or a value is bad.
        /// </summary>
        public bool read(StreamReader r)
        {
            // Both readers share one parser, so either kind of file may also hold keys of the
            // other kind.
            return parse(r);
        }

        /// <summary>
        /// Reads a .egp points file: "NoTePts=", "NoPrPts=", "NoTemps=", lines
        /// "CalTemp=teIdx,temperature(F),tempFreq" and "CalPoint=prIdx,teIdx,extTemp(F),tempFreq,extPressure,pressFreq".
        /// </summary>
        public bool readPoints(StreamReader r)
        {
            return parse(r);
        }

        private bool parse(StreamReader r)
        {
            // Counts recognised keys and decides the result when no exception occurs.
            int found = 0;
            // Coefficient rows are gathered by index and become matrices only after the whole
            // stream is parsed.
            List<double[]> pr = new List<double[]>(), tcc = new List<double[]>();
            try
            {
                string line;
                while ((line = r.ReadLine()) != null)
                {
                    line = line.Trim();
                    // "End" in any letter case stops reading and leaves the rest of the stream
                    // unread.
                    if (line.Equals("End", StringComparison.OrdinalIgnoreCase)) break;
                    int eq = line.IndexOf('=');
                    // Lines starting with '#' and lines with no key before '=' are skipped and not
                    // counted.
                    if (line.StartsWith("#") || eq <= 0) continue;
                    // Keys are matched case-insensitively by lowering them, while the value keeps
                    // its case.
                    string key = line.Substring(0, eq).Trim().ToLower(), val = line.Substring(eq + 1).Trim();
                    int idx = -1;
                    int br = key.IndexOf('[');
                    // For example, "PrCoeff[2]" becomes key "prcoeff" with idx 2.
                    if (br > 0)
                    {
                        idx = int.Parse(key.Substring(br + 1).TrimEnd(']'));
                        key = key.Substring(0, br);
                    }
                    found++;
                    switch (key)
                    {
                        case "gaugesn": gaugeSN = val; break;
                        case "sensorname": SensorName = val; break;
                        case "sensorsn": SensorSN = val; break;
                        case "model": model = val; break;
                        // Only the first character of the value is kept.
                        case "sensortype": if (val.Length > 0) sensorType = val[0]; break;
                        case "gaugepr": GaugePR = val; break;
                        case "datecalib": DateCalib = val; break;
                        case "dateverified": DateVerified = val; break;
                        case "rev": rev = byte.Parse(val); break;
                        case "calibtype": CalibType = byte.Parse(val); break;
                        case "tegenmode": TeGenMode = byte.Parse(val); break;
                        case "prgenmode": PrGenMode = byte.Parse(val); break;
                        case "tefit": TeFit = byte.Parse(val); break;
                        case "prfit": PrFit = byte.Parse(val); break;
                        case "prfitte": PrFitTe = byte.Parse(val); break;
                        case "notemps": NoTemps = byte.Parse(val); break;
                        case "notepts": NoTePts = byte.Parse(val); break;
                        case "noprpts": NoPrPts = byte.Parse(val); break;
                        case "tfreqmult": TFreqMult = double.Parse(val, ci); break;
                        case "pfreqmult": PFreqMult = double.Parse(val, ci); break;
                        case "tscalefactor": TScaleFactor = double.Parse(val, ci); break;
                        case "toffset": TOffset = double.Parse(val, ci); break;
                        case "pscalefactor": PScaleFactor = double.Parse(val, ci); break;
                        case "poffset": POffset = double.Parse(val, ci); break;
                        case "motortempresistor": MotorTempResistor = double.Parse(val, ci); break;
                        case "tcoeff": TCoeff = split(val); break;
                        case "calibtemps": calibTemps = split(val); break;
                        case "prcoeff":
                        case "tccoeff":
                            // Rows can arrive in any order: the list grows with null placeholders
                            // up to idx, and a repeated index replaces the earlier row.
                            List<double[]> rows = key == "prcoeff" ? pr : tcc;
                            while (rows.Count <= idx) rows.Add(null);
                            rows[idx] = split(val);
                            break;
                        // The CalTemp values are the temperature index, the temperature in deg F
                        // and the temperature frequency; the index is truncated to an int.
                        case "caltemp":
                            {
                                double[] d = split(val);
                                ensureGrid();
                                CalibrationTemp t = new CalibrationTemp();
                                t.temperature = d[1];
                                t.tempFreq = d[2];
                                calTemps[(int)d[0]] = t;
                                break;
                            }
                        // The CalPoint values are the pressure index, the temperature index and
                        // then the four measurements. Indexes outside the grid, or a short line,
                        // throw and end the parse with false.
                        case "calpoint":
                            {
                                double[] d = split(val);
                                ensureGrid();
                                CalibrationPoint p = new CalibrationPoint();
                                p.prIdx = (int)d[0];
                                p.teIdx = (int)d[1];
                                p.extTemp = d[2];
                                p.tempFreq = d[3];
                                p.extPressure = d[4];
                                p.pressFreq = d[5];
                                calPoints[p.prIdx, p.teIdx] = p;
                                break;
                            }
                        // Unknown keys are taken back out of the count, so a stream holding only
                        // unknown keys reads as false.
                        default: found--; break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A bad number, index or short value line ends the parse. Fields set before the
                // failure keep their new values, and the pending coefficient rows are discarded.
                coeffGenError = string.Format("Error reading calibration: {0}", ex.Message);
                return false;
            }
            // Matrices are replaced only when rows were read, so a points-only stream leaves the
            // coefficients as they were.
            if (pr.Count > 0) PrCoeff = toMatrix(pr);
            if (tcc.Count > 0) TCCoeff = toMatrix(tcc);
            return found > 0;
        }
        #endregion

        #region binary
        private static void writeArray(BinaryWriter w, double[] a)
        {
            // The length goes in one byte with zero marking null, so an empty array reads back as
            // null.
            w.Write((byte)(a == null ? 0 : a.Length));
            if (a != null) foreach (double d in a) w.Write(d);
        }

        private static double[] readArray(BinaryReader r)
        {
            int n = r.ReadByte();
            return n == 0 ? null : Parser.readDoubleArray(r, n);
        }

        private static void writeMatrix(BinaryWriter w, double[,] a)
        {
            w.Write((byte)(a == null ? 0 : a.GetLength(0)));
            w.Write((byte)(a == null ? 0 : a.GetLength(1)));
            // readMatrix relies on Parser.readDoubleArray reading the n by m values in the order
            // that Writers.writeDoubleArray writes them.
            if (a != null) Writers.writeDoubleArray(w, a);
        }

        private static double[,] readMatrix(BinaryReader r)
        {
            int n = r.ReadByte(), m = r.ReadByte();
            // Both size bytes are read even for a null matrix, which keeps the stream aligned.
            return n == 0 ? null : Parser.readDoubleArray(r, n, m);
        }

        /// <summary>
        /// The electronic calibration record, revision 2: identity, fits and coefficients, no points.
        /// Arrays are written as a length byte (rows and columns for matrices) and doubles.
        /// </summary>
        public void writeElecRev2(BinaryWriter w)
        {
            // The field order here must match readElec exactly, because the record carries no
            // keys.
            w.Write(rev);
            foreach (string s in new string[] { gaugeSN, SensorName, SensorSN, model, GaugePR, DateCalib, DateVerified })
                Writers.writeShortString(w, s);
            // The sensor type letter is stored as one byte, which readElec casts back to a char.
            w.Write((byte)sensorType);
            // NoTemps is written here, but NoTePts and NoPrPts appear only in writeBinary.
            foreach (byte b in new byte[] { CalibType, TeGenMode, PrGenMode, TeFit, PrFit, PrFitTe, NoTemps }) w.Write(b);
            foreach (KeyValuePair<string, double> kv in scalars()) w.Write(kv.Value);
            // MotorTempFlag follows the seven scalars, matching the order readElec uses.
            w.Write(MotorTempFlag);
            writeArray(w, TCoeff);
            writeMatrix(w, PrCoeff);
            writeArray(w, calibTemps);
            writeMatrix(w, TCCoeff);
        }

        public void readElecRev2(BinaryReader r)
        {
            readElec(r);
            // Marks the data as coming from a memory tool record, which isMemoryTool then reports.
            memoryTool = true;
        }

        private void readElec(BinaryReader r)
        {
            rev = r.ReadByte();
            gaugeSN = Parser.readShortString(r);
            SensorName = Parser.readShortString(r);
            SensorSN = Parser.readShortString(r);
            model = Parser.readShortString(r);
            GaugePR = Parser.readShortString(r);
            DateCalib = Parser.readShortString(r);
            DateVerified = Parser.readShortString(r);
            sensorType = (char)r.ReadByte();
            CalibType = r.ReadByte();
            TeGenMode = r.ReadByte();
            PrGenMode = r.ReadByte();
            TeFit = r.ReadByte();
            PrFit = r.ReadByte();
            PrFitTe = r.ReadByte();
            NoTemps = r.ReadByte();
            TFreqMult = r.ReadDouble();
            PFreqMult = r.ReadDouble();
            TScaleFactor = r.ReadDouble();
            TOffset = r.ReadDouble();
            PScaleFactor = r.ReadDouble();
            POffset = r.ReadDouble();
            MotorTempResistor = r.ReadDouble();
            MotorTempFlag = r.ReadBoolean();
            TCoeff = readArray(r);
            PrCoeff = readMatrix(r);
            calibTemps = readArray(r);
            TCCoeff = readMatrix(r);
        }

        /// <summary>
        /// The full calibration: the rev 2 record, the calibration date and errors, then the
        /// NoTePts levels and the NoPrPts by NoTePts points (empty ones as zeros).
        /// </summary>
        public void writeBinary(BinaryWriter w)
        {
            writeElecRev2(w);
            // Ticks preserve the full DateTime, and readBinary rebuilds it from them.
            w.Write(calDate.Ticks);
            foreach (double d in new double[] { OverallError, CurveFitError, PrHyst, LTPrRepeat, TempError, AuditPressError, AuditTempError })
                w.Write(d);
            // The counts come before the data so that readBinary can size its grids.
            w.Write(NoTePts);
            w.Write(NoPrPts);
            for (int j = 0; j < NoTePts; j++)
            {
                // Missing levels and points are written as zeros to keep the layout fixed.
                // readBinary brings them back as zero-valued objects rather than nulls, so
                // pointCheck then finds no missing cells.
                CalibrationTemp t = tempAt(j) ?? new CalibrationTemp();
                w.Write(t.temperature);
                w.Write(t.tempFreq);
            }
            // Writes pressure-major: all temperature columns of pressure row 0, then row 1, each
            // cell as extPressure, pressFreq, extTemp and tempFreq.
            for (int i = 0; i < NoPrPts; i++)
            {
                for (int j = 0; j < NoTePts; j++)
                {
                    CalibrationPoint p = pointAt(i, j) ?? new CalibrationPoint();
                    w.Write(p.extPressure);
                    w.Write(p.pressFreq);
                    w.Write(p.extTemp);
                    w.Write(p.tempFreq);
                }
            }
        }

        public void readBinary(BinaryReader r)
        {
            // Unlike readElecRev2, this leaves memoryTool unchanged.
            readElec(r);
            calDate = new DateTime(r.ReadInt64());
            OverallError = r.ReadDouble();
            CurveFitError = r.ReadDouble();
            PrHyst = r.ReadDouble();
            LTPrRepeat = r.ReadDouble();
            TempError = r.ReadDouble();
            AuditPressError = r.ReadDouble();
            AuditTempError = r.ReadDouble();
            NoTePts = r.ReadByte();
            NoPrPts = r.ReadByte();
            // calTemps keeps at least MaxTemps slots, while calPoints is sized exactly to the
            // stored counts.
            calTemps = new CalibrationTemp[Math.Max((int)NoTePts, MaxTemps)];
            calPoints = new CalibrationPoint[NoPrPts, NoTePts];
            for (int j = 0; j < NoTePts; j++)
            {
                CalibrationTemp t = new CalibrationTemp();
                t.temperature = r.ReadDouble();
                t.tempFreq = r.ReadDouble();
                calTemps[j] = t;
            }
            for (int i = 0; i < NoPrPts; i++)
            {
                for (int j = 0; j < NoTePts; j++)
                {
                    CalibrationPoint p = new CalibrationPoint();
                    // Each point records its grid position, as the .egp and database readers also
                    // do.
                    p.prIdx = i;
                    p.teIdx = j;
                    p.extPressure = r.ReadDouble();
                    p.pressFreq = r.ReadDouble();
                    p.extTemp = r.ReadDouble();
                    p.tempFreq = r.ReadDouble();
                    calPoints[i, j] = p;
                }
            }
        }

        /// <summary>Adds the calibration to a memory tool's name/value table, keys starting "Cal.".</summary>
        public void addVariables(Hashtable v)
        {
            v["Cal.GaugeSN"] = gaugeSN;
            v["Cal.SensorName"] = SensorName;
            v["Cal.DateCalib"] = DateCalib;
            // The fit form is stored as its name, not its number.
            v["Cal.CurveFit"] = getCurveFitName();
            v["Cal.TeFit"] = TeFit;
            v["Cal.PrFit"] = PrFit;
            v["Cal.PrFitTe"] = PrFitTe;
            // Values are stored boxed as their own types: bytes for the orders, and doubles for
            // the scalars and coefficients.
            foreach (KeyValuePair<string, double> kv in scalars()) v["Cal." + kv.Key] = kv.Value;
            for (int i = 0; TCoeff != null && i < TCoeff.Length; i++) v["Cal.TCoeff[" + i + "]"] = TCoeff[i];
            // PrCoeff keys take the form "[i,j]", such as Cal.PrCoeff[1,0]; TCCoeff, calibTemps
            // and the points are not added.
            for (int i = 0; PrCoeff != null && i < PrCoeff.GetLength(0); i++)
                for (int j = 0; j < PrCoeff.GetLength(1); j++) v["Cal.PrCoeff[" + i + "," + j + "]"] = PrCoeff[i, j];
        }
        #endregion

        #region database
        /// <summary>
        /// The column order must match hdrValues and the positional reads in getCalibrationData,
        /// and each of the three has 39 entries.
        /// </summary>
        private const string hdrCols = "GaugeID,SensorID,GaugeSN,SensorSN,SensorName,SensorType,Model,CalDate,DateCalib,DateVerified,Rev," +
            "CalibType,NoPrPts,NoTePts,NoTemps,PrFit,TeFit,PrFitTe,PrGenMode,TeGenMode,OverallError,CurveFitError,PrHyst,LTPrRepeat," +
            "TempError,AuditPressError,AuditTempError,GaugePR,PFreqMult,POffset,PScaleFactor,TFreqMult,TOffset,TScaleFactor," +
            "MotorTempFlag,MotorTempResistor,AuditHdrID,Source,Path";

        private List<object> hdrValues()
        {
            // Bytes are widened to int and the flag becomes 0 or 1 before binding; the count and
            // order must match hdrCols.
            return new List<object> { gaugeID, sensorID, gaugeSN, SensorSN, SensorName, sensorType, model, calDate, DateCalib, DateVerified,
                (int)rev, (int)CalibType, (int)NoPrPts, (int)NoTePts, (int)NoTemps, (int)PrFit, (int)TeFit, (int)PrFitTe, (int)PrGenMode,
                (int)TeGenMode, OverallError, CurveFitError, PrHyst, LTPrRepeat, TempError, AuditPressError, AuditTempError, GaugePR,
                PFreqMult, POffset, PScaleFactor, TFreqMult, TOffset, TScaleFactor, MotorTempFlag ? 1 : 0, MotorTempResistor,
                auditHdrID, source, path };
        }

        /// <summary>
        /// Inserts the CalHdr row (calHdrID set) or updates it, then rewrites its CalCoeffs rows: the
        /// 'T' row with TCoeff and a 'C' row per temperature level or coefficient row.
        /// </summary>
        public bool updateCalHdrAndCoeffs()
        {
            List<object> vals = hdrValues();
            if (calHdrID <= 0)
            {
                // One "?" is made per value, so the insert has as many placeholders as hdrCols has
                // columns.
                calHdrID = BaseGauge.dbInsert("CalData", string.Format("Insert into CalHdr ({0}) values ({1})", hdrCols,
                    string.Join(",", Enumerable.Repeat("?", vals.Count))), vals.ToArray());
                // A non-positive ID from dbInsert means the header was not stored, and then no
                // coefficient rows are written.
                if (calHdrID <= 0) return false;
            }
            else
            {
                vals.Add(calHdrID);
                // Replace turns "GaugeID,SensorID,...,Path" into "GaugeID=?,SensorID=?,...,Path",
                // and the format adds the last "=?"; calHdrID, appended last, fills the where
                // clause.
                BaseGauge.dbExec("CalData", string.Format("Update CalHdr set {0}=? where CalHdrID=?", hdrCols.Replace(",", "=?,")), vals.ToArray());
            }
            // All CalCoeffs rows of the header are removed first, whatever their type, so rows
            // from an earlier, larger calibration do not linger.
            BaseGauge.dbExec("CalData", "Delete from CalCoeffs where CalHdrID=?", calHdrID);
            CalCoeffs c = new CalCoeffs();
            c.calHdrID = calHdrID;
            // The 'T' row carries TCoeff in its coefficient slots, which hold at most 8 terms.
            c.type = "T";
            for (int k = 0; TCoeff != null && k < TCoeff.Length && k < CalCoeffs.MaxCoeffs; k++) c.coeffs[k] = TCoeff[k];
            c.insert();
            // One 'C' row is written per index up to the larger of the level count and the PrCoeff
            // row count, so a CurveFit matrix with more rows than levels still gets every row.
            int rows = Math.Max(NoTePts, PrCoeff == null ? 0 : PrCoeff.GetLength(0));
            for (int r = 0; r < rows; r++)
            {
                c = new CalCoeffs();
                c.calHdrID = calHdrID;
                c.seq = r;
                // Rows past NoTePts carry no level data, only coefficients.
                CalibrationTemp t = r < NoTePts ? tempAt(r) : null;
                if (t != null)
                {
                    c.temperature = t.temperature;
                    c.tempFreq = t.tempFreq;
                    c.tempFreqAdj = t.tempFreqAdj;
                    c.tempFreqAvg = t.tempFreqAvg;
                }
                if (calibTemps != null && r < calibTemps.Length) c.calibTemp = calibTemps[r];
                for (int k = 0; TCCoeff != null && r < TCCoeff.GetLength(0) && k < 2; k++) c.tc[k] = TCCoeff[r, k];
                // PrCoeff columns beyond 8 are not stored.
                for (int k = 0; PrCoeff != null && r < PrCoeff.GetLength(0) && k < PrCoeff.GetLength(1) && k < CalCoeffs.MaxCoeffs; k++)
                    c.coeffs[k] = PrCoeff[r, k];
                c.insert();
            }
            return true;
        }

        public bool updateCalDataPoints()
        {
            // The calibration's own points are stored as type "C".
            return updateCalDataPoints(calHdrID, "C", calPoints, NoPrPts, NoTePts);
        }

        /// <summary>
        /// Replaces the header's points of this type with the noPr by noTe grid, pressure-major; an
        /// empty cell is stored as a zero point so the order stays whole.
        /// </summary>
        public bool updateCalDataPoints(int hdrID, string type, CalibrationPoint[,] points, int noPr, int noTe)
        {
            // Existing rows of this header and type are removed first, so calling this twice does
            // not duplicate them.
            BaseGauge.dbExec("CalData", "Delete from CalPoints where CalHdrID=? and Type=?", hdrID, type);
            if (points == null) return true;
            int seq = 0;
            // The limits are the requested counts clipped to the array, and seq runs
            // pressure-major: with noTe 2, point [1,0] gets seq 2.
            for (int i = 0; i < noPr && i < points.GetLength(0); i++)
            {
                for (int j = 0; j < noTe && j < points.GetLength(1); j++)
                {
                    // Empty cells are saved as zero points to keep seq = i*noTe + j; the stored
                    // object's indexes are rewritten to match its grid position.
                    CalibrationPoint p = points[i, j] ?? new CalibrationPoint();
                    p.prIdx = i;
                    p.teIdx = j;
                    p.insert(hdrID, type, seq++);
                }
            }
            return true;
        }

        /// <summary>
        /// Loads header hdrID, or the sensor's latest when hdrID is 0 or less, with its coefficients,
        /// points and audit. False when there is none.
        /// </summary>
        public bool getCalibrationData(int sensorID, int hdrID)
        {
            // The highest CalHdrID of the sensor is taken as its latest calibration.
            if (hdrID <= 0)
            {
                DCDataSet last = BaseGauge.dbQuery("CalData", "Select max(CalHdrID) from CalHdr where SensorID=?", sensorID);
                if (last.Read()) hdrID = last.GetInt32(0);
                last.Close();
                if (hdrID <= 0) return false;
            }
            DCDataSet ds = BaseGauge.dbQuery("CalData", string.Format("Select {0} from CalHdr where CalHdrID=?", hdrCols), hdrID);
            bool found = ds.Read();
            if (found)
            {
                // Columns are read by position in hdrCols order, with c counting them, so any
                // change to hdrCols must be mirrored here.
                int c = 0;
                gaugeID = ds.GetInt32(c++);
                this.sensorID = ds.GetInt32(c++);
                gaugeSN = ds.GetStringTrimmed(c++);
                SensorSN = ds.GetStringTrimmed(c++);
                SensorName = ds.GetStringTrimmed(c++);
                string st = ds.GetStringTrimmed(c++);
                // An empty type column falls back to inlet.
                sensorType = st.Length > 0 ? st[0] : 'I';
                model = ds.GetStringTrimmed(c++);
                calDate = ds.GetDateTime(c++);
                DateCalib = ds.GetStringTrimmed(c++);
                DateVerified = ds.GetStringTrimmed(c++);
                rev = (byte)ds.GetInt32(c++);
                CalibType = (byte)ds.GetInt32(c++);
                NoPrPts = (byte)ds.GetInt32(c++);
                NoTePts = (byte)ds.GetInt32(c++);
                NoTemps = (byte)ds.GetInt32(c++);
                PrFit = (byte)ds.GetInt32(c++);
                TeFit = (byte)ds.GetInt32(c++);
                PrFitTe = (byte)ds.GetInt32(c++);
                PrGenMode = (byte)ds.GetInt32(c++);
                TeGenMode = (byte)ds.GetInt32(c++);
                OverallError = ds.GetDouble(c++);
                CurveFitError = ds.GetDouble(c++);
                PrHyst = ds.GetDouble(c++);
                LTPrRepeat = ds.GetDouble(c++);
                TempError = ds.GetDouble(c++);
                AuditPressError = ds.GetDouble(c++);
                AuditTempError = ds.GetDouble(c++);
                GaugePR = ds.GetStringTrimmed(c++);
                PFreqMult = ds.GetDouble(c++);
                POffset = ds.GetDouble(c++);
                PScaleFactor = ds.GetDouble(c++);
                TFreqMult = ds.GetDouble(c++);
                TOffset = ds.GetDouble(c++);
                TScaleFactor = ds.GetDouble(c++);
                MotorTempFlag = ds.GetInt32(c++) != 0;
                MotorTempResistor = ds.GetDouble(c++);
                auditHdrID = ds.GetInt32(c++);
                source = ds.GetStringTrimmed(c++);
                path = ds.GetStringTrimmed(c++);
            }
            ds.Close();
            if (!found) return false;
            // calHdrID is set before loadCoeffs, which queries by it.
            calHdrID = hdrID;
            loadCoeffs();
            // The grid is sized exactly to the stored counts, and only type 'C' points that fall
            // inside it are placed, each at its own indexes.
            calPoints = new CalibrationPoint[NoPrPts, NoTePts];
            foreach (CalibrationPoint p in CalibrationPoint.getListWhere(string.Format("CalHdrID={0} and Type='C' order by Seq", hdrID)))
            {
                if (p.prIdx < NoPrPts && p.teIdx < NoTePts) calPoints[p.prIdx, p.teIdx] = p;
            }
            // The audit is attached only when one exists for this header, and it points back to
            // this calibration through elecData.
            AuditReportData a = new AuditReportData();
            a.calHdrID = hdrID;
            a.getAuditData();
            if (a.auditHdrID > 0)
            {
                a.elecData = this;
                auditReport = a;
            }
            return true;
        }

        private void loadCoeffs()
        {
            bool curve = CalibType == (byte)CalibrationTypes.CurveFit;
            int n = Math.Max(PrFit, PrFitTe) + 1;
            // Everything is reset first, so values from an earlier load never mix with this
            // header's rows.
            TCoeff = null;
            PrCoeff = null;
            TCCoeff = null;
            calibTemps = null;
            calTemps = new CalibrationTemp[Math.Max((int)NoTePts, MaxTemps)];
            List<CalCoeffs> rows = CalCoeffs.getListWhere(string.Format("CalHdrID={0} and Type in ('T','C') order by Seq", calHdrID));
            // calibTemps stays null when NoTemps is 0.
            if (NoTemps > 0) calibTemps = new double[NoTemps];
            foreach (CalCoeffs c in rows)
            {
                if (c.type == "T")
                {
                    // TeFit sets the length, so with TeFit above 7 the terms past the eighth are
                    // 0.
                    TCoeff = new double[TeFit + 1];
                    Array.Copy(c.coeffs, TCoeff, Math.Min(TCoeff.Length, CalCoeffs.MaxCoeffs));
                    continue;
                }
                // A 'C' row can serve up to three roles, chosen by its seq: a level, a breakpoint
                // temperature and a PrCoeff row.
                if (c.seq < NoTePts)
                {
                    CalibrationTemp t = new CalibrationTemp();
                    t.temperature = c.temperature;
                    t.tempFreq = c.tempFreq;
                    t.tempFreqAdj = c.tempFreqAdj;
                    t.tempFreqAvg = c.tempFreqAvg;
                    calTemps[c.seq] = t;
                }
                if (c.seq < NoTemps) calibTemps[c.seq] = c.calibTemp;
                // CurveFit takes its row count from the square matrix size and Original takes it
                // from NoTemps, so Original with NoTemps 0 loads no pressure coefficients. For
                // example, PrFit 3 and PrFitTe 2 in CurveFit read rows 0..3 into a 4 by 4 matrix.
                int prRows = curve ? n : NoTemps;
                if (c.seq >= prRows) continue;
                // Matrices are created on the first row that needs them, so a header without such
                // rows leaves PrCoeff and TCCoeff null.
                if (PrCoeff == null)
                {
                    PrCoeff = curve ? new double[n, n] : new double[prRows, PrFit + 1];
                    if (!curve) TCCoeff = new double[prRows, 2];
                }
                for (int k = 0; k < PrCoeff.GetLength(1) && k < CalCoeffs.MaxCoeffs; k++) PrCoeff[c.seq, k] = c.coeffs[k];
                if (curve) continue;
                TCCoeff[c.seq, 0] = c.tc[0];
                TCCoeff[c.seq, 1] = c.tc[1];
            }
        }

        public void getDateFromDB()
        {
            // A calibration that has no CalHdr row keeps its in-memory date.
            if (calHdrID <= 0) return;
            DCDataSet ds = BaseGauge.dbQuery("CalData", "Select CalDate from CalHdr where CalHdrID=?", calHdrID);
            if (ds.Read()) calDate = ds.GetDateTime(0);
            ds.Close();
        }
        #endregion
    }
}
