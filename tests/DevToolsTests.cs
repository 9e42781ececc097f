// Developer tools and samples: the vehicle lab, the debug overlays of a development build, spectator mode, the
// matchmaker debug screen and the Quickplay lobby's dev track picker against stubs/Services, the samples scene.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using StandIn;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;
using static TestHost;
using Object = UnityEngine.Object;

/// <summary>
/// xUnit creates a new instance for each test and disposes it afterward, so Dispose turns off the
/// debug-build flag and puts back the product name that Dev overwrote.
/// </summary>
public class DevToolsTests : IDisposable
{
    /// <summary>
    /// The name is read when the instance is constructed, before any test changes it, so Dispose
    /// can restore it.
    /// </summary>
    readonly string m_product = Engine.ProductName;
    public void Dispose() { Engine.IsDebugBuild = false; Engine.ProductName = m_product; }

    // A development build with a match name of its own (the service's matches are shared in the test process).
    static TestHost Dev(string scene = null)
    {
        Engine.IsDebugBuild = true;
        // The "N" format gives 32 hex digits with no hyphens, so each host gets a product name of
        // its own.
        Engine.ProductName = "Kart" + Guid.NewGuid().ToString("N");
        var h = new TestHost();
        // Opens the named dev scene through its DevTools button and waits for it to load.
        if (scene != null) h.Run("click DevTools/" + scene, "wait 0.5");
        return h;
    }

    /// <summary>
    /// Transform.Find returns null for a missing child, which would throw here before any assert
    /// runs.
    /// </summary>
    static GameObject Tool(string name) => MainScene.DevTools.transform.Find(name).gameObject;

    [Fact]
    public void VehicleLabSwapsSkinsJumpsOrbitsZoomsMakesBotsAndLinesTheSpawn()
    {
        var h = Dev(VehicleLabScene.Name);
        // Skins wrap around: Next goes from 0 to 1, and two Previous clicks go 1 to 0 to 2, so
        // there are three skins, and only one skin object exists at a time.
        Assert.Contains("\"[0] Roadster(Clone)\"", h.Run("show UI/SkinName"));
        Assert.Contains("\"[1] Buggy(Clone)\"", h.Run("click UI/NextSkin", "show UI/SkinName"));
        Assert.Contains("\"[2] Racer(Clone)\"", h.Run("click UI/PreviousSkin", "click UI/PreviousSkin", "show UI/SkinName"));
        Assert.Equal(1, GameObject.Find("Vehicle/Skin").transform.childCount);

        var mesh = GameObject.Find("DebugRender").GetComponent<MeshFilter>().sharedMesh;
        // Six indices are one quad of two triangles, with its four vertex colours running from
        // black at vertex 0 to white at vertex 3.
        Assert.Equal((6, Color.black, Color.white), (mesh.triangles.Length, mesh.colors[0], mesh.colors[3]));
        var vehicle = GameObject.Find("Vehicle").transform;
        float y = vehicle.position.y;
        h.Run("click UI/Jump", "wait 0.3");
        Assert.True(vehicle.position.y > y + 0.2f);

        var cam = Object.FindObjectOfType<VehicleLabCamera>();
        // While mouse button 1 is held, a 100 by 20 pixel drag orbits the camera to 100 and 25
        // degrees and hides the drive panel; releasing the button brings the panel back.
        Assert.DoesNotContain("DrivePanel", h.Run("mouse 500 500", "press 1", "mouse 600 520", "show UI"));
        Assert.Equal((100f, 25f), (cam.AngleH, cam.AngleV));
        Assert.Contains("DrivePanel", h.Run("release 1", "show UI"));
        h.Run("scroll 5");
        Assert.Equal(15f, cam.Distance);
        // A large negative scroll stops at a distance of 100 rather than going past it.
        h.Run("scroll -500");
        Assert.Equal(100f, cam.Distance);

        h.Run("click UI/AddBot", "click UI/AddBot", "wait 0.1");
        var bots = Object.FindObjectsOfType<AIControl>();
        Assert.Equal(2, bots.Length);
        Assert.All(bots, b => Assert.True((b.transform.position - GameObject.Find("Spawn").transform.position).magnitude < 0.5f));
        // Three clicks remove both bots; the third click, with no bot left, changes nothing.
        h.Run("click UI/RemoveBot", "click UI/RemoveBot", "click UI/RemoveBot");
        Assert.Empty(Object.FindObjectsOfType<AIControl>());
    }

