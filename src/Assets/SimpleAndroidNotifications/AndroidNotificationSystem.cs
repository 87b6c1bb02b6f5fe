/*
 * Schedules and cancels local Android notifications through NotificationManager. LifeNotification
 * takes its delay and id from the caller and its message from GameManager, with a heart icon.
 * ActionNotification picks a fixed delay and localized text from a notice number, with a bell icon
 * and a random id. CancelLifeNotice cancels three ids stored in ZPlayerPrefs.
 */
using System;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public class AndroidNotificationSystem : MonoBehaviour
    {
        /// <summary>
        /// The delay counts from the moment of the call. If the id matches one stored under a
        /// lifeNoticeId_ key, CancelLifeNotice can cancel the notification later.
        /// </summary>
        public void LifeNotification(TimeSpan _delay, int _id = 0)
        {
            NotificationParams notificationParams = new NotificationParams
            {
                Id = _id,
                Delay = _delay,
                Message = GameManager.Instance.GetNotification(),
                Ticker = "Ticker",
                Sound = true,
                Vibrate = true,
                Light = true,
                SmallIcon = NotificationIcon.Heart,
                SmallIconColor = new Color(1.0f, 0.3f, 0.15f),
                LargeIcon = "app_icon"
            };
            NotificationManager.SendCustom(notificationParams);
        }

        public void ActionNotification(int notice = 1)
        {
            TimeSpan _delay;
            string message = string.Empty;
            // A notice of 1 gives 4 days and ActionNotice_1. Any other value, including 0 or a
            // negative number, gives 6 days and ActionNotice_2.
            switch (notice)
            {
                case 1:
                    _delay = TimeSpan.FromDays(4.0);
                    message = Localization.Get("ActionNotice_1");
                    break;
                default:
                    _delay = TimeSpan.FromDays(6.0);
                    message = Localization.Get("ActionNotice_2");
                    break;
            }
            // The id is random in 0 to int.MaxValue - 1 and is not stored, so CancelLifeNotice
            // cannot cancel it.
            NotificationParams notificationParams = new NotificationParams
            {
                Id = UnityEngine.Random.Range(0, int.MaxValue),
                Delay = _delay,
                Message = message,
                Ticker = "Ticker",
                Sound = true,
                Vibrate = true,
                Light = true,
                SmallIcon = NotificationIcon.Bell,
                SmallIconColor = new Color(0.0f, 0.6f, 1f),
                LargeIcon = "app_icon"
            };
            NotificationManager.SendCustom(notificationParams);
        }

        public void CancelLifeNotice()
        {
            // Only the first key is checked: if lifeNoticeId_1 is 0 or absent, nothing is
            // cancelled, even when keys 2 and 3 hold ids.
            if (ZPlayerPrefs.GetInt("lifeNoticeId_1", 0, true) > 0)
            {
                NotificationManager.Cancel(ZPlayerPrefs.GetInt("lifeNoticeId_1"));
                NotificationManager.Cancel(ZPlayerPrefs.GetInt("lifeNoticeId_2"));
                NotificationManager.Cancel(ZPlayerPrefs.GetInt("lifeNoticeId_3"));
            }
        }
    }
}
