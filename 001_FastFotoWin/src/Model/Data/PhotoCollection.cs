/*
 * Keeps an observable list of the photos under one folder in step with the disk. Refresh first
 * removes, on the UI thread, photos whose files are no longer listed. It then starts a background
 * task that builds each new Photo off the UI thread and adds it through the dispatcher, so bound
 * views see changes only on their own thread. Every change and snapshot of the list made here
 * holds modifySyncObject, and the lock on syncLoad keeps loads from overlapping. CancelLoad stops
 * a running load between photos.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using FastFotoCore.Utils;
using FastFotoWin.Utility;
using FastFotoWin.ViewModel.MainWindowComponents.Enum;

namespace FastFotoWin.Model.Data
{
    /// <summary>
    /// The photos of the browsed folder (subfolders included), loaded in the background and kept
    /// in step with the files on disk.
    /// </summary>
    public class PhotoCollection : SortableObservableCollection<Photo>
    {
        /// <summary>
        /// Raised on the background task, not the UI thread, when the collection goes from empty to
        /// one photo.
        /// </summary>
        public event EventHandler eventOnFirstPhotoAdded = (sender, args) => { };
        /// <summary>
        /// Raised on the UI thread after each Remove(IEnumerable) call, including when nothing was
        /// removed.
        /// </summary>
        public event EventHandler eventOnRemovePhotosCompleted = (sender, args) => { };

        public string folderPath { get; }

        /// <summary>
        /// Volatile, so the background loop sees a value set from another thread without taking a
        /// lock.
        /// </summary>
        private volatile bool _isLoadCancelled;

        public PhotoCollection(string folderPath)
        {
            this.folderPath = folderPath;
        }

        /// <summary>
        /// Adds the photos whose files are new and drops those whose files are gone; the adding
        /// runs on a background task, one photo at a time.
        /// </summary>
        public Task Refresh()
        {
            List<string> paths;
            try
            {
                // An unreadable folder counts as empty, so the next step removes every photo.
                paths = FileUtility.GetAllImagesInFolder(folderPath).ToList();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                paths = new List<string>();
            }

            // Invoke blocks until the removal is done, so the load below starts from the pruned
            // list.
            Application.Current.Dispatcher.Invoke(() =>
            {
                lock (modifySyncObject)
                {
                    foreach (var gone in this.Where(photo => !paths.Contains(photo.path)).ToList())
                        Remove(gone);
                }
            });

            return Task.Run(() =>
            {
                lock (syncLoad)
                {
                    // Noted only once a running load has ended, so that its photos count as known.
                    HashSet<string> known;
                    // The known paths are copied under the lock, so the loop tests membership
                    // without holding it while photos decode.
                    lock (modifySyncObject)
                        known = new HashSet<string>(this.Select(photo => photo.path));
                    foreach (var path in paths.Where(path => !known.Contains(path)))
                    {
                        // The flag is checked before each photo, so a cancel takes effect after
                        // the photo in progress is added.
                        if (_isLoadCancelled)
                            return;
                        // Decoding happens here, on the background thread, outside any lock on the
                        // list.
                        var photo = new Photo(path);
                        bool isFirst = false;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            lock (modifySyncObject)
                            {
                                Add(photo);
                                isFirst = Count == 1;
                            }
                        });
                        // isFirst is read after Invoke returns, by which time the lambda has run.
                        if (isFirst)
                            eventOnFirstPhotoAdded(this, EventArgs.Empty);
                    }
                }
            });
        }

        public void CancelLoad()
        {
            _isLoadCancelled = true;
        }

        public void Sort(SortFotoType sortBy)
        {
            // Name sorts A to Z ignoring case. Every other option sorts newest first by date tag,
            // falling back to the write time; for example, an untagged photo written today comes
            // before one tagged a year ago.
            if (sortBy == SortFotoType.Name)
                Sort(photo => photo.name, StringComparer.OrdinalIgnoreCase);
            else
                Sort(photo => photo.dateTag ?? photo.lastWriteTime, ListSortDirection.Descending);
        }

        /// <summary>
        /// Photos not in the list are passed over by base.Remove.
        /// </summary>
        internal void Remove(IEnumerable<Photo> photos)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                lock (modifySyncObject)
                {
                    foreach (var photo in photos)
                        base.Remove(photo);
                }
                eventOnRemovePhotosCompleted(this, EventArgs.Empty);
            });
        }
    }
}
