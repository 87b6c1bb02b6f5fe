/*
 * Xunit tests that drive the game through a GameRun, each inside a using block so the run is
 * disposed when the test ends. Each test issues scripted commands through run.Do, such as clicks
 * by object name, key presses and waits. It then checks which windows are active, label texts and
 * sprite names, and the values held on the client in run.SM and on the server in run.server.
 * Progress is written straight into run.SM.stars before Play is clicked, because where the Play
 * button leads depends on it. Analytics checks read the events recorded in
 * DevToDev.AnalyticsStandIn.Events.
 */
using System.Collections.Generic;
using StandIn;
using System.Linq;
using UnityEngine;
using Xunit;

// The start and the way from the menu into a level.
public class StartTests
{
    [Fact]
    public void StartLogsInAndShowsTheMenuWithTheMusicSettings()
    {
        using (GameRun run = new GameRun())
        {
            Assert.True(NetworkApi.Instance.IsLoggedIn);
            // Login must give a user id other than "0000"; the gold checks below look the player
            // up on the server by this id.
            Assert.NotEqual("0000", run.SM.UserId);
            Assert.Equal(100, run.server.GetGold(run.SM.UserId));
            // The client's gold equals the server's 100, so the starting balance reaches the menu.
            Assert.Equal(100, run.SM.gold);
            Assert.True(run.Active("StartGameWindow/PlayButton"));
            AudioSource music = GameObject.Find("UI Root Main Menu/BackgroundMusic").GetComponent<AudioSource>();
            Assert.Equal("menu", music.clip.name);
            Assert.Equal(1f, music.volume);
        }
    }

    [Fact]
    public void PlayTakesANewPlayerToLevelOneAndAReturningOneToTheLocations()
    {
        using (GameRun run = new GameRun())
        {
            run.Do("click PlayButton");
            Assert.True(run.Active("LevelWindow"));
            Assert.Equal(1, run.Level.CurrentLevel);
            Assert.False(run.Active("StartGameWindow"));

            run.Do("key escape");
            run.Do("click OkButton");
            // After Restart, with stars[0] still zero, Play does not open the locations; setting
            // stars[0] to 1 turns the same click into the returning player's path.
            run.Restart();
            Assert.False(run.Active("LocationsPanel"));
            run.SM.stars[0] = 1;
            run.Do("click PlayButton");
            Assert.True(run.Active("LocationsPanel"));
            Assert.False(run.Active("LevelWindow"));
        }
    }

    [Fact]
    public void LocationsShowProgressAndLeadToTheMapAndBack()
    {
        using (GameRun run = new GameRun())
        {
            run.SM.stars[0] = 2;
            run.Do("click PlayButton");
            // The label reads earned stars over three per level, so with stars[0] = 2 and, say, 60
            // levels it would read "2/180".
            Assert.Equal("2/" + run.SM.stars.Length * 3, run.Text("LocationsScoreLabel"));
            // The money label is read only after advancing the engine one second.
            Engine.Run(1f);
            Assert.Equal(run.server.GetGold(run.SM.UserId).ToString(), run.Text("LocationsMoneyLabel"));
            Assert.Equal("bottle_5", run.SpriteOf("LocationsBottle"));
            Assert.False(GameObject.Find("LocationsLifeButton").GetComponent<UIButton>().isEnabled);

            run.Do("click Location1");
            Assert.True(run.Active("MapWindow"));
            Assert.False(run.Active("LocationsPanel"));
            Assert.Equal(1, run.SM.location);

            run.Do("click BackButton");
            Assert.True(run.Active("LocationsPanel"));
            run.Do("click BackButton");
            Assert.True(run.Active("StartGameWindow"));
        }
    }

    [Fact]
    public void TheMapMarksTheNextLevelAndOpensTheChosenOne()
    {
        using (GameRun run = new GameRun())
        {
            run.SM.stars[0] = 3;
            run.Do("click PlayButton");
            run.Do("click Location1");
            // Level one's map holds 20 objects tagged Step.
            Assert.Equal(20, GameObject.FindGameObjectsWithTag("Step").Length);
            Assert.Equal("star_1_normal", run.SpriteOf("Star1_3"));
            // With level one done, level two's button is drawn as the next point and enabled,
            // level three stays disabled, and next_level is one-based.
            Assert.Equal("btn_point_next", run.SpriteOf("2"));
            Assert.True(GameObject.Find("2").GetComponent<UIButton>().isEnabled);
            Assert.False(GameObject.Find("3").GetComponent<UIButton>().isEnabled);
            Assert.Equal(2, run.SM.next_level);

            run.Do("click 2");
            // The start popup opens over the map, which stays active until PlayLevelButton
            // replaces it with the level.
            Assert.True(run.Active("StartLevelWindow(Clone)"));
            Assert.True(run.Active("MapWindow"));
            run.Do("click PlayLevelButton");
            Assert.True(run.Active("LevelWindow"));
            Assert.False(run.Active("MapWindow"));
            Assert.Equal(2, run.Level.CurrentLevel);
        }
    }

