/*
 * Sets up, plays and ends one card level. RunLevel resets every counter, builds the working level
 * from Levels[CurLevel], creates one object per field, pack, right-open and bonus card, and
 * PutCards then deals them onto the board. During play, callers report moves through
 * CalculationScore, ResetSteps and VerifyEndLevel, which drive the score, the star bar and the win
 * or loss path through ExitLevel and EndLevel. Update polls SocialManager for life, gold and
 * offer-timer answers, where -1 means the answer has not arrived. A helper path (CheatStart,
 * SelectOpenCards, CardSubstitution) can rewrite the top pack card so it matches an open field
 * card once a player has failed often enough.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Level : MonoBehaviour
{
	/// <summary>
	/// Shorthand for the GameManager singleton; RunLevel reads levelsInPack through it to find the
	/// surprise pack of the current level.
	/// </summary>
	private GameManager GM { get { return GameManager.Instance; } }
	
	public int currentLevel;
	
	/// <summary>
	/// Working level for the current run. RunLevel builds it from Levels[CurLevel], and the
	/// surprise, card and value fields of its cards are then written during setup and play.
	/// </summary>
	[HideInInspector]
	public LevelObject level;
	
	/// <summary>
	/// Index in level.cards of the open card on the right. RunLevel sets it to the card whose
	/// status is RightOpen, and VerifyEndLevel tests field cards against its value.
	/// </summary>
	[HideInInspector]
	public int currentCard;
	
	[HideInInspector]
	public GameObject currentCardObj;
	
	/// <summary>
	/// Cards that start on the grid, plus the right-open card. RunLevel counts them so that
	/// countPackCard can be derived as the remainder, and CalculationScore lowers the count by one
	/// per scored card.
	/// </summary>
	private int countPutCard = 0;
	
	/// <summary>
	/// Cards left in the draw pack. ResetSteps lowers it but never below zero, and VerifyEndLevel
	/// counts an empty pack as part of a loss.
	/// </summary>
	[HideInInspector]
	public int countPackCard = 0;
	
	/// <summary>
	/// Scored cards still lying over a fay. CalculationScore lowers it, and zero is the main goal
	/// that VerifyEndLevel and ExitLevel test for a win.
	/// </summary>
	[HideInInspector]
	public int countPrizeCard = 0;
	
	[HideInInspector]
	public int countBonusCard = 0;
	
	/// <summary>
	/// Index of the bonus card on top of its stack, or -1 when the level has none. VerifyEndLevel
	/// reads -1 as "no bonus card".
	/// </summary>
	[HideInInspector]
	public int currentBonusCard;
	
	[HideInInspector]
	public GameObject currentBonusCardObj;
	
	/// <summary>
	/// Index of the top pack card. RunLevel uses -1 while it looks for the first pack card, and
	/// CardSubstitution rewrites the card at this index.
	/// </summary>
	[HideInInspector]
	public int currentPackCard;
	
	[HideInInspector]
	public GameObject currentPackCardObj;
	
	[HideInInspector]
	public GameObject backupCardObj;
	
	/// <summary>
	/// Parallel to level.cards: the object at index i shows level.cards[i], so both arrays must
	/// keep the same order and length.
	/// </summary>
	[HideInInspector]
	public GameObject[] cardsLevel;
	
	[HideInInspector]
	public GameObject[] bonusCardsLevel;
	
	private int steps = 0;
	/// <summary>
	/// Encrypted store behind Steps; the Steps property reads and writes this field, not the plain
	/// steps field.
	/// </summary>
	private string encryptedSteps = string.Empty;
	
	private int score = 0;
	private string encryptedScore = string.Empty;
	
	/// <summary>
	/// Points for the next fay card. It starts at 1000 and rises by 500 per fay, so three fays pay
	/// 1000, 1500 and 2000.
	/// </summary>
	[HideInInspector]
	public int scoreBonus = 1000;
	
	/// <summary>
	/// Fill of the progress bar, from 0 up. CalculationProgress sets it and ShowProgress shows it.
	/// </summary>
	private float progress = 0.0f;
	/// <summary>
	/// Longest run of Steps in this attempt. It is compared with level.combo for the combo goal.
	/// </summary>
	[HideInInspector]
	public int maxCombo = 0;
	/// <summary>
	/// Bar positions of the first and second star. CalculationProgress maps each score band
	/// linearly onto 0 to 0.201, 0.201 to 0.472 and 0.472 to 1.
	/// </summary>
	readonly private float progressRange1 = 0.201f;
	readonly private float progressRange2 = 0.472f;
	
	/// <summary>
	/// Blue-card goal state: -1 while the level holds a blue card that has not been scored, 1 once
	/// one is scored, 0 when the level has none. A negative value at the end of the fays is a loss
	/// in VerifyEndLevel.
	/// </summary>
	[HideInInspector]
	public int cardBlue = 0;
	/// <summary>
	/// True once a blue card is scored within the current run. ResetSteps clears it, so the blue
	/// combo needs the blue card inside the same streak.
	/// </summary>
	[HideInInspector]
	public bool cardBlueCombo = false;
	/// <summary>
	/// Set when the blue combo goal has been met; a level with comboBlue set cannot be won without
	/// it.
	/// </summary>
	[HideInInspector]
	public bool comboBlue = false;
	
	/// <summary>
	/// Stops the combo message from showing more than once per attempt. RunLevel clears it, and
	/// undo restores it.
	/// </summary>
	[HideInInspector]
	public bool isCombo = false;
	/// <summary>
	/// Cleared by ClearLevel together with the backup-card area.
	/// </summary>
	[HideInInspector]
	public bool deferred = false;
	
	public GameObject card;
	public GameObject drop;
	public GameObject dropTrack;
	public GameObject butterflyTrack;
	public GameObject HUD;
	public GameObject cardMoveEffect;
	public GameObject magicBackupCard;
	public GameObject magicNextCard;
	public GameObject cardsBooster;
	public GameObject jokerBooster;
	public GameObject bandageBooster;
	public GameObject lockBooster;
	public GameObject lianaBooster;
	public GameObject branchBooster;
	public GameObject chainBooster;
	public GameObject backupMagicCard;
	public GameObject nextMagicCard;
	public GameObject turnMagicCard;
	public GameObject freeMagicCard;
	
	public GameObject slotPackCards;
	public GameObject slotRightCards;
	public GameObject slotBonusCards;
	/// <summary>
	/// Local positions of the pack stack, the right-open card and the bonus stack under the Content
	/// object.
	/// </summary>
	public Vector2 positionPackCards = new Vector2(0, 355);
	public Vector2 positionRightCards = new Vector2(-300, 355);
	public Vector2 positionBonusCards = new Vector2(305.5f, 355);
	
	/// <summary>
	/// Scale of the card on top of the pack, the bonus stack and the right-open slot; the dealt
	/// field cards shrink to 1.
	/// </summary>
	public Vector3 scalePackCards = new Vector3(1.3f, 1.3f, 1);
	
	/// <summary>
	/// Each flag lets one star's tween and sound play only once per attempt. RunLevel sets them
	/// back to true.
	/// </summary>
	private bool soundFlag1 = true;
	private bool soundFlag2 = true;
	private bool soundFlag3 = true;
	
	/// <summary>
	/// Dealing timing: card i leaves after delayPutCard * i + 0.1 seconds and takes speedPutCards
	/// seconds to arrive.
	/// </summary>
	public float speedPutCards = 0.1f;
	public float delayPutCard = 0.01f;
	/// <summary>
	/// Grid to screen mapping: x = column * offsetXPutCards + startXPutCards and y = row *
	/// -offsetYPutCards + startYPutCards, so column 3 and row 2 give (222, 461).
	/// </summary>
	public int startXPutCards = 135;
	public int startYPutCards = 545;
	public int offsetXPutCards = 29;
	public int offsetYPutCards = 42;
	public float speedCollectingCards = 0.2f;
	public float speedRotationCard = 0.3f;
	
	public ParticleSystem particleGreenFay;
	public ParticleSystem particleBlueFay;
	public ParticleSystem particleRedFay;
	public GameObject rotationCard;
	
	public GameObject wndLevelContainer;
	public GameObject actionPanel;
	public GameObject wndMap;
	public GameObject wndLocations;
	public GameObject wndWinnerCalculation;
	public GameObject wndWinner;
	public GameObject wndLose;
	public GameObject wndContinue;
	public GameObject wndRateUs;
	public GameObject wndExit;
	
	public GameObject buttonSound;
	public GameObject buttonMusic;
	public GameObject animationLevel;
	public TutorialActivate tutorial;
	public DevtodevSolitaire analytics;
	
	/// <summary>
	/// Sizes of the liana, branch and chain sprite arrays on the card prefab. The depth loops walk
	/// exactly this many entries.
	/// </summary>
	private int countLianaCard = 17;
	private int countBranchCard = 8;
	private int countChainCard = 3;
	
	/// <summary>
	/// Index into the packs of the continue window. ContinueLevel raises it after each loss and
	/// stops raising it at 4.
	/// </summary>
	private int countLose = 0;
	
	/// <summary>
	/// Set by ExitLevel(1) when the level is won.
	/// </summary>
	[HideInInspector]
	public bool winnerFlag = false;
	
	public LevelObject[] Levels;
	
	/// <summary>
	/// Number of cards in the level that carry a machete. It chooses how thick the starting liana
	/// overlay is.
	/// </summary>
	[HideInInspector]
	public int countMachete = 0;
	/// <summary>
	/// Liana stage, which is one more than the index of the liana sprite shown, for example 8 for
	/// lianaCard[7].
	/// </summary>
	[HideInInspector]
	public int currentLiana;
	
	/// <summary>
	/// Branch stage, taken from the card's branch state as state - 13; beginBranch keeps the
	/// starting value.
	/// </summary>
	[HideInInspector]
	public int countBranch = 0;
	[HideInInspector]
	public int currentBranch;
	[HideInInspector]
	public int beginBranch = 0;
	
	/// <summary>
	/// Chain stage, taken as state - 21 in the same way as the branch stage.
	/// </summary>
	[HideInInspector]
	public int countChain = 0;
	[HideInInspector]
	public int currentChain;
	[HideInInspector]
	public int beginChain = 0;
	
	/// <summary>
	/// Seconds until the next life, counted down by TimerLife and reset from
	/// SocialManager.life_timer.
	/// </summary>
	private float secondsTimer = 0;
	/// <summary>
	/// Enumerator of the life countdown. Update stops and restarts this same instance whenever life
	/// data arrives.
	/// </summary>
	private IEnumerator coroutineTimer;
	private UILabel lifeTimerLabel;
	private UILabel lifeTimerFull;
	/// <summary>
	/// False while a life request is pending. Update waits for SocialManager.life to leave -1 and
	/// then sets it back to true.
	/// </summary>
	private bool lifeData = true;
	/// <summary>
	/// Set false to ask Update to refresh the gold label once SocialManager.gold leaves -1.
	/// </summary>
	[HideInInspector]
	public bool goldData = true;
	/// <summary>
	/// Whether the pending end of level is a win. EndLevelExt reads it to pick the window, then
	/// clears it.
	/// </summary>
	private bool lifeDataWinner = false;
	/// <summary>
	/// True after a loss, while its life update is pending. Update calls EndLevelExt when that
	/// answer arrives, and no new life requests start meanwhile.
	/// </summary>
	private bool lifeDataEnd = false;
	
	/// <summary>
	/// Seconds left on the offer timer, shown as h:mm:ss.
	/// </summary>
	private float actSecondsTimer = 0;
	private IEnumerator actCoroutineTimer;
	/// <summary>
	/// Ticks since the last offer-timer request. At 300 ticks TimerAction asks SocialManager again.
	/// </summary>
	private float actSecondsTimerListener;
	/// <summary>
	/// False while an offer-timer request is pending; UpdateActionTimer consumes the answer.
	/// </summary>
	private bool actData = true;
	
	private bool stopWaitForPutCards = false;
	
	[HideInInspector]
	public bool bandageBoosterBlock = false;
	[HideInInspector]
	public bool lockBoosterBlock = false;
	[HideInInspector]
	public bool lianaBoosterBlock = false;
	[HideInInspector]
	public bool branchBoosterBlock = false;
	[HideInInspector]
	public bool chainBoosterBlock = false;
	
	/// <summary>
	/// True while the exit window is open. PutCard skips the tutorial then, and CloseExitWindow
	/// clears it.
	/// </summary>
	[HideInInspector]
	public bool exitLevel = false;
	
	/// <summary>
	/// Encrypted zero-based level index behind CurLevel; an empty value reads as index 0.
	/// </summary>
	public string cc0 = string.Empty;
	/// <summary>
	/// Index of a held backup card, or -1 when none is held. While it is set, VerifyEndLevel does
	/// not end the level on a loss.
	/// </summary>
	[HideInInspector]
	public int backupCard = -1;
	
	GameObject popup;
	
	/// <summary>
	/// The source is set to "Game" before InitLevel, because the isCheatActive getter checks it
	/// during RunLevel. The three listeners react to the closing of the end-level, exit and winner
	/// windows, found by their clone names.
	/// </summary>
	void OnEnable()
	{
		GameManager.Instance.source = "Game";
		EventManager.StartListening("EndLevelWindow(Clone)", new UnityAction(WinnerWindow));
		EventManager.StartListening("ExitWindow(Clone)", new UnityAction(OpenLoseWindow));
		EventManager.StartListening(wndWinner.name + "(Clone)", new UnityAction(OpenMap));
		InitLevel();
	}
	
	/// <summary>
	/// Passes delegates for the same methods and event names that OnEnable registered.
	/// </summary>
	void OnDisable()
	{
		EventManager.StopListening("EndLevelWindow(Clone)", new UnityAction(WinnerWindow));
		EventManager.StopListening("ExitWindow(Clone)", new UnityAction(OpenLoseWindow));
		EventManager.StopListening(wndWinner.name + "(Clone)", new UnityAction(OpenMap));
	}
	
	/// <summary>
	/// An index outside Levels disables this object instead of loading. Otherwise it clears the
	/// map, requests life data, runs the level and resets the life countdown. RunLevel with its
	/// default argument has just set coroutineTimer to null, so a fresh TimerLife enumerator is
	/// made here; Update starts it when the life answer arrives.
	/// </summary>
	public void InitLevel()
	{
		if(CurLevel < 0 || CurLevel >= Levels.Length)
		{
			gameObject.SetActive(false);
			return;
		}
		
		GameObject Background = GameObject.Find("MapBackground");
		Background.GetComponent<SpriteRenderer>().sprite = null;
		
		if(wndMap.activeSelf)
		{
			wndMap.GetComponent<Map>().ClearMap();
			wndMap.SetActive(false);
		}
		
		SocialManager.Instance.LifeData(0);
		
		RunLevel();
		
		secondsTimer = 0;
		
		if(coroutineTimer == null)
			coroutineTimer = TimerLife();
		
		InitActionTimer();
	}

	/// <summary>
	/// Zero-based level index. Each read decrypts cc0 with the user id and parses it, and each
	/// write encrypts the new number the same way.
	/// </summary>
	public int CurLevel
	{
		 get { return (cc0 == string.Empty) ? 0 : int.Parse(Mnemonic.Crypt.Decrypt(cc0, SocialManager.Instance.UserId)); }
		 set { cc0 = Mnemonic.Crypt.Encrypt(value.ToString(), SocialManager.Instance.UserId); }
	}
	
	/// <summary>
	/// One-based level number shown to the player, so index 0 is level 1.
	/// </summary>
	public int CurrentLevel
	{
		get { return CurLevel + 1; }
		set { CurLevel = value - 1; }
	}
	
	public int CountPackCard
	{
		get { return countPackCard; }
		set { countPackCard = value; }
	}
	
	public int Steps
	{
		// Steps and Score are kept encrypted, so every read decrypts and parses. RunLevel must
		// seed encryptedSteps and encryptedScore before the first read, or the parse would run on
		// an empty string.
		get { return int.Parse(Mnemonic.Crypt.Decrypt(encryptedSteps, SocialManager.Instance.UserId)); }
		set { encryptedSteps = Mnemonic.Crypt.Encrypt(value.ToString(), SocialManager.Instance.UserId); }
	}
	
	public int Score
	{
		get { return int.Parse(Mnemonic.Crypt.Decrypt(encryptedScore, SocialManager.Instance.UserId)); }
		set { encryptedScore = Mnemonic.Crypt.Encrypt(value.ToString(), SocialManager.Instance.UserId); }
	}
	
	/// <summary>
	/// Starts one attempt at the level. It resets all counters, prepares the card data, creates and
	/// dresses every card object, lays out the boosters and deals the cards. Passing false keeps
	/// the current life timer enumerator instead of dropping it.
	/// </summary>
	public void RunLevel(bool coroutineTimerCreate = true)
	{
		// Turns the helper on after more than three failed attempts on a level without stars. The
		// getter can still override this: with 5 failed attempts and the source "Game", it returns
		// false because the count is below 10.
		if((GameManager.Instance.numberFailedAttempts > 3) && (SocialManager.Instance.stars[CurLevel] == 0))
			isCheatActive = true;
		else
			isCheatActive = false;
		
		if(coroutineTimerCreate)
			coroutineTimer = null;
		
		wndLevelContainer.SetActive(true);
		countPutCard = 0;
		countPackCard = 0;
		countPrizeCard = 0;
		steps = 0;
		// Steps and Score are seeded here with an encrypted zero, so that the reads in ShowScore
		// and CalculationScore can parse them.
		encryptedSteps = Mnemonic.Crypt.Encrypt("0",SocialManager.Instance.UserId);
		score = 0;
		encryptedScore = Mnemonic.Crypt.Encrypt("0",SocialManager.Instance.UserId);
		scoreBonus = 1000;
		progress = 0.0f;
		maxCombo = 0;
		cardBlue = 0;
		cardBlueCombo = false;
		comboBlue = false;
		currentPackCard = -1;
		countMachete = 0;
		countBranch = 0;
		beginBranch = 0;
		countChain = 0;
		beginChain = 0;
		soundFlag1 = true;
		soundFlag2 = true;
		soundFlag3 = true;
		bandageBoosterBlock = false;
		lockBoosterBlock = false;
		lianaBoosterBlock = false;
		branchBoosterBlock = false;
		chainBoosterBlock = false;
		exitLevel = false;
		isCombo = false;
		countLose = 0;
		winnerFlag = false;
		backupCard = -1;
        // Emptying the undo history keeps undo from reaching into a previous attempt.
        GetComponent<UndoMove>().Clear();
		
		gameObject.GetComponent<MagicCardUsing>().InitMagicBackupCard(false);
		gameObject.GetComponent<MagicCardUsing>().InitMagicNextCard(false);
		
		// From level 10 on, levels whose number divides by 5 (10, 15, 20 and so on) open with a
		// video ad.
		int levelNumber = CurLevel + 1;
		if(levelNumber >= 10)
		{
			if(levelNumber != 51 || levelNumber != 101 || levelNumber !=151)
			{
				if(levelNumber % 5 == 0)
				{
					AdManager.Instance.ShowVideo();
				}
			}
		}
		
		// Starting gold is kept so WinnerWindow can report how much gold was spent.
		analytics.StartLevel(levelNumber);
		analytics.start_level_gold = SocialManager.Instance.gold;
		
		GameObject backgroundMusic  = GameObject.Find("BackgroundMusic");
		backgroundMusic.GetComponent<BackgroundMusic>().ChangeClip("music");		
		
		// The working level must exist before CheatStart, MixCards and the card loops, since all
		// of them read level.cards.
		level = new LevelObject(Levels[CurLevel]);
		
		CheatStart();
		
		// Both read the freshly seeded Score, so the bar and label start at zero.
		ShowScore();
		ShowProgress();
		
		// These labels are looked up on each run; ClearLevel and Update use them later, so
		// RunLevel must run before either.
		lifeTimerLabel = GameObject.Find("LifeLabel").GetComponent<UILabel>();
		lifeTimerFull = GameObject.Find("LifeFull").GetComponent<UILabel>();
		lifeData = false;
		lifeDataEnd = false;
		
		animationLevel.SetActive(true);
		
		// From level 5 on, card faces are shuffled, except on levels SocialManager marks as
		// tutorial levels. The & operator evaluates both sides.
		if(CurrentLevel >= 5 &  !SocialManager.Instance.LevelTutorial(CurrentLevel))
		{
			MixCards();
		}
		
		string[] textureName;
		// The level background file name is cut at the first dot and loaded from Resources under
		// "level/", so "forest.png" would load "level/forest". The sprite pivot is its centre.
		textureName = Levels[CurLevel].background.Split('.');
		Texture2D texture = Resources.Load("level/" + textureName[0]) as Texture2D;
		GameObject.Find("LevelBackground").GetComponent<SpriteRenderer>().sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		
		if(SocialManager.Instance.gold != -1)
			GameObject.Find("MoneyLabel").GetComponent<UILabel>().text = SocialManager.Instance.gold.ToString();
		
		buttonSound.GetComponent<AudioOnOff>().InitAudio();
		buttonMusic.GetComponent<AudioOnOff>().InitAudio();
		

		GameObject numLevelLabel = GameObject.Find("NumLevel");
		numLevelLabel.GetComponent<UILabel>().text = Localization.Get("Level") + CurrentLevel;
		// Only group-0 tweens restart, which plays the level-number intro again each run.
		UITweener[] mTween = numLevelLabel.GetComponents<UITweener>();
		foreach (UITweener tw in mTween)
		{
			if (tw.tweenGroup == 0) 
            {
				tw.ResetToBeginning();
				tw.PlayForward();
			}
		}
			
		// Ambient animations come from the first entry whose background matches this level. Each
		// item is placed under LevelAnimations at its stored local position, and ClearLevel
		// destroys them.
		LevelAnimations levelAnimation = gameObject.GetComponent<LevelAnimations>();
		for(int i = 0; i < levelAnimation.animations.Length; i++)
		{
			if(levelAnimation.animations[i].background == level.background)
			{
				foreach(ItemAnimation item in levelAnimation.animations[i].items)
				{
					Transform prefabInstance = Instantiate(item.animation);				
                    prefabInstance.parent = GameObject.Find("LevelAnimations").transform;
					prefabInstance.localScale = new Vector3(1,1,1);
					prefabInstance.localPosition = new Vector3(item.positionAnimation.x, item.positionAnimation.y, item.positionAnimation.z);
				}
				break;
			}
		}
		
		// Counting machetes first lets the liana case below choose its starting stage.
		cardsLevel = new GameObject[level.cards.Length];
		
		for(int i = 0; i < cardsLevel.Length; i++)
		{
			if(level.cards[i].state == StateCard.Machete)
				countMachete++;
		}
		
		// Surprise cards apply only when a CardsSurprise component has packs. Field indices are
		// shuffled first so that the picked cards fall in random order.
		CardsSurprise cs = gameObject.GetComponent<CardsSurprise>();
		if(cs && (cs.packs.Length > 0))
		{
			int[] numberField = new int[cardsLevel.Length];
			for(int i = 0; i < numberField.Length; i++)
				numberField[i] = i;
			
			int swapIndex;
			int temp;
			for(int n = 0; n < numberField.Length; n++)
			{
				// Swaps each position with a random one, which mixes the order in which cards are
				// offered for surprises.
				swapIndex = UnityEngine.Random.Range(0, numberField.Length - 1);
				temp = numberField[n];
				numberField[n] = numberField[swapIndex];
				numberField[swapIndex] = temp;
			}
			
			// Pack number for this level: with levelsInPack of 15, index 31 gives pack 3. Only the
			// first pack with that number is used.
			int packNum = CurLevel / GM.levelsInPack + 1;
			foreach(PackObject item in cs.packs)
			{
				if(item.num == packNum)
				{
					if(item.cards.Length > 0)
					{
						for(int i = 0; i < item.cards.Length; i++)
						{
							if(item.cards[i].count > 0)
							{
								// triesUsed is shared by all count passes and counts eligible
								// cards visited. When at least count eligible cards exist, the
								// first count of them in shuffled order each get one roll, and
								// later passes break at once.
								int triesUsed = 0;
								for(int n = 0; n < item.cards[i].count; n++)
								{
									switch(item.cards[i].surprise)
									{
									case SurpriseCard.Mix:
										for(int j = 0; j < numberField.Length; j++)
										{
											if(triesUsed == item.cards[i].count)
												break;
											
											// Eligible cards have no surprise, are not jokers,
											// have both a row and a column, and are neither gold
											// nor blue. A hit turns the card into a joker that
											// carries the surprise.
											if(level.cards[numberField[j]].surprise == SurpriseCard.None && level.cards[numberField[j]].card != NameCard.CardJoker && level.cards[numberField[j]].row != RowCard.None && level.cards[numberField[j]].column != ColumnCard.None && level.cards[numberField[j]].type != TypeCard.Gold && level.cards[numberField[j]].type != TypeCard.Blue)
											{
												// Range(0, 100) gives 0 to 99, so persentEmergence
												// reads as a percent: 40 hits 40 times in 100 on
												// average.
												int rand = UnityEngine.Random.Range(0, 100);
												if(rand < item.cards[i].persentEmergence)
												{
													level.cards[numberField[j]].surprise = SurpriseCard.Mix;
													level.cards[numberField[j]].card = NameCard.CardJoker;
													level.cards[numberField[j]].value = 13;
												}
												triesUsed++;
											}
										}
										break; 
									case SurpriseCard.Steal:
										for(int j = 0; j < numberField.Length; j++)
										{
											if(triesUsed == item.cards[i].count)
												break;
											
											if(level.cards[numberField[j]].surprise == SurpriseCard.None && level.cards[numberField[j]].card != NameCard.CardJoker && level.cards[numberField[j]].row != RowCard.None && level.cards[numberField[j]].column != ColumnCard.None && level.cards[numberField[j]].type != TypeCard.Gold && level.cards[numberField[j]].type != TypeCard.Blue)
											{
												int rand = UnityEngine.Random.Range(0, 100);
												if(rand < item.cards[i].persentEmergence)
												{
													level.cards[numberField[j]].surprise = SurpriseCard.Steal;
													level.cards[numberField[j]].card = NameCard.CardJoker;
													level.cards[numberField[j]].value = 13;
												}
												triesUsed++;
											}
										}
										break; 
									}
								}
							}
						}
					}
					
					break;
				}
			}
		}
		
		// Card values fold the NameCard enum by 13, so an enum value of 20 gives 7. The move
		// checks compare these folded values.
		for(int i = 0; i < cardsLevel.Length; i++)
		{
			if((int)level.cards[i].card < 13)
				level.cards[i].value = (int)level.cards[i].card;
			else
				level.cards[i].value = (int)level.cards[i].card - 13; 
			
			
			GameObject prefabInstance = Instantiate(card);
			
			prefabInstance.name = level.cards[i].card.ToString();
			
			// Cards use even depths, layer * 2, and their overlays sit at layer * 2 + 1, so a
			// card's overlay stays above it but below the next layer.
			prefabInstance.GetComponent<UIWidget>().depth = level.cards[i].layer * 2;
			prefabInstance.GetComponent<Card>().numCard = i;
			
			// Face-down cards get a gold, blue or plain back. A blue back sets cardBlue to -1,
			// which makes the blue card a goal.
			if(level.cards[i].status == StatusCard.CardBack)
			{
				if(level.cards[i].type == TypeCard.Gold)
				{
					prefabInstance.GetComponent<UISprite>().spriteName = StatusCard.CardBack.ToString()+"Gold";
					prefabInstance.GetComponent<Card>().blik.GetComponent<UIWidget>().depth = level.cards[i].layer * 2;
				}
				else if(level.cards[i].type == TypeCard.Blue)
				{
					prefabInstance.GetComponent<UISprite>().spriteName = StatusCard.CardBack.ToString()+"Blue";
					prefabInstance.GetComponent<Card>().blik.GetComponent<UIWidget>().depth = level.cards[i].layer * 2;
					cardBlue = -1;
				}
				else
				{
					prefabInstance.GetComponent<UISprite>().spriteName = StatusCard.CardBack.ToString();
				}
				
				// A card with neither row nor column is a pack card. Earlier pack cards get higher
				// depths, cardsLevel.Length + 100 - i, so index order is stack order.
				if(level.cards[i].row == RowCard.None && level.cards[i].column == ColumnCard.None)
				{
					prefabInstance.GetComponent<UIButton>().enabled = true;
					prefabInstance.GetComponent<UIWidget>().depth = cardsLevel.Length + 100 - i;
					// With is_magic[1] set, pack cards show their face sprite, which uses the
					// trailing "_" naming of face-up cards.
					if(SocialManager.Instance.is_magic[1])
						prefabInstance.GetComponent<UISprite>().spriteName = prefabInstance.name + "_";
					
					// The first pack card becomes the current one; -1 reads as unset here.
					if(currentPackCard == -1)
					{
						currentPackCard = i;
						currentPackCardObj = prefabInstance;
					}
					// Only the top pack card gets the larger pack scale; it is applied again for
					// each further pack card.
					currentPackCardObj.transform.localScale = scalePackCards;
				}
				else
				{
					prefabInstance.GetComponent<UIButton>().enabled = false;
				}
			}
			else if(level.cards[i].status == StatusCard.Block)
			{
				// Blocked cards show their face but stay unclickable. Gold and blue ones get a
				// tinted shine, and the blue shine appears after 1.4 seconds.
				if(level.cards[i].type == TypeCard.Gold)
				{
					prefabInstance.GetComponent<UISprite>().spriteName = level.cards[i].card.ToString()+"Gold";
					prefabInstance.GetComponent<Card>().blik.GetComponent<UIWidget>().depth = level.cards[i].layer * 2;
					prefabInstance.GetComponent<Card>().blik.GetComponent<UI2DSprite>().color = new Color(227/255f, 191/255f, 154/255f, 0.72f);
					prefabInstance.GetComponent<Card>().blik.SetActive(true);
				}
				else if(level.cards[i].type == TypeCard.Blue)
				{
					prefabInstance.GetComponent<UISprite>().spriteName = level.cards[i].card.ToString()+"Blue";
					prefabInstance.GetComponent<Card>().blik.GetComponent<UIWidget>().depth = level.cards[i].layer * 2;
					prefabInstance.GetComponent<Card>().blik.GetComponent<UI2DSprite>().color = new Color(191/255f, 230/255f, 242/255f, 0.72f);
					StartCoroutine(DelayBlik(prefabInstance.GetComponent<Card>().blik, 1.4f));
					cardBlue = -1;
				}
				else if(level.cards[i].surprise == SurpriseCard.Mix)
				{
					prefabInstance.GetComponent<UISprite>().spriteName = "CardMix";
				}
				else if(level.cards[i].surprise == SurpriseCard.Steal)
				{
					prefabInstance.GetComponent<UISprite>().spriteName = "CardThief";
				}
				else
				{
					prefabInstance.GetComponent<UISprite>().spriteName = level.cards[i].card.ToString();
				}
				
				prefabInstance.GetComponent<UIButton>().enabled = false;
			}
			else
			{
				// Face-up cards use sprite names ending in "_". The RightOpen card becomes the
				// current card and is not clickable.
				if(level.cards[i].type == TypeCard.Gold)
				{
					prefabInstance.GetComponent<UISprite>().spriteName = level.cards[i].card.ToString()+"_Gold";
					prefabInstance.GetComponent<Card>().blik.GetComponent<UIWidget>().depth = level.cards[i].layer * 2;
					prefabInstance.GetComponent<Card>().blik.SetActive(true);
				}
				else if(level.cards[i].type == TypeCard.Blue)
				{
					prefabInstance.GetComponent<UISprite>().spriteName = level.cards[i].card.ToString()+"_Blue";
					prefabInstance.GetComponent<Card>().blik.GetComponent<UIWidget>().depth = level.cards[i].layer * 2;
					StartCoroutine(DelayBlik(prefabInstance.GetComponent<Card>().blik, 1.4f));
					cardBlue = -1;
				}
				else if(level.cards[i].surprise == SurpriseCard.Mix)
				{
					prefabInstance.GetComponent<UISprite>().spriteName = "CardMix_";
				}
				else if(level.cards[i].surprise == SurpriseCard.Steal)
				{
					prefabInstance.GetComponent<UISprite>().spriteName = "CardThief_";
				}
				else
				{
					prefabInstance.GetComponent<UISprite>().spriteName = level.cards[i].card.ToString() + "_";
				}
					
				if(level.cards[i].status == StatusCard.RightOpen)
				{
					prefabInstance.GetComponent<UIButton>().enabled = false;
					currentCard = i;
					currentCardObj = prefabInstance;
				}
			}
			
			// Each obstacle state turns on its overlay at depth layer * 2 + 1, and its booster is
			// shown. Lock, liana, branch and chain also make the card unclickable.
			switch(level.cards[i].state)
			{
			case StateCard.Bandage:
				{
					prefabInstance.GetComponent<Card>().bandageCard.SetActive(true);
					prefabInstance.GetComponent<Card>().bandageCard.GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
					prefabInstance.GetComponent<Card>().animBandageCard.GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
					NGUITools.SetActive(bandageBooster, true);
				}
				break;
			case StateCard.Key:
				{
					prefabInstance.GetComponent<Card>().keyCard.SetActive(true);
					prefabInstance.GetComponent<Card>().keyCard.GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
				}
				break;
			case StateCard.Lock:
				{
					prefabInstance.GetComponent<Card>().lockCard.SetActive(true);
					prefabInstance.GetComponent<Card>().lockCard.GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
					prefabInstance.GetComponent<Card>().animLockCard.GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
					prefabInstance.GetComponent<UIButton>().enabled = false;
					NGUITools.SetActive(lockBooster, true);
				}
				break;
			case StateCard.Machete:
				{
					prefabInstance.GetComponent<Card>().macheteCard.SetActive(true);
					prefabInstance.GetComponent<Card>().macheteCard.GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
				}
				break;
			case StateCard.Liana:
				{
					// The liana starts thicker when more machetes exist: 1 machete shows sprite 7,
					// 2 to 4 show 11, 5 or 6 show 13, and any other count shows the last sprite.
					switch(countMachete)
					{
					case 1:
						prefabInstance.GetComponent<Card>().lianaCard[7].SetActive(true);
						currentLiana = 8;
						break;
					case 2:
					case 3:
					case 4:
						prefabInstance.GetComponent<Card>().lianaCard[11].SetActive(true);
						currentLiana = 12;
						break;
					case 5:
					case 6:
						prefabInstance.GetComponent<Card>().lianaCard[13].SetActive(true);
						currentLiana = 14;
						break;
					default:
						prefabInstance.GetComponent<Card>().lianaCard[countLianaCard-1].SetActive(true);
						currentLiana = countLianaCard;
						break;
					}
					for(int j = 0; j < countLianaCard; j++)
					{
						prefabInstance.GetComponent<Card>().lianaCard[j].GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
					}
					prefabInstance.GetComponent<UIButton>().enabled = false;
					NGUITools.SetActive(lianaBooster, true);
				}
				break;
			case StateCard.KeyGreen:
				{
					prefabInstance.GetComponent<Card>().keyCardGreen.SetActive(true);
					prefabInstance.GetComponent<Card>().keyCardGreen.GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
				}
				break;
			case StateCard.KeyPink:
				{
					prefabInstance.GetComponent<Card>().keyCardPink.SetActive(true);
					prefabInstance.GetComponent<Card>().keyCardPink.GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
				}
				break;
			case StateCard.KeyYellow:
				{
					prefabInstance.GetComponent<Card>().keyCardYellow.SetActive(true);
					prefabInstance.GetComponent<Card>().keyCardYellow.GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
				}
				break;
			case StateCard.KeyBlue:
				{
					prefabInstance.GetComponent<Card>().keyCardBlue.SetActive(true);
					prefabInstance.GetComponent<Card>().keyCardBlue.GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
				}
				break;
			case StateCard.LockGreen:
				{
					prefabInstance.GetComponent<Card>().lockCardGreen.SetActive(true);
					prefabInstance.GetComponent<Card>().lockCardGreen.GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
					prefabInstance.GetComponent<Card>().animLockCardGreen.GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
					prefabInstance.GetComponent<UIButton>().enabled = false;
					NGUITools.SetActive(lockBooster, true);
				}
				break;
			case StateCard.LockPink:
				{
					prefabInstance.GetComponent<Card>().lockCardPink.SetActive(true);
					prefabInstance.GetComponent<Card>().lockCardPink.GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
					prefabInstance.GetComponent<Card>().animLockCardPink.GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
					prefabInstance.GetComponent<UIButton>().enabled = false;
					NGUITools.SetActive(lockBooster, true);
				}
				break;
			case StateCard.LockYellow:
				{
					prefabInstance.GetComponent<Card>().lockCardYellow.SetActive(true);
					prefabInstance.GetComponent<Card>().lockCardYellow.GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
					prefabInstance.GetComponent<Card>().animLockCardYellow.GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
					prefabInstance.GetComponent<UIButton>().enabled = false;
					NGUITools.SetActive(lockBooster, true);
				}
				break;
			case StateCard.LockBlue:
				{
					prefabInstance.GetComponent<Card>().lockCardBlue.SetActive(true);
					prefabInstance.GetComponent<Card>().lockCardBlue.GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
					prefabInstance.GetComponent<Card>().animLockCardBlue.GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
					prefabInstance.GetComponent<UIButton>().enabled = false;
					NGUITools.SetActive(lockBooster, true);
				}
				break;
			}
			
			// Branch states form a contiguous range. A state value of 15 gives stage 2 and shows
			// branchCard[1], since the sprite index is the stage minus one.
			if(level.cards[i].state >= (StateCard.BranchUpLeft) && level.cards[i].state <= (StateCard.BranchFull))
			{
				int stateValue = (int)level.cards[i].state;
				currentBranch = countBranch = beginBranch = stateValue - 13;
				prefabInstance.GetComponent<Card>().branchCard[stateValue-14].SetActive(true);
				for(int j = 0; j < countBranchCard; j++)
				{
					prefabInstance.GetComponent<Card>().branchCard[j].GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
				}
				prefabInstance.GetComponent<UIButton>().enabled = false;
				NGUITools.SetActive(branchBooster, true);
			}
			
			if(level.cards[i].state >= (StateCard.ChainLeft) && level.cards[i].state <= (StateCard.ChainFull))
			{
				int stateValue = (int)level.cards[i].state;
				// Chain stages follow the same scheme with offset 21: the state value 23 gives
				// stage 2 and chainCard[1].
				currentChain = countChain = beginChain = stateValue - 21;
				prefabInstance.GetComponent<Card>().chainCard[stateValue-22].SetActive(true);
				for(int j = 0; j < countChainCard; j++)
				{
					prefabInstance.GetComponent<Card>().chainCard[j].GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
					prefabInstance.GetComponent<Card>().animChainCard[j].GetComponent<UIWidget>().depth = level.cards[i].layer * 2 + 1;
				}
				prefabInstance.GetComponent<UIButton>().enabled = false;
				NGUITools.SetActive(chainBooster, true);
			}
			
			// Cards on the grid and the right-open card are subtracted from the total later to get
			// the pack size.
			if(level.cards[i].row != RowCard.None || level.cards[i].column != ColumnCard.None || level.cards[i].status == StatusCard.RightOpen)
				countPutCard++;
			
			if(level.cards[i].under == UnderCard.GreenFay || level.cards[i].under == UnderCard.BlueFay || level.cards[i].under == UnderCard.RedFay)
				countPrizeCard++;
			
			// Every card starts on the pack position at scale 1.3. PutCards then moves the dealt
			// ones to their grid positions.
			prefabInstance.transform.parent = GameObject.Find("Content").transform;
			prefabInstance.transform.localScale = new Vector2(1.3f, 1.3f);
			prefabInstance.transform.localPosition = positionPackCards;
			
			// Drop and butterfly marks sit at the card's grid position with depth -1, under the
			// cards, so they show once the card above is gone.
			if(level.cards[i].under == UnderCard.Drop)
			{
				GameObject trackInstance = Instantiate(drop);

				trackInstance.name = "drop_" + i;
				trackInstance.GetComponent<UIWidget>().depth = -1;
				trackInstance.transform.parent = GameObject.Find("Content").transform;
				trackInstance.transform.localScale = new Vector2(1f, 1f);
				trackInstance.transform.localPosition = new Vector2((int)level.cards[i].column * offsetXPutCards + startXPutCards, (int)level.cards[i].row * -offsetYPutCards + startYPutCards);
				
				trackInstance = Instantiate(dropTrack);

				trackInstance.name = "dropTrack_" + i;
				trackInstance.GetComponent<UIWidget>().depth = -1;
				trackInstance.transform.parent = GameObject.Find("Content").transform;
				trackInstance.transform.localScale = new Vector2(1f, 1f);
				trackInstance.transform.localPosition = new Vector2((int)level.cards[i].column * offsetXPutCards + startXPutCards, (int)level.cards[i].row * -offsetYPutCards + startYPutCards);
			}
			else if(level.cards[i].under == UnderCard.BlueFay || level.cards[i].under == UnderCard.GreenFay || level.cards[i].under == UnderCard.RedFay)
			{
				GameObject trackInstance = Instantiate(butterflyTrack);

				trackInstance.name = "butterflyTrack_" + i;
				trackInstance.GetComponent<UIWidget>().depth = -1;
				trackInstance.transform.parent = GameObject.Find("Content").transform;
				trackInstance.transform.localScale = new Vector2(1f, 1f);
				trackInstance.transform.localPosition = new Vector2((int)level.cards[i].column * offsetXPutCards + startXPutCards, (int)level.cards[i].row * -offsetYPutCards + startYPutCards);
			}
			
			cardsLevel[i] = prefabInstance;
		}
		
		// Bonus cards are stacked on the bonus position with falling depth. The first one is the
		// current bonus card and gets the pack scale.
		bonusCardsLevel = new GameObject[level.bonusCards.Length];
		for(int i = 0; i < bonusCardsLevel.Length; i++)
		{
			if((int)level.bonusCards[i].card < 13)
				level.bonusCards[i].value = (int)level.bonusCards[i].card;
			else
				level.bonusCards[i].value = (int)level.bonusCards[i].card - 13; 
			
			GameObject prefabInstance = Instantiate(card);
			prefabInstance.name = level.bonusCards[i].card.ToString();
			prefabInstance.GetComponent<UIWidget>().depth = bonusCardsLevel.Length + 100 - i;
			prefabInstance.GetComponent<Card>().numCard = i;
			prefabInstance.GetComponent<Card>().isBonusCard = true;
			prefabInstance.GetComponent<UISprite>().spriteName = level.bonusCards[i].card.ToString() + "_";
			prefabInstance.transform.parent = GameObject.Find("Content").transform;
			prefabInstance.transform.localScale = new Vector2(1f, 1f);
			prefabInstance.transform.localPosition = positionBonusCards;
			
			if(i == 0)
			{
				currentBonusCard = i;
				currentBonusCardObj = prefabInstance;
				currentBonusCardObj.transform.localScale = scalePackCards;
			}
			
			bonusCardsLevel[i] = prefabInstance;
		}
		// With no bonus cards, -1 and null mark the empty stack; VerifyEndLevel then uses 100, a
		// value no card can be adjacent to.
		if(level.bonusCards.Length == 0)
		{
			currentBonusCard = -1;
			currentBonusCardObj = null;
		}
		
		// Runs after the obstacle loop so the booster cost sprites match the boosters just made
		// visible.
		StateBoster();
		
		
		// The backup, next and turn magic cards appear from level 7 on, except on level 12. The
		// free magic card appears from level 12 on.
		if(CurrentLevel > 6 & CurrentLevel != 12)
		{
			NGUITools.SetActive(backupMagicCard, true);
			NGUITools.SetActive(nextMagicCard, true);
			NGUITools.SetActive(turnMagicCard, true);
		}
		else
		{
			NGUITools.SetActive(backupMagicCard, false);
			NGUITools.SetActive(nextMagicCard, false);
			NGUITools.SetActive(turnMagicCard, false);
		}		
		
		
		if(CurrentLevel > 11)
		{
			NGUITools.SetActive(freeMagicCard, true);
		}
		else
		{
			NGUITools.SetActive(freeMagicCard, false);
		}
		
		// Visible boosters are placed 230 apart to the right of JokerBooster. With the joker at x
		// = -400 and only bandage and lock visible, they land at -170 and 60.
		float posBoosterX = GameObject.Find("JokerBooster").transform.localPosition.x;
		if(bandageBooster.activeSelf)
		{
			posBoosterX += 230;
			bandageBooster.transform.localPosition = new Vector2(posBoosterX, bandageBooster.transform.localPosition.y);
		}
		if(lockBooster.activeSelf)
		{
			posBoosterX += 230;
			lockBooster.transform.localPosition = new Vector2(posBoosterX, lockBooster.transform.localPosition.y);
		}
		if(lianaBooster.activeSelf)
		{
			posBoosterX += 230;
			lianaBooster.transform.localPosition = new Vector2(posBoosterX, lianaBooster.transform.localPosition.y);
		}
		if(branchBooster.activeSelf)
		{
			posBoosterX += 230;
			branchBooster.transform.localPosition = new Vector2(posBoosterX, branchBooster.transform.localPosition.y);
		}
		if(chainBooster.activeSelf)
		{
			posBoosterX += 230;
			chainBooster.transform.localPosition = new Vector2(posBoosterX, chainBooster.transform.localPosition.y);
		}
		if(backupMagicCard.activeSelf)
		{
			posBoosterX += 230;
			backupMagicCard.transform.localPosition = new Vector2(posBoosterX, backupMagicCard.transform.localPosition.y);
		}
		if(nextMagicCard.activeSelf)
		{
			posBoosterX += 230;
			nextMagicCard.transform.localPosition = new Vector2(posBoosterX, nextMagicCard.transform.localPosition.y);
		}
		if(turnMagicCard.activeSelf)
		{
			posBoosterX += 230;
			turnMagicCard.transform.localPosition = new Vector2(posBoosterX, turnMagicCard.transform.localPosition.y);
		}
		if(freeMagicCard.activeSelf)
		{
			posBoosterX += 230;
			freeMagicCard.transform.localPosition = new Vector2(posBoosterX, freeMagicCard.transform.localPosition.y);
		}
		
		// Pack size is what is not dealt: 52 cards with 35 dealt leave 17.
		countPackCard = level.cards.Length - countPutCard;
		ShowCountPackCards();
		countBonusCard = bonusCardsLevel.Length;
		ShowCountBonusCards();
		
		// Dealing blocks every card first. The action panel opens after the board is built.
		PutCards();
		
		OpenActionPanel();
	}
	
	/// <summary>
	/// Each frame handles three jobs: a pending life answer, a pending gold answer and the offer
	/// timer. The Escape key then closes a tutorial or opens the exit window.
	/// </summary>
	void Update()
	{
		if(!lifeData)
		{
			int data = SocialManager.Instance.life;
			int timerData = SocialManager.Instance.life_timer;
			// -1 means the life answer has not arrived, so the check repeats next frame.
			if(data != -1)
			{
				if(wndLevelContainer.activeSelf)
				{
					GameObject.Find("Bottle").GetComponent<UISprite>().spriteName = "bottle_" + data;
				}
				
				// The countdown is stopped before it is set again from the fresh timer value, so
				// only the restarted instance counts.
				StopCoroutine(coroutineTimer);
				
				// A timer of 0 means lives are full: the countdown label is hidden and the
				// buy-life button is disabled.
				if(timerData == 0)
				{
					lifeTimerLabel.alpha = 0;
					lifeTimerFull.alpha = 1;
					UIButton liveButton = GameObject.Find("LifeButton").GetComponent<UIButton>();
					liveButton.normalSprite = "plus_button_disabled";
					liveButton.isEnabled = false;
					secondsTimer = 0;
				}
				else
				{
					lifeTimerFull.alpha = 0;
					lifeTimerLabel.alpha = 1;
					
					secondsTimer = timerData;
					lifeTimerLabel.text = string.Format("{0:00}:{1:00}", (int)secondsTimer / 60, (int)secondsTimer % 60);
					StartCoroutine(coroutineTimer);
				}
				
				// After a loss, the end window waits for this life answer. EndLevelExt is then
				// called with lifeDataWinner false, so it opens the lose window.
				if(lifeDataEnd)
				{
					lifeDataEnd = false;
					EndLevelExt();
				}
				
				lifeData = true;
			}
		}
		
		if(!goldData)
		{
			int data =  SocialManager.Instance.gold;
			if(data != -1)
			{
				GameObject.Find("MoneyLabel").GetComponent<UILabel>().text = SocialManager.Instance.gold.ToString();
				
				goldData = true;
				
				// A gold refresh also asks for life data, unless a request is already pending or a
				// loss is waiting for its answer.
				if(lifeData && !lifeDataEnd)
				{
					SocialManager.Instance.LifeData(0);
					lifeData = false;
				}
				
				StateBoster();
			}
		}
		
		// The offer timer is checked every frame, in the same way as the life data.
		UpdateActionTimer();
		
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			// While the tutorial is showing, Escape only closes it, and only when ClosingByCard is
			// false for this level; the exit window never opens then.
			if(tutorial.container.activeSelf)
			{
				if(tutorial.isTutorialActive && !tutorial.ClosingByCard(CurrentLevel))
					tutorial.CloseTutorial();
				return;
			}
			
			// The exit window opens only when no shop or popup is open.
			if(gameObject != null && !GameManager.is_shop && !GameManager.is_popup && !GameManager.is_second_popup)
			{
				ExitLevelWindow();
			}
		}
	}
	
	/// <summary>
	/// Ticks roughly once a second, 0.97 seconds, and queues the next tick by starting a new run of
	/// itself.
	/// </summary>
	IEnumerator TimerLife()
	{
		yield return new WaitForSeconds(0.97f);
		
		if(secondsTimer > 0)
		{
			secondsTimer--;
			lifeTimerLabel.text = string.Format("{0:00}:{1:00}", (int)secondsTimer / 60, (int)secondsTimer % 60);
			
			// Every 30 seconds of countdown, except at 600, fresh life data is requested, for
			// example at 570 but not at 600. A pending request or a waiting loss skips it.
			if((int)secondsTimer % 30 == 0 && (int)secondsTimer != 600 && lifeData && !lifeDataEnd)
			{
				SocialManager.Instance.LifeData(0);
				lifeData = false;
			}
		}
		
		StartCoroutine(TimerLife());
	}
	
	/// <summary>
	/// Consumes the answer to an offer-timer request. A timer of 0 resets the first offer's code to
	/// "0"; any other value is split into h:mm:ss, so 3725 shows "1:02:05", on every label that
	/// exists.
	/// </summary>
	public void UpdateActionTimer()
	{
		if(!actData)
		{
			int data = SocialManager.Instance.action_timer;
			if(data != -1)
			{
				StopCoroutine(actCoroutineTimer);
				
				if(data == 0)
				{
					SocialManager.Instance.ActionData["0"].Code = "0";
				}
				else
				{
					actSecondsTimer = data;
					int h = (int)actSecondsTimer / (60 * 60);
					int m = ((int)actSecondsTimer - h * 60 * 60) / 60;
					int s = (int)actSecondsTimer % 60;
					GameObject LabelAct = GameObject.Find("TimerBeginner");
					if(LabelAct)
						LabelAct.GetComponent<UILabel>().text = string.Format("{0:0}:{1:00}:{2:00}", h, m, s);
					
					GameObject LabelActLose = GameObject.Find("TimerLoseWnd");
					if(LabelActLose)
						LabelActLose.GetComponent<UILabel>().text = string.Format("{0:0}:{1:00}:{2:00}", h, m, s);
				}
				
				// The countdown is started only after the first answer arrives, since
				// InitActionTimer only creates it.
				StartCoroutine(actCoroutineTimer);
				
				actData = true;
			}
		}
	}
	
	/// <summary>
	/// Ticks about once a second. After 300 ticks it asks for a fresh timer; otherwise it counts
	/// down and asks again at each whole minute.
	/// </summary>
	IEnumerator TimerAction()
	{
		yield return new WaitForSeconds(0.97f);
		actSecondsTimerListener++;
		
		if(actSecondsTimerListener >= 60 * 5 && actData)
		{
			SocialManager.Instance.ActionTimer();
			actData = false;
			actSecondsTimerListener = 0;
		}
		else if(actSecondsTimer > 0)
		{
			actSecondsTimer--;
			int h = (int)actSecondsTimer / (60 * 60);
			int m = ((int)actSecondsTimer - h * 60 * 60) / 60;
			int s = (int)actSecondsTimer % 60;
			
			GameObject LabelAct = GameObject.Find("TimerBeginner");
			if(LabelAct)
				LabelAct.GetComponent<UILabel>().text = string.Format("{0:0}:{1:00}:{2:00}", h, m, s);
			
			GameObject LabelActLose = GameObject.Find("TimerLoseWnd");
			if(LabelActLose)
				LabelActLose.GetComponent<UILabel>().text = string.Format("{0:0}:{1:00}:{2:00}", h, m, s);
			
			if((int)actSecondsTimer % 60 == 0 && actData)
			{
				SocialManager.Instance.ActionTimer();
				actData = false;
			}
		}
		
		StartCoroutine(TimerAction());
	}
	
	/// <summary>
	/// Creates the countdown enumerator and sends the first request. UpdateActionTimer starts the
	/// countdown when the answer comes.
	/// </summary>
	void InitActionTimer()
	{
		actSecondsTimer = 0;
		actSecondsTimerListener = 0;
		actCoroutineTimer = TimerAction();
		SocialManager.Instance.ActionTimer();
		actData = false;
	}
	
	/// <summary>
	/// Coming back to the app refreshes life data unless a request is pending or a loss is waiting.
	/// </summary>
	void OnApplicationFocus(bool focusStatus) 
	{
		if(focusStatus && lifeData && !lifeDataEnd)
		{
			SocialManager.Instance.LifeData(0);
			lifeData = false;
		}
	}
	
	/// <summary>
	/// Undoes what RunLevel built: Content's children, the magic-card flags and areas, the level
	/// animations, the stars and the obstacle boosters. The life labels it hides must have been
	/// found by RunLevel first.
	/// </summary>
	public void ClearLevel(bool background = false)
	{
		if(background)
		{
			GameObject Background = GameObject.Find("LevelBackground");
			Background.GetComponent<SpriteRenderer>().sprite = null;
		}
		
		// GetComponentsInChildren includes the root itself, so the root is filtered out by name
		// and only its children are destroyed.
		Transform[] obj = GameObject.Find("Content").transform.GetComponentsInChildren<Transform>(true);
		lifeTimerFull.alpha = 0;
		lifeTimerLabel.alpha = 0;
		lifeTimerLabel.text = string.Empty;
		
		var itemsContent =
            from Transform objs in obj
            where objs.name != "Content"
            select objs;
		
		foreach(Transform items in itemsContent)
		{
			Destroy(items.gameObject); 
		}
		
		// Every magic-card flag is cleared, so the next level starts with none active.
		for(int i = 0; i < SocialManager.Instance.is_magic.Length; i++)
		{
			if(SocialManager.Instance.is_magic[i])
				SocialManager.Instance.is_magic[i] = false;
		}
		
		if(magicNextCard.activeSelf)
		{
			magicNextCard.SetActive(false);
		}
		
		// The backup area's children are destroyed, but the area itself is only deactivated so it
		// can be reused.
		if(magicBackupCard.activeSelf)
		{
			Transform[] objBackup = magicBackupCard.transform.GetComponentsInChildren<Transform>(true);
			var itemsBackup =
           		from Transform objs in objBackup
            	where objs.name != magicBackupCard.name
            	select objs;
		
			foreach(Transform items in itemsBackup)
			{
				Destroy(items.gameObject); 
			}
            
			deferred = false;
			magicBackupCard.SetActive(false);
		}
		
		Transform[] objAnimation = GameObject.Find("LevelAnimations").transform.GetComponentsInChildren<Transform>(true);
		var itemsAnimation =
            from Transform objs in objAnimation
            where objs.name != "LevelAnimations"
            select objs;

		foreach(Transform items in itemsAnimation)
		{
			Destroy(items.gameObject); 
		}
		
		GameObject.Find("OneStar").GetComponent<UISprite>().spriteName = "star_4_disabled";
		GameObject.Find("TwoStar").GetComponent<UISprite>().spriteName = "star_4_disabled";
		GameObject.Find("TwoStar2").GetComponent<UISprite>().spriteName = "star_4_disabled";
		GameObject.Find("ThreeStar").GetComponent<UISprite>().spriteName = "star_4_disabled";
		GameObject.Find("ThreeStar2").GetComponent<UISprite>().spriteName = "star_4_disabled";
		GameObject.Find("ThreeStar3").GetComponent<UISprite>().spriteName = "star_4_disabled";
		
		bandageBooster.transform.Find("Blik").GetComponent<UI2DSprite>().alpha = 1;
		lockBooster.transform.Find("Blik").GetComponent<UI2DSprite>().alpha = 1;
		lianaBooster.transform.Find("Blik").GetComponent<UI2DSprite>().alpha = 1;
		branchBooster.transform.Find("Blik").GetComponent<UI2DSprite>().alpha = 1;
		chainBooster.transform.Find("Blik").GetComponent<UI2DSprite>().alpha = 1;
		
		// Colliders and shines are set back on before hiding, so a booster that was blocked during
		// this level works again next time.
		bandageBooster.GetComponent<BoxCollider>().enabled = true;
		lockBooster.GetComponent<BoxCollider>().enabled = true;
		lianaBooster.GetComponent<BoxCollider>().enabled = true;
		branchBooster.GetComponent<BoxCollider>().enabled = true;
		chainBooster.GetComponent<BoxCollider>().enabled = true;
		
		NGUITools.SetActive(bandageBooster, false);
		NGUITools.SetActive(lockBooster, false);
		NGUITools.SetActive(lianaBooster, false);
		NGUITools.SetActive(branchBooster, false);
		NGUITools.SetActive(chainBooster, false);

		actionPanel.SetActive(false);

		animationLevel.SetActive(false);
		wndLevelContainer.SetActive(false);
	}
	
	/// <summary>
	/// Swaps the card names of random pairs in place. Rows, columns, layers and states stay, so
	/// only the faces move; a pair is skipped when either card is a joker.
	/// </summary>
	public void MixCards()
	{
		int swapIndex;
		NameCard temp;
		for(int i = 0; i < level.cards.Length; i++)
		{
			swapIndex = UnityEngine.Random.Range(0, level.cards.Length - 1);
			
			if(level.cards[i].card != NameCard.CardJoker && level.cards[swapIndex].card != NameCard.CardJoker)
			{
				temp = level.cards[i].card;
				level.cards[i].card = level.cards[swapIndex].card;
				level.cards[swapIndex].card = temp;
			}
		}
	}
	
	/// <summary>
	/// Each grid card is dealt to its grid position and the right-open card to the right slot. The
	/// delay grows with the index, so card 10 leaves after 0.2 seconds.
	/// </summary>
	private void PutCards()
	{
		BlockCards(true);
		
		for(int i = 0; i < cardsLevel.Length; i++)
		{
			if(level.cards[i].row != RowCard.None || level.cards[i].column != ColumnCard.None)
			{
				int posCardX = (int)level.cards[i].column * offsetXPutCards + startXPutCards;
				int posCardY = (int)level.cards[i].row * -offsetYPutCards + startYPutCards;
				
				StartCoroutine(PutCard(cardsLevel[i], posCardX, posCardY, delayPutCard * i));
			}
			else if(level.cards[i].status == StatusCard.RightOpen)
			{
				StartCoroutine(PutCard(cardsLevel[i], (int)positionRightCards.x, (int)positionRightCards.y, delayPutCard * i, true));
			}
		}
	}
	
	/// <summary>
	/// The wait includes a fixed 0.1 seconds, so even card 0 leaves slightly after setup. Only grid
	/// cards shrink to scale 1, and the right-open card keeps the pack scale.
	/// </summary>
	private IEnumerator PutCard(GameObject card, int targetPosX, int targetPosY, float delay, bool rightOpen = false)
	{
		yield return new WaitForSeconds(delay + 0.1f);
		
		TweenPosition.Begin(card, speedPutCards, new Vector3(targetPosX, targetPosY, 0));
		
		if(!rightOpen)
			TweenScale.Begin(card, speedPutCards, new Vector3(1f, 1f, 1f));
		
		UIPlaySound[] sound = card.GetComponents<UIPlaySound>();
		foreach(UIPlaySound st in sound)
		{
			if(st.audioClip.name == "cards")
			{
				st.Play();
			}
		}
		// The right-open card is turned face up on arrival. The tutorial and the turn and free
		// magic cards are set up only then, after the board is in place.
		if(rightOpen)
		{
			card.GetComponent<Card>().OpenCard();
			card.transform.localScale = scalePackCards;
			
			if(!exitLevel && SocialManager.Instance.LevelTutorial(CurrentLevel) && !SocialManager.Instance.is_magic[3])
				tutorial.OpenTutorial();
			
			gameObject.GetComponent<MagicCardUsing>().InitMagicTurnCard();
			gameObject.GetComponent<MagicCardUsing>().InitMagicFreeCard();
		}
		else
		{
			// Grid cards get their shadow one depth below the card.
			card.GetComponent<Card>().shadow.SetActive(true);
			card.GetComponent<Card>().shadow.GetComponent<UIWidget>().depth = card.GetComponent<UIWidget>().depth - 1;
		}
	}
	
	/// <summary>
	/// With allCards false, only cards with a row or column are blocked and pack cards keep their
	/// state. Bonus cards are blocked in both cases.
	/// </summary>
	public void BlockCards(bool allCards = false)
	{
		for(int i = 0; i < level.cards.Length; i++)
		{
			if(level.cards[i].row != RowCard.None || level.cards[i].column != ColumnCard.None || allCards)
				cardsLevel[i].GetComponent<UIButton>().enabled = false;
		}
		
		for(int i = 0; i < level.bonusCards.Length; i++)
		{
			bonusCardsLevel[i].GetComponent<UIButton>().enabled = false;
		}
	}
	
	/// <summary>
	/// Each booster shows an active or greyed cost from the current gold. A booster flagged as
	/// blocked also loses its shine and collider, so it can no longer be pressed.
	/// </summary>
	public void StateBoster()
	{
		if(SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_CARDS)
			cardsBooster.transform.Find("Cost").GetComponent<UISprite>().spriteName = "booster_cost";
		else
			cardsBooster.transform.Find("Cost").GetComponent<UISprite>().spriteName = "booster_cost_disabled";
		
		if(SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_JOKER)
			jokerBooster.transform.Find("Cost").GetComponent<UISprite>().spriteName = "booster_cost";
		else
			jokerBooster.transform.Find("Cost").GetComponent<UISprite>().spriteName = "booster_cost_disabled";
		
		if(!bandageBoosterBlock && SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_BANDAGE)
			bandageBooster.transform.Find("Cost").GetComponent<UISprite>().spriteName = "booster_cost";
		else
		{
			bandageBooster.transform.Find("Cost").GetComponent<UISprite>().spriteName = "booster_cost_disabled";
			if(bandageBoosterBlock)
			{
				bandageBooster.transform.Find("Blik").GetComponent<UI2DSprite>().alpha = 0;
				bandageBooster.GetComponent<BoxCollider>().enabled = false;
			}
		}
		
		if(!lockBoosterBlock && SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_LOCK)
			lockBooster.transform.Find("Cost").GetComponent<UISprite>().spriteName = "booster_cost";
		else
		{
			lockBooster.transform.Find("Cost").GetComponent<UISprite>().spriteName = "booster_cost_disabled";
			if(lockBoosterBlock)
			{
				lockBooster.transform.Find("Blik").GetComponent<UI2DSprite>().alpha = 0;
				lockBooster.GetComponent<BoxCollider>().enabled = false;
			}
		}
		
		if(!lianaBoosterBlock && SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_LIANA)
			lianaBooster.transform.Find("Cost").GetComponent<UISprite>().spriteName = "booster_cost";
		else 
		{
			lianaBooster.transform.Find("Cost").GetComponent<UISprite>().spriteName = "booster_cost_disabled";
			if(lianaBoosterBlock)
			{
				lianaBooster.transform.Find("Blik").GetComponent<UI2DSprite>().alpha = 0;
				lianaBooster.GetComponent<BoxCollider>().enabled = false;
			}
		}
		
		if(!branchBoosterBlock && SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_BRANCH)
			branchBooster.transform.Find("Cost").GetComponent<UISprite>().spriteName = "booster_cost";
		else
		{
			branchBooster.transform.Find("Cost").GetComponent<UISprite>().spriteName = "booster_cost_disabled";
			if(branchBoosterBlock)
			{
				branchBooster.transform.Find("Blik").GetComponent<UI2DSprite>().alpha = 0;
				branchBooster.GetComponent<BoxCollider>().enabled = false;
			}
		}
		
		if(!chainBoosterBlock && SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_CHAIN)
			chainBooster.transform.Find("Cost").GetComponent<UISprite>().spriteName = "booster_cost";
		else
		{
			chainBooster.transform.Find("Cost").GetComponent<UISprite>().spriteName = "booster_cost_disabled";
			if(chainBoosterBlock)
			{
				chainBooster.transform.Find("Blik").GetComponent<UI2DSprite>().alpha = 0;
				chainBooster.GetComponent<BoxCollider>().enabled = false;
			}
		}
		
		// The four magic cards refresh their own info in the same pass.
		backupMagicCard.GetComponent<MagicCardLevel>().UpdateMagicCardInfo();
		nextMagicCard.GetComponent<MagicCardLevel>().UpdateMagicCardInfo();
		turnMagicCard.GetComponent<MagicCardLevel>().UpdateMagicCardInfo();
		freeMagicCard.GetComponent<MagicCardLevel>().UpdateMagicCardInfo();
	}
	
	/// <summary>
	/// Called with a booster's name after use. When no card with that booster's obstacle remains,
	/// the booster is flagged as blocked, and StateBoster disables it.
	/// </summary>
	public void BlockBoster(string name = "")
	{
		bool noneLeft = true;
		switch(name)
		{
		case "BandageBooster":
			for(int i = 0; i < level.cards.Length; i++)
			{
				if(level.cards[i].state == StateCard.Bandage)
				{
					noneLeft = false;
				}
			}
			if(noneLeft)
				bandageBoosterBlock = true;
			break;
		case "LockBooster":
			for(int i = 0; i < level.cards.Length; i++)
			{
				// The lock booster counts plain locks and the whole KeyGreen to LockBlue range, so
				// coloured keys keep it available too.
				if(level.cards[i].state == StateCard.Lock || (level.cards[i].state >= StateCard.KeyGreen && level.cards[i].state <= StateCard.LockBlue))
				{
					noneLeft = false;
				}
			}
			if(noneLeft)
				lockBoosterBlock = true;
			break;
		case "LianaBooster":
			for(int i = 0; i < level.cards.Length; i++)
			{
				if(level.cards[i].state == StateCard.Liana)
				{
					noneLeft = false;
				}
			}
			if(noneLeft)
				lianaBoosterBlock = true;
			break;
		case "BranchBooster":
			for(int i = 0; i < level.cards.Length; i++)
			{
				if(level.cards[i].state >= StateCard.BranchUpLeft && level.cards[i].state <= StateCard.BranchFull)
				{
					noneLeft = false;
				}
			}
			if(noneLeft)
				branchBoosterBlock = true;
			break;
		case "ChainBooster":
			for(int i = 0; i < level.cards.Length; i++)
			{
				if(level.cards[i].state >= StateCard.ChainLeft && level.cards[i].state <= StateCard.ChainFull)
				{
					noneLeft = false;
				}
			}
			if(noneLeft)
				chainBoosterBlock = true;
			break;	
		}

		StateBoster();
	}

	/// <summary>
	/// Shows a shine only after the given delay, so it appears after the deal has begun.
	/// </summary>
	public IEnumerator DelayBlik(GameObject blik, float delay = 1.4f)
	{
		yield return new WaitForSeconds(delay);
		blik.SetActive(true);
	}
	
	/// <summary>
	/// Stars follow the level's thresholds: with 5000, 10000 and 15000, a score of 11000 gives 2
	/// stars and 4999 gives 0.
	/// </summary>
	public int GetStars()
	{
		int stars = 0;
		if(Score >= level.progress3Star)
			stars = 3;
		else if(Score >= level.progress2Star)
			stars = 2;
		else if(Score >= level.progress1Star)
			stars = 1;
		
		return stars;
	}
	
	/// <summary>
	/// Scores one card taken from the field. Steps is raised first, so the combo checks and the
	/// per-card points see the new run length.
	/// </summary>
	public void CalculationScore(int numCard)
	{
		int scoreAdd = 0;
		
		// A fay card pays the current scoreBonus instead of the run points, and the next fay pays
		// 500 more.
		if(level.cards[numCard].under == UnderCard.GreenFay || level.cards[numCard].under == UnderCard.BlueFay || level.cards[numCard].under == UnderCard.RedFay)
		{
			scoreAdd = scoreBonus;
			scoreBonus += 500;
			countPrizeCard--;
		}
		
		if(level.cards[numCard].type == TypeCard.Blue)
		{
			cardBlue = 1;
			cardBlueCombo = true;
		}
		
		// Steps is the current run. maxCombo keeps the longest run of the attempt, and that is
		// what the combo goals check.
		Steps++;
		
		if(maxCombo < Steps)
			maxCombo = Steps;
	
		// The blue combo counts only when a blue card was scored in this run and the longest run
		// has reached level.combo. Its message shows at most once.
		if(level.comboBlue && maxCombo >= level.combo && cardBlueCombo)
		{
			comboBlue = true;
			if(!isCombo)
			{
				GameObject.Find("MessageWindow").GetComponent<MessageActivate>().ShowMessage(MessageActivate.Message.BlueCardCombo);
				isCombo = true;
			}
		}
		
		// The plain combo message fires only at the exact moment maxCombo equals the goal, and
		// only if no combo message has shown yet.
		if(!isCombo && maxCombo == level.combo)
		{
			GameObject.Find("MessageWindow").GetComponent<MessageActivate>().ShowMessage(MessageActivate.Message.Combo);
			isCombo = true;
		}

		// Run points grow with the run: the third card in a row pays 3 * 50 + 50 = 200.
		if(scoreAdd == 0)
		{
			scoreAdd = Steps * 50 + 50;
		}
		
		Score += scoreAdd;
		
		// The laid-card count drops by one per scored card.
		countPutCard--;
		
		CalculationProgress();
		
		ShowHUDText(numCard, scoreAdd.ToString());
		
		ShowScore();
		ShowProgress();
	}
	
	/// <summary>
	/// Restores every scoring field saved before a move, then recomputes the bar. Star flags are
	/// not touched, so stars already earned do not animate again.
	/// </summary>
	public void CalculationScoreUndo(UndoData undoData)
	{
		scoreBonus = undoData.scoreBonus;
		countPrizeCard = undoData.countPrizeCard;
		cardBlue = undoData.cardBlue;
		cardBlueCombo = undoData.cardBlueCombo;
		Steps = undoData.steps;
		maxCombo = undoData.maxCombo;
		comboBlue = undoData.comboBlue;
		isCombo = undoData.isCombo;
		Score = undoData.score;
		
		CalculationProgress();
		ShowScore();
		ShowProgress();
	}
	
	/// <summary>
	/// Maps Score piecewise onto the bar. With thresholds 5000, 10000 and 15000: 2500 gives 0.1005,
	/// 7500 gives 0.3365 and 12500 gives 0.736.
	/// </summary>
	public void CalculationProgress()
	{

		if(Score <= level.progress1Star)
		{
			progress = (Score * progressRange1) / level.progress1Star;
		}
		else if(Score <= level.progress2Star)
		{
			// Inside the second band, the share of the band already reached is scaled to the bar
			// span between the first and second star and added to the first star's position.
			progress = (((Score - level.progress1Star) * (progressRange2 - progressRange1))/(level.progress2Star - level.progress1Star))+progressRange1;
		}
		else
		{
			progress = (((Score - level.progress2Star) * (1.0f - progressRange2))/(level.progress3Star - level.progress2Star))+progressRange2;
		}
	}
	
	/// <summary>
	/// Drawing from the pack breaks the run and the blue combo. The pack count stops at zero.
	/// </summary>
	public void ResetSteps()
	{
		Steps = 0;
		cardBlueCombo = false;
		
		if(countPackCard > 0) 
			countPackCard --;
	}
	
	/// <summary>
	/// Decides after a move whether the level ends. It returns true when ExitLevel was called, and
	/// false when play goes on or a held backup card delays a loss.
	/// </summary>
	public bool VerifyEndLevel()
	{
		bool hasMove = false;

		for(int i = 0; i < level.cards.Length; i++)
		{
			// Only clickable grid cards are tested, since only they can be played.
			if(level.cards[i].row != RowCard.None || level.cards[i].column != ColumnCard.None)
			{
				if((cardsLevel[i].GetComponent<UIButton>().enabled))
				{
					int valueCard = level.cards[i].value;
					int valueCurCard = level.cards[currentCard].value;
					int valueCurBonus;

					// With no bonus card, the value 100 is used, which no card value can be
					// adjacent to.
					if(currentBonusCard == -1)
					{
						valueCurBonus = 100;
					}
					else
					{
						valueCurBonus = level.bonusCards[currentBonusCard].value;
					}
					
					// A move exists when values differ by 1, or by 12 where the ranks wrap from 0
					// to 12, against the current card or the bonus card. A joker value of 13 on
					// any side also counts.
					if((valueCard - valueCurCard == 1 || valueCard - valueCurCard == -1 || valueCard - valueCurCard == 12 || valueCard - valueCurCard == -12) || (valueCard - valueCurBonus == 1 || valueCard - valueCurBonus == -1 || valueCard - valueCurBonus == 12 || valueCard - valueCurBonus == -12) || valueCard == 13 || valueCurCard == 13 || valueCurBonus == 13)
					{
						hasMove = true;
					}
				}
			}
		}
		
		// A loss is either no moves with an empty pack while fays remain, or all fays collected
		// with the blue card, combo or blue combo goal still unmet.
		if(!hasMove && countPackCard == 0 && countPrizeCard != 0 
		   || countPrizeCard == 0 && cardBlue < 0 
		   || countPrizeCard == 0 && level.combo != 0 && maxCombo < level.combo 
		   || countPrizeCard == 0 && level.comboBlue && !comboBlue)
		{
			// A loss only ends the level while no backup card is held (backupCard == -1). While
			// one is held the level goes on, neither lost nor won: taking it back checks again.
			if(backupCard == -1)
			{
				if(SocialManager.Instance.stars[CurLevel] == 0)
					GameManager.Instance.numberFailedAttempts++;
				
				ExitLevel(-1);
				return true;
			}
			return false;
		}
		
		// Every fay collected with all goals met is a win. Each card still on the grid adds 2000
		// if it is a joker and 300 otherwise, each with its own floating text.
		if(countPrizeCard == 0)
		{
			int bonus = 0;
			
			GameManager.Instance.numberFailedAttempts = 0;
			
			for(int i = 0; i < level.cards.Length; i++)
			{
				if(level.cards[i].row != RowCard.None || level.cards[i].column != ColumnCard.None)
				{
					if(level.cards[i].card == NameCard.CardJoker)
					{
						bonus = 2000;
					}
					else
					{
						bonus = 300;
					}
					
					Score += bonus;
					
					CalculationProgress();
					ShowHUDText(i, bonus.ToString());
					ShowScore();
					ShowProgress();
				}
			}

			// All cards are blocked before the win coroutine starts, so no more moves can be made.
			BlockCards(true);
			ExitLevel(1);
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// 1 is a win and ends after 0.1 seconds. -1 with fays left offers a continue. Any other call
	/// checks every goal itself and ends as a win or a loss.
	/// </summary>
	public void ExitLevel(int state = 0)
	{
		if(state == 1)
		{
			winnerFlag = true;
			StartCoroutine(EndLevel(true, 0.1f));
		}
		else if(state == (-1) && countPrizeCard != 0)
		{
			// A continue is offered only while fays remain; a loss with all fays taken goes
			// straight to the lose path.
			ContinueLevel();
		}
		else
		{
			// All four goals must hold: no fays left, no unscored blue card, the combo reached if
			// one is set, and the blue combo reached if required.
			if(countPrizeCard == 0 && cardBlue >= 0 && ((level.combo == 0) || (level.combo != 0 && maxCombo >= level.combo)) && (!level.comboBlue || (level.comboBlue && comboBlue)))
			{
				StartCoroutine(EndLevel(true));
			}
			else
			{
				StartCoroutine(EndLevel());
			}
		}
	}
	
	/// <summary>
	/// Opens the continue window and shows the offer for the current loss count; the count rises
	/// after each loss up to 4.
	/// </summary>
	private void ContinueLevel()
	{
		GameObject wnd = Instantiate(wndContinue);
		wnd.transform.parent = GameObject.Find("UI Root").transform;
		wnd.transform.localScale = new Vector3(1,1,1);
		wnd.transform.position = new Vector3(0, 0, 0);
		wnd.SetActive(true);
		wnd.GetComponent<WindowAnimation>().OpenWindow();
		
		wnd.GetComponent<ExitLevel>().packs[countLose].SetActive(true);
		if(countLose < 4)
			countLose++;
	}
	
	/// <summary>
	/// A win opens its window at once. A loss marks a pending life update and waits; Update opens
	/// the lose window when that answer comes.
	/// </summary>
	private IEnumerator EndLevel(bool winner = false, float delay = 0)
	{
		yield return new WaitForSeconds(delay);
		
		lifeDataWinner = winner;
		if(winner)
		{
			EndLevelExt();
		}
		else
		{
			// lifeData is set true first so no other life request starts before EndLevelLose sends
			// its own.
			lifeData = true;
			lifeDataEnd = true;
			StartCoroutine(EndLevelLose());
		}
	}
	
	private IEnumerator EndLevelLose()
	{
		yield return new WaitForSeconds(1f);
		
		SocialManager.Instance.LifeData(-1);
		lifeData = false;
	}
	
	/// <summary>
	/// Opens the win calculation or the lose window. Nothing opens while a winner, win calculation
	/// or lose window already exists, so repeated calls show only one.
	/// </summary>
	private void EndLevelExt()
	{
		if(GameObject.Find(wndWinner.name + "(Clone)") == null && GameObject.Find(wndWinnerCalculation.name + "(Clone)") == null && GameObject.Find(wndLose.name + "(Clone)") == null)
		{
			if(lifeDataWinner)
			{
				GameManager.Instance.AddWindow(wndWinnerCalculation, false);
			}
			else
			{
				GameManager.Instance.AddWindow(wndLose, false);
			}
		}
		lifeDataWinner = false;
	}
	
	public void WinnerWindow()
	{
		// The level's best result is kept, locally and on the server, before the next level is
		// picked from the stars.
		SocialManager.Instance.stars[CurLevel] = Mathf.Max(SocialManager.Instance.stars[CurLevel], GetStars());
		SocialManager.Instance.points[CurLevel] = Mathf.Max(SocialManager.Instance.points[CurLevel], Score);
		SocialManager.Instance.UpdateData(CurrentLevel, SocialManager.Instance.stars[CurLevel], SocialManager.Instance.points[CurLevel]);
		// The won level is reported as the lose window reports a lost one.
		analytics.stars = GetStars();
		analytics.spent_gold = analytics.start_level_gold - SocialManager.Instance.gold;
		analytics.EndLevel(CurrentLevel, true);
		analytics.LevelUp(CurrentLevel);
		analytics.ResetParams();
		bool nextLevelSaved = false;
		for(int i = 0; i < SocialManager.Instance.stars.Length; i++)
		{
			// Saves the first level that has no stars as the next level. The nextLevelSaved flag makes
			// this happen only once.
			if(!nextLevelSaved && SocialManager.Instance.stars[i] == 0)
			{
				SocialManager.Instance.SaveNextLevel(i + 1);
				nextLevelSaved = true;
			}
		}

		// Level 5 opens the rate window instead of the winner window.
		if(CurrentLevel == 5)
			GameManager.Instance.AddWindow(wndRateUs, false);
		else
			GameManager.Instance.AddWindow(wndWinner, false);
	}
	
	/// <summary>
	/// Shows the points earned by one card as floating text above it. The names carry the card
	/// index, so the label child can be found by name.
	/// </summary>
	private void ShowHUDText(int numCard, string text)
	{
		GameObject prefabInstance = Instantiate(HUD); 
		prefabInstance.name = "HUD_" + numCard;
		// Child names get a card suffix to keep them unique.
		Transform[] obj = prefabInstance.transform.GetComponentsInChildren<Transform>(true);
		
		var itemsContent =
            from Transform objs in obj
            where objs.name != prefabInstance.name
            select objs;
		
		foreach(Transform items in itemsContent)
		{
			items.name = items.name + "_" + numCard;
			
			if(items.name == "HUDText_" + numCard)
			{
				HUDText objTop = items.GetComponent<HUDText>();
				objTop.Add(text, Color.white, 0f);
						
			}
		}
		
		// Placed 50 units above the card and at z -10, so the text sits in front of the cards.
		prefabInstance.transform.parent = GameObject.Find("Content").transform;
		prefabInstance.transform.localScale = new Vector2(1f, 1f);
		prefabInstance.transform.localPosition = new Vector3(cardsLevel[numCard].transform.localPosition.x, cardsLevel[numCard].transform.localPosition.y + 50, -10);
	}
	private void ShowScore()
	{
		GameObject.Find("ScoreLabel").GetComponent<UILabel>().text = Score.ToString();
	}
	
	/// <summary>
	/// Updates the pack counter label from countPackCard.
	/// </summary>
	public void ShowCountPackCards()
	{
		GameObject.Find("PackCardsLabel").GetComponent<UILabel>().text = countPackCard.ToString();
	}
	
	/// <summary>
	/// Hides the bonus counter's background when no bonus cards are left and shows the count
	/// otherwise.
	/// </summary>
	public void ShowCountBonusCards()
	{
		GameObject lbl = GameObject.Find("BonusCardsLabel");
		if(countBonusCard > 0)
		{
			lbl.transform.parent.gameObject.GetComponent<UISprite>().alpha = 1;
		}
		else
		{
			lbl.transform.parent.gameObject.GetComponent<UISprite>().alpha = 0;
		}
		lbl.GetComponent<UILabel>().text = countBonusCard.ToString();
	}
	
	/// <summary>
	/// Sets the bar and lights each star reached. The lit sprite is set on every call, but each
	/// star's tween and sound run only once per attempt.
	/// </summary>
	public void ShowProgress()
	{
		GameObject.Find("ProgressBar").GetComponent<UISlider>().value = progress;
		
		if(Score >= level.progress1Star)
		{
			GameObject.Find("OneStar").GetComponent<UISprite>().spriteName = "star_4_normal";
			// soundFlag1 guards the one-time tween and sound; each tween pulses forward and runs
			// back after 0.9 seconds.
			if(soundFlag1)
			{
				UITweener[] aTween = GameObject.Find("OneStar").GetComponents<UITweener>();
				foreach (UITweener tw in aTween)
				{
					if (tw.tweenGroup == 0) 
                    {
						tw.PlayForward();
						StartCoroutine(TweenReverse(tw));
					}
				}
				GameObject.Find("OneStar").GetComponent<UIPlaySound>().Play();
				soundFlag1 = false;
			}
		}
		
		if(Score >= level.progress2Star)
		{
			GameObject.Find("TwoStar").GetComponent<UISprite>().spriteName = "star_4_normal";
			GameObject.Find("TwoStar2").GetComponent<UISprite>().spriteName = "star_4_normal";
			if(soundFlag2)
			{
				UITweener[] aTween = GameObject.Find("TwoStar").GetComponents<UITweener>();
				foreach (UITweener tw in aTween)
				{
					if (tw.tweenGroup == 0) 
                    {
						tw.PlayForward();
						StartCoroutine(TweenReverse(tw));
					}
				}
				aTween = GameObject.Find("TwoStar2").GetComponents<UITweener>();
				foreach (UITweener tw in aTween)
				{
					if (tw.tweenGroup == 0) 
                    {
						tw.PlayForward();
						StartCoroutine(TweenReverse(tw));
					}
				}
				GameObject.Find("TwoStar").GetComponent<UIPlaySound>().Play();
				soundFlag2 = false;
			}
			
		}
		
		if(Score >= level.progress3Star)
		{
			GameObject.Find("ThreeStar").GetComponent<UISprite>().spriteName = "star_4_normal";
			GameObject.Find("ThreeStar2").GetComponent<UISprite>().spriteName = "star_4_normal";
			GameObject.Find("ThreeStar3").GetComponent<UISprite>().spriteName = "star_4_normal";
			if(soundFlag3)
			{
				UITweener[] aTween = GameObject.Find("ThreeStar").GetComponents<UITweener>();
				foreach (UITweener tw in aTween)
				{
					if (tw.tweenGroup == 0) 
                    {
						tw.PlayForward();
						StartCoroutine(TweenReverse(tw));
					}
				}
				aTween = GameObject.Find("ThreeStar2").GetComponents<UITweener>();
				foreach (UITweener tw in aTween)
				{
					if (tw.tweenGroup == 0) 
                    {
						tw.PlayForward();
						StartCoroutine(TweenReverse(tw));
					}
				}
				aTween = GameObject.Find("ThreeStar3").GetComponents<UITweener>();
				foreach (UITweener tw in aTween)
				{
					if (tw.tweenGroup == 0) 
                    {
						tw.PlayForward();
						StartCoroutine(TweenReverse(tw));
					}
				}
				GameObject.Find("ThreeStar").GetComponent<UIPlaySound>().Play();
				soundFlag3 = false;
			}
		}
	}
	
	/// <summary>
	/// Runs the tween back after 0.9 seconds, so the star pulses once.
	/// </summary>
	private IEnumerator TweenReverse(UITweener tw)
	{
		yield return new WaitForSeconds(0.9f);
		tw.PlayReverse();
	}
	
	/// <summary>
	/// Rebuilds the level title in the current language.
	/// </summary>
	public void LanguageRefresh()
	{
		GameObject.Find("NumLevel").GetComponent<UILabel>().text = Localization.Get("Level") + CurrentLevel;
	}
	
	/// <summary>
	/// Marks the level as exiting, hides the tutorial and the settings panel, then opens the exit
	/// window.
	/// </summary>
	public void ExitLevelWindow()
	{
		exitLevel = true;
		
		if(tutorial.container.activeSelf)
			tutorial.container.SetActive(false);
		
		GameObject settingsPanel = GameObject.Find("SettingsButton");
		if(settingsPanel)
		{
			settingsPanel.GetComponent<SettingsButton>().CloseSettingsPanel();
		}
		
		GameManager.Instance.AddWindow(wndExit, false);
	}
	
	// Closing the exit window without leaving gives the level back: the hint shows again.
	public void CloseExitWindow()
	{
		exitLevel = false;
		if(tutorial.isTutorialActive)
			tutorial.container.SetActive(true);
	}
	
	/// <summary>
	/// Called when the exit window closes. It ends the level through the full goal check, which
	/// decides between a win and a loss.
	/// </summary>
	private void OpenLoseWindow()
	{
		this.ExitLevel(0);
	}
	
	// The winner window, once closed, leads back to the map, as the lose window does.
	private void OpenMap()
	{
		wndMap.SetActive(true);
	}
	
	/// <summary>
	/// Shows the offer panel when either offer has a code other than "0" and either offer is of the
	/// Beginner type.
	/// </summary>
	private void OpenActionPanel()
	{
		if(SocialManager.Instance.ActionData["0"].Code != "0" || SocialManager.Instance.ActionData["1"].Code != "0")
		{
			if(SocialManager.Instance.ActionData["0"].type == TypeAction.Beginner || SocialManager.Instance.ActionData["1"].type == TypeAction.Beginner)
			{
				SocialManager.Instance.ActionCalculation(actionPanel, null, null, null, null);
				analytics.SpecialOfferDisplay("In game");
			}
		}
	}

	/// <summary>
	/// Prepares the helper for the attempt. It collects cards flagged isCardOnField, then marks as
	/// nuisance cards every gold or blue card, everything covering them, and the key or machete
	/// needed for locks and lianas among them, together with what covers those.
	/// </summary>
	void CheatStart()
	{
		// Earlier results are cleared and isDeleteOldResult is set, so the first SelectOpenCards
		// builds fresh chains.
		cardsOnField.Clear();
		cardsNeedRemote.Clear();
		comboChains.Clear();
		isDeleteOldResult = true;
		isLockCardWereFound = false;
		isGreenLockCardWereFound = false;
		isBlueLockCardWereFound = false;
		isYellowLockCardWereFound = false;
		isPinkLockCardWereFound = false;
		isLianaCardWereFound = false;

		foreach (var item in level.cards) 
		{
			if(item.isCardOnField)
				cardsOnField.Add(item);
		}
		
		foreach (var item in cardsOnField) 
		{
			if(item.type == TypeCard.Gold || item.type == TypeCard.Blue)
			{
				AddCardToCollection(item, cardsNeedRemote); 
				AddCollectionToCollection(SearchNuisanceCards(item), cardsNeedRemote);
			}
		}
		
		// The loop runs over a growing list: keys and machetes added here are also checked, and
		// each kind of lock or liana is searched once.
		for (int i = 0; i < cardsNeedRemote.Count; i++) 
		{
			if(cardsNeedRemote[i].state == StateCard.Liana && !isLianaCardWereFound)
			{
				isLianaCardWereFound = true;
				FindMachete();
			}
			if(cardsNeedRemote[i].state == StateCard.Lock && !isLockCardWereFound)
			{
				isLockCardWereFound = true;
				FindKey(StateCard.Key);
			}
			if(cardsNeedRemote[i].state == StateCard.LockBlue && !isBlueLockCardWereFound)
			{
				isBlueLockCardWereFound = true;
				FindKey(StateCard.KeyBlue);
			}
			if(cardsNeedRemote[i].state == StateCard.LockGreen && !isGreenLockCardWereFound)
			{
				isGreenLockCardWereFound = true;
				FindKey(StateCard.KeyGreen);
			}
			if(cardsNeedRemote[i].state == StateCard.LockPink && !isPinkLockCardWereFound)
			{
				isPinkLockCardWereFound = true;
				FindKey(StateCard.KeyPink);
			}
			if(cardsNeedRemote[i].state == StateCard.LockYellow && !isYellowLockCardWereFound)
			{
				isYellowLockCardWereFound = true;
				FindKey(StateCard.KeyYellow);
			}
		}
		
		// Marks every collected card as a nuisance card; SelectOpenCards and CountCards count
		// these.
		foreach (var item in cardsNeedRemote) 
		{
			item.isNuisanceCards = true;
		}
	}

	/// <summary>
	/// Starts a cover search with an empty result list.
	/// </summary>
	List<ItemCard> SearchNuisanceCards(ItemCard item)
	{
		return SearchNuisanceCards(item, new List<ItemCard>());
	}
	
	/// <summary>
	/// Collects every card that covers item, directly or through other cards. A card covers when it
	/// lies in the 3x3 cells around item and has a higher layer.
	/// </summary>
	List<ItemCard> SearchNuisanceCards(ItemCard item, List<ItemCard> FoundItems)
	{  
		// The neighbourhood is clamped to 1 and to the enum size minus one, so column 1 checks
		// columns 1 to 2.
		int CheckColumn = (int)item.column - 1;
		int CheckRow = (int)item.row - 1;
		int CheckColumn2 = (int)item.column + 1;
		int CheckRow2 = (int)item.row + 1;
		
		if(CheckColumn < 1) 
		{
			CheckColumn = 1;
		}
		
		if(CheckRow < 1) 
		{
			CheckRow = 1;
		}
		
		if(CheckColumn2 > Enum.GetValues(typeof(ColumnCard)).Length - 1) 
		{
			CheckColumn2--;
		}
		
		if(CheckRow2 > Enum.GetValues(typeof(RowCard)).Length - 1) 
		{ 
			CheckRow2--;
		}
		
		for (int i = 0; i < cardsOnField.Count; i++) 
		{
			for (int Row = CheckRow; Row <= CheckRow2; Row++)
			{
				for (int Column = CheckColumn; Column <= CheckColumn2; Column++)
				{
					if(((int)cardsOnField[i].row == Row) && ((int)cardsOnField[i].column == Column))
					{
						// Only higher layers count, so each step goes strictly upward and the
						// recursion ends.
						if(cardsOnField[i].layer > item.layer)
						{
							AddCardToCollection(cardsOnField[i], FoundItems);
							SearchNuisanceCards(cardsOnField[i], FoundItems);
						}
					}
				}
			}
		}
		return FoundItems;
	}
	
	/// <summary>
	/// Adds an item only if it is not already in the list, so the lists stay free of duplicates.
	/// </summary>
	void AddCardToCollection(ItemCard item, List<ItemCard> collection) 
	{
		if (!collection.Contains(item)) 
		{
			collection.Add(item);
		}
	}
	
	/// <summary>
	/// Adds each item that is not already in the list.
	/// </summary>
	void AddCollectionToCollection(List<ItemCard> items, List<ItemCard> collection) 
	{
		foreach (var item in items) 
		{
			if (!collection.Contains(item)) 
			{
				collection.Add(item);
			}
		}
	}
	
	/// <summary>
	/// Counts the cards covering item, so FindKey can compare how hard each key is to reach.
	/// </summary>
	public int NumberDisturbingCards(ItemCard item)
	{
		return SearchNuisanceCards(item).Count;
	}

	/// <summary>
	/// Picks the key for one lock colour, adding it and everything covering it to cardsNeedRemote.
	/// </summary>
	public void FindKey(StateCard state)
	{
		Dictionary<ItemCard, int> coverCountByKey = new Dictionary<ItemCard, int>();

		foreach (ItemCard item in cardsOnField) 
		{
			if(item.state == state)
			{
				coverCountByKey.Add(item, NumberDisturbingCards(item));
			}
		}

		// Chooses the key with the fewest cards covering it. With several equally low, the first
		// one found wins. If no key lies on the field, there is nothing to add.
		ItemCard bestKey = coverCountByKey.FirstOrDefault().Key;
		if(bestKey == null)
			return;
		int minValue = coverCountByKey.FirstOrDefault().Value;
		
		foreach (var item in coverCountByKey)
		{
			if(item.Value < minValue)
			{
				bestKey = item.Key;
				minValue = item.Value;
			}
		}
		
		AddCardToCollection(bestKey, cardsNeedRemote);
		AddCollectionToCollection(SearchNuisanceCards(bestKey), cardsNeedRemote);
	}
	
	/// <summary>
	/// Adds every machete on the field, with what covers it, to the cards that need removal.
	/// </summary>
	public void FindMachete()
	{
		foreach (ItemCard item in cardsOnField) 
		{
			if(item.state == StateCard.Machete)
			{
				AddCardToCollection(item, cardsNeedRemote);
				AddCollectionToCollection(SearchNuisanceCards(item), cardsNeedRemote);
			}
		}
	}
	
	/// <summary>
	/// Folded value of the last substitute. CardSubstitution prefers a different value next time,
	/// so repeated hints vary.
	/// </summary>
	int pastSuitableCardValue;
	
	/// <summary>
	/// Rewrites the top pack card into a value adjacent to openCard and plays it, so it lands on
	/// that field card's neighbour.
	/// </summary>
	public void CardSubstitution(ItemCard openCard)
	{
		int valueOpenCard = openCard.value;
		List<NameCard> suitableCardsList = new List<NameCard>();
		
		if(valueOpenCard > 13)
			valueOpenCard -= 13;
		
		// Every NameCard index except the last entry is tested; a card whose folded value differs
		// by 1 or 12 is a candidate. An open value of 0 takes candidates of value 1 and 12.
		for (int i = 0; i < Enum.GetValues(typeof(NameCard)).Length - 1; i++) 
		{
			NameCard thisCard = (NameCard)i;
			int thisCardValue = (int)thisCard;
			
			if(thisCardValue > 13)
				thisCardValue -= 13;
			
			if((valueOpenCard - thisCardValue == 1) || (valueOpenCard - thisCardValue == -1) 
			|| (valueOpenCard - thisCardValue == 12) || (valueOpenCard - thisCardValue == -12)) 
			{
				suitableCardsList.Add(thisCard);
			}
		}
		
		// Takes the first candidate in enum order whose folded value differs from the last
		// substitute. Candidates at 13 or above are replaced by their folded enum, so with
		// candidates 4, 6, 17 and 19 and a last value of 4, the pick is 6. When none qualifies,
		// the first candidate stays.
		NameCard suitableCard = suitableCardsList[0];
		for (int i = 0; i < suitableCardsList.Count; i++) 
		{
			if((int)suitableCardsList[i] < 13)
			{
				if(pastSuitableCardValue != (int)suitableCardsList[i])
				{
					suitableCard = suitableCardsList[i];
					pastSuitableCardValue = (int)suitableCard;
					break;
				}
			}
			else
			{
				if(pastSuitableCardValue != (int)suitableCardsList[i] - 13)
				{
					suitableCard = (NameCard)((int)suitableCardsList[i] - 13);
					pastSuitableCardValue = (int)suitableCard;
					break;
				}
			}
		}
		
		// Both the object name and the card data change, since other code reads both.
		cardsLevel[currentPackCard].name = suitableCard.ToString();
		level.cards[currentPackCard].card = suitableCard;
		
		// Sets the pack card's value from the chosen enum with the same fold as RunLevel.
		for (int i = 0; i < Enum.GetValues(typeof(NameCard)).Length; i++) {
			if(i == (int)suitableCard)
			{
				if((int)suitableCard < 13)
				{
					level.cards[currentPackCard].value = (int)suitableCard;
				}
				else
				{
					level.cards[currentPackCard].value = (int)suitableCard - 13;
				}
			}
		}
		
		// Clicking the rewritten card plays it. isDeleteOldResult is then set false, so the next
		// call reuses the stored chains instead of rebuilding them.
		currentPackCardObj.GetComponent<Card>().OnClickCard();
		isDeleteOldResult = false;
	}
	
	/// <summary>
	/// Builds a greedy chain from card. The card is removed from a copy of the list, openness is
	/// worked out for the rest, and the first open non-joker card one value away is added before
	/// the search goes on from it. A bandage on the next card ends the chain.
	/// </summary>
	public List<ItemCard> ChooseComboCards(ItemCard card,List<ItemCard> _list, List<ItemCard> ResultList) 
	{
		// The copy lets removals not touch the caller's list, but its items are the same ItemCard
		// objects, so the isOpen writes reach cardsOnField too.
		List<ItemCard> list = new List<ItemCard> (_list);
		AddCardToCollection(card, ResultList);
		list.Remove(card);
		int Count = list.Count;
		for (int i = 0; i < Count; i++) 
		{ 
			// A grid card starts open and is closed when any card in its 3x3 cells has a higher
			// layer.
			if ((list [i].row != RowCard.None) || (list[i].column != ColumnCard.None) )
			{
				
				int CheckColumn = (int)list[i].column - 1;
				int CheckRow = (int)list[i].row - 1;
				int CheckColumn2 = (int)list[i].column + 1;
				int CheckRow2 = (int)list[i].row + 1;
				
				if(CheckColumn < 1) 
				{
					CheckColumn = 1;
				}
				
				if(CheckRow < 1) 
				{
					CheckRow = 1;
				}
				
				if(CheckColumn2 > Enum.GetValues(typeof(ColumnCard)).Length - 1) 
				{
					CheckColumn2 --;
				}
				
				if(CheckRow2 > Enum.GetValues(typeof(RowCard)).Length - 1) 
				{ 
					CheckRow2 --;
				}
				
				list[i].isOpen = true;
				for (int Row = CheckRow; Row <= CheckRow2; Row++)
				{
					for (int Column = CheckColumn; Column <= CheckColumn2; Column++)
					{
						for (int j = 0; j < Count; j++) 
						{
							if(((int)list[j].row == Row) && ((int)list[j].column == Column))
							{
								if(list[j].layer > list[i].layer)
								{
									list[i].isOpen = false;
								}
								
							}
						}
					}
				}
			} 
		}
		
		List<ItemCard> openCards = new List<ItemCard>();
		
		for (int i = 0; i < Count; i++) 
		{
			if(list[i].isOpen && list[i].card != NameCard.CardJoker)
			{
				openCards.Add(list[i]);
			}
		}
		
		int valueCurCard = card.value;
		Count = openCards.Count;

		for (int i = 0; i < Count; i++)
		{ 
			// Here the value is folded from the card enum, not read from the value field.
			int valueCard = (int)openCards[i].card;
			
			if(valueCard > 13)
				valueCard -= 13;
			
			if((valueCurCard - valueCard == 1) || (valueCurCard - valueCard == -1) || (valueCurCard - valueCard == 12) || (valueCurCard - valueCard == -12)) 
			{
				// A matching bandage or joker stops the chain, and that card is not added.
				if(openCards[i].state == StateCard.Bandage || openCards[i].card == NameCard.CardJoker)
				{
					return ResultList;
				}
				else
				{
					ResultList.Add(openCards[i]);
					return ChooseComboCards(openCards[i], list, ResultList);
				}
			}
		} 
		
		return ResultList;
	}
	
	/// <summary>
	/// For each open card, the greedy chain that starts from it; SelectOpenCards picks the hint
	/// from these.
	/// </summary>
	Dictionary<ItemCard, List<ItemCard>> comboChains = new Dictionary<ItemCard, List<ItemCard>>();
	
	/// <summary>
	/// True makes SelectOpenCards rebuild the chains. CardSubstitution sets it false so later calls
	/// reuse them.
	/// </summary>
	[HideInInspector]
	public bool isDeleteOldResult = true;
	private bool _isCheatActive;
	
	/// <summary>
	/// Consecutive reuse calls since the last rebuild; above 2, the helper gives up for this level.
	/// </summary>
	int NumberOfCardsSkipped = 0;
	
	
	/// <summary>
	/// In the "Game" source the getter turns the flag off, and keeps it off, when is_magic[1] is
	/// set, when this is a tutorial level, or when there are fewer than 10 failed attempts.
	/// </summary>
	public bool isCheatActive 
	{
		get 
		{
			if(GameManager.Instance.source == "Game")
			{
				if(SocialManager.Instance.is_magic[1] || SocialManager.Instance.LevelTutorial(CurrentLevel) || GameManager.Instance.numberFailedAttempts < 10) 
					_isCheatActive = false;
			}
			return _isCheatActive;
		}
		set 
		{
			_isCheatActive = value;
		}
	}
	
	/// <summary>
	/// Counts the nuisance cards still on the field. A bandaged card counts 2, every other card
	/// counts 1.
	/// </summary>
	public int CountCards
	{
		get
		{
			int count = 0;
			foreach (var item in cardsOnField)
			{
				if(item.isCardOnField && item.isNuisanceCards && item.state != StateCard.Bandage)
					count += 1;
				else if (item.isCardOnField && item.isNuisanceCards && item.state == StateCard.Bandage)
					count += 2;
			}
			return count;
		}
	}
	
	/// <summary>
	/// Cards that must be cleared to reach the gold and blue cards, including the keys and machetes
	/// they need.
	/// </summary>
	[HideInInspector]
	public List<ItemCard> cardsNeedRemote = new List<ItemCard>();
	/// <summary>
	/// Cards known to lie on the field; CheatStart fills it and SelectOpenCards updates the flags
	/// of its cards.
	/// </summary>
	[HideInInspector]
	public List<ItemCard> cardsOnField = new List<ItemCard>();
	
	/// <summary>
	/// Each flag makes CheatStart search for a kind of key, or for machetes, only once per attempt.
	/// </summary>
	bool isLockCardWereFound = false;
	bool isGreenLockCardWereFound = false;
	bool isBlueLockCardWereFound = false;
	bool isYellowLockCardWereFound = false;
	bool isPinkLockCardWereFound = false;
	bool isLianaCardWereFound = false;
	
	/// <summary>
	/// Open card last chosen as the target; a reuse call drops it from comboChains so the next
	/// choice differs.
	/// </summary>
	ItemCard suggestedCard;
	
	/// <summary>
	/// Chooses which open field card the pack card should be turned into a match for. It rebuilds
	/// or reuses the chains, then takes the chain with the most nuisance cards.
	/// </summary>
	public void SelectOpenCards()
	{
		// A single stored chain is also rebuilt, since removing it would leave nothing to choose.
		if(isDeleteOldResult || comboChains.Count == 1)
		{
			comboChains.Clear();
			int Count = cardsOnField.Count;
			for (int i = 0; i < Count; i++) 
			{
				if(cardsOnField[i].row != RowCard.None || cardsOnField[i].column != ColumnCard.None) 
				{ //проверка местоположения карт на поле
					
					int CheckColumn = (int)cardsOnField[i].column - 1;
					int CheckRow = (int)cardsOnField[i].row - 1;
					int CheckColumn2 = (int)cardsOnField[i].column + 1;
					int CheckRow2 = (int)cardsOnField[i].row + 1;
					
					if(CheckColumn < 1) 
					{
						CheckColumn = 1;
					}
					
					if(CheckRow < 1) 
					{
						CheckRow = 1;
					}
					
					if(CheckColumn2 > Enum.GetValues(typeof(ColumnCard)).Length - 1) 
					{
						CheckColumn2 --;
					}
					
					if(CheckRow2 > Enum.GetValues(typeof(RowCard)).Length - 1) 
					{ 
						CheckRow2 --;
					}
					
					cardsOnField[i].isOpen = true;
					
					for (int Row = CheckRow; Row <= CheckRow2; Row++)
					{
						for (int Column = CheckColumn; Column <= CheckColumn2; Column++)
						{
							for (int j = 0; j < Count; j++) 
							{
								if( (int)cardsOnField[j].row == Row && (int)cardsOnField[j].column == Column)
								{
									if(cardsOnField[j].layer > cardsOnField[i].layer)
									{
										cardsOnField[i].isOpen = false;
									}
									
								}
							}
						}
					}
					
					// An uncovered card counts as open only when it has no lock, liana, branch or
					// chain.
					if(cardsOnField[i].isOpen)
					{ //проверка открытых/закрытых карт
						cardsOnField[i].isOpen = false;
						
						if(cardsOnField[i].state != StateCard.Lock &&
						   cardsOnField[i].state != StateCard.LockGreen &&
						   cardsOnField[i].state != StateCard.LockPink &&
						   cardsOnField[i].state != StateCard.LockYellow &&
						   cardsOnField[i].state != StateCard.LockBlue  &&
						   cardsOnField[i].state != StateCard.Liana &&
						   (cardsOnField[i].state < StateCard.BranchUpLeft || cardsOnField[i].state > StateCard.BranchFull) &&
						   (cardsOnField[i].state < StateCard.ChainLeft || cardsOnField[i].state > StateCard.ChainFull))
						{
							cardsOnField[i].isOpen = true;
						}
					}
					
					// Grid cards with both a row and a column, and not jokers, are flagged as on
					// the field.
					if((cardsOnField[i].row != RowCard.None && cardsOnField[i].column != ColumnCard.None) && cardsOnField[i].card != NameCard.CardJoker)
					{
						cardsOnField[i].isCardOnField = true;
					}
				}
			}
			
			List<ItemCard> openCards = new List<ItemCard>();
			
			for (int i = 0; i < Count; i++) 
			{
				if(cardsOnField[i].isOpen && cardsOnField[i].card != NameCard.CardJoker)
				{
					openCards.Add(cardsOnField[i]);
				}
			}
			
			int Count2 = openCards.Count;
			
			// A bandaged open card gets an empty chain, so it can still be chosen, but its chain
			// scores zero.
			for (int i = 0; i < Count2; i++) { 
				
				if(openCards[i].state == StateCard.Bandage)
				{
					comboChains.Add(openCards[i], new List<ItemCard>());
				}
				else
				{
					comboChains.Add(openCards[i], ChooseComboCards (openCards[i], cardsOnField , new List<ItemCard>()));
				}
			}
			
			
			// A rebuild starts the skip count again.
			NumberOfCardsSkipped = 0;
		}
		else if(!isDeleteOldResult && comboChains.Count > 0)
		{
			// On the third reuse call in a row, the helper gives up: attempts are reset, the
			// helper is turned off and the pack card is clicked without substitution.
			NumberOfCardsSkipped++;
			if(NumberOfCardsSkipped > 2)
			{
				NumberOfCardsSkipped = 0;
				GameManager.Instance.numberFailedAttempts = 0;
				isCheatActive = false;
				currentPackCardObj.GetComponent<Card>().OnClickCard();
				return;
			}
			// The last target is dropped so the reuse call suggests a different card.
			comboChains.Remove(suggestedCard);
		}
		
		if(comboChains.Count > 0)
		{
			//Select dictionary item with highest interference card
			suggestedCard = comboChains.FirstOrDefault().Key;
			// The first chain is the starting best; CardCount is its number of nuisance cards.
			int CardCount = 0;
			foreach (var item in comboChains.FirstOrDefault().Value) 
			{
				if(item.isNuisanceCards)
					CardCount++;
			}
			
			foreach (var item in comboChains) 
			{
				int CardCount2 = 0;
				foreach (var item2 in item.Value)
				{
					if(item2.isNuisanceCards)
						CardCount2++;
				}
				
				// Only a strictly higher count replaces the best, so ties keep the earlier chain.
				if(CardCount2 > CardCount)
				{
					suggestedCard = item.Key;
					CardCount = CardCount2;
				}
			}
			
			// Swap card
			CardSubstitution(suggestedCard);
		}
	}
}
