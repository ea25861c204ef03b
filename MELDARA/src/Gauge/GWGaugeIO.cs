/*
 * Controls a gauge through a COM automation server, sending each operation as a numeric command
 * with one string or integer argument through a single late-bound SendCommand call. Public
 * starters set readingMode and run a worker method on a new thread held in reader. The worker
 * sends the command, reports progress with handleData and records failures with setError. On the
 * read path the server writes a data file whose header text is shown, then counts are exported to
 * a text file and loaded into the tool's data manager, using paths built by genFileNames.
 * meldaraWinStatus holds the last status returned by the server, and the failure messages print
 * it.
 */
using System;
using System.Linq;
using System.Reflection;
using MELDARA.Common;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Principal;

namespace MELDARA.Gauge
{
    public class GWGaugeIO : BaseGaugeIO
    {
        // PMR2 Specific Gauge Commands
        private const int oleCmdGaugeProgramming = 202;
        /// <summary>
        /// Command codes go to the server as the first SendCommand argument, so only their values
        /// matter; renaming a constant changes nothing, but changing a value changes which
        /// operation the server runs.
        /// </summary>
        private const int oleCmdReadTool = 2;
        private const int oleCmdExportCount = 203;
        private const int oleCmdStartTool = 4;
        private const int oleCmdComputeCalibrationMatrix = 204;
        private const int oleCmdControlCalibration = 205;
        private const int oleCmdUpdateGaugeSettings = 206;
        private const int oleCmdSelectSerialPort = 207;
        private const int oleCmdGetSerialNumber = 208;

        /// <summary>
        /// meldaraWinSendCommand treats only status 0 as success; any other returned value appears
        /// as a raw number in the failure messages.
        /// </summary>
        private const int oleMsgSuccess = 0;
        private const int oleMsgFailure = 1;
        private const int oleMsgUnknownCommand = 2;
        private const int oleMsgNoToolConnected = 3;
        private const int oleMsgToolCommunicationFailure = 4;
        private const int oleMsgInvalidFileName = 7;
        private const int oleMsgFileNameAlreadyExists = 8;
        private const int oleMsgFileDoesNotExist = 9;
        private const int oleMsgInternalErrors = 10;
        private const int oleMsgToolIsEmpty = 11;
        private const int oleMsgCannotLoadFile = 12;
        private const int oleMsgAnalysisFailure = 13;
        private const int oleMsgInvalidParameter = 14;
        private const int oleMsgCommandNotImplemented = 15;
        private const int oleMsgMathError = 16;
        private const int olMsgNoOpenFile = 17;
        private const int oleMsgAnalysisNoSuitableRange = 18;
        private const int oleMsgFileNotLoaded = 19;
        private const int oleMsgFileAlreadyLoaded = 20;
        private const int oleMsgCommandNotEnabled = 21;
        private const int oleMsgValueOutOfRange = 22;
        private const int oleMsgUserAbort = 23;
        private const int oleMsgNotFound = 24;
        private const int oleMsgDiabled = 25;

        /// <summary>
        /// Not updated when the server cannot be created or when invocation throws, so a later
        /// failure message can show a status left over from an earlier command.
        /// </summary>
        private int meldaraWinStatus;

        /// <summary>
        /// Both are set once by meldaraWinCreate and reused by every later command on this
        /// instance.
        /// </summary>
        private Type grcwin_type;
        private object grcwin;
        /// <summary>
        /// Static, so every instance builds its run file names under the same root; the
        /// parameterless genFileNames adds a trailing backslash when it is missing.
        /// </summary>
        public static string MELDARAWinDataPath = @"C:\code\";
        public string serialNumber;

        /// <summary>
        /// These paths stay null until a genFileNames overload runs, so hasCalibration and the read
        /// and export methods expect file names to be generated first.
        /// </summary>
        public string dataFile;
        public string countFile;
        public string calMatrixFile;
        public string calOutputFile;
        public string calMatrixP3W;

        public string auditMatrixFile;
        public string auditOutputFile;
        public string auditMatrixP3W;

