/*
 * Reports gameplay, store, video and level-progress events to DevToDev Analytics and keeps
 * per-level counters of spent and earned resources. Awake publishes the component through the
 * static Instance, and Start initializes Analytics. The public counters, which AddVideoGold and
 * outside code can raise, are sent by EndLevel in the progression event and zeroed by ResetParams.
 * Many events tag a level: the current Level on the LevelWindow object when GameManager's source
 * is "Game", otherwise the result of GetMaxLevel, which scans SocialManager's star list.
 */
using UnityEngine;
using DevToDev;
using System.Collections.Generic;

public class DevtodevSolitaire : MonoBehaviour {
    
    /// <summary>
    /// Set in Awake with no check for an existing instance, so Instance returns the last component
    /// to wake and is null before any has.
    /// </summary>
    private static DevtodevSolitaire _instance;
    
    public static DevtodevSolitaire Instance {
        
        get {
            return _instance;
        }
    }
    
    // Data Gold SPENT
    [HideInInspector]
    public int
        start_level_gold;
    [HideInInspector]
    public int
        spent_gold;
    [HideInInspector]
    public int
        additional_cards_5;
    [HideInInspector]
    public int
        joker;
    [HideInInspector]
    public int
        ropes_remover;
    [HideInInspector]
    public int
        key;
    [HideInInspector]
    public int
        vine_remover;
    [HideInInspector]
    public int
        branch_remover;
    [HideInInspector]
    public int
        chain_remover;
    [HideInInspector]
    public int
        aside;
    [HideInInspector]
    public int
        next_card;
    [HideInInspector]
    public int
        faceup;
    [HideInInspector]
    public int
        obstacles_remover;
    [HideInInspector]
    public int
        earned_gold;
    [HideInInspector]
    public int
        stars;
    /// <summary>
    /// Gold from rewarded videos watched during a level; EndLevel adds it to spent_gold in the
    /// spent Gold entry rather than to earned Gold.
    /// </summary>
    [HideInInspector]
    public int
        video_gold;
    
    // sale variables
    [HideInInspector]
    public string
        goodsSale = string.Empty;
    [HideInInspector]
    public string
        priceSale = string.Empty;
    /// <summary>
    /// Read by Purchase for special-offer purchases and by SpecialOfferBuy; ResetParams clears
    /// neither this nor goodsSale and priceSale.
    /// </summary>
    [HideInInspector]
    public string
        reasonBuyingSale = string.Empty;
    
    private void Awake ()
    {
        
        _instance = this;
    }

    private void Start () {

        Analytics.Initialize ("YOUR_DEVTODEV_APP_ID", "YOUR_DEVTODEV_SECRET_KEY");
        
    }
    
    /* App launch */
    public void AppLaunch ()
    {
        
        CustomEventParams tempParams = new CustomEventParams ();
        tempParams.AddParam ("launch", "true");
        Analytics.CustomEvent ("App launch", tempParams);
    }

    /* Game started */
    public void GameStarted ()
    {
        
        CustomEventParams tempParams = new CustomEventParams ();
        tempParams.AddParam ("start", "true");
        Analytics.CustomEvent ("Game started", tempParams);
    }
    
    /* Levels block selection */
    public void LevelsBlockSelection (string num_block)
    {
        CustomEventParams tempParams = new CustomEventParams ();
        tempParams.AddParam ("block", num_block);
        Analytics.CustomEvent ("Levels block selection", tempParams);
    }
    
    /* Levels selection */
    public void LevelSelection (int num_level)
    {
        CustomEventParams tempParams = new CustomEventParams ();
        tempParams.AddParam ("level", num_level);
        Analytics.CustomEvent ("Levels selection", tempParams);
    }
    
    public void AdsTap ()
    {
        
        CustomEventParams tempParams = new CustomEventParams ();
        tempParams.AddParam ("tap", "true");
        Analytics.CustomEvent ("Ads tap", tempParams);
    }
    
    /* Start Level */
    public void StartLevel (int level)
    {
        
        LocationEventParams tempParams = new LocationEventParams ();
        
        int difficulty = 0;
        
        // Levels below 7, including zero and negative values, get difficulty 1; from 7 on,
        // difficulty follows level mod 3: remainder 1 gives 1, remainder 2 gives 2, remainder 0
        // gives 3, so levels 7, 8, 9, 10 map to 1, 2, 3, 1.
        if (level < 7)
            difficulty = 1;
        else {
            if ((level + 2) % 3 == 0)
                difficulty = 1;
            if ((level + 1) % 3 == 0)
                difficulty = 2;
            if (level % 3 == 0)
                difficulty = 3;
        }

       
        tempParams.SetDifficulty(difficulty);
        
        // The location name "Level " plus the number is built the same way in EndLevel, so the
        // start and end events refer to the same level.
        Analytics.StartProgressionEvent ("Level " + level, tempParams);
        
    }
    
