/*
 * Holds one annotation linked by type, key and date, and writes it to the GaugeAnotations table
 * through the CalData connection. insert builds an INSERT from the fields and stores the new
 * identity in gaugeAnotationsID, and update rewrites the row with that ID, so update needs an ID
 * from insert or set by the caller.
 */
using System;
using System.Text;
using MELDARA.Common;

namespace MELDARA.Gauge
{
    public class GaugeAnotation
    {
        private static String dbName = "CalData";
        public int gaugeAnotationsID;
        public int linkType;
        public int linkKey;
        public DateTime linkKeyDt;
        public String content;
        public GaugeAnotation()
        {
            clear();
        }
        public void clear()
        {
            gaugeAnotationsID = 0;
            linkType = 0;
            linkKey = 0;
            linkKeyDt = DateTime.MinValue;
            content = "";
        }
        private String escapedContent()
        {
            // Doubles single quotes so content stays inside its quoted SQL literal, so it's
            // becomes it''s; null content is written as an empty string.
            return (content ?? "").Replace("'", "''");
        }
        public Boolean insert()
        {
            StringBuilder sqlStr = new StringBuilder();
            sqlStr.Append("Insert into GaugeAnotations ");
            sqlStr.Append("([linkType],[linkKey],[linkKeyDt],[content]) ");
            sqlStr.Append("values ( ");
            sqlStr.AppendFormat("{0},{1},'{2}','{3}')", 
                linkType, linkKey, linkKeyDt, escapedContent());
            // insertIdentity receives gaugeAnotationsID by ref, naming GaugeAnotationsID as the
            // identity column.
            return DataConnections.getConnection(GaugeAnotation.dbName).insertIdentity(sqlStr.ToString(),"GaugeAnotationsID", ref gaugeAnotationsID);
        }
        public Boolean update()
        {
            StringBuilder sqlStr = new StringBuilder();
            sqlStr.Append("Update GaugeAnotations set ");
            sqlStr.AppendFormat("linkType={0},linkKey={1},linkKeyDt='{2}',content='{3}'",
                linkType, linkKey, linkKeyDt, escapedContent());
            // Right after clear the ID is 0, so this WHERE targets ID 0.
            sqlStr.AppendFormat(" Where GaugeAnotationsID = {0}", gaugeAnotationsID);
            return DataConnections.getConnection(GaugeAnotation.dbName).execSQL(sqlStr.ToString(), 30);
        }
    }
}
