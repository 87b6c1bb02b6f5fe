/*
 * Runs a rate-the-game prompt that logs whether the player rated or dismissed it, closes itself,
 * then shows the winner window. Pressing Escape counts as dismissing; the store button opens the
 * Google store link and then counts as rating.
 */
using UnityEngine;
using UnityEngine.UI;

public class RateUs : MonoBehaviour
{

    public GameObject wndWinner;

    [HideInInspector]
    public bool exit_flag = true;

    private DevtodevSolitaire analytics;

    private void Start()
    {
        // Exit reports through this reference, so Start must have run first.
        analytics = GameObject.Find("[devtodev_initialize]").GetComponent<DevtodevSolitaire>();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (gameObject != null)
            {
                Exit(true);
            }
        }
    }

    public void Exit(bool dismissed = false)
    {
        if (dismissed)
            analytics.RateAlert("close");
        else
            analytics.RateAlert("rate");

        gameObject.GetComponent<WindowAnimation>().CloseWindow(false);

        // Each exit, rated or dismissed, continues to wndWinner.
        GameManager.Instance.AddWindow(wndWinner, false);
    }

    public void GoToGoogleStore()
    {
        string googleUrl = GameObject.Find("GameManager").GetComponent<GameManager>().googleUrl;
        string appStoreUrl = GameObject.Find("GameManager").GetComponent<GameManager>().appStoreUrl;

        Application.OpenURL(googleUrl);

        Exit(false);
    }

}
