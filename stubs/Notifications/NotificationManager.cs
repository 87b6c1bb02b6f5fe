// Stand-in for the Simple Android Notifications plug-in (Assets.SimpleAndroidNotifications): notifications are scheduled into NotificationStandIn.Pending, and cancelled from it, each written to the log; nothing reaches a device.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon
    {
        Bell,
        Heart
    }

    public class NotificationParams
    {
        public int Id;
        public TimeSpan Delay;
        public string Message;
        public string Ticker;
        public bool Sound;
        public bool Vibrate;
        public bool Light;
        public NotificationIcon SmallIcon;
        public Color SmallIconColor;
        public string LargeIcon;

        internal NotificationParams Copy()
        {
            return (NotificationParams)MemberwiseClone();
        }
    }

    public static class NotificationManager
    {
        /// <summary>
        /// Schedules the notification to show after its Delay. One with the same Id that is still
        /// pending is replaced, as Android replaces a notification of the same id.
        /// </summary>
        public static void SendCustom(NotificationParams notificationParams)
        {
            NotificationParams copy = notificationParams.Copy();
            NotificationStandIn.Pending.RemoveAll(n => n.Params.Id == copy.Id);
            DateTime due = DateTime.UtcNow + copy.Delay;
            NotificationStandIn.Pending.Add(new NotificationStandIn.Scheduled(copy, due));
            Debug.Log("[Notifications] scheduled " + copy.Id + " due " + due.ToString("u") + " (in " + copy.Delay + "): " + copy.Message);
        }

        /// <summary>Cancels the pending notification with this id, if any.</summary>
        public static void Cancel(int id)
        {
            int removed = NotificationStandIn.Pending.RemoveAll(n => n.Params.Id == id);
            if (removed > 0)
            {
                Debug.Log("[Notifications] cancelled " + id);
            }
        }
    }
}
