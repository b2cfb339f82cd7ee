/*
 * Copies scanned photos into the local Dropbox folder. Init stores the platform environment and
 * notification provider, checks the saved state and hooks the scan-job done event so finished
 * scans sync on their own when automatic import is on; _dropboxEnvironment is null until Init
 * runs, and most members read it. TrySyncWithDropbox picks the files, hands them to the
 * configurator and copies them on a new thread that reports per-file progress, a completion event
 * and, for automatic runs, a notification. CancelCopying sets a static flag the copy loop reads
 * after each file.
 */
namespace FastFotoCore.Dropbox
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using FastFotoCore.Config;
    using FastFotoCore.Dropbox.Base;
    using FastFotoCore.ErrorMessageDialog;
    using FastFotoCore.ErrorMessageDialog.Enum;
    using FastFotoCore.Localization;
    using FastFotoCore.Notifications;
    using FastFotoCore.ScanJob;
    using FastFotoCore.Utils;

    public static class DropboxManager
    {
        /// <summary>
        /// Set by CancelCopying and cleared at the start of each TrySyncWithDropbox, so a cancel
        /// issued before a sync starts has no effect on it.
        /// </summary>
        private static bool _isCancelCopying;
        private static DropboxEnvironment _dropboxEnvironment;
        private static INotificationProvider _notificationProvider;
        private static DropboxConfigurator _dropboxConfigurator;

        public static DropboxEnvironment dropboxEnvironment
        {
            get { return _dropboxEnvironment; }
        }

        public static DropboxConfigurator dropboxConfigurator
        {
            get
            {
                if (_dropboxConfigurator == null)
                {
                    _dropboxConfigurator = new DropboxConfigurator();
                }

                return _dropboxConfigurator;
            }
        }

        public static event Action<int> eventOnCopyingProgress = (i) => { };

        public static event Action eventOnCopyingComplete = () => { };
        
        public static void Init(DropboxEnvironment dropboxEnvironment, INotificationProvider notificationProvider)
        {
            _dropboxEnvironment = dropboxEnvironment;
            _notificationProvider = notificationProvider;

            CheckDropboxState();

            // The option is checked when each scan finishes, not when Init runs, so changing it
            // later still takes effect.
            ScanJob.scanJobDoneEvent += photosPaths =>
                { 
                    if(ConfigManager.shouldImportAutomaticallyDropbox)
                        TrySyncWithDropbox(photosPaths);
                };
        }

        /// <summary>
        /// Returns true when a copy thread was started, not when anything was copied; it is false
        /// only when Dropbox is not configured after the state check.
        /// </summary>
        public static bool TrySyncWithDropbox(IEnumerable<string> scannedFotoPaths, bool isAutomaticUploading = true, bool shouldCopyFolderHierarchy = true)
        {
            bool isSyncStart = false;
            Log.Debug("dropbox_manager", "Start sync with dropbox");

            _isCancelCopying = false;

            CheckDropboxState();
            
            if (ConfigManager.isDropboxConfigured)
            {
                string[] pathsToPhotosSorted;

                if (isAutomaticUploading)
                {
                    // Automatic runs keep a path if it matches any kind whose sync option is on,
                    // ORed over backside, enhanced and original; with all three off nothing is
                    // kept. Manual runs take every given path.
                    pathsToPhotosSorted = scannedFotoPaths.Where(
                        xPath =>
                            {
                                bool isSelected = false;

                                if (ConfigManager.shouldDropboxSynchronizeBacksides)
                                {
                                    isSelected |= FileUtility.IsPhotoBackside(xPath);
                                }

                                if (ConfigManager.shouldDropboxSynchronizeEnchancement)
                                {
                                    isSelected |= FileUtility.IsPhotoEnhanced(xPath);
                                }

                                if (ConfigManager.shouldDropboxSynchronizeOriginal)
                                {
                                    isSelected |= FileUtility.IsPhotoOriginal(xPath);
                                }

                                return isSelected;
                            }).ToArray();
                }
                else
                {
                    pathsToPhotosSorted = scannedFotoPaths.ToArray();
                }
                
                dropboxConfigurator.SetManuallyCopyingFiles(pathsToPhotosSorted);

                // Copying runs on a separate thread so the caller returns at once; results come
                // back only through the events and the notification.
                var thread = new Thread(() => CopyToDropboxFolder(pathsToPhotosSorted, isAutomaticUploading, shouldCopyFolderHierarchy));
                
                thread.Start();

                isSyncStart = true;
            }
            
            return isSyncStart;
        }

        public static void CancelCopying()
        {
            _isCancelCopying = true;
        }
        
        /// <summary>
        /// If Dropbox was marked configured but is now missing or unlinked, the flag is cleared and
        /// the sync choices reset to enhanced only; the backside choice is left as it was.
        /// </summary>
        public static void CheckDropboxState()
        {
            if (ConfigManager.isDropboxConfigured)
            {
                if (!_dropboxEnvironment.isAccountLinked || !_dropboxEnvironment.isDropboxInstalled)
                {
                    Log.Debug(
                        "dropbox_manager",
                        "Drop box state is reset. isAccountLinked : {0}. isDropboxInstalled : {1}",
                        _dropboxEnvironment.isAccountLinked,
                        _dropboxEnvironment.isDropboxInstalled);

                    ConfigManager.isDropboxConfigured = false;

                    ConfigManager.shouldDropboxSynchronizeOriginal = false;
                    ConfigManager.shouldDropboxSynchronizeEnchancement = true;
                }
            }
        }

        public static void ShowNotificationDropbox(int copiedPhotosCount)
        {
            ShowNotificationDropbox(copiedPhotosCount, _dropboxEnvironment.pathToDropboxFolder);
        }
        
        #region Private Methods

        /// <summary>
        /// Runs on the thread started by TrySyncWithDropbox, so the events raised here fire on that
        /// thread.
        /// </summary>
        private static void CopyToDropboxFolder(string[] syncFiles, bool isAutomaticUploading, bool shouldCopyFolderHierarchy)
        {
            Log.Debug("dropbox_manager", "Copy to dropbox folder. Foto count : {0}", syncFiles.Length);

            // fix loading image from scanner
            Thread.Sleep(500);

            int copiedPhotoCounter = 0;
            string pathWhereCopied = string.Empty;
            bool shownMessageOfMaxPathLength = false;

            if (ShouldSynchronize(syncFiles))
            {
                foreach (var file in syncFiles)
                {
                    FileInfo fileInfo = null;

                    try
                    {
                        fileInfo = new FileInfo(file);

                        // The root's parent is stripped so the root folder's own name is kept in
                        // the copy; e.g. root C:\Photos\Scans turns C:\Photos\Scans\2020 into
                        // \Scans\2020. A root at the top of a drive has no parent, so only the
                        // drive is stripped: root D:\ turns D:\2020 into \2020.
                        string replacePath = new DirectoryInfo(ConfigManager.rootPathToSavePhoto).Parent?.FullName ?? ConfigManager.rootPathToSavePhoto.TrimEnd(Path.DirectorySeparatorChar);

                        // DirectoryName has no trailing separator, so the remainder starts with
                        // one and the first element is empty: \Scans\2020 splits into "", "Scans",
                        // "2020", and Path.Combine leaves the path unchanged for the empty part.
                        string[] dirs = fileInfo.DirectoryName.Replace(replacePath, string.Empty).Split(Path.DirectorySeparatorChar);

                        string fileName = System.IO.Path.GetFileNameWithoutExtension(file);
                        string ext = fileInfo.Extension;
                        pathWhereCopied = _dropboxEnvironment.pathToDropboxFolder;

                        if (shouldCopyFolderHierarchy)
                        {
                            for (int i = 0; i < dirs.Length; i++)
                            {
                                pathWhereCopied = System.IO.Path.Combine(pathWhereCopied, dirs[i]);
                            }
                        }
                        else
                        {
                            // Without the hierarchy only the photo's own folder is kept:
                            // D:\Photos\2020\x.jpg goes to <Dropbox>\2020\x.jpg, and a file
                            // directly on a drive root goes to the Dropbox folder itself.
                            pathWhereCopied = System.IO.Path.Combine(
                                pathWhereCopied,
                                fileInfo.Directory.Name == fileInfo.Directory.Root.Name ? string.Empty : fileInfo.Directory.Name);
                        }
                        
                        string newFilePath = System.IO.Path.Combine(pathWhereCopied, fileName + ext);

                        if (!Directory.Exists(pathWhereCopied))
                        {
                            Directory.CreateDirectory(pathWhereCopied);
                        }

                        int count = 1;

                        // Existing files are never overwritten: if x.jpg exists the loop tries
                        // x(1).jpg, then x(2).jpg, until a free name turns up.
                        while (File.Exists(newFilePath))
                        {
                            string tempFileName = string.Format("{0}({1})", fileName, count++);

                            newFilePath = System.IO.Path.Combine(pathWhereCopied, tempFileName + ext);
                        }

                        // The warning appears at most once per run and does not stop the copy
                        // attempt.
                        if (!shownMessageOfMaxPathLength && newFilePath.Length >= ConfigConstant.windowsMaxFileLengthLimit)
                        {
                            ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("message_path_is_too_long"));

                            shownMessageOfMaxPathLength = true;
                        }

                        // A source that no longer exists is skipped without counting, but progress
                        // is still reported with the unchanged count.
                        if (File.Exists(file))
                        {
                            File.Copy(file, newFilePath, false);

                            copiedPhotoCounter++;
                        }

                        if (eventOnCopyingProgress != null)
                        {
                            eventOnCopyingProgress(copiedPhotoCounter);
                        }

                        // Cancellation is checked only after a file is handled, so the file in
                        // progress finishes; a file that throws skips this check.
                        if (_isCancelCopying)
                        {
                            break;
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception, "Cant Copy Foto to dropbox - {0} {1} HResult : {2}", fileInfo != null ? fileInfo.Name : null, exception.Message, exception.HResult);

                        // Only out-of-space errors end the run; any other failure is logged and
                        // the loop moves on to the next file.
                        if (ErrorMessageDialog.notEnoughSpaceExceptionHResults.Contains(exception.HResult))
                        {
                            ErrorMessageDialog.Show(
                                LocalizationManager.GetLocalizedString("dropbox_not_enough_space_on_disk"),
                                ErrorMessageButton.Ok);

                            break;
                        }
                    }
                }
            }

            // Raised after every run, including when ShouldSynchronize blocked copying or the run
            // was cancelled.
            if (eventOnCopyingComplete != null)
            {
                eventOnCopyingComplete();
            }

            if (isAutomaticUploading && copiedPhotoCounter > 0)
            {
                Log.Debug("dropbox_manager", "Show notification. Copy count : {0}", copiedPhotoCounter);

                // pathWhereCopied holds the destination folder of the last file handled, not the
                // Dropbox root that the public overload passes.
                ShowNotificationDropbox(copiedPhotoCounter, pathWhereCopied);
            }
        }

        private static bool ShouldSynchronize(string[] files)
        {
            // Only the first file is checked against the Dropbox folder, so a batch is copied or
            // skipped as a whole; an empty Dropbox folder path makes Contains true and skips the
            // batch.
            return
                _dropboxEnvironment.isDropboxInstalled && 
                _dropboxEnvironment.isAccountLinked && 
                files.Length > 0 && 
                !files[0].Contains(_dropboxEnvironment.pathToDropboxFolder);
        }

        private static void ShowNotificationDropbox(int copiedPhotosCount, string pathToDropboxFolder)
        {
            _notificationProvider.ShowNotificationDropbox(copiedPhotosCount, pathToDropboxFolder);
        }
        
        #endregion
    }
}
