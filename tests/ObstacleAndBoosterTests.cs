/*
 * Tests obstacles, boosters, magic cards, surprise packs and the failure assist by playing levels
 * through GameRun, checking card states, overlay objects and labels. Moves.Force makes a wanted
 * card playable by turning the pile top into a joker first, and Uncover repeats that on other open
 * cards until a target card opens. AssertGreyed checks the three signs that a booster has nothing
 * left to do. WithSurprise builds a GameRun whose location 1 surprise packs are replaced, so
 * StartLevel1 deals those surprise cards.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

// Obstacles, boosters, magic cards, surprises and the assist in a level, with each obstacle's rule.
public class ObstacleAndBoosterTests
{
    static Card CardOf(GameRun run, int i)
    {
        // The Card component holds the overlay objects the tests read: bandage, keys, locks,
        // liana, branch, chain and machete.
        return run.Level.cardsLevel[i].GetComponent<Card>();
    }

    // Open field cards played until card i is open too.
    static void Uncover(GameRun run, int i)
    {
        // Each pass forces the first other open field card onto a joker pile, and the loop ends
        // once card i is enabled; First throws if no open card is left.
        while (!Moves.Enabled(run, i))
            Moves.Force(run, Enumerable.Range(0, run.Level.cardsLevel.Length).First(k => k != i && Moves.Item(run, k).row != RowCard.None && Moves.Enabled(run, k)));
    }

    // The booster greyed out: nothing of its obstacle is left.
    static void AssertGreyed(GameRun run, string booster)
    {
        // Blik at alpha 0, a disabled collider and the disabled cost sprite are the three signs.
        Assert.Equal(0f, GameObject.Find(booster + "/Blik").GetComponent<UI2DSprite>().alpha);
        Assert.False(GameObject.Find(booster).GetComponent<BoxCollider>().enabled);
        Assert.Equal("booster_cost_disabled", run.SpriteOf(booster + "/Cost"));
    }

    [Fact]
    public void ABandagedCardLosesItsBandageAndStaysAndAKeyOpensTheLocksOfItsColour()
    {
        using (GameRun run = new GameRun())
        {
            Moves.Open(run, 12);
            Level L = run.Level;
            run.Play("5 8");
            // The cell is kept to show that the bandaged card stays where it is.
            Vector3 cell = L.cardsLevel[7].transform.localPosition;
            run.Play("7");
            Assert.False(CardOf(run, 7).bandageCard.activeSelf);
            Assert.Equal(StateCard.Normal, Moves.Item(run, 7).state);
            Assert.Equal(cell, L.cardsLevel[7].transform.localPosition);
            // It turned the next pack card onto the pile instead, and scored nothing.
            Assert.Equal(13, L.currentCard);
            Assert.Equal("9", run.Text("PackCardsLabel"));
            Assert.Equal("250", run.Text("ScoreLabel"));
            // With its bandage off, card 7 now plays onto the pile.
            run.Play("4 3 2 7");
            Assert.Equal(7, L.currentCard);
            Assert.Equal((Vector3)L.positionRightCards, L.cardsLevel[7].transform.localPosition);
        }
        using (GameRun run = new GameRun())
        {
            Moves.Open(run, 9);
            run.Do("click JokerBooster");
            // The booster's joker goes on the pile so that key card 3 fits whatever its face.
            Engine.Click(run.Level.currentBonusCardObj);
            run.Do("wait 1");
            run.Play("3");
            // The green key clears the green lock on card 6 but leaves card 0's pink lock.
            Assert.False(CardOf(run, 3).keyCardGreen.activeSelf);
            Assert.Equal(StateCard.Normal, Moves.Item(run, 6).state);
            Assert.DoesNotContain(CardOf(run, 6).GetComponentsInChildren<UISprite>(), s => s.name == "LockGreen");
            Assert.Equal(StateCard.LockPink, Moves.Item(run, 0).state);
            Assert.True(CardOf(run, 0).lockCardPink.activeSelf);
        }
    }

    [Fact]
    public void TheMacheteCutsTheLianaByStagesTheBranchShrinksAndGrowsBackTheChainBreaksAndMendsAndTheFreedCardsOpen()
    {
        using (GameRun run = new GameRun())
        {
            Moves.Open(run, 10);
            // Two machetes: the liana starts at stage 12, the first cut halves it, the second ends it.
            Assert.Equal(12, run.Level.currentLiana);
            // lianaCard[11] is stage 12's sprite; after the first cut it is lianaCard[5], stage 6.
            Assert.True(CardOf(run, 0).lianaCard[11].activeSelf);
            // Card 9 carries a machete, and playing it uses it.
            Moves.Force(run, 9);
            Assert.False(CardOf(run, 9).macheteCard.activeSelf);
            Assert.True(CardOf(run, 0).lianaCard[5].activeSelf);
            Assert.False(CardOf(run, 0).lianaCard[11].activeSelf);
            Uncover(run, 3);
            Moves.Force(run, 3);
            Assert.Equal(StateCard.Normal, Moves.Item(run, 0).state);
            Assert.DoesNotContain(CardOf(run, 0).lianaCard, l => l.activeSelf);
            AssertGreyed(run, "LianaBooster");
            // With the liana gone, card 0 can be opened.
            Uncover(run, 0);
        }
        using (GameRun run = new GameRun())
        {
            Moves.Open(run, 11);
            // The branch starts at stage 2.
            Card branch = CardOf(run, 6);
            Moves.Force(run, 9);
            // One cut leaves the first stage's sprite.
            Assert.True(branch.branchCard[0].activeSelf);
            // Turning the pack lets the branch grow back a stage.
            run.Play("D");
            Assert.True(branch.branchCard[1].activeSelf);
            Assert.False(branch.branchCard[0].activeSelf);
            Moves.Force(run, 10);
            // After one more cut it is still BranchUp; the next cut clears it.
            Assert.Equal(StateCard.BranchUp, Moves.Item(run, 6).state);
            Moves.Force(run, 11);
            Assert.Equal(StateCard.Normal, Moves.Item(run, 6).state);
            Assert.DoesNotContain(branch.branchCard, b => b.activeSelf);
            AssertGreyed(run, "BranchBooster");
            Uncover(run, 6);
        }
        using (GameRun run = new GameRun())
        {
            Moves.Open(run, 13);
            // Cards 0 and 6 are chained by 2 links.
            Moves.Force(run, 9);
            // A machete breaks one link, leaving chainCard[0].
            Assert.True(CardOf(run, 6).chainCard[0].activeSelf);
            Assert.False(CardOf(run, 6).chainCard[1].activeSelf);
            run.Play("D");
            // Turning the pack mends the link.
            Assert.True(CardOf(run, 6).chainCard[1].activeSelf);
            Assert.False(CardOf(run, 6).chainCard[0].activeSelf);
            // Two more machetes free both chained cards.
            Moves.Force(run, 10, 11);
            Assert.Equal(StateCard.Normal, Moves.Item(run, 0).state);
            Assert.Equal(StateCard.Normal, Moves.Item(run, 6).state);
            Assert.DoesNotContain(CardOf(run, 6).chainCard, c => c.activeSelf);
            Uncover(run, 6);
        }
    }

    [Fact]
    public void ALevelWhoseLockHasNoKeyOnTheFieldIsDealt()
    {
        using (GameRun run = new GameRun())
        {
            // Level 14's blue key made a blue lock over its blue card.
            run.Level.Levels[13].cards[4].state = StateCard.LockBlue;
            Moves.Open(run, 14);
            // The level is dealt all the same: 14 pack cards, with card 3 open.
            Assert.Equal("14", run.Text("PackCardsLabel"));
            Assert.True(Moves.Enabled(run, 3));
        }
    }

    [Fact]
    public void BoostersAddCardsAndAJokerAndTakeObstaclesOffForTheirGoldAndWithoutTheGoldTheShopOpens()
    {
        using (GameRun run = new GameRun(s => s.Gold = 500))
        {
            Moves.Open(run, 12);
            Level L = run.Level;
            int gold = Screens.ServerGold(run);
            run.Do("click CardsBooster");
            // The cards booster adds to the pack: 15 cards, the last one face down.
            Assert.Equal("15", run.Text("PackCardsLabel"));
            Assert.Equal("CardBack", L.cardsLevel.Last().GetComponent<UISprite>().spriteName);
            run.Do("click JokerBooster");
            Assert.Equal("1", run.Text("BonusCardsLabel"));
            run.Do("click BandageBooster");
            Assert.Equal(StateCard.Normal, Moves.Item(run, 7).state);
            Assert.False(CardOf(run, 10).bandageCard.activeSelf);
            AssertGreyed(run, "BandageBooster");
            // The three boosters cost 36 gold in all.
            Assert.Equal(gold - 36, Screens.ServerGold(run));
            Assert.Equal((gold - 36).ToString(), run.Text("MoneyLabel"));

            // With 11 gold, the joker booster opens the shop and adds no joker.
            run.server.GetPlayer(run.SM.UserId).Gold = 11;
            run.SM.gold = 11;
            run.Do("click JokerBooster");
            Assert.True(run.Active("ShopGoldWindow(Clone)"));
            Assert.Equal("1", run.Text("BonusCardsLabel"));
        }
    }

    [Fact]
    public void EachObstacleRemoverTakesItsObstaclesOffAndGreysOut()
    {
        // Each pair is a level and the booster that clears its obstacle.
        foreach (string[] level in new[] { new[] { "9", "LockBooster" }, new[] { "10", "LianaBooster" }, new[] { "11", "BranchBooster" }, new[] { "13", "ChainBooster" } })
        {
            using (GameRun run = new GameRun())
            {
                Moves.Open(run, int.Parse(level[0]));
                run.Do("click " + level[1]);
                run.Do("wait 1");
                Assert.All(run.Level.level.cards, c => Assert.Equal(StateCard.Normal, c.state));
                // No card keeps an active child sprite named for the obstacle, a Key or a Machete.
                Assert.All(run.Level.cardsLevel, c => Assert.DoesNotContain(c.GetComponentsInChildren<UISprite>(false), s => s.name.StartsWith(level[1].Replace("Booster", "")) || s.name.StartsWith("Key") || s.name.StartsWith("Machete")));
                AssertGreyed(run, level[1]);
            }
        }
    }

    [Fact]
    public void MagicCardsSetThePileTopAsideShowThePackTurnTheFieldAndFreeItAndAreBoughtWhenNotOwned()
    {
        using (GameRun run = new GameRun(s => s.Gold = 500))
        {
            // With no turn card owned (index 2), it shows a price of 15 and is bought when used.
            run.server.GetPlayer(run.SM.UserId).MagicCards[2] = 0;
            run.SM.magic_cards[2] = 0;
            Moves.Open(run, 7);
            Level L = run.Level;
            // Level 7's three hints are closed.
            for (int i = 0; i < 3; i++) run.Do("click TutorialContainer");
            Assert.Equal("1", run.Text("BackupMagicCard/Number"));
            Assert.Equal("15", run.Text("TurnMagicCard/Price"));
            Assert.True(run.Active("TurnMagicCard/Cost"));

            run.Play("8 6");
            run.Do("click BackupMagicCard");
            Assert.True(run.Active("BackupMagicCard/Tick"));
            Assert.False(run.Active("BackupMagicCard/Number"));
            // Using the backup card spends it, so magic_cards[0] falls to 0 and its tick shows.
            Assert.Equal(0, run.SM.magic_cards[0]);
            // The pile stays where it is as the layout makes room for the slot.
            Assert.Equal((Vector3)L.positionRightCards, L.cardsLevel[6].transform.localPosition);
            // A click on the slot sets the pile top aside, moving card 6 under the slot and making
            // card 17 the top; a second click brings 6 back.
            run.Do("click MagicBackupCard");
            Assert.Equal("MagicBackupCard", L.cardsLevel[6].transform.parent.name);
            Assert.Equal(17, L.currentCard);
            run.Do("click MagicBackupCard");
            Assert.Equal(6, L.currentCard);
            Assert.Equal((Vector3)L.positionRightCards, L.cardsLevel[6].transform.localPosition);

            run.Do("click NextMagicCard");
            // Next shows the pack's next card face up.
            Assert.Equal("Card5Black_", L.cardsLevel[18].GetComponent<UISprite>().spriteName);
            int gold = Screens.ServerGold(run);
            run.Do("click TurnMagicCard");
            Assert.Equal(gold - 15, Screens.ServerGold(run));
            Assert.True(run.Active("TurnMagicCard/Tick"));
            // Turn shows card 0's face without making it playable.
            Assert.Equal("CardJackRed", L.cardsLevel[0].GetComponent<UISprite>().spriteName);
            Assert.False(Moves.Enabled(run, 0));

            // Below level 7 there are none.
            Screens.Lose(run);
            // Again leads from the lose window to the map, where level 3 is picked.
            run.Do("click AgainButton");
            run.Do("click 3");
            run.Do("click PlayLevelButton");
            Assert.False(run.Active("BackupMagicCard") || run.Active("NextMagicCard") || run.Active("TurnMagicCard"));
        }
        using (GameRun run = new GameRun())
        {
            Moves.Open(run, 12);
            // The free magic card clears the bandages of cards 7 and 10 and greys the bandage
            // booster.
            run.Do("click FreeMagicCard");
            Assert.Equal(StateCard.Normal, Moves.Item(run, 7).state);
            Assert.Equal(StateCard.Normal, Moves.Item(run, 10).state);
            AssertGreyed(run, "BandageBooster");
        }
    }

    // Surprise packs of location 1: four field cards turned into the surprise, each a joker.
    static GameRun WithSurprise(SurpriseCard surprise)
    {
        // The second GameRun argument gets the object holding surprisePacks, and here location 1
        // gets one pack with this single surprise.
        SurpriseObject card = new SurpriseObject { surprise = surprise, count = 4, persentEmergence = 100, countStollenCards = 2 };
        return new GameRun(null, h => h.surprisePacks = new[] { new PackObject { num = 1, cards = new[] { card } } });
    }

    static int OpenSurprise(GameRun run)
    {
        // The first open surprise among the first eight cards; First throws if none is open.
        return Enumerable.Range(0, 8).First(i => Moves.Item(run, i).surprise != SurpriseCard.None && Moves.Enabled(run, i));
    }

    [Fact]
    public void AMixCardSwapsTheFieldCardsAndAStealCardDrawsFromThePack()
    {
        using (GameRun run = WithSurprise(SurpriseCard.Mix))
        {
            run.StartLevel1();
            // The four cards among the first eight that are not surprises.
            int[] plain = Enumerable.Range(0, 8).Where(i => Moves.Item(run, i).surprise == SurpriseCard.None).ToArray();
            Assert.Equal(4, plain.Length);
            // The names are sorted so they can be compared as a set after the swap.
            string[] names = plain.Select(i => Moves.Item(run, i).card.ToString()).OrderBy(n => n).ToArray();
            int mix = OpenSurprise(run);
            Assert.Equal("CardMix_", run.Level.cardsLevel[mix].GetComponent<UISprite>().spriteName);
            Engine.Click(run.Level.cardsLevel[mix]);
            run.Do("wait 0.4");
            // At 0.4 seconds four cards are in flight in CardsMoveEffect, and none are after
            // another second.
            Assert.Equal(4, GameObject.Find("CardsMoveEffect").transform.childCount);
            run.Do("wait 1");
            Assert.Equal(0, GameObject.Find("CardsMoveEffect").transform.childCount);
            // The same names, possibly in new places; each object's name matches its record's
            // card, and each is fully visible.
            Assert.Equal(names, plain.Select(i => run.Level.cardsLevel[i].name).OrderBy(n => n).ToArray());
            Assert.All(plain, i => Assert.Equal(Moves.Item(run, i).card.ToString(), run.Level.cardsLevel[i].name));
            Assert.All(plain, i => Assert.Equal(1f, run.Level.cardsLevel[i].GetComponent<UISprite>().alpha));
        }
        using (GameRun run = WithSurprise(SurpriseCard.Steal))
        {
            run.StartLevel1();
            int steal = OpenSurprise(run);
            Assert.Equal("CardThief_", run.Level.cardsLevel[steal].GetComponent<UISprite>().spriteName);
            run.Play(steal.ToString());
            // countStollenCards 2 takes two pack cards, so 6 becomes 4.
            Assert.Equal("4", run.Text("PackCardsLabel"));
            Assert.Equal(10, run.Level.currentCard);
        }
    }

    [Fact]
    public void TheGamesOwnPacksPutAMixOrAStealCardInMostDeals()
    {
        // With surprisePacks null, the game's own packs are used.
        using (GameRun run = new GameRun(null, h => h.surprisePacks = null))
        {
            // A fixed seed makes the three deals repeat.
            UnityEngine.Random.InitState(7);
            int withSurprise = 0;
            for (int deal = 0; deal < 3; deal++)
            {
                if (deal == 0) run.StartLevel1();
                else
                {
                    run.Do("click AgainButton");
                    run.Do("click 1");
                    run.Do("click PlayLevelButton");
                }
                if (run.Level.level.cards.Any(c => c.surprise != SurpriseCard.None)) withSurprise++;
                Screens.Lose(run);
            }
            Assert.True(withSurprise >= 2, withSurprise + " of 3 deals with a surprise");
        }
    }

    [Fact]
    public void AfterTenFailuresOnALevelWithNoStarsThePackTurnsUpACardThatFitsAnOpenOne()
    {
        // Nine failures is the control case: the turned card keeps its dealt face.
        foreach (int failures in new[] { 10, 9 })
        {
            using (GameRun run = new GameRun())
            {
                // numberFailedAttempts is set before the deal.
                Moves.Open(run, 3, () => GameManager.Instance.numberFailedAttempts = failures);
                Level L = run.Level;
                // The assist waits till the pack holds no more than the cards it helps with, and one.
                while (L.cardsLevel.Length - L.currentPackCard - L.CountCards > 1) run.Play("D");
                int top = L.currentPackCard;
                NameCard was = Moves.Item(run, top).card;
                run.Play("D");
                Assert.Equal(top, L.currentCard);
                // With 10 failures the turned card is replaced, and with 9 it is the same card as
                // dealt.
                Assert.Equal(failures < 10, Moves.Item(run, top).card == was);
                // After the draw, at least one field card fits the pile.
                Assert.NotEqual(-1, Moves.Legal(L));
            }
        }
    }
}
