/*
 * Holds one IVehicleSuspensionProvider reference on a GameObject.
 */
using UnityEngine;


public class VehicleSuspensionProvider : MonoBehaviour
{
    public IVehicleSuspensionProvider provider;
}
