// Stand-in for the Rewired input plugin's device layer (plugin not available here).
// Host API (stub-only; the host plays the part of Rewired's editor data and of the devices):
//   ReInput.HostDefineAction(int id, string name)                        declares an action.
//   ReInput.HostAddMapData(ControllerType type, string categoryName, string layoutName,
//       IEnumerable<ActionElementMap> elements, Guid hardwareGuid = default)
//       a map as the editor data holds it (hardwareGuid: joystick maps only; empty = any joystick).
//       Maps whose layoutName is "Default" are loaded (enabled) into every player for every controller of
//       that type as soon as both exist; other layouts only through controllers.maps.LoadMap.
//   ReInput.HostAddJoystick(Guid hardwareTypeGuid) -> Joystick   connects a joystick (all players get it).
//   player.HostSetAxis(string actionName, float value)     the action's value, kept until changed.
//   player.HostSetButton(string actionName, bool held)     same, as 1 or 0.
//   player.HostLastActiveController (ControllerType, default Keyboard)   what GetLastActiveController() returns.
// Values are sampled at each frame start (EngineHost.FrameStarting); GetButton* read value > 0, GetNegativeButton*
// value < 0, and *Down/*Up are the edges between the last two samples. EngineHost.Resetting drops all static state.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2, Custom = 20 }
    public enum AxisRange { Full = 0, Positive = 1, Negative = 2 }
    public enum Pole { Positive = 0, Negative = 1 }
    public enum ModifierKey { None = 0 }

    // The keys the project and the start's maps name.
    public enum KeyboardKeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, A, D, E, Q, R, S, W, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, CapsLock, RightShift, LeftShift, LeftControl, RightAlt, LeftAlt, AltGr
    }

    public interface IControllerTemplate { }
    public interface IControllerTemplateAxis { }

    public sealed class InputAction
    {
        internal InputAction(int id) { this.id = id; }
        public int id { get; }
    }

    public abstract class Controller
    {
        internal Controller(ControllerType type, int id) { this.type = type; this.id = id; }
        public ControllerType type { get; }
        public int id { get; }
    }

    public sealed class Keyboard : Controller
    {
        internal Keyboard() : base(ControllerType.Keyboard, 0) { }
    }

    public sealed class Joystick : Controller
    {
        internal Joystick(int id, Guid hardwareTypeGuid) : base(ControllerType.Joystick, id) { this.hardwareTypeGuid = hardwareTypeGuid; }
        public Guid hardwareTypeGuid { get; }
    }

    public sealed class ControllerMap
    {
        internal readonly List<ActionElementMap> elements = new List<ActionElementMap>();
        public ControllerType controllerType { get; internal set; }
        public int controllerId { get; internal set; }
        public string categoryName { get; internal set; }
        public string layoutName { get; internal set; }
        public Guid hardwareGuid { get; internal set; }
        public bool enabled { get; set; } = true;
    }

    // The host builds these (object initializers) as map data; a loaded map holds copies bound to it.
    public sealed class ActionElementMap
    {
        public int actionId { get; set; }
        public Pole axisContribution { get; set; }
        public AxisRange axisRange { get; set; }
        public int elementIdentifierId { get; set; }
        public string elementIdentifierName { get; set; }
        public KeyboardKeyCode keyboardKeyCode { get; set; }
        public ModifierKey modifierKey1 { get; set; }
        public ModifierKey modifierKey2 { get; set; }
        public ModifierKey modifierKey3 { get; set; }
        public ControllerMap controllerMap { get; internal set; }

        internal ActionElementMap CopyFor(ControllerMap map)
        {
            var copy = (ActionElementMap)MemberwiseClone();
            copy.controllerMap = map;
            return copy;
        }
    }

    public static class ReInput
    {
        internal sealed class MapData
        {
            public ControllerType type;
            public string category, layout;
            public Guid hardwareGuid;
            public List<ActionElementMap> elements;
        }

        public sealed class PlayerHelper
        {
            /// <summary>
            /// Any non-negative id gets a player made on first request, with its Default maps
            /// loaded; Rewired only has the players defined in its Input Manager.
            /// </summary>
            public Player GetPlayer(int playerId)
            {
                if (playerId < 0) return null;
                if (!s_Players.TryGetValue(playerId, out Player p))
                {
                    p = new Player();
                    s_Players[playerId] = p;
                    p.LoadDefaultMaps();
                }
                return p;
            }
        }

        public sealed class MappingHelper
        {
            public InputAction GetAction(string actionName) =>
                actionName != null && s_Actions.TryGetValue(actionName, out InputAction a) ? a : null;
        }

        private static readonly Dictionary<int, Player> s_Players = new Dictionary<int, Player>();
        private static readonly Dictionary<string, InputAction> s_Actions = new Dictionary<string, InputAction>();
        internal static readonly List<MapData> s_MapData = new List<MapData>();
        internal static readonly List<Joystick> s_Joysticks = new List<Joystick>();
        internal static Keyboard s_Keyboard = new Keyboard();

        static ReInput()
        {
            EngineHost.FrameStarting += () => { foreach (Player p in s_Players.Values) p.Sample(); };
            EngineHost.Resetting += () =>
            {
                s_Players.Clear();
                s_Actions.Clear();
                s_MapData.Clear();
                s_Joysticks.Clear();
                s_Keyboard = new Keyboard();
            };
        }

        /// <summary>
        /// Always true here; Rewired reports false until its Input Manager has initialized.
        /// </summary>
        public static bool isReady => true;
        public static PlayerHelper players { get; } = new PlayerHelper();
        public static MappingHelper mapping { get; } = new MappingHelper();

        public static void HostDefineAction(int id, string name) => s_Actions[name] = new InputAction(id);

        public static void HostAddMapData(ControllerType type, string categoryName, string layoutName, IEnumerable<ActionElementMap> elements, Guid hardwareGuid = default)
        {
            s_MapData.Add(new MapData { type = type, category = categoryName, layout = layoutName, hardwareGuid = hardwareGuid, elements = new List<ActionElementMap>(elements) });
            foreach (Player p in s_Players.Values) p.LoadDefaultMaps();
        }

        public static Joystick HostAddJoystick(Guid hardwareTypeGuid)
        {
            var j = new Joystick(s_Joysticks.Count, hardwareTypeGuid);
            s_Joysticks.Add(j);
            foreach (Player p in s_Players.Values) p.LoadDefaultMaps();
            return j;
        }

        // The map data for this controller: for a joystick, one made for its hardware comes before a generic one.
        internal static MapData FindMapData(Controller c, string category, string layout)
        {
            MapData generic = null;
            foreach (MapData d in s_MapData)
            {
                if (d.type != c.type || d.category != category || d.layout != layout) continue;
                if (c is Joystick j && d.hardwareGuid != Guid.Empty)
                {
                    if (d.hardwareGuid == j.hardwareTypeGuid) return d;
                }
                else if (generic == null)
                {
                    generic = d;
                }
            }
            return generic;
        }
    }

    public class Player
    {
        private readonly Dictionary<string, float> m_Fed = new Dictionary<string, float>();
        private Dictionary<string, float> m_Current = new Dictionary<string, float>();
        private Dictionary<string, float> m_Previous = new Dictionary<string, float>();
        internal readonly List<ControllerMap> m_Maps = new List<ControllerMap>();

        internal Player() { controllers = new ControllerHelper(this); }

        public ControllerHelper controllers { get; }

        public ControllerType HostLastActiveController { get; set; } = ControllerType.Keyboard;
        public void HostSetAxis(string actionName, float value) => m_Fed[actionName] = value;
        public void HostSetButton(string actionName, bool held) => m_Fed[actionName] = held ? 1f : 0f;

        /// <summary>
        /// Action values come only from what the host fed through HostSetAxis and HostSetButton, so
        /// loaded, enabled or disabled maps never change them, whereas Rewired derives each value
        /// from controller elements through the player's enabled maps. Each frame start makes the
        /// last sample the previous one, so a value set once reads as Down for exactly one frame.
        /// </summary>
        internal void Sample()
        {
            m_Previous = m_Current;
            m_Current = new Dictionary<string, float>(m_Fed);
        }

        private static float Read(Dictionary<string, float> values, string actionName) =>
            actionName != null && values.TryGetValue(actionName, out float v) ? v : 0f;

        public float GetAxis(string actionName) => Read(m_Current, actionName);
        public bool GetButton(string actionName) => Read(m_Current, actionName) > 0f;
        public bool GetButtonDown(string actionName) => Read(m_Current, actionName) > 0f && !(Read(m_Previous, actionName) > 0f);
        public bool GetNegativeButtonDown(string actionName) => Read(m_Current, actionName) < 0f && !(Read(m_Previous, actionName) < 0f);

        public bool GetAnyButtonDown()
        {
            foreach (string a in m_Current.Keys) if (GetButtonDown(a)) return true;
            return false;
        }

        public bool GetAnyNegativeButtonDown()
        {
            foreach (string a in m_Current.Keys) if (GetNegativeButtonDown(a)) return true;
            return false;
        }

        internal IEnumerable<Controller> AllControllers()
        {
            yield return ReInput.s_Keyboard;
            foreach (Joystick j in ReInput.s_Joysticks) yield return j;
        }

        internal void LoadDefaultMaps()
        {
            foreach (Controller c in AllControllers())
            {
                foreach (ReInput.MapData d in ReInput.s_MapData)
                {
                    if (d.type != c.type || d.layout != "Default") continue;
                    if (m_Maps.Exists(m => m.controllerType == c.type && m.controllerId == c.id && m.categoryName == d.category && m.layoutName == d.layout)) continue;
                    LoadMap(c, d.category, d.layout);
                }
            }
        }

        // Replaces a loaded map of the same controller, category and layout; the new map starts enabled.
        internal void LoadMap(Controller c, string category, string layout)
        {
            ReInput.MapData d = ReInput.FindMapData(c, category, layout);
            if (d == null)
            {
                Debug.LogWarning("Rewired: no map for " + c.type + " category " + category + " layout " + layout);
                return;
            }
            m_Maps.RemoveAll(m => m.controllerType == c.type && m.controllerId == c.id && m.categoryName == category && m.layoutName == layout);
            var map = new ControllerMap
            {
                controllerType = c.type,
                controllerId = c.id,
                categoryName = category,
                layoutName = layout,
                hardwareGuid = d.hardwareGuid != Guid.Empty ? d.hardwareGuid : (c as Joystick)?.hardwareTypeGuid ?? Guid.Empty,
            };
            foreach (ActionElementMap e in d.elements) map.elements.Add(e.CopyFor(map));
            m_Maps.Add(map);
        }

        public sealed class ControllerHelper
        {
            private readonly Player m_Player;

            internal ControllerHelper(Player player)
            {
                m_Player = player;
                maps = new MapHelper(player);
            }

            public Keyboard Keyboard => ReInput.s_Keyboard;
            /// <summary>
            /// Every joystick the host connects is listed for every player; in Rewired a player
            /// sees only the joysticks assigned to it.
            /// </summary>
            public IList<Joystick> Joysticks => ReInput.s_Joysticks.AsReadOnly();
            public int joystickCount => ReInput.s_Joysticks.Count;
            public MapHelper maps { get; }

            public Controller GetLastActiveController()
            {
                // The first joystick stands for any joystick the host names as last active;
                // Rewired returns the controller that actually gave the latest input.
                if (m_Player.HostLastActiveController == ControllerType.Joystick && ReInput.s_Joysticks.Count > 0) return ReInput.s_Joysticks[0];
                return ReInput.s_Keyboard;
            }

            public sealed class MapHelper
            {
                private readonly Player m_Player;

                internal MapHelper(Player player) { m_Player = player; }

                public void LoadMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName)
                {
                    foreach (Controller c in m_Player.AllControllers())
                    {
                        if (c.type == controllerType && c.id == controllerId) m_Player.LoadMap(c, categoryName, layoutName);
                    }
                }

                public void SetMapsEnabled(bool state, string categoryName, string layoutName)
                {
                    foreach (ControllerMap m in m_Player.m_Maps)
                    {
                        if (m.categoryName == categoryName && m.layoutName == layoutName) m.enabled = state;
                    }
                }

                public int GetElementMapsWithAction(Controller controller, int actionId, bool skipDisabledMaps, List<ActionElementMap> results)
                {
                    results.Clear();
                    if (controller == null) return 0;
                    foreach (ControllerMap m in m_Player.m_Maps)
                    {
                        if (m.controllerType != controller.type || m.controllerId != controller.id || (skipDisabledMaps && !m.enabled)) continue;
                        foreach (ActionElementMap e in m.elements) if (e.actionId == actionId) results.Add(e);
                    }
                    return results.Count;
                }
            }
        }
    }
}

// Imported by the project but nothing in it is used; a type keeps the namespace in the assembly.
namespace Rewired.Utils.Libraries.TinyJson
{
    internal static class NamespacePlaceholder { }
}
