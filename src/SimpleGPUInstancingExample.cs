/*
 * Spawns 1000 prefab copies at random spots, each coloured through a property block instead of its
 * own material.
 */
using UnityEngine;

public class SimpleGPUInstancingExample : MonoBehaviour
{
	public Transform Prefab;

	public Material InstancedMaterial;

	// Use this for initialization
	private void Awake ()
	{
		InstancedMaterial.enableInstancing = true;

		int range = 5;
		for (int i = 0; i < 1000; i++)
		{
			// With int arguments Random.Range returns whole numbers from -5 to 4, so clones sit on
			// an integer grid.
			Transform clone = Instantiate(Prefab, new Vector3(Random.Range(-range, range), range + Random.Range(-range, range), Random.Range(-range, range)), Quaternion.identity);
			MaterialPropertyBlock mpb = new MaterialPropertyBlock();
			Color color = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));
			mpb.SetColor("_Color", color);

			clone.GetComponent<MeshRenderer>().SetPropertyBlock(mpb);
		}
	}
}
