// Stand-in for PlayerPrefs, JsonUtility, Application, Resources, Debug, Screen and settings (UnityEngine): prefs saved to a file, reflection JSON, recorded app requests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string loadedFrom;
        static readonly string[] sections = { "int", "float", "string" };

        /// <summary>
        /// Unity keeps these prefs in a platform store such as the registry or a plist, while this
        /// stub keeps them as a JSON file under persistentDataPath.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> P
        {
            get
            {
                string path = FilePath;
                if (prefs != null && path == loadedFrom) return prefs;
                prefs = new Dictionary<string, object>();
                loadedFrom = path;
                try
                {
                    if (File.Exists(path))
                    {
                        using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path));
                        foreach (string s in sections)
                            if (doc.RootElement.TryGetProperty(s, out JsonElement sec))
                                foreach (JsonProperty p in sec.EnumerateObject())
                                    prefs[p.Name] = s == "int" ? p.Value.GetInt32() : s == "float" ? p.Value.GetSingle() : p.Value.GetString();
                    }
                }
                catch (Exception e) { Engine.Log("Warning: PlayerPrefs file unreadable: " + e.Message); }
                return prefs;
            }
        }

        static T Get<T>(string key, T defaultValue) => P.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
        /// <summary>
        /// Every set writes the file at once here, whereas Unity writes prefs to disk only on Save
        /// or when the application quits.
        /// </summary>
        static void Set(string key, object value) { P[key] = value; Save(); }

        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static bool HasKey(string key) => P.ContainsKey(key);
        public static void DeleteAll() { P.Clear(); Save(); }

        public static void Save()
        {
            Dictionary<string, object> all = P;
            using var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                w.WriteStartObject();
                foreach (string s in sections)
                {
                    w.WriteStartObject(s);
                    foreach (KeyValuePair<string, object> kv in all)
                        if (kv.Value is int i && s == "int") w.WriteNumber(kv.Key, i);
                        else if (kv.Value is float f && s == "float") w.WriteNumber(kv.Key, f);
                        else if (kv.Value is string t && s == "string") w.WriteString(kv.Key, t);
                    w.WriteEndObject();
                }
                w.WriteEndObject();
            }
            File.WriteAllBytes(FilePath, stream.ToArray());
        }

        static void ResetState() { prefs = null; loadedFrom = null; }
    }

    public static class JsonUtility
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Assembly stubs = typeof(JsonUtility).Assembly;

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            object target = Create(type);
            Populate(json, target);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (!string.IsNullOrEmpty(json)) Populate(json, objectToOverwrite);
        }

        static void Populate(string json, object target)
        {
            try
            {
                using JsonDocument doc = JsonDocument.Parse(json);
                ReadInto(doc.RootElement, target);
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        static object Create(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            ConstructorInfo c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return c != null ? c.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // Serialised fields, base classes first; the engine's own object classes contribute none.
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType)
                && !(t.Assembly == stubs && typeof(Object).IsAssignableFrom(t)); t = t.BaseType) chain.Insert(0, t);
            bool engineStruct = type.IsValueType && type.Assembly == stubs;
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && !f.Name.StartsWith("<") && Serializable(f.FieldType)
                        && (engineStruct || f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                        yield return f;
        }

        static Type ElementOf(Type t) => t.IsArray ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool Serializable(Type t, bool element = false)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum) return true;
            Type e = ElementOf(t);
            if (e != null) return !element && ElementOf(e) == null && Serializable(e, true);
            if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsPointer) return false;
            return (t.IsValueType && t.Assembly == stubs) || (t.Attributes & TypeAttributes.Serializable) != 0 && t.Assembly != typeof(object).Assembly;
        }

        static void Newline(StringBuilder sb, bool pretty, int depth) { if (pretty) sb.Append('\n').Append(' ', depth * 4); }

        static void WriteObject(StringBuilder sb, object obj, bool pretty, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                if (!first) sb.Append(',');
                first = false;
                Newline(sb, pretty, depth + 1);
                WriteString(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, depth + 1);
            }
            if (!first) Newline(sb, pretty, depth);
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int depth)
        {
            Type e = ElementOf(t);
            if (t == typeof(string)) WriteString(sb, (string)v ?? "");
            else if (t == typeof(bool)) sb.Append((bool)v ? "true" : "false");
            else if (t.IsEnum) sb.Append(Convert.ToInt64(v, Inv).ToString(Inv));
            else if (t == typeof(float) || t == typeof(double))
            {
                string s = t == typeof(float) ? ((float)v).ToString("R", Inv) : ((double)v).ToString("R", Inv);
                sb.Append(s).Append(s.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0 ? ".0" : "");
            }
            else if (t == typeof(char)) sb.Append((int)(char)v);
            else if (t.IsPrimitive) sb.Append(Convert.ToString(v, Inv));
            else if (e != null)
            {
                sb.Append('[');
                int n = 0;
                if (v != null)
                    foreach (object item in (IEnumerable)v)
                    {
                        if (n++ > 0) sb.Append(',');
                        Newline(sb, pretty, depth + 1);
                        WriteValue(sb, item, e, pretty, depth + 1);
                    }
                if (n > 0) Newline(sb, pretty, depth);
                sb.Append(']');
            }
            else if (v == null && depth > 10) sb.Append("{}");
            else WriteObject(sb, v ?? Create(t), pretty, depth);
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
                        break;
                }
            sb.Append('"');
        }

        static object ReadInto(JsonElement j, object target)
        {
            if (j.ValueKind != JsonValueKind.Object) return target;
            foreach (FieldInfo f in Fields(target.GetType()))
                if (j.TryGetProperty(f.Name, out JsonElement p))
                    f.SetValue(target, Read(p, f.FieldType, f.GetValue(target)));
            return target;
        }

        static object Read(JsonElement j, Type t, object current)
        {
            JsonValueKind k = j.ValueKind;
            Type e = ElementOf(t);
            if (t == typeof(string)) return k == JsonValueKind.String ? j.GetString() : k == JsonValueKind.Null ? "" : j.GetRawText();
            if (t == typeof(bool)) return k == JsonValueKind.True || (k == JsonValueKind.Number && j.GetDouble() != 0);
            if (t.IsEnum || t.IsPrimitive)
            {
                if (k != JsonValueKind.Number) return current;
                if (t == typeof(float)) return (float)j.GetDouble();
                if (t == typeof(double)) return j.GetDouble();
                long n = j.TryGetInt64(out long l) ? l : (long)j.GetDouble();
                return t.IsEnum ? Enum.ToObject(t, n) : Convert.ChangeType(n, t, Inv);
            }
            if (e != null)
            {
                if (k != JsonValueKind.Array) return current;
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(e));
                foreach (JsonElement item in j.EnumerateArray()) list.Add(Read(item, e, null));
                if (!t.IsArray) return list;
                Array a = Array.CreateInstance(e, list.Count);
                list.CopyTo(a, 0);
                return a;
            }
            return k == JsonValueKind.Object ? ReadInto(j, current ?? Create(t)) : current;
        }
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
        Hungarian = 18
    }

    public static class Application
    {
        static string persistent;

        /// <summary>
        /// Unity's property is read-only and points to a per-user folder for the company and
        /// product; here it is settable, defaults to a folder beside the executable and creates
        /// that folder on each read.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string p = persistent ?? Path.Combine(AppContext.BaseDirectory, "persistent");
                Directory.CreateDirectory(p);
                return p;
            }
            set => persistent = value;
        }

        /// <summary>
        /// Unity reads this from the operating system and allows no setting; here it is a settable
        /// value that starts at English.
        /// </summary>
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static bool QuitRequested { get; private set; }
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>
        /// Quit and OpenURL only record the request here, while Unity closes the player and hands
        /// the link to the system.
        /// </summary>
        public static void Quit() => QuitRequested = true;
        public static void OpenURL(string url) => OpenedUrls.Add(url);

        static void ResetState()
        {
            systemLanguage = SystemLanguage.English;
            targetFrameRate = -1;
            QuitRequested = false;
            OpenedUrls.Clear();
        }
    }

    public class TextAsset : Object
    {
        byte[] data;

        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }

        public string text => new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd();
    }

    public static class Resources
    {
        static readonly string[] extensions = { ".txt", ".json", ".csv", ".bytes", ".xml", ".html", ".htm", ".yaml", ".fnt", "" };

        /// <summary>
        /// Unity can load any asset type from built Resources, but this stub returns null for
        /// anything but TextAsset and reads raw files from a Resources folder beside the
        /// executable, trying the listed extensions in order.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            string b = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            foreach (string ext in extensions)
                if (File.Exists(b + ext)) return new TextAsset(File.ReadAllBytes(b + ext)) { name = Path.GetFileName(path) } as T;
            return null;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Unity gives true only in the editor or a development build; here it is always true.
        /// </summary>
        public static bool isDebugBuild => true;
        public static void Log(object message) => Engine.Log(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Engine.Log("Warning: " + (message?.ToString() ?? "Null"));
        public static void LogError(object message) => Engine.Log("Error: " + (message?.ToString() ?? "Null"));
        /// <summary>
        /// DrawRay and DrawLine do nothing here, while Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        static readonly Resolution[] all =
        {
            new Resolution { width = 1280, height = 720 }, new Resolution { width = 1366, height = 768 },
            new Resolution { width = 1600, height = 900 }, new Resolution { width = 1920, height = 1080 },
            new Resolution { width = 2560, height = 1440 },
        };

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// Unity lists the modes the display supports; here it is a fixed list of five, copied on
        /// each read.
        /// </summary>
        public static Resolution[] resolutions => (Resolution[])all.Clone();

        /// <summary>
        /// Only stores the values, while Unity resizes the actual window or display.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        static void ResetState() => SetResolution(1920, 1080, true);
    }

    public enum ShadowQuality { Disable, HardOnly, All }

    public enum ShadowResolution { Low, Medium, High, VeryHigh }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
        static void ResetState() { ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f); ambientIntensity = 1f; }
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; } = 2;
        public static int vSyncCount { get; set; } = 1;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.High;

        static void ResetState()
        {
            antiAliasing = 2;
            vSyncCount = 1;
            shadows = ShadowQuality.All;
            shadowResolution = ShadowResolution.High;
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        static void ResetState() => visible = true;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
