using IWshRuntimeLibrary;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Windows.Forms;

namespace MELDARA.Common
{
    /// <summary>
    /// Runs one step of a self-update. The application calls it with Step_Test. If the network copy
    /// is newer, the updater is launched from a temporary folder, and that updater then copies the
    /// files into the install directory and starts the new program. Results are reported through
    /// ErrorMessage, ThereWasAnError, WillRunUpdate and NewUpdateExists rather than exceptions.
    /// </summary>
    public class ManageApplicationUpdate
    {
        public string ErrorMessage
        {
            get { return sErrorMessage; }
            private set { sErrorMessage = value; }
        }

        public bool ThereWasAnError
        {
            get { return bThereWasAnError; }
            private set { bThereWasAnError = value; }

        }
        public bool WillRunUpdate
        {
            get { return bWillRunUpdate; }
            private set { bWillRunUpdate = value; }
        }
        public bool NewUpdateExists
        {
            get { return bNewUpdateExists; }
            private set { bNewUpdateExists = value; }
        }
        /// <summary>
        /// Holds the last exception text from CopyDirectory and is included in the copy failure
        /// message.
        /// </summary>
        public string sCopyDirError = ""; //For testing;


        private string sErrorMessage = "";

        //This file name which we look up to determine if there is a newer version of the package available if thre is a new update
        private string versionfilename = @"\MELDARA_Version.txt";
        private string sVersionreadfromnet = "0.0";     //version from the http server (the nework)
        private string sVersionofexetoupdate = "0.0";   //The version of this exe when starting the update procedures
        private string sVersionofexeafterupdate = "0.0";// Is the version of the package after it has been updated
        private string installDirectory = "";
        private string dirCurrentAppDirectory = ""; //This is the directory that the this process was started from
        private string dirToCopy = "";              //the working directory we run the program form
        private string dirTempWork = "";            //This is dirToCopy + _tmp - tmp directory we copy to before we run the updater

        private string mbaseuri = "";               //This is the base URI were the dirToCopy is located
        private string sourceDir = "";              // mbaseuri\dirToCopy
        private string destDir = "";                //installDirectory\dirToCopy
        private string tmpDir = "";                 //the running directory of the updater process
        private string new_pgm = "";                //This is the name of the new executable to run
        private string pgm_to_run = "";             // This is where the new file will reside
        private string pgm_source = "";             //Where the new file resides (including the network uri)
        private string pgm_update = "";             //The name of the updater process
        public string pgmName = "";              //This is the name of the executable
        public string pgmDir = "";   //This is the exe's directory
        private TypeOfUpdate currentState;
        private bool bThereWasAnError;
        private bool bWillRunUpdate;
        private bool bNewUpdateExists;

        private const string TempSuffix = "_tmp";
        private const string UpdateExe = @"\MELDARA_Update.exe";
        private const string CommonDll = @"\MELDARA.Common.dll";
        private const string grcwrk = @"\meldara_wrk";

        public enum TypeOfUpdate
        {
            Step_Test,          //Invoke update process and stop: decide if we need an update
            Step_Update,    //Invoke , Start process in the new working temporary direction (i.e., \grcpanel_tmp)
            Step_Finish     //Invoke, open the new program at the final destination, i.e., termial
        }

