/*
 * Drops a stationary trap: Start detaches it from the vehicle that placed it, starts a looping 3D
 * "placed" sound at its position and picks the first local vehicle as the audio listener
 * reference. Update scales that loop's distanceToPlayer parameter and removes the bomb once its
 * user no longer exists. OnTriggerEnter zeroes an unshielded vehicle's motion, then calls
 * ExplosionEffect to spawn the impact effect and its sound before the bomb is destroyed. OnDestroy
 * stops the loop.
 */
using UnityEngine;

/// <summary>
/// This bomb stops the vehicle that drives into it, unless that vehicle is shielded
/// </summary>
public class EMPBomb : PowerUp
{
    //for spatial audio testing
    float distanceValue;
    float scaledMaxAttenuationForPlaced;
    float scaledMaxAttenuationForActivated;

    /// <summary>
    /// Vehicle that dropped the bomb, taken from the initial parent in Start; when it is destroyed,
    /// Update removes the bomb too.
    /// </summary>
    GameObject m_user;
    public GameObject ImpactEffect;

    FMOD.Studio.EventInstance EmpBombPlacedEventInstance;
    FMOD.Studio.EventInstance EmpBombActivatedEventInstance;



    public override void Start()
    {
        //instantiate placed loop independently of who the user is
        base.Start();

        ///setting the user
        m_user = transform.parent.gameObject;
        // Unparents while keeping world position, so the bomb stays where it was dropped instead
        // of following the vehicle.
        transform.SetParent(null, true);

        EmpBombPlacedEventInstance = FMODUnity.RuntimeManager.CreateInstance("event:/Alerts, Announcements, Stingers/PowerUps/EMP_placed_loop");
        EmpBombPlacedEventInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject.transform));
        EmpBombPlacedEventInstance.start();

        // Picks the first local or single-player vehicle as playerCar, the point the audio
        // distance is measured from; remote vehicles are skipped.
        foreach (GameObject vehicle in ActiveVehiclesTracker.activeVehiclesTracker.AllRacingVehicles)
        {
            if (!vehicle.GetComponentInChildren<VehicleDrive>().IsLocalOrSinglePlayer)
                continue;
            else
                playerCar = vehicle.gameObject;

            break;
        }
    }

    void Update()
    {
        if (m_user == null)
        {
            Destroy(this.gameObject);
            return;
        }

        //for spatial audio testing
        float distance =  Vector3.Distance(gameObject.transform.position, playerCar.transform.position);
        // InverseLerp(0, -80, -40) gives 0.5, so the placed loop's parameter tops out at 0.5.
        scaledMaxAttenuationForPlaced = Mathf.Clamp01(Mathf.InverseLerp(0, -80.0f, -40.0f)); //attenuation comes from vol "0 - -80db"
        // Mathf.Lerp clamps t to 0..1, so the value saturates at 20 units: 10 units gives t 0.5
        // and a value of 0.25, and 20 or more gives 0.5.
        float scalePlaced = Mathf.Lerp(0, scaledMaxAttenuationForPlaced, Mathf.Clamp(distance / 20f, 0, 20f));
        EmpBombPlacedEventInstance.setParameterValue("distanceToPlayer", scalePlaced);
    }


    void OnDestroy()
    {
        EmpBombPlacedEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        EmpBombPlacedEventInstance.release();
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.GetComponentInParent<VehicleDrive>())
        {
            VehicleDrive controllerOfOpponent = other.GetComponentInParent<VehicleDrive>();

            // A shielded vehicle keeps its motion, but the bomb still explodes and is consumed.
            if (!controllerOfOpponent.GetComponentInChildren<Shield>())
            {
                var body = controllerOfOpponent.GetComponent<Rigidbody>();
                body.velocity *= 0;
                body.angularVelocity *= 0;
            }
            ExplosionEffect();
            Destroy(this.gameObject);
        }
    }

    void ExplosionEffect()
    {
       GameObject empActivatedPowerUp = Instantiate(ImpactEffect,transform.position, transform.rotation);

        //for spatial audio testing
        float distance = Vector3.Distance(empActivatedPowerUp.transform.position, playerCar.transform.position);
        // InverseLerp(0, -80, -60) gives 0.75; with the same mapping, a vehicle 10 units away
        // yields 0.375.
        scaledMaxAttenuationForActivated = Mathf.Clamp01(Mathf.InverseLerp(0, -80.0f, -60.0f));
        float scaleActivated = Mathf.Lerp(0, scaledMaxAttenuationForActivated, Mathf.Clamp(distance / 20f, 0, 20f));
        EmpBombActivatedEventInstance = FMODUnity.RuntimeManager.CreateInstance("event:/Alerts, Announcements, Stingers/PowerUps/1P/1p_EMP_Activated");

        EmpBombActivatedEventInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(empActivatedPowerUp.transform));
        EmpBombActivatedEventInstance.setParameterValue("distanceToPlayer", scaleActivated);
        EmpBombActivatedEventInstance.start();
        EmpBombActivatedEventInstance.release();

        EmpBombPlacedEventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        EmpBombPlacedEventInstance.release();

        // The effect object is removed after its particle system's main duration.
        float duration = empActivatedPowerUp.GetComponent<ParticleSystem>().main.duration;

        Destroy(empActivatedPowerUp, duration);
    }
}
