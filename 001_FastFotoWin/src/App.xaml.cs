/*
 * Starts the tray program. Each core service gets its Windows implementation, the tray icon's
 * events are wired to windows, scanning and exit, and the first screen is chosen from the saved
 * configuration. OnStartup reads the automatic-scan flag once, so SetShouldStartScanAutomatically
 * has an effect only if it is called before startup. When setup is not completed, setup takes
 * precedence over an automatic scan, and the flag is handed to the setup view instead.
 */
using System.Windows;
using FastFotoCore;
using FastFotoCore.Config;
using FastFotoCore.Dropbox;
using FastFotoCore.ErrorMessageDialog;
using FastFotoCore.TwainMessageSuppressor;
using FastFotoCore.Ui;
using FastFotoWin.Model;

namespace FastFotoWin
{
    /// <summary>
    /// The tray program. Windows hide rather than close; the program ends from the tray's Exit.
    /// On startup it joins the core to this program's windows, dialogs and notices and shows the
    /// first screen.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Read only in OnStartup, and false unless set beforehand.
        /// </summary>
        private bool _shouldStartScanAutomatically;

        public void SetShouldStartScanAutomatically(bool shouldStartScanAutomatically)
        {
            _shouldStartScanAutomatically = shouldStartScanAutomatically;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            ErrorMessageDialog.Init(new ErrorMessageDialogProviderWin());
            UiManager.Init(new UiFactoryWin(), new UIWindowFacadeWin());
            TwainWindowSuppressor.Init(new TwainWindowSuppressorProviderWin());
            PhotoViewersConductor.Init(new PhotoViewersConductorWin());
            // One notification provider instance is shared by the Dropbox and Google Drive
            // services.
            var notificationProvider = new NotificationProviderWin();
            DropboxManager.Init(new DropboxEnvironmentWin(), notificationProvider);
            GoogleDriveUtility.Init(notificationProvider);
            ConfigManager.TrySaveInstallationTime();

            TrayIcon.eventOnClick += () => UiManager.instance.ShowWindow(UiWindowName.windowTrayMenu);
            TrayIcon.eventOnDoubleClick += () => UiManager.instance.ShowWindow(UiWindowName.windowMain);
            TrayIcon.eventOnClickStart += LaunchUtility.StartScan;
            // Exit from the tray is the only place shown here that shuts the application down.
            TrayIcon.eventOnClickExit += Shutdown;

            // An incomplete configuration always leads to setup first. For example, a launch with
            // the flag set still opens the scanner detection view, which receives the flag.
            if (!ConfigManager.isConfigurationCompleted)
            {
                UiManager.instance.ShowView(UiViewName.viewSetupDetectScanner, UiWindowName.windowSetup, _shouldStartScanAutomatically);
                UiManager.instance.ShowWindow(UiWindowName.windowSetup);
            }
            else if (_shouldStartScanAutomatically)
                LaunchUtility.StartScan();
            else
                UiManager.instance.ShowWindow(UiWindowName.windowMain);
        }
    }
}
