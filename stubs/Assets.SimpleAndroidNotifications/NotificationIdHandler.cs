// Stand-in for the SimpleAndroidNotifications plug-in's NotificationIdHandler: ids from a counter kept in PlayerPrefs,
// so they stay unique across runs.
using UnityEngine;

namespace Assets.SimpleAndroidNotifications.Helpers
{
    public static class NotificationIdHandler
    {
        const string LastIdKey = "NotificationLastId";

        public static int GetNotificationId()
        {
            int id = PlayerPrefs.GetInt(LastIdKey) + 1;
            PlayerPrefs.SetInt(LastIdKey, id);
            PlayerPrefs.Save();
            return id;
        }
    }
}
