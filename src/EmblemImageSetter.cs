/*
 * Keeps this object's Image showing the emblem currently equipped in the EmblemManager, checking
 * every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmblemImageSetter : MonoBehaviour {
    public EmblemManager EmblemMan;

    /// <summary>
    /// GetComponent runs on every access, so the Image is looked up several times per frame.
    /// </summary>
    private Image myImage { get { return GetComponent<Image>(); } }

    void Start() {
        if (!EmblemMan) {
            EmblemMan = FindObjectOfType<EmblemManager>();
        }
    }

    void Update() {
        // The sprite is reassigned only when it differs from the equipped emblem.
        if (myImage.sprite != EmblemMan.CurrentEquipedEmblem) {
            myImage.sprite = EmblemMan.CurrentEquipedEmblem;
        }
    }
}
