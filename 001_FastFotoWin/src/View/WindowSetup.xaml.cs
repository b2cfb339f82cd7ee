using System.Windows;
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using FastFotoWin.View.Core;

namespace FastFotoWin.View
{
    /// <summary>
    /// Windows setup (i.e. configuration) used first start of the app
    /// Incapsulates localization of the first start
    /// </summary>
    [AttWindow(UiWindowName.windowSetup)]
    public partial class WindowSetup : WindowWithPages
    {
        public WindowSetup()
        {
            this.InitializeComponent();

            this.Title = LocalizationManager.GetLocalizedString("header_window_setup");
        }

        /// <summary>
        /// Called prepared to closing (close button clicked) on inherited classes
        /// </summary>
        protected override void DoOnTryingClose()
        {
            // if user finished setup
            var cancelWindow = UiManager.instance.GetWindow(UiWindowName.windowCancel) as WindowDialogCancel;
            // The cancel dialog is offered only while setup is unfinished, meaning the
            // congratulations page is not shown, and only if that dialog exists and is not closed.
            if (!UiManager.instance.GetIsViewShownOnWindow(UiViewName.viewSetupCongratulations, UiWindowName.windowSetup) && cancelWindow != null && !cancelWindow.isClosed)
            {
                UiManager.instance.ShowWindow(UiWindowName.windowCancel, DialogCancelType.CancelSetup);
            }
            else
            {
                // If setup is unfinished and no usable cancel dialog exists, the window stays open
                // and nothing happens.
                if (UiManager.instance.GetIsViewShownOnWindow(UiViewName.viewSetupCongratulations, UiWindowName.windowSetup))
                {
                    this.Hide();
                    // After a finished setup the main window opens, unless the scan window is
                    // already open.
                    if (!UiManager.instance.GetIsWindowOpen(UiWindowName.windowScan))
                    {
                        UiManager.instance.ShowWindow(UiWindowName.windowMain);
                    }
                }
            }
        }
    }
}
