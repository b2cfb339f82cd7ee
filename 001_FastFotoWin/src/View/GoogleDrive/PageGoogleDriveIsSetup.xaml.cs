using System.Windows.Controls;
using FastFotoCore.Config;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.ViewModel.GoogleDrive;

namespace FastFotoWin.View.GoogleDrive
{
    /// <summary>
    /// Window explains to user what FastFoto currently set to copy and how to setup
    /// </summary>
    /// <seealso cref="System.Windows.Controls.Page" />
    /// <seealso cref="FastFotoCore.Ui.UiInterface.IView" />
    [AttView(UiViewName.viewGoogleDriveIsSetup)]
    public partial class PageGoogleDriveIsSetup : Page, IView
    {
        public PageGoogleDriveIsSetup()
        {
            this.InitializeComponent();
        }

        public void Show(params object[] parameters)
        {
            // A new view model is made on every Show, so the page shows the settings as they are
            // now.
            this.DataContext = new ViewModelGoogleDriveIsSetup();
        }
    }
}
