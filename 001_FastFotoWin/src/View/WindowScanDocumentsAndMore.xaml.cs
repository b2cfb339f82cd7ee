using System;
using System.Windows;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.ViewModel;

namespace FastFotoWin.View
{
    [AttWindow(UiWindowName.windowScanAndMore)]
    public partial class WindowScanDocumentsAndMore : Window, IWindow
    {
        public WindowScanDocumentsAndMore()
        {
            this.InitializeComponent();

            // Mirrors minimize and restore onto the owner so both windows move together; Maximized
            // is not copied, so maximizing this window leaves the owner unchanged.
            this.StateChanged += (sender, args) =>
            {
                if (this.WindowState == WindowState.Minimized || this.WindowState == WindowState.Normal)
                {
                    // Owner is set only in Show, so a state change before Show would hit a null
                    // owner here.
                    this.Owner.WindowState = this.WindowState;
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
                // Invoke blocks the calling thread until the UI thread has run Show, and
                // ShowDialog inside it keeps that thread waiting until the dialog closes.
                this.Dispatcher.Invoke(() => { this.Show(windowParams); });
                return;
            }

            //create data context
            this.DataContext = new ViewModelScanDocumentsAndMore();

            // set up owner
            this.Owner = UiManager.instance.GetWindow(UiWindowName.windowMain) as Window;

            // ShowDialog is modal and returns only after the window closes or hides, so code after
            // Show in the caller runs later.
            this.ShowDialog();
        }

        /// <summary>
        /// Shows the view on the window.
        /// </summary>
        /// <param name="view">View to show.</param>
        /// <exception cref="NotSupportedException"></exception>
        public void ShowView(IView view, params object[] viewParams)
        {
            // This window has no pages, so any request to host a view fails.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Called when cross clicked to close window. If window not hidden, ui is confused.
        /// </summary>
        public void OnTryingClose()
        {
            (this.DataContext as ViewModelScanDocumentsAndMore)?.ReleaseResources();
            // Hidden rather than closed, so the same instance can be shown again; a closed WPF
            // window cannot be reopened.
            this.Visibility = Visibility.Hidden;
        }

        void IWindow.Hide()
        {
            this.Hide();
        }
    }
}
