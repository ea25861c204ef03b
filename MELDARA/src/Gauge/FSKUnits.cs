/*
 * Holds fixed option lists for units, baud rates, word order and number formats. GetByteIndex
 * turns a unit name into its position in one of these lists, ignoring case, so a list's order
 * defines the byte that stands for each entry.
 */
using System;

namespace MELDARA.Gauge
{
    public static class FSKUnits
    {
        public static byte GetByteIndex(string[] type, string unit)
        {
            // For example, GetByteIndex(temperatureUnits, "c") returns 1. A name not found gives
            // FindIndex's -1, which the unchecked cast turns into 255. A null list entry throws.
            return (byte)Array.FindIndex(type, x => x.ToUpper().Equals(unit.ToUpper()));
        }

        public static readonly string[] modbusBaud = new string[] { "1200 Baud", "2400 Baud", "4800 Baud", "9600 Baud", "19200 Baud", "38400 Baud" };
        public static readonly string[] wordOrder = new string[] { "High/Low", "Low/High" };
        public static readonly string[] pressureUnits = new string[] { "Psia", "Psig", "kPaA", "kPaG", "MPaA", "MPaG", "Atm", "Bars", "KGcm2", "ftH2O", "inH2O", "cmH2O", "mH2O", "mmHg/Torr", "inHg" };
        public static readonly string[] temperatureUnits = new string[] { "F", "C" };
        public static readonly string[] vibrationUnits = new string[] { "Abs g", "g" };
        public static readonly string[] voltageUnits = new string[] { "V", "mV" };
        public static readonly string[] currentUnits = new string[] { "mA", "uA", "A" };
        public static readonly string[] sensorTypes = new string[] { "Quartz", "Capacitance", "Vibration", "Piezo" };
        public static readonly string[] length = new string[] { "16", "32", "IEEE-754 Float" };
        public static readonly string[] surfaceDecimals = new string[] { "0", "1", "2", "3", "IEEE-754 Float" };
    }
}
