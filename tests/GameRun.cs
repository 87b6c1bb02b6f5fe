using System;
using System.IO;
using GameServer;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
///     The game as the host starts it: a game server stand-in of its own, the host's scene, the
///     log-in done. Lines are typed as a player types them to the host.
/// </summary>
public sealed class GameRun : IDisposable
{
    public readonly Server server;
    public readonly HostSettings settings;
    public GameScene scene;

    public GameRun(Action<ServerOptions> serverOptions = null, Action<HostSettings> hostSettings = null, bool login = true)
    {
        ServerOptions options = new ServerOptions { Port = 0 };
        if (serverOptions != null) serverOptions(options);
        server = new Server(options);
        server.Start();
        settings = new HostSettings
        {
            serverHost = "127.0.0.1:" + server.Port,
            levelsFile = Path.Combine(AppContext.BaseDirectory, "Levels.json"),
            prefsFile = Path.Combine(Path.GetTempPath(), "solitaire-test-" + Guid.NewGuid() + ".txt"),
            // A fixed deal: no surprises, unless a test asks for the game's packs (null).
            surprisePacks = new PackObject[0]
        };
        if (hostSettings != null) hostSettings(settings);
        Engine.logToConsole = false;
        Engine.reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        scene = Program.Start(settings);
        if (login) Program.WaitForLogin();
    }

    public SocialManager SM { get { return SocialManager.Instance; } }
    public Level Level { get { return scene.levelWindow.GetComponent<Level>(); } }

    public string Do(string line)
    {
        return Program.Command(line);
    }

    public bool Active(string name)
    {
        return GameObject.Find(name) != null;
    }

    public string Text(string name)
    {
        return GameObject.Find(name).GetComponent<UILabel>().text;
    }

    public string SpriteOf(string name)
    {
        return GameObject.Find(name).GetComponent<UISprite>().spriteName;
    }

    // Plays moves on the open level: a card index, or D for the top pack card.
    public void Play(string moves)
    {
        foreach (string m in moves.Split(' '))
        {
            GameObject card = m == "D" ? Level.currentPackCardObj : Level.cardsLevel[int.Parse(m)];
            Assert.True(Engine.Click(card), "card " + m + " takes no click");
            Engine.Run(1f);
        }
    }

    // Level 1 from the menu, its first hint closed.
    public void StartLevel1()
    {
        Do("click PlayButton");
        Do("click TutorialContainer");
    }

    // A winning line of level 1, then the result windows closed: back on the map.
    public void WinLevel1()
    {
        StartLevel1();
        Play("5 6 D 7 4 D 3 1 D 2 0");
        Engine.Run(2f);
        Do("click OkButton");
        Do("click OkButton");
    }

    // A restart of the game on the same device: the same prefs, the same server.
    public void Restart()
    {
        Engine.SavePrefs();
        scene = Program.Start(settings);
        Program.WaitForLogin();
    }

    // Every test's run ends with no script having thrown.
    public void Dispose()
    {
        string[] thrown = Engine.Errors.FindAll(e => e.Contains("Exception")).ToArray();
        Engine.Reset();
        server.Stop();
        File.Delete(settings.prefsFile);
        Assert.Empty(thrown);
    }
}
