/*
 * Runs a per-level sequence of tutorial hints. Each hint fades in an overlay container, sizes a
 * popup, moves a target card or booster into the container and points an arrow or hand at it.
 * Closing fades the overlay and puts the target back under its original parent with its old
 * depths. After the fade, that level's hint counter advances, and the next hint is shown or the
 * level is saved as done. ClosingByCard decides both which pointer is shown and whether a tap on
 * the overlay may close the hint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialActivate : MonoBehaviour {

	/// <summary>
	/// Overlay root; it is faded in and out, and the highlighted target is reparented under it
	/// while a hint shows.
	/// </summary>
	public GameObject container;
	public UILabel text;
	public UISprite popup;
	/// <summary>
	/// Shown next to the target when ClosingByCard is true or the target is a booster.
	/// </summary>
	public GameObject arrow;
	/// <summary>
	/// Shown instead of the arrow when ClosingByCard is false; both pointers are hidden again in
	/// HideTutorial.
	/// </summary>
	public GameObject hand;

	//hide property
	[HideInInspector]
	public bool closing = false;

	/// <summary>
	/// Set while a hint is on screen; CloseTutorial returns early when it is false, so a second
	/// close during the fade does nothing.
	/// </summary>
	public bool isTutorialActive = false;

	/// <summary>
	/// Per-level hint counters, each starting at 1 and naming the hint currently shown;
	/// HideTutorial increments them and OpenTutorial resets the ones for other levels.
	/// </summary>
	private int level1Hint = 1;
	private int level2Hint = 1;
	private int level6Hint = 1;
	private int level7Hint = 1;
	private int level12Hint = 1;
	private int level21Hint = 1;
	private int level26Hint = 1;
	private int level34Hint = 1;
	private int level39Hint = 1;

	/// <summary>
	/// Depth and name of the target saved by SelectCard with select true and needed by the matching
	/// return call; only one target's values are kept at a time.
	/// </summary>
	private int cardDepth;
	/// <summary>
	/// Kind of the current target; it chooses the parent path the target goes back to and whether
	/// child sprite depths are changed.
	/// </summary>
	public ETypeObject typeObject;
	private string cardName = String.Empty;

	private SocialManager SM { get { return SocialManager.Instance; } }

	public enum ETypeObject
	{
		card,
		booster
	}

	/// <summary>
	/// Found by name in OpenTutorial; isTutorial, every later step and TutorialDeactivate read it,
	/// so OpenTutorial must run first.
	/// </summary>
	[HideInInspector]
	public Level level;

	/// <summary>
	/// Entry point: shows the current level's hint only if no popup, shop or map is open.
	/// </summary>
	public void OpenTutorial()
	{
		level = GameObject.Find("LevelWindow").GetComponent<Level>();
		if (isTutorial())
		{
			//for reset save data
			SM.SaveTutorial(-1);

			// Counters for other levels go back to 1, so revisiting one of them replays its hints
			// from the first; the current level's counter keeps its value.
			if (level.CurrentLevel != 1) level1Hint = 1;
			if (level.CurrentLevel != 2) level2Hint = 1;
			if (level.CurrentLevel != 6) level6Hint = 1;
			if (level.CurrentLevel != 7) level7Hint = 1;
			if (level.CurrentLevel != 12) level12Hint = 1;
            if (level.CurrentLevel != 21) level21Hint = 1;
            if (level.CurrentLevel != 26) level26Hint = 1;
            if (level.CurrentLevel != 34) level34Hint = 1;
            if (level.CurrentLevel != 39) level39Hint = 1;

			FillTutorials(level.CurrentLevel);
		}
	}

	/// <summary>
	/// Returns false while a popup, second popup, shop or the map window is open; the if/else only
	/// maps that test to the result.
	/// </summary>
	public bool isTutorial()
	{
        bool result = false;
		if (GameManager.is_popup || GameManager.is_second_popup || GameManager.is_shop || (level.wndMap.activeSelf))
        {
            result = false;
        }
        else
        {
            result = true;
        }

        return result;

	}

	/// <summary>
	/// Chooses the pointer, then maps the level and its hint counter to popup position, size,
	/// target, type and localized text. Example: level 6 with level6Hint 2 shows the joker booster
	/// with a 1138 by 260 popup at y 400.
	/// </summary>
	private void FillTutorials(int currentLevel)
	{
        // ClosingByCard is read before the switch, with the counter still at the hint about to be
        // shown.
        if (ClosingByCard(currentLevel))
        {
            arrow.SetActive(true);
        }
        else if (!ClosingByCard(currentLevel))
        {
            hand.SetActive(true);
        }

		switch (currentLevel) 
		{
			case 1: 
				if (level1Hint == 1) TutorialParam (new Vector3 (0f, 594f, 0f), 1138, 414, level.cardsLevel [0], ETypeObject.card, Localization.Get ("TutorialText1_2"));
				else if (level1Hint == 2) TutorialParam (new Vector3 (0f, 592f, 0f), 1138, 418, level.cardsLevel [5], ETypeObject.card, Localization.Get ("TutorialText1_1_mobile"));
				else if (level1Hint == 3) TutorialParam (new Vector3 (0f, 592f, 0f), 1138, 418, level.cardsLevel [6], ETypeObject.card, Localization.Get ("TutorialText1_1_mobile"));
				break;
			case 2:
				if (level2Hint == 1) TutorialParam (new Vector3 (0f, 650f, 0f), 1138, 480, level.cardsLevel [15], ETypeObject.card, Localization.Get ("TutorialText1"));
				else if (level2Hint == 2) TutorialParam (new Vector3 (0f, 592f, 0f), 1138, 418, level.cardsLevel [12], ETypeObject.card, Localization.Get ("TutorialText1_1_mobile"));
				break;
            case 6:
				if (level6Hint == 1) TutorialParam (new Vector3 (0f, 650f, 0f), 1138, 420, level.bonusCardsLevel [0], ETypeObject.card, Localization.Get ("TutorialText6"));
				else if (level6Hint == 2) TutorialParam (new Vector3 (0f, 400f, 0f), 1138, 260, level.jokerBooster, ETypeObject.booster, Localization.Get ("HelpJokerBooster"));
				else if (level6Hint == 3) TutorialParam (new Vector3 (0f, 400f, 0f), 1138, 250, level.cardsBooster, ETypeObject.booster, Localization.Get ("HelpCardBooster"));
				break;
			case 7:
				if (level7Hint == 1) TutorialParam (new Vector3 (0f, 400f, 0f), 1138, 260, level.backupMagicCard, ETypeObject.booster, Localization.Get ("Magic_0"));
				else if (level7Hint == 2) TutorialParam (new Vector3 (0f, 400f, 0f), 1138, 260, level.nextMagicCard, ETypeObject.booster, Localization.Get ("Magic_1"));
				else if (level7Hint == 3) TutorialParam (new Vector3 (0f, 400f, 0f), 1138, 260, level.turnMagicCard, ETypeObject.booster, Localization.Get ("Magic_2"));
				break;
            case 8:
                TutorialParam(new Vector3(0f, 690f, 0f), 1200, 420, level.cardsLevel [0], ETypeObject.card, Localization.Get("TutorialText8"));
                break;
			case 12:
				if (level12Hint == 1) TutorialParam (new Vector3 (0f, 650f, 0f), 1138, 340, level.cardsLevel [7], ETypeObject.card, Localization.Get ("TutorialText12"));
				else if (level12Hint == 2) TutorialParam (new Vector3 (0f, 400f, 0f), 1138, 260, level.bandageBooster, ETypeObject.booster, Localization.Get ("HelpBandageBooster"));
				else if (level12Hint == 3) TutorialParam (new Vector3 (0f, 400f, 0f), 1138, 260, level.freeMagicCard, ETypeObject.booster, Localization.Get ("Magic_3"));
				break;
			case 15:
				TutorialParam (new Vector3 (0f, 650f, 0f), 1138, 340, level.cardsLevel [8], ETypeObject.card, Localization.Get ("TutorialText21"));
				break;
            case 21:
                if (level21Hint == 1) TutorialParam(new Vector3(0f, 650f, 0f), 1138, 420, level.cardsLevel[38], ETypeObject.card, Localization.Get("TutorialText42"));
                else if (level21Hint == 2) TutorialParam(new Vector3(0f, 400f, 0f), 1138, 420, level.lianaBooster, ETypeObject.booster, Localization.Get("HelpLianaBooster"));
                break;
			case 26:
                if (level26Hint == 1) TutorialParam(new Vector3(0f, 680f, 0f), 1138, 380, level.cardsLevel[4], ETypeObject.card, Localization.Get("TutorialText62"));
                else if (level26Hint == 2) TutorialParam(new Vector3(0f, 400f, 0f), 1138, 420, level.lockBooster, ETypeObject.booster, Localization.Get("HelpLockBooster"));
                break;
			case 34:
                if (level34Hint == 1) TutorialParam(new Vector3(0f, 650f, 0f), 1138, 520, level.cardsLevel[10], ETypeObject.card, Localization.Get("TutorialText82"));
                else if (level34Hint == 2) TutorialParam(new Vector3(0f, 400f, 0f), 1138, 420, level.branchBooster, ETypeObject.booster, Localization.Get("HelpBranchBooster"));
                break;
			case 39: 
                if (level39Hint == 1) TutorialParam(new Vector3(0f, 650f, 0f), 1138, 450, level.cardsLevel[16], ETypeObject.card, Localization.Get("TutorialText112"));
                else if (level39Hint == 2) TutorialParam(new Vector3(0f, 400f, 0f), 1138, 420, level.chainBooster, ETypeObject.booster, Localization.Get("HelpChainBooster"));
                break;
        }
	}

	/// <summary>
	/// Shows one hint. Boosters always get the arrow, even when the hand is also active.
	/// </summary>
	private void TutorialParam(Vector3 popupPos, int popupW, int popupH , GameObject card, ETypeObject type, string label)
	{
		typeObject = type;

        if (typeObject == ETypeObject.booster)
        {
            arrow.SetActive(true);
        }
			
		isTutorialActive = true;

		// The container is activated before its fade to alpha 1 over 0.5 seconds.
		NGUITools.SetActive(container, true);
		TweenAlpha.Begin(container, 0.5f, 1);

		popup.transform.localPosition = popupPos;
		popup.width = popupW;
		popup.height = popupH;

		// The target is moved into the container before the arrow is placed, so the arrow uses the
		// target's local position under its new parent.
		SelectCard(card);

		if (arrow.activeSelf) 
		{
			// The arrow sits to the right of the target, offset by the arrow widget's own width;
			// for example, a width of 100 places it 100 units right of the target's position.
			arrow.transform.localPosition = card.transform.localPosition + new Vector3 (arrow.GetComponent<UIWidget> ().width, 0f, 0f);
		}

		text.fontSize = 60;
		text.text = label;
	}

	/// <summary>
	/// With select true, lifts the target into the container and records its name and depth; with
	/// false, puts it back. The false call must follow a true call for the same target, since it
	/// reuses the saved cardName and cardDepth.
	/// </summary>
	private void SelectCard(GameObject card, bool select = true)
	{
		if (select)
		{
			cardName = card.name;
			cardDepth = card.GetComponent<UISprite> ().depth;

			card.transform.parent = container.transform;
			// Inside the container the target draws at depth 1 and, for cards, its child sprites
			// at depth 2, so they draw above the card's own sprite; the sprite named like the card
			// and any named Shadow are left as they are.
			card.GetComponent<UISprite> ().depth = 1;

			if (typeObject == ETypeObject.card) 
			{
				UISprite[] sprites = card.GetComponentsInChildren<UISprite> (true);
				foreach (UISprite sprite in sprites) 
				{
					if(sprite.name != cardName & sprite.name != "Shadow") sprite.GetComponent<UISprite>().depth = 2;
				}
			}
            
			// Deactivating and reactivating the container makes its widgets run through disable
			// and enable again after the parent and depth changes.
			container.SetActive (false);
			container.SetActive (true);
		}
		else
		{
			GameObject panelCards;
			// The original parent is found by scene path: the booster scroll view for boosters,
			// the level content for cards.
			if(typeObject == ETypeObject.booster) panelCards = GameObject.Find("LevelWindow/LevelContainer/Boosters_ScrollView/Boosters");
			else panelCards = GameObject.Find("LevelWindow/LevelContainer/Content");

			card.transform.parent = panelCards.transform;
			// Depths are fully restored only for hints closed from the overlay, with child sprites
			// at cardDepth plus one to keep them above the card. For hints closed by the target,
			// only the main depth is restored, and only when the card's bandage object is active.
			if(!ClosingByCard(level.CurrentLevel)) 
            {
				card.GetComponent<UISprite> ().depth = cardDepth;
				if (typeObject == ETypeObject.card) 
                {
					UISprite[] sprites = card.GetComponentsInChildren<UISprite> (true);
					foreach (UISprite sprite in sprites) 
                    {
						if(sprite.name != cardName & sprite.name != "Shadow") sprite.GetComponent<UISprite>().depth = cardDepth+1;
                    }
		        }
            }
            else if (card.GetComponent<Card>().bandageCard.activeSelf) 
            {
                card.GetComponent<UISprite>().depth = cardDepth;
            }
            panelCards.SetActive (false);
            panelCards.SetActive (true);
		}
	}

	/// <summary>
	/// Returns the target of the hint still on screen, mirroring FillTutorials' choices with the
	/// same counters; it runs before HideTutorial increments them. It switches on level.CurLevel
	/// plus one rather than CurrentLevel.
	/// </summary>
	private void ReturnCard()
	{
		switch (level.CurLevel+1) 
        {
			case 1:
				if (level1Hint == 1) SelectCard(level.cardsLevel [0], false);
				else if (level1Hint == 2) SelectCard(level.cardsLevel [5], false);
				else if (level1Hint == 3) SelectCard(level.cardsLevel [6], false);
				break;
			case 2:
				if (level2Hint == 1) SelectCard(level.cardsLevel [15], false);
				else if (level2Hint == 2) SelectCard(level.cardsLevel [12], false);
				break;
			case 6:
				if (level6Hint == 1) SelectCard(level.bonusCardsLevel [0], false);
				else if (level6Hint == 2) SelectCard(level.jokerBooster, false);
				else if (level6Hint == 3) SelectCard(level.cardsBooster, false);
				break;
			case 7:
				if (level7Hint == 1) SelectCard(level.backupMagicCard, false); 
				else if (level7Hint == 2) SelectCard(level.nextMagicCard, false);
				else if (level7Hint == 3) SelectCard(level.turnMagicCard, false);
				break;
            case 8:
                SelectCard(level.cardsLevel [0], false);
                break;
			case 12:
				if (level12Hint == 1) SelectCard(level.cardsLevel [7], false);
				else if (level12Hint == 2) SelectCard(level.bandageBooster, false);
				else if (level12Hint == 3) SelectCard(level.freeMagicCard, false);
				break;
			case 15: 
				SelectCard(level.cardsLevel [8], false);
				break;
            case 21:
                if (level21Hint == 1) SelectCard(level.cardsLevel[38], false);
                else if (level21Hint == 2) SelectCard(level.lianaBooster, false);
                break;
			case 26:
				if (level26Hint == 1) SelectCard(level.cardsLevel [4], false);
				else if (level26Hint == 2) SelectCard(level.lockBooster, false);
				break;
			case 34:
				if (level34Hint == 1) SelectCard(level.cardsLevel [10], false);
				else if (level34Hint == 2) SelectCard(level.branchBooster, false);
				break;
			case 39: 
				if (level39Hint == 1) SelectCard(level.cardsLevel [16], false);
				else if (level39Hint == 2) SelectCard(level.chainBooster, false);
                break;
        }
	}

	/// <summary>
	/// Thanks to the flag guard, the fade-out, target return and delayed hide each happen once per
	/// shown hint.
	/// </summary>
	public void CloseTutorial()
	{
		if(!isTutorialActive) return;
			
		isTutorialActive = false;

		TweenAlpha.Begin(container, 0.5f, 0f);
	
		ReturnCard();

		// The wait matches the 0.5 second fade, so the next hint or the final hide comes after the
		// overlay is transparent.
		StartCoroutine(HideTutorial(0.5f));
	}

	/// <summary>
	/// After the fade, advances the current level's counter and shows the next hint or, once the
	/// limit is passed, hides the container and saves the level number. Example: level 2 after its
	/// second hint has level2Hint 3, which fails 3 &lt; 3, so the tutorial ends and SaveTutorial(2)
	/// is called.
	/// </summary>
	private IEnumerator HideTutorial(float waitTime)
	{
		yield return new WaitForSeconds (waitTime);

		// Raised on every close, including between hints of the same level.
		EventManager.TriggerEvent ("BoosterHint");

		if (arrow.activeSelf) arrow.SetActive (false);
        if (hand.activeSelf) hand.SetActive(false);
			
		if (level.CurrentLevel == 1) level1Hint++;
		if (level.CurrentLevel == 2) level2Hint++;
		if (level.CurrentLevel == 6) level6Hint++;
		if (level.CurrentLevel == 7) level7Hint++;
		if (level.CurrentLevel == 12) level12Hint++;
        if (level.CurrentLevel == 21) level21Hint++;
        if (level.CurrentLevel == 26) level26Hint++;
        if (level.CurrentLevel == 34) level34Hint++;
        if (level.CurrentLevel == 39) level39Hint++;

		// Limits are the hint count plus one. For example, level 1 has 3 hints, so it continues
		// while level1Hint < 4. Levels 8 and 15 have no counter and always end after one hint.
		if ( (level.CurrentLevel == 1 & level1Hint < 4) || 
			(level.CurrentLevel == 2 & level2Hint < 3) ||
			(level.CurrentLevel == 6 & level6Hint < 4) ||
			(level.CurrentLevel == 7 & level7Hint < 4) ||
			(level.CurrentLevel == 12 & level12Hint < 4) ||
            (level.CurrentLevel == 21 & level21Hint < 3) ||
            (level.CurrentLevel == 26 & level26Hint < 3) ||
            (level.CurrentLevel == 34 & level34Hint < 3) ||
            (level.CurrentLevel == 39 & level39Hint < 3))
		{
			FillTutorials(level.CurrentLevel);
		}
		else
		{
            NGUITools.SetActive(container, false);
			SM.SaveTutorial(level.CurrentLevel);
		}
	}

	/// <summary>
	/// True means the hint is dismissed through the target rather than the overlay:
	/// TutorialDeactivate ignores overlay clicks, and FillTutorials shows the arrow instead of the
	/// hand. Levels and counter values with no case return false, for example level1Hint 4 after
	/// the last level 1 hint.
	/// </summary>
	public bool ClosingByCard(int current_level)
	{
		bool needClosingByCard = false;

		switch (current_level) 
		{
			case 1:
				if (level1Hint == 1) needClosingByCard = false;
				else if (level1Hint == 2) needClosingByCard = true;
				else if (level1Hint == 3) needClosingByCard = true;
				break;
			case 2:
				needClosingByCard = true;
				break;
			case 6:
				if (level6Hint == 1) needClosingByCard = true;
				else if (level6Hint == 2) needClosingByCard = false;
				else if (level6Hint == 3) needClosingByCard = false;
				break;
			case 7:
				needClosingByCard = false;
				break;
            case 8:
                needClosingByCard = false;
                break;
			case 12:
				if (level12Hint == 1) needClosingByCard = true;
				else if (level12Hint == 2) needClosingByCard = false;
				else if (level12Hint == 3) needClosingByCard = false;
				break;
			case 15: 
				needClosingByCard = true;
				break;
            case 21:
                if (level21Hint == 1) needClosingByCard = true;
                else if (level21Hint == 2) needClosingByCard = false;
                break;
			case 26:
				if (level26Hint == 1) needClosingByCard = false;
				else if (level26Hint == 2) needClosingByCard = false;
				break;
			case 34:
				needClosingByCard = false;
				break;
			case 39: 
				needClosingByCard = false;
				break;
            default:
                needClosingByCard = false;
                break;
		}
		return needClosingByCard;
	}
}
