/*
 * Runs a pickup that cycles Ready, Depleted and Growing. ReceivePower empties it and returns an
 * amount that depends on the state. FixedUpdate waits DepletionTime, then scales the object back
 * up over GrowTime. It then returns to Ready and restarts the particles.
 */
using UnityEngine;

public partial class PowerGiver : MonoBehaviour {

    public enum WroomState
    {
        Depleted,
        Growing,
        Ready
    }

    public ParticleSystem ReadyParticles;

    public float DepletionTime = 5;
    private float m_depletedTimer;
    private float m_powerToGive = 0.2f;
    public float GrowTime = 3;
    private float m_growingTimer;
    public WroomState CurrentReadyState;
    private Vector3 m_startSize;


    void OnEnable()
    {
        // The scale at enable time is taken as the full size to grow back to.
        m_startSize = transform.localScale;
        CurrentReadyState = WroomState.Ready;
        ReadyParticles.Play();
    }

    void FixedUpdate()
    {
        if (CurrentReadyState == WroomState.Depleted)
        {
            m_depletedTimer += Time.deltaTime;
            if (m_depletedTimer > DepletionTime)
            {
                m_depletedTimer = 0;
                CurrentReadyState = WroomState.Growing;
            }
        }
        else if (CurrentReadyState == WroomState.Growing)
        {
            // The step is scaled so growth from zero takes GrowTime seconds. For a unit scale
            // (magnitude about 1.73), GrowTime 3 and a 0.02 s step, it moves about 0.0115 per
            // step.
            transform.localScale = Vector3.MoveTowards(transform.localScale, m_startSize, Time.deltaTime / GrowTime * m_startSize.magnitude);

            m_growingTimer += Time.deltaTime;
            if (m_growingTimer > GrowTime)
            {
                m_growingTimer = 0;
                CurrentReadyState = WroomState.Ready;
                ReadyParticles.Play();
            }
        }
    }

    public float ReceivePower()
    {
        // Shrinks and silences in every state. A Ready pickup gives 0.2, a Growing one gives 0.1
        // and restarts its growth, and a Depleted one gives 0.
        transform.localScale = Vector3.zero;
        ReadyParticles.Stop();
        if (CurrentReadyState == WroomState.Ready)
        {
            CurrentReadyState = WroomState.Depleted;

            return m_powerToGive;
        }
        else if (CurrentReadyState == WroomState.Growing)
        {
            CurrentReadyState = WroomState.Depleted;
            m_growingTimer = 0;

            return m_powerToGive / 2;
        }

        return 0;
    }
}
