/*
 * Runs the locations menu screen. On enable it asks SocialManager for life and special-offer
 * timers, fills the star and gold labels, may grant a daily bonus and positions the packs scroll.
 * Update polls SocialManager fields, which read -1 until data arrives. The lifeData, goldData and
 * actData flags are set false when a request goes out; Update then applies the reply once and sets
 * the flag true again. Two coroutines tick the life and offer countdowns about once a second and
 * reschedule themselves, asking for fresh data at set ticks. The exit and location buttons swap
 * this screen for the start or map window.
 */
using UnityEngine;
using System.Collections;

public class Locations : MonoBehaviour {
	public GameObject music;
	public GameObject wndMap;
	public GameObject wndStart;
	public GameObject buttonSound;
	public GameObject buttonMusic;
	public GameObject wndAction;
	public GameObject wndActionBeginner;
	public GameObject wndFortuneWheel;
	public GameObject buttonAction;
	public GameObject buttonAction2;
	public GameObject packsScroll;
	public GameObject bonusWnd;
	[HideInInspector]
	public bool goldData = true;

	/// <summary>
	/// False while a LifeData request is pending. Every request in this class is sent only while
	/// this is true, so this class keeps at most one life request outstanding.
	/// </summary>
	private bool lifeData = true;
	/// <summary>
	/// Lets OpenActionWindow show the offer window only once per component. It turns false as soon
	/// as slot 0 carries a code other than "0", and nothing here resets it.
	/// </summary>
	private bool actionLoad = true;
	/// <summary>
	/// Makes the post-login refresh in Update run a single time.
	/// </summary>
	private bool isLoggedNA;
	/// <summary>
	/// Seconds left on the life refill countdown, shown as mm:ss.
	/// </summary>
	private float secondsTimer;
	private System.Collections.IEnumerator coroutineTimer;
	private UILabel lifeTimerLabel;
	private UILabel lifeTimerFull;
	/// <summary>
	/// Same pending-request rule as lifeData, applied to the ActionTimer request for the offer
	/// timers.
	/// </summary>
	private bool actData = true;
	/// <summary>
	/// Countdown for offer slot 0, in seconds.
	/// </summary>
	private float actSecondsTimer;
	/// <summary>
	/// Countdown for offer slot 1, in seconds. TimerAction decrements it only while slot 0 is still
	/// running.
	/// </summary>
	private float actSecondsTimer2;
	private System.Collections.IEnumerator actCoroutineTimer;
	/// <summary>
	/// Ticks since the last periodic offer refresh. TimerAction requests new timers when it reaches
	/// 300.
	/// </summary>
	private float actSecondsTimerListener;
	private DevtodevSolitaire analytics;
	/// <summary>
	/// The scroll's starting local position, captured in Start. UpdateScroll offsets from it for
	/// middle locations.
	/// </summary>
	private Vector3 scrollPos;

	private void Start(){
		// Unity runs Start after the first OnEnable. UpdateScroll waits 0.2 s before reading this
		// value, so it is set by the time it is used.
		scrollPos = packsScroll.transform.localPosition;
	}

	private void OnEnable(){
		GameManager.Instance.source = "Main menu";
		music.GetComponent<BackgroundMusic>().ChangeClip("menu");
		SocialManager.Instance.LifeData(0);
		// The countdown fields are reset and new enumerators are created here. Update then starts
		// these enumerators once the server replies arrive, because the flags below are false.
		secondsTimer = 0.0f;
		coroutineTimer = TimerLife();
		lifeTimerLabel = GameObject.Find("LocationsLifeLabel").GetComponent<UILabel>();
		lifeTimerFull = GameObject.Find("LocationsLifeFull").GetComponent<UILabel>();
		lifeData = false;
		actSecondsTimer = 0.0f;
		actSecondsTimer2 = 0.0f;
		actSecondsTimerListener = 0.0f;
		actCoroutineTimer = TimerAction();
		SocialManager.Instance.ActionTimer();
		actData = false;
		analytics = GameObject.Find("[devtodev_initialize]").GetComponent<DevtodevSolitaire>();
		InitInterface();
		GetBonus();
		// Started as a coroutine so the location value can be read after a short delay.
		StartCoroutine(UpdateScroll());
		// OpenActionWindow runs whenever the event keyed by the bonus window clone's name fires.
		// OnDisable removes the listener so a hidden screen is not called.
		EventManager.StartListening("BonusWindow(Clone)", OpenActionWindow);
	}

