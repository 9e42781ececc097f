/*
 * Holds the campaign's per-track data, where each track has one settings entry per difficulty
 * listing its bots and rewards. The selected track comes from the track selection component and
 * the selected difficulty from the difficulty component, and GetCurrentTrackSetting combines the
 * two to pick an entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class SingleplayerTrackInformation : MonoBehaviour
{
    [System.Serializable]
    public class BotSettings
    {
        public string Name;
        public VehicleDesc Desc;
        public SingleplayerDifficulty.Difficulty BotDifficulty;
    }

    [System.Serializable]
	public class TrackDifficultySettings
    {
		public SingleplayerDifficulty.Difficulty		TrackDifficulty;
		public List<BotSettings>						Bots;
		/// <summary>
		/// Default reward values for newly created difficulty entries.
		/// </summary>
		public int ExpReward = 10;
		public int CurrencyReward = 5;
    }

    [System.Serializable]
    public class TrackSettings
    {
        public TrackDesc TrackDescription;
        public List<TrackDifficultySettings> DifficultyAndReward;
    }

    public SingleplayerTrackSelection TrackSelection;
    public SingleplayerDifficulty Difficulty;
    bool TrackIsActive = false;
    public List<TrackSettings> CampaignTracks;

    public TrackDesc CurrentSelectedDesc
    {
        get
        {
            return TrackSelection.CurrentSelectedTrackSetting.TrackDesc;
        }
    }

	public TrackDesc GetDescFromInstantiatedTracks(string instantiatedTrackName)
	{
		foreach (TrackSettings settings in CampaignTracks)
		{
			// Matches on display name rather than ID; returns the first matching track, or null if
			// none matches.
			if(settings.TrackDescription.DisplayName == instantiatedTrackName)
			{
				return settings.TrackDescription;
			}
		}

		return null;
	}

	public TrackDifficultySettings GetCurrentTrackSetting()
    {
		string	curTrackID = CurrentSelectedDesc.ID;
        Debug.Log("curTrackID: " + curTrackID);
		foreach (TrackSettings trackSetting in CampaignTracks)
		{
			if (trackSetting.TrackDescription.ID == curTrackID)
			{
				// The entry is chosen by position, not by its TrackDifficulty field: Easy reads
				// index 0, Normal 1 and Hard 2, so DifficultyAndReward must hold three entries in
				// that order.
				switch (Difficulty.CurrentSelectedTrackDifficulty)
				{
				    case SingleplayerDifficulty.Difficulty.Easy:
				    return trackSetting.DifficultyAndReward[0];

				    case SingleplayerDifficulty.Difficulty.Normal:
				    return trackSetting.DifficultyAndReward[1];
					   
				    case SingleplayerDifficulty.Difficulty.Hard:
				    return trackSetting.DifficultyAndReward[2];
				}
			}
		}

        return null;
	}
}
