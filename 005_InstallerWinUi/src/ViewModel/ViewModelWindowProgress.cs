/*
 * Drives the full-UI install window by turning the engine's detect, plan, apply and progress
 * events into bindable progress, percentage and localized label properties. Detection of the main
 * package and the window's first render each set a flag and call SetPlan, which plans only once
 * both are set. When the detected state yields the uninstall action, SetPlan first asks whether to
 * repair or uninstall. A successful plan leads to apply, and apply completion may create the
 * shortcut, open the program or report a repair before it stops the shared dispatcher. While the
 * quit question is open, the engine's progress callbacks are held, and a confirmed quit cancels
 * the apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading;
using System.ComponentModel;
using InstallerWinUi.View;
using InstallerWinUi.Model;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using InstallerWinUi.ViewModel.Core;
using InstallerWinUi.Utility;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace InstallerWinUi.ViewModel
{
    public sealed class ViewModelWindowProgress : ViewModelBase
    {
        #region Package Id
        /// <summary>
        /// Package ids matched against engine events. The first drives detection, the action and
        /// the end of smooth progress; the second starts smooth progress; the second and third are
        /// left out of the shown percentage.
        /// </summary>
        private readonly string _fastFotoPackageId = "FastFotoInstallerId";
        private readonly string _mivolixScanPackageId = "MivolixScanInstallId";
        private readonly string _softwareUpdaterPackageId = "SoftwareUpdaterId";
        #endregion

        #region References
        /// <summary>
        /// Both paths are computed once in the constructor, from the TARGET variable, and used
        /// after an install to decide whether to open the program.
        /// </summary>
        private readonly string _pathToFastFotoExe;
        private readonly string _pathToFastFotoLnk;
        public BootstrapperApplication bootstrapper { get; private set; }
        #endregion

        #region Fields
        /// <summary>
        /// Sentinel held in _result while the quit question is open. OnExecuteProgress loops while
        /// it is set, so this value is never returned to the engine.
        /// </summary>
        private const Result _resultWait = (Result)103;
        /// <summary>
        /// Returned as the result of every ExecuteProgress callback; it becomes Cancel once the
        /// user confirms quitting.
        /// </summary>
        private Result _result = Result.Ok;
        private Window _window;
        /// <summary>
        /// True from StartPlan until the apply completes; isProgressBarVisibile reads it.
        /// </summary>
        private bool _isWorking = false;
        /// <summary>
        /// Together with _isDetected, gates SetPlan so planning starts only after both the first
        /// render and the main package's detection, in whichever order these happen.
        /// </summary>
        private bool _isRender = false;
        private bool _isDetected = false;
        /// <summary>
        /// Set during detection when a related MSI of the main package is a major upgrade or a
        /// minor update; OnDetectPackageComplete then records the package state as Unknown.
        /// </summary>
        private bool _isNewVersion = false;
        #endregion

        #region Bindable properties
        public System.Windows.Visibility isProgressBarVisibile
        {
            get
            {
                return _isWorking ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Holds the bare number; the getter appends the percent sign, so 42 is shown as 42%.
        /// </summary>
        private string _labelPercent = "0";
        public string labelPercent
        {
            get
            {
                return string.Format("{0}%", _labelPercent);
            }

            set
            {
                _labelPercent = value;
                OnPropertyChanged("labelPercent");
            }
        }

        private double _installProgressValue = 0.0;
        public double installProgressValue
        {
            get
            {
                return _installProgressValue;
            }
            set
            {
                _installProgressValue = value;
                OnPropertyChanged("installProgressValue");
            }
        }

        private LaunchAction _currentAction;
        /// <summary>
        /// The detected state, or Unknown for an upgrade, which SetPlan passes to
        /// InstallUtility.InvokeShutdown.
        /// </summary>
        private PackageState _fastFotoPackageState;
        #endregion

        #region Timer
        /// <summary>
        /// Tick period of the smooth-progress timer, which is also the amount each tick adds to the
        /// elapsed time.
        /// </summary>
        private readonly int _updateTimerInterval = 500;//ms

        private Timer _progressBarTimer;
        /// <summary>
        /// Elapsed milliseconds, accumulated across ticks.
        /// </summary>
        private int _progressBarTimerSpend;
        #endregion

        #region Constructor

        public ViewModelWindowProgress(BootstrapperApplication bootstrapperApplication, Window window)
        {
            _window = window;
            _window.Closing += new CancelEventHandler(OnWindowClosing);
            _window.ContentRendered += OnContentRender;

            // Running processes with these two names are killed, waiting for each to exit, before
            // the engine is used.
            foreach (Process process in Process.GetProcessesByName("MivolixReg"))
            {
                process.Kill();
                process.WaitForExit();
            }

            foreach (Process process in Process.GetProcessesByName("FastFoto"))
            {
                process.Kill();
                process.WaitForExit();
            }

            //Initialize
            bootstrapper = bootstrapperApplication;

            bootstrapper.ApplyComplete += OnApplyComplete;
            bootstrapper.DetectRelatedMsiPackage += OnRelatedPackageDetect;
            bootstrapper.DetectPackageComplete += new EventHandler<DetectPackageCompleteEventArgs>(OnDetectPackageComplete);
            bootstrapper.ExecutePackageBegin += OnPackageBegin;
            bootstrapper.PlanComplete += OnPlanComplete;
            bootstrapper.ExecuteProgress += OnExecuteProgress;

            // An argument containing /L selects the language by having its first two characters
            // removed, so /Lxx gives xx. If that code is in allLanguages, its index goes into the
            // LANG engine variable (the third entry gives 2), and every binding is refreshed.
            foreach (string s in bootstrapper.Command.GetCommandLineArgs())
            {
                if (s.Contains("/L"))
                {
                    string lang = s.Remove(0, 2);
                    
                    if (LocalizationManager.allLanguages.Contains(lang))
                    {
                        bootstrapper.Engine.NumericVariables["LANG"] = Array.IndexOf(LocalizationManager.allLanguages, lang);
                        LocalizationManager.currentLanguage = lang;
                        this.PropertyChangedAll(this);
                    }
                }
            }

            _pathToFastFotoExe = InstallUtility.GetPathToFastFotoExe(bootstrapper.Engine.StringVariables["TARGET"]);
            _pathToFastFotoLnk = InstallUtility.GetPathToFastFotoLnk();
        }

        #endregion
        #region Event handlers

        /// <summary>
        /// Raised on the UI thread after the window has rendered.
        /// </summary>
        private void OnContentRender(object sender, EventArgs eventArgs)
        {
            _isRender = true;
            InstallerWinUi.BootstrapperDispatcher.Invoke(new Action(() => SetPlan()));
        }

        /// <summary>
        /// The close is always cancelled, and the window is at most hidden. During an install,
        /// _result is set to the sentinel before the question so the engine waits in
        /// OnExecuteProgress for the answer. Yes sets Cancel, which the next progress callback
        /// returns to the engine; any other answer resumes with Ok. A close during uninstall or
        /// repair does nothing.
        /// </summary>
        private void OnWindowClosing(object sender, CancelEventArgs cancelEventArgs)
        {
            cancelEventArgs.Cancel = true;
            if (_currentAction == LaunchAction.Install)
            {
                _result = _resultWait;
                if (WindowMessageDialog.ShowMessageDialog(LocalizationManager.GetLocalizedString("quit_question"), WindowMessageDialog.Buttons.YesCancel) == WindowMessageDialog.MessageDialogResult.Yes)
                {
                    _result = Result.Cancel;
                    _window.Hide();
                }
                else _result = Result.Ok;

            }
        }

        /// <summary>
        /// Holds this engine callback, polling every 500 ms, while the quit question is open, then
        /// returns _result as the engine's answer.
        /// </summary>
        private void OnExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            while (_result == _resultWait) Thread.Sleep(500);

            // The two secondary packages' percentages are skipped so they do not overwrite the
            // timer's smooth progress; their callbacks still return _result.
            if (!e.PackageId.Equals(_mivolixScanPackageId) && !e.PackageId.Equals(_softwareUpdaterPackageId))
            {
                labelPercent = e.OverallPercentage.ToString().Trim();
                installProgressValue = e.OverallPercentage;   
            }
            
            e.Result = _result;
        }

        /// <summary>
        /// A failed plan applies nothing, so the window is closed by shutting the dispatcher down.
        /// </summary>
        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (e.Status >= 0)
                bootstrapper.Engine.Apply(IntPtr.Zero);
            else
                InstallerWinUi.BootstrapperDispatcher.InvokeShutdown();
        }
        
        private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            if (e.PackageId.Equals(_fastFotoPackageId))
            {
                bootstrapper.Engine.Log(LogLevel.Verbose, String.Format("{0} Is New Version : {1}", "OnDetectPackageComplete", _isNewVersion));
                bootstrapper.Engine.Log(LogLevel.Verbose, String.Format("{0} Is New Version : {1}", "OnDetectPackageComplete", e.State));
                // The action is derived from the detected state before the upgrade override below.
                _currentAction = InstallUtility.CurrentAction(e.State, bootstrapper.Command.Display);

                // Relies on OnRelatedPackageDetect having run for this package earlier in
                // detection.
                if (_isNewVersion)
                {
                    _fastFotoPackageState = PackageState.Unknown;
                }
                else
                {
                    _fastFotoPackageState = e.State;
                }

                // Set on the dispatcher, as _isRender is, so only the later of the two sees both.
                InstallerWinUi.BootstrapperDispatcher.Invoke(new Action(() =>
                {
                    _isDetected = true;
                    SetPlan();
                }));
            }
           
        }

        private void OnRelatedPackageDetect(object sender, DetectRelatedMsiPackageEventArgs args)
        {
            if (args.PackageId.Equals(_fastFotoPackageId))
            {
                if (args.Operation == RelatedOperation.MajorUpgrade || args.Operation == RelatedOperation.MinorUpdate)
                {
                    _isNewVersion = true;
                }    
            }            
        }
        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            // Cleared on the engine thread; the rest of completion runs on the dispatcher.
            _isWorking = false;
            InstallerWinUi.BootstrapperDispatcher.Invoke(new Action(() => ApplyComplete(e.Status)));           
        }
        #endregion
        private void SetPlan()
        {
            bootstrapper.Engine.Log(LogLevel.Verbose, "FF State " + _fastFotoPackageState);
            // An embedded uninstall plans at once
            if (bootstrapper.Command.Display == Display.Embedded && bootstrapper.Command.Action == LaunchAction.Uninstall)
            {
                _currentAction = LaunchAction.Uninstall;
                StartPlan();
                return;
            }
            // Both flags are set on the dispatcher thread right before their calls here, so the
            // calls run one after the other and only the later one plans.
            if (_isDetected && _isRender)
            {
                InstallUtility.InvokeShutdown(InstallerWinUi.BootstrapperDispatcher, _fastFotoPackageState, bootstrapper.Command.Display);
                // When the state makes CurrentAction return Uninstall, the user chooses between
                // repair and uninstall; closing the dialog instead shuts down without planning.
                if (_currentAction == LaunchAction.Uninstall)
                {
                    WindowMessageDialog.MessageDialogResult maintenanceAction =
                    WindowMessageDialog.ShowMessageDialog(LocalizationManager.GetLocalizedString("repair_queston"), WindowMessageDialog.Buttons.RepairUninstall);

                    (_window as WindowProgress).DisableCloseButton();
              
                    if (maintenanceAction == WindowMessageDialog.MessageDialogResult.Repair)
                    {                        
                        _currentAction = LaunchAction.Repair; 
                    }                    
                    else if(maintenanceAction == WindowMessageDialog.MessageDialogResult.Uninstall)
                    {                        
                        _currentAction = LaunchAction.Uninstall;
                    }
                    else
                    {
                        InstallerWinUi.BootstrapperDispatcher.InvokeShutdown();
                        return;
                    }
                }
                StartPlan();
            }
        }

        private void StartPlan()
        {
            // These notifications make the progress bar appear and the action label show the
            // chosen action.
            _isWorking = true;
            OnPropertyChanged("isProgressBarVisibile");
            OnPropertyChanged("labelInstaling");

            // The shortcut is deleted first, to prevent a crash
            if (_currentAction == LaunchAction.Uninstall)
            {
                // Only the full UI deletes the shortcut and the application data here.
                if (bootstrapper.Command.Display == Display.Full)
                {
                    
                    if (File.Exists(_pathToFastFotoLnk))
                    {
                        File.Delete(_pathToFastFotoLnk);
                    }
                    InstallUtility.DeleteAppData(bootstrapper);
                }   
            }
            
            bootstrapper.Engine.Plan(_currentAction);
        }

        /// <summary>
        /// A failed or cancelled apply (negative status) creates no shortcut and reports no repair.
        /// </summary>
        private void ApplyComplete(int status)
        {
            // After a successful install, a shortcut is created only if a language option was
            // given. The program is then opened through explorer if both its executable and the
            // shortcut exist.
            if (_currentAction == LaunchAction.Install && status >= 0)
            {
                if (InstallUtility.ContainsLanguageOption(bootstrapper.Command.GetCommandLineArgs()))
                {
                    InstallUtility.CreateShortcut(bootstrapper.Engine.StringVariables["TARGET"],LocalizationManager.currentLanguage);
                }

                if (File.Exists(_pathToFastFotoExe) && File.Exists(_pathToFastFotoLnk))
                {
                    Process.Start("explorer", "\"" + _pathToFastFotoLnk + "\"");
                }
            }
            if(_currentAction == LaunchAction.Repair && status >= 0)
            {
                WindowMessageDialog.ShowMessageDialog(LocalizationManager.GetLocalizedString("repair_succsess"), WindowMessageDialog.Buttons.Ok); 
            }

            // Stopping the dispatcher returns control to Run, which quits the engine.
            InstallerWinUi.BootstrapperDispatcher.InvokeShutdown();
        }

        #region Timer handler
        /// <summary>
        /// Smooth progress starts when the scan package begins executing and stops when the main
        /// package begins.
        /// </summary>
        private void OnPackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            if (e.PackageId.Equals(_mivolixScanPackageId))
            {
                StartSmoothProgress();
            }
            if (e.PackageId.Equals(_fastFotoPackageId))
            {
                StopSmoothProgress();
            }
        }

        private void StartSmoothProgress()
        {
            installProgressValue = 0;
            // The first tick fires at once, then every 500 ms on a thread-pool thread.
            _progressBarTimer = new Timer(OnProgressBarTimerTick, null, 0, _updateTimerInterval);
        }

        private void StopSmoothProgress()
        {
            _progressBarTimer?.Dispose();
            _progressBarTimer = null;
        }

        private void OnProgressBarTimerTick(object state)
        {
            _progressBarTimerSpend += _updateTimerInterval;
            float sec = _progressBarTimerSpend / 1000.0f;

            // The curve starts at 0 and rises toward 25. At 0.5 s it gives -30/1.20125+25 ≈ 0.03;
            // at 10 s, -30/1.7+25 ≈ 7.35; at 60 s, -30/19.2+25 ≈ 23.44.
            double currentProgress = -30f / (0.005f * sec * sec + 1.2f) + 25f;
            installProgressValue = currentProgress;
            // The cast truncates, so 7.35 is shown as 7%.
            labelPercent = ((int)currentProgress).ToString();
        }

        #endregion

        #region Language method
        /// <summary>
        /// Empty for any action other than install, uninstall or repair; StartPlan raises this
        /// property's change notification once the action is chosen.
        /// </summary>
        public string labelInstaling
        {
            get
            {
                string label = "";
                switch (_currentAction)
                {
                    case LaunchAction.Install:
                        label = LocalizationManager.GetLocalizedString("label_install");
                        break;
                    case LaunchAction.Uninstall:
                        label = LocalizationManager.GetLocalizedString("label_uninstall");
                        break;
                    case LaunchAction.Repair:
                        label = LocalizationManager.GetLocalizedString("label_repair");
                        break;
                }
                return label;
            }
        }

        public string labelHeader
        {
            get
            {
                return LocalizationManager.GetLocalizedString("instal_header");
            }
        }

        public string labelPhotoScanning
        {
            get
            {
                return LocalizationManager.GetLocalizedString("photo_scanning");
            }
        }

        public string labelPleaseWait
        {
            get
            {
                return LocalizationManager.GetLocalizedString("please_wait");
            }
        }
      #endregion

        /// <summary>
        /// Serializes to a root element with one CurentLanguage child that holds the language
        /// string.
        /// </summary>
        [XmlRoot("root")]
        public class CurrentLanguage
        {
            [XmlElement("CurentLanguage")]
            public string language { get; set; }
        }
    }
}
