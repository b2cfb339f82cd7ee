/*
 * Runs the Facebook sign-in in the browser window with the token response type. DoOnShow builds
 * the login address, hooks both Navigating and Navigated, and then loads the page; DoDispose
 * unhooks both handlers. Each navigation is checked for the redirect address. When it is reached,
 * the token and its expiry are parsed from the address, stored in ConfigManager, and the window is
 * hidden. A failed page load instead hides the window and shows a no-connection message. Every
 * logged address goes through UriForLog, so the token-bearing parts stay out of the log.
 */
using System;
using System.Collections.Specialized;
using System.Dynamic;
using System.Linq;
using System.Web;
using System.Windows.Navigation;

using Facebook;

using FastFotoCore;
using FastFotoCore.Config;
using FastFotoCore.ErrorMessageDialog;
using FastFotoCore.Localization;
using FastFotoCore.Ui;

namespace FastFotoWin.ViewModel.Browser
{
    public class ViewModelFacebookLogin : ViewModelBrowserBase
    {
        #region constants
        /// <summary>
        /// Each navigation is compared against this prefix, and its length is used to cut the
        /// address down to the returned parameters.
        /// </summary>
        private const string _redirectUri = "https://localhost/";
        // The browser sign-in hands the token back in the redirect, so it needs only the app id:
        // no app secret is kept in the program or sent in the address.
        private const string _clientId = "YOUR_FACEBOOK_APP_ID";
        // Buffer, as we need to give ourselves some time
        private const double _bufferSecondsAccessTokenExpiresIn = 30;
        #endregion constants

        #region methods

        protected override void DoOnShow()
        {
            dynamic parameters = new ExpandoObject();
            parameters.client_id = _clientId;
            parameters.redirect_uri = _redirectUri;
            // Asks for the access token to come back directly in the redirect address instead of a
            // code that would need exchanging.
            parameters.response_type = "token";
            parameters.display = "popup";
            parameters.scope = "publish_actions, user_photos";
            Uri loginUrl = new FacebookClient().GetLoginUrl(parameters);
            // Both events are watched. Navigating sees the redirect before the browser tries to
            // load it, and Navigated runs the page check first and then the same token check.
            _windowBrowser.webBrowser.Navigated += WebBrowserOnLoadCompleted;
            _windowBrowser.webBrowser.Navigating += WebBrowserOnNavigating;
            _windowBrowser.ShowUrl(loginUrl);
        }

        protected override void DoDispose()
        {
            _windowBrowser.webBrowser.Navigated -= WebBrowserOnLoadCompleted;
            _windowBrowser.webBrowser.Navigating -= WebBrowserOnNavigating;
        }

        // Leaves out query and fragment, which may carry the access token
        private static string UriForLog(Uri uri)
        {
            if (uri == null)
            {
                return string.Empty;
            }
            // A relative Uri has no left part to take, so its text is cut at the first '?' or '#'
            // instead.
            return uri.IsAbsoluteUri ? uri.GetLeftPart(UriPartial.Path) : uri.OriginalString.Split('?', '#')[0];
        }

        private void TryGetAccessTokenFromUri(Uri uri)
        {
            Log.Debug("facebook", "0 " + UriForLog(uri));
            if (uri != null && uri.AbsoluteUri.StartsWith(_redirectUri))
            {
                Log.Debug("facebook", "1");
                // Removing the prefix leaves text like '#access_token=abc&expires_in=3600'.
                // ParseQueryString splits it on '&' and '=', so the first key keeps the leading
                // '#', which is why the token is read as '#access_token'.
                NameValueCollection keyValuePairs = HttpUtility.ParseQueryString(uri.AbsoluteUri.Remove(0, _redirectUri.Length));
                Log.Debug("facebook", "2");
                // A refused sign-in comes back with an error parameter; then nothing is stored,
                // but the window is still hidden below.
                if (keyValuePairs["error"] == null)
                {
                    // Get expires information.
                    int secondsAccessTokenExpiresIn = int.Parse(keyValuePairs.GetValues("expires_in").First());
                    // Get the access token into a handy private variable.
                    string accessToken = keyValuePairs.GetValues("#access_token").First();
                    Log.Debug("facebook", "3");
                    ConfigManager.facebookAccessToken = accessToken;
                    // Get the current date + seconds from expires_in. That's when this value will expire.
                    ConfigManager.timeFacebookAccessTokenExpires =
                        DateTime.Now.AddSeconds(secondsAccessTokenExpiresIn - _bufferSecondsAccessTokenExpiresIn);
                }
                Log.Debug("facebook", "4");
                UiManager.instance.HideWindow(UiWindowName.windowBrowser);
            }
            // Redirect URI is close, hide the browser
            else if (uri != null && uri.AbsoluteUri.EndsWith("close"))
            {
                Log.Debug("facebook", "5");
                UiManager.instance.HideWindow(UiWindowName.windowBrowser);
            }
        }

        private void WebBrowserOnNavigating(object sender, NavigatingCancelEventArgs navigatingCancelEventArgs)
        {
            Log.Debug("facebook", "Navigating: " + UriForLog(navigatingCancelEventArgs.Uri));
            TryGetAccessTokenFromUri(navigatingCancelEventArgs.Uri);
        }

        private void WebBrowserOnLoadCompleted(object sender, NavigationEventArgs navigationEventArgs)
        {
            Log.Debug("facebook", "Navigated " + UriForLog(navigationEventArgs.Uri));
            // If the page is a recognised error page and there is no connection, the sign-in is
            // abandoned. Otherwise the loaded address gets the same token check as in Navigating.
            if (!IsBrowserLoadsPageSuccessfully())
            {
                UiManager.instance.HideWindow(UiWindowName.windowBrowser);
                ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("there_is_no_internet_connection"));
            }
            else
            {
                TryGetAccessTokenFromUri(navigationEventArgs.Uri);
            }
        }
        #endregion methods
    }
}
