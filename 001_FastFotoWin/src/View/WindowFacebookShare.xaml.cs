/*
 * Hosts the Facebook sharing pages in a window that hides when asked to close instead of closing.
 * Show moves itself onto the UI thread and sets a localized title. Each time a page is shown, the
 * title-bar system menu is turned on only for PageFacebookShare and turned off for every other
 * page.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.View.Core;

namespace FastFotoWin.View
{
    [AttWindow(UiWindowName.windowFacebookShare)]
    public partial class WindowFacebookShare : WindowWithPages, IWindow
    {
        /// <summary>
        /// Win32 index for reading and writing the window style bits with GetWindowLong and
        /// SetWindowLong.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public WindowFacebookShare()
        {
            InitializeComponent();
        }

        public void OnTryingClose()
        {
            Visibility = Visibility.Hidden;
        }

        public new void Show(params Object[] windowParams)
        {
            if (!Dispatcher.CheckAccess())
            {
                // Invoke runs synchronously on the UI thread, and the return stops the rest from
                // also running on the calling thread.
                Dispatcher.Invoke(delegate { Show(windowParams); });
                return;
            }

            Title = LocalizationManager.GetLocalizedString("facebook_window_title");

            base.Show();
        }

        protected override void DoShowView(IView view, params Object[] viewParams)
        {
            if (view is PageFacebookShare)
            {
                var handle = new WindowInteropHelper(this).Handle;
                // The OR adds the system-menu bit and keeps every other style bit as it was.
                SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) | WS_SYSMENU);
            }
            else
            {
                var handle = new WindowInteropHelper(this).Handle;
                // AND with the inverted mask clears only the system-menu bit.
                SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~WS_SYSMENU);
            }
        }
    }
}
