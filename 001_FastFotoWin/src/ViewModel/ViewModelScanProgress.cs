/*
 * Shows scan progress with a stop button that asks the current scan job to cancel. The job's
 * cancel event sets isCancelling, which disables the button and switches its label.
 */
using FastFotoCore;
using FastFotoCore.Localization;
using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel {
    internal class ViewModelScanProgress : ViewModelBase
    {
        public RelayCommand buttonStopScanning { get; private set; }

        private bool _isCancelling;

        /// <summary>
        /// Both the button label and its enabled state derive from this flag, so the setter
        /// notifies both.
        /// </summary>
        public bool isCancelling {
            get { return _isCancelling; }
            set {
                _isCancelling = value;
                OnPropertyChanged("buttonLabelStopScanning");
                OnPropertyChanged("buttonStopScanningIsEnabled");
            }
        }

        public bool buttonStopScanningIsEnabled {
            get { return !isCancelling; }
        }

        public ViewModelScanProgress()
        {
            isCancelling = false;
            // The handler is attached only if a job exists at construction; with none, the button
            // never enters its cancelling state.
            if (FastFotoCore.ScanJob.BaseScanJob.currentScanJob != null)
                FastFotoCore.ScanJob.BaseScanJob.currentScanJob.eventOnScanningCancel += delegate { isCancelling = true; };
            else
                Log.Warn("view_scan", "Current ScanJob is null. Cannot subscribe for eventOnScanCancel.");
            buttonStopScanning = new RelayCommand(OnClickStopScanning);

        }

        private void OnClickStopScanning()
        {
            FastFotoCore.ScanJob.BaseScanJob.currentScanJob.CancelScanning();
        }

        public string labelScanning{ get { return LocalizationManager.GetLocalizedString("scan_waiting"); } }
        public string buttonLabelStopScanning { get { return LocalizationManager.GetLocalizedString(isCancelling ? "cancelling" : "cancel_scanning"); } }



    }

}
