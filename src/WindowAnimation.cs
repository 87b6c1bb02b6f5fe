using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     On every window: opens it, and closes it over its tween and destroys it. A window closed
///     with an action raises the event named after its object ("BuyLifeWindow(Clone)",
///     "ExitWindow(Clone)"...), before it goes, so that its own listeners still hear it.
/// </summary>
public class WindowAnimation : MonoBehaviour
{
    public enum Mark { None, Popup, Shop }

    // The popups GameManager added that are open now, the first first: is_popup and
    // is_second_popup follow them, so when the first closes the second counts as the first.
    static readonly List<WindowAnimation> popups = new List<WindowAnimation>();

    // What this window counts as in GameManager's flags.
    [HideInInspector]
    public Mark mark = Mark.None;

    // Seconds the window takes to grow in, and to shrink away.
    public float duration = 0.2f;

    bool closing;

    public void SetMark(Mark value)
    {
        mark = value;
        if (mark == Mark.Shop) GameManager.is_shop = true;
        else if (mark == Mark.Popup) popups.Add(this);
        SetPopupFlags();
    }

    public void OpenWindow()
    {
        gameObject.SetActive(true);
        transform.localScale = new Vector3(0.8f, 0.8f, 1f);
        TweenScale.Begin(gameObject, duration, new Vector3(1f, 1f, 1f));
    }

    // The window shrinks away over its tween, and only then goes: its listeners hear what
    // arrives meanwhile. A window already closing takes no second close.
    public void CloseWindow(bool action = false)
    {
        if (closing) return;
        closing = true;
        ClearMark();
        if (action)
            EventManager.TriggerEvent(gameObject.name);
        TweenScale tween = TweenScale.Begin(gameObject, duration, new Vector3(0.8f, 0.8f, 1f));
        EventDelegate.Add(tween.onFinished, delegate { gameObject.SetActive(false); Destroy(gameObject); }, true);
    }

    void OnDestroy()
    {
        ClearMark();
    }

    void ClearMark()
    {
        if (mark == Mark.Shop) GameManager.is_shop = false;
        popups.Remove(this);
        mark = Mark.None;
        SetPopupFlags();
    }

    static void SetPopupFlags()
    {
        GameManager.is_popup = popups.Count > 0;
        GameManager.is_second_popup = popups.Count > 1;
    }
}