	private void OnDisable(){
		EventManager.StopListening("BonusWindow(Clone)", OpenActionWindow);
	}

	private IEnumerator UpdateScroll(){
		yield return new WaitForSeconds(0.2f);
		GameManager.Instance.GetLocation();
		// Locations 0–2 pin the content to the top and 5 or more pin it to the bottom. Locations 3
		// and 4 move the scroll up 225 units per location from its start, so location 3 gives y +
		// 675.
		if(SocialManager.Instance.location <= 2){
			packsScroll.GetComponent<UIScrollView>().contentPivot = UIWidget.Pivot.TopLeft;
			packsScroll.GetComponent<UIScrollView>().ResetPosition();
		} else if(SocialManager.Instance.location >= 5){
			packsScroll.GetComponent<UIScrollView>().contentPivot = UIWidget.Pivot.BottomLeft;
			packsScroll.GetComponent<UIScrollView>().ResetPosition();
		} else {
			packsScroll.transform.localPosition = new Vector3(scrollPos.x, scrollPos.y + SocialManager.Instance.location * 225);
		}
		packsScroll.GetComponent<UIScrollView>().UpdatePosition();
	}

	private void InitInterface(){
		// The score label shows earned stars over 3 per level. With 40 entries in stars, it reads
		// "n/120".
		int total_stars = 0;
		for(int i=0;i<SocialManager.Instance.stars.Length;i++){
			total_stars += SocialManager.Instance.stars[i];
		}
		GameObject.Find("LocationsScoreLabel").GetComponent<UILabel>().text = total_stars.ToString() + "/" + (SocialManager.Instance.stars.Length*3).ToString();
		GameObject.Find("LocationsMoneyLabel").GetComponent<UILabel>().text = SocialManager.Instance.gold.ToString();
		buttonSound.GetComponent<AudioOnOff>().InitAudio();
		buttonMusic.GetComponent<AudioOnOff>().InitAudio();
		SocialManager.Instance.SaveCounterAction(SocialManager.Instance.ACTION);
		// The static flag is consumed here, so the offer window opens for it only once.
		if(GameManager.is_action){
			SocialManager.Instance.ActionTimer();
			OpenActionWindow();
			GameManager.is_action = false;
		}
	}

	private void OpenActionWindow(){
		// A code of "0" means the slot has no offer. Code "103" switches the button to the
		// alternative icon sprite.
		if(actionLoad){
			if(SocialManager.Instance.ActionData["0"].Code != "0"){
				actionLoad = false;
				if(SocialManager.Instance.ActionData["0"].Code == "103"){
					buttonAction.GetComponent<UISprite>().spriteName = "action_icon2";
				} else {
					buttonAction.GetComponent<UISprite>().spriteName = "action_icon";
				}
				buttonAction.SetActive(true);
				GameObject act;
				// The beginner window is used if either slot holds a Beginner offer. The window is
				// always initialized with slot 0.
				if(SocialManager.Instance.ActionData["0"].type == TypeAction.Beginner || SocialManager.Instance.ActionData["1"].type == TypeAction.Beginner){
					act = Instantiate(wndActionBeginner);
				} else {
					act = Instantiate(wndAction);
				}
				// Assigning transform.parent keeps the world scale, so the local scale is reset to
				// 1 afterwards to fit the UI root.
				act.transform.parent = GameObject.Find("UI Root").transform;
				act.transform.localScale = new Vector3(1,1,1);
				act.GetComponent<ActionActivate>().Init(0);
				act.GetComponent<WindowAnimation>().OpenWindow();
				act.SetActive(true);
				// Display special offer
				analytics.SpecialOfferDisplay("App launch");
			}
			// Slot 1 only gets its button here; it never opens a window of its own.
			if(SocialManager.Instance.ActionData["1"].Code != "0"){
				if(SocialManager.Instance.ActionData["1"].Code == "103"){
					buttonAction2.GetComponent<UISprite>().spriteName = "action_icon2";
				} else {
					buttonAction2.GetComponent<UISprite>().spriteName = "action_icon";
				}
				buttonAction2.SetActive(true);
			}
		}
	}

