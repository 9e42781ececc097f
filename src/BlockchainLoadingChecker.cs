/*
 * Shows a status panel while BlockManager or KittyManager is refreshing. Update watches their
 * IsRefreshing flags, shows an "Adding" message when either starts, and once both have stopped it
 * runs a coroutine that reports their combined AssetsAdded count before hiding the panel. Each
 * enable arms one such cycle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public partial class BlockchainLoadingChecker : MonoBehaviour
{
    public BlockchainManager BlockManager;
    public KryptoKittyManager KittyManager;
    public TextMeshProUGUI AddressInfoText;
    public GameObject AdressInformationObject;

    /// <summary>
    /// This becomes true once the "Adding" message is shown, so the result is reported only after a
    /// refresh has actually been seen.
    /// </summary>
    private bool m_assetsIsUpForGrab;
    private bool m_addingAssets;

    private bool m_canCheckForAssets;

    private void OnEnable()
    {
        // This re-arms a single watch cycle. If no refresh starts while the component is enabled,
        // the panel stays hidden and polling never ends.
        m_canCheckForAssets = true;
        AdressInformationObject.SetActive(false);
    }

    void Update()
    {
        if(m_canCheckForAssets)
        {
            m_addingAssets = BlockManager.IsRefreshing || KittyManager.IsRefreshing;

            if(m_addingAssets && !m_assetsIsUpForGrab)
            {
                DisplayAssetFetchInfo(true);
                m_assetsIsUpForGrab = true;
            }
            else if( !m_addingAssets && m_assetsIsUpForGrab)
            {
                DisplayAssetFetchInfo(false);
                m_assetsIsUpForGrab = false;
                // Polling stops here, so later refreshes show nothing until the component is
                // enabled again.
                m_canCheckForAssets = false;
            }
        }
    }

    void DisplayAssetFetchInfo(bool fetchState)
    {
        if (fetchState)
        {
            AdressInformationObject.SetActive(true);
            AddressInfoText.text = "Adding blockchain assets...";

        }
        else
        {
            StartCoroutine(DisplayAssetAmountInfo() );
        }
    }

    IEnumerator DisplayAssetAmountInfo()
    {
        // For example, 2 from one manager and 0 from the other shows "2 assets added!" for 3 s,
        // while a total of 0 shows two messages over 5 s.
        int assetsAdded = BlockManager.AssetsAdded + KittyManager.AssetsAdded;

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
