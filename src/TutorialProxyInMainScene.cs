using UnityEngine;
using UnityEngine.Events;

public class TutorialProxyInMainScene : MonoBehaviour
{
    public UnityEvent OnFinishedEvent;  // called by the TutorialScene when it is finished
    public Camera ContentCamera;

    // Called from the TutorialScene when it is finished to reset the game to start normal gameplay
    public void OnFinished()
    {
        if (OnFinishedEvent != null)
        {
            OnFinishedEvent.Invoke();
            
            // reset the game to start normal gameplay
            GameModeSelector gameModeSelector = FindObjectOfType<GameModeSelector>();
            gameModeSelector.StartActiveGameMode();
        }
    }
}
