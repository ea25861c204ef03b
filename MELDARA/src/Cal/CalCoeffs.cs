using System.Collections.Generic;
using MELDARA.Common;
using MELDARA.Gauge;

namespace MELDARA.Cal
{
    /// <summary>
    /// A CalCoeffs row. Type 'C' rows (seq = temperature index) hold a calibration temperature, its
    /// breakpoint temperature, temperature correction and pressure coefficient row; the type 'T' row
    /// holds the temperature polynomial; type 'A' rows hold audit temperatures.
    /// </summary>
    public class CalCoeffs
    {
        public const int MaxCoeffs = 8;
        public int calHdrID, seq;
        public string type = "C";
        public double temperature, tempFreq, tempFreqAdj, tempFreqAvg, calibTemp;
        public double[] tc = new double[2];
        public double[] coeffs = new double[MaxCoeffs];

        /// <summary>
        /// where is raw SQL after "where".
        /// </summary>
        public static List<CalCoeffs> getListWhere(string where)
        {
            List<CalCoeffs> list = new List<CalCoeffs>();
            DCDataSet ds = DataConnections.getConnection("CalData").openCursor(
                "Select CalHdrID,Type,Seq,Temperature,TempFreq,TempFreqAdj,TempFreqAvg,CalibTemp,TC0,TC1,C0,C1,C2,C3,C4,C5,C6,C7 from CalCoeffs where " + where);
            while (ds.Read())
            {
                CalCoeffs c = new CalCoeffs();
                c.calHdrID = ds.GetInt32(0);
                c.type = ds.GetStringTrimmed(1);
                c.seq = ds.GetInt32(2);
                c.temperature = ds.GetDouble(3);
                c.tempFreq = ds.GetDouble(4);
                c.tempFreqAdj = ds.GetDouble(5);
                c.tempFreqAvg = ds.GetDouble(6);
                c.calibTemp = ds.GetDouble(7);
                c.tc[0] = ds.GetDouble(8);
                c.tc[1] = ds.GetDouble(9);
                for (int i = 0; i < MaxCoeffs; i++) c.coeffs[i] = ds.GetDouble(10 + i);
                list.Add(c);
            }
            ds.Close();
            return list;
        }

        public void insert()
        {
            BaseGauge.dbExec("CalData", "Insert into CalCoeffs (CalHdrID,Type,Seq,Temperature,TempFreq,TempFreqAdj,TempFreqAvg,CalibTemp,TC0,TC1,C0,C1,C2,C3,C4,C5,C6,C7) " +
                "values (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)", calHdrID, type, seq, temperature, tempFreq, tempFreqAdj, tempFreqAvg, calibTemp,
                tc[0], tc[1], coeffs[0], coeffs[1], coeffs[2], coeffs[3], coeffs[4], coeffs[5], coeffs[6], coeffs[7]);
        }
    }
}
