// The wallet's vehicles, in the Resources "Vehicles" but out of the store's own list (not shown, never
// bought): the three NFT vehicles, whose ID is the asset description BlockchainManager looks up, and the kart every
// kitty drives (VehicleStoreUI.KittyDesc).
using StandIn;
using UnityEngine;

public static partial class GameAssets
{
    public static VehicleDesc KittyKart;

    static void RegisterWallet()
    {
        WalletVehicle("To The Moon Truck for Krystal Kart", "To The Moon Truck", 4, 3, 3);
        WalletVehicle("The I-van on Tech for Krystal Kart", "The I-van on Tech", 3, 4, 4);
        WalletVehicle("The Hodler for Krystal Kart", "The Hodler", 5, 3, 2);
        KittyKart = WalletVehicle("vehicle-kitty", "Kitty Kart", 3, 3, 4);
    }

    static VehicleDesc WalletVehicle(string id, string displayName, int speed, int grip, int handling)
    {
        var v = Engine.Asset(() => ScriptableObject.CreateInstance<VehicleDesc>());
        v.name = displayName;
        v.ID = id; v.Name = displayName; v.SpeedParameter = speed; v.GripParameter = grip; v.HandlingParameter = handling;
        v.Prefab = Skin(displayName);
        Engine.RegisterAsset("Vehicles", v);
        return v;
    }
}
