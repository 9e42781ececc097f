/*
 * Chooses an emblem sprite from the local player's level and shows it on the new-emblem prompt. On
 * each enable the prompt is hidden. It is shown again only when the profile's GetLevelEmblem check
 * for the current level passes and the level is at least 5. The emblem for that level is then
 * equipped. GetEmblemForLevel maps levels to the 26 sprite fields in steps of five and is public
 * for other callers.
 */
using UnityEngine;
using UnityEngine.UI;

/***************************************************/
/// <summary>
/// Manager in charge of keeping tracks all the emblems and manage their appearance
/// Main file = EmblemManager
/// </summary>
/***************************************************/
public partial class EmblemManager : MonoBehaviour
{
    /// <summary>
    /// Must be assigned before the object is enabled, since OnEnable reads its LocalPlayerProfile
    /// at once.
    /// </summary>
    public LocalPlayerProxy PlayerProxy;
    public Image EmblemPromptEmblemImage;
    public GameObject NewEmblemPromptUI;
    /// <summary>
    /// Holds the sprite last passed to ActivateEmblem, so any value set in the Inspector is
    /// overwritten on each enable.
    /// </summary>
    public Sprite CurrentEquipedEmblem;
    /// <summary>
    /// Used for every level below 5, including zero and negative levels.
    /// </summary>
    public Sprite Level1Emblem;
    public Sprite Level5Emblem;
    public Sprite Level10Emblem;
    public Sprite Level15Emblem;
    public Sprite Level20Emblem;
    public Sprite Level25Emblem;
    public Sprite Level30Emblem;
    public Sprite Level35Emblem;
    public Sprite Level40Emblem;
    public Sprite Level45Emblem;
    public Sprite Level50Emblem;
    public Sprite Level55Emblem;
    public Sprite Level60Emblem;
    public Sprite Level65Emblem;
    public Sprite Level70Emblem;
    public Sprite Level75Emblem;
    public Sprite Level80Emblem;
    public Sprite Level85Emblem;
    public Sprite Level90Emblem;
    public Sprite Level95Emblem;
    public Sprite Level100Emblem;
    public Sprite Level105Emblem;
    public Sprite Level110Emblem;
    public Sprite Level115Emblem;
    public Sprite Level120Emblem;
    /// <summary>
    /// Used for level 125 and every level above it.
    /// </summary>
    public Sprite Level125Emblem;

    /// <summary>
    /// Check the player's current level to see what emblem he has right to
    /// </summary>
    void OnEnable()
    {
        // Hidden first so that a prompt left active from an earlier enable does not stay up when
        // the check below fails.
        NewEmblemPromptUI.SetActive(false);
        int currentPlayerLevel = PlayerProxy.LocalPlayerProfile.Level;
        //Note: we really only need to check if it has the currentlevel

        if (PlayerProxy.LocalPlayerProfile.GetLevelEmblem(currentPlayerLevel) && (currentPlayerLevel >= 5 /*Min level for emblem*/))
        {
            // GetLevelEmblem is evaluated before the level test, so it is called even for levels
            // below 5. The prompt appears only when both tests hold.
            NewEmblemPromptUI.SetActive(true);
        }

        // Runs whether or not the prompt is shown, so the equipped emblem always follows the
        // current level.
        ActivateEmblem(GetEmblemForLevel(currentPlayerLevel));
    }

    /// <summary>
    /// Activate the received emblem in screen so it gets shown to te player, mainly use for the level up emblem widget
    /// </summary>
    /// <param name="emblemSprite">Emblem sprite.</param>
    void ActivateEmblem(Sprite emblemSprite)
    {
        CurrentEquipedEmblem = emblemSprite;
        EmblemPromptEmblemImage.sprite = emblemSprite;
    }

    /// <summary>
    /// Returns the emblem sprite for the received player level.
    /// </summary>
    /// <returns>The emblem for level.</returns>
    /// <param name="playerLevel">Player level.</param>
    public Sprite GetEmblemForLevel(int playerLevel)
    {
        // Each branch below covers a half-open range of five levels, [n, n+5), and returns the
        // sprite named for n. For example, level 37 fails every test up to 35 and returns
        // Level35Emblem, while level 40 returns Level40Emblem.
        if (playerLevel < 5)
        {
            return Level1Emblem;
        }
        else if (playerLevel >= 5 && playerLevel < 10)
        {
            return Level5Emblem;
        }
        else if (playerLevel >= 10 && playerLevel < 15)
        {
            return Level10Emblem;
        }
        else if (playerLevel >= 15 && playerLevel < 20)
        {
            return Level15Emblem;
        }
        else if (playerLevel >= 20 && playerLevel < 25)
        {
            return Level20Emblem;
        }
        else if (playerLevel >= 25 && playerLevel < 30)
        {
            return Level25Emblem;
        }
        else if (playerLevel >= 30 && playerLevel < 35)
        {
            return Level30Emblem;
        }
        else if (playerLevel >= 35 && playerLevel < 40)
        {
            return Level35Emblem;
        }
        else if (playerLevel >= 40 && playerLevel < 45)
        {
            return Level40Emblem;
        }
        else if (playerLevel >= 45 && playerLevel < 50)
        {
            return Level45Emblem;
        }
        else if (playerLevel >= 50 && playerLevel < 55)
        {
            return Level50Emblem;
        }
        else if (playerLevel >= 55 && playerLevel < 60)
        {
            return Level55Emblem;
        }
        else if (playerLevel >= 60 && playerLevel < 65)
        {
            return Level60Emblem;
        }
        else if (playerLevel >= 65 && playerLevel < 70)
        {
            return Level65Emblem;
        }
        else if (playerLevel >= 70 && playerLevel < 75)
        {
            return Level70Emblem;
        }
        else if (playerLevel >= 75 && playerLevel < 80)
        {
            return Level75Emblem;
        }
        else if (playerLevel >= 80 && playerLevel < 85)
        {
            return Level80Emblem;
        }
        else if (playerLevel >= 85 && playerLevel < 90)
        {
            return Level85Emblem;
        }
        else if (playerLevel >= 90 && playerLevel < 95)
        {
            return Level90Emblem;
        }
        else if (playerLevel >= 95 && playerLevel < 100)
        {
            return Level95Emblem;
        }
        else if (playerLevel >= 100 && playerLevel < 105)
        {
            return Level100Emblem;
        }
        else if (playerLevel >= 105 && playerLevel < 110)
        {
            return Level105Emblem;
        }
        else if (playerLevel >= 110 && playerLevel < 115)
        {
            return Level110Emblem;
        }
        else if (playerLevel >= 115 && playerLevel < 120)
        {
            return Level115Emblem;
        }
        else if (playerLevel >= 120 && playerLevel < 125)
        {
            return Level120Emblem;
        }
        else
        {
            // Reached for level 125 and higher, so no level is left without a sprite.
            return Level125Emblem;
        }
    }
}
