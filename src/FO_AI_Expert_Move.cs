/*
 * Base for movement experts: reports the Move action type and provides GetDirection for ignoring
 * small heading changes.
 */
using UnityEngine;

public abstract class FO_AI_Expert_Move : FO_AI_Expert
{
    protected override FO_AI_ActionType GetActionType()
    {
        return FO_AI_ActionType.Move;
    }

    protected static Vector3 GetDirection(Vector3 desiredDirection, Vector3 forward, float bufferAngle = 5)
    {
        // Below the buffer angle the current forward is kept; for example, 3 degrees off with the
        // default buffer of 5 keeps the current heading.
        float angle = Vector3.Angle(forward, desiredDirection);
        if (angle < bufferAngle)
        {
            return forward;
        }
        else
        {         
            return desiredDirection;
        }
    }
}
