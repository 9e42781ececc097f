/*
 * Loads and unloads one named scene additively through a small state machine. LoadScene and
 * UnloadScene only set the wanted state in m_shouldBeLoaded, and UpdateEx starts an operation only
 * from the NotLoaded or Loaded states. Each completion handler calls UpdateEx again, so a request
 * made mid-operation is carried out once that operation ends. With Automatic set, enabling and
 * disabling the component drive the loading.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class StateScene : MonoBehaviour
{
    public string SceneName;
    public bool Automatic;
    public UnityEvent  LoadSceneFinished;
    public UnityEvent  UnloadSceneStarted;
    public UnityEvent  UnloadSceneFinished;

    public enum States
    {
        NotLoaded,
        Loading,
        Loaded,
        Unloading
    }

    public States m_state;

    bool m_shouldBeLoaded;
    AsyncOperation m_async;

    private void Awake()
    {
        m_state = States.NotLoaded;
    }

    private void OnEnable()
    {
        if (Automatic)
        {
            LoadScene();
        }
    }

    private void OnDisable()
    {
        if (Automatic)
        {
            UnloadScene();
        }
    }

    void Update ()
    {
        UpdateEx();    
    }

    /// <summary>
    /// Loading and Unloading are left alone; for example, UnloadScene during Loading sets the flag
    /// to false, and the load completion handler then sees Loaded with the flag false and starts
    /// the unload.
    /// </summary>
    void UpdateEx()
    {
        switch (m_state)
        {
            case States.NotLoaded:
                if (m_shouldBeLoaded)
                {
                    LoadSceneInternal();
                }
                break;
            case States.Loaded:
                if (! m_shouldBeLoaded)
                {
                    UnloadSceneInternal();
                }
                break;
        }
    }

    public void LoadScene()
    {
        m_shouldBeLoaded = true;
        UpdateEx();
    }

    public void UnloadScene()
    {
        m_shouldBeLoaded = false;
        // Raised on every call, even when no scene is loaded.
        UnloadSceneStarted.Invoke();
        UpdateEx();
    }



    void LoadSceneInternal()
    {
        Debug.Log("[StateScene] LoadScene " + SceneName + " started...");
        m_async = SceneManager.LoadSceneAsync(SceneName, LoadSceneMode.Additive);
        if (m_async == null)
        {
            Debug.Log("[StateScene] LoadScene " + SceneName + " failed!");
            // Clearing the wish stops Update from retrying the failed load every frame.
            m_shouldBeLoaded = false;
            return;
        }

        m_state = States.Loading;
        m_async.completed += delegate (AsyncOperation op) {
            m_state = States.Loaded;
            Debug.Log("[StateScene] LoadScene " + SceneName + " completed!");

            Scene scene = SceneManager.GetSceneByName(SceneName);
            // Makes the loaded scene the active one before listeners run.
            SceneManager.SetActiveScene(scene);

            LoadSceneFinished.Invoke();
            UpdateEx();
        };
    }

    void UnloadSceneInternal()
    {
        Debug.Log("[StateScene] UnloadScene " + SceneName + " started...");
        m_async = SceneManager.UnloadSceneAsync(SceneName);
        if (m_async == null)
        {
            Debug.Log("[StateScene] UnloadScene " + SceneName + " failed!");
            m_state = States.NotLoaded;
            return;
        }

        m_state = States.Unloading;
        m_async.completed += delegate (AsyncOperation op) {
            m_state = States.NotLoaded;
            Debug.Log("[StateScene] UnloadScene " + SceneName + " completed!");

            UnloadSceneFinished.Invoke();
            UpdateEx();
        };
    }
}
