/*
 * Checks string lookup in the localization layer against the language held in ConfigManager, which
 * each test sets directly before looking keys up. The lookups read that static setting, so each
 * test that changes it puts "English" back at its end, keeping the other tests that share the
 * state predictable. The last test reads each language's embedded JSON resource and compares the
 * sorted key names of the first two languages.
 */
using System.IO;
using System.Linq;
using FastFotoCore.Config;
using FastFotoCore.Localization;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FastFoto.Tests
{
    public class LocalizationManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test method, so ConfigManager.Init
        /// runs before each test.
        /// </summary>
        public LocalizationManagerTests()
        {
            ConfigManager.Init();
        }

        [Fact]
        public void KeyIsLocalizedInTheChosenLanguage()
        {
            ConfigManager.language = "English";
            Assert.Equal("Cancel", LocalizationManager.GetLocalizedString("button_cancel"));

            ConfigManager.language = "French";
            Assert.Equal("Annuler", LocalizationManager.GetLocalizedString("button_cancel"));
            Assert.True(LocalizationManager.HasKey("PAPERJAM"));

            // A language that isn't listed is served the default one.
            ConfigManager.language = "German";
            Assert.Equal("Cancel", LocalizationManager.GetLocalizedString("button_cancel"));
            ConfigManager.language = "English";
        }

        [Fact]
        public void InstallersLanguageArgumentChoosesTheLanguage()
        {
            ConfigManager.language = "English";
            // A language is named after "/L". "German" is not a known language, so the setting is
            // expected to stay "English", and the other argument leaves it alone.
            LocalizationManager.TrySetLanguageFromArguments(new[] { "/LGerman", "/StartEvent" });
            Assert.Equal("English", ConfigManager.language);

            LocalizationManager.TrySetLanguageFromArguments(new[] { "/LFrench" });
            Assert.Equal("Annuler", LocalizationManager.GetLocalizedString("button_cancel"));
            ConfigManager.language = "English";
        }

        [Fact]
        public void MissingKeyGivesMissingKeyText()
        {
            ConfigManager.language = "English";
            Assert.False(LocalizationManager.HasKey("no_such_key"));
            Assert.Equal("missing key", LocalizationManager.GetLocalizedString("no_such_key"));
        }

        [Fact]
        public void BothLanguagesHoldTheSameKeys()
        {
            var assembly = typeof(LocalizationManager).Assembly;
            // Each resource is a JSON object named FastFotoCore.Resources.{language}.txt. Its
            // property names are sorted so that the comparison below ignores the order of keys in
            // the files.
            var keys = LocalizationManager.allLanguages.Select(language =>
            {
                using (var reader = new StreamReader(assembly.GetManifestResourceStream($"FastFotoCore.Resources.{language}.txt")))
                    return JObject.Parse(reader.ReadToEnd()).Properties().Select(p => p.Name).OrderBy(n => n).ToArray();
            }).ToArray();

            // Assert.Equal on two arrays compares them element by element, so a key present in
            // only one file, or spelled differently, fails here.
            Assert.Equal(keys[0], keys[1]);
        }
    }
}
