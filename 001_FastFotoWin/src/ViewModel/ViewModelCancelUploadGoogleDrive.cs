using System.Windows;
using FastFotoCore.Localization;

namespace FastFotoWin.ViewModel
{
    /// <summary>
    /// Photos already go to Google Drive after each scan: asks whether to upload the selected ones
    /// now.
    /// </summary>
    public class ViewModelCancelUploadGoogleDrive : ViewModelDialogConfirm
    {
        public ViewModelCancelUploadGoogleDrive(Window windowDialog) : base(windowDialog)
        {
        }

        public override string labelWindowName => LocalizationManager.GetLocalizedString("button_googledrive");

        public override string labelQuestion => LocalizationManager.GetLocalizedString("upload_now_google_drive");
    }
}
