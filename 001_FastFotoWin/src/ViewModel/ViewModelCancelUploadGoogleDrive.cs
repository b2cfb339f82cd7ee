using System.Windows;
using FastFotoCore.Localization;
using FastFotoCore.Ui;

namespace FastFotoWin.ViewModel
{
    /// <summary>
    /// Photos already go to Google Drive after each scan: asks whether to upload the selected ones
    /// now.
    /// </summary>
    public class ViewModelCancelUploadGoogleDrive : ViewModelDialogCancel
    {
        public ViewModelCancelUploadGoogleDrive(Window windowDialog) : base(windowDialog)
        {
            _windowDialog.Owner = (Window)UiManager.instance.GetWindow("window_main");
        }

        public override Visibility isLabelQuestionHeaderVisible => Visibility.Collapsed;

        protected override void DoOnCancel()
        {
            messageBoxResult = MessageBoxResult.Cancel;
        }

        protected override void DoOnClickYes()
        {
            messageBoxResult = MessageBoxResult.Yes;
        }

        public override string labelWindowName => LocalizationManager.GetLocalizedString("button_googledrive");

        public override string labelQuestion => LocalizationManager.GetLocalizedString("upload_now_google_drive");
    }
}
