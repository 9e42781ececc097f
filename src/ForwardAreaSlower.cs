/*
 * Applies a short-lived braking field in front of the user's vehicle. Start finds the user,
 * detects a networked session from a QuickplaySlot on the local vehicle, plays the start sound and
 * schedules removal after 3 seconds. For a remote user, Update keeps the 3D sound's
 * distanceToPlayer parameter current. While any other unshielded vehicle stays in the trigger,
 * OnTriggerStay pushes it backwards along the field's forward axis.
 */
using UnityEngine;

public class ForwardAreaSlower : PowerUp
{
    public VehicleDrive m_user;

    /// <summary>
    /// True when the local vehicle carries a QuickplaySlot; decides which vehicles OnTriggerStay
    /// may push.
    /// </summary>
    private bool m_online = false;

    FMOD.Studio.EventInstance tractorBeamActivatedEventInstance;
    bool usedRemote = false;

    /// <summary>
    /// Acceleration applied against the field's forward on every physics step that a vehicle stays
    /// inside.
    /// </summary>
    private float m_slowForce = 5;

    public override void Start()
    {
        base.Start();

        if (m_playerProxy.LocalVehicle.GetComponent<QuickplaySlot>())
            m_online = true;

        m_user = GetComponentInParent<VehicleDrive>();
        
        // The user's own client hears an attached one-shot sound; for anyone else's use, a 3D
        // instance is created, and Update adjusts its distance parameter.
        if(m_user.IsLocalOrSinglePlayer)
        FMODUnity.RuntimeManager.PlayOneShotAttached("event:/Alerts, Announcements, Stingers/PowerUps/1P/1p_TractorBeam_start", transform.parent.gameObject);
        else
        {
            usedRemote = true;

            foreach (GameObject vehicle in ActiveVehiclesTracker.activeVehiclesTracker.AllRacingVehicles)
            {
                if (!vehicle.GetComponentInChildren<VehicleDrive>().IsLocalOrSinglePlayer)
                    continue;
                else
                    playerCar = vehicle.gameObject;

                break;
            }

            tractorBeamActivatedEventInstance = FMODUnity.RuntimeManager.CreateInstance("event:/Alerts, Announcements, Stingers/PowerUps/3P/3p_TractorBeam_start");
        }
        tractorBeamActivatedEventInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform.parent.transform));
        tractorBeamActivatedEventInstance.start();
        tractorBeamActivatedEventInstance.release(); // freed once it has played

        Destroy(this.gameObject, 3f);
    }

    void Update()
    {
        if (usedRemote)
        {

            //for spatial audio testing
            float distance = Vector3.Distance(m_user.transform.transform.position, playerCar.transform.position);
            // InverseLerp(0, -80, -60) is 0.75; a distance of 10 gives Lerp t 0.5 and a parameter
            // of 0.375, which reaches 0.75 at 20 units or more.
            float maxAttenuation = Mathf.Clamp01(Mathf.InverseLerp(0, -80.0f, -60.0f));
            float scaleFinal = Mathf.Lerp(0, maxAttenuation, Mathf.Clamp(distance / 20f, 0, 20f));
            tractorBeamActivatedEventInstance.setParameterValue("distanceToPlayer", scaleFinal);
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (!other.transform.parent)
            return;

		if( !other.GetComponentInParent<VehicleDrive>() )
			return;
		
		VehicleDrive drive = other.GetComponentInParent<VehicleDrive>();

        // The field never slows its own user.
        if ( drive.transform == m_user.transform)
            return;

        if(drive.GetComponentInChildren<Shield>())
        {
            return;
        }

		// Online, each client pushes only its own local vehicle, and remote cars are moved by
		// their owners; offline, every unshielded vehicle in range is slowed.
		if (m_online && drive.IsLocalOrSinglePlayer)
        {
			Rigidbody body = other.GetComponentInParent<Rigidbody>();
            body.AddForce(-transform.forward * m_slowForce, ForceMode.Acceleration);
        }
        else if (!m_online && drive)
        {
            Rigidbody body = other.GetComponentInParent<Rigidbody>();
            body.AddForce(-transform.forward * m_slowForce, ForceMode.Acceleration);
        }
    }
}
