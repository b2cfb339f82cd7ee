/*
 * Sends the currently selected photos out of the app, either to a Facebook share window or to a
 * new mail message built through MAPI32MailHelper. Both commands are built with the
 * IsCanClickUploadAndShareButtons check from the base component, and each reads allSelectedFoto
 * only when clicked. Facebook sharing needs a stored access token: without one, a login browser
 * window opens first and OnFacebookLoginWindowClosed resumes the share once a token exists. Mail
 * composition runs on its own STA thread.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FastFotoCore.Config;
using FastFotoCore.ErrorMessageDialog;
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using FastFotoWin.Model.Data;
using FastFotoWin.Utility;
using FastFotoWin.ViewModel.Core;
using FastFotoWin.ViewModel.MainWindowComponents.Core;

#endregion

namespace FastFotoWin.ViewModel.MainWindowComponents
{
    public class FotoSharing : MainWindowComponentBase
    {
        public RelayCommand buttonFacebook { get; private set; }
        public RelayCommand buttonEmail { get; private set; }

        public FotoSharing()
        {
            // Both commands pass the same IsCanClickUploadAndShareButtons check as their second
            // argument.
            buttonFacebook = new RelayCommand(OnClickFacebook, IsCanClickUploadAndShareButtons);
            buttonEmail = new RelayCommand(OnClickEmail, IsCanClickUploadAndShareButtons);
        }

        private void OnClickFacebook()
        {
            if (!NetworkHelper.IsConnectedToTheInternet())
            {
                ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("there_is_no_internet_connection"));
                return;
            }
            // An empty or missing token sends the user to the login page. The share window then
            // opens from the close callback rather than here.
            if (string.IsNullOrEmpty(ConfigManager.facebookAccessToken))
                UiManager.instance.ShowWindow(UiWindowName.windowBrowser, BrowserPageName.facebookLogin, new Action(OnFacebookLoginWindowClosed), "Facebook Login");
            else
            {
                UiManager.instance.ShowWindow(UiWindowName.windowFacebookShare, allSelectedFoto);
                UiManager.instance.ShowView(UiViewName.viewFacebookShare, UiWindowName.windowFacebookShare, allSelectedFoto);
            }
        }

        private void OnFacebookLoginWindowClosed()
        {
            // The token is checked again because the login window can close without one. In that
            // case nothing further opens, and the user has to click again.
            if (!string.IsNullOrEmpty(ConfigManager.facebookAccessToken))
            {
                UiManager.instance.ShowWindow(UiWindowName.windowFacebookShare, allSelectedFoto);
                UiManager.instance.ShowView(UiViewName.viewFacebookShare, UiWindowName.windowFacebookShare, allSelectedFoto);
            }
        }

        private void OnClickEmail()
        {
            // Open Mail-messenger
            if (allSelectedFoto?.Count > 0)
            {
                // Reached only for a non-null, non-empty selection, because a null list makes
                // ?.Count > 0 false and goes to the message below.
                var t = new Thread(OpenMailMessenger) { Name = "OpenMailMessenger" };
                // The apartment state can only be set before Start. ComposeMail then runs off the
                // thread that handled the click.
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
            }
            else
            {
                ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("mail_sharing_no_photos_selected"));
            }
        }

        private void OpenMailMessenger()
        {
            // No recipients are filled in. The subject, the body and one attachment path per
            // selected photo are.
            var recipients = new string[0];
            var messageSubject = LocalizationManager.GetLocalizedString("mail_message_subject");
            var messageText = LocalizationManager.GetLocalizedString("mail_message_body");
            var files = new List<string>(allSelectedFoto.Count);
            foreach (var itPhoto in allSelectedFoto)
                files.Add(itPhoto.path);
            var mapi32MailHelper = new MAPI32MailHelper();
            try
            {
                mapi32MailHelper.ComposeMail(recipients, messageSubject, messageText, files.ToArray());
            }
            catch (Exception)
            {
                // Any exception from ComposeMail, whatever its cause, is reported with this same
                // message.
                ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("mapi32dll_not_found"));
            }
        }

        public override void ReleaseResources()
        {
            // The component holds nothing of its own to release, so this only logs the call.
            Console.WriteLine("ReleaseResources {0}", this);
        }

        public string labelButtonFacebook => LocalizationManager.GetLocalizedString("facebook");
        public string labelButtonEmail => LocalizationManager.GetLocalizedString("email");
        public string tooltipMail => LocalizationManager.GetLocalizedString("email_tooltip");
    }
}
