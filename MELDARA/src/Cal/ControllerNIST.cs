/*
 * Loads a controller's newest traceability certificate from the CalData ControllerNIST table
 * through BaseGauge.dbQuery, copying one row into a new object.
 */
using System;
using MELDARA.Common;
using MELDARA.Gauge;

namespace MELDARA.Cal
{
    /// <summary>
    /// A controller's traceability certificate (ControllerNIST table).
    /// </summary>
    public class ControllerNIST
    {
        public int controllerNISTID, controllerID;
        public string certificate = "";
        /// <summary>
        /// DateTime.MinValue means no date was loaded.
        /// </summary>
        public DateTime calibrationDate = DateTime.MinValue, dueDate = DateTime.MinValue;

        /// <summary>
        /// The most recent certificate of the controller, or null when it has none.
        /// </summary>
        public static ControllerNIST getByControllerById(int controllerID)
        {
            ControllerNIST ret = null;
            DCDataSet ds = BaseGauge.dbQuery("CalData", "Select ControllerNISTID,ControllerID,Certificate,CalibrationDate,DueDate from ControllerNIST " +
                "where ControllerID=? order by CalibrationDate desc", controllerID);
            // Rows come newest CalibrationDate first, so only the first row is read; with no rows,
            // ret stays null.
            if (ds.Read())
            {
                ret = new ControllerNIST();
                ret.controllerNISTID = ds.GetInt32(0);
                ret.controllerID = ds.GetInt32(1);
                ret.certificate = ds.GetStringTrimmed(2);
                ret.calibrationDate = ds.GetDateTime(3);
                ret.dueDate = ds.GetDateTime(4);
            }
            // Closing the reader also closes its connection, because dbQuery opens it with
            // CommandBehavior.CloseConnection.
            ds.Close();
            return ret;
        }
    }
}
