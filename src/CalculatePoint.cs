using UnityEngine;

/// <summary>
/// A point of a blend between two curves: start and end are matching points of the two curves,
/// alpha runs 0 (start) to 1 (end) along the blend, and leadingEdgeAlpha tells how far round the
/// curve the point lies from its leading edge (0 to 2 over the whole loop).
/// </summary>
public delegate Vector3 CalculatePoint(Vector3 start, Vector3 end, float alpha, float leadingEdgeAlpha);
