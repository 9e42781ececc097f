// The AR rig and the place-AR step before a race. "AR" holds the ARSession (LocalPlayerProxy.AR), the point-cloud
// manager and the ARCameraTransform that maps the device's tracked camera, through the placement cube, into the
// track's ContentFrame for the content camera. "AR/Placement" runs while the place-AR start button shows: ARPlacement
// with its probe, the scale boost slider, ARSupportCheck and the table the device camera sees when there is no AR
// (its fake feature points). The start button anchors the placement cube ("AR/Anchor" follows the session's anchor).
// "AR/Tracking" is ARTrackingUI; "AR/VehicleIndicator" and "AR/CheckpointIndicator" point at the local car and its next
// checkpoint when they are off the content camera's view; "AR/Placement/PlacementDebug" draws the placement's
// histogram in development builds. The host's `ar` command plays the device (ARDevice; `--ar` starts with one).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.XR;
using UnityEngine.SpatialTracking;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;

public static partial class MainScene
{
    public static ARCameraTransform ARRig;

    public static void BuildAR(Button placeARStart)
    {
        var ar = Ui.Obj("AR");
        var rig = ARRig = ar.AddComponent<ARCameraTransform>();
        var session = Proxy.AR = rig.Session = ar.AddComponent<ARSession>();
        session.m_anchorTarget = Ui.Obj("Anchor", ar, false).transform;
        var cam = rig.TrackedARCamera = Ui.Obj("ARCamera", ar).AddComponent<Camera>();
        cam.gameObject.AddComponent<TrackedPoseDriver>();
        cam.fieldOfView = 50f;
        cam.transform.position = new Vector3(0f, 0.5f, -0.7f);
        cam.transform.rotation = Quaternion.Euler(55f, 0f, 0f);
        rig.TargetCamera = Ui.Obj("ContentCamera", ar).AddComponent<Camera>();
        rig.TargetCamera.tag = "MainCamera";

        var placement = rig.Placement = Ui.Obj("Placement", ar, false).AddComponent<ARPlacement>();
        placement.Session = session;
        placement.CloudManager = ar.AddComponent<ARPointCloudManager>();
        placement.TrackedARCamera = cam;
        placement.ContentCamera = rig.TargetCamera;
        placement.PlacementCubeProbe = Ui.Obj("Probe", ar, false);
        placement.PlacementCubeProbe.layer = LayerMask.NameToLayer("Ignore Raycast");
        placement.PlacementCubeProbe.AddComponent<BoxCollider>();
        placement.PlacementCube = rig.PlacementCube = Ui.Obj("PlacementCube", ar);
        var boost = Ui.Add<Slider>("ScaleBoost", placement.gameObject);
        boost.minValue = 1f;
        boost.maxValue = 3f;
        boost.onValueChanged.AddListener(placement.SetScaleBoost);
        placement.ScaleBoostTexts = new List<TextMeshProUGUI> { Ui.Label("Text", boost.gameObject, "1.0x") };
        placement.gameObject.AddComponent<ARSupportCheck>().Denied = Ui.Label("Denied", placement.gameObject, "AR is not supported on this device").gameObject;
        var table = Ui.Obj("Table", placement.gameObject).AddComponent<BoxCollider>();
        table.center = new Vector3(0f, -0.02f, 0.3f);
        table.size = new Vector3(1.6f, 0.04f, 1f);
        var placementDebug = Ui.Obj("PlacementDebug", placement.gameObject);
        placementDebug.AddComponent<DisableInRelease>();
        placementDebug.AddComponent<ARPlacementDebug>().placement = placement;

        Proxy.LocalVehicleIndicator = Indicator("VehicleIndicator", ar, rig.TargetCamera);
        Proxy.LocalCheckpointIndicator = Indicator("CheckpointIndicator", ar, rig.TargetCamera);
        Tutorial.GetComponent<TutorialProxyInMainScene>().ContentCamera = rig.TargetCamera;

        var ui = Ui.Obj("Tracking", ar).AddComponent<ARTrackingUI>();
        ui.Session = session;
        ui.StatusIcon = Ui.Add<Image>("Icon", ui.gameObject);
        ui.StatusText = Ui.Add<Text>("Status", ui.gameObject);
        ui.ContentCamera = rig.TargetCamera;
        ui.ContentCameraCoordsText = Ui.Add<Text>("Coords", ui.gameObject);
        ui.Feedback_NotAvailable = Ui.Label("NotAvailable", ui.gameObject, "AR is not available").gameObject;
        ui.Feedback_Initializing = Ui.Label("Initializing", ui.gameObject, "Starting AR...").gameObject;
        ui.Feedback_ExcessiveMotion = Ui.Label("ExcessiveMotion", ui.gameObject, "Move the device slower").gameObject;
        ui.Feedback_InsufficentFeatures = Ui.Label("InsufficientFeatures", ui.gameObject, "Point the camera at the table").gameObject;
        ui.Feedback_Normal = Ui.Label("Normal", ui.gameObject, "Tap start to place the track").gameObject;

        placeARStart.gameObject.AddComponent<ActivationProxy>().Target = placement.gameObject;
        placeARStart.onClick.AddListener(() => session.PlaceAnchor(placement.PlacementCube.transform));
    }

    // An OffscreenIndicator whose pointer shows, at the screen's edge, where its target lies off the camera's view.
    public static OffscreenIndicator Indicator(string name, GameObject parent, Camera camera)
    {
        var indicator = Ui.Obj(name, parent).AddComponent<OffscreenIndicator>();
        indicator.Camera = camera;
        indicator.OffscreenPointer = Ui.Add<RectTransform>("Pointer", indicator.gameObject).transform;
        return indicator;
    }

    // `ar state NAME` (an ARSystemState, or a TrackingState while the session tracks), `ar points X,Y,Z ...` (the
    // feature points the camera sees, session space), `ar pose X Y Z [PITCH YAW ROLL]` (the device camera's pose).
    public static string ARCommand(string args)
    {
        string[] a = args.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Func<string, float> f = s => float.Parse(s, CultureInfo.InvariantCulture);
        if (a.Length > 1 && a[0] == "state")
        {
            if (!Proxy.AR.Supported) return "no AR device (start the host with --ar)\n";
            if (Enum.TryParse(a[1], out ARSystemState state)) ARDevice.SystemState = state;
            else if (Enum.TryParse(a[1], out TrackingState tracking)) { ARDevice.SystemState = ARSystemState.SessionTracking; ARDevice.TrackingState = tracking; }
            else return "unknown AR state " + a[1] + "\n";
        }
        else if (a.Length > 0 && a[0] == "points") ARDevice.SetPointCloud(a.Skip(1).Select(p => p.Split(',')).Select(p => new Vector3(f(p[0]), f(p[1]), f(p[2]))));
        else if (a.Length > 3 && a[0] == "pose")
            ARDevice.CameraPose = new Pose(new Vector3(f(a[1]), f(a[2]), f(a[3])), a.Length > 6 ? Quaternion.Euler(f(a[4]), f(a[5]), f(a[6])) : Quaternion.identity);
        else return "usage: ar state NAME | ar points X,Y,Z ... | ar pose X Y Z [PITCH YAW ROLL]\n";
        return "";
    }
}
