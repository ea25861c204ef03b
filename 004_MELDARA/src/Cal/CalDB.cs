using System;
using System.Data;
using System.Data.Common;
using MELDARA.Common;

namespace MELDARA.Cal
{
    /// <summary>
    /// Parameterized statements on the CalData connection. Values are passed in order for each '?'
    /// in the text; SQL Server commands get named markers instead. DateTime.MinValue and null go in as
    /// NULL.
    /// </summary>
    internal static class CalDB
    {
        const string dbName = "CalData";

        static DbCommand command(string sql, object[] vals)
        {
            object[] values = new object[vals.Length];
            for (int i = 0; i < vals.Length; i++)
            {
                object v = vals[i];
                if (v is DateTime && ((DateTime)v == DateTime.MinValue || (DateTime)v == DateTime.MaxValue)) v = null;
                if (v is char) v = v.ToString();
                values[i] = v;
            }
            return MELDARA.Gauge.BaseGauge.dbCommand(dbName, sql, values);
        }

        static Exception fail(Exception e, string sql)
        {
            Logger.defaultLog.write_item("SQL EX:", string.Format(" Msg={0}\r\nSQL={1}", e.Message, sql));
            return e;
        }

        public static bool exec(string sql, params object[] vals)
        {
            DbCommand cmd = command(sql, vals);
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception e) { throw fail(e, sql); }
            finally { cmd.Connection.Close(); }
            return true;
        }

        /// <summary>
        /// Runs an insert and returns the new identity.
        /// </summary>
        public static int insert(string sql, params object[] vals)
        {
            DbCommand cmd = command(sql, vals);
            try
            {
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                cmd.CommandText = "Select @@IDENTITY";
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (Exception e) { throw fail(e, sql); }
            finally { cmd.Connection.Close(); }
        }

        /// <summary>
        /// The cursor closes its connection when closed.
        /// </summary>
        public static DCDataSet query(string sql, params object[] vals)
        {
            DbCommand cmd = command(sql, vals);
            try
            {
                return new DCDataSet(cmd.ExecuteReader(CommandBehavior.CloseConnection));
            }
            catch (Exception e) { cmd.Connection.Close(); throw fail(e, sql); }
        }
    }
}
