/*
 * Periodic notifier that offers Document Capture Pro. It shows a localized message when that
 * program is not installed and at least two weeks have passed since installation, and
 * NotifierPeriodic repeats it every ten weeks.
 */
using System;
using FastFotoCore.Config;
using FastFotoCore.Localization;
using FastFotoCore.PushButtonCore;

namespace FastFotoCore.Notifications.Notifiers
{
    public class NotifierDocumentCapture : NotifierPeriodic
    {
        #region Constructors 

        public NotifierDocumentCapture(INotificationProvider notificationProvider) : base(notificationProvider) { }

        #endregion


        #region Protected methods

        protected override string GetNotificationMessage()
        {
            return LocalizationManager.GetLocalizedString("notification_document_capture_pro");
        }

        protected override int GetPeriodLengthInWeeks()
        {
            // NotifierPeriodic turns this into 10 × 7 = 70 days between repeats.
            return 10;
        }

        protected override bool GetIsMainConditionSatisfied()
        {
            // This runs from the NotifierPeriodic constructor, before any constructor body of this
            // class, so it may rely only on constants and static state such as ConfigManager.
            bool isDocumentCaptureInstalled = InstallationUtility.IsProgramInstalled(PushButtonProgram.MivolixDocumentCapturePro);
            // 2 weeks × 7 days = 14 days after ConfigManager.installationTime; reaching or passing
            // that moment counts.
            bool timeForFirstNotificationReached = DateTime.Now.CompareTo(ConfigManager.installationTime.AddDays(_weeksCountBeforeFirstNotification * _daysInWeek)) >= 0;
            bool shouldShow = !isDocumentCaptureInstalled && timeForFirstNotificationReached;
            Log.Debug("notifications", "Is DocumentCapture Installed? {0}. Time now: {1}; date notification 'DocumentCapture' must be shown for the first time: {2}. ShouldShow = {3}.",
                isDocumentCaptureInstalled, DateTime.Now, ConfigManager.installationTime.AddDays(_weeksCountBeforeFirstNotification * _daysInWeek), shouldShow);

            return shouldShow;
        }

        #endregion


        #region Private members

        private const int _weeksCountBeforeFirstNotification = 2;

        #endregion
    }
}
