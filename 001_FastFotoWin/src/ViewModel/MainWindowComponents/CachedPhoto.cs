/*
 * Holds one undo backup: the edited photo's path, the path of its copy made before editing, and a
 * last write time that the editor compares with the photo file to decide whether the copy still
 * applies.
 */
using System;

namespace FastFotoWin.ViewModel.MainWindowComponents
{
    internal class CachedPhoto
    {
        public string originalPhotoPath { get; private set; }

        public string cachedPhotoPath { get; private set; }

        public DateTime lastWriteTime { get; set; }

        public CachedPhoto(string originalPhotoPath, DateTime originalPhotoLastWriteTime, string cachedPhotoPath)
        {
            this.originalPhotoPath = originalPhotoPath;
            this.lastWriteTime = originalPhotoLastWriteTime;
            this.cachedPhotoPath = cachedPhotoPath;
        }

        public void UpdateLastModifiedDate(DateTime newLastWriteTime)
        {
            lastWriteTime = newLastWriteTime;
        }
    }
}
