// The developers' scenes besides the vehicle lab: the samples (moving object, GPU instancing, post-process camera,
// mouse-over highlight, force shield with a ball shooter on Fire1) and the matchmaker debug screen (its GUI buttons:
// "Create Match" at screen 110 1890, "List Matches" at 110 1845).
using StandIn;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Registers the two developer scenes by name with Engine; nothing is built here, since each
/// builder is only handed over as a callback for its scene name.
/// </summary>
public static class DevScenes
{
    /// <summary>
    /// The scene names that Register files the builders under, so loading either scene needs
    /// exactly these strings.
    /// </summary>
    public const string Samples = "Samples", Matchmaker = "MatchmakerDebug";

    public static void Register()
    {
        Engine.RegisterScene(Samples, BuildSamples);
        Engine.RegisterScene(Matchmaker, BuildMatchmaker);
    }

    static void BuildSamples()
    {
        // The camera is tagged MainCamera so that Camera.main resolves to it, which
        // Commands.ScreenPosition uses to turn a world position into the screen point of a click.
        var camera = Ui.Obj("Camera");
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0f, 1f, -10f);
        camera.AddComponent<Camera>();
        camera.AddComponent<PostProcessExample>().PostProcessMat = new Material(Shader.Find("Samples/PostProcess"));
        var shooter = camera.AddComponent<ValraTix.ForceShieldShootBall>();
        shooter.origshoot = camera.transform;
        // The shooter's bullet field takes the Ball prefab's Rigidbody, so the build callback has
        // to add a Rigidbody or this GetComponent yields null.
        shooter.bullet = Engine.CreatePrefab("Ball", go =>
        {
            go.AddComponent<Rigidbody>();
            go.AddComponent<SphereCollider>().radius = 0.2f;
            go.AddComponent<ValraTix.ForceShieldDestroyBall>();
        }).GetComponent<Rigidbody>();

        var mover = Ui.Obj("Mover");
        mover.transform.position = new Vector3(4f, 1f, 0f);
        mover.AddComponent<SimpleMoveExample>();
        var instancing = Ui.Obj("Instancing").AddComponent<SimpleGPUInstancingExample>();
        instancing.InstancedMaterial = new Material(Shader.Find("Samples/Instanced"));
        // The callback reads instancing.InstancedMaterial when it runs, so it depends on the
        // assignment above having happened first; the prefab then shares that one material object.
        instancing.Prefab = Engine.CreatePrefab("Instance", go => go.AddComponent<MeshRenderer>().sharedMaterial = instancing.InstancedMaterial).transform;

        var cube = Ui.Obj("Highlight");
        cube.transform.position = new Vector3(-1.5f, 1f, 0f);
        // The box collider gives the highlight cube something for the pointer to hit.
        cube.AddComponent<BoxCollider>();
        cube.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("TormeNia/Highlight"));
        cube.AddComponent<TormeNia.highlightAnimated>();
        var shield = Ui.Obj("Shield");
        shield.transform.position = new Vector3(1.5f, 1f, 5f);
        shield.AddComponent<SphereCollider>().radius = 2f;
        shield.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("ValraTix/ForceShield"));
        shield.AddComponent<ValraTix.ForceShieldImpactDetection>();
    }

    static void BuildMatchmaker()
    {
        var go = Ui.Obj("Matchmaker");
        // The NetworkManager and the Log text sit on the same Matchmaker object as the debug
        // component that references them.
        var debug = go.AddComponent<MatchmakerDebug>();
        debug.NetMan = go.AddComponent<NetworkManager>();
        debug.LogText = Ui.Add<Text>("Log", go);
    }
}
