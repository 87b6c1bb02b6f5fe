using UnityEngine;

/// <summary>
///     The sound or the music button: shows whether it is on and switches it, saving the setting
///     through SocialManager.
/// </summary>
public class AudioOnOff : MonoBehaviour
{
    // The music button; otherwise the sound button.
    public bool music;
    public string spriteOn = "btn_sound_on";
    public string spriteOff = "btn_sound_off";

    public void InitAudio()
    {
        float volume = music ? SocialManager.Instance.musicOn : SocialManager.Instance.soundOn;
        GetComponent<UIButton>().normalSprite = volume > 0 ? spriteOn : spriteOff;
        if (music)
        {
            GameObject bgMusic = GameObject.Find("BackgroundMusic");
            if (bgMusic) bgMusic.GetComponent<AudioSource>().volume = volume;
        }
        else
        {
            NGUITools.soundVolume = volume;
        }
    }

    void OnClick()
    {
        if (music)
            SocialManager.Instance.SaveMusicOn(SocialManager.Instance.musicOn > 0 ? 0f : 1f);
        else
            SocialManager.Instance.SaveSoundOn(SocialManager.Instance.soundOn > 0 ? 0f : 1f);
        InitAudio();
    }
}
