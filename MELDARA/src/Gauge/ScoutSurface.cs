using System;
using MELDARA.Common;
using System.IO;
using System.Collections.Generic;

namespace MELDARA.Gauge
{
    /// <summary>
    /// Summary description for ScoutSurface.
    /// Handles reading/writing the Scout mapfile which is sent the device to configure it and tell
    /// it what the surface it is on is made of. The mapfiles also give it the calibration info
    /// that it needs to operate. This is important since the Scout stores nothing between
    /// readings, and relies on the host to supply it with surface material type (Almag, Austinite,
    /// Non-magnetic), along with steel thickness and other calibration parameters.
    /// </summary>
    public class ScoutSurface
    {
        #region Map File definitions
        public string dataFile;
        public byte revision;                   // Surface file revision
        public byte toolRevision;
        public String model;
        public List<ScoutDataHeader> headers;
        public bool is2200;
        public byte configBlockRevisions;
        #endregion
        #region Map File CodeDefinitions
        public String errors;
        public const int maxDevices = 4;                /* Maximum number of Scouts connected to one PC */
        public const int MaxMBHostChans = 20;
        public const int MaxRelayAlarmEvents = 6;

        #region Scout Revision Codes

        public const int Scout3000_FirmwareRev10 = 0x0A;
        public const int Scout3000_FirmwareRev11 = 0x0B;
        public const int Scout3000_FirmwareRev12 = 0x0C;
        public const int Scout3000_FirmwareRev13 = 0x0D;
        public const int Scout3000_FirmwareRev21 = 0x15;
        public const int Scout3000_FirmwareRev22 = 0x16;
        public const int Scout3000_FirmwareRev30 = 0x1E;
        public const int Scout3000_FirmwareRev31 = 0x1F;

        #endregion


        #region Data File Codes

