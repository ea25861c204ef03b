/*
 * Inserts a BatteryPack row, binds a GenDBForm to it keyed on BatteryPackID, edits two columns in
 * the bound table, and calls updateRecord. It then counts rows in the database to confirm that
 * both edits arrived and that the untouched MaxBatteryLife is still 100. Needs the CalData
 * connection from Db.open.
 */
using System;
using System.Data;
using MELDARA.Common;
using MELDARA.CommonUI;
using Xunit;

namespace Tests.CommonUI
{
    /// <summary>
    /// GenDBForm edits one bound row and writes only the changed columns back, keyed by the
    /// original key value; needs DATAWORKS_CALDATA_DSN.
    /// </summary>
    public class GenDBFormTests
    {
        [Fact]
        public void changedColumnsAreWrittenBack()
        {
            Db.open();
            DataConnection dc = DataConnections.getConnection("CalData");
            string sn = "G" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int id = 0;
            dc.insertIdentity("Insert into BatteryPack ([BatterySN],[RemainingLife],[maxBatteryLife]) values ('" + sn + "',90,100)", "batteryPackID", ref id);
            using (GenDBForm f = new GenDBForm())
            {
                f.setDataConnection("CalData");
                DCBoundDataSet ds = dc.createBoundDataSource("Select BatteryPackID, BatterySN, RemainingLife, MaxBatteryLife from BatteryPack where BatteryPackID=" + id);
                f.setBindingSource("BatteryPackID", ds);
                f.createControls();
                DataRow row = ds.getDataTable().Rows[0];
                // The apostrophe makes the written value need SQL quoting; the check below matches
                // it with a doubled quote.
                row["BatterySN"] = sn + "'x";
                row["RemainingLife"] = 42;
                // Runs while the form still exists. The form is disposed before the database is
                // checked.
                f.updateRecord();
            }
            // Exactly one row must have the new serial, RemainingLife 42 and the unchanged
            // MaxBatteryLife 100.
            Assert.Equal(1, dc.getCount("BatteryPack", "BatteryPackID=" + id + " and BatterySN='" + sn + "''x' and RemainingLife=42 and MaxBatteryLife=100"));
        }
    }
}
