/*
 * Inserts two BatteryPack rows with the same random serial, then checks that the identities come
 * back consecutive, that the count by serial is 2, and that a cursor reads the second row's key
 * and serial. Db.open must run before getConnection.
 */
using System;
using MELDARA.Common;
using Xunit;

namespace Tests.Common
{
    /// <summary>
    /// Runs against the MariaDB server that db/start-db.sh starts (DATAWORKS_CALDATA_DSN).
    /// </summary>
    public class DataConnectionTests
    {
        [Fact]
        public void rowIsStoredAndReadBack()
        {
            Db.open();
            DataConnection dc = DataConnections.getConnection("CalData");
            string sn = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int id1 = 0, id2 = 0;
            // insertIdentity returns the new batteryPackID through the ref argument.
            dc.insertIdentity("Insert into BatteryPack ([BatterySN],[RemainingLife],[maxBatteryLife]) values ('" + sn + "',90,100)", "batteryPackID", ref id1);
            dc.insertIdentity("Insert into BatteryPack ([BatterySN],[RemainingLife],[maxBatteryLife]) values ('" + sn + "',80,100)", "batteryPackID", ref id2);
            // Expecting consecutive IDs assumes that nothing else inserts into BatteryPack between
            // these two calls.
            Assert.Equal(id1 + 1, id2);
            Assert.Equal(2, dc.getCount("BatteryPack", "BatterySN='" + sn + "'"));
            DCDataSet ds = dc.openCursor("Select [BatteryPackID],[BatterySN] from BatteryPack where BatteryPackID=" + id2);
            Assert.True(ds.Read());
            Assert.Equal(id2, ds.GetInt32(0));
            Assert.Equal(sn, ds.GetStringTrimmed(1));
            // Closes the cursor.
            ds.Close();
        }
    }
}
