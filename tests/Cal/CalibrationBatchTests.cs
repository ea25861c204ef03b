/*
 * Tests for calibration scheduling and batches. They cover how a CalibrationTimes schedule expands
 * into numbered, dated steps and how a CalibrationBatch moves through start, pause, transfer and
 * finish. They also check that a batch with its gauge, and a controller correction, are written to
 * the CalData and GRCOFFICE tables and read back. The first test builds its steps in memory only.
 * The database tests put a random suffix on the names in their rows, so their queries do not match
 * rows left by earlier runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELDARA.Cal;
using MELDARA.Gauge;
using Xunit;

namespace Tests.Cal
{
    public class CalibrationBatchTests
    {
        /// <summary>
        /// Builds one schedule row, with minutes stored as time; an empty group and stepType
        /// Calibration are the defaults.
        /// </summary>
        static CalibrationStep step(string valueType, double value, double minutes, string group = "", string stepType = "Calibration")
        {
            return new CalibrationStep { valueType = valueType, value = value, time = minutes, groupType = group, stepType = stepType };
        }

        [Fact]
        public void scheduleExpandsInOrderAndIsDated()
        {
            CalibrationTimes t = new CalibrationTimes();
            // Both P steps are grouped under T, and the last row is a Pre-Pressure step.
            t.schedule.AddRange(new[] { step("T", 25, 60), step("P", 1000, 10, "T"), step("P", 2000, 10, "T"), step("T", 150, 60),
                step("P", 500, 5, "", "Pre-Pressure") });
            t.expandSteps();
            // Expansion repeats the T-grouped P steps after each T step and puts the Pre-Pressure
            // step last: 25, 1000, 2000, 150, 1000, 2000, 500.
            Assert.Equal(new double[] { 25, 1000, 2000, 150, 1000, 2000, 500 }, t.allSteps.Select(s => s.value));
            // tempPoint carries the latest T value forward, so the last four steps, the
            // Pre-Pressure one included, belong to 150.
            Assert.Equal(new double[] { 25, 25, 25, 150, 150, 150, 150 }, t.allSteps.Select(s => s.tempPoint));
            Assert.Equal(Enumerable.Range(0, 7), t.allSteps.Select(s => s.seq));
            // 2000 is the largest pressure among the expanded steps.
            Assert.Equal(2000, t.getMaxPressure());

            t.allSteps[2].disabled = true;
            t.calcTimeEstimates();
            // The seven steps sum to 60+10+10+60+10+10+5 = 165 minutes; the disabled step's 10
            // minutes drop out, leaving 155.
            Assert.Equal(155, (t.dtEndEstimate - t.dtStartEstimate).TotalMinutes, 3);
            // A disabled step gets no start estimate, and the next enabled step starts where step
            // 1 ended.
            Assert.Equal(DateTime.MinValue, t.allSteps[2].dtStartEstimate);
            Assert.Equal(t.allSteps[1].dtEndEstimate, t.allSteps[3].dtStartEstimate);
        }

        [Fact]
        public void stepsRunPauseSkipDisabledAndFinish()
        {
            Db.log();
            CalibrationBatch b = new CalibrationBatch();
            // The P steps have no group here, so expansion yields exactly these four steps.
            b.calTimes.schedule.AddRange(new[] { step("T", 25, 60, "M"), step("P", 1000, 10), step("P", 2000, 10), step("T", 150, 60) });
            b.calTimes.expandSteps();
            List<CalibrationStep> steps = b.calTimes.allSteps;
            steps[2].disabled = true;

            b.startStep();
            Assert.Equal("Started", b.getStatusString());
            // Starting the first step also stamps the batch's own start time with that step's
            // start.
            Assert.Equal(steps[0].dtStarted, b.calTimes.dtStarted);
            b.pause();
            Assert.True(b.isPaused());
            Assert.Equal(CalibrationStep.PausedReason.Batch, steps[0].pausedReason);
            Assert.NotEqual(DateTime.MinValue, steps[0].dtPaused);
            b.unPause();
            // Unpausing returns the batch to Waiting, not Started, and clears the step's pause
            // time and reason.
            Assert.True(b.isWaiting());
            Assert.Equal(DateTime.MinValue, steps[0].dtPaused);
            Assert.Equal(CalibrationStep.PausedReason.None, steps[0].pausedReason);

            b.moveToNextStep();
            // Ending the T step stamps its end time and puts the batch in transfer before the P
            // step.
            Assert.True(b.isTransfer());
            Assert.NotEqual(DateTime.MinValue, steps[0].dtEnded);
            b.startStep();
            b.moveToNextStep();
            // Moving on from step 1 skips the disabled step 2 and lands on index 3.
            Assert.Equal(3, b.calTimes.currStepIdx);
            Assert.True(b.isWaiting());
            b.startStep();
            b.moveToNextStep();
            // After the last step the batch is finished, its end date equals that step's end, and
            // there is no current step.
            Assert.True(b.isFinished());
            Assert.Equal(steps[3].dtEnded, b.calTimes.dtEndDate);
            Assert.Null(b.calTimes.getCurrentStep());
            // Pausing a finished batch leaves it finished.
            b.pause();
            Assert.True(b.isFinished());
        }

        /// <summary>
        /// A batch gets its steps from CalTimes, is stored with its gauge, run a step and read back
        /// with gauge, office process, steps and extras.
        /// </summary>
        [Fact]
        public void batchIsStoredAndLoadedBack()
        {
            Db.open();
            // The random tag gives this run its own gauge type and serial number.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper(), gt = "QTD-" + tag, sn = "SN" + tag;
            string row = "Insert into CalTimes (GaugeType,PressureLevel,TempLevel,PressController,Seq,ValueType,Value,Time,GroupType,StepType) values ('" + gt + "','5K','150C',";
            Db.exec("CalData", row + "'',1,'T',25,60,'','Calibration')");
            Db.exec("CalData", row + "'',2,'P',1000,10,'T','Calibration')");
            // This row names a different pressure controller, and its 2000 step is left out of the
            // default steps below.
            Db.exec("CalData", row + "'OTHER',3,'P',2000,10,'T','Calibration')");
            Db.exec("CalData", row + "'PPCH',4,'T',150,60,'','Calibration')");
            Db.exec("GRCOFFICE", "Insert into InProcess ([Serial Number],Model,[Work Order],Pressure,Temperature,Status) values ('" + sn + "','" + gt + "','WO-1','5K','150C','Open')");

            BaseGauge g = GaugeTypes.getGauge(gt);
            g.serialNumber = sn;
            g.comm = "COM7";
            g.position = "3";
            g.autoConfig = true;
            g.processType = gt;
            g.processPress = "5K";
            g.processTemp = "150C";
            CalibrationBatch b = new CalibrationBatch();
            b.addGauge(g);
            b.startGaugesInAudit = true;
            b.minQ = 55;
            b.getDefaultTimes();
            // The OTHER controller's 2000 step is absent, and the T-grouped 1000 step is repeated
            // after the 150 step.
            Assert.Equal(new double[] { 25, 1000, 150, 1000 }, b.calTimes.allSteps.Select(s => s.value));
            b.updateDB();
            // The batch name is fourteen digits, a hyphen and a number; updateDB also fills in the
            // batch, gauge and detail IDs.
            Assert.Matches(@"^\d{14}-\d+$", b.calBatch);
            Assert.True(b.calBatchID > 0 && g.gaugeID > 0 && g.calBatchDtlID > 0);
            b.startStep();
            b.moveToNextStep();
            // One step is run and ended before the status is stored, so the reloaded batch sits at
            // index 1.
            b.updateStatus();

            CalibrationBatch back = Assert.Single(CalibrationBatch.getListWhere("CalBatchID=" + b.calBatchID));
            Assert.Equal(b.calBatch, back.calBatch);
            Assert.Equal("Waiting", back.getStatusString());
            Assert.Equal(1, back.calTimes.currStepIdx);
            Assert.Equal(gt, back.calTimes.gaugeType);
            Assert.Equal(new double[] { 25, 1000, 150, 1000 }, back.calTimes.allSteps.Select(s => s.value));
            Assert.NotEqual(DateTime.MinValue, back.calTimes.allSteps[0].dtEnded);
            Assert.True(back.startGaugesInAudit);
            Assert.Equal(55, back.minQ);
            // The gauge comes back as the QTD subclass for its type, and the InProcess row
            // inserted above supplies its processID and work order.
            BaseGauge bg = Assert.Single(back.gauges);
            Assert.IsType<QTDGauge>(bg);
            Assert.Equal(sn, bg.serialNumber);
            Assert.Equal("COM7", bg.comm);
            Assert.True(bg.autoConfig);
            Assert.True(bg.processID > 0);
            Assert.Equal("WO-1", bg.workOrder);
        }

        // A controller's correction is stored with its fit, points and base-gauge flag.
        [Fact]
        public void controllerCorrectionIsStoredAndReadBack()
        {
            Db.open();
            CtrlCorrection c = new CtrlCorrection { controllerID = 42, fitType = "Poly", eqnOrder = 1, isBaseGauge = true, effectiveDate = DateTime.Today };
            // Only the coefficient at index 1 is set; it and the single x,y point must survive the
            // round trip.
            c.coeffs[1] = 1.5;
            c.details.Add(new CtrlCorrectionDtl { x = 10, y = 15 });
            Assert.True(c.update());
            CtrlCorrection back = Assert.Single(CtrlCorrection.getListWhere("CtrlCorrectionID=" + c.ctrlCorrectionID));
            Assert.True(back.isBaseGauge);
            Assert.Equal(1.5, back.coeffs[1]);
            Assert.Equal(15, Assert.Single(back.details).y);
        }
    }
}
