// Stand-in for Rewired's controllers: the keyboard, the mouse and the joysticks the host connects.
using System;

namespace Rewired
{
    public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2, Custom = 20 }

    public class Controller
    {
        internal Controller(int id, ControllerType type) { this.id = id; this.type = type; }
        public int id { get; }
        public ControllerType type { get; }
        public ControllerIdentifier identifier { get { return new ControllerIdentifier(); } }
    }

    public sealed class Joystick : Controller
    {
        internal Joystick(int id) : base(id, ControllerType.Joystick) { }
        /// <summary>
        /// Always Guid.Empty here, whereas Rewired gives the recognized hardware type, empty only
        /// for unrecognized joysticks.
        /// </summary>
        public Guid hardwareTypeGuid { get; } = Guid.Empty;
    }

    public struct ControllerIdentifier { }

    public sealed class ControllerStatusChangedEventArgs : EventArgs
    {
        internal ControllerStatusChangedEventArgs(Controller controller) { this.controller = controller; }
        public Controller controller { get; }
    }
}
