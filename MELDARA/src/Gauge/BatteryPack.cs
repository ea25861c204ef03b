/*
 * Keeps one battery pack's record: its remaining life is the maximum life minus the summed power
 * of its usage entries. It stores the pack and its usage rows through the "CalData" connection
 * using SQL strings. getUsage loads the usage log by pack ID, addUsage appends to it, and
 * updateUsage writes it back. Because insert fills batteryPackID, a new pack should be saved with
 * insert or update before updateUsage, so its usage rows carry the real ID. getListWhere returns
 * packs with no usage log loaded.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using MELDARA.Common;

namespace MELDARA.Gauge
{
   public class BatteryPack
   {
      public String serialNumber;
      public DateTime lastChange;
      public double remainingLife;
      public double maxBatteryLife;
      public int noRecords;
      public List<BatteryUsage> usageLog;

      public int batteryPackID;
      public static String dbName = "CalData";
      public BatteryPack()
      {
         clear();
      }

      /// <summary>
      /// Sets the serial, zeroes remaining life and starts an empty log, but leaves batteryPackID
      /// and lastChange as they were.
      /// </summary>
      public void init(String sn)
      {
         serialNumber = sn;
         maxBatteryLife = 100.0;
         remainingLife = 0.0;
         noRecords = 0;
         // create log of usage 
         usageLog = new List<BatteryUsage>();

      }

      /// <summary>
      /// Does not touch usageLog or noRecords, so a freshly built pack has a null log until init,
      /// getUsage or addUsage creates one.
      /// </summary>
      public void clear()
      {
         batteryPackID = 0;
         serialNumber = "";
         lastChange = DateTime.MinValue;
         remainingLife = 0.0;
         maxBatteryLife = 100.0;
      }

      /// <summary>
      /// Appends the entry, then recomputes remaining life over the whole log. For example, with
      /// max 100 and powers 30 and 45 logged, remainingLife becomes 25.
      /// </summary>
      public void addUsage(DateTime used, double power, double timeUsed, byte toolUsed)
      {
         BatteryUsage bu = new BatteryUsage();
         bu.dt = used;
         bu.date = used.ToString("yyyy-MM-dd HH:mm:ss");     // use universal ODBC format
         bu.power = power;
         bu.duration = timeUsed;
         bu.tool = toolUsed;

         if (usageLog == null)
         {
            usageLog = new List<BatteryUsage>();
         }

         usageLog.Add(bu);
         lastChange = DateTime.Now;
         calculateFromUsage();
         noRecords = usageLog.Count;
      }

      /// <summary>
      /// usageLog must be non-null here. The result goes negative once the summed power exceeds
      /// maxBatteryLife.
      /// </summary>
      public void calculateFromUsage()
      {
         double sum = 0;
         foreach (BatteryUsage bu in usageLog)
         {
            sum += bu.power;
         }
         remainingLife = maxBatteryLife - sum;
      }

      /// <summary>
      /// Replaces the in-memory log with the stored rows for this pack ID and recomputes remaining
      /// life from them.
      /// </summary>
      public void getUsage()
      {
         StringBuilder query = new StringBuilder();
         query.AppendFormat("BatteryPackID = {0}", batteryPackID);
         usageLog = BatteryUsage.getListWhere(query.ToString());
         calculateFromUsage();
      }

      /// <summary>
      /// Replaces all stored usage rows for this pack: it deletes them, then inserts every entry in
      /// the log, stamping each with the pack's current ID.
      /// </summary>
      public void updateUsage()
      {
         // delete old records then add all
         if (usageLog == null)
         {
            return;
         }
         StringBuilder query = new StringBuilder();
         query.AppendFormat("Delete from BatteryUsage where BatteryPackID = {0}", batteryPackID);
         DataConnections.getConnection(dbName).execSQL(query.ToString(), 30);
         foreach (BatteryUsage bu in usageLog)
         {
            bu.batteryPackID = batteryPackID;
            bu.insert();
         }
      }

      /// <summary>
      /// Apostrophes in the serial are doubled, and the invariant culture keeps a '.' decimal point
      /// in the doubles. insertIdentity writes the new identity into batteryPackID through ref.
      /// </summary>
      public bool insert()
      {
         StringBuilder query = new StringBuilder();
         query.Append("Insert into BatteryPack ");
         query.Append("([BatterySN],[lastChange],[RemainingLife],[maxBatteryLife]) ");
         query.AppendFormat(CultureInfo.InvariantCulture, "values ('{0}','{1:yyyy-MM-dd HH:mm:ss}',{2},{3})",
            (serialNumber ?? "").Replace("'", "''"), lastChange, remainingLife, maxBatteryLife);

         return DataConnections.getConnection(dbName).insertIdentity(query.ToString(), "batteryPackID", ref batteryPackID);
      }

      public bool update()
      {
         // An ID of zero or below means the pack has not been stored yet.
         if (batteryPackID <= 0)
         {
            return insert();
         }
         StringBuilder query = new StringBuilder();
         query.Append("Update BatteryPack set ");
         query.AppendFormat(CultureInfo.InvariantCulture, "[BatterySN]='{0}',[lastChange]='{1:yyyy-MM-dd HH:mm:ss}',[RemainingLife]={2},[maxBatteryLife]={3}",
            (serialNumber ?? "").Replace("'", "''"), lastChange, remainingLife, maxBatteryLife);
         query.AppendFormat(" Where BatteryPackID = {0}", batteryPackID);
         return DataConnections.getConnection(dbName).execSQL(query.ToString(), 30);
      }

      /// <summary>
      /// The where text is appended as raw SQL, and null selects every pack.
      /// </summary>
      public static List<BatteryPack> getListWhere(String where)
      {
         List<BatteryPack> list = new List<BatteryPack>();

         StringBuilder query = new StringBuilder();
         query.Append("Select [BatteryPackID],[BatterySN],[lastChange],[RemainingLife],[maxBatteryLife] from BatteryPack");
         if (where != null)
         {
            query.AppendFormat(" where {0}", where);
         }

         DCDataSet cursor = DataConnections.getConnection(dbName).openCursor(query.ToString());
         while (cursor.Read())
         {
            BatteryPack bp = new BatteryPack();
            bp.batteryPackID = cursor.GetInt32(0);
            bp.serialNumber = cursor.GetStringTrimmed(1);
            bp.lastChange = cursor.GetDateTime(2);
            bp.remainingLife = cursor.GetDouble(3);
            bp.maxBatteryLife = cursor.GetDouble(4);

            list.Add(bp);
         }

         cursor.Close();
         return list;
      }
   }

}