    [Fact]
    public void DebugRenderBuildsLinesCirclesPointsAndFadingLinesEachFrame()
    {
        var h = Dev();
        var render = Tool("DebugRender");
        var mesh = render.GetComponent<MeshFilter>().sharedMesh;
        // The renderer stays inactive until something is drawn.
        Assert.False(render.activeSelf);
        DebugRender.DrawLine(Vector3.zero, Vector3.right, Color.red, 4f);
        DebugRender.DrawCircle(Vector3.forward * 5f, 1f, Color.green);
        DebugRender.DrawPoint(Vector3.up, Color.blue, 0.1f);
        h.Run("wait 0");
        Assert.True(render.activeSelf);
        // 1 line quad, 20 circle quads and 3 point quads make 24 quads of 6 indices each; with 4
        // vertices per quad, green starts at vertex 4 and blue at vertex 21 * 4.
        Assert.Equal((24 * 6, Color.red, Color.green, Color.blue), (mesh.triangles.Length, mesh.colors[0], mesh.colors[4], mesh.colors[21 * 4]));
        // Shapes drawn with no duration last a single frame, after which the mesh is empty and the
        // object is switched off again.
        h.Run("wait 0");
        Assert.Equal((0, false), (mesh.triangles.Length, render.activeSelf));

        // A line with a one-second duration stays and fades: halfway through, its alpha is between
        // 0.6 and 0.9, and after 1.1 s it is gone.
        DebugRender.DrawLine(new DebugRender.DebugLine { endWorld = Vector3.up, startColor = Color.white, endColor = Color.white, startWidthPx = 2f, endWidthPx = 2f, duration = 1f });
        h.Run("wait 0.5");
        Assert.Equal(6, mesh.triangles.Length);
        Assert.InRange(mesh.colors[0].a, 0.6f, 0.9f);
        h.Run("wait 0.6");
        Assert.Empty(mesh.triangles);
    }

    [Fact]
    public void DebugTextLabelsLastWhileRedrawnAndDotsMakeQuads()
    {
        var h = Dev();
        DebugText.DrawText("speed", "12 km/h", Vector3.up, Color.yellow, 0.05f);
        Assert.Contains("speed \"12 km/h\"", h.Run("show DevTools/DebugText"));
        // A label stays only while it is redrawn each frame; drawing the same key again updates
        // its text, and a frame without a redraw removes it.
        Assert.Equal(100, GameObject.Find("DevTools/DebugText/speed").GetComponent<TextMesh>().fontSize);
        DebugText.DrawText("speed", "13 km/h", Vector3.up, Color.yellow, 0.05f);
        Assert.Contains("speed \"13 km/h\"", h.Run("show DevTools/DebugText"));
        Assert.DoesNotContain("speed", h.Run("wait 0", "show DevTools/DebugText"));

        var dots = Tool("DebugDots");
        DebugDots.DrawDot(Vector3.zero, Color.red, 2f);
        h.Run("wait 0");
        var mesh = dots.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal((6, Color.red), (mesh.triangles.Length, mesh.colors[0]));
        var cam = Camera.main;   // a 2-pixel dot spans 2 pixels on the screen
        // A precision of 2 compares the two values rounded to two decimal places.
        Assert.Equal(2f, (cam.WorldToScreenPoint(mesh.vertices[1]) - cam.WorldToScreenPoint(mesh.vertices[0])).magnitude, 2);
        h.Run("wait 0");
        Assert.False(dots.activeSelf);
    }

    [Fact]
    public void OnScreenLogFiltersAndTrimsAndFpsCountsOnlyInDevelopmentBuilds()
    {
        var h = Dev();
        // Lines tagged Analytics are dropped, OSM lines are coloured yellow, and untagged lines
        // come after a bracketed prefix.
        Debug.Log("[Analytics] noise");
        Debug.Log("[OSM] state");
        Debug.Log("plain");
        var log = h.Run("wait 0", "show DevTools/Log");
        Assert.DoesNotContain("noise", log);
        Assert.Contains("<color=yellow>[OSM] state", log);
        Assert.Contains("] plain", log);
        // With a focus filter set, only lines containing "#" are kept and the log keeps the newest
        // ten: of the 12 lines logged, #2 to #11 remain.
        GameObject.Find("DevTools/Log").GetComponent<DebugLogOnScreen>().FocusFilter = new[] { "#" };
        for (int i = 0; i < 12; i++) Debug.Log("#" + i + ";");
        Debug.Log("unfocused");
        log = h.Run("wait 0", "show DevTools/Log");
        // Splitting on '#' gives one more piece than there are '#' characters, so this counts the
        // kept lines.
        Assert.Equal(10, log.Split('#').Length - 1);
        Assert.Contains("#11;", log);
        Assert.DoesNotContain("unfocused", log);
        Assert.Contains("FPS \"60\"", h.Run("show DevTools"));

        // Outside a development build the DevTools object is not active, so the dump reports no
        // active object.
        Engine.IsDebugBuild = false;
        Assert.Contains("no active object", new TestHost().Run("wait 0", "show DevTools"));
    }

