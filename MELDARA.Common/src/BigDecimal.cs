using System;
using System.Numerics;

namespace MELDARA.Common
{
    /// <summary>
    /// A struct representing a floating point, decimal number to a precision of 26-28 significant figures.
    /// WARNING: The precision can be modified via setPrecision. 
    /// If precision is changed to higher than 26, it could potentially make your math slower.
    /// 
    /// Recommended usage: This struct is written to be easily vectorized into GPU-oriented code.
    /// For best performance, keep a preallocated BigDecimal for each variable, rather than
    /// dynamically allocating them. Assign them with X.digits and X.scale.
    /// digits and scale are public to make this vectorization as easy as possible.
    /// 
    /// Uses a System.Numerics.BigInteger to represent the digits,
    /// and a System.Integer to represent the scale.
    /// The format that these two members represent is as such:
    /// 
    /// X = digits*10^scale
    /// 
    /// This was designed to take advantage of the newly updated and optimized BigInteger,
    /// which supports parallelism.
    /// </summary>
    public struct BigDecimal
    {
        //These values will store the precision to which floating point decimal numbers are to be evaluated.
        //Feel free to tweak in relation to the minimum and maximum values that you'll likely be using.
        //MaxDigits will be the cutoff upon which any further multiplication exceeding this value will signal the scale to be reduced.
        //FloorDigits is the floor to which digits asymptotically approach with multiplication.

        private static int precision = 26;
        /// <summary>
        /// With precision 26, maxDigits is 10^27. Any digits value at or above this in magnitude is
        /// shortened by rescale.
        /// </summary>
        public static BigInteger maxDigits = BigInteger.Pow(10, precision + 1);
        /// <summary>
        /// setPrecision does not recompute this value.
        /// </summary>
        public static BigInteger floorDigits = BigInteger.Pow(10, precision) - 1;

        /// <summary>
        /// A call to BigInteger to contain the digits of a given BigDecimal number.
        /// </summary>
        public BigInteger digits { get; set; }

        /// <summary>
        /// basically saying: digits*10^scale
        /// </summary>
        public int scale { get; set; }

        /// <summary>
        /// Copy constructor for BigDecimal
        /// </summary>
        /// <param name="x">BigDecimal to be copied</param>
        public BigDecimal(BigDecimal x) : this()
        {
            digits = x.digits;
            scale = x.scale;
            rescale();
        }

        public BigDecimal(BigInteger integer, int sscale) : this()
        {
            digits = integer;
            scale = sscale;
            rescale();
        }

        public static implicit operator BigDecimal(decimal a)
        {
            // This starts from the integer part and keeps scaling by 10 until the scaled value is
            // whole. For 1.25: 1 (mismatch), 12 (mismatch), then 125 with dc = -2, giving
            // 125*10^-2.
            BigInteger digs = (BigInteger)a;
            int dc = 0;
            decimal curVal = decimal.One;
            // The loop ends because a decimal carries at most 28 fractional digits.
            while ((decimal)digs != a * curVal)
            {
                dc--;
                curVal *= 10;
                digs = (BigInteger)(a * curVal);
            }
            return new BigDecimal(digs, dc);
        }

        /// <summary>
        /// A call to set the precision of any BigDecimal created after modification.
        /// </summary>
        /// <param name="precision">Typical precision is 26.</param>
        public static void setPrecision(int precision)
        {
            // This only changes maxDigits and the padding used by division. Existing values keep
            // their digits until their next rescale.
            BigDecimal.precision = precision;
            maxDigits = BigInteger.Pow(10, precision + 1);
        }

        /// <summary>
        /// Custom conversion from double to BigDecimal.
        /// Note: Implicit conversions should not be declared beyond BigInteger and decimal.
        /// </summary>
        /// <param name="a">Starting double. Note: Expect roughly 1 decimal of precision loss.</param>
        /// <returns></returns>
        public static implicit operator BigDecimal(double a)
        {
            //Based off of the Wikipedia definitions of binary64, the first 16 significant digits can be recorded for a double value.
            //A default ToString() of a double will return the first epsilon=15 significant digits. The last digit may have a bound offset.
            //By calling a.ToString("E16"), we guarantee to return 16 digits after the decimal. By truncating the decimal, we can brute force an implicit
            //converion from a double to a BigDecimal.
            string strA = a.ToString("E16", System.Globalization.CultureInfo.InvariantCulture);

            int expIndex = strA.IndexOf("E");
            string preNumberPart = strA.Substring(0, expIndex);
            // The exponent follows the E with its sign, such as "+000" or "-005", which int.Parse
            // accepts.
            int exponentAmount = int.Parse(strA.Substring(expIndex + 1));

            //Removes the decimals, returning a strictly integer string equivelance for our number.
            preNumberPart = preNumberPart.Replace(".", "");
            BigInteger digits = BigInteger.Parse(preNumberPart);
            //We remove remove 16-exponentAmount precision in terms of accuracy at the end of any number.
            int scale = -(16 - exponentAmount);

            return new BigDecimal(digits, scale);

        }

