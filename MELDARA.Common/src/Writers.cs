/*
 * Static helpers that append text forms of data to a StringBuilder, or write fixed-size binary
 * fields through a BinaryWriter or StreamWriter. The text side builds quoted or plain
 * comma-separated rows, hex dumps and Intel HEX style records. The binary side writes padded
 * double arrays, length-prefixed and fixed-width byte strings, big-endian integers and packed
 * decimal digits. Most binary writers emit a fixed number of bytes whatever the input length,
 * padding with zeros, so records keep their layout. No method keeps state; each works only on its
 * arguments.
 */
using System;
using System.Text;
using System.IO;

namespace MELDARA.Common
{
    public class Writers
    {
        /// <summary>
        /// Builds a string.Format pattern with count quoted placeholders. Count 3 gives
        /// "{0}","{1}","{2}" followed by CR LF; the doubled braces come out as single ones.
        /// </summary>
        public static string getCSVFormatString(int count)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                if (i > 0) sb.Append(",");
                sb.AppendFormat("\"{{{0}}}\"", i);
            }
            sb.Append("\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// Ends the pair with LF only, unlike the CR LF from getCSVFormatString.
        /// </summary>
        public static void writeCSVLine(StringBuilder sb, string label, string value)
        {
            writeCSV(sb, label, value);
            sb.Append("\n");
        }

        /// <summary>
        /// Writes "label","value" with no line end; label and value are appended as given.
        /// </summary>
        public static void writeCSV(StringBuilder sb, string label, string value)
        {
            string sq = "\"";
            string sqcommasq = "\",\"";
            sb.Append(sq);
            sb.Append(label);
            sb.Append(sqcommasq);
            sb.Append(value);
            sb.Append(sq);
        }

        public static void writeDoubleArray(BinaryWriter writer, double[] array)
        {
            // Writes every element, 8 bytes per double.
            writeDoubleArray(writer, array, array.GetLength(0));
        }

        /// <summary>
        /// Writes exactly maxSize doubles, cutting the array short or padding with 0. A 3-element
        /// array with maxSize 5 writes 3 values and 2 zeros, 40 bytes.
        /// </summary>
        public static void writeDoubleArray(BinaryWriter writer, double[] array, int maxSize)
        {
            double val;
            for (int i = 0; i < maxSize; i++)
            {
                if (i < array.Length)
                    val = array[i];
                else
                    val = 0;

                writer.Write(val);
            }
        }

        public static void writeDoubleArray(BinaryWriter writer, double[,] a)
        {
            writeDoubleArray(writer, a, a.GetLength(0), a.GetLength(1));
        }

        /// <summary>
        /// Writes maxI by maxJ doubles, row by row. Cells outside the array are written as 0, so a
        /// 2 by 2 array written as 3 by 3 gets a zero third column and a zero third row.
        /// </summary>
        public static void writeDoubleArray(BinaryWriter writer, double[,] array, int maxI, int maxJ)
        {
            double val;
            for (int i = 0; i < maxI; i++)
            {
                for (int j = 0; j < maxJ; j++)
                {
                    if (i < array.GetLength(0) && j < array.GetLength(1))
                        val = array[i, j];
                    else
                        val = 0;
                    writer.Write(val);
                }
            }
        }

        /// <summary>
        /// Each row becomes quoted fields joined by "," and closed with a quote and LF.
        /// </summary>
        public static void writeCSVGrid(StringBuilder sb, string[,] grid)
        {
            string sq = "\"";
            string sqcommasq = "\",\"";

            int cols = grid.GetLength(1);
            for (int i = 0; i < grid.GetLength(0); i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    if (j == 0) sb.Append(sq);
                    else sb.Append(sqcommasq);
                    sb.Append(grid[i, j]);
                }
                sb.Append("\"\n");
            }
        }

