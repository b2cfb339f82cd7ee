/*
 * Drives whole scans through ScanJob with the UiDoubles windows and views. Pages come from a
 * folder whose path is set in an environment variable, and the saved paths are collected from
 * scanJobDoneEvent. The constructor points the photo folder at a fresh temporary directory and
 * subscribes handlers that set _done and _repeatShown. Scan waits on either one, ends a pending
 * repeat prompt as a user would, and returns the saved list. Dispose ends any job still running
 * and unsubscribes, because both events are static and would otherwise keep the handlers of
 * earlier test instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using FastFotoCore;
using FastFotoCore.Config;
using FastFotoCore.ScanJob;
using FastFotoCore.ScanJob.MetaData;
using FastFotoCore.ScanJob.Protocols;
using FastFotoCore.TransportClientServer;
using TWAINWorkingGroup;
using TWAINWorkingGroupToolkit;
using Xunit;

namespace FastFoto.Tests
{
    /// <summary>
    /// Scans through ScanJob, the real ScanService.exe with the stand-in scanner, and the
    /// enhancement stand-in.
    /// </summary>
    public class ScanJobTests : IDisposable
    {
        /// <summary>
        /// Names the environment variable that holds the folder of pages to scan. Each test
        /// instance sets it to its own _feed folder, and clearing it leaves no scanner, which the
        /// no-scanner test relies on.
        /// </summary>
        private const string feedVariable = "FASTFOTO_SCANNER_FEED";
        /// <summary>
        /// Folders named with a fresh GUID per test instance keep files from one test out of the
        /// numbering and folder-listing checks of another.
        /// </summary>
        private readonly string _feed = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "feed_" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string _photos = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "photos_" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly ManualResetEventSlim _done = new ManualResetEventSlim();
        private readonly ManualResetEventSlim _repeatShown = new ManualResetEventSlim();
        /// <summary>
        /// Holds a copy made with ToList of the list passed to scanJobDoneEvent, so later changes
        /// to that list do not reach the assertions.
        /// </summary>
        private IList<string> _saved;

        public ScanJobTests()
        {
            ConfigManager.Init();
            ConfigManager.language = "English";
            Assert.True(ConfigManager.TrySetPathToSavePhoto(_photos));
            // The settings that ScanService reads are written here first, so that process, which
            // shares config.json, only reads it.
            ConfigManager.shouldScanInHighResolution = ConfigManager.shouldScanInHighResolution;
            ConfigManager.shouldScanPhotoBack = ConfigManager.shouldScanPhotoBack;
            ConfigManager.blankPageRemovalScanSensitivity = ConfigManager.blankPageRemovalScanSensitivity;
            ConfigManager.shouldReduceWhiteStreaks = ConfigManager.shouldReduceWhiteStreaks;
            UiDoubles.Init();
            UiDoubles.eventViewShown += OnViewShown;
            ScanJob.scanJobDoneEvent += OnScanJobDone;
            Environment.SetEnvironmentVariable(feedVariable, _feed);
        }

        public void Dispose()
        {
            // currentScanJob is static, so a job left running by a failed test is ended here. The
            // null check covers the usual case, where the finished job has already cleared the
            // field.
            BaseScanJob.currentScanJob?.End();
            UiDoubles.eventViewShown -= OnViewShown;
            ScanJob.scanJobDoneEvent -= OnScanJobDone;
            Environment.SetEnvironmentVariable(feedVariable, null);
        }

        private void OnViewShown(string view)
        {
            if (view == "scan_repeat")
                _repeatShown.Set();
        }

        private void OnScanJobDone(IList<string> paths)
        {
            _saved = paths.ToList();
            _done.Set();
        }

        /// <summary>
        /// Writes one JPEG per name into the feed folder, cycling through three colours so that
        /// neighbouring pages differ. Names matter: in the back-side test, a name ending in "_b"
        /// yields the back of the page before it.
        /// </summary>
        private void Feed(params string[] names)
        {
            var colors = new[] { Color.DarkRed, Color.DarkGreen, Color.Navy };
            for (int i = 0; i < names.Length; i++)
                File.WriteAllBytes(Path.Combine(_feed, names[i]), MetaDataEditorTests.MakeJpeg(colors[i % colors.Length]));
        }

        /// <summary>
        /// Starts a scan as the scan button does and, when the scanner offers another batch,
        /// finishes it as the user would.
        /// </summary>
        private IList<string> Scan()
        {
            // Turned off so that the job does not stop at the file-name view, which nothing here
            // fills in.
            ConfigManager.shouldShowViewNameFile = false;
            LaunchUtility.StartScan();
            // Returns on whichever comes first: the job ending, or the repeat view offering
            // another batch. On timeout both stay unset, and the assert below fails after a
            // further wait.
            WaitHandle.WaitAny(new[] { _done.WaitHandle, _repeatShown.WaitHandle }, TimeSpan.FromSeconds(60));
            // Only when the repeat prompt is up and the job has not ended does the test finish
            // scanning, as a user declining another batch would.
            if (!_done.IsSet && _repeatShown.IsSet)
                BaseScanJob.currentScanJob.FinishScanning();
            Assert.True(_done.Wait(TimeSpan.FromSeconds(60)), "the scan job did not end");
            // A finished job must also clear currentScanJob so that the next scan can start a new
            // one.
            Assert.Null(BaseScanJob.currentScanJob);
            return _saved;
        }

        [Fact]
        public void ScannedPhotosAreSavedEnhancedAndTagged()
        {
            ConfigManager.photoPrefixSubject = "Beach";
            ConfigManager.photoPrefixYear = "1985";
            Feed("photo1.jpg", "photo2.jpg");

            var saved = Scan();

            // Year "1985" and subject "Beach" give the prefix "1985_Beach" for both the folder and
            // the files. Each page yields an original and an "_a" copy, numbered from 0001.
            var folder = Path.Combine(_photos, "1985_Beach");
            Assert.Equal(new[] { "1985_Beach_0001.jpg", "1985_Beach_0001_a.jpg", "1985_Beach_0002.jpg", "1985_Beach_0002_a.jpg" },
                saved.Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
            foreach (var path in saved)
            {
                Assert.Equal(folder, Path.GetDirectoryName(path));
                using (var stream = File.OpenRead(path))
                {
                    var meta = MetaDataEditor.GetCustomMetadata(stream);
                    Assert.True(meta.isScanned);
                    // Only the "_a" files carry the auto-enhance flag. The originals are flagged
                    // as scanned but not enhanced.
                    Assert.Equal(path.EndsWith("_a.jpg"), meta.isAutoEnh);
                }
                // A year alone is stored as 1 January of that year at midnight.
                Assert.Contains("1985:01:01 00:00:00", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(path)));
            }
            Assert.Empty(UiDoubles.errorMessages);
        }

        [Fact]
        public void BackSidesAndNumberingFollowTheLastSavedPhoto()
        {
            ConfigManager.photoPrefixSubject = "Album";
            var folder = Directory.CreateDirectory(Path.Combine(_photos, "Album")).FullName;
            // An empty file named with number 41 is enough for numbering to continue after it: the
            // two pages become 0042 and 0043.
            File.WriteAllBytes(Path.Combine(folder, "Album_0041_a.jpg"), new byte[0]);
            Feed("page1.jpg", "page1_b.jpg", "page2.jpg");

            var saved = Scan();

            // page1_b.jpg becomes the back of page 42, saved as Album_0042_b.jpg and also as
            // Album_0042_a_b.jpg. Ordinal sorting puts Album_0042.jpg before Album_0042_a.jpg
            // because '.' sorts before '_'.
            Assert.Equal(new[] { "Album_0042.jpg", "Album_0042_a.jpg", "Album_0042_a_b.jpg", "Album_0042_b.jpg", "Album_0043.jpg", "Album_0043_a.jpg" },
                saved.Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
            using (var stream = File.OpenRead(Path.Combine(folder, "Album_0042_b.jpg")))
                Assert.True(MetaDataEditor.GetCustomMetadata(stream).isBack);
            // The stored last number for the prefix follows the last saved page, 43.
            Assert.Equal(43, ConfigManager.GetFilePrefixLastNumber("Album"));
        }

        [Fact]
        public void EnhancementsAppliedToTheOriginalKeepOnlyTheEnhancedPhoto()
        {
            ConfigManager.photoPrefixSubject = "Applied";
            // With enhancements applied to the original, only the "_a" file should be saved and
            // the folder should hold nothing else. The setting is put back in finally so that it
            // does not reach the other tests.
            ConfigManager.isAutoEnhance = true;
            ConfigManager.shouldApplyEnchancementsToOriginal = true;
            Feed("photo1.jpg");
            try
            {
                var saved = Scan();

                Assert.Equal(new[] { "Applied_0001_a.jpg" }, saved.Select(Path.GetFileName));
                Assert.Equal(new[] { "Applied_0001_a.jpg" }, Directory.GetFiles(Path.Combine(_photos, "Applied")).Select(Path.GetFileName));
            }
            finally
            {
                ConfigManager.shouldApplyEnchancementsToOriginal = false;
            }
        }

        [Fact]
        public void NoScannerShowsTheLocalizedErrorAndEndsTheJob()
        {
            // Clearing the variable set by the constructor leaves no feed folder, so no scanner is
            // found. The job is expected to end with an empty list and exactly one English error
            // message.
            Environment.SetEnvironmentVariable(feedVariable, null);

            var saved = Scan();

            Assert.Empty(saved);
            Assert.Equal(new[] { "No supported scanner was found. Check that the scanner is connected and its driver is installed." }, UiDoubles.errorMessages);
        }

        [Fact]
        public void CancelDuringScanningStopsAfterTheCurrentPage()
        {
            ConfigManager.photoPrefixSubject = "Cancelled";
            Feed("a1.jpg", "a2.jpg", "a3.jpg", "a4.jpg", "a5.jpg", "a6.jpg");
            // Cancels when the scan progress view first reports 1. Each page saves an original and
            // an "_a" copy, so 2 to 4 files means one or two pages got through before the cancel
            // took effect. No repeat prompt and no error are expected.
            Action<string, int> cancelOnFirstPage = (view, progress) =>
            {
                if (view == "scan_progress" && progress == 1)
                    BaseScanJob.currentScanJob.CancelScanning();
            };
            UiDoubles.eventProgress += cancelOnFirstPage;
            try
            {
                var saved = Scan();

                Assert.InRange(saved.Count, 2, 4);
                Assert.False(_repeatShown.IsSet);
                Assert.Empty(UiDoubles.errorMessages);
            }
            finally
            {
                // eventProgress is static, so the handler is removed in finally, or it would fire
                // in later scans.
                UiDoubles.eventProgress -= cancelOnFirstPage;
            }
        }

        /// <summary>
        /// Talks to ScanService.exe directly, as ScanJob does, over one connection: a cancelled
        /// job and a job whose source failed to enable both leave the next job free to scan and
        /// end with ScanDone.
        /// </summary>
        [Fact]
        public void ServiceStartsEachJobCleanAfterACancelOrAFailedEnable()
        {
            Feed("photo1.jpg");
            // The test takes ScanJob's place: it opens the server side, starts ScanService.exe
            // with the listening port as its only argument, and accepts its connection.
            var server = new TransportServer();
            var reports = new BlockingCollection<object>();
            // Each TwainResponse goes into responsesQueue under its message number, where
            // SendMessageSync is expected to pick up the reply to its request. Any other message
            // is a report (error, update or done) and goes into the blocking collection.
            server.handleMessageDelegate += message =>
            {
                if (message.message is TwainResponse)
                    server.responsesQueue[message.messageNumber] = message.message;
                else
                    reports.Add(message.message);
            };
            server.InitializeConnection();
            var service = Process.Start(new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(typeof(ScanJob).Assembly.Location), "ScanService.exe"), server.listenerPort.ToString()) { UseShellExecute = false });
            server.AcceptClient();
            server.BeginReading("test server");
            // Sends a control-group request and waits for its answer. The response starts as an
            // empty TwainResponse, so an answer that never arrives yields default fields rather
            // than null.
            Func<TWAIN.DAT, TWAIN.MSG, string, TwainResponse> send = (dat, msg, memRef) =>
            {
                var response = new TwainResponse();
                server.SendMessageSync(new TwainRequest { dg = TWAIN.DG.CONTROL, dat = dat, msg = msg, sz_memRef = memRef }, answer => response = (TwainResponse)answer);
                return response;
            };
            try
            {
                // The identity of the first source comes back as a string in sz_memRef and is
                // passed back to open that source.
                var source = send(TWAIN.DAT.IDENTITY, TWAIN.MSG.GETFIRST, null).sz_memRef;
                // A cancel sent before OPENDS is expected to make that open return CANCEL, so the
                // source stays closed for the failing enable that follows.
                server.SendMessageAsync(new CancelScan());
                Assert.Equal(TWAINCSToolkit.STS.CANCEL, send(TWAIN.DAT.IDENTITY, TWAIN.MSG.OPENDS, source).sts);

                // Enabling a source that is not open fails and is reported as an error.
                Assert.NotEqual(TWAINCSToolkit.STS.SUCCESS, send(TWAIN.DAT.USERINTERFACE, TWAIN.MSG.ENABLEDS, "0,0").sts);
                Assert.True(reports.TryTake(out var error, TimeSpan.FromSeconds(10)));
                Assert.IsType<ErrorMessage>(error);

                // After the cancel and the failed enable, opening and enabling the same source
                // must succeed again.
                Assert.Equal(TWAINCSToolkit.STS.SUCCESS, send(TWAIN.DAT.IDENTITY, TWAIN.MSG.OPENDS, source).sts);
                Assert.Equal(TWAINCSToolkit.STS.SUCCESS, send(TWAIN.DAT.USERINTERFACE, TWAIN.MSG.ENABLEDS, "0,0").sts);
                Assert.True(reports.TryTake(out var update, TimeSpan.FromSeconds(30)));
                // One fed page should give one ScanUpdate, then ScanDone with a count of 1. The
                // scanned file is deleted once its update has been checked.
                File.Delete(Assert.IsType<ScanUpdate>(update).pathToScannedFoto);
                Assert.True(reports.TryTake(out var end, TimeSpan.FromSeconds(30)), "the job did not end");
                Assert.Equal(1, Assert.IsType<ScanDone>(end).scannedCount);
            }
            finally
            {
                // Disconnecting is expected to let the service exit. It gets 10 seconds before
                // being killed, so that no process outlives the test.
                server.Disconnect();
                if (!service.WaitForExit(10000))
                    service.Kill();
                service.Dispose();
            }
        }

        /// <summary>
        /// The photo folder can't be written (here /proc) and neither can any default in My
        /// Pictures (here below a file): starting a scan returns, starts no job, and leaves none
        /// behind.
        /// </summary>
        [Fact]
        public void UnwritablePhotoFolderWithNoWritableDefaultStartsNoJob()
        {
            // XDG_PICTURES_DIR is pointed at a plain file, so no pictures folder can be made below
            // it. The photo path is written straight into config.json and reloaded with Init.
            var file = Path.Combine(_photos, "file");
            File.WriteAllText(file, "");
            Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", file);
            var config = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(ConfigManager.pathToConfig));
            config["path_to_save_photo"] = "/proc";
            File.WriteAllText(ConfigManager.pathToConfig, config.ToString());
            ConfigManager.Init();
            ConfigManager.ClearCustomPrefixData();
            try
            {
                // Run on a task so that a hang shows up as a failed 60-second wait rather than
                // blocking the test run.
                var start = System.Threading.Tasks.Task.Run(() => ScanJob.StartScanJob());
                Assert.True(start.Wait(TimeSpan.FromSeconds(60)), "starting a scan hung");
                Assert.Null(start.Result);
                Assert.Null(BaseScanJob.currentScanJob);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", null);
                // Restoring the writable folder keeps the edited config from breaking later tests
                // that read the same config.json.
                Assert.True(ConfigManager.TrySetPathToSavePhoto(_photos));
            }
        }
    }
}
