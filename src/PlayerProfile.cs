/*
 * Wraps PlayerPrefs as the local player's persistent store. Each property reads its key on get; on
 * set it writes the key, saves at once and mirrors the value to the cloud through
 * SocialPlatformsManager.AddPrefToCloud. Several getters seed a default on first read, and Level
 * and Rank derive from or check other stored values. Ownership is recorded as an "Owned" string
 * under an item ID with separate day, month and year keys, which OwnedTracks, OwnedVehicles and
 * GetTrackPreferences read back. Skin changes are also pushed to the local vehicle's QuickplaySlot
 * when one exists, and Start seeds the profile and grants free items.
 */
using Selroro.Kitty;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class stores persistent values that are important for the local player in between playing sessions
/// This is also used for creating the player object when connected over network such that other players can see who we are! :)
/// </summary>
public class PlayerProfile : MonoBehaviour
{
    /// <summary>
    /// Honoured only in debug builds; Start clears it otherwise before deciding whether to reset
    /// the tutorial.
    /// </summary>
    public bool ResetTutorialOnStart;
    public List<string> achievements; //list of ids for unlocked achievements....

    /// <summary>
    /// Supplies the kitty, blockchain, pack-resource and local-vehicle managers; most properties
    /// dereference it, so it must be assigned before they are used.
    /// </summary>
    public LocalPlayerProxy LocalPlayerProx;
    /// <summary>
    /// Fallback returned by CurrentSelectedSkinID when no usable stored skin is found.
    /// </summary>
    public string DefaultSkinID;

    #region Functions

    public void ResetEverything()
    {
        // Wipes every key, including owned items, rank and the initialized flag; nothing is sent
        // to the cloud here.
        PlayerPrefs.DeleteAll();
    }

    public void ResetTutorial()
    {
        // TutorialProgress 0 and 1 are the only values these two methods write.
        PlayerPrefs.SetInt("TutorialProgress", 0);
    }

    public void DisableTutorial()
    {
        PlayerPrefs.SetInt("TutorialProgress", 1);
    }

    [Serializable]
    public class OwnedItems
    {
        /// <summary>
        /// PlayerPrefs key that holds "Owned"; the same ID prefixes the DayBought, MonthBought and
        /// YearBought keys.
        /// </summary>
        public string ItemID;
        public string ItemName;
        public int YearBought;
        public int MonthBought;
        public int DayBought;
        /// <summary>
        /// Left at 0 by OwnedTracks and OwnedVehicles; only GetTrackPreferences fills it.
        /// </summary>
        public int DaysOwned;
    }

    [Serializable]
    public class TrackPrefs
    {
        public string TrackID;
        public string TrackName;
        /// <summary>
        /// Ratio computed in GetTrackPreferences; larger for tracks owned a shorter time.
        /// </summary>
        public float Preference;
    }

    #endregion Functions

    #region Fields

    /// <summary>
    /// The getter returns the stored flag; the setter ignores the assigned value.
    /// </summary>
    public int Initialized
    {
        get
        {
            return PlayerPrefs.GetInt("PlayerInitialized");
        }
        set
        {
            // Only the first assignment on a fresh profile acts: stored rank is 0, so 0 + 1000 > 0
            // passes Rank's guard and 1000 is written; the flag then becomes 1, so later
            // assignments do nothing.
            if (PlayerPrefs.GetInt("PlayerInitialized") == 0)
            {
                Rank = 1000; //Update rank and sync it to server at same time (Overwrite Rank)
                PlayerPrefs.SetInt("PlayerInitialized", 1);
            }
        }
    }

    public string uniqueID
    {
        get
        {
            // Read from the device on each call, not stored.
            return SystemInfo.deviceUniqueIdentifier;
        }
    }

    //*** Player "Profile" variables ***//
    public string playerName
    {
        get
        {
            // On first read a name is generated from the device name and the current process id,
            // so a device named Rig with pid 4312 gives Rig4312; it is then saved and sent to the
            // cloud.
            if (PlayerPrefs.GetString("PlayerName") == string.Empty)
            {
                int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
                PlayerPrefs.SetString("PlayerName", SystemInfo.deviceName + pid);
                PlayerPrefs.Save();
                SocialPlatformsManager.Instance.AddPrefToCloud("PlayerName", CloudPrefType.String, SystemInfo.deviceName + pid);
            }
            return PlayerPrefs.GetString("PlayerName");
        }
        set
        {
            PlayerPrefs.SetString("PlayerName", value);
            PlayerPrefs.Save();
            SocialPlatformsManager.Instance.AddPrefToCloud("PlayerName", CloudPrefType.String, value);

        }
    }

