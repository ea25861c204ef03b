using System.Collections.Generic;
using MELDARA.Common;

namespace MELDARA.Cal
{
    /// <summary>
    /// A gauge's row in a calibration batch (CalBatchDtl table).
    /// </summary>
    public class CalBatchDtl
    {
        public int calBatchDtlID, gaugeID, xferDtlID, xferFromDtlID;
        public string gaugeSN = "", comPort = "", position = "", status = "";
        public bool autoConfig;

        /// <summary>
        /// where is raw SQL after "where", e.g. "CalbatchID='5'".
        /// </summary>
        public static List<CalBatchDtl> getListWhere(string where)
        {
            List<CalBatchDtl> list = new List<CalBatchDtl>();
            // The where text is appended as it stands, so the caller must quote the values in it.
            DCDataSet ds = DataConnections.getConnection("CalData").openCursor(
                "Select CalBatchDtlID,GaugeID,GaugeSN,ComPort,Position,Status,AutoConfig,XferDtlID,XferFromDtlID from CalBatchDtl where " + where);
            while (ds.Read())
            {
                CalBatchDtl d = new CalBatchDtl();
                d.calBatchDtlID = ds.GetInt32(0);
                d.gaugeID = ds.GetInt32(1);
                d.gaugeSN = ds.GetStringTrimmed(2);
                d.comPort = ds.GetStringTrimmed(3);
                d.position = ds.GetStringTrimmed(4);
                d.status = ds.GetStringTrimmed(5);
                // AutoConfig is stored as a character flag.
                d.autoConfig = ds.GetBooleanChar(6);
                d.xferDtlID = ds.GetInt32(7);
                d.xferFromDtlID = ds.GetInt32(8);
                list.Add(d);
            }
            ds.Close();
            return list;
        }
    }
}
