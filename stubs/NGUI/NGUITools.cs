// Stand-in for NGUI (Tasharen): NGUITools, NGUI's helpers (sound volume, activating objects).
using UnityEngine;

public static class NGUITools
{
    static float mSoundVolume = 1f;

    // The volume of NGUI's sounds, 0 for silence.
    public static float soundVolume
    {
        get { return mSoundVolume; }
        set { mSoundVolume = value; }
    }

    // Turning on activates the object and, when none of its children is active, its children in
    // the same way (old Unity activated a whole branch). Turning off deactivates the object.
    public static void SetActive(GameObject go, bool state)
    {
        if (go == null) return;
        if (state) Activate(go.transform);
        else go.SetActive(false);
    }

    static void Activate(Transform t)
    {
        t.gameObject.SetActive(true);
        for (int i = 0; i < t.childCount; i++)
            if (t.GetChild(i).gameObject.activeSelf) return;
        for (int i = 0; i < t.childCount; i++)
            Activate(t.GetChild(i));
    }
}
