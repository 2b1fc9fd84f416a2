/*
 * Precomputes the ship's achievable force and torque for a fixed set of sample directions when it
 * is built, then answers queries for any direction from the nearest samples. Each sample runs the
 * greedy solver over the ship's engine cores, grouped as pairs plus every core on its own. A query
 * copies the nearest sample when it lies within about 18 degrees and otherwise blends the three
 * nearest with barycentric weights, core usages included. FindMaxSpeed and FindMaxAngularSpeed
 * turn those values into speed limits through the ship's inverse mass or inverse moment of
 * inertia.
 */
using System.Collections.Generic;
using UnityEngine;

public class FO_ShipMovementManager {
    /// <summary>
    /// Builds 26 unit vectors: 6 axes, 12 two-axis diagonals and 8 three-axis diagonals; they serve
    /// both as move directions and as rotation axes.
    /// </summary>
    static FO_ShipMovementManager() {
        List<Vector3> directions = new List<Vector3>();
        // Pure axes
        directions.Add(Vector3.forward);
        directions.Add(Vector3.back);
        directions.Add(Vector3.left);
        directions.Add(Vector3.right);
        directions.Add(Vector3.up);
        directions.Add(Vector3.down);
        // Diagonal directions
        directions.Add((Vector3.forward + Vector3.right).normalized);
        directions.Add((Vector3.forward + Vector3.right + Vector3.up).normalized);
        directions.Add((Vector3.forward + Vector3.right + Vector3.down).normalized);
        directions.Add((Vector3.forward + Vector3.left).normalized);
        directions.Add((Vector3.forward + Vector3.left + Vector3.up).normalized);
        directions.Add((Vector3.forward + Vector3.left + Vector3.down).normalized);
        directions.Add((Vector3.forward + Vector3.up).normalized);
        directions.Add((Vector3.forward + Vector3.down).normalized);
        directions.Add((Vector3.back + Vector3.right).normalized);
        directions.Add((Vector3.back + Vector3.right + Vector3.up).normalized);
        directions.Add((Vector3.back + Vector3.right + Vector3.down).normalized);
        directions.Add((Vector3.back + Vector3.left).normalized);
        directions.Add((Vector3.back + Vector3.left + Vector3.up).normalized);
        directions.Add((Vector3.back + Vector3.left + Vector3.down).normalized);
        directions.Add((Vector3.back + Vector3.up).normalized);
        directions.Add((Vector3.back + Vector3.down).normalized);
        directions.Add((Vector3.right + Vector3.up).normalized);
        directions.Add((Vector3.right + Vector3.down).normalized);
        directions.Add((Vector3.left + Vector3.up).normalized);
        directions.Add((Vector3.left + Vector3.down).normalized);

        EvaluationDirections = directions;
    }
    /// <summary>
    /// Shared by all instances and filled once by the static constructor.
    /// </summary>
    static List<Vector3> EvaluationDirections;
    private FO_Ship _ship;
    private List<FO_EngineCore> _engineCores = new List<FO_EngineCore>();

    private List<FO_ShipMovementEvaluation> _forceEvaluations = new List<FO_ShipMovementEvaluation>();
    private List<FO_ShipMovementEvaluation> _torqueEvaluations = new List<FO_ShipMovementEvaluation>();

    /// <summary>
    /// Runs the solver 52 times, once for force and once for torque in each of the 26 directions;
    /// the same group objects are reused, and every run rescores them first.
    /// </summary>
    public FO_ShipMovementManager(FO_Ship ship, FO_GravityDeviceData deviceData) {
        _ship = ship;
        _engineCores = ship.PartManager.FindEngineCores();
        // Pairs come first, then one group per core, so any core can still be used alone.
        var thrusterGroups = FO_ShipMovementEvaluation.FindGroupings(_engineCores);
        foreach (FO_EngineCore core in _engineCores) {
            thrusterGroups.Add(new FO_ShipMovementEvaluation.ThrusterEvalution(core));
        }

        foreach (Vector3 evalDirection in EvaluationDirections) {
            _forceEvaluations.Add(
                FO_ShipMovementEvaluation.EvaluateForce(ship, deviceData, evalDirection, thrusterGroups, _engineCores));
        }

        foreach (Vector3 evalDirection in EvaluationDirections) {
            _torqueEvaluations.Add(
                FO_ShipMovementEvaluation.EvaluateTorque(ship, deviceData, evalDirection, thrusterGroups, _engineCores));
        }
    }

    public FO_ShipMovementEvaluation FindForceInDirection(Vector3 direction, bool log) {
        return FindForceInDirection(direction, _forceEvaluations, log);
    }

    public FO_ShipMovementEvaluation FindTorqueInDirection(Vector3 direction) {
        // The same nearest-sample lookup over the torque table; the result's Force holds torque.
        return FindForceInDirection(direction, _torqueEvaluations, false);
    }

