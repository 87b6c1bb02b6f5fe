/*
 * Xunit tests for the spin wheel, timed offers and the daily bonus. Each builds a GameRun, some
 * with a delegate that adds an Offer to the server before the game starts. Most then reach the
 * locations through the Screens helpers and close the bonus popup before driving clicks and waits.
 * Results are checked both on the client in run.SM and on the server's player record, and
 * purchases through StoreStandIn. UnityEngine.Random.InitState pins the random draws so wheel
 * sectors and bonus picks repeat from run to run.
 */
using System;
using System.Linq;
using GameServer;
using StandIn;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The spin wheel, special offers and the daily bonus.
public class WheelAndOffersTests
{
    // Spin, stop, and the wheel's slow ease onto its sector.
    static Transform SpinAndStop(GameRun run)
    {
        // The wheel is found before spinning because GameObject.Find sees only active objects, and
        // the wheel window closes after the stop.
        Transform wheel = GameObject.Find("SpinWheelWindow(Clone)/Wheel").transform;
        run.Do("click SpinButton");
        run.Do("wait 3");
        run.Do("click StopButton");
        // Thirty seconds lets the ease come to rest before the caller reads the angle.
        run.Do("wait 30");
        return wheel;
    }

    [Fact]
    public void TheWheelSpinsFreeOnceADayThenForGoldAndTheServerGrantsItsSector()
    {
        using (GameRun run = new GameRun())
        {
            Screens.Locations(run);
            Screens.CloseBonus(run);
            // A fixed seed makes the drawn sector the same on every run.
            UnityEngine.Random.InitState(1);
            run.Do("click WheelButton");
            Assert.True(run.Active("FreeCounter"));
            run.Do("click VideoSpinButton");
            Transform wheel = SpinAndStop(run);
            Assert.False(run.Active("SpinWheelWindow(Clone)"));
            Assert.True(run.Active("RewardWindow(Clone)"));
            // The reward window, opened over the wheel, is still a popup once the wheel is shut.
            run.Do("key escape");
            Assert.True(run.Active("LocationsPanel"));
            int sector = run.SM.reward_index;
            Assert.Contains(sector, run.SM.percent_99);
            // Eight sectors of 45 degrees: sector 3 leaves the wheel at 135 degrees.
            Assert.Equal(sector * 45, Mathf.Round(wheel.eulerAngles.z) % 360);
            // The likely sectors are the magic cards back, next and turn.
            int magic = Array.IndexOf(run.SM.magic_lot, run.SM.wheel_lot[sector].Replace("wheel_", "buy_"));
            // Each magic card starts at 1, so the won card now counts 2 on the server and on the
            // client.
            Assert.Equal(2, run.server.GetPlayer(run.SM.UserId).MagicCards[magic]);
            Assert.Equal(2, run.SM.magic_cards[magic]);

            run.Do("click RewardWindow(Clone)/CloseButton");
            run.Do("click WheelButton");
            // The free spin is used up, so the second spin costs 15 gold and is taken on the
            // server.
            Assert.False(GameObject.Find("VideoSpinButton").GetComponent<UIButton>().isEnabled);
            Assert.Equal("PaidSpin", run.Text("SeedCounter"));
            int gold = Screens.ServerGold(run);
            run.Do("click BuySpinButton");
            Assert.Equal(gold - 15, Screens.ServerGold(run));
            Assert.True(run.Active("SpinButton"));
            run.Do("key escape");
            Assert.False(run.Active("SpinWheelWindow(Clone)"));
            Assert.True(run.Active("LocationsPanel"));
        }
    }

