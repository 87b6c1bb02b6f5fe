// Stand-in for Unity's runtime services (UnityEngine): Time, Input, Application, Debug, PlayerPrefs, Resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public enum KeyCode
    {
        None, Escape
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        // A key pressed by the host is down for one frame.
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
    }

    public enum RuntimePlatform
    {
        OSXEditor, OSXPlayer, WindowsEditor, IPhonePlayer, Android
    }

    public enum NetworkReachability
    {
        NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        /// <summary>
        /// This is fixed to Android unless the host sets it, whereas Unity reports the platform
        /// that is actually running.
        /// </summary>
        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.Android;
        public static string version { get; internal set; } = "1.0";
        public static NetworkReachability internetReachability { get; internal set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        internal static readonly List<string> openedUrls = new List<string>();

        // Nothing can open a page here: the address is printed.
        public static void OpenURL(string url)
        {
            openedUrls.Add(url);
            Console.WriteLine("[OpenURL] " + url);
        }

        public static void Quit()
        {
            PlayerPrefs.Save();
            StandIn.Engine.quitRequested = true;
        }
    }

    public static class Debug
    {
        internal static readonly List<string> errors = new List<string>();

        public static void Log(object message) { Write(message); }

        public static void LogError(object message)
        {
            errors.Add(Convert.ToString(message, CultureInfo.InvariantCulture));
            Write("ERROR: " + message);
        }

        public static void LogException(Exception e)
        {
            errors.Add(e.ToString());
            Write("EXCEPTION: " + e);
        }

        static void Write(object message)
        {
            // Messages reach the console only when the host turns logToConsole on, whereas Unity
            // always writes them to its log; errors and exceptions are still kept in errors.
            if (StandIn.Engine.logToConsole) Console.WriteLine(message);
        }
    }

    // Kept in memory and, when the host names a folder, in a file there (written at the end of a
    // frame after a change, and on Save).
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static bool dirty;
        internal static string file;

        internal static void Load(string path)
        {
            values.Clear();
            file = path;
            dirty = false;
            if (path == null || !File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] p = line.Split('\t');
                if (p.Length != 3) continue;
                string key = Uri.UnescapeDataString(p[1]), v = Uri.UnescapeDataString(p[2]);
                if (p[0] == "i") values[key] = int.Parse(v, CultureInfo.InvariantCulture);
                else if (p[0] == "f") values[key] = float.Parse(v, CultureInfo.InvariantCulture);
                else values[key] = v;
            }
        }

        internal static void Flush()
        {
            if (dirty) Save();
        }

        public static void Save()
        {
            dirty = false;
            if (file == null) return;
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in values)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                sb.Append(type).Append('\t').Append(Uri.EscapeDataString(kv.Key)).Append('\t')
                  .Append(Uri.EscapeDataString(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            File.WriteAllText(file, sb.ToString());
        }

        static void Set(string key, object value) { values[key] = value; dirty = true; }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object v;
            return values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            object v;
            return values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object v;
            return values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static bool HasKey(string key) { return values.ContainsKey(key); }
    }

    // What the scene holds under Resources: the host registers it; missing art is a blank placeholder texture.
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object o;
            if (assets.TryGetValue(path, out o) && systemTypeInstance.IsInstanceOfType(o)) return o;
            // For a path with no asset, Unity returns null. Here every request whose type can hold
            // a Texture2D, including the untyped Load(path), gets a blank 2×2 texture named after
            // the path's last segment.
            if (o == null && systemTypeInstance.IsAssignableFrom(typeof(Texture2D)))
            {
                Texture2D blank = new Texture2D(2, 2);
                blank.name = path.Substring(path.LastIndexOf('/') + 1);
                return blank;
            }
            return null;
        }
    }
}