    /// <summary>
    /// Needs at least three evaluations, or the out values stay null and the Plane constructor
    /// throws.
    /// </summary>
    FO_ShipMovementEvaluation FindForceInDirection(Vector3 direction, List<FO_ShipMovementEvaluation> evaluations, bool log) {
        FO_ShipMovementEvaluation closest, secondClosest, thirdClosest;
        
        FindClosestEvaluations(direction, evaluations, out closest, out secondClosest, out thirdClosest);

        // create a plane made up of the three closest versions
        Plane plane = new Plane(closest.Axis, secondClosest.Axis, thirdClosest.Axis);
        // create a final version of thruster evals with the values we will use
        FO_ShipMovementEvaluation finalResult = new FO_ShipMovementEvaluation();
        // For a unit direction this means within about 18 degrees of the nearest sample, so its
        // values are copied unchanged.
        if(Vector3.Dot(closest.Axis, direction) > 0.95f){
            finalResult.Axis = closest.Axis;
            finalResult.Force = closest.Force;
            finalResult.EnergyUsed = closest.EnergyUsed;
            for(int i = 0; i < _engineCores.Count; i++) {
                // Index i lines up with the sample's usages because both lists follow _engineCores
                // order.
                finalResult.ThrusterUsage.Add(new FO_ThrusterUsage { Core = _engineCores[i], Usage = closest.ThrusterUsage[i].Usage });
            }
        }
        else {
            Ray moveDir = new Ray(Vector3.zero, direction);
            float enterDist = 0f;
            // Casts from the origin along the direction onto the plane; the boolean result is not
            // checked.
            plane.Raycast(moveDir, out enterDist);
            // The weights x, y and z apply to closest, second and third; a hit midway between the
            // first two gives (0.5, 0.5, 0) and averages their values.
            Vector3 planePos = CX_Math.GetBarycentricCoordinates(moveDir.GetPoint(enterDist), closest.Axis,
                secondClosest.Axis, thirdClosest.Axis);
            
            // Axis is the requested direction, not the hit point used for the weights.
            finalResult.Axis = direction;
            finalResult.Force = closest.Force * planePos.x + secondClosest.Force * planePos.y +
                                   thirdClosest.Force * planePos.z;
            finalResult.EnergyUsed = closest.EnergyUsed * planePos.x + secondClosest.EnergyUsed * planePos.y +
                                   thirdClosest.EnergyUsed * planePos.z;
            for (int i = 0; i < _engineCores.Count; i++) {
                finalResult.ThrusterUsage.Add(new FO_ThrusterUsage
                {
                    Core = _engineCores[i],
                    Usage = closest.ThrusterUsage[i].Usage * planePos.x + secondClosest.ThrusterUsage[i].Usage * planePos.y +
                            thirdClosest.ThrusterUsage[i].Usage * planePos.z
                });
            }
        }
        return finalResult;
    }

    /// <summary>
    /// Scales the interpolated force by the current fraction of engine energy. Example: force 200
    /// with energy 50 of 100 gives 100, which is then multiplied by the inverse mass and the
    /// deceleration time.
    /// </summary>
    public float FindMaxSpeed(Vector3 direction) {
        // A zero maximum would make the energy ratio divide by zero.
        if (_ship.MaxEnergy.Engine == 0f) {
            return 0;
        }

        float energyRatio = Mathf.Clamp01(_ship.Energy.Engine / _ship.MaxEnergy.Engine);
        
        FO_ShipMovementEvaluation result = FindForceInDirection(direction, _forceEvaluations, false);

        float totalForce = result.Force * energyRatio;
        return totalForce * _ship.MassInv * FO_GameData.Instance.Ship_MaxDecelerationTime;
    }

    /// <summary>
    /// Unlike FindMaxSpeed, this does not scale by the current engine energy, only by the inverse
    /// moment of inertia and the deceleration time.
    /// </summary>
    public float FindMaxAngularSpeed(Vector3 rotationAxis) {
        if (_ship.MaxEnergy.Engine == 0f) {
            return 0;
        }
        
        FO_ShipMovementEvaluation result = FindForceInDirection(rotationAxis, _torqueEvaluations, false);

        float totalForce = result.Force;
        return totalForce * _ship.MomentOfIntertiaInv * FO_GameData.Instance.Ship_MaxAngularDecelerationTime;
    }

    /// <summary>
    /// Single pass that keeps the three samples with the largest dot product, which for unit
    /// vectors means the smallest angle. A new best moves the old first and second down one place,
    /// and the strict comparisons let the earlier entry win a tie.
    /// </summary>
    void FindClosestEvaluations(Vector3 direction, List<FO_ShipMovementEvaluation> evaluations, out FO_ShipMovementEvaluation closest, out FO_ShipMovementEvaluation secondClosest, out FO_ShipMovementEvaluation thirdClosest) {
        thirdClosest = secondClosest = closest = null;

        float closestDot = float.MinValue;
        float secondClosestDot = float.MinValue;
        float thirdClosestDot = float.MinValue;
        float currentDit = 0f;
        for (int i = 0; i < evaluations.Count; i++) {
            currentDit = Vector3.Dot(evaluations[i].Axis, direction);
            if (currentDit > closestDot) {
                thirdClosestDot = secondClosestDot;
                thirdClosest = secondClosest;
                secondClosestDot = closestDot;
                secondClosest = closest;
                closestDot = currentDit;
                closest = evaluations[i];
            }
            else if (currentDit > secondClosestDot) {
                thirdClosestDot = secondClosestDot;
                thirdClosest = secondClosest;
                secondClosestDot = currentDit;
                secondClosest = evaluations[i];
            }
            else if (currentDit > thirdClosestDot) {
                thirdClosestDot = currentDit;
                thirdClosest = evaluations[i];
            }
        }
    }
}
