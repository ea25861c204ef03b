/*
 * Reads a group of QTA gauges through the switch and counter held in agilentSwitch and
 * agilentCounter. Gauges are registered through setTool, which ignores duplicate serial numbers.
 * startReading then loops in the calling thread: for each gauge it closes one switch channel at a
 * time (temperature, pressure, reference), reads a frequency from the counter and stores and
 * reports the point. The loop ends when readingMode changes, resetGauge sets resetFlag,
 * SerialCommPort.shutdown is set, or an exception occurs. Every exit opens all channels and closes
 * both instruments. readTool only marks reading as done, and both instrument fields must be
 * assigned before startReading or setError run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;

using MELDARA.Common;
using MELDARA.Cal;

namespace MELDARA.Gauge
{
    public class QTAGaugeIO : BaseGaugeIO
    {
        public AgilentSwitch agilentSwitch;
        public AgilentCounter agilentCounter;
        /// <summary>
        /// Null until the first setTool call; startReading loops over it with no null check, so at
        /// least one gauge must be registered first.
        /// </summary>
        List<QTAGauge> gauges;

        #region BaseGaugeIO overrides

        public QTAGaugeIO(GaugeStorageMode mode)
            : base("QTA", mode, null)
        { }

        public override BaseGauge getTool(int idx)
        {
            if (this.gauges != null && idx >= 0 && idx < this.gauges.Count)
            {
                return this.gauges[idx];
            }

            return null;
        }

        public override void setTool(BaseGauge gauge)
        {
            // tool always becomes the given gauge, but if a gauge with the same serial number is
            // already in the list, that earlier object stays and this one is not added.
            gauge.ToolIO = this;
            tool = gauge;

            /// the gauge is a logical gauge created by the UI with a SN and address
            bool toolExists = false;
            if (this.gauges == null)
            {
                this.gauges = new List<QTAGauge>();
            }

            foreach (QTAGauge existingGauge in this.gauges)
            {
                if (existingGauge.serialNumber.Equals(gauge.SerialNumber))
                {
                    toolExists = true;
                    break;
                }
            }

            if (!toolExists)
            {
                this.gauges.Add(this.tool as QTAGauge);
            }
        }

        public override void readTool()
        {
            /// removed black screen at start of gauge read in main UI thread
            hasShowData = true;
            // Reads nothing from hardware; it only marks the read as done so the UI has data to
            // show.
            readingMode = GaugeReadingMode.Done;
            resetFlag = false;
        }

        public override void startCalibrationMode()
        {
            startReading(GaugeReadingMode.Calibrate);
        }

        public void switchOn(string chan)
        {
            // A channel that does not parse leaves ch at 0 and switches only that channel. For
            // 1021 to 1040, channels 1911 and 1921 are closed first; for example "1025" closes
            // both, then 1025.
            int ch = 0;
            int.TryParse(chan, out ch);

            /// need to switch both thermocouple and refrigerator channels
            if (ch > 1020 && ch <= 1040)
            {
                agilentSwitch.sendCommand("ROUT:CLOSE(@1911,1921)");
            }

            agilentSwitch.switchOn(chan);
        }

        public void switchOff(string chan)
        {
            int ch = 0;
            int.TryParse(chan, out ch);

            /// need to switch both thermocouple and refrigerator channels
            if (ch > 1020 && ch <= 1040)
            {
                agilentSwitch.sendCommand("ROUT:OPEN(@1911,1921)");
            }

            agilentSwitch.switchOff(chan);
        }

        public void startReading(GaugeReadingMode mode)
        {
            // The mode is captured so the loop stops as soon as readingMode is changed from
            // elsewhere.
            GaugeReadingMode current = mode;
            this.readingMode = mode;
            agilentSwitch.open();
            agilentCounter.open();

            /// clear out all channels
            agilentSwitch.openAllSlot(1);
            agilentSwitch.openAllSlot(2);

            agilentCounter.cachingPoints = false;
            agilentSwitch.cachingPoints = false;
            agilentSwitch.recordingPoints = false;
            agilentCounter.recordingPoints = false;

            // Calibration runs are stored under group "C", and every other mode under group "A".
            string group = "C";
            if (mode != GaugeReadingMode.Calibrate)
            {
                group = "A";
            }

            foreach (QTAGauge gauge in gauges)
            {
                gauge.startRun(storageMode, GaugePointType.Combined, group, this.savingToDB);
                gauge.CurrentRunMgr.setStorageOptions(this.storageRate, this.storageRetention,
                    this.storageSelection);

                /// assign channels if they do not exist yet
                if (gauge.temperatureChannel == null || gauge.pressureChannel == null
                    || gauge.refChannel == null)
                {
                    // Any missing channel makes all three be set from position: for example,
                    // position "1021" gives temperature 1021, pressure 1022 and reference 1023. A
                    // position that does not parse gives "0", "1" and "2".
                    gauge.temperatureChannel = gauge.position;

                    int ch = 0;
                    int.TryParse(gauge.temperatureChannel, out ch);
                    ch = ch + 1;
                    gauge.pressureChannel = ch.ToString();
                    ch = ch + 1;
                    gauge.refChannel = ch.ToString();
                }
            }

            try
            {
                // Each pass waits one second, then reads every gauge; with three one-second settle
                // waits, a pass lasts at least 1 + 3 × (gauge count) seconds.
                while (current == readingMode && resetFlag == false && SerialCommPort.shutdown == false)
                {
                    Thread.Sleep(1000);
                    foreach (QTAGauge gauge in gauges)
                    {
                        // This only leaves the gauge loop; the while condition then ends the run.
                        if (SerialCommPort.shutdown == true)
                        {
                            break;
                        }

                        GaugePoint point = new GaugePoint();

                        /// measure temperature frequency
                        agilentCounter.sendCommand("SENS:FREQ:GATE:TIME 1.0");
                        agilentCounter.sendCommand("INP:NREJ ON");
                        agilentCounter.sendCommand("INP:IMP 50");
                        agilentCounter.sendCommand("INP:RANG 50");
                        agilentCounter.sendCommand("INP:COUP AC");
                        agilentCounter.sendCommand("INP:FILT ON");
                        agilentCounter.sendCommand("INP:PROB 1");
                        switchOn(gauge.temperatureChannel);
                        agilentCounter.clearBuffer();
                        int sleepTemp = 1000;
                        Thread.Sleep(sleepTemp);
                        agilentCounter.getReading();
                        // If the reading does not parse, TryParse sets the field to 0, so a failed
                        // read is stored as 0.
                        Double.TryParse(agilentCounter.getLastReading(), out point.tempFreq);
                        switchOff(gauge.temperatureChannel);

                        /// measure pressure frequency
                        agilentCounter.clearBuffer();
                        switchOn(gauge.pressureChannel);
                        Thread.Sleep(sleepTemp);
                        agilentCounter.getReading();
                        Double.TryParse(agilentCounter.getLastReading().Trim(), out point.pressFreq);
                        switchOff(gauge.pressureChannel);
                        // The time stamp is taken after the pressure read and before the reference
                        // read.
                        point.dt = DateTime.Now;

                        /// measure a ref
                        agilentCounter.sendCommand("INP:FILT OFF");
                        agilentCounter.sendCommand("INP:NREJ OFF");
                        agilentCounter.clearBuffer();
                        switchOn(gauge.refChannel);
                        Thread.Sleep(sleepTemp);
                        agilentCounter.getReading();
                        Double.TryParse(agilentCounter.getLastReading().Trim(), out point.spare1);
                        switchOff(gauge.refChannel);

                        // lastCombinedPoint always holds the newest point, but it is added to the
                        // gauge only when autoInsertPoints is set.
                        lastCombinedPoint = point;
                        gauge.setSavingData(this.savingToDB);
                        if (this.autoInsertPoints)
                        {
                            gauge.addPoint(lastCombinedPoint);
                        }

                        // Text line: time, serial number, then the temperature, pressure and
                        // reference frequencies. tool is set to this gauge before handleData, so
                        // receivers see which gauge produced the line.
                        string p = string.Format("{0} {1} {2} {3} {4}", point.dt, gauge.serialNumber,
                            point.tempFreq, point.pressFreq, point.spare1);
                        tool = gauge;
                        handleData(p);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop; setError sets readingMode to Error, and the cleanup
                // below still runs.
                setError("Error in QTA GaugeIO\n" + ex.Message + "\n");
            }

            /// clear out all channels
            agilentSwitch.openAllSlot(1);
            agilentSwitch.openAllSlot(2);
            agilentSwitch.realclose();
            agilentCounter.realclose();
        }

        /// <summary>
        /// Stops the reading loop, which holds the counter open while it runs.
        /// </summary>
        public override void resetGauge()
        {
            // Only sets the flag while the counter is open. The loop tests it at the top of a
            // pass, so the gauges in the current pass are all read first.
            if (agilentCounter.isOpen())
            {
                resetFlag = true;
            }
        }

        public override int getGaugeCount()
        {
            int count = 0;
            if (this.gauges != null)
            {
                count = this.gauges.Count;
            }

            return count;
        }

        public override void setError(string msg)
        {
            // The message is built from the switch's name and IO type; handleData("") then lets
            // listeners see the error state.
            errorMsg = string.Format("Error {0},{1} : {2}\n", agilentSwitch.name, agilentSwitch.ioType, msg);
            errorFlag = true;
            readingMode = GaugeReadingMode.Error;
            Logger.defaultLog.write_item("QTAGaugeIO.setError", errorMsg);
            handleData("");
        }
        #endregion
    }
}