        ///The constructor - test to see if we need to run an update: then update. When finished runs the program, otherwise returns to that program
        public ManageApplicationUpdate(string suri, string sPgmName, string sDirToCopy, TypeOfUpdate etou = TypeOfUpdate.Step_Test, string sversionfilename = @"\MELDARA_Version.txt")
        {
            try
            {
                InitializeUpdateManagement(suri, sPgmName, sDirToCopy, etou, sversionfilename);

                InitializeDebugFile();
                WriteToDebugFile("Constructor ManageApplicationUpdate(" + suri.ToString() + ", " + sPgmName.ToString() + ", " + sDirToCopy.ToString() + ", " + etou.ToString() + ", " + sversionfilename + ")");
                if (UpdateIsNeeded())   //if currentState is TypeOfUpdate.Step_Test we need to inspect the versions
                {
                    //We need to update: Update can be done in several way. In Step #1 we call the update program and the update program itself copies files to the installation directory
                    if (currentState == TypeOfUpdate.Step_Test)  //it is Test, 
                    {
                        // The updater and MELDARA.Common.dll must be in tmpDir before the updater
                        // starts. It runs from there so that the files in destDir can be
                        // overwritten.
                        BuildTempWorkDir();                 //Needed in all cases
                        StartUpdateInItsOwnProcess();       //Now we need to update this package and we do so in its own process;
                        // Set once the launch call returns. StartProcess returns quietly when the
                        // file is missing, so this flag does not prove the updater started.
                        WillRunUpdate = true;
                    }
                    else
                    {
                        BuildInstallDirectoryIfNeeded();
                        //We need copy our files to the installation directory -

                        if (CopyDirectory(sourceDir, destDir))
                        {
                            RunFinish();
                        }
                        else
                        {
                            ThereWasAnError = true;
                            ErrorMessage = "Program update failed copying " + sourceDir + " to " + destDir + ": " + sCopyDirError;
                            WriteToDebugFile(ErrorMessage);
                        }
                    }
                    WriteToDebugFile("dirCurrentAppDirectory: " + dirCurrentAppDirectory + ", installDirectory: " + installDirectory);
                }
                else  //No need to update
                {
                    // Removes a leftover updater directory from an earlier run.
                    RemoveTempWorkingDirectory();
                }
                WriteToDebugFile("about to close this program, " + Process.GetCurrentProcess().ProcessName + ".exe, " + System.DateTime.Now.ToLongTimeString());
            }
            catch (Exception ex)
            {
                // Every exception, including a null argument reaching the log line above, is
                // turned into ThereWasAnError and ErrorMessage. The constructor itself does not
                // throw.
                ThereWasAnError = true;
                ErrorMessage = "Issue occurred: " + ex.ToString();
                WriteToDebugFile(ErrorMessage);
            }

        }

