/*
 * MenuInputGuard hooks three MPEventSystem methods and keeps one MenuInputPolicy per event system.
 * While the gamepad owns input in a menu, keyboard and mouse controller-change notifications are
 * dropped unless DesktopActivity sees a real click, movement, scroll or key press. Update rechecks
 * ownership every frame. When ownership ends, it replays the controller change through the private
 * handler by reflection. Entries are dropped when an event system is destroyed, and Dispose
 * removes all hooks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using RoR2.UI;
using Rewired;
using UnityEngine;

namespace BelbeNex.Traduction
{
    // RoR2 bascule vers souris+clavier dès une légère activité, sans état stable.
    // Ce garde uniquement l'accueil/menu : la préférence mixte du mod reste gérée en jeu.
    // L'état est local au moteur, retiré à sa destruction ; aucune donnée n'est ni synchronisée.
    internal sealed class MenuInputPolicy
    {
        internal bool GamepadOwns { get; private set; }
        internal void ObserveGamepad() { GamepadOwns = true; }
        internal void Reset() { GamepadOwns = false; }

        /// <summary>
        /// If the option is off or no menu is open, ownership is cleared and the change is allowed.
        /// Without ownership, changes are allowed. With ownership, a change is blocked unless there
        /// is real desktop activity, which clears ownership and allows it.
        /// </summary>
        internal bool AllowDesktop(bool enabled, bool inMenu, bool realDesktopActivity)
        {
            if (!enabled || !inMenu) { Reset(); return true; }
            if (!GamepadOwns) return true;
            if (!realDesktopActivity) return false;
            Reset(); return true;
        }
    }

    internal sealed class MenuInputGuard : IDisposable
    {
        readonly Func<bool> enabled;
        readonly Action<string> diagnostic;
        /// <summary>
        /// Counts blocked notifications; only the first three are logged.
        /// </summary>
        int samples;
        readonly Dictionary<MPEventSystem, MenuInputPolicy> states = new Dictionary<MPEventSystem, MenuInputPolicy>();
        /// <summary>
        /// Looked up once; the constructor throws if it is absent, before any hook is added.
        /// </summary>
        readonly MethodInfo change = typeof(MPEventSystem).GetMethod("OnLastActiveControllerChanged",
            BindingFlags.Instance | BindingFlags.NonPublic);
        internal MenuInputGuard(Func<bool> enabled, Action<string> diagnostic)
        {
            this.enabled = enabled; this.diagnostic = diagnostic;
            if (change == null) throw new MissingMethodException(typeof(MPEventSystem).FullName, "OnLastActiveControllerChanged");
            On.RoR2.UI.MPEventSystem.OnLastActiveControllerChanged += Changed;
            On.RoR2.UI.MPEventSystem.Update += Update;
            On.RoR2.UI.MPEventSystem.OnDestroy += Destroyed;
        }

        MenuInputPolicy State(MPEventSystem self)
        {
            // Created on first use, already owned if the system is currently on gamepad input.
            if (!states.TryGetValue(self, out var state))
            {
                states.Add(self, state = new MenuInputPolicy());
                if (self.currentInputSource == MPEventSystem.InputSource.Gamepad) state.ObserveGamepad();
            }
            return state;
        }

        /// <summary>
        /// A menu counts as open while any cursor opener, mouse or gamepad, is registered.
        /// </summary>
        static bool InMenu(MPEventSystem self) =>
            self.cursorOpenerCount > 0 || self.cursorOpenerForGamepadCount > 0;

        /// <summary>
        /// Returns the device that showed activity this frame, or null. It also returns null while
        /// the application is unfocused.
        /// </summary>
        static Controller DesktopActivity(Player player)
        {
            if (player == null || !Application.isFocused)
                return null;
            var controllers = ReInput.controllers;
            if (player.controllers.hasMouse && controllers.Mouse != null)
            {
                var mouse = controllers.Mouse;
                // A squared delta of 0.25 means the mouse moved at least half a pixel; scroll is
                // read from Unity's Input.
                if (mouse.GetAnyButtonDown() || mouse.screenPositionDelta.sqrMagnitude >= 0.25f || Input.mouseScrollDelta.y != 0f)
                    return mouse;
            }
            return player.controllers.hasKeyboard && controllers.Keyboard != null
                && controllers.Keyboard.GetAnyButtonDown() ? controllers.Keyboard : null;
        }

        void Changed(On.RoR2.UI.MPEventSystem.orig_OnLastActiveControllerChanged orig, MPEventSystem self, Player player, Controller controller)
        {
            var state = State(self);
            if (enabled() && InMenu(self) && self.currentInputSource == MPEventSystem.InputSource.Gamepad) state.ObserveGamepad();
            if (controller == null) { orig(self, player, controller); return; }
            // A joystick always takes ownership and always passes through; the policy decides
            // later whether ownership matters.
            if (controller.type == ControllerType.Joystick) { state.ObserveGamepad(); orig(self, player, controller); return; }
            if (controller.type != ControllerType.Keyboard && controller.type != ControllerType.Mouse) { orig(self, player, controller); return; }
            if (state.AllowDesktop(enabled(), InMenu(self), DesktopActivity(player) != null)) { orig(self, player, controller); return; }
            // The original handler is not called, so the event system keeps its gamepad input
            // source.
            if (samples++ < 3) diagnostic("Menus : priorité manette conservée, notification clavier/souris sans activité.");
        }

        void Update(On.RoR2.UI.MPEventSystem.orig_Update orig, MPEventSystem self)
        {
            var state = State(self);
            bool inMenu = enabled() && InMenu(self);
            if (inMenu && self.currentInputSource == MPEventSystem.InputSource.Gamepad) state.ObserveGamepad();
            if (state.GamepadOwns)
            {
                var desktop = inMenu ? DesktopActivity(self.player) : null;
                if (!inMenu || desktop != null)
                {
                    state.Reset();
                    // Covers the option being turned off while a menu is open. The last active
                    // desktop controller is replayed so the switch that was held back still
                    // happens.
                    if (!inMenu && !enabled() && InMenu(self) && self.player != null)
                    {
                        var last = self.player.controllers.GetLastActiveController();
                        if (last != null && (last.type == ControllerType.Mouse || last.type == ControllerType.Keyboard)) desktop = last;
                    }
                    // The private handler is called by reflection because the game exposes no
                    // public way to switch the active controller.
                    if (desktop != null) change.Invoke(self, new object[] { self.player, desktop });
                }
            }
            // The game's own update always runs after the ownership check.
            orig(self);
        }

        void Destroyed(On.RoR2.UI.MPEventSystem.orig_OnDestroy orig, MPEventSystem self)
        {
            states.Remove(self);
            orig(self);
        }

        /// <summary>
        /// Removes all three hooks and forgets every tracked event system.
        /// </summary>
        public void Dispose()
        {
            On.RoR2.UI.MPEventSystem.OnLastActiveControllerChanged -= Changed;
            On.RoR2.UI.MPEventSystem.Update -= Update;
            On.RoR2.UI.MPEventSystem.OnDestroy -= Destroyed;
            states.Clear();
        }
    }
}