	private void GetBonus(){
		// A bonus is granted only when there is a connection and today's count is below
		// NUM_COUNT_DAY_BONUS.
		if(SocialManager.Instance.IsConnection()){
		SocialManager.Instance.RestartDate();
			if(SocialManager.Instance.counter_day_bonus < SocialManager.Instance.NUM_COUNT_DAY_BONUS){
				// Random.Range with ints excludes the upper bound, so r is 0–9. Values 0–2 give a
				// 3-in-10 chance to try for a magic card; otherwise gold is given.
				int r = Random.Range(0,10);
				if(r >= 0 && r < 3){
					// c is 0–3 and picks a card. Card c is granted only if stars[9 + 10*c] is
					// above 0; otherwise gold is given instead. For example, c=2 with stars[29]
					// equal to 0 falls back to the gold bonus.
					int c = Random.Range(0,4);
					switch(c){
					case 0:
						if(SocialManager.Instance.stars[9] > 0){
							SocialManager.Instance.GiveData(SocialManager.Instance.magic_lot[0]);
							bonusWnd.transform.FindChild("Container/PopupWindow/Icon").GetComponent<UISprite>().spriteName = "magic_card_"+c.ToString();
						} else {
							GiveGoldBonus(bonusWnd);
						}
						break;
					case 1:
						if(SocialManager.Instance.stars[19] > 0){
							SocialManager.Instance.GiveData(SocialManager.Instance.magic_lot[1]);
							bonusWnd.transform.FindChild("Container/PopupWindow/Icon").GetComponent<UISprite>().spriteName = "magic_card_"+c.ToString();
						} else {
							GiveGoldBonus(bonusWnd);
						}
						break;
					case 2:
						if(SocialManager.Instance.stars[29] > 0){
							SocialManager.Instance.GiveData(SocialManager.Instance.magic_lot[2]);
							bonusWnd.transform.FindChild("Container/PopupWindow/Icon").GetComponent<UISprite>().spriteName = "magic_card_"+c.ToString();
						} else {
							GiveGoldBonus(bonusWnd);
						}
						break;
					case 3:
						if(SocialManager.Instance.stars[39] > 0){
							SocialManager.Instance.GiveData(SocialManager.Instance.magic_lot[3]);
							bonusWnd.transform.FindChild("Container/PopupWindow/Icon").GetComponent<UISprite>().spriteName = "magic_card_"+c.ToString();
						} else {
							GiveGoldBonus(bonusWnd);
						}
						break;
					}
				} else {
					GiveGoldBonus(bonusWnd);
				}
				// The window is copied from bonusWnd once its icon is set.
				GameManager.Instance.AddWindow(bonusWnd, false);
				GameManager.is_bonus_window = true;
				// Reached only after a bonus window has been queued.
				SocialManager.Instance.SaveCounterDayBonus(1);
			}
		}
	}

	/// <summary>
	/// Sets the popup's icon to the gold sprite and asks SocialManager to grant the daily gold
	/// through GoldData.
	/// </summary>
	private void GiveGoldBonus(GameObject bonus){
		bonus.transform.FindChild("Container/PopupWindow/Icon").GetComponent<UISprite>().spriteName = "icon_gold_bonus";
		SocialManager.Instance.GoldData("give_gold_day_bonus");
	}

