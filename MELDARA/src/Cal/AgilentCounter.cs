/*
 * Counter variant: init blanks units and parses config, and getReading only sends READ?, whose
 * reply getLastReading collects.
 */
namespace MELDARA.Cal
{
    public class AgilentCounter : Agilent
    {

        #region METHODS
        public override void init()
        {
            readingUnits = "";
            parseConfig();    

        }

        public override void getReading()
        {
            askForCount();
        }
        #endregion METHODS
    }
}