    [Fact]
    public void SpectatorModeHidesRegisteredObjectsAndCheckpoints()
    {
        var h = Dev();
        var early = new GameObject("Early");
        // An object registered before spectator mode is switched on stays active, while one
        // registered afterward is disabled on the next frame.
        SpectatorMode.DisableObject(early);
        h.Run("click DevTools/SpectatorMode");
        Assert.True(SpectatorMode.IsEnabled);
        var aimLine = new GameObject("AimLine");
        SpectatorMode.DisableObject(aimLine);
        h.Run("wait 0");
        Assert.Equal((true, false), (early.activeSelf, aimLine.activeSelf));
        // Gates of a track loaded while spectating have their renderers turned off too.
        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("TrackDesert", UnityEngine.SceneManagement.LoadSceneMode.Additive);
        h.Run("wait 0.5");
        var gates = Object.FindObjectsOfType<Checkpoint>();
        Assert.Equal(4, gates.Length);
        Assert.All(gates, c => Assert.False(c.GetComponent<Renderer>().enabled));
    }

    /// <summary>
    /// Holds the port of the service most recently started; the tests read it after awaiting
    /// Service.
    /// </summary>
    static int s_port;
    /// <summary>
    /// Starts the services app on a free port, with any extra arguments; the callers dispose it
    /// with await using, which stops it at the end of the test.
    /// </summary>
    static async Task<WebApplication> Service(params string[] args)
    {
        s_port = TestHost.FreePort();
        var app = Services.Program.Build(args.Concat(new[] { "--port", s_port.ToString() }).ToArray());
        await app.StartAsync();
        return app;
    }

