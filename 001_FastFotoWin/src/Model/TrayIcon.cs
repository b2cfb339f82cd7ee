/*
 * Owns the app's single tray icon as static state. The static constructor builds the icon, its
 * context menu and its click handling; the rest of the program calls Show, Hide and
 * ShowNotification and reacts through the four static events. Left clicks are held back by a 600
 * ms WinForms timer so that a double-click can cancel the pending single click.
 */
using System;

using System.Drawing;
using System.Windows;
using System.Windows.Forms;

using Timer = System.Windows.Forms.Timer;

using FastFotoCore.Ui;
using FastFotoCore.Notifications;

namespace FastFotoWin.Model
{
    static class TrayIcon
    {
        public static event Action eventOnClickExit;
        public static event Action eventOnClickStart;
        public static event Action eventOnClick;
        public static event Action eventOnDoubleClick;

        static Timer _timerOnClick;
        static NotifyIcon _trayNotifyIcon;

        static int _notificationTimeout = 1000;

        static TrayIcon()
        {
            // Each event starts with an empty handler so it can be raised without a null check.
            eventOnClickExit = () => { };
            eventOnClickStart = () => { };
            eventOnClick = () => { };
            eventOnDoubleClick = () => { };

            // This is the left-click delay: a second click that turns into a double-click stops
            // this timer before it ticks.
            _timerOnClick = new Timer() { Interval = 600 };

            _trayNotifyIcon = new NotifyIcon()
            {
                Visible = false,
                Text = "FastFoto",
                Icon = GetIcon(),
                BalloonTipIcon = ToolTipIcon.Info,
                ContextMenu = CreateContextMenu()
            };

            _trayNotifyIcon.MouseClick += TrayNotifyIconOnMouseClick;
            _trayNotifyIcon.MouseDoubleClick += TrayNotifyIconOnMouseDoubleClick;

            _timerOnClick.Tick += (sender, args) =>
            {
                eventOnClick();
                // Stopping the timer here makes one left click raise eventOnClick once.
                _timerOnClick.Stop();
            };

            System.Windows.Application.Current.Exit += (sender, args) =>
            {
                // Disposing the icon on application exit removes it from the tray.
                _trayNotifyIcon.Dispose();
            };
        }

        public static void Show()
        {
            _trayNotifyIcon.Visible = true;
            // Each call also passes a new NotificationProviderWin to NotifierFactory.TryInit.
            NotifierFactory.TryInit(new NotificationProviderWin());
        }

        public static void Hide()
        {
            _trayNotifyIcon.Visible = false;
        }

        public static void ShowNotification(string title, string message)
        {
            // Title and text are overwritten on every call, so the balloon shows the most recent
            // notification.
            _trayNotifyIcon.BalloonTipTitle = title;
            _trayNotifyIcon.BalloonTipText = message;
            _trayNotifyIcon.ShowBalloonTip(_notificationTimeout);
        }

        static void OnClickStart(object sender, EventArgs e)
        {
            eventOnClickStart();
        }

        static void OnClickExit(object sender, EventArgs e)
        {
            // The icon is disposed before eventOnClickExit is raised, so it is gone even if the
            // handlers end the app.
            _trayNotifyIcon?.Dispose();
            eventOnClickExit();
        }

        static void TrayNotifyIconOnMouseClick(object sender, MouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs.Button == MouseButtons.Left)
            {
                _timerOnClick.Start();
            }
            else if (mouseEventArgs.Button == MouseButtons.Right)
            {
                // A right click raises eventOnClick at once, with no delay, because it can never
                // be part of a left double-click.
                eventOnClick();
            }
        }

        static void TrayNotifyIconOnMouseDoubleClick(object sender, MouseEventArgs mouseEventArgs)
        {
            if (mouseEventArgs.Button == MouseButtons.Left)
            {
                _timerOnClick.Stop();
                eventOnDoubleClick();
            }
        }

        static ContextMenu CreateContextMenu()
        {
            var menuItemStart = new MenuItem()
            {
                Index = 0,
                Text = "Start Scan"
            };
            menuItemStart.Click += OnClickStart;

            var menuItemExit = new MenuItem()
            {
                Index = 1,
                Text = "Exit"
            };
            menuItemExit.Click += OnClickExit;

            // The "-" entry adds a separator between the two items.
            return new ContextMenu
            {
                MenuItems = { menuItemStart, "-", menuItemExit }
            };
        }

		static Icon GetIcon()
		{
			// Loads the icon from a WPF pack resource in the application assembly.
			var streamResourceInfo = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,/Resources/systemtray_ico.ico"));
			return new Icon(streamResourceInfo.Stream);
		}
	}
}