        /// <summary>
        /// No COM server is created here; the first command creates it.
        /// </summary>
        public GWGaugeIO(GaugeStorageMode sm, SerialCommPort port)
            : base("GW", sm, port)
        {
        }

        public void exportCountInfo()
        {
            // The mode is set before the thread starts, so it already shows a pending operation
            // when this method returns.
            readingMode = GaugeReadingMode.StartInfo;
            reader = new Thread(startExportCounts);
            reader.Start();
        }

        public override void downloadMemory()
        {
            readingMode = GaugeReadingMode.StartDownload;
            reader = new Thread(startDownload);
            reader.Start();
        }

        public void program()
        {
            // Programming and settings update both start in StartUpload; their workers then switch
            // to Upload.
            readingMode = GaugeReadingMode.StartUpload;
            reader = new Thread(startProgram);
            reader.Start();
        }

        // Update Gauge Settings
        public void updateGauge()
        {
            readingMode = GaugeReadingMode.StartUpload;
            reader = new Thread(startGaugeUpdate);
            reader.Start();
        }

        public void startGauge()
        {
            readingMode = GaugeReadingMode.StartUpload;
            reader = new Thread(startStartGauge);
            reader.Start();
        }

        public void startStartGauge()
        {
            handleData(string.Format("{0} Start Gauge\n", port.port));
            // Sends the start command with seconds -1, which with no file makes the second
            // argument an empty string.
            if (meldaraWinStartGauge())
            {
                handleData(string.Format("{0} Start Gauge Complete\n", port.port));
            }
            else
            {
                handleData(string.Format("{0} Start Gauge Failed status={1}\n", port.port, meldaraWinStatus));
            }
        }

        public void startProgram()
        {
            // Marks the upload as running before the blocking server call.
            readingMode = GaugeReadingMode.Upload;
            handleData(string.Format("{0} Begin Programming\n", port.port));
            if (meldaraWinProgram())
            {  // Program Gauge
                handleData(string.Format("{0} Programming Complete\n", port.port));
            }
            else
            {
                // The message is built once so the recorded error and the logged line match.
                string msg = string.Format("{0} Programming Failed status={1}\n", port.port, meldaraWinStatus);
                setError(msg);
                handleData(msg);
            }
            // Runs after both success and failure, so callers waiting for the read to end are
            // released either way.
            doneReading();
        }

        // update Gauge Setting
        public void startGaugeUpdate()
        {
            // Sends auditMatrixP3W as the settings file, so genFileNames must have set it first.
            readingMode = GaugeReadingMode.Upload;
            handleData(string.Format("{0} Begin Upload Gauge Settings\n", port.port));
            if (meldaraWinUpdate())
            {
                handleData(string.Format("{0} Updated Gauge Settings\n", port.port));
            }
            else
            {
                string msg = string.Format("{0} Updated Gauge Settings={1}\n", port.port, meldaraWinStatus);
                setError(msg);
                handleData(msg);
            }
            doneReading();
        }


        // Generate File names for the current Program Data
        public void genFileNames(string prfx, string fnprefix, string delimiter, string sn, string rn)
        {
            // Overwrites the serialNumber field, which the parameterless overload passes back in
            // on every retry.
            serialNumber = sn;
            // Example with prfx "D\", fnprefix "PMR2", delimiter "-", sn "55", rn "3": basename
            // "D\PMR2-55", dataFile "D\PMR2-55-3.p3w", countFile "D\PMR2-55-3-Counts.txt",
            // calMatrixP3W "D\PMR2-55-3-Cal.p3w".
            string basename = string.Format("{0}{1}{2}{3}", prfx, fnprefix, delimiter, serialNumber);
            dataFile = string.Format("{0}{1}{2}.p3w", basename, delimiter, rn);
            countFile = string.Format("{0}{1}{2}{3}Counts.txt", basename, delimiter, rn, delimiter);
            calMatrixFile = string.Format("{0}{1}{2}{3}Cal.txt", basename, delimiter, rn, delimiter);
            calOutputFile = string.Format("{0}{1}{2}{3}CalSpec.txt", basename, delimiter, rn, delimiter);
            calMatrixP3W = string.Format("{0}{1}{2}{3}Cal.p3w", basename, delimiter, rn, delimiter);
            auditMatrixFile = string.Format("{0}{1}{2}{3}Aud.txt", basename, delimiter, rn, delimiter);
            auditOutputFile = string.Format("{0}{1}{2}{3}AudSpec.txt", basename, delimiter, rn, delimiter);
            auditMatrixP3W = string.Format("{0}{1}{2}{3}Aud.p3w", basename, delimiter, rn, delimiter);
        }

