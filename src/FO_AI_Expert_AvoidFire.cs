/*
 * Placeholder move expert whose insistence is always zero and whose action changes nothing.
 */
using UnityEngine;

public class FO_AI_Expert_AvoidFire : FO_AI_Expert_Move
{
    protected override float GetInstistance(FO_AI_BlackboardData data)
    {
        return 0; //Future use
    }

    public override void PerformAction(FO_AI_BlackboardData data)
    {

    }
}
