/*
 * Builds meshes and collision shapes that bridge two connections by blending one border loop into
 * the other. LocalizedConnectionDetails captures both connections' centres, borders, normals and
 * allowed directions in a frame centred on their midpoint. The Generate* entry points pass that
 * snapshot and the pair's weights to CreateRotationalBlend, which may thin both borders and then
 * calls BezierBlend, where FO_RotationalBlend builds the surface using a Bezier-sampling callback.
 * The intersect path reuses the blend mesh, splits its vertices into rings and fits a box between
 * each adjacent pair of rings. GenerateTemporaryVisualMeshInfo instead stitches border A to points
 * matched on border B by arc length.
 */
using System.Collections.Generic;
using UnityEngine;

public class FO_Generation_ConnectionPair
{
	public class LocalizedConnectionDetails
	{
		public Vector3 Center = Vector3.zero;

		public Vector3 Center_ConA = Vector3.zero;

		public Vector3 Center_ConB = Vector3.zero;

		public Vector3 WorldNormal_ConA = Vector3.zero;

		public Vector3 WorldNormal_ConB = Vector3.zero;

		public List<Vector3> ConnectionDirections_ConA;

		public List<Vector3> ConnectionDirections_ConB;

		public List<Vector3> Border_ConA;

		public List<Vector3> Border_ConB;

		/// <summary>
		/// Center is the world midpoint of both transforms, and each centre is then turned into an
		/// offset from it, so positions (0,0,0) and (4,0,0) give Center (2,0,0) and offsets
		/// (-2,0,0) and (2,0,0). The subtraction must come after Center is computed, and the
		/// borders are fetched relative to the same Center, so all the geometry shares one
		/// midpoint-local frame.
		/// </summary>
		public LocalizedConnectionDetails(FO_PG_Connection con1, FO_PG_Connection con2)
		{
			Center_ConA = con1.transform.position;
			Center_ConB = con2.transform.position;
			Center = (Center_ConA + Center_ConB) * 0.5f;
			Center_ConA -= Center;
			Center_ConB -= Center;
			Border_ConA = con1.GetBorderPointsRelativeTo(Center);
			Border_ConB = con2.GetBorderPointsRelativeTo(Center);
			WorldNormal_ConA = con1.WorldNormal;
			WorldNormal_ConB = con2.WorldNormal;
			ConnectionDirections_ConA = con1.GetPossibleWorldConnectionDirections();
			ConnectionDirections_ConB = con2.GetPossibleWorldConnectionDirections();
		}
	}

	/// <summary>
	/// Holds a border point, its score and its position in the loop, so SelectPoints can sort by
	/// score and later restore loop order by Index.
	/// </summary>
	private class PointValue
	{
		public Vector3 Point = Vector3.zero;

		public float Value;

		public int Index;

		public PointValue(Vector3 point, float val, int index)
		{
			Point = point;
			Value = val;
			Index = index;
		}
	}

