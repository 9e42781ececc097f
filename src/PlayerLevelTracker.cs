/*
 * Every frame, sizes a progress bar to the player's progress through the current level and writes
 * the level number from the local player's profile.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerLevelTracker : MonoBehaviour
{
    public LocalPlayerProxy PlayerProxy;
    public TextMeshProUGUI LevelText;
    public RectTransform BarRect;
    public float EmptyBarRectWidth = 10;
    public float FullBarRectWidth = 100;

    [Range(0,1)]
    public float DebugValue;
    public bool DebugEnabled;


    void OnEnable()
    {
        if (!PlayerProxy)
        {
            PlayerProxy = FindObjectOfType<LocalPlayerProxy>();
        }
    }

    void Update()
    {
        int currentLevel = PlayerProxy.LocalPlayerProfile.Level;

        float currentExp = PlayerProxy.LocalPlayerProfile.Exp;
        float expBetweenLevels = PlayerProxy.LocalPlayerProfile.ExpBetweenLevels;

        // Assumes level n starts at n times ExpBetweenLevels: level 2 with Exp 250 and a spacing
        // of 100 gives (250 - 200) / 100 = 0.5.
        float currentLevelExp = (currentExp - (currentLevel*expBetweenLevels)) / expBetweenLevels;

        // Debug values
        if (DebugEnabled)
        {
            currentLevelExp = DebugValue;
        }

        //Set bar display
        float newWidthValue = Mathf.Lerp(EmptyBarRectWidth, FullBarRectWidth, currentLevelExp);
        // Mathf.Lerp clamps the fraction to 0..1, so with the default widths 0.5 gives 55, and
        // values outside that range pin the width to 10 or 100.
        BarRect.sizeDelta = new Vector2(newWidthValue, BarRect.sizeDelta.y);

        //Set text display
        if (LevelText.text != currentLevel.ToString())
        {
            // Assigns the text only when the level has changed, not every frame.
            LevelText.text = currentLevel.ToString();
        }

    }
}
