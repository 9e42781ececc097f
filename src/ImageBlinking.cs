using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class in charge of keeping track of a UI element blinking.
/// Main file = ImageBlinking
/// </summary>
public partial class ImageBlinking : MonoBehaviour
{
    //Parameters
    public bool BlinkEffectOnEnable;
    public Image ImageToBlink;
    public int AmountOfBlinks = 5;
    public float BlinkInterval = 0.5f;
    public Color BlinkColor;

    //Timers
    float m_blinkTimer = 0.0f;

    /* Keep track of the amont of blinks */
    int m_currentBlinkAmount = 0;
    bool m_canBlink = false;
    Color m_previousColor;

    public ImageBlinking()
    {
        BlinkColor = Color.grey;
    }

    void OnEnable()
    {
        if (BlinkEffectOnEnable == true)
        {
            InitiateBlinking();
        }
    }
    // Update is called once per frame
    void Update()
    {
        if (m_canBlink == true)
        {
            m_blinkTimer += Time.deltaTime;
            if (m_blinkTimer > BlinkInterval)
            {
                m_blinkTimer = 0;
                m_currentBlinkAmount++;
                if (m_currentBlinkAmount == AmountOfBlinks)
                {
                    StopBlinking();
                }
                else
                {
                    Blink();
                }
            }
        }
    }
    public void InitiateBlinking()
    {
        m_previousColor = ImageToBlink.color;
        m_canBlink = true;
    }

    void StopBlinking()
    {
        m_canBlink = false;
        m_currentBlinkAmount = 0;
        ImageToBlink.color = m_previousColor;
    }

    void Blink()
    {
        if (ImageToBlink.color == m_previousColor)
        {
            ImageToBlink.color = BlinkColor;
        }
        else
        {
            ImageToBlink.color = m_previousColor;
        }
    }
    //Just in case the blinking is stopped it sets back the previous color so it doesnt look weird
    void OnDisable()
    {
        StopBlinking();
    }
}
