/*
 * Holds one cloud service's four sync flags behind abstract properties and snapshots them when the
 * object is created, so a settings dialog can revert edits with RestoreSettings.
 */
namespace FastFotoCore
{
    public abstract class SettingsCloudService
    {
        public abstract bool shouldSyncEnhanced { set; get; }
        public abstract bool shouldSyncOriginal { set; get; }
        public abstract bool shouldSyncBacksides { set; get; }
        public abstract bool shouldSyncAutomatically { set; get; }

        private bool _backupShouldSyncEnhanced;
        private bool _backupShouldSyncOriginal;
        private bool _backupShouldSyncBacksides;
        private bool _backupShouldSyncAutomatically;

        /// <summary>
        /// The abstract getters run here before any derived constructor body, and the current
        /// values are copied as the restore point.
        /// </summary>
        protected SettingsCloudService()
        {
            _backupShouldSyncEnhanced = shouldSyncEnhanced;
            _backupShouldSyncOriginal = shouldSyncOriginal;
            _backupShouldSyncBacksides = shouldSyncBacksides;
            _backupShouldSyncAutomatically = shouldSyncAutomatically;
        }

        /// <summary>
        /// Example: automatic sync on with enhanced, original and backsides all off gives false;
        /// automatic sync off gives true whatever the other three are.
        /// </summary>
        public bool canSaveSettings => !shouldSyncAutomatically || shouldSyncEnhanced || shouldSyncOriginal || shouldSyncBacksides;

        public void RestoreSettings()
        {
            shouldSyncEnhanced = _backupShouldSyncEnhanced;
            shouldSyncOriginal = _backupShouldSyncOriginal;
            shouldSyncBacksides = _backupShouldSyncBacksides;
            shouldSyncAutomatically = _backupShouldSyncAutomatically;
        }
    }
}
