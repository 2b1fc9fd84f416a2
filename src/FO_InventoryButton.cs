/*
 * Holds part and component prefabs and a build type; its press handler returns when no active base
 * exists.
 */
using UnityEngine;

public class FO_InventoryButton : MonoBehaviour
{
    [SerializeField] FO_PG_ShipPart _partPrefab = null;
    [SerializeField] FO_PartBuildType _partType;
    [SerializeField] FO_ShipComponent _componentPrefab = null;

    public void OnButtonPressed()
    {
        if (FO_InstanceData.Instance.ActiveBase == null)
            return;
    }
}
