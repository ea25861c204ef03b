using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MELDARA.Common;
using MELDARA.CommonUI;
using MELDARA.Gauge;
using MELDARA.GaugeUI;
using Xunit;

namespace Tests.GaugeUI
{
    /// <summary>
    /// The gauge screens' jobs. Serial devices are played by peers on a socat pty pair; the
    /// program side is linked under a "COM" name in the working directory, as SerialCommPort
    /// only opens such names.
    /// </summary>
    public class GaugeUITests : IDisposable
    {
        private PtyPair pty;
        private string name = "COMGU" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
        private volatile bool running = true;

        public void Dispose()
        {
            running = false;
            if (pty != null)
                pty.Dispose();
        }

        private SerialPort peerPort()
        {
            Db.log();
            string peer = Path.GetFullPath(name + "P");
            pty = new PtyPair(name, peer);
            SerialPort p = new SerialPort(peer, 115200) { ReadTimeout = 300 };
            p.Open();
            return p;
        }

        private static Thread start(ThreadStart body)
        {
            Thread t = new Thread(body) { IsBackground = true };
            t.Start();
            return t;
        }

        // Runs the form's messages until done or the time (ms) is up.
        internal static bool pump(Func<bool> done, int ms = 40000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }

        private static object call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
        }

        // Begin on the update form, set up as frmScout3000FirmwareUpload sets it for the tool.
        private GaugeUpdateForm beginUpload(byte[] fw, string type = "SCOUT")
        {
            string fn = Path.GetTempFileName();
            File.WriteAllBytes(fn, fw);
            GaugeUpdateForm frm = new GaugeUpdateForm();
            frm.gaugeType.EditValue = type;
            frm.UploadType = ScoutGaugeIO.uploadType.RCM;
            frm.SetPortSetting(name, "115200;N;8;1;None", 1);
            frm.Show();
            frm.fileNameEdit.Text = fn;
            frm.startButton.PerformClick();
            return frm;
        }

        // Job 5: the gauge is woken with 0x55 until "BEGIN TRANSFER", then gets the file by
        // XModem; the form reports the end.
        [Fact]
        public void updateFormSendsFirmwareByXModem()
        {
            byte[] fw = new byte[300];
            new Random(5).NextBytes(fw);
            byte[] got = null;
            bool done = false;
            using (SerialPort b = peerPort())
            {
                start(() =>
                {
                    int c = -1;
                    while (c != 0x55 && running)
                        try { c = b.ReadByte(); } catch (TimeoutException) { }
                    b.Write("BEGIN TRANSFER\r\n");
                    try { while (running) b.ReadByte(); } catch (TimeoutException) { }
                    got = new XModem(b).XModemReceive(true);
                    done = true;
                });
                using (GaugeUpdateForm frm = beginUpload(fw))
                {
                    RichTextBox log = frm.Controls.OfType<RichTextBox>().Single();
                    Assert.True(pump(() => done && log.Text.Contains("Upload Complete")), log.Text);
                    Assert.Contains("Finished", log.Text);
                    Assert.Equal("&Begin", frm.startButton.Text);
                }
            }
            Assert.Equal(384, got.Length);
            Assert.Equal(fw, got.Take(300));
        }

        // A gauge that never answers: after its wake bytes (about 10 s of 0x55; about 30 s of
        // Ctrl-X probes for an ESP) the form shows the failure and arms Begin again.
        [Theory]
        [InlineData("SCOUT", "Upload failed. Gauge not responding.COMM='{0}", 0x55)]
        [InlineData("ESP", "Can't get Prompt with Ctrl-X", 0x18)]
        public void updateFormReportsSilentGauge(string type, string error, int wake)
        {
            using (SerialPort b = peerPort())
            using (GaugeUpdateForm frm = beginUpload(new byte[10], type))
            {
                RichTextBox log = frm.Controls.OfType<RichTextBox>().Single();
                Assert.True(pump(() => log.Text.Contains("Error"), 60000), log.Text);
                Assert.Contains(string.Format(error, name.ToLower()), log.Text);
                Assert.Equal("&Begin", frm.startButton.Text);
                Assert.Equal(wake, b.ReadByte());
            }
        }

