/*
 * Lose-level popup. Start finds the Level, asks for the level's score data, fills the title,
 * target and best-result labels, records the failed level to analytics and may show a special
 * offer. Update polls until the player's points and all three top-friend entries are ready, shows
 * the best result, then sets those shared values back to -1. The popup listens on its own object
 * name to reopen the map, and Escape closes it.
 */
using UnityEngine;

public class LoseLevel : MonoBehaviour {
	public GameObject action;
	public GameObject againButton;

	private Level m_level;
	/// <summary>
	/// False until Update has shown the best result.
	/// </summary>
	private bool selectData;
	private DevtodevSolitaire analytics { get { return DevtodevSolitaire.Instance; } }

	private void Start () {
		m_level = GameObject.Find("LevelWindow").GetComponent<Level>();
		// The request goes out here. Update then waits for the reply before filling BestResult,
		// which is blank until then.
		SocialManager.Instance.SelectData(m_level.CurrentLevel);
		selectData = false;
		GameObject.Find ("TitleLoseLevel").GetComponent<UILabel> ().text = Localization.Get ("Level") + m_level.CurrentLevel.ToString ();
		GameObject.Find ("InfoLoseDescription").GetComponent<UILabel> ().text = Localization.Get(m_level.Levels[m_level.CurLevel].levelTarget.ToString());
		GameObject.Find ("BestResult").GetComponent<UILabel> ().text = string.Empty;
		// Parameters
		m_level.analytics.spent_gold = m_level.analytics.start_level_gold - SocialManager.Instance.gold;
		m_level.analytics.EndLevel (m_level.CurrentLevel, false);
		// The offer is shown only if the action object is assigned and next_level is above 7. The
		// again button moves down 220 units to make room for it.
		if (action && SocialManager.Instance.next_level > 7) {
			Vector3 vec = againButton.transform.localPosition;
			vec.y -= 220;
			againButton.transform.localPosition = vec;
			SocialManager.Instance.ActionCalculation(action);
			//Display an offer
			analytics.SpecialOfferDisplay("Lose level window");
		}
		// Opening the shop from losing the level
		analytics.reasonBuyingSale = "Lose level window";
	}

	private void OnEnable(){
		EventManager.StartListening(gameObject.name, OpenMap);
	}
	
	private void OnDisable(){
		EventManager.StopListening(gameObject.name, OpenMap);
	}
	
	private void Update () {
		if(!selectData){
			int result = SocialManager.Instance.SocialData[SocialManager.Instance.UserId].Points;
			bool friend1Ready, friend2Ready, friend3Ready;
			// A friend entry of "0" counts as ready and "-1" as not ready. Any other entry is
			// ready once that friend's PhotoImg is true.
			if(SocialManager.Instance.topFriends[0] == 0.ToString()){
				friend1Ready = true;
			} else if(SocialManager.Instance.topFriends[0] == (-1).ToString()){
				friend1Ready = false;
			} else {
				friend1Ready = SocialManager.Instance.SocialData[SocialManager.Instance.topFriends[0]].PhotoImg;
			}
			
			if(SocialManager.Instance.topFriends[1] == 0.ToString()){
				friend2Ready = true;
			} else if(SocialManager.Instance.topFriends[1] == (-1).ToString()){
				friend2Ready = false;
			} else {
				friend2Ready = SocialManager.Instance.SocialData[SocialManager.Instance.topFriends[1]].PhotoImg;
			}
			
			if(SocialManager.Instance.topFriends[2] == 0.ToString()){
				friend3Ready = true;
			} else if(SocialManager.Instance.topFriends[2] == (-1).ToString()){
				friend3Ready = false;
			} else {
				friend3Ready = SocialManager.Instance.SocialData[SocialManager.Instance.topFriends[2]].PhotoImg;
			}
			if(result != -1 && friend1Ready && friend2Ready && friend3Ready){
				GameObject.Find ("BestResult").GetComponent<UILabel> ().text = result.ToString();
				// The points and friends are set back to -1, so the next window waits for a fresh
				// reply instead of reusing this one.
				SocialManager.Instance.SocialData[SocialManager.Instance.UserId].Points = -1;
				SocialManager.Instance.topFriends[0] = (-1).ToString();
				SocialManager.Instance.topFriends[1] = (-1).ToString();
				SocialManager.Instance.topFriends[2] = (-1).ToString();
				selectData = true;
			}
		}
		if(Input.GetKeyDown(KeyCode.Escape) && gameObject != null){
			ExitWindow ();
		}
	}
	
	public void ExitWindow(){
		// Closes through WindowAnimation with true, then clears the level's analytics values.
		gameObject.GetComponent<WindowAnimation>().CloseWindow(true);
		// Parameters 
		m_level.analytics.ResetParams();
	}

	// Open map window
	private void OpenMap(){
		// Open map
		m_level.wndMap.SetActive(true);
	}

	public void BuySpecialOffer(){
		// Click special offer
		analytics.SpecialOfferBuy();
	}
}
