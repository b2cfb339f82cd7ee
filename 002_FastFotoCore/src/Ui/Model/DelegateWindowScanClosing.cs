/*
 * Decides what closing the scan window does from the view it currently shows, testing in order and
 * acting only on the first match. Scan progress cancels the current scan. Enhancement progress
 * opens the cancel dialog unless cancelling has already begun. The file-naming view returns to the
 * main window, and the repeat view finishes the scan. Any other view does nothing.
 */
namespace FastFotoCore.Ui.Model
{
    public static class DelegateWindowScanClosing
    {
        public static void OnTryCloseWindowScan()
        {
            if (UiManager.instance.GetIsViewShownOnWindow(UiViewName.viewScanProgress, UiWindowName.windowScan))
            {
                if (FastFotoCore.ScanJob.BaseScanJob.currentScanJob != null)
                {
                    FastFotoCore.ScanJob.BaseScanJob.currentScanJob.CancelScanning();
                }
            }
            else if (UiManager.instance.GetIsViewShownOnWindow(UiViewName.viewEnhancementProgress, UiWindowName.windowScan))
            {
                if (!FastFotoCore.ScanJob.BaseScanJob.currentScanJob.isCancellingEnhancements)
                {
                    UiManager.instance.ShowWindow(UiWindowName.windowCancel, new object[] { DialogCancelType.CancelEnhancement });
                }
            }
            else if (UiManager.instance.GetIsViewShownOnWindow(UiViewName.viewScanNameFile, UiWindowName.windowScan))
            {
                // The naming view is shown again with false before the scan window is hidden and
                // the main window shown.
                UiManager.instance.ShowView(UiViewName.viewScanNameFile, UiWindowName.windowScan, new object[] { false });
                UiManager.instance.HideWindow(UiWindowName.windowScan);
                UiManager.instance.ShowWindow(UiWindowName.windowMain);
            }
            else if (UiManager.instance.GetIsViewShownOnWindow(UiViewName.viewScanRepeat, UiWindowName.windowScan) && FastFotoCore.ScanJob.BaseScanJob.currentScanJob != null)
            {
                FastFotoCore.ScanJob.BaseScanJob.currentScanJob.FinishScanning();
            }
        }
    }
}