    /* End Level */
    public void EndLevel (int level, bool win)
    {
        
        
        /* Events */
        LocationEventParams tempParams = new LocationEventParams ();
        
        tempParams.SetSuccessfulCompletion (win);
        
        /* Gold */
        
        Dictionary <string, int> spentResources = new Dictionary<string,int> ();
        
        // Gold spent and gold taken from rewarded videos during the level are reported together as
        // a single spent Gold figure.
        spentResources ["Gold"] = spent_gold + video_gold;
        spentResources ["5 additional cards"] = additional_cards_5;
        spentResources ["Joker"] = joker;
        spentResources ["Ropes remover"] = ropes_remover;
        spentResources ["Key"] = key;
        spentResources ["Vine remover"] = vine_remover;
        spentResources ["Branch remover"] = branch_remover;
        spentResources ["Chain remover"] = chain_remover;
        spentResources ["Aside"] = aside;
        spentResources ["Next card"] = next_card;
        spentResources ["Face-up"] = faceup;
        spentResources ["Obstacles remover"] = obstacles_remover;
        
        tempParams.SetSpent (spentResources);
        
        Dictionary <string, int> earnedResources = new Dictionary<string,int> ();
        
        earnedResources ["Gold"] = earned_gold;
        earnedResources ["Stars"] = stars;
        
        
        tempParams.SetEarned (earnedResources);
        
        Analytics.EndProgressionEvent ("Level " + level, tempParams);
        // Earned gold is sent a second time as a currency accrual, besides the Earned entry in the
        // progression event.
        Analytics.CurrencyAccrual (earned_gold, "Gold", AccrualType.EarnedInGame);

    }

    /// <summary>
    /// Without this call the counters keep growing, and the next EndLevel reports totals across
    /// several levels.
    /// </summary>
    public void ResetParams () {
        start_level_gold = 0;
        spent_gold = 0;
        additional_cards_5 = 0;
        joker = 0;
        ropes_remover = 0;
        key = 0;
        vine_remover = 0;
        branch_remover = 0;
        chain_remover = 0;
        aside = 0;
        next_card = 0;
        faceup = 0;
        obstacles_remover = 0;
        earned_gold = 0;
        stars = 0;
        video_gold = 0;
    }
    
    public void AddVideoGold ()
    {
        // Uses the same itemsGold entry, index 5, that VideoGold and VideoGoldPacks report as the
        // accrued gold amount.
        video_gold += SocialManager.Instance.itemsGold [5];
    }
    
    public void LevelUp (int level)
    {

        // The level after the first one with no stars; a report is sent only when it is beyond the
        // given level. With stars {3, 2, 0, 0}, GetMaxLevel gives 2 and tempLevel 3, so LevelUp(2)
        // reports level 3 with the current gold balance, while LevelUp(3) sends nothing.
        int tempLevel = GetMaxLevel()+1;
                
        if (tempLevel > level) {
            Dictionary <string, int> attraction = new Dictionary<string,int> ();
            attraction.Add ("Gold", SocialManager.Instance.gold);
                
            Analytics.LevelUp (tempLevel, attraction);
        }
    }
    
    /* Exit Tap */
    public void ExitLevelTap ()
    {
        
        // GameObject.Find returns null when no active object named LevelWindow exists, so this
        // call, like ReturnTap and UndoTap, throws outside a level scene.
        int tempLevel = GameObject.Find ("LevelWindow").GetComponent<Level> ().CurrentLevel;
        
        CustomEventParams tempParams = new CustomEventParams ();
        tempParams.AddParam ("level", tempLevel);
        tempParams.AddParam ("tap", "true");
        Analytics.CustomEvent ("Exit tap", tempParams);
    }

    /* Return Tap */
    public void ReturnTap ()
    {
        
        int tempLevel = GameObject.Find ("LevelWindow").GetComponent<Level> ().CurrentLevel;
        
        CustomEventParams tempParams = new CustomEventParams ();
        tempParams.AddParam ("level", tempLevel);
        tempParams.AddParam ("tap", "true");
        Analytics.CustomEvent ("Return tap", tempParams);
    }
    
