using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using StandIn;
using UnityEngine;

/// <summary>
///     The start: does Unity's part and no more. Builds the scene, starts the game server
///     stand-in (unless --server names one), runs frames and reads the player's typed lines:
///     click NAME, hover NAME [off], key escape, focus off|on, wait SECONDS, show, quit.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        HostSettings settings = new HostSettings();
        settings.prefsFile = "solitaire-prefs.txt";
        settings.levelsFile = Path.Combine(AppContext.BaseDirectory, "Levels.json");
        GameServer.Server server = null;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--server": settings.serverHost = args[++i]; break;
                case "--prefs": settings.prefsFile = args[++i]; break;
                case "--offline": Engine.reachability = NetworkReachability.NotReachable; break;
                case "--quiet": Engine.logToConsole = false; break;
                case "--facebook": settings.facebookId = args[++i]; break;
                default:
                    Console.Error.WriteLine("unknown option " + args[i]);
                    return 2;
            }
        }
        if (Array.IndexOf(args, "--server") < 0)
        {
            server = new GameServer.Server(new GameServer.ServerOptions { Port = 0 });
            server.Start();
            settings.serverHost = "127.0.0.1:" + server.Port;
            Console.WriteLine("game server stand-in on " + settings.serverHost);
        }

        Start(settings);
        WaitForLogin();
        Console.WriteLine("ready: " + Help);
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "quit") break;
            if (line.Length > 0) Console.WriteLine(Command(line));
        }
        Engine.SavePrefs();
        if (server != null) server.Stop();
        return 0;
    }

    const string Help = "click NAME, hover NAME [off], key escape, focus off|on, wait SECONDS, show, quit";

    /// <summary>
    ///     A new engine scene with the game in it, the Facebook stand-in's user set.
    /// </summary>
    public static GameScene Start(HostSettings settings)
    {
        Engine.Reset(settings.prefsFile);
        // A launch of the app starts with no store: Purchaser keeps it in static fields.
        foreach (string name in new[] { "m_StoreController", "m_StoreExtensionProvider" })
            typeof(CompleteProject.Purchaser).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Facebook.Unity.FacebookStandIn.Reset();
        DevToDev.AnalyticsStandIn.Clear();
        Assets.SimpleAndroidNotifications.NotificationStandIn.Clear();
        UnityEngine.Advertisements.Advertisement.shown.Clear();
        Facebook.Unity.FacebookStandIn.SetUser(settings.facebookId, settings.facebookFirstName, settings.facebookLastName, "");
        scene = GameScene.Build(settings);
        return scene;
    }

    static GameScene scene;

    // The log-in (10 s at most) comes before the menu, as a loading screen would, so that the
    // menu shows with the player's saved settings.
    public static void WaitForLogin()
    {
        Engine.Run(2f);
        for (int i = 0; i < 300 && !NetworkApi.Instance.IsLoggedIn; i++) Engine.Frame();
        scene.startWindow.SetActive(true);
        Engine.Run(0.5f);
    }

    /// <summary>
    ///     One typed line; the game runs on for a moment after it, as it would under a player.
    /// </summary>
    public static string Command(string line)
    {
        string[] parts = line.Split(new[] { ' ' }, 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0])
        {
            case "click":
            {
                GameObject go = FindObject(arg);
                if (go == null) return "no such object: " + arg;
                GameObject tapped = Tapped(go);
                bool clicked = Engine.Click(tapped);
                Engine.Run(0.6f);
                string what = tapped == go ? arg : arg + " (the tap lands on " + tapped.name + ", on top of it)";
                return clicked ? "clicked " + what : what + " takes no click";
            }
            case "hover":
            {
                bool over = !arg.EndsWith(" off");
                string name = over ? arg : arg.Substring(0, arg.Length - 4);
                GameObject go = FindObject(name);
                if (go == null) return "no such object: " + name;
                Engine.Hover(go, over);
                Engine.Run(0.4f);
                return (over ? "hovering " : "left ") + name;
            }
            case "key":
                if (arg != "escape") return "keys: escape";
                Engine.Press(KeyCode.Escape);
                Engine.Run(0.6f);
                return "pressed escape";
            case "focus":
                if (arg != "off" && arg != "on") return "focus off, focus on";
                Engine.Focus(arg == "on");
                Engine.Run(0.6f);
                return arg == "on" ? "the app is back" : "the app is in the background";
            case "wait":
            {
                float seconds;
                if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) return "wait SECONDS";
                Engine.Run(seconds);
                return "waited " + arg + " s";
            }
            case "show":
                return Show();
            default:
                return "commands: " + Help;
        }
    }

    // An active object by name or path; NAME#k picks the k-th active object of that name. Of
    // several cards of that name, NAME takes one that lies on top at its own spot.
    public static GameObject FindObject(string name)
    {
        int k = 1;
        int hash = name.LastIndexOf('#');
        bool numbered = hash > 0 && int.TryParse(name.Substring(hash + 1), out k);
        if (numbered) name = name.Substring(0, hash);
        else k = 1;
        if (k == 1 || name.Contains("/"))
        {
            GameObject go = GameObject.Find(name);
            if (go != null && !numbered && go.GetComponent<Card>() != null)
                foreach (Transform t in go.transform.parent)
                    if (t.name == name && t.gameObject.activeInHierarchy && Tapped(t.gameObject) == t.gameObject) return t.gameObject;
            return go;
        }
        foreach (GameObject root in Engine.Roots)
            foreach (Transform t in root.GetComponentsInChildren<Transform>(false))
                if (t.name == name && --k == 0) return t.gameObject;
        return null;
    }

    /// <summary>
    ///     Where a tap on this card lands, as NGUI's raycast by widget depth: on the topmost card
    ///     with an enabled collider at the same spot (the pack's stack, the pile). Anything else
    ///     takes the tap itself.
    /// </summary>
    public static GameObject Tapped(GameObject go)
    {
        if (go.GetComponent<Card>() == null) return go;
        GameObject top = null;
        foreach (Transform t in go.transform.parent)
        {
            Collider c = t.GetComponent<Collider>();
            if (t.gameObject.activeInHierarchy && t.GetComponent<Card>() != null && c != null && c.enabled
                && t.localPosition == go.transform.localPosition
                && (top == null || t.GetComponent<UIWidget>().depth > top.GetComponent<UIWidget>().depth))
                top = t.gameObject;
        }
        return top ?? go;
    }

    /// <summary>
    ///     The active windows under "UI Root", each with its labels, sprites and buttons.
    /// </summary>
    public static string Show()
    {
        StringBuilder sb = new StringBuilder();
        GameObject root = GameObject.Find("UI Root");
        foreach (Transform window in root.transform)
        {
            if (!window.gameObject.activeInHierarchy) continue;
            int before = sb.Length;
            sb.Append("[").Append(window.name).Append("]\n");
            int header = sb.Length;
            Describe(window, 1, sb);
            if (sb.Length == header && window.name != "StartGameWindow") sb.Length = before;
        }
        return sb.ToString().TrimEnd();
    }

    static void Describe(Transform t, int depth, StringBuilder sb)
    {
        foreach (Transform child in t)
        {
            GameObject go = child.gameObject;
            UIWidget widget = go.GetComponent<UIWidget>();
            // A hidden widget hides what lies on it, as NGUI's alpha does.
            if (!go.activeInHierarchy || (widget != null && widget.alpha == 0f)) continue;
            string what = Describe(go);
            if (what != null) sb.Append(' ', depth * 2).Append(what).Append('\n');
            Describe(child, what != null ? depth + 1 : depth, sb);
        }
    }

    static string Describe(GameObject go)
    {
        UILabel label = go.GetComponent<UILabel>();
        UISprite sprite = go.GetComponent<UISprite>();
        UIButton button = go.GetComponent<UIButton>();
        if (label != null) return go.name + ": \"" + label.text + "\"";
        if (button != null) return go.name + (button.isEnabled ? " (button)" : " (disabled)") + (sprite != null ? " [" + sprite.spriteName + "]" : "");
        if (sprite != null && go.GetComponent<Card>() == null && !string.IsNullOrEmpty(sprite.spriteName)) return go.name + " [" + sprite.spriteName + "]";
        if (go.GetComponent<Card>() != null) return go.name + " [" + sprite.spriteName + "]";
        return null;
    }
}
