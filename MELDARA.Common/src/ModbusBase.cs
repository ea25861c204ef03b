/*
 * Builds Modbus request frames, sends them through overridable transport hooks and parses the
 * replies into a shared ModBusRecord. Framing depends on two flags: usesCRC appends a CRC-16, and
 * usesTransportHdr prefixes a 6-byte header carrying a transaction id, protocol id and length.
 * sendCommandBytes drives the exchange in this order: open, clearData, formatCommand, writeData,
 * readData in a loop, then decodeResponse. When maxRegisterReadGroup is set, reads are split into
 * chunks whose data is concatenated back into record. The base transport hooks only report
 * failure; a subclass supplies the real I/O.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace MELDARA.Common
{
    public class ModbusBase
    {
        public const byte ModbusRegSize = 2;
        public const byte ModbusRegsIO_Max = 100;
        public const byte ModbusAddr_Min = 1;
        public const byte ModbusAddr_Max = 254;
        public const byte ModbusAddr_Default = 1;

        public const byte cmd_MBNone = 0;
        public const byte cmd_MBReadCoil = 1;
        public const byte cmd_MBReadDiscreteInputs = 2;
        public const byte cmd_MBReadRegs = 3;
        public const byte cmd_MBReadInputRegs = 4;
        public const byte cmd_MBForceCoil = 5;
        public const byte cmd_MBWriteReg = 6;
        public const byte cmd_MBPresetCoils = 15;
        public const byte cmd_MBPresetRegs = 16;

        public const byte cmd_MBReportID = 17;
        public const byte cmd_MBReadWriteMutlipleRegs = 23;
        public const byte cmd_MBReadFifoQ = 24;
        public const byte cmd_MBErrMask = 0x80;

        /// <summary>
        /// Static, so every instance draws from one counter; formatCommand post-increments it per
        /// request, and decodeResponse expects the reply to carry the value just used.
        /// </summary>
        protected static ushort transid = 1;

        /// <summary>
        /// Static counters shared by all instances, bumped by the subclass connection code and
        /// written into the failure log messages.
        /// </summary>
        public static ushort _opens = 0;
        public static ushort _closes = 0;
        public static ushort _new = 0;
        public static ushort _connect = 0;
        public static ushort _connectFail = 0;
        public static ushort _noNetwork = 0;

        /// <summary>
        /// Parallel to commandLength by index; getCommandLength searches here and returns the entry
        /// at the same position.
        /// </summary>
        private byte[] commandList = new byte[8] { cmd_MBReadCoil, cmd_MBReadRegs, cmd_MBForceCoil, cmd_MBWriteReg, cmd_MBPresetCoils, cmd_MBPresetRegs, cmd_MBReportID, cmd_MBReadFifoQ };
        private byte[] commandLength = new byte[8] { 6, 6, 6, 6, 7, 7, 2, 4 };

        /// <summary>
        /// Same order as commandList, so index i describes commandList[i].
        /// </summary>
        public static string[] commandDesc = new string[8] { "Read Coil(s)", 
			"Read Register(s)", "Force Coil(s)", "Write Register(s)", "Preset Coil(s)", 
			"Preset Register(s)", "Report ID", "Read Fifo Queue" };

        /// <summary>
        /// With usesTransportHdr, picks the frame layout used when building, sizing and decoding
        /// every packet.
        /// </summary>
        public bool usesCRC = true;
        public bool usesTransportHdr = false;
        /// <summary>
        /// Holds the last request's address and code and, after decoding, the reply data; it is
        /// overwritten on every command.
        /// </summary>
        public ModBusRecord record;
        public int modbus_timeout = 1000;
        public int protocolId;
        /// <summary>
        /// Zero or less disables chunking; a positive value caps how many registers one read
        /// request asks for.
        /// </summary>
        public int maxRegisterReadGroup  = 0;

        public string reportID;

        public int address;

        /// <summary>
        /// Base defaults report failure (not open, has error, nothing written or read), so
        /// sendCommandBytes returns false here unless a subclass overrides the transport.
        /// </summary>
        public virtual bool open()
        {
            return false;
        }

        public virtual void close()
        {

        }

        public virtual bool isOpen()
        {
            return false;
        }

        public virtual bool hasError()
        {
            return true;
        }

        public virtual bool writeData(byte[] data, int size)
        {
            return false;
        }

        public virtual int waitForData(int totalTime, int timeInterval)
        {
            return 0;
        }

        public virtual int readData(byte[] data, int offset, int expected, int timeout)
        {
            return 0;
        }

        public virtual void clearData()
        {
        }

        public virtual string portName()
        {
            return "Base";
        }

        public virtual string getError()
        {
            return "";
        }

        /// <summary>
        /// A start of -1 makes formatCommand omit the address field, and the returned text is only
        /// the first datalen bytes of the decoded reply, read as ASCII.
        /// </summary>
        public virtual string getInfo()
        {
            sendCommand(cmd_MBReportID, -1, 0,"");

            reportID = Encoding.ASCII.GetString(record.data, 0, (int)record.datalen);
            return reportID;
        }

        public virtual bool sendCommand(byte cmd, short start, int noRegs)
        {
            return sendCommand(cmd, start, noRegs, "");
        }

        // start reg in 0 array format
        public virtual bool sendCommand(byte cmd, int pStartAddr, int noRegs, string modRegs)
        {
            byte[] modRegValues = HelperTools.StringToByteArray(modRegs);

            return sendCommandBytes(cmd, pStartAddr, noRegs, modRegValues);
        }

        // start reg in 0 array format
        public virtual bool sendCommandBytes(byte cmd, int pStartAddr, int noRegs, byte[] modRegValues)
        {
            bool success = true;
            // Placeholder only; formatCommand recomputes it for each request through its out
            // parameter.
            int minPacketSize = noRegs * 2 + 3 + (usesCRC ? 2 : 0);

            // The return value is not used; whether a connection exists is judged by isOpen alone.
            open();

            if (!isOpen())
            {
				Logger.writeItem("ModbusBase.sendCommandBytes",
					                string.Format("Not connected after open.. _new {0} Opens {1} Connects {2} Conn Fails {3} Closes {4} No Network {5}\r\n",
						                _new, _opens, _connect, _connectFail, _closes, _noNetwork));
				return false;
            }

            // Declared once outside the chunk loop, so its three attempts are counted across all
            // chunks rather than reset per chunk; only failed attempts consume them.
            int retryCnt = 3;
            int startAddr = pStartAddr;
            int numRegRemaining = noRegs;
            bool isReadCmd = (cmd == cmd_MBReadCoil || cmd == cmd_MBReadRegs || cmd == cmd_MBReadInputRegs);
            bool complete = false;
            int maxReg = noRegs;
            MemoryStream ms = null;
            BinaryWriter writer = null;

            do
            {
                // test max register read size
                if (isReadCmd && maxRegisterReadGroup > 0)
                {
                    // Example: 250 registers with a group of 100 gives chunks of 100, 100 and 50
                    // at start, start+100 and start+200.
                    if (numRegRemaining > maxRegisterReadGroup)
                        maxReg = maxRegisterReadGroup;
                    else
                        maxReg = numRegRemaining;

                    // Chunk replies accumulate in this stream and replace record.data once every
                    // chunk has succeeded.
                    if (ms == null)
                    {
                        ms = new System.IO.MemoryStream();
                        writer = new BinaryWriter(ms);
                    }
                }

                do
                {
                    // format command setup minimum length of data to expect 
                    byte[] data = formatCommand(cmd, startAddr, maxReg, modRegValues, out minPacketSize);

                    // Drops leftover bytes before each write so a late reply from an earlier
                    // attempt is not read as this one's answer.
                    clearData();

                    // send command and wait for response
                    if (!writeData(data, data.Length))
                    {
                        Logger.writeItem("ModbusBase.sendCommandBytes",
                            string.Format("Write Failed.. _new {0} Opens {1} Connects {2} Conn Fails {3} Closes {4}\r\n",
                                _new, _opens, _connect, _connectFail, _closes));

                        // A failed write closes and reopens the connection; the attempt still
                        // counts against retryCnt.
                        success = false;
                        close();
                        Thread.Sleep(50);
                        open();
                    }
                    else
                    {
                        // wait for reply
                        int retries = 3;
                        // A fresh 255-byte buffer per attempt, which is also the largest reply
                        // this loop can hold.
                        data = new byte[255];
                        int cnt;
                        int dataRead = 0;
                        int modbusErrAdjust = 0;
                        int headerSize = 3; // addr, cmd, number remaining data
                        int waitForBuffer = minPacketSize;

                        if (usesTransportHdr)
                        {
                            // The transport header puts 6 bytes ahead of the unit address, so
                            // address and function code sit at offsets 6 and 7 and the fixed
                            // header is 9 bytes long.
                            modbusErrAdjust = 6;
                            headerSize = 9;
                        }

                        // At most three reads, or two for FIFO, each of which may wait up to
                        // modbus_timeout.
                        if (cmd == cmd_MBReadFifoQ)
                            retries = 2;

                        do
                        {
                            // Asks only for the bytes still wanted and never past the buffer end;
                            // a short read is added to dataRead and the loop reads again.
                            cnt = readData(data, dataRead, Math.Min(waitForBuffer, data.Length - dataRead), modbus_timeout);
                            if (cnt > 0)
                            {
                                dataRead += cnt;

                                // For Report ID the reply length is unknown in advance, so once
                                // the header is in, the wait target is reset from the byte count:
                                // count 10 with 5 bytes read and a 3-byte header leaves 8 to wait
                                // for.
                                if (dataRead >= headerSize && cmd == cmd_MBReportID)
                                {
                                    byte addr = data[modbusErrAdjust];
                                    byte cd1 = data[modbusErrAdjust + 1];
                                    byte cd4 = data[modbusErrAdjust + 2];

                                    if (addr == address && cd1 == cmd_MBReportID)
                                    {
                                        waitForBuffer = cd4 - dataRead + headerSize;
                                    }
                                }
                                else
                                {
                                    waitForBuffer -= cnt;
                                }

                                // modbus exception response
                                if (dataRead >= headerSize + 1 && data[modbusErrAdjust + 1] == (cmd | cmd_MBErrMask))
                                {
                                    record.data = data;
                                    complete = true;
                                }
                            }

                            if (complete || waitForBuffer <= 0)
                                break;
                        } while (--retries > 0 && !SerialCommPort.shutdown);

                        // A FIFO reply shorter than expected is still accepted when more than 4
                        // bytes arrived, since a queue may hold fewer entries than asked for.
                        if (dataRead < minPacketSize) // didn't read sufficient data
                        {
                            if (cmd != cmd_MBReadFifoQ)
                                success = false;
                            else if (dataRead <= 4)
                                success = false;
                        }
                        else
                        {
                            success = true;
                        }

                        if (!complete && !SerialCommPort.shutdown && success)
                        {
                            try
                            {
                                // decodeResponse checks id, address and CRC; reads past the end of
                                // the buffer throw, and the catch turns that into a failed
                                // attempt.
                                success = decodeResponse(data, dataRead);

                                if (success && ms != null)
                                {
                                    writer.Write(record.data, 0, (int)record.datalen);
                                }
                            }
                            catch
                            {
                                success = false;
                            }
                        }
                        else
                        {
                            success = false;
                        }
                    }

                    if (complete || success)
                        break;
                } while (--retryCnt > 0 && !SerialCommPort.shutdown);

                // Advances to the next chunk after a success; with a 50 ms pause between requests.
                if (!complete && isReadCmd && maxRegisterReadGroup > 0)
                {
                    startAddr += maxReg;
                    numRegRemaining -= maxReg;
                    if (numRegRemaining <= 0)
                        complete = true;
                    else
                        Thread.Sleep(50);
                }
                else
                {
                    complete = true;
                }
            } while (!complete && success);

            // Replaces the last chunk's data with all chunks joined, so datalen becomes the total
            // byte count.
            if (success && writer != null)
            {
                record.data = (ms.ToArray());
                record.datalen = (ushort)record.data.Length;
            }

            // A zero-length result, as from a chunked read that produced no bytes, leaves record
            // with a fresh 255-byte buffer and reports failure.
            if (record.data.Length == 0)
            {
                record.data = new byte[255];
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Writes the low 16 bits big-endian: 0x1234 goes out as 0x12 then 0x34, and higher bits
        /// are dropped.
        /// </summary>
        public virtual void writeHighLowInt(BinaryWriter writer, int val)
        {
            byte hi = (byte)((val & 0xff00) >> 8);
            byte lo = (byte)(val & 0x00ff);

            writer.Write(hi);
            writer.Write(lo);
        }

        /// <summary>
        /// Commands not in commandList, Read Input Registers among them, fall back to 6; e.g.
        /// Preset Registers gives 7, or 9 with CRC.
        /// </summary>
        public int getCommandLength(byte cmd)
        {
            int len = 6; // len not set

            for (int i = 0; i < commandLength.Length; i++)
            {
                if (commandList[i] == cmd)
                {
                    len = commandLength[i];
                    break;
                }
            }

            // crc in spec
            if (usesCRC)
                len += 2;
            return len;
        }

        public byte[] formatCommand(byte cmd, int pStartAddr, int noRegs, byte[] modRegValues, out int expectedBytes)
        {
            // send command
            MemoryStream memStrm = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memStrm);

            // Default reply size for reads: 10 registers give 10*2+3 = 23 bytes, plus 2 for a CRC
            // or 6 for the header.
            expectedBytes = noRegs * 2 + 3 + (usesCRC ? 2 : 0);


            if (usesTransportHdr)
            {
                expectedBytes += 6;
                // Header order: transaction id, protocol id, then the length field.
                writeHighLowInt(writer, transid++);
                writeHighLowInt(writer, protocolId);
                // The length counts the preset values that follow the fixed fields.
                writeHighLowInt(writer, getCommandLength(cmd) + ((cmd == cmd_MBPresetCoils || cmd == cmd_MBPresetRegs) ? modRegValues.Length : 0));
            }

            // Every request starts with the unit address and function code.
            writer.Write((byte)address);
            writer.Write(cmd);

            // A negative start omits the address field, as getInfo does for Report ID.
            if (pStartAddr >= 0)
                writeHighLowInt(writer, (ushort)pStartAddr);

            // Bytes a reply carries besides its body: the CRC or the transport header.
            int framing = (usesCRC ? 2 : 0) + (usesTransportHdr ? 6 : 0);
            switch (cmd)
            {
                case cmd_MBReadCoil:
                case cmd_MBReadRegs:
                case cmd_MBReadInputRegs:
                    {
                        writeHighLowInt(writer, noRegs);
                        break;
                    }
                case cmd_MBWriteReg:
                    {
                        for (int i = 0; i < modRegValues.Length; i++)
                        {
                            writer.Write(modRegValues[i]);
                        }
                        // Single-register and multiple-write replies echo a fixed 6-byte frame,
                        // whatever the register count.
                        expectedBytes = 6 + framing;
                        break;
                    }
                case cmd_MBReadDiscreteInputs:
                    writeHighLowInt(writer, noRegs);
                    // Inputs come back packed eight per byte: 10 inputs need 2 data bytes, so with
                    // CRC the reply is 2+3+2 = 7 bytes.
                    expectedBytes = (noRegs + 7) / 8 + 3 + framing;
                    break;
                case cmd_MBForceCoil:
                    writer.Write(modRegValues);
                    expectedBytes = 6 + framing;
                    break;
                case cmd_MBPresetCoils:
                case cmd_MBPresetRegs:
                    {
                        // Byte count of the register payload: 10 registers give 20, kept within
                        // one byte.
                        byte bytecount = (byte)((noRegs & 0xff) * 2 & 0xff);
                        writeHighLowInt(writer, noRegs);
                        writer.Write(bytecount);

                        // write out reg modifier data - expect high lo bytes
                        writer.Write(modRegValues);
                        expectedBytes = 6 + framing;
                        break;
                    }
                default:
                    break;
            }

            // Zeroes the previous reply so stale bytes are not left in record.data.
            Array.Clear(record.data, 0, record.data.Length);

            // prepare our own record
            record.addr = (byte)address;
            record.code = cmd;

            // The CRC covers every byte written so far, so it must be appended last.
            if (usesCRC)
                addCRC(memStrm, writer);

            // ToArray copies only the written bytes, not the stream's spare capacity.
            byte[] sendBuffer = memStrm.ToArray();
            memStrm.Close();
            writer.Close();
            return sendBuffer;
        }

        /// <summary>
        /// Fills record from a reply and returns false on a transaction id or address mismatch, an
        /// exception reply, a code of 0, an oversized count or a CRC mismatch. Reads are bounded by
        /// the array length, not by datalen.
        /// </summary>
        public bool decodeResponse(byte[] data, int datalen)
        {
            bool result = true;
            BinaryReader reader = new BinaryReader(new MemoryStream(data));
            bool isValid = true;
            int packetLength = 0;

            if (usesTransportHdr)
            {
                int id = readUInt16(reader, ref isValid);

                readUInt16(reader, ref isValid);

                packetLength = readUInt16(reader, ref isValid);

                // formatCommand has already post-incremented transid, so the reply must carry the
                // value it had before.
                if (id != transid - 1)
                    return false;
            }

            // The first frame byte is the unit address, checked against this instance's address
            // below.
            record.id = reader.ReadByte();
            record.code = reader.ReadByte();

            record.datalen = 0;
            record.addr = 0;


            if (record.id != address)
                return false;

            if ((record.code & cmd_MBErrMask) > 0)
            {
                // For an exception reply, data1 receives the Modbus exception code.
                if (reader.BaseStream.CanRead)
                    record.data1 = reader.ReadByte();
                result = false;
            }
            else
            {
                switch (record.code)
                {
                    case cmd_MBReadCoil:
                    case cmd_MBReadRegs:
                    case cmd_MBReadInputRegs:
                    case cmd_MBReadDiscreteInputs:
                    case cmd_MBReportID:
                        {
                            // Reads carry a one-byte count of following data bytes, which may not
                            // exceed the 255-byte buffer.
                            int byteCount = reader.ReadByte();
                            if (byteCount > record.data.Length)
                                return false;
                            record.datalen = (ushort)byteCount;
                        }

                        // make sure packet has anough data if transport layer
                        if (usesTransportHdr)
                            if (packetLength < record.datalen)
                                return false;
                        for (int i = 0; i < record.datalen; i++)
                        {
                            record.data[i] = reader.ReadByte();
                        }
                        break;

                    case cmd_MBReadFifoQ:
                        {
                            int h = reader.ReadByte();
                            int l = reader.ReadByte();

                            // The FIFO count is two bytes, high first: 0x00 then 0x06 gives 6.
                            int fifoLen = (h << 8) + l;
                            if (fifoLen > record.data.Length)
                                return false;
                            record.datalen = (ushort)fifoLen;
                            // make sure packet has anough data if transport layer
                            if (usesTransportHdr)
                                if (packetLength < record.datalen)
                                    return false;
                            for (int i = 0; i < record.datalen; i++)
                            {
                                record.data[i] = reader.ReadByte();
                            }
                        break;
                                }
                    default:
                        {
                            // Write and echo replies: the first pair is the echoed address, the
                            // second the echoed value, stored both in data[0..1] and data1. Code 0
                            // is still parsed but fails.
                            if (record.code == 0)
                                result = false;
                            ushort a1 = reader.ReadByte();
                            ushort a2 = reader.ReadByte();

                            record.data[0] = reader.ReadByte();
                            record.data[1] = reader.ReadByte();

                            record.datalen = 2;
                            // Example: 0x00 and 0x10 give address 16.
                            record.addr = (ushort)((a1 << 8) + a2);
                            record.data1 = (ushort)((record.data[0] << 8) + record.data[1]);
                            break;
                        }
                }
            }
            if (usesCRC)
            {
                // The trailing CRC is stored and checked against one computed over the bytes before it.
                int pos = (int)reader.BaseStream.Position;
                int crc = 0xffff;
                // Position marks the end of the body, so only bytes before the CRC are folded into
                // the check value.
                for (int i = 0; i < pos; i++)
                    calcCRC(data[i], ref crc);
                byte h = reader.ReadByte();
                byte l = reader.ReadByte();
                record.crc = (ushort)((h << 8) + l);
                // The first CRC byte must equal the low half of the computed value, matching the
                // low-first order addCRC writes.
                if (h != (byte)(crc & 0xff) || l != (byte)((crc >> 8) & 0xff))
                    result = false;
            }

            return result;
        }

        private int readUInt16(BinaryReader reader, ref bool valid)
        {
            // Example: 0x00 then 0x05 gives 5.
            byte hi = reader.ReadByte();
            byte lo = reader.ReadByte();

            // The first byte read is the high byte, so the value is big-endian.
            return ((hi << 8) | lo);
        }

        public void addCRC(MemoryStream ms, BinaryWriter writer)
        {
            // GetBuffer returns the stream's internal array, which can be longer than the data, so
            // Length bounds the loop.
            int len = (int)ms.Length;
            byte[] data = ms.GetBuffer();
            int crc = 0xffff;

            for (int i = 0; i < len; i++)
            {
                calcCRC(data[i], ref crc);
            }

            crc = crc & 0xffff;
            // The CRC goes out low byte first.
            byte hi = (byte)(crc >> 8);
            byte lo = (byte)(crc & 0xff);
            writer.Write(lo);
            writer.Write(hi);
        }

        public void calcCRC(byte b, ref int crc)
        {
            // Modbus CRC-16 in reflected form: each byte is XORed in, then eight shifts, XORing
            // 0xA001 whenever a 1 bit falls out. Callers start from 0xFFFF.
            crc = crc ^ b;
            for (int i = 0; i < 8; i++)
            {
                int bs = crc & 1;
                crc = crc >> 1;
                if (bs == 1)
                    crc = crc ^ 0xA001;
            }
        }

        /// <summary>
        /// Decoded reply: id and code from the frame, data and datalen for read payloads, and addr
        /// and data1 for echoed write replies or, in data1, an exception code.
        /// </summary>
        public class ModBusRecord
        {
            internal byte id;
            internal byte code;
            internal ushort data1;
            internal ushort addr;
            public ushort datalen;
            public byte[] data;
            public byte byteCount;
            internal ushort crc;

            public ModBusRecord()
            {
            }
        }
    }
}