	/// <summary>
	/// Maps each point of border A to the point on border B that lies at the same fraction of B's
	/// perimeter, then joins the two loops with a strip of triangles, drawing both loops in red
	/// along the way.
	/// </summary>
	public static CX_MeshInfo GenerateTemporaryVisualMeshInfo(FO_PG_ConnectionPair_Details conPairDetails, LocalizedConnectionDetails details)
	{
		CX_MeshInfo meshInfo = new CX_MeshInfo();
		List<Vector3> matchedPoints = new List<Vector3>();
		// The nearest pair of points anchors both walks, so the first match is B's closest point
		// to A's closest point.
		CX_Utility.FindClosestPoints(details.Border_ConA, details.Border_ConB, out var closestIndexA, out var closestIndexB);
		float arcLengthA = FO_RotationalBlend.FindDistanceAroundArc(details.Border_ConA);
		float arcLengthB = FO_RotationalBlend.FindDistanceAroundArc(details.Border_ConB);
		float percentAroundA = 0f;
		float soFarArcA = 0f;
		float targetArcB = 0f;
		float prevSoFarArcB = 0f;
		float soFarArcB = 0f;
		int edgeIndexB = closestIndexB;
		Vector3 edgeStart = details.Border_ConB[edgeIndexB];
		Vector3 edgeEnd = edgeStart;
		// Each pass converts A's walked arc into the same fraction of B's length: if A is 10 long
		// and 2.5 has been walked, that is 25%, and with B 20 long the target is 5.
		for (int i = 0; i < details.Border_ConA.Count; i++)
		{
			percentAroundA = soFarArcA / arcLengthA;
			targetArcB = arcLengthB * percentAroundA;
			// Advances backwards along B until the walked length passes the target; prevSoFarArcB
			// keeps the length at the previous point for interpolation.
			while (soFarArcB < targetArcB)
			{
				edgeStart = details.Border_ConB[edgeIndexB];
				edgeEnd = details.Border_ConB[(edgeIndexB + details.Border_ConB.Count - 1) % details.Border_ConB.Count];
				prevSoFarArcB = soFarArcB;
				soFarArcB += (edgeStart - edgeEnd).magnitude;
				edgeIndexB = (edgeIndexB + details.Border_ConB.Count - 1) % details.Border_ConB.Count;
			}
			// t is the share of the current B edge lying past the target, measured back from its
			// end. With 4 walked before the edge, 6 after it and a target of 5, t is 0.5 and the
			// midpoint is taken. On the first pass nothing has been walked, so t is 0 and the
			// match is B's closest point.
			float t = soFarArcB == 0f ? 0f : (soFarArcB - targetArcB) / (soFarArcB - prevSoFarArcB);
			matchedPoints.Add(edgeStart * t + edgeEnd * (1f - t));
			// A's arc is measured from its closest point, whose match starts the walk along B.
			soFarArcA += (details.Border_ConA[(closestIndexA + i) % details.Border_ConA.Count] - details.Border_ConA[(closestIndexA + i + 1) % details.Border_ConA.Count]).magnitude;
		}
		// Match i belongs to A[(closestIndexA + i) % n]. Rotating the last element to the front
		// closestIndexA times lines matchedPoints[k] up with Border_ConA[k]: with n = 4 and
		// closestIndexA = 1, [m1,m2,m3,m0] becomes [m0,m1,m2,m3].
		for (int j = 0; j < closestIndexA; j++)
		{
			matchedPoints.Insert(0, matchedPoints[matchedPoints.Count - 1]);
			matchedPoints.RemoveAt(matchedPoints.Count - 1);
		}
		CX_Utility.DrawLine(details.Border_ConA, connectToEnd: true, Color.red, 0.1f, CullObjects: true);
		CX_Utility.DrawLine(matchedPoints, connectToEnd: true, Color.red, 0.1f, CullObjects: true);
		// Vertex 2k is A[k] and vertex 2k+1 is its match. Each k below the last index adds two
		// triangles to the next pair, so the final index adds no quad and the strip is not closed.
		int count = details.Border_ConA.Count * 2;
		int quadStart = 0;
		for (int k = 0; k < details.Border_ConA.Count; k++)
		{
			meshInfo.AddVert(details.Border_ConA[k]);
			meshInfo.AddVert(matchedPoints[k]);
			meshInfo.AddUV(Vector2.zero);
			meshInfo.AddUV(Vector2.zero);
			if (k < details.Border_ConA.Count - 1)
			{
				quadStart = k * 2;
				meshInfo.AddTriangle(quadStart + 1, quadStart, (quadStart + 2) % count);
				meshInfo.AddTriangle((quadStart + 3) % count, quadStart + 1, (quadStart + 2) % count);
			}
		}
		return meshInfo;
	}

	/// <summary>
	/// The section size is not chosen here; CreateRotationalBlendIntersectObject supplies its own
	/// coarse resolution.
	/// </summary>
	public static CX_IntersectObject GenerateIntersectObject(FO_PG_ConnectionPair_Details details, LocalizedConnectionDetails localizedDetails)
	{
		return CreateRotationalBlendIntersectObject(localizedDetails, details.ConnectionWeightA, details.ConnectionWeightB, details.ExpansionValue);
	}

