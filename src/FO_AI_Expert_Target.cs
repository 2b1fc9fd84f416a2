/*
 * Objective expert that locks onto the active ship when it comes within the detection radius and
 * drops it once it is farther away. It then publishes the target's position, with the desired
 * standoff distance as the objective radius.
 */
using UnityEngine;

public class FO_AI_Expert_Target : FO_AI_Expert_Objective
{
    [SerializeField]
    private float _detectionRadius = 500f;
    [SerializeField]
    private float _desiredDistance = 200f;

    protected override float GetInstistance(FO_AI_BlackboardData data)
    {  
        if(FO_InstanceData.Instance.ActiveShip != null)//Temp
        {
            float distance = (FO_InstanceData.Instance.ActiveShip.transform.position - transform.position).magnitude;
            // At exactly the detection radius neither branch runs, so the current target, or lack
            // of one, is kept.
            if (data.Target == null && distance < _detectionRadius)
            {
                data.Target = FO_InstanceData.Instance.ActiveShip;
            }
            else if(data.Target != null && distance > _detectionRadius)
            {
                data.Target = null;
            }
        }
        else
        {
            data.Target = null;
        }


        // Insistence is 5 while no objective exists yet; 0.5 afterward keeps the objective
        // following the moving target.
        if (!data.HasObjective && data.Target != null)
        {
            return 5;
        }
        else if (data.Target != null)//Maintain position
        {
            return 0.5f;
        }        
        return 0;
    }

    public override void PerformAction(FO_AI_BlackboardData data)
    {
        data.Objective_Location = data.Target.transform.position;
        data.Objective_Radius = _desiredDistance;
    }
}
