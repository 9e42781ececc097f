// Stand-in for UnityEngine.Input (Unity is not here): static input state. The host and tests set it through the
// stand-in-only Set* methods; the engine loop calls the stand-in-only EndFrame() after each frame, so the
// ...Down edges last one frame and touches move on (Began/Moved become Stationary, Ended/Canceled go away);
// the loop also sends OnMouseEnter / OnMouseExit as the mouse moves over colliders.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
        static readonly bool[] s_mouseHeld = new bool[3], s_mouseDown = new bool[3];
        static readonly List<Touch> s_touches = new List<Touch>();

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static int touchCount => s_touches.Count;
        public static Touch[] touches => s_touches.ToArray();

        public static Touch GetTouch(int index) => s_touches[index];
        public static bool GetKeyDown(KeyCode key) => s_keysDown.Contains(key);
        public static bool GetMouseButton(int button) => button >= 0 && button < 3 && s_mouseHeld[button];
        public static bool GetMouseButtonDown(int button) => button >= 0 && button < 3 && s_mouseDown[button];

        // Unity's default Input Manager buttons.
        public static bool GetButtonDown(string buttonName)
        {
            switch (buttonName)
            {
                case "Fire1": return GetMouseButtonDown(0) || GetKeyDown(KeyCode.LeftControl);
                case "Jump": return GetKeyDown(KeyCode.Space);
                case "Submit": return GetKeyDown(KeyCode.Return);
                case "Cancel": return GetKeyDown(KeyCode.Escape);
                default: return false;
            }
        }

        // Stand-in only: a key goes down this frame.
        public static void SetKeyDown(KeyCode key) => s_keysDown.Add(key);

        // Stand-in only: mouse position, a button pressed or released (a press is a Down edge this frame), scroll.
        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetMouseButton(int button, bool pressed)
        {
            if (pressed && !s_mouseHeld[button]) s_mouseDown[button] = true;
            s_mouseHeld[button] = pressed;
        }
        public static void SetMouseScrollDelta(Vector2 delta) => mouseScrollDelta = delta;

        // Stand-in only: one finger's touch begins, moves or ends at a screen position (a new finger is added).
        public static void SetTouch(int fingerId, TouchPhase phase, Vector2 position)
        {
            int i = s_touches.FindIndex(t => t.fingerId == fingerId);
            var touch = new Touch { fingerId = fingerId, phase = phase, position = position };
            if (i < 0) s_touches.Add(touch);
            else s_touches[i] = touch;
        }

        // Stand-in only (engine loop, before Update): when the mouse moved onto or off a collider (a ray from the main
        // camera), OnMouseExit goes to the one it left and OnMouseEnter to the one under it.
        static Collider s_mouseOver;
        static Vector3? s_mouseOverAt;
        internal static void UpdateMouseOver()
        {
            if (s_mouseOverAt == mousePosition) return;
            s_mouseOverAt = mousePosition;
            Camera cam = Camera.main;
            Collider hit = null;
            if (cam != null && Physics.Raycast(cam.ScreenPointToRay(mousePosition), out RaycastHit info, cam.farClipPlane, ~0)) hit = info.collider;
            if (hit == s_mouseOver) return;
            if (s_mouseOver) s_mouseOver.gameObject.SendMessage("OnMouseExit", null, SendMessageOptions.DontRequireReceiver);
            s_mouseOver = hit;
            if (hit) hit.gameObject.SendMessage("OnMouseEnter", null, SendMessageOptions.DontRequireReceiver);
        }

        // Stand-in only: back to no input at all (engine reset between tests).
        public static void Reset()
        {
            s_mouseOver = null;
            s_mouseOverAt = null;
            EndFrame();
            s_touches.Clear();
            for (int i = 0; i < 3; i++) s_mouseHeld[i] = false;
            mousePosition = Vector3.zero;
        }

        // Stand-in only: called by the engine loop at the end of each frame.
        public static void EndFrame()
        {
            s_keysDown.Clear();
            for (int i = 0; i < 3; i++) s_mouseDown[i] = false;
            mouseScrollDelta = Vector2.zero;
            s_touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < s_touches.Count; i++) { Touch t = s_touches[i]; t.phase = TouchPhase.Stationary; s_touches[i] = t; }
        }
    }
}
