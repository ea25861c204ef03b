/*
 * Appends timestamped lines and hex dumps to a log file under a root folder, and rotates the file
 * through three generations once it reaches a size limit. Each instance keeps one appending
 * StreamWriter on its active file. writeLine and dump_item write under a lock, then compare the
 * file length with maxLogSize and call cycle_log_file. A static defaultLog lets the writeItem
 * helpers log from anywhere; they do nothing while it is null. Failures to open or rotate are
 * shown in a message box.
 */
using System;
using System.Text;

namespace MELDARA.Common
{
    /// <summary>
    /// Summary description for Logger.
    /// </summary>
    public class Logger
    {

        /// <summary>
        /// 
        /// current_log.txt 
        /// previous_log.txt
        /// oldest_log.txt
        /// 
        /// Usage  
        /// 
        /// 
        /// Logger.writeItem("PIP1", "got 1.0 trigger"); - write item
        /// Logger.defaultLog.flush(); -- to force a flush
        /// 
        /// or
        /// Logger log = new Logger("/usr/local/webroot/upload/logs/", "123", 1900000);  -- creates a logger instance named "123".  
        /// write entries - log.write_item("test", "blah blah" , "3b");
        /// Logger.defaultLog = log; -- makes this the defaultLog
        /// 
        /// log.logging_off(); -- turns it off
        /// </summary>
        /// 

        public string logRoot = ".\\logs\\";
        public DateTime curr_time;
        /// <summary>
        /// True only while logwriter is open. While it is false, writes are dropped without error.
        /// </summary>
        public bool logging = false;
        /// <summary>
        /// Full paths, built by setFiles from logRoot plus the *Name fields below.
        /// </summary>
        string activeLog = "current_log.txt";
        string previousLog = "previous_log.txt";
        string oldestLog = "oldest_log.txt";

        /// <summary>
        /// File names only. With an appname such as "123", the first constructor changes them to
        /// current_log_123.txt and so on.
        /// </summary>
        string activeLogName = "current_log.txt";
        string previousLogName = "previous_log.txt";
        string oldestLogName = "oldest_log.txt";

        string appName = "";
        System.IO.StreamWriter logwriter = null;
        System.IO.FileInfo currFile = null;
        /// <summary>
        /// This string holds status text naming the current holder of the lock; it is also shown
        /// when cycling fails.
        /// </summary>
        string logLock = "Unlocked";
        /// <summary>
        /// Guards the writer and the lock text. cycle_log_file takes the same lock, so a rotation
        /// cannot run in the middle of a write.
        /// </summary>
        private readonly object logSync = new object();

        /// <summary>
        /// Size in bytes at which the active file is rotated. Both constructors replace this
        /// default.
        /// </summary>
        public int maxLogSize = 500000;


        /// <summary>
        /// Shared instance used by the static writeItem methods. The constructors do not set it, so
        /// callers assign it themselves.
        /// </summary>
        public static Logger defaultLog = null;

        /// <summary>
        /// A null or empty appname keeps the plain file names. Logging starts only when logrootpath
        /// is non-null; "./" is turned into ".", and setFiles later adds a trailing backslash.
        /// </summary>
        public Logger(string logrootpath, string appname, int maxlogsize)
        {
            appName = appname;

            if (appname != null)
            {
                if (appname.Length > 0)
                {
                    activeLogName = string.Format("current_log_{0}.txt", appname);
                    previousLogName = string.Format("previous_log_{0}.txt", appname);
                    oldestLogName = string.Format("oldest_log_{0}.txt", appname);
                }
            }

            if (logrootpath != null)
            {
                if (logrootpath.Equals("./"))
                {
                    logrootpath = ".";
                }

                logRoot = logrootpath.Trim();

                logging_on();
            }

            maxLogSize = maxlogsize;

            // Runs even with a null root, so the paths and currFile then point at the default
            // .\logs\ folder, with logging left off.
            setFiles();
        }

        /// <summary>
        /// Behaves like the other constructor without an appname, so the plain file names are used
        /// and "./" is not converted.
        /// </summary>
        public Logger(string logrootpath, int maxlogsize)
        {
            if (logrootpath != null)
            {
                logRoot = logrootpath.Trim();

                logging_on();
            }

            maxLogSize = maxlogsize;

            setFiles();
        }


