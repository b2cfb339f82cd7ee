/*
 * Shows the Dropbox is-set-up page, giving it a fresh parameterless view model as data context on
 * every Show.
 */
using System.Windows.Controls;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.ViewModel;

using FastFotoCore.Ui;
using FastFotoCore;
using FastFotoCore.PushButtonCore;

namespace FastFotoWin.View
{
    [AttView(UiViewName.viewDropboxIsSetup)]
    public partial class PageDropboxIsSetup : Page, IView
    {
        public PageDropboxIsSetup()
        {
            InitializeComponent();
        }

        public void Show(params object[] parameters)
        {
            // Replacing the data context drops any earlier view model and its state.
            DataContext = new ViewModelDropboxIsSetup();
        }
    }
}
