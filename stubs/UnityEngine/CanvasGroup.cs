// Stand-in for UnityEngine.CanvasGroup (Unity is not here): alpha and interaction flags, read by Selectable.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}
