using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;

namespace MELDARA.Common
{
	/// <summary>
	/// Generalized class supporting parsing of several different input file types.
	/// Contains facilities to parse single, multiple and nested structures in
	/// tables. Supports units and delimiters as well as key/value pairs in
	/// strings.
	/// </summary>
	public class Parser
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public Parser()
		{
			line = "";
			dt = DateTime.Now;
		}

		public void setMemoryInput( MemoryStream ms )
		{
			memoryInput = ms;
		}

		public bool openString( string data )
		{
			// Unlike open, no line is preloaded and lineno is not advanced.
			inp = new StringReader( data );
			return true;
		}

		/// <summary>
		/// Opens file at specified location and prepares for parsing.
		/// </summary>
		/// <param name="path">Location of file to be open.</param>
		/// <returns></returns>
		public bool open( string path )
		{
			bool success = true;
			filename = path;
			try
			{
				// The first line is read immediately and lineno becomes 1. Callers that call
				// readLine right after open will skip this first line.
				inp = new StreamReader( filename );
				line = inp.ReadLine();
				lineno++;
			}
			catch ( Exception )
			{
				// Any failure, such as a missing file or denied access, is reported only as false.
				// lineno is left unchanged.
				success = false;
			}
			return success;  
		}

		/// <summary>
		/// Closes input parser file if any.
		/// </summary>
		public void close()
		{
			if ( inp != null )
			{
				inp.Close();
			}
		}

		/// <summary>
		/// Sets text reader input.
		/// </summary>
		/// <param name="reader">Text reader to set as parser input.</param>
		public void setInpStream( TextReader reader )
		{
			inp = reader;
		}

		/// <summary>
		/// Reads next line in the input stream.
		/// </summary>
		/// <returns>True iff read operation succeeds.</returns>
		public bool readLine()
		{
			bool result = true;
			line = "";
			if ( inp != null )
			{
				// ReadLine returns null at end of input, so line may be null after a failed read.
				// Callers such as trimLine and contains would then throw.
				line = inp.ReadLine();
				if ( line != null )
				{
					lineno++;
				}
				else
				{
					result = false;
				}
			}
			else if ( memoryInput != null )
			{
				// Memory input is read as single bytes, each taken as one character. No text
				// decoding is applied.
				int ch = memoryInput.ReadByte();
				while ( ch != '\r' && ch != '\n' && ch != -1 )
				{
					line += ( (char)ch ).ToString();
					ch = memoryInput.ReadByte();
				}
				if ( ch == '\r' && memoryPeek() == '\n' )
					memoryInput.ReadByte();
				// An empty line in memory input is indistinguishable from the end of input, so
				// both return false. The '\r' or '\n' that ended the line is consumed, and so is
				// a following '\n' of a CRLF pair.
				if ( line.Length == 0 )
					result = false;
			}
			return result;
		}

		/// <summary>
		/// Shortcut method to eliminated any spaces at the front and end of a line.
		/// </summary>
		public void trimLine()
		{
			line = line.Trim();
		}

		/// <summary>
		/// Remove any 0's found in the line.
		/// </summary>
		public void removeBinaryZero()
		{
			line = line.Replace( "\0", string.Empty ).Trim();
		}

		/// <summary>
		/// Reads in next line of input, ready for parsing. This method is equivalent to
		/// calling readLine followed by splitLine.
		/// </summary>
		/// <returns>Number of words/tokens found in the like split.</returns>
		public int readNext()
		{
			readLine();
			return splitLine();
		}

		/// <summary>
		/// Same as {@link #readNext()} except the specified delimiter is used instead
		/// of the default ','.
		/// </summary>
		/// <param name="delimiter">String containing the single character delimiter that
		/// should be used to split the input line on the readLine operation.</param>
		/// <returns>Integer representing the number of tokens/words found on the line.</returns>
		public int readNext( string delimiter )
		{
			readLine();
			// The same splitLine is used with repeated delimiters kept, so empty fields between
			// adjacent delimiters survive as empty tokens.
			return splitLine( line, delimiter, false, true );
		}

		/// <summary>
		/// Simple shortcut method to skip a line of input. This is equivalent to calling
		/// readLine.
		/// </summary>
		public void skipLine()
		{
			readLine();
		}

		/// <summary>
		/// Search parser input forward from current position until
		/// any of the tokens are found which ever comes first.
		/// </summary>
		/// <param name="tokens">List of tokens to search for.</param>
		/// <returns>True iff one of the tokens is found.</returns>
		public bool find ( string[] tokens )
		{
			int pos = -1;
			int z;
			int len = tokens.Length;

			if ( line.Length > 0 )
			{
				// Tokens are tried in array order, and the first one present on a line wins.
				for ( z = 0; z < len && pos < 0; z++ )
				{
					pos = line.IndexOf( tokens[ z ] );
				}
			}
			// The current line is checked first, so a token already on the loaded line is found
			// without reading further.
			while ( !eof() && pos < 0 )
			{
				skipLine();
				if ( line.Length > 0 )
				{
					for ( z = 0; z < len && pos < 0; z++ )
					{
						pos = line.IndexOf( tokens[ z ] );
					}
				}
			}
			return pos >= 0;
		}

		/// <summary>
		/// Same as {@link #find(String)} except the input is reset to the start of
		/// input before the find operation begins.
		/// </summary>
		/// <param name="value">String to find.</param>
		/// <returns>Boolean true iff the value is found in the input.</returns>
		public bool findFirst ( string value )
		{
			// A file is rewound to its start with the counters; other readers search on from
			// wherever inp currently is.
			if ( inp is StreamReader )
			{
				( (StreamReader)inp ).BaseStream.Seek( 0, SeekOrigin.Begin );
				( (StreamReader)inp ).DiscardBufferedData();
			}
			lineno = 0;
			pos = 0;
			return find( value );
		}

		private bool find ( string value )
		{
			char ch = (char)0;
			int idx = 0;

			// A char cast of -1, the end of stream value, becomes 0xffff, which is used here as
			// the end marker.
			while ( (ushort)(ch = (char)inp.Read()) != 0xffff )
			{
				pos++;
				if ( ch == '\n' )
				{
					lineno++;
				}
				//
				//  if we match the first character
				//
				if ( ch == value[ idx ] )
				{
					// Matching continues by peeking ahead and consuming one character at a time. A
					// mismatch breaks out with the mismatching character still unread.
					do
					{
						//check for end of value
						idx++;

						ch = (char)inp.Peek();
						// On a partial match the scan restarts at the mismatching character but
						// does not back up. A value with a repeated prefix can therefore be
						// missed, for example "aab" inside "aaab".
						if ( idx != value.Length && ch != value[ idx ] )
						{
							break;
						}
						if ( ch == '\n' )
						{
							lineno++;
						}
						pos++;
						inp.Read();
					} while ( idx != value.Length && ch != (char)0xffff && value[ idx ] == ch );
					//
					// we have a complete match
					//
					if ( idx == value.Length )
					{
						// On success the stream is positioned just past the last matched
						// character.
						return true;
					}
					else
					{
						//
						// reset to the front of the 'value'
						//
						idx = 0;
					}
				}
			}//end big while
			//
			// reached EOF without finding our string
			//
			return false;   //not found
		}

		/// <summary>
		/// Returns named parameter value from output of splitLine method.
		/// For example, if the input line looked like name = value, then
		/// the call parser["name"] would return "value".
		/// </summary>
		/// <param name="value">Name of the parameter value to return.</param>
		/// <returns>String value of the parameter requested. Null if its not found.</returns>
		public string this[ string v ]
		{
			get
			{
				// Before any readMap call the getter yields "" rather than null. The setter would
				// throw here because map is still null.
				if ( map == null )
					return "";
				// A missing key returns null from the Hashtable, not "". Keys were lowercased by
				// readMap, so lookups must use lowercase names.
				return (string)map[ v ];
			}
			set
			{
				// not really used...
				if ( !map.ContainsKey( v ) )
					map.Add( v, value );
				else
					map[ v ] = value;
			}
		}

		public int getMapInt( string v )
		{
			if ( map == null )
				return 0;
			int value = 0;
			// TryParse leaves value 0 for a missing key, null or non-numeric text.
			int.TryParse( (string)map[ v ], out value );
			return value;
		}

		/// <summary>
		/// Returns individual token value from most recent splitLine method execution.
		/// </summary>
		/// <param name="i">Index of token to return string value of.</param>
		/// <returns>String value of the corresponding token. Empty string if the index
		/// is greater than the total number of tokens.</returns>
		public string this[ int i ]
		{
			//
			// return whitespace delimited string
			//
			get
			{
				// Only the upper bound is checked, so a negative index still throws.
				if ( i >= words.Count )
				{
					return "";
				}
				return words[ i ];
			}
			set
			{
				words[ i ] = value;
			}
		}

