/// <summary>
/// One bid on the blackboard: the expert that currently insists most on an action type. The entry
/// is kept and changed in place while the experts bid.
/// </summary>
public class FO_AI_Action
{
    public FO_AI_ActionType Type;
    public float Insistance;
    public FO_AI_Expert Expert;
}
