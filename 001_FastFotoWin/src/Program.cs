using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using FastFotoCore;
using FastFotoCore.Config;
using FastFotoCore.Localization;
using FastFotoCore.PushButtonCore;
using FastFotoCore.Ui;
using FastFotoWin.PushButton;
using FastFotoWin.View;
using Clipboard = System.Windows.Clipboard;
using Application = System.Windows.Application;

namespace FastFotoWin
{
    /// <summary>
    /// Keeps only one copy running; a second launch sends one byte over a local TCP connection to
    /// the first copy and then exits.
    /// </summary>
    public static class EntryPoint
    {
        /// <summary>
        /// The name is machine-wide. The constructor asks for initial ownership, but Main still
        /// calls WaitOne to find out whether it got it.
        /// </summary>
        private static Mutex _mutex = new Mutex(true, "{9F5ACB44-C8E9-470F-B583-C1C9AE03B9A2}");
        private static App _app;

        [STAThread]
        public static int Main(string[] args)
        {
            try
            {
                Log.Debug("version", "Current version: {0}", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            }
            catch(Exception e)
            {
                Log.Debug("version", "Exception occurred during getting version. Message: {0}", e.Message);
            }

            Log.Debug("test", "Main launch");

            // this one is used to point us to the correct file where we should save all configurations
            ConfigManager.Init();

            // now we'll map windows commands to actions that would take place on this particular installation
            InstallationUtility.AssignImplementation(new WindowsInstallationUtility());
            InstallationUtility.CheckProgramsInstallation();

            // try to obtain mutex signaling that instance is already running
            if (_mutex.WaitOne(TimeSpan.Zero, true))
            {
                // athird task: understand what user wants us to do now!
                // getting command line arguments wouldn't help:
                // if called from the 'pushbutton', windows put '<exeFile> /StartEvent' into parameters
                // so check value from STI
                var doubleLaunchParam = StiUtils.CheckLaunch();
                LocalizationManager.TrySetLanguageFromArguments(args);

                // lock the mutex for us - so that we're now a single instance
                // start a thread that listens for other processes trying to start
                var listenerThread = new Thread(ProcessesListener);
                listenerThread.Name = "Processes Listener Thread";
                listenerThread.Start();

                //create application
                _app = new App();
                // A button launch only starts a scan when no program is bound to the button;
                // otherwise the bound program is launched instead.
                _app.SetShouldStartScanAutomatically(doubleLaunchParam.isPushButtonLaunch && ConfigManager.bindedPushButtonProgram == PushButtonProgram.MivolixFastFoto);
                
                if (doubleLaunchParam.isPushButtonLaunch && ConfigManager.bindedPushButtonProgram != PushButtonProgram.MivolixFastFoto)
                {
                    InstallationUtility.LaunchProgram(ConfigManager.bindedPushButtonProgram);
                }

                _app.InitializeComponent();
                _app.Run();

                // Run returns only after the application has shut down, so the mutex is held for
                // the whole session.
                _mutex.ReleaseMutex();

                // stop the listener thread
                _isTerminateRequested = true;
            }
            else // else - instance already running
            {
                // if we're not the first instance: determine how we were launched and decide what to do
                DoubleLaunchParam pushParam = StiUtils.CheckLaunch();
                Log.Debug("test", "Going to send pushParam, pushParam.isPushButtonLaunch: {0}", pushParam.isPushButtonLaunch);

                // DoubleLaunchParam -> byte[]
                byte[] buffer = new byte[] { (byte)(pushParam.isPushButtonLaunch ? 1 : 0) };

                // The port comes from the config, where the first copy's listener stores the port
                // it bound. With no stored port there is nowhere to send, so the exit code is 1.
                int port = 0;
                if (ConfigManager.TryGetSocketPort(out port))
                {
                    var client = new System.Net.Sockets.TcpClient("127.0.0.1", port);
                    System.Net.Sockets.NetworkStream stream = client.GetStream();

                    // A fixed 1024-byte message matches the listener's read buffer. Only byte 0
                    // carries data: 1 means a button launch.
                    byte[] data = new byte[1024];
                    Array.Copy(buffer, data, buffer.Length);
                    // Send the message to the connected TcpServer.
                    stream.Write(data, 0, data.Length);

                    stream.Flush();
                    stream.Close();
                }
                else
                {
                    return 1;
                }
            }

            return 0;
        }

        #region Double Launch

        /// <summary>
        /// Volatile because Main sets it after Run returns while the listener thread polls it.
        /// </summary>
        private static volatile bool _isTerminateRequested = false;

        /// <summary>
        /// Runs on its own thread for the life of the first copy. Any exception rebuilds the
        /// listener from port 13300, and the loop exits only once termination has been requested.
        /// </summary>
        private static void ProcessesListener()
        {
            // loop for createing/recreating listener
            while (true)
            {
                try
                {
                    // Tries successive ports from 13300 until a bind succeeds. For example, if
                    // 13300 and 13301 are taken, the listener binds 13302.
                    int port = 13300;
                    var started = false;
                    System.Net.Sockets.TcpListener server = null;
                    while (started == false)
                    {
                        started = true;
                        try
                        {
                            server = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Parse("127.0.0.1"), port);
                            server.Start();
                        }
                        catch (System.Net.Sockets.SocketException e)
                        {
                            started = false;
                            port++;
                            Console.WriteLine("SocketException: {0}", e);
                            Console.WriteLine("Attempting to create listener at another port: " + port);
                        }
                    }


                    // Published so that later launches can find this copy. It must be stored
                    // before any second launch tries to connect.
                    ConfigManager.socketPort = port;

                    // Allows only one pending accept at a time. The continuation clears it once a
                    // launch has been handled or has failed, and the loop checks again every 100 ms.
                    bool isAcceptInProgress = false;

                    // process loop
                    while (!_isTerminateRequested)
                    {
                        if (!isAcceptInProgress)
                        {
                            isAcceptInProgress = true;
                            server.AcceptTcpClientAsync().ContinueWith(xTask =>
                            {
                                try
                                {
                                    using (var client = xTask.Result)
                                    {
                                        var stream = client.GetStream();
                                        byte[] bytes = new byte[1024];
                                        int bytesRead = stream.Read(bytes, 0, bytes.Length);

                                        // byte -> DoubleLaunchParam
                                        DoubleLaunchParam launchParam = new DoubleLaunchParam() { isPushButtonLaunch = bytesRead > 0 && bytes[0] == 1 };

                                        HandleDuplicateLaunch(launchParam);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.Debug("entry_point", "Double launch could not be handled. Exception: {0}", e);
                                }
                                finally
                                {
                                    isAcceptInProgress = false;
                                }
                            });
                        }

                        Thread.Sleep(100);
                    }
                    if (_isTerminateRequested)
                        break;
                }
                catch (Exception e)
                {
                    Log.Debug("entry_point", "Double launch listener thread crahsed. Exception: {0} \nRecreating...", e.Message);
                }
            } //while (true)
        }

        /// <summary>
        /// Runs on a thread-pool thread from the accept continuation. A button launch starts a
        /// scan, opens setup, or launches the bound program; a normal launch brings up the main
        /// window.
        /// </summary>
        private static void HandleDuplicateLaunch(DoubleLaunchParam message)
        {
            Log.Debug("test", "HandleDuplicateLaunch, pushParam.isPushButtonLaunch: {0}", message.isPushButtonLaunch);
            if (message.isPushButtonLaunch)
            {
                if (ConfigManager.bindedPushButtonProgram == PushButtonProgram.MivolixFastFoto)
                {
                    if (ConfigManager.isConfigurationCompleted)
                    {
                        Application.Current.Dispatcher.Invoke(LaunchUtility.StartScan);
                    }
                    else
                    {
                        UiManager.instance.ShowWindow(UiWindowName.windowSetup);
                    }
                }
                else
                {
                    InstallationUtility.LaunchProgram(ConfigManager.bindedPushButtonProgram);
                }
            }
            else
            {
                // The main window is not shown while configuration is incomplete or the scan
                // window is open.
                if (ConfigManager.isConfigurationCompleted
                    && !(((WindowScan)UiManager.instance.GetWindow(UiWindowName.windowScan)).isShown)) UiManager.instance.ShowWindow(UiWindowName.windowMain);
            }
        }

        #endregion
    }
}
