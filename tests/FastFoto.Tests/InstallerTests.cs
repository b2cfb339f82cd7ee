using System;
using System.IO;
using System.Text;
using InstallerWinUi.Model;
using InstallerWinUi.Utility;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace FastFoto.Tests
{
    /// <summary>
    /// The installer's rules that need no WPF and no Burn engine.
    /// </summary>
    public class InstallerTests
    {
        [Theory]
        [InlineData(PackageState.Absent, Display.Full, LaunchAction.Install)]
        [InlineData(PackageState.Absent, Display.None, LaunchAction.Install)]
        [InlineData(PackageState.Present, Display.Full, LaunchAction.Uninstall)]
        [InlineData(PackageState.Present, Display.Embedded, LaunchAction.Uninstall)]
        [InlineData(PackageState.Present, Display.None, LaunchAction.Repair)]
        [InlineData(PackageState.Superseded, Display.Full, LaunchAction.Unknown)]
        [InlineData(PackageState.Obsolete, Display.None, LaunchAction.Unknown)]
        public void ActionFollowsPackageStateAndDisplay(PackageState state, Display display, LaunchAction expected)
        {
            Assert.Equal(expected, InstallUtility.CurentAction(state, display));
        }

        [Fact]
        public void LanguageOptionIsAnyArgumentHoldingSlashL()
        {
            Assert.True(InstallUtility.ContainsLanguageOption(new[] { "-quiet", "/LFrench" }));
            Assert.False(InstallUtility.ContainsLanguageOption(new[] { "-quiet", "/lfrench" }));
            Assert.False(InstallUtility.ContainsLanguageOption(new string[0]));
        }

        [Fact]
        public void ShortcutPointsAtTheProgramWithTheLanguageArgument()
        {
            var exe = InstallUtility.GetPathToFastFotoExe(Path.Combine("FastFoto", "FastFoto.exe"));
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "FastFoto", "FastFoto.exe"), exe);
            Assert.Equal("/abs/FastFoto.exe", InstallUtility.GetPathToFastFotoExe("/abs/FastFoto.exe"));

            var lnk = InstallUtility.GetPathToFastFotoLnk();
            Assert.EndsWith("FastFoto.lnk", lnk);
            try
            {
                File.WriteAllText(lnk, "left from an earlier install");
                InstallUtility.CreateShortcut("/abs/FastFoto.exe", "French");

                var content = Encoding.Unicode.GetString(File.ReadAllBytes(lnk));
                Assert.Contains("/abs/FastFoto.exe", content);
                Assert.Contains("/LFrench", content);
                Assert.DoesNotContain("earlier install", Encoding.ASCII.GetString(File.ReadAllBytes(lnk)));
            }
            finally
            {
                File.Delete(lnk);
            }
        }

        [Fact]
        public void InstallerTextsInBothLanguages()
        {
            LocalizationManager.Init();
            LocalizationManager.currentLanguage = "French";
            Assert.Equal("Réparer", LocalizationManager.GetLocalizedString("button_repair"));
            LocalizationManager.currentLanguage = "English";
            Assert.Equal("Repair", LocalizationManager.GetLocalizedString("button_repair"));
            Assert.Equal("missing key", LocalizationManager.GetLocalizedString("no_such_key"));
        }
    }
}
