/*
 * Writes the local player's match counter selected by Display into a text label each time the
 * object is enabled; the text does not follow later changes while the object stays enabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayedMatchesUI : MonoBehaviour
{
    public enum DisplaySetting
    {
        TotalMatches,
        WonMatches,
        LostMatches

    }

    public LocalPlayerProxy PlayerProxy;
    public TextMeshProUGUI MatchesDisplayText;
    public DisplaySetting Display;

    private void OnEnable()
    {
        if (!PlayerProxy)
        {
            // Falls back to the first LocalPlayerProxy found in the scene when none is assigned.
            PlayerProxy = FindObjectOfType<LocalPlayerProxy>();
        }

        switch (Display)
        {
            case DisplaySetting.TotalMatches:
                MatchesDisplayText.text = PlayerProxy.LocalPlayerProfile.MatchesPlayed.ToString();
                break;

            case DisplaySetting.WonMatches:
                MatchesDisplayText.text = PlayerProxy.LocalPlayerProfile.MatchesWon.ToString();
                break;
            case DisplaySetting.LostMatches:
                MatchesDisplayText.text = PlayerProxy.LocalPlayerProfile.MatchesLost.ToString();
                break;
        }
    }


}