		/// <summary>
		/// Converts token value into double precision floating point number.
		/// </summary>
		/// <param name="idx">Index of token to convert.</param>
		/// <returns>Double value of token at index if it exists, 0.0 if not.</returns>
		public double toDouble ( int idx )
		{
			return getDouble( idx );
		}

		/// <summary>
		/// Converts token value into integer.
		/// </summary>
		/// <param name="idx">Index of token to convert.</param>
		/// <returns>Integer value of token at index if it exists, 0 if not.</returns>
		public int toInt ( int idx )
		{
			if ( idx >= words.Count )
			{
				return 0;
			}
			// Unlike getInt, an empty token throws a format error here.
			return int.Parse( words[ idx ] );
		}

		/// <summary>
		/// Evaulates token result for logical yes or no.
		/// </summary>
		/// <param name="idx">Index of token to convert.</param>
		/// <returns>"Y" or "N" depending on the value of the token at the index position.</returns>
		public string toYN( int idx )
		{
			// No bounds check is done here, so an index past the tokens throws rather than
			// defaulting to "N".
			string val = words[idx];
			// if null value, default to "N"
			if ( val.Length == 0 )
				return "N";
			char ch = val[ 0 ];
			// Only the first character counts, so "yes", "Yes" and "1" all give "Y", and anything
			// else gives "N".
			if ( ch == 'Y' || ch == 'y' || ch == '1' )
				return "Y";
			return "N";
		}

		/// <summary>
		/// Evaluates input state for end of file indication.
		/// </summary>
		/// <returns>True iff the end of parser input reached.</returns>
		public bool eof()
		{
			try
			{
				// With no input set at all, the parser is treated as already at the end.
				if ( inp == null && memoryInput == null )
					return true;
				if ( inp != null )
				{
					// TextReader.Peek returns -1 both at the end and for readers that cannot peek,
					// so such readers always report end of file here.
					if ( inp.Peek() == -1 )
					{
						return true;
					}
				}
				else if ( memoryInput != null )
				{
					if ( memoryInput.Position >= memoryInput.Length )
						return true;
				}
			}
			catch ( Exception )
			{
			}
			return false;
		}

		/// <summary>
		/// Evaluates end of line/record.
		/// </summary>
		/// <returns>True iff end of line or end of record indicator met.</returns>
		private bool eol()
		{
			int ch;
			if ( inp != null )
			{
				ch = inp.Peek();
				// Character 26 (Ctrl-Z) also ends a record for text input. Memory input does not
				// check for it.
				if ( ch == '\n' || ch == '\r' || ch == 26 )
				{
					return true;
				}
			}
			else if ( memoryInput != null )
			{
				// The memory stream is read one byte and then rewound, so this check never
				// consumes input.
				long pos = memoryInput.Position;
				int ch2 = memoryInput.ReadByte();
				// End of memory input is also treated as end of line.
				if ( ch2 == -1 )
					return true;
				memoryInput.Position = pos;
				if ( ch2 == '\n' || ch2 == '\r' )
					return true;
			}
			return false;
		}

		/// <summary>
		/// Evalutes for end of record.
		/// </summary>
		/// <returns>True iff end of file reached or "\n" or '\r' met.</returns>
		private bool eor()
		{
			try
			{
				// Exceptions from peeking are swallowed and treated as end of record, so a failed
				// reader stops the token loops.
				if ( !( eof() || eol() ) )
				{
					return false;
				}
			}
			catch ( Exception )
			{
			}
			return true;
		}

		/// <summary>
		/// Comma delimited value extraction shortcut. Same as calling dsv( maxWords, ',', '"');
		/// </summary>
		/// <param name="maxWords">Maximum number of words/tokens that will be returned in extraction.</param>
		/// <returns>Number of words/tokens found on line.</returns>
		private int csv( int maxWords )
		{
			return dsv( maxWords, ',', '"' );
		}

		public int dataCount()
		{
			return words.Count;
		}

		/// <summary>
		/// General delimiter separated value extractor. All data values split
		/// on this input line and counted. Counting stops when maxWords are met
		/// or if end of file or end of line condition encountered. Tokens containing
		/// whitespace can be delimited with sd (single delimiter) as needed (useful
		/// for file names). The resulting tokens can be accessed via the parser
		/// default [int] operator.
		/// </summary>
		/// <param name="maxWords">Maximum number of tokens/words to count and extract.</param>
		/// <param name="fs">Token or field separator (delimiter).</param>
		/// <param name="sd">Single quote token delimiter, useful for input tokens containing
		/// whitespace.</param>
		/// <returns></returns>
		private int dsv( int maxWords, char fs, char sd )
		{
			string delimiters = " \t";
			string word;

			// dsv reads directly from inp and calls inp.Peek unguarded, so it requires a
			// TextReader input, not memoryInput.
			words.Clear();

			// Blank lines are skipped before splitting, so a call never returns zero tokens merely
			// because an empty line came first.
			if ( skipBlankLines )
			{
				while ( !eof() && isEOL() )
				{
					ignoreEOL();
					ignore( delimiters );
				}
			}
			while ( !eor() )
			{
				ignore( delimiters );

				if ( !eor() )
				{
					if ( inp.Peek() == sd )
					{
						inp.Read();

						word = "";
						// A quoted token ends only at the closing quote character. With
						// allowEORInQuotes true, the loop continues past line ends, so a missing
						// closing quote consumes input until the stream end. When Peek then
						// returns -1, this loop never exits.
						while ( inp.Peek() != sd )
						{
							if ( eor() && !allowEORInQuotes )
								break;
							word += ( (char)inp.Read() ).ToString();
						}
						words.Add( word );
						// maxWords is checked only in the unquoted branch, so quoted tokens can
						// exceed the limit.
						if ( inp.Peek() == sd )
						{
							inp.Read();
							ignore( delimiters );
							// Only one field separator after a closing quote is consumed. Trailing
							// spaces are skipped first so that "a" , b splits cleanly.
							if ( inp.Peek() == fs )
							{
								inp.Read();
							}
						}
					}
					else
					{
						word = "";
						while ( !eor() && inp.Peek() != fs )
						{
							word += ( (char)inp.Read() ).ToString();
						}
						words.Add( word );
						if ( inp.Peek() == fs )
						{
							inp.Read();
						}
						if ( maxWords != 0 && words.Count >= maxWords )
						{
							break;
						}
					}
				}
			}
			// The line ending is consumed so the next call starts on the following record.
			if ( isEOL() )
			{
				ignoreEOL();
			}

			return words.Count;
		}

		private void ignore( string values )
		{
			try
			{
				// A character cast of -1 at the end of stream is 0xffff, which is not in the set,
				// so the loop stops at the end.
				while ( values.Contains( ( (char)inp.Peek() ).ToString() ) )
				{
					inp.Read();
				}
			}
			catch ( Exception )
			{
			}
		}

		private char memoryPeek()
		{
			long pos = memoryInput.Position;
			int ch = memoryInput.ReadByte();
			memoryInput.Position = pos;
			// At the end of the stream ReadByte returns -1, and this cast turns it into 0xffff.
			// Callers comparing against '\r' or '\n' therefore see no line end.
			return (char)ch;
		}

		private bool isEOL()
		{
			char ch;
			if ( inp != null )
			{
				ch = (char)inp.Peek();
			}
			else if ( memoryInput != null )
			{
				ch = memoryPeek();
			}
			else
			{
				// With no input at all, every position counts as end of line, which lets the skip
				// loops terminate.
				return true;
			}
			if ( ch == '\r' )
			{
				return true;
			}
			if ( ch == '\n' )
			{
				return true;
			}
			return false;
		}

		private void ignoreEOL()
		{
			char ch;
			if ( inp != null )
			{
				ch = (char)inp.Peek();
				// A CR, an LF or a CRLF pair is consumed as one line end. lineno is counted only
				// when an LF is seen, so lone CR endings are not counted.
				if ( ch == '\r' )
				{
					inp.Read();
					ch = (char)inp.Peek();
				}
				if ( ch == '\n' )
				{
					inp.Read();
					lineno++;
				}
			}
			else if ( memoryInput != null )
			{
				ch = memoryPeek();
				if ( ch == '\r' )
				{
					memoryInput.ReadByte();
					ch = memoryPeek();
				}
				if ( ch == '\n' )
				{
					// Memory input consumes the same line ending forms but never advances lineno.
					ch = (char)memoryInput.ReadByte();
				}
			}
		}

