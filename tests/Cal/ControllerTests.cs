using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MELDARA.Cal;
using MELDARA.Common;
using Xunit;

namespace Tests.Cal
{
    /// <summary>
    /// Checks that ControllerTypes picks a controller class from model and type, and builds
    /// controllers from record strings and from the Controllers table.
    /// </summary>
    public class ControllerTests
    {
        [Fact]
        public void factoryPicksTheClassAndParsesRecords()
        {
            Db.log();
            Assert.IsType<ESPController>(ControllerTypes.getController("ESP Tester", "Pressure"));
            Assert.True(ControllerTypes.getController("QTD-100", "Temp").isTempController());
            Assert.IsType<FlukeMeter>(ControllerTypes.getController("Fluke 289", "Meter"));
            // A Fluke 1524 under type "Meter" still comes back as a TempController, so the model
            // decides the class here, not the type.
            Assert.IsType<TempController>(ControllerTypes.getController("Fluke 1524", "Meter"));
            Assert.IsType<PressController>(ControllerTypes.getController("DH Budenberg", "Pressure"));
            Assert.IsType<AgilentMeter>(ControllerTypes.getController("Agilent Meter", "Meter"));
            Assert.IsType<AgilentCounter>(ControllerTypes.getController("Agilent Counter", "Meter"));
            Assert.IsType<AgilentPower>(ControllerTypes.getController("Agilent Supply", "Power"));
            Assert.IsType<AgilentSwitch>(ControllerTypes.getController("Agilent Switch", "Relay"));
            Assert.True(ControllerTypes.getController("HP 34970A", "Temperature").tempControllerFlag);
            // A model with no class of its own falls back to the base Controller when the type is
            // known; the unknown type "Other" gives null.
            Assert.Equal(typeof(Controller), ControllerTypes.getController("Board", "Relay").GetType());
            Assert.Null(ControllerTypes.getController("Board", "Other"));

            // Record layout: "Controller=" then name, type, model, serial number and comm, then
            // semicolon-separated key=value pairs where visa sets ioType and channel sets channel.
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
            // A fresh location per run keeps rows left by earlier runs out of the lists, since
            // nothing here deletes them.
            string loc = "L" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string row = "Insert into Controllers (Location,Type,Model,SerialNumber,Comm,Config,Name,Enabled,IsModbus,ModbusAddress,Multiplier,MinSetPoint) values ('" + loc + "',";
            Db.exec("CalData", row + "'Pressure','PPCH','1234-B','COM5','','','Y','N',0,1,14.7)");
            Db.exec("CalData", row + "'Temp','Eurotherm 2404','T9','COM6','channel=2','Bath 1','Y','Y',3,0.1,-40)");
            Db.exec("CalData", row + "'Relay','Board','R1','COM8','','Relays','N','N',0,1,0)");
            Db.exec("CalData", row + "'Other','Unknown','U1','','','','Y','N',0,1,0)");
            int id = DataConnections.getConnection("CalData").getID("Controllers", "ControllerID", "Location='" + loc + "' and Model='PPCH'");
            // Two certificates for the same controller; the one with the later dates (C-NEW) must
            // be the one attached.
            Db.exec("CalData", "Insert into ControllerNIST (ControllerID,Certificate,CalibrationDate,DueDate) values (" + id + ",'C-OLD','2023-01-01','2024-01-01')");
            Db.exec("CalData", "Insert into ControllerNIST (ControllerID,Certificate,CalibrationDate,DueDate) values (" + id + ",'C-NEW','2024-01-01','2025-01-01')");

            List<Controller> list = new List<Controller>();
            ControllerTypes.getControlList(list, loc);
            // The "Other" row has no controller class and is skipped; the disabled relay is still
            // counted here.
            Assert.Equal(3, list.Count);
            PressController p = Assert.IsType<PressController>(list.Single(c => c.model == "PPCH"));
            Assert.Equal(id, p.controllerID);
            Assert.Equal("COM5", p.defaultComm);
            Assert.Equal(14.7, p.MinSetPoint);
            Assert.Equal("C-NEW", p.nistInfo.certificate);
            Assert.Equal(new DateTime(2025, 1, 1), p.nistInfo.dueDate);
            TempController t = Assert.IsType<TempController>(list.Single(c => c.name == "Bath 1"));
            Assert.True(t.tempControllerFlag && t.isModbus && t.enabled);
            Assert.Equal(3, t.modbusAddress);
            Assert.Equal(0.1, t.multiplier);
            Assert.Equal(2, t.channel);
            // Bath 1 has no ControllerNIST rows, so nistInfo stays null.
            Assert.Null(t.nistInfo);

            ControllerTypes.getAvailableControlList(list, loc);
            // The available list keeps only enabled controllers, so the disabled relay drops out,
            // and the order must be Pressure then Temp.
            Assert.Equal(new[] { "Pressure", "Temp" }, list.Select(c => c.type));
            // The name looked up is model and serial joined by a hyphen: "PPCH" + "-" + "1234-B".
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
            // Port 0 lets the OS choose a free port; VISA_STUB_PORT hands that port to the meter's
            // VISA connection.
            Environment.SetEnvironmentVariable("VISA_STUB_PORT", ((IPEndPoint)l.LocalEndpoint).Port.ToString());
            string asked = null;
            Thread peer = new Thread(() =>
            {
                using (TcpClient c = l.AcceptTcpClient())
                {
                    StreamReader r = new StreamReader(c.GetStream());
                    asked = r.ReadLine();
                    byte[] b = Encoding.ASCII.GetBytes("+1.234500E+00\n");
                    c.GetStream().Write(b, 0, b.Length);
                    // Keeps the connection open until the meter closes its side, then lets the
                    // peer thread end.
                    while (r.ReadLine() != null) { }
                }
            });
            peer.Start();
            AgilentMeter m = (AgilentMeter)ControllerTypes.getController("Agilent Meter", "Meter");
            m.init();
            Assert.True(m.open(), m.lastError);
            m.getReading();
            // The last reading is text rounded to two decimals with a newline, while reading keeps
            // the full 1.2345.
            Assert.Equal("1.23\n", m.getLastReading());
            Assert.Equal(1.2345, m.reading, 6);
            Assert.Equal("MEASure:VOLTage?", asked);
            m.close();
            // A bounded join keeps a peer still waiting for input from hanging the test.
            peer.Join(3000);
            l.Stop();
        }
    }
}
