using System.Windows;
using FastFotoCore.Ui;

namespace FastFotoWin.ViewModel
{
    /// <summary>
    /// A question over the main window whose answer, Yes or Cancel, goes into the shared
    /// messageBoxResult for ShowDialog's caller.
    /// </summary>
    public abstract class ViewModelDialogConfirm : ViewModelDialogCancel
    {
        protected ViewModelDialogConfirm(Window windowDialog) : base(windowDialog)
        {
            _windowDialog.Owner = (Window)UiManager.instance.GetWindow(UiWindowName.windowMain);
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
    }
}
