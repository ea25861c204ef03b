/*
 * QTAGauge is a BaseGauge that starts with its identity fields set to -1 or empty strings and
 * reports exactly three features: ITempFreq, IPressFreq and Spare. FillEnabledChannels builds the
 * enabled-feature list and unit map from hasFeature, then fills the high-speed channels.
 */
using System;
using System.Data.SqlClient;
using MELDARA.Common;

namespace MELDARA.Gauge
{
    public class QTAGauge : BaseGauge
    {
        public string switchID;
        public string temperatureChannel;
        public string pressureChannel;
        public string refChannel;
        public QTAGauge()
        {
            // Both numeric ids start at -1 and each listed text field at "", so none of these is
            // null before it is filled.
            memToolsType = gaugeID = -1;
            batterySN = model = type = sensor = sensor2 = sensor3 = workOrder = "";
            comm = serialNumber = firmwareRev = firmwareDate = "";
        }

        public override void FillEnabledChannels()
        {
            // All three collections are cleared first, so repeated calls rebuild rather than
            // append; units are recorded only for features whose unit string is nonempty.
            EnabledChannels.Clear();
            FeatureUnits.Clear();
            HighSpeedChannels.Clear();
            foreach (GaugeFeature feature in Enum.GetValues(typeof(GaugeFeature)))
            {
                if (hasFeature(feature))
                {
                    EnabledChannels.Add(feature);
                    if (GaugeFeatureUnits(feature).Length > 0)
                        FeatureUnits.Add(feature.ToString(), GaugeFeatureUnits(feature));
                }
            }
            FillHighSpeedChannels();
        }

        public override bool hasFeature(GaugeFeature feature)
        {
            bool enabled = false;

            if (feature == GaugeFeature.NoRealTime)
                enabled = false;

            // Every other feature, NoRealTime included, is reported false.
            switch (feature)
            {
                case GaugeFeature.ITempFreq:
                case GaugeFeature.IPressFreq:
                case GaugeFeature.Spare:
                    enabled = true;
                    break;
                default:
                    enabled = false;
                    break;
	        }
            return enabled;
        }

    }

}
