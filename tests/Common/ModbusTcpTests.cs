/*
 * Serves a fixed table of four registers from a one-shot Modbus TCP peer on a loopback port the OS
 * picks. The test reads two registers from address 1 and expects 0x00FF and 0xBEEF as big-endian
 * bytes. The peer must be accepting before the client sends, and close runs before Join.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MELDARA.Common;
using Xunit;

namespace Tests.Common
{
    /// <summary>
    /// ModbusTCP reads holding registers from a small Modbus TCP peer on 127.0.0.1.
    /// </summary>
    public class ModbusTcpTests
    {
        static readonly ushort[] registers = { 0x1234, 0x00FF, 0xBEEF, 0x0001 };

        /// <summary>
        /// Reads exactly one 12-byte request: a 7-byte MBAP header, a function code, then a start
        /// address and a count. It answers it and closes.
        /// </summary>
        private static void serve(TcpListener listener)
        {
            using (TcpClient c = listener.AcceptTcpClient())
            {
                NetworkStream s = c.GetStream();
                byte[] req = new byte[12];
                // Read may return only part of the request, so the loop continues until all 12
                // bytes are in.
                for (int n = 0; n < 12; )
                    n += s.Read(req, n, 12 - n);
                // Start and count are big-endian. The test's request gives start 1 and count 2,
                // which selects registers[1] and registers[2].
                int start = (req[8] << 8) | req[9], count = (req[10] << 8) | req[11];
                // A 9-byte header plus 2 bytes per register; a count of 2 gives 13 bytes.
                byte[] reply = new byte[9 + count * 2];
                // Echoes the transaction and protocol IDs. Byte 4, the high byte of the length,
                // stays 0.
                Array.Copy(req, 0, reply, 0, 4);
                // The length counts the unit ID, the function code, the byte count and the data: 3
                // + 4 = 7.
                reply[5] = (byte)(3 + count * 2);
                reply[6] = req[6];
                reply[7] = req[7];
                reply[8] = (byte)(count * 2);
                for (int i = 0; i < count; i++)
                {
                    reply[9 + 2 * i] = (byte)(registers[start + i] >> 8);
                    reply[10 + 2 * i] = (byte)registers[start + i];
                }
                s.Write(reply, 0, reply.Length);
                // Keeps the connection open long enough for the client to read the reply before
                // the using block closes it.
                Thread.Sleep(200);
            }
        }

        [Fact]
        public void holdingRegistersAreRead()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Thread peer = new Thread(() => serve(listener));
            peer.Start();
            // Port 0 was given to the listener, so the port the OS actually bound is read back
            // from LocalEndpoint.
            ModbusTCP mb = new ModbusTCP("127.0.0.1", (ushort)((IPEndPoint)listener.LocalEndpoint).Port, 1, false);
            Assert.True(mb.sendCommand(ModbusBase.cmd_MBReadRegs, 1, 2));
            // Two registers come back as 4 data bytes.
            Assert.Equal(4, mb.record.datalen);
            Assert.Equal(new byte[] { 0x00, 0xFF, 0xBE, 0xEF }, new ArraySegment<byte>(mb.record.data, 0, 4));
            mb.close();
            peer.Join();
            listener.Stop();
        }
    }
}
