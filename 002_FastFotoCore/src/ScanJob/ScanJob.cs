/*
 * Runs one scanning session against an external ScanService.exe process, which it starts and then
 * talks to through a TransportServer connection. StartScanJob creates the single job held in
 * currentScanJob. StartScanning launches the service and runs ScanRoutine on its own thread, which
 * finds the TWAIN source whose identity contains FF-640, opens it and enables it. The service then
 * reports scanned frames, errors and the end of each batch as messages dispatched by
 * HandleMessage, and each frame goes to a PhotoProcessor. Completion callbacks are counted under a
 * lock on _dictPhotoIdToFramesCount. Once processed plus cancelled pages equal scanned pages, End
 * tears the job down and reports the saved files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using FastFotoCore.Config;
using FastFotoCore.ErrorMessageDialog.Enum;
using FastFotoCore.Localization;
using FastFotoCore.TransportClientServer;
using FastFotoCore.TwainMessageSuppressor;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoCore.Utils;
using TWAINWorkingGroup;
using TWAINWorkingGroupToolkit;

namespace FastFotoCore.ScanJob
{
    public sealed class ScanJob : BaseScanJob, IScanJob
    {
        /// <summary>
        /// Guards the double-checked test in CancelEnhancement, so the cancel event and
        /// CancelProcess run at most once per job.
        /// </summary>
        private readonly object _cancelSyncObject = new object();

        /// <summary>
        /// Supported Scanners
        /// </summary>
        private string _supportedDevice = "FF-640";

        /// <summary>
        /// Raised at the end of End with the paths of the files that exist on disk. The empty
        /// default delegate lets it be raised with no subscribers.
        /// </summary>
        public static event Action<IList<string>> scanJobDoneEvent = delegate { };

        /// <summary>
        /// Set by the cancel task once a connection exists. It makes ScanDone go straight to
        /// FinishScanning and silences localized TWAIN error dialogs.
        /// </summary>
        private bool _cancelPending;
        /// <summary>
        /// True while ScanRoutine's session is active. End disconnects only when it is set, and
        /// OnDisconnect reacts only when it is set.
        /// </summary>
        private bool _isScanning;
        private string _currentScanner;
        /// <summary>
        /// Filled by HandlePhotoProcessed with the original and enhanced paths of files that exist
        /// when processing reports them.
        /// </summary>
        private List<string> _pathsToSavedFotos = new List<string>();

        private IProgressable _viewScanProgress;
        private IProgressable _viewEnhancementProgress;

        private int _lastScannedPhotoId;

        /// <summary>
        /// Maps each photo id to the number of its frames (front, back) that are still waiting for
        /// processing; its Count is the number of distinct photos. The dictionary is also the lock
        /// object for the page counters.
        /// </summary>
        private Dictionary<int, int> _dictPhotoIdToFramesCount = new Dictionary<int, int>();
        private int _processedPhotosCount;
        /// <summary>
        /// Number of queued pages dropped by PhotoProcessor.CancelProcess. Together with
        /// _processPagesCount it must reach _scannedPagesCount before the job can end.
        /// </summary>
        private int _processedCancelCount;
        private int _scannedPagesCount;
        private int _processPagesCount;

        // in case if image was cut and offered to scan again we have to store last image id, to proper process batch of images(frames)
        private int _previousBatchLastScannedPhotoId;

        private System.Diagnostics.Process _twainProcess;

        private bool _isProcessingView;

        private TransportServer _transportServer;

        /// <summary>
        /// Holds the configured folder when it was not writable at start. End then tells the user
        /// that photos went to the reset folder instead.
        /// </summary>
        private static string _restrictedPathToSavePhoto;

        /// <summary>
        /// Lets repeated CancelScanning calls start only one task that sends CancelScan.
        /// </summary>
        private System.Threading.Tasks.Task _cancelTask;

        private PhotoProcessor _photoProcessor;

        /// <summary>
        /// Jobs are created only through StartScanJob. The processor callback is wired here and
        /// removed again in End.
        /// </summary>
        private ScanJob()
        {
            _photoProcessor = new PhotoProcessor(ConfigConstant.enhancementServiceExecutablePath);
            _photoProcessor.eventPhotoProcessed += HandlePhotoProcessed;
            _viewScanProgress = UiManager.instance.GetView(UiViewName.viewScanProgress) as IProgressable;
        }

        public static IScanJob StartScanJob()
        {
            // Cleared on every start so that a redirect from an earlier job is not reported again.
            _restrictedPathToSavePhoto = null;

            Log.Debug("scan_job", "Starting scanjob, checking if folder to save photos is writable.");

            if (!System.IO.Directory.Exists(ConfigManager.actualPathToSavePhoto))
            {
                System.IO.Directory.CreateDirectory(ConfigManager.actualPathToSavePhoto);
            }

            // For an unwritable folder, the original path is kept for End's dialog and
            // ConfigManager is asked to reset the save path before scanning starts.
            if (!FileUtility.IsDirectoryWritable(ConfigManager.actualPathToSavePhoto))
            {
                _restrictedPathToSavePhoto = ConfigManager.actualPathToSavePhoto;
                Log.Debug("scan_job", "Path to save photos is not writable now. _restrictedPath = '{0}'", _restrictedPathToSavePhoto);
                ConfigManager.ResetPathToSavePhoto();
            }

            // A failed TrySetup clears currentScanJob again, so a later call can start a job.
            if (currentScanJob == null)
            {
                ConfigManager.timeStartScanning = DateTime.Now;
                currentScanJob = new ScanJob();
                if (!currentScanJob.TrySetup())
                {
                    currentScanJob = null;
                    return null;
                }

                return currentScanJob;
            }

            // A job already exists, so the caller gets null and the running job is left alone.
            return null;
        }
        /// <summary>
        /// A processor that fails its setup is released, since the job is then dropped.
        /// </summary>
        public bool TrySetup()
        {
            if (_photoProcessor.TrySetup())
                return true;
            _photoProcessor.Dispose();
            return false;
        }
        /// <summary>
        /// The service must be created first, because ScanRoutine waits on _transportServer, which
        /// CreateScanService assigns.
        /// </summary>
        public void StartScanning()
        {
            CreateScanService();
            StartScanRoutine();
        }

        /// <summary>
        /// Double-checked locking: the unlocked test avoids taking the lock once cancelling has
        /// begun, and the test inside the lock keeps two racing callers from both cancelling. The
        /// value returned by CancelProcess feeds the completion check in FinishScanning and
        /// HandlePhotoProcessed.
        /// </summary>
        public void CancelEnhancement()
        {
            if (!_isCancellingEnhancements)
            {
                lock (_cancelSyncObject)
                {
                    if (!_isCancellingEnhancements)
                    {
                        _eventOnEnhancementCancel();
                        _isCancellingEnhancements = true;
                        _processedCancelCount = _photoProcessor.CancelProcess();
                    }
                }
            }
        }

        /// <summary>
        /// The cancel event fires on every call, but only one task is started. It polls every 10 ms
        /// until a client connection exists, then sets _cancelPending and sends CancelScan without
        /// waiting for an answer.
        /// </summary>
        public void CancelScanning()
        {
            _eventOnScanningCancel();

            if (_cancelTask == null)
            {
                _cancelTask = Task.Run(async () =>
                {
                    while (_transportServer?.tcpClient == null)
                        await Task.Delay(10);

                    _cancelPending = true;
                    _transportServer.SendMessageAsync(new Protocols.CancelScan(), 0);
                });
            }
        }

        /// <summary>
        /// Three cases. When every scanned page is processed or cancelled, the job ends now. When
        /// pages are still pending, the enhancement progress view is shown and the last
        /// HandlePhotoProcessed call ends the job; for example, with 10 scanned, 7 processed and 0
        /// cancelled it waits for 3 more. More processed than scanned breaks the counting invariant
        /// and throws.
        /// </summary>
        public void FinishScanning()
        {
            if (_processPagesCount + _processedCancelCount == _scannedPagesCount)
            {
                End();
            }
            else if (_processPagesCount + _processedCancelCount < _scannedPagesCount)
            {
                _viewEnhancementProgress = UiManager.instance.GetView(UiViewName.viewEnhancementProgress) as IProgressable;
                UiManager.instance.ShowView((IView)_viewEnhancementProgress, UiWindowName.windowScan, _dictPhotoIdToFramesCount.Count);
                _viewEnhancementProgress.UpdateProgress(_processedPhotosCount);

                // The flag is set and the count read again under the lock that
                // HandlePhotoProcessed counts under, so a last page finished meanwhile ends the
                // job here, and exactly one of the two calls End.
                bool isLastPageProcessed;
                lock (_dictPhotoIdToFramesCount)
                {
                    _isProcessingView = true;
                    isLastPageProcessed = _processPagesCount + _processedCancelCount == _scannedPagesCount;
                }
                if (isLastPageProcessed)
                {
                    End();
                }
            }
            else
            {
                throw new Exception(string.Format("_processPagesCount ({0}) is larger than _scannedPhotospages ({1})!", _processPagesCount, _scannedPagesCount));
            }
        }

        /// <summary>
        /// Tears the job down: stops the service, releases the processor, clears currentScanJob,
        /// removes the save folder if nothing was processed and it is empty, then reports saved
        /// paths.
        /// </summary>
        public void End()
        {
            if (_isScanning)
                Disconnect();

            // The handler is removed before Dispose, so processor callbacks stop reaching this job
            // once it is torn down.
            _photoProcessor.eventPhotoProcessed -= HandlePhotoProcessed;
            _photoProcessor.Dispose();
            _photoProcessor = null;

            // Clearing the static slot lets StartScanJob create a new job.
            currentScanJob = null;

            TwainWindowSuppressor.shouldSuppress = false;

            UiManager.instance.HideWindow(UiWindowName.windowScan);
            UiManager.instance.HideWindow(UiWindowName.windowCancel);

            Log.Debug("scan_job", "Is restricted path to save photos null? {0}. Is any photo scanned? {1}.", _restrictedPathToSavePhoto == null, _pathsToSavedFotos.Count > 0);
            // The redirect dialog appears only if the folder was redirected and at least one file
            // was saved.
            if (_restrictedPathToSavePhoto != null && _pathsToSavedFotos.Count > 0)
            {
                ErrorMessageDialog.ErrorMessageDialog.Show(string.Format(LocalizationManager.GetLocalizedString("error_folder_was_restricted"), ConfigManager.actualPathToSavePhoto));
            }

            // With no processed pages, an empty save folder is deleted. A failed delete is only
            // logged, so teardown continues.
            if (_processPagesCount == 0)
            {
                DirectoryInfo info = new DirectoryInfo(ConfigManager.actualPathToSavePhoto);
                bool isDirectoryEmpty = !info.EnumerateFiles().Any();

                if (isDirectoryEmpty)
                {
                    try
                    {
                        Directory.Delete(ConfigManager.actualPathToSavePhoto);
                    }
                    catch (Exception ex)
                    {
                        Log.Debug("scan_job", "Exception has occurred during deleting previously created custom subfolder at path '{0}'. Message: {1}", ConfigManager.actualPathToSavePhoto, ex.Message);
                    }
                }

                ConfigManager.ClearCustomPrefixData();
            }

            UiManager.instance.ShowWindow(UiWindowName.windowMain);
            ConfigManager.ClearCustomPrefixData();

            // Raised last, so a listener finds the job's clean-up over (and a job it starts keeps
            // its own prefix data).
            scanJobDoneEvent(_pathsToSavedFotos);
        }

        /// <summary>
        /// Called by PhotoProcessor once per processed frame. A photo counts as processed when its
        /// last frame arrives. For example, photo 3 scanned front and back starts at 2, drops to 1,
        /// then to 0, which increments _processedPhotosCount. Whether this was the last page is
        /// decided inside the lock, and only while the progress view is shown; before that,
        /// FinishScanning makes the decision.
        /// </summary>
        private void HandlePhotoProcessed(string pathPhotoOrig, string pathPhotoEnh, int photoNumber)
        {
            Log.Debug("scanning", "HandlePhotoProcessed: pathPhotoOrig={0}, pathPhotoEnh={1} photoNumber={2}", pathPhotoOrig, pathPhotoEnh, photoNumber);
            bool isLastPageProcessed;
            lock (_dictPhotoIdToFramesCount)
            {
                if (_dictPhotoIdToFramesCount.ContainsKey(photoNumber))
                {
                    // Ids missing from the map still raise _processPagesCount below, so the page
                    // total stays in step with _scannedPagesCount.
                    _dictPhotoIdToFramesCount[photoNumber]--;

                    if (_dictPhotoIdToFramesCount[photoNumber] == 0)
                    {
                        _processedPhotosCount++;
                    }
                }
                _processPagesCount++;
                isLastPageProcessed = _isProcessingView && _processPagesCount + _processedCancelCount == _scannedPagesCount;
            }
            Log.Debug("scanning", "processed count updated:_processedPhotosCount={0} _processPagesCount={1}", _processedPhotosCount, _processPagesCount);

            //only save photos that are written to disk
            if (!string.IsNullOrEmpty(pathPhotoOrig) && System.IO.File.Exists(pathPhotoOrig))
                _pathsToSavedFotos.Add(pathPhotoOrig);
            if (!string.IsNullOrEmpty(pathPhotoEnh) && System.IO.File.Exists(pathPhotoEnh))
                _pathsToSavedFotos.Add(pathPhotoEnh);

            // Before FinishScanning shows the enhancement view, _viewEnhancementProgress may not
            // be set yet, so progress is reported only once the flag is on.
            if (_isProcessingView)
            {
                _viewEnhancementProgress.UpdateProgress(_processedPhotosCount);
                if (isLastPageProcessed)
                {
                    End();
                }
            }
        }

        /// <summary>
        /// Order matters. The handlers are attached before any traffic, the connection is
        /// initialized to obtain a listener port, ScanService.exe is launched with that port, and
        /// only then is the client accepted and reading started.
        /// </summary>
        private void CreateScanService()
        {
            _transportServer = new TransportServer();
            _transportServer.handleMessageDelegate += HandleMessage;
            _transportServer.onDisconnectDelegate += OnDisconnect;

            _transportServer.InitializeConnection();
            StartTwainProcess(_transportServer.listenerPort.Value);

            _transportServer.AcceptClient();
            _transportServer.BeginReading("_transportServer");
        }


        private void StartTwainProcess(int connectionPort)
        {
            _twainProcess = new System.Diagnostics.Process();
            // The service executable is expected beside the entry assembly, and the port is passed
            // as its only argument.
            _twainProcess.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "ScanService.exe");
            _twainProcess.StartInfo.Arguments = connectionPort.ToString();
            _twainProcess.StartInfo.UseShellExecute = false;
            _twainProcess.Start();
        }

        /// <summary>
        /// TwainResponse and Pong replies are stored in responsesQueue under their message number.
        /// A Ping is answered with a Pong carrying the same number. Any other message type shows an
        /// error and ends the job.
        /// </summary>
        private void HandleMessage(Protocols.TransportMessage transportMessage)
        {
            var message = transportMessage.message;
            switch (message)
            {
                case Protocols.TwainResponse response:
                    _transportServer.responsesQueue[transportMessage.messageNumber] = response;
                    break;
                case Protocols.ScanUpdate scanUpdate:
                    HandleMessageScanUpdate(scanUpdate);
                    break;
                case Protocols.ErrorMessage errorMessage:
                    HandleMessageErrorMessage(errorMessage);
                    break;
                case Protocols.ScanDone scanDone:
                    HandleMessageScanDone(scanDone);
                    break;
                case Protocols.Ping _:
                    _transportServer.SendMessageAsync(new Protocols.Pong(), transportMessage.messageNumber);
                    break;
                case Protocols.Pong _:
                    _transportServer.responsesQueue[transportMessage.messageNumber] = message;
                    break;
                default:
                    Log.Error("scanning", $"can't handle message of type: {message.GetType()}");
                    ErrorMessageDialog.ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("scanner_encountered_unknown_problem"), ErrorMessageButton.Ok);
                    End();
                    break;
            }
        }

        /// <summary>
        /// Each call starts a new named thread. It runs at start and again after a recoverable
        /// TWAIN error.
        /// </summary>
        private void StartScanRoutine()
        {
            var thread = new System.Threading.Thread(ScanRoutine);
            thread.Name = "ScanJob Main";
            thread.Start();
        }

        /// <summary>
        /// Fires only for a drop while scanning. Disconnect clears _isScanning and removes this
        /// handler before closing, so an intentional close does not show the error.
        /// </summary>
        private void OnDisconnect()
        {
            if (_isScanning)
            {
                Log.Warn("scanning", "ScanService disconnected but we were scanning. Cannot continue");
                ErrorMessageDialog.ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("scanner_encountered_unknown_problem"), ErrorMessageButton.Ok);
                End();
            }
        }

        /// <summary>
        /// Kills the service process if it is still running, disposes it, and clears the selected
        /// scanner. The transport handler is removed before the transport is closed.
        /// </summary>
        private void Disconnect()
        {
            _isScanning = false;

            if (_twainProcess?.HasExited == false)
            {
                _twainProcess?.Kill();
            }
            _twainProcess?.Dispose();
            _twainProcess = null;

            _currentScanner = "";
            _transportServer.onDisconnectDelegate -= OnDisconnect;
            _transportServer.Disconnect();

            System.Threading.Thread.Sleep(100);
        }

        private void HandleMessageScanDone(Protocols.ScanDone message)
        {
            // Saving the last id here makes the next batch continue the numbering instead of
            // restarting at the same ids.
            _previousBatchLastScannedPhotoId = _lastScannedPhotoId;

            _isScanning = false;

            Disconnect();
            Log.Debug("scanning", "Scan ended!");

            if (_cancelPending)
            {
                FinishScanning();
            }
            else
            {
                // Without a cancel, the user is offered another batch, and the view gets the
                // current photo count.
                UiManager.instance.ShowView(UiViewName.viewScanRepeat, UiWindowName.windowScan, _dictPhotoIdToFramesCount.Count);
            }
        }

        /// <summary>
        /// One message arrives per scanned frame, and frameNumber 2 marks a back side. The photo id
        /// is the previous batch's last id plus the page number. For example, a previous batch
        /// ending at 5 and page 2 give id 7, and a front and a back frame of that page leave 2
        /// pending frames for id 7. The scan view shows distinct photos, not frames.
        /// </summary>
        private void HandleMessageScanUpdate(Protocols.ScanUpdate message)
        {
            _scannedPagesCount++;
            ConfigManager.scannedPhotosCount++;

            _lastScannedPhotoId = _previousBatchLastScannedPhotoId + message.pageNumber;

            Log.Debug("scanning", "Scan in progress: {0}", _lastScannedPhotoId);

            lock (_dictPhotoIdToFramesCount)
            {
                if (!_dictPhotoIdToFramesCount.ContainsKey(_lastScannedPhotoId))
                {
                    _dictPhotoIdToFramesCount[_lastScannedPhotoId] = 0;
                }
                _dictPhotoIdToFramesCount[_lastScannedPhotoId]++;
            }

            _viewScanProgress.UpdateProgress(_dictPhotoIdToFramesCount.Count);

            //add photoprocessing job to list
            _photoProcessor.Process(new PhotoProcessor.PhotoScan()
            {
                bitmapPath = message.pathToScannedFoto,
                photoNumber = _lastScannedPhotoId,
                isBackScan = message.frameNumber == 2,
                shouldRestoreFadedColor = ConfigManager.shouldRestoreFadedColor,
                shouldRemoveRedEyes = ConfigManager.shouldRemoveRedEyes,
                shouldAutoEnhance = ConfigManager.isAutoEnhance,
                saveOrig = ConfigManager.shouldSaveOrig
            });
        }

        private void HandleMessageErrorMessage(Protocols.ErrorMessage message)
        {
            // No data source or a busy source turns into a cancel request instead of an error
            // dialog.
            if (message.errorCode == (TWAIN.STS)ReturnCode.TWCC_NODS || message.errorCode == (TWAIN.STS)ReturnCode.TWCC_BUSY)
            {
                CancelScanning();
                return;
            }

            string keyMessage = "general_error";
            string errorCode = message.errorCode.ToString();

            // An error code with its own localized text is treated as recoverable. While a cancel
            // is pending it is ignored. Otherwise its message is shown (TWCC_BUMMER excepted), the
            // batch numbering is carried forward, and ScanRoutine runs again.
            if (LocalizationManager.HasKey(errorCode))
            {
                if (_cancelPending)
                {
                    return;
                }

                // If the error code is TWCC_BUMMER, that simply indicates that we canceled the scan by pressing on the scanner button.
                // There is no need to display this error message.
                if (message.errorCode != (TWAIN.STS)ReturnCode.TWCC_BUMMER)
                {
                    ErrorMessageDialog.ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString(errorCode), ErrorMessageButton.Continue);
                }
                _previousBatchLastScannedPhotoId = _lastScannedPhotoId;
                StartScanRoutine();
            }
            else
            {
                // An error code with no localized text gets the general message with the code
                // filled in, and the job ends.
                ErrorMessageDialog.ErrorMessageDialog.Show(string.Format(LocalizationManager.GetLocalizedString(keyMessage), errorCode), ErrorMessageButton.Ok);
                End();
            }
        }

        /// <summary>
        /// Sends GETFIRST and then GETNEXT until the service answers ENDOFLIST or FAILURE,
        /// collecting every identity returned, including the one from the final reply. The first
        /// identity that contains _supportedDevice becomes _currentScanner. It returns false when
        /// GETFIRST fails or no identity matches.
        /// </summary>
        private bool EnumerateSources()
        {
            var result = false;

            List<string> resultDS = new List<string>();

            Protocols.TwainRequest controlMessage = default(Protocols.TwainRequest);

            controlMessage.dg = TWAIN.DG.CONTROL;
            controlMessage.dat = TWAIN.DAT.IDENTITY;
            controlMessage.msg = TWAIN.MSG.GETFIRST;
            controlMessage.sz_memRef = null;

            var resultMessage = SendTwainMessage(controlMessage);
            if (resultMessage.sts != TWAINCSToolkit.STS.SUCCESS)
            {
                return false;
            }

            Log.Debug("scanning", "GET FIRST DS:  {0}", resultMessage.sz_memRef);

            resultDS.Add(resultMessage.sz_memRef);

            while (resultMessage.sts != TWAINCSToolkit.STS.ENDOFLIST && resultMessage.sts != TWAINCSToolkit.STS.FAILURE)
            {
                controlMessage.dg = TWAIN.DG.CONTROL;
                controlMessage.dat = TWAIN.DAT.IDENTITY;
                controlMessage.msg = TWAIN.MSG.GETNEXT;

                resultMessage = SendTwainMessage(controlMessage);

                Log.Debug("scanning", "GET NEXT DS:  {0}", resultMessage.sz_memRef);

                resultDS.Add(resultMessage.sz_memRef);
            }

            foreach (string itDS in resultDS.Where(itDS => itDS.Contains(_supportedDevice)))
            {
                _currentScanner = itDS;
                Log.Debug("scanning", "current scanner is {0}", _currentScanner);
                result = true;
                break;
            }


            return result;
        }

        /// <summary>
        /// Blocks in SendMessageSync. If the callback never runs, the default TwainResponse built
        /// here is returned.
        /// </summary>
        private Protocols.TwainResponse SendTwainMessage(Protocols.TwainRequest request)
        {
            Protocols.TwainResponse resultMessage = new Protocols.TwainResponse();
            _transportServer.SendMessageSync(
                request,
                (xObj) => { resultMessage = (Protocols.TwainResponse)xObj; },
                0);

            return resultMessage;
        }

        private void ScanRoutine()
        {
            // The window suppressor stays on from here until End turns it off.
            TwainWindowSuppressor.shouldSuppress = true;
            _isScanning = true;

            _viewScanProgress.UpdateProgress(_dictPhotoIdToFramesCount.Count);

            // Potential race condition if SendMessageSync is before update to _transportServer.tcpClient
            while (_transportServer.tcpClient == null)
            {
                System.Threading.Thread.Sleep(100);
            }

            // The connection is checked only after tcpClient has been set, so a failed accept
            // shows an error and ends the job instead of sending TWAIN requests.
            if (!_transportServer.IsConnected())
            {
                Log.Error("scanning", "Could not connect tot ScanService. Cannot continue");
                ErrorMessageDialog.ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("scanner_encountered_unknown_problem"), ErrorMessageButton.Ok);
                End();
                return;
            }

            if (!EnumerateSources())
            {
                ErrorMessageDialog.ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("cannot_find_driver_win"), ErrorMessageButton.Ok);
                End();
                return;
            }

            Protocols.TwainRequest controlMessage = default(Protocols.TwainRequest);

            controlMessage.dg = TWAIN.DG.CONTROL;
            controlMessage.dat = TWAIN.DAT.IDENTITY;
            controlMessage.msg = TWAIN.MSG.OPENDS;
            controlMessage.sz_memRef = _currentScanner;

            var resultMessage = SendTwainMessage(controlMessage);

            if (resultMessage.sts != TWAINCSToolkit.STS.SUCCESS)
            {
                // A user cancel while opening the source goes through FinishScanning, so pages
                // already scanned in earlier batches are still waited for.
                if (resultMessage.sts == TWAINCSToolkit.STS.CANCEL)
                {
                    FinishScanning();
                    return;
                }
                else if ((int)resultMessage.sts == (int)ReturnCode.TWCC_MAXCONNECTIONS)
                {
                    ErrorMessageDialog.ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("maxconnections"), ErrorMessageButton.Ok);
                }
                else
                {
                    ErrorMessageDialog.ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("cannot_comunicate_with_scanner"), ErrorMessageButton.Ok);
                }
                End();
                return;
            }

            controlMessage.dg = TWAIN.DG.CONTROL;
            controlMessage.dat = TWAIN.DAT.USERINTERFACE;
            controlMessage.msg = TWAIN.MSG.ENABLEDS;
            controlMessage.sz_memRef = "0,0";

            // Sent without waiting for a reply. From here on, scanning progress arrives only as
            // ScanUpdate, ErrorMessage and ScanDone messages through HandleMessage.
            _transportServer.SendMessageAsync(controlMessage, 0);
        }
    }
}
