/*
 * Holds one register entry of a Modbus map: register number, name, value type, decimal places,
 * units and description. MBMap fills it from a register line, calls setType to turn the type word
 * into MBVarType, and uses the copy constructor when cloning entries for REPEAT lines and in
 * expandMBMap.
 */
using System;

namespace MELDARA.Common
{
    public class MBVar
    {
        public int reg
        {
            get; 
            set;
        }
        public string name
        {
            get;
            set;
        }
        public MBVarType type
        {
            get;
            set;
        }
        public int decPt
        {
            get;
            set;
        }
        
        public string units
        {
            get;
            set;
        }

        public string description
        {
            get;
            set;
        }

        /// <summary>
        /// MB_Long and MB_Float each take two registers, as MBMap's range scan and expandMBMap
        /// count them; MB_Int is the default for a new instance.
        /// </summary>
        public enum MBVarType { MB_Int, MB_Byte, MB_Long, MB_Float };


        /**  Constructor.
         */
        public MBVar()
        {
            this.init();
        }

        /**  Copy constructor.
         */
        public MBVar(MBVar r)
        {
            this.reg = r.reg;
            this.name = r.name;
            this.type = r.type;
            this.decPt = r.decPt;
            this.description = r.description;
        }


        /**  Initialize.
         */
        public void init()
        {
            this.name = "";
            this.description = "";
        }

        /**  Set variable type.
         * 
         *   parm: type string.
         */
        public void setType(string stype)
        {
            // Matching is exact and in lower case, the form writeMapToFile writes; any other word
            // leaves the type unchanged.
            if (stype.Equals("int"))
            {
                this.type = MBVarType.MB_Int;
            }
            else if (stype.Equals("long"))
            {
                this.type = MBVarType.MB_Long;
            }
            else if (stype.Equals("byte"))
            {
                this.type = MBVarType.MB_Byte;
            }
            else if (stype.Equals("float"))
            {
                this.type = MBVarType.MB_Float;
            }
        }
    }
}
