/*
 * Holds a surface unit's configuration, control and status register values and converts them to
 * and from raw register bytes. parseConfigCoils reads a header and fifteen channel descriptors
 * (OEMLoud), then sorts them into channelLouds. parseOEMRegister later walks that sorted list to
 * split a data block into a new GaugePoint and a few fields here. parseStatusRegisters and
 * parseControlRegisters decode fixed layouts and scale raw ADC counts through readAmp,
 * readRefVolts and readMinMaxVolts. Their resolution depends on firmwareMajor, set by
 * parseFirmwareRevision, and the amp range depends on isSPS3000. composeConfigCoils and
 * composeControlRegisters pack the same fields back into 16-bit words.
 */
using MELDARA.Common;
using System;
using System.Collections.Generic;
using System.IO;

namespace MELDARA.Gauge
{
    public class SPSSurface
    {
        /// <summary>
        /// parseFirmwareRevision splits firmwareRev into firmwareMajor and firmwareMinor.
        /// firmwareMajor then selects the ADC resolution used by every amp and volt conversion
        /// below.
        /// </summary>
        public String firmwareRev;
        public String firmwareMajor;
        public String firmwareMinor;

        /// <summary>
        /// parseConfigCoils sets this when the slave ID byte equals 83. When true, amp readings
        /// scale to 50 instead of 40, and composeControlRegisters writes a zero word in place of
        /// the display settings.
        /// </summary>
        public bool isSPS3000;
        /// <summary>
        /// parseConfigCoils reads this to relabel coils 13 and 18 as Wye voltage and a third
        /// vibration axis. It must be set before that call to take effect.
        /// </summary>
        public bool isPESP;
        public byte slaveID;
        public byte revision;
        public byte modbusAddress;
        public byte modbusBaud;
        public int holdingRegisterBase;
        public int oemHoldingRegisterBase;

        public byte packetTimeConfig;
        public byte packetTimeDecPt;
        public byte packetCountConfig;

        /// <summary>
        /// Holds a reference to the array passed to parseConfigCoils, so later changes to that
        /// array are visible here.
        /// </summary>
        public byte[] coilConfigRegs;

        // oem registers

        OEMLoud serialLoud;
        /// <summary>
        /// Unlike the public channel louds, parseOEMRegister decodes these and serialLoud into the
        /// SPSGauge's packet timestamp, packet count and serial number rather than into the
        /// GaugePoint.
        /// </summary>
        OEMLoud packetTimeLoud;
        OEMLoud packetCountLoud;

        public OEMLoud intakePressureLoud;
        public OEMLoud intakeTemperatureLoud;
        public OEMLoud dischargePressureLoud;
        public OEMLoud dischargeTemperatureLoud;
        public OEMLoud motorTemperatureLoud;
        public OEMLoud vibXLoud;
        public OEMLoud flowLoud;
        public OEMLoud conductivityLoud;
        public OEMLoud voltageLoud;
        public OEMLoud vibYLoud;
        public OEMLoud leakageCurrentLoud;
        public OEMLoud spareLoud;
        /// <summary>
        /// Stays null until parseConfigCoils gets a block longer than its 8-byte header.
        /// parseOEMRegister and composeConfigCoils both iterate this list, so they throw before
        /// then.
        /// </summary>
        public List<OEMLoud> channelLouds;

        // parameters for display
        public double motorTemp;
        public double flow;

        /// <summary>
        /// parseOEMRegister replaces this with a new GaugePoint on each call. Fields for channels
        /// missing from the block keep the GaugePoint's defaults.
        /// </summary>
        public GaugePoint lastCombinedPoint;

        // control registers

        public Double powerOnVolts;
        public Boolean modbusWatchDog;
        public Boolean SafeVoltage;
        public Boolean ctrlRegAutoA;
        public Boolean ctrlRegRCVPD;
        public Boolean ctrlRegAutoV;
        public Boolean ctrlRegAutoB;
        public Boolean ctrlRegRun;
        public int maxBaud;
        public int minBaud;
        public Double dcReg;
        public Double lineVoltTol;
        public Double noToolAmp;
        public Double lowAmp;
        public Double highAmp;
        public Double dcWarmTime;
        public Double powerOffTime;
        public Double ampsTimeOut;
        public Double voltsTimeOut;
        public Double ampStableTime;
        public Double syncBitsMeasure;
        public Double sigWaitTime;
        public Double sigMeasTime;
        public Double timer0StableCount;
        public Double syncWait;
        public int maxPacketErrors;
        public Boolean Backlight;
        public double ScrollTimer;
        public Boolean firmwareDisplay;
        public Boolean toolInfoDisplay;
        public Boolean MBInfoDisplay;
        public Boolean startImbalanceDisplay;
        public Boolean opSet;
        public Boolean sigLevels;
        public Boolean LVControl;
        public Boolean RTControl;
        // status registers

        public int flags;
        public int toolType;
        public Boolean analyzerOn;
        public Boolean dataPacket;
        public int dataFifo;
        public Boolean firmwareBoot;
        public Boolean dcdcConfigure;
        public Boolean lineVoltConfig;
        public Boolean statRegAutoA;
        public Boolean statRegRCVPD;
        public Boolean statRegAutoV;
        public Boolean statRegAutoB;
        public Boolean statRegRun;
        public Boolean toolType1;
        public Boolean toolType2;

