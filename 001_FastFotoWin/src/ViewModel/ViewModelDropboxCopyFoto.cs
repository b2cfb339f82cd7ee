/*
 * Drives the Dropbox window that offers to copy saved photos into Dropbox and then shows the
 * copy's progress. The _isCopying flag switches between a question mode (Yes and No) and a copying
 * mode (progress bar, a count such as 7/20 and Cancel), and the visibility and title properties
 * all derive from it. Progress arrives through DropboxManager's static events, which are
 * subscribed when copying starts and removed on completion.
 */
using System.Windows;
using FastFotoCore.Config;
using FastFotoCore.Dropbox;
using FastFotoCore.Localization;
using FastFotoCore.Ui;

namespace FastFotoWin.ViewModel
{
    public class ViewModelDropboxCopyFoto : Core.ViewModelBase
    {
        private bool _isCopying;
        private int _copiedPhotosCount;
        /// <summary>
        /// Taken from the configurator's file list at construction. It is the divisor for the
        /// percentage and also the target that decides whether completion counts as a full copy.
        /// </summary>
        private int _allPhotosCount;

        public Core.RelayCommand buttonYes { get; private set; }
        public Core.RelayCommand buttonNo { get; private set; }
        public Core.RelayCommand buttonCancel { get; private set; }

        public Visibility isCopyingVisible
        {
            get
            {
                return _isCopying ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility isQuestionVisibile
        {
            get { return !_isCopying ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string fotoFolder
        {
            get { return ConfigManager.rootPathToSavePhoto; }
        }

        public int copyingProgress { get; private set; }
        /// <summary>
        /// labelCopyCount starts at "0" and labelTotalFoto carries the slash, so the two together
        /// read like 0/20.
        /// </summary>
        public string labelCopyCount { get; private set; }
        public string labelTotalFoto { get; private set; }

        public ViewModelDropboxCopyFoto(object[] parameters)
        {
            buttonYes = new Core.RelayCommand(OnClickYes);
            buttonNo = new Core.RelayCommand(OnClickNo);
            labelCopyCount = "0";
            _allPhotosCount = DropboxManager.dropboxConfigurator.fileList.Count;
            if (DropboxManager.dropboxConfigurator?.fileList?.Count > 0)
                labelTotalFoto = "/" + _allPhotosCount;
            buttonCancel = new Core.RelayCommand(OnClickCancel);
            // A first parameter that is the boolean false opens the window directly in copying
            // mode and subscribes at once. Any other first parameter, or none, starts with the
            // question.
            if (parameters != null && parameters.Length > 0 && parameters[0] is bool && !(bool) parameters[0])
            {
                _isCopying = true;
                PropertyChangedAll(this);
                DropboxManager.eventOnCopyingProgress += OnCopyingProgressUpdate;
                DropboxManager.eventOnCopyingComplete += OnCopyingComplete;
            }
        }

        private void OnClickYes()
        {
            ConfigManager.isDropboxConfigured = true;
            // TrySyncWithDropbox reports whether copying started. Only on true does the window
            // switch to copying mode and subscribe; otherwise it is just hidden.
            _isCopying = DropboxManager.TrySyncWithDropbox(DropboxManager.dropboxConfigurator.fileList, false, true);
            if (!_isCopying)
            {
                UiManager.instance.HideWindow(UiWindowName.windowDropbox);
                return;
            }
            PropertyChangedAll(this);
            DropboxManager.eventOnCopyingProgress += OnCopyingProgressUpdate;
            DropboxManager.eventOnCopyingComplete += OnCopyingComplete;
        }

        private void OnCopyingComplete()
        {
            // Both handlers are removed first, so this instance stops receiving events from later
            // copies.
            DropboxManager.eventOnCopyingProgress -= OnCopyingProgressUpdate;
            DropboxManager.eventOnCopyingComplete -= OnCopyingComplete;
            DropboxManager.dropboxConfigurator.ConfigurationComplete(true);
            // The sync-done view appears only when the last reported count equals the total. For
            // example, 20 of 20 shows it, while 12 of 20 just hides the window.
            if (_copiedPhotosCount == _allPhotosCount)
                UiManager.instance.ShowView(UiViewName.viewCloudServiceSyncDone, UiWindowName.windowDropbox,
                    CloudServiceName.dropbox);
            else
                UiManager.instance.HideWindow(UiWindowName.windowDropbox);
        }

        private void OnCopyingProgressUpdate(int count)
        {
            _copiedPhotosCount = count;
            labelCopyCount = _copiedPhotosCount.ToString();
            // Integer percentage, multiplying before dividing: 7 copied of 20 gives 700/20 = 35,
            // and 1 of 3 gives 33.
            copyingProgress = _copiedPhotosCount * 100 / _allPhotosCount;
            OnPropertyChanged("copyingProgress");
            OnPropertyChanged("labelCopyCount");
        }

        private void OnClickNo()
        {
            // Declining still calls ConfigurationComplete(true), the same call made when copying
            // finishes. It then hides the window both through the configurator and through
            // UiManager.
            DropboxManager.dropboxConfigurator.ConfigurationComplete(true);
            DropboxManager.dropboxConfigurator.HideDropboxWindow();
            UiManager.instance.HideWindow(UiWindowName.windowDropbox);
        }

        private void OnClickCancel()
        {
            // Only forwards the request to DropboxManager; this handler neither changes the mode
            // nor hides the window.
            DropboxManager.CancelCopying();
        }

        public string labelTitle
        {
            get
            {
                return _isCopying
                    ? LocalizationManager.GetLocalizedString("label_copying_title")
                    : LocalizationManager.GetLocalizedString("label_question_title");
            }
        }

        public string labelNoticed
        {
            get
            {
                return string.Format(LocalizationManager.GetLocalizedString("label_contains_foto_count"),
                    _allPhotosCount);
            }
        }

        public string labelWouldYouLike
        {
            get
            {
                return LocalizationManager.GetLocalizedString("label_would_you_like");
            }
        }

        public string labelButtonYes
        {
            get { return LocalizationManager.GetLocalizedString("button_yes"); }
        }

        public string labelButtonNo
        {
            get { return LocalizationManager.GetLocalizedString("button_cancel"); }
        }

        public string labelPleaseWait
        {
            get
            {
                return LocalizationManager.GetLocalizedString("label_copying_please_wait");
            }
        }

        public string labelButtonCancel
        {
            get { return LocalizationManager.GetLocalizedString("button_cancel"); }
        }
    }
}
