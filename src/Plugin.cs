/*
 * BepInEx entry point. Awake binds settings, loads embedded JSON entries into a TranslationEngine
 * and hooks Language.GetLocalizedStringByToken. If that first block fails, it logs the stage and
 * leaves engine null, which skips everything else. The option checkboxes, the menu input guard and
 * the credit component are each set up in their own try, so one failing leaves the others working.
 * Start attaches the Kizuna bridge if the book type is loaded, and OnDestroy undoes the hook and
 * disposes the helpers.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using RoR2;
using UnityEngine;

namespace BelbeNex.Traduction
{
    /// <summary>
    /// JsonUtility only fills serializable types through public fields, so the field names must
    /// match the JSON keys.
    /// </summary>
    [Serializable]
    public sealed class TranslationSet
    {
        public TranslationEntry[] entries;
    }

    [Serializable]
    public sealed class TranslationEntry
    {
        /// <summary>
        /// An externalScope of "KizunaBook" routes the entry to KizunaTextBridge by its source
        /// text.
        /// </summary>
        public string token, source, french, package, version, externalScope;
        public bool rawToken, allowTemplate, suffixOnly;
    }

    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.Zerneas.KizunaMod", BepInDependency.DependencyFlags.SoftDependency)]
    [R2API.Utils.NetworkCompatibility(R2API.Utils.CompatibilityLevel.NoNeedForSync,
        R2API.Utils.VersionStrictness.DifferentModVersionsAreOk)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.belbenex.traductioncompetences";
        public const string Name = "BelbeNex — Traduction des compétences";
        public const string Version = "0.15.0";

        /// <summary>
        /// Static so MenuCredit and the lambdas can read the current values.
        /// </summary>
        internal static ConfigEntry<bool> DisableTranslation;
        internal static ConfigEntry<bool> ShowCredit;
        internal static ConfigEntry<bool> StableMenuInput;
        TranslationEngine engine;
        TranslationEntry[] entries;
        KizunaTextBridge kizuna;
        MenuInputGuard menuInput;
        /// <summary>
        /// These two counters cap each kind of debug message at three.
        /// </summary>
        int translatedSamples;
        int unmatchedSamples;

        void Awake()
        {
            // Names the step in progress for the error log.
            string stage = "configuration";
            try
            {
                var settings = TranslationSettings.Bind(Config);
                DisableTranslation = settings.Disable;
                ShowCredit = settings.Credit;
                StableMenuInput = settings.Menu;
                stage = "données embarquées";
                // If the resource name does not match, the stream is null and the StreamReader
                // constructor throws, which the catch below reports.
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BelbeNex.Traduction.entries.json"))
                using (var reader = new StreamReader(stream))
                {
                    var set = JsonUtility.FromJson<TranslationSet>(reader.ReadToEnd());
                    entries = set.entries; engine = new TranslationEngine(entries);
                }
                stage = "raccord de langue";
                // Hooked last, so the hook only exists once the engine has loaded.
                On.RoR2.Language.GetLocalizedStringByToken += Translate;
            }
            catch (Exception error)
            {
                Logger.LogError("Initialisation VF interrompue (" + stage + ") : " + error);
                // A null engine turns Start and Translate into pass-throughs.
                engine = null;
                return;
            }
            try
            {
                ModSettingsManager.SetModDescription(
                    "Descriptions de compétences en français. Noms conservés. Local uniquement / Client-side only. The first checkbox restores original texts.",
                    Guid, Name);
                ModSettingsManager.AddOption(new CheckBoxOption(DisableTranslation, new CheckBoxConfig
                {
                    name = "Pour ce cher Bastien",
                    description = TranslationSettings.DisableDescription
                }), Guid, Name);
                ModSettingsManager.AddOption(new CheckBoxOption(StableMenuInput, new CheckBoxConfig
                {
                    name = "Garder la priorité à la manette",
                    description = "Dans les menus, relâcher la manette ne réactive pas la souris. Un vrai mouvement, clic ou appui clavier reprend la main. Sans effet sur les commandes en partie."
                }), Guid, Name);
                ModSettingsManager.AddOption(new CheckBoxOption(ShowCredit, new CheckBoxConfig
                {
                    name = "Crédit à l'accueil",
                    description = "Affiche le crédit violet à l'accueil."
                }), Guid, Name);
            }
            catch (Exception error)
            {
                Logger.LogError("Options VF indisponibles, moteur de traduction toujours actif : " + error);
            }
            try
            {
                // The lambda reads the option on every call, so toggling it takes effect without
                // rebuilding the guard.
                menuInput = new MenuInputGuard(() => StableMenuInput.Value,
                    message => Logger.LogDebug(message));
                Logger.LogInfo("Protection de priorité manette dans les menus : " + StableMenuInput.Value);
            }
            catch (Exception error)
            {
                Logger.LogError("Protection menus indisponible : " + error);
            }
            // Added to the plugin's own GameObject, so it is destroyed along with the plugin.
            try { gameObject.AddComponent<MenuCredit>(); }
            catch (Exception error) { Logger.LogWarning("Crédit non affiché : " + error.Message); }
            Logger.LogInfo(engine.Count + " règles de traduction chargées ; aucun changement de gameplay ou de réseau. " +
                "Désactivation locale=" + DisableTranslation.Value);
        }

        void Start()
        {
            // Nothing to bridge when Awake failed to load the engine.
            if (engine == null) return;
            try
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // Only an assembly that defines the book type is handed to the bridge; the
                    // search stops at the first one.
                    if (assembly.GetType("KizunaMod.KizunaBook", false) == null) continue;
                    kizuna = new KizunaTextBridge(engine, entries, () => DisableTranslation.Value);
                    if (!kizuna.Attach(assembly)) break;
                    Logger.LogInfo("Raccord local des descriptions Kizuna actif.");
                    break;
                }
            }
            catch (Exception error)
            {
                Logger.LogWarning("Kizuna conserve ses textes d'origine : " + error.Message);
                // A bridge that failed partway is disposed so no patches remain.
                if (kizuna != null) kizuna.Dispose();
                kizuna = null;
            }
        }

        string Translate(On.RoR2.Language.orig_GetLocalizedStringByToken orig, Language language, string token)
        {
            // The game's text is fetched first, so the engine works on whatever the lookup,
            // including other hooks, produced.
            string translated = orig(language, token);
            if (engine == null) return translated;
            try
            {
                string result = engine.Resolve(token, translated, DisableTranslation.Value,
                    () => Language.english != null && !ReferenceEquals(Language.english, language) ? orig(Language.english, token) : null);
                if (result != translated && translatedSamples < 3)
                {
                    translatedSamples++;
                    Logger.LogDebug("VF appliquée : " + token);
                }
                else if (result == translated && !DisableTranslation.Value && engine.Knows(token) && unmatchedSamples < 3)
                {
                    unmatchedSamples++;
                    Logger.LogDebug("VF : token connu, texte courant non reconnu ou déjà traduit : " + token);
                }
                return result;
            }
            catch (Exception error)
            {
                Logger.LogWarning("Texte d'origine conservé pour " + token + " : " + error.Message);
                // On any error the game's own text is returned unchanged.
                return translated;
            }
        }

        void OnDestroy()
        {
            // Removes the language hook, then disposes the bridge and the menu guard if they were
            // created.
            On.RoR2.Language.GetLocalizedStringByToken -= Translate;
            if (kizuna != null) kizuna.Dispose();
            if (menuInput != null) menuInput.Dispose();
        }
    }
}
