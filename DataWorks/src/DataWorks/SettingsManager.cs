/*
 * Keeps settings as an ordered list of mutable type/key/value rows and persists them to a text
 * file under the local application data folder, one row per line as Type=Key=Value. LoadSettings
 * appends the file's rows and reports false when the file is missing or its File/Version row
 * differs from DatVersion, which tells the caller to rebuild defaults. Callers change rows in
 * place or through addSetting and updateSetting, then SaveSettings rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DataWorks
{
    public class SettingsManager
    {
        /// <summary>
        /// Compared as a double with the stored File/Version value; any difference makes
        /// LoadSettings return false.
        /// </summary>
        public double DatVersion = 6.4;

        public List<SettingsKeyPair> settingValues = new List<SettingsKeyPair>();

        private string SettingsFile = String.Format("{0}\\{1}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Taldetra-MELDARA\\DataWorks\\Settings.dat");

        /// <summary>
        /// Set by ReadSettings on a version mismatch and read by LoadSettings.
        /// </summary>
        private bool needsUpdated;


        public SettingsManager()
        {
            clear();
        }

        public void clear()
        {
        }

        private bool checkIfSettingsFileExits()
        {
            if (!File.Exists(SettingsFile) || !Directory.Exists(Path.GetDirectoryName(SettingsFile)))
            {
                return false;
            }
            return true;
        }

        public bool LoadSettings()
        {
            if (!checkIfSettingsFileExits())
                return false;
            ReadSettings();
            if (needsUpdated)
                return false;
            return true;
        }

        /// <summary>
        /// An empty list returns false and leaves any existing file untouched; otherwise the file
        /// is overwritten, not appended to.
        /// </summary>
        public bool SaveSettings()
        {
            if (settingValues.Count == 0)
            {
                return false;
            }
            if (!Directory.Exists(Path.GetDirectoryName(SettingsFile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            }
            using (StreamWriter outputFile = new StreamWriter(SettingsFile, false))
            {
                foreach (SettingsKeyPair setting in settingValues)
                {
                    // For example, the values Settings, HideComMessage and False become
                    // Settings=HideComMessage=False; a value that holds '=' survives because
                    // reading splits each line into at most three parts.
                    outputFile.WriteLine(String.Format("{0}={1}={2}",
                        setting.SettingType,
                        setting.Key, setting.Value));
                }
            }
            return true;
        }

        /// <summary>
        /// Rows are appended to settingValues rather than replacing it.
        /// </summary>
        private void ReadSettings()
        {
            string line = "";
            using (StreamReader inputFile = new StreamReader(SettingsFile))
            {
                while ((line = inputFile.ReadLine()) != null)
                {
                    // Assumes at least two '=' per line; everything after the second belongs to the
                    // value, and a line with fewer parts throws IndexOutOfRangeException.
                    string[] values = line.Split(new char[] { '=' }, 3);
                    SettingsKeyPair setting = new SettingsKeyPair();
                    setting.SettingType = values[0];
                    setting.Key = values[1];
                    setting.Value = values[2];
                    settingValues.Add(setting);
                }
            }

            bool newSetting = true;
            foreach (SettingsKeyPair setting in settingValues)
            {
                if (setting.SettingType.Equals("File") && setting.Key.Equals("Version"))
                {
                    if (DatVersion != Convert.ToDouble(setting.Value))
                    {
                        needsUpdated = true;
                    }
                    newSetting = false;
                    break;
                }
            }
            // A file without a version row gets one appended and is rewritten, and it counts as
            // current because needsUpdated stays unset.
            if (newSetting)
            {
                SettingsKeyPair setting = new SettingsKeyPair();
                setting.SettingType = "File";
                setting.Key = "Version";
                setting.Value = DatVersion.ToString();
                settingValues.Add(setting);
                SaveSettings();
            }
        }

        public void addSetting(string settingType, string key, string value)
        {
            SettingsKeyPair keyValuePair = new SettingsKeyPair();
            keyValuePair.SettingType = settingType;
            keyValuePair.Key = key;
            keyValuePair.Value = value;

            settingValues.Add(keyValuePair);
        }

        /// <summary>
        /// Returns the stored row objects, so changing them changes settingValues.
        /// </summary>
        public List<SettingsKeyPair> retrieveSettings(string settingType, string key)
        {
            List<SettingsKeyPair> values = new List<SettingsKeyPair>();

            foreach (SettingsKeyPair setting in settingValues)
            {
                if (setting.SettingType.Equals(settingType) && setting.Key.Equals(key))
                {
                    values.Add(setting);
                }
            }

            return values;
        }

        /// <summary>
        /// Every matching row is updated, and the file is saved even when no row matches.
        /// </summary>
        public void updateSetting(string settingType, string key, string value)
        {
            foreach (SettingsKeyPair setting in settingValues)
            {
                if (setting.SettingType.Equals(settingType) && setting.Key.Equals(key))
                {
                    setting.Value = value;
                }
            }
            SaveSettings();
        }
    }

    /// <summary>
    /// A class, so rows changed through a foreach variable or a retrieveSettings result change the
    /// list itself.
    /// </summary>
    public class SettingsKeyPair
    {
        public string SettingType;
        public string Key;
        public string Value;
    }
}
