// Stand-in for Stan's Assets' iOS UserNotifications: there is no iOS notification centre here; requests are recorded,
// printed and answered with success. Nothing is ever delivered.
using System;
using System.Collections.Generic;
using SA.Foundation.Templates;
using SA.iOS.Foundation;

namespace SA.iOS.UserNotifications
{
    public class ISN_UNNotificationSound
    {
        public static ISN_UNNotificationSound DefaultSound { get { return new ISN_UNNotificationSound(); } }
    }

    public class ISN_UNNotificationContent
    {
        public string Title = "", Body = "";
        public ISN_UNNotificationSound Sound;
    }

    public class ISN_UNNotificationTrigger
    {
        public bool Repeats { get; protected set; }
    }

    public class ISN_UNCalendarNotificationTrigger : ISN_UNNotificationTrigger
    {
        public ISN_UNCalendarNotificationTrigger(ISN_NSDateComponents date, bool repeats) { Date = date; Repeats = repeats; }
        public ISN_NSDateComponents Date { get; private set; }
    }

    public class ISN_UNNotificationRequest
    {
        public ISN_UNNotificationRequest(string identifier, ISN_UNNotificationContent content, ISN_UNNotificationTrigger trigger)
        {
            Identifier = identifier; Content = content; Trigger = trigger;
        }
        public string Identifier { get; private set; }
        public ISN_UNNotificationContent Content { get; private set; }
        public ISN_UNNotificationTrigger Trigger { get; private set; }
    }

    public static class ISN_UNUserNotificationCenter
    {
        // Stand-in only: every request added, in order.
        public static readonly List<ISN_UNNotificationRequest> StandInRequests = new List<ISN_UNNotificationRequest>();

        public static void AddNotificationRequest(ISN_UNNotificationRequest request, Action<SA_Result> callback)
        {
            StandInRequests.Add(request);
            var trigger = request.Trigger as ISN_UNCalendarNotificationTrigger;
            UnityEngine.Debug.Log("[Notifications] scheduled " + request.Identifier + ": " + request.Content.Title + " / " + request.Content.Body +
                (trigger != null ? " at " + trigger.Date + (trigger.Repeats ? " (repeats)" : "") : ""));
            if (callback != null) callback(new SA_Result());
        }
    }
}
