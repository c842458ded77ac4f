// Stand-in for Rewired's ReInput: the players, controllers and mapping the game asks for. Input is the
// state a host or test sets on a Player (SetButton / SetAxis); joysticks are connected by the host.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        static readonly Dictionary<int, Player> s_Players = new Dictionary<int, Player>();
        static bool s_Hooked;

        static ReInput()
        {
            Engine.ResetHooks += () =>
            {
                s_Players.Clear();
                controllers.Clear();
                mapping.Clear();
                ControllerConnectedEvent = null;
                ControllerDisconnectedEvent = null;
                s_Hooked = false;
            };
        }

        /// <summary>
        /// Always true in this stub, while Rewired reports false until its Input Manager has
        /// initialized.
        /// </summary>
        public static bool isReady { get { return true; } }
        public static PlayerHelper players { get; } = new PlayerHelper();
        public static ControllerHelper controllers { get; } = new ControllerHelper();
        public static MappingHelper mapping { get; } = new MappingHelper();
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        internal static IEnumerable<Player> AllPlayers { get { return s_Players.Values; } }

        // Input events are dispatched when a frame starts; "down" and "up" last until the frame ends.
        internal static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            Engine.FrameStarted += () => { foreach (var p in s_Players.Values.ToList()) p.DispatchEvents(); };
            Engine.FrameEnded += () => { foreach (var p in s_Players.Values) p.EndFrame(); };
        }

        internal static void RaiseConnected(Controller c, bool connected)
        {
            var args = new ControllerStatusChangedEventArgs(c);
            if (connected) ControllerConnectedEvent?.Invoke(args); else ControllerDisconnectedEvent?.Invoke(args);
        }

        public sealed class PlayerHelper
        {
            public Player GetPlayer(int playerId)
            {
                if (playerId < 0) return null;
                // Any non-negative id makes a new player on first request, whereas Rewired returns
                // null for an id its Input Manager doesn't define.
                if (!s_Players.TryGetValue(playerId, out var p)) s_Players[playerId] = p = new Player(playerId, "Player" + playerId);
                return p;
            }
        }

        public sealed class ControllerHelper
        {
            readonly List<Joystick> m_Joysticks = new List<Joystick>();
            int m_NextId;
            internal Controller lastActive;
            internal readonly Controller keyboard = new Controller(0, ControllerType.Keyboard);
            internal readonly Controller mouse = new Controller(0, ControllerType.Mouse);

            public int joystickCount { get { return m_Joysticks.Count; } }
            internal IEnumerable<Joystick> Joysticks { get { return m_Joysticks; } }

            public bool GetAnyButtonDown() { return s_Players.Values.Any(p => p.GetAnyButtonDown()); }
            public Joystick GetJoystick(int joystickId) { return m_Joysticks.FirstOrDefault(j => j.id == joystickId); }
            public Controller GetLastActiveController(ControllerType controllerType)
            {
                if (lastActive != null && lastActive.type == controllerType) return lastActive;
                return controllerType == ControllerType.Joystick ? m_Joysticks.LastOrDefault() : controllerType == ControllerType.Keyboard ? keyboard : controllerType == ControllerType.Mouse ? mouse : null;
            }
            public T GetLastActiveController<T>() where T : Controller
            {
                if (lastActive is T t) return t;
                return typeof(T) == typeof(Joystick) ? m_Joysticks.LastOrDefault() as T : null;
            }

            /// Host: plugs in a joystick (raises ControllerConnectedEvent).
            public Joystick ConnectJoystick()
            {
                var j = new Joystick(m_NextId++);
                m_Joysticks.Add(j);
                RaiseConnected(j, true);
                return j;
            }
            /// Host: unplugs a joystick (raises ControllerDisconnectedEvent).
            public void DisconnectJoystick(Joystick joystick)
            {
                if (!m_Joysticks.Remove(joystick)) return;
                if (lastActive == joystick) lastActive = null;
                RaiseConnected(joystick, false);
            }

            internal void Clear() { m_Joysticks.Clear(); m_NextId = 0; lastActive = null; }
        }

        public sealed class MappingHelper
        {
            readonly List<string> m_Categories = new List<string> { "Default" };

            internal int CategoryId(string name)
            {
                int i = m_Categories.FindIndex(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
                if (i >= 0) return i;
                m_Categories.Add(name);
                return m_Categories.Count - 1;
            }
            internal void Clear() { m_Categories.RemoveRange(1, m_Categories.Count - 1); m_Bindings.Clear(); }

            // action -> the categories whose maps bind it (the input manager's asset); an action it doesn't name is not filtered
            readonly Dictionary<string, List<int>> m_Bindings = new Dictionary<string, List<int>>(StringComparer.OrdinalIgnoreCase);

            internal void Bind(IEnumerable<MapCategory> categories)
            {
                foreach (var c in categories)
                    foreach (var a in c.actions)
                    {
                        if (!m_Bindings.TryGetValue(a, out var ids)) m_Bindings[a] = ids = new List<int>();
                        ids.Add(CategoryId(c.name));
                    }
            }

            internal bool IsBound(string action, Player.ControllerHelper.MapHelper maps)
            {
                return !m_Bindings.TryGetValue(action, out var ids) || ids.Any(maps.IsEnabled);
            }

            // Controller layouts and their element bindings are assets of the input manager; none ship here, so maps hold no bindings.
            public InputLayout GetJoystickLayout(string name) { return new InputLayout(name); }
            /// <summary>
            /// The player, joystick and layout arguments are ignored and only the category name
            /// picks the map, whereas Rewired builds the player's saved or default map for that
            /// joystick, category and layout.
            /// </summary>
            public JoystickMap GetJoystickMapInstanceSavedOrDefault(int playerId, Joystick joystick, string categoryName, string layoutName)
            {
                return new JoystickMap(CategoryId(categoryName));
            }
            public JoystickMap GetJoystickMapInstanceSavedOrDefault(int playerId, ControllerIdentifier controllerIdentifier, string categoryName, string layoutName)
            {
                return new JoystickMap(CategoryId(categoryName));
            }
            public KeyboardMap GetKeyboardMapInstanceSavedOrDefault(int playerId, string categoryName, string layoutName)
            {
                return new KeyboardMap(CategoryId(categoryName));
            }
        }
    }
}
