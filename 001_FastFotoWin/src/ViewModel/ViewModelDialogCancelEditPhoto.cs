using System.Windows;
using FastFotoCore.Localization;
using FastFotoCore.Ui;

namespace FastFotoWin.ViewModel
{
    /// <summary>
    /// Asks whether to edit the photos that can be edited when some of the selection can't be;
    /// the answer goes into the shared messageBoxResult.
    /// </summary>
    public class ViewModelDialogCancelEditPhoto : ViewModelDialogCancel
    {
        public ViewModelDialogCancelEditPhoto(Window windowDialog) : base(windowDialog)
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

        public override string labelButtonNo => LocalizationManager.GetLocalizedString("button_cancel");

        public override string labelButtonYes => LocalizationManager.GetLocalizedString("button_continue");

        public override string labelWindowName => LocalizationManager.GetLocalizedString("mivolix_fastfoto");

        public override string labelQuestion => LocalizationManager.GetLocalizedString("cant_edit_some_photos");
    }
}
