using UnityEngine;

/// <summary>
/// (2017-04-18) Abstract class for ship components.
/// </summary>
public abstract class FO_ShipComponent : FO_BuilderSelectable
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region Member Access
    #region Public
    public int Seed;
    public int Level;
    #endregion
    #endregion
    #region SerializeField
    /// <summary>
    /// -1 means no ID assigned yet. An ID is requested lazily from save data the first time it's
    /// read, or in Awake.
    /// </summary>
    [SerializeField] private long _ID = -1;
    public int BaseSizeX = 2;
    public int BaseSizeZ = 2;
    public float BaseRadius = 1f;
    [SerializeField] private int _constructionCost = 20;// Temp for testing
    FO_ComponentManager _componentManager;
    #endregion
    #region Properties
    public long ID
    {
        get
        {
            ValidateID();
            return _ID;
        }
    }
    /// <summary>
    /// Component Manager of the Ship Component. i.e. The ComponentManager Component associated with the Parent Ship.
    /// </summary>
    public FO_ComponentManager ComponentManager
    {
        get
        {
            if(_componentManager == null)
            {
                _componentManager = GetComponentInParent<FO_ComponentManager>();
            }
            return _componentManager;
        }
        set { _componentManager = value; }
    }
    /// <summary> ShipComponentType of this SHip Component. </summary>
    public abstract FO_ShipComponentType ComponentType { get; }

    /// <summary> Cost of the ship component. </summary>
    public int ConstructionCost
    {
        get { return _constructionCost; }
    }

    public string ComponentName
    {
        // Example: type Engine with size 2 by 3 gives "Engine (2, 3)".
        get { return ComponentType.ToString().Replace('_', ' ') + " (" + BaseSizeX + ", " + BaseSizeZ + ")"; }
    }
    #endregion
    #endregion

    // Construction

    #region Methods
    #region Unity Callback Implementation
    protected virtual void Awake()
    {
        ValidateID();
    }
    #endregion
    #region Public Methods
    /// <summary>
    /// Recalculates the specific physics aspects of this Ship Component, all should be relative to local position and forward.
    /// </summary>
    /// <param name="localPos"> Position of this script relative to the Ship Parent. </param>
    /// <param name="localForward"> Forward of this Ship Component. </param>
    public abstract void Recalculate(Vector3 localPos, Vector3 localForward);

    /// <summary> Sets up the Ship Component for display, e.g. as a preview. </summary>
    /// <param name="viewable"> Whether the component should be shown as viewable. </param>
    public abstract void SetupAsViewable(bool viewable);

    /// <summary> Creates a copy of Ship Component - including all details inside this. </summary>
    /// <returns></returns>
    public virtual FO_ShipComponent Copy()
    {
        // This instantiates a fresh prefab for the type and size with Seed and Level set; the ID is
        // not carried over.
        return Generate(GenerateDetails());
    }

    public FO_ShipComponent_Details GenerateDetails()
    {
        return new FO_ShipComponent_Details(Seed, Level, BaseSizeX, BaseSizeZ, ComponentType);
    }

    public static FO_ShipComponent Generate(FO_ShipComponent_Details details)
    {
        FO_ShipComponent component = Object.Instantiate(FO_GameData.Instance.GetComponentPrefab(details.ComponentType, details.SizeX, details.SizeZ));
        component.Seed = details.Seed;
        component.Level = details.Level;
        return component;
    }
    #endregion
    #region Private Methods
    private void ValidateID()
    {
        if (_ID < 0)
        {
            _ID = FO_SaveData.Instance.RequestUniqueID();
        }
    }
    #endregion
    #endregion
}

/// <summary>
/// Data that makes up recreateable data.
/// Should follow standard design - construcors, no methods.
/// </summary>
public class FO_ShipComponent_Details
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region Public Fields
    public int SizeX, SizeZ, Seed, Level;
    /// <summary>
    /// Holds what Generate needs to rebuild a component: type, size, Seed and Level.
    /// </summary>
    public FO_ShipComponentType ComponentType = FO_ShipComponentType.Engine;
    #endregion
    #endregion

    // Construction

    #region Methods -----------------------------------------------------------
    #region Constructor(s)
    public FO_ShipComponent_Details(int seed, int level, int sizeX, int sizeZ, FO_ShipComponentType componentType)
    {
        Seed = seed;
        Level = level;
        SizeX = sizeX;
        SizeZ = sizeZ;
        ComponentType = componentType;
    }
    #endregion
    #endregion
}
