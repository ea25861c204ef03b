using MELDARA.Cal;
using MELDARA.Common;
using System;
using System.Collections.Generic;
using System.IO;

namespace MELDARA.Gauge
{
	public class MemGauge : BaseGauge
	{
		// Constants from TememRev0.pas
		public const int IntegraQMR_Rev0_WellTestProcLength = 170;
		public const int IntegraQMR_Rev0_CalibDataLength = 16383;
		public const int TMemRev0_IntegraQMRMaxIntervals = 20;
		public const int IntegraQMR_Rev0_MaxRestarts = 100;
		public const int SecPerHr = 3600;
		public const int MinPerHr = 60;
		/// <summary>
		/// Startup delays are fractions of a day. 10/1440 is 10 minutes, and 12/1440 is 12 minutes.
		/// </summary>
		public const double IntegraQMR_Rev0_StartupDelay_1 = 1.0 / (24.0 * MinPerHr / 10.0);
		public const double IntegraQMR_Rev0_StartupDelay_2 = 1.0 / (24.0 * MinPerHr / 12.0);
		public const double IntegraQMR_Rev0_StartupDelay_3 = 1.0 / (24.0 * MinPerHr / 12.0);
		public const double IntegraQMR_Rev0_SearchDelay = 2.991916666666667e-09;
		public const int IntegraQMREnhanced = 2;
		public const int IntegraQMRMultiTest = 3;
		public const int IntegraQMRII_PhaseII = 4;
		public const int IntegraQMRII_PhaseIIMultiTest = 5;
		public const int IntegraQMR_Rev0_QMSGauge = 0;
		public const int IntegraQMR_Rev0_QDSTGauge = 1;
		public const int IntegraQMR_Rev0_CMSGauge = 2;
		public const int IntegraQMR_Rev0_DSTGauge = 3;
		public const int IntegraQMR_Rev0_QWHMGauge = 4;
		public const int IntegraQMR_Rev0_QMRIIGauge = 5;
		public const double IntegraQMR_Rev0_DefaultRefFreq = 7195000;
		public const double IntegraQMR_Rev0_HardwareCounter = 10000.0;

		public byte     revision;      // Read from file. Defines the file structure.May change depending on revision.
		public byte     format;        // Read from file.
		public byte     toolType;      // Read from file. Defines gauge type (QMR or QMRIIMRE)
		public byte[]   rawimage;      // byte array holding padded raw image

		public long    calibDataAddress;
		public long    WTProcAddress;
		public long    testDataAddress;
								  
		public int     numberOfSamples;
		// for multitest interval
		public int[] noSamples = null;
		public double[] wellTestRate = null;
		public double[] wellTestTime = null;
		public long[]   restarts;   //This array appears to define time boundaries between interval data.

		// Tool config data read from image.
		public byte     toolConfigID1;
		public byte     toolConfigID2;
		public byte     toolConfigRev;
		public byte     toolConfigGaugeType;
		public byte     toolConfigTempRange;     // tool config rev.1 (byte 8), identifies temperature range of tool
		public string   toolConfigGaugeSN;
		public string   toolConfigBoardSN;
		public string   toolConfigBoardOperator;
		public double   toolConfigSetupDate;
		public string   toolConfigXDucerSN;

		// Tool Firmware data read from image
		public double   SUDelay;
		public string   toolInternalModel;  // INTQMR46 or INTQMRIIHQ
		public int      toolInternalRevision;

		/// <summary>
		/// Calibration data stored in file
		/// </summary>
		public CalibrationData storedCalData = null;

		/// <summary>
		/// List to hold converted data points suitable for display.
		/// </summary>
		public List<GaugePoint> dataPts = null;

		public MemGauge()
		{
			emsToolsType = memToolsType = gaugeID = -1;
			batterySN = configDate = model = type = sensor = sensor2 = sensor3 = workOrder = "";
			comm = serialNumber = firmwareRev = firmwareDate = toolInternalModel = "";
		}

		public override bool hasFeature(GaugeFeature feature)
		{
			if (feature == GaugeFeature.Vibration || feature == GaugeFeature.MotorRTD || feature == GaugeFeature.Discharge || feature == GaugeFeature.NoRealTime)
				return false;

			return true;
		}

