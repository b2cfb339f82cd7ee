/*
 * This part of the main window's view model points the photo list at a folder and tears down
 * subscriptions. BrowseFolder falls back to the configured photo root when the folder does not
 * exist, and builds a new PhotoCollection only when the folder differs. It then refreshes and
 * sorts the collection asynchronously and updates the editor cache. ReleasePhotoCollection cancels
 * loading and detaches the three collection handlers; it runs before each new collection is made
 * and from ReleaseResources.
 */
using System;
using System.IO;
using System.Windows;
using FastFotoCore.Config;
using FastFotoCore.Localization;
using FastFotoWin.Model.Data;

namespace FastFotoWin.ViewModel
{
    public partial class ViewModelMainWindow
    {
        /// <summary>
        /// Shows the photos of the folder. Browsing the folder already shown only brings the list
        /// in step with the files, so the selection stays.
        /// </summary>
        public void BrowseFolder(string folderPath)
        {
            // A folder that does not exist, or a null or empty path (Directory.Exists returns
            // false for these), is replaced by the photo root.
            if (!Directory.Exists(folderPath))
                folderPath = ConfigManager.rootPathToSavePhoto;
            folderPathPreview = folderPath;

            // Keeping the same collection for the same folder means Refresh updates the existing
            // items, so the list box keeps its selection.
            if (photoCollection == null || photoCollection.folderPath != folderPath)
            {
                // The old collection's load is cancelled and its handlers removed first, so a late
                // event from it cannot reach this view model.
                ReleasePhotoCollection();
                photoCollection = new PhotoCollection(folderPath);
                photoCollection.CollectionChanged += OnPhotoCollectionChanged;
                photoCollection.eventOnFirstPhotoAdded += OnFirstPhotoAdded;
                photoCollection.eventOnRemovePhotosCompleted += OnRemovePhotosCompleted;
            }

            // With nothing selected the combo reports -1; Math.Max turns that into 0, the first
            // sort type.
            var sortBy = (MainWindowComponents.Enum.SortFotoType)Math.Max(0, _windowMain.comboSortType.SelectedIndex);
            // sortBy is read before the refresh starts. The sort runs once Refresh's task ends,
            // whatever its outcome, and the ?. skips it if the collection has been cleared by
            // then.
            photoCollection.Refresh().ContinueWith(task => photoCollection?.Sort(sortBy));
            fotoEditor.UpdateCache(true);
        }

        public void ReleaseResources()
        {
            // Every handler hooked to application-wide or window objects is detached, so nothing
            // keeps calling into this view model after it is released.
            LocalizationManager.eventLanguageChanged -= OnLocalizationChange;
            Application.Current.Activated -= OnApplicationActivated;
            _windowMain.photosListBox.SelectionChanged -= OnPhotoSelectionChange;
            _windowMain.comboSortType.DropDownClosed -= OnSortDropdownClosed;
            _photoSelectionTimer.Stop();
            _photoSelectionTimer.Dispose();
            _previewDragScroll.ReleaseResources();
            fotoEditor.ReleaseResources();
            fotoSharing.ReleaseResources();
            fotoUploader.ReleaseResources();
            ReleasePhotoCollection();
        }

        private void ReleasePhotoCollection()
        {
            if (photoCollection == null)
                return;
            photoCollection.CancelLoad();
            photoCollection.CollectionChanged -= OnPhotoCollectionChanged;
            photoCollection.eventOnFirstPhotoAdded -= OnFirstPhotoAdded;
            photoCollection.eventOnRemovePhotosCompleted -= OnRemovePhotosCompleted;
        }
    }
}
