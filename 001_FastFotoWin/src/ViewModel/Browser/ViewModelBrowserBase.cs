/*
 * Base for view models that drive the shared browser window. OnShow stores the window and only
 * then calls the subclass's DoOnShow, so subclass code can use _windowBrowser from its first step.
 * Dispose forwards to DoDispose, where subclasses detach the handlers they attached.
 * IsBrowserLoadsPageSuccessfully lets subclasses tell a failed load apart from a real page.
 */
using Microsoft.CSharp.RuntimeBinder;

using FastFotoCore;

using FastFotoWin.Utility;

using FastFotoWin.View;

namespace FastFotoWin.ViewModel.Browser
{
    public abstract class ViewModelBrowserBase
    {
        #region member variables, properties
        protected WindowBrowser _windowBrowser;
        #endregion member variables, properties

        #region methods

        #region abstract method

        protected abstract void DoOnShow();
        protected abstract void DoDispose();

        #endregion abstract method


        public void Dispose()
        {
            DoDispose();
        }

        public void OnShow(WindowBrowser windowBrowser)
        {
            // Set before DoOnShow because the subclass handlers attached there read this field.
            _windowBrowser = windowBrowser;
            DoOnShow();
        }
        /// <summary>
        /// Returns false only when the page markup matches one of the error-page snippets and no
        /// internet connection is found. Any other page, a missing document or element, or an
        /// exception while reading the page all leave the result true.
        /// </summary>
        protected bool IsBrowserLoadsPageSuccessfully()
        {
            bool result = true;
            try
            {

                // Read through dynamic so the document's members can be reached by name; any
                // lookup that throws is caught below and leaves result true.
                dynamic document = _windowBrowser.webBrowser.Document;

                if (document != null)
                {
                    if (document.documentElement != null)
                    {
                        if (document.documentElement.InnerHtml is string)
                        {
                            string htmlBody = document.documentElement.InnerHtml;
                            if (htmlBody.Contains("<TITLE>Navigation Canceled</TITLE>")
                                || htmlBody.Contains("<TITLE>This page can’t be displayed</TITLE>")
                                || htmlBody.Contains("<HEAD><LINK rel=stylesheet type=text/css href=\"NewErrorPageTemplate.css\"></HEAD>"))
                            {
                                result = NetworkHelper.IsConnectedToTheInternet();
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.Debug("browser", "Exception has occurred during checking html page content. Message: '{0}'.", e.Message);
            }
            return result;
        }

        #endregion methods

    }
}
