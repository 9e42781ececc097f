// Stand-in for the SimpleAndroidNotifications plug-in's NotificationParams: the settings of one local notification.
using System;
using UnityEngine;
using Assets.SimpleAndroidNotifications.Enums;

namespace Assets.SimpleAndroidNotifications
{
    public class NotificationParams
    {
        public int Id;
        public TimeSpan Delay;
        public string Title;
        public string Message;
        public bool Sound;
        public bool Vibrate;
        public NotificationIcon SmallIcon;
        public Color SmallIconColor;
        public NotificationExecuteMode ExecuteMode;
        public NotificationImportance Importance;
        public string CallbackData;
    }
}
