/*
 * Detaches itself, destroys the owner object if one is set, and plays all effects. It then
 * destroys its own object once the effects report finished.
 */
using UnityEngine;

public class FO_DestructionManager : CX_Effect_Manager 
{
	[SerializeField] private GameObject _owner;

	public void StartDestruction()
	{
		transform.SetParent(null);
		if(_owner != null)
		{
			Destroy(_owner);
		}
		PlayAllEffects();
	}

	protected override void OnEffectsFinished()
	{
		base.OnEffectsFinished();

		Destroy(gameObject);
	}
}
