/*
 * Checks the main-menu credit and the menu input rules. One test builds a stub title screen on a
 * 1920 by 1080 canvas and runs the credit's Update through Game.Call. The others drive
 * CreditLayout.TryFind and MenuInputPolicy directly, or feed controller changes to an
 * MPEventSystem made by Game.Menu. Tests that use Game load the plugin first, because the credit
 * component is taken from its loader object.
 */
using System.Collections.Generic;
using BelbeNex.Traduction;
using Rewired;
using RoR2.UI;
using RoR2.UI.MainMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Builds a UI object carrying both a RectTransform and T, so the cast to RectTransform
        /// always holds. The position and size are set after parenting, so they are relative to the
        /// parent. A null parent leaves the object at the root, which the canvas uses.
        /// </summary>
        static T Place<T>(Transform parent, float x, float y, float width, float height) where T : Component
        {
            var gameObject = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(T));
            var rect = (RectTransform)gameObject.transform;
            rect.SetParent(parent, false);
            rect.anchoredPosition = new Vector2(x, y);
            rect.sizeDelta = new Vector2(width, height);
            return gameObject.GetComponent<T>();
        }

        [Fact]
        public void CreditIsPlacedClearOfTheTitleScreenAndHiddenElsewhere()
        {
            using (var game = new Game())
            {
                // Centred at (960, 540) with a 1920 by 1080 size, so the canvas spans 0 to 1920
                // and 0 to 1080, the space the expected world corners below are measured in.
                var canvas = Place<Canvas>(null, 960f, 540f, 1920f, 1080f);
                var menu = canvas.gameObject.AddComponent<MainMenuController>();
                // The title screen is also the current screen, so the credit sees the title screen
                // as open.
                menu.titleMenuScreen = menu.currentMenuScreen = Place<BaseMainMenuScreen>(canvas.transform, 0f, 0f, 1920f, 1080f);
                var title = Place<TextMeshProUGUI>(menu.titleMenuScreen.transform, 0f, 360f, 800f, 120f);
                title.font = new TMP_FontAsset();
                // Quit button near the bottom centre: its centre is 540 − 490 = 50, so it spans 20
                // to 80 in height and 760 to 1160 in width. That overlaps the bottom-centre slot
                // (730 to 1190 by 20 to 46), which fits the credit landing bottom right.
                var quit = Place<Selectable>(menu.titleMenuScreen.transform, 0f, -490f, 400f, 60f);
                Place<TextMeshProUGUI>(quit.transform, 0f, 0f, 400f, 60f);
                // Static state, cleared again at the end of the test.
                MainMenuController.instance = menu;
                var credit = game.Loader.GetComponent<MenuCredit>();
                Game.Call(credit, "Update");

                // Takes the last active text under the canvas; the credit label is added after the
                // title and quit texts, so it comes last.
                var label = canvas.transform.GetComponentsInChildren<TextMeshProUGUI>(false)[^1];
                Assert.Equal("Trad' by Camille and GreenTide", label.text);
                Assert.Same(title.font, label.font);
                var corners = new Vector3[4];
                label.rectTransform.GetWorldCorners(corners);
                // Corners 0 and 2 are bottom-left and top-right: 1440 = 1920 − 20 − 460 and 46 =
                // 20 + 26, the bottom-right slot from the layout test.
                Assert.Equal(new Vector3(1440f, 20f, 0f), corners[0]);
                Assert.Equal(new Vector3(1900f, 46f, 0f), corners[2]);

                // A different screen becomes current, so the title screen is no longer showing.
                menu.currentMenuScreen = Place<BaseMainMenuScreen>(canvas.transform, 0f, 0f, 1920f, 1080f);
                // The clock moves half a second before the second Update; the hidden-label
                // assertion runs after both the screen change and this step.
                Time.unscaledTime += 0.5f;
                Game.Call(credit, "Update");
                Assert.False(label.gameObject.activeInHierarchy);
                MainMenuController.instance = null;
            }
        }

        [Fact]
        public void CreditLayoutTakesTheFirstFreeSlot()
        {
            // Each found slot is added to the taken list, so every later call must avoid it.
            var taken = new List<CreditRect>();
            Assert.True(CreditLayout.TryFind(1920f, 1080f, taken, out var slot));
            // Bottom centre first: 730 = (1920 − 460) / 2, with a 20 margin from the bottom.
            Assert.Equal(new CreditRect(730f, 20f, 460f, 26f), slot);
            taken.Add(slot);
            CreditLayout.TryFind(1920f, 1080f, taken, out slot);
            // Centre taken, so bottom right: 1440 = 1920 − 20 − 460.
            Assert.Equal(new CreditRect(1440f, 20f, 460f, 26f), slot);
            taken.Add(slot);
            CreditLayout.TryFind(1920f, 1080f, taken, out slot);
            Assert.Equal(new CreditRect(20f, 20f, 460f, 26f), slot);
            taken.Add(slot);
            CreditLayout.TryFind(1920f, 1080f, taken, out slot);
            // The bottom row is full, so one row up: 56 = 20 + 26 + 10.
            Assert.Equal(new CreditRect(730f, 56f, 460f, 26f), slot);
            // A band covering the full width up to a height of 200 leaves no slot.
            Assert.False(CreditLayout.TryFind(1920f, 1080f, new[] { new CreditRect(0f, 0f, 1920f, 200f) }, out _));
            // A 639-wide screen is refused even with nothing taken.
            Assert.False(CreditLayout.TryFind(639f, 360f, new List<CreditRect>(), out _));
        }

        [Fact]
        public void GamepadKeepsPriorityInMenusUntilRealDesktopActivity()
        {
            using (new Game())
            {
                // The menu is open (one cursor opener), which is when gamepad priority applies.
                var events = Game.Menu();
                Assert.Equal(MPEventSystem.InputSource.Gamepad, Game.Notify(events, new Controller(ControllerType.Joystick)));
                // A keyboard notification does not take over while the gamepad was last used in a
                // menu.
                Assert.Equal(MPEventSystem.InputSource.Gamepad, Game.Notify(events, ReInput.controllers.Keyboard));
                // Moving the mouse 3 pixels counts as real desktop activity and switches to mouse
                // and keyboard.
                ReInput.controllers.Mouse.screenPositionDelta = new Vector2(3f, 0f);
                Assert.Equal(MPEventSystem.InputSource.MouseAndKeyboard, Game.Notify(events, ReInput.controllers.Mouse));

                // With no menu open, the keyboard takes over straight after a joystick.
                events.cursorOpenerCount = 0;
                Game.Notify(events, new Controller(ControllerType.Joystick));
                Assert.Equal(MPEventSystem.InputSource.MouseAndKeyboard, Game.Notify(events, ReInput.controllers.Keyboard));
            }
        }

        [Fact]
        public void MenuInputPolicyRules()
        {
            // Trace: after the first and second ObserveGamepad, desktop calls are allowed. After
            // the third, the same (true, true, false) call that passed before is refused and the
            // gamepad owns input. A call with the last argument true is allowed again and clears
            // ownership.
            var policy = new MenuInputPolicy();
            policy.ObserveGamepad();
            Assert.True(policy.AllowDesktop(false, true, false));
            Assert.False(policy.GamepadOwns);
            policy.ObserveGamepad();
            Assert.True(policy.AllowDesktop(true, false, false));
            Assert.False(policy.GamepadOwns);
            Assert.True(policy.AllowDesktop(true, true, false));
            policy.ObserveGamepad();
            Assert.False(policy.AllowDesktop(true, true, false));
            Assert.True(policy.GamepadOwns);
            Assert.True(policy.AllowDesktop(true, true, true));
            Assert.False(policy.GamepadOwns);
        }
    }
}
