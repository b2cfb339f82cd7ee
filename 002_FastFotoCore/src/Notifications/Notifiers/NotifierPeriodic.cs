/*
 * Shows a notification at most once per period. TryNotify runs at construction and then every 24
 * hours, asks the subclass whether its condition holds, and compares now with the last-shown time
 * stored in ConfigManager under a per-type key. A notification never shown before appears as soon
 * as the condition holds; after that, the period in weeks × 7 days must pass. The time is stored
 * only after Notify runs.
 */
using System;
using System.Timers;
using FastFotoCore.Config;

namespace FastFotoCore.Notifications.Notifiers
{
    public abstract class NotifierPeriodic : NotifierBase
    {
        #region Protected members 

        protected const int _daysInWeek = 7;
        protected abstract bool GetIsMainConditionSatisfied();
        protected abstract int GetPeriodLengthInWeeks();

        #endregion


        #region Constructors 

        protected NotifierPeriodic(INotificationProvider notificationProvider) : base(notificationProvider)
        {
            // Runs before the timer starts and before any derived constructor body, so the
            // subclass overrides are called on a partly built object.
            TryNotify();
            _timer = new Timer(_millisecondsInDay);
            _timer.Elapsed += OnTimerElapsed;
            _timer.Start();
        }

        #endregion


        #region Private members

        private Timer _timer;

        /// <summary>
        /// 24 × 60 × 60 × 1000 = 86,400,000 ms, one day.
        /// </summary>
        private const double _millisecondsInDay = 24 * 60 * 60 * 1000;
        private const string _keyLastTime = "last_time_";

        private string configKeyLastTimeShown
        {
            get
            {
                // Concatenation uses the runtime type's full name, so each subclass keeps its own
                // timestamp.
                return _keyLastTime + GetType();
            }
        }

        #endregion


        #region Private methods 
        
        private void TryNotify()
        {
            DateTime? lastTimeNotificationWasShown = ConfigManager.GetLastTimeNotificationWasShown(configKeyLastTimeShown);

            if (GetIsMainConditionSatisfied())
            {
                // Null means the notification was never shown, so it is shown at once.
                bool shouldShow = lastTimeNotificationWasShown == null;
                string logMessage = shouldShow ? "Notification will be shown for the first time." : string.Empty;

                if (!shouldShow)
                {
                    // For example, last shown on the 1st with a 10-week period makes it due 70
                    // days later; it then appears on the first daily check at or after that time.
                    DateTime timeNotificationShouldBeShown = lastTimeNotificationWasShown.Value.AddDays(GetPeriodLengthInWeeks() * _daysInWeek);
                    logMessage += string.Format("Time notification should be shown at: {0}; now: {1}. ", timeNotificationShouldBeShown, DateTime.Now);
                    shouldShow = DateTime.Now.CompareTo(timeNotificationShouldBeShown) >= 0;
                    logMessage += string.Format("Should notify? {0}", (shouldShow ? "Yes." : "No."));
                }

                Log.Debug("notifications", logMessage);

                if (shouldShow)
                {
                    Notify();
                    ConfigManager.SetLastTimeNotificationWasShown(DateTime.Now, configKeyLastTimeShown);
                }
            }
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            TryNotify();
        }

        #endregion
    }
}
