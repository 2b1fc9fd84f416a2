/*
 * Collision-avoidance move expert, plus a small weighted-vote helper. GetInstistance sweeps a
 * ship-sized sphere from the ship toward the objective and reports a weight of 10 when something
 * on the collision mask lies within a speed-based look-ahead distance. PerformAction sweeps along
 * the current velocity instead. If that path is blocked, it picks one of four sideways escape
 * directions with FO_DecisionSystem and blends it with the direction to the objective. Both
 * methods switch off the ship rigidbody's collision detection before casting and switch it back on
 * before returning, so any new early return after that point must restore it.
 */
using System.Collections.Generic;
using UnityEngine;

public class FO_AI_Expert_AvoidObject : FO_AI_Expert_Move
{
    /// <summary>
    /// Hit buffer shared by the casts in GetInstistance; no value is carried from one call to the
    /// next.
    /// </summary>
    private RaycastHit _toTargetHitInfo;

    [SerializeField]
    private LayerMask _collisionMask;
    [SerializeField]
    private LayerMask _playerMask;

    [SerializeField]
    private float _minDetectionDistance = 50f;
 
    /// <summary>
    /// Time-to-impact thresholds in seconds for urgency in PerformAction: at or below panic urgency
    /// is 1, at or above concern it is 0, and linear in between; concern must be greater than
    /// panic.
    /// </summary>
    [SerializeField]
    private float _timeToImpact_Concern = 1.5f;
    [SerializeField]
    private float _timeToImpact_Panic = 0.5f; //Max

    protected override float GetInstistance(FO_AI_BlackboardData data)
    {
        // An objective radius of zero means the ship should stop, so avoidance reports nothing.
        if (data.Objective_Radius == 0)
        {
            return 0;//If Target stop
        }
        //Check if velocity adds to stopping distance - might as well put as a weight
        float weight = 0;
        data.Ship.ShipRigidBody.detectCollisions = false;
        Vector3 toTarget = data.Objective_Location - transform.position;
        float distance = toTarget.magnitude;
        toTarget.Normalize();

        Ray ray = new Ray(transform.position, toTarget);
        // Stays true unless the first thing on the player mask between the ship and the objective
        // has no FO_Ship among its parents.
        bool isPlayerTarget = true;

        //TEMP HACK
        if(Physics.Raycast(ray, out _toTargetHitInfo, distance, _playerMask))
        {
            isPlayerTarget = _toTargetHitInfo.collider.GetComponentInParent<FO_Ship>() != null;
        }


        // Sweep only while outside the objective radius, or when a non-ship on the player mask
        // sits in the way.
        if (distance > data.Objective_Radius || !isPlayerTarget)
        {
            // Look-ahead scales with speed but never drops below the minimum: at speed 20 with a
            // deceleration time of 1.5 it is 20*2*1.5 = 60, while at speed 10 it would be 30, so
            // 50 is used.
            float castDistance = Mathf.Max(_minDetectionDistance, data.Ship.ShipRigidBody.velocity.magnitude * 2f * FO_GameData.Instance.Ship_MaxDecelerationTime);
            if(!isPlayerTarget)
            {
                // When something blocks the line to the objective, reach at least as far as the
                // objective radius.
                castDistance = Mathf.Max(castDistance, data.Objective_Radius);
            }

            // The half-diagonal of the ship's bounds, so the swept sphere encloses the whole
            // bounding box.
            float radius = data.Ship.Bounds.extents.magnitude;

            if (Physics.SphereCast(ray, radius, out _toTargetHitInfo, castDistance, _collisionMask))
            {
                weight = 10;
            }

        }
        data.Ship.ShipRigidBody.detectCollisions = true;
        return weight; //Temp
    }

