using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Assets.SimpleAndroidNotifications;
using DevToDev;
using Facebook.Unity;
using GameServer;
using StandIn;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// Magic cards before a level, the leaderboard, Facebook, rate-us, settings, analytics and
// notifications.
public class SocialTests
{
    // The start-level window of a level on the first map, the levels before it won.
    static void StartLevelWindow(GameRun run, int level)
    {
        // One star on each level before the target opens it. For level 9, stars[0] through
        // stars[7] are set.
        for (int i = 0; i < level - 1; i++) run.SM.stars[i] = 1;
        Screens.Locations(run);
        Screens.CloseBonus(run);
        run.Do("click Location1");
        run.Do("click " + level);
    }

    // Another player on the server, as his own log-in made him.
    static Player OtherPlayer(GameRun run, string firstName, string facebookId, int stars)
    {
        // The key is the lowercase hex MD5 of the literal, the form the server's log-in check is
        // sent here.
        string key = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("YOUR_APP_SECRET_0000"))).ToLowerInvariant();
        // A Facebook id adds a second social network to the log-in, which lets the player be
        // matched as a Facebook friend. A null id leaves a plain guest.
        string facebook = facebookId == null ? "" : "&social_net2=Facebook&user_id2=" + facebookId;
        run.server.Answer("method=login&social_net=Guest&user_id=0000&auth_key=" + key + "&firstname=" + firstName + facebook);
        // The newest server player is the one this log-in created. Its stars on level 1 set its
        // place in the rankings.
        Player p = run.server.Players.Last();
        p.Stars[0] = stars;
        return p;
    }

    [Fact]
    public void AnOwnedMagicCardSwitchesOnForTheLevelAndAMissingOneIsBoughtWithGold()
    {
        using (GameRun run = new GameRun())
        {
            StartLevelWindow(run, 9);
            Assert.Equal("1", run.Text("Magic1/Number"));
            run.Do("click Magic1");
            // An owned card is not bought. Clicking it only switches it on for the level and shows
            // the tick.
            Assert.True(run.SM.is_magic[1]);
            Assert.True(run.Active("Magic1/Tick"));

            // Only the game's count is zeroed. The server still holds 1, so after buying the game
            // shows 2, the server's 1 plus the purchase.
            run.SM.magic_cards[0] = 0;
            run.Do("click Magic0");
            Assert.True(run.Active("BuyMagicCardWindow(Clone)"));
            Assert.Equal("12", run.Text("BuyMagicCardWindow(Clone)/Price"));
            int gold = Screens.ServerGold(run);
            run.Do("click BuyMagicButton");
            Assert.False(run.Active("BuyMagicCardWindow(Clone)"));
            Assert.Equal(gold - 12, Screens.ServerGold(run));
            Assert.Equal(2, run.SM.magic_cards[0]);

            run.Do("click PlayLevelButton");
            Assert.Equal(9, run.Level.CurrentLevel);
            // The next card shows the pack face up.
            Assert.EndsWith("_", run.Level.cardsLevel[run.Level.currentPackCard].GetComponent<UISprite>().spriteName);
        }
    }

    [Fact]
    public void MagicCardsOpenFromLevelSevenTheLastFromTwelveAndWithoutTheGoldTheShopOpens()
    {
        using (GameRun run = new GameRun())
        {
            StartLevelWindow(run, 7);
            // At level 7, card 2 is enabled and card 3 is not.
            Assert.True(GameObject.Find("Magic2").GetComponent<UIButton>().isEnabled);
            Assert.False(GameObject.Find("Magic3").GetComponent<UIButton>().isEnabled);
            run.SM.magic_cards[2] = 0;
            // With 14 gold the buy button opens the gold shop instead of selling card 2, and the
            // count stays 0.
            run.SM.gold = 14;
            run.Do("click Magic2");
            run.Do("click BuyMagicButton");
            Assert.True(run.Active("ShopGoldWindow(Clone)"));
            Assert.Equal(0, run.SM.magic_cards[2]);
            run.Do("click ShopGoldWindow(Clone)/CloseButton");
            run.Do("click BuyMagicCardWindow(Clone)/CloseButton");
            run.Do("click StartLevelWindow(Clone)/CloseButton");

            run.Do("click 6");
            Assert.False(GameObject.Find("Magic0").GetComponent<UIButton>().isEnabled);
            run.Do("click StartLevelWindow(Clone)/CloseButton");
            run.SM.stars[11] = 1;
            run.SM.stars[12] = 1;
            run.Do("click BackButton");
            run.Do("click Location1");
            run.Do("click 12");
            // At level 12, card 0 is disabled and card 3 is enabled.
            Assert.False(GameObject.Find("Magic0").GetComponent<UIButton>().isEnabled);
            Assert.True(GameObject.Find("Magic3").GetComponent<UIButton>().isEnabled);
        }
    }

    [Fact]
    public void TheLeaderboardShowsFriendsAndAllPlayersInTabsAndSlidesOpenAndShut()
    {
        using (GameRun run = new GameRun())
        {
            OtherPlayer(run, "Ivan", "100002", 3);
            OtherPlayer(run, "Olga", null, 2);
            FacebookStandIn.Friends.Add(new FacebookStandIn.Friend("100002", "Ivan", "Sidorov"));
            run.Do("click LoginButton");
            Screens.Locations(run);
            Screens.CloseBonus(run);
            run.Do("wait 1");
            Assert.Equal("Ivan", run.Text("LeaderboardNameFriend1"));
            Assert.Equal("3/1050", run.Text("LeaderboardResultFriend1"));
            Assert.Equal("Anna", run.Text("LeaderboardNameFriend2"));
            Assert.NotNull(GameObject.Find("LeaderboardPhotoFriend1").GetComponent<UITexture>().mainTexture);
            // The friends tab has only two entries, so the third slot is hidden with zero alpha.
            Assert.Equal(0f, GameObject.Find("LeaderboardFriend3").GetComponent<UISprite>().alpha);
            Assert.False(run.Active("ListAll"));

            Transform panel = GameObject.Find("LeaderboardPanel").transform;
            run.Do("click LeaderboardButton");
            // The panel slides to y = -404 when opened and to -1436 when shut. The pointer arrow
            // flips with it.
            Assert.Equal(-404f, panel.localPosition.y);
            Assert.Equal("arrow_down", run.SpriteOf("LeaderboardPointer"));
            run.Do("click TopAllButton");
            Assert.False(run.Active("ListFriends"));
            // The all tab ranks every server player by stars: 3, then 2, then the own account.
            Assert.Equal(new[] { "Ivan", "Olga", "Anna" }, new[] { 1, 2, 3 }.Select(k => run.Text("LeaderboardNameAll" + k)));
            Assert.Equal("2/1050", run.Text("LeaderboardResultAll2"));
            Assert.NotNull(GameObject.Find("LeaderboardPhotoAll2").GetComponent<UITexture>().mainTexture);
            run.Do("click LeaderboardButton");
            Assert.Equal(-1436f, panel.localPosition.y);
            Assert.Equal("arrow_up", run.SpriteOf("LeaderboardPointer"));

            // The map has its own; the "all" tab taken while its request is out is shown filled.
            Engine.Click(GameObject.Find("Location1"));
            Engine.Frame();
            Engine.Click(GameObject.Find("TopAllButton"));
            run.Do("wait 1");
            Assert.False(run.Active("ListFriends"));
            Assert.True(run.Active("ListAll"));
            Assert.Equal("Ivan", run.Text("LeaderboardNameAll1"));
            run.Do("click TopFriendsButton");
            Assert.Equal("Ivan", run.Text("LeaderboardNameFriend1"));
            run.Do("click LeaderboardButtonMap");
            Assert.Equal("arrow_down", run.SpriteOf("LeaderboardPointer"));
        }
    }

    [Fact]
    public void FacebookLogsInTiesTheAccountAndLogsOutAndInvitesSharesAndMails()
    {
        using (GameRun run = new GameRun())
        {
            string guest = run.SM.UserId;
            // The guest's 150 gold on the server should carry over to the Facebook account that
            // log-in ties to it.
            run.server.GetPlayer(guest).Gold = 150;
            FacebookStandIn.Friends.Add(new FacebookStandIn.Friend("100009", "Petr", "Ivanov"));
            run.Do("click LoginButton");
            Assert.True(run.Active("LogoutButton"));
            Assert.False(run.Active("LoginButton"));
            Assert.Equal("100001", run.SM.UserId);
            Assert.Equal("Facebook", run.SM.socialNet);
            Assert.Equal("Anna", run.SM.SocialData["100001"].FirstName);
            Assert.Equal("Petr", run.SM.SocialData["100009"].FirstName);
            Assert.Equal(150, run.server.GetPlayer("Facebook", "100001").Gold);
            Assert.Equal(150, run.SM.gold);

            run.Do("click InviteButton");
            // The invite asks Facebook to show only people who do not use the app.
            Assert.Equal("app_non_users", FacebookStandIn.Requests.Single().Filters.Single());
            run.Do("click ShareButton");
            Assert.Equal("market://details?id=solitaire", FacebookStandIn.Shares.Single().Link.OriginalString);
            run.Do("click MailButton");
            Assert.Equal("mailto:support@example.com?subject=Solitaire", Engine.OpenedUrls.Last());

            run.Do("click LogoutButton");
            Assert.False(FB.IsLoggedIn);
            Assert.True(run.Active("LoginButton"));
        }
    }

    [Fact]
    public void WithoutTheNetworkOrASignInFacebookChangesNothing()
    {
        using (GameRun run = new GameRun(null, h => h.facebookId = null))
        {
            string guest = run.SM.UserId;
            run.Do("click LoginButton");
            Assert.Equal(guest, run.SM.UserId);
            Assert.True(run.Active("LoginButton"));

            Engine.reachability = NetworkReachability.NotReachable;
            foreach (string button in new[] { "LoginButton", "InviteButton", "ShareButton", "MailButton" })
            {
                run.Do("click " + button);
                Assert.Equal("ConnectErrorMsg", GameObject.Find("ServicesMessageWindow(Clone)/Message").GetComponent<UILocalize>().key);
                run.Do("click ServicesMessageWindow(Clone)/CloseButton");
            }
            Assert.Empty(FacebookStandIn.Requests);
            Assert.Empty(FacebookStandIn.Shares);
            Assert.Empty(Engine.OpenedUrls);
        }
    }

    [Fact]
    public void AfterLevelFiveRateUsOpensTheStoreOrClosesAndTheWinnerWindowFollows()
    {
        using (GameRun run = new GameRun())
        {
            StartLevelWindow(run, 5);
            // The loop runs twice over level 5: first choosing rate, then reopening the level and
            // choosing close. Both times the winner window follows the rate-us window.
            foreach (string choice in new[] { "RateButton", "CloseButton" })
            {
                if (choice == "CloseButton") run.Do("click 5");
                run.Do("click PlayLevelButton");
                run.Level.ExitLevel(1);
                run.Do("wait 1");
                run.Do("click EndLevelWindow(Clone)/OkButton");
                Assert.True(run.Active("RateUsWindow(Clone)"));
                run.Do("click RateUsWindow(Clone)/" + choice);
                Assert.False(run.Active("RateUsWindow(Clone)"));
                Assert.True(run.Active("WinnerWindow(Clone)"));
                run.Do("click WinnerWindow(Clone)/OkButton");
            }
            // Only the rate choice opens the store, so a single URL is recorded. Analytics gets
            // one choice event for each pass, in order.
            Assert.Equal(new[] { "market://details?id=solitaire" }, Engine.OpenedUrls);
            Assert.Equal(new object[] { "rate", "close" }, AnalyticsStandIn.Events.Where(e => e.Name == "Rate alert").Select(e => e.Parameters["Choice"]));
        }
    }

    [Fact]
    public void SoundAndMusicSwitchOffAreKeptAndTheSettingsPanelCloses()
    {
        using (GameRun run = new GameRun())
        {
            Screens.Locations(run);
            Screens.CloseBonus(run);
            run.Do("click SettingsButton");
            Assert.True(run.Active("SettingsPanel"));
            // Both toggles switch off. The sound volume and the background music's volume drop to
            // 0.
            run.Do("click SoundButton");
            run.Do("click MusicButton");
            Assert.Equal(0f, NGUITools.soundVolume);
            Assert.Equal(0f, GameObject.Find("BackgroundMusic").GetComponent<AudioSource>().volume);
            Assert.Equal("btn_sound_off", run.SpriteOf("MusicButton"));
            run.Do("click SettingsButton");
            Assert.False(run.Active("SettingsPanel"));
            run.Do("click SettingsButton");
            // Opening the leaderboard also closes the settings panel.
            run.Do("click LeaderboardButton");
            Assert.False(run.Active("SettingsPanel"));

            // The switched-off settings survive a restart, and the music stays silent. Pressing
            // sound again brings the volume back to 1.
            run.Restart();
            Assert.Equal(0f, run.SM.soundOn);
            Assert.Equal(0f, run.SM.musicOn);
            Assert.Equal(0f, GameObject.Find("BackgroundMusic").GetComponent<AudioSource>().volume);
            Screens.Locations(run);
            run.Do("click SettingsButton");
            run.Do("click SoundButton");
            Assert.Equal(1f, NGUITools.soundVolume);
            Assert.Equal("btn_sound_on", run.SpriteOf("SoundButton"));
        }
    }

    [Fact]
    public void AnalyticsHearOfLevelsPurchasesTheWheelOffersAndInvitations()
    {
        // An offer with Koef 0.8 is added so that opening the shop produces the offer's display
        // and purchase events.
        using (GameRun run = new GameRun(s => s.Offers.Add(new Offer { Code = "102", Koef = 0.8f, Seconds = 3600 })))
        {
            AnalyticsStandIn.Clear();
            run.StartLevel1();
            Screens.Lose(run);
            run.Do("click AgainButton");
            run.Do("click BackButton");
            Screens.CloseBonus(run);
            run.Do("click InviteFriendsButton");
            run.Do("click WheelButton");
            run.Do("click SpinWheelWindow(Clone)/CloseButton");
            run.Do("click ShopButton");
            try
            {
                StoreStandIn.PayForTest(true);
                run.Do("click BuyButton3");
            }
            finally
            {
                StoreStandIn.Reset();
            }
            string[] seen = AnalyticsStandIn.Events.Select(e => e.Method + " " + e.Name).ToArray();
            Assert.Contains("StartProgressionEvent Level 1", seen);
            Assert.Contains("EndProgressionEvent Level 1", seen);
            Assert.Contains("CustomEvent Friends invitation", seen);
            Assert.Contains("CustomEvent Wheel of fortune display", seen);
            Assert.Contains("CustomEvent Special offer display", seen);
            // The bought pack's payment is reported under a name with a 20% discount, matching the
            // offer's 0.8 factor.
            Assert.Contains("RealPayment 200 gold - discount 20%", seen);
            Assert.Contains("CustomEvent Special offer purchase", seen);
        }
    }

    [Fact]
    public void GoingToTheBackgroundWithLivesMissingLeavesANoticeForWhenTheyAreFull()
    {
        using (GameRun run = new GameRun())
        {
            NotificationStandIn.Clear();
            run.Do("focus off");
            // With all lives full, going to the background schedules nothing.
            Assert.Empty(NotificationStandIn.Pending);
            run.Do("focus on");

            // Taking two lives makes the next focus loss schedule exactly one notice. It uses the
            // game's notification text and the heart icon, with a delay of just under an hour.
            run.SM.LifeData(-2);
            run.Do("focus off");
            NotificationStandIn.Scheduled notice = NotificationStandIn.Pending.Single();
            Assert.Equal(GameManager.Instance.GetNotification(), notice.Params.Message);
            Assert.Equal(NotificationIcon.Heart, notice.Params.SmallIcon);
            Assert.InRange(notice.Params.Delay.TotalSeconds, 3590, 3600);
            run.Do("focus on");
            // Regaining focus cancels the pending notice.
            Assert.Empty(NotificationStandIn.Pending);
        }
    }
}
