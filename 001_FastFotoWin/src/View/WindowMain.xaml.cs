/*
 * Runs the main window, which gets a fresh ViewModelMainWindow each time it goes from hidden to
 * shown. Its view model is released whenever it hides. Closing only hides it, and Show and Hide
 * both move themselves onto the UI thread. A minimized window is restored and activated on Show,
 * and it is brought to the front once its content has rendered.
 */
using System;
using System.Windows;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.Model;
using FastFotoWin.Utility;
using FastFotoWin.ViewModel;

namespace FastFotoWin.View
{
    [AttWindow(UiWindowName.windowMain)]
    public partial class WindowMain : Window, IWindow
    {
        public WindowMain()
        {
            InitializeComponent();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            WindowsFacade.BringWindowToFront(this);
        }

        public void Show(params Object[] windowParams)
        {
            if (!Dispatcher.CheckAccess())
                Dispatcher.Invoke(delegate { Show(windowParams); });
            else
            {
                // The view model is rebuilt only when the window is not already visible, so
                // calling Show on a visible window keeps its current state.
                if (Visibility != Visibility.Visible)
                {
                    TrayIcon.Show();
                    // Releases any view model that is still attached before the new one replaces
                    // it.
                    ReleaseResource();
                    DataContext = new ViewModelMainWindow(this);
                }
                base.Show();
                // Minimized becomes Normal, while Normal and Maximized stay unchanged.
                WindowState = WindowState == WindowState.Minimized ? WindowState.Normal : WindowState;
                Activate();
            }
        }

        public void ShowView(IView view, params Object[] viewParams)
        {
            throw new NotSupportedException();
        }

        public void OnTryingClose()
        {
            Hide();
        }

        public new void Hide()
        {
            if (!Dispatcher.CheckAccess())
                Dispatcher.Invoke(delegate { Hide(); });
            else
            {
                ReleaseResource();
                base.Hide();
            }
        }

        private void ReleaseResource()
        {
            // A null or foreign DataContext is left alone, and setting it to null makes a repeated
            // call do nothing.
            if (DataContext is ViewModelMainWindow viewModelMainWindow)
            {
                viewModelMainWindow.ReleaseResources();
                DataContext = null;
            }
        }
    }
}