		/// <summary>
		/// Whitespace delimited value extraction; every delimiter separates a token.
		/// </summary>
		/// <param name="maxWords">Maximum number of values to extract and count.</param>
		/// <returns>Number of tokens found on the line.</returns>
		public int wsDelimited( int maxWords )
		{
			string delimiters = " \t";

			return delimited( delimiters, false, maxWords );
		}

		/// <summary>
		/// Alternate space delimited extraction mechanism.
		/// </summary>
		/// <param name="maxWords">Maximum number of tokens/words to extract.</param>
		/// <returns>Integer number of tokens found on the line.</returns>
		public int spaceDelimited( int maxWords )
		{
			string delimiters = " \t";
			return delimited( delimiters, true, maxWords );
		}

		// pair delimted input support using the equation sign as a key value separator.


		/// <summary>
		/// General comma separated key/value pair extractor. Useful for key parameter based input
		/// sources. The resulting map is available via the getMap(), for a specific named parameter, use
		/// parser["name"] where name is replaced with the actual key search item below.
		/// </summary>
		/// <returns>Hashtable of key value pairs.</returns>
		public Hashtable getMap()
		{
			return map;
		}

		/// <summary>
		/// Break up comma separated value /equation pair input line. readLine
		/// must be called to read in the line of input to be processed. Parameters found
		/// on the line are made available via the [int] operator.
		/// </summary>
		/// <param name="pairdelim">String value containing the ',' character.</param>
		public void readMap ( string line, string pairdelim )
		{
			//
			// Build the map of parameter pairs.
			//
			splitLine( line, pairdelim, true, true );
			// The pair tokens are copied out because the splitLine calls below overwrite words.
			List<string> list = new List<string>();
			for ( int i = 0; i < words.Count; i++ )
			{
				list.Add( words[i] );
			}
			int len = list.Count;

			map = new Hashtable();
			for ( int i = 0; i < len; i++ )
			{
				if ( list[i].Length > 0 )
				{
					// Each pair is split on '=' with whitespace removed. A missing '=' stores the
					// key with an empty value.
					splitLine( list[i], "=", true, true );
					if ( words.Count > 0 )
					{
						if ( words.Count > 1 )
							map.Add( words[0].ToLower(), words[1] );
						else
							map.Add( words[0].ToLower(), "" );
					}
				}
			}
		}


		//-------------- primary line splitting methods

		/// <summary>
		/// Called to split the current line on the input. This is
		/// equivalent to the call splitLine( ",", false, true ) which specifies ',' as
		/// the delimiter, no multiple delimiter ignore and white space is ignored.
		/// </summary>
		/// <returns></returns>
		public int splitLine ()
		{
			return splitLine( line, ",", false, true );
		}

		/// <summary>
		/// Called to split the current line on the input.
		/// </summary>
		/// <param name="delimiter">Specifies the character that should be used as the
		/// string delimiter.</param>
		/// <param name="ignoreDelimiters">Boolean iff true repeated delimiters will be
		/// ignored, and no empty tokens will be returned as a result of this split.</param>
		/// <param name="ignoreWS">Boolean iff true tokens will be returned trimmed of
		/// all white space. I.e. no whitespace will be found at the start or the end
		/// of any tokens returned.</param>
		/// <returns>Integer value specifying the number of tokens found on the current
		/// line.</returns>
		public int splitLine ( string delimiter, bool ignoreDelimiters, bool ignoreWS )
		{
			return splitLine( line, delimiter, ignoreDelimiters, ignoreWS );
		}

		/// <summary>
		/// Splits the current line, trimming white space from the tokens.
		/// </summary>
		public int splitLine ( string delimiter, bool ignoreDelimiters )
		{
			return splitLine( line, delimiter, ignoreDelimiters, true );
		}

		/// <summary>
		/// Splits the given line, repeated delimiters ignored and tokens trimmed.
		/// </summary>
		public int splitLine ( string line, string delimiter )
		{
			return splitLine( line, delimiter, true, true );
		}

		public int splitLine ( string line, string delimiter, bool ignoreDelimiters )
		{
			return splitLine( line, delimiter, ignoreDelimiters, true );
		}

		/// <summary>
		/// Removes empty tokens from data list and returns count of result.
		/// </summary>
		/// <returns>integer count of data.</returns>
		public int squeezeSpaces()
		{
			int i = 0;
			while ( i < words.Count )
			{
				// Tokens that are kept are also trimmed in place.
				words[i] = words[i].Trim();
				if ( words[i].Length == 0 )
				{
					words.RemoveAt( i );
				}
				else
				{
					i++;
				}
			}
			return words.Count;
		}

		public string[] getWordArray()
		{
			string[] a = new string[words.Count];
			for ( int i = 0; i < words.Count; i++ )
			{
				a[i] = words[i];
			}
			return a;
		}

		public int nonEmptyCount()
		{
			int nonEmptyCount = 0;
			for ( int i = 0; i < dataCount(); i++ )
			{
				if ( words[i].Trim().Length > 0 )
					nonEmptyCount++;
			}
			return nonEmptyCount;
		}

		public int wordIndexOf( string val )
		{
			int index = -1;
			// strings must match, ignoring case
			foreach ( string s in words )
			{
				index++;
				// The comparison is culture invariant and ignores case. The first match wins.
				if ( s.Equals( val, StringComparison.InvariantCultureIgnoreCase ) )
					return index;
			}
			return -1;
		}

		/// <summary>
		/// Private splitLine method used to emulate "excel" comma seperated value splitting.
		/// This means white space preserved on input unless there is no seperating comma.
		/// Quotation marks embedded in teh resulting output will be embedded, but the first
		/// and last quotation mark will be removed. A call to readLine must be made to
		/// read in the input line prior to calling this method.
		/// REUSEABLE.
		/// </summary>
		/// <returns>Integer value of number of tokens found on processed line.</returns>
		public int splitLineCSV()
		{
			int idx, len;
			if ( line == null )
				len = 0;
			else
				len = line.Length;

			idx = 0;
			words.Clear();

			while ( idx < len )
			{
				string word;
				// A quote only starts a quoted field when it is the first character of the field.
				// Leading spaces disable quoting.
				if ( line[ idx ] == '"' )
				{
					word = "";
					idx++;
					while ( idx < len && line[ idx ] != '"' )
					{
						word += ( line[ idx++ ] ).ToString();
						// A quoted field may span lines. The next line is read and joined to the
						// field with "\n", and empty lines are joined the same way. At the end of
						// input, line becomes null and len becomes 0, which ends the field.
						while ( idx >= len && line != null && ( inp != null || !eof() ) )
						{
							readLine();
							idx = 0;
							if ( line == null )
								len = 0;
							else
							{
								word += "\n";
								len = line.Length;
							}
						}
					}
					//
					// move past quote ".
					//
					idx++;
					// Any text between the closing quote and the next comma is discarded. The
					// quotes are not doubled and unescaped, so a "" inside a field ends it early.
					while ( idx < len && line[ idx ] != ',' )
						idx++;

					// move past the comma...
					idx++;
				}
				else //standard formatting
				{
					word = "";
					while ( idx < len && line[ idx ] != ',' )
					{
						word += line[ idx ].ToString();
						idx++;
					}
					word = word.Trim();
					// skip over comma...
					idx++;
				}
				words.Add( word );
			}
			return words.Count;
		}

