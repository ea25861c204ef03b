using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace MELDARA.Common {
	public class FileHelper {

		/// <summary>
		/// Treats newpath as a file path and creates its missing parent folders, starting from the
		/// highest missing one.
		/// </summary>
		public static void MakeDirectoryStructure(string newpath) {
			var file = new FileInfo(newpath);
			if ( ! file.Directory.Exists) {
				MakeDirectoryStructure(file.DirectoryName);
				Directory.CreateDirectory(file.DirectoryName);
			}
		}

		public static string getBaseFileName(string path) {
			string s = path;
			// Only backslash counts as a separator, so a path using forward slashes comes back
			// whole.
			int i = path.LastIndexOf("\\");
			if ( i >= 0 ) 
				s = path.Substring(i+1);
			return s;
		}

		public static string getBaseFileNameRoot(string path) {
			string s = getBaseFileName(path);
			int i = s.LastIndexOf(".");
			if ( i >= 0 )
				s = s.Substring(0, i);
			return s;
		}

		public static string getBaseFileExt(string path) {
			string s = path;
			// Uses the last dot anywhere in the path, so "C:\a.b\file" gives "b\file". A path with
			// no dot returns the whole path.
			int i = path.LastIndexOf(".");
			if ( i >= 0 )
				s = path.Substring(i + 1);
			return s;
		}

		public static string getPath(string path) {
			if ( path == null || path.Length == 0 ) return "";
			// Drops a trailing backslash so that a folder path returns its parent, e.g.
			// "C:\data\in\" gives "C:\data".
			if ( path.EndsWith("\\")) path = path.Substring(0,path.Length-1);
			var fi = new FileInfo(path);
			return fi.DirectoryName;
		}

		public static List<string> getFilesRecursive(string b) {
			return getFilesRecursive(b, "*.*", "");
		}

		public static int addFilesRecursive(List<string> fileNames, string b, string mask, string since) {
			var lst = getFilesRecursive(b, mask, since);
			fileNames.AddRange(lst);
			return lst.Count;
		}

		/// <summary>
		/// Walks the tree depth first with an explicit stack, in no sorted order. Folders that
		/// cannot be read are skipped without error. If since is empty or cannot be parsed, no date
		/// filter is applied. Otherwise only files written at or after that time are kept.
		/// </summary>
		public static List<string> getFilesRecursive(string b, string mask, string since) {
			// Store results in the file results list.
			List<string> result = new List<string>();

			// Store a stack of our directories.
			Stack<string> stack = new Stack<string>();

			// Add initial directory.
			stack.Push(b);
			DateTime dtsince = DateTime.Now;
			bool bsince = false;
			if ( since != null && since.Length > 0 ) {
				try {
					dtsince = DateTime.Parse(since);
					bsince = true;
				}
				catch ( Exception ) { }
			}
			// Continue while there are directories to process
			while ( stack.Count > 0 ) {
				// Get top directory
				string dir = stack.Pop();

				try {
					// Add all files at this directory to the result List.
					if ( ! bsince )
						result.AddRange(Directory.GetFiles(dir, mask));
					else {
						foreach ( string f in Directory.GetFiles(dir, mask) ) {
							FileInfo fi = new FileInfo(f);
							if ( fi.LastWriteTime >= dtsince )
								result.Add(f);
						}
					}
					// Add all directories at this directory.
					foreach ( string dn in Directory.GetDirectories(dir) )
						stack.Push(dn);
				}
				catch {
					// Could not open the directory.
				}
			}
			return result;
		}

		/// <summary>
		/// Guesses a file type from its content. Buffers that are null or under 200 bytes stay
		/// "Unknown"/"bin". Any index error is caught and keeps whatever was set so far.
		/// </summary>
		public static void identifyType(Byte[] b, ref string idFileType, ref string idFileExtension) {
			idFileType = "Unknown";
			idFileExtension = "bin"; //default

			if ( b == null || b.Length < 200 ) return;
			try {
				// search for a JPG(JFIF) signature after the first 'J'
				int i = -1;
				// Scans the whole buffer for the first 0x4A byte, not only its start, so this test
				// runs before every header check.
				for ( int j = 0; j < b.Length; j++ ) {
					if ( b[j] == 0x4A ) {
						i = j;
						break;
					}
				}
				if ( i >= 0 ) {
					if ( b[++i] == 0x46 ) if ( b[++i] == 0x49 ) if ( b[++i] == 0x46 ) {
								idFileExtension = "jpg";
								idFileType = "JPEG Image";
								return;
							}
				}

				// now look at first 4 bytes 				
				// Gif - GIF87a or GIF89a
				if ( (b[0] == 0x47 && b[1] == 0x49) ) {
					idFileExtension = "gif";
					idFileType = "GIF Image";
					return;
				}
				if ( b[0] == 0x42 && b[1] == 0x4D ) {
					idFileType = "BMP Image";
					idFileExtension = "bmp";
					return;
				}
				if ( b[0] == 0x25 && b[1] == 0x50 && b[2] == 0x44 && b[3] == 0x46 ) {
					idFileType = "Adobe PDF";
					idFileExtension = "pdf";
					return;
				}
				if ( b[0] == 0x3C ) { // quicker detection of HTML stext and other than looking for the ascii pattern
					idFileType = "Text Markup";
					idFileExtension = "htm";
					return;
				}
				if ( b[0] == 0x49 && b[1] == 0x53 && b[2] == 0x41 && b[3] == 0x2A ) {
					idFileType = "EDI Text File";
					idFileExtension = "edi";
					return;
				}
				// wave file is a specific pattern that must be elimiated before checking for percent ascii
				if ( b[0] == 0x52 && b[1] == 0x49 && b[2] == 0x46 && b[3] == 0x46 ) {
					if ( b[8] == 0x57 && b[9] == 0x41 && b[10] == 0x56 ) {
						idFileType = "Wave Sound File";
						idFileExtension = "wav";
					}
					return;
				}
				// PNG does not return. Setting the extension away from "bin" only skips the text
				// and zip tests, so the TIFF tests can still override it.
				if ( b[0] == 0x89 ) {
					idFileType = "PNG Image File";
					idFileExtension = "png";
				}

				// always check for text/etc of 80% of bytes in ascii 32-127 and allowing for CRLF Basic HTML and text file types
				if ( idFileExtension.Equals("bin") ) {
					int iNonAscii = 0;
					for ( int j = 0; j < b.Length; j++ ) {
						if ( b[j] < 32 || b[j] > 127 ) {
							if ( b[j] != 0x0D && b[j] != 0x0A ) iNonAscii++;
						}
					}
					double temp = (double)(b.Length - iNonAscii);
					double denom = (double)b.Length;
					// A buffer counts as text when more than 80% of its bytes are 32-127, CR or
					// LF. For example, 1000 bytes with 150 outside that range is 85%.
					if ( (temp / denom) * 100 > 80.0 ) {
						idFileType = "HTML or Text";
						idFileExtension = "htm";
						return;
					}
				}
				// This runs after the text test, so a mostly printable buffer is reported as text,
				// not zip.
				if ( idFileExtension.Equals("bin") ) if ( b[0] == 0x50 && b[1] == 0x4B ) {
						idFileType = "Zip File";
						idFileExtension = "zip";
					}

				// .TIF a specific pattern
				if ( b[0] == 0x49 ) if ( b[1] == 0x49 && b[2] == 0x2A ) {
						idFileType = "TIFF Little Endian Image";
						idFileExtension = "tif";
						return;
					}
				if ( b[0] == 0x4D ) if ( b[1] == 0x4D && b[2] == 0x2A ) {
						idFileType = "TIFF Motorola Image";
						idFileExtension = "tif";
						return;
					}

			}
			catch ( Exception ) {
			}
			return;
		}


		/// <summary>
		/// Returns the byte offset of the next character the reader will return. It reads the
		/// StreamReader private fields charBuffer, charPos and byteLen through reflection, so it
		/// depends on those field names existing. With Position 4096, byteLen 4096 and 100
		/// single-byte chars consumed, it returns 100.
		/// </summary>
		public long GetActualPosition(StreamReader reader) {
			// shift position back from BaseStream.Position by the number of bytes read
			// into internal buffer.
			char[] charBuffer = (char[])reader.GetType().InvokeMember(
					"charBuffer",
					BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField,
					null,
					reader,
					null);

			int charpos = (int)reader.GetType().InvokeMember(
				"charPos",
				BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField,
				null,
				reader,
				null);
			int charlen = reader.CurrentEncoding.GetByteCount(charBuffer, 0, charpos);
			var  byteLen = (int)reader.GetType().InvokeMember(
				"byteLen",
				BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField,
				null,
				reader,
				null);
			return reader.BaseStream.Position - byteLen + charlen;
		}
	}
}
