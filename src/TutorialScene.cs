/*
 * Sets up the tutorial scene either for standalone play or for loading alongside a main scene that
 * holds a TutorialProxyInMainScene, and forwards completion to that proxy.
 */
using UnityEngine;
using KartGame.KartSystems;

public partial class TutorialScene : MonoBehaviour
{
    public GameObject DisableDuringMainscene;
    public GameObject PlayerVehicle;

    private TutorialProxyInMainScene m_proxy;

    private void Awake()
    {
        DisableDuringMainscene.SetActive(false);
    }

    void Start()
    {
        PlayerVehicle.SetActive(true);

        m_proxy = FindObjectOfType<TutorialProxyInMainScene>();
        if (!m_proxy)
        {
            // With no proxy the scene runs on its own, so the objects hidden in Awake are shown
            // again.
            DisableDuringMainscene.SetActive(true);
        }

        if (m_proxy && m_proxy.ContentCamera)
        {
            OffscreenIndicator[] indicators = GetComponentsInChildren<OffscreenIndicator>();
            foreach (OffscreenIndicator indicator in indicators)
            {
                indicator.Camera = m_proxy.ContentCamera;
            }
        }
    }

    public void OnFinished()
    {
        if (m_proxy)
        {
            m_proxy.OnFinished();
        }
    }
}