        public int statusError;
        public double lineSet;
        public int voltageRefPos;
        public int voltageRefNeg;
        /// <summary>
        /// Stored as 24000 divided by the raw register, not as the raw value.
        /// </summary>
        public double baudSetting;
        public int elapsedTime;
        public int packetCount;

        public double signalLevelHigh;
        public double signalLevelLow;
        public double adcLineAmps;
        public double adcRefVolts;
        public double adcLineVolts;
        public double adcDCVolts;

        public double adcMinLineAmps;
        public double adcMinRefVolts;
        public double adcMinLineVolts;
        public double adcMinDCVolts;

        public double adcMaxLineAmps;
        public double adcMaxRefVolts;
        public double adcMaxLineVolts;
        public double adcMaxDCVolts;

        public double adcImbalanceVoltage;

        public int toolCinfigBytes;

        public bool parityOff;

        public int toolControlByte;
        /// <summary>
        /// parseToolControl creates this on first use. While it is null, the has* checks depend on
        /// channel lengths alone.
        /// </summary>
        public ESPConfig espHeader;

        public SPSSurface()
        {
            slaveID = revision = 0;
            isSPS3000 = false;
            // Run starts true, so calling composeControlRegisters or composeFlags before any parse
            // still sets the run bit.
            ctrlRegRun = true;
        }

        /// <summary>
        /// Returns true when either discharge loud has a nonzero length. That is overridden to
        /// false when an ESP header exists and its channel 3 is disabled. Before parseConfigCoils
        /// fills the louds, it returns false.
        /// </summary>
        public bool hasDischarge()
        {
            bool answer = false;
            if (dischargePressureLoud != null && dischargePressureLoud.len != 0)
                answer = true;
            if (dischargeTemperatureLoud != null && dischargeTemperatureLoud.len != 0)
                answer = true;
            if (espHeader != null && !espHeader.channels[3].enabled)
                answer = false;
            return answer;
        }

        /// <summary>
        /// Same pattern as hasDischarge, using the motor temperature loud and ESP channel 5.
        /// </summary>
        public bool hasMotorRTD()
        {
            bool answer = false;
            if (motorTemperatureLoud != null && motorTemperatureLoud.len != 0)
                answer = true;
            if (motorTemperatureLoud != null && motorTemperatureLoud.len != 0)
                answer = true;
            if (espHeader != null && !espHeader.channels[5].enabled)
                answer = false;
            return answer;
        }

        /// <summary>
        /// Either vibration axis with a nonzero length is enough. The ESP header forces false only
        /// when channels 6 and 10 are both disabled, so one enabled channel keeps the result true.
        /// </summary>
        public bool hasVibration()
        {
            bool answer = false;
            if (vibXLoud != null && vibXLoud.len != 0)
                answer = true;
            if (vibYLoud != null && vibYLoud.len != 0)
                answer = true;
            if (espHeader != null && !espHeader.channels[6].enabled && !espHeader.channels[10].enabled)
                answer = false;
            return answer;
        }

