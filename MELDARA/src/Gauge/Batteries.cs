/*
 * Battery pack records are loaded into the `batteries` list either from a binary file or from the
 * database, and each usage entry of a pack is read from or written to the BatteryUsage table.
 * loadFile checks a three-byte header, then reads each pack and its optional usage log in a fixed
 * field order. Read errors are logged rather than thrown, so the list keeps whatever had been
 * read. BatteryUsage builds its SQL as strings, and insert receives the new identity value back
 * into batteryUsageID.
 */
using MELDARA.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace MELDARA.Gauge
{
    public class Batteries
    {
        byte id1, id2, revision;
        int noBatteries;

        public String filename;
        public List<BatteryPack> batteries;

        public bool hasBatteries()
        {
            // True only when a list exists and holds at least one pack. After a failed database
            // load, getFromDB leaves an empty list, so this returns false.
            return (batteries != null && batteries.Count > 0);
        }
        public void loadFile()
        {
            loadFile("BatteryLife.001");
        }

        public void getFromDB()
        {
            try
            {
                batteries = BatteryPack.getListWhere("BatterySN is not null");
            }
            catch (Exception)
            {
                // Any database failure leaves an empty list rather than null.
                batteries = new List<BatteryPack>();
            }
        }


        public void loadFile(String filename)
        {
			try
			{
				FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);

				BinaryReader br = new BinaryReader(fs);

				id1 = br.ReadByte();
				id2 = br.ReadByte();
				revision = br.ReadByte();

                this.filename = filename;

                // The list is created before the header check, so a file with a wrong header still
                // ends up with an empty list and a stored filename.
                batteries = new List<BatteryPack>();

                // Records are parsed only when all three header bytes match and the revision is 0.
                // Any other header leaves the list empty without an error.
                if (id1 == 0xA5 && id2 == 0x5A && revision == 0)
                {
                    noBatteries = br.ReadInt32();

                    for (int i = 0; i < noBatteries; i++)
                    {
                        BatteryPack bp = new BatteryPack();

                        // The reads below must stay in this order to match the file: serial
                        // string, last-change time converted by Parser, remaining life, maximum
                        // life, then the usage-record count.
                        bp.serialNumber = Parser.readShortString(br, 5);
                        bp.lastChange = Parser.getDTFromRealTime(br.ReadDouble());
                        bp.remainingLife = br.ReadDouble();
                        bp.maxBatteryLife = br.ReadDouble();
                        bp.noRecords = br.ReadInt32();

                        // The pack is added before its log is read, so a failure partway through
                        // its log leaves it in the list with a partial log.
                        batteries.Add(bp);

                        // With a count of zero or less, usageLog is not assigned here.
                        if (bp.noRecords > 0)
                        {
                            bp.usageLog = new List<BatteryUsage>(bp.noRecords);
                            for (int j = 0; j < bp.noRecords; j++)
                            {
                                BatteryUsage bu = new BatteryUsage();

                                bu.date = Parser.readShortString(br);
                                bu.maxTemp = br.ReadDouble();
                                bu.power = br.ReadDouble();
                                bu.duration = br.ReadDouble();
                                bu.tool = br.ReadByte();

                                bp.usageLog.Add(bu);
                            }
                        }
                    }
                }

				fs.Close();
			}
			catch (Exception ex)
			{
				// The exception is not rethrown, so callers only see the state the read had
				// reached.
				Logger.defaultLog.write_item("Batteries", String.Format("Error reading {0}.\n{1}", filename, ex.Message));
			}
        }


    }

    public class BatteryUsage
    {
        public String date;
        public double maxTemp;
        public double power;
        public double duration;
        public int tool;

        public DateTime dt;
        public int batteryUsageID;
        public int batteryPackID;

        public static string dbName = "CalData";

        /// <summary>
        /// Resets the database and measurement fields. The `date` string read from the file is not
        /// touched.
        /// </summary>
        public void clear()
        {
            batteryUsageID = 0;
            batteryPackID = 0;
            dt = DateTime.MinValue;
            maxTemp = 0.0;
            power = 0.0;
            duration = 0.0;
            tool = 0;
        }

        public Boolean insert()
        {
            StringBuilder sql = new StringBuilder();

            sql.Append("Insert into BatteryUsage ");
            sql.Append("([BatteryPackID],[DT],[MaxTemp],[power],[duration],[tool]) ");
            // The date goes through GetDateString, as it does in update.
            sql.AppendFormat(CultureInfo.InvariantCulture, "values ({0},'{1}',{2},{3},{4},{5})", batteryPackID, DataConnection.GetDateString(dt), maxTemp, power, duration, tool);

            // batteryUsageID is passed by ref so that insertIdentity can store the new row's key
            // in it.
            return DataConnections.getConnection(dbName).insertIdentity(sql.ToString(), "batteryUsageID", ref batteryUsageID);
        }

        public Boolean update()
        {
            StringBuilder sql = new StringBuilder();

            sql.Append("Update BatteryUsage set ");
            sql.AppendFormat(CultureInfo.InvariantCulture, "[BatteryPackID]={0},[DT]='{1}',[MaxTemp]={2},[power]={3},[duration]={4},[tool]={5}", batteryPackID, DataConnection.GetDateString(dt), maxTemp, power, duration, tool);
            sql.AppendFormat(" Where BatteryUsageID = {0}", batteryUsageID);

            return DataConnections.getConnection(dbName).execSQL(sql.ToString(), 30);
        }

        /// <summary>
        /// `where` is placed verbatim after "where", so the caller passes a whole condition such as
        /// "BatteryPackID = 7".
        /// </summary>
        public static List<BatteryUsage> getListWhere(String where)
        {
            List<BatteryUsage> data = new List<BatteryUsage>();
            StringBuilder sql = new StringBuilder();

            sql.Append("Select [BatteryUsageID],[BatteryPackID],[DT],[MaxTemp],[power],[duration],[tool] ");
            sql.AppendFormat("from BatteryUsage where {0}", where);

            DCDataSet ds = DataConnections.getConnection(dbName).openCursor(sql.ToString());
            while (ds.Read())
            {
                BatteryUsage bu = new BatteryUsage();

                // Columns are read by position and must match the select list above.
                bu.batteryUsageID = ds.GetInt32(0);
                bu.batteryPackID = ds.GetInt32(1);
                bu.dt = ds.GetDateTime(2);
                bu.maxTemp = ds.GetDouble(3);
                bu.power = ds.GetDouble(4);
                bu.duration = ds.GetDouble(5);
                bu.tool = ds.GetTinyInt(6);

                data.Add(bu);
            }
            ds.Close();

            return data;
        }

    }
}
