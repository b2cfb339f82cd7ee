/*
 * Notification window for Google Drive copy results. SaveParameters stores a copied-photo count
 * and a folder URL. The viewModel getter then passes them, with the window itself, into a new view
 * model on each read.
 */
using FastFotoWin.ViewModel;
using System.Windows;
using System.Windows.Controls;
using FastFotoWin.View.Core;

namespace FastFotoWin.View
{
    /// <summary>
    /// Interaction logic for WindowNotificationGoogleDrive.xaml
    /// </summary>
    public partial class WindowNotificationGoogleDrive : WindowCustomNotification
    {
        private int _copiedPhotosCount;
        private string _urlFastFotoFolder;

        public WindowNotificationGoogleDrive()
        {
            InitializeComponent();
        }

        protected override object viewModel
        {
            get { return new ViewModelNotificationGoogleDrive(this, _copiedPhotosCount, _urlFastFotoFolder); }
        }

        /// <summary>
        /// Expects parameters[0] to be an int and parameters[1] a string. A wrong type or fewer
        /// than two items throws here.
        /// </summary>
        protected override void SaveParameters(object[] parameters)
        {
            _copiedPhotosCount = (int) parameters[0];
            _urlFastFotoFolder = (string)parameters[1];
        }
    }
}
