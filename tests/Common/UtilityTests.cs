/*
 * Checks three shared helpers against hand-built input. The first is exact decimal arithmetic,
 * with its digits-and-scale form and its text formats. The second decodes bytes from sampled
 * two-level serial frames, and the third is a size-limited log that rotates its entries through
 * three files.
 */
using System;
using System.Collections;
using System.IO;
using MELDARA.Common;
using Xunit;

namespace Tests.Common
{
    public class UtilityTests
    {
        [Fact]
        public void bigDecimalArithmeticIsExact()
        {
            BigDecimal a = 1.25m, tenth = 0.1m;
            // Each value is a digits-and-scale pair: 0.1 + 0.2 is digits 3 at scale -1, and 1.25
            // cubed is 1953125 at scale -6, so no binary rounding error appears.
            BigDecimal sum = tenth + 0.2m, third = (BigDecimal)1m / 3m, sq = a * a, diff = tenth - a, cube = BigDecimal.pow(a, 3);
            Assert.Equal(3, (int)sum.digits);
            Assert.Equal(-1, sum.scale);
            // 1/3 never terminates, so the quotient stops at 26 significant threes.
            Assert.Equal("33333333333333333333333333", third.digits.ToString());
            Assert.Equal(-26, third.scale);
            // E10 keeps ten significant digits with a signed three-digit exponent.
            Assert.Equal("3.333333333E-001", third.ToString("E10"));
            Assert.Equal(1.5625, sq.ToDouble());
            // E4 adds no padding zeros: -1.15 prints as -1.15E+000.
            Assert.Equal("-1.15E+000", diff.ToString("E4"));
            Assert.Equal(1953125, (int)cube.digits);
            Assert.Equal(-6, cube.scale);
            Assert.Equal("1.953125", cube.ToString());
            Assert.Equal("0.3", sum.ToString());
            // Digits 12 at scale 2 print in full as 1200, with no exponent.
            Assert.Equal("1200", new BigDecimal(12, 2).ToString());
            Assert.Equal("-1.15", diff.ToString());
            Assert.True((a - a).isZero());

            // A result past maxDigits is rounded by the digit it drops: 1999...98 keeps 2E+27.
            BigDecimal big = new BigDecimal(System.Numerics.BigInteger.Parse(new string('9', 27)), 0) * 2m;
            Assert.Equal("2", big.digits.ToString());
            Assert.Equal(27, big.scale);
            Assert.Equal("0.05", ((BigDecimal)0.05m).ToString());
            Assert.Equal("1200", new BigDecimal(12, 2).ToString("N"));
            Assert.Equal("-1.15", diff.ToString("N"));

            // Under a culture whose decimal separator is a comma, the output still uses a point.
            // The culture is put back in finally, so later code on this thread runs under the old
            // one.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal("1.35", (tenth + 1.25).ToString());
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void sigAnalyzerDecodesSerialFrames()
        {
            // Frames of 200-wide bit slots sampled every 20: a high start bit, data bits least
            // significant first with 0 high and 1 at baseline, and a baseline stop bit and gap.
            ArrayList xs = new ArrayList(), ys = new ArrayList();
            int x = 0;
            // Adds one sample per 20 units of length at level y and advances the shared x, so 200
            // units make ten samples.
            Action<int, int> level = (len, y) => { for (int i = 0; i < len; i += 20, x += 20) { xs.Add(x); ys.Add(y); } };
            level(800, 1818);
            foreach (int v in new[] { 0x5A, 0x3C, 0x01, 0x12, 0x80, 0xC3, 0x41 })
            {
                // k = -1 is the start bit, 0 to 7 are the data bits and 8 is the stop bit; for
                // 0x01, bit 0 stays at baseline and bits 1 to 7 go high.
                for (int k = -1; k < 9; k++)
                    level(200, k < 0 || (k < 8 && ((v >> k) & 1) == 0) ? 3000 : 1818);
                level(600, 1818);
            }
            SigAnalyzer s = new SigAnalyzer();
            s.xs = xs;
            s.ys = ys;
            s.scan();
            // The decoded bytes are boxed ints, so they are compared with an object array.
            Assert.Equal(new object[] { 0x5A, 0x3C, 0x01, 0x12, 0x80, 0xC3, 0x41 }, s.bytes.ToArray());
            Assert.Equal(1818, s.minSig);
            Assert.Equal(3000, s.maxSig);
        }

        [Fact]
        public void loggerRotatesThroughThreeFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), "lg" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Logger joins its root and file names with a backslash.
            string root = dir + "/r", cur = root + "\\current_log_t.txt", prev = root + "\\previous_log_t.txt", old = root + "\\oldest_log_t.txt";
            // Where backslash is no path separator, each log is a single file in dir whose name
            // begins with "r\".
            Logger log = new Logger(root, "t", 150);
            string pad = new string('a', 60);
            // With a 150 limit and 60 characters of padding, the log rotates after every two
            // entries: m1 and m2 end in the oldest file, m3 and m4 in the previous one and m5 in
            // the current one.
            for (int i = 1; i <= 4; i++)
                log.write_item("w", "m" + i + pad);
            log.write_item("w", "m5", "3b");
            log.logging_off();
            string c = File.ReadAllText(cur), p = File.ReadAllText(prev), o = File.ReadAllText(old);
            Assert.True(o.Contains("Msg=m1") && o.Contains("Msg=m2") && !o.Contains("m3"));
            Assert.True(p.Contains("Msg=m3") && p.Contains("Msg=m4") && !p.Contains("m5"));
            // The source is padded to a fixed width before the task given as the third argument.
            Assert.Contains("Source=w     Task=3b Msg=m5", c);
            Directory.Delete(dir, true);
        }
    }
}
