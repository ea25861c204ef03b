/*
 * Holds the state of one surface board and converts it to and from the byte blocks the board
 * exchanges. parseConfigCoils reads surfaceID and surfaceRev first; every other parser and
 * composer branches on surfaceRev, so config coils must be parsed before holding registers or the
 * overall config. Until then surfaceRev is 0 and the oldest layout is assumed. Parsed values land
 * in public fields and in eight shared FSKChannel entries in ramChannels and epromChannels. The
 * compose methods write those fields back as 16-bit words, and setZenith overwrites several of
 * them with a fixed profile before composing.
 */
using System;
using System.Collections.Generic;
using MELDARA.Common;
using System.IO;
using MELDARA.Gauge;

namespace MELDARA.Gauge

{
	public class FSKSurface
	{
		/// <summary>
		/// Surface address; none of the methods here read or write it.
		/// </summary>
		public int address;
		public string firmwareRev;
		/// <summary>
		/// Last block passed to parseOverallConfig, kept as received.
		/// </summary>
		public byte[] image;
		
		public byte blockID1;
		public byte blockID2;
		/// <summary>
		/// Bits 0 to 3 of this word feed the four flags below in parseHoldingRegs;
		/// parseOverallConfig stores the word without splitting it.
		/// </summary>
		public int controlWord;
		
		public bool BoardRunControl;
		public bool AutoVolt;
		public bool GlobalSampleRate;
		public bool RcvrPullDown;
		
		/// <summary>
		/// Scaled from raw register values: a byte of 255 gives 33.0 for line volts, and a 16-bit
		/// 1023 gives 125.0 for the target signal.
		/// </summary>
		public double lineVoltSetting;
		public double comVoltSetting;
		public double targetSignal;
		public double globalSetting;
		
		/// <summary>
		/// Bits 0 to 3 mirror controlWord into the Ram flags below; bit 0x80 or 0x200 carries sync
		/// status, as chosen by isSynched.
		/// </summary>
		public short flagRegister;
		public bool SyncStatus;
		
		public bool BoardRunControlRam;
		public bool AutoVoltRam;
		public bool GlobalSampleRateRam;
		public bool RcvrPullDownRam;
		
		public double lineVolt;
		public double comVolt;
		public double sigTarget;
		public int globalRate;
		
		/// <summary>
		/// When regStatus is 2, the byte after it is read into scannedAddr; otherwise the same byte
		/// goes to channelCount, so only one of the two is fresh after a parse.
		/// </summary>
		public int regStatus;
		public int channelCount;
		public int scannedAddr;
		public int elapsedTime;
		public int gaugePacketCount;
		public int gaugeAdrChange;
		public int mbScanCountDown;
		public byte mbScanningAddr;
		public byte resetCause;
		public byte stackFlags;
		public int functionTrig;
		public int functionData;

		/// <summary>
		/// Two-bit fields taken from modbusControl on revision 1 and later, or read as whole bytes
		/// on revision 0.
		/// </summary>
		public byte wordOrder;
		public byte negativeHandling;
		public byte oemWordOrder;
		public byte oemNegativeHandling;
		
		/// <summary>
		/// Units index into FSKUnits tables, and DecPl is the number of decimal places; each Mult
		/// field is 10 to the power of minus DecPl, so 2 places give 0.01.
		/// </summary>
		public byte tempUnits;
		public byte tempDecPl;
		public double tempMult;
		
		public byte pressUnits;
		public byte pressDecPl;
		public double pressMult;
		
		public byte vibUnits;
		public byte vibDecPl;
		public double vibMult;

		/// <summary>
		/// Raw blocks kept as received by parseConfigCoils and parseHoldingRegs.
		/// </summary>
		public byte[] coilConfigRegs;
		public byte[] holdingRegs;
		public byte[] oemMap;
		public byte[] staticMap;
		
		/// <summary>
		/// High byte is the surface Modbus address and the low three bits the baud code, split out
		/// by parseConfigCoils.
		/// </summary>
		public int modbusConfig;
		public int surfaceModbusAdd;
		public int surfaceBaud;
		
