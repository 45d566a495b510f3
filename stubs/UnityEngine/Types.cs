// Stand-in for the Unity engine: time, input, logging, maths, prefs, assets and the devices. What a device
// would do (a URL opened, a sound played, a cursor change, a mixer parameter set) is printed as one line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    public enum KeyCode { None, Return, Escape, Space, Tab, LeftShift, RightShift, A, D, S, W, UpArrow, DownArrow, LeftArrow, RightArrow }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static readonly HashSet<int> buttons = new HashSet<int>();
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static bool GetMouseButtonDown(int button) => buttons.Contains(button);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
    }

    public enum HideFlags { None = 0, DontSave = 52 }
    public enum CursorMode { Auto, ForceSoftware }

    public static class Mathf
    {
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int RoundToInt(float v) => (int)Math.Round(v, MidpointRounding.ToEven);
        public static int FloorToInt(float v) => (int)Math.Floor(v);
    }

    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new Vector2(0, 0);
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 one => new Vector3(1, 1, 1);
    }

    public record struct Color(float r, float g, float b, float a = 1f)
    {
        public static Color white => new Color(1, 1, 1);
        public static Color grey => new Color(0.5f, 0.5f, 0.5f);
        public static Color red => new Color(1, 0, 0);
    }

    /// <summary>Kept in a file, as Unity keeps them; a test points <see cref="path"/> elsewhere.</summary>
    public static class PlayerPrefs
    {
        public static string path = Environment.GetEnvironmentVariable("UNITY_PREFS_FILE")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "Martian", "prefs");
        static Dictionary<string, object> values;
        static string loadedFrom;

        static Dictionary<string, object> Values
        {
            get
            {
                if (loadedFrom == path) return values;
                loadedFrom = path;
                values = new Dictionary<string, object>();
                if (File.Exists(path))
                    foreach (var parts in File.ReadAllLines(path).Select(l => l.Split('\t')).Where(p => p.Length == 3))
                    {
                        string text = Uri.UnescapeDataString(parts[2]);
                        values[Uri.UnescapeDataString(parts[1])] = parts[0] == "i" ? int.Parse(text)
                            : parts[0] == "f" ? float.Parse(text, CultureInfo.InvariantCulture) : text;
                    }
                return values;
            }
        }

        static T Get<T>(string key, T fallback) => Values.TryGetValue(key, out var v) && v is T t ? t : fallback;
        static void Set(string key, object value) { Values[key] = value; Save(); }

        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, Values.Select(kv => (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" +
                Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
        }
    }

    public static class Application
    {
        public static bool isPlaying => true;
        public static int loadedLevel => Engine.sceneIndex;
        public static void OpenURL(string url) => Console.WriteLine("[device] OpenURL " + url);
    }

    public class Sprite : Object { }
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class AudioClip : Object { }

    public class Material
    {
        public Texture mainTexture;
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        Material _material;
        public Material material => _material ??= new Material();
    }

    public class Camera : Behaviour
    {
        public static Camera main => FindObjectOfType<Camera>();
    }

    public static class Cursor
    {
        static bool _visible = true;
        public static bool visible
        {
            get => _visible;
            set { _visible = value; Console.WriteLine("[device] Cursor visible " + value); }
        }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode) =>
            Console.WriteLine("[device] Cursor " + (texture ? texture.name : "default"));
    }

    public static class AudioListener
    {
        static float _volume = 1f;
        public static float volume
        {
            get => _volume;
            set
            {
                if (value != _volume) Console.WriteLine("[device] Volume " + value.ToString(CultureInfo.InvariantCulture));
                _volume = value;
            }
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        internal static void Sound(AudioClip c) { if (c) Console.WriteLine("[device] Sound " + c.name); }
        public void Play() => Sound(clip);
        public void PlayOneShot(AudioClip c) => Sound(c);
        public static void PlayClipAtPoint(AudioClip c, Vector3 position) => Sound(c);
    }

    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteAlways : Attribute { }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public bool SetFloat(string param, float value)
        {
            if (floats.TryGetValue(param, out var old) && old == value) return true;
            floats[param] = value;
            Console.WriteLine("[device] Mixer " + name + " " + param + " = " + value.ToString(CultureInfo.InvariantCulture));
            return true;
        }
        public bool GetFloat(string param, out float value) => floats.TryGetValue(param, out value);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
        public static Scene GetActiveScene() => new Scene { name = Engine.sceneName };
    }
}
