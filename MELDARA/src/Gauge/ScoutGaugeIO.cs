/*
 * Talks to a Scout surface board over Modbus on a serial port. It reads and writes a configuration
 * block at register 0x5555 and polls a block of readings at 0x4B0 on a background thread.
 * Configuration transfers run on their own threads and report through portUpdate. Each poll hands
 * the caller's UpdateReading delegate a new ScoutSurface. board holds the configuration that
 * ReadModbusConfig fills and UploadModbusConfig serializes, so an upload with no board set fails
 * into the error message.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using MELDARA.Common;

namespace MELDARA.Gauge
{
    public class ScoutGaugeIO : BaseGaugeIO
    {
        public enum uploadType { SPS, RCM, LCD };

        public ScoutSurface board;
        public ScoutSurface scoutSurface = new ScoutSurface();     
        
        public ModBus modBus;

        /// <summary>
        /// Set by StartGetReading and called from the polling thread.
        /// </summary>
        UpdateReading updateReading;

        public delegate void UpdateReading(ScoutSurface board);

        /// <summary>
        /// Kept so StartGetReading can tell whether a polling thread is still alive.
        /// </summary>
        public Thread GetReadings;

        const byte CtrlA = 1;
        const byte CtrlB = 2;
        const byte CtrlC = 3;
        const byte CtrlI = 9;
        const byte CtrlJ = 10;
        const byte CtrlM = 13;
        const byte CtrlQ = 17;
        const byte CtrlS = 19;
        const byte CtrlU = 21;
        const byte CtrlV = 22;
        const byte CtrlW = 23;
        const byte CtrlX = 24;
        const byte CtrlY = 25;
        const byte CtrlZ = 26;

        /// <summary>
        /// Without a port, modBus stays null unless assigned later, so the Modbus methods end in
        /// their error messages.
        /// </summary>
        public ScoutGaugeIO(GaugeStorageMode mode)
            : base("SCOUT", mode, null)
        {
        }

        /// <summary>
        /// Sets DTR on the port and wraps it in the ModBus instance shared by the config read, the
        /// upload and the polling loop.
        /// </summary>
        public ScoutGaugeIO(GaugeStorageMode mode, SerialCommPort port)
            : base("SCOUT", mode, port)
        {
            usesDTR = true;
            port.setDTR();
            modBus = new ModBus(port);
        }

        public void StartModbusConfig()
        {
            Thread thrd = new Thread(new ThreadStart(ReadModbusConfig));
            thrd.Name = "Download Modbus Config";
            thrd.Start();
        }

        public void StartUploadModbusConfig()
        {
            Thread thrd = new Thread(new ThreadStart(UploadModbusConfig));
            thrd.Name = "Upload Modbus Config";
            thrd.Start();
        }

        /// <summary>
        /// No polling thread starts in Calibrate, Audit or Paused mode.
        /// The IsAlive check stops a second polling thread from starting.
        /// </summary>
        public void StartGetReading(UpdateReading update)
        {
            if (readingMode != GaugeReadingMode.Calibrate && readingMode != GaugeReadingMode.Audit && readingMode != GaugeReadingMode.Paused)
            {
                if (GetReadings == null || !GetReadings.IsAlive)
                {
                    // The callback is replaced only when a new thread starts; a call while polling
                    // is running keeps the old one.
                    updateReading = update;
                    GetReadings = new Thread(GetReading);
                    GetReadings.Name = "Getting Reading";
                    GetReadings.Start();
                }

            }
        }

        /// <summary>
        /// Opens Modbus on demand, reads 2 holding registers at 0x5555 and parses the reply data
        /// into board, creating board first if needed. Any exception posts an error message and
        /// skips "Complete".
        /// </summary>
        public void ReadModbusConfig()
        {
            try
            {
                portUpdate((int)ProgressMeterEventType.Progress, "Downloading Configuration");
                if (!modBus.isOpen())
                    modBus.open();

                if (board == null)
                    board = new ScoutSurface();

                modBus.sendCommand(3, (short)0x5555, 2); //read holding registers
                board.parseModbusConfig(modBus.record.data);
            }
            catch
            {
                portUpdate((int)ProgressMeterEventType.Button, "Error reading configuration");
                return;
            }
            portUpdate((int)ProgressMeterEventType.Progress, "Complete");
        }

        /// <summary>
        /// Serializes board through a BinaryWriter into a byte array and sends it to register
        /// 0x5555 with count 1 using Modbus function 6, write single register.
        /// </summary>
        public void UploadModbusConfig()
        {
            try
            {
                portUpdate((int)ProgressMeterEventType.Progress, "Uploading Configuration");
                if (!modBus.isOpen())
                    modBus.open();

                MemoryStream mstream = new MemoryStream(1000);
                BinaryWriter wrtr = new BinaryWriter(mstream);

                board.composeModbusConfig(wrtr);

                byte[] bytes = mstream.ToArray();

                modBus.sendCommandBytes(6, 0x5555, 1, bytes);
            }
            catch
            {
                portUpdate((int)ProgressMeterEventType.Button, "Error uploading configuration");
                return;
            }
            portUpdate((int)ProgressMeterEventType.Progress, "Complete");
        }

        /// <summary>
        /// Polls about every 5 s. Each pass reads 44 holding registers at 0x4B0, decodes eleven
        /// values with Parser.readAltSingle into a new ScoutSurface's lastReading, and passes it to
        /// updateReading. The wait runs in 100 ms steps, so shutdown or a Done, Paused or Error
        /// mode ends the thread within about 100 ms. Any exception posts an error and ends the
        /// thread.
        /// </summary>
        public void GetReading()
        {
            while (!SerialCommPort.shutdown || (readingMode != GaugeReadingMode.Done || readingMode != GaugeReadingMode.Paused || readingMode != GaugeReadingMode.Error))
            {

                DateTime interval;
                try
                {
                if (!modBus.isOpen())
                    modBus.open();

                ScoutSurface brd = new ScoutSurface();
                modBus.sendCommand(3, (short)0x4B0, 44); //read holding registers


                brd.lastReading = new GaugePoint();
                // The reads consume the reply in sequence, so their order fixes which value lands
                // in each field.
                BinaryReader rdr = new BinaryReader(new MemoryStream(modBus.record.data));
                brd.lastReading.CalculatedPressure = Parser.readAltSingle(true, rdr);
                brd.lastReading.CalculatedTemperature = Parser.readAltSingle(true, rdr);
                brd.lastReading.MotorRTDOhms = Parser.readAltSingle(true, rdr);
                brd.lastReading.DischargeCalculatedPressure = Parser.readAltSingle(true, rdr);
                brd.lastReading.VibrationX = Parser.readAltSingle(true, rdr);
                brd.lastReading.Leakage = Parser.readAltSingle(true, rdr);
                brd.lastReading.LineVolt = Parser.readAltSingle(true, rdr);                
                brd.lastReading.lineADC = Parser.readAltSingle(true, rdr);
                brd.lastReading.pressFreq = Parser.readAltSingle(true, rdr);
                brd.lastReading.tempFreq = Parser.readAltSingle(true, rdr);
                brd.lastReading.vibeCalcTe = Parser.readAltSingle(true, rdr);


                // The 5 s wait is measured from here, so time spent in updateReading counts toward
                // it while the Modbus request does not.
                interval = DateTime.Now;

                // updateReading runs on this polling thread, not on the thread that called
                // StartGetReading.
                updateReading(brd);
                }
                catch
                {
                    portUpdate((int)ProgressMeterEventType.Button, "Error reading gauge");
                    return;
                }
               
                do
                {
                    Thread.Sleep(100);
                    if (SerialCommPort.shutdown || readingMode == GaugeReadingMode.Done || readingMode == GaugeReadingMode.Paused || readingMode == GaugeReadingMode.Error)
                        return;

                    DateTime i2 = DateTime.Now;
                    TimeSpan span = i2.Subtract(interval);
                    if (span.TotalMilliseconds >= 5000)
                        break;
                }
                while (true);
            }
        }
    }
}
