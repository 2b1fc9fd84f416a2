/*
 * Holds a gravity device's rated force, torque and energy, and derives the energy needed to cancel
 * unwanted force and torque, which the thruster solver adds to the cost of each option.
 */
using System;
using UnityEngine;

[Serializable]
public class FO_GravityDeviceData {
    public float EnergyUsed;
    public float ForceGenerated;
    public float TorqueGenerated;
    public FO_GravityDeviceData(float forceGenerated, float torqueGenerated, float energyRequired) {
        ForceGenerated = forceGenerated;
        TorqueGenerated = torqueGenerated;
        EnergyUsed = energyRequired;
        Initialize();
    }
    [HideInInspector]
    public float ForcePerEnergy;
    [HideInInspector]
    public float TorquePerEnergy;
    [HideInInspector]
    public float AdditiveEvaluation;
    [HideInInspector]
    public float BaseEvaluation;
    public float AdditiveRatio = 5;
    /// <summary>
    /// The derived fields are not refreshed on their own, so call this again after changing a rated
    /// value or AdditiveRatio; e.g. force 100, torque 40, energy 10 gives ForcePerEnergy 5,
    /// TorquePerEnergy 2, BaseEvaluation 10 and AdditiveEvaluation 50.
    /// </summary>
    public void Initialize() {
        ForcePerEnergy = ForceGenerated / EnergyUsed * 0.5f;
        TorquePerEnergy = TorqueGenerated / EnergyUsed * 0.5f;
        BaseEvaluation = Mathf.Max(TorqueGenerated / EnergyUsed, ForceGenerated / EnergyUsed);
        AdditiveEvaluation = BaseEvaluation * AdditiveRatio;
    }
    /// <summary>
    /// Force and torque are priced separately by magnitude and summed: with ForcePerEnergy 5 and no
    /// torque, a stray force of magnitude 10 costs 2 energy.
    /// </summary>
    public float CalculateEnergyToCompinsate(Vector3 torque, Vector3 force) {
        return force.magnitude / ForcePerEnergy + torque.magnitude / TorquePerEnergy;
    }
}
