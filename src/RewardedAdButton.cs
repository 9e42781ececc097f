/*
 * Keeps a button clickable only while the rewarded placement of AdsPlacement is ready. Readiness
 * is read once at Start and then updated from the Monetization content-state event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Monetization;

public class RewardedAdButton : MonoBehaviour
{
    [SerializeField]
    private Button thisButton;

    public UnityAdsPlacement AdsPlacement;

    void Start()
    {
        if (thisButton == null)
        {
            thisButton = GetComponent<Button>();
        }

        Monetization.onPlacementContentStateChange += Monetization_onPlacementContentStateChange;
        thisButton.interactable = Monetization.IsReady(AdsPlacement.placementRewardId);
    }

    void OnDestroy()
    {
        // Unsubscribing here stops the static event from calling into a destroyed button.
        Monetization.onPlacementContentStateChange -= Monetization_onPlacementContentStateChange;
    }

    void Monetization_onPlacementContentStateChange(object sender, PlacementContentStateChangeEventArgs args)
    {
        // State changes for other placements are ignored.
        if (args.placementId == AdsPlacement.placementRewardId)
            thisButton.interactable = args.newState == PlacementContentState.Ready;
    }
}
