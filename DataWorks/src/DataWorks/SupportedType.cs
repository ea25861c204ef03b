using System;
using System.Collections.Generic;

namespace DataWorks
{
    /// <summary>
    /// A tool DataWorks talks to and how to reach it. Stored in Settings.dat as
    /// "Name|ComPortName|ComSettings|ModBusAdd"; ComSettings is baud;parity;data bits;stop bits;handshake.
    /// </summary>
    public class SupportedType
    {
        public string Name = "";
        public string ComPortName = "COM1";
        public string ComSettings = "9600;N;8;1;None";
        public int ModBusAdd = 1;

        public SupportedType()
        {
        }

        /// <summary>
        /// Fields missing from the end of the string keep their current values.
        /// </summary>
        public void parseSettingString(string setting)
        {
            string[] values = setting.Split('|');
            Name = values[0];
            if (values.Length > 1)
                ComPortName = values[1];
            if (values.Length > 2)
                ComSettings = values[2];
            if (values.Length > 3)
                ModBusAdd = Convert.ToInt32(values[3]);
        }

        public string getSettingsString()
        {
            return string.Format("{0}|{1}|{2}|{3}", Name, ComPortName, ComSettings, ModBusAdd);
        }

        /// <summary>
        /// The tools the screens name; the first one is current on a fresh start.
        /// </summary>
        public static List<SupportedType> DefaultList()
        {
            return new List<SupportedType>
            {
                new SupportedType { Name = "GIC-2000", ComSettings = "19200;N;8;1;None" },
                new SupportedType { Name = "SPS-1500", ComSettings = "9600;N;8;1;1" },
                new SupportedType { Name = "SPS-3000", ComSettings = "9600;N;8;1;1" },
                new SupportedType { Name = "SCOUT-3000", ComSettings = "115200;N;8;1;None" },
                new SupportedType { Name = "FIC-4000", ComSettings = "9600;N;8;1;1" }
            };
        }
    }
}
