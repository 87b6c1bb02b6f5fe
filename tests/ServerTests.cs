using System.Globalization;
using System.Linq;
using GameServer;
using StandIn;
using UnityEngine;
using Xunit;

// What talks to the game server stand-in.
public class ServerTests
{
    // The localization key of the open services message window (SocialManager.ServicesMessage).
    static string Message()
    {
        // Unity names an instantiated prefab copy with a "(Clone)" suffix, so only a window opened
        // at run time is found here.
        GameObject window = GameObject.Find("ServicesMessageWindow(Clone)");
        // Returns null when no message window is open, which lets tests assert that no error was
        // shown. Otherwise it returns the localization key of the window's Message child rather
        // than its displayed text.
        return window == null ? null : window.transform.Find("Message").GetComponent<UILocalize>().key;
    }

    [Fact]
    public void ANewPlayerGetsTheDefaultsAndKeepsTheGuestIdTheServerGaveHim()
    {
        // A fresh run logs in as a guest, so the server registers exactly one player for this
        // device.
        using (GameRun run = new GameRun())
        {
            SocialManager sm = run.SM;
            Assert.Equal("Guest", sm.socialNet);
            Assert.Equal(new[] { 1, 1, 1, 1 }, sm.magic_cards);
            Assert.Equal(5, sm.life);
            Assert.Equal(0, sm.tutorialLevel);
            Assert.Equal(0, sm.stars.Sum());
            Player p = run.server.GetPlayer(sm.UserId);
            Assert.Equal("Guest", p.SocialNet);
            Assert.Equal("Player", p.FirstName);
            // The server builds the avatar file name from the avatar number the game keeps in its
            // preferences.
            Assert.Equal("avatar" + ZPlayerPrefs.GetString("Avatar") + ".png", p.Avatar);
            string id = sm.UserId;

            // After a restart the same user id comes back and there is still only one server
            // player. A second guest registration would have added another one.
            run.Restart();
            Assert.Equal(id, run.SM.UserId);
            Assert.Single(run.server.Players);
        }
    }

    [Fact]
    public void TheServersDataComesBackIntoTheGameOnLogIn()
    {
        // The options delegate sets what the server starts with: 250 gold and one offer.
        using (GameRun run = new GameRun(o =>
        {
            o.Gold = 250;
            o.Offers.Add(new Offer { Code = "102", Type = 2, Koef = 0.8f, Seconds = 3600 });
        }))
        {
            // These values are written straight onto the server's player, so the game picks them
            // up only at the next log-in, which the Restart that follows performs.
            Player p = run.server.GetPlayer(run.SM.UserId);
            p.Stars[0] = 3;
            p.Points[0] = 2500;
            p.Stars[2] = 2;
            p.Points[2] = 4000;
            p.MagicCards[1] = 5;
            p.Tutorial = 6;
            p.Best = 7;
            run.Restart();

            SocialManager sm = run.SM;
            Assert.Equal(2, sm.stars[2]);
            Assert.Equal(4000, sm.points[2]);
            Assert.Equal(5, sm.magic_cards[1]);
            Assert.Equal(6, sm.tutorialLevel);
            Assert.Equal(7, sm.best_position);
            Assert.Equal("102", sm.ActionData["0"].Code);
            // An offer of Type 2 reaches the game as TypeAction.Beginner. Its 3600 seconds show as
            // a timer still above 3500 once the log-in round trip is done.
            Assert.Equal(TypeAction.Beginner, sm.ActionData["0"].type);
            Assert.Equal(0.8f, sm.ActionData["0"].Koefs[0]);
            Assert.True(sm.action_timer > 3500);
            Assert.Equal(250, sm.gold);
            run.Do("click PlayButton");
            // The stars on the server are 3 on level 1 and 2 on level 3, which makes 5. The label
            // shows this total over three stars per level.
            Assert.Equal("5/" + sm.stars.Length * 3, run.Text("LocationsScoreLabel"));
        }
    }

    [Fact]
    public void ABoosterInALevelIsPaidOnTheServerAndTheNewGoldShows()
    {
        using (GameRun run = new GameRun())
        {
            // A fresh run shows 100 gold (see the no-connection test), and one cards booster
            // leaves 88 on the server and on the label. The booster therefore costs 12.
            run.StartLevel1();
            run.Do("click CardsBooster");
            Assert.Equal(88, run.server.GetGold(run.SM.UserId));
            Assert.Equal("88", run.Text("MoneyLabel"));
        }
    }

