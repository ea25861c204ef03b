/*
 * Tests XModem sending and receiving over a socat pty pair made fresh in a unique temporary folder
 * for each test. transfer opens both ends and runs the transmitter on its own thread while the
 * receiver runs on the test thread. It joins the thread, then hands back the received bytes, the
 * count sent and the sender so that packetsSent can be checked. A separate test checks crc16
 * against the standard CRC-16/XMODEM check value.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using MELDARA.Common;
using Xunit;

namespace Tests.Common
{
    /// <summary>
    /// XModem sender and receiver talk over a pty pair made by socat.
    /// </summary>
    public class XModemTests : IDisposable
    {
        private PtyPair pty;
        private string dir = Path.Combine(Path.GetTempPath(), "xm" + Guid.NewGuid().ToString("N"));

        public XModemTests()
        {
            Directory.CreateDirectory(dir);
            pty = new PtyPair(dir + "/a", dir + "/b");
        }

        public void Dispose()
        {
            pty.Dispose();
        }

        private byte[] transfer(byte[] data, bool useCRC, out int sent, out XModem sender)
        {
            // Both ports close only after the transmit thread has been joined.
            using (SerialPort a = new SerialPort(dir + "/a", 115200), b = new SerialPort(dir + "/b", 115200))
            {
                a.Open();
                b.Open();
                XModem tx = new XModem(a), rx = new XModem(b);
                int n = 0;
                // n is written on the thread and read only after Join.
                Thread t = new Thread(() => n = tx.XmodemTransmit(data, 0, data.Length));
                t.Start();
                // Selects CRC or checksum mode on the receiving side.
                byte[] got = rx.XModemReceive(useCRC);
                t.Join();
                sent = n;
                sender = tx;
                return got;
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void fileArrivesWholeAndPadded(bool useCRC)
        {
            byte[] data = new byte[300];
            new Random(7).NextBytes(data);
            int sent;
            XModem tx;
            byte[] got = transfer(data, useCRC, out sent, out tx);
            Assert.Equal(300, sent);
            // 300 bytes in 128-byte packets need 3 packets, since 3 * 128 = 384.
            Assert.Equal(3, tx.packetsSent);
            // The last packet is padded to full size, so 84 bytes of 0x1A follow the data.
            Assert.Equal(384, got.Length);
            Assert.Equal(data, new ArraySegment<byte>(got, 0, 300));
            Assert.Equal(0x1A, got[383]);
        }

        [Fact]
        public void crcMatchesXModemCheckValue()
        {
            byte[] check = System.Text.Encoding.ASCII.GetBytes("123456789");
            // 0x31C3 is the published CRC-16/XMODEM result for the ASCII string "123456789".
            Assert.Equal(0x31C3, XModem.crc16(check, 0, check.Length));
        }
    }
}
