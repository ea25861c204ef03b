using System;
using System.Text;
using System.Globalization;
using System.Data.SqlClient;

//.NET driver for the multi-chip USB-to_serial converter
using FTD2XX_NET;

using MELDARA.Common;
namespace MELDARA.Gauge
{
  /// <summary>
  /// This class allows read/write operations from the Wells table in the SQL Server database CalData.  
  /// Information about the wells will include location, owner, description and type.  The user 
  /// has the responsibility to set the parameters and then call the insert or update functions
  /// to change the information in the database.
  /// </summary>
  public class Well
  {
    //private variables
    private static string dbName = "CalData";  

    //public variables
    public int wellID;
    public double latitude;
    public double longitude;
    public string owner;
    public string description;
    public string type;

    public Well()
    {
      clear();
    }//end constructor

    //clear the class of all parameters
    public void clear()
    {
      wellID = 0;
      latitude = 0.0;
      longitude = 0.0;
      owner = "";
      description = "";
      type = "";
    }

    /// <summary>
    /// This function inserts a well into the database.
    /// </summary>            
    public Boolean insert()
    {
      StringBuilder sqlString = new StringBuilder();

      sqlString.Append("Insert into Wells ");
      sqlString.Append("([Latitude],[Longitude],[Owner],[Description],[Type]) ");
      sqlString.Append("values ( ");
      sqlString.AppendFormat(CultureInfo.InvariantCulture, "{0},{1},'{2}','{3}','{4}')", latitude, longitude, sqlEscape(owner), sqlEscape(description), sqlEscape(type));

      return DataConnections.getConnection(dbName).insertIdentity(sqlString.ToString(), "WellID", ref wellID);
    }//end insert 

    /// <summary>
    /// This functions update the database with the current variables in this Well object
    /// </summary>
    public Boolean update()
    {
      StringBuilder sqlString=new StringBuilder();

      sqlString.Append("Update Wells set ");
            sqlString.AppendFormat(CultureInfo.InvariantCulture, "Latitude={0},Longitude={1},Owner='{2}',Description='{3}',Type='{4}'",latitude,longitude,sqlEscape(owner),sqlEscape(description),sqlEscape(type));
      sqlString.AppendFormat(" Where WellID = {0}",wellID);

      return DataConnections.getConnection(dbName).execSQL(sqlString.ToString(), 30);
    }//end update

    //double the single quotes so a text value stays inside its SQL literal
    private static string sqlEscape(string value)
    {
      return value == null ? "" : value.Replace("'", "''");
    }

  }//end class
}
