/*
 * Reads a record from a BinaryReader into public fields, one section per call, with field widths
 * fixed by the file type given to the constructor. A caller constructs it, then calls read once
 * for each section selector it needs. Each read starts at the reader's current position, so the
 * stream must already sit at that section.
 */
using System;
using System.IO;
using MELDARA.Common;


namespace MELDARA.Gauge
{
    public class MemDataU
    {
        public byte format;
        public byte toolType;
        public byte revision;
        public byte dataFileType;
        public byte origToolType;
        public byte origRevision;
        public double startTime;
        public byte [] dummy;
        public String gaugeSN;
        public String softRev;
        public double et;
        public double prFreq;
        public double teFreq;
        public double press;
        public double temp;
        public double formatType;

        int dummySize;
        int gaugeSNSize;

        /// <summary>
        /// Only fileType 20 sets the widths. For any other value both stay 0, so the padding read
        /// returns an empty array and both string reads are given a width of 0.
        /// </summary>
        public MemDataU(byte fileType)
        {
            dataFileType = fileType;

            if (fileType == 20)
            {
                dummySize = 10;
                gaugeSNSize = 23;
            }
        }


        /// <summary>
        /// Section 0 consumes 5 bytes, a double and the padding, which is 23 bytes in all for file
        /// type 20, and it overwrites dataFileType. Sections 1 and 2 use the same string width.
        /// Section 3 consumes three doubles, 24 bytes. Any other selector reads nothing and leaves
        /// the stream where it was.
        /// </summary>
        public void read(BinaryReader reader, byte byteFormat)
        {
            switch (byteFormat)
            {
                case 0:
                    {
                        toolType = reader.ReadByte();
                        revision = reader.ReadByte();
                        dataFileType = reader.ReadByte();
                        origToolType = reader.ReadByte();
                        origRevision = reader.ReadByte();
                        startTime = reader.ReadDouble();
                        dummy = reader.ReadBytes(dummySize);
                        break;
                    }
                case 1:
                    {
                        gaugeSN = Parser.readCString(reader, gaugeSNSize);
                        break;
                    }
                case 2:
                    {
                        softRev = Parser.readCString(reader, gaugeSNSize);
                        break;
                    }
                case 3:
                    {
                        et = reader.ReadDouble();
                        press = reader.ReadDouble();
                        temp = reader.ReadDouble();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

    }
}
