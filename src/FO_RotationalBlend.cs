/*
 * Builds a tube mesh that blends one closed cross-section curve into another along the line
 * between their centers. Each start point is matched to the end-curve point at the same perimeter
 * fraction, measured from a leading edge chosen by aligning the curves' connection directions. The
 * caller's crossSection delegate places each vertex from a start point, its matched end point, the
 * fraction along the tube and a ring parameter. Consecutive rings are then stitched into quads,
 * and normalizedPercent shortens the tube.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class FO_RotationalBlend
{
    /// <summary>
    /// Every ring has startCurve.Points.Count vertices, one per start point, so an end curve with a
    /// different point count is resampled to match.
    /// </summary>
    public static CX_MeshInfo CreateRotationalBlendWithUnequalPoints(FO_RotationalBlend.CurveDetails startCurve, FO_RotationalBlend.CurveDetails endCurve, float sectionSize, bool calculateUVs, CalculatePoint crossSection, float normalizedPercent = 1)
    {
        Vector3 direction = endCurve.Center - startCurve.Center;
        float distance = direction.magnitude;
        direction.Normalize();
        float distanceTraveled = distance * normalizedPercent;

        // For example, centers 10 apart with normalizedPercent 0.5 put the clamped end center 5
        // units along.
        Vector3 clampedEndCenter = startCurve.Center + direction * distanceTraveled;

        int leadingEdgeIndex = 0;
        List<Vector3> orderedEndDirections = FindDesiredEndPointDirections(startCurve, endCurve, out leadingEdgeIndex);
        List<Vector3> clampedEndPoints = new List<Vector3>();
        Vector3 midPoint = (startCurve.Center + endCurve.Center) / 2;
        for (int i = 0; i < orderedEndDirections.Count; i++)
        {
            // The two terms add up to the plain end offset, so the end curve is moved to the
            // clamped center without being scaled.
            clampedEndPoints.Add(clampedEndCenter + (orderedEndDirections[i] * normalizedPercent + orderedEndDirections[i] * (1 - normalizedPercent)));
        }

        // For example, distance 10 with sectionSize 3 gives 4 segments and 5 rings.
        int zSubdivisions = Mathf.CeilToInt(distanceTraveled / sectionSize);
        CX_MeshInfo meshInfo = new CX_MeshInfo();
        List<FO_Shape> shapes = new List<FO_Shape>();
        // Two 14-unit boxes, 8 units to either side of the unclamped midpoint, serve only as UV
        // projection shapes.
        shapes.Add(new FO_Box(midPoint + CX_Math.FindTangent(direction)  * 8, Vector3.one * 14));
        shapes.Add(new FO_Box(midPoint - CX_Math.FindTangent(direction) * 8, Vector3.one * 14));
        for (int subDiv = 0; subDiv <= zSubdivisions; subDiv++)
        {
            // If distanceTraveled is 0, zSubdivisions is 0 and the single ring lies at percent 0.
            float percent = (float)subDiv / (float)Mathf.Max(zSubdivisions, 1);
            for (int i = 0; i < startCurve.Points.Count; i++)
            {
                // pointIndex walks backward from the leading edge. With 8 points, leading edge 2
                // and i = 3, pointIndex is 7 and the ring parameter is 7/4 = 1.75, so the
                // parameter spans 0 to just under 2.
                int pointIndex = (leadingEdgeIndex + startCurve.Points.Count - i) % startCurve.Points.Count;
                float uv = (float)pointIndex / (0.5f * startCurve.Points.Count);
                Vector3 point = crossSection(startCurve.Points[i], clampedEndPoints[i], percent, uv);
                meshInfo.AddVert(point, false);
                if (calculateUVs)
                {
                    meshInfo.UVs.Add(FO_Shape.FindUV(point, shapes, 0));
                }
                else
                {
                    meshInfo.UVs.Add(Vector2.zero);
                }
            }
        }

        int start, end, nextStart, nextEnd;
        int pointsCount = startCurve.Points.Count;
        for (int i = 0; i < zSubdivisions; i++)
        {
            for (int p = 0; p < pointsCount; p++)
            {
                // Vertex p of ring i sits at i * pointsCount + p. Each quad to the next ring
                // becomes two triangles, with the last point wrapping to the first; zero segments
                // produce no triangles.
                start = i * pointsCount + p;
                end = i * pointsCount + (p + 1) % pointsCount;
                nextStart = start + pointsCount;
                nextEnd = end + pointsCount;
                meshInfo.AddTriangle(start, end, nextStart, false);
                meshInfo.AddTriangle(nextEnd, nextStart, end, false);
            }
        }
        return meshInfo;
    }
    /// <summary>
    /// Resamples the end curve to one offset from its center per start point. Start points are
    /// taken by arc length from the leading edge, and each one is matched to the end-curve position
    /// at the same perimeter fraction, found by walking the end curve backward from its matched
    /// index.
    /// </summary>
    private static List<Vector3> FindDesiredEndPointDirections(FO_RotationalBlend.CurveDetails startCurve, FO_RotationalBlend.CurveDetails endCurve, out int leadingEdgeIndex)
    {
        if (startCurve.Points.Count == 0 || endCurve.Points.Count == 0)
        {
            Debug.LogError("One or more curves has 0 points defined.");
        }
        List<Vector3> orderedEndPointDirections = new List<Vector3>();
        Vector3 crossLinePlaneNormal = (endCurve.Center - startCurve.Center).normalized;
        crossLinePlaneNormal.Normalize();
        int startIndex;
        int endIndex;
        FindStartIndices(startCurve, endCurve, out startIndex, out endIndex);
        leadingEdgeIndex = startIndex;
        float startArcDistance = FindDistanceAroundArc(startCurve.Points);
        float endArcDistance = FindDistanceAroundArc(endCurve.Points);
        float soFarStartArc = 0;
        float percentAroundStart = 0;
        float soFarEndArc = 0;
        float prevSoFarEndArc = 0;
        int endEdgeIndex = endIndex;
        Vector3 endPointA = endCurve.Points[endEdgeIndex];
        Vector3 endPointB = endPointA;
        for (int i = 0; i < startCurve.Points.Count; i++)
        {
            percentAroundStart = soFarStartArc / startArcDistance;
            float whereInEndDistance = endArcDistance * percentAroundStart;
            // Advances along end edges until the accumulated end arc reaches the target; endPointB
            // is the edge end further along the walk.
            while (soFarEndArc < whereInEndDistance)
            {
                endPointA = endCurve.Points[endEdgeIndex];
                endPointB = endCurve.Points[(endEdgeIndex + endCurve.Points.Count - 1) % endCurve.Points.Count];
                prevSoFarEndArc = soFarEndArc;
                soFarEndArc += (endPointA - endPointB).magnitude;
                endEdgeIndex = (endEdgeIndex + endCurve.Points.Count - 1) % endCurve.Points.Count;
            }
            // For example, with arc 2 before the edge, 5 after it and target 3, t is 2/3, giving
            // the point one third of the way from A to B. At zero arc the result is the matched
            // end index itself.
            float inBetweenOfEndPoints = soFarEndArc == 0 ? 0 : (soFarEndArc - whereInEndDistance) / (soFarEndArc - prevSoFarEndArc);
            Vector3 adjustedEndPoint = endPointA * (inBetweenOfEndPoints) + endPointB * (1 - inBetweenOfEndPoints);
            Vector3 adjustedEndPointDireciton = adjustedEndPoint - endCurve.Center;
            orderedEndPointDirections.Add(adjustedEndPointDireciton);
            // The arc is measured from the leading edge, whose match starts the end walk.
            soFarStartArc += (startCurve.Points[(startIndex + i) % startCurve.Points.Count] - startCurve.Points[(startIndex + i + 1) % startCurve.Points.Count]).magnitude;
        }
        // Entry j was made for start point startIndex + j, so rotating right by startIndex moves
        // it to that index and entry k lines up with start point k.
        for (int i = 0; i < startIndex; i++)
        {
            orderedEndPointDirections.Insert(0, orderedEndPointDirections[(orderedEndPointDirections.Count - 1)]);
            orderedEndPointDirections.RemoveAt(orderedEndPointDirections.Count - 1);
        }
        return orderedEndPointDirections;
    }

    /// <summary>
    /// Scores each pair of start and end connection directions by the dot product of their midpoint
    /// offsets projected across the center line, since (n×s)·(n×e) = s·e − (n·s)(n·e). The best
    /// positive score wins, otherwise the first directions are kept, and each list needs at least
    /// one entry.
    /// </summary>
    private static void FindStartIndices(FO_RotationalBlend.CurveDetails startCurve, FO_RotationalBlend.CurveDetails endCurve, out int index1, out int index2)
    {
        Vector3 crossSectionNormal = (endCurve.Center - startCurve.Center).normalized;
        Vector3 localCenter = (endCurve.Center + startCurve.Center) / 2;

        List<Vector3> startDirections = startCurve.ConnectionDirections;
        List<Vector3> endDirections = endCurve.ConnectionDirections;
        float prevAngle = 0;
        Vector3 firstDirection = startDirections[0];
        Vector3 secondDirection = endDirections[0];
        for (int i = 0; i < startDirections.Count; i++)
        {
            for (int j = 0; j < endDirections.Count; j++)
            {
                Vector3 startConnectAbsolute = startCurve.Center + startDirections[i] - localCenter;
                Vector3 endConnectAbsolute = endCurve.Center + endDirections[j] - localCenter;
                float angle = Vector3.Dot(Vector3.Cross(startConnectAbsolute, -crossSectionNormal), Vector3.Cross(crossSectionNormal, endConnectAbsolute));
                if (angle > prevAngle)
                {
                    prevAngle = angle;
                    firstDirection = startDirections[i];
                    secondDirection = endDirections[j];
                }
            }
        }
        // Each chosen direction is mapped to the curve point best aligned with it, which gives the
        // leading-edge indices.
        index1 = FindFurthestInDirectionWithRespectTo(firstDirection, startCurve.Points, startCurve.Center);
        index2 = FindFurthestInDirectionWithRespectTo(secondDirection, endCurve.Points, endCurve.Center);

    }
    /// <summary>
    /// Compares unit directions from withRespectTo, so a point's distance does not matter; ties
    /// keep the earlier index, and an empty list returns 0.
    /// </summary>
    private static int FindFurthestInDirectionWithRespectTo(Vector3 direction, List<Vector3> points, Vector3 withRespectTo)
    {
        int best = 0;
        float currentValue = float.MinValue;
        float testValue = 0;
        Vector3 normal;
        for (int i = 0; i < points.Count; i++)
        {
            normal = (points[i] - withRespectTo).normalized;
            testValue = Vector3.Dot(direction, normal);
            if (testValue > currentValue)
            {
                currentValue = testValue;
                best = i;
            }
        }
        return best;
    }
    /// <summary>
    /// Includes the closing edge from last point to first, so a unit square gives 4; fewer than two
    /// points give 0.
    /// </summary>
    public static float FindDistanceAroundArc(List<Vector3> arc)
    {
        float accumulator = 0;
        for (int i = 0; i < arc.Count; i++)
        {
            accumulator += (arc[i] - arc[(i + 1) % arc.Count]).magnitude;
        }
        return accumulator;
    }
    /// <summary>
    /// Finds the first consecutive pair of endAngles whose values bracket angle, falling back to
    /// the last entry paired with the first, and blends the two points' offsets from endCenter
    /// linearly.
    /// </summary>
    private static Vector3 FindEndPointDirectionVector(float angle, List<FO_RotationalBlend.IndexPair> endAngles, Vector3 endCenter)
    {
        int chosenFirstIndex = endAngles.Count - 1;
        for (int i = 0; i < endAngles.Count - 1; i++)
        {
            if (angle >= endAngles[i].Value && angle < endAngles[i + 1].Value)
            {
                chosenFirstIndex = i;
                break;
            }
        }
        FO_RotationalBlend.IndexPair first = endAngles[chosenFirstIndex];
        FO_RotationalBlend.IndexPair second = endAngles[(chosenFirstIndex + 1) % endAngles.Count];
        float value1 = first.Value;
        float value2 = (second.Value < value1 ? second.Value : second.Value + 360);
        float percentage = (angle - value1) / (value2 - value1);
        Vector3 direction = (first.Point - endCenter) * (1 - percentage) + (second.Point - endCenter) * percentage;
        return direction;
    }

    /// <summary>
    /// Points form a closed loop, and ConnectionDirections are read as offsets added to Center.
    /// </summary>
    public class CurveDetails
    {
        public Vector3 Normal = Vector3.one;
        public Vector3 Center = Vector3.one;
        public List<Vector3> Points = new List<Vector3>();
        public List<Vector3> ConnectionDirections = new List<Vector3>();
    }

    private class IndexPair
    {
        public int Index;
        public float Value;
        public Vector3 Point = Vector3.zero;
        public IndexPair(float v, int index, Vector3 point)
        {
            Value = v;
            Index = index;
            Point = point;
        }
    }
}
