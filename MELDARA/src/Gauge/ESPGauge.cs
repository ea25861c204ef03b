/*
 * Holds the state of one ESP gauge and turns its setup text and data lines into typed readings.
 * setPrompt sets the format flags from the prompt text, and setDefaultModel uses the prompt, the
 * model and enabledStr to pick a toolType and create the ESPConfig. hasFeature then answers per
 * feature from the config's channel flags, a table of model names, or enabledStr. startRun builds
 * dataCols from the two header rows, parseData uses that map to send each field of a line through
 * setPoint into a GaugePoint, and calculateMotorResistor finds a motor RTD resistor value from
 * averages at set temperature levels.
 */
using System;
using System.Linq;

namespace MELDARA.Gauge
{
    public class ESPGauge : BaseGauge
    {
        #region memembers

        /// <summary>
        /// setPrompt sets isMulti, isMultiV and isStreaming together from the prompt text. isPiezo
        /// is set by setPrompt and by setDefaultModel, and it switches which channel indexes
        /// hasFeature reads.
        /// </summary>
        public bool isMulti;
        public bool isMultiV; //multi version, uses more data columns    
        public bool isVibrate; //has vibration columns
        public bool isValue; //special streaming format
        public bool isStreaming;
        public bool isPiezo;
        public bool isTwoWay;

        /// <summary>
        /// The constructor sets this to "", so the Contains and Equals calls in setDefaultModel and
        /// setPrompt have a string to work on even before setPrompt is called.
        /// </summary>
        private string prompt;
        /// <summary>
        /// A comma-separated list. Every reader skips its first item and treats the rest as channel
        /// numbers: setDefaultModel parses them as integers, and hasFeature compares them as exact
        /// strings.
        /// </summary>
        public string enabledStr;
        /// <summary>
        /// The two header rows are read index by index. getCalHdr joins the entries at the same
        /// index with a space, and mapDataColumns pairs the first-row text with the second-row text
        /// to decide each column's data type.
        /// </summary>
        public string[] calibrationHdrs;
        public string[] calibrationHdrs2;

        public string[] auditHdrs;
        public string[] auditHdrs2;

        public string calHdr1;
        public string calHdr2;
        public string auditHdr1;
        public string auditHdr2;

        /// <summary>
        /// These codes are the values stored in dataCols and the cases of setPoint. Some of them
        /// are also used as plain numbers elsewhere: VIBE_Y and WATER_CUT size the flag array in
        /// setDefaultModel, and DTEMP_FREQ, DPRESS_FREQ and VIBE_X serve as channel indexes 10, 11
        /// and 12 in hasFeature and FillHighSpeedChannels.
        /// </summary>
        public const int COL_OFF = 0;
        public const int DATE = 1;
        public const int YEAR = 2;
        public const int TIME = 3;
        public const int PRESSURE = 4;
        public const int TEMPERATURE = 5;
        public const int SERIAL = 6;
        public const int PRESS_FREQ = 7; //motor p freq, intake p freq, pip p freq
        public const int MOTOR_RDTOHMS = 8; //orY, c2-r
        public const int TEMP_FREQ = 9; //motor t freq, intake t freq, pip t freq
        public const int DTEMP_FREQ = 10; //discharge t freq
        public const int DPRESS_FREQ = 11; //discharge p freq
        public const int VIBE_X = 12;
        public const int VIBE_Y = 13;
        public const int VIBE_TEMPFREQ = 14; //t-vibe
        public const int WATER_CUT = 15;
        public const int LINE_ADC = 16; //V+ v.v15, v16
        public const int SPARE1 = 17; //bh, v.v17 - only 2500 11 channel with s0 = true
        public const int TEMP_CALC = 18;
        public const int PRESS_CALC = 19;
        public const int DPRESS_CALC = 20;
        public const int LINE_VOLT = 21; //higher esp-fw100 Line Voltage -PPV v.v31, v33
        public const int AUDIT_TEMP = 22;
        public const int AUDIT_PRESS = 23;
        public const int AUDIT_DTEMP = 24;
        public const int AUDIT_DPRESS = 25;
        public const int AUDIT_VTEMP = 26;
        public const int DTEMP_CALC = 27;
        public const int VTEMP_CALC = 28;
        public const int VIBE_X_MAX = 29;
        public const int VIBE_Y_MAX = 30;
        public const int TEMP_RTD_FREQ = 31;
        public const int MOTOR_CAL_FREQ = 32; //mS0 - MOTOR second freq (with resistor)
        public const int WYE = 33; //mS1 - WYE freq (using secondary freq with tfreq)
        public const int MAX_COLS = 24;

        /// <summary>
        /// Entry i gives the data type of the i-th field after the date and serial fields. A value
        /// of 0 (COL_OFF) marks an unmapped field, which setPoint ignores because it has no case
        /// for 0.
        /// </summary>
        public int[] dataCols = new int[14]; //data column map
        /// <summary>
        /// parseData rejects any line whose field count is not exactly this number.
        /// </summary>
        public int expectedCols;
        public int expectedColsMapped; //expected columns with data

        public ESPConfig config;
        public int toolType; //1-legacy, 2-c,q 2500 with vx, 3-cq 2500 with wc lv, 4-cq 3500 KTC, 5-cq 3500 HT, 6-cs 2500 vic, 7-cs 2500 vix
                            // 8-qs 2500 vic, 9-qs 2500 vix, 10-cs 5.0 s2/s3, 11-qs 5.0 s2/s3

