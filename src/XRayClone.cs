/*
 * Gives every mesh renderer under this object a sibling copy whose materials all use XRayMat,
 * leaving the originals untouched.
 */
using UnityEngine;

public class XRayClone : MonoBehaviour
{
    public Material XRayMat;

    // Start is called before the first frame update
    void Start()
    {
        var renderers = GetComponentsInChildren<MeshRenderer>();
        foreach (var rend in renderers)
        {
            GameObject clone = Instantiate(rend.gameObject, rend.transform.parent);
            clone.name = rend.gameObject.name + "(XRay)";
            // Removing this script from the copy keeps the copy from cloning itself again.
            foreach (var copy in clone.GetComponents<XRayClone>()) Destroy(copy);
            foreach (Transform child in clone.transform) Destroy(child.gameObject); // nested renderers get copies of their own
            var cloneRend = clone.GetComponent<MeshRenderer>();

            // Keeps the same slot count, so every submesh of the copy draws with XRayMat.
            Material[] materials = new Material[cloneRend.materials.Length];
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i] = XRayMat;
            }
            cloneRend.materials = materials;
        }
        
    }
}
