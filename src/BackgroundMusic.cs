using UnityEngine;

/// <summary>
///     On "BackgroundMusic": plays the clip of the screen ("menu", "music", "waterfall", "lake") on
///     its AudioSource.
/// </summary>
public class BackgroundMusic : MonoBehaviour
{
    public AudioClip[] clips;

    public void ChangeClip(string clipName)
    {
        AudioSource source = GetComponent<AudioSource>();
        if (source.clip != null && source.clip.name == clipName && source.isPlaying)
            return;
        foreach (AudioClip clip in clips)
        {
            if (clip.name == clipName)
            {
                source.clip = clip;
                source.Play();
            }
        }
    }
}
