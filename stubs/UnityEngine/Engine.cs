// The engine stand-in's own driver (not a Unity API): the host and the tests run frames, click, hover and press keys through it.
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
    public static class Engine
    {
        public static float frameTime = 1f / 30f;
        public static bool logToConsole = true;
        internal static bool quitRequested;
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        // A new, empty scene at time 0; prefs from the file named (in memory only with none). The
        // old scene is unloaded as Unity does: its scripts get OnDisable and OnDestroy.
        public static void Reset(string prefsFile = null)
        {
            foreach (GameObject root in Scene.roots.ToArray()) Scene.DestroyNow(root);
            Scene.Clear();
            Resources.assets.Clear();
            Debug.errors.Clear();
            Application.openedUrls.Clear();
            pressed.Clear();
            Input.down.Clear();
            Time.frameCount = 0;
            Time.time = Time.unscaledTime = Time.timeSinceLevelLoad = 0f;
            Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.timeScale = 1f;
            quitRequested = false;
            PlayerPrefs.Load(prefsFile);
        }

        public static RuntimePlatform platform { get { return Application.platform; } set { Application.platform = value; } }
        public static string version { get { return Application.version; } set { Application.version = value; } }
        public static NetworkReachability reachability { get { return Application.internetReachability; } set { Application.internetReachability = value; } }
        public static bool QuitRequested { get { return quitRequested; } }
        public static List<string> Errors { get { return Debug.errors; } }
        public static List<string> OpenedUrls { get { return Application.openedUrls; } }
        public static IEnumerable<GameObject> Roots { get { return Scene.roots.ToArray(); } }

        public static void Frame()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = frameTime;
            Time.deltaTime = frameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += frameTime;
            Time.timeSinceLevelLoad += Time.deltaTime;
            Input.down.UnionWith(pressed);
            pressed.Clear();
            Scene.Frame();
            Input.down.Clear();
            PlayerPrefs.Flush();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        // Frames until that much unscaled time has passed.
        public static void Run(float seconds)
        {
            float end = Time.unscaledTime + seconds - frameTime / 2;
            while (Time.unscaledTime < end) Frame();
        }

        // NGUI's click: OnClick to every script of an active object whose collider, if it has one, is on.
        public static bool Click(GameObject go)
        {
            if (!Reachable(go)) return false;
            go.SendMessage("OnClick");
            return true;
        }

        public static bool Hover(GameObject go, bool over)
        {
            if (!Reachable(go)) return false;
            go.SendMessage("OnHover", over);
            return true;
        }

        static bool Reachable(GameObject go)
        {
            if (!go || !go.activeInHierarchy) return false;
            Collider c = go.GetComponent<Collider>();
            return c == null || c.enabled;
        }

        // Down during the next frame.
        public static void Press(KeyCode key)
        {
            pressed.Add(key);
        }

        public static void Focus(bool focus)
        {
            foreach (MonoBehaviour mb in Scene.behaviours.ToArray())
                if (mb.live) Scene.Send(mb, "OnApplicationFocus", new object[] { focus });
        }

        // An object held as a prefab: outside the scene until instantiated.
        public static GameObject Prefab(string name)
        {
            return new GameObject(name, true);
        }

        public static void AddResource(string path, Object asset)
        {
            Resources.assets[path] = asset;
        }

        public static void SavePrefs()
        {
            PlayerPrefs.Save();
        }
    }
}