        public bool hasCalibration()
        {
            // Only the calibration .p3w file is checked; the other calibration text files are not.
            FileInfo f = new FileInfo(calMatrixP3W);
            return f.Exists;
        }

        /// <summary>
        /// Finds the first run number, starting at 1, for which none of the eight generated files
        /// exist under MELDARAWinDataPath. For example, if "PMR2-&lt;sn&gt;-1.p3w" exists, run 2
        /// is tried. The loop has no upper bound; it ends only when a free number is found.
        /// </summary>
        public void genFileNames()
        {
            string p = MELDARAWinDataPath;
            int num = 0;
            // Without the separator, a root such as "D:\data" would produce "D:\dataPMR2-..."
            // rather than a file inside the folder.
            if (!p.EndsWith("\\"))
            {
                p += "\\";
            }
            FileInfo fi;
            bool isUnique = false;
            while (true)
            {
                num++;
                // A null serialNumber is formatted as an empty string, giving names such as
                // "PMR2--1.p3w".
                genFileNames(p, "PMR2", "-", serialNumber, num.ToString());
                fi = new FileInfo(dataFile);
                // The data file is checked first; the other seven are tested in turn only while
                // every earlier one is absent.
                if (!fi.Exists)
                {
                    isUnique = true;
                    fi = new FileInfo(countFile);
                    isUnique = !fi.Exists;
                    if (isUnique)
                    {
                        fi = new FileInfo(calMatrixFile);
                        isUnique = !fi.Exists;
                    }
                    if (isUnique)
                    {
                        fi = new FileInfo(calOutputFile);
                        isUnique = !fi.Exists;
                    }
                    if (isUnique)
                    {
                        fi = new FileInfo(calMatrixP3W);
                        isUnique = !fi.Exists;
                    }
                    if (isUnique)
                    {
                        fi = new FileInfo(auditMatrixFile);
                        isUnique = !fi.Exists;
                    }
                    if (isUnique)
                    {
                        fi = new FileInfo(auditOutputFile);
                        isUnique = !fi.Exists;
                    }
                    if (isUnique)
                    {
                        fi = new FileInfo(auditMatrixP3W);
                        isUnique = !fi.Exists;
                    }
                    if (isUnique)
                    {
                        break;
                    }
                }
            }
        }

        // Step 1: Get File from MELDARAWin and Read the file
        public override void startReadTool()
        {
            readingMode = GaugeReadingMode.Info;
            // The file names below use whatever serialNumber already holds, because this method
            // does not assign the field.
            meldaraWinGetSerialNumber();
            genFileNames();
            readGauge(dataFile);
        }

