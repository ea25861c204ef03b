using System.Collections;
using System.Windows.Forms;
using MELDARA.Common;

namespace MELDARA.Gauge
{
    /// <summary>
    /// XTQ - Gauge - (Electronic pressure and temperature gauge with internal pressure device and stainless steel
    /// capillary tube for downhole oil wells.  The SPS only analyzes the data
    /// and makes calculations without any control over the gauge.  The data
    /// stored is two pressures and a temperature (both from the same device), and
    /// two frequencies, Pressure Frequency and Temperature Frequency.  These are
    /// then used to calculate a process variable output to the user.
    /// </summary>
    public class XTQGauge : BaseGauge
    {
        // XTQ SPECIFIC Variables
        public string switchID;
        public string temperatureChannel;
        public string pressureChannel;
        public string refChannel;


        /// <summary>
        /// Creates a new, empty XTQGauge with the default values.
        /// </summary>
        public XTQGauge()
        {
            variables = new System.Collections.Hashtable();

            // A value of -1 marks the tool type and gauge ID as not yet assigned.
            memToolsType = gaugeID = -1;
            batterySN = model = type = sensor = sensor2 = sensor3 = workOrder = "";
            comm = serialNumber = firmwareRev = firmwareDate = "";
            // Set after the chained blank assignment, so the model ends up as "XTQ" and not an
            // empty string.
            model = "XTQ";
        }
    }

}
