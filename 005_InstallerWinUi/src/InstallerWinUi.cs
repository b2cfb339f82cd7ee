/*
 * Runs the bootstrapper's custom UI in one of three modes, chosen by the command line's display
 * setting, and then quits the engine with an exit code. Each mode starts detection and then blocks
 * in Dispatcher.Run until an engine-event handler calls InvokeShutdown on the shared dispatcher.
 * In the full UI, the progress window's view model carries detection on through plan and apply.
 * The embedded uninstall and the silent run chain those steps through the handlers here and carry
 * the final status out through _exitCode. The full and silent runs use a named mutex so that a
 * second instance quits at once.
 */
using System;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using InstallerWinUi.Model;
using InstallerWinUi.Utility;
using InstallerWinUi.View;
using InstallerWinUi.ViewModel;
using System.Windows.Threading;
using System.IO;
using System.Diagnostics;

namespace InstallerWinUi
{
    public class InstallerWinUi : BootstrapperApplication
    {
        /// <summary>
        /// Captured on the thread that runs Run, so handlers raised on engine threads can marshal
        /// work onto it with Invoke, and any handler can end Dispatcher.Run with InvokeShutdown.
        /// </summary>
        public static Dispatcher BootstrapperDispatcher { get; private set; }

        private static readonly string MUTEX_NAME = "8EB634A8-05AC-49FD-816A-3308EE915384";
        /// <summary>
        /// Kept in a static field so the handle, and with it the named mutex, lives for the whole
        /// run. createdNew is false whenever the named mutex already exists, owned or not, so later
        /// instances still quit with 100 after ownership is released.
        /// </summary>
        private static Mutex _mutex = null;
        /// <summary>
        /// The status of a failed plan or of the apply, which the silent and embedded runs quit
        /// with.
        /// </summary>
        private int _exitCode;

        protected override void Run()
        {
            Engine.Log(LogLevel.Verbose, "Launching custom UI");

            // Must be set before the view model is built or any engine event can reach a handler
            // that uses it.
            BootstrapperDispatcher = Dispatcher.CurrentDispatcher;

            LocalizationManager.Init();

            if (Command.Display == Display.Full)
            {
                WindowProgress windowProgress = new WindowProgress();
                ViewModelWindowProgress viewModelWindowProgress = new ViewModelWindowProgress(this, windowProgress);
                windowProgress.DataContext = viewModelWindowProgress;

                bool firstRun;
                // If the named mutex already exists, firstRun is false and this instance does not
                // get ownership.
                _mutex = new Mutex(initiallyOwned: true, name: MUTEX_NAME, createdNew: out firstRun);

                if (!firstRun)
                {
                    // A second instance quits with 100; its window has been built but is never
                    // shown.
                    Engine.Quit(100);
                }
                else
                {
                    // Closing the window ends Dispatcher.Run below.
                    windowProgress.Closed += (sender, args) => InstallerWinUi.BootstrapperDispatcher.InvokeShutdown();
                    windowProgress.Show();
                    // Only detection is started here; the view model's handlers continue through
                    // plan and apply.
                    viewModelWindowProgress.bootstrapper.Engine.Detect();

                    _mutex.ReleaseMutex();
                    Dispatcher.Run();
                    // The full UI quits with 0 whatever the apply status was.
                    Engine.Quit(0);
                }
            }
            else if (Command.Display == Display.Embedded && Command.Action == LaunchAction.Uninstall)
            {
                // The embedded uninstall takes no mutex; its three handlers plan the uninstall,
                // apply it and record the status.
                DetectPackageComplete += new EventHandler<DetectPackageCompleteEventArgs>(InstallerWinUi_EmbeddedUninstall);
                PlanComplete += new EventHandler<PlanCompleteEventArgs>(InstallerWinUi_PlanComplete);
                // The apply status is stored before the dispatcher stops, so Engine.Quit below
                // reports it.
                ApplyComplete += (sender, e) =>
                {
                    _exitCode = e.Status;
                    InstallerWinUi.BootstrapperDispatcher.InvokeShutdown();
                };
                Engine.Detect();
                Dispatcher.Run();
                Engine.Quit(_exitCode);
            }
            else if (Command.Display == Display.None)
            {
                bool firstRun;
                _mutex = new Mutex(initiallyOwned: true, name: MUTEX_NAME, createdNew: out firstRun);
                // When another instance holds the mutex, nothing is wired up and the engine quits
                // with code 100, as with the full UI.
                if (!firstRun)
                {
                    Engine.Quit(100);
                }
                else
                {
                    // Detect, plan and apply are chained through these three handlers; _exitCode
                    // stays 0 unless a plan fails or an apply completes.
                    DetectPackageComplete += new EventHandler<DetectPackageCompleteEventArgs>(this.InstallerWinUi_DetectPackageComplete);
                    PlanComplete += new EventHandler<PlanCompleteEventArgs>(this.InstallerWinUi_PlanComplete);
                    ApplyComplete += new EventHandler<ApplyCompleteEventArgs>(this.InstallerWinUi_ApplyComplete);

                    Engine.Detect();
                    _mutex.ReleaseMutex();
                    Dispatcher.Run();
                    Engine.Quit(_exitCode);
                }
            }
            else
            {                
                // Any other mode, including an embedded run whose action is not uninstall, quits
                // with 101 without detecting.
                Engine.Quit(101);
            }

        }

