using System;
using System.IO;
using MELDARA.Common;

namespace Tests
{
    /// <summary>
    /// CalData and GRCOFFICE from the DSNs db/start-db.sh gives; false when there is no database.
    /// </summary>
    internal static class Db
    {
        internal static bool open()
        {
            string dsn = Environment.GetEnvironmentVariable("DATAWORKS_CALDATA_DSN");
            log();
            if (String.IsNullOrEmpty(dsn))
                return false;
            add("CalData", dsn);
            add("GRCOFFICE", Environment.GetEnvironmentVariable("DATAWORKS_GRCOFFICE_DSN"));
            return true;
        }

        internal static void log()
        {
            if (Logger.defaultLog == null)
                Logger.defaultLog = new Logger(Path.GetTempPath(), "tests", 100000);
        }

        static void add(string name, string dsn)
        {
            DataConnection dc = new DataConnection();
            dc.setConnectString(dsn);
            DataConnections.add(name, dc);
        }

        internal static void exec(string db, string sql)
        {
            DataConnections.getConnection(db).execSQL(sql);
        }
    }
}