		public int modbusControl;
		public int lcdConfig;
		public int holdingRegisterBase;
		public int oemRegisterBase;
		public int staticRegisterBase;
		public int droppedGaugeData;
		public int staticChannelUnavailableData;
		public int staticGaugeUnavailableData;
		public int staticPressureControl;
		public int staticTempControl;
		public int staticVibControl;
		public int statusReg;
		public int oemGaugeLOUDStart;
		/// <summary>
		/// Only created by parseConfigCoils on revision 1 or later; composeConfigCoils and
		/// setZenith use them without a null check.
		/// </summary>
		public OEMLoud voltageLoud = null;
		public OEMLoud currentLoud = null;
		
		/// <summary>
		/// Read as 16-bit values but scaled like the byte setpoints: volts by 33/255 and milliamps
		/// by 125/1023.
		/// </summary>
		public double ADCLineVolt;       
		public double ADCMinLineV;       
		public double ADCMaxLineV;     
		public double ADCLinemA;          
		public double ADCMinLinemA;    
		public double ADCMaxLinemA;       

		
		/// <summary>
		/// firmwareRev starts empty, so isSynched on a revision-0 surface tests bit 0x80 until a
		/// firmware string is assigned.
		/// </summary>
		public FSKSurface()
		{
			firmwareRev = "";
			init();
		}
		
		public void init()
		{
			tempUnits = 0;
			tempDecPl = 0;
			pressUnits = 0;
			pressDecPl = 0;
			vibUnits = 0;
			vibDecPl = 0;
			
			tempMult = 1;
			pressMult = 1;
			vibMult = 1;
			
			wordOrder = 0;
			negativeHandling = 2;
			
			// Defaults used until parseConfigCoils overwrites units, places and word order; every
			// multiplier starts at 1, so values are unscaled.
			statusReg = 0x68;
		}
		
		public string getTempUnits()
		{
			string result = "";
			// Any index outside the table yields an empty string instead of an exception;
			// tempUnits is a byte, so the lower check always passes.
			if ((tempUnits >= 0) && (tempUnits < FSKUnits.temperatureUnits.Length))
			{
				result = FSKUnits.temperatureUnits[tempUnits];
			}
			return result;
		}
		
		public string getPressUnits()
		{
			string result = "";
			if ((pressUnits >= 0) && (pressUnits < FSKUnits.pressureUnits.Length))
			{
				result = FSKUnits.pressureUnits[pressUnits];
			}
			return result;
		}
		
		public void parseOEMMap(byte[] bytes)
		{
			// Reads eight fixed records in order; channels 3 and 6 carry two vibration integers
			// where the others carry one pressure integer, so each record is four or five Int32
			// values long.
			BinaryReader br = new BinaryReader(new MemoryStream(bytes, false));
			Int32 count;
			FSKChannel temp = new FSKChannel();
			for (int c=0; c < 8; c++)
			{
				count = br.ReadInt32();
				// The first integer becomes the serial text; one scratch FSKChannel is reused, so
				// only serial reaches ramChannels, which must already hold eight entries.
				temp.serial = count.ToString();
				temp.gtime = br.ReadInt32();
				temp.temp = br.ReadInt32();
				if ((c == 3) || (c == 6))
				{
					temp.xvib = br.ReadInt32();
					temp.yvib = br.ReadInt32();
				}
				else
				{
					temp.press = br.ReadInt32();
				}
				ramChannels[c].serial = temp.serial;
			}
		}
		
