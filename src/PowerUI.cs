/*
 * Drives the local player's crystal bar and power button. It finds the local vehicle's
 * VehiclePower once one exists, then eases the bar's width toward the gathered fraction. It swaps
 * the available and unavailable objects when the fraction reaches or leaves 1.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class PowerUI : MonoBehaviour
{

    public LocalPlayerProxy PlayerProxy;
    public RectTransform CrystalBar;
    public float CurrentWidthValue;
    private float m_startWidth;
    float m_maxWidth = 220;
    public VehiclePower m_localPower;
    public GameObject PowerAvailableObject;
    public GameObject NonAvailableObject;

    private bool m_canShowButton;

    public bool CanShowButton
    {
        get { return m_canShowButton; }
        set
        {
            // The two objects are always set to opposite states.
            PowerAvailableObject.SetActive(value);
            NonAvailableObject.SetActive(!value);
            m_canShowButton = value;
        }
    }

    public EventTrigger PowerButton;

    void Start()
    {
        m_startWidth = CrystalBar.rect.width;
    }
    void OnEnable()
    {
        CanShowButton = false;
    }

    void Update()
    {

        if (!m_localPower)
        {
            if (PlayerProxy.LocalVehicle != null)
            {
                m_localPower = PlayerProxy.LocalVehicle.GetComponent<VehiclePower>();
            }
        }
        else
        {
            float crystalPercentage = m_localPower.PowerCrystalGathered;
            // The fraction only fills the span above the starting width. With a start of 100 and
            // half the crystals, the target is 100 + 0.5 × 120 = 160.
            float availableExtraWidth = crystalPercentage * (m_maxWidth - m_startWidth);
            float widthvalue = m_startWidth + availableExtraWidth;

            CurrentWidthValue = Mathf.Lerp(CurrentWidthValue, widthvalue, Time.deltaTime * 2);
            CrystalBar.sizeDelta = new Vector2(CurrentWidthValue, CrystalBar.rect.height);

            // The button appears only at exactly 1, not at any lower fraction.
            if (m_localPower.PowerCrystalGathered == 1 && !CanShowButton)
            {
                CanShowButton = true;
            }
            else if (m_localPower.PowerCrystalGathered < 1 && CanShowButton)
            {
                CanShowButton = false;
            }
        }
    }
}