        private static ushort crc(byte[] f, int len)
        {
            int c = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                c ^= f[i];
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? (c >> 1) ^ 0xA001 : c >> 1;
            }
            return (ushort)c;
        }

        // Modbus RTU slave 1: function 3 reads and functions 6 and 16 write regs; 1 reads and 15
        // writes coils, two bytes a coil as the FSK boards answer; 17 reports id. A frame with a
        // bad CRC gets no answer.
        internal static void modbusPeer(SerialPort p, ushort[] regs, Func<bool> running, ushort[] coils = null, string id = "")
        {
            byte[] f = new byte[300];
            while (running())
            {
                int n = 0, len = 8;
                while (n < len && running())
                {
                    try { n += p.Read(f, n, len - n); } catch (TimeoutException) { }
                    if (n >= 2 && f[1] == 17)
                        len = 4;
                    else if (n >= 7 && f[1] >= 15)
                        len = 9 + f[6];
                }
                if (n < len || f[0] != 1 || crc(f, len - 2) != (f[len - 2] | f[len - 1] << 8))
                    continue;
                ushort[] bank = f[1] == 1 || f[1] == 15 ? coils : regs;
                int a = f[2] << 8 | f[3], v = f[4] << 8 | f[5];
                byte[] r = new byte[f[1] == 17 ? 5 + id.Length : f[1] == 1 || f[1] == 3 ? 5 + v * 2 : 8];
                Array.Copy(f, r, 2);
                if (f[1] == 17)
                {
                    r[2] = (byte)id.Length;
                    System.Text.Encoding.ASCII.GetBytes(id).CopyTo(r, 3);
                }
                else if (f[1] == 1 || f[1] == 3)
                {
                    r[2] = (byte)(v * 2);
                    for (int i = 0; i < v; i++)
                    {
                        r[3 + 2 * i] = (byte)(bank[a + i] >> 8);
                        r[4 + 2 * i] = (byte)bank[a + i];
                    }
                }
                else
                {
                    for (int i = 0; i < (f[1] == 6 ? 1 : v); i++)
                        bank[a + i] = (ushort)(f[1] == 6 ? v : f[7 + 2 * i] << 8 | f[8 + 2 * i]);
                    Array.Copy(f, r, 6);
                }
                reply(p, r);
            }
        }

        // Writes a Modbus RTU reply whose last two bytes are left for its CRC.
        internal static void reply(SerialPort p, byte[] r)
        {
            ushort c = crc(r, r.Length - 2);
            r[r.Length - 2] = (byte)c;
            r[r.Length - 1] = (byte)(c >> 8);
            p.Write(r, 0, r.Length);
        }

        // Job 9: the RCM settings (revision, map type, slave id, baud) are read from 0x5555,
        // revision and map type written back there, and readings polled from 0x4B0.
        [Fact]
        public void scoutSettingsAreReadWrittenAndPolled()
        {
            ushort[] regs = new ushort[0x10000];
            regs[0x5555] = 0x0302;
            regs[0x5556] = 0x0704;
            float[] vals = { 1234.5f, 88.25f, 110f, 2345.5f, 0.5f, 0.01f, 480f, 512f, 30123.5f, 20456.25f, 77f };
            for (int i = 0; i < vals.Length; i++)
            {
                int bits = BitConverter.ToInt32(BitConverter.GetBytes(vals[i]), 0);
                regs[0x4B0 + 2 * i] = (ushort)(bits >> 16);
                regs[0x4B1 + 2 * i] = (ushort)bits;
            }
            using (SerialPort b = peerPort())
            {
                Thread peer = start(() => modbusPeer(b, regs, () => running));
                // As the main window makes the tool's port for ScoutConfigForm.
                SerialCommPort port = new SerialCommPort();
                port.setCommString(string.Format("{0},{1}", name.ToLower(), "115200;N;8;1;None"));
                port.address = "1";
                ScoutGaugeIO io = new ScoutGaugeIO(GaugeStorageMode.v3dot00, port);
                List<string> msgs = new List<string>();
                io.listener += (s, e) => msgs.Add(((GaugeIOEvent)e).type + " " + ((GaugeIOEvent)e).message);
                io.ReadModbusConfig();
                Assert.Equal(new[] { 3, 2, 7, 4 }, new int[] { io.board.Revision, io.board.MapType, io.board.ModbusAddress, io.board.BaudRate });
                io.board.MapType = 5;
                io.UploadModbusConfig();
                Assert.Equal(0x0305, regs[0x5555]);
                Assert.Equal(new[] { "10 Downloading Configuration", "10 Complete", "10 Uploading Configuration", "10 Complete" }, msgs);

                ScoutSurface read = null;
                io.StartGetReading(brd => read = brd);
                Assert.True(pump(() => read != null));
                io.readingMode = GaugeReadingMode.Done;
                Assert.True(io.GetReadings.Join(2000));
                GaugePoint pt = read.lastReading;
                Assert.Equal(new double[] { 1234.5, 88.25, 2345.5, 480, 30123.5, 20456.25, 77 },
                    new double[] { pt.CalculatedPressure, pt.CalculatedTemperature, pt.DischargeCalculatedPressure, pt.LineVolt, pt.pressFreq, pt.tempFreq, pt.vibeCalcTe });
                io.close();

                // As the main window opens the settings screen: it reads the unit and stays open.
                SerialCommPort port2 = new SerialCommPort();
                port2.setCommString(string.Format("{0},{1}", name.ToLower(), "115200;N;8;1;None"));
                port2.address = "1";
                using (ScoutConfigForm form = new ScoutConfigForm { io = new ScoutGaugeIO(GaugeStorageMode.v3dot00, port2) })
                {
                    form.Show();
                    Application.DoEvents();
                    Assert.False(form.IsDisposed);
                    Assert.Equal(5, form.io.board.MapType);
                    form.Close();
                }
                running = false;
                peer.Join(2000);
            }
        }

        private static IEnumerable<Control> all(Control c)
        {
            foreach (Control k in c.Controls)
            {
                yield return k;
                foreach (Control g in all(k))
                    yield return g;
            }
        }

        // Answers the modal dialogs the map editor opens: file dialogs get the path, input
        // prompts and message boxes take their defaults.
        private static void answer(string path)
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                ComboBox file = all(f).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                if (file == null || f is InputDialog)
                    f.DialogResult = DialogResult.OK;
                else
                {
                    file.Text = path;
                    all(f).OfType<Button>().First(k => k.Text.Contains("Save") || k.Text.Contains("Open")).PerformClick();
                }
            }
        }

        // Job 10: a device added under Com1 gets registers and is saved as a device map, which is
        // then imported under Com2 as a new device. Duplicate registers block the save. The top
        // node impersonating the SPS-1500 takes the shipped SPS.mbm's register list (none).
        [Fact]
        public void mapEditorSavesDeviceMapAndImportsItBack()
        {
            string fn = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mbm"), path = fn;
            using (DataLogger dl = new DataLogger())
            using (System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 300 })
            {
                t.Tick += (s, e) => answer(path);
                t.Start();
                dl.Show();
                // The top node offers each logger parameter once, so a map may use every one.
                System.Collections.ArrayList names = (System.Collections.ArrayList)typeof(DataLogger).GetField("dataLoggerParameters", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dl);
                Assert.Equal(names.Count, names.Cast<string>().Distinct().Count());
                TreeView tree = all(dl).OfType<TreeView>().Single();
                Assert.Equal("1-DataPro", tree.TopNode.Text);
                tree.SelectedNode = tree.TopNode.Nodes[0];
                call(dl, "addDeviceToolStripMenuItem_Click", "Add New Device", EventArgs.Empty);
                Assert.Equal("2-Device1", tree.SelectedNode.Text);
                call(dl, "addRegisters_Click", null, EventArgs.Empty);
                call(dl, "saveDeviceMap_Click", null, EventArgs.Empty);
                Assert.True(File.Exists(fn));

                tree.SelectedNode = tree.TopNode.Nodes[1];
                call(dl, "addDeviceToolStripMenuItem_Click", "Import From File", EventArgs.Empty);
                Assert.Equal("3-Device1", tree.SelectedNode.Text);
                Func<MBMap> current = () => (MBMap)typeof(DataLogger).GetField("currentMap", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dl);
                MBMap map = current();
                Assert.Equal(Enumerable.Range(40000, 10), map.variables.Select(v => v.reg));
                Assert.Equal("Parameter40009", map.variables[9].name);
                Assert.Equal("Com2", map.dtHeader.Rows.Find("Owner")["Data"]);

                call(dl, "addRegisters_Click", null, EventArgs.Empty);
                path = fn + "2";
                call(dl, "saveDeviceMap_Click", null, EventArgs.Empty);
                Assert.False(File.Exists(path));
                Assert.Equal("Duplicated Parameter Name", tree.SelectedNode.Tag);

                tree.SelectedNode = tree.TopNode;
                call(dl, "addRegisters_Click", null, EventArgs.Empty);
                call(dl, "impersonateDevice_Click", new ToolStripMenuItem("Impersonate SPS-1500"), EventArgs.Empty);
                Assert.Empty(current().variables);
                t.Stop();
            }
            File.Delete(fn);
        }
    }
}
