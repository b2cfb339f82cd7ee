/*
 * Shows user notifications through two separate queues. Plain title/message notifications go to
 * the tray balloon through TrayIcon and are spaced at least 15 seconds apart. The first is shown
 * at once and starts a timer; later ones wait in a list, and each timer tick shows one until a
 * tick finds the list empty and stops the timer. Custom notifications are window objects shown one
 * at a time. Each public entry point first moves to the WPF dispatcher thread, and the next queued
 * window appears when the current one raises eventOnHide.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Timers;
using FastFotoCore;
using FastFotoCore.Notifications;
using FastFotoWin.View;
using FastFotoWin.View.Core;

namespace FastFotoWin.Model
{
    public class NotificationProviderWin : INotificationProvider
    {
        /// <summary>
        /// There is one reusable window per custom notification kind, created once in the
        /// constructor, so the same instance can sit in the custom queue several times.
        /// </summary>
        private WindowNotificationDropbox _notificationDropbox;
        private WindowNotificationGoogleDrive _notificationGoogleDrive;
        private WindowNotificationCleanRollers _notificationCleanRollers;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the plain queue
        /// is locked. Its Enabled state also serves as the flag that a balloon was shown within the
        /// last interval.
        /// </summary>
        private Timer _timerDelayingNotifications;
        private const double _delayBetweenNotifications = 15 * 1000;    // In ms

        // Using to send only one notification at once
        private List<KeyValuePair<string, string>> _queueNotifications = new List<KeyValuePair<string, string>>();  // {title, message}

        // Custom Notifications queue
        private List<KeyValuePair<WindowCustomNotification, object[]>> _queueCustomNotifications = new List<KeyValuePair<WindowCustomNotification, object[]>>();

        public NotificationProviderWin()
        {
            _notificationDropbox = new WindowNotificationDropbox();
            _notificationGoogleDrive = new WindowNotificationGoogleDrive();
            _notificationCleanRollers = new WindowNotificationCleanRollers();

            _timerDelayingNotifications = new Timer(_delayBetweenNotifications);
            _timerDelayingNotifications.Elapsed += TimerDelayingNotificationsOnElapsed;
        }

        // === Notification ===

        public void ShowNotification(string title, string message)
        {
            // Locked, as the timer's tick takes from the queue on a pool thread.
            lock (_queueNotifications)
            {
                // Example: three quick calls show the first at once and queue the other two. Those
                // appear at 15 s and 30 s, and the tick at 45 s finds the list empty and stops the
                // timer.
                if (_timerDelayingNotifications.Enabled)
                {
                    Log.Debug("notifications", "Adding to queue notification with title: \"{0}\"; message: \"{1}\"", title, message);
                    _queueNotifications.Add(new KeyValuePair<string, string>(title, message));
                }
                else
                {
                    Log.Debug("notifications", "Showing notification with title: \"{0}\"; message: \"{1}\"", title, message);

                    TrayIcon.ShowNotification(title, message);
                    _timerDelayingNotifications.Start();
                }
            }
        }

        public void ShowNotificationDropbox(int copiedPhotosCount, string pathDropboxFolder)
        {
            // Check thread
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                // Invoke blocks until the re-entered call has run on the UI thread, and the return
                // keeps the body from running a second time here.
                System.Windows.Application.Current.Dispatcher.Invoke(() => ShowNotificationDropbox(copiedPhotosCount, pathDropboxFolder));
                return;
            }

            Log.Debug("notifications", "Queueing notification Dropbox");

            QueueCustomNotification(_notificationDropbox, copiedPhotosCount, pathDropboxFolder);
        }

        public void ShowNotificationGoogleDrive(int copiedPhotosCount, string urlFastFotoFolder)
        {
            // Check thread
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => ShowNotificationGoogleDrive(copiedPhotosCount, urlFastFotoFolder));
                return;
            }

            Log.Debug("notifications", "Queueing notification GoogleDrive");

            QueueCustomNotification(_notificationGoogleDrive, copiedPhotosCount, urlFastFotoFolder);
        }
        public void ShowNotificationCleanRollers()
        {
            // Check thread
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(ShowNotificationCleanRollers);
                return;
            }

            Log.Debug("notifications", "Queueing notification Clean Rollers");

            QueueCustomNotification(_notificationCleanRollers);
        }

        private void QueueCustomNotification(WindowCustomNotification customNotification, params object[] parameters)
        {
	        // The head of the list is the window on screen. A count of 1 after adding means
	        // nothing else was showing; otherwise this entry waits for OnCustomNotificationHide.
	        _queueCustomNotifications.Add(new KeyValuePair<WindowCustomNotification, object[]>(customNotification, parameters));
	        if (_queueCustomNotifications.Count == 1)
	        {
		        customNotification.Show(parameters);
		        customNotification.eventOnHide += OnCustomNotificationHide;
	        }
        }

        void OnCustomNotificationHide()
        {
	        // The handler is detached before the head is removed because the same window instance
	        // may be queued again. If it stayed attached, one hide would run this method twice and
	        // drop two entries.
	        _queueCustomNotifications[0].Key.eventOnHide -= OnCustomNotificationHide;
	        _queueCustomNotifications.RemoveAt(0);

	        if (_queueCustomNotifications.Any())
	        {
				// The next entry is shown with its stored parameters and gets the hide handler, so
				// the chain continues until the list is empty.
				_queueCustomNotifications[0].Key.Show(_queueCustomNotifications[0].Value);
				_queueCustomNotifications[0].Key.eventOnHide += OnCustomNotificationHide;
	        }
        }

        // === TIMER ===

        private void TimerDelayingNotificationsOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            lock (_queueNotifications)
            {
                // Displaying the next notification
                if (_queueNotifications.Count > 0)
                {
                    Log.Debug("notifications", "Showing notification with title: \"{0}\"; message: \"{1}\"", _queueNotifications[0].Key, _queueNotifications[0].Value);

                    TrayIcon.ShowNotification(_queueNotifications[0].Key, _queueNotifications[0].Value);
                    // Only one queued notification is shown per tick. The timer keeps running, so
                    // the next one waits another full interval.
                    _queueNotifications.RemoveAt(0);
                }
                else
                {
                    Log.Debug("notifications", "There is no more notifications in queue.");
                    _timerDelayingNotifications.Stop();
                }
            }
        }
    }
}
