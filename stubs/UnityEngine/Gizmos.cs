// Stand-in for UnityEngine Gizmos, GUI and GUIStyle (Unity is not here): editor and immediate-mode drawing does nothing;
// GUI buttons are never pressed.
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
        public static bool Button(Rect position, string text, GUIStyle style) { return false; }
        public static void Label(Rect position, string text, GUIStyle style) { }
    }
}
