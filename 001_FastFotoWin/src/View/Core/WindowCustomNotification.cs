using System;
using System.Windows;
using System.Windows.Threading;

namespace FastFotoWin.View.Core
{
    /// <summary>
    /// A pop-up notice in the corner above the tray. Show takes the notice's parameters, binds a
    /// fresh view model and, unless the notice waits for the user, hides it after a while.
    /// </summary>
    public abstract class WindowCustomNotification : Window
    {
        private static readonly TimeSpan _timeShown = TimeSpan.FromSeconds(10);
        private readonly DispatcherTimer _timerHide;

        public event Action eventOnHide = () => { };

        protected WindowCustomNotification()
        {
            WindowStyle = WindowStyle.ToolWindow;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            Topmost = true;
            _timerHide = new DispatcherTimer { Interval = _timeShown };
            _timerHide.Tick += (sender, args) => Hide();
            Closing += (sender, args) =>
            {
                args.Cancel = true;
                Hide();
            };
        }

        protected abstract object viewModel { get; }

        protected virtual bool shouldHideAutomatically => true;

        protected virtual void SaveParameters(object[] parameters)
        {
        }

        public void Show(params object[] parameters)
        {
            SaveParameters(parameters);
            DataContext = viewModel;
            base.Show();
            Left = SystemParameters.WorkArea.Right - ActualWidth;
            Top = SystemParameters.WorkArea.Bottom - ActualHeight;
            if (shouldHideAutomatically)
                _timerHide.Start();
        }

        public new void Hide()
        {
            _timerHide.Stop();
            base.Hide();
            eventOnHide();
        }
    }
}
