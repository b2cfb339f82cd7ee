/*
 * Hosts the Dropbox pages in a paged window and shows it modally when opened through IWindow.
 */
using System;
using System.Windows;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.View.Core;

namespace FastFotoWin.View
{
    /// <summary>
    /// Interaction logic for WindowDropbox.xaml
    /// </summary>
    [AttWindow(UiWindowName.windowDropbox)]
    public partial class WindowDropbox : WindowWithPages, IWindow
    {
        public WindowDropbox() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Explicit implementation, so only callers holding an IWindow reference reach this; it
        /// ignores windowParams and sets no Owner.
        /// </summary>
        void IWindow.Show(params object[] windowParams)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    Show(windowParams);
                }));
                return;
            }

            ShowDialog();
        }
    }
}
