/*
 * Drives a gauge that answers single-character serial commands with five-byte frames, and converts
 * hex dumps of its readings to CSV. GetReading sends 2 for temperature and 3 for pressure through
 * SampleSensor, checks each frame with CheckSum and stores the result in lastCombinedPoint.
 * setMode starts a calibration or audit run on the tool. On each pass it reports, and optionally
 * stores, whatever lastCombinedPoint holds, sleeping pollingInterval between passes until
 * readingMode changes or shutdown is set. startReadTool makes no port contact and only makes sure
 * a QTDGauge exists.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using MELDARA.Cal;

using MELDARA.Common;

namespace MELDARA.Gauge
{
    public class QTDGaugeIO : BaseGaugeIO
    {
        private enum ReadType
        {
            // some double usage:
            Pressure = 0,
            Temperature = 1,
        }

        /// <summary>
        /// Milliseconds between passes. It also picks SampleSensor's path: values of 2300 or more,
        /// this default included, use the three-round read.
        /// </summary>
        public int pollingInterval = 10 * 1000;
        private const char CalibrateModeCmd = '2';
        private const char AuditModeCmd = '3';

        private QTDGauge QTDGauge;

        public QTDGaugeIO(GaugeStorageMode mode, SerialCommPort port)  : base("QTD", mode, port) {
        }
        /// <summary>
        /// Skips a header line, then turns each row's first eight comma-separated hex fields into
        /// fractions with DoubleFloat and writes them one row per line, replacing the output file.
        /// Each row needs at least eight fields of at least eight hex digits; for example, the
        /// field 80000000 becomes 0.5. Returns the number of rows converted.
        /// </summary>
        public int ProcessFile(string inputFileName, string OutputFielName)
        {
            StringBuilder sb = new StringBuilder();
            int records = 0;
            System.IO.StreamReader file = new System.IO.StreamReader(System.IO.File.OpenRead(inputFileName));
            var line = file.ReadLine();//header
            while (!file.EndOfStream)
            {
                var buffer = file.ReadLine();
                var dataSets = buffer.Split(',');//separator
                var temp1 = DoubleFloat(StringToByteArray(dataSets[0]));
                var press1 = DoubleFloat(StringToByteArray(dataSets[1]));
                var temp2 = DoubleFloat(StringToByteArray(dataSets[2]));
                var press2 = DoubleFloat(StringToByteArray(dataSets[3]));
                var temp3 = DoubleFloat(StringToByteArray(dataSets[4]));
                var press3 = DoubleFloat(StringToByteArray(dataSets[5]));
                var temp4 = DoubleFloat(StringToByteArray(dataSets[6]));
                var press4 = DoubleFloat(StringToByteArray(dataSets[7]));

                sb.AppendFormat("{0},{1},{2},{3},{4},{5},{6},{7}{8}", temp1, press1, temp2, press2, temp3, press3, temp4, press4, Environment.NewLine);
                records++;
            }
            System.IO.File.WriteAllText(OutputFielName, sb.ToString());
            return (records);
        }

        /// <summary>
        /// Takes each pair of characters as one hex byte, so 7FFF gives {0x7F, 0xFF}. The string
        /// must have even length and hex digits only, or Substring or Convert throws.
        /// </summary>
        public static byte[] StringToByteArray(string hex) {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        #region BaseGaugeIO members
        /// <summary>
        /// Only index 0 yields a gauge. The first call caches tool if it is a QTDGauge, and
        /// otherwise a new QTDGauge that is not stored in tool.
        /// </summary>
        public override BaseGauge getTool(int idx) {
            if(idx == 0) {
                if(QTDGauge == null) {
                    QTDGauge = (tool as QTDGauge) ?? new QTDGauge();
                }
                return QTDGauge;
            }
            return null;
        }

        public override int getGaugeCount() {
            // right now this just returns 1 if a gauge has been read otherwise returns 0
            int result = 0;
            if (tool != null)
                result = 1;
            return result;
        }


        /// <summary>
        /// Links the gauge back to this IO and refreshes the cached QTDGauge. A gauge of another
        /// type leaves the cache null, so getTool(0) then creates a fresh one.
        /// </summary>
        public override void setTool(BaseGauge gauge) {
            gauge.ToolIO = this;
            tool = gauge;
            QTDGauge = tool as QTDGauge;
        }


        /// <summary>
        /// Sends no command: it marks reading as done and reports status 3 with the port name.
        /// </summary>
        public override void startReadTool()
        {
            if (tool == null)
            {
                // nothing to find at the moment
                tool = new QTDGauge();
                tool.toolIO = this;
            }
            hasShowData = true;
            readingMode = GaugeReadingMode.Done;
            resetFlag = false;

            portUpdate(3, string.Format("Found {0} on {1}...\n", "QTD", port.port));
        }

        public override void startCalibrationMode() {
            setMode(GaugeReadingMode.Calibrate);
        }

        public override void startAuditMode() {
            setMode(GaugeReadingMode.Audit);
        }
        #endregion

        /// <summary>
        /// Calibrate runs with tool mode C, and any other mode runs as audit with tool mode A.
        /// tool.startRun is paired with the stopRun after the try, which also runs after an
        /// exception because the catch only records the error. The loop sends no commands itself;
        /// it formats and, when autoInsertPoints is set, adds the current lastCombinedPoint,
        /// whatever GetReading last stored.
        /// </summary>
        public void setMode(GaugeReadingMode mode) {
            if (tool == null)
                return;
            port.open();
            System.Threading.Thread.Sleep(20);
            if (port.hasError()) {
                string err = string.Format("Error opening port: {0}\n", port.getError());
                setError(err);
                return;
            }

            port.clearBuffer();


            string toolMode = "A";
            if (mode == GaugeReadingMode.Calibrate)
            {
                readingMode = GaugeReadingMode.Calibrate;
                toolMode = "C";
            }
            else
            {
                readingMode = GaugeReadingMode.Audit;
                toolMode = "A";
            }
            resetFlag = false;

            bool storeData = savingToDB;
            // prevMode is taken after readingMode is set, so the loop runs until something else
            // changes readingMode or shutdown is raised.
            GaugeReadingMode prevMode = readingMode;
            port.setToBinary(20);
            tool.startRun(storageMode, GaugePointType.Combined, toolMode, storeData);
            tool.CurrentRunMgr.setStorageOptions(storageRate, storageRetention, storageSelection);

            try {
                do {
                    if (SerialCommPort.shutdown)
                        break;
                    tool.setSavingData(savingToDB);
                    if (autoInsertPoints) {
                        tool.addPoint(lastCombinedPoint);
                    }
                    string txt = "";
                    // Calibration lines carry the two fractions, while audit lines put calcTe and
                    // calcPr after their fractions.
                    if (mode == GaugeReadingMode.Calibrate)
                        txt = string.Format("{0}, {1}, {2:F4}, {3:F4}\n",dtUpdatedData,  this.tool.serialNumber, lastCombinedPoint.tempFreq, lastCombinedPoint.pressFreq);
                    else {
                        txt = string.Format("{0}, {1}, {2:F4}, {3:F4}, {4:F4}, {5:F4}\n", dtUpdatedData, this.tool.serialNumber, lastCombinedPoint.tempFreq, lastCombinedPoint.calcTe, lastCombinedPoint.pressFreq, lastCombinedPoint.calcPr);
                    }
                    updatedData = txt;
                    portUpdate(0, txt);
                    if (readingMode == prevMode)
                        System.Threading.Thread.Sleep(pollingInterval);
                }
                while (readingMode == prevMode && !SerialCommPort.shutdown);

            }
            catch (Exception ex) {
                setError(string.Format("error in I/Mode={0}\n{1}\n", prevMode, ex.Message));
            }
            tool.stopRun();
            clearErrors();
        }
        /// <summary>
        /// Samples both sensors, then fills a new GaugePoint. tempFreq and pressFreq are the signed
        /// values over 2^32, and calcTe and calcPr are the same bits read unsigned by DoubleFloat,
        /// times 7.195E6. For example, temp 1073741824 gives tempFreq 0.25 and calcTe 1798750,
        /// while temp -2147483648 gives -0.5 and 3597500. The raw integers also go into the
        /// discharge fields, and scaled copies into vibeCalcTe and vibeX.
        /// </summary>
        public void GetReading() {
            GaugePoint point;

            dtUpdatedData = DateTime.Now;
            double temp = 0, press = 0;


            SampleSensor(ref temp, ref press);

            byte[] arr_temp = new byte[5];
            byte[] arr_press = new byte[5];

            arr_temp = BitConverter.GetBytes(Convert.ToInt32(temp));
            arr_press = BitConverter.GetBytes(Convert.ToInt32(press));

            if (BitConverter.IsLittleEndian) {
                Array.Reverse(arr_temp);
                Array.Reverse(arr_press);
            }
            point = new GaugePoint();
            point.dt = dtUpdatedData;
            point.tempFreq = temp / Math.Pow(2, 32);
            point.pressFreq = press / Math.Pow(2, 32);
            point.calcTe =  DoubleFloat(arr_temp)* 7.195E6;
            point.calcPr = DoubleFloat(arr_press) * 7.195E6;
                                                            // the following are really no used but available if normalization is selected and other data types are needed
            point.dischTempFreq = temp;
            point.dischPressFreq = press;
            point.vibeCalcTe = temp * 0.08381903171530; //temp
            point.vibeX = press * 0.08381903171530;
            lastCombinedPoint = point;

        }
        /// <summary>
        /// Builds an IEEE 754 double with biased exponent 0x3FF and the four bytes, most
        /// significant first, as the top 32 mantissa bits. That gives 1 + value/2^32, and
        /// subtracting 1 leaves value/2^32 in [0, 1), so 80 00 00 00 gives 0.5. The cdata byte
        /// order assumes a little-endian host, and data needs at least four bytes.
        /// </summary>
        private double DoubleFloat(byte[] data) {
            byte[] cdata = new byte[8];
            ushort mg = 0x3FF;
            byte gdata = data[0];
            byte hdata = data[1];
            byte idata = data[2];
            byte jdata = data[3];

            cdata[7] = (byte)(mg >> 4);
            cdata[6] = (byte)((mg & 0xF) << 4);
            cdata[6] |= (byte)((gdata & 0xF0) >> 4);

            cdata[5] |= (byte)((gdata & 0x0F) << 4);
            cdata[5] |= (byte)((hdata & 0xF0) >> 4);


            cdata[4] |= (byte)((hdata & 0x0F) << 4);
            cdata[4] |= (byte)((idata & 0xF0) >> 4);


            cdata[3] |= (byte)((idata & 0x0F) << 4);
            cdata[3] |= (byte)((jdata & 0xF0) >> 4);


            cdata[2] |= (byte)((jdata & 0x0F) << 4);
            return (BitConverter.ToDouble(cdata, 0) - 1);
        }

        /// <summary>
        /// Both paths clear the buffer before each command and ask for a five-byte reply. Below
        /// 2300 ms polling, one temperature read and one pressure read are taken 20 ms apart.
        /// Otherwise three rounds are sent a second apart, and only the last round's frames are
        /// checked and kept.
        /// </summary>
        private void SampleSensor(ref double temp, ref double press) {
            if (pollingInterval < 2300) {
                // temp
                port.clearBuffer();
                port.write("2");
                byte[] tempData = port.readBinary(5, 1000);
                temp = CheckSum(tempData);
                Thread.Sleep(20);

                // press
                port.clearBuffer();
                port.write("3");
                byte[] pressData = port.readBinary(5, 1000);
                press = CheckSum(pressData);
            }
            else {
                // pump 2 reads to clear the Delay...
                port.clearBuffer();
                port.write("2");
                byte[] tempData = port.readBinary(5, 1000);

                port.clearBuffer();
                port.write("3");
                byte[] pressData = port.readBinary(5, 1000);

                // wait a sec and pump some more...
                Thread.Sleep(1000);

                port.clearBuffer();
                port.write("2");
                tempData = port.readBinary(5, 1000);

                port.clearBuffer();
                port.write("3");
                pressData = port.readBinary(5, 1000);

                // wait a sec
                Thread.Sleep(1000);

                port.clearBuffer();
                port.write("2");
                tempData = port.readBinary(5, 1000);
                temp = CheckSum(tempData);

                port.clearBuffer();
                port.write("3");
                pressData = port.readBinary(5, 1000);
                press = CheckSum(pressData);
            }
        }

        /// <summary>
        /// The fifth byte is the low byte of the sum of the four value bytes.
        /// </summary>
        private double CheckSum(byte[] data) {
            // Example: value bytes 01 02 03 04 sum to 10, so the fifth byte must be 0x0A, and the
            // result is 0x01020304 = 16909060. data must hold at least five bytes.
            uint sum = 0;
            for (int i = 0; i < 4; i++) {
                sum += data[i];
            }
            if ((sum & 0xff) != data[4]) {
                // On a mismatch the value becomes Int32.MaxValue, its bytes big-endian as the
                // gauge sends them.
                data = new byte[] { 0x7F, 0xFF, 0xFF, 0xFF };
            }
            // Copying into a fresh array keeps the reversal below from altering the caller's
            // frame.
            byte[] fourBytes = new byte[4];
            Array.Copy(data, fourBytes, 4);
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(fourBytes);
            }
            double valInt = Convert.ToDouble(BitConverter.ToInt32(fourBytes, 0));
            return valInt;
        }
    }
}
