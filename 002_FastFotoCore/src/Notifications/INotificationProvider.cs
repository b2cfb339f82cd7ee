namespace FastFotoCore.Notifications
{
    /// <summary>
    /// Интерфейс, для приложения нотификаций
    /// определяет поведение провайдера нотификаций
    /// </summary>
    public interface INotificationProvider
    {

        void ShowNotification(string title, string message);
        /// <summary>
        /// The cloud variants take a copied-photo count and a folder location rather than
        /// ready-made message text.
        /// </summary>
        void ShowNotificationDropbox(int copiedPhotosCount, string pathDropboxFolder);
        void ShowNotificationGoogleDrive(int copiedPhotosCount, string urlFastFotoFolder);
        void ShowNotificationCleanRollers();
    }
}