		public void parseHoldingRegs(byte[] bytes)
		{
			holdingRegs = bytes;
			BinaryReader dataReader = new BinaryReader(new MemoryStream(bytes, false));
			
			// The layout is read strictly in sequence, so any change in one field's width shifts
			// every later field.
			controlWord = Parser.readHighInt16(dataReader);
			BoardRunControl = (controlWord & 0x0001) > 0;
			AutoVolt = (controlWord & 0x0002) > 0;
			GlobalSampleRate = (controlWord & 0x0004) > 0;
			RcvrPullDown = (controlWord & 0x0008) > 0;
			// Example: a byte of 128 gives 128 / 255 * 33.0, about 16.56.
			lineVoltSetting = (dataReader.ReadByte() / 255.0) * 33.0;
			comVoltSetting = (dataReader.ReadByte() / 255.0) * 16.5;
			targetSignal = (Parser.readHighInt16(dataReader) / 1023.0) * 125.0;
			globalSetting = Parser.readHighInt16(dataReader);
			
			
			
			// Eight blank channels are created only when the list is null or empty; a non-empty
			// list must already hold at least eight, or indexing throws.
			if ((epromChannels == null) || (epromChannels.Count == 0))
			{
				if (epromChannels == null)
				{
					epromChannels = new List<FSKChannel>();
				}
				for (int c = 0; c < 8; c++)
				{
					FSKChannel temp = new FSKChannel();
					epromChannels.Add(temp);
				}
			}
			for (int c=0; c < 8; c++)
			{
				epromChannels[c].parseControlProgram(dataReader);
			}
			
			flagRegister = (short)Parser.readHighInt16(dataReader);
			// Must follow the flagRegister read, because isSynched tests its bits.
			SyncStatus = isSynched();
			BoardRunControlRam = (flagRegister & 0x0001) > 0;
			AutoVoltRam = (flagRegister & 0x0002) > 0;
			GlobalSampleRateRam = (flagRegister & 0x0004) > 0;
			RcvrPullDownRam = (flagRegister & 0x0008) > 0;
			lineVolt = (dataReader.ReadByte() / 255.0) * 33.0;
			comVolt = (dataReader.ReadByte() / 255.0) * 16.5;
			sigTarget = (Parser.readHighInt16(dataReader) / 1023.0) * 125.0;
			globalRate = Parser.readHighInt16(dataReader);

			
			// A single status byte decides how the next byte is interpreted; the slot is consumed
			// in both cases.
			regStatus = (UInt16)dataReader.ReadByte();
			if (regStatus != 2)
			{
				channelCount = (int)dataReader.ReadByte();
			}
			else
			{
				scannedAddr = (int)dataReader.ReadByte();
			}
			elapsedTime = Parser.readHighInt32(dataReader);
			gaugePacketCount = Parser.readHighInt32(dataReader);
			ADCLineVolt = (Parser.readHighInt16(dataReader) / 255.0) * 33.0;       
			ADCMinLineV = (Parser.readHighInt16(dataReader) / 255.0) * 33.0;       
			ADCMaxLineV = (Parser.readHighInt16(dataReader) / 255.0) * 33.0;     
			ADCLinemA = (Parser.readHighInt16(dataReader) / 1023.0) * 125.0;          
			ADCMinLinemA = (Parser.readHighInt16(dataReader) / 1023.0) * 125.0;    
			ADCMaxLinemA = (Parser.readHighInt16(dataReader) / 1023.0) * 125.0;  

			if ((ramChannels == null) || (ramChannels.Count == 0))
			{
				if (ramChannels == null)
				{
					ramChannels = new List<FSKChannel>();
				}
				for (int c = 0; c < 8; c++)
				{
					FSKChannel temp = new FSKChannel();
					ramChannels.Add(temp);
				}
			}
			
			for (int c=0; c < 8; c++)
			{
				ramChannels[c].parseCounts(dataReader);
			}
			
			for (int c=0; c < 8; c++)
			{
				ramChannels[c].parseControlProgram(dataReader);
			}
			// Revision 0 has extra fields here and after the channel addresses; revision 1 has
			// neither these nor functionData, and only revisions above 1 carry functionData.
			if (surfaceRev < 1)
			{
				gaugeAdrChange = Parser.readHighInt16(dataReader);
			}
			for (int c = 0; c < 8; c++)
			{
				// One address byte per RAM channel, in channel order.
				ramChannels[c].addr = dataReader.ReadByte();
			}
			if (surfaceRev < 1)
			{
				mbScanCountDown = dataReader.ReadByte(); 
				mbScanningAddr = dataReader.ReadByte();
			}
			
			resetCause = dataReader.ReadByte();
			stackFlags = dataReader.ReadByte();
			functionTrig = Parser.readHighInt16(dataReader);
			if (surfaceRev > 1)
			{
				functionData = Parser.readHighInt16(dataReader);
			}
		}

		public bool usesTempFloat()
		{
			bool result = false;
			// Revision 0 has no static control bytes, so float use is reported false; otherwise
			// bit 0x04 of the stored control byte decides.
			if (surfaceRev > 0)
			{
				result = ((staticTempControl & 0x04) > 0);
			}
			return result;
		}
		
