/*
 * Reads catalog information through a DataConnection. Table lists and column details come from SQL
 * Server system views, or from the provider's schema collections for Access and ODBC connections.
 * getTables rebuilds the tables list, hasTable loads it on first use, and getColumns fills one
 * DataTableProp's columns and has each DataColumn derive its type names. The dc field must be set
 * before these calls, and the is-checks return false while it is null. Static helpers list SQL
 * Server instances on the network, the databases on a server or connection, and ODBC data source
 * names through odbc32 calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Data;
using System.Runtime.InteropServices;

namespace MELDARA.Common
{
    public class Database
    {
        #region odbc dll

        /// <summary>
        /// These public overloads take the environment handle as an int; EnumerateODBC uses the
        /// private IntPtr pair below.
        /// </summary>
        [DllImport("odbc32.dll")]
        public static extern int SQLDataSources(
            int EnvHandle,
            int Direction,
            // This should be StringBuilder
            System.Text.StringBuilder ServerName,
            int ServerNameBufferLenIn,
            ref int ServerNameBufferLenOut,
            System.Text.StringBuilder Driver,
            int DriverBufferLenIn, ref int DriverBufferLenOut);

        [DllImport("odbc32.dll")]
        public static extern int SQLAllocEnv(ref int EnvHandle);

        [DllImport("odbc32.dll")]
        private static extern int SQLAllocEnv(ref IntPtr EnvHandle);

        [DllImport("odbc32.dll")]
        private static extern int SQLDataSources(
            IntPtr EnvHandle,
            int Direction,
            System.Text.StringBuilder ServerName,
            int ServerNameBufferLenIn,
            ref int ServerNameBufferLenOut,
            System.Text.StringBuilder Driver,
            int DriverBufferLenIn, ref int DriverBufferLenOut);

        #endregion

        //The following elements are used for the database table fetches
        public DataConnection dc;
        //And the class needs to know the database name
        public string name;

        /// <summary>
        /// These fields follow sys.databases. EnumerateDatabases fills name through
        /// compatibility_level, and the rest keep their defaults.
        /// </summary>
        public int database_id;
        public int source_database_id;
        public byte[] owner_sid;
        public DateTime create_date;
        public int compatibility_level;
        public string collation_name;
        public int user_access;
        public string user_access_dec;
        public int is_read_only;
        public string stat_desc;

        //Associated tables for this database
        public List<DataTableProp> tables;

        //Call this to initialize the generation of the associated table even 
        public void init()
        {
            // Replaces the list with an empty one, dropping any tables already loaded.
            tables = new List<DataTableProp>();
        }

        //See if this database class has this table
        public bool hasTable(string tableName)
        {
            bool retVal = false;

            // The first call with no list loads it. A load that finds nothing or fails leaves the
            // list empty and the result false. Names are compared ignoring case, and the first
            // match ends the loop.
            if (tables == null) getTables();       //create the table list

            if (tables != null)
            {
                foreach (DataTableProp dt in tables)
                {
                    if (dt.name.Equals(tableName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        retVal = true;
                        break;
                    }
                }
            }
            return retVal;

        }//end function
        /// <summary>
        /// Each call starts from an empty list and then fills it by connection kind. With no dc, or
        /// an unrecognised kind, the list stays empty.
        /// </summary>
        public void getTables()
        {
            //check for new elements for this
            if (tables == null)
            {
                init();
            }
            else
            {
                //clear the old stuff out of the elements so we can build it again
                tables.Clear();
            }

            StringBuilder sb = new StringBuilder();
            if (isSQLServer())
            {
                // The select order must match the reader indexes below; schema_name(schema_id) at
                // index 9 supplies schemaName.
                sb.Append("Select name, object_id, principal_id, schema_id, parent_object_id, type, type_desc, create_date,modify_date,schema_name(schema_id) ");
                sb.Append("from sys.tables order by name");
                // A failure while opening or reading ends the load silently and keeps the rows
                // added before it.
                try
                {
                    //Open the database
                    DCDataSet ds = dc.openCursor(sb.ToString());
                    while (ds.Read())
                    {
                        DataTableProp table = new DataTableProp();
                        //fill in all the elements
                        table.name = ds.GetString(0);
                        table.object_id = ds.GetInt32(1);
                        table.principal_id = ds.GetInt32(2);
                        table.schema_id = ds.GetInt32(3);
                        table.parent_object_id = ds.GetInt32(4);
                        table.type = ds.GetString(5);
                        table.type_desc = ds.GetString(6);
                        table.create_date = ds.GetDateTime(7);
                        table.modify_date = ds.GetDateTime(8);
                        table.schemaName = ds.GetString(9);
                        tables.Add(table);
                    }
                }
                catch (Exception)
                {
                }
            }
            else if (isAccess())
            {
                // Access and ODBC connections both read the provider's tables schema restricted to
                // TABLE entries.
                getDBSchema();
            }
            else if (isODBC())
            {//try this for Ingress
                getDBSchema();
            }
        }//end of getTables

        public void getColumns(DataTableProp dt)
        {

            if (dt.columns == null)
            {
                dt.columns = new List<DataColumn>();
            }
            else
            {
                //clear the columns out
                dt.columns.Clear();
            }

            StringBuilder sb = new StringBuilder();
            if (isSQLServer())
            {
                sb.Append("select name,column_id, system_type_id, user_type_id,max_length, precision,scale, collation_name, is_nullable, is_ansi_padded,");
                sb.Append("is_rowguidCol, is_identity,is_computed, is_filestream, is_replicated, is_non_sql_subscribed, is_merge_published,");
                sb.Append("is_dts_replicated, is_xml_document, xml_collection_id, default_object_id, rule_object_id ");
                // The lookup is by dt.object_id, so the table must come from the SQL Server branch
                // of getTables. Unlike that branch, errors here are not caught and reach the
                // caller.
                sb.AppendFormat("from sys.columns where object_id = (select object_id from sys.tables where object_id = {0})", dt.object_id);
                DCDataSet ds = dc.openCursor(sb.ToString());
                while (ds.Read())
                {
                    DataColumn column = new DataColumn();
                    column.name = ds.GetString(0);
                    column.column_id = ds.GetInt32(1);
                    // Each getter follows the sys.columns type: tinyint for system_type_id,
                    // precision and scale, smallint for max_length, and bit for the flags.
                    column.system_type_id = ds.GetTinyInt(2);
                    column.user_type_id = ds.GetInt32(3);
                    column.max_length = ds.GetSmallInt(4);
                    column.precision = ds.GetTinyInt(5);
                    column.scale = ds.GetTinyInt(6);
                    column.collation_name = ds.GetString(7);
                    column.is_nullable = ds.GetBit(8);
                    column.is_ansi_padded = ds.GetBit(9);
                    column.is_rowguidCol = ds.GetBit(10);
                    column.is_identity = ds.GetBit(11);
                    column.is_computed = ds.GetBit(12);
                    column.is_filestream = ds.GetBit(13);
                    column.is_replicated = ds.GetBit(14);
                    column.is_non_sql_subscribed = ds.GetBit(15);
                    column.is_merge_published = ds.GetBit(16);
                    column.is_dts_replicated = ds.GetBit(17);
                    column.is_xml_document = ds.GetBit(18);
                    column.xml_collection_id = ds.GetInt32(19);
                    column.default_object_id = ds.GetInt32(20);
                    column.rule_object_id = ds.GetInt32(21);
                    // This runs after every field is filled, since it reads the name, type id,
                    // length, precision, scale and flags.
                    column.setSQLServerNames();
                    dt.columns.Add(column);
                }
            }

            // This is a separate check rather than an else; for Access and ODBC the connection
            // fills the columns itself.
            if (isAccess() || isODBC())
            {
                getTableSchema(dt);
            }
        }//end getColumns

        //is this a sqlserver connzction
        public bool isSQLServer()
        {
            // A null dc gives false here, as in isAccess and isODBC, instead of an exception.
            if (dc != null && dc.isSQLServer())
            {
                return true;
            }
            return false;
        }

        public bool isAccess()
        {
            if (dc != null && dc.isAccess())
            {
                return true;
            }
            return false;
        }

        public bool isODBC()
        {
            if (dc != null && dc.isODBC())
            {
                return true;
            }
            return false;
        }



        //access databases have columns
        public void getTableSchema(DataTableProp dt)
        {
            dc.getTableSchema(dt);
        }
        //Load the database tables
        public void getDBSchema()
        {
            // The four restrictions follow the tables schema collection order of catalog, schema,
            // table name and type, so only the type is restricted. The instance list is passed in,
            // so getTables() must have created or cleared it first.
            String[] restrict = { null, null, null, "TABLE" };
            getTables(tables, restrict);
        }

        //fill in the database objects with tables info
        public void getTables(List<DataTableProp> tables, string[] restrictions)
        {


            //Get Tables associated with the database
            DataTableReader dt = dc.getSchema("tables", restrictions).CreateDataReader();
            while (dt.Read())
            {
                // Column 2 of each schema row is read as the table name.
                DataTableProp tp = new DataTableProp();

                if (!dt.IsDBNull(0))
                    dt.GetString(0);

                //fill in the all the types
                tp.name = dt.GetString(2);

                try
                {
                    // The field-count checks allow for providers that return fewer schema columns.
                    // Any read error is logged, and the table is still added with its name.
                    if (dt.FieldCount > 5 && !dt.IsDBNull(6))
                        tp.object_id = dt.GetInt32(6);
                    if (dt.FieldCount > 6 && !dt.IsDBNull(7))
                        tp.create_date = dt.GetDateTime(7);
                }
                catch (Exception e)
                {
                    Logger.writeItem("DataConnetion.getTables", String.Format("Error reading schema {0}", e.Message));
                }
                tables.Add(tp);
            }
        }//end getTables

        //things like datasources
        public static List<string> EnumerateServers()
        {
            DataTable dataTable =
        SqlDataSourceEnumerator.Instance.GetDataSources();

            // Returns null, not an empty list, when the network browse finds no instances, so
            // callers must test for null.
            if (dataTable == null || dataTable.Rows.Count < 1)
                return null;

            List<string> availableSqlServers = new List<string>();

            foreach (DataRow row in dataTable.Rows)
            {
                string servername = row["ServerName"].ToString();
                string instanceName = row["InstanceName"].ToString();
                string source;
                // A default instance is listed by server name alone and a named one as
                // server\instance, for example DB1\SQLEXPRESS.
                if (string.IsNullOrEmpty(instanceName))
                    source = servername;
                else
                    source = string.Format("{0}{1}{2}", servername, '\\', instanceName);
                availableSqlServers.Add(source);
            }
            return availableSqlServers;
        }

        //enumerate the databases contained in this data source
        public static List<Database> EnumerateDatabases(DataConnection dc)
        {
            StringBuilder sb = new StringBuilder();


            List<Database> dbs = new List<Database>();
            // Only SQL Server connections are queried; any other kind returns an empty list. Each
            // Database shares the given dc, so its tables can be loaded later.
            if (dc.isSQLServer())
            {
                sb.Append("Select name, database_id, source_database_id, owner_sid, create_date, compatibility_level");
                sb.Append(" from sys.databases");
                DCDataSet ds = dc.openCursor(sb.ToString());
                while (ds.Read())
                {
                    Database db = new Database();
                    db.name = ds.GetString(0);
                    db.database_id = ds.GetInt32(1);
                    db.source_database_id = ds.GetInt32(2);
                    db.owner_sid = ds.GetVarBinary(3);
                    db.create_date = ds.GetDateTime(4);
                    db.compatibility_level = ds.GetTinyInt(5);
                    db.dc = dc;
                    dbs.Add(db);
                }
            }
            return dbs;
        }

        public static List<string> EnumerateDatabases(string connectionString)
        {
            try
            {
                // Any failure, such as a bad connection string or an unreachable server, returns
                // null, as does an empty result. Otherwise each name comes from the database_name
                // column of the Databases schema collection.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    DataTable dataTable = connection.GetSchema("Databases");
                    connection.Close();

                    if (dataTable == null || dataTable.Rows.Count < 1)
                        return null;

                    List<string> availableDatabases = new List<string>();

                    foreach (DataRow row in dataTable.Rows)
                    {
                        availableDatabases.Add(row["database_name"].ToString());
                    }
                    return availableDatabases;
                }
            }
            catch
            {
                return null;
            }
        }

        public static List<string> EnumerateODBC()
        {
            const int SQL_ERROR = -1;
            const int SQL_SUCCESS = 0;
            const int SQL_FETCH_NEXT = 1;
            const int SQL_FETCH_FIRST = 32;
            const int MAX_DSN_LENGTH = 1023;

            List<string> odbcServers = new List<string>();
            int retcode;
            IntPtr henv = IntPtr.Zero;

            /*      * Allocate an environment handle       */
            if (SQLAllocEnv(ref henv) != SQL_ERROR)
            {
                // Each buffer holds MAX_DSN_LENGTH + 1 = 1024 characters, and its capacity is
                // passed as the buffer length.
                StringBuilder dsn = new StringBuilder(MAX_DSN_LENGTH + 1);
                StringBuilder desc = new StringBuilder(MAX_DSN_LENGTH + 1);
                Int32 dsn_ret = 0;
                Int32 desc_ret = 0;
                // Listing runs only when allocation does not return SQL_ERROR. This call starts
                // the list, and each later call fetches the next entry until the return code is no
                // longer SQL_SUCCESS, either at the end of the list or on an error.
                retcode = SQLDataSources(henv, SQL_FETCH_FIRST, dsn,
                          dsn.Capacity, ref dsn_ret,
                          desc, desc.Capacity, ref desc_ret);

                while (retcode == SQL_SUCCESS)
                {
                    // Each entry joins the data source name and its description with a semicolon,
                    // for example "Sales;SQL Server".
                    odbcServers.Add(dsn.ToString() + ";" + desc.ToString());
                    retcode = SQLDataSources(henv, SQL_FETCH_NEXT, dsn,
                         dsn.Capacity, ref dsn_ret,
                         desc, desc.Capacity, ref desc_ret);
                }
            }
            // The list is empty when allocation fails or no sources exist.
            return odbcServers;

        }
    }
}
