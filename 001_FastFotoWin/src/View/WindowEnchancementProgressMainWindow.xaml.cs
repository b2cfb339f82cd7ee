/*
 * Shows a modal progress dialog for a photo-processing job and lets the job report to it and be
 * cancelled through it. Show unpacks the photo count, the cancel callback and optional title and
 * header resource keys into a new view model. UpdateProgress writes processed counts into that
 * model, a close attempt runs the callback instead of closing, and Hide drops the callback and
 * hides the window.
 */
using System;
using System.Windows;
using FastFotoCore;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.ViewModel;

namespace FastFotoWin.View
{
    [AttWindow(UiWindowName.windowEnchancementProgress)]
    public partial class WindowEnchancementProgressMainWindow : Window, IWindow, IProgressable, IView
    {
        public ViewModelWindowEnchancementProgressMainWindow _viewModel;

        /// <summary>
        /// Set from windowParams[1] in Show and cleared in Hide; while it is null, a close attempt
        /// does nothing.
        /// </summary>
        private Action _cancelAction;

        public WindowEnchancementProgressMainWindow()
        {
            InitializeComponent();
        }

        #region implemented abstract methods

        /// <summary>
        /// Should not cancel directly, because will have not enought time to clean!
        /// </summary>
        public void OnTryingClose()
        {
            _cancelAction?.Invoke();
        }

        #endregion


        #region implementation of IWindow interface

        public void Show(params object[] windowParams)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    Show(windowParams);
                }));
                return;
            }

            var photosToProcess = (int)windowParams[0];
            _cancelAction = (Action)windowParams[1];

            var titleResourceKey = "title_enchancement_progress_main_window";
            var headerResourceKey = "enchancement_progress_header_text";
            // Keys are optional: for {120, cancel, null, "key"} the title keeps its default and
            // only the header is overridden, and a two-element array keeps both defaults.
            if (windowParams.Length > 2 && windowParams[2] != null)
            {
                titleResourceKey = (string)windowParams[2];
            }
            if (windowParams.Length > 3 && windowParams[3] != null)
            {
                headerResourceKey = (string)windowParams[3];
            }
            _viewModel = new ViewModelWindowEnchancementProgressMainWindow(photosToProcess, titleResourceKey, headerResourceKey);


            //make dialog modal from main window
            Owner = UiManager.instance.GetWindow(UiWindowName.windowMain) as Window;
            DataContext = _viewModel;
            Activate();
            ShowDialog();
        }

        /// <summary>
        /// Replaces the shown count with the absolute number processed rather than adding to it.
        /// </summary>
        public void UpdateProgress(int progress)
        {
            // The work reports from its own thread, which may run before Show has created the
            // view model; that early progress is not shown.
            if (_viewModel != null)
                _viewModel.processedPhotosCount = progress;
        }

        public void ShowView(IView view, params object[] viewParams)
        {
        }

        /// <summary>
        /// Will hide the window immediately (no-long asynchronous operations).
        /// </summary>
        public new void Hide()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(Hide));
                return;
            }

            // Resetting the state means a window that was minimized when hidden reappears normal
            // on its next Show.
            WindowState = WindowState.Normal;
            _cancelAction = null;
            base.Hide();
        }
        #endregion
    }
}
