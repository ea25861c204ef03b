/*
 * Decodes a 16-bit descriptor word into a length, an order, a unit category, a unit sub-index and
 * a decimal count, and can pack those fields back into a word. Two bit layouts exist: splitBits
 * for the standard layout and splitSPSBits for the SPS layout, chosen by the isSPS flag. After the
 * split, the constructors reconcile type and unitType. The raw-word constructor derives type from
 * the decoded category, while the typed constructors overwrite unitType from the given type.
 * getControlWord packs the current fields in the standard layout only.
 */
using System;

namespace MELDARA.Gauge
{
    public class OEMLoud
    {
        public OEMLoudType type;
        public ushort data;
        public short len;
        public short order;
        public OEMLoudUnitType unitType;

        public short dec;
        /// <summary>
        /// Raw word converted to double by splitBits; no other method shown sets it.
        /// </summary>
        public double val;
        public byte unitIndex;
        public byte units;
        public string descr;
        public int coilNumber;


        /// <summary>
        /// Order matters here because setTypeFromUnits reads the unitType that splitBits has just
        /// decoded.
        /// </summary>
        public OEMLoud(ushort bits)
        {
            this.data = bits;
            this.splitBits(bits);
            this.setTypeFromUnits();
        }
        /// <summary>
        /// The given type wins: setUnitType runs last and replaces any unitType decoded by
        /// splitBits, and with the SPS layout it is the only source of unitType.
        /// </summary>
        public OEMLoud(int coil, string desc, OEMLoudType type, ushort bits, bool isSPS)
        {
            this.coilNumber = coil;
            this.descr = desc;
            this.data = bits;
            this.type = type;
            if(isSPS) {
                this.splitSPSBits(bits);
            }else {
                this.splitBits(bits);
            }
            this.setUnitType();
        }
        public OEMLoud(OEMLoudType type, ushort bits, bool isSPS)
        {
            this.data = bits;
            this.type = type;
            if (isSPS) {
                this.splitSPSBits(bits);
            } else {
                this.splitBits(bits);
            }
            this.setUnitType();
        }
        /// <summary>
        /// Builds a descriptor without a word: order takes the enum value of type, and for Count
        /// and Time setUnitType replaces the default dec of 3 with 1.
        /// </summary>
        public OEMLoud(OEMLoudType type)
        {
            this.order = (short)type;
            this.type = type;
            this.len = 4;
            this.dec = 3;
            this.setUnitType();
        }

        /// <summary>
        /// Count is the fallback category, so Time, Vibe and any unlisted type keep Count; Count
        /// and Time also force dec to 1, overwriting a decoded value.
        /// </summary>
        public void setUnitType()
        {
            this.unitType = OEMLoudUnitType.Count;
            switch (this.type)
            {
                case OEMLoudType.Count: this.dec = 1; break;
                case OEMLoudType.Time: this.dec = 1; break;
                case OEMLoudType.Temp: this.unitType = OEMLoudUnitType.Temp; break;
                case OEMLoudType.Volt: this.unitType = OEMLoudUnitType.Volt; break;
                case OEMLoudType.Amps: this.unitType = OEMLoudUnitType.Amps; break;
                case OEMLoudType.Flow: this.unitType = OEMLoudUnitType.Flow; break;
                case OEMLoudType.Cond: this.unitType = OEMLoudUnitType.Cond; break;
                case OEMLoudType.Press: this.unitType = OEMLoudUnitType.Press; break;
                case OEMLoudType.Vibe: break;
            }
        }

        /// <summary>
        /// Time and Vibe are never produced, and an unlisted unitType leaves type unchanged.
        /// </summary>
        public void setTypeFromUnits()
        {
            switch (unitType)
            {
                case OEMLoudUnitType.Count: this.type = OEMLoudType.Count; break;
                case OEMLoudUnitType.Temp: this.type = OEMLoudType.Temp; break;
                case OEMLoudUnitType.Press: this.type = OEMLoudType.Press; break;
                case OEMLoudUnitType.Volt: this.type = OEMLoudType.Volt; break;
                case OEMLoudUnitType.Amps: this.type = OEMLoudType.Amps; break;
                case OEMLoudUnitType.Flow: this.type = OEMLoudType.Flow; break;
                case OEMLoudUnitType.Cond: this.type = OEMLoudType.Cond; break;
            }
        }
        /// <summary>
        /// Flow, Cond and any unlisted category give an empty string.
        /// </summary>
        public String getUnitName()
        {

            String name = "";
            switch (unitType)
            {
                case OEMLoudUnitType.Count: name = "Count"; break;
                case OEMLoudUnitType.Temp: name = "deg"; break;
                case OEMLoudUnitType.Press: name = "psiA"; break;
                case OEMLoudUnitType.Volt: name = "volts"; break;
                case OEMLoudUnitType.Amps: name = "mA"; break;
                case OEMLoudUnitType.Flow: name = ""; break;
                case OEMLoudUnitType.Cond: name = ""; break;
            }
            return name;
        }

