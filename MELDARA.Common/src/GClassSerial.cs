using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace MELDARA.Common {
    /// <summary>
    /// Class used to serialize an object and write it to a database.
    /// when asked for an object, search the name table looking for a previous 
    /// save with the key and most recent effective date.
    /// </summary>
    public class GClassSerial {
        private static string dbName = "CalData";
        public int id;              //ID in the database of this device.
        public DateTime date;       //date and time the calibration was made.
        public int locationID;      //the ID of the location where the calibration was made.
        public int userID;          //The ID of the user who made the calibration
        public string reason;       //Reason the calibration was made
        public string comments;     //Any additional comments about the The calibration
        public string name;         //Name of the thing being serialized
        public string valKey;       //Hash key of the calibration constant
        public byte[] blobValue;    //serialized object.

        public GClassSerial() {
            clear();
        }

        public void clear() {
            id = 0;
            date = DateTime.MinValue;
            locationID = 0;
            userID = 0;
            reason = "";
            comments = "";
            name = "";
            valKey = "";
            blobValue = null;
        }

        /// <summary>
        /// Doubles single quotes so a value can be placed inside a quoted SQL literal.
        /// </summary>
        private static string quote(string value) {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Save the object passed as serialized bytes with a hash key and name value
        /// If the name is not already present, insert the data.
        /// </summary>
        public void save(Object obj, string name) {
            // first serialize it to a byte aray
            MemoryStream ms = new MemoryStream();
            BinaryFormatter bf1 = new BinaryFormatter();
            bf1.Serialize(ms, obj);
            //copy it to a bytes array
            byte[] bytes = ms.ToArray();
            //Create a hash key
            valKey = bytes.GetHashCode().ToString();
            //See if anything was found
            List<GClassSerial> list = getListWhere(String.Format("Name='{0}'", quote(name)));
            if (list.Count == 0) {   //new insert
                blobValue = bytes;
                this.name = name;
                insert();
            }
        }

        /// <summary>
        /// Insert our serialized object into the table.
        /// </summary>
        public bool insert() {
            // Make a place for the date/time that's parseable
            string dt = "null";
            if (date != DateTime.MinValue && date != DateTime.MaxValue)
                dt = String.Format("'{0}'", DataConnection.GetDateString(date));

            StringBuilder insertString = new StringBuilder();
            //insert without blob data
            insertString.Append("Insert into GClassSerial ");
            insertString.Append("([Date],[LocationID],[UserID],[Reason],[Comments],[Name],[ValKey]) ");
            insertString.Append("values ( ");
            insertString.AppendFormat("{0},{1},{2},'{3}','{4}','{5}','{6}')",
                                          dt, locationID, userID, quote(reason), quote(comments), quote(name), quote(valKey));
            DataConnection dbCon = DataConnections.getConnection(dbName);
            bool success = dbCon.insertIdentity(insertString.ToString(), "id", ref this.id);
            if (success) {
                insertString.Clear();
                insertString.AppendFormat("update GClassSerial set Blobvalue = ? where id = {0}", this.id);
                dbCon.execSQLblob(insertString.ToString(), this.blobValue);
            }
            return success;
        }
        /// <summary>
        /// If there is a row in the table with the same ID as this item, update it
        /// </summary>
        public bool update() {
            // Make a place for the date/time that's parseable
            string dt = "null";
            if (date != DateTime.MinValue && date != DateTime.MaxValue)
                dt = String.Format("'{0}'", DataConnection.GetDateString(date));

            StringBuilder updateString = new StringBuilder();
            //update without blob data
            updateString.Append("Update GClassSerial set ");
            updateString.AppendFormat("[Date]={0},[LocationID]={1},[UserID]={2},[Reason]='{3}'," +
                "[Comments]='{4}',[Name]='{5}',[ValKey]='{6}'",
                                          dt, locationID, userID, quote(reason), quote(comments), quote(name), quote(valKey));
            updateString.AppendFormat(" Where id = {0}", id);
            // update the non blob part
            DataConnection dbCon = DataConnections.getConnection(dbName);
            bool success = DataConnections.getConnection(dbName).execSQL(updateString.ToString(), 30);
            // now do the blob part
            if (success && this.blobValue != null) {
                updateString.Clear();
                updateString.AppendFormat("update GClassSerial set Blobvalue = ? where id = {0}", id);
                dbCon.execSQLblob(updateString.ToString(), this.blobValue);
            }
            return success;
        }

        /// <summary>
        /// Deserializes and returns the object form the blob field in the database
        /// </summary>
        private Object getBlobValue() {
            DataConnection dbCon = DataConnections.getConnection(dbName);
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Select BlobValue from GClassSerial where id = {0}", id);
            // first get the blob of serialized object
            blobValue = dbCon.getBlob(sb.ToString());
            //Then deserialize it.
            if (blobValue != null) {
                MemoryStream ms = new MemoryStream(blobValue);
                var bf1 = new BinaryFormatter();
                return bf1.Deserialize(ms);
            } else
                return null;
        }

        /// <summary>
        /// Get an object from the data base representing the calibration values for the device.
        /// This may require that we deserialize an object as well.  search for the name located
        /// in the name column with the maximum date but still less than effective.
        /// </summary>
        /// <param name="name">Name of the value or thing to find in the database</param>
        /// <param name="effective">cal date must be less than this for it to be used</param>
        /// <returns>The deserialized object, or null if none matches</returns>
        public static Object getObject(string name, DateTime effective) {
            Object obj = null;
            List<GClassSerial> list = getListWhere(String.Format("Name='{0}' order by Date", quote(name)));
            // we don't care about the effective date if there's only one entry
            if (list.Count == 1) {
                obj = list[0].getBlobValue();
            } else { //we need to sort out which list item matches the effective date
                DateTime dtMin = DateTime.MinValue;
                GClassSerial gValue = null;
                foreach (GClassSerial sClass in list) {
                    dtMin = sClass.date;
                    if (dtMin <= effective)
                        gValue = sClass;
                }
                if (gValue != null)
                    obj = gValue.getBlobValue();
            }

            return obj;
        }

        /// <summary>
        /// This returns the serialized object that is keyed by NAME.  This
        /// differs because there is no effective date to worry about
        /// I.E  intermediate objects which represent the settings of a ProcessingClass
        /// </summary>
        /// <param name="name">Name of the value or thing to find in the database</param>
        /// <returns>The deserialized object, or null unless exactly one entry matches</returns>
        public static Object getObject(string name) {
            Object obj = null;
            List<GClassSerial> list = getListWhere(String.Format("Name='{0}'", quote(name)));
            // we don't care about the effective date if there's only one entry
            if (list.Count == 1) {
                obj = list[0].getBlobValue();
            }
            return obj;
        }

        /// <summary>
        /// Return the GClassSerial rows (without blob data) matching the where clause
        /// </summary>
        /// <param name="where">SQL where clause, optionally followed by an order clause</param>
        /// <returns>List of matching entries</returns>
        public static List<GClassSerial> getListWhere(string where) {
            List<GClassSerial> list = new List<GClassSerial>();
            StringBuilder sb = new StringBuilder();
            sb.Append(" Select [id],[Date],[LocationID],[UserID],[Reason],[Comments],[Name],[ValKey]");
            sb.AppendFormat(" from GClassSerial where {0}", where);
            DCDataSet ds = DataConnections.getConnection(dbName).openCursor(sb.ToString());
            while (ds.Read()) {
                GClassSerial gc = new GClassSerial();

                gc.id = ds.GetInt32(0);
                gc.date = ds.GetDateTime(1);
                gc.locationID = ds.GetInt32(2);
                gc.userID = ds.GetInt32(3);
                gc.reason = ds.GetStringTrimmed(4);
                gc.comments = ds.GetStringTrimmed(5);
                gc.name = ds.GetStringTrimmed(6);
                gc.valKey = ds.GetStringTrimmed(7);
                list.Add(gc);
            }
            return list;
        }
    }
}
