using System.Windows;

namespace FastFotoWin.Utility
{
    public static class WindowsFacade
    {
        /// <summary>
        /// Lifts the window above other programs' windows: topmost for a moment, then back.
        /// </summary>
        public static void BringWindowToFront(Window window)
        {
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            window.Activate();
            window.Topmost = true;
            window.Topmost = false;
            window.Focus();
        }
    }
}
