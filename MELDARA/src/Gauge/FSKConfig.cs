/*
 * Holds one tool's configuration block and converts it between a byte image and a list of
 * FSKChannel objects. parse keeps the raw bytes in image and fills defaults through setDefaults;
 * parseConfigInfo then reads a fixed header, a table of 16-bit channel pointers and, at each
 * pointer, a channel entry with serial, fit, multiplier and fit-dependent coefficients.
 * createConfig writes the same layout back. It emits the header and a pointer table, writes the
 * entries while recording each offset in coeffPtr, then seeks back to patch the size field and the
 * table. When isVibration holds, the header carries one 16-bit vibCount in place of the two gate
 * bytes, and five pointers are read in place of four.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using MELDARA.Common;
using System.Collections;

namespace MELDARA.Gauge
{
    public class FSKConfig
    {
        // COnfigUnit
        public byte blockID1;
        public byte blockID2;
        /// <summary>
        /// Total image length in bytes; createConfig replaces it with the length actually written.
        /// </summary>
        public int configSize;
        public byte modbusAddress;
        public byte toolType;
        public byte toolRevision;
        public string serial;
        public string toolDate;
        public int tempGate;
        public int pressGate;
        public int controlWord;
        public int vibCount;		// ALternative to temp/press for Vibe Metering
        public int sampleRate;
        public ushort[] holdRegs;
        public ushort[] coilRegs;

        public List<FSKChannel> channels;

        /// <summary>
        /// createConfig rebuilds this on each call and appends any PIC_OS write errors to it.
        /// </summary>
        private StringBuilder errors;
        public byte[] image;			// RAW CONFIG DATA
        public int surfChan;			// Channel to read from
        /// <summary>
        /// When nonzero, createConfig writes this in place of modbusAddress.
        /// </summary>
        public byte newModbusAddress;	// OR 0x40 to Write Address
        /// <summary>
        /// Each getVariables call replaces this with a new empty table.
        /// </summary>
        private Hashtable variables;

        public bool uploadedOK;

        public FSKConfig()
        {
            channels = new List<FSKChannel>();
        }

        /// <summary>
        /// A null array leaves everything unchanged. A negative toolType uses the setDefaults
        /// default of 1. parseConfigInfo then overwrites the defaults, including the channel list,
        /// which it clears.
        /// </summary>
        public void parse(byte[] bytes, int toolType)
        {
            if (bytes == null) { return; }
            image = bytes;
            // The stream reads the caller's array without copying it, and image refers to the same
            // array.
            var reader = new BinaryReader(new MemoryStream(bytes,false));
            if (toolType >= 0)
                setDefaults(toolType); 
            else
                setDefaults();

            parseConfigInfo(reader);
            
        }

        /// <summary>
        /// Type 3 gets five channels (crystal, temperature, two vibration axes, line voltage) and a
        /// size of 160. Other types get four channels (crystal, internal temperature, internal
        /// pressure, line voltage) and a size of 114. controlWord 3 sets the temperature and
        /// pressure enable bits.
        /// </summary>
        public void setDefaults(int toolType = 1)
        {
            blockID1 = 0x46;
            blockID2 = 0x01;
            // Must be set before the isCap call below, which reads this field.
            this.toolType = (byte)toolType;
            toolRevision = 0x00;
            toolDate = "02-APR-07";
            controlWord = 3;	// Temp/Press Enabled!

            // XTAL/PRESS/TEMP
            int chanCount = 4;
            if (toolType == 3)
            {
                chanCount = 5;
                configSize = 160;
            }
            else
                configSize = 114;

            channels = new List<FSKChannel>(chanCount);
            FSKChannel ch = new FSKChannel("XtalGSN");
            ch.freq = 7.1975e6;
            channels.Add(ch);

            if (toolType == 3)
            {
                tempGate = pressGate = 3;
                vibCount = 1000;
                sampleRate = 1000;

                // Temp Channel
                ch = new FSKChannel("TempGSN");
                ch.resistor = 1210;
                channels.Add(ch);

                // Vibration
                ch = new FSKChannel("VibXSN", 1, 1); ch.coeff = new double[2] { -26.93421, 0.013157890000 }; ch.tCompFit = 0;
                channels.Add(ch);
                ch = new FSKChannel("VibYSN", 1, 1); ch.coeff = new double[2] { -26.93421, 0.013157890000 }; ch.tCompFit = 0;
                channels.Add(ch);

                // Voltage Input
                ch = new FSKChannel("LineVoltNo");
                ch.polyFit = 0;
                ch.multiplier = 0.0305757576;
                channels.Add(ch);
            }
            else
            {
                if (isCap())
                {
                    // Type 2 gets gates of 4; other non-vibration types get 3.
                    tempGate = 4; pressGate = 4;
                }
                else
                {
                    tempGate = 3; pressGate = 3;
                }

                sampleRate = 10;	// added A 3.12

                // Temp Channel
                ch = new FSKChannel("IntTeGSN");
                ch.resistor = 1210;
                channels.Add(ch);

                // Press Channel
                ch = new FSKChannel("IntPrGSN");
                ch.calibType = 0;
                channels.Add(ch);

                ch = new FSKChannel("LineVoltNo");
                ch.polyFit = 0;
                ch.multiplier = 0.0366954585;
                channels.Add(ch);
            }
        }

        private bool isCap()
        {
            return (toolType == 2);
        }
        private bool isQuartz()
        {
            return (toolType == 1);
        }
        /// <summary>
        /// This and the other serial tests are case-sensitive and need serial to be set.
        /// </summary>
        public bool isDischarge()
        {
            return (serial.Contains("D"));
        }
        public bool isVibration()
        {
            // Returns true for toolType 3 without reading serial; other types need a non-null
            // serial.
            return (toolType == 3 || (serial.Contains("V") && !serial.Contains("Volt")));
        }
        public bool isPressure()
        {
            return (serial.Contains("P") || serial.Contains("I") || serial.Contains("D"));
        }
        public bool isInlet()
        {
            return (serial.Contains("P") || serial.Contains("I"));
        }

        /// <summary>
        /// Each channel decides for itself what to keep; vibration channels retain their arrays.
        /// </summary>
        public void clearCoeffs()
        {
            foreach (var ch in channels)
            {
                ch.clearCoeffs();
            }
        }

        /// <summary>
        /// Builds the image in memory and returns a copy of its bytes. It also changes each
        /// channel's chanNo and coeffPtr and this.configSize, and collects PIC_OS write errors into
        /// errors before clearing them in PIC_OS.
        /// </summary>
        public byte[] createConfig()
        {
            PIC_OS.clearWriteErrors();
            var mstr = new MemoryStream(1000);
            var writer = new BinaryWriter(mstr);
            errors = new StringBuilder();

            writer.Write((byte)blockID1);
            writer.Write((byte)blockID2);
            // Saved so the real size can be patched in after the entries are written.
            long configSizeSpot = writer.BaseStream.Position;
            writer.Write((Int16)configSize);

            // Look for write address..
            if (newModbusAddress > 0)
                writer.Write((byte)newModbusAddress);
            else
                writer.Write((byte)modbusAddress);

            // Reserved byte, matching the one parseConfigInfo skips.
            writer.Write((byte)0);
            writer.Write((byte)toolType);
            writer.Write((byte)toolRevision);
            Writers.writeString(writer, serial, 10);
            Writers.writeString(writer, toolDate, 10);
            Writers.writeHigh16(writer, controlWord);

            // Same test parseConfigInfo uses, so both sides agree on the header layout.
            if (!isVibration())
            {
                writer.Write((byte)tempGate);
                writer.Write((byte)pressGate);
            }
            else
            {
                //VibCount goes in temp/press position
                writer.Write((Int16)vibCount);
            }
            writer.Write((Int16)sampleRate);

            FSKChannel ch = channels[0];

            // The pointer table is first written with the old coeffPtr values as placeholders;
            // they are overwritten once the new offsets are known. Only channels with a serial get
            // a slot.
            long chanPtrSize = writer.BaseStream.Position;
            for (int i = 0; i < channels.Count; i++)
            {
                ch = channels[i];
                if (ch.serial != null)
                {
                    writer.Write((Int16)ch.coeffPtr);
                }
            }

            // Write Config Entries...
            for (int i = 0; i < channels.Count; i++)
            {
                ch = channels[i];
                ch.chanNo = i;
                // Records where this channel's entry starts; a channel with a null serial gets an
                // offset but no entry.
                ch.coeffPtr = (int)writer.BaseStream.Position;
                if (ch.serial != null)
                {
                    Writers.writeString(writer, ch.serial, 10);
                    writer.Write((byte)ch.polyFit);
                    PIC_OS.writePICFloat(writer, ch.multiplier);
                    // Index 0 carries freq, and index 1 carries resistor only for capacitance or
                    // vibration tools, matching parseConfigInfo.
                    switch (i)
                    {
                        case 0: PIC_OS.writePICFloat(writer, ch.freq); break;
                        case 1: if (isCap() || isVibration()) PIC_OS.writePICFloat(writer, ch.resistor); break;
                    }

                    if (ch.isVibration())
                    {
                        // Writes polyFit + 1 terms even when polyFit is 0, then a zero byte in the
                        // slot parseConfigInfo reads as tCompFit.
                        for (int j = ch.polyFit; j >= 0; j--)
                        {
                            PIC_OS.writePICFloat(writer, ch.coeff[j]);
                        }
                        writer.Write((byte)0);
                    }
                    else if (ch.chanNo == 2)
                    {
                        // Index 2 is treated as the pressure entry. calibType 1 writes the
                        // temperature list, then for each temperature the pressure terms from
                        // polyFit down and two tc terms.
                        writer.Write((byte)ch.calibType);
                        if (ch.calibType == 1)
                        {
                            writer.Write((byte)ch.noOfTemps);
                            for (int j = 0; j < ch.noOfTemps; j++)
                            {
                                PIC_OS.writePICFloat(writer, ch.calTemps[j]);
                            }
                            if (ch.polyFit > 0)
                            {
                                for (int j = 0; j < ch.noOfTemps; j++)
                                {
                                    for (int k = ch.polyFit; k >= 0; k--)
                                    {
                                        PIC_OS.writePICFloat(writer, ch.prCoeff[j, k]);
                                    }
                                    for (int k = 1; k >= 0; k--)
                                    {
                                        PIC_OS.writePICFloat(writer, ch.tcCoeff[j, k]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Not cal type, coefficients stored as 2D 
                            if (ch.polyFit > 0 && ch.prCoeff != null)
                            {
                                for (int j = ch.polyFit; j >= 0; j--)
                                {
                                    for (int k = ch.polyFit; k >= 0; k--)
                                    {
                                        PIC_OS.writePICFloat(writer, ch.prCoeff[j, k]);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (ch.polyFit > 0 && ch.coeff != null)
                        {
                            for (int j = ch.polyFit; j >= 0; j--)
                            {
                                PIC_OS.writePICFloat(writer, ch.coeff[j]);
                            }
                        }
                    }
                    // Every entry ends with a zero byte.
                    writer.Write((byte)0);
                }
            }
            // The final position is the image length, written back into the header slot saved
            // earlier.
            configSize = (int)writer.BaseStream.Position;
            writer.Seek((int)configSizeSpot, SeekOrigin.Begin);
            writer.Write((Int16)configSize);

            // Rewrites the pointer table in the same order, now with the offsets recorded above.
            writer.Seek((int)chanPtrSize, SeekOrigin.Begin);
            for (int i = 0; i < channels.Count; i++)
            {
                ch = channels[i];
                if (ch.serial != null)
                {
                    writer.Write((Int16)ch.coeffPtr);
                }
            }
            if (PIC_OS.errors != null)
            {
                errors.Append(PIC_OS.errors.ToString());
                PIC_OS.clearWriteErrors();
            }
            writer.Flush();
            return mstr.ToArray();
        }

        /// <summary>
        /// The header size and block IDs are read little-endian, while the control word is
        /// read high-first.
        /// </summary>
        private void parseConfigInfo(System.IO.BinaryReader reader)
        {
            blockID1 = reader.ReadByte();
            blockID2 = reader.ReadByte();
            configSize = reader.ReadInt16();
            modbusAddress = reader.ReadByte();
            // Reserved byte, not kept.
            reader.ReadByte();
            toolType = reader.ReadByte();
            toolRevision = reader.ReadByte();
            serial = Parser.readCString(reader, 10);
            toolDate = Parser.readCString(reader, 10);
            controlWord = Parser.readHighInt16(reader);

            // isVibration reads the serial just parsed (or toolType 3) to choose four or five
            // pointers and the gate layout.
            int cptrs = 4;
            if (!isVibration())
            {
                tempGate = (int)reader.ReadByte();
                pressGate = (int)reader.ReadByte();
            }
            else
            {
                cptrs = 5;
                vibCount = (int)reader.ReadInt16();
            }
            sampleRate = (int)reader.ReadInt16();

            if (channels == null)
                channels = new List<FSKChannel>();
            channels.Clear();

            // Channel 0 is named XtalGSN until its entry overwrites serial; the others start
            // unnamed.
            FSKChannel ch = new FSKChannel("XtalGSN");
            ch.chanNo = 0;
            ch.coeffPtr = (int)reader.ReadInt16();
            channels.Add(ch);

            for (int i = 1; i < cptrs; i++)
            {
                ch = new FSKChannel();
                ch.chanNo = i;
                ch.coeffPtr = (int)reader.ReadInt16();
                channels.Add(ch);
            }

            int j = channels[0].coeffPtr;

            for (int i = 0; i < cptrs; i++)
            {
                ch = channels[i];
                // A pointer beyond the stream length is skipped, leaving that channel's serial
                // null.
                if (ch.coeffPtr > reader.BaseStream.Length) { continue; }
                reader.BaseStream.Seek(ch.coeffPtr, SeekOrigin.Begin);
                ch.serial = Parser.readCString(reader, 10);
                ch.polyFit = (int)reader.ReadByte();
                ch.multiplier = PIC_OS.readPICFloat(reader);
                if (ch.polyFit > 0)
                {
                    // Sized before any per-index fields are read.
                    ch.coeff = new double[ch.polyFit + 1];
                }
                switch (i)
                {
                    case 0: ch.freq = PIC_OS.readPICFloat(reader); break;
                    case 1:
                        if (isCap() || isVibration())
                            ch.resistor = PIC_OS.readPICFloat(reader);
                        break;
                }
                // Crystal, temperature and voltage channels with a fit read coeff from polyFit
                // down to 0 and then skip the pressure and vibration parsing.
                if (i <= 1 || ch.serial.Contains("Volt"))
                {
                    if (ch.polyFit > 0)
                    {
                        for (j = ch.polyFit; j >= 0; j--)
                        {
                            ch.coeff[j] = PIC_OS.readPICFloat(reader);
                        }
                        continue;
                    }
                }
                if (i > 1)
                {
                    if (ch.isVibration())
                    {
                        // Reads polyFit + 1 terms even when polyFit is 0, then the tCompFit byte.
                        ch.coeff = new double[ch.polyFit + 1];
                        for (j = ch.polyFit; j >= 0; j--)
                        {
                            ch.coeff[j] = PIC_OS.readPICFloat(reader);
                        }
                        ch.tCompFit = reader.ReadByte();
                    }
                    if (ch.isPressure()) // includes Discharge too.
                    {
                        int numTemps;
                        int cf;
                        ch.calibType = (int)reader.ReadByte();
                        // calibType 1 holds numTemps temperatures, then for each one polyFit + 1
                        // pressure terms and two tc terms.
                        if (ch.calibType == 1)
                        {
                            numTemps = (int)reader.ReadByte();
                            ch.noOfTemps = numTemps;
                            if (numTemps > 0)
                            {
                                // Arrays get one spare row (numTemps + 1); only rows 0 through
                                // numTemps - 1 are filled.
                                ch.calTemps = new double[numTemps + 1];
                                for (cf = 0; cf < numTemps; cf++)
                                {
                                    ch.calTemps[cf] = PIC_OS.readPICFloat(reader);
                                }
                                if (ch.polyFit > 0)
                                {
                                    ch.prCoeff = new double[numTemps + 1, ch.polyFit + 1];
                                    ch.tcCoeff = new double[numTemps + 1, ch.polyFit + 1];
                                    for (cf = 0; cf < numTemps; cf++)
                                    {
                                        for (int k = ch.polyFit; k >= 0; k--)
                                        {
                                            ch.prCoeff[cf, k] = PIC_OS.readPICFloat(reader);
                                        }
                                        for (int k = 1; k >= 0; k--)
                                        {
                                            ch.tcCoeff[cf, k] = PIC_OS.readPICFloat(reader);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Other types hold a square (polyFit + 1) by (polyFit + 1) table, read
                            // highest index first in both dimensions.
                            cf = ch.polyFit;
                            if (cf > 0)
                            {
                                ch.prCoeff = new double[ch.polyFit + 1, ch.polyFit + 1];
                                try
                                {
                                    for (int n = cf; n >= 0; n--)
                                    {
                                        for (int k = cf; k >= 0; k--)
                                        {
                                            ch.prCoeff[n, k] = PIC_OS.readPICFloat(reader);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any exception from these reads is logged, and the channel is
                                    // left with fit 0, no pressure table and calibType 0.
                                    Logger.writeItem("FSKConfig.parseConfigInfo", string.Format("Error parsing coefficients: Serial {0} CalibType={1}\r\n", ch.serial, ch.calibType));
                                    ch.polyFit = 0;
                                    ch.prCoeff = null;
                                    ch.calibType = 0;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when there are no channels. Indices 0 and 1 get fixed names and the rest
        /// their serials, which may be null.
        /// </summary>
        public string[] getEnabledChannelNames()
        {
            String[] names = null;
            if (channels != null && channels.Count > 0)
            {
                names = new String[channels.Count];
                for (int i = 0; i < channels.Count; i++)
                {
                    switch (i)
                    {
                        case 0: names[i] = "Xtal"; break;
                        case 1: names[i] = "Temp"; break;
                        default: names[i] = channels[i].serial; break;
                    }
                }
            }
            return names;
        }

        /// <summary>
        /// Each call replaces variables with a new empty table and returns it.
        /// </summary>
        public Hashtable getVariables()
        {
            variables = new Hashtable();
            return variables;
        }
    }
}
