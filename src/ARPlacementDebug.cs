using UnityEngine;

public class ARPlacementDebug : MonoBehaviour
{
    public ARPlacement placement;

	// Update is called once per frame
	void LateUpdate () 
	{
        placement.DebugRenderDistHist();
	}
}
