/*
 * Provides view models for pop-up notices shown in a WindowCustomNotification. The base class
 * supplies a close command that hides the window, plus an abstract title. The cloud-service branch
 * adds a message formatted with the photo count and an open command that starts the stored
 * location and then hides the window. The Dropbox and Google Drive subclasses choose the
 * localization keys and pass a folder path or a folder URL as that location.
 */
using System.Diagnostics;
using FastFotoCore.Localization;
using FastFotoWin.View.Core;
using FastFotoWin.ViewModel.Core;

namespace FastFotoWin.ViewModel
{
    /// <summary>
    /// A pop-up notice's texts and its close button.
    /// </summary>
    public abstract class ViewModelNotification : ViewModelBase
    {
        protected readonly WindowCustomNotification _window;

        protected ViewModelNotification(WindowCustomNotification window)
        {
            _window = window;
            // Hide is bound as a method group on the readonly field, so the command always targets
            // the window passed in here.
            buttonClose = new RelayCommand(_window.Hide);
        }

        public RelayCommand buttonClose { get; }

        public abstract string labelNotification { get; }
    }

    public class ViewModelNotificationCleanRollers : ViewModelNotification
    {
        public ViewModelNotificationCleanRollers(WindowCustomNotification window) : base(window)
        {
        }

        /// <summary>
        /// Only the title key is set here; this notice has no message or open command in this
        /// model.
        /// </summary>
        public override string labelNotification => LocalizationManager.GetLocalizedString("notification_clean_rollers");
    }

    /// <summary>
    /// Photos were copied or uploaded: the notice tells how many and opens where they went.
    /// </summary>
    public abstract class ViewModelNotificationCloudService : ViewModelNotification
    {
        private readonly int _copiedPhotosCount;
        private readonly string _location;

        protected ViewModelNotificationCloudService(WindowCustomNotification window, int copiedPhotosCount, string location) : base(window)
        {
            _copiedPhotosCount = copiedPhotosCount;
            _location = location;
            buttonOpen = new RelayCommand(OnClickOpen);
        }

        public RelayCommand buttonOpen { get; }

        protected abstract string messageKey { get; }

        /// <summary>
        /// The count fills the text's {0} placeholder; for example, 12 copied photos put 12 there.
        /// </summary>
        public string labelMessage => string.Format(LocalizationManager.GetLocalizedString(messageKey), _copiedPhotosCount);

        private void OnClickOpen()
        {
            // Process.Start passes the folder path or URL to the shell, which opens it in the
            // default file explorer or browser.
            Process.Start(_location);
            _window.Hide();
        }
    }

    public class ViewModelNotificationDropbox : ViewModelNotificationCloudService
    {
        public ViewModelNotificationDropbox(WindowCustomNotification window, int copiedPhotosCount, string pathDropboxFolder)
            : base(window, copiedPhotosCount, pathDropboxFolder)
        {
        }

        public override string labelNotification => LocalizationManager.GetLocalizedString("button_dropbox");

        protected override string messageKey => "notification_dropbox_copied";

        public string labelButtonOpen => LocalizationManager.GetLocalizedString("go_to_dropbox");
    }

    public class ViewModelNotificationGoogleDrive : ViewModelNotificationCloudService
    {
        public ViewModelNotificationGoogleDrive(WindowCustomNotification window, int copiedPhotosCount, string urlFastFotoFolder)
            : base(window, copiedPhotosCount, urlFastFotoFolder)
        {
        }

        public override string labelNotification => LocalizationManager.GetLocalizedString("button_googledrive");

        protected override string messageKey => "notification_google_drive_uploaded";

        public string labelButtonOpen => LocalizationManager.GetLocalizedString("go_to_google_drive");
    }
}
