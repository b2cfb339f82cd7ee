/*
 * Maps the four sync flags onto the Google Drive entries in ConfigManager, so every get and set
 * reads or writes configuration directly. The base-class snapshot therefore holds the
 * configuration values from the moment this object is built.
 */
using FastFotoCore.Config;

namespace FastFotoCore
{
    public sealed class SettingsGoogleDrive : SettingsCloudService
    {
        /// <summary>
        /// The automatic flag is stored as the Google Drive automatic-import setting rather than as
        /// a synchronize setting.
        /// </summary>
        public override bool shouldSyncAutomatically
        {
            set => ConfigManager.shouldImportAutomaticallyGoogleDrive = value;
            get => ConfigManager.shouldImportAutomaticallyGoogleDrive;
        }

        public override bool shouldSyncOriginal
        {
            set => ConfigManager.shouldGoogleDriveSynchronizeOriginal = value;
            get => ConfigManager.shouldGoogleDriveSynchronizeOriginal;
        }

        public override bool shouldSyncEnhanced
        {
            set => ConfigManager.shouldGoogleDriveSynchronizeEnchancement = value;
            get => ConfigManager.shouldGoogleDriveSynchronizeEnchancement;
        }

        public override bool shouldSyncBacksides
        {
            set => ConfigManager.shouldGoogleDriveSynchronizeBacksides = value;
            get => ConfigManager.shouldGoogleDriveSynchronizeBacksides;
        }
    }
}