        #region initialize constructor, then decide if we need to load an update
        private void InitializeUpdateManagement(string suri, string sPgmName, string sDirToCopy, TypeOfUpdate etou, string sversionfilename)
        {
            dirCurrentAppDirectory = Environment.CurrentDirectory;
            dirToCopy = sDirToCopy;                             //the working directory we run the program form
            // Paths are joined by plain concatenation, so sDirToCopy, versionfilename and the
            // constants must start with a backslash. For example, suri "\\server\share" and
            // sDirToCopy "\app" give sourceDir "\\server\share\app", destDir
            // "<LocalAppData>\meldara_wrk\app" and tmpDir "<LocalAppData>\meldara_wrk\app_tmp".
            dirTempWork = dirToCopy + TempSuffix;               //This is dirToCopy + _tmp - tmp directory we copy to before we run the updater
            // The install root is per user: LocalApplicationData plus \meldara_wrk.
            installDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + grcwrk;
            destDir = installDirectory + dirToCopy;             //installDirectory\dirToCopy
            tmpDir = installDirectory + dirTempWork;            //tmpDir is the folder that holds the updater;
            mbaseuri = suri;                                    //This is the base URI were the dirToCopy is located
            sourceDir = mbaseuri + dirToCopy;                   // mbaseuri\dirToCopy
            // In Step_Test the running process is the application itself, so its own name is used
            // and sPgmName is ignored. In the later steps the running process is the updater, so
            // the name has to come from the argument.
            pgmName = etou == TypeOfUpdate.Step_Test ? Process.GetCurrentProcess().ProcessName : sPgmName;
            new_pgm = @"\" + pgmName + ".exe";                  //This is the name of the new executable to run
            pgm_to_run = destDir + new_pgm;                     // This is where the new file will reside
            pgm_source = sourceDir + new_pgm;                   //Where the new file resides (including the network uri)
            pgm_update = tmpDir + UpdateExe;                    //The name of the updater process
            currentState = etou;
            versionfilename = sversionfilename;
            ErrorMessage = "";
            // Resets all status flags so that every instance starts from a clean state.
            NewUpdateExists = ThereWasAnError = WillRunUpdate = false;
            sVersionofexeafterupdate = sVersionofexetoupdate = "0.0";
        }
        /// <summary>
        /// This is the business logic determining if we need to update this program by comparing the version of the program in the network
        /// </summary>
        /// <returns></returns>
        private bool UpdateIsNeeded()
        {
            bool bNeed = false;

            WriteToDebugFile("Starting UpdateIsNeeded()");
            if (currentState == TypeOfUpdate.Step_Test)
            {
                try
                {
                    // Step #1 read the version of the program in the network (string)
                    sVersionreadfromnet = GetVersionOfThisExe(pgm_source);
                    // Step #2 get this version number (string)
                    sVersionofexetoupdate = GetVersionOfThisExe(); //we could have used the sVersionreadfromnet here since this program is always updated
                    // Step #3 if the network version is greater than this version, return true
                    if (LeftVersionStringIsGreaterThanRight(sVersionreadfromnet, sVersionofexetoupdate))
                    {
                        bNeed = true;
                    }
                }
                catch (Exception ex)
                {
                    // On failure the method returns false, so the application keeps running
                    // unchanged and reports the error.
                    String sex = ex.ToString();
                    ErrorMessage = "Exception checking for Application update: " + sex;
                    ThereWasAnError = true;
                    //we will return a false;
                }
            }
            else
            {
                // Step_Update and Step_Finish skip the comparison and always update, because they
                // only run after a Step_Test has found a newer version.
                bNeed = true;
            }
            return bNeed;
        }
        private void RunFinish()
        {
            CreateDesktopShortcutToNewProgram(pgm_to_run);
            // Started without waiting, so this process can end while the new program keeps
            // running.
            StartProcess(pgm_to_run, sworkingDir: destDir, bWaitForEnd: false, killifnotresponding: false);
            WriteToDebugFile("RunFinish() just ended");
        }
        /// <summary>
        /// Makes sure the top installation directory (for this computer), exists. Note: AddDesktopShortcut makes sure the Desktop directory exists
        /// i.e., installDirectory = C:\Users\UID\AppData\Local\meldara_wrk
        /// </summary>
        private void BuildInstallDirectoryIfNeeded()
        {
            // Creates the top-level meldara_wrk folder before destDir is filled beneath it.
            if (!Directory.Exists(installDirectory))
            {
                Directory.CreateDirectory(installDirectory);
            }
        }
        private bool BuildTempWorkDir()
        {
            bool bOkay = false;
            string localfile = tmpDir + UpdateExe;
            string localfile2 = tmpDir + CommonDll;

            // Clears any updater left by an earlier run before the fresh copy.
            RemoveTempWorkingDirectory();           //Get rid of the temporary directory if it already exisits;

            if (!Directory.Exists(tmpDir))
            {
                Directory.CreateDirectory(tmpDir);
            }
            File.Copy(sourceDir + UpdateExe, localfile, true);
            File.Copy(sourceDir + CommonDll, localfile2, true);
            if (Directory.Exists(tmpDir) && File.Exists(localfile) && File.Exists(localfile2))
            {
                bOkay = true;
            }
            return bOkay;
        }
        private void RemoveTempWorkingDirectory()
        {
            if (Directory.Exists(tmpDir))
            {
                File.Delete(tmpDir + UpdateExe);    //get rid of the updater.exe
                File.Delete(tmpDir + CommonDll);    //get rid of MELDARA.Common.dll
                Directory.Delete(tmpDir, true);         //Get ride of the temporary directory
            }

        }
        /// <summary>
        /// Now we need to update this by invoking the updater from tmpDir so this program can be replaced
        /// </summary>
        private void StartUpdateInItsOwnProcess()
        {
            // Only pgmName and dirToCopy are quoted, so the base URI must contain no spaces to
            // stay one argument.
            string s = mbaseuri + " \"" + pgmName + "\" \"" + dirToCopy + "\" ";
            currentState.ToString();

            WriteToDebugFile(
                "pgm_update: " + pgm_update + Environment.NewLine + "tmpDir: " + tmpDir + Environment.NewLine + "Arguments: " + s);
            StartProcess(pgm_update, sworkingDir: tmpDir, sarg: s);
        }
        /// <summary>
        /// Starts the newly installed program if its version equals the version read from the network
        /// </summary>
        /// <param name="pgm_to_run"></param>
        /// <returns></returns>
        private bool RunNewlyInstalledProgram(string pgm_to_run)
        {
            bool bOkay = false;
            string sversion = GetVersionOfThisExe(pgm_to_run);

            WriteToDebugFile("version of , " + pgm_to_run + " is " + sversion + ", time = " + System.DateTime.Now.ToLongTimeString());
            if (sVersionreadfromnet == sversion)      //Now we have to have the versions euqal
            {
                StartProcess(pgm_to_run, sworkingDir: destDir);
                bOkay = true;
            }
            else
            {
                ErrorMessage = "Program update failed: " + Environment.NewLine + "Installed version: " + sversion + Environment.NewLine + "New intended version: " + sVersionreadfromnet;
                ThereWasAnError = true; //likely because the file wasn't copied
            }
            return bOkay;
        }
        /// <summary>
        /// Computes the file name of the new program to be run name and installs a desktop shortcut to it
        /// </summary>
        /// <param name="pgm_to_run"></param>
        private void CreateDesktopShortcutToNewProgram(string pgm_to_run)
        {
            WriteToDebugFile("CreateDesktopShortcut(" + pgm_to_run + ")");
            string shortwithext = "";
            string desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            // The shortcut name runs from the last backslash up to the first ".exe", keeping the
            // backslash. For example "...\app\Tool.exe" gives "<CommonDesktop>\Tool.lnk". The
            // shortcut goes on the all-users desktop.
            int index = pgm_to_run.LastIndexOf('\\');
            if (index > 0)
            {
                int braceindex = pgm_to_run.IndexOf(".exe");
                string shortprogram = pgm_to_run.Substring(index, braceindex - index);
                shortwithext = desktopDir + shortprogram + ".lnk";
            }
            else
            {
                return;
            }
            // Shortcut failures are only logged, so RunFinish still starts the new program.
            try
            {
                // An existing shortcut is deleted first so that the new target, working directory
                // and icon replace the old ones.
                if (System.IO.File.Exists(shortwithext))
                {
                    System.IO.File.Delete(shortwithext);
                }
                //Now carete the icon to the new program
                int indexdir = pgm_to_run.LastIndexOf('\\');
                string awork = "";
                if (indexdir > 0)
                    awork = pgm_to_run.Substring(0, indexdir); // create a working directo

                //Create a shortcut for this file

                WshShell wshShell = new WshShell();
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wshShell.CreateShortcut(shortwithext);
                shortcut.TargetPath = pgm_to_run;
                shortcut.WorkingDirectory = awork;
                shortcut.IconLocation = pgm_to_run;
                shortcut.Save();
            }
            catch (Exception ex)
            {
                string sex = ex.ToString();
                WriteToDebugFile("Create shortcut exception " + sex);
            }
        }
        #endregion

