/*
 * Describes one measured gauge channel as a display column: the GaugeFeature it carries, its
 * label, units, decimals, width and position. Channels sort by order and then by feature, and
 * compare equal by feature alone. The feature also drives the classification helpers, getValue
 * (which picks the matching GaugePoint field) and the private mappings between short labels,
 * features and default display settings. Both constructors yield an independent object whose
 * fields can be changed without touching another channel.
 */
using System;
using System.Xml.Serialization;

namespace MELDARA.Gauge
{
    public class GaugeChannel : IComparable
    {
        public GaugeFeature feature;
        public string description;
        public bool enabled;
        public bool highspeed;      // is high speed
        public string label;        // column label (short)
        public int len;             // column length
        public int order;           // column order
        public string units;        // psia, c, etc
        public int dec;             // decimal places
        public int externalRegLoc;  //  -1 default no edit
        public string columName;
        public int columnIdx;  //TimeBased Index

        /// <summary>
        /// Defaults describe a disabled, unplaced channel. order 999999 sorts it after any channel
        /// given a smaller order, externalRegLoc and columnIdx start at -1, and columName stays
        /// null.
        /// </summary>
        public GaugeChannel() {
            feature = GaugeFeature.None;
            description = "";
            enabled = false;
            highspeed = false;
            label = "";
            len = 0;
            order = 999999;
            units = "";
            dec = 0;
            externalRegLoc = -1;
            columnIdx = -1;
        }
        /// <summary>
        /// Copies every field, columName included, so Clone returns a channel matching this one in
        /// all fields; r must be non-null.
        /// </summary>
        public GaugeChannel(GaugeChannel r) {
            this.feature = r.feature;
            this.description = r.description;
            this.enabled = r.enabled;
            this.highspeed = r.highspeed;
            this.label = r.label;
            this.len = r.len;
            this.order = r.order;
            this.units = r.units;
            this.dec = r.dec;
            this.externalRegLoc = r.externalRegLoc;
            this.columnIdx = r.columnIdx;
            this.columName = r.columName;
        }
        public GaugeChannel Clone() {
            return new GaugeChannel(this);
        }
        #region IComparable Members

        /// <summary>
        /// Sorts by order, then by the feature enum's value. Order 2 precedes order 3 whatever the
        /// features, while two channels with order 3 are ranked by feature. obj must be a non-null
        /// GaugeChannel, or the cast or field access throws.
        /// </summary>
        int IComparable.CompareTo(Object obj) {
            GaugeChannel r = (GaugeChannel)obj;
            if (this.order < r.order)
                return -1;
            if (this.order > r.order)
                return 1;
            if (this.feature < r.feature)
                return -1;
            if (this.feature > r.feature)
                return 1;
            return 0;
        }
        #endregion