    public string BlockchainAddress
    {
        get
        {
            return PlayerPrefs.GetString("BlockchainAddress");
        }
        set
        {
            // An empty address clears the stored value without refreshing; a non-empty one
            // refreshes kitties and blockchain vehicles for that address before it is stored.
            if(value!=string.Empty)
            {
                LocalPlayerProx.KittyManager.RefreshKittys(value);
                LocalPlayerProx.BlockchainManager.RefreshBlockchainVehicles(value);
            }

            PlayerPrefs.SetString("BlockchainAddress", value);
            PlayerPrefs.Save();
            SocialPlatformsManager.Instance.AddPrefToCloud("BlockchainAddress", CloudPrefType.String, value);

        }
    }

    public Texture KryptoKittyTexturePattern
    {
        get
        {
            // Kept as a name and converted back through KittyColors on each read; the setter does
            // the reverse lookup before storing.
            return LocalPlayerProx.KittyManager.KittyColors.GetTextureFromName(PlayerPrefs.GetString("KryptoKittyTexturePattern"));
        }
        set
        {
            string texture = LocalPlayerProx.KittyManager.KittyColors.GetNameFromTexture(value);

            PlayerPrefs.SetString("KryptoKittyTexturePattern", texture);
            PlayerPrefs.Save();
            SocialPlatformsManager.Instance.AddPrefToCloud("KryptoKittyTexturePattern", CloudPrefType.String, texture);

        }
    }
    public Color KryptoKittyPrimaryColor
    {
        get
        {
            // Uses the same name-based storage as the pattern, with one key per color slot.
            return LocalPlayerProx.KittyManager.KittyColors.GetColorFromName(PlayerPrefs.GetString("KryptoKittyPrimaryColor"));
        }
        set
        {
            string color = LocalPlayerProx.KittyManager.KittyColors.GetNameFromColor(value);

            PlayerPrefs.SetString("KryptoKittyPrimaryColor", color);
            PlayerPrefs.Save();
            SocialPlatformsManager.Instance.AddPrefToCloud("KryptoKittyPrimaryColor", CloudPrefType.String, color);

        }
    }

    public Color KryptoKittySecondaryColor
    {
        get
        {
            return LocalPlayerProx.KittyManager.KittyColors.GetColorFromName(PlayerPrefs.GetString("KryptoKittySecondaryColor"));
        }
        set
        {
            string color = LocalPlayerProx.KittyManager.KittyColors.GetNameFromColor(value);

            PlayerPrefs.SetString("KryptoKittySecondaryColor", color);
            PlayerPrefs.Save();
            SocialPlatformsManager.Instance.AddPrefToCloud("KryptoKittySecondaryColor", CloudPrefType.String, color);

        }
    }

    public Color KryptoKittyTertiaryColor
    {
        get
        {
            return LocalPlayerProx.KittyManager.KittyColors.GetColorFromName(PlayerPrefs.GetString("KryptoKittyTertiaryColor"));
        }
        set
        {
            string color = LocalPlayerProx.KittyManager.KittyColors.GetNameFromColor(value);

            PlayerPrefs.SetString("KryptoKittyTertiaryColor", color);
            PlayerPrefs.Save();
            SocialPlatformsManager.Instance.AddPrefToCloud("KryptoKittyTertiaryColor", CloudPrefType.String, color);
        }
    }

    public Color KryptoKittyEyeColor
    {
        get
        {
            return LocalPlayerProx.KittyManager.KittyColors.GetColorFromName(PlayerPrefs.GetString("KryptoKittyEyeColor"));
        }
        set
        {
            string iris = LocalPlayerProx.KittyManager.KittyColors.GetNameFromColor(value);

            PlayerPrefs.SetString("KryptoKittyEyeColor", iris);
            PlayerPrefs.Save();

            SocialPlatformsManager.Instance.AddPrefToCloud("KryptoKittyEyeColor", CloudPrefType.String, iris);

        }
    }

