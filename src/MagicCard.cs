/*
 * Magic card button. Start finds the current Level and enables the button only when there is a
 * connection and the level unlocks this card. It then shows the owned count, or a plus sign when
 * none are owned. A click toggles the card's selection in SocialManager.is_magic and counts uses
 * for analytics; with no cards owned, it opens the purchase window instead.
 */
using UnityEngine;

public class MagicCard : MonoBehaviour {
	public GameObject info;
	public GameObject number;
	public GameObject plus;
	public GameObject tick;
	public GameObject buyMagicCardWnd;
	/// <summary>
	/// One-based card number; index = magic - 1 indexes magic_cards and is_magic.
	/// </summary>
	public int magic;
	
	private Level m_level;
	private int index;
	private DevtodevSolitaire analytics;
	
	private void Start(){
		// The Level comes from LevelWindow if one is found, otherwise from the map.
		if(GameObject.Find("LevelWindow")){
			m_level = GameObject.Find("LevelWindow").GetComponent<Level>();
		} else {
			m_level = GameObject.Find("MapWindow").GetComponent<Map>().GetLevel();
		}
		
		index = magic - 1;
		
		if(SocialManager.Instance.IsConnection()){
			// Cards 1–3 unlock from level 7 upward, except on level 12; card 4 unlocks from level
			// 12. On level 12, card 1 is disabled and card 4 enabled.
			if((m_level.CurrentLevel > 6 && m_level.CurrentLevel != 12 && magic < 4) || (m_level.CurrentLevel > 11 && magic == 4)){
				gameObject.GetComponent<UIButton>().isEnabled = true;
				info.SetActive(true);
				DeacktivateIcons();
				if(SocialManager.Instance.magic_cards[index] > 0){
					number.SetActive(true);
					number.GetComponent<UILabel>().text = SocialManager.Instance.magic_cards[index].ToString();
				} else {
					plus.SetActive(true);
				}
			} else {
				gameObject.GetComponent<UIButton>().isEnabled = false;
			}
		} else {
			gameObject.GetComponent<UIButton>().isEnabled = false;
		}
		analytics = GameObject.Find("[devtodev_initialize]").GetComponent<DevtodevSolitaire>();
	}
	
	/// <summary>
	/// Hides the tick, plus and count icons. Callers then show the one that fits.
	/// </summary>
	public void DeacktivateIcons(){
		if(tick.activeSelf){
			tick.SetActive(false);
		}
		if(plus.activeSelf){
			plus.SetActive(false);
		}
		if(number.activeSelf){
			number.SetActive(false);
		}
	}
	
	private void OnClick(){
		DeacktivateIcons();
		// Recorded even when no cards are owned, before the purchase window opens.
		SocialManager.Instance.current_magic_card = index;
		if(SocialManager.Instance.magic_cards[index] > 0){
			// The first click selects the card and adds one to its analytics counter. A second
			// click deselects it and shows the count again.
			if(!SocialManager.Instance.is_magic[index]){
				tick.SetActive(true);
				SocialManager.Instance.is_magic[index] = true;
				switch(index){
				case 0:
					analytics.aside ++;
					break;
				case 1:
					analytics.next_card ++;
					break;
				case 2:
					analytics.faceup ++;
					break;
				case 3:
					analytics.obstacles_remover ++;
					break;
				}
			} else {
				number.SetActive(true);
				SocialManager.Instance.is_magic[index] = false;
			}
		} else {
			plus.SetActive(true);
			// The purchase window is not added while a second popup is open.
			if(!GameManager.is_second_popup){
				GameManager.Instance.AddWindow(buyMagicCardWnd, false);
			}
		}
	}
}
