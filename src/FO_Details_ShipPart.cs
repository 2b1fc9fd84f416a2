/*
 * Serializable per-part data: cargo space, mass and construction cost, with defaults.
 */
using System;
using UnityEngine;

[Serializable]
public class FO_Details_ShipPart
{
	[SerializeField]
	public int CargoSpace;

	[SerializeField]
	public float Mass = 1f;

	[SerializeField]
	public int ConstructionCost = 12;
}
