/*
 * A trigger volume that passes every vehicle entering it to that vehicle's lap progress and shows
 * or hides its own renderers on request. When the local player passes it while it is the visible
 * one, it plays a checkpoint sound, or a new-lap sound if it is the finish. It relies on its
 * parent object carrying the manager that decides visibility and which checkpoint is the finish.
 */
using UnityEngine;
using FMODUnity;
public class Checkpoint : MonoBehaviour {

	public CheckpointManager Manager {
		get {
			return transform.parent.GetComponent<CheckpointManager>();
		}
	}

	public bool IsFinish {
		get {
			return Manager.IsFinish(this);
		}
	}

	public LocalPlayerProxy PlayerProxy {
		get {
			if (!m_playerProxy) {
				m_playerProxy = FindObjectOfType<LocalPlayerProxy>();
			}

			return m_playerProxy;
		}
	}

	// Inspector
	public int Index;

	// Internal
	private bool m_visible;
	private LocalPlayerProxy m_playerProxy;

	void OnEnable() {
		if (SpectatorMode.IsEnabled) {
			SetVisible( false );
		}
	}

	public void SetVisible(bool visible) {
		if (SpectatorMode.IsEnabled) {
			visible = false;
		}

		m_visible = visible;

		var renderers = GetComponentsInChildren<Renderer>();

		foreach (var renderer in renderers) {
			renderer.enabled = visible;
		}
	}

	void OnTriggerEnter(Collider other) {
		var vehicle = other.GetComponentInParent<VehicleDrive>();

		if (vehicle == null) {
			return;
		}

		var carLap = other.GetComponentInParent<VehicleLapProgress>();

        carLap.ProcessCheckpoint(this);

		// Only the checkpoint the manager currently shows makes a sound, so passing any other
		// checkpoint stays silent.
		if (vehicle.IsLocalOrSinglePlayer && m_visible) {
			if (!IsFinish) {
				RuntimeManager.PlayOneShot("event:/Alerts, Announcements, Stingers/Checkpoint");
           } else {
				RuntimeManager.PlayOneShot("event:/Alerts, Announcements, Stingers/new_lap");
            }
		}
	}
}
