/*
 * Backs the confirmation dialog for abandoning a crop, using the shared cancel-dialog logic with
 * OK and Cancel button texts and no header line. It performs no action of its own. Each button
 * only stores Yes or Cancel in the static result that ViewModelDialogCancel.ShowDialog returns, so
 * the code that opened the dialog decides what happens next.
 */
using System.Windows;
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using FastFotoWin.View;

namespace FastFotoWin.ViewModel
{
    public class ViewModelCancelCrop : ViewModelDialogCancel
    {
        public ViewModelCancelCrop(System.Windows.Window windowDialog)
            : base(windowDialog)
        {
            // The dialog is owned by the main window, so in WPF it stays above that window and is
            // minimized with it.
            _windowDialog.Owner = (System.Windows.Window)UiManager.instance.GetWindow(UiWindowName.windowMain);
        }

        public override System.Windows.Visibility isLabelQuestionHeaderVisible
        {
            get { return System.Windows.Visibility.Collapsed; }
        }

        protected override void DoOnCancel()
        {
            messageBoxResult = MessageBoxResult.Cancel;
        }

        protected override void DoOnClickYes()
        {
            messageBoxResult = MessageBoxResult.Yes;
        }

        public override string labelButtonNo
        {
            get { return LocalizationManager.GetLocalizedString("button_cancel"); }
        }

        public override string labelButtonYes
        {
            get { return LocalizationManager.GetLocalizedString("button_ok"); }
        }

        public override string labelWindowName
        {
            get { return LocalizationManager.GetLocalizedString("cancel_crop_title"); }
        }

        public override string labelQuestion
        {
            get
            {
                return LocalizationManager.GetLocalizedString("cancel_crop_text");
            }
        }
    }
}
