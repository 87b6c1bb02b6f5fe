/*
 * Start-menu window. On enable it applies the saved sound and music volumes, switches the
 * background music to the menu clip and caches the Level component. StartGame then opens either
 * the level window or the locations window and hides itself.
 */
using UnityEngine;

public class StartGameWindow : MonoBehaviour
{
    public GameObject wndLocations;
    public GameObject wndLevel;
	private GameObject music;
    Level m_level;

    void OnEnable()
    {
		GameManager.Instance.source = "Start menu";
        NGUITools.soundVolume = SocialManager.Instance.soundOn;
        music = GameObject.Find("UI Root Main Menu/BackgroundMusic");
        music.GetComponent<AudioSource>().volume = SocialManager.Instance.musicOn;
        music.GetComponent<BackgroundMusic>().ChangeClip("menu");
        m_level = wndLevel.GetComponent<Level>();
    }


    public void Analytics()
    {
        
        DevtodevSolitaire analytics;
        analytics = GameObject.Find("[devtodev_initialize]").GetComponent<DevtodevSolitaire>();
        analytics.GameStarted();

    }


    public void StartGame()
    {
        // When stars[0] is zero, the player goes straight to level 1; otherwise the locations
        // window opens.
        if (SocialManager.Instance.stars[0] == 0)
        {
            m_level.CurrentLevel = 1;
            NGUITools.SetActive(wndLevel, true);
        }
        else
        {
            NGUITools.SetActive(wndLocations, true);
        }
        NGUITools.SetActive(this.gameObject, false);
    }
}
