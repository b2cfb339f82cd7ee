/*
 * Holds fixed values shared across the program: test switches, the image extensions accepted when
 * collecting photos, length and count limits, delay values, the file-name postfixes that tell
 * original, enhanced and backside photos apart, web addresses and a minimum free-space threshold.
 * Two computed properties are resolved on each read: the path of the enhancement service next to
 * the entry executable, and a help address that depends on the current language.
 */
namespace FastFotoCore.Config
{
    using System.IO;
    using System.Reflection;

    using FastFotoCore.Localization;

    public static class ConfigConstant
    {
        #region Test

        /// <summary>
        /// In release please set false!
        /// </summary>
        public const bool shouldUseTestJob = false;


        /// <summary>
        /// In release please set false!
        /// </summary>
        public const bool isScanServiceInDebugMode = false;

        #endregion

        /// <summary>
        /// Entries are lowercase with the leading dot, the form Path.GetExtension returns;
        /// DropboxConfigurator lowercases each extension before comparing, so "A.JPG" is accepted
        /// there too.
        /// </summary>
        public static readonly string[] supportedExtensions = new string[] {".jpg", ".jpeg"};

        public const int tagsMaxLength = 255;

        public const int filePrefixMaxLength = 40;

        public const int subjectMaxLength = 40;

        public const int maxCountSavedFilenameSubjects = 20;

        public const int maxCountSavedFilePrefixNames = 100;

        public const int delayDeviceIsNotDetected = 60000;

        public const int delayDeviceDetectionInterval = 1000;

        public const int delayDeviceDetected = 1500;

        public const string postfixPhotoEnhanced = "_a";

        public const string postfixPhotoOriginal = "";

        public const string postfixPhotoBackside = "_b";

        /// <summary>
        /// Built at compile time from the postfixes plus ".jpg": with base name img these give
        /// img.jpg for the original, img_a.jpg for the enhanced and img_b.jpg for the backside
        /// photo.
        /// </summary>
        public const string postfixOriginalWithExtension = postfixPhotoOriginal + ".jpg";

        public const string postfixEnhancedWithExtension = postfixPhotoEnhanced + ".jpg";

        public const string postfixBacksideWithExtension = postfixPhotoBackside + ".jpg";

        public const string urlFastFotoGetStarted = "http://product.vendor.example/getstarted";

        public const string urlFastFotoRegister = "http://product.vendor.example/register";

        public const string urlDropbox = "https://www.dropbox.com/install";

        public const string urlReceiptOrganizer = "https://receipts.vendor.example/#/";

        public const string urlGoogleDrive = "https://drive.google.com";

        public const string urlSoftwareUpdater = "https://www.vendor.example/support/updates";

        public const string programDataFolderName = "FastFoto";

        public const long minFreeDriveSpaceRequired = 2147483648;  // Bytes (2GB = 2 * 1024 * 1024 * 1024 Bytes)
        
        public const int minimumYearComboboxYears = 1900;

        public static string enhancementServiceExecutablePath
        {
            get { return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "EnhancementService.exe"); }
        }

        public static string urlHelp
        {
            get
            {
                // The primary page is used for every language except the second entry of
                // LocalizationManager.allLanguages, which gets the secondary page; the value is
                // rebuilt on each read, so a language change applies at once.
                string url = "https://docs.vendor.example/help/primary/index.html";

                if (ConfigManager.language.Equals(LocalizationManager.allLanguages[1]))
                {
                    url = "https://docs.vendor.example/help/secondary/index.html";
                }

                return url;
            }
        }

        /// <summary>
        /// DropboxManager compares each destination path against this and shows a too-long warning,
        /// once per copy run, when a path reaches 260 characters or more.
        /// </summary>
        public const int windowsMaxFileLengthLimit = 260;
        public const int folderToScanMaxLength = 130;
    }

}
