using System.Collections.Generic;
using MELDARA.Common;

namespace MELDARA.Cal
{
    /// <summary>
    /// A gauge's row in a calibration batch (CalBatchDtl table).
    /// </summary>
    public class CalBatchDtl
    {
        public int calBatchDtlID, calBatchID, gaugeID, inProcessID, xferDtlID, xferFromDtlID;
        public string gaugeSN = "", comPort = "", position = "", status = "";
        public bool autoConfig;

        /// <summary>
        /// where is raw SQL after "where", e.g. "CalbatchID='5'".
        /// </summary>
        public static List<CalBatchDtl> getListWhere(string where)
        {
            List<CalBatchDtl> list = new List<CalBatchDtl>();
            DCDataSet ds = DataConnections.getConnection("CalData").openCursor(
                "Select CalBatchDtlID,CalBatchID,GaugeID,GaugeSN,ComPort,Position,Status,AutoConfig,XferDtlID,XferFromDtlID,InProcessID from CalBatchDtl where " + where);
            while (ds.Read())
            {
                CalBatchDtl d = new CalBatchDtl();
                d.calBatchDtlID = ds.GetInt32(0);
                d.calBatchID = ds.GetInt32(1);
                d.gaugeID = ds.GetInt32(2);
                d.gaugeSN = ds.GetStringTrimmed(3);
                d.comPort = ds.GetStringTrimmed(4);
                d.position = ds.GetStringTrimmed(5);
                d.status = ds.GetStringTrimmed(6);
                d.autoConfig = ds.GetBooleanChar(7);
                d.xferDtlID = ds.GetInt32(8);
                d.xferFromDtlID = ds.GetInt32(9);
                d.inProcessID = ds.GetInt32(10);
                list.Add(d);
            }
            ds.Close();
            return list;
        }
    }
}
