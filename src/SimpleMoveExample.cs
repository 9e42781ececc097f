/*
 * Drifts the object between random targets: each frame it eases toward the current one, and within
 * 0.1 units it picks a new one up to 4 units away, clamped to ±3, ±1, ±3 around its start.
 */
using UnityEngine;

public partial class SimpleMoveExample : MonoBehaviour
{
	public float Speed;
	public Vector3 BoundingVolume;

	private Vector3 m_originalPosition;
	private Vector3 m_previous;
	private Vector3 m_target;

	public SimpleMoveExample()
	{
		BoundingVolume = new Vector3(3, 1, 3);
		Speed = 10;
	}
	// Use this for initialization
	private void Start ()
	{
		m_originalPosition = this.transform.position;
		m_previous = this.transform.position;
		m_target = this.transform.position;
	}

	// Update is called once per frame
	private void Update () 
	{
		// Eases from the last position by the fraction deltaTime*Speed, about 0.17 at 60 fps with
		// Speed 10.
		this.transform.position = Vector3.Slerp(m_previous, m_target, Time.deltaTime * Speed);
		m_previous = this.transform.position;

		if (Vector3.Distance(m_target, this.transform.position) < 0.1f)
		{
			m_target = this.transform.position + Random.onUnitSphere * Random.Range(0.7f, 4f);
			m_target.Set(Mathf.Clamp(m_target.x, m_originalPosition.x - BoundingVolume.x, m_originalPosition.x + BoundingVolume.x),
				Mathf.Clamp(m_target.y, m_originalPosition.y - BoundingVolume.y, m_originalPosition.y + BoundingVolume.y),
				Mathf.Clamp(m_target.z, m_originalPosition.z - BoundingVolume.z, m_originalPosition.z + BoundingVolume.z));
		}
	}
}