        /// <summary>
        /// An internal function to handle rescaling BigDecimal structs. 
        /// Used in constructor, as well as any major mathematical operations.
        /// Rescaling is extremely useful, as the digits variable is constantly overflowing
        /// unless properly escaped out. Testing shows that declaring a standard NxN = 3x3 decimal int
        /// matrix immediately overflows into scientific notation. It also makes the math much faster, as dividing the digits
        /// is faster than iterating the entire digits.
        /// 
        /// Extra Note: If you don't run this function after modifying digits significantly and before the next opperation,
        /// it's likely that no rescale will happen at all. This is predictable but rare, and ends up running slower. It will
        /// return the correct result however.
        /// 
        /// This is called only when necessary in the mathematical operators and rescales the digits accordingly.
        /// </summary>
        private void rescale()
        {

            // This shortens digits one decimal place at a time until the magnitude is below
            // maxDigits. Each division raises scale by one so the value is kept.
            while (BigInteger.Abs(digits) >= maxDigits)
            {
                BigInteger mostlyLostDigit = digits % 10;
                digits /= 10;
                //Could be slow, force is Opportunity Cost = 2^(Digits Lost) * (2^8/(Longest) * (scale+offScale)). 
                //This is reasoned in terms of powers of 2, which is the longest makeup of the digits. We also return 8 digits over the
                //the proper result to make room for fluctuation. This is as fast as we can force rescaling so we don't lose any accuracy.
                scale += 1;

                // The dropped digit rounds the kept value.
                if (mostlyLostDigit > 5)
                    digits += 1;
                if (mostlyLostDigit == 5)
                {
                    if (digits.IsEven)
                        digits++;
                }
            }
            // Zero is skipped here because dividing 0 by 10 would loop forever.
            if (!(digits.IsZero))
            {
                // Trailing zeros are stripped so each value has one form. For example, 3141500e-3
                // becomes 31415e-1.
                while (((digits % 10) == 0))
                {
                    digits /= 10;
                    //3.1415e3 = 3141.5e2=3141500e-3 = 314150e-2=3141500e-2
                    scale += 1;
                }
            }
        }

        /// <summary>
        /// A conversion for BigDecimal to double. 
        /// Using a loop for the digits is faster for smaller digits, but this is almost fast speed for 1000+ digits.
        /// </summary>
        /// <returns>Returns currently stored BigDecimal struct as a double.</returns>
        public double ToDouble()
        {

            //Closest value is by saying digits*10^scale
            return ((double)digits) * Math.Pow(10, scale);
        }

        /// <summary>
        /// A superior ToString method that overrides the standard one. 
        /// 
        /// If the BigDecimal isn't too long, it gets forwarded to BigInteger digits.ToString() and then does math on a string.
        /// Converting ultra long numbers is slower because of overflow into the double range.
        /// 
        /// Recommended call for long numbers is ToString("E#"), as the digits will always exceed the range of a double.
        /// The "E" represents exponential, while the number represents the total amount of characters to display.
        /// This will override ToString default behavior of 12 digits.
        /// </summary>
        /// <returns>A string representing a BigDecimal number</returns>
        public override string ToString()
        {
            string digString = digits.ToString();
            //Since 10^scale = 0.[some number], we use a zeroes added to the start digString to represent this. E##
            if (scale != 0)
            {

                if (scale > int.MaxValue)
                    return "[Undisplayable]";

                // A positive scale adds zeros: 12 with scale 2 gives "1200".
                if (scale > 0)
                    return digString + new string('0', scale);
                // For a negative scale, the point goes -scale places from the right. For example,
                // 31415 with scale -4 gives "3.1415". Zeros are put after any sign first when
                // every digit is fractional, so 5 with scale -2 gives "0.05".
                int leadingZeros = 1 - scale - digString.TrimStart('-').Length;
                if (leadingZeros > 0)
                    digString = digString.Insert(digits < 0 ? 1 : 0, new string('0', leadingZeros));
                digString = digString.Insert(digString.Length + scale, ".");

            }
            return digString;
        }

