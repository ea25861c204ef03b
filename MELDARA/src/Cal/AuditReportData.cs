/*
 * Holds one audit report. Temperature records live in auditTemps and pressure points in
 * auditPoints, indexed [pressure, temperature], with NoTeAuditPts and NoPrAuditPts counting the
 * entries in use. Points come in through addAuditTemp, addAuditTempPoints or addPoint,
 * auditRunCalculations fills the calculated and error fields, and clone makes a deep copy. write
 * and read use a fixed 15-temperature by 35-pressure binary layout after elecData's block.
 * getAuditData and getAuditHdr load from, and updateAuditHdr and updateCoeffs save to, the CalData
 * database keyed by calHdrID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using MELDARA.Gauge;
using MELDARA.Common;

namespace MELDARA.Cal
{
    public class AuditReportData
    {
        /// <summary>
        /// write stores a value of 2 as 0.
        /// </summary>
        public byte revision;           // will be determined by version revision.
        public CalibrationData elecData;
        /// <summary>
        /// clearPoints and read size this 35 by 15, getAuditData sizes it to the stored counts, and
        /// addAuditTempPoints may enlarge it.
        /// </summary>
        public CalibrationPoint[,] auditPoints;
        /// <summary>
        /// Unused slots are null, and addAuditTemp grows the array when no slot is free.
        /// </summary>
        public CalibrationTemp[] auditTemps;

        /// <summary>
        /// TePts and PrPts are rebuilt by write from auditTemps and auditPoints and filled by read.
        /// They are not otherwise kept in step.
        /// </summary>
        public double[] TePts; // Temperature Audit points (size 15)
        private double[,] PrPts; // External Audit pressure points (size 35x15)
        public string OrigProgram; // Program that produces report
        public string ReportDate;
        public string RawPathName;
        public string RawTestName;
        public string CalibSN; // calibration board serial number
        public string CalibPathName; // calibration board path identifier
        public byte ToolType;		// the TLS or LM4000
        public byte NoPrAuditPts; // Number of external pressure points performed in Audit
        public byte NoTeAuditPts; // Number of temperature points performed in Audit
        public byte TableRevision; // version number of Audit file table
        public byte CalibRevision; // version # of calibration board tables

        public bool asciiFlag; // Binary(=0) or Ascii(=1) report format

        /// <summary>
        /// auditHdrID comes from getAuditHdr or from the identity returned by updateAuditHdr.
        /// calHdrID keys every database query and must be set before any of them.
        /// </summary>
        public int auditHdrID;
        public int calHdrID;

        /// <summary>
        /// Deep-copies temperature and point records through their Clone methods, keeping nulls and
        /// array shapes. elecData is not copied, so the copy's elecData is null. auditTemps and
        /// auditPoints must both be non-null.
        /// </summary>
        public AuditReportData clone()
        {
            AuditReportData ret = new AuditReportData();
            ret.revision = revision;
            ret.auditTemps = new CalibrationTemp[auditTemps.Length];
            for (int i = 0; i < auditTemps.Length; i++)
            {
                if (auditTemps[i] != null)
                    ret.auditTemps[i] = (CalibrationTemp)auditTemps[i].Clone();
            }

            ret.auditPoints = new CalibrationPoint[auditPoints.GetLength(0), auditPoints.GetLength(1)];
            for (int i = 0; i < auditPoints.GetLength(0); i++)
            {
                for (int j = 0; j < auditPoints.GetLength(1); j++)
                {
                    if (auditPoints[i, j] != null)
                        ret.auditPoints[i, j] = (CalibrationPoint)auditPoints[i, j].Clone();
                }
            }

            if (TePts != null)
                ret.TePts = (double[])TePts.Clone();
            if (PrPts != null)
                ret.PrPts = (double[,])PrPts.Clone();

            ret.OrigProgram = OrigProgram;
            ret.ReportDate = ReportDate;
            ret.RawPathName = RawPathName;
            ret.RawTestName = RawTestName;
            ret.CalibSN = CalibSN; // calibration board serial number
            ret.CalibPathName = CalibPathName; // calibration board path identifier
            ret.ToolType = ToolType;		// the TLS or LM4000
            ret.NoPrAuditPts = NoPrAuditPts; // Number of external pressure points performed in Audit
            ret.NoTeAuditPts = NoTeAuditPts; // Number of temperature points performed in Audit
            ret.TableRevision = TableRevision; // version number of Audit file table
            ret.CalibRevision = CalibRevision; // version # of calibration board tables

            ret.asciiFlag = asciiFlag; // Binary(=0) or Ascii(=1) report format

            ret.auditHdrID = auditHdrID;
            ret.calHdrID = calHdrID;
            return ret;
        }


        /// <summary>
        /// Resets to 15 temperatures by 35 pressures with zero counts. addPoint relies on this
        /// because it never grows the arrays.
        /// </summary>
        public void clearPoints()
        {
            auditTemps = new CalibrationTemp[15];
            auditPoints = new CalibrationPoint[35, 15];
            NoPrAuditPts = NoTeAuditPts = 0;
        }

        /// <summary>
        /// Fahrenheit to Celsius: 212 gives (212 - 32) * 5 / 9 = 100.
        /// </summary>
        public double getDisplayTemp(double stdTemp)
        {
            return (stdTemp - 32.0) * 5.0 / 9.0;
        }

        /// <summary>
        /// Fills the first null slot. If none is free, it copies the first NoTeAuditPts entries
        /// into an array one longer and appends ct: 15 full slots with NoTeAuditPts at 15 give a
        /// 16-slot array with ct at index 15.
        /// </summary>
        public void addAuditTemp( CalibrationTemp ct )
        {
            bool found = false;
            for (int i = 0; i < auditTemps.Length; i++)
            {
                if (auditTemps[i] == null) {
                    auditTemps[i] = ct;
                    NoTeAuditPts++;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                CalibrationTemp[] more = new CalibrationTemp[NoTeAuditPts + 1];
                for (int i = 0; i < NoTeAuditPts; i++)
                {
                    more[i] = auditTemps[i];
                }
                more[NoTeAuditPts++] = ct;
                auditTemps = more;
            }
        }

        /// <summary>
        /// Finds the stored temperature within ±5 of DegCToF(temp) and replaces that temperature's
        /// pressure column; with no match nothing changes. The new array has rows raised to
        /// points.Count and columns raised to NoTeAuditPts, never shrinking. The matched column is
        /// filled from points in order, and NoPrAuditPts becomes the new row count. For example, a
        /// 35x15 array with 40 points becomes 40 rows and NoPrAuditPts becomes 40.
        /// </summary>
        public void addAuditTempPoints(double temp, List<CalibrationPoint> points)
        {
            temp += 0.5;
            temp -= 0.5;

            int tempIndex = -1;
            for (int i = 0; i < auditTemps.Length; i++)
            {
                double dtemp = PhysicalUnits.DegCToF(temp);
                if (auditTemps[i] != null && auditTemps[i].temperature <= dtemp + 5 && auditTemps[i].temperature >= dtemp - 5)
                {
                    tempIndex = i;
                    break;
                }
            }
            if (tempIndex < 0 ) {
                return;
            }

            int oldRowCount = auditPoints.GetLength(0);
            int oldColCount = auditPoints.GetLength(1);
            int rowCount = oldRowCount;
            int colCount = oldColCount;

            if (oldRowCount < points.Count)
            {
                rowCount = points.Count;
            }

            if (oldColCount < NoTeAuditPts)
            {
                colCount = NoTeAuditPts;
            }

            // Only entries inside both the old counts and the old bounds are copied. Anything
            // beyond NoPrAuditPts or NoTeAuditPts is dropped.
            CalibrationPoint[,] newPts = new CalibrationPoint[rowCount, colCount];
            for (int i = 0; i < NoTeAuditPts; i++)
            {
                if (i < oldColCount && i != tempIndex)
                {
                    for (int j = 0; j < NoPrAuditPts; j++)
                    {
                        if (j < oldRowCount)
                        {
                            newPts[j, i] = auditPoints[j, i];
                        }
                    }
                }
            }

            NoPrAuditPts = (byte)rowCount;
            int prIndex = 0;
            foreach (CalibrationPoint p in points)
            {
                newPts[prIndex++, tempIndex] = p;
            }

            auditPoints = newPts;

        }

        /// <summary>
        /// Each counted temperature gets tempCalc = DegCToF(tempFreq). Its tempError is
        /// getDisplayTemp(temperature) minus getDisplayTemp(tempCalc): 212 and 210.2 give 100 - 99
        /// = 1.0. Each counted point gets tempError = tempCalc - extTemp with no getDisplayTemp
        /// step, pressCalc = pressFreq unchanged, and pressError = pressFreq - extPressure. Null
        /// entries are skipped.
        /// </summary>
        public void auditRunCalculations()
        {
            CalibrationTemp ct;
            CalibrationPoint p;
            double dTempStd, dTempCalc;
            double tempError;
            double newPrfreq;
            double presserror;

            if ( auditTemps != null ) {
                for (int i = 0; i < NoTeAuditPts; i++)
                {
                    ct = auditTemps[i];
                    if (ct != null)
                    {
                        ct.tempCalc = PhysicalUnits.DegCToF(ct.tempFreq);
                        
                        dTempStd = this.getDisplayTemp(ct.temperature);
                        dTempCalc = this.getDisplayTemp(ct.tempCalc);

                        tempError = dTempStd - dTempCalc;
                        ct.tempError = tempError;
                    }
                }
            }

            if ( auditPoints != null ) {
                for (int i = 0; i < NoTeAuditPts; i++)
                {
                    for (int j = 0; j < NoPrAuditPts; j++)
                    {

                        p = auditPoints[j, i];
                        if (p != null)
                        {
                            p.tempCalc = PhysicalUnits.DegCToF(p.tempFreq);
                            p.tempError = p.tempCalc - p.extTemp;
                            newPrfreq = p.pressFreq;
                            presserror = newPrfreq - p.extPressure;
                            p.pressCalc = newPrfreq;
                            p.pressError = presserror;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses frequencies by sensor type. 'D' uses the discharge pressure frequency, plus the
        /// discharge temperature frequency when useDischTempFreq is set. 'V' uses the vibration
        /// temperature frequency with a pressure frequency of 0. Any other type uses the gauge
        /// point's main frequencies. The point's temperature is passed through DegCToF before
        /// storage.
        /// </summary>
        public void addPoint(char sensorType, char stepType, int tePt, int prPt, 
            bool useDischTempFreq,
            MELDARA.Gauge.GaugePoint point)
        {
            double tempFreq = point.TempFrequency;
            double pressFreq = point.pressFreq;
            if (sensorType == 'D')
            {
                pressFreq = point.dischPressFreq;
                if (useDischTempFreq)
                {
                    tempFreq = point.dischTempFreq;
                }
            }
            if (sensorType == 'V')
            {
                tempFreq = point.VibTemperatureFrequency;
                pressFreq = 0;
            }
            double stdTemp = MELDARA.Common.PhysicalUnits.DegCToF(point.Temperature);
            addPoint(sensorType, stepType, tePt, prPt, stdTemp, point.Pressure, 
                pressFreq, tempFreq, point.RawDataDtlID, point.seq);
        }
        /// <summary>
        /// The counts grow to cover the indices (tePt 4 makes NoTeAuditPts at least 5) but the
        /// arrays do not, so tePt and prPt must lie within auditTemps and auditPoints. Step 'T'
        /// replaces the temperature record. Any other step stores a new point at [prPt, tePt].
        /// </summary>
        protected void addPoint(char sensorType, char stepType,  int tePt, int prPt,
            double temp, double pressure, double pfreq, double tfreq,
            int rawDataDtlID, int runidx)
        {

            if (tePt >= NoTeAuditPts)
            {
                NoTeAuditPts = (byte)(tePt + 1);
            }
            if (prPt >= NoPrAuditPts)
            {
                NoPrAuditPts = (byte)(prPt + 1);
            }
            if (stepType.Equals('T'))
            {
                auditTemps[tePt] = new CalibrationTemp();
                auditTemps[tePt].temperature = temp;
                auditTemps[tePt].tempFreq = tfreq;
            } else
            {
                CalibrationPoint p = new CalibrationPoint();
                auditPoints[prPt, tePt] = p;
                p.extTemp = temp;
                p.tempFreq = tfreq;
                p.extPressure = pressure;
                p.pressFreq = pfreq;
                p.rawDataDtlID = rawDataDtlID;
                p.runidx = runidx;
            }
        }

        /// <summary>
        /// Writes a revision byte, elecData's block (so elecData must be set), 15 temperature
        /// doubles and 35x15 pressure doubles. Then come 525 row-major records of six doubles
        /// (extPressure, pressFreq, pressCalc, extTemp, tempFreq, tempCalc), zeros where a point is
        /// missing, then six short strings and six bytes ending with the ascii flag. Any exception
        /// returns false with partial output already in the writer.
        /// </summary>
        public bool write(BinaryWriter writer)
        {
            bool ret = true;
            try
            {
                // The field itself is changed, so revision stays 0 after the write.
                if (revision == 2)
                {
                    // reset to the backwards compatible version
                    revision = 0;
                }
                writer.Write(revision);
                this.elecData.writeBinary(writer);

                // Copying stops at the first null temperature, so temperatures after a gap are
                // written as 0.
                TePts = new double[15];
                for (int i = 0; i < 15; i++ )
                {
                    if (i >= auditTemps.Length || auditTemps[i] == null)
                    {
                        break;
                    }

                    TePts[i] = auditTemps[i].temperature;

                }
                // Only extPressure within the array bounds is copied; every other cell stays 0.
                PrPts = new double[35, 15];
                for (int i = 0; i < 35; i++)
                {
                    for (int j = 0; j < 15; j++)
                    {
                        if (j >= auditPoints.GetLength(1) ||  i >= auditPoints.GetLength(0) )
                        {
                            break;
                        }
                        CalibrationPoint p = auditPoints[i, j];
                        if (p != null)
                        {
                            PrPts[i, j] = p.extPressure;
                        }
                    }
                }
                Writers.writeDoubleArray(writer, TePts);

                Writers.writeDoubleArray(writer, PrPts);

                for (int i = 0; i < 35; i++)
                {
                    for (int j = 0; j < 15; j++)
                    {
                        if (auditPoints.GetLength(0) > i && 
                            auditPoints.GetLength(1) > j && 
                            auditPoints[i,j] != null)
                        {
                            CalibrationPoint p = auditPoints[i, j];
                            writer.Write(p.extPressure);
                            writer.Write(p.pressFreq);
                            writer.Write(p.pressCalc);
                            writer.Write(p.extTemp);
                            writer.Write(p.tempFreq);
                            writer.Write(p.tempCalc);
                        }
                        else
                        {
                            double empty = 0.0;
                            writer.Write(empty);
                            writer.Write(empty);
                            writer.Write(empty);
                            writer.Write(empty);
                            writer.Write(empty);
                            writer.Write(empty);
                        }
                    }
                }

                Writers.writeShortString(writer, OrigProgram);
                Writers.writeShortString(writer, ReportDate);
                Writers.writeShortString(writer, RawPathName);
                Writers.writeShortString(writer, RawTestName);
                Writers.writeShortString(writer, CalibSN);
                Writers.writeShortString(writer, CalibPathName);

                writer.Write(ToolType);
                writer.Write(NoPrAuditPts);
                writer.Write(NoTeAuditPts);
                writer.Write(TableRevision);
                writer.Write(CalibRevision);
                writer.Write((byte)(asciiFlag ? 1 : 0));

            }
            catch (Exception )
            {
                ret = false;
            }
            return ret;
        }



        /// <summary>
        /// Reads the same layout in the same order. elecData is created with a back-reference to
        /// this report before its block is read. All 525 point records are built, then those
        /// outside NoPrAuditPts and NoTeAuditPts are nulled. Any exception, including end of
        /// stream, returns false with fields partly filled.
        /// </summary>
        public bool read(BinaryReader reader)
        {
            bool ret = true;
            try
            {
                revision = reader.ReadByte();
                elecData = new CalibrationData();
                elecData.auditReport = this;
                elecData.readBinary(reader);

                TePts = Parser.readDoubleArray(reader, 15);

                PrPts = Parser.readDoubleArray(reader, 35, 15);

                auditPoints = new CalibrationPoint[35, 15];

                for (int i = 0; i < 35; i++)
                {
                    for (int j = 0; j < 15; j++)
                    {
                        CalibrationPoint p = new CalibrationPoint();
                        p.extPressure = reader.ReadDouble();
                        p.pressFreq = reader.ReadDouble();
                        p.pressCalc = reader.ReadDouble();
                        p.extTemp = reader.ReadDouble();
                        p.tempFreq = reader.ReadDouble();
                        p.tempCalc = reader.ReadDouble();
                        auditPoints[i, j] = p;
                    }
                }
                OrigProgram = Parser.readShortString(reader);
                ReportDate = Parser.readShortString(reader);
                RawPathName = Parser.readShortString(reader);
                RawTestName = Parser.readShortString(reader);
                CalibSN = Parser.readShortString(reader);
                CalibPathName = Parser.readShortString(reader);

                ToolType = reader.ReadByte();
                NoPrAuditPts = reader.ReadByte();
                NoTeAuditPts = reader.ReadByte();
                TableRevision = reader.ReadByte();
                CalibRevision = reader.ReadByte();
                byte b = reader.ReadByte();
                asciiFlag = (b > 0) ? true : false;

                // For backwards compatibility
                auditTemps = new CalibrationTemp[TePts.GetLength(0)];
                // Temperature records get only their temperature back from TePts. Their
                // frequencies and calculated values stay at defaults.
                for (int i = 0; i < NoTeAuditPts; i++)
                {
                    auditTemps[i] = new CalibrationTemp();
                    auditTemps[i].temperature = TePts[i];
                }

                for (int i = 0; i < 35; i++)
                {
                    for (int j = 0; j < 15; j++)
                    {
                        if (i >= this.NoPrAuditPts || j >= this.NoTeAuditPts)
                        {
                            auditPoints[i, j] = null;
                        }

                    }
                }


            }
            catch (Exception )
            {
                ret = false;
            }
            return ret;
        }

        static string dbName = "CalData";

        /// <summary>
        /// Loads the header first, and zero temperature points stops there. Temperatures come from
        /// CalCoeffs rows of type 'A' in seq order, and extra rows are ignored. Points use the same
        /// filter and fill auditPoints row by row: with 2 pressure and 3 temperature points, items
        /// 0-2 fill row 0 and items 3-5 fill row 1. A short list leaves trailing nulls.
        /// </summary>
        public void getAuditData()
        {
            getAuditHdr();
            if (NoTeAuditPts == 0)
            {
                return;
            }
            string where = string.Format("CalHdrID={0} and type = 'A' order by seq", calHdrID);
            List<CalCoeffs> coeffs = CalCoeffs.getListWhere(where);
            auditTemps = new CalibrationTemp[NoTeAuditPts];
            int i = 0;
            foreach (CalCoeffs c in coeffs)
            {
                if (i < NoTeAuditPts)
                {
                    CalibrationTemp t = new CalibrationTemp();
                    t.tempFreq = c.tempFreq;
                    t.temperature = c.temperature;
                    t.tempFreqAdj = c.tempFreqAdj;
                    t.tempFreqAvg = c.tempFreqAvg;
                    auditTemps[i] = t;
                }
                i++;
            }

            if (NoPrAuditPts == 0)
            {
                return;
            }

            List<CalibrationPoint> points = CalibrationPoint.getListWhere(where);
            int ptIndex = 0;
            auditPoints = new CalibrationPoint[NoPrAuditPts, NoTeAuditPts];
            for (int prI = 0; prI < NoPrAuditPts; prI++)
            {
                for (int prT = 0; prT < NoTeAuditPts; prT++)
                {
                    if (ptIndex < points.Count)
                    {
                        CalibrationPoint p = points[ptIndex++];
                        auditPoints[prI, prT] = p;
                    }
                }
            }
        }

        /// <summary>
        /// If several AuditHdr rows match calHdrID, the last one read wins; with none, the fields
        /// keep their values. asciiFlag reads the 'Y'/'N' character written by updateAuditHdr.
        /// </summary>
        public void getAuditHdr()
        {
            StringBuilder audit = new StringBuilder("");
            audit.Append("select revision,OrigProgram,ReportDate,RawPathName,RawTestName,");
            audit.Append("CalibSN,CalibPathName,ToolType,NoPrAuditPts,NoTeAuditPts,TableRevision,CalibRevision,asciiFlag,AuditHdrID from AuditHdr ");
            audit.AppendFormat("Where CalHdrID= {0}", calHdrID);
            DCDataSet ret = DataConnections.getConnection(dbName).openCursor(audit.ToString());
            while (ret.Read())
            {
                revision = (byte)ret.GetInt32(0);
                OrigProgram = ret.GetString(1);
                ReportDate = ret.GetDateString(2);
                RawPathName = ret.GetString(3);
                RawTestName = ret.GetString(4);
                CalibSN = ret.GetString(5);
                CalibPathName = ret.GetString(6);
                ToolType = (byte)ret.GetTinyInt(7);
                NoPrAuditPts = (byte)ret.GetTinyInt(8);
                NoTeAuditPts = (byte)ret.GetTinyInt(9);
                TableRevision = (byte)ret.GetTinyInt(10);
                CalibRevision = (byte)ret.GetTinyInt(11);
                asciiFlag = ret.GetBooleanChar(12);
                auditHdrID = ret.GetInt32(13);
            }
        }

        /// <summary>
        /// Doubles single quotes for a quoted SQL literal, so a'b becomes a''b; null becomes empty.
        /// </summary>
        private static string sqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Deletes any AuditHdr rows for calHdrID, ignoring the delete's result, then inserts one
        /// row and stores its identity in auditHdrID. The return value is the insert's result.
        /// revision is sent as quoted text.
        /// </summary>
        public bool updateAuditHdr()
        {
            DataConnections.getConnection(dbName).execSQL( String.Format("Delete from AuditHdr where CalHdrId={0}",
                    calHdrID), 30);
            //Write the audit Info first into database First (these are special)

            StringBuilder audit = new StringBuilder("");
            audit.Append("Insert into AuditHdr (CalHdrID,revision,OrigProgram,ReportDate,RawPathName,RawTestName,");
            audit.Append("CalibSN,CalibPathName,ToolType,NoPrAuditPts,NoTeAuditPts,TableRevision,CalibRevision,asciiFlag) Values (");
            audit.AppendFormat("{0},'{1}','{2}','{3}','{4}','{5}',",
                calHdrID, revision, sqlText(OrigProgram), sqlText(ReportDate), sqlText(RawPathName), sqlText(RawTestName));
            audit.AppendFormat("'{0}','{1}','{2}',{3},{4},{5},{6},'{7}')",
                sqlText(CalibSN), sqlText(CalibPathName), ToolType, NoPrAuditPts, NoTeAuditPts, TableRevision, 
                CalibRevision, asciiFlag ? "Y" : "N" );
            return DataConnections.getConnection(dbName).insertIdentity(audit.ToString() ,
                "AuditHdrID", ref auditHdrID);
        }

        /// <summary>
        /// Inserts one CalCoeffs row of type 'A' per non-null temperature within NoTeAuditPts. seq
        /// is numbered from 1 with no gaps for skipped nulls, matching the order getAuditData
        /// reads. The invariant culture keeps '.' in the temperature. Only the last insert's result
        /// is returned, and the result is true when nothing was inserted.
        /// </summary>
        public bool updateCoeffs()
        {
            bool ret = true;
            StringBuilder sb = new StringBuilder("");
            string type = "A";
            int seqNo = 0;
            for (int seq = 0; seq < NoTeAuditPts; seq++)
            {
                CalibrationTemp pt = auditTemps[seq];
                if ( pt != null )
                {
                    double temp = pt.temperature;
                    sb.Remove(0,sb.Length);
                    sb.Append("Insert into CalCoeffs (CalHdrID,Type,Seq,Temperature) Values ( ");
                    sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0},'{1}',{2},{3} )", calHdrID, type, ++seqNo, temp);
                    ret = DataConnections.getConnection(dbName).execSQL(sb.ToString(),
                        30);
                }
            }
            return ret;
        }
    }
}
