/*
 * Gathers the lines requested in a frame into fixed arrays as camera-facing quads with pixel
 * widths, and Update rebuilds one overlay mesh from them and resets the count. Lines with a
 * positive duration are kept in a list instead and redrawn each frame, fading until their end
 * time. Circles, boxes, axes and points are made of line calls, and every static entry point does
 * nothing until Start registers the instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class DebugRender : MonoBehaviour
{
	private const int VertexCountPerLine = 4;
	private const int IndexCountPerLine = 6;

	public int MaxLineCount; // max num of lines to draw in one frame
	private int m_lineCount; // index of current line

	private Vector3[] m_pos;
	private Color[] m_color;
	private List<PersistantLine> m_persistantLines;

	private int[] m_index;

	private static DebugRender s_instance;

	public struct DebugLine
	{
		public Vector3 startWorld, endWorld;
		public Color startColor, endColor;
		public float startWidthPx, endWidthPx, duration;
	}

	class PersistantLine
	{
		public Vector3 startWorld, endWorld;
		public Color startColor, endColor;
		public float startWidthScreenPx, endWidthScreenPx, startTime, endTime;
	}



	/// <summary>
	/// Finds the world length of sizeScreenPx pixels at posWorld by stepping its screen position
	/// right and up by that amount, mapping both back at the same depth and averaging the two
	/// distances; e.g. 0.04 and 0.06 give 0.05.
	/// </summary>
	public static float PixelSizeInWorld (Vector3 posWorld, float sizeScreenPx)
	{
		Vector3 posScreen = Camera.main.WorldToScreenPoint(posWorld);

		float orgDist = (posWorld - Camera.main.transform.position).magnitude;

		Vector3 plusXScreen = posScreen + new Vector3(sizeScreenPx, 0, 0);
		Vector3 plusYScreen = posScreen + new Vector3(0, sizeScreenPx, 0);

		Vector3 plusXWorld = Camera.main.ScreenToWorldPoint(plusXScreen);
		Vector3 plusYWorld = Camera.main.ScreenToWorldPoint(plusYScreen);

		float dispXWorld = (plusXWorld - posWorld).magnitude;
		float dispYWorld = (plusYWorld - posWorld).magnitude;

		float sizeWorld = (dispXWorld + dispYWorld) / 2f;
		return sizeWorld;
	}



	/// <summary>
	/// The axis is the camera-to-centre direction, so the circle faces the camera; size is the
	/// diameter.
	/// </summary>
	public static void DrawCircle(
		Vector3 center,
		float size,
		Color color,
		float widthPx = 2.0f,
		float segmentCount = 20f,
		float duration = 0.0f)
	{
		Vector3 centerToCam =
			(center - Camera.main.transform.position)
			.normalized;

		DrawCircleEx(center,
			centerToCam,
			size,
			color,
			widthPx,
			segmentCount,
			duration);
	}

	/// <summary>
	/// Two unit vectors perpendicular to axis, taken from cross products with the camera's right,
	/// span the circle's plane; if axis is parallel to that right vector they are zero and every
	/// point collapses to the centre.
	/// </summary>
	public static void DrawCircleEx(
		Vector3 center,
		Vector3 axis,
		float size,
		Color color,
		float widthPx = 2.0f,
		float segmentCount = 20f,
		float duration = 0.0f)
	{
		Vector3 worldRight = Camera.main.transform.right;
		Vector3 widthDir = axis;
		Vector3 circleTangent = Vector3.Cross(widthDir, worldRight).normalized;
		Vector3 circleBinormal = Vector3.Cross(widthDir, circleTangent).normalized;

		float radius = size * 0.5f;

		Vector3 prev = circleBinormal * radius;

		for (float i = 1; i <= segmentCount; ++i)
		{
			// With 20 segments, i = 20 gives progress 1 (a full turn), closing the circle.
			float progress = i / segmentCount;
			float theta = progress * Mathf.PI * 2.0f;

			float cosTheta = Mathf.Cos(theta);
			float sinTheta = Mathf.Sin(theta);

			Vector3 cur =
				(circleBinormal * cosTheta + circleTangent * sinTheta) * radius;

			Vector3 prevWorld = center + prev;
			Vector3 curWorld = center + cur;

			prev = cur;

			DrawLine(prevWorld, curWorld, color, widthPx, duration);
		}
	}





	/// <summary>
	/// Corners 0-1-3-2 and 4-5-7-6 form two faces and i to i+4 links them, so c must follow that
	/// order.
	/// </summary>
	private static void DrawBounds(ref Vector3[] c, Color color)
	{
		DrawLine(c[0], c[1], color, 2f);
		DrawLine(c[1], c[3], color, 2f);
		DrawLine(c[3], c[2], color, 2f);
		DrawLine(c[2], c[0], color, 2f);

		DrawLine(c[4], c[5], color, 2f);
		DrawLine(c[5], c[7], color, 2f);
		DrawLine(c[7], c[6], color, 2f);
		DrawLine(c[6], c[4], color, 2f);

		DrawLine(c[0], c[4], color, 2f);
		DrawLine(c[1], c[5], color, 2f);
		DrawLine(c[2], c[6], color, 2f);
		DrawLine(c[3], c[7], color, 2f);
	}

	/// <summary>
	/// Unit-length local axes: right in red, up in green, forward in blue.
	/// </summary>
	public static void DrawTransform(Transform transform)
	{
		DrawLine(transform.position, transform.position + transform.right, Color.red, Color.red, 1);
		DrawLine(transform.position, transform.position + transform.up, Color.green, Color.green, 1);
		DrawLine(transform.position, transform.position + transform.forward, Color.blue, Color.blue, 1);
	}

	/// <summary>
	/// Width is size*100 pixels, so size 0.1 draws three 0.1-long world-axis strokes 10 px wide.
	/// </summary>
	public static void DrawPoint(Vector3 point, Color color, float size, float duration = 0)
	{
		float widthScreenPx = size * 100f;

		DrawLine(point - Vector3.right * size * 0.5f, point + Vector3.right * size * 0.5f,
			color, color, widthScreenPx, duration);
		DrawLine(point - Vector3.up * size * 0.5f, point + Vector3.up * size * 0.5f,
			color, color, widthScreenPx, duration);
		DrawLine(point - Vector3.forward * size * 0.5f, point + Vector3.forward * size * 0.5f,
			color, color, widthScreenPx, duration);
	}

	/// <summary>
	/// All overloads forward to DrawLineExDurable, whose duration decides between a one-frame line
	/// and a fading one.
	/// </summary>
	public static void DrawLine(
		Vector3 startWorld,
		Vector3 endWorld,
		Color color,
		float widthScreenPx = 1f,
		float duration = 0f)
	{
		if(s_instance == null)
		{
			return;
		}

		s_instance.DrawLineExDurable(
			startWorld,
			endWorld,
			color,
			color,
			widthScreenPx,
			widthScreenPx,
			duration);
	}

	/// <summary>
	/// Draw a line
	/// </summary>
	/// <param name="startWorld">Start point of the line in the world space</param>
	/// <param name="endWorld">End point of the line in the world space</param>
	/// <param name="startColor">Start color of the line</param>
	/// <param name="endColor">End color of the line</param>
	/// <param name="widthScreenPx">The width of the line in the screen space (pixel)</param>
	public static void DrawLine(
		Vector3 startWorld,
		Vector3 endWorld,
		Color startColor,
		Color endColor,
		float widthScreenPx = 1f,
		float duration = 0f)
	{
		if(s_instance == null)
		{
			return;
		}

		s_instance.DrawLineExDurable(
			startWorld,
			endWorld,
			startColor,
			endColor,
			widthScreenPx,
			widthScreenPx,
			duration);
	}

	public static void DrawLine(DebugLine line)
	{
		if (s_instance == null)
		{
			return;
		}

		s_instance.DrawLineExDurable(
			line.startWorld,
			line.endWorld,
			line.startColor,
			line.endColor,
			line.startWidthPx,
			line.endWidthPx,
			line.duration);
	}


	/// <summary>
	/// A positive duration queues the line with its start and end times for Update; otherwise it is
	/// added for this frame only.
	/// </summary>
	private void DrawLineExDurable(
		Vector3 startWorld,
		Vector3 endWorld,
		Color startColor,
		Color endColor,
		float startWidthScreenPx,
		float endWidthScreenPx,
		float duration)
	{
		gameObject.SetActive(true);

		if (duration > 0f)
		{
			PersistantLine line = new PersistantLine();
			line.startWorld = startWorld;
			line.endWorld = endWorld;
			line.startColor = startColor;
			line.endColor = endColor;
			line.startWidthScreenPx = startWidthScreenPx;
			line.endWidthScreenPx = endWidthScreenPx;
			line.startTime = Time.time;
			line.endTime = line.startTime + duration;

			m_persistantLines.Add(line);

		}
		else
		{
			DrawLineExImmediate(
				startWorld,
				endWorld,
				startColor,
				endColor,
				startWidthScreenPx,
				endWidthScreenPx);
		}
	}

	private void DrawLineExImmediate(
		Vector3 startWorld,
		Vector3 endWorld,
		Color startColor,
		Color endColor,
		float startWidthScreenPx,
		float endWidthScreenPx)
	{
		gameObject.SetActive(true);

		// Lines beyond MaxLineCount in one frame are dropped, which also keeps writes inside the
		// arrays.
		if (m_lineCount >= MaxLineCount)
		{
			return;
		}

		if (Camera.main == null)
		{
			return;
		}

		Vector3 middleWorld = (startWorld + endWorld) / 2f;

		// Compute width direction
		Vector3 camPos = Camera.main.transform.position;
		// widthDir is perpendicular to both the line and the view ray at its midpoint, so the quad
		// faces the camera.
		Vector3 camToMiddle = (middleWorld - camPos).normalized;
		Vector3 lineTangent = (endWorld - startWorld).normalized;
		Vector3 widthDir = Vector3.Cross(camToMiddle, lineTangent).normalized;

		Vector3 lineWidth = -widthDir;

		// dispToTangent runs along the line on screen and pushes each end out by half its width.
		Vector3 dispToTangent = Vector3.Cross(widthDir, camToMiddle).normalized;

		// Adjust width
		float widthStartWorld = PixelSizeInWorld(startWorld, startWidthScreenPx);
		// Each end is converted at its own depth, so a line going away from the camera keeps one
		// pixel width along its length.
		float widthEndWorld = PixelSizeInWorld(endWorld, endWidthScreenPx);

		// Populate vertices //



		// N.B. UNITY IS LEFT-HANDED COORDINATE
		m_pos[(m_lineCount * 4) + 0] =
			startWorld + (widthDir - dispToTangent) * widthStartWorld * 0.5f; // top left
		m_pos[(m_lineCount * 4) + 1] =
			startWorld + (lineWidth - dispToTangent) * widthStartWorld * 0.5f; // bottom left
		m_pos[(m_lineCount * 4) + 2] =
			endWorld + (widthDir + dispToTangent) * widthEndWorld * 0.5f; // top right
		m_pos[(m_lineCount * 4) + 3] =
			endWorld + (lineWidth + dispToTangent) * widthEndWorld * 0.5f; // bottom right

		m_color[(m_lineCount * 4) + 0] = startColor;
		m_color[(m_lineCount * 4) + 1] = startColor;
		m_color[(m_lineCount * 4) + 2] = endColor;
		m_color[(m_lineCount * 4) + 3] = endColor;

		// 6 index per 1 line
		m_index[(m_lineCount * 6) + 0] = (m_lineCount * 4) + 0;
		// Triangles (0,2,1) and (1,2,3); slot 5 uses vertices 20 to 23 and index entries 30 to 35.
		m_index[(m_lineCount * 6) + 1] = (m_lineCount * 4) + 2;
		m_index[(m_lineCount * 6) + 2] = (m_lineCount * 4) + 1;
		m_index[(m_lineCount * 6) + 3] = (m_lineCount * 4) + 1;
		m_index[(m_lineCount * 6) + 4] = (m_lineCount * 4) + 2;
		m_index[(m_lineCount * 6) + 5] = (m_lineCount * 4) + 3;


		m_lineCount++;
	}


	/// <summary>
	/// The getter returns null and the setter does nothing when there is no MeshFilter.
	/// </summary>
	private Mesh mesh
	{
		get
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			if(filter == null)
			{
				return null;
			}

			return filter.sharedMesh;
		}
		set
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			if(filter == null)
			{
				return;
			}

			filter.sharedMesh = value;
		}
	}



	private void Start()
	{
		s_instance = this;

		MeshFilter mf = GetComponent<MeshFilter>();
		if(mf == null)
		{
			mf = gameObject.AddComponent<MeshFilter>();
		}

		MeshRenderer mr = GetComponent<MeshRenderer>();
		if(mr == null)
		{
			mr = gameObject.AddComponent<MeshRenderer>();
		}
		mr.material.renderQueue = 4000; // always overlay

		m_pos = new Vector3[MaxLineCount * VertexCountPerLine];
		m_color = new Color[MaxLineCount * VertexCountPerLine];
		m_index = new int[MaxLineCount * IndexCountPerLine];

		mesh = new Mesh();
		mesh.MarkDynamic(); // N.B. dynamic meshes are not allowed for SRP

		m_persistantLines = new List<PersistantLine>();
	}


	private void Update()
	{
		// Only live lines are copied to a new list, so expired ones drop out without removing
		// during iteration.
		List<PersistantLine> newLines = new List<PersistantLine>();

		foreach (var line in m_persistantLines)
		{
			if (line.endTime < Time.time)
			{
				continue;
			}

			// Halfway through, progress is 0.5 and squared 0.25, so alpha is scaled by 0.75; at
			// the end it reaches 0.
			float progress = (Time.time - line.startTime) / (line.endTime - line.startTime);

			// Start slowly and gradually increase to the end 
			progress = Mathf.Pow(progress, 2f);
			progress = 1f - progress;

			Color modifiedStartColor =
				new Color(line.startColor.r, line.startColor.g, line.startColor.b, line.startColor.a * progress);
			Color modifiedEndColor =
				new Color(line.endColor.r, line.endColor.g, line.endColor.b, line.endColor.a * progress);

			DrawLineExImmediate(line.startWorld, line.endWorld,
				modifiedStartColor,
				modifiedEndColor,
				line.startWidthScreenPx, line.endWidthScreenPx);

			newLines.Add(line);
		}

		m_persistantLines = newLines;



		// The object is hidden, but this pass still runs on and uploads a mesh with no triangles.
		if (m_lineCount == 0)
		{
			// Don't waste time rebuilding the mesh
			gameObject.SetActive(false);
		}

		// Only the first m_lineCount*6 indices are submitted, so stale vertices past them are
		// never drawn.
		int indexCount = m_lineCount * 6;
		int[] index = new int[indexCount];

		// Copy only the indices in use
		Array.Copy(m_index, 0, index, 0, indexCount);

		// Render all lines as triangles
		mesh.Clear();
		// Clearing first lets the new vertices be set before the triangles that index them.
		mesh.vertices = m_pos;
		mesh.colors = m_color;
		mesh.triangles = index;

		// reset line count
		m_lineCount = 0;
	}
}
