/*
 * Greedy thruster solver that estimates how much force or torque a ship can produce toward a
 * wanted direction within its engine energy. ThrusterEvalution groups one or more engine cores
 * and, in Evaluate, scores the group as useful output per energy, where energy includes the
 * gravity device's cost of cancelling its off-target force and torque. FindSolution rescores every
 * group for the request, sorts them best first and adds them into a ThrusterSolution, scaling a
 * group down when it would exceed the budget. EvaluateForce and EvaluateTorque wrap that search
 * and turn the chosen groups into a usage value for each core.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FO_ShipMovementEvaluation {

    public FO_ShipMovementEvaluation() {
    }

    /// <summary>
    /// Running total of a solution; EvaluationData maps each accepted group to the fraction
    /// (coefficient) of it that is used, and DesiredForce and DesiredTorque cap the gains.
    /// </summary>
    class ThrusterSolution {
        public ThrusterSolution() { }
        public float DesiredForce;
        public float DesiredTorque;
        public float ForceGained;
        public float TorqueGained;
        public float EnergyUsed;
        public float EnergyRequiredToCompinsate;
        public float Evaluation;
        /// <summary>
        /// ThrusterEvalution does not override Equals, so keys compare by reference, and adding the
        /// same group object twice throws.
        /// </summary>
        public Dictionary<ThrusterEvalution, float> EvaluationData = new Dictionary<ThrusterEvalution, float>();
        public Vector3 DesiredDirection = Vector3.zero;
        public Vector3 DesiredAxisOfRotation = Vector3.zero;

        /// <summary>
        /// float.MaxValue leaves the budget unlimited until a caller sets it.
        /// </summary>
        public float EnergyAvailable = float.MaxValue;

        public Vector3 NonAxialTorqueIntrodced = Vector3.zero;
        public Vector3 NonDirectionalForceIntroduced = Vector3.zero;

        public Vector3 GravDeviceTorque = Vector3.zero;
        public Vector3 GravDeviceForce = Vector3.zero;

        public float TotalEnergyUsed {
            get { return EnergyRequiredToCompinsate + EnergyUsed; }
        }

        /// <summary>
        /// The dictionary is rebuilt so the copy can be extended without touching the source, but
        /// its ThrusterEvalution keys are the same objects.
        /// </summary>
        public void Copy(ThrusterSolution other) {
            EvaluationData = new Dictionary<ThrusterEvalution, float>(other.EvaluationData);
            DesiredDirection = other.DesiredDirection;
            DesiredAxisOfRotation = other.DesiredAxisOfRotation;
            DesiredForce = other.DesiredForce;
            DesiredTorque = other.DesiredTorque;
            ForceGained = other.ForceGained;
            TorqueGained = other.TorqueGained;
            EnergyAvailable = other.EnergyAvailable;
            EnergyUsed = other.EnergyUsed;
            EnergyRequiredToCompinsate = other.EnergyRequiredToCompinsate;
            Evaluation = other.Evaluation;
            NonAxialTorqueIntrodced = other.NonAxialTorqueIntrodced;
            NonDirectionalForceIntroduced = other.NonDirectionalForceIntroduced;
            GravDeviceTorque = other.GravDeviceTorque;
            GravDeviceForce = other.GravDeviceForce;
        }

        /// <summary>
        /// Returns the solution to the state of a new instance, including an unlimited
        /// EnergyAvailable.
        /// </summary>
        public void Reset() {
            EvaluationData.Clear();
            DesiredDirection = Vector3.zero;
            DesiredAxisOfRotation = Vector3.zero;
            DesiredForce = 0f;
            DesiredTorque = 0f;
            ForceGained = 0f;
            TorqueGained = 0f;
            EnergyAvailable = float.MaxValue;
            EnergyUsed = 0f;
            EnergyRequiredToCompinsate = 0f;
            Evaluation = 0f;
            NonAxialTorqueIntrodced = Vector3.zero;
            NonDirectionalForceIntroduced = Vector3.zero;
            GravDeviceTorque = Vector3.zero;
            GravDeviceForce = Vector3.zero;
        }

        /// <summary>
        /// Adds a group, scaled by a coefficient that keeps the total within EnergyAvailable.
        /// Example: budget 100, current total 80, projected total 120 gives remaining 20 and
        /// overage 20, so coefficient 20 / 40 = 0.5, and half the group's force, torque, side
        /// effects and energy are added.
        /// </summary>
        public void AddThruster(ThrusterEvalution evaluation, FO_GravityDeviceData deviceData) {
            // Calculate overall change to theoretical grav device force
            Vector3 projectedNonAxialTorque = NonAxialTorqueIntrodced + evaluation.NonAxialTorqueIntrodced;
            Vector3 projectedNonDirectionalForce = NonDirectionalForceIntroduced + evaluation.NonDirectionalForceIntroduced;

            float projectedEnergyUsed = EnergyUsed + evaluation.EnergyUsed;
            float projectedGravDeviceEnergy = deviceData.CalculateEnergyToCompinsate(projectedNonAxialTorque, projectedNonDirectionalForce);

            float projectedEnergyEvaluation = projectedEnergyUsed + projectedGravDeviceEnergy;

            // Find the coefficient we need to use to modify this threster, and all its effects
            float coefficient = 1f;
            if (projectedEnergyEvaluation > EnergyAvailable) {
                float remainingUsable = EnergyAvailable - TotalEnergyUsed;
                float overageAmount = projectedEnergyEvaluation - EnergyAvailable;
                coefficient = remainingUsable / (remainingUsable + overageAmount);
            }

            ForceGained += evaluation.ForceGained * coefficient;
            TorqueGained += evaluation.TorqueGained * coefficient;
            // EvaluateTorque sets DesiredForce to 0, so force gains are clamped away and only
            // torque counts; EvaluateForce does the reverse with DesiredTorque.
            if (ForceGained > DesiredForce) {
                ForceGained = DesiredForce;
            }
            if (TorqueGained > DesiredTorque) {
                TorqueGained = DesiredTorque;
            }

            // Throws if this group object was already added.
            EvaluationData.Add(evaluation, coefficient);

            NonAxialTorqueIntrodced += evaluation.NonAxialTorqueIntrodced * coefficient;
            NonDirectionalForceIntroduced += evaluation.NonDirectionalForceIntroduced * coefficient;
            EnergyUsed += evaluation.EnergyUsed * coefficient;
            // Compensation is recomputed from the summed side-effect vectors rather than added per
            // group, so opposing side effects from different groups cancel and cost nothing.
            EnergyRequiredToCompinsate = deviceData.CalculateEnergyToCompinsate(NonAxialTorqueIntrodced, NonDirectionalForceIntroduced);

            // Useful output per unit of total energy, compensation included.
            Evaluation = (ForceGained + TorqueGained) /
                            (EnergyUsed + EnergyRequiredToCompinsate);
        }

        /// <summary>
        /// Returns the groups that were scaled down, that is those with a coefficient below 1.
        /// </summary>
        public List<ThrusterEvalution> FindPartiallyUsedThrusters() {
            List<ThrusterEvalution> partialThrusters = new List<ThrusterEvalution>();
            foreach (KeyValuePair<ThrusterEvalution, float> evalData in EvaluationData) {
                if (evalData.Value < 1f) {
                    partialThrusters.Add(evalData.Key);
                }
            }
            return partialThrusters;
        }
    }


    /// <summary>
    /// A set of engine cores treated as one unit, with summed force, torque and energy and the
    /// score from its last Evaluate call.
    /// </summary>
    public class ThrusterEvalution {
        public ThrusterEvalution(FO_EngineCore thruster) {
            AddThruster(thruster);
        }

        /// <summary>
        /// The core list is new, but it holds the same FO_EngineCore objects.
        /// </summary>
        public ThrusterEvalution(ThrusterEvalution other) {
            Thrusters = new List<FO_EngineCore>(other.Thrusters);
            ForceGained = other.ForceGained;
            TorqueGained = other.TorqueGained;
            EnergyUsed = other.EnergyUsed;
            EnergyRequiredToCompinsate = other.EnergyRequiredToCompinsate;
            Evaluation = other.Evaluation;
            NonAxialTorqueIntrodced = other.NonAxialTorqueIntrodced;
            NonDirectionalForceIntroduced = other.NonDirectionalForceIntroduced;
            EnergyRequried = other.EnergyRequried;
            CalculatedForce = other.CalculatedForce;
            CalculatedTorque = other.CalculatedTorque;
        }

        public float EnergyRequried;

        public List<FO_EngineCore> Thrusters = new List<FO_EngineCore>();

        public Vector3 NonAxialTorqueIntrodced = Vector3.zero;
        public Vector3 NonDirectionalForceIntroduced = Vector3.zero;

        public Vector3 CalculatedForce = Vector3.zero;
        public Vector3 CalculatedTorque = Vector3.zero;

        public float ForceGained;
        public float TorqueGained;

        public float EnergyUsed;
        public float EnergyRequiredToCompinsate;

        public float TotalEneryUsed {
            get {
                return EnergyUsed + EnergyRequiredToCompinsate;
            }
        }

        public float Evaluation;

        /// <summary>
        /// Totals are rebuilt from the whole list on each call, so the order of additions does not
        /// matter; the list does not reject a core added twice, and such a core is summed twice.
        /// </summary>
        public void AddThruster(FO_EngineCore thruster) {
            Thrusters.Add(thruster);

            CalculatedForce = Vector3.zero;
            CalculatedTorque = Vector3.zero;
            EnergyRequried = 0f;
            foreach (FO_EngineCore core in Thrusters) {
                CalculatedForce += core.CalculatedForce;
                CalculatedTorque += core.CalculatedTorque;
                EnergyRequried += core.EnergyRequired_Thrust;
            }
        }

        /// <summary>
        /// Splits the group's force and torque into the part along the wanted direction or axis and
        /// the leftover that the gravity device must cancel, then scores the group. Example: force
        /// (3,4,0) toward (1,0,0) gives ForceGained 3 and leftover (0,4,0). A zero axis, as
        /// EvaluateForce passes, makes TorqueGained 0 and all torque leftover.
        /// </summary>
        public void Evaluate(Vector3 movementDirection, Vector3 rotationAxis, FO_GravityDeviceData deviceData) {

            // Torque
            TorqueGained = Vector3.Dot(CalculatedTorque, rotationAxis);
            // A group pushing against the wanted axis gains nothing, and its whole torque must be
            // cancelled.
            if (TorqueGained < 0) {
                NonAxialTorqueIntrodced = CalculatedTorque;
                TorqueGained = 0f;
            }
            else {
                // This removes the full axial part only when rotationAxis has unit length.
                NonAxialTorqueIntrodced = CalculatedTorque - (rotationAxis * TorqueGained);
            }
            ForceGained = Vector3.Dot(movementDirection, CalculatedForce);
            if (ForceGained < 0) {
                NonDirectionalForceIntroduced = CalculatedForce;
                ForceGained = 0f;
            }
            else {
                NonDirectionalForceIntroduced = CalculatedForce - (movementDirection * ForceGained);
            }

            EnergyUsed = EnergyRequried;
            EnergyRequiredToCompinsate = deviceData.CalculateEnergyToCompinsate(NonAxialTorqueIntrodced, NonDirectionalForceIntroduced);
            

            // Example: ForceGained 3, energy 1 and compensation 1 score 1.5.
            Evaluation = (ForceGained + TorqueGained) /
                            (EnergyUsed + EnergyRequiredToCompinsate);
        }

        /// <summary>
        /// True when both groups hold the same cores, in any order.
        /// </summary>
        internal bool IsEquivalent(ThrusterEvalution otherGroup) {
            if (otherGroup.Thrusters.Count != Thrusters.Count) {
                return false;
            }

            foreach (FO_EngineCore thruster in Thrusters) {
                if (!otherGroup.Thrusters.Contains(thruster)) {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Axis is the move direction or rotation axis; Force holds force or torque depending on which
    /// evaluator built the result.
    /// </summary>
    public Vector3 Axis = Vector3.zero;
    public float Force;
    public float EnergyUsed;
    /// <summary>
    /// One entry per core, in the order of the cores list passed to the evaluator.
    /// </summary>
    public List<FO_ThrusterUsage> ThrusterUsage = new List<FO_ThrusterUsage>();

    /// <summary>
    /// DesiredForce float.MaxValue leaves force uncapped, while a zero torque target and a zero
    /// axis treat all torque as side effect to be compensated.
    /// </summary>
    public static FO_ShipMovementEvaluation EvaluateForce(FO_Ship ship, FO_GravityDeviceData deviceData, Vector3 desiredMoveDirection, List<ThrusterEvalution> evaluationGroups, List<FO_EngineCore> cores) {
        ThrusterSolution solution = FindSolution(new ThrusterSolution()
        {
            EnergyAvailable = ship.MaxEnergy.Engine,
            DesiredDirection = desiredMoveDirection,
            DesiredForce = float.MaxValue,
            DesiredAxisOfRotation = Vector3.zero,
            DesiredTorque = 0f
        }, evaluationGroups, deviceData);

        FO_ShipMovementEvaluation result = new FO_ShipMovementEvaluation();
        result.Axis = desiredMoveDirection;
        result.Force = solution.ForceGained;
        // This is thruster energy only; solution.EnergyRequiredToCompinsate is not included.
        result.EnergyUsed = solution.EnergyUsed;

        // Each core's usage is the largest coefficient among the accepted groups that contain it,
        // and 0 if none does; the manager later reads these entries by index.
        foreach(FO_EngineCore core in cores) {
            FO_ThrusterUsage usage = new FO_ThrusterUsage() { Core = core };
            result.ThrusterUsage.Add(usage);
            foreach(KeyValuePair<ThrusterEvalution, float> evalData in solution.EvaluationData) {
                foreach(FO_EngineCore testCore in evalData.Key.Thrusters) {
                    if(testCore == core) {
                        usage.Usage = Mathf.Max(usage.Usage, evalData.Value);
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Mirror of EvaluateForce with the torque target uncapped and force discarded; result.Force
    /// therefore holds the torque gained about axisOfRotation.
    /// </summary>
    public static FO_ShipMovementEvaluation EvaluateTorque(FO_Ship ship, FO_GravityDeviceData deviceData, Vector3 axisOfRotation, List<ThrusterEvalution> evaluationGroups, List<FO_EngineCore> cores) {
        ThrusterSolution solution = FindSolution(new ThrusterSolution(){
            EnergyAvailable = ship.MaxEnergy.Engine,
            DesiredDirection = Vector3.zero,
            DesiredForce = 0f,
            DesiredAxisOfRotation = axisOfRotation,
            DesiredTorque = float.MaxValue,
        }, evaluationGroups, deviceData);

        FO_ShipMovementEvaluation result = new FO_ShipMovementEvaluation();
        result.Axis = axisOfRotation;
        result.Force = solution.TorqueGained;
        result.EnergyUsed = solution.EnergyUsed;

        foreach (FO_EngineCore core in cores) {
            FO_ThrusterUsage usage = new FO_ThrusterUsage() { Core = core };
            result.ThrusterUsage.Add(usage);
            foreach (KeyValuePair<ThrusterEvalution, float> evalData in solution.EvaluationData) {
                foreach (FO_EngineCore testCore in evalData.Key.Thrusters) {
                    if (testCore == core) {
                        usage.Usage = Mathf.Max(usage.Usage, evalData.Value);
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Pairs cores whose combined output is more force and less torque, scoring a group as squared
    /// force minus squared torque. Example: a core with force (0,0,1) and torque (1,0,0) scores 0;
    /// pairing it with one giving force (0,0,1) and torque (-1,0,0) gives force (0,0,2) and no
    /// torque, scoring 4, so the pair is kept. A core joins at most one pair, and earlier cores in
    /// the list choose first.
    /// </summary>
    public static List<ThrusterEvalution> FindGroupings(List<FO_EngineCore> thrusters) {
        List<ThrusterEvalution> evaluations = new List<ThrusterEvalution>();
        HashSet<FO_EngineCore> usedThrusters = new HashSet<FO_EngineCore>();
        // we dont add the valuation itself because it is always included
        foreach (FO_EngineCore firstThruster in thrusters) {
            if (usedThrusters.Contains(firstThruster)) {
                continue;
            }

            ThrusterEvalution bestGroup = new ThrusterEvalution(firstThruster);
            float bestGroupEval = bestGroup.CalculatedForce.sqrMagnitude -
                                 bestGroup.CalculatedTorque.sqrMagnitude;
            float originalVal = bestGroupEval;
            foreach (FO_EngineCore secondThruster in thrusters) {
                if (firstThruster == secondThruster || usedThrusters.Contains(secondThruster)) {
                    continue;
                }
                ThrusterEvalution candidateGroup = new ThrusterEvalution(firstThruster);
                candidateGroup.AddThruster(secondThruster);

                float candidateEval = candidateGroup.CalculatedForce.sqrMagnitude -
                                     candidateGroup.CalculatedTorque.sqrMagnitude;
                if (candidateEval > bestGroupEval) {
                    bestGroupEval = candidateEval;
                    bestGroup = candidateGroup;
                }
            }

            // A pair is kept only when it beats the lone core, so a core with no improving partner
            // stays unpaired here.
            if (bestGroupEval > originalVal) {
                evaluations.Add(bestGroup);
                foreach (FO_EngineCore usedThruster in bestGroup.Thrusters) {
                    usedThrusters.Add(usedThruster);
                }
            }
        }
            return evaluations;
    }

    /// <summary>
    /// Greedy search over the groups; every group is rescored in place first, so the scores on
    /// these shared objects hold only for the latest request.
    /// </summary>
    static ThrusterSolution FindSolution(ThrusterSolution solutionDetails, List<ThrusterEvalution> evaluations, FO_GravityDeviceData deviceData) {
        foreach (ThrusterEvalution eval in evaluations) {
            eval.Evaluate(solutionDetails.DesiredDirection, solutionDetails.DesiredAxisOfRotation, deviceData);
        }

        float ogEnergy = solutionDetails.EnergyAvailable;

        // We use a local, we dont touch the parameters directly
        List<ThrusterEvalution> localEvals = new List<ThrusterEvalution>(evaluations);

        // Best score first; List.Sort is unstable, so groups with equal scores may come in any
        // order.
        localEvals.Sort((e1, e2) => e2.Evaluation.CompareTo(e1.Evaluation));

        // We store out solution here
        ThrusterSolution evaluationData = null;
        // And we use this to test and move from one to another solutions

        ThrusterSolution derived = new ThrusterSolution();
        derived.Copy(solutionDetails);

        // we measure our evaluations
        
        foreach (ThrusterEvalution eval in localEvals) {

            // Make sure we havent used the thrusters before in our calculation
            // This is a bit hackey still tbh
            bool availableThrusters = true;
            // Skips a group that shares any core with a group already accepted, so once a pair is
            // taken the single-core groups for its cores are passed over.
            foreach (FO_EngineCore core in eval.Thrusters) {
                foreach (ThrusterEvalution compare in derived.EvaluationData.Keys) {
                    if (compare.Thrusters.Contains(core)) {
                        availableThrusters = false;
                        break;
                    }
                }
                if (!availableThrusters) {
                    break;
                }
            }
            if (!availableThrusters) {
                continue;
            }
            // The list is sorted, so every later group scores lower too and the search can stop.
            if (eval.Evaluation < deviceData.AdditiveEvaluation) {
                break;
            }

            // it literally just adds the new force to all the previous ones
            evaluationData = new ThrusterSolution();
            evaluationData.Copy(derived);
            evaluationData.AddThruster(eval, deviceData);

            // this adds in grav device compinsation for axis of rotation, or other peturbed torques. 
            // its a a hack but works
            if (derived.EnergyAvailable < ogEnergy && evaluationData.TorqueGained > 0) {
                derived.EnergyAvailable = ogEnergy;
                evaluationData.Copy(derived);
                evaluationData.AddThruster(eval, deviceData);
            }

            // if this version stays within the energy available, save it as our new starting point
            if (evaluationData.EnergyAvailable - evaluationData.TotalEnergyUsed < -0.01f) {
                continue;
            }
            derived = evaluationData;
        }
        // If no group was accepted this is the copied request, with empty EvaluationData and zero
        // gains.
        return derived;
    }
}
