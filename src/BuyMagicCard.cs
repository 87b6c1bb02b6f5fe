/*
 * Shows and sells the magic card whose index SocialManager holds in current_magic_card. Start
 * fills the title, description, icon and price once. BuyMagic checks gold against that card's
 * price and records the sale with GoldData. While this window is enabled, the GoldData_done event
 * makes ShowMagicCards refresh the matching Magic object's count.
 */
using UnityEngine;

public class BuyMagicCard : MonoBehaviour
{
    public GameObject wndShop;
    public UILabel title;
    public UISprite icon;
    public UILabel description;
    public UILabel price;
    int index;

    void Start()
    {
        // Cached once for the labels; the event handler and BuyMagic read current_magic_card
        // afresh.
        index = SocialManager.Instance.current_magic_card;
        title.text = Localization.Get("MagicBuyTitle");
        description.text = Localization.Get("Magic_" + index.ToString());
        icon.spriteName = "magic_card_" + index.ToString();
        price.text = SocialManager.Instance.magic_price[index].ToString();
    }

    void OnEnable()
    {
        EventManager.StartListening("GoldData_done", ShowMagicCards);
    }

    void OnDisable()
    {
        EventManager.StopListening("GoldData_done", ShowMagicCards);
    }

    void ShowMagicCards()
    {
        MagicCard magic = GameObject.Find("Magic" + SocialManager.Instance.current_magic_card.ToString()).GetComponent<MagicCard>();
        magic.DeacktivateIcons();
        magic.number.SetActive(true);
        // Offline, the count label keeps its old text and the plus icon is shown alongside it.
        if (SocialManager.Instance.IsConnection())
            magic.number.GetComponent<UILabel>().text = SocialManager.Instance.magic_cards[SocialManager.Instance.current_magic_card].ToString();
        else
            magic.plus.SetActive(true);
    }

    void Update()
    {
        // Escape closes the window only while the shop is not flagged open.
        if (Input.GetKeyDown(KeyCode.Escape) && gameObject != null & GameManager.is_shop == false)
        {
            ExitWindow();
        }
    }

    public void ExitWindow()
    {
        gameObject.GetComponent<WindowAnimation>().CloseWindow(false);
    }

    public void BuyMagic()
    {
        if (SocialManager.Instance.gold >= SocialManager.Instance.magic_price[SocialManager.Instance.current_magic_card])
        {
            // The window closes only when connected; GoldData and the analytics report run either
            // way.
            if (SocialManager.Instance.IsConnection())
            {
                gameObject.GetComponent<WindowAnimation>().CloseWindow(false);
            } 
            SocialManager.Instance.GoldData(SocialManager.Instance.magic_lot[SocialManager.Instance.current_magic_card]);
            // Only indexes 0 to 3 have an analytics name; any other index records nothing.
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
        else
        {
            GameManager.Instance.AddWindow(wndShop, true);
        }
    }
}
