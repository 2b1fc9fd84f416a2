/*
 * Adds an intersect-object accessor to selectable builder components.
 */
using UnityEngine;
public abstract class FO_BuilderIntersectable : FO_BuilderSelectable
{
    public abstract CX_IntersectObject IntersectObject { get; }
}