	/// <summary>
	/// Limits the blend to 16 points around and 8 along, so both borders are thinned and the
	/// section size becomes the centre distance divided by 9. The shield and visual variants pass
	/// no limits, so they keep the full borders and the owner's SectionSize.
	/// </summary>
	public static CX_MeshInfo GenerateSelectionMeshInfo(FO_PG_ConnectionPair_Details details, LocalizedConnectionDetails localizedDetails)
	{
		float sectionSize = details.ConnectionA.Owner.SectionSize;
		return CreateRotationalBlend(localizedDetails, details.ConnectionWeightA, details.ConnectionWeightB, sectionSize, details.ExpansionValue, 16, 8);
	}

	public static CX_MeshInfo GenerateShieldMeshInfo(FO_PG_ConnectionPair_Details details, LocalizedConnectionDetails localizedDetails)
	{
		float sectionSize = details.ConnectionA.Owner.SectionSize;
		return CreateRotationalBlend(localizedDetails, details.ConnectionWeightA, details.ConnectionWeightB, sectionSize, details.ExpansionValue);
	}

	public static CX_MeshInfo GenerateVisualMeshInfo(FO_PG_ConnectionPair_Details details, LocalizedConnectionDetails localizedDetails)
	{
		float sectionSize = details.ConnectionA.Owner.SectionSize;
		return CreateRotationalBlend(localizedDetails, details.ConnectionWeightA, details.ConnectionWeightB, sectionSize, details.ExpansionValue);
	}

	/// <summary>
	/// Builds a coarse blend with 8 points around each ring, moves it back to world space by adding
	/// Center, splits its vertices into rings and returns one box for each adjacent pair of rings.
	/// </summary>
	internal static CX_CompoundIntersectObject CreateRotationalBlendIntersectObject(LocalizedConnectionDetails details, float startWeight, float endWeight, float expansionValue)
	{
		int rotationPoints = 8;
		// The linear count is about one step per 2 units of centre distance: offsets 10 apart give
		// 5. When the centres are 2 or fewer units apart the count is at most 1, so
		// CreateRotationalBlend skips thinning and uses the section size of 2 given here.
		CX_MeshInfo meshInfo = CreateRotationalBlend(details, startWeight, endWeight, 2f, expansionValue, rotationPoints, Mathf.CeilToInt((details.Center_ConA - details.Center_ConB).magnitude / 2f));
		for (int i = 0; i < meshInfo.Verts.Count; i++)
		{
			meshInfo.Verts[i] = details.Center + meshInfo.Verts[i];
		}
		List<Vector3> ringCenters = new List<Vector3>();
		List<List<Vector3>> rings = new List<List<Vector3>>();
		List<Vector3> ring = new List<Vector3>();
		for (int j = 0; j < meshInfo.Verts.Count; j++)
		{
			// Groups vertices into rings of rotationPoints (8) consecutive vertices, assuming the blend
			// emits rings in order.
			if (j % rotationPoints == 0)
			{
				ring = new List<Vector3>();
				rings.Add(ring);
			}
			ring.Add(meshInfo.Verts[j]);
		}
		List<float> ringRadii = new List<float>();
		foreach (List<Vector3> item in rings)
		{
			// Each ring's centre is the midpoint of the min and max corners returned by MinMax.
			CX_Utility.MinMax(item, out var min, out var max);
			ringCenters.Add((max + min) * 0.5f);
			ringRadii.Add((max - min).magnitude * 0.5f * 0.71f);
		}
		CX_CompoundIntersectObject compoundObject = new CX_CompoundIntersectObject();
		// Boxes shrink toward the ends through t = 1 - |middleRing - k| / rings.Count. With 10
		// rings the middle is 5, so k = 5 gives full size and k = 0 gives half size. The diagonals
		// are scaled by 0.4t and the axis by 0.6t.
		int middleRing = Mathf.RoundToInt(rings.Count * 0.5f);
		float t = 0f;
		List<Vector3> ringPairPoints = new List<Vector3>();
		for (int k = 0; k < rings.Count - 1; k++)
		{
			ringPairPoints = new List<Vector3>(rings[k]);
			ringPairPoints.AddRange(rings[k + 1]);
			Vector3 ringAxis = ringCenters[k + 1] - ringCenters[k];
			// Both rings are projected along the axis between their centres. A hull with fewer
			// than 3 points is degenerate, so that pair gets no box.
			List<Vector3> hull = CX_Math.FindConvexHull2D(ringPairPoints, ringAxis);
			if (hull.Count < 3)
			{
				continue;
			}
			CX_Math.FindBoundingRect(hull, ringAxis, out var diagonalA, out var diagonalB);
			t = 1f - (float)Mathf.Abs(middleRing - k) / rings.Count;
			diagonalA *= 0.4f * t;
			diagonalB *= 0.4f * t;
			ringAxis *= 0.6f * t;
			CX_Box box = new CX_Box(ringCenters[k], diagonalA, diagonalB, ringAxis);
			compoundObject.AddObject(box);
		}
		return compoundObject;
	}

