/*
 * Registers this page as the Google Drive upload-photos view; each Show gives it a new upload view
 * model built from a boolean passed first.
 */
using System.Windows.Controls;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.ViewModel.GoogleDrive;

namespace FastFotoWin.View.GoogleDrive
{
    /// <summary>
    /// Interaction logic for PageGoogleDriveUploadPhotos.xaml
    /// </summary>
    [AttView(UiViewName.viewGoogleDriveUploadPhotos)]
    public partial class PageGoogleDriveUploadPhotos : Page, IView
    {
        public PageGoogleDriveUploadPhotos()
        {
            this.InitializeComponent();
        }

        public void Show(params object[] parameters)
        {
            // The first parameter must exist and be a bool, or the indexing or the unboxing cast
            // throws.
            this.DataContext = new ViewModelUploadPhotos((bool)parameters[0]);
        }
    }
}
