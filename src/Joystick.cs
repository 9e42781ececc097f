/*
 * Turns pointer presses and drags on a UI background into a stick vector no longer than 1, read
 * through Horizontal, Vertical and Direction, and moves the handle to match. Press and release
 * also call DrivePressed or DriveReleased on PlayerProxy, or on Drive when there is no proxy.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Joystick : MonoBehaviour, IDragHandler, IPointerUpHandler, IPointerDownHandler
{
    public LocalPlayerProxy PlayerProxy;
    public VehicleDrive Drive;
    public RectTransform background;
    public RectTransform handle;
    
    [Range(0.0f, 2.0f)]
    public float handleLimit = 1.0f;

    Vector2 joystickPosition = Vector2.zero;
    Camera cam = new Camera();
    protected Vector2 inputVector = Vector2.zero;
    public float Horizontal { get { return inputVector.x; } }
    public float Vertical { get { return inputVector.y; } }
    public Vector2 Direction { get { return new Vector2(Horizontal, Vertical); } }

    void Start()
    {
        if (PlayerProxy == false)
        {
            PlayerProxy = FindObjectOfType<LocalPlayerProxy>();
        }
        // The background's screen position is taken once here, and OnDrag measures every offset
        // from it.
        joystickPosition = RectTransformUtility.WorldToScreenPoint(cam, background.position);
    }


    public void OnDrag(PointerEventData eventData)
    {
        Vector2 pos = eventData.position - joystickPosition;
        // The radius is half the background width. At width 200, a pointer 50 px right gives
        // (0.5,0), and one 300 px right clamps to (1,0).
        inputVector = (pos.magnitude > background.sizeDelta.x / 2f) ? pos.normalized : pos / (background.sizeDelta.x / 2f);
        handle.anchoredPosition = (inputVector * background.sizeDelta.x / 2f) * handleLimit;
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        if (PlayerProxy != null)
        {
            PlayerProxy.DrivePressed();
        }
        else if (Drive != null)
        {
            Drive.DrivePressed();
        }

        // Applies the touch point at once, before any drag event arrives.
        OnDrag(eventData);
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        if (PlayerProxy != null)
        {
            PlayerProxy.DriveReleased();
        }
        else if (Drive != null)
        {
            Drive.DriveReleased();
        }

        inputVector = Vector2.zero;
        handle.anchoredPosition = Vector2.zero;
    }
}
