/*
 * Drives a progress window for a batch with a known photo count. The caller sets
 * processedPhotosCount as work proceeds, and its setter derives a percentage into progress. Title
 * and header text come from localization keys passed to the constructor.
 */
using FastFotoCore.Localization;
using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel
{
	public class ViewModelWindowEnchancementProgressMainWindow : ViewModelBase
	{


		private int _processedPhotosCount;
		private int _progress;
		private int _selectedFotoCount;
		private string _titleKey;
		private string _headerKey;


		public int selectedFotoCount
		{
			get
			{
				return _selectedFotoCount;
			}
			set
			{
				_selectedFotoCount = value;
				OnPropertyChanged("selectedFotoCount");
			}
		}
		public int processedPhotosCount
		{
			get
			{
				return _processedPhotosCount;
			}
			set
			{
				_processedPhotosCount = value;
				if (selectedFotoCount > 0)
					progress = 100 * processedPhotosCount / selectedFotoCount;
				OnPropertyChanged("labelProcessedPhotosCount");
				OnPropertyChanged("labelAllPhotosCount");
			}
		}
		public int progress
		{
			get
			{
				return _progress;
			}
			set
			{
				_progress = value;
				OnPropertyChanged("progress");
			}
		}
		public ViewModelWindowEnchancementProgressMainWindow(int selectedFotoCount, string titleKey, string headerKey)
		{
			this.selectedFotoCount = selectedFotoCount;
			_titleKey = titleKey;
			_headerKey = headerKey;
		}

		public string titleWindow { get { return LocalizationManager.GetLocalizedString(_titleKey); } }
		public string labelHeaderText { get { return LocalizationManager.GetLocalizedString(_headerKey); } }
		public string labelPlaeseWait { get { return LocalizationManager.GetLocalizedString("enchancement_progress_please_wait"); } }
		public string labelProcessedPhotosCount { get { return _processedPhotosCount.ToString(); } }
		public string labelAllPhotosCount { get { return selectedFotoCount.ToString(); } }
	}
}