    [Fact]
    public void AFreeSpinSectorGivesTheSpinBackAndASpinWithoutTheGoldOpensTheShop()
    {
        using (GameRun run = new GameRun())
        {
            Screens.Locations(run);
            Screens.CloseBonus(run);
            int gold = Screens.ServerGold(run);
            // Forcing every likely entry to 7 makes the draw land on sector 7.
            run.SM.percent_99 = new[] { 7, 7, 7 };
            run.Do("click WheelButton");
            run.Do("click VideoSpinButton");
            SpinAndStop(run);
            Assert.Equal(7, run.SM.reward_index);
            // Sector 7 resets the spin counter to 0, giving the spin back, while magic cards and
            // gold stay as they were.
            Assert.Equal(0, run.SM.counter_spin_wheel);
            Assert.Equal(new[] { 1, 1, 1, 1 }, run.server.GetPlayer(run.SM.UserId).MagicCards);
            Assert.Equal(gold, Screens.ServerGold(run));

            run.Do("click RewardWindow(Clone)/CloseButton");
            // Counter 1 makes the next spin paid, and 14 gold is one short of its 15.
            run.SM.SaveCounterSpinWheel(1);
            run.SM.gold = 14;
            run.Do("click WheelButton");
            run.Do("click BuySpinButton");
            Assert.True(run.Active("ShopGoldWindow(Clone)"));
            Assert.False(run.Active("SpinButton"));
            Assert.Equal(gold, Screens.ServerGold(run));
        }
    }

    [Fact]
    public void TheServersOfferOpensAtLaunchItsButtonReopensItAndItsDiscountHoldsInTheShopAndOnTheLoseWindow()
    {
        // Koef 0.8 is shown as "-20%", and 3600 seconds reads "0:59:5x" just after launch.
        using (GameRun run = new GameRun(s => s.Offers.Add(new Offer { Code = "102", Koef = 0.8f, Seconds = 3600 })))
        {
            Screens.Locations(run);
            Screens.CloseBonus(run);
            Assert.True(run.Active("ActionWindow(Clone)"));
            Assert.Equal("ActionMsg102", run.Text("ActionDescription"));
            Assert.Equal("-20%", run.Text("ActionPercentStartWnd"));
            Assert.Equal(1f, GameObject.Find("ActionStoreStartWnd").GetComponent<UISprite>().alpha);
            Assert.Matches("^0:59:5.$", run.Text("ActionButtonLabel"));

            run.Do("click ActionWindow(Clone)/CloseButton");
            run.Do("click ActionButton");
            Assert.True(run.Active("ActionWindow(Clone)"));
            run.Do("click BuyActionButton");
            run.Do("click BuyButton2");
            StoreStandIn.PurchaseRecord bought = StoreStandIn.Purchases.Last();
            // The second shop pack is bought at the offer's price; Reset then clears the record
            // for later tests.
            Assert.Equal("gold760_price20", bought.ProductId);
            Assert.Equal(15.99m, bought.Price);
            StoreStandIn.Reset();
            run.Do("click ShopGoldWindow(Clone)/CloseButton");
            run.Do("click ActionWindow(Clone)/CloseButton");

            // From level 8 on, the lose window shows the offer too.
            for (int i = 0; i < 8; i++) run.SM.stars[i] = 1;
            // With the first eight levels starred, level 9 is open and its lose window carries the
            // offer.
            run.Do("click Location1");
            run.Do("click 9");
            run.Do("click PlayLevelButton");
            Screens.Lose(run);
            Assert.True(run.Active("LoseLevelWindow(Clone)/ActionBeginner"));
            Assert.Equal("-20%", run.Text("ActionPercentStartWnd"));
        }
    }

    [Fact]
    public void TheLoseWindowsOfferCountsDown()
    {
        // A 600-second offer reads 0:10:00 or 0:09:xx when the loss is shown, and two seconds
        // later the text has changed.
        using (GameRun run = new GameRun(s => s.Offers.Add(new Offer { Code = "105", Type = 2, Koef = 1.5f, Seconds = 600 })))
        {
            Moves.Open(run, 9);
            Screens.Lose(run);
            string shown = run.Text("LoseLevelWindow(Clone)/ActionBeginner/TimerLoseWnd");
            Assert.Matches("^0:(09:..|10:00)$", shown);
            run.Do("wait 2");
            Assert.NotEqual(shown, run.Text("TimerLoseWnd"));
        }
    }

