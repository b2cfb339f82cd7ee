using System;
using System.Collections.Generic;
using System.IO;
using FastFotoCore;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;

namespace FastFotoWin.Model.Data
{
    public static class FotoUtil
    {
        /// <summary>
        /// Deletes the photos' files one by one, reporting each to the progress window, then takes
        /// the deleted ones out of the collection and closes the progress window. A file that
        /// can't be deleted stops the removal and calls onStopped.
        /// </summary>
        public static void RemoveFoto(PhotoCollection photoCollection, List<Photo> photos, IProgressable progress, Action onStopped)
        {
            var removed = new List<Photo>(photos.Count);
            try
            {
                foreach (var photo in photos)
                {
                    try
                    {
                        File.Delete(photo.path);
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        Log.Error("foto_util", "Cannot delete {0}: {1}", photo.path, e.Message);
                        onStopped();
                        break;
                    }
                    removed.Add(photo);
                    progress?.UpdateProgress(removed.Count);
                }
                photoCollection.Remove(removed);
            }
            finally
            {
                LaunchUtility.isPhotoDeleting = false;
                UiManager.instance.HideWindow(UiWindowName.windowEnchancementProgress);
            }
        }
    }
}
