using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What the AI experts of one ship read and write during a frame. Directions are in world space.
/// The objective and the target stay from frame to frame; the blackboard resets the rest.
/// </summary>
public class FO_AI_BlackboardData
{
    #region Fields ------------------------------------------------------------
    public FO_Ship Ship;
    public FO_Ship Target;

    public Dictionary<FO_AI_ActionType, FO_AI_Action> SuggestedActions = new Dictionary<FO_AI_ActionType, FO_AI_Action>();

    public Vector3 Objective_Location = Vector3.zero;
    /// <summary> Zero means there is no objective. </summary>
    public float Objective_Radius;

    public Vector3 DesiredDirection = Vector3.zero;
    public Vector3 DesiredLookDirection = Vector3.forward;

    public bool Fire;
    public Vector3 FireLocation = Vector3.zero;
    #endregion

    #region Properties
    /// <summary>
    /// Any positive objective radius means an objective is set, as the move experts read it.
    /// </summary>
    public bool HasObjective
    {
        get { return Objective_Radius > 0; }
    }
    #endregion
}
