/*
 * On each enable, labels the start button for the tutorial when the saved TutorialProgress is 0 or
 * unset, which GetInt reads as 0, and otherwise with the game mode's confirm text.
 */
using TMPro;
using UnityEngine;

public class PlaceARStartButtonTextChanger : MonoBehaviour
{
    public GameModeSelector GameMode;
    public TextMeshProUGUI TextToChange;

    private void OnEnable()
    {
        bool needsTutorial = PlayerPrefs.GetInt("TutorialProgress") == 0;

        if (needsTutorial)
        {
            TextToChange.text = "Start tutorial";
        }
        else
        {
            TextToChange.text = GameMode.CurrentConfirmText;
        }
    }
}
