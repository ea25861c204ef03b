using System;
using System.ComponentModel;
using System.Data.Common;
using MELDARA.Common;

namespace MELDARA.Gauge
{
    /// <summary>
    /// One combined reading of a gauge. The capitalised properties are bound by name by grids and
    /// charts (column "col" + name), so their names and order must stay.
    /// </summary>
    public class GaugePoint
    {
        public int seq;
        public DateTime dt;
        public double et;               // elapsed hours from the first point of the run
        public double extTemp, extPress; // system (reference) temperature C and pressure
        public double tempFreq, pressFreq, calcTe, calcPr;
        public double dischTempFreq, dischPressFreq, dischCalcTe, dischCalcPr;
        public double vibeTempFreq, vibeCalcTe, vibeX, vibeY;
        public double motorRTDOhms, motorRTDCalc;
        public double lineADC, lineVolt, waterCut, spare1, flow;
        public int rawDataDtlID;        // GaugeCombinedPtID of the stored point, 0 when not stored
        public int depComIndex, eventLogIndex;

        public int Seq { get { return seq; } set { seq = value; } }
        public DateTime RunDateTime { get { return dt; } set { dt = value; } }
        public double ElapsedTime { get { return et; } set { et = value; } }
        public double Temperature { get { return extTemp; } set { extTemp = value; } }
        public double Pressure { get { return extPress; } set { extPress = value; } }
        public double TempFrequency { get { return tempFreq; } set { tempFreq = value; } }
        public double CalculatedTemperature { get { return calcTe; } set { calcTe = value; } }
        public double PressureFrequency { get { return pressFreq; } set { pressFreq = value; } }
        public double CalculatedPressure { get { return calcPr; } set { calcPr = value; } }
        public double DischargeTemperatureFrequency { get { return dischTempFreq; } set { dischTempFreq = value; } }
        public double DischargeCalculatedTemperature { get { return dischCalcTe; } set { dischCalcTe = value; } }
        public double DischargePressureFrequency { get { return dischPressFreq; } set { dischPressFreq = value; } }
        public double DischargeCalculatedPressure { get { return dischCalcPr; } set { dischCalcPr = value; } }
        public double VibTemperatureFrequency { get { return vibeTempFreq; } set { vibeTempFreq = value; } }
        public double VibTempCalc { get { return vibeCalcTe; } set { vibeCalcTe = value; } }
        public double VibrationX { get { return vibeX; } set { vibeX = value; } }
        public double VibrationY { get { return vibeY; } set { vibeY = value; } }
        public double Spare1 { get { return spare1; } set { spare1 = value; } }
        public double MotorRTDOhms { get { return motorRTDOhms; } set { motorRTDOhms = value; } }
        public double WaterCut { get { return waterCut; } set { waterCut = value; } }
        public double LineVolt { get { return lineVolt; } set { lineVolt = value; } }
        public double Leakage { get { return lineADC; } set { lineADC = value; } }
        public int RawDataDtlID { get { return rawDataDtlID; } set { rawDataDtlID = value; } }
        // The Wye reading shares the vibration calc field (shown as "WYE" on SpyPro grids).
        [Browsable(false)]
        public double Wye { get { return vibeCalcTe; } set { vibeCalcTe = value; } }
        [Browsable(false)]
        public double MotorRTDCalculated { get { return motorRTDCalc; } set { motorRTDCalc = value; } }

        public GaugePoint()
        {
            init();
        }

        /// <summary>
        /// Clears every reading; the time becomes DateTime.MinValue.
        /// </summary>
        public void init()
        {
            setAll(0);
            seq = rawDataDtlID = depComIndex = eventLogIndex = 0;
            dt = DateTime.MinValue;
        }

        void setAll(double v)
        {
            et = extTemp = extPress = tempFreq = pressFreq = calcTe = calcPr = v;
            dischTempFreq = dischPressFreq = dischCalcTe = dischCalcPr = v;
            vibeTempFreq = vibeCalcTe = vibeX = vibeY = motorRTDOhms = motorRTDCalc = v;
            lineADC = lineVolt = waterCut = spare1 = flow = v;
        }

        /// <summary>
        /// Prepares a point to collect minimums: every value starts at double.MaxValue.
        /// </summary>
        public void initMin()
        {
            setAll(double.MaxValue);
            dt = DateTime.MaxValue;
        }

        /// <summary>
        /// Prepares a point to collect maximums: every value starts at -double.MaxValue.
        /// </summary>
        public void initMax()
        {
            setAll(-double.MaxValue);
            dt = DateTime.MinValue;
        }

        public GaugePoint clone()
        {
            return (GaugePoint)MemberwiseClone();
        }

        /// <summary>
        /// Lowers each value of this point to p's value where p's is smaller.
        /// </summary>
        public void copyMin(GaugePoint p)
        {
            merge(p, -1);
        }

        /// <summary>
        /// Raises each value of this point to p's value where p's is larger.
        /// </summary>
        public void copyMax(GaugePoint p)
        {
            merge(p, 1);
        }

        static double pick(double a, double b, int dir)
        {
            return dir < 0 ? Math.Min(a, b) : Math.Max(a, b);
        }

