/*
 * Fire expert that asks to shoot when a target is under 800 units away and within 60 degrees of
 * this transform's forward axis (dot above 0.5). It aims with a lead prediction based on the
 * fastest weapon's projectile speed. The prediction repeats _accuracy times, and each pass turns
 * the previous aim point's distance into a flight time and a new predicted point.
 */
using UnityEngine;

public class FO_AI_Expert_Fire : FO_AI_Expert
{
    [SerializeField, Range(1, 10)]
    private int _accuracy = 3;

    protected override FO_AI_ActionType GetActionType()
    {
        return FO_AI_ActionType.Fire;
    }

    protected override float GetInstistance(FO_AI_BlackboardData data)
    {
        if (data.Target != null)//TEMP
        {
            Vector3 towards = data.Target.transform.position - transform.position;
            if (data.Target != null)
            {
                if ((data.Target.transform.position - transform.position).magnitude < 800)
                {
                    towards.Normalize();
                    if (Vector3.Dot(transform.forward, towards) > 0.5f)
                    {
                        return 1;
                    }
                }
            }
        }
        return 0;
    }

    public override void PerformAction(FO_AI_BlackboardData data)
    {
        float maxProjectileSpeed = 0;
        foreach (FO_Weapon weapon in data.Ship.Weapons)
        {
            maxProjectileSpeed = Mathf.Max(maxProjectileSpeed, weapon.TravelSpeed);
        }
        // A random part of the target is chosen here, and FindPosition picks its own random part
        // on every pass, so the final aim point can belong to a different part.
        Vector3 targetLocation = CX_Utility.SelectRandom(data.Target.PartManager.Parts).transform.position;

        // With no weapons, or only zero-speed projectiles, the ship fires straight at the chosen
        // part with no lead.
        if (maxProjectileSpeed > 0)
        {
            float distance = 0;
            for (int i = 0; i < _accuracy; ++i)
            {
                distance = (transform.position - targetLocation).magnitude;
                targetLocation = FindPosition(data, distance, maxProjectileSpeed);
            }
        }

        data.Fire = true;
        data.FireLocation = targetLocation;
    }

    Vector3 FindPosition(FO_AI_BlackboardData data, float distanceGuess, float projectileTravelSpeed)
    {
        // Example: a guess of 400 units at projectile speed 200 gives 2 seconds; a relative
        // velocity of (10,0,0) then shifts the aim 20 units along x. The velocity is the target's
        // minus the shooter's.
        float predictionTime = projectileTravelSpeed == 0 ? 0 : distanceGuess / projectileTravelSpeed;
        return CX_Utility.SelectRandom(data.Target.PartManager.Parts).transform.position + (data.Target.ShipRigidBody.velocity - data.Ship.ShipRigidBody.velocity) * predictionTime;
    }
}