		/// <summary>
		/// Decodes a 3-byte hours/minutes/seconds field into seconds. For example, bytes 1, 2, 3
		/// give 3600 + 120 + 3 = 3723 s.
		/// </summary>
		public static double bufWellTestTime(byte[] buffer, int adr)
		{
			double val1 = buffer[adr];      //little hours
			double val2 = buffer[adr + 1];  //minutes
			double val3 = buffer[adr + 2];  //seconds
			double val = (val1 * (double)3600) + (val2 * (double)60) + (val3);
			return (val);
		}

		/// <summary>
		/// Splits a non-negative value into base-256 digits, most significant first. mult starts at
		/// 256^(noBytes-1), so the first digit stored is the most significant of noBytes bytes. Writes nothing
		/// if the range would run past the buffer.
		/// </summary>
		public static void bufPutDouble(double number, int adr, int noBytes, bool direction, byte[] buffer)
		{
			double mult = 1;
			for (int i = 1; i < noBytes; i++)
				mult *= 256;

			if (adr + noBytes <= buffer.Length)
			{
				for (int i = 0; i < noBytes; i++)
				{
					if (direction) // if true then stored lower bytes first
						buffer[adr + i] = (byte)(Math.Floor(number / mult));
					else
						buffer[adr + noBytes - i] = (byte)(Math.Floor(number / mult));

					number -= Math.Floor(number / mult) * mult;
					mult /= 256;
				}
			}
		}

		public static void bufPutLongintNo(long number, int adr, int noBytes, bool direction, byte[] buffer)
		{
			long mult = 1;
			byte temp;
			for (int i = 1; i < noBytes; i++)
				mult *= 256;

			if (adr + noBytes <= buffer.Length)
			{
				for (int i = 0; i < noBytes; i++)
				{
					temp = (byte)((number / mult) % 256);
					if (direction) // if true then store lower  order bytes first
						buffer[adr + i] = temp;
					else
						buffer[adr + noBytes - i] = temp;
					number -= (number / mult) * mult;
					mult /= 256;
				}
			}
		}

		/// <summary>
		/// Writes the low 16 bits of number. With direction true the high byte goes first,
		/// otherwise the low byte goes first.
		/// </summary>
		public static void bufPutWordNo(int adr, int number, bool direction, byte[] buffer)
		{
			// NOTE: According to the buffputword declaration the number m is supposed to be of type word, which has a range from -32768 to 32767.
			// However, the function it calls, buffputlongintno has a range for the same parameter as 0-65535.  Because this
			// seems to be intended as a buffputlongintno operation, I'm going to allow the input parameter to have the range
			// of either word or word.
			ushort myVal = (ushort)number;
			byte lowerWord = (byte)(myVal & 0x00ff);
			byte upperWord = (byte)((myVal & 0xff00) >> 8);
			if (adr + 1 < buffer.Length)        // added for our usage - large gaps
			{
				if (direction) // if true then store upper byte first
				{
					buffer[adr] = upperWord;
					buffer[adr + 1] = lowerWord;
				}
				else
				{
					buffer[adr] = lowerWord;
					buffer[adr + 1] = upperWord;
				}
			}
		}

		public static double bufGetDouble(byte[] buffer, int adr)
		{
			double d = BitConverter.ToDouble(buffer, adr);
			return (d);
		}

		/// <summary>
		/// Reads a length-prefixed string: the first byte gives the character count, and each
		/// following byte becomes one char. The length argument is not used.
		/// </summary>
		public static string bufGetString(byte[] buffer, int adr, int length)
		{
			string s = "";
			char nextChar;
			byte l = buffer[adr];
			adr += 1;
			for (int i = adr; i < adr + l; i++)
			{
				nextChar = (char)buffer[i];
				s += nextChar.ToString();
			}
			return s;
		}

