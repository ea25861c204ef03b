/*
 * Relay switch variant that falls back to a TCP/IP resource string when config leaves ioType
 * empty. openAllSlot opens every relay in a slot, switchOn closes a channel and switchOff opens
 * it.
 */
using System;


namespace MELDARA.Cal
{
    public class AgilentSwitch : Agilent
    {
        #region METHODS
        public override void init()
        {
            readingUnits = "";
            parseConfig();
            if (ioType.Length == 0)
            {
                ioType = "TCPIP0::Switch1::inst0::INSTR";
            }
        }

        public void openAllSlot(int slot)
        {
            string cmd = String.Format("ROUTe:OPEN:ALL ({0})", slot);
            sendCommand(cmd);
        }

        /// <summary>
        /// chan is placed as given inside the (@...) channel list.
        /// </summary>
        public void switchOn(string chan)
        {
            string cmd = String.Format("ROUTe:CLOSe (@{0})", chan);
            sendCommand(cmd);
        }

        public void switchOff(string chan)
        {
            string cmd = String.Format("ROUTe:OPEN (@{0})", chan);
            sendCommand(cmd);
        }
        #endregion METHODS
    }

}
