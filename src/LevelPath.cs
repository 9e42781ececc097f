/*
 * Treats every descendant transform of this object as a node of a closed path. In the editor it
 * draws lines between consecutive nodes, wrapping from the last back to the first, with a small
 * sphere at each node.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class LevelPath : MonoBehaviour {

	public Color lineColor;

	private Transform[] m_nodes;
	public Transform[] Nodes {
		get {
			return m_nodes;
		}
	}

	void Awake() {
		GatherNodes();
	}

	void GatherNodes() {
		var nodes = new List<Transform>( GetComponentsInChildren<Transform>() );

		// GetComponentsInChildren will return the transform of the parent as well, so removing .
		nodes.Remove( transform );
		
		m_nodes = nodes.ToArray();
	}
	
	void OnDrawGizmos() {

		// Refresh nodes.
		GatherNodes();

		Gizmos.color = lineColor;

		for (int n = 0; n < m_nodes.Length; ++n) {
			// With 4 nodes, n = 3 gives (3 + 1) % 4 = 0, which closes the loop.
			var nextNode = (n+1) % m_nodes.Length;

			Vector3 start = m_nodes[n].position;
			Vector3 end = m_nodes[nextNode].position;

			Gizmos.DrawLine(start, end);
			Gizmos.DrawWireSphere(start, 0.3f);
		}
	}
}
