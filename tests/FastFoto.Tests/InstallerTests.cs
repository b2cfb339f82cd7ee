/*
 * Tests installer rules that run without WPF or the Burn engine. They cover the launch action
 * chosen from package state and display, the /L language option, the shortcut written to the
 * all-users folder, and the installer texts in French and English.
 */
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
        [InlineData(PackageState.Present, Display.Full, LaunchAction.Uninstall)]
        [InlineData(PackageState.Present, Display.None, LaunchAction.Repair)]
        [InlineData(PackageState.Superseded, Display.Full, LaunchAction.Unknown)]
        public void ActionFollowsPackageStateAndDisplay(PackageState state, Display display, LaunchAction expected)
        {
            // Absent with full display installs, present with full display uninstalls, present
            // with no display repairs, and superseded gives Unknown.
            Assert.Equal(expected, InstallUtility.CurrentAction(state, display));
        }

        [Fact]
        public void LanguageOptionIsAnyArgumentHoldingSlashL()
        {
            Assert.True(InstallUtility.ContainsLanguageOption(new[] { "-quiet", "/LFrench" }));
            // The match is case sensitive, so /lfrench doesn't count, and an empty argument list
            // has no option.
            Assert.False(InstallUtility.ContainsLanguageOption(new[] { "-quiet", "/lfrench" }));
            Assert.False(InstallUtility.ContainsLanguageOption(new string[0]));
        }

        /// <summary>
        /// Writes and removes FastFoto.lnk in the all-users application data folder, as the installer does.
        /// </summary>
        [Fact]
        public void ShortcutStartsTheProgramWithTheInstallersLanguage()
        {
            var lnk = InstallUtility.GetPathToFastFotoLnk();
            Assert.EndsWith("FastFoto.lnk", lnk);
            try
            {
                InstallUtility.CreateShortcut("/abs/FastFoto.exe", "French");

                // The link's counted strings: the target, its arguments, then its icon.
                var content = Encoding.Unicode.GetString(File.ReadAllBytes(lnk));
                Assert.Contains("/abs/FastFoto.exe\u0008/LFrench\u0011/abs/FastFoto.exe", content);
            }
            finally
            {
                // The delete is in finally so the shortcut is removed even after a failed assert.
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
            // An unknown key is expected to give back the text "missing key".
            Assert.Equal("missing key", LocalizationManager.GetLocalizedString("no_such_key"));
        }
    }
}
