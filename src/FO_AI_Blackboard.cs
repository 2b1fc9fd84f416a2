using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The AI of an enemy ship or freighter. Each frame the ship's experts bid for every action type,
/// the strongest positive bid of each type acts on the shared data, and the ship reads the result
/// (where to move and look, whether and where to fire, what to collect).
/// </summary>
public class FO_AI_Blackboard : MonoBehaviour
{
    #region Fields ------------------------------------------------------------
    #region SerializeField
    /// <summary> The ship this AI steers; found in the parents when left empty. </summary>
    [SerializeField] private FO_Ship _ship;
    /// <summary>
    /// Asteroids whose surface lies within this distance become the collection target. Zero
    /// switches collecting off.
    /// </summary>
    [SerializeField] private float _collectionRange = 0f;
    #endregion

    private FO_AI_BlackboardData _data = new FO_AI_BlackboardData();
    private FO_AI_Expert[] _experts;
    private FO_Region _region;
    private FO_MinableVoxelManager _collectionTarget;

    /// <summary> Objective runs first, since the move experts read the objective. </summary>
    private static readonly FO_AI_ActionType[] _actionOrder = GetActionOrder();
    #endregion

    #region Properties
    public FO_Ship Target
    {
        get { return _data.Target; }
    }

    public bool ShouldFire
    {
        get { return _data.Fire; }
    }

    public Vector3 FireLocation
    {
        get { return _data.FireLocation; }
    }

    public Vector3 DesiredDirection
    {
        get { return _data.DesiredDirection; }
    }

    public Vector3 DesiredLookDirection
    {
        get { return _data.DesiredLookDirection; }
    }

    public FO_MinableVoxelManager CollectionTarget
    {
        get { return _collectionTarget; }
    }
    #endregion

    #region Unity Callbacks
    private void Awake()
    {
        if (_ship == null)
        {
            _ship = GetComponentInParent<FO_Ship>();
        }
        _data.Ship = _ship;
        _data.DesiredLookDirection = _ship != null ? _ship.transform.forward : transform.forward;
    }

    private void Update()
    {
        if (_ship == null)
        {
            return;
        }
        if (_experts == null)
        {
            _experts = _ship.GetComponentsInChildren<FO_AI_Expert>(true);
        }

        ResetData();

        foreach (FO_AI_Expert expert in _experts)
        {
            expert.UpdateInsistance(_data);
        }

        foreach (FO_AI_ActionType type in _actionOrder)
        {
            FO_AI_Action action;
            if (_data.SuggestedActions.TryGetValue(type, out action) && action.Expert != null && action.Insistance > 0)
            {
                action.Expert.PerformAction(_data);
            }
        }

        UpdateCollectionTarget();
    }
    #endregion

    #region Methods
    /// <summary>
    /// Gives the ship its home region: without a target, the region is its objective.
    /// </summary>
    public void SetRegion(FO_Region region)
    {
        _region = region;
        SetRegionObjective();
    }

    private void ResetData()
    {
        _data.Ship = _ship;
        _data.Fire = false;
        _data.DesiredDirection = Vector3.zero;
        _data.DesiredLookDirection = _ship.transform.forward;

        // A ship that is being destroyed (no part manager any more) is no target.
        if (_data.Target != null && _data.Target.PartManager == null)
        {
            _data.Target = null;
        }
        if (_data.Target == null)
        {
            SetRegionObjective();
        }

        // Entries stay and are cleared in place, so each frame's bids start from nothing.
        foreach (FO_AI_Action action in _data.SuggestedActions.Values)
        {
            action.Insistance = 0;
            action.Expert = null;
        }
    }

    private void SetRegionObjective()
    {
        if (_region == null)
        {
            return;
        }
        // Read every frame, so a floating origin shift moves the objective along.
        _data.Objective_Location = _region.transform.position;
        _data.Objective_Radius = _region.Radius;
    }

    private void UpdateCollectionTarget()
    {
        _collectionTarget = null;
        if (_collectionRange <= 0)
        {
            return;
        }

        float closest = _collectionRange;
        foreach (FO_MinableVoxelManager asteroid in FO_AsteroidManager.MinableAsteroids)
        {
            if (asteroid == null || !asteroid.IsInitialized)
            {
                continue;
            }
            float distance = (asteroid.WorldCenter - _ship.transform.position).magnitude - asteroid.Radius;
            if (distance < closest)
            {
                closest = distance;
                _collectionTarget = asteroid;
            }
        }
    }

    private static FO_AI_ActionType[] GetActionOrder()
    {
        FO_AI_ActionType[] order = (FO_AI_ActionType[])Enum.GetValues(typeof(FO_AI_ActionType));
        Array.Sort(order);
        return order;
    }
    #endregion
}
