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
            ushort[] regs = new ushort[0x10000], coils = new ushort[74];
            coils[0] = 0x4601;   // surface ID 70, rev 1
            coils[1] = 0x0104;   // Modbus address 1, 9600 baud
            coils[4] = 1000;
            coils[6] = 2000;
            regs[1104] = 0x0300; // Running, no sensors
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
                    Assert.True(io.reader.Join(10000));
                    Assert.Equal(24.4, io.boards[0].sigTarget, 1);

                    List<string> msgs = new List<string>();
                    io.listener += (s, e) => { lock (msgs) msgs.Add(((GaugeIOEvent)e).type + " " + ((GaugeIOEvent)e).message); };

                    // A second board at address 2 is set up from the same coils, with its
                    // registers at 3000 and its own voltages (13.0 V, 6.6 V), signal target
                    // (36.7 mA) and run control bit. Its Modbus setting stays address 1, so the
                    // port re-opened after its coil write still reaches the peer. Its upload
                    // writes its own settings at 3000 on and leaves board 1's registers at 1000
                    // alone.
                    byte[] coilBytes = new byte[148];
                    for (int i = 0; i < 74; i++)
                    {
                        coilBytes[2 * i] = (byte)(coils[i] >> 8);
                        coilBytes[2 * i + 1] = (byte)coils[i];
                    }
                    FSKSurface second = new FSKSurface();
                    second.init();
                    second.parseConfigCoils(coilBytes);
                    second.address = 2;
                    second.holdingRegisterBase = 3000;
                    second.lineVolt = 13.0;
                    second.comVolt = 6.6;
                    second.sigTarget = 36.7;
                    second.BoardRunControlRam = true;
                    io.boards.Add(second);
                    io.startUploadConfigModbus(2);
                    Assert.True(GaugeUITests.pump(() => { lock (msgs) return msgs.Contains("1 Complete"); }, 10000), string.Join("\n", msgs));
                    Assert.Equal(new[] { 1, 0x6465, 300, 300, 0 }, new int[] { regs[3000], regs[3001], regs[3002], regs[3102], regs[1002] });
                    lock (msgs) msgs.Clear();

                    io.boards[0].sigTarget = 48.88;
                    io.startUploadConfigModbus(io.boards[0].address);
                    Assert.True(GaugeUITests.pump(() => { lock (msgs) return msgs.Contains("1 Complete"); }, 10000), string.Join("\n", msgs));
                    Assert.Equal(new[] { 400, 400 }, new int[] { regs[1002], regs[1102] });

                    io.close();
                    io = new FSKGaugeIO(GaugeStorageMode.Ram, port);
                    io.readToolInfo();
                    Assert.True(io.reader.Join(10000));
                    Assert.Equal(48.88, io.boards[0].sigTarget, 1);

                    // The board answers its report id and coils, then stops answering: the peer
                    // is stopped once the firmware is reported. The read gives up after three
                    // unanswered status polls, and so does a reboot of that board after it.
                    // Each unanswered read tries 3 sends x 3 waits of 100 ms.
                    io.close();
                    io = new FSKGaugeIO(GaugeStorageMode.Ram, port);
                    io.modBus.modbus_timeout = 100;
                    io.listener += (s, e) =>
                    {
                        string m = ((GaugeIOEvent)e).type + " " + ((GaugeIOEvent)e).message;
                        if (m.StartsWith("1 FIC found firmware"))
                        {
                            running = false;
                            peer.Join(2000);
                        }
                        lock (msgs) msgs.Add(m);
                    };
                    io.readToolInfo();
                    Assert.True(io.reader.Join(20000), string.Join("\n", msgs));
                    Assert.Contains("2 Error Reading Status From FIC", msgs);
                    io.startSurfaceReset(io.boards[0].address);
                    Assert.True(GaugeUITests.pump(() => { lock (msgs) return msgs.Contains("2 FIC did not answer after the reboot"); }, 20000), string.Join("\n", msgs));
                }
                finally
                {
                    running = false;
                    peer.Join(2000);
                }
            }
        }
    }
}