		public bool usesPressFloat()
		{
			bool result = false;
			if (surfaceRev > 0)
			{
				result = ((staticPressureControl & 0x04) > 0);
			}
			return result;
		}
		
		public bool usesVibFloat()
		{
			bool result = false;
			if (surfaceRev > 0)
			{
				result = ((staticVibControl & 0x04) > 0);
			}
			return result;

		}
		
		public void parseConfigCoils(byte[] bytes)
		{
			
			coilConfigRegs = bytes;
			BinaryReader dataReader = new BinaryReader(new MemoryStream(bytes, false));
			// These two bytes select the layout for this and every later parse and compose call.
			surfaceID = dataReader.ReadByte();
			surfaceRev = dataReader.ReadByte();
			modbusConfig = Parser.readHighInt16(dataReader);
			// Example: 0x0A03 gives address 10 and baud code 3.
			surfaceModbusAdd = modbusConfig >> 8;
			surfaceBaud = modbusConfig & 0x07;
			// Revision 1 and later pack word order in bits 0 to 1, negative handling in bits 2 to
			// 3 and OEM word order in bits 8 to 9 of modbusControl.
			if (surfaceRev > 0)
			{
				modbusControl = Parser.readHighInt16(dataReader);
				wordOrder = (byte)(modbusControl & 3);
				negativeHandling = (byte)((modbusControl >> 2) & 3);
				oemWordOrder = (byte)((modbusControl >> 8) & 3);
				
				lcdConfig = Parser.readHighInt16(dataReader);
				holdingRegisterBase = Parser.readHighInt16(dataReader);
				oemRegisterBase = Parser.readHighInt16(dataReader);
				staticRegisterBase = Parser.readHighInt16(dataReader);
				
			}
			else
			{
				holdingRegisterBase = Parser.readHighInt16(dataReader);
				oemRegisterBase = Parser.readHighInt16(dataReader);
			}
			// The eight channels must exist before parseLoud, since this may be the first block
			// parsed.
			checKRamChannels();
			for (int c = 0; c < 8; c++)
			{
				ramChannels[c].parseLoud(dataReader);
			}
			// Revision 0 stores units and decimal places as separate bytes after the channel data;
			// later revisions pack them into three control bytes.
			if (surfaceRev == 0)
			{
				lcdConfig = Parser.readHighInt16(dataReader);
				staticRegisterBase = Parser.readHighInt16(dataReader);
				staticGaugeUnavailableData = Parser.readHighInt16(dataReader);
				staticChannelUnavailableData = Parser.readHighInt16(dataReader);
				droppedGaugeData = Parser.readHighInt16(dataReader);
				wordOrder = dataReader.ReadByte();
				negativeHandling = dataReader.ReadByte();
				tempUnits = dataReader.ReadByte();
				tempDecPl = dataReader.ReadByte();
				pressUnits = dataReader.ReadByte();
				pressDecPl = dataReader.ReadByte();
				vibUnits = dataReader.ReadByte();
				vibDecPl = dataReader.ReadByte();
			}
			else
			{
				voltageLoud = new OEMLoud((UInt16)Parser.readHighInt16(dataReader));
				currentLoud = new OEMLoud((UInt16)Parser.readHighInt16(dataReader));
				droppedGaugeData = Parser.readHighInt16(dataReader);
				staticChannelUnavailableData = Parser.readHighInt16(dataReader);
				staticGaugeUnavailableData = Parser.readHighInt16(dataReader);
				staticPressureControl = dataReader.ReadByte();
				staticTempControl = dataReader.ReadByte();
				staticVibControl = dataReader.ReadByte();
				// Pressure units take the whole high nibble, while temperature and vibration units
				// use only bit 4; decimal places are bits 0 to 1 and bit 2 is left as the float
				// flag.
				pressUnits = (byte)((staticPressureControl & 0xF0) >> 4);
				pressDecPl = (byte)(staticPressureControl & 0x03);
				tempUnits = (byte)((staticTempControl & 0x10) >> 4);
				tempDecPl = (byte)(staticTempControl & 0x03);
				vibUnits = (byte)((staticVibControl & 0x10) >> 4);
				vibDecPl = (byte)(staticVibControl & 0x03);
			}
			// Recomputed after either branch; example: tempDecPl 3 gives 0.001.
			tempMult = Math.Pow(10, -tempDecPl);
			pressMult = Math.Pow(10, -pressDecPl);
			vibMult = Math.Pow(10, -vibDecPl);
		}
		
