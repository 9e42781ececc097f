/*
 * Exposes AR session support, a coarse TrackingStatus and a single world anchor. Awake creates and
 * starts the camera subsystem and creates the reference point subsystem. Status maps the global
 * ARSubsystemManager state onto TrackingStatus, using m_hadTracking to tell first start-up from a
 * later loss of tracking. PlaceAnchor records a pose and registers a reference point. Each Update
 * latches m_hadTracking, refreshes the anchor pose through UpdateAnchorPose and moves
 * m_anchorTarget onto it, showing the target only once a reference point id is held.
 */
using UnityEngine;
using UnityEngine.Experimental.XR;
using UnityEngine.XR.ARFoundation;

public class ARSession : MonoBehaviour
{
    public enum TrackingStatus
    {
        Undefined,
        NotAvailable,
        Initializing,
        ExcessiveMotion,
        InsufficientFeatures,
        Normal
    }

    public bool Started { get { return m_started; } }
    /// <summary>
    /// Support requires a camera subsystem created in Awake, and the inspector flag
    /// ForceNotSupported overrides it to false.
    /// </summary>
    public bool Supported { get { return m_supported && !ForceNotSupported; } }
    public TrackingStatus Status
    {
        get {
            ARSystemState systemState = ARSubsystemManager.systemState;

            switch (systemState)
            {
            case ARSystemState.None:                return TrackingStatus.Undefined;
            case ARSystemState.Unsupported:         return TrackingStatus.NotAvailable;
            case ARSystemState.NeedsInstall:        return TrackingStatus.NotAvailable;
            case ARSystemState.Installing:          return TrackingStatus.NotAvailable;
            case ARSystemState.CheckingAvailability:
            case ARSystemState.Ready:
            // CheckingAvailability and Ready fall through to this case; once tracking has been
            // reached, returning to any of these states reports InsufficientFeatures rather than
            // Initializing.
            case ARSystemState.SessionInitializing: if (m_hadTracking) return TrackingStatus.InsufficientFeatures;
                                                    else               return TrackingStatus.Initializing;

            case ARSystemState.SessionTracking:
                var sessionState = ARSubsystemManager.sessionSubsystem.TrackingState;

                switch (sessionState)
                {
                case TrackingState.Unknown:     return TrackingStatus.Undefined;
                case TrackingState.Tracking:    return TrackingStatus.Normal;
                case TrackingState.Unavailable: return TrackingStatus.InsufficientFeatures;
                }
                // A session tracking state not matched above breaks out to the Undefined default
                // below.
                break;

            }

            return TrackingStatus.Undefined;
        }
    }

    public bool ForceNotSupported;

    private void Awake()
    {
        m_hadTracking = false;
        m_cameraSubsystem = ARSubsystemUtil.CreateCameraSubsystem();
        // Supported stays false when no camera subsystem could be created.
        if (m_cameraSubsystem != null)
        {
            m_cameraSubsystem.Start();
            m_supported = true;
        }

        m_refSystem = null;
        m_refSystem = ARSubsystemUtil.CreateReferencePointSubsystem();

        // InvalidId marks that no anchor has been registered; Update and UpdateAnchorPose both
        // test for it.
        m_anchorRefId = TrackableId.InvalidId;
    }

    public Matrix4x4 GetCameraProjection()
    {
        // With no camera subsystem the zero-initialised matrix is returned as is.
        var projection = new Matrix4x4();
        if (m_cameraSubsystem != null)
        {
            m_cameraSubsystem.TryGetProjectionMatrix(ref projection);
        }
        return projection;
    }

    public Quaternion GetCameraRotation()
    {
        // Requires a camera subsystem with a Camera assigned; unlike PlaceAnchor, these accessors
        // do not check for null.
        return m_cameraSubsystem.Camera.transform.rotation;
    }

    public Vector3 GetCameraPosition()
    {
        return m_cameraSubsystem.Camera.transform.position;
    }

    public void PlaceAnchor(Transform placement)
    {
        // The pose is stored before the checks, so GetAnchorPose returns the requested placement
        // even when registering a reference point does not happen.
        m_anchorPoseWorld = new Pose(placement.position, placement.rotation);

        if (m_cameraSubsystem == null) {
            Debug.LogWarning("[ARSession] Failed to place anchor, due to no camera subsystem.");
            return;
        }

        if (m_cameraSubsystem.Camera == null) {
            Debug.LogWarning("[ARSession] Failed to place anchor, due to no camera in camera subsystem.");
            return;
        }

        var cameraTransform = m_cameraSubsystem.Camera.transform;

        var anchorPoseLocal = cameraTransform.InverseTransformPose(m_anchorPoseWorld);
        anchorPoseLocal = m_anchorPoseWorld;
        // On success m_anchorRefId holds the new point's id, which lets Update start positioning
        // and showing m_anchorTarget.
        if (m_refSystem.TryAddReferencePoint(anchorPoseLocal.position, anchorPoseLocal.rotation, out m_anchorRefId))
        {
            Debug.Log("[ARSession] Anchor successfully placed.");
        }
    }

    public void UpdateAnchorPose()
    {
        if (m_refSystem == null) {
            return;
        }
        if (m_anchorRefId == TrackableId.InvalidId) {
            return;
        }

        ReferencePoint refPoint;
        // Each guard returns early and keeps the last stored pose, so the anchor holds still while
        // its reference point is missing or not tracking.
        if (!m_refSystem.TryGetReferencePoint(m_anchorRefId, out refPoint) ) {
            return;
        }

        if (refPoint.TrackingState != TrackingState.Tracking) {
            return;
        }

        // Because Update calls this every frame, this logs once per frame while the reference
        // point is tracking.
        Debug.Log("[ARSession] Anchor successfully updated.");

        var anchorPoseLocal = refPoint.Pose;

        var cameraTransform = m_cameraSubsystem.Camera.transform;
        m_anchorPoseWorld = cameraTransform.TransformPose(anchorPoseLocal);
        m_anchorPoseWorld = anchorPoseLocal;
    }

    public Pose GetAnchorPose()
    {
        return m_anchorPoseWorld;
    }

    private void Update()
    {
        ARSystemState systemState = ARSubsystemManager.systemState;
        // m_hadTracking acts as a latch: it is set once normal tracking is seen and never cleared
        // here, which lets Status report InsufficientFeatures instead of Initializing after
        // tracking drops.
        if (systemState == ARSystemState.SessionTracking)
        {
            var sessionState = ARSubsystemManager.sessionSubsystem.TrackingState;
            if (sessionState == TrackingState.Tracking)
            {
                m_hadTracking = true;
            }
        }

        UpdateAnchorPose();

        // The target follows the anchor pose only once a reference point id is held; until then it
        // is hidden each frame.
        if (m_anchorTarget != null && m_anchorRefId != TrackableId.InvalidId)
        {
            m_anchorTarget.position = m_anchorPoseWorld.position;
            m_anchorTarget.rotation = m_anchorPoseWorld.rotation;
            m_anchorTarget.gameObject.SetActive(true);
        }
        else if (m_anchorTarget != null)
        {
            m_anchorTarget.gameObject.SetActive(false);
        }
    }

    public bool EnableLightEstimation = true;
    private bool m_started;
    private bool m_supported;

    private XRCameraSubsystem m_cameraSubsystem;
    private XRReferencePointSubsystem m_refSystem;
    private TrackableId m_anchorRefId;
    private Pose m_anchorPoseWorld;
    public Transform m_anchorTarget;

    public bool m_hadTracking;
}