        public double[,] motorTempLevels;
        /// <summary>
        /// calculateMotorResistor interpolates to this temperature between the levels near 212 and
        /// 257.
        /// </summary>
        public const double MotorRTDRefTemp = 219d;
        /// <summary>
        /// calculateMotorResistor uses this when motorResistor is still 0.
        /// </summary>
        public const double MotorResistorRef = 1210d;
        /// <summary>
        /// If the motor ohms spread across levels reaches this value, the interpolation is skipped
        /// and motorRTDError is set.
        /// </summary>
        public const double MotorRTDDifferenceMax = 15d;
        public double intRTDRef;
        public double motorRTDRef;
        public double motorResistor;
        public double intRTDMult;
        public double motorRTDMult;
        public double motorAdjustedResistor;
        public bool motorRTDError;
        public double motorRTDDifference;
        #endregion

        /// <summary>
        /// Sets every string to "" so that later Equals, Contains and StartsWith calls do not run
        /// on null. gaugeID and memToolsType start at -1.
        /// </summary>
        public ESPGauge()
        {
            variables = new System.Collections.Hashtable();
            memToolsType = this.gaugeID = -1;
            batterySN = prompt = configDate = model = type = sensor = sensor2 = sensor3 = workOrder = "";
            comm = serialNumber = firmwareRev = firmwareDate = "";
            isValue = isMulti = isMultiV = false;
        }

        #region  esp-cfg

        /// <summary>
        /// Chooses toolType from the prompt, whether the gauge is piezo, and which channel numbers
        /// appear in enabledStr. It then fills model if it is empty and creates the config with
        /// defaults for that type. Call setPrompt and set enabledStr first, because both feed the
        /// decision.
        /// </summary>
        public void setDefaultModel()
        {
            int maxVals = VIBE_Y;
            toolType = 1;
            if (GaugeTypes.isSpyPro(model) || prompt.Contains("P-ESP"))
            {
                isPiezo = true;
                toolType = ESPConfig.gtPESP;
                maxVals = WATER_CUT;
            }
            // One flag per channel number. Numbers at or above maxVals (13, or 15 for piezo) are
            // dropped.
            bool[] chack = new bool[maxVals];
            for (int i = 0; i < maxVals; i++)
            {
                chack[i] = false;
            }

            // The two trailing true arguments are passed on to splitLine unchanged. The loop below
            // starts at index 1, so the first item of enabledStr never counts as a channel.
            Common.Parser p1 = new Common.Parser();
            p1.splitLine(enabledStr, ",", true, true);
            for (int i = 1; i < p1.dataCount(); i++)
            {
                int x = 0;
                // If an item does not parse, x stays 0, so that item sets flag 0 (or flag 1 for
                // piezo).
                int.TryParse(p1[i], out x);
                // Piezo channel numbers are shifted up by one. For example, a listed 9 sets flag
                // 10.
                if (isPiezo) x++; //piezo stacker rows are 1 bigger
                if (x >= 0 && x < maxVals)
                    chack[x] = true;
            }
           
            // The checks run in order of precedence. Flag 3 is tested first. The later blocks act
            // only while toolType is still 1. For example, enabledStr "E,1,2,3" with prompt
            // "CAP-MESP" gives flags 1 to 3 and toolType 7.
            if(chack[3] && !isPiezo) //ambient temp
            {
                toolType = 3;
                if(prompt.Equals("CAP-MESP") || prompt.Equals("CStrmESP1")) //cq 2500 vx, C-p 3500 KTC, C-Flag 3500
                    toolType = 7;
                if (prompt.Equals("QTZ-MESP") || prompt.Equals("QStrmESP1"))
                    toolType = 9;
            }
            if(toolType == 1 && chack[6] && !isPiezo) //serial number
            {
                toolType = 2;
                if (prompt.Equals("CAP-MESP") || prompt.Equals("CStrmESP1"))
                    toolType = 6;
                if (prompt.Equals("QTZ-MESP") || prompt.Equals("QStrmESP1"))
                    toolType = 8;
            }
            // Only for CAP-MESP that is still type 1. Channel 11 without 5 gives 4, and 5 without
            // 11 gives 5. If both or neither are present, it stays 1.
            if(toolType == 1 && prompt.Equals("CAP-MESP"))
            {
                if (!chack[5] && chack[DPRESS_FREQ])
                    toolType = 4; //3500 Ktc I-temp
                else if (chack[5] && !chack[DPRESS_FREQ]) //3500 HT
                    toolType = 5;
            }
            // The prompt checks from here run no matter what was chosen above, so they override
            // it. C2WayESP0 restarts from 2 and moves to gtESP3500 when flag 3 is set.
            if (prompt.Equals("C2WayESP0")) //2-way 5.0
            {
                toolType = 2;
                if (chack[3]) //water cut
                    toolType = ESPConfig.gtESP3500;
            }
            if (prompt.Equals("Q2WayESP0"))
                toolType = ESPConfig.gtQTZ2Way;
            if (prompt.Equals("ValueESP2"))
                toolType = ESPConfig.gtVAL2Way;
            if (prompt.Equals("ValueESP1"))
                toolType = ESPConfig.gtESPVALUE;

            // An existing model is kept. The config is created only once, so calling this again
            // does not reset config settings chosen earlier.
            if(string.IsNullOrEmpty(model))
                model = ESPConfig.getDefaultModel(toolType);
            if (config == null)
            {
                config = new ESPConfig(this);
                config.setDefaults(toolType);
            }
        }

