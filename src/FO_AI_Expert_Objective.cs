/// <summary>
/// Base of the experts that decide where the ship should go (Objective_Location and
/// Objective_Radius). Objective actions run before the move actions of the same frame.
/// </summary>
public abstract class FO_AI_Expert_Objective : FO_AI_Expert
{
    protected override FO_AI_ActionType GetActionType()
    {
        return FO_AI_ActionType.Objective;
    }
}
