/*
 * Periodic notifier with a localized receipt-organizer message and a 15-week period. Its condition
 * always returns false, so TryNotify never shows it, although the daily timer still checks.
 */
using FastFotoCore.Config;
using FastFotoCore.Localization;

namespace FastFotoCore.Notifications.Notifiers
{
    public class NotifierReceiptOrganizer : NotifierPeriodic
    {
        #region Constructors 

        public NotifierReceiptOrganizer(INotificationProvider notificationProvider) : base(notificationProvider) { }

        #endregion


        #region Protected methods

        protected override string GetNotificationMessage()
        {
            return LocalizationManager.GetLocalizedString("notification_receipt_organizer");
        }

        protected override int GetPeriodLengthInWeeks()
        {
            return 15;
        }

        protected override bool GetIsMainConditionSatisfied()
        {
            // Because this is false, no last-shown time is ever stored for this type.
            return false;
        }

        #endregion


        #region Private members

        private const int _weeksCountBeforeFirstNotification = 4;

        #endregion
    }
}
