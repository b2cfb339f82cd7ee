namespace FastFotoCore.Ui.Model
{
    /// <summary>
    /// Decides what closing the scan window means, depending on which view it currently shows.
    /// </summary>
    public static class DelegateWindowScanClosing
    {
        public static void OnTryCloseWindowScan()
        {
            if (UiManager.instance.GetIsViewShownOnWindow("scan_progress", "window_scan"))
            {
                if (FastFotoCore.ScanJob.BaseScanJob.currentScanJob != null)
                {
                    FastFotoCore.ScanJob.BaseScanJob.currentScanJob.CancelScanning();
                }
            }
            else if (UiManager.instance.GetIsViewShownOnWindow("enhancement_progress", "window_scan"))
            {
                // Assumes a scan job exists while enhancement progress is shown. It skips the
                // prompt if cancellation is already under way, so the dialog is not opened twice.
                if (!FastFotoCore.ScanJob.BaseScanJob.currentScanJob.isCancellingEnhancements)
                {
                    UiManager.instance.ShowWindow("window_cancel", new object[] { DialogCancelType.CancelEnhancement });
                }
            }
            else if (UiManager.instance.GetIsViewShownOnWindow("scan_name_file", "window_scan"))
            {
                // Resets the name view with a false parameter before hiding, so it is in that
                // state the next time the window opens.
                UiManager.instance.ShowView("scan_name_file", "window_scan", new object[] { false });
                UiManager.instance.HideWindow("window_scan");
                UiManager.instance.ShowWindow("window_main");
            }
            else if (UiManager.instance.GetIsViewShownOnWindow("scan_repeat", "window_scan") && FastFotoCore.ScanJob.BaseScanJob.currentScanJob != null)
            {
                FastFotoCore.ScanJob.BaseScanJob.currentScanJob.FinishScanning();
            }
        }
    }
}
