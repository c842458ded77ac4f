// Stand-in for Rewired's Player: reads the action state that the host sets (SetButton / SetAxis).
// A press is "down" from when it is set until the end of the next frame, a release "up" likewise.
// Action names are matched ignoring case. An action that the input manager binds in map categories
// reads as not pressed while none of those categories' maps is enabled.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public sealed class Player
    {
        sealed class ActionState
        {
            public bool held, down, up, positiveDown, negativeDown;
            public float axis;
            public ControllerType source;
        }

        readonly Dictionary<string, ActionState> m_Actions = new Dictionary<string, ActionState>(StringComparer.OrdinalIgnoreCase);
        readonly List<(Action<InputActionEventData> callback, UpdateLoopType loop, InputActionEventType type)> m_Delegates = new List<(Action<InputActionEventData>, UpdateLoopType, InputActionEventType)>();

        internal Player(int id, string name)
        {
            this.id = id;
            this.name = name;
            controllers = new ControllerHelper(this);
        }

        public int id { get; }
        public string name { get; }
        public ControllerHelper controllers { get; }

        ActionState State(string action) { return action != null && m_Actions.TryGetValue(action, out var s) && Bound(action) ? s : null; }
        bool Bound(string action) { return ReInput.mapping.IsBound(action, controllers.maps); }
        /// <summary>
        /// A positive axis value counts as held here; a negative one does not.
        /// </summary>
        public bool GetButton(string actionName) { var s = State(actionName); return s != null && (s.held || s.axis > 0f); }
        public bool GetButtonDown(string actionName) { var s = State(actionName); return s != null && (s.down || s.positiveDown); }
        public bool GetButtonUp(string actionName) { var s = State(actionName); return s != null && s.up; }
        /// <summary>
        /// A button set with SetButton and no axis reads 1, so a held key drives an axis in the
        /// positive direction only.
        /// </summary>
        public float GetAxis(string actionName) { var s = State(actionName); return s == null ? 0f : s.held && s.axis == 0f ? 1f : s.axis; }
        public bool GetAnyButtonDown() { return m_Actions.Any(kv => (kv.Value.down || kv.Value.positiveDown) && Bound(kv.Key)); }
        public bool GetAnyNegativeButtonDown() { return m_Actions.Any(kv => kv.Value.negativeDown && Bound(kv.Key)); }

        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType)
        {
            m_Delegates.Add((callback, updateLoop, eventType));
        }

        /// Host: presses or releases a button action, as coming from a controller of the given type.
        public void SetButton(string actionName, bool pressed, ControllerType source = ControllerType.Keyboard)
        {
            ReInput.Hook();
            var s = Get(actionName);
            if (pressed && !s.held) s.down = true;
            if (!pressed && s.held) s.up = true;
            s.held = pressed;
            Touch(s, source, pressed);
        }

        /// Host: sets an axis action's value (-1..1), as coming from a controller of the given type.
        public void SetAxis(string actionName, float value, ControllerType source = ControllerType.Keyboard)
        {
            ReInput.Hook();
            var s = Get(actionName);
            // Edges are set only when the value crosses zero: 0.5 then 0.8 sets nothing, while
            // -0.2 then 0.3 sets positiveDown.
            if (value > 0f && s.axis <= 0f) s.positiveDown = true;
            if (value < 0f && s.axis >= 0f) s.negativeDown = true;
            s.axis = value;
            Touch(s, source, value != 0f);
        }

        ActionState Get(string action)
        {
            if (!m_Actions.TryGetValue(action, out var s)) m_Actions[action] = s = new ActionState();
            return s;
        }

        void Touch(ActionState s, ControllerType source, bool active)
        {
            s.source = source;
            if (!active) return;
            var c = ReInput.controllers;
            c.lastActive = source == ControllerType.Joystick ? c.Joysticks.LastOrDefault() : source == ControllerType.Mouse ? c.mouse : c.keyboard;
        }

        internal void DispatchEvents()
        {
            // Each delegate's update loop is never checked, so all of them fire at this one point,
            // whereas Rewired calls each in its chosen loop.
            foreach (var kv in m_Actions.Where(kv => Bound(kv.Key)).ToList())
                foreach (var d in m_Delegates.ToList())
                {
                    bool fire = d.type == InputActionEventType.ButtonJustPressed ? kv.Value.down || kv.Value.positiveDown
                        : d.type == InputActionEventType.ButtonActiveFromAnyJoystick && (kv.Value.held || kv.Value.axis != 0f) && kv.Value.source == ControllerType.Joystick;
                    if (fire) d.callback(new InputActionEventData(kv.Value.source));
                }
        }

        internal void EndFrame()
        {
            foreach (var s in m_Actions.Values) s.down = s.up = s.positiveDown = s.negativeDown = false;
        }

        public sealed class ControllerHelper
        {
            readonly Player m_Player;
            internal ControllerHelper(Player player) { m_Player = player; maps = new MapHelper(); }

            public MapHelper maps { get; }
            public IEnumerable<Controller> Controllers
            {
                get
                {
                    yield return ReInput.controllers.keyboard;
                    yield return ReInput.controllers.mouse;
                    // Joysticks are listed only for player id 0, not by Rewired's joystick
                    // assignment.
                    if (m_Player.id == 0) foreach (var j in ReInput.controllers.Joysticks) yield return j;
                }
            }

            // The player's maps: one keyboard map per category, made when the game first names the category.
            public sealed class MapHelper
            {
                readonly List<ControllerMap> m_Maps = new List<ControllerMap>();

                internal MapHelper() { Map(0); }

                ControllerMap Map(int categoryId)
                {
                    var m = m_Maps.FirstOrDefault(x => x.categoryId == categoryId);
                    // Only category 0 starts enabled; asking for any other category makes a
                    // disabled keyboard map for it.
                    if (m == null) m_Maps.Add(m = new KeyboardMap(categoryId) { enabled = categoryId == 0 });
                    return m;
                }

                public IEnumerable<ControllerMap> GetAllMaps() { return m_Maps.ToList(); }
                public IEnumerable<ControllerMap> GetAllMapsInCategory(int categoryId) { Map(categoryId); return m_Maps.Where(m => m.categoryId == categoryId).ToList(); }
                public IEnumerable<ControllerMap> GetAllMapsInCategory(int categoryId, ControllerType controllerType)
                {
                    return GetAllMapsInCategory(categoryId).Where(m => m.controllerType == controllerType).ToList();
                }
                public void SetMapsEnabled(bool state, int categoryId) { foreach (var m in GetAllMapsInCategory(categoryId)) m.enabled = state; }
                public void SetMapsEnabled(bool state, string categoryName) { SetMapsEnabled(state, ReInput.mapping.CategoryId(categoryName)); }
                public void SetAllMapsEnabled(bool state) { foreach (var m in m_Maps) m.enabled = state; }
                internal bool IsEnabled(int categoryId) { return m_Maps.Any(m => m.categoryId == categoryId && m.enabled); }
            }
        }
    }
}
