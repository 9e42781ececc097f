/*
 * Shows frames per second as the reciprocal of the mean frame time over the last SampleCount
 * frames, rounded to a whole number.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(Text))]
public class FPS : MonoBehaviour {

	public int SampleCount;
	List<float> m_deltaTime;

    void Start() {
		m_deltaTime = new List<float>();
    }

    void Update() {
		// A SampleCount below 1 stops all updates, which would otherwise divide by an empty
		// window.
		if (SampleCount < 1) {
			return;
		}

		m_deltaTime.Add(Time.deltaTime);
		while (m_deltaTime.Count > SampleCount) {
			m_deltaTime.RemoveAt(0);
		}

		float total = 0f;
		foreach (var dt in m_deltaTime) {
			total += dt;
		}

		total /= m_deltaTime.Count;
		// Example: a mean frame time of 0.02 s gives 1 / 0.02 = 50.
		float fps = 1f / total;

		Text thisText = GetComponent<Text>();
		thisText.text = Mathf.RoundToInt(fps).ToString();
    }
}
