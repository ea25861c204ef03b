/*
 * Holds a memory-gauge well-test procedure: a table of intervals, each with a duration and a
 * sample rate, from which per-interval sample counts and the totals are derived. Intervals come in
 * from binary tool images (two layouts, chosen by a PMR flag), from binary or EMS memory files, or
 * from the CalData database, and leave as a binary image from createImage or as rows written by
 * updateDB. The time, sampleRate and sampleCounts arrays are shared by every reader and writer and
 * must be allocated by createDefaults, clearDetails, readDetails or one of the readers before
 * addDetail, recalculate, readFromPMR, calcBatteryUsage or createImage touch them. Units differ by
 * source: the tool and binary-file readers leave values in seconds, while readFromEMSMemFile
 * divides them into hours.
 */
namespace MELDARA.Gauge
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    using MELDARA.Common;

    public class MemWellTestProc
    {
        public const int TMemRev0_IntegraQMRMaxIntervals = 20;

        public const int TMemRev0_IntegraQMRMaxDataSets = 696279;

        public const int TMemRev0_IntegraQMRIIMaxDataSets = 1310699;

        /// <summary>
        /// Equals the 170-byte capacity and padding target that createImage uses for its non-PMR
        /// image.
        /// </summary>
        public const Int32 IntegraQMR_Rev0_WellTestProcLength = 170;

        public const double SecPerHour = 3600;

        public const double MinPerHour = 60;

        /// <summary>
        /// Duration of each interval, indexed in step with sampleRate and sampleCounts.
        /// </summary>
        public double[] time;

        /// <summary>
        /// Seconds between samples in each interval; zero marks an interval that records nothing,
        /// and its count is then 0.
        /// </summary>
        public double[] sampleRate;

        public string procName;

        public bool multiTestMode;

        public bool backupDataMode;

        public double totalTime;

        /// <summary>
        /// Samples per interval, derived from time and sampleRate by whichever reader or
        /// recalculation last ran.
        /// </summary>
        public int[] sampleCounts;

        public byte lastInterval;

        public byte dataRecordedFlag;

        public byte restartAddress;

        public int totalSamples;

        public byte mode;

        /// <summary>
        /// Set only by getProgramDateTime, from the date bytes of a tool image.
        /// </summary>
        private DateTime programDate;

        /// <summary>
        /// Filled with 100 three-byte values by readFromTool when readRestarts is set; null
        /// otherwise.
        /// </summary>
        public long[] restarts;

        /// <summary>
        /// Second duration table of a non-PMR tool image; readFromTool compares its first entry
        /// with the duration derived for interval 0.
        /// </summary>
        public double[] intervalTime;

        /// <summary>
        /// Becomes true when readFromTool rewrote interval 0 from intervalTime.
        /// </summary>
        public bool adjDataPoints;

        /// <summary>
        /// Created on first use by calcBatteryUsage.
        /// </summary>
        public CurrentReq currentReq;

        public double firmWareRev;

        /// <summary>
        /// A value of zero or less makes updateDB insert a new row instead of updating one.
        /// </summary>
        public int wellTestProcID;

        public int gaugeRunID;

        public int gaugeID;

        public DateTime loaded;

        public static string dbName = "CalData";

        public MemWellTestProc()
        {
            procName = ""; 
        }

        public void setFirmWareRev(double rev)
        {
            this.firmWareRev = rev;
        }

        public void setFirmWareRev(string rev)
        {
            if (rev != null)
            {
                // double.Parse follows the current culture and throws on malformed text; a null
                // string leaves the previous value in place.
                this.firmWareRev = double.Parse(rev);
            }
        }

        public void createDefaults(int test)
        {
            this.createDefaults(test, 15);
        }

        /// <summary>
        /// Allocates fresh 20-slot arrays and fills a preset pattern for test 1 or 2; any other
        /// test number keeps only the name, with every slot zero. Counts are not computed here, so
        /// recalculate or updateDB must run before the totals mean anything. For example, test 1
        /// with type 15 gives interval 0 as 3600 s sampled every 10 s and interval 1 as 717456 s
        /// sampled every 1 s.
        /// </summary>
        public void createDefaults(int test, int type)
        {
            this.procName = $"Test #{test}";
            this.time = new double[20];
            this.sampleRate = new double[20];
            this.sampleCounts = new int[20];
            if (test == 1)
            {
                this.time[0] = 3600.0;
                this.sampleRate[0] = 10.0;
                if (type == 15)
                {
                    this.time[1] = 717456.0;
                    this.sampleRate[1] = 1.0;
                }
                else
                {
                    for (int i = 1; i <= 11; i++)
                    {
                        // 918000 s is 255 hours, the largest hour value that a single byte can
                        // hold in the three-byte time fields.
                        this.time[i] = 918000.0;
                        this.sampleRate[i] = 15.0;
                    }
                }
            }
            
            if (test == 2)
            {
                this.time[0] = 3600.0;
                this.sampleRate[0] = 30.0;
                if (type == 15)
                {
                    for (int j = 1; j <= 11; j++)
                    {
                        this.time[j] = 918000.0;
                        this.sampleRate[j] = 15.0;
                    }

                    this.time[12] = 667440.0;
                    this.sampleRate[12] = 15.0;
                }
                else
                {
                    // Fills every remaining slot, so all 20 intervals are in use for this preset.
                    for (int k = 1; k <= 19; k++)
                    {
                        this.time[k] = 65535.0;
                        this.sampleRate[k] = 15.0;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the three arrays with new 20-slot zeroed arrays, which also discards any longer
        /// arrays a file reader allocated, and resets both totals.
        /// </summary>
        public void clearDetails()
        {
            this.time = new double[20];
            this.sampleRate = new double[20];
            this.sampleCounts = new int[20];
            for (int i = 0; i < 20; i++)
            {
                this.time[i] = 0.0;
                this.sampleRate[0] = 0.0;
                this.sampleCounts[0] = 0;
            }

            this.totalSamples = 0;
            this.totalTime = 0.0;
        }

        public void createBlank()
        {
            this.procName = "12345";
            this.clearDetails();
        }

        /// <summary>
        /// Adds to the running totals instead of recomputing them, so each index must be added once
        /// after the totals were reset; readDetails relies on clearDetails for that reset. A rate
        /// of zero gives a count of zero, and the index must be inside the current arrays.
        /// </summary>
        public void addDetail(int index, double duration, double rate)
        {
            this.time[index] = duration;
            this.sampleRate[index] = rate;
            this.sampleCounts[index] = this.sampleRate[index] != 0.0 ? Convert.ToInt32(this.time[index] / this.sampleRate[index] + 0.5) : 0;
            this.totalTime += this.time[index];
            this.totalSamples += this.sampleCounts[index];
        }

        /// <summary>
        /// Rebuilds every count and both totals from time and sampleRate over the full array
        /// length. Intervals with zero time count zero; any interval with a nonzero time needs a
        /// nonzero rate, or the infinite quotient makes Convert.ToInt32 throw.
        /// </summary>
        public void recalculate()
        {
            this.totalTime = 0.0;
            this.totalSamples = 0;
            for (int i = 0; i < this.time.Length; i++)
            {
                if (this.time[i] != 0.0)
                {
                    this.sampleCounts[i] = Convert.ToInt32(this.time[i] / this.sampleRate[i] + 0.5);
                    this.totalTime += this.time[i];
                    this.totalSamples += this.sampleCounts[i];
                }
                else
                {
                    this.sampleCounts[i] = 0;
                }
            }
        }

        /// <summary>
        /// Reads six bytes in the order month, day, year since 2000, hour, minute, second. A zero
        /// month or day becomes 1. A month of 255 marks an unset date and resets everything but the
        /// year. If the values still do not form a valid date, the date falls back to year 2255.
        /// </summary>
        private void getProgramDateTime(System.IO.BinaryReader reader)
        {
            int month = reader.ReadByte();
            if (month == 0)
            {
                month = 1;
            }

            int day = reader.ReadByte();
            // A byte gives years 2000 to 2255, so the 2255 fallback below is the largest year this
            // field can encode.
            int year = reader.ReadByte() + 2000;
            int hour = reader.ReadByte();
            int minute = reader.ReadByte();
            int second = reader.ReadByte();
            if (day == 0)
            {
                day = 1;
            }

            if (month == 255)
            {
                month = 1;
                day = 1;
                hour = 0;
                minute = 0;
                second = 0;
            }

            try
            {
                this.programDate = new DateTime(year, month, day, hour, minute, second);
            }
            catch (Exception)
            {
                month = 1;
                day = 1;
                hour = 0;
                minute = 0;
                second = 0;
                year = 2255;
                this.programDate = new DateTime(year, month, day, hour, minute, second);
            }
        }

        /// <summary>
        /// Formats seconds as H:MM:SS with unpadded hours, dropping fractions of a second; the
        /// 0.00005 nudges keep floating-point error from pushing a value just under a boundary. For
        /// example, -3725.4 gives 1 hour, a remainder of 125.4, then 2 minutes and 5 seconds, so
        /// the result is "-1:02:05".
        /// </summary>
        public string getETStr(double time)
        {
            double absTime = Math.Abs(time);
            bool negative = false;
            int hours;
            int minutes;
            int seconds;
            if (time < 0.0)
            {
                negative = true;
            }

            hours = (int)(absTime / 3600.0 + 0.00005);
            double remainder = absTime - (double)hours * 3600.0;
            minutes = (int)(remainder / 60.0 + 0.00005);
            seconds = (int)(remainder - (double)minutes * 60.0 + 0.00005);
            string str = $"{hours}:{minutes:D2}:{seconds:D2}";
            if (negative)
            {
                str = "-" + str;
            }

            return str;
        }

        /// <summary>
        /// Reads hours, minutes and seconds as one byte each; the largest result is 255*3600 +
        /// 255*60 + 255 = 933555 s.
        /// </summary>
        private double getWellTestTime(System.IO.BinaryReader reader)
        {
            byte hours = reader.ReadByte();
            byte minutes = reader.ReadByte();
            byte seconds = reader.ReadByte();
            return (double)hours * 3600.0 + (double)minutes * 60.0 + (double)seconds;
        }

        /// <summary>
        /// Same as getWellTestTime plus a fourth byte of tenths; for example, bytes 0, 0, 1, 5 give
        /// 1.5 s.
        /// </summary>
        private double getWellTestTimeTenths(System.IO.BinaryReader reader)
        {
            byte hours = reader.ReadByte();
            byte minutes = reader.ReadByte();
            byte seconds = reader.ReadByte();
            byte tenths = reader.ReadByte();
            return (double)hours * 3600.0 + (double)minutes * 60.0 + (double)seconds + (double)tenths / 10.0;
        }

        /// <summary>
        /// Reads a 24-bit big-endian value; for example, bytes 0x01, 0x02, 0x03 give 65536 + 512 +
        /// 3 = 66051.
        /// </summary>
        private long getRestart(System.IO.BinaryReader reader)
        {
            byte high = reader.ReadByte();
            byte mid = reader.ReadByte();
            byte low = reader.ReadByte();
            return (long)((ulong)high * 65536UL + (ulong)mid * 256UL + (ulong)low);
        }

        /// <summary>
        /// Writes the low 16 bits of v big-endian and drops any higher bits; for example, 70000
        /// (0x11170) is written as 0x11, 0x70.
        /// </summary>
        public void writeHigh16(System.IO.BinaryWriter writer, int v)
        {
            int high = v & 65280;
            int low = v & 255;
            high = high >> 8;
            writer.Write((byte)(high & 255));
            writer.Write((byte)(low & 255));
        }
        
        public void writeWellTestTime(System.IO.BinaryWriter writer, double wellTime)
        {
            this.writeWellTestTime(writer, wellTime, false);
        }

        public void writeWellTestTimeTenths(System.IO.BinaryWriter writer, double wellTime)
        {
            this.writeWellTestTime(writer, wellTime, true);
        }

        /// <summary>
        /// Inverse of getWellTestTime and getWellTestTimeTenths. The 0.1 added before flooring
        /// makes a value within a tenth below a whole second, such as 3599.95, write as that second
        /// (1:00:00). The byte casts keep only the low 8 bits, so hours above 255 do not survive a
        /// round trip.
        /// </summary>
        public void writeWellTestTime(System.IO.BinaryWriter writer, double wellTime, bool tenths)
        {
            int hours;
            int minutes;
            int seconds;
            int tenthByte;
            int whole = (int)Math.Floor(wellTime + 0.1);
            hours = whole / 3600;
            minutes = (whole - (hours * 3600)) / 60;
            seconds = whole - (hours * 3600) - (minutes * 60);
            writer.Write((byte)hours);
            writer.Write((byte)minutes);
            writer.Write((byte)seconds);
            if (tenths)
            {
                // Tenths come from what remains after the whole seconds; for 1.5 s this is 0.5*10
                // + 0.01, which truncates to 5.
                tenthByte = (int)((wellTime - (hours * 3600) - (minutes * 60) - seconds) * 10 + 0.01);
                if (tenthByte < 0)
                {
                    tenthByte = 0;
                }

                writer.Write((byte)tenthByte);
            }
        }

        /// <summary>
        /// Builds the tool image from the current arrays, stamped with the current local time. The
        /// PMR layout is a mode byte (64 for multi-test, 128 for backup), a zero byte, six date
        /// bytes, then 20 records of three time bytes, four rate bytes with tenths and three count
        /// bytes, which readFromPMR reads back. The non-PMR layout is three 0xFF bytes, a
        /// multi-test byte, 20 two-byte counts, 20 three-byte rates, six date bytes and 20
        /// three-byte durations, matching what readFromTool reads on that path.
        /// </summary>
        public byte[] createImage(bool isPMR)
        {
            DateTime now = DateTime.Now;
            System.IO.MemoryStream stream = new System.IO.MemoryStream(170);
            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
            int num = 0;
            if (isPMR)
            {
                if (this.multiTestMode)
                {
                    num += 64;
                }

                if (this.backupDataMode)
                {
                    num += 128;
                }

                writer.Write((byte)(num & 255));
                writer.Write((byte)0);
                writer.Write((byte)now.Month);
                writer.Write((byte)now.Day);
                writer.Write((byte)(now.Year - 2000));
                writer.Write((byte)now.Hour);
                writer.Write((byte)now.Minute);
                writer.Write((byte)now.Second);
                for (int i = 0; i < 20; i++)
                {
                    this.writeWellTestTime(writer, this.time[i]);
                    this.writeWellTestTimeTenths(writer, this.sampleRate[i]);
                    int num3 = this.sampleCounts[i];
                    if (i == 0)
                    {
                        // The count stored for interval 0 is one more than sampleCounts[0].
                        num3++;
                    }

                    // Splits the count into three big-endian bytes, so any bits above 24 are lost;
                    // num is reused here and no longer holds the mode flags.
                    num = (int)((num3 & 16711680) >> 16);
                    byte value = (byte)((num3 & 65280) >> 8);
                    byte num5 = (byte)(num3 & 255);
                    writer.Write((byte)num);
                    writer.Write(value);
                    writer.Write(num5);
                }
            }
            else
            {
                writer.Write((byte)255);
                writer.Write((byte)255);
                writer.Write((byte)255);
                if (this.multiTestMode)
                {
                    // Multi-test mode is written as 0 and single-test as 255, the reverse sense of
                    // a set flag.
                    writer.Write((byte)0);
                }
                else
                {
                    writer.Write((byte)255);
                }

                for (int j = 0; j < 20; j++)
                {
                    this.writeHigh16(writer, this.sampleCounts[j]);
                }

                for (int k = 0; k < 20; k++)
                {
                    this.writeWellTestTime(writer, this.sampleRate[k]);
                }

                writer.Write((byte)now.Month);
                writer.Write((byte)now.Day);
                writer.Write((byte)(now.Year - 2000));
                writer.Write((byte)now.Hour);
                writer.Write((byte)now.Minute);
                writer.Write((byte)now.Second);
                for (int m = 0; m < 20; m++)
                {
                    this.writeWellTestTime(writer, this.time[m]);
                }

                while (writer.BaseStream.Length < 170L)
                {
                    writer.Write((byte)255);
                }
            }

            return stream.ToArray();
        }

        /// <summary>
        /// Expects arrays of at least 20 slots to be allocated already, as readFromTool does before
        /// calling. The byte skipped after the mode and the three count bytes skipped per record
        /// are not read into any field, so counts are recomputed from time and rate in tenths of a
        /// second: for example, 3600 s at 10.0 s gives 36000 / 100 = 360, and 60 s at 0.5 s gives
        /// 600 / 5 = 120. totalTime is not updated here.
        /// </summary>
        public void readFromPMR(System.IO.BinaryReader reader)
        {
            this.totalSamples = 0;
            this.mode = reader.ReadByte();
            this.multiTestMode = (this.mode & 64) > 0;
            this.backupDataMode = (this.mode & 128) > 0;
            reader.ReadByte();
            getProgramDateTime(reader);
            double num = 0.0;
            for (int i = 0; i < 20; i++)
            {
                this.time[i] = this.getWellTestTime(reader);
                this.sampleRate[i] = this.getWellTestTimeTenths(reader);
                if (this.sampleRate[i] != 0.0)
                {
                    num = Math.Floor((this.time[i] * 10.0) + 0.005) / Math.Floor((this.sampleRate[i] * 10.0) + 0.005);
                    this.sampleCounts[i] = (int)num;
                    this.totalSamples += this.sampleCounts[i];
                }
                else
                {
                    this.sampleCounts[i] = 0;
                }

                reader.ReadByte();
                reader.ReadByte();
                reader.ReadByte();
            }
        }

        /// <summary>
        /// Starts from fresh 20-slot arrays and a zero totalTime, then reads either the PMR layout
        /// or the non-PMR layout that createImage writes. Neither branch adds to totalTime, so it
        /// stays 0 until recalculate runs.
        /// </summary>
        public void readFromTool(System.IO.BinaryReader reader, bool pmrFlag, bool readRestarts)
        {
            this.totalTime = 0.0;
            this.time = new double[20];
            this.sampleRate = new double[20];
            this.sampleCounts = new int[20];
            long position = reader.BaseStream.Position;
            if (pmrFlag)
            {
                this.readFromPMR(reader);
            }
            else
            {
                // These first three bytes are positions where createImage writes 255; the fourth
                // is the mode byte.
                this.lastInterval = reader.ReadByte();
                this.dataRecordedFlag = reader.ReadByte();
                this.restartAddress = reader.ReadByte();
                this.totalSamples = 0;
                this.mode = reader.ReadByte();
                for (int j = 0; j < 20; j++)
                {
                    byte num3 = reader.ReadByte();
                    byte num4 = reader.ReadByte();
                    this.sampleCounts[j] = (num3 * 256) + num4;
                }

                for (int k = 0; k < 20; k++)
                {
                    this.sampleRate[k] = this.getWellTestTime(reader);
                    // In this layout the duration is not read directly but derived as rate times
                    // count.
                    this.time[k] = this.sampleRate[k] * this.sampleCounts[k];
                    if (this.sampleRate[k] != 0.0)
                    {
                        // Each interval adds floor(time + 0.1) / whole rate to totalSamples,
                        // capped at 65535; for example, a 15 s rate with count 100 gives 1500 s
                        // and adds 100.
                        int num5 = (int)(this.sampleRate[k] + 0.1);
                        double num6 = Math.Floor(this.time[k] + 0.1) / num5;
                        if (num6 < 65535.0)
                        {
                            this.totalSamples += (int)num6;
                        }
                        else
                        {
                            this.totalSamples += 65535;
                        }
                    }
                }

                adjDataPoints = false;
                getProgramDateTime(reader);
                intervalTime = new double[20];
                for (int l = 0; l < 20; l++)
                {
                    intervalTime[l] = getWellTestTime(reader);
                }

                // When the stored duration of interval 0 differs from rate times count, the stored
                // one wins and the count is rebuilt from it. For example, a 10 s rate with count
                // 360 derives 3600 s; a stored 3625 s becomes time[0] = 3625 and count (int)(362.5
                // + 0.1) = 362, with totalSamples corrected by the difference.
                if (intervalTime[0] != time[0])
                {
                    adjDataPoints = true;
                    totalSamples -= sampleCounts[0];
                    time[0] = intervalTime[0];
                    sampleCounts[0] = (int)(time[0] / sampleRate[0] + 0.1);
                    totalSamples += sampleCounts[0];
                }

                if (readRestarts)
                {
                    // Restart entries follow the duration table: 100 entries of three bytes, 300
                    // bytes in all.
                    int num7 = 100;
                    restarts = new long[num7];
                    for (int j = 0; j < num7; j++)
                    {
                        restarts[j] = getRestart(reader);
                    }
                }

                procName = "Tool";
                position = reader.BaseStream.Position;
            }
        }

        public void readFromFile(System.IO.BinaryReader reader, bool isPMR)
        {
            // Uses the default of 20 intervals and expects the test-mode flags after the name.
            readFromFile(reader, isPMR, 20);
        }

        /// <summary>
        /// Each record is 12 bytes: a 4-byte big-endian end value, a 2-byte big-endian rate and 6
        /// ignored bytes. A record whose end value is all ones stops the loop, leaving the
        /// remaining slots zero. Durations are the difference from the previous end value when it
        /// is larger, otherwise the value itself, and both duration and rate are divided by
        /// SecPerHour into hours. For example, end values 3600 then 7200 with rate 10 give two
        /// 1-hour intervals with a count of 36000 / 100 = 360 each.
        /// </summary>
        public void readFromEMSMemFile(System.IO.BinaryReader reader, int maxIntervals)
        {
            totalTime = 0;
            time = new double[maxIntervals];
            sampleRate = new double[maxIntervals];
            sampleCounts = new int[maxIntervals];
            long num3;
            long num4;
            long num5 = 0;
            for (int i = 0; i < maxIntervals; i++)
            {
                num3 = reader.ReadByte() << 0x18;
                num3 += reader.ReadByte() << 0x10;
                num3 += reader.ReadByte() << 8;
                num3 += reader.ReadByte();
                num4 = reader.ReadByte() << 8;
                num4 += reader.ReadByte();
                // The mask compares only the low 32 bits, which all-0xFF bytes fill after the
                // shifted sum is widened to long.
                if ((num3 & 0x0ffffffffL) == 0xffffffffL)
                {
                    break;
                }

                if (num3 > num5)
                {
                    time[i] = ((num3 - num5) / SecPerHour);
                }
                else
                {
                    time[i] = (num3 / SecPerHour);
                }

                sampleRate[i] = (num4 / SecPerHour);
                num5 = num3;
                if (sampleRate[i] != 0.0)
                {
                    // Counts are taken in tenths of a second, so the hour values are converted
                    // back to seconds first.
                    sampleCounts[i] = (int)(Math.Floor((time[i] * SecPerHour * 10.0) + 0.005) / Math.Floor((sampleRate[i] * SecPerHour * 10.0) + 0.005));
                }
                else
                {
                    sampleCounts[i] = 0;
                }

                totalTime += time[i];
                reader.BaseStream.Seek(6, System.IO.SeekOrigin.Current);
            }
        }

        public void readFromFile(System.IO.BinaryReader reader, bool isPMR, int maxIntervals)
        {
            // Passes hasTestMode as true, so the two test-mode flags are expected after the name.
            readFromFile(reader, isPMR, true, maxIntervals);
        }

        /// <summary>
        /// Reads a pair of doubles per interval, then the name and, when hasTestMode is set, the
        /// two test-mode flags. Non-PMR values are stored in hours and scaled to seconds, with the
        /// count found by integer division of rounded seconds: for example, 1.0 h at 15/3600 h
        /// becomes 3600 s at 15 s, giving 240. PMR values are used as stored, and their counts are
        /// found in tenths of a second.
        /// </summary>
        public void readFromFile(System.IO.BinaryReader reader, bool isPMR, bool hasTestMode, int maxIntervals)
        {
            totalTime = 0;
            time = new double[maxIntervals];
            sampleRate = new double[maxIntervals];
            sampleCounts = new int[maxIntervals];
            int num6;
            for (int i = 0; i < maxIntervals; i++)
            {
                time[i] = reader.ReadDouble();
                sampleRate[i] = reader.ReadDouble();
                if (!isPMR)
                {
                    time[i] = time[i] * SecPerHour;
                    sampleRate[i] = sampleRate[i] * SecPerHour;
                    int num2 = (int)(sampleRate[i] + 0.1);
                    if (num2 == 0)
                    {
                        sampleCounts[i] = 0;
                    }
                    else
                    {
                        int num3 = (int)(time[i] + 0.1);
                        sampleCounts[i] = num3 / num2;
                    }
                }
                else if (sampleRate[i] != 0.0)
                {
                    num6 = (int)(Math.Floor((time[i] * 10.0) + 0.005) / Math.Floor((sampleRate[i] * 10.0) + 0.005));
                    sampleCounts[i] = num6;
                }
                else
                {
                    sampleCounts[i] = 0;
                }

                totalTime += time[i];
            }

            procName = MELDARA.Common.Parser.readShortString(reader);
            if (hasTestMode)
            {
                multiTestMode = reader.ReadBoolean();
                backupDataMode = reader.ReadBoolean();
            }
        }

        /// <summary>
        /// Sums, over the first 20 intervals, CurrentReq's figure for the given temperature and
        /// each rate, multiplied by that interval's sample count. When pmrFlag is set nothing is
        /// added, so the result is 0.
        /// </summary>
        public double calcBatteryUsage(double temp, bool pmrFlag)
        {
            double num = 0.0;
            if (currentReq == null)
            {
                currentReq = new CurrentReq();
            }

            for (int i = 0; i < 20; i++)
            {
                if (!pmrFlag)
                {
                    num += currentReq.calcBatteryUsage(temp, sampleRate[i], 0) * sampleCounts[i];
                }
            }

            return num;
        }

        /// <summary>
        /// Returns the fixed code 2.
        /// </summary>
        public int getWTPError()
        {
            return 2;
        }
        
        public bool checkTotalSamples()
        {
            bool flag = true;
            this.getWTPError();
            return flag;
        }

        /// <summary>
        /// Resets the identity and the header fields only; the interval arrays keep their values.
        /// With wellTestProcID at 0, the next updateDB inserts a new row.
        /// </summary>
        public void clear()
        {
            this.wellTestProcID = 0;
            this.procName = "";
            this.totalSamples = 0;
            this.totalTime = 0;
            this.gaugeRunID = 0;
            this.gaugeID = 0;
            this.loaded = DateTime.MinValue;
        }

        /// <summary>
        /// Runs recalculate first so that the stored totals match the arrays. A new procedure
        /// inserts the header row and then the detail rows under the key that insert obtained. An
        /// existing one updates its header, deletes its old detail rows and inserts all 20 again.
        /// </summary>
        public bool updateDB()
        {
            this.recalculate();
            bool flag = false;
            if (this.wellTestProcID <= 0)
            {
                flag = this.insert();
                if (flag)
                {
                    flag = this.insertDetails();
                }
            }
            else
            {
                flag = this.update();
                if (flag)
                {
                    flag = this.deleteDetails();
                    flag = this.insertDetails();
                }
            }

            return flag;
        }

        /// <summary>
        /// clearDetails resets the arrays to 20 slots and both totals to zero, so that addDetail
        /// can rebuild counts and totals from the rows, which are read in seq order. More than 20
        /// detail rows would index past the arrays.
        /// </summary>
        public bool readDetails()
        {
            bool flag = true;
            this.clearDetails();
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.Append(" Select [itime],[sampleRate]");
            sql.AppendFormat(" from WellTestProcDtl where WellTestProcID={0} order by seq", this.wellTestProcID);
            MELDARA.Common.DCDataSet set = DataConnections.getConnection(dbName).openCursor(sql.ToString());
            int index = 0;
            this.totalTime = 0;
            while (set.Read())
            {
                double d = set.GetDouble(0);
                double rate = set.GetDouble(1);
                this.addDetail(index, d, rate);
                index++;
            }

            return flag;
        }

        /// <summary>
        /// Writes one row for each of the 20 intervals, including empty ones, with seq equal to the
        /// index so readDetails restores the order. InvariantCulture keeps '.' as the decimal
        /// separator whatever the locale. A failed insert sets the result to false, but the loop
        /// still attempts the remaining rows.
        /// </summary>
        public bool insertDetails()
        {
            bool flag = true;
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            int identity = 0;
            for (int i = 0; i < 20; i++)
            {
                builder.Clear();
                builder.Append("Insert into WellTestProcDtl ");
                builder.Append("([WellTestProcID],[seq],[itime],[sampleRate]) ");
                builder.Append("values ( ");
                builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3})", new object[] { this.wellTestProcID, i, this.time[i], this.sampleRate[i] });
                if (!DataConnections.getConnection(dbName).insertIdentity(builder.ToString(), "wellTestProcDtlID", ref identity))
                {
                    flag = false;
                }
            }

            return flag;
        }

        public bool deleteDetails()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // Removes every detail row for this procedure, so the following insertDetails does not
            // leave duplicates.
            builder.AppendFormat("Delete from WellTestProcDtl where WellTestProcID = {0} ", this.wellTestProcID);
            return DataConnections.getConnection(dbName).execSQL(builder.ToString(), 30);
        }

        /// <summary>
        /// A null name is stored as an empty string, and single quotes are doubled so the name
        /// stays inside its SQL literal. wellTestProcID is passed by ref so insertIdentity can
        /// store the new row's key there for insertDetails to use.
        /// </summary>
        public bool insert()
        {
            if (this.procName == null)
            {
                this.procName = "";
            }

            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append("Insert into WellTestProc ");
            builder.Append("([ProcName],[totalSamples],[totalTime],[GaugeRunID],[GaugeID],[loaded]) ");
            builder.Append("values ( ");
            builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "'{0}',{1},{2},{3},{4},'{5}')", new object[] { this.procName.Replace("'", "''"), this.totalSamples, this.totalTime, this.gaugeRunID, this.gaugeID, DataConnection.GetDateString(this.loaded) });
            return DataConnections.getConnection(dbName).insertIdentity(builder.ToString(), "wellTestProcID", ref this.wellTestProcID);
        }

        /// <summary>
        /// Rewrites every header column for the row keyed by wellTestProcID, with the same quote
        /// doubling and null handling for the name as insert.
        /// </summary>
        public bool update()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append("Update WellTestProc set ");
            builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "[ProcName]='{0}',[totalSamples]={1},[totalTime]={2},[GaugeRunID]={3},[GaugeID]={4},[loaded]='{5}'", new object[]
            {
                (this.procName ?? "").Replace("'", "''"), this.totalSamples, this.totalTime, this.gaugeRunID, this.gaugeID, DataConnection.GetDateString(this.loaded)
            });
            builder.AppendFormat(" Where WellTestProcID = {0}", this.wellTestProcID);
            return DataConnections.getConnection(dbName).execSQL(builder.ToString(), 30);
        }

        /// <summary>
        /// The where text is appended verbatim after WHERE, so the caller must supply a complete
        /// condition. Each item gets only its header fields; its interval arrays stay null until
        /// readDetails is called on it.
        /// </summary>
        public static System.Collections.Generic.List<MemWellTestProc> getListWhere(string where)
        {
            System.Collections.Generic.List<MemWellTestProc> list = new System.Collections.Generic.List<MemWellTestProc>();
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            sql.Append(" Select [WellTestProcID],[ProcName],[totalSamples],[totalTime],[GaugeRunID],[GaugeID],[loaded]");
            sql.AppendFormat(" from WellTestProc where {0}", where);
            MELDARA.Common.DCDataSet set = DataConnections.getConnection(dbName).openCursor(sql.ToString());
            while (set.Read())
            {
                MemWellTestProc item = new MemWellTestProc();
                item.wellTestProcID = set.GetInt32(0);
                item.procName = set.GetStringTrimmed(1);
                item.totalSamples = set.GetInt32(2);
                item.totalTime = set.GetDouble(3);
                item.gaugeRunID = set.GetInt32(4);
                item.gaugeID = set.GetInt32(5);
                item.loaded = set.GetDateTime(6);
                list.Add(item);
            }

            set.Close();
            return list;
        }
    }
}
