/*
 * Mesh component the builder can select, holding a part configuration and filling selection data
 * from ray hits.
 */
using UnityEngine;
public abstract class FO_BuilderSelectable : FO_MeshComponent
{
    public abstract void SetPartConfiguration(FO_PartConfiguration mode);
    public abstract FO_PartConfiguration GetPartConfiguration();
    public abstract void FindSelectionData(FO_Selection data, Ray ray, float maxDistance = 1000.0f);
}
