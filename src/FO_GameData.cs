/*
 * Holds global settings assigned in the inspector: prefabs, materials, builder and ship
 * parameters, and per part type submesh setups. A single instance is reached through Instance, set
 * by Awake in play mode or found by search in edit mode, and the static lookups read from it. The
 * submesh lookups pick materials or visibility flags for a part type and part configuration, while
 * the asset functions find prefabs by component type and base size.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


/// <summary>
/// Global game and builder settings.
/// </summary>
public class FO_GameData : MonoBehaviour
{

	#region Sub-Classes

	/// <summary>
	/// Materials and submesh visibility for one part type, with one material array per part
	/// configuration and visibility flags for build and travel.
	/// </summary>
	[Serializable]
	public class FO_PG_SubmeshSetup {

		public FO_PG_PartType PartType;
		public string Name = string.Empty;

		public Material[] BuildConfig_Materials;
		public Material[] BuildConfigSelected_Materials;
		public Material[] BuildConfigTransparent_Materials;
		public Material[] BuildConfigGhost_Materials;
		public Material[]	BuildConfig_ErrorState_Materials;
		public Material[]	BuildConfig_ErrorState_Selected_Materials;
		public Material[] BuildConfigMouseOver_Materials;
		/// <summary>
		/// One flag per submesh index, applied by FO_ConnectionBuilder before generating visual
		/// connection meshes.
		/// </summary>
		public bool[] BuildConfig_VisibleMeshes;

		public Material[] TravelConfig_Materials;
		public bool[] TravelConfig_VisibleMeshes;

	}

	#endregion

	#region Inspector-Set Variables

    [Header("Connections")]
    public FO_MeshComponent Prefab_ConnectionBorderVisual;
    public FO_PG_Connection Prefab_Connection;
    public FO_PG_ConnectionNode Prefab_ConnectionNode;

    public FO_ComponentManager Prefab_ComponentManager;

    [Header("Component")]
    public FO_Ship Prefab_Ship;
	public FO_EnemyShip Prefab_EnemyShip;
	public FO_PG_ShipPart Prefab_Part;
	public FO_PG_ConnectionPair Prefab_ConnectionPair;

	#endregion

	#region Builder Parameters

	[Header("Builder Parameters")]
	public Material SelectorMaterial_Default;
	public Material SelectorMaterial_Selected;
	public Material SelectorMaterial_Highlight;
	public Shader PartShader_Default;
	public Shader PartShader_Selected;

	public Material GridLineMaterial;

	public FO_EngineCore[] Prefabs_EngineCores;

	public FO_Weapon[] Prefab_LaserBlasters;
	public FO_Weapon[] Prefab_LaserBeams;
	public FO_Weapon[] Prefab_TractorBeams;

    public FO_EngineDetails[] Prefabs_Details_Engine;

    public FO_ThrusterVisual Prefab_Thruster;

    [Header("Rotational Blend Parameters")]
	[SerializeField]
	[MinMaxSlider(0, 1)]
	public Vector2 RB_VerticalScale_MinMax;

    [Header("Crescent Blend Parameters")]
    [SerializeField]
	[MinMaxSlider(0, 1)]
	public Vector2 CR_TopCurveVerticalScale_MinMax;
	[SerializeField]
	[MinMaxSlider(0, 1)]
	public Vector2 CR_BottomCurveVerticalScale_MinMax;

	[Header("\"Minables\" Parameters")]
	public FO_MinableVoxelManager Prefab_MinableObject_Default;
	public FO_MinableVoxel Prefab_MinableVoxel_Default;

	public FO_MinableVoxelMesh Prefab_MinableMesh;

	public Material MinableVoxelTransitionMaterial;
	public List<FO_MinableVoxelGameData> VoxelGameData;
	public float DragRegisterDistance = 25f;
	public Color StandardColor = Color.white;
	public Color HighlightColor = Color.white;
	public Color FadeColor = Color.black;

	[SerializeField]
	[MinMaxSlider(0, 10)]
	public Vector2 ConnectionPair_Normal_MinMax = new Vector2(1, 5);
	[SerializeField]
	[MinMaxSlider(0, 10)]
	public Vector2 ConnectionPair_Width_MinMax = new Vector2(0, 5);
	public float ConnectionPair_minPartSpacing = 4;
	public float ConnectionPair_expansionRangeMin = 0.5f;
	public float ConnectionPair_expansionRangeMax = 3f;
	public float ConnectionPair_baseBezierNormalLength = 0.25f;
	public float ConnectionPair_maxBezierNormalLength = 0.5f;

	[Header("Ship Construction Parameters")]
	public int NumColorsPerTexture = 32;
	public float Engine_PG_FadeDistance = 0.5f;
	public float Engine_PG_FlatDistance = 0.25f;
	public float Engine_PG_MinHeight = 0.5f;
	public float Engine_PG_MaxHeight = 1.5f;
	[Header("Submesh Parameters")]
	[SerializeField] private List<FO_PG_SubmeshSetup> SubmeshSetups = new List<FO_PG_SubmeshSetup>();

	#endregion


	#region Ship Movement Parameters

	[Header("Ship Movement Parameters")]
	public float Ship_MaxDecelerationTime = 1.5f;
	public float Ship_MaxAngularDecelerationTime = 0.5f;
	public float Ship_Speed_MinMax = 50;
	public float Ship_Speed_Max = 1000;
	public float Ship_RotationSpeed_Max = 90;
	public float Ship_RotationSpeed_MinMax = 10;

	#endregion

	#region Private Instance Variables

	static FO_GameData _instance = null;

	#endregion

	#region Public Static Functions

	/// <summary>
	/// In play mode returns the instance set by Awake; only in edit mode, with none set, does it
	/// search the scene.
	/// </summary>
	public static FO_GameData Instance {
		get {


			if (_instance != null) {
				return _instance;
			}

			// during edit mode, we're not guaranteed a singleton. 
			if (Application.isEditor && !Application.isPlaying && _instance == null)
			{
				_instance = FindObjectOfType<FO_GameData>();
			}

			return _instance;
		}
	}

	public static bool IsInitialized {
		get { return _instance != null; }
	}

	/// <summary>
	/// Maps each configuration to its material array in the part type's setup; an unlisted
	/// configuration returns null.
	/// </summary>
	public static Material[] GetSubmeshMaterialsSetup(FO_PG_PartType partType, FO_PartConfiguration configuration)
	{
		FO_PG_SubmeshSetup setup = FindSubmeshSetup(partType);
		switch (configuration)
		{
			case FO_PartConfiguration.Build:
				return setup.BuildConfig_Materials;
			case FO_PartConfiguration.Build_Selected:
				return setup.BuildConfigSelected_Materials;
			case FO_PartConfiguration.Build_Transparent:
				return setup.BuildConfigTransparent_Materials;
			case FO_PartConfiguration.Travel:
				return setup.TravelConfig_Materials;
			case FO_PartConfiguration.Build_Ghost:
				return setup.BuildConfigGhost_Materials;
			case FO_PartConfiguration.Build_ErrorState:
				return setup.BuildConfig_ErrorState_Materials;
			case FO_PartConfiguration.Build_ErrorState_Selected:
				return setup.BuildConfig_ErrorState_Selected_Materials;
			case FO_PartConfiguration.Build_MouseOverHighlight:
				return setup.BuildConfigMouseOver_Materials;
			default:
				return null;

		}


	}

	/// <summary>
	/// Travel and Build both use the travel visibility flags; every other configuration uses the
	/// build flags.
	/// </summary>
	public static bool[] GetSubmeshsSetup(FO_PG_PartType partType, FO_PartConfiguration configuration)
	{
		FO_PG_SubmeshSetup setup = FindSubmeshSetup(partType);
		switch (configuration)
		{
			case FO_PartConfiguration.Travel:
			case FO_PartConfiguration.Build:
				return setup.TravelConfig_VisibleMeshes;
			default:
				return setup.BuildConfig_VisibleMeshes;

		}

	}

	#region Helper Functions

	/// <summary>
	/// Linear search returning the first setup for the part type; with none, it logs an error and
	/// returns null.
	/// </summary>
	static FO_PG_SubmeshSetup FindSubmeshSetup(FO_PG_PartType partType)
	{
		foreach (FO_PG_SubmeshSetup setup in Instance.SubmeshSetups)
		{
			if (setup.PartType == partType)
			{
				return setup;
			}

		}
		Debug.LogError("Unable to find Submesh Setup for " + partType);
		return null;
	}

	#endregion


	/// <summary>
	/// Returns the first entry with the voxel type, or null when the list has none.
	/// </summary>
	public static FO_MinableVoxelGameData GetVoxelGameData(FO_MinableVoxelType voxelType)
	{

		foreach (FO_MinableVoxelGameData data in Instance.VoxelGameData)
		{
			if (data.VoxelType == voxelType)
			{
				return data;
			}
		}

		return null;
	}

	#endregion

	#region Component Lifecycle

	/// <summary>
	/// A second game data object destroys its GameObject and leaves the first as the instance.
	/// </summary>
	void Awake()
	{
		if (IsInitialized)
		{
			Destroy(gameObject);
		}
		else
		{
			_instance = this;
		}
	}


	#endregion

	#region Asset Functions

	/// <summary>
	/// Needs an exact match on both base sizes and returns the first such prefab, or null.
	/// </summary>
	internal FO_EngineCore GetCorePrefab(int sizeX, int sizeZ)
	{
		foreach(FO_EngineCore engine in Prefabs_EngineCores)
		{
			if(engine.BaseSizeX == sizeX && engine.BaseSizeZ == sizeZ)
			{
				
				return engine;
			}
		}

		return null;
	}

	internal FO_Weapon GetWeaponPrefab(FO_ShipComponentType weaponType, int sizeX, int sizeZ)
	{
		FO_Weapon[] prefabs = GetWeaponPrefabs(weaponType);

		foreach( FO_Weapon weaponPrefab in prefabs)
		{
			if(weaponPrefab.BaseSizeX == sizeX && weaponPrefab.BaseSizeZ == sizeZ)
			{
				return weaponPrefab;
			}
		}

		return null;
	}


    /// <summary>
    /// Tractor and laser beams have their own arrays; every other type falls back to the laser
    /// blasters.
    /// </summary>
    private FO_Weapon[] GetWeaponPrefabs(FO_ShipComponentType weaponType)
    {
        switch (weaponType)
        {
            case FO_ShipComponentType.Tractor_Beam:
                return Prefab_TractorBeams;
            case FO_ShipComponentType.Laser_Beam:
                return Prefab_LaserBeams;
            default:
                return Prefab_LaserBlasters;
        }
    }


	/// <summary>
	/// Engines look up core prefabs and the three weapon types look up weapon prefabs by size; any
	/// other type returns null.
	/// </summary>
	internal FO_ShipComponent GetComponentPrefab(FO_ShipComponentType type, int sizeX, int sizeZ)
	{
		switch (type)
		{
			case FO_ShipComponentType.Engine:
				return GetCorePrefab(sizeX, sizeZ);
			case FO_ShipComponentType.Laser_Beam:
			case FO_ShipComponentType.Laser_Blaster:
			case FO_ShipComponentType.Tractor_Beam:
				return GetWeaponPrefab(type, sizeX, sizeZ);
		}

		return null;
	}

	#endregion
}
