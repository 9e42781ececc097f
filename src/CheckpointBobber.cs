/*
 * Makes a marker hop above its starting position and turn each frame to face the main camera's
 * horizontal direction.
 */
using UnityEngine;

public partial class CheckpointBobber: MonoBehaviour
{
    public float Amp = 1;
    public float Freq = 1;

    float m_startTime;
    Vector3 m_startPos;

    void Start()
    {
        m_startPos = transform.position;
    }

    void Update()
    {
        // |sin| repeats twice per sine period, so Freq 1 gives a hop every 0.5 s that peaks at
        // Amp. For example, at t = 0.25 s the offset equals Amp.
        float offset = Amp * Mathf.Abs(Mathf.Sin(Time.time * Freq * Mathf.PI * 2));
        transform.position = m_startPos + Vector3.up * offset;

        var cam = Camera.main;

        if(cam)
        {
            Vector3 dir = cam.transform.forward;
            // Zeroing y keeps the marker upright, so it turns only around the vertical axis.
            dir.y = 0;
            transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
        }
    }
}
