/*
 * Backs the view shown once Dropbox is set up, with two localized texts and an OK button.
 */
using System.Windows;
using FastFotoCore.Dropbox;
using FastFotoCore.Localization;
using FastFotoCore.Ui;

namespace FastFotoWin.ViewModel
{
    public class ViewModelDropboxIsSetup : Core.ViewModelBase
    {
        public Core.RelayCommand buttonOk { get; private set; }

        public ViewModelDropboxIsSetup()
        {
            buttonOk = new Core.RelayCommand(OnClickOk);
        }

        private void OnClickOk()
        {
            // OK closes nothing itself. It only calls the configurator's
            // CheckPreviouslyScannedFoto, and any change of view is left to that call.
            DropboxManager.dropboxConfigurator.CheckPreviouslyScannedFoto();
        }

        public string labelAllSetup
        {
            get
            {
                return LocalizationManager.GetLocalizedString("label_all_setup_header");
            }
        }

        public string labelAfterScanning
        {
            get
            {
                return LocalizationManager.GetLocalizedString("label_after_scanning");
            }
        }

        public string labelOk
        {
            get { return LocalizationManager.GetLocalizedString("button_ok"); }
        }
    }
}
