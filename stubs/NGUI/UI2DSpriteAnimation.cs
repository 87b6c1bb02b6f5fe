// Stand-in for NGUI (Tasharen): UI2DSpriteAnimation, which shows its frames one after another on the object's UI2DSprite, once.
using System;
using UnityEngine;

public class UI2DSpriteAnimation : MonoBehaviour
{
    public int framerate = 20;
    public bool ignoreTimeScale = true;
    public Sprite[] frames;

    [NonSerialized] int mIndex = 0;
    [NonSerialized] float mTime = 0f;
    [NonSerialized] bool mPlaying = false;

    public bool isPlaying
    {
        get { return mPlaying; }
    }

    // It plays when it first appears.
    void Start()
    {
        Play();
    }

    void Update()
    {
        if (!mPlaying) return;
        mTime += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        float frameTime = 1f / framerate;
        while (mPlaying && mTime >= frameTime)
        {
            mTime -= frameTime;
            if (mIndex + 1 < frames.Length)
            {
                mIndex++;
                Show();
            }
            else
            {
                // The last frame stays.
                mPlaying = false;
            }
        }
    }

    // Plays on from the frame it is at; with no frames or no frame rate there is nothing to play.
    public void Play()
    {
        mPlaying = frames != null && frames.Length > 0 && framerate > 0;
        if (mPlaying) Show();
    }

    // Back to the first frame.
    public void ResetToBeginning()
    {
        mIndex = 0;
        mTime = 0f;
        if (frames != null && frames.Length > 0) Show();
    }

    void Show()
    {
        UI2DSprite sprite = GetComponent<UI2DSprite>();
        if (sprite != null) sprite.sprite2D = frames[mIndex];
    }
}
