/*
 * Provides the Game fixture and tests translation, the settings file, the options panel and the
 * KizunaBook texts through it. The Game constructor creates a config folder in a throwaway temp
 * directory, optionally writes a settings file, makes that directory current, adds Plugin to a
 * loader object and runs Start by reflection, then installs a fresh English language. Dispose
 * destroys the loader and removes the folder. The ModSettingsManager options, Language.english,
 * the ReInput controllers and Plugin's setting entries are static and outlive a Game, so the
 * constructor and Menu reset some of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BelbeNex.Traduction;
using KizunaMod;
using Rewired;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using RoR2.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Loads the plugin as the example does, in a working folder of its own, and unloads it.
    /// </summary>
    sealed class Game : IDisposable
    {
        /// <summary>
        /// The description token, with its English text and the French text the plugin is expected
        /// to return; Bond is an English KizunaBook text.
        /// </summary>
        internal const string Primary = "COMMANDO_PRIMARY_DESCRIPTION";
        internal const string Shoot = "Rapidly shoot an enemy for <style=cIsDamage>175% damage</style>.";
        internal const string Tire = "Tire rapidement sur un ennemi et inflige <style=cIsDamage>175% de dégâts</style>.";
        internal const string Bond = "Fight beside an ally to strengthen your bond.";
        /// <summary>
        /// A GUID in "N" format (32 hex digits, no hyphens) gives each Game its own folder, so
        /// config files never carry over.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "belbenex-" + Guid.NewGuid().ToString("N"));
        internal readonly GameObject Loader = new GameObject("BepInEx_Manager");
        internal readonly Plugin Plugin;

        internal Game(string settings = null)
        {
            Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
            // Written before the plugin starts, so Start reads it instead of writing defaults.
            if (settings != null) File.WriteAllText(SettingsPath, settings);
            // Must come before the plugin starts; the tests find its settings file under this
            // folder.
            Directory.SetCurrentDirectory(folder);
            // Drops options left by an earlier Game, so Options[Guid] holds only this start's
            // entries.
            ModSettingsManager.Options.Clear();
            // Touching the KizunaBook assembly loads it before the plugin starts.
            Assert.NotNull(typeof(KizunaBook).Assembly); // the soft dependency is loaded
            Plugin = Loader.AddComponent<Plugin>();
            Call(Plugin, "Start");
            // Replaced after Start, so the translation tests show it also reaches a language
            // created later. Only two tokens are defined.
            Language.english = new Language(new Dictionary<string, string> { [Primary] = Shoot, ["COMMANDO_BODY_NAME"] = "Commando" });
        }

        internal string SettingsPath => Path.Combine(folder, "BepInEx", "config", Plugin.Guid + ".cfg");

        internal static object Call(object target, string method, params object[] arguments)
        {
            // Finds an instance method of any visibility by name. A missing name gives a
            // NullReferenceException, an overloaded one an AmbiguousMatchException, and errors
            // inside the method arrive wrapped in a TargetInvocationException.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, arguments);
        }

        /// <summary>Rewired notifies an event system that a controller was the last one used.</summary>
        internal static MPEventSystem.InputSource Notify(MPEventSystem events, Controller controller)
        {
            Call(events, "OnLastActiveControllerChanged", events.player, controller);
            return events.currentInputSource;
        }

        /// <summary>An event system whose player has a mouse and a keyboard, with a menu open.</summary>
        internal static MPEventSystem Menu()
        {
            var events = new GameObject("MPEventSystem").AddComponent<MPEventSystem>();
            events.player = new Player();
            events.player.controllers.hasMouse = events.player.controllers.hasKeyboard = true;
            ReInput.controllers.Mouse = new Rewired.Mouse();
            ReInput.controllers.Keyboard = new Rewired.Keyboard();
            // One cursor opener stands for an open menu; MenuTests sets it to zero for none.
            events.cursorOpenerCount = 1;
            return events;
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(Loader);
            // Leaves the folder first, since Windows will not delete a process's current
            // directory.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(folder, true);
        }
    }

    public class PluginTests
    {
        [Fact]
        public void GameTextsComeBackInFrench()
        {
            using (new Game())
            {
                Assert.Equal(Game.Tire, Language.english.GetLocalizedStringByToken(Game.Primary));
                var spanish = new Language(new Dictionary<string, string> { [Game.Primary] = "Dispara rápidamente." });
                // A language that is not English also gets the French text for the same token.
                Assert.Equal(Game.Tire, spanish.GetLocalizedStringByToken(Game.Primary));
                // A token with no French text passes through unchanged.
                Assert.Equal("Commando", Language.english.GetLocalizedStringByToken("COMMANDO_BODY_NAME"));
            }
        }

        [Fact]
        public void SettingsFileIsWrittenAndReadAtTheNextStart()
        {
            using (var game = new Game())
            {
                string text = File.ReadAllText(game.SettingsPath);
                Assert.Contains("[Translation]", text);
                Assert.Contains("DisableTranslation = false", text);
                Assert.Contains("StableMenuInput = true", text);
                Assert.Contains("ShowMenuCredit = true", text);
            }
            // A pre-written value is read back at start.
            using (new Game("[Translation]\nShowMenuCredit = false\n"))
                Assert.False(Plugin.ShowCredit.Value);
            // With this entry as the only key, DisableTranslation reads true and the description
            // stays in English.
            using (new Game("[Translation]\nPour Bastien = true\n"))
            {
                Assert.True(Plugin.DisableTranslation.Value);
                Assert.Equal(Game.Shoot, Language.english.GetLocalizedStringByToken(Game.Primary));
            }
        }

        [Fact]
        public void OptionsPanelHoldsThreeCheckboxesBoundToTheSettings()
        {
            using (new Game())
            {
                Assert.False(string.IsNullOrEmpty(ModSettingsManager.Descriptions[Plugin.Guid]));
                // Cast throws if any option is not a checkbox; the order of the entries is
                // asserted next.
                var boxes = ModSettingsManager.Options[Plugin.Guid].Cast<CheckBoxOption>().ToArray();
                Assert.Equal(new[] { Plugin.DisableTranslation, Plugin.StableMenuInput, Plugin.ShowCredit }, boxes.Select(b => b.Entry));
                // Turning translation off takes effect at once, without a restart.
                boxes[0].Entry.Value = true;
                Assert.Equal(Game.Shoot, Language.english.GetLocalizedStringByToken(Game.Primary));
            }
        }

        [Fact]
        public void KizunaTextsAreTranslatedUntilUnload()
        {
            // Made before the plugin loads, so the same event system is checked again after
            // unload.
            var events = Game.Menu();
            using (new Game())
            {
                Assert.Equal("Combattez aux côtés d'un allié pour renforcer votre lien.", new KizunaBook.Text { en = Game.Bond }.Now);
                Assert.Equal("Combattez aux côtés d'un allié pour renforcer votre lien.", KizunaBook.Pick("?", Game.Bond));
                // An English text with no French counterpart is returned as given.
                Assert.Equal(Game.Shoot, new KizunaBook.Text { en = Game.Shoot }.Now);
                Plugin.DisableTranslation.Value = true;
                Assert.Equal(Game.Bond, KizunaBook.Pick("?", Game.Bond));
            }
            // After Dispose, KizunaBook texts and the English language return English.
            Assert.Equal(Game.Bond, new KizunaBook.Text { en = Game.Bond }.Now);
            Assert.Equal(Game.Shoot, Language.english.GetLocalizedStringByToken(Game.Primary));
            // Even with the menu still open, the keyboard now takes over after a joystick, unlike
            // the gamepad-priority test while the plugin is loaded.
            Game.Notify(events, new Controller(ControllerType.Joystick));
            Assert.Equal(MPEventSystem.InputSource.MouseAndKeyboard, Game.Notify(events, ReInput.controllers.Keyboard));
        }
    }
}
