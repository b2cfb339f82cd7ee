/*
 * Backs a dialog where the user picks which photo kinds are uploaded to Dropbox and whether import
 * is automatic or manual. Each checkbox property reads and writes a ConfigManager setting
 * directly, so there is no local copy of the choice. The constructor overwrites the stored choices
 * with defaults before the view binds. Setters raise notifications for the derived properties so
 * the warning and the OK button refresh. OK saves the cloud settings to a restoration point, then
 * either moves the Dropbox window on to its set-up view or hides it, depending on the flag passed
 * at construction.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using FastFotoCore.Config;
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel 
{
    public class ViewModelDropboxWhatFotoCopy : ViewModelBase 
    {
        /// <summary>
        /// Set from the first constructor argument; true sends Close to the set-up-finished view
        /// instead of hiding the window.
        /// </summary>
        private bool _isConfigurator;
        public RelayCommand buttonOk { get; private set; }
        /// <summary>
        /// The setter raises notifications only for the two properties derived from the four
        /// choices; shouldSyncOrig and shouldSyncBack follow the same pattern.
        /// </summary>
        public bool shouldSyncEnh
        {
            get { return ConfigManager.shouldDropboxSynchronizeEnchancement; }
            set
            {
                ConfigManager.shouldDropboxSynchronizeEnchancement = value;
                OnPropertyChanged("visibilityChooseAnyOption");
                OnPropertyChanged("isButtonOkEnabled");
            }
        }
        public bool isSyncEnhEnabled { get { return ConfigManager.hasEnchancement; } }

        public bool shouldSyncOrig
        {
            get { return ConfigManager.shouldDropboxSynchronizeOriginal; }
            set
            {
                ConfigManager.shouldDropboxSynchronizeOriginal = value;
                OnPropertyChanged("visibilityChooseAnyOption");
                OnPropertyChanged("isButtonOkEnabled");
            }
        }

        /// <summary>
        /// Original uploads are offered unless enhancement exists and is also applied to the
        /// original. For example, hasEnchancement true with shouldApplyEnchancementsToOriginal true
        /// gives false; every other combination gives true.
        /// </summary>
        public bool isSyncOrigEnabled { get { return !ConfigManager.hasEnchancement || !ConfigManager.shouldApplyEnchancementsToOriginal; } }

        public bool shouldSyncBack
        {
            get { return ConfigManager.shouldDropboxSynchronizeBacksides; }
            set
            {
                ConfigManager.shouldDropboxSynchronizeBacksides = value;
                OnPropertyChanged("visibilityChooseAnyOption");
                OnPropertyChanged("isButtonOkEnabled");
            }
        }

        /// <summary>
        /// Backsides can be chosen only when scanning of photo backs is switched on.
        /// </summary>
        public bool isSyncBackEnabled { get { return ConfigManager.shouldScanPhotoBack; } }

        /// <summary>
        /// This and shouldImportManuallyDropbox are two views of one stored flag, so both setters
        /// notify the same five properties.
        /// </summary>
        public bool shouldImportAutomaticallyDropbox
        {
            get { return ConfigManager.shouldImportAutomaticallyDropbox; }
            set
            {
                ConfigManager.shouldImportAutomaticallyDropbox = value;
                OnPropertyChanged("shouldImportAutomaticallyDropbox");
                OnPropertyChanged("shouldImportManuallyDropbox");
                OnPropertyChanged("visibilityChooseAnyOption");
                OnPropertyChanged("visibilityWhatPhotosImport");
                OnPropertyChanged("isButtonOkEnabled");
            }
        }

        /// <summary>
        /// Inverse of the stored automatic flag: setting manual to true stores automatic as false.
        /// </summary>
        public bool shouldImportManuallyDropbox
        {
            get { return ! ConfigManager.shouldImportAutomaticallyDropbox; }
            set
            {
                ConfigManager.shouldImportAutomaticallyDropbox = !value;
                OnPropertyChanged("shouldImportAutomaticallyDropbox");
                OnPropertyChanged("shouldImportManuallyDropbox");
                OnPropertyChanged("visibilityChooseAnyOption");
                OnPropertyChanged("visibilityWhatPhotosImport");
                OnPropertyChanged("isButtonOkEnabled");
            }
        }

        /// <summary>
        /// OK needs at least one choice. Manual import alone is enough; otherwise one of the three
        /// upload kinds must be checked. For example, automatic import with nothing checked gives
        /// false.
        /// </summary>
        public bool isButtonOkEnabled { get { return shouldImportManuallyDropbox || shouldSyncOrig || shouldSyncEnh || shouldSyncBack; } }

        public Visibility visibilityChooseAnyOption
        {
            // Hidden rather than Collapsed keeps the warning's layout space reserved while it is
            // not shown, so the dialog doesn't jump.
            get { return !isButtonOkEnabled ? Visibility.Visible : Visibility.Hidden; }
        }

        /// <summary>
        /// The what-to-upload section shows only for automatic import and is collapsed out of the
        /// layout for manual import.
        /// </summary>
        public Visibility visibilityWhatPhotosImport { get { return shouldImportAutomaticallyDropbox ? Visibility.Visible : Visibility.Collapsed; } }

        /// <summary>
        /// parameters[0] must be a bool, or the cast throws. The defaults below are written
        /// straight into ConfigManager, replacing whatever was stored before.
        /// </summary>
        public ViewModelDropboxWhatFotoCopy(params object[] parameters)
        {

            buttonOk = new RelayCommand(OnClickOk);

            // use enh as default
            shouldSyncEnh = isSyncEnhEnabled;
            // Exactly one of enhanced or original starts checked: enhanced when enhancement
            // exists, otherwise original.
            shouldSyncOrig = !isSyncEnhEnabled;

            shouldSyncBack = false;
            // Starts as manual import, which on its own already makes OK enabled.
            shouldImportAutomaticallyDropbox = false;

            _isConfigurator = (bool)parameters[0];
        }

        private void OnClickOk()
        {
            // The choice outlives a Cancel of the settings it was made from.
            ConfigManager.SaveCloudServicesSettingsToRestorationPoint();
            Close();
        }

        private void Close()
        {
            // In the configurator flow, OK marks Dropbox as configured and shows the set-up-done
            // view in the same window; elsewhere the window is only hidden.
            if (_isConfigurator)
            {
                ConfigManager.isDropboxConfigured = true;
                UiManager.instance.ShowView(UiViewName.viewDropboxIsSetup, UiWindowName.windowDropbox);
            }
            else
            {
                UiManager.instance.HideWindow(UiWindowName.windowDropbox);
            }
        }

        public string labelTitle { get { return LocalizationManager.GetLocalizedString("label_what_foto_tile"); } }
        public string labelWeeSee { get { return LocalizationManager.GetLocalizedString("label_wee_see_apply"); } }
        public string labelEnhFoto { get { return LocalizationManager.GetLocalizedString("enchanced_photo"); } }
        public string labelOrigFoto { get { return LocalizationManager.GetLocalizedString("original_photo"); } }
        public string labelButtonOk { get { return LocalizationManager.GetLocalizedString("button_ok"); } }
        public string labelAutomaticallyOrManually { get { return LocalizationManager.GetLocalizedString("automatically_or_manually_dropbox"); } }
        public string labelButtonAutomaticallyImport { get { return LocalizationManager.GetLocalizedString("automatically_import_photos"); } }
        public string labelButtonManuallyImport { get { return LocalizationManager.GetLocalizedString("manually_select_photos_to_import"); } }
        public string labelAfterScanningUploadDropbox { get { return LocalizationManager.GetLocalizedString("settings_after_scanning_upload_to_dropbox"); } }
        public string labelSelectWhatToUploadDropbox { get { return LocalizationManager.GetLocalizedString("settings_select_what_to_upload_to_dropbox"); } }
        public string labelCheckboxEnhancedPhotosGoogleDrive { get { return LocalizationManager.GetLocalizedString("enhanced_photos"); } }
        public string labelCheckboxOriginalPhotosGoogleDrive { get { return LocalizationManager.GetLocalizedString("original_photos"); } }
        public string labelCheckboxBacksidesGoogleDrive { get { return LocalizationManager.GetLocalizedString("backsides"); } }
        public string labelChooseAnyOptions { get { return LocalizationManager.GetLocalizedString("label_choose_anything_what_to_upload"); } }
    }
}
