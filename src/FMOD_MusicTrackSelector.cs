/*
 * Requests a fixed music track whenever its object is enabled, and can reset the final-lap music
 * flag when disabled.
 */
using UnityEngine;

public class FMOD_MusicTrackSelector : MonoBehaviour
{
    public FMOD_MusicManager.FMOD_trackSelector localTrackSelect;
    public enum ResetParameterOnDisable
    {
        None,
        FinalLapParam
    }

    public ResetParameterOnDisable resetParamOnDisable;

    /// <summary>
    /// Searches the scene on every access, so OnEnable looks up the manager twice. OnEnable assumes
    /// a manager exists, while OnDisable checks first.
    /// </summary>
    FMOD_MusicManager Manager
    {
        get
        {
            return FindObjectOfType<FMOD_MusicManager>();
        }
    }

    private void OnEnable()
    {
        Manager.trackSelect = localTrackSelect;
        Manager.PlaySelectedTrack();
    }

    private void OnDisable()
    {
        switch (resetParamOnDisable)
        {
            case ResetParameterOnDisable.None:
                break;

            case ResetParameterOnDisable.FinalLapParam:
                if (Manager)
                {
                    Manager.ResetFinalLapMusic();
                }
                break;
        }
    }
}
