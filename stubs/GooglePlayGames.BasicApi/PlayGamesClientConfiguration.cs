// Stand-in for the Google Play Games plug-in's client configuration and DataSource (GooglePlayGames.BasicApi).
namespace GooglePlayGames.BasicApi
{
    public enum DataSource { ReadCacheOrNetwork, ReadNetworkOnly }

    public struct PlayGamesClientConfiguration
    {
        public static readonly PlayGamesClientConfiguration DefaultConfiguration = new Builder().Build();
        public bool IsSavedGamesEnabled { get; private set; }

        public class Builder
        {
            bool m_enableSavedGames;
            public Builder EnableSavedGames() { m_enableSavedGames = true; return this; }
            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration { IsSavedGamesEnabled = m_enableSavedGames }; }
        }
    }
}
