using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MELDARA.Cal
{
    /// <summary>
    /// One pressure point held by the dead-weight tester: when it started and finished, the point
    /// asked for, the pressure and temperature measured and the ambient pressure. duration is in
    /// minutes.
    /// </summary>
    public class ExtTempPressDtl
    {
        public DateTime started = DateTime.MinValue, finished = DateTime.MinValue;
        public double pressPoint, pressure, temperature, ambPress;
        public double duration;
    }

    /// <summary>
    /// A dead-weight tester run read from its file. Lines "Comments=..." and "TempPoint=..." (deg C)
    /// head the file; every other line is "started,finished,pressPoint,pressure,temperature,ambPress".
    /// Lines starting with '#' are skipped.
    /// </summary>
    public class ExtTempPress
    {
        /// <summary>Folder of the tester's logs, one "&lt;id&gt;.log" per run.</summary>
        public static string logFolder = "";
        public string fileName;
        public string comments = "";
        public DateTime startDate = DateTime.MinValue;
        public double tempPoint = double.NaN;
        public List<ExtTempPressDtl> data = new List<ExtTempPressDtl>();

        public void importDWT(string file)
        {
            fileName = file;
            CultureInfo ci = CultureInfo.InvariantCulture;
            data.Clear();
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                int eq = line.IndexOf('=');
                if (eq > 0 && line.IndexOf(',') < 0)
                {
                    string key = line.Substring(0, eq).Trim().ToLower();
                    string val = line.Substring(eq + 1).Trim();
                    if (key == "comments") comments = val;
                    else if (key == "temppoint") tempPoint = double.Parse(val, ci);
                    continue;
                }
                string[] f = line.Split(',');
                ExtTempPressDtl d = new ExtTempPressDtl();
                d.started = DateTime.Parse(f[0].Trim(), ci);
                if (f[1].Trim().Length > 0) d.finished = DateTime.Parse(f[1].Trim(), ci);
                d.pressPoint = double.Parse(f[2], ci);
                d.pressure = double.Parse(f[3], ci);
                d.temperature = double.Parse(f[4], ci);
                d.ambPress = f.Length > 5 ? double.Parse(f[5], ci) : 14.7;
                if (d.finished != DateTime.MinValue) d.duration = d.finished.Subtract(d.started).TotalMinutes;
                data.Add(d);
            }
            data.Sort((x, y) => DateTime.Compare(x.started, y.started));
            if (data.Count > 0) startDate = data[0].started;
        }

        /// <summary>
        /// Reads the tester's log of run id (a Q number) from logFolder.
        /// </summary>
        public void importDWTLog(string id)
        {
            importDWT(Path.Combine(logFolder, id + ".log"));
        }

        /// <summary>
        /// The TempPoint line, or else the mean measured temperature rounded to a whole degree.
        /// </summary>
        public double getTempPoint()
        {
            if (!double.IsNaN(tempPoint) || data.Count == 0) return double.IsNaN(tempPoint) ? 0 : tempPoint;
            double sum = 0;
            foreach (ExtTempPressDtl d in data) sum += d.temperature;
            return Math.Round(sum / data.Count);
        }
    }
}
