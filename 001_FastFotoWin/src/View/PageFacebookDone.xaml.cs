/*
 * Shows the Facebook share-finished page, with a view model built from the share model passed to
 * Show.
 */
using System.Windows.Controls;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.ViewModel;

namespace FastFotoWin.View
{
    [AttView(UiViewName.viewFacebookDone)]
    public partial class PageFacebookDone : Page, IView
    {
        public PageFacebookDone()
        {
            InitializeComponent();
        }

        public void Show(params object[] parameters)
        {
            // The first argument must be a FacebookShareModel; any other type makes this cast
            // throw.
            DataContext = new ViewModelFacebookDone(
                (Model.FacebookShareModel)parameters[0]);
        }
    }
}
