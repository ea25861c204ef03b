using System;
using System.Collections;
using System.Timers;
using System.Threading;

using FTD2XX_NET;
using MELDARA.Common;

namespace MELDARA.Gauge
{
    public class DemoGaugeIO : BaseGaugeIO
    {
        /// <summary>
        /// Passed to setMode as an int; any value other than CalibrateModeCmd runs audit mode.
        /// </summary>
        private const char CalibrateModeCmd = '2';      //!< Calibrate mode command.
        private const char AuditModeCmd = '3';          //!< Audit mode command.

        /// <summary>
        /// Milliseconds per sleep. With pollingRate 15000 the loop sleeps 30 times between points
        /// and sees a mode change or shutdown within 500 ms.
        /// </summary>
        public int pollingIntervalSlice = 500;          //!< Slice of the polling interval to use so it can respond better.

        //--------------------------------------------------
        //! @brief Constructor a gauge object.
        //!
        //! @param model: The type of gauge that this object represents.
        //--------------------------------------------------
        public DemoGaugeIO(GaugeStorageMode mode, string model, SerialCommPort port)
            : base("DEMO", mode, port)
        {
            modelType = model;

            init();
        }

        //--------------------------------------------------
        //! @brief Initialize the gauge.
        //!
        //! Just set all the values to default settings.
        //--------------------------------------------------
        public void init()
        {
            // Milliseconds between demo points.
            pollingRate = 15000;
        }

        //--------------------------------------------------
        //! @brief Start talking to a gauge to get it's configuration.
        //!
        //! Start talking to the demo gauge to get it's configuration.
        //--------------------------------------------------
        public override void startReadTool()
        {
            // An existing tool is reused, so a serial number set earlier is kept; only an empty
            // one becomes 12345.
            if (tool == null)
            {
                DemoGauge newTool = new DemoGauge();
                newTool.mimic("");

                tool = newTool;
            }

            if (string.IsNullOrEmpty(tool.serialNumber))
            {
                tool.serialNumber = "12345";
            }

            tool.firmwareRev = "1.0";
            // Rebuilt on every call, because Hashtable.Add throws on a key that is already
            // present.
            tool.variables = new Hashtable();
            tool.variables.Add("SN", tool.serialNumber);
            tool.variables.Add("FW", tool.firmwareRev);

            hasShowData = true;
            doneReading();
            portUpdate(ThreadReadResult.Good, "Found 1 Demo Gauge on Port " + port.getPortName() + "," + port.comString + "\n");
        }

        //--------------------------------------------------
        //! @brief Setup the Demo Gauge for calibration mode.
        //!
        //! Start up the Demo Gauge and tell it to run in calibrate mode.
        //--------------------------------------------------
        public override void startCalibrationMode()
        {
            setMode(CalibrateModeCmd);
        }

        //--------------------------------------------------
        //! @brief Setup the Demo Gauge for audit mode.
        //!
        //! Start up the Demo Gauge and tell it to run in audit mode.
        //--------------------------------------------------
        
        public override void startAuditMode()
        {
            setMode(AuditModeCmd);
        }

        //--------------------------------------------------
        //! @brief set the mode of gauge.
        //!
        //! Set the mode of operation for the Demo Gauge.
        //! @param mode: Is either audit or calibrate mode.
        //--------------------------------------------------
        public void setMode(int mode)
        {
            // Blocks the calling thread and emits one point per pollingRate until readingMode is
            // changed elsewhere or SerialCommPort.shutdown is set.
            string dataSource = "A";

            if (mode == CalibrateModeCmd)
            {
                readingMode = GaugeReadingMode.Calibrate;
                dataSource = "C";
            }
            else
            {
                readingMode = GaugeReadingMode.Audit;
            }

            dtUpdatedData = DateTime.Now;
            resetFlag = false;

            bool isSaving = savingToDB;
            // The loops compare against this, so any change to readingMode from another thread
            // ends the run.
            GaugeReadingMode startingMode = readingMode;

            // Precondition: startReadTool has already run, so tool is a DemoGauge.
            DemoGauge toolMgr = tool as DemoGauge;

            toolMgr.startRun(storageMode, GaugePointType.Combined, dataSource, savingToDB);

            toolMgr.CurrentRunMgr.tempUnits = "C";
            toolMgr.CurrentRunMgr.pressUnits = "Psia";

            toolMgr.CurrentRunMgr.setStorageOptions(storageRate, storageRetention, storageSelection);

            try
            {
                do
                {
                    dtUpdatedData = DateTime.Now;

                    // Return data and put it in the updated data variable.
                    GaugePoint toolPoint = new GaugePoint();
                    toolPoint.dt = dtUpdatedData;

                    // Fixed readings, reported under the Psia and C units set on the run.
                    toolPoint.dischPressFreq = 14.7;
                    toolPoint.dischTempFreq = 20;
                    toolPoint.pressFreq = 14.7;
                    toolPoint.tempFreq = 20;

                    if (autoInsertPoints)
                    {
                        toolMgr.addPoint(toolPoint);
                    }

                    lastCombinedPoint = toolPoint;

                    string data;

                    if (mode == CalibrateModeCmd)
                    {
                        data = string.Format("{0}, {1}, {2:F4}, {3:F4}\n", 
                            dtUpdatedData, toolMgr.serialNumber, toolPoint.tempFreq, toolPoint.pressFreq);
                    }
                    else
                    {
                        data = string.Format("{0}, {1}, {2:F4}, {3:F4}, {4:F4}, {5:F4}\n",
                               dtUpdatedData, toolMgr.serialNumber, toolPoint.tempFreq, toolPoint.extTemp,
                               toolPoint.pressFreq, toolPoint.extPress);
                    }

                    // setSavingData is called only when savingToDB has toggled since the last
                    // pass, and its result becomes the new state.
                    if ((!isSaving) && (savingToDB == true))
                    {
                        isSaving = toolMgr.setSavingData(savingToDB);
                    }

                    else if ((isSaving) && (savingToDB == false))
                    {
                        isSaving = toolMgr.setSavingData(savingToDB);
                    }

                    updatedData = data;

                    portUpdate(ThreadReadResult.Other, data);

                    // Sleep until the next polling time.
                    int pollingGap = pollingRate / pollingIntervalSlice;
                    // Being a do-while, this sleeps at least once even when pollingRate is below
                    // one slice.
                    do
                    {
                        Thread.Sleep(pollingIntervalSlice);

                        if ((readingMode != startingMode) || MELDARA.Common.SerialCommPort.shutdown)
                        {
                            // This early exit skips clearErrors and the Done step below, so
                            // readingMode keeps the value that ended the run.
                            return;
                        }
                    }
                    while (--pollingGap > 0);
                }
                while (readingMode == startingMode && !MELDARA.Common.SerialCommPort.shutdown);
            }
            catch (Exception e)
            {
                // Problem trying to read the data off the gauge.
            }

            clearErrors();

            // An Error state set during the run is kept; any other state ends as Done.
            if (readingMode != GaugeReadingMode.Error)
            {
                readingMode = GaugeReadingMode.Done;
            }
        }       
    }
}
