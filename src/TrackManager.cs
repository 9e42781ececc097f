/*
 * Loads one track scene at a time, additively, and reports when it is ready. m_tracks keeps
 * requests newest first, and every query and SetActive work on index 0. LoadTrack unloads the
 * current track's scene if it is loaded, looks up the TrackDesc by ID, puts the new request at the
 * front and starts loading. When a load finishes, a request no longer at the front is removed and
 * its scene unloaded, while the front one is marked loaded and its callback runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

public class TrackManager : MonoBehaviour
{
    public List<string> IgnoreFromBuild;

    public LocalPlayerProxy PlayerProxy;

    public enum TrackState
    {
        Undefined,

        LoadingBundle,
        LoadingScene,
        Loaded,

        UnloadingScene,
        Unloaded
    }

    public delegate void StateChangeHandler(TrackDesc desc, TrackState state);
    /// <summary>
    /// One load request: its desc, state, pending async operation, loaded scene and the listeners
    /// told when it becomes loaded.
    /// </summary>
    class Track
    {
        public TrackDesc desc;
        public TrackState state;
        public bool fromServer;

        public AsyncOperation async;
        public Scene scene;
        public event StateChangeHandler StateChange;

        public void InvokeCallback()
        {
            if(StateChange != null)
            {
                StateChange(desc, state);
            }
        }

        /// <summary>
        /// The scene is looked up by name, so it is only valid once the additive load has
        /// completed.
        /// </summary>
        public void SetLoaded()
        {
            state = TrackState.Loaded;
            scene = SceneManager.GetSceneByName(desc.SceneName);
        }
    }

    List<Track> m_tracks = new List<Track>();

    public void LoadTrack(string guid, StateChangeHandler callback)
    {
        UnloadTrack();

        // A null or empty ID only unloads the current track.
        if (guid == null || guid == string.Empty)
        {
            return;
        }

        Track track = new Track();
        track.desc = PlayerProxy.PackResManager.GetTrackDescByID(guid);
        if(! track.desc)
        {
            Debug.LogError("[TrackManager] Track guid " + guid + " has no desc!");
            return;
        }

        track.state = TrackState.Undefined;
        // The callback runs once the scene finishes loading, provided this track is still the
        // newest request.
        track.StateChange += callback;

        LoadTrack(track);
    }

    public void UnloadTrack()
    {
        if (m_tracks.Count > 0)
        {
            Track track = m_tracks[0];
            if (track.state == TrackState.UnloadingScene) {
                return;
            }

            Scene scene = SceneManager.GetSceneByName(track.desc.SceneName);
            // A scene that is still loading is not unloaded here; the load completion handler
            // discards it later if a newer track has taken its place.
            if (!scene.isLoaded) {
                return;
            }

            track.async = SceneManager.UnloadSceneAsync(track.desc.SceneName);
            track.async.completed += delegate(AsyncOperation async) {
                track.state = TrackState.Unloaded;

                // Removed only after the unload finishes, so TrackDesc and TrackName still report
                // it until then.
                m_tracks.Remove(track);
            };
        }
    }

    public void SetActive()
    {
        if(m_tracks.Count == 0)
        {
            Debug.LogError("[TrackManager] No Track Loaded");
            return;
        }

        Debug.Log(m_tracks[0].scene.name);

        SceneManager.SetActiveScene(m_tracks[0].scene);
    }

    public string TrackName
    {
        get
        {
            if(m_tracks.Count == 0)
            {
                return string.Empty;
            }
            else
            {
                return m_tracks[0].desc.DisplayName;
            }
        }
    }

    public TrackDesc TrackDesc
    {
        get
        {
            if(m_tracks.Count == 0)
            {
                return null;
            }
            else
            {
                return m_tracks[0].desc;
            }
        }
    }

    public bool IsTrackLoaded
    {
        get
        {
            if (m_tracks.Count == 0)
            {
                return false;
            }
            else if (m_tracks[0].state == TrackState.Loaded)
            {
                return true;
            }

            return false;
        }
    }

    public bool IsTrackLoading
    {
        get
        {
            if (m_tracks.Count == 0)
            {
                return false;
            }
            else
            {
                return m_tracks[0].state == TrackState.LoadingScene || m_tracks[0].state == TrackState.LoadingBundle;
            }
        }
    }

    public float LoadingProgress
    {
        get
        {
            if (m_tracks.Count == 0)
            {
                return 0.0f;
            }
            else if (m_tracks[0].async == null)
            {
                return 0.0f;
            }

            // While an unload is pending this reports that operation's progress, since loading and
            // unloading share the async field.
            return m_tracks[0].async.progress;
        }
    }

    void LoadTrack(Track track)
    {
        track.state = TrackState.LoadingScene;
        m_tracks.Insert(0, track);

        LoadBuildTrack(track);
    }

    void LoadBuildTrack(Track track)
    {
        Debug.Log("[TrackManager] Start loading track " + track.desc.SceneName + "...");
        track.state = TrackState.LoadingScene;
        track.async = SceneManager.LoadSceneAsync(track.desc.SceneName, LoadSceneMode.Additive);
        track.async.completed += delegate(AsyncOperation async) {
            Debug.Log("[TrackManager] Completed loading track " + track.desc.SceneName + "!");
            // Worked case: LoadTrack A, then LoadTrack B before A finishes. A's scene isn't loaded
            // yet, so UnloadTrack skips it; B goes to index 0 and A to index 1. When A completes,
            // its index of 1 is above 0, so A is dropped and unloaded, and only B is marked loaded
            // and reported.
            if (m_tracks.IndexOf(track) > 0) { m_tracks.Remove(track); SceneManager.UnloadSceneAsync(track.desc.SceneName); return; } // another track was asked for meanwhile

            track.SetLoaded();
            track.InvokeCallback();
        };
    }

    /// <summary>
    /// Returns the file names, without folder or extension, of the scenes in the build settings in
    /// build index order, skipping names listed in IgnoreFromBuild.
    /// </summary>
    public List<string> GetBuildScenePaths()
    {
        List<string> result = new List<string>();

        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; ++i) {
            string scenePath = SceneUtility.GetScenePathByBuildIndex(i);
            if (IgnoreFromBuild.Contains(System.IO.Path.GetFileNameWithoutExtension(scenePath))) {
                continue;
            }

            Debug.Log("[TrackManager] " + scenePath + " not ignored.");

            string name = System.IO.Path.GetFileNameWithoutExtension(scenePath);
            result.Add(name);
        }

        return result;
    }
}
