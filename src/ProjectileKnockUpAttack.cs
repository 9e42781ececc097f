/*
 * Projectile that rises for two seconds, then homes on the nearest vehicle ahead and knocks up
 * every vehicle near the one it hits. Start detaches it from the user and picks the target.
 * FixedUpdate moves it, and OnTriggerEnter applies the blast. A shield hit, or a missing target
 * after the rise, explodes it without knock-up.
 */
using UnityEngine;

public partial class ProjectileKnockUpAttack : PowerUp
{
    private float m_distanceToNearestCar;
    private float m_timer;
    private bool m_hasTarget;
    float m_timeBeforeGoingForTarget = 2;

    public float ProjectileSpeed = 10;
    public float KnockUpForce = 5;
    public GameObject Target;
    public GameObject ImpactEffectPrefab;
    public override void Start()
    {
        base.Start();
        GameObject user = transform.parent.gameObject;
        // Detaching keeps the world pose, so the projectile no longer follows the user.
        transform.SetParent(null, true);

        m_distanceToNearestCar = float.MaxValue;
        foreach (GameObject vehicle in m_vehicleTracker.AllRacingVehicles)
        {
            float dist = Vector3.Distance(transform.position, vehicle.transform.position);
            float angle = Vector3.Angle(vehicle.transform.position - transform.position, transform.forward);
            // Vehicles must be more than 0 but less than 80 degrees off forward, and not the user.
            // A null Target makes FixedUpdate explode the projectile once the rise ends.
            if (vehicle != user && angle < 80 && dist < m_distanceToNearestCar)
            {
                m_distanceToNearestCar = dist;
                Target = vehicle;
            }
        }
    }
    void FixedUpdate()
    {

        m_timer += Time.deltaTime;
        if (m_timer > m_timeBeforeGoingForTarget)
        {
            if (Target)
            {
                transform.position = Vector3.MoveTowards(transform.position, Target.transform.position, Time.deltaTime * ProjectileSpeed);

                Vector3 targetDir = Target.transform.position - transform.position;

                float step = ProjectileSpeed * Time.deltaTime;

                Vector3 newDir = Vector3.RotateTowards(transform.forward, targetDir, step, 0.0f);

                transform.rotation = Quaternion.LookRotation(newDir);
            }
            else
            {
                ExplosionEffect();
                Destroy(gameObject);
            }
        }
        else
        {
            // Lerping toward one unit up at t = dt × speed / 2 rises 0.1 units per 0.02 s step at
            // speed 10, about 5 units per second.
            transform.position = Vector3.Lerp(transform.position, transform.position + Vector3.up, Time.deltaTime * ProjectileSpeed / 2);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (m_timer < m_timeBeforeGoingForTarget)
        {
            return;
        }
        // m_hasTarget stops a second trigger in the same frame from acting again, since Destroy
        // only takes effect at frame end.
        if (other.GetComponentInParent<Shield>() && !m_hasTarget)
        {
            m_hasTarget = true;

            ExplosionEffect();
            Destroy(gameObject);
        }

        else if (other.GetComponentInParent<VehicleDrive>() && !m_hasTarget)
        {
            m_hasTarget = true;
            VehicleDrive hitVeh = other.GetComponentInParent<VehicleDrive>();

            VehicleDrive[] vehicles = FindObjectsOfType<VehicleDrive>();

            foreach (VehicleDrive vehicle in vehicles)
            {
                float dist = Vector3.Distance(hitVeh.transform.position, vehicle.transform.position);

                // The hit vehicle is at distance 0, so it is always included. Velocities are
                // zeroed first so the upward impulse alone decides the launch.
                if (dist < 3)
                {
                    Rigidbody rigidbody = vehicle.GetComponent<Rigidbody>();
                    rigidbody.velocity = new Vector3(0, 0, 0);
                    rigidbody.angularVelocity = new Vector3(0, 0, 0);
                    rigidbody.AddForce(Vector3.up * KnockUpForce, ForceMode.Impulse);
                }
            }

            ExplosionEffect();
            Destroy(gameObject);
        }
    }

    private void ExplosionEffect()
    {
        GameObject impactEffect = Instantiate(ImpactEffectPrefab, transform.position, transform.rotation);
        // The prefab needs a ParticleSystem on its root, whose duration sets the effect's
        // lifetime.
        Destroy(impactEffect, impactEffect.GetComponent<ParticleSystem>().main.duration);
    }
}
