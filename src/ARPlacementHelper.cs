/*
 * Computes where and how large to place a cube in front of a tracked camera. Rays cast from seeded
 * random viewport points supply scene hits. SweepProbeTowardsFeaturePoints turns those hits into a
 * smoothed DistHist of distances back to a probe object. CalculatePivot turns a distance into a
 * world point along the same downward-clamped cast direction. The placement methods share one
 * yaw-only rotation from GetPlacementRotation and end in PlaceCubeEx, which sets position, uniform
 * scale and rotation together.
 */
using System.Collections.Generic;
using UnityEngine;

public class ARPlacementHelper
{
	public ARPlacementHelper(Camera trackedARCamera) {
		m_cam = trackedARCamera;
	}

	public Vector3 CalculateCastOrigin() {
		return m_cam.transform.position;
	}

	public Vector3 CalculateCastDir() {
		var dir = m_cam.transform.forward;
		// Clamping y to [-0.6, -0.1] before normalizing keeps the cast aimed somewhat downward at
		// any camera pitch; a level forward (0,0,1) becomes (0,-0.1,1), about (0,-0.0995,0.995)
		// once normalized.
		dir.y = Mathf.Clamp(dir.y, -0.6f, -0.1f);
		dir.Normalize();
		return dir;
	}

	public Vector3[] RaycastFakeFeaturePoints(float distMax) {
		return RaycastFakeFeaturePoints(distMax, 256);
	}

	public Vector3[] RaycastFakeFeaturePoints(float distMax, int raycastCount) {
		int layer = (1 << LayerMask.NameToLayer("Default"));

		layer = LayerMask.GetMask("Default");

		// Seeding with 0 gives the same viewport sample pattern on every call; the prior generator
		// state is saved here and restored after the loop so other users of UnityEngine.Random
		// continue their own sequence.
		var prevState = Random.state;
		Random.InitState(0);

		var featurePoints = new List<Vector3>();
		for (int i = 0; i < raycastCount; ++i)
		{
			var coords = new Vector2(Random.Range(0.0f, 1.0f), Random.Range(0.0f, 1.0f));
			var ray = m_cam.ViewportPointToRay(coords);
			RaycastHit hit;
			// Only hits within distMax are kept, so the result can hold fewer than raycastCount
			// points, or none.
			if (Physics.Raycast(ray, out hit, distMax, layer))
			{
				featurePoints.Add(hit.point);
			}
		}

		Random.state = prevState;

		return featurePoints.ToArray();
	}

	public void SweepProbeTowardsFeaturePoints(GameObject probe, Vector3[] featurePoints, DistHist distHist, float smoothDistSpan) {
		int layer = (1 << probe.layer);

		// The histogram is cleared first, so it reflects only this call's feature points.
		distHist.Clear();

		var dir = CalculateCastDir();

		RaycastHit hit;
		foreach (var featurePoint in featurePoints)
		{
			// Each ray starts at a scene point and runs back along the cast direction, against the
			// probe's layer only, so it records how far that point lies from the probe.
			if (Physics.Raycast(featurePoint, -dir, out hit, distHist.DistMax, layer))
			{
				distHist.AddDistance(hit.distance);
			}
		}

		distHist.Smooth(smoothDistSpan);
	}

	public Vector3 CalculatePivot(float dist) {
		var origin = CalculateCastOrigin();
		var dir = CalculateCastDir() * dist;

		origin += dir;

		return origin;
	}

