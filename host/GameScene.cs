/*
 * Builds a whole Unity-style object tree in code: the main menu root, the game's managers, the
 * start, locations, map and level screens, and the pop-up windows, then wires the game's scripts
 * to one another and to buttons. Build loads the level data first, because LocationCount depends
 * on it, and then calls the builders in a fixed order. BuildPrefabs fills the private window
 * fields that the later builders read, and BuildLevel comes before BuildMap and BuildLocations.
 * Any cross-links that point at screens built later are set once every screen exists. The manager
 * objects stay inactive while their fields are filled, and are switched on together near the end.
 */
using System;
using System.IO;
using CompleteProject;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

/// <summary>
///     The scene that Unity would load: every object the scripts find by name or through an
///     inspector field, the prefabs and windows they instantiate, and the buttons wired to the
///     public methods that the scene's buttons call. Only what the code touches; no art.
/// </summary>
public class GameScene
{
    /// <summary>
    /// Top-level screens, filled by the Build* methods; code after the build reads them to find the
    /// scene's main windows.
    /// </summary>
    public GameObject uiRoot;
    public GameObject startWindow;
    public GameObject locationsPanel;
    public GameObject mapWindow;
    public GameObject levelWindow;
    /// <summary>
    /// Set once from the JSON file at the start of BuildAll. LocationCount rounds its length up to
    /// whole groups of 20, with a floor of 1: 45 levels give (45 + 19) / 20 = 3 locations, and 0
    /// levels give 0, raised to 1.
    /// </summary>
    LevelObject[] levels;

    // The locations that the level data fills, 20 levels each (GameManager.levelsInPack).
    int LocationCount { get { return Math.Max(1, (levels.Length + 19) / 20); } }

    public static LevelObject[] LoadLevels(string file)
    {
        // Reads the whole file and deserializes it as a JSON array. The StringEnumConverter lets
        // enum fields in the file be written by their names as well as their numbers.
        return JsonConvert.DeserializeObject<LevelObject[]>(File.ReadAllText(file), new StringEnumConverter());
    }

    /// <summary>
    ///     Builds the scene and points the game at this machine through its own settings.
    /// </summary>
    public static GameScene Build(HostSettings settings)
    {
        // Building happens in the instance method so the builders can share the window fields; the
        // caller gets the finished scene back.
        GameScene s = new GameScene();
        s.BuildAll(settings);
        return s;
    }

    // ---- small builders -------------------------------------------------------------------