		/// <summary>
		/// Split a line into several tokens without modifying the original
		/// input line. Tokens are extracted until no more input remains
		/// </summary>
		/// <param name="line">Input line to split.</param>
		/// <param name="delimiter">Delimiter or list of delimiter characters used to
		/// identify individual tokens.</param>
		/// <param name="ignoreDelimiters">If true, repeated delimiters are ignored and only one
		/// will be registered for any group of contiguous delimiter occurrences.</param>
		/// <param name="ignoreWS">If true, leading and ending whitespace occurrences from a token will
		/// be removed.</param>
		/// <returns>Integer value of tokens found in the line parameter.</returns>
		public int splitLine ( string line, string delimiter, bool ignoreDelimiters, bool ignoreWS )
		{
			string word = "";
			int idx = 0;
			int len;
			char ch;

			// A null line, such as after a failed readLine, is treated as empty and yields zero
			// tokens.
			if ( line == null )
				line = "";
			len = line.Length;
			words.Clear();
			if ( ignoreWS )
			{
				while ( ( idx < len ) &&
					( ( line[ idx ] == ' ' ) || ( line[ idx ] == '\t' ) ) )
				{
					idx++;
				}
			}
			while ( ( idx < len ) )
			{
				ch = (char)line[ idx ];
				if ( delimiter.Contains( ch.ToString() ) )
				{
					// This check is always true. Each delimiter closes the current word, even an
					// empty one, unless repeats are collapsed.
					if ( idx >= 0 )
					{
						words.Add( word );
					}
					word = "";
					if ( ignoreDelimiters )
					{
						// Adjacent delimiters are skipped, and the index is then backed up one
						// place so that the idx++ below lands on the next real character. For
						// example, "a,,b" with ignoreDelimiters set gives "a", "b".
						while ( ( idx < line.Length ) && ( delimiter.Contains( line[ idx ].ToString() ) ) )
						{
							idx++;
						}
						if ( idx < line.Length ) // prevent overflow of string
							idx--;
					}
				}
				else
				{
					if ( ignoreWS )
					{
						// When whitespace is ignored, all spaces and tabs are dropped, including
						// internal ones. For example, "a b" becomes "ab".
						if ( ( ch != ' ' ) && ( ch != '\t' ) )
						{
							word += ch;
						}
					}
					else
					{
						word += ch;
					}
				}
				idx++;
			}//end whlie
			// The final word is added whenever any character was scanned. A line ending in a
			// delimiter therefore gives a trailing empty token, and an empty line gives zero
			// tokens.
			if ( idx > 0 )
			{
				words.Add( word );
			}
			return words.Count;
		}

		private int peek()
		{
			if ( inp != null )
				return inp.Peek();
			if ( memoryInput != null )
				return memoryPeek();
			// With no input, 0 is returned rather than -1. It is not in the delimiter set, and eor
			// reports true for no input, so loops still stop.
			return 0;
		}

		private int read()
		{
			if ( inp != null )
				return inp.Read();
			if ( memoryInput != null )
				return memoryInput.ReadByte();
			return 0;
		}

		/// <summary>
		/// General delimited value memory extraction operator.
		/// </summary>
		/// <param name="tdelimiters">String of delimiters to use in parsing. </param>
		/// <param name="ignoreDelimiters">
		/// True iff contiguous delimiters should be combined.
		/// </param>
		/// <param name="maxWords">
		/// Maximum number of words to extract.
		/// </param>
		/// <returns>Number of values found on the line.</returns>
		public int delimited ( string tdelimiters, bool ignoreDelimiters, int maxWords )
		{
			string delimiters = " \t";
			string word;
			string delimiterChars;

			delimiterChars = tdelimiters;

			words.Clear();
			if ( skipBlankLines )
			{
				while ( !eof() && ( isEOL() ) )
				{
					ignoreEOL();
					ignore( delimiters );
				}
			}
			while ( !eor() )
			{
				if ( ignoreDelimiters )
				{
					// Leading delimiters are collapsed only when ignoreDelimiters is set.
					// Otherwise each leading delimiter ends an empty token.
					while ( delimiterChars.Contains( ( (char)peek() ).ToString() ) && !eor() )
					{
						read();
					}
				}
				if ( !eor() )
				{
					word = "";
					while ( !eor() && !delimiterChars.Contains( ( (char)peek() ).ToString() ) )
					{
						word += ( (char)read() ).ToString();
					}
					words.Add( word );
					if ( !eor() )
					{
						if ( ignoreDelimiters )
						{
							while ( !eor() && delimiterChars.Contains( ( (char)peek() ).ToString() ) )
							{
								read();
							}
						}
						else
						{
							// Exactly one delimiter is consumed, so a second adjacent delimiter
							// produces an empty token on the next pass.
							read();
						}
					}
					if ( maxWords != 0 && words.Count >= maxWords )
					{
						break;
					}
				}
			}
			if ( isEOL() )
			{
				ignoreEOL();
			}
			return words.Count;
		}

		private string toDate( int idx )
		{
			string word = words[idx];

			int len = word.Length;
			// Fewer than 6 characters cannot hold month, day and year with separators, so such
			// input is rejected as an empty result. dt is left unchanged.
			if ( len < 6 )
			{
				return "";
			}
			int month = 0;
			int day = 0;
			int year = 0;
			string delimiters = " /-";
			string word1 = "";

			int pos = 0;
			// The ordering is a month, then a day, then a year. Any run of spaces, '/' or '-'
			// separates the fields, so "3/7/2001", "3-7-2001" and "3 7 2001" all give March 7.
			while ( word[ pos ] == ' ' && pos != word.Length )
			{
				pos++;
			}
			while ( pos != word.Length && delimiters.IndexOf( word[ pos ] ) < 0 )
			{
				word1 += word[ pos ].ToString();
				pos++;
			}
			if ( word1.Length == 0 )
			{
				return "";
			}
			month = int.Parse( word1 );

			while ( pos != word.Length && delimiters.IndexOf( word[ pos ] ) >= 0 )
			{
				pos++;
			}
			word1 = "";
			while ( pos != word.Length && delimiters.IndexOf( word[ pos ] ) < 0 )
			{
				word1 += word[ pos ].ToString();
				pos++;
			}
			if ( word1.Length == 0 )
			{
				return "";
			}
			day = int.Parse( word1 );

			while ( pos != word.Length && delimiters.IndexOf( word[ pos ] ) >= 0 )
			{
				pos++;
			}
			word1 = "";
			while ( pos != word.Length && delimiters.IndexOf( word[ pos ] ) < 0 )
			{
				word1 += word[ pos ].ToString();
				pos++;
			}
			if ( word1.Length == 0 )
			{
				return "";
			}
			year = int.Parse( word1 );

			// Format "##" prints nothing for 0 and omits leading zeros, so month 3 prints "3" and
			// not "03".
			word1 = month.ToString("##") + "/" + day.ToString("##")
				+ "/" + year.ToString("####");

			try
			{
				dt = new DateTime( year, month, day );
			}
			catch( Exception )
			{
				// An invalid date, such as 2/30, sets dt to DateTime.MinValue. The formatted
				// string is still returned.
				dt = DateTime.MinValue;
			}

			return word1;
		}

		/// <summary>
		/// Indentifies empty input lines.
		/// </summary>
		/// <returns>True iff the current line on input is "blank."</returns>
		public bool isBlankLine()
		{	
			return line.Length == 0;
		}

		/// <summary>
		/// Indicates if the input line contains the given value somewhere.
		/// </summary>
		/// <param name="val">Value to search for.</param>
		/// <returns>True iff the value is contained somewhere in the input line.</returns>
		public bool contains( string val )
		{
			return line.Contains( val );
		}

		public string getLine()
		{
			return line;
		}

		//-----------        date extraction methods
		public DateTime getDateTime ( string dateStr )
		{
			return DateTime.Parse( dateStr );
		}

		/// <summary>
		/// Convert input into DateTime value. Supports input in the form dd-Mon yyyy hh:mm:ss.
		/// </summary>
		/// <param name="from">Token index to start at.</param>
		/// <param name="length">Length of tokens to be processed from the Parser's
		/// words list.</param>
		/// <returns>DateTime value of words within the words list.</returns>
		public DateTime getDateTime ( int from, int length )
		{
			validDate = true;
			// A result of 0.0 doubles as the failure signal. A legitimate time of 1 January RefYr
			// 00:00 therefore also marks validDate false.
			double realTime = getRealTime( from, length );
			if ( realTime == 0.0d )
			{
				validDate = false;
			}
			return dt;
		}

