using System.Collections;
using UnityEngine;

/// <summary>
///     On "MessageWindow": shows a short message over the level for a moment.
/// </summary>
public class MessageActivate : MonoBehaviour
{
    public enum Message { BlueCard, BlueCardCombo, Combo }

    public GameObject container;
    public UILabel text;
    public float duration = 1.5f;

    public void ShowMessage(Message message)
    {
        text.text = Localization.Get("Message" + message);
        container.SetActive(true);
        StopAllCoroutines();
        StartCoroutine(HideMessage());
    }

    IEnumerator HideMessage()
    {
        yield return new WaitForSeconds(duration);
        container.SetActive(false);
    }
}
