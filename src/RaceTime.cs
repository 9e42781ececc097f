/*
 * Keeps the race clock and drives the countdown, elapsed-time, finish-time and forced-end
 * displays. When a parent single-player race manager exists, it builds its own time from frame
 * deltas; otherwise it reads server-synchronised time or, without a sync component, the game
 * clock. StartRace sets the start time and countdown length, FinishRace freezes the elapsed time
 * as the finish duration, and StartForcedEndTime starts a visible 20-second countdown. While
 * enabled it registers itself on the local player proxy.
 */
using FMODUnity;
using TMPro;
using UnityEngine;


public class RaceTime : MonoBehaviour {

    public LocalPlayerProxy PlayerProxy;

    public NetworkTimeSync NetTimeSync;

    public SingleplayerRaceManager SingleplayerRaceManager {
        get {
            if (!m_singleplayerRaceManager) {
                m_singleplayerRaceManager = GetComponentInParent<SingleplayerRaceManager>();
            }

            return m_singleplayerRaceManager;
        }
    }

    public float CurrentTime {
        get {
            if (SingleplayerRaceManager) {
                return m_currentTime;
            }

            return NetTimeSync != null ? NetTimeSync.GetServerTimeFromLocalTime() : Time.time;
        }
        // Writes are ignored unless a single-player manager exists, because otherwise the time
        // comes from the network or the game clock.
        set {
            if (SingleplayerRaceManager) {
                m_currentTime = value;
            }
        }
    }

    public float CountDown {
        get {
            return m_raceStartTime - CurrentTime;
        }
    }

    /// <summary>
    /// Example: a CountDown of 2.3 shows 3 seconds and gives a fraction of 0.3.
    /// </summary>
    public float CountDownSeconds {
        get {
            return Mathf.Ceil(CountDown);
        }
    }

    public float CountDownFraction {
        get {
            return CountDown - Mathf.Floor(CountDown);
        }
    }

    /// <summary>
    /// The unit is in seconds
    /// </summary>
    public float RaceElapsedTime {
        get {
            return CurrentTime - m_raceStartTime;
        }
    }

    /// <summary>
    /// True from the start time onward. Before StartRace is called the start time is 0, so any
    /// non-negative clock counts as started.
    /// </summary>
    public bool RaceStarted {
        get {
            return RaceElapsedTime >= 0;
        }
    }

    private float m_raceStartTime;

    private float m_raceFinishDuration;

    private float m_raceStartCountdownDuration;

    public TextMeshProUGUI RaceElapsedTimeText;

    public TextMeshProUGUI RaceFinishTimeText;

    public TextMeshProUGUI RaceForcedEndTimeText;

    [HideInInspector]
    public float RaceForcedEndTime = 20;

    private bool m_forcedRaceEndInitiated;

    public bool ForcedRaceEndInitiated { get => m_forcedRaceEndInitiated;
        set {
            if (RaceForcedEndTimeText != null) {
                RaceForcedEndTimeText.gameObject.SetActive(value);
            }

            m_forcedRaceEndInitiated = value;
        }
    }

    // Inspector
    public TextMeshProUGUI CountdownText;
    public float CountdownTextScaleStart;
    public float CountdownTextScaleEnd;
    private const float m_constForcedEndTime = 20;
    private bool countdownTriggered;
    // Internal
    private SingleplayerRaceManager m_singleplayerRaceManager;
    private float m_currentTime;

    void OnEnable() {

        if (RaceForcedEndTimeText != null) {
            RaceForcedEndTimeText.gameObject.SetActive(false);
            RaceForcedEndTime = m_constForcedEndTime;
        }

        PlayerProxy.LocalRaceTime = this;
    }

    void Update() {

        // All three texts are hidden first, so each frame shows only the one that the branches
        // below turn back on.
        CountdownText.gameObject.SetActive(false);
        RaceElapsedTimeText.gameObject.SetActive(false);
        RaceFinishTimeText.gameObject.SetActive(false);

        if (SingleplayerRaceManager) {
            CurrentTime += Time.deltaTime;
        }

        float currentTime = CurrentTime;

        // A positive finish duration means the race has ended, and the finish time then replaces
        // every other display.
        if (m_raceFinishDuration > 0f) {
            RaceFinishTimeText.text = m_raceFinishDuration.ToString("0.000");
            RaceFinishTimeText.gameObject.SetActive(true);
            return;
        }

        // Example: with a start at 10 and a 3-second countdown, numbers show from 7 on. At 8.4 the
        // display shows 2, scaled between the end and start scales by the fraction 0.6.
        float startShowNumbersTime = m_raceStartTime - m_raceStartCountdownDuration;

        if (currentTime < startShowNumbersTime) {
            return;
        }

        if (currentTime < m_raceStartTime) {
            CountdownText.gameObject.SetActive(true);

            CountdownText.text = Mathf.RoundToInt(CountDownSeconds).ToString();

            CountdownText.transform.localScale = Vector3.one * 
                Mathf.Lerp(CountdownTextScaleEnd, CountdownTextScaleStart, CountDownFraction);

            // The chime plays once per enable, on the first frame the shown number is 3; OnDisable
            // resets the flag.
            if (CountDownSeconds == 3 && !countdownTriggered) {
                RuntimeManager.PlayOneShot("event:/Alerts, Announcements, Stingers/race_start_countdown_chimes");
                countdownTriggered = true;
            }

        } else {
            RaceElapsedTimeText.gameObject.SetActive(true);
            RaceElapsedTimeText.text = RaceElapsedTime.ToString("0.00");
            if (ForcedRaceEndInitiated) {
                // The forced-end countdown only ticks down once the race is running.
                RaceForcedEndTime -= Time.deltaTime;
                RaceForcedEndTimeText.text = RaceForcedEndTime.ToString("F1");
            }
        }
    }

    public void StartRace(float startTime, float countdownDuration) {
        m_raceStartTime = startTime;
        m_raceStartCountdownDuration = countdownDuration;
        m_raceFinishDuration = 0;
    }

    public void StartForcedEndTime() {
        RaceForcedEndTime = m_constForcedEndTime;
        ForcedRaceEndInitiated = true;
    }

    /// <summary>
    /// Returns the elapsed seconds at the moment of the call. Once that value is positive, Update
    /// switches to the finish display.
    /// </summary>
    public float FinishRace() {
        m_raceFinishDuration = RaceElapsedTime;
        ForcedRaceEndInitiated = false;
        return m_raceFinishDuration;
    }

    void OnDisable() {
        PlayerProxy.LocalRaceTime = null;
        CurrentTime = 0f;
        countdownTriggered = false;
        ForcedRaceEndInitiated = false;
    }
}