		/// <summary>
		/// Converts the words list section specified by the parameters to a double precision value.
		/// </summary>
		/// <param name="from">Index to begin conversion at within the words list.</param>
		/// <param name="length">Length of words from the Parser's words list to use in the conversion.</param>
		/// <returns>Double value representing the real time encoding for wall clock date and time.</returns>
		public double getRealTime ( int from, int length )
		{
			int day, month, hour, min, sec, year;
			string strD, strT, strY;
			day = month = hour = min = sec = year = 0;
			// Tokens are expected in the order dd-Mon, year, hh:mm:ss, at indexes from, from+1 and
			// from+2. The length argument is not consulted.
			strD = words[ from ];
			strY = words[ from + 1 ];
			strT = words[ from + 2 ];
			try
			{
				int pos;
				pos = strD.IndexOf( '-' );
				if ( pos > 0 )
				{
					day = int.Parse( strD.Substring( 0, pos ) );
					string t = strD.Substring( pos + 1 );
					// Only the first three letters are compared, so "March" and "MAR" both map to
					// 3.
					if ( t.Length > 3 )
						t = t.Substring( 0, 3 );
					switch ( t.ToUpper() )
					{
						case "JAN": month = 1; break;
						case "FEB": month = 2; break;
						case "MAR": month = 3; break;
						case "APR": month = 4; break;
						case "MAY": month = 5; break;
						case "JUN": month = 6; break;
						case "JUL": month = 7; break;
						case "AUG": month = 8; break;
						case "SEP": month = 9; break;
						case "OCT": month = 10; break;
						case "NOV": month = 11; break;
						case "DEC": month = 12; break;
					}
				}
				year = int.Parse( strY );

				pos = strT.IndexOf( ':' );
				int pos2 = 0;
				if ( pos > 0 )
				{
					// The hour is taken from the start up to the first ':'. Substring(pos2, pos)
					// works only because pos2 is still 0 at this point.
					hour = int.Parse( strT.Substring( pos2, pos ) );
					pos2 = pos + 1;
					pos = strT.IndexOf( ':', pos2 );
					if ( pos > 0 )
					{
						// Minutes are assumed to be exactly two digits, as in "2:49:00". Seconds
						// are everything after the second colon.
						min = int.Parse( strT.Substring( pos2, 2 ) );
						// 2 should be length of minutes decimal encoded... 2:49:00, etc.
						sec = int.Parse( strT.Substring( pos + 1 ) );
					}
				}

				// If no month name matched, month stays 0 and the DateTime constructor throws. The
				// caller then receives 0.0.
				dt = new DateTime( year, month, day, hour, min, sec );
				return getRealTime( dt );

			}
			catch ( Exception )
			{
				return 0.0d;
			}
		}

		public static DateTime getShortDate( string s )
		{
			Parser p = new Parser();
			p.words.Add( s );
			// Only the parsed dt is used. A string that toDate rejects early leaves dt at the
			// construction time DateTime.Now, not MinValue.
			p.toDate( 0 );
			return p.dt;
		}

		public static int getSecondsFromHMS( string timestr )
		{
			int seconds = 0;
			try
			{
				// assumed format = 2:49:00, etc.
				int pos = timestr.IndexOf( ':' );
				int hour = int.Parse( timestr.Substring( 0, pos ) );
				timestr = timestr.Substring( pos + 1 );
				pos = timestr.IndexOf( ':' );
				int min = int.Parse( timestr.Substring( 0, pos ) );
				timestr = timestr.Substring( pos + 1 );
				int sec = int.Parse( timestr );
				// Any malformed input, such as a missing colon or non-numbers, returns 0 seconds.
				// For example "2:49:00" gives 2*3600 + 49*60 = 10140.
				seconds = hour * SecPerHour + min * SecPerMin + sec;
			}
			catch ( Exception)
			{
				// nothing...
			}
			return seconds;
		}


		public static DateTime getDTFromRealTime ( double noDays )
		{
			try
			{
				// Negative or absurdly large inputs are clamped to zero, which decodes to the
				// first instant of RefYr.
				if ( noDays < 0.0 || noDays > 50000000000.0 )
					noDays = 0.0;
				int yr;
				int month;
				int day;

				double dayhr;
				int hour;
				int minute;
				int scinds;

				double days;

				// Leap years use only the divisible-by-4 rule, so 2100 counts as a leap year here.
				// getRealTime uses the same rule, so the two stay consistent with each other.
				yr = RefYr;
				days = DaysPerYear + ( yr % 4 == 0 ? 1 : 0 );
				// The comparison is inclusive, so a value equal to a full year's day count moves
				// to the start of the next year.
				while ( noDays >= days )
				{
					noDays -= days;
					yr++;
					days = DaysPerYear + ( yr % 4 == 0 ? 1 : 0 );
				}

				month = 1;
				// Day 0 is the first of January. For example 31.5 is past January's 31 days, so it
				// becomes February, day 1, 12:00.
				while ( (int)noDays >= noOfDaysInMonth( month, yr ) )
				{
					noDays -= noOfDaysInMonth( month, yr );
					month++;
				}

				day = (int)noDays + 1;
				// The fraction of the day becomes hours. For example 0.5 gives 12.0 hours, and
				// 0.75 gives 18.0 hours.
				dayhr = ( noDays - day + 1 ) * HrsPerDay;
				// The small epsilon pushes values like 11.99999 up to 12 before truncation, so
				// floating-point error does not drop an hour.
				hour = (int)( dayhr + 1.0E-5 );
				// The epsilon added here is half a second expressed in minutes (0.5 / 1440 of a
				// day is 0.000347 minutes scaled), so minutes round rather than truncate.
				minute = (int)( ( dayhr - hour ) * MinPerHr + 0.00034722222222222224 );
				// Seconds are what remains after hours and minutes are removed. The added epsilon
				// absorbs floating-point error before truncation.
				scinds = (int)( ( dayhr - hour - minute / 60.0 ) * SecPerHour + 5.787037037037037E-06 );
				return new DateTime( yr, month, day, hour, minute, scinds );
			}
			catch
			{
				return DateTime.MinValue;
			}
		}

		/// <summary>
		/// Convert time and date given into a real time value.
		/// REUSEABLE.
		/// </summary>
		/// <param name="dt">Date and time to convert.</param>
		/// <returns></returns>
		public static double getRealTime ( DateTime dt )
		{
			//
			// Convert time and date given into a real time value.  
			//
			//      Input:      month, day, hour (24 hour clock), min, sec, year
			//      Output:     real time year
			//
			// note: range validity checking on date is not performed.
			//
			double retval = 0;
			int hour = dt.Hour;
			int min = dt.Minute;
			int sec = dt.Second;
			int month = dt.Month;
			int day = dt.Day;
			int year = dt.Year;

			try 
			{
				// The day of the month is zero based, so the first of January at midnight gives
				// 0.0 and noon gives 0.5.
				retval = ( hour + ( min + sec / 60.0 ) / 60.0 ) / 24.0 + day - 1.0;

				// Years at or before RefYr add no whole years, so dates before RefYr encode as if
				// they fell within RefYr.
				if ( year > RefYr )
				{
					// Every whole year from RefYr up to the year before the given one is added,
					// mirroring getDTFromRealTime.
					for ( int yr = RefYr; yr < year; ++yr )
					{
						retval += ( DaysPerYear + ( yr % 4 == 0 ? 1 : 0 ) );
					}
				}
				// Whole months before the current one are added using the same divide-by-4 leap
				// rule as noOfDaysInMonth.
				for ( int monNo = 1; monNo < month; ++monNo )
				{
					retval += noOfDaysInMonth( monNo, year );
				}
			}
			catch ( Exception )
			{
				retval = 0.0;
			}
			return retval;
		}

		/// <summary>
		/// Evaluates the number of days in a given month of a given year.
		/// </summary>
		/// <param name="month">Month from 1 to 12</param>
		/// <param name="year">Year to evaluate.</param>
		/// <returns>Integer value of days in the specified month.</returns>
		public static int noOfDaysInMonth ( int month, int year )
		{
			int days = 0;
			if ( month == 2 )
			{
				// Only the divisible-by-4 rule applies, with no century exception.
				days = 28 + ( ( year % 4 == 0 ) ? 1 : 0 );
			}
			else if ( month == 4 || month == 6 || month == 9 || month == 11 )
			{
				days = 30;
			}
			else
			{
				days = 31;
			}
			return days;
		}

		//----------  value extraction methods.
		public bool isNumeric( int index )
		{
			double result;
			return double.TryParse( words[ index ], out result );
		}

		public double getDouble( int idx )
		{
			if ( idx >= words.Count )
			{
				return 0.0d;
			}
			string word = words[ idx ];
			if ( word.Length == 0 )
			{
				return 0.0d;
			}
			//
			// allow embedded dollar sign at start.
			//
			if ( word[ 0 ] == '$' )
			{
				// A single leading '$' is stripped, so "$12.50" gives 12.5. Other text still
				// throws from double.Parse.
				return double.Parse( word.Substring( 1 ) );
			}
			return double.Parse( word );
		}

		public int getInt( int idx )
		{
			if ( idx >= words.Count )
			{
				return 0;
			}
			string word = words[ idx ];
			if ( word.Length == 0 )
			{
				return 0;
			}
			return int.Parse( word );
		}

		public long getLong( int idx )
		{
			if ( idx >= words.Count )
			{
				return 0;
			}
			string word = words[ idx ];
			if ( word.Length == 0 )
			{
				return 0;
			}
			return long.Parse( word );
		}

		//----------  stream input methods

