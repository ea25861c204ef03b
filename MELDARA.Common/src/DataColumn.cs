/*
 * Describes one table column with the fields of a SQL Server sys.columns row and derives
 * code-generation text from them: C# and Java field declarations with initial values, a SQL column
 * definition, a display label, the name of a data-reader getter and an insert placeholder. Either
 * setSQLServerNames, keyed on user_type_id, or setOLEDBNames, keyed on a .NET type name in
 * type_name, must run first. Both set basicType, call setBasicTypes (which calls setCodeName) and
 * then format sqlType. getDBGetName, getInsertParameterString and isBasicType read basicType, and
 * getDBGetName also reads the finished sqlType.
 */
using System;

namespace MELDARA.Common
{
    public class DataColumn
    {
        /// <summary>
        /// Fields through rule_object_id hold the sys.columns values that Database.getColumns fills
        /// in query order. type_name is not in that query; setOLEDBNames reads it, and so does the
        /// default case of setSQLServerNames.
        /// </summary>
        public string name;
        public string type_name;
        public int column_id;
        public int system_type_id;
        public int user_type_id;
        public int max_length;
        public int precision;
        public int scale;
        public string collation_name;
        public Boolean is_nullable;
        public Boolean is_ansi_padded;
        public Boolean is_rowguidCol;
        public Boolean is_identity;
        public Boolean is_computed;
        public Boolean is_filestream;
        public Boolean is_replicated;
        public Boolean is_non_sql_subscribed;
        public Boolean is_merge_published;
        public Boolean is_dts_replicated;
        public Boolean is_xml_document;
        public int xml_collection_id;
        public int default_object_id;
        public int rule_object_id;

        //Derivative values
        public string displayType;
        /// <summary>
        /// After either naming method, csharpType and javaType hold a declaration of the form "type
        /// codename", with a trailing semicolon on the SQL Server path, while csharpVarType keeps
        /// the bare type.
        /// </summary>
        public string csharpType;
        public string csharpVarType;
        public string javaType;
        public string sqlType;
        public string codename;
        public string csharpVarInit;
        public string javaVarInit;
        /// <summary>
        /// The user_type_id that setSQLServerNames maps to image; isImage also tests it.
        /// </summary>
        public const int FT_IMAGE = 34;

        /// <summary>
        /// Values for basicType. DC_COMPLEX is the starting value in both naming methods and stays
        /// for types with no simple code type, such as binary data; setBasicTypes has no case for
        /// it.
        /// </summary>
        public const int DC_STRING = 0;
        public const int DC_INT = 1;
        public const int DC_DOUBLE = 2;
        public const int DC_DATETIME = 3;
        public const int DC_LONG = 4;
        public const int DC_CHAR = 5;
        public const int DC_COMPLEX = 6; //Some variable size element which isn't defined as a normal element
        public const int DC_GUID = 7;
        public const int DC_BOOL = 8;

        public int basicType;

        public bool isPrimary()
        {
            // Only the identity and ROWGUIDCOL flags are consulted here.
            if (is_rowguidCol || is_identity) return true;
            return false;
        }
        public bool isImage()
        {
            if (sqlType.Equals("image") || user_type_id == FT_IMAGE) return true;
            return false;
        }

