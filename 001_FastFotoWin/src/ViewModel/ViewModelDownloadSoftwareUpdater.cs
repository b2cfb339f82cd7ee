/*
 * A small dialog that points to the software updater. Download hands the updater's address to
 * Process.Start and then hides this window, while Cancel only hides it.
 */
using System.Diagnostics;
using FastFotoCore.Config;
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel
{
    /// <summary>
    /// A program that isn't installed comes from the software updater: opens its download page.
    /// </summary>
    public class ViewModelDownloadSoftwareUpdater : ViewModelBase
    {
        public ViewModelDownloadSoftwareUpdater()
        {
            buttonDownload = new RelayCommand(() =>
            {
                Process.Start(ConfigConstant.urlSoftwareUpdater);
                // The window is hidden only after Process.Start returns, so if that call throws,
                // the dialog stays open.
                UiManager.instance.HideWindow(UiWindowName.windowDownloadSoftwareUpdater);
            });
            buttonCancel = new RelayCommand(() => UiManager.instance.HideWindow(UiWindowName.windowDownloadSoftwareUpdater));
        }

        public RelayCommand buttonDownload { get; }
        public RelayCommand buttonCancel { get; }

        /// <summary>
        /// Labels are looked up again on each read, so a binding refresh after a language change
        /// picks up the new text.
        /// </summary>
        public string labelMessage => LocalizationManager.GetLocalizedString("download_software_updater_text");
        public string labelButtonDownload => LocalizationManager.GetLocalizedString("button_download");
        public string labelButtonCancel => LocalizationManager.GetLocalizedString("button_cancel");
    }
}
