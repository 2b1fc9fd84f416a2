/*
 * Abstract base for blackboard experts: each active expert computes an insistence for its own
 * action type and either raises the matching suggested action, taking it over, or adds a new one.
 */
using System;
using UnityEngine;


public abstract class FO_AI_Expert : MonoBehaviour
{
		[SerializeField] protected bool _isActive = true;
		public abstract void PerformAction(FO_AI_BlackboardData data);
		
		public void UpdateInsistance(FO_AI_BlackboardData data)
		{
			// Inactive experts make no bid and leave the blackboard untouched.
			if(_isActive)
			{
				FO_AI_ActionType action = GetActionType();
				float insistance = GetInstistance(data);
				
				FO_AI_Action suggestedAction;
				if(data.SuggestedActions.TryGetValue(action, out suggestedAction))
				{
					// Only a strictly higher bid takes over, so on a tie the expert that bid first
					// stays.
					if(suggestedAction.Insistance < insistance)
					{
						suggestedAction.Insistance = insistance;
						suggestedAction.Expert = this;
					}
				}
				else
				{
					suggestedAction = new FO_AI_Action();
					suggestedAction.Type = action;
					suggestedAction.Insistance = insistance;
					suggestedAction.Expert = this;
					data.SuggestedActions.Add(action, suggestedAction);
				}	
			}

		}
		protected abstract FO_AI_ActionType GetActionType();
		protected abstract float GetInstistance(FO_AI_BlackboardData data);

}
