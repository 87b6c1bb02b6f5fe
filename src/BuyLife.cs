/*
 * Buys a life refill for 9 gold when its subscribed event fires, then reruns any open level.
 */
using UnityEngine;

public class BuyLife : MonoBehaviour {

    public GameObject wndShopGold;
	void OnEnable ()
	{
		// Paired with StopListening in OnDisable, so each enable adds one listener and each
		// disable removes it.
		EventManager.StartListening ("BuyLifeWindow(Clone)", GetLife);
	}

	void OnDisable ()
	{
		EventManager.StopListening ("BuyLifeWindow(Clone)", GetLife);
	}

    void OnClick()
    {
        GameObject.Find("BuyLifeWindow(Clone)").GetComponent<WindowAnimation>().CloseWindow(true);
    }
	void GetLife()
	{
        // Needs fewer than 5 lives and at least 9 gold; the gold shop opens even when only the
        // life check fails.
        if (SocialManager.Instance.life < 5 && SocialManager.Instance.gold >= 9)
        {
			SocialManager.Instance.GoldData("buy_life");
            DevToDev.Analytics.InAppPurchase("Life", "Full life", 5, 9, "Gold");
            if (GameObject.Find("LevelWindow"))
            {
                Level m_level = GameObject.Find("LevelWindow").GetComponent<Level>();
                // If a level is open, it is cleared and run again after the purchase, keeping its
                // running life timer.
                m_level.ClearLevel(false);
                m_level.RunLevel(false);
            }          
        }
        else
        {
            GameManager.Instance.AddWindow(wndShopGold, true);
        }          
	}
}
