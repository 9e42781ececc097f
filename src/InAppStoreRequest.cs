using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Class in charge of checking if the system has been initialized correctly aswell as checking whwther iCLoud permissions have been granted
/// 
/// Main file = iOSICloudPermission
/// </summary>
public partial class InAppStoreRequest : MonoBehaviour
{
    public Purchaser InAppPurchaseManager;
    public TextMeshProUGUI LoadingText;
    public GameObject Granted;
    public GameObject Denied;
    public GameObject InitializeLoading;
    bool m_storeIsActive;

    float m_timer = 0.0f;
    float m_storeTimeout = 5.0f;

    //!Property to access the initialization status from the in app purchase manager
    bool isInitialized { get { return InAppPurchaseManager.IsInitialized(); } }

    void OnEnable()
    {
        LoadingText.text = "Initializing store...";
        Granted.SetActive(false);
        Denied.SetActive(false);
        InitializeLoading.SetActive(true);
     
    }
    void Update()
    {
        if (isInitialized && !m_storeIsActive)
        {
            VerifyPermission();
            m_storeIsActive = true;
        }

        m_timer += Time.deltaTime;

        if(m_timer > m_storeTimeout && m_storeIsActive == false)
        {
            LoadingText.text = "Failed to initialize store, check your internet connection and try again";
        }
    }

    void OnDisable()
    {
        m_timer = 0.0f;
        m_storeIsActive = false;
    }

    public void VerifyPermission()
    {
        if (Application.platform != RuntimePlatform.IPhonePlayer)
        {
            InitializeLoading.SetActive(false);
            Granted.SetActive(true);
            return;
        }
        iOSICloudPermission.VerifyPermission(gameObject.name, "Callback");
    }

    //This name is determined by the plugin developer unfortunatelly
    void Callback(string permissionWasGranted)
    {
        InitializeLoading.SetActive(false);
        Debug.Log("Callback.permissionWasGranted = " + permissionWasGranted);
        if (permissionWasGranted == "true")
        {
            Granted.SetActive(true);
        }
        else
        {
            Denied.SetActive(true);
        }
    }
}
