/*
 * Decodes a data logger's Modbus register images into its timing, temperature, voltage and relay
 * fields and into per-board (FSKSurface) and per-channel (FSKChannel) objects. parseCoilReg copies
 * each coil-register block into a 2040-byte image and decodes it by its starting register. Block 0
 * gives the start time and word order, block 200 the board/channel map and board setup, and blocks
 * from 500 up each board's live status and enabled channels. Blocks 0 and 200 must precede the
 * 500+ blocks and parseHoldingReg(), since word order, boards and enabled channels come from them.
 * Holding-register blocks are only stored until parseHoldingReg() decodes every enabled channel.
 */
using System;
using MELDARA.Common;
using System.Collections.Generic;

namespace MELDARA.Gauge
{
    public class DLGauge : BaseGauge
    {
        public string reportID;

        /// <summary>
        /// Byte images of the register space, two bytes per register, high byte first.
        /// </summary>
        public byte[] coilRegs;
        public byte[] holdingRegs;

        public byte modbusWordOrder;
        public List<FSKSurface> boards;
        public int boardCount;

        /// <summary>
        /// Per packed board index: how many channels it has and which channel addresses they use.
        /// </summary>
        public byte[] channelCounts = new byte[5];
        public byte[,] boardChannels = new byte[5,8];

        public int channelCount;

        public double relayTemp;
        public double onboardTemp;
        public double mailSupplyVoltage;
        public double analogInputVoltage;
        public double analogInputCurrent;
        public double analogInputVoltage2;
        public double analogInputCurrent2;
        public double analogInputVoltage3;
        public double analogInputCurrent3;
        public double analogOutputCurrent1;
        public double analogOutputCurrent2;

        public DateTime started;
        public bool relay1Status;
        public int relayTripTime1Seconds;
        public bool relay2Status;
        public int relayTripTime2Seconds;

        /// <summary>
        /// Reads register reg big-endian and divides by mult; bytes 0x01, 0x2C give 300, and with
        /// mult 10 that is 30.0.
        /// </summary>
        public double readCoilReg16(int reg, double mult=1.0)
        {
            int idx = reg * 2;
            return ((coilRegs[idx++] * 256 + coilRegs[idx]) / mult);
        }

        /// <summary>
        /// Big-endian 16-bit read at a byte offset; bytes 0x12, 0x34 give 4660.
        /// </summary>
        public int readMBUInt16(byte[] data,int offset)
        {
            return (data[offset++] * 256 + data[offset]);
        }

        /// <summary>
        /// Assembles four bytes according to modbusWordOrder. BA is plain big-endian, while any
        /// other value takes the second word as high. Bytes 00 01 00 02 give 65538 under BA and
        /// 131073 otherwise. Int arithmetic makes a top byte of 0x80 or more negative.
        /// </summary>
        public int readMBUInt32(byte[] data, int offset)
        {
            int v1 = data[offset];
            int v2 = data[offset+1];
            int v3 = data[offset+2];
            int v4 = data[offset+3];
            if (modbusWordOrder == (byte)GaugeModbusOrder.BA)
            {
                v1 <<=24;
                v2 <<= 16;
                v3 <<= 8;
            }
            else
            {
                v1 <<= 8;
                v3 <<=24;
                v4 <<= 16;
            }
            return v1 + v2 + v3 + v4;
        }


        public double readCoilReg32(int reg,double mult=1.0)
        {
            return readMBUInt32(coilRegs,reg*2)/mult;
        }

