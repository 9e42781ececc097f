// Stand-in for the Google Play Games plug-in's PlayGamesPlatform: the sign-in service is not here (never authenticated);
// its saved games are a small working replacement kept in files (see SavedGameClient).
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static PlayGamesPlatform s_instance;
        static PlayGamesClientConfiguration s_config = PlayGamesClientConfiguration.DefaultConfiguration;
        readonly ISavedGameClient m_savedGame = new SavedGameClient();

        public static bool DebugLogEnabled { get; set; }
        public static PlayGamesPlatform Instance { get { return s_instance ?? (s_instance = new PlayGamesPlatform()); } }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { s_config = configuration; }
        public static PlayGamesPlatform Activate() { return Instance; }

        public ISavedGameClient SavedGame { get { return s_config.IsSavedGamesEnabled ? m_savedGame : null; } }
        public bool IsAuthenticated() { return false; }

        internal static void Log(string message) { if (DebugLogEnabled) UnityEngine.Debug.Log("[Play Games] " + message); }
    }
}