        /// <summary>
        /// Only acts for non-piezo gauges whose firmware value is below 2.2. It creates the config
        /// if needed and loads the older default set, choosing it by whether calibration is
        /// present.
        /// </summary>
        public void getConfigDefaults()
        {
            if (getFirmwareVal() < 2.2 && !isPiezo)
            {
                if (config == null)
                    config = new ESPConfig(this);
                config.setOldDefaults(hasCalibration());
            }
        }

        /// <summary>
        /// Ensures a config exists and sets its tool type before passing the gauge variables to
        /// setVariables. Piezo gauges get gtPESP. Old non-piezo firmware is forced to type 1, or to
        /// gtESPVALUE for a prompt starting "ESP-1500", or to 7 for model "ESP-3500".
        /// </summary>
        public void getConfigFromShowData()
        {
            if (config == null)
                config = new ESPConfig(this);
            if(isPiezo)
                config.toolType = ESPConfig.gtPESP;

            if (getFirmwareVal() < 2.2 && !isPiezo)
            {
                config.toolType = 1;
                if (prompt.StartsWith("ESP-1500"))
                    config.toolType = ESPConfig.gtESPVALUE;
                else if (model.Equals("ESP-3500"))
                    config.toolType = 7;
            }
            config.setVariables(variables, true);
        }

        #endregion

        /// <summary>
        /// Sets the format flags from the prompt. Only the first matching branch of the first chain
        /// applies, and the later blocks can then raise more flags. For example, "CStrmESP1"
        /// matches none of the first three tests and clears isMulti and isMultiV, but the Strm
        /// block sets them again along with isStreaming. The Contains checks are case-sensitive.
        /// </summary>
        public void setPrompt(string p) {
            prompt = p;
            if (prompt.Contains("Value"))
            {
                isValue = true;
                this.isMultiV = true;
                isMulti = true;
            }
            else if (prompt.Contains("v")) { //version with more columns
                this.isMulti = true;
                this.isMultiV = true;
            }
            else if(prompt.Contains("MESP")) {
                isMulti = true;
                isMultiV = false;
            }
            else { 
                this.isMulti = false;
                this.isMultiV = false;
            }

            // isStreaming and isPiezo are only ever set to true in this method. A later call with
            // a different prompt leaves them as they were.
            if (prompt.Contains("Strm") || prompt.Contains("Value") || prompt.Equals("C2WayESP0") || prompt.Equals("Q2WayESP0"))
            {
                isStreaming = true;
                this.isMulti = true;
                isMultiV = true;
            }
            if (prompt.Equals("ValueESP1"))
                model = "ESP-1500";
            // Overwrites model with "PESP", even after the ValueESP1 assignment above.
            if (prompt.Contains("PZO") || prompt.Contains("P-ESP")) //Spy Pro
            {
                model = "PESP";
                this.isMultiV = true;
                isMulti = true;
                isStreaming = true;
                isPiezo = true;
            }
        }

        public string getPrompt()
        {
            return prompt;
        }

        /// <summary>
        /// ch is used directly as an index into config.channels. config must already exist, and
        /// only a missing channel array returns null.
        /// </summary>
        public ESPChannel getChannel(int ch)
        {
            if (config.channels == null) return null;
            return config.channels[ch];
        }

        /// <summary>
        /// Rebuilds EnabledChannels from scratch by asking hasFeature about every GaugeFeature
        /// value, adding each value at most once. FeatureUnits is emptied here but not refilled.
        /// </summary>
        public override void FillEnabledChannels()
        {
            EnabledChannels.Clear();
            FeatureUnits.Clear();
            foreach (GaugeFeature enu in Enum.GetValues(typeof(GaugeFeature)))
            {
                if (hasFeature(enu) && !EnabledChannels.Contains(enu))
                    EnabledChannels.Add(enu);
            }
        }

