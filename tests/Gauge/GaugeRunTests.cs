/*
 * Checks how GaugeRunMgr numbers, times and bounds its points and merges runs, how a run written
 * to a text file while saving is read back by GaugeDataManager.loadTextFile, and how GaugeTypes
 * maps model names. The helper pt gives every point the same external pressure and temperature,
 * and the tests place points at offsets from t0.
 */
using System;
using System.IO;
using System.Linq;
using MELDARA.Common;
using MELDARA.Gauge;
using Xunit;

namespace Tests.Gauge
{
    public class GaugeRunTests
    {
        /// <summary>
        /// extPress 14.7 and extTemp 25 are fixed, so a read-back test can check extTemp without
        /// setting it.
        /// </summary>
        internal static GaugePoint pt(DateTime dt, double pf, double tf, double calcPr = 0)
        {
            return new GaugePoint { dt = dt, pressFreq = pf, tempFreq = tf, calcPr = calcPr, extPress = 14.7, extTemp = 25 };
        }

        static readonly DateTime t0 = new DateTime(2024, 1, 2, 10, 0, 0);

        [Fact]
        public void addPointNumbersTimesAndKeepsMinMax()
        {
            GaugeRunMgr r = new GaugeRunMgr();
            r.addPoint(pt(t0, 100, 20, 500));
            r.addPoint(pt(t0.AddMinutes(30), 300, 10, 900));
            GaugePoint p3 = pt(t0.AddHours(2), 200, 30);
            p3.et = 9;
            r.addPoint(p3);
            Assert.Equal(new[] { 0, 1, 2 }, r.cdata.Select(p => p.seq));
            // Elapsed time is in hours from the first point: 30 minutes after t0 gives 0.5.
            Assert.Equal(0.5, r.cdata[1].et, 6);
            // An et already set on a point is kept rather than recomputed from its time.
            Assert.Equal(9, p3.et);
            Assert.Equal(100, r.minPoint.pressFreq);
            Assert.Equal(300, r.maxPoint.pressFreq);
            // maxPoint holds each field's highest value on its own: pressFreq 300 comes from the
            // second point, but dt comes from the third.
            Assert.Equal(t0.AddHours(2), r.maxPoint.dt);
            // maxPressure follows calcPr: 900 from the second point.
            Assert.Equal(900, r.maxPressure);
            Assert.Same(p3, r.getLastCombinedPoint());

            GaugeRunMgr all = new GaugeRunMgr();
            r.gaugeSN = "77";
            r.serialNumbers.Add("77I");
            GaugeRunMgr r2 = new GaugeRunMgr();
            r2.serialNumbers.Add("77I");
            r2.addPoint(pt(t0.AddHours(3), 50, 40));
            all.addRun(r);
            all.addRun(r2);
            // Merged points keep each run's own sequence numbers, so the second run's point is
            // numbered 0 again.
            Assert.Equal(new[] { 0, 1, 2, 0 }, all.cdata.Select(p => p.seq));
            Assert.Equal(50, all.minPoint.pressFreq);
            Assert.Equal(40, all.maxPoint.tempFreq);
            // The merged run takes the first run's gaugeSN, and "77I", listed by both runs,
            // appears once.
            Assert.Equal("77", all.gaugeSN);
            Assert.Equal(new[] { "77I" }, all.serialNumbers);
            Assert.Equal(4, all.pointCount);

            r.cdata.Clear();
            // After the points are cleared and the sequence is reset, the next point is numbered 0
            // and the extremes start from it (max 7, not the earlier 300).
            r.resetSequence();
            r.addPoint(pt(t0, 7, 8));
            Assert.Equal(0, r.cdata[0].seq);
            Assert.Equal(7, r.maxPoint.pressFreq);

            // Nothing collected: the start-up extremes become 0 and the dates MinValue.
            GaugeRunMgr empty = new GaugeRunMgr();
            empty.minPoint.checkMinMax(empty.minPoint, empty.maxPoint);
            Assert.Equal(0, empty.minPoint.pressFreq);
            Assert.Equal(DateTime.MinValue, empty.minPoint.dt);
            // A run that has points keeps its collected minimum of 7 through the same call.
            r.minPoint.checkMinMax(r.minPoint, r.maxPoint);
            Assert.Equal(7, r.minPoint.pressFreq);
        }

