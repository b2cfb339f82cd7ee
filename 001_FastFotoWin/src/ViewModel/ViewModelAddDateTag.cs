/*
 * Writes a date tag into the metadata of a list of photo files on a background thread. A valid
 * year in the Year picker enables the month box and the OK command. On OK the date is built, the
 * processing flag is set and all bindings are refreshed. The worker then runs the backup action,
 * tags each photo in turn while updating progress, and hides the window when it finishes or is
 * cancelled. Cancel sets a volatile flag that the worker reads between photos; before processing
 * starts, Cancel simply closes the window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using FastFotoCore;
using FastFotoCore.Localization;
using FastFotoCore.ScanJob.MetaData;
using FastFotoCore.Ui;
using FastFotoWin.Model.Data;
using FastFotoWin.ViewModel.Core;
using FastFotoWin.ViewModel.DateComponents;

namespace FastFotoWin.ViewModel
{
    /// <summary>
    /// Writes a chosen year and month or season as the date tag of the chosen photos, keeping
    /// their tags and flags, with progress and cancel.
    /// </summary>
    public class ViewModelAddDateTag : ViewModelBase
    {
        private readonly List<Photo> _photos;
        private readonly Action _ensureInitialPhotos;
        private volatile bool _isCancelled;
        private int _processedPhotosCount;
        private bool _isProcessing;

        /// <summary>
        /// parameters: the photos (List&lt;Photo&gt;), then the action that backs them up before
        /// they change.
        /// </summary>
        public ViewModelAddDateTag(Window window, object[] parameters)
        {
            // The parameters must arrive in this order and with these types, or the casts throw
            // InvalidCastException.
            _photos = (List<Photo>)parameters[0];
            _ensureInitialPhotos = (Action)parameters[1];
            year = new Year(false);
            monthAndSeason = new MonthAndSeason(false);
            year.PropertyChanged += (sender, args) =>
            {
                monthAndSeason.isMonthComboboxEnabled = StringUtility.IsYearValid(year.selectedYear);
                monthAndSeason.UpdateProperty();
                OnPropertyChanged(nameof(isOkEnabled));
            };
            buttonOk = new RelayCommand(OnClickOk, () => isOkEnabled);
            buttonCancel = new RelayCommand(CancelProcessing);
        }

        public Year year { get; }
        public MonthAndSeason monthAndSeason { get; }
        public RelayCommand buttonOk { get; }
        public RelayCommand buttonCancel { get; }

        public bool isOkEnabled => !_isProcessing && StringUtility.IsYearValid(year.selectedYear);

        public Visibility visibilityProgress => _isProcessing ? Visibility.Visible : Visibility.Collapsed;

        public int progress => _photos.Count == 0 ? 0 : 100 * _processedPhotosCount / _photos.Count;

        public string labelProgress => string.Format("{0}/{1}", _processedPhotosCount, _photos.Count);

        public string labelTitle => LocalizationManager.GetLocalizedString("button_adddate");
        public string labelButtonOk => LocalizationManager.GetLocalizedString("button_apply");
        public string labelButtonCancel => LocalizationManager.GetLocalizedString(_isCancelled ? "cancelling" : "button_cancel");

        public void CancelProcessing()
        {
            if (_isProcessing)
            {
                _isCancelled = true;
                OnPropertyChanged(nameof(labelButtonCancel));
            }
            else
            {
                UiManager.instance.HideWindow(UiWindowName.windowAddDateTag);
            }
        }

        public void ReleaseResources()
        {
            _isCancelled = true;
        }

        private void OnClickOk()
        {
            // The first four characters of the year are parsed and day 1 is used. For example, a
            // year starting "1987" with month index 6 gives 1 June 1987. A month index outside 1
            // to 12 makes DateTime throw.
            var dateTag = new DateTime(int.Parse(year.selectedYear.Substring(0, 4)), monthAndSeason.selectedMonthIndex, 1);
            _isProcessing = true;
            PropertyChangedAll(this);
            new Thread(() =>
            {
                // The backup action runs on the worker thread before any file is touched, so it
                // also stays off the UI thread.
                _ensureInitialPhotos();
                foreach (var photo in _photos)
                {
                    // The flag is checked only between photos, so a photo that is already being
                    // written finishes before the loop stops.
                    if (_isCancelled)
                        break;
                    AddDateTag(photo, dateTag);
                    _processedPhotosCount++;
                    OnPropertyChanged(nameof(progress));
                    OnPropertyChanged(nameof(labelProgress));
                }
                // This line is reached after both completion and cancellation, so the window
                // closes either way.
                UiManager.instance.HideWindow(UiWindowName.windowAddDateTag);
            }) { Name = "add_date_tag" }.Start();
        }

        private static void AddDateTag(Photo photo, DateTime dateTag)
        {
            try
            {
                string[] tags;
                FFMetaData flags;
                using (var stream = File.Open(photo.path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
                {
                    var metadata = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None).Metadata as BitmapMetadata;
                    tags = metadata?.Keywords?.ToArray() ?? new string[0];
                    // Each read consumes the stream, so it is rewound before the custom metadata
                    // read and again before the write.
                    stream.Position = 0;
                    flags = MetaDataEditor.GetCustomMetadata(stream) ?? new FFMetaData();
                    stream.Position = 0;
                    MetaDataEditor.AddMetaInfo(stream, tags, dateTag, flags);
                }
                // Runs only when the write did not throw.
                photo.LoadImage();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is NotSupportedException)
            {
                // Only file-access and unsupported-format errors are caught. They are logged and
                // skipped, and the loop continues with the next photo, which still counts as
                // processed.
                Log.Error("add_date_tag", "Cannot add the date tag to {0}: {1}", photo.path, e.Message);
            }
        }
    }
}
