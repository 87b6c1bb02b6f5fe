/*
 * Drives levels through GameRun as a player would, with text commands such as "click X" and "wait
 * 1", and checks the Level's fields, labels and sprites after each move. Moves opens a level from
 * the map and holds the move helpers the level tests share; the tests pair them with run.Play for
 * card and pack moves. Snapshot and TakeBackEach check undo together: a full text picture of the
 * level is taken before each move, and after each undo, newest first, it must match again. Each
 * test builds and disposes its own GameRun in a using block.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

// The ways into a level and the moves that the level tests share.
static class Moves
{
    // Level n from the map, the levels before it won; before runs just ahead of the deal.
    public static void Open(GameRun run, int n, Action before = null)
    {
        // Every level before n gets at least one star, and higher counts are kept; for n = 3,
        // stars[0] and stars[1] become at least 1.
        for (int i = 0; i < n - 1; i++) run.SM.stars[i] = Math.Max(run.SM.stars[i], 1);
        Screens.Locations(run);
        Screens.CloseBonus(run);
        run.Do("click Location1");
        run.Do("click " + n);
        // The hook runs after the level is picked but before PlayLevelButton deals it, so whatever
        // it sets, such as numberFailedAttempts in the assist test, is in place for the deal.
        if (before != null) before();
        run.Do("click PlayLevelButton");
        // One second lets the deal's animations finish before the caller plays.
        run.Do("wait 1");
    }

    // An open field card that may go on the pile, or -1.
    public static int Legal(Level L)
    {
        // This is the pile top's value. A field card fits when its value differs from it by one or
        // by twelve, so the ends wrap, or when either card is 13, the value Force uses for a
        // joker; top 0 and v 12 give d = 12, which fits.
        int top = L.level.cards[L.currentCard].value;
        for (int i = 0; i < L.cardsLevel.Length; i++)
        {
            int v = L.level.cards[i].value, d = v - top;
            // Only cards still on the field (row not None) with an enabled button count, so
            // covered and played cards are skipped; the first fitting index wins.
            if (L.level.cards[i].row != RowCard.None && L.cardsLevel[i].GetComponent<UIButton>().enabled
                && (d == 1 || d == -1 || d == 12 || d == -12 || v == 13 || top == 13))
                return i;
        }
        // -1 tells callers to turn the pack instead, as TakeBackEach does for G.
        return -1;
    }

    // Card i played on a pile made a joker (the shuffled levels' faces are not known ahead).
    public static void Force(GameRun run, params int[] cards)
    {
        foreach (int i in cards)
        {
            // The pile top's record becomes a joker, so card i is accepted whatever its face; the
            // level data stays changed for the rest of the run.
            run.Level.level.cards[run.Level.currentCard].value = 13;
            run.Play(i.ToString());
        }
    }

    /// <summary>
    /// Returns the card's data record, not its GameObject.
    /// </summary>
    public static ItemCard Item(GameRun run, int i)
    {
        return run.Level.level.cards[i];
    }

    public static bool Enabled(GameRun run, int i)
    {
        // The tests read an enabled UIButton as an open card, one that is uncovered and can be
        // played.
        return run.Level.cardsLevel[i].GetComponent<UIButton>().enabled;
    }
}

// Playing a level: a card on the pile, the pack, the bonus jokers, undo, the tutorial and the
// level's header, with the rules of play they rest on.
public class LevelPlayTests
{
    [Fact]
    public void ATapOnACardCoveredInThePackOrOnThePileLandsOnTheTopCardThere()
    {
        using (GameRun run = new GameRun())
        {
            run.StartLevel1();
            // Card7Red lies at the bottom of the pack, under Card2Red.
            Assert.Equal("clicked Card7Red (the tap lands on Card2Red, on top of it)", run.Do("click Card7Red"));
            // Index 9 was the pack's top card, so it is now the pile's top, and the pack count
            // drops from 6 to 5.
            Assert.Equal(9, run.Level.currentCard);
            Assert.Equal("5", run.Text("PackCardsLabel"));
            // The pile's jack lies under that 2: it is not played again.
            run.Do("click CardJackRed#2");
            Assert.Equal(9, run.Level.currentCard);
            // Neither tap scored.
            Assert.Equal("0", run.Text("ScoreLabel"));
        }
    }

    [Fact]
    public void ACardOneRankAwayFliesToThePileScoresItsRunAndOpensTheCardsItUncovers()
    {
        using (GameRun run = new GameRun())
        {
            run.StartLevel1();
            Level L = run.Level;
            run.Play("5");
            Assert.Equal(5, L.currentCard);
            // A played card moves to positionRightCards, the pile's place.
            Assert.Equal((Vector3)L.positionRightCards, L.cardsLevel[5].transform.localPosition);
            Assert.Equal("100", run.Text("ScoreLabel"));
            run.Play("6");
            // The run's second card adds 150: 100 + 150 = 250.
            Assert.Equal("250", run.Text("ScoreLabel"));
            // A 3 on a 9 does nothing.
            run.Play("7");
            Assert.Equal(6, L.currentCard);
            // A refused card keeps its row, so it stays on the field.
            Assert.Equal(RowCard.Third, Moves.Item(run, 7).row);
            Assert.Equal("250", run.Text("ScoreLabel"));

            // Card 2 lies under 4 and 5, each on a corner of its block.
            run.Play("D 7");
            // Card 5 is gone but card 4 still covers card 2.
            Assert.False(Moves.Enabled(run, 2));
            run.Play("4");
            Assert.True(Moves.Enabled(run, 2));
            Assert.Equal("Card4Red_", L.cardsLevel[2].GetComponent<UISprite>().spriteName);
            // D started the run over, so 7 paid 100 and 4 paid 150: 250 + 250 = 500.
            Assert.Equal("500", run.Text("ScoreLabel"));

            // The card on the fay pays the bonus and ends the level.
            run.Play("D 3 1 D 2");
            // 3 and 1 pay 100 and 150, and after the next D, 2 pays 100: 500 + 350 = 850.
            Assert.Equal("850", run.Text("ScoreLabel"));
            run.Play("0");
            Assert.Equal("1850", run.Text("ScoreLabel"));
            // The jump from 850 to 1850 includes that bonus, and countPrizeCard falls to 0.
            Assert.Equal(0, L.countPrizeCard);
        }
    }

    [Fact]
    public void ThePackTurnsItsNextCardOntoThePileAndTheRunStartsAgainAndTheRanksWrap()
    {
        using (GameRun run = new GameRun())
        {
            Moves.Open(run, 2);
            Level L = run.Level;
            GameObject first = L.currentPackCardObj;
            // A click and one Frame start the turn animation, whose rotationCard is active until
            // the wait ends.
            Engine.Click(first);
            Engine.Frame();
            Assert.True(L.rotationCard.activeSelf);
            run.Do("wait 1");
            Assert.False(L.rotationCard.activeSelf);
            Assert.Same(first, L.currentCardObj);
            // The turned card is the king, shown face up.
            Assert.Equal("CardKingRed_", first.GetComponent<UISprite>().spriteName);
            Assert.Equal((Vector3)L.positionRightCards, first.transform.localPosition);
            Assert.Equal("9", run.Text("PackCardsLabel"));
            Assert.Same(L.cardsLevel[16], L.currentPackCardObj);

            // An ace on the king, a two on the ace, then the pack: the next card scores 100 again.
            run.Play("12 3");
            // 100 + 150 = 250.
            Assert.Equal("250", run.Text("ScoreLabel"));
            run.Play("D 4");
            // After D the run starts over, so card 4 adds 100: 350.
            Assert.Equal("350", run.Text("ScoreLabel"));
        }
    }

    [Fact]
    public void ABonusJokerGoesUnderThePileAndAnyCardMayFollowIt()
    {
        using (GameRun run = new GameRun())
        {
            Moves.Open(run, 6);
            Level L = run.Level;
            GameObject joker = L.bonusCardsLevel[0];
            // Engine.Click reports whether the object took the click.
            Assert.True(Engine.Click(joker));
            run.Do("wait 1");
            Assert.Equal((Vector3)L.positionRightCards, joker.transform.localPosition);
            // Depth -1 draws the used joker below the cards played onto it later.
            Assert.Equal(-1, joker.GetComponent<UISprite>().depth);
            Assert.Equal("CardJoker_", L.currentCardObj.GetComponent<UISprite>().spriteName);
            Assert.Equal("1", run.Text("BonusCardsLabel"));
            // The next bonus card becomes the clickable one.
            Assert.Same(L.bonusCardsLevel[1], L.currentBonusCardObj);

            // A 4 on the king: only the joker lets it go.
            run.Play("5");
            // On the joker, card 5 is accepted and starts a run at 100.
            Assert.Equal(5, L.currentCard);
            Assert.Equal("100", run.Text("ScoreLabel"));
            Engine.Click(L.currentBonusCardObj);
            run.Do("wait 1");
            Assert.Equal("0", run.Text("BonusCardsLabel"));
            // With no bonus cards left, the counter fades to alpha 0.
            Assert.Equal(0f, GameObject.Find("BonusCardsCounter").GetComponent<UISprite>().alpha);
        }
    }

    [Fact]
    public void UndoTakesTheLastMoveBackForItsGoldAndWithoutTheGoldOpensTheShop()
    {
        using (GameRun run = new GameRun())
        {
            run.StartLevel1();
            Level L = run.Level;
            run.Play("5 6 D");
            int gold = Screens.ServerGold(run);
            // The first undo puts the pack card back face down on top of the pack, with the count
            // at 6 again.
            run.Do("click UndoButton");
            Assert.Equal(6, L.currentCard);
            Assert.Same(L.cardsLevel[9], L.currentPackCardObj);
            Assert.Equal("CardBack", L.cardsLevel[9].GetComponent<UISprite>().spriteName);
            Assert.Equal("6", run.Text("PackCardsLabel"));
            // The second undo returns card 6 to row three at its cell, x 6 * 29 + 135 = 309 and y
            // 3 * -42 + 545 = 419, open again.
            run.Do("click UndoButton");
            Assert.Equal(5, L.currentCard);
            Assert.Equal(RowCard.Third, Moves.Item(run, 6).row);
            Assert.Equal(new Vector3(6 * 29 + 135, 3 * -42 + 545, 0), L.cardsLevel[6].transform.localPosition);
            Assert.True(Moves.Enabled(run, 6));
            // The score goes back to 100, the run as it was before card 6.
            Assert.Equal("100", run.Text("ScoreLabel"));
            // The two undos cost 4 gold in all, taken on the server and shown on MoneyLabel.
            Assert.Equal(gold - 4, Screens.ServerGold(run));
            Assert.Equal((gold - 4).ToString(), run.Text("MoneyLabel"));
            // The run goes on from where it was.
            run.Play("6");
            // Replaying 6 pays 150 again, so the run's step came back too.
            Assert.Equal("250", run.Text("ScoreLabel"));

            // Gold is set both on the server and in SM; with 1 gold the undo opens the shop and
            // the pile stays at 6.
            run.server.GetPlayer(run.SM.UserId).Gold = 1;
            run.SM.gold = 1;
            run.Do("click UndoButton");
            Assert.True(run.Active("ShopGoldWindow(Clone)"));
            Assert.Equal(6, L.currentCard);
        }
    }

    // Everything a player sees of the level, and the level's own counts.
    static string Snapshot(GameRun run)
    {
        Level L = run.Level;
        // The level's counters and the three labels come first, so any count that undo fails to
        // restore changes the string.
        string s = string.Join(" ", L.currentCard, L.currentPackCard, L.countPackCard, L.currentBonusCard, L.countBonusCard, L.Score, L.Steps,
            L.maxCombo, L.countPrizeCard, L.deferred, L.currentLiana, L.currentBranch, L.currentChain, run.Text("ScoreLabel"), run.Text("PackCardsLabel"), run.Text("BonusCardsLabel"));
        // Then, for every field and bonus card: parent, position, sprite, depth, the button and
        // collider flags, and the names of its active child sprites, such as lock overlays.
        foreach (GameObject c in L.cardsLevel.Concat(L.bonusCardsLevel))
            s += "\n" + c.name + " " + c.transform.parent.name + c.transform.localPosition + c.GetComponent<UISprite>().spriteName + c.GetComponent<UISprite>().depth
                + c.GetComponent<UIButton>().enabled + c.GetComponent<Collider>().enabled + string.Join(",", c.GetComponentsInChildren<UISprite>(false).Where(w => w.gameObject != c).Select(w => w.name));
        // Last come the state, row and column of every card record, so data changes are caught
        // even when nothing on screen moves.
        return s + string.Join(",", L.level.cards.Select(c => c.state + " " + c.row + c.column));
    }

    // Moves (a card, D the pack, J the bonus joker, B the set-aside slot, G any legal card or the
    // pack), then one undo each: each gives back the level as it was before its move.
    static void TakeBackEach(GameRun run, string moves)
    {
        Level L = run.Level;
        System.Collections.Generic.List<string> before = new System.Collections.Generic.List<string>();
        foreach (string m in moves.Split(' '))
        {
            // The snapshot is taken before the move, so before[k] is the level that the k-th undo
            // must give back.
            before.Add(Snapshot(run));
            // For G, the first legal field card is played, or the pack is turned when Legal
            // returns -1.
            int g = m == "G" ? Moves.Legal(L) : 0;
            if (m == "J") Engine.Click(L.currentBonusCardObj);
            else if (m == "B") run.Do("click MagicBackupCard");
            else run.Play(m != "G" ? m : g < 0 ? "D" : g.ToString());
            // The wait lets each move's animation end, so snapshots see settled positions.
            run.Do("wait 1");
        }
        // Undos run newest first, one per move; five moves need five undos, each checked against
        // the snapshot taken before its move.
        for (int k = before.Count - 1; k >= 0; k--)
        {
            run.Do("click UndoButton");
            Assert.Equal(before[k], Snapshot(run));
        }
    }

    [Fact]
    public void UndoGivesBackBandagesJokersTheSetAsideCardLianasAndChains()
    {
        // These are the levels whose bandages, bonus joker, set-aside slot, liana and chain the
        // sequences below reach.
        foreach (int n in new[] { 12, 6, 7, 10, 13 })
        {
            // 1000 gold pays for every undo and booster in the sequences.
            using (GameRun run = new GameRun(s => s.Gold = 1000))
            {
                Moves.Open(run, n);
                // These opening moves come before TakeBackEach, so they are never taken back.
                if (n == 12) run.Play("5");
                if (n == 6) Engine.Click(run.Level.currentBonusCardObj);
                run.Do("wait 1");
                while (run.Level.tutorial.isTutorialActive) run.Do("click TutorialContainer");
                if (n == 12) TakeBackEach(run, "8 7 4 3 2 7 11 D");
                if (n == 6) TakeBackEach(run, "3 4 J 1 10 D 7");
                if (n == 7)
                {
                    // The backup magic card opens the slot that the B moves use.
                    run.Do("click BackupMagicCard");
                    TakeBackEach(run, "8 6 B 11 B D 12 B");
                }
                if (n == 10)
                {
                    // The joker booster adds the bonus joker that J plays.
                    run.Do("click JokerBooster");
                    TakeBackEach(run, "J 9 G G D G");
                }
                if (n == 13) TakeBackEach(run, "G G D G G");
            }
        }
    }

    [Fact]
    public void TheTutorialLevelsShowTheirHintsInTurnEachClosedByItsCardOrItsPopupAndSaveTheStep()
    {
        // Each hint's target; * marks one closed by a tap on it, the others close by the popup.
        string[][] levels =
        {
            new[] { "1", "Card5Red", "Card10Black*", "Card9Black*" },
            new[] { "2", "CardKingRed*", "CardAceRed*" },
            new[] { "6", "CardJoker*", "JokerBooster", "CardsBooster" },
            new[] { "7", "BackupMagicCard", "NextMagicCard", "TurnMagicCard" },
            new[] { "8", "Card8Black" },
            new[] { "12", "Card8Black*", "BandageBooster", "FreeMagicCard" },
        };
        foreach (string[] hints in levels)
        {
            using (GameRun run = new GameRun())
            {
                // The first entry is the level number and the rest are its hints in order.
                int n = int.Parse(hints[0]);
                Moves.Open(run, n);
                Transform container = run.Level.tutorial.container.transform;
                foreach (string hint in hints.Skip(1))
                {
                    string target = hint.TrimEnd('*');
                    // The current hint's target is the container's last child.
                    Assert.Equal(target, container.GetChild(container.childCount - 1).name);
                    // tutorialLevel stays -1 while hints remain and becomes n only after the last
                    // one closes.
                    Assert.Equal(-1, run.SM.tutorialLevel);
                    if (hint.EndsWith("*"))
                    {
                        // The popup leaves it open.
                        run.Do("click TutorialContainer");
                        Assert.Equal(target, container.GetChild(container.childCount - 1).name);
                        // The target is clicked by its path inside the container.
                        run.Do("click TutorialContainer/" + target);
                    }
                    else
                    {
                        run.Do("click TutorialContainer");
                    }
                }
                Assert.False(run.Active("TutorialContainer"));
                Assert.Equal(n, run.SM.tutorialLevel);
                // The step is saved in ZPlayerPrefs as well as in SM.
                Assert.Equal(n, ZPlayerPrefs.GetInt("tutorialLevel"));
            }
        }
    }

    [Fact]
    public void TheHeaderCountsDownTheLifeAndTheOfferAndTheStarsLightWithTheScoreAndGrowUnderTheFinger()
    {
        // The Type 2 offer runs for 3600 seconds, so the beginner timer starts at an hour.
        using (GameRun run = new GameRun(s => s.Offers.Add(new GameServer.Offer { Code = "102", Type = 2, Koef = 0.5f, Seconds = 3600 })))
        {
            // Spending one life leaves 4, bottle_4 on the header, and starts the life countdown.
            run.SM.LifeData(-1);
            Screens.Locations(run);
            Screens.CloseBonus(run);
            // The offer's window opens on the locations screen and is closed before the map.
            run.Do("click ActionWindowBeginer(Clone)/CloseButton");
            run.Do("click Location1");
            run.Do("click 1");
            run.Do("click PlayLevelButton");
            Assert.Equal("bottle_4", run.SpriteOf("Bottle"));
            Assert.Equal(run.SM.gold.ToString(), run.Text("MoneyLabel"));
            string life = run.Text("LifeLabel");
            string offer = run.Text("TimerBeginner");
            // An hour or just under, allowing for the seconds spent in setup.
            Assert.Matches("^(0:59:5.|1:00:00)$", offer);
            run.Do("wait 2");
            // Two waited seconds change both countdowns.
            Assert.NotEqual(life, run.Text("LifeLabel"));
            Assert.NotEqual(offer, run.Text("TimerBeginner"));

            Transform star = GameObject.Find("OneStar").transform;
            run.Do("hover OneStarArea");
            // Hovering the star's area scales the star to 1.2, and moving off restores 1.
            Assert.Equal(new Vector3(1.2f, 1.2f, 1f), star.localScale);
            run.Do("hover OneStarArea off");
            Assert.Equal(Vector3.one, star.localScale);

            // 1850 points: past 1700 and 1800, short of 2000.
            run.Do("click TutorialContainer");
            // The same play as the scoring test, ending at 1850.
            run.Play("5 6 D 7 4 D 3 1 D 2 0");
            foreach (string lit in new[] { "OneStar", "TwoStar", "TwoStar2" })
                Assert.Equal("star_4_normal", run.SpriteOf(lit));
            Assert.Equal("star_4_disabled", run.SpriteOf("ThreeStar"));
            // The bar reads 0.472 plus 0.528 times 50 / 200, where 50 is 1850 - 1800 and 200 is
            // 2000 - 1800, compared to three decimals.
            Assert.Equal(0.472f + 0.528f * 50 / 200, GameObject.Find("ProgressBar").GetComponent<UISlider>().value, 3);
        }
    }
}
