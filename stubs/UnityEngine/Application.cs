// Stand-in for UnityEngine.Application and RuntimePlatform (Unity is not here): identity, platform and
// persistentDataPath are settings (StandIn.Engine), scenes answer from the registered builders.
using StandIn;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceivedThreaded;

        public static RuntimePlatform platform => Engine.Platform;
        /// <summary>
        /// This is always false here, while Unity answers true when running in the editor.
        /// </summary>
        public static bool isEditor => false;
        public static string productName => Engine.ProductName;
        public static string version => Engine.Version;
        public static string identifier => Engine.Identifier;
        public static string persistentDataPath => System.IO.Directory.CreateDirectory(Engine.PersistentDataPath).FullName;
        public static bool CanStreamedLevelBeLoaded(string levelName) => Engine.FindSceneBuilder(levelName) >= 0;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try { logMessageReceivedThreaded?.Invoke(condition, stackTrace, type); }
            catch (System.Exception e) { System.Console.Error.WriteLine(e); }
        }
    }

    public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11 }
}
