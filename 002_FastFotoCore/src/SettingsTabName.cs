/*
 * Four string constants keyed to settings tabs; multi-word values use lowercase snake_case, such
 * as scan_settings.
 */
namespace FastFotoCore
{
    public static class SettingsTabName
    {
        public const string organization = "organization";
        public const string enhancements = "enhancements";
        public const string scanSettings = "scan_settings";
        public const string importAndUpload = "import_and_upload";
    }
}
