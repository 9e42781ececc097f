// The power-ups and vehicle visuals: the PowerUpSystem (its power tables by vehicle count and race place,
// each power with a sprite and a prefab), a skin prefab per vehicle (painted body hanging on the suspension and
// wiggling, painted rolling wheels, the front ones turning, an X-ray copy of each painted part) and the vehicle parts
// for hits and looks (VehicleCollision's ground/wall/opponent descs, drift particles, drop shadow).
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using static PowerUpSystem;

public static partial class GameAssets
{
    /// <summary>
    /// Used as a bit mask as 1 &lt;&lt; WallLayer, which is 512; the hook and VehicleCollision's
    /// Wall desc select only this layer with it.
    /// </summary>
    public const int WallLayer = 9;

    // The leader gets powers for behind and itself, the last for ahead and itself, the others any.
    static PowerUpSystem PowerSystem()
    {
        var system = Engine.Asset(() => ScriptableObject.CreateInstance<PowerUpSystem>());
        var finder = new List<PowerVehicleAmountSettings>();
        // Builds one settings entry per race size from 1 to 4 vehicles. For each size there is one
        // entry per place, from 1 up to that size.
        for (int count = 1; count <= 4; count++)
        {
            var places = new List<PowerDirectionSettings>();
            for (int place = 1; place <= count; place++)
                places.Add(new PowerDirectionSettings { RacePlace = place, AvailablePowerDirections = new List<PowerDirection>(place == 1 ? new[] { PowerDirection.Back, PowerDirection.Neutral }
                    : place == count ? new[] { PowerDirection.Forward, PowerDirection.Neutral } : new[] { PowerDirection.Forward, PowerDirection.Neutral, PowerDirection.Back }) });
            finder.Add(new PowerVehicleAmountSettings { VehicleAmount = count, PowerDirectionOnPlacement = places });
        }
        system.PowersComp = new PowerUpComposition { PowerFinder = finder, Powers = new List<PowerUpSettings>
        {
            Power("SpeedBoost", PowerRegister.SpeedBoost, PowerDirection.Neutral, go => go.AddComponent<SpeedBoost>()),
            Power("Shield", PowerRegister.Shield, PowerDirection.Neutral, go => { Trigger<SphereCollider>(go).radius = 1.2f; go.AddComponent<Shield>(); }),
            Power("EMPBomb", PowerRegister.EMPBomb, PowerDirection.Back, go =>
            {
                // The EMP prefab sits 2 units behind and 0.3 above its parent when instantiated
                // under one.
                go.transform.localPosition = new Vector3(0f, 0.3f, -2f);
                Trigger<SphereCollider>(go).radius = 0.6f;
                go.AddComponent<EMPBomb>().ImpactEffect = Effect("EMPImpact");
            }),
            Power("ForwardAreaSlower", PowerRegister.Slower, PowerDirection.Forward, go =>
            {
                var area = Trigger<BoxCollider>(go);
                area.center = new Vector3(0f, 0.5f, 4f);
                // The centre is 4 ahead and the size is 8 long, so the trigger box spans z 0 to 8,
                // x −2 to 2 and y −0.5 to 1.5 in front of the power's origin.
                area.size = new Vector3(4f, 2f, 8f);
                go.AddComponent<ForwardAreaSlower>();
            }),
            Power("ProjectileKnockUpAttack", PowerRegister.Slower, PowerDirection.Forward, go =>
            {
                go.transform.localPosition = Vector3.up * 0.5f;
                Trigger<SphereCollider>(go).radius = 0.3f;
                go.AddComponent<ProjectileKnockUpAttack>().ImpactEffectPrefab = Effect("KnockUpImpact");
            }),
            Power("HookAttack", PowerRegister.Slower, PowerDirection.Forward, go =>
            {
                var hook = go.AddComponent<HookAttack>();
                hook.HookLine = go.AddComponent<LineRenderer>();
                hook.HookLayerMask = 1 << WallLayer;
                hook.HookStart = Ui.Obj("HookStart", go).transform;
                hook.HookStart.localPosition = new Vector3(0f, 0.3f, 0.5f);
                // HookEnd is left at the prefab's origin; only HookStart gets an offset, 0.5 ahead
                // and 0.3 up.
                hook.HookEnd = Ui.Obj("HookEnd", go).transform;
            }),
        } };
        return system;
    }