        /// <summary>
        /// Answers from the first source that applies. If the config has an image, it uses the
        /// channel enable flags. Otherwise, if model is set, it uses a table of model names.
        /// Otherwise, if there is no config or no enabledStr, it enables everything except the
        /// Discharge or Vibration features the Channels header lacks. Otherwise it uses enabledStr.
        /// NoRealTime is always false, and TwoWay is decided last from toolType alone.
        /// </summary>
        public override bool hasFeature(GaugeFeature feature)
        {
            if (feature == GaugeFeature.NoRealTime)
                return false;
            bool enabled = false;
            // Piezo and non-piezo gauges keep some features on different channel indexes. WaterCut
            // is 8 or 9, LineVolt is 9 or 10, and VibY is 10 or 7. Flow and Spare exist only for
            // non-piezo gauges, and Wye and VibZ only for piezo. Any feature not matched here
            // stays false.
            if (config != null && config.image != null)
            {
                if (feature == GaugeFeature.ITempFreq && config.channels[2].enabled)
                    enabled = true;
                if (feature == GaugeFeature.IPressFreq && config.channels[1].enabled)
                    enabled = true;
                if (feature == GaugeFeature.DTempFreq && config.channels[4].enabled)
                    enabled = true;
                if (feature == GaugeFeature.DPressFreq && config.channels[3].enabled)
                    enabled = true;
                if (feature == GaugeFeature.MotorRTD && config.channels[5].enabled)
                    enabled = true;
                if (feature == GaugeFeature.VibX && config.channels[6].enabled)
                    enabled = true;
                if (feature == GaugeFeature.Flow && !isPiezo)
                    enabled = config.channels[7].enabled;
                if (feature == GaugeFeature.Wye && isPiezo)
                    enabled = config.channels[VIBE_X].enabled;
                if (feature == GaugeFeature.WaterCut)
                {
                    if (!isPiezo)
                    {
                        if (config.channels[8].enabled)
                            enabled = true;
                    }
                    else
                    {
                        if (config.channels[9].enabled)
                            enabled = true;
                    }
                }
                if (feature == GaugeFeature.LineVolt)
                {
                    if (!isPiezo)
                    {
                        if (config.channels[9].enabled)
                            enabled = true;
                    }
                    else
                    {
                        if (config.channels[DTEMP_FREQ].enabled)
                            enabled = true;
                    }
                }
                if (feature == GaugeFeature.VibY)
                {
                    if (!isPiezo)
                        enabled = config.channels[DTEMP_FREQ].enabled;
                    else
                        enabled = config.channels[7].enabled;
                }
                if (feature == GaugeFeature.Leakage)
                {
                    if (!isPiezo)
                        enabled = config.channels[DPRESS_FREQ].enabled;
                    else
                        enabled = config.channels[DPRESS_FREQ].enabled;
                }
                if (feature == GaugeFeature.Spare && !isPiezo)
                {
                    enabled = config.channels[VIBE_X].enabled;
                }
                if (feature == GaugeFeature.VibZ && isPiezo)
                {
                    enabled = config.channels[8].enabled;
                }
            }
            else
            {
                // The model name is compared in upper case. For a known model, only the listed
                // features are true. Any other model name enables every feature through the
                // default case.
                if (!string.IsNullOrEmpty(model)) { 
                    switch (model.ToUpper())
                    {
                        case "ESP-3500HT":
                        case "ESP-3500":
                            switch (feature)
                            {
                                case GaugeFeature.ITempFreq:
                                case GaugeFeature.IPressFreq:
                                case GaugeFeature.DPressFreq:
                                case GaugeFeature.VibX:
                                case GaugeFeature.VibY:
                                case GaugeFeature.WaterCut:
                                case GaugeFeature.LineVolt:
                                case GaugeFeature.Leakage:
                                case GaugeFeature.MotorRTD: enabled = true; break;
                            }
                            break;
                        case "ESP-2500HT":
                        case "ESP-2500":
                        case "ESP-1500":
                            switch (feature)
                            {
                                case GaugeFeature.ITempFreq:
                                case GaugeFeature.IPressFreq:
                                case GaugeFeature.VibX:
                                case GaugeFeature.VibY:
                                case GaugeFeature.WaterCut:
                                case GaugeFeature.LineVolt:
                                case GaugeFeature.Leakage:
                                case GaugeFeature.MotorRTD: enabled = true; break;
                            }
                            break;
                        case "ESP-2000":
                        case "ESP-2000HT":
                            switch (feature)
                            {
                                case GaugeFeature.ITempFreq:
                                case GaugeFeature.IPressFreq:
                                case GaugeFeature.WaterCut:
                                case GaugeFeature.LineVolt:
                                case GaugeFeature.Leakage:
                                case GaugeFeature.MotorRTD: enabled = true; break;
                            }
                            break;
                        default: enabled = true; break;
                    }
                }
        
                else if (config == null || string.IsNullOrEmpty(config.gauge.enabledStr))
                {
                    enabled = true; //default all features
                    if (variables != null)
                    {
                        // The "Channels" variable is a header string. Discharge stays on only if
                        // it contains "dP" or "dT", and Vibration only if it contains "xV" or
                        // "yV". If the variable is missing, both stay on.
                        string hdrEq = (string)variables["Channels"];
                        if (hdrEq != null)
                        {
                            if (feature == GaugeFeature.Discharge && !hdrEq.Contains("dP") && !hdrEq.Contains("dT"))
                                enabled = false;
                            if(feature == GaugeFeature.Vibration && !hdrEq.Contains("xV") && !hdrEq.Contains("yV"))
                                enabled = false;
                        }
                    }
                }
                else
                {
                    // The first item is skipped, and the rest must match a number exactly. For
                    // example, "E,2,6" enables only IPressFreq and VibX. The numbers 4 and 7, and
                    // anything unlisted, enable nothing.
                    enabled = false;
                    string[] strAry = config.gauge.enabledStr.Split(new char[] { ',' });
                    for (int i = 1; i < strAry.Length; i++)
                    {
                        if (strAry[i].Equals("1") && feature == GaugeFeature.ITempFreq)
                            enabled = true;
                        if (strAry[i].Equals("2") && feature == GaugeFeature.IPressFreq)
                            enabled = true;
                        if (strAry[i].Equals("3") && feature == GaugeFeature.DPressFreq)
                            enabled = true;
                        if (strAry[i].Equals("5") && feature == GaugeFeature.MotorRTD)
                            enabled = true;
                        if (strAry[i].Equals("6") && feature == GaugeFeature.VibX)
                            enabled = true;
                        if (strAry[i].Equals("8") && feature == GaugeFeature.WaterCut)
                            enabled = true;
                        if (strAry[i].Equals("9") && feature == GaugeFeature.LineVolt)
                            enabled = true;
                        if (strAry[i].Equals("10") && feature == GaugeFeature.VibY)
                            enabled = true;
                        if (strAry[i].Equals("11") && feature == GaugeFeature.Leakage)
                            enabled = true;
                    }
                }
            }
            // TwoWay is worked out from toolType alone and overrides everything above.
            if (feature == GaugeFeature.TwoWay)
            {
                enabled = (toolType == ESPConfig.gtCap2Way || toolType == ESPConfig.gtQTZ2Way || toolType == ESPConfig.gtVAL2Way || toolType == ESPConfig.gtPESP || toolType == ESPConfig.gtESP3500 || toolType == ESPConfig.gtESP2500);
            }
            return enabled;
        }