        /// <summary>
        /// Acts only on the package with this id and ignores other packages' detection. The work
        /// runs on the dispatcher through Invoke, which holds the engine callback until it
        /// finishes. A repair deletes the application data before planning; any action other than
        /// install or repair goes to InstallUtility.InvokeShutdown with the detected state.
        /// </summary>
        private void InstallerWinUi_DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            if (e.PackageId.Equals("FastFotoInstallerId"))
            {
                BootstrapperDispatcher.Invoke(new Action(() =>
                {
                    LaunchAction action = InstallUtility.CurrentAction(e.State, Command.Display);
                    if (action == LaunchAction.Install || action == LaunchAction.Repair)
                    {
                        if(action == LaunchAction.Repair)
                        {
                            InstallUtility.DeleteAppData(this);
                        }
                        Engine.Plan(action);
                    }
                    else
                    {
                        InstallUtility.InvokeShutdown(BootstrapperDispatcher, e.State, Command.Display);
                    }
                }));
            }
        }

        private void InstallerWinUi_PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            // A negative status means planning failed; nothing is applied, and the dispatcher is
            // shut down so the run quits with that status.
            if (e.Status >= 0)
            {
                Engine.Apply(IntPtr.Zero);
            }
            else
            {
                _exitCode = e.Status;
                BootstrapperDispatcher.InvokeShutdown();
            }
        }

        /// <summary>
        /// The status is stored before marshalling so Engine.Quit in Run uses it once the
        /// dispatcher stops.
        /// </summary>
        private void InstallerWinUi_ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            _exitCode = e.Status;
            BootstrapperDispatcher.Invoke(new Action(() =>
            {
                // A shortcut is created only when the apply succeeded and a language option was
                // passed on the command line; the program is opened only if both the executable
                // and the shortcut exist.
                if (e.Status >= 0 && InstallUtility.ContainsLanguageOption(Command.GetCommandLineArgs()))
                {
                    InstallUtility.CreateShortcut(Engine.StringVariables["TARGET"], LocalizationManager.currentLanguage);
                }
                string pathToFastFotoExe = InstallUtility.GetPathToFastFotoExe(Engine.StringVariables["TARGET"]);
                string pathToFastFotoLnk = InstallUtility.GetPathToFastFotoLnk();
                if (File.Exists(pathToFastFotoExe) && File.Exists(pathToFastFotoLnk))
                {
                    Process.Start("explorer", "\"" + pathToFastFotoLnk + "\"");
                }
                BootstrapperDispatcher.InvokeShutdown();
            }));
        }

        /// <summary>
        /// For the matching package, deletes the application data and plans an uninstall whatever
        /// the detected state.
        /// </summary>
        private void InstallerWinUi_EmbeddedUninstall(object sender, DetectPackageCompleteEventArgs e)
        {
            if (e.PackageId.Equals("FastFotoInstallerId"))
            {
                BootstrapperDispatcher.Invoke(new Action(() =>
                {                    
                    InstallUtility.DeleteAppData(this);                    
                    Engine.Plan(LaunchAction.Uninstall);
                }));
            }
        }
    }
}