    // The ID is the name, the same in every player's process (online races send it).
    static PowerUpSettings Power(string name, PowerRegister power, PowerDirection direction, Action<GameObject> build)
    {
        var sprite = Sprite.Create(null, default, default);
        // The sprite carries the power's name, which is what Commands.Show prints between < > for
        // an Image showing it.
        sprite.name = name;
        return new PowerUpSettings { ID = name, Power = power, DirectionOfPower = direction, Sprite = sprite, Prefab = Engine.CreatePrefab(name, build) };
    }

    /// <summary>
    /// Adds a collider of type T and marks it a trigger, so it reports overlaps instead of pushing
    /// bodies apart.
    /// </summary>
    static T Trigger<T>(GameObject go) where T : Collider
    {
        var collider = go.AddComponent<T>();
        collider.isTrigger = true;
        return collider;
    }

    static GameObject Effect(string name) => Engine.CreatePrefab(name, go =>
    {
        var main = go.AddComponent<ParticleSystem>().main;
        main.duration = 1f;
    });

    /// <summary>
    /// The wheel loop decodes i. i &lt; 2 means front and even i means left, giving 0 FrontLeft at
    /// (−0.3, 0.15, 0.35) through 3 RearRight at (0.3, 0.15, −0.35). Only the two front wheels get
    /// VehicleSkinTurning.
    /// </summary>
    static GameObject Skin(string name) => Engine.CreatePrefab(name, go =>
    {
        go.AddComponent<VehicleSkin>();
        go.AddComponent<XRayClone>().XRayMat = new Material(Shader.Find("XRay"));
        var body = Ui.Obj("Body", go);
        body.transform.localPosition = Vector3.up * 0.3f;
        Paint(body);
        body.AddComponent<VehicleSkinSuspended>();
        body.AddComponent<VehicleSkinWiggle>();
        for (int i = 0; i < 4; i++)
        {
            var wheel = Ui.Obj((i < 2 ? "Front" : "Rear") + (i % 2 == 0 ? "Left" : "Right") + "Wheel", go);
            wheel.transform.localPosition = new Vector3(i % 2 == 0 ? -0.3f : 0.3f, 0.15f, i < 2 ? 0.35f : -0.35f);
            Paint(wheel);
            if (i < 2) wheel.AddComponent<VehicleSkinTurning>();
            wheel.AddComponent<VehicleSkinRolling>();
        }
    });

    /// <summary>
    /// Each call creates a new Material, so every painted part owns its own instance rather than
    /// sharing one.
    /// </summary>
    static void Paint(GameObject go) => go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Vehicle"));

    static void VehicleParts(GameObject go, VehicleDrive drive)
    {
        var hits = go.AddComponent<VehicleCollision>();
        // The masks are 1 for layer 0 (ground), 512 for WallLayer and 256 for VehicleLayer 8. All
        // three descs get the same 0.5 to 5 impulse range.
        foreach (var (desc, layers) in new[] { (hits.Ground, 1), (hits.Wall, 1 << WallLayer), (hits.Opponent, 1 << VehicleLayer) })
        {
            desc.layers = layers;
            desc.impulseMin = 0.5f;
            desc.impulseMax = 5f;
        }
        var drift = Ui.Obj("DriftParticles", go).AddComponent<ParticleSystem>();
        drift.gameObject.AddComponent<VehicleParticles>();
        var drop = Ui.Obj("DropSpot", go).AddComponent<VehicleDropSpot>();
        // The drop spot aims with the vehicle's own VehicleAim. Its blob projector hangs 1 unit
        // above it.
        drop.aim = drive.aim;
        drop.DropTransform = drop.transform;
        drop.BlobProjector = Ui.Obj("Blob", drop.gameObject).AddComponent<Projector>();
        drop.BlobProjector.transform.localPosition = Vector3.up;
    }
}
