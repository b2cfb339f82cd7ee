/*
 * Adds setup-wizard navigation to the shared enhancement settings. Back returns to the
 * folder-choice page, and Continue goes to the congratulations page. Settings opens the settings
 * window on its enhancement tab, then refreshes every property from ConfigManager.
 */
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel
{
    /// <summary>
    /// The setup's enhancement step, the twin of the settings window's enhancement tab.
    /// </summary>
    public class ViewModelSetupEnhancementSettings : ViewModelEnhancementSettings
    {
        public ViewModelSetupEnhancementSettings()
        {
            buttonBack = new RelayCommand(() => UiManager.instance.ShowView(UiViewName.viewSetupFolderChoice, UiWindowName.windowSetup));
            buttonContinue = new RelayCommand(() => UiManager.instance.ShowView(UiViewName.viewSetupCongratulations, UiWindowName.windowSetup));
            buttonSettings = new RelayCommand(() =>
            {
                // Settings is modal: once it closes, the page shows what ConfigManager now holds.
                UiManager.instance.ShowWindow(UiWindowName.windowSettings, "switchToEnchancement");
                PropertyChangedAll(this);
            });
        }

        public RelayCommand buttonBack { get; }
        public RelayCommand buttonContinue { get; }
        public RelayCommand buttonSettings { get; }

        public string labelButtonBack => LocalizationManager.GetLocalizedString("button_back");
        public string labelButtonContinue => LocalizationManager.GetLocalizedString("button_continue");
        public string labelButtonSettings => LocalizationManager.GetLocalizedString("settings");

        /// <summary>
        /// Left empty because this object holds no timers, threads or event subscriptions of its
        /// own to release.
        /// </summary>
        public void ReleaseResources()
        {
        }
    }
}