		public void checKRamChannels()
		{
			if ((ramChannels == null) || (ramChannels.Count == 0))
			{
				if (ramChannels == null)
				{
					ramChannels = new List<FSKChannel>();
				}
				for (int c = 0; c < 8; c++)
				{
					FSKChannel temp = new FSKChannel();
					ramChannels.Add(temp);
				}
			}
		}

		public void parseOverallConfig(byte[] bytes)
		{
			// A null block leaves every field and the stored image unchanged.
			if (bytes == null)
			{
				return;
			}
			
			image = bytes;
			BinaryReader dataReader = new BinaryReader(new MemoryStream(bytes, false));
			blockID1 = dataReader.ReadByte();
			blockID2 = dataReader.ReadByte();
			// Stored raw; unlike parseHoldingRegs this method does not update the four run flags.
			controlWord = Parser.readHighInt16(dataReader);
			lineVoltSetting = (dataReader.ReadByte() / 255.0) * 33.0;
			comVoltSetting = (dataReader.ReadByte() / 255.0) * 16.5;
			targetSignal = (Parser.readHighInt16(dataReader) / 1023.0) * 125.0;
			globalSetting = Parser.readHighInt16(dataReader);
			checKRamChannels();
			for (int c=0; c < 8; c++)
			{
				ramChannels[c].parseControlProgram(dataReader);
			}
			// gaugeAdrChange is present only on revision 0, but the scan countdown and scanning
			// address bytes are read for every revision.
			if (surfaceRev == 0)
			{
				gaugeAdrChange = Parser.readHighInt16(dataReader);
			}
			for (int c = 0; c < 8; c++)
			{
				ramChannels[c].addr = dataReader.ReadByte();
			}
			mbScanCountDown = dataReader.ReadByte(); 
			mbScanningAddr = dataReader.ReadByte();
			resetCause = dataReader.ReadByte();
			stackFlags = dataReader.ReadByte();
			functionTrig = Parser.readHighInt16(dataReader);
		}
		
		
		/// <summary>
		/// On revision 1 and later, writes a fixed sequence of 16-bit words; nothing is written on
		/// revision 0. The first word is createHigh16(70, 1), which is 17921.
		/// </summary>
		public void composeDefualts(BinaryWriter bw)
		{
			if (surfaceRev > 0)
			{
				//Surface configuration
				Writers.writeHigh16(bw, createHigh16(70, 1));
				Writers.writeHigh16(bw, createHigh16(1, 4));
				Writers.writeHigh16(bw, 0);
				Writers.writeHigh16(bw, createHigh16(1, 40));
				Writers.writeHigh16(bw, 0);

			    Writers.writeHigh16(bw, 512);
			    Writers.writeHigh16(bw, 1000);
			    Writers.writeHigh16(bw, 16640);
			    Writers.writeHigh16(bw, 16896);
			    Writers.writeHigh16(bw, 17152);
			    Writers.writeHigh16(bw, 17426);
			    Writers.writeHigh16(bw, 17794);
		        Writers.writeHigh16(bw, 0);
		        Writers.writeHigh16(bw, 0);
		        Writers.writeHigh16(bw, 17920);
		        Writers.writeHigh16(bw, 18176);
		        Writers.writeHigh16(bw, 18432);
		        Writers.writeHigh16(bw, 18706);
		        Writers.writeHigh16(bw, 19074);
		        Writers.writeHigh16(bw, 0);
		        Writers.writeHigh16(bw, 0);
		        Writers.writeHigh16(bw, 19200);
		        Writers.writeHigh16(bw, 19456);
		        Writers.writeHigh16(bw, 19712);
		        Writers.writeHigh16(bw, 19986);
		        Writers.writeHigh16(bw, 20226);
		        Writers.writeHigh16(bw, 20482);
		        Writers.writeHigh16(bw, 0);
		        Writers.writeHigh16(bw, 20736);
		        Writers.writeHigh16(bw, 20992);
		        Writers.writeHigh16(bw, 21248);
		        Writers.writeHigh16(bw, 21522);
		        Writers.writeHigh16(bw, 21890);
		        Writers.writeHigh16(bw, 0);
		        Writers.writeHigh16(bw, 0);
		        Writers.writeHigh16(bw, 22016);
		        Writers.writeHigh16(bw, 22272);
		        Writers.writeHigh16(bw, 22528);
		        Writers.writeHigh16(bw, 22802);
		        Writers.writeHigh16(bw, 23170);
		        Writers.writeHigh16(bw, 0);
		        Writers.writeHigh16(bw, 0);
		        Writers.writeHigh16(bw, 23296);
		        Writers.writeHigh16(bw, 23552);
		        Writers.writeHigh16(bw, 23808);
		        Writers.writeHigh16(bw, 24082);
		        Writers.writeHigh16(bw, 24322);
		        Writers.writeHigh16(bw, 24578);
		        Writers.writeHigh16(bw, 0);
		        Writers.writeHigh16(bw, 24832);
		        Writers.writeHigh16(bw, 25088);
		        Writers.writeHigh16(bw, 25344);
		        Writers.writeHigh16(bw, 25618);
		        Writers.writeHigh16(bw, 25986);
		        Writers.writeHigh16(bw, 0);
		        Writers.writeHigh16(bw, 0);
		        Writers.writeHigh16(bw, 26112);
		        Writers.writeHigh16(bw, 26368);
		        Writers.writeHigh16(bw, 26624);
		        Writers.writeHigh16(bw, 26898);
		        Writers.writeHigh16(bw, 27266);
		        Writers.writeHigh16(bw, 0);
		        Writers.writeHigh16(bw, 0);
		        Writers.writeHigh16(bw, 27425);
		        Writers.writeHigh16(bw, 27697);
				
                Writers.writeHigh16(bw, 1); 
	        	Writers.writeHigh16(bw, 0);
			    Writers.writeHigh16(bw, 0);
			    Writers.writeHigh16(bw, 514);
			    Writers.writeHigh16(bw, 768);
			    Writers.writeHigh16(bw, 0);
			    Writers.writeHigh16(bw, 0);
			    Writers.writeHigh16(bw, 0);
			    Writers.writeHigh16(bw, 0);
			}
		}
		
