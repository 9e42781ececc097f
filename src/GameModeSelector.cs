using UnityEngine;
using TMPro;

/***************************************************/
/// <summary>
/// Class in charge of determining which mode is player going to play.
/// Main file = GameModeSelector
/// </summary>
/***************************************************/
public partial class GameModeSelector : MonoBehaviour
{
    public Modes CurrentMode;
    public ObjectStateManager AppState;
    public GameObject CampaignOffline;
    public GameObject QuickplayOnline;
    [HideInInspector]
    public string CurrentConfirmText;
    public TextMeshProUGUI ConfirmText;

    /// <summary>
    /// Enum Modes that specify the available game modes to choose from.
    /// </summary>
    public enum Modes
    {
        Singleplayer = 0,
        Multiplayer = 1,
    };

    /// <summary>
    /// Sets the single player mode
    /// </summary>
    public void SetSingleplayer()
    {
        CurrentMode = Modes.Singleplayer;
        CurrentConfirmText = "Start game";
        ConfirmText.text = CurrentConfirmText;
    }

    /// <summary>
    /// Sets the client/server multiplayer mode
    /// </summary>
    public void SetMultiplayer()
    {
        CurrentMode = Modes.Multiplayer;
        CurrentConfirmText = "Search for game";
        ConfirmText.text = CurrentConfirmText;
    }

    /// <summary>
    /// starts current the game mode that the player choose
    /// </summary>
    public void StartActiveGameMode()
    {
        switch (CurrentMode)
        {
            case Modes.Singleplayer:
                AppState.GotoStateObject(CampaignOffline);
                CampaignOffline.GetComponent<SingleplayerRaceManager>().PrepareRace();
                break;

            case Modes.Multiplayer:
                AppState.GotoStateObject(QuickplayOnline);
                break;
        }
    }
}
