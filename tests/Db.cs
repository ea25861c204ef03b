/*
 * Registers the test databases' connections under the names CalData and GRCOFFICE from environment
 * variables, and creates a default log if none exists; open must run before exec can find a
 * connection by name.
 */
using System;
using System.IO;
using MELDARA.Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// CalData and GRCOFFICE from the DSNs db/start-db.sh gives; a test without them fails.
    /// </summary>
    internal static class Db
    {
        internal static void open()
        {
            string dsn = Environment.GetEnvironmentVariable("DATAWORKS_CALDATA_DSN");
            // The log is set up before the check, so it exists whether or not the DSN is present.
            log();
            Assert.False(String.IsNullOrEmpty(dsn), "DATAWORKS_CALDATA_DSN is not set; run-tests.sh starts the database");
            add("CalData", dsn);
            // Only the CalData DSN is checked; this one is passed on as read.
            add("GRCOFFICE", Environment.GetEnvironmentVariable("DATAWORKS_GRCOFFICE_DSN"));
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
