/*
 * Talks to the game server over HTTP GET requests built from protocol, host and serverUrl, and
 * copies the replies into the shared SocialManager state and into ZPlayerPrefs. Each public
 * coroutine sends one method=... query. The query carries the social network, the user id, the
 * platform and AuthKey, waits for the WWW download, and then parses a reply of the form
 * key=value&key=value. Login has to run first, because it computes AuthKey, reconciles local and
 * server progress, and then starts follow-up coroutines such as SelectData, GoldData or
 * LeaderbordData. Results reach other code through SocialManager fields and through EventManager
 * events such as SelectData_done.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using System;
using System.Globalization;
using Facebook.Unity;
using Newtonsoft.Json.Linq;

/// <summary>
/// Singleton component that registers itself in Start and survives scene loads; its IEnumerator
/// methods are coroutines and do nothing until they are run with StartCoroutine.
/// </summary>
public class NetworkApi : MonoBehaviour
{
	private static NetworkApi _instance;
	/// <summary>
	/// Stays null until Start has run on the component, so code that reads it earlier gets null.
	/// </summary>
	public static NetworkApi Instance
	{
		get
		{
			return _instance;
		}
	}
	public string protocol = "https";
	public string host = "server.example/facebook";
	public string serverUrl = "api/index2.php";
	public string avatarUrl = "images/avatar";
	public string actionsUrl = "images/actions";
	/// <summary>
	/// appSecret is hashed together with the user id into AuthKey; key and iv are passed only to
	/// Mnemonic.Crypt.EncryptPHP for the data parameter of gold and wheel requests.
	/// </summary>
	public string appSecret = "YOUR_APP_SECRET";
	string key = "YOUR_ENCRYPTION_KEY";
	string iv = "YOUR_ENCRYPTION_IV";
	/// <summary>
	/// Set by Login and sent as auth_key in every request; a request made before Login concatenates
	/// the unset (null) value, which appears as an empty string in the URL.
	/// </summary>
	private string AuthKey
	{
		get; set;
	}
	/// <summary>
	/// Login clears this flag on entry and sets it again once the reply has been applied.
	/// </summary>
	public bool IsLoggedIn
	{
		get;
		set;
	}
	/// <summary>
	/// Shorthand for SocialManager.Instance, read anew on each access; it holds the player, friend,
	/// shop and promotion state that the replies fill.
	/// </summary>
	private SocialManager SM
	{
		get
		{
			return SocialManager.Instance;
		}
	}

	/// <summary>
	/// The singleton is assigned here rather than in Awake, so it becomes available only from the
	/// first Start onward.
	/// </summary>
	void Start()
	{
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void ErrorServer(string message)
	{
		Debug.LogError(message);
	}

	/// <summary>
	/// Returns the MD5 of the UTF-8 bytes as 32 lowercase hex characters. Each byte is padded to
	/// two digits, so 0x0A becomes 0a and not a, which keeps the length fixed.
	/// </summary>
	private string GetHashMd5(string strToEncrypt)
	{
		UTF8Encoding ue = new UTF8Encoding();
		byte[] bytes = ue.GetBytes(strToEncrypt);

		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		byte[] hashBytes = md5.ComputeHash(bytes);

		string hashString = string.Empty;
		for (int i = 0; i < hashBytes.Length; i++)
		{
			hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
		}
		return hashString.PadLeft(32, '0');
	}

	/// <summary>
	/// Asks the server only for its minimum version. A network error ends the coroutine silently,
	/// an empty reply is logged, "block" shows error_block, and an older app shows error_version.
	/// </summary>
	public IEnumerator MinVersion()
	{
		Debug.Log("NA MinVersion");
		WWW www = new WWW(protocol + "://" + host + "/" + serverUrl + "?method=version");
		if (!www.isDone)
			yield return www;
		if (!string.IsNullOrEmpty(www.error))
			yield break;
		if (www.text == string.Empty)
		{
			ErrorServer("Error on the game server! (метод version)");
			yield break;
		}
		if (www.text == "block")
		{
			SM.ServicesMessage("error_block");
			yield break;
		}
		// The reply is a query-string list, so version=1.2&gold=50 becomes {version: "1.2", gold:
		// "50"}. ToDictionary throws if a key repeats, and a pair with an empty value splits into
		// one element, so v[1] throws. Every method below parses its reply this way.
		string[] pars = www.text.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
		var dic = pars.Select(n => n.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries)).ToDictionary(k => k[0], v => v[1]);
		// Versions compare as invariant-culture floats. An app at 1.5 against a server value of
		// 1.6 gives 1.5 < 1.6 and shows error_version; 1.10 parses as 1.1 and counts as lower than
		// 1.9.
		if (float.Parse(Application.version, CultureInfo.InvariantCulture) < float.Parse(dic["version"], CultureInfo.InvariantCulture))
		{
			SM.ServicesMessage("error_version");
			yield break;
		}
	}

	/// <summary>
	/// Maps the runtime to the server's platform name: the Windows editor counts as android, and
	/// macOS builds and the macOS editor count as ios. Any other platform yields an empty string.
	/// </summary>
	public string Platform()
	{
		string platform = string.Empty;
		switch (Application.platform)
		{
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.Android:
				platform = "android";
				break;
			case RuntimePlatform.IPhonePlayer:
			case RuntimePlatform.OSXEditor:
			case RuntimePlatform.OSXPlayer:
				platform = "ios";
				break;
		}
		return platform;
	}

	/// <summary>
	/// Logs the player in and applies the whole profile from the reply. The optional arguments only
	/// choose which follow-up coroutines start after the reply has been applied, and Login passes
	/// some of them on to those coroutines.
	/// </summary>
	public IEnumerator Login(int level = 0, string target = "", string lot = "", string transactionID = "", bool leaderboard = false, string socialNetNew = "", string userIdNew = "", string sig = "", string targets = "", string give_target = "", bool action = false, string wheel_target = "")
	{
		Debug.Log("NA Login");
		IsLoggedIn = false;
		SM.isConnected = true;
		// AuthKey must be set before the request because the request sends it. SM.SocialData must
		// already hold an entry for SM.UserId, or the name and photo lookups throw.
		AuthKey = GetHashMd5(appSecret + "_" + SM.UserId);
		string img = SM.SocialData[SM.UserId].Photo;
		img = WWW.EscapeURL(img);
		WWW www = new WWW(protocol + "://" + host + "/" + serverUrl + "?method=login&social_net=" + SM.socialNet + "&user_id=" + SM.UserId + "&social_net2=" + socialNetNew + "&user_id2=" + userIdNew + "&lastname=" + WWW.EscapeURL(SM.SocialData[SM.UserId].LastName) + "&firstname=" + WWW.EscapeURL(SM.SocialData[SM.UserId].FirstName) + "&platform=" + Platform() + "&store=" + SM.store + "&photo=" + img + "&lang=" + SM.lang + "&auth_key=" + AuthKey + "&session_key=mobile");
		if (!www.isDone)
			yield return www;
		if (!string.IsNullOrEmpty(www.error))
			yield break;
		if (www.text == string.Empty)
		{
			IsLoggedIn = true;
			ErrorServer("Error on the game server! (метод login)");
			yield break;
		}
		if (www.text == "block")
		{
			SM.ServicesMessage("error_block");
			yield break;
		}
		Debug.Log("NA Login Running");
		string[] pars = www.text.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
		var dic = pars.Select(n => n.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries)).ToDictionary(k => k[0], v => v[1]);
		
		if (float.Parse (Application.version, CultureInfo.InvariantCulture) < float.Parse (dic ["version"], CultureInfo.InvariantCulture)) {
			SM.ServicesMessage("error_version");
			yield break;
		}

		// When the server returns a different uid, the player's identity moves to it. AuthKey is
		// rehashed for the new id, a fresh SocialData entry built from the server's names replaces
		// the old one, and the new id and names are saved to prefs.
		if (SM.UserId != dic["uid"])
		{
			string otherId = SM.UserId;
			SM.UserId = dic["uid"];
			AuthKey = GetHashMd5(appSecret + "_" + SM.UserId);

			SocialData sd = new SocialData();
			sd.ViewerId = SM.UserId;
			sd.FirstName = dic["firstname"];
			// The server sends -.-.- for a missing last name, and it is stored as an empty string.
			sd.LastName = dic["lastname"] == "-.-.-" ? string.Empty : dic["lastname"];
			sd.Points = -1;
			sd.Stars = -1;
			if (SM.SocialData.ContainsKey(sd.ViewerId))
				SM.SocialData[sd.ViewerId] = sd;
			else
				SM.SocialData.Add(sd.ViewerId, sd);
			// The old entry is removed only after the new one is stored; the two ids differ in
			// this branch, so the new entry stays.
			SM.SocialData.Remove(otherId);

			ZPlayerPrefs.SetString("UserId", SM.UserId);
			ZPlayerPrefs.SetString("FirstName", SM.SocialData[SM.UserId].FirstName);
			ZPlayerPrefs.SetString("LastName", SM.SocialData[SM.UserId].LastName);
			// The social network is switched only when a non-empty, different one was passed in.
			if (socialNetNew != string.Empty && socialNetNew != SM.socialNet)
			{
				SM.socialNet = socialNetNew;
				ZPlayerPrefs.SetString("socialNet", SM.socialNet);
			}
		}

		// Levels sync by points, and the side with more points wins; a missing s or p key counts
		// as 0. With 1200 points locally and 900 on the server, UpdateData pushes 1200 with
		// synchr=True. With 1500 on the server, the server's stars and points are saved locally.
		// Equal points change nothing.
		for (int i = 0; i < SM.stars.Length; i++)
		{
			int serverStars = 0;
			int serverPoints = 0;
			if (dic.ContainsKey("s" + (i + 1)))
				serverStars = int.Parse(dic["s" + (i + 1)]);
			if (dic.ContainsKey("p" + (i + 1)))
				serverPoints = int.Parse(dic["p" + (i + 1)]);
			if (SM.points[i] < serverPoints)
			{
				SM.stars[i] = serverStars;
				SM.points[i] = serverPoints;
				ZPlayerPrefs.SetInt("Stars" + (i + 1), SM.stars[i]);
				ZPlayerPrefs.SetInt("Points" + (i + 1), SM.points[i]);
			}
			else if (SM.points[i] > serverPoints)
				StartCoroutine(UpdateData(i + 1, SM.stars[i], SM.points[i], true));
		}

		// From here on, keys such as gold, item_*, magic_*, best, is_payment and ac_* are read
		// without a check. A reply that lacks any of them throws and ends the coroutine before
		// IsLoggedIn is set.
		SM.gold = int.Parse(dic["gold"]);
		ZPlayerPrefs.SetInt("gold", SM.gold);

		// Shop items use 1-based keys (item_l1, item_g1, item_p1), while the magic lots below use
		// 0-based keys (magic_l0, magic_c0, magic_p0).
		for (int i = 0; i < SM.itemsLot.Length; i++)
		{
			SM.itemsLot[i] = dic["item_l" + (i + 1)];
			SM.itemsGold[i] = int.Parse(dic["item_g" + (i + 1)]);
			SM.itemsPrice[i] = float.Parse(dic["item_p" + (i + 1)], CultureInfo.InvariantCulture);
			ZPlayerPrefs.SetString("itemsLot" + (i + 1), SM.itemsLot[i]);
			ZPlayerPrefs.SetInt("itemsGold" + (i + 1), SM.itemsGold[i]);
			ZPlayerPrefs.SetFloat("itemsPrice" + (i + 1), SM.itemsPrice[i]);
		}

		for (int i = 0; i < SM.magic_lot.Length; i++)
		{
			SM.magic_lot[i] = dic["magic_l" + i];
			SM.magic_cards[i] = int.Parse(dic["magic_c" + i]);
			SM.magic_price[i] = int.Parse(dic["magic_p" + i]);
			ZPlayerPrefs.SetString("MagicLot" + i, SM.magic_lot[i]);
			ZPlayerPrefs.SetInt("MagicCards" + i, SM.magic_cards[i]);
			ZPlayerPrefs.SetInt("MagicPrice" + i, SM.magic_price[i]);
		}

		SM.best_position = int.Parse(dic["best"]);
		ZPlayerPrefs.SetInt("best_position", SM.best_position);
		SM.isPayment = int.Parse(dic["is_payment"]);
		ZPlayerPrefs.SetInt("isPayment", SM.isPayment);

		// The server lists up to 8 wheel lots as wheel_l0..wheel_l7, and missing slots become
		// empty strings. Each local SM.wheel_lot entry is matched by name and takes that slot's
		// wheel_c count, so if local wheel_lot[2] equals wheel_l5 it gets wheel_c5. Local lots
		// with no match keep their counts.
		string[] wheel_arr = new string[8];
		for (int i = 0; i < wheel_arr.Length; i++)
		{
			if (dic.ContainsKey("wheel_l" + i))
				wheel_arr[i] = dic["wheel_l" + i];
			else
				wheel_arr[i] = string.Empty;
		}
		for (int j = 0; j < SM.wheel_lot.Length; j++)
		{
			for (int i = 0; i < wheel_arr.Length; i++)
			{
				if (SM.wheel_lot[j] == wheel_arr[i])
				{
					if (dic.ContainsKey("wheel_c" + i))
						SM.wheel_count[j] = int.Parse(dic["wheel_c" + i]);
					break;
				}
			}
		}
		// Spin and undo prices are optional; without the key the previous price stays.
		if (dic.ContainsKey("spin"))
			SM.spin_price = int.Parse(dic["spin"]);

		if (dic.ContainsKey("undo"))
			SM.undo_move_price = int.Parse(dic["undo"]);

		// The avatar URL is built from the file name the server sends, and DownloadPhoto runs as a
		// separate coroutine.
		SM.SocialData[SM.UserId].Photo = protocol + "://" + host + "/" + avatarUrl + "/" + dic["avatar"];
		StartCoroutine(SM.SocialData[SM.UserId].DownloadPhoto());
		// The ad flag is written only while the stored value is 0, so once it is nonzero later
		// logins leave it as it is.
		if (ZPlayerPrefs.GetInt("ad_delete", 0, true) == 0)
			ZPlayerPrefs.SetInt("ad_delete", int.Parse(dic["ad"]));

		// The higher tutorial level wins. A server value above the local one is adopted, and a
		// local value above the server's is pushed back through OptionsData.
		if (SM.tutorialLevel < int.Parse(dic["tutorial"]))
		{
			SM.tutorialLevel = int.Parse(dic["tutorial"]);
			ZPlayerPrefs.SetInt("tutorialLevel", SM.tutorialLevel);
		}
		else if (SM.tutorialLevel > int.Parse(dic["tutorial"]))
			StartCoroutine(OptionsData(SM.tutorialLevel));


		SM.action_timer = int.Parse(dic["ac_timer"]);
		SM.action_timer2 = int.Parse(dic["ac_timer2"]);
		// Promotions "0" and "1" must already exist in SM.ActionData and are filled from the ac_*
		// and ac_*2 keys; a message of 0 means no message. A type above 1 marks Beginner, but
		// unlike ActionTimer, a type of 1 or less leaves the current type unchanged.
		SM.ActionData["0"].Code = dic["ac_code"];
		SM.ActionData["0"].Message = dic["ac_msg"] == "0" ? string.Empty : dic["ac_msg"];
		SM.ActionData["0"].Image = protocol + "://" + host + "/" + actionsUrl + "/" + dic["ac_img"];
		SM.ActionData["0"].Koef = float.Parse(dic["ac_koef"], CultureInfo.InvariantCulture);
		if (dic.ContainsKey("ac_type"))
		{
			if (int.Parse(dic["ac_type"]) > 1)
				SM.ActionData["0"].type = TypeAction.Beginner;
		}
		// Each slot takes ac_koef_N when it is sent and otherwise keeps its current value, and any
		// slot equal to 1 falls back to the base Koef. With Koef 1.5 and ac_koef_2=1, Koefs[1]
		// becomes 1.5.
		for (int i = 0; i < SM.ActionData["0"].Koefs.Length; i++)
		{
			if (dic.ContainsKey("ac_koef_" + (i + 1)))
				SM.ActionData["0"].Koefs[i] = float.Parse(dic["ac_koef_" + (i + 1)], CultureInfo.InvariantCulture);
			if (SM.ActionData["0"].Koefs[i] == 1)
				SM.ActionData["0"].Koefs[i] = SM.ActionData["0"].Koef;
		}
		SM.ActionData["1"].Code = dic["ac_code2"];
		SM.ActionData["1"].Message = dic["ac_msg2"] == "0" ? string.Empty : dic["ac_msg2"];
		SM.ActionData["1"].Image = protocol + "://" + host + "/" + actionsUrl + "/" + dic["ac_img2"];
		SM.ActionData["1"].Koef = float.Parse(dic["ac_koef2"], CultureInfo.InvariantCulture);
		if (dic.ContainsKey("ac_type2"))
		{
			if (int.Parse(dic["ac_type2"]) > 1)
				SM.ActionData["1"].type = TypeAction.Beginner;
		}
		for (int i = 0; i < SM.ActionData["1"].Koefs.Length; i++)
		{
			if (dic.ContainsKey("ac_koef2_" + (i + 1)))
				SM.ActionData["1"].Koefs[i] = float.Parse(dic["ac_koef2_" + (i + 1)], CultureInfo.InvariantCulture);
			if (SM.ActionData["1"].Koefs[i] == 1)
				SM.ActionData["1"].Koefs[i] = SM.ActionData["1"].Koef;
		}

		// Follow-up requests start only here, after AuthKey and the user id are final, so they
		// send the right user_id and auth_key.
		IsLoggedIn = true;
		if (level > 0)
			StartCoroutine(SelectData(level));
		if (target != string.Empty)
		{
			// gold is set to -1 while a purchase or use is pending. GoldData restores it from
			// prefs on failure or sets it from its reply, and the SelectData that GetGoldData
			// starts writes it again from the server.
			SM.gold = -1;
			SM.give_gold = -1;
			StartCoroutine(GoldData(target, lot, transactionID, sig));
		}
		if (targets != string.Empty)
		{
			SM.gold = -1;
			StartCoroutine(UseData(targets));
		}
		if (give_target != string.Empty)
			StartCoroutine(GiveData(give_target));
		if (wheel_target != string.Empty)
			StartCoroutine(WheelData(wheel_target));
		if (leaderboard)
			StartCoroutine(LeaderbordData());
		if (action)
			StartCoroutine(ActionTimer());

		// GetProfile and GetFriends are passed as the result callbacks. Friends they add to
		// SM.SocialData are sent in the friends list of later select and leaderboard requests.
		if (FB.IsLoggedIn)
		{
			FB.API("/me?fields=id,first_name,last_name,picture", HttpMethod.GET, GetProfile, new Dictionary<string, string>());
			FB.API("/me/friends?fields=id,first_name,last_name,picture", HttpMethod.GET, GetFriends, null);
		}

		StartCoroutine(GetGoldData());
		Debug.Log("NA Login End");
	}

	/// <summary>
	/// Waits one second, then runs SelectData(0). Level 0 is not -1, so that call refreshes the
	/// player's points and the top friends as well as gold.
	/// </summary>
	IEnumerator GetGoldData()
	{
		Debug.Log("NA GetGoldData");
		yield return new WaitForSeconds(1f);
		StartCoroutine(SelectData(0));
	}

	/// <summary>
	/// Only a result with no error and no cancellation is applied. The name and photo URL are read
	/// from the raw JSON, stored on the player's entry and saved to prefs, so
	/// o["picture"]["data"]["url"] must be present.
	/// </summary>
	private void GetProfile(IGraphResult result)
	{
		if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
		{
			JObject o = JObject.Parse(result.RawResult);
			SM.SocialData[SM.UserId].FirstName = o["first_name"].ToString();
			SM.SocialData[SM.UserId].LastName = o["last_name"].ToString();
			SM.SocialData[SM.UserId].Photo = o["picture"]["data"]["url"].ToString();

			ZPlayerPrefs.SetString("FirstName", SM.SocialData[SM.UserId].FirstName);
			ZPlayerPrefs.SetString("LastName", SM.SocialData[SM.UserId].LastName);
			ZPlayerPrefs.SetString("Photo", SM.SocialData[SM.UserId].Photo);
		}
	}

	/// <summary>
	/// Adds or replaces one SocialData entry for each friend in the data list. The photo stays
	/// empty, and Points and Stars start at -1 until select or leaderboard replies fill them.
	/// </summary>
	private void GetFriends(IGraphResult result)
	{
		Debug.Log("NA GetFriends");
		if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
		{
			var dic = (Dictionary<string, object>)result.ResultDictionary;
			List<object> friendsList = dic["data"] as List<object>;
			foreach (var friend in friendsList)
			{
				Dictionary<string, object> dict = friend as Dictionary<string, object>;
				SocialData sd = new SocialData();
				sd.ViewerId = dict["id"].ToString();
				// An empty first name falls back to the last name, so the friend always has a
				// display name if either is set.
				sd.FirstName = dict["first_name"].ToString() == string.Empty ? dict["last_name"].ToString() : dict["first_name"].ToString();
				sd.LastName = dict["last_name"].ToString();
				sd.Photo = string.Empty;
				sd.Points = -1;
				sd.Stars = -1;
				if (SM.SocialData.ContainsKey(sd.ViewerId))
					SM.SocialData[sd.ViewerId] = sd;
				else
					SM.SocialData.Add(sd.ViewerId, sd);
			}
		}
	}

	/// <summary>
	/// Sends one level's stars and points and never reads the reply. synchr is sent as True or
	/// False, the text of a C# bool.
	/// </summary>
	public IEnumerator UpdateData(int level, int stars, int points, bool synchronization = false)
	{
		Debug.Log("NA UpdateData");
		WWW www = new WWW(protocol + "://" + host + "/" + serverUrl + "?method=update&social_net=" + SM.socialNet + "&user_id=" + SM.UserId + "&level=" + level + "&stars=" + stars + "&points=" + points + "&synchr=" + synchronization + "&platform=" + Platform() + "&auth_key=" + AuthKey + "&session_key=mobile");
		if (!www.isDone)
			yield return www;
		if (!string.IsNullOrEmpty(www.error))
			yield break;
	}

	/// <summary>
	/// Every exit except an exception raises SelectData_done, so listeners waiting on it are
	/// released on failures too.
	/// </summary>
	public IEnumerator SelectData(int level)
	{
		Debug.Log("NA SelectData");
		// All known ids are joined with underscores, for example 11, 22 and 33 become 11_22_33.
		// The player's own entry is in SocialData, so its id is included, and the order follows
		// the dictionary's enumeration.
		string strIdFriends = string.Empty;
		foreach (SocialData sd in SM.SocialData.Values)
		{
			if (strIdFriends != string.Empty)
				strIdFriends += "_";
			strIdFriends += sd.ViewerId;
		}

		WWW www = new WWW(protocol + "://" + host + "/" + serverUrl + "?method=select&social_net=" + SM.socialNet + "&user_id=" + SM.UserId + "&level=" + level + "&friends=" + strIdFriends + "&platform=" + Platform() + "&auth_key=" + AuthKey + "&session_key=mobile");
		if (!www.isDone)
			yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			EventManager.TriggerEvent("SelectData_done");
			yield break;
		}
		if (www.text == string.Empty)
		{
			EventManager.TriggerEvent("SelectData_done");
			ErrorServer("Error on the game server! (метод select)");
			yield break;
		}
		if (www.text == "block")
		{
			EventManager.TriggerEvent("SelectData_done");
			SM.ServicesMessage("error_block");
			yield break;
		}
		string[] pars = www.text.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
		var dic = pars.Select(n => n.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries)).ToDictionary(k => k[0], v => v[1]);

		if (float.Parse (Application.version, CultureInfo.InvariantCulture) < float.Parse (dic ["version"], CultureInfo.InvariantCulture)) {
			EventManager.TriggerEvent("SelectData_done");
			SM.ServicesMessage("error_version");
			yield break;
		}

		SM.gold = int.Parse(dic["gold"]);
		ZPlayerPrefs.SetInt("gold", SM.gold);

		// Level -1 asks only for gold. Any other level also sets the player's points and the three
		// top friends f1..f3 with points p and avatar a; ids missing from SocialData are still
		// stored in topFriends but get no points or photo.
		if (level != -1)
		{
			SM.SocialData[SM.UserId].Points = int.Parse(dic["points"]);

			for (int i = 0; i < 3; i++)
			{
				if (SM.SocialData.ContainsKey(dic["f" + (i + 1)]))
				{
					SM.SocialData[dic["f" + (i + 1)]].Points = int.Parse(dic["p" + (i + 1)]);
					SM.SocialData[dic["f" + (i + 1)]].Photo = protocol + "://" + host + "/" + avatarUrl + "/" + dic["a" + (i + 1)];
					StartCoroutine(SM.SocialData[dic["f" + (i + 1)]].DownloadPhoto());
				}
				SM.topFriends[i] = dic["f" + (i + 1)];
			}
		}

		EventManager.TriggerEvent("SelectData_done");
	}

	/// <summary>
	/// For buy_gold the data is a JSON object with lot, transactionID and a store name, and for any
	/// other target it is an empty string; both are encrypted and URL-escaped. Each failure path
	/// restores gold from the last saved value, sets give_gold to 0 and raises GoldData_done.
	/// </summary>
	public IEnumerator GoldData(string target, string lot = "", string transactionID = "", string sig = "")
	{
		var data = string.Empty;
		if (target == "buy_gold")
		{
			var platform = string.Empty;
			switch (Application.platform)
			{
				case RuntimePlatform.WindowsEditor:
				case RuntimePlatform.Android:
					platform = Store.GooglePlay.ToString();
					break;
				case RuntimePlatform.IPhonePlayer:
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
					platform = Store.AppStore.ToString();
					break;
			}
			// A store set on SocialManager overrides the store guessed from the platform.
			if (SM.store != Store.None)
				platform = SM.store.ToString();

			data = "{\"lot\":\"" + lot + "\",\"transactionID\":\"" + transactionID + "\",\"platform\":\"" + platform + "\"}";
		}

		Debug.Log("NA GoldData ( lot: " + lot + " ,  transactionID: " + transactionID + " , sig: " + sig + ", data: " + data + " )");
		WWW www = new WWW(protocol + "://" + host + "/" + serverUrl + "?method=gold&social_net=" + SM.socialNet + "&user_id=" + SM.UserId + "&target=" + target + "&data=" + WWW.EscapeURL(Mnemonic.Crypt.EncryptPHP(data, key, iv)) + "&sig=" + WWW.EscapeURL(sig) + "&platform=" + Platform() + "&auth_key=" + AuthKey + "&session_key=mobile");

		if (!www.isDone)
			yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			SM.gold = ZPlayerPrefs.GetInt("gold");
			SM.give_gold = 0;
			EventManager.TriggerEvent("GoldData_done");
			yield break;
		}
		if (www.text == string.Empty)
		{
			SM.gold = ZPlayerPrefs.GetInt("gold");
			SM.give_gold = 0;
			EventManager.TriggerEvent("GoldData_done");
			ErrorServer("Error on the game server! (метод gold)");
			yield break;
		}
		if (www.text == "block")
		{
			SM.gold = ZPlayerPrefs.GetInt("gold");
			SM.give_gold = 0;
			EventManager.TriggerEvent("GoldData_done");
			SM.ServicesMessage("error_block");
			yield break;
		}
		string[] pars = www.text.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
		var dic = pars.Select(n => n.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries)).ToDictionary(k => k[0], v => v[1]);

		if (float.Parse (Application.version, CultureInfo.InvariantCulture) < float.Parse (dic ["version"], CultureInfo.InvariantCulture)) {
			SM.gold = ZPlayerPrefs.GetInt("gold");
			SM.give_gold = 0;
			EventManager.TriggerEvent("GoldData_done");
			SM.ServicesMessage("error_version");
			yield break;
		}

		// A successful reply must carry gold and give_gold; is_payment is optional.
		SM.gold = int.Parse(dic["gold"]);
		SM.give_gold = int.Parse(dic["give_gold"]);
		ZPlayerPrefs.SetInt("gold", SM.gold);
		if (dic.ContainsKey("is_payment"))
		{
			SM.isPayment = int.Parse(dic["is_payment"]);
			ZPlayerPrefs.SetInt("isPayment", SM.isPayment);
		}
		// A booster result also refreshes the 0-based magic lots.
		if (dic["result"] == "booster")
		{
			for (int i = 0; i < SM.magic_lot.Length; i++)
			{
				SM.magic_lot[i] = dic["magic_l" + i];
				SM.magic_cards[i] = int.Parse(dic["magic_c" + i]);
				SM.magic_price[i] = int.Parse(dic["magic_p" + i]);
				ZPlayerPrefs.SetString("MagicLot" + i, SM.magic_lot[i]);
				ZPlayerPrefs.SetInt("MagicCards" + i, SM.magic_cards[i]);
				ZPlayerPrefs.SetInt("MagicPrice" + i, SM.magic_price[i]);
			}
		}
		// Only wheel and undo have success events, and every other result raises
		// GoldData_wheel_error. GoldData_done follows on this path regardless of the result.
		if (dic["result"] == "wheel")
			EventManager.TriggerEvent("GoldData_wheel_success");
		else if (dic["result"] == "undo")
			EventManager.TriggerEvent("GoldData_undo_success");
		else
			EventManager.TriggerEvent("GoldData_wheel_error");
		EventManager.TriggerEvent("GoldData_done");
	}

	/// <summary>
	/// A network error ends without an event. An empty reply, block, an outdated version or a
	/// result other than success raise GiveData_error, and success refreshes the magic lots and
	/// raises GiveData_success.
	/// </summary>
	public IEnumerator GiveData(string target)
	{
		Debug.Log("NA GiveData ( target: " + target + " )");
		WWW www = new WWW(protocol + "://" + host + "/" + serverUrl + "?method=give&social_net=" + SM.socialNet + "&user_id=" + SM.UserId + "&target=" + target + "&platform=" + Platform() + "&auth_key=" + AuthKey + "&session_key=mobile");
		if (!www.isDone)
			yield return www;
		if (!string.IsNullOrEmpty(www.error))
			yield break;
		if (www.text == string.Empty)
		{
			EventManager.TriggerEvent("GiveData_error");
			ErrorServer("Error on the game server! (метод give)");
			yield break;
		}
		if (www.text == "block")
		{
			EventManager.TriggerEvent("GiveData_error");
			SM.ServicesMessage("error_block");
			yield break;
		}
		string[] pars = www.text.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
		var dic = pars.Select(n => n.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries)).ToDictionary(k => k[0], v => v[1]);

		if (float.Parse (Application.version, CultureInfo.InvariantCulture) < float.Parse (dic ["version"], CultureInfo.InvariantCulture)) {
			EventManager.TriggerEvent("GiveData_error");
			SM.ServicesMessage("error_version");
			yield break;
		}

		if (dic["result"] == "success")
		{
			for (int i = 0; i < SM.magic_lot.Length; i++)
			{
				SM.magic_lot[i] = dic["magic_l" + i];
				SM.magic_cards[i] = int.Parse(dic["magic_c" + i]);
				SM.magic_price[i] = int.Parse(dic["magic_p" + i]);
				ZPlayerPrefs.SetString("MagicLot" + i, SM.magic_lot[i]);
				ZPlayerPrefs.SetInt("MagicCards" + i, SM.magic_cards[i]);
				ZPlayerPrefs.SetInt("MagicPrice" + i, SM.magic_price[i]);
			}
			EventManager.TriggerEvent("GiveData_success");
		}
		else
			EventManager.TriggerEvent("GiveData_error");
	}

	/// <summary>
	/// Handles the reply the same way as GiveData, with UseData_* events. gold is not read here, so
	/// the -1 set by Login stays until another gold-bearing reply, such as SelectData, writes it.
	/// </summary>
	public IEnumerator UseData(string targets)
	{
		Debug.Log("NA UseData ( target: " + targets + " )");
		WWW www = new WWW(protocol + "://" + host + "/" + serverUrl + "?method=use&social_net=" + SM.socialNet + "&user_id=" + SM.UserId + "&targets=" + targets + "&platform=" + Platform() + "&auth_key=" + AuthKey + "&session_key=mobile");
		if (!www.isDone)
			yield return www;
		if (!string.IsNullOrEmpty(www.error))
			yield break;
		if (www.text == string.Empty)
		{
			EventManager.TriggerEvent("UseData_error");
			ErrorServer("Error on the game server! (метод use)");
			yield break;
		}
		if (www.text == "block")
		{
			EventManager.TriggerEvent("UseData_error");
			SM.ServicesMessage("error_block");
			yield break;
		}
		string[] pars = www.text.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
		var dic = pars.Select(n => n.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries)).ToDictionary(k => k[0], v => v[1]);

		if (float.Parse (Application.version, CultureInfo.InvariantCulture) < float.Parse (dic ["version"], CultureInfo.InvariantCulture)) {
			EventManager.TriggerEvent("UseData_error");
			SM.ServicesMessage("error_version");
			yield break;
		}

		if (dic["result"] == "success")
		{
			for (int i = 0; i < SM.magic_lot.Length; i++)
			{
				SM.magic_lot[i] = dic["magic_l" + i];
				SM.magic_cards[i] = int.Parse(dic["magic_c" + i]);
				SM.magic_price[i] = int.Parse(dic["magic_p" + i]);
				ZPlayerPrefs.SetString("MagicLot" + i, SM.magic_lot[i]);
				ZPlayerPrefs.SetInt("MagicCards" + i, SM.magic_cards[i]);
				ZPlayerPrefs.SetInt("MagicPrice" + i, SM.magic_price[i]);
			}
			EventManager.TriggerEvent("UseData_success");
		}
		else
			EventManager.TriggerEvent("UseData_error");
	}

	/// <summary>
	/// Encrypts the target, the current date from GameManager and the store name into data,
	/// choosing the store as GoldData's buy_gold branch does. Events follow the GiveData pattern
	/// with WheelData_* names.
	/// </summary>
	public IEnumerator WheelData(string target)
	{
		var dat = GameManager.Instance.GetCurrentDate();
		var platform = string.Empty;
		switch (Application.platform)
		{
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.Android:
				platform = Store.GooglePlay.ToString();
				break;
			case RuntimePlatform.IPhonePlayer:
			case RuntimePlatform.OSXEditor:
			case RuntimePlatform.OSXPlayer:
				platform = Store.AppStore.ToString();
				break;
		}
		if (SM.store != Store.None)
			platform = SM.store.ToString();
		string data = "{\"target\":\"" + target + "\",\"dat\":\"" + dat + "\",\"platform\":\"" + platform + "\"}";
		Debug.Log("NA WheelData ( data: " + data + " )");
		WWW www = new WWW(protocol + "://" + host + "/" + serverUrl + "?method=wheel&social_net=" + SM.socialNet + "&user_id=" + SM.UserId + "&data=" + WWW.EscapeURL(Mnemonic.Crypt.EncryptPHP(data, key, iv)) + "&platform=" + Platform() + "&auth_key=" + AuthKey + "&session_key=mobile");

		if (!www.isDone)
			yield return www;
		if (!string.IsNullOrEmpty(www.error))
			yield break;
		if (www.text == string.Empty)
		{
			EventManager.TriggerEvent("WheelData_error");
			ErrorServer("Error on the game server! (метод wheel)");
			yield break;
		}
		if (www.text == "block")
		{
			EventManager.TriggerEvent("WheelData_error");
			SM.ServicesMessage("error_block");
			yield break;
		}
		string[] pars = www.text.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
		var dic = pars.Select(n => n.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries)).ToDictionary(k => k[0], v => v[1]);

		if (float.Parse (Application.version, CultureInfo.InvariantCulture) < float.Parse (dic ["version"], CultureInfo.InvariantCulture)) {
			EventManager.TriggerEvent("WheelData_error");
			SM.ServicesMessage("error_version");
			yield break;
		}

		// Gold is saved before the result is checked, so it updates even when the result is not
		// success.
		SM.gold = int.Parse(dic["gold"]);
		ZPlayerPrefs.SetInt("gold", SM.gold);
		if (dic["result"] == "success")
		{
			for (int i = 0; i < SM.magic_lot.Length; i++)
			{
				SM.magic_lot[i] = dic["magic_l" + i];
				SM.magic_cards[i] = int.Parse(dic["magic_c" + i]);
				SM.magic_price[i] = int.Parse(dic["magic_p" + i]);
				ZPlayerPrefs.SetString("MagicLot" + i, SM.magic_lot[i]);
				ZPlayerPrefs.SetInt("MagicCards" + i, SM.magic_cards[i]);
				ZPlayerPrefs.SetInt("MagicPrice" + i, SM.magic_price[i]);
			}
			EventManager.TriggerEvent("WheelData_success");
		}
		else
			EventManager.TriggerEvent("WheelData_error");
	}

	/// <summary>
	/// Sends the same underscore-joined friend list as SelectData. A network error, an empty reply,
	/// block or an old version end the coroutine without any event.
	/// </summary>
	public IEnumerator LeaderbordData()
	{
		Debug.Log("NA LeaderbordData");
		string strIdFriends = string.Empty;
		foreach (SocialData sd in SM.SocialData.Values)
		{
			if (strIdFriends != string.Empty)
				strIdFriends += "_";
			strIdFriends += sd.ViewerId;
		}

		WWW www = new WWW(protocol + "://" + host + "/" + serverUrl + "?method=leaderboard&social_net=" + SM.socialNet + "&user_id=" + SM.UserId + "&friends=" + strIdFriends + "&platform=" + Platform() + "&auth_key=" + AuthKey + "&session_key=mobile");
		if (!www.isDone)
			yield return www;
		if (!string.IsNullOrEmpty(www.error))
			yield break;
		if (www.text == string.Empty)
		{
			ErrorServer("Error on the game server! (метод leaderbord)");
			yield break;
		}
		if (www.text == "block")
		{
			SM.ServicesMessage("error_block");
			yield break;
		}
		string[] pars = www.text.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
		var dic = pars.Select(n => n.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries)).ToDictionary(k => k[0], v => v[1]);

		if (float.Parse (Application.version, CultureInfo.InvariantCulture) < float.Parse (dic ["version"], CultureInfo.InvariantCulture)) {
			SM.ServicesMessage("error_version");
			yield break;
		}

		// Friend slots use 1-based keys f, s and a, and the stars replace the -1 placeholder. Ids
		// that are not in SocialData are still stored in topFriends.
		for (int i = 0; i < SM.topFriends.Length; i++)
		{
			if (SM.SocialData.ContainsKey(dic["f" + (i + 1)]))
			{
				SM.SocialData[dic["f" + (i + 1)]].Stars = int.Parse(dic["s" + (i + 1)]);
				SM.SocialData[dic["f" + (i + 1)]].Photo = protocol + "://" + host + "/" + avatarUrl + "/" + dic["a" + (i + 1)];
				StartCoroutine(SM.SocialData[dic["f" + (i + 1)]].DownloadPhoto());
			}
			SM.topFriends[i] = dic["f" + (i + 1)];
		}
		// The global top list is rebuilt from f_, fn_, ln_, a_ and s_ keys, and an id of 0 marks
		// an empty slot. Add throws if the same id appears twice in one reply.
		SM.SocialDataTopAll.Clear();
		for (int i = 0; i < SM.topAll.Length; i++)
		{
			if (dic["f_" + (i + 1)] != "0")
			{
				SocialData sd = new SocialData();
				sd.ViewerId = dic["f_" + (i + 1)];
				sd.FirstName = dic["fn_" + (i + 1)];
				sd.LastName = dic["ln_" + (i + 1)];
				sd.Photo = protocol + "://" + host + "/" + avatarUrl + "/" + dic["a_" + (i + 1)];
				sd.Points = -1;
				sd.Stars = int.Parse(dic["s_" + (i + 1)]);
				SM.SocialDataTopAll.Add(sd.ViewerId, sd);
				StartCoroutine(SM.SocialDataTopAll[sd.ViewerId].DownloadPhoto());
				SM.topAll[i] = dic["f_" + (i + 1)];
			}
			else
				SM.topAll[i] = "0";
		}
	}

	/// <summary>
	/// Pushes the local tutorial level and never reads the reply.
	/// </summary>
	public IEnumerator OptionsData(int tutorial)
	{
		Debug.Log("NA OptionsData");
		WWW www = new WWW(protocol + "://" + host + "/" + serverUrl + "?method=options&social_net=" + SM.socialNet + "&user_id=" + SM.UserId + "&tutorial=" + tutorial + "&platform=" + Platform() + "&auth_key=" + AuthKey + "&session_key=mobile");
		if (!www.isDone)
			yield return www;
		if (!string.IsNullOrEmpty(www.error))
			yield break;
	}

	/// <summary>
	/// Refreshes the timers and both promotions from unprefixed keys (timer, code, msg, koef, type)
	/// rather than Login's ac_* keys. Here a type of 1 or less resets the promotion to Normal, and
	/// the Koefs fallback to Koef works as in Login.
	/// </summary>
	public IEnumerator ActionTimer()
	{
		Debug.Log("NA ActionTimer");
		WWW www = new WWW(protocol + "://" + host + "/" + serverUrl + "?method=action&social_net=" + SM.socialNet + "&user_id=" + SM.UserId + "&platform=" + Platform() + "&auth_key=" + AuthKey + "&session_key=mobile");
		if (!www.isDone)
			yield return www;
		if (!string.IsNullOrEmpty(www.error))
			yield break;
		if (www.text == string.Empty)
		{
			ErrorServer("Error on the game server! (метод action)");
			yield break;
		}
		if (www.text == "block")
		{
			SM.ServicesMessage("error_block");
			yield break;
		}
		string[] pars = www.text.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
		var dic = pars.Select(n => n.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries)).ToDictionary(k => k[0], v => v[1]);

		if (float.Parse (Application.version, CultureInfo.InvariantCulture) < float.Parse (dic ["version"], CultureInfo.InvariantCulture)) {
			SM.ServicesMessage("error_version");
			yield break;
		}

		SM.action_timer = int.Parse(dic["timer"]);
		SM.action_timer2 = int.Parse(dic["timer2"]);
		SM.ActionData["0"].Code = dic["code"];
		SM.ActionData["0"].Message = dic["msg"] == "0" ? string.Empty : dic["msg"];
		SM.ActionData["0"].Image = protocol + "://" + host + "/" + actionsUrl + "/" + dic["img"];
		SM.ActionData["0"].Koef = float.Parse(dic["koef"], CultureInfo.InvariantCulture);
		if (dic.ContainsKey("type"))
		{
			if (int.Parse(dic["type"]) > 1)
				SM.ActionData["0"].type = TypeAction.Beginner;
			else
				SM.ActionData["0"].type = TypeAction.Normal;
		}
		for (int i = 0; i < SM.ActionData["0"].Koefs.Length; i++)
		{
			if (dic.ContainsKey("koef_" + (i + 1)))
				SM.ActionData["0"].Koefs[i] = float.Parse(dic["koef_" + (i + 1)], CultureInfo.InvariantCulture);
			if (SM.ActionData["0"].Koefs[i] == 1)
				SM.ActionData["0"].Koefs[i] = SM.ActionData["0"].Koef;
		}
		SM.ActionData["1"].Code = dic["code2"];
		SM.ActionData["1"].Message = dic["msg2"] == "0" ? string.Empty : dic["msg2"];
		SM.ActionData["1"].Image = protocol + "://" + host + "/" + actionsUrl + "/" + dic["img2"];
		SM.ActionData["1"].Koef = float.Parse(dic["koef2"], CultureInfo.InvariantCulture);
		if (dic.ContainsKey("type2"))
		{
			if (int.Parse(dic["type2"]) > 1)
				SM.ActionData["1"].type = TypeAction.Beginner;
			else
				SM.ActionData["1"].type = TypeAction.Normal;
		}
		for (int i = 0; i < SM.ActionData["1"].Koefs.Length; i++)
		{
			if (dic.ContainsKey("koef2_" + (i + 1)))
				SM.ActionData["1"].Koefs[i] = float.Parse(dic["koef2_" + (i + 1)], CultureInfo.InvariantCulture);
			if (SM.ActionData["1"].Koefs[i] == 1)
				SM.ActionData["1"].Koefs[i] = SM.ActionData["1"].Koef;
		}
	}
}
