/*
 * Uses the AI vehicle's equipped power as soon as VehiclePower reports it ready, with one rule per
 * power type: Slower fires when a racer is close ahead, Shield fires near a ForwardAreaSlower or
 * after being held too long, and SpeedBoost and EMPBomb fire at once.
 */
using UnityEngine;

[RequireComponent(typeof(VehiclePower))]
public class AIPowerControl : MonoBehaviour
{
    private VehiclePower m_vehiclePower;
    private PowerUpSystem m_selectedPowerUpSystem;
    private int m_slowerSearchAngle = 120;
    private float m_shieldTimer;
    private float m_timeBeforeWastingShield = 10;



    // Use this for initialization
    private void Start()
    {
        m_vehiclePower = GetComponent<VehiclePower>();
        m_selectedPowerUpSystem = m_vehiclePower.PowerSystem;

    }

    // Update is called once per frame
    private void Update()
    {
        if(m_vehiclePower.PowerIsReady)
        {
            if(m_vehiclePower.EquipedPower.Power == PowerUpSystem.PowerRegister.Slower)
            {
                foreach(GameObject go in ActiveVehiclesTracker.activeVehiclesTracker.AllRacingVehicles)
                {
                    // The direction runs from the other vehicle to this one, so an angle above 120
                    // (180 minus half the 120 degree cone) means the target lies within 60 degrees
                    // of forward; it must also be under 5 units away.
                    Vector3 direction = transform.position - go.transform.position;
                    float angle = Vector3.Angle(transform.forward, direction);
                    int halfAngle = m_slowerSearchAngle / 2;
                    if(Mathf.Abs(angle) > 180 - halfAngle && Mathf.Abs(angle) < 180 + halfAngle)
                    {
                        float dist = Vector3.Distance(transform.position, go.transform.position);
                        if(dist < 5)
                        {
                            m_vehiclePower.UsePower();

                        }

                    }

                }

            }
            else if(m_vehiclePower.EquipedPower.Power == PowerUpSystem.PowerRegister.Shield)
            {
                // The timer runs only while a shield is ready, and after 10 seconds the shield is
                // spent and the timer cleared.
                m_shieldTimer += Time.deltaTime;
                if(m_shieldTimer > m_timeBeforeWastingShield)
                {
                    m_vehiclePower.UsePower();
                    m_shieldTimer = 0;
                }
                // Any ForwardAreaSlower within 3 units triggers the shield; the scene is searched
                // every frame while a shield is held.
                ForwardAreaSlower[] slowers = FindObjectsOfType<ForwardAreaSlower>();
                for(int i = 0; i < slowers.Length; i++)
                {
                    float d = Vector3.Distance(slowers[i].transform.position, transform.position);
                    if(d < 3)
                    {
                        m_vehiclePower.UsePower();
                    }
                }
            }
            else if(m_vehiclePower.EquipedPower.Power == PowerUpSystem.PowerRegister.SpeedBoost)
            {
                m_vehiclePower.UsePower();
            }
            else if(m_vehiclePower.EquipedPower.Power == PowerUpSystem.PowerRegister.EMPBomb)
            {
                m_vehiclePower.UsePower();
            }
        }
    }
}
