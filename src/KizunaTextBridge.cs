/*
 * Swaps the strings returned by the KizunaMod book types for engine translations. The constructor
 * indexes every entry scoped "KizunaBook" by its English source. Attach checks the book types by
 * reflection and installs Harmony postfixes on the Text.Now getter and on the static two-string
 * Pick method. Both postfixes pass the English text to Resolve. Only one bridge can be attached at
 * a time, through the static current field, which Dispose clears along with the patches.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace BelbeNex.Traduction
{
    // Mémoire déjà construite par Kizuna : chaque texte String est relu, traduit par token, puis
    // l'original reste cache. Aucune donnée reseau ni couche Language globale n'est touchée.
    public sealed class KizunaTextBridge : IDisposable
    {
        /// <summary>
        /// Harmony id under which the patches are made and later removed by UnpatchSelf.
        /// </summary>
        const string PatchId = "com.belbenex.traductioncompetences.kizunatext";
        /// <summary>
        /// Static so the static postfixes can reach the attached instance.
        /// </summary>
        static KizunaTextBridge current;
        readonly TranslationEngine engine;
        readonly Func<bool> disabled;
        readonly Harmony harmony;
        /// <summary>
        /// English source text to token, compared ordinally; two entries with the same source make
        /// the constructor throw.
        /// </summary>
        readonly Dictionary<string, string> tokens = new Dictionary<string, string>(StringComparer.Ordinal);
        FieldInfo englishField;

        public KizunaTextBridge(TranslationEngine engine, IEnumerable<TranslationEntry> entries, Func<bool> disabled)
        {
            this.engine = engine;
            this.disabled = disabled;
            foreach (var entry in entries)
                if (entry.externalScope == "KizunaBook") tokens.Add(entry.source, entry.token);
            harmony = new Harmony(PatchId);
        }

        public bool Attach(Assembly assembly)
        {
            // Without scoped entries there is nothing to translate, so nothing is patched.
            if (assembly == null || tokens.Count == 0) return false;
            var book = assembly.GetType("KizunaMod.KizunaBook", false);
            var text = assembly.GetType("KizunaMod.KizunaBook+Text", false);
            if (book == null || text == null) return false;
            var now = text.GetProperty("Now", BindingFlags.Instance | BindingFlags.Public);
            englishField = text.GetField("en", BindingFlags.Instance | BindingFlags.Public);
            var pick = book.GetMethod("Pick", BindingFlags.Public | BindingFlags.Static,
                null, new [] { typeof(string), typeof(string) }, null);
            // Any mismatch in member type or shape returns false before anything is patched.
            if (now == null || now.PropertyType != typeof(string) || now.GetIndexParameters().Length != 0
                || now.GetGetMethod() == null || englishField == null || englishField.FieldType != typeof(string)
                || pick == null || pick.ReturnType != typeof(string))
                return false;
            // A second attach throws outside the try, leaving the first bridge's patches in place.
            if (current != null) throw new InvalidOperationException("Kizuna text bridge already attached");
            try
            {
                // current is set before patching so the postfixes work immediately. If a patch
                // throws, Dispose removes whatever was installed and clears current before
                // rethrowing.
                current = this;
                harmony.Patch(now.GetGetMethod(), postfix: new HarmonyMethod(typeof(KizunaTextBridge), nameof(TextPostfix)));
                harmony.Patch(pick, postfix: new HarmonyMethod(typeof(KizunaTextBridge), nameof(PickPostfix)));
                return true;
            }
            catch { Dispose(); throw; }
        }

        /// <summary>
        /// Keeps the original when translation is disabled, the English is null or unknown, or the
        /// engine returns the English unchanged. An engine result equal to the English therefore
        /// leaves the book's own returned text in place.
        /// </summary>
        public string Resolve(string english, string original)
        {
            if (disabled() || english == null) return original;
            if (!tokens.TryGetValue(english, out var token)) return original;
            var result = engine.Translate(token, english, false);
            return result == english ? original : result;
        }

        /// <summary>
        /// Harmony binds __instance and __result by name; the English comes from the instance's en
        /// field.
        /// </summary>
        static void TextPostfix(object __instance, ref string __result)
        {
            var bridge = current;
            if (bridge == null) return;
            try { __result = bridge.Resolve((string)bridge.englishField.GetValue(__instance), __result); }
            catch { }
        }

        /// <summary>
        /// __1 is Pick's second string argument under Harmony's index naming, used as the English
        /// text.
        /// </summary>
        static void PickPostfix(string __1, ref string __result)
        {
            var bridge = current;
            if (bridge == null) return;
            try { __result = bridge.Resolve(__1, __result); }
            catch { }
        }

        public void Dispose()
        {
            // Only the attached bridge unpatches, so disposing an unattached bridge or disposing
            // twice does nothing.
            if (ReferenceEquals(current, this))
            {
                harmony.UnpatchSelf();
                current = null;
            }
        }
    }
}
