/*
 * Shows the local player's rank in a text label, taking the label and player proxy from this
 * object or the scene when they are unassigned. Every frame it reads the rank, or DebugValue when
 * DebugEnabled is set, and rewrites the text only when it has changed.
 */
using TMPro;
using UnityEngine;

public class OnlineRankingTracker : MonoBehaviour
{
    public LocalPlayerProxy PlayerProxy;
    public TextMeshProUGUI RankText;
    public int DebugValue;
    public bool DebugEnabled;


    void OnEnable()
    {
        if (!RankText)
        {
            RankText = GetComponent<TextMeshProUGUI>();
        }

        if (!PlayerProxy)
        {
            PlayerProxy = FindObjectOfType<LocalPlayerProxy>();
        }
    }

    private void Update()
    {
        if (RankText)
        {
            int currentRank = PlayerProxy.LocalPlayerProfile.Rank;

            if (DebugEnabled)
            {
                currentRank = DebugValue;
            }

            if (RankText.text != currentRank.ToString())
            {
                RankText.text = currentRank.ToString();
            }
            
        }
    }

   
}
