using UnityEngine;

/// <summary>
///     On every window: opens it, and closes and destroys it. A window closed with an action
///     raises the event named after its object ("BuyLifeWindow(Clone)", "ExitWindow(Clone)"...),
///     before it goes, so that its own listeners still hear it.
/// </summary>
public class WindowAnimation : MonoBehaviour
{
    public enum Mark { None, Popup, SecondPopup, Shop }

    // The GameManager flag that this window set when it was added.
    [HideInInspector]
    public Mark mark = Mark.None;

    // Seconds the window takes to grow in.
    public float duration = 0.2f;

    public void OpenWindow()
    {
        gameObject.SetActive(true);
        transform.localScale = new Vector3(0.8f, 0.8f, 1f);
        TweenScale.Begin(gameObject, duration, new Vector3(1f, 1f, 1f));
    }

    public void CloseWindow(bool action = false)
    {
        ClearMark();
        if (action)
            EventManager.TriggerEvent(gameObject.name);
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        ClearMark();
    }

    void ClearMark()
    {
        if (mark == Mark.Shop) GameManager.is_shop = false;
        else if (mark == Mark.SecondPopup) GameManager.is_second_popup = false;
        else if (mark == Mark.Popup) GameManager.is_popup = false;
        mark = Mark.None;
    }
}
