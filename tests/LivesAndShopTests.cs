/*
 * Tests lives, gold and the shop through GameRun's click and wait commands, checking the server's
 * gold, the SocialManager fields and the labels on each screen. Screens holds the shared ways in:
 * the locations screen, closing the day's bonus window, losing a level through its exit window,
 * and reading the server's gold. Gold lives in two places, the server's player record and
 * run.SM.gold, so tests that set it write both. Purchases go through StoreStandIn; tests that call
 * PayForTest(true) reset it in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;

// The ways to the screens these tests start from, as a player takes them.
static class Screens
{
    // The locations screen of a returning player; the day's bonus window, if any, is left open.
    public static void Locations(GameRun run)
    {
        // A star on level 1 makes this a returning player, whom PlayButton takes to the locations
        // screen.
        run.SM.stars[0] = Math.Max(run.SM.stars[0], 1);
        run.Do("click PlayButton");
    }

    public static void CloseBonus(GameRun run)
    {
        // The click is by path, so the bonus window is expected to be open.
        run.Do("click BonusWindow(Clone)/OkButton");
    }

    // A level given up through its exit window: a lost level, its lose window open.
    public static void Lose(GameRun run)
    {
        run.Do("click ExitButton");
        run.Do("click ExitWindow(Clone)/OkButton");
        // Two seconds let the lose window appear.
        run.Do("wait 2");
    }

    public static int ServerGold(GameRun run)
    {
        // This reads the server's record, not SM.gold, so the tests see what was actually charged
        // there.
        return run.server.GetGold(run.SM.UserId);
    }
}

// Lives and the gold shop.
public class LivesAndShopTests
{
    [Fact]
    public void ALostLevelCostsALifeShownOnEveryScreenAndNineGoldRefillsThem()
    {
        using (GameRun run = new GameRun())
        {
            run.StartLevel1();
            // Giving up costs a life: the bottle shows 4 and a 30-minute countdown starts.
            Screens.Lose(run);
            Assert.True(run.Active("LoseLevelWindow(Clone)"));
            Assert.Equal("bottle_4", run.SpriteOf("Bottle"));
            // The pattern allows for seconds passing before the read.
            Assert.Matches("^(29:5.|30:00)$", run.Text("LifeLabel"));

            run.Do("click AgainButton");
            // The map and the locations screen show the same count and timer.
            Assert.Equal("bottle_4", run.SpriteOf("MapBottle"));
            Assert.Matches("^(29:5.|30:00)$", run.Text("MapLifeLabel"));
            run.Do("click BackButton");
            Screens.CloseBonus(run);
            Assert.Equal("bottle_4", run.SpriteOf("LocationsBottle"));
            Assert.Matches("^(29:5.|30:00)$", run.Text("LocationsLifeLabel"));

            int gold = Screens.ServerGold(run);
            run.Do("click LocationsLifeButton");
            // A refill costs 9 gold, closes its window and sets life back to 5.
            run.Do("click BuyLifeButton");
            Assert.False(run.Active("BuyLifeWindow(Clone)"));
            Assert.Equal(5, run.SM.life);
            Assert.Equal("bottle_5", run.SpriteOf("LocationsBottle"));
            Assert.Equal(gold - 9, Screens.ServerGold(run));
            Assert.Equal((gold - 9).ToString(), run.Text("LocationsMoneyLabel"));
            // At full lives the life button is disabled.
            Assert.False(GameObject.Find("LocationsLifeButton").GetComponent<UIButton>().isEnabled);
        }
    }

    [Fact]
    public void LivesComeBackEveryHalfHourUpToFiveAndNeverFallBelowNone()
    {
        using (GameRun run = new GameRun())
        {
            SocialManager sm = run.SM;
            int now = GameManager.Instance.GetCurrentDate();
            sm.life = 2;
            // 3700 seconds ago is two half hours (3600) plus 100: 2 lives become 4, the leftover
            // 1700 seconds keep running, and life_time moves up to now - 100.
            sm.life_time = now - 3700;
            sm.LifeData(0);
            Assert.Equal(4, sm.life);
            // The range allows a second or two to pass during the call.
            Assert.InRange(sm.life_timer, 1698, 1700);
            Assert.Equal(now - 100, sm.life_time, 2f);
            Assert.Equal(4, ZPlayerPrefs.GetInt("life"));

            // Three more half hours from 4 would go past five, so life stops at 5 and the timer
            // and time are cleared to 0.
            sm.life_time = now - 3 * 1800 - 5;
            sm.LifeData(0);
            Assert.Equal(5, sm.life);
            Assert.Equal(0, sm.life_timer);
            Assert.Equal(0, sm.life_time);

            // Spending more than there is leaves none, and a fresh half hour starts.
            sm.LifeData(-7);
            Assert.Equal(0, sm.life);
            // 1800 seconds is a full half hour.
            Assert.Equal(1800, sm.life_timer);
        }
    }

    [Fact]
    public void RefillingLivesWithoutNineGoldOpensTheShopAndTakesNothing()
    {
        using (GameRun run = new GameRun())
        {
            // All five lives are spent and the server's gold is set to 0; the gold is then set to
            // 8, one short of the 9 a refill costs.
            run.SM.LifeData(-5);
            run.server.GetPlayer(run.SM.UserId).Gold = 0;
            Screens.Locations(run);
            Screens.CloseBonus(run);
            Assert.Equal("bottle_0", run.SpriteOf("LocationsBottle"));
            run.server.GetPlayer(run.SM.UserId).Gold = 8;
            run.SM.gold = 8;

            run.Do("click LocationsLifeButton");
            run.Do("click BuyLifeButton");
            // The shop opens instead, life stays 0 and the server keeps its 8.
            Assert.True(run.Active("ShopGoldWindow(Clone)"));
            Assert.Equal(0, run.SM.life);
            Assert.Equal(8, Screens.ServerGold(run));
        }
    }

    [Fact]
    public void RefillingLivesInALevelDealsItAgainAndItsLifeTimerStillRuns()
    {
        using (GameRun run = new GameRun())
        {
            run.StartLevel1();
            // Scoring first lets the redeal show as the score back at 0.
            run.Play("5 6 D");
            Screens.Lose(run);
            run.Do("click LoseLevelWindow(Clone)/CloseButton");
            // The buy-life window is added straight over the level.
            GameManager.Instance.AddWindow(run.scene.buyLife, false);
            run.Do("click BuyLifeButton");
            Assert.Equal(5, run.SM.life);
            Assert.Equal("0", run.Text("ScoreLabel"));
            Assert.Equal("bottle_5", run.SpriteOf("Bottle"));

            // The next loss starts the countdown again (BuyLife's RunLevel(true) used to leave
            // the timer null, and starting a null routine throws).
            Screens.Lose(run);
            // The next loss from 5 shows bottle_4.
            Assert.Equal("bottle_4", run.SpriteOf("Bottle"));
            string shown = run.Text("LifeLabel");
            run.Do("wait 2");
            // A label changed after 2 seconds shows the countdown running.
            Assert.NotEqual(shown, run.Text("LifeLabel"));
        }
    }

    [Fact]
    public void TheShopSellsItsLotsThroughTheStoreAndOnlyAPaidOneGrantsGold()
    {
        using (GameRun run = new GameRun())
        {
            Screens.Locations(run);
            Screens.CloseBonus(run);
            int gold = Screens.ServerGold(run);
            run.Do("click ShopButton");
            Assert.Equal("+1500", run.Text("BuyButton1/GoldLabel"));
            Assert.Equal("$ 49.99", run.Text("BuyButton1/PriceLabel"));
            Assert.Equal("+25", run.Text("BuyButton12/GoldLabel"));
            Assert.Equal("$ 3.99", run.Text("BuyButton12/PriceLabel"));

            // The console is captured only around the click and restored in finally, even if the
            // click throws, so the failure log can be read.
            StringWriter console = new StringWriter();
            TextWriter before = Console.Out;
            Console.SetOut(console);
            Engine.logToConsole = true;
            try
            {
                run.Do("click BuyButton1");
            }
            finally
            {
                Engine.logToConsole = false;
                Console.SetOut(before);
            }
            // The store records each attempt; without PayForTest(true), the gold1600 product
            // behind the +1500 label is declined.
            StoreStandIn.PurchaseRecord declined = StoreStandIn.Purchases.Last();
            Assert.Equal("gold1600", declined.ProductId);
            Assert.Equal(PurchaseFailureReason.PaymentDeclined, declined.Failure);
            Assert.Contains("OnPurchaseFailed: FAIL. Product: 'gold1600', PurchaseFailureReason: PaymentDeclined", console.ToString());
            // A declined payment grants nothing, and the shop stays open.
            Assert.Equal(gold, Screens.ServerGold(run));
            Assert.True(run.Active("ShopGoldWindow(Clone)"));

            try
            {
                StoreStandIn.PayForTest(true);
                run.Do("click BuyButton2");
                Assert.False(run.Active("ShopGoldWindow(Clone)"));
                // Lot 2 grants 600 gold and closes the shop.
                Assert.Equal(gold + 600, Screens.ServerGold(run));
                Assert.Equal((gold + 600).ToString(), run.Text("LocationsMoneyLabel"));

                // The ad removal: granted once, its button off from then on, and no more videos.
                run.Do("click ShopButton");
                run.Do("click BuyButton7");
                // ad_delete set to 1 marks the ad removal.
                Assert.Equal(1, ZPlayerPrefs.GetInt("ad_delete"));
            }
            finally
            {
                StoreStandIn.Reset();
            }
            run.Do("click ShopButton");
            // After the shop reopens, lot 7's button is disabled.
            Assert.False(GameObject.Find("BuyButton7").GetComponent<UIButton>().isEnabled);
            int videos = Advertisement.shown.Count;
            AdManager.Instance.ShowVideo();
            // ShowVideo adds nothing to the list of shown ads.
            Assert.Equal(videos, Advertisement.shown.Count);
        }
    }

    [Fact]
    public void AnOfferOfMoreGoldBuysTheStoresGoldVariantAndTheServerGrantsTheMore()
    {
        using (GameRun run = new GameRun(s => s.Offers.Add(new GameServer.Offer { Code = "105", Koef = 1.2f, Seconds = 3600 })))
        {
            Screens.Locations(run);
            Screens.CloseBonus(run);
            int gold = Screens.ServerGold(run);
            run.Do("click ShopButton");
            try
            {
                StoreStandIn.PayForTest(true);
                run.Do("click BuyButton2");
            }
            finally
            {
                StoreStandIn.Reset();
            }
            // Lot 2's 600 gold times Koef 1.2 is 720, granted on the server and mirrored in
            // SM.gold.
            Assert.Equal(gold + 720, Screens.ServerGold(run));
            Assert.Equal(gold + 720, run.SM.gold);
        }
    }

    [Fact]
    public void TheVideoLotPaysItsGoldThreeTimesADay()
    {
        using (GameRun run = new GameRun())
        {
            Screens.Locations(run);
            Screens.CloseBonus(run);
            int gold = Screens.ServerGold(run);
            run.Do("click ShopButton");
            // Three videos are taken and together add 6 gold.
            for (int i = 0; i < 3; i++) Assert.Equal("clicked BuyButton6", run.Do("click BuyButton6"));
            // The fourth click is refused.
            Assert.Equal("BuyButton6 takes no click", run.Do("click BuyButton6"));
            Assert.Equal(gold + 6, Screens.ServerGold(run));
            Assert.Equal(3, ZPlayerPrefs.GetInt("counter_rewarded_video"));

            // The next day the videos are back.
            ZPlayerPrefs.SetString("today", "yesterday");
            run.Restart();
            Screens.Locations(run);
            run.Do("click ShopButton");
            Assert.Equal("clicked BuyButton6", run.Do("click BuyButton6"));
        }
    }
}
