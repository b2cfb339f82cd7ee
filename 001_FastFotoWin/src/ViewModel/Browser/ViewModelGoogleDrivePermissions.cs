/*
 * Shows the Google Drive authorization page and reads each completed page's title for the outcome.
 * A title starting 'Success code=' yields the text after its last '=', which is passed to
 * GoogleDriveUtility.OnAuthorizationCodeRetrieved. A title starting 'Denied' calls OnAccessDenied.
 * In both cases the window is hidden first. Other titles are ignored, and a failed load hides the
 * window and shows a no-connection message.
 */
using System;
using System.Windows.Navigation;

using FastFotoCore;
using FastFotoCore.ErrorMessageDialog;
using FastFotoCore.Localization;
using FastFotoCore.Ui;

namespace FastFotoWin.ViewModel.Browser
{
    public class ViewModelGoogleDrivePermissions : ViewModelBrowserBase
    {
        #region methods
        protected override void DoOnShow()
        {
            _windowBrowser.webBrowser.LoadCompleted += WebBrowserOnLoadCompleted;
            _windowBrowser.ShowUrl(GoogleDriveUtility.urlAuthorizeGoogleDrive);
        }

        protected override void DoDispose()
        {
            _windowBrowser.webBrowser.LoadCompleted -= WebBrowserOnLoadCompleted;
        }
        
        private void WebBrowserOnLoadCompleted(object sender, NavigationEventArgs navigationEventArgs)
        {
            if (!IsBrowserLoadsPageSuccessfully())
            {
                UiManager.instance.HideWindow(UiWindowName.windowBrowser);
                ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("there_is_no_internet_connection"));
            }
            else
            {
                // Queued on the window's dispatcher, so the title is read only after this load
                // handler has returned.
                _windowBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    string pageTitle = _windowBrowser.mainFrameTitle;
                    Log.Debug("window_browser", "Page title: '{0}'", pageTitle);

                    if (pageTitle.StartsWith("Success code=") || pageTitle.StartsWith("Denied"))
                    {
                        UiManager.instance.HideWindow(UiWindowName.windowBrowser);

                        if (pageTitle.StartsWith("Success code="))
                        {
                            // For example, the title 'Success code=4/abc' gives the code '4/abc'.
                            string code = pageTitle.Substring(pageTitle.LastIndexOf('=') + 1);
                            _windowBrowser.Dispatcher.Invoke(() => GoogleDriveUtility.OnAuthorizationCodeRetrieved(code));
                        }
                        else
                        {
                            GoogleDriveUtility.OnAccessDenied();
                        }
                    }
                }));
            }
        }

        #endregion methods
    }
}
