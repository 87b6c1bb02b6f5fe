/*
 * Drives a leaderboard window that reads and writes rank slots shared with SocialManager. OnEnable
 * resets every friend and global slot to "-1". Update then sends one data request once the player
 * is logged in, and polls each frame until all twenty slots are ready; it then writes stars, names
 * and photos into rows found by name and resets the slots. A slot of "0" counts as ready and its
 * row is hidden. Clicks slide the window between two positions with a tween, and the tab methods
 * switch which list is active.
 */
using UnityEngine;

public class Leaderboard : MonoBehaviour
{
	/// <summary>
	/// leaderboardWnd is the panel that MoveLeaderboard slides; listFriends and listAll are the two
	/// row lists that the tab methods and Update switch on and off.
	/// </summary>
	public GameObject leaderboardWnd;
    public GameObject listFriends;
    public GameObject listAll;
    /// <summary>
    /// Chooses which branch the next MoveLeaderboard takes; FinishedMove flips it only once the
    /// tween ends.
    /// </summary>
    public bool open = true;
    /// <summary>
    /// Starts true and is set to false when the request is sent, which starts the per-frame
    /// polling; it returns to true once the rows are drawn. Together with isEnabled it limits the
    /// request to one per enable.
    /// </summary>
    private bool leaderboardData = true;
    private bool isEnabled = true;

    /// <summary>
    /// Shorthand for the SocialManager singleton, which holds the slot arrays and both dictionaries
    /// of player data.
    /// </summary>
    private SocialManager SM { get { return SocialManager.Instance; } }

    /// <summary>
    /// Sets every slot to "-1" so that ids left from an earlier display do not count as ready, and
    /// re-arms both flags so that Update sends a new request.
    /// </summary>
    private void OnEnable()
    {
        for (int i = 0; i < SM.topFriends.Length; i++)
        {
            SM.topFriends[i] = "-1";
        }

        for (int i = 0; i < SM.topAll.Length; i++)
        {
            SM.topAll[i] = "-1";
        }

        isEnabled = true;
        leaderboardData = true;
    }

