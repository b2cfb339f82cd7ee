/*
 * Shows the Dropbox cannot-detect page, giving it a fresh parameterless view model as data context
 * on every Show.
 */
using System.Windows.Controls;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.ViewModel;

using FastFotoCore.Ui;
using FastFotoCore;
using FastFotoCore.PushButtonCore;

namespace FastFotoWin.View
{
    [AttView(UiViewName.viewDropboxCantDetect)]
    public partial class PageDropboxCantDetect : Page, IView
    {
        public PageDropboxCantDetect()
        {
            InitializeComponent();
        }

        public void Show(params object[] parameters)
        {
            // Any earlier view model is dropped, so no state carries between shows.
            DataContext = new ViewModelDropboxCantDetect();
        }
    }
}
