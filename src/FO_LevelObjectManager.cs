/*
 * Keeps the active ship near the world origin. Once the ship's rigidbody is farther than
 * _floatDistance from the origin, it throws a float-origin event whose offset is minus that
 * position. It also recentres on the active base whenever a docking event arrives.
 */
using UnityEngine;

/// <summary>
/// Manages things like the floating origin.
/// </summary>
public class FO_LevelObjectManager : MonoBehaviour
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region SerializeField
    [SerializeField] private float _floatDistance = 2000;
    #endregion
    #endregion

    #region Methods -----------------------------------------------------------
    #region Unity Callback Implementation
    private void OnEnable()
    {
        CX_EventSystem.Register<FO_DockingEvent>(OnShipDocked);
    }

    private void OnDisable()
    {
        CX_EventSystem.Remove<FO_DockingEvent>(OnShipDocked);
    }

    // Update is called once per frame
    private void Update()
    {
        // First step is to check for floating origin
        FO_Ship activeShip = FO_InstanceData.Instance.ActiveShip;
        if(activeShip != null)
        {
            // Example: with the default 2000, a ship at (2500,0,0) throws offset (-2500,0,0),
            // which FO_LevelObject listeners add to their positions.
            if (activeShip.ShipRigidBody.position.magnitude > _floatDistance)
            {
                CX_EventSystem.ThrowEvent(new FO_Event_FloatOrigin()
                {
                    Offset = -activeShip.ShipRigidBody.position,
                });
            }
        }
    }

    private void OnShipDocked(FO_DockingEvent eventData)
    {
        FO_PlayerBase currentBase = FO_InstanceData.Instance.ActiveBase;
        // ExitBase clears ActiveBase before throwing its null docking event, so departure does not
        // shift the origin.
        if (currentBase != null)
        {
            CX_EventSystem.ThrowEvent(new FO_Event_FloatOrigin()
            {
                Offset = -currentBase.transform.position,
            });
        }
    }
    #endregion
    #endregion
}