        /// <summary>
        /// SPS layout: the top 3 bits are len with no offset (0 to 7), the next 5 bits are order,
        /// the upper nibble of the low byte is units, and the low 2 bits are dec. unitType and val
        /// are not set here.
        /// </summary>
        public void splitSPSBits(ushort bits)
        {
            byte msb = (byte)((bits >> 8) & 0xFF);
            byte lsb = (byte)(bits & 0xFF);
            this.len = (byte)(msb >> 5);
            this.order = (byte)(msb & 0x1F);
            this.units = (byte)(lsb >> 4);
            this.dec = (byte)(lsb & 3);
        }
        /// <summary>
        /// Standard layout: bits 15-14 hold len minus 1, bits 13-8 order, bits 7-2 a 6-bit unit
        /// code b, and bits 1-0 dec. For 0x4525, msb 0x45 gives len 2 and order 5, and lsb 0x25
        /// gives b 9 and dec 1.
        /// </summary>
        public void splitBits(ushort bits)
        {
            byte msb = (byte)((bits >> 8) & 0xFF);
            byte lsb = (byte)(bits & 0xFF);
            byte b = (byte)(lsb >> 2);

            this.val = bits;

            this.len = (byte)(msb >> 6);

            this.len++;

            this.order = (byte)(msb & 0x3F);

            // The tests run from the highest code down, so each one applies only when the ones
            // above have failed; b 9 fails 32, 24, 16 and 12, matches 8, and becomes Volt with
            // units 9 & 3 = 1.
            if ((b & 32) > 0)
            {
                this.unitType = OEMLoudUnitType.Press;
                this.units = (byte)(b & 0xF);
            }
            else if ((b & 24) == 24)
            {
                this.unitType = OEMLoudUnitType.Cond;
                this.units = (byte)(b & 7);
            }
            else if ((b & 16) == 16)
            {
                this.unitType = OEMLoudUnitType.Flow;
                this.units = (byte)(b & 7);
            }
            else if ((b & 12) == 12)
            {
                this.unitType = OEMLoudUnitType.Amps;
                this.units = (byte)(b & 3);
            }
            else if ((b & 8) == 8)
            {
                this.unitType = OEMLoudUnitType.Volt;
                this.units = (byte)(b & 3);
            }
            else if ((b & 4) == 4)
            {
                this.unitType = OEMLoudUnitType.Temp;
                this.units = (byte)(b & 3);
            }
            else
            {
                this.unitType = OEMLoudUnitType.Count;
                this.units = (byte)(b & 3);
            }


           
            this.dec = (byte)(lsb & 3);

            this.unitIndex = 0;


            // Enum.GetValues returns the values sorted by value; the first one sharing a set bit
            // with unitType sets unitIndex to the XOR of the two, and if none shares a bit,
            // unitIndex stays 0.
            foreach (OEMLoudUnitType y in Enum.GetValues(typeof(OEMLoudUnitType)))
            {
                if (((int)this.unitType & (int)y) > 0)
                {
                    this.unitIndex = (byte)((int)this.unitType ^ (int)y);
                    break;
                }
            }
        }

        /// <summary>
        /// This is the inverse of splitBits: each category's base code um is added to units and
        /// shifted into bits 7-2. The example gives 0x4000 | 0x0500 | (1 + 8) &lt;&lt; 2 | 1 =
        /// 0x4525.
        /// </summary>
        public ushort getControlWord()
        {
            ushort b = 0;
            int um = 0;

            b = (ushort) ((this.len-1) << 14);

            b |= (ushort) (this.order << 8);
            
            switch(this.unitType)
            {
                case OEMLoudUnitType.Press: um = 32; break;
                case OEMLoudUnitType.Cond: um = 24; break;
                case OEMLoudUnitType.Flow: um = 16; break;
                case OEMLoudUnitType.Amps: um = 12; break;
                case OEMLoudUnitType.Volt: um = 8; break;
                case OEMLoudUnitType.Temp: um = 4; break;
                case OEMLoudUnitType.Count: um = 0; break;
            }
            b |= (ushort) ((this.units + um) << 2);

            b |= (ushort) this.dec;


            // An order of 0 makes the whole word 0, whatever the other fields hold.
            if(this.order==0)
            {
                b = 0;
            }
            return b;
        }
    }
}
