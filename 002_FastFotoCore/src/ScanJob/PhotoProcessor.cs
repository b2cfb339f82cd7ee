/*
 * Runs scanned images through enhancement on worker threads. Process puts photos in a locked
 * queue, and each worker polls that queue and runs the enhancement provider. For scanner photos,
 * the worker then writes metadata into the temp original and enhanced files, picks a free numbered
 * name (photoNumber plus a shared offset) and moves both files into the save folder. Every
 * dequeued photo then raises eventPhotoProcessed and has its source bitmap deleted. TrySetup sets
 * the offset from the folder and the stored counter, and failures cancel the job in
 * BaseScanJob.currentScanJob.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EnhancementProvider;
using FastFotoCore.Config;
using FastFotoCore.ErrorMessageDialog;
using FastFotoCore.ErrorMessageDialog.Enum;
using FastFotoCore.Localization;
using FastFotoCore.ScanJob.MetaData;
using FastFotoCore.Utils;

namespace FastFotoCore.ScanJob
{
    public class PhotoProcessor : IDisposable
    {
        public struct PhotoScan
        {
            public string bitmapPath;
            public int photoNumber;
            public bool isBackScan;
            public bool shouldAutoEnhance;
            public bool shouldRemoveRedEyes;
            public bool shouldRestoreFadedColor;
            public bool saveOrig;
            public bool isPhotoFromDesktopApp;
        }

        /// <summary>
        /// Offset added to each photoNumber to get the file index. TrySetup sets it, and workers
        /// rewrite it when a name is taken, so several threads read and write it.
        /// </summary>
        private volatile int _firstPhotoNumber = 0;
        private volatile bool _isDisposed = false;
        /// <summary>
        /// Makes the not-enough-space dialog appear once per processor; it is checked again under
        /// _errorMessageSyncObject.
        /// </summary>
        private volatile bool _isNotEnoughSpaceAlreadyShown = false;
        /// <summary>
        /// Shared by Process, CancelProcess and the workers; every access locks the queue object
        /// itself.
        /// </summary>
        private readonly Queue<PhotoScan> _photoQueue = new Queue<PhotoScan>();
        private EnhancementProvider.Provider _enhancementProvider;

        /// <summary>
        /// Serializes creating the folder and the check-then-store of the prefix counter.
        /// </summary>
        private readonly object _folderSyncObject = new object();
        private readonly object _errorMessageSyncObject = new object();

        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check. The arguments are the
        /// original path, the enhanced path and photoNumber; a path is empty or null when that file
        /// was not saved.
        /// </summary>
        public event Action<String, String, int> eventPhotoProcessed = (fileDestOrig, fileDestEnhc, photoNumber) => { };

        public PhotoProcessor(string enhancementServiceFileName)
        {
            _enhancementProvider = new EnhancementProvider.Provider(enhancementServiceFileName);

            // For example, 8 processors give 7 workers, and 1 processor gives max(1, 0) = 1. The
            // workers start at once and poll the queue even before TrySetup runs.
            var threadsCount = Math.Max(1, Environment.ProcessorCount - 1);
            for (var i = 0; i < threadsCount; i++)
            {
                var t = new System.Threading.Thread(WorkerThread)
                {
                    Name = "EnhancementThread"
                };
                // The threads are not marked as background, so they keep running until Dispose
                // sets the flag.
                t.Start();
            }
        }

        public void Dispose()
        {
            // Only raises the flag. A worker leaves within one 50 ms poll, or after finishing the
            // image it holds; queued items are not deleted here.
            _isDisposed = true;
        }

        public bool TrySetup()
        {
            // Until this runs, _firstPhotoNumber is 0. On an unwritable folder it is also set to
            // 0, and the current job is cancelled, so BaseScanJob.currentScanJob must be set.
            bool success = TryRecalculateLastPhotoIndex(out _firstPhotoNumber);
            if (!success)
            {
                BaseScanJob.currentScanJob.CancelScanning();
            }
            return success;
        }

        public void Process(PhotoScan photoScan)
        {
            Log.Debug("photo_processor", "Process photo: {0} (number={1} isBack={2})", photoScan.bitmapPath, photoScan.photoNumber, photoScan.isBackScan);
            lock (_photoQueue)
            {
                // Only enqueues. Workers take items in FIFO order, but several run at once, so
                // photos can finish out of order.
                _photoQueue.Enqueue(photoScan);
            }
        }

        public int CancelProcess()
        {
            // Returns how many queued photos were dropped and deletes their source bitmaps. Photos
            // a worker has already taken are not affected.
            int result = 0;

            lock (_photoQueue)
            {
                result = _photoQueue.Count;
                while (_photoQueue.Count > 0)
                {
                    PhotoScan ph = _photoQueue.Dequeue();
                    if (File.Exists(ph.bitmapPath))
                    {
                        File.Delete(ph.bitmapPath);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the highest index in use: the larger of the biggest number in matching file names
        /// and the counter stored for the prefix. Returns false with 0 when the folder is not
        /// writable.
        /// </summary>
        private bool TryRecalculateLastPhotoIndex(out int lastIndex)
        {
            bool success = false;
            lastIndex = 0;

            string folderPath = EnsureFolderPath();
            if (FileUtility.IsDirectoryWritable(folderPath))
            {
                // The prefix match ignores case, but the name must end exactly with ".jpg" or
                // ".jpeg".
                var files = Directory.GetFiles(folderPath).Select(Path.GetFileName).Where(it => it.StartsWith(ConfigManager.actualPhotoPrefixName, true, CultureInfo.InvariantCulture) &&
                     (it.EndsWith(".jpg") || it.EndsWith(".jpeg"))).ToList();
                foreach (var f in files)
                {
                    // RightToLeft picks the last run of four or more digits, so "Img_0042_x.jpg"
                    // gives 42. Shorter runs are not matched, and a run too large for int fails
                    // TryParse and is skipped.
                    Match m = Regex.Match(f, @"\d{4,}", RegexOptions.RightToLeft);
                    int ind;
                    if (m.Success && int.TryParse(m.Value, out ind))
                    {
                        if (ind > lastIndex)
                            lastIndex = ind;
                    }
                }

                // Lets an index stored earlier count even when its files are no longer in the
                // folder.
                var lastPrefixIndex = ConfigManager.GetFilePrefixLastNumber(ConfigManager.actualPhotoPrefixName);
                if (lastPrefixIndex > lastIndex)
                {
                    lastIndex = lastPrefixIndex;
                }

                success = true;
            }
            return success;
        }

        /// <summary>
        /// Returns the configured save folder and creates it if missing. The existence check is
        /// repeated under the lock so two workers do not both create it. If creation throws, the
        /// config path is reset to the default, and that path is returned without being created
        /// here.
        /// </summary>
        private string EnsureFolderPath()
        {
            string folderPath = ConfigManager.actualPathToSavePhoto;
            if (!Directory.Exists(folderPath))
            {
                lock (_folderSyncObject)
                {
                    if (!Directory.Exists(folderPath))
                    {
                        try
                        {
                            Directory.CreateDirectory(folderPath);
                        }
                        catch (Exception ex)
                        {
                            Log.Debug("photo_processor", "Could not create folder at path: {0} Reseting path to default. Error: {1}", folderPath, ex);
                            ConfigManager.ResetPathToSavePhoto();
                            folderPath = ConfigManager.actualPathToSavePhoto;
                        }
                    }
                }
            }
            return folderPath;
        }

        private string CombineFilePath(string folderPath, string prefix, string suffix, int index)
        {
            // D4 pads to at least four digits: 7 becomes "0007", and 12345 stays "12345". This
            // keeps the four-digit pattern in TryRecalculateLastPhotoIndex able to read the number
            // back.
            string indexStr = string.Format("{0:D4}", index);
            // Trim drops an underscore left at either end, for example by an empty prefix:
            // "_0007x" becomes "0007x".
            string filename = String.Format("{0}_{1}{2}", prefix, indexStr, suffix).Trim('_');
            return Path.Combine(folderPath, filename);
        }

        private void WorkerThread()
        {
            // Runs until Dispose; each pass handles one image.
            while (true)
            {
                if (_isDisposed)
                    return;

                ProcessImage();
            }
        }

        private void ProcessImage()
        {
            PhotoScan? photoScan = null;

            // Polls every 50 ms and checks _isDisposed each time, so an idle worker can stop
            // without taking an item.
            while (photoScan == null)
            {
                if (_isDisposed)
                    return;

                System.Threading.Thread.Sleep(50);
                lock (_photoQueue)
                {
                    if (_photoQueue.Count > 0)
                    {
                        photoScan = _photoQueue.Dequeue();
                    }
                }
            }

            // File paths
            var fileDstEnhc = string.Empty;
            var fileDstOrig = string.Empty;

            try
            {
                // Scanner photos get metadata, a numbered name and a move; desktop-app photos are
                // only enhanced.
                if(!photoScan.Value.isPhotoFromDesktopApp)
                {
                    ProcessPhotoFromScanner(photoScan, out fileDstEnhc, out fileDstOrig);
                }
                else
                {
                    ProcessPhotoFromDesktopApp(photoScan, out fileDstEnhc);
                }
            }
            catch (Exception ex)
            {
                // Handle exception: enhancement or other image handling failure
                Log.Debug("photo_processor", "Unhandeled exception happened in ProcessImage() body: {0} HResult : {1}",
                    ex.Message, ex.HResult);
            }
            finally
            {
                Log.Debug("photo_processor", "Process image notify: {0} (number={1} isBack={2})",
                    photoScan.Value.bitmapPath, photoScan.Value.photoNumber, photoScan.Value.isBackScan);
                // The finally block reports every dequeued photo, even after an exception, with
                // whatever paths the callee had assigned (empty by default). Handlers run while
                // the lock on the current delegate object is held.
                lock (eventPhotoProcessed)
                {
                    eventPhotoProcessed(fileDstOrig, fileDstEnhc, photoScan.Value.photoNumber);
                }

                Log.Debug("photo_processor", "Process image ended: {0} (number={1} isBack={2})",
                    photoScan.Value.bitmapPath, photoScan.Value.photoNumber, photoScan.Value.isBackScan);

                // Remove original file
                if (File.Exists(photoScan.Value.bitmapPath))
                {
                    // The source bitmap is deleted only after the handlers return, whether or not
                    // processing worked.
                    File.Delete(photoScan.Value.bitmapPath);
                }
            }
        }

        /// <summary>
        /// Derives temp names from the source path without its extension: "C:\t\scan1.bmp" gives
        /// "C:\t\scan1" plus the original and enhanced postfixes. Later steps act only on temp
        /// files that exist. A path with no dot makes Substring(0, -1) throw, which ProcessImage
        /// catches and logs.
        /// </summary>
        private void ProcessPhotoFromScanner(PhotoScan? photoScan, out string fileDstEnhc, out string fileDstOrig)
        {
            Log.Debug("photo_processor", "Image dequeued. Start of processing: {0} (number={1} isBack={2})",
                    photoScan.Value.bitmapPath, photoScan.Value.photoNumber, photoScan.Value.isBackScan);


            var fileSrc = photoScan.Value.bitmapPath;
            var dotIndex = fileSrc.LastIndexOf(".");
            var baseFileDst = fileSrc.Substring(0, dotIndex);
            var fileTempOrig = baseFileDst + ConfigConstant.postfixOriginalWithExtension;
            var fileTempEnhc = baseFileDst + ConfigConstant.postfixEnhancedWithExtension;

            // Perform enhancement
            var succeeded = _enhancementProvider.ProcessImage(photoScan.Value.bitmapPath,
                                                              photoScan.Value.isBackScan,
                                                              photoScan.Value.saveOrig,
                                                              photoScan.Value.shouldRestoreFadedColor,
                                                              photoScan.Value.shouldRemoveRedEyes,
                                                              photoScan.Value.shouldAutoEnhance);
            // The result is only logged; the later steps depend on which temp files exist, not on
            // this value.
            Log.Debug("photo_processor", "Enhancement Service finished: processed photo {0} result={3} (number={1} isBack={2})",
                    photoScan.Value.bitmapPath, photoScan.Value.photoNumber, photoScan.Value.isBackScan, succeeded);

            //write metainformation
            //get array of tag
            string[] arrayTag = ConfigManager.arrayPhotoTags;
            // The tags are trimmed in place in the array returned by ConfigManager before they are
            // written.
            for (int i = 0; i < arrayTag.Length; i++)
            {
                arrayTag[i] = arrayTag[i].Trim();
            }

            // Makes up to 10 attempts, pausing 100 ms after each failed one. If the temp file does
            // not exist, the loop finishes 10 quick passes and writes nothing.
            for (int i = 0; i < 10; i++)
            {
                //original photo
                try
                {
                    if (File.Exists(fileTempOrig))
                    {
                        using (FileStream fs = new FileStream(fileTempOrig, FileMode.Open, FileAccess.ReadWrite))
                        {
                            // The original copy records only the back side and scanned flags; the
                            // enhancement flags stay false.
                            MetaDataEditor.AddMetaInfo(fs, arrayTag, ConfigManager.dateTag, new FFMetaData() { isRedEyes = false, isBack = photoScan.Value.isBackScan, isAutoEnh = false, isColorRestored = false, isScanned = true });
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Debug("photo_processor", "Exception. Could not write metadata to files. RetryCount: {2}: {0} HResult : {1}", ex.Message, ex.HResult, i);
                    System.Threading.Thread.Sleep(100);
                }
            }

            for (int i = 0; i < 10; i++)
            {
                //enhanced photo
                try
                {
                    if (File.Exists(fileTempEnhc))
                    {
                        using (FileStream fs = new FileStream(fileTempEnhc, FileMode.Open, FileAccess.ReadWrite))
                        {
                            // The enhanced copy records the options requested for this photo.
                            MetaDataEditor.AddMetaInfo(fs, arrayTag, ConfigManager.dateTag,
                                new FFMetaData()
                                {
                                    isRedEyes = photoScan.Value.shouldRemoveRedEyes,
                                    isBack = photoScan.Value.isBackScan,
                                    isAutoEnh = photoScan.Value.shouldAutoEnhance,
                                    isColorRestored = photoScan.Value.shouldRestoreFadedColor,
                                    isScanned = true
                                });
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Debug("photo_processor", "Exception. Could not write metadata to files. RetryCount: {2}: {0} HResult : {1}", ex.Message, ex.HResult, i);
                    System.Threading.Thread.Sleep(100);
                }
            }

            // Unique name
            var exists = false;
            const int maxRetryCount = 100;
            ushort retryCount = 0;
            // Back-side scans use the backside postfix in place of the original one, and both
            // destination names get the same suffix.
            var fileBackSuffix = photoScan.Value.isBackScan ? ConfigConstant.postfixBacksideWithExtension : ConfigConstant.postfixOriginalWithExtension;

            int index;
            do
            {
                // Ensure photo folder path
                var folderPath = EnsureFolderPath();
                // For example, _firstPhotoNumber 41 and photoNumber 3 give index 44.
                index = photoScan.Value.photoNumber + _firstPhotoNumber;
                fileDstOrig = CombineFilePath(folderPath, ConfigManager.actualPhotoPrefixName, ConfigConstant.postfixPhotoOriginal, index) + fileBackSuffix;
                fileDstEnhc = CombineFilePath(folderPath, ConfigManager.actualPhotoPrefixName, ConfigConstant.postfixPhotoEnhanced, index) + fileBackSuffix;

                // The name counts as taken if either file exists, so both files keep one shared
                // index.
                exists = File.Exists(fileDstOrig) || File.Exists(fileDstEnhc);
                if (exists)
                {
                    Log.Debug("photo_processor", "Name to save photo is occupied {0}, {1}", fileDstOrig, fileDstEnhc);
                    int lastPhotoIndex;
                    if (retryCount < maxRetryCount && TryRecalculateLastPhotoIndex(out lastPhotoIndex))
                    {
                        // Shifts the offset so this photo lands just past the highest index: last
                        // 50 and photoNumber 3 give offset 48 and index 51. The offset is shared,
                        // so later photos shift too.
                        _firstPhotoNumber = lastPhotoIndex - photoScan.Value.photoNumber + 1;
                    }
                    else
                    {
                        // Reached when 100 recalculations still give a taken name, or when the
                        // folder becomes unwritable. The paths are nulled and the job's scanning
                        // and enhancement are cancelled, so the moves below are skipped.
                        Log.Debug("photo_processor", "Could not calculate destination path to save photos. Retry count: {0}. Can't continue...", retryCount);
                        fileDstOrig = null;
                        fileDstEnhc = null;
                        BaseScanJob.currentScanJob.CancelScanning();
                        BaseScanJob.currentScanJob.CancelEnhancement();
                        break;
                    }
                    retryCount++;
                }
            } while (exists);

            // Remember the new initial index for future reference: only a saved photo's index,
            // and only when it is higher than the one stored, as workers finish out of order
            lock (_folderSyncObject)
            {
                // index holds the value from the last pass of the loop.
                if (fileDstOrig != null && index > ConfigManager.GetFilePrefixLastNumber(ConfigManager.actualPhotoPrefixName))
                    ConfigManager.SetFilePrefixLastNumber(ConfigManager.actualPhotoPrefixName, index);
            }

            try
            {
                // Move files
                if (!String.IsNullOrEmpty(fileDstOrig) && File.Exists(fileTempOrig))
                {
                    File.Move(fileTempOrig, fileDstOrig);
                }

                if (!String.IsNullOrEmpty(fileDstEnhc) && File.Exists(fileTempEnhc))
                {
                    File.Move(fileTempEnhc, fileDstEnhc);
                }
            }
            catch (Exception ex)
            {
                // Handle exception, e.g. no space left
                if (ErrorMessageDialog.ErrorMessageDialog.notEnoughSpaceExceptionHResults.Contains(ex.HResult) && !_isNotEnoughSpaceAlreadyShown)
                {
                    lock (_errorMessageSyncObject)
                    {
                        if(!_isNotEnoughSpaceAlreadyShown)
                        {
                            _isNotEnoughSpaceAlreadyShown = true;
                            ErrorMessageDialog.ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("not_enough_space_to_save_foto"), ErrorMessageButton.Ok);
                        }
                    }
                }
                // Any failed move cancels scanning and enhancement and reports null paths; a temp
                // file that was already moved stays moved.
                Log.Debug("photo_processor", "Exception. Could not save to destination folder: {0} HResult : {1}", ex.Message, ex.HResult);

                fileDstOrig = null;
                fileDstEnhc = null;
                BaseScanJob.currentScanJob.CancelScanning();
                BaseScanJob.currentScanJob.CancelEnhancement();
            }
        }

        /// <summary>
        /// Desktop-app photos are only enhanced. The reported enhanced path is the temp file next
        /// to the source, and no original path is set, so ProcessImage passes an empty one.
        /// </summary>
        private void ProcessPhotoFromDesktopApp(PhotoScan? photoScan, out string enhcPhotoPath)
        {
            var fileSrc = photoScan.Value.bitmapPath;
            var dotIndex = fileSrc.LastIndexOf(".");
            var baseFileDst = fileSrc.Substring(0, dotIndex);
            enhcPhotoPath = baseFileDst + ConfigConstant.postfixEnhancedWithExtension;

            var isSucceeded = _enhancementProvider.ProcessImage(photoScan.Value.bitmapPath,
                                                                photoScan.Value.isBackScan,
                                                                photoScan.Value.saveOrig,
                                                                photoScan.Value.shouldRestoreFadedColor,
                                                                photoScan.Value.shouldRemoveRedEyes,
                                                                photoScan.Value.shouldAutoEnhance);
            Log.Debug("photo_processor", "Enhancement Service for desctop app finished: processed photo {0} result={3} (number={1} isBack={2})",
                photoScan.Value.bitmapPath, photoScan.Value.photoNumber, photoScan.Value.isBackScan, isSucceeded);
        }
    }
}