    public string DriveMode
    {
        get
        {
            // An empty value means it was never set: the Joystick mode name is written as the
            // default and then returned.
            if (PlayerPrefs.GetString("DriveMode") == string.Empty)
            {
                PlayerPrefs.SetString("DriveMode", VehicleDrive.Mode.Joystick.ToString());
                PlayerPrefs.Save();
                SocialPlatformsManager.Instance.AddPrefToCloud("DriveMode", CloudPrefType.String, VehicleDrive.Mode.Joystick.ToString());
            }
            return PlayerPrefs.GetString("DriveMode");
        }
        set
        {
            PlayerPrefs.SetString("DriveMode", value);
            PlayerPrefs.Save();

            SocialPlatformsManager.Instance.AddPrefToCloud("DriveMode", CloudPrefType.String, value);

        }
    }
    public int Exp
    {
        get
        {
            // A stored 0 is treated as unset and replaced by ExpBetweenLevels, so a new player
            // starts at 100 experience, which Level turns into level 1.
            if (PlayerPrefs.GetInt("PlayerExp") == 0)
                Exp = ExpBetweenLevels;

            return PlayerPrefs.GetInt("PlayerExp");
        }
        set
        {
            PlayerPrefs.SetInt("PlayerExp", value);
            PlayerPrefs.Save();

            SocialPlatformsManager.Instance.AddPrefToCloud("PlayerExp", CloudPrefType.Int, value);

        }
    }
    public int ExpBetweenLevels
    {
        get
        {
            return 100;
        }

    }
    public int Level
    {
        get
        {
            // Recomputed from Exp on every read by integer division, so Exp 250 / 100 gives 2. It
            // is stored through the setter before the stored value is returned.
            Level = Mathf.FloorToInt(Exp / ExpBetweenLevels);

            return PlayerPrefs.GetInt("PlayerLevel");      
        }
        set
        {
            int storedLevel = PlayerPrefs.GetInt("PlayerLevel");
            // Skips the write, save and cloud push when the level is unchanged, so the getter's
            // write-on-read costs nothing in the usual case.
            if (value == storedLevel)
                return;

            PlayerPrefs.SetInt("PlayerLevel", value);
            PlayerPrefs.Save();

            SocialPlatformsManager.Instance.AddPrefToCloud("PlayerLevel", CloudPrefType.Int, value);

        }
    }
    public int Rank
    {
        get
        {
            return PlayerPrefs.GetInt("PlayerRank");
        }
        set
        {
            // The local value is written only when old rank plus new value is positive: stored 0
            // with value 1000 writes 1000, and stored 0 with value -5 does not. Save and the cloud
            // push run either way with the passed value.
            if (PlayerPrefs.GetInt("PlayerRank") + value > 0)
                PlayerPrefs.SetInt("PlayerRank", value);

            PlayerPrefs.Save();

            SocialPlatformsManager.Instance.AddPrefToCloud("PlayerRank", CloudPrefType.Int, value);

        }
    }
    public int Currency
    {
        get
        {
            // Falls back to the given default when no Currency key exists.
            return PlayerPrefs.GetInt("Currency", 1111111111);
        }
        set
        {
            PlayerPrefs.SetInt("Currency", value);
            PlayerPrefs.Save();

            SocialPlatformsManager.Instance.AddPrefToCloud("Currency", CloudPrefType.Int, value);

        }
    }
    public int MatchesWon
    {
        get
        {
            return PlayerPrefs.GetInt("MatchesWon");
        }
        set
        {
            PlayerPrefs.SetInt("MatchesWon", value);
            PlayerPrefs.Save();

            SocialPlatformsManager.Instance.AddPrefToCloud("MatchesWon", CloudPrefType.Int, value);

        }
    }
    public int MatchesLost
    {
        get
        {
            return PlayerPrefs.GetInt("MatchesLost");
        }
        set
        {
            PlayerPrefs.SetInt("MatchesLost", value);
            PlayerPrefs.Save();
            SocialPlatformsManager.Instance.AddPrefToCloud("MatchesLost", CloudPrefType.Int, value);

        }
    }
    public int MatchesPlayed
    {
        get
        {
            // Derived, not stored: the sum of the two stored counters.
            return MatchesWon + MatchesLost;
        }
    }

