using UnityEngine;
using UnityEngine.Events;

public class TutorialCondition : MonoBehaviour
{
    public UnityEvent OnTutorialEnabled;  // called if the current cutscene is the tutorial

    // Called by a UnityEvent to decide if it needs to play the tutorial cutscene or not
    public void Evaluate()
    {
        bool startTutorial = false;
        int tutorialState = PlayerPrefs.GetInt("TutorialProgress");
        if (tutorialState == 0)
        {
            startTutorial = true;
        }

        if (startTutorial)
        {
            if (OnTutorialEnabled != null)
            {
                OnTutorialEnabled.Invoke();
            }
        }
        else
        {
            GameModeSelector gameModeSelector = FindObjectOfType<GameModeSelector>();
            gameModeSelector.StartActiveGameMode();
        }
    }
}
