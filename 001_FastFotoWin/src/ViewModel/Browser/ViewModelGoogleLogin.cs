/*
 * Opens the Google accounts logout URL in the browser window. When that first page load completes,
 * the handler unhooks itself and switches the browser to the Google Drive permissions page, so the
 * user signs in afresh.
 */
using System.Windows.Navigation;
using FastFotoCore;
using FastFotoCore.Config;

namespace FastFotoWin.ViewModel.Browser
{
    /// <summary>
    /// Signing in afresh: signs the browser out of Google, then shows the permissions page.
    /// </summary>
    public class ViewModelGoogleLogin : ViewModelBrowserBase
    {
        protected override void DoOnShow()
        {
            _windowBrowser.webBrowser.LoadCompleted += WebBrowserOnLoadCompleted;
            _windowBrowser.ShowUrl(ConfigManager.googleAccountsUrl + "/Logout");
        }

        protected override void DoDispose()
        {
            _windowBrowser.webBrowser.LoadCompleted -= WebBrowserOnLoadCompleted;
        }

        private void WebBrowserOnLoadCompleted(object sender, NavigationEventArgs navigationEventArgs)
        {
            // Unsubscribing here stops later loads, such as the permissions page itself, from
            // running this handler again.
            _windowBrowser.webBrowser.LoadCompleted -= WebBrowserOnLoadCompleted;
            _windowBrowser.Show(BrowserPageName.googleDrivePermissions);
        }
    }
}
