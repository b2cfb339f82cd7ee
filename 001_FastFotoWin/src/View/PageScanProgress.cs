/*
 * Binds a new scan-progress view model to the page when it is shown, then tells the current scan
 * job to start scanning.
 */
using System.Windows;
using System.Windows.Controls;

using FastFotoWin.ViewModel;

using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoCore.ScanJob;

namespace FastFotoWin.View
{
    /// <summary>
    /// スキャン進捗  (ProgressPage.xamlの2.0アップデート版)
    /// </summary>
    [AttView(UiViewName.viewScanProgress)]
    public partial class PageScanProgress : Page, IProgressable, IView
    {
        private ViewModelScanProgress _viewModel;

        public PageScanProgress()
        {
            this.InitializeComponent();
        }

        public void UpdateProgress(int progress)
        {
        }

        public void Show(params object[] parameters)
        {
            // The view model is bound before StartScanning is called, and every Show call starts
            // whichever job BaseScanJob.currentScanJob holds at that moment.
            _viewModel = new ViewModelScanProgress();
            DataContext = _viewModel;

            //撮影開始
            BaseScanJob.currentScanJob.StartScanning();
        }
    }
}