    [Fact]
    public void ALifeIsPaidOnTheServerAndTheNewGoldShows()
    {
        using (GameRun run = new GameRun())
        {
            run.StartLevel1();
            // Losing and pressing Again spends one of the five starting lives, leaving 4. That
            // gives the life shop something to refill.
            Screens.Lose(run);
            run.Do("click AgainButton");
            Assert.Equal(4, run.SM.life);
            run.Do("click LifeButton");
            run.Do("click BuyLifeButton");
            Assert.Equal(5, run.SM.life);
            // Buying the life takes gold from the 100 a fresh run holds down to 91. The map's
            // bottle sprite shows the refilled count of 5.
            Assert.Equal(91, run.server.GetGold(run.SM.UserId));
            Assert.Equal("91", run.Text("MapMoneyLabel"));
            Assert.Equal("bottle_5", run.SpriteOf("MapBottle"));
        }
    }

    [Fact]
    public void ASpinIsPaidOnTheServerAndTheNewGoldShows()
    {
        using (GameRun run = new GameRun())
        {
            run.SM.stars[0] = 1;
            run.Do("click PlayButton");
            run.Do("click WheelButton");
            // The server's gold is read just before the purchase, so the expected value is that
            // figure minus the game's spin_price.
            int gold = run.server.GetGold(run.SM.UserId);
            run.Do("click BuySpinButton");
            Assert.Equal(gold - run.SM.spin_price, run.server.GetGold(run.SM.UserId));
            Assert.Equal((gold - run.SM.spin_price).ToString(), run.Text("LocationsMoneyLabel"));
            // After the paid spin, SpinButton is active.
            Assert.True(run.Active("SpinButton"));
        }
    }

    [Fact]
    public void AMagicCardIsPaidOnTheServerAndTheNewGoldShows()
    {
        using (GameRun run = new GameRun())
        {
            // One star on each of the first seven levels opens level 8, which is the one clicked
            // below.
            for (int i = 0; i < 7; i++) run.SM.stars[i] = 1;
            run.SM.magic_cards[0] = 0;
            // The card count is zeroed in the game and on the server alike. Clicking the card then
            // opens the buy window, and the result after buying is exactly 1.
            run.server.GetPlayer(run.SM.UserId).MagicCards[0] = 0;
            // The day's bonus taken already: its window would hold the buy window back.
            run.SM.SaveCounterDayBonus(1);
            run.Do("click PlayButton");
            run.Do("click Location1");
            run.Do("click 8");
            run.Do("click Magic0");
            int gold = run.server.GetGold(run.SM.UserId);
            run.Do("click BuyMagicButton");
            Assert.False(run.Active("BuyMagicCardWindow(Clone)"));
            // The card costs 12 gold. The server's count goes from 0 to 1, and the game and its
            // label take that value.
            Assert.Equal(gold - 12, run.server.GetGold(run.SM.UserId));
            Assert.Equal(1, run.server.GetPlayer(run.SM.UserId).MagicCards[0]);
            Assert.Equal(1, run.SM.magic_cards[0]);
            Assert.Equal("1", run.Text("Magic0/Number"));
            Assert.Equal((gold - 12).ToString(), run.Text("MapMoneyLabel"));
        }
    }

    [Fact]
    public void WithNoConnectionAGoldRequestKeepsTheGoldAndOpensTheShopError()
    {
        using (GameRun run = new GameRun())
        {
            run.StartLevel1();
            // With no reachability the game sends nothing. It shows the shop error, keeps 100 gold
            // on both sides and marks itself disconnected.
            Engine.reachability = NetworkReachability.NotReachable;
            run.Do("click CardsBooster");
            Assert.Equal("ShopErrorMsg", Message());
            Assert.Equal("100", run.Text("MoneyLabel"));
            Assert.Equal(100, run.server.GetGold(run.SM.UserId));
            Assert.False(run.SM.isConnected);

            // The network back: the request rides on a new log-in.
            run.Do("click ServicesMessageWindow(Clone)/CloseButton");
            // Once the network is back, the next booster click first logs in again and then pays.
            // No message is left open, and the server's gold drops to 88.
            Engine.reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            run.Do("click CardsBooster");
            Assert.Null(Message());
            Assert.Equal(88, run.server.GetGold(run.SM.UserId));
            Assert.Equal("88", run.Text("MoneyLabel"));

            // The server gone: the request fails and the gold is the one kept.
            run.server.Stop();
            run.Do("click CardsBooster");
            // With the server stopped, the request fails and the game keeps the 88 it already had
            // instead of taking any new value.
            Assert.Equal(88, run.SM.gold);
            Assert.Equal("88", run.Text("MoneyLabel"));
        }
    }