    [Fact]
    public void ALevelStartsDealtWithItsHeader()
    {
        using (GameRun run = new GameRun())
        {
            run.Do("click PlayButton");
            Level level = run.Level;
            LevelObject data = level.Levels[0];
            Assert.Equal(data.cards.Length, level.cardsLevel.Length);
            // Pack cards are those with no row and still face down; the label must show their
            // count.
            int pack = data.cards.Count(c => c.row == RowCard.None && c.status == StatusCard.CardBack);
            Assert.Equal(pack.ToString(), run.Text("PackCardsLabel"));
            Assert.Equal("0", run.Text("BonusCardsLabel"));
            Assert.Equal("Level1", run.Text("NumLevel"));
            Assert.Equal("0", run.Text("ScoreLabel"));
            Assert.Equal("100", run.Text("MoneyLabel"));
            Assert.Equal(0f, GameObject.Find("ProgressBar").GetComponent<UISlider>().value);
            // The dealt field: the open pile card face up, the top field cards open and clickable.
            Assert.Equal(data.cards[level.currentCard].card + "_", level.currentCardObj.GetComponent<UISprite>().spriteName);
            Assert.Equal((Vector3)level.positionRightCards, level.currentCardObj.transform.localPosition);
            Assert.True(level.cardsLevel[5].GetComponent<UIButton>().enabled);
        }
    }

    [Fact]
    public void WinningLevelOneSavesItsStarsAndLeadsBackToTheMap()
    {
        using (GameRun run = new GameRun())
        {
            // WinLevel1 plays level one to a two-star win with 1850 points, saved both in run.SM
            // and on the server.
            run.WinLevel1();
            Assert.True(run.Active("MapWindow"));
            Assert.False(run.Active("LevelWindow"));
            Assert.Equal(2, run.SM.stars[0]);
            Assert.Equal(1850, run.SM.points[0]);
            Assert.Equal(2, run.server.GetPlayer(run.SM.UserId).TotalStars);
            Assert.Equal(2, run.SM.next_level);
            Assert.Equal("btn_point_next", run.SpriteOf("2"));
            Assert.True(GameObject.Find("2").GetComponent<UIButton>().isEnabled);
            // Single fails unless exactly one progression end was reported.
            DevToDev.AnalyticsStandIn.RecordedEvent end = DevToDev.AnalyticsStandIn.Events.Single(e => e.Method == "EndProgressionEvent");
            Assert.Equal(true, end.Parameters["success"]);
            Assert.Contains(DevToDev.AnalyticsStandIn.Events, e => e.Method == "LevelUp");
        }
    }

    [Fact]
    public void AWonLevelsBoostersAndStarsAreNotReportedAgainForTheNextLevel()
    {
        using (GameRun run = new GameRun())
        {
            run.StartLevel1();
            run.Do("click CardsBooster");
            // Plays level one through to the win; the booster was used once before these moves.
            run.Play("5 6 D 7 4 D 3 1 D 2 0");
            run.Do("wait 2");
            run.Do("click OkButton");
            run.Do("click OkButton");
            run.Do("click 2");
            run.Do("click PlayLevelButton");
            Screens.Lose(run);
            // One end event per level: level one's win, then level two's loss.
            Dictionary<string, object>[] ends = DevToDev.AnalyticsStandIn.Events.Where(e => e.Method == "EndProgressionEvent").Select(e => e.Parameters).ToArray();
            Assert.Equal(2, ends.Length);
            Assert.Equal(1, ((Dictionary<string, int>)ends[0]["spent"])["5 additional cards"]);
            // Level two's report starts from zero spent boosters and zero earned stars; level
            // one's counts are not carried over.
            Assert.Equal(0, ((Dictionary<string, int>)ends[1]["spent"])["5 additional cards"]);
            Assert.Equal(0, ((Dictionary<string, int>)ends[1]["earned"])["Stars"]);
        }
    }
}
