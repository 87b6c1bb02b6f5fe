// Stand-in for NGUI (Tasharen): EventDelegate, a callback kept in a list (a button's onClick, a tween's onFinished).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    // Runs once, then leaves the list it was run from.
    public bool oneShot = false;

    // Either a callback, or a script and the name of one of its methods (taking no argument).
    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    Callback mCallback;

    public EventDelegate() { }

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        mMethodName = methodName;
    }

    // A callback or method on a destroyed script is not run, as in Unity.
    bool isValid
    {
        get
        {
            if (mCallback != null)
            {
                UnityEngine.Object owner = mCallback.Target as UnityEngine.Object;
                return ReferenceEquals(owner, null) || owner;
            }
            return mTarget && !string.IsNullOrEmpty(mMethodName);
        }
    }

    // Runs the callback; false when there was nothing to run.
    public bool Execute()
    {
        if (!isValid) return false;
        if (mCallback != null)
        {
            mCallback();
            return true;
        }
        MethodInfo method = null;
        for (Type t = mTarget.GetType(); t != null && method == null; t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name == mMethodName && m.GetParameters().Length == 0)
                {
                    method = m;
                    break;
                }
            }
        }
        if (method == null)
        {
            Debug.LogError("EventDelegate: " + mTarget.GetType().Name + " has no method " + mMethodName + "()");
            return false;
        }
        try
        {
            method.Invoke(mTarget, null);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
        return true;
    }

    bool Matches(Callback call)
    {
        if (mCallback != null) return mCallback.Equals(call);
        return call != null && ReferenceEquals(call.Target, mTarget) && call.Method.Name == mMethodName;
    }

    public override string ToString()
    {
        if (mCallback != null) return (mCallback.Target != null ? mCallback.Target.GetType().Name + "/" : "") + mCallback.Method.Name;
        return (mTarget != null ? mTarget.GetType().Name + "/" : "") + mMethodName;
    }

    // Runs every delegate the list holds when the call begins; one-shot ones leave the list before
    // they run. Delegates added by the callbacks wait for the next call, and one removed by an
    // earlier callback is not run.
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null || list.Count == 0) return;
        foreach (EventDelegate del in list.ToArray())
        {
            if (del == null || !list.Contains(del)) continue;
            if (del.oneShot) list.Remove(del);
            del.Execute();
        }
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        return Add(list, callback, false);
    }

    // The same callback is not added twice: the one already in the list is given back.
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null) return null;
        foreach (EventDelegate del in list)
            if (del != null && del.Matches(callback)) return del;
        EventDelegate added = new EventDelegate(callback);
        added.oneShot = oneShot;
        list.Add(added);
        return added;
    }
}
