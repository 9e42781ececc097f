// Stand-in for the Google Play Games plug-in's PlayGamesPlatform: sign-in is plain (the local user signs in at once);
// its saved games are a small working replacement kept in files (see SavedGameClient).
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static PlayGamesPlatform s_instance;
        readonly PlayGamesClientConfiguration m_config;
        readonly LocalUser m_localUser = new LocalUser();
        readonly ISavedGameClient m_savedGame = new SavedGameClient();

        PlayGamesPlatform(PlayGamesClientConfiguration configuration) { m_config = configuration; }

        public static bool DebugLogEnabled { get; set; }
        public static PlayGamesPlatform Instance { get { return s_instance ?? (s_instance = new PlayGamesPlatform(PlayGamesClientConfiguration.DefaultConfiguration)); } }

        // A new platform with its own signed-out user (one call a process on a device).
        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { s_instance = new PlayGamesPlatform(configuration); }
        // Makes it the platform behind UnityEngine.Social.
        public static PlayGamesPlatform Activate() { UnityEngine.Social.s_localUser = Instance.m_localUser; return Instance; }

        public ISavedGameClient SavedGame { get { return m_config.IsSavedGamesEnabled ? m_savedGame : null; } }
        public bool IsAuthenticated() { return m_localUser.authenticated; }

        internal static void Log(string message) { if (DebugLogEnabled) UnityEngine.Debug.Log("[Play Games] " + message); }
    }
}