    /* Store Open */
    public void StoreOpen ()
    {
        int tempLevel = 0;
        string tempSource = GameManager.Instance.source;
        
        // Inside a game the current level is reported; from any other source, the first level
        // without stars is reported instead.
        if (tempSource == "Game") {
            tempLevel = GameObject.Find ("LevelWindow").GetComponent<Level> ().CurrentLevel;
        } else {
            tempLevel = GetMaxLevel ();
        }
        
        
        CustomEventParams tempParams = new CustomEventParams ();
        tempParams.AddParam ("Source", tempSource);
        tempParams.AddParam ("Location", tempLevel);
        Analytics.CustomEvent ("Store open", tempParams);
    }
    
    /// <summary>
    /// Returns the index of the first zero in the stars array, and the found flag makes later zeros
    /// ignored: {3, 1, 0, 0} gives 2. With no zero, or an empty array, the result is 0, the same as
    /// when the first entry is zero.
    /// </summary>
    private int GetMaxLevel () {
        int maxLevel = 0;
        bool found = false;
        for (int i = 0; i < SocialManager.Instance.stars.Length; i++) {
            if (!found & SocialManager.Instance.stars [i] == 0) {
                maxLevel = i;
                found = true;
            }
        }
        
        return maxLevel;
    }
    
    /* Video for life */
    public void VideoLife () {
        
        int tempLevel = 0;
        string tempSource = GameManager.Instance.source;
        
        if (tempSource == "Game") {
            tempLevel = GameObject.Find ("LevelWindow").GetComponent<Level> ().CurrentLevel;
        } else {
            tempLevel = GetMaxLevel ();
        }
        
        CustomEventParams tempParams = new CustomEventParams ();
        tempParams.AddParam ("Source", tempSource);
        tempParams.AddParam ("Location", tempLevel);
        Analytics.CustomEvent ("Video for life", tempParams);
    }
    
    /* Video for gold */
    public void VideoGold () {
        int goldCount = SocialManager.Instance.itemsGold [5];
        int tempLevel = 0;
        string tempSource = GameManager.Instance.source;
        
        if (tempSource == "Game") {
            tempLevel = GameObject.Find ("LevelWindow").GetComponent<Level> ().CurrentLevel;
            // Video gold is added to video_gold only inside a level, so only then does EndLevel
            // count it; videos watched elsewhere are still reported as an accrual below.
            AddVideoGold ();
        } else {
            tempLevel = GetMaxLevel ();
        }
        
        
        CustomEventParams tempParams = new CustomEventParams ();
        tempParams.AddParam ("Source", tempSource);
        tempParams.AddParam ("Location", tempLevel);
        Analytics.CustomEvent ("Video for gold", tempParams);
        Analytics.CurrencyAccrual (goldCount, "Gold", AccrualType.EarnedInGame);
    }
    
    /* Purchase */
    public void Purchase (bool action = false, string item_name = "") {
        
        int tempLevel = 0;
        string tempSource = GameManager.Instance.source;
        
        if (tempSource == "Game") {
            tempLevel = GameObject.Find ("LevelWindow").GetComponent<Level> ().CurrentLevel;
        } else {
            tempLevel = GetMaxLevel ();
        }
        
        
        CustomEventParams tempParams = new CustomEventParams ();
        tempParams.AddParam ("Item", item_name);
        tempParams.AddParam ("Location", tempLevel);
        // With action set, the purchase is reported as a special offer with the reason held in
        // reasonBuyingSale; otherwise it is reported as a plain purchase without a reason.
        if (action) {
            tempParams.AddParam ("Reason", reasonBuyingSale);
            Analytics.CustomEvent ("Special offer purchase", tempParams);
        } else {
            Analytics.CustomEvent ("Purchase", tempParams);
        }
        
    }
    
    /* Rate alert */
    public void RateAlert (string choice) {
        CustomEventParams tempParams = new CustomEventParams ();
        tempParams.AddParam ("Choice", choice);
        Analytics.CustomEvent ("Rate alert", tempParams);
    }
    
    /* Share */
    public void Share (Level m_level) {
        CustomEventParams tempParams = new CustomEventParams ();
        // Reports the score, stars and level of whichever Level the caller passes, without looking
        // up LevelWindow.
        tempParams.AddParam ("Score", m_level.Score);
        tempParams.AddParam ("Stars", m_level.GetStars ());
        tempParams.AddParam ("Location", m_level.CurrentLevel);
        Analytics.CustomEvent ("Share", tempParams);
    }
    
