using System.Windows.Controls;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.ViewModel.GoogleDrive;

namespace FastFotoWin.View.GoogleDrive
{
    /// <summary>
    /// Interaction logic for PageGoogleDriveWhatPhotoCopy.xaml
    /// </summary>
    [AttView(UiViewName.viewGoogleDriveWhatPhotoCopy)]
    public partial class PageGoogleDriveWhatPhotoCopy : Page, IView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PageGoogleDriveWhatPhotoCopy"/> class.
        /// </summary>
        public PageGoogleDriveWhatPhotoCopy()
        {
            this.InitializeComponent();
        }

        public void Show(params object[] parameters)
        {
            // The full parameter array goes to the view model unchecked, so its meaning is set by
            // ViewModelWhatPhotoCopy.
            this.DataContext = new ViewModelWhatPhotoCopy(parameters);
        }
    }
}