        /// <summary>
        /// Writes a header, then one row per 16 bytes: 32 hex digits followed by the same bytes as
        /// text. Bytes below 32 or from 127 up appear as '.'. A short final row is padded with zero
        /// bytes. Example: len 20 gives two rows, the second holding 4 data bytes and 12 padding
        /// bytes shown as 00 and '.'.
        /// </summary>
        public void dump_item(string writer, byte[] data, int len)
        {
            StringBuilder dbuf = new StringBuilder();

            dbuf.AppendFormat("Time= {0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            dbuf.AppendFormat("{0} ", writer);
            dbuf.AppendFormat(" Dump {0} Bytes\r\n", len);

            if (logging && logwriter != null)
            {
                lock (logSync)
                {
                    logwriter.Write(dbuf.ToString());

                    for (int b = 0; b < len; b += 16)
                    {
                        StringBuilder buff = new StringBuilder();
                        StringBuilder hexedbuff = new StringBuilder();

                        buff.Clear();
                        hexedbuff.Clear();

                        for (int f = b; f < b + 16; f++)
                        {
                            byte w;

                            if (f < len)
                            {
                                w = data[f];
                            }
                            else
                            {
                                w = 0;
                            }

                            hexedbuff.AppendFormat("{0:x2}", w);

                            if (w >= 127 | w < 32)
                            {
                                w = 46;
                            }

                            buff.Append((char)w);

                        }

                        logwriter.Write("   {0}     {1}\r\n", hexedbuff.ToString(), buff.ToString());
                    }

                    logwriter.Flush();
                    logLock = "Unlocked";
                }

                // currFile.Length is the value cached at the last Refresh, which only writeLine
                // performs.
                if (currFile.Length >= maxLogSize)
                {
                    cycle_log_file();
                }
            }
        }


        // Default logger here
        public static void writeItem(string writer, string msg)
        {
            if (defaultLog != null)
            {
                defaultLog.write_item(writer, msg);
            }
        }

        public static void writeItem(string writer, string msg, string task)
        {
            if (defaultLog != null)
            {
                defaultLog.write_item(writer, msg, task);
            }
        }

        /// <summary>
        /// Each blank line goes through writeLine, so it counts toward rotation like any other
        /// entry.
        /// </summary>
        public void write_blanks(int count)
        {
            for (int j = 0; j < count; j++)
            {
                writeLine("blanks", "");
            }
        }

        public void write_item(string writer, string msg)
        {
            write_item(writer, msg, notask);
        }

        /// <summary>
        /// Marks "no task". write_item leaves out the Task= field when task equals "none".
        /// </summary>
        string notask = "none";

        /// <summary>
        /// Builds Time=, Source= padded to 12 characters, Task= (empty when there is none) and
        /// Msg=, joined by single spaces. A null task throws when compared with "none".
        /// </summary>
        public void write_item(string writer, string msg, string task)
        {

            string t = "Time=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            string w = "Source=" + writer;

            string ms = "Msg=" + msg;

            string ts = "";

            if (!task.Equals("none"))
                ts = "Task=" + task;

            string wbuf = string.Format("{0} {1} {2} {3}", t, w.PadRight(12), ts, ms);

            writeLine(writer, wbuf);

        }

        /// <summary>
        /// lockmsg only labels the lock text shown if rotation fails. Refresh updates the cached
        /// length after each line, so the size check sees the new size; that check runs after the
        /// lock is released.
        /// </summary>
        public void writeLine(string lockmsg, string line)
        {
            if (logging && logwriter != null)
            {
                lock (logSync)
                {
                    logLock = "Locked by " + lockmsg;

                    logwriter.WriteLine(line);
                    currFile.Refresh();

                    logLock = "Unlocked";
                }

                if (currFile.Length >= maxLogSize)
                {
                    cycle_log_file();
                }
            }

        }


        /// <summary>
        /// Adds a trailing backslash before joining. Example: "logs" becomes "logs\", and the
        /// active file becomes "logs\current_log.txt".
        /// </summary>
        private void setFiles()
        {
            // Check on logRoot
            if (!logRoot.EndsWith("\\"))
            {
                logRoot += "\\";
            }

            activeLog = logRoot + activeLogName;
            previousLog = logRoot + previousLogName;
            oldestLog = logRoot + oldestLogName;

            currFile = new System.IO.FileInfo(activeLog);
        }

        /// <summary>
        /// Copies previous over oldest first, then closes the writer so the active file can be
        /// copied to previous and deleted. logging_on then opens a new empty active file. Any
        /// exception shows the lock holder in a message box and turns logging off.
        /// </summary>
        private void cycle_log_file()
        {
            try
            {
                
                lock (logSync)
                {
                    logLock = "Locked for cycling";
                    if (System.IO.File.Exists(previousLog))
                        System.IO.File.Copy(previousLog, oldestLog, true);

                    if (System.IO.File.Exists(activeLog))
                    {
                        logging_off();
                        System.IO.File.Copy(activeLog, previousLog, true);
                        System.IO.File.Delete(activeLog);
                        logging_on();
                    }

                    logLock = "Unlocked";
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Unable to cycle the log files, logging turned off" + "\n\n" + "Lock held by: " + logLock + "\n\n" + e.ToString(), "Error cycling log files", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                logging_off();
            }
        }

        /// <summary>
        /// Does nothing while already logging. Otherwise it creates missing folders and opens the
        /// active file for appending with AutoFlush. If opening fails, a message box is shown and
        /// logging stays off.
        /// </summary>
        public void logging_on()
        {

            if (!logging)
            {
                if (logRoot == null)
                {
                    logging = false;

                    return;
                }

                setFiles();

                MakeDirectoryStructure(activeLog);

                if (logwriter == null)
                {
                    try
                    {
                        logwriter = new System.IO.StreamWriter(activeLog, true);
                        logwriter.AutoFlush = true;
                    }
                    catch
                    {
                        System.Windows.Forms.MessageBox.Show("Log file is locked by another instance of the application.");
                    }
                }

                if (logwriter != null)
                {
                    logging = true;
                }
                else
                {
                    logging = false;
                }

            }

        }

        public void flush()
        {
            if (logwriter != null)
            {
                logwriter.Flush();
            }
        }

        /// <summary>
        /// Closes and drops the writer only when logging is on, so a second call does nothing.
        /// </summary>
        public void logging_off()
        {
            if (logging)
            {
                logging = false;

                if (logwriter != null)
                {
                    logwriter.Close();
                    logwriter = null;
                }
            }

        }

        /// <summary>
        /// Handles the parent path first, so each missing folder is created from the top down.
        /// </summary>
        private void MakeDirectoryStructure(string newpath)
        {
            System.IO.FileInfo f = new System.IO.FileInfo(newpath);

            if (!f.Directory.Exists)
            {
                MakeDirectoryStructure(f.DirectoryName);
                System.IO.Directory.CreateDirectory(f.DirectoryName);
            }
        }
    }

}
