/*
 * Mock scan job that fakes a scan with two System.Timers timers. Each second the scan timer adds
 * one photo, up to eight, and keeps an enhancement timer running that marks one photo processed
 * every two seconds. Scan ticks also bump ConfigManager.scannedPhotosCount, which the
 * clean-rollers notifier watches. FinishScanning either ends at once or shows enhancement progress
 * until the counts match; both paths end in OnEnhancementFinish, which restores the main window
 * and clears currentScanJob.
 */
using System;
using System.Timers;
using FastFotoCore.Config;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;

namespace FastFotoCore.ScanJob
{
    public class ScanJobTest : BaseScanJob, IScanJob
    {
        #region Private members

        private IProgressable _viewScanProgress;
        private IProgressable _viewEnhancementProgress;

        /// <summary>
        /// Timers raise events on pool threads, so the two ticks update these counters and the
        /// enhancement timer under one lock.
        /// </summary>
        private readonly object _timersSyncObject = new object();
        private int _scannedPhotosCount;
        private int _processedPhotosCount;

        private Timer _timerScanning;
        private int _ticks;
        private Timer _timerEnhancement;
        private int _unprocessedPhotosCount;
        private bool _isScanningFinished;
        private bool _isEnhancementCancelled;
        private bool _isScanningCancelled;

        private int _batchSize = 8; // Count of photos in mock scanning

        // Time interval emulating photo scanning or photo enhancement
        private int _intervalTimerScanning = 1000;
        private int _intervalTimerEnhancement = 2000;
        #endregion

        #region Public methods

        public ScanJobTest()
        {
            // The as cast gives null if the view does not implement IProgressable.
            _viewScanProgress = UiManager.instance.GetView(UiViewName.viewScanProgress) as IProgressable;
        }

        public void StartScanning()
        {
            // Resets the cancel flags and the tick count but not the photo counters, so a second
            // batch adds to the first.
            _isEnhancementCancelled = false;
            _isScanningCancelled = false;

            _viewScanProgress.UpdateProgress(_scannedPhotosCount);

            _ticks = 0;
            _timerScanning = new Timer
            {
                Interval = _intervalTimerScanning
            };
            _timerScanning.Elapsed += TimerScanningOnTick;
            _timerScanning.Start();
        }

        public bool TrySetup()
        {
            return true;
        }

        public void FinishScanning()
        {
            _isScanningFinished = true;
            // Equal counts finish at once. For example, 8 scanned and 5 processed show the
            // enhancement view sized to 8 at progress 5, and later enhancement ticks finish the
            // job. More processed than scanned throws.
            if (_processedPhotosCount == _scannedPhotosCount)
            {
                OnEnhancementFinish();
            }
            else if (_processedPhotosCount < _scannedPhotosCount)
            {
                _viewEnhancementProgress = UiManager.instance.GetView(UiViewName.viewEnhancementProgress) as IProgressable;

                UiManager.instance.ShowView((IView)_viewEnhancementProgress, UiWindowName.windowScan, _scannedPhotosCount);

                _viewEnhancementProgress?.UpdateProgress(_processedPhotosCount);
            }
            else
            {
                throw new Exception($"ProcessedPhotosCount ({_processedPhotosCount}) is larger than scannedPhotosCount ({_scannedPhotosCount})!");
            }
        }

        public void End(object sender, EventArgs args)
        {
            // Only clears the static current job; the parameterless End below does nothing.
            currentScanJob = null;
        }

        #endregion

        public void CancelEnhancement()
        {
            // Handlers run before the flag is set. The enhancement timer stops on its next tick,
            // which also finishes the job if scanning had finished.
            _eventOnEnhancementCancel.Invoke();
            _isEnhancementCancelled = true;
        }

        public void CancelScanning()
        {
            // Also sets _isCancellingEnhancements but not _isEnhancementCancelled. The scan timer
            // stops and shows the repeat view on its next tick.
            _eventOnScanningCancel.Invoke();
            _isCancellingEnhancements = true;
            _isScanningCancelled = true;
        }

        public void End()
        {
        }

        #region Private methods

        private void TimerScanningOnTick(object sender, EventArgs eventArgs)
        {
            lock (_timersSyncObject)
            {
                // Adds one photo per tick for the first _batchSize ticks, unless scanning was
                // cancelled.
                if (_ticks < _batchSize && !_isScanningCancelled)
                {
                    // First K seconds of scanning

                    // Start enhancement process
                    _scannedPhotosCount++;
                    ConfigManager.scannedPhotosCount++;
                    _unprocessedPhotosCount++;
                    // The enhancement timer is created lazily and nulled when it runs dry, so a
                    // newly scanned photo restarts enhancement.
                    if (_timerEnhancement == null)
                    {
                        _timerEnhancement = new Timer
                        {
                            Interval = _intervalTimerEnhancement
                        };
                        _timerEnhancement.Elapsed += TimerEnhancementOnTick;
                        _timerEnhancement.Start();
                    }
                    _viewScanProgress.UpdateProgress(_scannedPhotosCount);
                    _ticks++;
                }

                // Checked on the same tick, so the eighth photo sets _ticks to 8 and stops the
                // timer at once.
                if (_ticks == _batchSize || _isScanningCancelled)
                {
                    _timerScanning.Elapsed -= TimerScanningOnTick;
                    _timerScanning.Stop();
                    _timerScanning.Dispose();

                    UiManager.instance.ShowView(UiViewName.viewScanRepeat, UiWindowName.windowScan, _scannedPhotosCount);
                }
            }
        }

        private void TimerEnhancementOnTick(object sender, EventArgs eventArgs)
        {
            lock (_timersSyncObject)
            {
                // One photo per tick. With 1 s and 2 s intervals, about 3 of 8 photos are
                // processed when scanning stops, and the rest take roughly 10 more seconds.
                _unprocessedPhotosCount--;
                _processedPhotosCount++;

                // Reaching 0 can happen mid-scan when enhancement catches up; the next scan tick
                // then creates a new timer.
                if (_unprocessedPhotosCount == 0 || _isEnhancementCancelled)
                {
                    _timerEnhancement.Elapsed -= TimerEnhancementOnTick;
                    _timerEnhancement.Stop();
                    _timerEnhancement.Dispose();
                    _timerEnhancement = null;
                }

                if (_isScanningFinished)
                {
                    // Progress is shown only after FinishScanning has run.
                    _viewEnhancementProgress.UpdateProgress(_processedPhotosCount);

                    // Finishes once every scanned photo is processed or enhancement was cancelled.
                    if (_processedPhotosCount == _scannedPhotosCount || _isEnhancementCancelled)
                    {
                        OnEnhancementFinish();
                    }
                }
            }
        }


        private void OnEnhancementFinish()
        {
            // Returns the UI to the main window and then clears currentScanJob through End.
            UiManager.instance.ShowView(UiViewName.viewScanNameFile, UiWindowName.windowScan, false);
            UiManager.instance.HideWindow(UiWindowName.windowScan);
            UiManager.instance.HideWindow(UiWindowName.windowCancel);
            UiManager.instance.ShowWindow(UiWindowName.windowMain);

            End(null, null);
        }
        #endregion
    }
}