        /// <summary>
        /// A superior ToString method that overrides the standard one. 
        /// 
        /// If the BigDecimal isn't too long, it gets forwarded to BigInteger digits.ToString() and then does math on a string.
        /// Converting ultra long numbers is slower because of overflow into the double range.
        /// 
        /// Recommended call for long numbers is ToString("E#"), as the digits will always exceed the range of a double.
        /// The "E" represents exponential, while the number represents the total amount of characters to display.
        /// </summary>
        /// <param name="format">Used for further specification. "E###...#" has a few special abilities.</param>
        /// <returns>A string representing a BigDecimal number</returns>
        public string ToString(string format)
        {
            string digString = digits.ToString();

            int digLength = 15;

            if (format.StartsWith("E"))
            {
                // The number after E is the count of significant digits kept. Shorter digit
                // strings are padded with zeros and longer ones are truncated without rounding.
                digLength = int.Parse(format.Substring(1));
                // This is the decimal exponent of the first digit. For 31415 with scale -4, it is
                // -4 + 4 = 0, giving "3.1415E+000".
                int finalScale = scale + (digString.Length - 1);

                //Strips down to the number of significant digits.

                if (digits < 0)
                    finalScale--;
                while (digString.Length < digLength)
                {
                    digString += "0";
                }
                if (digString.Length > digLength)
                {
                    digString = digString.Substring(0, digLength);
                }

                // For negative numbers, the point goes after the sign and the first digit.
                if (digString[0] == '-')
                    digString = digString.Insert(2, ".");
                else
                    digString = digString.Insert(1, ".");

                if (finalScale >= 0)
                    digString += string.Format("E+{0:000}", finalScale);
                else
                    digString += string.Format("E{0:000}", finalScale);

                return digString;
            }
            else
            {
                // Any other format writes the plain decimal text, as ToString() does.
                return ToString();
            }
        }



        /// <summary>
        /// A custom definition of addition between two BigIntegers.
        /// Takes into account different scales, and the rescales at the end of the opperation.
        /// Note: BigInteger has a particularly fast addition operation within itself,
        /// which makes this function quite snappy.
        /// </summary>
        /// <param name="x">The left hand value of BigDecimal addition.</param>
        /// <param name="y">The right hand value of BigDecimal addition.</param>
        /// <returns>A BigDecimal with the sum of two values.</returns>
        public static BigDecimal operator +(BigDecimal x, BigDecimal y)

        {
            // Each operand is a copy because this is a struct passed by value. Scaling them here
            // does not change the caller's values.
            while (x.scale > y.scale)
            {
                // Multiplying by 10 while lowering the scale keeps the value. Both operands end on
                // the smaller scale, so their digits can be added directly.
                x.digits = x.digits * 10;
                x.scale--;
            }
            while (y.scale > x.scale)
            {
                y.digits = y.digits * 10;
                y.scale--;
            }

            // Starting from 0.0 goes through the double conversion. The digits and scale it gives
            // are overwritten next.
            BigDecimal answers = 0.0;
            answers.digits = y.digits + x.digits;
            answers.scale = x.scale;
            //answers.digits*10^scale = (x.digits+x2.digits)*10^x.scale = x.digits*10^x.scale+x.digits*10^x.scale

            answers.rescale();

            //Un-normalizes them, so that any opperators wouldn't modify the values in any way.
            x.rescale();
            y.rescale();

            return answers;

        }


        /// <summary>
        /// A custom definition of multiplication between two BigIntegers.
        /// Takes into account different scales, and the rescales at the end of the opperation.
        /// Note: BigInteger also has a particularly fast multiplication operation within itself,
        /// which makes this function very very snappy.
        /// </summary>
        /// <param name="x">The left hand value of BigDecimal multiplication.</param>
        /// <param name="y">The right hand value of BigDecimal multiplication.</param>
        /// <returns>A BigDecimal with the product of two values.</returns>
        public static BigDecimal operator *(BigDecimal x, BigDecimal y)
        {
            BigDecimal answers = 0.0;
            // digits multiply and scales add. For example, 12e-1 * 3e0 gives 36e-1, which is 3.6.
            answers.digits = x.digits * y.digits;
            answers.scale = x.scale + y.scale;
            answers.rescale();
            return answers;
        }

