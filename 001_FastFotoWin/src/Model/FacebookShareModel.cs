/*
 * Wraps the Facebook Graph client for the share window. It reads the stored access token, loads
 * the user's profile and the albums that accept uploads, and uploads photos into a named album,
 * creating that album first when needed. Album ids and names go into a two-way map that GetAlbums
 * fills and UploadPhotos reads and extends, so loading albums before uploading lets existing
 * albums be reused. Every network failure goes through ProcessNoInternetException, which hides the
 * share window; if the error text contains "OAuthException - #190", the stored token is cleared
 * and callers get a false flag.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Facebook;
using FastFotoCore;
using FastFotoCore.Config;
using FastFotoCore.Localization;
using FastFotoCore.Ui;
using FastFotoWin.Model.Data;
using FastFotoWin.Utility;
using ZGLib.Legacy;

namespace FastFotoWin.Model
{
    class FacebookShareModel
    {
        /// <summary>
        /// isTokenValid is true with the album names on success, and false with null names once the
        /// token has been cleared.
        /// </summary>
        public delegate void OnAlbumsLoadedDelegate(System.Collections.Generic.IEnumerable<string> albumNames, bool isTokenValid);

        FacebookClient _client = null;
        string _token = null;
        const string _imageUri = "https://graph.facebook.com/v2.11/{0}/picture?size=large";
        /// <summary>
        /// Left side is the album id and right side the album name, so an upload can find the album
        /// id from the name the user picked.
        /// </summary>
        ZBiDictionary<string, string> _albumsIdToName;
        ZBiDictionary<string, string> _privacyValueToText;

        /// <summary>
        /// Arguments are (photos uploaded so far, total photos); the empty default handlers let
        /// Invoke run with no subscriber.
        /// </summary>
        public event Action<int, int> onUploadProgressUpdate = (d, e) => { };
        public event Action onUploadCompleted = () => { };

        public string userId { get { return _userId; } }
        string _userId = null;



        /// <summary>
        /// The client takes the token from ConfigManager once here, so clearing it later through
        /// ForgetAccessToken does not change this client.
        /// </summary>
        public FacebookShareModel()
        {
            _token = ConfigManager.facebookAccessToken;
            _client = new FacebookClient(_token);
            _albumsIdToName = new ZBiDictionary<string, string>();

            _privacyValueToText = new ZBiDictionary<string, string>();
            _privacyValueToText.Add(FacebookPrivacy.everyone, LocalizationManager.GetLocalizedString("EVERYONE"));
            _privacyValueToText.Add(FacebookPrivacy.friendsOfFriends, LocalizationManager.GetLocalizedString("FRIENDS_OF_FRIENDS"));
            _privacyValueToText.Add(FacebookPrivacy.allFriends, LocalizationManager.GetLocalizedString("ALL_FRIENDS"));
            _privacyValueToText.Add(FacebookPrivacy.self, LocalizationManager.GetLocalizedString("SELF"));
        }


        /// <summary>
        /// On success, stores the profile id used by ShowUserTimeline. On a failure other than the
        /// token error, the callback is never invoked.
        /// </summary>
        public async Task GetUserName(Action<string, bool> onUserNameLoaded)
        {
            try
            {
                dynamic profile = await _client.GetTaskAsync("me");
                _userId = profile.id;
                Log.Debug("facebook", "user id: " + _userId);
                onUserNameLoaded.Invoke(profile.name, true);
            }
            catch (Exception ex)
            {
                ProcessNoInternetException(ex);
                if (ex.Message.Contains("OAuthException - #190"))
                {
                    ForgetAccessToken();
                    onUserNameLoaded(null, false);
                }
            }
        }


        public Uri GetUserPhotoUri(string userId)
        {
            return new Uri(String.Format(_imageUri, userId));
        }



        /// <summary>
        /// Only albums with can_upload set are kept. The names reach the callback through GetRights
        /// of the shared map, which also holds entries added by earlier calls and uploads.
        /// </summary>
        public async Task GetAlbums(OnAlbumsLoadedDelegate onAlbumsLoaded)
        {
            try
            {
                dynamic albums = await _client.GetTaskAsync("me/albums", new { fields = "can_upload, name, from, type, privacy" });
                foreach (var album in albums.data)
                {
                    if (album.can_upload)
                    {
                        _albumsIdToName.Add(album.id, album.name);
                    }
                }
                onAlbumsLoaded.Invoke(_albumsIdToName.GetRights(), true);
            }
            catch (Exception ex)
            {
                ProcessNoInternetException(ex);
                if (ex.Message.Contains("OAuthException - #190"))
                {
                    ForgetAccessToken();
                    onAlbumsLoaded(null, false);
                }
            }
        }



        /// <summary>
        /// The items in photosPaths are cast to Photo, so the list must hold Photo objects. A null
        /// comment becomes an empty message.
        /// </summary>
        public async Task UploadPhotos(IList photosPaths, string albumName, string comments)
        {
            if (comments == null) { comments = String.Empty; }
            try
            {
                String privacyValue = FacebookPrivacy.everyone;

                // An album name not in the map gets a new album; its returned id is stored so the
                // lookup in the photo loop below finds it.
                if (!_albumsIdToName.ContainsRight(albumName))
                {
                    dynamic album = await _client.PostTaskAsync("me/albums", new { message = comments, name = albumName, privacy = new { value = privacyValue } });
                    Log.Debug("facebook", "Creating album photo with result: " + album.ToString());
                    _albumsIdToName.Add(album.id, albumName);
                }

                int photoNumber = 0;
                foreach (var item in photosPaths)
                {
                    string photoPath = ((Photo)item).path;

                    try
                    {
                        FacebookMediaStream mediaStream = new FacebookMediaStream
                        {
                            ContentType = "image/jpeg",
                            FileName = Path.GetFileName(photoPath)
                        };

                        using (FacebookMediaStream file = mediaStream.SetValue(File.OpenRead(photoPath)))
                        {
                            string albumPath;
                            // If the name has no id, the photo is posted to "me/photos" instead of
                            // an album.
                            if (!_albumsIdToName.TryGetLeft(albumName, out albumPath))
                            {
                                albumPath = "me";
                            }
                            dynamic photo = await _client.PostTaskAsync(albumPath + "/photos", new { message = comments, source = file, privacy = new { value = privacyValue } });
                            Log.Debug("facebook", "Post photo with result: " + photo.ToString());
                        }
                        photoNumber++;
                    }
                    catch (Exception ex)
                    {
                        ProcessNoInternetException(ex);
                        if (ex.Message.Contains("OAuthException - #190"))
                        {
                            ForgetAccessToken();
                        }
                        // One failed photo stops the whole batch. For example, with 3 photos and
                        // the second failing, progress reports (1, 3) twice, the loop ends, and
                        // the done view below is skipped because 1 < 3.
                        break;
                    }
                    finally
                    {
                        // Runs after each attempt, successful or not, so the count reported is the
                        // number uploaded so far.
                        onUploadProgressUpdate.Invoke(photoNumber, photosPaths.Count);
                    }
                }
                // The done view is shown only when every photo was posted.
                if (photoNumber >= photosPaths.Count)
                {
                    UiManager.instance.ShowView(UiViewName.viewFacebookDone, UiWindowName.windowFacebookShare, new object[]{ this });
                    UiManager.instance.ShowWindow(UiWindowName.windowFacebookShare, new object[]{photosPaths});
                }

            }
            catch (Exception ex)
            {
                ProcessNoInternetException(ex);
                if (ex.Message.Contains("OAuthException - #190"))
                {
                    ForgetAccessToken();
                }
            }
            finally
            {
                // Fires on every exit path, including failure, so listeners can leave the progress
                // state.
                onUploadCompleted();
            }
        }


        /// <summary>
        /// Changes only the stored config value; this instance's client keeps the token it was
        /// built with.
        /// </summary>
        public void ForgetAccessToken()
        {
            ConfigManager.facebookAccessToken = "";
        }



        public void ShowUserTimeline()
        {
            System.Diagnostics.Process.Start("https://www.facebook.com/" + _userId);
        }


        /// <summary>
        /// The error dialog appears only for connection errors, and only while the share or
        /// progress view is on the share window. Any error hides that window.
        /// </summary>
        private void ProcessNoInternetException(Exception ex)
        {
            if (CheckIsNoInternet(ex))
            {
                if (UiManager.instance.GetIsViewShownOnWindow(UiViewName.viewFacebookShare, UiWindowName.windowFacebookShare) ||
                    UiManager.instance.GetIsViewShownOnWindow(UiViewName.viewFacebookProgress, UiWindowName.windowFacebookShare))
                {
                    FastFotoCore.ErrorMessageDialog.ErrorMessageDialog.Show(LocalizationManager.GetLocalizedString("there_is_no_internet_connection"));
                }
            }

            UiManager.instance.HideWindow(UiWindowName.windowFacebookShare);
        }
        /// <summary>
        /// Checks the exception message first, then one level of inner exception; deeper inner
        /// exceptions are not checked.
        /// </summary>
        private bool CheckIsNoInternet(Exception ex)
        {
            bool result = false;

            if (ex != null)
            {
                result = NetworkHelper.IsExceptionMessageAboutInternetConnection(ex.Message);
                if (!result && ex.InnerException != null)
                {
                    result = NetworkHelper.IsExceptionMessageAboutInternetConnection(ex.InnerException.Message);
                }
            }

            return result;
        }
    }
}
