/*
 * Manages the components attached to one connection of a ship part. Initialize takes the
 * connection's local pose, builds an FO_ComponentGrid from the connection points and local border,
 * and spawns a node per point; it must run before anything that reads Grid or Connection.
 * AddComponent and RemoveComponent keep the grid, the component list and the parenting in step.
 * UpdateVisuals rebuilds one thruster visual per neighbouring group of engine cells and applies
 * the current FO_PartConfiguration. FindSelectionData records the nearest hit on the connection
 * collider, then lets each component and visual test the same ray. FO_PG_DetailsObject is the
 * abstract base for scalable detail objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class FO_PG_DetailsObject : MonoBehaviour
{
    public abstract void SetScale(Vector3 localScale);
}
public class FO_ComponentManager : FO_BuilderSelectable
{
    /// <summary>
    /// Rescans _componentParent's children whenever the list is null or empty, so a manager with no
    /// components rescans on every access.
    /// </summary>
    public List<FO_ShipComponent> ShipComponents
    {
        get
        {
            if (_shipComponents == null || _shipComponents.Count == 0)
            {
                _shipComponents = new List<FO_ShipComponent>();
                _shipComponents.AddRange(_componentParent.GetComponentsInChildren<FO_ShipComponent>());
            }
            return _shipComponents;
        }
    }
    public List<FO_EngineCore> Thrusters
    {
        get
        {
            // Filled lazily, so an empty result repopulates on each access.
            // GenerateThrusterVisuals also refills it, using only engine cores that belong to a
            // neighbour group.
            if (_thrusters.Count == 0)
            {
                PopulateThrusters();
            }
            return _thrusters;
        }
    }
    public List<FO_Weapon> Weapons
    {
        get
        {
            if (_weapons.Count == 0)
            {
                PopulateWeapons();
            }
            return _weapons;
        }
    }
    public FO_PG_Connection Connection
    {
        get { return _connection; }
        set { _connection = value; }
    }
    public FO_ComponentGrid Grid
    {
        get { return _grid; }
    }

    [SerializeField]
    private Transform _nodeParent = null,
                      _generatedVisualsParent = null,
                      _componentParent = null;
    [SerializeField]
    FO_PG_Connection _connection = null;
    [SerializeField]
    FO_PG_ShipPart _owner = null;
    [SerializeField]
    FO_ComponentGrid _grid = null;
    [SerializeField]
    List<FO_ShipComponent> _shipComponents = new List<FO_ShipComponent>();
    /// <summary>
    /// Not serialized; both lists are rebuilt from _shipComponents when needed.
    /// </summary>
    List<FO_EngineCore> _thrusters = new List<FO_EngineCore>();
    List<FO_Weapon> _weapons = new List<FO_Weapon>();
    [SerializeField]
    List<FO_ThrusterVisual> _shipComponentVisuals = new List<FO_ThrusterVisual>();
    [SerializeField]
    List<FO_PG_ConnectionNode> _nodes = new List<FO_PG_ConnectionNode>();
    /// <summary>
    /// Starts as Travel, but the nodes' active state is not changed until SetPartConfiguration
    /// runs.
    /// </summary>
    FO_PartConfiguration _currentConfiguration = FO_PartConfiguration.Travel;
    /// <summary>
    /// The transform is set before the grid is built because GetBorderPointsLocal converts world
    /// border points with this transform.
    /// </summary>
    internal void Initialize(FO_PG_Connection con, FO_PG_ShipPart owner)
    {
        _connection = con;
        _owner = owner;
        transform.localRotation = con.transform.localRotation;
        transform.localPosition = con.transform.localPosition;
        _grid = new FO_ComponentGrid(con.Details.LocalConnectionPoints, GetBorderPointsLocal());
        GenerateConnectionNodes();
    }
    void GenerateConnectionNodes()
    {
        FO_PG_ConnectionNode node;
        foreach (Vector3 localPoint in Connection.Details.LocalConnectionPoints)
        {
            // One node per local connection point, oriented by the connection normal.
            node = FO_PG_ConnectionNode.Instantiate(_nodeParent, localPoint, Connection.Normal);
            _nodes.Add(node);
        }
    }
    public void AddComponent(FO_ShipComponent component, FO_ComponentPlacementOption placementOption)
    {
        // The component's up direction follows the longer axis of the cells it covers.
        Vector3 nodeUpVector = FindUpVector(placementOption.Cells, transform);

        // Attach to component manager first
        component.transform.SetParent(_componentParent);
        component.transform.localPosition = placementOption.LocalLocation;
        // Points the component's forward along the connection's world normal. Stats are
        // recalculated afterwards because they read the placed world position.
        component.transform.LookAt(component.transform.position + Connection.WorldNormal, nodeUpVector);
        Grid.AddComponent(component, placementOption);
        _shipComponents.Add(component);
        RecalculateComponentStats(component);

        component.ComponentManager = this;
    }

    /// <summary>
    /// Only the grid, parent and list change here. _thrusters, _weapons and the thruster visuals
    /// keep their old contents until UpdateVisuals or the populate methods run.
    /// </summary>
    public void RemoveComponent(FO_ShipComponent component)
    {
        Grid.RemoveComponent(component);
        component.transform.SetParent(null);
        _shipComponents.Remove(component);
        component.ComponentManager = null;
    }
    /// <summary>
    /// Visuals are rebuilt before the configuration is applied. Build_Invisible hides every
    /// component, and any other configuration shows it and forwards the configuration.
    /// </summary>
    public void UpdateVisuals()
    {
        GenerateThrusterVisuals();
        GenerateWeaponVisuals();

        foreach (FO_ShipComponent c in _shipComponents)
        {
            if (_currentConfiguration == FO_PartConfiguration.Build_Invisible)
            {
                c.gameObject.SetActive(false);
            }
            else
            {
                c.gameObject.SetActive(true);
                c.SetPartConfiguration(_currentConfiguration);
            }
        }
    }

    public void RecalculateComponentStats()
    {
        foreach (FO_ShipComponent c in _shipComponents)
        {
            RecalculateComponentStats(c);
        }
    }

    /// <summary>
    /// Recalculates the component's local relationship with it's ship.
    /// Used for thrusters, weapons, power, etc.
    /// </summary>
    /// <param name="component"></param>
    private void RecalculateComponentStats(FO_ShipComponent component)
    {
        // Expresses the reversed connection normal and the component position in the ship part
        // manager's space. With an unrotated manager and a normal of (0,0,-1), localForward is
        // (0,0,1).
        FO_PG_ShipPartManager manager = Connection.Owner.Owner;
        Vector3 localForward = manager.transform.InverseTransformDirection(-Connection.WorldNormal);
        Vector3 componentLocalLocation = manager.transform.InverseTransformPoint(component.transform.position);

        component.Recalculate(componentLocalLocation, localForward);
    }

    /// <summary>
    /// Linear search that returns the first component with the ID, or null.
    /// </summary>
    private FO_ShipComponent FindComponent(long id)
    {
        foreach (FO_ShipComponent f in _shipComponents)
        {
            if (f.ID == id)
            {
                return f;
            }
        }
        return null;
    }
    void PopulateThrusters()
    {
        _thrusters.Clear();
        FO_EngineCore thruster;
        foreach (FO_ShipComponent c in _shipComponents)
        {
            // The as cast keeps only components that are FO_EngineCore.
            thruster = c as FO_EngineCore;
            if (thruster != null)
            {
                _thrusters.Add(thruster);
            }
        }
    }
    void PopulateWeapons()
    {
        _weapons.Clear();
        FO_Weapon weapon;
        foreach (FO_ShipComponent c in _shipComponents)
        {
            weapon = c as FO_Weapon;
            if (weapon != null)
            {
                _weapons.Add(weapon);
            }
        }
    }
    void GenerateThrusterVisuals()
    {
        // Destroys the previous generated visuals and clears both lists, so repeated calls do not
        // stack visuals.
        CX_Utility.DestroyChildren(_generatedVisualsParent);
        _shipComponentVisuals.Clear();
        _thrusters.Clear();
        List<FO_ComponentGridNeighbourGroup> neighbourGroups = Grid.FindNeighbourGroups(FO_ShipComponentType.Engine);

        foreach (FO_ComponentGridNeighbourGroup group in neighbourGroups)
        {
            FO_ThrusterVisual thrust = MonoBehaviour.Instantiate(FO_GameData.Instance.Prefab_Thruster);
            thrust.transform.SetParent(_generatedVisualsParent);
            CX_Utility.ResetLocal(thrust.transform);
            _shipComponentVisuals.Add(thrust);

            List<Vector3> border = group.Border;
            List<FO_EngineCore> engineCores = new List<FO_EngineCore>();
            foreach (long id in group.Components)
            {
                // IDs that match no component, or a component that is not an engine core, are
                // dropped.
                FO_EngineCore ec = FindComponent(id) as FO_EngineCore;
                if (ec != null)
                {
                    engineCores.Add(ec);
                }
            }

            // The connection normal is passed in this manager's local space.
            thrust.Generate(border, transform.InverseTransformDirection(_connection.WorldNormal), _owner.SectionSize, engineCores, _owner.UV_Shapes, Connection.Owner);
            for (int i = 0; i < engineCores.Count; i++)
            {
                _thrusters.Add(engineCores[i]);
            }
            thrust.SetPartConfiguration(_currentConfiguration);
        }
    }
    /// <summary>
    /// Weapons get no generated visuals; only the weapon list is refreshed.
    /// </summary>
    void GenerateWeaponVisuals()
    {
        PopulateWeapons();
    }

    /// <summary>
    /// Depends on the current transform, since the world border points are converted into this
    /// manager's local space.
    /// </summary>
    List<Vector3> GetBorderPointsLocal()
    {
        List<Vector3> border = Connection.GetBorderPoints();
        List<Vector3> local = new List<Vector3>();
        foreach (Vector3 point in border)
        {
            local.Add(transform.InverseTransformPoint(point));
        }
        return local;
    }
    /// <summary>
    /// For each source component, the copy takes the cells in this grid that correspond to the
    /// source's root locations, then goes through AddComponent. It reads the source's field
    /// directly, so a source whose list is empty copies nothing.
    /// </summary>
    internal void CopyComponents(FO_ComponentManager source)
    {
        FO_ShipComponent copy;
        List<int> rootLocations;
        List<FO_ComponentGridCell> sourceCells;
        List<FO_ComponentGridCell> copiedCells;

        foreach (FO_ShipComponent sourceComponent in source._shipComponents)
        {
            copy = sourceComponent.Copy();
            sourceCells = source._grid.GetPlacementOf(sourceComponent, out rootLocations);
            copiedCells = _grid.FindCopiedCells(rootLocations);
            AddComponent(copy, new FO_ComponentPlacementOption(copiedCells));
        }
    }

    /// <summary>
    /// Nodes are hidden in Travel and Build_Invisible and shown otherwise. Components are only
    /// updated by UpdateVisuals.
    /// </summary>
    public override void SetPartConfiguration(FO_PartConfiguration configuration)
    {
        _currentConfiguration = configuration;

        if (configuration == FO_PartConfiguration.Travel || configuration == FO_PartConfiguration.Build_Invisible)
        {
            foreach (FO_PG_ConnectionNode g in _nodes)
            {
                g.gameObject.SetActive(false);
            }
        }
        else
        {
            foreach (FO_PG_ConnectionNode g in _nodes)
            {
                g.gameObject.SetActive(true);
            }
        }
        foreach (FO_ThrusterVisual t in _shipComponentVisuals)
        {
            t.SetPartConfiguration(configuration);
        }
    }
    public override FO_PartConfiguration GetPartConfiguration()
    {
        return _currentConfiguration;
    }
    /// <summary>
    /// Overwrites the stored manager hit only when this hit is closer, so across many managers the
    /// nearest one wins. Components and visuals then compete for the same data.
    /// </summary>
    public override void FindSelectionData(FO_Selection data, Ray ray, float maxDistance = 1000)
    {
        RaycastHit hitInfo;
        if (_connection.SelectionCollider.Raycast(ray, out hitInfo, maxDistance))
        {
            if (hitInfo.distance < data.ShipComponentManager_SD.Distance)
            {
                data.ShipComponentManager_SD.Update(hitInfo);
                data.ShipComponentManager = this;
            }
        }

        foreach (FO_ShipComponent sc in _shipComponents)
        {
            sc.FindSelectionData(data, ray, maxDistance);
        }

        foreach (FO_ThrusterVisual ncs in _shipComponentVisuals)
        {
            ncs.FindSelectionData(data, ray, maxDistance);
        }
    }
    /// <summary>
    /// The as cast gives null for visuals that are not thruster visuals.
    /// </summary>
    internal bool ContainsVisual(FO_ShipComponentVisual shipComponentVisual)
    {
        return _shipComponentVisuals.Contains(shipComponentVisual as FO_ThrusterVisual);
    }
    /// <summary>
    /// Finds the largest x and z spread between any two cells. Cells at x 0 and 2 and z 0 and 1
    /// give maxX 2 over maxZ 1, so right is returned. A single cell or a tie returns forward.
    /// </summary>
    public static Vector3 FindUpVector(List<FO_ComponentGridCell> cells, Transform trans)
    {
        float maxX = 0; float maxZ = 0;
        // Find max width and max height to base it off of
        foreach (FO_ComponentGridCell cell1 in cells)
        {
            foreach (FO_ComponentGridCell cell2 in cells)
            {
                if (cell1 == cell2)
                {
                    continue;
                }

                maxX = Mathf.Max(maxX, Mathf.Abs(cell1.LocalLocation.x - cell2.LocalLocation.x));
                maxZ = Mathf.Max(maxZ, Mathf.Abs(cell1.LocalLocation.z - cell2.LocalLocation.z));
            }
        }

        if (maxX > maxZ)
            return trans.TransformDirection(Vector3.right);
        else
            return trans.TransformDirection(Vector3.forward);
    }
}
