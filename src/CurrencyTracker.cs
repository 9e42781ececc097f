/*
 * Shows the player's currency in a text label. Missing references are filled in on enable from
 * this object or the scene, and the label is refreshed every frame.
 */
using UnityEngine;
using TMPro;

public class CurrencyTracker : MonoBehaviour {

    public LocalPlayerProxy PlayerProxy;
    public TextMeshProUGUI CurrencyText;

    public int DebugValue;
    public bool DebugEnabled;

    void OnEnable() {
        if (!CurrencyText) {
            CurrencyText = GetComponent<TextMeshProUGUI>();
        }
        if (!PlayerProxy) {
            PlayerProxy = FindObjectOfType<LocalPlayerProxy>();
        }
    }

    void Update() {
        if (CurrencyText) {
            int currency = PlayerProxy.LocalPlayerProfile.Currency;
            // When DebugEnabled is set, the inspector value is shown in place of the real balance.
            if (DebugEnabled) {
                currency = DebugValue;
            }
            // The text is only reassigned when the number actually changes, so an unchanged
            // balance causes no text update.
            if (CurrencyText.text != currency.ToString()) {
                CurrencyText.text = currency.ToString();
            }
        }
    }
}
