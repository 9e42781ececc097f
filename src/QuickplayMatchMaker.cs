/*
 * A state machine over Unity's matchmaking service that pages through matches named MatchName. It
 * joins the first match that has players in it as a client. If the pages run out, it creates its
 * own match and hosts it. Each waiting state carries a 5 s timeout, checked by a polling
 * coroutine, that restarts the search from page 0. Callbacks check the current state so that stale
 * replies are dropped. The in-match and Undefined states have no timeout and stop both coroutines.
 * Every state change also sends an analytics event with the running counters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using System.Net.NetworkInformation;


public class QuickplayMatchMaker
{
    /// <summary>
    /// Passed as the domain to ListMatches and CreateMatch.
    /// </summary>
    public int DomainSilo = 0;

    private QuickplayManager m_parent;

    public enum States
    {
        Undefined,
        WaitForMatchList,
        WaitForJoin,
        WaitForCreate,
        InMatch_Server,
        InMatch_Client,
    }
    private States m_state;

    /// <summary>
    /// Matches per request. A page shorter than this is treated as the last one.
    /// </summary>
    public int PageSize = 10;
    /// <summary>
    /// Filled only by RefreshMatchList's callback and never by the paged search.
    /// </summary>
    public List<MatchInfoSnapshot> RefreshedMatches = new List<MatchInfoSnapshot>();
    
    private float m_findMatchStartTime;
    private float m_stateEnterTime;
    private Coroutine m_coroRequest;
    private Coroutine m_coroTimeout;
    private StateTimeoutCallback m_stateTimeoutCallback;
    private float m_timeoutDuration;
    /// <summary>
    /// Timeouts are polled at this interval, so a 5 s timeout fires between 5.0 and 5.5 s after the
    /// state is entered.
    /// </summary>
    public float StateTimeoutProcessingFrequency = 0.5f;

    /// <summary>
    /// Reported with every state event. The restart count includes the constructor's first start.
    /// </summary>
    private int m_analytics_restartIterationCount;
    private int m_analytics_matchedListedCount;
    private int m_analytics_matchedRejectedCount;

    private int m_pageIndex;
    private MatchInfo m_matchInfo;

    public QuickplayMatchMaker(QuickplayManager parent)
    {
        m_analytics_restartIterationCount = 0;
        m_analytics_matchedListedCount = 0;
        m_analytics_matchedRejectedCount = 0;

        m_findMatchStartTime = Time.time;

        m_parent = parent;

        RestartMatchmaking();
    }

    /// <summary>
    /// Has the form "&lt;product&gt;.v1.1", and every ListMatches call uses it as the name filter.
    /// </summary>
    public static string MatchName { get { return Application.productName + "." + QuickplayManager.ProtocolVersion; } }

    /// <summary>
    /// Set only in CreateMatch, to the full name including the player ID. The manager compares
    /// listed names against it.
    /// </summary>
    public string CurrentMatch;

    /// <summary>
    /// Starts the NetworkManager's matchmaker on first use, so callers never see it null.
    /// </summary>
    private NetworkMatch Matcher
    {
        get
        {
            if (m_parent.NetMan.matchMaker == null)
                m_parent.NetMan.StartMatchMaker();

            return m_parent.NetMan.matchMaker;
        }
    }

    public States State { get { return m_state; } }
    public float FindMatchElapsedDuration { get { return Time.time - m_findMatchStartTime; } }
    private float StateElapsedDuration { get { return Time.time - m_stateEnterTime; } }

    public bool HasTimeout { get { return m_timeoutDuration > 0f; } }
    /// <summary>
    /// Can go negative for up to one poll interval before the timeout callback runs.
    /// </summary>
    public float TimeRemaining { get { return m_timeoutDuration - StateElapsedDuration; } }

    private delegate void StateTimeoutCallback();

    private void GotoStateAnalyticsEvent(States state)
    {
        var eventData = new Dictionary<string, object>();
        eventData.Add("RestartIterationCount", m_analytics_restartIterationCount);
        eventData.Add("MatchesListedCount", m_analytics_matchedListedCount);
        eventData.Add("MatchesRejectedCount", m_analytics_matchedRejectedCount);

        AnalyticsService.CustomEvent(null, "MatchMakerState_" + state.ToString(), eventData);
    }

    /// <summary>
    /// If the polling loop is already running it is reused, and the new duration and callback take
    /// effect on its next poll.
    /// </summary>
    private void GotoStateWithTimeout(States state, float timeoutDuration, StateTimeoutCallback callback)
    {
        Debug.Log("[QPMatch] GotoState " + state.ToString() + " (timeout " + timeoutDuration.ToString("0.0") + ")");

        GotoStateAnalyticsEvent(state);

        m_stateEnterTime = Time.time;
        m_timeoutDuration = timeoutDuration;
        m_stateTimeoutCallback = callback;

        m_state = state;

        if(m_coroTimeout == null)
        {
            m_coroTimeout = m_parent.StartCoroutine(ProcessStateTimeout());
        }
    }

    /// <summary>
    /// Stops both the pending request and the polling loop, so no later timeout can restart
    /// matchmaking.
    /// </summary>
    private void GotoStateForever(States state)
    {
        Debug.Log("[QPMatch] GotoState " + state.ToString() + " (no timeout)");

        GotoStateAnalyticsEvent(state);

        m_stateEnterTime = Time.time;
        m_timeoutDuration = 0f;
        m_stateTimeoutCallback = null;

        m_state = state;

        StopCoro(ref m_coroRequest);
        StopCoro(ref m_coroTimeout);
    }

    /// <summary>
    /// Loops until StopCoro stops it. Each timeout callback re-enters a timed state, which resets
    /// the entry time, so the callback fires once per entry.
    /// </summary>
    private System.Collections.IEnumerator ProcessStateTimeout()
    {
        while (true)
        {
            if (StateElapsedDuration > m_timeoutDuration)
            {
                Debug.Log("[QPMatch] State " + m_state.ToString() + " timed out!");
                m_stateTimeoutCallback();
            }

            yield return new WaitForSeconds(StateTimeoutProcessingFrequency);
        }
    }

    /// <summary>
    /// Resets paging, so every retry searches again from the first page.
    /// </summary>
    private void RestartMatchmaking()
    {
        Debug.Log("[QPMatch] Restarting Matchmaking");
        m_analytics_restartIterationCount++;

        m_pageIndex = 0;
        RequestNextMatchPage(0);
    }

    /// <summary>
    /// Always fetches page 0 into RefreshedMatches without touching the state.
    /// </summary>
    public void RefreshMatchList()
    {
        string matchName = MatchName;
        Matcher.ListMatches(0, this.PageSize, matchName, true, m_parent.PlayerRank, DomainSilo, OnMatchList);
    }

    /// <summary>
    /// A successful reply with a null list keeps the previous RefreshedMatches.
    /// </summary>
    public void OnMatchList(bool success, string extendedInfo, List<MatchInfoSnapshot> matches)
    {
        if (success && matches != null)
        {
            RefreshedMatches = matches;
        }
        else if(success == false)
        {
            Debug.LogError("List match failed: " + extendedInfo);
        }
    }

    private void RequestNextMatchPage(int pageIndex)
    {
        string matchName = MatchName;
        Debug.Log("[QPMatch] RequestNextMatchPage  " + matchName);

        // The request starts first, and the state is set right after. If no reply arrives within 5
        // s, the request is stopped and the search restarts.
        m_coroRequest = Matcher.ListMatches(pageIndex, this.PageSize, matchName, true, m_parent.PlayerRank, DomainSilo, ProcessMatchList);

        // Just in case...
        GotoStateWithTimeout(States.WaitForMatchList, 5f, () =>
        {
            StopCoro(ref m_coroRequest);
            RestartMatchmaking();
        });
    }

    private void ProcessMatchList(bool success, string extendedInfo, List<MatchInfoSnapshot> matchList)
    {
        // The request has finished, so the handle is cleared before any restart can try to stop
        // it.
        m_coroRequest = null;

        if (!success)
        {
            Debug.LogError("[QPMatch] ListMatches Failed: " + extendedInfo);
            RestartMatchmaking();
            return;
        }

        // Drops replies that arrive after the matcher has left WaitForMatchList, for example after
        // Shutdown.
        if (m_state != States.WaitForMatchList)
        {
            Debug.LogError("[QPMatch] Unexpected ProcessMatchList callback in state " + m_state.ToString());
            return;
        }

        Debug.Log("[QPMatch] ProcessMatchList index:" + (m_pageIndex * PageSize) + " matches:" + matchList.Count);
        foreach(var match in matchList)
        {
            m_analytics_matchedListedCount++;

            Debug.Log("[QPMatch] Found Match: " + match.name);
            if (ConsiderMatch(match))
            {
                JoinMatch(match);
                return;
            }
            m_analytics_matchedRejectedCount++;
        }

        // With PageSize 10, a page of 10 requests the next page, while a page of 7 or 0 ends the
        // search and creates a match.
        bool isLastPage = matchList.Count < PageSize;
        if(isLastPage)
        {
            CreateMatch();
        }
        else
        {
            m_pageIndex++;
            RequestNextMatchPage(m_pageIndex);
        }
    }

    /// <summary>
    /// Rejects only matches with no players. Any other listed match is accepted.
    /// </summary>
    private bool ConsiderMatch(MatchInfoSnapshot match)
    {
        if (match.currentSize == 0)
            return false;

        return true;
    }

    private void JoinMatch(MatchInfoSnapshot match)
    {
        Debug.Log("[QPMatch] JoinMatch: " + match.name);

        // Joins by network ID with no password, empty addresses, score 0 and domain 0.
        m_coroRequest = Matcher.JoinMatch(match.networkId, string.Empty, string.Empty, string.Empty, 0, 0, MatchJoined);

        // Just in case...
        GotoStateWithTimeout(States.WaitForJoin, 5f, () =>
        {
            StopCoro(ref m_coroRequest);
            RestartMatchmaking();
        });
    }

    private void MatchJoined(bool success, string extendedInfo, MatchInfo matchInfo)
    {
        m_coroRequest = null;

        if (!success)
        {
            Debug.LogWarning("[QPMatch] JoinMatch Failed: " + extendedInfo);
            RestartMatchmaking();
            return;
        }

        if (m_state != States.WaitForJoin)
        {
            Debug.LogError("[QPMatch] Unexpected MatchJoined callback in state " + m_state.ToString());
            return;
        }

        Debug.Log("[QPMatch] MatchJoined");
        // Keeps the MatchInfo so DelistMatch and RelistMatch can address this match later. The
        // state changes before StartClient so the timeout loop is already stopped.
        m_matchInfo = matchInfo;

        GotoStateForever(States.InMatch_Client);

        m_parent.NetMan.StartClient(m_matchInfo);
    }

    private void CreateMatch()
    {
        // <ProductName>.<Protocol> <PlayerID>
        string name = MatchName + " " + m_parent.LocalPlayerProxy.LocalPlayerProfile.uniqueID;

        CurrentMatch = name;

        Debug.Log("[QPMatch] CreateMatch: " + name);
        // Advertised immediately, with MaxMatchPlayerCount as its size.
        m_coroRequest = Matcher.CreateMatch(name, m_parent.MaxMatchPlayerCount, true, string.Empty, string.Empty, string.Empty, m_parent.PlayerRank, DomainSilo, MatchCreated);

        // Just in case...
        GotoStateWithTimeout(States.WaitForCreate, 5f, () =>
        {
            StopCoro(ref m_coroRequest);
            RestartMatchmaking();
        });
    }

    private void MatchCreated(bool success, string extendedInfo, MatchInfo matchInfo)
    {
        if (m_state != States.WaitForCreate) return; // a late reply: matchmaking has restarted since

        m_coroRequest = null;

        if (!success)
        {
            Debug.LogWarning("[QPMatch] CreateMatch Failed: " + extendedInfo);
            RestartMatchmaking();
            return;
        }

        Debug.Log("[QPMatch] MatchCreated");
        m_matchInfo = matchInfo;

        // Enters InMatch_Server before networking starts, then listens on the match and starts the
        // host with the same MatchInfo.
        GotoStateForever(States.InMatch_Server);

        NetworkServer.Listen(matchInfo, 9000);
        m_parent.NetMan.StartHost(matchInfo);
    }

    public void DelistMatch()
    {
        // Only a running server can delist, and it uses the MatchInfo kept from joining or
        // creating.
        if (!NetworkServer.active)
            return;

        Debug.Log("[QPMatch] DelistMatch");

        var matchInternal = m_parent.NetMan.matchMaker;
        // Marks the match unlisted so new searches stop finding it. RelistMatch sets it listed
        // again.
        matchInternal.SetMatchAttributes(m_matchInfo.networkId, false, 0, SetMatchAttributes);
    }

    public void RelistMatch()
    {
        if (!NetworkServer.active)
            return;

        Debug.Log("[QPMatch] RelistMatch");

        var matchInternal = m_parent.NetMan.matchMaker;
        matchInternal.SetMatchAttributes(m_matchInfo.networkId, true, 0, SetMatchAttributes);
    }

    private void SetMatchAttributes(bool success, string extendedInfo)
    {
        if(!success)
        {
            Debug.LogError("[QPMatch] SetMatchAttributes Failed: " + extendedInfo);
            return;
        }

        Debug.Log("[QPMatch] SetMatchAttributes Success!");
    }

    /// <summary>
    /// Delists a hosted match, then goes to Undefined, which stops any pending request and the
    /// timeout loop.
    /// </summary>
    public void Shutdown()
    {
        Debug.Log("[QPMatch] Shutdown");
        DelistMatch();

        GotoStateForever(States.Undefined);
    }

    /// <summary>
    /// The field is cleared through the ref, so a second call does nothing and returns false. The
    /// return value tells whether a coroutine was stopped.
    /// </summary>
    private bool StopCoro(ref Coroutine coro)
    {
        if (coro != null)
        {
            (coro == m_coroRequest ? (MonoBehaviour)Matcher : m_parent).StopCoroutine(coro); // requests run on the matcher
            coro = null;
            return true;
        }
        return false;
    }
}
