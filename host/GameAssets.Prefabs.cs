// The prefabs: a skin per VehicleDesc (VehicleDesc.Prefab), the player's, the bots' and the results screen's vehicles
// (the last without car audio; Rigidbody, VehicleDrive with four suspensions and capsule colliders, aim, lap progress, power, skin swapper, effects;
// bots also AIControl and AIPowerControl), the arcade collectable and the PowerUpSystem; kept in statics for the
// scene builders. The first track is a one-lap sprint.
using StandIn;
using UnityEngine;

public static partial class GameAssets
{
    public const int VehicleLayer = 8;
    public static GameObject PlayerVehicle, BotVehicle, DisplayVehicle, Collectable;
    public static PowerUpSystem Powers;

    static partial void RegisterMore()
    {
        Tracks[0].Laps = 1;
        foreach (var v in Vehicles)
            v.Prefab = Skin(v.Name);
        Powers = PowerSystem();
        PlayerVehicle = Engine.CreatePrefab("PlayerVehicle", go =>
        {
            go.tag = VehicleDrive.SingleplayerVehicleTag;
            Vehicle(go).SetSavedDriveMode = true;
        });
        BotVehicle = Engine.CreatePrefab("BotVehicle", go =>
        {
            Vehicle(go);
            go.AddComponent<AIControl>();
            go.AddComponent<AIPowerControl>();
        });
        DisplayVehicle = Engine.CreatePrefab("DisplayVehicle", go => Vehicle(go, false).GetComponent<VehicleSkinSwapper>().SetSkinOnUpdate = false);
        Collectable = Engine.CreatePrefab("Collectable", go =>
        {
            var trigger = go.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = 1.5f;
            go.AddComponent<ArcadeCollectable>();
        });
    }

    static VehicleDrive Vehicle(GameObject go, bool audio = true)
    {
        var body = go.AddComponent<Rigidbody>();
        body.drag = 1f;
        body.angularDrag = 4f;
        var drive = go.AddComponent<VehicleDrive>();
        drive.SuspensionCastLayers = 1;
        drive.SuspensionLength = 0.4f;
        drive.SuspensionRadius = 0.2f;
        drive.CompressionForce = 25f;
        drive.aim = go.AddComponent<VehicleAim>();
        drive.aim.AimLayers = 1;
        drive.progress = go.AddComponent<VehicleLapProgress>();
        drive.ColliderCapsuleFwd = Capsule("ColliderFwd", go);
        drive.ColliderCapsuleBwd = Capsule("ColliderBwd", go);
        drive.ColliderCapsuleLft = Capsule("ColliderLft", go);
        drive.ColliderCapsuleRgt = Capsule("ColliderRgt", go);
        drive.SuspensionFwdLft = Suspension("SuspensionFwdLft", go, drive);
        drive.SuspensionFwdRgt = Suspension("SuspensionFwdRgt", go, drive);
        drive.SuspensionBwdLft = Suspension("SuspensionBwdLft", go, drive);
        drive.SuspensionBwdRgt = Suspension("SuspensionBwdRgt", go, drive);
        go.AddComponent<VehiclePower>().PowerSystem = Powers;
        go.AddComponent<VehicleSkinSwapper>().VehicleSkinParent = Ui.Obj("Skin", go).transform;
        go.AddComponent<VehicleEffects>();
        VehicleParts(go, drive);
        if (audio) MainScene.AddCarAudio(go);
        return drive;
    }

    static CapsuleCollider Capsule(string name, GameObject vehicle)
    {
        var go = Ui.Obj(name, vehicle);
        go.layer = VehicleLayer;
        return go.AddComponent<CapsuleCollider>();
    }

    static VehicleSuspension Suspension(string name, GameObject vehicle, VehicleDrive drive)
    {
        var suspension = Ui.Obj(name, vehicle).AddComponent<VehicleSuspension>();
        suspension.Vehicle = drive;
        return suspension;
    }
}