    [Fact]
    public void ABeginnersOfferHasItsOwnWindowAndAnEndedOfferIsPutAway()
    {
        // Type 2 gives the beginner window and the "_b" message; 2 seconds lets the offer end
        // during the test.
        using (GameRun run = new GameRun(s => s.Offers.Add(new Offer { Code = "102", Type = 2, Koef = 0.5f, Seconds = 2 })))
        {
            Screens.Locations(run);
            Screens.CloseBonus(run);
            Assert.True(run.Active("ActionWindowBeginer(Clone)"));
            Assert.Equal("ActionMsg102_b", run.Text("ActionDescription"));
            Assert.Equal("-50%", run.Text("ActionPercentStartWnd"));
            Assert.True(run.Active("ActionButton"));

            // The server's clock ends it; coming back to the game asks again.
            System.Threading.Thread.Sleep(2000);
            // Regaining focus makes the game ask the server again, and after a second the offer is
            // put away with code "0".
            Engine.Focus(true);
            run.Do("wait 1");
            Assert.False(run.Active("ActionButton"));
            Assert.Equal("0", run.SM.ActionData["0"].Code);
        }
    }

    [Fact]
    public void TheDailyBonusComesOnceADayAndClosingItShowsTheOffer()
    {
        using (GameRun run = new GameRun(s => s.Offers.Add(new Offer { Code = "105", Koef = 1.2f, Seconds = 3600 })))
        {
            // A visit after the launch's own offer window: the offer waits for the bonus.
            GameManager.is_action = false;
            Screens.Locations(run);
            Assert.True(run.Active("BonusWindow(Clone)"));
            Assert.Equal("icon_gold_bonus", run.SpriteOf("BonusWindow(Clone)/Container/PopupWindow/Icon"));
            // Starting gold 100 plus the gold bonus of 2.
            Assert.Equal(102, Screens.ServerGold(run));
            Assert.False(run.Active("ActionWindow(Clone)"));
            Screens.CloseBonus(run);
            Assert.True(run.Active("ActionWindow(Clone)"));
            // Koef 1.2 is shown as "+20%".
            Assert.Equal("+20%", run.Text("ActionPercentStartWnd"));

            run.Do("click ActionWindow(Clone)/CloseButton");
            run.Do("click BackButton");
            run.Do("click PlayButton");
            // Coming back to the locations on the same day shows no bonus.
            Assert.False(run.Active("BonusWindow(Clone)"));
            // A stored day that differs from today makes the restarted launch a new day.
            ZPlayerPrefs.SetString("today", "yesterday");
            run.Restart();
            Screens.Locations(run);
            Assert.True(run.Active("BonusWindow(Clone)"));
        }
    }

    [Fact]
    public void AMagicCardBonusShowsThatCardAndTheServerGivesIt()
    {
        using (GameRun run = new GameRun())
        {
            // Stars are set on level indexes 0, 9, 19, 29 and 39 before the bonus is drawn.
            foreach (int level in new[] { 0, 9, 19, 29, 39 }) run.SM.stars[level] = 1;
            // A seed whose first draw (of ten) picks a magic card; the second draw is the card.
            int seed = Enumerable.Range(0, 100).First(s => { UnityEngine.Random.InitState(s); return UnityEngine.Random.Range(0, 10) < 3; });
            UnityEngine.Random.InitState(seed);
            UnityEngine.Random.Range(0, 10);
            int card = UnityEngine.Random.Range(0, 4);
            // Reseeding gives the game the same two draws that were just replayed to learn the
            // card.
            UnityEngine.Random.InitState(seed);
            run.Do("click PlayButton");
            Assert.Equal("magic_card_" + card, run.SpriteOf("BonusWindow(Clone)/Container/PopupWindow/Icon"));
            // The card's count goes from its starting 1 to 2 on both the server and the client.
            Assert.Equal(2, run.server.GetPlayer(run.SM.UserId).MagicCards[card]);
            Assert.Equal(2, run.SM.magic_cards[card]);
        }
    }
}
