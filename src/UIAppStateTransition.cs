/*
 * Controls a full-screen fade overlay with a caption and a load spinner. FadeToBlack and
 * FadeToClear start timed fades that Update advances each frame, while SetToBlack jumps straight
 * to opaque. The image and the text share FadeColor and a single alpha. The spinner appears once
 * the screen is fully covered, and the text hides once it is fully clear.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public partial class UIAppStateTransition : MonoBehaviour
{
    private bool m_fadingToBlack;
    private bool m_fadingToClear;
    public float m_currentColorAlpha = 0;

    public Image TransitionImage;
    public TextMeshProUGUI TransitionText;
    public float TransitionTime = 1.0f;
    public Color FadeColor;
    public RectTransform LoadSpinner;
    private float rotateSpeed = 200.0f;

    // whether the spin is on or off as desired by the user of UIAppStateTransition 
    private bool m_canSpin;


    // Start is called before the first frame update
    void Start()
    {
       LoadSpinner.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {   
        if (m_fadingToBlack)
        {
            // The step is 1/TransitionTime per second, so a full fade takes TransitionTime
            // seconds; with TransitionTime 1 at 60 frames per second, alpha rises by about 0.017
            // per frame. MoveTowards stops exactly on the target, which lets the equality test
            // below succeed.
            m_currentColorAlpha = Mathf.MoveTowards(m_currentColorAlpha, 1, Time.deltaTime / TransitionTime);
            if (m_currentColorAlpha == 1)
            {
                m_fadingToBlack = false;
                m_canSpin = true;
                LoadSpinner.gameObject.SetActive(true);
            }
            m_canSpin = true;

        }

        if (m_fadingToClear)
        {
            m_currentColorAlpha = Mathf.MoveTowards(m_currentColorAlpha, 0, Time.deltaTime / TransitionTime);
            if (m_currentColorAlpha == 0)
            {
                m_fadingToClear = false;
                TransitionText.gameObject.SetActive(false);
            }
            m_canSpin = false;
            // The spinner stays hidden for the whole fade to clear.
            if (LoadSpinner.gameObject.activeInHierarchy) 
                LoadSpinner.gameObject.SetActive(false);
        }

        TransitionImage.color = new Color(FadeColor.r, FadeColor.g, FadeColor.b, m_currentColorAlpha);
        TransitionText.color = new Color(FadeColor.r, FadeColor.g, FadeColor.b, m_currentColorAlpha);


        // hand setting whether we can spin the load spinner
        if (m_canSpin) LoadSpinner.Rotate(0, 0, rotateSpeed * Time.deltaTime);
    }

    public void SetToBlack()
    {
        m_fadingToBlack = false;
        m_fadingToClear = false;
        m_currentColorAlpha = 1;
        TransitionText.gameObject.SetActive(true);
        TransitionImage.color = new Color(FadeColor.r, FadeColor.g, FadeColor.b, m_currentColorAlpha);
        TransitionText.color = new Color(FadeColor.r, FadeColor.g, FadeColor.b, m_currentColorAlpha);
    }

    public void FadeToBlack()
    {
        m_fadingToBlack = true;
        m_fadingToClear = false;
        // Each fade restarts from its fixed starting value rather than from the current alpha.
        m_currentColorAlpha = 0;
        TransitionText.gameObject.SetActive(true);
    }

    public void FadeToClear()
    {
        m_fadingToBlack = false;
        m_fadingToClear = true;
        m_currentColorAlpha = 1;
    }
}
