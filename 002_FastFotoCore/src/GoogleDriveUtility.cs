/*
 * Connects a Google Drive account and uploads photos to it over HttpWebRequest. Login opens the
 * browser window, and OnAuthorizationCodeRetrieved turns the returned code into tokens and a
 * target folder. Both upload entry points filter their paths, set a total, reset a volatile cancel
 * flag and start a named thread running Upload. Upload validates the token once and then posts
 * each file as a multipart request. Account state lives in ConfigManager and is cleared by
 * ForgetAccount when the service refuses the tokens. Init must be called for finished scans to be
 * uploaded automatically.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using FastFotoCore.Config;
using FastFotoCore.Notifications;
using FastFotoCore.Ui;
using FastFotoCore.Utils;
using Newtonsoft.Json.Linq;

namespace FastFotoCore
{
    /// <summary>
    /// Uploads photos to the program's folder on the user's Google Drive, the twin of
    /// DropboxManager: the sign-in's authorization code is exchanged for tokens kept in
    /// ConfigManager, the access token is checked and refreshed, and uploads run on their own
    /// thread, reporting each photo through the events. The service addresses come from
    /// ConfigManager (googleAccountsUrl, googleDriveApiUrl).
    /// </summary>
    public static class GoogleDriveUtility
    {
        /// <summary>
        /// These identify the program in the sign-in address and in every token request.
        /// </summary>
        private const string _clientId = "fastfoto-desktop.apps.googleusercontent.com";
        private const string _clientSecret = "fastfoto-desktop";
        private const string _redirectUri = "urn:ietf:wg:oauth:2.0:oob";
        /// <summary>
        /// The drive.file scope limits access to files the program creates or opens, so uploads go
        /// into a folder it made itself.
        /// </summary>
        private const string _scope = "https://www.googleapis.com/auth/drive.file";
        private const string _folderName = "FastFoto";
        /// <summary>
        /// This is the MIME type Drive uses to mark a file as a folder.
        /// </summary>
        private const string _folderMimeType = "application/vnd.google-apps.folder";

        /// <summary>
        /// Set by Init; until then it is null, so automatic-upload notifications are skipped.
        /// </summary>
        private static INotificationProvider _notificationProvider;
        /// <summary>
        /// These flags are written from the UI thread and read on the upload thread, so they are
        /// volatile and each read sees the latest value.
        /// </summary>
        private static volatile bool _isCancelUploadingPhotos;
        private static volatile bool _isCancelUploadingExistingPhotos;

        /// <summary>
        /// Empty handlers mean raising an event never needs a null check. They are raised on the
        /// upload thread, not the UI thread.
        /// </summary>
        public static event Action eventOnPhotoUploaded = () => { };
        public static event Action eventOnPhotoUploadingCompleted = () => { };
        public static event Action eventOnExistingPhotoUploaded = () => { };
        public static event Action eventOnExistingPhotoUploadingCompleted = () => { };
        public static event Action eventOnUploadingPhotosCanceled = () => { };
        public static event Action eventOnUploadingExistingPhotosCanceled = () => { };

        /// <summary>
        /// Each total is set before its thread starts, so a progress view can read it as soon as
        /// the run begins.
        /// </summary>
        public static int totalUploadingPhotosCount { get; private set; }
        public static int totalExistingPhotosCount { get; private set; }

        /// <summary>
        /// The sign-in and permissions page; it ends on a page titled "Success code=..." or
        /// "Denied...".
        /// </summary>
        public static string urlAuthorizeGoogleDrive =>
            string.Format("{0}/o/oauth2/auth?client_id={1}&redirect_uri={2}&response_type=code&scope={3}",
                ConfigManager.googleAccountsUrl, Uri.EscapeDataString(_clientId), Uri.EscapeDataString(_redirectUri), Uri.EscapeDataString(_scope));

        /// <summary>
        /// This address is only meaningful once EnsureFolder has stored a folder id.
        /// </summary>
        public static string urlFastFotoFolder => ConfigConstant.urlGoogleDrive + "/drive/folders/" + ConfigManager.googleDriveFastFotoFolderId;

        /// <summary>
        /// Each finished scan is uploaded when automatic uploading is on.
        /// </summary>
        public static void Init(INotificationProvider notificationProvider)
        {
            _notificationProvider = notificationProvider;
            // A handler is added on every call, so calling Init twice would upload each scan
            // twice.
            ScanJob.ScanJob.scanJobDoneEvent += photosPaths =>
            {
                // Both the account and the automatic-upload setting are checked when each scan
                // finishes, not when Init runs.
                if (ConfigManager.isGoogleDriveConfigured && ConfigManager.shouldImportAutomaticallyGoogleDrive)
                    RunUploadingPhotos(photosPaths.ToList(), true);
            };
        }

        public static void Login()
        {
            UiManager.instance.ShowWindow(UiWindowName.windowBrowser, BrowserPageName.googleLogin);
        }

        /// <summary>
        /// Exchanges the code for tokens, finds or makes the program's folder and goes on with the
        /// choice of what to upload.
        /// </summary>
        public static void OnAuthorizationCodeRetrieved(string code)
        {
            try
            {
                // The tokens must come first, because EnsureFolder's requests carry the new access
                // token.
                RequestTokens("grant_type=authorization_code&code=" + Uri.EscapeDataString(code) + "&redirect_uri=" + Uri.EscapeDataString(_redirectUri));
                EnsureFolder();
                // The account is marked configured only once the folder exists, so a failure
                // before this leaves it unconfigured.
                ConfigManager.isGoogleDriveConfigured = true;
                // The what-to-upload view is placed in the Google Drive window before the window
                // is shown.
                UiManager.instance.ShowView(UiViewName.viewGoogleDriveWhatPhotoCopy, UiWindowName.windowGoogleDrive, true);
                UiManager.instance.ShowWindow(UiWindowName.windowGoogleDrive);
            }
            catch (WebException e)
            {
                // Any WebException, including a rejected code, is treated as a connection problem,
                // and the partial tokens are cleared.
                Log.Warn("google_drive", "Authorization failed: {0}", e.Message);
                ForgetAccount();
                ErrorMessageDialog.ErrorMessageDialog.Show(Localization.LocalizationManager.GetLocalizedString("there_is_no_internet_connection"));
            }
        }

        public static void OnAccessDenied()
        {
            Log.Debug("google_drive", "Access to Google Drive was denied");
            ForgetAccount();
        }

        /// <summary>
        /// True while the stored tokens are accepted: an expired access token is refreshed first. A
        /// refused token ends the configuration, so the next upload asks to sign in again.
        /// </summary>
        public static bool ValidateAccessToken()
        {
            if (!ConfigManager.isGoogleDriveConfigured)
                return false;
            try
            {
                // An empty token, or one that tokeninfo refuses, is replaced through the refresh
                // token. Validity is tested against the service, not the stored expiry time.
                if (string.IsNullOrEmpty(ConfigManager.googleDriveAccessToken) || !IsAccessTokenAccepted())
                    RequestTokens("grant_type=refresh_token&refresh_token=" + Uri.EscapeDataString(ConfigManager.googleDriveRefreshToken));
                return true;
            }
            catch (WebException e) when (IsRefused(e))
            {
                Log.Warn("google_drive", "The Google Drive token was refused: {0}", e.Message);
                ForgetAccount();
                return false;
            }
            catch (WebException e)
            {
                Log.Warn("google_drive", "Cannot reach Google Drive: {0}", e.Message);
                return false;
            }
        }

        private static bool IsAccessTokenAccepted()
        {
            try
            {
                // Only a 4xx answer counts as a rejected token. Other failures propagate to
                // ValidateAccessToken's second catch.
                Request("GET", ConfigManager.googleDriveApiUrl + "/oauth2/v1/tokeninfo?access_token=" + Uri.EscapeDataString(ConfigManager.googleDriveAccessToken), null, null);
                return true;
            }
            catch (WebException e) when (IsRefused(e))
            {
                return false;
            }
        }

        private static bool IsRefused(WebException e)
        {
            var response = e.Response as HttpWebResponse;
            // For example, 401 counts as refused and 503 does not; a timeout has no response and
            // is not refused either.
            return response != null && (int)response.StatusCode >= 400 && (int)response.StatusCode < 500;
        }

        /// <summary>
        /// An automatic upload keeps the kinds of photo the settings choose and ends with a
        /// notification; a manual one uploads all it is given.
        /// </summary>
        public static void RunUploadingPhotos(List<string> photosPaths, bool isAutomaticUploading)
        {
            // The list is always copied, so changes to the caller's list after this call do not
            // reach the thread.
            var paths = isAutomaticUploading ? photosPaths.Where(IsPhotoChosenToUpload).ToList() : photosPaths.ToList();
            totalUploadingPhotosCount = paths.Count;
            _isCancelUploadingPhotos = false;
            new Thread(() =>
            {
                int uploaded = Upload(paths, () => _isCancelUploadingPhotos, () => eventOnPhotoUploaded());
                // The flag is read after Upload returns, so a cancel arriving after the last photo
                // still reports cancelled instead of completed.
                if (_isCancelUploadingPhotos)
                {
                    eventOnUploadingPhotosCanceled();
                    return;
                }
                eventOnPhotoUploadingCompleted();
                // For example, 3 chosen photos with one failing gives a notification for 2, and a
                // run where none arrived shows nothing.
                if (isAutomaticUploading && uploaded > 0)
                    _notificationProvider?.ShowNotificationGoogleDrive(uploaded, urlFastFotoFolder);
            }) { Name = "google_drive_upload" }.Start();
        }

        /// <summary>
        /// Uploads the photos already in the photo folder, of the kinds the settings choose.
        /// </summary>
        public static void RunUploadingExistingPhotos()
        {
            // Every image in the photo root goes through the same kind filter as automatic
            // uploads.
            var paths = FileUtility.GetAllImagesInFolder(ConfigManager.rootPathToSavePhoto).Where(IsPhotoChosenToUpload).ToList();
            totalExistingPhotosCount = paths.Count;
            _isCancelUploadingExistingPhotos = false;
            new Thread(() =>
            {
                Upload(paths, () => _isCancelUploadingExistingPhotos, () => eventOnExistingPhotoUploaded());
                if (_isCancelUploadingExistingPhotos)
                    eventOnUploadingExistingPhotosCanceled();
                else
                    eventOnExistingPhotoUploadingCompleted();
            }) { Name = "google_drive_upload_existing" }.Start();
        }

        /// <summary>
        /// Only checked between photos, so the photo being sent still arrives.
        /// </summary>
        public static void CancelUploadingPhotos()
        {
            _isCancelUploadingPhotos = true;
        }

        public static void CancelUploadingExistingPhotos()
        {
            _isCancelUploadingExistingPhotos = true;
        }

        private static bool IsPhotoChosenToUpload(string path)
        {
            // Because && binds tighter than ||, a file is chosen when any one of its kinds is
            // switched on in the settings.
            return ConfigManager.shouldGoogleDriveSynchronizeBacksides && FileUtility.IsPhotoBackside(path)
                || ConfigManager.shouldGoogleDriveSynchronizeEnchancement && FileUtility.IsPhotoEnhanced(path)
                || ConfigManager.shouldGoogleDriveSynchronizeOriginal && FileUtility.IsPhotoOriginal(path);
        }

        /// <summary>
        /// Returns how many photos arrived; a photo that fails is logged and skipped.
        /// </summary>
        private static int Upload(List<string> paths, Func<bool> isCancelled, Action onUploaded)
        {
            int uploaded = 0;
            // An empty list returns 0 without any network call. The token is checked once per
            // batch, not per photo.
            if (paths.Count == 0 || !ValidateAccessToken())
                return uploaded;

            foreach (var path in paths)
            {
                // The flag is checked before each photo, so a cancel stops at the next photo
                // boundary.
                if (isCancelled())
                    break;
                try
                {
                    UploadFile(path);
                    uploaded++;
                    onUploaded();
                }
                catch (Exception e) when (e is WebException || e is IOException)
                {
                    Log.Error("google_drive", "Cannot upload {0}: {1}", path, e.Message);
                }
            }
            return uploaded;
        }

        /// <summary>
        /// One multipart request: the file's name and folder as JSON, then the JPEG.
        /// </summary>
        private static void UploadFile(string path)
        {
            const string boundary = "fastfoto_upload_boundary";
            // The file keeps its local name and is placed under the stored folder id.
            var metadata = new JObject { ["name"] = Path.GetFileName(path), ["parents"] = new JArray(ConfigManager.googleDriveFastFotoFolderId) };
            var body = new MemoryStream();
            // The multipart/related layout is a boundary line, the JSON part, a boundary line and
            // the JPEG header; the closing boundary is written after the bytes.
            var head = Encoding.UTF8.GetBytes(string.Format("--{0}\r\nContent-Type: application/json; charset=UTF-8\r\n\r\n{1}\r\n--{0}\r\nContent-Type: image/jpeg\r\n\r\n", boundary, metadata.ToString(Newtonsoft.Json.Formatting.None)));
            body.Write(head, 0, head.Length);
            // The whole file is read into memory before sending.
            var content = File.ReadAllBytes(path);
            body.Write(content, 0, content.Length);
            var tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            body.Write(tail, 0, tail.Length);
            Request("POST", ConfigManager.googleDriveApiUrl + "/upload/drive/v3/files?uploadType=multipart", "multipart/related; boundary=" + boundary, body.ToArray());
        }

        /// <summary>
        /// Keeps the stored folder while the drive still has it; otherwise makes a new one.
        /// </summary>
        private static void EnsureFolder()
        {
            // The stored id is reused unless the drive reports it missing or trashed.
            var folderId = ConfigManager.googleDriveFastFotoFolderId;
            if (!string.IsNullOrEmpty(folderId))
            {
                try
                {
                    var folder = JObject.Parse(Request("GET", ConfigManager.googleDriveApiUrl + "/drive/v3/files/" + Uri.EscapeDataString(folderId) + "?fields=id,trashed", null, null));
                    // A missing trashed field makes the ?? keep the folder; only trashed true goes
                    // on to create a new one.
                    if (!(bool?)folder["trashed"] ?? true)
                        return;
                }
                catch (WebException e) when (e.Response is HttpWebResponse response && response.StatusCode == HttpStatusCode.NotFound)
                {
                }
            }
            // The new folder is created without parents, which places it in the drive's root.
            var request = new JObject { ["name"] = _folderName, ["mimeType"] = _folderMimeType };
            var created = JObject.Parse(Request("POST", ConfigManager.googleDriveApiUrl + "/drive/v3/files", "application/json", Encoding.UTF8.GetBytes(request.ToString())));
            ConfigManager.googleDriveFastFotoFolderId = (string)created["id"];
        }

        private static void RequestTokens(string grant)
        {
            var form = grant + "&client_id=" + Uri.EscapeDataString(_clientId) + "&client_secret=" + Uri.EscapeDataString(_clientSecret);
            // Token requests are sent without the bearer header, because the old token may be
            // empty or expired.
            var tokens = JObject.Parse(Request("POST", ConfigManager.googleAccountsUrl + "/o/oauth2/token", "application/x-www-form-urlencoded", Encoding.ASCII.GetBytes(form), false));
            // If the reply has no expires_in, the expiry is taken as 3600 seconds from now.
            ConfigManager.timeGoogleDriveAccessTokenExpires = DateTime.Now.AddSeconds((double?)tokens["expires_in"] ?? 3600);
            ConfigManager.googleDriveAccessToken = (string)tokens["access_token"];
            // A refresh reply may omit the refresh token; the stored one is kept in that case.
            if (tokens["refresh_token"] != null)
                ConfigManager.googleDriveRefreshToken = (string)tokens["refresh_token"];
        }

        private static void ForgetAccount()
        {
            // Every stored credential is cleared, so the next upload reports the account as not
            // configured.
            ConfigManager.isGoogleDriveConfigured = false;
            ConfigManager.googleDriveAccessToken = string.Empty;
            ConfigManager.googleDriveRefreshToken = string.Empty;
            ConfigManager.timeGoogleDriveAccessTokenExpires = null;
        }

        private static string Request(string method, string url, string contentType, byte[] body, bool isAuthorized = true)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // The header always carries the token currently stored in ConfigManager.
            if (isAuthorized)
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + ConfigManager.googleDriveAccessToken;
            // Content type and length are set only for requests with a body; GET requests send
            // neither.
            if (body != null)
            {
                request.ContentType = contentType;
                request.ContentLength = body.Length;
                using (var stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }
            // HttpWebRequest throws WebException for an error status, which is what the callers'
            // IsRefused filters inspect.
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }
    }
}
