/*
 * Represents an FSK gauge as a BaseGauge built from FSKConfig blocks. hasFeature decides which
 * measurement features exist, first from the channel serials in configs and, only when configs is
 * empty, from the model string. FillEnabledChannels runs every GaugeFeature through hasFeature and
 * records each enabled one with its unit from GaugeFeatureUnits. serialMatch compares a
 * channel-style serial against serialNumber after dropping a one-letter suffix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MELDARA.Common;


namespace MELDARA.Gauge
{
    public class FSKGauge : BaseGauge
    {
        #region VARIABLES and PROPERTIES
        public List<FSKConfig> configs;

        public string hdrAdr;
        public string hdrType;
        public string hdrRev;
        public string hdrEECtl;
        public string hdrMode;
        public string hdrRate;
        public string TempUnit;
        public string PressUnit;
        public string VibUnit;

        public int toolType;
        public int channelNo;

        // User Configuration...
        public bool addressFound;

        #endregion

        #region CONSTRUCTORS
        public FSKGauge()
        {
            variables = new Hashtable();
            configs = new List<FSKConfig>();

            comm = serialNumber = firmwareRev = firmwareDate = string.Empty;
            batterySN = configDate = model = type = sensor = sensor2 = sensor3 = workOrder = string.Empty;
            gaugeID = -1;
            // GaugeFeatureUnits reads these at call time, so a later change affects the next
            // FillEnabledChannels.
            TempUnit = "F";
            PressUnit = "Psia";
            VibUnit = "Abs g";
        }
        #endregion

        #region PRIVATE METHODS
        public bool serialMatch(string sn)
        {
            var match = false;
            if (sn == null || sn.Length == 0)
                return false;
            switch (sn[sn.Length - 1])
            {
                case 'P':
                case 'V':
                case 'I':
                case 'D':
                    sn = sn.Substring(0, sn.Length - 1);
                    break;
            }
            if (sn.Equals(this.serialNumber))
                match = true;
            return match;
        }

        /// <summary>
        /// A null configs is replaced with an empty list instead of being cleared.
        /// </summary>
        public void clearCoeffs()
        {
            if (configs == null)
            {
                configs = new List<FSKConfig>();
                return;
            }

            foreach (FSKConfig cfg in configs)
            {
                cfg.clearCoeffs();
            }
        }
        #endregion
        /// <summary>
        /// Both collections are cleared first, so repeated calls rebuild them instead of adding to
        /// them; FeatureUnits is keyed by the feature's enum name.
        /// </summary>
        public override void FillEnabledChannels()
        {
            this.EnabledChannels.Clear();
            this.FeatureUnits.Clear();
            foreach (GaugeFeature f in Enum.GetValues(typeof(GaugeFeature)))
            {
                if (this.hasFeature(f))
                {
                    this.EnabledChannels.Add(f);
                    FeatureUnits.Add(f.ToString(),GaugeFeatureUnits(f));
                }
            }
        }

        /// <summary>
        /// result is never reset once true, so a feature is present if any channel of any config
        /// grants it. NoRealTime is never granted by any branch and so always gives false.
        /// </summary>
        public override bool hasFeature(GaugeFeature feature)
        {
            bool result = false;
            if (feature == GaugeFeature.NoRealTime)
            {
                result = false;
            }
            if (configs.Count != 0)
            {
                foreach (MELDARA.Gauge.FSKConfig cfg in configs)
                {
                    foreach (MELDARA.Gauge.FSKChannel ch in cfg.channels)
                    {
                        if (ch.serial.Contains("D"))
                        {
                            if (feature == GaugeFeature.DTemp || feature == GaugeFeature.DPress)
                            {
                                result = true;
                            }
                        }
                        else if (ch.serial.Contains("I") || ch.serial.Contains("P") || ch.serial.Equals("FSKCap"))
                        {
                            if (feature == GaugeFeature.ITemp || feature == GaugeFeature.IPress)
                            {
                                result = true;
                            }
                        }
                        else if (ch.serial.Contains("V"))
                        {
                            if (feature == GaugeFeature.VibX || feature == GaugeFeature.VibY)
                            {
                                result = true;
                            }
                        }
                        else if (!string.IsNullOrEmpty(ch.serial))
                        {
                            if (feature == GaugeFeature.ITemp || feature == GaugeFeature.IPress)
                            {
                                result = true;
                            }
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(model))
            {
                // Fallback only when configs is empty: each pair of model names grants a fixed
                // set, VibT appears only here, and unknown models grant nothing.
                switch (model)
                {
                    case "P-4000":
                    case "C-4000":
                        if (feature == GaugeFeature.ITemp || feature == GaugeFeature.IPress)
                        {
                            result = true;
                        }
                        break;
                    case "P-4500":
                    case "C-4500":
                        if (feature == GaugeFeature.ITemp || feature == GaugeFeature.IPress ||
                            feature == GaugeFeature.VibT ||
                            feature == GaugeFeature.VibX || feature == GaugeFeature.VibY)
                        {
                            result = true;
                        }
                        break;
                    case "P-5000":
                    case "C-5000":
                        if (feature == GaugeFeature.ITemp || feature == GaugeFeature.IPress ||
                            feature == GaugeFeature.DPress)
                        {
                            result = true;
                        }
                        break;
                    case "P-5500":
                    case "C-5500":
                    case "FSK":
                        if (feature == GaugeFeature.ITemp || feature == GaugeFeature.IPress
                            || feature == GaugeFeature.DPress ||
                            feature == GaugeFeature.VibT ||
                            feature == GaugeFeature.VibX || feature == GaugeFeature.VibY)
                        {
                            result = true;
                        }
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        public override string GaugeFeatureUnits(GaugeFeature feature)
        {
            // VibT and every other unlisted feature get an empty string.
            string result = "";
            switch (feature)
            {
                case GaugeFeature.ITemp:
                case GaugeFeature.DTemp:
                    result = TempUnit;
                    break;
                case GaugeFeature.IPress:
                case GaugeFeature.DPress:
                    result = PressUnit;
                    break;
                case GaugeFeature.VibX:
                case GaugeFeature.VibY:
                    result = VibUnit;
                    break;
                default: break;
            }
            return result;
        }
        public string getGaugeModel()
        {
            // Always returns an empty string; model is not consulted.
            return string.Empty;
        }

        public override string IdentifyModel(GaugePoint point)
        {
            return base.IdentifyModel(point);
        }
    }

   

}