        public void setSQLServerNames()
        {
            // Every derived string is reset first, so a second call doesn't keep values from an
            // earlier type.
            string nullstring = "";
            javaVarInit = ""; csharpVarInit = ""; codename = "";
            javaType = ""; csharpType = ""; sqlType = "";
            // Cases that don't set basicType, such as image and the binary types, keep DC_COMPLEX.
            basicType = DataColumn.DC_COMPLEX;

            if (is_nullable)
            {
                nullstring = "null";
            }
            else
            {
                nullstring = "not null";
            }
            //Per the mssql user_type_id table, set the type descriptors
            switch (user_type_id)
            {
                // Most cases set only sqlType and basicType and let setBasicTypes supply the code
                // types. The binary cases set byte[] here because their basicType stays
                // DC_COMPLEX.
                case FT_IMAGE:
                    sqlType = "image";
                    javaType = csharpType = "byte[]";
                    break;
                case 35:
                    sqlType = "text";
                    javaType = csharpType = "string";
                    basicType = DataColumn.DC_STRING;
                    break;
                case 36:
                    sqlType = "uniqueidentifier";
                    basicType = DataColumn.DC_GUID;
                    break;
                case 48:
                    sqlType = "tinyint";
                    basicType = DataColumn.DC_INT;
                    break;
                case 52:
                    sqlType = "smallint";
                    basicType = DataColumn.DC_INT;
                    break;
                case 56:
                    sqlType = "int";
                    basicType = DataColumn.DC_INT;
                    break;
                case 59:
                    sqlType = "real";
                    basicType = DataColumn.DC_DOUBLE;
                    break;
                case 60:
                    basicType = DataColumn.DC_DOUBLE;
                    sqlType = "money";
                    break;
                // This case sets no sqlType, so the empty-type fallback below uses csharpType: a
                // nullable column Created becomes "[Created] [DateTime] null".
                case 61:
                    basicType = DataColumn.DC_DATETIME;
                    break;
                case 62:
                    sqlType = "float";
                    basicType = DataColumn.DC_DOUBLE;
                    break;
                case 98:
                    sqlType = "bin?";
                    javaType = csharpType = "byte[]";
                    break;
                case 104:
                    sqlType = "bit";
                    csharpType = "bool";
                    javaType = "boolean";
                    csharpVarInit = javaVarInit = "false";
                    basicType = DataColumn.DC_BOOL;
                    break;
                case 106:
                    // Bracketed sqlType values get the column name in front without further brackets.
                    sqlType = string.Format("[decimal]({0},{1})", precision, scale);
                    // In code, decimal maps to double. Precision and scale appear only in the SQL
                    // text, for example [decimal](10,2).
                    javaType = csharpType = "double";
                    csharpVarInit = javaVarInit = "0.0";
                    basicType = DataColumn.DC_DOUBLE;
                    break;
                case 108:
                    sqlType = string.Format("[numeric]({0},{1})", precision, scale);
                    javaType = csharpType = "double";
                    csharpVarInit = javaVarInit = "0.0";
                    basicType = DataColumn.DC_DOUBLE;
                    break;
                case 127:
                    sqlType = "bigint";
                    basicType = DataColumn.DC_LONG;
                    break;
                case 165:
                    sqlType = "varbin";
                    javaType = csharpType = "byte[]";
                    break;
                case 167:
                    // sys.columns reports -1 for varchar(max), so any non-positive length becomes
                    // (max).
                    if (max_length <= 0)
                        sqlType = "[varchar](max)";
                    else
                        sqlType = string.Format("[varchar]({0})", max_length);
                    basicType = DataColumn.DC_STRING;
                    break;
                case 173:
                    sqlType = string.Format("[binary]({0})", max_length);
                    javaType = csharpType = "byte[]";
                    basicType = DataColumn.DC_COMPLEX;
                    break;
                case 175:
                    sqlType = string.Format("[char]({0})", max_length);
                    basicType = DataColumn.DC_CHAR;
                    break;
                case 231:
                    // max_length counts bytes and nvarchar uses two per character, so 100 gives
                    // [nvarchar](50).
                    if (max_length <= 0)
                        sqlType = "[nvarchar](max)";
                    else
                        sqlType = string.Format("[nvarchar]({0})", (max_length / 2).ToString());
                    basicType = DataColumn.DC_STRING;
                    break;
                case 239:
                    // This uses the same byte-to-character halving as nvarchar, so 20 gives
                    // [nchar](10).
                    int l = max_length / 2;
                    sqlType = string.Format("[nchar]({0})", l.ToString());
                    basicType = DataColumn.DC_STRING;
                    break;
                case 256:
                    sqlType = string.Format("[varchar256]({0})", max_length);
                    basicType = DataColumn.DC_STRING;
                    break;
                case 257:
                    sqlType = string.Format("PRMDate(dateTime)", max_length);
                    basicType = DataColumn.DC_DATETIME;
                    break;
                default:
                    // Unknown types fall back to type_name when user_type_id is 0 and otherwise to
                    // the number as text. In both cases they are handled as strings.
                    if (user_type_id == 0)
                        sqlType = type_name;
                    else
                        sqlType = user_type_id.ToString();
                    basicType = DataColumn.DC_STRING;
                    break;
            }//end of switch

            // setBasicTypes overwrites csharpType and javaType for every basicType except
            // DC_COMPLEX, where the byte[] set above, or the empty string, remains.
            setBasicTypes();
            //if sql type is empty, set it to the csharptype
            if (sqlType.Length == 0)
                sqlType = csharpType;
            // Example: a non-nullable int column Qty gives "Qty (int,not null)".
            displayType = string.Format("{0} ({1},{2})", name, sqlType, nullstring);
            // This is taken before the codename is appended, so it holds only the type, such as
            // int.
            csharpVarType = csharpType;

            // Qty with int becomes "int qty;".
            csharpType = string.Format("{0} {1};", csharpType, codename);
            javaType = string.Format("{0} {1};", javaType, codename);

            // Unbracketed types become "[name] [type]". Bracketed ones, such as decimal and
            // nvarchar, become "[name] type".
            if (!sqlType.Contains("["))
            {
                sqlType = string.Format("[{0}] [{1}]", name, sqlType);
            }
            else
            {
                sqlType = string.Format("[{0}] {1}", name, sqlType);
            }
            // An identity int column Id ends as "[Id] [int] IDENTITY(1,1)  not null", with two
            // spaces before the null clause.
            if (is_identity)
            {
                sqlType = string.Format("{0} IDENTITY(1,1) ", sqlType);//We will use the numbers supplied by sqlserver
            }
            sqlType = string.Format("{0} {1}", sqlType, nullstring);
        }//end function

