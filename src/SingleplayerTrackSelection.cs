/*
 * Builds the singleplayer track store and handles selecting owned tracks and buying unowned ones.
 * RefreshTrackStore clears the list and adds a row for each track from PlayerProxy.PackResManager
 * whose scene is loadable and that is either shown in the store or already marked owned. Owned
 * rows go to the top and select the track; unowned rows go to the bottom and send both of their
 * buttons into the buy flow. Buying runs BuySelectTrack, then ProcessClick to check currency, then
 * ConfirmBuy, which spends the cost and rebuilds the list.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public partial class SingleplayerTrackSelection : InGameStoreUI
{
    [Serializable]
    public partial class SingleplayerTrackSetting
    {
        public bool Owned;
        public TrackDesc TrackDesc;
        public GameObject Track;
    }
    public SingleplayerTrackInformation TrackInformation;
    public SingleplayerDifficulty Difficulty;
    public SingleplayerRewards Rewards;
    /// <summary>
    /// Set by SelectTrack to an owned track; SingleplayerTrackSelectCondition reads it to choose
    /// its event.
    /// </summary>
    public SingleplayerTrackSetting CurrentSelectedTrackSetting;
    public GameObject PlaceARButtonObject;

    /// <summary>
    /// Track whose buy or select button was pressed last; ProcessClick reads it, so BuySelectTrack
    /// must set it first.
    /// </summary>
    private TrackDesc m_descTryingToProcess = null;
    /// <summary>
    /// Copied from the pending track only when the player can afford it, so ConfirmBuy acts on the
    /// last affordable choice.
    /// </summary>
    private TrackDesc m_trackTryingToBuy = null;

    public SingleplayerTrackSelection()
    {
        SelectedItemColor = Color.cyan;
    }

    /// <summary>
    /// Hides the base OnEnable and calls it first; the AR placement button and the difficulty UI
    /// stay hidden until an owned track is selected.
    /// </summary>
    protected new void OnEnable()
    {
        base.OnEnable();

        RefreshTrackStore();
        Difficulty.SetUIActiveState(false);

        PlaceARButtonObject.SetActive(false);
    }

    private void AddTrackToStore(TrackDesc desc)
    {
        GameObject newStoreItem = UnityEngine.Object.Instantiate(TrackStoreItemPrefab, Scroller);
        // Forces unit scale and zero local position under the scroller, whatever the prefab's own
        // values are.
        newStoreItem.transform.localScale = new Vector3(1, 1, 1);
        newStoreItem.transform.localPosition = Vector3.zero;
        newStoreItem.SetActive(true);
        
        SingleplayerTrackSetting newTrackSetting = new SingleplayerTrackSetting();
        newTrackSetting.Track = newStoreItem;
        newTrackSetting.TrackDesc = desc;

        StoreItemUI storeItem = newStoreItem.GetComponent<StoreItemUI>();

        storeItem.Thumbnail.sprite = desc.Thumbnail;
        storeItem.NameText.text = desc.DisplayName;
        storeItem.BuyText.text = desc.Cost.ToString("F0");

        storeItem.BuyButton.onClick.AddListener(() => BuySelectTrack(desc, storeItem));

        storeItem.VehicleStatsObject.SetActive(false);
        storeItem.ThumbnailColor.enabled = false;

        // Ownership is read from a PlayerPrefs string keyed by the track ID; any value other than
        // "Owned" counts as not owned.
        var trackPlayerPref = PlayerPrefs.GetString(desc.ID);
        if(trackPlayerPref != "Owned")
        {
            // Unowned rows move to the end of the list and owned rows to the front, so owned
            // tracks are listed first.
            newStoreItem.transform.SetAsLastSibling();
            storeItem.BuyButton.gameObject.SetActive(true);

            newTrackSetting.Owned = false;

            storeItem.SelectButton.onClick.AddListener(() => BuySelectTrack(desc, storeItem));
        }
        else
        {
            newStoreItem.transform.SetAsFirstSibling();
            storeItem.BuyButton.gameObject.SetActive(false);

            newTrackSetting.Owned = true;

            storeItem.SelectButton.onClick.AddListener(() => SelectTrack(newTrackSetting));
        }
            
        m_items.Add(newStoreItem);
    }

    public void SelectTrack(SingleplayerTrackSetting newTrackSelection)
    {
        // Unowned tracks are ignored here; they go through BuySelectTrack instead.
        if(newTrackSelection.Owned)
        {
            if(!PlaceARButtonObject.activeSelf)
                PlaceARButtonObject.SetActive(true);

            CurrentSelectedTrackSetting = newTrackSelection;
            Difficulty.SetUIActiveState(true);

            FMODUnity.RuntimeManager.PlayOneShot("event:/UI/rotating_meny_move");

            // Difficulty unlocks step by step: Easy is always available, Normal once Easy is
            // completed, Hard once Normal is completed. The preselected difficulty is the hardest
            // unlocked one; for example, Easy completed but not Normal enables and selects Normal
            // and leaves Hard disabled.
            var easyCompleted = PlayerProxy.LocalPlayerProfile.GetTrackWithDifficultyCompleted(newTrackSelection.TrackDesc.ID, "Easy");
            var normalCompleted = PlayerProxy.LocalPlayerProfile.GetTrackWithDifficultyCompleted(newTrackSelection.TrackDesc.ID, "Normal");
            
            SetButtonState(Difficulty.EasyButton, true);
            SetButtonState(Difficulty.NormalButton, easyCompleted);
            SetButtonState(Difficulty.HardButton, normalCompleted);
            

            if(normalCompleted)
            {
                Difficulty.SetDifficulty(Difficulty.HardButton);
            }
            else if(easyCompleted)
            {
                Difficulty.SetDifficulty(Difficulty.NormalButton);
            }
            else
            {
                Difficulty.SetDifficulty(Difficulty.EasyButton);
            }

            ChangeSelectionColor(CurrentSelectedTrackSetting.Track.GetComponent<StoreItemUI>());
        }
    }

    private void BuySelectTrack(TrackDesc desc, StoreItemUI item)
    {        
        m_descTryingToProcess = desc;

        // Tracks already marked owned do nothing here.
        if(PlayerPrefs.GetString(desc.ID) != "Owned")
        {
            // On iPhone the iCloud permission check runs first, naming this GameObject and a
            // "Callback" method for the reply; other platforms go straight to ProcessClick.
            if(Application.platform != RuntimePlatform.IPhonePlayer)
            {
                ProcessClick();
            }
            else
            {
                iOSICloudPermission.VerifyPermission(gameObject.name, "Callback");
            }
        }
    }

    public override void ProcessClick()
    {
        base.ProcessClick();

        // Enough currency opens the confirmation and arms m_trackTryingToBuy; otherwise the
        // not-affordable panel shows. The confirmation text is set in both cases.
        if(PlayerProxy.LocalPlayerProfile.Currency >= m_descTryingToProcess.Cost)
        {
            BuyConfirmation.SetActive(true);
            m_trackTryingToBuy = m_descTryingToProcess;
        }
        else
        {
            NotAffordableObject.SetActive(true);
        }

        ConfirmationText.text = "Buy Track for " + m_descTryingToProcess.Cost + " Krystals";
    }

    public void ConfirmBuy()
    {
        // Uses the track armed by ProcessClick, then rebuilds the store so every row is recreated
        // from the current ownership data.
        PlayerProxy.LocalPlayerProfile.Currency -= m_trackTryingToBuy.Cost;
        PlayerProxy.LocalPlayerProfile.AddNewTrackDescToOwned(m_trackTryingToBuy);

        Debug.Log("You bought: " + m_trackTryingToBuy.DisplayName);

        RefreshTrackStore();
    }

    public void ChangeSelectionColor(StoreItemUI item)
    {
        // Unity's boolean check is false for a missing or destroyed previous row, so only a live
        // one is reset to white.
        if(m_currentSelectedItem)
        {
            m_currentSelectedItem.BackgroundPanel.color = Color.white;
        }

        m_currentSelectedItem = item;

        m_currentSelectedItem.BackgroundPanel.color = SelectedItemColor;
    }

    private void RefreshTrackStore()
    {
        ClearItems();

        foreach(var track in PlayerProxy.PackResManager.Tracks)
        {
            if(track.ShowInStore || PlayerPrefs.GetString(track.ID) == "Owned")
            {
                // Tracks whose scene can't be loaded from this build are left out, even when
                // owned.
                if(Application.CanStreamedLevelBeLoaded(track.SceneName))
                {
                    AddTrackToStore(track);
                }
            }
        }
        
        SetupWhitespacesBookmarksAndPosition();
    }

    private void SetButtonState(GameObject buttonObject, bool state)
    {
        var text = buttonObject.GetComponentInChildren<TextMeshProUGUI>();
        var button = buttonObject.GetComponent<Button>();
        // Disabled buttons keep white text at half alpha; enabled ones are fully opaque.
        button.interactable = state;

        if(state)
        {
            text.color = new Color(1, 1, 1, 1);
        }
        else
        {
            text.color = new Color(1, 1, 1, 0.5f);
        }
    }
}
