/*
 * Keeps the app's settings as one JSON object in memory, mirrored to a file under the user's
 * application data folder. Init loads that file, or starts from an empty object. Typed static
 * properties read keys through TryGetValue, which writes the default back when a key is missing or
 * malformed, and write through SetValue, which updates the object under a lock and can raise
 * eventOnConfigChanged. A change listener on the JSON object rewrites the file after edits.
 * CreateRestorePoint snapshots the object for RestoreFromLastPoint to roll back to; setters that
 * pass the restore-point flag copy their value into that snapshot, so a rollback keeps them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using FastFotoCore.ErrorMessageDialog;
using FastFotoCore.Localization;
using FastFotoCore.PushButtonCore;
using FastFotoCore.Utils;
using Newtonsoft.Json.Linq;

namespace FastFotoCore.Config
{
    /// <summary>
    /// Static store for every setting; all state lives in the fields below and is shared by the
    /// whole process.
    /// </summary>
    public static class ConfigManager
    {
        /// <summary>
        /// Live settings object; SetValue locks on it and the file is written from it.
        /// </summary>
        private static JObject _configJson;
        /// <summary>
        /// Deep copy taken by CreateRestorePoint, compared against and restored from; null until
        /// that first call.
        /// </summary>
        private static JToken _configRestorationPoint;
        /// <summary>
        /// File name joined to pathToConfigFolder to give pathToConfig.
        /// </summary>
        private static string _configFileName = "config.json";

        /// <summary>
        /// Maps stored month values to month numbers for RecalculateDateTag. Seasons map to single
        /// months as listed, e.g. "summer" gives 7. Lookups are case-sensitive, so "June" is not
        /// found.
        /// </summary>
        public static Dictionary<string, int> dictMonthsNameToNumber = new Dictionary<string, int>()
        {
            {"january",     1},
            {"february",    2},
            {"march",       3},
            {"april",       4},
            {"may",         5},
            {"june",        6},
            {"july",        7},
            {"august",      8},
            {"september",   9},
            {"october",     10},
            {"november",    11},
            {"december",    12},
            {"spring",      4},
            {"summer",      7},
            {"autumn",      10},
            {"winter",      1},
        };

        /// <summary>
        /// Default for blankPageRemovalScanSensitivity, stored in the file by its enum name.
        /// </summary>
        private static ScanSensitivity _defaultScanSensitivity = ScanSensitivity.Low;
        /// <summary>
        /// Default for bindedPushButtonProgram, also stored by enum name.
        /// </summary>
        private static PushButtonProgram _defaultPushButtonProgram = PushButtonProgram.MivolixFastFoto;
        /// <summary>
        /// Returned unchanged by supportedDevicesInfo; holds a single entry.
        /// </summary>
        private static ScannerRegistryInfo[] _supportedDevicesInfo = new[] { new ScannerRegistryInfo(1208, 351) };
        /// <summary>
        /// Starts with an empty handler, so invoking it never meets a null delegate even with no
        /// subscribers.
        /// </summary>
        public static event Action eventOnConfigChanged = () => { };


        #region Config values properties

        /// <summary>
        /// Base output folder, stored under pathToSavePhoto, defaulting to a "FastFoto" folder in
        /// My Pictures. Each read tries to create the folder; a failure is only logged and the path
        /// is returned anyway.
        /// </summary>
        public static string rootPathToSavePhoto
        {
            get
            {
                var defaultPhotoLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "FastFoto");
                // A missing key is written back here with the default, so the first read also
                // persists the default path.
                var pathValue            = TryGetValue(ConfigKey.pathToSavePhoto, defaultPhotoLocation);

                try
                {
                    if (!Directory.Exists(pathValue))
                    {
                        Directory.CreateDirectory(pathValue);
                    }
                }
                catch (Exception e)
                {
                    Log.Debug("config", "Exception during creating folder {0}. Message: {1}", pathValue, e.Message);
                }

                return pathValue;
            }
        }

        /// <summary>
        /// Folder photos go into now: the root folder, plus a subfolder named by
        /// actualPhotoPrefixName when custom subfolders are on and a year or subject is set. For
        /// example, root ".../FastFoto", year "1985" and subject "" give ".../FastFoto/1985". This
        /// getter does not create the subfolder; TrySetPathToSavePhoto does.
        /// </summary>
        public static string actualPathToSavePhoto
        {
            get
            {
                var dirPath = rootPathToSavePhoto;

                // True only when both subject and year are empty. The month alone never causes a
                // subfolder.
                var haveNoPrefixNameData = string.IsNullOrEmpty(photoPrefixSubject) && string.IsNullOrEmpty(photoPrefixYear);
                if (shouldCreateCustomSubfolder && !haveNoPrefixNameData)
                {
                    dirPath = Path.Combine(dirPath, actualPhotoPrefixName);
                }

                return dirPath;
            }
        }

        public static string language
        {
            get { return TryGetValue(ConfigKey.language, LocalizationManager.defaultLanguage); }
            // Passes true, so observers are told about a language change.
            set { SetValue(ConfigKey.language, value, true); }
        }

        public static string languageAbbreviation
        {
            get
            {
                // Indexer lookup: a stored language missing from the abbreviation dictionary
                // throws KeyNotFoundException.
                return LocalizationManager.dictLanguageAbbreviations[language];
            }
        }


        public static bool isAutoEnhance
        {
            get { return TryGetValue(ConfigKey.isAutoEnchance, true); }
            set { SetValue(ConfigKey.isAutoEnchance, value); }
        }

        public static bool shouldRestoreFadedColor
        {
            get { return TryGetValue(ConfigKey.shouldRestoreFadedColor, false); }
            set { SetValue(ConfigKey.shouldRestoreFadedColor, value); }
        }

        public static bool shouldRemoveRedEyes
        {
            get { return TryGetValue(ConfigKey.shouldRemoveRedEyes, false); }
            set { SetValue(ConfigKey.shouldRemoveRedEyes, value); }
        }

        /// <summary>
        /// True when any of the three enhancement options is on. It decides the "_a" suffix in
        /// AppendExtension and feeds shouldSaveOrig.
        /// </summary>
        public static bool hasEnchancement
        {
            get { return isAutoEnhance || shouldRemoveRedEyes || shouldRestoreFadedColor; }
        }

        public static bool shouldSaveOrig
        {
            // An unenhanced original is kept unless enhancements are on and applied to the
            // original. For example, auto enhance on with apply-to-original on gives false;
            // apply-to-original on with every enhancement off gives true.
            get { return !hasEnchancement || !shouldApplyEnchancementsToOriginal; }
        }

        public static bool shouldScanInHighResolution
        {
            get { return TryGetValue(ConfigKey.shouldScanInHighResolution, false); }
            set { SetValue(ConfigKey.shouldScanInHighResolution, value); }
        }

        public static bool shouldScanPhotoBack
        {
            get { return TryGetValue(ConfigKey.shouldScanPhotoBack, false); }
            set { SetValue(ConfigKey.shouldScanPhotoBack, value); }
        }

        public static bool shouldReduceWhiteStreaks
        {
            // Uses a literal key string rather than a ConfigKey constant.
            get { return TryGetValue("should_reduce_white_streaks", false); }
            set { SetValue("should_reduce_white_streaks", value); }
        }

        public static bool shouldApplyEnchancementsToOriginal
        {
            get { return TryGetValue(ConfigKey.shouldApplyEnchancementsToOriginal, false); }
            set { SetValue(ConfigKey.shouldApplyEnchancementsToOriginal, value); }
        }

        public static ScanSensitivity blankPageRemovalScanSensitivity
        {
            get
            {
                // Stored as the enum's name string, then parsed back with Enum.TryParse.
                var valueAsString  = TryGetValue(ConfigKey.blankPageRemovalSensitivity, _defaultScanSensitivity.ToString());
                var sensitivity = _defaultScanSensitivity;
                Enum.TryParse(valueAsString, out sensitivity);
                return sensitivity;
            }
            set
            {
                SetValue(ConfigKey.blankPageRemovalSensitivity, value.ToString());
            }
        }

        public static string currentPhotoViewer
        {
            get { return TryGetValue(ConfigKey.currentPhotoViewer, PhotoViewersConductor.GetDefaultViewerName()); }
            // Does not notify observers when the viewer changes.
            set { SetValue(ConfigKey.currentPhotoViewer, value, false); }
        }

        /// <summary>
        /// Stores the path only when FileUtility reports it writable. It then creates the current
        /// output folder, which may include the year/subject subfolder. Otherwise it shows a
        /// localized error dialog and leaves the stored path unchanged. Returns whether the path
        /// was stored.
        /// </summary>
        public static bool TrySetPathToSavePhoto(string path)
        {
            var isSetSuccessfully = FileUtility.IsDirectoryWritable(path);
            if (isSetSuccessfully)
            {
                Log.Debug("config", "Setuping new path to save photos: {0}", path);
                // Notifies observers, since the default shouldNotifyConfigObservers is true.
                SetValue(ConfigKey.pathToSavePhoto, path);

                if (!Directory.Exists(actualPathToSavePhoto))
                {
                    Directory.CreateDirectory(actualPathToSavePhoto);
                }
            }
            else
            {
                ErrorMessageDialog.ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("error_choose_right_folder"));
            }
            return isSetSuccessfully;
        }

        /// <summary>
        /// Points the output folder back at My Pictures/FastFoto, or at the first writable numbered
        /// variant of it.
        /// </summary>
        public static void ResetPathToSavePhoto()
        {
            Log.Debug("config", "Resetting path save photos.");
            var standardDefaultPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "FastFoto");

            var alternativeDefaultPath = standardDefaultPath;

            if (!FileUtility.IsDirectoryWritable(alternativeDefaultPath))
            {
                var postfixNumber = 0;
                // Tries "FastFoto0", "FastFoto1" and so on in My Pictures until one is writable,
                // up to "FastFoto100"; when none is, the stored path stays as it is.
                while (!FileUtility.IsDirectoryWritable(alternativeDefaultPath + postfixNumber) && postfixNumber < 100)
                {
                    postfixNumber++;
                }

                alternativeDefaultPath += postfixNumber;
            }

            // The candidate is checked again: if "FastFoto" is unwritable and "FastFoto0" is
            // writable, the loop stops at 0 and that path is stored. If the search ends on an
            // unwritable name, nothing changes.
            if (FileUtility.IsDirectoryWritable(alternativeDefaultPath))
                TrySetPathToSavePhoto(alternativeDefaultPath);
        }
        #endregion
        #region Common JConfig option and methods
        /// <summary>
        /// Assigning a new object through this setter also hooks its change event to SaveConfig.
        /// </summary>
        private static JObject configJson
        {
            set
            {
                _configJson = value;
                _configJson.ListChanged += ConfigJsonOnListChanged;
            }
            get { return _configJson; }
        }
        /// <summary>
        /// Per-user application data folder with two nested subfolders, holding the config file.
        /// </summary>
        private static string pathToConfigFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mivolix", "FastFoto"); }
        }
        public static string pathToConfig
        {
            get { return Path.Combine(pathToConfigFolder, _configFileName); }
        }

        /// <summary>
        /// Deep comparison with the restore point. Before CreateRestorePoint runs, the point is
        /// null, so this reports true.
        /// </summary>
        public static bool isConfigChanged
        {
            get { return !JToken.DeepEquals(configJson, _configRestorationPoint); }
        }

        /// <summary>
        /// Loads the settings file at startup. A missing or unreadable file makes FileInfo.Length
        /// or the parse throw; that is logged and an empty default config is created instead.
        /// </summary>
        public static void Init()
        {
            try
            {
                var fileSize = new FileInfo(pathToConfig).Length;

                // Files over 1 MiB (1,048,576 bytes) are not parsed but replaced with an empty
                // config.
                if (fileSize > 1024 * 1024)
                    CreateDefaultConfig();
                else
                    configJson = JObject.Parse(File.ReadAllText(pathToConfig));
            }
            catch (Exception e)
            {
                Log.Debug("config", "Error reading from {0}. Message = {1}.", pathToConfig, e.Message);
                CreateDefaultConfig();
            }

            // Hooks the change handler to whatever object ended up in _configJson, including one
            // created by CreateDefaultConfig, which bypasses the configJson setter.
            _configJson.ListChanged += ConfigJsonOnListChanged;
        }

        public static void CreateRestorePoint()
        {
            Log.Debug("config", "Creating restoration point");
            // Deep clone, so later edits to the live object do not alter the snapshot.
            _configRestorationPoint = configJson.DeepClone();
        }

        /// <summary>
        /// Rolls the live settings back to the snapshot when they differ, then writes the file and
        /// notifies observers. It needs CreateRestorePoint to have run first so the snapshot is not
        /// null.
        /// </summary>
        public static void RestoreFromLastPoint()
        {
            Log.Debug("config", "Config Restored");
            if (isConfigChanged)
            {
                Log.Debug("config", "Restoring config from last saved point");
                lock (_configJson)
                {
                    // Builds a fresh object from the snapshot rather than reusing it, so the
                    // snapshot stays separate from the new live object.
                    configJson = JObject.FromObject(_configRestorationPoint);
                    _configJson.ListChanged += ConfigJsonOnListChanged;
                }

                SaveConfig();
                SendEventOnConfigChanged();
            }
        }

        /// <summary>
        /// Replaces every setting with an empty config but keeps the current language. The language
        /// is read before the reset and written back afterwards, which notifies observers, and the
        /// file is then written explicitly.
        /// </summary>
        public static void ResetConfig()
        {
            Log.Debug("config_manager", "Config Reset");
            var currentLanguage = language;
            CreateDefaultConfig();
            language = currentLanguage;
            SaveConfig();
        }

        private static void SendEventOnConfigChanged()
        {
            Log.Debug("config", "Sending eventOnConfigChanged");
            eventOnConfigChanged();
        }

        /// <summary>
        /// Writes the whole object as indented JSON, replacing the file. Write errors are not
        /// caught here.
        /// </summary>
        private static void SaveConfig()
        {
            File.WriteAllText(pathToConfig, configJson.ToString());
        }

        /// <summary>
        /// Ensures the config folder exists, writes "{}" to the file, then parses the file back
        /// into _configJson. If either step fails it is only logged; when the read fails,
        /// _configJson keeps whatever it held before.
        /// </summary>
        private static void CreateDefaultConfig()
        {
            Log.Debug("config", "Creating default config");

            if (!Directory.Exists(pathToConfigFolder))
                Directory.CreateDirectory(pathToConfigFolder);

            try
            {
                File.WriteAllText(pathToConfig, "{}");
            }
            catch (Exception e)
            {
                Log.Debug("config", "Could not create default config! Exception message: \"{0}\"", e.Message);
            }

            try
            {
                _configJson = JObject.Parse(File.ReadAllText(pathToConfig));
            }
            catch (Exception err)
            {
                Log.Debug("config", "Could not read text from created default config! Error message: \"{0}\"", err.Message);
            }
        }

        /// <summary>
        /// Raised by the JSON object when its properties change, so edits made by SetValue are
        /// written to disk without an explicit save.
        /// </summary>
        private static void ConfigJsonOnListChanged(object sender, ListChangedEventArgs listChangedEventArgs)
        {
            SaveConfig();
        }

        /// <summary>
        /// Reads a key converted to TValue, writing the default back when the key is absent. Only
        /// FormatException is caught: the default is stored in place of the bad value and returned.
        /// Other conversion exceptions reach the caller. Defaults are written without notifying
        /// observers, although the change handler still saves the file.
        /// </summary>
        private static TValue TryGetValue<TValue>(string key, TValue defaultValue)
        {
            var result = defaultValue;

            JToken jtokenValue;
            if (configJson.TryGetValue(key, out jtokenValue))
            {
                try
                {
                    result = jtokenValue.Value<TValue>();
                }
                catch (FormatException)
                {
                    SetValue(key, defaultValue, false);
                }
            }
            else
            {
                SetValue(key, defaultValue, false);
            }

            return result;
        }

        /// <summary>
        /// Stores the value as a JToken under the key while holding the lock on the live object. It
        /// can also copy the value into the restore point so RestoreFromLastPoint keeps it, and by
        /// default it raises eventOnConfigChanged. Those handlers run while the lock is held.
        /// </summary>
        private static void SetValue(string key, Object value, bool shouldNotifyConfigObservers = true, bool shouldSaveToRestorationPoint = false)
        {
            lock (_configJson)
            {
                // Values whose key ends in "_token" are masked as "***" in the log.
                Log.Debug("config", "Setting config value: key '{0}', value '{1}'.", key, key.EndsWith("_token") ? "***" : value);
                var jsonToken = JToken.FromObject(value);
                _configJson[key] = jsonToken;
                // Copying into the snapshot is skipped when no restore point exists yet.
                if (shouldSaveToRestorationPoint && _configRestorationPoint != null)
                    _configRestorationPoint[key] = jsonToken;
                if (shouldNotifyConfigObservers)
                    SendEventOnConfigChanged();
            }
        }

        /// <summary>
        /// Array version of TryGetValue. A missing path or a FormatException on any element stores
        /// the default array and returns it; otherwise every element is converted to TValue.
        /// </summary>
        private static TValue[] TryGetArray<TValue>(string key, TValue[] defaultArray)
        {
            var result = defaultArray;

            // The key is used as a JSON path here rather than as a property name.
            var jArray = (JArray)_configJson.SelectToken(key);

            if (jArray != null)
            {
                try
                {
                    result = jArray.Select(token => token.Value<TValue>()).ToArray();
                }
                catch (FormatException)
                {
                    SetValue(key, defaultArray, false);
                }
            }
            else
            {
                SetValue(key, defaultArray, false);
            }

            return result;
        }

        /// <summary>
        /// Checks presence without writing a default, unlike TryGetValue.
        /// </summary>
        private static bool HasKey(string key)
        {
            JToken value;
            return configJson.TryGetValue(key, out value);
        }
        #endregion
        #region MacOSX specific config options

        public static bool shouldSavePhotosToApplePhotos
        {
            get { return TryGetValue(ConfigKey.shouldSavePhotosToApplePhotos, false); }
            set { SetValue(ConfigKey.shouldSavePhotosToApplePhotos, value, false); }
        }

        public static int prevUsedMacOsVersion
        {
            get { return TryGetValue(ConfigKey.macOsVersion, 0); }
            set { SetValue(ConfigKey.macOsVersion, value, false); }
        }

        public static bool wasNotificationReinstallShown
        {
            get { return TryGetValue(ConfigKey.wasNotificationReinstallShown, false); }
            set { SetValue(ConfigKey.wasNotificationReinstallShown, value, false); }
        }

        #endregion

        #region Photo prefix related stuff
        public static bool shouldShowViewNameFile
        {
            get { return TryGetValue(ConfigKey.shouldShowViewNameFile, true); }
            set { SetValue(ConfigKey.shouldShowViewNameFile, value, false); }
        }

        /// <summary>
        /// Name prefix used when no year or subject is set, default "FastFoto". A stored value
        /// longer than filePrefixMaxLength, or containing ":", "/" or "\", is cleaned and written
        /// back through the setter, which notifies observers.
        /// </summary>
        public static string defaultPhotoPrefixName
        {
            get {

                var value = TryGetValue(ConfigKey.photoPrefixName, "FastFoto");

                if (value.Length > ConfigConstant.filePrefixMaxLength)
                {
                    value = value.Substring(0, ConfigConstant.filePrefixMaxLength);
                    defaultPhotoPrefixName = value;
                }

                var modifiedValue = StringUtility.RemoveAllSubstrings(value, new[] { ":", "/", "\\" });
                if (modifiedValue != value)
                {
                    value = modifiedValue;
                    defaultPhotoPrefixName = value;
                }

                return value;
            }
            set
            {
                var logLine = string.Format("Setuping new photo prefix name: {0}", value);
                // Truncates first, then strips ":", "/" and "\", so a cleaned result can be
                // shorter than the maximum length.
                var result = value.Length > ConfigConstant.filePrefixMaxLength ? value.Substring(0, ConfigConstant.filePrefixMaxLength) : value;
                result = StringUtility.RemoveAllSubstrings(result, new[] { ":", "/", "\\" });
                if (result != value)
                    logLine += string.Format(". After validating value is: {0}", result);

                Log.Debug("config", logLine);
                SetValue(ConfigKey.photoPrefixName, result);
            }
        }

        /// <summary>
        /// Builds the name used for the subfolder: year, then the localized month, then subject,
        /// joined by "_". For example, year "1985", month "june" and subject "Beach" give "1985_"
        /// plus the localized month name plus "_Beach". The month is used only when a year is set;
        /// with no year the subject alone is used, and with neither, defaultPhotoPrefixName.
        /// </summary>
        public static string actualPhotoPrefixName
        {
            get
            {
                string result;
                if (!string.IsNullOrEmpty(photoPrefixYear))
                {
                    result = photoPrefixYear;
                    if (!string.IsNullOrEmpty(photoPrefixMonth))
                    {
                        result += "_" + LocalizationManager.GetLocalizedString(photoPrefixMonth);
                    }

                    if (!string.IsNullOrEmpty(photoPrefixSubject))
                    {
                        result += "_" + photoPrefixSubject;
                    }
                }
                else if (!string.IsNullOrEmpty(photoPrefixSubject))
                {
                    result = photoPrefixSubject;
                }
                else
                {
                    result = defaultPhotoPrefixName;
                }

                return result;
            }
        }

        public static string photoPrefixSubject
        {
            get { return TryGetValue(ConfigKey.photoPrefixSubject, ""); }
            // Truncates to subjectMaxLength, turns spaces into underscores and strips ":", "/" and
            // "\". For example, "Summer trip" becomes "Summer_trip". Observers are notified.
            set
            {
                var logLine = string.Format("Setuping new photo prefix subject: {0}", value);
                var result = value.Length > ConfigConstant.subjectMaxLength ? value.Substring(0, ConfigConstant.subjectMaxLength) : value;
                result = StringUtility.RemoveAllSubstrings(result.Replace(" ", "_"), new[] { ":", "/", "\\" });
                if (result != value)
                    logLine += string.Format(". After validating value is: {0}", result);

                Log.Debug("config", logLine);
                SetValue(ConfigKey.photoPrefixSubject, result);
            }
        }

        public static string[] photoPrefixCustomSubjects
        {
            get { return TryGetArray(ConfigKey.photoPrefixCustomSubjects, new string[0]); }
        }

        public static string photoPrefixYear
        {
            get { return TryGetValue(ConfigKey.photoPrefixYear, string.Empty); }
            // Stored without notifying observers, then dateTag is recomputed from the new year and
            // the current month.
            set
            {
                SetValue(ConfigKey.photoPrefixYear, value, false);
                RecalculateDateTag();
            }
        }

        public static string[] photoPrefixCustomYears
        {
            get { return TryGetArray(ConfigKey.photoPrefixCustomYears, new string[0]); }
        }

        public static string photoPrefixMonth
        {
            get { return TryGetValue(ConfigKey.photoPrefixMonth, string.Empty); }
            // Same as the year setter: store quietly, then recompute dateTag. The value is
            // expected to be a key of dictMonthsNameToNumber.
            set
            {
                SetValue(ConfigKey.photoPrefixMonth, value, false);
                RecalculateDateTag();
            }
        }

        /// <summary>
        /// Prefix/number pairs kept as a JSON array of Key/Value objects. An absent array is
        /// created empty in the config and returned.
        /// </summary>
        private static List<KeyValuePair<string, Int32>> savedFilePrefixNames
        {
            get
            {
                var result = new List<KeyValuePair<string, Int32>>(ConfigConstant.maxCountSavedFilePrefixNames);

                var jArr = (JArray)_configJson.SelectToken(ConfigKey.savedFilePrefixNames);
                if (jArr != null)
                {
                    result = jArr.ToObject<List<KeyValuePair<string, Int32>>>();
                }
                else
                {
                    SetValue(ConfigKey.savedFilePrefixNames, result, false);
                }

                return result;
            }
        }

        /// <summary>
        /// Stored with ToShortDateString and parsed with DateTime.TryParse, both in the current
        /// culture. The stored "none", or any unparsable text, yields null.
        /// </summary>
        public static DateTime? dateTag
        {
            get
            {
                DateTime result;
                if (!DateTime.TryParse(TryGetValue(ConfigKey.dateTag, "none"), out result))
                    return null;
                return result;
            }
            set
            {
                if (value == null)
                    SetValue(ConfigKey.dateTag, "none");
                else
                    SetValue(ConfigKey.dateTag, value.Value.ToShortDateString());
            }
        }

        /// <summary>
        /// Splits the subject on "_" into at most 100 parts and drops empty or whitespace parts.
        /// For example, "Beach__Family" gives ["Beach", "Family"]. The last part can keep inner
        /// underscores when the limit is reached.
        /// </summary>
        public static string[] arrayPhotoTags
        {
            get
            {
                return photoPrefixSubject.Split(new[] { '_' }, 100)
                                         .Where(xTag => !string.IsNullOrEmpty(xTag.Trim()))
                                         .Select(xTag => xTag.Trim('_'))
                                         .ToArray();
            }
        }

        public static bool shouldCreateCustomSubfolder
        {
            get { return TryGetValue(ConfigKey.shouldCreateCustomSubfolder, true); }
            set { SetValue(ConfigKey.shouldCreateCustomSubfolder, value); }
        }

        /// <summary>
        /// Sample file name built from defaultPhotoPrefixName, such as "FastFoto_0001.jpg".
        /// </summary>
        public static string filenameExample
        {
            get { return AppendExtension(defaultPhotoPrefixName); }
        }

        /// <summary>
        /// Preview text for the file name. With no year and no subject it formats the localized
        /// "preview_default" text with filenameExample. Otherwise it joins year, localized month
        /// (only when a year is set) and subject with "_". For example, "1985" and "Beach" give
        /// "1985_Beach_", trimmed to "1985_Beach", then "1985_Beach_0001.jpg".
        /// </summary>
        public static string labelTextFilenameExample
        {
            get
            {
                var photoPrefixYear = ConfigManager.photoPrefixYear;
                var photoPrefixSubject = ConfigManager.photoPrefixSubject;

                bool haveNoParameters = string.IsNullOrEmpty(photoPrefixSubject) && string.IsNullOrEmpty(photoPrefixYear);
                var labelText = string.Empty;
                if (haveNoParameters)
                {
                    labelText = string.Format(LocalizationManager.GetLocalizedString("preview_default"), filenameExample);
                }
                else
                {
                    string templateLine = string.Empty;
                    if (!string.IsNullOrEmpty(photoPrefixYear))
                    {
                        templateLine += photoPrefixYear + "_";

                        if (!string.IsNullOrEmpty(photoPrefixMonth))
                        {
                            templateLine += LocalizationManager.GetLocalizedString(photoPrefixMonth) + "_";
                        }
                    }

                    if (!string.IsNullOrEmpty(photoPrefixSubject))
                    {
                        templateLine += photoPrefixSubject + "_";
                    }

                    templateLine = templateLine.TrimEnd('_');
                    templateLine = AppendExtension(templateLine);
                    labelText = LocalizationManager.GetLocalizedString("label_file_name_preview") + " " + templateLine;
                }

                return labelText;
            }
        }

        #endregion

        #region PhotoPrefixMethods
        /// <summary>
        /// Appends the year to the saved list with no duplicate check and no size limit.
        /// </summary>
        public static void SavePhotoPrefixCustomYear(string year)
        {
            var yearsList = photoPrefixCustomYears.ToList();
            yearsList.Add(year);
            SetValue(ConfigKey.photoPrefixCustomYears, yearsList.ToArray(), false);
        }

        /// <summary>
        /// Puts the newest subject first and drops entries beyond maxCountSavedFilenameSubjects, so
        /// the oldest fall off the end. Duplicates are not removed.
        /// </summary>
        public static void SavePhotoPrefixCustomSubject(string subject)
        {
            var subjectsList = photoPrefixCustomSubjects.ToList();
            subjectsList.Insert(0, subject);
            while (subjectsList.Count > ConfigConstant.maxCountSavedFilenameSubjects)
            {
                subjectsList.RemoveAt(ConfigConstant.maxCountSavedFilenameSubjects);
            }

            SetValue(ConfigKey.photoPrefixCustomSubjects, subjectsList.ToArray(), false);
        }


        /// <summary>
        /// Records the last number used for a prefix. A known prefix is updated in place. A new one
        /// is appended; when the list already holds maxCountSavedFilePrefixNames entries, the first
        /// (earliest added) is removed first.
        /// </summary>
        public static void SetFilePrefixLastNumber(String prefix, Int32 count)
        {
            var savedList = savedFilePrefixNames;

            var index = savedList.FindIndex(o => o.Key == prefix);
            if (index < 0)
            {
                if (savedList.Count == ConfigConstant.maxCountSavedFilePrefixNames)
                {
                    savedList.Remove(savedList.FirstOrDefault());
                }
                savedList.Add(new KeyValuePair<string, Int32>(prefix, count));
            }
            else
            {
                savedList[index] = new KeyValuePair<string, Int32>(prefix, count);
            }

            SetValue(ConfigKey.savedFilePrefixNames, savedList, false);
        }

        public static int GetFilePrefixLastNumber(String prefix)
        {
            // An unknown prefix finds the default pair, so this returns 0.
            return savedFilePrefixNames.FirstOrDefault(o => o.Key == prefix).Value;
        }

        /// <summary>
        /// Setting year and month to empty also runs RecalculateDateTag, which clears dateTag; it
        /// is cleared once more explicitly here.
        /// </summary>
        public static void ClearCustomPrefixData()
        {
            photoPrefixSubject = string.Empty;
            photoPrefixMonth = string.Empty;
            photoPrefixYear = string.Empty;
            dateTag = null;
        }

        /// <summary>
        /// Sets dateTag to the first day of the chosen year and month, with January when there is
        /// no month. For example, "1985" and "june" give 1 June 1985. A year shorter than four
        /// characters, non-numeric or out of range, or a month not in the dictionary, throws; that
        /// is logged and both year and month are cleared. Clearing them re-enters this method and
        /// leaves dateTag null.
        /// </summary>
        static void RecalculateDateTag()
        {
            if (!string.IsNullOrEmpty(photoPrefixYear))
            {
                try
                {
                    // Only the first four characters are parsed as the year.
                    var year = int.Parse(photoPrefixYear.Substring(0, 4));
                    var month = string.IsNullOrEmpty(photoPrefixMonth) ? 1 : dictMonthsNameToNumber[photoPrefixMonth];
                    dateTag = new DateTime(year, month, 1);
                }
                catch (Exception e)
                {
                    Log.Debug("config", "Exception has occurred during recalculating date tag. Message: {0}", e.Message);
                    photoPrefixYear = string.Empty;
                    photoPrefixMonth = string.Empty;
                }
            }
            else
            {
                dateTag = null;
            }
        }

        /// <summary>
        /// Adds a sample counter and extension, with "_a" when an enhancement is on. For example,
        /// "1985" gives "1985_0001_a.jpg", and an empty name gives "0001_a.jpg" without a leading
        /// underscore.
        /// </summary>
        private static string AppendExtension(string name)
        {
            string result = name;
            if (hasEnchancement)
                result += string.IsNullOrEmpty(result) ? "0001_a.jpg" : "_0001_a.jpg";
            else
                result += string.IsNullOrEmpty(result) ? "0001.jpg" : "_0001.jpg";
            return result;
        }
        #endregion

        #region Const program options and flags

        public static bool isConfigurationCompleted
        {
            get { return TryGetValue(ConfigKey.isConfigurationCompleted, false); }
            set { SetValue(ConfigKey.isConfigurationCompleted, value); }
        }

        /// <summary>
        /// Stored by enum name. The setter acts only on a different value: it shows a localized
        /// confirmation dialog with the program's display name, then stores the value and notifies
        /// observers.
        /// </summary>
        public static PushButtonProgram bindedPushButtonProgram
        {
            get
            {
                var valueAsString = TryGetValue(ConfigKey.bindedPushButtonProgram, _defaultPushButtonProgram.ToString());
                var program = _defaultPushButtonProgram;
                Enum.TryParse(valueAsString, out program);
                return program;
            }
            set
            {
                if (value != bindedPushButtonProgram)
                {
                    ErrorMessageDialog.ErrorMessageDialog.Show(string.Format(LocalizationManager.GetLocalizedString("scan_button_confirmation"), GetNameForPushButtonProgram(value)));
                    SetValue(ConfigKey.bindedPushButtonProgram, value.ToString());
                }
            }
        }

        /// <summary>
        /// Maps each program value to the display name shown in that dialog; values not listed get
        /// the default name.
        /// </summary>
        public static string GetNameForPushButtonProgram(PushButtonProgram program)
        {
            string programName = "";
            switch (program)
            {
                case PushButtonProgram.MivolixFastFoto: programName = "MIVOLIX FastFoto"; break;
                case PushButtonProgram.MivolixDocumentCapturePro:
                    programName = "MIVOLIX Document Capture";
                    programName += " Pro";
                    break;
                case PushButtonProgram.MivolixScan: programName = "MIVOLIX Scan"; break;
                default: programName = "MIVOLIX Fast Foto"; break;
            }
            return programName;
        }

        #endregion

        #region Support analytics stuff

        /// <summary>
        /// Read from the invariant-culture string written by TrySaveInstallationTime. When the key
        /// is missing, the current time is written as the default.
        /// </summary>
        public static DateTime installationTime
        {
            get
            {
                var result = DateTime.Now;
                DateTime.TryParse(TryGetValue(ConfigKey.installationTime, DateTime.Now.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
                return result;
            }
        }

        public static int socketPort { set { SetValue(ConfigKey.socketPort, value); } }

        public static Int32 scannedPhotosCount
        {
            get { return TryGetValue(ConfigKey.scannedPhotosCount, 0); }
            set { SetValue(ConfigKey.scannedPhotosCount, value); }
        }

        /// <summary>
        /// Stored as invariant-culture text or "none". The setter also copies the value into the
        /// restore point, so RestoreFromLastPoint does not undo it.
        /// </summary>
        public static DateTime? timeStartScanning
        {
            get
            {
                DateTime result;
                if (!DateTime.TryParse(TryGetValue(ConfigKey.timeStartScanning, "none"), CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                    return null;
                return result;
            }
            set
            {
                var valueAsString = value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : "none";
                SetValue(ConfigKey.timeStartScanning, valueAsString, false, true);
            }
        }

        public static ScannerRegistryInfo[] supportedDevicesInfo
        {
            get { return _supportedDevicesInfo; }
        }
        #endregion

        #region Notification methods

        /// <summary>
        /// Checks HasKey first, so asking about an unknown key does not write an empty default into
        /// the config. Returns null when the key is missing or its text does not parse as an
        /// invariant-culture date.
        /// </summary>
        public static DateTime? GetLastTimeNotificationWasShown(string notificationKey)
        {
            DateTime? result = null;
            DateTime dt;
            if (HasKey(notificationKey) && DateTime.TryParse(TryGetValue(notificationKey, string.Empty), CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
            {
                result = dt;
            }

            return result;
        }

        public static void SetLastTimeNotificationWasShown(DateTime lastTime, string notificationKey)
        {
            SetValue(notificationKey, lastTime.ToString(CultureInfo.InvariantCulture));
        }


        /// <summary>
        /// Writes the current time only if no installation time exists yet, so the first run's
        /// value is kept.
        /// </summary>
        public static void TrySaveInstallationTime()
        {
            if (!HasKey(ConfigKey.installationTime))
            {
                SetValue(ConfigKey.installationTime, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Returns the stored port, or 13300 (written back if absent), and true. Any exception
        /// during the read is logged, giving port 0 and false.
        /// </summary>
        public static bool TryGetSocketPort(out int port)
        {
            bool isRead = false;
            port = 0;
            try
            {
                port = TryGetValue(ConfigKey.socketPort, 13300);
                isRead = true;
            }
            catch (Exception e)
            {
                Log.Debug("config", "Cannot read socket port from config. Exception message: \"{0}\".", e.Message);
            }
            return isRead;
        }
        #endregion

        #region cloud services related stuff   
        #region Dropbox filters

        public static bool shouldDropboxSynchronizeOriginal
        {
            get { return TryGetValue(ConfigKey.shouldDropboxSynchronizeOriginal, false); }
            set { SetShouldDropboxSynchronizeOriginal(value); }
        }

        public static bool shouldDropboxSynchronizeEnchancement
        {
            get { return TryGetValue(ConfigKey.shouldDropboxSynchronizeEnchancement, true); }
            set { SetShouldDropboxSynchronizeEnchancement(value); }
        }

        public static bool shouldDropboxSynchronizeBacksides
        {
            get { return TryGetValue(ConfigKey.shouldDropboxSynchronizeBacksides, false); }
            set { SetShouldDropboxSynchronizeBacksides(value); }
        }

        public static bool shouldImportAutomaticallyDropbox
        {
            get { return TryGetValue(ConfigKey.shouldImportAutomaticallyDropbox, true); }
            set { SetShouldImportAutomaticallyDropbox(value); }
        }
        #endregion
        #region Google Drive filters

        /// <summary>
        /// Setters in this group notify observers and copy the value into the restore point, so a
        /// rollback leaves the connection state as set.
        /// </summary>
        public static bool isGoogleDriveConfigured
        {
            get { return TryGetValue(ConfigKey.isGoogleDriveConfigured, false); }
            set { SetValue(ConfigKey.isGoogleDriveConfigured, value, true, true); }
        }

        public static bool isDropboxConfigured
        {
            get { return TryGetValue(ConfigKey.isDropboxConfigured, false); }
            set { SetValue(ConfigKey.isDropboxConfigured, value, true, true); }
        }

        public static bool shouldGoogleDriveSynchronizeOriginal
        {
            get { return TryGetValue(ConfigKey.shouldGoogleDriveSynchronizeOriginal, false); }
            set { SetShouldGoogleDriveSynchronizeOriginal(value); }
        }

        public static bool shouldGoogleDriveSynchronizeEnchancement
        {
            get { return TryGetValue(ConfigKey.shouldGoogleDriveSynchronizeEnchancement, true); }
            set { SetShouldGoogleDriveSynchronizeEnchancement(value); }
        }

        public static bool shouldGoogleDriveSynchronizeBacksides
        {
            get { return TryGetValue(ConfigKey.shouldGoogleDriveSynchronizeBacksides, false); }
            set { SetShouldGoogleDriveSynchronizeBacksides(value); }
        }

        public static bool shouldImportAutomaticallyGoogleDrive
        {
            get { return TryGetValue(ConfigKey.shouldImportAutomaticallyGoogleDrive, true); }
            set { SetShouldImportAutomaticallyGoogleDrive(value); }
        }

        public static string googleDriveFastFotoFolderId
        {
            get { return TryGetValue(ConfigKey.googleDriveFastFotoFolderId, String.Empty); }
            set { SetValue(ConfigKey.googleDriveFastFotoFolderId, value, false, true); }
        }

        /// <summary>
        /// Google's sign-in service; a setting, so a run can point it elsewhere.
        /// </summary>
        public static string googleAccountsUrl
        {
            get { return TryGetValue("google_accounts_url", "https://accounts.google.com"); }
            set { SetValue("google_accounts_url", value, false); }
        }

        /// <summary>
        /// Google Drive's API service; a setting, so a run can point it elsewhere.
        /// </summary>
        public static string googleDriveApiUrl
        {
            get { return TryGetValue("google_drive_api_url", "https://www.googleapis.com"); }
            set { SetValue("google_drive_api_url", value, false); }
        }

        /// <summary>
        /// When the stored expiry has passed or is missing, this clears the stored token through
        /// the setter and returns empty; otherwise it returns the stored token.
        /// </summary>
        public static string googleDriveAccessToken
        {
            get
            {
                var accessToken = String.Empty;
                if (!isGoogleDriveAccessTokenExpired)
                    accessToken = TryGetValue(ConfigKey.googleDriveAccessToken, String.Empty);
                else
                    googleDriveAccessToken = String.Empty;
                return accessToken;
            }
            set { SetValue(ConfigKey.googleDriveAccessToken, value, false, true); }
        }

        public static string googleDriveRefreshToken
        {
            get { return TryGetValue(ConfigKey.googleDriveRefreshToken, String.Empty); }
            set { SetValue(ConfigKey.googleDriveRefreshToken, value, false, true); }
        }

        public static bool isGoogleDriveAccessTokenExpired
        {
            // Counts as expired when no expiry is stored or the expiry is at or before now, since
            // CompareTo below 1 means earlier or equal.
            get { return !timeGoogleDriveAccessTokenExpires.HasValue || (timeGoogleDriveAccessTokenExpires.HasValue && timeGoogleDriveAccessTokenExpires.Value.CompareTo(DateTime.Now) < 1); }
        }

        /// <summary>
        /// Kept as invariant-culture text, with "none" meaning no expiry. It is also copied into
        /// the restore point.
        /// </summary>
        public static DateTime? timeGoogleDriveAccessTokenExpires
        {
            get
            {
                DateTime result;
                if (!DateTime.TryParse(TryGetValue(ConfigKey.timeGoogleDriveAccessTokenExpires, "none"), CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                    return null;
                return result;
            }
            set
            {
                var valueAsString = value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : "none";
                SetValue(ConfigKey.timeGoogleDriveAccessTokenExpires, valueAsString, false, true);
            }
        }
        #endregion
        #region Facebook API
        /// <summary>
        /// Same expiry check as the Google Drive token. This setter neither notifies observers nor
        /// touches the restore point.
        /// </summary>
        public static string facebookAccessToken
        {
            get
            {
                var accessToken = String.Empty;
                if (!isFacebookAccessTokenExpired)
                    accessToken = TryGetValue(ConfigKey.facebookAccessToken, String.Empty);
                else
                    facebookAccessToken = String.Empty;
                return accessToken;
            }
            set { SetValue(ConfigKey.facebookAccessToken, value, false, false); }
        }

        public static bool isFacebookAccessTokenExpired
        {
            // Expired when no expiry is stored or it is not later than now.
            get { return !timeFacebookAccessTokenExpires.HasValue || (timeFacebookAccessTokenExpires.HasValue && timeFacebookAccessTokenExpires.Value.CompareTo(DateTime.Now) < 1); }
        }

        public static DateTime? timeFacebookAccessTokenExpires
        {
            get
            {
                DateTime result;
                if (!DateTime.TryParse(TryGetValue(ConfigKey.timeFacebookAccessTokenExpires, "none"), CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                    return null;
                return result;
            }
            set
            {
                var valueAsString = !value.HasValue ? "none" : value.Value.ToString(CultureInfo.InvariantCulture);
                // Unlike the Google Drive expiry, this notifies observers and is not copied into
                // the restore point.
                SetValue(ConfigKey.timeFacebookAccessTokenExpires, valueAsString);
            }
        }

        #endregion
        #region General cloud services methods

        /// <summary>
        /// Writes each of the eight Dropbox and Google Drive sync flags back with its current value
        /// and copies it into the restore point, so RestoreFromLastPoint keeps them. Each write
        /// notifies observers.
        /// </summary>
        public static void SaveCloudServicesSettingsToRestorationPoint()
        {
            SetShouldDropboxSynchronizeOriginal(shouldDropboxSynchronizeOriginal, true);
            SetShouldDropboxSynchronizeEnchancement(shouldDropboxSynchronizeEnchancement, true);
            SetShouldDropboxSynchronizeBacksides(shouldDropboxSynchronizeBacksides, true);
            SetShouldImportAutomaticallyDropbox(shouldImportAutomaticallyDropbox, true);
            SetShouldGoogleDriveSynchronizeOriginal(shouldGoogleDriveSynchronizeOriginal, true);
            SetShouldGoogleDriveSynchronizeEnchancement(shouldGoogleDriveSynchronizeEnchancement, true);
            SetShouldGoogleDriveSynchronizeBacksides(shouldGoogleDriveSynchronizeBacksides, true);
            SetShouldImportAutomaticallyGoogleDrive(shouldImportAutomaticallyGoogleDrive, true);
        }

        #endregion
        #region cloud services setters
        /// <summary>
        /// Each setter in this group forwards to SetValue with notification on; the optional flag
        /// also copies the value into the restore point.
        /// </summary>
        private static void SetShouldDropboxSynchronizeOriginal(bool value, bool shouldSaveToRestorationPoint = false)
        {
            SetValue(ConfigKey.shouldDropboxSynchronizeOriginal, value, shouldSaveToRestorationPoint: shouldSaveToRestorationPoint);
        }

        private static void SetShouldDropboxSynchronizeEnchancement(bool value, bool shouldSaveToRestorationPoint = false)
        {
            SetValue(ConfigKey.shouldDropboxSynchronizeEnchancement, value, shouldSaveToRestorationPoint: shouldSaveToRestorationPoint);
        }

        private static void SetShouldDropboxSynchronizeBacksides(bool value, bool shouldSaveToRestorationPoint = false)
        {
            SetValue(ConfigKey.shouldDropboxSynchronizeBacksides, value, shouldSaveToRestorationPoint: shouldSaveToRestorationPoint);
        }

        private static void SetShouldImportAutomaticallyDropbox(bool value, bool shouldSaveToRestorationPoint = false)
        {
            SetValue(ConfigKey.shouldImportAutomaticallyDropbox, value, shouldSaveToRestorationPoint: shouldSaveToRestorationPoint);
        }

        private static void SetShouldGoogleDriveSynchronizeOriginal(bool value, bool shouldSaveToRestorationPoint = false)
        {
            SetValue(ConfigKey.shouldGoogleDriveSynchronizeOriginal, value, shouldSaveToRestorationPoint: shouldSaveToRestorationPoint);
        }

        private static void SetShouldGoogleDriveSynchronizeEnchancement(bool value, bool shouldSaveToRestorationPoint = false)
        {
            SetValue(ConfigKey.shouldGoogleDriveSynchronizeEnchancement, value, shouldSaveToRestorationPoint: shouldSaveToRestorationPoint);
        }

        private static void SetShouldGoogleDriveSynchronizeBacksides(bool value, bool shouldSaveToRestorationPoint = false)
        {
            SetValue(ConfigKey.shouldGoogleDriveSynchronizeBacksides, value, shouldSaveToRestorationPoint: shouldSaveToRestorationPoint);
        }

        private static void SetShouldImportAutomaticallyGoogleDrive(bool value, bool shouldSaveToRestorationPoint = false)
        {
            SetValue(ConfigKey.shouldImportAutomaticallyGoogleDrive, value, shouldSaveToRestorationPoint: shouldSaveToRestorationPoint);
        }

        #endregion
        #endregion
    }
}