        public void startExportCounts()
        {
            readingMode = GaugeReadingMode.Info;
            // Export runs on this worker thread; doneReading follows whether or not it succeeded.
            exportCounts();
            doneReading();
        }
        public void exportCounts()
        {
            // Set before the export, so it stays true even when the export fails.
            hasShowData = true;
            string comp = "";
            // The progress label is the port name when there is one, otherwise the data file path.
            if (port.port != null)
            {
                comp = port.port;
            }
            else
            {
                comp = dataFile;
            }
            handleData(string.Format("{0} Exporting Counts to {1}\n", comp, countFile));
            // The server receives "dataFile,countFile" as one comma-joined argument: input first,
            // output second.
            if (!meldaraWinSendFile(oleCmdExportCount, dataFile, countFile))
            {
                setError(string.Format("{0} Communications Failed when exporting counts status={1} \n", comp, meldaraWinStatus));
                handleData(errorMsg);
                // Returning here skips loading, so the tool's existing runs and CurrentRunMgr are
                // left as they were.
                readingMode = GaugeReadingMode.Error;
                return;
            }

            // Create a tool to hold the data
            if (tool.dataManager == null)
            {
                // The manager is linked back to its tool; an existing manager is reused, so tool
                // must already be set, as readGauge ensures.
                tool.dataManager = new GaugeDataManager();
                tool.dataManager.gauge = tool;
            }
            handleData(string.Format("{0} Reading Counts file {1}\n", comp, countFile));
            (tool as GWGauge).loadMELDARAWinCounts(countFile, null);
            if (tool.dataManager.gaugeRuns.Count > 0)
            {
                // Only the first loaded run becomes current; any later runs stay in gaugeRuns.
                tool.CurrentRunMgr = tool.dataManager.gaugeRuns[0];
            }
            // If no runs were loaded, CurrentRunMgr keeps its earlier value, which may be
            // null.
            handleData(string.Format("{0} Done Reading [{1}] points.\n", comp, tool.CurrentRunMgr != null ? tool.CurrentRunMgr.cdata.Count : 0));
        }

        public void readGauge(string file)
        {
            // The gauge object is created only on the first read and reused afterwards, so its
            // data manager survives between reads.
            if (tool == null)
            {
                tool = new GWGauge();
                tool.toolIO = this;
                tool.model = "GRCWIN";
                tool.serialNumber = "";
            }
            clearErrors();
            // The directories are created before the server is asked to write the file into them.
            FileHelper.MakeDirectoryStructure(file);
            handleData(string.Format("{0} Begin MELDARAWin Read to file {1}\n", port.port, file));
            if (meldaraWinGetFile(oleCmdReadTool, file))
            {
                // update status
                handleData("Read Gauge OK\n");
                // Opened read-only after the server has finished writing; the using block disposes
                // the stream even if the header read throws.
                using (FileStream f = new FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    BinaryReader r = new BinaryReader(f);
                    r.ReadBytes(160); // Skip Header
                    tool.toolInfoText = Parser.readCString(r, 60);  //  1 line 
                    handleData(tool.toolInfoText);
                    r.Close();
                }
                // Counts are exported on the same thread, so they are loaded before doneReading
                // runs.
                exportCounts();
            }
            else
            {
                setError(string.Format("{0} Reading Gauge Failed", port.port));
                readingMode = GaugeReadingMode.Error;
                handleData(string.Format("{0} MELDARAWin Gauge Communication Failed status={1}\n", port.port, meldaraWinStatus));
            }
            doneReading();
        }

        public void startDownload()
        {
            readingMode = GaugeReadingMode.Download;
            // A fresh run number is picked before each download, so files from earlier runs with
            // the same serial number are not overwritten.
            genFileNames();
            readGauge(dataFile);
            doneReading();
        }

        public override void setAuditMode()
        {
        }

        public override void startCalibrationMode()
        {
            // Two commands in order: programming with argument 1, then start with an empty
            // argument. If the first fails, this method leaves readingMode alone, although an
            // invocation exception is already recorded.
            if (meldaraWinSendCommand(oleCmdGaugeProgramming, null, 1, null))
            {
                if (meldaraWinSendCommand(oleCmdStartTool, null, 0, null))
                {
                    readingMode = GaugeReadingMode.Calibrate;
                }
                else
                {
                    setError(string.Format("{0} MELDARAWin Failed to start", port.port));
                    readingMode = GaugeReadingMode.Error;
                }
            }
        }

        public bool meldaraWinGetFile(int oleCmd, string file)
        {
            // Same call as the two-argument meldaraWinSendFile; the two names differ only in how
            // the file is used.
            return meldaraWinSendCommand(oleCmd, file, 0, null);
        }

        public bool meldaraWinSendFile(int oleCmd, string file)
        {
            return meldaraWinSendCommand(oleCmd, file, 0, null);
        }

