/*
 * Backs the window shown when Dropbox cannot be detected, which offers to open the Dropbox site or
 * give up. Both commands end by hiding the Dropbox window through DropboxManager's configurator.
 * The go-to command first passes the configured Dropbox address to Process.Start, which hands it
 * to the shell's default handler.
 */
using System.Diagnostics;
using FastFotoCore.Config;
using FastFotoCore.Dropbox;
using FastFotoCore.Localization;

namespace FastFotoWin.ViewModel
{
    public class ViewModelDropboxCantDetect : Core.ViewModelBase
    {
        public Core.RelayCommand buttonGoToDropbox { get; private set; }
        public Core.RelayCommand buttonCancel { get; private set; }

        public ViewModelDropboxCantDetect()
        {
            buttonGoToDropbox = new Core.RelayCommand(OnClickGoToDropbox);
            buttonCancel = new Core.RelayCommand(OnClickCancel);
        }

        private void OnClickCancel()
        {
            DropboxManager.dropboxConfigurator.HideDropboxWindow();
        }

        private void OnClickGoToDropbox()
        {
            // If Process.Start throws, the hide call below is never reached and the window stays
            // open.
            Process.Start(ConfigConstant.urlDropbox);
            DropboxManager.dropboxConfigurator.HideDropboxWindow();
        }

        public string labelCantDetect
        {
            get
            {
                return LocalizationManager.GetLocalizedString("cant_detect_title");
            }
        }

        public string labelGotoDropbox
        {
            get { return LocalizationManager.GetLocalizedString("go_to_dropbox"); }
        }

        public string labelCancel
        {
            get { return LocalizationManager.GetLocalizedString("button_cancel"); }
        }

        public string labelCouldDetect
        {
            get
            {
                return LocalizationManager.GetLocalizedString("could_not_detect_text");
            }
        }
    }
}
