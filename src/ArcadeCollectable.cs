/*
 * When a vehicle touches this trigger, the pickup credits that vehicle's root object once through
 * the scene's score keeper and then destroys itself.
 */
using UnityEngine;

public class ArcadeCollectable : MonoBehaviour
{
	private ArcadeScore			m_score;
	private bool				m_isPickedUp;

	private void OnEnable()
	{
		m_score = FindObjectOfType<ArcadeScore>();
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.GetComponentInParent<VehicleDrive>())
		{
			if (!m_isPickedUp)
			{
				m_score.AddScoreToVehicle(other.GetComponentInParent<VehicleDrive>().gameObject);
				m_isPickedUp = true;
			}

			Destroy(gameObject);
		}
	}
}