        /// <summary>
        /// Reads four single bytes, two 16-bit register bases, then one 16-bit descriptor for each
        /// of coils 4 to 18. Whether the descriptors are read depends on bytesLen, not on
        /// bytes.Length.
        /// </summary>
        public void parseConfigCoils(byte[] bytes, int bytesLen)
        {
            coilConfigRegs = bytes;
            BinaryReader reader = new BinaryReader(new MemoryStream(bytes, false));

            this.slaveID = reader.ReadByte();
            // Any slave ID other than 83 clears the flag, so a later call can switch the unit back
            // to the non-SPS3000 scaling.
            if (slaveID == System.Convert.ToByte(83))
            {
                this.isSPS3000 = true;
            }
            else
            {
                this.isSPS3000 = false;
            }
            this.revision = reader.ReadByte();
            this.modbusAddress = reader.ReadByte();
            this.modbusBaud = reader.ReadByte();
            this.holdingRegisterBase = Parser.readHighInt16(reader);
            this.oemHoldingRegisterBase = Parser.readHighInt16(reader);

            // The header takes 8 bytes. A bytesLen of 8 or less returns here, leaving any channel
            // louds and channelLouds from an earlier call unchanged.
            if (reader.BaseStream.Position >= bytesLen)
                return;

            // Each constructor call consumes the next 16-bit word, so these statements must stay
            // in coil order 4 through 18 to match the block.
            serialLoud = new OEMLoud(4, "Serial Number", OEMLoudType.SN, (UInt16)Parser.readHighInt16(reader), true);
            packetTimeLoud = new OEMLoud(5, "Packet Time", OEMLoudType.Time, (UInt16)Parser.readHighInt16(reader), true);
            packetCountLoud = new OEMLoud(6, "Packet Count", OEMLoudType.Count, (UInt16)Parser.readHighInt16(reader), true);
            intakePressureLoud = new OEMLoud(7, "Intake Pressure", OEMLoudType.Press, (UInt16)Parser.readHighInt16(reader), true);
            intakeTemperatureLoud = new OEMLoud(8, "Intake Temperature", OEMLoudType.Temp, (UInt16)Parser.readHighInt16(reader), true);
            dischargePressureLoud = new OEMLoud(9, "Discharge Pressure", OEMLoudType.Press, (UInt16)Parser.readHighInt16(reader), true);
            dischargeTemperatureLoud = new OEMLoud(10, "Chan 4 TBD", OEMLoudType.Temp, (UInt16)Parser.readHighInt16(reader), true);
            motorTemperatureLoud = new OEMLoud(11, "Motor Temperature", OEMLoudType.Temp, (UInt16)Parser.readHighInt16(reader), true);
            vibXLoud = new OEMLoud(12, "Vibration X", OEMLoudType.Vibe, (UInt16)Parser.readHighInt16(reader), true);
            // Only the labels and types of coils 13 and 18 depend on isPESP. Their positions in
            // the block are the same either way.
            if (isPESP)
            {
                flowLoud = new OEMLoud(13, "Wye", OEMLoudType.Volt, (UInt16)Parser.readHighInt16(reader), true);
            }
            else
            {
                flowLoud = new OEMLoud(13, "Chan 7 TBD", OEMLoudType.Flow, (UInt16)Parser.readHighInt16(reader), true);
            }
            conductivityLoud = new OEMLoud(14, "Conductivity (Water Cut)", OEMLoudType.Cond, (UInt16)Parser.readHighInt16(reader), true);
            voltageLoud = new OEMLoud(15, "Tool Voltage", OEMLoudType.Volt, (UInt16)Parser.readHighInt16(reader), true);
            vibYLoud = new OEMLoud(16, "Vibration Y", OEMLoudType.Vibe, (UInt16)Parser.readHighInt16(reader), true);
            leakageCurrentLoud = new OEMLoud(17, "Leakage Current", OEMLoudType.Amps, (UInt16)Parser.readHighInt16(reader), true);
            if (isPESP)
            {
                spareLoud = new OEMLoud(18, "Vibration Z", OEMLoudType.Vibe, (UInt16)Parser.readHighInt16(reader), true);
            }
            else
            {
                spareLoud = new OEMLoud(18, "Spare", OEMLoudType.Count, (UInt16)Parser.readHighInt16(reader), true);
            }
            // install in this order for sorting
            channelLouds = new List<OEMLoud>();
            channelLouds.Add(serialLoud);
            channelLouds.Add(packetTimeLoud);
            channelLouds.Add(packetCountLoud);
            channelLouds.Add(intakePressureLoud);
            channelLouds.Add(intakeTemperatureLoud);
            channelLouds.Add(dischargePressureLoud);
            channelLouds.Add(dischargeTemperatureLoud);
            channelLouds.Add(motorTemperatureLoud);
            channelLouds.Add(vibXLoud);
            channelLouds.Add(flowLoud);
            channelLouds.Add(conductivityLoud);
            channelLouds.Add(voltageLoud);
            channelLouds.Add(vibYLoud);
            channelLouds.Add(leakageCurrentLoud);
            channelLouds.Add(spareLoud);
            // List.Sort is not stable, so louds with equal order values may land in either
            // relative order. parseOEMRegister reads its data block in this sorted sequence.
            channelLouds.Sort(delegate (OEMLoud x, OEMLoud y ) { return x.order.CompareTo(y.order); });
        }

        /// <summary>
        /// Reads from the reader's current position. The first 16 bytes are flags, error, line set,
        /// reference nibbles, baud divisor and two 32-bit counters. Fourteen 16-bit ADC readings
        /// follow, 44 bytes in all.
        /// </summary>
        public void parseStatusRegisters(BinaryReader reader, int packsize = 0)
        {
            // startpos lets the padding loop at the end count consumed bytes. Because that loop
            // stops only on exact equality, a nonzero packsize must be at least 44.
            int startpos = (int)reader.BaseStream.Position;

            flags = (UInt16)Parser.readHighInt16(reader);
            // The flags value goes through BitConverter and back so parseFlags can decode it. On a
            // little-endian host, BinaryReader's little-endian ReadUInt16 recovers the same 16-bit
            // value.
            parseFlags(BitConverter.GetBytes(flags));
            statusError = Parser.readHighInt16(reader);
            lineSet = readVolts(reader.ReadByte());
            Byte val = reader.ReadByte();
            // One byte holds two 4-bit references. For example, 0x3A gives voltageRefPos 3 and
            // voltageRefNeg 10.
            voltageRefPos = (val & 0xf0) >> 4;
            voltageRefNeg = val & 0x0f;
            // A raw value of 240 gives 100. Because the division is done in double, a raw zero
            // produces infinity rather than an exception.
            baudSetting = 24000d / Parser.readHighInt16(reader);
            elapsedTime = Parser.readHighInt32(reader);
            packetCount = Parser.readHighInt32(reader);
            signalLevelLow = readAmp((UInt16)Parser.readHighInt16(reader));
            signalLevelHigh = readAmp((UInt16)Parser.readHighInt16(reader));
            adcLineAmps = readAmp((UInt16)Parser.readHighInt16(reader));
            adcRefVolts = readRefVolts((UInt16)Parser.readHighInt16(reader));
            adcLineVolts = readMinMaxVolts((UInt16)Parser.readHighInt16(reader));
            adcDCVolts = readMinMaxVolts((UInt16)Parser.readHighInt16(reader));

            // The minimum and maximum sets use the same three scalings, in the same order, as the
            // current readings above.
            adcMinLineAmps = readAmp((UInt16)Parser.readHighInt16(reader));
            adcMinRefVolts = readRefVolts((UInt16)Parser.readHighInt16(reader));
            adcMinLineVolts = readMinMaxVolts((UInt16)Parser.readHighInt16(reader));
            adcMinDCVolts = readMinMaxVolts((UInt16)Parser.readHighInt16(reader));

            adcMaxLineAmps = readAmp((UInt16)Parser.readHighInt16(reader));
            adcMaxRefVolts = readRefVolts((UInt16)Parser.readHighInt16(reader));
            adcMaxLineVolts = readMinMaxVolts((UInt16)Parser.readHighInt16(reader));
            adcMaxDCVolts = readMinMaxVolts((UInt16)Parser.readHighInt16(reader));

            // if its > 0 then we know it has a set packet size
            if (packsize > 0)
            {
                // pad the remaining bytes
                while (((int)reader.BaseStream.Position - startpos) != packsize)
                    reader.ReadByte();
            }
        }

