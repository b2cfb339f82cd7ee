/*
 * Defines the string keys for program settings, one public constant per setting, grouped by area:
 * save location and language, enhancement and scan options, file-name prefixes, push-button and
 * usage data, and the Dropbox, Google Drive and Facebook connections.
 */
namespace FastFotoCore.Config
{
    /// <summary>
    /// Only constants live here; the string value, not the field name, is the key, and several
    /// values differ from their field names, so search by value when tracing a setting.
    /// </summary>
    public class ConfigKey
    {
        public const string pathToSavePhoto = "path_to_save_photo";

        public const string language = "language";

        /// <summary>
        /// The value drops the is/should prefix the field name carries: "auto_enchance".
        /// </summary>
        public const string isAutoEnchance = "auto_enchance";

        public const string shouldRestoreFadedColor = "should_restore_faded_color";

        public const string shouldRemoveRedEyes = "should_remove_red_eyes";

        /// <summary>
        /// The value leaves out the "in" of the field name: "should_scan_high_resolution".
        /// </summary>
        public const string shouldScanInHighResolution = "should_scan_high_resolution";

        public const string shouldScanPhotoBack = "should_scan_photo_back";

        public const string shouldApplyEnchancementsToOriginal = "apply_enchancements_to_original";

        public const string blankPageRemovalSensitivity = "blank_page_removal_sensitivity";

        public const string currentPhotoViewer = "current_photo_viewer";

        public const string shouldSavePhotosToApplePhotos = "should_save_photos_to_apple_photos";

        public const string macOsVersion = "mac_os_version";

        public const string wasNotificationReinstallShown = "was_notification_reinstall_shown";

        public const string shouldShowViewNameFile = "should_show_view_name_file";

        public const string photoPrefixName = "photo_prefix_name";

        public const string photoPrefixSubject = "photo_prefix_subject";

        public const string photoPrefixCustomSubjects = "photo_prefix_custom_subjects";

        public const string photoPrefixYear = "photo_prefix_year";

        public const string photoPrefixCustomYears = "photo_prefix_custom_years";

        public const string photoPrefixMonth = "photo_prefix_month";

        public const string savedFilePrefixNames = "saved_file_prefix_names";

        public const string dateTag = "date_tag";

        public const string shouldCreateCustomSubfolder = "should_create_custom_subfolder";

        public const string isConfigurationCompleted = "is_configuration_completed";

        public const string bindedPushButtonProgram = "binded_push_button_program";

        public const string installationTime = "installation_time";

        public const string socketPort = "socket_port";

        public const string scannedPhotosCount = "scanned_photos_count";

        /// <summary>
        /// Word order is reversed against the field: timeStartScanning is "start_scanning_time".
        /// </summary>
        public const string timeStartScanning = "start_scanning_time";

        /// <summary>
        /// ConfigManager exposes members with matching names (isDropboxConfigured and the
        /// shouldDropbox options) that DropboxManager reads and resets.
        /// </summary>
        public const string isDropboxConfigured = "is_dropbox_configured";

        public const string shouldDropboxSynchronizeOriginal = "should_dropbox_synchronize_original";

        public const string shouldDropboxSynchronizeEnchancement = "should_dropbox_synchronize_enchancement";

        public const string shouldDropboxSynchronizeBacksides = "should_dropbox_synchronize_backsides";

        public const string shouldImportAutomaticallyDropbox = "should_import_automatically_dropbox";

        /// <summary>
        /// The Google Drive keys mirror the five Dropbox keys one for one, plus four more for the
        /// access token, the refresh token, the token's expiry time and the folder id.
        /// </summary>
        public const string isGoogleDriveConfigured = "is_google_drive_configured";

        public const string shouldGoogleDriveSynchronizeOriginal = "should_google_drive_synchronize_original";

        public const string shouldGoogleDriveSynchronizeEnchancement = "should_google_drive_synchronize_enchancement";

        public const string shouldGoogleDriveSynchronizeBacksides = "should_google_drive_synchronize_backsides";

        public const string shouldImportAutomaticallyGoogleDrive = "should_import_automatically_google_drive";

        public const string googleDriveAccessToken = "google_drive_access_token";

        public const string googleDriveRefreshToken = "google_drive_refresh_token";

        public const string timeGoogleDriveAccessTokenExpires = "time_google_drive_access_token_expires";

        public const string googleDriveFastFotoFolderId = "google_drive_fast_foto_folder_id";

        /// <summary>
        /// Facebook keeps only an access token and its expiry time, with no refresh token key.
        /// </summary>
        public const string facebookAccessToken = "facebook_access_token";

        public const string timeFacebookAccessTokenExpires = "time_facebook_access_token_expires";
    }
}
