/*
 * Move expert with a fixed low insistence of 0.1 that keeps the ship moving along its nose while
 * turning toward the objective location.
 */
using UnityEngine;

public class FO_AI_Expert_Aim : FO_AI_Expert_Move
{
    protected override float GetInstistance(FO_AI_BlackboardData data)
    {      
        return 0.1f;
    }

    public override void PerformAction(FO_AI_BlackboardData data)
    {
        Vector3 towards = (data.Objective_Location - transform.position).normalized;      

        data.DesiredDirection = data.Ship.transform.forward;
        // A turn is requested only once the objective is at least 5 degrees off the ship's forward
        // axis.
        data.DesiredLookDirection = GetDirection(towards, data.Ship.transform.forward, 5);
    }
}