        void merge(GaugePoint p, int dir)
        {
            if (p == null)
                return;
            et = pick(et, p.et, dir); extTemp = pick(extTemp, p.extTemp, dir); extPress = pick(extPress, p.extPress, dir);
            tempFreq = pick(tempFreq, p.tempFreq, dir); pressFreq = pick(pressFreq, p.pressFreq, dir);
            calcTe = pick(calcTe, p.calcTe, dir); calcPr = pick(calcPr, p.calcPr, dir);
            dischTempFreq = pick(dischTempFreq, p.dischTempFreq, dir); dischPressFreq = pick(dischPressFreq, p.dischPressFreq, dir);
            dischCalcTe = pick(dischCalcTe, p.dischCalcTe, dir); dischCalcPr = pick(dischCalcPr, p.dischCalcPr, dir);
            vibeTempFreq = pick(vibeTempFreq, p.vibeTempFreq, dir); vibeCalcTe = pick(vibeCalcTe, p.vibeCalcTe, dir);
            vibeX = pick(vibeX, p.vibeX, dir); vibeY = pick(vibeY, p.vibeY, dir);
            motorRTDOhms = pick(motorRTDOhms, p.motorRTDOhms, dir); motorRTDCalc = pick(motorRTDCalc, p.motorRTDCalc, dir);
            lineADC = pick(lineADC, p.lineADC, dir); lineVolt = pick(lineVolt, p.lineVolt, dir);
            waterCut = pick(waterCut, p.waterCut, dir); spare1 = pick(spare1, p.spare1, dir); flow = pick(flow, p.flow, dir);
            if (dir < 0 ? p.dt < dt : p.dt > dt)
                dt = p.dt;
        }

        /// <summary>
        /// Reconciles a min/max pair: a value whose minimum is still above its maximum (nothing was
        /// collected for it) becomes 0 in both, so axes never get the start-up extremes.
        /// </summary>
        public void checkMinMax(GaugePoint min, GaugePoint max)
        {
            double[] lo = min.values(), hi = max.values();
            for (int i = 0; i < lo.Length; i++)
            {
                if (lo[i] > hi[i])
                    lo[i] = hi[i] = 0;
            }
            min.setValues(lo);
            max.setValues(hi);
            if (min.dt > max.dt)
                min.dt = max.dt = DateTime.MinValue;
        }

        double[] values()
        {
            return new double[] { et, extTemp, extPress, tempFreq, pressFreq, calcTe, calcPr, dischTempFreq, dischPressFreq,
                dischCalcTe, dischCalcPr, vibeTempFreq, vibeCalcTe, vibeX, vibeY, motorRTDOhms, motorRTDCalc,
                lineADC, lineVolt, waterCut, spare1, flow };
        }

        void setValues(double[] v)
        {
            int i = 0;
            et = v[i++]; extTemp = v[i++]; extPress = v[i++]; tempFreq = v[i++]; pressFreq = v[i++]; calcTe = v[i++]; calcPr = v[i++];
            dischTempFreq = v[i++]; dischPressFreq = v[i++]; dischCalcTe = v[i++]; dischCalcPr = v[i++];
            vibeTempFreq = v[i++]; vibeCalcTe = v[i++]; vibeX = v[i++]; vibeY = v[i++]; motorRTDOhms = v[i++]; motorRTDCalc = v[i++];
            lineADC = v[i++]; lineVolt = v[i++]; waterCut = v[i++]; spare1 = v[i++]; flow = v[i++];
        }

        #region Database (table GaugeCombinedPt of CalData)
        /// <summary>
        /// Column list shared by insert, update and the run's point query, in the order of
        /// dbValues.
        /// </summary>
        internal const string dbColumns = "Seq,dt,ET,ExtTemp,ExtPress,TempFreq,PressFreq,CalcTe,CalcPr,DischTempFreq,DischPressFreq,"
            + "DischCalcTe,DischCalcPr,VibeTempFreq,VibeCalcTe,VibeX,VibeY,MotorRTDOhms,MotorRTDCalc,LineADC,LineVolt,WaterCut,Spare1,Flow";

        internal object[] dbValues()
        {
            return new object[] { seq, dt, et, extTemp, extPress, tempFreq, pressFreq, calcTe, calcPr, dischTempFreq, dischPressFreq,
                dischCalcTe, dischCalcPr, vibeTempFreq, vibeCalcTe, vibeX, vibeY, motorRTDOhms, motorRTDCalc,
                lineADC, lineVolt, waterCut, spare1, flow };
        }

        /// <summary>
        /// Reads the dbColumns fields starting at column first.
        /// </summary>
        internal void readDB(DCDataSet rs, int first)
        {
            int i = first;
            seq = rs.GetInt32(i++);
            dt = rs.GetDateTime(i++);
            double[] v = new double[22];
            for (int j = 0; j < v.Length; j++)
                v[j] = rs.GetDouble(i++);
            setValues(v);
        }

        /// <summary>
        /// Writes the values back to the stored row; a point never stored is left alone.
        /// </summary>
        public bool update()
        {
            if (rawDataDtlID <= 0)
                return false;
            string set = dbColumns.Replace(",", "=?,") + "=?";
            object[] v = dbValues();
            object[] all = new object[v.Length + 1];
            v.CopyTo(all, 0);
            all[v.Length] = rawDataDtlID;
            return BaseGauge.dbExec(GaugeRun.dbName, "Update GaugeCombinedPt set " + set + " where GaugeCombinedPtID=?", all) >= 0;
        }
        #endregion
    }
}
