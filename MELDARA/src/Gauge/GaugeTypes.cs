/*
 * Maps a gauge model name to a communication type, a numeric type code, an accuracy spec and the
 * matching gauge and I/O objects, using the hard-coded tables here and the BaseGaugeTypes, Gauges
 * and accuracy records reached through the "CalData" connection. Most lookups start from
 * getComType, which asks BaseGaugeTypes for one matching row and otherwise falls back to substring
 * rules; getGauge and getGaugeIO then switch on that label. getAccuracySpec first searches
 * GaugeAccuracy records and otherwise uses gaugeTypes to pick a group in accuracySpecs. The one
 * piece of mutable static state is defaultStorageMode, which setDefaultStorageMode changes for
 * every later two-argument getGaugeIO call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

using MELDARA.Common;
using MELDARA.Cal;

namespace MELDARA.Gauge
{
    /// <summary>
    /// Besides the static lookups, an instance holds one BaseGaugeTypes row, filled by
    /// getGaugeTypesWhere and written back by updateGaugeType.
    /// </summary>
    public class GaugeTypes
    {
        /// <summary>
        /// One built-in model entry: its numeric type code, its model name and the slot in
        /// accuracySpecs that holds its default accuracy spec.
        /// </summary>
        protected struct GaugeTypeRec
        {
            public GaugeTypeRec(int t, string m,int accgroup)
            {
                type = t;
                model = m;
                accuracyGroup = accgroup;
                // This constructor has no spec-id argument, so every entry in gaugeTypes carries
                // zero here.
                gaugeSpecID = 0;
            }

            public int gaugeSpecID;
            public int type;
            public string model;
            /// <summary>
            /// Read by getAccuracySpec as an index into accuracySpecs, so it must stay within 0..7
            /// while that array has eight entries.
            /// </summary>
            public int accuracyGroup;
 
        }

        /// <summary>
        /// Fallback accuracy specs, one per accuracy group; the slot order matches the Acc*
        /// constants (AccESP = 0 up to AccQXDCR = 7) and the accuracyGroup values in gaugeTypes, so
        /// reordering entries changes which spec every model gets.
        /// </summary>
        protected static GaugeSpec[] accuracySpecs = {
            new GaugeSpec("ESP", true, true, false, 0.1, 0.3, -1, -1, 2, 60, 2555,4555, 0.5, 2, true, false, null,2),
            new GaugeSpec("QESP", true, true, true, 0.015, 0.032, -1, -1, 0.5, 60, 2555, 4555, 0.032, 0.5, true, false, null, 2),
            new GaugeSpec("QMR", true, true, true, 0.0125, -1, 0.02, -1, 0.2, 60, 2555, 4555, 0.02, 0.2, true, false, null, 2),
            new GaugeSpec("PMR", true, true, true, 0.0125, -1, 0.05, -1, 0.3, 60, 2555, 4555, 0.05, 0.3, true, false, null, 2),
            new GaugeSpec("PCP", true, true, true, 0.1, 0.3, 0.5, -1, 1, 60, 1000, 4555, 0.5, 1, true, true, null, 2),
            new GaugeSpec("QWHG", true, true, true, -1 , -1, -1, 3.2, 0.3, 60, 1000, 4555, -1, -1, true, true, null, 2),
            new GaugeSpec("QUARTZ", true, true, true, -1 , -1, -1, 3.2, 0.2, 60, 1000, 4555, 3.2, 0.2, true, true, null, 2),
            new GaugeSpec("QXDCR", true, true, true, 0.01, -1 ,0.02, -1, 0.2, 60, 1000, 4555, 0.02, 0.2, true, true, null, 2),
        };

        /* Table and types no longer from a file.. Now from table BaseGaugeTypes
         Fields are :
         GaugeFamily NickName ComType GaugeType
         */
        protected static GaugeTypeRec[] gaugeTypes = {
            new GaugeTypeRec(52, "ESP-1500", 0),
            new GaugeTypeRec(21, "ESP-1800", 0),
            new GaugeTypeRec(38, "ESP-1800HT", 0),
            new GaugeTypeRec(22, "ESP-2000", 0),
            new GaugeTypeRec(39, "ESP-2000HT", 0),
            new GaugeTypeRec(40, "ESP-3500", 0),
            new GaugeTypeRec(24, "ESP-2500", 0),
            new GaugeTypeRec(44, "ESP-2500HT", 0),
            new GaugeTypeRec(45, "ESP-3000HT", 0),
            new GaugeTypeRec(45, "ESP-3000HT", 0),
            new GaugeTypeRec(59, "PESP", 0),
            new GaugeTypeRec(57, "ESP-3500HT", 0),
            new GaugeTypeRec(25, "QESP-3000", 1),
            new GaugeTypeRec(43, "QESP-2500", 1),
            new GaugeTypeRec(46, "QESP-3000HT", 1),
            new GaugeTypeRec(47, "QESP-3500HT", 1),
            new GaugeTypeRec(41, "QESP-3500", 1),
            new GaugeTypeRec(42, "FSK", 4),
            new GaugeTypeRec(60, "P-4000", 4),
            new GaugeTypeRec(16, "QTIEG", 6),
            new GaugeTypeRec(10, "QPG-820", 6),
            new GaugeTypeRec(5, "Quartz", 2),
            new GaugeTypeRec(18, "Integra QMR", 2),
            new GaugeTypeRec(29, "Integra QMR-T", 2),
            new GaugeTypeRec(58, "QMR GRCWIN", 2),
            new GaugeTypeRec(27, "Enduro PMR", 3),
            new GaugeTypeRec(23, "PCP-2000", 4),
            new GaugeTypeRec(49, "PCP-2300", 4),
            new GaugeTypeRec(30, "PCP-3000", 4),
            new GaugeTypeRec(31, "PCP-3500", 4),
            new GaugeTypeRec(55, "PCP-4500", 4),
            new GaugeTypeRec(56, "PCP-5000", 4),
            new GaugeTypeRec(54, "C-4000", 4),
            new GaugeTypeRec(54, "C-4500", 4),
            new GaugeTypeRec(48, "C-5500", 4),
            new GaugeTypeRec(56, "C-5000", 4),
            new GaugeTypeRec(7, "WHG-730", 5),
            new GaugeTypeRec(35, "WHG-2000", 5),
            new GaugeTypeRec(13, "WHG-730Q", 5),
            new GaugeTypeRec(61, "QTD", 7),
            new GaugeTypeRec(62, "QTA", 7),
        };

        /// <summary>
        /// Public codes 0 to 7, one per name in this list.
        /// </summary>
        public const int ems2000Rev0EMS2000Gauge = 0;
        public const int ems2000Rev0QMS2000Gauge = 1;
        public const int ems2000Rev0EMS2200Gauge = 2;
        public const int ems2000Rev0QMS2200Gauge = 3;
        public const int ems2000Rev0WHMG2200Gauge = 4;
        public const int ems2000Rev0DST2000Gauge = 5;
        public const int ems2000Rev0QDST2200Gauge = 6;
        public const int ems2000Rev0DST2200Gauge = 7;

        /// <summary>
        /// Each value is one more than the previous, running from 0 (EPG520) to 62 (QTA); they
        /// equal the type codes used in gaugeTypes, e.g. ESP1800 = 21 as for "ESP-1800" and PESP =
        /// 59 as for "PESP". Inserting or moving a line shifts every later value and breaks that
        /// agreement.
        /// </summary>
        private const int EPG520 = 0;
        private const int EPG720 = EPG520 + 1;
        private const int ERPG300 = EPG720 + 1;
        private const int MSM800 = ERPG300 + 1;
        private const int ETG540 = MSM800 + 1;
        private const int Quartz = ETG540 + 1;
        private const int Surveyor = Quartz + 1;
        private const int WHG730 = Surveyor + 1;
        private const int EMS2000 = WHG730 + 1;
		private const int QMS2000 = EMS2000 + 1;
		private const int QPG820 = QMS2000 + 1;
        private const int EMS2200 = QPG820 + 1;
        private const int QMS2200 = EMS2200 + 1;
        private const int WHG730Q = QMS2200 + 1;
        private const int WHMG2200 = WHG730Q+1;
        private const int DST2000 = WHMG2200 + 1;
        private const int QPGTieg = DST2000 + 1;
        private const int ERPG3000 = QPGTieg + 1;
        private const int IntegraQMR = ERPG3000 + 1;
        private const int QDST2200 = IntegraQMR + 1;
        private const int DST2200 = QDST2200 + 1;
        public const int ESP1800 = DST2200 + 1;
        public const int ESP2000 = ESP1800 + 1;
        private const int PCP2000 = ESP2000 + 1;
        private const int ESP2500 = PCP2000 + 1;
        private const int QESP3000 = ESP2500 + 1;
        private const int IntegraQDST = QESP3000 + 1;
        private const int EnduroPMR = IntegraQDST + 1;
        private const int IntegraDST = EnduroPMR + 1;
        private const int IntegraQMRT = IntegraDST + 1;
        private const int PCP3000 = IntegraQMRT + 1;
        private const int PCP3500 = PCP3000 + 1;
        private const int MESP2500 = PCP3500 + 1;
        private const int MESP3000 = MESP2500 + 1;
        private const int QMESP3000 = MESP3000 + 1;
        private const int WHG2000 = QMESP3000 + 1;
        private const int QESP3000C = WHG2000 + 1;
        private const int TritonQMR = QESP3000C + 1;
        private const int ESP1800HT = TritonQMR + 1;
        private const int ESP2000HT = ESP1800HT + 1;
        private const int ESP3500 = ESP2000HT + 1;
        private const int QESP3500 = ESP3500 + 1;
        private const int FSK = QESP3500 + 1;
        private const int QESP2500 = FSK + 1;
        private const int ESP2500HT = QESP2500 + 1;
        private const int ESP3000HT = ESP2500HT + 1;
        private const int QESP3000HT = ESP3000HT + 1;
        private const int QESP3500HT = QESP3000HT + 1;
        private const int PCP5500 = QESP3500HT + 1;
        private const int PCP2300 = PCP5500 + 1;
        private const int QTIEG4000 = PCP2300 + 1;
        private const int WHG3500 = QTIEG4000 + 1;
        private const int ESP1500 = WHG3500 + 1;
        private const int ESP1000 = ESP1500 + 1;
        private const int PCP4000 = ESP1000 + 1;
        private const int PCP4500 = PCP4000 + 1;
        private const int PCP5000 = PCP4500+ 1;
        private const int ESP3500HT = PCP5000 + 1;
        private const int GRCWIN = ESP3500HT + 1;
        private const int PESP = GRCWIN + 1;
        private const int P4000 = PESP + 1;
        private const int QTD = P4000 + 1;
        private const int QTA = QTD + 1;

        /// <summary>
        /// Names for the slots of accuracySpecs, e.g. AccPCP = 4 is the "PCP" entry, the group of
        /// every PCP and C- model in gaugeTypes.
        /// </summary>
        private const int AccESP = 0;
        private const int AccQESP = AccESP + 1;
        private const int AccQMR = AccQESP + 1;
        private const int AccPMR = AccQMR + 1;
        private const int AccPCP = AccPMR + 1;
        private const int AccWWHG = AccPCP + 1;
        private const int AccQuartz= AccWWHG + 1;
        private const int AccQXDCR = AccQuartz + 1;


        /// <summary>
        /// Values come trimmed from BaseGaugeTypes through getGaugeTypesWhere; GaugeSpecName is not
        /// filled by that query.
        /// </summary>
        public int ID { get; set; }
        public string GaugeType { get; set; }
        public string GaugeFamily { get; set; }
        public string NickName { get; set; }
        public string ComType { get; set; }
        public string GaugeSpecName { get; set; }


        /// <summary>
        /// Case-sensitive substring test, so "NG" matches anywhere in the name, e.g. "ENDURO NG"; a
        /// null model throws.
        /// </summary>
        public static bool isMELDARAWin(string model)
        {
            if (model.Contains("GRCWIN") || model.Contains("NG"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Upper-casing first makes both tests case-insensitive, so "pesp" or "Spy" also return
        /// true.
        /// </summary>
        public static bool isSpyPro(string model)
        {
            string m = model.ToUpper();
            if (m.Contains("PESP"))
            {
                return true;
            }
            else if (m.Contains("SPY"))
            {
                return true;
            }
            return false;
        }

        public static bool isPCP(string model)
        {
            // Case-sensitive; "PCP-2000" matches but "pcp-2000" and the C- models do not.
            return model.Contains("PCP");
        }

        /// <summary>
        /// Each value is the index of its display name in MemToolsTypes, e.g. MemToolPMR = 15
        /// selects "Enduro PMR"; the two lists must keep the same order.
        /// </summary>
        private const int MemToolEMR = 0;
        private const int MemToolEFM = 1;
        private const int MemToolERPG = 2;
        private const int MemToolEMRF = 3;
        private const int MemToolEMS2000 = 4;
        private const int MemToolSEMR750 = 5;
        private const int MemToolEMS2200 = 6;
        private const int MemToolWHMG2200 = 7;
        private const int MemToolDST2000 = 8;
        public const int MemToolIntegraQMR = 9;
        public const int MemToolDST2200 = 10;
        private const int MemToolSEMR2000 = 11; // also GSC-5030 and ADDM20
        private const int MemToolIntegraQDST = 12;
        private const int MemToolScout2200 = 13;
        private const int MemToolSPS3000 = 14;
        public const int MemToolPMR = 15;
        private const int MemToolScout3000 = 16;
        public const int MemToolFIC4000 = 17;
        private const int MemToolTriton= 18;

        /// <summary>
        /// Nineteen display names, indexed 0 to 18 by the MemTool* constants; getMemToolsModel and
        /// isMemoryTool read it by position and by whole-string match.
        /// </summary>
        public static string[] MemToolsTypes = { "EMR-700/710",
        "EFM-740",
        "ERPG-300/3000",
        "EMS/QMS-700 Flash",
        "EMS/QMS-2000",
        "SEMR-750",
        "EMS/QMS-2200",
        "WHMG-2200",
        "DST-2000",
        "Integra-QMR/QMR II/QMR III/QWHMG",
        "DST/QDST-2200",
        "ADDN/GSC-5030/SEMR-2000",
        "Integra-QDST/DST",
        "Scout 2200",
        "SPS-3000",
        "Enduro PMR",
        "Scout 3000",
        "FIC-4000",
        "Triton"};


        /// <summary>
        /// Matches whole names ignoring case, not substrings: "triton" is true but "EMR-700" is
        /// false; a null type matches nothing and returns false.
        /// </summary>
        public static bool isMemoryTool(string type)
        {
            for (int i = 0; i < MemToolsTypes.Length; i++)
            {
                if (MemToolsTypes[i].Equals(type, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any index outside 0..18, such as -1 or 19, gives an empty string instead of throwing.
        /// </summary>
        public static string getMemToolsModel(int memToolsType)
        {
            string m = "";
            if (memToolsType > -1 && memToolsType < MemToolsTypes.Length)
            {
                m = MemToolsTypes[memToolsType];
            }
            return m;
        }

        /// <summary>
        /// Shared by all callers of the two-argument getGaugeIO; changing it affects every gauge
        /// I/O created afterwards.
        /// </summary>
        static GaugeStorageMode defaultStorageMode = GaugeStorageMode.SQLTable;

        public static void setDefaultStorageMode(GaugeStorageMode mode)
        {
            defaultStorageMode = mode;
        }

        /// <summary>
        /// Doubles each single quote so a value keeps to one quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null passes through, and String.Format writes it as an empty string.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Case-insensitive exact match against the built-in model names only; unlike
        /// getGaugeTypeIndex it does not retry without an HT or V suffix. A null type throws.
        /// </summary>
        public static bool isValidType(string type)
        {
            string m = type.ToUpper();
            foreach (GaugeTypeRec t in gaugeTypes)
            {
                if (t.model.ToUpper().Equals(m))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Checks type codes rather than positions, e.g. 45 is valid but 53 (ESP1000) is not, since
        /// no entry uses it.
        /// </summary>
        public static bool isValidType(int type)
        {
            foreach (GaugeTypeRec t in gaugeTypes)
            {
                if (t.type == type)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A single GaugeAccuracy record for the model is used directly; several are narrowed by
        /// pressure; otherwise the built-in group spec for the model is returned. officialSpec
        /// tells callers which path produced the result.
        /// </summary>
        public static GaugeSpec getAccuracySpec(DateTime when, string model, double maxPressure)
        {
            double adjMaxPressure = maxPressure;
            // Truncates to whole hundreds before the pressure match, e.g. 4555.9 becomes 45 and
            // then 4500; the cast truncates toward zero, so -150 becomes -100.
            adjMaxPressure = (int)(maxPressure / 100);
            adjMaxPressure = adjMaxPressure * 100;

            GaugeSpec retValue = new GaugeSpec();
            bool found = false;
            bool custom = false;

            try
            {
                //look for DB data
                List<GaugeAccuracy> accuracyRecords = GaugeAccuracy.getListWhere("");
                if (accuracyRecords.Count > 0)
                {
                    List<GaugeAccuracy> matchingRecords = new List<GaugeAccuracy>();
                    foreach (var accuracyRecord in accuracyRecords)
                    {
                        if (accuracyRecord.matchesModel(model))
                        {
                            matchingRecords.Add(accuracyRecord);
                            // Set as soon as any record names this model, even if no record later
                            // passes the pressure check; that forces officialSpec to false on the
                            // fallback path.
                            custom = true;//has custom data
                        }
                    }
                    if (matchingRecords.Count > 0)
                    {
                        int matchIndex = 0;
                        // A single model match is taken without looking at pressure.
                        if (matchingRecords.Count == 1)
                        {
                            found = true;
                        }
                        else
                        {
                            // With several matches the first one whose pressure range accepts the
                            // adjusted value wins; matchIndex counts the records tried before it.
                            // If none accepts it, found stays false and the built-in table is
                            // used.
                            foreach (var accuracyRecord in matchingRecords)
                            {
                                if (accuracyRecord.matchesPressure(adjMaxPressure))
                                {
                                    found = true;
                                    break;
                                }
                                matchIndex++;
                            }
                        }
                        if (found)
                        {
                            // Builds a new spec from the chosen record instead of editing a table
                            // entry, and marks it official.
                            GaugeAccuracy accuracySpec = matchingRecords[matchIndex];
                            retValue = new GaugeSpec();
                            retValue.group = accuracySpec.name;
                            retValue.curveFit = accuracySpec.curveFit;
                            retValue.hysteresisTest = accuracySpec.hysteresisTest;
                            retValue.repeatTest = accuracySpec.repeatTest;
                            retValue.maxCFPressError = accuracySpec.maxCFPressError;
                            retValue.maxHysteresisError = accuracySpec.maxHysteresisError;
                            retValue.maxRepeatError = accuracySpec.maxRepeatError;
                            retValue.maxOverallPressError = accuracySpec.maxOverallPressError;
                            retValue.maxCFTempError = accuracySpec.maxCFTempError;
                            retValue.auditTemp = accuracySpec.getMinAuditTemp();
                            retValue.auditPressPoints = accuracySpec.getAuditPressPoints();
                            retValue.maxAuditPressError = accuracySpec.maxAuditPressError;
                            retValue.maxAuditTempError = accuracySpec.maxAuditTempError;
                            retValue.customerCertificate = accuracySpec.customerCertificate;
                            retValue.sendCalData = accuracySpec.sendCalData;
                            retValue.id = accuracySpec.gaugeAccuracyID;
                            retValue.benchTestSpec = accuracySpec.benchTestSpec;
                            retValue.officialSpec = true;
                            retValue.curveFitIndex = accuracySpec.getModelIndex();
                        }
                    }
                }
            }
            catch
            {
                // Any exception while loading or copying discards the database result, even one
                // that already set found, so the table value below replaces a partly filled spec.
                found = false;
            }
            //Can't find it in DB, use the hard coded values
            if (!found)
            {
                // An unknown model gets group 0, the "ESP" spec.
                int groupIndex = getGaugeTypeIndex(model);//Get the default index
                if (groupIndex >= 0)
                {
                    groupIndex = gaugeTypes[groupIndex].accuracyGroup;
                }
                else
                {
                    groupIndex = 0;
                }
                // Example: "PCP-2300" with no accuracy records is at the position whose
                // accuracyGroup is 4, giving accuracySpecs[4], the "PCP" spec.
                retValue = accuracySpecs[groupIndex];

                //This is a custom gauge negotiated with the customer, not the default for this group

                if (custom)
                {
                    // Records exist for this model but none was chosen, so the group default is
                    // marked unofficial.
                    retValue.officialSpec = false;
                }
                else if (groupIndex != 0)
                {
                    // A model found in a non-ESP group gets that group's default as its official
                    // spec.
                    retValue.officialSpec = true;
                }
                else
                {
                    // Group 0 holds both real ESP models and every unrecognised model, so its
                    // default is never marked official on this path.
                    retValue.officialSpec = false;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Returns the model's position in gaugeTypes, not its type code; a full pass without a
        /// match leaves c equal to the array length.
        /// </summary>
        public static int getGaugeTypeIndex(string model)
        {
            int c = 0;
            if (String.IsNullOrEmpty(model))
            {
                return -1;
            }
            string M = model.ToUpper();

            foreach (GaugeTypeRec t in gaugeTypes)
            {
                if (t.model.ToUpper().Equals(M))
                { //found the gauge type!
                    break;
                }
                c++;
            }
            if (c >= gaugeTypes.Length)
            {//gauge not supported
                // EndsWith is case-sensitive while the table match is not; Replace removes every
                // "HT" or "V" in the name, not only the suffix, e.g. "ESP-2000V" retries as
                // "ESP-2000". Each retry has a shorter name, so the recursion ends.
                if (model.EndsWith("HT"))
                {
                    c = getGaugeTypeIndex(model.Replace("HT", "")); //try again with no HT extension
                }
                else if (model.EndsWith("V"))
                {
                    c = getGaugeTypeIndex(model.Replace("V", ""));  //try again with no V extension
                }
                else if (model.StartsWith("PCP")) //Just assume it is a PCP-2000
                {
                    // Any unlisted PCP name, e.g. "PCP-9999", resolves to the position of
                    // "PCP-2000"; a "pcp" prefix in lower case does not.
                    c = getGaugeTypeIndex("PCP-2000");
                }
            }
            // Turns a count that ran past the table into -1; a -1 from a recursive call passes
            // through unchanged.
            if (c >= gaugeTypes.Length)
            {
                c = -1;
            }
            return c;
        }

        /// <summary>
        /// Example: "esp-2500ht" matches by position, and that entry's code 44 is returned; unknown
        /// names give -1.
        /// </summary>
        public static int getGaugeTypeInt(string model)
        {
            int gaugeTypeIndex = getGaugeTypeIndex(model);
            if (gaugeTypeIndex >= 0)
            {
                return gaugeTypes[gaugeTypeIndex].type;
            }
            return -1; //not found
        }

        /// <summary>
        /// The argument is used as a position in gaugeTypes, so it pairs with getGaugeTypeIndex,
        /// not with type codes: 0 gives "ESP-1500", whose code is 52. A value outside the array
        /// throws.
        /// </summary>
        public static string getGaugeType(int type)
        {
            return gaugeTypes[type].model;
        }

        /// <summary>
        /// Model names in table order, with repeated entries kept as they appear.
        /// </summary>
        public static string[] getTypesFromFile()
        {
            string[] types = new string[gaugeTypes.Length];
            int cnt = 0;
            foreach (var gt in gaugeTypes)
            {
                types[cnt++] = gt.model;
            }
            return types;
        }

        // Returns the active gauge types, or all of them
        // if includeNonActive is true.
        //
        public static string[] getTypesFromDB(bool includeNonActive = false)
        {
            // The same where text feeds both the row query and the count used to size the result,
            // so the two must keep the same filter.
            StringBuilder q = new StringBuilder();
            string where = "";
            q.Append("Select GaugeType from BaseGaugeTypes");
            if(!includeNonActive)
            {
                where = " WHERE [Active]='Y'";
                q.Append(where);
            }
            q.Append(" order by gaugeType");
            string[] types;

            DataConnection conn = DataConnections.getConnection("CalData");
            if (conn != null)
            {
                // The array is sized from a separate count and then filled row by row from the
                // cursor in name order.
                types = new string[conn.getCount("BaseGaugeTypes", where)];
                DCDataSet rs = conn.openCursor(q.ToString());
                int i = 0;
                while (rs.Read())
                {
                    types[i++] = rs.GetString(0);
                }
            }
            else //can't connect we will never get any, lets reallocate and give some type defaults
            {
                // Without a connection only these two fixed names are returned.
                types = new string[2];
                types[0] = "ESP";
                types[1] = "FSK";
            }
            return types;
        }
        
        public static string[] getFamilyFromDB()
        {
            StringBuilder q = new StringBuilder();
            // Distinct families usually number fewer than the rows counted below.
            q.Append("Select Distinct GaugeFamily from BaseGaugeTypes order by GaugeFamily");
            DataConnection conn = DataConnections.getConnection("CalData");
            // Sized by the count of all rows, not distinct families, so unused null slots are
            // dropped before returning. A null connection throws here.
            string[] types = new string[conn.getCount("BaseGaugeTypes", "", "")];
            DCDataSet rs = conn.openCursor(q.ToString());
            int i = 0;
            while (rs.Read())
            {
                types[i++] = rs.GetString(0);
            }
            return types.Where(t => t != null).ToArray();
        }

        /// <summary>
        /// The where text is appended unescaped after WHERE, so callers escape any values they
        /// embed; an empty filter returns every row.
        /// </summary>
        public static List<GaugeTypes> getGaugeTypesWhere(string where="")
        {
            StringBuilder q = new StringBuilder();
            List<GaugeTypes> results = new List<GaugeTypes>();
            q.Append("Select ID,GaugeType,GaugeFamily,NickName,ComType FROM BaseGaugeTypes ");
            if (!String.IsNullOrEmpty(where))
            {
                q.AppendFormat("WHERE {0}",where);
            }
            DataConnection conn = DataConnections.getConnection("CalData");
            DCDataSet rs = conn.openCursor(q.ToString());
            while (rs.Read())
            {
                GaugeTypes gt = new GaugeTypes();
                gt.ID = rs.GetInt32(0);
                gt.GaugeType = rs.GetStringTrimmed(1);
                gt.GaugeFamily = rs.GetStringTrimmed(2);
                gt.NickName = rs.GetStringTrimmed(3);
                gt.ComType = rs.GetStringTrimmed(4);
                results.Add(gt);
            }
            return results;
        }

        /// <summary>
        /// Writes back only GaugeType and GaugeFamily for the row with this ID; NickName and
        /// ComType are not changed, and the result is whatever execSQL reports.
        /// </summary>
        public bool updateGaugeType()
        {
            DataConnection conn = DataConnections.getConnection("CalData");
            StringBuilder q = new StringBuilder();
            q.AppendFormat("UPDATE BaseGaugeTypes Set GaugeType='{0}',GaugeFamily='{1}' WHERE ID={2}", escapeSql(GaugeType), escapeSql(GaugeFamily), ID);
            return conn.execSQL(q.ToString(), 30);
        }

        /// <summary>
        /// Only rows whose ComType is exactly 'ESP'; the same filter sizes the array, which is
        /// filled in name order.
        /// </summary>
        public static string[] getESPTypes()
        {
            string[] types;
            StringBuilder q = new StringBuilder();
            string where = "ComType = 'ESP'";
            q.AppendFormat("Select GaugeType from BaseGaugeTypes where {0} order by gaugeType" ,where);
            DataConnection conn = DataConnections.getConnection("CalData");
            types = new string[conn.getCount("BaseGaugeTypes", where)];
            DCDataSet rs = conn.openCursor(q.ToString());
            int i = 0;
            while (rs.Read())
            {
                types[i++] = rs.GetString(0);
            }
            return types;
        }
        

        /// <summary>
        /// Uses the shared defaultStorageMode set by setDefaultStorageMode.
        /// </summary>
        public static BaseGaugeIO getGaugeIO(String name, SerialCommPort port)
        {
            return getGaugeIO(defaultStorageMode, name, port);
        }

        public static BaseGauge getGaugeModelFromSerialNumber(string serial)
        {
            // Rows come back oldest ConfigDate first and getGaugeModelWhere keeps the last row
            // read, so the most recently configured record for the serial wins.
            return getGaugeModelWhere(String.Format("GaugeSN='{0}' order by ConfigDate", escapeSql(serial)));
        }

        public static BaseGauge getGaugeModelFromDB(int id)
        {
            return getGaugeModelWhere(String.Format("GaugeID={0}",id));
        }


        /// <summary>
        /// Builds a gauge object from Gauges rows; the filter is appended unescaped. With several
        /// rows each overwrites t, so the last one wins; with none, null is returned.
        /// </summary>
        public static BaseGauge getGaugeModelWhere(string where)
        {
            DataConnection conn = DataConnections.getConnection("CalData");

            StringBuilder q = new StringBuilder();
            q.Append("Select Model,GaugeSN,GaugeType,MemToolsType,Sensor,Sensor2,Sensor3,Firmware,ConfigDate,WorkOrder,FirmwareDate,GaugeID ");
            q.AppendFormat("From Gauges where {0}",where);
            DCDataSet rs = conn.openCursor(q.ToString());
            BaseGauge t = null;
            while (rs.Read())
            {
                // The Model column picks the gauge subclass through getGauge before the stored
                // fields are copied onto it.
                t = getGauge(rs.GetStringTrimmed(0));
                t.serialNumber = rs.GetStringTrimmed(1);
                t.GaugeType = rs.GetStringTrimmed(2);
                t.MemToolsType = rs.GetInt32(3);
                t.Sensor = rs.GetStringTrimmed(4);
                t.Sensor2 = rs.GetStringTrimmed(5);
                t.Sensor3 = rs.GetStringTrimmed(6);
                t.firmwareRev = rs.GetStringTrimmed(7);
                t.ConfigDate = rs.GetDateString(8);
                t.workOrder = rs.GetStringTrimmed(9);
                t.firmwareDate = rs.GetString(10);
                t.gaugeID = rs.GetInt32(11);
            }
            return t;
        }

        /// <summary>
        /// Checks run in order: any name containing "WIN" in any case gives 1, e.g. "QMR GRCWIN";
        /// then "C-5500" gives 17; then "PCP-4500" or "C-4500" gives 1. Null or any other name
        /// gives 0.
        /// </summary>
        public static int getToolTypeFromModel(string model)
        {
            int typeInt = 0; 
            if (model != null)
            {
                if (model.ToUpper().Contains("WIN"))
                {
                    typeInt = 1;
                }
                else if (model.Contains("C-5500"))
                {
                    typeInt = 17;
                }
                else if (model.Contains("PCP-4500") || model.Contains("C-4500"))
                {
                    typeInt = 1;
                }
            }
            return typeInt;
        }

        public static bool isQuartzAnalog(string model)
        {
            // Case-sensitive substring tests; "qta" does not match.
            return model.Contains("QTA") || model.Contains("QFT");
        }

        public static bool isQuartzDigital(string model)
        {
            // Case-sensitive like isQuartzAnalog, so "QTD-1" matches but "qtd" does not.
            return model.Contains("QTD") || model.Contains("DQT");
        }

        // Checks the CalData accuracy records for models identified as a Quartz
        public static bool isCalModelQuartz(string model)
        {
            bool isQuartzModel = false;
            if (model != null)
            {
                // Case-insensitive substring match on the Gauges column; only the first record
                // returned is checked for a model type containing "QUARTZ". Because escapeSql only
                // doubles quotes, % or _ in the model still act as LIKE wildcards.
                List<GaugeAccuracy> mAccuracyListWhere = GaugeAccuracy.getListWhere("UPPER(Gauges) LIKE '%" + escapeSql(model.ToUpper()) + "%'");
                if(mAccuracyListWhere.Count > 0 && mAccuracyListWhere[0].modelType.ToUpper().Contains("QUARTZ"))
                    isQuartzModel = true;
            }
            return isQuartzModel;
        }


        /// <summary>
        /// Needs exactly one row for the nickname; none or several give an empty string. The row's
        /// GaugeType then goes through getComType, which queries the table again.
        /// </summary>
        public static string getComTypeByNickName(string NickName)
        {
            string results = "";
            List<GaugeTypes> gt = GaugeTypes.getGaugeTypesWhere(String.Format("NickName='{0}'", escapeSql(NickName)));
            if (gt.Count == 1)
            {
                results = GaugeTypes.getComType(gt[0].GaugeType);
            }
            return results;
        }

        /// <summary>
        /// Upper-cases the name before querying, so a null name throws before the try. Exactly one
        /// BaseGaugeTypes row supplies its trimmed ComType; no row, several rows or any exception
        /// fall through to the name rules.
        /// </summary>
        public static string getComType(string GaugeType)
        {
            string results = "";
            GaugeType = GaugeType.ToUpper();
            try
            {
                List<GaugeTypes> gt = GaugeTypes.getGaugeTypesWhere(String.Format("GaugeType='{0}'", escapeSql(GaugeType)));
                if (gt.Count == 1)
                {
                    results = gt[0].ComType.Trim();
                }
            }
            catch
            {
            }
            if (results.Length == 0)
            {

                // These rules are separate ifs with no else, so a later match overwrites an
                // earlier one. Priority runs GIC, GW, ESP, MEM, FSK, QTD, QTA, DEMO, XTQ: "QMR
                // GRCWIN" is first GW, then MEM; "PCP-4500" becomes FSK; "QESP-3000" becomes ESP.
                // A name matching none stays empty.
                if (GaugeType.Contains("EPG") || GaugeType.Contains("ETG") || GaugeType.Contains("GIC")
                || GaugeType.Contains("PCP-2")
                || GaugeType.Contains("PCP-3") || GaugeType.Contains("QPG") || GaugeType.Contains("QTIEG") || GaugeType.Contains("QUARTZ")
                || GaugeType.Contains("WHG"))
                {
                    results = "GIC";
                }
                if (GaugeType.Contains("WIN") || GaugeType.Contains("ENDURO NG"))
                {
                    results = "GW";
                }
                if (GaugeType.Contains("ESP"))
                {
                    results = "ESP";
                }
                if (GaugeType.Contains("QMR") || GaugeType.Contains("DST") || GaugeType.Contains("PMR") )
                {
                    results = "MEM";
                }
                if (GaugeType.Contains("FSK") || GaugeType.StartsWith("P-") || GaugeType.StartsWith("C-") || GaugeType.Contains("PCP-5000") || GaugeType.Contains("PCP-4500"))
                {
                    results = "FSK";
                }
                if (isQuartzDigital(GaugeType))
                {
                    results = "QTD";
                }
                if (isQuartzAnalog(GaugeType))
                {
                    results = "QTA";
                }
                if (GaugeType.Contains("DEMO") || GaugeType.Contains("DUMMY"))
                {
                    results = "DEMO";
                }
                if (GaugeType.Contains("XTQ")) //QPX
                {
                    results = "XTQ";
                }
            }

            return results;
        }

        /// <summary>
        /// The first field is the same number getGaugeIO writes to port.speed for ESP (4800) and
        /// for MEM (57600 or 115200). PESP, SPS and SCOUT can only come from a BaseGaugeTypes
        /// ComType, since the name rules in getComType never produce them.
        /// </summary>
        public static string getDefaultCommParams(string model)
        {
            string commParams = "";
            string type = getComType(model);
            switch (type)
            {
                case "ESP":
                case "PESP":
                    commParams = "4800;N;8;1;None";
                    break;
                case "FSK":
                case "SPS":
                    commParams = "9600;N;8;1;1"; //vs3 gauges have a stop bit of 2
                    // "TEST" in any case changes only the last field.
                    if (model.ToUpper().Contains("TEST"))
                        commParams = "9600;N;8;1;None"; //vs3 gauges have a stop bit of 2
                    break;
                case "GIC":
                    commParams = "19200;N;8;1;None";
                    break;
                case "MEM":
                    commParams = "57600;N;8;1;None";
                    // Case-sensitive test on the original name, e.g. "Enduro PMR" gets 115200 and
                    // "Integra QMR" 57600. getGaugeIO decides on "QMR" instead, so a MEM name
                    // containing none of the three gets 57600 here but 115200 there.
                    if (model.Contains("DST") || model.Contains("PMR"))
                        commParams = "115200;N;8;1;None"; //new ems2200 and scout3000, all dual comm
                    break;
                case "QTD":
                    commParams = "19200;N;8;1;None";
                    break;
                case "SCOUT":
                    commParams = "115200;N;8;1;None";
                    break;
                case "XTQ":
                    commParams = "57600;N;8;1;None";
                    break;
                default:
                    commParams = "9600;N;8;1;None";
                    break;
            }
            return commParams;
        }

        /// <summary>
        /// The label from getComType chooses the I/O class. A null port reaches the constructors
        /// and the final clearError check, but the ESP and MEM branches write port.speed first, so
        /// null throws there.
        /// </summary>
        public static BaseGaugeIO getGaugeIO(GaugeStorageMode storageMode, String name, SerialCommPort port)
        {
            BaseGaugeIO gaugeIO;
            String type = getComType(name);
            switch (type)
            {
                case "DEMO":
                    gaugeIO = new DemoGaugeIO(storageMode, name, port);
                    break;
                case "DL":
                    gaugeIO = new DLGaugeIO(storageMode, port);
                    break;
                case "ESP":
                case "PESP":
                    // Spy Pro handling is decided from the name, so a PESP or SPY model gets the
                    // flag while plain ESP does not.
                    gaugeIO = new ESPGaugeIO(storageMode, port,isSpyPro(name));
                    // The speed is set after construction and overrides whatever the port had.
                    port.speed = 4800;
                    break;
                case "FSK":
                    var fskIO = new FSKGaugeIO(storageMode, port);
                    gaugeIO = fskIO;
                    // "TEST" in any case puts the FSK reader into test calibration mode.
                    if (name.ToUpper().Contains("TEST"))
                    {
                        fskIO.testCalMode = true;
                    }
                    break;
                case "GIC":
                    gaugeIO = new GICGaugeIO(storageMode, port);
                    break;
                case "GW":
                    gaugeIO = new GWGaugeIO(storageMode, port);
                    break;
                case "MEM":
                    //set default comm rate
                    if (name.Contains("QMR"))
                    {
                        port.speed = 57600;
                    }
                    else
                    {
                        port.speed = 115200;//scout 3000, ems2200, dst2200 and new pmr
                    }
                    gaugeIO = new MemGaugeIO(storageMode, name, port);
                    break;
                case "SCOUT":
                    gaugeIO = new ScoutGaugeIO(storageMode, port);
                    break;
                case "SPS":
                    gaugeIO = new SPSGaugeIO(storageMode, port);
                    break;
                case "QTD":
                    gaugeIO = new QTDGaugeIO(storageMode, port);
                    break;
                case "QTA":
                    // This class is built without the serial port.
                    gaugeIO = new QTAGaugeIO(storageMode);
                    break;
                case "XTQ":
                    gaugeIO = new XTQGaugeIO(storageMode, port);
                    break;
                // Unknown labels, including the empty string from an unrecognised name, fall back
                // to a non-Spy ESP reader.
                default:
                    gaugeIO = new ESPGaugeIO(storageMode, port, false);
                    break;
            }
            // Clears any pending port error once the reader is built.
            if (port != null)
                port.clearError();
            return gaugeIO;
        }

        /// <summary>
        /// Handles fewer labels than getGaugeIO: PESP and SCOUT fall to the default and become
        /// ESPGauge.
        /// </summary>
        public static BaseGauge getGauge(String name)
        {
            BaseGauge gauge = null;
            String type = getComType(name);
            switch (type)
            {
                case "DEMO":
                    gauge = new DemoGauge();
                    break;
                case "DL":
                    gauge = new DLGauge();
                    break;
                case "ESP":
                    gauge = new ESPGauge();
                    break;
                case "FSK":
                    gauge = new FSKGauge();
                    break;
                case "GIC":
                    gauge = new GICGauge();
                    break;
                case "GW":
                    gauge = new GWGauge();
                    break;
                case "MEM":
                    gauge = new MemGauge();
                    break;
                case "SPS":
                    gauge = new SPSGauge();
                    break;
                case "QTD":
                    gauge = new QTDGauge();
                    break;
                case "QTA":
                    gauge = new QTAGauge();
                    break;
                case "XTQ":
                    gauge = new XTQGauge();
                    break;
                default:
                    gauge = new ESPGauge();
                    break;
            }
            // ComType keeps the raw label, e.g. "SCOUT" even though the object built is an
            // ESPGauge.
            gauge.Model = name;
            gauge.ComType = type;


            // Only the "ESP" case among the switch labels contains "ESP", and every other label
            // containing it falls to the default, so the object is always an ESPGauge here and the
            // cast never gives null. setDefaultModel runs after Model is assigned.
            if (type.Contains("ESP"))
            {
                (gauge as ESPGauge).setDefaultModel();
            }

            return gauge;
        }

        /// <summary>
        /// True only when getComType returns exactly "FSK", whether from the table row or from the
        /// name rules, e.g. "P-4000" or "C-5000".
        /// </summary>
        public static bool isFSK(string model)
        {
            return getComType(model) == "FSK";
        }
    }
}
