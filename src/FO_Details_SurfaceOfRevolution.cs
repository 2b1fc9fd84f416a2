/*
 * Builds a randomly generated part shaped as a surface of revolution around the z axis, then turns
 * it into meshes and shapes. Initialize draws the length, radius, vertical scale and cross-section
 * curve. It then reseeds the shared generator and draws the UV decal boxes and the exclusion
 * areas, which are the side connection strips and the end caps. The generation methods pass these
 * stored values to FO_Generator_SurfaceOfRevolution at different section sizes: a coarse mesh for
 * the bounding box, a detailed mesh with connections and UVs, a plain selection mesh and an
 * enlarged shield mesh. Each method that passes ExclusionAreas to the generator first resets their
 * calculated state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FO_Details_SurfaceOfRevolution : FO_Details_PartGeneration
{
	public float Radius;
	public float VertScalar;

	/// <summary>
	/// Cross-section curve built from Seed in Initialize, so the same seed gives the same curve.
	/// </summary>
	public FO_CurveFunction_SurfaceOfRevolution CrossSection;

	/// <summary>
	/// Public setting; GenerateNormalConnections picks its own random column count and does not
	/// read this field.
	/// </summary>
	public int NumConnectionColumns = 4;
	/// <summary>
	/// Holds the side connection strips followed by the cap areas, in the order GenerateConnections
	/// adds them.
	/// </summary>
	public List<FO_Generator_SurfaceOfRevolution.ExclusionArea>	ExclusionAreas = new List<FO_Generator_SurfaceOfRevolution.ExclusionArea>();

	// ----------------------------------------------------------------------------------------------------------
	public FO_Details_SurfaceOfRevolution(int seed, int partLevel) : base(seed, partLevel)
	{
		_randomNumberGenerator = new System.Random(Seed);
		
		Seed = seed;
		PartLevel = partLevel;
		
		// Initialize is virtual, so an override in a subclass runs here before that subclass's
		// constructor body has set its own fields.
		Initialize();
	}
	
	// ----------------------------------------------------------------------------------------------------------
	public virtual void Initialize()
	{
		// Length and Radius come from ranges chosen by PartLevel, drawn from the shared generator
		// in its current state.
		Length = GetRandomLength(PartLevel);
		Radius = GetRandomRadius(PartLevel);
		VertScalar = CX_Utility.SelectRandom(FO_GameData.Instance.RB_VerticalScale_MinMax, _randomNumberGenerator);
		CrossSection = new FO_CurveFunction_SurfaceOfRevolution(Seed);

		// The generator is reseeded before each of the next two steps. This makes the UV shapes
		// and the connections depend only on Seed, not on how many values the earlier draws used.
		_randomNumberGenerator = new System.Random(Seed);
		UV_Shapes = GenerateShapesUV();
		
		_randomNumberGenerator = new System.Random(Seed);
		ExclusionAreas = GenerateConnections();
	}	
	
	// ----------------------------------------------------------------------------------------------------------
	public override FO_PG_PartType PartType { get { return FO_PG_PartType.Standard; } }
	public override FO_PartBuildType BuildType { get { return FO_PartBuildType.SurfaceOfRevolution_Standard; } }
	
	// **********************************************************************************************************
	// --
	// Intersect Object
	// --
	public override CX_IntersectObject GenerateIntersectObject()
	{
		// Clears each exclusion area's calculated state before the generator uses the areas again.
		ResetCalculated();
		
		// Length / 3 as the section size gives a coarse mesh, which is enough to find the vertex
		// bounds.
		CX_MeshInfo mesh = FO_Generator_SurfaceOfRevolution.Generate(Length, Radius, VertScalar, Length / 3, CrossSection, ExclusionAreas);
		
		Vector3 postMin, postMax;
		CX_Utility.MinMax(mesh.Verts, out postMin, out postMax);
		
		Vector3 center = (postMin + postMax) * 0.5f;
		
		// Axis-aligned box that spans the vertex extremes. For example, bounds of (-5,-5,-6) to
		// (5,5,6) give centre 0 and size (10,10,12).
		return new CX_Box(center, postMax - postMin);
	}
	
	// ----------------------------------------------------------------------------------------------------------
	// Visual Mesh
	public override CX_MeshInfo GenerateVisualMeshInfo(float sectionSize, out List<FO_Details_Connection> connectionDetails)
	{
		connectionDetails = new List<FO_Details_Connection> ();

		// The areas are reset so this build does not reuse values calculated by an earlier build.
		ResetCalculated();

		CX_MeshInfo mesh = FO_Generator_SurfaceOfRevolution.Generate(Length, Radius, VertScalar, sectionSize, CrossSection, ExclusionAreas);
		
		// create connections details
		foreach (FO_Generator_SurfaceOfRevolution.ExclusionArea area in ExclusionAreas)
		{
			// GenerateArea_Connection is passed submesh indices 2 and 3, so at least four
			// submeshes must exist first. This padding only happens when there is at least one
			// area.
			while (mesh.GetMeshCount() < 4)
				mesh.AddSubmesh();

			FO_Details_Connection details = FO_PG_GenericGeneration.GenerateArea_Connection(area, mesh, 2, 3);

			if (details != null)
				connectionDetails.Add(details);
		}

		int targetMeshIndex = 0;
		// Shape UVs are projected along the part's length, from z = -Length/2 over a span of
		// Length.
		FO_Details_PartGeneration.ApplyShapeUVs(mesh, UV_Shapes, new Vector3(0, 0, -Length*0.5f), Vector3.forward*Length, 0, targetMeshIndex);

		// Submesh 3 exists only if the connection loop padded the mesh, so this second pass runs
		// only when there are exclusion areas or the generator already made four submeshes.
		if (mesh.GetMeshCount() > 3)
		{
			FO_Details_PartGeneration.ApplyShapeUVs(mesh, UV_Shapes, new Vector3(0, 0, -Length * 0.5f), Vector3.forward * Length, targetMeshIndex, 3);
		}

		return mesh;
	}
	
	
	// ----------------------------------------------------------------------------------------------------------
	// Selection Mesh
	public override CX_MeshInfo GenerateSelectionMeshInfo()
	{
		// Coarse mesh with Length / 17 sections and no exclusion areas, so the selection outline
		// has no connection holes.
		CX_MeshInfo mesh = FO_Generator_SurfaceOfRevolution.Generate(Length, Radius, VertScalar, Length/17, CrossSection, new List<FO_Generator_SurfaceOfRevolution.ExclusionArea>(), 8);

		int count = mesh.UVs.Count;
		// Pads UVs with zeros until there is one UV per vertex, in case the generator produced
		// fewer UVs than vertices.
		for (int i = count, iEnd = mesh.Verts.Count; i < iEnd; i++)
		{
			mesh.AddUV(Vector2.zero);
		}

		return mesh;
	}
	
	// ----------------------------------------------------------------------------------------------------------
	public override CX_MeshInfo GenerateShieldMeshInfo(float sectionSize)
	{
		// One unit longer and half a unit wider than the part, with no exclusions, so the shield
		// fully encloses the hull.
		return FO_Generator_SurfaceOfRevolution.Generate(Length+1, Radius+0.5f, VertScalar, sectionSize, CrossSection, new List<FO_Generator_SurfaceOfRevolution.ExclusionArea>(), true);
	}
	
	
	// **********************************************************************************************************
	// ----------------------------------------------------------------------------------------------------------
	// Collission Shapes
	public override List<FO_Shape> GenerateCollisionShapes()
	{
		List<FO_Shape> results = new List<FO_Shape>();
		// A single capsule along z from -Length/2 to +Length/2 with the part's radius approximates
		// the whole body.
		results.Add(new FO_Capsule(Vector3.back*Length*0.5f, Vector3.forward*Length*0.5f, Radius));
		return results;
	}
	
	// **********************************************************************************************************
	// Private Calls
	// **********************************************************************************************************
	// ----------------------------------------------------------------------------------------------------------
	protected void ResetCalculated()
	{
		foreach (FO_Generator_SurfaceOfRevolution.ExclusionArea area in ExclusionAreas)
		{
			area.ResetCalculated();
		}
	}
	
	// **********************************************************************************************************
	// ----------------------------------------------------------------------------------------------------------
	// Shape UV
	protected List<FO_Shape> GenerateShapesUV()
	{
		List<FO_Shape> results = new List<FO_Shape>();

		// Number of mirrored box pairs, drawn from the shared generator.
		int NumShapes = RandomNumberExtensions.Range(_randomNumberGenerator, 1, 3);
		for (int count = 0; count < NumShapes; count++ )
		{
			results.AddRange(GenerateShapePair());
		}

		return results;
	}

	// ----------------------------------------------------------------------------------------------------------
	protected List<FO_Shape> GenerateShapePair()
	{
		float halfLength = Length * 0.5f;
		
		// Both boxes share one z position inside the part's length.
		Vector3 center_Top = new Vector3(0, 0, RandomNumberExtensions.Range(_randomNumberGenerator, -halfLength, halfLength));
		Vector3 center_Bottom = center_Top;

		// A coin flip places the pair on opposite sides along x or along y, offset from the axis
		// by between Radius and 2*Radius.
		if (RandomNumberExtensions.Value(_randomNumberGenerator) < 0.5f)
		{
			center_Top.x = RandomNumberExtensions.Range(_randomNumberGenerator, Radius, Radius * 2);
			center_Bottom.x = center_Top.x * -1f;
		}
		else
		{
			center_Top.y = RandomNumberExtensions.Range(_randomNumberGenerator, Radius, Radius * 2);
			center_Bottom.y = center_Top.y * -1f;
		}
		
		// The other axis is still 0, so Max picks the offset. For example, Radius 5 and offset 7
		// give sizes between 6.237 and 6.93, which keeps each cube just short of reaching the
		// axis.
		float maxSize = Mathf.Max(center_Top.x, center_Top.y) * 0.99f;
		float minSize = maxSize * 0.9f;
		Vector3 size = Vector3.one * RandomNumberExtensions.Range(_randomNumberGenerator, minSize, maxSize);
		

		List<FO_Shape> results = new List<FO_Shape>();
		results.Add(new FO_Box(center_Top, size));
		results.Add(new FO_Box(center_Bottom, size));
		return results;

	}

	// ----------------------------------------------------------------------------------------------------------
	protected float GetRandomRadius(int partLevel)
	{
		float min, max;
		GetRadiusRangeForPartLevel(partLevel, out min, out max);
		
		return RandomNumberExtensions.Range(_randomNumberGenerator, min, max);
	}
	
	// ----------------------------------------------------------------------------------------------------------
	protected void GetRadiusRangeForPartLevel(int partLevel, out float min, out float max)
	{
		// Any level except 10 falls through to case 0. Levels other than 10 get a radius of 4 to
		// 6; level 10 gets 18 to 21.
		switch (partLevel)
		{
			default:
			case 0:
				min = 4;
				max = 6;
				break;
				
			case 10:
				min = 18;
				max = 21;
				break;
		}
	}

	// ----------------------------------------------------------------------------------------------------------
	protected float GetRandomLength(int partLevel)
	{
		float min, max;
		GetLengthRangeForPartLevel(partLevel, out min, out max);
		
		return RandomNumberExtensions.Range(_randomNumberGenerator, min, max);
	}
	
	// ----------------------------------------------------------------------------------------------------------
	protected void GetLengthRangeForPartLevel(int partLevel, out float min, out float max)
	{
		// As with the radius, only level 10 differs: 25 to 29 instead of 5 to 15.
		switch (partLevel)
		{
			default:
			case 0:
				min = 5;
				max = 15;
				break;
				
			case 10:
				min = 25;
				max = 29;
				break;
		}
	}

	// **********************************************************************************************************
	// ----------------------------------------------------------------------------------------------------------
	// Connections
	// ----------------------------------------------------------------------------------------------------------
	protected List<FO_Generator_SurfaceOfRevolution.ExclusionArea> GenerateConnections()
	{
		List<FO_Generator_SurfaceOfRevolution.ExclusionArea> results = new List<FO_Generator_SurfaceOfRevolution.ExclusionArea>();
		// Side strips come before caps, so ExclusionAreas lists them in that order.
		results.AddRange(GenerateNormalConnections());
		results.AddRange(GenerateDetailsForCaps(Length));
		
		return results;
	}
	
	// ----------------------------------------------------------------------------------------------------------
	protected virtual List<FO_Generator_SurfaceOfRevolution.ExclusionArea> GenerateNormalConnections()
	{
		List<FO_Generator_SurfaceOfRevolution.ExclusionArea> results = new List<FO_Generator_SurfaceOfRevolution.ExclusionArea>();
		
		int numColumns = FindNumberConnectionColumns();
		
		// The angular width per column is capped at 60 degrees. With 3 columns, 108 becomes 60;
		// with 6 columns it is 54.
		float columnAngleRange = Mathf.Min(360f/(numColumns) * 0.9f, 60);
		
		// Strips stay within the middle 90% of the length. Because start_Z equals -end_Z, split is
		// 0.2*end_Z. For Length 10, strips start between -4.5 and 0.9 and end at least 2 units
		// later, no further than 4.5.
		float length = Length * 0.9f;
		float start_Z = -(length * 0.5f);
		float end_Z = length * 0.5f;
		float split = end_Z * 0.6f + start_Z * 0.4f;
		float distBetweenColumns = 2;
		
		for (int iColumn = 0; iColumn < numColumns; iColumn++)
		{
			float baseAngle = (float)iColumn / numColumns * 360f;
			
			// Columns at or below 180 degrees get fresh random strips. Columns above 180 copy the
			// strip at the mirrored angle. For example, with 4 columns at 0, 90, 180 and 270, the
			// column at 270 copies the one at 90.
			if (baseAngle <= 180)
			{
				float endStart = RandomNumberExtensions.Range(_randomNumberGenerator, start_Z, split);
				// Skipped when a 2-unit strip cannot fit before end_Z; a mirror column whose
				// source was skipped then adds nothing.
				if (endStart + distBetweenColumns > end_Z)
					continue;

				float endEnd = RandomNumberExtensions.Range(_randomNumberGenerator, endStart + distBetweenColumns, end_Z);
				
				results.Add(new FO_Generator_SurfaceOfRevolution.ExclusionArea(baseAngle, columnAngleRange * RandomNumberExtensions.Range(_randomNumberGenerator, 0.75f, 1f), endStart, endEnd));
			}
			else
			{
				float inverseBaseAngle = 360f - baseAngle;
				
				List<FO_Generator_SurfaceOfRevolution.ExclusionArea> newExclusions = new List<FO_Generator_SurfaceOfRevolution.ExclusionArea>();
				foreach (FO_Generator_SurfaceOfRevolution.ExclusionArea finishedExclusion in results)
				{
					// Matching uses an approximate comparison because the angles come from float
					// division.
					if (Mathf.Approximately(finishedExclusion.Base_Angle, inverseBaseAngle))
					{
						newExclusions.Add(new FO_Generator_SurfaceOfRevolution.ExclusionArea(baseAngle,
						                                                                     finishedExclusion.Angle_Range,
						                                                                     finishedExclusion.Start_Z,
						                                                                     finishedExclusion.End_Z));
					}
				}
				
				results.AddRange(newExclusions);
			}
		}
		
		return results;
	}
	
	// ----------------------------------------------------------------------------------------------------------
	protected List<float> FindRowDevision(int numRows, float rowArea, float minConnectionSize)
	{
		// Splits a normalized height of 1 into up to numRows fractions, each at least
		// minConnectionSize/rowArea.
		float minConnectionNormalized = minConnectionSize/rowArea;
		
		List<float> results = new List<float>();
		float spaceLeft = 1.0f;
		
		for (int count = 0; count < numRows - 1; count++)
		{
			// Reserves the minimum for this row and every remaining row. For example, with 3 rows
			// and a minimum of 0.2, the first draw is between 0.2 and 0.4. If it is 0.3, the
			// second is between 0.2 and 0.3; if that is 0.25, the last row takes 0.45.
			float heightSpareSpaceForRemainder = (numRows - count) * minConnectionNormalized;
			float thisHeight = RandomNumberExtensions.Range(_randomNumberGenerator, minConnectionNormalized, spaceLeft - heightSpareSpaceForRemainder);
			
			if (thisHeight >= minConnectionNormalized)
			{
				results.Add(thisHeight);
				spaceLeft -= thisHeight;
			}
			
			if (spaceLeft < minConnectionNormalized)
			{
				break;
			}
		}
		
		// The remainder becomes the last row only if it still meets the minimum.
		if (spaceLeft >= minConnectionNormalized)
		{
			results.Add(spaceLeft);
		}

		return results;
	}

	// ----------------------------------------------------------------------------------------------------------
	private int FindNumberConnectionColumns()
	{
		float value = RandomNumberExtensions.Value(_randomNumberGenerator);
		
		switch (PartLevel)
		{
			default: break;
		}
		
		// Column counts 3, 4, 5 and 6 have chances of 55%, 30%, 10% and 5%.
		if (value < 0.55f)
			return 3;
		else if (value < 0.85f)
			return 4;
		else if (value < 0.95f)
			return 5;
		else
			return 6;
	}
	
	// ----------------------------------------------------------------------------------------------------------
	protected virtual List<FO_Generator_SurfaceOfRevolution.ExclusionArea> GenerateDetailsForCaps(float length)
	{
		List<FO_Generator_SurfaceOfRevolution.ExclusionArea> results = new List<FO_Generator_SurfaceOfRevolution.ExclusionArea>();
		
		float startOfCap = length * 0.5f * -1;
		float endOfCap = startOfCap * -1;
		
		if (ShouldGenerateCap())
		{
			// Two independent draws decide each cap. Both span the full length and differ only in
			// the flag passed to the area.
			results.Add(new FO_Generator_SurfaceOfRevolution.ExclusionArea(startOfCap, endOfCap, true));
		}
		
		if (ShouldGenerateCap())
		{
			results.Add(new FO_Generator_SurfaceOfRevolution.ExclusionArea(startOfCap, endOfCap, false));
		}
		
		return results;
	}
	
	// ----------------------------------------------------------------------------------------------------------
	protected bool ShouldGenerateCap()
	{
		switch (PartLevel)
		{
			default: break;
		}
		
		// A cap is generated with a 90% chance.
		return RandomNumberExtensions.Value(_randomNumberGenerator) >= 0.1f;
	}
	
	// ----------------------------------------------------------------------------------------------------------
	// Static Vars
	protected static System.Random _randomNumberGenerator = null;
}