    [Fact]
    public async Task MatchmakerDebugCreatesAndListsMatchesOnTheService()
    {
        await using var app = await Service();
        var h = Dev(DevScenes.Matchmaker);
        var debug = Object.FindObjectOfType<MatchmakerDebug>();
        // Points the matchmaker at the local service instead of its configured address.
        debug.NetMan.matchMaker.baseUri = new Uri("http://127.0.0.1:" + s_port);
        // A match made on a device whose dates read day first is listed, with its age, on one whose dates read month first.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // CurrentCulture is process-wide state, so the finally block restores it for the tests
        // that run after this one.
        try
        {
            Assert.Empty(Errors(() =>
            {
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
                // The first click creates a match while dates are formatted day first; the second
                // click lists matches while they are formatted month first.
                h.Run("mouse 110 1890", "press 0", "release 0");
                Until(() => debug.LogText.text.Contains("Create Success."));
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                h.Run("mouse 110 1845", "press 0", "release 0");
                // The listing must report a nonzero count of matches and a nonzero count of
                // acceptable ones, so the match made under the other date format parses and is
                // kept.
                Until(() => Regex.IsMatch(debug.LogText.text, @"\[Page 0\] Recieved [1-9][0-9]* matches \([1-9][0-9]* acceptable\)\."));
                h.Run("wait 0.1");
            }));
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public async Task DevTrackSelectionListsBuildAndServerTracksAndPicksTheOnlineTrack()
    {
        // The data file lists a track bundle and its manifest; the picker must show only the
        // bundle.
        string data = Path.GetTempFileName(), picker = "AppState/Quickplay/Lobby/DevTrackSelection";
        File.WriteAllText(data, "{\"AssetBundlesRacebox\":{\"files\":[{\"filename\":\"trackcanyon\",\"url\":\"http://192.168.1.10:4040/trackcanyon\"},"
            + "{\"filename\":\"trackcanyon.manifest\",\"url\":\"http://192.168.1.10:4040/trackcanyon.manifest\"}]}}");
        await using var app = await Service("--data", data);
        // Maps the host and port used in the data file's URLs to the local service, so the
        // download requests reach it.
        Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "192.168.1.10:4040=127.0.0.1:" + s_port);
        try
        {
            var h = Dev();
            MainScene.NetMan.matchPort = s_port;
            // Waiting lets the start screens appear; accepting the EULA and disabling the tutorial
            // lets Multiplayer go straight to the Quickplay lobby.
            h.Run("wait 2.5", "click AppState/EULA/Accept");
            MainScene.Profile.DisableTutorial();
            h.Run("click AppState/Home/Multiplayer", "click AppState/Home/ModeConfirm/Start");
            // The emblem appears in slot 0 once the player has joined the lobby.
            Until(() => h.Run("show AppState/Quickplay/Lobby/Slot0").Contains("Emblem"));
            h.Run("click AppState/Quickplay/Lobby/DevTrackButton");
            Until(() => h.Run("show " + picker + "/ServerTracks").Contains("Text \"trackcanyon\""));
            var shown = h.Run("show " + picker);
            // The tracks built into the game are listed first and the server's tracks after them.
            Assert.Contains("BuildTracks\n    TrackButton(Clone)\n      Text \"TrackDesert\"\n    TrackButton(Clone)\n      Text \"TrackHarbour\"\n  ServerTracks\n", shown);
            Assert.DoesNotContain("manifest", shown);
            h.Run("click " + picker + "/ServerTracks/TrackButton(Clone)"); // no track of that name: the game's code throws, the run goes on
            // The second build track is the harbour, and picking it loads its scene.
            h.Run("click " + picker + "/BuildTracks/TrackButton(Clone)[1]");
            Until(() => SceneManager.GetSceneByName("TrackHarbour").IsValid());
        }
        finally
        {
            // Clears the host map, deletes the file, shuts down networking and resets the engine,
            // so later tests start from a clean state.
            Environment.SetEnvironmentVariable("UNITY_HOST_MAP", null);
            File.Delete(data);
            NetworkManager.Shutdown();
            Engine.Reset();
        }
    }

    [Fact]
    public void SamplesMoveInTheirBoxInstanceAndBlitThroughTheMaterial()
    {
        var h = Dev(DevScenes.Samples);
        var mover = GameObject.Find("Mover").transform;
        float moved = 0f;
        // Samples the mover every 0.25 s over 10 s. It must stay inside the box around (4, 1, 0),
        // with half-sizes 3.5, 1.5 and 3.5, yet move more than 0.5 from the centre at some point.
        for (int i = 0; i < 40; i++)
        {
            h.Run("wait 0.25");
            var d = mover.position - new Vector3(4f, 1f, 0f);
            Assert.True(Math.Abs(d.x) <= 3.5f && Math.Abs(d.y) <= 1.5f && Math.Abs(d.z) <= 3.5f); // Slerp's arcs bow a little past the box
            moved = Math.Max(moved, d.magnitude);
        }
        Assert.True(moved > 0.5f);
        var clones = Object.FindObjectsOfType<MeshRenderer>().Where(r => r.name == "Instance(Clone)").ToArray();
        Assert.Equal(1000, clones.Length);
        // Every clone must sit at a whole-number x from -5 to 4 and a y in [0, 10).
        Assert.Equal(1000, clones.Select(r => r.transform.position).Count(p => p.x >= -5 && p.x < 5 && p.y >= 0 && p.y < 10 && p.x == (int)p.x));
        var post = Object.FindObjectOfType<PostProcessExample>();
        // The post-process material is fed a render texture, and a PostProcessExample added with
        // no material switches itself off.
        Assert.IsType<RenderTexture>(post.PostProcessMat.mainTexture);
        Assert.False(new GameObject("NoMaterial").AddComponent<PostProcessExample>().enabled);
    }

    [Fact]
    public void SamplesHighlightUnderTheMouseAndShootBallsThatExpireWhileTheShieldRipples()
    {
        var h = Dev(DevScenes.Samples);
        var mat = GameObject.Find("Highlight").GetComponent<Renderer>().material;
        // The mouse over the object sets _Highlighted to 1, and moving away sets it back to 0.
        h.Run("mouse 291 960");
        Assert.Equal(1f, mat.GetFloat("_Highlighted"));
        h.Run("mouse 900 300");
        Assert.Equal(0f, mat.GetFloat("_Highlighted"));

        h.Run("mouse 706 1150", "press 0", "release 0", "wait 0.3");
        var ball = GameObject.Find("Ball(Clone)");
        // A click fires a ball, which after 0.3 s has moved past z = -9 and to positive x.
        Assert.True(ball.transform.position.z > -9f && ball.transform.position.x > 0f);

        // The ball hits the shield: a ripple where it hit, on the side facing the camera, for half a second.
        var ripple = GameObject.Find("Shield").GetComponent<Renderer>().material;
        h.Run("wait 0.5");
        Assert.True(ripple.GetFloat("_HitTime") > 0f && ripple.GetVector("_HitPosition").z < 0f);
        h.Run("wait 5");
        Assert.Null(GameObject.Find("Ball(Clone)"));
        // After five seconds the ball has expired and the ripple's hit time is back to 0.
        Assert.Equal(0f, ripple.GetFloat("_HitTime"));
    }
}
