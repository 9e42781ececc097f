/*
 * Holds the UI references for one track choice in multiplayer track picking: a thumbnail image,
 * ownership slot images and two text labels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MultiplayerTrackPickUI : MonoBehaviour
{
    //Ui elements
    public Image Thumb;
    public List<Image> OwnSlots;
    public TextMeshProUGUI PrefText;
    public TextMeshProUGUI OwnText;
}
