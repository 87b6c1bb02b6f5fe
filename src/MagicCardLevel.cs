/*
 * Drives one magic-card button: `index` picks this card's entry in SocialManager's parallel arrays
 * `magic_cards`, `is_magic`, `magic_price` and `magic_lot`. OnEnable and each click redraw the
 * button as an owned count, an active tick or a gold price. A click can use an owned card, buy one
 * with gold and use it at once, or open the shop when gold is short. Using a card sets its
 * `is_magic` flag and then calls the matching MagicCardUsing method on the LevelWindow object.
 */
using UnityEngine;

public class MagicCardLevel : MonoBehaviour
{
    public GameObject wndShop;
    public GameObject info;
    public GameObject number;
    public GameObject tick;
    public GameObject cost;
    public UILabel price;

    /// <summary>
    /// Cases 0 to 3 in UseMagicCard are the only indexes that apply an effect on the board.
    /// </summary>
    public int index;

    Level m_level;

    DevtodevSolitaire analytics;

    // Use this for initialization
    void Start()
    {
        // Both lookups go by scene object name, so objects named "[devtodev_initialize]" and
        // "LevelWindow" must exist when Start runs.
        analytics = GameObject.Find("[devtodev_initialize]").GetComponent<DevtodevSolitaire>();
        m_level = GameObject.Find("LevelWindow").GetComponent<Level>();
    }

    void OnEnable()
    {
        // The button is redrawn each time it is enabled, so counts or gold that changed while it
        // was hidden are shown.
        UpdateMagicCardInfo();
    }

    /// <summary>
    /// If the card is both owned and active, the tick block runs last, so the tick wins. For
    /// example, a count of 2 with `is_magic` true writes "2" into the label, then hides the number
    /// and shows the tick.
    /// </summary>
    public void UpdateMagicCardInfo()
    {
        if (SocialManager.Instance.magic_cards[index] > 0 || SocialManager.Instance.is_magic[index])
        {
            if (!info.activeSelf)
            {
                info.SetActive(true);
            }
            if (cost.activeSelf)
            {
                cost.SetActive(false);
            }

            // number
            if (SocialManager.Instance.magic_cards[index] > 0)
            {
                if (!number.activeSelf)
                {
                    number.SetActive(true);
                }
                number.GetComponent<UILabel>().text = SocialManager.Instance.magic_cards[index].ToString();
                if (tick.activeSelf)
                {
                    tick.SetActive(false);
                }
            }

            // tick
            if (SocialManager.Instance.is_magic[index])
            {
                if (!tick.activeSelf)
                {
                    tick.SetActive(true);
                }
                if (number.activeSelf)
                {
                    number.SetActive(false);
                }
            }
        }
        else
        {
            if (info.activeSelf)
            {
                info.SetActive(false);
            }
            if (!cost.activeSelf)
            {
                cost.SetActive(true);
            }
            price.text = SocialManager.Instance.magic_price[index].ToString();
            // The price sprite shows whether gold covers the price. For example, gold 50 against
            // price 60 picks "booster_cost_disabled".
            if (SocialManager.Instance.gold >= SocialManager.Instance.magic_price[index])
            {
                cost.GetComponent<UISprite>().spriteName = "booster_cost";
            }
            else
            {
                cost.GetComponent<UISprite>().spriteName = "booster_cost_disabled";
            }
        }
    }

    void OnClick()
    {
	    TutorialActivate tutorialActivate = GameObject.Find("TutorialWindow").GetComponent<TutorialActivate>();
	    Level level = GameObject.Find("LevelWindow").GetComponent<Level>();
	
	    // On tutorial levels the tutorial closes on any click, even when the rest of the click
	    // does nothing.
	    if (SocialManager.Instance.LevelTutorial(level.CurrentLevel))
	    {
		    tutorialActivate.CloseTutorial();
	    }
	
        // A card already active can't be used again from here, and nothing is spent or used
        // without a connection.
        if (!SocialManager.Instance.is_magic[index] && SocialManager.Instance.IsConnection())
        {
            if (SocialManager.Instance.magic_cards[index] > 0)
            {
                UseMagicCard();
            }
            else
            {
                if (SocialManager.Instance.gold >= SocialManager.Instance.magic_price[index])
                {
                    // spend gold in level
                    BuyMagicCardInLevel();

                    UseMagicCard();
                }
                else
                {
                    // When gold is short only the shop opens, so `is_magic` and the gold stay
                    // unchanged.
                    GameManager.Instance.AddWindow(wndShop, true);
                }
            }
            
            UpdateMagicCardInfo();
        }
    }

    void UseMagicCard()
    {
        // This repeats the OnClick guard, so a direct call can't apply the same card twice.
        if (!SocialManager.Instance.is_magic[index])
        {
            GameManager.Instance.numberFailedAttempts = 0;
            tick.SetActive(true);
            // The flag must be set before the switch, because each MagicCardUsing Init method does
            // nothing unless its `is_magic` entry is true.
            SocialManager.Instance.is_magic[index] = true;

            SocialManager.Instance.UseData(SocialManager.Instance.magic_lot[index]);

            // Each index bumps its own analytics counter. Backup (0) and next card (1) pass true,
            // so cards already on the board are adjusted as well.
            switch (index)
            {
                case 0:
                    analytics.aside += 1;
                    m_level.GetComponent<MagicCardUsing>().InitMagicBackupCard(true);
                    break;
                case 1:
                    analytics.next_card += 1;
                    m_level.GetComponent<MagicCardUsing>().InitMagicNextCard(true);
                    break;
                case 2:
                    analytics.faceup += 1;
                    m_level.GetComponent<MagicCardUsing>().InitMagicTurnCard();
                    break;
                case 3:
                    analytics.obstacles_remover += 1;
                    m_level.GetComponent<MagicCardUsing>().InitMagicFreeCard();
                    break;
            }
        }
    }

    void BuyMagicCardInLevel()
    {
        SocialManager.Instance.GoldData(SocialManager.Instance.magic_lot[index]);
        // The reported purchase is chosen by `current_magic_card`, not by `index`. Each case logs
        // a quantity of 1 at that card's gold price.
        switch (SocialManager.Instance.current_magic_card)
        {
            case 0:
                DevToDev.Analytics.InAppPurchase("Aside", "Magic card", 1, SocialManager.Instance.magic_price[0], "Gold");
                break;
            case 1:
                DevToDev.Analytics.InAppPurchase("Next card", "Magic card", 1, SocialManager.Instance.magic_price[1], "Gold");
                break;
            case 2:
                DevToDev.Analytics.InAppPurchase("Face-up", "Magic card", 1, SocialManager.Instance.magic_price[2], "Gold");
                break;
            case 3:
                DevToDev.Analytics.InAppPurchase("Obstacles remover", "Magic card", 1, SocialManager.Instance.magic_price[3], "Gold");
                break;
        }
    }
}
