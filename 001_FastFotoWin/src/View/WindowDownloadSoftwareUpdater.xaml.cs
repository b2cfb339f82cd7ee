/*
 * Shows the software updater download dialog modally, with the scan window as its owner and a new
 * view model each time. Minimizing or restoring the dialog copies that state to the owner, so both
 * windows move together.
 */
using System;
using System.Windows;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.ViewModel;

namespace FastFotoWin.View
{
	[AttWindow(UiWindowName.windowDownloadSoftwareUpdater)]
	public partial class WindowDownloadSoftwareUpdater : Window, IWindow
	{
		public WindowDownloadSoftwareUpdater()
		{
			InitializeComponent();

			StateChanged += (sender, args) =>
			{
				if (WindowState == WindowState.Minimized)
				{
					Owner.WindowState = WindowState;
				}
				else if (WindowState == WindowState.Normal)
				{
					Owner.WindowState = WindowState;
				}
			};
		}
		#region IWindow Members
		public void Show(params object[] windowParams)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(new Action(() => { Show(windowParams); }));
				return;
			}

			DataContext = new ViewModelDownloadSoftwareUpdater();

			Owner = UiManager.instance.GetWindow(UiWindowName.windowScanAndMore) as Window;

			// ShowDialog blocks until the dialog closes, so the activation and restore below run
			// only after that.
			ShowDialog();

			Activate();
			if (WindowState == WindowState.Minimized)
				WindowState = WindowState.Normal;
		}
		
		public void ShowView(IView view, params object[] viewParams)
		{
			throw new NotSupportedException();
		}

		public void OnTryingClose()
		{
			Visibility = Visibility.Hidden;
		}

    void IWindow.Hide()
    {
      this.Hide();
    }
		#endregion
	}
}
