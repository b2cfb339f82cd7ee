/*
 * Creates one instance of each of the three listed notifier types by reflection and hands each the
 * same notification provider. The notifiers start their own timers when they are built, so the
 * factory keeps no reference to them. Once the flag is set, later calls do nothing.
 */
using System;

namespace FastFotoCore.Notifications
{
    public static class NotifierFactory
    {
        private static bool _isInitialized = false;
        private static Type[] _notifiersTypes = { typeof(Notifiers.NotifierCleanRollers), typeof(Notifiers.NotifierReceiptOrganizer), typeof(Notifiers.NotifierDocumentCapture) }; 

        public static void TryInit(INotificationProvider notificationProvider)
        {
            if (!_isInitialized)
            {
                foreach (Type type in _notifiersTypes)
                {
                    // Activator picks the public constructor that takes one argument matching the
                    // provider, so each listed type must have such a constructor.
                    Activator.CreateInstance(type, notificationProvider);
                }
                _isInitialized = true;
            }
        }
    }
}
