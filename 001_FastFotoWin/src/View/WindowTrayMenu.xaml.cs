using System;
using System.Windows;
using System.Windows.Input;
using FastFotoWin.View.Core;
using FastFotoWin.ViewModel;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;

namespace FastFotoWin.View
{
    /// <summary>
    /// Menu on tray clicking
    /// </summary>
    [AttWindow(UiWindowName.windowTrayMenu)]
    public partial class WindowTrayMenu : Window, IWindow
    {
        private ViewModelTrayMenu _viewModel = new ViewModelTrayMenu();

        public WindowTrayMenu()
        {
            this.InitializeComponent();

            this.DataContext = _viewModel;
        }

        /// <summary>
        /// Shows window.
        /// </summary>
        /// <param name="windowParams">The window parameters.</param>
        public void Show(params object[] windowParams)
        {
            if (!this.Dispatcher.CheckAccess())// if the window was opened not from the main thread
            {
                // The marshalled call passes no parameters; they are not used by this method
                // either way.
                this.Dispatcher.Invoke(() => { this.Show(); });
                return;
            }

            // Properties are refreshed on every opening so the menu reflects the current state.
            _viewModel.UpdateProperties();

            base.Show();
            // Position is set after base.Show, so the window's final Width and Height are
            // available.
            this.UpdateWindowPosition();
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
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Called when mouse leave this window
        /// </summary>
        /// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Leaving the menu with the mouse hides it, so it behaves like a popup.
            this.Hide();
        }

        /// <summary>
        /// Updates the window position.
        /// </summary>
        private void UpdateWindowPosition()
        {
            // Gap in device-independent pixels between the menu and the work-area edge.
            int gap = 5;

            var taskbarInfo = TaskBarFinder.GetFirstTaskBar();
            switch (taskbarInfo.taskBarLocation)
            {
                case TaskBarLocation.Bottom:
                    // Work-area size is used as the far edge, which treats the work area as
                    // starting at 0,0. Example: width 1920, menu 300, gap 5 gives Left 1615.
                    this.Left = SystemParameters.WorkArea.Width - this.Width - gap;
                    this.Top = SystemParameters.WorkArea.Height - this.Height - gap;
                    break;
                case TaskBarLocation.Left:
                    // With a left taskbar the menu sits just right of it, at taskbar width plus
                    // gap.
                    this.Left = taskbarInfo.taskBarRectangle.Width + gap;
                    this.Top = SystemParameters.WorkArea.Height - this.Height - gap;
                    break;
                case TaskBarLocation.Top:
                    this.Left = SystemParameters.WorkArea.Width - this.Width - gap;
                    // Adds the taskbar height back, because with a top taskbar the work-area
                    // height is shorter than the screen by that amount.
                    this.Top = SystemParameters.WorkArea.Height - this.Height + taskbarInfo.taskBarRectangle.Height - gap;
                    break;
                case TaskBarLocation.Right:
                    // Same as bottom placement: the right taskbar is already excluded from the
                    // work-area width.
                    this.Left = SystemParameters.WorkArea.Width - this.Width - gap;
                    this.Top = SystemParameters.WorkArea.Height - this.Height - gap;
                    break;
                default:
                    this.Left = SystemParameters.WorkArea.Width - this.Width - gap;
                    this.Top = SystemParameters.WorkArea.Height - this.Height - gap;
                    break;
            }
        }

        void IWindow.Hide()
        {
            this.Hide();
        }
    }
}
