/*
 * Tests how the shared UiManager singleton records views shown on windows, and how
 * LaunchUtility.StartScan refuses or defers a scan. Each test reads static state (config flags,
 * the current scan job, the UiManager instance), so the constructor reinitialises config and the
 * UI doubles first.
 */
using FastFotoCore;
using FastFotoCore.Config;
using FastFotoCore.ScanJob;
using FastFotoCore.Ui;
using Xunit;

namespace FastFoto.Tests
{
    public class UiManagerTests
    {
        public UiManagerTests()
        {
            // xUnit creates a new instance for each test, so this setup runs before every test,
            // and setting English makes the error text asserted below match.
            ConfigManager.Init();
            ConfigManager.language = "English";
            UiDoubles.Init();
        }

        [Fact]
        public void ShownViewIsRecordedUntilItsWindowHides()
        {
            var ui = UiManager.instance;
            ui.ShowView("scan_repeat", "window_scan", 3);
            ui.ShowWindow("window_scan");

            Assert.True(ui.GetIsViewShownOnWindow("scan_repeat", "window_scan"));
            Assert.False(ui.GetIsViewShownOnWindow("scan_progress", "window_scan"));

            ui.HideWindow("window_scan");
            Assert.False(ui.GetIsViewShownOnWindow("scan_repeat", "window_scan"));
        }

        [Fact]
        public void ScanIsRefusedWhileAPhotoIsEdited()
        {
            // The flag is static, so the finally block clears it even if StartScan throws.
            LaunchUtility.isPhotoRotating = true;
            try
            {
                LaunchUtility.StartScan();
            }
            finally
            {
                LaunchUtility.isPhotoRotating = false;
            }

            Assert.Equal(new[] { "Please wait until the current photo operation is finished." }, UiDoubles.errorMessages);
            Assert.Null(BaseScanJob.currentScanJob);
            Assert.False(UiManager.instance.GetIsWindowOpen("window_scan"));
        }

        [Fact]
        public void ScanWaitsForANameWhenTheNameViewIsOn()
        {
            ConfigManager.shouldShowViewNameFile = true;

            LaunchUtility.StartScan();

            Assert.True(UiManager.instance.GetIsViewShownOnWindow("scan_name_file", "window_scan"));
            Assert.True(UiManager.instance.GetIsWindowOpen("window_scan"));
            Assert.Null(BaseScanJob.currentScanJob);
            // Closes the window this test opened on the shared UiManager instance.
            UiManager.instance.HideWindow("window_scan");
        }
    }
}
