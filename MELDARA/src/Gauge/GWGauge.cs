/*
 * Builds gauge runs from logged gauge readings and writes a gauge's calibration and audit matrices
 * out as tab-separated text. Without a reference gauge, `loadMELDARAWinCounts` parses a
 * space-delimited file into one run. With a reference gauge, it cuts readings into runs matching
 * that gauge's run windows, either from a tab-separated file or from the points already held in
 * this gauge's first run. The two writers both read `sensors[0].calibration` and emit one section
 * per quantity, with one row per pressure step.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Data;
using System.IO.Ports;
using System.IO;
using FTD2XX_NET;
using MELDARA.Common;


namespace MELDARA.Gauge
{
    public class GWGauge : BaseGauge
    {
        /// <summary>
        /// Of the two features tested, `NoRealTime` returns true and `MotorRTD` returns false;
        /// every other feature also falls through to false.
        /// </summary>
        public override bool hasFeature(GaugeFeature feature)
        {
            if (feature == GaugeFeature.MotorRTD)
                return false;
            if (feature == GaugeFeature.NoRealTime)
                return true;
            return false;
        }

        /// <summary>
        /// Parses one tab-separated line: field 0 gives the date, field 1 supplies only its time of
        /// day, fields 2 and 3 are calculated values, and fields 4 and 5 are divided by 100, so a
        /// count of 123456 becomes 1234.56.
        /// </summary>
        static GaugePoint FromCSV(string csvLine)
        {
            string[] values = csvLine.Split('\t');
            GaugePoint gp = new GaugePoint();
            DateTime dt = Convert.ToDateTime(values[0]);
            gp.dt = dt.Add(Convert.ToDateTime(values[1]).TimeOfDay);
            gp.CalculatedPressure = Convert.ToDouble(values[2]);
            gp.CalculatedTemperature = Convert.ToDouble(values[3]);
            gp.pressFreq = Convert.ToDouble(values[4]) / 100.0;
            gp.tempFreq = Convert.ToDouble(values[5]) / 100.0;
            return gp;
        }

        /// <summary>
        /// The branch is chosen by `bg` and `filename`: no `bg` parses `filename` directly; `bg`
        /// with a file slices that file by `bg`'s runs; `bg` without a file slices the points
        /// already loaded into this gauge's first run.
        /// </summary>
        public void loadMELDARAWinCounts(string filename, BaseGauge bg = null)
        {
            if (dataManager == null)
                dataManager = new GaugeDataManager();

            if (dataManager.gaugeRuns == null)
                dataManager.gaugeRuns = new List<GaugeRunMgr>();

            // The first line of the file is treated as a header and skipped.
            Parser p = new Parser();
            p.open(filename);
            p.skipLine();
            GaugeRunMgr run = new GaugeRunMgr();
            run.cdata = new List<GaugePoint>();
            run.saveToDB = false;

            // no gauge data files specified, create or else use csv, data file method

            if (bg == null)
            {
                run.dataPointType = GaugePointType.Single;
                while (!p.eof())
                {
                    // Each line must hold six space-separated fields; date and time are fields 0
                    // and 1, joined with a space before parsing.
                    p.spaceDelimited(6);
                    GaugePoint pt = new GaugePoint();

                    pt.dt = p.getDateTime(p[0] + " " + p[1]);
                    pt.calcPr = p.getDouble(2);
                    pt.calcTe = p.getDouble(3);
                    pt.pressFreq = p.getDouble(4) / 100.0;
                    pt.tempFreq = p.getDouble(5) / 100.0;

                    run.addPoint(pt);
                }

                // A file with no data lines adds no run, so the first and last points are only
                // read when they exist.
                if (run.cdata.Count > 0)
                {
                    run.started = run.cdata[0].dt;
                    run.ended = run.cdata[run.cdata.Count - 1].dt;
                    dataManager.gaugeRuns.Add(run);
                }
            }
            else if( bg != null && !string.IsNullOrEmpty(filename))
            {                
                // Every line after the first is parsed with `FromCSV`, so the file must be
                // tab-delimited despite the name.
                List<GaugePoint> gps = File.ReadAllLines(filename).Skip(1).Select(v => FromCSV(v)).ToList();
                // One combined run is produced per run of `bg`, reusing its start, end and run ID
                // so the two gauges' runs line up.
                foreach (GaugeRunMgr r in bg.dataManager.gaugeRuns)
                {                    
                    run = new GaugeRunMgr();
                    run.cdata = new List<GaugePoint>();
                    run.dataPointType = GaugePointType.Combined;

                    run.started = r.started;
                    run.ended = r.ended;
                    int idx = 0;

                    // Window bounds are exclusive here, but inclusive in the branch without a
                    // file. An empty window adds no run.
                    List<GaugePoint> values = gps.Where(i => i.dt > run.started && i.dt < run.ended).OrderBy(i => i.dt).ToList();
                    if (values.Count == 0)
                        continue;
                    // Elapsed time is measured from the earliest point inside the window; for
                    // points at 10:00 and 10:30 the `et` values are 0 and 0.5 hours.
                    DateTime dt = values[0].dt;  //Start MTS or gauge time;                
                    // Each point gets a zero-based sequence number in time order and is folded
                    // into the run's minimum and maximum points.
                    values.ForEach(x => { x.seq = (idx++); run.minPoint.copyMin(x); run.maxPoint.copyMax(x); x.et = x.dt.Subtract(dt).TotalHours; });
                    run.cdata = values;
                    run.lastCombinedPoint = values[values.Count - 1];
                    run.gaugeRunID = r.gaugeRunID;
                    dataManager.gaugeRuns.Add(run);
                }
            }
            else if ( bg != null && string.IsNullOrEmpty(filename))
            {
                // This reads the points of the first existing run, so a run must already have been
                // loaded, for example by a call with no `bg`.
                List<GaugePoint> gps = dataManager.gaugeRuns[0].cdata;
                List<GaugeRunMgr> gaugeRuns = new List<GaugeRunMgr>();
                foreach (GaugeRunMgr r in bg.dataManager.gaugeRuns)
                {
                    List<GaugePoint> items = new List<GaugePoint>();
                    run = new GaugeRunMgr();
                    run.cdata = new List<GaugePoint>();
                    run.dataPointType = GaugePointType.Combined;

                    run.started = r.started;
                    run.ended = r.ended;
                    int idx = 0;

                    // These bounds are inclusive and the points keep their stored order rather
                    // than being sorted.
                    List<GaugePoint> values = gps.FindAll(x => x.dt >= run.started && x.dt <= run.ended);
                    if (values.Count == 0)
                        continue;
                    values.ForEach(x => { x.seq = (idx++); x.et = x.dt.Subtract(values[0].dt).TotalHours; items.Add(x); run.minPoint.copyMin(x); run.maxPoint.copyMax(x);  });                    
                    run.cdata = items;
                    run.lastCombinedPoint = items[items.Count - 1];
                    run.gaugeRunID = r.gaugeRunID;
                    gaugeRuns.Add(run);
                }

                // The rebuilt list replaces all previous runs, including the source run read
                // above.
                dataManager.gaugeRuns = new List<GaugeRunMgr>();
                dataManager.gaugeRuns = gaugeRuns;
            }
        }

        /// <summary>
        /// Writes step counts, then four pressure-by-temperature grids: applied temperature (7
        /// decimals), applied pressure (5), temperature counts (2) and pressure counts (2). Returns
        /// false only when there is no calibration.
        /// </summary>
        public bool writeCalMatrixP3W(string filename)
        {
            bool ok = true;

            if (!hasCalibration())
                return false;

            Cal.CalibrationData c = sensors[0].calibration;
            // Only the first `prSteps` pressure rows of `calPoints` are written, using the count
            // from `getNoOfUpPress`.
            int prSteps = c.getNoOfUpPress();
            StreamWriter sw = new StreamWriter(filename);
            sw.WriteLine("NbPressureSteps {0}", prSteps);
            sw.WriteLine("NbTemperatureSteps {0}", c.NoTemps);
            sw.WriteLine();
            sw.WriteLine("#AppliedTemperature");
            int noOfControlTempSteps = 0;
            int noOfTempControlError = 0;
            int noOfControlError = 0;
            for (int ip = 0; ip < prSteps; ip++)
            {
                for (int it = 0; it < c.NoTemps; it++)
                {
                    // Cells are separated by tabs before every column but the first, so a null
                    // point leaves an empty cell and the columns stay aligned.
                    if (it > 0)
                        sw.Write("\t");

                    Cal.CalibrationPoint pt = c.calPoints[ip, it];
                    if (pt != null)
                    {
                        sw.Write("{0:F7}", pt.extTemp);
                        // An applied temperature of exactly zero is counted as a problem, as is
                        // any null point.
                        if (pt.extTemp == 0.0)
                            noOfControlTempSteps++;
                    }
                    else
                        noOfControlError++;
                }
                sw.WriteLine();
            }

            sw.WriteLine();
            sw.WriteLine("#AppliedPressure");
            for (int ip = 0; ip < prSteps; ip++)
            {
                for (int it = 0; it < c.NoTemps; it++)
                {
                    if (it > 0)
                        sw.Write("\t");

                    Cal.CalibrationPoint pt = c.calPoints[ip, it];
                    if (pt != null)
                    {
                        sw.Write("{0:F5}", pt.extPressure);
                        // Zero applied pressures are counted into `noOfTempControlError`.
                        if (pt.extPressure == 0.0)
                            noOfTempControlError++;
                    }
                }
                sw.WriteLine();
            }

            sw.WriteLine();
            sw.WriteLine("#Temperature Counts");

            for (int ip = 0; ip < prSteps; ip++)
            {
                for (int it = 0; it < c.NoTemps; it++)
                {
                    if (it > 0)
                        sw.Write("\t");

                    Cal.CalibrationPoint pt = c.calPoints[ip, it];
                    if (pt != null)
                    {
                        sw.Write("{0:F2}", pt.tempFreq);
                    }
                    else
                        noOfControlError++;
                }
                sw.WriteLine();
            }

            sw.WriteLine();
            sw.WriteLine("#Pressure Counts");

            for (int ip = 0; ip < prSteps; ip++)
            {
                for (int it = 0; it < c.NoTemps; it++)
                {
                    if (it > 0)
                        sw.Write("\t");

                    Cal.CalibrationPoint pt = c.calPoints[ip, it];
                    if (pt != null)
                    {
                        sw.Write("{0:F2}", pt.pressFreq);
                    }
                    else
                        noOfControlError++;
                }
                sw.WriteLine();
            }

            sw.Close();
            // The warning is shown after the file is closed, so the file is still written when it
            // contains errors.
            if (noOfControlTempSteps > 0 || noOfTempControlError > 0 || noOfControlError > 0)
                System.Windows.Forms.MessageBox.Show("The generated cal matrix file contains errors");

            return ok;
        }

        /// <summary>
        /// Writes the audit grid in four sections with 4 decimals each. Every written cell is
        /// followed by a tab, and null points are skipped without a placeholder, so a row with a
        /// missing point is one cell shorter.
        /// </summary>
        public bool writeCalAuditMarixP3W(string filename)
        {
            bool ok = true;

            if (!hasCalibration())
                return false;

            Cal.AuditReportData audit = sensors[0].calibration.auditReport;
            StreamWriter sw = new StreamWriter(filename);
            sw.WriteLine("#Control Applied Temperature");
            for(int ipr = 0; ipr < audit.NoPrAuditPts;ipr++)
            {
                for (int it = 0; it < audit.NoTeAuditPts; it++)
                {
                    Cal.CalibrationPoint pt = audit.auditPoints[ipr,it];
                    if (pt != null)
                    {
                        sw.Write("{0:F4}\t",pt.extTemp);
                    }
                }
                sw.WriteLine();
            }

            sw.WriteLine();
            sw.WriteLine("#Control Applied Pressure");
            for (int ipr = 0; ipr < audit.NoPrAuditPts; ipr++)
            {
                for (int it = 0; it < audit.NoTeAuditPts; it++)
                {
                    Cal.CalibrationPoint pt = audit.auditPoints[ipr, it];
                    if (pt != null)
                    {
                        sw.Write("{0:F4}\t", pt.extPressure);
                    }
                }
                sw.WriteLine();
            }
            sw.WriteLine();
            sw.WriteLine("#Control  Temperature Counts");
            for (int ipr = 0; ipr < audit.NoPrAuditPts; ipr++)
            {
                for (int it = 0; it < audit.NoTeAuditPts; it++)
                {
                    Cal.CalibrationPoint pt = audit.auditPoints[ipr, it];
                    if (pt != null)
                    {
                       sw.Write("{0:F4}\t", pt.tempFreq);
                    }
                }
                sw.WriteLine();
            }
            sw.WriteLine();
            sw.WriteLine("#Control Pressure Counts");
            for (int ipr = 0; ipr < audit.NoPrAuditPts; ipr++)
            {
                for (int it = 0; it < audit.NoTeAuditPts; it++)
                {
                    Cal.CalibrationPoint pt = audit.auditPoints[ipr, it];
                    if (pt != null)
                    {
                        sw.Write("{0:F4}\t", pt.pressFreq);
                    }
                }
                sw.WriteLine();
            }
            sw.Close();

            // The file is written first, and the result is false when there are no audit pressure
            // points.
            if (audit.NoPrAuditPts <= 0)
                ok = false;
            return ok;
        }




    }


}
