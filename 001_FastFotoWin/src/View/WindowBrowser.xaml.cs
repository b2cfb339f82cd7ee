/*
 * Hosts an embedded web browser for sign-in and permission pages. Show picks a view model from the
 * page name in its first parameter, clears the browser session and a Facebook cookie, then passes
 * itself to that view model, which navigates through ShowUrl. The browser is hidden during each
 * navigation and shown again by the Navigated handler. Calls from other threads are re-dispatched
 * to the UI thread, and Hide runs the optional close callback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using FastFotoCore.Ui;
using FastFotoCore.Ui.UiInterface;
using FastFotoWin.ViewModel.Browser;

namespace FastFotoWin.View
{
	[AttWindow(UiWindowName.windowBrowser)]
	public partial class WindowBrowser : Window, IWindow
	{
		/// <summary>
		/// Current view model; each Show disposes it and creates a replacement.
		/// </summary>
		private ViewModelBrowserBase _viewModelBrowser = null;

		//See link for more constants
		//http://msdn.microsoft.com/en-us/library/windows/desktop/aa385328(v=vs.85).aspx
		private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

		//Program Interface
		[DllImport("wininet.dll", SetLastError = true)]
		private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int lpdwBufferLength);

		/// <summary>
		/// Maps the page name given to Show to a view model factory; a name not listed here makes
		/// the indexer in Show throw KeyNotFoundException.
		/// </summary>
		private Dictionary<string,Func<ViewModelBrowserBase> > _dictModelBrowserCreators = new Dictionary<string, Func<ViewModelBrowserBase> >()
		{
			{ BrowserPageName.googleLogin, () => new ViewModelGoogleLogin() },
			{ BrowserPageName.googleDrivePermissions, () => new ViewModelGoogleDrivePermissions() },
			{ BrowserPageName.facebookLogin, () => new ViewModelFacebookLogin() }
		};

		public string mainFrameTitle
		{
			get
			{
				// Reads the title by evaluating script inside the loaded page, so it depends on a
				// document being present in the browser.
				return (string)webBrowser.InvokeScript("eval", new object[] { "document.title.toString()" });
			}
		}

		public void ShowUrl( string url)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke( new Action( () => { ShowUrl(url); }) );
				return;
			}

			// Kept hidden until SetVisible runs on the Navigated event, so the page appears only
			// once navigation completes.
			webBrowser.Visibility = Visibility.Hidden;
			webBrowser.Navigate(url);
		}

		public void ShowUrl( Uri uri)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke( new Action( () => { ShowUrl(uri); }) );
				return;
			}

			webBrowser.Visibility = Visibility.Hidden;
			webBrowser.Navigate(uri);
		}

		private Action _onClosedEvent = () => { };

		#region IWindow Members
		public WindowBrowser()
		{
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			InitializeComponent();
		}

		public void Show(params object[] windowParams)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(new Action(() => { Show(windowParams); }));
				return;
			}

			base.Show();
			Activate();
			
			webBrowser.Navigated += SetVisible;
			
			// Ends the WinINet browser session with a null handle, dropping session cookies left
			// by earlier sign-ins.
			InternetSetOption(IntPtr.Zero, WindowBrowser.INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
			//Destroy the cookies so that facebook could login again and get the permission
			// https://stackoverflow.com/questions/25326542/browser-log-out-on-tools-program-close
			string COOKIE_FORMAT = "c_user=; expires={0:R}; path=/; domain=.facebook.com";
			// An expiry one day in the past makes the empty c_user cookie for .facebook.com expire
			// at once.
			string cookie = string.Format(COOKIE_FORMAT, DateTime.UtcNow.AddDays(-1).ToString("R"));
			Application.SetCookie( new Uri("https://www.facebook.com"), cookie);

			// Parameters: [0] page name, required; [1] optional Action run on close; [2] optional
			// window title.
			String modelBrowserName = (string)windowParams[0];

			if (windowParams.Length > 1) _onClosedEvent = (Action)windowParams[1];
			if (windowParams.Length > 2) Title = (string)windowParams[2];

			_viewModelBrowser?.Dispose();
			_viewModelBrowser = _dictModelBrowserCreators[modelBrowserName]();
			_viewModelBrowser.OnShow(this);
		}
		
		public void ShowView(IView view, params object[] viewParams)
		{
			throw new NotSupportedException();
		}

		public void OnTryingClose()
		{
			Visibility = Visibility.Hidden;
			webBrowser.Navigated -= SetVisible;
			if (_onClosedEvent != null)
			{
				_onClosedEvent();
				// Reset to a no-op, so a callback supplied to one Show runs at most once.
				_onClosedEvent = (() => { });
			}
		}

		public new void Hide()
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(new Action(Hide));
				return;
			}

			OnTryingClose();
			base.Hide();
		}

		#endregion

		private void SetVisible(object sender, NavigationEventArgs navigationEventArgs)
		{
			webBrowser.Visibility = Visibility.Visible;
		}

	}
}
