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
  /// This class allows read/write operations from the WellLog table in the SQL Server database CalData.  Information about 
  /// the data logging session will include the well ID and gauge ID and external sensor parameters.
  /// User has the responsiblity of filling the variables and invoking
  /// the insert or update functions to store the session information in the database.
  /// </summary>
  public class WellLog
  {
    //private variables
    private static string dbName = "CalData";

    //public variables
    public int wellID;
    public int gaugeID;
    public double dT;
    public double depth;
    public double extTemp;
    public double extPressure;

    public WellLog()
    {
      clear();
    }//end constructor

    //clear the class of all parameters
    public void clear()
    {
      wellID = 0;
      gaugeID = 0;
      dT = 0.0;
      depth = 0.0;
      extTemp = 0.0;
      extPressure = 0.0;
    }

    /// <summary>
    /// This function inserts a session into the WellLog database.
    /// </summary>            
    public Boolean insert()
    {
      StringBuilder sqlString = new StringBuilder();

      sqlString.Append("Insert into WellLog ");
      sqlString.Append("([GaugeID],[DT],[Depth],[ExtTemp],[ExtPressure]) ");
      sqlString.Append("values ( ");
      sqlString.AppendFormat(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4})",gaugeID,dT,depth,extTemp,extPressure);

      return DataConnections.getConnection(dbName).insertIdentity(sqlString.ToString(), "WellID", ref wellID);
    }//end insert 

    /// <summary>
    /// This functions update the database with the current variables in this WellLog object
    /// </summary>
    public Boolean update()
    {
      StringBuilder sqlString = new StringBuilder();

      sqlString.Append("Update WellLog set ");
      sqlString.AppendFormat(CultureInfo.InvariantCulture, "GaugeID={0},DT={1},Depth={2},ExtTemp={3},ExtPressure={4}",gaugeID,dT,depth,extTemp,extPressure);
      sqlString.AppendFormat(" Where WellID = {0}", wellID);

      return DataConnections.getConnection(dbName).execSQL(sqlString.ToString(), 30);
    }//end update

  }//end class
}