		public string readString()
		{
			// The readers below use inp only and throw at end of input, because ReadLine then
			// returns null.
			line = inp.ReadLine().Trim();
			lineno++;
			return line;
		}

		public byte readByte()
		{
			byte value = 0;
			line = inp.ReadLine().Trim();
			lineno++;
			if ( !byte.TryParse( line, out value ) )
			{
				double val;
				if ( double.TryParse( line, out val ) )
				{
					// Values from -127 to 255 are accepted, and a cast to byte wraps negatives.
					// For example -1 becomes 255. Anything outside the range leaves 0.
					if ( val < 256 && val >= -127 )
						value = (byte)val;
				}
			}
			return value;
		}

		/// <summary>
		/// Stream based raw double precision floating point input read method.
		/// </summary>
		/// <returns>Double precision floating point value read from parser input.</returns>
		public double readDouble()
		{
			line = inp.ReadLine().Trim();
			lineno++;
			return double.Parse( line );
		}

		/// <summary>
		/// Read in a name value pair from the input. Pair is delimited by an '='. The
		/// line is read and trimmed prior to handling of input, and the name and
		/// value are stripped of whitespace.
		/// </summary>
		/// <param name="name">Parameter reference for string value of parameter name.</param>
		/// <param name="val">Parameter reference for value of parameter value.</param>
		public void readNameVal( ref string name, ref string val )
		{
			readString();
			// Only the first two '=' fields are used, so "a=b=c" gives name "a" and val "b".
			splitLine( "=", false, true );
			if ( dataCount() > 0 )
			{
				name = words[ 0 ];
			}
			else
			{
				name = "";
			}
			if ( dataCount() > 1 )
			{
				val = words[ 1 ];
			}
			else
			{
				val = "";
			}
		}
		/// <summary>
		/// Return the number of seconds for the indicated unit of time.
		/// </summary>
		/// <param name="units">String name of the unit to evaluate.</param>
		/// <returns>Numeric value of seconds in a unit.</returns>
		public static double getSecondsPerUnit(string units)
		{
			double SEC;
			SEC = 0;

			string sLower = units.ToLower();
			// Matching is done by lowercase prefix, so "seconds", "mins", "hours" and "hrs" all
			// match. An unknown unit returns 0.
			if ( sLower.StartsWith( "sec" ) == true )
				SEC = 1.0;  //base unit is a sec
			if ( sLower.StartsWith("min")== true )
				SEC = SecPerMin;
			if ( (sLower.StartsWith("hour")== true )
				|| (sLower.StartsWith( "hr" )== true ) )
				SEC = SecPerHour;
			if ( sLower.StartsWith("day")== true )
				SEC = SecPerDay;
			return SEC;
		}

		/// <summary>
		/// Given a string of the form "24.6min", this method will separate the 24.6 and "min"
		/// and update val and units accordingly.
		/// </summary>
		/// <param name="var">Input string to split.</param>
		/// <param name="val">Numeric part of the input string.</param>
		/// <param name="units">Units part of the input string.</param>
		/// <returns>True iff the method successfully unpacks the input into a value and units.</returns>
		public static bool getNumberUnits( string var, ref double val, ref string units )
		{
			bool ret = false;
			int lower = getEndOfNumberPos( var );
			// The input must start with a number character, or nothing is parsed.
			if ( lower == 0 )
				return false;
			string numStr = var.Substring( 0, lower );
			// Units are left unchanged if nothing follows the number.
			if ( lower < var.Length )
			{
				string s = var.Substring( lower ).Trim();
				units = s;
			}
			// The number part may still fail to parse, for example "1-2", because
			// getEndOfNumberPos accepts any mix of digits and signs.
			ret = double.TryParse( numStr, out val );
			return ret;
		}

		/// <summary>
		/// Splits a string like "13days", or "20 seconds" aparts and converts the
		/// result to a seconds time reference.
		/// </summary>
		/// <param name="var">String to split.</param>
		/// <returns>Numeric seconds value found on the input, -1 if the input does
		/// not start with a number.</returns>
		public static double getSeconds( string var )
		{
			double val = -1;
			string units = "";

			if ( string.IsNullOrWhiteSpace( var ) )
				return 0;
			if ( getNumberUnits( var, ref val, ref units ) )
			{
				double secPerUnit = getSecondsPerUnit( units );
				// An unknown unit scales to 0, so "5 weeks" gives 0 and not -1. A plain number
				// with no unit also gives 0. For example "2min" gives 120.
				val = val * secPerUnit;
			}
			else
			{
				val = -1;
			}
			return val;
		}

		/// <summary>
		/// Given a rate of the form "mass / time", this method converts the time
		/// portion into seconds and returns the mass/sec value representation.
		/// </summary>
		/// <param name="var">String denoting a rate in "other" terms.</param>
		/// <returns>Numeric value representing a mass/sec rate.</returns>
		public static double getRatePerSecond( string var )
		{
			double val = -1;

			if ( string.IsNullOrWhiteSpace( var ) )
				return 0;
			int i = var.IndexOf( "/" );
			if ( i > 0 )
			{
				// The unit is everything after the first '/', so "120 kg/min" gives 120 / 60 = 2.0
				// per second.
				double s = getSecondsPerUnit( var.Substring( i + 1 ).ToLower() );
				if ( s > 0 )
				{
					double value = 0;
					try
					{
						value = splitNextNumber( var );
						// Zero or negative amounts leave the result at -1.
						if ( value > 0 )
							val = value / s;
					}
					catch ( Exception )
					{
						// nothing ...
					}
				}
			}
			return val;
		}

		/// <summary>
		/// This methods provides ability to determine where the 'next' numeric value
		/// in the input string ends. The end is considered to be the first character
		/// that is not part of a valid numeric format.
		/// </summary>
		/// <param name="var">String to evaluate.</param>
		/// <returns>Position where the first number sequence ends. Valid number format
		/// chars are: "0.123456789e-+".</returns>
		public static int getEndOfNumberPos( string var )
		{
			int len = 0;

			for( int p = 0; p < var.Length; p++ )
			{
				char ch = var[p];
				// Letters e and E are accepted anywhere, so "5sec" stops at 's' but "5e" is
				// counted as numeric. Char.IsNumber also accepts non-ASCII digits.
				if ( !Char.IsNumber( ch ) && ch != '.' && ch != '+' && ch != '-' &&
					ch != 'e' && ch != 'E' )
				{
					len = p;
					break;
				}
				len++;
			}
			return len;
		}


		/// <summary>
		/// This method returns the numeric first part of the input string. The
		/// numeric portion of the string is assumed to be contiguous, from
		/// the start of the input.
		/// </summary>
		/// <param name="var">String to split</param>
		/// <returns>Double precision floating point value found at the front of
		/// the input string</returns>
		public static double splitNextNumber(string var)
		{
			int pos = 0;
			string result = var.Trim();

			// The end position is measured on the untrimmed input but applied to the trimmed copy,
			// so leading spaces shift the cut.
			pos = getEndOfNumberPos( var );
			if ( pos < result.Length && pos > 0 )
			{
				result = result.Substring( 0, pos );
			}
			return double.Parse( result );
		}

		/// <summary>
		/// Splits the value located inside the '[]' portion of the input string
		/// and returns the value located there as an integer.
		/// ex: queue[0] output is 0, or queue[1,0] output is 1
		/// </summary>
		/// <param name="var">String to split.</param>
		/// <returns>Subscript index located in the string.</returns>
		public static int splitVarIndex( string var )
		{
			int idx = -1;
			try
			{
				int pos = var.IndexOf("[");
				int right = var.IndexOf("]");
				if ( pos < 0 )
				{
					pos = var.IndexOf(",");
				}
				// Without '[' the text after the first ',' is used. Without ']' right is -1,
				// Substring throws, and -1 is returned. For example "q[1,0]" gives 1.
				string v = var.Substring( pos + 1, right - pos - 1 );
				pos = v.IndexOf(",");
				if ( pos > 0 )
				{
					v = v.Substring( 0, pos );
				}
				idx = int.Parse( v );
			}
			catch ( Exception )
			{
			}
			return idx;
		}

		//------ binary input readers

		/// <summary>
		/// Read in a 2 byte year dn 5 single byte values for month, day, hours, minutes and seconds.
		/// </summary>
		/// <param name="reader">Stream reader used to read input.</param>
		/// <returns>DateTime value decoded from input.</returns>
		public static DateTime readDATiR( BinaryReader reader )
		{
			// The year is read as a 16-bit value in little-endian order, as BinaryReader always
			// uses. Invalid fields make the constructor throw.
			int year = reader.ReadUInt16();
			int month = reader.ReadByte();
			int day = reader.ReadByte();
			int hour = reader.ReadByte();
			int minute = reader.ReadByte();
			int second = reader.ReadByte();
			return new DateTime( year, month, day, hour, minute, second );
		}

