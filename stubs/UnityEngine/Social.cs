// Stand-in for UnityEngine.Social: the sign-in service (Game Center / Google Play) is not here, so the local user is never
// signed in (Authenticate answers false) and the achievements and leaderboard UIs have nothing to show.
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        static readonly ILocalUser s_localUser = new LocalUser();

        public static ILocalUser localUser { get { return s_localUser; } }
        public static void ShowAchievementsUI() { }
        public static void ShowLeaderboardUI() { }
    }
}
