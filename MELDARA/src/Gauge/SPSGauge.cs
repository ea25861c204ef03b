/*
 * Describes an SPS gauge whose channel layout comes from a decoded SPSSurface in board. hasFeature
 * and FillHighSpeedChannels read enabled and stream flags from board.espHeader.channels, and
 * GaugeFeatureUnits reads units from board.channelLouds. FillEnabledChannels clears the three
 * lists, tests every GaugeFeature value with hasFeature, records non-empty units and then adds the
 * high-speed codes. When board is null, every feature is absent, units are empty and no high-speed
 * codes are added. When isPESP() is true, several features and codes are read from other channel
 * slots, and the same changes appear in both hasFeature and FillHighSpeedChannels.
 */
using System;
using System.Xml.Serialization;

using MELDARA.Common;

namespace MELDARA.Gauge
{
    /// <summary>
    /// use to get information about the SPS ESP free and tubing conveyed guages
    /// </summary>
    public class SPSGauge : BaseGauge
    {
        public byte[] registers;

        /// <summary>
        /// packets are 10 sec, so we have to know a packet is done
        /// </summary>
        public double packetTimeStamp;

        /// <summary>
        /// count of packets sent since logger was received
        /// </summary>
        public int packetCount;

        /// <summary>
        /// Loaded by PacketView during a decode
        /// </summary>
        public SPSSurface board;

        #region gauge overrides
        /// <summary>
        /// Constructor
        /// </summary>
        public SPSGauge()
        {
            // Ids start at -1 and all text fields at "", so none of them is null before tool data
            // is loaded.
            memToolsType = gaugeID = -1;
            batterySN = model = type = sensor = sensor2 = sensor3 = workOrder = "";
            comm = serialNumber = firmwareRev = firmwareDate = "";
        }