    void Update()
    {
        // Nothing is requested until NetworkApi reports a login, so an enabled window waits frame
        // by frame for that.
        if (isEnabled && NetworkApi.Instance.IsLoggedIn && leaderboardData)
        {
            SM.LeaderboardData();
            leaderboardData = false;
            isEnabled = false;

            listFriends.SetActive(true);
            listAll.SetActive(true);
        }

        // Runs every frame while the data is pending; nothing is drawn until every slot passes the
        // checks below.
        if (!leaderboardData)
        {
            #region boolean
            // Rule for a friend slot: "0" is ready, "-1" is still pending (false), and any other
            // id is ready only when SocialData has it and its PhotoImg object tests true. Indexes
            // 0 to 9 are read directly, so topFriends and topAll must each hold at least ten
            // entries.
            bool friendReady1 = false;
            if (SM.topFriends[0] == "0") friendReady1 = true;
            else if (SM.topFriends[0] != "-1")
            {
                if (SM.SocialData.ContainsKey(SM.topFriends[0])) friendReady1 = SM.SocialData[SM.topFriends[0]].PhotoImg;
                else friendReady1 = false;
            }

            bool friendReady2 = false;
            if (SM.topFriends[1] == "0") friendReady2 = true;
            else if (SM.topFriends[1] != "-1")
            {
                if (SM.SocialData.ContainsKey(SM.topFriends[1])) friendReady2 = SM.SocialData[SM.topFriends[1]].PhotoImg;
                else friendReady2 = false;
            }

            bool friendReady3 = false;
            if (SM.topFriends[2] == "0") friendReady3 = true;
            else if (SM.topFriends[2] != "-1")
            {
                if (SM.SocialData.ContainsKey(SM.topFriends[2])) friendReady3 = SM.SocialData[SM.topFriends[2]].PhotoImg;
                else friendReady3 = false;
            }

            bool friendReady4 = false;
            if (SM.topFriends[3] == "0") friendReady4 = true;
            else if (SM.topFriends[3] != "-1")
            {
                if (SM.SocialData.ContainsKey(SM.topFriends[3])) friendReady4 = SM.SocialData[SM.topFriends[3]].PhotoImg;
                else friendReady4 = false;
            }

            bool friendReady5 = false;
            if (SM.topFriends[4] == "0") friendReady5 = true;
            else if (SM.topFriends[4] != "-1")
            {
                if (SM.SocialData.ContainsKey(SM.topFriends[4])) friendReady5 = SM.SocialData[SM.topFriends[4]].PhotoImg;
                else friendReady5 = false;
            }

            bool friendReady6 = false;
            if (SM.topFriends[5] == "0") friendReady6 = true;
            else if (SM.topFriends[5] != "-1")
            {
                if (SM.SocialData.ContainsKey(SM.topFriends[5]))
                    friendReady6 = SM.SocialData[SM.topFriends[5]].PhotoImg;
                else friendReady6 = false;
            }

            bool friendReady7 = false;
            if (SM.topFriends[6] == "0") friendReady7 = true;
            else if (SM.topFriends[6] != "-1")
            {
                if (SM.SocialData.ContainsKey(SM.topFriends[6]))
                    friendReady7 = SM.SocialData[SM.topFriends[6]].PhotoImg;
                else friendReady7 = false;
            }

            bool friendReady8 = false;
            if (SM.topFriends[7] == "0") friendReady8 = true;
            else if (SM.topFriends[7] != "-1")
            {
                if (SM.SocialData.ContainsKey(SM.topFriends[7]))
                    friendReady8 = SM.SocialData[SM.topFriends[7]].PhotoImg;
                else friendReady8 = false;
            }

            bool friendReady9 = false;
            if (SM.topFriends[8] == "0") friendReady9 = true;
            else if (SM.topFriends[8] != "-1")
            {
                if (SM.SocialData.ContainsKey(SM.topFriends[8]))
                    friendReady9 = SM.SocialData[SM.topFriends[8]].PhotoImg;
                else friendReady9 = false;
            }

            bool friendReady10 = false;
            if (SM.topFriends[9] == "0") friendReady10 = true;
            else if (SM.topFriends[9] != "-1")
            {
                if (SM.SocialData.ContainsKey(SM.topFriends[9])) friendReady10 = SM.SocialData[SM.topFriends[9]].PhotoImg;
                else friendReady10 = false;
            }

            // Global slots use SocialDataTopAll and also need a non-empty FirstName besides the
            // photo, so a player whose name has not arrived keeps the whole board waiting.
            bool allReady1 = false;
            if (SM.topAll[0] == "0") allReady1 = true;
            else if (SM.topAll[0] != "-1")
            {
                if (SM.SocialDataTopAll.ContainsKey(SM.topAll[0]))
                    allReady1 = SM.SocialDataTopAll[SM.topAll[0]].PhotoImg && SM.SocialDataTopAll[SM.topAll[0]].FirstName != string.Empty;
                else allReady1 = false;
            }

            bool allReady2 = false;
            if (SM.topAll[1] == "0") allReady2 = true;
            else if (SM.topAll[1] != "-1")
            {
                if (SM.SocialDataTopAll.ContainsKey(SM.topAll[1]))
                    allReady2 = SM.SocialDataTopAll[SM.topAll[1]].PhotoImg && SM.SocialDataTopAll[SM.topAll[1]].FirstName != string.Empty;
                else allReady2 = false;
            }

            bool allReady3 = false;
            if (SM.topAll[2] == "0") allReady3 = true;
            else if (SM.topAll[2] != "-1")
            {
                if (SM.SocialDataTopAll.ContainsKey(SM.topAll[2]))
                    allReady3 = SM.SocialDataTopAll[SM.topAll[2]].PhotoImg && SM.SocialDataTopAll[SM.topAll[2]].FirstName != string.Empty;
                else allReady3 = false;
            }

            bool allReady4 = false;
            if (SM.topAll[3] == "0") allReady4 = true;
            else if (SM.topAll[3] != "-1")
            {
                if (SM.SocialDataTopAll.ContainsKey(SM.topAll[3]))
                    allReady4 = SM.SocialDataTopAll[SM.topAll[3]].PhotoImg && SM.SocialDataTopAll[SM.topAll[3]].FirstName != string.Empty;
                else allReady4 = false;
            }

            bool allReady5 = false;
            if (SM.topAll[4] == "0") allReady5 = true;
            else if (SM.topAll[4] != "-1")
            {
                if (SM.SocialDataTopAll.ContainsKey(SM.topAll[4]))
                    allReady5 = SM.SocialDataTopAll[SM.topAll[4]].PhotoImg && SM.SocialDataTopAll[SM.topAll[4]].FirstName != string.Empty;
                else allReady5 = false;
            }

            bool allReady6 = false;
            if (SM.topAll[5] == "0") allReady6 = true;
            else if (SM.topAll[5] != "-1")
            {
                if (SM.SocialDataTopAll.ContainsKey(SM.topAll[5]))
                    allReady6 = SM.SocialDataTopAll[SM.topAll[5]].PhotoImg && SM.SocialDataTopAll[SM.topAll[5]].FirstName != string.Empty;
                else allReady6 = false;
            }

            bool allReady7 = false;
            if (SM.topAll[6] == "0") allReady7 = true;
            else if (SM.topAll[6] != "-1")
            {
                if (SM.SocialDataTopAll.ContainsKey(SM.topAll[6]))
                    allReady7 = SM.SocialDataTopAll[SM.topAll[6]].PhotoImg && SM.SocialDataTopAll[SM.topAll[6]].FirstName != string.Empty;
                else allReady7 = false;
            }

            bool allReady8 = false;
            if (SM.topAll[7] == "0") allReady8 = true;
            else if (SM.topAll[7] != "-1")
            {
                if (SM.SocialDataTopAll.ContainsKey(SM.topAll[7]))
                    allReady8 = SM.SocialDataTopAll[SM.topAll[7]].PhotoImg && SM.SocialDataTopAll[SM.topAll[7]].FirstName != string.Empty;
                else allReady8 = false;
            }

            bool allReady9 = false;
            if (SM.topAll[8] == "0") allReady9 = true;
            else if (SM.topAll[8] != "-1")
            {
                if (SM.SocialDataTopAll.ContainsKey(SM.topAll[8]))
                    allReady9 = SM.SocialDataTopAll[SM.topAll[8]].PhotoImg && SM.SocialDataTopAll[SM.topAll[8]].FirstName != string.Empty;
                else allReady9 = false;
            }

            bool allReady10 = false;
            if (SM.topAll[9] == "0") allReady10 = true;
            else if (SM.topAll[9] != "-1")
            {
                if (SM.SocialDataTopAll.ContainsKey(SM.topAll[9]))
                    allReady10 = SM.SocialDataTopAll[SM.topAll[9]].PhotoImg && SM.SocialDataTopAll[SM.topAll[9]].FirstName != string.Empty;
                else allReady10 = false;
            }
            #endregion boolean
            // All twenty flags must be true in the same frame. If, say, only friend 3's photo is
            // still loading, nothing is written and the check repeats next frame.
            if (friendReady1 && friendReady2 && friendReady3 && friendReady4 && friendReady5 && friendReady6 && friendReady7 && friendReady8 && friendReady9 && friendReady10 && allReady1 &&
                    allReady2 && allReady3 && allReady4 && allReady5 && allReady6 && allReady7 && allReady8 && allReady9 && allReady10)
            {
                // Both lists are shown while the rows are filled, because Find does not return
                // inactive objects; the tab the player has chosen since is shown again after.
                bool tabAll = !listFriends.activeSelf;
                listFriends.SetActive(true);
                listAll.SetActive(true);
                // Row objects carry a 1-based suffix, so k = 0 fills "LeaderboardResultFriend1",
                // "LeaderboardNameFriend1" and so on.
                for (int k = 0; k < SM.topFriends.Length; k++)
                {
                    if (SM.topFriends[k] != "0" && SM.SocialData.ContainsKey(SM.topFriends[k]))
                    {
                        GameObject goStars = GameObject.Find("LeaderboardResultFriend" + (k + 1));
                        // Shows "stars/maximum", where the maximum is three per entry of SM.stars;
                        // with 20 entries and 37 stars the label reads "37/60".
                        if (goStars) goStars.GetComponent<UILabel>().text = SM.SocialData[SM.topFriends[k]].Stars.ToString() + "/" + (SM.stars.Length * 3).ToString();
                        GameObject goName = GameObject.Find("LeaderboardNameFriend" + (k + 1));
                        if (goName) goName.GetComponent<UILabel>().text = SM.SocialData[SM.topFriends[k]].FirstName;
                        GameObject goPhoto = GameObject.Find("LeaderboardPhotoFriend" + (k + 1));
                        if (goPhoto) goPhoto.GetComponent<UITexture>().mainTexture = SM.SocialData[SM.topFriends[k]].PhotoImg;
                        GameObject goLeaderboard = GameObject.Find("LeaderboardFriend" + (k + 1));
                        // Alpha 1 makes the row visible. Any row object that Find does not return
                        // is skipped, not filled.
                        if (goLeaderboard) goLeaderboard.GetComponent<UISprite>().alpha = 1;
                    }
                    else
                    {
                        GameObject goFriend = GameObject.Find("LeaderboardFriend" + (k + 1));
                        // Slots holding "0", or ids missing from SocialData, get their row hidden
                        // by alpha 0 rather than deactivated.
                        if (goFriend) goFriend.GetComponent<UISprite>().alpha = 0;
                    }
                    // Each slot goes back to "-1" once drawn, so a later display must refill it
                    // before it counts as ready again.
                    SM.topFriends[k] = "-1";
                }

                for (int b = 0; b < SM.topAll.Length; b++)
                {
                    if (SM.topAll[b] != "0" && SM.SocialDataTopAll.ContainsKey(SM.topAll[b]))
                    {
                        GameObject goStars = GameObject.Find("LeaderboardResultAll" + (b + 1));
                        if (goStars) goStars.GetComponent<UILabel>().text = SM.SocialDataTopAll[SM.topAll[b]].Stars.ToString() + "/" + (SM.stars.Length * 3).ToString();
                        GameObject goName = GameObject.Find("LeaderboardNameAll" + (b + 1));
                        if (goName) goName.GetComponent<UILabel>().text = SM.SocialDataTopAll[SM.topAll[b]].FirstName;
                        GameObject goPhoto = GameObject.Find("LeaderboardPhotoAll" + (b + 1));
                        if (goPhoto) goPhoto.GetComponent<UITexture>().mainTexture = SM.SocialDataTopAll[SM.topAll[b]].PhotoImg;
                        GameObject goLeaderboard = GameObject.Find("LeaderboardAll" + (b + 1));
                        if (goLeaderboard) goLeaderboard.GetComponent<UISprite>().alpha = 1;
                    }
                    else
                    {
                        GameObject goAll = GameObject.Find("LeaderboardAll" + (b + 1));
                        if (goAll) goAll.GetComponent<UISprite>().alpha = 0;
                    }
                    // Same reset for the global slots.
                    SM.topAll[b] = "-1";
                }
                // The friends list is shown after filling, unless the player has chosen the "all"
                // tab. leaderboardData becomes true, which stops the polling.
                listAll.SetActive(tabAll);
                listFriends.SetActive(!tabAll);
                // Stops the polling. Since isEnabled stays false, no new request is made until the
                // component is disabled and enabled again.
                leaderboardData = true;
            }         
        }
    }