    public List<OwnedItems> OwnedTracks
    {
        get
        {
            List<OwnedItems> ownedTracks = new List<OwnedItems>();
            // Builds a new list on each call by checking every pack track ID for the "Owned"
            // marker; the name comes from SceneName.
            foreach (var desc in LocalPlayerProx.PackResManager.Tracks)
            {
                if (PlayerPrefs.GetString(desc.ID) == "Owned")
                {
                    var item = new OwnedItems();
                    item.ItemID = desc.ID;
                    item.ItemName = desc.SceneName;
                    item.DayBought = PlayerPrefs.GetInt(desc.ID + "DayBought");
                    item.MonthBought = PlayerPrefs.GetInt(desc.ID + "MonthBought");
                    item.YearBought = PlayerPrefs.GetInt(desc.ID + "YearBought");
                    ownedTracks.Add(item);
                }
            }

            return ownedTracks;
        }
    }

    public List<OwnedItems> OwnedVehicles
    {
        get
        {
            List<OwnedItems> ownedVehicles = new List<OwnedItems>();

            foreach (var desc in LocalPlayerProx.PackResManager.Vehicles)
            {
                if (PlayerPrefs.GetString(desc.ID) == "Owned")
                {
                    var item = new OwnedItems();
                    item.ItemID = desc.ID;
                    // Vehicles take their Name, where tracks use SceneName.
                    item.ItemName = desc.Name;
                    item.DayBought = PlayerPrefs.GetInt(desc.ID + "DayBought");
                    item.MonthBought = PlayerPrefs.GetInt(desc.ID + "MonthBought");
                    item.YearBought = PlayerPrefs.GetInt(desc.ID + "YearBought");
                    ownedVehicles.Add(item);
                }
               
            }

            return ownedVehicles;
        }
    }

    Color m_CurrentSelectedSkinColor;

    public Color CurrentSelectedSkinColor
    {
        get
        {
            string red = PlayerPrefs.GetString("SelectedColorR");
            string green = PlayerPrefs.GetString("SelectedColorG");
            string blue = PlayerPrefs.GetString("SelectedColorB");
            string alpha = PlayerPrefs.GetString("SelectedColorA");

            // The color is kept as four separate strings; if any one is missing, the default skin
            // color is returned.
            if (red == string.Empty || green == string.Empty || blue == string.Empty || alpha == string.Empty)
            {
                m_CurrentSelectedSkinColor = DefaultSkinColor;
            }
            else
            {
                float redValue = float.Parse(red);
                float greenValue = float.Parse(green);
                float blueValue = float.Parse(blue);
                float alphaValue = float.Parse(alpha);
                Color color = new Color(redValue, greenValue, blueValue, alphaValue);

                m_CurrentSelectedSkinColor = color;
            }

            return m_CurrentSelectedSkinColor;
        }
        set
        {
            m_CurrentSelectedSkinColor = value;
            PlayerPrefs.SetString("SelectedColorR", m_CurrentSelectedSkinColor.r.ToString());
            PlayerPrefs.SetString("SelectedColorG", m_CurrentSelectedSkinColor.g.ToString());
            PlayerPrefs.SetString("SelectedColorB", m_CurrentSelectedSkinColor.b.ToString());
            PlayerPrefs.SetString("SelectedColorA", m_CurrentSelectedSkinColor.a.ToString());
            PlayerPrefs.Save();

            SocialPlatformsManager.Instance.AddPrefToCloud("SelectedColorR", CloudPrefType.String, m_CurrentSelectedSkinColor.r.ToString());
            SocialPlatformsManager.Instance.AddPrefToCloud("SelectedColorG", CloudPrefType.String, m_CurrentSelectedSkinColor.g.ToString());
            SocialPlatformsManager.Instance.AddPrefToCloud("SelectedColorB", CloudPrefType.String, m_CurrentSelectedSkinColor.b.ToString());
            SocialPlatformsManager.Instance.AddPrefToCloud("SelectedColorA", CloudPrefType.String, m_CurrentSelectedSkinColor.a.ToString());

            // With no local vehicle, only the stored value changes. Otherwise a QuickplaySlot on
            // it gets the new color and sends player info so other players see it.
            if (LocalPlayerProx.LocalVehicle == null)
                return;

            QuickplaySlot quickplaySlot = LocalPlayerProx.LocalVehicle.GetComponent<QuickplaySlot>();
            if (quickplaySlot != null)
            {
                quickplaySlot.NetworkPlayerVehicleSkinColor = m_CurrentSelectedSkinColor;
                quickplaySlot.ClientToServer_SendPlayerInfo();
            }
        }
    }

