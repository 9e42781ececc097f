/*
 * Drives the AR placement step of the campaign track select through the host's text commands, then
 * checks the placement cube, the two cameras and the tracking UI. Placing brings a fresh host to
 * the point where a track is chosen, optionally with a simulated device still initialising. The
 * tests then feed it tracking states, camera poses and feature-point clouds with "ar" commands.
 * Cube, ARCam and Bottom look up the rig on every access, so each read reflects the frame the last
 * Run left behind.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using Xunit;
using static TestHost;

public class ARTests
{
    /// <summary>
    /// Path prefix of the track select screen, reused for its track item, start and back buttons.
    /// </summary>
    const string Sel = "AppState/Campaign/TrackSelect";
    static Transform Cube => MainScene.ARRig.PlacementCube.transform;
    static Transform ARCam => MainScene.ARRig.TrackedARCamera.transform;
    /// <summary>
    /// World height of the cube's underside: centre minus half its height. For example, centre 0.15
    /// and scale 0.5 give -0.1, the table height the point-cloud test expects.
    /// </summary>
    static float Bottom => Cube.position.y - Cube.localScale.y / 2;
    // A table top at height y seen by the device camera: a grid of feature points.
    static string Points(float y) => "ar points " + string.Join(" ", Enumerable.Range(0, 117).Select(i => System.FormattableString.Invariant($"{(i % 9 - 4) * 0.05f},{y},{(i / 9 - 10) * 0.05f}")));

    // The track select with a track chosen, its start button showing: the place-AR step runs.
    static TestHost Placing(bool device)
    {
        // The main scene is loaded by hand so that, for a device, the simulated AR state is
        // already SessionInitializing when the scene starts. With device false the state is left
        // as it is.
        var h = new TestHost(loadMain: false);
        if (device) ARDevice.SystemState = ARSystemState.SessionInitializing;
        Engine.LoadScene(MainScene.Name);
        h.Run("wait 2.5", "click AppState/EULA/Accept");
        // Without this, Singleplayer would first run the tutorial scene, as AppFlowTests shows for
        // a first start.
        MainScene.Profile.DisableTutorial();
        // Selecting the first listed track shows the start button, and the short wait lets the
        // placement step begin before the test reads it.
        h.Run("click AppState/Home/Singleplayer", "click " + Sel + "/Scroller/TrackItem(Clone)/Select", "wait 0.1");
        return h;
    }

    [Fact]
    public void WithoutARThePlacementStandsTheCubeOnTheTableFromFakeFeaturePointsAndTheBoostScalesIt()
    {
        var h = Placing(false);
        // Before any input the boost reads 1. With no AR system the status is NotAvailable, while
        // the feedback still asks to tap start.
        Has(h.Run("show AR"), "Probe", "ScaleBoost =1", "Text \"1.0x\"", "Status \"NotAvailable\"", "Normal \"Tap start");
        float size = Cube.localScale.x, bottom = Bottom;
        Assert.Equal(0f, bottom, 0.05f);
        Has(h.Run("type AR/Placement/ScaleBoost 2", "wait 0.1", "show AR/Placement"), "Text \"2.0x\"");
        // Doubling the boost doubles the cube's size while its bottom stays put, so it grows
        // upward off the table rather than about its centre.
        Assert.Equal(2 * size, Cube.localScale.x, 3);
        Assert.Equal(bottom, Bottom, 3);
        Assert.DoesNotContain("Denied", h.Run("show AR/Placement"));
        // Leaving the track select removes the probe from the AR object.
        Assert.DoesNotContain("Probe", h.Run("click " + Sel + "/BackButton", "show AR"));
    }

    [Fact]
    public void WithADeviceThePlacementFollowsThePointClouds()
    {
        var h = Placing(true);
        // Each new cloud moves the cube, so its bottom sits on the latest table height, first -0.1
        // and then -0.3.
        h.Run("ar state Tracking", Points(-0.1f), "wait 0.1");
        Assert.Equal(-0.1f, Bottom, 2);
        h.Run(Points(-0.3f), "wait 0.1");
        Assert.Equal(-0.3f, Bottom, 2);

        // A cube just past the device's near plane grows toward the device only as far as that plane.
        h.Run("ar pose 0 0.4 -0.6 0 0 0", "wait 0.1");
        // The requested scale is 1 and the pivot lies 0.05 past the near plane along the camera's
        // view, so the expected scale is 0.05, the gap between them.
        var cam = MainScene.ARRig.TrackedARCamera;
        var helper = new ARPlacementHelper(cam);
        var pivot = cam.transform.position + cam.transform.forward * (cam.nearClipPlane + 0.05f);
        Assert.Equal(0.05f, helper.CalculateExpandedCubeScale(pivot, helper.GetPlacementRotation(), 1f), 3);
    }

    [Fact]
    public void WhileTrackingTheContentCameraFollowsTheDeviceThroughThePlacedCubeIntoTheContentFrameAndTheStartAnchorsIt()
    {
        var h = Placing(true);
        var content = MainScene.ARRig.TargetCamera;
        // The pose gives a position and three angles, and the position is expected on the tracked
        // camera unchanged.
        h.Run("ar state Tracking", "ar pose 0 0.4 -0.6 50 0 0", Points(-0.1f), "wait 0.1");
        Assert.Equal(new Vector3(0f, 0.4f, -0.6f), ARCam.position);
        // The content camera is expected to share the device camera's projection.
        Assert.Equal(MainScene.ARRig.TrackedARCamera.projectionMatrix, content.projectionMatrix);
        // After start and the countdown wait, the race shows its single lap and the anchor sits at
        // the cube's position.
        Has(h.Run("click " + Sel + "/StartButton", "wait 5.2", "show AppState/Campaign/Race"), "Lap \"Lap 1/1\"");
        Has(h.Run("where AR/Anchor"), "AR/Anchor at " + Cube.position);
        Assert.Equal(Cube.position, MainScene.Proxy.AR.GetAnchorPose().position);
        var frame = MainScene.ARRig.ContentFrameCube.transform;
        // The empty first entry only waits, so the mapping is checked at the current pose and
        // again after a new one. The content camera must sit in the content frame, to within a
        // millimetre, where the device camera sits relative to the cube, and it must face the
        // matching way.
        foreach (var pose in new[] { "", "ar pose 0.1 0.5 -0.5 45 10 0" })
        {
            h.Run(pose, "wait 0.1");
            Assert.True((frame.InverseTransformPoint(content.transform.position) - Cube.InverseTransformPoint(ARCam.position)).magnitude < 0.001f);
            Assert.True((content.transform.forward - frame.rotation * Quaternion.Inverse(Cube.rotation) * ARCam.forward).magnitude < 0.001f);
        }
        // Once tracking is unavailable a new pose is ignored, so the camera keeps the last tracked
        // position.
        h.Run("ar state Unavailable", "ar pose 0 1 -1", "wait 0.1");
        Assert.Equal(new Vector3(0.1f, 0.5f, -0.5f), ARCam.position);
    }

    [Fact]
    public void TrackingUIShowsTheColourTextAndFeedbackOfEachTrackingStatus()
    {
        var h = Placing(true);
        // Feedback labels that can be shown under a status. Each case expects exactly one of them,
        // except the Unknown case, which expects none.
        string[] feedbacks = { "NotAvailable \"", "Initializing \"", "InsufficientFeatures \"", "Normal \"" };
        // Each case holds the command, the status text (system state plus tracking state giving a
        // result), the start of the feedback and the icon colour. The empty first command keeps
        // the SessionInitializing state that Placing set.
        foreach (var (cmd, status, feedback, color) in new[] {
            ("", "SessionInitializing+Tracking=Initializing", "Initializing \"Starting AR", Color.yellow),
            ("ar state Tracking", "SessionTracking+Tracking=Normal", "Normal \"Tap start", Color.green),
            ("ar state Unavailable", "SessionTracking+Unavailable=InsufficientFeatures", "InsufficientFeatures \"Point the camera", new Color(1f, 128f / 255f, 0f)),
            ("ar state NeedsInstall", "NeedsInstall+Unavailable=NotAvailable", "NotAvailable \"AR is not", Color.red),
            ("ar state Unknown", "SessionTracking+Unknown=Undefined", null, Color.red) })
        {
            var shown = h.Run(cmd, "show AR/Tracking");
            Has(shown, "Status \"" + status + "\"", "Icon " + color);
            Assert.Equal(feedback == null ? 0 : 1, feedbacks.Count(shown.Contains));
            if (feedback != null) Assert.Contains(feedback, shown);
        }
    }
}
