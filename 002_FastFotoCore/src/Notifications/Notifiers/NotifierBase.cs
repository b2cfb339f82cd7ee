/*
 * Base for notifiers. It holds the provider, and its default Notify shows a notification titled
 * "FastFoto" with the text from GetNotificationMessage, which subclasses override. A subclass can
 * also replace Notify outright, as the clean-rollers notifier does.
 */
namespace FastFotoCore.Notifications.Notifiers
{
    public abstract class NotifierBase
    {
        #region Protected members

        protected INotificationProvider _notificationProvider;

        #endregion


        #region Private members

        private string _title = "FastFoto";

        #endregion


        #region Constructors 

        protected NotifierBase(INotificationProvider notificationProvider)
        {
            _notificationProvider = notificationProvider;
        }

        #endregion


        #region Protected methods

        protected virtual void Notify()
        {
            _notificationProvider.ShowNotification(_title, GetNotificationMessage());
        }

        protected virtual string GetNotificationMessage()
        {
            // Unless a subclass overrides this, the default Notify shows the title with empty
            // text.
            return string.Empty;
        }

        #endregion
    }
}
