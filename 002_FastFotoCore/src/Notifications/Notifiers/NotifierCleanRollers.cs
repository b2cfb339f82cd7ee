/*
 * Watches the shared scanned-photo counter in ConfigManager. Once the counter reaches 500, it
 * resets it to zero and asks the provider for its dedicated clean-rollers notification instead of
 * a titled text message.
 */
using System.Timers;
using FastFotoCore.Config;

namespace FastFotoCore.Notifications.Notifiers
{
    public class NotifierCleanRollers : NotifierBase
    {
        #region Constructors 

        public NotifierCleanRollers(INotificationProvider notificationProvider) : base(notificationProvider)
        {
            // Polls every 10,000 ms (10 seconds). The timer is held only in a local variable, so
            // the notifier keeps no reference to it.
            Timer timer = new Timer(10000);
            timer.Elapsed += TimerOnElapsed;
            timer.Start();
        }

        #endregion


        #region Private members

        private const int _dangerousScannedPhotosCount = 500;

        #endregion


        #region Protected methods

        protected override void Notify()
        {
            _notificationProvider.ShowNotificationCleanRollers();
        }

        #endregion


        #region Private methods

        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            if(ConfigManager.scannedPhotosCount >= _dangerousScannedPhotosCount)
            {
                // The counter is reset before Notify, so the next reminder needs another 500
                // scans; for example, 503 becomes 0 and the notification shows once.
                ConfigManager.scannedPhotosCount = 0;
                Notify();
            }
        }

        #endregion
    }
}
