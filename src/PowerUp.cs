/*
 * Base for power-ups that finds the quickplay manager, local player proxy and vehicle tracker in
 * Start. Subclasses call base.Start first.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerUp : MonoBehaviour {

    protected LocalPlayerProxy m_playerProxy;
    protected ActiveVehiclesTracker m_vehicleTracker;
    protected QuickplayManager m_quickplayMan;
    protected GameObject playerCar;
    public int PlayerUserIndex;
    
    public virtual void Start()
    {
        m_quickplayMan = FindObjectOfType<QuickplayManager>();
        m_playerProxy = FindObjectOfType<LocalPlayerProxy>();
        m_vehicleTracker = FindObjectOfType<ActiveVehiclesTracker>();
    }
}
