using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FastFotoCore.Config;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.ViewModel;

namespace FastFotoWin.View
{
    [AttWindow(UiWindowName.windowSettings)]
    public partial class WindowSettings : Window, IWindow
    {
        ViewModelSettings _viewModel;
        public WindowSettings()
        {
            this.InitializeComponent();

            // Only minimizing is passed to the owner; restoring this window does not restore the
            // owner.
            this.StateChanged += (sender, args) =>
            {
                if (this.WindowState == WindowState.Minimized)
                {
                    this.Owner.WindowState = WindowState.Minimized;
                }
            };
        }

        /// <summary>
        /// Shows window.
        /// </summary>
        /// <param name="windowParams">The window parameters.</param>
        public void Show(params object[] windowParams)
        {
            if (!this.Dispatcher.CheckAccess())// if the window was opened not from the main thread
            {
                // The call blocks until the UI thread has shown and closed the modal dialog.
                this.Dispatcher.Invoke(() => { this.Show(windowParams); });
                return;
            }

            // Any parameter equal to "switchToEnchancement" selects the enhancement tab, wherever
            // it appears in the list.
            foreach (var item in windowParams)
            {
                if (item.Equals("switchToEnchancement"))
                {
                    this.enchancementTab.IsSelected = true;
                }
            }
            // The first parameter is cast to string, so a non-string first parameter throws; with
            // no parameters the command is empty.
            var command = windowParams.Length > 0 ? (string)windowParams[0] : string.Empty;

            //create data context
            _viewModel = new ViewModelSettings(this, command);

            //set up owner
            if (ConfigManager.isConfigurationCompleted)
            {
                this.Owner = UiManager.instance.GetWindow(UiWindowName.windowMain) as Window;
            }
            else
            {
                this.Owner = UiManager.instance.GetWindow(UiWindowName.windowSetup) as Window;
            }

            this.DataContext = _viewModel;

            // The restore point is taken after the view model is built and before the dialog
            // opens, so the edits made in this session can be rolled back to it.
            ConfigManager.CreateRestorePoint();

            this.ShowDialog();
        }

        /// <summary>
        /// Hides the window.
        /// </summary>
        public new void Hide()
        {
            // _viewModel.OnHide runs before base.Hide, on the UI thread; the view model is null if
            // Hide is called before the first Show.
            if (!this.Dispatcher.CheckAccess())// if the window was opened not from the main thread
            {
                this.Dispatcher.Invoke(this.Hide);
                return;
            }
            _viewModel?.OnHide();
            base.Hide();
        }

        /// <summary>
        /// Shows the view on the window.
        /// </summary>
        /// <param name="view">View to show.</param>
        /// <exception cref="System.NotSupportedException"></exception>
        public void ShowView(IView view, params object[] viewParams)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Called when cross clicked to close window. If window not hidden, ui is confused.
        /// </summary>
        public void OnTryingClose()
        {
            _viewModel?.OnTryingClose();
        }
        /// <summary>
        /// Making sure that before all checkboxes are off, sets "shouldApplyToCopy" to true, so that it will be applied when one is pressed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var checkboxes = new List<CheckBox>
            {
                checkBoxAutoEnhance,
                checkBoxRemoveRedEyes,
                checkBoxRestoreColors
            };
            // The query is lazy, so Count and First each read the current IsChecked values again.
            var checkedCheckboxes =  checkboxes.Where(checkBox => checkBox.IsChecked == true);

            // True only when the clicked box has just become the single checked one, that is, the
            // set went from none checked to one.
            if (checkedCheckboxes.Count() == 1 && sender == checkedCheckboxes.First())
            {
                _viewModel.shouldApplyToCopy = true;
            }
        }
    }
}