    /// <summary>
    /// Click handler on this object; it toggles the window with the default 0.3-second duration.
    /// </summary>
    void OnClick()
    {
        MoveLeaderboard();
    }

    /// <summary>
    /// Target y is -height. UIWidget heights are integers, so the halves truncate (401 / 2 = 200).
    /// For a 1000-high MapContainer and a 400-high window, the first branch gives y = -(500 - 200)
    /// = -300. With this widget 60 high, the second gives y = -(500 + (200 - 60 - 20)) = -620.
    /// </summary>
    public void MoveLeaderboard(float duration = 0.3f)
    {
        TweenPosition tp;
        float height = 0;
        if (open)
        {
            height = (GameObject.Find("MapContainer").GetComponent<UIWidget>().height / 2) -
                    (leaderboardWnd.GetComponent<UIWidget>().height / 2);
            tp = TweenPosition.Begin(leaderboardWnd, duration, new Vector3(0, -height, 0));
            GameObject GO = GameObject.Find("SettingsButton");
            // The settings panel is closed only in this branch, and only if a "SettingsButton"
            // object is found.
            if (GO) GO.GetComponent<SettingsButton>().CloseSettingsPanel();
        }
        else
        {
            height = (GameObject.Find("MapContainer").GetComponent<UIWidget>().height / 2) +
                    ((leaderboardWnd.GetComponent<UIWidget>().height / 2) -
                    this.gameObject.GetComponent<UIWidget>().height - 20f);
            tp = TweenPosition.Begin(leaderboardWnd, duration, new Vector3(0, -height, 0));
        }
        // The callback is added as one-shot, so it fires once for this tween. A click made during
        // the tween still sees the old open value and picks the same branch.
        EventDelegate.Add(tp.onFinished, FinishedMove, true);
    }

