// The vehicle lab, a developers' scene: a lab-mode vehicle on a ground plane with the orbit camera (right mouse
// button, wheel), skins from the Resources "Vehicles" prefabs, jump, bots made at the NetworkStartPosition and a
// debug line from that start to the vehicle.
using StandIn;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public static class VehicleLabScene
{
    public const string Name = "VehicleLab";

    public static void Register()
    {
        foreach (var v in GameAssets.Vehicles) Engine.RegisterAsset("Vehicles", v.Prefab);
        Engine.RegisterScene(Name, Build);
    }

    static void Build()
    {
        var ground = Ui.Obj("Ground");
        // The box is 1 high and centred at y = -0.5, so its top face lies at y = 0, and the
        // vehicle and the spawn, both at y = 0.5, start half a unit above it.
        ground.transform.position = Vector3.down * 0.5f;
        ground.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
        var spawn = Ui.Obj("Spawn");
        // The spawn lies 4 units along x from the vehicle's start at the origin.
        spawn.transform.position = new Vector3(4f, 0.5f, 0f);
        spawn.AddComponent<NetworkStartPosition>();

        var vehicle = Object.Instantiate(GameAssets.PlayerVehicle, Vector3.up * 0.5f, Quaternion.identity);
        vehicle.name = "Vehicle";
        var drive = vehicle.GetComponent<VehicleDrive>();
        drive.m_mode = VehicleDrive.Mode.Lab;
        var skins = vehicle.AddComponent<VehicleLabSkinSwapper>();
        // Transform.Find looks only at direct children, and it returns null when the prefab has no
        // child named "Skin".
        skins.VehicleSkinParent = vehicle.transform.Find("Skin");

        var camera = Ui.Obj("Camera");
        // Tagging it MainCamera is what makes Camera.main return this camera.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        var orbit = camera.AddComponent<VehicleLabCamera>();
        orbit.Target = vehicle.transform;
        MainScene.Overlay("DebugRender").AddComponent<DebugRender>().MaxLineCount = 100;
        var line = Ui.Obj("SpawnLine").AddComponent<DebugLinePositions>();
        line.FromPos = spawn.transform;
        line.ToPos = vehicle.transform;

        var ui = Ui.Obj("UI");
        var lab = ui.AddComponent<VehicleLabUI>();
        lab.Drive = drive;
        // Aim is taken from the same VehicleDrive, so the UI and the drive share one aim object.
        lab.Aim = drive.aim;
        lab.cam = orbit;
        // The impulse is scaled by the Rigidbody's mass, so applied as an impulse it gives a 5
        // units/s velocity change for any vehicle; a mass of 1200 gives 6000.
        lab.JumpImpulse = 5f * vehicle.GetComponent<Rigidbody>().mass;
        lab.DrivePanel = Ui.Obj("DrivePanel", ui);
        // The skin name is shown in a legacy UI Text, where Ui.Label makes TextMeshPro labels.
        skins.SkinNameText = Ui.Add<Text>("SkinName", ui);
        // These listeners point at components made above, so skins, lab and bots must exist before
        // their buttons are built.
        Ui.Button("NextSkin", ui, skins.NextSkin, "Next skin");
        Ui.Button("PreviousSkin", ui, skins.PreviousSkin, "Previous skin");
        Ui.Button("Jump", ui, lab.Jump1, "Jump");
        var bots = ui.AddComponent<VehicleLabAIInstantiator>();
        bots.BotPrefab = GameAssets.BotVehicle;
        Ui.Button("AddBot", ui, bots.CreateBot, "Add bot");
        Ui.Button("RemoveBot", ui, bots.RemoveBot, "Remove bot");
    }
}
