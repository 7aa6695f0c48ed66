// Stand-in for the Unity engine, which can't be had here: only the members that the plug-in, the
// game's stand-in and the host's part call. Objects, the hierarchy, the frame loop and the maths
// are real; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    /// <summary>Base of every engine object; a destroyed one compares equal to null, as in the engine.</summary>
    public class Object
    {
        private bool _destroyed;
        public string name;

        /// <summary>Copies original with its children and components under parent.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            // The copy keeps the original's name; Unity appends "(Clone)" to the name of an
            // instantiated object.
            GameObject copy = new GameObject(original.name);
            copy.SetActive(original.activeSelf);
            copy.transform.position = original.transform.position;
            copy.transform.localScale = original.transform.localScale;
            copy.transform.SetParent(parent);
            foreach (Component c in original._components)
                if (!(c is Transform)) copy.Attach((Component)c.MemberwiseClone());
            for (int i = 0; i < original.transform.childCount; i++)
                Instantiate(original.transform.GetChild(i).gameObject, copy.transform);
            return copy;
        }

        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            // Destruction takes effect at once, so the object compares equal to null straight
            // away; Unity destroys it at the end of the current frame.
            obj._destroyed = true;
            if (obj is GameObject go)
            {
                go.transform.SetParent(null);
                foreach (Component c in go._components) c._destroyed = true;
                foreach (Transform child in go.transform._children.ToArray()) Destroy(child.gameObject);
            }
            else if (obj is Component component)
                component.gameObject._components.Remove(component);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aGone = (object)a == null || a._destroyed, bGone = (object)b == null || b._destroyed;
            return aGone || bGone ? aGone && bGone : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return this == other as Object; }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;
        /// <summary>
        /// Only the flag changes; Unity also sends OnEnable or OnDisable to the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        /// <summary>Adds a component; a behaviour joins the frame loop and gets its Awake, as in the engine.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            Attach(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            _components.Add(c);
            // A behaviour gets Awake here even on an inactive object; Unity holds Awake back until
            // the object first becomes active.
            if (c is MonoBehaviour) EngineLoop.Start((MonoBehaviour)c);
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component c in _components)
                if (c is T) return (T)c;
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive) where T : Component
        {
            if (!includeInactive && !activeSelf) return null;
            T found = GetComponent<T>();
            for (int i = 0; (object)found == null && i < transform.childCount; i++)
                found = transform.GetChild(i).gameObject.GetComponentInChildren<T>(includeInactive);
            return found;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
    }

    public sealed class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        /// <summary>
        /// Position and scale are plain values that a parent does not compose: moving or scaling a
        /// parent leaves its children as they are, unlike Unity, where children follow.
        /// </summary>
        public Vector3 position;
        public Vector3 localScale = Vector3.one;

        public int childCount { get { return _children.Count; } }
        public Transform GetChild(int index) { return _children[index]; }

        public void SetParent(Transform parent)
        {
            if ((object)_parent != null) _parent._children.Remove(this);
            _parent = parent;
            if ((object)parent != null) parent._children.Add(this);
        }

        /// <summary>The descendant at a path of child names such as "Fx/Low", or null.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t._children.Find(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }
    }

    public class MonoBehaviour : Component
    {
    }

    /// <summary>
    /// The engine's frame loop: the host's part calls Frame once a frame, which advances Time and
    /// sends LateUpdate to each live behaviour, private methods included.
    /// </summary>
    public static class EngineLoop
    {
        private static readonly List<MonoBehaviour> _live = new List<MonoBehaviour>();

        internal static void Start(MonoBehaviour b)
        {
            _live.Add(b);
            Send(b, "Awake");
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.frameCount++;
            _live.RemoveAll(b => b == null);
            // Every live behaviour gets LateUpdate, even on an inactive GameObject; Unity calls it
            // only for enabled behaviours on active objects.
            foreach (MonoBehaviour b in _live.ToArray())
                if (b != null) Send(b, "LateUpdate");
        }

        private static void Send(MonoBehaviour b, string message)
        {
            for (Type t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public
                    | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(b, null); return; }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>A pinhole camera at its position looking along +z, on a fixed screen; z &lt; 0 is behind it.</summary>
    public sealed class Camera : Component
    {
        public const float ScreenWidth = 1920f, ScreenHeight = 1080f;
        private static readonly List<Camera> _all = new List<Camera>();

        public Camera() { _all.Add(this); }

        /// <summary>The first live camera.</summary>
        public static Camera main
        {
            get
            {
                // Any live camera qualifies; Unity's Camera.main returns the first enabled camera
                // tagged MainCamera.
                _all.RemoveAll(c => c == null);
                return _all.Count > 0 ? _all[0] : null;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 d = world - transform.position;
            float focal = 0.5f * ScreenHeight / (float)Math.Tan(Math.PI / 6); // 60 degrees high
            return new Vector3(ScreenWidth / 2 + focal * d.x / d.z, ScreenHeight / 2 + focal * d.y / d.z, d.z);
        }
    }

    /// <summary>Plays a prefab's clip; nothing is drawn here, so only its speed is kept.</summary>
    public sealed class Animator : Component
    {
        public float speed = 1f;
        public void Play(int stateHash, int layer, float normalizedTime) { }
    }

    public sealed class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public sealed class Shader : Object
    {
        internal readonly string[] _floatProperties;
        public bool isSupported = true;

        public Shader(string name, params string[] floatProperties)
        {
            this.name = name;
            _floatProperties = floatProperties;
        }
    }

    public sealed class Material : Object
    {
        private readonly Dictionary<string, float> _floats;
        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
            _floats = shader._floatProperties.ToDictionary(p => p, p => 0f);
        }

        public Material(Material source)
        {
            shader = source.shader;
            _floats = new Dictionary<string, float>(source._floats);
        }

        public bool HasProperty(string property) { return _floats.ContainsKey(property); }
        public void SetFloat(string property, float value) { _floats[property] = value; }
    }

    /// <summary>
    /// Reads the stand-in's own bundle listing: its header line, then a node a line, indented two
    /// spaces a level, with the names of its components; unindented nodes are the prefabs and
    /// lines starting with # are notes.
    /// </summary>
    public sealed class AssetBundle : Object
    {
        private const string Header = "stand-in asset bundle";
        private readonly List<GameObject> _prefabs = new List<GameObject>();

        /// <summary>Null for bytes this stand-in can't read, as the engine answers.</summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            string[] lines = Encoding.UTF8.GetString(binary).Replace("\r", "").Split('\n');
            if (lines[0] != Header) return null;
            AssetBundle bundle = new AssetBundle();
            List<Transform> path = new List<Transform>();
            foreach (string line in lines.Skip(1))
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#")) continue;
                int depth = (line.Length - line.TrimStart(' ').Length) / 2;
                if (depth > path.Count) return null;
                GameObject go = new GameObject(words[0]);
                path.RemoveRange(depth, path.Count - depth);
                if (depth == 0) bundle._prefabs.Add(go);
                else go.transform.SetParent(path[depth - 1]);
                path.Add(go.transform);
                foreach (string component in words.Skip(1))
                    if (component == "Animator") go.AddComponent<Animator>();
                    else if (component == "Graphic") go.AddComponent<UI.Graphic>();
                    else if (component == "TMP_Text") go.AddComponent<TMPro.TMP_Text>();
                    else return null;
            }
            return bundle;
        }

        public T[] LoadAllAssets<T>() where T : Object { return _prefabs.OfType<T>().ToArray(); }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) _prefabs.ForEach(Destroy);
            Destroy(this);
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
    }

    public static class Random
    {
        private static readonly System.Random _rng = new System.Random();
        /// <summary>
        /// Stays below 1 because NextDouble does, so Range never returns max; Unity's Random.value
        /// and float Range include both ends.
        /// </summary>
        public static float value { get { return (float)_rng.NextDouble(); } }
        public static float Range(float min, float max) { return min + (max - min) * value; }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                while (v.x * v.x + v.y * v.y + v.z * v.z > 1f);
                return v;
            }
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }

        public static void RGBToHSV(Color c, out float h, out float s, out float v)
        {
            float max = Math.Max(c.r, Math.Max(c.g, c.b)), range = max - Math.Min(c.r, Math.Min(c.g, c.b));
            v = max;
            s = max > 0f ? range / max : 0f;
            if (range <= 0f) h = 0f;
            else if (max == c.r) h = ((c.g - c.b) / range + 6f) % 6f / 6f;
            else if (max == c.g) h = ((c.b - c.r) / range + 2f) / 6f;
            else h = ((c.r - c.g) / range + 4f) / 6f;
        }

        public static Color HSVToRGB(float h, float s, float v)
        {
            // Each channel n sits at its own offset on the hue circle of six sectors.
            float Channel(float n)
            {
                float k = (n + h * 6f) % 6f;
                return v - v * s * Math.Max(0f, Math.Min(Math.Min(k, 4f - k), 1f));
            }
            return new Color(Channel(5f), Channel(3f), Channel(1f), 1f);
        }

        public static implicit operator Color32(Color c)
        {
            return new Color32(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));
        }

        private static byte Byte(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Component
    {
        public Color color = Color.white;
    }
}