        /// <summary>
        /// Copies a block starting at register reg into the coil image, creating it on first use,
        /// and decodes according to which block arrived.
        /// </summary>
        public void parseCoilReg(int reg, byte[] data)
        {
            if (coilRegs == null)
            {
                coilRegs = new byte[2040];
            }
            Array.Copy(data, 0, coilRegs, reg * 2, data.Length);
            if (reg == 0)
            {
                // Bytes 6–11 hold year offset from 2000, month, day, hour, minute and second; byte
                // 12 sets the word order used by every later 32-bit read.
                int year = coilRegs[6] +2000;
                int month = coilRegs[7];
                int day = coilRegs[8];
                int hour = coilRegs[9];
                int minute = coilRegs[10];
                int sec = coilRegs[11];
                modbusWordOrder = coilRegs[12];
                this.started = DateTime.MinValue;
                try
                {
                    // A zero month or day leaves started at MinValue, as does an invalid date,
                    // which the DateTime constructor rejects by throwing.
                    if ((month != 0) && (day != 0))
                        started = new DateTime(year, month, day, hour, minute, sec);
                }
                catch (Exception)
                {
                    started = DateTime.MinValue;
                }

            }
            if (reg == 200)
            {
                int pos = 450;
                int totalBoards = 0;
                // Bytes 450–489 hold 5 groups of 8 channel addresses. Groups with no non-zero
                // address are skipped, so boards are packed: if group 2 is empty and group 3 has
                // channels, group 3 becomes board index 1.
                for (int i = 0; i < 5; i++)
                {
                    byte channels = 0;
                    for (int j = 0; j < 8; j++)
                    {
                        if (coilRegs[pos] > 0)
                        {
                            channels++;
                            boardChannels[totalBoards,j] = coilRegs[pos];
                        }
                        pos++;
                    }
                    if (channels > 0)
                    {
                        channelCounts[totalBoards] = channels;
                        totalBoards++;
                    }
                }
                boardCount = totalBoards;
                if (boardCount>0)
                {
                    if (boards == null)
                        boards = new List<FSKSurface>(boardCount);
                    boards.Clear();
                    for (int i=0;i<boardCount;i++)
                    {
                        
                        // Each board's settings sit 10 registers apart from register 50; board 1
                        // starts at byte 120.
                        pos = (50+i*10)*2;
                        FSKSurface board = new FSKSurface();
                        board.staticGaugeUnavailableData = readMBUInt16(coilRegs, pos);
                        board.staticChannelUnavailableData = readMBUInt16(coilRegs, pos + 2);
                        board.droppedGaugeData = readMBUInt16(coilRegs, pos + 4);
                        board.wordOrder = coilRegs[pos + 6];
                        board.negativeHandling = coilRegs[pos + 7];
                        board.tempDecPl = coilRegs[pos + 8];
                        board.tempUnits = coilRegs[pos + 9];
                        board.pressDecPl = coilRegs[pos + 10];
                        board.pressUnits = coilRegs[pos + 11];
                        board.vibDecPl = coilRegs[pos + 12];
                        board.vibUnits = coilRegs[pos + 13];
                        // Decimal-place counts become scale factors: 2 gives 0.01.
                        board.tempMult = Math.Pow(10, -board.tempDecPl);
                        board.pressMult = Math.Pow(10, -board.pressDecPl);
                        board.vibMult = Math.Pow(10, -board.vibDecPl);
                        boards.Add(board);
                    }
                }

                // Registers 205–206 are scaled by 10 and 207–215 by 1000.
                this.onboardTemp = readCoilReg16(205, 10);
                this.relayTemp = readCoilReg16(206, 10);
                this.mailSupplyVoltage = readCoilReg16(207, 1000);
                this.analogInputVoltage = readCoilReg16(208, 1000);
                this.analogInputCurrent = readCoilReg16(209, 1000);
                this.analogInputVoltage2 = readCoilReg16(210, 1000);
                this.analogInputCurrent2 = readCoilReg16(211, 1000);
                this.analogInputVoltage3 = readCoilReg16(212, 1000);
                this.analogInputCurrent3 = readCoilReg16(213, 1000);
                this.analogOutputCurrent1 = readCoilReg16(214, 1000);
                this.analogOutputCurrent2 = readCoilReg16(215, 1000);
                // Relay flags are single bytes; trip times are 32-bit values at registers 217 and
                // 220.
                this.relay1Status = (coilRegs[433] > 0);
                this.relayTripTime1Seconds = (int)this.readCoilReg32(200 + 17);
                this.relay2Status = (coilRegs[439] > 0);
                this.relayTripTime2Seconds = (int)this.readCoilReg32(200 + 20);

            }
            // Each board has a 100-register status block from register 500, so block 600 maps to
            // board 1. boards must already exist from block 200.
            if (reg >= 500)
            {
                int boardIdx = (reg - 500) / 100;
                int pos = reg * 2;
                // channelCount is recounted for this board only.
                channelCount = 0;
                if (boardIdx < boards.Count)
                {
                    FSKSurface board = boards[boardIdx];
                    board.controlWord = readMBUInt16(coilRegs, pos);
                    board.comVoltSetting = readMBUInt16(coilRegs, pos + 2) / 1000.0;
                    board.sigTarget = readMBUInt16(coilRegs, pos + 4) / 1000.0;
                    board.globalRate = readMBUInt16(coilRegs, pos + 6);
                    board.regStatus = readMBUInt16(coilRegs, pos + 8);
                    board.elapsedTime = readMBUInt32(coilRegs, pos + 10);
                    board.gaugePacketCount = readMBUInt32(coilRegs, pos + 14);
                    board.ADCLinemA = readMBUInt16(coilRegs, pos + 18) / 1000.0;
                    board.ADCMinLinemA = readMBUInt16(coilRegs, pos + 20) / 1000.0;
                    board.ADCMaxLinemA = readMBUInt16(coilRegs, pos + 22) / 1000.0;
                    if (board.ramChannels == null)
                    {
                        board.ramChannels = new List<FSKChannel>();
                    }
                    if (board.ramChannels.Count == 0)
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            FSKChannel channel = new FSKChannel();
                            board.ramChannels.Add(channel);
                        }
                    }
                    // Channel addresses sit at bytes pos+30..37. A channel is enabled only if its
                    // address is in 32–48 and also appears in the board's map from block 200.
                    for (int i = 0; i < 8; i++)
                    {
                        board.ramChannels[i].addr = coilRegs[pos + 30 + i];
                        if ((board.ramChannels[i].addr >= 32) && (board.ramChannels[i].addr <= 48))
                        {
                            for (int j = 0; j < 8; j++)
                            {
                                if (boardChannels[boardIdx, j] == board.ramChannels[i].addr)
                                {
                                    board.ramChannels[i].enabled = true;
                                    channelCount++;
                                    break;
                                }
                            }
                        }
                    }
                    // The cast keeps only the low byte of the 16-bit value.
                    board.mbScanningAddr =(byte)readMBUInt16(coilRegs, pos+38);//scanning mod bus addrsss
                }
                
            }
        }

        /// <summary>
        /// Only stores the bytes; decoding happens in parseHoldingReg() once every block is in. The
        /// image is 12000 bytes, or 6000 registers.
        /// </summary>
        public void parseHoldingReg(int reg, byte[] data)
        {
            if (holdingRegs == null)
            {
                holdingRegs = new byte[12000];
            }
            Array.Copy(data, 0, holdingRegs, reg * 2, data.Length);
        }

        /// <summary>
        /// Decodes every enabled channel of each board from the stored holding image, which must
        /// already be filled.
        /// </summary>
        public void parseHoldingReg()
        {
            for (int boardIdx = 0; boardIdx < boardCount; boardIdx++)
            {
                int regAdd = 1000 + boardIdx * 1000;
                foreach (FSKChannel channel in boards[boardIdx].ramChannels)
                {
                    if (channel.enabled)
                    {
                        // Each board's area starts at register 1000 + 1000 × board and gives each
                        // channel 27 registers by address minus 32; board 0, address 33 is
                        // register 1027, byte 2054.
                        int idxReg = (regAdd + (channel.addr - 32) * 27) * 2;
                        channel.toolType = holdingRegs[idxReg];
                        channel.toolRev = holdingRegs[idxReg + 1];
                        // The serial is the 32-bit number in decimal, followed by up to two suffix
                        // characters taken from non-zero bytes.
                        channel.serial = this.readMBUInt32(holdingRegs, idxReg + 2).ToString();
                        if (holdingRegs[idxReg + 6] != 0)
                            channel.serial += ((char)holdingRegs[idxReg + 6]).ToString();
                        if (holdingRegs[idxReg + 7] != 0)
                            channel.serial += ((char)holdingRegs[idxReg + 7]).ToString();
                        channel.packetCount = this.readMBUInt32(holdingRegs, idxReg + 8);
                        channel.errorCount = this.readMBUInt32(holdingRegs, idxReg + 12);
                        channel.lowSignal = holdingRegs[idxReg + 16];
                        channel.hiSignal = holdingRegs[idxReg + 17];
                        // The raw 32-bit value is divided by 36000, so 72000 gives 2.0.
                        channel.gtime = this.readMBUInt32(holdingRegs, idxReg + 18) / 36000.0;

                        // Floats are read in the logger's word order and scaled by the board's
                        // decimal-place multiplier.
                        channel.press = Parser.readAltSingle(modbusWordOrder, holdingRegs, idxReg + 22, 4) * boards[boardIdx].pressMult;
                        channel.temp = Parser.readAltSingle(modbusWordOrder, holdingRegs, idxReg + 26, 4) * boards[boardIdx].tempMult;
                        channel.xvib = Parser.readAltSingle(modbusWordOrder, holdingRegs, idxReg + 30, 4) * boards[boardIdx].vibMult;
                        channel.yvib = Parser.readAltSingle(modbusWordOrder, holdingRegs, idxReg + 34, 4) * boards[boardIdx].vibMult;
                    }
                }
            }
        }
    }
}
