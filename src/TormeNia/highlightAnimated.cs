/*
 * Sets a highlight flag on this object's own material while the mouse is over it: 1 on enter, 0 on
 * exit.
 */
using UnityEngine;

namespace TormeNia
{
    public class highlightAnimated : MonoBehaviour
    {
        Material mat;

        // Use this for initialization
        void Start()
        {
            // Renderer.material gives a per-object copy, so other objects sharing the material are
            // not highlighted.
            mat = GetComponent<Renderer>().material;
        }
        private void OnDestroy()
        {
            Destroy(mat);
        }
        private void OnMouseEnter()
        {
            switchhighlighted(true);
        }
        private void OnMouseExit()
        {
            switchhighlighted(false);
        }
        void switchhighlighted(bool highlighted)
        {
            if (highlighted)
            {
                mat.SetFloat("_Highlighted", 1);
            }
            else
            {
                mat.SetFloat("_Highlighted", 0);
            }
        }
    }
}
