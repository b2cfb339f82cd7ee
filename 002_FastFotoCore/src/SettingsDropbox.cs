/*
 * Maps the four sync flags onto the Dropbox entries in ConfigManager, so every get and set reads
 * or writes configuration directly. The base-class snapshot therefore holds the configuration
 * values from the moment this object is built.
 */
using FastFotoCore.Config;

namespace FastFotoCore
{
    public sealed class SettingsDropbox : SettingsCloudService
    {
        /// <summary>
        /// The automatic flag is stored as the Dropbox automatic-import setting rather than as a
        /// synchronize setting.
        /// </summary>
        public override bool shouldSyncAutomatically
        {
            set => ConfigManager.shouldImportAutomaticallyDropbox = value;
            get => ConfigManager.shouldImportAutomaticallyDropbox;
        }

        public override bool shouldSyncOriginal
        {
            set => ConfigManager.shouldDropboxSynchronizeOriginal = value;
            get => ConfigManager.shouldDropboxSynchronizeOriginal;
        }

        public override bool shouldSyncEnhanced
        {
            set => ConfigManager.shouldDropboxSynchronizeEnchancement = value;
            get => ConfigManager.shouldDropboxSynchronizeEnchancement;
        }

        public override bool shouldSyncBacksides
        {
            set => ConfigManager.shouldDropboxSynchronizeBacksides = value;
            get => ConfigManager.shouldDropboxSynchronizeBacksides;
        }
    }
}
