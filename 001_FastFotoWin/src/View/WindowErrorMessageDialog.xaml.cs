/*
 * Modal error dialog: the constructor fills in the message, a localized title and a button
 * caption; the static ShowDialog creates it, blocks until its one button closes it and returns a
 * fixed result.
 */
using FastFotoCore.ErrorMessageDialog.Enum;
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using System.Windows;
using System.Windows.Controls;

namespace FastFotoWin.View
{
    /// <summary>
    /// Interaction logic for WindowErrorMessageDialog.xaml
    /// </summary>
    public partial class WindowErrorMessageDialog : Window
    {
        public WindowErrorMessageDialog(string message, ErrorMessageButton buttons)
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            this.InitializeComponent();
            messageTextBlock.Text = message;
            this.Title = LocalizationManager.GetLocalizedString("mivolix_fastfoto");
            // Only Ok and Continue set a caption; any other value leaves the button's content as
            // defined in the XAML.
            switch (buttons)
            {
                case ErrorMessageButton.Ok:
                    clickButton.Content = LocalizationManager.GetLocalizedString("button_ok");
                    break;
                case ErrorMessageButton.Continue:
                    clickButton.Content = LocalizationManager.GetLocalizedString("button_continue");
                    break;
            }
        }

        public static ErrorMessageDialogResult ShowDialog(string message, ErrorMessageButton buttons)
        {
            var windowMessageDialog = new WindowErrorMessageDialog(message, buttons);
            windowMessageDialog.Activate();
            var windowScan = UiManager.instance.GetWindow(UiWindowName.windowScan) as WindowScan;
            // The dialog is owned by the scan window only when that window exists and is shown;
            // otherwise it opens unowned.
            if (windowScan != null && windowScan.isShown)
            {
                windowMessageDialog.Owner = windowScan;
            }
            windowMessageDialog.ShowDialog();
            // The result is always Close, whichever caption the button had.
            return ErrorMessageDialogResult.Close;
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
