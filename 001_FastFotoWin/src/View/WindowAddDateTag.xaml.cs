/*
 * Shows the add-date-tag dialog modally over the main window and ties its lifetime to a
 * ViewModelAddDateTag. Show builds a fresh view model from the caller's parameters each time,
 * OnTryingClose asks it to cancel processing, and Hide releases its resources and detaches it
 * before hiding.
 */
using System;
using System.Windows;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.ViewModel;

namespace FastFotoWin.View
{
    /// <summary>
    ///     Interaction logic for WindowAddDateTag.xaml
    /// </summary>
    [AttWindow(UiWindowName.windowAddDateTag)]
    public partial class WindowAddDateTag : Window, IWindow
    {
        public WindowAddDateTag()
        {
            InitializeComponent();
        }

        public void Show(params object[] windowParams)
        {
            // Dispatcher.Invoke is synchronous, so a background caller stays blocked until the
            // re-entered Show returns, which is only after the dialog closes.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    Show(windowParams);
                }));
                return;
            }
            DataContext = new ViewModelAddDateTag(this, windowParams);

            // Make dialog modal from main window.
            Owner = UiManager.instance.GetWindow(UiWindowName.windowMain) as Window;
            ShowDialog();
        }

        public void ShowView(IView view, params object[] viewParams)
        {
        }

        public void OnTryingClose()
        {
            var model = (ViewModelAddDateTag) DataContext;
            model?.CancelProcessing();
        }

        public new void Hide()
        {

            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(Hide));
                return;
            }

            var model = DataContext as ViewModelAddDateTag;
            if (model != null)
            {
                model.ReleaseResources();
                // Clearing DataContext makes a later OnTryingClose or Hide find no model, so
                // resources are not released twice.
                DataContext = null;
            }

            base.Hide();
        }
    }
}
