/*
 * Checks DropboxManager's automatic copy end to end on disk. A temporary folder plays the
 * installed and linked Dropbox client, and a recording notification provider captures what is
 * reported. The test waits for both the copy thread's completion event and its notice. The filters
 * let enhanced and back-side files through, leave originals out, and keep the subfolder the photos
 * sit in below the save path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FastFotoCore.Config;
using FastFotoCore.Dropbox;
using FastFotoCore.Dropbox.Base;
using FastFotoCore.Notifications;
using Xunit;

namespace FastFoto.Tests
{
    public class DropboxManagerTests
    {
        /// <summary>
        /// A Dropbox client "installed" and linked under a temporary folder.
        /// </summary>
        private class TemporaryDropbox : DropboxEnvironment
        {
            /// <summary>
            /// Each instance gets its own folder, named by a new GUID under the temp path.
            /// </summary>
            public readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dropbox_" + Guid.NewGuid().ToString("N"))).FullName;

            public TemporaryDropbox()
            {
                Directory.CreateDirectory(Path.Combine(root, "client"));
                Directory.CreateDirectory(Path.Combine(root, "config", "Dropbox"));
                // info.json names root/Dropbox as the personal account's folder.
                // JsonConvert.ToString quotes the path and escapes its backslashes, so the JSON
                // stays valid.
                File.WriteAllText(Path.Combine(root, "config", "Dropbox", "info.json"),
                    "{\"personal\":{\"path\":" + Newtonsoft.Json.JsonConvert.ToString(Path.Combine(root, "Dropbox")) + "}}");
            }

            /// <summary>
            /// These overrides point the client and config lookups into root instead of the
            /// machine's real locations.
            /// </summary>
            public override string pathToDropboxExe => Path.Combine(root, "client");
            protected override string[] _dropBoxConfigFolders => new[] { Path.Combine(root, "config") };
            protected override string _configDropboxParentFolder => "Dropbox";
        }

        private class Notifications : INotificationProvider
        {
            public readonly List<int> dropboxCounts = new List<int>();
            public readonly ManualResetEventSlim dropboxShown = new ManualResetEventSlim();
            public void ShowNotification(string title, string message) { }
            /// <summary>
            /// Records each reported count, then releases the test's wait.
            /// </summary>
            public void ShowNotificationDropbox(int copiedPhotosCount, string pathDropboxFolder) { dropboxCounts.Add(copiedPhotosCount); dropboxShown.Set(); }
            public void ShowNotificationGoogleDrive(int copiedPhotosCount, string urlFastFotoFolder) { }
            public void ShowNotificationCleanRollers() { }
        }

        [Fact]
        public void AutomaticCopyKeepsTheKindsTheFiltersChooseAndTheFolders()
        {
            ConfigManager.Init();
            var dropbox = new TemporaryDropbox();
            var photos = Path.Combine(dropbox.root, "Pictures", "FastFoto");
            Assert.True(ConfigManager.TrySetPathToSavePhoto(photos));
            var folder = Directory.CreateDirectory(Path.Combine(photos, "1985_Beach")).FullName;
            var paths = new[] { "1985_Beach_0001.jpg", "1985_Beach_0001_a.jpg", "1985_Beach_0001_b.jpg" }.Select(name => Path.Combine(folder, name)).ToList();
            // Each file holds its own path as content, so the three files differ.
            paths.ForEach(path => File.WriteAllText(path, path));
            var notifications = new Notifications();
            DropboxManager.Init(dropbox, notifications);
            // The flag and the filters are set after Init so the copy reads them: enhanced (_a)
            // and back side (_b) are on, the original is off.
            ConfigManager.isDropboxConfigured = true;
            ConfigManager.shouldDropboxSynchronizeEnchancement = true;
            ConfigManager.shouldDropboxSynchronizeBacksides = true;
            ConfigManager.shouldDropboxSynchronizeOriginal = false;
            var completed = new ManualResetEventSlim();
            Action onCompleted = () => completed.Set();
            DropboxManager.eventOnCopyingComplete += onCompleted;
            try
            {
                Assert.True(DropboxManager.TrySyncWithDropbox(paths));
                Assert.True(completed.Wait(TimeSpan.FromSeconds(30)));
                // The copy thread shows its notice after the completion event.
                Assert.True(notifications.dropboxShown.Wait(TimeSpan.FromSeconds(30)));

                var copied = Path.Combine(dropbox.root, "Dropbox", "FastFoto", "1985_Beach");
                // Of the three files only _a and _b arrive, under Dropbox/FastFoto/1985_Beach,
                // which is the same subfolder they had under the save path. The notice reports 2.
                Assert.Equal(new[] { "1985_Beach_0001_a.jpg", "1985_Beach_0001_b.jpg" }, Directory.GetFiles(copied).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal(new[] { 2 }, notifications.dropboxCounts);
            }
            finally
            {
                // The event and the flag are static, so they are undone here for the tests that
                // follow, even after a failed assert.
                DropboxManager.eventOnCopyingComplete -= onCompleted;
                ConfigManager.isDropboxConfigured = false;
            }
        }
    }
}
