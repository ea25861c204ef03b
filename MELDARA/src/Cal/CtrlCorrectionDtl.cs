/*
 * Maps rows of the CtrlCorrectionDtl table in the CalData database to objects holding an x/y pair
 * for a parent correction. insert and update build SQL text from the fields and persist only
 * CtrlCorrectionID, x and y, so adj and delta live only in memory. getListWhere reads rows back in
 * the same column order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MELDARA.Common;

namespace MELDARA.Cal
{
    public class CtrlCorrectionDtl
    {

        public int ctrlCorrectionDtlID;
        public int ctrlCorrectionID;

        public double y { get; set; }
        public double x { get; set; }
        public double adj { get; set; }
        public double delta { get; set; }

        static string dbName = "CalData";

        public CtrlCorrectionDtl()
        {
            clear();
        }
        /// <summary>
        /// The copy keeps ctrlCorrectionDtlID at 0 from the constructor, so inserting it creates a
        /// new row rather than matching the source row.
        /// </summary>
        public CtrlCorrectionDtl clone()
        {
            CtrlCorrectionDtl nA = new CtrlCorrectionDtl();
            nA.ctrlCorrectionID = ctrlCorrectionID;

            nA.y = y;
            nA.x = x;
            nA.adj = adj;
            nA.delta = delta;
            return nA;
        }
        public void clear()
        {
            ctrlCorrectionDtlID = 0;
            ctrlCorrectionID = 0;
            adj = delta = y = x = 0;
        }

        public bool insert()
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.Append("Insert into CtrlCorrectionDtl ");
            sql.Append("([CtrlCorrectionID],[x],[y]) ");
            sql.Append("values ( ");
            // InvariantCulture keeps a value such as 1.5 written as "1.5"; a comma decimal
            // separator would split it into an extra value in the list.
            sql.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2})", ctrlCorrectionID, x, y);
            // On success insertIdentity writes the new identity back into ctrlCorrectionDtlID
            // through the ref argument, which update later needs for its Where clause.
            return MELDARA.Common.DataConnections.getConnection(dbName).insertIdentity(sql.ToString(), "ctrlCorrectionDtlID", ref ctrlCorrectionDtlID);
        }
        public bool update()
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.Append("Update CtrlCorrectionDtl set ");
            sql.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "[CtrlCorrectionID]={0},[x]={1},[y]={2}", ctrlCorrectionID, x, y);
            sql.AppendFormat(" Where CtrlCorrectionDtlID = {0}", ctrlCorrectionDtlID);
            return MELDARA.Common.DataConnections.getConnection(dbName).execSQL(sql.ToString(), 30);
        }
        /// <summary>
        /// The where argument is condition text appended after the "where" keyword, so callers must
        /// not include that keyword.
        /// </summary>
        public static List<CtrlCorrectionDtl> getListWhere(string where)
        {
            List<CtrlCorrectionDtl> data = new List<CtrlCorrectionDtl>();

            System.Text.StringBuilder sql = new System.Text.StringBuilder();

            sql.Append(" Select [CtrlCorrectionDtlID],[CtrlCorrectionID],[x],[y]");
            sql.AppendFormat(" from CtrlCorrectionDtl where {0}", where);

            DCDataSet ds = MELDARA.Common.DataConnections.getConnection(dbName).openCursor(sql.ToString());
            while (ds.Read())
            {
                CtrlCorrectionDtl to = new CtrlCorrectionDtl();
                // The ordinals 0 to 3 follow the Select column order.
                to.ctrlCorrectionDtlID = ds.GetInt32(0);
                to.ctrlCorrectionID = ds.GetInt32(1);
                to.x = ds.GetDouble(2);
                to.y = ds.GetDouble(3);
                data.Add(to);
            }
            return data;

        }

    }
}
