/*
 * Passes this object's enable and disable on to Target, each direction gated by its flag. If
 * Target has an ActivationMerger, the request goes through it and is applied in that merger's
 * LateUpdate.
 */
using UnityEngine;

public partial class ActivationProxy : MonoBehaviour
{
	public bool Enable = true;
	public bool Disable = true;
	public GameObject Target;

	void set(bool state)
	{
		if (Target == null)
		{
			Debug.Log("Target of " + gameObject.name + " is null. Failed to " + (state ? "activate!" : "deactivate!"));
			return;
		}

		ActivationMerger merger = Target.GetComponent<ActivationMerger>();
		if (merger != null)
		{
			merger.SetActive(state);
		}
		else
		{
			Target.SetActive(state);
		}
	}

	void OnEnable()
	{
		if (Enable)
		{
			set(true);
		}
	}

	void OnDisable()
	{
		if (Disable)
		{
			set(false);
		}
	}
}