        public static void writeCSVGrid(StringBuilder sb, double[,] grid)
        {
            string sq = "\"";
            string sqcommasq = "\",\"";

            int cols = grid.GetLength(1);
            for (int i = 0; i < grid.GetLength(0); i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    if (j == 0) sb.Append(sq);
                    else sb.Append(sqcommasq);
                    // E16 gives 17 significant digits, enough to read the same double back.
                    sb.Append(grid[i, j].ToString("E16"));
                }
                sb.Append("\"\n");
            }
        }

        /// <summary>
        /// Puts 10 values on each quoted line; one more LF is added after the loop.
        /// </summary>
        public static void writeCSVGrid(StringBuilder sb, double[] grid)
        {
            string sq = "\"";
            string sqcommasq = "\",\"";

            int rows = grid.GetLength(0);
            int max = 10;
            int count = 0;
            for (int i = 0; i < grid.GetLength(0); i++)
            {
                if (count == 0) sb.Append(sq);
                else sb.Append(sqcommasq);
                sb.Append(grid[i].ToString("E16"));
                if (++count >= max)
                {
                    sb.Append("\"\n");
                    count = 0;
                }
            }
            sb.Append("\n");
        }

        public static void writeCSVGrid(StringBuilder sb, BigDecimal[,] grid)
        {
            writeCSVGrid(sb, grid.GetLength(0), grid.GetLength(1), grid);
        }

        public static void writeCSVGrid(StringBuilder sb, int rows, int cols, BigDecimal[,] grid)
        {

            string sq = "";
            string sqcommasq = ",";
            int r = rows;
            int c = cols;

            // rows and cols are clamped to the grid, so asking for 5 rows of a 3-row grid writes
            // 3. Fields are unquoted and joined by commas.
            if (r > grid.GetLength(0))
                r = grid.GetLength(0);

            if (c > grid.GetLength(1))
                c = grid.GetLength(1);


            for (int i = 0; i < r; i++)
            {
                for (int j = 0; j < c; j++)
                {
                    if (j == 0) sb.Append(sq);
                    else sb.Append(sqcommasq);
                    sb.Append(grid[i, j].ToString("E18"));
                }
                sb.Append("\n");
            }
        }

        /// <summary>
        /// Same layout as the two-dimensional form, but with 40 values per line.
        /// </summary>
        public static void writeCSVGrid(StringBuilder sb, BigDecimal[] grid)
        {
            string sq = "";
            string sqcommasq = ",";

            int rows = grid.GetLength(0);
            int max = 40;
            int count = 0;
            for (int i = 0; i < grid.GetLength(0); i++)
            {
                if (count == 0) sb.Append(sq);
                else sb.Append(sqcommasq);
                sb.Append(grid[i].ToString("E18"));
                if (++count >= max)
                {
                    sb.Append("\n");
                    count = 0;
                }
            }
            sb.Append("\n");
        }

        /// <summary>
        /// Each line shows the offset in four hex digits, 16 bytes in hex, then the same bytes as
        /// characters: bytes from 33 to 127 appear as themselves and others as a dot. Positions at
        /// or past size show 00, so the last line is always full. data must hold at least size
        /// bytes, and a size of 0 or less writes nothing.
        /// </summary>
        public static void writeDump(StringBuilder sb, byte[] data, int size)
        {
            int offset = 0;

            if (data == null)
                sb.AppendFormat(" 0000: null  size={0}", size);
            else
                while (offset < size)
                {
                    sb.AppendFormat("{0:x4} ", offset);
                    byte b;
                    string s = "";
                    for (int i = 0; i < 16; i++)
                    {
                        if (offset + i < size)
                            b = data[offset + i];
                        else
                            b = 0;

                        sb.AppendFormat("{0:x2} ", b);
                        char c;
                        if (b > 32 && b <= 127)
                            c = ((char)b);
                        else
                            c = '.';
                        s += c;
                    }
                    sb.Append(s);
                    sb.Append("\r\n");
                    offset += 16;
                }
        }

        /// <summary>
        /// Writes 256 bytes: the length byte and 255 character bytes.
        /// </summary>
        public static void writeShortString(BinaryWriter writer, string s)
        {
            writePascalString(writer, s, 255);
        }

        /// <summary>
        /// Writes one length byte, then exactly maxsize bytes, one per character and zero past the
        /// end. In the default unchecked context the byte cast keeps the low 8 bits, so a
        /// 300-character string records length 44 and each character keeps only its low byte.
        /// </summary>
        public static void writePascalString(BinaryWriter writer, string s, int maxsize)
        {
            byte len;
            if (s == null)
            {
                s = "";
                len = 0;
            }
            else
            {
                try
                {
                    len = (byte)s.Length;
                }
                catch (Exception)
                {
                    len = 0;
                    s = "";
                }
            }
            writer.Write(len);
            for (int i = 0; i < maxsize; i++)
            {
                try
                {
                    if (i < s.Length)
                        len = (byte)s[i];
                    else
                        len = 0;
                }
                catch (Exception)
                {
                    len = 0;
                    s = "";
                }
                writer.Write(len);
            }
        }

        /// <summary>
        /// A fixed-width field of maxsize bytes with no length prefix, zero padded; s must not be
        /// null.
        /// </summary>
        public static void writeString(BinaryWriter writer, string s, int maxsize)
        {
            byte b;
            for (int i = 0; i < maxsize; i++)
            {
                if (i < s.Length)
                    b = (byte)s[i];
                else
                    b = 0;
                writer.Write(b);
            }
        }

        /// <summary>
        /// Writes the low 16 bits, high byte first: 0x1234 gives 0x12 then 0x34. Higher bits are
        /// ignored.
        /// </summary>
        public static void writeHigh16(BinaryWriter writer, int v)
        {
            int top = (v & 0xFF00);
            int bot = (v & 0xFF);
            top >>= 8;
            writer.Write((byte)(top & 0xFF));
            writer.Write((byte)(bot & 0xFF));
        }

        /// <summary>
        /// Big-endian 32 bits: 0x12345678 gives 12 34 56 78. The top byte is held as uint so that
        /// the shift by 24 does not carry the sign in.
        /// </summary>
        public static void writeHigh32(BinaryWriter writer, int v)
        {
            uint v1 = (uint)(v & 0xFF000000);
            int v2 = (v & 0x00FF0000);
            int v3 = (v & 0x0000FF00);
            int v4 = (v & 0x000000FF);

            v1 >>= 24;
            v2 >>= 16;
            v3 >>= 8;

            writer.Write((byte)(v1 & 0xFF));
            writer.Write((byte)(v2 & 0xFF));
            writer.Write((byte)(v3 & 0xFF));
            writer.Write((byte)(v4 & 0xFF));
        }

        /// <summary>
        /// Writes val in size bytes, most significant first, since 16 to the power 2 × power equals
        /// 256 to the power power. For val 0x0102 and size 2, 256 goes in once, writing 1 and
        /// leaving 2; then 1 goes in twice, writing 2. A place value above val writes 0.
        /// </summary>
        public static void writeIntMSB(BinaryWriter writer, int val, int size)
        {
            int pow, powVal, n;
            for (int power = size - 1; power >= 0; power--)
            {
                pow = power * 2;
                powVal = (int)Math.Pow(16, pow);
                if (val < powVal)
                {
                    if (powVal == 1)
                        writer.Write((byte)val);
                    else
                        writer.Write((byte)0);
                    continue;
                }
                n = (val / powVal);
                writer.Write((byte)n);
                val -= (n * powVal);
            }
        }

        /// <summary>
        /// Write a number, 0-99999999, as 4-byte packed decimal.  Value written least significant digits
        /// first.  If there's not enough room in the number for all 8 digits, then the remainder gets
        /// written with leading zeros first.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="val"></param>
        /// <param name="len"></param>
        public static void writeBCD(BinaryWriter writer, int val, int len)
        {
            if ((val < 0) || (val > 99999999))
                throw new ArgumentOutOfRangeException("value");

            // Digits are packed two per byte from nums[3] backwards, with the lower digit in the
            // low nibble, so 12345678 gives 12 34 56 78 in nums[0] to nums[3].
            byte[] nums = new byte[4];
            int j = 3;
            for (int i = 0; i < 4; i++)
            {
                nums[j] = (byte)((val % 10));
                val = val / 10;
                nums[j--] |= (byte)((val % 10) << 4);
                val = val / 10;
            }

            // Only the last len bytes are written, so len 2 with 12345678 writes 56 78; len must
            // be from 0 to 4.
            writer.Write(nums, 4 - len, len);
        }

        public static void writeBCD(BinaryWriter writer, string val, int len)
        {
            int v = 0;
            // A dash after the first character drops everything up to and including it, so
            // "AB-123" yields 123. A leading minus is kept, so "-5" parses to -5 and writeBCD
            // throws. Text that does not parse writes zeros.
            int dashPos = val.IndexOf('-');
            if (dashPos > 0)
            {       // -1 if not found else char position
                val = val.Substring(dashPos + 1);
            }
            int.TryParse(val, out v);
            writeBCD(writer, v, len);
        }

        public static void writeBCD(BinaryWriter writer, DateTime val, int len)
        {
            // Packs the date as the eight digits yyyymmdd, so len 4 writes all of them and len 2
            // only month and day.
            int v = val.Year * 10000 + val.Month * 100 + val.Day;
            writeBCD(writer, v, len);
        }

        /// <summary>
        /// Each line holds a colon, count 10, a four-digit address and type 00, then 16 data bytes
        /// in four groups of four, then c. Bytes past the end of data are written as 00.
        /// </summary>
        public static void writeIntelHEXFormat(StreamWriter writer, byte[] data)
        {
            int len = 16;
            int address = 0;
            int code = 00;
            byte b;
            byte c;
            while (address < data.Length)
            {
                writer.Write(string.Format(":{0:X2}{1:X4}{2:X2} ", len, address, code));
                c = 0;

                for (int j = 0; j < 4; j++)
                {
                    for (int i = address; i < address + 4; i++)
                    {
                        if (i >= data.Length)
                            b = 0;
                        else
                            b = data[i];

                        // c is the byte sum of the 16 data bytes, wrapping at 256.
                        c += b;
                        writer.Write(string.Format("{0:X2}", b));
                    }
                    address += 4;
                    writer.Write(" ");
                }

                writer.WriteLine(string.Format("      {0:X2}", c));
            }
            // Closing record written after the last data line.
            writer.WriteLine(":00000001FF");
        }
    }
}
