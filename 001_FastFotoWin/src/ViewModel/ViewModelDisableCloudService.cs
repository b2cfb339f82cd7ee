/*
 * Asks whether to turn off Dropbox or Google Drive and does so on Yes. No just hides the window,
 * while Yes clears the service's configured flag and then hides it. Any name other than
 * CloudServiceName.dropbox is treated as Google Drive, for both the texts and the action.
 */
using FastFotoCore.Config;
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel
{
    /// <summary>
    /// Asks whether to stop using a cloud service (CloudServiceName) and does so on Yes.
    /// </summary>
    public class ViewModelDisableCloudService : ViewModelBase
    {
        private readonly string _cloudServiceName;

        public ViewModelDisableCloudService(string cloudServiceName)
        {
            _cloudServiceName = cloudServiceName;
            buttonYes = new RelayCommand(OnClickYes);
            buttonNo = new RelayCommand(() => UiManager.instance.HideWindow(UiWindowName.windowDisableCloudService));
        }

        public RelayCommand buttonYes { get; }
        public RelayCommand buttonNo { get; }

        private string serviceLabel => LocalizationManager.GetLocalizedString(_cloudServiceName == CloudServiceName.dropbox ? "button_dropbox" : "button_googledrive");

        public string labelTitle => serviceLabel;
        /// <summary>
        /// The localized question receives the service's display name in its {0} placeholder.
        /// </summary>
        public string labelQuestion => string.Format(LocalizationManager.GetLocalizedString("disable_cloud_service_question"), serviceLabel);
        public string labelButtonYes => LocalizationManager.GetLocalizedString("button_yes");
        public string labelButtonNo => LocalizationManager.GetLocalizedString("button_no");

        private void OnClickYes()
        {
            if (_cloudServiceName == CloudServiceName.dropbox)
            {
                ConfigManager.isDropboxConfigured = false;
            }
            else
            {
                // For Google Drive the stored access and refresh tokens are also set to empty,
                // whereas for Dropbox only the flag changes.
                ConfigManager.isGoogleDriveConfigured = false;
                ConfigManager.googleDriveAccessToken = string.Empty;
                ConfigManager.googleDriveRefreshToken = string.Empty;
            }
            UiManager.instance.HideWindow(UiWindowName.windowDisableCloudService);
        }
    }
}
