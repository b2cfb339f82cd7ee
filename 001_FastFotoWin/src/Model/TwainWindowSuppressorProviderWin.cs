/*
 * Closes one specific window as soon as it is created. The control's handle is registered as a
 * shell hook window, so the shell sends it the registered SHELLHOOK message for top-level window
 * events. While shouldSuppress is true, WndProc picks out window-created events and checks the new
 * window's title and owning process. On a match it posts WM_CLOSE to that window and then calls
 * onWindowSuppressed. Dispose deregisters the hook.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using FastFotoCore;
using FastFotoCore.TwainMessageSuppressor;

namespace FastFotoWin.Model
{
    class TwainWindowSuppressorProviderWin : Control, ITwainWindowSuppressorProvider
    {
        #region WinAPI
        public enum ShellEvents
        {
            HSHELL_WINDOWCREATED = 1,
            HSHELL_WINDOWDESTROYED = 2,
            HSHELL_ACTIVATESHELLWINDOW = 3,
            HSHELL_WINDOWACTIVATED = 4,
            HSHELL_GETMINRECT = 5,
            HSHELL_REDRAW = 6,
            HSHELL_TASKMAN = 7,
            HSHELL_LANGUAGE = 8,
            HSHELL_ACCESSIBILITYSTATE = 0xB,
            HSHELL_APPCOMMAND = 0xC
        }

        [DllImport("user32.dll", EntryPoint = "RegisterWindowMessageA", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern Int32 RegisterWindowMessage(string lpString);

        [DllImport("user32", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern Int32 DeregisterShellHookWindow(IntPtr hWnd);

        [DllImport("user32", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern Int32 RegisterShellHookWindow(IntPtr hWnd);

        [DllImport("user32", EntryPoint = "GetWindowTextA", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern Int32 GetWindowText(IntPtr hwnd, StringBuilder lpString, Int32 cch);

        [DllImport("user32", EntryPoint = "GetWindowTextLengthA", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern Int32 GetWindowTextLength(IntPtr hwnd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern UInt32 GetWindowThreadProcessId(IntPtr hWnd, out UInt32 processId);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool PostMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);
        #endregion

        public Action onWindowSuppressed { get; set; }
        public bool shouldSuppress { get; set; }

        /// <summary>
        /// This is the message id that RegisterWindowMessage returns for "SHELLHOOK". Shell
        /// notifications arrive with this id, carrying the event code in wParam and the window
        /// handle in lParam.
        /// </summary>
        readonly Int32 _msgNotify;

        const Int32 _wmClose = 0x0010;
        const string _scanServiceProcessName = "ScanService";
        const string _suppressedWindowTitle = "MIVOLIX Scan";

        public TwainWindowSuppressorProviderWin()
        {
            _msgNotify = RegisterWindowMessage("SHELLHOOK");
            // Reading Handle here creates the control's window, which must exist before it can be
            // registered.
            RegisterShellHookWindow(this.Handle);
        }

        string GetWindowTitle(IntPtr hwnd)
        {
            // Allocate correct string length first
            StringBuilder sb = new StringBuilder();

            // One extra character is reserved for the terminating null, because GetWindowText
            // copies at most cch - 1 characters.
            int length = GetWindowTextLength(hwnd) + 1;
            sb.Capacity = length;
            GetWindowText(hwnd, sb, sb.Capacity);

            return sb.ToString();
        }

        protected override void WndProc(ref Message m)
        {
            if (shouldSuppress && m.Msg == _msgNotify)
            {
                Int32 wParam = m.WParam.ToInt32();

                if (wParam == (int)ShellEvents.HSHELL_WINDOWCREATED)
                {
                    UInt32 pId;
                    string windowTitle = GetWindowTitle(m.LParam);

                    GetWindowThreadProcessId(m.LParam, out pId);

                    // Both tests must hold. The owning process must be named ScanService (process
                    // names are compared without the .exe extension), and the title must equal the
                    // constant exactly, case included.
                    if (Process.GetProcessesByName(_scanServiceProcessName).Any(x => x.Id == (int)pId) && windowTitle.Equals(_suppressedWindowTitle))
                    {
                        // PostMessage queues WM_CLOSE and returns without waiting, so the window
                        // may still exist when the callback runs.
                        PostMessage(m.LParam, _wmClose, IntPtr.Zero, IntPtr.Zero);
                        if (onWindowSuppressed != null)
                            onWindowSuppressed();
                    }
                }
            }

            // Every message, suppressed or not, still goes to the base handler.
            base.WndProc(ref m);
        }

        protected override void Dispose(bool disposing)
        {
            // A failure to deregister is only logged, and disposal carries on.
            try
            {
                DeregisterShellHookWindow(this.Handle);
            }
            catch
            {
                Log.Error("twain_window_suppressor", "Error DeregisterShellHookWindow");
            }

            base.Dispose(disposing);
        }
    }
}
