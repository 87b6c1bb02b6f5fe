/*
 * Holds the player's profile, per-level progress, lives, gold, shop tables and promotion state in
 * one scene-persistent singleton that other scripts reach through Instance. Awake registers the
 * instance, selects the Google Play price table, starts a short ping probe and initializes the
 * Facebook SDK. Start then runs LoginApi, which seeds default ZPlayerPrefs keys on first launch,
 * reads every saved value back into fields, and then either logs in through NetworkApi or builds
 * an offline leaderboard. Most request methods branch on isConnected and IsConnection(): connected
 * and reachable sends the NetworkApi request, connected but unreachable clears isConnected, and
 * reachable but not connected starts NA.Login with the pending request packed into its arguments.
 * The Save methods write each value to both a field and a ZPlayerPrefs key, so the field and the
 * key must stay in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;
using Facebook.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class SocialManager : MonoBehaviour
{

    /// <summary>
    /// Assigned in Awake and never cleared, so Instance is null until the first Awake has run.
    /// </summary>
    private static SocialManager _instance;
    /// <summary>
    /// Never creates an instance; it returns whichever SocialManager ran Awake most recently.
    /// </summary>
    public static SocialManager Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Decides, together with IsConnection(), whether a method sends its request, starts a login or
    /// falls back to local data; this class only ever sets it to false.
    /// </summary>
    public bool isConnected = false;

    public Social unityNet;

    public bool newUser;

    /// <summary>
    /// When this is anything but Store.None, it overrides the platform-derived store name that
    /// LoginApi substitutes into wheel_lot.
    /// </summary>
    public Store store;

    /// <summary>
    /// This counter and the next two, along with counter_spin_wheel, are reset to 0 by RestartDate
    /// when the calendar day changes; counter_action is not reset there.
    /// </summary>
    [HideInInspector]
    public int counter_rewarded_video = 0;
    [HideInInspector]
    public int life_rewarded_video = 0;
    [HideInInspector]
    public int counter_day_bonus = 0;
    [HideInInspector]
    public int counter_action = 0;
    public int counter_spin_wheel = 0;
    [HideInInspector]
    public int reward_index = 0;

    /// <summary>
    /// Loaded in LoginApi from the "isPayment" key, with 0 as the default.
    /// </summary>
    public int isPayment = 0;

    /// <summary>
    /// AuthCallback and LogoutFB swap the active state of these two buttons.
    /// </summary>
    public GameObject loginButton;
    public GameObject logoutButton;

    /// <summary>
    /// Round-trip time in milliseconds from CheckPing. It stays 0 if the ping does not finish
    /// within one second, and LoginApi treats 0 as no usable connection.
    /// </summary>
    public int pingTime = 0;



    /// <summary>
    /// Shortcut to the NetworkApi singleton, which performs every server request that this class
    /// starts.
    /// </summary>
    private NetworkApi NA
    {
        get
        {
            return NetworkApi.Instance;
        }
    }

    private GameManager GM
    {
        get
        {
            return GameManager.Instance;
        }
    }

    private DevtodevSolitaire analytics
    {
        get
        {
            return DevtodevSolitaire.Instance;
        }
    }

    /// <summary>
    /// Keyed by viewer id. LoginApi adds the local player under UserId, and SelectData,
    /// GetMyProfile and the offline branch of LoginApi all index SocialData[UserId], so they depend
    /// on that entry. Dictionary.Add throws on a duplicate key, so the entry can be added only
    /// once.
    /// </summary>
    public readonly Dictionary<string, SocialData> SocialData = new Dictionary<string, SocialData>(32);
    public Dictionary<string, SocialData> SocialDataTopAll = new Dictionary<string, SocialData>(32);
    /// <summary>
    /// Holds the two promotion slots under the keys "0" and "1". LoginApi seeds both with Code "0",
    /// and ActionCalculation indexes both keys directly.
    /// </summary>
    public Dictionary<string, ActionData> ActionData = new Dictionary<string, ActionData>(32);

    public string serverIp = "203.0.113.10";

    /// <summary>
    /// Ping threshold in milliseconds; a ping at or above this value counts as no connection in
    /// LoginApi.
    /// </summary>
    public int minPing = 1500;
    

    /// <summary>
    /// Parallel arrays: socialLang[i] is the short code for socialLanguage[i]. Index 1, English, is
    /// the default written for a new player.
    /// </summary>
    public string[] socialLang = { "ru", "en", "es", "fr", "pt", "it", "de", "ja" };
    public string[] socialLanguage = new string[] { "Russian", "English", "Spanish", "French", "Portuguese", "Italian", "German", "Japanese" };

    
    public string UserId { get; set; }
    public string socialNet = string.Empty;
    public string lang = string.Empty;
    /// <summary>
    /// Hold 350 per-level entries. Index i holds level i+1, which is saved under "Stars{i+1}" and
    /// "Points{i+1}", so level 12 lives in stars[11].
    /// </summary>
    public int[] stars = new int[350];
    public int[] points = new int[350];
    /// <summary>
    /// Ten leaderboard slots holding viewer ids. They stay "-1" until filled; offline, LoginApi
    /// sets every slot to "0" and puts the player in topFriends[0].
    /// </summary>
    public string[] topFriends = new string[] { "-1", "-1", "-1", "-1", "-1", "-1", "-1", "-1", "-1", "-1" };
    public string[] topAll = new string[] { "-1", "-1", "-1", "-1", "-1", "-1", "-1", "-1", "-1", "-1" };
    /// <summary>
    /// life ranges from 0 to 5. life_time is the GM.GetCurrentDate() value when the regeneration
    /// clock started, or 0 when the clock is stopped. life_timer is the number of seconds until the
    /// next life.
    /// </summary>
    public int life = -1;
    public int life_time = -1;
    public int life_timer = -1;


    /// <summary>
    /// LoadGold paths set gold and give_gold to -1 before a request, so -1 means a result is
    /// pending.
    /// </summary>
    public int gold = -1;
    public int give_gold = -1;

    /// <summary>
    /// The active shop table, made of three parallel arrays of 12 entries. Awake points these
    /// fields at the Google Play arrays themselves, so an element written through either name
    /// changes both.
    /// </summary>
    public string[] itemsLot = new string[12];
    public int[] itemsGold = new int[12];
    public float[] itemsPrice = new float[12];

    /// <summary>
    /// Entries 0 to 4 are gold packs, 5 and 6 are the video and ad lots that ActionCalculation
    /// skips, and 7 to 11 are the sets that ActionCalculation names through its shopType switch.
    /// </summary>
    public string[] itemsLotGooglePlay = new string[] { 
        "GooglePlay_gold_1"
        ,"GooglePlay_gold_2"
        ,"GooglePlay_gold_3"
        ,"GooglePlay_gold_4"
        ,"GooglePlay_gold_5"
        ,"GooglePlay_video"
        ,"GooglePlay_ad"
        ,"GooglePlay_ultimatum"
        ,"GooglePlay_reliable_option"
        ,"GooglePlay_sensible_approach"
        ,"GooglePlay_standard_set"
        ,"GooglePlay_newbie_set"};
    /// <summary>
    /// Gold per lot, index-aligned with itemsLotGooglePlay; the video lot gives 2 gold and the ad
    /// lot gives 0.
    /// </summary>
    public int[] itemsGoldGooglePlay = new int[] { 1500, 600, 200, 60, 20, 2, 0, 1350, 550, 150, 50, 25 };
    public float[] itemsPriceGooglePlay = new float[] { 49.99f, 19.99f, 9.99f, 4.99f, 1.99f, 0.00f, 0.99f, 59.99f, 24.99f, 12.99f, 6.99f, 3.99f };

    public string[] itemsLotAppStore = new string[] { 
        "AppStore_gold_1"
        ,"AppStore_gold_2"
        ,"AppStore_gold_3"
        ,"AppStore_gold_4"
        ,"AppStore_gold_5"
        ,"AppStore_video"
        ,"AppStore_ad"
        ,"AppStore_ultimatum"
        ,"AppStore_reliable_option"
        ,"AppStore_sensible_approach"
        ,"AppStore_standard_set"
        ,"AppStore_newbie_set"};
    /// <summary>
    /// These App Store tables hold the same gold and price values as the Google Play tables;
    /// nothing in this class assigns them to the active itemsLot fields.
    /// </summary>
    public int[] itemsGoldAppStore = new int[] { 1500, 600, 200, 60, 20, 2, 0, 1350, 550, 150, 50, 25 };
    public float[] itemsPriceAppStore = new float[] { 49.99f, 19.99f, 9.99f, 4.99f, 1.99f, 0.00f, 0.99f, 59.99f, 24.99f, 12.99f, 6.99f, 3.99f };

    /// <summary>
    /// Each of these is -1 until LoginApi loads it from ZPlayerPrefs.
    /// </summary>
    public int tutorialLevel = -1;
    public float musicOn = -1;
    public float soundOn = -1;
    public int cartoon = -1;
    /// <summary>
    /// LoginApi sets both timers to 0, and ActionTimer sets them to -1 before its request.
    /// </summary>
    public int action_timer = -1;
    public int action_timer2 = -1;
    public string language = "-1";
    public int best_position = -1;


    /// <summary>
    /// Four parallel booster arrays. Each index i is also the suffix of the "MagicLot{i}",
    /// "MagicCards{i}", "MagicPrice{i}" and "FirstMagic{i}" keys, and LoginApi overwrites these
    /// arrays from those keys.
    /// </summary>
    public string[] magic_lot = new string[] { "buy_booster_back", "buy_booster_next", "buy_booster_turn", "buy_booster_free" };
    public int[] magic_cards = { 1, 1, 1, 1 };
    public int[] magic_price = { 12, 12, 15, 18 };
    /// <summary>
    /// Starts as all zeros, which is the value seeded for new players; SaveFirstMagic updates one
    /// entry at a time.
    /// </summary>
    public int[] first_magic = new int[4];
    [HideInInspector]
    public int current_magic_card = -1;
    [HideInInspector]
    public bool[] is_magic = new bool[4];
    [HideInInspector]
    public int location = 1;
    [HideInInspector]
    public int next_level = 1;


    public readonly int BUY_BOOSTER_CARDS = 12;
    public readonly int BUY_BOOSTER_JOKER = 12;
    public readonly int BUY_BOOSTER_BANDAGE = 12;
    public readonly int BUY_BOOSTER_LOCK = 12;
    public readonly int BUY_BOOSTER_LIANA = 12;
    public readonly int BUY_BOOSTER_BRANCH = 12;
    public readonly int BUY_BOOSTER_CHAIN = 12;
    public readonly int BUY_BOOSTER_PACK_2 = 12;
    public readonly int BUY_BOOSTER_PACK_3 = 19;
    public readonly int BUY_BOOSTER_PACK_4 = 29;
    public readonly int BUY_BOOSTER_PACK_5 = 39;

    public readonly int NUM_SPIN_WHEEL = 1;
    public readonly int NUM_COUNT_DAY_BONUS = 1;
    public readonly int NUM_LIFE_REWARDED_VIDEO = 5;
    public readonly int NUM_REWARDED_VIDEO = 3;
    public readonly int ACTION = 1;


    /// <summary>
    /// Eight wheel segments, index-aligned with wheel_count. LoginApi replaces "{store}" once with
    /// the platform name, so on Android "wheel_{store}_newbie_set" becomes
    /// "wheel_GooglePlay_newbie_set".
    /// </summary>
    public string[] wheel_lot = new string[] { 
        "wheel_booster_back","wheel_gold_1","wheel_booster_next","wheel_gold_2","wheel_booster_turn",
        "wheel_{store}_newbie_set","wheel_booster_free","wheel_free_spin"};
    public int[] wheel_count = new int[] { 9,18,1,1,1,1,1,0 };
    public int[] percent_1 = new int[] { 1, 3, 5, 6, 7 };
    public int[] percent_99 = new int[] { 0, 2, 4 };


    public int spin_price = 15;
    public int undo_move_price = 2;


    /// <summary>
    /// Short date string of the day the daily counters were last reset; RestartDate compares
    /// today's date against it.
    /// </summary>
    private string start_date = string.Empty;

    /// <summary>
    /// Registers the singleton and keeps the object alive across scene loads, then starts the ping
    /// probe so it can run while Start waits.
    /// </summary>
    private void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);

        // These assignments always select the Google Play table; LoginApi later saves whichever
        // table is active into ZPlayerPrefs.
        itemsLot = this.itemsLotGooglePlay;
        itemsGold = this.itemsGoldGooglePlay;
        itemsPrice = this.itemsPriceGooglePlay;

        // CheckPing gives up after one second, and LoginApi waits 1.5 seconds before reading
        // pingTime, so the probe has finished by the time its value is used.
        StartCoroutine(CheckPing());

        // FB.Init runs only when the SDK is not yet initialized; otherwise the existing SDK
        // session just records an app activation.
        if (!FB.IsInitialized)
        {
            FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            FB.ActivateApp();
        }
    }

    /// <summary>
    /// Polls the ping once per frame. It stores ping.time and stops as soon as the ping is done, or
    /// stops after one second and leaves pingTime at its previous value.
    /// </summary>
    private IEnumerator CheckPing()
    {
        float startTime = Time.timeSinceLevelLoad;
        Ping ping = new Ping(serverIp);
        while (true)
        {
            if (ping.isDone) { pingTime = ping.time; yield break; }
            if ((Time.timeSinceLevelLoad - startTime) > 1) { yield break; }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Reports only the device's network reachability, not whether the server answers, which is why
    /// LoginApi also checks pingTime.
    /// </summary>
    public bool IsConnection()
    {
        if (Application.internetReachability != NetworkReachability.NotReachable) { return true; }
        return false;
    }

    /// <summary>
    /// Called by FB.Init when the SDK finishes initializing; activation is recorded only if
    /// initialization succeeded.
    /// </summary>
    private void InitCallback()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    /// <summary>
    /// Freezes game time while Facebook UI covers the game and restores normal speed when the game
    /// is shown again.
    /// </summary>
    private void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown) { Time.timeScale = 0; }
        else { Time.timeScale = 1; }
    }



    /// <summary>
    /// Creates a new message window under "UI Root" on every call and maps the error code to a
    /// localization key. An unrecognized code leaves the key empty.
    /// </summary>
    public void ServicesMessage(string error)
    {
        GameObject window = (GameObject)Instantiate(Resources.Load("UI/ServicesMessageWindow", typeof(GameObject)));
        // Reparenting keeps the world transform, so the local scale is reset to 1 afterwards.
        window.transform.parent = GameObject.Find("UI Root").transform;
        window.transform.localScale = new Vector3(1f, 1f, 1f);
        window.transform.position = new Vector3(0, 0, 0f);
        window.SetActive(true);
        window.GetComponent<WindowAnimation>().OpenWindow();
        string key = string.Empty;
        switch (error)
        {
            case "error_intenet":
                key = "ConnectErrorMsg";
                Debug.Log("SM ServicesMessage - error_intenet (Нет подключения к интернету. Попробуйте позже.)");
                break;
            case "error_buy":
                key = "ShopErrorMsg";
                Debug.Log("SM ServicesMessage - error_buy (Магазин недоступен!)");
                break;
            case "error_give":
                key = "GoldBarsErrorMsg";
                Debug.Log("SM ServicesMessage - error_give (Зарабатывание золотых слитков недоступно!)");
                break;
            case "error_version":
                key = "VersionErrorMsg";
                Debug.Log("SM ServicesMessage - error_give (Необходимо обновить игру!)");
                break;
            case "error_block":
                key = "BlockErrorMsg";
                Debug.Log("SM ServicesMessage - error_give (Ваш аккаунт в игре заблокирован!)");
                break;
        }
        // The key is assigned after the window opens, and the UILocalize component on the message
        // object displays the matching text.
        window.GetComponent<ServicesMessage>().message.GetComponent<UILocalize>().key = key;
    }
    /// <summary>
    /// ZPlayerPrefs has to be initialized before any read or write, and every later method in this
    /// class relies on that.
    /// </summary>
    private void Start()
    {
        ZPlayerPrefs.Initialize("YOUR_PREFS_PASSWORD", "YOUR_PREFS_SALT");
        StartCoroutine(LoginApi());
    }
    /// <summary>
    /// Loads the whole profile. On first launch it first seeds every key with a default, so later
    /// code never sees a missing key, then copies saved values into fields and picks the online or
    /// offline login path.
    /// </summary>
    private IEnumerator LoginApi()
    {
        // Waits longer than CheckPing's one-second limit, so pingTime is final before it is
        // checked below.
        yield return new WaitForSeconds(1.5f);
        Debug.Log("SM LoginApi");

        // An empty UserId marks a first launch; this branch writes every default the read-back
        // section below expects.
        string userId = ZPlayerPrefs.GetString("UserId", string.Empty);
        if (userId == string.Empty)
        {
            ZPlayerPrefs.SetInt("Points", -1);
            ZPlayerPrefs.SetInt("Stars", -1);

            // Zeros the per-level keys from "Stars1"/"Points1" through "Stars350"/"Points350",
            // matching the length of the stars array.
            for (int i = 0; i < stars.Length; i++)
            {
                ZPlayerPrefs.SetInt("Stars" + (i + 1), 0);
                ZPlayerPrefs.SetInt("Points" + (i + 1), 0);
            }

            ZPlayerPrefs.SetInt("gold", 0);
            ZPlayerPrefs.SetInt("best_position", -1);

            // LIFE_START
            ZPlayerPrefs.SetInt("life", 5);
            // A life_time of 0 means the regeneration clock is stopped, which matches the starting
            // count of 5 lives.
            ZPlayerPrefs.SetInt("life_time", 0);
            // LIFE_END

            ZPlayerPrefs.SetInt("tutorialLevel", 0);
            ZPlayerPrefs.SetFloat("musicOn", 1f);
            ZPlayerPrefs.SetFloat("soundOn", 1f);
            ZPlayerPrefs.SetInt("cartoon", 1);

            //PAYMENT_START
            ZPlayerPrefs.SetInt("isPayment", 0);
            // Seeds two promotion slots with Code "0" and Koef 1. ActionCalculation treats Code
            // "0" in both slots as no active promotion.
            ZPlayerPrefs.SetString("Code1", "0");
            ZPlayerPrefs.SetString("Message1", string.Empty);
            ZPlayerPrefs.SetString("Image1", string.Empty);
            ZPlayerPrefs.SetFloat("Koef1", 1f);
            ZPlayerPrefs.SetString("Code2", "0");
            ZPlayerPrefs.SetString("Message2", string.Empty);
            ZPlayerPrefs.SetString("Image2", string.Empty);
            ZPlayerPrefs.SetFloat("Koef2", 1f);
            //PAYMENT_END

            //LOCATION_START
            ZPlayerPrefs.SetInt("location", this.location);
            // Saves the in-memory location and next_level, whose initial values are 1 and 1.
            ZPlayerPrefs.SetInt("next_level", this.next_level);
            //LOCATION_END

            //REWARDED_VIDEO_START
            ZPlayerPrefs.SetInt("counter_rewarded_video", this.counter_rewarded_video);
            // Stores the current counter fields, which are 0 at this point, so the GetInt calls
            // below find real keys.
            ZPlayerPrefs.SetInt("life_rewarded_video", this.life_rewarded_video);
            ZPlayerPrefs.SetInt("counter_day_bonus", this.counter_day_bonus);
            ZPlayerPrefs.SetInt("counter_spin_wheel", this.counter_spin_wheel);
            ZPlayerPrefs.SetInt("counter_action", this.counter_action);
            //REWARDED_VIDEO_END

            //MAGIC_START
            for (int i = 0; i < this.magic_cards.Length; i++)
            {
                // Writes the four booster defaults under index-suffixed keys, for example
                // "MagicPrice2" = 15.
                ZPlayerPrefs.SetString("MagicLot" + i, this.magic_lot[i]);
                ZPlayerPrefs.SetInt("MagicCards" + i, this.magic_cards[i]);
                ZPlayerPrefs.SetInt("MagicPrice" + i, this.magic_price[i]);
                ZPlayerPrefs.SetInt("FirstMagic" + i, this.first_magic[i]);
            }
            //MAGIC_END   

            start_date = System.DateTime.Today.ToShortDateString();

            // Records today as the day the daily counters started; RestartDate compares against
            // this key.
            ZPlayerPrefs.SetString("today", start_date);
            ZPlayerPrefs.SetString("socialNet", Social.Guest.ToString());
            ZPlayerPrefs.SetString("lang", socialLanguage[1]);
            ZPlayerPrefs.SetString("language", socialLanguage[1]);
            // Writing a non-empty UserId means later launches skip this whole seeding branch.
            ZPlayerPrefs.SetString("UserId", "0000");
            ZPlayerPrefs.SetString("FirstName", "Player");
            ZPlayerPrefs.SetString("LastName", string.Empty);

            // Random.Range(int, int) excludes its upper bound, so the avatar number is 1 to 10,
            // and the photo URL ends in a file such as "avatar7.png".
            ZPlayerPrefs.SetString("Avatar", UnityEngine.Random.Range(1,11).ToString());
            ZPlayerPrefs.SetString("Photo", NA.protocol + "://" + NA.host + "/" + NA.avatarUrl + "/avatar" + ZPlayerPrefs.GetString("Avatar") + ".png");
        }

        


        // The read-back runs on every launch, so first and later launches take the same path from
        // here on.
        this.socialNet = ZPlayerPrefs.GetString("socialNet");
        this.lang = ZPlayerPrefs.GetString("lang");
        this.language = ZPlayerPrefs.GetString("language");
        this.UserId = ZPlayerPrefs.GetString("UserId");

        // Profiles saved without an avatar or photo get a new random avatar before the SocialData
        // entry is built.
        if (ZPlayerPrefs.GetString("Avatar", string.Empty) == string.Empty || ZPlayerPrefs.GetString("Photo", string.Empty) == string.Empty)
        {
            ZPlayerPrefs.SetString("Avatar", UnityEngine.Random.Range(1, 11).ToString());
            ZPlayerPrefs.SetString("Photo", NA.protocol + "://" + NA.host + "/" + NA.avatarUrl + "/avatar" + ZPlayerPrefs.GetString("Avatar") + ".png");
        }

       
        // Builds the local player's leaderboard entry from saved profile values. On first launch
        // Points and Stars are the -1 totals seeded above.
        SocialData socData = new SocialData
        {
            ViewerId = ZPlayerPrefs.GetString("UserId"),
            FirstName = ZPlayerPrefs.GetString("FirstName"),
            LastName = ZPlayerPrefs.GetString("LastName"),
            Photo = ZPlayerPrefs.GetString("Photo"),
            Points = ZPlayerPrefs.GetInt("Points"),
            Stars = ZPlayerPrefs.GetInt("Stars")
        };
        socData.CreatePhoto(ZPlayerPrefs.GetString("Avatar", string.Empty));

        // This is the only place the local player's entry is added; SocialData[UserId] lookups
        // elsewhere rely on it.
        SocialData.Add(socData.ViewerId, socData);

        // Copies the per-level keys into the arrays, so stars[0] holds level 1.
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i] = ZPlayerPrefs.GetInt("Stars" + (i + 1));
            points[i] = ZPlayerPrefs.GetInt("Points" + (i + 1));
        }
        gold = ZPlayerPrefs.GetInt("gold");

        // Rewrites the active shop table to 1-based keys on every launch, from "itemsLot1" through
        // "itemsLot12".
        for (int i = 0; i < itemsLot.Length; i++)
        {
            ZPlayerPrefs.SetString("itemsLot" + (i+1), itemsLot[i]);
            ZPlayerPrefs.SetInt("itemsGold" + (i + 1), itemsGold[i]);
            ZPlayerPrefs.SetFloat("itemsPrice" + (i + 1), itemsPrice[i]);
        }

        best_position = ZPlayerPrefs.GetInt("best_position");

        //LIFE_START
        this.life = ZPlayerPrefs.GetInt("life");
        this.life_time = ZPlayerPrefs.GetInt("life_time");
        //LIFE_END

        this.tutorialLevel = ZPlayerPrefs.GetInt("tutorialLevel");
        this.musicOn = ZPlayerPrefs.GetFloat("musicOn");
        this.soundOn = ZPlayerPrefs.GetFloat("soundOn");
        this.cartoon = ZPlayerPrefs.GetInt("cartoon");

        //PAYMENT_STRAT
        this.isPayment = ZPlayerPrefs.GetInt("isPayment", 0, true);
        // Both action timers start at 0 for the session; ActionTimer sets them to -1 when it asks
        // the server.
        action_timer = 0;
        action_timer2 = 0;

        // Seeds both promotion slots so that ActionCalculation's reads of ActionData["0"] and
        // ["1"] always find an entry; with Code "0" in both, ActionCalculation does nothing.
        ActionData acData = new ActionData
        {
            Code = "0",
            Message = string.Empty,
            Image = string.Empty,
            Koef = 1f
        };
        this.ActionData.Add("0", acData);

        acData = new ActionData
        {
            Code = "0",
            Message = string.Empty,
            Image = string.Empty,
            Koef = 1f
        };
        this.ActionData.Add("1", acData);
        //PAYMENT_END

        //LOCATION_START
        this.location = ZPlayerPrefs.GetInt("location");
        // Restores the player's saved location and next level.
        this.next_level = ZPlayerPrefs.GetInt("next_level");
        //LOCATION_END

        //REWARDED_VIDEO_START
        this.counter_rewarded_video = ZPlayerPrefs.GetInt("counter_rewarded_video", 0, true);
        // The third GetInt argument is passed for the counters and isPayment; the default 0
        // applies when a key is absent.
        this.life_rewarded_video = ZPlayerPrefs.GetInt("life_rewarded_video", 0, true);
        this.counter_day_bonus = ZPlayerPrefs.GetInt("counter_day_bonus", 0, true);
        this.counter_spin_wheel = ZPlayerPrefs.GetInt("counter_spin_wheel", 0, true);
        this.counter_action = ZPlayerPrefs.GetInt("counter_action", 0, true);
        //REWARDED_VIDEO_END

        //MAGIC_START
        if (ZPlayerPrefs.GetInt("MagicCards0", -1, true) == -1)
        {
            // A missing MagicCards0 key returns the -1 default, so a profile without booster keys
            // gets the field defaults written before the read-back below.
            for (int i = 0; i < this.magic_cards.Length; i++)
            {
                ZPlayerPrefs.SetString("MagicLot" + i, this.magic_lot[i]);
                ZPlayerPrefs.SetInt("MagicCards" + i, this.magic_cards[i]);
                ZPlayerPrefs.SetInt("MagicPrice" + i, this.magic_price[i]);
                ZPlayerPrefs.SetInt("FirstMagic" + i, this.first_magic[i]);
            }
        }
        // The booster arrays are always taken from storage, so saved prices and counts replace the
        // inspector values.
        for (int i = 0; i < this.magic_cards.Length; i++)
        {
            this.magic_lot[i] = ZPlayerPrefs.GetString("MagicLot" + i);
            this.magic_cards[i] = ZPlayerPrefs.GetInt("MagicCards" + i);
            this.magic_price[i] = ZPlayerPrefs.GetInt("MagicPrice" + i);
            this.first_magic[i] = ZPlayerPrefs.GetInt("FirstMagic" + i);
        }
        // Session-only flags: all four start false on every load.
        this.is_magic = new bool[4];
        for (int i = 0; i < this.is_magic.Length; i++)
        {
            this.is_magic[i] = false;
        }
        //MAGIC_END

        start_date = ZPlayerPrefs.GetString("today");

        // Derives the store name that replaces "{store}" in wheel_lot.
        string platform = string.Empty;

        // The Windows editor is treated as Google Play and the macOS editor as the App Store. Any
        // other platform leaves the name empty, so with store set to None
        // "wheel_{store}_newbie_set" becomes "wheel__newbie_set".
        switch (Application.platform)
        {
            case RuntimePlatform.WindowsEditor:
            case RuntimePlatform.Android:
                platform = Store.GooglePlay.ToString();
                break;

            case RuntimePlatform.IPhonePlayer:
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
                platform = Store.AppStore.ToString();
                break;
        }

        // An explicit inspector choice overrides the platform mapping.
        if (this.store != Store.None)
        {
            platform = this.store.ToString();
        }

        // After this pass the placeholder is gone, so later passes would find nothing to replace.
        for (int i = 0; i < wheel_lot.Length; i++)
        {
            wheel_lot[i] = wheel_lot[i].Replace("{store}", platform);
        }

        // Counts as online only when the network is reachable and the ping finished in 1 to
        // minPing-1 milliseconds; a login with all empty arguments is a plain login.
        if (IsConnection() && pingTime > 0 && pingTime < minPing)
        {
            Debug.Log("SM LoginApi Connect");
            // The later login result is handled inside NetworkApi.
            StartCoroutine(NA.Login(0, string.Empty, string.Empty, string.Empty, false, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, string.Empty));
        }
        else
        {
            Debug.Log("SM LoginApi NoConnect");

            // Offline leaderboard: every slot becomes "0" and the player takes friends slot 0.
            for (int i = 0; i < topAll.Length; i++)
            {
                topFriends[i] = "0";
                topAll[i] = "0";
            }
            topFriends[0] = UserId;
            // The player's star total is the sum of all per-level stars; for example, 3, 2 and 0
            // on the first three levels and 0 elsewhere give 5.
            SocialData[UserId].Stars = 0;
            for (int i = 0; i < stars.Length; i++)
            {
                SocialData[UserId].Stars = SocialData[UserId].Stars + stars[i];
            }
            // Marks the API side as logged in even though no server login happened.
            NA.IsLoggedIn = true;

            // Covers a reachable network whose ping failed or was too slow: a login is still
            // attempted while isConnected is false.
            if (!isConnected && IsConnection())
            {
                StartCoroutine(NA.Login(0, string.Empty, string.Empty, string.Empty, false, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,false, string.Empty));
            }
        }
    }



    /// <summary>
    /// Handles the Graph API reply from ConnectToFacebook. On success it updates the local entry
    /// and the saved profile, then logs in with the Facebook network name and user id as the sixth
    /// and seventh Login arguments; on an error or cancellation it does nothing.
    /// </summary>
    private void GetMyProfile(IGraphResult result)
    {
        if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
        {
            //RawResult

            JObject data = JObject.Parse(result.RawResult);
            SocialData[UserId].FirstName = data["first_name"].ToString();
            SocialData[UserId].LastName = data["last_name"].ToString();
            // The picture URL is nested under picture.data.url in the Graph response.
            SocialData[UserId].Photo = data["picture"]["data"]["url"].ToString();

            ZPlayerPrefs.SetString("FirstName", SocialData[UserId].FirstName);
            ZPlayerPrefs.SetString("LastName", SocialData[UserId].LastName);
            ZPlayerPrefs.SetString("Photo", SocialData[UserId].Photo);

            StartCoroutine(NA.Login(0, string.Empty, string.Empty, string.Empty, false, Social.Facebook.ToString(), data["id"].ToString(), string.Empty, string.Empty, string.Empty, false, string.Empty));
        }
    }

    /// <summary>
    /// Called after a successful Facebook login; it asks for exactly the fields GetMyProfile
    /// parses.
    /// </summary>
    private void ConnectToFacebook()
    {
        Debug.Log("SM ConnectToFacebook");
        FB.API("/me?fields=id,first_name,last_name,picture", HttpMethod.GET, GetMyProfile, new Dictionary<string, string>());
    }

    

    public static void ClearProgress() { }

    /// <summary>
    /// Requests the minimum version only when reachable. If unreachable while flagged connected, it
    /// only clears the flag.
    /// </summary>
    public void MinVersion()
    {
        Debug.Log("SM MinVersion");
        if (IsConnection()) { StartCoroutine(NA.MinVersion()); }
        else if (isConnected && !IsConnection()) { isConnected = false; }
    }

    /// <summary>
    /// Saves the level result locally before any network call, so progress survives being offline.
    /// It then sends the result, clears the flag, or logs in depending on connection state; for
    /// example, UpdateData(12, 3, 900) writes "Stars12" = 3 and "Points12" = 900.
    /// </summary>
    public void UpdateData(int level,int stars,int points)
    {
        Debug.Log("SM UpdateData");
        ZPlayerPrefs.SetInt("Stars" + level, stars);
        ZPlayerPrefs.SetInt("Points" + level, points);
        // Also saves the current gold field alongside the level result.
        ZPlayerPrefs.SetInt("gold", this.gold);

        if (isConnected && IsConnection()) { StartCoroutine(NA.UpdateData(level, stars, points, false)); }
        else if (isConnected && !IsConnection()) { isConnected = false; }
        else if (!isConnected && IsConnection()) { StartCoroutine(NA.Login(0, string.Empty, string.Empty, string.Empty, false, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, string.Empty)); }
    }

    /// <summary>
    /// For a level above 0, loads the player's saved points for that level. For any level of 0 or
    /// above, clears the first three friend slots. A negative level skips both steps, and the
    /// player is put in slot 0 only when their points are positive.
    /// </summary>
    public void SelectData(int level=0)
    {
        Debug.Log("SM SelectData");
        if (level > 0)
        {
            this.SocialData[UserId].Points = ZPlayerPrefs.GetInt("Points" + level);
        }
        if (level >= 0)
        {
            this.topFriends[0] = this.topFriends[1] = this.topFriends[2] = "0";
        }
        if (this.SocialData[UserId].Points > 0)
        {
            this.topFriends[0] = this.UserId;
        }
        // If connected but now offline, fires SelectData_done at once so listeners do not wait for
        // a server reply, then zeroes the player's points.
        if (isConnected && IsConnection()) { StartCoroutine(NA.SelectData(level)); }
        else if (isConnected && !IsConnection()) {
            EventManager.TriggerEvent("SelectData_done");
            isConnected = false;
            this.SocialData[UserId].Points = 0;
        } 
        else if (!isConnected && IsConnection()) { StartCoroutine(NA.Login(level, string.Empty, string.Empty, string.Empty, false, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, string.Empty)); }
    }





    //LIFE_START
    public void LifeData(int lifeMinus = 0)
    {
        // Applies a life change, then credits lives regenerated at one per 30 minutes (1800
        // seconds) since life_time, capping at 5 and saving life and life_time. A negative
        // lifeMinus removes lives and a positive one adds them.
        Debug.Log("SM LifeData");
        int _life = this.life;
        int _life_minus = lifeMinus;
        this.life = -1;
        this.life_timer = -1;

        // Removing lives clamps at 0; for example, 2 lives with lifeMinus -3 gives 0.
        if (_life_minus < 0)
        {
            _life_minus = _life + _life_minus;
            if (_life_minus < 0) { _life_minus = 0; }
            _life = _life_minus;
        }
        else if (_life_minus > 0)
        {
            // Adding lives clamps at 5; for example, 4 lives with lifeMinus 3 gives 5.
            _life_minus = _life + _life_minus;
            if (_life_minus > 5) { _life_minus = 5; }
            _life = _life_minus;
        }
        
        int sec_life_timer = 0;
        _life_minus = _life;
        int new_life_time = 0;
        // The regeneration clock runs only while below 5 lives; at 5, life_time and life_timer
        // stay 0.
        if (_life_minus < 5)
        {
            // A life_time of 0 means the clock was stopped, so it starts now with a full
            // 1800-second wait.
            if (this.life_time == 0)
            {
                sec_life_timer = (60 * 30);
                new_life_time = GM.GetCurrentDate();
            }
            else
            {
                // For example, with 2 lives and now equal to life_time + 4000: 4000 / 1800 = 2
                // lives regenerated, giving 4 lives, a timer of 3 * 1800 - 4000 = 1400 seconds,
                // and a new life_time of life_time + 3600, so the leftover 400 seconds are kept.
                sec_life_timer = GM.GetCurrentDate() - this.life_time;
                int lives_regenerated = sec_life_timer / (60 * 30);
                sec_life_timer = ((lives_regenerated + 1) * 60 * 30) - sec_life_timer;
                _life_minus = _life_minus + lives_regenerated;
                new_life_time = this.life_time + (lives_regenerated * 60 * 30);
            }

            // Reaching 5 through regeneration stops the clock by zeroing life_time.
            if (_life_minus >= 5)
            {
                sec_life_timer = 0;
                _life_minus = 5;
                new_life_time = 0;
            }
        }
        this.life = _life_minus;
        this.life_time = new_life_time;
        this.life_timer = sec_life_timer;

        ZPlayerPrefs.SetInt("life", this.life);
        ZPlayerPrefs.SetInt("life_time", this.life_time);

        // The life UI is refreshed only when lives were added; losses and pure regeneration update
        // only the fields.
        if (lifeMinus > 0) { LifeButtonRefresh(); }
    }

    /// <summary>
    /// Sets lives to 5 with the clock stopped, saves them and refreshes the life UI.
    /// </summary>
    public void LifeFull()
    {
        this.life = 5;
        this.life_time = 0;
        this.life_timer = 0;

        ZPlayerPrefs.SetInt("life", this.life);
        ZPlayerPrefs.SetInt("life_time", this.life_time);

        LifeButtonRefresh();
    }

    /// <summary>
    /// Finds the life widgets of whichever screen is open, checking LevelWindow, then MapWindow,
    /// then the locations screen, and updates them. The bottle sprite name follows the count, for
    /// example "bottle_3".
    /// </summary>
    private void LifeButtonRefresh() 
    {
        UILabel lifeText;
        UILabel lifeFull;
        UIButton lifeButton;

        if (GameObject.Find("LevelWindow"))
        {
            GameObject.Find("Bottle").GetComponent<UISprite>().spriteName = "bottle_" + this.life.ToString();
            lifeText = GameObject.Find("LifeLabel").GetComponent<UILabel>();
            lifeFull = GameObject.Find("LifeFull").GetComponent<UILabel>();
            lifeButton = GameObject.Find("LifeButton").GetComponent<UIButton>();
        }
        else if (GameObject.Find("MapWindow"))
        {
            GameObject.Find("MapBottle").GetComponent<UISprite>().spriteName = "bottle_" + this.life.ToString();
            lifeText = GameObject.Find("MapLifeLabel").GetComponent<UILabel>();
            lifeFull = GameObject.Find("MapLifeFull").GetComponent<UILabel>();
            lifeButton = GameObject.Find("LifeButton").GetComponent<UIButton>();
        }
        else
        {
            GameObject.Find("LocationsBottle").GetComponent<UISprite>().spriteName = "bottle_" + this.life.ToString();
            lifeText = GameObject.Find("LocationsLifeLabel").GetComponent<UILabel>();
            lifeFull = GameObject.Find("LocationsLifeFull").GetComponent<UILabel>();
            lifeButton = GameObject.Find("LocationsLifeButton").GetComponent<UIButton>();
        }

        // Below 5 lives the countdown label is shown; the button is enabled except inside the
        // level window. At 5 lives the full label is shown and the button is disabled.
        if (this.life < 5)
        {
            lifeText.alpha = 1;
            lifeFull.alpha = 0;
            lifeButton.normalSprite = "btn_1_normal";
            if (GameObject.Find("LevelWindow"))
            {
                lifeButton.isEnabled = false;
            }
            else
            {
                lifeButton.isEnabled = true;
            }
        }
        else
        {
            lifeText.alpha = 0;
            lifeFull.alpha = 1;
            lifeButton.normalSprite = "btn_1_disabled";
            lifeButton.isEnabled = false;
        }
    }
    //LIFE_END

    


    //PAYMENT_START
    public void ActionTimer()
    {
        // Marks both action timers as pending with -1, then requests them or logs in; the true
        // eleventh Login argument carries this timer request through the login.
        Debug.Log("SM ActionTimer");
        this.action_timer = -1;
        this.action_timer2 = -1;

        if (isConnected && IsConnection()) { StartCoroutine(NA.ActionTimer()); }
        else if (isConnected && !IsConnection()) { isConnected = false; }
        else if (!isConnected && IsConnection()) { StartCoroutine(NA.Login(0, string.Empty, string.Empty, string.Empty, false, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, true, string.Empty)); }
    }

    /// <summary>
    /// Shows the current promotion when either slot has a non-"0" code. Each lot except 5 and 6
    /// gets adjusted gold and price from the first matching rule, in this order: 105 in slot 0, 105
    /// in slot 1, 104 in slot 0, 104 in slot 1, 102 in slot 0, 102 in slot 1. It then shifts the
    /// optional layout objects and fills the promotion labels for a single-lot offer or for a
    /// store-wide offer.
    /// </summary>
    public void ActionCalculation(GameObject action = null, GameObject description = null, GameObject infoButton = null, GameObject magicCard = null, GameObject playButton = null)
    {
        if (ActionData["0"].Code != "0" || ActionData["1"].Code != "0")
        {
            int sale_gold = 0;
            float sale_price = 0f;
            int discount_percent = 0;
            int bonus_percent = 0;
            int sale_index = 0;
            int count_percent = 0;
            float price = 0f;
            for (int i = 0; i < itemsLot.Length; i++)
            {
                int gold = itemsGold[i];
                float price_money = itemsPrice[i];

                // Lots 5 and 6 are the video and ad entries, which never take part in promotions.
                if (i == 5 || i == 6) { continue; }

                int lot_discount_percent = 0;
                int lot_bonus_percent = 0;
                if (ActionData["0"].Code == "105")
                {
                    // Code 105 raises gold and leaves the price alone. A Koef of 1.2 on 600 gold
                    // gives 720, and lot_bonus_percent = 120-100 = +20.
                    gold = (int)System.Math.Round(gold * ActionData["0"].Koefs[i], 0);
                    lot_bonus_percent = (int)System.Math.Round(ActionData["0"].Koefs[i] * 100f, 0) - 100;
                }
                else if (ActionData["1"].Code == "105")
                {
                    gold = (int)System.Math.Round(gold * ActionData["1"].Koefs[i], 0);
                    lot_bonus_percent = (int)System.Math.Round(ActionData["1"].Koefs[i] * 100f, 0) - 100;
                }
                else if (ActionData["0"].Code == "104")
                {
                    // Code 104 touches only lots 0 and 1; for example, a Koef of 0.5 on lot 0
                    // turns 1500 gold into 750 with a 50 percent discount.
                    if (i < 2)
                    {
                        gold = (int)System.Math.Round(gold * Instance.ActionData["0"].Koefs[i], 0);
                        price_money = (float)System.Math.Round(price_money * ActionData["0"].Koefs[i], 2);
                        lot_discount_percent = 100 - (int)(ActionData["0"].Koefs[i] * 100f);
                    }
                }
                else if (ActionData["1"].Code == "104")
                {
                    if (i < 2)
                    {
                        gold = (int)System.Math.Round(gold * ActionData["1"].Koefs[i], 0);
                        price_money = (float)System.Math.Round(price_money * ActionData["1"].Koefs[i], 2);
                        lot_discount_percent = 100 - (int)(ActionData["1"].Koefs[i] * 100f);
                    }
                }
                else if (ActionData["0"].Code == "102")
                {
                    // Code 102 scales both gold and price. A Koef of 0.8 on 19.99 gives 15.99, and
                    // lot_discount_percent = 100-80 = 20.
                    gold = (int)System.Math.Round(gold * ActionData["0"].Koefs[i], 0);
                    price_money = (float)System.Math.Round(price_money * ActionData["0"].Koefs[i], 2);
                    lot_discount_percent = 100 - (int)(ActionData["0"].Koefs[i] * 100f);
                }
                else if (ActionData["1"].Code == "102")
                {
                    gold = (int)System.Math.Round(gold * ActionData["1"].Koefs[i], 0);
                    price_money = (float)System.Math.Round(price_money * ActionData["1"].Koefs[i], 2);
                    lot_discount_percent = 100 - (int)(ActionData["1"].Koefs[i] * 100f);
                }
                // Whole-dollar results are shifted to end in .99, so 16.00 becomes 15.99.
                if (price_money % 1 == 0) {
                    price_money = price_money - 0.01f; 
                }

                // count_percent counts the lots on sale. The first one sets discount_percent and bonus_percent,
                // and the loop stops at the first lot whose percentages differ. So 1 means a
                // single-lot offer and more than 1 falls through to the "discount on all products"
                // layout.
                if (lot_discount_percent != 0 || lot_bonus_percent != 0)
                {
                    ++count_percent;
                    if ((discount_percent != 0 || bonus_percent != 0) && (lot_discount_percent != discount_percent || lot_bonus_percent != bonus_percent))
                    {
                        break;
                    }
                    else
                    {
                        discount_percent = lot_discount_percent;
                        bonus_percent = lot_bonus_percent;
                        sale_gold = gold;
                        sale_price = price_money;
                        sale_index = i;
                        // price keeps the undiscounted table price so it can be shown as the old
                        // price next to sale_price.
                        price = itemsPrice[i];
                    }
                }

            }
            // The offsets are added to the current positions, so each call that finds a promotion
            // moves these objects again.
            if (count_percent > 0)
            {
                if (description)
                {
                    Vector3 description_pos = description.transform.localPosition;
                    description_pos.y = description_pos.y + 54;

                    description.transform.localPosition = description_pos;
                }

                if (infoButton)
                {
                    Vector3 infoButton_pos = infoButton.transform.localPosition;
                    infoButton_pos.y = infoButton_pos.y + 78;

                    infoButton.transform.localPosition = infoButton_pos;
                }

                if (magicCard)
                {
                    Vector3 magicCard_pos = magicCard.transform.localPosition;
                    magicCard_pos.y = magicCard_pos.y + 115;

                    magicCard.transform.localPosition = magicCard_pos;
                }

                if (playButton)
                {
                    Vector3 playButton_pos = playButton.transform.localPosition;
                    playButton_pos.y = playButton_pos.y - 180;

                    playButton.transform.localPosition = playButton_pos;
                }

                if (action)
                {
                    action.SetActive(true);
                }

                // Single-lot offer: the buy button is bound to the sale lot by its name and index.
                if (count_percent == 1)
                {
                    GameObject ActionMoneyPrefab = GameObject.Find("MoneyNumberStartWnd");
                    if (ActionMoneyPrefab)
                    {
                        ActionMoneyPrefab.GetComponent<UILabel>().text = "$ " + sale_price.ToString();
                    }

                    GameObject ActionBuyPrefab = GameObject.Find("ActionBuyStartWnd");
                    if (ActionBuyPrefab)
                    {
                        ActionBuyPrefab.GetComponent<UISprite>().alpha = 1;
                        ActionBuyPrefab.GetComponent<BuyGold>().lot = this.itemsLot[sale_index];
                        ActionBuyPrefab.GetComponent<BuyGold>().index = sale_index;
                    }

                    // Only the set lots 7 to 11 get a localization key; other indices leave
                    // shopType empty.
                    string shopType = string.Empty;
                    switch (sale_index)
                    {
                        case 7:
                            shopType = "Ultimatum";
                            break;
                        case 8:
                            shopType = "ReliableOption";
                            break;
                        case 9:
                            shopType = "SensibleApproach";
                            break;
                        case 10:
                            shopType = "StandardSet";
                            break;
                        case 11:
                            shopType = "NewbieSet";
                            break;
                    }

                    GameObject ActionInfoPrefab = GameObject.Find("ActionInfoStartWnd");
                    GameObject ActionPercentPrefab = GameObject.Find("ActionPercentStartWnd");

                    // Discounted set lots show the percentage and the set name. Discounted gold
                    // lots pick their labels by whether a Beginner action is active and by which
                    // beginner window or action object exists.
                    if (discount_percent != 0)
                    {
                        if (sale_index > 6)
                        {
                            ActionPercentPrefab.GetComponent<UILabel>().text = "-" + discount_percent + "%";
                            ActionInfoPrefab.GetComponent<UILabel>().text = Localization.Get(shopType);
                            analytics.goodsSale = shopType;
                        }
                        else
                        {
                            GameObject windowBeginner = GameObject.Find("ActionWindowBeginer(Clone)");

                            GameObject ActionIconGoldPrefab = GameObject.Find("ActionIconGoldStartWnd");
                            GameObject ActionInfoGoldPrefab = GameObject.Find("ActionInfoGoldStartWnd");

                            // A Beginner action uses the beginner window's labels when that window
                            // exists, and otherwise the ActionBeginner object's buy button and old
                            // and new price labels.
                            if (this.ActionData["0"].type == TypeAction.Beginner || this.ActionData["1"].type == TypeAction.Beginner)
                            {
                                if (windowBeginner)
                                {
                                    ActionInfoPrefab.GetComponent<UILabel>().text = Localization.Get("ActionInfo").Replace("{money}", "$ " + sale_price);
                                    ActionInfoGoldPrefab.GetComponent<UILabel>().text = itemsGold[sale_index].ToString();
                                }
                                else if (action.name == "ActionBeginner")
                                {
                                    GameObject ActionBeginnerBuy = GameObject.Find("ActionBeginnerBuy");
                                    if (ActionBeginnerBuy)
                                    {
                                        ActionBeginnerBuy.GetComponent<UISprite>().alpha = 1f;
                                        ActionBeginnerBuy.GetComponent<BuyGold>().lot = this.itemsLot[sale_index];
                                        ActionBeginnerBuy.GetComponent<BuyGold>().index = sale_index;
                                    }
                                    GameObject.Find("ActionBeginnerGold").GetComponent<UILabel>().text = itemsGold[sale_index].ToString();
                                    GameObject.Find("ActionBeginnerOldPrice").GetComponent<UILabel>().text = "$ " + price;
                                    GameObject.Find("ActionBeginnerMoney").GetComponent<UILabel>().text = "$ " + sale_price;
                                }
                                else
                                {
                                    ActionPercentPrefab.GetComponent<UILabel>().text = "-" + discount_percent + "%";
                                    ActionInfoPrefab.GetComponent<UILabel>().text = "$ " + sale_price;
                                    ActionIconGoldPrefab.GetComponent<UISprite>().alpha = 1;
                                    ActionInfoGoldPrefab.GetComponent<UILabel>().text = itemsGold[sale_index].ToString();
                                }
                            }
                            else
                            {
                                ActionPercentPrefab.GetComponent<UILabel>().text = "-" + discount_percent + "%";
                                ActionInfoPrefab.GetComponent<UILabel>().text = "$ " + sale_price;

                                ActionIconGoldPrefab.GetComponent<UISprite>().alpha = 1;
                                ActionInfoGoldPrefab.GetComponent<UILabel>().text = itemsGold[sale_index].ToString();
                            }

                            analytics.goodsSale = itemsGold[sale_index].ToString() + " gold bars";
                        }

                        if (ActionInfoPrefab)
                        {
                            ActionInfoPrefab.GetComponent<UILabel>().alpha = 1;
                        }

                        // Shows the undiscounted table price next to the sale price.
                        GameObject ActionOldPricePrefab = GameObject.Find("ActionOldPriceStartWnd");
                        if (ActionOldPricePrefab)
                        {
                            ActionOldPricePrefab.GetComponent<UILabel>().text = "$ " + price;
                            ActionOldPricePrefab.GetComponent<UILabel>().alpha = 1;
                        }
                        analytics.priceSale = sale_price.ToString();
                    }

                    // Bonus offers show "+percent". Gold lots show the boosted gold amount and
                    // move and shrink the gold icon; these position changes also add up over
                    // repeated calls.
                    if (bonus_percent != 0)
                    {
                        GameObject.Find("ActionPercentStartWnd").GetComponent<UILabel>().text = "+" + bonus_percent + "%";
                        if (sale_index > 6)
                        {
                            GameObject.Find("ActionInfoStartWnd").GetComponent<UILabel>().text = Localization.Get(shopType);
                            analytics.goodsSale = shopType;
                        }
                        else
                        {
                            GameObject ActionIconGoldPrefab = GameObject.Find("ActionIconGoldStartWnd");

                            ActionInfoPrefab.GetComponent<UILabel>().text = sale_gold.ToString();
                            ActionIconGoldPrefab.GetComponent<UISprite>().alpha = 1;
                            Vector3 InfoPrefab_pos = ActionInfoPrefab.transform.localPosition;
                            InfoPrefab_pos.x = InfoPrefab_pos.x - 8;
                            InfoPrefab_pos.y = InfoPrefab_pos.y + 23;
                            ActionInfoPrefab.transform.localPosition = InfoPrefab_pos;
                            Vector3 IconPrefab_pos = ActionIconGoldPrefab.transform.localPosition;
                            IconPrefab_pos.y = IconPrefab_pos.y - 15;
                            ActionIconGoldPrefab.transform.localPosition = IconPrefab_pos;

                            Vector3 IconPrefab_scale = ActionIconGoldPrefab.transform.localScale;
                            IconPrefab_scale.x = 0.8f;
                            IconPrefab_scale.y = 0.8f;
                            IconPrefab_scale.z = 0.8f;
                            ActionIconGoldPrefab.transform.localScale = IconPrefab_scale;
                            analytics.goodsSale = itemsGold[sale_index].ToString() + " gold bars";
                        }
                        ActionInfoPrefab.GetComponent<UILabel>().alpha = 1;
                    }
                }
                else
                {
                    // Store-wide offer: shows the general store banner and a single percentage,
                    // then records the offer for analytics.
                    GameObject ActionStorePrefab = GameObject.Find("ActionStoreStartWnd");
                    if (ActionStorePrefab)
                    {
                        ActionStorePrefab.GetComponent<UISprite>().alpha = 1;
                    }

                    GameObject ActionTotalIconPrefab = GameObject.Find("ActionTotalIcon");
                    if (ActionTotalIconPrefab)
                    {
                        ActionTotalIconPrefab.GetComponent<UITexture>().alpha = 1;
                    }

                    if (discount_percent != 0)
                    {
                        GameObject.Find("ActionPercentStartWnd").GetComponent<UILabel>().text = "-" + discount_percent + "%";
                    }
                    if (bonus_percent != 0)
                    {
                        GameObject.Find("ActionPercentStartWnd").GetComponent<UILabel>().text = "+" + bonus_percent + "%";
                    }

                    GameObject ActionIconGoldPrefab = GameObject.Find("ActionIconGoldStartWnd");
                    ActionIconGoldPrefab.GetComponent<UISprite>().alpha = 1;

                    analytics.goodsSale = "Discount on all products";
                    analytics.priceSale = "-" + discount_percent + "%";
                }
            }
        }
    }
    //PAYMENT_END

    public void BuyGold(string lot, string transactionID, string sig = "")
    {
        // Starts a purchase: marks gold as pending, closes the shop window and clears goldData on
        // whichever of the three screens is open. It then sends the purchase, logs in carrying the
        // lot, transaction id and signature, or restores saved gold with an error message.
        Debug.Log("SM BuyGold");
        this.gold = -1;
        this.give_gold = -1;

        Destroy(GameObject.Find("ShopGoldWindow(Clone)"));

        if (GameObject.Find("LevelWindow"))
        {
            GameObject.Find("LevelWindow").GetComponent<Level>().goldData = false;
        }
        else if (GameObject.Find("MapWindow"))
        {
            GameObject.Find("MapWindow").GetComponent<Map>().goldData = false;
        }
        else if (GameObject.Find("LocationsPanel"))
        {
            GameObject.Find("LocationsPanel").GetComponent<Locations>().goldData = false;
        }

        if (isConnected && IsConnection())
        {
            StartCoroutine(NA.GoldData("buy_gold", lot, transactionID, sig));
        }
        else if (isConnected && !IsConnection())
        {
            isConnected = false;
            ServicesMessage("error_buy");
            this.gold = ZPlayerPrefs.GetInt("gold");
            this.give_gold = 0;
        }
        else if (!isConnected && IsConnection())
        {
            StartCoroutine(NA.Login(0, "buy_gold", lot, transactionID, false, string.Empty, string.Empty, sig, string.Empty, string.Empty, false, string.Empty));
        }
        else
        {
            ServicesMessage("error_buy");
            this.gold = ZPlayerPrefs.GetInt("gold");
            this.give_gold = 0;
        }
    }

    public void GoldData(string target = "")
    {
        // Resets GameManager's failed-attempt count on every call, before any branch.
        GameManager.Instance.numberFailedAttempts = 0;

        Debug.Log("SM GoldData");
        this.gold = -1;
        this.give_gold = -1;

        if (GameObject.Find("LevelWindow"))
        {
            GameObject.Find("LevelWindow").GetComponent<Level>().goldData = false;
        }
        else if (GameObject.Find("MapWindow"))
        {
            GameObject.Find("MapWindow").GetComponent<Map>().goldData = false;
        }
        else if (GameObject.Find("LocationsPanel"))
        {
            GameObject.Find("LocationsPanel").GetComponent<Locations>().goldData = false;
        }

        if (isConnected && IsConnection()) 
        {
            StartCoroutine(NA.GoldData(target, string.Empty, string.Empty, string.Empty)); 

            // For "buy_life" the client charges 9 gold against the saved balance and refills lives
            // at once, alongside the server request.
            if (target == "buy_life")
            {
                this.gold = ZPlayerPrefs.GetInt("gold") - 9;
                this.life = 5;
                this.life_timer = 0;

                ZPlayerPrefs.SetInt("life", this.life);
                ZPlayerPrefs.SetInt("life_time", this.life_time);
            }
            
        }
        else if (isConnected && !IsConnection()) 
        {
            // Offline paths fire GoldData_done immediately and start GoldDataLocal with an empty
            // target, which restores gold from the saved value; training requests show the
            // gold-earning error and all others show the shop error.
            EventManager.TriggerEvent("GoldData_done");
            isConnected = false;
            StartCoroutine(GoldDataLocal(string.Empty));
            if (target == "give_gold_training")
            {
                ServicesMessage("error_give");
            }
            else
            {
                ServicesMessage("error_buy");
            }
        }
        else if (!isConnected && IsConnection()) 
        { 
            // The target travels as the second Login argument, so the gold request runs after
            // login.
            StartCoroutine(NA.Login(0, target, string.Empty, string.Empty, false, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, string.Empty));
            if (target == "buy_life")
            {
                this.gold = ZPlayerPrefs.GetInt("gold") - 9;
                this.life = 5;
                this.life_timer = 0;

                ZPlayerPrefs.SetInt("life", this.life);
                ZPlayerPrefs.SetInt("life_time", this.life_time);
            }
        }
        else 
        {
            EventManager.TriggerEvent("GoldData_done");
            StartCoroutine(GoldDataLocal(string.Empty));
            if (target == "give_gold_training")
            {
                ServicesMessage("error_give");
            }
            else
            {
                ServicesMessage("error_buy");
            }
        }
    }

    /// <summary>
    /// After 0.2 seconds, settles gold locally and saves it. "buy_life" subtracts 9 and refills
    /// lives, "give_gold_training" adds 30 and sets give_gold to 1, and any other target restores
    /// the saved value; for example, 100 saved gold with "give_gold_training" becomes 130.
    /// </summary>
    private IEnumerator GoldDataLocal(string target)
    {
        Debug.Log("SM GoldDataLocal");
        yield return new WaitForSeconds(0.2f);
        this.give_gold = 0;
        if (target == "buy_life")
        {
            this.gold = ZPlayerPrefs.GetInt("gold") - 9;
            this.life = 5;
            this.life_timer = 0;

            ZPlayerPrefs.SetInt("life", this.life);
            ZPlayerPrefs.SetInt("life_time", this.life_time);
        }
        else if (target == "give_gold_training")
        {
            this.gold = ZPlayerPrefs.GetInt("gold") + 30;
            this.give_gold = 1;
        }
        else
        {
            this.gold = ZPlayerPrefs.GetInt("gold");
        }
        ZPlayerPrefs.SetInt("gold", this.gold);
    }

    public void GiveData(string target = "")
    {
        // The pending target is passed as the tenth Login argument; every failure path fires
        // GiveData_error and shows the shop error.
        Debug.Log("SM GiveData");
        if (isConnected && IsConnection()) { StartCoroutine(NA.GiveData(target)); }
        else if (isConnected && !IsConnection()) { isConnected = false; EventManager.TriggerEvent("GiveData_error"); ServicesMessage("error_buy"); }
        else if (!isConnected && IsConnection()) { StartCoroutine(NA.Login(0, string.Empty, string.Empty, string.Empty, false, string.Empty, string.Empty, string.Empty, string.Empty, target, false, string.Empty)); }
        else { EventManager.TriggerEvent("GiveData_error"); ServicesMessage("error_buy"); }
    }

    public void UseData(string targets = "")
    {
        // Same pattern as GiveData, except the targets go in the ninth Login argument and failures
        // fire UseData_error.
        Debug.Log("SM UseData");
        if (isConnected && IsConnection()) { StartCoroutine(NA.UseData(targets)); }
        else if (isConnected && !IsConnection()) { isConnected = false; EventManager.TriggerEvent("UseData_error"); ServicesMessage("error_buy"); }
        else if (!isConnected && IsConnection()) { StartCoroutine(NA.Login(0, string.Empty, string.Empty, string.Empty, false, string.Empty, string.Empty, string.Empty, targets, string.Empty, false, string.Empty)); }
        else { EventManager.TriggerEvent("UseData_error"); ServicesMessage("error_buy"); }
    }

    public void WheelData(string target = "")
    {
        // Marks gold as pending and clears the screen's goldData flag, then spins online or logs
        // in with the target as the twelfth Login argument; failures show the internet error
        // instead of the shop error.
        Debug.Log("SM WheelData");
        this.gold = -1;
        this.give_gold = -1;

        if (GameObject.Find("LevelWindow"))
        {
            GameObject.Find("LevelWindow").GetComponent<Level>().goldData = false;
        }
        else if (GameObject.Find("MapWindow"))
        {
            GameObject.Find("MapWindow").GetComponent<Map>().goldData = false;
        }
        else if (GameObject.Find("LocationsPanel"))
        {
            GameObject.Find("LocationsPanel").GetComponent<Locations>().goldData = false;
        }

        if (isConnected && IsConnection()) 
        { 
            StartCoroutine(NA.WheelData(target)); 
        }
        else if (isConnected && !IsConnection()) 
        { 
            isConnected = false; 
            EventManager.TriggerEvent("WheelData_error"); 
            ServicesMessage("error_intenet"); 
        }
        else if (!isConnected && IsConnection()) 
        { 
            StartCoroutine(NA.Login(0, string.Empty, string.Empty, string.Empty, false, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, target)); 
        }
        else { EventManager.TriggerEvent("WheelData_error"); ServicesMessage("error_intenet"); }
    }

    public void LeaderboardData()
    {
        Debug.Log("SM LeaderboardData");
        // The true fifth Login argument asks for leaderboard data after login.
        if (isConnected && IsConnection()) { StartCoroutine(NA.LeaderbordData()); }
        else if (isConnected && !IsConnection()) { isConnected = false; }
        else if (!isConnected && IsConnection()) { StartCoroutine(NA.Login(0, string.Empty, string.Empty, string.Empty, true, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, string.Empty)); }
    }

    public void SaveTutorial(int level=0)
    {
        // Like the other Save methods below, this updates the field and its ZPlayerPrefs key
        // together, so the value is reloaded on the next launch.
        Debug.Log("SM SaveTutorial");
        this.tutorialLevel = level;
        ZPlayerPrefs.SetInt("tutorialLevel", this.tutorialLevel);
    }

    public void SaveMusicOn(float volume=0)
    {
        this.musicOn = volume;
        ZPlayerPrefs.SetFloat("musicOn", this.musicOn);
    }

    public void SaveSoundOn(float volume=0)
    {
        this.soundOn = volume;
        ZPlayerPrefs.SetFloat("soundOn", this.soundOn);
    }

    /// <summary>
    /// Changes only the "language" key; the "lang" key read by LoginApi stays unchanged.
    /// </summary>
    public void SaveLanguage(string lang="Russian")
    {
        this.language = lang;
        ZPlayerPrefs.SetString("language", this.language);
    }

    public void SaveLocation(int num_location)
    {
        this.location = num_location;
        ZPlayerPrefs.SetInt("location", num_location);
    }

    public void SaveNextLevel(int next)
    {
        this.next_level = next;
        ZPlayerPrefs.SetInt("next_level", next);
    }

    public void SaveCounterRewardedVideo(int counter)
    {
        this.counter_rewarded_video = counter;
        ZPlayerPrefs.SetInt("counter_rewarded_video", counter);
    }

    public void SaveLifeRewardedVideo(int life_video)
    {
        this.life_rewarded_video = life_video;
        ZPlayerPrefs.SetInt("life_rewarded_video", life_video);
    }

    public void SaveCounterDayBonus(int counter)
    {
        this.counter_day_bonus = counter;
        ZPlayerPrefs.SetInt("counter_day_bonus", counter);
    }

    /// <summary>
    /// Counters saved through these methods are the ones RestartDate zeroes on a new day.
    /// </summary>
    public void SaveCounterSpinWheel(int counter)
    {
        this.counter_spin_wheel = counter;
        ZPlayerPrefs.SetInt("counter_spin_wheel", counter);
    }

    /// <summary>
    /// magic must be 0 to 3, the length of first_magic; any other index throws before anything is
    /// saved.
    /// </summary>
    public void SaveFirstMagic(int magic, int complete)
    {
        this.first_magic[magic] = complete;
        ZPlayerPrefs.SetInt("FirstMagic" + magic, complete);
    }

    /// <summary>
    /// Unlike the rewarded-video and spin counters, counter_action is not reset by RestartDate.
    /// </summary>
    public void SaveCounterAction(int counter)
    {
        this.counter_action = counter;
        ZPlayerPrefs.SetInt("counter_action", counter);
    }

    /// <summary>
    /// Compares today's short date string with start_date. On a new day it zeroes four daily
    /// counters and stores the new date. The strings depend on the current culture, so a culture
    /// change also counts as a new day.
    /// </summary>
    public void RestartDate()
    {
        string today = System.DateTime.Today.ToShortDateString();

        if (today != this.start_date)
        {
            this.SaveCounterRewardedVideo(0);
            this.SaveLifeRewardedVideo(0);
            this.SaveCounterDayBonus(0);
            this.SaveCounterSpinWheel(0);

            this.start_date = today;

            ZPlayerPrefs.SetString("today", today);
        }
    }

    public void PostToWall(string text)
    {
        string url = GM.googleUrl;

        // Shares GM.googleUrl with GM.title and GM.imageUrl through the Facebook feed dialog;
        // without a network only the error window appears.
        if (IsConnection()) { FB.FeedShare(string.Empty, new Uri(url), GM.title, string.Empty, text, new Uri(GM.imageUrl)); }
        else { ServicesMessage("error_intenet"); }
    }

    public void InviteFriends()
    {
        string mess = Localization.Get("Invite_message");
        if (IsConnection())
        {
            // The app_non_users filter offers only friends who do not use the app; the result is
            // only logged.
            FB.AppRequest(mess, filters: new List<object>() { "app_non_users" }, callback: result => Debug.Log(result.RawResult));
        }
        else { ServicesMessage("error_intenet"); }
    }

    /// <summary>
    /// Starts a Facebook login with profile, email and friends permissions; it does nothing if
    /// already logged in, and AuthCallback handles the result.
    /// </summary>
    public void LoginFB()
    {
        if (IsConnection())
        {
            if (!FB.IsLoggedIn)
            {
                var perms = new List<string>() { "public_profile", "email", "user_friends" };
                FB.LogInWithReadPermissions(perms, AuthCallback);
            }
        }
        else { ServicesMessage("error_intenet"); }
    }

    /// <summary>
    /// On a successful login, swaps the buttons and fetches the profile, which ends in a server
    /// login through GetMyProfile.
    /// </summary>
    private void AuthCallback(ILoginResult result)
    {
        if (FB.IsLoggedIn)
        {
            loginButton.SetActive(false);
            logoutButton.SetActive(true);
            ConnectToFacebook();
        }
        else
        {
            Debug.Log("User cancelled login");
        }
    }

    /// <summary>
    /// Logs out of Facebook and restores the login button; without a network it only shows the
    /// error.
    /// </summary>
    public void LogoutFB()
    {
        if (IsConnection())
        {
            if (FB.IsLoggedIn)
            {
                FB.LogOut();
                loginButton.SetActive(true);
                logoutButton.SetActive(false);
            }
        }
        else { ServicesMessage("error_intenet"); }
    }

    public void SendMailToPrivibex()
    {
        // EscapeURL encodes spaces as "+", which mail clients show literally, so they are replaced
        // with "%20" in the subject.
        if (IsConnection()) { Application.OpenURL("mailto:" + GM.email + "?subject=" + WWW.EscapeURL(GM.title).Replace("+", "%20")); }
        else { ServicesMessage("error_intenet"); }
    }

    /// <summary>
    /// Returns true only for the eleven listed levels and false for every other number.
    /// </summary>
    public bool LevelTutorial(int level)
    {
        if (level == 1 || level == 2 || level == 6 || level == 7 || level == 8 || level == 12 || level == 15 || level == 21 || level == 26 || level == 34 || level == 39)
        {
            return true;
        }
        return false;
    }
}