    /// <summary>
    /// Flips open after the move; the pointer shows "arrow_up" when open becomes true and
    /// "arrow_down" otherwise.
    /// </summary>
    void FinishedMove()
    {
        open = !open;
        if (open) GameObject.Find("LeaderboardPointer").GetComponent<UISprite>().spriteName = "arrow_up";
        else GameObject.Find("LeaderboardPointer").GetComponent<UISprite>().spriteName = "arrow_down";
    }

    /// <summary>
    /// Shows the friends list and marks its tab with "wnd_leaderboard_bookmark2". Update reads
    /// listFriends.activeSelf to restore this choice after filling the rows.
    /// </summary>
    public void TopFriends()
    {
        listAll.SetActive(false);
        listFriends.SetActive(true);
        GameObject.Find("TopAllButton").GetComponent<UIButton>().normalSprite = "wnd_leaderboard_bookmark1";
        GameObject.Find("TopFriendsButton").GetComponent<UIButton>().normalSprite = "wnd_leaderboard_bookmark2";
    }

    /// <summary>
    /// Mirror of TopFriends: it shows the global list and gives the "bookmark2" sprite to the
    /// TopAll button.
    /// </summary>
    public void TopAll()
    {
        listFriends.SetActive(false);
        listAll.SetActive(true);
        GameObject.Find("TopFriendsButton").GetComponent<UIButton>().normalSprite = "wnd_leaderboard_bookmark1";
        GameObject.Find("TopAllButton").GetComponent<UIButton>().normalSprite = "wnd_leaderboard_bookmark2";
    }
}
