/*
 * Stateless geometry helpers for point, ray, line and segment distances, ray-plane and
 * ray-triangle hits with barycentric weights, and moving boxes between local and world space. The
 * calls build on one another: CapsuleRadiusForRay refines LineLineDist with PointDistToRay, and
 * GetTriangleCoordsForRay finds the plane point with RayFracToPlane and passes it to
 * GetTriangleCoordsForPoint, whose weights lerpBC applies to vertex data. Results are distances in
 * world units only when rayDir is unit length.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Geom
{
    /// <summary>
    /// Maps the diagonal (d,d,d), whose length is d√3, through the inverse transform and divides
    /// the new length by √3. Under uniform scale 2, world 1 becomes (0.5,0.5,0.5), length 0.866,
    /// result 0.5; non-uniform scale gives a blend of the axis scales.
    /// </summary>
    public static float ApproxDistWorldToLocal(float distWorld, Transform transform)
    {
        Vector3 distWorldVec = distWorld * Vector3.one;
        Vector3 distLocalVec = transform.InverseTransformVector(distWorldVec);
        float distLocal = distLocalVec.magnitude;
        float approxDistLocal = distLocal / Mathf.Sqrt(3f);

        return approxDistLocal;
    }

    /// <summary>
    /// Same approach in the other direction: local 1 under uniform scale 2 becomes (2,2,2), length
    /// 3.464, result 2.
    /// </summary>
    public static float ApproxDistLocalToWorld(float distLocal, Transform transform)
    {
        Vector3 distLocalVec = distLocal * Vector3.one;
        Vector3 distWorldVec = transform.TransformVector(distLocalVec);
        float distWorld = distWorldVec.magnitude;
        float approxDistWorld = distWorld / Mathf.Sqrt(3f);

        return approxDistWorld;
    }

    /// <summary>
    /// Divides the origin's signed distance from the plane by the ray's absolute cosine to the
    /// normal. Origin (0,5,0), ray (0,-1,0) and an upward normal through the origin give 5/1 = 5,
    /// and origin + 5·rayDir lies on the plane. A ray parallel to the plane divides by zero.
    /// </summary>
    public static float RayFracToPlane(Vector3 rayOrigin, Vector3 rayDir, Vector3 planePoint, Vector3 planeNormal)
    {
        Vector3 p_relativeRay = rayOrigin - planePoint;
        float d = Vector3.Dot(p_relativeRay, planeNormal);
        float abs_cosine = Mathf.Abs(Vector3.Dot(rayDir, -planeNormal));
        float frac = d / abs_cosine;

        return frac;
    }

    public static float PointOffsetAlongRay(Vector3 rayOrigin, Vector3 rayDir, Vector3 point)
    {
        Vector3 rayToPoint = point - rayOrigin;
        return Vector3.Dot(rayToPoint, rayDir);
    }

    public static Vector3 ProjectPointToRay(Vector3 rayOrigin, Vector3 rayDir, Vector3 point)
    {
        Vector3 result = (PointOffsetAlongRay(rayOrigin, rayDir, point) * rayDir) + rayOrigin;
        return result;
    }

    public static float PointDistToRay(Vector3 rayOrigin, Vector3 rayDir, Vector3 point)
    {
        Vector3 projected_pnt = ProjectPointToRay(rayOrigin, rayDir, point);
        return Vector3.Distance(point, projected_pnt);
    }

    /// <summary>
    /// A zero-length line normalizes to the zero vector, so the projection collapses to lineStart
    /// and this returns the distance to lineStart.
    /// </summary>
    public static float PointDistToLine(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
    {
        Vector3 lineDir = (lineEnd - lineStart).normalized;
        return PointDistToRay(lineStart, lineDir, point);
    }

    public static float CapsuleRadiusFromPoint(Vector3 capsuleCoreStart, Vector3 capsuleCoreEnd, Vector3 point)
    {
        Vector3 coreVec = capsuleCoreEnd - capsuleCoreStart;

        float coreLength = coreVec.magnitude;

        Vector3 coreDir = (coreVec / coreLength);

        Vector3 startToPoint = point - capsuleCoreStart;

        float dot = Vector3.Dot(startToPoint, coreDir);

        // Projections before the start or past the end clamp to that end. For core
        // (0,0,0)-(0,0,10), point (3,0,-4) has dot -4 and distance 5 to the start; point (3,0,5)
        // has dot 5 and distance 3.
        if (dot < 0)
        {
            return Vector3.Distance(capsuleCoreStart, point);
        }
        else if (dot > coreLength)
        {
            return Vector3.Distance(capsuleCoreEnd, point);
        }

        Vector3 result = (dot * coreDir) + capsuleCoreStart;

        return Vector3.Distance(point, result);

    }

    /// <summary>
    /// Finds the closest approach of the two unbounded lines. frac0 and frac1 are the parameters of
    /// the nearest points, 0 at each start and 1 at each end, and the return is their distance.
    /// (0,0,0)-(1,0,0) against (0.5,1,-1)-(0.5,1,1) gives frac0 0.5, frac1 0.5 and distance 1.
    /// </summary>
    public static float LineLineDist(Vector3 lineStart0, Vector3 lineEnd0, Vector3 lineStart1, Vector3 lineEnd1, out float frac0, out float frac1)
    {
        // http://paulbourke.net/geometry/pointlineplane/

        Vector3 p1 = lineEnd0 - lineStart0;
        Vector3 p2 = lineEnd1 - lineStart1;
        Vector3 p3 = lineStart0 - lineStart1;

        float d1111 = Vector3.Dot(p1, p1);
        float d1122 = Vector3.Dot(p1, p2);
        float d2222 = Vector3.Dot(p2, p2);
        float d1133 = Vector3.Dot(p1, p3);
        float d2233 = Vector3.Dot(p2, p3);

        float denom = d1111 * d2222 - d1122 * d1122;

        // denom equals the squared length of p1×p2, which is zero for parallel lines.
        // float.Epsilon is the smallest positive float, so this branch runs essentially only when
        // denom is zero or rounds below it.
        if (denom < float.Epsilon)
        {
            frac0 = 0f;
            frac1 = d1122 > d2222 ? d1133 / d1122 : d2233 / d2222;
        }
        else
        {
            frac0 = (d1122 * d2233 - d2222 * d1133) / denom;
            frac1 = (d1111 * d2233 - d1122 * d1133) / denom;
        }

        Vector3 diff = p3 + (frac0 * p1) - (frac1 * p2);
        float mag = diff.magnitude;

        return mag;
    }

    /// <summary>
    /// The ray is passed as the line from rayOrigin to rayOrigin + rayDir, so rayFrac counts
    /// multiples of rayDir and stays the unclamped line result. If the nearest core point falls
    /// outside the segment, the nearer core end is measured against the ray's line instead.
    /// </summary>
    public static float CapsuleRadiusForRay(Vector3 capsuleCoreStart, Vector3 capsuleCoreEnd, Vector3 rayOrigin, Vector3 rayDir, out float rayFrac)
    {
        float capsuleFrac;
        float capsuleRadius = LineLineDist(capsuleCoreStart, capsuleCoreEnd, rayOrigin, rayOrigin + rayDir, out capsuleFrac, out rayFrac);

        if (capsuleFrac < 0f)
        {
            return PointDistToRay(rayOrigin, rayDir, capsuleCoreStart);
        }

        if (capsuleFrac > 1f)
        {
            return PointDistToRay(rayOrigin, rayDir, capsuleCoreEnd);
        }

        return capsuleRadius;
    }

    /// <summary>
    /// Each index bit chooses max on one axis (bit 2 for x, bit 1 for y, bit 0 for z), so index 5
    /// is (max.x, min.y, max.z). The array needs at least 8 slots.
    /// </summary>
    public static void GetCorners(Bounds oobb, ref Vector3[] pArray8)
    {
        Vector3 minC = oobb.min;
        Vector3 maxC = oobb.max;

        pArray8[0] = minC;
        pArray8[7] = maxC;
        pArray8[1] = new Vector3(minC.x, minC.y, maxC.z);
        pArray8[2] = new Vector3(minC.x, maxC.y, minC.z);
        pArray8[3] = new Vector3(minC.x, maxC.y, maxC.z);
        pArray8[4] = new Vector3(maxC.x, minC.y, minC.z);
        pArray8[5] = new Vector3(maxC.x, minC.y, maxC.z);
        pArray8[6] = new Vector3(maxC.x, maxC.y, minC.z);
    }

    /// <summary>
    /// Reads oobb in the transform's local space. Its eight corners go to world space, and their
    /// component-wise min and max form the world axis-aligned box that encloses it.
    /// </summary>
    public static Bounds GetAABB(Transform transform, Bounds oobb)
    {
        Vector3[] corners = new Vector3[8];
        GetCorners(oobb, ref corners);

        for (int iC = 0; iC < 8; iC++)
        {
            corners[iC] = transform.TransformPoint(corners[iC]);
        }

        Bounds result = new Bounds();
        result.min = corners[0];
        result.max = corners[0];

        for (int iC = 1; iC < 8; iC++)
        {
            result.min = Vector3.Min(result.min, corners[iC]);
            result.max = Vector3.Max(result.max, corners[iC]);
        }

        return result;
    }

    /// <summary>
    /// Returns the union of the world bounds of every MeshRenderer on go and its children; with
    /// none found, mbs[0] throws ArgumentOutOfRangeException.
    /// </summary>
    public static Bounds GetTotalBounds(GameObject go)
    {
        MeshRenderer[] renderers = go.GetComponentsInChildren<MeshRenderer>();
        List<Bounds> mbs = new List<Bounds>();

        foreach (MeshRenderer renderer in renderers)
        {
            mbs.Add(renderer.bounds);
        }

        Bounds total = mbs[0];

        for (int iB = 1; iB < mbs.Count; iB++)
        {
            total.Encapsulate(mbs[iB]);
        }

        return total;
    }

    public static bool GetTriangleCoordsForRay(Vector3 rayOrigin, Vector3 rayDir, Vector3 v0, Vector3 v1, Vector3 v2, out Vector3 barycentric, out float rayFrac)
    {
        Vector3 e0 = v1 - v0;
        Vector3 e1 = v2 - v0;
        Vector3 planeNormalVec = Vector3.Cross(e0, e1);

        Vector3 planeNormal = planeNormalVec.normalized;

        if (Mathf.Abs(Vector3.Dot(rayDir, planeNormal)) < float.Epsilon)
        {
            rayFrac = 0f;
            barycentric = Vector3.zero;
            return false;
        }

        rayFrac = RayFracToPlane(rayOrigin, rayDir, v0, planeNormal);
        Vector3 planePoint = rayOrigin + (rayFrac * rayDir);

        return GetTriangleCoordsForPoint(planePoint, v0, v1, v2, out barycentric);
    }

    /// <summary>
    /// Projects the point onto the triangle's plane. Each weight (x for v0, y for v1, z for v2) is
    /// the signed area of the sub-triangle opposite its vertex over the full area, so the weights
    /// sum to 1, and the method returns true when none is negative, edges included. v0 (0,0,0), v1
    /// (1,0,0), v2 (0,1,0) and point (0.25,0.25,3) give (0.5,0.25,0.25).
    /// </summary>
    public static bool GetTriangleCoordsForPoint(Vector3 point, Vector3 v0, Vector3 v1, Vector3 v2, out Vector3 barycentric)
    {
        Vector3 e0 = v1 - v0;
        Vector3 e1 = v2 - v0;
        Vector3 planeNormalVec = Vector3.Cross(e0, e1);
        float planeDot = Vector3.Dot(planeNormalVec, planeNormalVec);

        Vector3 planeNormal = planeNormalVec.normalized;

        Vector3 planeRel = point - v0;
        float planeDist = Vector3.Dot(planeNormal, planeRel);
        Vector3 planePoint = point - (planeDist * planeNormal);

        Vector3 v0p0 = v1 - v0;
        Vector3 v1p1 = v2 - v1;
        Vector3 v2p2 = v0 - v2;

        Vector3 cp0 = planePoint - v0;
        Vector3 cp1 = planePoint - v1;
        Vector3 cp2 = planePoint - v2;

        Vector3 d0 = Vector3.Cross(v0p0, cp0);
        Vector3 d1 = Vector3.Cross(v1p1, cp1);
        Vector3 d2 = Vector3.Cross(v2p2, cp2);

        barycentric.x = Vector3.Dot(planeNormalVec, d1);
        barycentric.y = Vector3.Dot(planeNormalVec, d2);
        barycentric.z = Vector3.Dot(planeNormalVec, d0);

        barycentric = barycentric / planeDot;

        if (barycentric.y < 0)
        {
            return false;
        }

        if (barycentric.x < 0)
        {
            return false;
        }

        if (barycentric.z < 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Blends per-vertex values with weights from GetTriangleCoordsForPoint, for example position,
    /// UV or color at a hit point.
    /// </summary>
    public static Vector3 lerpBC(Vector3 bc, Vector3 v0, Vector3 v1, Vector3 v2)
    {
        return v0 * bc.x + v1 * bc.y + v2 * bc.z;
    }
    public static Vector2 lerpBC(Vector3 bc, Vector2 v0, Vector2 v1, Vector2 v2)
    {
        return v0 * bc.x + v1 * bc.y + v2 * bc.z;
    }
    public static Color lerpBC(Vector3 bc, Color v0, Color v1, Color v2)
    {
        return v0 * bc.x + v1 * bc.y + v2 * bc.z;
    }

}
