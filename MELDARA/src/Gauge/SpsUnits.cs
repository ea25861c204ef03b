/*
 * Holds fixed display strings for gauge settings, units, status codes and error codes. They are
 * looked up by array position or, for units, by sensor name through getUnits. The unit arrays are
 * shared: OemUnits and getUnits hand out the same instances. Readonly only fixes the reference, so
 * a change to an element is seen through every path.
 */
using System;

namespace MELDARA.Gauge
{
    public static class SpsUnits
    {
        /// <summary>
        /// Indices 0 to 4 run from 1200 to 19200 baud, each step doubling the rate.
        /// </summary>
        public static readonly String[] modbusBaud = new String[] { "1200 Baud", "2400 Baud", "4800 Baud", "9600 Baud", "19200 Baud" };
        public static readonly String[] sOnOff = new String[] { "ON", "OFF" };
        
        /// <summary>
        /// 15 entries, indices 0 to 14; the first six alternate absolute and gauge variants in
        /// pairs, for example index 2 is kPaA and index 3 is kPaG.
        /// </summary>
        public static readonly String[] pressureUnits = new String[] { "Psia", "Psig", "kPaA", "kPaG", "MPaA", "MPaG", "Atm", "Bars", "kg/cm2", "ftH2O", "inH2O", "cmH2O", "mH2O", "mmHg (torr)", "inHg" };
        public static readonly String[] temperatureUnits = new String[] { "F", "C" };
        public static readonly String[] flowUnits = new String[] { "BBLS/Day", "BBLS/Hour", "MCF/Day", "CM/Day" };
        public static readonly String[] conductivityUnits = new String[] { "Ohms", "KOhms", "mOhms", "Mohs", "KMohs", "mMohs" };
        public static readonly String[] voltageUnits = new String[] { "V", "mV" };
        public static readonly String[] currentUnits = new String[] { "mA", "uA", "A" };
        public static readonly String[] vibrationUnits = new String[] { "Gs" };

        /// <summary>
        /// Static initializers run in textual order, so this table must stay below the unit arrays
        /// it refers to; placed above them, those entries would be null. Entries 0 to 2 each hold a
        /// single label, whereas getUnits returns an empty array for the matching names.
        /// </summary>
        public static readonly String[][] OemUnits = new String[][]{
                new String[]{"S/N"},                           // Serial Number           // 0
                new String[]{"seconds"},                       // Packet Time             // 1
                new String[]{"count"},                         // Packet Count            // 2
                pressureUnits,                                 // Intake Pressure         // 3
                temperatureUnits,                              // Intake Temperature      // 4
                pressureUnits,                                 // Discharge Pressure      // 5
                temperatureUnits,                              // Discharge Temperature   // 6
                temperatureUnits,                              // Motor Temperature       // 7
                vibrationUnits,                                // Vibration X             // 8
                flowUnits,                                     // Flow                    // 9
                conductivityUnits,                             // Water Cut               // 10
                voltageUnits,                                  // Voltage                 // 11
                vibrationUnits,                                // Vibration X             // 12
                currentUnits,                                  // Leakage Current         // 13
                new String[] {"???"},                          // Spare                   // 14
        };

        /// <summary>
        /// Matches the name exactly and case-sensitively. A sensor with no units, or any unknown or
        /// null name, gets a new empty array. A known measured quantity gets a shared unit array;
        /// for example, "Wye" returns voltageUnits and "Vibration Z" returns vibrationUnits.
        /// </summary>
        public static String[] getUnits(String SensorName)
        {
            switch (SensorName)
            {
                case "Serial Number": return new String[] { };
                case "Packet Time": return new String[] { };
                case "Packet Count": return new String[] { };
                case "Intake Pressure": return pressureUnits;
                case "Intake Temperature": return temperatureUnits;
                case "Discharge Pressure": return pressureUnits;
                case "Discharge Temperature": return temperatureUnits;
                case "Motor Temperature": return temperatureUnits;
                case "Vibration X": return vibrationUnits;
                case "Flow": return flowUnits;
                case "Conductivity (Water Cut)": return conductivityUnits;
                case "Tool Voltage": return voltageUnits;
                case "Wye": return voltageUnits;
                case "Vibration Y": return vibrationUnits;
                case "Leakage Current": return currentUnits;
                case "Vibration Z": return vibrationUnits;
                case "Spare": return new String[] { };
            }

            return new String[] { };
        }


        /// <summary>
        /// 39 entries, addressed only by position. Index 0 is idling, and indices 10 to 25 are the
        /// sixteen analyze steps, whose voltage rises from 40.0V to 80.0V by 40/15, about 2.67V,
        /// per step. Indices 35 to 38 are empty strings.
        /// </summary>
        public static readonly String[] StatusCodes = new String[]
	    {
            "Not Running, Idling",
            "Synchronization Phase 1", 
            "Synchronization Phase 2", 
            "Synchronization Phase 3", 
            "Synchronization Phase 4", 
            "Synchronization Phase 5", 
            "Power Off Delay", 
            "Initializing EEPROM", 
            "Receiving Header Bytes", 
            "Receiving Data Bytes",
            "Analyze Step 1 (40.0V)", 
            "Analyze Step 2 (42.7V)", 
            "Analyze Step 3 (45.3V)", 
            "Analyze Step 4 (48.0V)",
	        "Analyze Step 5 (50.7V)", 
            "Analyze Step 6 (53.3V)", 
            "Analyze Step 7 (56.0V)", 
            "Analyze Step 8 (58.7V)", 
            "Analyze Step 9 (61.3V)",
		    "Analyze Step 10 (64.0V)", 
            "Analyze Step 11 (66.7V)", 
            "Analyze Step 12 (69.3V)", 
            "Analyze Step 13 (72.0V)", 
            "Analyze Step 14 (74.7V)",
	        "Analyze Step 15 (77.3V)", 
            "Analyze Step 16 (80.0V)", 
            "Configuring Coils",
            "Driving High Voltage", 
            "Driving Imbalance",
            "Programming Tool",
            "Tool Program Okay",
            "Tool Program Collision",
		    "No Tool Handshake", 
            "Tool Handshake COM Error", 
            "Tool Handshake Unknown",
            "",
            "",
            "",
            ""
        };

        /// <summary>
        /// 28 entries, indices 0 to 27. Index 0 means no error and index 22 marks analysis rather
        /// than a fault, so a non-zero index alone does not signal a failure. The last entry is
        /// empty.
        /// </summary>
        public static readonly String[] ErrorCodes = new String[]{
            "Okay, No Error",
            "DC - DC Converter Voltage Not Regulating",
            "DC - DC Converter Voltage Not Stable", 
            "Line Voltage Not In Regulation", 
            "Signal Is Noisy", 
            "Current High(short)",
            "Current Low(open)",
            "No Tool", 
            "No Tool Signal", 
            "Tool Baud Is Too Slow", 
            "Tool Baud Is Too Fast", 
            "Tool Baud is Not Stable", 
            "Could Not Detect Sync Packet Break", 
            "Header Packet Checksum Error", 
            "Header Data Too Big", 
            "Voltage Reference Problems", 
            "Tool Stop Bit Wrong Polarity", 
            "Tool Buffer Overrun", 
            "Start Bit Wrong Polarity", 
            "Packet Checksum Error", 
            "Failure On Internal EEPROM",
            "Failure On Internal Flash", 
            "Analyzing(not an error)",
            "Data Packet Length Incorrect", 
            "Streaming Data Incorrect",
            "Streaming Parity Error", 
            "High Voltage Imbalance",
            ""
        };

    }
}
