/*
 * Draws a vehicle's aim feedback in LateUpdate, after VehicleAim has updated: a crosshair at the
 * aim point, a scrolling line from the vehicle marker to it, a marker turned along the aim, and
 * renderers tinted while driving. It hides itself once the race is finished.
 */
using UnityEngine;

public class VehicleAimLine : MonoBehaviour {
	public VehicleDrive drive;

	public VehicleAim aim;
	public SingleplayerRaceManager singleplayer;
	
	public Transform CrosshairTransform;
	public Transform CrosshairInScene;
	public Transform VehicleMarker;
	public Transform VehicleMarkerArrowTip;
	public Transform CrosshairArrowJoystick;
	public LineRenderer LineRend;
	public float LineScrollSpeed = 1.0f;
	public Renderer[] RenderersThatChangesColorWhenDriving;

	Color IdleColor = Color.white;
	Color DriveColor = Color.cyan;
	Color m_activeColor = Color.clear;
	
	bool m_aimObjectsAreSet;
	
	// Use this for initialization
	void Start () {
		SpectatorMode.DisableObject(gameObject);
	}

	// Update is called once per frame
	void LateUpdate () {
		// Shows the joystick arrow or the crosshair and line to suit the drive mode; TurnTable and
		// Lab leave the objects as they are.
		if(!m_aimObjectsAreSet && drive.SetSavedDriveMode) {
			singleplayer = FindObjectOfType<SingleplayerRaceManager>();
			
			if(drive.IsLocalOrSinglePlayer) {
				switch(drive.m_mode)
				{
				case VehicleDrive.Mode.Joystick:
					CrosshairArrowJoystick.gameObject.SetActive(true);
					CrosshairTransform.gameObject.SetActive(false);
					LineRend.gameObject.SetActive(false);
					break;
				case VehicleDrive.Mode.Touch:
					CrosshairArrowJoystick.gameObject.SetActive(false);
					CrosshairTransform.gameObject.SetActive(true);
					LineRend.gameObject.SetActive(true);
					break;
				case VehicleDrive.Mode.CameraAim:
					CrosshairArrowJoystick.gameObject.SetActive(false);
					CrosshairTransform.gameObject.SetActive(true);
					LineRend.gameObject.SetActive(true);
					break;
				}
			}
		}
		
		QuickplaySlot slot = aim.Slot;
		if(slot && slot.FinishedRace) {
			// Deactivating does not stop the rest of this frame's update.
			DisableObject();
		}
		else if(singleplayer && singleplayer.PlayerHasFinished) {
			DisableObject();
		}
		
		if(drive.m_mode != VehicleDrive.Mode.Joystick) {
			// Without a valid aim the crosshair stays where it was last placed.
			if(aim.IsValid) {
				CrosshairTransform.position = aim.Pos;
				CrosshairTransform.transform.rotation = Quaternion.LookRotation(aim.Dir, aim.PlaneNormal);
			}

			if(aim.AimCamera) {
				CrosshairInScene.transform.rotation = aim.AimCamera.transform.rotation;
			}
			
			LineRend.SetPosition(0, VehicleMarkerArrowTip.position);
			LineRend.SetPosition(1, CrosshairTransform.position);
			// The line scrolls at -LineScrollSpeed only while driving.
			LineRend.material.SetVector("_Vector2Scroll", new Vector2(drive.Drive ? -LineScrollSpeed : 0.0f, 0.0f));
		}
		
		if(aim.IsValid) {
			VehicleMarker.rotation = Quaternion.LookRotation(aim.Dir, aim.PlaneNormal);
		}
		SetRendererColor(drive.Drive ? DriveColor : IdleColor);
	}
	
	void SetRendererColor(Color newColor) {
		// m_activeColor starts clear, so the first call always applies; later calls act only on a
		// change. Each material keeps its own alpha.
		if(newColor == m_activeColor) {
			return;
		}
		foreach(Renderer rend in RenderersThatChangesColorWhenDriving) {
			Color matColor = rend.material.color;
			matColor.r = newColor.r;
			matColor.g = newColor.g;
			matColor.b = newColor.b;
			rend.material.color = matColor;
		}
		
		m_activeColor = newColor;
	}
	
	public void DisableObject() {
		gameObject.SetActive(false);
	}
}