	private void Update(){
		// When NetworkApi finishes logging in, the labels are rebuilt and the progress is cleared
		// once.
		if(!isLoggedNA && NetworkApi.Instance.IsLoggedIn){
			InitInterface();
			SocialManager.ClearProgress();
			isLoggedNA = true;
		}
		if(!lifeData){
			int life = SocialManager.Instance.life;
			int life_timer = SocialManager.Instance.life_timer;
			// A life value of -1 means the reply has not arrived. The bottle sprite follows the
			// count, so life 3 shows "bottle_3".
			if(life != -1){
				GameObject.Find("LocationsBottle").GetComponent<UISprite>().spriteName = "bottle_"+life.ToString();
				StopCoroutine(coroutineTimer);
				// A life_timer of 0 means lives are full. The full label is shown, the countdown
				// is hidden and the refill button is disabled.
				if(life_timer == 0){
					lifeTimerLabel.alpha = 0;
					lifeTimerFull.alpha = 1;
					UIButton buttonLife = GameObject.Find("LocationsLifeButton").GetComponent<UIButton>();
					buttonLife.normalSprite = "btn_1_disabled";
					buttonLife.isEnabled = false;
					secondsTimer = 0.0f;
				} else {
					lifeTimerFull.alpha = 0;
					UIButton buttonLife = GameObject.Find("LocationsLifeButton").GetComponent<UIButton>();
					buttonLife.normalSprite = "btn_1_normal";
					buttonLife.isEnabled = true;
					lifeTimerLabel.alpha = 1;
					secondsTimer = life_timer;
					// For example, 125 seconds shows as "02:05" before the coroutine starts
					// counting down.
					lifeTimerLabel.text = string.Format("{0:00}:{1:00}", (int)secondsTimer/60, (int)secondsTimer%60);
					StartCoroutine(coroutineTimer);
				}
				lifeData = true;
			}
		}
		if(!goldData){
			int gold = SocialManager.Instance.gold;
			if(gold != -1){
				GameObject.Find("LocationsMoneyLabel").GetComponent<UILabel>().text = SocialManager.Instance.gold.ToString();
				goldData = true;
				// Once gold has arrived, life is requested again, but only if no life request is
				// already pending.
				if(lifeData){
					SocialManager.Instance.LifeData(0);
					lifeData = false;
				}
			}
		}
		if(!actData){
			int act_timer = SocialManager.Instance.action_timer;
			int act_timer2 = SocialManager.Instance.action_timer2;
			// An action_timer of -1 means the offer timers have not arrived. The running countdown
			// is stopped before the new values are applied.
			if(act_timer != -1){
				StopCoroutine(actCoroutineTimer);
				// Slot 0 has expired, so its code is cleared and its button hidden.
				if(act_timer == 0){
					SocialManager.Instance.ActionData["0"].Code = "0";
					buttonAction.SetActive(false);
					// Setting 1 lets the next TimerAction tick run the slot-1 countdown once (it
					// only runs inside the slot-0 branch) from the server's slot-1 time; reaching
					// 0 then hits 0 % 60 and requests fresh timers.
					if(act_timer2 > 0){
						actSecondsTimer = 1.0f;
						actSecondsTimer2 = act_timer2;
						buttonAction2.GetComponent<UISprite>().spriteName = SocialManager.Instance.ActionData["1"].Code == "103" ? "action_icon2" : "action_icon";
						buttonAction2.SetActive(true);
					} else {
						actSecondsTimer = 0.0f;
					}
					if(act_timer2 == 0){
						SocialManager.Instance.ActionData["1"].Code = "0";
						buttonAction2.SetActive(false);
						actSecondsTimer2 = 0.0f;
					}
				} else {
					if(SocialManager.Instance.ActionData["0"].Code == "103"){
						buttonAction.GetComponent<UISprite>().spriteName = "action_icon2";
					} else {
						buttonAction.GetComponent<UISprite>().spriteName = "action_icon";
					}
					buttonAction.SetActive(true);
					// For example, 3725 s gives hour 1, minute (3725 - 3600) / 60 = 1 and second
					// 5, shown as "1:01:05".
					actSecondsTimer = act_timer;
					int hour = (int)actSecondsTimer / 3600;
					int min = ((int)actSecondsTimer - hour * 3600)/60;
					int sec = (int)actSecondsTimer % 60;
					buttonAction.transform.Find("ActionButtonLabel").GetComponent<UILabel>().text = string.Format("{0:0}:{1:00}:{2:00}", hour, min, sec);
					// The icon label exists only while an offer window is open. When slot 1 is
					// also running, its time written below replaces this one.
					GameObject obj = GameObject.Find("ActionIconLabel");
					if(obj){
						obj.GetComponent<UILabel>().text = string.Format("{0:0}:{1:00}:{2:00}", hour, min, sec);
					}
					if(act_timer2 == 0){
						SocialManager.Instance.ActionData["1"].Code = "0";
						buttonAction2.SetActive(false);
						actSecondsTimer2 = 0.0f;
					} else {
						if(SocialManager.Instance.ActionData["1"].Code == "103"){
							buttonAction2.GetComponent<UISprite>().spriteName = "action_icon2";
						} else {
							buttonAction2.GetComponent<UISprite>().spriteName = "action_icon";
						}
						buttonAction2.SetActive(true);
						actSecondsTimer2 = act_timer2;
						hour = (int)actSecondsTimer2 / 3600;
						min = ((int)actSecondsTimer2 - hour * 3600)/60;
						sec = (int)actSecondsTimer2 % 60;
						buttonAction2.transform.Find("ActionButtonLabel2").GetComponent<UILabel>().text = string.Format("{0:0}:{1:00}:{2:00}", hour, min, sec);
						obj = GameObject.Find("ActionIconLabel");
						if(obj){
							obj.GetComponent<UILabel>().text = string.Format("{0:0}:{1:00}:{2:00}", hour, min, sec);
						}
					}
				}
				// An open offer window is compared field by field with both slots. It is destroyed
				// only when it matches neither slot.
				GameObject act = GameObject.Find(wndAction.name + "(Clone)");
				if(act){
					ActionActivate offer = act.GetComponent<ActionActivate>();
					if(offer.code != SocialManager.Instance.ActionData["0"].Code
					   || offer.message != SocialManager.Instance.ActionData["0"].Message
					   || offer.image != SocialManager.Instance.ActionData["0"].Image
					   || offer.koef != SocialManager.Instance.ActionData["0"].Koef
					   || offer.koefs[0] != SocialManager.Instance.ActionData["0"].Koefs[0]
					   || offer.koefs[1] != SocialManager.Instance.ActionData["0"].Koefs[1]
					   || offer.koefs[2] != SocialManager.Instance.ActionData["0"].Koefs[2]
					   || offer.koefs[3] != SocialManager.Instance.ActionData["0"].Koefs[3]
					   || offer.koefs[4] != SocialManager.Instance.ActionData["0"].Koefs[4]
					   || offer.koefs[5] != SocialManager.Instance.ActionData["0"].Koefs[5]
					   || offer.koefs[6] != SocialManager.Instance.ActionData["0"].Koefs[6]
					   || offer.koefs[7] != SocialManager.Instance.ActionData["0"].Koefs[7]
					   || offer.koefs[8] != SocialManager.Instance.ActionData["0"].Koefs[8]
					   || offer.koefs[9] != SocialManager.Instance.ActionData["0"].Koefs[9]
					   || offer.koefs[10] != SocialManager.Instance.ActionData["0"].Koefs[10]
					   || offer.koefs[11] != SocialManager.Instance.ActionData["0"].Koefs[11])
					{
						if(offer.code != SocialManager.Instance.ActionData["1"].Code
						   || offer.message != SocialManager.Instance.ActionData["1"].Message
						   || offer.image != SocialManager.Instance.ActionData["1"].Image
						   || offer.koef != SocialManager.Instance.ActionData["1"].Koef
						   || offer.koefs[0] != SocialManager.Instance.ActionData["1"].Koefs[0]
						   || offer.koefs[1] != SocialManager.Instance.ActionData["1"].Koefs[1]
						   || offer.koefs[2] != SocialManager.Instance.ActionData["1"].Koefs[2]
						   || offer.koefs[3] != SocialManager.Instance.ActionData["1"].Koefs[3]
						   || offer.koefs[4] != SocialManager.Instance.ActionData["1"].Koefs[4]
						   || offer.koefs[5] != SocialManager.Instance.ActionData["1"].Koefs[5]
						   || offer.koefs[6] != SocialManager.Instance.ActionData["1"].Koefs[6]
						   || offer.koefs[7] != SocialManager.Instance.ActionData["1"].Koefs[7]
						   || offer.koefs[8] != SocialManager.Instance.ActionData["1"].Koefs[8]
						   || offer.koefs[9] != SocialManager.Instance.ActionData["1"].Koefs[9]
						   || offer.koefs[10] != SocialManager.Instance.ActionData["1"].Koefs[10]
						   || offer.koefs[11] != SocialManager.Instance.ActionData["1"].Koefs[11])
						{
							Destroy(GameObject.Find(wndAction.name + "(Clone)"));
						}
					}
				}
				// The countdown restarts with the new values, and the flag allows the next
				// request.
				StartCoroutine(actCoroutineTimer);
				actData = true;
			}
		}

		// Escape leaves the screen only when no popup and no shop is open.
		if(Input.GetKeyDown(KeyCode.Escape) && !GameManager.is_popup && gameObject != null && !GameManager.is_shop){
			ExitWindow ();
		}
	}
	
