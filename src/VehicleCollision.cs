/*
 * Sorts a vehicle's collision impulses by layer into ground, wall and opponent categories,
 * accumulating each contact's share during the collision callbacks. FixedUpdate turns each sum
 * into a 0-to-1 fraction, fires Enter, Stay or Exit events when the sum crosses impulseMin, then
 * stores it as the previous sum and clears it. Because FixedUpdate runs before the physics step
 * that calls the callbacks, it judges the sums from the previous step.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

public partial class VehicleCollision : MonoBehaviour {
	public enum CollisionType {
		Ground,
		Wall,
		Opponent
	}

	[System.Serializable]
	public class CollisionDesc {
		public LayerMask layers;
		public float impulseMin = 0.0f;
		public float impulseMax = 1.0f;
		public Color color;
		public UnityEvent OnEnter = new UnityEvent();
		public UnityEvent OnStay = new UnityEvent();
		public UnityEvent OnExit = new UnityEvent();

		public bool Matches(GameObject go) {
			return go != null && (layers.value & (1 << go.layer)) != 0;
		}
	}

	public CollisionDesc Ground = new CollisionDesc();
	public CollisionDesc Wall = new CollisionDesc();
	public CollisionDesc Opponent = new CollisionDesc();

	Dictionary<CollisionType, CollisionState> m_states;

	public void ExampleBind() {
		var vc = GetComponent<VehicleCollision>();
		vc.Ground.OnEnter.AddListener(() => {
			var impulse = vc.GetImpulseFrac(VehicleCollision.CollisionType.Ground);
		});
	}

	/// <summary>
	/// Valid only after Start has built m_states.
	/// </summary>
	public float GetImpulseFrac(CollisionType type) {
		return m_states[type].impulseFrac;
	}

	// Use this for initialization
	void Start () {
		m_states = new Dictionary<CollisionType, CollisionState>();
		m_states.Add(CollisionType.Ground, new CollisionState(Ground));
		m_states.Add(CollisionType.Wall, new CollisionState(Wall));
		m_states.Add(CollisionType.Opponent, new CollisionState(Opponent));
	}

	/// <summary>
	/// Returns the first state whose layer mask holds the other collider's layer, or null, in which
	/// case the impulse is dropped.
	/// </summary>
	CollisionState GetStateForContact(ContactPoint contact) {
		GameObject colObj = contact.otherCollider.gameObject;
		foreach(var kvp in m_states) {
			var type = kvp.Key;
			var state = kvp.Value;
			if(state.desc.Matches(colObj)) {
				return state;
			}
		}
		return null;
	}

	void UpdateContact(ContactPoint contact, Vector3 impulse) {
		CollisionState state = GetStateForContact(contact);
		if(state != null) {
			state.impulseSum += impulse;
		}
	}

	void OnCollisionEnter(Collision collision) {
		var contacts = collision.contacts;
		foreach(var contact in contacts) {
			// The pair's total impulse is split evenly over its contact points.
			UpdateContact(contact, collision.impulse / contacts.Length);
		}
	}
	
	void OnCollisionStay(Collision collision) {
		var contacts = collision.contacts;
		foreach(var contact in contacts) {
			UpdateContact(contact, collision.impulse / contacts.Length);
		}
	}
	
	void OnCollisionExit(Collision collision) {
	}

	partial class CollisionState {
		public float impulseFrac = 0.0f;
		public CollisionDesc desc;
		public Vector3 impulseSum;
		public Vector3 impulseSumPrev;

		public CollisionState(CollisionDesc _desc) {
			desc = _desc;
		}
	}

	void FixedUpdate() {
		foreach(var kvp in m_states) {
			var type = kvp.Key;
			var state = kvp.Value;

			float imin = state.desc.impulseMin;
			float imax = state.desc.impulseMax;
			float inow = state.impulseSum.magnitude;
			float iprev = state.impulseSumPrev.magnitude;

			// Example: impulseMin 0, impulseMax 1 and a sum magnitude of 0.5 give 0.5.
			state.impulseFrac = Mathf.Clamp01((inow - imin) / (imax - imin));

			// Enter and Stay exclude each other: Enter fires on the step the sum rises above
			// impulseMin, Stay on every later step it remains above, and Exit when it falls to or
			// below.
			if(iprev <= imin && inow > imin) {
				Debug.Log("[VehicleCollision] Enter " + type + " " + inow.ToString("0.00"));
				state.desc.OnEnter.Invoke();
			}
			if(iprev > imin && inow > imin) {
				Debug.Log("[VehicleCollision] Stay " + type + " " + inow.ToString("0.00"));
				state.desc.OnStay.Invoke();
			}
			if(iprev > imin && inow <= imin) {
				Debug.Log("[VehicleCollision] Exit " + type);
				state.desc.OnExit.Invoke();
			}

			state.impulseSumPrev = state.impulseSum;
			state.impulseSum = Vector3.zero;
		}
	}

	void Update() {
		if(Debug.isDebugBuild) {
			foreach(var kvp in m_states) {
				var type = kvp.Key;
				var state = kvp.Value;
				// Draws only in debug builds and only for categories whose colour has nonzero
				// alpha.
				if(state.desc.color.a > 0.0f) {
					DebugRender.DrawLine(transform.position, transform.position + state.impulseSum, state.desc.color, 10.0f, 0.0f);
				}
			}
		}
	}
}
