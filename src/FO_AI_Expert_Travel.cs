/*
 * Move expert active whenever an objective radius is set. It thrusts along the ship's nose while
 * turning toward the objective, and stops thrusting once its stopping-distance estimate would
 * carry it inside the radius.
 */
using UnityEngine;
//https://forum.unity.com/threads/formula-to-calculate-the-distance-travelled-when-decelerating.12238/
//Uses FO_Ship to get data, rather than its own variables

public class FO_AI_Expert_Travel : FO_AI_Expert_Move
{
    protected override float GetInstistance(FO_AI_BlackboardData data)
    {
        if(data.Objective_Radius > 0)
        {
            return 1;
        }
        return 0;
    }


    public override void PerformAction(FO_AI_BlackboardData data)
    {
        Vector3 vectorToObjective = data.Objective_Location - transform.position;
        float objectiveDistance = vectorToObjective.magnitude;
        vectorToObjective.Normalize();
        
        data.DesiredDirection = data.Ship.transform.forward;
        // While cruising, a wide 25-degree buffer avoids constant small turns; when stopping, it
        // tightens to 5.
        data.DesiredLookDirection = GetDirection(vectorToObjective, data.Ship.transform.forward, 25);

        float maxDecelerationTime = FO_GameData.Instance.Ship_MaxDecelerationTime;
        float maxSpeed = data.Ship.FindMaxSpeedInCurrentDirection();
        Vector3 currentVelocity = data.Ship.ShipRigidBody.velocity;

        float currentSpeed = currentVelocity.magnitude;

        // Stopping time scales with the fraction of max speed, and distance uses average speed.
        // Example: speed 30 of 60 with a deceleration time of 2 gives 1 second and 30*0.5*1 = 15
        // units. At 100 units out with radius 90, 100-15 = 85 is below 90, so thrust stops.
        float timeToStop = Mathf.Clamp01(currentSpeed / maxSpeed) * maxDecelerationTime;
        float distanceToStop = currentSpeed * 0.5f * timeToStop;

        if (objectiveDistance - distanceToStop < data.Objective_Radius)
        {
            data.DesiredDirection = Vector3.zero;
            data.DesiredLookDirection = GetDirection(vectorToObjective, data.Ship.transform.forward, 5);
        }
    }
}
