// Stand-in for UnityEngine Gizmos, GUI and GUIStyle (Unity is not here): editor and immediate-mode drawing does nothing;
// a GUI button is pressed by a left click in its rectangle (the engine loop calls OnGUI once a frame).
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireMesh(Mesh mesh, Vector3 position) { }
    }

    [System.Serializable]
    public sealed class GUIStyle { }

    public static class GUI
    {
        // pressed by a left click this frame inside its rectangle (GUI space: y down from the top of the screen)
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Vector3 m = Input.mousePosition;
            float y = Screen.height - m.y;
            return Input.GetMouseButtonDown(0) && m.x >= position.x && m.x < position.x + position.width && y >= position.y && y < position.y + position.height;
        }
        public static void Label(Rect position, string text, GUIStyle style) { }
    }
}
