using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

// The end of a level and leaving it, with the end conditions.
public class LevelEndTests
{
    // Level 12 up to its last prize, its hints closed on the way.
    static void Level12ToTheLastPrize(GameRun run)
    {
        Moves.Open(run, 12);
        run.Play("5");
        run.Do("click TutorialContainer");
        run.Do("click TutorialContainer");
        // Ends with the score at 2350, as the next test checks, and card 0 holding the last prize.
        run.Play("8 7 4 3 2 7 11 D D 6 D 1");
    }

    [Fact]
    public void TheLastPrizeWinsWithThreeHundredForEachCardLeftAndTheResultWindowsLeadToTheMap()
    {
        using (GameRun run = new GameRun())
        {
            Level12ToTheLastPrize(run);
            Assert.Equal("2350", run.Text("ScoreLabel"));
            // Card 0 takes the last prize, which ends the level: 2350 + 1500 + 2 × 300 = 4450.
            run.Play("0");
            // The second prize pays 1500; cards 9 and 10 are left.
            Assert.Equal("4450", run.Text("ScoreLabel"));
            Assert.True(run.Active("EndLevelWindow(Clone)"));
            run.Do("click OkButton");
            Assert.True(run.Active("WinnerWindow(Clone)"));
            // Stars are kept by zero-based level, so index 11 is level 12.
            Assert.Equal(2, run.SM.stars[11]);
            run.Do("click OkButton");
            Assert.True(run.Active("MapWindow"));
            Assert.False(run.Active("LevelWindow"));
        }
    }

    [Fact]
    public void WithNoMoveAndAnEmptyPackTheContinueWindowOffersCardsThatPlayOn()
    {
        using (GameRun run = new GameRun())
        {
            run.StartLevel1();
            // Six draws empty the pack of level 1 with no table move left, which brings up the
            // continue window with Pack1 only.
            run.Play("D D D D D D");
            Assert.True(run.Active("ContinueLevelWindow(Clone)"));
            Assert.True(run.Active("Pack1"));
            Assert.False(run.Active("Pack2"));
            Assert.Equal("12", run.Text("Pack1/Price"));
            // The offer itself costs no life; closing it does, as the next test shows (5 to 4).
            Assert.Equal(5, run.SM.life);
            // Gold is read from the server before buying, so the debit of exactly 12 can be
            // checked.
            int gold = Screens.ServerGold(run);
            run.Do("click Pack1");
            Assert.False(run.Active("ContinueLevelWindow(Clone)"));
            Assert.Equal(gold - 12, Screens.ServerGold(run));
            // Pack1 puts 5 cards in the pack, the top one showing CardBack until it is drawn.
            Assert.Equal("5", run.Text("PackCardsLabel"));
            Assert.Equal("CardBack", run.Level.currentPackCardObj.GetComponent<UISprite>().spriteName);
            run.Play("D");
            Assert.Equal(15, run.Level.currentCard);
        }
    }

    [Fact]
    public void ClosingTheContinueWindowWithoutBuyingLosesTheLevel()
    {
        using (GameRun run = new GameRun())
        {
            run.StartLevel1();
            run.Play("D D D D D D");
            run.Do("click ContinueLevelWindow(Clone)/CloseButton");
            run.Do("wait 2");
            Assert.True(run.Active("LoseLevelWindow(Clone)"));
            Assert.Equal(4, run.SM.life);
        }
    }

    [Fact]
    public void ClosingTheExitWindowDuringAHintGivesTheHintBackAndPlayGoesOn()
    {
        using (GameRun run = new GameRun())
        {
            run.StartLevel1();
            run.Do("click ExitButton");
            // While the exit window is open the hint's card is not active.
            Assert.False(run.Active("Card10Black"));
            run.Do("click ExitWindow(Clone)/CloseButton");
            Assert.False(run.Level.exitLevel);
            // The hint's card takes the click again and scores 100; a second later the hint
            // container is back.
            Assert.Equal("clicked Card10Black", run.Do("click Card10Black"));
            Assert.Equal("100", run.Text("ScoreLabel"));
            run.Do("wait 1");
            Assert.True(run.Active("TutorialContainer"));
        }
    }

    [Fact]
    public void AllThePrizesWithoutTheComboLoseALifeAndTheLoseWindowTellsTheTargetAndLeadsToTheMap()
    {
        using (GameRun run = new GameRun())
        {
            Moves.Open(run, 4);
            // A run of at most 3 cards; the level asks for 4.
            run.Play("6 7 11 D D 9 D 8 D 3 4 1 D 5 13 2 D D 10 D D 12 0");
            run.Do("wait 2");
            Assert.False(run.Active("EndLevelWindow(Clone)"));
            Assert.True(run.Active("LoseLevelWindow(Clone)"));
            Assert.Equal("Level4", run.Text("TitleLoseLevel"));
            Assert.Equal("Target2", run.Text("InfoLoseDescription"));
            Assert.Equal(4, run.SM.life);
            // Level 4 is index 3; a lost level keeps 0 stars, and AgainButton leads to the map
            // rather than back into the level.
            Assert.Equal(0, run.SM.stars[3]);
            run.Do("click AgainButton");
            Assert.True(run.Active("MapWindow"));
        }
    }

