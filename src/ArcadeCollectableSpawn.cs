/*
 * Marks a spawn point that instantiates the collectable prefab as its own child, so any child
 * counts as an occupied point; in the editor it outlines the prefab's mesh at the point's
 * position.
 */
using UnityEngine;

public partial class ArcadeCollectableSpawn : MonoBehaviour
{
    public GameObject CollectablePrefab;

    public bool HasChildSpawn
    {
        get
        {
            if (transform.childCount == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }

    public void Spawn()
    {
        Instantiate(CollectablePrefab, transform);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireMesh(CollectablePrefab.GetComponent<MeshFilter>().sharedMesh, transform.position);
    }
}