        /// <summary>
        /// Appends a two-letter code for each channel with streaming enabled. The list is not
        /// cleared here, so codes build up if this runs more than once. Both branches need config
        /// and its channels. toolType is compared with 11, the value of DPRESS_FREQ, and that
        /// branch reads WC, LV, VY, WY and VZ from the same indexes that hasFeature uses for piezo
        /// gauges.
        /// </summary>
        public override void FillHighSpeedChannels()
        {
            if (toolType == DPRESS_FREQ)
            {
                if (config.channels[1].streamEnabled)
                    HighSpeedChannels.Add("IP");
                if (config.channels[2].streamEnabled)
                    HighSpeedChannels.Add("IT");
                if (config.channels[3].streamEnabled)
                    HighSpeedChannels.Add("DP");
                if (config.channels[4].streamEnabled)
                    HighSpeedChannels.Add("DT");
                if (config.channels[5].streamEnabled)
                    HighSpeedChannels.Add("MT");
                if (config.channels[6].streamEnabled)
                    HighSpeedChannels.Add("VX");
                if (config.channels[VIBE_X].streamEnabled)
                    HighSpeedChannels.Add("WY");
                if (config.channels[9].streamEnabled)
                    HighSpeedChannels.Add("WC");
                if (config.channels[DTEMP_FREQ].streamEnabled)
                    HighSpeedChannels.Add("LV");
                if (config.channels[7].streamEnabled)
                    HighSpeedChannels.Add("VY");
                if (config.channels[DPRESS_FREQ].streamEnabled)
                    HighSpeedChannels.Add("LA");
                if (config.channels[8].streamEnabled)
                    HighSpeedChannels.Add("VZ");
            }
            else
            {
                // This channel-to-code layout matches the one hasFeature uses for non-piezo
                // gauges: WC at 8, LV at 9, VY at 10 and LA at 11.
                if (config.channels[1].streamEnabled)
                    HighSpeedChannels.Add("IP");
                if (config.channels[2].streamEnabled)
                    HighSpeedChannels.Add("IT");
                if (config.channels[3].streamEnabled)
                    HighSpeedChannels.Add("DP");
                if (config.channels[5].streamEnabled)
                    HighSpeedChannels.Add("MT");
                if (config.channels[6].streamEnabled)
                    HighSpeedChannels.Add("VX");
                if (config.channels[8].streamEnabled)
                    HighSpeedChannels.Add("WC");
                if (config.channels[9].streamEnabled)
                    HighSpeedChannels.Add("LV");
                if (config.channels[DTEMP_FREQ].streamEnabled)
                    HighSpeedChannels.Add("VY");
                if (config.channels[DPRESS_FREQ].streamEnabled)
                    HighSpeedChannels.Add("LA");
       
            }
        }


        /// <summary>
        /// Joins the two header rows at one index. For example, "INTAKE" and "PRES" give "INTAKE
        /// PRES". If the first row is missing, the result starts with a space. The index must be
        /// valid for each row that is present.
        /// </summary>
        public string getCalHdr(int index)
        {
            string hdr;
            if (calibrationHdrs != null)
                hdr = calibrationHdrs[index];
            else
                hdr = "";
            if (calibrationHdrs2 != null)
                hdr += " "+calibrationHdrs2[index];
            return hdr;
        }
        public string getAuditHdr(int index)
        {
            string hdr;
            if (auditHdrs != null)
                hdr = auditHdrs[index];
            else
                hdr = "";
            if (auditHdrs2 != null)
                hdr += " " + auditHdrs2[index];
            return hdr;
        }

        /// <summary>
        /// Counts only the first header row. The second row may have a different length.
        /// </summary>
        public int getCalHdrCount() { 
            int count; 
            if(calibrationHdrs != null) 
                count = calibrationHdrs.Length; 
            else
                count = 0;
            return count;
        }

        public int getAuditHdrCount() {
            int count;
            if (auditHdrs != null)
                count = auditHdrs.Length;
            else
                count = 0;
            return count;
        }

        /// <summary>
        /// Runs the base start first, then maps the columns. "B" uses the fixed measurement map,
        /// "C" maps from the calibration headers, and any other value maps from the audit headers.
        /// </summary>
        public override void startRun(GaugeStorageMode mode, GaugePointType dPointType, string datatype, bool saveToDB)
        {
            base.startRun(mode, dPointType, datatype, saveToDB);
            if (datatype == "B") //just mapping for relative Gs
                mapMeasureDataColumns();
            else
                mapDataColumns(datatype);
        }