    [Fact]
    public void EscapeOrTheExitButtonOpensTheExitWindowWhichShutsOrConfirmedLosesTheLevel()
    {
        using (GameRun run = new GameRun())
        {
            run.Do("click PlayButton");
            // Escape first closes a hint that its popup closes, then waits on those its card closes.
            run.Do("key escape");
            Assert.Equal("TutorialText1_1_mobile", run.Text("TutorialText"));
            run.Do("key escape");
            Assert.True(run.Active("TutorialContainer"));
            Assert.False(run.Active("ExitWindow(Clone)"));
            run.Play("5 6");

            run.Do("key escape");
            Assert.True(run.Active("ExitWindow(Clone)"));
            run.Do("click ExitWindow(Clone)/CloseButton");
            Assert.False(run.Active("ExitWindow(Clone)"));
            run.Play("D 7");
            Assert.Equal("350", run.Text("ScoreLabel"));

            Screens.Lose(run);
            Assert.True(run.Active("LoseLevelWindow(Clone)"));
            Assert.Equal(4, run.SM.life);
        }
    }

    [Fact]
    public void TheLastPrizeWinsOnlyWithTheBlueCardTakenAndAJokerLeftPaysTwoThousand()
    {
        using (GameRun run = new GameRun())
        {
            // Levels[11] is level 12; the change is made before the level is opened, and card 9 is
            // one of the two left at the end.
            run.Level.Levels[11].cards[9].card = NameCard.CardJoker;
            Level12ToTheLastPrize(run);
            run.Play("0");
            // The joker left pays 2000 in place of 300, and card 10 still pays 300.
            Assert.Equal((2350 + 1500 + 2000 + 300).ToString(), run.Text("ScoreLabel"));
            Assert.True(run.Active("EndLevelWindow(Clone)"));
        }
        using (GameRun run = new GameRun())
        {
            // A blue card left on the table keeps the last prize from winning, so the lose window
            // opens instead.
            run.Level.Levels[11].cards[9].type = TypeCard.Blue;
            Level12ToTheLastPrize(run);
            run.Play("0");
            run.Do("wait 2");
            Assert.False(run.Active("EndLevelWindow(Clone)"));
            Assert.True(run.Active("LoseLevelWindow(Clone)"));
        }
    }

    [Fact]
    public void ACardSetAsideHoldsTheEndTillItIsBackAndOneLeftInALostLevelHoldsNothingAfter()
    {
        using (GameRun run = new GameRun())
        {
            // Level 7 asking for a run of 50: its prizes all taken while a card is set aside.
            run.Level.Levels[6].combo = 50;
            Moves.Open(run, 7);
            for (int i = 0; i < 3; i++) run.Do("click TutorialContainer");
            run.Do("click BackupMagicCard");
            run.Play("8 6");
            run.Do("click MagicBackupCard");
            run.Play("11 D 12 7 3 9 15 5 4 14 13 D 2 10 D D 1 0");
            run.Do("wait 2");
            // All prizes are taken, yet with a card set aside neither end window opens; only after
            // the later click on MagicBackupCard is the level lost on its run of 50.
            Assert.Equal(0, run.Level.countPrizeCard);
            Assert.False(run.Active("EndLevelWindow(Clone)"));
            Assert.False(run.Active("LoseLevelWindow(Clone)"));
            run.Do("click MagicBackupCard");
            run.Do("wait 2");
            Assert.True(run.Active("LoseLevelWindow(Clone)"));
        }
        using (GameRun run = new GameRun())
        {
            Moves.Open(run, 7);
            for (int i = 0; i < 3; i++) run.Do("click TutorialContainer");
            run.Do("click BackupMagicCard");
            run.Do("click MagicBackupCard");
            Screens.Lose(run);
            run.Do("click AgainButton");
            run.Do("click 7");
            run.Do("click PlayLevelButton");
            for (int i = 0; i < 3; i++) run.Do("click TutorialContainer");
            while (run.Level.currentPackCard != -1) run.Play("D");
            for (int m = Moves.Legal(run.Level); m != -1; m = Moves.Legal(run.Level)) run.Play(m.ToString());
            Assert.True(run.Active("ContinueLevelWindow(Clone)"));
        }
    }

    [Fact]
    public void TheContinueWindowOffersThePackOfItsTurnAndEachPackAddsItsCardsAndJokers()
    {
        using (GameRun run = new GameRun(s => s.Gold = 500))
        {
            Level12ToTheLastPrize(run);
            Level L = run.Level;
            // Cards, jokers and gold of packs 1 to 5; the sixth time pack 5 again.
            int[,] packs = { { 5, 0, 12 }, { 5, 1, 12 }, { 10, 1, 19 }, { 10, 2, 29 }, { 10, 2, 39 }, { 10, 2, 39 } };
            // All six buys cost 12 + 12 + 19 + 29 + 39 + 39 = 150 gold, within the 500 the server
            // starts with.
            for (int k = 0; k < 6; k++)
            {
                int pack = L.countPackCard, jokers = L.countBonusCard, gold = Screens.ServerGold(run);
                // ExitLevel(-1) brings up the continue window without playing to a dead end, and
                // one frame is run before the windows are checked.
                L.ExitLevel(-1);
                Engine.Frame();
                // From the sixth time on, Math.Min keeps the shown pack at Pack5.
                string shown = "Pack" + System.Math.Min(k + 1, 5);
                // Exactly one of Pack1 to Pack5 is active: the one for this turn.
                Assert.Equal(new[] { shown }, Enumerable.Range(1, 5).Where(p => run.Active("Pack" + p)).Select(p => "Pack" + p));
                run.Do("click " + shown);
                Assert.Equal(pack + packs[k, 0], L.countPackCard);
                Assert.Equal(jokers + packs[k, 1], L.countBonusCard);
                Assert.Equal(gold - packs[k, 2], Screens.ServerGold(run));
            }
            // Pack 5 takes the obstacles off too.
            Assert.Equal(StateCard.Normal, Moves.Item(run, 10).state);
        }
    }
}
