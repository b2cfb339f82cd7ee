using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;
using Newtonsoft.Json.Linq;
using FastFotoCore.Config;

namespace FastFotoCore.Localization
{
    public static class LocalizationManager
    {
        /// <summary>
        /// Initialised with an empty handler so it can be raised without a null check.
        /// </summary>
        public static event Action eventLanguageChanged = () => { };
        public static string[] allLanguages => new[] { "English", "French" };
        public static Dictionary<string, string> dictLanguageAbbreviations =>
            new Dictionary<string, string>() { { "English", "en" }, { "French", "fr" } };
        public static readonly string defaultLanguage = "English";
        private static Dictionary<string, JObject> _jsonObjects = new Dictionary<string, JObject>();

        /// <summary>
        /// Parses and caches the resource file per language on first use, under the configured
        /// name, so an unknown language is served the default one. Null when the resource is
        /// missing. Locked, since the notifiers' timer threads ask for strings too.
        /// </summary>
        private static JObject jsonObject
        {
            get
            {
                lock (_jsonObjects)
                {
                    if (!_jsonObjects.ContainsKey(ConfigManager.language))
                        ParseJSon();

                    _jsonObjects.TryGetValue(ConfigManager.language, out var result);
                    return result;
                }
            }
        }

        /// <summary>
        /// The installer starts the program with "/L" and its own language, e.g. "/LFrench": a
        /// language listed in allLanguages becomes the configured one, anything else changes nothing.
        /// </summary>
        public static void TrySetLanguageFromArguments(string[] args)
        {
            foreach (var arg in args.Where(arg => arg.StartsWith("/L") && allLanguages.Contains(arg.Substring(2))))
                ConfigManager.language = arg.Substring(2);
        }

        public static void ChangeLanguage()
        {
            eventLanguageChanged();
        }

        /// <summary>
        /// Returns the literal "missing key" for any key that is absent, so callers cannot tell a
        /// missing entry from that text.
        /// </summary>
        public static string GetLocalizedString(string key)
        {
            string result = "missing key";
            JToken value;
            if (jsonObject?.TryGetValue(key, out value) == true)
            {
                result = (string)value;
            }
            return result;
        }

        public static bool HasKey(string key)
        {
            JToken value;
            return jsonObject?.TryGetValue(key, out value) == true;
        }

        private static void ParseJSon()
        {
            Log.Debug("localization", "Parsing Json for language: {0}.", ConfigManager.language);

            var assembly = Assembly.GetExecutingAssembly();

            var language = ConfigManager.language;
            // Only names listed in allLanguages map to a resource. Anything else falls back to
            // English.
            if (!allLanguages.Contains(language))
                language = defaultLanguage;

            // The resource name is built from this assembly's name and read from it, e.g.
            // "FastFotoCore.Resources.French.txt".
            var resourceName = $"{assembly.GetName().Name}.Resources.{language}.txt";
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                // If the resource is missing, nothing is cached and the caller gets null.
                if (stream != null)
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        var result = reader.ReadToEnd();
                        _jsonObjects[ConfigManager.language] = JObject.Parse(result);
                    }
                }
            }
        }
    }
}
