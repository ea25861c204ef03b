using System;
using System.Collections.Generic;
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

namespace Tests.Cal
{
    public class ControllerTests
    {
        [Fact]
        public void factoryPicksTheClassAndParsesRecords()
        {
            Db.log();
            // The class depends on the model as well as the type: Fluke 289 and Fluke 1524, both
            // of type Meter, give different classes.
            Assert.IsType<ESPController>(ControllerTypes.getController("ESP Tester", "Pressure"));
            Assert.True(ControllerTypes.getController("QTD-100", "Temp").isTempController());
            Assert.IsType<FlukeMeter>(ControllerTypes.getController("Fluke 289", "Meter"));
            Assert.IsType<TempController>(ControllerTypes.getController("Fluke 1524", "Meter"));
            Assert.IsType<PressController>(ControllerTypes.getController("DH Budenberg", "Pressure"));
            Assert.IsType<AgilentMeter>(ControllerTypes.getController("Agilent Meter", "Meter"));
            Assert.IsType<AgilentCounter>(ControllerTypes.getController("Agilent Counter", "Meter"));
            Assert.IsType<AgilentPower>(ControllerTypes.getController("Agilent Supply", "Power"));
            Assert.IsType<AgilentSwitch>(ControllerTypes.getController("Agilent Switch", "Relay"));
            Assert.True(ControllerTypes.getController("HP 34970A", "Temperature").tempControllerFlag);
            // A Relay board falls back to the base Controller class, while type Other gives no
            // controller at all.
            Assert.Equal(typeof(Controller), ControllerTypes.getController("Board", "Relay").GetType());
            Assert.Null(ControllerTypes.getController("Board", "Other"));

            // The fields after Controller= are name, type, model, serial number and comm, then
            // semicolon-separated key=value settings: visa sets ioType and channel sets the
            // channel.
            Controller c = ControllerTypes.getController("Controller=Bath 2,Temp,Eurotherm 2404,T9,COM6,visa=ASRL6;channel=2");
            Assert.IsType<TempController>(c);
            Assert.Equal("Bath 2", c.getName());
            Assert.Equal("Eurotherm 2404", c.model);
            Assert.Equal("T9", c.serialNumber);
            Assert.Equal("COM6", c.comm);
            Assert.Equal("ASRL6", c.ioType);
            Assert.Equal(2, c.channel);
        }

        [Fact]
        public void controllersTableLoadsByLocation()
        {
            Db.open();
            // The random location keeps this run's four controllers apart from rows left by other
            // runs.
            string loc = "L" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string row = "Insert into Controllers (Location,Type,Model,SerialNumber,Comm,Config,Name,Enabled,IsModbus,ModbusAddress,Multiplier,MinSetPoint) values ('" + loc + "',";
            Db.exec("CalData", row + "'Pressure','PPCH','1234-B','COM5','','','Y','N',0,1,14.7)");
            Db.exec("CalData", row + "'Temp','Eurotherm 2404','T9','COM6','channel=2','Bath 1','Y','Y',3,0.1,-40)");
            Db.exec("CalData", row + "'Relay','Board','R1','COM8','','Relays','N','N',0,1,0)");
            // The factory has no class for this Other/Unknown row, and the Relay row above is
            // disabled.
            Db.exec("CalData", row + "'Other','Unknown','U1','','','','Y','N',0,1,0)");
            int id = DataConnections.getConnection("CalData").getID("Controllers", "ControllerID", "Location='" + loc + "' and Model='PPCH'");
            // The PPCH controller gets two certificates, and the later one must be the one loaded.
            Db.exec("CalData", "Insert into ControllerNIST (ControllerID,Certificate,CalibrationDate,DueDate) values (" + id + ",'C-OLD','2023-01-01','2024-01-01')");
            Db.exec("CalData", "Insert into ControllerNIST (ControllerID,Certificate,CalibrationDate,DueDate) values (" + id + ",'C-NEW','2024-01-01','2025-01-01')");

            List<Controller> list = new List<Controller>();
            ControllerTypes.getControlList(list, loc);
            // Three of the four rows load: the Unknown row, for which the factory returns null, is
            // dropped, while the disabled Relay row stays.
            Assert.Equal(3, list.Count);
            PressController p = Assert.IsType<PressController>(list.Single(c => c.model == "PPCH"));
            Assert.Equal(id, p.controllerID);
            // The Comm column is kept as defaultComm.
            Assert.Equal("COM5", p.defaultComm);
            Assert.Equal(14.7, p.MinSetPoint);
            Assert.Equal("C-NEW", p.nistInfo.certificate);
            Assert.Equal(new DateTime(2025, 1, 1), p.nistInfo.dueDate);
            TempController t = Assert.IsType<TempController>(list.Single(c => c.name == "Bath 1"));
            // The 'Y' flags read as true, and Config 'channel=2' sets the channel just as it does
            // in a record string.
            Assert.True(t.tempControllerFlag && t.isModbus && t.enabled);
            Assert.Equal(3, t.modbusAddress);
            Assert.Equal(0.1, t.multiplier);
            Assert.Equal(2, t.channel);
            // A controller with no ControllerNIST rows has a null nistInfo.
            Assert.Null(t.nistInfo);

            // The list then holds only the enabled controllers, Pressure and Temp, and the
            // disabled Relay is gone.
            ControllerTypes.getAvailableControlList(list, loc);
            Assert.Equal(new[] { "Pressure", "Temp" }, list.Select(c => c.type));
            // getFromName finds a controller by its model and serial number joined with a hyphen.
            Assert.Equal(id, ControllerTypes.getFromName("PPCH-1234-B", "", loc).controllerID);
        }

