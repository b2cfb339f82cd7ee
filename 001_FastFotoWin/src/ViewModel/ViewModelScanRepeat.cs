/*
 * View model for the screen shown between scan batches: it exposes localized labels and two
 * commands, one that finishes the current scan job and one that shows the scan progress view again
 * in the scan window. The scanned photo count drives the count label.
 */
using FastFotoCore.Localization;
using FastFotoCore.ScanJob;
using FastFotoCore.Ui;
using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel
{
	public class ViewModelScanRepeat : ViewModelBase
	{
		public RelayCommand buttonDoneScanning { get; private set; }
		public RelayCommand buttonScanNextBatch { get; private set; }

		private int _scannedPhotosCount;

		public ViewModelScanRepeat(int scannedPhotosCount)
		{
			buttonDoneScanning = new RelayCommand(OnClickDoneScanning);
			buttonScanNextBatch = new RelayCommand(OnClickScanNextBatch);

			// Assigns through the property so the count label's change notification is raised.
			this.scannedPhotosCount = scannedPhotosCount;
		}

		private void OnClickDoneScanning()
		{
			BaseScanJob.currentScanJob.FinishScanning();
		}

		private void OnClickScanNextBatch()
		{
            UiManager.instance.ShowView(UiViewName.viewScanProgress, UiWindowName.windowScan, new object[0]);
		}

		public int scannedPhotosCount
		{
			get { return _scannedPhotosCount; }
			set
			{
				_scannedPhotosCount = value;
				// Only the derived label is announced, since the view binds to the text rather
				// than the raw count.
				OnPropertyChanged("labelScannedPhotosCount");
			}
		}

		public string labelScannedPhotosCount
		{
			get
			{
				string text = string.Empty;

				// A count of 1 uses the singular string; 0 or 5 go through the format string with
				// the number filled in.
				if (scannedPhotosCount == 1)
				{
					text = LocalizationManager.GetLocalizedString("one_photo_scanned");
				}
				else
				{
					text = string.Format(LocalizationManager.GetLocalizedString("photos_scanned"), scannedPhotosCount);
				}

				return text;
			}
		}

		public string labelQuestion
		{
			get { return LocalizationManager.GetLocalizedString("have_more_photos"); }
		}

		public string labelPlaceMorePhotos
		{
			// Embeds the next-batch button text so the instruction names the same label as the
			// button.
			get { return string.Format(LocalizationManager.GetLocalizedString("place_more_photos"), buttonLabelScanNextBatch); }
		}

		public string buttonLabelScanNextBatch
		{
			get { return LocalizationManager.GetLocalizedString("button_scan_next"); }
		}

		public string buttonLabelDoneScanning
		{
			get { return LocalizationManager.GetLocalizedString("button_finish"); }
		}
	}
}
