/*
 * Lobby screen that lists the tracks players can race and shows match status. Start creates one
 * picker per known track. Every frame, Update hides all pickers, then for each occupied slot shows
 * its emblem and name and re-enables each picker whose track is in that slot's received list,
 * marking that slot's icon on it. For the local client, it then labels each visible track as owned
 * by the local player or by others and rates its chance from the share of players listing it.
 * UpdateStatusTexts shows matchmaking or loading status, and SelectIDToRace sets the loading
 * image.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using UnityEngine.Networking;

public partial class QuickplayLobbyUI : MonoBehaviour
{
    public QuickplayManager Manager;
    public EmblemManager EmblemMan;
    public LocalPlayerProxy PlayerProxy;
    public Transform TrackContent;
    public GameObject MultiplayerTrackPickUIObject;
    public Image SelectedTrackLoadImage;

    public Text[] PlayerNameText;
    public Text TrackNameText;

    public TextMeshProUGUI StatusTextMajor;
    public TextMeshProUGUI StatusTextMinor;

    public Button StartRaceButton;
    public Button DevTrackSelectButton;
    public GameObject DevTrackSelection;
    public GameObject DetailsContainer;
    public GameObject StatusContainer;

    /// <summary>
    /// Chooses which of the details and status containers is shown; exactly one of the two is
    /// active after ToggleDetails or OnEnable.
    /// </summary>
    public bool ShowDetails;

    public List<TrackPickerUIObject> UITracks = new List<TrackPickerUIObject>();

    public List<Image> SlotStates;

    float m_startTime;

    public void ToggleDetails()
    {
        ShowDetails = !ShowDetails;
        DetailsContainer.SetActive(ShowDetails);
        StatusContainer.SetActive(!ShowDetails);
    }

    /// <summary>
    /// Creates one picker per track descriptor under TrackContent, in descriptor order, and shows
    /// each descriptor's thumbnail.
    /// </summary>
    void Start()
    {
        foreach (var desc in PlayerProxy.PackResManager.Tracks)
        {
            GameObject trackPickUIObject = Instantiate(MultiplayerTrackPickUIObject, TrackContent);
            TrackPickerUIObject newUITrack = new TrackPickerUIObject();
            newUITrack.TrackPickUIObject = trackPickUIObject;
            newUITrack.Desc = desc;
            newUITrack.TrackPickUI = trackPickUIObject.GetComponent<MultiplayerTrackPickUI>();
            newUITrack.TrackPickUI.Thumb.sprite = desc.Thumbnail;
            UITracks.Add(newUITrack);
        }
    }

    /// <summary>
    /// Resets the lobby each time it is shown: the start button is disabled, names are cleared, and
    /// dev track selection is hidden, with its button shown only when ManualDevTrackSelect is set.
    /// </summary>
    void OnEnable()
    {
        StartRaceButton.interactable = false;
        foreach (Text text in PlayerNameText)
        {
            text.text = string.Empty;
        }

        DetailsContainer.SetActive(ShowDetails);
        StatusContainer.SetActive(!ShowDetails);

        this.DevTrackSelection.SetActive(false);

        DevTrackSelectButton.gameObject.SetActive(Manager.ManualDevTrackSelect);

        m_startTime = Time.time;
    }

    /// <summary>
    /// Everything is hidden first so that only tracks listed by the slots occupied this frame
    /// reappear; the picker state is rebuilt from scratch every frame.
    /// </summary>
    void Update()
    {
        foreach (TrackPickerUIObject item in UITracks)
        {
            item.TrackPickUIObject.SetActive(false);
            foreach (Image slot in item.TrackPickUI.OwnSlots)
            {
                slot.gameObject.SetActive(false);
            }
        }

        int actualPlayers = 0;

        if ((Manager != null) && (Manager.Slots != null))
        {
            // PlayerNameText and SlotStates are indexed by slot index, so each needs at least as
            // many entries as Manager.Slots.
            for (int slotIndex = 0; slotIndex < Manager.Slots.Length; slotIndex++)
            {
                QuickplaySlot slot = Manager.Slots[slotIndex];

                if (slot == null)
                {
                    PlayerNameText[slotIndex].text = string.Empty;
                    SlotStates[slotIndex].gameObject.SetActive(false);
                }
                else
                {
                    SlotStates[slotIndex].gameObject.SetActive(true);
                    Sprite emblemSprite = EmblemMan.GetEmblemForLevel(Manager.Slots[slotIndex].PlayerLevel);
                    SlotStates[slotIndex].sprite = emblemSprite;

                    // set alpha to 0.5 if the slot is not local or single player
                    Color c = Color.white;
                    // Full opacity marks the local or single-player slot; other players' emblems
                    // are drawn at half opacity.
                    c.a = slot.IsLocalOrSinglePlayer ? 1.0f : 0.5f;
                    SlotStates[slotIndex].color = c;
                    Debug.Log("Manager.Slots[slotIndex].Tracks: " + Manager.Slots[slotIndex].Tracks);
                    if (Manager.Slots[slotIndex].Tracks != null)
                    {
                        Debug.Log("Manager.Slots[slotIndex].Tracks.PlayerTrackIDs: " + Manager.Slots[slotIndex].Tracks.PlayerTrackIDs);
                        foreach (string id in Manager.Slots[slotIndex].Tracks.PlayerTrackIDs)
                        {
                            AddToAvailableTracks(id, slotIndex, emblemSprite);
                        }
                    }

                    PlayerNameText[slotIndex].text = slot.PlayerName;
                    ++actualPlayers;
                }
            }
        }
        // Ownership and chance labels are written only once the local slot exists, since they
        // index OwnSlots by its Index.
        if (Manager != null && Manager.clientSide != null && Manager.clientSide.LocalSlot != null)
        {
            foreach (TrackPickerUIObject trackPick in UITracks)
            {
                if (trackPick != null && trackPick.TrackPickUI != null)
                {
                    if (trackPick.TrackPickUI.OwnText != null)
                    {
                        // A track counts as owned by you when the local slot's icon was re-enabled
                        // this frame, that is, when the local player's list contains the track.
                        bool ownsCurrentClientSlot = trackPick.TrackPickUI.OwnSlots[Manager.clientSide.LocalSlot.Index].gameObject.activeSelf;
                        trackPick.TrackPickUI.OwnText.text = ownsCurrentClientSlot ? "Owned by you" : "Owned by others";
                    }
                    if (trackPick.TrackPickUI.PrefText != null)
                    {
                        float pickNum = 0;
                        foreach (Image slot in trackPick.TrackPickUI.OwnSlots)
                        {
                            if (slot.gameObject.activeSelf)
                            {
                                pickNum++;
                            }
                        }
                        // Share of occupied slots listing this track; for example, with 3 players,
                        // 3 of 3 gives 1.0 (High), 2 of 3 gives 0.67 (Moderate) and 1 of 3 gives
                        // 0.33 (Low).
                        float trackPickPercentage = pickNum / actualPlayers;
                        if (trackPickPercentage > 0.9f)
                        {
                            trackPick.TrackPickUI.PrefText.text = "High Chance";
                        }
                        else if (trackPickPercentage < 0.4f)
                        {
                            trackPick.TrackPickUI.PrefText.text = "Low Chance";
                        }
                        else
                        {
                            trackPick.TrackPickUI.PrefText.text = "Moderate Chance";
                        }
                    }
                }
            }
        }

        UpdateStatusTexts(actualPlayers);

        // Dev track selection is usable only when at least one slot is occupied.
        DevTrackSelectButton.interactable = (actualPlayers > 0);
    }

    /// <summary>
    /// Matches pickers by descriptor ID, shows each match and sets its icon for the given slot to
    /// that slot's emblem; ids with no picker are ignored.
    /// </summary>
    void AddToAvailableTracks(string trackID, int playerSlot, Sprite slotSprite)
    {
        foreach (TrackPickerUIObject item in UITracks)
        {
            if (trackID == item.Desc.ID)
            {
                item.TrackPickUIObject.SetActive(true);
                item.TrackPickUI.OwnSlots[playerSlot].gameObject.SetActive(true);
                item.TrackPickUI.OwnSlots[playerSlot].sprite = slotSprite;
            }
        }
    }

    /// <summary>
    /// Copies the matching picker's thumbnail to the loading image; if no picker matches, the image
    /// is left unchanged.
    /// </summary>
    public void SelectIDToRace(string ID)
    {
        foreach (TrackPickerUIObject item in UITracks)
        {
            if (ID == item.Desc.ID)
            {
                SelectedTrackLoadImage.sprite = item.TrackPickUI.Thumb.sprite;
            }
        }
    }

    /// <summary>
    /// With no players, shows the matchmaking countdown: MatchSearchTimeout minus elapsed search
    /// time. For example, 30 minus 12.4 gives 17.6, shown as "18s"; at zero or below, the
    /// not-responding message is shown instead. With players, the text depends on the client state,
    /// and states not listed here leave the texts unchanged.
    /// </summary>
    void UpdateStatusTexts(int playerCount)
    {
        if (playerCount == 0)
        {
            StatusTextMajor.text = "Looking for match...";
            var duration = Manager.MatchSearchTimeout - Manager.matcher.FindMatchElapsedDuration;

            if (duration > 0)
            {
                StatusTextMinor.text = duration.ToString("0") + "s";
            }
            else
            {
                StatusTextMinor.text = "(matchmaking service not responding)";
            }
        }
        else
        {
            switch (Manager.clientSide.State)
            {
                case QuickplayClientManager.States.WaitForTrackSelection:
                    StatusTextMajor.text = "Looking for opponents...";
                    // A negative value means no deadline has been received yet or the deadline has
                    // passed, so the minor line is blanked.
                    var duration = Manager.clientSide.RemainingTimeToJoin;

                    if (duration >= 0.0f)
                    {
                        StatusTextMinor.text = duration.ToString("0") + "s";
                    }
                    else
                    {
                        StatusTextMinor.text = string.Empty;
                    }
                    break;

                case QuickplayClientManager.States.LoadingTrack:
                    StatusTextMajor.text = "Preparing race...";
                    string trackName = Manager.TrackManager.TrackName;
                    // Rounded to a whole percent, so progress of 0.996 already shows the loaded
                    // message.
                    int progressPct = Mathf.RoundToInt(Manager.TrackManager.LoadingProgress * 100.0f);
                    if (progressPct < 100)
                    {
                        StatusTextMinor.text = "Loading track " + trackName + " (" + progressPct + "%).";
                    }
                    else
                    {
                        StatusTextMinor.text = "Track " + trackName + " loaded!";
                    }
                    break;
            }
        }
    }
    public partial class TrackPickerUIObject
    {
        public GameObject TrackPickUIObject;
        public MultiplayerTrackPickUI TrackPickUI;
        public TrackDesc Desc;
    }
}
