// Stand-in for the Unity engine's core (UnityEngine): objects, components, transforms, the frame loop
// (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy), coroutines,
// time, keyboard and mouse input with a device part for the start and tests, and the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver }
    public enum Space { World, Self }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube }

    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;
        string objectName = "";
        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;
        /// <summary>
        /// The short type name is used, so a GameObject prints as "Cube (GameObject)"; Unity prints
        /// the full type name, as in "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed) return;
            Engine.destroyQueue.Add((obj, Time.time + t));
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object or a component on a child makes its whole root persistent here; Unity
            // keeps only root objects and logs a warning for any other object.
            if (go != null) go.transform.root.gameObject.persistent = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            var clone = Engine.Clone(original, parent, instantiateInWorldSpace, null);
            return (T)clone;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Engine.Clone(original, parent, true, (position, rotation));

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => Engine.Find(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Find(typeof(T), false).Cast<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool persistent;
        Transform tr;
        /// <summary>
        /// Any string is accepted as a tag, and CompareTag below just compares strings; Unity
        /// throws when a tag that the project does not define is set, and logs an error when
        /// CompareTag gets one.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            tr = new Transform();
            Attach(tr);
            Engine.objects.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => tr;
        public bool activeSelf => activeFlag;
        public bool activeInHierarchy => !destroyed && activeFlag && (tr.parent is null || tr.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            Engine.ChangeHierarchy(this, () => activeFlag = value);
        }

        internal void Attach(Component c) { c.go = this; components.Add(c); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            if (type == typeof(RectTransform) && !(tr is RectTransform)) ReplaceTransform(new RectTransform());
            if (typeof(Transform).IsAssignableFrom(type)) return tr;
            var c = (Component)Activator.CreateInstance(type, true);
            if (c is MonoBehaviour) Engine.ApplyDefaults(c, 0);
            Attach(c);
            if (activeInHierarchy) Engine.Activate(c);
            return c;
        }

        void ReplaceTransform(Transform next)
        {
            var old = tr;
            next.CopyFrom(old);
            components[components.IndexOf(old)] = next;
            next.go = this;
            tr = next;
            foreach (var child in old.children) child.parentTr = next;
            next.children.AddRange(old.children);
            if (old.parentTr != null) old.parentTr.children[old.parentTr.children.IndexOf(old)] = next;
            old.destroyed = true;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();

        internal IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in tr.children.ToList())
                foreach (var d in child.gameObject.Descendants(includeInactive)) yield return d;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
            => Descendants(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Descendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>()); }
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Type type)
        {
            for (var t = tr; t != null; t = t.parentTr) { var c = t.gameObject.GetComponent(type); if (c != null) return c; }
            return null;
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            // The message is passed to every MonoBehaviour that is not destroyed, even on an
            // inactive object; Unity sends no messages to inactive objects.
            foreach (var c in components.ToList())
                if (c is MonoBehaviour mb && !mb.destroyed) received |= Engine.Call(mb, methodName, value, true);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Engine.Log("Error: SendMessage " + methodName + " has no receiver! (" + name + ")");
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.Trim('/').Split('/');
                foreach (var root in Engine.objects.Where(g => g.activeInHierarchy && g.tr.parentTr == null && g.name == parts[0]))
                {
                    var found = parts.Length == 1 ? root.tr : root.tr.Find(string.Join("/", parts.Skip(1)));
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return Engine.objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            // A cylinder gets a BoxCollider here; Unity gives a cylinder primitive a
            // CapsuleCollider.
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule) go.AddComponent<CapsuleCollider>();
            else go.AddComponent<BoxCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public void GetComponentsInChildren<T>(List<T> results) => go.GetComponentsInChildren(results);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public bool CompareTag(string tag) => go.CompareTag(tag);
        public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb && go != null && go.activeInHierarchy && mb.awoken && !destroyed)
                    Engine.Call(mb, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => enabledFlag && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (!gameObject.activeInHierarchy)
            {
                Engine.Log("Error: Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Engine.coroutines.Add(co);
            co.Advance();
            return co;
        }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in Engine.coroutines) if (c.owner == this && c.root == routine) c.done = true; }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTr;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos = Vector3.zero, localScl = Vector3.one;
        Quaternion localRot = Quaternion.identity;

        internal virtual void CopyFrom(Transform other)
        {
            localPos = other.localPos; localRot = other.localRot; localScl = other.localScl; parentTr = other.parentTr;
        }

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 position
        {
            get => parentTr != null ? parentTr.TransformPoint(localPos) : localPos;
            set => localPosition = parentTr != null ? parentTr.InverseTransformPoint(value) : value;
        }
        public Quaternion rotation
        {
            get => parentTr != null ? parentTr.rotation * localRot : localRot;
            set => localRotation = parentTr != null ? Quaternion.Inverse(parentTr.rotation) * value : value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentTr != null ? Vector3.Scale(parentTr.lossyScale, localScl) : localScl;
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }

        static Vector3 Div(Vector3 v, Vector3 s) => new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPos + localRot * Vector3.Scale(localScl, p);
            return parentTr != null ? parentTr.TransformPoint(v) : v;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = parentTr != null ? parentTr.InverseTransformPoint(p) : p;
            return Div(Quaternion.Inverse(localRot) * (v - localPos), localScl);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public Transform parent { get => parentTr; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentTr != null) t = t.parentTr; return t; } }
        public int childCount => children.Count;
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException; Unity throws a
        /// UnityException reporting that the transform child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTr) || ReferenceEquals(p, this)) return;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            Engine.ChangeHierarchy(gameObject, () =>
            {
                parentTr?.children.Remove(this);
                parentTr = p;
                p?.children.Add(this);
            });
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                localScale = p != null ? Div(scale, p.lossyScale) : scale;
            }
            if (p != null) gameObject.persistent = false;
        }
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentTr) if (t == p) return true; return false; }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
        }
        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRot * q; else rotation = q * rotation;
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// The anchored position is simply the local position, and rect below depends only on
        /// sizeDelta and pivot; in Unity both also depend on the anchors and, for stretched
        /// anchors, on the parent's size.
        /// </summary>
        public Vector2 anchoredPosition { get => (Vector2)localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform r) { sizeDelta = r.sizeDelta; pivot = r.pivot; }
        }
    }

    // ---- coroutines ----
    public class YieldInstruction { internal virtual bool KeepWaiting => false; }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        object waitOn;
        int waitFrame;
        float waitUntil;
        internal enum Phase { Update, Fixed, EndOfFrame }
        internal Phase phase;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; stack.Push(routine); }
        internal override bool KeepWaiting => !done;

        internal bool Ready(Phase now)
        {
            if (done || now != phase) return false;
            switch (waitOn)
            {
                case null: return Time.frameCount > waitFrame || now != Phase.Update;
                case WaitForSeconds _: return Time.time >= waitUntil && Time.frameCount > waitFrame;
                case YieldInstruction y: return !y.KeepWaiting;
                case IEnumerator e: return !e.MoveNext();
                default: return Time.frameCount > waitFrame;
            }
        }

        internal void Advance()
        {
            while (!done)
            {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Engine.LogException(e); done = true; return; }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) { done = true; return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { stack.Push(nested); continue; }
                waitOn = y;
                waitFrame = Time.frameCount;
                phase = y is WaitForFixedUpdate ? Phase.Fixed : y is WaitForEndOfFrame ? Phase.EndOfFrame : Phase.Update;
                if (y is WaitForSeconds w) waitUntil = Time.time + w.seconds;
                return;
            }
        }
    }

    // ---- time ----
    public static class Time
    {
        internal static float now, unscaledNow, fixedNow, delta, unscaledDelta, realtime;
        internal static bool inFixed;
        internal static int frames;
        public static float time => inFixed ? fixedNow : now;
        public static float deltaTime => inFixed ? fixedDeltaTime : delta;
        public static float unscaledTime => unscaledNow;
        public static float unscaledDeltaTime => unscaledDelta;
        public static float fixedTime => fixedNow;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => frames;
        /// <summary>
        /// This clock moves only by the dt handed to each Engine.Step, not with wall-clock time as
        /// in Unity, so WaitForSecondsRealtime counts simulated frames.
        /// </summary>
        public static float realtimeSinceStartup => realtime;
        internal static void ResetState()
        {
            now = unscaledNow = fixedNow = delta = unscaledDelta = realtime = 0;
            frames = 0; inFixed = false; timeScale = 1f; fixedDeltaTime = 0.02f;
        }
    }

    // ---- input ----
    public static class Input
    {
        static readonly HashSet<KeyCode> device = new HashSet<KeyCode>();
        static HashSet<KeyCode> current = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
        static Vector3 mouse;
        public static void PressKey(KeyCode key) => device.Add(key);
        public static void ReleaseKey(KeyCode key) => device.Remove(key);
        public static void ReleaseAllKeys() => device.Clear();
        public static void MoveMouse(Vector3 position) => mouse = position;
        internal static void NextFrame() { previous = current; current = new HashSet<KeyCode>(device); }
        internal static void ResetState() { device.Clear(); current.Clear(); previous.Clear(); mouse = Vector3.zero; }

        public static IEnumerable<KeyCode> HeldKeys => current;
        public static bool GetKeyDown(KeyCode key) => current.Contains(key) && !previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !current.Contains(key) && previous.Contains(key);
        public static bool anyKeyDown => current.Any(k => !previous.Contains(k));
        public static Vector3 mousePosition => mouse;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11,
        JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17,
        JoystickButton18, JoystickButton19
    }

    // ---- inspector attributes (they only mark code for the editor) ----
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public abstract class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public class HideInInspector : Attribute { }
    public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    // ---- the frame loop (the stand-in's own: the start and the tests drive it) ----
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        public static event Action FrameStarted, Updated;
        public static event Action<string> LogWritten;
        /// <summary>Exceptions thrown by game code inside the loop (the engine logs them and goes on).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static bool EchoLog { get; set; } = true;

        public static void Log(string message)
        {
            if (EchoLog) Console.WriteLine(message);
            LogWritten?.Invoke(message);
        }
        internal static void LogException(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Exceptions.Add(e);
            Log("Error: " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        public static void Run(int frames, float dt = 1f / 60f) { for (int i = 0; i < frames; i++) Step(dt); }
        public static void RunSeconds(float seconds, float dt = 1f / 60f) => Run(Mathf.CeilToInt(seconds / dt - 0.0001f), dt);

        public static void Step(float dt = 1f / 60f)
        {
            ProcessDestroyQueue();
            Time.unscaledDelta = dt;
            Time.delta = Math.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
            Time.unscaledNow += dt;
            Time.realtime += dt;
            Time.now += Time.delta;
            Time.frames++;
            Input.NextFrame();
            FrameStarted?.Invoke();

            while (Time.timeScale > 0 && Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-5f)
            {
                Time.fixedNow += Time.fixedDeltaTime;
                Time.inFixed = true;
                try
                {
                    ForEachBehaviour(mb => Call(mb, "FixedUpdate"));
                    ResumeCoroutines(Coroutine.Phase.Fixed);
                }
                finally { Time.inFixed = false; }
            }

            // Start runs only after this frame's fixed steps, and FixedUpdate skips behaviours
            // that have not started, so a new behaviour gets no FixedUpdate in its first frame; in
            // Unity, Start comes before that frame's FixedUpdate.
            foreach (var mb in Behaviours().ToList())
                if (!mb.started && mb.isActiveAndEnabled && !mb.destroyed) { mb.started = true; Call(mb, "Start"); }
            ForEachBehaviour(mb => Call(mb, "Update"));
            ResumeCoroutines(Coroutine.Phase.Update);
            Updated?.Invoke();
            ForEachBehaviour(mb => Call(mb, "LateUpdate"));
            ResumeCoroutines(Coroutine.Phase.EndOfFrame);
            ProcessDestroyQueue();
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            foreach (var g in objects.ToList())
                if (!g.destroyed && g.activeInHierarchy)
                    foreach (var c in g.components.ToList())
                        if (c is MonoBehaviour mb) yield return mb;
        }
        static void ForEachBehaviour(Action<MonoBehaviour> action)
        {
            foreach (var mb in Behaviours().ToList())
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) action(mb);
        }

        static void ResumeCoroutines(Coroutine.Phase phase)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) co.done = true;
                if (co.Ready(phase)) co.Advance();
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void ProcessDestroyQueue()
        {
            var due = destroyQueue.Where(d => d.due <= Time.time).ToList();
            foreach (var d in due) { destroyQueue.Remove(d); DestroyNow(d.obj); }
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();
        static MethodInfo[] Methods(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out var found)) return found;
            var list = new List<MethodInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !list.Any(o => SameSignature(o, m))) list.Add(m);
            return methodCache[(type, name)] = list.ToArray();
        }
        static bool SameSignature(MethodInfo a, MethodInfo b)
            => a.GetParameters().Select(p => p.ParameterType).SequenceEqual(b.GetParameters().Select(p => p.ParameterType));
        internal static MethodInfo FindMethod(Type type, string name, object arg)
        {
            var ms = Methods(type, name);
            return ms.FirstOrDefault(m => m.GetParameters().Length == 1 && (arg == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
                ?? ms.FirstOrDefault(m => m.GetParameters().Length == 0);
        }

        internal static bool Call(MonoBehaviour mb, string name, object arg = null, bool withArg = false)
        {
            var m = FindMethod(mb.GetType(), name, arg);
            if (m == null) return false;
            try
            {
                var result = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
                // Any message method that returns an IEnumerator is started as a coroutine here,
                // Awake and Update included; Unity does not run Awake or Update as coroutines.
                if (result is IEnumerator routine && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
            }
            catch (Exception e) { LogException(e); }
            return true;
        }

        internal static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed) return;
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (mb.enabled && mb.gameObject.activeInHierarchy && !mb.destroyed) Call(mb, "OnEnable");
        }

        internal static void ChangeHierarchy(GameObject root, Action change)
        {
            var subtree = root.Descendants(true).ToList();
            var before = subtree.Select(g => g.activeInHierarchy).ToList();
            change();
            for (int i = 0; i < subtree.Count; i++)
            {
                var g = subtree[i];
                bool now = g.activeInHierarchy;
                if (now == before[i] || g.destroyed) continue;
                foreach (var c in g.components.ToList())
                {
                    if (!g.activeInHierarchy) { if (c is MonoBehaviour mb && mb.awoken && mb.enabled) { Call(mb, "OnDisable"); } }
                    else Activate(c);
                }
                if (!now) foreach (var co in coroutines) if (co.owner.gameObject == g) co.done = true;
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                bool active = go.activeInHierarchy;
                foreach (var c in go.components.ToList())
                {
                    if (c is MonoBehaviour mb && mb.awoken)
                    {
                        if (active && mb.enabled) Call(mb, "OnDisable");
                        Call(mb, "OnDestroy");
                    }
                    c.destroyed = true;
                }
                go.transform.parentTr?.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform destroys its whole GameObject here; Unity refuses this
                // with an error and tells the caller to destroy the GameObject instead.
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is MonoBehaviour mb && mb.awoken)
                {
                    if (mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnDisable");
                    Call(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            foreach (var g in objects.ToList())
            {
                if (g.destroyed || !includeInactive && !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.components.ToList())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        /// <summary>Destroys every root object not kept by DontDestroyOnLoad (a scene load).</summary>
        public static void UnloadScene()
        {
            foreach (var g in objects.ToList())
                if (!g.destroyed && g.transform.parent == null && !g.persistent) DestroyNow(g);
        }

        /// <summary>Destroys every object without messages and resets all static state of the stand-ins.</summary>
        public static void Reset()
        {
            foreach (var g in objects) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            objects.Clear(); destroyQueue.Clear(); coroutines.Clear(); Exceptions.Clear();
            foreach (var t in typeof(Engine).Assembly.GetTypes())
            {
                if (t.IsGenericTypeDefinition) continue;
                var m = t.GetMethod("ResetState", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (m != null && m.DeclaringType == t) m.Invoke(null, null);
            }
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool worldSpace, (Vector3 pos, Quaternion rot)? placement)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            // An Object that is neither a GameObject nor a component, such as a material, comes
            // back as the same instance; Unity's Instantiate returns a new copy of it.
            if (srcGo == null) return original;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component src, Component dst)>();
            var root = CloneTree(srcGo, map, pairs);
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map);
            root.name = srcGo.name + "(Clone)";
            if (parent != null)
            {
                root.transform.parentTr = parent;
                parent.children.Add(root.transform);
                if (worldSpace || placement.HasValue)
                {
                    var t = srcGo.transform;
                    root.transform.position = placement?.pos ?? t.position;
                    root.transform.rotation = placement?.rot ?? t.rotation;
                }
            }
            else if (placement.HasValue) { root.transform.localPosition = placement.Value.pos; root.transform.localRotation = placement.Value.rot; }
            root.SetActive(srcGo.activeSelf);
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            dst.activeFlag = false;
            map[src] = dst;
            if (src.transform is RectTransform) dst.AddComponent<RectTransform>();
            dst.transform.CopyFrom(src.transform);
            dst.transform.parentTr = null;
            map[src.transform] = dst.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform.children)
            {
                var cc = CloneTree(child.gameObject, map, pairs);
                cc.activeFlag = child.gameObject.activeFlag;
                cc.transform.parentTr = dst.transform;
                dst.transform.children.Add(cc.transform);
            }
            return dst;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour b) ((Behaviour)dst).enabled = b.enabled;
            for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f) || t.Assembly == typeof(Engine).Assembly) f.SetValue(dst, CloneValue(f.GetValue(src), map));
        }
        /// <summary>The serializer's defaults: a serialized field of a serializable class, list or array is never null.</summary>
        internal static void ApplyDefaults(object obj, int depth)
        {
            if (depth > 7) return;
            for (var t = obj.GetType(); t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f) || f.GetValue(obj) != null) continue;
                    var ft = f.FieldType;
                    object value = null;
                    if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
                    else if (ft.IsClass && !ft.IsAbstract && ft != typeof(string) && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        value = Activator.CreateInstance(ft);
                        ApplyDefaults(value, depth + 1);
                    }
                    if (value != null) f.SetValue(obj, value);
                }
        }
        static bool Serialized(FieldInfo f)
            => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !typeof(Delegate).IsAssignableFrom(f.FieldType);
        static object CloneValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CloneValue(a.GetValue(i), map), i);
                    return arr;
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum) return v;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) list.Add(CloneValue(item, map));
                return list;
            }
            if (type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && type.Namespace != "System")
            {
                var copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, CloneValue(f.GetValue(v), map));
                return copy;
            }
            return v;
        }
    }
}
