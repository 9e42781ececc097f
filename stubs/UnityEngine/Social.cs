// Stand-in for UnityEngine.Social: the active platform's local user (Google Play Games' once PlayGamesPlatform.Activate ran),
// who signs in at once; the achievements and leaderboard UIs have nothing to show.
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        internal static ILocalUser s_localUser = new LocalUser();

        public static ILocalUser localUser { get { return s_localUser; } }
        public static void ShowAchievementsUI() { }
        public static void ShowLeaderboardUI() { }
    }
}
