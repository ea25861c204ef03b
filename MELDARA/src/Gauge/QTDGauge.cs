/*
 * Gauge model whose only channels are inlet temperature and inlet pressure in their Freq form.
 * FillEnabledChannels rebuilds the enabled list, the feature-to-units map and then the high-speed
 * list from hasFeature. The constructor blanks the identifying strings, sets the ids to -1 and
 * sets both revisions to unknown.
 */
using System;
using MELDARA.Cal;

namespace MELDARA.Gauge
{
    public class QTDGauge : BaseGauge
    {
        public string FPGARevision;
        public string PCBRevision;
        public CalibrationData calData;

        public QTDGauge() {
            memToolsType = gaugeID = -1;
            batterySN = model = type = sensor = sensor2 = sensor3 = workOrder = "";
            comm = serialNumber = firmwareRev = firmwareDate = "";
            FPGARevision = PCBRevision = "unknown";
            Model = "QTD";
        }

        /// <summary>
        /// The collections are cleared first, so repeated calls don't add duplicate entries.
        /// Features whose units string is empty are left out of FeatureUnits.
        /// </summary>
        public override void FillEnabledChannels() {
            EnabledChannels.Clear();
            FeatureUnits.Clear();
            HighSpeedChannels.Clear();
            foreach (GaugeFeature feature in Enum.GetValues(typeof(GaugeFeature))) {
                if (hasFeature(feature)) {
                    EnabledChannels.Add(feature);
                    if (GaugeFeatureUnits(feature).Length > 0) {
                        FeatureUnits.Add(feature.ToString(), GaugeFeatureUnits(feature));
                    }
                }
            }
            FillHighSpeedChannels();
        }

        public override bool hasFeature(GaugeFeature feature) {
            return feature == GaugeFeature.ITempFreq || feature == GaugeFeature.IPressFreq;
        }
    }
}
