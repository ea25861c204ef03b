/*
 * Reads a Fluke meter with one QM query per call: the port is opened, the acknowledge line is
 * checked, and the reply is split into value and units. The shared Controller reading state, cache
 * and log are then updated, and the port is closed again.
 */
using System;

namespace MELDARA.Cal
{
    /// <summary>
    /// Fluke 287/289 meter on its serial cable. "QM" is answered by an acknowledge line ("0" when
    /// accepted) and then "value,unit,state,attribute", e.g. "+1.2345E+0,VDC,NORMAL,NONE".
    /// </summary>
    public class FlukeMeter : Controller
    {
        public override void init()
        {
            base.init();
            readOnly = true;
            // Units start empty and are filled from the second field of each reply.
            readingUnits = "";
        }

        public override void getReading()
        {
            if (isManual()) return;
            if (!open())
            {
                lastError = "Error Opening Port";
                return;
            }
            try
            {
                // Stale input is dropped first, so the next line read is this query's acknowledge.
                clearBuffer();
                sendString("QM");
                string ack = readLine().Trim();
                if (ack != "0") throw new Exception(string.Format("QM refused '{0}'", ack));
                readingStr = readLine().Trim();
                string[] f = readingStr.Split(',');
                prevReading = reading;
                rawValue = reading = getNumber(f[0]);
                // rawValue keeps the meter's own number while reading takes the corrected one.
                if (usingCorrections) reading = correction.getCorrectedValue(rawValue);
                if (f.Length > 1) readingUnits = f[1].Trim();
                deltaReading = reading - prevReading;
                dtReading = DateTime.Now;
                lock (readingFmt)
                {
                    readingFmt = string.Format("{0:G6} {1}", reading, readingUnits);
                }
                deltaReadingFmt = string.Format("{0:G6} {1}", deltaReading, readingUnits);
                cacheReading();
                clearError();
            }
            catch (Exception ex)
            {
                setError(string.Format("Error Reading Meter '{0}' {1}", readingStr, ex.Message));
            }
            // The port closes after every attempt, failed or not, so each call reopens it.
            close();
        }
    }
}
