/*
 * Each frame, draws a debug line between two transforms, blending from one color to the other.
 */
using UnityEngine;

public partial class DebugLinePositions : MonoBehaviour {
	public Transform FromPos;
	public Transform ToPos;
	public Color FromColor;
	public Color ToColor;

	public float PixelWidth;

	public DebugLinePositions()
		: base() {

		FromColor = Color.black;
		ToColor = Color.white;

		PixelWidth = 5f;
	}

	void Update() {
		// A missing transform falls back to the world origin, so the line is still drawn from or
		// to zero.
		Vector3 fromPos = (FromPos != null) ? FromPos.position : Vector3.zero;
		Vector3 toPos = (ToPos != null) ? ToPos.position : Vector3.zero;

		DebugRender.DrawLine(fromPos, toPos, FromColor, ToColor, PixelWidth, 0f);
	}
}
