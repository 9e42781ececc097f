/*
 * Shows Unity Monetization ads: a rewarded video that grants currency when watched to the end, and
 * a non-rewarded video that is shown once ready. AdRaycastBlocker is active while an ad is up and
 * is turned off when the ad ends. The rewarded result arrives in a callback that only records it,
 * and Update applies it on the next frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Monetization;

public partial class UnityAdsPlacement : MonoBehaviour
{
    public string placementId = "video";
    public string placementRewardId = "rewardedVideo";
    public LocalPlayerProxy PlayerProxy;
    public GameObject AdRaycastBlocker;

    private ShowResult adResult = ShowResult.Skipped;
    private bool adClosed = false;

    private void Start()
    {
        if (!PlayerProxy)
        {
            // Falls back to a scene search when no proxy was assigned.
            PlayerProxy = FindObjectOfType<LocalPlayerProxy>();
        }

        AdRaycastBlocker.SetActive(false);
    }

    private void Update()
    {
        if (adClosed)
        {
            HandleAdResultOnMainThread(adResult);
            // The flag is cleared after handling, so each recorded result is applied once.
            adClosed = false;
        }
    }

    public void ShowRewardAd()
    {
        var showAdCallbacks = new ShowAdCallbacks();
        showAdCallbacks.finishCallback = HandleShowResult;
        var result = Monetization.GetPlacementContent(placementRewardId) as ShowAdPlacementContent;
        // If the placement has no showable content, nothing happens and the blocker stays off.
        if (result != null)
        { 
            result.Show(showAdCallbacks);
            AdRaycastBlocker.SetActive(true);
        }
    }

    private void HandleShowResult(ShowResult result)
    {
        adResult = result;
        adClosed = true;
    }

    private void HandleAdResultOnMainThread(ShowResult result)
    {
        if (result == ShowResult.Finished)
        {
            // Only a finished view adds 4 currency; skipped and failed views only log a message.
            PlayerProxy.LocalPlayerProfile.Currency += 4;
        }
        else if (result == ShowResult.Skipped)
        {
            Debug.LogWarning("The player skipped the video - DO NOT REWARD!");
        }

        else if (result == ShowResult.Failed)
        {
            Debug.LogError("Video failed to show");
        }

        AdRaycastBlocker.SetActive(false);
    }

    IEnumerator ShowRewardAdWhenReady()
    {
        while (!Monetization.IsReady(placementRewardId))
        {
            yield return null;
        }

        ShowAdPlacementContent ad = Monetization.GetPlacementContent(placementRewardId) as ShowAdPlacementContent;

        if (ad != null)
        {
            ad.Show(AdFinished);
        }
    }

    void AdFinished(ShowResult result)
    {
        if (result == ShowResult.Finished)
        { 
        }
    }

    public void ShowNonRewardAd()
    {
        AdRaycastBlocker.SetActive(true);
        StartCoroutine(ShowNonRewardAdWhenReady());
    }

    IEnumerator ShowNonRewardAdWhenReady()
    {
        while (!Monetization.IsReady(placementId))
        {
            // Readiness is polled every quarter second, with the blocker already active while
            // waiting.
            yield return new WaitForSeconds(0.25f);
        }

        ShowAdPlacementContent ad = Monetization.GetPlacementContent(placementId) as ShowAdPlacementContent;

        if (ad != null)
        {
            ad.Show(result => AdRaycastBlocker.SetActive(false));
        }
    }
}
