/*
 * Fades the attached Image from full to zero alpha over FadeDuration seconds, timed from each
 * enable, then deactivates the object and raises FadeFinished.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ImageFadeIn : MonoBehaviour
{
    public float FadeDuration = 1.0f;
    public UnityEvent FadeFinished;    // called at the end of the fade
    private float m_startFadeTime;

    private void OnEnable()
    {
        m_startFadeTime = Time.time;
    }

    void Update()
    {
        float delta = Time.time - m_startFadeTime;
        if (delta > FadeDuration)
        {
            gameObject.SetActive(false);
            FadeFinished.Invoke();
        }

        // Example: with FadeDuration 2, half a second after enable frac is 0.25 and alpha is 0.75.
        float frac = delta / FadeDuration;
        Image image = GetComponent<Image>();
        Color color = image.color;
        color.a = 1.0f - frac;
        image.color = color;
    }
}
