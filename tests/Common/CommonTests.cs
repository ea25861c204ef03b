/*
 * Unit tests for shared helpers: Parser tokenising, numbers, day counts and file search; Writers
 * BCD packing; PIC_OS float encoding; unit conversion and polynomial fitting; and Modbus frame
 * building and response checks. Each test checks fixed inputs against bytes or values worked out
 * by hand, with no device or database involved.
 */
using System;
using System.IO;
using System.Text;
using MELDARA.Common;
using Xunit;

namespace Tests.Common
{
    public class ParserTests
    {
        [Fact]
        public void splitLineKeepsOrDropsEmptyFields()
        {
            Parser p = new Parser();
            // With the flags false, true, empty fields are kept, giving four tokens with the
            // second empty, and ' c' comes back trimmed.
            Assert.Equal(4, p.splitLine("a,,b, c", ",", false, true));
            Assert.Equal("", p[1]);
            Assert.Equal("c", p[3]);
            // By default the empty field is dropped, so three tokens remain and b moves to index
            // 1.
            Assert.Equal(3, p.splitLine("a,,b, c", ","));
            Assert.Equal("b", p[1]);
        }

        [Fact]
        public void numbersAreReadFromTokens()
        {
            Parser p = new Parser();
            p.splitLine("12, 3.5", ",");
            Assert.Equal(12, p.getInt(0));
            Assert.Equal(3.5, p.getDouble(1), 6);
        }

        [Fact]
        public void realTimeDaysRoundTrip()
        {
            DateTime dt = new DateTime(2024, 3, 5, 12, 0, 0);
            Assert.Equal(dt, Parser.getDTFromRealTime(Parser.getRealTime(dt)));
            // Day 365 is 1 January 1988, so day 0 is 1 January 1987, a 365-day year; the noon
            // round trip shows that fractions of a day survive.
            Assert.Equal(new DateTime(1988, 1, 1), Parser.getDTFromRealTime(365));
        }

        [Fact]
        public void findFirstSearchesAFileFromItsStart()
        {
            string fn = Path.GetTempFileName();
            File.WriteAllText(fn, "head\nkey=1\ntail\n");
            Parser p = new Parser();
            p.open(fn);
            Assert.True(p.findFirst("tail"));
            // Finding key after tail shows that each search restarts from the first line.
            Assert.True(p.findFirst("key"));
            p.close();
            File.Delete(fn);
        }
    }

    public class WritersTests
    {
        [Fact]
        public void writeBCDPacksDigitsAndDates()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            Writers.writeBCD(w, 12345678, 4);
            Writers.writeBCD(w, new DateTime(2024, 3, 5), 4);
            Writers.writeBCD(w, "SN-42", 2);
            w.Flush();
            // Two decimal digits go in each byte, most significant first: 12345678 gives 12 34 56
            // 78, the date packs as year, month, day, and from SN-42 only 42 is kept, padded on
            // the left to 00 42.
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78, 0x20, 0x24, 0x03, 0x05, 0x00, 0x42 }, ms.ToArray());
            // Negative numbers are refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => Writers.writeBCD(w, -1, 4));
        }
    }

    public class PicFloatTests
    {
        [Fact]
        public void picFloatRoundTrips()
        {
            foreach (double v in new double[] { 1.0, -2.5, 1234.5678, 0.001 })
            {
                MemoryStream ms = new MemoryStream();
                PIC_OS.writePICFloat(new BinaryWriter(ms), v);
                ms.Position = 0;
                // Each value must come back within four decimals, and inRange reports 1e40 as
                // outside the format.
                Assert.Equal(v, PIC_OS.readPICFloat(new BinaryReader(ms)), 4);
            }
            Assert.False(PIC_OS.inRange(1e40));
        }
    }

    public class UnitsAndMathTests
    {
        [Fact]
        public void temperatureConverts()
        {
            Assert.Equal(212.0, PhysicalUnits.DegCToF(100), 6);
            Assert.Equal(0.0, PhysicalUnits.DegFToC(32), 6);
        }

        [Fact]
        public void polyFitFindsQuadratic()
        {
            double[] x = { 0, 1, 2, 3, 4 };
            double[] y = new double[5];
            for (int i = 0; i < 5; i++)
                y[i] = 1 + 2 * x[i] + 3 * x[i] * x[i];
            double[] s = new double[3];
            // Five exact points of 1+2x+3x² are fitted with three terms, and the coefficients come
            // back lowest power first.
            Assert.True(MathHelper.loopPolyFit(x, y, 5, 3, s));
            Assert.Equal(1, s[0], 6);
            Assert.Equal(2, s[1], 6);
            Assert.Equal(3, s[2], 6);
        }
    }

    public class ModbusFrameTests
    {
        [Fact]
        public void readRegistersFrameCarriesCRC()
        {
            ModbusBase mb = new ModbusBase();
            mb.address = 1;
            mb.record = new ModbusBase.ModBusRecord();
            mb.record.data = new byte[255];
            int expected;
            byte[] frame = mb.formatCommand(ModbusBase.cmd_MBReadRegs, 0, 10, null, out expected);
            // Address 1, function 3, start 0, count 10, then the CRC, low byte first as Modbus RTU
            // sends it.
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, frame);
            // The reply for ten registers is 1 address + 1 function + 1 byte count + 20 data + 2
            // CRC = 25 bytes.
            Assert.Equal(25, expected);
        }

        [Fact]
        public void tcpHeaderLengthCountsTheBytesThatFollow()
        {
            ModbusTCP mb = new ModbusTCP("127.0.0.1", 502, 1, false);
            int expected;
            // In the TCP header, bytes 4 and 5 hold the big-endian count of the bytes after them,
            // for reads, writes and a report-ID request alike.
            foreach (byte[] frame in new byte[][] {
                mb.formatCommand(ModbusBase.cmd_MBReadRegs, 0, 2, null, out expected),
                mb.formatCommand(ModbusBase.cmd_MBPresetRegs, 0, 2, new byte[] { 0, 7, 0, 8 }, out expected),
                mb.formatCommand(ModbusBase.cmd_MBReportID, -1, 0, null, out expected) })
                Assert.Equal(frame.Length - 6, (frame[4] << 8) | frame[5]);
            // A write's reply echoes 6 bytes after the 6-byte header.
            mb.formatCommand(ModbusBase.cmd_MBPresetRegs, 0, 2, new byte[] { 0, 7, 0, 8 }, out expected);
            Assert.Equal(12, expected);
        }

        [Fact]
        public void responseIsDecodedOrRejected()
        {
            ModbusBase mb = new ModbusBase();
            mb.address = 1;
            mb.record = new ModbusBase.ModBusRecord();
            mb.record.data = new byte[255];
            // A good reply has two data bytes, 12 34, and a matching CRC.
            Assert.True(mb.decodeResponse(new byte[] { 0x01, 0x03, 0x02, 0x12, 0x34, 0xB5, 0x33 }, 7));
            Assert.Equal(2, mb.record.datalen);
            Assert.Equal(0x34, mb.record.data[1]);
            // Three replies are rejected: one from another address, one whose function code has
            // the high bit set (a Modbus exception reply), and one whose CRC is zero.
            Assert.False(mb.decodeResponse(new byte[] { 0x02, 0x03, 0x02, 0x12, 0x34, 0, 0 }, 7));
            Assert.False(mb.decodeResponse(new byte[] { 0x01, 0x83, 0x02, 0, 0 }, 5));
            Assert.False(mb.decodeResponse(new byte[] { 0x01, 0x03, 0x02, 0x12, 0x34, 0, 0 }, 7));
        }
    }
}