    string m_CurrentSelectedSkinID;
    public string CurrentSelectedSkinID
    {
        get
        {
            string selectedID = PlayerPrefs.GetString("SelectedSkin");
            if (selectedID != string.Empty)
            {
                VehicleDesc vehicleDescByID = LocalPlayerProx.PackResManager.GetVehicleDescByID(selectedID);
                // A stored ID counts only if the pack manager knows it and it is shown in the
                // store. Otherwise the previously cached ID is kept, and if that is empty too,
                // DefaultSkinID is used.
                if (vehicleDescByID != null && vehicleDescByID.ShowInStore)
                {
                    m_CurrentSelectedSkinID = selectedID;
                }
            }

            if (m_CurrentSelectedSkinID == null || m_CurrentSelectedSkinID == string.Empty)
            {
                m_CurrentSelectedSkinID = DefaultSkinID;
            }

            return m_CurrentSelectedSkinID;
        }
        set
        {
            m_CurrentSelectedSkinID = value;
            PlayerPrefs.SetString("SelectedSkin", m_CurrentSelectedSkinID);
            PlayerPrefs.Save();
            SocialPlatformsManager.Instance.AddPrefToCloud("SelectedSkin", CloudPrefType.String, m_CurrentSelectedSkinID);


            if (LocalPlayerProx.LocalVehicle == null)
                return;

            // Same sync as the skin color: the QuickplaySlot gets the ID and sends player info.
            QuickplaySlot quickplaySlot = LocalPlayerProx.LocalVehicle.GetComponent<QuickplaySlot>();
            if (quickplaySlot != null)
            {
                quickplaySlot.NetworkPlayerVehicleSkinID = m_CurrentSelectedSkinID;
                quickplaySlot.ClientToServer_SendPlayerInfo();
            }
        }
    }

    #endregion Fields

    public PlayerProfile()
    {
        // Sets the fallback that CurrentSelectedSkinColor returns when no color is stored.
        DefaultSkinColor = Color.white;
    }

    void Start()
    {
        if (!Debug.isDebugBuild)
            ResetTutorialOnStart = false;

        if (ResetTutorialOnStart)
            ResetTutorial();

        // Runs Initialized's one-time rank seeding before free items are granted.
        Initialized = 1;

        AddFreeVehiclesAndTracksToOwned();
    }

    //Returns true for new emblems!
    public bool GetLevelEmblem(int level)
    {
        // Returns true only for a new emblem: the level must be a multiple of 5, at most 125 and
        // above the stored EmblemLevel. With 10 stored, level 15 records 15 and returns true,
        // while 15 again or 17 returns false.
        if (PlayerPrefs.GetInt("EmblemLevel") < level && (level % 5 == 0) && level <= 125)//5 is the emblem interval... change it if it does
        {
            PlayerPrefs.SetInt("EmblemLevel", level);
            PlayerPrefs.Save();

            SocialPlatformsManager.Instance.AddPrefToCloud("EmblemLevel", CloudPrefType.Int, level);

            return true;
        }

        return false;
    }

    public void SetTrackWithDifficultyCompleted(string trackID, SingleplayerDifficulty.Difficulty difficulty)
    {
        // The enum's name is appended to the ID, so ID T1 with Hard gives T1Hard; this is stored
        // locally only, with no cloud push.
        string key = trackID + difficulty;

        PlayerPrefs.SetInt(key, 1);
        PlayerPrefs.Save();
    }

    public bool GetTrackWithDifficultyCompleted(string trackID, string difficulty)
    {
        // The difficulty string must equal the enum name used when saving, or the key is not found
        // and false is returned.
        string key = trackID + difficulty;

        if (PlayerPrefs.GetInt(key) == 1)
        {
            return true;
        }
        else
            return false;
    }

    public Color DefaultSkinColor;

    /// <summary>
    /// We need this method for updating new vehicles and tracks... after updates (free objects)
    /// </summary>
    void AddFreeVehiclesAndTracksToOwned()
    {
        foreach (var track in LocalPlayerProx.PackResManager.Tracks)
        {
            // Items already owned keep their original purchase date; only OwnFromBeginning items
            // not yet marked are added.
            if (track.OwnFromBeginning == true && PlayerPrefs.GetString(track.ID) != "Owned")
            {
                AddNewTrackDescToOwned(track);
            }
        }

        foreach (var vehicle in LocalPlayerProx.PackResManager.Vehicles)
        {
            if (vehicle.OwnFromBeginning == true && PlayerPrefs.GetString(vehicle.ID) != "Owned")
            {
                AddNewVehicleDescToOwned(vehicle);

            }
        }

    }

