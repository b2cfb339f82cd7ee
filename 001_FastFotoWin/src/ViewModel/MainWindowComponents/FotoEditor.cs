/*
 * Edits the photos selected in the main window in place (rotation, cropping, enhancement runs,
 * date tags) and keeps one backup copy per photo so the edits can be undone. Before an edit,
 * EnsureInitialFoto copies each editable photo into a temporary folder and records it in
 * _changesCache. Undo copies that backup back over the photo. UpdateCache re-reads file times
 * after each edit, because undo is offered only while a backup's recorded time matches the photo.
 * Rotation and enhancement run on worker threads behind a progress window. Enhancement hands each
 * photo to PhotoProcessor and finishes in HandlePhotoProcessed, which replaces the photo with the
 * processed file; the UI thread, the workers and that callback share _changesCache and
 * _dicEnchancedFoto under locks on those collections.
 */
using FastFotoCore;
using FastFotoCore.Config;
using FastFotoCore.ErrorMessageDialog;
using FastFotoCore.Localization;
using FastFotoCore.ScanJob;
using FastFotoCore.ScanJob.MetaData;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoCore.Utils;
using FastFotoWin.Model.Data;
using FastFotoWin.View;
using FastFotoWin.ViewModel.Core;
using FastFotoWin.ViewModel.MainWindowComponents.Core;
using FastFotoWin.ViewModel.MainWindowComponents.CropUtility;
using FastFotoWin.ViewModel.MainWindowComponents.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace FastFotoWin.ViewModel.MainWindowComponents
{
    public class FotoEditor : MainWindowComponentBase
    {
        /// <summary>
        /// Raised after the add-date window call returns and after each undo, so listeners can
        /// re-read the photos.
        /// </summary>
        public event Action onDateTagChange;

        private const string _tempFolderName = "fastFotoCachedFoto";
        /// <summary>
        /// Backup folder under the common application data folder. The constructor and
        /// ReleaseResources delete it with all its files, so backups last only while this instance
        /// is in use.
        /// </summary>
        private readonly string _tempFolderPath;

        /// <summary>
        /// Set while a rotation thread runs; RotateExecute starts no second thread until the worker
        /// clears it.
        /// </summary>
        private bool _isRotateExecute;

        private ListBox _fotoListBox;
        /// <summary>
        /// Undo backups, at most one per photo path, because EnsureInitialFoto adds an entry only
        /// for a path that has none. That keeps the copy taken before the first edit, so undo goes
        /// back past all later edits. Every access in this class takes a lock on the list itself.
        /// </summary>
        private List<CachedPhoto> _changesCache = new List<CachedPhoto>();
        /// <summary>
        /// Copy of _changesCache taken when an enhancement run starts; on cancel, entries not in it
        /// are the run's own backups and are deleted. Contains compares references, since
        /// CachedPhoto does not override Equals, so only the same objects carried into this copy
        /// count as earlier ones.
        /// </summary>
        private List<CachedPhoto> _changesCacheBeforeEnchance = new List<CachedPhoto>();
        /// <summary>
        /// Photos of the current enhancement run, keyed by the path the processed file is
        /// registered under (the temp copy's name plus "_a.jpg"). It is replaced with a new
        /// dictionary at the start of each run.
        /// </summary>
        private Dictionary<string, CachedOrigPhoto> _dicEnchancedFoto;

        private bool _isCropEnable;

        private WindowMain _windowMain;
        private CroppingAdorner _croppingAdorner;
        private PhotoProcessor _photoProcessor;
        /// <summary>
        /// Progress window shared by rotation and enhancement runs; workers and the processor
        /// callback report progress to it.
        /// </summary>
        private IProgressable _windowEnchanceProgress;
        private int _processedCancelFotoCount;
        /// <summary>
        /// Together with _processedCancelFotoCount, compared with the entries in _dicEnchancedFoto
        /// to tell when an enhancement run has finished.
        /// </summary>
        private int _processedEnhancedFotoCount;

        private volatile bool _isCancelEnchancements;
        /// <summary>
        /// Set by the processing thread once every photo of the run is registered, so a run is
        /// not judged complete while its later photos are still being added.
        /// </summary>
        private volatile bool _isEnchancedFotoRegistered;

        public RelayCommand buttonRotateLeft { get; private set; }

        public RelayCommand buttonRotateRight { get; private set; }

        public RelayCommand buttonCrop { get; private set; }

        public RelayCommand buttonAutoenhance { get; private set; }

        public RelayCommand buttonColorRestoration { get; private set; }

        public RelayCommand buttonRedeye { get; private set; }

        public RelayCommand buttonAddDate { get; private set; }

        public RelayCommand buttonUndoChange { get; private set; }

        public RelayCommand buttonApplyCrop { get; private set; }

        public RelayCommand buttonCancelCrop { get; private set; }

        public Visibility isCropButtonsVisible
        {
            get
            {
                return _isCropButtonsVisible;
            }
            private set
            {
                _isCropButtonsVisible = value;
                OnPropertyChanged("isCropButtonsVisible");
            }
        }

        /// <summary>
        /// While true, CanClickEditButtons and CanClickCropButton return false, and the setter
        /// shows the apply and cancel crop buttons.
        /// </summary>
        public bool isCropEnable
        {
            get
            {
                return _isCropEnable;
            }
            private set
            {
                _isCropEnable = value;
                isCropButtonsVisible = (_isCropEnable) ? Visibility.Visible : Visibility.Collapsed;
                OnPropertyChanged("isCropEnable");
            }
        }

        private Visibility _isCropButtonsVisible = Visibility.Hidden;
        private PreviewDragScroll _previewDragScroll;

        /// <summary>
        /// Subscribes to the processor's completion event before any run can start, and deletes the
        /// backup folder so no earlier files are left in it.
        /// </summary>
        public FotoEditor(ListBox fotoListBox, Window window, PreviewDragScroll previewDragScroll)
        {
            _windowMain = window as WindowMain;
            _previewDragScroll = previewDragScroll;
            _photoProcessor = new PhotoProcessor(ConfigConstant.enhancementServiceExecutablePath);
            _photoProcessor.eventPhotoProcessed += HandlePhotoProcessed;

            buttonRotateLeft = new RelayCommand(OnClickRotateLeft, CanClickEditButtons);
            buttonRotateRight = new RelayCommand(OnClickRotateRight, CanClickEditButtons);
            buttonCrop = new RelayCommand(OnClickCrop, CanClickCropButton);
            buttonAutoenhance = new RelayCommand(OnClickAutoenhance, CanClickEditButtons);
            buttonColorRestoration = new RelayCommand(OnClickColorRestoration, CanClickEditButtons);
            buttonRedeye = new RelayCommand(OnClickRedeye, CanClickEditButtons);
            buttonAddDate = new RelayCommand(OnClickAddDate, CanClickEditButtons);
            buttonUndoChange = new RelayCommand(OnClickUndo, CanClickUndoButton);
            buttonApplyCrop = new RelayCommand(OnClickApplyCrop);
            buttonCancelCrop = new RelayCommand(OnClickCancelCrop);
            isCropButtonsVisible = Visibility.Collapsed;

            _tempFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "FastFoto", _tempFolderName);
            _fotoListBox = fotoListBox;
            DeleteTemporaryFolder();
        }

        /// <summary>
        /// Leaves crop mode. The adorner is removed and zoom reset only when crop mode is on with
        /// an adorner, but the crop flag in LaunchUtility is cleared on every call, so callers such
        /// as ReleaseResources may call this outside crop mode.
        /// </summary>
        public void CancelCrop()
        {
            if (_windowMain.previewImage != null && isCropEnable && _croppingAdorner != null)
            {
                isCropEnable = false;
                AdornerLayer.GetAdornerLayer(_windowMain.scrollCanvas).Remove(_croppingAdorner);
                _windowMain.scaleSlider.Value = 1;
                _previewDragScroll.DisableCropMode();
                _croppingAdorner = null;
            }
            LaunchUtility.isCropModeEnable = false;
        }

        /// <summary>
        /// Brings backup times in line with the files, which matters because CanClickUndoButton
        /// compares them. isWindowReloaded true treats a changed time as an outside change and
        /// drops that backup; false follows the file, as after this class's own edits. Example: a
        /// backup recorded at 10:00 whose photo now reads 10:05 is deleted on a reload but updated
        /// to 10:05 otherwise.
        /// </summary>
        public void UpdateCache(bool isWindowReloaded)
        {
            List<CachedPhoto> cachesForDelete = new List<CachedPhoto>();
            CachedPhoto[] copyCachesPhotos;
            lock (_changesCache)
            {
                // Iterates a copy so the file checks run outside the lock; the removals below lock
                // again and check Contains because another thread may already have removed the
                // entry.
                copyCachesPhotos = _changesCache.ToArray();
            }

            foreach (CachedPhoto itChangesCache in copyCachesPhotos)
            {
                DateTime currentLastModifiedDate;
                try
                {
                    currentLastModifiedDate = File.GetLastWriteTime(itChangesCache.originalPhotoPath);
                }
                catch (Exception)
                {
                    cachesForDelete.Add(itChangesCache);
                    continue;
                }

                // A changed time means the photo was written after the backup time was recorded.
                if (itChangesCache.lastWriteTime != currentLastModifiedDate)
                {
                    if (isWindowReloaded)
                    {
                        cachesForDelete.Add(itChangesCache);
                    }
                    else
                    {
                        // The recorded time follows the file, which CanClickUndoButton compares
                        // with the photo's lastWriteTime.
                        itChangesCache.lastWriteTime = currentLastModifiedDate;
                    }
                }
            }

            foreach (CachedPhoto forDeleteCache in cachesForDelete)
            {
                File.Delete(forDeleteCache.cachedPhotoPath);
                lock (_changesCache)
                {
                    if (_changesCache.Contains(forDeleteCache))
                    {
                        _changesCache.Remove(forDeleteCache);
                    }
                }
            }

            // Workers call this method, so the request for WPF to re-query command states is sent
            // to the UI thread.
            Application.Current.Dispatcher.Invoke(() => CommandManager.InvalidateRequerySuggested());
        }

        private void OnClickRotateLeft()
        {
            RotateExecute(-90);
        }

        private void OnClickRotateRight()
        {
            RotateExecute(90);
        }

        private void OnClickCrop()
        {
            isCropEnable = true;
            EnableCrop();
        }

        /// <summary>
        /// Enabled outside crop mode when at least one photo is selected, all are valid and at
        /// least one is writable. The second operand covers the first, so read-only photos in the
        /// selection do not disable the buttons. Example: three valid photos, one of them writable,
        /// gives true.
        /// </summary>
        private bool CanClickEditButtons()
        {
            var isButtonEnabled = false;
            if (!isCropEnable)
            {
                isButtonEnabled = allSelectedFoto?.Count > 0 && allSelectedFoto.TrueForAll(p => p.isValidPhoto && p.canWritePhoto) ||
                                    allSelectedFoto?.Count > 0 && allSelectedFoto.TrueForAll(p => p.isValidPhoto) && allSelectedFoto.Any(p => p.canWritePhoto && p.isValidPhoto);
            }
            return isButtonEnabled;
        }

        /// <summary>
        /// Crop works on exactly one selected photo, which must be valid and writable, and not
        /// while crop mode is already on.
        /// </summary>
        private bool CanClickCropButton()
        {
            if (!isCropEnable && allSelectedFoto?.Count == 1 && selectedPhoto != null && selectedPhoto.isValidPhoto)
            {
                return selectedPhoto.canWritePhoto;
            }
            return false;
        }

        /// <summary>
        /// Zoom is reset to 1 before the image size is read, and the adorner starts as a rectangle
        /// over the whole preview. It goes on the scrollCanvas layer, the same layer CancelCrop
        /// removes it from, and drag scrolling switches to crop handling.
        /// </summary>
        private void EnableCrop()
        {
            LaunchUtility.isCropModeEnable = true;
            var image = _windowMain.previewImage;
            _windowMain.scaleSlider.Value = 1;
            var imageRect = new Rect
            {
                X = 0,
                Y = 0,
                Width = image.ActualWidth,
                Height = image.ActualHeight
            };
            var layer = AdornerLayer.GetAdornerLayer(_windowMain.scrollCanvas);
            _croppingAdorner = new CroppingAdorner(_windowMain, imageRect);
            _previewDragScroll.EnableCropMode(_croppingAdorner);
            layer.Add(_croppingAdorner);
        }

        /// <summary>
        /// Leaves crop mode only after the user answers Yes in the cancel dialog.
        /// </summary>
        private void OnClickCancelCrop()
        {
            if (ViewModelDialogCancel.ShowDialog(UiWindowName.windowCancel, DialogCancelType.CancelCrop) == MessageBoxResult.Yes)
            {
                CancelCrop();
            }
        }

        /// <summary>
        /// The backup is taken before Crop writes the file. The rectangle comes from the adorner
        /// together with the preview's rendered size, against which Crop measures it. UpdateCache
        /// then records the file's new time so undo stays available.
        /// </summary>
        private void OnClickApplyCrop()
        {
            EnsureInitialFoto();
            selectedPhoto.Crop(_croppingAdorner.GetCroppedRectangle(), _windowMain.previewImage.RenderSize);
            CancelCrop();
            UpdateCache(false);
        }

        private void OnClickAutoenhance()
        {
            Log.Debug("foto_editor", "Start Autonchanve");

            // Arguments follow ProcessFoto's order: auto enhance, red-eye removal, color
            // restoration.
            ProcessFoto(true, false, false);
        }

        private void OnClickColorRestoration()
        {
            Log.Debug("foto_editor", "Start Color Restoration");

            ProcessFoto(false, false, true);
        }

        private void OnClickRedeye()
        {
            Log.Debug("foto_editor", "Start Remove red eye");

            ProcessFoto(false, true, false);
        }

        /// <summary>
        /// EnsureInitialFoto is handed to the date window as a callback rather than run here, so
        /// backups are taken only if the window invokes it. The event and UpdateCache follow the
        /// ShowWindow call.
        /// </summary>
        private void OnClickAddDate()
        {
            if (ShouldEditSelectedPhoto(EditType.DateTag))
            {
                var param = new object[2];
                param[0] = editablePhoto;
                param[1] = new Action(EnsureInitialFoto);
                UiManager.instance.ShowWindow(UiWindowName.windowAddDateTag, param);

                if (onDateTagChange != null)
                {
                    onDateTagChange();
                }
                UpdateCache(false);
            }
        }

        /// <summary>
        /// Copies each backup over its photo, then deletes the backup and its entry and reloads the
        /// image. After a failed copy the entry is still removed, so undo is not offered again for
        /// that photo. The command is enabled only when every editable photo has a matching backup.
        /// </summary>
        private void OnClickUndo()
        {
            foreach (var pIt in editablePhoto)
            {
                lock (_changesCache)
                {
                    var backup = _changesCache.Find(o => o.originalPhotoPath == pIt.path);
                    try
                    {
                        File.Copy(backup.cachedPhotoPath, pIt.path, true);
                        File.Delete(backup.cachedPhotoPath);
                        _changesCache.Remove(backup);
                        pIt.LoadImage();
                    }
                    catch (Exception e)
                    {
                        _changesCache.Remove(backup);
                        Log.Error("file_editor", "Cant undo change {0}", e);
                    }
                }
            }
            if (onDateTagChange != null)
            {
                onDateTagChange();
            }
        }

        /// <summary>
        /// degrees is -90 or 90 from the buttons. A new thread rotates the photos one by one while
        /// the progress window counts them. isCancelRequested is shared between that thread and the
        /// window's cancel action and is checked after each photo, so the photo in progress
        /// completes. A click while a rotation runs starts no new thread.
        /// </summary>
        private void RotateExecute(double degrees)
        {
            if (ShouldEditSelectedPhoto(EditType.Rotate))
            {
                LaunchUtility.isPhotoRotating = true;
                EnsureInitialFoto();
                bool isCancelRequested = false;
                if (!_isRotateExecute)
                {
                    _isRotateExecute = true;
                    // Assigned before the worker starts, since it reports progress to it.
                    _windowEnchanceProgress = UiManager.instance.GetWindow(UiWindowName.windowEnchancementProgress) as IProgressable;
                    new Thread(delegate ()
                    {
                        try
                        {
                            var i = 0;
                            foreach (var photo in editablePhoto)
                            {
                                i++;
                                photo.RotateImage(degrees);
                                _windowEnchanceProgress.UpdateProgress(i);
                                if (isCancelRequested) break;
                            }
                        }
                        catch (Exception e)
                        {
                            _isRotateExecute = false;
                            Log.Error(e, "FastFoto Rotate Image ");
                        }

                        // Runs whether or not the loop threw, since the catch only logs: the flag
                        // is cleared, times updated and the window hidden.
                        _isRotateExecute = false;
                        GC.Collect();
                        UpdateCache(false);
                        LaunchUtility.isPhotoRotating = false;
                        UiManager.instance.HideWindow(UiWindowName.windowEnchancementProgress);
                    })
                    { }.Start();

                    // The progress window gets the photo count, the cancel action that sets
                    // isCancelRequested, and two strings.
                    var progressParam = new object[4];
                    progressParam[0] = editablePhoto.Count;
                    progressParam[1] = (Action)(() => isCancelRequested = true);
                    progressParam[2] = "mivolix_fastfoto";
                    progressParam[3] = "rotating_progress_header_text";
                    UiManager.instance.ShowWindow(UiWindowName.windowEnchancementProgress, progressParam);
                }
            }
        }

        /// <summary>
        /// Backs up each editable photo that has no entry yet into a randomly named file. The
        /// folder is created on demand, since the constructor deleted it. A failed copy is logged
        /// and leaves that photo without a backup, which keeps CanClickUndoButton false for any
        /// selection containing it.
        /// </summary>
        private void EnsureInitialFoto()
        {
            foreach (var pIt in editablePhoto)
            {
                bool isPhotoMissingFromCache;
                lock (_changesCache)
                {
                    isPhotoMissingFromCache = !_changesCache.Exists(o => o.originalPhotoPath == pIt.path);
                }

                if (isPhotoMissingFromCache)
                {
                    var photoPath = GetTemporaryFilePath();
                    try
                    {
                        if (!Directory.Exists(_tempFolderPath))
                        {
                            Directory.CreateDirectory(_tempFolderPath);
                        }

                        File.Copy(pIt.path, photoPath);
                        lock (_changesCache)
                        {
                            _changesCache.Add(new CachedPhoto(pIt.path, pIt.lastWriteTime, photoPath));
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error("foto_editor", "Cant create temp file {0}", e);
                    }
                }
            }
        }

        private void DeleteTemporaryFolder()
        {
            try
            {
                if (Directory.Exists(_tempFolderPath))
                {
                    Directory.Delete(_tempFolderPath, true);
                }
            }
            catch (Exception e)
            {
                Log.Error("foto_editor", "Cant delete temporaryFolder {0}", e);
            }
        }

        /// <summary>
        /// Path.GetRandomFileName returns a random name with a three-letter extension, so each
        /// backup and temp copy gets a file of its own.
        /// </summary>
        private string GetTemporaryFilePath()
        {
            return Path.Combine(_tempFolderPath, Path.GetRandomFileName());
        }

        /// <summary>
        /// Undo is offered when every editable photo has a backup whose recorded time equals the
        /// photo's lastWriteTime and the edit buttons are enabled; a null editablePhoto gives
        /// false.
        /// </summary>
        private bool CanClickUndoButton()
        {
            bool isCanUndoChange = false;
            if (editablePhoto != null)
            {
                lock (_changesCache)
                {
                    isCanUndoChange = editablePhoto.TrueForAll(photo =>
                        _changesCache.Exists(cached => cached.originalPhotoPath == photo.path &&
                                                       cached.lastWriteTime == photo.lastWriteTime));
                }
            }
            return isCanUndoChange && CanClickEditButtons();
        }

        /// <summary>
        /// Entry of an enhancement run: the photo, the path of the copy made of it before
        /// processing, and whether the processed file has replaced it. CancelProcessingFoto uses
        /// the copy to put replaced photos back.
        /// </summary>
        class CachedOrigPhoto
        {
            public Photo photo { get; private set; }

            public string pathToOrigPhoto { get; private set; }

            public bool isPhotoEnchance { get; set; }
            public CachedOrigPhoto(Photo photo, string pathToOrigPhoto)
            {
                this.photo = photo;
                this.pathToOrigPhoto = pathToOrigPhoto;
            }
        }

        /// <summary>
        /// Runs an enhancement with the chosen operations. On the UI thread it copies the backup
        /// list and resets the run's state. A worker thread then backs up the photos, copies each
        /// one to a temporary .jpg, registers it and hands it to PhotoProcessor. Results arrive
        /// through HandlePhotoProcessed, and the run ends in CompleteRunIfAllProcessed or
        /// CancelProcessingFoto.
        /// </summary>
        private void ProcessFoto(bool isAutoEnchance, bool isRemoveRedEye, bool isRestoreColor)
        {
            if (ShouldEditSelectedPhoto(EditType.Enchance) && editablePhoto.Count > 0)
            {
                lock (_changesCache)
                {
                    _changesCacheBeforeEnchance = new List<CachedPhoto>(_changesCache);
                }
                // The run's state is reset here, before the worker starts, so a cancel at any
                // point of the run acts on this run only.
                _dicEnchancedFoto = new Dictionary<string, CachedOrigPhoto>();
                _processedCancelFotoCount = 0;
                _processedEnhancedFotoCount = 0;
                _isCancelEnchancements = false;
                _isEnchancedFotoRegistered = false;
                _windowEnchanceProgress = UiManager.instance.GetWindow(UiWindowName.windowEnchancementProgress) as IProgressable;
                new Thread(delegate ()
                {
                    // Backups are taken on the worker, after the free-space check in
                    // ShouldEditSelectedPhoto.
                    EnsureInitialFoto();
                    for (int i = 0; i < editablePhoto.Count; i++)
                    {
                        // A cancel stops further submissions; photos already submitted are left to
                        // _photoProcessor.CancelProcess.
                        if (_isCancelEnchancements) break;
                        var filePath = GetTemporaryFilePath();
                        // Swaps the random extension for .jpg: "abcd1234.xyz" becomes
                        // "abcd1234.jpg".
                        filePath = filePath.Substring(0, filePath.LastIndexOf(".", StringComparison.Ordinal)) + ".jpg";
                        try
                        {
                            if (!Directory.Exists(_tempFolderPath))
                            {
                                Directory.CreateDirectory(_tempFolderPath);
                            }

                            File.Copy(editablePhoto[i].path, filePath);
                            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                MetaDataEditor.GetCustomMetadata(fileStream);
                            }

                            // The processed file is registered beside the copy with "_a" added,
                            // for example "abcd1234_a.jpg"; HandlePhotoProcessed looks the entry
                            // up by this path.
                            var enchancedFotoPath = filePath.Substring(0, filePath.LastIndexOf(".", StringComparison.Ordinal)) + "_a.jpg";
                            // Registered before Process so the completion callback can find the
                            // entry; locked, as a cancel enumerates the entries on the UI thread.
                            lock (_dicEnchancedFoto)
                            {
                                _dicEnchancedFoto.Add(enchancedFotoPath, new CachedOrigPhoto(editablePhoto[i], filePath));
                            }

                            var photoScan = new PhotoProcessor.PhotoScan()
                            {
                                bitmapPath = filePath,
                                photoNumber = i,
                                isBackScan = false,
                                shouldRestoreFadedColor = isRestoreColor,
                                shouldRemoveRedEyes = isRemoveRedEye,
                                shouldAutoEnhance = isAutoEnchance,
                                saveOrig = true,
                                isPhotoFromDesktopApp = true
                            };
                            _photoProcessor.Process(photoScan);

                        }
                        catch (Exception e)
                        {
                            // The failure is logged and the loop moves on; a photo that failed
                            // before registration is not counted in the run.
                            Log.Error("foto_editor", "ProcessFoto {0}", e);
                        }
                    }
                    // Photos that finished before this point could not end the run; the last
                    // check is made here.
                    _isEnchancedFotoRegistered = true;
                    if (!_isCancelEnchancements)
                    {
                        CompleteRunIfAllProcessed();
                    }
                })
                { Name = "win_ench_progress", Priority = ThreadPriority.AboveNormal }.Start();

                // The progress window gets the photo count and CancelProcessingFoto as its cancel
                // action.
                var progressParam = new object[2];
                progressParam[0] = editablePhoto.Count;
                progressParam[1] = (Action)CancelProcessingFoto;
                UiManager.instance.ShowWindow(UiWindowName.windowEnchancementProgress, progressParam);
            }
        }

        /// <summary>
        /// Called through PhotoProcessor's eventPhotoProcessed for each finished photo. During a
        /// run it replaces the photo with the processed file and reloads it. After a cancel it
        /// deletes the result instead, since the photos are being put back.
        /// </summary>
        void HandlePhotoProcessed(string origPhotoPath, string enhancedFotoPath, int photoNumber)
        {
            if (!_isCancelEnchancements)
            {
                // Looked up under the lock the worker adds under, as it may still be registering
                // the later photos of the run.
                CachedOrigPhoto cachedOrigPhoto;
                lock (_dicEnchancedFoto)
                {
                    _dicEnchancedFoto.TryGetValue(enhancedFotoPath, out cachedOrigPhoto);
                }
                if (cachedOrigPhoto != null)
                {
                    try
                    {
                        // Counted before the file checks, so a run can still complete when a
                        // result is absent or fails to move.
                        _processedEnhancedFotoCount++;
                        var photoPath = cachedOrigPhoto.photo.path;
                        if (File.Exists(enhancedFotoPath))
                        {
                            // The photo is deleted first because File.Move does not overwrite an
                            // existing file.
                            if (File.Exists(photoPath))
                                File.Delete(photoPath);

                            File.Move(enhancedFotoPath, photoPath);
                            cachedOrigPhoto.photo.LoadImage();
                            // Marks the photo for restoration if the run is later cancelled.
                            cachedOrigPhoto.isPhotoEnchance = true;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error("foto_editor", "Cant move enhanced foto to folder: {0}", e);
                    }

                    if (_windowEnchanceProgress != null)
                    {
                        _windowEnchanceProgress.UpdateProgress(_processedEnhancedFotoCount);
                        CompleteRunIfAllProcessed();
                    }
                }
                else
                {
                    Log.Warn("foto_editor", "Foto is enchance but not handle");
                }
            }
            else
            {
                File.Delete(enhancedFotoPath);
            }
        }

        /// <summary>
        /// Ends the run once every photo is registered and each is either finished or cancelled.
        /// Example: 5 submitted, 2 cancelled, 3 enhanced gives 0, so the window closes.
        /// </summary>
        private void CompleteRunIfAllProcessed()
        {
            // Called by the worker after registration and by each callback, so the run ends for
            // the caller that finds registration done and the counts balanced.
            if (_isEnchancedFotoRegistered && _dicEnchancedFoto.Count - (_processedCancelFotoCount + _processedEnhancedFotoCount) == 0)
            {
                UpdateCache(false);
                UiManager.instance.HideWindow(UiWindowName.windowEnchancementProgress);
            }
        }

        /// <summary>
        /// Cancels the current run once; the flag blocks repeats. Setting the flag first makes
        /// later callbacks delete their results. Photos already replaced are restored from their
        /// copies made before processing. Backups taken during the run are deleted and earlier ones
        /// kept, then the file times are refreshed, the window hidden and the run's entries
        /// cleared.
        /// </summary>
        private void CancelProcessingFoto()
        {
            if (!_isCancelEnchancements)
            {
                _isCancelEnchancements = true;
                _processedCancelFotoCount = _photoProcessor.CancelProcess();

                if (_dicEnchancedFoto != null)
                {
                    lock (_dicEnchancedFoto)
                    {
                        foreach (var cachedOrigPhoto in _dicEnchancedFoto.Values)
                        {
                            try
                            {
                                // Only photos whose processed file replaced them are restored;
                                // this run did not change the others.
                                if (cachedOrigPhoto.isPhotoEnchance)
                                {
                                    if (File.Exists(cachedOrigPhoto.pathToOrigPhoto))
                                    {
                                        var photoPath = cachedOrigPhoto.photo.path;
                                        if (File.Exists(photoPath))
                                            File.Delete(photoPath);

                                        File.Move(cachedOrigPhoto.pathToOrigPhoto, photoPath);
                                    }
                                    cachedOrigPhoto.photo.LoadImage();
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Error("foto_editor", "Cant cancel Photo Enchance : {0}", e);
                            }
                        }
                    }
                }

                lock (_changesCache)
                {
                    var keptChanges = _changesCache?
                        .Where(itChangesCache =>
                        {
                            var isKept = true;
                            // A backup not in the snapshot was made by this run, so its file is
                            // deleted and its entry dropped. Example: backup A made before the run
                            // and B during it leave only A.
                            if (!_changesCacheBeforeEnchance.Contains(itChangesCache))
                            {
                                File.Delete(itChangesCache.cachedPhotoPath);
                                isKept = false;
                            }
                            return isKept;
                        })
                        .ToList();
                    _changesCache.Clear();
                    _changesCache.AddRange(keptChanges);
                }

                UpdateCache(false);
                UiManager.instance.HideWindow(UiWindowName.windowEnchancementProgress);
                if (_dicEnchancedFoto != null)
                {
                    lock (_dicEnchancedFoto)
                    {
                        _dicEnchancedFoto.Clear();
                    }
                }
            }
        }

        enum EditType
        {
            Rotate,
            Crop,
            Enchance,
            DateTag
        }

        /// <summary>
        /// Checks free space first. Then, when fewer photos are editable than selected, it edits
        /// only after Yes in the cancel dialog. Example: 4 selected and 3 editable shows the
        /// dialog; 3 and 3 does not.
        /// </summary>
        private bool ShouldEditSelectedPhoto(EditType editType)
        {
            bool isCanEdit = false;
            if (IsEnoughFreeSpaceToExecuteOperation(editType))
            {
                if (allSelectedFoto.Count > editablePhoto.Count)
                {
                    if (ViewModelDialogCancel.ShowDialog(UiWindowName.windowCancel, DialogCancelType.CancelEditPhoto) == MessageBoxResult.Yes)
                        isCanEdit = true;
                }
                else
                    isCanEdit = true;
            }
            return isCanEdit;
        }

        /// <summary>
        /// Estimates disk use as the size of each editable photo without a backup (a new copy) plus
        /// each editable photo's size, doubled for enhancement. Example: two 5 MB photos, one
        /// already backed up, enhanced: 5 + 2 × 10 = 25 MB. Files that do not exist add nothing. If
        /// the estimate exceeds the system disk's free space, an error dialog is shown and false
        /// returned.
        /// </summary>
        private bool IsEnoughFreeSpaceToExecuteOperation(EditType editType)
        {
            bool isEnoughFreeSpace = false;
            List<Photo> uncachedPhotos;
            lock(_changesCache)
            {
                uncachedPhotos = editablePhoto.Where(
                    pIt => !_changesCache.Exists(itCachedPhoto => itCachedPhoto.originalPhotoPath == pIt.path)).ToList();
            }
            long freeSpaceRequired = 0;
            uncachedPhotos.ForEach(
                    uncachedPhoto =>
                    {
                        if (File.Exists(uncachedPhoto.path))
                            freeSpaceRequired += new FileInfo(uncachedPhoto.path).Length;
                    });
            editablePhoto.ForEach(
                pIt => {
                    if (File.Exists(pIt.path))
                        freeSpaceRequired += new FileInfo(pIt.path).Length * ((editType == EditType.Enchance) ? 2 : 1);
                });
            if (freeSpaceRequired > FileUtility.GetAvailableFreeSpaceOnSystemDisk())
            {
                ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("not_enough_space_to_complete_operation"));
            }
            else
            {
                isEnoughFreeSpace = true;
            }
            return isEnoughFreeSpace;
        }

        /// <summary>
        /// Deletes all backups, so undo is no longer possible, and detaches from the processor
        /// before disposing it, then leaves crop mode.
        /// </summary>
        public override void ReleaseResources()
        {
            DeleteTemporaryFolder();
            _photoProcessor.eventPhotoProcessed -= HandlePhotoProcessed;
            _photoProcessor.Dispose();
            _photoProcessor = null;
            CancelCrop();
        }

        /// <summary>
        /// Label and tooltip texts for bindings, looked up through LocalizationManager on each
        /// read.
        /// </summary>
        public string labelTooltipUndoChange
        {
            get { return LocalizationManager.GetLocalizedString("label_tooltip_undo_change"); }
        }

        public string labelTooltipUndoChangeText
        {
            get { return LocalizationManager.GetLocalizedString("label_tooltip_undo_change_text"); }
        }

        public string labelTooltiAddDateText
        {
            get { return LocalizationManager.GetLocalizedString("label_tooltip_add_date_text"); }
        }

        public string labelButtonRotateLeft { get { return LocalizationManager.GetLocalizedString("rotate_left"); } }

        public string labelButtonRotateRight { get { return LocalizationManager.GetLocalizedString("rotate_right"); } }

        public string labelButtonCrop { get { return LocalizationManager.GetLocalizedString("button_crop"); } }

        public string labelButtonAutoenhance { get { return LocalizationManager.GetLocalizedString("button_autoenhance"); } }

        public string labelButtonColorRestoration { get { return LocalizationManager.GetLocalizedString("button_color_restore"); } }

        public string labelButtonRedeye { get { return LocalizationManager.GetLocalizedString("button_redeye"); } }

        public string labelButtonAddDate { get { return LocalizationManager.GetLocalizedString("button_adddate"); } }

        public string labelButtonUndoChange { get { return LocalizationManager.GetLocalizedString("button_undochange"); } }

        public string labelApply { get { return LocalizationManager.GetLocalizedString("button_apply"); } }

        public string labelCancel { get { return LocalizationManager.GetLocalizedString("button_cancel"); } }
    }
}