    [Fact]
    public void OfflineTheGameStartsOnItsLocalDataAndItsProgressReachesTheServerLater()
    {
        // login: false holds the log-in back, so the test can cut the network before the game
        // tries to log in.
        using (GameRun run = new GameRun(login: false))
        {
            Engine.reachability = NetworkReachability.NotReachable;
            // Without the network, log-in still completes on local data. The user id and first
            // top-friend slot are "0000", gold is 0, and the server registers no one.
            Program.WaitForLogin();
            Assert.True(NetworkApi.Instance.IsLoggedIn);
            Assert.False(run.SM.isConnected);
            Assert.Equal("0000", run.SM.UserId);
            Assert.Equal(0, run.SM.gold);
            Assert.Equal("0000", run.SM.topFriends[0]);
            Assert.Empty(run.server.Players);

            // Progress made offline stays local until a later log-in with the network. The restart
            // then sends level 1's 2 stars, 1850 points and tutorial step 1.
            run.WinLevel1();
            Assert.Empty(run.server.Players);
            Engine.reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            run.Restart();
            Player p = run.server.GetPlayer(run.SM.UserId);
            Assert.Equal(2, p.Stars[0]);
            Assert.Equal(1850, p.Points[0]);
            Assert.Equal(1, p.Tutorial);
        }
    }

    [Fact]
    public void TheLoseWindowAsksTheServerForTheLevelsBestResults()
    {
        using (GameRun run = new GameRun())
        {
            run.WinLevel1();
            // The server's best for level 1 is raised after the win. The 2400 seen later can then
            // only have come from a request made by the lose window.
            run.server.GetPlayer(run.SM.UserId).Points[0] = 2400;
            run.Do("click 1");
            run.Do("click PlayLevelButton");
            Screens.Lose(run);
            Assert.Equal(2400, run.SM.SocialData[run.SM.UserId].Points);
            // The top-friends list holds the own id first, and "0" in the next two slots.
            Assert.Equal(new[] { run.SM.UserId, "0", "0" }, run.SM.topFriends.Take(3));
        }
    }

    [Fact]
    public void AWheelPrizeIsGivenByTheServer()
    {
        using (GameRun run = new GameRun())
        {
            run.SM.stars[0] = 1;
            run.Do("click PlayButton");
            run.Do("click WheelButton");
            // The video spin button is clicked before the spin itself.
            run.Do("click VideoSpinButton");
            // A seed whose spin stops on a magic card sector.
            Random.InitState(1);
            run.Do("click SpinButton");
            run.Do("wait 3");
            run.Do("click StopButton");
            // Waits long enough for the wheel to stop and the reward window to open.
            run.Do("wait 20");
            Assert.True(run.Active("RewardWindow(Clone)"));
            // The prize sector's name with "wheel_" replaced by "buy_" is looked up in magic_lot.
            // Its position there is the index of the magic card won.
            int magic = System.Array.IndexOf(run.SM.magic_lot, run.SM.wheel_lot[run.SM.reward_index].Replace("wheel_", "buy_"));
            // The count of 2 is the default 1 plus the card the server gave.
            Assert.Equal(2, run.server.GetPlayer(run.SM.UserId).MagicCards[magic]);
            Assert.Equal(2, run.SM.magic_cards[magic]);
        }
    }

    [Fact]
    public void MagicCardsGivenAndUsedAreCountedOnTheServer()
    {
        using (GameRun run = new GameRun())
        {
            Player p = run.server.GetPlayer(run.SM.UserId);
            // GiveData asks the server for the card. Running the engine for half a second lets the
            // answer arrive before the counts are checked.
            run.SM.GiveData(run.SM.magic_lot[2]);
            Engine.Run(0.5f);
            Assert.Equal(2, p.MagicCards[2]);
            Assert.Equal(2, run.SM.magic_cards[2]);

            // Stars on the first eight levels open level 9.
            for (int i = 0; i < 8; i++) run.SM.stars[i] = 1;
            run.Do("click PlayButton");
            run.Do("click Location1");
            run.Do("click 9");
            run.Do("click PlayLevelButton");
            // Using the backup magic card inside the level takes card 0 from 1 to 0, on the server
            // and in the game.
            run.Do("click BackupMagicCard");
            Assert.Equal(0, p.MagicCards[0]);
            Assert.Equal(0, run.SM.magic_cards[0]);
        }
    }

