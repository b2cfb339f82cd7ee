/*
 * Shows the Dropbox copy-photo page; each Show hands its whole argument array to a new view model
 * that becomes the data context.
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
    [AttView(UiViewName.viewDropboxCopyFoto)]
    public partial class PageDropboxCopyPreviouslyFoto : Page, IView
    {
        public PageDropboxCopyPreviouslyFoto()
        {
            InitializeComponent();
        }

        public void Show(params object[] parameters)
        {
            // The arguments pass through unchecked, so their meaning and count are up to the view
            // model.
            DataContext = new ViewModelDropboxCopyFoto(parameters);
        }
   }
}
