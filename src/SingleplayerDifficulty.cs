using UnityEngine;
using UnityEngine.UI;

public partial class SingleplayerDifficulty : MonoBehaviour
{
	public enum Difficulty
	{
		Easy,
		Normal,
		Hard
	}
	public SingleplayerRewards Rewards;
	public Difficulty CurrentSelectedTrackDifficulty;
	public Color PressedButtonColor;
	public GameObject EasyButton;
	public GameObject NormalButton;
	public GameObject HardButton;
	private Image m_previousDifficultyButtonPressed;
	private Image m_currentDifficultyButtonPressed;

    public void SetDifficulty(GameObject buttonPressed)
    {
        // Check if its the first pressed
        if (m_currentDifficultyButtonPressed)
        {
            // if not set the previous one
            m_previousDifficultyButtonPressed = m_currentDifficultyButtonPressed;
        }

        // Set the current one
        m_currentDifficultyButtonPressed = buttonPressed.GetComponent<Image>();

        // Check if theres a previous and Reset its color
        if (m_previousDifficultyButtonPressed)
        {
            m_previousDifficultyButtonPressed.color = Color.white;
        }

        // Set the currents color
        m_currentDifficultyButtonPressed.color = PressedButtonColor;


		switch (buttonPressed.name)
		{
			case "Easy":
				CurrentSelectedTrackDifficulty = Difficulty.Easy;
				break;

			case "Normal":
				CurrentSelectedTrackDifficulty = Difficulty.Normal;
				break;

			case "Hard":
				CurrentSelectedTrackDifficulty = Difficulty.Hard;
				break;
		}

		Rewards.SetRewardText();
	}

	public void SetUIActiveState(bool state)
	{
		gameObject.SetActive(state);
	}
}