		/// <summary>
		/// Builds an unsigned integer from length bytes. With direction false the byte at adr is
		/// least significant, and with true it is most significant. Returns 0 when adr + length
		/// reaches the buffer end, including an exact fit.
		/// </summary>
		public static double bufGetDoubleNo(int adr, int length, bool direction, byte[] buffer)
		{
			long number = 0;
			long mult = 1;
			long i;
			byte temp = 0x00;
			i = length - 1;

			if (adr + length < buffer.Length)
			{
				for (; i > -1; i--)
				{
					if (direction) temp = buffer[adr + i]; else temp = buffer[adr + length - 1 - i];
					number += (temp * mult);
					if (i > 0) mult *= 256;
				}
			}
			return number;
		}

		// This method sums up a number of bytes, specified by the length parameter, just like bufGetDoubleNo.  Added
		// for the routine gettimebyte.
		public static long bufGetLong(int adr, int length, byte[] buffer)
		{
			long number = 0;
			long mult = 1;
			long i;
			byte temp = 0x00;
			i = length - 1;

			if (adr + length < buffer.Length)
			{
				for (; i > -1; i--)
				{
					temp = buffer[adr + i];
					number += (temp * mult);
					if (i > 0) mult *= 256;
				}
			}
			return number;
		}

		/// <summary>
		/// THIS ROUTINE USES A CRUDE METHOD FOR DETERMINING MEMORY ADDRESS.  SHOULD IT ALLOW
		/// IT CURRENT FORM THE ARRAY INDEX TO INCREASE?  TROUBLE MIGHT RESULT FROM THAT. POSSIBLE IMMEDIATE
		/// INFINITE LOOP
		/// </summary>
		public void incrToNextRestart(long[] Restarts, long StartingAddress, long EndOfData, int MaxRestarts, ref long DataPtAdr, ref long RestartAdrPtr)
		{
			long i = 0;
			bool incrementIt;
			bool atTheEnd = false;

			do
			{
				// Check if we're already at the end
				if ((RestartAdrPtr >= MaxRestarts) || (Restarts[RestartAdrPtr] >= 0x00FFFFFF))
				{
					i = RestartAdrPtr;
					incrementIt = false;
					while ((!incrementIt) && (RestartAdrPtr < MaxRestarts))
					{
						RestartAdrPtr++;
						if (Restarts[RestartAdrPtr] > Restarts[i] && Restarts[RestartAdrPtr] < 0x00FFFFFF)
							incrementIt = true;
					}
					if (incrementIt)
					{
						DataPtAdr = StartingAddress + Restarts[RestartAdrPtr] - Restarts[0];
					}
					else
					{
						DataPtAdr = EndOfData;
					}

					//can't go beyond the end of data
					if (DataPtAdr > EndOfData)
						DataPtAdr = EndOfData;

					atTheEnd = true;
				}
				else
				{
					if (Restarts[RestartAdrPtr] == 0)
					{
						RestartAdrPtr++;
					}
					else
					{
						incrementIt = true;
						// If an entry is lower than the one before it, the sequence has wrapped.
						// Scan forward for an entry higher than the current one, then stop without
						// moving DataPtAdr.
						if ((RestartAdrPtr > 1) && (Restarts[RestartAdrPtr - 1] > Restarts[RestartAdrPtr]))
						{
							// wrap around in the restarts array need to find next in sequence
							i = RestartAdrPtr;
							incrementIt = false;
							while ((!incrementIt) && (RestartAdrPtr < MaxRestarts))
							{
								RestartAdrPtr++;
								incrementIt = Restarts[RestartAdrPtr] > Restarts[i];
							}
							incrementIt = false;
							atTheEnd = true;
						}
						if (incrementIt)
						{
							// A negative target means this entry lies before Restarts[0]. It is
							// treated as the end rather than producing a negative address.
							if ((StartingAddress + Restarts[RestartAdrPtr] - Restarts[0]) < 0)
							{  // device powered up again at end of test
								atTheEnd = true;
							}
							else
							{
								DataPtAdr = StartingAddress + Restarts[RestartAdrPtr] - Restarts[0];

								RestartAdrPtr += 1;
								if ((RestartAdrPtr >= MaxRestarts) || (Restarts[RestartAdrPtr] >= 0x00FFFFFF))
								{
									atTheEnd = true;
								}
								else if ((Restarts[RestartAdrPtr] != 0) && (Restarts[RestartAdrPtr - 1] < Restarts[RestartAdrPtr]))
								{
									if (
										(StartingAddress + Restarts[RestartAdrPtr] - Restarts[0]) >= DataPtAdr)
										atTheEnd = true;
								}
							}
						}
					}
				}
			}
			while (!atTheEnd);
		}