    /* Friends invitation */
    public void FriendsInvitation () {
        int tempLevel = 0;
        string tempSource = GameManager.Instance.source;
        
        if (tempSource == "Game") {
            tempLevel = GameObject.Find ("LevelWindow").GetComponent<Level> ().CurrentLevel;
        } else {
            tempLevel = GetMaxLevel ();
        }
        
        
        CustomEventParams tempParams = new CustomEventParams ();
        tempParams.AddParam ("Location", tempLevel);
        Analytics.CustomEvent ("Friends invitation", tempParams);
    }
    
    /* Special offer display */
    public void SpecialOfferDisplay (string reason) {
        int tempLevel = 0;
        string tempSource = GameManager.Instance.source;
        
        if (tempSource == "Game") {
            tempLevel = GameObject.Find ("LevelWindow").GetComponent<Level> ().CurrentLevel;
        } else {
            tempLevel = GetMaxLevel ();
        }
        
        
        CustomEventParams tempParams = new CustomEventParams ();
        tempParams.AddParam ("Reason", reason);
        // goodsSale and priceSale keep whatever was last assigned, and are empty strings if
        // nothing has set them.
        tempParams.AddParam ("Item", goodsSale);
        tempParams.AddParam ("Price", priceSale);
        tempParams.AddParam ("Level start", tempLevel);
        
        Analytics.CustomEvent ("Special offer display", tempParams);
    }
    
    /* Special offer buy */
    public void SpecialOfferBuy () {
        
        CustomEventParams tempParams = new CustomEventParams ();
        tempParams.AddParam ("Reason", reasonBuyingSale);
        tempParams.AddParam ("Button buy tap", "true");
        Analytics.CustomEvent ("Special offer buy", tempParams);
    }
    
    /* Wheel of fortune display */
    public void WheelOfFortuneDisplay () {
        
        CustomEventParams tempParams = new CustomEventParams ();
        
        tempParams.AddParam ("Button fortune tap", "true");
        Analytics.CustomEvent ("Wheel of fortune display", tempParams);
    }
    
    /* Wheel of fortune buy */
    public void WheelOfFortuneBuy () {
        
        CustomEventParams tempParams = new CustomEventParams ();
        tempParams.AddParam ("Button buy tap", "true");
        Analytics.CustomEvent ("Wheel of fortune buy", tempParams);
    }
    
    /* Wheel of fortune start */
    public void WheelOfFortuneStart (string price) {
        string tempResult = string.Empty;
        // Maps the wheel's reward index to a label; an index outside 0 to 7 leaves Result as an
        // empty string.
        switch (SocialManager.Instance.reward_index) {
            
            case 0:
                tempResult = "Aside";
                break;
            case 1:
                tempResult = "Gold 9";
                break;
            case 2:
                tempResult = "Next card";
                break;
            case 3:
                tempResult = "Gold 18";
                break;
            case 4:
                tempResult = "Face-up";
                break;
            case 5:
                tempResult = "Newbie Set";
                break;
            case 6:
                tempResult = "Obstacles remover";
                break;
            case 7:
                tempResult = "Spin";
                break;
        }
        
        
        CustomEventParams tempParams = new CustomEventParams ();
        tempParams.AddParam ("Price", price);
        tempParams.AddParam ("Result", tempResult);
        Analytics.CustomEvent ("Wheel of fortune start", tempParams);
    }
    
    /* UNDO  */
    public void UndoTap () {
        
        int tempLevel = GameObject.Find ("LevelWindow").GetComponent<Level> ().CurrentLevel;
        
        CustomEventParams tempParams = new CustomEventParams ();
        tempParams.AddParam ("tap", "true");
        tempParams.AddParam ("Location", tempLevel);
        Analytics.CustomEvent ("Undo tap", tempParams);
    }

	/* Video for gold in packs window */
	public void VideoGoldPacks () {
		int goldCount = SocialManager.Instance.itemsGold [5];
		int tempLevel = 0;
		string tempSource = GameManager.Instance.source;
		// Unlike VideoGold, the level always comes from GetMaxLevel whatever the source, and
		// video_gold is not raised, so this gold never enters EndLevel's spent total.
		tempLevel = GetMaxLevel ();
		
		
		CustomEventParams tempParams = new CustomEventParams ();
		tempParams.AddParam ("Source", tempSource);
		tempParams.AddParam ("Location", tempLevel);
		Analytics.CustomEvent ("Video for gold in packs window", tempParams);
		Analytics.CurrencyAccrual (goldCount, "Gold", AccrualType.EarnedInGame);
	}
}
