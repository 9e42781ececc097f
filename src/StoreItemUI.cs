/*
 * Holds references to the parts of one store row; track rows fill the name, price, thumbnail and
 * buttons and hide the vehicle stats.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public partial class StoreItemUI : MonoBehaviour
{
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI BuyText;
    public Image BackgroundPanel;
    public Image Thumbnail;
    public Image ThumbnailColor;
    public Button BuyButton;
    public Button SelectButton;

    public RectTransform SpeedStats;
    public RectTransform GripStats;
    public RectTransform ControlStats;
    public GameObject VehicleStatsObject;
}
