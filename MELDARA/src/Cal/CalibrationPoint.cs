/*
 * A reading at one pressure/temperature cell of a calibration grid. getListWhere reads such rows
 * from the CalPoints table of the CalData connection. insert stores one row, tagged with a header
 * ID, type and sequence number.
 */
using System;
using System.Collections.Generic;
using MELDARA.Common;
using MELDARA.Gauge;

namespace MELDARA.Cal
{
    /// <summary>
    /// One pressure/temperature point of a calibration or audit grid (CalPoints table). Pressures in
    /// psi, temperatures in deg F; prIdx/teIdx give its cell in the grid.
    /// </summary>
    public class CalibrationPoint : ICloneable
    {
        public double extPressure, pressFreq, pressCalc, pressError;
        public double extTemp, tempFreq, tempCalc, tempError;
        public int rawDataDtlID, runidx;
        public int prIdx, teIdx;

        public object Clone()
        {
            // Every field is a double or int, so the copy shares nothing with the original.
            return MemberwiseClone();
        }

        /// <summary>
        /// where is raw SQL after "where", e.g. "CalHdrID=3 and type = 'A' order by seq".
        /// </summary>
        public static List<CalibrationPoint> getListWhere(string where)
        {
            List<CalibrationPoint> list = new List<CalibrationPoint>();
            // The column order of this select fixes the ordinals read below, so adding or moving a
            // column means changing both together.
            DCDataSet ds = DataConnections.getConnection("CalData").openCursor(
                "Select PrIdx,TeIdx,ExtPressure,PressFreq,PressCalc,PressError,ExtTemp,TempFreq,TempCalc,TempError,RawDataDtlID,RunIdx from CalPoints where " + where);
            // If no row matches, the list comes back empty rather than null.
            while (ds.Read())
            {
                CalibrationPoint p = new CalibrationPoint();
                p.prIdx = ds.GetInt32(0);
                p.teIdx = ds.GetInt32(1);
                p.extPressure = ds.GetDouble(2);
                p.pressFreq = ds.GetDouble(3);
                p.pressCalc = ds.GetDouble(4);
                p.pressError = ds.GetDouble(5);
                p.extTemp = ds.GetDouble(6);
                p.tempFreq = ds.GetDouble(7);
                p.tempCalc = ds.GetDouble(8);
                p.tempError = ds.GetDouble(9);
                p.rawDataDtlID = ds.GetInt32(10);
                p.runidx = ds.GetInt32(11);
                list.Add(p);
            }
            ds.Close();
            return list;
        }

        public void insert(int calHdrID, string type, int seq)
        {
            // The values fill the ? placeholders by position, so their order must follow the
            // column list. calHdrID, type and seq are not fields of the point, so getListWhere
            // does not read them back.
            BaseGauge.dbExec("CalData", "Insert into CalPoints (CalHdrID,Type,Seq,PrIdx,TeIdx,ExtPressure,PressFreq,PressCalc,PressError,ExtTemp,TempFreq,TempCalc,TempError,RawDataDtlID,RunIdx) " +
                "values (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)", calHdrID, type, seq, prIdx, teIdx, extPressure, pressFreq, pressCalc,
                pressError, extTemp, tempFreq, tempCalc, tempError, rawDataDtlID, runidx);
        }
    }
}