		/// <summary>
		/// Read in a byte length string from teh binary reader.
		/// </summary>
		/// <param name="reader">Binary input stream.</param>
		/// <returns>String of bytes length matching the length value encoded in the input.</returns>
		public static string readShortString( BinaryReader reader )
		{
			return readShortString( reader, 255 );
		}

		public static int readInt(BinaryReader reader, int maxsize)
		{
			int total = 0;
			byte ch;
			int pow;
			// Each byte is weighted by 16 raised to an even power, which is 256 per byte, with the
			// first byte most significant. For example, with maxsize 2, bytes 01 02 give 258.
			int pow2 = (maxsize - 1 ) * 2;
			for ( int  i = maxsize; i > 0; --i )
			{
				ch = reader.ReadByte();
				if (pow2 > 0)
				{
					pow = ( int )Math.Pow( 16.0, ( double )pow2 );
				}
				else
				{
					pow = 1;
				}
				total += ch * pow;
				pow2 -= 2;
			}
			return total;
		}

		/// <summary>
		/// Read form input until one of the delimiter characters is observed.
		/// </summary>
		/// <param name="reader">Reader input stream.</param>
		/// <param name="delimiter">String of delimiter characters used.</param>
		/// <param name="ignoreDelimiter">Flag indiciating idf contiguous delimiter
		/// sequences are to be ignored. </param>
		/// <returns>String representing whatever was read from the buffer.</returns>
		public static string readTo( BinaryReader reader, string delimiter, bool ignoreDelimiter )
		{
			string word = "";
			// CanRead does not become false at the end of the stream, so the loop ends only on a
			// delimiter. Otherwise ReadChar throws at the end.
			while ( reader.BaseStream.CanRead )
			{
				// ReadChar decodes by the reader's encoding and may consume more than one byte.
				char ch = reader.ReadChar();
				if ( delimiter.IndexOf( ch ) >= 0 )
				{
					if ( ignoreDelimiter )
					{
						while ( reader.BaseStream.CanRead )
						{
							if ( delimiter.IndexOf( (char)reader.PeekChar() ) >= 0 )
							{
								ch = reader.ReadChar();
							}
							else
							{
								break;
							}
						}
					}
					break;
				}
				else
				{
					word += ch.ToString();
				}
			}
			return word;
		}

		public static string readCString( BinaryReader reader, int maxsize )
		{
			string result = "";

			char ch;
			int maxw = 0;
			for ( maxw = 0; maxw < maxsize; ++maxw )
			{
				ch = (char)reader.ReadByte();
				if ( ch == 0 )
				{
					break;
				}
				result += ch.ToString();
			}
			// The field is a fixed size of maxsize bytes. The terminator was already read, so only
			// the remaining padding is skipped. If no terminator is found within maxsize, nothing
			// more is read.
			for ( int l = maxw + 1; l < maxsize; ++l )
			{
				reader.ReadByte();
			}
			return result;
		}


		/// <summary>
		/// Read an array of strings of byte length string from binary reader.
		/// </summary>
		/// <param name="reader">Binary input stream.</param>
		/// <param name="arraySize">Number of strings in array to read.</param>
		/// <param name="stringlength">Length of any one string in the array.</param>
		/// <returns>Array of strings length [arraySize]. </returns>
		public static string[] readShortStringArray( BinaryReader reader, int arraySize, int stringlength )
		{
			string[] values = new string[ arraySize ];
			for ( int i = 0; i < arraySize; ++i )
			{
				values[ i ] = readShortString( reader, stringlength );
			}
			return values;
		}

		public static string readShortString( BinaryReader reader, int maxsize )
		{
			// The length prefix is one byte, then maxsize bytes of field are consumed in total. A
			// stored length greater than maxsize reads past the field.
			byte wordsize = reader.ReadByte();
			string result = "";
			{
				char ch;
				for ( int i = 0; i < wordsize; ++i )
				{
					ch = (char)reader.ReadByte();
					result += ch.ToString();
				}
			}
			for ( int i = wordsize; i < maxsize; ++i )
			{
				reader.ReadByte();
			}
			return result;
		}

		/// <summary>
		/// Read a 1 dimensional array of double precision floating point values from input.
		/// </summary>
		/// <param name="reader">Binary input source.</param>
		/// <param name="len">Bounds of array to read.</param>
		/// <returns>Linear array of double precision floating point values.</returns>
		public static double[] readDoubleArray( BinaryReader reader, int len )
		{
			double[] arr = new double[ len ];
			for ( int i = 0; i < len; ++i )
			{
				arr[ i ] = reader.ReadDouble();
			}
			return arr;
		}

		public static void readDoubleArray( BinaryReader reader, double[] array, int len )
		{
			for ( int i = 0; i < len; ++i )
			{
				array[ i ] = reader.ReadDouble();
			}
		}

		/// <summary>
		/// Read a 2 dimensional array of double values from input.
		/// </summary>
		/// <param name="reader">Binary input source.</param>
		/// <param name="col1max">Bounds of the first dimension of the array.</param>
		/// <param name="col2max">Bounds of the 2nd dimension of the array.</param>
		/// <returns>2 dimensional double precision floating point array.</returns>
		public static double[,] readDoubleArray( BinaryReader reader, int col1max, int col2max )
		{
			double[,] arr = new double[ col1max, col2max ];
			for ( int i = 0; i < col1max; ++i )
			{
				for ( int c = 0; c < col2max; ++c )
				{
					arr[ i, c ] = reader.ReadDouble();
				}
			}
			return arr;
		}

		/// <summary>
		/// Read in two dimensional array form input stream reader.
		/// </summary>
		/// <param name="reader">Stream being read.</param>
		/// <param name="array">Array to load input into.</param>
		/// <param name="col1max">Maximum bounds of the first dimension read.</param>
		/// <param name="col2max">Maximum bounds of 2nd dimension of array.</param>
		public static void readDoubleArray( BinaryReader reader, double[,] array, int col1max, int col2max )
		{
			for ( int i = 0; i < col1max; ++i )
			{
				for ( int c = 0; c < col2max; ++c )
				{
					array[ i, c ] = reader.ReadDouble();
				}
			}
		}

		/// <summary>
		/// Read in a 2 byte value from input which makes up a word value.
		/// Assumed order is high byte first then low byte.
		/// </summary>
		/// <param name="reader">Input stream.</param>
		/// <returns>Integer representing a word size up to 16 bits.</returns>
		public static int readHighInt16(BinaryReader reader)
		{
			// Big-endian, so bytes 01 02 give 258.
			int i = reader.ReadByte() << 8;
			int j = reader.ReadByte();
			return i + j;
		}

		/// <summary>
		/// Read 4 byte word value where high 16 bits word is read first.
		/// </summary>
		/// <param name="reader">Input stream to read from.</param>
		/// <returns>Integer value consisting of two words.</returns>
		public static int readHighInt32(BinaryReader reader)
		{
			// The first byte is most significant, and a high byte of 0x80 or above gives a
			// negative int.
			int a = reader.ReadByte() << 24;
			int b = reader.ReadByte() << 16;
			int c = reader.ReadByte() << 8;
			int d = reader.ReadByte();
			return a + ( b + c + d );
		}

		public static long readHighIntWord( BinaryReader reader )
		{
			long i = readHighInt16( reader );
			long j = readHighInt16( reader );
			// The two big-endian halves are combined with the second half as the high word. For
			// example 00 01 00 02 gives 1 + 2*65536.
			return i + j * 65536;
		}

		/// <summary>
		/// Read in an integer value from input stream, first byte most significant.
		/// </summary>
		/// <param name="reader">Stream containing primitive value to read.</param>
		/// <param name="maxsize">Maximum size of the integer in bytes. Should be 4.</param>
		/// <returns>Integer value read.</returns>
		public static int readIntLSB( BinaryReader reader, int maxsize )
		{
			int value = 0;
			byte cx;
			for ( int i = 0; i < maxsize; ++i )
			{
				cx = reader.ReadByte();
				if ( i > 0 )
				{
					// The first byte becomes the most significant despite the method name. For
					// example bytes 01 00 give 256 when maxsize is 2.
					value *= 256;
				}
				value = value + cx;
			}
			return value;
		}

