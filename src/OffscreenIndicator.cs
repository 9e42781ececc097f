using UnityEngine;
using UnityEngine.SceneManagement;

public class OffscreenIndicator : MonoBehaviour
{
    public Camera Camera;
    public Transform ObjectToTrack;

    public Transform OffscreenPointer;
    public float OffscreenPointerRotation;

    public Transform OffscreenIcon;

    private bool m_visible;
    private bool Visible
    {
        get { return m_visible; }
        set 
        {
            m_visible = value;
            OffscreenPointer.gameObject.SetActive(value);
            if (OffscreenIcon)
            {
                OffscreenIcon.gameObject.SetActive(value);
            }
        }
    }

    void OnEnable()
    {
        Visible = false;
    }

    void Update()
    {
        Visible = false;

        //Hide if not set to track a target
        if (!ObjectToTrack) return;

        //Get the points defining the frustum
        var planes = GeometryUtility.CalculateFrustumPlanes(Camera);

        var left = planes[0];
        var right = planes[1];
        var bottom = planes[2];
        var top = planes[3];

        var remappedPlanes = new Plane[] { left, right, bottom, top };

        //Reconstruct a ray from the camera to the target using the transform
        Vector3 cameraForward = Camera.transform.position + Camera.transform.forward * 0.1f;
        var toTarget = (ObjectToTrack.transform.position - cameraForward);
        var totalMagnitude = toTarget.magnitude;
        var normalized = toTarget / totalMagnitude;
        var ray = new Ray(cameraForward, normalized);

        var closestCollisionPoint = float.PositiveInfinity;
        var point = Vector3.zero;

        //Loop through boundaries of frustum, find if (and where) it intercepted the view vector
        for (int i = 0; i < remappedPlanes.Length; i++)
        {
            float t;
            bool hasIntersection = remappedPlanes[i].Raycast(ray, out t);

            //  Have to be infront and closer (to avoid duplicate triggers)
            if (hasIntersection && t < closestCollisionPoint && t < totalMagnitude)
            {
                var hit = ray.origin + ray.direction * t;
                closestCollisionPoint = t;
                point = hit;

                OffscreenPointer.gameObject.SetActive(true);
                Visible = true;
            }
        }

        if (!Visible) return;

        Vector3 offScreenPosition = Camera.WorldToScreenPoint(point);
        OffscreenPointer.position = offScreenPosition;

        //Get object screen position relative to center of screen (0,0)
        Vector3 centerScreen = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        Vector3 finalCalcScreenPos = offScreenPosition - centerScreen;

        //Get angle by arctangent of y/x 
        float angle = Mathf.Atan2(finalCalcScreenPos.y, finalCalcScreenPos.x) * Mathf.Rad2Deg;

        angle -= OffscreenPointerRotation; //Modify the facing angle for an offset if needed

        OffscreenPointer.rotation = Quaternion.Euler(new Vector3(0, 0, angle));

        if (OffscreenIcon)
        {
            OffscreenIcon.rotation = Quaternion.identity;
        }
    }
}
