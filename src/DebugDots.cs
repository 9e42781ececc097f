/*
 * Gathers the dots requested during a frame into fixed arrays, then Update turns them into one
 * overlay mesh and resets the count. The static DrawDot does nothing until Start registers the
 * instance and sizes the arrays from MaxDotCount; dots past that cap are dropped.
 */
using System;
using UnityEngine;

public partial class DebugDots : MonoBehaviour
{
	private const int VertexCountPerDot = 4;
	private const int IndexCountPerDot = 6;

	public int MaxDotCount; // max num of dots to draw in one frame
	private int m_dotCount; // index of current dot

	private Vector3[] m_pos;
	private Color[] m_color;

	private Vector2[] m_uv;
	private int[] m_index;

	private static DebugDots s_instance;

	/// <summary>
	/// Draw a 3DDot.
	/// </summary>
	/// <param name="centerWorld">center of the dot</param>
	/// <param name="color">color of the dot</param>
	/// <param name="sizeScreenPx">size of the dot in pixel</param>
	public static void DrawDot(Vector3 centerWorld, Color color, float sizeScreenPx)
	{
		// Calls made before Start runs, or with no DebugDots in the scene, are ignored.
		if (s_instance == null)
		{
			return;
		}

		// The size in pixels becomes the world-space edge length that spans as many pixels at the dot's depth.
		Camera cam = Camera.main;
		float worldPerPx = 2f * cam.WorldToScreenPoint(centerWorld).z * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / Screen.height;
		s_instance.DrawDotImmediate(centerWorld, color, sizeScreenPx * worldPerPx);
	}

	/// <summary>
	/// Draw a 3DDot immediately.
	/// </summary>
	/// <param name="centerWorld">center of the dot</param>
	/// <param name="color">color of the dot</param>
	/// <param name="sizeWorld">size of the dot in world space</param>
	private void DrawDotImmediate(Vector3 centerWorld, Color color, float sizeWorld)
	{
		if (m_dotCount >= MaxDotCount)
		{
			return;
		}

		// Re-activates the object in case Update hid it after an empty frame.
		gameObject.SetActive(true);

		Vector3 upWorld = Camera.main.transform.up;
		Vector3 rightWorld = Camera.main.transform.right;
		Vector3 downWorld = -upWorld;
		Vector3 leftWorld = -rightWorld;

		// Corners are the centre ± half the size along the camera's right and up: slot 3 with size
		// 2 writes vertices 12 to 15, the first at centre - right + up.
		m_pos[(m_dotCount * VertexCountPerDot) + 0] =
			centerWorld + (leftWorld + upWorld) * sizeWorld * 0.5f;
		m_pos[(m_dotCount * VertexCountPerDot) + 1] =
			centerWorld + (rightWorld + upWorld) * sizeWorld * 0.5f;
		m_pos[(m_dotCount * VertexCountPerDot) + 2] =
			centerWorld + (leftWorld + downWorld) * sizeWorld * 0.5f;
		m_pos[(m_dotCount * VertexCountPerDot) + 3] =
			centerWorld + (rightWorld + downWorld) * sizeWorld * 0.5f;

		m_color[(m_dotCount * 4) + 0] = color;
		m_color[(m_dotCount * 4) + 1] = color;
		m_color[(m_dotCount * 4) + 2] = color;
		m_color[(m_dotCount * 4) + 3] = color;

		// UVs run 0..1 across each quad; the index block below forms triangles (0,2,1) and (1,2,3)
		// from these four corners.
		m_uv[(m_dotCount * 4) + 0] = new Vector2(0, 0);
		m_uv[(m_dotCount * 4) + 1] = new Vector2(1, 0);
		m_uv[(m_dotCount * 4) + 2] = new Vector2(0, 1);
		m_uv[(m_dotCount * 4) + 3] = new Vector2(1, 1); 

		// 6 index per 1 dot
		m_index[(m_dotCount * 6) + 0] = (m_dotCount * 4) + 0;
		m_index[(m_dotCount * 6) + 1] = (m_dotCount * 4) + 2;
		m_index[(m_dotCount * 6) + 2] = (m_dotCount * 4) + 1;
		m_index[(m_dotCount * 6) + 3] = (m_dotCount * 4) + 1;
		m_index[(m_dotCount * 6) + 4] = (m_dotCount * 4) + 2;
		m_index[(m_dotCount * 6) + 5] = (m_dotCount * 4) + 3;


		m_dotCount++;
	}


	private Mesh mesh
	{
		get
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			if (filter == null)
			{
				return null;
			}

			return filter.sharedMesh;
		}
		set
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			if (filter == null)
			{
				return;
			}

			filter.sharedMesh = value;
		}
	}


	private void Start()
	{
		// Registers this as the single target of DrawDot; an instance that starts later replaces
		// it.
		s_instance = this;

		MeshFilter mf = GetComponent<MeshFilter>();
		if (mf == null)
		{
			mf = gameObject.AddComponent<MeshFilter>();
		}

		MeshRenderer mr = GetComponent<MeshRenderer>();
		if (mr == null)
		{
			mr = gameObject.AddComponent<MeshRenderer>();
		}
		mr.material.renderQueue = 4000; // always overlay

		m_pos = new Vector3[MaxDotCount * VertexCountPerDot];
		m_color = new Color[MaxDotCount * VertexCountPerDot];
		m_uv = new Vector2[MaxDotCount * VertexCountPerDot];
		m_index = new int[MaxDotCount * IndexCountPerDot];

		mesh = new Mesh();
		mesh.MarkDynamic(); // N.B. dynamic meshes are not allowed for SRP
	}


	private void Update()
	{
		// The object is hidden, but this pass still finishes, rebuilding the mesh with no
		// triangles.
		if (m_dotCount == 0)
		{
			// Don't waste time rebuilding the mesh
			gameObject.SetActive(false);
		}

		// Vertices, colours and UVs are uploaded whole, but only the first m_dotCount*6 indices
		// are used, so stale slots beyond them are never drawn.
		int indexCount = m_dotCount * 6;
		int[] index = new int[indexCount];

		// Copy only the indices in use
		Array.Copy(m_index, 0, index, 0, indexCount);

		// Render all dots as triangles
		mesh.Clear();
		mesh.vertices = m_pos;
		mesh.colors = m_color;
		mesh.uv = m_uv;
		mesh.triangles = index;

		// reset dot count
		m_dotCount = 0;
	}
}
