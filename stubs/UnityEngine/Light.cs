// Stand-in for UnityEngine Light, Projector and TextMesh (Unity is not here): plain data holders.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public float range = 10f;
        public float intensity = 1f;
    }

    public sealed class Projector : Behaviour
    {
        public float nearClipPlane = 0.1f;
        public float farClipPlane = 100f;
    }

    public sealed class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize;
        public float characterSize = 1f;
    }
}
