/*
 * Supplies the window factory, window facade and error dialog provider that Init hands to the
 * core's UiManager and ErrorMessageDialog, and records what they are asked to show. Error texts go
 * into errorMessages and each dialog answers Close. Views raise eventViewShown with their name
 * when shown, and eventProgress when progress changes; the scan tests wait on both. Init clears
 * the recorded errors, and the Factory passes this assembly, where the AttWindow and AttView
 * classes below live, to UiFactory.
 */
using System;
using System.Collections.Generic;
using FastFotoCore.ErrorMessageDialog;
using FastFotoCore.ErrorMessageDialog.Enum;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;

namespace FastFoto.Tests
{
    /// <summary>
    /// Windows, views and dialogs that record what the core asks of them, in place of the WPF ones.
    /// </summary>
    public static class UiDoubles
    {
        /// <summary>
        /// Shared by all tests and filled from Dialogs.Show, which locks on the list while adding.
        /// </summary>
        public static readonly List<string> errorMessages = new List<string>();
        /// <summary>
        /// Both events start with an empty handler, so raising them never meets a null delegate
        /// even when no test is subscribed.
        /// </summary>
        public static event Action<string, int> eventProgress = (view, progress) => { };
        public static event Action<string> eventViewShown = view => { };

        public static void Init()
        {
            errorMessages.Clear();
            ErrorMessageDialog.Init(new Dialogs());
            UiManager.Init(new Factory(), new Facade());
        }

        public class Factory : UiFactory
        {
            public Factory() : base(typeof(Factory).Assembly) { }

            protected override IWindow DoCreateWindow(Type windowType)
            {
                // Each window is created by type through its parameterless constructor.
                return (IWindow)Activator.CreateInstance(windowType);
            }
        }

        private class Facade : IUiWindowFacade
        {
            public bool IsWindowOpen(IWindow window)
            {
                // Reports the isOpen flag, which Show sets and Hide clears.
                return ((Window)window).isOpen;
            }
        }

        private class Dialogs : IErrorMessageDialogProvider
        {
            public ErrorMessageDialogResult Show(string message, ErrorMessageButton buttons)
            {
                lock (errorMessages)
                    errorMessages.Add(message);
                // Close is returned whatever buttons are asked for, so error paths continue
                // without waiting for input.
                return ErrorMessageDialogResult.Close;
            }
        }

        public abstract class Window : IWindow
        {
            public bool isOpen;

            public void Show(params object[] windowParams) { isOpen = true; }

            /// <summary>
            /// The view is shown at once. For ScanProgress, that starts the scan on the caller's
            /// thread.
            /// </summary>
            public void ShowView(IView view, params object[] viewParams) { view.Show(viewParams); }

            public void Hide() { isOpen = false; }

            public void OnTryingClose() { }
        }

        [AttWindow("window_main")] public class WindowMain : Window { }
        [AttWindow("window_scan")] public class WindowScan : Window { }
        [AttWindow("window_cancel")] public class WindowCancel : Window { }
        [AttWindow("window_settings")] public class WindowSettings : Window { }
        [AttWindow("window_google_drive")] public class WindowGoogleDrive : Window { }

        public abstract class View : IProgressable
        {
            protected abstract string name { get; }

            public virtual void Show(params object[] parameters) { eventViewShown(name); }

            /// <summary>
            /// Reports this view's name with the value. The cancel test watches for "scan_progress"
            /// with 1.
            /// </summary>
            public void UpdateProgress(int progress) { eventProgress(name, progress); }
        }

        /// <summary>
        /// Starts the scan when shown, as the program's scan progress page does.
        /// </summary>
        [AttView("scan_progress")]
        public class ScanProgress : View
        {
            protected override string name => "scan_progress";

            /// <summary>
            /// base.Show raises eventViewShown first. StartScanning then goes through
            /// currentScanJob, which must already be set when this view is shown.
            /// </summary>
            public override void Show(params object[] parameters)
            {
                base.Show(parameters);
                FastFotoCore.ScanJob.BaseScanJob.currentScanJob.StartScanning();
            }
        }
        [AttView("scan_repeat")] public class ScanRepeat : View { protected override string name => "scan_repeat"; }
        [AttView("enhancement_progress")] public class EnhancementProgress : View { protected override string name => "enhancement_progress"; }
        [AttView("scan_name_file")] public class ScanNameFile : View { protected override string name => "scan_name_file"; }
        [AttView("google_drive_what_photo_copy")] public class GoogleDriveWhatPhotoCopy : View { protected override string name => "google_drive_what_photo_copy"; }
    }
}
