/*
 * Lets the player enter a blockchain address. Spaces are stripped as the player types, and leaving
 * the field sends a request to the asset API; when that request succeeds, the address is saved to
 * the local player profile. While a check is armed, Update polls BlockManager and KittyManager,
 * showing an "Adding assets..." panel during a refresh and their combined AssetsAdded count
 * afterwards. A failed request skips the watch and shows the count straight away.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Networking;
using TMPro;


public partial class BlockchainWalletSaver : MonoBehaviour
{
    public LocalPlayerProxy SceneProxy;
    public BlockchainManager BlockManager;
    public KryptoKittyManager KittyManager;
    public TMP_InputField AddressInputField;
    public TextMeshProUGUI PlaceholderText;
    public TextMeshProUGUI AddressInfoText;
    public GameObject AdressInformationObject;

    private bool m_assetsIsUpForGrab;
    private bool m_addingAssets;

    private bool m_canCheckForAssets;

    private void OnEnable()
    {
        // This shows the saved address as the placeholder, or a prompt when none is saved. The
        // first OnEnable runs before Start, so SceneProxy must already be assigned in the
        // inspector at this point.
        if(SceneProxy.LocalPlayerProfile.BlockchainAddress == string.Empty)
        {
            PlaceholderText.text = "Blockchain adress";
        }
        else
        {
            PlaceholderText.text = SceneProxy.LocalPlayerProfile.BlockchainAddress;
        }
    }

    void Start()
    {
        if (!SceneProxy)
        {
            SceneProxy = FindObjectOfType<LocalPlayerProxy>();
        }

        // Listeners are added in Start, which runs once, so re-enabling the object does not
        // register them twice.
        AddressInputField.onDeselect.AddListener(delegate { TryAddress(); });
        AddressInputField.onValueChanged.AddListener(delegate { CheckValue(); });
    }

    void Update()
    {
        if(m_canCheckForAssets)
        {
            m_addingAssets = BlockManager.IsRefreshing || KittyManager.IsRefreshing;

            Debug.Log("BlockManager.IsRefreshing: " + BlockManager.IsRefreshing);
            Debug.Log("KittyManager.IsRefreshing: " + KittyManager.IsRefreshing);

            // The panel appears only on the first frame a refresh is seen, and the result is shown
            // only after that refresh ends.
            if (m_addingAssets && !m_assetsIsUpForGrab)
            {
                DisplayAssetFetchInfo(true);
                m_assetsIsUpForGrab = true;
            }
            else if( !m_addingAssets && m_assetsIsUpForGrab)
            {
                DisplayAssetFetchInfo(false);
                m_assetsIsUpForGrab = false;
                m_canCheckForAssets = false;
            }
        }   
    }

    void CheckValue()
    {
        if(AddressInputField.text.Contains(" "))
        {
            // Assigning text raises onValueChanged again, which calls this method a second time.
            // That pass finds no spaces and stops, so "ab cd" becomes "abcd" in one step.
            AddressInputField.text = AddressInputField.text.Replace(" ", string.Empty);
        }
    }

    void TryAddress()
    {
        // This runs on every deselect, even when the text did not change, so each loss of focus
        // sends a new request.
        StartCoroutine(CheckBlockchainAddress(AddressInputField.text));
    }

    IEnumerator CheckBlockchainAddress(string address)
    {
        // This arms the Update watch before the request is sent.
        m_canCheckForAssets = true;

        using (UnityWebRequest www = UnityWebRequest.Get("https://api.opensea.io/api/v1/assets?owner=" + address))
        {
            yield return www.SendWebRequest();


            // Only the response status matters here; the body is never read. Any successful reply
            // counts the address as usable and stores it on the profile.
            if (www.isNetworkError || www.isHttpError)
            {
                m_canCheckForAssets = false;
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("assets added!");
                SceneProxy.LocalPlayerProfile.BlockchainAddress = address;
            }
        }

        // This is false when the request failed or when Update has already finished a watch cycle,
        // and in either case the result text is shown directly.
        if(m_canCheckForAssets == false)
        {
            StartCoroutine(DisplayAssetAmountInfo());
        }
    }

    void DisplayAssetFetchInfo(bool fetchState)
    {
        if (fetchState)
        {
            AdressInformationObject.SetActive(true);
            AddressInfoText.text = "Adding assets...";
        }
        else
        {
            StartCoroutine(DisplayAssetAmountInfo() );
        }
    }

    IEnumerator DisplayAssetAmountInfo()
    {
        // For example, with 0 from both managers the player sees "No assets found!" for 2 s, then
        // a hint for 3 s, before the panel hides.
        int assetsAdded = BlockManager.AssetsAdded + KittyManager.AssetsAdded;
        Debug.Log("assetsAdded: " + assetsAdded);


        if(assetsAdded == 0)
        {
            AddressInfoText.text = "No assets found!";
            yield return new WaitForSeconds(2.0f);
            AddressInfoText.text = "Make sure that your blockchain address is valid.";
            yield return new WaitForSeconds(3.0f);
            AdressInformationObject.SetActive(false);
        }
        else
        {
            AddressInfoText.text = assetsAdded + " assets added!";
            yield return new WaitForSeconds(3.0f);
            AdressInformationObject.SetActive(false);
        }
    }
}