		/// <summary>
		/// Reads only the 3-byte header. Any failure sets all three fields to 0xFF.
		/// </summary>
		public void readType(String filename)
		{
			try
			{
				using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
				{
					BinaryReader reader = new BinaryReader(fs);

					format = reader.ReadByte();
					toolType = reader.ReadByte();
					revision = reader.ReadByte();
					reader.Close();
				}
			}
			catch(Exception)
			{
				revision = 0xff;
				format = 0xff;
				toolType = 0xff;
			}
		}

		public bool read(BinaryReader reader)
		{
			bool returnCode = true;

			format = reader.ReadByte();
			toolType = reader.ReadByte();
			revision = reader.ReadByte();

			// The revision 0 layout is rejected here, so the defaults that follow only apply to
			// revisions of 1 and above.
			if (revision == 0)
				throw new Exception("Version 0 not supported");

			// The image excludes the 3 header bytes, so every address below is relative to the
			// byte after the header.
			rawimage = reader.ReadBytes((int)(reader.BaseStream.Length - 3));

			reader.Close();

			// calibData is preceding statement
			calibDataAddress = 0;                                           // = 0

			// WTPROC is preceding statement. Address to the length of the calib data block
			WTProcAddress = IntegraQMR_Rev0_CalibDataLength;    //  16383    

			// TESTDATA is preceding statement. Address to the length of the Well Test Procedure (WTProc) block
			testDataAddress = WTProcAddress + (int)IntegraQMR_Rev0_WellTestProcLength;

			//
			// Data version 1 and greater can change the alignment. This is due to changes in the calibration block addresses.
			// These addresses now point only at the data they are supposed to point at.
			int b = 0;
			if (revision > 0 && revision < 3)
			{
				// Revisions 1 and 2 lay the image out as blocks, each starting with a 2-byte
				// big-endian length. Each address is found by skipping a 2-byte length field plus
				// the block it describes. For example, lengths 10 and 20 give calibDataAddress =
				// 2+10+2+20 = 34.
				calibDataAddress = 2 + bufGetLong(0, 2, rawimage) + 2 + bufGetLong(2 + (int)bufGetLong(0, 2, rawimage), 2, rawimage);
				WTProcAddress = calibDataAddress + 2 + bufGetLong((int)calibDataAddress, 2, rawimage);
				testDataAddress = WTProcAddress + 2 + (bufGetLong((int)(WTProcAddress), 2, rawimage)) + 2 +
							(bufGetLong((int)(WTProcAddress + 2 + bufGetLong((int)WTProcAddress, 2, rawimage)), 2, rawimage));

				if (revision == 0)
					b = (int)calibDataAddress;
				if (revision > 0)
					b = (int)calibDataAddress + 2;
			}
			if (revision == IntegraQMREnhanced || revision == IntegraQMRMultiTest)    //  data revision 2 is qmriii hires  data revision 3 is qmriii hires multi test rev 
				SUDelay = IntegraQMR_Rev0_StartupDelay_3;
			if (revision == IntegraQMRII_PhaseII || revision == IntegraQMRII_PhaseIIMultiTest)     // data revision 4 is qmriii hires a data revision 5 is mulit test 
				SUDelay = IntegraQMR_Rev0_StartupDelay_3;

			// Data version 1 and greater can change the alignment. This is due to changes
			// in the calibration block addresses. These addresses now point only at the
			// data they are supposed to point to.  This section of code was modified from
			// the Delphi code Cal File Creator under Gauge Aggregator.
			if (revision >= 3)
			{
				int delphiIndex = 0;
				long initialPos = 0;
				long testLength = 0;
				long procLength = 0;

				b = (int)calibDataAddress + 2;

				// Calculate length of the Test and Cal data. This simulates the pointer
				// movement through the uploaded file.

				testLength = 2 + (bufGetLong((int)(initialPos + delphiIndex), 2, rawimage));

				// Same length-prefixed walk as revisions 1 and 2: skip the test block, then the
				// calibration block.
				calibDataAddress = testLength + 2 + (bufGetLong((int)(initialPos + delphiIndex + testLength), 2, rawimage));
				b = (int)calibDataAddress + 2;

				// the following section creates different pointers for different data
				// revisions.

				WTProcAddress = calibDataAddress + 2 + (bufGetLong((int)(calibDataAddress), 2, rawimage));

				procLength = 2 + (bufGetLong((int)(WTProcAddress), 2, rawimage));

				testDataAddress = WTProcAddress + procLength + 2 + (bufGetLong((int)(WTProcAddress + procLength), 2, rawimage));

				if (revision > 3)
				{
					long no1 = testDataAddress;
					// Revisions above 3 insert three more blocks before the test data, each with a
					// 4-byte length prefix, so all three are skipped.
					long no2 = no1 + 4 + (bufGetLong((int)(no1), 4, rawimage));
					long no3 = no2 + 4 + (bufGetLong((int)(no2), 4, rawimage));
					testDataAddress = no3 + 4 + (bufGetLong((int)(no3), 4, rawimage));

					if (revision >= 5)
					{  // modified for multitest
						b = (int)calibDataAddress + 2;
						WTProcAddress += 2;
					}
				}
			}

			// collect tool config items, can include nice stuff like battery statistics
			toolConfigID1 = rawimage[b++];
			toolConfigID2 = rawimage[b++];
			toolConfigRev = rawimage[b++];
			// Only tool config revisions 0 and 1 are decoded. Any other value rejects the image
			// before the decoder goes further.
			if (toolConfigRev != 0 && toolConfigRev != 1)
				return false;

			toolConfigGaugeType = rawimage[b++];
			toolConfigTempRange = rawimage[b++];
			// Each string field takes 31 bytes: one length byte followed by up to 30 characters.
			// That is why b advances by 31 and not by the decoded length.
			serialNumber = toolConfigGaugeSN = bufGetString(rawimage, b, 30);   //  was 31
			b += 31;
			toolConfigBoardSN = bufGetString(rawimage, b, 30);
			b += 31;
			toolConfigBoardOperator = bufGetString(rawimage, b, 30);
			b += 31;
			toolConfigSetupDate = bufGetDouble(rawimage, b);

			//
			// Extract well test procedure data
			b = (int)WTProcAddress;
			if (revision > 0)
				b = b + 2;
			int totalSamples = 0;

			// move pointer to samples
			b = b + 4;

			noSamples = new int[TMemRev0_IntegraQMRMaxIntervals];
			wellTestRate = new double[TMemRev0_IntegraQMRMaxIntervals];
			wellTestTime = new double[TMemRev0_IntegraQMRMaxIntervals];

			// get samples
			for (int i = 0; i < TMemRev0_IntegraQMRMaxIntervals; i++)
			{
				// The 20 per-interval sample counts are 2-byte big-endian values. Their sum is the
				// number of rows to decode.
				int v = (int)(bufGetLong(b, 2, rawimage)); b += 2;
				totalSamples += v;
				noSamples[i] = v;
			}

			// verify that this is a valid gauge
			if (totalSamples == 0)
				return false;

			// get sample times
			// sampleTimes = list of time delays in seconds between samples
			for (int i = 0; i < TMemRev0_IntegraQMRMaxIntervals; i++)
			{
				wellTestRate[i] = bufWellTestTime(rawimage, b);
				// The interval duration in seconds is count times period. For example, 360 samples
				// at 10 s gives 3600 s.
				wellTestTime[i] = noSamples[i] * wellTestRate[i];
				b = b + 3;
			}

			// Get restart lengths.
			int r = 10;
			bool xFersAdj = false;
			restarts = new long[IntegraQMR_Rev0_MaxRestarts];

			if (revision >= 2)      // New for Rev 2
			{
				r = IntegraQMR_Rev0_MaxRestarts;  //100;
				b = b + 6;      //  6 pad of zeroes to allow editing later

				// Pull well test rate from new location
				double t = bufWellTestTime(rawimage, b);         //  58
				b += 3;

				// If the duration stored in the second copy differs by more than 0.97 s, the first
				// interval's duration is replaced with it in memory only. The flag then adds one
				// row to the first interval.
				if (Math.Abs(t - wellTestTime[0]) > .97)  //  rounding error of 2 seconds
				{ 
					wellTestTime[0] = t;                    //  changed to reflect for transfers
					xFersAdj = true;                // transfer to inmemory, do not update datafile
				}

				b = b + 57;
			}


			// Get restart addresses, where data starts
			for (int i = 0; i < r; i++)
			{
				// Restart entries are 3-byte big-endian offsets. Revision 2 and above read 100 of
				// them, while earlier revisions read 10.
				restarts[i] = (long)bufGetLong(b, 3, rawimage);   //  three bytes
				b += 3;
			}


			if (revision == 1)
			{
				b = b + 6;      //  6 pad of zeroes to allow editing later

				//  reread first well test rate, used for catching 10 sec qmrii
				double t = bufWellTestTime(rawimage, b);         //  58
				if (t != wellTestTime[0])
				{
					wellTestTime[0] = t;                    //  changed to reflect for transfers
					xFersAdj = true;                // transfer to inmemory, do not update datafile
				}
			}

			//
			// Extract data samples of form:
			// | pressureTimer (3 bytes) | temperatureTimer (3 bytes) | pressureTimer|temperatureTimer|
			//     . .
			int dptr = 0;
			long restartPtr = 0;
			long dataPtr = 0;

			// initialize conversion data block.
			GaugeRunMgr cData = new GaugeRunMgr();
			cData.cdata = new List<GaugePoint>();

			// make a copy of this array list so we can use it elsewhere if we like
			dataPts = cData.cdata;

			// one pointer for data in the raw image, one pointer for data to be returned
			dataPtr = testDataAddress;

			// set restart pointer to first address it isn't zero
			while (restartPtr < restarts.Length && restarts[restartPtr] == restarts[0])
				restartPtr++;

			int q = totalSamples;
			double et = SUDelay;
			byte ss = 0;
			long g = 0;
			double k = 1;

			// Consume samples until the declared total is reached or fewer than a full 6-byte row
			// remains; any exception inside sets q to 0 and ends decoding with the points
			// collected so far.
			while (dataPtr + 5 <= rawimage.Length && q > 0)
			{
				try
				{
					// When the current interval's countdown g is spent, advance ss to the next
					// interval with a nonzero rate. For example, a 3600 s interval at 10 s per
					// sample gives g = 360 rows before moving on.
					while ((g == 0) && ss < TMemRev0_IntegraQMRMaxIntervals)
					{
						k = wellTestRate[ss];

						// added 0.1 to following calculation to address Pascal Math.floor([Float:1.4])=1
						if (k > 0)
						{
							// The result is capped at 65535, so an interval never yields more than
							// 65535 rows before the next one is taken.
							double nextSample = Math.Floor(wellTestTime[ss] + 0.1) / Math.Floor((double)k + 0.1);
							if (nextSample > 0xffff) nextSample = 0xffff; // max double of 65535. Prevent overflow.
							g = (long)(nextSample);
						}

						// The first interval gets one extra row when the transfer adjustment is
						// set. Backing et off by one period here means the first row, which adds
						// k/3600 before it is stored, lands on the startup delay itself.
						if (ss == 0)
						{
							g += (xFersAdj ? (long)1 : 0);
							et -= k / 3600;
						}

						ss++;
					}

					//Scroll Pointers if needed-----
					if (restartPtr < restarts.Length && dataPtr + 5 > testDataAddress + restarts[restartPtr] - restarts[0])
					{
						incrToNextRestart(restarts, testDataAddress, rawimage.Length, r, ref dataPtr, ref restartPtr);
					}

					//Then Populate Variable valid at all times
					if ((dataPtr + 5) <= rawimage.Length)
					{
						// et advances by the sample period converted from seconds to hours. With k
						// = 10 s, each row adds 10/3600 h.
						et += k / 3600;

						double t1 = bufGetDoubleNo((int)dataPtr, 3, false, rawimage);
						//The temp or pressure data being stored in the .raw files in the testdata sections isn't the actual
						//data in hz, but the hz/integration interval so we must convert back to hz before processing
						//xfercalibraiton will convert to the various engineering units that are eventually exported
						//to file
						if (t1 != 0 && toolConfigGaugeType != 2 && toolConfigGaugeType != 3)
						{
							double bl = IntegraQMR_Rev0_DefaultRefFreq / ((double)t1);
							double bm = ((double)IntegraQMR_Rev0_HardwareCounter);
							t1 = bl * bm;
						}

						double t2 = bufGetDoubleNo((int)dataPtr + 3, 3, false, rawimage);
						if (toolConfigGaugeType == 2 || toolConfigGaugeType == 3)
						{
							//Sequential sampling mode processes two frequency values, therefore the 
							//integration interval has been doubled, and in order to get to hz we need to
							//divide the data stored in the raw file by 2
							if (k > 1) t2 = t2 / 2;
						}
						else
						{
							if (t2 > 0)
							{
								double bl = IntegraQMR_Rev0_DefaultRefFreq / ((double)t2);
								double bm = ((double)IntegraQMR_Rev0_HardwareCounter);
								t2 = bl * bm;
							}
						}

						//this is the structure for storing one set of data for each data point
						GaugePoint gp = new GaugePoint();
						gp.et = et;
						gp.tempFreq = t1;
						gp.pressFreq = t2;

						dataPts.Add(gp);

						//assuming old file structure for ea data row
						dataPtr = dataPtr + 6;

						dptr++;
						if (q > 0) q--;
						if (g > 0) g--;
					}
				} // end of try									   
				catch (Exception)
				{
					q = 0;
				}
			}
			// end of while loop
			return returnCode;
		}

