/*
 * Each frame, sets the shadow beneath the vehicle from the aim's ground distance, using whichever
 * of the spotlight or blob projector is assigned. It also eases the drop marker's rotation toward
 * the aim direction, with the aim plane's normal as its up axis.
 */
using UnityEngine;

public class VehicleDropSpot : MonoBehaviour
{
	public VehicleAim aim;
	public Transform DropTransform;

	[Header("SpotLight Shadow")]	
	public Light SpotLight;

	[Header("Projector Shadow")]
	public Projector BlobProjector;

	public float MaxDist = 10.0f;
	public float IntensityMin = 1.0f;
	public float IntensityMax = 6.0f;
	public float IntensityCurve = 0.2f;

	Quaternion m_rot;

	void Update()
	{
		if( SpotLight )
		{
			SpotLight.range = MaxDist;
			// Ground distance as a share of the light's reach below its local height. For example,
			// MaxDist 10, local y 2 and GroundDist 4 give 0.5; Pow with curve 0.2 gives about
			// 0.87, so intensity is about 5.35.
			float frac = (aim.GroundDist / (MaxDist-SpotLight.transform.localPosition.y));
			
			frac = Mathf.Clamp01(Mathf.Pow(frac, IntensityCurve));
			SpotLight.intensity = Mathf.Lerp(IntensityMin, IntensityMax, frac);
		}	

	    if(BlobProjector)
	    {
	    	BlobProjector.nearClipPlane = BlobProjector.transform.localPosition.y - 0.5f;
	    	BlobProjector.farClipPlane = BlobProjector.nearClipPlane + aim.GroundDist + 1.0f;
	    }
		
		if( aim.IsValid )
		{
			Quaternion target = Quaternion.LookRotation(aim.Dir, aim.PlaneNormal);
			// A t of deltaTime/0.2 closes most of the gap in about 0.2 seconds; Lerp clamps t, so
			// frames longer than that snap to the target.
			m_rot = Quaternion.Lerp(m_rot, target, Time.deltaTime/0.2f);
			DropTransform.transform.rotation = m_rot;
		}
	}
}
