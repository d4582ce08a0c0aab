/*
 * Binds three on/off settings in one section of the mod's config file. The default for disabling
 * translation comes from an older key read straight from the file text, so a value saved under
 * that key carries over when the new key is first created.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using BepInEx.Configuration;

namespace BelbeNex.Traduction
{
    internal sealed class TranslationSettings
    {
        internal const string Section = "Translation";
        internal const string DisableKey = "DisableTranslation";
        internal const string CreditKey = "ShowMenuCredit";
        internal const string MenuKey = "StableMenuInput";
        internal const string DisableTitle = "Pour ce feuj de Bastien";
        internal const string DisableDescription = "Désactive la traduction.";
        internal ConfigEntry<bool> Disable;
        internal ConfigEntry<bool> Credit;
        internal ConfigEntry<bool> Menu;

        /// <summary>
        /// Looks for a whole line setting the older key to true or false, case-insensitively; it
        /// returns false when the file is missing, unreadable or lacks the key.
        /// </summary>
        static bool LegacyDisable(ConfigFile config)
        {
            bool value = false;
            try
            {
                if(File.Exists(config.ConfigFilePath))
                {
                    string text = File.ReadAllText(config.ConfigFilePath);
                    var m = Regex.Match(text, @"(?m)^Pour Bastien\s*=\s*(true|false)\s*$", RegexOptions.IgnoreCase);
                    if(m.Success) bool.TryParse(m.Groups[1].Value, out value);
                }
            }
            catch(IOException) { } catch(UnauthorizedAccessException) { }
            return value;
        }

        /// <summary>
        /// The old value only counts as a default, so it has no effect once the new key already
        /// exists; both other settings default to true.
        /// </summary>
        internal static TranslationSettings Bind(ConfigFile config)
        {
            return new TranslationSettings
            {
                Disable = config.Bind(Section, DisableKey, LegacyDisable(config), DisableDescription),
                Menu = config.Bind(Section, MenuKey, true, "Conserve la priorité manette dans les menus jusqu’à un vrai mouvement, clic ou appui clavier. Indépendant de la traduction."),
                Credit = config.Bind(Section, CreditKey, true, "Affiche le crédit violet à l'accueil quand un emplacement libre est disponible.")
            };
        }
    }
}
