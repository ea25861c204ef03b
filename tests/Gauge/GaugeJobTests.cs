/*
 * Xunit tests drive the gauge classes end to end: a demo gauge read on a background reader thread,
 * a run saved to and read back from the database, Scout and SPS binary layouts built byte by byte,
 * calibration and raw text files loaded from a folder, memory-gauge header and image files, and an
 * ESP configuration image parsed back. Asynchronous steps are awaited by polling with waitFor
 * rather than by events. Each test writes its files under temporary paths and deletes them at its
 * end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MELDARA.Common;
using MELDARA.Gauge;
using Xunit;

namespace Tests.Gauge
{
    public class GaugeJobTests
    {
        /// <summary>
        /// Polls the condition every 20 ms for up to ten seconds and returns its final value, so
        /// callers can wrap it in Assert.True.
        /// </summary>
        static bool waitFor(Func<bool> done)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < 10000)
                Thread.Sleep(20);
            // Evaluated once more after the loop, so a condition that turns true during the last
            // sleep still counts and a timeout returns false.
            return done();
        }

        // Found as PortStatus probes a port; audit mode then adds points to the run until closed.
        [Fact]
        public void demoGaugeIOReadsToolAndAddsPoints()
        {
            Db.log();
            SerialCommPort port = new SerialCommPort { port = "DEMO1" };
            port.setCommString(GaugeTypes.getDefaultCommParams("DEMO"));
            DemoGaugeIO io = Assert.IsType<DemoGaugeIO>(GaugeTypes.getGaugeIO(GaugeStorageMode.SQLTable, "DEMO", port));
            List<string> msgs = new List<string>();
            // The listener is raised from the IO's own thread while waitFor reads the list on the
            // test thread, so both sides lock msgs.
            io.listener += (s, e) => { lock (msgs) msgs.Add(((GaugeIOEvent)e).message); };
            io.readToolInfo();
            // readToolInfo returns before the read is finished; the tool fields are asserted only
            // after readingMode reaches Done.
            Assert.True(waitFor(() => io.readingMode == GaugeReadingMode.Done));
            Assert.Equal("12345", io.tool.serialNumber);
            Assert.Equal("1.0", io.tool.variables["FW"]);
            // The found event follows the switch to Done.
            Assert.True(waitFor(() => { lock (msgs) return msgs.Exists(m => m.StartsWith("Found 1 Demo Gauge on Port DEMO1")); }));

            // The chained assignment sets both intervals to 20, so audit polling adds two points
            // well inside waitFor's limit.
            io.pollingRate = io.pollingIntervalSlice = 20;
            io.setAuditMode();
            // CurrentRunMgr is checked for null first because the run exists only after audit mode
            // has produced its first point.
            Assert.True(waitFor(() => io.tool.CurrentRunMgr != null && io.tool.CurrentRunMgr.cdata.Count >= 2));
            io.close();
            // Joining the reader after close stops new points from being appended while the run is
            // asserted.
            Assert.True(io.reader.Join(5000));
            GaugeRunMgr run = io.tool.CurrentRunMgr;
            Assert.Equal("A", run.dataType);
            Assert.Equal(14.7, run.cdata[1].pressFreq);
            // Assert.Same requires the run's last point to be the very object held as
            // lastCombinedPoint, not an equal copy.
            Assert.Same(io.lastCombinedPoint, run.cdata[run.cdata.Count - 1]);
        }

        [Fact]
        public void runWithPointsIsStoredAndReadBack()
        {
            Db.open();
            // A fresh serial of R plus eight hex digits keeps the query below to this run alone;
            // it holds no quote, so it can be placed inside the SQL literal.
            string sn = "R" + Guid.NewGuid().ToString("N").Substring(0, 8);
            DateTime t0 = new DateTime(2024, 5, 6, 7, 8, 9);
            GaugeRunMgr r = new GaugeRunMgr { gaugeSN = sn, gaugeType = "DEMO", dataType = "C", started = t0 };
            // The first point is added before saving starts; setSavingData(true) must still store
            // it, since the read-back expects pointCount 2.
            r.addPoint(GaugeRunTests.pt(t0, 30000.5, 20000, 1000));
            Assert.True(r.setSavingData(true));
            Assert.True(r.gaugeRunID > 0);
            // The second point is added while saving is on, one hour after t0.
            r.addPoint(GaugeRunTests.pt(t0.AddHours(1), 30100, 20100, 1200));
            r.setSavingData(false);

            List<GaugeRunMgr> runs = GaugeRunMgr.getListWhere("GaugeSN='" + sn + "'");
            Assert.Single(runs);
            GaugeRunMgr rd = runs[0];
            Assert.Equal(r.gaugeRunID, rd.gaugeRunID);
            Assert.Equal("C", rd.dataType);
            Assert.Equal(2, rd.pointCount);
            // ended is the second point's time, t0 plus one hour.
            Assert.Equal(t0.AddHours(1), rd.ended);
            rd.getPoints(GaugeRunMgr.DataFilterTypes.None);
            Assert.Equal(1, rd.cdata[1].seq);
            Assert.Equal(30100, rd.cdata[1].pressFreq);
            // et of the point one hour after t0 reads back as 1.0, compared to six decimals.
            Assert.Equal(1.0, rd.cdata[1].et, 6);
            // 1200 is the last argument given to the later point, the larger of 1000 and 1200.
            Assert.Equal(1200, rd.maxPressure);
        }

        static void put(byte[] b, int at, params byte[] v)
        {
            // CopyTo throws if v runs past the end of b.
            v.CopyTo(b, at);
        }

        // Scout-3000 map file: revision 16 block, streaming header block, data block; the first
        // block is written back unchanged; an unknown packet makes the file invalid.
        [Fact]
        public void scoutMapFileIsRead()
        {
            Db.log();
            // Three 1024-byte blocks; unset bytes stay zero.
            byte[] b = new byte[3 * 1024];
            put(b, 0, 16, 1, 13, 0x42);
            // The year 2024 is stored low byte first as 0xE8, 0x07, followed by month 3, day 4,
            // hour 5, minute 6, second 7 and elapsed time 100, as the assertions check.
            put(b, 1024, 6, 9, 0xE8, 0x07, 3, 4, 5, 6, 7, 100, 0, 0, 0);
            put(b, 2048, 7, 9, 0x55);
            string f = Path.GetTempFileName();
            File.WriteAllBytes(f, b);
            ScoutSurface s = new ScoutSurface();
            Assert.True(s.read(f));
            Assert.Equal("Scout-3000", s.model);
            Assert.Single(s.headers);
            Assert.Equal(new DateTime(2024, 3, 4, 5, 6, 7), s.headers[0].startDate);
            Assert.Equal(100, s.headers[0].elapsedTime);
            Assert.Equal(0x55, s.headers[0].packets[0][0]);

            string f2 = Path.GetTempFileName();
            Assert.True(s.write(f2));
            byte[] w = File.ReadAllBytes(f2);
            // Only the first block is compared with the written file.
            Assert.Equal(new ArraySegment<byte>(b, 0, 1024), new ArraySegment<byte>(w, 0, 1024));

            // Changing the data block's packet byte to 9 is what makes the second read fail.
            put(b, 2048, 9, 9);
            File.WriteAllBytes(f, b);
            Assert.False(s.read(f));
            File.Delete(f);
            File.Delete(f2);
        }

        // SPS config coils: header and 15 channel words parse, and compose gives the same bytes.
        [Fact]
        public void spsConfigCoilsComposeAsParsed()
        {
            // 38 bytes: the set header bytes and channel words, with the rest left zero.
            byte[] b = new byte[38];
            put(b, 0, 83, 2, 1, 3, 0x01, 0x00, 0x02, 0x00, 0x21, 0x00, 0x22, 0x01, 0x23, 0x00, 0x84, 0x12);
            SPSSurface s = new SPSSurface();
            s.parseConfigCoils(b, b.Length);
            Assert.True(s.isSPS3000);
            Assert.Equal(4, s.intakePressureLoud.len);
            Assert.False(s.hasDischarge());
            // composeConfigCoils must give back all 38 bytes, the zero bytes included.
            Assert.Equal(b, s.composeConfigCoils());
        }

        static string tempDir()
        {
            // A GUID-named folder keeps runs apart; callers delete it recursively.
            string d = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        // loadFiles on a Windows path (mapped under MONO_IOMAP=all, set by run-tests.sh): the .egc
        // becomes the sensor calibration and the serial's raw text runs in the folder are loaded.
        [Fact]
        public void calibrationFileAndRawRunsAreLoaded()
        {
            Db.log();
            string d = tempDir();
            File.WriteAllLines(Path.Combine(d, "12345.egc"), new[] { "GaugeSN=12345", "SensorName=12345I", "Model=ESP-1500", "PFreqMult=2", "End" });
            File.WriteAllLines(Path.Combine(d, "12345_1.txt"), new[] { "GaugeSN: 12345I", "Column Heading",
                "Date, Time, GaugeSN, Press, Temp, InletTemp., InletPress.", "Audit Data", "2024-01-02, 10:00:00, 12345I, 100, 25, 20000, 30000" });
            GaugeDataManager dm = new GaugeDataManager();
            dm.loadFiles(d + "\\12345.egc");
            Assert.Equal("12345", dm.gauge.serialNumber);
            Assert.Equal("ESP-1500", dm.gauge.model);
            GaugeSensor s = Assert.Single(dm.gauge.sensors);
            Assert.Equal("12345I", s.sensorName);
            Assert.Equal(2, s.calibration.PFreqMult);
            // The sensor's calibration and firstLoadedCalibration are one shared object.
            Assert.Same(s.calibration, dm.firstLoadedCalibration);
            GaugeRunMgr run = Assert.Single(dm.gaugeRuns);
            Assert.Equal("12345", run.gaugeSN);
            Assert.Equal("A", run.dataType);
            // pressFreq takes 30000, the row's last value, found under InletPress.
            Assert.Equal(30000, Assert.Single(run.cdata).pressFreq);
            // Written as run data, a row without vibration has the header's columns.
            dm.writeRunData(Path.Combine(d, "run.csv"));
            string[] csv = File.ReadAllLines(Path.Combine(d, "run.csv"));
            // Each data row must have as many comma-separated fields as the header row.
            Assert.Equal(csv[0].Split(',').Length, csv[1].Split(',').Length);
            Directory.Delete(d, true);
        }

        // Companion file = type letter + root name; header file: 30 definitions then 30 texts,
        // each a length byte and 30 bytes.
        [Fact]
        public void memConfigReadsHeaderFile()
        {
            string d = tempDir();
            // Sixty 31-byte records: definitions 0 to 29, then texts 0 to 29.
            byte[] b = new byte[60 * 31];
            // Offset 31 is definition 1: length byte 4, then the text.
            put(b, 31, 4, (byte)'W', (byte)'e', (byte)'l', (byte)'l');
            // Offset 30*31+31 is text record 1, which is read as ClientName.
            put(b, 30 * 31 + 31, 3, (byte)'A', (byte)'-', (byte)'1');
            File.WriteAllBytes(Path.Combine(d, "HTOOL.DAT"), b);
            // The M file is named, but readFile("H") opens HTOOL.DAT by swapping the leading
            // letter.
            MemConfig m = new MemConfig(d + "\\MTOOL.DAT");
            m.readFile("H");
            Assert.Equal("Well", m.headerDefinition[1]);
            Assert.Equal("A-1", m.ClientName);
            Directory.Delete(d, true);
        }

        // A memory image whose well test holds no samples is refused.
        [Fact]
        public void memImageWithoutSamplesIsRefused()
        {
            string fn = Path.GetTempFileName();
            byte[] b = new byte[400];
            b[2] = 1;
            File.WriteAllBytes(fn, b);
            Assert.False(new MemGauge().read(fn));
            File.Delete(fn);
        }

        // A two-way ESP that is not streaming gets the baud bytes in its image, and its
        // coefficient pointers are read past them.
        [Fact]
        public void twoWayEspImageParsesBack()
        {
            ESPGauge g = new ESPGauge { isTwoWay = true, serialNumber = "E1", firmwareRev = "4.1" };
            ESPConfig cfg = new ESPConfig(g) { toolDate = "" };
            cfg.setDefaults(g.toolType);
            byte[] image = cfg.createConfig();
            ESPConfig back = new ESPConfig(g);
            back.parse(image);
            // Composing the parsed image again must give identical bytes, so parse reads back
            // every field that createConfig writes.
            Assert.Equal(image, back.createConfig());
        }
    }
}
