using System;
using System.Windows.Forms;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using MeldaraUtil;

namespace MELDARA.Common
{
    /// <summary>
    /// Generic data definition used to build schema to fit 3 database
    /// designs: SQL Server, Microsft Access, and OleDb.
    /// </summary>
    public class DataTableProp
    {
        public Database db;
        // sys.tables
        public string name;
        public DateTime created;
        public DateTime create_date;
        public DateTime modify_date;
        public int object_id;
        public int principal_id;
        public int schema_id;
        public int parent_object_id;
        public string type_desc;
        public string type;
        public int flags;
        public string identityName;
        public string schemaName;
        public int identityIdx;
        public List<DataColumn> columns;  // containing "Columns"

        /// <summary>
        /// Must run before any other method, since they all iterate the column list.
        /// </summary>
        public void init()
        {
            columns = new List<DataColumn>();
        }

        /// <summary>
        /// Figure out which field is the primary key and store it as a property.
        /// </summary>
        /// <returns>index of first ID field</returns>
        public int setIDField()
        {
            int index = 0;
            identityIdx = -1; // index of first identity field
            int firstintIdx = -1; // Column w/ the least index which is an int

            // Stops at the first identity column, so firstintIdx only records int columns that
            // come before it.
            foreach (DataColumn col in columns)
            {
                if (col.is_identity)
                {
                    // identityName is set only when a real identity column exists; the int
                    // fallback below leaves it unchanged.
                    identityName = col.codename;
                    identityIdx = index;
                    break;
                }
                if (col.basicType == 7 && firstintIdx < 0) // int32
                {
                    firstintIdx = index;
                }
                index++;
            }
            // If this is an ODBC link, then we do not have access to the identity property
            // so we make the first column an integer id.
            if (identityIdx < 0) identityIdx = firstintIdx;
            // Example: columns (string, int, int) with no identity return 1. If there is no
            // identity and no int column, the result is -1.
            return identityIdx; // identityIdx might be 0 if first column is the ID
        }

        /// <summary>
        /// Get a SQL create table statement.
        /// </summary>
        /// <returns>the SQL statement to create the table</returns>
        public string sqlCreate()
        {
            string parent = this.name;

            // The table name is schema-qualified only when schemaName is non-empty.
            if (this.schemaName != null && this.schemaName.Length > 0)
            {
                parent = string.Format("{0}.{1}", this.schemaName, this.name);
            }
            // Get SQL from each column
            StringBuilder buf = new StringBuilder();
            buf.AppendFormat("Create table {0} (\r\n", parent);
            int count = 0;
            string line;
            foreach (DataColumn col in columns)
            {
                // sqlType supplies the whole column definition, not just the type name.
                line = col.sqlType;
                buf.AppendFormat("   {0}", line);
                // Puts a comma after every column except the last, so three columns get two
                // commas. An empty list gives a body with no columns.
                if (++count < columns.Count)
                {
                    buf.Append(",");
                }
                buf.Append("\r\n");
            }
            buf.AppendFormat(" )\r\n");
            return buf.ToString();
        }

        /// <summary>
        /// Determine if a table has image data.
        /// </summary>
        /// <returns>true if table has images</returns>
        public bool hasImages()
        {
            foreach (DataColumn col in columns)
            {
                if (col.isImage()) return true;
            }
            return false;
        }
        /// <summary>
        /// Generate a select statement to export table,
        /// but image database fields in this case are represented by
        /// a place holder ''. sqlSelect does a true SQL image select.
        /// </summary>
        /// <returns>the select statement with image placeholders</returns>
        public string sqlSelectWithImagePlaceholders()
        {
            StringBuilder buff = new StringBuilder();
            buff.Append("select ");
            int i = 0;
            foreach (DataColumn col in columns)
            {
                // Puts a comma before every column except the first.
                if (++i > 1)
                {
                    buff.Append(",");
                }
                if (col.isImage())
                {
                    // An empty-string literal keeps the column count and order identical to
                    // sqlSelect while skipping the image bytes.
                    buff.Append("''");
                }
                else
                {
                    // Brackets allow names with spaces or reserved words.
                    buff.AppendFormat("[{0}]", col.name);
                }
            }
            // Uses the same schema rule as sqlCreate, but with bracketed parts.
            if (this.schemaName != null && this.schemaName.Length > 0)
            {
                buff.AppendFormat(" from [{0}].[{1}]", this.schemaName, name);
            }
            else
            {
                buff.AppendFormat(" from [{0}]", name);
            }
            return buff.ToString();
        }

        /// <summary>
        /// Generate a workable select statement.
        /// </summary>
        /// <returns>the select statement with enclosed field names</returns>
        public string sqlSelect()
        {
            StringBuilder buff = new StringBuilder();
            buff.Append("select ");
            int i = 0;
            foreach (DataColumn col in columns)
            {
                if (++i > 1)
                {
                    buff.Append(",");
                }
                buff.AppendFormat("[{0}]", col.name);
            }
            if (this.schemaName != null && this.schemaName.Length > 0)
            {
                buff.AppendFormat(" from [{0}].[{1}]", this.schemaName, name);
            }
            else
            {
                buff.AppendFormat(" from [{0}]", name);
            }
            return buff.ToString();
        }

    }
}
