/*
 * Static notification entry points whose empty bodies do nothing when called.
 */
using System;
using UnityEngine;

public class iOSNotificationSystem : MonoBehaviour
{
    public static void SendNotification(string text, DateTime fireDate)
    {
    }

    public static void RegisterForNotif()
    {
    }

    public static void CancelAllNotifications()
    {
    }
}
