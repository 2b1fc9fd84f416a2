/// <summary>
/// Kind of action an AI expert bids for. The blackboard keeps the best bid per type. Objective
/// (FO_AI_Expert_Objective: picking where to go) comes first, since movement reads the objective.
/// </summary>
public enum FO_AI_ActionType
{
    Objective,
    Move,
    Fire
}
