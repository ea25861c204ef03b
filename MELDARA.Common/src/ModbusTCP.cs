/*
 * Connects to a Modbus device over TCP and supplies the transport hooks ModbusBase uses to open,
 * send, drain and read. The constructor picks the framing: with the ASCII flag, frames carry a CRC
 * and no transport header, otherwise a transport header and no CRC. open pings the host before
 * connecting and updates the shared static counters. readData polls until enough bytes are
 * buffered or the timeout runs out, then reads only what has arrived.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace MELDARA.Common
{
    public class ModbusTCP : ModbusBase
    {
        private string _ipAddress;
        private ushort _ipPort;
        /// <summary>
        /// Null when no connection has been made or after close; isOpen, writeData and waitForData
        /// check for that.
        /// </summary>
        TcpClient tcpAsyCl;
        private bool openError;
        static private ushort _timeout = 1000;

        private bool _isASCII;
        public bool isASCII
        {
            get { return _isASCII; }
            set { _isASCII = value; }
        }

        public override string portName()
        {
            // Produces the host, then a colon and the port, then a dot and the slave address.
            return string.Format("{0}:{1}.{2}", _ipAddress, _ipPort, address);
        }

        public ModbusTCP(string ip, ushort port, int slaveId, bool isTCPASCII)
        {
            _ipAddress = ip;
            _ipPort = port;
            isASCII = isTCPASCII;
            address = slaveId;
            if (isASCII)
            {
                usesCRC = true;
                usesTransportHdr = false;
            }
            else
            {
                usesCRC = false;
                usesTransportHdr = true;
            }
            // record needs its 255-byte buffer before formatCommand first clears it.
            record = new ModBusRecord() { data = new byte[255] };
        }

        public override bool hasError()
        {
            if (openError)
                return true;
            return false;
        }

        public override bool isOpen()
        {
            if (tcpAsyCl == null)
                return false;

            if (tcpAsyCl.Connected)
                return true;
            return false;
        }

        /// <summary>
        /// Called before each request; it drains unread bytes and replaces record, so the previous
        /// reply is discarded.
        /// </summary>
        public override void clearData()
        {
            while (tcpAsyCl != null && tcpAsyCl.Available > 0)
            {
                tcpAsyCl.GetStream().Read(new byte[tcpAsyCl.Available + 1], 0, tcpAsyCl.Available);
            }
            record = new ModBusRecord() { data = new byte[255] };
        }

        public bool connectToNetwork()
        {
            bool gotConnection = false;
            Ping myPing = new Ping();

            // An exception from the ping lands in open's catch and is counted as a connection
            // failure.
            PingReply reply = myPing.Send(_ipAddress);
            if (reply.Status == IPStatus.Success)
                gotConnection = true;

            return gotConnection;
        }

        /// <summary>
        /// Returns openError, so true means the open failed; an already connected client returns
        /// false at once.
        /// </summary>
        public override bool open()
        {
            openError = false;

            if (tcpAsyCl != null && tcpAsyCl.Connected)
                return openError;

            _opens++;

            if (tcpAsyCl != null)
                close();

            try
            {
                if (!connectToNetwork())
                {
                    _noNetwork++;
                    openError = true;
                    return openError;
                }

                IPEndPoint end = new IPEndPoint(IPAddress.Parse(_ipAddress), _ipPort);

                tcpAsyCl = new TcpClient();
                _new++;
                // A zero linger timeout makes Close reset the connection at once instead of
                // waiting to send unsent data.
                tcpAsyCl.LingerState = new LingerOption(true, 0);
                tcpAsyCl.ReceiveTimeout = _timeout;
                tcpAsyCl.Connect(end);
                _connect++;
            }
            catch
            {
                _connectFail++;
                openError = true;
            }

            return openError;
        }

        public override void close()
        {
            _closes++;

            if (tcpAsyCl != null)
            {
                if (tcpAsyCl.Connected)
                    tcpAsyCl.Client.Shutdown(SocketShutdown.Both);
                tcpAsyCl.Close();
                tcpAsyCl = null;
            }
        }

        public override bool writeData(byte[] data, int size)
        {
            bool written = true;

            if (tcpAsyCl == null)
            {
                written = false;
            }
            else
            {
                try
                {
                    tcpAsyCl.GetStream().Write(data, 0, size);
                }
                catch
                {
                    written = false;
                }
            }
            return written;
        }

        public override int waitForData(int totalTime, int timeInterval)
        {
            if (tcpAsyCl == null)
                return 0;

            // With 1000 ms and a 30 ms step the loop sleeps at most 34 times, stopping early when
            // bytes arrive or on shutdown.
            while (tcpAsyCl != null && tcpAsyCl.Available <= 0 && totalTime > 0 && !SerialCommPort.shutdown)
            {
                Thread.Sleep(timeInterval);
                totalTime -= timeInterval;
            }

            if (tcpAsyCl == null)
                return 0;

            return tcpAsyCl.Available;
        }

        public override int readData(byte[] data, int offset, int expectedBytes, int timeout)
        {
            int dataRead = 0;

            if (tcpAsyCl.Available < expectedBytes)
            {
                waitForData(timeout, 30);
            }

            NetworkStream reader = tcpAsyCl.GetStream();

            int toRead = expectedBytes;

            // Capped at the bytes already buffered, so this may return fewer than expected, or 0,
            // and the caller keeps reading.
            if (toRead > tcpAsyCl.Available)
                toRead = tcpAsyCl.Available;

            if (toRead > 0)
            {
                dataRead = reader.Read(data, offset, toRead);
            }

            return dataRead;
        }
    }
}
