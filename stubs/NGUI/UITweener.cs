// Stand-in for NGUI (Tasharen): UITweener, the base of the tweens; it moves a value from its start to its end over its duration.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut,
    }

    public Method method = Method.Linear;
    public float delay = 0f;
    public float duration = 1f;
    // Unscaled time keeps the tween moving while the game's time is stopped.
    public bool ignoreTimeScale = true;
    // Lets a script pick some of an object's tweens and leave the others.
    public int tweenGroup = 0;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    // Where the tween stands, 0 at its start and 1 at its end, and the way it is going.
    [NonSerialized] float mFactor = 0f;
    [NonSerialized] bool mForward = true;
    // The delay is waited once after a restart.
    [NonSerialized] bool mStarted = false;
    [NonSerialized] float mDelayLeft = 0f;

    void Update()
    {
        float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

        if (!mStarted)
        {
            mStarted = true;
            mDelayLeft = delay;
        }
        if (mDelayLeft > 0f)
        {
            mDelayLeft -= delta;
            if (mDelayLeft > 0f) return;
            delta = -mDelayLeft;
            mDelayLeft = 0f;
        }

        float step = duration > 0f ? delta / duration : 1f;
        mFactor += mForward ? step : -step;

        if (mForward ? mFactor >= 1f : mFactor <= 0f)
        {
            mFactor = mForward ? 1f : 0f;
            Sample(mFactor, true);
            // Off before the callbacks, so that one of them may start the tween again.
            enabled = false;
            EventDelegate.Execute(onFinished);
        }
        else
        {
            Sample(mFactor, false);
        }
    }

    // Puts the value at the given point of the tween (0 start, 1 end), through the easing method.
    public void Sample(float factor, bool isFinished)
    {
        factor = Mathf.Clamp01(factor);
        float eased;
        switch (method)
        {
            case Method.EaseIn:
                eased = 1f - (float)Math.Cos(factor * Math.PI * 0.5);
                break;
            case Method.EaseOut:
                eased = (float)Math.Sin(factor * Math.PI * 0.5);
                break;
            case Method.EaseInOut:
                eased = (1f - (float)Math.Cos(factor * Math.PI)) * 0.5f;
                break;
            default:
                eased = factor;
                break;
        }
        OnUpdate(eased, isFinished);
    }

    // Plays on from where the tween stands, towards its end or back towards its start.
    public void Play(bool forward)
    {
        mForward = forward;
        enabled = true;
    }

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    // Back to where the current direction starts, with the delay to wait again; it does not play.
    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mForward ? 0f : 1f;
        Sample(mFactor, false);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    // The object's tween of type T (added if it has none), set to play forward from its start
    // over the given duration.
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        comp.mStarted = false;
        comp.mFactor = 0f;
        comp.mForward = true;
        comp.duration = duration;
        comp.enabled = true;
        return comp;
    }

    // Called by each Begin once from and to are set: a tween with no duration takes its end value
    // at once and stops without running onFinished.
    protected void EndIfInstant()
    {
        if (duration > 0f) return;
        Sample(1f, true);
        enabled = false;
    }
}
