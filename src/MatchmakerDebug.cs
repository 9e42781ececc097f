/*
 * Draws an IMGUI debug panel for the networking matchmaker, with buttons to create and list
 * matches and a status line for each request. Start starts NetMan's matchmaker, which CreateMatch
 * and ListMatches need. Listing walks through pages: each response callback filters its page, is
 * stored under its request coroutine for OnGUI to draw, and asks for the next page while pages
 * come back full. Created match names carry a UTC timestamp, from which OnGUI shows how long each
 * listed match has existed, and Log mirrors every message to the console and an optional Text.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using System.Collections.Generic;
using UnityEngine.UI;

public class MatchmakerDebug : MonoBehaviour
{
    public NetworkManager NetMan = null;            // Network Manager instace (Modified)
    public int Domain = 0;                          // MatchMaker Domain to communicate with.
    public GUIStyle ButtonStyle;
    public GUIStyle ListItemStyle;

    public string MatchName = "MMDebug";            // Match Host/Server name
    public int MatchListedSecondsMax = 10;          // Maximum number of seconds a match can be listed.
    public int PageSize = 10;                       // Maximum results per list page response.
    public bool IgnorePrivate = true;               // Client ignores private matches in list

    public int CreateButtonX = 10;
    public int CreateButtonY = 10;
    public int CreateButtonSizeX = 200;
    public int CreateButtonSizeY = 40;
    public int RequestButtonX = 10;
    public int RequestButtonY = 55;
    public int RequestButtonSizeX = 200;
    public int RequestButtonSizeY = 40;
    public int MatchListOriginX = 10;
    public int MatchListOriginY = 150;
    public int MatchListItemSizeX = 200;
    public int MatchListItemSizeY = 40;
    public int MatchListItemPaddingY = 5;

    /// <summary>
    /// Holds the accepted matches from all pages of the current listing; each List Matches press
    /// resets it.
    /// </summary>
    List<MatchInfoSnapshot> m_matches = null;

    /// <summary>
    /// Tracks one page request from send to callback; resTime stays 0 until the callback sets it.
    /// </summary>
    class MatchPageRequest
    {
        public Coroutine coro;
        public float reqTime;
        public float resTime;
        public int pageIndex;
        public bool success;
        public string extendedInfo;
        public List<MatchInfoSnapshot> matchList;
        public List<MatchInfoSnapshot> matchListAccepted;

        public override string ToString()
        {
            string status = "[Page " + pageIndex + "]";
            // A pending request shows the time waited so far; an answered one shows the response
            // time and either the accepted count or the failure text, so reqTime 12.0 and resTime
            // 12.8 give "[Page 0] (0.8)   3 acceptable matches".
            if (resTime > 0)
            {
                float duration = resTime - reqTime;
                status += " (" + duration.ToString("0.0") + ")";

                if (success)
                {
                    status += "   " + matchListAccepted.Count + " acceptable matches";
                }
                else
                {
                    status += "   FAILED: " + extendedInfo;
                }
            }
            else
            {
                float duration = Time.time - reqTime;
                status += " (" + duration.ToString("0.0") + ")";
            }

            return status;
        }
    }
    /// <summary>
    /// Keyed by the coroutine ListMatches returns; OnGUI draws each entry's status and accepted
    /// matches.
    /// </summary>
    Dictionary<Coroutine, MatchPageRequest> m_matchPageRequests = null;

    class MatchCreateRequest
    {
        public Coroutine coro;
        public float reqTime;
        public float resTime;
        public string matchName;
        public bool success;
        public string extendedInfo;
        public MatchInfo matchInfo;
        
        public override string ToString()
        {
            string status = string.Empty;
            float duration = resTime > 0 ? (resTime - reqTime) : (Time.time - reqTime);
            status += "[" + matchName + "]  (" + duration.ToString("0.0") + ")  " + (success ? "Ok" : extendedInfo);
            return status;
        }
    }
    /// <summary>
    /// Holds only the most recent create request, which is shown under the Create button.
    /// </summary>
    MatchCreateRequest m_createMatchReq = null;


    void Start()
    {
        // Overwrites the Inspector value of MatchName with QuickplayMatchMaker's.
        MatchName = QuickplayMatchMaker.MatchName;

        if (LogText)
        {
            LogText.text = string.Empty;
        }

        NetMan.StartMatchMaker();
    }

    void Update()
    {
    }

    void OnGUI()
    {
        if (GUI.Button(new Rect(CreateButtonX, CreateButtonY, CreateButtonSizeX, CreateButtonSizeY), "Create Match", ButtonStyle))
        {
            CreateMatch();
        }

        if (m_createMatchReq != null)
        {
            GUI.Label(new Rect(CreateButtonX, CreateButtonY + CreateButtonSizeY + 5, CreateButtonSizeX, CreateButtonSizeY), m_createMatchReq.ToString(), ListItemStyle);
        }

        if (GUI.Button(new Rect(RequestButtonX, RequestButtonY, RequestButtonSizeX, RequestButtonSizeY), "List Matches", ButtonStyle))
        {
            RequestMatchList();
        }

        if (m_matchPageRequests != null)
        {
            // Rows stack downward from the list origin: a page line, then its accepted matches
            // indented 30 px, then padding before the next page.
            int ox = MatchListOriginX;
            int oy = MatchListOriginY;

            foreach (KeyValuePair<Coroutine, MatchPageRequest> pair in m_matchPageRequests)
            {
                var pageReq = pair.Value;
                GUI.Label(new Rect(ox, oy, MatchListItemSizeX, MatchListItemSizeY), pageReq.ToString(), ListItemStyle);
                oy += MatchListItemSizeY;

                if (pageReq.matchListAccepted != null)
                {
                    foreach (MatchInfoSnapshot info in pageReq.matchListAccepted)
                    {

                        string szStr = " " + info.currentSize;

                        string matchExpiredStr = string.Empty;
                        // Names made by CreateMatch end in "UTC:" plus a timestamp. The text after
                        // the marker is parsed and subtracted from now to show seconds listed, so
                        // a match made 7.5 s ago shows "  (7.5)". Text that is not a date makes
                        // DateTime.Parse throw FormatException.
                        int iUTC = info.name.IndexOf("UTC:");
                        if (iUTC != -1)
                        {
                            string utc = info.name.Substring(iUTC + 4);
                            System.DateTime timeMatchCreateUTC = ParseUTC(utc);
                            System.DateTime timeNowUTC = System.DateTime.UtcNow;
                            System.TimeSpan duration = (timeNowUTC - timeMatchCreateUTC);
                            double timeMatchListedSeconds = duration.TotalSeconds;

                            matchExpiredStr = "  (" + timeMatchListedSeconds.ToString("0.0") + ")";
                        }

                        GUI.Label(new Rect(ox + 30, oy, MatchListItemSizeX, MatchListItemSizeY), info.name.ToString() + szStr + matchExpiredStr, ListItemStyle);
                        oy += MatchListItemSizeY;
                    }
                }

                oy += MatchListItemPaddingY;
            }
        }
    }

    string FormatUTCNow
    {
        // Invariant culture gives a fixed general format with whole seconds, which ParseUTC reads
        // back. UtcNow is already UTC, so ToUniversalTime leaves it unchanged.
        get { return System.DateTime.UtcNow.ToUniversalTime().ToString(System.Globalization.CultureInfo.InvariantCulture); }
    }
    /// <summary>
    /// The parsed value has an unspecified Kind, but DateTime subtraction ignores Kind, so
    /// comparing it with UtcNow works on the raw clock values.
    /// </summary>
    System.DateTime ParseUTC(string utc)
    {
        return System.DateTime.Parse(utc, System.Globalization.CultureInfo.InvariantCulture);
    }

    void CreateMatch()
    {
        MatchCreateRequest req = new MatchCreateRequest();

        req.reqTime = Time.time;
        // The name packs MatchName, the device name and the creation time after the "UTC:" marker
        // that OnGUI looks for.
        req.matchName =  MatchName + "\n\r\t" + SystemInfo.deviceName + " UTC:" + FormatUTCNow;
        Log("[Match " + req.matchName + "] Create Requested.");

        // The arguments ask for up to 4 players, advertised, with no password or client addresses,
        // Elo 0 and Domain. The callback records the outcome on this req and logs it.
        req.coro = NetMan.matchMaker.CreateMatch(req.matchName, 4, true, string.Empty, string.Empty, string.Empty, 0, Domain, (bool success, string extendedInfo, MatchInfo matchInfo) =>
        {
            req.coro = null;
            req.resTime = Time.time;
            req.success = success;
            req.extendedInfo = extendedInfo;
            req.matchInfo = matchInfo;
            OnMatchCreated(req);
        });

        // Replacing the shown request does not cancel an earlier one, and its callback still logs.
        m_createMatchReq = req;
    }

    void OnMatchCreated(MatchCreateRequest req)
    {
        if (req.success == false)
        {
            Log("[Match " + req.matchName + "] Create Failed.\n\r" + req.extendedInfo);
            return;
        }

        Log("[Match " + req.matchName + "] Create Success.");
    }

    void RequestMatchList()
    {
        if (PageSize < 1)
        {
            Log("Invalid PageSize");
            return;
        }

        // Fresh containers drop the previous listing from the display before page 0 is requested.
        m_matchPageRequests = new Dictionary<Coroutine, MatchPageRequest>();
        m_matches = new List<MatchInfoSnapshot>();
        RequestMatchListPage(0);
    }
    void RequestMatchListPage(int pageIndex)
    {
        MatchPageRequest req = new MatchPageRequest();
        req.pageIndex = pageIndex;
        req.reqTime = Time.time;
        req.resTime = 0;

        Log("[Page " + req.pageIndex + "] Requested.");
        req.coro = NetMan.matchMaker.ListMatches(pageIndex, PageSize, string.Empty, IgnorePrivate, 0, Domain, (bool success, string extendedInfo, List<MatchInfoSnapshot> matchList) =>
        {
            req.coro = null;
            req.resTime = Time.time;
            req.success = success;
            req.extendedInfo = extendedInfo;
            req.matchList = matchList;
            OnMatchList(req);
        });

        // A request that returned no coroutine is not tracked, so OnGUI never shows it.
        if (req.coro != null)
        {
            m_matchPageRequests.Add(req.coro, req);
        }
    }
    void OnMatchList(MatchPageRequest req)
    {
        if (req.success == false)
        {
            Log("[Page " + req.pageIndex + "] Failed.\n\r" + req.extendedInfo);
            return;
        }

        req.matchListAccepted = new List<MatchInfoSnapshot>();

        foreach (MatchInfoSnapshot info in req.matchList)
        {
            // Empty matches (0 players) and full ones are left out of the accepted list.
            if (info.currentSize == 0)
            {
                continue;
            }

            if (info.currentSize == info.maxSize)
            {
                continue;
            }

            req.matchListAccepted.Add(info);
        }

        Log("[Page " + req.pageIndex + "] Recieved " + req.matchList.Count + " matches (" + req.matchListAccepted.Count + " acceptable).");

        if (req.matchListAccepted.Count > 0)
        {
            // Keep 'em
            m_matches.AddRange(req.matchListAccepted);
        }

        // A full page may have more behind it, so the next page is requested, while a shorter page
        // ends the walk. With PageSize 10, pages of 10 then 4 stop after page 1, and an exact
        // multiple costs one extra empty page.
        if (req.matchList.Count == PageSize)
        {
            RequestMatchListPage(req.pageIndex + 1);
        }
    }

    public Text LogText = null;
    void Log(string msg)
    {
        // A Time.time of 5.25 is stamped as "[005.250]".
        msg = "[" + Time.time.ToString("000.000") + "] \t" + msg;

        Debug.Log(msg);

        if (LogText)
        {
            // The on-screen log is cleared once it passes 1000 characters, so it only shows recent
            // messages.
            if (LogText.text.Length > 1000)
            {
                LogText.text = string.Empty;
            }

            LogText.text += msg + "\n\r";
        }
    }
}
