// Stand-in for NGUI (Tasharen): UIPlaySound, which plays a clip at NGUI's sound volume; here it counts its plays (no sound).
using System;
using UnityEngine;

public class UIPlaySound : MonoBehaviour
{
    public AudioClip audioClip;

    // Not NGUI: how many times the clip would have been heard.
    [NonSerialized] public int playCount = 0;

    // Heard when there is a clip and NGUI's sound volume is not zero.
    public void Play()
    {
        if (audioClip != null && NGUITools.soundVolume > 0f) playCount++;
    }
}