        /// <summary>
        /// A custom definition of subtraction between two BigIntegers.
        /// Takes into account different scales, and the rescales at the end of the opperation.
        /// Note: BigInteger has a particularly fast subtraction operation within itself,
        /// which makes this function quite snappy.
        /// </summary>
        /// <param name="x">The left hand value of BigDecimal subtraction.</param>
        /// <param name="y">The right hand value of BigDecimal subtraction.</param>
        /// <returns>A BigDecimal with the difference of two values.</returns>
        public static BigDecimal operator -(BigDecimal x, BigDecimal y)
        {
            // Like addition, both operands are brought to the smaller scale, using one power of
            // ten instead of a loop.
            int mScale = Math.Min(x.scale, y.scale);
            int scaleDif;
            if (x.scale > mScale)
            {
                scaleDif = x.scale - mScale;

                x.digits = x.digits * BigInteger.Pow(10, scaleDif);
                x.scale -= scaleDif;
            }
            if (y.scale > mScale)
            {
                scaleDif = y.scale - mScale;
                y.digits = y.digits * BigInteger.Pow(10, scaleDif);
                y.scale -= scaleDif;
            }

            BigDecimal answers = 0.0;
            answers.digits = x.digits - y.digits;
            answers.scale = x.scale;
            answers.rescale();
            y.rescale();
            x.rescale();
            return answers;

        }

        /// <summary>
        /// A custom definition of Division between two BigIntegers.
        /// Takes into account different scales, and the rescales at the end of the opperation.
        /// 
        /// Note: The numerator is padded with zeroes so that it has at least the denominator's
        /// digit count plus the precision, and its scale is lowered by the same amount before dividing.
        /// </summary>
        /// <param name="x">The left hand value of BigDecimal division.</param>
        /// <param name="y">The right hand value of BigDecimal division.</param>
        /// <returns>A BigDecimal with the quotient of two values.</returns>
        public static BigDecimal operator /(BigDecimal x, BigDecimal y)
        {
            // This is a copy of x, so padding it does not change the caller's value.
            BigDecimal numerator = x;

            Int32 numeLength = 0;
            Int32 deomLength = 0;

            numeLength = numerator.digits.ToString().Length;
            deomLength = y.digits.ToString().Length;

            // Integer division would drop the fraction, so the numerator is padded to at least
            // precision digits more than the denominator. For 1/3 with precision 26, 1 becomes
            // 10^26 with scale -26. The quotient is then 26 threes times 10^-26.
            if (numeLength < (deomLength + precision))
            {
                int scaleDif = (deomLength + precision) - numeLength;

                BigInteger scaleDiamond = BigInteger.Pow(10, scaleDif);

                numerator.digits = BigInteger.Multiply(numerator.digits, scaleDiamond);
                numerator.scale -= scaleDif;
            }

            BigDecimal quotient = 0.0;
            // BigInteger division truncates toward zero, so digits beyond the padded precision are
            // dropped, not rounded.
            quotient.digits = numerator.digits / y.digits;
            // The scales subtract, matching x.digits/y.digits * 10^(x.scale - y.scale).
            quotient.scale = numerator.scale - y.scale;

            quotient.rescale();

            // x*10^x.scale/y*10^y.scale
            // x.digits/y.digits*10^(x.scale-y.scale)

            return quotient;
        }

        /// <summary>
        /// A custom exponential for a BigDecimal number, with an integer exponent value, multiplied repeatedly.
        /// </summary>
        /// <param name="x">A BigDecimal to be exponentiated. Do not overload int into this,</param>
        /// <param name="exp">An integer value representing the exponent value. For fractions, multiply the number by
        /// itself to get said fraction. Ex x^-2 = 1/x/x. </param>
        /// <returns></returns>
        public static BigDecimal pow(BigDecimal x, int exp)
        {
            BigDecimal mul = x;
            BigDecimal digX = x;
            int i = exp;
            // x^0 is 1, represented as digits 1 and scale 0.
            if (i == 0)
            {
                mul.digits = 1;
                mul.scale = 0;
            }
            // mul already holds x, so only exp - 1 further multiplications are made. pow(2, 3)
            // gives 2*2*2 = 8. An exponent of 1 returns x.
            if (exp > 1)
            {
                exp--;
                for (int i2 = 0; i2 < exp; i2++)
                    mul *= digX;
            }
            mul.rescale();
            return mul;
        }

        /// <summary>
        /// A check that compares value to 0.0. Uses only your precision loss, not machine fidelity.
        /// ex 1e-30 isZero():0.isZero()
        /// </summary>
        /// <returns></returns>
        public bool isZero()
        {
            // Rescaling strips trailing zeros and keeps a value's sign, so only an exact zero has
            // zero digits. This test does not use a tolerance.
            return (digits == 0);
        }
    }
}