        /// <summary>
        /// Maps a byte linearly onto 40 to 80. For example, 0 gives 40, 255 gives 80 and 128 gives
        /// about 60.08.
        /// </summary>
        public Double readVolts(uint val)
        {
            val = val & 0xff;
            return 40d + (40d * (val / 255.0d));
        }

        /// <summary>
        /// The inverse of readVolts, truncated. For example, 60 gives 127.5, stored as 127, and
        /// readVolts(127) returns about 59.92, so a round trip can drift down by one step.
        /// </summary>
        public uint setVolts(Double val)
        {
            return (uint)(255 * ((val - 40d) / 40.0d));
        }

        /// <summary>
        /// Returns 4096 when firmwareMajor parses to 5 or more, otherwise 1023. This divisor is
        /// used by every ADC conversion here.
        /// </summary>
        public int getADCResolution()
        {
            int retval = 1023;
            int iFirmwareMajor = 0;
            // A null or non-numeric firmwareMajor makes TryParse fail and leaves 0, so the 10-bit
            // values apply.
            Int32.TryParse(this.firmwareMajor, out iFirmwareMajor);
            if (iFirmwareMajor >= 5) { retval = 4096; }
            return retval;
        }

        /// <summary>
        /// The 10-bit mask 0x3ff, or the 12-bit mask 0xfff for firmware major 5 and up. It removes
        /// bits above the ADC width before scaling.
        /// </summary>
        public uint getADCBitMask()
        {
            uint retval = 0x3ff;
            int iFirmwareMajor = 0;
            Int32.TryParse(this.firmwareMajor, out iFirmwareMajor);
            if (iFirmwareMajor >= 5) { retval = 0xfff; }
            return retval;     
        }

        /// <summary>
        /// Scales masked counts to a 0–40 range, or 0–50 on an SPS3000. For example, 512 counts at
        /// 10 bits gives 40 × 512 / 1023, about 20.02.
        /// </summary>
        public Double readAmp(uint val)
        {
            Double max = 40d;
            val = val & getADCBitMask();
            if (isSPS3000) max = 50d;
            return max * (val / (double)getADCResolution());
        }

        /// <summary>
        /// The inverse of readAmp, truncated toward zero and not masked. For example, 20 at 10 bits
        /// gives 511.5, stored as 511.
        /// </summary>
        public uint setAmp(Double val)
        {
            Double max = 40d;
            if (isSPS3000) max = 50d;
            return (uint)(getADCResolution() * (val / max));
        }

        /// <summary>
        /// Same masking and resolution as readAmp, on a fixed 0–5 scale.
        /// </summary>
        public Double readRefVolts(uint val)
        {
            Double max = 5d;
            val = val & getADCBitMask();
            return max * (val / (double)getADCResolution());
        }

        /// <summary>
        /// Same masking and resolution as readAmp, on a fixed 0–100 scale, used for line and DC
        /// volts.
        /// </summary>
        public Double readMinMaxVolts(uint val)
        {
            Double max = 100d;
            val = val & getADCBitMask();
            return max * (val / (double)getADCResolution());
        }

        /// <summary>
        /// Divides by ten, so 25 becomes 2.5.
        /// </summary>
        public Double readTSec(int val)
        {
            return (val / 10d);
        }