        #region handle version numbers
        /// <summary>
        /// This method looks a the version of the app we have installed and return true of the network version is greater
        /// </summary>
        /// <param name="sVLeft"></param>
        /// <param name="sVRight"></param>
        /// <returns></returns>
        private bool LeftVersionStringIsGreaterThanRight(string sVLeft, string sVRight)
        {
            bool bOkay = false;
            string[] va = sVLeft.Split(new Char[] { '.' });
            string[] vb = sVRight.Split(new Char[] { '.' });


            if (va.Length > vb.Length && vb.Length != 0)
            {
                bOkay = true;       //This means we found something for VA not in VB
            }
            else
            {
                if (va.Length == vb.Length && vb.Length != 0)
                {
                    for (int i = 0; i < vb.Length; i++)
                    {
                        int vai = 0; int vbi = 0;
                        if (int.TryParse(va[i], out vai) && int.TryParse(vb[i], out vbi))
                        {
                            if (vai > vbi)
                            {
                                bOkay = true;
                                break;
                            }
                            else
                            {
                                if (vai == vbi)
                                {
                                    continue;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else
                            break;
                    }

                }
            }

            return bOkay;
        }
        private string GetAvailableNetworkVersion()
        {
            string s = "0.0.0";
            try
            {
                using (WebClient wc = new WebClient())
                {
                    string vfile = mbaseuri + dirToCopy + versionfilename;
                    s = wc.DownloadString(vfile);
                }
            }
            catch (Exception ex)
            {
                ThereWasAnError = true;
                ErrorMessage = ex.ToString();
            }
            return s;
        }
        private string GetVersionOfThisExe(string exepath = "")
        {
            string s = "0.0.0.0";
            try
            {
                s = FileVersionInfo.GetVersionInfo((exepath.Length > 0) ? exepath : Process.GetCurrentProcess().ProcessName + ".exe").FileVersion;
            }
            catch
            {
            }
            return s;
        }
        #endregion

        /// <summary>
        /// Just start a process
        /// </summary>
        /// <param name="destFile"></param>
        private static void StartProcess(string destFile, string sworkingDir = "", string sarg = "", bool bWaitForEnd = false, bool killifnotresponding = false)
        {
            // A missing file is not reported to the caller.
            if (!File.Exists(destFile))
            {
                return;
            }
            var startInfo = new ProcessStartInfo();
            startInfo.FileName = destFile;
            // Arguments or working directories of one character or less are ignored.
            if (sarg.Length > 1)
            {
                startInfo.Arguments = sarg;
            }
            if (sworkingDir.Length > 1)
            {
                startInfo.WorkingDirectory = sworkingDir;
            }
            var proc = Process.Start(startInfo);
            if (bWaitForEnd)
            {
                try
                {
                    // WaitForInputIdle throws InvalidOperationException for a process with no
                    // message loop. The exception is caught so the wait for exit still happens.
                    proc.WaitForInputIdle();
                }
                catch (InvalidOperationException idleex)
                {
                    string s = idleex.ToString();
                }
                proc.WaitForExit();
                if (proc.HasExited)
                {
                    proc.Close();
                }
            }
            if (killifnotresponding)
            {
                if (!proc.HasExited)
                {
                    bool bKill = true;
                    if (proc.Responding)
                    {
                        if (!proc.CloseMainWindow())
                        {
                            if (proc.HasExited)
                            {
                                bKill = false;
                            }
                        }
                        else
                        {
                            proc.Close();
                        }
                    }
                    if (bKill)
                    {
                        proc.Kill();
                    }
                }
            }


        }

        #region Utilities - we perhaps want to put these in common
        /// <summary>
        /// This method accepts two strings representing the paths to 
        /// two directories.  Method copies one directory and everything under
        /// into a new directory including an existing directory; overwrites any 
        /// existing data without prompting the user.
        /// </summary>
        /// <param name="sourceDirName"></param>
        /// <param name="destDirName"></param>
        /// <returns></returns>
        private bool CopyDirectory(string sourceDirName, string destDirName)
        {
            WriteToDebugFile("CopyDirectory(" + sourceDirName + ", " + destDirName + ")");
            bool bOkay = true;
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            // A missing source returns false without touching sCopyDirError. The caller's message
            // then shows whatever text that field already held.
            if (!dir.Exists)
            {
                return false;
            }

            try
            {

                if (!Directory.Exists(destDirName))
                {
                    Directory.CreateDirectory(destDirName);
                }

                // Existing files are overwritten. Files are copied before the subdirectories, and
                // the first subdirectory that fails stops the rest.
                foreach (FileInfo fi in dir.GetFiles())
                {
                    string targetFileName = Path.Combine(destDirName, fi.Name);
                    fi.CopyTo(targetFileName, true);
                }

                foreach (DirectoryInfo di in dir.GetDirectories())
                {
                    string targetDirName = Path.Combine(destDirName, di.Name);
                    bOkay = CopyDirectory(di.FullName, targetDirName);
                    if (!bOkay)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                string sex = ex.ToString();
                // Keeps the exception text for the caller's error message, because this method
                // only returns a bool.
                sCopyDirError = sex;
                bOkay = false;
            }
            return bOkay;
        }

        private void InitializeDebugFile()
        {
        }
        private void WriteToDebugFile(string s, string debugFileName = "")
        {
        }
        #endregion
    }
}
