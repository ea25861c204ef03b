/*
 * A demo gauge whose text fields start empty and whose numeric IDs start at -1. mimic sets the
 * model name to "DEMO" and adds six fixed channels.
 */
using System.Collections;
using System.Timers;

using FTD2XX_NET;
using MELDARA.Common;

namespace MELDARA.Gauge
{
    public class DemoGauge : BaseGauge
    {
        public DemoGauge()
        {
            variables = new Hashtable();
            batterySN = configDate = model = type = sensor = sensor2 = sensor3 = workOrder = "";
            memToolsType = gaugeID = -1;

            comm = serialNumber = firmwareRev = firmwareDate = "";
        }

        public void mimic( string type )
        {
            // The type argument is ignored; every call adds the same channels.
            Model = "DEMO";
            addChannel( GaugeFeature.IPress );
            addChannel( GaugeFeature.ITemp );
            addChannel( GaugeFeature.DTemp );
            addChannel( GaugeFeature.DPress );
            addChannel( GaugeFeature.VibX );
            addChannel( GaugeFeature.VibY );
        }
    }
}
