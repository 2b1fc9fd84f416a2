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

		public LocalizedConnectionDetails(FO_PG_Connection con1, FO_PG_Connection con2)
		{
			Center_ConA = con1.transform.position;
			Center_ConB = con2.transform.position;
			// Center is the midpoint of the two connection positions; both centers and all border
			// points below are expressed relative to it, so the blend is built around the origin.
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
	/// Builds a quick strip between the two borders: each A border point is paired with the point
	/// at the same fraction of B's perimeter, walking B backwards from the point closest to A's
	/// closest point.
	/// </summary>
	public static CX_MeshInfo GenerateTemporaryVisualMeshInfo(FO_PG_ConnectionPair_Details conPairDetails, LocalizedConnectionDetails details)
	{
		CX_MeshInfo cX_MeshInfo = new CX_MeshInfo();
		List<Vector3> list = new List<Vector3>();
		CX_Utility.FindClosestPoints(details.Border_ConA, details.Border_ConB, out var index, out var index2);
		float num = FO_RotationalBlend.FindDistanceAroundArc(details.Border_ConA);
		float num2 = FO_RotationalBlend.FindDistanceAroundArc(details.Border_ConB);
		float num3 = 0f;
		float num4 = 0f;
		float num5 = 0f;
		float num6 = 0f;
		float num7 = 0f;
		int num8 = index2;
		Vector3 vector = details.Border_ConB[num8];
		Vector3 vector2 = vector;
		for (int i = 0; i < details.Border_ConA.Count; i++)
		{
			// Fraction of A's perimeter covered so far; the same fraction of B's perimeter gives
			// the target distance along B.
			num3 = num4 / num;
			num5 = num2 * num3;
			// Advances backwards along B until the walked length passes the target; num6 keeps the
			// length at the previous point for interpolation.
			while (num7 < num5)
			{
				vector = details.Border_ConB[num8];
				vector2 = details.Border_ConB[(num8 + details.Border_ConB.Count - 1) % details.Border_ConB.Count];
				num6 = num7;
				num7 += (vector - vector2).magnitude;
				num8 = (num8 + details.Border_ConB.Count - 1) % details.Border_ConB.Count;
			}
			// Interpolation weight inside the current B segment; guarded so a zero walked length
			// gives 0 instead of dividing by zero.
			float t = ((!(num7 != 0f)) ? 0f : ((num7 - num5) / (num7 - num6)));
			list.Add(vector * t + vector2 * (1f - t));
			// A's arc is measured from its closest point, whose match starts the walk along B.
			num4 += (details.Border_ConA[(index + i) % details.Border_ConA.Count] - details.Border_ConA[(index + i + 1) % details.Border_ConA.Count]).magnitude;
		}
		// Rotates the matched list right by the A closest-point index so matches line up with A's
		// own indices.
		for (int j = 0; j < index; j++)
		{
			list.Insert(0, list[list.Count - 1]);
			list.RemoveAt(list.Count - 1);
		}
		CX_Utility.DrawLine(details.Border_ConA, connectToEnd: true, Color.red, 0.1f, CullObjects: true);
		CX_Utility.DrawLine(list, connectToEnd: true, Color.red, 0.1f, CullObjects: true);
		// Two vertices per border point (A then matched B), so vertex 2k is A[k] and 2k+1 is its
		// match.
		int count = details.Border_ConA.Count * 2;
		int num9 = 0;
		for (int k = 0; k < details.Border_ConA.Count; k++)
		{
			cX_MeshInfo.AddVert(details.Border_ConA[k]);
			cX_MeshInfo.AddVert(list[k]);
			cX_MeshInfo.AddUV(Vector2.zero);
			cX_MeshInfo.AddUV(Vector2.zero);
			// The last border point adds no quad, so the strip is left open between the last and
			// first points; the modulo never wraps here.
			if (k < details.Border_ConA.Count - 1)
			{
				num9 = k * 2;
				cX_MeshInfo.AddTriangle(num9 + 1, num9, (num9 + 2) % count);
				cX_MeshInfo.AddTriangle((num9 + 3) % count, num9 + 1, (num9 + 2) % count);
			}
		}
		return cX_MeshInfo;
	}

	public static CX_IntersectObject GenerateIntersectObject(FO_PG_ConnectionPair_Details details, LocalizedConnectionDetails localizedDetails)
	{
		return CreateRotationalBlendIntersectObject(localizedDetails, details.ConnectionWeightA, details.ConnectionWeightB, details.ExpansionValue);
	}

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

	internal static CX_CompoundIntersectObject CreateRotationalBlendIntersectObject(LocalizedConnectionDetails details, float startWeight, float endWeight, float expansionValue)
	{
		int num = 8;
		// Uses section size 2 and 8 points around; linear points are one per 2 units of distance
		// between the centers, rounded up.
		CX_MeshInfo cX_MeshInfo = CreateRotationalBlend(details, startWeight, endWeight, 2f, expansionValue, num, Mathf.CeilToInt((details.Center_ConA - details.Center_ConB).magnitude / 2f));
		for (int i = 0; i < cX_MeshInfo.Verts.Count; i++)
		{
			// Moves vertices back from the midpoint-relative frame into world space.
			cX_MeshInfo.Verts[i] = details.Center + cX_MeshInfo.Verts[i];
		}
		List<Vector3> list = new List<Vector3>();
		List<List<Vector3>> list2 = new List<List<Vector3>>();
		List<Vector3> list3 = new List<Vector3>();
		for (int j = 0; j < cX_MeshInfo.Verts.Count; j++)
		{
			// Groups vertices into rings of num (8) consecutive vertices, assuming the blend emits
			// rings in order.
			if (j % num == 0)
			{
				list3 = new List<Vector3>();
				list2.Add(list3);
			}
			list3.Add(cX_MeshInfo.Verts[j]);
		}
		List<float> list4 = new List<float>();
		foreach (List<Vector3> item in list2)
		{
			CX_Utility.MinMax(item, out var min, out var max);
			list.Add((max + min) * 0.5f);
			// Ring radius taken as half its bounding diagonal, scaled by 0.71 (roughly 1/sqrt 2).
			list4.Add((max - min).magnitude * 0.5f * 0.71f);
		}
		CX_CompoundIntersectObject cX_CompoundIntersectObject = new CX_CompoundIntersectObject();
		// Index of the middle ring; boxes are largest there and shrink toward both ends.
		int num2 = Mathf.RoundToInt((float)list2.Count * 0.5f);
		float t = 0f;
		List<Vector3> list5 = new List<Vector3>();
		for (int k = 0; k < list2.Count - 1; k++)
		{
			list5 = new List<Vector3>(list2[k]);
			list5.AddRange(list2[k + 1]);
			Vector3 vector = list[k + 1] - list[k];
			List<Vector3> list6 = CX_Math.FindConvexHull2D(list5, vector);
			// Degenerate hulls (fewer than 3 points) give no box, leaving a gap in the compound.
			if (list6.Count < 3)
			{
				continue;
			}
			CX_Math.FindBoundingRect(list6, vector, out var diagonalA, out var diagonalB);
			// Example: 10 rings, middle 5, k=0 gives t=1-5/10=0.5; k=5 gives t=1.
			t = 1f - (float)Mathf.Abs(num2 - k) / (float)list2.Count;
			diagonalA *= 0.4f * t;
			diagonalB *= 0.4f * t;
			vector *= 0.6f * t;
			CX_Box box = new CX_Box(list[k], diagonalA, diagonalB, vector);
			cX_CompoundIntersectObject.AddObject(box);
		}
		return cX_CompoundIntersectObject;
	}

	public static CX_MeshInfo CreateRotationalBlend(LocalizedConnectionDetails details, float startWeight, float endWeight, float sectionSize, float expansionValue, int maxRotationPoints = 0, int maxLinearPoints = 0)
	{
		Vector3 center_ConA = details.Center_ConA;
		Vector3 center_ConB = details.Center_ConB;
		Vector3 vector = (center_ConA + center_ConB) * 0.5f;
		center_ConA -= vector;
		center_ConB -= vector;
		List<Vector3> list = new List<Vector3>(details.Border_ConA);
		List<Vector3> list2 = new List<Vector3>(details.Border_ConB);
		// Decimation only happens when both limits are above 1; the defaults of 0 keep every
		// border point and the given section size.
		if (maxRotationPoints > 1 && maxLinearPoints > 1)
		{
			List<Vector3> list3 = new List<Vector3>();
			List<Vector3> list4 = new List<Vector3>();
			// Step of ceil(count/(max-1)); e.g. 32 points with max 8 gives step 5, keeping indices
			// 0,5,...,30 (7 points).
			int num = Mathf.CeilToInt((float)list.Count / (float)(maxRotationPoints - 1));
			int num2 = 0;
			while (num2 < list.Count)
			{
				list3.Add(list[num2]);
				num2 += num;
			}
			num = Mathf.CeilToInt((float)list2.Count / (float)(maxRotationPoints - 1));
			int num3 = 0;
			while (num3 < list2.Count)
			{
				list4.Add(list2[num3]);
				num3 += num;
			}
			list = list3;
			list2 = list4;
			// Section length spreads the center distance over maxLinearPoints+1 sections.
			sectionSize = (details.Center_ConA - details.Center_ConB).magnitude / (float)(maxLinearPoints + 1);
		}
		CX_MeshInfo cX_MeshInfo = BezierBlend(center_ConA, list, details.WorldNormal_ConA, startWeight, details.ConnectionDirections_ConA, center_ConB, list2, details.WorldNormal_ConB, endWeight, details.ConnectionDirections_ConB, sectionSize, expansionValue);
		return cX_MeshInfo;
	}

	public static CX_MeshInfo BezierBlend(Vector3 startCenter, List<Vector3> start, Vector3 startNormal, float startWeight, List<Vector3> connectionDirectionsStart, Vector3 endCenter, List<Vector3> end, Vector3 endNormal, float endWeight, List<Vector3> connectionDirectionsEnd, float sectionSize, float expansionValue, bool calculateUVs = true)
	{
		FO_RotationalBlend.CurveDetails startCurve = new FO_RotationalBlend.CurveDetails
		{
			Points = start,
			Normal = startNormal,
			Center = startCenter,
			ConnectionDirections = connectionDirectionsStart
		};
		FO_RotationalBlend.CurveDetails curveTwo = new FO_RotationalBlend.CurveDetails
		{
			Points = end,
			Normal = endNormal,
			Center = endCenter
		};
		curveTwo.ConnectionDirections = new List<Vector3>();
		curveTwo.ConnectionDirections = connectionDirectionsEnd;
		return FO_RotationalBlend.CreateRotationalBlendWithUnequalPoints(startCurve, curveTwo, sectionSize, calculateUVs, delegate(Vector3 p1, Vector3 p2, float a, float leadingEdgeAlpha)
		{
			// Cubic Bezier whose inner control points are pushed out along each connection normal
			// by its weight.
			Vector3 point = Bezier.GetPoint(p1, p1 + startNormal * startWeight, p2 + endNormal * endWeight, p2, a);
			Vector3 firstDerivative = Bezier.GetFirstDerivative(p1, p1 + startNormal * startWeight, p2 + endNormal * endWeight, p2, a);
			if (float.IsNaN(firstDerivative.x))
			{
				Debug.Log("startCurve.Normal: " + startCurve.Normal + " sampleDirection: " + firstDerivative);
			}
			// Rotates the start radial direction to follow the curve tangent so the bulge stays
			// perpendicular to the path.
			Quaternion quaternion = Quaternion.FromToRotation(startCurve.Normal, firstDerivative);
			Vector3 normalized = quaternion * (p1 - startCenter).normalized;
			float num = a - 0.5f;
			// Parabolic bulge: 0 at both ends (a=0 or 1) and 0.5 at a=0.5, so the ends stay on the
			// borders.
			float num2 = 0.5f - num * num * 2f;
			return point + normalized * num2 * expansionValue;
		});
	}

	/// <summary>
	/// Picks up to number border points with the sharpest turns (lowest dot of neighbouring edge
	/// directions), returned in border order.
	/// </summary>
	private static List<Vector3> SelectPoints(List<Vector3> allPoints, int number)
	{
		List<PointValue> list = new List<PointValue>();
		List<Vector3> list2 = new List<Vector3>();
		for (int i = 0; i < allPoints.Count; i++)
		{
			Vector3 vector = allPoints[(i - 1 + allPoints.Count) % allPoints.Count];
			Vector3 vector2 = allPoints[i];
			list2.Add((vector2 - vector).normalized);
		}
		for (int j = 0; j < allPoints.Count; j++)
		{
			float val = Vector3.Dot(list2[j], list2[(j + 1) % allPoints.Count]);
			list.Add(new PointValue(allPoints[j], val, j));
		}
		list.Sort((PointValue pValue1, PointValue pValue2) => pValue1.Value.CompareTo(pValue2.Value));
		List<PointValue> list3 = new List<PointValue>();
		HashSet<int> hashSet = new HashSet<int>();
		float num = (float)allPoints.Count / (float)number;
		// Suppression radius is 0.4 of the average spacing; indices within it of a chosen point
		// are skipped, wrapping around the ring.
		num *= 0.4f;
		for (int k = 0; k < list.Count; k++)
		{
			if (!hashSet.Contains(list[k].Index))
			{
				list3.Add(list[k]);
				if (list3.Count >= number)
				{
					break;
				}
				int num2 = Mathf.RoundToInt((float)list[k].Index - num);
				int num3 = Mathf.RoundToInt((float)list[k].Index + num);
				int num4 = 0;
				for (int l = num2; l <= num3; l++)
				{
					num4 = (l + allPoints.Count) % allPoints.Count;
					if (!hashSet.Contains(num4))
					{
						hashSet.Add(num4);
					}
				}
			}
		}
		list3.Sort((PointValue pValue1, PointValue pValue2) => pValue1.Index.CompareTo(pValue2.Index));
		List<Vector3> list4 = new List<Vector3>();
		{
			foreach (PointValue item in list3)
			{
				list4.Add(item.Point);
			}
			return list4;
		}
	}
}
