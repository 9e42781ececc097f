/*
 * Unlocks kart colors that are bought with currency. On enable it grants the free colors and shows
 * or hides each color's lock image by checking whether PlayerPrefs holds "Owned" under that
 * color's ID. A tap goes to TryToBuyColor, which remembers the chosen entry and opens either the
 * confirmation panel or the cannot-afford panel. ConfirmBuy then charges for that remembered
 * entry, so it must only run after TryToBuyColor has picked one.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public partial class ColorPurchase : MonoBehaviour {

    public LocalPlayerProxy PlayerProxy;
    public TextMeshProUGUI ConfirmationText;
    public GameObject ConfirmationObject;
    public GameObject CannotAffordObject;
    
    [System.Serializable]
    public partial class ColorPurchaseSettings {
        public string ColorID;
        public GameObject ColorObject;
        public Image LockImage;
        public bool Free;
        public int Cost;
    }
    /// <summary>
    /// Holds the entry picked by TryToBuyColor until ConfirmBuy uses it and clears it back to null.
    /// </summary>
    private ColorPurchaseSettings m_colorTryingToBuy;
    public List<ColorPurchaseSettings> Colors;

    private void OnEnable() {
        foreach(ColorPurchaseSettings settings in Colors) {
            // A free color that is not yet marked "Owned" is given to the profile at no cost each
            // time the menu is enabled.
            if(settings.Free && (PlayerPrefs.GetString(settings.ColorID) != "Owned")) {
                PlayerProxy.LocalPlayerProfile.AddColorToOwned(settings);
            }
            // The lock visibility is decided by a second PlayerPrefs read, after the free grant
            // has had its chance to run.
            if(PlayerPrefs.GetString(settings.ColorID) == "Owned") {
                settings.LockImage.gameObject.SetActive(false);
            } else {
                settings.LockImage.gameObject.SetActive(true);
            }
        }
    }

    public void TryToBuyColor(GameObject colorObject) {
        m_colorTryingToBuy = GetColorSettingFromObject(colorObject);
        // The check is inclusive, so a player with exactly 100 currency can buy a color that costs
        // 100.
        if(PlayerProxy.LocalPlayerProfile.Currency >= m_colorTryingToBuy.Cost) {
            ConfirmationObject.SetActive(true);
            ConfirmationText.text = "Buy color for " + m_colorTryingToBuy.Cost.ToString() + " Krystals?";
        } else {
            CannotAffordObject.SetActive(true);
        }
    }

    public void ConfirmBuy() {
        PlayerProxy.LocalPlayerProfile.AddColorToOwned(m_colorTryingToBuy);
        PlayerProxy.LocalPlayerProfile.Currency -= m_colorTryingToBuy.Cost;
        m_colorTryingToBuy.LockImage.gameObject.SetActive(false);
        m_colorTryingToBuy = null;
    }

    private ColorPurchaseSettings GetColorSettingFromObject(GameObject colorObject) {
        foreach (ColorPurchaseSettings settings in Colors) {
            if(settings.ColorObject == colorObject) {
                return settings;
            }
        }
        // Returns null when no entry's ColorObject matches the tapped object.
        return null;
    }

    /// <summary>
    /// Returns true only when an entry matches the object and its ID is also stored as "Owned".
    /// </summary>
    public bool IsColorOwned(GameObject colorObject) {
        foreach(ColorPurchaseSettings settings in Colors) {
            if(settings.ColorObject == colorObject && PlayerPrefs.GetString(settings.ColorID) == "Owned") {
                return true;
            }
        }
        return false;
    }

}
