/*
 * Sells single boosters and numbered booster packs for gold; the booster field picks the type, not
 * the object's name. Start shows the selected type's price. OnClick checks the balance against
 * that price, closes the ContinueLevelWindow clone and records the sale with GoldData. It then
 * adds the contents through the Booster component on the level's cardsBooster object, so the card
 * and joker code is shared with the in-level boosters. When gold is short, the gold shop window
 * opens instead.
 */
using UnityEngine;

public class BuyBoster : MonoBehaviour
{
    public TypeBooster booster;
    public GameObject wndShopGold;
    public GameObject card;
    public UILabel numberGold;
	
    Level m_level;
    
    void Start()
    {
        m_level = GameObject.Find("LevelWindow").GetComponent<Level>();
        // A booster type with no case leaves the label text unchanged.
        switch (booster)
        {
            case TypeBooster.CardsBooster:
                numberGold.text = SocialManager.Instance.BUY_BOOSTER_CARDS.ToString();
                break;
            case TypeBooster.JokerBooster:
                numberGold.text = SocialManager.Instance.BUY_BOOSTER_JOKER.ToString();
                break;
            case TypeBooster.BoosterPack2:
                numberGold.text = SocialManager.Instance.BUY_BOOSTER_PACK_2.ToString();
                break;
            case TypeBooster.BoosterPack3:
                numberGold.text = SocialManager.Instance.BUY_BOOSTER_PACK_3.ToString();
                break;
            case TypeBooster.BoosterPack4:
                numberGold.text = SocialManager.Instance.BUY_BOOSTER_PACK_4.ToString();
                break;
            case TypeBooster.BoosterPack5:
                numberGold.text = SocialManager.Instance.BUY_BOOSTER_PACK_5.ToString();
                break;
        }
    }

    void OnClick()
    {
        // Each clause pairs one booster type with its own price constant; a type with no clause
        // always goes to the shop.
        if ((booster==TypeBooster.CardsBooster && SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_CARDS) || (booster == TypeBooster.JokerBooster && SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_JOKER) ||
             (booster == TypeBooster.BoosterPack2 && SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_PACK_2) || (booster == TypeBooster.BoosterPack3 && SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_PACK_3) ||
            (booster == TypeBooster.BoosterPack4 && SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_PACK_4) || (booster == TypeBooster.BoosterPack5 && SocialManager.Instance.gold >= SocialManager.Instance.BUY_BOOSTER_PACK_5))
        {
            // The ContinueLevelWindow clone must be open whenever this button is clicked, since it
            // is closed before anything else.
            GameObject.Find("ContinueLevelWindow(Clone)").GetComponent<WindowAnimation>().CloseWindow(true);
            // Unlike Booster.OnClick, GoldData is called before the contents are added.
            // cardsBooster must carry a Booster component whose Start has run, since its methods
            // read the level it cached there.
            switch (booster)
            {
                case TypeBooster.CardsBooster:
                    SocialManager.Instance.GoldData("buy_booster_cards");
                    m_level.cardsBooster.GetComponent<Booster>().AddCards(5);
                    m_level.analytics.additional_cards_5++;
                    DevToDev.Analytics.InAppPurchase("5 additional cards", "Booster", 1, SocialManager.Instance.BUY_BOOSTER_CARDS, "Gold");
                    break;
                case TypeBooster.JokerBooster:
                    SocialManager.Instance.GoldData("buy_booster_joker");
                    m_level.cardsBooster.GetComponent<Booster>().AddJokers(1);
                    m_level.analytics.joker++;
                    DevToDev.Analytics.InAppPurchase("Joker", "Booster", 1, SocialManager.Instance.BUY_BOOSTER_JOKER, "Gold");
                    break;
                case TypeBooster.BoosterPack2:
                    SocialManager.Instance.GoldData("buy_booster_pack_2");
                    m_level.cardsBooster.GetComponent<Booster>().AddCards(5);
                    m_level.cardsBooster.GetComponent<Booster>().AddJokers(1);
                    m_level.analytics.additional_cards_5++;
                    m_level.analytics.joker++;
                    DevToDev.Analytics.InAppPurchase("5 additional cards + Joker", "Booster", 2, SocialManager.Instance.BUY_BOOSTER_PACK_2, "Gold");
                    break;
                case TypeBooster.BoosterPack3:
                    SocialManager.Instance.GoldData("buy_booster_pack_3");
                    m_level.cardsBooster.GetComponent<Booster>().AddCards(10);
                    m_level.cardsBooster.GetComponent<Booster>().AddJokers(1);
                    // additional_cards_5 counts packs of five, so ten cards add 2; the quantity
                    // sent to DevToDev matches the pack number, 2 to 5.
                    m_level.analytics.additional_cards_5 += 2;
                    m_level.analytics.joker++;
                    DevToDev.Analytics.InAppPurchase("10 additional cards + Joker", "Booster", 3, SocialManager.Instance.BUY_BOOSTER_PACK_3, "Gold");
                    break;
                case TypeBooster.BoosterPack4:
                    SocialManager.Instance.GoldData("buy_booster_pack_4");
                    m_level.cardsBooster.GetComponent<Booster>().AddCards(10);
                    m_level.cardsBooster.GetComponent<Booster>().AddJokers(2);
                    m_level.analytics.additional_cards_5 += 2;
                    m_level.analytics.joker+=2;
                    DevToDev.Analytics.InAppPurchase("10 additional cards + 2 jokers", "Booster", 4, SocialManager.Instance.BUY_BOOSTER_PACK_4, "Gold");
                    break;
                case TypeBooster.BoosterPack5:
                    SocialManager.Instance.GoldData("buy_booster_pack_5");
                    m_level.cardsBooster.GetComponent<Booster>().AddCards(10);
                    m_level.cardsBooster.GetComponent<Booster>().AddJokers(2);
                    // Pack 5 also runs MakeCardsFree on the level's MagicCardUsing component and
                    // counts one obstacles remover.
                    m_level.GetComponent<MagicCardUsing>().MakeCardsFree();
                    m_level.analytics.additional_cards_5 += 2;
                    m_level.analytics.joker += 2;
                    m_level.analytics.obstacles_remover++;
                    DevToDev.Analytics.InAppPurchase("10 additional cards + 2 jokers + Obstacles remover", "Booster", 5, SocialManager.Instance.BUY_BOOSTER_PACK_5, "Gold");
                    break;
            }
        }
        else
        {
            GameManager.Instance.AddWindow(wndShopGold, true);
        }
    }
}
