using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MELDARA.Common {

	public static class HelperTools {

		/// <summary>
		/// Two upper-case digits per byte, e.g. {0x0A, 0xFF} gives "0AFF".
		/// </summary>
		public static string ToHexString(this IEnumerable<byte> bytes) {
			return new string((from b in bytes
				from hex_v in b.ToString("X2").ToCharArray()
				select hex_v).ToArray());
		}

		public static string ToHexString(this IEnumerable<byte> bytes, int len) {
			return new string((from b in bytes.Take(len)
				from hex_v in b.ToString("X2").ToCharArray()
				select hex_v).ToArray());
		}

		/// <summary>
		/// Converts each pair of characters, with a trailing odd character as one digit, so "1A2"
		/// gives {0x1A, 0x02}. The first pair that does not parse ends the loop, and the bytes so
		/// far are returned.
		/// </summary>
		public static byte[] StringToByteArray(this string hexData) {
			List<byte> b = new List<byte>();
			string ts = string.Empty;
			int iLen = hexData.Length;
			int j = 0;
			try {
				for ( int i = 0; i < iLen; i += 2 ) {
					j = iLen - i > 1 ? 2 : 1;
					ts = hexData.Substring(i, j);
					ts = ts.Replace("\0", "0");
					ts = ts.Replace("\x03è", "0"); // world file output symbol for a zero!!??
					b.Add(Convert.ToByte(ts, 16));
				}
			}
			catch ( Exception ) {
			}
			return b.ToArray();
		}


		/// <summary>
		///   Returns a Signed short from a 4 hex char input string
		/// </summary>
		/// <param name="s4HexChars"> string of exactly 4 hex chars  </param>
		public static short FourHexCharStringToShort(this string s4HexChars) {
			var sv = (short)-1;
			try {
				byte[] b = StringToByteArray(s4HexChars);
				// The first byte is the high byte, so "FFFE" gives -2. -1 also comes back when
				// there are fewer than two bytes.
				sv = (short)((b[0] << 8) + b[1]);
			}
			catch {
			}
			return sv;
		}


		/// <summary>
		///   Returns a Unsigned short from a 4 hex char input string
		/// </summary>
		/// <param name="s4HexChars"> string of exactly 4 hex chars  </param>
		public static ushort FourHexCharStringToUshort(this string s4HexChars) {
			ushort u = 0;
			try {
				byte[] b = StringToByteArray(s4HexChars);
				// "FFFE" gives 65534. 0 comes back when there are fewer than two bytes.
				u = (ushort)((b[0] << 8) + b[1]);
			}
			catch ( Exception ) {
			}
			return u;
		}

		public static string Ntimes(this string s, int n) {
			// "ab".Ntimes(3) gives "ababab". An n of 0 gives "", and a negative n throws.
			return String.Join("", Enumerable.Repeat(s, n));
		}

		public static string Ntimes(this char c, int n){ 
			return String.Join("", Enumerable.Repeat(c, n));
		}

		/// <summary>
		/// Copy objects properties from the Source to the Target using similar named properties
		/// </summary>
		public static void CopyTo(this object S, object T) {
			// Properties are matched by exact name only. Each matching target property needs a
			// public setter that accepts the source value, or Invoke throws after earlier
			// properties are already copied.
			foreach ( PropertyInfo pS in S.GetType().GetProperties() ) {
				foreach ( PropertyInfo pT in T.GetType().GetProperties() ) {
					if ( pT.Name != pS.Name ) continue;
					pT.GetSetMethod().Invoke(T, new[] { pS.GetGetMethod().Invoke(S, null) });
				}
			}
		}
	}
}
