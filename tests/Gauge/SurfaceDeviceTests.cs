/*
 * Each test starts a thread that answers the program's requests as the device would, then checks
 * what the program made of the answers. The GIC thread reacts to single command bytes with text
 * prompts and XModem sends of the config, memory and channel 1 calibration. The SPS thread parses
 * Modbus TCP frames, answers functions 17, 1 and 3, and sends an exception reply for any other
 * function. The running flag, the done event and the program's event listener tie each peer's
 * lifetime to its test.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MELDARA.Cal;
using MELDARA.Common;
using MELDARA.Gauge;
using Xunit;

namespace Tests.Gauge
{
    /// <summary>
    /// Surface boards found and read as the program's screens join them, each played by a small
    /// peer: a GIC-2000 on a socat pty pair, an SPS-1500 over Modbus TCP on 127.0.0.1.
    /// </summary>
    public class SurfaceDeviceTests
    {
        // Job 3: as frmPlotData downloads a GIC: its port scanned with the GIC-2000 model, then the
        // found gauge's memory downloaded. Config, channel 1's calibration and memory come by
        // XModem; the memory's frequencies are converted by that calibration.
        [Fact]
        public void gicIsFoundAndItsMemoryDownloaded()
        {
            Db.log();
            GICConfig cfg = new GICConfig { enabledMux = true, enabledMuxChan1 = true };
            foreach (GICConfig.GICInterval i in cfg.intervals)
            {
                i.method = "Delta Time";
                i.mode = "Normal";
                i.escape = "Escape Off";
            }
            byte[] config = cfg.createConfig();
            // Default control bits (Filter, PLL, Run, Revision) with the mux and its channel 1.
            Assert.Equal(0x123A, BitConverter.ToUInt16(config, 0));
            // The calibration comes from the calibration tests' grid helper and is written with
            // writeEGC, giving the bytes sent when channel 1's calibration is asked for.
            CalibrationData cal = Tests.Cal.CalibrationDataTests.grid(CalibrationData.CalibrationTypes.CurveFit, 5);
            Assert.True(cal.generateCoefficients());
            cal.gaugeSN = "GIC1";
            MemoryStream egc = new MemoryStream();
            // Disposing the writer flushes it and closes egc, but MemoryStream.ToArray still
            // returns the bytes afterwards.
            using (StreamWriter w = new StreamWriter(egc))
                cal.writeEGC(w, "L");
            // A block: ch 0 temperature (absolute, with the date), 1 s later ch 0 pressure, then a
            // zero delta ending the block. Frequencies are in mHz.
            byte[] mem = Enumerable.Repeat((byte)0xFF, 0x1400).Concat(new byte[] { 0x31, 0, 0, 0, 0, 10, 5, 0x37, 0xE8, 0x06, 0x42, 0x2C, 0x40,
                0x30, 0, 10, 0x01, 0xD9, 0x05, 0xC0, 0, 0, 0, 0 }).Concat(Enumerable.Repeat((byte)0xFF, 1000)).ToArray();
            // The program side gets /dev/ttyUSB plus a random number from 9000 to 9998, and the
            // peer side gets a fresh path in the temp directory.
            string dev = "/dev/ttyUSB" + (9000 + new Random().Next(999)), peer = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            using (new PtyPair(dev, peer))
            using (SerialPort p = new SerialPort(peer, 115200) { ReadTimeout = 300 })
            {
                p.Open();
                bool running = true;
                // Skips read timeouts until a byte arrives, and returns -1 once running is
                // cleared.
                Func<int> read = () => { while (running) try { return p.ReadByte(); } catch (TimeoutException) { } return -1; };
                Action<string, byte[]> send = (prompt, data) =>
                {
                    // Every send writes its prompt line first, then the data by XModem.
                    p.Write(prompt + ", start XMODEM receive NOW\r\n");
                    new XModem(p).XmodemTransmit(data, 0, data.Length);
                };
                Thread gic = new Thread(() =>
                {
                    // Each byte read picks an answer: 0x09 the model line, 0x02 the config, 0x06
                    // the memory and 0x05 a channel prompt; any other byte is ignored.
                    for (int c = read(); running; c = read())
                        if (c == 0x09)
                            p.Write("GIC-2000 Surface Interface REV~4.51\r\n");
                        else if (c == 0x02)
                            send("Waiting to send configuration", config);
                        else if (c == 0x06)
                            send("Memory sizes are now:6 kilobytes blocks", mem);
                        else if (c == 0x05)
                        {
                            p.Write("Send calibration of channel (1-4)\r\n");
                            // Only channel '1' gets calibration data; any other reply to the
                            // prompt gets nothing more.
                            if (read() == '1')
                                send("Channel 1 Cal Data", egc.ToArray());
                        }
                }) { IsBackground = true };
                gic.Start();
                PortManager pm = new PortManager();
                PortStatus ps = pm.getPort(dev);
                ps.model = "GIC-2000";
                ManualResetEvent done = new ManualResetEvent(false);
                pm.listener += (s, e) =>
                {
                    GaugeIOEvent g = (GaugeIOEvent)e;
                    // When the scan's telegram ends, the listener starts the memory download on
                    // that port's gauge IO, and OPENFILE_COMPLETE releases the test's wait.
                    if (g.type == GaugeIOEvent.IOType.TELEGRAM_END)
                        ((PortStatus)g.obj).gaugeIO.downloadMemory();
                    if (g.type == GaugeIOEvent.IOType.OPENFILE_COMPLETE)
                        done.Set();
                };
                pm.scanPort(ps, false);
                Assert.True(done.WaitOne(90000));
                // Clearing running lets the GIC thread's read loop end.
                running = false;
                GICGaugeIO io = (GICGaugeIO)ps.gaugeIO;
                // The '~' in the model line's "REV~4.51" comes back as a space.
                Assert.Equal("REV 4.51", io.config.revision);
                GaugePoint pt = io.config.gauges[0].CurrentRunMgr.cdata.Last();
                Assert.Equal(new[] { 105000.0, 31000 }, new[] { pt.tempFreq, pt.pressFreq });
                Assert.Equal(100, pt.calcTe, 6);
                // The pressure is checked against the calibration's own getCalcPress, so it
                // follows whatever coefficients generateCoefficients produced.
                Assert.Equal(cal.getCalcPress(105000, 31000), pt.calcPr, 6);
                gic.Join(2000);
            }
        }

        // Job 7: as SPSConfigForm reads an SPS-1500 over Modbus TCP: the report ID, the config
        // coils (two bytes a coil), the control and status registers and the OEM block.
        [Fact]
        public void spsIsReadOverModbusTcp()
        {
            Db.log();
            ushort[] regs = new ushort[300];
            byte[] coils = { 0x4C, 2, 1, 4, 0, 100, 0, 200, 0x81, 0, 0x82, 1, 0x83, 0, 0x84, 2 };
            regs[116] = 0x1173;
            regs[123] = 42;
            regs[200] = 1;
            regs[201] = 0xE240;
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint when
            // the IO object is made.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Thread board = new Thread(() =>
            {
                using (TcpClient c = listener.AcceptTcpClient())
                {
                    NetworkStream s = c.GetStream();
                    byte[] req = new byte[260];
                    // Each frame starts with a 6-byte header whose byte 5 gives the length of the
                    // rest; the loop ends once the client closes and a full header no longer
                    // arrives.
                    while (s.Read(req, 0, 6) == 6)
                    {
                        int len = req[5];
                        // Read may return fewer bytes than asked for, so this loops until the
                        // whole body is in.
                        for (int n = 0; n < len; )
                            n += s.Read(req, 6 + n, len - n);
                        // Byte 6 is the unit id, byte 7 the function, bytes 8–9 the start address
                        // and bytes 10–11 the quantity, all high byte first.
                        int fc = req[7], start = req[8] << 8 | req[9], qty = req[10] << 8 | req[11];
                        // Function 17 gets a byte count of 15 and the 15-character id text, and
                        // function 1 gets 38 bytes (the 16 coil bytes and 22 zeros). Function 3
                        // gets qty registers from start, high byte first, and any other function
                        // gets a one-byte body.
                        byte[] pdu = fc == 17 ? new byte[] { 15 }.Concat(Encoding.ASCII.GetBytes("LS4.12 SPS-1500")).ToArray()
                            : fc == 1 ? new byte[] { 38 }.Concat(coils).Concat(new byte[22]).ToArray()
                            : fc == 3 ? new[] { (byte)(qty * 2) }.Concat(Enumerable.Range(start, qty).SelectMany(r => new[] { (byte)(regs[r] >> 8), (byte)regs[r] })).ToArray()
                            : new byte[] { 1 };
                        byte[] reply = req.Take(8).Concat(pdu).ToArray();
                        // A one-byte body marks an exception reply, so the high bit of the echoed
                        // function code is set.
                        if (pdu.Length == 1)
                            reply[7] |= 0x80;
                        // The length field counts the unit id, the function code and the body.
                        reply[5] = (byte)(2 + pdu.Length);
                        s.Write(reply, 0, reply.Length);
                    }
                }
            }) { IsBackground = true };
            board.Start();
            SPSGaugeIO io = new SPSGaugeIO(GaugeStorageMode.Ram, "127.0.0.1", (ushort)((IPEndPoint)listener.LocalEndpoint).Port, 1, false);
            io.readConfiguration();
            Assert.Equal("LS4.12 SPS-1500", io.board.firmwareRev);
            Assert.Equal(new long[] { 1, 100, 200, 42 }, new long[] { io.board.modbusAddress, io.board.holdingRegisterBase, io.board.oemHoldingRegisterBase, io.board.packetCount });
            // 123456 is 0x0001E240, the value of registers 200 and 201 taken high word first.
            Assert.Equal("123456", io.getTool().serialNumber);
            // Closing the connection ends the peer's read loop, so the Join below can return.
            io.modBus.close();
            board.Join(5000);
            listener.Stop();
        }
    }
}
