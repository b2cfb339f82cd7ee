using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace InstallerWinUi.View
{
    /// <summary>
    /// The installer's progress window; ViewModelWindowProgress drives it.
    /// </summary>
    public partial class WindowProgress : Window
    {
        private const uint SC_CLOSE = 0xF060;
        private const uint MF_BYCOMMAND = 0x0;
        private const uint MF_GRAYED = 0x1;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        public WindowProgress()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Greys out the title bar's close button once the work can no longer be left.
        /// </summary>
        public void DisableCloseButton()
        {
            var handle = new WindowInteropHelper(this).Handle;
            EnableMenuItem(GetSystemMenu(handle, false), SC_CLOSE, MF_BYCOMMAND | MF_GRAYED);
        }
    }
}
