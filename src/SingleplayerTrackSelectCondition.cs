/*
 * Chooses between two inspector events depending on whether the track currently chosen in the
 * parent SingleplayerTrackSelection is owned; Evaluate relies on Awake having found that parent
 * first.
 */
using UnityEngine;
using UnityEngine.Events;

public class SingleplayerTrackSelectCondition : MonoBehaviour
{
    public UnityEvent OnTrackOwned;
    public UnityEvent OnTrackNotOwned;

    private SingleplayerTrackSelection m_trackSelection;

    void Awake()
    {
        m_trackSelection = GetComponentInParent<SingleplayerTrackSelection>();
    }

    public void Evaluate()
    {
        if(m_trackSelection.CurrentSelectedTrackSetting.Owned)
        {
            OnTrackOwned.Invoke();
        }
        else
        {
            OnTrackNotOwned.Invoke();
        }
    }
}
