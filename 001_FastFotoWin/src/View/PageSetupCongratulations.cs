/*
 * Binds a new congratulations view model each time the page is shown; Show ignores any parameters
 * passed to it.
 */
using System.Windows.Controls;

using FastFotoWin.ViewModel;

using FastFotoCore.Ui.UiInterface;
using FastFotoCore.Ui;

namespace FastFotoWin.View
{
    /// <summary>
    /// Interaction logic for PageSetupCongratulations.xaml
    /// </summary>
    [AttView(UiViewName.viewSetupCongratulations)]
    public partial class PageSetupCongratulations : Page, IView
    {
        public PageSetupCongratulations()
        {
            this.InitializeComponent();
        }

        public void Show(params object[] parameters)
        {
            // A fresh view model on each Show means no state carries over from an earlier display.
            this.DataContext = new ViewModelSetupCongratulations();
        }
    }
}
