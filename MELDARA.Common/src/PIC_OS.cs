using System;
using System.Linq;
using System.Text;
using System.IO;

namespace MELDARA.Common
{
	public class PIC_OS
	{
        
		/// <summary>
		/// These are the largest and smallest nonzero magnitudes the 8-bit PIC exponent can carry.
		/// Zero is handled apart from them.
		/// </summary>
		public const double PIC_MAX = 6.80564733683421e38;
        public const double PIC_MIN = 5.87747175684835e-39;
        public const int DoubleExpBias = 1023;
        public const int PICExpBias = 127;
        public const int PICFloatSize = 5;
        public const int PICMaxSize = 2048;

        /// <summary>
        /// This one static buffer is shared by every conversion. It is created on the first error
        /// and stays null until then. Messages build up until clearWriteErrors is called.
        /// </summary>
        public static StringBuilder errors;

        /// <summary>
        /// Return whether or not the double value fits into the range supported by the PIC tools.
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool inRange(double val)
        {
	        bool retv = true;
	        double absv = Math.Abs(val);
	        if( absv != 0 )
	        {
		        // Zero is exempt because an exponent byte of 0 encodes zero.
		        if( absv < PIC_MIN || absv > PIC_MAX )
		        {
			        retv = false;
		        }
	        }
	        return retv;
        }

        /// <summary>
        /// Read a "PIC Float" from the supplied binary reader. A PIC Float is floating point value stored in 5 bytes.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static double readPICFloat(BinaryReader reader)
        {
	        byte[] flr = new byte[PICFloatSize];

	        // This always consumes exactly five bytes. If the stream ends early, ReadByte throws.
	        for( int i = 0; i<PICFloatSize; i++ )
	        {
		        flr[i] = reader.ReadByte();
	        }
	        return PICToDouble(flr);
        }

        /// <summary>
        /// Read a floating point value from a byte array.
        /// </summary>
        /// <param name="pfVal"></param>
        /// <param name="offset"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static double PICToDouble(byte[] pfVal, int offset, int len)
        {
	        byte[] flr = new byte[PICFloatSize];
	        int extra = 0;
	        // At most five bytes are copied, and missing trailing bytes stay zero. When len is 4,
	        // the first byte goes to flr[0] and the other three go to flr[2..4], so flr[1] stays
	        // 0. That byte holds the sign and the top mantissa bits.
	        for( int i = 0; i < len && i<PICFloatSize; i++ )
	        {
		        if( len == 4 && i > 0 )
		        {
			        // we missed the MSB - older data had this "feature" so leave it in place.
			        extra = 1;
		        }
		        flr[i+extra] = pfVal[offset+i];
	        }
	        return PICToDouble(flr);
        }

        /// <summary>
        /// Convert the val to a pic float and then back again to get the resulting floating point between data transfers.
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static double DoubleToPICVal(double val)
        {
            // This round trip exposes the precision lost in the tool format. A failed conversion
            // only adds to errors, and the decoded value is still returned.
            byte[] flr = new byte[PICFloatSize];
            doubleToPICFloat(val, flr);
            return PICToDouble(flr);
        }

        /// <summary>
        /// Convert a PIC floating point value (first byte is the exponent, remaining bytes are the mantissa)
        /// To a Double value.  Mantissa has an implied 1 at the front
        /// </summary>
        /// <param name="pfVal"></param>
        /// <returns></returns>
        public static double PICToDouble(byte[] pfVal)
        {
	        byte[] dVal = new byte[8];
	        double outval = 0;
	        // An exponent byte of 0 always decodes as 0, whatever the mantissa bytes hold.
	        if( pfVal[0] != 0 )
	        {
		        // extract the sign from the floating point value and save it for later.
		        uint sign = (uint)(((uint)(pfVal[1] & 0x80)) << 24);

		        // Clear out the doubleVal buffer to receive the value.
		        int i = 0;
		        for( i = 0; i < dVal.Length; ++i )
		        {
			        dVal[i] = 0;
		        }
        
		        // The mantissa bytes 1 to 4 are stored most significant first. They are reversed
		        // into dVal[6..3] to fit the little-endian double layout.
		        i = 6;

		        for(int li = 1; li < 5; li++ )
		        {
			        dVal[i--] = pfVal[li];
		        }
		        // This clears the sign bit, which takes the place of the implied leading 1 of the
		        // mantissa.
		        dVal[6] = (byte)(dVal[6] & 0x7F);
		        int j, q;
		        int x = 0;
		        // The PIC top byte holds 7 mantissa bits, but the double's top byte holds only 4.
		        // A right shift of three bits across bytes 6 to 2 aligns the two.
		        for(i = 0; i<3; i++ )
		        {
			        for(j = 6; j>=2; j-- )
			        {
				        q = ((x * 256) & 0xFFFF) + dVal[j];
				        q >>= 1;
				        x = dVal[j] & 0x01;
				        dVal[j] = (byte)(q & 0xFF);
			        }
		        }
		        dVal[6] = (byte)(dVal[6] & 0x0F);
        
		        // Both branches give exponent - 127 + 1023. For example, PIC 127 (2^0) becomes
		        // 1023, and PIC 126 becomes 1022.
		        int exponent = pfVal[0];
		        if( pfVal[0] >= PICExpBias )
		        {
			        exponent = exponent - PICExpBias + DoubleExpBias;
		        }
		        else
		        {
			        exponent = DoubleExpBias - (PICExpBias - exponent);
		        }
		        // The shift puts the 11-bit exponent above the top 4 mantissa bits, leaving bit 15
		        // of the top two bytes for the sign.
		        exponent = exponent << 4;
		        if( (pfVal[1] & 0x080) == 0 ) // bit 23 is the sign bit on an 8087.
		        {
			        exponent &= 0x007FFF;
		        }
		        else
		        {
			        exponent |= 0x008000;
		        }
		        dVal[6] = (byte)(dVal[6] | ((byte)(exponent & 0x00FF)));
		        dVal[7] = (byte)((exponent & 0x00FF00) >>8);

		        // This assumes the machine is little-endian, matching the byte order built above.
		        outval = BitConverter.ToDouble(dVal,0);

	        }
	        return outval;

        }

