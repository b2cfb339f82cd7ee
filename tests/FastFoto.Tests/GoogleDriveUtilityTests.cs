/*
 * Runs GoogleDriveUtility against a local service object that is created for each test. The tests
 * cover sign-in through the authorization page, token checks, uploads with their events,
 * cancellation, a refused token and the filters of an automatic upload. The constructor points
 * both Google URLs in ConfigManager at that service. Each test calls SignIn first, because uploads
 * and token checks need the tokens it stores. Uploaded files are read back from the service's
 * storage folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using FastFotoCore;
using FastFotoCore.Config;
using GoogleDriveService;
using Xunit;

namespace FastFoto.Tests
{
    /// <summary>
    /// GoogleDriveUtility against the Google stand-in on loopback.
    /// </summary>
    public class GoogleDriveUtilityTests : IDisposable
    {
        /// <summary>
        /// Each test gets a fresh storage folder and service, and Dispose disposes the service
        /// afterwards.
        /// </summary>
        private readonly GoogleDriveStandIn _service = new GoogleDriveStandIn(Path.Combine(Path.GetTempPath(), "drive_" + Guid.NewGuid().ToString("N")));
        private readonly string _photos = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "photos_" + Guid.NewGuid().ToString("N"))).FullName;

        public GoogleDriveUtilityTests()
        {
            ConfigManager.Init();
            ConfigManager.language = "English";
            ConfigManager.googleAccountsUrl = _service.url;
            ConfigManager.googleDriveApiUrl = _service.url;
            UiDoubles.Init();
        }

        public void Dispose()
        {
            _service.Dispose();
        }

        /// <summary>
        /// The sign-in page's title carries the code, as the browser window reads it.
        /// </summary>
        private void SignIn()
        {
            var page = new WebClient().DownloadString(GoogleDriveUtility.urlAuthorizeGoogleDrive);
            // The code goes straight to OnAuthorizationCodeRetrieved. The asserts after SignIn
            // expect this to store the access and refresh tokens and mark Google Drive as
            // configured.
            GoogleDriveUtility.OnAuthorizationCodeRetrieved(Regex.Match(page, "<title>Success code=([^<]+)</title>").Groups[1].Value);
        }

        private string[] Photos(int count)
        {
            return Enumerable.Range(1, count).Select(i =>
            {
                // D4 pads the number, so photo 2 is Trip_0002.jpg and the names sort in creation
                // order.
                var path = Path.Combine(_photos, string.Format("Trip_{0:D4}.jpg", i));
                File.WriteAllBytes(path, MetaDataEditorTests.MakeJpeg(System.Drawing.Color.Olive));
                return path;
            }).ToArray();
        }

        private List<string> Uploaded()
        {
            // Uploads sit in a subfolder named by ConfigManager's current Google Drive folder id,
            // and the names come back sorted.
            return Directory.GetFiles(Path.Combine(_service.storageFolder, ConfigManager.googleDriveFastFotoFolderId)).Select(Path.GetFileName).OrderBy(n => n).ToList();
        }

        [Fact]
        public void AuthorizationCodeGivesTokensAndPhotosAreUploaded()
        {
            SignIn();

            Assert.True(ConfigManager.isGoogleDriveConfigured);
            Assert.NotEmpty(ConfigManager.googleDriveAccessToken);
            Assert.NotEmpty(ConfigManager.googleDriveRefreshToken);
            Assert.True(GoogleDriveUtility.ValidateAccessToken());

            var uploadedEvents = 0;
            var completed = new ManualResetEventSlim();
            // Interlocked keeps the count exact if the event is raised off the test thread.
            Action onUploaded = () => Interlocked.Increment(ref uploadedEvents);
            Action onCompleted = () => completed.Set();
            GoogleDriveUtility.eventOnPhotoUploaded += onUploaded;
            GoogleDriveUtility.eventOnPhotoUploadingCompleted += onCompleted;
            try
            {
                var photos = Photos(2);
                GoogleDriveUtility.RunUploadingPhotos(photos.ToList(), false);
                // The total is expected to be set before RunUploadingPhotos returns, while the
                // uploads themselves finish later behind the completion event.
                Assert.Equal(2, GoogleDriveUtility.totalUploadingPhotosCount);
                Assert.True(completed.Wait(TimeSpan.FromSeconds(30)));

                Assert.Equal(2, uploadedEvents);
                Assert.Equal(new[] { "Trip_0001.jpg", "Trip_0002.jpg" }, Uploaded());
                Assert.Equal(File.ReadAllBytes(photos[0]), File.ReadAllBytes(Path.Combine(_service.storageFolder, ConfigManager.googleDriveFastFotoFolderId, "Trip_0001.jpg")));
            }
            finally
            {
                GoogleDriveUtility.eventOnPhotoUploaded -= onUploaded;
                GoogleDriveUtility.eventOnPhotoUploadingCompleted -= onCompleted;
            }
        }

        [Fact]
        public void CancelStopsTheRestOfTheUpload()
        {
            SignIn();
            var cancelled = new ManualResetEventSlim();
            // As a handler on eventOnPhotoUploaded, the first finished upload cancels the rest. Of
            // four photos exactly one is stored, and the canceled event fires.
            Action cancelOnFirst = GoogleDriveUtility.CancelUploadingPhotos;
            Action onCancelled = () => cancelled.Set();
            GoogleDriveUtility.eventOnPhotoUploaded += cancelOnFirst;
            GoogleDriveUtility.eventOnUploadingPhotosCanceled += onCancelled;
            try
            {
                GoogleDriveUtility.RunUploadingPhotos(Photos(4).ToList(), false);
                Assert.True(cancelled.Wait(TimeSpan.FromSeconds(30)));
                Assert.Single(Uploaded());
            }
            finally
            {
                // The events are static, so removing the handlers keeps them from cancelling
                // uploads in later tests.
                GoogleDriveUtility.eventOnPhotoUploaded -= cancelOnFirst;
                GoogleDriveUtility.eventOnUploadingPhotosCanceled -= onCancelled;
            }
        }

        [Fact]
        public void RefusedTokenEndsTheConfiguration()
        {
            SignIn();
            // Revoking every token on the service makes the next check fail. The test expects that
            // failure to clear the configured flag and the refresh token.
            _service.RevokeAll();

            Assert.False(GoogleDriveUtility.ValidateAccessToken());
            Assert.False(ConfigManager.isGoogleDriveConfigured);
            Assert.Empty(ConfigManager.googleDriveRefreshToken);
        }

        [Fact]
        public void AutomaticUploadKeepsTheKindsTheSettingsChoose()
        {
            SignIn();
            ConfigManager.shouldGoogleDriveSynchronizeOriginal = false;
            ConfigManager.shouldGoogleDriveSynchronizeEnchancement = true;
            var completed = new ManualResetEventSlim();
            Action onCompleted = () => completed.Set();
            GoogleDriveUtility.eventOnPhotoUploadingCompleted += onCompleted;
            try
            {
                var original = Photos(1)[0];
                var enhanced = original.Replace(".jpg", "_a.jpg");
                File.Copy(original, enhanced);
                // True marks an automatic upload, where the settings filter by kind. With
                // originals off and enhancements on, only Trip_0001_a.jpg of the pair is uploaded.
                GoogleDriveUtility.RunUploadingPhotos(new List<string> { original, enhanced }, true);
                Assert.True(completed.Wait(TimeSpan.FromSeconds(30)));
                Assert.Equal(new[] { "Trip_0001_a.jpg" }, Uploaded());
            }
            finally
            {
                GoogleDriveUtility.eventOnPhotoUploadingCompleted -= onCompleted;
            }
        }
    }
}
