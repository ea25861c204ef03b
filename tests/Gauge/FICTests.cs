using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;
using MELDARA.Common;
using MELDARA.Gauge;
using Tests.GaugeUI;
using Xunit;

namespace Tests.Gauge
{
    public class FICTests
    {
        // Job 8: an FIC-4000 (surface rev 1, holding registers at 1000) is read and written over
        // Modbus RTU as the FIC Configuration screen joins FSKGaugeIO; its signal target of
        // 48.88 mA (400 counts) comes back as sent.
        [Fact]
        public void ficSignalTargetIsWrittenAndReadBack()
        {
            Db.log();
            string name = "COMFIC" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
            // 0x10000 registers cover every 16-bit Modbus address, so no address the gauge code
            // sends is out of range.
            ushort[] regs = new ushort[0x10000], coils = new ushort[74];
            coils[0] = 0x4601;   // surface ID 70, rev 1
            coils[1] = 0x0104;   // Modbus address 1, 9600 baud
            coils[4] = 1000;
            coils[6] = 2000;
            regs[1104] = 0x0300; // Running, no sensors
            // 200 counts read back as 24.4 mA: 48.88 mA / 400 = 0.1222 mA per count, and 200 ×
            // 0.1222 = 24.44.
            regs[1102] = 200;
            bool running = true;
            using (new PtyPair(name, Path.GetFullPath(name + "P")))
            using (SerialPort b = new SerialPort(Path.GetFullPath(name + "P"), 9600) { ReadTimeout = 300 })
            {
                b.Open();
                Thread peer = new Thread(() => GaugeUITests.modbusPeer(b, regs, () => running, coils, "F4.00 FIC-4000")) { IsBackground = true };
                peer.Start();
                try
                {
                    SerialCommPort port = new SerialCommPort();
                    port.setCommString(name.ToLower() + ",9600;N;8;1;None");
                    port.address = "1";
                    FSKGaugeIO io = new FSKGaugeIO(GaugeStorageMode.Ram, port);
                    io.readToolInfo();
                    // Join waits for the reader thread that readToolInfo starts.
                    Assert.True(io.reader.Join(10000));
                    Assert.Equal(24.4, io.boards[0].sigTarget, 1);

                    List<string> msgs = new List<string>();
                    io.listener += (s, e) => { lock (msgs) msgs.Add(((GaugeIOEvent)e).type + " " + ((GaugeIOEvent)e).message); };
                    io.boards[0].sigTarget = 48.88;
                    io.startUploadConfigModbus(io.boards[0].address);
                    Assert.True(GaugeUITests.pump(() => { lock (msgs) return msgs.Contains("1 Complete"); }, 10000), string.Join("\n", msgs));
                    // The target lands in both 1002 and 1102.
                    Assert.Equal(new[] { 400, 400 }, new int[] { regs[1002], regs[1102] });

                    io.close();
                    // A fresh reader, so the value comes from the peer's registers, not the old
                    // object.
                    io = new FSKGaugeIO(GaugeStorageMode.Ram, port);
                    io.readToolInfo();
                    Assert.True(io.reader.Join(10000));
                    Assert.Equal(48.88, io.boards[0].sigTarget, 1);
                }
                finally
                {
                    // The peer is stopped before the port and pty pair are disposed.
                    running = false;
                    peer.Join(2000);
                }
            }
        }
    }
}