    public override void PerformAction(FO_AI_BlackboardData data)
    {
        data.Ship.ShipRigidBody.detectCollisions = false;
        // A stationary ship normalizes to zero, so it falls back to the direction the ship will
        // face after rotating.
        Vector3 targetDirection = data.Ship.ShipRigidBody.velocity.normalized;
        if(targetDirection.sqrMagnitude == 0)
        {
            targetDirection = data.Ship.DirectionAfterRotation;
        }

        Ray ray = new Ray(transform.position, targetDirection);
        float radius = data.Ship.Bounds.extents.magnitude;
        float distance = Mathf.Max( _minDetectionDistance, data.Ship.ShipRigidBody.velocity.magnitude * 2f * FO_GameData.Instance.Ship_MaxDecelerationTime);

        // https://forum.unity.com/threads/formula-to-calculate-the-distance-travelled-when-decelerating.12238/ //F = (-V * D) /(D + V)
        RaycastHit hitInfo;
        // Uses the same speed-based look-ahead as GetInstistance, but along the travel direction
        // rather than toward the objective.
        if (!Physics.SphereCast(ray, radius, out hitInfo, distance, _collisionMask))
        {
            //Maintain velocity since there is no immediate risk
            data.DesiredLookDirection = targetDirection;
            data.DesiredDirection = targetDirection;
        }
        else
        {
            Vector3 toTarget = (data.Objective_Location - transform.position).normalized;
            Vector3 velocity = data.Ship.ShipRigidBody.velocity;
            
            // Builds two axes perpendicular to the direction to the target. The cross product uses
            // the ship's right axis when the target lies mostly above or below, so the product does
            // not collapse.
            Vector3 optionA = Mathf.Abs(Vector3.Dot(toTarget, data.Ship.transform.up)) < 0.5f ? Vector3.Cross(toTarget, data.Ship.transform.up) : Vector3.Cross(toTarget, data.Ship.transform.right);
            // optionB is perpendicular to both toTarget and optionA, so plus and minus optionA and
            // optionB give four sideways directions around the line to the target.
            Vector3 optionB = Vector3.Cross(toTarget, optionA);

            // Each escape direction scores its dot product with the travel direction, so the one
            // closest to the current motion wins; opposite pairs score opposite signs.
            FO_DecisionSystem<Vector3> decisionTree = new FO_DecisionSystem<Vector3>();
            decisionTree.AddFact(optionA, Vector3.Dot(targetDirection, optionA));
            decisionTree.AddFact(-optionA, Vector3.Dot(targetDirection, -optionA));
            decisionTree.AddFact(optionB, Vector3.Dot(targetDirection, optionB));
            decisionTree.AddFact(-optionB, Vector3.Dot(targetDirection, -optionB));

            float urgency = 0;
            float maxDecelerationTime = FO_GameData.Instance.Ship_MaxDecelerationTime;
            float maxSpeed = data.Ship.FindMaxSpeedInCurrentDirection();


            // Example with panic 0.5 and concern 1.5: a hit 10 units ahead at speed 10 gives 1
            // second, so (1-0.5)/1 = 0.5 and urgency 0.5; at 2 seconds the clamp gives 1 and
            // urgency 0.
            if(maxSpeed > 0)
            {
                float currentSpeed = velocity.magnitude;
                float timeToImpact = hitInfo.distance / velocity.magnitude;
                urgency = 1f - Mathf.Clamp01((timeToImpact - _timeToImpact_Panic) / (_timeToImpact_Concern - _timeToImpact_Panic));
            }
            Vector3 decision = decisionTree.GetDecision();
            // The escape direction and the direction to the objective are added, so the ship
            // slides around the obstacle while still closing in.
            data.DesiredDirection = (decision + toTarget).normalized;               
            // While impact is closer than the concern time, the nose is held where it is;
            // otherwise the ship turns to face its new course.
            data.DesiredLookDirection = (urgency > 0) ? data.Ship.transform.forward : data.DesiredDirection;          
        }
        data.Ship.ShipRigidBody.detectCollisions = true;
    }
}




/// <summary>
/// Weighted vote: facts add weight to outcomes, and GetDecision returns the outcome with the
/// highest total.
/// </summary>
public class FO_DecisionSystem<T>
{
    private Dictionary<T, float> _decisionObjects = new Dictionary<T, float>();

    public void AddFact(T outcome, float weighting)
    {
        // Adding the same outcome again adds its weight to the existing total.
        if(!_decisionObjects.ContainsKey(outcome))
        {
            _decisionObjects.Add(outcome, weighting);
        }
        else
        {
            _decisionObjects[outcome] += weighting;
        }
    }

    public T GetDecision()
    {
        // With no facts this returns default(T), which is Vector3.zero for vectors. Starting at
        // float.MinValue lets negative totals win. On a tie, the strict comparison keeps whichever
        // outcome was enumerated first.
        T result = default(T);
        float weighting = float.MinValue;

        foreach(KeyValuePair<T, float> kvp in _decisionObjects)
        {
            if(kvp.Value > weighting)
            {
                result = kvp.Key;
                weighting = kvp.Value;
            }
        }
        return result;
    }
}
