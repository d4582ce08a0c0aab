// Stand-in for the game's own classes (RoR2) and for the hook assembly that exposes them as events
// (On.*): the text lookup, the menus' event system and the main menu. The host sets their values and
// calls the event system's private methods by reflection, as the game and Rewired would.
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

namespace RoR2
{
    public class Language
    {
        public static Language english;
        readonly Dictionary<string, string> strings;
        public Language(Dictionary<string, string> strings) { this.strings = strings; }

        public string GetLocalizedStringByToken(string token)
        {
            return On.RoR2.Language.Chain((self, key) => self.strings.TryGetValue(key, out var text) ? text : key)(this, token);
        }
    }
}

namespace RoR2.UI
{
    public class MPEventSystem : MonoBehaviour
    {
        public enum InputSource { MouseAndKeyboard, Gamepad }
        public InputSource currentInputSource;
        public int cursorOpenerCount, cursorOpenerForGamepadCount;
        public Player player;

        void OnLastActiveControllerChanged(Player player, Controller controller)
        {
            On.RoR2.UI.MPEventSystem.ChainChanged((self, _, last) =>
            {
                if (last?.type == ControllerType.Joystick) self.currentInputSource = InputSource.Gamepad;
                else if (last?.type == ControllerType.Keyboard || last?.type == ControllerType.Mouse)
                    self.currentInputSource = InputSource.MouseAndKeyboard;
            })(this, player, controller);
        }

        /// <summary>
        /// Both bodies are empty here, so only hooks do anything; in the game MPEventSystem derives
        /// from Unity's EventSystem, whose Update drives the input modules each frame.
        /// </summary>
        void Update() { On.RoR2.UI.MPEventSystem.ChainUpdate(self => { })(this); }
        void OnDestroy() { On.RoR2.UI.MPEventSystem.ChainOnDestroy(self => { })(this); }
    }
}

namespace RoR2.UI.MainMenu
{
    public class BaseMainMenuScreen : MonoBehaviour { }

    public class MainMenuController : MonoBehaviour
    {
        public static MainMenuController instance;
        public BaseMainMenuScreen currentMenuScreen, titleMenuScreen;
    }
}

namespace On
{
    static class Hooks
    {
        /// <summary>
        /// Wraps the method's body in every hook, the first added innermost, so the hook added last
        /// runs outermost and each orig calls the next one in.
        /// </summary>
        internal static TOrig Chain<THook, TOrig>(THook hooks, TOrig body, Func<THook, TOrig, TOrig> wrap) where THook : Delegate
        {
            if (hooks != null)
                foreach (THook hook in hooks.GetInvocationList()) body = wrap(hook, body);
            return body;
        }
    }
}

namespace On.RoR2
{
    public static class Language
    {
        public delegate string orig_GetLocalizedStringByToken(global::RoR2.Language self, string token);
        public delegate string hook_GetLocalizedStringByToken(orig_GetLocalizedStringByToken orig, global::RoR2.Language self, string token);
        public static event hook_GetLocalizedStringByToken GetLocalizedStringByToken;

        internal static orig_GetLocalizedStringByToken Chain(orig_GetLocalizedStringByToken body)
        {
            return Hooks.Chain(GetLocalizedStringByToken, body, (hook, orig) => (self, token) => hook(orig, self, token));
        }
    }
}

namespace On.RoR2.UI
{
    public static class MPEventSystem
    {
        public delegate void orig_OnLastActiveControllerChanged(global::RoR2.UI.MPEventSystem self, Player player, Controller controller);
        public delegate void hook_OnLastActiveControllerChanged(orig_OnLastActiveControllerChanged orig, global::RoR2.UI.MPEventSystem self, Player player, Controller controller);
        public delegate void orig_Update(global::RoR2.UI.MPEventSystem self);
        public delegate void hook_Update(orig_Update orig, global::RoR2.UI.MPEventSystem self);
        public delegate void orig_OnDestroy(global::RoR2.UI.MPEventSystem self);
        public delegate void hook_OnDestroy(orig_OnDestroy orig, global::RoR2.UI.MPEventSystem self);
        public static event hook_OnLastActiveControllerChanged OnLastActiveControllerChanged;
        public static event hook_Update Update;
        public static event hook_OnDestroy OnDestroy;

        internal static orig_OnLastActiveControllerChanged ChainChanged(orig_OnLastActiveControllerChanged body)
        {
            return Hooks.Chain(OnLastActiveControllerChanged, body, (hook, orig) => (self, player, controller) => hook(orig, self, player, controller));
        }

        internal static orig_Update ChainUpdate(orig_Update body)
        {
            return Hooks.Chain(Update, body, (hook, orig) => self => hook(orig, self));
        }

        internal static orig_OnDestroy ChainOnDestroy(orig_OnDestroy body)
        {
            return Hooks.Chain(OnDestroy, body, (hook, orig) => self => hook(orig, self));
        }
    }
}
