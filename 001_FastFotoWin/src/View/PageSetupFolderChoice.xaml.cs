/*
 * Logs when the folder-choice setup page is shown and binds a new view model that is given the
 * page itself.
 */
using System.Windows.Controls;
using System.Windows;

using FastFotoCore;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;

using FastFotoWin.ViewModel;

namespace FastFotoWin.View
{
    /// <summary>
    /// Interaction logic for PageSetupFolderChoice.xaml
    /// </summary>
    [AttView(UiViewName.viewSetupFolderChoice)]
    public partial class PageSetupFolderChoice : Page, IView
    {
        public PageSetupFolderChoice()
        {
            this.InitializeComponent();
        }

        public void Show(params object[] parameters)
        {
            Log.Debug("configuration", "Show PageSetupFolderChoice ");

            // Passing this hands the view model a reference to the page, and each Show replaces
            // the earlier view model.
            this.DataContext = new ViewModelSetupFolderChoice(this);

        }
    }
}