        //Generate a codename for this field
        public void setCodeName()
        {
            char acc;
            // codename is built by lowercasing only the first character and dropping spaces and
            // the listed punctuation; hyphens and underscores are kept. "Unit Price" gives
            // "unitPrice", and "2nd Qty" gives "p2ndQty" because a leading digit gets a p in
            // front. A name that is empty, or made only of dropped characters, leaves s empty, and
            // the s[0] check then throws.
            string s = "";
            string lower = name.ToLower();
            for (int i = 0; i < name.Length; i++)
            {
                //Get the character (need to make first char lower case)
                acc = name[i];
                if (i == 0) acc = lower[i];

                if (!" ~!@#$%^&*()+{}[]:;'\".,/?\\|=".Contains(acc.ToString()))
                    s = s + acc.ToString();
            }

            if ("0123456789".Contains(s[0].ToString()))
                s = "p" + s;
            codename = s;
        }
        //Get the corresponding DB get function
        public string getDBGetName()
        {
            // GetString is the default, so DC_COMPLEX and any basicType without a case use it.
            string retVal = "GetString";
            switch (basicType)
            {
                case DataColumn.DC_CHAR:
                    // char(n) columns are padded to n, so any length above zero selects the
                    // trimming getter.
                    if (max_length > 0)
                    {
                        retVal = "GetStringTrimmed";//We need the padding removed from these fields
                    }
                    else
                    {
                        retVal = "GetString";
                    }
                    break;
                case DataColumn.DC_BOOL:
                    retVal = "GetBit";
                    break;
                case DataColumn.DC_STRING:
                    retVal = "GetStringTrimmed";
                    break;
                case DataColumn.DC_DATETIME:
                    retVal = "GetDateTime";
                    break;
                case DataColumn.DC_INT:
                    retVal = "GetInt32";
                    // These checks read the finished sqlType, such as "[Qty] [tinyint] not null",
                    // so a naming method must have run first. smallint is checked after tinyint.
                    if (sqlType.ToLower().Contains("tinyint")) retVal = "GetTinyInt";
                    if (sqlType.ToLower().Contains("smallint")) retVal = "GetSmallInt";
                    break;
                case DataColumn.DC_DOUBLE:
                    retVal = "GetDouble";
                    // money and decimal use GetNumber, while numeric, real and float stay on
                    // GetDouble.
                    if (sqlType.ToLower().Contains("money") || sqlType.ToLower().Contains("decimal")) retVal = "GetNumber";
                    break;
                case DataColumn.DC_LONG:
                    retVal = "GetInt64";
                    break;
                case DataColumn.DC_GUID:
                    retVal = "GetGuid";
                    break;
            }//end switch

            return retVal;
        }//end getDBGetName

        //Sets the variant types from basic types
        public void setBasicTypes()
        {
            //gen a codename for this
            setCodeName();
            // Each case sets the C# and Java type and the literal used to initialise a variable of
            // it. DC_COMPLEX has no case and keeps whatever the caller set.
            switch (basicType)
            {
                case DataColumn.DC_CHAR:
                    // A char column longer than one character becomes string; char(1) or shorter
                    // becomes char, initialised to '\0'.
                    if (max_length > 1)
                    {
                        javaType = csharpType = "string";
                        csharpVarInit = javaVarInit = "\"\"";
                    }
                    else
                    {
                        javaType = csharpType = "char";
                        csharpVarInit = javaVarInit = "'\\0'";
                    }
                    break;
                case DataColumn.DC_BOOL:
                    csharpType = "bool";
                    javaType = "boolean";
                    csharpVarInit = javaVarInit = "false";
                    break;
                case DataColumn.DC_STRING:
                    javaType = csharpType = "string";
                    csharpVarInit = javaVarInit = "\"\"";
                    break;
                case DataColumn.DC_LONG:
                    javaType = csharpType = "long";
                    csharpVarInit = javaVarInit = "0";
                    break;
                case DataColumn.DC_DOUBLE:
                    javaType = csharpType = "double";
                    csharpVarInit = javaVarInit = "0.0";
                    break;
                case DataColumn.DC_INT:
                    javaType = csharpType = "int";
                    csharpVarInit = javaVarInit = "0";
                    break;
                case DataColumn.DC_DATETIME:
                    javaType = csharpType = "DateTime";
                    csharpVarInit = javaVarInit = "DateTime.MinValue";
                    break;
                case DataColumn.DC_GUID:
                    javaType = csharpType = "Guid";
                    csharpVarInit = javaVarInit = "new Guid()";
                    break;

            }//end switch
            csharpVarType = csharpType;
        }//end of setBasicTypes

