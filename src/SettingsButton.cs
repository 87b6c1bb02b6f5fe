using UnityEngine;

/// <summary>
///     The settings button: opens and closes the panel with the sound and music buttons.
/// </summary>
public class SettingsButton : MonoBehaviour
{
    public GameObject settingsPanel;

    void OnClick()
    {
        settingsPanel.SetActive(!settingsPanel.activeSelf);
    }

    public void CloseSettingsPanel()
    {
        settingsPanel.SetActive(false);
    }
}
