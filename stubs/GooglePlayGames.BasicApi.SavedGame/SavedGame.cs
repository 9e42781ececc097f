// Stand-in for the Google Play Games saved-games API, a small working replacement: each snapshot is a file in the "cloud"
// folder named by the environment variable PLAY_GAMES_CLOUD_PATH (default: the data folder's path + "-cloud"), its
// metadata in a side file. One folder holds one copy of each snapshot, so there are no conflicts to resolve. Each request
// is done at once; its callback comes on the next frame, as the plug-in's do (an exception in it is logged).
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum ConflictResolutionStrategy { UseLongestPlaytime, UseOriginal, UseUnmerged, UseManual, UseLastKnownGood, UseMostRecentlySaved }
    public enum SavedGameRequestStatus { Success = 1, TimeoutError = -1, InternalError = -2, AuthenticationError = -3, BadInputError = -4 }

    public interface ISavedGameMetadata
    {
        bool IsOpen { get; }
        string Filename { get; }
        string Description { get; }
        TimeSpan TotalTimePlayed { get; }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
    }

    public struct SavedGameMetadataUpdate
    {
        internal string m_description;
        internal TimeSpan? m_playedTime;

        public struct Builder
        {
            string m_description;
            TimeSpan? m_playedTime;
            public Builder WithUpdatedDescription(string description) { m_description = description; return this; }
            public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime) { m_playedTime = newPlayedTime; return this; }
            public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate { m_description = m_description, m_playedTime = m_playedTime }; }
        }
    }

    internal class SavedGameMetadata : ISavedGameMetadata
    {
        public bool IsOpen { get; set; }
        public string Filename { get; set; }
        public string Description { get; set; }
        public TimeSpan TotalTimePlayed { get; set; }
    }

    internal class SavedGameClient : ISavedGameClient
    {
        static readonly Regex k_ValidName = new Regex(@"^[a-zA-Z0-9\-._~]{1,100}$");

        static string Folder
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PLAY_GAMES_CLOUD_PATH");
                return string.IsNullOrEmpty(path) ? StandIn.Engine.PersistentDataPath.TrimEnd('/', '\\') + "-cloud" : path;
            }
        }
        static void Later(Action answer) { StandIn.Lifecycle.Post(answer); }
        static string DataPath(string name) { return Path.Combine(Folder, name + ".bin"); }
        static string MetaPath(string name) { return Path.Combine(Folder, name + ".meta"); }

        // Side file: played time in ticks on the first line, the description on the second.
        static SavedGameMetadata ReadMeta(string name)
        {
            var meta = new SavedGameMetadata { IsOpen = true, Filename = name, Description = "" };
            if (!File.Exists(MetaPath(name))) return meta;
            string[] lines = File.ReadAllLines(MetaPath(name));
            if (lines.Length > 0) meta.TotalTimePlayed = TimeSpan.FromTicks(long.Parse(lines[0]));
            if (lines.Length > 1) meta.Description = lines[1];
            return meta;
        }

        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (filename == null || !k_ValidName.IsMatch(filename)) { Later(() => callback(SavedGameRequestStatus.BadInputError, null)); return; }
            SavedGameMetadata meta;
            try
            {
                Directory.CreateDirectory(Folder);
                meta = ReadMeta(filename);
                if (!File.Exists(MetaPath(filename))) File.WriteAllLines(MetaPath(filename), new[] { "0", "" });
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException)
            {
                PlayGamesPlatform.Log("open " + filename + " failed: " + e.Message);
                Later(() => callback(SavedGameRequestStatus.InternalError, null));
                return;
            }
            PlayGamesPlatform.Log("opened snapshot " + filename);
            Later(() => callback(SavedGameRequestStatus.Success, meta));
        }

        // The played time is unsigned on the service: a negative one is stored as zero.
        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (metadata == null || !metadata.IsOpen || updatedBinaryData == null) { Later(() => callback(SavedGameRequestStatus.BadInputError, null)); return; }
            var saved = new SavedGameMetadata {
                Filename = metadata.Filename,
                Description = (updateForMetadata.m_description ?? metadata.Description ?? "").Replace('\n', ' '),
                TotalTimePlayed = updateForMetadata.m_playedTime ?? metadata.TotalTimePlayed };
            if (saved.TotalTimePlayed < TimeSpan.Zero) saved.TotalTimePlayed = TimeSpan.Zero;
            try
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllBytes(DataPath(saved.Filename), updatedBinaryData);
                File.WriteAllLines(MetaPath(saved.Filename), new[] { saved.TotalTimePlayed.Ticks.ToString(), saved.Description });
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                PlayGamesPlatform.Log("commit " + saved.Filename + " failed: " + e.Message);
                Later(() => callback(SavedGameRequestStatus.InternalError, null));
                return;
            }
            PlayGamesPlatform.Log("committed snapshot " + saved.Filename + " (" + updatedBinaryData.Length + " bytes)");
            Later(() => callback(SavedGameRequestStatus.Success, saved));
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            if (metadata == null || !metadata.IsOpen) { Later(() => completedCallback(SavedGameRequestStatus.BadInputError, null)); return; }
            byte[] data;
            try { data = File.Exists(DataPath(metadata.Filename)) ? File.ReadAllBytes(DataPath(metadata.Filename)) : new byte[0]; }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                PlayGamesPlatform.Log("read " + metadata.Filename + " failed: " + e.Message);
                Later(() => completedCallback(SavedGameRequestStatus.InternalError, null));
                return;
            }
            Later(() => completedCallback(SavedGameRequestStatus.Success, data));
        }
    }
}
