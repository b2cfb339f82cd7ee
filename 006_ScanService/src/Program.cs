using FastFotoCore;
using FastFotoCore.ScanJob.Protocols;
using FastFotoCore.Config;
using FastFotoCore.TransportClientServer;
using System;
using TWAINWorkingGroupToolkit;

namespace ScanService
{
    static class Program
    {
        static void Main(string[] args)
        {
            ConfigManager.Init();

            // since we're launched by the main process current directory is
            // initialized to exe path, so we explicitly set it to appdata
            Environment.CurrentDirectory = Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData);

            // Without a port there is no controlling process to connect to, so the service logs
            // and exits instead of starting the driver.
            if (args.Length < 1) { Log.Debug("scan_service", "Scan service was launched with no parameters"); return; }

            int port;
            // The first argument must be the local port number. Anything that is not a 32-bit
            // integer is logged and the process ends without opening a connection.
            if (Int32.TryParse(args[0], out port))
            {
                ScannerService service = new ScannerService();
                // Init connects to the given port and then runs the TWAIN thread on this thread.
                service.Init(port);
            }
            else
            {
                Log.Error("scan_service", "Could not parse port passes as argument: {0}", args[0]);
            }
        }
    }
}
