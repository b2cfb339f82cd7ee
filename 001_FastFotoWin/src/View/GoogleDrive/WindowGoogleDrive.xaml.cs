/*
 * Shows the Google Drive window as a modal dialog through the IWindow interface. When another
 * thread calls it, the call is moved onto the window's UI thread first.
 */
using System.Windows;
using System.Windows.Controls;
using FastFotoCore.Ui;
using System;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.View.Core;

namespace FastFotoWin.View.GoogleDrive
{
    /// <summary>
    /// Interaction logic for WindowGoogleDrive.xaml
    /// </summary>
    [AttWindow(UiWindowName.windowGoogleDrive)]
    public partial class WindowGoogleDrive : WindowWithPages, IWindow
    {
        public WindowGoogleDrive()
        {
            InitializeComponent();
        }

        void IWindow.Show(params object[] windowParams)
        {
            // Off the UI thread, the same method re-runs through the synchronous
            // Dispatcher.Invoke, so the caller waits until the dialog closes. The return keeps
            // ShowDialog from running on the wrong thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => {
                    ((IWindow)this).Show(windowParams);
                }));
                return;
            }

            ShowDialog();
            Activate();
        }
    }
}