        private const int Scout3000_BlockSize = 1024;                       //Size of block saved in SPS
        private const int Scout3000_PktEnd = 0;                            //The packet is the end of the record
        private const int Scout3000_ESP1800_HdrPkt = 1;                    //The packet is a header
        private const int Scout3000_ESP2000_HdrPkt = 2;                   //The packet is a header
        private const int Scout3000_ESP1800_DataPkt = 3;                   //The packet is data
        private const int Scout3000_ESP2000_DataPkt = 4;                   //The packet is data (ESP 2000 data pkt is same. Included for clarity
        private const int Scout3000_SPS_StatusPkt = 5;                    //The packet is a Status pkt
        private const int Scout3000_Streaming_HdrPkt = 6;                //The packet is a Header for streaming data
        private const int Scout3000_Streaming_DataPkt = 7;                //The packet is streaming data
        #endregion
        #endregion
        public ScoutControlStruct ctrl;
        public GaugePoint lastReading;
        public byte Revision = 0;
        public byte MapType = 0;
        public byte ModbusAddress = 0;
        public byte BaudRate = 0;
        public  bool read(String filename)
        {
            dataFile = filename;
            // The header list is replaced on every read, so headers from an earlier file are
            // dropped even if this read fails.
            headers = new List<ScoutDataHeader>();
            int version = 0;
            bool valid = true;
            errors = "";
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    BinaryReader br = new BinaryReader(fs);
                    readFromBinaryReader(ref version, ref valid, br);
                }
            }      
            catch (Exception ex)
            {
                // Any failure, including a short file that ends inside the control block, is
                // reported through errors and a false return rather than thrown.
                errors = String.Format("Error reading file  '{0}'", ex.Message);
                valid = false;
            }
            return valid;
        }

        public bool readBytes(byte[] tDataBytes, int ver)
        {
            bool valid = false;
            using (MemoryStream ms = new MemoryStream(tDataBytes))
            {
                valid = readStream(ms, ver);
            }

            return valid;
        }

        private bool readStream(MemoryStream ms, int ver)
        {
            headers = new List<ScoutDataHeader>();
            // The caller's version is only a starting value; readFromBinaryReader overwrites it
            // for revision 16, 'S' and revisions 6 or below.
            int version = ver;          // version 2 = Scout-3000
            bool valid = true;
            errors = "";
            try
            {
                BinaryReader br = new BinaryReader(ms);
                readFromBinaryReader(ref version, ref valid, br);
            }
            catch (Exception ex)
            {
                errors = String.Format("Error reading file  '{0}'", ex.Message);
                valid = false;
            }
            return valid;

        }

        private void readFromBinaryReader(ref int version, ref bool valid, BinaryReader reader)
        {
            revision = reader.ReadByte();
            //  revision =   6 and 16 deviate from leeb, newer style
            //          currently implement these idenitfiers in revision field
            if (revision > 6)
            {
                if (revision == 16)
                {
                    model = "Scout-3000";
                    version = 2;
                }
                else if (revision == 'S')
                {
                    version = 1;
                    model = "Scout-2200";
                    is2200 = true;
                }

                // Only the Scout-3000 path (version 2) stores tool and config-block revision bytes
                // after the revision byte; for 'S' or any other value above 6,
                // configBlockRevisions keeps whatever it held before this read.
                if (version > 1)
                {
                    toolRevision = reader.ReadByte();
                    configBlockRevisions = reader.ReadByte();
                }
            }
            else
            {
                // Revisions 0 to 6 carry no revision prefix: the first byte already belongs to the
                // control block, so the stream is rewound and the block is parsed with the Rev13
                // layout.
                reader.BaseStream.Seek(0, SeekOrigin.Begin);
                configBlockRevisions = Scout3000_FirmwareRev13;
                version = configBlockRevisions;
            }
            ctrl.read(reader, configBlockRevisions);
            // Seek to first data block
            reader.BaseStream.Seek(Scout3000_BlockSize, SeekOrigin.Begin);
            byte currPacketType = 0;
            ScoutDataHeader hdr = null;
            bool done = false;
            do
            {   // The mapfile is broken up into blocks, all of which start with a 'packet'. The packet
                // defines the contents of it. We cycle though packets, and process them as we find them.
                if (reader.BaseStream.Position >= reader.BaseStream.Length)
                    done = true;
                else
                {
                    // A zero packet type is skipped as a single byte and the loop goes on, so zero
                    // padding at the end of a block is stepped over until the stream ends.
                    currPacketType = reader.ReadByte();
                    if (currPacketType != Scout3000_PktEnd)
                    {
                        // Every non-end packet carries a header ID as its second byte; data
                        // packets use it to find the header they belong to.
                        byte headerID = reader.ReadByte();
                        switch (currPacketType)
                        {
                            case Scout3000_Streaming_HdrPkt:
                            case Scout3000_ESP1800_HdrPkt:
                            case Scout3000_ESP2000_HdrPkt:
                                //If we get a new header packet, parse it, and add to the list. Then we use it to parse subsequent data packets
                                hdr = new ScoutDataHeader();
                                hdr.read(reader, currPacketType, headerID);
                                hdr.dataStart = hdr.startDate;  // swag
                                // Each header takes the elapsed time and dataStart of the header
                                // added just before it, so headers must be added in file order for
                                // these chains to hold.
                                if (headers.Count > 0)
                                {
                                    hdr.prevHeaderElapsedTime = headers[headers.Count - 1].elapsedTime;
                                    hdr.dataStart = headers[headers.Count - 1].dataStart; // swag
                                }

                                // Headers are kept even when no data packets follow them.
                                headers.Add(hdr);
                                break;
                            default:
                                //If you get a data packet make sure you have the right header, if not, look for it
                                if (hdr == null || hdr.headerID != headerID)
                                {
                                    for (int i = 0; i < headers.Count; i++)
                                    {
                                        if (headers[i].headerID == headerID)
                                        {
                                            hdr = headers[i];
                                            break;
                                        }
                                    }
                                }
                                //Now if a valid header is found, we read the packet, and let hdr parse it to join the packet with the header
                                if (hdr != null && hdr.headerID == headerID && !hdr.readDataPacket(reader, currPacketType))
                                {
                                    Logger.writeItem("ScoutData.read", "Unknown Data Packet " + currPacketType + " at location " + reader.BaseStream.Position.ToString("X"));
                                    valid = false;
                                    // Returning here leaves the headers read so far in the list,
                                    // with valid set to false.
                                    return;
                                }

                                break; 
                        }    
                    }
                }

            } while (!done);
        }

        public bool write(String filename)
        {
            dataFile = filename;
            bool valid = true;
            errors = "";
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    BinaryWriter bw = new BinaryWriter(fs);
                    writeToBinaryWriter(bw);
                }
            }
            catch (Exception ex)
            {
                errors = String.Format("Error reading file  '{0}'", ex.Message);
                valid = false;
            }
            return valid;
        }

        public byte[] writeBytes(byte[] tDataBytres, int ver)
        {
            byte[] bytes = null;
            // The stream wraps the caller's array with a fixed size, so writing the 1024-byte
            // block needs tDataBytres to be at least that long or the write fails.
            using (MemoryStream ms = new MemoryStream(tDataBytres))
            {
                if (writeStream(ms, ver))
                {
                    // ToArray returns the whole wrapped buffer, so the result is as long as the
                    // array passed in.
                    bytes = ms.ToArray();
                }
            }
            return bytes;
        }

        private bool writeStream(MemoryStream ms, int ver)
        {
            bool valid = true;
            BinaryWriter bw = new BinaryWriter(ms);
            writeToBinaryWriter(bw);
            return valid;
        }

        private void writeToBinaryWriter(BinaryWriter writer)
        {
            // The first block is zero-filled before the control block is written over it, so the
            // file is always at least one full block long and the unused tail reads back as zeros.
            writer.BaseStream.Seek(0, SeekOrigin.Begin);
            byte[] b = new byte[Scout3000_BlockSize];
            writer.Write(b);
            // write sps block.
            writer.BaseStream.Seek(0, SeekOrigin.Begin);
            ctrl.write(writer, configBlockRevisions);
            // Closing the writer also closes the underlying stream; ToArray in writeBytes still
            // works on a closed MemoryStream.
            writer.Close();
        }

        public void parseModbusConfig(byte[] data)
        {
            // Exactly four bytes are read in order: revision, map type, Modbus address and baud
            // rate; a shorter array throws EndOfStreamException.
            MemoryStream ms = new MemoryStream(data, false);
            BinaryReader br = new BinaryReader(ms);
            Revision = br.ReadByte();
            MapType = br.ReadByte();
            ModbusAddress = br.ReadByte();
            BaudRate = br.ReadByte();
        }

        public void composeModbusConfig(BinaryWriter bw)
        {
            // Only Revision and MapType are packed into the 16-bit word; ModbusAddress and
            // BaudRate are not written here.
            Writers.writeHigh16(bw, createHigh16(Revision, MapType));
        }

        public int createHigh16(int high, int low)
        {
            // Each argument is masked to its low byte, e.g. high 0x1A3 and low 0x45 give 0xA345.
            return ((high << 8) & 0xFF00) | ((low) & 0xFF);
        }
    }
}
