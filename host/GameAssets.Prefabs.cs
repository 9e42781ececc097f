// The prefabs: a skin per VehicleDesc (VehicleDesc.Prefab), the player's, the bots' and the results screen's vehicles
// (Rigidbody, VehicleDrive with four suspensions and capsule colliders, aim, lap progress, power, skin swapper, effects;
// car audio but on the results screen's; the player's aim line; bots also AIControl and AIPowerControl), the arcade
// collectable and the PowerUpSystem; kept in statics for the scene builders. The first track is a one-lap sprint.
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
            var drive = Vehicle(go);
            drive.SetSavedDriveMode = true;
            AimLine(drive);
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

    static VehicleDrive Vehicle(GameObject go, bool racing = true)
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
        if (racing) MainScene.AddCarAudio(go);
        return drive;
    }

    // The player's aim line (VehicleAimLine): the vehicle marker with its tip and the joystick arrow, the crosshair and
    // the line from the tip to it; the marker and crosshair change colour while driving.
    static void AimLine(VehicleDrive drive)
    {
        var line = Ui.Obj("AimLine", drive.gameObject).AddComponent<VehicleAimLine>();
        line.drive = drive;
        line.aim = drive.aim;
        line.VehicleMarker = Ui.Obj("Marker", line.gameObject).transform;
        line.VehicleMarkerArrowTip = Ui.Obj("Tip", line.VehicleMarker.gameObject).transform;
        line.VehicleMarkerArrowTip.localPosition = Vector3.forward;
        line.CrosshairArrowJoystick = Ui.Obj("JoystickArrow", line.VehicleMarker.gameObject, false).transform;
        line.CrosshairTransform = Ui.Obj("Crosshair", line.gameObject, false).transform;
        line.CrosshairInScene = Ui.Obj("InScene", line.CrosshairTransform.gameObject).transform;
        line.LineRend = Ui.Obj("Line", line.gameObject, false).AddComponent<LineRenderer>();
        line.LineRend.sharedMaterial = new Material(Shader.Find("AimLine"));
        line.RenderersThatChangesColorWhenDriving = new Renderer[] { Marker(line.VehicleMarker), Marker(line.CrosshairTransform) };
    }

    static Renderer Marker(Transform t)
    {
        var renderer = t.gameObject.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material(Shader.Find("Marker"));
        return renderer;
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