    [Fact]
    public void AMagicCardSwitchedOnBeforeALevelIsUsedUpAsTheLevelStarts()
    {
        using (GameRun run = new GameRun())
        {
            Player p = run.server.GetPlayer(run.SM.UserId);
            p.MagicCards[1] = 2;
            run.SM.magic_cards[1] = 2;
            // Card 1 is switched on in level 9's start window. Starting the level then uses one
            // copy, taking the count from 2 to 1.
            Moves.Open(run, 9, () => run.Do("click Magic1"));
            Assert.Equal(1, p.MagicCards[1]);
            Assert.Equal(1, run.SM.magic_cards[1]);
            Screens.Lose(run);
            run.Do("click AgainButton");
            run.Do("click 9");
            // After losing, the start window shows the decreased count of 1, not the 2 the level
            // began with.
            Assert.Equal("1", run.Text("Magic1/Number"));
        }
    }

    [Fact]
    public void TheLeaderboardShowsTheServersRanking()
    {
        using (GameRun run = new GameRun())
        {
            // Another player, with more stars, logs in from his own device.
            byte[] key = System.Text.Encoding.UTF8.GetBytes(run.server.Tables.AppSecret + "_0000");
            run.server.Answer("method=login&user_id=0000&firstname=Ivan&auth_key=" + System.Convert.ToHexString(System.Security.Cryptography.MD5.HashData(key)));
            // Players[1] is the player registered by that log-in. The own guest is Players[0].
            run.server.Players[1].Stars[0] = 9;
            run.server.GetPlayer(run.SM.UserId).Stars[0] = 3;
            run.SM.stars[0] = 1;
            run.Do("click PlayButton");
            // The friends tab holds only the own player. The "all" tab ranks both players by
            // stars: 9 above 3.
            Assert.Equal("Player", run.Text("LeaderboardNameFriend1"));
            Assert.Equal("3/1050", run.Text("LeaderboardResultFriend1"));
            run.Do("click TopAllButton");
            Assert.Equal("Ivan", run.Text("LeaderboardNameAll1"));
            Assert.Equal("9/1050", run.Text("LeaderboardResultAll1"));
            Assert.Equal("Player", run.Text("LeaderboardNameAll2"));
        }
    }

    [Fact]
    public void AnOfferStartedOnTheServerShowsItsTimerOnTheLocations()
    {
        // The options object is captured by the delegate so that offers can be added after the run
        // has started.
        ServerOptions options = null;
        // On a device that writes numbers with a decimal comma, the server's numbers read the same.
        CultureInfo culture = CultureInfo.CurrentCulture;
        // Switching the culture inside try, and restoring it in the finally block, keeps the comma
        // culture from leaking into other tests.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            using (GameRun run = new GameRun(o => options = o))
            {
                options.Offers.Add(new Offer { Code = "102", Koef = 0.8f, Seconds = 1800 });
                run.SM.stars[0] = 1;
                run.Do("click PlayButton");
                Assert.Equal("102", run.SM.ActionData["0"].Code);
                Assert.Equal(0.8f, run.SM.ActionData["0"].Koef);
                Assert.True(run.Active("ActionButton"));
                // The pattern accepts 0:30:00 or 0:29:50 to 0:29:59, which allows up to ten
                // seconds of elapsed time.
                Assert.Matches("^0:(29:5.|30:00)$", run.Text("ActionButtonLabel"));

                // The first offer over while the second runs: the second's button counts down.
                options.Offers.Insert(0, new Offer { Code = "104", Koef = 0.8f });
                // Losing and regaining focus makes the game fetch the offers again. One second of
                // waiting lets the buttons update.
                run.Do("focus off");
                run.Do("focus on");
                run.Do("wait 1");
                Assert.False(run.Active("ActionButton"));
                Assert.True(run.Active("ActionButton2"));
                Assert.Matches("^0:(29:5.|30:00)$", run.Text("ActionButtonLabel2"));
            }
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void ANewerServerVersionOrABlockedAccountOpensItsMessage()
    {
        // A server version of "2.0" stops the log-in with the version message.
        using (GameRun run = new GameRun(o => o.Version = "2.0"))
        {
            Assert.Equal("VersionErrorMsg", Message());
            Assert.False(NetworkApi.Instance.IsLoggedIn);
        }
        ServerOptions options = null;
        using (GameRun run = new GameRun(o => options = o))
        {
            // The block is added after log-in succeeded, so the next request, the booster
            // purchase, is the one refused. The gold stays at 100.
            options.Blocked.Add(run.SM.UserId);
            run.StartLevel1();
            run.Do("click CardsBooster");
            Assert.Equal("BlockErrorMsg", Message());
            Assert.Equal("100", run.Text("MoneyLabel"));
        }
    }
}