		/// <summary>
		/// Writes the seven header words only on revision 1 and later, updating modbusControl in
		/// place first.
		/// </summary>
		public void composeFICSurfaceConfig(BinaryWriter bw)
		{
			if (surfaceRev > 0)
			{
				Writers.writeHigh16(bw, createHigh16((int)surfaceID, (int)surfaceRev));
				Writers.writeHigh16(bw, (int)modbusConfig);
				// Only OEM word orders 0 and 1 change bit 8; any other value leaves modbusControl
				// as it was parsed.
				if (oemWordOrder == 0)
				{
					modbusControl &= (~0x100);
				}
				if (oemWordOrder == 1)
				{
					modbusControl |= 0x100;
				}
				Writers.writeHigh16(bw, modbusControl);
				Writers.writeHigh16(bw, lcdConfig);
			    Writers.writeHigh16(bw, holdingRegisterBase);
			    Writers.writeHigh16(bw, oemRegisterBase);
			    Writers.writeHigh16(bw, staticRegisterBase);
			}
		}
		
		/// <summary>
		/// Needs a revision 1 or later surface already parsed, so ramChannels, voltageLoud and
		/// currentLoud exist; the words follow the same order parseConfigCoils reads.
		/// </summary>
		public void composeConfigCoils(BinaryWriter bw)
		{
			if (surfaceRev > 0)
			{
				composeFICSurfaceConfig(bw);
				for (int c = 0; c < 8; c++)
				{
					ramChannels[c].composeLoud(bw);
				}
				// Bit 0x04, the float flag, is kept from the parsed byte, and decimal places and
				// units are ORed back in. Example: pressure units 7 with 2 places and no float
				// gives 0x72.
				staticPressureControl = (staticPressureControl & 0x04) | pressDecPl;
				staticPressureControl |= (int)pressUnits << 4;
				staticTempControl = (staticTempControl & 0x04) | tempDecPl;
				staticTempControl |= (int)tempUnits << 4;
				staticVibControl = (staticVibControl & 0x04) | vibDecPl;
				staticVibControl |= (int)vibUnits << 4;
				Writers.writeHigh16(bw, (int)voltageLoud.getControlWord());
				Writers.writeHigh16(bw, (int)currentLoud.getControlWord());
				Writers.writeHigh16(bw, droppedGaugeData);
				Writers.writeHigh16(bw, staticChannelUnavailableData);
				Writers.writeHigh16(bw, staticGaugeUnavailableData);
				// Pressure and temperature control bytes share one word, with pressure in the high
				// byte.
				Writers.writeHigh16(bw, createHigh16(staticPressureControl, staticTempControl));
				Writers.writeHigh16(bw, createHigh16(staticVibControl, 0));
				Writers.writeHigh16(bw, 0);
				Writers.writeHigh16(bw, 0);
				Writers.writeHigh16(bw, 0);
				Writers.writeHigh16(bw, 0);
			}
		}
		
