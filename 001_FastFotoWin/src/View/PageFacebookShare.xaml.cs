/*
 * Shows the Facebook share page, with a view model built from a list passed to Show and a
 * reference back to this page.
 */
using System.Collections;
using System.Windows.Controls;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.ViewModel;

namespace FastFotoWin.View
{
    [AttView(UiViewName.viewFacebookShare)]
    public partial class PageFacebookShare : Page, IView
    {
        public PageFacebookShare()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Before replacing it, the previous view model gets OnReopen; on the first Show the data
        /// context is not that type, so nothing is called.
        /// </summary>
        public void Show(params object[] parameters)
        {
            (DataContext as ViewModelFacebookShare)?.OnReopen();

            DataContext = new ViewModelFacebookShare(
                (IList)parameters[0],
                this);
        }
    }
}
