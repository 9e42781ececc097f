/*
 * In Awake, loads all VehicleDesc, TrackDesc and PackDesc assets from the Resources folders
 * Vehicles, Tracks and Packs, replacing any lists set in the inspector. The lookup methods scan
 * these lists in order and return the first match, or null when nothing matches.
 */
using System.Collections.Generic;
using UnityEngine;


public class PackResourceManager : MonoBehaviour
{
    public List<PackDesc> Packs;
    public List<VehicleDesc> Vehicles;
    public List<TrackDesc> Tracks;

    void Awake()
    {
        ScrapeResources();
    }

    void ScrapeResources()
    {
        // Resources.LoadAll on a folder path loads every asset of that type inside it, including
        // subfolders.
        Vehicles = new List<VehicleDesc>(Resources.LoadAll<VehicleDesc>("Vehicles"));
        Tracks = new List<TrackDesc>(Resources.LoadAll<TrackDesc>("Tracks"));
        Packs = new List<PackDesc>(Resources.LoadAll<PackDesc>("Packs"));
    }

    public VehicleDesc GetVehicleDescByID(string vehicleID)
    {
        foreach (var skin in Vehicles)
        {
            if (skin.ID == vehicleID)
            {
                return skin;
            }
        }

        return null;
    }

    /// <summary>
    /// The reverse of GetVehicleDescByID, matched on Name; with duplicate names, the earliest entry
    /// wins.
    /// </summary>
    public string GetVehicleIDByName(string name)
    {
        foreach (var skin in Vehicles)
        {
            if (skin.Name == name)
            {
                return skin.ID;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the track's SceneName for the given ID.
    /// </summary>
    public string GetTrackNameByID(string ID)
    {
        foreach (var track in Tracks)
        {
            if (track.ID == ID)
            {
                return track.SceneName;
            }
        }

        return null;
    }

    public TrackDesc GetTrackDescByID(string ID)
    {
        foreach (var desc in Tracks)
        {
            if (desc.ID == ID)
            {
                return desc;
            }
        }

        return null;
    }

    public TrackDesc GetTrackDescByName(string name)
    {
        foreach (var desc in Tracks)
        {
            if (desc.SceneName == name)
            {
                return desc;
            }
        }

        return null;
    }

    public void SetRandomVehicleDescToPlayerProfile()
    {
        PlayerProfile playerProfile = FindObjectOfType<PlayerProfile>();

        // The integer Random.Range excludes its maximum, so with 3 vehicles the index is 0, 1 or
        // 2; an empty list gives 0 and the indexer throws.
        int randomDescIndex = UnityEngine.Random.Range(0, Vehicles.Count);

        playerProfile.CurrentSelectedSkinID = Vehicles[randomDescIndex].ID;
    }
}