        public bool meldaraWinSendFile(int oleCmd, string file, string ofile)
        {
            return meldaraWinSendCommand(oleCmd, file, 0, ofile);
        }

        public bool meldaraWinProgram()
        {
            return meldaraWinSendCommand(oleCmdGaugeProgramming, null, 1, null);
        }

        public bool meldaraWinUpdate()
        {
            return meldaraWinSendCommand(oleCmdUpdateGaugeSettings, auditMatrixP3W, 0, null);
        }

        public bool meldaraWinStartGauge()
        {
            // Seconds -1 and 0 give the same result: with no file, the argument sent is an empty
            // string.
            return meldaraWinSendCommand(oleCmdStartTool, null, -1, null);
        }

        public bool meldaraWinGetSerialNumber()
        {
            return meldaraWinSendCommand(oleCmdGetSerialNumber, null, -1, null);
        }

        public bool meldaraWinSetSerialPort(string comport)
        {
            // The port name takes the file slot, so the server receives it as the string argument.
            return meldaraWinSendCommand(oleCmdSelectSerialPort, comport, -1, null);
        }

        public void meldaraWinCreate()
        {
            if (grcwin == null)
            {
                // GetTypeFromProgID returns null when the ProgID is not registered; grcwin then
                // stays null and every command returns false.
                grcwin_type = Type.GetTypeFromProgID("Metrowin.Application");
                if (grcwin_type != null)
                    grcwin = Activator.CreateInstance(grcwin_type);
            }
        }

        public bool calMatrixCalculation(string filename, string ofile)
        {
            // With a filename the seconds value is not used; the server receives "filename,ofile".
            // With filename null, the integer 1 is sent.
            return meldaraWinSendCommand(oleCmdComputeCalibrationMatrix, filename, 1, ofile);
        }

        public bool calAudit(string filename, string ofile)
        {
            return meldaraWinSendCommand(oleCmdControlCalibration, filename, 1, ofile);
        }
        private bool meldaraWinSendCommand(int oleCmd, string file, int seconds, string ofile)
        {
            // SendCommand always takes exactly two arguments: the command code and one value.
            const int argcount = 2;

            // Creates the server lazily on first use. If creation leaves grcwin null, the command
            // fails without a status update. A failed CreateInstance throws out of this method
            // instead, because the catch below is not reached.
            if (grcwin == null)
            {
                meldaraWinCreate();
                if (grcwin == null)
                    return false;
            }

            if (grcwin_type != null)
            {
                object[] r_args = new object[argcount];
                r_args[0] = oleCmd;
                // Argument rules: if file is set, send file or "file,ofile"; if not and seconds is
                // positive, send the boxed integer; otherwise send an empty string. ofile is
                // dropped when file is null.
                r_args[1] = string.Empty;
                if (file != null)
                {
                    r_args[1] = file;
                    if (ofile != null)
                        r_args[1] += "," + ofile;
                }
                else if (seconds > 0)
                {
                    r_args[1] = seconds;
                }

                try
                {
                    // The server's return value is unboxed as Int16, so any other boxed type
                    // throws here. That lands in the catch, which records the error and returns
                    // false, and meldaraWinStatus keeps its previous value.
                    meldaraWinStatus = (Int16)grcwin_type.InvokeMember("SendCommand",
                      BindingFlags.InvokeMethod, null,
                      grcwin, r_args);
                    // For example, calAudit("a.p3w", "b.txt") sends [205, "a.p3w,b.txt"] and
                    // succeeds only if the server returns 0.
                    return meldaraWinStatus == 0;
                }
                catch (Exception ex)
                {
                    // The message names the port and the numeric command, so the failing operation
                    // can be identified from the log.
                    string msg = string.Format("{0} MELDARAWin Error invoking command {1}: '{2}' ", port.port, oleCmd, ex.Message);
                    setError(msg);
                    handleData(msg);
                }
            }
            // Reached after a caught exception or when grcwin_type is null, so callers cannot tell
            // these failures from a nonzero status.
            return false;
        }
    }
}
