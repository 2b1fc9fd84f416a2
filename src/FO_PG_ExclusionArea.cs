/*
 * Contract for finding an outer vertex loop in a mesh and deriving an inner loop from it.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class FO_PG_ExclusionArea
{
    public abstract List<Vector3> FindLoopVerts(List<Vector3> meshVerts);
    public abstract List<Vector3> GenerateIndentedLoop(List<Vector3> meshVerts, List<Vector3> loopVerts);
}