        /// <summary>
        /// Only feature is compared, so channels with different labels or orders but the same
        /// feature are equal. This overload does not override Object.Equals, so it applies only to
        /// calls with a GaugeChannel-typed argument; r must be non-null.
        /// </summary>
        public bool Equals(GaugeChannel r) {
            bool result = false;
            if (this.feature == r.feature) {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Raw and Freq variants both count, for inlet and discharge alike.
        /// </summary>
        public bool isPressure() {
            return feature == GaugeFeature.IPress
                || feature == GaugeFeature.IPressFreq
                || feature == GaugeFeature.DPress
                || feature == GaugeFeature.DPressFreq;
        }

        /// <summary>
        /// Also counts VibT and MotorRTD alongside the inlet and discharge temperatures.
        /// </summary>
        public bool isTemperature() {
            return feature == GaugeFeature.DTemp
                || feature == GaugeFeature.DTempFreq
                || feature == GaugeFeature.ITemp
                || feature == GaugeFeature.ITempFreq
                || feature == GaugeFeature.VibT
                || feature == GaugeFeature.MotorRTD;
        }

        public bool isVibration() {
            return feature == GaugeFeature.VibX
                || feature == GaugeFeature.VibY
                || feature == GaugeFeature.VibZ;
        }

        /// <summary>
        /// Covers discharge pressure and temperature, each in raw and Freq form; vibration and
        /// motor features are excluded.
        /// </summary>
        public bool isDischarge()
        {
            return feature == GaugeFeature.DPress
                || feature == GaugeFeature.DPressFreq
                || feature == GaugeFeature.DTemp
                || feature == GaugeFeature.DTempFreq;
        }

        /// <summary>
        /// Each raw feature and its Freq variant read the same GaugePoint field; VibZ reads spare1
        /// and Leakage reads lineADC. Features without a case, such as None and Spare, give 0.
        /// </summary>
        public double getValue(GaugePoint pt)
        {
            double result = 0;
            switch (feature)
            {
                case GaugeFeature.IPressFreq:
                case GaugeFeature.IPress: result = pt.pressFreq; break;
                case GaugeFeature.ITempFreq: 
                case GaugeFeature.ITemp: result = pt.tempFreq; break;
                case GaugeFeature.DPressFreq: 
                case GaugeFeature.DPress: result = pt.dischPressFreq; break;
                case GaugeFeature.DTempFreq: 
                case GaugeFeature.DTemp: result = pt.dischTempFreq; break;
                case GaugeFeature.VibT: result = pt.vibeTempFreq; break;
                case GaugeFeature.VibX: result = pt.vibeX; break;
                case GaugeFeature.VibY: result = pt.vibeY; break;
                case GaugeFeature.VibZ: result = pt.spare1; break;
                case GaugeFeature.LineVolt: result = pt.lineVolt; break;
                case GaugeFeature.Leakage: result = pt.lineADC; break;
                case GaugeFeature.MotorRTD: result = pt.motorRTDOhms; break;
                case GaugeFeature.WaterCut: result = pt.waterCut; break;
                case GaugeFeature.Flow: result = pt.flow; break;
                case GaugeFeature.Wye: result = pt.Wye; break;
            }
            return result;
        }

        /// <summary>
        /// Maps short column labels to raw (non-Freq) features. Matching is exact and
        /// case-sensitive, and an unknown label gives GaugeFeature.None.
        /// </summary>
        private static GaugeFeature featureFromLabel(string label)
        {
            GaugeFeature feature = GaugeFeature.None;

                 if (label == "Vx") feature = GaugeFeature.VibX;
            else if (label == "Vy") feature = GaugeFeature.VibY;
            else if (label == "Vz") feature = GaugeFeature.VibZ;
            else if (label == "Pi") feature = GaugeFeature.IPress;
            else if (label == "Ti") feature = GaugeFeature.ITemp;
            else if (label == "Pd") feature = GaugeFeature.DPress;
            else if (label == "Td") feature = GaugeFeature.DTemp;
            else if (label == "Tm") feature = GaugeFeature.MotorRTD;
            else if (label == "Wye") feature = GaugeFeature.Wye;
            else if (label == "MOR") feature = GaugeFeature.WaterCut;
            else if (label == "Fw") feature = GaugeFeature.Flow;
            else if (label == "Lv") feature = GaugeFeature.LineVolt;
            else if (label == "Lc") feature = GaugeFeature.Leakage;
            else if (label == "Vt") feature = GaugeFeature.VibT;
            else if (label == "SP") feature = GaugeFeature.Spare;

            return feature;
        }

        /// <summary>
        /// Enables the channel and fills description, label, units and decimals for a feature. dec
        /// is reset to 0 first, so VibT, Wye, Flow and Spare end with no decimals. Freq variants
        /// get the same text as their raw features.
        /// </summary>
        private void setDefaults(GaugeFeature feature)
        {
            this.enabled = true;
            this.feature = feature;
            this.dec = 0;
            switch (feature)
            {
                case GaugeFeature.IPressFreq:
                case GaugeFeature.IPress: description = "Inlet Press"; label = "Pi";
                    units = "Psia"; dec = 2;
                    break;
                case GaugeFeature.ITempFreq: 
                case GaugeFeature.ITemp: description = "Inlet Temp"; label = "Ti";
                    units = "C"; dec = 2;
                    break;
                case GaugeFeature.DPressFreq:
                case GaugeFeature.DPress: description = "Disch Press"; label = "Pd";
                    units = "Psia"; dec = 2;
                    break;
                case GaugeFeature.DTempFreq: 
                case GaugeFeature.DTemp: description = "Disch Temp"; label = "Td";
                    units = "C"; dec = 2;
                    break;
                case GaugeFeature.VibT: description = "Vib T"; label = "Vt";
                    units = "C"; 
                    break;
                case GaugeFeature.VibX: description = "Vib X"; label = "Vx";
                    units = "g"; dec = 2;
                    break;
                case GaugeFeature.VibY: description = "Vib Y"; label = "Vy";
                    units = "g"; dec = 2;
                    break;
                case GaugeFeature.VibZ: description = "Vib Z"; label = "Vz";
                    units = "g"; dec = 2;
                    break;
                case GaugeFeature.MotorRTD: description = "Motor RTD"; label = "Tm";
                    units = "C"; dec = 2;
                    break;
                case GaugeFeature.Wye: description = "Wye"; label = "Wye";
                    units = "V";
                    break;
                case GaugeFeature.WaterCut: description = "Water Cut"; label = "MOR";
                    units = "Ohm"; dec = 0;
                    break;
                // Flow sets no units, so any earlier units value is kept.
                case GaugeFeature.Flow: description = "Flow"; label = "Fw";
                    break;
                case GaugeFeature.LineVolt: description = "LineV"; label = "Lv";
                    units = "V"; dec = 1;
                    break;
                case GaugeFeature.Leakage: description = "LineA"; label = "Lc";
                    units = "mA"; dec = 2;
                    break;
                case GaugeFeature.Spare:
                    description = "Spare"; label = "Sp";
                    units = "";
                    break;
            }

        }
    }
}
