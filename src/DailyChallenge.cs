/*
 * Runs one daily challenge at a time and keeps its status, type, date and baseline counters in
 * PlayerPrefs, mirroring each write to the cloud. The saved status drives RefreshChallenges, which
 * follows a fixed cycle: empty or "NotActive", then "Active", then "Completed". In the idle state
 * a random challenge is offered once the stored date is no longer today. StartChallenge records
 * the baseline counters and the date, and ClaimReward pays out and resets the cycle. Every
 * transition ends by calling RefreshChallenges to redraw the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public partial class DailyChallenge : MonoBehaviour {

    public LocalPlayerProxy PlayerProxy;

    public TextMeshProUGUI ChallengeDescriptionText;
    public TextMeshProUGUI KrystalRewardText;
    public TextMeshProUGUI ExpRewardText;
    public TextMeshProUGUI ProgressText;
    public Button StartButton;
    public TextMeshProUGUI StartText;
    public GameObject NoChallengeAvailableObject;
    public GameObject StartedTextObject;
    public GameObject RewardTextObject;

    public enum ChallangeTypes {
        None,
        Win3OnlineOrOfflineMatch,
        Play8Games,
        BeatHardOnPretzelPandemonium,
        BeatHardOnSerpentsPass
    }

    [System.Serializable]
    public class ChallengeSettings {
        public ChallangeTypes Challenge;
        public string Description;
        public int KrystalReward;
        public int ExpReward;
    }
    public List<ChallengeSettings> Challenges;

    /// <summary>
    /// These PlayerPrefs keys are also used as the cloud keys, so renaming one strands any value
    /// already saved under the old name.
    /// </summary>
    const string m_challengeStatusSaveString = "Challenge";
    const string m_challengeTypeSaveString = "ChallengeType";
    const string m_challengeDateSaveString = "ChallengeDate";

    const string m_challengeStart_Wins_SaveString = "ChallengeStartWins";
    const string m_challengeStart_GamesPlayed_SaveString = "ChallengeStartGamesPlayed";
    const string m_challengeStart_PretzelPandemoniumWon_SaveString = "ChallengePretzelPandemoniumWon";


    #region accessors

    /// <summary>
    /// Resolves a challenge only while the status is "Active" and returns null otherwise.
    /// </summary>
    public ChallengeSettings ActiveChallenge {
        get {
            if(m_challengeStatus == "Active") {
                return GetStandbyChallenge(m_challengeType);
            }
            return null;
        }
    }
    /// <summary>
    /// Resolves the stored type whatever the status, so the rewards can still be read after
    /// completion.
    /// </summary>
    public ChallengeSettings StandbyChallenge {
        get {
            return GetStandbyChallenge(m_challengeType);
        }
    }


    /// <summary>
    /// Each setter writes PlayerPrefs first and then queues the same key and value for the cloud.
    /// </summary>
    string m_challengeStatus {
        get {
            return PlayerPrefs.GetString(m_challengeStatusSaveString);
        }
        set {
            PlayerPrefs.SetString(m_challengeStatusSaveString, value);
            SocialPlatformsManager.Instance.AddPrefToCloud(m_challengeStatusSaveString, CloudPrefType.String, value);
        }
    }

    string m_challengeType {
        get {
            return PlayerPrefs.GetString(m_challengeTypeSaveString);
        }
        set {
            PlayerPrefs.SetString(m_challengeTypeSaveString, value);
            SocialPlatformsManager.Instance.AddPrefToCloud(m_challengeTypeSaveString, CloudPrefType.String, value);
        }
    }

    string m_challengeDate {
        get {
            return PlayerPrefs.GetString(m_challengeDateSaveString);
        }
        set {
            PlayerPrefs.SetString(m_challengeDateSaveString, value);
            SocialPlatformsManager.Instance.AddPrefToCloud(m_challengeDateSaveString, CloudPrefType.String, value);
        }
    }


    /// <summary>
    /// Holds the MatchesWon count at the moment the challenge started, and progress is measured
    /// from it.
    /// </summary>
    private int m_challengeStartWins {
        get {
            return PlayerPrefs.GetInt(m_challengeStart_Wins_SaveString);
        }
        set {
            PlayerPrefs.SetInt(m_challengeStart_Wins_SaveString, value);
            SocialPlatformsManager.Instance.AddPrefToCloud(m_challengeStart_Wins_SaveString, CloudPrefType.Int, value);
        }
    }

    private int m_challengeStartGamesPlayed {
        get {
            return PlayerPrefs.GetInt(m_challengeStart_GamesPlayed_SaveString);
        }
        set {
            PlayerPrefs.SetInt(m_challengeStart_GamesPlayed_SaveString, value);
            SocialPlatformsManager.Instance.AddPrefToCloud(m_challengeStart_GamesPlayed_SaveString, CloudPrefType.Int, value);
        }
    }

    #endregion

    public bool IsCompleted() {
        string status = PlayerPrefs.GetString(m_challengeStatusSaveString);
        if (status == "Completed") {
            return true;
        }
        return false;
    }


    /// <summary>
    /// Starts by hiding every element and clearing the text, so each branch below only switches on
    /// what its state needs.
    /// </summary>
    public void RefreshChallenges() {
        NoChallengeAvailableObject.SetActive(false);
        StartedTextObject.SetActive(false);
        RewardTextObject.SetActive(false);
        ProgressText.gameObject.SetActive(false);
        SetStartButtonState(false);

        ChallengeDescriptionText.text = string.Empty;
        KrystalRewardText.text = string.Empty;
        ExpRewardText.text = string.Empty;

        Debug.Log("[DailyChallenge] challengeStatus: " + m_challengeStatus);
        Debug.Log("[DailyChallenge] activeChallengeType: " + m_challengeType);
        Debug.Log("[DailyChallenge] lastChallengeDate: " + m_challengeDate);

        //CHALLENGE IS ACTIVE
        if (m_challengeStatus == "Active") {
            StartedTextObject.SetActive(true);
            RewardTextObject.SetActive(true);
            ProgressText.gameObject.SetActive(true);
            SetChallengeDetails();

            // Worked example: if the challenge started at 5 wins and the player now has 7, the
            // label reads "Progress: 2/3". At 8 wins the status becomes "Completed".
            if(ActiveChallenge.Challenge == ChallangeTypes.Win3OnlineOrOfflineMatch) {
                if (PlayerProxy.LocalPlayerProfile.MatchesWon >= m_challengeStartWins + 3) {
                    ProgressText.text = "Progress: 3/3";
                    m_challengeStatus = "Completed";
                } else {
                    ProgressText.text = "Progress: " + (PlayerProxy.LocalPlayerProfile.MatchesWon - m_challengeStartWins).ToString() + "/3";
                }
            } else if (ActiveChallenge.Challenge == ChallangeTypes.Play8Games) {
                // The count includes every match played, not only wins, and is measured against
                // the MatchesPlayed baseline.
                if (PlayerProxy.LocalPlayerProfile.MatchesPlayed >= m_challengeStartGamesPlayed + 8) {
                    ProgressText.text = "Progress: 8/8";
                    m_challengeStatus = "Completed";
                } else {
                    ProgressText.text = "Progress: " + (PlayerProxy.LocalPlayerProfile.MatchesPlayed - m_challengeStartGamesPlayed).ToString() + "/8";
                }
            }

            //CHALLENGE IS INACTIVE
        } else if ((m_challengeStatus == "NotActive" || m_challengeStatus == null || m_challengeStatus == string.Empty)) {
            // Dates are compared as short-date strings, so a new challenge is offered only on a
            // different calendar day from the one last stored.
            if (m_challengeDate != System.DateTime.Today.ToShortDateString()) {
                RewardTextObject.SetActive(true);                
                SetStartButtonState(true);
                // The upper bound of the integer Random.Range is exclusive, so with 4 entries the
                // index is 0 to 3.
                int randomChallenge = Random.Range(0, Challenges.Count);
                // Only the type is saved here and the status stays idle. The same challenge is
                // therefore shown until StartChallenge runs, unless the day changes first.
                CreateChallengeType(Challenges[randomChallenge]);
                SetChallengeDetails();

            } else {
                NoChallengeAvailableObject.SetActive(true);
            }

            //CHALLENGE IS COMPLETED
        }
        // This is a separate if, not an else-if, so a challenge that the Active branch just marked
        // "Completed" is shown with its rewards in the same call.
        if (m_challengeStatus == "Completed") {            
            RewardTextObject.SetActive(true);
            StartedTextObject.SetActive(true);
            ProgressText.gameObject.SetActive(true);
            SetChallengeDetails();
            KrystalRewardText.text = StandbyChallenge.KrystalReward.ToString() + " Krystals";
            ExpRewardText.text = StandbyChallenge.ExpReward.ToString() + " Exp";
        }        
    }

    void CreateChallengeType(ChallengeSettings newChallenge) {
        m_challengeType = newChallenge.Challenge.ToString();
    }

    public void StartChallenge() {
        StartedTextObject.SetActive(true);
        ProgressText.gameObject.SetActive(true);

        m_challengeStatus = "Active";
        // The date is stamped at start time, so a challenge started today cannot be replaced by
        // another one today.
        m_challengeDate = System.DateTime.Today.ToShortDateString();
        // ActiveChallenge is only non-null because the status was set to "Active" on the line
        // above. The baseline for the chosen type is taken from the current profile counters.
        if (ActiveChallenge.Challenge == ChallangeTypes.Win3OnlineOrOfflineMatch) {
            m_challengeStartWins = PlayerProxy.LocalPlayerProfile.MatchesWon;
        }
        if(ActiveChallenge.Challenge == ChallangeTypes.Play8Games) {
            m_challengeStartGamesPlayed = PlayerProxy.LocalPlayerProfile.MatchesPlayed;
        }

        RefreshChallenges();
    }

    /// <summary>
    /// This reads StandbyChallenge, because after the reset below the type becomes "None" and no
    /// longer resolves to a challenge.
    /// </summary>
    public void ClaimReward() {       
        PlayerProxy.LocalPlayerProfile.Currency += StandbyChallenge.KrystalReward;
        PlayerProxy.LocalPlayerProfile.Exp += StandbyChallenge.ExpReward;
        m_challengeStatus = "NotActive";
        m_challengeType = "None";
        // Stamping today's date makes the idle branch show "no challenge available" until the next
        // calendar day.
        m_challengeDate = System.DateTime.Today.ToShortDateString();
        RefreshChallenges();
    }

    #region ui

    void SetStartButtonState(bool state) {
        StartButton.interactable = state;
        if (!state) {
            // The label keeps its color and only its alpha changes: half alpha for disabled, full
            // alpha for enabled.
            StartText.color = new Color(StartText.color.r, StartText.color.g, StartText.color.b, 0.5f);
        } else {
            StartText.color = new Color(StartText.color.r, StartText.color.g, StartText.color.b, 1f);
        }
    }

    void SetChallengeDetails() {
        ChallengeDescriptionText.text = StandbyChallenge.Description;
        KrystalRewardText.text = StandbyChallenge.KrystalReward.ToString() + " Krystals";
        ExpRewardText.text = StandbyChallenge.ExpReward.ToString() + " Exp";
    }

    #endregion

    #region utility

    /// <summary>
    /// Matches by the enum's name string. An empty or unknown type, or "None" when the list has no
    /// None entry, returns null.
    /// </summary>
    ChallengeSettings GetStandbyChallenge(string challengeTypeString) {
        foreach (ChallengeSettings settings in Challenges) {
            if (settings.Challenge.ToString() == challengeTypeString) {
                return settings;
            }
        }
        return null;
    }

    #endregion
}
