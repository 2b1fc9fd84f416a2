/*
 * Creates surface-of-revolution part details from this part's Seed and PartLevel.
 */
using UnityEngine;

public class FO_PG_SurfaceOfRevolution : FO_PG_ShipPart
{
	public FO_PG_SurfaceOfRevolution()
	{
	}
	
	// ----------------------------------------------------------------------------------------------------------
	protected FO_Details_PartGeneration GenerateDetails()
	{
		FO_Details_SurfaceOfRevolution dtls = new FO_Details_SurfaceOfRevolution(Seed, PartLevel);
		
		dtls.Initialize();
		
		return dtls;
	}
}
