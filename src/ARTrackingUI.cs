/*
 * Shows AR tracking state on screen each frame from an ARSession. It tints a status icon and
 * writes the status text, adding the raw system and session tracking states when a session
 * subsystem exists. It also prints the content camera position and activates the feedback object
 * matching Session.Status while deactivating the others. When the session is not supported, an
 * iPhone device build shows only the NotAvailable feedback, and any other platform, including the
 * editor, shows only Normal.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;

public partial class ARTrackingUI : MonoBehaviour
{
    public ARSession Session;

    public Text StatusText;
    public Image StatusIcon;

    public Text ContentCameraCoordsText;
    public Camera ContentCamera;

    public Color Color_Red;
    public Color Color_Orange;
    public Color Color_Yellow;
    public Color Color_Green;

    public GameObject Feedback_NotAvailable;
    public GameObject Feedback_Initializing;
    public GameObject Feedback_ExcessiveMotion;
    public GameObject Feedback_InsufficentFeatures;
    public GameObject Feedback_Normal;

    /// <summary>
    /// Sets default colours, with orange as (1, 0.502, 0, 1); serialized inspector values are
    /// applied after construction and replace these.
    /// </summary>
    public ARTrackingUI() {
        Color_Red    = Color.red;
        Color_Orange = new Color(255f/255f, 128f/255f, 0f/255f, 1f);
        Color_Yellow = Color.yellow;
        Color_Green  = Color.green;
    }

    private void EnableFeedbackForStatus(GameObject feedback, ARSession.TrackingStatus status)
    {
        // Each call re-reads Session.Status and tests it for equality, so at most one of the five
        // feedback objects is switched on per frame.
        SetActiveSafe(feedback, Session.Status == status);
    }

    private Color StatusColor
    {
        get
        {
            switch (Session.Status)
            {
            case ARSession.TrackingStatus.Undefined: return Color_Red;
            case ARSession.TrackingStatus.NotAvailable: return Color_Red;
            case ARSession.TrackingStatus.ExcessiveMotion: return Color_Orange;
            case ARSession.TrackingStatus.InsufficientFeatures: return Color_Orange;
            case ARSession.TrackingStatus.Initializing: return Color_Yellow;
            case ARSession.TrackingStatus.Normal: return Color_Green;
            }
            // Any status not listed falls back to red.
            return Color_Red;
        }
    }

    private void Update()
    {
        // Unity's object truth test treats a destroyed or unassigned session as absent, which
        // stops all updates.
        if (!Session) return;
        if (StatusIcon) StatusIcon.color = StatusColor;
        if (StatusText) {
            StatusText.text = Session.Status.ToString();
            if (ARSubsystemManager.sessionSubsystem != null)
            {
                // Replaces the plain status with a trace such as
                // "SessionTracking+Tracking=Normal".
                StatusText.text =
                    ARSubsystemManager.systemState.ToString() + "+" +
                    ARSubsystemManager.sessionSubsystem.TrackingState.ToString() + "=" +
                    Session.Status.ToString();
            }
        }

        if (ContentCamera && ContentCameraCoordsText) {
            // The "0.0" format gives one decimal per axis, for example (1.2, 0.0, -3.5).
            ContentCameraCoordsText.text = ContentCamera.transform.position.ToString("0.0");
        }

        if (Session.Supported) {
            EnableFeedbackForStatus(Feedback_NotAvailable,      ARSession.TrackingStatus.NotAvailable);
            EnableFeedbackForStatus(Feedback_Initializing,      ARSession.TrackingStatus.Initializing);
            EnableFeedbackForStatus(Feedback_ExcessiveMotion,   ARSession.TrackingStatus.ExcessiveMotion);
            EnableFeedbackForStatus(Feedback_InsufficentFeatures,ARSession.TrackingStatus.InsufficientFeatures);
            EnableFeedbackForStatus(Feedback_Normal,            ARSession.TrackingStatus.Normal);
        } else {
        	// The two checks together limit this branch to a device build on iPhone; the editor
        	// takes the else branch even when targeting iOS.
        	if (Application.platform == RuntimePlatform.IPhonePlayer && !Application.isEditor) {
        		SetActiveSafe(Feedback_NotAvailable,      true);
	            SetActiveSafe(Feedback_Initializing,      false);
	            SetActiveSafe(Feedback_ExcessiveMotion,   false);
	            SetActiveSafe(Feedback_InsufficentFeatures,false);
	            SetActiveSafe(Feedback_Normal,            false);
        	} else {
	            SetActiveSafe(Feedback_NotAvailable,      false);
	            SetActiveSafe(Feedback_Initializing,      false);
	            SetActiveSafe(Feedback_ExcessiveMotion,   false);
	            SetActiveSafe(Feedback_InsufficentFeatures,false);
	            SetActiveSafe(Feedback_Normal,            true);
			}
        }
    }

    private void SetActiveSafe(GameObject go, bool active)
    {
        // Unassigned feedback slots are skipped, so any of the five may be left empty in the
        // inspector.
        if (!go) return;
        go.SetActive(active);
    }
}
