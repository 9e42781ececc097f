// Stand-in for the SimpleAndroidNotifications plug-in's NotificationManager (no Android notification system here):
// scheduled notifications are kept in a list and printed with their due time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public static class NotificationManager
    {
        public static readonly List<NotificationParams> Scheduled = new List<NotificationParams>();

        public static void SendCustom(NotificationParams notificationParams)
        {
            Scheduled.Add(notificationParams);
            Debug.Log("[NotificationManager] Scheduled #" + notificationParams.Id + " at " + (DateTime.Now + notificationParams.Delay).ToString("g")
                + ": " + notificationParams.Title + " - " + notificationParams.Message);
        }
    }
}