		public int createHigh16(int high, int low)
		{
			// Only the low 8 bits of each argument survive. Example: (70, 1) gives 0x4601, and a
			// high value of 300 keeps just 0x2C.
			return (((high << 8) & 0xFF00) | (low & 0xFF));
		}
		
		/// <summary>
		/// On revision 1 and later, overwrites the Modbus settings, channel LOUD entries and units
		/// with one fixed profile; every channel needs at least seven loud entries.
		/// </summary>
		public void setZenith()
		{
			if (surfaceRev > 0)
			{
				// Keeps the current address in the high byte and sets baud code 6 in the low byte.
				modbusConfig = createHigh16(surfaceModbusAdd, 6);
				holdingRegisterBase = 200;
				oemRegisterBase = 0;

				// Only channel 0 entries 3 and 4 and channel 1 entries 4 to 6 get nonzero orders;
				// every other listed entry is set to order 0.
				ramChannels[0].loud[0].order = 0;
				ramChannels[0].loud[1].order = 0;
				ramChannels[0].loud[2].order = 0;
				ramChannels[0].loud[3].order = 2;
				ramChannels[0].loud[3].type = OEMLoudType.Temp;
				ramChannels[0].loud[3].len = 2;
				ramChannels[0].loud[3].units = 1;
				ramChannels[0].loud[3].dec = 0;
				ramChannels[0].loud[4].order = 1;
				ramChannels[0].loud[4].type = OEMLoudType.Press;
				ramChannels[0].loud[4].len = 2;
				ramChannels[0].loud[4].units = 7;
				ramChannels[0].loud[4].dec = 0;
				ramChannels[0].loud[5].order = 0;
				ramChannels[0].loud[6].order = 0;
				
				ramChannels[1].loud[0].order = 0;
				ramChannels[1].loud[1].order = 0;
				ramChannels[1].loud[2].order = 0;
				ramChannels[1].loud[3].order = 0;
				ramChannels[1].loud[4].order = 5;
				ramChannels[1].loud[4].type = OEMLoudType.Count;
				ramChannels[1].loud[4].len = 2;
				ramChannels[1].loud[4].units = 0;
				ramChannels[1].loud[4].dec = 0;
				ramChannels[1].loud[5].order = 3;
				ramChannels[1].loud[5].type = OEMLoudType.Count;
				ramChannels[1].loud[5].len = 2;
				ramChannels[1].loud[5].units = 0;
				ramChannels[1].loud[5].dec = 0;
				ramChannels[1].loud[6].order = 6; 
				ramChannels[1].loud[6].type = OEMLoudType.Count;
				ramChannels[1].loud[6].len = 2;
				ramChannels[1].loud[6].units = 0;
				ramChannels[1].loud[6].dec = 0;
				
				ramChannels[2].loud[0].order = 0;
				ramChannels[2].loud[1].order = 0;
				ramChannels[2].loud[2].order = 0;
				ramChannels[2].loud[3].order = 0;
				ramChannels[2].loud[4].order = 0;
				ramChannels[2].loud[5].order = 0;
				ramChannels[2].loud[6].order = 0;
				
				ramChannels[3].loud[0].order = 0;
				ramChannels[3].loud[1].order = 0;
				ramChannels[3].loud[2].order = 0;
				ramChannels[3].loud[3].order = 0;
				ramChannels[3].loud[4].order = 0;
				ramChannels[3].loud[5].order = 0;
				ramChannels[3].loud[6].order = 0;
				
				ramChannels[4].loud[0].order = 0;
				ramChannels[4].loud[1].order = 0;
				ramChannels[4].loud[2].order = 0;
				ramChannels[4].loud[3].order = 0;
				ramChannels[4].loud[4].order = 0;
				ramChannels[4].loud[5].order = 0;
				ramChannels[4].loud[6].order = 0;
				
				ramChannels[5].loud[0].order = 0;
				ramChannels[5].loud[1].order = 0;
				ramChannels[5].loud[2].order = 0;
				ramChannels[5].loud[3].order = 0;
				ramChannels[5].loud[4].order = 0;
				ramChannels[5].loud[5].order = 0; 
				ramChannels[5].loud[6].order = 0; 
				
				ramChannels[6].loud[0].order = 0;
				ramChannels[6].loud[1].order = 0;
				ramChannels[6].loud[2].order = 0;
				ramChannels[6].loud[3].order = 0;
				ramChannels[6].loud[4].order = 0;
				ramChannels[6].loud[5].order = 0;
				ramChannels[6].loud[6].order = 0; 
					
				ramChannels[7].loud[0].order = 0;
				ramChannels[7].loud[1].order = 0;
				ramChannels[7].loud[2].order = 0;
				ramChannels[7].loud[3].order = 0;
				ramChannels[7].loud[4].order = 0;
				ramChannels[7].loud[5].order = 0;
				ramChannels[7].loud[6].order = 0;
				
				voltageLoud.order = 4;
				voltageLoud.len = 2;
				voltageLoud.units = 0;
				
				currentLoud.order = 0; 

				// The multipliers are not recomputed here; tempMult and the others keep their old
				// values until parseConfigCoils runs again.
				pressUnits = 7; 
				pressDecPl = 4;
				tempUnits = 1;
				tempDecPl = 4;
				vibUnits = 0;
				vibDecPl = 4;
			}
		}
		
		
		public bool isSynched()
		{
			// Revision-0 surfaces use bit 0x80 unless firmwareRev equals that exact string; all
			// others use bit 0x200.
			if (surfaceRev == 0 && firmwareRev != "F2.0d 02-DEC-11")
			{
				return ((flagRegister & 0x80) != 0);
			}
			return ((flagRegister & 0x200) != 0);
		}
		
