using TMPro;
using UnityEngine;

public class PlayerNameSaver : MonoBehaviour
{
    public LocalPlayerProxy SceneProxy;
    public TMP_InputField NameInputField;
    public TextMeshProUGUI PlaceholderText;

    private void OnEnable()
    {
        //pull player name from data singleton and put it in the input field
        PlaceholderText.text = SceneProxy.LocalPlayerProfile.playerName;    
    }

    void Awake()
    {
        if (!SceneProxy)
        {
            SceneProxy = FindObjectOfType<LocalPlayerProxy>();
        }

        //Add methods to delegates
        NameInputField.onValueChanged.AddListener((string a) => { SetNewName(); });
        NameInputField.onDeselect.AddListener((string a) => { SaveName(NameInputField.text); });
    }

    void SetNewName()
    {
        //Check if it contains spaces
        if (NameInputField.text.Contains(" "))
        {
            NameInputField.text = NameInputField.text.Replace(" ", string.Empty);
        }

        //Check if it is too long
        if (NameInputField.text.Length > 15)
        {
            RemoveLastCharacter(NameInputField.text);
        }
    }

    // Removes last character of string
    private void RemoveLastCharacter(string value)
    {
        value = value.Substring(0, value.Length - 1);
        NameInputField.text = value;
    }

    //Save the new name
    void SaveName(string newName)
    {
        //Check if name is empty
        if (newName == string.Empty)
        {
            NameInputField.text = SceneProxy.LocalPlayerProfile.playerName;
        }
        else
        {
            SceneProxy.LocalPlayerProfile.playerName = NameInputField.text;
        }
    }
}
