/*
 * On start, it refreshes the active daily challenge, shows its description and progress, and
 * claims its reward if the challenge is completed. A coroutine then waits three seconds and lowers
 * the progress panel. A second later, if the challenge was completed, it plays the accomplished
 * animation and sound and adds the stored rewards to the gain display.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using TMPro;
using UnityEngine;

public class ResultScreenDailyChallenges : MonoBehaviour
{
	public DailyChallenge Challenges;
	public ExpAndCurrencyGainUI ExpAndCurrancyGain;
	public Animator ProgressPanelAnimator;
	public TextMeshProUGUI Description_Text;
	public TextMeshProUGUI Progress_Text;
	private bool m_showAccomplish = false;
	private int m_currencyGain;
	private int m_expGain;

	void Start() {
		Challenges = FindObjectOfType<DailyChallenge>();

		var challenge = Challenges.ActiveChallenge;
		if (challenge == null) {
			return;
		}

		Challenges.RefreshChallenges();

		Description_Text.text = challenge.Description;
		Progress_Text.text = Challenges.ProgressText.text;

		Debug.Log( "Challenges.IsCompleted(): " + Challenges.IsCompleted() );

		if (Challenges.IsCompleted()) {
			// The reward amounts are kept in fields so that the delayed coroutine can add them to
			// the gain display.
			m_currencyGain = challenge.KrystalReward;
			m_expGain = challenge.ExpReward;

			Challenges.ClaimReward();

			m_showAccomplish = true;
		} else {
			m_showAccomplish = false;
		}

		StartCoroutine( DisplayChallengeProgressAfterDelay() );
	}

	IEnumerator DisplayChallengeProgressAfterDelay()
	{
		yield return new WaitForSeconds( 3f );
		ProgressPanelAnimator.SetTrigger( "GoDown" );
		yield return new WaitForSeconds( 1f );
		
		if (m_showAccomplish) {
			ProgressPanelAnimator.SetTrigger( "Accomplished" );

			yield return new WaitForSeconds( 0.5f );
			
			RuntimeManager.PlayOneShot("event:/Alerts, Announcements, Stingers/emblem_get");

			// The rewards are added rather than assigned, so any gain already on the display is
			// kept.
			ExpAndCurrancyGain.CurrencyGain += m_currencyGain;
			ExpAndCurrancyGain.ExpGain += m_expGain;
		}
	}

	void OnDisable() {
		StopAllCoroutines();
		m_showAccomplish = false;
	}
}
