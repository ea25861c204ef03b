/*
 * Holds the settings for one database, builds a connection string from them, and runs statements,
 * stored procedures, count and ID lookups, blob reads and writes, schema reads and CSV/image
 * exports against it. setConnectString takes a ready string and pulls the database name and
 * credentials out of it; constructConnectString builds one from the type, provider, data source
 * and credential fields. getConnection inspects that string to choose an ODBC, SqlClient or OLE DB
 * connection and opens it. Methods that take transactionLock run on the shared conn field through
 * connect and disConnect, while the count, ID and max helpers open their own connection through
 * getNewConnector and close it after reading. Failures are logged and kept in errorMsg: the
 * execution methods rethrow them, while getID, getMaxInt, getIntArray, getTableSchema and the
 * exports report them through valid, -1, null or errorMsg.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Text;
using System.IO;

namespace MELDARA.Common
{
    public class DataConnection
    {
        /// <summary>
        /// Empty or null means the string has not been built yet. getConnection then calls
        /// constructConnectString, and setDatabaseName clears it so that the next connection picks
        /// up the new database.
        /// </summary>
        public string connectString;
        /// <summary>
        /// Compared exactly, with case, against "SQL Server", "MS Access" and "ODBC" by the isX
        /// checks; any other value falls to the last, generic branch of constructConnectString.
        /// </summary>
        public string connType = "";
        public bool offline;
        public bool isOpen;
        public string host;
        public string database;
        public string user;
        public string password;
        /// <summary>
        /// setConnectString fills this field, whereas constructConnectString reads user for its
        /// credentials.
        /// </summary>
        public string userID;
        public string dbServer;
        /// <summary>
        /// Holds the text of the most recent failure; getID and getMaxInt log the existing value
        /// and do not set it themselves.
        /// </summary>
        public string errorMsg;
        public string lastCommand;
        public string lastResponse;
        /// <summary>
        /// Set to true when most operations start and to false when one fails; several methods
        /// return it as their result.
        /// </summary>
        public bool valid;
        public string dataSourceName;
        public bool isConnected;
        public int port;
        public int waitTime;
        /// <summary>
        /// Read by the generic branch of constructConnectString, where it must be non-null; a value
        /// starting with "Windows" selects a trusted connection.
        /// </summary>
        public string authentication;
        public string networkProtocol;
        public int packetSize;
        public int execTimeout;
        public bool encryptConnection;
        public string additionalParams;
        public object color;
        /// <summary>
        /// When empty, constructConnectString fills it from connType and, for "MS Access", from the
        /// data source extension; a value set beforehand is kept.
        /// </summary>
        public string provider;
        /// <summary>
        /// Serializes the methods that run on the shared conn field, so one caller's connect,
        /// command and disConnect sequence is not interleaved with another's on the same instance.
        /// </summary>
        private object transactionLock = new object();

        /// <summary>
        /// Shared connection that connect opens and disConnect closes; getNewConnector does not use
        /// it and opens connections of its own.
        /// </summary>
        private DbConnection conn;

        public void setDatabaseName(string dbname)
        {
            // Compares against the current name first, so database must already be non-null; an
            // unchanged name leaves the connection as it is.
            if (database.Equals(dbname)) return;
            // Clearing the string makes the next getConnection rebuild it from the fields, picking
            // up the new name.
            connectString = "";
            database = dbname;
            // Only an open connection is cycled; a closed one gets the new name when it is next
            // opened.
            if (this.isConnected)
            {
                this.disConnect();
                this.connect();
            }
        }

        /// <summary>
        /// Create a data source for data binding.
        /// to a grid or form.
        /// </summary>
        /// <param name="sql">a select statement to define the data</param>
        /// <returns>a bound data source. MUST .close() it when finished with it !</returns>
        public DCBoundDataSet createBoundDataSource(string sql)
        {
            // Builds the string on first use; only its length is checked, so connectString must be
            // non-null here.
            if (connectString.Length == 0) constructConnectString();
            try
            {
                DCBoundDataSet boundData = new DCBoundDataSet();
                // The bound set is given the connection string, not the conn object.
                boundData.create(sql, connectString);
                return boundData;
            }
            catch (Exception x)
            {
                // The SQL is recorded along with the message, and the exception is then rethrown
                // to the caller.
                this.errorMsg = string.Format(" Msg={0}\n{1}", x.Message, sql);
                Logger.defaultLog.write_item("Creating Bound Data:", errorMsg);
                throw x;
            }
        }

        /// <summary>
        /// Construct a connection for each file or operation type.
        /// This is included in the case we need to connect to multiple databases.  
        /// </summary>
        /// <returns>the database connector </returns>
        public DbCommand getNewConnector(string sql)
        {
            // getConnection opens a new connection on each call, so the command's Connection
            // belongs to the caller, who must close it; readCount, getID, getMaxInt and
            // getIntArray do so after reading.
            DbCommand connector = getConnection().CreateCommand();

            // A fixed 60-second limit for these helper queries, independent of execTimeout.
            connector.CommandTimeout = 60;
            connector.CommandText = sql;
            return connector;
        }


        public bool isSQLServer()
        {
            return connType.Equals("SQL Server");
        }
        public bool isAccess()
        {
            return connType.Equals("MS Access");
        }

        public bool isODBC()
        {
            // A connect string that contains DSN anywhere, in any letter case, also counts as
            // ODBC, even when connType names another type.
            if ((connType != null && connType.Equals("ODBC")) || (connectString != null && connectString.ToUpper().Contains("DSN")))
            {
                return true;
            }
            return false;
        }

        public void setConnectString(string cstring)
        {
            connectString = cstring;
            // The map is read with ';' as the separator and is looked up below by lower-case key
            // names.
            var map = new Parser();
            map.readMap(cstring, ";");
            database = map["database"];
            // The database value also becomes dataSourceName, which constructConnectString uses
            // for the server, file or DSN part.
            dataSourceName = database;
            string auth = map["trusted_connection"];
            // Windows authentication?
            if (auth != null && auth.Equals("yes"))
            {
                // A trusted connection carries no user or password, so both are cleared. The match
                // is case-sensitive, so "Yes" or "true" falls to the else branch.
                this.userID = "";
                this.password = "";
            }
            else
            {
                this.userID = map["uid"];
                this.password = map["pwd"];
                // The pwd key wins; password is read only when pwd is missing or empty.
                if (this.password == null || password.Length == 0)
                {
                    this.password = map["password"];
                }
            }
        }
        /// <summary>
        /// Overwrites connectString with one of three shapes, checked in this order: "MS Access",
        /// then ODBC, then everything else through an OLE DB provider string.
        /// </summary>
        public void constructConnectString()
        {
            // If provider is not set, then we need to figure it out.
            if (this.provider == null || this.provider.Length == 0)
            {
                // Defaults are chosen only when no provider was set, and only for the two named
                // types; ODBC and other types keep an empty provider.
                if (this.isSQLServer())
                {
                    this.provider = "SQLNCLI10";
                }
                else if (this.isAccess())
                {
                    // The extension in dataSourceName decides between the two provider names, so
                    // dataSourceName must be non-null here.
                    if (this.dataSourceName.Contains(".accdb"))
                    {
                        this.provider = "Microsoft.ACE.OLEDB.12.0";
                    }
                    else
                    {
                        this.provider = "Microsoft.Jet.OLEDB.4.0";
                    }
                }
            }
            StringBuilder str = new StringBuilder();
            if (this.isAccess())
            {
                str.AppendFormat("Provider={0};", this.provider);
                str.AppendFormat("Data Source={0}", this.dataSourceName);
                // A non-empty password is sent as a database password; otherwise a default admin
                // login with an empty password is appended.
                if (password != null && password.Length > 0)
                {
                    str.AppendFormat(";Jet OLEDB:Database Password={0}", password);
                }
                else
                {
                    str.Append(";User Id=admin;Password=;");
                }
            }
            else if (this.isODBC())
            {
                string dbname = this.dataSourceName;
                // Only the part before the first semicolon names the DSN, so "Sales;Extra=1" gives
                // DSN=Sales. A leading semicolon (index 0) leaves the whole value.
                int index = dataSourceName.IndexOf(';');
                if (index > 0) dbname = dataSourceName.Substring(0, index);
                // Reads user rather than userID, which is the field setConnectString fills.
                str.AppendFormat("DSN={0};Uid={1};Pwd={2}", dbname, this.user, this.password);
            }
            else
            {
                // Here dataSourceName is the server and database is the catalog, so both must be
                // set before the first connection.
                str.AppendFormat("Provider={0};Server={1};Database={2}", this.provider, this.dataSourceName, this.database);
                // A value starting with "Windows" (case-sensitive) gives a trusted connection
                // instead of Uid/Pwd.
                if (authentication.StartsWith("Windows"))
                {
                    str.Append(";Trusted_Connection=yes;");
                }
                else
                {
                    str.AppendFormat(";Uid={0};Pwd={1};", user, password);
                }
            }
            this.connectString = str.ToString();
        }

        /// <summary>
        /// Now this is complicated. For every operation use a different connection.
        /// Note that the connectString could contain 2 providers but only works for the first provider found.
        /// </summary>
        /// <returns>the connection appropriate for the connectString</returns> 
        public DbConnection getConnection()
        {
            DbConnection cdb = null;
            // The string is built from the fields only when it is absent; a string set through
            // setConnectString is used as given.
            if (connectString == null || connectString.Length == 0)
            {
                constructConnectString();
            }
            // The connection class is picked from the string's content, checked in order: DSN
            // means ODBC, "APP=" or "LOCALDB" means SqlClient, and anything else means OLE DB. For
            // example, "Server=x;Database=y;App=Tool" gives a SqlConnection, while
            // "Provider=p;Server=x" gives an OleDbConnection.
            if (isODBC() || connectString.ToUpper().Contains("DSN"))
            {
                cdb = new OdbcConnection(connectString);
            }
            else if (connectString.ToUpper().Contains("APP=") || connectString.ToUpper().Contains("LOCALDB"))
            {
                cdb = new SqlConnection(connectString);
            }
            else
            {
                cdb = new OleDbConnection(connectString);
            }
            if (cdb != null)
            {
                // The connection is opened before it is returned, so a failure to open throws from
                // here. A successful open sets isConnected, even for connections the caller keeps
                // apart from conn.
                cdb.Open();
                if (cdb.State == ConnectionState.Open)
                {
                    isConnected = true;
                }
            }
            return cdb;
        }

        public void connect()
        {
            // The shared connection is reused only while isConnected is set and conn is not
            // closed; otherwise a newly opened one replaces it.
            if (isConnected && conn != null && conn.State != ConnectionState.Closed)
            {
                return;
            }
            conn = getConnection();
        }

        public void disConnect()
        {
            // Nothing happens unless isConnected is set. conn keeps pointing at the closed object,
            // and its Closed state makes the next connect open a fresh one.
            if (isConnected == true)
            {
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
                isConnected = false;
            }
        }

        public void open(DCDataSet dataset)
        {
        }

        public bool fetch(DCDataSet dataset)
        {
            return false;
        }

        public void close(DCDataSet dataset)
        {
        }


        /// <summary>
        /// Runs an insert, then reads the identity value it produced into idvalue. The method
        /// returns true or throws.
        /// </summary>
        public bool insertIdentity(String sql, string idname, ref int idvalue)
        {
            int lastId = -1;
            try
            {
                this.valid = true;
                lock (transactionLock)
                {
                    this.connect();
                    DbCommand cmdRecords = conn.CreateCommand();
                    cmdRecords.CommandText = sql;
                    cmdRecords.ExecuteNonQuery();
                    // The identity query runs on the same connection as the insert because
                    // @@IDENTITY reports the last identity value from that session; the lock keeps
                    // other calls off conn in between.
                    cmdRecords.CommandText = "Select @@IDentity";
                    // The scalar is turned into text and parsed, so a null or non-integer result
                    // throws. An identity of 1057 comes back as 1057 in idvalue.
                    lastId = Int32.Parse(cmdRecords.ExecuteScalar().ToString());
                    idvalue = lastId;
                    this.disConnect();
                }
            }
            catch (Exception e)
            {
                this.errorMsg = string.Format("Instance={0} Msg={1}\n{2}", connectString, e.Message, sql);
                Logger.defaultLog.write_item("SQL Insert Identity Error: ", errorMsg);
                throw e;
            }
            // Reaching this line means both commands succeeded, so valid is still true.
            return valid;
        }
        /// <param name="sql">the sql statement</param>
        /// <returns>true if succeeds</returns>
        public bool execSQL(string sql, int timeout = 30)
        {
            this.valid = true;
            try
            {
                lock(transactionLock) {
                    this.connect();
                    DbCommand cmdRecords = conn.CreateCommand();
                    cmdRecords.CommandText = sql;
                    // timeout is in seconds and defaults to 30, separate from the 60 used by
                    // getNewConnector.
                    cmdRecords.CommandTimeout = timeout;
                    cmdRecords.ExecuteNonQuery();
                    // The shared connection is closed after each statement, so every call opens a
                    // new one through connect.
                    this.disConnect();
                }
            }
            catch (Exception e)
            {
                // Marks the instance invalid and records the SQL before rethrowing.
                this.valid = false;
                this.errorMsg = string.Format(" Msg={0}\r\nSQL={1}", e.Message, sql);
                Logger.defaultLog.write_item("SQL EX:", errorMsg);
                throw e;     // pass it along to a larger context
            }
            return valid;
        }

        /// <summary>
        /// Open a new cursor of statix type. This is useful if you need 
        /// to update a table in a scrolling grid.
        /// </summary>
        /// <param name="sql">The select statement. It is parsed to get tablename for insert,update,delete operations</param>
        /// <returns>the DataSet cursor</returns>
        public DCDataSet openCursor(String sql)
        {
            DCDataSet cursor = new DCDataSet(this, sql);
            return cursor;
        }

        public DCDataSet openSequentialCursor(String sql)
        {
            // Used by exportData, which reads the result row by row through cursor.Read and
            // cursor.reader.
            DCDataSet cursor = new DCDataSet(this, sql, 1);
            return cursor;
        }

        public int getCount(String sql)
        {
            this.valid = true;
            DbCommand cmdRecords = getNewConnector(sql);
            // readCount runs the query and closes the connection that getNewConnector opened.
            return readCount(cmdRecords, sql);
        }

        private int readCount(DbCommand cmdRecords, string sql)
        {
            // Stays -1 when the query returns no row.
            int count = -1;
            System.Data.Common.DbDataReader lastRows = null;
            this.valid = true;

            try
            {
                // Only the first row is wanted, and its first column is read with GetInt32.
                lastRows = cmdRecords.ExecuteReader(CommandBehavior.SingleRow);
                if (lastRows.Read())
                {
                    count = lastRows.GetInt32(0);
                }
            }
            catch (Exception e)
            {
                this.errorMsg = string.Format(" Msg={0}\r\n{1}", e.Message, sql);
                Logger.defaultLog.write_item("SQL Get Count():", errorMsg);
                // The connection is closed before the exception is passed on, so callers need not
                // clean up after a failed count.
                cmdRecords.Connection.Close();
                throw e;
            }
            lastRows.Close();
            cmdRecords.Connection.Close();
            return count;
        }

        public int getCount(string tablename, string where)
        {
            StringBuilder buf = new StringBuilder();
            buf.AppendFormat("Select count(*) from {0}", tablename);
            // A null or empty clause counts the whole table.
            if (where != null && where.Length > 0)
            {
                // The keyword is added only when the clause does not already contain "where" in
                // any case. "id > 5" gives "Select count(*) from T where  id > 5 ", while "where
                // id > 5" is used as given.
                if (!where.ToLower().Contains("where"))
                {
                    buf.Append(" where ");
                }
                buf.AppendFormat(" {0} ", where);
            }
            return this.getCount(buf.ToString());
        }

        public int getCount(string tablename, string fieldname, string value)
        {
            // An empty field name counts every row of the table instead; fieldname must be
            // non-null.
            if (fieldname.Length > 0)
            {
                this.valid = true;
                DbCommand cmdRecords = getNewConnector("");
                // SqlClient binds named markers, while OLE DB and ODBC bind "?" by position, so
                // the name @value matters only for a SqlCommand.
                string marker = (cmdRecords is SqlCommand) ? "@value" : "?";
                DbParameter parameter = cmdRecords.CreateParameter();
                parameter.ParameterName = "@value";
                // A null value is compared as an empty string.
                parameter.Value = value ?? "";
                cmdRecords.Parameters.Add(parameter);
                // Only the value is a parameter; the table and field names go into the text
                // unchanged.
                string sql = string.Format("Select count(*) from {0} where {1} = {2}", tablename, fieldname, marker);
                cmdRecords.CommandText = sql;
                return readCount(cmdRecords, sql);
            }
            return this.getCount(tablename, "");
        }

        /// <summary>
        /// Returns the first column of the first matching row as an int. It returns -1 for no row,
        /// a null value or any error; errors are logged and set valid to false instead of throwing.
        /// </summary>
        public int getID(string tablename, string idfield, string where)
        {
            string sql = string.Format("select {0} from {1} where {2}", idfield, tablename, where);
            int id = -1;
            System.Data.Common.DbDataReader lastRows = null;
            this.valid = true;
            DbCommand cmdRecords = getNewConnector(sql);

            try
            {
                lastRows = cmdRecords.ExecuteReader();
                if (lastRows.Read())
                {
                    if (!lastRows.IsDBNull(0))
                    {
                        id = lastRows.GetInt32(0);
                    }
                    else
                    {
                        id = -1;
                    }
                }
            }
            catch (Exception e)
            {
                // Logs whatever errorMsg held from an earlier failure together with this SQL and
                // this error; errorMsg itself is not updated.
                Logger.defaultLog.write_item("SQL getID():", string.Format("{0}\n{1}\n{2}", errorMsg, sql, e.Message));
                valid = false;
                id = -1;
            }
            // The reader is null when ExecuteReader failed, so it is checked; the connection from
            // getNewConnector is closed in either case.
            if (lastRows != null) lastRows.Close();
            cmdRecords.Connection.Close();
            return id;
        }
        // Convert a datetime to a string suitable for SQL query
        public static string GetDateString(DateTime dt)
        {
            string str = "";
            // The minimum and maximum DateTime give an empty string. Other values use
            // year-month-day with 24-hour time and no fractional seconds.
            if (dt != DateTime.MinValue && dt != DateTime.MaxValue)
            {
                str = dt.ToString("yyyy-MM-dd HH:mm:ss");
            }
            //2004-09-01 13:38:29.410 
            return str;
        }

        // Fix strings with quotes in SQL statements
        public static string RemoveQuotes(string str)
        {
            // Single quotes are doubled for SQL literals and double quotes become spaces, so it's
            // "x" becomes it''s  x . str must be non-null.
            if (str.IndexOf("'") >= 0)
            {
                str = str.Replace("'", "''");
            }
            if (str.IndexOf('"') >= 0)
            {
                str = str.Replace('"', ' ');
            }
            return str;
        }

        /// <summary>
        /// Returns the non-null values of one integer column for the rows matching where. where
        /// must be a non-empty condition, because it is joined to another condition with "and".
        /// </summary>
        public int[] getIntArray(string tablename, string fieldname, string where)
        {
            int[] ids = null;
            System.Data.Common.DbDataReader lastRows = null;
            DbCommand cmdRecords = null;
            this.valid = true;
            try
            {
                StringBuilder strb = new StringBuilder();
                strb.AppendFormat("Select {0} from {1} where {2}", fieldname, tablename, where);
                cmdRecords = getNewConnector(strb.ToString());

                // The array is sized by a separate count of non-null values. For example, where
                // "dept = 3" with field "id" counts "dept = 3 and id is not null"; the reader then
                // fills the array in the order the rows arrive.
                ids = new int[getCount(tablename, string.Format("{0} and {1} is not null", where, fieldname))];
                lastRows = cmdRecords.ExecuteReader();
                int i = 0;
                while (lastRows.Read())
                {
                    if (lastRows.IsDBNull(0) == false)
                    {
                        // Null values are skipped without taking a slot, matching the count above.
                        ids[i++] = lastRows.GetInt32(0);
                    }
                }
            }
            catch (Exception e)
            {
                // After an exception the array may be null, if the count failed, or only partly
                // filled; the error is logged, not thrown.
                Logger.defaultLog.write_item("SQL getMaxInt():", string.Format("{0} {1}", errorMsg, e.Message));
                valid = false;
            }
            if (lastRows != null) lastRows.Close();
            if (cmdRecords != null) cmdRecords.Connection.Close();
            return ids;
        }

        /// <summary>
        /// Retrieve an integer value with an optional where clause
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="fieldname"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public int getMaxInt(string tablename, string fieldname, string where)
        {
            int index = -1;
            // The optional condition is appended after "where"; unlike getCount, it must not
            // contain the keyword itself.
            string sql = string.Format("select max({0}) from {1}", fieldname, tablename);
            if (where != null && where.Length > 0)
            {
                sql = string.Format("{0} where {1}", sql, where);
            }
            System.Data.Common.DbDataReader lastRows = null;
            this.valid = true;
            DbCommand cmdRecords = getNewConnector(sql);

            try
            {
                lastRows = cmdRecords.ExecuteReader(CommandBehavior.SingleRow);
                if (lastRows.Read())
                {
                    // max() over no rows yields null, so an empty match gives -1, the same value
                    // an error gives.
                    if (lastRows.IsDBNull(0) == false)
                    {
                        index = lastRows.GetInt32(0);
                    }
                    else
                    {
                        index = -1;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.defaultLog.write_item("SQL getMaxInt():", string.Format("{0} {1}", errorMsg, e.Message));
                valid = false;
            }
            if (lastRows != null) lastRows.Close();
            cmdRecords.Connection.Close();
            return index;
        }
        /// <summary>
        /// Get next ID as defined by max ID + 1.
        /// Use this when primary key is not an IDENTITY field  (SQL Server auto increment)
        /// </summary>
        /// <param name="tablename">name of the table</param>
        /// <param name="fieldname">primary key name</param>
        /// <returns>next ID as defined by max ID + 1.</returns>
        public int getNextID(string tablename, string fieldname)
        {
            // Returns 1 when the maximum is -1 (empty table or failed query), zero or negative;
            // otherwise it returns max + 1, so 41 gives 42.
            int id = getMaxInt(tablename, fieldname, "");
            if (id <= 0)
            {
                id = 1;
            }
            else
            {
                id++;
            }
            return id;
        }

    /// <summary>
    /// Special Handling of inbound images.
    /// This is how we export to image files.
    /// </summary>
    /// <param name="table">the table whose image fields are exported</param>
    /// <param name="keyfile">CSV file holding the primary keys of the rows to export</param>
    /// <param name="imagePrefix">The prefix to the resulting image and map files</param>
        public void exportImages(DataTableProp table, string keyfile, string imagePrefix)
    {
        // Index of the first primary key column. It stays 0, the first column, when no column is
        // marked primary.
        int Primary = 0;
        int count = 0;
        Hashtable imageMap = new Hashtable();
        string key;
        int i;
        StringBuilder sbr;
        int cols;

        foreach (DataColumn dc in table.columns)
        {
            if (dc.isPrimary())
            {
                Primary = count;
                break;
            }
            count++;
        }

        // Dump the database and all columns
        i = 0;
        sbr = new StringBuilder();
        cols = table.columns.Count;
        // errorMsg is cleared so that the messages left by exportData belong to this run only.
        errorMsg = "";
        Logger.writeItem("exportImages", String.Format("Exporting images from {0} Primary Col={1} prfx={2}",keyfile,Primary,imagePrefix));

        try
        {
            Parser p = new Parser();
            // Each line of the key file is split as CSV, and the field at the primary column's
            // position is taken as the key. The loop runs while getLine returns a line, and
            // readLine is called at the end of each pass before the next check.
            p.open(keyfile);
            while (p.getLine() != null)
            {
                p.splitLineCSV();
                key = p[Primary];
                // A quoted key loses its first and last characters, so a quoted A17 becomes A17.
                if (key.StartsWith("\""))
                {
                    key = key.Substring(1, key.Length - 2);
                }
                // Single quotes are doubled because the key goes into a quoted literal in the
                // query.
                key = key.Replace("'", "''");
                sbr.Clear();
                // Selects the full row, image columns included, for this one key, comparing the
                // primary column as text.
                sbr.AppendFormat("{0} where {1} = '{2}'", table.sqlSelect(), table.columns[Primary].name, key);
                if (i == 0)
                {
                    Logger.writeItem("exportImages", String.Format("First Row Query = '{0}'", sbr.ToString()));
                }
                // A null output means no CSV is written, so only image columns are saved. i and
                // cols are passed by reference, so i keeps counting across keys; row 0, which
                // creates the image streams in exportImage, occurs only for the first row overall.
                this.exportData(sbr.ToString(), null, imagePrefix, imageMap, ref cols, ref i);
                // exportData connects the shared conn on every call, so it is closed again after
                // each key.
                this.disConnect();
                p.readLine();
            }
            p.close();
            Logger.writeItem("exportImages", string.Format("Last Row Query = '{0}'", sbr.ToString()));
            Logger.writeItem("exportImages", string.Format("Processed {0} Rows {1} image fields",i,imageMap.Count));
            if (imageMap.Count > 0)
            {
                // Now close all streams
                for (int c = 0; c < table.columns.Count; c++)
                {
                    // Streams are stored under the column index as a string, the same key
                    // exportImage uses; columns without images have no entry.
                    Object[] imageStreams = (Object[])imageMap[c.ToString()];
                    if (imageStreams != null)
                    {
                        BinaryWriter r = (BinaryWriter)imageStreams[0];
                        StreamWriter w = (StreamWriter)imageStreams[1];
                        r.Close();
                        w.Close();
                        imageStreams[0] = null;
                        imageStreams[1] = null;
                    }
                }
            }
            imageMap.Clear();
        }
        catch (Exception ex)
        {
            // Any failure ends the export and is only logged, not rethrown.
            Logger.writeItem("exportImages", string.Format("Exporting images failed {0}",ex.Message));
        }
    }
    /// <summary>
    /// Special Image handling for writing task blobs out to images.
    /// </summary>
    /// <param name="cursor">the datatable holding the task</param>
    /// <param name="imap">the hashtable holding all the image streams</param>
    /// <param name="row">the row needed to access the image</param>
    /// <param name="i">the column needed to access the image</param>
    /// <param name="imagePrefix">The prefix to the resulting image and map files</param>
    public void exportImage(DCDataSet cursor, Hashtable imap, int row, int i, string imagePrefix)
    {
        BinaryWriter diskImage;
        StreamWriter map;
        Object[] imageStreams;
        long start = 0;
        string fileName = "";
        string mapName = "";

        // Each column index gets one .bin and one .map file, so prefix "out" and column 3 give
        // out_3.bin and out_3.map.
        fileName = string.Format("{0}_{1}.bin", imagePrefix, i);
        mapName = string.Format("{0}_{1}.map", imagePrefix, i);
        // The files are created, overwriting older ones, on the first exported row, whether or not
        // its value is null. Later rows fetch the same writers from imap by column index, so row 0
        // must reach this point for each image column before any later row does.
        if (row == 0)
        {
            imageStreams = new Object[2];
            imap.Add( i.ToString(), imageStreams);
            diskImage = new BinaryWriter(File.Open(fileName, FileMode.Create));
            diskImage.BaseStream.Flush();
            map = new StreamWriter(mapName, false);
            imageStreams[0] = diskImage;
            imageStreams[1] = map;
            // AutoFlush writes the map file out after every WriteLine.
            map.AutoFlush = true;
        }
        else
        {
            imageStreams = (Object[])imap[ i.ToString()];
            diskImage = (BinaryWriter)imageStreams[0];
            map = (StreamWriter)imageStreams[1];
        }
        // A null blob writes nothing to either file, so its row has no map line.
        if (cursor.reader.IsDBNull(i) == false)
        {
            // The blob is copied in 100000-byte chunks; start is the read offset within the field.
            int max = 100000;
            byte[] buf = new byte[max];
            int read = 0;
            long retval;
            long dataLen = 0;
            // Remember where the blob is starting in the file. The map will have
            // the beginning address into the file and the length of the blob
            long mapStart = diskImage.BaseStream.Position;

            do
            {
                // Each GetBytes fills buf from position 0 (read stays 0) and returns the number of
                // bytes copied, and a short read ends the loop. A 250000-byte blob reads 100000,
                // 100000 and 50000; one of exactly 200000 bytes ends with a 0-byte read.
                retval = cursor.reader.GetBytes(i, start, buf, read, max);
                if (retval > 0)
                {
                    diskImage.Write(buf, 0, (int)retval);
                }

                dataLen += retval;
                start += retval;
            } while (retval == max);

            // At this point we're done with a blob - dump the start position and length
            map.WriteLine("{0},{1},{2}", row, mapStart, dataLen);
            buf = null;
        }
    }
    /// <param name="sql">The sql statement</param>
    /// <param name="output">Where to save the data or null for console</param>
    /// <returns>0 if negative, greater than 0 is the number of rows exported</returns>
    public int exportData(string sql, string output, string imagePrefix, Hashtable imap, ref int cols, ref int row)
    {
        StreamWriter writer = null;
        int intVal;
        string strVal;
        long bigVal;
        decimal decimalVal;
        bool quoted;

        // A non-null output file is created or overwritten. With null, rows are still read and
        // images exported, but no text is written.
        if (output != null)
        {
            writer = new StreamWriter(output);
        }

        try
        {
            this.connect();
            // A failed connection returns 0 with errorMsg set.
            if (!this.isConnected)
            {
                this.errorMsg = "Data Connection Failed";
                if (writer != null)
                {
                    writer.Close();
                }
                return 0;
            }
            DCDataSet cursor = this.openSequentialCursor(sql);

            if (cursor == null)
            {
                Logger.writeItem("exportData", "Option Sequential Cursor Failed");
                this.errorMsg = "Open Cursor Failed";
                if (writer != null)
                {
                    writer.Close();
                }
                return 0;
            }

            while (cursor.Read()) // http://msdn.microsoft.com/en-us/library/system.data.oledb.OleDbDataReader.aspx
            {
                // cols is updated from every row and passed back, and the caller uses it to know
                // how many image stream slots to close.
                cols = cursor.reader.FieldCount;
                for (int c = 0; c < cols; c++)
                {
                    // Numbers are written bare; text, Y/N flags, dates, Guids and fields that
                    // failed to read are wrapped in double quotes.
                    quoted = true;
                    if (c > 0 && writer != null)
                    {
                        writer.Write(",");
                    }
                    try
                    {
                        // The field's .NET type picks the reader. Integer kinds, decimal and
                        // floating types are written unquoted through ToString, so they follow the
                        // current culture's format.
                        if (cursor.reader.GetFieldType(c) == typeof(int))
                        {
                            intVal = cursor.GetInt32(c);
                            strVal = intVal.ToString();
                            quoted = false;
                        }
                        else if (cursor.reader.GetFieldType(c) == typeof(System.Byte))
                        {
                            intVal = cursor.GetTinyInt(c);
                            strVal = intVal.ToString();
                            quoted = false;
                        }
                        else if (cursor.reader.GetFieldType(c) == typeof(System.Int16))
                        {
                            intVal = cursor.GetSmallInt(c);
                            strVal = intVal.ToString();
                            quoted = false;
                        }
                        else if (cursor.reader.GetFieldType(c) == typeof(Int64))
                        {
                            bigVal = cursor.GetInt64(c);
                            strVal = bigVal.ToString();
                            quoted = false;
                        }
                        else if (cursor.reader.GetFieldType(c) == typeof(decimal))
                        {
                            decimalVal = cursor.GetDecimal(c);
                            strVal = decimalVal.ToString();
                            quoted = false;
                        }
                        else if (cursor.reader.GetFieldType(c) == typeof(double))
                        {
                            strVal = cursor.GetDouble(c).ToString();
                            quoted = false;
                        }
                        else if (cursor.reader.GetFieldType(c) == typeof(float))
                        {
                            strVal = cursor.GetFloat(c).ToString();
                            quoted = false;
                        }
                        else if (cursor.reader.GetFieldType(c) == typeof(bool))
                        {
                            // Booleans become Y or N and stay quoted.
                            strVal = (cursor.GetBooleanChar(c)) ? "Y" : "N";
                        }
                        else if (cursor.reader.GetFieldType(c) == typeof(System.DateTime))
                        {
                            strVal = cursor.GetDateString(c);
                        }
                        else if (cursor.reader.GetFieldType(c) == typeof(System.Byte[]))
                        {
                            strVal = "";
                            // A binary column leaves an empty quoted field in the CSV and goes to
                            // the image files through exportImage, with row as the map's row
                            // number.
                            this.exportImage(cursor, imap, row, c, imagePrefix);
                        }
                        else if (cursor.reader.GetFieldType(c) == typeof(System.Guid))
                        {
                            strVal = cursor.reader.GetGuid(c).ToString();
                        }
                        else
                        {
                            strVal = cursor.GetString(c);
                        }
                    }
                    catch (Exception)
                    {
                        strVal = ""; // Placeholder, Null or type we're not sure of
                    }
                    if (writer != null)
                    {
                        if (quoted)
                        {
                            writer.Write("\"{0}\"", strVal);
                        }
                        else
                        {
                            writer.Write(strVal);
                        }
                    }
                }
                if (writer != null)
                {
                    writer.WriteLine();
                    // The writer is flushed after every row, so the file grows as rows are read.
                    writer.Flush();
                }
                // row counts on from the value passed in, so the return value is that start plus
                // the rows read: a start of 5 with 3 rows gives 8.
                row++;
            }
            cursor.Close();
        }
        catch (Exception e)
        {
            // A query or cursor failure is kept in errorMsg and not thrown; the rows counted so
            // far are still returned.
            this.errorMsg = string.Format("Error exporting table '{0}'", e.Message);
        }
        if (writer != null)
        {
            writer.Close();
        }
        return row;
    }

    /// <summary>
    /// Export data from a query to output file. If output is null,
    /// print to standard out.
    /// </summary>
    /// <param name="sql">the select statement</param>
    /// <param name="output">file to write to, or null if console</param>
    /// <returns></returns>
        public int exportData(string sql, string output, string imagePrefix)
        {
            // A fresh map on each call makes this export start at row 0, so it creates its own
            // image files.
            Hashtable imageMap = new Hashtable();
            int count = 0;
            int cols = 0;

            errorMsg = "";
            Logger.writeItem("exportData", string.Format("Export Data To {0}\r\n{1}", output, sql));
            exportData(sql, output, imagePrefix, imageMap, ref cols, ref count);
            if (imageMap.Count > 0)
            {
                Logger.writeItem("exportData", string.Format("Closing {0} Image FIles ", imageMap.Count));
                // Now close all streams
                for (int c = 0; c < cols; c++)
                {
                    Object[] imageStreams = (Object[])imageMap[c.ToString()];
                    if (imageStreams != null)
                    {
                        BinaryWriter r = (BinaryWriter)imageStreams[0];
                        StreamWriter w = (StreamWriter)imageStreams[1];
                        r.Close();
                        w.Close();
                        imageStreams[0] = null;
                        imageStreams[1] = null;
                    }
                }
            }
            imageMap.Clear();
            return count;
        }

        /// <summary>
        /// Get schema for the tables. If this returns null then we need to
        /// get the driver specific info. Note that the restrictions are driver specific 
        /// and require debugging.
        /// </summary>
        /// <param name="table">the table we are interested in: Columns, Procedures, Tables, Views</param>
        /// <returns>the data table of info about the column or null if empty</returns>
        public DataTable getSchema(string table, string[] restrictions)
        {
            // Works on the shared conn, which stays open afterwards. For ODBC the restrictions are
            // not passed, so the full collection comes back.
            this.connect();
            DataTable rows = null;
            if (this.isODBC())
            {
                rows = conn.GetSchema(table);
            }
            else
            {
               rows = conn.GetSchema(table, restrictions);
            }
            return rows;
        }

        /// <summary>
        /// For this connection go out and get all the columns of the table, set the characteristics of the data object.
        /// </summary> 
        public void getTableSchema(DataTableProp dt)
        {
            DataColumn dc;
            DataTable schema = null;
            String name = dt.name;

            // Existing columns are discarded, so the list holds only what this read finds.
            if (dt.columns == null)
            {
                dt.init();
            }
            dt.columns.Clear();
            try
            {
                this.connect();
                // Names with spaces are quoted by connection type. Order Items becomes "Order
                // Items" for ODBC and [Order Items] for "SQL Server" or "MS Access"; other types
                // leave the name as it is.
                if (isODBC())
                {
                    // Handle case w/ Blanks in the name
                    if (name.Contains(" "))
                    {
                        name = string.Format("\"{0}\"", name);
                    }
                }
                else if (isSQLServer() || isAccess())
                {
                    // Handle case w/ Blanks in the name
                    if (name.Contains(" "))
                    {
                        name = string.Format("[{0}]", name);
                    }
                }
                DbCommand command = conn.CreateCommand();
                // The false condition matches no rows, and SchemaOnly fetches only column
                // metadata, so no data rows are read.
                command.CommandText = string.Format("Select * from {0} where 1=2", name);
                using (DbDataReader schemaReader = command.ExecuteReader(CommandBehavior.SchemaOnly))
                {
                    schema = schemaReader.GetSchemaTable();
                }
                if (schema != null)
                {
                    foreach (DataRow row in schema.Rows)
                    {
                        dc = new DataColumn();
                        dc.name = Convert.ToString(row[SchemaTableColumn.ColumnName]);
                        // The name is set first; if a later conversion fails, the remaining
                        // properties keep their defaults and the column is still added. Fields 5,
                        // 8 and 13 are read by position in the schema table, not by name.
                        try
                        {
                            dc.column_id = Convert.ToInt32(row[SchemaTableColumn.ColumnOrdinal]);
                            dc.max_length = Convert.ToInt32(row[SchemaTableColumn.ColumnSize]);
                            dc.precision = Convert.ToInt32(row[SchemaTableColumn.NumericPrecision]);
                            dc.scale = Convert.ToInt32(row[SchemaTableColumn.NumericScale]);
                            dc.type_name = Convert.ToString(row[5]);
                            dc.is_nullable = Convert.ToBoolean(row[8]);
                            dc.is_identity = Convert.ToBoolean(row[13]);
                            dc.setOLEDBNames();  // "OleDbType" and "OleDbBasicType" in lieu of the type_id setting
                        } catch (Exception) {}
                        dt.columns.Add(dc);
                    }
                }
            }
            catch (Exception x)
            {
                // Errors are only logged; dt.columns keeps the columns added before the failure.
                Logger.writeItem("DataConnection.getTableSchema", "Getting column names {0}", x.Message);
            }
        }

        public Byte[] getBlob(string sql)
        {
            Byte[] data = null;
            try
            {
                lock (transactionLock)
                {
                    // A new connection replaces conn for this call, and disConnect closes it
                    // afterwards.
                    conn = getConnection();
                    using (DbCommand cmdRecords = conn.CreateCommand())
                    {
                        cmdRecords.CommandText = sql;
                        using (DbDataReader reader = cmdRecords.ExecuteReader())
                        {
                            // Expects at least one row; only the first column of the first row is
                            // read.
                            reader.Read();
                            Byte[] output;

                            // GetBytes with a null buffer returns the field's total length, which
                            // sizes the array; the second call then copies the whole value from
                            // offset 0.
                            output = new Byte[reader.GetBytes(0, 0, null, 0, Int32.MaxValue)];
                            reader.GetBytes(0, 0, output, 0, output.Length);
                            data = output;
                        }
                    }
                    this.disConnect();
                }
            }
            catch (Exception e)
            {
                this.valid = false;
                this.errorMsg = string.Format(" Msg={0}\r\n{1}", e.Message, sql);
                Logger.defaultLog.write_item("SQL EX:", errorMsg);
                throw e;     // pass it along to a larger context
            }
            return data;
        }
        /// <summary>
        /// Executes a sql blob operation - must be an insert or update
        /// </summary>
        /// <param name="sql">the sql statement</param>
        /// <param name="blob">the data to write</param>
        /// <returns>true if succeeds</returns>
        public bool execSQLblob(string sql, Byte[] blob)
        {
            this.valid = true;
            try
            {
                lock (transactionLock)
                {
                    conn = getConnection();
                    DbCommand cmdRecords = conn.CreateCommand();
                    cmdRecords.CommandText = sql;
                    DbParameter parameter = cmdRecords.CreateParameter();
                    // For a "SQL Server" connType, the parameter gets the OLE DB VarBinary type
                    // when it is an OleDbParameter and otherwise infers its type from the byte
                    // array; all other types use the generic Binary DbType.
                    if (isSQLServer())
                    {
                        OleDbParameter p = parameter as OleDbParameter;
                        if (p != null)
                        {
                            p.OleDbType = OleDbType.VarBinary;
                        }
                    }
                    else
                    {
                        parameter.DbType = DbType.Binary;
                    }
                    // The name is a placeholder. The SQL is expected to hold one "?" marker for
                    // the blob, and OLE DB and ODBC bind that marker by position.
                    parameter.ParameterName = "dummyname_for_questionmark";
                    parameter.Value = blob;
                    // blob must be non-null; its length sets the parameter size.
                    parameter.Size = blob.Length;
                    cmdRecords.Parameters.Add(parameter);
                    cmdRecords.ExecuteNonQuery();
                    this.disConnect();
                }
            }
            catch (Exception e)
            {
                this.valid = false;
                this.errorMsg = string.Format(" Msg={0}\r\n{1}", e.Message, sql);
                Logger.defaultLog.write_item("SQL EX:", errorMsg);
                throw e;     // pass it along to a larger context
            }
            return valid;
        }

        /// <summary>
        /// Runs a procedure without parameters and discards any result.
        /// </summary>
        public bool execProcedure(string procName) 	
        {
            int rows = 0;
            return this.execProcedure(procName, null, false, ref rows);
        }

        /// <summary>
        /// Runs a procedure with the given parameters and discards any result.
        /// </summary>
        public bool execProcedure(string procName, List<DbParameter> parameters) 	
        {
            int rows = 0;
            return this.execProcedure(procName, parameters, false, ref rows);
        }

        /// <summary>
        /// Runs a procedure and puts the first column of its first row into id.
        /// </summary>
        public bool execProcedure(string procName, List<DbParameter> parameters, ref int id)
        {
            return this.execProcedure(procName, parameters, true, ref id);
        }

        public bool execProcedure(string procName, 
                                  List<DbParameter> parameters, 
                                  bool hasReturn, ref int id)
        {
            this.valid = true;
            try
            {
                lock (transactionLock)
                {
                    this.connect();
                    DbCommand cmdRecords = conn.CreateCommand();
                    // The command text is only the procedure name, because
                    // CommandType.StoredProcedure has the provider build the call.
                    cmdRecords.CommandType = CommandType.StoredProcedure;
                    cmdRecords.CommandText = procName;
                    if (parameters != null)
                    {
                        // Parameters are attached as given, so output parameters in the list hold
                        // their values after execution.
                        foreach (DbParameter parameter in parameters)
                        {
                            cmdRecords.Parameters.Add(parameter);
                        }
                    }
                    if (hasReturn)
                    {
                        // The scalar is unboxed as decimal before it is converted, so the
                        // procedure must return a decimal, such as a numeric identity; an int or
                        // null result throws. 42m gives id 42, and fractions are cut off.
                        id = (int)(decimal)cmdRecords.ExecuteScalar();
                    }
                    else
                    {
                        cmdRecords.ExecuteNonQuery();
                    }
                    cmdRecords.Dispose();
                    // conn is closed after each call; a failure is logged with the procedure name
                    // and rethrown.
                    this.disConnect();
                }
            }
            catch (Exception e)
            {
                this.valid = false;
                this.errorMsg = string.Format(" Msg={0}\r\n{1}", e.Message, procName);
                Logger.defaultLog.write_item("SQL EX:", errorMsg);
                throw e;     // pass it along to a larger context
            }
            return valid;
        }

        /// <summary>
        /// Runs a procedure and loads its first result set into a new DataTable; parameters may be
        /// null.
        /// </summary>
        public DataTable getDataTableFromProcedure(string procName, List<DbParameter> parameters = null)
        {
            DataTable dataTable = new DataTable();

            try
            {
                lock (transactionLock)
                {
                    this.connect();
                    DbCommand cmdRecords = conn.CreateCommand();
                    cmdRecords.CommandType = CommandType.StoredProcedure;
                    cmdRecords.CommandText = procName;
                    if (parameters != null)
                    {
                        foreach (DbParameter parameter in parameters)
                        {
                            cmdRecords.Parameters.Add(parameter);
                        }
                    }
                    // Load reads every row of the result before the connection is closed below.
                    dataTable.Load(cmdRecords.ExecuteReader());
                    cmdRecords.Dispose();
                    this.disConnect();
                }
            }
            catch (Exception e)
            {
                this.valid = false;
                this.errorMsg = string.Format(" Msg={0}\r\n{1}", e.Message, procName);
                Logger.defaultLog.write_item("SQL EX:", errorMsg);
                throw e;     // pass it along to a larger context
            }
            return dataTable;
        }

        /// <summary>
        /// Change text that may have single quote in them.
        /// </summary>
        /// <param name="text">a message to display</param>
        /// <returns>the modified string</returns>
        public string fixQuotes(string text)
        {
            // Doubles single quotes only and keeps double quotes, unlike RemoveQuotes, so it's
            // becomes it''s. text must be non-null.
            if (text.Contains("'") == false)
            {
                return text;
            }
            text = text.Replace("'", "''");
            return text;
        }

    } // End class DataConnection
}// End namespace
