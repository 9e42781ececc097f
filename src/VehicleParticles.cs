/*
 * Drives a particle system from VehicleEffects values. In Drive mode it is fully on while the
 * drive flag is set; in Drift mode it scales with relative drift above a threshold. When the
 * resulting fraction is positive, emission is on, and rotation, start speed and start alpha can be
 * scaled from the values captured in OnEnable; otherwise emission is off.
 */
using UnityEngine;

// Simple script useful for particles that rotate and change according to drift/boost values
public class VehicleParticles : MonoBehaviour
{
	public enum Mode
	{
		Drive,
		Drift
	};
	
	public Mode m_mode = Mode.Drift;
	public bool EnableInTurnTableMode = true;
	public float DriftFracThreshold = 0.2f;
	public bool ModifyRotation = true;

	public bool ModifySpeed = true;
	public float SpeedCurve = 1.0f;
	private ParticleSystem.MinMaxCurve StartSpeed;

	public bool ModifyAlpha = true;
	public float AlphaCurve = 1.0f;
	private ParticleSystem.MinMaxGradient StartColor;

	VehicleEffects effects;
	ParticleSystem ps;

	void OnEnable()
	{
		effects = GetComponentInParent<VehicleEffects>();
		ps = GetComponent<ParticleSystem>();
		// Base speed and colour are captured once, so per-frame scaling does not compound.
		StartSpeed = ps.main.startSpeed;
		StartColor = ps.main.startColor;
	}

	public static Color SetAlpha(Color c, float a)
	{
		// Multiplies the existing alpha rather than replacing it, so a partly transparent base
		// colour stays proportionally fainter.
		c.a *= a;
		return c;
	}

	void Update()
	{
		var main = ps.main;
		var emission = ps.emission;
		
		float frac = 0.0f; 	
		switch (m_mode )
		{
		case Mode.Drive:
			frac = effects.drive.Drive ? 1 : 0;
			break;	
		case Mode.Drift:
			// Remaps threshold..1 to 0..1. For example, threshold 0.2 and drift 0.6 give 0.4/0.8 =
			// 0.5.
			frac = Mathf.Clamp01( (effects.RelativeDriftFrac-DriftFracThreshold)/(1.0f-DriftFracThreshold));
			break;
		}

		if( frac > 0 )
		{
			emission.enabled = true;

			if(ModifyRotation)
				transform.rotation = Quaternion.LookRotation(effects.RelativeDriftDir, effects.transform.up);
		
			if( ModifySpeed )
			{
				float speedFrac = Mathf.Pow(frac,SpeedCurve);
				// Scales the captured constantMin and constantMax into a new two-constant range;
				// the curve exponent shapes the response.
				main.startSpeed = new ParticleSystem.MinMaxCurve(StartSpeed.constantMin * speedFrac, StartSpeed.constantMax * speedFrac);
			}

			if( ModifyAlpha )
			{
				float alphaFrac = Mathf.Pow(frac,AlphaCurve);
				main.startColor = new ParticleSystem.MinMaxGradient(SetAlpha(StartColor.colorMin, alphaFrac), 
					                                                SetAlpha(StartColor.colorMax, alphaFrac));
			}
		}
		else
		{
			emission.enabled = false;
		}
	}
}