        /// <summary>
        /// Reads a 32-byte block. Where two fields share a word, the field that
        /// composeControlRegisters puts in the high byte is read first.
        /// </summary>
        public void parseControlRegisters(BinaryReader reader)
        {
            this.powerOnVolts = this.readVolts(reader.ReadByte());
            // Bits 0x01 through 0x40 here are the same positions composeControlRegisters uses in
            // the low byte of its first word.
            byte flags = reader.ReadByte();
            this.modbusWatchDog = (flags & 0x40) > 0;
            this.SafeVoltage = (flags & 0x20) > 0;
            this.ctrlRegAutoA = (flags & 0x10) > 0;
            this.ctrlRegRCVPD = (flags & 0x08) > 0;
            this.ctrlRegAutoV = (flags & 0x04) > 0;
            this.ctrlRegAutoB = (flags & 0x02) > 0;
            this.ctrlRegRun = (flags & 0x01) > 0;
            // maxBaud comes before minBaud, the reverse of the field order in the class.
            this.maxBaud = reader.ReadByte();
            this.minBaud = reader.ReadByte();
            // Both values are in tenths, so a raw 123 gives 12.3.
            this.dcReg = (Parser.readHighInt16(reader) / 10.0d);
            this.lineVoltTol = (Parser.readHighInt16(reader) / 10.0d);
            this.noToolAmp = readAmp((UInt16)Parser.readHighInt16(reader));
            this.lowAmp = readAmp((UInt16)Parser.readHighInt16(reader));
            this.highAmp = readAmp((UInt16)Parser.readHighInt16(reader));
            // These single bytes are tenths, so 25 becomes 2.5.
            this.dcWarmTime = reader.ReadByte() / 10.0d;
            this.powerOffTime = reader.ReadByte() / 10.0d;
            this.ampsTimeOut = reader.ReadByte() / 10.0d;
            this.voltsTimeOut = reader.ReadByte() / 10.0d;
            this.ampStableTime = reader.ReadByte() / 10.0d;
            // Unlike its neighbours, this byte is stored as a raw count with no division.
            this.syncBitsMeasure = reader.ReadByte();
            this.sigWaitTime = reader.ReadByte() / 10.0d;
            this.sigMeasTime = reader.ReadByte() / 10.0d;
            this.timer0StableCount = Parser.readHighInt16(reader);
            this.syncWait = reader.ReadByte() / 10.0d;
            this.maxPacketErrors = reader.ReadByte();
            // Discards the word that composeControlRegisters always writes as zero.
            reader.ReadUInt16();
            // Bit 0x80 of this byte is the backlight flag, and its low nibble is the scroll timer
            // (0–15).
            flags = reader.ReadByte();
            this.Backlight = (flags & 0x80) > 0;
            this.ScrollTimer = (flags & 0x0f);
            // These eight flags are the low byte of the display word that composeControlRegisters
            // builds.
            flags = reader.ReadByte();
            this.firmwareDisplay = (flags & 0x80) > 0;
            this.toolInfoDisplay = (flags & 0x40) > 0;
            this.MBInfoDisplay = (flags & 0x20) > 0;
            this.startImbalanceDisplay = (flags & 0x10) > 0;
            this.opSet = (flags & 0x08) > 0;
            this.sigLevels = (flags & 0x04) > 0;
            this.LVControl = (flags & 0x02) > 0;
            this.RTControl = (flags & 0x01) > 0;
            // Discards the trailing zero word, bringing the block to 32 bytes.
            reader.ReadUInt16();
        }

