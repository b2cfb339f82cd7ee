/*
 * Show reads the number of photos scanned so far from its first parameter and binds a new view
 * model built from it, replacing any earlier one.
 */
using System.Windows.Controls;

using FastFotoWin.ViewModel;

using FastFotoCore;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;

namespace FastFotoWin.View
{
    /// <summary>
    /// 複合機スキャンモードにおいて、一回のスキャンを行った直後に表示される画面。
    /// 「さらにスキャンを続けますか?」を確認するViewです。それ以外のスキャン状態表示はしません。
    ///  複合機のスキャンはUI側でボタンを押さない限り行いません。
    /// </summary>
    [AttView(UiViewName.viewScanRepeat)]
    public partial class PageScanRepeat : Page, IView
    {
        private ViewModelScanRepeat _viewModel;

        public PageScanRepeat()
        {
            this.InitializeComponent();
        }

        public void Show(params object[] parameters)
        {
            // parameters[0] must be a boxed int; any other type makes the cast throw.
            int scannedPhotosCount = (int)parameters[0];
            _viewModel = new ViewModelScanRepeat(scannedPhotosCount);
            this.DataContext = _viewModel;
        }
    }
}
