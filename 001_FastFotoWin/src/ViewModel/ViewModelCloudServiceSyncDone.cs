/*
 * Supplies the texts and the done command for the final page of a cloud-service copy. Subclasses
 * provide the localized strings and decide what Done does. The Dropbox version prefixes its
 * success text with a space and closes the Dropbox window on Done.
 */
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel
{
    /// <summary>
    /// The last page of a copy or upload to a cloud service: its texts and the done button.
    /// </summary>
    public abstract class ViewModelCloudServiceSyncDone : ViewModelBase
    {
        protected ViewModelCloudServiceSyncDone()
        {
            // OnButtonDoneClick is abstract, so the command runs the subclass's override even
            // though it is wired up in the base constructor.
            buttonDone = new RelayCommand(OnButtonDoneClick);
        }

        public RelayCommand buttonDone { get; }

        public abstract string successText { get; }
        public abstract string doneButtonText { get; }
        public abstract string titleText { get; }

        protected abstract void OnButtonDoneClick();
    }

    public class ViewModelDropboxSyncDone : ViewModelCloudServiceSyncDone
    {
        public override string successText => " " + LocalizationManager.GetLocalizedString("dropbox_sync_done_success");
        public override string doneButtonText => LocalizationManager.GetLocalizedString("button_ok");
        public override string titleText => LocalizationManager.GetLocalizedString("button_dropbox");

        protected override void OnButtonDoneClick()
        {
            UiManager.instance.HideWindow(UiWindowName.windowDropbox);
        }
    }
}
