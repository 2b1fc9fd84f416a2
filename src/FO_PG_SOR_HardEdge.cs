/*
 * A ship part that builds and initializes hard-edge generation details from its seed, part level
 * and serialized face count.
 */
using CrossoverExtensions;
using UnityEngine;

public class FO_PG_SOR_HardEdge : FO_PG_ShipPart
{
    [SerializeField] private int _numFaces = 8;
    protected FO_Details_PartGeneration GenerateDetails()
    {
        FO_Details_SurfaceOfRevolution_HardEdge details = new FO_Details_SurfaceOfRevolution_HardEdge(Seed, PartLevel, _numFaces);
        
        details.Initialize();
        return details;
    }

}
