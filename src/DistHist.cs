/*
 * Collects distances into fixed-width buckets, smooths them and picks a representative distance,
 * with optional debug drawing in the camera view. Clear sizes the bucket array from the distance
 * range, AddDistance accumulates weights and Smooth blurs neighbouring buckets.
 * ChooseFirstMostProminentDist returns the result and also caches the maximum and average bucket
 * values that DrawHistogram needs, so nothing is drawn until a choice has been made.
 */
using UnityEngine;

public class DistHist
{
	public float DistMin = 0.1f;
	public float DistMax = 4;

	public float ViewportY0 = 0.1f;
	public float ViewportY1 = 0.5f;

	public float ViewportX0;
	public float ViewportX1 = 0.9f;

	/// <summary>
	/// Must be positive before Clear or AddDistance runs, since both divide by it; bucket i covers
	/// distances from i*BucketWidth up to (i+1)*BucketWidth.
	/// </summary>
	public float BucketWidth;

	private float[] m_histogram;

	private float m_maxBucketValue;
	private float m_avgBucketValue;

	private void Start()
	{
		Clear();
	}

	private	void DrawBucket(float hfx, float hfy, Color color, Camera cam) {
		float y1 = Mathf.Lerp(ViewportY0, ViewportY1, hfy);
		float x = Mathf.Lerp(ViewportX0, ViewportX1, hfx);
		// A depth slightly beyond the near clip plane places the line where the camera can still
		// render it.
		var p0 = cam.ViewportToWorldPoint(new Vector3(x, ViewportY0, cam.nearClipPlane*1.05f + 0.1f));
		var p1 = cam.ViewportToWorldPoint(new Vector3(x,      y1, cam.nearClipPlane*1.05f + 0.1f));

		DebugRender.DrawLine(p0, p1, color, 4, 0);
	}

	private	void DrawThreshold(float hfy, Color color, Camera cam) {
		float y = Mathf.Lerp(ViewportY0, ViewportY1, hfy);
		var p0 = cam.ViewportToWorldPoint(new Vector3(ViewportX0, y, cam.nearClipPlane*1.05f + 0.1f));
		var p1 = cam.ViewportToWorldPoint(new Vector3(ViewportX1, y, cam.nearClipPlane*1.05f + 0.1f));

		DebugRender.DrawLine(p0, p1, color, 4, 0);
	}

	public void DrawHistogram( Camera cam ) {

		if ( m_histogram == null || m_histogram.Length == 0 || m_maxBucketValue == 0) {
			return;
		}

		for (int i = 0; i<m_histogram.Length; ++i ) {
			float bucketValue = m_histogram[i];
			float zpos = i * BucketWidth;

			// Each bucket is placed horizontally by its start distance within DistMin..DistMax,
			// and drawn with a height equal to its fraction of the tallest bucket.
			float hfx = (zpos - DistMin) / (DistMax - DistMin);
			float hfy = bucketValue / m_maxBucketValue;

			DrawBucket( hfx, hfy, Color.magenta, cam);
		}

		DrawThreshold( m_avgBucketValue / m_maxBucketValue, Color.cyan, cam);
	}

	public void DrawDistOverHistogram(float dist, Camera cam) {
		float hfx = (dist - DistMin) / (DistMax - DistMin);
		float hfy = 1;

		DrawBucket( hfx, hfy, Color.yellow, cam);
	}

	public void Clear() {
		float distInterval = DistMax - DistMin;
		// For the default range 0.1 to 4 with BucketWidth 0.5, 3.9 / 0.5 = 7.8 rounds up to 8
		// buckets.
		int len = Mathf.CeilToInt(distInterval / BucketWidth);
		m_histogram = new float[len];
	}

	public void AddDistance(float dist, float weight = 1) {
		int bucket = Mathf.FloorToInt(dist / BucketWidth);
		// Negative distances and those at or beyond length*BucketWidth are logged and dropped;
		// with BucketWidth 0.5, a distance of 1.3 lands in bucket 2.
		if (bucket < 0 || bucket >= m_histogram.Length) {
			Debug.Log("[DistHist] dist=" + dist);
			return;
		}
		m_histogram[bucket] += weight;
	}

	public void Smooth(float distSpan = 0.1f) {
		// The span is rounded to whole buckets, so 0.1 with BucketWidth 0.05 gives 2.
		int bucketSpan = Mathf.RoundToInt(distSpan / BucketWidth);
		Smooth(bucketSpan);
	}

	public void Smooth(int bucketSpan = 10) {
		var histogram = new float[m_histogram.Length];

		for (int i = 0; i<m_histogram.Length; ++i ) {
			float totalWeight = 0;
			float totalValue = 0;

			for (int j = -bucketSpan; j <= bucketSpan; ++j) {
				int lookup = i + j;
				// Clamping repeats the end buckets for offsets past either end of the array.
				lookup = Mathf.Clamp(lookup, 0, m_histogram.Length - 1);
				float indexFactor = bucketSpan == 0 ? 0 : (float)j / bucketSpan; // [-1,1]

				float weight = 1 - Mathf.Abs(indexFactor); // [0,1]
				// The two steps together equal 1 - (j/bucketSpan)^2; for span 2, offsets -2..2 get
				// weights 0, 0.75, 1, 0.75, 0. With span 0 the single weight is 1 and the
				// histogram is copied unchanged.
				weight = 1 - Mathf.Pow(1 - weight, 2);     // [0,1]

				totalValue += m_histogram[lookup] * weight;
				totalWeight += weight;
			}

			if (totalWeight > 0) {
				float avg = totalValue / totalWeight;
				histogram[i] = avg;
			} else {
				histogram[i] = 0;
			}
		}

		m_histogram = histogram;
	}

	public float ChooseFirstMostProminentDist() {

		m_maxBucketValue = 0;
		m_avgBucketValue = 0;

		if (m_histogram == null || m_histogram.Length == 0) {
			return float.PositiveInfinity;
		}

		for (int i = 0; i<m_histogram.Length; ++i ) {
			float bucketValue = m_histogram[i];
			if (bucketValue > m_maxBucketValue) {
				m_maxBucketValue = bucketValue;
			}
			m_avgBucketValue += bucketValue;
		}
		m_avgBucketValue /= m_histogram.Length;

		if (m_maxBucketValue == 0) {
			return float.PositiveInfinity;
		}

		// Picks the first local peak (a bucket no lower than either neighbour) that exceeds half
		// the maximum or 1.5 times the average. The global maximum always qualifies, so the answer
		// lies at or before it. For [0, 2, 1, 5, 3], with max 5 and average 2.2, bucket 1 fails
		// both tests and bucket 3 is chosen, returning 3*BucketWidth.
		int maxIndex = 0;
		for (int i = 0; i<m_histogram.Length; ++i ) {
			float bucketValue = m_histogram[i];

			float bucketValueLeft  = (i > 0)                     ? m_histogram[i-1] : bucketValue;
			float bucketValueRight = (i < m_histogram.Length -1) ? m_histogram[i+1] : bucketValue;

			if (bucketValueLeft > bucketValue) {
				continue;
			}
			if (bucketValueRight > bucketValue) {
				continue;
			}

			if (bucketValue > m_maxBucketValue*0.5f || bucketValue > m_avgBucketValue*1.5f) {
				maxIndex = i;
				break;
			}
		}

		float expansionDist = maxIndex * BucketWidth;

		return expansionDist;
	}
}
