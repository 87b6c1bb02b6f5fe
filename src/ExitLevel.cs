using UnityEngine;

/// <summary>
///     On the continue window: the five booster-pack offers, of which Level shows one, and its
///     close button.
/// </summary>
public class ExitLevel : MonoBehaviour
{
    public GameObject[] packs;

    // Closing the window without buying a pack leaves the level as lost.
    public void ExitWindow()
    {
        GetComponent<WindowAnimation>().CloseWindow(false);
        GameObject.Find("LevelWindow").GetComponent<Level>().ExitLevel(0);
    }
}
