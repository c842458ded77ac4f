// Stand-in for Rewired's input events: what a delegate added with Player.AddInputEventDelegate receives.
namespace Rewired
{
    public enum UpdateLoopType { Update = 0, FixedUpdate = 1, OnGUI = 2 }
    public enum InputActionEventType { ButtonJustPressed = 0, ButtonActiveFromAnyJoystick = 1 }

    /// <summary>
    /// Only the source is kept here; Rewired's event also names the action and player.
    /// </summary>
    public struct InputActionEventData
    {
        readonly ControllerType m_Source;
        internal InputActionEventData(ControllerType source) { m_Source = source; }
        public bool IsCurrentInputSource(ControllerType controllerType) { return m_Source == controllerType; }
    }
}
