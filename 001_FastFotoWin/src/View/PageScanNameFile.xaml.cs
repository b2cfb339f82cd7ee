/*
 * A page view that, each time it is shown, disposes its existing view model and binds a new one
 * built around the page.
 */
using System.Windows.Controls;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.ViewModel;

namespace FastFotoWin.View
{
	[AttView(UiViewName.viewScanNameFile)]
	public partial class PageScanNameFile : Page, IView
	{
		public PageScanNameFile()
		{
			InitializeComponent();
		}

		public void Show(params object[] parameters)
		{
			if (DataContext != null)
				(DataContext as ViewModelScanNameFile).Dispose();
			DataContext = new ViewModelScanNameFile(this);
		}
	}
}