	private IEnumerator TimerLife(){
		// Each tick waits 0.97 s, then reschedules itself as a new coroutine, even when the timer
		// is already 0.
		yield return new WaitForSeconds(0.97f);
		if(secondsTimer > 0){
			secondsTimer--;
			lifeTimerLabel.text = string.Format("{0:00}:{1:00}", (int)secondsTimer/60, (int)secondsTimer%60);
			// Life is requested again every 30 seconds of the countdown (570, 540 and so on),
			// except at 600, and only when no request is pending.
			if((int)secondsTimer%30 == 0 && (int)secondsTimer != 600 && lifeData){
				SocialManager.Instance.LifeData(0);
				lifeData = false;
			}
		}
		StartCoroutine(TimerLife());
	}
	
	private IEnumerator TimerAction(){
		yield return new WaitForSeconds(0.97f);
		// The listener counts every tick. At 300 ticks a refresh is requested, and that tick skips
		// the countdown.
		actSecondsTimerListener++;
		if(actSecondsTimerListener >= 300 && actData){
			SocialManager.Instance.ActionTimer();
			actData = false;
			actSecondsTimerListener = 0;
		} else {
			if(actSecondsTimer > 0){
				actSecondsTimer--;
				int h = (int)actSecondsTimer / 3600;
				int m = ((int)actSecondsTimer - h * 3600)/60;
				int s = (int)actSecondsTimer % 60;
				buttonAction.transform.Find("ActionButtonLabel").GetComponent<UILabel>().text = string.Format("{0:0}:{1:00}:{2:00}", h, m, s);
				GameObject obj = GameObject.Find("ActionIconLabel");
				if(obj){
					obj.GetComponent<UILabel>().text = string.Format("{0:0}:{1:00}:{2:00}", h, m, s);
				}
				// Slot 1 counts down only inside the slot 0 branch. It requests new timers when it
				// reaches 0.
				if(actSecondsTimer2 > 0){
					actSecondsTimer2--;
					h = (int)actSecondsTimer2 / 3600;
					m = ((int)actSecondsTimer2 - h * 3600)/60;
					s = (int)actSecondsTimer2 % 60;
					buttonAction2.transform.Find("ActionButtonLabel2").GetComponent<UILabel>().text = string.Format("{0:0}:{1:00}:{2:00}", h, m, s);
					obj = GameObject.Find("ActionIconLabel");
					if(obj){
						obj.GetComponent<UILabel>().text = string.Format("{0:0}:{1:00}:{2:00}", h, m, s);
					}
					if(actSecondsTimer2 == 0 && actData){
						SocialManager.Instance.ActionTimer();
						actData = false;
					}
				}
				// Slot 0 requests new timers at every whole minute, including when it reaches 0.
				if((int)actSecondsTimer % 60 == 0 && actData){
					SocialManager.Instance.ActionTimer();
					actData = false;
				}
			}
		}
		StartCoroutine(TimerAction());
	}
	
