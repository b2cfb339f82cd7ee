/*
 * Shows the scanner-detection setup page, passing one flag from Show into a new view model that
 * becomes its DataContext.
 */
using System.Windows.Controls;

using FastFotoCore;
using FastFotoCore.Ui.UiInterface;
using FastFotoCore.Ui;

using FastFotoWin.ViewModel;

namespace FastFotoWin.View
{
    /// <summary>
    /// Interaction logic for PageSetupDetectScanner.xaml
    /// </summary>

    [AttView(UiViewName.viewSetupDetectScanner)]
    public partial class PageSetupDetectScanner : Page, IView
    {
        public PageSetupDetectScanner()
        {
            this.InitializeComponent();
        }

        public void Show(params object[] parameters)
        {
            // parameters[0] must be a boxed bool; it is handed unchanged to the view model as
            // startScanAfterDetect.
            bool startScanAfterDetect = (bool)parameters[0];
            this.DataContext = new FastFotoWin.ViewModel.ViewModelSetupDetectScanner(startScanAfterDetect);
        }
    }
}
