/*
 * Power supply variant: readings are voltage queries collected later, and setNextPoint drives the
 * output voltage. setVoltage and setCurrent return sendCommand's result.
 */
using System;

namespace MELDARA.Cal
{
    public class AgilentPower : Agilent
    {
        #region METHODS
        public override void init()
        {
            readingUnits = "";
            parseConfig();

        }

        public override void getReading()
        {
            
            askForVoltage();
        }

        public override void setNextPoint(double val)
        {
            setVoltage(val);
        }

        /// <summary>
        /// The value is formatted with the current culture, so a comma-decimal locale sends 1,5 for
        /// 1.5.
        /// </summary>
        public bool setVoltage(double v)
        {
            return sendCommand(String.Format("Voltage {0}", v));
        }

        public bool setCurrent(double i)
        {
            return sendCommand(String.Format("Current {0}", i));
        }
        #endregion METHODS
    }
}
