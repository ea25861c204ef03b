/*
 * Meter variant: init clears tempControllerFlag, blanks units and uses a fixed USB resource string
 * when config leaves ioType empty. getReading only sends a voltage query.
 */
using System.IO.Ports;

namespace MELDARA.Cal
{
    public class AgilentMeter : Agilent
    {
        
        #region METHODS
        public override void init()
        {
            tempControllerFlag = false;
            readingUnits = "";

            parseConfig();
            if (ioType.Length == 0)
            {
                ioType = "USB0::2391::1543::my47026709::0";
            }
        }

        public override void getReading()
        {
            askForVoltage();
        }
        
        #endregion METHODS
    }
}
