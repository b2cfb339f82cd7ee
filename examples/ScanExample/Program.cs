// Example: the host program's part of a scan and no more. It joins ConfigManager, the error
// dialog and UiManager to console windows and views, starts a scan job with the stand-in scanner
// fed from a folder of images, finishes it when the scanner offers another batch, and prints the
// photos the job saved.
//
//   mono bin/ScanExample.exe <folder of images>
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FastFotoCore.Config;
using FastFotoCore.ErrorMessageDialog;
using FastFotoCore.ErrorMessageDialog.Enum;
using FastFotoCore.ScanJob;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;

namespace ScanExample
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: ScanExample <folder of images>");
                return 2;
            }
            Environment.SetEnvironmentVariable("FASTFOTO_SCANNER_FEED", Path.GetFullPath(args[0]));

            ConfigManager.Init();
            ErrorMessageDialog.Init(new ConsoleDialog());
            UiManager.Init(new ConsoleUiFactory(), new ConsoleWindowFacade());

            IList<string> saved = null;
            var done = new ManualResetEventSlim();
            ScanJob.scanJobDoneEvent += paths => { saved = paths; done.Set(); };

            if (ScanJob.StartScanJob() == null)
                return 1;
            UiManager.instance.ShowView("scan_progress", "window_scan");
            done.Wait();

            Console.WriteLine("Saved {0} photos:", saved.Count);
            foreach (var path in saved)
                Console.WriteLine(path);
            return 0;
        }
    }

    class ConsoleDialog : IErrorMessageDialogProvider
    {
        public ErrorMessageDialogResult Show(string message, ErrorMessageButton buttons)
        {
            Console.WriteLine("[{0}] {1}", buttons, message);
            return ErrorMessageDialogResult.Close;
        }
    }

    class ConsoleUiFactory : UiFactory
    {
        public ConsoleUiFactory() : base(typeof(ConsoleUiFactory).Assembly) { }

        protected override IWindow DoCreateWindow(Type windowType)
        {
            return (IWindow)Activator.CreateInstance(windowType);
        }
    }

    class ConsoleWindowFacade : IUiWindowFacade
    {
        public bool IsWindowOpen(IWindow window)
        {
            return ((ConsoleWindow)window).isOpen;
        }
    }

    abstract class ConsoleWindow : IWindow
    {
        public bool isOpen;

        public void Show(params object[] windowParams) { isOpen = true; }

        public void ShowView(IView view, params object[] viewParams) { view.Show(viewParams); }

        public void Hide() { isOpen = false; }

        public void OnTryingClose() { }
    }

    [AttWindow("window_main")] class WindowMain : ConsoleWindow { }
    [AttWindow("window_scan")] class WindowScan : ConsoleWindow { }
    [AttWindow("window_cancel")] class WindowCancel : ConsoleWindow { }

    /// <summary>
    /// Starts scanning when shown, as the program's scan progress page does.
    /// </summary>
    [AttView("scan_progress")]
    class ScanProgress : IProgressable
    {
        public void Show(params object[] parameters)
        {
            Console.WriteLine("Scanning...");
            BaseScanJob.currentScanJob.StartScanning();
        }

        public void UpdateProgress(int progress) { Console.WriteLine("Scanned: {0}", progress); }
    }

    /// <summary>
    /// The scanner offers another batch: this example finishes instead.
    /// </summary>
    [AttView("scan_repeat")]
    class ScanRepeat : IView
    {
        public void Show(params object[] parameters)
        {
            Console.WriteLine("Batch done ({0} photos); finishing.", parameters[0]);
            Task.Run(() => BaseScanJob.currentScanJob.FinishScanning());
        }
    }

    [AttView("enhancement_progress")]
    class EnhancementProgress : IProgressable
    {
        public void Show(params object[] parameters) { Console.WriteLine("Enhancing {0} photos...", parameters[0]); }

        public void UpdateProgress(int progress) { Console.WriteLine("Enhanced: {0}", progress); }
    }
}
