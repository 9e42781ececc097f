/*
 * Offers two public methods, suited to UI events, that forward to VALMEBEX.RateBox to count an
 * event or to show its popup.
 */
using UnityEngine;

public class Sample : MonoBehaviour
{
	public Sample()
	{

	}

	/// <summary>
	/// (Optional) Increase event count you considered 'good reason to ask for review.'
	/// </summary>
    public void IncreaseEvent()
    {
		VALMEBEX.RateBox.IncreaseEventCount();
    }

	/// <summary>
	/// Show Rate popup.
	/// </summary>
	public void ShowRatePopup()
	{
		VALMEBEX.RateBox.Show();
	}
}
