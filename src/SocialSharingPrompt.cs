/*
 * Opens the social sharing UI on enable when the player's match count is 5 or a multiple of 10, at
 * most once per component instance.
 */
using UnityEngine;

public class SocialSharingPrompt : MonoBehaviour
{
    public LocalPlayerProxy PlayerProxy;
    public NativeSharing SocialSharing;

    bool m_hasPromptedThisSession;

    private void OnEnable()
    { 
        var matchesPlayed = PlayerProxy.LocalPlayerProfile.MatchesPlayed;
        // Needed because 0 % 10 is 0.
        if(matchesPlayed == 0)
            return;

        Debug.Log("PlayerProxy.LocalPlayerProfile.MatchesPlayed: " + PlayerProxy.LocalPlayerProfile.MatchesPlayed);

        if(matchesPlayed == 5 || PlayerProxy.LocalPlayerProfile.MatchesPlayed % 10 == 0)
        {
            if(!m_hasPromptedThisSession)
            {
                SocialSharing.UIObject.SetActive(true);
                m_hasPromptedThisSession = true;
            }
        }
    }
}
