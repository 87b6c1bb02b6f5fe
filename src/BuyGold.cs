/*
 * Drives one shop button. Its lot string is compared with entries of SocialManager.itemsLot to
 * decide whether a click plays a rewarded video or starts a purchase through the Purchaser
 * component on the GameManager object. Start and OnEnable refresh the button's enabled state: the
 * rewarded-video counter decides it for the video lot, and the saved ad_delete flag decides it for
 * the lot at index 6.
 */
using UnityEngine;
using System.Collections;
using CompleteProject;

public class BuyGold : MonoBehaviour
{
	public int index;
	public string lot = string.Empty;
	public bool video_btn_packs = false;

    void Start()
    {
		// Pack video buttons take their lot and gold label from itemsLot and itemsGold at index;
		// other buttons keep the lot set on the component.
		if (video_btn_packs) 
		{    
			lot = SocialManager.Instance.itemsLot[index];
            gameObject.transform.FindChild("GoldLabel").GetComponent<UILabel>().text = "+" + SocialManager.Instance.itemsGold[index].ToString();
		}
		VideoButtonStatus ();
		// Once ad_delete is saved as 1, the button for the lot at index 6, which OnClick sends to
		// BuyAdDelete, is disabled.
		if (lot == SocialManager.Instance.itemsLot [6]) 
		{
			if (ZPlayerPrefs.GetInt ("ad_delete") ==1) 
			{
				this.gameObject.GetComponent<UIButton> ().isEnabled = false;
                this.gameObject.GetComponent<Animator>().StopRecording();
            }
			else 
			{
				this.gameObject.GetComponent<UIButton> ().isEnabled = true;
			}
		}
    }

	void OnEnable()
	{
		VideoButtonStatus ();
	}

	void VideoButtonStatus()
	{
		if (lot == SocialManager.Instance.itemsLot [5]) 
		{
			// RestartDate is called before the counter is read, so the comparison uses whatever
			// state it leaves.
			SocialManager.Instance.RestartDate ();
			if (SocialManager.Instance.counter_rewarded_video < SocialManager.Instance.NUM_REWARDED_VIDEO) 
			{
				this.gameObject.GetComponent<UIButton> ().isEnabled = true;
			}
			else
			{
				this.gameObject.GetComponent<UIButton> ().isEnabled = false;
			}
		}
	}

    void OnClick()
    {
        GameObject gameManager = GameObject.Find("GameManager");
		if (lot == SocialManager.Instance.itemsLot [5]) 
		{
			if (SocialManager.Instance.counter_rewarded_video < SocialManager.Instance.NUM_REWARDED_VIDEO) 
			{
				if (!video_btn_packs) 
				{
					gameManager.GetComponent<AdManager> ().ShowRewardedVideo (lot);
				}
				else if (!SocialManager.Instance.IsConnection ()) 
				{
					StartCoroutine (ShowMsg ());
					return;
				}
				else {
					gameManager.GetComponent<AdManager> ().ShowRewardedVideoPacks (lot);
				}
				// The counter is increased for a video shown, not for the offline message.
				int counter = SocialManager.Instance.counter_rewarded_video + 1;
				SocialManager.Instance.SaveCounterRewardedVideo (counter);
				// The button turns off when the new count equals the limit: with a limit of 3 and
				// a stored count of 2, the count saved is 3 and the button is disabled.
				if (counter == SocialManager.Instance.NUM_REWARDED_VIDEO) 
				{
					gameObject.GetComponent<UIButton> ().isEnabled = false;
				}
			}
		}
		else if (lot == SocialManager.Instance.itemsLot [0]) 
		{
			// Every other lot maps by its itemsLot index to one Purchaser method; a lot matching
			// no entry does nothing.
			gameManager.GetComponent<Purchaser> ().BuyGold1600 (lot); 
		}
		else if (lot == SocialManager.Instance.itemsLot [1]) 
		{
			gameManager.GetComponent<Purchaser> ().BuyGold760 (lot); 
		}
		else if (lot == SocialManager.Instance.itemsLot [2]) 
		{
			gameManager.GetComponent<Purchaser> ().BuyGold240 (lot); 
		}
		else if (lot == SocialManager.Instance.itemsLot [3]) 
		{
			gameManager.GetComponent<Purchaser> ().BuyGold120 (lot); 
		}
		else if (lot == SocialManager.Instance.itemsLot [4]) 
		{
			gameManager.GetComponent<Purchaser> ().BuyGold50 (lot); 
		}
		else if (lot == SocialManager.Instance.itemsLot [6]) 
		{
			gameManager.GetComponent<Purchaser> ().BuyAdDelete (lot);
		}
		else if (lot == SocialManager.Instance.itemsLot [7]) 
		{
			gameManager.GetComponent<Purchaser> ().BuyUltimatum (lot);
		}
		else if (lot == SocialManager.Instance.itemsLot [8]) 
		{
			gameManager.GetComponent<Purchaser> ().BuyReliableOption (lot);
		}
		else if (lot == SocialManager.Instance.itemsLot [9]) 
		{
			gameManager.GetComponent<Purchaser> ().BuySensibleApproach (lot);
		}
        else if (lot == SocialManager.Instance.itemsLot[10])
        {
            gameManager.GetComponent<Purchaser>().BuyStandardSet (lot);
        }
        else if (lot == SocialManager.Instance.itemsLot[11])
        {
            gameManager.GetComponent<Purchaser>().BuyNewbieSet(lot);
        }
    }   
    IEnumerator ShowMsg()
    {
        // The offline message appears half a second after the click.
        yield return new WaitForSeconds(0.5f);
        SocialManager.Instance.ServicesMessage("error_buy");
    }
}
