/*
 * Runs when set-up completes: it marks configuration done, shows the tray icon and, if the
 * registration program exists, launches it and lays it out beside the setup window. The
 * constructor hides the setup window. A background thread then starts the registration program,
 * waits until it is idle, finds its window by title and moves it. Finally, on the UI dispatcher,
 * it shows and positions the setup window. SystemParameters screen sizes are in device-independent
 * units, so they are multiplied by DPI factors to compare with the pixel rectangles from
 * GetWindowRect.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using FastFotoCore;
using FastFotoCore.Config;
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using FastFotoWin.Model;
using FastFotoWin.ViewModel.Core;
using Process = System.Diagnostics.Process;
using SystemParameters = System.Windows.SystemParameters;

namespace FastFotoWin.ViewModel 
{
    public class ViewModelSetupCongratulations : ViewModelBase 
    {
        /// <summary>
        /// SetWindowPos flags, OR-ed together on each move: keep the size, keep the Z order, and
        /// show the window.
        /// </summary>
        private const short SWP_NOSIZE = 1;
        private const short SWP_NOZORDER = 4;
        private const int SWP_SHOWWINDOW = 64;
        private const string _eRegWindowTitle = "Mivolix Product Registration";

        private Window _window;
        /// <summary>
        /// Native handle of the setup window, read on the UI thread so the reposition thread needs
        /// only this raw value.
        /// </summary>
        private readonly IntPtr _pageCongratulationHandle;
        /// <summary>
        /// Ratio of screen DPI to 96. For example, 144 DPI gives 1.5, which turns a 1280-unit
        /// screen width into 1920 pixels.
        /// </summary>
        private readonly float _factorDpiX;
        private readonly float _factorDpiY;
        public RelayCommand buttonOk { get; private set; }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr SetWindowPos(IntPtr hWnd, Int32 hWndInsertAfter, Int32 x, Int32 Y, Int32 cx, Int32 cy, Int32 wFlags);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int GetWindowRect(IntPtr hwnd, out RECT rect);



        /// <summary>
        /// Whether this file exists decides if the reposition thread runs at all.
        /// </summary>
        private string _eRegPathToExecutableFile =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                        
                         "MIVOLIX Software", "FastFoto",
                         "Register", "MivolixReg.exe");


        public ViewModelSetupCongratulations()
        {

            // Cast to a WPF Window; the rest of the constructor assumes the cast succeeds.
            _window = UiManager.instance.GetWindow(UiWindowName.windowSetup) as Window;
            _window.Title = LocalizationManager.GetLocalizedString("title_congratulation");
            Log.Debug("congratulation_screen"," _window.Title {0}", _window.Title);

            if (File.Exists(_eRegPathToExecutableFile))
            {
                var helper = new WindowInteropHelper(_window);
                _pageCongratulationHandle = helper.Handle;
                // A Graphics object on the zero handle reports the desktop's DPI.
                using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    _factorDpiX = graphics.DpiX / 96.0f;
                    _factorDpiY = graphics.DpiY / 96.0f;
                }
                // Kept hidden until the thread places it. If the program is missing, this branch
                // is skipped and the window stays visible where it is.
                _window.Visibility = Visibility.Hidden;
                var repositionThread = new Thread(RepositionWindows) {Name = "reposition_eReg"};
                repositionThread.Start();
            }
            else
            {
                Log.Error("congratulation_screen", "Cant find eReg Executable File {0}",_eRegPathToExecutableFile);
            }
            buttonOk = new RelayCommand(OnClickOk);
            // Set whether or not the registration program was found.
            ConfigManager.isConfigurationCompleted = true;
            TrayIcon.Show();
        }

        private void RepositionWindows()
        {
            // Waiting for input idle lets the registration window exist before it is searched for
            // by title. A registration program that can't be started or waited on is only logged,
            // and this window is still shown.
            try
            {
                using (var p = Process.Start(_eRegPathToExecutableFile))
                {
                    p?.WaitForInputIdle();
                }
            }
            catch (Exception e)
            {
                Log.Error("eReg", "Cant launch eReg {0}", e);
            }
            var eRegHandle = FindWindow(null, _eRegWindowTitle);
            Log.Debug("eReg", "handle {0}", eRegHandle);
            RECT eRegRect = new RECT();
            RECT congratulationRect;
            GetWindowRect(_pageCongratulationHandle, out congratulationRect);
            Log.Debug("eReg", "congratulationRect {0}",congratulationRect);
            if (eRegHandle != IntPtr.Zero)
            {
                Log.Debug("eReg", "eRegRect {0}", eRegRect);
                GetWindowRect(eRegHandle, out eRegRect);
                // By default the registration window is right-aligned against the screen edge, in
                // pixels.
                var eRegLeft = (int)(SystemParameters.PrimaryScreenWidth*_factorDpiX - eRegRect.Width);
                // When both windows fit side by side, the free width is split equally on the two
                // outer sides and the registration window follows the setup window. Example:
                // screen 1920 px, setup 800, registration 600. The gap is (1920-800-600)*0.5=260,
                // so the registration window's left is 1060 and the setup window's left is 260.
                if (congratulationRect.Width + eRegRect.Width < SystemParameters.PrimaryScreenWidth * _factorDpiX)
                {
                    eRegLeft = (int) ((SystemParameters.PrimaryScreenWidth*_factorDpiX - congratulationRect.Width - eRegRect.Width)*.5 + congratulationRect.Width);
                    Log.Debug("eReg", "congratulationRect.Width {0}", congratulationRect.Width);
                    Log.Debug("eReg", "congratulationRect.Height {0}", congratulationRect.Height);
                    Log.Debug("eReg", "SystemParameters.PrimaryScreenWidth {0}", SystemParameters.PrimaryScreenWidth);
                    Log.Debug("eReg", "_factorDpiX {0}", _factorDpiX);
                    Log.Debug("eReg", "eRegRect.Width {0}", eRegRect.Width);
                    Log.Debug("eReg", "eRegLeft {0}", eRegLeft);
                }
                // Centred vertically: (screen height in pixels minus window height) / 2.
                var eRegTop = (int)((SystemParameters.PrimaryScreenHeight * _factorDpiY - eRegRect.Height) * .5);
                Log.Debug("eReg", "eRegTop {0}", eRegLeft);
                Log.Debug("eReg", "SystemParameters.PrimaryScreenHeight {0}", SystemParameters.PrimaryScreenHeight);
                Log.Debug("eReg", "_factorDpiY {0}", _factorDpiY);
                Log.Debug("eReg", "eRegRect.Width {0}", eRegRect.Height);
                SetWindowPos(eRegHandle, 0, eRegLeft, eRegTop, 0, 0,SWP_NOSIZE | SWP_NOZORDER | SWP_SHOWWINDOW);
            }

            // Visibility and position are set through the dispatcher on the UI thread. This also
            // runs when the registration window wasn't found; eRegRect then keeps zero width, so
            // the setup window is centred horizontally when it fits, and placed at the left edge
            // otherwise.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                _window.Visibility = Visibility.Visible;
                int left = 0;
                if (congratulationRect.Width + eRegRect.Width < SystemParameters.PrimaryScreenWidth * _factorDpiX)
                {
                    left = (int) ((SystemParameters.PrimaryScreenWidth * _factorDpiX - congratulationRect.Width - eRegRect.Width) * .5);
                    Log.Debug("congratulation_screen", " congrats screen x {0}", left);
                }
                var top = (int) ((SystemParameters.PrimaryScreenHeight*_factorDpiY - congratulationRect.Height)*.5);
                Log.Debug("congratulation_screen", " congrats screen y {0}", top);
                SetWindowPos(_pageCongratulationHandle, 0, left, top, 0,0, SWP_NOSIZE | SWP_NOZORDER | SWP_SHOWWINDOW);
                
            });
        }
        /// <summary>
        /// Hides setup, and opens the main window only when no scan window is open.
        /// </summary>
        private void OnClickOk()
        {
            UiManager.instance.HideWindow(UiWindowName.windowSetup);

            if (!UiManager.instance.GetIsWindowOpen(UiWindowName.windowScan))
                UiManager.instance.ShowWindow(UiWindowName.windowMain);

        }
        public string labelInstruction { get { return LocalizationManager.GetLocalizedString("instruction_for_scanning"); } }
        public string labelParagraphOne { get { return LocalizationManager.GetLocalizedString("place_your_photos"); } }
        public string labelParagraphTwo { get { return LocalizationManager.GetLocalizedString("set_the_edge"); } }
        public string labelParagraphThree { get { return LocalizationManager.GetLocalizedString("extend_the_tray"); } }
        public string labelParagraphFour { get { return LocalizationManager.GetLocalizedString("press_the_blue_button"); } }
        public string labelCongratulations { get { return LocalizationManager.GetLocalizedString("label_congratulations"); } }
        public string labelButtonOk { get { return LocalizationManager.GetLocalizedString("button_close"); } }
        /// <summary>
        /// Same layout as the Win32 RECT filled by GetWindowRect: four ints in pixel screen
        /// coordinates, with Width and Height derived from the edges.
        /// </summary>
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public int Width => Right - Left;
            public int Height => Bottom - Top;
        }
    }
}
