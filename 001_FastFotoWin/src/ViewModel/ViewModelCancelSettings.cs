/*
 * Backs the save-or-discard prompt raised from the settings window, which owns it. Either answer
 * ends by reapplying the language, hiding the settings window and closing this dialog. Saving
 * keeps the configuration as edited. No first rolls the configuration back with
 * RestoreFromLastPoint.
 */
using FastFotoCore.Config;
using FastFotoCore.Localization;
using FastFotoCore.Ui;

namespace FastFotoWin.ViewModel
{
    public class ViewModelCancelSettings : ViewModelDialogCancel
    {
        public ViewModelCancelSettings(System.Windows.Window windowDialog) :
            base(windowDialog)
        {
            _windowDialog.Owner = (System.Windows.Window)FastFotoCore.Ui.UiManager.instance.GetWindow(UiWindowName.windowSettings);

        }

        protected override void DoOnClickYes() //Save
        {
            LocalizationManager.ChangeLanguage();
            UiManager.instance.HideWindow(UiWindowName.windowSettings);
            _windowDialog.Close();
        }

        protected override void DoOnCancel()
        {
            // The rollback comes first, and the three steps after it match the save path exactly,
            // so the two answers differ only in this line.
            ConfigManager.RestoreFromLastPoint();
            LocalizationManager.ChangeLanguage();
            UiManager.instance.HideWindow(UiWindowName.windowSettings);
            _windowDialog.Close();
            
        }

        public override string labelWindowName
        {
            get
            {
                return LocalizationManager.GetLocalizedString("settings_title"); 
            }
        }

        public override string labelQuestionHeader
        {
            get { return LocalizationManager.GetLocalizedString("save_settings_question_header"); }
        }

        public override string labelQuestion
        {
            get
            {
                return LocalizationManager.GetLocalizedString("save_settings_question");
            }
        }
        public override string labelButtonNo
        {
            get { return LocalizationManager.GetLocalizedString("button_no"); }
        }
    }
}
