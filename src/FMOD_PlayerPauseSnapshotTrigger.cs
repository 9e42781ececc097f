/*
 * Plays the in-menu snapshot while this object is enabled, creating a new instance on each enable
 * and releasing it on disable.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class FMOD_PlayerPauseSnapshotTrigger : MonoBehaviour
{
    EventInstance pauseSnapshotInstance;

    private void OnEnable()
    {
        pauseSnapshotInstance = RuntimeManager.CreateInstance("snapshot:/SNP_InMenu");

        pauseSnapshotInstance.start();
    }

    private void OnDisable()
    {
        pauseSnapshotInstance.release();

        pauseSnapshotInstance.stop(STOP_MODE.IMMEDIATE);
    }
}
