using System.Windows;
using FastFotoCore.Localization;

namespace FastFotoWin.ViewModel
{
    /// <summary>
    /// Photos already go to Dropbox after each scan: asks whether to copy the selected ones now.
    /// </summary>
    public class ViewModelCancelUploadDropbox : ViewModelDialogConfirm
    {
        public ViewModelCancelUploadDropbox(Window windowDialog) : base(windowDialog)
        {
        }

        public override string labelWindowName => LocalizationManager.GetLocalizedString("button_dropbox");

        public override string labelQuestion => LocalizationManager.GetLocalizedString("upload_now_dropbox");
    }
}
