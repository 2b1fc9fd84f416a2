/*
 * Changes the surface-of-revolution part to a faceted version with NumFaces flat sides. Every mesh
 * is built with the hard-edge generator. Connection strips are snapped to face angles and mirrored
 * in pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FO_Details_SurfaceOfRevolution_HardEdge : FO_Details_SurfaceOfRevolution 
{
	public int NumFaces = 8;

	// ----------------------------------------------------------------------------------------------------------
	public FO_Details_SurfaceOfRevolution_HardEdge (int seed, int partLevel, int numFaces) : base (seed, partLevel)
	{
		// During the base constructor's Initialize call, NumFaces still held its initializer value
		// of 8. Initialize therefore runs again here so the connections match the given face
		// count.
		NumFaces = numFaces;
		
		Initialize();
	}

	///	<summary>
	///	Intersection Object
	///	</summary>
	// --------------------------------------------------------------------------------------
	// Intersection Object
	public override CX_IntersectObject GenerateIntersectObject()
	{
		ResetCalculated();
		
		// The bounds mesh is built without exclusion areas.
		CX_MeshInfo mesh = FO_Generator_SurfaceOfRevolution.GenerateHardEdge(Length, Radius, VertScalar, Length / 3, CrossSection, new List<FO_Generator_SurfaceOfRevolution.ExclusionArea>(), NumFaces);
		
		Vector3 postMin, postMax;
		CX_Utility.MinMax(mesh.Verts, out postMin, out postMax);
		
		Vector3 center = (postMin + postMax) * 0.5f;
		
		return new CX_Box(center, postMax - postMin);
	}

	///	<summary>
	///	Visual Mesh
	///	</summary>
	// --------------------------------------------------------------------------------------
	// Visual Mesh
	public override CX_MeshInfo GenerateVisualMeshInfo(float sectionSize, out List<FO_Details_Connection> connectionDetails)
	{
		connectionDetails = new List<FO_Details_Connection> ();
		
		ResetCalculated();
		
		CX_MeshInfo mesh = FO_Generator_SurfaceOfRevolution.GenerateHardEdge(Length, Radius, VertScalar, sectionSize, CrossSection, ExclusionAreas, NumFaces);
		
		// create connections details
		foreach (FO_Generator_SurfaceOfRevolution.ExclusionArea area in ExclusionAreas)
		{
			// Four submeshes are needed because GenerateArea_Connection is passed indices 2 and 3.
			while (mesh.GetMeshCount() < 4)
				mesh.AddSubmesh();
			
			FO_Details_Connection details = FO_PG_GenericGeneration.GenerateArea_Connection(area, mesh, 2, 3);
			
			if (details != null)
				connectionDetails.Add(details);
		}
		
		int targetMeshIndex = 0;
		FO_Details_PartGeneration.ApplyShapeUVs(mesh, UV_Shapes, new Vector3(0, 0, -Length*0.5f), Vector3.forward*Length, 0, targetMeshIndex);
		
		if (mesh.GetMeshCount() > 3)
		{
			FO_Details_PartGeneration.ApplyShapeUVs(mesh, UV_Shapes, new Vector3(0, 0, -Length * 0.5f), Vector3.forward * Length, targetMeshIndex, 3);
		}
		
		return mesh;
	}
	
	// --------------------------------------------------------------------------------------
	// Selection Mesh
	public override CX_MeshInfo GenerateSelectionMeshInfo()
	{
		// The faceted selection mesh has no exclusions, and its UVs are padded to one per vertex
		// below.
		CX_MeshInfo mesh = FO_Generator_SurfaceOfRevolution.GenerateHardEdge(Length, Radius, VertScalar, Length/17, CrossSection, new List<FO_Generator_SurfaceOfRevolution.ExclusionArea>(), NumFaces);

		int count = mesh.UVs.Count;
		for (int i = count, iEnd = mesh.Verts.Count; i < iEnd; i++)
		{
			mesh.AddUV(Vector2.zero);
		}
		
		return mesh;
	}
	
	// --------------------------------------------------------------------------------------
	public override CX_MeshInfo GenerateShieldMeshInfo(float sectionSize)
	{
		return FO_Generator_SurfaceOfRevolution.GenerateHardEdge(Length+1, Radius+0.5f, VertScalar, sectionSize, CrossSection, new List<FO_Generator_SurfaceOfRevolution.ExclusionArea>(), NumFaces, true);
	}
	
	/// <summary>
	/// Collision shapes
	/// </summary>
	public override List<FO_Shape> GenerateCollisionShapes()
	{
		List<FO_Shape> results = new List<FO_Shape>();
		results.Add(new FO_Capsule(Vector3.back*Length*0.5f, Vector3.forward*Length*0.5f, Radius));
		return results;
	}

	/// <summary>
	/// Connections on the main part
	/// </summary>
	protected override List<FO_Generator_SurfaceOfRevolution.ExclusionArea> GenerateNormalConnections()
	{
		List<FO_Generator_SurfaceOfRevolution.ExclusionArea> results = new List<FO_Generator_SurfaceOfRevolution.ExclusionArea>();
		
		int numColumns = FindNumberConnectionColumns();

		float angleIncrement = 360f/NumFaces;
		// Strips cover 80% of one face before the random 0.75 to 1 scaling, so neighbouring strips
		// stay apart.
		float columnAngleRange = angleIncrement * 0.8f;
		
		float length = Length * 0.9f;
		float start_Z = -(length * 0.5f);
		float end_Z = length * 0.5f;
		float split = end_Z * 0.6f + start_Z * 0.4f;
		float distBetweenColumns = 2;
		
		for (int iColumn = 0; iColumn < numColumns; iColumn++)
		{
			float baseAngle;
			baseAngle = FindClosestFaceAngle((float)iColumn / numColumns * 360f);

			// Columns stop after 180 degrees because the later angles are filled in by mirroring.
			if (baseAngle > 180)
				break;

			float endStart = RandomNumberExtensions.Range(_randomNumberGenerator, start_Z, split);
			if (endStart + distBetweenColumns > end_Z)
				continue;

			float endEnd = RandomNumberExtensions.Range(_randomNumberGenerator, endStart + distBetweenColumns, end_Z);
			
			results.Add(new FO_Generator_SurfaceOfRevolution.ExclusionArea(baseAngle, columnAngleRange * RandomNumberExtensions.Range(_randomNumberGenerator, 0.75f, 1f), endStart, endEnd));
			// Angles 0 and 180 map onto themselves. Any other angle adds a copy at 360 minus the
			// angle and reduces numColumns, so the pair counts as two columns. For example, with 8
			// faces and 4 columns the angles are 0, then 90 mirrored to 270, then a guess of 240
			// snaps to 225 and stops the loop.
			if (baseAngle != 180 && baseAngle != 0)
			{
				numColumns--;
				float newBaseAngle = 360 - baseAngle;
				FO_Generator_SurfaceOfRevolution.ExclusionArea prevExclusionArea = results[results.Count - 1];
				results.Add(new FO_Generator_SurfaceOfRevolution.ExclusionArea(newBaseAngle, prevExclusionArea.Angle_Range, prevExclusionArea.Start_Z, prevExclusionArea.End_Z));
			}
		}
		
		return results;
	}

	private float FindClosestFaceAngle(float guessAngle)
	{
		float angleIncrement = 360f/NumFaces;

		float bestAngle = 0;
		float diff = float.MaxValue;
		
		// Linear scan over face angles, keeping the first closest one on a tie. The distance does
		// not wrap, so with 8 faces a guess of 350 gives 315 rather than 0.
		for (float angle = 0; angle < 360; angle += angleIncrement)
		{
			float newDiff = Mathf.Abs(guessAngle - angle);
			if (newDiff < diff)
			{
				diff = newDiff;
				bestAngle = angle;
			}
		}

		return bestAngle;
	}
	
	private int FindNumberConnectionColumns()
	{
		float value = RandomNumberExtensions.Value(_randomNumberGenerator);
		
		int results = 0;
		
		switch (PartLevel)
		{
			default: break;
		}
		
		// Column counts 1 to 6 have chances of 5%, 25%, 25%, 30%, 10% and 5%.
		if (value < 0.05f)
			results = 1;
		else if (value < 0.3f)
			results = 2;
		else if (value < 0.55f)
			results = 3;
		else if (value < 0.85f)
			results = 4;
		else if (value < 0.95f)
			results = 5;
		else
			results = 6;

		// Clamped so there are no more columns than faces.
		return Mathf.Min(results, NumFaces);
	}
}
