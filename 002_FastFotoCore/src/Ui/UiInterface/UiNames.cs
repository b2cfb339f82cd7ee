/// <summary>
/// Groups the string identifiers for browser pages, cloud services, views and windows into static
/// classes of constants. It also declares IProgressable, a view that can receive progress updates.
/// The four constant classes sit in the global namespace, so callers can reach them without a using
/// directive, while IProgressable lives in FastFotoCore.Ui.UiInterface. The values are lowercase
/// with underscores. Because they are const, their values are copied into calling assemblies at
/// compile time, so changing one means rebuilding those callers.
/// </summary>
public static class BrowserPageName
{
    public const string googleLogin = "google_login";
    public const string googleDrivePermissions = "google_drive_permissions";
    public const string facebookLogin = "facebook_login";
}

/// <summary>
/// Keys for the two cloud services, Dropbox and Google Drive.
/// </summary>
public static class CloudServiceName
{
    public const string dropbox = "dropbox";
    public const string googleDrive = "google_drive";
}

/// <summary>
/// View identifiers carry no common prefix, and a value can differ from its field name. For
/// example, viewSetupDetectScanner holds "detect_scanner".
/// </summary>
public static class UiViewName
{
    public const string viewScanNameFile = "scan_name_file";
    public const string viewScanProgress = "scan_progress";
    public const string viewScanRepeat = "scan_repeat";
    public const string viewEnhancementProgress = "enhancement_progress";
    public const string viewSetupDetectScanner = "detect_scanner";
    public const string viewSetupFolderChoice = "folder_choice";
    public const string viewSetupEnhancementSettings = "setup_enhancement_settings";
    public const string viewSetupCongratulations = "congratulations";
    public const string viewInstallLanguageChoice = "language_choice";
    public const string viewInstallProgress = "install_progress";
    public const string viewDropboxCantDetect = "dropbox_cant_detect";
    public const string viewDropboxCopyFoto = "dropbox_copy_foto";
    public const string viewDropboxWhatFotoCopy = "dropbox_what_foto_copy";
    public const string viewDropboxIsSetup = "dropbox_is_setup";
    public const string viewCloudServiceSyncDone = "cloud_service_sync_done";
    public const string viewGoogleDriveUploadPhotos = "google_drive_upload_photos";
    public const string viewGoogleDriveWhatPhotoCopy = "google_drive_what_photo_copy";
    public const string viewGoogleDriveIsSetup = "google_drive_is_setup";
    public const string viewFacebookShare = "facebook_share";
    public const string viewFacebookProgress = "facebook_progress";
    public const string viewFacebookDone = "facebook_done";
}

/// <summary>
/// Every window identifier starts with "window_". The value of windowEnchancementProgress also ends
/// in "_main_window".
/// </summary>
public static class UiWindowName
{
    public const string windowMain = "window_main";
    public const string windowSetup = "window_setup";
    public const string windowScan = "window_scan";
    public const string windowSettings = "window_settings";
    public const string windowTrayMenu = "window_tray_menu";
    public const string windowCancel = "window_cancel";
    public const string windowError = "window_error";
    public const string windowInstallerMain = "window_installer_main";
    public const string windowInstallerEula = "window_installer_eula";
    public const string windowDropbox = "window_dropbox";
    public const string windowFacebookShare = "window_facebook_share";
    public const string windowGoogleDrive = "window_google_drive";
    public const string windowBrowser = "window_browser";
    public const string windowEnchancementProgress = "window_enchancement_progress_main_window";
    public const string windowScanAndMore = "window_scan_and_more";
    public const string windowDisableCloudService = "window_disable_cloud_service";
    public const string windowDownloadSoftwareUpdater = "window_download_software_updater";
    public const string windowAddDateTag = "window_add_date_tag";
}

namespace FastFotoCore.Ui.UiInterface
{
    /// <summary>
    /// Определяет интерфейс для оконного View, которое отображает прогресс.
    /// </summary>
    public interface IProgressable : IView
    {
        /// <summary>
        /// Receives progress as an int; this interface sets no range for it.
        /// </summary>
        void UpdateProgress(int progress);
    }
}