        // Saved while reading, read back by loadTextFile (Plot saved data), saved as frmPlotData's
        // Save Data does and read back again.
        [Fact]
        public void exportedFileIsReadBackByLoadTextFile()
        {
            string f1 = Path.GetTempFileName(), f2 = Path.GetTempFileName();
            GaugeRunMgr r = new GaugeRunMgr { gaugeSN = "12345", gaugeType = "DEMO", dataType = "C", exportFile = f1, storageMode = GaugeStorageMode.Text };
            r.EnabledFeatures.AddRange(new[] { GaugeFeature.IPress, GaugeFeature.ITemp, GaugeFeature.DTemp });
            r.FeatureUnits["ITemp"] = "C";
            r.HighSpeedChans.Add("IP");
            // This point comes before saving is switched on, yet it reads back as the file's first
            // point.
            r.addPoint(pt(t0.AddMilliseconds(250), 30000.5, 20000));
            // setSavingData returns true when saving starts and false when it stops.
            Assert.True(r.setSavingData(true));
            r.addPoint(pt(t0.AddSeconds(1), 0, 20001));      // no pressure frequency: dropped from calibration data
            GaugePoint last = pt(t0.AddMinutes(90), 30100, 20002);
            last.dischTempFreq = 19000;
            r.addPoint(last);
            Assert.False(r.setSavingData(false));

            GaugeRunMgr rd = new GaugeRunMgr();
            Assert.True(new GaugeDataManager().loadTextFile(rd, f1));
            Assert.Equal("DEMO", rd.gaugeType);
            Assert.Equal("12345", rd.gaugeSN);
            Assert.Equal("C", rd.dataType);
            Assert.Equal(new[] { "IP" }, rd.HighSpeedChans);
            Assert.Equal("C", rd.FeatureUnits["ITemp"]);
            Assert.Equal(2, rd.cdata.Count);
            // The 250 ms part of the time survives the text format.
            Assert.Equal(t0.AddMilliseconds(250), rd.cdata[0].dt);
            Assert.Equal(30000.5, rd.cdata[0].pressFreq);
            Assert.Equal(20000, rd.cdata[0].tempFreq);
            Assert.Equal(25, rd.cdata[0].extTemp);
            Assert.Equal(19000, rd.cdata[1].dischTempFreq);
            // The last point is 90 minutes after t0, so its et reads back as 1.5 hours, and the
            // run's end time is taken from it.
            Assert.Equal(1.5, rd.cdata[1].et, 3);
            Assert.Equal(t0.AddMinutes(90), rd.ended);

            rd.exportFile = f2;
            rd.dataType = "A";
            // The header and all points are rewritten under a new data type, and the writer is
            // closed before the file is read back.
            rd.writeFileHeader(false, false, false);
            rd.flushAllPoints();
            rd.writer.Close();
            GaugeRunMgr rd2 = new GaugeRunMgr();
            Assert.True(new GaugeDataManager().loadTextFile(rd2, f2));
            Assert.Equal("A", rd2.dataType);
            // The second read-back must give the same pressure frequencies in the same order.
            Assert.Equal(rd.cdata.Select(p => p.pressFreq), rd2.cdata.Select(p => p.pressFreq));
            Assert.Equal(19000, rd2.cdata[1].dischTempFreq);
            File.Delete(f1);
            File.Delete(f2);
        }

        [Fact]
        public void gaugeTypesFallBackOnNames()
        {
            // A lower-case name still maps, other names fall back on words they contain, and a
            // name matching none gives an empty string.
            Assert.Equal("ESP", GaugeTypes.getComType("qesp-3000"));
            Assert.Equal("FSK", GaugeTypes.getComType("PCP-4500"));
            Assert.Equal("FSK", GaugeTypes.getComType("C-5500"));
            Assert.Equal("MEM", GaugeTypes.getComType("QMR GRCWIN"));
            Assert.Equal("GW", GaugeTypes.getComType("Enduro NG"));
            Assert.Equal("DEMO", GaugeTypes.getComType("ESP DEMO"));
            Assert.Equal("", GaugeTypes.getComType("XYZ"));

            // An unknown model still gets an ESP gauge and ESP IO object, and the gauge keeps the
            // name as its Model.
            BaseGauge g = GaugeTypes.getGauge("XYZ");
            Assert.IsType<ESPGauge>(g);
            Assert.Equal("XYZ", g.Model);
            Assert.IsType<ESPGaugeIO>(GaugeTypes.getGaugeIO(GaugeStorageMode.SQLTable, "XYZ", new SerialCommPort()));

            // An unknown name gets 9600 baud; the others depend on the family named.
            Assert.Equal("9600;N;8;1;None", GaugeTypes.getDefaultCommParams("XYZ"));
            Assert.Equal("4800;N;8;1;None", GaugeTypes.getDefaultCommParams("ESP-1500"));
            Assert.Equal("9600;N;8;1;None", GaugeTypes.getDefaultCommParams("FSK Test"));
            Assert.Equal("57600;N;8;1;None", GaugeTypes.getDefaultCommParams("Integra QMR"));
            Assert.Equal("115200;N;8;1;None", GaugeTypes.getDefaultCommParams("Enduro PMR"));

            // Index lookup ignores case.
            Assert.Equal(1, GaugeTypes.getGaugeTypeIndex("esp-1800"));
            Assert.Equal(52, GaugeTypes.getGaugeTypeInt("ESP-1500HT"));
            Assert.Equal(24, GaugeTypes.getGaugeTypeInt("ESP-2500V"));
            // getGaugeTypeInt falls back on the family for an unlisted model such as PCP-9999,
            // while getGaugeTypeIndex gives -1 for an unlisted one.
            Assert.Equal(23, GaugeTypes.getGaugeTypeInt("PCP-9999"));
            Assert.Equal(-1, GaugeTypes.getGaugeTypeIndex("ESP-9999HT"));
        }
    }
}
