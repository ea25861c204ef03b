/*
 * Runs LCRMeter against a simulated meter on the far end of a socat pty pair. A peer thread
 * answers until running is cleared; both the test's finally block and Dispose clear it. The three
 * meter calls run in order on one meter and share its state. getInductance(true) fills inductance
 * and resistance. getInductance(false) leaves resistance at zero. getCapacitance fills capacitance
 * and resistance again and clears inductance.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using MELDARA.Common;
using Xunit;

namespace Tests.Common
{
    /// <summary>
    /// LCRMeter reads from a meter peer on a socat pty pair. The peer echoes each command line,
    /// answers "MAIN:MODE?" with its mode and a "MAIN:STAR" trigger with the PRIM and SECO lines of
    /// that mode. SerialCommPort only opens names starting with "COM", so the meter side is linked
    /// under such a name in the working directory.
    /// </summary>
    public class LCRMeterTests : IDisposable
    {
        private PtyPair pty;
        /// <summary>
        /// Starts with "COM" so that SerialCommPort will open it. The GUID suffix keeps links from
        /// different runs apart.
        /// </summary>
        private string name = "COMLCR" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
        private string peerPath;
        /// <summary>
        /// Volatile because the test thread writes it and the peer thread reads it.
        /// </summary>
        private volatile bool running = true;

        public LCRMeterTests()
        {
            // The peer's end of the pair, linked beside the meter's name with a "p" suffix.
            peerPath = Path.GetFullPath(name + "p");
            pty = new PtyPair(name, peerPath);
        }

        public void Dispose()
        {
            running = false;
            pty.Dispose();
        }

        /// <summary>
        /// Builds a command one character at a time and acts on a CR or LF. The empty line left by
        /// CRLF is skipped. Every command is echoed back. "MAIN:MODE:LQ" stores the mode "LQ" (the
        /// text after index 10). A trigger gets PRIM and SECO lines for the stored mode, and any
        /// mode other than LQ or RQ gets the capacitance reply.
        /// </summary>
        private void peer(SerialPort p)
        {
            string mode = "";
            StringBuilder sb = new StringBuilder();
            while (running)
            {
                int c;
                // With ReadTimeout at 200 ms the loop wakes up often enough to notice that running
                // has been cleared.
                try { c = p.ReadChar(); } catch (TimeoutException) { continue; }
                if (c != '\n' && c != '\r') { sb.Append((char)c); continue; }
                string cmd = sb.ToString();
                sb.Clear();
                if (cmd.Length == 0)
                    continue;
                string reply = cmd;
                if (cmd.StartsWith("MAIN:MODE:"))
                    mode = cmd.Substring(10);
                if (cmd == "MAIN:MODE?")
                    reply = "MAIN:MODE " + mode;
                if (cmd == "MAIN:STAR")
                    reply += mode == "LQ" ? "\r\nMAIN:PRIM 12.50mH\r\nMAIN:SECO 3.20" : mode == "RQ" ? "\r\nMAIN:PRIM -4.70ohm\r\nMAIN:SECO 0.01" : "\r\nMAIN:PRIM 470.0nF\r\nMAIN:SECO -0.015";
                p.Write(reply + "\r\n");
            }
        }

        [Fact]
        public void inductanceAndCapacitanceReadingsArePairedByMode()
        {
            using (SerialPort b = new SerialPort(peerPath, 38400) { ReadTimeout = 200 })
            {
                b.Open();
                Thread t = new Thread(() => peer(b));
                t.Start();
                SerialCommPort port = new SerialCommPort();
                port.port = name;
                LCRMeter meter = new LCRMeter(port);
                // Shortens the wait between writes so the test runs quickly.
                meter.writeDelay = 10;

                try
                {
                    // Passing true also measures resistance. The peer sends -4.70ohm, and the
                    // meter reports 4.7, so the sign is dropped.
                    meter.getInductance(true);
                    Assert.False(meter.readTimedOut);
                    Assert.True(meter.inductanceReady && meter.resistanceReady);
                    Assert.Equal(12.5, meter.inductance);
                    Assert.Equal(3.2, meter.inductance_q);
                    Assert.Equal("12.50mH", meter.inductancePrimary);
                    Assert.Equal(4.7, meter.resistance);
                    Assert.Equal(0.01, meter.resistance_q);
                    // The meter closes the port after each reading.
                    Assert.False(port.isOpen());

                    meter.getInductance(false);
                    Assert.False(meter.readTimedOut);
                    // Passing false leaves resistance unread and resets it to 0.
                    Assert.False(meter.resistanceReady);
                    Assert.Equal(0.0, meter.resistance);

                    meter.getCapacitance();
                    Assert.False(meter.readTimedOut);
                    Assert.True(meter.capacitanceReady && meter.resistanceReady);
                    Assert.Equal(470.0, meter.capacitance);
                    // The SECO value -0.015 is reported without its sign.
                    Assert.Equal(0.015, meter.capacitance_q);
                    Assert.Equal(0.0, meter.inductance);
                    Assert.Equal(4.7, meter.resistance);
                }
                finally
                {
                    // Stops the peer and waits for it before the using block disposes the port it
                    // reads from.
                    running = false;
                    t.Join();
                }
            }
        }
    }
}
