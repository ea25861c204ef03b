/*
 * Holds the application-wide state: a lazily created single instance whose constructor loads
 * persisted settings, then sets up the data folders, the default log, optional ODBC connections
 * and the export path. Settings live in a SettingsManager list of type/key/value rows.
 * LoadSettings copies those rows into hideComConnectMessage, CurrentIntefaceType and
 * AvailableTools, while SaveSettings, UpdateCurrentTool and SetSettingsDefaults write the fields
 * back into rows and to disk. Field initializers run before the constructor body, so
 * settingsManager, the tool fields and the version info already exist when initBase calls
 * LoadSettings.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using MELDARA.Common;
using MELDARA.CommonUI;
using System.Windows.Forms;

namespace DataWorks
{
    class DataWorksAppClass
    {
        public string appName;
        public string version;
        public string softwarePartNo;
        /// <summary>
        /// Single shared instance, created on the first getInstance call; PleaseConnect reads the
        /// current tool through this field rather than through this.
        /// </summary>
        private static DataWorksAppClass app;

        /// <summary>
        /// These properties read the file version resource of the executable that started the
        /// process.
        /// </summary>
        public string AssemblyVersion { get { return myFile.FileVersion; } }
        public string AssemblyProductName { get { return myFile.ProductName; } }
        public string AssemblyCopyright { get { return myFile.LegalCopyright; } }
        public string AssemblyCompany { get { return myFile.CompanyName; } }
        public string AssemblyName { get { return myFile.FileDescription; } }

        public string dataPath;
        public string appDataPath;
        public string appExePath;


        private Logger logger;                  // class to handle logging to file

        private FileVersionInfo myFile = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);

        public DataWorksAppClass()
        {
            initBase();
        }

        public static DataWorksAppClass getInstance()
        {
            if (app == null)
            {
                app = new DataWorksAppClass();
                
            }
            return app;
        }

        /// <summary>
        /// Returns true when the reminder is suppressed or the user presses OK, and false when the
        /// dialog closes any other way. Ticking the box before OK sets hideComConnectMessage and
        /// persists it, so later calls skip the dialog.
        /// </summary>
        public bool PleaseConnect()
        {
            if (!hideComConnectMessage)
            {
                CheckedMessageBox dppsCheck = new CheckedMessageBox(String.Format("Verify that the {0} is connected to {1} and press 'OK' to continue.", app.CurrentIntefaceType.Name, app.CurrentIntefaceType.ComPortName.ToUpper()), app.CurrentIntefaceType.Name, "Do Not Show This Again");
                if (dppsCheck.ShowDialog() == DialogResult.OK)
                {
                    bool check = dppsCheck.CheckedState;
                    if (check)
                    {
                        hideComConnectMessage = check;
                        SaveSettings();
                    }
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// A false result means the file was absent or carried a different version;
        /// SetSettingsDefaults then replaces the row list, discarding whatever was read, before the
        /// rows are copied into fields.
        /// </summary>
        public void LoadSettings()
        {
            if (!settingsManager.LoadSettings())
            {
                SetSettingsDefaults();
            }

            foreach (SettingsKeyPair setting in settingsManager.settingValues)
            {
                switch (setting.SettingType)
                {
                    case "Settings":
                        if (setting.Key.Equals("HideComMessage"))
                        {
                            hideComConnectMessage = Convert.ToBoolean(setting.Value);
                        }
                        break;
                    case "SupportedType":
                        if (setting.Key.Equals("CurrentIntefaceType"))
                        {
                            // The stored string is handed to the existing CurrentIntefaceType
                            // object; after defaults, that object is also the first AvailableTools
                            // entry.
                            CurrentIntefaceType.parseSettingString(setting.Value);
                        }
                        if (setting.Key.Equals("AvailableTools"))
                        {
                            SupportedType temp = new SupportedType();
                            temp.parseSettingString(setting.Value);
                            // A stored tool is added only when no listed tool has the same Name,
                            // so this loop never adds a Name that is already present.
                            bool update = true;
                            foreach (SupportedType type in AvailableTools)
                            {
                                if (type.Name.Equals(temp.Name))
                                {
                                    update = false;
                                }
                            }
                            if (update)
                            {
                                AvailableTools.Add(temp);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The list is first written as it stands; if it is empty, SetSettingsDefaults rebuilds it
        /// and also resets hideComConnectMessage to false before the copy below. The flag is then
        /// copied into its HideComMessage row, and the file is written again so the new value is on
        /// disk.
        /// </summary>
        public void SaveSettings()
        {
            if (!settingsManager.SaveSettings())
            {
                SetSettingsDefaults();
            }
            foreach (SettingsKeyPair setting in settingsManager.settingValues)
            {
                if (setting.SettingType == "Settings" && setting.Key.Equals("HideComMessage"))
                {
                    setting.Value = hideComConnectMessage.ToString();
                }
            }
            settingsManager.SaveSettings();
        }


        public void UpdateCurrentTool()
        {
            UpdateCurrentTool(CurrentIntefaceType);
        }

        /// <summary>
        /// Makes supportType current, replaces the AvailableTools entry with the same Name, then
        /// rebuilds every AvailableTools row from the list so the row order matches the list order.
        /// updateSetting already saves once; the final save writes the rebuilt rows.
        /// </summary>
        public void UpdateCurrentTool(SupportedType supportType)
        {
            CurrentIntefaceType = supportType;
            settingsManager.updateSetting("SupportedType", "CurrentIntefaceType", CurrentIntefaceType.getSettingsString());
            int i = 0;
            foreach (SupportedType type in AvailableTools)
            {
                if (type.Name.Equals(CurrentIntefaceType.Name))
                {
                    break;
                }
                i++;
            }
            AvailableTools[i] = CurrentIntefaceType;
            // Walks backwards so RemoveAt doesn't shift rows not yet visited; rows are matched by
            // Key alone.
            for (int j = settingsManager.settingValues.Count - 1; j >= 0; j--)
            {
                if (settingsManager.settingValues[j].Key.Equals("AvailableTools"))
                {
                    settingsManager.settingValues.RemoveAt(j);
                }
            }
            foreach (SupportedType type in AvailableTools)
            {
                settingsManager.addSetting("SupportedType", "AvailableTools", type.getSettingsString());
            }
            settingsManager.SaveSettings();
        }

        /// <summary>
        /// Starts a fresh row list holding the file version, HideComMessage=False, the first
        /// default tool as current and one AvailableTools row per default tool, then saves it.
        /// CurrentIntefaceType and AvailableTools[0] become the same object.
        /// </summary>
        public void SetSettingsDefaults()
        {
            settingsManager.settingValues = new List<SettingsKeyPair>();
            settingsManager.addSetting("File", "Version", settingsManager.DatVersion.ToString());

            hideComConnectMessage = false;
            settingsManager.addSetting("Settings", "HideComMessage", hideComConnectMessage.ToString());

            AvailableTools = new List<SupportedType>();
            AvailableTools = SupportedType.DefaultList();
            CurrentIntefaceType = AvailableTools[0];
            settingsManager.addSetting("SupportedType", "CurrentIntefaceType", CurrentIntefaceType.getSettingsString());
            foreach (SupportedType type in AvailableTools)
            {
                settingsManager.addSetting("SupportedType", "AvailableTools", type.getSettingsString());
            }
            settingsManager.SaveSettings();
        }

        /// <summary>
        /// LoadSettings runs before the folder below is checked; SettingsManager.SaveSettings
        /// creates its own directory, so this order still works on a first run.
        /// </summary>
        public void initBase()
        {
            //set default values
            LoadSettings();
            appName = AssemblyName;
            version = AssemblyVersion;
            softwarePartNo = "90A3145";

            // The leading backslash lets this relative path be appended directly to a
            // special-folder path.
            string appFolder = "\\Taldetra-MELDARA\\DataWorks";
            //used for storing application files
            string tmp = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            tmp += appFolder;
            appDataPath = tmp;
            if (!Directory.Exists(tmp))
            {
                Directory.CreateDirectory(tmp);
            }

            //intialize our log file location
            logger = new MELDARA.Common.Logger(tmp, logPrefix, 500000);
            Logger.defaultLog = logger;

            // Databases are optional: an ODBC connect string ("DSN=...") per name, e.g. DATAWORKS_CALDATA_DSN.
            foreach (string dbName in new string[] { "CalData", "GRCOFFICE" })
            {
                // The name is upper-cased into the variable name, so GRCOFFICE reads
                // DATAWORKS_GRCOFFICE_DSN. An unset or empty variable leaves that connection
                // unregistered.
                string dsn = System.Environment.GetEnvironmentVariable("DATAWORKS_" + dbName.ToUpper() + "_DSN");
                if (!String.IsNullOrEmpty(dsn))
                {
                    DataConnection dc = new DataConnection();
                    dc.setConnectString(dsn);
                    DataConnections.add(dbName, dc);
                }
            }

            //used for storing user files
            dataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // User files go under the current user's documents folder with the same relative path,
            // separate from appDataPath, which holds the settings file and the log.
            dataPath += appFolder;
            if (!Directory.Exists(dataPath))
            {
                Directory.CreateDirectory(dataPath);
            }

            //set the export path for GaugeRunMgr when it's created.
            MELDARA.Gauge.GaugeRunMgr.exportPath = dataPath;
        }

        SettingsManager settingsManager = new SettingsManager();

        protected string logPrefix = "DataWorks";
        public SupportedType CurrentIntefaceType = new SupportedType();
        public List<SupportedType> AvailableTools = new List<SupportedType>();
        public bool hideComConnectMessage;

        public MELDARA.Gauge.PortManager portManager = new MELDARA.Gauge.PortManager();
    }
}
