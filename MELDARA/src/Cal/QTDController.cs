/*
 * Reads pressure or temperature from a QTD gauge over a comm port and publishes it through the
 * inherited reading fields. On first use, isOpen opens the port, builds the gauge IO, and loads
 * the tool record, its sensors and the first sensor's calibration. After that it only reopens a
 * closed port. getReading calls isOpen, then takes the temperature or pressure path. Each path
 * saves the previous combined point, polls the gauge, applies calibration when present, and
 * formats the reading and its delta.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using MELDARA.Comm;
using MELDARA.Gauge;
using MELDARA.Common;

namespace MELDARA.Cal
{
    public class QTDController : Controller 
    {
        public QTDGaugeIO gaugeIO;
        /// <summary>
        /// Reads through gaugeIO, so it is usable only once isOpen has created it.
        /// </summary>
        public GaugePoint lastReading
        {
            get
            {
                return gaugeIO.lastCombinedPoint;
            }
        }

        public override void init()
        {
            base.init();
            readOnly = true;
            readingUnits = "Psi";
            minTolerance = 20;
            maxTolerance = 20;
        }

        public override bool isOpen()
        {
            bool isOpen = true;

            // First-use setup. The value returned comes from base.open() alone, not from the later
            // tool and sensor loading.
            if (gaugeIO == null || commPort == null)
            {
                clearError();
                isOpen = base.open();
                gaugeIO = new QTDGaugeIO(GaugeStorageMode.SQLTable, commPort);
                gaugeIO.autoInsertPoints = false;
                gaugeIO.savingToDB = false;

                BaseGauge tool = gaugeIO.getTool();
                tool.serialNumber = serialNumber;
                tool.getOrCreateGaugeRecord();
                tool.getSensors();
                // usingCorrections is set only when the first sensor has a calibration, and
                // nothing here clears it.
                if (tool.sensors.Count > 0)
                {
                    tool.sensors[0].getCalibration();
                    if (tool.sensors[0].calibration != null)
                        usingCorrections = true;
                }

                gaugeIO.readToolInfo();
                // Every first open blocks the calling thread for one second after requesting tool
                // info.
                Thread.Sleep(1000);
            }
            else
            {
                // Later calls only try to reopen a closed port, and log the gauge or port error if
                // it stays closed.
                if (!commPort.isOpen())
                { 
                    if (commPort != null)
                    {
                        commPort.open();
                        isOpen = true;
                    }
                    if (!commPort.isOpen())
                    {
                        if (gaugeIO != null && gaugeIO.hasErrors())
                        {
                            Logger.writeItem("QTDController.open.gaugeIOError", gaugeIO.getErrorMsg());
                        }
                        if (commPort != null)
                        {
                            Logger.writeItem("QTDController", commPort.getError());
                        }
                        else
                        {
                            Logger.writeItem("QTDController", "Comport is null");
                        }
                        isOpen = false;
                    }
                }
            }
            return isOpen;
        }
          

        public override void getReading()
        {
            // If the port cannot be opened, no reading, timestamp or cache update happens.
            if (this.isOpen())
            {
                if (this.isTempController())
                {
                    // Replaces the Psi units set in init for this and later readings.
                    readingUnits = "F";
                    getTemperatureReading();
                }
                else
                {
                    getPressureReading();
                }
                dtReading = DateTime.Now;
                cacheReading();
            }
        }

        public void getPressureReading()
        {
            // These are captured before GetReading replaces the last combined point. They fall
            // back to 0 when there is no previous point.
            double lastRaw = lastReading != null ? lastReading.vibeX : 0;
            double lastTe = lastReading != null ? lastReading.vibeCalcTe : 0;

            gaugeIO.GetReading();
            
            // rawValue keeps the uncorrected vibeX. reading may be replaced below.
            reading = rawValue = lastReading.vibeX;
            if (usingCorrections)
            {
                // The previous and current values go through the same calibration and the
                // bar-to-psi factor, so the delta compares like with like. For example, a
                // calculated 2.0 becomes 29.0076.
                lastRaw = gaugeIO.getTool().sensors[0].calibration.getCalcPress(lastTe, lastRaw) * 14.5038;
                reading = gaugeIO.getTool().sensors[0].calibration.getCalcPress(lastReading.vibeCalcTe, reading) * 14.5038; 
            }
            lock (readingFmt)
            {
                readingFmt = string.Format("{0:F2} {1}", reading, readingUnits);
            }

            // readingFmt is built before rounding. The delta uses the rounded value: a reading of
            // 100.456 with lastRaw 100.2 gives 100.46 and a delta of 0.26.
            reading = Math.Round(reading, 2);
            deltaReading = reading - lastRaw;
            deltaReadingFmt = String.Format("{0:F2} {1}", deltaReading, readingUnits);
        }



        public void getTemperatureReading()
        {
            double lastTe = lastReading != null ? lastReading.vibeCalcTe : 0;

            gaugeIO.GetReading();

            // Temperature uses the gauge's vibeCalcTe as its raw value.
            reading = rawValue = lastReading.vibeCalcTe;

            if (usingCorrections)
            {
                lastTe = gaugeIO.getTool().sensors[0].calibration.getCalcTemp(lastTe);
                reading = gaugeIO.getTool().sensors[0].calibration.getCalcTemp(rawValue);
            }
            lock (readingFmt)
            {
                readingFmt = string.Format("{0:F2} {1}", reading, readingUnits);
            }

            // Rounds to three places, while both formatted strings still show two.
            reading = Math.Round(reading, 3);
            deltaReading = reading - lastTe;
            deltaReadingFmt = String.Format("{0:F2} {1}", deltaReading, readingUnits);
        }


    }
}