	/// <summary>
	/// Re-centres the two offsets on their own midpoint. When both limits are above 1, it also
	/// thins each border and derives the section size from the distance between the centres.
	/// </summary>
	public static CX_MeshInfo CreateRotationalBlend(LocalizedConnectionDetails details, float startWeight, float endWeight, float sectionSize, float expansionValue, int maxRotationPoints = 0, int maxLinearPoints = 0)
	{
		Vector3 center_ConA = details.Center_ConA;
		Vector3 center_ConB = details.Center_ConB;
		Vector3 midpoint = (center_ConA + center_ConB) * 0.5f;
		center_ConA -= midpoint;
		center_ConB -= midpoint;
		List<Vector3> borderA = new List<Vector3>(details.Border_ConA);
		List<Vector3> borderB = new List<Vector3>(details.Border_ConB);
		if (maxRotationPoints > 1 && maxLinearPoints > 1)
		{
			List<Vector3> decimatedA = new List<Vector3>();
			List<Vector3> decimatedB = new List<Vector3>();
			// The step is ceil(count / (maxRotationPoints - 1)): 40 points with a limit of 16 give
			// a step of 3, which keeps indices 0, 3, … 39, or 14 points. The borders are thinned
			// separately, so their counts can differ.
			int step = Mathf.CeilToInt((float)borderA.Count / (maxRotationPoints - 1));
			int indexA = 0;
			while (indexA < borderA.Count)
			{
				decimatedA.Add(borderA[indexA]);
				indexA += step;
			}
			step = Mathf.CeilToInt((float)borderB.Count / (maxRotationPoints - 1));
			int indexB = 0;
			while (indexB < borderB.Count)
			{
				decimatedB.Add(borderB[indexB]);
				indexB += step;
			}
			borderA = decimatedA;
			borderB = decimatedB;
			// The section size is spread over maxLinearPoints + 1 spans: a distance of 9 with 8
			// points gives 1.
			sectionSize = (details.Center_ConA - details.Center_ConB).magnitude / (maxLinearPoints + 1);
		}
		return BezierBlend(center_ConA, borderA, details.WorldNormal_ConA, startWeight, details.ConnectionDirections_ConA, center_ConB, borderB, details.WorldNormal_ConB, endWeight, details.ConnectionDirections_ConB, sectionSize, expansionValue);
	}

