/*
 * Feeds the enhancement progress view: a percentage from the processed and scanned photo counts, a
 * processing label, and a Cancel button that can turn into a disabled "cancelling" state. Cancel
 * opens the shared cancel window with DialogCancelType.CancelEnhancement as its parameter. The
 * cancelling state is entered when the current scan job raises eventOnEnhancementCancel, which the
 * constructor subscribes to.
 */
using FastFotoCore;
using FastFotoCore.Localization;
using FastFotoCore.ScanJob;
using FastFotoCore.Ui;

namespace FastFotoWin.ViewModel
{
    internal class ViewModelEnhancementProgress : Core.ViewModelBase
    {
        private int _processedPhotosCount;
        private int _scannedPhotosCount;
        private int _progress;
        private bool _isCancelling;

    
        public Core.RelayCommand buttonCancel { get; private set; }

        public int processedPhotosCount
        {
            get { return _processedPhotosCount; }
            set 
            { 
                _processedPhotosCount = value;
                // The guard keeps a zero scanned count from dividing by zero; in that case
                // progress keeps its previous value. For example, 3 processed of 8 scanned gives
                // 300/8 = 37.
                if (scannedPhotosCount > 0)
                {
                    progress = (100*processedPhotosCount)/scannedPhotosCount;
                }
                OnPropertyChanged("processedPhotosCount");
            }
        }

        public int scannedPhotosCount
        {
            get { return _scannedPhotosCount; }
            set 
            { 
                _scannedPhotosCount = value;
                OnPropertyChanged("scannedPhotosCount");
            }
        }

        public int progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                OnPropertyChanged("progress");
            }
        }

        public bool isCancelling
        {
            get { return _isCancelling; }
            set
            {
                _isCancelling = value;
                // Raises changes for the two properties derived from this flag; no change is
                // raised for isCancelling itself.
                OnPropertyChanged("buttonLabelCancel");
                OnPropertyChanged("buttonCancelIsEnabled");
            }
        }

        public bool buttonCancelIsEnabled { get { return !isCancelling; } }

        public ViewModelEnhancementProgress(int scannedPhotosCount)
        {
            buttonCancel = new Core.RelayCommand(OnClickCancel);
            isCancelling = false;
            if (BaseScanJob.currentScanJob != null)
            {
                BaseScanJob.currentScanJob.eventOnEnhancementCancel +=
                    () =>
                    {
                        isCancelling = true;
                    };
            }
            else
            {
                // With no scan job there is nothing to subscribe to, so the button can never
                // switch to its cancelling state; only a warning is logged.
                Log.Warn("view_enhancement", "Current ScanJob is null. Cannot subscribe for eventOnEnhancementCancel.");
            }
            // Set last and through the property, so the change is raised. Updates to
            // processedPhotosCount compute progress only once this value is positive.
            this.scannedPhotosCount = scannedPhotosCount;
        }

        private void OnClickCancel()
        {
            UiManager.instance.ShowWindow(UiWindowName.windowCancel, DialogCancelType.CancelEnhancement);

        }

        public string labelProcessing
        {
            get
            {
                return LocalizationManager.GetLocalizedString("view_enhancement_progress_processing");
            }
        }

        public string buttonLabelCancel
        {
            get { return LocalizationManager.GetLocalizedString(isCancelling ? "cancelling" : "button_cancel"); }
        }
    }
}
