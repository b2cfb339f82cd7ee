/*
 * Shows a modal dialog about disabling a named cloud service. The service name comes from the
 * first Show parameter and feeds a new ViewModelDisableCloudService, and the window is restored
 * from minimized and activated before ShowDialog blocks. Hide and OnTryingClose only hide the
 * window, leaving the view model in place until the next Show replaces it.
 */
using System;
using System.Windows;
using FastFotoCore;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.ViewModel;

namespace FastFotoWin.View
{
    /// <summary>
    /// Interaction logic for WindowDialogDisableCloudService.xaml
    /// </summary>
    [AttWindow(UiWindowName.windowDisableCloudService)]
    public partial class WindowDialogDisableCloudService : Window, IWindow
    {
        private string _cloudServiceName;

        public WindowDialogDisableCloudService()
        {
            InitializeComponent();
        }

        public new void Show(params object[] windowParams)
        {
            // Read before the thread check, so it runs again on the UI thread after marshalling;
            // an empty array or a non-string first element throws here.
            _cloudServiceName = (string)windowParams[0];
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    Show(windowParams);
                }));
                return;
            }


            DataContext = new ViewModelDisableCloudService(_cloudServiceName);
            // ShowDialog blocks until the dialog closes, so the minimized-state restore and
            // Activate run before it.
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
            }
            Activate();
            ShowDialog();
        }

        /// <summary>
        /// Will hide the window immediately (no-long asynchronous operations).
        /// </summary>
        public new void Hide()
        {

            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(base.Hide);
                return;
            }
            base.Hide();
        }

        public void ShowView(IView view, params object[] viewParams)
        {
        }

        public void OnTryingClose()
        {
            // A close attempt hides rather than closes, so the same instance can still be shown
            // again by a later Show.
            this.Visibility = Visibility.Hidden;
        }
    }
}
