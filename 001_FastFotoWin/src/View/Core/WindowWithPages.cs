/*
 * Hosts a WPF NavigationWindow that shows one IView page at a time and tracks whether the window
 * is shown. Show, ShowView and Hide each re-invoke themselves synchronously on the window's
 * dispatcher when called from another thread, so callers on any thread can use them. ShowView runs
 * the subclass hook DoShowView first, then navigates to the view and passes the parameters on to
 * the view's own Show. OnTryingClose forwards to DoOnTryingClose, which hides the window unless a
 * subclass overrides it.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using FastFotoCore.Ui.UiInterface;

namespace FastFotoWin.View.Core
{
    /// <summary>
    /// A window that shows one view (page) at a time. Closing is only a request: by default the
    /// window hides, and a window decides otherwise in DoOnTryingClose.
    /// </summary>
    public class WindowWithPages : NavigationWindow, IWindow
    {
        public bool isShown { get; private set; }

        public void Show(params object[] windowParams)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => Show(windowParams)));
                return;
            }

            base.Show();
            isShown = true;
            // A minimized window is restored first, so Activate brings a visible window to the
            // front.
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Activate();
        }

        public void ShowView(IView view, params object[] viewParams)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => ShowView(view, viewParams)));
                return;
            }

            DoShowView(view, viewParams);
            Navigate(view);
            view.Show(viewParams);
        }

        public new void Hide()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(Hide));
                return;
            }

            isShown = false;
            base.Hide();
        }

        public void OnTryingClose()
        {
            DoOnTryingClose();
        }

        protected virtual void DoOnTryingClose()
        {
            Hide();
        }

        protected virtual void DoShowView(IView view, params object[] viewParams)
        {
        }
    }
}
