/*
 * Tests for the static ConfigManager. They cover values that must survive a fresh Init and reach
 * the config file, restore points, the photo prefix built from subject, month and year, numbering
 * per prefix with its limit of a hundred, and a reset that keeps the language. Some tests set
 * values back at the end, because the static state and its file carry over into the tests that
 * follow.
 */
using System;
using System.IO;
using FastFotoCore.Config;
using Xunit;

namespace FastFoto.Tests
{
    public class ConfigManagerTests
    {
        public ConfigManagerTests()
        {
            // xUnit builds a new instance for each test, so every test begins by reloading the
            // settings and setting English.
            ConfigManager.Init();
            ConfigManager.language = "English";
        }

        [Fact]
        public void ValueWrittenSurvivesAFreshInit()
        {
            ConfigManager.shouldScanPhotoBack = true;
            // The expected read-back drops the colon and the slash, so "Holiday:2020/" comes back
            // as "Holiday2020".
            ConfigManager.defaultPhotoPrefixName = "Holiday:2020/";

            // A second Init reloads from the file, so the asserts below pass only if the setters
            // wrote through to it.
            ConfigManager.Init();

            Assert.True(ConfigManager.shouldScanPhotoBack);
            Assert.Equal("Holiday2020", ConfigManager.defaultPhotoPrefixName);
            Assert.Contains("should_scan_photo_back", File.ReadAllText(ConfigManager.pathToConfig));
            ConfigManager.shouldScanPhotoBack = false;
        }

        [Fact]
        public void RestoreFromLastPointUndoesChangesButKeepsRestorationKeys()
        {
            ConfigManager.isAutoEnhance = true;
            ConfigManager.CreateRestorePoint();
            ConfigManager.isAutoEnhance = false;
            ConfigManager.timeStartScanning = new DateTime(2001, 2, 3);
            ConfigManager.googleDriveFastFotoFolderId = "folder-1";
            Assert.True(ConfigManager.isConfigChanged);

            // Only isAutoEnhance goes back to the restore point's value. The scan start time and
            // the Google Drive folder id keep their new values.
            ConfigManager.RestoreFromLastPoint();

            Assert.True(ConfigManager.isAutoEnhance);
            Assert.Equal(new DateTime(2001, 2, 3), ConfigManager.timeStartScanning);
            Assert.Equal("folder-1", ConfigManager.googleDriveFastFotoFolderId);
            Assert.False(ConfigManager.isConfigChanged);
            // A change after the restore still reaches the file.
            ConfigManager.isAutoEnhance = false;
            ConfigManager.Init();
            Assert.False(ConfigManager.isAutoEnhance);
            ConfigManager.isAutoEnhance = true;
            ConfigManager.googleDriveFastFotoFolderId = "";
        }

        [Fact]
        public void PhotoPrefixNameDateTagAndNumbering()
        {
            ConfigManager.photoPrefixSubject = "Beach trip";
            ConfigManager.photoPrefixMonth = "july";
            ConfigManager.photoPrefixYear = "1985";

            // The year comes first, then the month with a capital letter, then the subject with
            // its space turned into an underscore. So 1985, july and "Beach trip" give
            // "1985_July_Beach_trip", a date tag of 1 July 1985 and the tags "Beach" and "trip".
            Assert.Equal("1985_July_Beach_trip", ConfigManager.actualPhotoPrefixName);
            Assert.Equal(new DateTime(1985, 7, 1), ConfigManager.dateTag);
            Assert.Equal(new[] { "Beach", "trip" }, ConfigManager.arrayPhotoTags);

            ConfigManager.SetFilePrefixLastNumber(ConfigManager.actualPhotoPrefixName, 7);
            Assert.Equal(7, ConfigManager.GetFilePrefixLastNumber("1985_July_Beach_trip"));
            Assert.Equal(0, ConfigManager.GetFilePrefixLastNumber("never_used"));

            // A year that can't be read clears the year, the month and the date tag.
            ConfigManager.photoPrefixYear = "85";
            Assert.Equal("", ConfigManager.photoPrefixYear);
            Assert.Null(ConfigManager.dateTag);
            Assert.Equal("Beach_trip", ConfigManager.actualPhotoPrefixName);

            ConfigManager.ClearCustomPrefixData();
            // Once the custom data is cleared, the prefix in use falls back to the default name.
            Assert.Equal(ConfigManager.defaultPhotoPrefixName, ConfigManager.actualPhotoPrefixName);
        }

        [Fact]
        public void ResetConfigKeepsOnlyTheLanguage()
        {
            ConfigManager.language = "French";
            ConfigManager.isConfigurationCompleted = true;
            ConfigManager.shouldScanPhotoBack = true;

            ConfigManager.ResetConfig();
            // Init after ResetConfig shows what reached the file: the language set before the
            // reset survives, while the completion flag and the back-scan choice are false again.
            ConfigManager.Init();

            Assert.Equal("French", ConfigManager.language);
            Assert.False(ConfigManager.isConfigurationCompleted);
            Assert.False(ConfigManager.shouldScanPhotoBack);
            ConfigManager.language = "English";
        }

        [Fact]
        public void OnlyTheLastHundredPrefixesKeepTheirNumber()
        {
            // This writes 101 prefixes, prefix0 to prefix100, numbered 1 to 101. The first one
            // written is the one dropped, so prefix0 reads 0 while prefix1 keeps 2.
            for (int i = 0; i <= 100; i++)
                ConfigManager.SetFilePrefixLastNumber("prefix" + i, i + 1);

            Assert.Equal(0, ConfigManager.GetFilePrefixLastNumber("prefix0"));
            Assert.Equal(2, ConfigManager.GetFilePrefixLastNumber("prefix1"));
            Assert.Equal(101, ConfigManager.GetFilePrefixLastNumber("prefix100"));
        }
    }
}