        /// <summary>
        /// The meter asks for a voltage over VISA; the instrument, played by a TCP peer, answers.
        /// </summary>
        [Fact]
        public void agilentMeterReadsVoltageOverVisa()
        {
            Db.log();
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Environment.SetEnvironmentVariable("VISA_STUB_PORT", ((IPEndPoint)l.LocalEndpoint).Port.ToString());
            string asked = null;
            // The peer plays the meter: it reads the query line, answers with a voltage in
            // scientific notation, then reads until the meter closes the socket.
            Thread peer = new Thread(() =>
            {
                using (TcpClient c = l.AcceptTcpClient())
                {
                    StreamReader r = new StreamReader(c.GetStream());
                    asked = r.ReadLine();
                    byte[] b = Encoding.ASCII.GetBytes("+1.234500E+00\n");
                    c.GetStream().Write(b, 0, b.Length);
                    // Draining keeps the socket open until close, after which the thread ends by
                    // itself and Join can return.
                    while (r.ReadLine() != null) { }
                }
            });
            peer.Start();
            AgilentMeter m = (AgilentMeter)ControllerTypes.getController("Agilent Meter", "Meter");
            m.init();
            Assert.True(m.open(), m.lastError);
            m.getReading();
            // The stored text is the value rounded to two decimals plus a line feed, while reading
            // keeps the full 1.2345.
            Assert.Equal("1.23\n", m.getLastReading());
            Assert.Equal(1.2345, m.reading, 6);
            // ReadLine drops the terminator, so asked holds only the command.
            Assert.Equal("MEASure:VOLTage?", asked);
            m.close();
            // Closing the meter's session ended the peer's drain loop, so the thread can be
            // joined.
            peer.Join(3000);
            l.Stop();
        }

