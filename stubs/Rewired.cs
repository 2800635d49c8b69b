// Stand-in for the Rewired input plug-in (Rewired): player 0 reads actions from keyboard and joystick maps, rebinds them with InputMapper and saves them in PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// Rewired also has Mouse and Custom controller types; this stub has no mouse or custom
    /// controllers at all.
    /// </summary>
    public enum ControllerType { Keyboard = 0, Joystick = 2 }

    public enum AxisRange { Full = 0, Positive = 1, Negative = 2 }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public string name { get; }
        public int controllerId { get; }
        public ControllerType controllerType { get; }

        public ControllerStatusChangedEventArgs(string name, int controllerId, ControllerType controllerType)
        {
            this.name = name;
            this.controllerId = controllerId;
            this.controllerType = controllerType;
        }
    }

    /// <summary>
    /// The stand-in's own input configuration: action ids (the game's KeyFunction values), their
    /// names and the "Default" maps of the keyboard and of any joystick.
    /// </summary>
    static class InputConfig
    {
        /// <summary>
        /// Rewired takes its actions and default maps from its Input Manager's editor data; here
        /// they are these fixed arrays, and an action id is its index in ActionNames.
        /// </summary>
        internal static readonly string[] ActionNames =
            { "Move Horizontal", "Move Vertical", "Activate", null, "Pick Drop", "Jump", "Side Move", "Tasks", "Stop Back" };

        internal static readonly (int action, KeyCode key, AxisRange range)[] Keyboard =
        {
            // Each axis lists its first side (left, up) before the other, the order the controls screen rebinds in.
            (0, KeyCode.A, AxisRange.Negative), (0, KeyCode.D, AxisRange.Positive),
            (0, KeyCode.LeftArrow, AxisRange.Negative), (0, KeyCode.RightArrow, AxisRange.Positive),
            (1, KeyCode.W, AxisRange.Positive), (1, KeyCode.S, AxisRange.Negative),
            (1, KeyCode.UpArrow, AxisRange.Positive), (1, KeyCode.DownArrow, AxisRange.Negative),
            (2, KeyCode.E, AxisRange.Full), (2, KeyCode.Return, AxisRange.Full),
            (4, KeyCode.Q, AxisRange.Full), (5, KeyCode.Space, AxisRange.Full), (6, KeyCode.LeftShift, AxisRange.Full),
            (7, KeyCode.Tab, AxisRange.Full), (8, KeyCode.Escape, AxisRange.Full),
        };

        /// <summary>Joystick elements: 0 stick X and 1 stick Y (full axes), 2 and up buttons.</summary>
        internal static readonly (int action, int element)[] Joystick =
            { (0, 0), (1, 1), (2, 2), (4, 3), (5, 4), (6, 5), (7, 6), (8, 7) };
    }

    public abstract class Controller
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public ControllerType type { get; internal set; }

        /// <summary>The element's value in this frame, or in the previous frame.</summary>
        internal abstract float GetValue(int elementId, bool previous);
        internal virtual bool IsAxis(int elementId) => false;
        internal abstract string ElementName(int elementId);
        /// <summary>An element pressed this frame and not the previous one; sign is the axis direction.</summary>
        internal abstract bool FindNewPress(InputMapper.Options options, out int elementId, out int sign);
        internal string SaveKey => "Rewired.Player0." + type + (type == ControllerType.Keyboard ? "" : "." + name);
    }

    public sealed class Keyboard : Controller
    {
        HashSet<KeyCode> previous = new HashSet<KeyCode>(), current = new HashSet<KeyCode>();

        internal Keyboard()
        {
            name = "Keyboard";
            type = ControllerType.Keyboard;
            Snapshot();
            Snapshot();
        }

        internal override float GetValue(int elementId, bool previous) => (previous ? this.previous : current).Contains((KeyCode)elementId) ? 1f : 0f;

        internal override string ElementName(int elementId)
        {
            string s = ((KeyCode)elementId).ToString();
            if (s.StartsWith("Alpha")) return s.Substring(5);
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (i > 0 && char.IsUpper(s[i]) && char.IsLower(s[i - 1])) sb.Append(' ');
                sb.Append(s[i]);
            }
            return sb.ToString();
        }

        internal void Snapshot()
        {
            var t = previous;
            previous = current;
            current = t;
            current.Clear();
            foreach (KeyCode k in Input.HeldKeys)
            {
                string s = k.ToString();
                if (!s.StartsWith("Mouse") && !s.StartsWith("Joystick")) current.Add(k);
            }
        }

        internal override bool FindNewPress(InputMapper.Options options, out int elementId, out int sign)
        {
            sign = 1;
            foreach (KeyCode k in current)
            {
                bool modifier = k == KeyCode.LeftShift || k == KeyCode.RightShift || k == KeyCode.LeftControl
                    || k == KeyCode.RightControl || k == KeyCode.LeftAlt || k == KeyCode.RightAlt;
                if (!previous.Contains(k) && (options.allowKeyboardModifierKeyAsPrimary || !modifier))
                {
                    elementId = (int)k;
                    return true;
                }
            }
            elementId = -1;
            return false;
        }
    }

    /// <summary>
    /// A stand-in joystick. Elements 0 and 1 are the stick axes, 2 and up are buttons. The device
    /// side (start, tests) sets them with SetAxis / SetButton; they hold until set again.
    /// </summary>
    public sealed class Joystick : Controller
    {
        readonly Dictionary<int, float> device = new Dictionary<int, float>();
        Dictionary<int, float> previous = new Dictionary<int, float>(), current = new Dictionary<int, float>();

        internal Joystick(int id, string name)
        {
            this.id = id;
            this.name = name;
            type = ControllerType.Joystick;
        }

        public void SetButton(int elementId, bool pressed)
        {
            if (IsAxis(elementId)) throw new ArgumentException("Joystick element " + elementId + " is an axis");
            device[elementId] = pressed ? 1f : 0f;
        }

        public void SetAxis(int elementId, float value)
        {
            if (!IsAxis(elementId)) throw new ArgumentException("Joystick element " + elementId + " is a button");
            device[elementId] = Math.Clamp(value, -1f, 1f);
        }

        internal override bool IsAxis(int elementId) => elementId == 0 || elementId == 1;

        internal override float GetValue(int elementId, bool previous) => (previous ? this.previous : current).TryGetValue(elementId, out float v) ? v : 0f;

        internal override string ElementName(int elementId) => elementId == 0 ? "Stick X" : elementId == 1 ? "Stick Y" : "Button " + elementId;

        internal void Snapshot()
        {
            previous = current;
            current = new Dictionary<int, float>(device);
        }

        internal override bool FindNewPress(InputMapper.Options options, out int elementId, out int sign)
        {
            foreach (var kv in current)
            {
                float before = GetValue(kv.Key, true);
                sign = Math.Sign(kv.Value);
                bool wasOn = Math.Abs(before) > 0.5f && Math.Sign(before) == sign;
                if (kv.Value * (IsAxis(kv.Key) ? sign : 1) > 0.5f && !wasOn)
                {
                    elementId = kv.Key;
                    return true;
                }
            }
            elementId = -1;
            sign = 0;
            return false;
        }
    }

    /// <summary>One element bound to one action, on one side of it (Full for buttons and whole axes).</summary>
    public sealed class ActionElementMap
    {
        internal ControllerMap controllerMap;
        /// <summary>The side of the action this element drives.</summary>
        internal AxisRange actionRange;
        /// <summary>The part of the element used: Full for a whole axis, else Positive or Negative (buttons: Positive).</summary>
        internal AxisRange elementRange;

        public int id { get; internal set; }
        public int actionId { get; internal set; }
        public int elementIdentifierId { get; internal set; }
        public string elementIdentifierName => controllerMap.controller.ElementName(elementIdentifierId);

        /// <summary>True when this binding belongs in a field of that side of the action; a whole axis shows in all.</summary>
        public bool ShowInField(AxisRange axisRange) => axisRange == actionRange || elementRange == AxisRange.Full;

        internal float Value(bool previous)
        {
            float v = controllerMap.controller.GetValue(elementIdentifierId, previous);
            if (elementRange == AxisRange.Positive) v = Math.Max(v, 0f);
            else if (elementRange == AxisRange.Negative) v = Math.Max(-v, 0f);
            return actionRange == AxisRange.Negative ? -v : v;
        }

        public override string ToString() => elementIdentifierName + " -> action " + actionId + " (" + actionRange + ")";
    }

    public sealed class ControllerMap
    {
        internal readonly List<ActionElementMap> maps = new List<ActionElementMap>();

        public Controller controller { get; }
        public bool enabled { get; set; } = true;

        internal ControllerMap(Controller controller)
        {
            this.controller = controller;
        }

        public IList<ActionElementMap> ElementMapsWithAction(int actionId) => maps.FindAll(m => m.actionId == actionId);

        public ActionElementMap GetElementMap(int elementMapId) => maps.Find(m => m.id == elementMapId);

        internal ActionElementMap Add(int actionId, int elementId, AxisRange actionRange, AxisRange elementRange)
        {
            var m = new ActionElementMap { controllerMap = this, id = ReInput.nextElementMapId++ };
            m.actionId = actionId;
            m.elementIdentifierId = elementId;
            m.actionRange = actionRange;
            m.elementRange = elementRange;
            maps.Add(m);
            return m;
        }

        /// <summary>The saved map of the controller if PlayerPrefs has one, else its "Default" map.</summary>
        internal static ControllerMap Load(Controller controller, bool defaults)
        {
            var map = new ControllerMap(controller);
            if (!defaults && PlayerPrefs.HasKey(controller.SaveKey))
            {
                // Saved maps use this stub's own key and comma-and-semicolon format, not the XML
                // that Rewired's PlayerPrefs data store writes.
                foreach (string entry in PlayerPrefs.GetString(controller.SaveKey).Split(';', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] f = entry.Split(',');
                    map.Add(int.Parse(f[0]), int.Parse(f[1]), (AxisRange)int.Parse(f[2]), (AxisRange)int.Parse(f[3]));
                }
            }
            else if (controller.type == ControllerType.Keyboard)
            {
                foreach (var d in InputConfig.Keyboard) map.Add(d.action, (int)d.key, d.range, AxisRange.Positive);
            }
            else
            {
                foreach (var d in InputConfig.Joystick)
                    map.Add(d.action, d.element, AxisRange.Full, controller.IsAxis(d.element) ? AxisRange.Full : AxisRange.Positive);
            }
            return map;
        }

        internal string Serialize()
        {
            var sb = new StringBuilder();
            foreach (var m in maps)
                sb.Append(m.actionId).Append(',').Append(m.elementIdentifierId).Append(',')
                    .Append((int)m.actionRange).Append(',').Append((int)m.elementRange).Append(';');
            return sb.ToString();
        }
    }

    public sealed class Player
    {
        internal readonly Dictionary<Controller, ControllerMap> loadedMaps = new Dictionary<Controller, ControllerMap>();

        public ControllerHelper controllers { get; }

        internal Player()
        {
            controllers = new ControllerHelper(this);
        }

        internal IEnumerable<Controller> AllControllers
        {
            get
            {
                yield return ReInput.keyboard;
                foreach (Joystick j in ReInput.joysticks) yield return j;
            }
        }

        internal ControllerMap MapOf(Controller c)
        {
            if (!loadedMaps.TryGetValue(c, out ControllerMap map)) loadedMaps[c] = map = ControllerMap.Load(c, false);
            return map;
        }

        IEnumerable<ActionElementMap> EnabledElementMaps()
        {
            foreach (Controller c in AllControllers)
            {
                ControllerMap map = MapOf(c);
                if (map.enabled)
                    foreach (ActionElementMap m in map.maps) yield return m;
            }
        }

        /// <summary>The action's value: the sum of its bound elements, clamped to -1..1.</summary>
        float Value(int actionId, bool previous)
        {
            float v = 0;
            foreach (ActionElementMap m in EnabledElementMaps())
                if (m.actionId == actionId) v += m.Value(previous);
            return Math.Clamp(v, -1f, 1f);
        }

        bool Pressed(int actionId, bool previous, int side) => Value(actionId, previous) * side > 0.5f;

        bool AnyAction(Func<int, bool> test)
        {
            foreach (ActionElementMap m in EnabledElementMaps())
                if (test(m.actionId)) return true;
            return false;
        }

        public bool GetButton(int actionId) => Pressed(actionId, false, 1);
        public bool GetButtonDown(int actionId) => Pressed(actionId, false, 1) && !Pressed(actionId, true, 1);
        public bool GetButtonUp(int actionId) => !Pressed(actionId, false, 1) && Pressed(actionId, true, 1);
        public bool GetNegativeButtonDown(int actionId) => Pressed(actionId, false, -1) && !Pressed(actionId, true, -1);
        public bool GetAnyButtonDown() => AnyAction(GetButtonDown);
        public bool GetAnyNegativeButtonDown() => AnyAction(GetNegativeButtonDown);

        public float GetAxisRaw(string actionName)
        {
            int actionId = Array.IndexOf(InputConfig.ActionNames, actionName);
            // This stub throws on an unknown action name, where Rewired logs an error and returns
            // 0.
            if (actionId < 0) throw new ArgumentException("No Rewired action named " + actionName);
            return Value(actionId, false);
        }

        public sealed class ControllerHelper
        {
            readonly Player player;

            public MapHelper maps { get; }
            /// <summary>
            /// Always true in this stub; in Rewired it tells whether the keyboard is assigned to
            /// the player.
            /// </summary>
            public bool hasKeyboard => true;
            public int joystickCount => ReInput.joysticks.Count;
            public IList<Joystick> Joysticks => ReInput.joysticks.AsReadOnly();

            internal ControllerHelper(Player player)
            {
                this.player = player;
                maps = new MapHelper(player);
            }

            public Controller GetController(ControllerType controllerType, int controllerId)
            {
                foreach (Controller c in player.AllControllers)
                    if (c.type == controllerType && c.id == controllerId) return c;
                return null;
            }

            public sealed class MapHelper
            {
                readonly Player player;

                internal MapHelper(Player player)
                {
                    this.player = player;
                }

                public ControllerMap GetMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName)
                {
                    Controller c = player.controllers.GetController(controllerType, controllerId);
                    // Only the one "Default" category and layout exist here, so any other name
                    // gives null; Rewired looks both names up in its editor data.
                    if (c == null || categoryName != "Default" || layoutName != "Default") return null;
                    return player.MapOf(c);
                }

                /// <summary>Replaces the controller's map with its "Default" map.</summary>
                public void LoadMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName)
                {
                    Controller c = player.controllers.GetController(controllerType, controllerId);
                    if (c != null && categoryName == "Default" && layoutName == "Default") player.loadedMaps[c] = ControllerMap.Load(c, true);
                }

                public void SetAllMapsEnabled(bool state)
                {
                    foreach (Controller c in player.AllControllers) player.MapOf(c).enabled = state;
                }
            }
        }
    }

    public sealed class UserDataStore
    {
        /// <summary>Writes the maps of player 0 to PlayerPrefs; a later run loads them on first use.</summary>
        public void Save()
        {
            if (ReInput.player == null) return;
            // Only maps of controllers used this run are written; Rewired's PlayerPrefs store also
            // saves calibration and other player data.
            foreach (var kv in ReInput.player.loadedMaps) PlayerPrefs.SetString(kv.Key.SaveKey, kv.Value.Serialize());
            PlayerPrefs.Save();
        }
    }

    public static class ReInput
    {
        internal static Keyboard keyboard = new Keyboard();
        internal static readonly List<Joystick> joysticks = new List<Joystick>();
        internal static Player player;
        internal static int nextElementMapId;
        static int nextJoystickId;

        public static PlayerHelper players { get; } = new PlayerHelper();
        public static UserDataStore userDataStore { get; } = new UserDataStore();

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        static ReInput()
        {
            Engine.FrameStarted += OnFrameStarted;
        }

        static void OnFrameStarted()
        {
            keyboard.Snapshot();
            foreach (Joystick j in joysticks) j.Snapshot();
        }

        /// <summary>Stand-in device API: plugs in a joystick; it is assigned to player 0.</summary>
        public static Joystick ConnectJoystick(string name)
        {
            var j = new Joystick(nextJoystickId++, name);
            joysticks.Add(j);
            ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(j.name, j.id, j.type));
            return j;
        }

        /// <summary>Stand-in device API: unplugs a joystick. Its unsaved map changes are lost.</summary>
        public static void DisconnectJoystick(Joystick joystick)
        {
            if (!joysticks.Contains(joystick)) return;
            var args = new ControllerStatusChangedEventArgs(joystick.name, joystick.id, joystick.type);
            ControllerPreDisconnectEvent?.Invoke(args);
            joysticks.Remove(joystick);
            player?.loadedMaps.Remove(joystick);
            ControllerDisconnectedEvent?.Invoke(args);
        }

        static void ResetState()
        {
            keyboard = new Keyboard();
            joysticks.Clear();
            player = null;
            nextElementMapId = nextJoystickId = 0;
            ControllerConnectedEvent = ControllerPreDisconnectEvent = ControllerDisconnectedEvent = null;
            InputMapper.listening.Clear();
        }

        public sealed class PlayerHelper
        {
            /// <summary>There is one player, id 0; its maps load on first use.</summary>
            public Player GetPlayer(int playerId)
            {
                // Rewired has the players set up in its editor data plus a System player; only
                // player 0 exists here, and any other id gives null.
                if (playerId != 0) return null;
                return player ??= new Player();
            }
        }
    }

    /// <summary>
    /// Listens for the next element pressed on a map's controller and binds it to an action.
    /// Polled after Update each frame.
    /// </summary>
    public sealed class InputMapper
    {
        /// <summary>
        /// Rewired's enum has more responses, such as Add; only cancelling and replacing exist
        /// here.
        /// </summary>
        public enum ConflictResponse { Cancel, Replace }

        public sealed class Options
        {
            /// <summary>
            /// The mouse options have no effect in this stub, since it has no mouse.
            /// </summary>
            public bool ignoreMouseXAxis = true;
            public bool ignoreMouseYAxis = true;
            public bool allowKeyboardModifierKeyAsPrimary;
            /// <summary>
            /// Never read by this stub, so a key is never bound together with a held modifier the
            /// way Rewired can bind one.
            /// </summary>
            public bool allowKeyboardKeysWithModifiers = true;
            /// <summary>Seconds without input before the mapper times out; 0 waits forever.</summary>
            public float timeout = 5f;
        }

        public sealed class Context
        {
            public int actionId;
            public ControllerMap controllerMap;
            public AxisRange actionRange;
            public ActionElementMap actionElementMapToReplace;
        }

        public sealed class InputMappedEventData { public ActionElementMap actionElementMap; }
        public sealed class ConflictFoundEventData { public bool isProtected; public Action<ConflictResponse> responseCallback; }
        public sealed class ErrorEventData { }
        public sealed class StoppedEventData { }
        public sealed class CanceledEventData { }
        public sealed class StartedEventData { }
        public sealed class TimedOutEventData { }

        internal static readonly List<InputMapper> listening = new List<InputMapper>();

        public Options options { get; set; } = new Options();

        public event Action<InputMappedEventData> InputMappedEvent;
        public event Action<StoppedEventData> StoppedEvent;
        public event Action<ConflictFoundEventData> ConflictFoundEvent;
        public event Action<ErrorEventData> ErrorEvent;
        public event Action<CanceledEventData> CanceledEvent;
        public event Action<StartedEventData> StartedEvent;
        public event Action<TimedOutEventData> TimedOutEvent;

        Context context;
        float startTime;
        int startFrame;
        bool awaitingResponse;

        static InputMapper()
        {
            Engine.Updated += () => { foreach (InputMapper m in listening.ToArray()) m.Poll(); };
        }

        public bool Start(Context context)
        {
            Stop();
            if (context == null || context.controllerMap == null)
            {
                ErrorEvent?.Invoke(new ErrorEventData());
                return false;
            }
            this.context = context;
            startTime = Time.unscaledTime;
            startFrame = Time.frameCount;
            awaitingResponse = false;
            listening.Add(this);
            StartedEvent?.Invoke(new StartedEventData());
            return true;
        }

        /// <summary>Stops listening (Canceled, then Stopped) if it was.</summary>
        public void Stop()
        {
            if (End()) CanceledEvent?.Invoke(new CanceledEventData());
            else return;
            StoppedEvent?.Invoke(new StoppedEventData());
        }

        public void RemoveAllEventListeners()
        {
            InputMappedEvent = null;
            StoppedEvent = null;
            ConflictFoundEvent = null;
            ErrorEvent = null;
            CanceledEvent = null;
            StartedEvent = null;
            TimedOutEvent = null;
        }

        bool End()
        {
            awaitingResponse = false;
            return listening.Remove(this);
        }

        void Poll()
        {
            if (awaitingResponse || Time.frameCount <= startFrame) return;
            ControllerMap map = context.controllerMap;
            Controller c = map.controller;
            if (c.type == ControllerType.Joystick && !ReInput.joysticks.Contains((Joystick)c))
            {
                End();
                ErrorEvent?.Invoke(new ErrorEventData());
                StoppedEvent?.Invoke(new StoppedEventData());
                return;
            }
            if (options.timeout > 0 && Time.unscaledTime - startTime >= options.timeout)
            {
                End();
                TimedOutEvent?.Invoke(new TimedOutEventData());
                StoppedEvent?.Invoke(new StoppedEventData());
                return;
            }
            if (!c.FindNewPress(options, out int element, out int sign)) return;

            AxisRange elementRange = !c.IsAxis(element) ? AxisRange.Positive
                : context.actionRange == AxisRange.Full ? AxisRange.Full : sign > 0 ? AxisRange.Positive : AxisRange.Negative;
            List<ActionElementMap> conflicts = map.maps.FindAll(m => m != context.actionElementMapToReplace && m.elementIdentifierId == element
                && (m.elementRange == elementRange || m.elementRange == AxisRange.Full || elementRange == AxisRange.Full));
            if (conflicts.Count == 0)
            {
                Assign(element, elementRange);
                return;
            }
            awaitingResponse = true;
            Context asked = context;
            // isProtected is always false here; Rewired sets it when the conflicting binding is
            // protected and may not be replaced.
            ConflictFoundEvent?.Invoke(new ConflictFoundEventData
            {
                isProtected = false,
                responseCallback = response =>
                {
                    if (!awaitingResponse || context != asked || !listening.Contains(this)) return;
                    awaitingResponse = false;
                    if (response == ConflictResponse.Replace)
                    {
                        map.maps.RemoveAll(conflicts.Contains);
                        Assign(element, elementRange);
                    }
                    else
                    {
                        Stop();
                    }
                },
            });
        }

        void Assign(int element, AxisRange elementRange)
        {
            ControllerMap map = context.controllerMap;
            ActionElementMap m = context.actionElementMapToReplace;
            if (m == null || !map.maps.Contains(m)) m = map.Add(context.actionId, element, context.actionRange, elementRange);
            m.actionId = context.actionId;
            m.elementIdentifierId = element;
            m.actionRange = context.actionRange;
            m.elementRange = elementRange;
            End();
            InputMappedEvent?.Invoke(new InputMappedEventData { actionElementMap = m });
            StoppedEvent?.Invoke(new StoppedEventData());
        }
    }
}
