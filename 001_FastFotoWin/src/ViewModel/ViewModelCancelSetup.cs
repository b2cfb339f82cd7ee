/*
 * Backs the dialog that confirms abandoning the initial setup, owned by the setup window.
 * Confirming closes the dialog, resets the configuration and shuts the application down. Declining
 * keeps the base class's empty handler, so setup continues.
 */
using FastFotoCore.Ui;

namespace FastFotoWin.ViewModel
{
    public class ViewModelCancelSetup : ViewModelDialogCancel
    {
        public ViewModelCancelSetup(System.Windows.Window windowDialog)
            : base(windowDialog)
        {
            _windowDialog.Owner = (System.Windows.Window)FastFotoCore.Ui.UiManager.instance.GetWindow(UiWindowName.windowSetup);
        }

        protected override void DoOnClickYes()
        {
            // The dialog is closed before the configuration reset and the shutdown that ends the
            // application's run.
            _windowDialog.Close();
            FastFotoCore.Config.ConfigManager.ResetConfig();
            System.Windows.Application.Current.Shutdown();
        }

        public override string labelWindowName
        {
            get { return FastFotoCore.Localization.LocalizationManager.GetLocalizedString("header_window_setup"); }
        }

        public override string labelQuestionHeader
        {
            get { return FastFotoCore.Localization.LocalizationManager.GetLocalizedString("cancel_setup"); }
        }

        public override string labelQuestion
        {
            get
            {
                return FastFotoCore.Localization.LocalizationManager.GetLocalizedString("are_you_sure_cancel_setup");
            }
        }
    }
}