    static GameObject Obj(string name, GameObject parent, bool active = true)
    {
        // With a null parent the object stays at the root. Passing false to SetParent keeps its
        // local position, rotation and scale as set, rather than keeping its world position.
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    static GameObject Prefab(string name)
    {
        // Every window, card, step and effect template comes from this one factory, keyed by name.
        return StandIn.Engine.Prefab(name);
    }

    static UILabel Label(string name, GameObject parent, string text = "")
    {
        // The label's text is set after the component is added, so an empty default leaves the
        // label blank.
        GameObject go = Obj(name, parent);
        UILabel label = go.AddComponent<UILabel>();
        label.text = text;
        return label;
    }

    static UISprite Sprite(string name, GameObject parent, string sprite = "", bool active = true)
    {
        // The active flag is applied before the sprite is added, so a hidden sprite never starts
        // out visible.
        GameObject go = Obj(name, parent, active);
        UISprite s = go.AddComponent<UISprite>();
        s.spriteName = sprite;
        return s;
    }

    static GameObject Button(string name, GameObject parent, EventDelegate.Callback onClick = null, bool active = true)
    {
        // The button's sprite name is the object's own name. The collider is what makes the object
        // clickable, and the callback, when given, is the first entry in onClick.
        GameObject go = Obj(name, parent, active);
        go.AddComponent<UISprite>().spriteName = name;
        go.AddComponent<BoxCollider>();
        UIButton button = go.AddComponent<UIButton>();
        if (onClick != null) EventDelegate.Add(button.onClick, onClick);
        return go;
    }

    static T Add<T>(GameObject go) where T : Component
    {
        // A thin wrapper that keeps manager wiring in BuildAll short; it returns the new component
        // so its fields can be set straight away.
        return go.AddComponent<T>();
    }

    // A window (a prefab) with its close button (WindowAnimation.CloseWindow) and, where it has
    // one, its confirm button (CloseWindow(true), raising the window's event).
    static GameObject Window(string name, bool confirm = false)
    {
        // The UIWidget and WindowAnimation come before the buttons, because the button delegates
        // capture wa. CloseWindow(false) is a plain close, and CloseWindow(true) is the confirm
        // path that raises the window's event.
        GameObject w = Prefab(name);
        w.AddComponent<UIWidget>();
        WindowAnimation wa = w.AddComponent<WindowAnimation>();
        Button("CloseButton", w, delegate { wa.CloseWindow(false); });
        if (confirm) Button("OkButton", w, delegate { wa.CloseWindow(true); });
        return w;
    }

    // The close button of a window that has an exit of its own calls that exit.
    static void CloseWith(GameObject window, EventDelegate.Callback exit)
    {
        // This depends on the child named CloseButton that Window creates. Clearing onClick drops
        // the default CloseWindow(false), so only the exit passed in runs, and that exit must
        // close the window itself.
        UIButton close = window.transform.Find("CloseButton").GetComponent<UIButton>();
        close.onClick.Clear();
        EventDelegate.Add(close.onClick, exit);
    }

    // ---- the scene ---------------------------------------------------------------------------

    void BuildAll(HostSettings settings)
    {
        // The levels must be loaded before anything uses LocationCount: the location buttons, the
        // map animations and the default surprise packs.
        levels = LoadLevels(settings.levelsFile);
        StandIn.Engine.version = settings.version;
        StandIn.Engine.platform = settings.platform;

        // Managers, as Unity would wake them: the scripts' Awake runs as each is added.
        GameObject dev = Obj("[devtodev_initialize]", null);
        // The analytics object is active from the start and keeps this exact name, because
        // BuildLevel later finds it by that name.
        Add<DevtodevSolitaire>(dev);

        GameObject netObj = new GameObject("NetworkApi");
        netObj.SetActive(false);
        // The network object is inactive while protocol and host are set, so both are in place
        // before the component wakes when netObj is switched on.
        NetworkApi net = Add<NetworkApi>(netObj);
        net.protocol = settings.protocol;
        net.host = settings.serverHost;

        GameObject gm = new GameObject("GameManager");
        gm.SetActive(false);
        // The purchase, ad and notification components share the GameManager object, so all of
        // them wake together when gm is switched on.
        GameManager manager = Add<GameManager>(gm);
        Add<Purchaser>(gm);
        Add<AdManager>(gm);
        Add<Assets.SimpleAndroidNotifications.AndroidNotificationSystem>(gm);

        GameObject smObj = new GameObject("SocialManager");
        smObj.SetActive(false);
        SocialManager sm = Add<SocialManager>(smObj);
        // As with the network object, the server address and store are assigned before smObj is
        // activated.
        sm.serverIp = settings.pingAddress;
        sm.store = settings.store;

        GameObject mainMenuRoot = Obj("UI Root Main Menu", null);
        GameObject music = Obj("BackgroundMusic", mainMenuRoot);
        Add<AudioSource>(music);
        BackgroundMusic bg = Add<BackgroundMusic>(music);
        // Four clips are created, and each is given only a name; BackgroundMusic picks its clip by
        // these names.
        bg.clips = new AudioClip[4];
        string[] clips = { "menu", "music", "waterfall", "lake" };
        for (int i = 0; i < clips.Length; i++) { bg.clips[i] = new AudioClip(); bg.clips[i].name = clips[i]; }

        // The map and level backgrounds and the animation holder sit at the root beside the UI
        // roots, not under them.
        Obj("MapBackground", null).AddComponent<SpriteRenderer>();
        Obj("LevelBackground", null).AddComponent<SpriteRenderer>();
        Obj("LevelAnimations", null);

        uiRoot = Obj("UI Root", null);
        Obj("CardsMoveEffect", uiRoot);

        // Order matters. BuildPrefabs creates shopGold, action, giveGold and buyMagicCard, which
        // the later builders read. The level comes before the map, and the map before the
        // locations, because BuildLocations sets mapWindow's Map.wndLocation. The start window
        // comes after both of the windows it links to.
        BuildPrefabs(sm);
        BuildLevel(settings);
        BuildMap();
        BuildLocations();
        BuildStart();
        BuildTutorialAndMessage();
        // These links point from earlier-built screens to later ones, so they can only be set
        // after all the builders have run.
        Level level = levelWindow.GetComponent<Level>();
        level.wndMap = mapWindow;
        level.wndLocations = locationsPanel;
        mapWindow.GetComponent<Map>().wndLevel = levelWindow;
        locationsPanel.GetComponent<Locations>().wndStart = startWindow;

        GameObject servicesMessage = Window("ServicesMessageWindow");
        GameObject msg = Obj("Message", servicesMessage);
        msg.AddComponent<UILabel>();
        msg.AddComponent<UILocalize>();
        // The ServicesMessage component holds the Message child that has a label and localization,
        // and this is the text it sets.
        servicesMessage.AddComponent<ServicesMessage>().message = msg;
        // Code that loads the resource path UI/ServicesMessageWindow gets this object back.
        StandIn.Engine.AddResource("UI/ServicesMessageWindow", servicesMessage);

        // The managers come up together, as the objects of a loaded scene do.
        gm.SetActive(true);
        // The manager objects are switched on in this order: GameManager first, then the network
        // object, then SocialManager.
        netObj.SetActive(true);
        smObj.SetActive(true);
        GameObject fbButtons = Obj("FacebookButtons", startWindow);
        // These buttons are built after SocialManager is active, and its login and logout buttons
        // are given to it here. The logout button starts hidden.
        sm.loginButton = Button("LoginButton", fbButtons, sm.LoginFB);
        sm.logoutButton = Button("LogoutButton", fbButtons, sm.LogoutFB, false);
        Button("InviteButton", fbButtons, sm.InviteFriends);
        Button("ShareButton", fbButtons, delegate { sm.PostToWall(""); });
        Button("MailButton", fbButtons, sm.SendMailToPrivibex);
        manager.googleUrl = settings.storeUrl;
        manager.appStoreUrl = settings.storeUrl;
        manager.title = "Solitaire";
        manager.imageUrl = settings.protocol + "://" + settings.serverHost + "/images/icon.png";
        manager.email = "support@example.com";
    }

    /// <summary>
    /// The window prefabs built by BuildPrefabs. The screens built after it hand these to their
    /// scripts, and the header buttons open them.
    /// </summary>
    public GameObject buyLife;
    GameObject shopGold, rateUs, winner, winnerCalculation, lose, continueLevel, exitLevel,
        spinWheel, reward, buyMagicCard, bonus, action, actionBeginner, giveGold;

    void BuildPrefabs(SocialManager sm)
    {
        // The gold shop: one button per store lot, its price printed on it as on the art;
        // BuyButton7 is the ad removal.
        shopGold = Window("ShopGoldWindow");
        // Twelve lots, with BuyGold index 0 to 11 matching sm.itemsPriceGooglePlay[0..11]. The
        // invariant culture always prints a dot, so a price of 4.99 reads "$ 4.99" on every
        // locale.
        for (int i = 0; i < 12; i++)
        {
            GameObject b = Button("BuyButton" + (i + 1), shopGold);
            BuyGold buy = b.AddComponent<BuyGold>();
            buy.index = i;
            buy.video_btn_packs = true;
            b.AddComponent<Animator>();
            Label("GoldLabel", b);
            Label("PriceLabel", b, "$ " + sm.itemsPriceGooglePlay[i].ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        buyLife = Window("BuyLifeWindow");
        GameObject buyLifeButton = Button("BuyLifeButton", buyLife);
        // Buying a life is linked to the gold shop, so that path can open the shop.
        buyLifeButton.AddComponent<BuyLife>().wndShopGold = shopGold;

        winner = Window("WinnerWindow", true);

        winnerCalculation = Window("EndLevelWindow", true);

        rateUs = Window("RateUsWindow");
        RateUs rate = rateUs.AddComponent<RateUs>();
        rate.wndWinner = winner;
        // Closing the rate window runs Exit(true) rather than the plain close, and the rate window
        // knows the winner window through wndWinner.
        CloseWith(rateUs, delegate { rate.Exit(true); });
        Button("RateButton", rateUs, rate.GoToGoogleStore);

        lose = Window("LoseLevelWindow");
        LoseLevel loseLevel = lose.AddComponent<LoseLevel>();
        Label("TitleLoseLevel", lose);
        Label("InfoLoseDescription", lose);
        Label("BestResult", lose);
        // The again button ends the lose window through LoseLevel.ExitWindow. The beginner offer
        // under it starts hidden and carries the beginner widgets and its own timer.
        loseLevel.againButton = Button("AgainButton", lose, loseLevel.ExitWindow);
        loseLevel.action = Obj("ActionBeginner", lose, false);
        OfferWidgets(loseLevel.action, "Beginner");
        Label("TimerLoseWnd", loseLevel.action);
        Button("BuyOfferButton", lose, loseLevel.BuySpecialOffer);

        continueLevel = Window("ContinueLevelWindow");
        ExitLevel exit = continueLevel.AddComponent<ExitLevel>();
        // There are five pack buttons, each hidden, in the same order as the booster types below,
        // so exit.packs[i] sells packs[i]. Each links to the gold shop and shows its price in its
        // own label.
        exit.packs = new GameObject[5];
        TypeBooster[] packs = { TypeBooster.CardsBooster, TypeBooster.BoosterPack2, TypeBooster.BoosterPack3, TypeBooster.BoosterPack4, TypeBooster.BoosterPack5 };
        for (int i = 0; i < 5; i++)
        {
            GameObject p = Button("Pack" + (i + 1), continueLevel, null, false);
            BuyBoster bb = p.AddComponent<BuyBoster>();
            bb.booster = packs[i];
            bb.wndShopGold = shopGold;
            bb.numberGold = Label("Price", p);
            exit.packs[i] = p;
        }
        // The continue window's close button goes through ExitLevel.ExitWindow instead of a plain
        // close.
        CloseWith(continueLevel, exit.ExitWindow);

        exitLevel = Window("ExitWindow", true);

        reward = Window("RewardWindow");

        spinWheel = Window("SpinWheelWindow");
        SpinWheel wheel = spinWheel.AddComponent<SpinWheel>();
        wheel.wndShop = shopGold;
        // The wheel can open both the gold shop and the reward window. Its spin, stop, buy and
        // video buttons each call a SpinWheel method.
        wheel.wndReward = reward;
        wheel.spinButton = Button("SpinButton", spinWheel, wheel.Spin);
        wheel.spinButton.AddComponent<Animation>();
        wheel.stopButton = Button("StopButton", spinWheel, wheel.Stop);
        wheel.stopButton.AddComponent<Animation>();
        wheel.buyButton = Button("BuySpinButton", spinWheel, wheel.BuySpinWheel);
        wheel.videoButton = Button("VideoSpinButton", spinWheel, wheel.VideoButton);
        // The counters are given to SpinWheel as objects, not labels. The wheel is given as a
        // transform and the cursor as an Animator.
        wheel.freeCounter = Label("FreeCounter", spinWheel).gameObject;
        wheel.seedCounter = Label("SeedCounter", spinWheel).gameObject;
        wheel.locker = Obj("Locker", spinWheel);
        wheel.wheel = Obj("Wheel", spinWheel).transform;
        wheel.cursor = Obj("Cursor", spinWheel).AddComponent<Animator>();
        CloseWith(spinWheel, wheel.ExitWindow);

        buyMagicCard = Window("BuyMagicCardWindow");
        BuyMagicCard bmc = buyMagicCard.AddComponent<BuyMagicCard>();
        bmc.wndShop = shopGold;
        bmc.title = Label("Title", buyMagicCard);
        bmc.icon = Sprite("Icon", buyMagicCard);
        bmc.description = Label("Description", buyMagicCard);
        bmc.price = Label("Price", buyMagicCard);
        Button("BuyMagicButton", buyMagicCard, bmc.BuyMagic);
        // Closing the magic-card window goes through BuyMagicCard.ExitWindow, and the purchase
        // itself goes through BuyMagic.
        CloseWith(buyMagicCard, bmc.ExitWindow);

        bonus = Window("BonusWindow", true);
        // The icon sits at Container/PopupWindow/Icon inside the bonus window.
        Sprite("Icon", Obj("PopupWindow", Obj("Container", bonus)));

        giveGold = Window("GiveGoldWindow");

        // These are built last in BuildPrefabs because ActionWindow opens shopGold, which must
        // already exist when the delegate runs.
        action = ActionWindow("ActionWindow", "StartWnd");
        actionBeginner = ActionWindow("ActionWindowBeginer", "Beginner");
    }

    // The labels and icons SocialManager.ActionCalculation fills on an offer (a beginner's offer
    // has its own as well); those it shows by their alpha start hidden. Its buy buttons get the
    // lot on sale.
    static void OfferWidgets(GameObject parent, string kind)
    {
        // Only the beginner kind gets these extra three labels and its own hidden buy button.
        // Every kind also gets the shared set below.
        if (kind == "Beginner")
        {
            foreach (string n in new[] { "ActionBeginnerGold", "ActionBeginnerOldPrice", "ActionBeginnerMoney" })
                Label(n, parent);
            GameObject beginnerBuy = Button("ActionBeginnerBuy", parent);
            beginnerBuy.GetComponent<UISprite>().alpha = 0f;
            beginnerBuy.AddComponent<BuyGold>();
        }
        foreach (string n in new[] { "MoneyNumberStartWnd", "ActionInfoStartWnd", "ActionPercentStartWnd", "ActionInfoGoldStartWnd", "ActionOldPriceStartWnd", "ActionTimerStartWnd" })
            Label(n, parent).alpha = n == "ActionInfoStartWnd" || n == "ActionOldPriceStartWnd" ? 0f : 1f;
        Sprite("ActionIconGoldStartWnd", parent, "icon_gold").alpha = 0f;
        Sprite("ActionStoreStartWnd", parent, "action_store").alpha = 0f;
        Obj("ActionTotalIcon", parent).AddComponent<UITexture>().alpha = 0f;
        GameObject buy = Button("ActionBuyStartWnd", parent);
        buy.GetComponent<UISprite>().alpha = 0f;
        // The shared buy button is hidden in the same way, through its sprite's alpha.
        buy.AddComponent<BuyGold>();
    }

    GameObject ActionWindow(string name, string kind)
    {
        // The offer window is a plain window with no confirm button. Its content sits under
        // Container/PopupWindow.
        GameObject w = Window(name);
        ActionActivate aa = w.AddComponent<ActionActivate>();
        GameObject popup = Obj("PopupWindow", Obj("Container", w));
        Label("ActionDescription", popup);
        OfferWidgets(popup, kind);
        // The offer's buy button opens the gold shop, whose lots then sell at the offer's terms.
        aa.buyActionBtn = Button("BuyActionButton", popup, delegate { GameManager.Instance.AddWindow(shopGold, true); }, false);
        // This button has two onClick entries, run in the order they were added: first the gold
        // shop opens, then ActionActivate.BuySpecialOffer runs.
        EventDelegate.Add(aa.buyActionBtn.GetComponent<UIButton>().onClick, aa.BuySpecialOffer);
        // Both offer buttons start hidden. The OK button closes the window through its
        // WindowAnimation with no event.
        aa.okActionBtn = Button("OkActionButton", popup, delegate { w.GetComponent<WindowAnimation>().CloseWindow(false); }, false);
        return w;
    }

    // The gold shop, lives, sound and settings that every screen's header holds.
    void Header(GameObject parent, string prefix, string lifeButtonName, out GameObject sound, out GameObject musicButton)
    {
        // The prefix keeps the label names apart from screen to screen; the level's header passes
        // an empty prefix.
        Label(prefix + "LifeLabel", parent);
        Label(prefix + "LifeFull", parent);
        Sprite(prefix + "Bottle", parent, "bottle_5");
        // The life button and the shop button open buyLife and shopGold through
        // GameManager.AddWindow, each with its own flag.
        Button(lifeButtonName, parent, delegate { GameManager.Instance.AddWindow(buyLife, false); });
        Button("ShopButton", parent, delegate { GameManager.Instance.AddWindow(shopGold, true); });
        GameObject settingsButton = Button("SettingsButton", parent);
        GameObject panel = Obj("SettingsPanel", parent, false);
        // The settings panel starts hidden and is toggled by SettingsButton. The sound and music
        // buttons live inside it, and only the music button has music set to true.
        settingsButton.AddComponent<SettingsButton>().settingsPanel = panel;
        sound = Button("SoundButton", panel);
        sound.AddComponent<AudioOnOff>();
        musicButton = Button("MusicButton", panel);
        musicButton.AddComponent<AudioOnOff>().music = true;
    }

    void BuildStart()
    {
        // The start window starts inactive, and its links to the locations and level windows are
        // already set by this point.
        startWindow = Obj("StartGameWindow", uiRoot, false);
        StartGameWindow start = startWindow.AddComponent<StartGameWindow>();
        start.wndLocations = locationsPanel;
        start.wndLevel = levelWindow;
        // A click records analytics first and then starts the game.
        Button("PlayButton", startWindow, delegate { start.Analytics(); start.StartGame(); });
    }

    void Leaderboard(GameObject parent, string buttonName)
    {
        GameObject panel = Obj("LeaderboardPanel", parent);
        // Its height puts it back at -1436 when Leaderboard.MoveLeaderboard shuts it.
        panel.AddComponent<UIWidget>().height = 1112;
        // The panel starts at the shut position, so only the leaderboard button shows until it is
        // opened.
        panel.transform.localPosition = new Vector3(0, -1436, 0);
        GameObject button = Obj(buttonName, panel);
        button.AddComponent<UIWidget>().height = 60;
        button.AddComponent<BoxCollider>();
        // The leaderboard script sits on the button itself, and it moves the panel given to it as
        // leaderboardWnd.
        Leaderboard lb = button.AddComponent<Leaderboard>();
        lb.leaderboardWnd = panel;
        Sprite("LeaderboardPointer", panel, "arrow_up");
        lb.listFriends = Obj("ListFriends", panel);
        // The friends list starts shown and the all-players list starts hidden. TopFriends and
        // TopAll switch between them.
        lb.listAll = Obj("ListAll", panel, false);
        Button("TopFriendsButton", panel, lb.TopFriends);
        Button("TopAllButton", panel, lb.TopAll);
        foreach (string kind in new[] { "Friend", "All" })
        {
            GameObject list = kind == "Friend" ? lb.listFriends : lb.listAll;
            for (int k = 1; k <= 10; k++)
            {
                // Each list gets ten rows, named by kind and position from LeaderboardFriend1 to
                // LeaderboardAll10. Each row holds a result label, a name label and a photo
                // texture.
                GameObject row = Sprite("Leaderboard" + kind + k, list).gameObject;
                Label("LeaderboardResult" + kind + k, row);
                Label("LeaderboardName" + kind + k, row);
                Obj("LeaderboardPhoto" + kind + k, row).AddComponent<UITexture>();
            }
        }
    }

    void ActionButtons(GameObject parent, out GameObject button1, out GameObject button2)
    {
        // Both action buttons start hidden and both know both offer windows. They differ only in
        // their names and label names.
        button1 = Button("ActionButton", parent, null, false);
        ActionButton ab = button1.AddComponent<ActionButton>();
        ab.wndAction = action;
        ab.wndActionBeginner = actionBeginner;
        Label("ActionButtonLabel", button1);
        button2 = Button("ActionButton2", parent, null, false);
        ab = button2.AddComponent<ActionButton>();
        ab.wndAction = action;
        ab.wndActionBeginner = actionBeginner;
        Label("ActionButtonLabel2", button2);
    }

    void BuildLocations()
    {
        locationsPanel = Obj("LocationsPanel", uiRoot, false);
        Locations loc = locationsPanel.AddComponent<Locations>();
        // The music object is found by its path under the main menu root, which BuildAll created
        // before any builder ran.
        loc.music = GameObject.Find("UI Root Main Menu/BackgroundMusic");
        loc.wndMap = mapWindow;
        loc.wndAction = action;
        loc.wndActionBeginner = actionBeginner;
        loc.wndFortuneWheel = spinWheel;
        loc.bonusWnd = bonus;
        // This back link is why BuildMap has to run before BuildLocations.
        mapWindow.GetComponent<Map>().wndLocation = locationsPanel;

        GameObject container = Obj("MapContainer", locationsPanel);
        container.AddComponent<UIWidget>().height = 1920;
        GameObject sound, musicButton;
        Header(container, "Locations", "LocationsLifeButton", out sound, out musicButton);
        loc.buttonSound = sound;
        loc.buttonMusic = musicButton;
        Label("LocationsScoreLabel", container);
        Label("LocationsMoneyLabel", container);
        Label("ActionIconLabel", container);
        Button("BackButton", container, loc.ExitWindow);
        Button("WheelButton", container, loc.WheelFortuneButton);
        Button("InviteFriendsButton", container, loc.InviteFriends);
        GameObject scroll = Obj("PacksScroll", container);
        scroll.AddComponent<UIScrollView>();
        loc.packsScroll = scroll;
        // There is one button per location, numbered from 1. Copying i into n gives each delegate
        // its own number, so Location3 opens location 3 and not the loop's final value.
        for (int i = 1; i <= LocationCount; i++)
        {
            int n = i;
            Button("Location" + n, scroll, delegate { loc.OpenLocation(n); });
        }
        // The action buttons are written straight into the Locations fields through out.
        ActionButtons(container, out loc.buttonAction, out loc.buttonAction2);
        Leaderboard(container, "LeaderboardButton");
    }

    void BuildMap()
    {
        // The map window starts inactive. Its preloaders and content container are also hidden
        // when built.
        mapWindow = Obj("MapWindow", uiRoot, false);
        Map map = mapWindow.AddComponent<Map>();
        map.wndPreloader = Obj("Preloader", mapWindow, false);
        map.wndPreloaderUI = Obj("PreloaderUI", mapWindow, false);
        map.wndGiveGold = giveGold;
        map.wndAction = action;
        // The start-level window is built here, so it can see buyMagicCard from BuildPrefabs.
        map.wndStartLevel = StartLevelWindow();

        GameObject container = Obj("MapContainer", mapWindow, false);
        container.AddComponent<UIWidget>().height = 1920;
        map.wndMapContainer = container;
        GameObject sound, musicButton;
        Header(container, "Map", "LifeButton", out sound, out musicButton);
        map.buttonSound = sound;
        map.buttonMusic = musicButton;
        Label("MapScoreLabel", container);
        Label("MapMoneyLabel", container);
        Button("BackButton", container, map.ExitWindow);
        Button("InviteFriendsButton", container, map.InviteFriends);
        ActionButtons(container, out map.buttonAction, out map.buttonAction2);
        Leaderboard(container, "LeaderboardButtonMap");

        // There is one hidden map animation per location, named from MapAnimation1 upward; 45
        // levels give three of them.
        map.animationMap = new GameObject[LocationCount];
        for (int i = 0; i < map.animationMap.Length; i++)
            map.animationMap[i] = Obj("MapAnimation" + (i + 1), container, false);

        GameObject scroll = Obj("StepsScroll", container);
        GameObject steps = Obj("Steps", scroll);
        steps.AddComponent<UIWidget>();
        map.stepsContainer = steps.transform;

        // A point of the map: its name becomes the level number.
        GameObject step = Prefab("Step");
        // The tag lets the map's steps be found by tag. The three disabled stars are named Star_1
        // to Star_3.
        step.tag = "Step";
        step.AddComponent<UISprite>();
        step.AddComponent<BoxCollider>();
        step.AddComponent<UIButton>();
        Label("LabelText", Obj("Label", step));
        for (int k = 1; k <= 3; k++) Sprite("Star_" + k, step, "star_1_disabled");
        map.step = step;
    }

    // Before a level: the magic-card toggles (named by card index, as BuyMagicCard finds them)
    // and the play button, which closes the window with its event (Map.BeginLevel).
    GameObject StartLevelWindow()
    {
        // The confirm button of Window becomes the play button. It keeps its CloseWindow(true)
        // delegate, and only its name changes.
        GameObject w = Window("StartLevelWindow", true);
        for (int m = 1; m <= 4; m++)
        {
            // The object names count from Magic0 while MagicCard.magic counts from 1, so Magic0
            // has magic 1 and Magic3 has magic 4.
            GameObject b = Button("Magic" + (m - 1), w);
            MagicCard mc = b.AddComponent<MagicCard>();
            mc.magic = m;
            mc.info = Obj("Info", b, false);
            mc.number = Label("Number", b).gameObject;
            // The info, count, plus and tick parts all start hidden, and each toggle can open the
            // magic-card shop window.
            mc.number.SetActive(false);
            mc.plus = Obj("Plus", b, false);
            mc.tick = Obj("Tick", b, false);
            mc.buyMagicCardWnd = buyMagicCard;
        }
        // After this rename, no child named OkButton is left in the window.
        w.transform.Find("OkButton").name = "PlayLevelButton";
        return w;
    }

    void BuildTutorialAndMessage()
    {
        // The tutorial window itself is active, but its container starts hidden. The container has
        // a collider and TutorialDeactivate.
        GameObject tutorialWindow = Obj("TutorialWindow", uiRoot);
        TutorialActivate tutorial = tutorialWindow.AddComponent<TutorialActivate>();
        GameObject container = Obj("TutorialContainer", tutorialWindow, false);
        container.AddComponent<UIWidget>();
        container.AddComponent<BoxCollider>();
        container.AddComponent<TutorialDeactivate>();
        tutorial.container = container;
        tutorial.popup = Sprite("TutorialPopup", container);
        tutorial.text = Label("TutorialText", tutorial.popup.gameObject);
        tutorial.arrow = Sprite("TutorialArrow", container, "arrow", false).gameObject;
        tutorial.hand = Sprite("TutorialHand", container, "hand", false).gameObject;
        // The level reaches the tutorial through this field, so the level window must already
        // exist when this builder runs.
        levelWindow.GetComponent<Level>().tutorial = tutorial;

        GameObject message = Obj("MessageWindow", uiRoot);
        MessageActivate ma = message.AddComponent<MessageActivate>();
        // The message container starts hidden, and its text is the only label that MessageActivate
        // is given.
        ma.container = Obj("MessageContainer", message, false);
        ma.text = Label("MessageText", ma.container);
    }

    // The card: its sprite, button and sounds, and the overlays Card switches on and off.
    GameObject CardPrefab()
    {
        // One card template serves every card that Level creates from level.card.
        GameObject card = Prefab("Card");
        // Face down: the cards a booster adds to the pack keep the prefab's sprite.
        card.AddComponent<UISprite>().spriteName = "CardBack";
        card.AddComponent<BoxCollider>();
        card.AddComponent<UIButton>();
        // Seven UIPlaySound components are added in this order, each with its own named clip.
        foreach (string clip in new[] { "cards", "bandage_\u0441ard", "key_card", "machete_card", "branch_card", "chain_card", "bonus_cards" })
        {
            UIPlaySound sound = card.AddComponent<UIPlaySound>();
            sound.audioClip = new AudioClip();
            sound.audioClip.name = clip;
        }
        Card c = card.AddComponent<Card>();
        c.shadow = Sprite("Shadow", card).gameObject;
        // All the obstacle overlays and the blik start hidden. Only the shadow shows on a plain
        // card.
        c.blik = Obj("Blik", card, false);
        c.blik.AddComponent<UI2DSprite>();
        c.bandageCard = Sprite("Bandage", card, "bandage", false).gameObject;
        c.keyCard = Sprite("Key", card, "key", false).gameObject;
        c.lockCard = Sprite("Lock", card, "lock", false).gameObject;
        c.macheteCard = Sprite("Machete", card, "machete", false).gameObject;
        c.keyCardGreen = Sprite("KeyGreen", card, "key_green", false).gameObject;
        c.keyCardPink = Sprite("KeyPink", card, "key_pink", false).gameObject;
        c.keyCardYellow = Sprite("KeyYellow", card, "key_yellow", false).gameObject;
        c.keyCardBlue = Sprite("KeyBlue", card, "key_blue", false).gameObject;
        c.lockCardGreen = Sprite("LockGreen", card, "lock_green", false).gameObject;
        c.lockCardPink = Sprite("LockPink", card, "lock_pink", false).gameObject;
        c.lockCardYellow = Sprite("LockYellow", card, "lock_yellow", false).gameObject;
        c.lockCardBlue = Sprite("LockBlue", card, "lock_blue", false).gameObject;
        c.lianaCard = new GameObject[17];
        // There are 17 liana overlays and 8 branch overlays. Array slot i holds overlay number i +
        // 1, with the matching sprite name.
        for (int i = 0; i < 17; i++) c.lianaCard[i] = Sprite("Liana" + (i + 1), card, "liana_" + (i + 1), false).gameObject;
        c.branchCard = new GameObject[8];
        for (int i = 0; i < 8; i++) c.branchCard[i] = Sprite("Branch" + (i + 1), card, "branch_" + (i + 1), false).gameObject;
        c.chainCard = new GameObject[3];
        c.animChainCard = new GameObject[3];
        // There are three chain overlays, each paired with its own animation at the same index.
        for (int i = 0; i < 3; i++)
        {
            c.chainCard[i] = Sprite("Chain" + (i + 1), card, "chain_" + (i + 1), false).gameObject;
            c.animChainCard[i] = Anim("AnimChain" + (i + 1), card);
        }
        c.animBandageCard = Anim("AnimBandage", card);
        c.animLianaCard = Anim("AnimLiana", card);
        c.animLockCard = Anim("AnimLock", card);
        c.animLockCardGreen = Anim("AnimLockGreen", card);
        c.animLockCardPink = Anim("AnimLockPink", card);
        c.animLockCardYellow = Anim("AnimLockYellow", card);
        c.animLockCardBlue = Anim("AnimLockBlue", card);
        c.animBranchCard = Anim("AnimBranch", card);
        // The turn effect is the only card child with a particle system that is not built through
        // Anim.
        c.turnCardEffect = Obj("TurnCardEffect", card).AddComponent<ParticleSystem>();
        return card;
    }

    static GameObject Anim(string name, GameObject parent)
    {
        // Each animation starts hidden and carries a 2D sprite, a sprite animation and a particle
        // system.
        GameObject go = Obj(name, parent, false);
        go.AddComponent<UI2DSprite>();
        go.AddComponent<UI2DSpriteAnimation>();
        go.AddComponent<ParticleSystem>();
        return go;
    }

    GameObject Booster(string name, GameObject parent, GameObject card, bool obstacle)
    {
        // Obstacle boosters start hidden and carry an extra Blik child. The cards and joker
        // boosters start visible.
        GameObject b = Obj(name, parent, !obstacle);
        b.AddComponent<UISprite>().spriteName = name;
        b.AddComponent<BoxCollider>();
        b.AddComponent<UIButton>();
        Sprite("Cost", b, "booster_cost");
        if (obstacle) Obj("Blik", b).AddComponent<UI2DSprite>();
        Booster booster = b.AddComponent<Booster>();
        booster.wndShopGold = shopGold;
        // Every booster gets the same card template and the gold shop.
        booster.card = card;
        booster.priceLabel = Label("Price", b);
        return b;
    }

    GameObject MagicSlot(string name, GameObject parent, int index)
    {
        // A magic slot starts hidden. Its index, from 0 to 3, follows the order in which
        // BuildLevel creates the slots.
        GameObject b = Obj(name, parent, false);
        b.AddComponent<UISprite>().spriteName = name;
        b.AddComponent<BoxCollider>();
        b.AddComponent<UIButton>();
        MagicCardLevel m = b.AddComponent<MagicCardLevel>();
        m.index = index;
        m.wndShop = shopGold;
        m.info = Obj("Info", b);
        m.number = Label("Number", b).gameObject;
        m.tick = Obj("Tick", b, false);
        // The info part starts visible and the tick starts hidden. The cost sprite and price label
        // show what the slot costs.
        m.cost = Sprite("Cost", b, "booster_cost").gameObject;
        m.price = Label("Price", b);
        return b;
    }

    void BuildLevel(HostSettings settings)
    {
        // BuildLevel runs after BuildPrefabs, so shopGold is already set for the undo component
        // and the boosters.
        levelWindow = Obj("LevelWindow", uiRoot, false);
        levelWindow.AddComponent<UndoMove>().wndShopGold = shopGold;
        levelWindow.AddComponent<MagicCardUsing>();
        levelWindow.AddComponent<LevelAnimations>().animations = new Animations[0];
        CardsSurprise surprise = levelWindow.AddComponent<CardsSurprise>();
        // Packs from the settings are used when given; otherwise one default pack per location is
        // made.
        surprise.packs = settings.surprisePacks ?? SurprisePacks();
        Level level = levelWindow.AddComponent<Level>();
        // The Level component shares the array loaded in BuildAll.
        level.Levels = levels;

        GameObject card = CardPrefab();
        level.card = card;
        // These three start as parentless sprites and are switched off. MakePrefab then swaps each
        // one for a template carrying the same component types.
        level.drop = Sprite("Drop", null).gameObject;
        level.dropTrack = Sprite("DropTrack", null).gameObject;
        level.butterflyTrack = Sprite("ButterflyTrack", null).gameObject;
        foreach (GameObject go in new[] { level.drop, level.dropTrack, level.butterflyTrack }) go.SetActive(false);
        level.drop = MakePrefab(level.drop);
        // MakePrefab copies only component types, so the drop's TweenScale is added to the
        // template afterward.
        level.drop.AddComponent<TweenScale>().enabled = false;
        level.dropTrack = MakePrefab(level.dropTrack);
        level.butterflyTrack = MakePrefab(level.butterflyTrack);
        GameObject hud = Prefab("HUD");
        Obj("HUDText", hud).AddComponent<HUDText>();
        level.HUD = hud;
        GameObject moveEffect = Prefab("CardMoveEffect");
        moveEffect.AddComponent<UISprite>();
        level.cardMoveEffect = moveEffect;
        level.particleGreenFay = Prefab("GreenFay").AddComponent<ParticleSystem>();
        level.particleBlueFay = Prefab("BlueFay").AddComponent<ParticleSystem>();
        level.particleRedFay = Prefab("RedFay").AddComponent<ParticleSystem>();

        GameObject container = Obj("LevelContainer", levelWindow);
        level.wndLevelContainer = container;
        Obj("Content", container);
        GameObject boosters = Obj("Boosters", Obj("Boosters_ScrollView", container));
        // The seven boosters share the card template, and the last five are the hidden obstacle
        // kinds. The four magic slots follow with indexes 0 to 3.
        level.cardsBooster = Booster("CardsBooster", boosters, card, false);
        level.jokerBooster = Booster("JokerBooster", boosters, card, false);
        level.bandageBooster = Booster("BandageBooster", boosters, card, true);
        level.lockBooster = Booster("LockBooster", boosters, card, true);
        level.lianaBooster = Booster("LianaBooster", boosters, card, true);
        level.branchBooster = Booster("BranchBooster", boosters, card, true);
        level.chainBooster = Booster("ChainBooster", boosters, card, true);
        level.backupMagicCard = MagicSlot("BackupMagicCard", boosters, 0);
        level.nextMagicCard = MagicSlot("NextMagicCard", boosters, 1);
        level.turnMagicCard = MagicSlot("TurnMagicCard", boosters, 2);
        level.freeMagicCard = MagicSlot("FreeMagicCard", boosters, 3);

        level.slotPackCards = Obj("SlotPackCards", container);
        level.slotRightCards = Obj("SlotRightCards", container);
        level.slotBonusCards = Obj("SlotBonusCards", container);
        // The backup-card button calls MagicCardUsing.DeferCard, which was added to the level
        // window at the start of BuildLevel.
        level.magicBackupCard = Button("MagicBackupCard", container, levelWindow.GetComponent<MagicCardUsing>().DeferCard, false);
        level.magicNextCard = Obj("MagicNextCard", container, false);
        GameObject rotation = Obj("RotationCard", container, false);
        rotation.AddComponent<MeshRenderer>();
        // The rotation card starts hidden, with a mesh renderer and a page-flip turn of 100.
        rotation.AddComponent<MegaPageFlip>().turn = 100f;
        level.rotationCard = rotation;

        // The level's header.
        GameObject sound, musicButton;
        // An empty prefix gives the level's header plain names such as LifeLabel and Bottle.
        Header(container, "", "LifeButton", out sound, out musicButton);
        level.buttonSound = sound;
        level.buttonMusic = musicButton;
        Label("MoneyLabel", container);
        UILabel numLevel = Label("NumLevel", container);
        // The level number's tween starts disabled, so it only plays when something enables it.
        numLevel.gameObject.AddComponent<TweenScale>().enabled = false;
        Label("ScoreLabel", container);
        Label("PackCardsLabel", container);
        Label("BonusCardsLabel", Sprite("BonusCardsCounter", container).gameObject);
        Button("ExitButton", container, level.ExitLevelWindow);
        Button("UndoButton", container, levelWindow.GetComponent<UndoMove>().UndoLastMove);
        GameObject bar = Obj("ProgressBar", container);
        bar.AddComponent<UISlider>();
        // There are six star sprites on the progress bar, and each gets two scale tweens: one to
        // 1.3 and one in tween group 1 to 1.2.
        foreach (string star in new[] { "OneStar", "TwoStar", "TwoStar2", "ThreeStar", "ThreeStar2", "ThreeStar3" })
        {
            UISprite s = Sprite(star, bar, "star_4_disabled");
            TweenScale tween = s.gameObject.AddComponent<TweenScale>();
            tween.from = Vector3.one;
            tween.to = new Vector3(1.3f, 1.3f, 1f);
            tween.duration = 0.3f;
            tween.enabled = false;
            TweenScale hover = s.gameObject.AddComponent<TweenScale>();
            hover.tweenGroup = 1;
            hover.from = Vector3.one;
            hover.to = new Vector3(1.2f, 1.2f, 1f);
            hover.duration = 0.3f;
            hover.enabled = false;
            // Only OneStar, TwoStar and ThreeStar get the star sound. Names ending in 2 or 3 are
            // the extra sprites of the same star and stay silent.
            if (!star.EndsWith("2") && !star.EndsWith("3"))
            {
                UIPlaySound ps = s.gameObject.AddComponent<UIPlaySound>();
                ps.audioClip = new AudioClip();
                ps.audioClip.name = "star";
            }
            // Each star gets its own clickable area, which points back at that star's sprite.
            GameObject area = Obj(star + "Area", bar);
            area.AddComponent<BoxCollider>();
            area.AddComponent<ProgressBarArea>().star = s.gameObject;
        }
        level.actionPanel = Obj("ActionPanel", container, false);
        // The level's offer panel starts hidden. It uses the plain widget set and adds a beginner
        // timer.
        OfferWidgets(level.actionPanel, "StartWnd");
        Label("TimerBeginner", level.actionPanel);
        level.animationLevel = Obj("AnimationLevel", container, false);

        level.wndWinnerCalculation = winnerCalculation;
        level.wndWinner = winner;
        level.wndLose = lose;
        level.wndContinue = continueLevel;
        level.wndRateUs = rateUs;
        level.wndExit = exitLevel;
        // This adds to the exit window's close button rather than replacing it, so a click runs
        // CloseWindow(false) and then Level.CloseExitWindow.
        EventDelegate.Add(exitLevel.transform.Find("CloseButton").GetComponent<UIButton>().onClick, level.CloseExitWindow);
        // The lookup depends on BuildAll having created the analytics object under this exact
        // name.
        level.analytics = GameObject.Find("[devtodev_initialize]").GetComponent<DevtodevSolitaire>();
        // The pack and right-hand slots sit 105 units either side of centre, and the bonus slot
        // sits at x -307. All three are at y -670.
        level.positionPackCards = new Vector2(-105, -670);
        level.positionRightCards = new Vector2(105, -670);
        level.positionBonusCards = new Vector2(-307, -670);
        level.scalePackCards = new Vector3(1.3f, 1.3f, 1f);
        level.speedCollectingCards = 0.3f;
        level.speedRotationCard = 1f;
    }

    // The game's surprise packs, one for each location of the level data: a Mix card and a Steal
    // card (two cards stolen), each coming up in 60% of the deals.
    PackObject[] SurprisePacks()
    {
        // Pack i has num i + 1 and the description "Location i+1", so the pack numbers line up
        // with the location buttons.
        PackObject[] packs = new PackObject[LocationCount];
        for (int i = 0; i < packs.Length; i++)
            packs[i] = new PackObject
            {
                description = "Location " + (i + 1),
                num = i + 1,
                cards = new[]
                {
                    new SurpriseObject { surprise = SurpriseCard.Mix, count = 1, persentEmergence = 60 },
                    new SurpriseObject { surprise = SurpriseCard.Steal, count = 1, persentEmergence = 60, countStollenCards = 2 }
                }
            };
        return packs;
    }

    static GameObject MakePrefab(GameObject go)
    {
        // The new template shares the original's name.
        GameObject p = Prefab(go.name);
        foreach (Component c in go.GetComponents<Component>())
            if (!(c is Transform)) p.AddComponent(c.GetType());
        UnityEngine.Object.Destroy(go);
        return p;
    }
}
