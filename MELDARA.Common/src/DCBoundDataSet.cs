/*
 * Loads a query's rows into an in-memory DataTable through an ODBC or OLE DB adapter picked from
 * the connection string, and puts that table behind a BindingSource for data binding. create must
 * run first, since every other member reads the fields it sets; close disposes the binding source,
 * table and adapter.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Linq;


namespace MELDARA.Common
{
	public class DCBoundDataSet
	{
		private DbDataAdapter adapter;
		private DbCommandBuilder commBuilder;
		private DataTable dataTable;
		private BindingSource bindingSource;
		string sql;

		public void create(string query, string connString) {
			sql = query;

			// Any connection string containing DSN= in any letter case, such as dsn=Sales, takes
			// the ODBC path; every other string goes to OLE DB.
			if (connString.ToUpper().Contains("DSN=") ) { // odbc style
				adapter = new OdbcDataAdapter(query, connString);
				commBuilder = new OdbcCommandBuilder((OdbcDataAdapter)adapter);
			}
			else {  //oledb style
				adapter = new OleDbDataAdapter(query, connString);
				commBuilder = new OleDbCommandBuilder((OleDbDataAdapter)adapter);
			}

			dataTable = new DataTable();
			adapter.Fill(dataTable);
			bindingSource = new BindingSource();
			bindingSource.DataSource = dataTable;
		}
	
		public void AddStringColumn(string name ) {
			dataTable.Columns.Add(name, typeof(string));
		}

		public string getQuery() {
			return sql;
		}

		public string getTableNameFromQuery() {
			Parser p = new Parser();
			p.splitLine(sql," ,",true,true);
			int i = p.wordIndexOf("from");
			// An empty string means the query has no word "from" as found by wordIndexOf.
			if ( i < 0 ) return "";
			i++;
			return p[i];
		}

		public DataTable getDataTable()
		{
			return dataTable;
		}

		public BindingSource getBindingSource()
		{
			return bindingSource;
		}

		public void close()
		{
			bindingSource.Dispose();
			dataTable.Dispose();
			adapter.Dispose();
		}

		public int getInt(int row, int col)
		{
			int iValue = 0;
			try
			{
				// Any failure gives 0: a row or column out of range, a DBNull, or a value not
				// boxed as int, so a long column holding 5 also yields 0.
				iValue = (int) dataTable.Rows[row][col];
			}
			catch (Exception )
			{
			}
			return iValue;
		}

		public int getInt(int row, string colName)
		{
			int iValue = 0;
			try
			{
				iValue = (int) dataTable.Rows[row][colName];
			}
			catch (Exception )
			{
			}
			return iValue;
		}

	}
}
