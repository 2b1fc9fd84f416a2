/*
 * Takes no effect time. When enabled, starting the effect throws a player-ship-destroyed event.
 */
using UnityEngine;

public class FO_Effect_PlayerShipDestroyed : CX_Effect 
{
	[SerializeField] private bool _enable = true;

	public override float EffectTime { get { return 0f; } }
	public override float RawEffectTime { get { return 0f; } }
	public override void StartEffect()
	{
		if (_enable)
			CX_EventSystem.ThrowEvent(new FO_Event_PlayerShipDestroyed());
	}
}