		/// <summary>
		/// Fixed table of state names, listed from Idling through FlashFailure; a code used as an
		/// index must be checked against its Length.
		/// </summary>
		public static readonly string[] surfaceStatus =
		{
			"Idling",
			"Initializing EEPROM",
			"PowerOnDelay",
			"Running",
			"LoadingSync",
			"SyncCorrupt",
			"Scanning",
			"Scanning1",
			"Scanning2",
			"Scanning3",
			"Scanning4",
			"Scanning5",
			"Scanning6",
			"Scanning7",
			"Scanning8",
			"Scanning9",
			"Scanning10",
			"Scanning11",
			"Scanning12",
			"Scanning13",
			"Scanning14",
			"Scanning15",
			"Scanning16",
			"Scanning17",
			"Scanning18",
			"Scanning19",
			"Scanning20",
			"Scanning21",
			"Scanning22",
			"Scanning23",
			"Scanning24",
			"Scanning25",
			"Scanning26",
			"Scanning27",
			"Scanning28",
			"Scanning29",
			"Scanning30",
			"Scanning31",
			"Scanning32",
			"Overcurrent",
			"EEFailure",
			"FlashFailure"
		};
		
		/// <summary>
		/// gauges, channels and NoGaugeMode are not used by any method here.
		/// </summary>
		public List<FSKGauge> gauges;
		public List<FSKChannel> channels;
		/// <summary>
		/// Filled with eight entries by parseHoldingRegs from the first set of control programs.
		/// </summary>
		public List<FSKChannel> epromChannels;
		/// <summary>
		/// The eight channels shared by every parser, composer and setZenith; created on demand by
		/// checKRamChannels or parseHoldingRegs.
		/// </summary>
		public List<FSKChannel> ramChannels;
		public byte surfaceID;
		/// <summary>
		/// Zero until parseConfigCoils runs, which selects the oldest layout in every branch.
		/// </summary>
		public byte surfaceRev;
		
		public bool NoGaugeMode;
		}
}
