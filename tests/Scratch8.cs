using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class Scratch8
{
    readonly ITestOutputHelper o;
    public Scratch8(ITestOutputHelper o) { this.o = o; }

    public static void Open(GameRun run, int n)
    {
        for (int i = 0; i < n - 1; i++) run.SM.stars[i] = Math.Max(run.SM.stars[i], 1);
        Screens.Locations(run);
        Screens.CloseBonus(run);
        run.Do("click Location1");
        run.Do("click " + n);
        run.Do("click PlayLevelButton");
        Engine.Run(2f);
    }
    void St(GameRun run, string tag)
    {
        Level L = run.Level;
        o.WriteLine(tag + ": score " + run.Text("ScoreLabel") + " cur " + L.currentCard + " val " + L.level.cards[L.currentCard].value + " pack " + L.currentPackCard + " cnt " + run.Text("PackCardsLabel") + " bonus " + L.currentBonusCard + "/" + run.Text("BonusCardsLabel") + " prizes " + L.countPrizeCard + " tut " + run.Active("TutorialContainer") + " wins " + string.Join(",", Engine.Roots.SelectMany(r => r.GetComponentsInChildren<Transform>(false)).Where(t => t.name.EndsWith("(Clone)") && t.parent != null && t.parent.name == "UI Root").Select(t => t.name)));
        o.WriteLine("   enabled: " + string.Join(" ", Enumerable.Range(0, L.cardsLevel.Length).Where(i => L.cardsLevel[i].GetComponent<UIButton>().enabled).Select(i => i + ":" + L.cardsLevel[i].GetComponent<UISprite>().spriteName)));
    }

    [Fact]
    public void L6()
    {
        using (GameRun run = new GameRun())
        {
            Open(run, 6);
            St(run, "start");
            run.Do("click " + run.Level.bonusCardsLevel[0].name);
            Engine.Run(1f);
            St(run, "after bonus");
            run.Do("click TutorialContainer"); Engine.Run(1f);
            St(run, "hint2 closed");
            run.Do("click TutorialContainer"); Engine.Run(1f);
            St(run, "hint3 closed");
            o.WriteLine("tutorialLevel " + run.SM.tutorialLevel);
            run.Play("6");
            St(run, "played 6 on joker");
            run.Do("click JokerBooster"); Engine.Run(1f);
            St(run, "joker bought");
            o.WriteLine("gold " + run.server.GetGold(run.SM.UserId));
        }
    }
}
