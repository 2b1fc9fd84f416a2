/*
 * Enemy part manager whose rebuild ignores the seed and only asks every component manager in each
 * part to refresh its visuals.
 */
using UnityEngine;

public class FO_PG_EnemyShipPartManager : FO_PG_ShipPartManager
{
	[Header("Enemy Ship Part Manager")]
	[SerializeField]
	private Vector3 _shipSize = new Vector3(5f, 3f, 8f);

	public override void RebuildAll(int seed = -1)
	{
		UpdateVisuals();
	}

	private void UpdateVisuals()
	{
		foreach (FO_PG_ShipPart part in Parts)
		{
			foreach (FO_ComponentManager componentManager in part.ComponentManagers)
			{
				componentManager.UpdateVisuals();
			}
		}
	}
}
