/*
 * Talks Modbus through the serial port to a multi-board data logger and fills a DLGauge from its
 * registers. startReadTool opens the link and asks for the report ID up to three times. It then
 * reads the configuration block, the self-test block, one diagnostic block per board and the
 * holding registers, and reports whether a logger answered. setMode reuses or creates the DLGauge
 * and re-reads the same kinds of blocks every pollingInterval milliseconds until readingMode
 * changes or the shared shutdown flag is set. Both paths use the one ModBus object built over the
 * port in the constructor, and both end with readHoldingRegs.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace MELDARA.Gauge
{
    public class DLGaugeIO : BaseGaugeIO
    {
        private const char CalibrateModeCmd = '2';
        private const char AuditModeCmd = '3';
        /// <summary>
        /// Copied into modBus.address at the start of each startReadTool call, so a change takes
        /// effect on the next read.
        /// </summary>
        public int addr  = 1;   // default address
        /// <summary>
        /// Milliseconds slept between passes of the setMode loop; the loop condition is checked
        /// after the sleep, so a mode change can take up to this long to stop polling.
        /// </summary>
        public int pollingInterval = 5000;
        public string reportID;
        private MELDARA.Common.ModBus modBus;

        public DLGaugeIO(GaugeStorageMode mode, MELDARA.Common.SerialCommPort port) : base("DL", mode, port) {
            modBus = new MELDARA.Common.ModBus(port);
        }

        /// <summary>
        /// Reads each board's holding registers in blocks of up to 108, skipping blocks that hold
        /// no enabled RAM channel. Board b starts at address 1001 + 1000·b, and start is the first
        /// of the four channel addresses a block covers. len steps 433, 325, 217, 109, 1, so five
        /// blocks run with start 32, 36, 40, 44, 48, at addresses 1001, 1109, 1217, 1325, 1433 for
        /// board 0.
        /// </summary>
        private void readHoldingRegs(DLGauge dl)
        {
            int start = 32;
            int localAddr;

            // read holding registers
            for (int board = 0; board < dl.boardCount; board++) {
                start = 32;
                localAddr = 1001 + board * 1000;
                int len = 433;
                int readSize = 108;
                while (len >= 0) {
                    FSKSurface s = dl.boards[board];
                    bool needed = false;
                    foreach (FSKChannel c in s.ramChannels) {
                        if (c.addr >= start && c.addr < start + 4 && c.enabled) {
                            needed = true;
                            break;
                        }
                    }
                    if (needed) {
                        // (48 - start + 1) · 27 is 459 at start 32 and first drops below 108 at
                        // start 48, where it gives 27, so only the final block is shortened, to 27
                        // registers.
                        int lastCompleteReading = (48 - start + 1) * 27;
                        if (readSize > lastCompleteReading) {
                            readSize = lastCompleteReading;
                        }
                        // A failed request is skipped without an error, and localAddr still
                        // advances below, so later blocks keep their fixed addresses.
                        if (modBus.sendCommand(3, (short)localAddr, readSize)) {
                            dl.parseHoldingReg(localAddr, modBus.record.data);
                        }
                    }
                    localAddr += readSize;
                    len -= readSize;
                    start += 4;
                }
            }

            // The no-argument overload runs once, after every board's blocks have gone through the
            // two-argument one.
            dl.parseHoldingReg();
        }

        #region BaseGaugeIO Members

        /// <summary>
        /// Any exception inside the try records the exception message and Modbus address as the
        /// error, and the final status update is skipped.
        /// </summary>
        public override void startReadTool() {
            readingMode = GaugeReadingMode.Info;

            clearErrors();
            int count = 0;

            modBus.useDTR = false;

            try {
                modBus.address = addr;
                if(!modBus.isOpen()) { 
                    modBus.open();
                }

                // If the link can't be opened, the port is closed and the method returns without
                // reporting a status.
                if(!modBus.isOpen() || modBus.hasError())
                {
                    string msg = string.Format("Error Opening Modbus {0}. Adr={1} {2}", port.getPortName(), addr, port.getError());
                    setError(msg);
                    port.close();
                    return;
                }

                port.binaryClear();
                port.setToBinary(17000);
                // Up to three getInfo attempts. The loop exits early only on an exact match with
                // DL4200 followed by a NUL character; after three misses, any non-empty reply
                // still goes on.
                int tries = 3;
                do {
                    port.binaryClear();
                    modBus.getInfo();
                    reportID = modBus.reportID.Trim();
                    if (reportID.Equals("DL4200" + '\0')) {
                        break;
                    }
                } while (--tries > 0);

                // An empty report ID means no logger answered: no DLGauge is made and tool is left
                // as it was.
                if (reportID.Length > 0)
                {
                    DLGauge a = new DLGauge();
                    tool = a;
                    a.reportID = reportID;

                    port.binaryClear();
                    // read the configuration and calibration numbers
                    tries = 3;
                    int tmpAddr;
                    // The configuration block at register 0 is retried up to three times, stopping
                    // once parsing has moved a.started away from DateTime.MinValue.
                    do {
                        if (modBus.sendCommand(3, 0, 101)) {  // info
                            a.parseCoilReg(0, modBus.record.data);
                        }
                        if (a.started != DateTime.MinValue)
                            break;
                    } while (--tries > 0);

                    port.binaryClear();
                    // read selfTest
                    int localAddr = 200;
                    if (modBus.sendCommand(3, (short)localAddr, 50)) {
                        a.parseCoilReg(localAddr, modBus.record.data);
                    }

                    //read Global diagnostic
                    tmpAddr = 500;
                    // Diagnostic blocks sit 100 registers apart, one per board (500 for board 0,
                    // 600 for board 1), so boardCount must already be set by the configuration
                    // parse.
                    for (int i = 0; i < a.boardCount; i++) {
                        port.binaryClear();
                        if (modBus.sendCommand(3, (short)tmpAddr, 20)) {
                            a.parseCoilReg(tmpAddr, modBus.record.data);
                        }

                        tmpAddr += 100;
                    }

                    readHoldingRegs(a);
                    count++;
                }
                close();
                hasShowData = true;
                // count reflects whether a logger replied, so the message reports it with status 3,
                // or 0 with status 4.
                portUpdate(count>0 ? 3 : 4, string.Format("Found {0} Data Logger on Port {1},{2}\n", count, port.getPortName(), port.comString));
            } catch(Exception e) { //error reading port
                setError(string.Format("Error reading port {0} Address {1}", e.Message, modBus.address));
                return;
            }
        }

        public override void startCalibrationMode() {
            setMode(CalibrateModeCmd);
        }

        public override void startAuditMode() {
            setMode(AuditModeCmd);
        }

        #endregion
        /// <summary>
        /// Each pass re-reads the configuration (0, 101 registers), self-test (200, 124),
        /// diagnostic blocks at 500 and 600 and the holding registers into the same DLGauge, then
        /// sleeps. It runs on the caller's thread until readingMode differs from its value at entry
        /// or shutdown is set. An exception ends it with no error recorded.
        /// </summary>
        public void setMode(int mode)
        {
            GaugeReadingMode prevMode = readingMode;
            port.open();

            if (port.hasError())
            {
                string err = string.Format("Error opening port: {0}\n", port.getError());
                setError(err);
                return;
            }

            // The cast below sits outside the try, so tool must be null or a DLGauge.
            DLGauge a;
            if (tool != null)
            {
                a = (DLGauge)tool;
            }
            else
            {
                a = new DLGauge();
                tool = a;
            }

            port.clearBuffer();

            string info = null;

            try
            {
                do
                {
                    if (modBus.sendCommand(3, 0, 101))
                    {  // info
                        a.parseCoilReg(0, modBus.record.data);
                    }
                    if (modBus.sendCommand(3, 200, 124))
                    {
                        a.parseCoilReg(200, modBus.record.data);
                    }
                    if (modBus.sendCommand(3, 500, 20))
                    {
                        a.parseCoilReg(500, modBus.record.data);
                    }
                    if (modBus.sendCommand(3, 600, 20))
                    {
                        a.parseCoilReg(600, modBus.record.data);
                    }

                    readHoldingRegs(a);

                    portUpdate(0, info);

                    if (readingMode == prevMode)
                        Thread.Sleep(pollingInterval);
                } while (readingMode == prevMode && !MELDARA.Common.SerialCommPort.shutdown);
            }
            catch
            {
            }
        }
    }
}
