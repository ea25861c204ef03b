/*
 * Wraps a DbDataReader with typed getters that turn database nulls into defaults such as 0, "",
 * false, DateTime.MinValue or null. A reader is either passed in directly or opened by openCursor
 * from a DataConnection and a SQL string; an open failure is logged with passwords masked and then
 * rethrown. Callers advance rows with Read before using the getters and finish with Close, which
 * closes the connection only when this class opened the command.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Text.RegularExpressions;


namespace MELDARA.Common
{
	public class DCDataSet
	{
		DbCommand command = null;
		public DbDataReader reader;
		public string sql;

		public DCDataSet(DbDataReader reader) {
			this.reader = reader;
		}

		public DCDataSet(DataConnection dc, string sql) {
			openCursor(dc, sql, 0 );
		}

		public DCDataSet(DataConnection dc, string sql, int type) {
			openCursor(dc, sql, type );
		}

		private void openCursor(DataConnection dc, string sql, int type) {
			this.sql = sql;

			try {
				command = dc.getNewConnector(sql);
				// Type 1 asks for sequential access, where columns must be read in ordinal order
				// and large values can be streamed in chunks as GetImageAll does; any other type
				// uses default behaviour.
				if ( type == 1 ) reader = command.ExecuteReader(CommandBehavior.SequentialAccess);
				else reader = command.ExecuteReader();
			}
			catch( Exception e ) {
				string s = string.Format("Instance '{0}' Msg={1}\n{2}",hideSecrets(dc.connectString),e.Message,sql);
				Logger.defaultLog.write_item("Opening Query:",s);
				Logger.defaultLog.flush();
				throw e;
			}
		}

		private static string hideSecrets(string connString) {
			if ( connString == null ) return null;
			// The matched key keeps its case and the spaces around = are dropped, so "Server=a;Pwd
			// = x1;" becomes "Server=a;Pwd=****;".
			return Regex.Replace(connString, @"(password|pwd)\s*=\s*[^;]*", "$1=****", RegexOptions.IgnoreCase);
		}

		public int fieldCount()	{
			return reader.FieldCount;
		}

		public bool Read() { return reader.Read(); }

		public bool isNull(int ordinal) {
			return reader.IsDBNull(ordinal);
		}

		/// <summary>
		/// Reads the column in 100000-byte chunks and grows the result each time; the loop stops
		/// once a read returns less than a full chunk. A 250000-byte value reads 100000, 100000 and
		/// 50000 bytes, so the buffer grows to 100000, 200000 and then 250000. A value of exactly
		/// 200000 bytes needs a third read that returns 0. Null is returned when no bytes are read.
		/// </summary>
		public byte [] GetImageAll(int ordinal)
		{
			byte[] buffer = null;
			// !!https://www.simple-talk.com/dotnet/.net-framework/basic-serialization-of-images-with-ado.net/

			int ifield = ordinal;
			int bufferSize = 100000;        // Size of the BLOB buffer.
			byte[] outbyte = new byte[bufferSize];       // The BLOB byte[] buffer to be filled by GetBytes.
			int ic = 0;   // Read record index.
			long index = 0;      // The starting position in the BLOB output.
			long bytesRead = 0;
			long startIndex = 0;
			do {
				bytesRead = reader.GetBytes(ifield, startIndex, outbyte, ic, bufferSize);
				if ( bytesRead > 0 ) {
					if ( buffer == null ) {
						buffer = new byte[bytesRead];
						Array.Copy(outbyte,buffer,bytesRead);
					}
					else {
						int asize = (int)index;
						asize += (int)bytesRead;
						Array.Resize(ref buffer,asize);
						Array.Copy(outbyte,0,buffer,(int)index,(int)bytesRead );
					}
				}
				index += bytesRead;
				startIndex += bytesRead;

			} while (bytesRead == bufferSize);
			return buffer;
		}

		public String GetString(int ordinal)
		{
			string s="";
			if (!reader.IsDBNull(ordinal)) s = reader.GetString(ordinal);
			return s;
		}

		public TimeSpan GetTimeSpan(int ordinal) {
			// Each provider needs its own call; a reader of any other type yields a zero TimeSpan.
			if ( reader is SqlDataReader ) {	
				return ((SqlDataReader)reader).GetTimeSpan(ordinal);
			}
			if ( reader is OleDbDataReader ) {
				return ((OleDbDataReader)reader).GetTimeSpan(ordinal);
			}
			if ( reader is OdbcDataReader ) { // odbc does not have gettimespan so use GetTime
				return ((OdbcDataReader)reader).GetTime(ordinal);
			}
			return new TimeSpan(0,0,0);
		}

		public Guid GetGuid(int ordinal)
		{
			Guid v = new Guid();
			if (!reader.IsDBNull(ordinal)) v = reader.GetGuid(ordinal);
			return v;
		}
		public double GetNumber(int ordinal) {
			double d = 0;
			if ( reader.IsDBNull(ordinal) ) return d;
			// Only decimal, double and float columns are converted; any other field type is logged
			// and 0 is returned.
			if ( reader.GetFieldType(ordinal) == typeof(decimal)) d = (double)reader.GetDecimal(ordinal);
			else if ( reader.GetFieldType(ordinal) == typeof(double)) d = GetDouble(ordinal);
			else if ( reader.GetFieldType(ordinal) == typeof(float)) d = GetFloat(ordinal);
			else Logger.writeItem("GetNumber","Unknown Number Type");
			return d;
		}

		public String GetStringTrimmed(int ordinal)
		{
			if (!reader.IsDBNull(ordinal)) return reader.GetString(ordinal).Trim();
			return "";
		}

		public byte []GetVarBinary(int ordinal)
		{
			if (!reader.IsDBNull(ordinal)) return (byte[])reader.GetValue(ordinal);
			return null;
		}


		public Int32 GetInt32(int ordinal)
		{
			Int32 v = 0;
			if (!reader.IsDBNull(ordinal)) v = reader.GetInt32(ordinal);
			return v;
		}

		public Int64 GetInt64(int ordinal)
		{
			Int64 v = 0;
			if (!reader.IsDBNull(ordinal)) v = reader.GetInt64(ordinal);
			return v;
		}

		public Int32 GetSmallInt(int ordinal)
		{
			Int32 v = 0;
			if (!reader.IsDBNull(ordinal)) v = reader.GetInt16(ordinal);
			return v;
		}

		public Int32 GetTinyInt(int ordinal)
		{
			Int32 v = 0;
			if (!reader.IsDBNull(ordinal)) v = reader.GetByte(ordinal);
			return v;
		}

		public bool GetBit(int ordinal)
		{
			bool v = false;
			if (!reader.IsDBNull(ordinal)) v = reader.GetBoolean(ordinal);
			return v;
		}

		public double GetDouble(int ordinal)
		{
			double v = 0;
			if (!reader.IsDBNull(ordinal)) v = reader.GetDouble(ordinal);
			return v;
		}

		public float GetFloat(int ordinal)
		{
			float v = 0;
			if (!reader.IsDBNull(ordinal)) v = reader.GetFloat (ordinal);
			return v;
		}

		public double GetDecimalToDouble(int ordinal) {
			if ( reader.IsDBNull(ordinal) ) return 0;
			else
				return double.Parse(reader.GetDecimal(ordinal).ToString());
		}

		public Decimal GetDecimal(int ordinal)
		{
			Decimal v = 0;
			if (!reader.IsDBNull(ordinal)) v = reader.GetDecimal(ordinal);
			return v;
		}


		public string IntToString(int ordinal)
		{
			if (!reader.IsDBNull(ordinal)) return Convert.ToString(reader.GetInt32(ordinal));
			return "";
		}

		public string GetDateString(int ordinal)
		{
			if ( reader.IsDBNull(ordinal) ) return "";
			else 
				return reader.GetDateTime(ordinal).ToString("yyyy-MM-dd HH:mm:ss");
		}

		public DateTime GetDateTime(int ordinal)
		{
			DateTime dt;
			if ( reader.IsDBNull(ordinal) ) return DateTime.MinValue;
			else 
				dt = reader.GetDateTime(ordinal); 

			// Any date in year 9999 becomes DateTime.MaxValue, so 9999-12-31 00:00 is returned as
			// the last tick of that day.
			if ( dt.Year == 9999 ) dt = DateTime.MaxValue;
			return dt;
		}

		public bool GetBooleanChar(int ordinal)
		{
			// Boolean columns are read directly; for any other type only "Y" or "y" counts as
			// true, and a null reads as "" and so gives false.
			if ( reader.GetFieldType(ordinal) == typeof(bool))
			{
				if ( reader.IsDBNull(ordinal) ) return false;
				return reader.GetBoolean(ordinal);
			}
			else {
				String s = reader.GetFieldType(ordinal).ToString();
				s = GetString(ordinal);
				if ( s == "Y" || s == "y") return true;
				else return false;
			}
		}
		public void Close()
		{
			// Setting reader to null makes any later call on this object throw. When the reader
			// was passed in, command is null and the connection is left to the caller.
			reader.Close();
			reader = null;
			if ( command != null ) command.Connection.Close();
		}

		public bool hasColumn(string name) {
			for(int i=0; i< reader.FieldCount; i++ ) {
				// Names must match exactly, including letter case.
				if ( reader.GetName(i) == name ) return true;
			}
			return false;
		}

	}

}
