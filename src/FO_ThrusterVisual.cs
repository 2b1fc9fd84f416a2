/*
 * Builds and shows the thruster mesh of an engine part. Generate makes the mesh from a loop of
 * points and the engine cores, maps UVs along the part's length, sets travel materials and fits
 * the box collider to the mesh bounds. SetPartConfiguration swaps submesh materials for each mode
 * and flips triangle winding for the mouse-over and transparent modes. FindSelectionData reports
 * raycast hits to the builder's selection.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Thruster of the engine pac visual.
/// </summary>
public class FO_ThrusterVisual : FO_ShipComponentVisual
{
    // Structure
    
    #region Fields ------------------------------------------------------------
    #region SerializeField
    [SerializeField] BoxCollider _collider;
    /// <summary>
    /// True while the triangle winding is reversed, which keeps ReverseMesh from running twice in a
    /// row for the same state.
    /// </summary>
    bool _inverted = false;
    #endregion
    #region Private Fields
    FO_PartConfiguration _currentPartConfiguration = FO_PartConfiguration.Travel;
    #endregion
    #endregion

    // Construction

    #region Methods -----------------------------------------------------------
    #region Methods
    public void Generate(List<Vector3> loop, Vector3 normal,
        float sectionSize, List<FO_EngineCore> engineComponents, 
        List<FO_Shape> uvShapes, FO_PG_ShipPart shipPart)
    {
        CX_MeshInfo mesh = FO_PG_ThrusterGeneration.GenerateArea_Thruster(loop, normal, sectionSize, engineComponents);
        // UVs span the part's length, starting from minus half its length on z.
        FO_Details_PartGeneration.ApplyShapeUVs(mesh, uvShapes, new Vector3(0, 0, -(shipPart.Length * 0.5f)), Vector3.forward * shipPart.Length, 0, 1, transform, shipPart.transform);
        AssignMesh(mesh.Generate());
        Renderer.sharedMaterials = FO_GameData.GetSubmeshMaterialsSetup(FO_PG_PartType.Engine, FO_PartConfiguration.Travel);
        // The collider is fitted after the mesh is assigned, because it reads the bounds of the
        // new shared mesh.
        _collider.size = Filter.sharedMesh.bounds.size;
        _collider.center = Filter.sharedMesh.bounds.center;
    }
    #endregion
    #region FO_ShipComponentVisual Implementation
    public override FO_PartConfiguration GetPartConfiguration()
    {
        return _currentPartConfiguration;
    }

    public override void SetPartConfiguration(FO_PartConfiguration configuration)
    {
        Renderer.enabled = true;
        _currentPartConfiguration = configuration;
        if (configuration == FO_PartConfiguration.Build_Invisible)
        {
            Renderer.enabled = false;
            // Returns before the material and winding changes, so the mesh keeps its current
            // winding while hidden.
            return;
        }
        
        Renderer.sharedMaterials = FO_GameData.GetSubmeshMaterialsSetup(FO_PG_PartType.Engine, configuration);
        switch (configuration)
        {
            case FO_PartConfiguration.Build_MouseOverHighlight:
            case FO_PartConfiguration.Build_Transparent:
                // Should invert for MR only
                if (!_inverted)
                {
                    _inverted = true;
                    ReverseMesh();
                }
                break;
            default:
                // Any other mode restores the original winding if it was reversed.
                if(_inverted)
                {
                    _inverted = false;
                    ReverseMesh();
                }
                break;
        }
    }

    public override void FindSelectionData(FO_Selection data, Ray ray, float maxDistance = 1000)
    {
        RaycastHit hit;
        if(_collider.Raycast(ray, out hit, maxDistance))
        {
            // Updates the shared selection only when this hit is nearer than the best so far.
            if(hit.distance < data.ShipComponentVisual_SD.Distance)
            {
                data.ShipComponentVisual_SD.Update(hit);
                data.ShipComponentVisual = this;
            }
        }
    }
    #endregion
    #region Private Methods
    private void ReverseMesh()
    {
        for (int i = 0; i < Filter.mesh.subMeshCount; i++)
        {
            var tris = new List<int>();
            tris.AddRange(Filter.mesh.GetTriangles(i));
            // Reversing a submesh's index list reverses the vertex order of every triangle. That
            // flips each triangle's winding and so which side faces front.
            tris.Reverse();
            Filter.mesh.SetTriangles(tris.ToArray(), i);
        }
    }
    #endregion
    #endregion
}