        /// <summary>
        /// Decodes one OEM data block into a new GaugePoint plus the gauge's serial number,
        /// timestamp and packet count. It requires channelLouds from parseConfigCoils.
        /// </summary>
        public void parseOEMRegister(SPSGauge gauge, Byte [] bytes)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(bytes, false));
            GaugePoint gp = new GaugePoint();
            gp.dt = DateTime.Now;
            // Byte layout follows the sorted list. For example, an intake pressure with order 1
            // and length 4 takes the first four bytes, and an intake temperature with order 2 and
            // length 2 takes the next two.
            foreach (OEMLoud loud in channelLouds)
            {
                // Channels with order 0 or length 0 are absent from the block and consume no
                // bytes.
                if (loud.order == 0 || loud.len == 0) continue;
                double val;
                switch(loud.type)
                {
                    case OEMLoudType.SN:
                        // Reads using serialLoud's length, not the loop variable's; serialLoud is
                        // the only SN-typed loud created here.
                        gauge.serialNumber = readLoudInt(serialLoud, reader).ToString();
                        break;
                    case OEMLoudType.Time:
                        gauge.packetTimeStamp = readLoudDouble(packetTimeLoud, reader);
                        break;
                    case OEMLoudType.Count:
                        // Two louds can be Count-typed, so equality with packetCountLoud decides
                        // the destination. Any other Count loud reads with spareLoud's length into
                        // spare1.
                        if (loud.Equals(packetCountLoud))
                        {
                            gauge.packetCount = readLoudInt(packetCountLoud, reader);
                        }
                        else
                        {
                            gp.spare1 = readLoudInt(spareLoud, reader);
                        }
                        break;
                    case OEMLoudType.Press:
                        val = readLoudDouble(loud, reader);
                        if (loud.Equals(intakePressureLoud))
                        {
                            // The same decoded value goes into both the calculated and the
                            // frequency fields.
                            gp.CalculatedPressure = val;
                            gp.pressFreq = val;
                        }
                        else
                        {
                            gp.DischargeCalculatedPressure = val;
                            gp.dischPressFreq = val;
                        }
                        break;
                    case OEMLoudType.Temp:
                        val = readLoudDouble(loud, reader);
                        if (loud.Equals(intakeTemperatureLoud))
                        {
                            gp.CalculatedTemperature = val;
                            gp.tempFreq = val;
                        }
                        else if (loud.Equals(dischargeTemperatureLoud))
                        {
                            gp.DischargeCalculatedTemperature = val;
                            gp.dischTempFreq = val;
                        }
                        else
                        {
                            // Any Temp loud other than intake and discharge is treated as the
                            // motor channel. It is kept in motorTemp and copied to motorRTDOhms.
                            motorTemp = val;
                            gp.motorRTDOhms = motorTemp;
                        }
                        break;
                    case OEMLoudType.Vibe:
                        val = readLoudDouble(loud, reader);
                        if (loud.Equals(vibXLoud))
                        {
                            gp.vibeX = val;
                        }
                        else if (loud.Equals(vibYLoud))
                        {
                            gp.vibeY = val;
                        }
                        else
                        {
                            // Under PESP the spare channel is a Vibe type, so it lands in spare1,
                            // the same field the non-PESP Count branch fills.
                            gp.spare1 = val;
                        }
                        break;
                    case OEMLoudType.Flow:
                        // Flow is stored on this object only; the GaugePoint gets no flow value.
                        flow = readLoudDouble(loud, reader);
                        break;
                    case OEMLoudType.Cond:
                        gp.waterCut = readLoudDouble(loud, reader);
                        break;
                    case OEMLoudType.Amps:
                        gp.lineADC = readLoudDouble(loud, reader);
                        break;
                    case OEMLoudType.Volt:
                        // The Volt type covers both tool voltage and the PESP Wye channel, so the
                        // description text chooses the destination field.
                        if (!loud.descr.Equals("Wye"))
                            gp.lineVolt = readLoudDouble(loud, reader);
                        else
                            gp.Wye = readLoudDouble(loud, reader);
                        break;
                }
            }
            // Set only after the whole loop, so an exception partway through leaves the previous
            // point in place.
            lastCombinedPoint = gp;
        }

        /// <summary>
        /// Reads 32 bits when length exceeds 2, otherwise 16. It then divides by ten once per
        /// decimal. For example, raw 12345 with dec 2 becomes 123.45.
        /// </summary>
        public double readLoudDouble(OEMLoud loud, BinaryReader reader)
        {
            double retval = 0;
            if (loud.len > 2)
                retval = Parser.readHighInt32(reader);
            else
                retval = Parser.readHighInt16(reader);
            for (int loop = 0; loop < loud.dec; loop++) retval /= 10.0d;
            // Rounding to dec places removes binary error left by the repeated division.
            return Math.Round(retval, (int)loud.dec);
        }

        /// <summary>
        /// Splits the 16-bit status flags. The low byte holds seven run/auto/config bits plus
        /// firmwareBoot, and the high byte holds the FIFO nibble and four state bits.
        /// </summary>
        public void parseFlags(byte[] bytes)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(bytes, false));
            ushort val = reader.ReadUInt16();

            this.statRegRun = (val & 0x01) > 0;
            this.statRegAutoB = (val & 0x02) > 0;
            this.statRegAutoV = (val & 0x04) > 0;
            this.statRegRCVPD = (val & 0x08) > 0;
            this.statRegAutoA = (val & 0x10) > 0;
            this.lineVoltConfig = (val & 0x20) > 0;
            this.dcdcConfigure = (val & 0x40) > 0;
            this.firmwareBoot = (val & 0x80) > 0;
            // Bits 8–11 form a 0–15 count. For example, 0x0A00 gives 10.
            this.dataFifo = (val >> 8) & 0x0f;
            this.dataPacket = (val & 0x1000) > 0;
            this.toolType2 = (val & 0x2000) > 0;
            this.analyzerOn = (val & 0x4000) > 0;
            this.toolType1 = (val & 0x8000) > 0;
        }

        /// <summary>
        /// Builds espHeader on the first call. Later calls only update toolModule and can switch
        /// the tool type to PESP, never away from it.
        /// </summary>
        public void parseToolControl(Byte data)
        {
            Logger.writeItem("SPSSurface.parseToolControl", String.Format("Control Byte {0}.", data));
            if (this.espHeader == null)
            {
                ESPGauge eg = new ESPGauge();
                this.espHeader = new ESPConfig(eg);
                this.toolControlByte = data;       
                // && binds tighter than ||, so 6, 7 and any value of 9 or more select PESP, while
                // 8 and values below 6 do not.
                if (data >= 6 && data <= 7 || data >= 9)
                    this.espHeader.toolType = ESPConfig.gtPESP;
                // When the data does not select PESP, toolType keeps whatever the new ESPConfig
                // starts with before setDefaults applies it.
                this.espHeader.toolModule = data;

                this.espHeader.setDefaults(this.espHeader.toolType);
                Logger.writeItem("SPSSurface.parseToolControl", String.Format("Allocated ESPHeader  ToolModule {0}  ToolType {1}.", data, this.espHeader.toolType));
            }
            else
            {
                Logger.writeItem("SPSSurface.parseToolControl", String.Format("Tool Type {0}.", this.espHeader.toolType));
                // toolControlByte is assigned only on the first call, so later control bytes
                // update toolModule but not toolControlByte.
                this.espHeader.toolModule = data;
                if (data >= 6 && data <= 7 || data >= 9)
                {
                    // Defaults are reapplied only on the transition into PESP, so repeated PESP
                    // bytes keep any settings made since.
                    if (this.espHeader.toolType != ESPConfig.gtPESP)
                    {
                        this.espHeader.toolType = ESPConfig.gtPESP;
                        this.espHeader.setDefaults(this.espHeader.toolType);
                    }
                }
            }
        }

        /// <summary>
        /// Same 16- or 32-bit choice as readLoudDouble, but with no decimal scaling.
        /// </summary>
        public int readLoudInt(OEMLoud loud, BinaryReader reader)
        {
            int retval = 0;
            if (loud.len > 2) retval = Parser.readHighInt32(reader);
            else retval = Parser.readHighInt16(reader);
            return retval;
        }

        /// <summary>
        /// Builds the configuration block that parseConfigCoils reads: an 8-byte header, then one
        /// word per channel for coils 4 to 18, 38 bytes when every coil is present.
        /// </summary>
        public byte[] composeConfigCoils()
        {
            MemoryStream mem = new MemoryStream(1000);
            BinaryWriter writer = new BinaryWriter(mem);

            UInt16 configShort = 0;
            // slaveID goes in the high byte and revision in the low, the order parseConfigCoils
            // reads them. The next word pairs modbusAddress high with modbusBaud low.
            configShort |= this.revision;
            configShort |= (UInt16)(this.slaveID << 8);
            Writers.writeHigh16(writer, configShort);

            configShort = 0;
            configShort |= this.modbusBaud;
            configShort |= (UInt16)(this.modbusAddress << 8);
            Writers.writeHigh16(writer, configShort);

            configShort = 0;
            configShort |= (UInt16)this.holdingRegisterBase;
            Writers.writeHigh16(writer, configShort);

            configShort = 0;
            configShort |= (UInt16)this.oemHoldingRegisterBase;
            Writers.writeHigh16(writer, configShort);

            // Emits words in coil-number order regardless of how channelLouds was sorted. A loud
            // whose coil falls outside 4–18 is not written.
            for (int i = 0; i < 15; i++)
            {
                foreach (OEMLoud loud in this.channelLouds)
                {
                    if ((i + 4) == loud.coilNumber)
                    {
                        configShort = 0;
                        configShort = createUshort(configShort, loud);
                        Writers.writeHigh16(writer, configShort);
                    }
                }
            }

            byte[] retval = mem.ToArray();
            writer.Close();
            return retval;
        }

        /// <summary>
        /// This creates a ushort from the configs inside OemLoud when given an OemLoud object
        /// </summary>
        public ushort createUshort(ushort cs, OEMLoud l)
        {
            // Packs dec into bits 0–3, units into bits 4–7, order into bits 8–12 and length into
            // bits 13–15. For example, order 3, length 2, dec 1 and units 0 gives 0x4301. Values
            // wider than their field spill into the next one.
            switch (l.type)
            {
                case MELDARA.Gauge.OEMLoudType.SN:
                    cs |= (UInt16)(l.order << 8);
                    cs |= (UInt16)(l.len << 13);
                    break;
                case MELDARA.Gauge.OEMLoudType.Time:
                    cs |= (UInt16)l.dec;
                    cs |= (UInt16)(l.order << 8);
                    cs |= (UInt16)(l.len << 13);
                    break;
                case MELDARA.Gauge.OEMLoudType.Count:
                    cs |= (UInt16)(l.order << 8);
                    cs |= (UInt16)(l.len << 13);
                    break;
                case MELDARA.Gauge.OEMLoudType.Vibe:
                case MELDARA.Gauge.OEMLoudType.Temp:
                case MELDARA.Gauge.OEMLoudType.Volt:
                case MELDARA.Gauge.OEMLoudType.Amps:
                case MELDARA.Gauge.OEMLoudType.Flow:
                case MELDARA.Gauge.OEMLoudType.Cond:
                case MELDARA.Gauge.OEMLoudType.Press:
                    // A measurement channel with order or length zero is written as 0, while SN,
                    // Time and Count always keep their order and length.
                    if (l.order != 0 && l.len != 0)
                    {
                        cs |= (UInt16)(l.units << 4);
                        cs |= (UInt16)(l.order << 8);
                        cs |= (UInt16)(l.len << 13);
                        cs |= (UInt16)l.dec;
                    }
                    break;
            }
            return cs;
        }

        /// <summary>
        /// Takes the third character as the major number and the two characters after the first dot
        /// as the minor. Substring throws for strings too short, and with no dot the minor comes
        /// from the first two characters.
        /// </summary>
        public void parseFirmwareRevision()
        {
            this.firmwareMajor = this.firmwareRev.Substring(2, 1);
            this.firmwareMinor = this.firmwareRev.Substring(this.firmwareRev.IndexOf(".") + 1, 2);
        }

        /// <summary>
        /// Builds the 32-byte control block in the word order parseControlRegisters reads.
        /// </summary>
        public byte[] composeControlRegisters()
        {
            MemoryStream mem = new MemoryStream(1000);
            BinaryWriter writer = new BinaryWriter(mem);

            UInt16 bitfield = 0;
            bitfield |= (ushort)(this.ctrlRegRun ? 0x01 : 0);
            bitfield |= (ushort)(this.ctrlRegAutoB ? 0x02 : 0);
            bitfield |= (ushort)(this.ctrlRegAutoV ? 0x04 : 0);
            bitfield |= (ushort)(this.ctrlRegRCVPD ? 0x08 : 0);
            bitfield |= (ushort)(this.ctrlRegAutoA ? 0x10 : 0);
            bitfield |= (ushort)(this.SafeVoltage ? 0x20 : 0);
            bitfield |= (ushort)(this.modbusWatchDog ? 0x40 : 0);
            // powerOnVolts is converted back to its 0–255 byte and placed in the high byte, with
            // the seven flags in the low byte.
            bitfield |= (ushort)((this.setVolts(this.powerOnVolts) & 0xff) << 8);
            Writers.writeHigh16(writer, bitfield);

            bitfield = 0;
            bitfield |= (UInt16)(this.minBaud);
            bitfield |= (ushort)((this.maxBaud & 0xff) << 8);
            Writers.writeHigh16(writer, bitfield);

            bitfield = 0;
            // Tenths are truncated, so 12.34 is stored as 123.
            bitfield |= (UInt16)(this.dcReg * 10d);
            Writers.writeHigh16(writer, bitfield);

            bitfield = 0;
            bitfield |= (UInt16)(this.lineVoltTol * 10d);
            Writers.writeHigh16(writer, bitfield);

            bitfield = 0;
            bitfield |= (ushort)setAmp(this.noToolAmp);
            Writers.writeHigh16(writer, bitfield);

            bitfield = 0;
            bitfield |= (ushort)setAmp(this.lowAmp);
            Writers.writeHigh16(writer, bitfield);

            bitfield = 0;
            bitfield |= (ushort)setAmp(this.highAmp);
            Writers.writeHigh16(writer, bitfield);

            bitfield = 0;
            bitfield |= (UInt16)(this.powerOffTime * 10d);
            bitfield |= (ushort)(((uint)(this.dcWarmTime * 10d) & 0xff) << 8);
            Writers.writeHigh16(writer, bitfield);

            bitfield = 0;
            bitfield |= (UInt16)(this.voltsTimeOut * 10d);
            bitfield |= (ushort)(((uint)(this.ampsTimeOut * 10d) & 0xff) << 8);
            Writers.writeHigh16(writer, bitfield);

            bitfield = 0;
            bitfield |= (UInt16)this.syncBitsMeasure;
            bitfield |= (ushort)(((uint)(this.ampStableTime * 10) & 0xff) << 8);
            Writers.writeHigh16(writer, bitfield);

            bitfield = 0;
            bitfield |= (UInt16)(this.sigMeasTime * 10d);
            bitfield |= (ushort)(((uint)(this.sigWaitTime * 10) & 0xff) << 8);
            Writers.writeHigh16(writer, bitfield);

            bitfield = 0;
            bitfield |= (UInt16)this.timer0StableCount;
            Writers.writeHigh16(writer, bitfield);

            bitfield = 0;
            bitfield |= (UInt16)this.maxPacketErrors;
            bitfield |= (ushort)(((uint)(this.syncWait * 10) & 0xff) << 8);
            Writers.writeHigh16(writer, bitfield);

            // A reserved zero word, matching the word parseControlRegisters skips.
            bitfield = 0;
            Writers.writeHigh16(writer, bitfield);

            // An SPS3000 gets a zero word here, so its backlight, scroll timer and display flags
            // are never written.
            if (this.isSPS3000 == false)
            {
                bitfield = 0;
                bitfield |= (ushort)(this.RTControl ? 0x01 : 0);
                bitfield |= (ushort)(this.LVControl ? 0x02 : 0);
                bitfield |= (ushort)(this.sigLevels ? 0x04 : 0);
                bitfield |= (ushort)(this.opSet ? 0x08 : 0);
                bitfield |= (ushort)(this.startImbalanceDisplay ? 0x10 : 0);
                bitfield |= (ushort)(this.MBInfoDisplay ? 0x20 : 0);
                bitfield |= (ushort)(this.toolInfoDisplay ? 0x40 : 0);
                bitfield |= (ushort)(this.firmwareDisplay ? 0x80 : 0);
                bitfield |= (ushort)(((uint)(this.ScrollTimer) & 0x0f) << 8);
                bitfield |= (ushort)(this.Backlight ? 0x8000 : 0);
                Writers.writeHigh16(writer, bitfield);
            }
            else
            {
                bitfield = 0;
                Writers.writeHigh16(writer, bitfield);
            }

            // The trailing zero word completes the 16 words.
            bitfield = 0;
            Writers.writeHigh16(writer, bitfield);

            byte[] retval = mem.ToArray();
            writer.Close();
            return retval;
        }

        /// <summary>
        /// Writes the flags as two bytes into data, which must hold at least two. The high-byte
        /// bits match parseFlags' high byte. The low byte draws its run and auto bits from the
        /// control-register fields rather than the statReg ones.
        /// </summary>
        public void composeFlags(byte[] data)
        {
            Byte highByte = 0;
            highByte |= (Byte)(this.dataFifo & 0x0f);
            highByte |= (Byte)(this.dataPacket ? 0x10 : 0);
            highByte |= (Byte)(this.toolType2 ? 0x20 : 0);
            highByte |= (Byte)(this.analyzerOn ? 0x40 : 0);
            highByte |= (Byte)(this.toolType1 ? 0x80 : 0);
            Byte lowByte = 0;
            lowByte |= (Byte)(this.ctrlRegRun ? 0x01 : 0);
            lowByte |= (Byte)(this.ctrlRegAutoB ? 0x02 : 0);
            lowByte |= (Byte)(this.ctrlRegAutoV ? 0x04 : 0);
            lowByte |= (Byte)(this.ctrlRegRCVPD ? 0x08 : 0);
            lowByte |= (Byte)(this.ctrlRegAutoA ? 0x10 : 0);
            lowByte |= (Byte)(this.lineVoltConfig ? 0x20 : 0);
            lowByte |= (Byte)(this.dcdcConfigure ? 0x40 : 0);
            lowByte |= (Byte)(this.firmwareBoot ? 0x80 : 0);
            // data[0] receives the high byte and data[1] the low byte.
            data[0] = highByte;
            data[1] = lowByte;
        }
    }
}
