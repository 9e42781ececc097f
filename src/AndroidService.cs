/*
 * Keeps a list of PlayerPrefs entries and syncs it with a Google Play Games saved-game slot named
 * "PlayerPrefs". Init enables saved games and activates the platform. OpenGame opens the slot; on
 * success its metadata goes into currentGame and LoadGame reads the slot's bytes.
 * OnSavedGameDataRead deserializes those bytes into the list and RestorePrefs writes each entry
 * into PlayerPrefs. SaveGame serializes the list with BinaryFormatter and commits it, so nothing
 * is written until OpenGame has succeeded.
 */
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames.BasicApi;
using System.Collections.Generic;
using GooglePlayGames.BasicApi.Events;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using System.IO;

/*************************************/
/// <summary>
/// Play Services Implementation for Android.
/// Main file = Android Service
/// </summary>
/*************************************/
public class AndroidService : ISocialService
{
    /// <summary>
    /// Set only by OnSavedGameOpened on success, and SaveGame writes nothing while it is null.
    /// </summary>
    private ISavedGameMetadata currentGame;
    /// <summary>
    /// AddPrefToCloud queues entries here and SaveGame writes the whole list. A successful read
    /// replaces the list, so entries added before it are dropped. Duplicate keys are kept, and
    /// RestorePrefs applies them in order, so the last one wins.
    /// </summary>
    List<CloudPlayerPref> cloudPlayerPrefs = new List<CloudPlayerPref>();

    public void Init()
    {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
                                   .EnableSavedGames()
                                   .Build();


        PlayGamesPlatform.InitializeInstance(config);
        // recommended for debugging:
        PlayGamesPlatform.DebugLogEnabled = true;
        // Activate the Google Play Games platform
        PlayGamesPlatform.Activate();
    }

    public void AddPrefToCloud(CloudPlayerPref cloudPlayerPref)
    {
        cloudPlayerPrefs.Add(cloudPlayerPref);
    }

    public void OpenGame()
    {
        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        // When the local and cloud copies conflict, the copy with the longer played time is kept,
        // so the played time that SaveGame writes decides which copy wins.
        savedGameClient.OpenWithAutomaticConflictResolution(
            "PlayerPrefs",
            DataSource.ReadCacheOrNetwork,
            ConflictResolutionStrategy.UseLongestPlaytime,
            OnSavedGameOpened);
    }

    private void OnSavedGameOpened(SavedGameRequestStatus status, ISavedGameMetadata gameMeta)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            currentGame = gameMeta;


            LoadGame(); //Updated PlayerPrefs
        }
    }

    public void SaveGame()
    {
        BinaryFormatter bf = new BinaryFormatter();
        byte[] serializedPlayerPrefs;
        using (MemoryStream memStream = new MemoryStream())
        {
            bf.Serialize(memStream, cloudPlayerPrefs);
            serializedPlayerPrefs = memStream.ToArray();
        }
        SaveGame(serializedPlayerPrefs);
    }

    public void SaveGame(byte[] savedData)
    {
        if (currentGame == null) return; // not opened (yet): the prefs stay queued for the next save

        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;

        // Played time is the slot's stored total plus the seconds since the app started. For
        // example, 600 s stored and 90 s running commits 690 s.
        System.TimeSpan totalPlayTime = currentGame.TotalTimePlayed.Add(System.TimeSpan.FromSeconds(Time.realtimeSinceStartup));

        SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();

        builder = builder
            .WithUpdatedPlayedTime(totalPlayTime)
            .WithUpdatedDescription("Saved game at " + DateTime.Now);

        SavedGameMetadataUpdate updatedMetadata = builder.Build();

        savedGameClient.CommitUpdate(currentGame, updatedMetadata, savedData, OnSavedGameWritten);
    }

    private void OnSavedGameWritten(SavedGameRequestStatus status, ISavedGameMetadata gameMeta)
    {
    }

    public void LoadGame()
    {
        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        savedGameClient.ReadBinaryData(currentGame, OnSavedGameDataRead);
    }

    public void OnSavedGameDataRead(SavedGameRequestStatus status, byte[] data)
    {
        if (status == SavedGameRequestStatus.Success && data.Length > 0)
        {

            MemoryStream memStream = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            // The binder lets the stream create only the pref list, array, struct and enum types.
            // Any other type throws, and the assignment below never runs, so the current list
            // stays as it was.
            bf.Binder = new CloudPrefsBinder();
            memStream.Write(data, 0, data.Length);
            memStream.Seek(0, SeekOrigin.Begin);
            cloudPlayerPrefs = (List<CloudPlayerPref>)bf.Deserialize(memStream);
            RestorePrefs();
        }
    }

    // The cloud slot holds only what SaveGame writes: any other type is refused before it is made.
    class CloudPrefsBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Type.GetType returns null for a name it cannot resolve, and null matches none of the
            // allowed types, so the method throws.
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == typeof(List<CloudPlayerPref>) || type == typeof(CloudPlayerPref[]) || type == typeof(CloudPlayerPref) || type == typeof(CloudPrefType))
                return type;
            throw new SerializationException("Cloud save: unexpected type " + typeName);
        }
    }

    private void RestorePrefs()
    {
        // Each Value is unboxed according to its PrefType, so it must have been added as exactly
        // that type. For example, an int stored under Float throws InvalidCastException.
        foreach (CloudPlayerPref serializablePref in cloudPlayerPrefs)
        {
            switch (serializablePref.PrefType)
            {
                case CloudPrefType.String:
                    PlayerPrefs.SetString(serializablePref.Key, (string)serializablePref.Value);
                    break;
                case CloudPrefType.Int:
                    PlayerPrefs.SetInt(serializablePref.Key, (int)serializablePref.Value);
                    break;
                case CloudPrefType.Float:
                    PlayerPrefs.SetFloat(serializablePref.Key, (float)serializablePref.Value);
                    break;
            }

        }

        // Writes the restored values to disk now instead of waiting for the application to quit.
        PlayerPrefs.Save();
    }

    public void ResetAchievementsProgress()
    {

    }

    public bool CheckAuthenticated()
    {
        // True only when both Unity's social user and the Play Games platform report sign-in.
        return Social.localUser.authenticated && PlayGamesPlatform.Instance.IsAuthenticated();
    }
}
