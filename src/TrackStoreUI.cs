/*
 * Builds the track store list and runs its purchase flow on top of InGameStoreUI. Each enable
 * clears the list and rebuilds one item per track that is either flagged for the store or already
 * marked owned in PlayerPrefs, and whose scene can be loaded; owned tracks are moved to the top.
 * Clicking an unowned item leads to ProcessClick, either directly or after a permission check on
 * iOS, and ProcessClick shows a confirmation panel or a not-affordable panel. ConfirmBuy then
 * deducts the cost, records ownership and rebuilds the list.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;
using TMPro;
using System;
using Object = UnityEngine.Object;

public class TrackStoreUI : InGameStoreUI
{
    public enum TrackVote
    {
        Neutral = 0,
        Upvote = 1,
        Downvote = 2
    }

    /// <summary>
    /// Holds the most recently clicked track; ProcessClick reads it, so it must be set before that
    /// call.
    /// </summary>
    private TrackDesc m_descTryingToProcess = null;
    /// <summary>
    /// Set only when the clicked track was affordable; ConfirmBuy uses this value, not the last
    /// click.
    /// </summary>
    private TrackDesc m_trackTryingToBuy = null;

    public Sprite BackgroundPanel;

    protected void OnEnable()
    {
        base.OnEnable();
        RefreshTrackStore();
    }

    void AddTrackToStore(TrackDesc desc)
    {
        GameObject storeItemGameObject = Instantiate(TrackStoreItemPrefab, Scroller);
        storeItemGameObject.transform.localScale = new Vector3(1, 1, 1);
        storeItemGameObject.transform.localPosition = Vector3.zero;

        storeItemGameObject.SetActive(true);
        StoreItemUI storeItem = storeItemGameObject.GetComponent<StoreItemUI>();

        storeItem.Thumbnail.sprite = desc.Thumbnail;
        storeItem.NameText.text = desc.DisplayName;
        storeItem.BuyText.text = desc.Cost.ToString("F0");

        storeItem.SelectButton.onClick.AddListener(() => SelectTrack(desc, storeItem));
        storeItem.BuyButton.onClick.AddListener(() => SelectTrack(desc, storeItem));

        storeItem.VehicleStatsObject.SetActive(false);
        storeItem.ThumbnailColor.enabled = false;
        storeItem.BackgroundPanel.sprite = BackgroundPanel;
        storeItem.BackgroundPanel.color = BackgroundColor;
        storeItem.SelectButton.interactable = false;

        // show hide buy button if already unlocked
        string unlockStatus = PlayerPrefs.GetString(desc.ID);
        // Ownership is read from PlayerPrefs under the track ID. Each owned item moves to the
        // front as it is added, so owned tracks end up above unowned ones: added in the order B, A
        // (owned), C, the list shows A, B, C.
        if (unlockStatus != "Owned")
        {
            storeItemGameObject.transform.SetAsLastSibling();
            storeItem.BuyButton.gameObject.SetActive(true);
        }
        else // make sure it is first in list
        {
            storeItemGameObject.transform.SetAsFirstSibling();
            storeItem.BuyButton.gameObject.SetActive(false);
        }

        m_items.Add(storeItemGameObject);
    }

    void SelectTrack(TrackDesc desc, StoreItemUI item)
    {
        m_descTryingToProcess = desc;
        string unlockStatus = PlayerPrefs.GetString(desc.ID);
        if (unlockStatus != "Owned")
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // On iPhone the purchase waits on a permission check that is passed this object's
                // name and the method name "Callback".
                iOSICloudPermission.VerifyPermission(gameObject.name, "Callback");
            }
            else
            {
                ProcessClick();
            }
        }
    }

    public override void ProcessClick()
    {
        base.ProcessClick();
        if (PlayerProxy.LocalPlayerProfile.Currency >= m_descTryingToProcess.Cost)
        {
            BuyConfirmation.SetActive(true);
            m_trackTryingToBuy = m_descTryingToProcess;
        }
        else
        {
            NotAffordableObject.SetActive(true);
        }
        // The text is set in both branches, so it shows the clicked track's cost even when the
        // player cannot afford it.
        ConfirmationText.text = "Buy Track for " + m_descTryingToProcess.Cost.ToString() + " Krystals";
    }

    public void ConfirmBuy()
    {
        PlayerProxy.LocalPlayerProfile.Currency -= m_trackTryingToBuy.Cost;
        PlayerProxy.LocalPlayerProfile.AddNewTrackDescToOwned(m_trackTryingToBuy);
        Debug.Log("You bought: " + m_trackTryingToBuy.DisplayName);

        RefreshTrackStore();
    }

    public void AddTrackToOwnedForFree(TrackDesc freeTrack)
    {
        PlayerProxy.LocalPlayerProfile.AddNewTrackDescToOwned(freeTrack);
        Debug.Log("[TrackStoreUI] You got: " + freeTrack.DisplayName);
    }

    private void RefreshTrackStore()
    {
        ClearItems();

        foreach (var desc in PlayerProxy.PackResManager.Tracks)
        {
            // Owned tracks stay listed even when they are no longer flagged for the store.
            if (desc.ShowInStore || PlayerPrefs.GetString(desc.ID) == "Owned")
            {
                if (Application.CanStreamedLevelBeLoaded(desc.SceneName))
                {
                    AddTrackToStore(desc);
                }
            }
        }

        SetupWhitespacesBookmarksAndPosition();
    }



    private void OnDisable()
    {
        ClearItems();
    }
}