	/// <summary>
	/// Packs each side's points, normal, centre and directions into curve details and hands them to
	/// FO_RotationalBlend. The callback turns a point pair p1, p2, a parameter a and a leading-edge
	/// alpha into one surface point.
	/// </summary>
	public static CX_MeshInfo BezierBlend(Vector3 startCenter, List<Vector3> start, Vector3 startNormal, float startWeight, List<Vector3> connectionDirectionsStart, Vector3 endCenter, List<Vector3> end, Vector3 endNormal, float endWeight, List<Vector3> connectionDirectionsEnd, float sectionSize, float expansionValue, bool calculateUVs = true)
	{
		FO_RotationalBlend.CurveDetails startCurve = new FO_RotationalBlend.CurveDetails
		{
			Points = start,
			Normal = startNormal,
			Center = startCenter,
			ConnectionDirections = connectionDirectionsStart
		};
		FO_RotationalBlend.CurveDetails endCurve = new FO_RotationalBlend.CurveDetails
		{
			Points = end,
			Normal = endNormal,
			Center = endCenter,
			ConnectionDirections = connectionDirectionsEnd
		};
		return FO_RotationalBlend.CreateRotationalBlendWithUnequalPoints(startCurve, endCurve, sectionSize, calculateUVs, delegate(Vector3 p1, Vector3 p2, float a, float leadingEdgeAlpha)
		{
			// A cubic Bezier from p1 to p2 whose inner control points are pushed along each side's
			// normal by its weight; a larger weight makes the curve follow that normal for longer.
			Vector3 point = Bezier.GetPoint(p1, p1 + startNormal * startWeight, p2 + endNormal * endWeight, p2, a);
			Vector3 firstDerivative = Bezier.GetFirstDerivative(p1, p1 + startNormal * startWeight, p2 + endNormal * endWeight, p2, a);
			// A NaN tangent is only logged; the rotation is still computed from it.
			if (float.IsNaN(firstDerivative.x))
			{
				Debug.Log("startCurve.Normal: " + startCurve.Normal + " sampleDirection: " + firstDerivative);
			}
			// Turns p1's direction from the start centre by the rotation that carries the start
			// normal onto the curve's tangent, giving an outward direction within the current
			// cross-section.
			Quaternion rotation = Quaternion.FromToRotation(startCurve.Normal, firstDerivative);
			Vector3 radialDirection = rotation * (p1 - startCenter).normalized;
			float offsetFromMiddle = a - 0.5f;
			// bulge = 0.5 - 2(a - 0.5)², which is 0 at a = 0 and a = 1 and 0.5 at a = 0.5. The
			// ends therefore stay on the borders while the middle swells by half of
			// expansionValue.
			float bulge = 0.5f - offsetFromMiddle * offsetFromMiddle * 2f;
			return point + radialDirection * bulge * expansionValue;
		});
	}

	/// <summary>
	/// Picks up to number corner-like points from a closed loop. A point's score is the dot product
	/// of its incoming and outgoing edge directions, so straight runs score 1 and sharp turns score
	/// lower, and the ascending sort tries the sharpest first. Each pick suppresses indices within
	/// 0.4·count/number of itself, wrapping around the loop: 100 points with 5 wanted give ±8. The
	/// picks are then returned in loop order.
	/// </summary>
	private static List<Vector3> SelectPoints(List<Vector3> allPoints, int number)
	{
		List<PointValue> scoredPoints = new List<PointValue>();
		List<Vector3> edgeDirections = new List<Vector3>();
		for (int i = 0; i < allPoints.Count; i++)
		{
			Vector3 previous = allPoints[(i - 1 + allPoints.Count) % allPoints.Count];
			Vector3 current = allPoints[i];
			edgeDirections.Add((current - previous).normalized);
		}
		for (int j = 0; j < allPoints.Count; j++)
		{
			float val = Vector3.Dot(edgeDirections[j], edgeDirections[(j + 1) % allPoints.Count]);
			scoredPoints.Add(new PointValue(allPoints[j], val, j));
		}
		scoredPoints.Sort((PointValue pValue1, PointValue pValue2) => pValue1.Value.CompareTo(pValue2.Value));
		List<PointValue> selected = new List<PointValue>();
		HashSet<int> suppressedIndices = new HashSet<int>();
		float suppressionRadius = (float)allPoints.Count / number;
		suppressionRadius *= 0.4f;
		for (int k = 0; k < scoredPoints.Count; k++)
		{
			if (!suppressedIndices.Contains(scoredPoints[k].Index))
			{
				selected.Add(scoredPoints[k]);
				if (selected.Count >= number)
				{
					break;
				}
				int firstSuppressed = Mathf.RoundToInt(scoredPoints[k].Index - suppressionRadius);
				int lastSuppressed = Mathf.RoundToInt(scoredPoints[k].Index + suppressionRadius);
				int wrappedIndex = 0;
				for (int l = firstSuppressed; l <= lastSuppressed; l++)
				{
					wrappedIndex = (l + allPoints.Count) % allPoints.Count;
					if (!suppressedIndices.Contains(wrappedIndex))
					{
						suppressedIndices.Add(wrappedIndex);
					}
				}
			}
		}
		selected.Sort((PointValue pValue1, PointValue pValue2) => pValue1.Index.CompareTo(pValue2.Index));
		List<Vector3> selectedPoints = new List<Vector3>();
		foreach (PointValue item in selected)
		{
			selectedPoints.Add(item.Point);
		}
		return selectedPoints;
	}
}
