/*
 * Runs the setup's scanner-detection step. The constructor starts a one-shot not-detected timer
 * and a detector that polls at a set interval. If the timer fires first, isNotDetected switches
 * the status text and the user can continue with the button. A detection event, run on the UI
 * thread, stops that timer, shows the detected status and moves on automatically after a short
 * delay. MoveOn stops both the detector and the timer, then either hides the setup window and
 * starts a scan or shows the folder-choice page.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using FastFotoCore;
using FastFotoCore.Config;
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using FastFotoWin.Model;
using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel
{
    /// <summary>
    /// The setup's first step: waits for the scanner to be connected, then moves on to the folder
    /// choice (or, when asked, starts a scan). After a minute without a scanner the user may go on
    /// anyway.
    /// </summary>
    public class ViewModelSetupDetectScanner : ViewModelBase
    {
        private readonly bool _startScanAfterDetect;
        private readonly ScannerDetectorWin _detector;
        private readonly DispatcherTimer _timerNotDetected;
        private bool _isDetected;
        private bool _isNotDetected;

        public ViewModelSetupDetectScanner(bool startScanAfterDetect)
        {
            _startScanAfterDetect = startScanAfterDetect;
            buttonContinue = new RelayCommand(MoveOn);
            _timerNotDetected = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ConfigConstant.delayDeviceIsNotDetected) };
            _timerNotDetected.Tick += (sender, args) =>
            {
                _timerNotDetected.Stop();
                // If detection arrives after this tick, labelStatus still shows the detected text,
                // because it tests isDetected first.
                isNotDetected = true;
            };
            _timerNotDetected.Start();
            _detector = new ScannerDetectorWin(ConfigConstant.delayDeviceDetectionInterval);
            _detector.eventOnDeviceDetected += OnDeviceDetected;
        }

        public RelayCommand buttonContinue { get; }

        public bool isDetected
        {
            get { return _isDetected; }
            private set { _isDetected = value; OnPropertyChanged(nameof(isDetected)); OnPropertyChanged(nameof(labelStatus)); }
        }

        public bool isNotDetected
        {
            get { return _isNotDetected; }
            private set { _isNotDetected = value; OnPropertyChanged(nameof(isNotDetected)); OnPropertyChanged(nameof(labelStatus)); }
        }

        public string labelHeader => LocalizationManager.GetLocalizedString("header_window_setup");

        public string labelStatus => LocalizationManager.GetLocalizedString(isDetected ? "scanner_detected" : isNotDetected ? "cannot_comunicate_with_scanner" : "connect_your_scanner");

        public string labelButtonContinue => LocalizationManager.GetLocalizedString("button_continue");

        private void OnDeviceDetected()
        {
            // The work is invoked on the UI thread because a DispatcherTimer ticks on the
            // dispatcher of the thread that creates it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _timerNotDetected.Stop();
                isDetected = true;
                var timerDetected = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ConfigConstant.delayDeviceDetected) };
                timerDetected.Tick += (sender, args) =>
                {
                    timerDetected.Stop();
                    MoveOn();
                };
                timerDetected.Start();
            });
        }

        private void MoveOn()
        {
            _detector.StopDetecting();
            _timerNotDetected.Stop();
            // A scan starts only when one was requested and setup was already completed;
            // otherwise, for example on a first run, the user goes on to choose a folder.
            if (_startScanAfterDetect && ConfigManager.isConfigurationCompleted)
            {
                UiManager.instance.HideWindow(UiWindowName.windowSetup);
                LaunchUtility.StartScan();
            }
            else
            {
                UiManager.instance.ShowView(UiViewName.viewSetupFolderChoice, UiWindowName.windowSetup);
            }
        }
    }
}
