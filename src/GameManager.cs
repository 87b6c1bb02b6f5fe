using System;
using Assets.SimpleAndroidNotifications;
using UnityEngine;

/// <summary>
///     The game's manager on the object "GameManager" (beside Purchaser and AdManager): the settings
///     other scripts read, the opening of windows and the popup flags, the clock of the lives.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager Instance;

    // Which window is open over the game: a shop, a popup, a popup over a popup.
    public static bool is_shop;
    public static bool is_popup;
    public static bool is_second_popup;
    // An offer is waiting to be shown on the locations screen: the server's offer, once a launch.
    public static bool is_action;
    public static bool is_bonus_window;

    // Where the player is, for analytics: "Start menu", "Main menu" or "Game".
    [HideInInspector]
    public string source = "Start menu";
    // Lost attempts in a row on a level without stars; the assist uses them.
    [HideInInspector]
    public int numberFailedAttempts;
    // Levels in one location (one map).
    public int levelsInPack = 20;

    public string googleUrl;
    public string appStoreUrl;
    public string title;
    public string imageUrl;
    public string email;

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
        is_action = true;
    }

    // Going to the background with lives missing, the player is told when they are full again
    // (the id is kept for CancelLifeNotice); coming back cancels it.
    void OnApplicationFocus(bool focus)
    {
        AndroidNotificationSystem notices = GetComponent<AndroidNotificationSystem>();
        SocialManager sm = SocialManager.Instance;
        if (focus)
            notices.CancelLifeNotice();
        else if (sm.life >= 0 && sm.life < 5)
        {
            notices.LifeNotification(TimeSpan.FromSeconds(sm.life_time + (5 - sm.life) * 1800 - GetCurrentDate()), 1);
            ZPlayerPrefs.SetInt("lifeNoticeId_1", 1);
        }
    }

    /// <summary>
    ///     Opens a copy of the window under "UI Root". A shop marks is_shop; otherwise the window is
    ///     a popup, or a second popup when one is already open. The window's WindowAnimation clears
    ///     its mark when it closes.
    /// </summary>
    public GameObject AddWindow(GameObject window, bool shop)
    {
        GameObject wnd = Instantiate(window);
        wnd.transform.parent = GameObject.Find("UI Root").transform;
        wnd.transform.localScale = new Vector3(1, 1, 1);
        wnd.transform.localPosition = Vector3.zero;
        WindowAnimation animation = wnd.GetComponent<WindowAnimation>();
        animation.SetMark(shop ? WindowAnimation.Mark.Shop : WindowAnimation.Mark.Popup);
        wnd.SetActive(true);
        animation.OpenWindow();
        return wnd;
    }

    /// <summary>
    ///     Seconds since 1970 (UTC): the clock that lives regenerate on.
    /// </summary>
    public int GetCurrentDate()
    {
        return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    /// <summary>
    ///     The location of the first level without stars, kept in SocialManager.location.
    /// </summary>
    public int GetLocation()
    {
        int[] stars = SocialManager.Instance.stars;
        int level = 0;
        while (level < stars.Length - 1 && stars[level] > 0)
            level++;
        SocialManager.Instance.location = level / levelsInPack + 1;
        return SocialManager.Instance.location;
    }

    /// <summary>
    ///     The text of the notification that says the lives are full again.
    /// </summary>
    public string GetNotification()
    {
        return Localization.Get("LifeNotice");
    }
}
