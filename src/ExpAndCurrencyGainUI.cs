using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
/***************************************************/
/// <summary>
/// Manager in charge of keeping tracks of the currency and level exp ui and manage their appearance
/// Main file = ExpAndCurrencyGainUI
/// </summary>
/***************************************************/
public class ExpAndCurrencyGainUI : MonoBehaviour
{
    public TextMeshProUGUI CurrencyGainedText;
    public TextMeshProUGUI CurrencyText;
    public TextMeshProUGUI ExpGainedText;
    public TextMeshProUGUI LevelText;
    public RectTransform BarRect;
    float m_displayGainDelay = 2f;
    float m_updateTime = 0.05f;
    float m_timer = -30;

    int m_currencyGain;
    int m_expGain;

    int m_newTotalCurrency;
    int m_startExp;
    int m_newExp;
    int m_newLevel;
    LocalPlayerProxy m_playerProxy;
    public float EmptyBarRectWidth = -178.95f;
    public float FullBarRectWidth = 225.11f;
    private FMOD.Studio.EventInstance fmodExpEvent;

    private bool hasStartSound;
    /// <summary>
    /// CurrencyGain property to set and get the gaied currency amount calling animations that need to play
    /// </summary>
    /// <value>The currency gain.</value>
    public int CurrencyGain
    {
        get
        {
            return m_currencyGain;
        }
        set
        {
            if (value > m_currencyGain)
            {
                m_newTotalCurrency = PlayerProxy.LocalPlayerProfile.Currency - value;
                CurrencyText.text = m_newTotalCurrency.ToString();
            }
            m_currencyGain = value;
        }
    }

    /// <summary>
    /// ExpGain property to set and get the gain exp and calling animations as well as last level and progress bar of the level
    /// </summary>
    /// <value>The exp gain.</value>
    public int ExpGain
    {
        get
        {
            return m_expGain;
        }
        set
        {
            if (value > m_expGain)
            {
                m_startExp = PlayerProxy.LocalPlayerProfile.Exp - value;
                m_newExp = 0;
                float expBetweenLevels = (PlayerProxy.LocalPlayerProfile.ExpBetweenLevels);
                int newLevel = Mathf.FloorToInt(m_startExp / expBetweenLevels);
                LevelText.text = newLevel.ToString();
                float currentLevelTotalExpBetweenLevel = m_startExp - (newLevel * expBetweenLevels);
                float progress = (currentLevelTotalExpBetweenLevel / expBetweenLevels);
                float newWidth = Mathf.Lerp(EmptyBarRectWidth, FullBarRectWidth, progress);
                BarRect.sizeDelta = new Vector2(newWidth, BarRect.sizeDelta.y);
            }
            m_expGain = value;
        }
    }

    /// <summary>
    /// Reference to the player proxy
    /// </summary>
    /// <value>The player proxy.</value>
    public LocalPlayerProxy PlayerProxy
    {
        get
        {
            if (m_playerProxy == null)
            {
                m_playerProxy = FindObjectOfType<LocalPlayerProxy>();
            }
            return m_playerProxy;
        }
    }
    /// <summary>
    /// Use for initialization
    /// </summary>
    void Start()
    {
        StartCoroutine(DisplayGainAfterDelay());
        fmodExpEvent = FMODUnity.RuntimeManager.CreateInstance("event:/UI/ui_result_tick");
    }

    /// <summary>
    /// Waits so the player notice has gained level after results, and then proceeds to display changes
    /// </summary>
    /// <returns>The gain after delay.</returns>
    IEnumerator DisplayGainAfterDelay()
    {
        //While the states are being changed we dont display animations
        CurrencyGainedText.gameObject.SetActive(false);
        ExpGainedText.gameObject.SetActive(false);

        //Just in case we give opportunity to time and gameobject to get properly setted up
        yield return new WaitForSeconds(m_displayGainDelay);

        CurrencyGainedText.gameObject.SetActive(true);
        ExpGainedText.gameObject.SetActive(true);

        CurrencyGainedText.GetComponent<Animator>().SetTrigger("Play");
        ExpGainedText.GetComponent<Animator>().SetTrigger("Play");
        CurrencyGainedText.text = "+" + CurrencyGain.ToString();
        ExpGainedText.text = "+" + ExpGain.ToString();

        m_timer = -1.5f;
    }

    /// <summary>
    /// Intermetediate amounts for level exp, currency, and all forms of animations
    /// </summary>
    void Update()
    {
        //Waits until all the scenes are loaded
        for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
        {
            if (!UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).isLoaded)
            {
                return;
            }
        }

        m_timer += Time.deltaTime;
        if (m_timer > m_updateTime)
        {        
            m_timer = 0f;
            if (CurrencyGain != 0)
            {
                CurrencyGain--;
                m_newTotalCurrency++;
                CurrencyGainedText.text = "+" + CurrencyGain.ToString();
                CurrencyText.text = m_newTotalCurrency.ToString();

                if (CurrencyGain == 0)
                {
                    CurrencyGainedText.gameObject.SetActive(false);
                }
                else
                {
                    if (!CurrencyGainedText.gameObject.activeInHierarchy)
                    {
                        CurrencyGainedText.gameObject.SetActive(true);
                    }
                }
            }
            else if (CurrencyGain <= 0)
            {
                CurrencyGainedText.gameObject.SetActive(false);
            }


            if (ExpGain != 0)
            {
                if (!hasStartSound)
                {
                    fmodExpEvent.start();
                    FMODUnity.RuntimeManager.PlayOneShot("event:/UI/ui_resut_rise");
                    hasStartSound = true;
                }

                ExpGain--;
                m_newExp++;
                ExpGainedText.text = "+" + ExpGain.ToString();
                LevelText.text = m_newExp.ToString();

                if (ExpGain == 0)
                {
                    ExpGainedText.gameObject.SetActive(false);
                    fmodExpEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                }
                else
                {
                    if (!ExpGainedText.gameObject.activeInHierarchy)
                    {
                        ExpGainedText.gameObject.SetActive(true);
                    }
                }

                float progress = 0;
                if (PlayerProxy)
                {
                    float expBetweenLevels = (PlayerProxy.LocalPlayerProfile.ExpBetweenLevels);
                    float exp = m_startExp + m_newExp;
                    m_newLevel = Mathf.FloorToInt(exp / expBetweenLevels);
                    float currentLevelTotalExpBetweenLevel = exp - (m_newLevel * expBetweenLevels);
                    progress = (currentLevelTotalExpBetweenLevel / expBetweenLevels);
                }
                float newWidth = Mathf.Lerp(EmptyBarRectWidth, FullBarRectWidth, progress);
                BarRect.sizeDelta = new Vector2(newWidth, BarRect.sizeDelta.y);

                if (LevelText.text != m_newLevel.ToString())
                {
                    LevelText.text = m_newLevel.ToString();
                }
            }
            else if (ExpGain <= 0)
            {
                ExpGainedText.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Called when gameobjects becomes disable, in this case wees reset all values, specially the timer for the delay since its not deterministic
    /// and can not be sure when this will be called, however its needed for the results which happens at the first few sescs
    /// </summary>
    void OnDisable()
    {
        StopAllCoroutines();
        fmodExpEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        hasStartSound = false;
    }

    void OnDestroy()
    {
        fmodExpEvent.release();
    }
}
