// Stand-in for the Rewired input library: controllers and a player whose state the host sets, as the
// devices would.
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

    public class Controller
    {
        public readonly ControllerType type;
        /// <summary>Host sets: whether a button went down this frame.</summary>
        public bool anyButtonDown;
        public Controller(ControllerType type) { this.type = type; }
        public bool GetAnyButtonDown() { return anyButtonDown; }
    }

    public sealed class Mouse : Controller
    {
        public Vector2 screenPositionDelta;
        public Mouse() : base(ControllerType.Mouse) { }
    }

    public sealed class Keyboard : Controller
    {
        public Keyboard() : base(ControllerType.Keyboard) { }
    }

    public sealed class Player
    {
        public sealed class ControllerHelper
        {
            public bool hasMouse, hasKeyboard;
            public Controller lastActiveController;
            public Controller GetLastActiveController() { return lastActiveController; }
        }

        public readonly ControllerHelper controllers = new ControllerHelper();
    }

    public static class ReInput
    {
        public sealed class ControllerHelper
        {
            public Mouse Mouse;
            public Keyboard Keyboard;
        }

        public static readonly ControllerHelper controllers = new ControllerHelper();
    }
}
