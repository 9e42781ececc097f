/*
 * Lowers the attached Image's alpha linearly from 1 to 0 over FadeDuration seconds, timed from
 * each enable, then deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageFadeOut : MonoBehaviour
{
    public float FadeDuration = 1.0f;
    private float m_startFadeTime;

    private void OnEnable()
    {
        // Restarting the clock here makes each re-enable replay the fade.
        m_startFadeTime = Time.time;
    }

    void Update()
    {
        float delta = Time.time - m_startFadeTime;
        if (delta > FadeDuration)
        {
            gameObject.SetActive(false);
        }
        float frac = delta / FadeDuration;
        Image image = GetComponent<Image>();
        Color color = image.color;
        color.a = 1.0f - frac;
        image.color = color;
    }
}
