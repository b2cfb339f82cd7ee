/*
 * Shows the Dropbox choose-photos-to-copy page; each Show passes its whole argument array to a new
 * view model set as data context.
 */
using System.Windows.Controls;
using FastFotoCore.Config;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.ViewModel;

using FastFotoCore.Ui;
using FastFotoCore;
using FastFotoCore.PushButtonCore;

namespace FastFotoWin.View
{
    [AttView(UiViewName.viewDropboxWhatFotoCopy)]
    public partial class PageDropboxWhatFotoCopy : Page, IView
    {
        public PageDropboxWhatFotoCopy()
        {
            InitializeComponent();
        }

        public void Show(params object[] parameters)
        {
            // The arguments are not checked here, so the view model decides what they must hold.
            DataContext = new ViewModelDropboxWhatFotoCopy(parameters);
        }
    }
}
