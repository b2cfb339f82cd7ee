/*
 * Keeps the copied-photo count and Dropbox folder path passed in as parameters and hands them to a
 * new view model each time one is requested.
 */
using FastFotoWin.View.Core;
using FastFotoWin.ViewModel;

namespace FastFotoWin.View
{
    public partial class WindowNotificationDropbox : WindowCustomNotification
    {
        private int _copiedPhotosCount;
        private string _pathDropboxFolder;

        public WindowNotificationDropbox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The fields are read when the property is read, so before SaveParameters runs they are
        /// still 0 and null.
        /// </summary>
        protected override object viewModel =>
            new ViewModelNotificationDropbox(this, _copiedPhotosCount, _pathDropboxFolder);

        /// <summary>
        /// Expects an int at index 0 and a string at index 1, and the casts throw if the types
        /// differ.
        /// </summary>
        protected override void SaveParameters(object[] parameters)
        {
            _copiedPhotosCount = (int)parameters[0];
            _pathDropboxFolder = (string)parameters[1];
        }
    }
}
