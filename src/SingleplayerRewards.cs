/*
 * Shows the reward for the selected track and difficulty: "Completed" if the profile has already
 * cleared that pair, otherwise the experience and currency from the matching difficulty entry. It
 * does nothing while no track is selected.
 */
using TMPro;
using UnityEngine;

public class SingleplayerRewards : MonoBehaviour
{
	public LocalPlayerProxy PlayerProxy;
	public SingleplayerDifficulty
							Difficulty;

	public SingleplayerTrackInformation
							TrackInformation;
	public TextMeshProUGUI	RewardText;

	public void SetRewardText()
	{
		if (TrackInformation.CurrentSelectedDesc == null)
			return;
		string	curSelectedTrackID = TrackInformation.CurrentSelectedDesc.ID;
		SingleplayerDifficulty.Difficulty
				curSelectedTrackDifficulty = Difficulty.CurrentSelectedTrackDifficulty;

		if (PlayerProxy.LocalPlayerProfile.GetTrackWithDifficultyCompleted(curSelectedTrackID, curSelectedTrackDifficulty.ToString()))
		{
			RewardText.text = "Completed";
			return;
		}

		// Expects the selected track to have an entry for the selected difficulty.
		string exp = TrackInformation.GetCurrentTrackSetting().ExpReward.ToString() + " Exp";
		string currency = TrackInformation.GetCurrentTrackSetting().CurrencyReward.ToString() + " Krystals";

		RewardText.text = exp + "\n" + currency;
	}
}
