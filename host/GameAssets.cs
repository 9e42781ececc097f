// The Resources assets: track, vehicle and pack descriptions under "Tracks", "Vehicles" and "Packs",
// with fixed IDs so the player's PlayerPrefs keep meaning across starts.
using System.Collections.Generic;
using StandIn;
using UnityEngine;

public static partial class GameAssets
{
    /// <summary>
    /// Filled in registration order. RegisterMore reads Tracks[0] and gives a skin to every entry
    /// in Vehicles, so both must be filled first.
    /// </summary>
    public static readonly List<TrackDesc> Tracks = new List<TrackDesc>();
    public static readonly List<VehicleDesc> Vehicles = new List<VehicleDesc>();

    public static void Register()
    {
        // Clearing keeps a repeated Register from stacking entries from an earlier call in these
        // lists.
        Tracks.Clear();
        Vehicles.Clear();
        // Desert Loop is added first, so it becomes Tracks[0], the track RegisterMore cuts to one
        // lap.
        Track("track-desert", "Desert Loop", "TrackDesert", 0, true);
        Track("track-harbour", "Harbour Run", "TrackHarbour", 150, false);
        Vehicle("vehicle-roadster", "Roadster", 0, true, 3, 3, 3);
        Vehicle("vehicle-buggy", "Buggy", 100, false, 2, 4, 3);
        Vehicle("vehicle-racer", "Racer", 300, false, 5, 2, 2);
        var pack = Engine.Asset(() => ScriptableObject.CreateInstance<PackDesc>());
        pack.name = "StarterPack";
        pack.ID = "pack-starter";
        // The pack takes copies made here, before RegisterWallet, so the wallet vehicles are not
        // in it. A later Clear also leaves the pack's lists intact.
        pack.Tracks = new List<TrackDesc>(Tracks);
        pack.Vehicles = new List<VehicleDesc>(Vehicles);
        Engine.RegisterAsset("Packs", pack);
        RegisterWallet();
        // This must run last, since it indexes Tracks[0] and would throw if no track had been
        // added.
        RegisterMore();
    }

    static partial void RegisterMore();

    static void Track(string id, string displayName, string scene, int cost, bool own)
    {
        var t = Engine.Asset(() => ScriptableObject.CreateInstance<TrackDesc>());
        t.name = displayName;
        // Every track is set to show in the store, and the asset name matches the display name.
        t.ID = id; t.DisplayName = displayName; t.SceneName = scene; t.Cost = cost; t.OwnFromBeginning = own; t.ShowInStore = true;
        Tracks.Add(t);
        Engine.RegisterAsset("Tracks", t);
    }

    static void Vehicle(string id, string displayName, int cost, bool own, int speed, int grip, int handling)
    {
        var v = Engine.Asset(() => ScriptableObject.CreateInstance<VehicleDesc>());
        v.name = displayName;
        v.ID = id; v.Name = displayName; v.Cost = cost; v.OwnFromBeginning = own; v.ShowInStore = true;
        v.SpeedParameter = speed; v.GripParameter = grip; v.HandlingParameter = handling;
        Vehicles.Add(v);
        Engine.RegisterAsset("Vehicles", v);
    }
}
