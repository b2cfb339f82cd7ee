/*
 * Keeps the installer's display strings in two static tables, one per language, with the same keys
 * in each. Init builds a map from language name to table. GetLocalizedString then looks up a key
 * in the table named by currentLanguage. Init must run first, because the map is null until then
 * and any lookup would throw a NullReferenceException.
 */
using System.Collections.Generic;

namespace InstallerWinUi.Model
{
    /// <summary>
    /// This class is brains of localization. 
    /// All strings have here a key in dictionary.
    /// </summary>
    public static class LocalizationManager
    {
        /// <summary>
        /// Must equal one of the keys that Init registers ("English" or "French"). Any other value
        /// makes the indexer in GetLocalizedString throw a KeyNotFoundException instead of
        /// returning "missing key".
        /// </summary>
        public static string currentLanguage = "English";

        /// <summary>
        /// Builds a new array on every read, so a caller that changes the returned array does not
        /// affect later reads. Its entries are the same language names that Init uses as map keys.
        /// </summary>
        public static string[] allLanguages
        {
            get
            {
                return new string[]
                {
                    "English",
                    "French"
                };
            }
        }

        /// <summary>
        /// Uses the default string comparer, so lookups are exact and case-sensitive: callers must
        /// pass each key spelled exactly as written here. The French table has the same 18 keys, so
        /// switching languages does not turn any of these lookups into "missing key".
        /// </summary>
        private static readonly Dictionary<string, string> _english = new Dictionary<string, string>()
        {
            { "button_uninstall", "Uninstall" },
            { "button_repair", "Repair" },
            { "button_ok", "OK" },
            { "button_yes", "Yes" },
            { "button_no", "No" },
            { "button_cancel", "Cancel" },
            { "button_retry", "Retry" },
            { "label_install", "Installing... "},
            { "label_uninstall", "Uninstalling... "},
            { "label_repair", "Repair..."},
            { "instal_header", "MIVOLIX FastFoto Setup"},
            { "quit_question", "Are you sure you want to cancel Mivolix FastFoto setup?" },
            { "cancel_setup", "Cancel FastFoto Setup" },
            { "repair_succsess", "FastFoto was repaired successfully."},
            { "photo_scanning", "Scanning photos is only the beginning...\n\n"
            + "Your scanner also includes software to:\n"
            + "• Scan documents and save to your computer, or upload directly to the cloud, email, and more\n"
            + "• Convert scanned documents into editable text and searchable PDFs\n"
            + "• Customize your scans with advanced settings and features\n\n"
            + "Launch your FastFoto software for more information."},
            { "repair_queston", "FastFoto is already installed on your computer. Please select the option below."},
            { "new_version_installed", "A more recent version of FastFoto is already installed on your computer.\n"
                                        + "You must uninstall the current version before installing an earlier version."},
            {"please_wait", "This may take several minutes. Please wait..."}
        };

        /// <summary>
        /// Mirrors the English keys one for one. A key added to only one table returns "missing
        /// key" whenever the other language is current.
        /// </summary>
        private static readonly Dictionary<string, string> _french = new Dictionary<string, string>()
        {
            { "button_uninstall", "Désinstaller" },
            { "button_repair", "Réparer" },
            { "button_ok", "OK" },
            { "button_yes", "Oui" },
            { "button_no", "Non" },
            { "button_cancel", "Annuler" },
            { "button_retry", "Réessayer" },
            { "label_install", "En cours d'installation... "},
            { "label_uninstall", "Désinstaller... "},
            { "label_repair", "Réparer..."},
            { "instal_header", "Installation d'MIVOLIX FastFoto"},
            { "quit_question", "Êtes-vous sûr(e) de vouloir annuler l'installation d'Mivolix FastFoto?" },
            { "cancel_setup", "Annulation de l'installation de FastFoto" },
            { "repair_succsess", "FastFoto a été réparé avec succès."},
            { "photo_scanning", "Profitez de bien plus que la numérisation photo...\n\n"
            + "Votre scanner comprend aussi des logiciels pour :\n"
            + "• Numériser vos documents et les sauvegarder vers votre ordinateur ou les téléverser directement vers le nuage, un courriel ou autre.\n"
            + "• Convertir vos documents numérisés en texte modifiable et en PDF consultables. \n"
            + "• Personnaliser vos numérisations avec des fonctionnalités et des paramètres avancés. \n\n"
            + "Lancez votre logiciel FastFoto pour plus d'informations."},
            { "repair_queston", "FastFoto est déjà installé sur votre ordinateur. Sélectionnez une option ci-dessous."},
            { "new_version_installed", "Une version plus récente de FastFoto est déjà installée sur votre ordinateur.\n" 
                                        + "Vous devez désinstaller la version actuelle avant d'installer une version antérieure."},
            {"please_wait", "Cela pourrait prendre plusieurs minutes. Veuillez patienter..."}
        };

        /// <summary>
        /// Stays null until Init assigns it.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> localization;

        /// <summary>
        /// Initializes method. Currently needs to be called from bootstrapper application class, which is far from perfect.
        /// </summary>
        public static void Init()
        {
            // Each call replaces the map with a new one, but the map holds references to the same
            // two static tables rather than copies.
            localization = new Dictionary<string, Dictionary<string, string>>()
            {
                {"English", _english},
                {"French", _french }
            };
        }

        /// <summary>
        /// Returns translation based on key and language.
        /// If key is not present in current language, it returns "missing key" string.
        /// </summary>
        /// <param name="key"> Desired key </param>
        /// <returns>Localized string</returns>
        public static string GetLocalizedString(string key)
        {
            // This fallback is returned when the key is absent from the current table. For
            // example, with currentLanguage "French", "button_yes" gives "Oui", but "button_Yes"
            // gives "missing key".
            var result = "missing key";
            // A null key makes ContainsKey throw an ArgumentNullException rather than reach the
            // fallback.
            if (localization[currentLanguage].ContainsKey(key))
            {
                result = localization[currentLanguage][key];
            }
            return result;
        }
    }

}
