// Stand-in for the Simple Android Notifications plug-in (Assets.SimpleAndroidNotifications): the stand-in's own record of the scheduled notifications (not the plug-in's API), for tests to read.
using System;
using System.Collections.Generic;

namespace Assets.SimpleAndroidNotifications
{
    public static class NotificationStandIn
    {
        /// <summary>The notifications scheduled and not cancelled, in the order they were sent.</summary>
        public static readonly List<Scheduled> Pending = new List<Scheduled>();

        public static void Clear()
        {
            Pending.Clear();
        }

        public sealed class Scheduled
        {
            internal Scheduled(NotificationParams parameters, DateTime dueUtc)
            {
                Params = parameters;
                DueUtc = dueUtc;
            }

            /// <summary>A copy of what SendCustom was given.</summary>
            public NotificationParams Params { get; }

            /// <summary>When it would show: the time SendCustom was called plus its Delay.</summary>
            public DateTime DueUtc { get; }
        }
    }
}
