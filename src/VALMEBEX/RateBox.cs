// Stand-in for the rate-box plug-in (its popup UI is not in the project, so the prompt is logged): counts sessions and
// "good" events in PlayerPrefs under the Prefs keys and asks for a review once both pass their thresholds.
using System;
using UnityEngine;

namespace VALMEBEX
{
    public static class RateBox
    {
        public static int MinSessionCount = 3;
        public static int MinEventCount = 3;
        public static double PostponeHours = 72.0;

        // Each start of the game counts one session; a new app version starts counting again.
        [RuntimeInitializeOnLoadMethod]
        static void CountSession()
        {
            if (PlayerPrefs.GetString(Prefs.APP_VERSION) != Application.version)
            {
                PlayerPrefs.SetString(Prefs.APP_VERSION, Application.version);
                PlayerPrefs.SetInt(Prefs.SESSION_COUNT, 0);
                PlayerPrefs.SetInt(Prefs.EVENT_COUNT, 0);
                PlayerPrefs.SetInt(Prefs.POSTPONED, 0);
            }
            Increase(Prefs.SESSION_COUNT);
        }

        public static void IncreaseEventCount()
        {
            Increase(Prefs.EVENT_COUNT);
        }

        public static void Show()
        {
            if (PlayerPrefs.GetInt(Prefs.RATED) == 1 || PlayerPrefs.GetInt(Prefs.OPTED_OUT) == 1) return;
            long postponeTime;
            if (PlayerPrefs.GetInt(Prefs.POSTPONED) == 1 && long.TryParse(PlayerPrefs.GetString(Prefs.POSTPONE_TIME), out postponeTime)
                && DateTime.UtcNow < new DateTime(postponeTime, DateTimeKind.Utc).AddHours(PostponeHours)) return;
            if (PlayerPrefs.GetInt(Prefs.SESSION_COUNT) < MinSessionCount || PlayerPrefs.GetInt(Prefs.EVENT_COUNT) < MinEventCount) return;

            Debug.Log("[RateBox] Enjoying " + Application.productName + "? Please take a moment to rate it.");
            // No answer comes back from a logged prompt: ask again only after the postpone time.
            PlayerPrefs.SetInt(Prefs.POSTPONED, 1);
            PlayerPrefs.SetString(Prefs.POSTPONE_TIME, DateTime.UtcNow.Ticks.ToString());
            PlayerPrefs.Save();
        }

        static void Increase(string key)
        {
            PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key) + 1);
            PlayerPrefs.Save();
        }
    }
}