   public void AddNewVehicleDescToOwned( VehicleDesc desc)
    {
        // Stores the local date as separate day, month and year keys, which OwnedVehicles reads
        // back.
        DateTime d = DateTime.Now;

        int day = d.Day;
        int month = d.Month;
        int year = d.Year;

        PlayerPrefs.SetString(desc.ID, "Owned");
        SocialPlatformsManager.Instance.AddPrefToCloud(desc.ID, CloudPrefType.String, "Owned");

        PlayerPrefs.SetInt(desc.ID + "DayBought", day);
        PlayerPrefs.SetInt(desc.ID + "MonthBought", month);
        PlayerPrefs.SetInt(desc.ID + "YearBought", year);
        PlayerPrefs.Save();

        SocialPlatformsManager.Instance.AddPrefToCloud(desc.ID + "DayBought", CloudPrefType.Int, day);
        SocialPlatformsManager.Instance.AddPrefToCloud(desc.ID + "MonthBought", CloudPrefType.Int, month);
        SocialPlatformsManager.Instance.AddPrefToCloud(desc.ID + "YearBought", CloudPrefType.Int, year);
    }

    public void AddNewTrackDescToOwned(TrackDesc desc)
    {
        DateTime d = DateTime.Now;

        int day = d.Day;
        int month = d.Month;
        int year = d.Year;

        // Marks the track owned and records the purchase date; OwnedTracks and GetTrackPreferences
        // read these keys.
        PlayerPrefs.SetString(desc.ID, "Owned");
        SocialPlatformsManager.Instance.AddPrefToCloud(desc.ID, CloudPrefType.String, "Owned");

        PlayerPrefs.SetInt(desc.ID + "DayBought", day);
        PlayerPrefs.SetInt(desc.ID + "MonthBought", month);
        PlayerPrefs.SetInt(desc.ID + "YearBought", year);
        PlayerPrefs.Save();
        
        SocialPlatformsManager.Instance.AddPrefToCloud(desc.ID + "DayBought", CloudPrefType.Int, day);
        SocialPlatformsManager.Instance.AddPrefToCloud(desc.ID + "MonthBought", CloudPrefType.Int, month);
        SocialPlatformsManager.Instance.AddPrefToCloud(desc.ID + "YearBought", CloudPrefType.Int, year);
    }

    public List<TrackPrefs> GetTrackPreferences()
    {
        List<TrackPrefs> tp = new List<TrackPrefs>();

        int allTracksPlayed = 0;
        int allDays = 0;
        DateTime d = DateTime.Now;
        List<OwnedItems> ownedTracks = OwnedTracks;
        foreach (var track in ownedTracks)
        {

            int year = ((d.Year) - (PlayerPrefs.GetInt(track.ItemID + "YearBought")));
            int month = ((d.Month) - (PlayerPrefs.GetInt(track.ItemID + "MonthBought")));
            int day = ((d.Day) - (PlayerPrefs.GetInt(track.ItemID + "DayBought")));

            // Approximates days owned with 365-day years and 30-day months, plus one, so a track
            // bought today counts as 1. A gap of 1 month and -5 days gives 30 - 5 + 1 = 26.
            allDays = (year * 365) + (month * 30) + day + 1;
            track.DaysOwned = allDays;

            // Accumulates the days owned across all owned tracks.
            allTracksPlayed += allDays;
        }

        foreach (var track in ownedTracks)
        {
            // Preference is the total days divided by this track's days, so newer tracks score
            // higher: tracks of 1 and 9 days give a total of 10 and preferences of 10 and about
            // 1.11.
            float fraq = (float)allTracksPlayed / (float)track.DaysOwned;
            var item = new TrackPrefs();
            item.TrackID = track.ItemID;
            item.TrackName = track.ItemName;
            item.Preference = fraq;

            tp.Add(item);
        }

        return tp;
    }

    public void AddColorToOwned(ColorPurchase.ColorPurchaseSettings color)
    {
        // Colors share the key space of track and vehicle IDs and use the same "Owned" marker, but
        // no purchase date is recorded.
        PlayerPrefs.SetString(color.ColorID, "Owned");
        PlayerPrefs.Save();

        SocialPlatformsManager.Instance.AddPrefToCloud(color.ColorID,CloudPrefType.String, "Owned");
    }
}