        /// <summary>
        /// This is the OLE DB counterpart of setSQLServerNames, keyed on the .NET type name in
        /// type_name instead of user_type_id. It leaves codename to setBasicTypes.
        /// </summary>
        public void setOLEDBNames()
        {
            string nullstring = "";
            javaVarInit = ""; csharpVarInit = ""; csharpType = ""; javaType = ""; sqlType = "";
            basicType = DataColumn.DC_COMPLEX;


            if (is_nullable)
            {
                nullstring = "null";
            }
            else
            {
                nullstring = "not null";
            }
            //parse the C# type to create the basic sql type
            switch (type_name)
            {
                case "System.Int32":
                    basicType = DataColumn.DC_INT;
                    break;
                case "System.Int16":
                    basicType = DataColumn.DC_INT;
                    break;
                case "System.int":
                    basicType = DataColumn.DC_INT;
                    break;
                case "System.bool":
                    basicType = DataColumn.DC_BOOL;
                    break;
                case "System.Boolean":
                    basicType = DataColumn.DC_BOOL;
                    break;
                case "System.String":
                    basicType = DataColumn.DC_STRING;
                    // Strings shorter than 255 become nchar(n) and longer ones varchar(n), so 50
                    // gives "nchar(50)".
                    if (max_length < 255)
                        sqlType = string.Format ("nchar({0})",max_length);
                    else
                        sqlType = string.Format("varchar({0})", max_length);
                    break;
                case "System.DateTime":
                    basicType = DataColumn.DC_DATETIME;
                    break;
                case "System.Double":
                    basicType = DataColumn.DC_DOUBLE;
                    break;
                case "System.Single":
                    basicType = DataColumn.DC_DOUBLE;
                    break;
                case "System.Float":
                    sqlType = string.Format("double");
                    basicType = DataColumn.DC_DOUBLE;
                    break;

                case "System.Guid":
                    basicType = DataColumn.DC_GUID;
                    break;
                // Unmatched names keep DC_COMPLEX and use type_name as the SQL type, so csharpType
                // and javaType stay empty.
                default:
                    sqlType = type_name;
                    break;
            }//end of switch
            setBasicTypes();

            //if sql type is empty, set it to the csharptype
            if (sqlType.Length == 0)
                sqlType = csharpType;
            displayType = string.Format("{0} ({1},{2})", name, sqlType, nullstring);

            // No semicolon is added on this path, so a column Id of System.Int32 gives "int id".
            csharpType = string.Format("{0} {1}", csharpType, codename);
            javaType = string.Format("{0} {1}", javaType, codename);
            // The column name is always put in front. Types with a length are not bracketed.
            if (sqlType.Contains("("))
                sqlType = string.Format("[{0}] {1}", name, sqlType);
            else
                sqlType = string.Format("[{0}] [{1}]", name, sqlType);
            // Example: a non-nullable System.String column Name of length 50 ends as "[Name]
            // nchar(50) not null".
            if (is_identity)
            {
                sqlType = string.Format("{0} IDENTITY(1,1) ", sqlType);//We will use the numbers supplied by sqlserver
            }
            sqlType = string.Format("{0} {1}", sqlType, nullstring);
        }//end function

        /// <summary>
        /// Returns a composite-format placeholder for argument pcount, where doubled braces are
        /// literal braces. pcount 3 gives '{3}' for char, guid, string and date columns, and {3}
        /// for the rest, including bool, int and double, which have no case here.
        /// </summary>
        public string getInsertParameterString(int pcount)
        {
            string retVal = "";
            bool addQuotes = false;
            switch (this.basicType)
            {
                case DataColumn.DC_CHAR:
                    addQuotes = true;
                    break;
                case DataColumn.DC_GUID:
                    addQuotes = true;
                    break;
                case DataColumn.DC_STRING:
                    addQuotes = true;
                    break;
                case DataColumn.DC_DATETIME:
                    addQuotes = true;
                    break;
                case DataColumn.DC_LONG:
                    break;
                case DataColumn.DC_COMPLEX:
                    break;
            }
            if (addQuotes)
            {
                retVal = string.Format("'{{{0}}}'", pcount);
            }
            else
            {
                retVal = string.Format("{{{0}}}", pcount);
            }
            return retVal;
        }

        /// <summary>
        /// True for every basicType except DC_COMPLEX.
        /// </summary>
        public bool isBasicType()
        {
            bool ret = false;
            if (basicType != DC_COMPLEX)
            {
                ret = true;
            }
            return ret;
        }
    }
}
