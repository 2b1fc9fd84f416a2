/*
 * Builder-mode event payloads, each a CX_Event subclass that only carries public fields filled by
 * its constructor: a selection with a grid center, a chosen target location with a flag for acting
 * over time, and a camera active flag.
 */
using UnityEngine;
public class FO_Event_Builder_Select : CX_Event
{
    public Vector3 GridCenter;
    public FO_Selection SelectionData;

    public FO_Event_Builder_Select(FO_Selection selectionData, Vector3 gridCenter)
    {
        GridCenter = gridCenter;
        SelectionData = selectionData;
    }
}
public class FO_Event_Builder_TargetSelected : CX_Event
{
    /// <summary>
    /// Defaults to true both here and through the constructor's optional overTime parameter.
    /// </summary>
    public bool PerformActionOverTime = true;
    public Vector3 TargetLocation = Vector3.zero;

    public FO_Event_Builder_TargetSelected(Vector3 location, bool overTime = true)
    {
        TargetLocation = location;
        PerformActionOverTime = overTime;
    }
}

public class FO_Event_Builder_UpdateCameraState : CX_Event
{
    public bool IsActive = true;

    public FO_Event_Builder_UpdateCameraState(bool isActive)
    {
        IsActive = isActive;
    }
}
