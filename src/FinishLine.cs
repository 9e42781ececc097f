/*
 * An empty component that adds no behaviour of its own.
 */
using UnityEngine;
using FMODUnity;
public class FinishLine : MonoBehaviour {

}
