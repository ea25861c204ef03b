using MELDARA.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELDARA.Common
{
	/// <summary>
	/// Class used for describing and converting between various different Physical Units.
	/// </summary>
	public class PhysicalUnits {
        /// <summary>
        /// Groups a reading by the quantity it measures. The constructor never sets it, so it stays
        /// Unknown unless assigned.
        /// </summary>
        public enum UnitFundamental
        {
            Unknown, Temperature, Pressure, Time, Distance, Volume, Mass, Area
        };

        /// <summary>
        /// Enum which describes the different types of units
        /// </summary>
		public enum UnitType {
			Unknown, Temperature, Pressure, Time, Depth, FlowRate, Deflection, DeltaPressure, Frequency, 
            Voltage, Current, AtmosphericPressure
		};

        public UnitFundamental unitGroup;

        /// <summary>
        /// Specific type of Unit for this PhysicalUnits instance
        /// </summary>
        public UnitType unitType;

        /// <summary>
        /// Name of the unit Type (internationalized)
        /// </summary>
        public String typeName;

        /// <summary>
        /// The "Standard Unit" for this Physical Units instance - Eg, C for Temperature unit types
        /// </summary>
        public String defaultUnits;

        /// <summary>
        /// Conversion factor from the units of this instance to the "Standard Unit" for the Unit Type
        /// </summary>
        public double conversion;

        /// <summary>
        /// value measured in this instance, in this instances Units
        /// </summary>
        public double value;

        /// <summary>
        /// value measured in this instance, in the Units identified by Default Units.  Eg, if value is 50 and conversion is 3, 
        /// then defaultValue would be 150, since 50 * 3 = 150
        /// </summary>
        public double defaultValue;

        /// <summary>
        /// Units of this instance
        /// </summary>
		public String units;

        /// <summary>
        /// The number of decimal places that should be displayed for points, when this
        /// PhysicalUnits instance is used to describe a DataPoint.
        /// </summary>
        public int decimalPlaces;

        /// <summary>
        /// Constructor.  Type must be one of PhysicalUnits.UnitType.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="units"></param>
        /// <param name="dec"></param>
        public PhysicalUnits(UnitType type, String units, int dec)
        {
            // Only type, label and precision are set here. unitGroup, typeName, defaultUnits,
            // conversion, value and defaultValue keep their defaults of Unknown, null and 0.
            this.unitType = type;
            this.units = units;
            this.decimalPlaces = dec;
        }

        /// <summary>
        /// Return the decimal places for the specified unit label
        /// </summary>
        /// <param name="units"></param>
        /// <returns></returns>
        public static int getDecimalPlaces(String units)
        {
            // The label match is exact and case-sensitive, and the first matching row in
            // unitOptions wins. The table uses "Deg C." and "Deg F.", so the DegC and DegF strings
            // "°C" and "°F" find no row here.
            foreach(UnitOption option in PhysicalUnits.unitOptions)
            {
                if(option.units.Equals(units))
                {
                    return option.decimalPlaces;
                }
            }
            // Any label not listed in unitOptions falls back to 5 decimal places.
            return 5;
        }

        /// <summary>
        /// Get the minimum and maximum decimal places for the supplied Unit
        /// </summary>
        /// <param name="u"></param>
        /// <param name="minvalue"></param>
        /// <param name="maxvalue"></param>
        public static void getDecimalRange(PhysicalUnits u, ref int minvalue, ref int maxvalue)
        {
            // Both bounds start from the instance's own precision, so the range always contains it
            // even when its label is missing from the table. For example, a Pressure unit with 2
            // places gives a range of 1 to 5, and a Temperature unit with 2 places gives 2 to 2.
            int minvaluep = u.decimalPlaces;
            int maxvaluep = u.decimalPlaces;
            UnitType type = u.unitType;
            foreach(UnitOption option in PhysicalUnits.unitOptions)
            {
                if(option.type == type)
                {
                    if(minvaluep > option.decimalPlaces)
                    {
                        minvaluep = option.decimalPlaces;
                    }
                    if(maxvaluep < option.decimalPlaces)
                    {
                        maxvaluep = option.decimalPlaces;
                    }
                }
            }
            minvalue = minvaluep;
            maxvalue = maxvaluep;
        }

        /// <summary>
        /// Get the unit options for the type of the supplied Unit as a list.
        /// </summary>
        /// <param name="u"></param>
        /// <returns></returns>
        public static List<string> getOptions(PhysicalUnits u)
        {
            // Labels come back in unitOptions order. A type with no rows, such as Unknown, gives
            // an empty list, never null.
            UnitType type = u.unitType;
            List<string> outl = new List<string>();
            foreach(UnitOption option in PhysicalUnits.unitOptions)
            {
                if (option.type == type)
                {
                    outl.Add(option.units);
                }
            }
            return outl;
        }

        public static double DegCToF(double degc)
        {
            // For example, 100 °C gives 212 °F, and -40 is the same on both scales.
            return (degc * 9.0 / 5.0) + 32.0;
        }

        public static double DegFToC(double degf)
        {
            // This is the inverse of DegCToF, so 212 °F gives 100 °C.
            return (degf - 32.0) * 5.0 / 9.0;
        }

        public struct UnitOption
        {
            public UnitOption(UnitType t, String u, int dp) { type = t; units = u; decimalPlaces = dp; }
            public UnitType type;
            public String units;
            public int decimalPlaces;
        }

        public static String DegC = "°C";
        public static String DegF = "°F";

        /// <summary>
        /// Row order matters. getDecimalPlaces returns the first row that matches a label, and
        /// getOptions lists the choices in this order.
        /// </summary>
        public static UnitOption[] unitOptions = 
        { new UnitOption(UnitType.Temperature, "Deg C.", 2), new UnitOption(UnitType.Temperature, "Deg F.", 2), 
          new UnitOption(UnitType.Pressure, "kPaA",2),    new UnitOption(UnitType.Pressure, "kPaG",2), 
	      new UnitOption(UnitType.Pressure, "mmHgA",1),     new UnitOption(UnitType.Pressure, "mmHgG", 1), 
		  new UnitOption(UnitType.Pressure, "MPaA",5), new UnitOption(UnitType.Pressure, "MPaA",5),
		  new UnitOption(UnitType.Pressure, "MPaG",5), 
		  new UnitOption(UnitType.Pressure, "PsiA", 2), new UnitOption(UnitType.Pressure, "PsiG", 2), 
		  new UnitOption(UnitType.Time, "Hrs", 5), new UnitOption(UnitType.Time, "Min", 4), 
		  new UnitOption(UnitType.Time, "Sec",1), 
		  new UnitOption(UnitType.Depth, "Feet", 2), 
		  new UnitOption(UnitType.Depth, "Meters", 2), new UnitOption(UnitType.FlowRate, "Bbls/day", 2), 
		  new UnitOption(UnitType.FlowRate, "Bbls/hr", 2), new UnitOption(UnitType.FlowRate, "MCF/day", 2), 
		  new UnitOption(UnitType.FlowRate, "M^3/day", 2), new UnitOption(UnitType.FlowRate, "M^3/hr"  ,2), 
		  new UnitOption(UnitType.Deflection, "in",4), new UnitOption(UnitType.Deflection, "mm", 2), 
		  new UnitOption(UnitType.Deflection, "cm", 3), new UnitOption(UnitType.DeltaPressure, "Atm", 3), 
		  new UnitOption(UnitType.DeltaPressure, "Bar", 3), new UnitOption(UnitType.DeltaPressure, "InH20", 1), 
		  new UnitOption(UnitType.DeltaPressure, "InHg", 1), new UnitOption(UnitType.DeltaPressure, "Kg/cm2", 3), 
		  new UnitOption(UnitType.DeltaPressure, "kPa", 2), new UnitOption(UnitType.DeltaPressure, "mmHg", 1), 	
		  new UnitOption(UnitType.DeltaPressure, "MPa", 4), new UnitOption(UnitType.DeltaPressure, "Psi", 3), 
		  new UnitOption(UnitType.Frequency, "Hz", 2), new UnitOption(UnitType.Frequency, "KHz", 5), 
          new UnitOption(UnitType.Frequency, "MHz", 6), 
		  new UnitOption(UnitType.Voltage, "Volts", 3), new UnitOption(UnitType.Voltage, "mVolts", 2),
          new UnitOption(UnitType.Current, "Amps", 3), new UnitOption(UnitType.Current, "mAmps", 2)
		};
	}
}
