// Stand-in for Unity Analytics' AnalyticsEvent: no analytics service is here; events are recorded in memory and printed.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class AnalyticsEvent
    {
        // Stand-in only: every custom event sent, in order (name and a copy of its parameters).
        public static readonly List<KeyValuePair<string, Dictionary<string, object>>> StandInRecorded = new List<KeyValuePair<string, Dictionary<string, object>>>();

        public static AnalyticsResult Custom(string customEventName, IDictionary<string, object> eventData = null)
        {
            var data = eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData);
            StandInRecorded.Add(new KeyValuePair<string, Dictionary<string, object>>(customEventName, data));
            Debug.Log("[Analytics] " + customEventName + " {" + string.Join(", ", data.Select(p => p.Key + "=" + p.Value)) + "}");
            return AnalyticsResult.Ok;
        }
    }
}
