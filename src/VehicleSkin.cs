/*
 * Empty marker; other skin scripts find the skin root through it in their parents.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;


public class VehicleSkin : MonoBehaviour
{
}
