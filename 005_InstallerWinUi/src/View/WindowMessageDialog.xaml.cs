/*
 * Shows a localized modal message window with one of three button sets and reports which button
 * closed it. The static ShowMessageDialog builds the window and blocks in ShowDialog. It then
 * reads back the static _result, which each click handler sets just before closing the window, so
 * the answer outlives the instance.
 */
using System.Windows;
using System.Windows.Controls;
using InstallerWinUi.Model;


namespace InstallerWinUi.View
{
    /// <summary>
    /// Interaction logic for WindowMessageDialog.xaml
    /// </summary>
    public partial class WindowMessageDialog : Window
    {
        /// <summary>
        /// Selects which buttons the constructor makes visible: Repair and Uninstall, Yes and No,
        /// or Ok alone.
        /// </summary>
        public enum Buttons 
        {
            RepairUninstall,
            YesCancel,
            Ok
        }
        /// <summary>
        /// The No button and a title-bar close both map to Close; there is no separate No value.
        /// </summary>
        public enum MessageDialogResult 
        {
            Repair,
            Uninstall,
            Ok,
            Close,
            Yes
        }

        public WindowMessageDialog(string message, Buttons buttons)
        {
            InitializeComponent();
            // The localized header line and left alignment are used only for the yes/no question;
            // other messages are centred with no header. Hidden, unlike Collapsed, keeps each
            // unused control's space in the WPF layout.
            labelMessageHeader.Visibility = buttons == Buttons.YesCancel ? Visibility.Visible : Visibility.Hidden;
            labelMessage.HorizontalContentAlignment = buttons == Buttons.YesCancel ? HorizontalAlignment.Left : HorizontalAlignment.Center;

            labelMessageHeader.Content = LocalizationManager.GetLocalizedString("cancel_setup");
            labelMessage.Content = message;
            this.Title = LocalizationManager.GetLocalizedString("instal_header");

            // Each button is visible only for the set it belongs to, so exactly one set shows for
            // any Buttons value.
            buttonNo.Visibility = buttons == Buttons.YesCancel ? Visibility.Visible : Visibility.Hidden;
            buttonYes.Visibility = buttons == Buttons.YesCancel ? Visibility.Visible : Visibility.Hidden;
            buttonRepair.Visibility = buttons == Buttons.RepairUninstall ? Visibility.Visible : Visibility.Hidden;
            buttonUninstall.Visibility = buttons == Buttons.RepairUninstall ? Visibility.Visible : Visibility.Hidden;
            buttonOk.Visibility = buttons == Buttons.Ok ? Visibility.Visible : Visibility.Hidden;


            // All five captions are set, even those of hidden buttons.
            buttonRepair.Content = LocalizationManager.GetLocalizedString("button_repair");
            buttonUninstall.Content = LocalizationManager.GetLocalizedString("button_uninstall");
            buttonOk.Content = LocalizationManager.GetLocalizedString("button_ok");
            buttonYes.Content = LocalizationManager.GetLocalizedString("button_yes");
            buttonNo.Content = LocalizationManager.GetLocalizedString("button_no");
        }

        /// <summary>
        /// The result is static, so it is reset for each dialog: closing a dialog with the title
        /// bar returns Close.
        /// </summary>
        private static MessageDialogResult _result = MessageDialogResult.Close;
        /// <summary>
        /// Blocks until the dialog closes, then returns the button pressed, or Close.
        /// </summary>
        public static MessageDialogResult ShowMessageDialog(string message, Buttons buttons)
        {
            _result = MessageDialogResult.Close;
            WindowMessageDialog dialog = new WindowMessageDialog(message, buttons);
            dialog.Activate();
            dialog.ShowDialog();
            return _result;
        }

        private void OnClickRepair(object sender, RoutedEventArgs e)
        {
            _result = MessageDialogResult.Repair;
            this.Close();
        }

        private void OnClickUninstal(object sender, RoutedEventArgs e)
        {
            _result = MessageDialogResult.Uninstall;
            this.Close();
        }

        private void OnClickOk(object sender, RoutedEventArgs e)
        {
            _result = MessageDialogResult.Ok;
            this.Close();
        }

        private void OnClickNo(object sender, RoutedEventArgs e)
        {
            // No reports Close, so a caller cannot tell it apart from closing the window.
            _result = MessageDialogResult.Close;
            this.Close();
        }

        private void OnClickYes(object sender, RoutedEventArgs e)
        {
            _result = MessageDialogResult.Yes;
            this.Close();
        }
    }
}
