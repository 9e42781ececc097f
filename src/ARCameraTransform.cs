/*
 * Drives TargetCamera from the tracked AR camera every frame, once every scene has finished
 * loading. The pose driver runs and the projection is copied only while session tracking is
 * normal. The pose can also be moved from the PlacementCube's frame into the ContentFrameCube's
 * frame, so the camera sees the content as placed in the room.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SpatialTracking;
using UnityEngine.SceneManagement;

public partial class ARCameraTransform : MonoBehaviour
{
    public bool TransformToContentFrameAlways = true;
    public bool TransformToContentFrameWhenPlaced = true;

    public ARSession Session;
    public ARPlacement Placement;
    public Camera TrackedARCamera;
    public Camera TargetCamera;
    public Text DebugLinkText;
    public GameObject ContentFrameCube;
    public GameObject PlacementCube;

    public void ToggleTransform()
    {
        // This flag only matters while TransformToContentFrameAlways is false.
        TransformToContentFrameWhenPlaced = !TransformToContentFrameWhenPlaced;
    }

    void Awake()
    {

    }

    private void OnEnable()
    {
        if(DebugLinkText)
        {
            DebugLinkText.text = "ARCameraTransform Active";
        }
    }

    void OnDisable()
    {
        if(DebugLinkText)
        {
            DebugLinkText.text = "ARCameraTransform Inactive";
        }
    }

    private void UpdateCameraTransform() 
    {
        // Placement counts as active only when its object is active in the hierarchy and the
        // component is enabled.
        bool placementActive = Placement.gameObject.activeInHierarchy && Placement.enabled;

        if (DebugLinkText)
        {
            DebugLinkText.text = ContentFrameCube != null ? "ContentFrameCube LINKED" : "ContentFrameCube MISSING";
            DebugLinkText.text +=  placementActive ? "   (Placement Active)" : "   (Placement Inactive)";
        }

        Vector3 pos = TrackedARCamera.transform.position;
        Quaternion rot = TrackedARCamera.transform.rotation;
        Vector3 scale = TrackedARCamera.transform.localScale;

        bool bIsSessionTracking = (Session.Status == ARSession.TrackingStatus.Normal);
        TrackedPoseDriver poseDriver = TrackedARCamera.GetComponent<TrackedPoseDriver> ();
        // The pose driver runs only during normal tracking, so the tracked camera's transform is
        // not driven otherwise.
        poseDriver.enabled = bIsSessionTracking;

        if (bIsSessionTracking)
        {
            // avoid clear flickering
            TargetCamera.projectionMatrix = Session.GetCameraProjection();
        }

		// follow ARCamera but remap coordinates from tracking space to our content space
        if (TargetCamera)
        {
            // Remaps either always, or with the WhenPlaced flag once placement is no longer
            // active.
            if((placementActive == false && TransformToContentFrameWhenPlaced) || TransformToContentFrameAlways)
            {
                if(ContentFrameCube)
                {
                    // The position is taken into PlacementCube local space and back out through
                    // ContentFrameCube, and the rotation swaps the placement rotation for the
                    // frame's; PlacementCube must be set whenever ContentFrameCube is.
                    pos = ContentFrameCube.transform.TransformPoint(PlacementCube.transform.InverseTransformPoint(pos));
                    rot = ContentFrameCube.transform.rotation * Quaternion.Inverse(PlacementCube.transform.rotation) * rot;

                    Vector3 placeScale = PlacementCube.transform.lossyScale;
                    Vector3 frameScale = ContentFrameCube.transform.lossyScale;

                    // Scale is divided by the placement scale and multiplied by the frame scale,
                    // so a camera scale of 1 with a placement cube at 2 and a frame at 1 becomes
                    // 0.5.
                    scale.x /= placeScale.x;
                    scale.y /= placeScale.y;
                    scale.z /= placeScale.z;

                    scale.x *= frameScale.x;
                    scale.y *= frameScale.y;
                    scale.z *= frameScale.z;
                }
           }

            TargetCamera.transform.position = pos;
            TargetCamera.transform.rotation = rot;
            TargetCamera.transform.localScale = scale;
        }
    }

    private static void SafeEnable(MonoBehaviour cmp, bool enabled)
    {
        if (cmp)
        {
            cmp.enabled = enabled;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Skips the whole update while any scene is still loading.
        for (int i = 0;i<SceneManager.sceneCount;i++)
        {
            if (SceneManager.GetSceneAt(i).isLoaded == false)
            {
                return;
            }
        }

        UpdateCameraTransform();
    }
}
