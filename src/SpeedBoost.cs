/*
 * Speed boost that pushes its parent vehicle for two seconds. The owner's vehicle hears a
 * one-shot. For another vehicle, a positioned 3P boost event is started and given a distance
 * parameter relative to the local player's car.
 */
using UnityEngine;

public partial class SpeedBoost : PowerUp
{
    private float m_speedBoost = 10;

    private FMOD.Studio.EventInstance speedBoostEventInstance;

    private bool usedRemote = false;

    public override void Start()
    {
        base.Start();
        Destroy(gameObject, 2f);

        if (m_playerProxy.LocalVehicle == transform.parent.gameObject)
        {
            FMODUnity.RuntimeManager.PlayOneShotAttached("event:/Alerts, Announcements, Stingers/PowerUps/1P/1p_PowerUp_boost", transform.parent.gameObject);
        }
        else
        {
            usedRemote = true;
            foreach(var item in ActiveVehiclesTracker.activeVehiclesTracker.AllRacingVehicles)
            {
                if(item.GetComponentInChildren<VehicleDrive>().IsLocalOrSinglePlayer)
                {
                    playerCar = item.gameObject;
                    break;
                }
            }
            speedBoostEventInstance = FMODUnity.RuntimeManager.CreateInstance("event:/Alerts, Announcements, Stingers/PowerUps/3P/3P_PowerUp_boost");
            speedBoostEventInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform.parent.transform));
            speedBoostEventInstance.start();
        }
    }

    void Update()
    {
        // The push applies only to the local player's vehicle or one with AIPowerControl.
        if (m_playerProxy.LocalVehicle == transform.parent.gameObject || transform.parent.GetComponent<AIPowerControl>())
        {
            // Acceleration mode adds 10 units per second squared along forward regardless of mass.
            transform.parent.GetComponent<Rigidbody>().AddForce(transform.parent.forward * m_speedBoost, ForceMode.Acceleration);
            // The default force mode divides by mass, adding extra downward pull alongside the
            // boost.
            transform.parent.GetComponent<Rigidbody>().AddForce(Physics.gravity * 2);
        }

        if (usedRemote && playerCar)
        {
            var volume = Mathf.Clamp01(Mathf.InverseLerp(0, -80, -60));
            
            var distance = Vector3.Distance(transform.parent.transform.position, playerCar.transform.position);

            // Same mapping as the shield: factor reaches 0.75 at 20 units and is 0.375 at 10.
            var factor = Mathf.Lerp(0, volume, Mathf.Clamp(distance / 20, 0, 20));

            speedBoostEventInstance.setParameterValue("distanceToPlayer", factor);
        }
    }
}
