/*
 * Runs the DataWorks program and its forms under test. The program's entry assembly is executed
 * once with its data folder redirected to a temporary directory. Each test then opens windows,
 * clicks toolbar items and buttons, and answers the modal dialogs they raise from a polling timer.
 * Keys are typed through xdotool. Forms that talk to a tool reach a peer thread that answers
 * Modbus requests on the far end of a pseudo-terminal pair. The tests share the started program
 * and its settings, so the name order decides which settings each test sees.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using DataWorks;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using MELDARA.CommonUI;
using MELDARA.Gauge;
using Tests.GaugeUI;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Tests.DataWorks
{
    public class ByName : ITestCaseOrderer
    {
        /// <summary>
        /// Sorting by method name puts the start test before both tool tests.
        /// </summary>
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> cases) where T : ITestCase => cases.OrderBy(c => c.TestMethod.Method.Name);
    }

    // The program is started once by its Main (the entry assembly, as in use); Settings.dat and the
    // log go under a private XDG_DATA_HOME. Tests run by name: the last hides the connect prompt.
    [TestCaseOrderer("Tests.DataWorks.ByName", "Tests")]
    public class DataWorksTests
    {
        /// <summary>
        /// The process id in the folder name keeps concurrent test processes from sharing settings.
        /// </summary>
        static readonly string appData = Path.Combine(Path.GetTempPath(), "dwtests" + Process.GetCurrentProcess().Id);
        static string settingsFile(string dir) => dir + "\\Taldetra-MELDARA\\DataWorks\\Settings.dat";
        /// <summary>
        /// Null until the program's Main has run, then the form names seen at start-up. answer also
        /// reads it to decide whether a MainForm still counts as a window to answer.
        /// </summary>
        static List<string> started;

        static void withAppData(string dir, Action body)
        {
            // exportPath is static and the body may change it, so it is put back along with the
            // environment variable.
            string old = Environment.GetEnvironmentVariable("XDG_DATA_HOME"), export = GaugeRunMgr.exportPath;
            string docs = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Taldetra-MELDARA";
            bool hadDocs = Directory.Exists(docs);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            try { body(); }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", old);
                GaugeRunMgr.exportPath = export;
                // The documents folder is removed only if the body created it, so a folder that
                // existed before is left alone.
                if (!hadDocs && Directory.Exists(docs))
                    Directory.Delete(docs, true);
            }
        }

        static List<string> start()
        {
            if (started == null)
            {
                // The data folder lives for the whole run and is removed when the domain unloads.
                AppDomain.CurrentDomain.DomainUnload += delegate { Directory.Delete(appData, true); };
                // ExecuteAssembly blocks in the program's message loop. The timer in answer closes
                // the main window once it shows, which ends Main and returns the names seen.
                withAppData(appData, () => started = answer(() => AppDomain.CurrentDomain.ExecuteAssembly(typeof(MainForm).Assembly.Location), close));
            }
            return started;
        }

        /// <summary>
        /// Depth first: each child comes before its own descendants.
        /// </summary>
        static IEnumerable<Control> all(Control c) => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(all(k)));
        /// <summary>
        /// Single throws unless exactly one tool-strip item in the whole form carries the text.
        /// </summary>
        static void toolbar(Form f, string text) => all(f).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Text == text).PerformClick();

        // Answers each modal window (or the main window at start) the click opens; gives their types.
        static List<string> answer(Action click, params Action<Form>[] answers)
        {
            List<string> seen = new List<string>();
            HashSet<Form> done = new HashSet<Form>();
            // A Windows Forms timer ticks on the UI thread and only while a message loop runs,
            // which the modal dialog or the program's loop inside click supplies.
            using (Timer t = new Timer { Interval = 100 })
            {
                t.Tick += delegate
                {
                    // done keeps a form from being answered twice across ticks. MainForm counts
                    // only while start is still running.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                        if ((f.Modal || f is MainForm && started == null) && f.Visible && done.Add(f))
                        {
                            seen.Add(f.GetType().Name);
                            // The n-th form seen gets the n-th answer and, once past the end, the
                            // last one again: with (file, close), a third form is also closed.
                            answers[Math.Min(seen.Count, answers.Length) - 1](f);
                        }
                };
                t.Start();
                click();
                t.Stop();
            }
            return seen;
        }

        // Keys typed by xdotool into the control, as a user would, until done.
        static void keys(Control c, string keys, Func<bool> done)
        {
            c.Focus();
            // Events are processed so that focus has moved before xdotool sends keys.
            Application.DoEvents();
            // The mouse goes 20 pixels inside the control at half its height, in screen
            // coordinates.
            System.Drawing.Point p = c.PointToScreen(new System.Drawing.Point(20, c.Height / 2));
            Process.Start("xdotool", string.Format("mousemove --sync {0} {1} key {2}", p.X, p.Y, keys)).WaitForExit(10000);
            // Messages are then pumped up to 50 times, 10 ms apart, until done holds.
            for (int k = 0; k < 50 && !done(); k++, System.Threading.Thread.Sleep(10))
                Application.DoEvents();
        }

        static readonly Action<Form> close = f => f.Close();
        static Action<Form> prompt(bool tick, bool ok) => f =>
        {
            // Single: the prompt must hold exactly one check box, set before the accept or cancel
            // button is clicked.
            all(f).OfType<CheckBox>().Single().Checked = tick;
            (ok ? f.AcceptButton : f.CancelButton).PerformClick();
        };
        static Action<Form> file(string path) => f =>
        {
            // The editable combo box is the file name field, and the first button whose text has
            // Save or Open confirms it.
            all(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            all(f).OfType<Button>().First(k => k.Text.Contains("Save") || k.Text.Contains("Open")).PerformClick();
        };

        class TestChart : Chart
        {
            /// <summary>
            /// A nonzero wheel delta takes precedence over down; with neither, the call is a move.
            /// The default y of 295 is near the bottom of the 300-pixel chart.
            /// </summary>
            public void mouse(int x, int delta, bool down = false, int y = 295) // 295: over the X axis
            {
                MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 0, x, y, delta);
                if (delta != 0) OnMouseWheel(e); else if (down) OnMouseDown(e); else OnMouseMove(e);
            }
        }

        // Job 2: wheel zoom and drag scroll act on the axis under the mouse only.
        [Fact]
        public void chartExtensionZoomsAndScrollsTheAxisUnderTheMouse()
        {
            using (TestChart c = new TestChart { Size = new System.Drawing.Size(400, 300) })
            {
                c.ChartAreas.Add(new ChartArea("a"));
                Axis x = c.ChartAreas[0].AxisX;
                x.Minimum = 0;
                x.Maximum = 100;
                ChartExtension ext = new ChartExtension(c);
                ext.AddZoomAndScroll();
                // This wheel is over the plot, not the X axis, so only the second one acts on X.
                c.mouse(200, 120, y: 150);
                c.mouse(200, 120);
                // Zoom in scales the X range by 0.8 and zoom out scales it by 1.2, both about 50:
                // a width of 100 becomes 10–90, then 80 × 1.2 = 96 gives 2–98.
                Assert.Equal(new[] { 10.0, 90 }, new[] { x.Minimum, x.Maximum });
                c.mouse(200, -120);
                Assert.Equal(new[] { 2.0, 98 }, new[] { x.Minimum, x.Maximum });
                ext.ZoomMouseWheelReversed = true;
                // Reversed, the same negative delta zooms in: 96 × 0.8 = 76.8 gives 11.6–88.4.
                c.mouse(200, -120);
                c.mouse(200, 0, true);
                // The value span of 50 pixels is taken before the drag and rounded to two places;
                // dragging right by 50 pixels shifts both ends down by that amount.
                double moved = Math.Round(x.PixelPositionToValue(250) - x.PixelPositionToValue(200), 2);
                c.mouse(250, 0);
                Assert.Equal(11.6 - moved, x.Minimum, 6);
                Assert.Equal(88.4 - moved, x.Maximum, 6);
            }
        }

        // Job 2: a saved GIC text file in File mode: a pressure and temperature series per gauge,
        // its rows in the grid; Save Data writes a text file that loads back.
        [Fact]
        public void plotSavedDataShowsChartAndGridAndSavesText()
        {
            string f1 = Path.GetTempFileName(), f2 = Path.GetTempFileName() + ".txt";
            // Three rows an hour apart, with zero pressure and temperature and frequencies of
            // 30050–30052 and 25000–25002.
            File.WriteAllLines(f1, new[] { "Type: GIC", "GaugeSN: 12345", "Column Heading", "Date, Time, GaugeSN, Press, Temp, TempFreq, PressFreq", "Audit Data" }
                .Concat(new[] { 0, 1, 2 }.Select(i => string.Format("2024-01-01, 1{0}:00:00.000, 12345, 0, 0, 2500{0}.000, 3005{0}.000", i))));
            GaugeRunMgr run = new GaugeRunMgr();
            Assert.True(new GaugeDataManager().loadTextFile(run, f1));
            // start runs Main only on its first call; later calls return the names it saved.
            start();
            withAppData(appData, delegate
            {
                using (frmPlotData frm = new frmPlotData())
                {
                    frm.setMode(frmPlotData.Modes.File);
                    frm.AddGauges(run);
                    // Showing the form in File mode opens no modal window.
                    Assert.Empty(answer(frm.Show));
                    Assert.Equal(DevExpress.XtraBars.BarItemVisibility.Never, frm.bbtnEraseMemory.Visibility);
                    Chart chart = all(frm).OfType<Chart>().Single();
                    Assert.Equal(new[] { "12345 Pressure", "12345 Temperature" }, chart.Series.Select(s => s.Name));
                    // The rows plot at X 0, 1 and 2, and the pressure series carries the PressFreq
                    // column even though Press is 0.
                    Assert.Equal(new[] { 0.0, 1, 2 }, chart.Series[0].Points.Select(p => p.XValue));
                    Assert.Equal(new[] { 30050.0, 30051, 30052 }, chart.Series[0].Points.Select(p => p.YValues[0]));
                    GridControl grid = all(frm).OfType<GridControl>().Single();
                    // The grid is bound to the run's own list, not to a copy.
                    Assert.Same(run.cdata, grid.DataSource);
                    Assert.Equal(30052.0, ((GridView)grid.MainView).GetRowCellValue(2, "PressureFrequency"));
                    // Save Data opens a file dialog, answered with f2, and then a message box,
                    // which is closed.
                    Assert.Equal(new[] { "DialogForm", "MessageBoxForm" }, answer(() => toolbar(frm, "Save Data"), file(f2), close));
                    // A calculated gauge checked and unchecked again: the frequency gauge keeps its
                    // frequency fields.
                    frm.AddGauges(new GaugeRunMgr { gaugeSN = "2", maxPressure = 1 });
                    CheckedListBoxControl list = all(frm).OfType<CheckedListBoxControl>().Single();
                    list.Items[1].CheckState = CheckState.Checked;
                    list.Items[1].CheckState = CheckState.Unchecked;
                    Assert.Equal(new[] { 30050.0, 30051, 30052 }, chart.Series[0].Points.Select(p => p.YValues[0]));
                }
            });
            GaugeRunMgr back = new GaugeRunMgr();
            Assert.True(new GaugeDataManager().loadTextFile(back, f2));
            // The time and both frequencies of each row, joined as text, must match in order after
            // the round trip.
            Assert.Equal(run.cdata.Select(p => p.dt.ToString() + p.pressFreq + p.tempFreq), back.cdata.Select(p => p.dt.ToString() + p.pressFreq + p.tempFreq));
            File.Delete(f1);
            File.Delete(f2);
        }

        // Job 4: a .gicc file loaded into the form (connect prompt refused: no device read), one
        // field typed and saved: the same image with that field changed.
        [Fact]
        public void gicConfigFileLoadsIntoTheFormAndSavesBack()
        {
            GICConfig c = new GICConfig { enabledMux = true, enabledMuxChan2 = true, enabledRealTimeClock = true, modbusBaud = 3, pressureUnit = 2,
                temperatureUnit = true, timeFormat = 2, sampleRateLow = 600, lineVolts = 240, alarmHigh = 21000, enabled420TempLoop = true, LoHi32 = true };
            // Values moved off their defaults in the channels and column types must also survive
            // loading and saving.
            c.channels[1].vibControlSamples = 0x8064;
            c.colDataType[3] = 9;
            foreach (GICConfig.GICInterval i in c.intervals)
            {
                i.method = "Delta Pressure";
                i.mode = "Normal";
                i.escape = "Escape Off";
            }
            string f0 = Path.GetTempFileName(), f1 = Path.GetTempFileName(), f2 = Path.GetTempFileName() + ".gicc";
            // The two files differ only in time format: f0 has 0 and f1 has 2, which is the value
            // c keeps for the final comparison.
            c.timeFormat = 0;
            File.WriteAllBytes(f0, c.createConfig());
            c.timeFormat = 2;
            File.WriteAllBytes(f1, c.createConfig());
            start();
            withAppData(appData, delegate
            {
                using (frmGICConfig frm = new frmGICConfig())
                {
                    // The connect prompt shown on open is cancelled unticked, so no device read
                    // happens and the hide setting stays off.
                    Assert.Equal(new[] { "CheckedMessageBox" }, answer(frm.Show, prompt(false, false)));
                    // A second file with the clock also on still brings its own time format.
                    Assert.Equal(new[] { "DialogForm" }, answer(() => toolbar(frm, "Load From File"), file(f0)));
                    Assert.Equal(new[] { "DialogForm" }, answer(() => toolbar(frm, "Load From File"), file(f1)));
                    // A sampleRateLow of 600 in the image shows as 60 in this field.
                    Assert.Equal(60, all(frm).OfType<SpinEdit>().Single(k => k.Name == "seSampleRate").Value);
                    // One digit typed over the selected address, then Tab.
                    SpinEdit address = all(frm).OfType<SpinEdit>().Single(k => k.Name == "seModbusAdd");
                    // The address field's tab is brought forward so the field can take focus and
                    // keys.
                    all(frm).OfType<TabControl>().Single().SelectedTab = (TabPage)address.Parent;
                    // Ctrl+A selects the old value, 7 replaces it and Tab moves focus away, which
                    // ends the wait.
                    keys(address, "ctrl+a 7 Tab", () => !address.ContainsFocus);
                    Assert.Equal(new[] { "DialogForm", "MessageBoxForm" }, answer(() => toolbar(frm, "Save To File"), file(f2), close));
                }
            });
            c.modbusAddress = 7;
            // The saved image must equal, byte for byte, c as loaded from f1, with only the Modbus
            // address now set to 7.
            Assert.Equal(c.createConfig(), File.ReadAllBytes(f2));
            File.Delete(f0);
            File.Delete(f1);
            File.Delete(f2);
        }

        // A tool is one settings value (no '='); Settings.dat keeps Type=Key=Value lines and a
        // version: none is taken as current, another calls for defaults.
        [Fact]
        public void settingsFileKeepsTypeKeyValueLinesAndItsVersion()
        {
            // A separate folder, appData plus "s", keeps this test away from the running program's
            // settings.
            string ts = new SupportedType { Name = "SPS-3000", ComPortName = "/dev/ttyUSB0", ModBusAdd = 17 }.getSettingsString(), d = appData + "s";
            SupportedType u = new SupportedType();
            u.parseSettingString(ts);
            Assert.Equal(ts, u.getSettingsString());
            Assert.DoesNotContain("=", ts);
            withAppData(d, delegate
            {
                SettingsManager m = new SettingsManager();
                // In an empty folder, both loading and saving report false.
                Assert.False(m.LoadSettings());
                Assert.False(m.SaveSettings());
                m.addSetting("Settings", "HideComMessage", "True");
                m.addSetting("SupportedType", "AvailableTools", "A");
                // Adding under an existing type and key keeps both entries; the update then sets
                // every one of them, which gives ts twice.
                m.addSetting("SupportedType", "AvailableTools", "B");
                m.updateSetting("SupportedType", "AvailableTools", ts);
                SettingsManager r = new SettingsManager();
                // A fresh manager loads what add and update wrote, with no explicit save.
                Assert.True(r.LoadSettings());
                Assert.Equal(new[] { ts, ts }, r.retrieveSettings("SupportedType", "AvailableTools").Select(k => k.Value));
                Assert.Equal("File=Version=" + r.DatVersion, File.ReadAllLines(settingsFile(d)).Last());
                File.WriteAllLines(settingsFile(d), new[] { "File=Version=6.3", "Settings=HideComMessage=True" });
                // A file whose version line reads 6.3 is refused by LoadSettings.
                Assert.False(new SettingsManager().LoadSettings());
            });
            Directory.Delete(d, true);
        }

        // Job 1: the program starts with default settings and a log; a tool chosen in the list with
        // the keyboard and its port are saved; the connect prompt is stored as
        // hidden only when ticked and confirmed.
        [Fact]
        public void startSavesDefaultsThenToolPortAndConnectPrompt()
        {
            // On the first call start runs the program; on later calls it returns the same list.
            Assert.Equal(new[] { "MainForm" }, start());
            string dir = appData + "\\Taldetra-MELDARA\\DataWorks\\";
            List<SupportedType> tools = SupportedType.DefaultList();
            Func<string[]> lines = () => File.ReadAllLines(dir + "Settings.dat");
            // Default file: the version, HideComMessage False, the first default tool as current,
            // then every default tool in list order.
            Assert.Equal(new[] { "File=Version=6.4", "Settings=HideComMessage=False", "SupportedType=CurrentIntefaceType=" + tools[0].getSettingsString() }
                .Concat(tools.Select(k => "SupportedType=AvailableTools=" + k.getSettingsString())), lines());
            Assert.True(File.Exists(dir + "current_log_DataWorks.txt"));
            withAppData(appData, delegate
            {
                using (MainForm m = new MainForm())
                {
                    m.Show();
                    ComboBox tool = all(m).OfType<ComboBox>().First(), port = all(m).OfType<ComboBox>().ElementAt(1);
                    Assert.Equal(tools.Select(k => k.Name), tool.Items.Cast<string>());
                    // Without xdotool, the keyboard step is skipped and the first tool stays
                    // chosen.
                    int i = File.Exists("/usr/bin/xdotool") ? 2 : 0;
                    if (i > 0)
                        keys(tool, "Down Down", () => tool.SelectedIndex == i);
                    // The chained assignment sets the port field and the expected tool's port
                    // alike.
                    port.Text = tools[i].ComPortName = "/dev/ttyUSB7";
                    // Validation stores the choice; the settings are then read back from disk by a
                    // new manager.
                    Assert.True(m.ValidateChildren());
                    SettingsManager back = new SettingsManager();
                    Assert.True(back.LoadSettings());
                    Assert.Equal(tools[i].getSettingsString(), back.retrieveSettings("SupportedType", "CurrentIntefaceType").Single().Value);
                    Assert.Equal(tools.Select(k => k.getSettingsString()), back.retrieveSettings("SupportedType", "AvailableTools").Select(k => k.Value));

                    Button upload = all(m).OfType<Button>().Single(b => b.Text == "Scout-3000 Firmware Upload");
                    string text = null;
                    // Ticked but cancelled: the label text is captured and the hide setting stays
                    // False.
                    Assert.Equal(new[] { "CheckedMessageBox" }, answer(upload.PerformClick, f => { text = all(f).Single(c => c.Name == "lblText").Text; prompt(true, false)(f); }));
                    // The port appears upper-cased in the prompt.
                    Assert.Equal("Verify that the " + tools[i].Name + " is connected to /DEV/TTYUSB7 and press 'OK' to continue.", text);
                    Assert.Contains("Settings=HideComMessage=False", lines());
                    // Ticked and confirmed: the setting turns True and the upload form follows,
                    // closed here; a third click opens that form with no prompt.
                    Assert.Equal(new[] { "CheckedMessageBox", "frmScout3000FirmwareUpload" }, answer(upload.PerformClick, prompt(true, true), close));
                    Assert.Contains("Settings=HideComMessage=True", lines());
                    Assert.Equal(new[] { "frmScout3000FirmwareUpload" }, answer(upload.PerformClick, close));
                }
            });
        }

        // What ../shared/players/sps-board.py answers as an SPS-1500 over RTU: report ID, config
        // coils, registers at the hold base (100) and the OEM base (200), the header FIFO.
        static readonly Dictionary<string, string> sps = new Dictionary<string, string> {
            { "17", "01110f4c53342e3132205350532d31353030" },
            { "1", "0101264c020104006400c8810082018300840245110000000046110000000000000000000000000000" },
            { "3/100", "01035099130803003200640064009902800832641e14040f1900070c05000085a20000117300009952001400000e100000002a006401f4012c0200028001e0011801f4025801d601400208029401ea00000001" },
            { "3/200", "0103140001e240000030640000002b0003d0b3035503cb" },
            { "24", "011800f7000305852101e2400010a8a80088880000000000000001e24".PadRight(502, '0') } };

        // Writes of coils (15) and registers (16) are echoed and kept in the board's replies; a
        // register read inside a block is answered from it, others read as zero.
        static void spsPeer(SerialPort p, Dictionary<string, string> board = null)
        {
            // When no board is given, a copy is used, so writes never alter the shared sps table.
            board = board ?? new Dictionary<string, string>(sps);
            byte[] f = new byte[300];
            // Read timeouts and other errors are swallowed, so the loop keeps serving until the
            // port closes.
            while (p.IsOpen)
                try
                {
                    int n = 0;
                    // Request length by function code: 17 is 4 bytes, 24 is 6 and codes below 15
                    // are 8. Writes (15, 16) read 7 bytes first, then 9 plus the byte count in
                    // f[6]; writing two registers, with f[6] = 4, is 13 bytes.
                    while (n < 2 || n < (f[1] == 17 ? 4 : f[1] == 24 ? 6 : f[1] < 15 || n < 7 ? 8 : 9 + f[6]))
                        f[n++] = (byte)p.ReadByte();
                    // Register reads and writes are keyed by the low byte of their start address,
                    // so a read at 100 finds "3/100"; a coil write updates the coil read reply
                    // under "1".
                    string key = f[1] == 3 || f[1] == 16 ? "3/" + f[3] : f[1] == 15 ? "1" : f[1].ToString(), hex;
                    if (!board.TryGetValue(key, out hex))
                    {
                        Func<string, int> at = k => int.Parse(k.Substring(2));
                        // For a read that starts inside a block, the block's hex after its 6
                        // header characters holds four characters per register. Reading 2
                        // registers at 102 from the 100 block takes 8 characters from offset 14.
                        string block = board.Keys.FirstOrDefault(k => k.StartsWith("3/") && f[3] > at(k) && f[3] < at(k) + (board[k].Length - 6) / 4);
                        hex = "0103" + (2 * f[5]).ToString("x2") + (block == null ? new string('0', 4 * f[5]) : board[block].Substring(6 + 4 * (f[3] - at(block)), 4 * f[5]));
                    }
                    if (f[1] >= 15 && f[1] <= 16)
                    {
                        // The written bytes replace as many bytes of the stored reply just after
                        // its 3-byte header, and the reply sent is the request's first 6 bytes
                        // echoed back.
                        board[key] = hex.Substring(0, 6) + BitConverter.ToString(f, 7, f[6]).Replace("-", "") + hex.Substring(6 + 2 * f[6]);
                        hex = BitConverter.ToString(f, 0, 6).Replace("-", "");
                    }
                    // Two bytes past the decoded hex are left at the end of r.
                    byte[] r = new byte[hex.Length / 2 + 2];
                    for (int i = 0; i < r.Length - 2; i++)
                        r[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
                    GaugeUITests.reply(p, r);
                }
                catch (Exception) { }
        }

        // The main window with the SPS-1500 chosen on a pty whose other end the board peer answers.
        static void withSps(Dictionary<string, string> board, Action<MainForm> body)
        {
            start();
            // The peer end is a file in the current directory, named after the device without its
            // /dev/ prefix.
            string dev = "/dev/ttyUSBSP" + Guid.NewGuid().ToString("N").Substring(0, 6), peer = Path.GetFullPath(dev.Substring(5) + "P");
            using (new PtyPair(dev, peer))
            using (SerialPort p = new SerialPort(peer, 9600) { ReadTimeout = 300 })
                withAppData(appData, delegate
                {
                    p.Open();
                    // A background thread does not keep the process alive if the test ends while
                    // it is still reading.
                    new System.Threading.Thread(() => spsPeer(p, board)) { IsBackground = true }.Start();
                    using (MainForm m = new MainForm())
                    {
                        m.Show();
                        // The second tool in the list, on the new device, is stored by validation
                        // as the current tool.
                        all(m).OfType<ComboBox>().First().SelectedIndex = 1;
                        all(m).OfType<ComboBox>().ElementAt(1).Text = dev;
                        Assert.True(m.ValidateChildren());
                        body(m);
                    }
                });
        }

        // Job 7: SPS Configuration (Serial) from the main window: Max Baud raised in its Ctrl Reg
        // cell and sent with the focus left there while the live pages are taken out and put back;
        // the board gets it, the screen reads it back and the first new poll shows on the pages.
        // Then saved to disk and, with only the file's firmware changed, refused on load: the grid
        // keeps the unit's.
        [Fact]
        public void toolSettingsEditedInACellAreSentAndReadBack()
        {
            // The board table is shared with the peer, so once the form closes it shows what the
            // unit received.
            Dictionary<string, string> board = new Dictionary<string, string>(sps);
            bool focused = false;
            string baud = null, live = null, dw = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dw"), refused = null, kept = null;
            withSps(board, m =>
            {
                // Progress boxes get this no-op answer. In order, the answers are: the Shown
                // handler for the config form, Yes for the first message box, dw for both file
                // dialogs, close for the message box after saving, and a text grab for the last
                // one. The handler runs inside Shown, so its toolbar clicks raise dialogs that the
                // same timer answers.
                Action<Form> wait = f => { };
                // The form is answered while it loads and used once its live page shows: the next
                // ticks answer the dialogs it opens.
                Assert.Equal(new[] { "SPSConfigForm", "ProgressBox", "MessageBoxForm", "ProgressBox", "DialogForm", "MessageBoxForm", "DialogForm", "MessageBoxForm" }, answer(all(m).OfType<Button>().Single(b => b.Text == "SPS Configuration (Serial)").PerformClick, f => f.Shown += delegate
                {
                    GridControl grid = (GridControl)all(f).Single(c => c.Name == "gridCtrlReg");
                    GridView view = (GridView)grid.MainView;
                    TabControl tabs = all(f).OfType<TabControl>().Single();
                    Func<string, string> tab = text => tabs.TabPages.Cast<TabPage>().Select(t => t.Text).FirstOrDefault(t => t.Contains(text));
                    // Waits until the live page shows before editing.
                    GaugeUITests.pump(() => tab("-Real-Time") != null);
                    int row = Enumerable.Range(0, view.RowCount).Single(r => (string)view.GetRowCellValue(r, "Description") == "Max Baud");
                    // Selects the Data cell of the Max Baud row.
                    grid.CurrentCell = grid[grid.Columns.Cast<DataGridViewColumn>().Single(c => c.DataPropertyName == "Data").Index, row];
                    view.ShowEditor();
                    // One step up on the cell's spin editor raises the value by one.
                    grid.Controls.OfType<SpinEdit>().Single().UpButton();
                    // Recorded before sending, to check that the focus stays in the grid.
                    focused = grid.ContainsFocus;
                    toolbar(f, "Send To Unit");
                    // The first new poll has arrived once a tab title holds "-Point".
                    GaugeUITests.pump(() => (live = tab("-Point")) != null);
                    baud = (string)view.GetRowCellValue(row, "Data");
                    toolbar(f, "Save To Disk");
                    DataSet ds = new DataSet();
                    ds.ReadXml(dw, XmlReadMode.ReadSchema);
                    // Row 0 holds the firmware.
                    ds.Tables["CtrlRegs"].Rows[0]["Data"] = "0.01";
                    GridViewHelper h = new GridViewHelper();
                    // The table's hash is recomputed over the edited rows, so only the firmware
                    // check can refuse the file.
                    ds.Tables["Hash"].Rows[ds.Tables.IndexOf("CtrlRegs")]["Data"] = h.calculatSHA(h.Serialize(ds.Tables["CtrlRegs"]));
                    ds.WriteXml(dw, XmlWriteMode.WriteSchema);
                    toolbar(f, "Load From Disk");
                    // Rows 0 and 1 and the Max Baud row, as shown after the refused load.
                    kept = view.GetRowCellValue(0, "Data") + " " + view.GetRowCellValue(1, "Data") + " " + view.GetRowCellValue(row, "Data");
                    f.Close();
                }, wait, f => all(f).OfType<Button>().Single(b => b.Text.Replace("&", "") == "Yes").PerformClick(), wait, file(dw), close, file(dw),
                f => { refused = (string)f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(f); f.Close(); }));
            });
            Assert.True(focused);
            // Register 101 sits after the 6 header characters and register 100's four characters,
            // at offset 10.
            Assert.Equal("0903", board["3/100"].Substring(10, 4)); // Max Baud, Min Baud
            Assert.Equal("9", baud);
            Assert.Equal("Real Time Waiting On Gauge Data-Point 1 of 2", live);
            // refused was read by reflection from the message box's private field msgbox_text.
            Assert.StartsWith("Configuration file firmware version doesn't match", refused);
            Assert.Equal("4.12 SPS-1500 9", kept);
            File.Delete(dw);
        }

        // Job 6: Real-Time Gauges scans the tool's port behind a progress box (the connect prompt
        // is hidden by the test before), then shows the SPS-1500 found there with its readings.
        [Fact]
        public void toolOnItsPortShowsInRealTimeGauges()
        {
            withSps(null, m =>
            {
                GridView grid = null;
                string tab = null;
                // Sets grid as a side effect once a tab exists and its grid has rows.
                Func<TabControl, bool> shown = t => t.TabPages.Count > 0 && (grid = (GridView)all(t).OfType<GridControl>().Single().MainView).RowCount > 0;
                // The progress box gets 40 s to hide before it is closed. The gauge form then
                // waits up to 20 s for rows, keeps the first tab's title and closes.
                Assert.Equal(new[] { "ProgressBox", "RealTimeGaugeForm" }, answer(all(m).OfType<Button>().Single(b => b.Text == "Real-Time Gauges").PerformClick,
                    f => { if (!GaugeUITests.pump(() => !f.Visible, 40000)) f.Close(); },
                    f => { TabControl t = all(f).OfType<TabControl>().Single(); GaugeUITests.pump(() => shown(t), 20000); tab = t.TabPages[0].Text; f.Close(); }));
                Assert.Equal("123456", tab);
                Assert.InRange((double)grid.GetRowCellValue(0, "CalculatedPressure"), 2500, 2501);
            });
        }
    }
}