        // A QTD gauge on a socat pty pair answers '2' (temperature) with a good check byte and '3'
        // (pressure) with a bad one (its value bytes sum to 0x0A); the bad reply reads as Int32.MaxValue.
        [Fact]
        public void qtdReplyWithBadCheckByteIsRefused()
        {
            Db.log();
            string name = "COMQTD" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
            // The pty pair links the port under the random name to a twin at that name plus P,
            // which the test opens as the gauge's end.
            using (new PtyPair(name, Path.GetFullPath(name + "P")))
            using (SerialPort g = new SerialPort(Path.GetFullPath(name + "P"), 19200) { ReadTimeout = 3000 })
            {
                g.Open();
                Thread peer = new Thread(() =>
                {
                    try
                    {
                        // Each request is one byte. For '2' the reply 12 34 56 78 carries check
                        // byte 0x14, the low byte of 0x12+0x34+0x56+0x78 = 0x114; for '3' the
                        // reply 01 02 03 04 carries 0 where the low byte of its sum is 0x0A.
                        for (int i = 0; i < 2; i++)
                            g.Write(g.ReadByte() == '2' ? new byte[] { 0x12, 0x34, 0x56, 0x78, 0x14 } : new byte[] { 1, 2, 3, 4, 0 }, 0, 5);
                    }
                    catch (TimeoutException) { }
                }) { IsBackground = true };
                peer.Start();
                SerialCommPort port = new SerialCommPort();
                port.setCommString(name.ToLower() + ",19200;N;8;1;None");
                QTDGaugeIO io = new QTDGaugeIO(GaugeStorageMode.Ram, port) { pollingInterval = 1000 };
                port.open();
                port.setToBinary(20);
                io.GetReading();
                io.close();
                peer.Join(3000);
                // The four value bytes are taken most significant first, giving 0x12345678.
                Assert.Equal((double)0x12345678, io.lastCombinedPoint.dischTempFreq);
                // The reply whose check byte fails is stored as Int32.MaxValue instead of as its
                // bytes.
                Assert.Equal((double)int.MaxValue, io.lastCombinedPoint.dischPressFreq);
            }
        }

        // A QTA read through an Agilent switch and counter, each a VISA session to one TCP peer that
        // answers the counter's READ? with a count; a reset ends the running read.
        [Fact]
        public void qtaResetStopsARunningRead()
        {
            Db.log();
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Environment.SetEnvironmentVariable("VISA_STUB_PORT", ((IPEndPoint)l.LocalEndpoint).Port.ToString());
            Thread peer = new Thread(() =>
            {
                // The switch and the counter each open a VISA session, so the peer accepts two
                // connections in the order they are opened; the switch connection is held but
                // never read.
                using (TcpClient sw = l.AcceptTcpClient())
                using (TcpClient c = l.AcceptTcpClient())
                {
                    StreamReader r = new StreamReader(c.GetStream());
                    byte[] b = Encoding.ASCII.GetBytes("+1.000000E+04\n");
                    try
                    {
                        // Only READ? gets an answer, 1.0E4, which later shows up as a tempFreq of
                        // 10000; other commands get no reply.
                        for (string s = r.ReadLine(); s != null; s = r.ReadLine())
                            if (s == "READ?")
                                c.GetStream().Write(b, 0, b.Length);
                    }
                    catch (IOException) { }
                }
            }) { IsBackground = true };
            peer.Start();
            QTAGaugeIO io = new QTAGaugeIO(GaugeStorageMode.Ram);
            io.agilentSwitch = (AgilentSwitch)ControllerTypes.getController("Agilent Switch", "Relay");
            io.agilentCounter = (AgilentCounter)ControllerTypes.getController("Controller=Counter,Meter,Agilent Counter,C1,,visa=TCPIP0::Counter1");
            io.agilentSwitch.init();
            io.agilentCounter.init();
            io.setTool(new QTAGauge { serialNumber = "QA1", position = "1001" });
            // Calibration mode starts the reader thread that polls the counter; the wait below
            // lasts until it stores a first point, and a timeout reports the gauge's error
            // message.
            io.setCalibrationMode();
            Assert.True(SpinWait.SpinUntil(() => io.lastCombinedPoint != null, 20000), io.getErrorMsg());
            Assert.Equal(10000, io.lastCombinedPoint.tempFreq);
            io.resetGauge();
            // resetGauge must end the running reader, so the thread is expected to finish within
            // 10 seconds.
            bool ended = io.reader.Join(10000);
            io.readingMode = GaugeReadingMode.Done; // ends an unmended read
            Assert.True(ended);
            peer.Join(3000);
            l.Stop();
        }
    }
}
