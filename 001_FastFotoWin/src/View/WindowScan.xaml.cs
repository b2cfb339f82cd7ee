/*
 * Scan window whose close attempts are handed to a static closing handler.
 */
using System.Windows;
using FastFotoCore.Ui;
using FastFotoCore.Ui.Model;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.View.Core;
using FastFotoWin.ViewModel;

namespace FastFotoWin.View
{
    /// <summary>
    /// Interaction logic for WindowScan.xaml
    /// </summary>
    [AttWindow(UiWindowName.windowScan)]
    public partial class WindowScan : WindowWithPages
    {
        public WindowScan()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The override's only step is calling DelegateWindowScanClosing.OnTryCloseWindowScan. It
        /// adds no closing logic of its own.
        /// </summary>
        protected override void DoOnTryingClose()
        {
            DelegateWindowScanClosing.OnTryCloseWindowScan();
        }
    }
}
