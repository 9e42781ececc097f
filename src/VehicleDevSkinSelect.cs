/*
 * Cycles through every VehicleDesc under Resources/Vehicles and stores the chosen one's ID as the
 * local profile's selected skin, showing its index and prefab name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class VehicleDevSkinSelect : MonoBehaviour {
	public int CurrentSkinIndex = 0;
	public Text SkinNameText;
	public LocalPlayerProxy LocalPlayerProxy;

	VehicleDesc[] m_skinDescs;

	void OnEnable() {
		m_skinDescs = Resources.LoadAll<VehicleDesc>("Vehicles");
        CurrentSkinIndex = 0;
	}

	void SelectSkin() {
        LocalPlayerProxy.LocalPlayerProfile.CurrentSelectedSkinID = m_skinDescs[CurrentSkinIndex].ID;
        
		if(SkinNameText) {
			SkinNameText.text = "[" + CurrentSkinIndex + "] " + m_skinDescs[CurrentSkinIndex].Prefab.name;
		}
	}

	void StepSkinIndex(int step) {
		// Adding Length keeps the index non-negative: with length 5, index 0 and step -1 the
		// result is 4. An empty list throws on the modulo.
		CurrentSkinIndex = (CurrentSkinIndex + m_skinDescs.Length + step) % m_skinDescs.Length;
	}

	public void NextSkin() {
		StepSkinIndex(+1);
		SelectSkin();
	}

	public void PreviousSkin() {
		StepSkinIndex(-1);
		SelectSkin();
	}
}