		public static long readLowInt( BinaryReader reader, int len )
		{
			byte c;
			uint dword;
			long v;
			long w;
			long q;

			// Little-endian over exactly 4 bytes, so len is not used. For example 01 00 00 00
			// gives 1.
			c = reader.ReadByte();
			dword = (uint)c;
			v = reader.ReadByte();
			w = reader.ReadByte();
			q = reader.ReadByte();
			v = v * 256;
			w = w * 65536;
			q = q * 16777216;
			return dword + v + w + q;
		}

		/// <summary>
		/// Extract sub field integer value from byte array.
		/// </summary>
		/// <param name="buffer">Byte buffer to extract the value from.</param>
		/// <param name="index">Index of the starting position of the integer value in the byte byffer.</param>
		/// <param name="len">Number of bytes making up the integer value.</param>
		/// <returns>Integer value decoded from the buffer.</returns>
		public static long readLowInt( byte[] buffer, int index, int len )
		{
			long v;
			long w;
			long q;

			// The buffer must hold index + 3. The result is little-endian over 4 bytes regardless
			// of len.
			ulong dword = buffer[ index ];
			v = buffer[ index + 1 ];
			w = buffer[ index + 2 ];
			q = buffer[ index + 3 ];

			v *= 256;
			w *= 65536;
			q *= 16777216;
			return (long)dword + v + w + q;
		}

		public static long readAltInt( BinaryReader reader, int len )
		{
			// The len argument is ignored, and false with 4 selects the mixed order below.
			return readAltInt( false, reader, 4 );
		}

		public static int readAltInt( bool direction, BinaryReader reader )
		{
			return (int)readAltInt( direction, reader, 4 );
		}

		/// <summary>
		/// Extract a big endianed integer stored in the array and return it to the caller.
		/// </summary>
		/// <param name="direction">True iff MSB stored first.</param>
		/// <param name="reader">Binary input stream.</param>
		/// <param name="len">Number of bytes to read.</param>
		/// <returns>Long integer extracted form the input.</returns>
		public static long readAltInt( bool direction, BinaryReader reader, int len )
		{
			// reverse order from readLowInt...
			// and assumes -4
			long a = reader.ReadByte();
			long b = reader.ReadByte();
			long c = reader.ReadByte();
			long d = reader.ReadByte();

			// If direction is true or len is not 4, the result is big-endian over a, b, c, d.
			// Otherwise the order is b, a, d, c from low to high, meaning 16-bit words are
			// little-endian with the high word first. For example 01 02 03 04 gives 0x03040102.
			if ( direction || len != 4 )
			{
				c *= 256;
				b *= 65536;
				a *= 16777216;
			}
			else
			{
				a *= 256;
				c *= 16777216;
				d *= 65536;
			}
			return a + b + c + d;
		}

		/// <summary>
		/// Read in an data value from the array and return it to the caller.
		/// </summary>
		/// <param name="direction">True iff MSB normal order (first).</param>
		/// <param name="buffer">Input byte stream buffer.</param>
		/// <param name="index">Index in the buffer to start readig at.</param>
		/// <param name="len">Number of bytesdto read from the input.</param>
		/// <returns>Long integer value read from the input.</returns>
		public static long readAltInt( bool direction, byte[] buffer, int index, int len )
		{
			// reverse order from readLowInt...
			// and assumes -4
			long a = buffer[ index ];
			long b = buffer[ index + 1 ];
			long c = buffer[ index + 2];
			long d = buffer[ index + 3 ];

			// The byte order is the same as in the stream version: big-endian when direction is
			// true or len is not 4, otherwise the mixed word order.
			if ( direction || len != 4 )
			{
				c *= 256;
				b *= 65536;
				a *= 16777216;
			}
			else
			{
				a *= 256;
				c *= 16777216;
				d *= 65536;
			}
			return a + b + c + d;
		}

		/// <summary>
		/// Read a single precision floating point value from input stream form array in alternative
		/// MSB < LSB direction.
		/// </summary>
		/// <param name="direction">True iff order is normal MSB first. False iff LSB first.</param>
		/// <param name="reader">Input byte stream to read from.</param>
		/// <returns>Single precision floating point value read from binary input.</returns>
		public static double readAltSingle( bool direction, BinaryReader reader )
		{
			byte[] buffer = new byte[ 4 ];

			// When direction is true, the bytes are reversed into the little-endian layout that
			// BitConverter expects. Otherwise the bytes within each 16-bit word are swapped. This
			// assumes a little-endian host.
			if ( direction )
			{
				buffer[ 3 ] = reader.ReadByte();
				buffer[ 2 ] = reader.ReadByte();
				buffer[ 1 ] = reader.ReadByte();
				buffer[ 0 ] = reader.ReadByte();
			}
			else
			{
				buffer[ 1 ] = reader.ReadByte();
				buffer[ 0 ] = reader.ReadByte();
				buffer[ 3 ] = reader.ReadByte();
				buffer[ 2 ] = reader.ReadByte();
			}
			return BitConverter.ToSingle( buffer, 0 );
		}

		/// <summary>
		/// Read a single precision floating point value from the input array reading in alternative
		/// byte order. Alternative is "Dyna byte order". Byte order is MSB or LSB dependent on the direction
		/// flag.
		/// </summary>
		/// <param name="buffer">Buffer object to read value from.</param>
		/// <param name="index">Input index into buffer byte array where first value should be read from.</param>
		/// <param name="len">Number of bytes to readfoe the floating point value.</param>
		/// <returns>Floating point value read from the input.</returns>
		public static double readAltSingle( byte[] buffer, int index, int len )
		{
			// assumes -4 direction
			return readAltSingle( 0, buffer, index, len );
		}

		public static double readAltSingle( int direction, byte[] buffer, int index, int len )
		{
			byte[] sbuffer = new byte[ 4 ];

			// Only 1 means big-endian. Any other value selects the word-swapped order, and len is
			// not used.
			if ( direction == 1 )
			{
				sbuffer[ 3 ] = buffer[ index ];
				sbuffer[ 2 ] = buffer[ index + 1 ];
				sbuffer[ 1 ] = buffer[ index + 2 ];
				sbuffer[ 0 ] = buffer[ index + 3 ];
			}
			else
			{
				sbuffer[ 1 ] = buffer[ index ];
				sbuffer[ 0 ] = buffer[ index + 1 ];
				sbuffer[ 3 ] = buffer[ index + 2 ];
				sbuffer[ 2 ] = buffer[ index + 3 ];
			}
			return BitConverter.ToSingle( sbuffer, 0 );
		}

		/// <summary>
		/// Read in an integer value for the input location, possibly reading in multiple bytes beyond the index.
		/// </summary>
		/// <param name="index">Index into the input of where to start reading a value at.</param>
		/// <param name="len">Number of bytes to read in the integer</param>
		/// <returns>Integer value read from the input.</returns>
		public static long readAltInt( byte[] buffer, int index, int len )
		{
			uint dword;
			long v;
			long w;
			long q;

			dword = buffer[ index ];
			v = buffer[ index + 1];
			w = buffer[ index + 2 ];
			q = buffer[ index + 3 ];

			// The first byte is taken as bits 8 to 15 and the second as bits 0 to 7, followed by
			// the little-endian upper word. For example 01 02 03 04 gives 0x04030102.
			dword = dword * 256;
			w = w * 65536;
			q = q * 16777216;
			return dword + v + w + q;
		}
		// end binary input readers

		/// <summary>
		/// Current input line number.
		/// </summary>
		public int lineno;

		/// <summary>
		/// Character offset consumed by the private find(string); findFirst resets it to zero
		/// together with lineno.
		/// </summary>
		private int pos;
		private TextReader inp;
		private string filename;
		private string line;

		//
		// Base year preset for computation math on real time. Used by 
		// getDTFromRealTime and getRealTime.
		// 
		const int RefYr = 1987;

		// line extraction controls
		private bool skipBlankLines = true;
		//  allow newlines inside quoted strings.
		private bool allowEORInQuotes = true;

		/// <summary>
		/// Number of hours in a day, as constant.
		/// </summary>
        public const int HrsPerDay = 24;     /* hours per day */
        public const int MinPerHr = 60;      /* min per hour */
        public const int MinPerDay = 1440;   /* min per day */
        public const int SecPerHour = 3600;   /* sc per hour */
        public const int SecPerMin = 60;      /* sc per min */
        public const int SecPerDay = 86400;  /* sc per day  */
        public const int DaysPerYear = 365;  /* days per calendar year */

		private DateTime dt;
		public bool validDate;

		private List<string> words = new List<string>();
		private MemoryStream memoryInput;
		private Hashtable map;  // used with eqtn input
	}
}
