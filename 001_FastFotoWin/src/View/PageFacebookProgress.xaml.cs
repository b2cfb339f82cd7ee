/*
 * Shows the Facebook upload progress page, with a new view model built on each Show from the share
 * model passed in.
 */
using System.Windows.Controls;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.ViewModel;

namespace FastFotoWin.View
{
    [AttView(UiViewName.viewFacebookProgress)]
    public partial class PageFacebookProgressBar : Page, IView
    {
        public PageFacebookProgressBar()
        {
            InitializeComponent();
        }

        public void Show(params object[] parameters)
        {
            // A missing first argument or one of another type throws here.
            DataContext = new ViewModelFacebookProgress(
                (Model.FacebookShareModel)parameters[0]);
        }
    }
}
