using UnityEngine;
using UnityEngine.UI;

/***************************************************/
/// <summary>
/// Class in charge of keeping track of the EULA prompt
/// Main file = EULAPrompt
/// </summary>
/***************************************************/
public partial class EULAPrompt : MonoBehaviour
{
    public Button AcceptButton;
    public Button DeclineButton;
    public GameObject EULAObject;
    public GameObject CannotProceedConfirmation;
    ObjectStateManager m_parentStateMachine = null;
    /// <summary>
    /// Used for initialization
    /// </summary>
    void Start()
    {
        //Add the listeners in case they weren't set within the UI editor
        AcceptButton.onClick.AddListener(OnAcceptButtonClick);
        DeclineButton.onClick.AddListener(OnDeclineButtonClick);

        if ((PlayerPrefs.GetInt("EULARead", 0) == 0) || (PlayerPrefs.GetInt("EULARead", 0) == -1))
        {
            EULAObject.SetActive(true);
        }
    }

    /// <summary>
    /// OnAcceptButtonClick is the event fired when the AcceptButton is pressed
    /// </summary>
    void OnAcceptButtonClick()
    {
        PlayerPrefs.SetInt("EULARead", 1);
        EULAObject.SetActive(false);
    }

    /// <summary>
    /// OnDeclineButtonClick is the event fired when the DeclineButton is pressed
    /// </summary>
    void OnDeclineButtonClick()
    {
        PlayerPrefs.SetInt("EULARead", -1);
        CannotProceedConfirmation.SetActive(true);
    }
}