        /// <summary>
        /// Determines the high speed channels present
        /// </summary>
        public override void FillHighSpeedChannels()
        {
            // With no board, nothing is added; because FillEnabledChannels clears
            // HighSpeedChannels first, the list stays empty.
            if (board == null)
            {
                return;
            }

            // Non-PESP layout: one two-letter code for each stream-enabled channel, added in the
            // order IP, IT, DP, MT, VX, WC, LV, VY, LA.
            if (!board.espHeader.isPESP())
            {
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.IntakePressure].streamEnabled)
                {
                    HighSpeedChannels.Add("IP");
                }
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.IntakeTemp].streamEnabled)
                {
                    HighSpeedChannels.Add("IT");
                }
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.DischargePressure].streamEnabled)
                {
                    HighSpeedChannels.Add("DP");
                }
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.MotorTemp].streamEnabled)
                {
                    HighSpeedChannels.Add("MT");
                }
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.VibX].streamEnabled)
                {
                    HighSpeedChannels.Add("VX");
                }
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.WaterCut].streamEnabled)
                {
                    HighSpeedChannels.Add("WC");
                }
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.LineVoltage].streamEnabled)
                {
                    HighSpeedChannels.Add("LV");
                }
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.VibY].streamEnabled)
                {
                    HighSpeedChannels.Add("VY");
                }
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.GroundLeakage].streamEnabled)
                {
                    HighSpeedChannels.Add("LA");
                }
            }
            else
            {
                // PESP layout adds DT and reads several codes from other slots: the VibZ slot
                // gives "WY", LineVoltage gives "WC", VibY gives "LV", slot 7 gives "VY" and
                // WaterCut gives "VZ". This matches where hasFeature looks for Wye, WaterCut,
                // LineVolt, VibY and VibZ on PESP boards.
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.IntakePressure].streamEnabled)
                {
                    HighSpeedChannels.Add("IP");
                }
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.IntakeTemp].streamEnabled)
                {
                    HighSpeedChannels.Add("IT");
                }
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.DischargePressure].streamEnabled)
                {
                    HighSpeedChannels.Add("DP");
                }
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.DischargeTemp].streamEnabled)
                {
                    HighSpeedChannels.Add("DT");
                }
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.MotorTemp].streamEnabled)
                {
                    HighSpeedChannels.Add("MT");
                }
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.VibX].streamEnabled)
                {
                    HighSpeedChannels.Add("VX");
                }
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.VibZ].streamEnabled)
                {
                    HighSpeedChannels.Add("WY");
                }
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.LineVoltage].streamEnabled)
                {
                    HighSpeedChannels.Add("WC");
                }
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.VibY].streamEnabled)
                {
                    HighSpeedChannels.Add("LV");
                }
                // Slot 7 is read by number, the same slot hasFeature uses for VibY on PESP boards.
                if (board.espHeader.channels[7].streamEnabled)
                {
                    HighSpeedChannels.Add("VY");
                }
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.GroundLeakage].streamEnabled)
                {
                    HighSpeedChannels.Add("LA");
                }
                if (board.espHeader.channels[(int)ChannelOutputTypes.Type.WaterCut].streamEnabled)
                {
                    HighSpeedChannels.Add("VZ");
                }
            }

        }

        /// <summary>
        /// Determines the channels present
        /// </summary>
        public override void FillEnabledChannels()
        {
            // FillHighSpeedChannels only appends, so clearing here is what prevents duplicate
            // codes when this method runs more than once.
            EnabledChannels.Clear();
            FeatureUnits.Clear();
            HighSpeedChannels.Clear();

            // Each enum value is tested; a feature gets a FeatureUnits entry, keyed by its enum
            // name, only when it is enabled and its units string is not empty.
            foreach (GaugeFeature feature in Enum.GetValues(typeof(GaugeFeature)))
            {
                if (hasFeature(feature))
                {
                    EnabledChannels.Add(feature);

                    if (GaugeFeatureUnits(feature).Length > 0)
                    {
                        FeatureUnits.Add(feature.ToString(), GaugeFeatureUnits(feature));
                    }
                }
            }

            FillHighSpeedChannels();
        }

        /// <summary>
        /// determines of channel is present
        /// </summary>
        public override bool hasFeature(GaugeFeature feature)
        {
            // Stays false for NoRealTime, for any feature not listed in the switch, and for all
            // features when board is null.
            bool has = false;
            if (feature == GaugeFeature.NoRealTime)
            {
                has = false;
            }
            if (board != null)
            {
                switch (feature)
                {
                    case GaugeFeature.ITemp:
                        has = board.espHeader.channels[(int)ChannelOutputTypes.Type.IntakeTemp].enabled;
                        break;
                    case GaugeFeature.IPress:
                        has = board.espHeader.channels[(int)ChannelOutputTypes.Type.IntakePressure].enabled;
                        break;
                    case GaugeFeature.DPress:
                        has = board.espHeader.channels[(int)ChannelOutputTypes.Type.DischargePressure].enabled;
                        break;
                    case GaugeFeature.VibX:
                        has = board.espHeader.channels[(int)ChannelOutputTypes.Type.VibX].enabled;
                        break;
                    case GaugeFeature.VibY:
                        // On PESP boards VibY is read from slot 7 by number rather than from the
                        // VibY slot.
                        if (!board.espHeader.isPESP())
                        {
                            has = board.espHeader.channels[(int)ChannelOutputTypes.Type.VibY].enabled;
                        }
                        else
                        {
                            has = board.espHeader.channels[7].enabled;
                        }
                        break;
                    case GaugeFeature.WaterCut:
                        // On PESP boards WaterCut is read from the LineVoltage slot, and LineVolt
                        // below from the VibY slot.
                        if (!board.espHeader.isPESP())
                        {
                            has = board.espHeader.channels[(int)ChannelOutputTypes.Type.WaterCut].enabled;
                        }
                        else
                        {
                            has = board.espHeader.channels[(int)ChannelOutputTypes.Type.LineVoltage].enabled;
                        }
                        break;
                    case GaugeFeature.LineVolt:
                        if (!board.espHeader.isPESP())
                        {
                            has = board.espHeader.channels[(int)ChannelOutputTypes.Type.LineVoltage].enabled;
                        }
                        else
                        {
                            has = board.espHeader.channels[(int)ChannelOutputTypes.Type.VibY].enabled;
                        }
                        break;
                    case GaugeFeature.Leakage:
                        // Both layouts read the GroundLeakage slot.
                        if (!board.espHeader.isPESP())
                        {
                            has = board.espHeader.channels[(int)ChannelOutputTypes.Type.GroundLeakage].enabled;
                        }
                        else
                        {
                            has = board.espHeader.channels[(int)ChannelOutputTypes.Type.GroundLeakage].enabled;
                        }
                        break;
                    case GaugeFeature.MotorRTD:
                        has = board.espHeader.channels[(int)ChannelOutputTypes.Type.MotorTemp].enabled;
                        break;
                    // VibZ and Spare share one test: the WaterCut slot on PESP boards, the VibZ
                    // slot otherwise.
                    case GaugeFeature.VibZ:
                    case GaugeFeature.Spare:
                        if (board.espHeader.isPESP())
                        {
                            has = board.espHeader.channels[(int)ChannelOutputTypes.Type.WaterCut].enabled;
                        }
                        else
                        {
                            has = board.espHeader.channels[(int)ChannelOutputTypes.Type.VibZ].enabled;
                        }
                        break;
                    case GaugeFeature.Wye:
                        // Wye exists only on PESP boards, read from the VibZ slot; on other boards
                        // it stays false.
                        if (board.espHeader.isPESP())
                        {
                            has = board.espHeader.channels[(int)ChannelOutputTypes.Type.VibZ].enabled;
                        }
                        break;
                }
            }

            return has;
        }

        /// <summary>
        /// Gets the units for a channel
        /// </summary>
        public override string GaugeFeatureUnits(GaugeFeature feature)
        {
            // Stays empty for NoRealTime, for Spare and any other unlisted feature, for VibZ and
            // Wye on non-PESP boards, and when board is null.
            string units = "";
            if (feature == GaugeFeature.NoRealTime)
            {
                units = "";
            }
            if (board != null)
            {
                switch (feature)
                {
                    case GaugeFeature.ITemp:
                        // Each name must exactly match a descr entry in board.channelLouds, or
                        // getLoudUnits returns "".
                        units = this.getLoudUnits("Intake Temperature");
                        break;
                    case GaugeFeature.IPress:
                        units = this.getLoudUnits("Intake Pressure");
                        break;
                    case GaugeFeature.DPress:
                        units = this.getLoudUnits("Discharge Pressure");
                        break;
                    case GaugeFeature.VibX:
                        units = this.getLoudUnits("Vibration X");
                        break;
                    case GaugeFeature.VibY:
                        units = this.getLoudUnits("Vibration Y");
                        break;
                    case GaugeFeature.WaterCut:
                        units = this.getLoudUnits("Conductivity (Water Cut)");
                        break;
                    case GaugeFeature.LineVolt:
                        units = this.getLoudUnits("Tool Voltage");
                        break;
                    case GaugeFeature.Leakage:
                        units = this.getLoudUnits("Leakage Current");
                        break;
                    case GaugeFeature.MotorRTD:
                        units = this.getLoudUnits("Motor Temperature");
                        break;
                    case GaugeFeature.VibZ:
                        if (board.espHeader.isPESP())
                        {
                            units = this.getLoudUnits("Vibration Z");
                        }
                        break;
                    case GaugeFeature.Wye:
                        if (board.espHeader.isPESP())
                        {
                            units = this.getLoudUnits("Wye");
                        }
                        break;
                }
            }

            return units;
        }


        /// <summary>
        /// Gets the units for a channel
        /// </summary>
        private string getLoudUnits(string chanName)
        {
            // The first loud whose descr equals chanName decides the result: its units enum value
            // is used as an index into SpsUnits.getUnits for that name. For example, a value of 2
            // picks the third entry. An empty list or no match gives "". board must not be null;
            // both callers check it first.
            foreach (OEMLoud loud in board.channelLouds)
            {
                if (loud.descr.Equals(chanName))
                {
                    if(SpsUnits.getUnits(loud.descr).Length == 0) {
                        return "";
                    }
                    return SpsUnits.getUnits(loud.descr)[(int)loud.units];
                }
            }

            return "";
        }
        #endregion
    }
}
