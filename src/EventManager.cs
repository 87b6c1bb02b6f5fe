using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
///     Named events. Listeners register under a name; TriggerEvent runs every listener of that
///     name, and a name with no listener does nothing.
/// </summary>
public static class EventManager
{
    private static Dictionary<string, UnityAction> eventDictionary = new Dictionary<string, UnityAction>();

    public static void StartListening(string eventName, UnityAction listener)
    {
        UnityAction thisEvent;
        if (eventDictionary.TryGetValue(eventName, out thisEvent))
        {
            eventDictionary[eventName] = thisEvent + listener;
        }
        else
        {
            eventDictionary.Add(eventName, listener);
        }
    }

    public static void StopListening(string eventName, UnityAction listener)
    {
        UnityAction thisEvent;
        if (eventDictionary.TryGetValue(eventName, out thisEvent))
        {
            // Removing a delegate that equals the one added (same method and target) works for a
            // new UnityAction made from the same method group too.
            thisEvent -= listener;
            if (thisEvent == null)
            {
                eventDictionary.Remove(eventName);
            }
            else
            {
                eventDictionary[eventName] = thisEvent;
            }
        }
    }

    public static void TriggerEvent(string eventName)
    {
        UnityAction thisEvent;
        if (eventDictionary.TryGetValue(eventName, out thisEvent))
        {
            thisEvent();
        }
    }
}
