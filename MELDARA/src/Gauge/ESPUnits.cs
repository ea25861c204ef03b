/*
 * Static lookup tables of pressure ranges, temperature ranges, tool module names and transducer
 * type names, read by position. Being public static readonly arrays, their references are fixed,
 * but any caller can still overwrite an element.
 */
namespace MELDARA.Gauge
{
    public class ESPUnits
    {
        public ESPUnits()
        {
        }

        public static readonly int[] pressureRanges = { 1500, 2500, 5000, 6500, 10000 };
        public static readonly int[] temperatureRanges = { 125, 150, 177 };
        public static readonly string[] toolModules = 
            { "Legacy", "ESP-2500", "ESP-3500", "QESP-2500", "QESP-3500", "ESP-1500", "Spy Pro 10", "Spy Pro 11", "C-4001","Spy Pro 9","Spy Pro 8", "Spy Pro 7",
            "Spy Pro 11 V2", "Spy Pro 10 V2","Spy Pro 9 V2","Spy Pro 8 V2",
            "Spy Pro 11 V2 ASIC", "Spy Pro 10 V2 ASIC","Spy Pro 9 V2 ASIC","Spy Pro 8 V2 ASIC"};
        public static readonly string[] transducerTypes = 
            { "Kulite-IPT-26A", "WTsensor-SER11B", "Keller-PA11/PA11-HT", "Honeywell-MLH", "ESI-HI2200", "Honeywell-13U5000PA0L", "Spare1", "Spare2" };
    }
}