        /// <summary>
        /// True once any position holds a data type, which means one of the mapping methods has
        /// filled dataCols.
        /// </summary>
        public bool hasDataMap()
        {
            for (int i = 0; i < dataCols.Length; i++)
            {
                if (dataCols[i] != 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds dataCols by walking the second header row with c and the first row with h. Each
        /// second-row cell takes one dataCols position, and at most 12 positions are filled. A pair
        /// that matches no rule leaves 0 at its position, so parseData skips that field.
        /// </summary>
        public void mapDataColumns( string dataType)
        {
            expectedCols = 0;
            string hdr;
            string hdr2;
            string[] hdrs;
            string[] hdrs2;

            for (int i = 0; i < dataCols.Length; i++)
            {
                dataCols[i] = 0;
            }
            if (dataType.Equals("C"))
            {
                hdrs = calibrationHdrs;
                hdrs2 = calibrationHdrs2;
            }
            else
            {
                hdrs = auditHdrs;
                hdrs2 = auditHdrs2;
            }
            // If either row is missing, the method returns with expectedCols at 0 and
            // expectedColsMapped unchanged, so parseData rejects every line until the columns are
            // mapped again.
            if (hdrs == null || hdrs2 == null)
                return;
            
            // The longer row sets the column count, and the two extra fields are the date and
            // serial number. For example, rows of 3 and 4 cells give 6.
            if (hdrs.Length >= hdrs2.Length)
                expectedCols = hdrs.Length;
            else
                expectedCols = hdrs2.Length;

            //add two for date and serial number
            expectedCols += 2;

            //Realtime Min G gets combined with Max G
            for (int i = 1; i < VIBE_Y; i++)
            {
                // Index 0 is not checked here. At most one MIN_G lowers the count, so the 3-and-4
                // example drops to 5 when hdrs2[1] is "MIN_G".
                if (i < hdrs2.Length && hdrs2[i].Equals("MIN_G"))
                {
                    expectedCols--;
                    break;
                }
            }

            int c = 0;
            int h = 0;
            for (int i = 1; i < VIBE_Y; i++)
            {
                // The walk stops once the first row runs out. Passes where c has passed the end of
                // the second row do nothing.
                if (h >= hdrs.Length) break;
                hdr = hdrs[h];
                if (c < hdrs2.Length)
                {
                    hdr2 = hdrs2[c];
                    // h advances for every pair except MIN_G. There, --h restores it, so the
                    // following cell, usually MAX_G, is paired with the same first-row header.
                    h++;
                    if (hdr2.Equals("MIN_G") || hdr2.Equals("MAX_G"))
                    {
                        // Example: hdrs ["INTAKE","VIBE X","WATER"] and hdrs2
                        // ["PRES","MIN_G","MAX_G","CUT"] map to PRESS_FREQ, VIBE_X, VIBE_X_MAX and
                        // WATER_CUT at positions 0 to 3.
                        if (hdr2.Equals("MIN_G"))
                            hdr = hdrs[--h];
                        if (hdr.Contains("X"))
                        {
                            if (hdr2.Equals("MIN_G"))
                                dataCols[c] = VIBE_X;
                            else
                                dataCols[c] = VIBE_X_MAX;
                        }
                        if (hdr.Contains("Y"))
                        {
                            if (hdr2.Equals("MIN_G"))
                                dataCols[c] = VIBE_Y;
                            else
                                dataCols[c] = VIBE_Y_MAX;
                        }
                    }
                    else if (hdr.Equals("VIBE X") || hdr.Equals("VIB X"))
                    {
                        if (hdr2.Equals("ABS Gs") || hdr2.Equals("Gs") || hdr2.Equals("% DUTY"))
                            dataCols[c] = VIBE_X;
                    }

                    else if (hdr.Equals("VIBE Y") || hdr.Equals("VIB Y"))
                    {
                        if (hdr2.Equals("ABS Gs") || hdr2.Equals("Gs") || hdr2.Equals("% DUTY"))
                            dataCols[c] = VIBE_Y;
                    }
                    else if (hdr.Equals("VIBE Z") || hdr.Equals("VIB Z"))
                    {
                        if (hdr2.Equals("ABS Gs") || hdr2.Equals("Gs") || hdr2.Equals("% DUTY"))
                            dataCols[c] = SPARE1;
                    }
                    else if (hdr.Equals("WATER") && (hdr2.Equals("CUT") || hdr2.Equals("ADC")))
                    {
                        dataCols[c] = WATER_CUT;
                    }
                    else if (hdr.StartsWith("LINE"))
                    {
                        // The first-row header "LINEV" gives LINE_VOLT whatever the second row
                        // says.
                        if (hdr2.Equals("VOLT") || hdr.Equals("LINEV"))
                            dataCols[c] = LINE_VOLT;
                        else if (hdr2.Equals("ADC") || hdr2.Contains("AMP"))
                            dataCols[c] = LINE_ADC;
                    }
                    else if (hdr.Equals("MOTOR"))
                    {
                        if (hdr2.Equals("TEMP") || hdr2.Equals("RTD OHMs") || hdr2.Equals("RTD FREQ"))
                            dataCols[c] = MOTOR_RDTOHMS;
                        else if (hdr2.Equals("CAL FREQ"))
                            dataCols[c] = MOTOR_CAL_FREQ;
                   }

                    else if(hdr.Equals("INT TEMP"))
                    {
                        if (hdr2.Equals("CAL FREQ"))
                            dataCols[c] = TEMP_FREQ;
                        // 31 is the value of TEMP_RTD_FREQ, and setPoint stores it in
                        // dischTempFreq.
                        if(hdr2.Equals("RTD FREQ"))
                            dataCols[c] = 31;
                    }
                    else if(hdr.Equals("INT PRES"))
                    {
                        dataCols[c] = PRESS_FREQ;
                    }

                    else if(hdr.Equals("INTAKE") || hdr.Equals("INLET"))
                    {
                        if (hdr2.Equals("TEMP"))
                            dataCols[c] = TEMP_FREQ;
                        if (hdr2.Equals("TEMP FREQ"))
                            dataCols[c] = TEMP_FREQ;
                        if (hdr2.Equals("PRES") || hdr2.Equals("PRESS") ||hdr2.Equals("PRES FREQ"))
                            dataCols[c] = PRESS_FREQ;
                        if(hdr2.Equals("RTD OHMs"))
                            dataCols[c] = TEMP_FREQ;
                    }
                    else if (hdr.Equals("OUTLET") || hdr.Equals("DISCH")) {
                        if (hdr2.Equals("TEMP"))
                            dataCols[c] = DTEMP_FREQ;
                        if (hdr2.Equals("TEMP FREQ"))
                            dataCols[c] = DTEMP_FREQ;
                        if (hdr2.Equals("PRES") || hdr2.Equals("PRESS") || hdr2.Equals("PRES FREQ"))
                            dataCols[c] = DPRESS_FREQ;
                        if (hdr2.Equals("RTD OHMs"))
                            dataCols[c] = DTEMP_FREQ;
                    }
                    else if (hdr2.Equals("WYE") || hdr.Equals("WYE"))
                    {
                        // Matches "WYE" in either row.
                        dataCols[c] = WYE;
                    }
                    // c advances once per second-row cell, whether or not the pair was mapped.
                    c++;
                }
            }

            // Counts how many positions received a data type.
            expectedColsMapped = 0;
            for (int i = 0; i < dataCols.Length; i++)
            {
                if (dataCols[i] != 0)
                    expectedColsMapped++;
            }
        }


        /// <summary>
        /// Fixed map for relative-G measurement data, which fills positions 0 to 11. Positions 12
        /// and 13 stay 0, and both counts are set to 14, so parseData needs lines of exactly 14
        /// fields.
        /// </summary>
        public void mapMeasureDataColumns()
        {
            for (int i = 0; i < dataCols.Length; i++)
            {
                dataCols[i] = 0;
            }
            dataCols[0] = TEMP_FREQ; //0
            dataCols[1] = TEMP_RTD_FREQ;
            dataCols[2] = PRESS_FREQ;
            dataCols[3] = MOTOR_CAL_FREQ;
            dataCols[4] = MOTOR_RDTOHMS;

            dataCols[5] = VIBE_X;  //5
            dataCols[6] = VIBE_X_MAX;
            dataCols[7] = WATER_CUT;
            dataCols[8] = LINE_VOLT;
            dataCols[9] = VIBE_Y;
            dataCols[10] = VIBE_Y_MAX;//10
            dataCols[11] = LINE_ADC;
            expectedCols = expectedColsMapped = 14;
        }
       
        /// <summary>
        /// With a date, field 1 holds the serial number and data starts at field 2. Without a date,
        /// the serial number is field 0 and data starts at field 1. The point is left untouched
        /// when the line is rejected for its field count or serial number.
        /// </summary>
        public bool parseData(GaugePoint point, DateTime dtData, string data, bool hasDate = true)
        {
            int cIndex = 2;
            if (!hasDate)
                cIndex = 1;
            Common.Parser p = new Common.Parser();
            p.splitLine(data, ",", true, true);
            if (p.dataCount() != expectedCols)
                return false;
            // When serialNumber is "modifyit", the first line adopts that line's serial number,
            // and later lines must then match it.
            if (!p[cIndex - 1].Equals(serialNumber))
            {
                if (serialNumber.Equals("modifyit"))
                    serialNumber = p[cIndex - 1];
                else
                    return false;
            }
            point.dt = dtData;
            // Sends one consecutive field to each of the 14 dataCols positions. Positions holding
            // 0 are passed through and ignored by setPoint.
            for (int i = 0; i < dataCols.Length; i++)
            {
                setPoint(point, dataCols[i], p[cIndex]);
                cIndex++;
            }
            return true;
        }


        /// <summary>
        /// Parses val and stores it in the GaugePoint member chosen by dtype. A value that does not
        /// parse is stored as 0. Codes with no case, including 0, DTEMP_CALC and VTEMP_CALC, change
        /// nothing.
        /// </summary>
        public static void setPoint(GaugePoint point, int dtype, string val)
        {
           double x = 0;
           double.TryParse(val, out x);
           switch (dtype)
            {
                // 31 (TEMP_RTD_FREQ) and 32 (MOTOR_CAL_FREQ) share targets with DTEMP_FREQ and
                // SPARE1, so whichever of the pair is mapped later in dataCols wins.
                case 31: point.dischTempFreq = x; break;
                case 32: point.spare1 = x; break; //calibration frequency
                case TEMP_FREQ: point.tempFreq = x; break; 
                case PRESS_FREQ: point.pressFreq = x; break; 
                case DTEMP_FREQ: point.dischTempFreq = x; break;
                case DPRESS_FREQ: point.dischPressFreq = x; break;
                case VIBE_X: point.vibeX = x; break;
                case VIBE_Y: point.vibeY = x; break;
                case VIBE_X_MAX: point.vibeTempFreq = x; break; //lower V101 firmware - x = vibe_x_max, y = vibe_y_max, r = vibe_temp_te
                case VIBE_Y_MAX: point.vibeCalcTe = x; break;
                case VIBE_TEMPFREQ: point.vibeTempFreq = x; break; //v105 T-Vibe freq
                case MOTOR_RDTOHMS: point.motorRTDOhms = x; break; //temp RTD ohms
                case WATER_CUT: point.waterCut = x; break; //v101 and higher water cut (AC-ESP 3500) - X column exchanges water cut and  spare1
                case LINE_ADC: point.lineADC = x; break;  //v101 line amps or line ADC 
                case LINE_VOLT: point.lineVolt = x; break;
                case TEMP_CALC: point.calcTe = x; break;
                case PRESS_CALC: point.calcPr = x; break;
                case DPRESS_CALC: point.dischCalcPr = x; break;
                // The audit codes write the same value into both the calculated field and the
                // frequency field.
                case AUDIT_TEMP: point.calcTe = x; point.tempFreq = x; break;
                case AUDIT_PRESS: point.calcPr = x; point.pressFreq = x; break;
                case AUDIT_DTEMP: point.dischCalcTe = x; point.dischTempFreq = x; break;
                case AUDIT_DPRESS: point.dischCalcPr = x; point.dischPressFreq = x; break;
                case AUDIT_VTEMP: point.vibeCalcTe = x; point.vibeTempFreq = x; break; //audit T-Vibe calc and freq
                case DTEMP_CALC: break;
                case VTEMP_CALC: break;
                case SPARE1: point.spare1 = x; break; //spare1 only exists on 2500 11 channel cal with piezo true
                // WYE writes the same member as VIBE_Y_MAX.
                case WYE:
                    point.vibeCalcTe = x;
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Channel 5 is the one hasFeature reads for MotorRTD. Nothing happens if config, its
        /// channels or that channel is missing.
        /// </summary>
        public void setMotorResistor(double resistance) { 
            if(config == null || config.channels == null) return;
            ESPChannel ch = config.channels[5];
            if (ch != null)
            {
                ch.resistor = resistance;
            }
        }

        /// <summary>
        /// Interpolates the average temperature and the motor ohms to 219 between the levels near
        /// 212 and 257, then derives the adjusted resistor from them. sensors and dataManager must
        /// be available. If a level is missing or the ohms spread is too large, it flags an error
        /// and keeps the plain resistor.
        /// </summary>
        public void calculateMotorResistor()
        {
            if (motorResistor == 0d)
                motorResistor = MotorResistorRef;            
            
            MELDARA.Cal.CalibrationData cData = null;
            // Uses the calibration of the first sensor that has one.
            foreach(GaugeSensor s in sensors) {
                if (s.calibration != null) {
                    cData = s.calibration;
                    break;
                }
            }
            double[] dataLevels;
            if (cData != null && cData.calTemps[0] != null)
            {
                dataLevels = cData.getTemperatures();
            }
            else
            {
                // Used when there is no calibration with temperatures: six levels from 77 to 302,
                // 45 apart, which include 212 and 257.
                dataLevels = new double[6];
                dataLevels[0] = 77;
                dataLevels[1] = 122;
                dataLevels[2] = 167;
                dataLevels[3] = 212;
                dataLevels[4] = 257;
                dataLevels[5] = 302;
            }

            motorTempLevels = new double[3, dataLevels.Length];
            int level1 = -1;
            int level2 = -1;
            motorRTDError = false;
            // A level counts as 212 or 257 if it lies within 3 of that value. If several levels
            // match, the last one wins.
            double tConsideration = 3;
            double motorSet = 0;
            motorRTDDifference = 0;
            for (int i = 0; i < dataLevels.Length; i++)
            {
                double avgTemp;
                double motorOhms = avgTemp = 0;
                int pts= 0;

                // getAverageMotorRTD fills avgTemp and motorOhms for this level, and both start at
                // 0 before the call.
                dataManager.getAverageMotorRTD(dataLevels[i], ref pts, ref avgTemp, ref motorOhms);
               
                if (dataLevels[i] >= 212 - tConsideration && dataLevels[i] <= 212 + tConsideration)
                    level1 = i;
                if (dataLevels[i] >= 257 - tConsideration && dataLevels[i] <= 257 + tConsideration)
                    level2 = i;

                motorTempLevels[0, i] = dataLevels[i];
                motorTempLevels[1, i] = avgTemp;
                motorTempLevels[2, i] = motorOhms;

                //check for bad data sets
                if (motorSet == 0) motorSet = motorOhms;
                else {
                    // motorSet holds the first nonzero ohms reading. motorRTDDifference becomes
                    // the largest gap between it and any later nonzero reading. Readings of 0 are
                    // left out.
                    if (motorOhms != 0) {
                        double diff = Math.Abs(motorSet - motorOhms);
                        if (diff > motorRTDDifference)
                            motorRTDDifference = diff;
                    }
                }
            }

            // Example: average temperatures 210 and 255 and ohms 1200 and 1209 at the two levels,
            // with a spread of 9. That gives intRTDRef = 210 + 7·45/45 = 217 and motorRTDRef =
            // 1200 + 7·9/45 = 1201.4.
            if(level2 >= 0 && level1 >= 0 && motorRTDDifference < MotorRTDDifferenceMax) {
                intRTDRef = motorTempLevels[1,level1] + (((MotorRTDRefTemp-212) * (motorTempLevels[1, level2] - motorTempLevels[1, level1])) / (257-212));
                motorRTDRef = motorTempLevels[2,level1] + ((( MotorRTDRefTemp-212) * (motorTempLevels[2, level2] - motorTempLevels[2, level1])) / (257-212));

                // With the default 1210, motorRTDMult = 1201.4/1210, so the adjusted resistor is
                // 217·1210/1201.4, about 218.55.
                intRTDMult = intRTDRef / motorResistor;
                motorRTDMult = motorRTDRef / motorResistor;

                // When intRTDRef or motorRTDRef is zero its multiplier is zero, so the resistor falls back to its
                // reference value and the error flag is raised.
                if (intRTDMult != 0 && motorRTDMult != 0) {
                    motorAdjustedResistor = intRTDRef / motorRTDMult;
                }
                else
                {
                    motorAdjustedResistor = motorResistor;
                    motorRTDError = true;
                }
            }
            else {
                motorRTDError = true;
                motorAdjustedResistor = motorResistor;
            }
            
        }
    }
}