        /// <summary>
        /// Convert a System Double value into a "PIC Float" representation that can be understood by a 8087
        /// or compatible Floating Point chip.  
        /// </summary>
        /// <param name="val"></param>
        /// <param name="picFloat"></param>
        /// <returns></returns>
        public static bool doubleToPICFloat(double val, byte[] picFloat)
        {
	        byte[] dc = BitConverter.GetBytes(val);

	        bool retv = false;
	        int i,j;
	        ushort pickBuf;

	        // Initialize PIC array to 0
	        for( i = 0; i < picFloat.Length; i++ )
	        {
		        picFloat[i] = 0;
	        }
	        // Extract the exponent
	        int exponent = ((dc[7] & 0x07F) * 256 + (dc[6]&0x0F0))>> 4;
	        if( exponent == 0 ) // zero is zero in both formats
	        {
		        return true;
	        }
	        
	        if( exponent >= DoubleExpBias )
	        {
		        exponent = (exponent - DoubleExpBias + PICExpBias) & 0xFFFF;
	        }
	        else
	        {
		        exponent = (PICExpBias - (DoubleExpBias - exponent)) & 0xFFFF;
	        }
	        // A nonzero high byte means the exponent does not fit in 8 bits. Thanks to the 0xFFFF
	        // mask, values too small also fail here. For example, double exponent 1223 gives 327
	        // and fails, and 823 gives -73, which wraps to 0xFFB7 and also fails.
	        if( (exponent & 0xFF00) == 0 )  // is the value not too big for picFloat format.
	        {
		        // extract the mantissa, shifting it left by three bits.
		        dc[6] = (byte)(dc[6] & 0x0F); // clear all the exponent bits to leave mantissa
		        byte carry = 0;
		        // This shifts the 52-bit mantissa left by three bits so its top 7 bits land in
		        // dc[6]. Low bits beyond the 31 that are kept are dropped, which truncates rather
		        // than rounds.
		        for( i = 1; i <= 3; i++ )
		        {
			        for( j = 0; j <= 6; j++ )
			        {
				        pickBuf = (ushort)((dc[j]&0xFF) << 1 | carry);
				        carry = (byte)(((pickBuf & 0xFF00) >> 8) & 0x01);
				        dc[j] = (byte)(pickBuf &0xFF);
			        }
		        }

		        picFloat[0] = (byte)(exponent & 0xFF);
		        // picFloat[1..4] take dc[6..3], most significant byte first.
		        for( j = 2; j <= 5; j++ )
		        {
			        picFloat[j-1] = dc[9-(j+1)];
		        }
		        if( (dc[7] & 0x080) != 0 ) // the floating point sign bit
		        {
			        picFloat[1] |= 0x80;  // move it to the top bit of the first mantissa byte.
		        }
		        retv = true;

		        // Checks the round trip. Values that lose low bits, such as 0.1, are logged and
		        // return false even though picFloat is already filled.
		        double pval = PICToDouble(picFloat);
		        if( pval != val )
		        {
			        if( errors == null )
			        {
				        errors = new StringBuilder();
			        }
			        errors.AppendFormat("Error in Floating point conversion: value {0:F4} converts to  {1:F4}\r\n",val,pval);
			        retv = false;
		        }
	        }
	        else
	        {
		        retv = false;
	        }

	        return retv;
        }

        /// <summary>
        /// Write a double value out as a PIC Float
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="val"></param>
        public static void writePICFloat(BinaryWriter writer, double val)
        {
	        byte[] flr = new byte[PICFloatSize];
	        // The five bytes are written even on failure. For an out-of-range value they are all
	        // zero, because doubleToPICFloat zeroes the array first.
	        if( ! doubleToPICFloat(val, flr) )
	        {
		        if( errors == null )
		        {
			        errors = new StringBuilder();
		        }
		        errors.AppendFormat("Floating point value {0:F4} Exceeds Tool Limits!\r\n",val);

	        }

	        for( int i = 0; i < PICFloatSize; i++ )
	        {
		        writer.Write(flr[i]);
	        }
        }

        /// <summary>
        /// clear out all the errors from the current (presumd) group of safeWrite calls.
        /// </summary>
        public static void clearWriteErrors()
        {
	        // This empties the buffer but keeps the instance, so errors stays non-null after its
	        // first use.
	        if( errors != null )
	        {
		        errors.Clear();
	        }
        }

	}
}
