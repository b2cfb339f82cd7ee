/*
 * Tracks a Facebook upload for the progress view by listening to a FacebookShareModel's progress
 * and completion events, from construction until the upload completes. Each progress report stores
 * the counts, recomputes the percentage and raises change notifications for the bar and the text.
 */
using System;
using FastFotoCore.Localization;
using FastFotoWin.Model;
using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel
{
    class ViewModelFacebookProgress : ViewModelBase
    {
        public float progress { get; set; }

        private FacebookShareModel _model;
        private int _uploaded;
        private int _total;

        public string descriptionText
        {
            get { return LocalizationManager.GetLocalizedString("facebook_progress_description"); }
        }

        public string headerText
        {
            get
            {
                return LocalizationManager.GetLocalizedString("facebook_progress_header");
            }
        }
        
        public string progressText
        {
            get
            {
                // The suffix is "s" only when more than one photo has been uploaded, so 0 and 1
                // read singular and 2 reads plural. Counts are 0 until the first report.
                var pluralSuffix = _uploaded > 1 ? "s" : "";
                return String.Format(LocalizationManager.GetLocalizedString("facebook_photos_uploaded"), _uploaded, pluralSuffix);
            }
        }

        public ViewModelFacebookProgress(FacebookShareModel model)
        {
            _model = model;
            _model.onUploadCompleted += OnUploadCompleted;
            _model.onUploadProgressUpdate += OnUploadProgressUpdate;
        }

        private void OnUploadProgressUpdate(int uploaded, int total)
        {
            _uploaded = uploaded;
            _total = total;
            // Float arithmetic keeps the fraction: 3 of 8 uploaded gives 37.5.
            progress = 100f*uploaded/total;
            OnPropertyChanged("progress");
            OnPropertyChanged("progressText");
        }

        private void OnUploadCompleted()
        {
            // Unsubscribing on completion detaches this view model from the model's events.
            _model.onUploadCompleted -= OnUploadCompleted;
            _model.onUploadProgressUpdate -= OnUploadProgressUpdate;
        }
    }
}