		public bool read(string filename)
		{
			bool returnCode = true;
			// SUDelay is set before decoding. Revisions 2 to 5 override it in read(BinaryReader).
			SUDelay = IntegraQMR_Rev0_StartupDelay_1;

			try
			{
				// Sanity check
				FileInfo fi = new FileInfo(filename);
				// Files too short to hold a well test procedure block are rejected without being
				// opened.
				if ((fi.Length - 3) < IntegraQMR_Rev0_WellTestProcLength)
					return false;

				BinaryReader reader = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read));
				// An image that read(BinaryReader) rejects, or an exception, makes this method return
				// false.
				returnCode = read(reader);
			}
			catch (Exception)
			{
				returnCode = false;
			}

			return returnCode;
		}

		public string getTempRangeText()
		{
			return getTempRangeText(toolConfigTempRange);
		}

		public string getTempRangeText(int teRange)
		{
			string trange = "";
			switch (teRange)
			{
				case 1:  // (teRange = 1)
					trange = "150" + PhysicalUnits.DegC + "/300" + PhysicalUnits.DegF;
					break;
				case 2:  // (teRange = 2) this is HiRes 175
					trange = "177" + PhysicalUnits.DegC + "/350" + PhysicalUnits.DegF;
					break;
				case 3:  // (teRange = 3) this is HiRes 165
					trange = "165" + PhysicalUnits.DegC + "/329" + PhysicalUnits.DegF;
					break;
				default:
					break;
			}
			return trange;
		}

		public void splitFirmwareID(string id)
		{
			if (id == null)
				return;

			try
			{
				// Firmware version should be of the form:
				// Integra <model number> V<major version number>.<minor version number> (CD <dd> <mm> DDD)
				int start = id.IndexOf("V");
				toolInternalRevision = 0;
				if (start < 0)
					start = id.IndexOf(" ");
				toolInternalModel = id.Substring(0, start).Trim();

				int end = id.IndexOf("(C");
				start += 1;
				int revLength = end - start;

				if (revLength < 0)
				{
					start -= 1;
					revLength = id.Length - start;
				}

				FirmwareRev = id.Substring(start, revLength).Trim();
			}
			catch (Exception)
			{
			}
		}
	}
}
