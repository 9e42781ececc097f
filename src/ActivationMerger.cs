/*
 * Keeps a desired active state for Target and applies it each frame in LateUpdate, so only the
 * last request in a frame takes effect. Until SetActive is first called, enabling adopts Target's
 * current state.
 */
using UnityEngine;

public partial class ActivationMerger : MonoBehaviour
{
    public GameObject Target;

    private void Awake()
    {

    }

	bool m_desiredState = false;
	/// <summary>
	/// Stays true until SetActive is first called; while true, OnEnable copies Target's own active
	/// state instead of assuming active.
	/// </summary>
	bool m_undefined = true;

	public void OnEnable()
	{
		m_desiredState = true;
		if (Target != null && m_undefined)
		{
			m_desiredState = Target.activeSelf;
		}
	}

	public void OnDisable()
	{
		m_desiredState = false;
	}

	public void SetActive(bool state)
	{
		m_desiredState = state;
		m_undefined = false;
	}

	void SetDesiredState()
	{
		if (Target == null)
		{
			Debug.Log("Target of " + gameObject.name + " is null. Failed to " + (m_desiredState ? "activate!" : "deactivate!"));
			return;
		}

		if (Target.activeSelf != m_desiredState)
		{
			Target.SetActive(m_desiredState);
		}
	}


	void LateUpdate()
	{
		SetDesiredState();
	}
}
