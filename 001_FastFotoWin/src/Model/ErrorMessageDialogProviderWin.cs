using System.Linq;

namespace FastFotoWin.Model
{
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    using FastFotoCore.ErrorMessageDialog;
    using FastFotoCore.ErrorMessageDialog.Enum;

    using FastFotoWin.View;

    public class ErrorMessageDialogProviderWin : IErrorMessageDialogProvider
    {
        public ErrorMessageDialogResult Show(string message, ErrorMessageButton buttons)
        {
            // A dialog box can not be shown from a non STA thread, so show it on the UI thread.
            if (Application.Current.Dispatcher != Dispatcher.FromThread(Thread.CurrentThread))
            {
                // Re-enters this method on the screen thread, where the check passes, and blocks
                // the caller until the dialog returns its result.
                return Application.Current.Dispatcher.Invoke(() => this.Show(message, buttons));
            }

            return WindowErrorMessageDialog.ShowDialog(message, buttons);
        }
    }
}
