/*
 * The settings view model. Each property forwards straight to ConfigManager, the cloud sections
 * are delegated to separate Dropbox and Google Drive settings objects, and any ConfigManager
 * change re-announces every property through PropertyChangedAll. OK checks that both cloud
 * sections can save, applies the language and hides the window. Cancel restores ConfigManager's
 * last restore point and reapplies the language before hiding. OnHide must run when the window
 * goes away, to remove the static config handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using FastFotoCore;
using FastFotoCore.Config;
using FastFotoCore.Dropbox;
using FastFotoCore.ErrorMessageDialog;
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel
{
    /// <summary>
    /// The settings window: what ConfigManager holds, on four tabs (organization, enhancements,
    /// scanning, import and upload). Changes go straight into ConfigManager; Cancel, or closing
    /// without saving, returns to the restore point taken when the window opened.
    /// </summary>
    public class ViewModelSettings : ViewModelEnhancementSettings
    {
        /// <summary>
        /// The order must match the order of the tabs in the view, because a tab name's position
        /// here becomes selectedTabIndex.
        /// </summary>
        private static readonly string[] _tabs = { SettingsTabName.organization, SettingsTabName.enhancements, SettingsTabName.scanSettings, SettingsTabName.importAndUpload };

        public ViewModelSettings(Window window, string command)
        {
            // The command picks the opening tab. For example, "switchToEnchancement" maps to
            // enhancements and index 1, and a tab name maps to its own index. Any other command,
            // or null, gives IndexOf -1, which Math.Max turns into 0, the organization tab.
            selectedTabIndex = Math.Max(0, Array.IndexOf(_tabs, command == "switchToEnchancement" ? SettingsTabName.enhancements : command));
            dropboxSettings = new SettingsDropbox();
            googleDriveSettings = new SettingsGoogleDrive();
            buttonOk = new RelayCommand(OnClickOk);
            buttonCancel = new RelayCommand(OnClickCancel);
            buttonChangeFolder = new RelayCommand(OnClickChangeFolder);
            // Setting up a cloud service is handed to its own flow: the Dropbox configurator or
            // the Google Drive sign-in window.
            buttonSetUpDropbox = new RelayCommand(() => DropboxManager.dropboxConfigurator.StartConfigurate());
            buttonSetUpGoogleDrive = new RelayCommand(GoogleDriveUtility.Login);
            // Disabling only opens the confirmation window for that service; the actual change
            // happens elsewhere.
            buttonDisableDropbox = new RelayCommand(() => DisableCloudService(CloudServiceName.dropbox));
            buttonDisableGoogleDrive = new RelayCommand(() => DisableCloudService(CloudServiceName.googleDrive));
            // Subscribed on a static event, so OnHide must remove it; otherwise every closed
            // settings window keeps refreshing.
            ConfigManager.eventOnConfigChanged += OnConfigChanged;
        }

        /// <summary>
        /// This is a plain property without change notification, so only the constructor's value
        /// reaches the view at binding time.
        /// </summary>
        public int selectedTabIndex { get; set; }

        public RelayCommand buttonOk { get; }
        public RelayCommand buttonCancel { get; }
        public RelayCommand buttonChangeFolder { get; }
        public RelayCommand buttonSetUpDropbox { get; }
        public RelayCommand buttonSetUpGoogleDrive { get; }
        public RelayCommand buttonDisableDropbox { get; }
        public RelayCommand buttonDisableGoogleDrive { get; }

        public SettingsCloudService dropboxSettings { get; }
        public SettingsCloudService googleDriveSettings { get; }

        #region organization

        public IEnumerable<string> languages => LocalizationManager.allLanguages;

        /// <summary>
        /// This only writes ConfigManager.language. The interface text changes when
        /// LocalizationManager.ChangeLanguage runs on OK or Cancel.
        /// </summary>
        public string language
        {
            get { return ConfigManager.language; }
            set { ConfigManager.language = value; }
        }

        public string folderPath => ConfigManager.rootPathToSavePhoto;

        public string photoPrefixName
        {
            get { return ConfigManager.defaultPhotoPrefixName; }
            // Null from the text box is stored as an empty string.
            set { ConfigManager.defaultPhotoPrefixName = value ?? string.Empty; }
        }

        public bool shouldCreateCustomSubfolder
        {
            get { return ConfigManager.shouldCreateCustomSubfolder; }
            set { ConfigManager.shouldCreateCustomSubfolder = value; }
        }

        public bool shouldShowViewNameFile
        {
            get { return ConfigManager.shouldShowViewNameFile; }
            set { ConfigManager.shouldShowViewNameFile = value; }
        }

        /// <summary>
        /// The localized template gets ConfigManager's example file name inserted at its first
        /// placeholder.
        /// </summary>
        public string labelFileNamePreview => string.Format(LocalizationManager.GetLocalizedString("preview_default"), ConfigManager.filenameExample);

        #endregion

        #region scanning

        public bool shouldScanInHighResolution
        {
            get { return ConfigManager.shouldScanInHighResolution; }
            set { ConfigManager.shouldScanInHighResolution = value; }
        }

        public bool shouldScanPhotoBack
        {
            get { return ConfigManager.shouldScanPhotoBack; }
            set { ConfigManager.shouldScanPhotoBack = value; }
        }

        /// <summary>
        /// Offers every ScanSensitivity value, in the order Enum.GetValues returns them.
        /// </summary>
        public IEnumerable<ScanSensitivity> scanSensitivities => Enum.GetValues(typeof(ScanSensitivity)).Cast<ScanSensitivity>();

        public ScanSensitivity blankPageRemovalScanSensitivity
        {
            get { return ConfigManager.blankPageRemovalScanSensitivity; }
            set { ConfigManager.blankPageRemovalScanSensitivity = value; }
        }

        public bool shouldReduceWhiteStreaks
        {
            get { return ConfigManager.shouldReduceWhiteStreaks; }
            set { ConfigManager.shouldReduceWhiteStreaks = value; }
        }

        #endregion

        #region import and upload

        /// <summary>
        /// These are read-only here; they change through the set-up and disable flows, and
        /// OnConfigChanged refreshes them.
        /// </summary>
        public bool isDropboxConfigured => ConfigManager.isDropboxConfigured;
        public bool isGoogleDriveConfigured => ConfigManager.isGoogleDriveConfigured;

        #endregion

        public string labelTitle => LocalizationManager.GetLocalizedString("settings_title");
        public string labelTabOrganization => LocalizationManager.GetLocalizedString("settings_tab_organization");
        public string labelTabEnhancements => LocalizationManager.GetLocalizedString("settings_tab_enhancements");
        public string labelTabScanSettings => LocalizationManager.GetLocalizedString("settings_tab_scanning");
        public string labelTabImportAndUpload => LocalizationManager.GetLocalizedString("settings_tab_import_and_upload");
        public string labelLanguage => LocalizationManager.GetLocalizedString("settings_language");
        public string labelFolder => LocalizationManager.GetLocalizedString("label_choose_folder");
        public string labelButtonChangeFolder => LocalizationManager.GetLocalizedString("button_change_folder");
        public string labelPhotoPrefixName => LocalizationManager.GetLocalizedString("settings_photo_prefix_name");
        public string labelCreateSubfolder => LocalizationManager.GetLocalizedString("checkbox_create_subfolder");
        public string labelShowViewNameFile => LocalizationManager.GetLocalizedString("settings_show_view_name_file");
        public string labelHighResolution => LocalizationManager.GetLocalizedString("settings_high_resolution");
        public string labelScanPhotoBack => LocalizationManager.GetLocalizedString("settings_scan_photo_back");
        public string labelBlankPageSensitivity => LocalizationManager.GetLocalizedString("settings_blank_page_sensitivity");
        public string labelReduceWhiteStreaks => LocalizationManager.GetLocalizedString("settings_reduce_white_streaks");
        public string labelDropbox => LocalizationManager.GetLocalizedString("button_dropbox");
        public string labelGoogleDrive => LocalizationManager.GetLocalizedString("button_googledrive");
        public string labelAfterScanningDropbox => LocalizationManager.GetLocalizedString("settings_after_scanning_upload_to_dropbox");
        public string labelAfterScanningGoogleDrive => LocalizationManager.GetLocalizedString("settings_after_scanning_upload_to_google_drive");
        public string labelSelectWhatDropbox => LocalizationManager.GetLocalizedString("settings_select_what_to_upload_to_dropbox");
        public string labelSelectWhatGoogleDrive => LocalizationManager.GetLocalizedString("settings_select_what_to_upload_to_google_drive");
        public string labelEnhancedPhotos => LocalizationManager.GetLocalizedString("enhanced_photos");
        public string labelOriginalPhotos => LocalizationManager.GetLocalizedString("original_photos");
        public string labelBacksides => LocalizationManager.GetLocalizedString("backsides");
        public string labelButtonSetUp => LocalizationManager.GetLocalizedString("settings_set_up");
        public string labelButtonDisable => LocalizationManager.GetLocalizedString("settings_disable");
        public string labelButtonOk => LocalizationManager.GetLocalizedString("button_ok");
        public string labelButtonCancel => LocalizationManager.GetLocalizedString("button_cancel");

        /// <summary>
        /// Closing asks whether to keep the changes when there are any.
        /// </summary>
        public void OnTryingClose()
        {
            // isConfigChanged decides between asking about pending changes and simply hiding the
            // window.
            if (ConfigManager.isConfigChanged)
                UiManager.instance.ShowWindow(UiWindowName.windowCancel, DialogCancelType.CancelSettingsChanges);
            else
                UiManager.instance.HideWindow(UiWindowName.windowSettings);
        }

        public void OnHide()
        {
            // This is the only place the config handler is removed.
            ConfigManager.eventOnConfigChanged -= OnConfigChanged;
        }

        private void OnClickOk()
        {
            // Each cloud section must allow saving. If either one does not, an error is shown and
            // the window stays open with the changes still in ConfigManager.
            if (!dropboxSettings.canSaveSettings || !googleDriveSettings.canSaveSettings)
            {
                ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("label_choose_anything_what_to_upload"));
                return;
            }
            // Values are already in ConfigManager; OK only applies the language and closes.
            LocalizationManager.ChangeLanguage();
            UiManager.instance.HideWindow(UiWindowName.windowSettings);
        }

        private void OnClickCancel()
        {
            // The restore runs first, so ChangeLanguage applies the language as it was when the
            // restore point was taken.
            ConfigManager.RestoreFromLastPoint();
            LocalizationManager.ChangeLanguage();
            UiManager.instance.HideWindow(UiWindowName.windowSettings);
        }

        private void OnClickChangeFolder()
        {
            // The dialog opens at the current photo folder and is disposed when the block ends.
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = folderPath })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    ConfigManager.TrySetPathToSavePhoto(dialog.SelectedPath);
            }
        }

        private void DisableCloudService(string cloudServiceName)
        {
            UiManager.instance.ShowWindow(UiWindowName.windowDisableCloudService, cloudServiceName);
        }

        private void OnConfigChanged()
        {
            // Every property is re-announced, because any config value could be the one that
            // changed.
            PropertyChangedAll(this);
        }
    }
}
