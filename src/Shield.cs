/*
 * Shield power-up that lives three seconds on its vehicle and plays start and end sounds. The
 * local player hears one-shots. For other users it creates positioned 3P instances and finds the
 * local player's car. Update then feeds the distance between them to both instances. Shield is
 * checked by ProjectileKnockUpAttack, which explodes on contact with it.
 */
using UnityEngine;

public partial class Shield : PowerUp
{
    public bool Indestructable;
    public VehicleDrive m_user;

    private FMOD.Studio.EventInstance ShieldActiveEventInstance;
    private FMOD.Studio.EventInstance ShieldStopEventInstance;

    private bool usedRemote = false;

    public override void Start()
    {
        base.Start();
        m_user = GetComponentInParent<VehicleDrive>();

        // An indestructible shield stays forever and plays no sound.
        if (Indestructable)
        {
            return;
        }

        Destroy(gameObject, 3);

        if (m_user.IsLocalOrSinglePlayer)
        {
            FMODUnity.RuntimeManager.PlayOneShotAttached("event:/Alerts, Announcements, Stingers/PowerUps/1P/1P_PowerUp_shield_start", gameObject);
            FMODUnity.RuntimeManager.PlayOneShotAttached("event:/Alerts, Announcements, Stingers/PowerUps/1P/1P_PowerUp_shield_end", gameObject);
        }
        else
        {
            usedRemote = true;
            foreach (var item in ActiveVehiclesTracker.activeVehiclesTracker.AllRacingVehicles)
            {
                if (item.GetComponentInChildren<VehicleDrive>().IsLocalOrSinglePlayer)
                {
                    playerCar = item.gameObject;
                    break;
                }
            }
            ShieldActiveEventInstance = FMODUnity.RuntimeManager.CreateInstance("event:/Alerts, Announcements, Stingers/PowerUps/3P/3P_PowerUp_shield_start");
            ShieldStopEventInstance = FMODUnity.RuntimeManager.CreateInstance("event:/Alerts, Announcements, Stingers/PowerUps/3P/3P_PowerUp_shield_end");
        }

        ShieldActiveEventInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform.parent.transform));
        ShieldStopEventInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform.parent.transform));
        ShieldActiveEventInstance.start();
        ShieldStopEventInstance.start();
        // Releasing after start lets FMOD free each instance when it finishes playing.
        ShieldActiveEventInstance.release();
        ShieldStopEventInstance.release();
    }

    void Update()
    {
        if (usedRemote)
        {
            var distance = Vector3.Distance(transform.parent.transform.position, playerCar.transform.position);

            // InverseLerp(0, -80, -60) is -60 / -80 = 0.75, so volume is always 0.75. Lerp clamps
            // its t to 0..1, so factor rises to 0.75 at 20 units: at 10 units it is 0.375.
            var volume = Mathf.Clamp01(Mathf.InverseLerp(0, -80, -60));

            var factor = Mathf.Lerp(0, volume, Mathf.Clamp(distance / 20, 0, 20));

            ShieldActiveEventInstance.setParameterValue("distanceToPlayer", factor);
            ShieldStopEventInstance.setParameterValue("distanceToPlayer", factor);
        }
    }
}
