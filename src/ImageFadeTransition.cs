/*
 * Drives a two-part screen transition on the attached Image through a phase machine. StartFadeIn
 * lowers alpha from 1 to 0 and then fires TriggerTransition. StartFadeOut raises alpha from 0 to 1
 * and then fires FadeOutFinished, after which the next Update deactivates the object. Callers must
 * start each fade explicitly, and between fades Update leaves the alpha untouched.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ImageFadeTransition : MonoBehaviour
{
    public float FadeInDuration = 1.0f;
    public float FadeOutDuration = 1.0f;
    public UnityEvent FadeInStarted;    // called when the fade in happens, for stuff like turning auto loop off
    public UnityEvent TriggerTransition;  // called at the end of the fade in 
    public UnityEvent FadeOutFinished;    // called at the end of the fade out

    private Phase m_phase;

    private float m_phaseStartTime;
    private float m_startFadeOutTime;

    void OnEnable()
    {
        // Re-enabling resets to an idle phase, so nothing animates until StartFadeIn is called.
        m_phase = Phase.BeforeFadeIn;
    }

    public void StartFadeIn()
    {
        m_phase = Phase.FadingIn;
        m_phaseStartTime = Time.time;
        FadeInStarted.Invoke();
    }

    public void StartFadeOut()
    {
        m_phase = Phase.FadingOut;
        m_phaseStartTime = Time.time;
    }

    private float GetPhaseFrac(float phaseDuration)
    {
        float delta = Time.time - m_phaseStartTime;
        // Frac is not clamped; it passes 1 once the phase has run its full duration, and that is
        // what ends each fade.
        float frac = delta / phaseDuration;
        return frac;
    }

    private void UpdateFadeIn()
    { 
        float frac = GetPhaseFrac(FadeInDuration);
        // Example: with FadeInDuration 2, one second after the start frac is 0.5 and alpha is 0.5.
        SetImageAlpha(1.0f - frac);
        if (frac > 1.0f)
        {
            m_phase = Phase.WaitingForTransition;
            m_phaseStartTime = Time.time;
            TriggerTransition.Invoke();

        }
    }

    private void UpdateFadeOut()
    {
        float frac = GetPhaseFrac(FadeOutDuration);
        SetImageAlpha(frac);
        if (frac > 1.0f)
        {
            m_phase = Phase.AfterFadeOut;
            m_phaseStartTime = Time.time;
            FadeOutFinished.Invoke();
        }
    
    }
    private void SetImageAlpha(float alpha)
    {
        Image image = GetComponent<Image>();
        Color color = image.color;
        color.a = alpha;
        image.color = color;

    }

    private enum Phase
    {
        BeforeFadeIn,
        FadingIn,
        WaitingForTransition,
        FadingOut,
        AfterFadeOut
    }
    // Update is called once per frame
    void Update()
    {
        switch (m_phase)
        {
            case Phase.FadingIn:
                UpdateFadeIn();
                break;
            case Phase.FadingOut:
                UpdateFadeOut();
                break;
            case Phase.AfterFadeOut:
                // Deactivation happens one frame after FadeOutFinished has been raised.
                gameObject.SetActive(false);
                break;
        }
    }
}