	private void OnApplicationFocus(bool focusStatus){
		// When the app regains focus, life and offer timers are requested again, unless a request
		// of that kind is already pending.
		if(focusStatus && lifeData){
			SocialManager.Instance.LifeData(0);
			lifeData = false;
		}
		if(focusStatus && actData){
			SocialManager.Instance.ActionTimer();
			actData = false;
		}
	}

	// Clear map
	public void ClearMap(){
		// Resets the life widgets. It then marks the leaderboard open, moves its parent to y -1436
		// and points its arrow up.
		lifeTimerFull.alpha = 0;
		lifeTimerLabel.alpha = 0;
		lifeTimerLabel.text = string.Empty;
		UIButton buttonLife = GameObject.Find("LocationsLifeButton").GetComponent<UIButton>();
		buttonLife.normalSprite = "btn_1_normal";
		buttonLife.isEnabled = true;
		GameObject leaderboardButton = GameObject.Find("LeaderboardButton");
		leaderboardButton.GetComponent<Leaderboard>().open = true;
		leaderboardButton.transform.parent.transform.localPosition = new Vector3(0,-1436,0);
		GameObject.Find("LeaderboardPointer").GetComponent<UISprite>().spriteName = "arrow_up";
	}

	public void ExitWindow(){
		// Close leaderboard
		GameObject leaderboardButton = GameObject.Find("LeaderboardButton");
		// The leaderboard is moved back only if it is found and not already open.
		if(leaderboardButton && !leaderboardButton.GetComponent<Leaderboard>().open ){
			leaderboardButton.GetComponent<Leaderboard>().MoveLeaderboard(0);
		}
		wndMap.SetActive(false);
		// GameObject.Find only sees active objects, so ClearMap runs before this screen is
		// deactivated.
		ClearMap();
		gameObject.SetActive(false);
		wndStart.SetActive(true);
	}
	
	public void InviteFriends(){
		// Asks SocialManager to send invitations, then logs the invitation to analytics.
		SocialManager.Instance.InviteFriends();
		analytics.FriendsInvitation();
	}

	// A location's button: the map of that location opens in place of this screen.
	public void OpenLocation(int location){
		// The chosen location is saved, and reported to analytics, before the map window is
		// activated.
		SocialManager.Instance.SaveLocation(location);
		analytics.LevelsBlockSelection(location.ToString());
		gameObject.SetActive(false);
		wndMap.SetActive(true);
	}

	public void WheelFortuneButton(){
		// Queues the fortune wheel window through GameManager, passing false.
		GameManager.Instance.AddWindow(wndFortuneWheel, false);
		// Display an offer of a wheel of fortune
		analytics.WheelOfFortuneDisplay();
	}
}
