/*
 * Drives the level map for one location, also called a page. On enable it closes any open level,
 * asks SocialManager for lives and offer timers, fills the score and gold labels, and loads the
 * page's background and animation. It then lays the level points out in a zigzag and, after a
 * short wait, marks stars, locks and breadcrumbs and scrolls to the next level. Update polls the
 * lifeData, goldData and actData flags: false means a reply is awaited, and the data is applied
 * once SocialManager's value is no longer -1. TimerLife and TimerAction tick about once a second,
 * restart themselves, and ask for fresh data at set counts.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class Map : MonoBehaviour
{
	public GameObject wndLocation;
	public GameObject wndMapContainer;
	public GameObject wndPreloader;
	public GameObject wndPreloaderUI;
	public GameObject wndLevel;
	public GameObject wndStartLevel;
	public GameObject wndGiveGold;
	public GameObject wndAction;
	public GameObject buttonSound;
	public GameObject buttonMusic;
	public GameObject buttonAction;
	public GameObject buttonAction2;
	/// <summary>
	/// One animation object per location; only the one at index currentPage - 1 is active while the
	/// map is shown.
	/// </summary>
	public GameObject[] animationMap;
	public GameObject animationWaterfall;
	/// <summary>
	/// Holds the level points; its parent is the part that scrolls, so UpdateStepsPosition moves
	/// the parent and OnDisable and ResizeContainer reset it.
	/// </summary>
	public Transform stepsContainer;
	public GameObject step;
	/// <summary>
	/// Points of the current page in level order, filled by InitSteps and read by
	/// UpdateStepsPosition to find scroll targets.
	/// </summary>
	GameObject[] steps;
	/// <summary>
	/// Count of levels before this page; a point's name is start_level plus its 1-based place on
	/// the page.
	/// </summary>
	int start_level;
    Level m_level;
    bool move;
    /// <summary>
    /// 1-based location number, taken from SocialManager.location in BuildMap and ClearMap.
    /// </summary>
    public int currentPage = 1;
    /// <summary>
    /// Set the first time Update sees a login while the map is loaded, so that refresh runs once;
    /// this class never resets it.
    /// </summary>
    bool isLoggedNA;
	[HideInInspector]
	public bool hoverNextButton;

    /// <summary>
    /// Seconds left on the life countdown shown in lifeTimerLabel.
    /// </summary>
    float secondsTimer;
    /// <summary>
    /// Enumerator made in InitMap that Update stops and starts again each time fresh life data is
    /// applied.
    /// </summary>
    IEnumerator coroutineTimer;

    UILabel lifeTimerLabel;
    UILabel lifeTimerFull;

    /// <summary>
    /// Set by InitMap; until then Update's login refresh and the focus refreshes do nothing.
    /// </summary>
    bool mapLoad;
    /// <summary>
    /// True while no life request is pending; set false right after each LifeData call so Update
    /// applies the reply.
    /// </summary>
    bool lifeData = true;
    
    /// <summary>
    /// Seconds left on the first offer; the second field holds the second offer's seconds.
    /// </summary>
    float actSecondsTimer;
    float actSecondsTimer2;
    IEnumerator actCoroutineTimer;
    bool actionLoad = true;
    /// <summary>
    /// Same role as lifeData for the offer timers requested through ActionTimer.
    /// </summary>
    bool actData = true;

    /// <summary>
    /// Ticks since the last periodic offer request; at 300 TimerAction asks again.
    /// </summary>
    float actSecondsTimerListener;

    DevtodevSolitaire analytics;

    /// <summary>
    /// Public so other code can set it false; Update then waits for gold to be other than -1 before
    /// refreshing the label.
    /// </summary>
    [HideInInspector]
    public bool goldData = true;


    /// <summary>
    /// Shorthand for the GameManager singleton, read here for levelsInPack and AddWindow.
    /// </summary>
    GameManager GM
    {
        get { return GameManager.Instance; }
    }
    
	/// <summary>
	/// Order matters: m_level must be set before InitMap may call ClearLevel on it. analytics is
	/// assigned after InitMap, but the point click handlers built there read the field only when
	/// clicked.
	/// </summary>
	void OnEnable ()
	{
        GameManager.Instance.source = "Main menu";
        EventManager.StartListening("StartLevelWindow(Clone)", BeginLevel);
        m_level = wndLevel.GetComponent<Level>();
        InitMap();
		analytics = GameObject.Find("[devtodev_initialize]").GetComponent<DevtodevSolitaire>();
    }

    /// <summary>
    /// Putting the scroll back to the origin and unsubscribing keeps a later OnEnable from stacking
    /// a second BeginLevel listener.
    /// </summary>
    void OnDisable()
    {
        stepsContainer.parent.localPosition = new Vector3(0f, 0f, 0f);
        EventManager.StopListening("StartLevelWindow(Clone)", BeginLevel);
    }

    /// <summary>
    /// Each request is paired with its flag set false, so Update knows to wait for and apply the
    /// reply. InitInterface and BuildMap run last, after the windows are reset.
    /// </summary>
    void InitMap()
    {
        wndPreloader.SetActive(false);
        wndPreloaderUI.SetActive(false);
       
        // The level window is still open when coming back from a level; it is cleared and hidden
        // so only the map shows.
        if((wndLevel.activeSelf))
        {
            m_level.ClearLevel(true);
            wndLevel.SetActive(false);
        }
        SocialManager.Instance.LifeData(0);
        wndMapContainer.SetActive(true);
        m_level = wndLevel.GetComponent<Level>();
        
        secondsTimer = 0f;
        // Only created here; Update starts it once the life reply arrives with a non-zero timer.
        coroutineTimer = TimerLife();
        lifeTimerLabel = GameObject.Find("MapLifeLabel").GetComponent<UILabel>();
        lifeTimerFull = GameObject.Find("MapLifeFull").GetComponent<UILabel>();
        lifeData = false;

        actSecondsTimer = 0f;
        actSecondsTimer2 = 0f;
        actSecondsTimerListener = 0f;
        actCoroutineTimer = TimerAction();
        SocialManager.Instance.ActionTimer();
        actData = false;

        mapLoad = true;


        InitInterface();
        BuildMap();
    }

    /// <summary>
    /// The texture is loaded from Resources at "map/map_" plus the page number, so page 2 uses
    /// "map/map_2". The points fade in from alpha 0 to 1 over 0.4 seconds. ResizeContainer must run
    /// before InitSteps, because InitSteps places the first point using the container height that
    /// ResizeContainer sets.
    /// </summary>
    void BuildMap()
    {
        currentPage = SocialManager.Instance.location;
        Music(currentPage);
        stepsContainer.gameObject.GetComponent<UIWidget>().alpha = 0f;
        stepsContainer.parent.gameObject.SetActive(true);
        TweenAlpha.Begin(stepsContainer.gameObject, 0.4f, 1f);
        Texture2D texture = Resources.Load("map/map_" + currentPage.ToString()) as Texture2D;
        GameObject.Find("MapBackground").GetComponent<SpriteRenderer>().sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        for (int i = 0; i < animationMap.Length; i++)
        {
            animationMap[i].SetActive(false);
        }
        // currentPage must lie between 1 and animationMap.Length, or this indexing throws.
        animationMap[currentPage - 1].SetActive(true);
        ResizeContainer();
		InitSteps();
        StartCoroutine(StatusSteps());
    }

    /// <summary>
    /// Location 1 gets the "waterfall" clip; every other location gets "lake".
    /// </summary>
    void Music(int location)
    {
        GameObject bgMusic = GameObject.Find("BackgroundMusic");
        if (location == 1)
            bgMusic.GetComponent<BackgroundMusic>().ChangeClip("waterfall");
        else
            bgMusic.GetComponent<BackgroundMusic>().ChangeClip("lake");
    }

    /// <summary>
    /// The wait also lets the points removed by InitSteps vanish, since Destroy takes effect only
    /// after the current frame, so the tag search finds just the new ones.
    /// </summary>
    IEnumerator StatusSteps()
    {
        yield return new WaitForSeconds(0.2f);
        bool moveNext = false;
		bool next_level = true;
        // The tag search keeps no order, so the points are taken in level order.
        GameObject[] steps = GameObject.FindGameObjectsWithTag("Step").OrderBy(s => Convert.ToInt32(s.name)).ToArray();
        
		foreach (GameObject gObj in steps)
		{
			int lvl = Convert.ToInt32(gObj.name);
            // Stars and the label are reset first, so only the branches below turn them back on.
            GameObject.Find("Star" + lvl.ToString() + "_1").GetComponent<UISprite>().spriteName = "star_1_disabled";
            GameObject.Find("Star" + lvl.ToString() + "_2").GetComponent<UISprite>().spriteName = "star_1_disabled";
            GameObject.Find("Star" + lvl.ToString() + "_3").GetComponent<UISprite>().spriteName = "star_1_disabled";
            UpdateLevelName(gObj, true);
            // A level with no stars is unplayed. The first unplayed level on the page becomes the
            // enabled "next" point; later unplayed ones are disabled (level 1 stays enabled), get
            // dimmed breadcrumbs and hide their number. For example, stars {3,1,0,0} give level 1
            // three lit stars, level 2 one, level 3 the next sprite, and level 4 locked.
            if (SocialManager.Instance.stars[lvl - 1] == 0)
			{
				if (lvl > 1)
				{
					gObj.GetComponent<UIButton>().isEnabled = false;
				}
				if (next_level)
				{
					next_level = false;
                    gObj.GetComponent<UIButton>().normalSprite = "btn_point_next";
                    gObj.GetComponent<UIButton>().isEnabled = true;
                    Breadcrumbs(lvl);
                }
                else
                {
                    Breadcrumbs(lvl, true);
                    UpdateLevelName(gObj, false);
                }
            }
            else
            {
				gObj.GetComponent<UIButton>().normalSprite = "btn_point_normal";
                gObj.GetComponent<UIButton>().isEnabled = true;
                
                // The nested checks light stars cumulatively: a value of 2 lights stars 1 and 2,
                // and any value of 3 or more lights all three.
                if (SocialManager.Instance.stars[lvl - 1] >= 1)
				{
                    GameObject.Find("Star" + lvl.ToString() + "_1").GetComponent<UISprite>().spriteName = "star_1_normal";
                    if (SocialManager.Instance.stars[lvl - 1] >= 2)
					{
                        GameObject.Find("Star" + lvl.ToString() + "_2").GetComponent<UISprite>().spriteName = "star_1_normal";
                        if (SocialManager.Instance.stars[lvl - 1] >= 3)
                            GameObject.Find("Star" + lvl.ToString() + "_3").GetComponent<UISprite>().spriteName = "star_1_normal";
					}
				}
                Breadcrumbs(lvl);
            }
			if (Convert.ToInt32(gObj.name) == (currentPage * GM.levelsInPack))
			{
                moveNext = gObj.GetComponent<UIButton>().isEnabled;
            }
        }
        UpdateStepsPosition();
    }

    /// <summary>
    /// Passing true to GetComponentsInChildren also finds inactive children, so a hidden label can
    /// be shown again.
    /// </summary>
    void UpdateLevelName(GameObject step_obj, bool name_state)
    {
        Transform[] childs = step_obj.transform.GetComponentsInChildren<Transform>(true);
        foreach (Transform child in childs)
        {
            if (child.gameObject.name == "Label")
                NGUITools.SetActive(child.gameObject, name_state);
        }
    }

    /// <summary>
    /// The score is the total of all stars against 3 per level; 17 stars over 10 levels reads
    /// "17/30". A gold value of -1 means not yet known, so the label is left as it is.
    /// </summary>
    void InitInterface()
    {
        int tmp_score = 0;
        for (int i = 0; i < SocialManager.Instance.stars.Length; i++)
        {
            tmp_score += SocialManager.Instance.stars[i];
        }
        GameObject.Find("MapScoreLabel").GetComponent<UILabel>().text = tmp_score.ToString() + "/" + (SocialManager.Instance.stars.Length*3).ToString();

        if (SocialManager.Instance.gold != -1)
            GameObject.Find("MapMoneyLabel").GetComponent<UILabel>().text = SocialManager.Instance.gold.ToString();

        buttonSound.GetComponent<AudioOnOff>().InitAudio();
        buttonMusic.GetComponent<AudioOnOff>().InitAudio();
    }

    /// <summary>
    /// The point is found by its name, the level number. Only children named "Breadcrumbs" plus
    /// that number change, for example "Breadcrumbs7" for level 7.
    /// </summary>
    void Breadcrumbs(int lvl, bool disabled = false)
    {
        Transform[] childs = GameObject.Find(lvl.ToString()).transform.GetComponentsInChildren<Transform>(true);

        foreach (Transform breadcrumb in childs.Where(breadcrumb => breadcrumb.gameObject.name == "Breadcrumbs" + lvl))
        {
            if (disabled)
                breadcrumb.GetComponent<UISprite>().spriteName = "breadcrumbs_disabled";
            else
                breadcrumb.GetComponent<UISprite>().spriteName = "breadcrumbs";
        }
    }

    void Update()
    {
        // Runs once per component after login, refreshing the labels and calling ClearProgress.
        if ((!isLoggedNA) && mapLoad && (NetworkApi.Instance.IsLoggedIn))
        {
            InitInterface();
            SocialManager.ClearProgress();
            isLoggedNA = true;
        }

        if (!lifeData)
        {
            // A life of -1 means the reply has not arrived, so the check repeats every frame until
            // it does.
            int life = SocialManager.Instance.life;
            int life_timer = SocialManager.Instance.life_timer;
            if (life != -1)
            {
                if (wndMapContainer.activeSelf)
                    GameObject.Find("MapBottle").GetComponent<UISprite>().spriteName = "bottle_" + life.ToString();
                StopCoroutine(coroutineTimer);
                // A zero timer means lives are full: the countdown hides, the "full" label shows
                // and the life button is disabled. Otherwise the countdown starts from the given
                // seconds, so 754 shows "12:34".
                if (life_timer == 0)
                {
                    lifeTimerLabel.alpha = 0f;
                    if (wndMapContainer.activeSelf)
                        lifeTimerFull.alpha = 1f;
                    if (wndMapContainer.activeSelf)
                    {
                        UIButton buttonLife = GameObject.Find("LifeButton").GetComponent<UIButton>();
                        buttonLife.normalSprite = "btn_1_disabled";
                        buttonLife.isEnabled = false;
                    }
                    secondsTimer = 0f;
                }
                else
                {
                    lifeTimerFull.alpha = 0f;
                    if (wndMapContainer.activeSelf)
                    {
                        UIButton buttonLife = GameObject.Find("LifeButton").GetComponent<UIButton>();
                        buttonLife.normalSprite = "btn_1_normal";
                        buttonLife.isEnabled = true;
                    }
                    lifeTimerLabel.alpha = 1f;
                    secondsTimer = life_timer;
                    lifeTimerLabel.text = string.Format("{0:00}:{1:00}", (int)secondsTimer / 60, (int)secondsTimer % 60);
                    StartCoroutine(coroutineTimer);
                }
                lifeData = true;
            }
        }
        if (!goldData)
        {
            int gold = SocialManager.Instance.gold;
            if (gold != -1)
            {
                GameObject.Find("MapMoneyLabel").GetComponent<UILabel>().text = SocialManager.Instance.gold.ToString();
                goldData = true;
                // When gold arrives, lives are also asked for again if the map is loaded and no
                // life request is pending.
                if ((mapLoad) && lifeData)
                {
                    SocialManager.Instance.LifeData(0);
                    lifeData = false;
                }
                // A give_gold value of 1 opens the gold gift window.
                if (SocialManager.Instance.give_gold == 1) {
                    GameManager.Instance.AddWindow(wndGiveGold, false);
                }
            }
        }

        if (!actData)
        {
            int sec = SocialManager.Instance.action_timer;
            int sec2 = SocialManager.Instance.action_timer2;
            if (sec != -1)
            {
                StopCoroutine(actCoroutineTimer);
                // An action_timer of 0 means the first offer has ended, so its code is cleared. A
                // remaining second offer keeps the countdown running with actSecondsTimer = 1,
                // from the second offer's time.
                if (sec == 0)
                {
                    SocialManager.Instance.ActionData["0"].Code = "0";
                    if (sec2 > 0)
                    {
                        actSecondsTimer = 1f;
                        actSecondsTimer2 = sec2;
                    }
                    else
                        actSecondsTimer = 0f;
                    if (sec2 == 0)
                    {
                        SocialManager.Instance.ActionData["1"].Code = "0";
                        actSecondsTimer2 = 0f;
                    }
                }
                else
                {
                    actSecondsTimer = sec;
                    // Seconds become h:mm:ss; 3725 gives 1 hour, 2 minutes and 5 seconds, shown as
                    // "1:02:05".
                    int hours = ((int)actSecondsTimer) / 3600;
                    int minutes = (((int)actSecondsTimer) - hours * 3600) / 60;
                    int seconds = ((int)actSecondsTimer) % 60;
                    GameObject tmp_timer1 = GameObject.Find("ActionTimerStartWnd");
                    if (tmp_timer1)
                        tmp_timer1.GetComponent<UILabel>().text = String.Format("{0:0}:{1:00}:{2:00}", hours, minutes, seconds);
                    if (sec2 == 0)
                    {
                        SocialManager.Instance.ActionData["1"].Code = "0";
                        actSecondsTimer2 = 0f;
                    }
                    else
                    {
                        actSecondsTimer2 = sec2;
                        hours = ((int)actSecondsTimer2) / 3600;
                        minutes = (((int)actSecondsTimer2) - hours * 3600) / 60;
                        seconds = ((int)actSecondsTimer2) % 60;
                        // Both offers write to the same "ActionTimerStartWnd" label, so when a
                        // second offer runs, its time is the one left showing.
                        GameObject tmp_timer2 = GameObject.Find("ActionTimerStartWnd");
                        if (tmp_timer2)
                            tmp_timer2.GetComponent<UILabel>().text = String.Format("{0:0}:{1:00}:{2:00}", hours, minutes, seconds);
                    }


                }
                // An open offer window is compared field by field, including the twelve Koefs
                // entries, with both stored offers. It is destroyed only when it matches neither,
                // which includes when a code was just set to "0" above.
                GameObject tmp_windowAct = GameObject.Find(wndAction.name + "(Clone)");
                if (tmp_windowAct)
                {
                    ActionActivate offer = tmp_windowAct.GetComponent<ActionActivate>();

                    if ((offer.code != SocialManager.Instance.ActionData["0"].Code ||
                            offer.message != SocialManager.Instance.ActionData["0"].Message ||
                            offer.image != SocialManager.Instance.ActionData["0"].Image ||
                            offer.koef != SocialManager.Instance.ActionData["0"].Koef ||
                            offer.koefs[0] != SocialManager.Instance.ActionData["0"].Koefs[0] ||
                            offer.koefs[1] != SocialManager.Instance.ActionData["0"].Koefs[1] ||
                            offer.koefs[2] != SocialManager.Instance.ActionData["0"].Koefs[2] ||
                            offer.koefs[3] != SocialManager.Instance.ActionData["0"].Koefs[3] ||
                            offer.koefs[4] != SocialManager.Instance.ActionData["0"].Koefs[4] ||
                            offer.koefs[5] != SocialManager.Instance.ActionData["0"].Koefs[5] ||
                            offer.koefs[6] != SocialManager.Instance.ActionData["0"].Koefs[6] ||
                            offer.koefs[7] != SocialManager.Instance.ActionData["0"].Koefs[7] ||
                            offer.koefs[8] != SocialManager.Instance.ActionData["0"].Koefs[8] ||
                            offer.koefs[9] != SocialManager.Instance.ActionData["0"].Koefs[9] ||
                            offer.koefs[10] != SocialManager.Instance.ActionData["0"].Koefs[10] ||
                            offer.koefs[11] != SocialManager.Instance.ActionData["0"].Koefs[11]
                        ))
                    {
                        if ((offer.code != SocialManager.Instance.ActionData["1"].Code ||
                        offer.message != SocialManager.Instance.ActionData["1"].Message ||
                        offer.image != SocialManager.Instance.ActionData["1"].Image ||
                        offer.koef != SocialManager.Instance.ActionData["1"].Koef ||
                        offer.koefs[0] != SocialManager.Instance.ActionData["1"].Koefs[0] ||
                        offer.koefs[1] != SocialManager.Instance.ActionData["1"].Koefs[1] ||
                        offer.koefs[2] != SocialManager.Instance.ActionData["1"].Koefs[2] ||
                        offer.koefs[3] != SocialManager.Instance.ActionData["1"].Koefs[3] ||
                        offer.koefs[4] != SocialManager.Instance.ActionData["1"].Koefs[4] ||
                        offer.koefs[5] != SocialManager.Instance.ActionData["1"].Koefs[5] ||
                        offer.koefs[6] != SocialManager.Instance.ActionData["1"].Koefs[6] ||
                        offer.koefs[7] != SocialManager.Instance.ActionData["1"].Koefs[7] ||
                        offer.koefs[8] != SocialManager.Instance.ActionData["1"].Koefs[8] ||
                        offer.koefs[9] != SocialManager.Instance.ActionData["1"].Koefs[9] ||
                        offer.koefs[10] != SocialManager.Instance.ActionData["1"].Koefs[10] ||
                        offer.koefs[11] != SocialManager.Instance.ActionData["1"].Koefs[11]
                    ))
                        Destroy(GameObject.Find(wndAction.name + "(Clone)"));
                    }
                }
                // The countdown restarts from the new values, and the flag marks the reply as
                // handled so new requests may be sent.
                StartCoroutine(actCoroutineTimer);
                actData = true;
            }
		}

		// Escape closes the map only when no popup or shop is open.
		if ((Input.GetKeyDown(KeyCode.Escape)) && (!GameManager.is_popup) && (!GameManager.is_shop))
			this.ExitWindow();
    }

    /// <summary>
    /// Each tick waits 0.97 seconds and starts a fresh copy of itself rather than looping. At every
    /// multiple of 30 seconds except 600, with no request pending, it asks for lives again; from 61
    /// the next tick shows "01:00" and sends a request. At zero it keeps ticking without changes.
    /// </summary>
    IEnumerator TimerLife()
    {
        yield return new WaitForSeconds(0.97f);
        if (secondsTimer > 0f)
        {
            secondsTimer -= 1f;
            lifeTimerLabel.text = string.Format("{0:00}:{1:00}", (int)secondsTimer / 60, (int)secondsTimer % 60);
            if (((int)secondsTimer % 30 == 0) && ((int)secondsTimer != 600) &&  (lifeData))
            {
                SocialManager.Instance.LifeData(0);
                lifeData = false;
            }
        }
        StartCoroutine(TimerLife());
    }

    /// <summary>
    /// A tick that sends the 300-tick request does not count down. The second offer counts down
    /// only while the first is above zero. When Update holds the first at 1, the tick lowers it to
    /// 0, which passes the whole-minute check and asks for fresh timers.
    /// </summary>
    IEnumerator TimerAction()
    {
        yield return new WaitForSeconds(0.97f);
        actSecondsTimerListener += 1f;
        if ((actSecondsTimerListener >= 300f) && (actData))
        {
            SocialManager.Instance.ActionTimer();
            actData = false;
            actSecondsTimerListener = 0f;
        }
        else if (actSecondsTimer > 0f)
        {
            actSecondsTimer -= 1f;
            int hours = ((int)actSecondsTimer) / 3600;
            int minutes = (((int)actSecondsTimer) - hours * 3600) / 60;
            int seconds = ((int)actSecondsTimer) % 60;
            GameObject tmp_timer = GameObject.Find("ActionTimerStartWnd");
            if (tmp_timer)
                tmp_timer.GetComponent<UILabel>().text = String.Format("{0:0}:{1:00}:{2:00}", hours, minutes, seconds);
            if (actSecondsTimer2 > 0f)
            {
                actSecondsTimer2 -= 1f;
                hours = ((int)actSecondsTimer2) / 3600;
                minutes = (((int)actSecondsTimer2) - hours * 3600) / 60;
                seconds = ((int)actSecondsTimer2) % 60;
                GameObject tmp_timer2 = GameObject.Find("ActionTimerStartWnd");
                if (tmp_timer2)
                    tmp_timer2.GetComponent<UILabel>().text = String.Format("{0:0}:{1:00}:{2:00}", hours, minutes, seconds);
                // The second offer reaching zero asks for new timers at once, if no request is
                // pending.
                if ((actSecondsTimer2 == 0f) && (actData))
                {
                    SocialManager.Instance.ActionTimer();
                    actData = false;
                }
            }
            // Each whole minute of the first offer, including zero, triggers a fresh request so
            // the countdown stays in step with the stored times.
            if (((int)actSecondsTimer % 60 == 0) && (actData))
            {
                SocialManager.Instance.ActionTimer();
                actData = false;
            }
        }
        StartCoroutine(TimerAction());
    }

	/// <summary>
	/// On regaining focus after the map has loaded, lives and offer timers are requested again,
	/// each only if its last reply has been handled.
	/// </summary>
	void OnApplicationFocus (bool focusStatus) {
        if ((focusStatus) && (mapLoad) && (lifeData))
        {
            SocialManager.Instance.LifeData(0);
            lifeData = false;
        }
        if ((focusStatus) && (mapLoad) && (actData))
        {
            SocialManager.Instance.ActionTimer();
            actData = false;
        }
    }

    /// <summary>
    /// Callable from outside; it does nothing while an offer request is pending.
    /// </summary>
    public void ActionRefresh()
    {
        if (actData)
        {
            {
                SocialManager.Instance.ActionTimer();
                actData = false;
            }
        }
    }

    /// <summary>
    /// currentPage is read again before indexing animationMap, so the animation hidden belongs to
    /// the current location. The leaderboard is marked open, moved to y -1436, and its pointer set
    /// to "arrow_up".
    /// </summary>
    public void ClearMap()
    {
		currentPage = SocialManager.Instance.location;
        lifeTimerFull.alpha = 0f;
        lifeTimerLabel.alpha = 0f;
        lifeTimerLabel.text = String.Empty;
        UIButton buttonLife = GameObject.Find("LifeButton").GetComponent<UIButton>();
        buttonLife.normalSprite = "btn_1_normal";
        buttonLife.isEnabled = true;
        GameObject leaderboardButton = GameObject.Find("LeaderboardButtonMap");
        leaderboardButton.GetComponent<Leaderboard>().open = true;
        leaderboardButton.transform.parent.transform.localPosition = new Vector3(0f, -1436f, 0f);
        GameObject.Find("LeaderboardPointer").GetComponent<UISprite>().spriteName = "arrow_up";
        animationMap[currentPage - 1].SetActive(false);
        wndMapContainer.SetActive(false);
    }

    public Level GetLevel()
    {
        return m_level;
    }

    /// <summary>
    /// magic_lot and is_magic are paired by index: lots {a,b,c} with flags {true,false,true} send
    /// "a,c". Nothing is sent when no card is on, and the level window opens either way.
    /// </summary>
    public void BeginLevel()
    {
        // The magic cards switched on in the start-level window are used up as the level starts.
        string[] used = SocialManager.Instance.magic_lot.Where((lot, i) => SocialManager.Instance.is_magic[i]).ToArray();
        if (used.Length > 0)
            SocialManager.Instance.UseData(string.Join(",", used));
        wndLevel.SetActive(true);
    }

    /// <summary>
    /// The background sprite is dropped before the map deactivates itself, which also runs
    /// OnDisable.
    /// </summary>
    public void ExitMap ()
    {
        GameObject.Find("MapBackground").GetComponent<SpriteRenderer>().sprite = null;
        ClearMap();
		gameObject.SetActive(false);
	}

	/// <summary>
	/// A leaderboard whose open flag is false is moved with MoveLeaderboard(0f) before the map
	/// clears and hides and the location window shows.
	/// </summary>
	public void ExitWindow ()
	{
		GameObject leaderboardButton = GameObject.Find("LeaderboardButtonMap");
		if (leaderboardButton && !leaderboardButton.GetComponent<Leaderboard> ().open)
			leaderboardButton.GetComponent<Leaderboard> ().MoveLeaderboard (0f);
		gameObject.GetComponent<Map> ().ClearMap ();
		gameObject.SetActive (false);
		wndLocation.SetActive (true);
	}

	public void InviteFriends()
	{
		SocialManager.Instance.InviteFriends();
		analytics.FriendsInvitation ();
    }

	/********** DEVELOPER MODE **********/

	public void _DEVELOPER_OpenLevelAll ()
	{
		GameObject[] steps = GameObject.FindGameObjectsWithTag("Step");

		foreach (GameObject step in steps)
		{
			int lvl = Convert.ToInt32(step.name);
            if (lvl >= m_level.Levels.Length)
            {
                step.GetComponent<UIButton>().isEnabled = false;
            }
            else if (lvl > 1)
            {
                step.GetComponent<UIButton>().isEnabled = true;
                
                UpdateLevelName(step, true);

                Transform[] childs = GameObject.Find(lvl.ToString()).transform.GetComponentsInChildren<Transform>(true);

                foreach (Transform breadcrumb in childs.Where(breadcrumb => breadcrumb.gameObject.name == "Breadcrumbs" + lvl))
                {
                    breadcrumb.GetComponent<UISprite>().spriteName = "breadcrumbs";
                }
            }
            if (Convert.ToInt32(step.name) == m_level.Levels.Length - 1)
            {
                step.GetComponent<UIButton>().normalSprite = "point_button_next";
            }
        }
	}

    /// <summary>
    /// Walks the same zigzag as InitSteps without placing points, to find the drop from the first
    /// point. In each run of five, places 1 to 3 move 270 sideways while going down and up 150 in
    /// turn, and places 4 and 5 drop 350. The side flips each run, so five levels drop 850 in all.
    /// The total includes the move after the last point.
    /// </summary>
    void ResizeContainer()
    {
        Vector2 offset;
        float new_x = -1f;
        float new_y = 1f;
        Vector2 point_pos = new Vector2 (0, 0);
        
        for (int i = 1; i <= GM.levelsInPack; i++)
        {
			if ((i % 5 == 4) || (i % 5 == 0))
				offset = new Vector2 (0, -350f);
			else
			{
				if (i % 5 == 1)
				{
					new_x = new_x * -1;
					if (i % 2 == 0)
						new_y = -1;
					else
						new_y = 1;
				}
				offset = new Vector2 (270f * new_x, 150f * Mathf.Pow(-1f, i) * new_y);
			}
			point_pos += offset;
		}
		// With 10 levels per page the walk ends at y -1700, giving a height of 1700 + 163 = 1863.
		stepsContainer.gameObject.GetComponent<UIWidget>().height = (int)point_pos.y*(-1) + 163;
        stepsContainer.parent.localPosition = new Vector3(0f, 0f, 0f);
    }

    void InitSteps()
    {
        Vector2 offset;
        float new_x = -1f;
        float new_y = 1f;
        // The first point starts at x -385, 163 below half the height; a height of 1863 gives y
        // 931 - 163 = 768.
        Vector2 point_pos = new Vector2(-385, stepsContainer.gameObject.GetComponent<UIWidget>().height / 2 - 163);
        start_level = (currentPage - 1) * GM.levelsInPack;
        // Points from an earlier page are removed before new ones are made.
        foreach (Transform child in stepsContainer)
        {
            Destroy(child.gameObject);
        }
        stepsContainer.localPosition = new Vector3(0f, 0f, 0f);
        steps = new GameObject[GM.levelsInPack];

        for (int i = 1; i <= GM.levelsInPack; i++)
        {
            GameObject st = Instantiate(step);
            st.transform.SetParent(stepsContainer);
            // Names are level numbers across all locations. The star children get matching names
            // such as "Star12_1", which StatusSteps looks up.
            st.name = (start_level + i).ToString();
            Transform[] childs = st.transform.GetComponentsInChildren<Transform>(true);
            foreach (Transform child in childs)
            {
                switch (child.gameObject.name)
                {
                    case "Label":
                        child.gameObject.GetComponentInChildren<UILabel>().text = st.name;
                        break;
                    case "Star_1":
                        child.gameObject.name = "Star" + st.name + "_1";
                        break;
                    case "Star_2":
                        child.gameObject.name = "Star" + st.name + "_2";
                        break;
                    case "Star_3":
                        child.gameObject.name = "Star" + st.name + "_3";
                        break;
                }
            }
            st.transform.localPosition = point_pos;
            st.transform.localScale = new Vector3(1f, 1f, 1f);
            // Choosing a point picks its level and opens the start-level window, whose play
            // button raises "StartLevelWindow(Clone)" (BeginLevel).
            int level = start_level + i;
            // level is declared inside the loop, so each handler keeps its own number and does not
            // share the loop counter.
            EventDelegate.Add(st.GetComponent<UIButton>().onClick, delegate { m_level.CurrentLevel = level; analytics.LevelSelection(level); GM.AddWindow(wndStartLevel, false); });

            // Same steps as ResizeContainer; from (-385, 768) the next points sit at (-115, 618),
            // (155, 768), (425, 618), (425, 268) and (425, -82).
            if ((i % 5 == 4) || (i % 5 == 0))
            {
                offset = new Vector2(0, -350f);
            }
            else
            {
                if (i % 5 == 1)
                {
                    new_x = new_x * -1;
                    if (i % 2 == 0)
                        new_y = -1;
                    else
                        new_y = 1;
                }
                offset = new Vector2(270f * new_x, 150f * Mathf.Pow(-1f, i) * new_y);
            }

            point_pos += offset;
            steps[i-1] = st;
        }
    }

    void UpdateStepsPosition()
    {
        float pos = 0f;
        int next_step = 0;
        bool next_saved = false;
        // The first level, across all locations, with no stars is saved as next_level (1-based).
        // If every level has stars, nothing is saved and the earlier value stays.
        for (int i = 0; i < SocialManager.Instance.stars.Length; i++)
        {
            if (!next_saved & SocialManager.Instance.stars[i] == 0)
            {
                SocialManager.Instance.SaveNextLevel(i+1);
                next_saved = true;
            }
        }
		// next_step is the next level's 1-based place on this page. With 30 levels per page on
		// page 2, next_level 45 gives place 15, which is centred. Next levels 35 or 52 fall in the
		// edge bands and use the clamped positions.
		next_step = SocialManager.Instance.next_level - start_level;
		// Near the first or last 10 levels of the location, the scroll is clamped to 600 beyond
		// the top or bottom point. Otherwise it centres on the next level's point, steps[next_step - 1].
		if (SocialManager.Instance.next_level < start_level + 10)
		{
			pos = steps[0].transform.localPosition.y - 600f;
		}
		else if (SocialManager.Instance.next_level > start_level + GM.levelsInPack - 10)
		{
			pos = steps[GM.levelsInPack - 1].transform.localPosition.y + 600f;
		}
		else 
			pos = steps[next_step - 1].transform.localPosition.y;
		// The parent moves by -pos, which brings the chosen y to the parent's origin.
		stepsContainer.parent.localPosition = new Vector3(0f, -pos, 0f);
    }
}
