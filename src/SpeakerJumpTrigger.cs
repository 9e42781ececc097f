/*
 * Moves a boombox speaker's rigidbody when something enters this trigger and returns it when
 * something leaves. Start records the speaker's starting position and the charge point's position;
 * on exit the speaker is placed at the charge point, then moved toward its recorded start along
 * this trigger's forward axis.
 */
using UnityEngine;

public partial class SpeakerJumpTrigger : MonoBehaviour
{
    public GameObject boomboxSpeaker;
    public GameObject boopPositionCharge;
    public GameObject boopPositionUp;
    public Vector3 resetDone;
    public Vector3 resetPos;
    private Rigidbody rb;

    void Start() {
        
        rb = boomboxSpeaker.GetComponent<Rigidbody>();
        resetDone = boomboxSpeaker.transform.position;
        resetPos = boopPositionCharge.transform.position;
    }


    void OnTriggerEnter(Collider other) {
        rb.MovePosition(boopPositionCharge.transform.position + transform.forward * Time.deltaTime);
        rb.MovePosition(boopPositionUp.transform.position + transform.forward * Time.deltaTime * 2);
    }
    void OnTriggerExit(Collider other) {
		 boomboxSpeaker.transform.position = resetPos;
                rb.MovePosition(resetDone + transform.forward * Time.deltaTime * 2);
    }
}
