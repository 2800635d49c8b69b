// Stand-in for renderers, materials, lights, cameras, particles and animators (UnityEngine): keeps the state the game sets and reads; no rendering.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static void ResetState() => found.Clear();
        /// <summary>
        /// Any name gives a shader here, made on the first request and reused after that; Unity
        /// returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out Shader s) || s == null) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        internal Object owner;
        public Shader shader;
        /// <summary>
        /// This is fixed at 2000 whatever the shader is; in Unity a render queue that was never set
        /// reads as the shader's own queue.
        /// </summary>
        public int renderQueue = 2000;

        public Material(Shader shader) { this.shader = shader; colors["_Color"] = Color.white; }
        public Material(Material source)
        {
            name = source.name; shader = source.shader; renderQueue = source.renderQueue;
            foreach (var p in source.colors) colors[p.Key] = p.Value;
            foreach (var p in source.floats) floats[p.Key] = p.Value;
            foreach (var p in source.offsets) offsets[p.Key] = p.Value;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Vector2 mainTextureOffset { get => offsets.TryGetValue("_MainTex", out Vector2 v) ? v : Vector2.zero; set => SetTextureOffset("_MainTex", value); }
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : default(Color);
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float f) ? f : 0f;
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
        /// <summary>
        /// This is true only for names set through this class, plus _Color from the shader
        /// constructor; Unity answers from the shader's declared properties, so a property the
        /// shader has counts even before it is set.
        /// </summary>
        public bool HasProperty(string name) => colors.ContainsKey(name) || floats.ContainsKey(name) || offsets.ContainsKey(name);
    }

    public class Renderer : Component
    {
        Material[] slots = new Material[0];
        public bool enabled { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;

        public Material[] sharedMaterials { get => (Material[])slots.Clone(); set => slots = value == null ? new Material[0] : (Material[])value.Clone(); }
        public Material sharedMaterial { get => slots.Length > 0 ? slots[0] : null; set => SetFirst(value); }
        // Reading material(s) gives this renderer its own copies, made once, as the engine does.
        public Material material { get { Instance(0); return sharedMaterial; } set => SetFirst(value); }
        public Material[] materials
        {
            get { for (int i = 0; i < slots.Length; i++) Instance(i); return sharedMaterials; }
            set => sharedMaterials = value;
        }

        void SetFirst(Material m) { if (slots.Length == 0) slots = new Material[1]; slots[0] = m; }
        void Instance(int i)
        {
            if (i >= slots.Length || slots[i] == null || slots[i].owner == this) return;
            slots[i] = new Material(slots[i]) { name = slots[i].name + " (Instance)", owner = this };
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        // A new line has the engine's two points, (0, 0, 0) and (0, 0, 1).
        Vector3[] points = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        public Color startColor = Color.white, endColor = Color.white;
        public bool useWorldSpace = true;
        public int numCapVertices;
        public int positionCount { get => points.Length; set => System.Array.Resize(ref points, Mathf.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < positions.Length && i < points.Length; i++) points[i] = positions[i]; }
    }

    public class Mesh : Object
    {
        internal MeshFilter owner;
        public Vector3[] vertices = new Vector3[0];
        public void GetVertices(List<Vector3> result) { result.Clear(); result.AddRange(vertices); }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        // Reading mesh gives this filter its own copy, made once, as the engine does.
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null || sharedMesh.owner != this)
                    sharedMesh = new Mesh { name = sharedMesh != null ? sharedMesh.name + " Instance" : "", vertices = sharedMesh != null ? (Vector3[])sharedMesh.vertices.Clone() : new Vector3[0], owner = this };
                return sharedMesh;
            }
            set => sharedMesh = value;
        }
    }

    public class Sprite : Object { }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f, range = 10f;
    }

    public class Camera : Behaviour { }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Both calls are ignored here; Unity's Animator stores the parameter and can change state
        /// because of it.
        /// </summary>
        public void SetTrigger(string name) { }
        public void SetFloat(string name, float value) { }
    }

    public enum ParticleSystemSimulationSpace { Local }

    /// <summary>
    /// No particles are emitted or simulated; only the play and pause flags and the elapsed time
    /// are kept, and they move forward once per engine update.
    /// </summary>
    public class ParticleSystem : Component
    {
        static readonly HashSet<ParticleSystem> awake = new HashSet<ParticleSystem>();
        static void ResetState() => awake.Clear();
        bool playing, paused;
        float time;
        public readonly MainModule main = new MainModule();
        public readonly EmissionModule emission = new EmissionModule();
        public readonly ShapeModule shape = new ShapeModule();
        public readonly CollisionModule collision = new CollisionModule();

        static ParticleSystem() { Engine.Updated += Tick; }

        public bool isPlaying => playing && !paused;
        public bool isStopped => !playing;

        public void Play(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren)) { if (!p.playing) p.time = 0f; awake.Add(p); p.playing = true; p.paused = false; }
        }
        public void Stop(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren)) { awake.Add(p); p.playing = p.paused = false; }
        }
        // Fast-forwards by t seconds and leaves the system paused, as the engine does.
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            foreach (var p in Systems(withChildren)) { if (restart) p.time = 0f; awake.Add(p); p.playing = p.paused = true; p.Advance(t); }
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        void Advance(float dt)
        {
            time += dt;
            if (!main.loop && time >= main.duration + main.startLifetime.constantMax) playing = paused = false;
        }

        static void Tick()
        {
            foreach (var p in Object.FindObjectsOfType<ParticleSystem>())
            {
                if (awake.Add(p)) { p.playing = p.main.playOnAwake; p.paused = false; p.time = 0f; }
                else if (p.isPlaying) p.Advance(Time.deltaTime);
            }
        }

        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public float constant { get => constantMax; set => constantMin = constantMax = value; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            /// <summary>
            /// Both constructors drop their argument, so the colour or gradient passed in is lost;
            /// Unity keeps it.
            /// </summary>
            public MinMaxGradient(Color color) { }
            public MinMaxGradient(Gradient gradient) { }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        // The engine's modules are structs that write through to their system; classes do the same here.
        [System.Serializable]
        public class MainModule
        {
            public float duration = 5f;
            public bool loop = true, playOnAwake = true;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, gravityModifier = 0f;
            public MinMaxGradient startColor = Color.white;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
        }
        [System.Serializable] public class EmissionModule { public MinMaxCurve rateOverTime = 10f; }
        [System.Serializable] public class ShapeModule { public float radius = 1f, length = 5f, sphericalDirectionAmount; }
        [System.Serializable] public class CollisionModule { public LayerMask collidesWith = -1; }
    }
}
