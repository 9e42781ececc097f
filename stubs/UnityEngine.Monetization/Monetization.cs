// Stand-in for Unity Ads' UnityEngine.Monetization API: no ad network is here. After Initialize, Unity's default placements
// ("video", "rewardedVideo") are Ready at once; showing an ad reports the result that the setting ADS_RESULT names
// (environment variable: Finished, Skipped or Failed; Finished when unset).
using System;
using System.Collections.Generic;

namespace UnityEngine.Monetization
{
    public enum PlacementContentState { Ready, NotAvailable, Disabled, Waiting, NoFill }
    public enum ShowResult { Failed, Skipped, Finished }

    public delegate void ShowAdFinishCallback(ShowResult finishState);
    public delegate void ShowAdStartCallback();

    public class ShowAdCallbacks
    {
        public ShowAdFinishCallback finishCallback;
        public ShowAdStartCallback startCallback;
    }

    public class PlacementContentStateChangeEventArgs : EventArgs
    {
        public string placementId { get; internal set; }
        public PlacementContent placementContent { get; internal set; }
        public PlacementContentState previousState { get; internal set; }
        public PlacementContentState newState { get; internal set; }
    }

    public class PlacementContent
    {
        public string placementId { get; internal set; }
        public PlacementContentState state { get; internal set; }
        public bool ready { get { return state == PlacementContentState.Ready; } }
    }

    public class ShowAdPlacementContent : PlacementContent
    {
        public void Show(ShowAdFinishCallback finishCallback = null) { Show(new ShowAdCallbacks { finishCallback = finishCallback }); }

        /// <summary>
        /// Both callbacks run at once within this call and no ad is shown, whereas Unity Ads calls
        /// back when the ad closes; a placement that is not Ready reports Failed whatever
        /// ADS_RESULT says.
        /// </summary>
        public void Show(ShowAdCallbacks showAdCallbacks)
        {
            if (ready && showAdCallbacks.startCallback != null) showAdCallbacks.startCallback();
            var result = Enum.TryParse(Environment.GetEnvironmentVariable("ADS_RESULT"), true, out ShowResult set) ? set : ShowResult.Finished;
            if (showAdCallbacks.finishCallback != null) showAdCallbacks.finishCallback(ready ? result : ShowResult.Failed);
        }
    }

    public static class Monetization
    {
        static readonly string[] k_DefaultPlacements = { "video", "rewardedVideo" };
        static readonly Dictionary<string, PlacementContent> s_placements = new Dictionary<string, PlacementContent>();

        public static event EventHandler<PlacementContentStateChangeEventArgs> onPlacementContentStateChange;

        /// <summary>
        /// gameId and testMode are ignored and no service is contacted, whereas Unity Ads registers
        /// the game with its service and placements become ready only once ads load.
        /// </summary>
        public static void Initialize(string gameId, bool testMode)
        {
            foreach (var id in k_DefaultPlacements)
            {
                if (s_placements.ContainsKey(id)) continue;
                var content = s_placements[id] = new ShowAdPlacementContent { placementId = id, state = PlacementContentState.Ready };
                if (onPlacementContentStateChange != null)
                    onPlacementContentStateChange(null, new PlacementContentStateChangeEventArgs {
                        placementId = id, placementContent = content, previousState = PlacementContentState.NotAvailable, newState = PlacementContentState.Ready });
            }
        }

        public static bool IsReady(string placementId)
        {
            PlacementContent content;
            return s_placements.TryGetValue(placementId, out content) && content.ready;
        }

        public static PlacementContent GetPlacementContent(string placementId)
        {
            PlacementContent content;
            return s_placements.TryGetValue(placementId, out content) ? content : null;
        }
    }
}
