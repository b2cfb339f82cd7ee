// Runs the Google sign-in and Drive stand-in until it is stopped (Ctrl+C or a signal):
//   GoogleDriveService.exe <storage folder> [port]
// then point the program at it: ConfigManager.googleAccountsUrl and googleDriveApiUrl.
using System;
using System.Threading;

namespace GoogleDriveService
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: GoogleDriveService <storage folder> [port]");
                return 2;
            }
            using (var service = new GoogleDriveStandIn(args[0], args.Length > 1 ? int.Parse(args[1]) : 0))
            {
                Console.WriteLine("Listening at {0}; files go to {1}. Ctrl+C stops.", service.url, service.storageFolder);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