	public float CalculateExpandedCubeScale(Vector3 pivotWorld, Quaternion rotation, float maxSize) {
		float vertMargin = 0.2f;

		// Despite the names, FwdLeft is the rotated right axis and BwdRight the rotated back axis;
		// the four vectors reach two rear corners at ±0.5 maxSize sideways and one maxSize back,
		// two of them raised by a further 0.2 maxSize.
		var FwdLeft = rotation * Vector3.right;
		var BwdRight = rotation * Vector3.back;
		var Up = rotation * Vector3.up;

		var FwdLeftVert  = ( BwdRight - FwdLeft * 0.5f ) * maxSize;
		var FwdRightVert = ( BwdRight + FwdLeft * 0.5f ) * maxSize;
		var FwdLeftVert_upShifted  = ( BwdRight - FwdLeft * 0.5f + Up * vertMargin ) * maxSize;
		var FwdRightVert_upShifted = ( BwdRight + FwdLeft * 0.5f + Up * vertMargin ) * maxSize;

		var dist1 = FwdLeftVert.magnitude;
		var dist2 = FwdRightVert.magnitude;
		var dist3 = FwdLeftVert_upShifted.magnitude;
		var dist4 = FwdRightVert_upShifted.magnitude;

		var ray1 = new Ray( pivotWorld, FwdLeftVert );
		var ray2 = new Ray( pivotWorld, FwdRightVert );
		var ray3 = new Ray( pivotWorld, FwdLeftVert_upShifted );
		var ray4 = new Ray( pivotWorld, FwdRightVert_upShifted );

		var rays = new Ray[]{ ray1, ray2, ray3, ray4 };
		var raysDist = new float[]{ dist1, dist2, dist3, dist4 };

		// CalculateFrustumPlanes orders planes left, right, bottom, top, near, far, so indices 4,
		// 2 and 1 select the near, bottom and right planes tested below.
		var camPlanes = GeometryUtility.CalculateFrustumPlanes(m_cam);
		var nearPlane = camPlanes[4];
		var bottomPlane = camPlanes[2];
		var rightPlane = camPlanes[1];
		camPlanes = new Plane[]{ nearPlane, bottomPlane, rightPlane };

		float closestRayHitFactor = float.PositiveInfinity;
		Vector3 hitPoint = default(Vector3);
		Ray hittingRay = default(Ray);
		Plane hittingPlane = default(Plane);

		for (int irayTest = 0; irayTest < 4; ++irayTest) {
			var ray = rays[irayTest];
			var distToExpandedCubeVertex = raysDist[irayTest];
			foreach ( var plane in camPlanes ) {
				var test = plane.distance * -plane.normal; // test reference point
				float distToPlane;
				if (plane.Raycast( ray, out distToPlane ) ) {

					// Ray normalizes its direction, so distToPlane is in world units and the ratio
					// is the fraction of the way to the vertex where the ray crosses the plane: a
					// crossing 0.6 along a 1.2 vector gives 0.5. The smallest ratio over all rays
					// and planes is returned, or positive infinity when no ray meets any plane.
					float rayHitFactor = distToPlane / distToExpandedCubeVertex;
					if ( rayHitFactor < closestRayHitFactor ) {
						var p = ray.origin + ray.direction * distToPlane;

						closestRayHitFactor = rayHitFactor;
						hitPoint = p;
						hittingRay = ray;
						hittingPlane = plane;
					}
				}
			}
		}

		return closestRayHitFactor;
	}

	public Quaternion GetPlacementRotation() {
		var dir = m_cam.transform.forward;
		dir.y = 0;
		dir.Normalize();
		// Forward is flattened onto the horizontal plane, so the rotation carries only yaw.
		var rotation = Quaternion.LookRotation(dir, Vector3.up);

		return rotation;
	}

	public void PlaceCubeProbe(GameObject cube, float maxSize) {
		// first, bring it to eye level
		var rotation = GetPlacementRotation();
		// With both scale factors at 1 the cube gets side maxSize and is offset from the camera
		// position itself.
		PlaceCubeEx(cube, rotation, m_cam.transform.position, 1, maxSize, 1);
	}

	public void PlaceCube(GameObject cube, Vector3 pivot, float fullSize, float scaleBoost) {
		var rotation = GetPlacementRotation();

		// The frustum-hit ratio becomes the forward scale factor handed to PlaceCubeEx.
		float expandedSizeScale = CalculateExpandedCubeScale(pivot, rotation, fullSize);

		PlaceCubeEx(cube, rotation, pivot, expandedSizeScale, fullSize, scaleBoost);

	}

	public void PlaceCubeNonAR(GameObject cube, float maxSize) {
		var rotation = GetPlacementRotation();

		// The pivot sits one unit ahead along the camera's unflattened forward.
		var pivot = m_cam.transform.position + m_cam.transform.forward*1;
		PlaceCubeEx(cube, rotation, pivot, 1, maxSize, 1);
	}

	public void PlaceCubeEx(GameObject cube, Quaternion rotation, Vector3 pivot, float scaleFwd, float maxSize, float scaleBwd)
	{
		// With scaleBwd 1 the offset is (0, margin, -margin) in the cube's frame, which puts the
		// pivot on the middle of the cube's lower front edge; for maxSize 1 and scaleFwd 1 the
		// centre sits 0.5 up and 0.5 back, with side 1. A larger scaleBwd adds a forward-and-up
		// shift proportional to (scaleBwd - 1), and the side grows by the same factor.
		float margin = 0.5f * maxSize * scaleFwd;
		var expansionVector = (Vector3.back + Vector3.up) * margin;
		var shrinkVector = (Vector3.forward + Vector3.up ) * margin * (scaleBwd - 1);
		var vec = rotation * (expansionVector + shrinkVector);

		cube.transform.position = pivot + vec;
		cube.transform.localScale = Vector3.one * scaleFwd * maxSize * scaleBwd;
		cube.transform.rotation = rotation;
	}


	private Camera m_cam;
}
