/*
 * Holds game-wide runtime state as a single scene object: the active ship and bases, a resource
 * count, and lists of free parts, enemies and freight vessels that Register and Unregister
 * maintain. Awake takes physics stepping away from Unity, and Update then advances the simulation
 * by the frame's delta time, once per frame. When the player-ship-destroyed event fires while this
 * object is enabled, the scene at build index 0 is unloaded and loaded again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FO_InstanceData : MonoBehaviour
{
    #region GAME_OBJECT
    // PUBLIC
    // PRIVATE
    // PROTECTED
    #endregion

    #region FIELDS
    // PUBLIC
    public FO_Ship ActiveShip;
    public FO_PlayerBase ActiveBase;
    public FO_PlayerBase ClosestBase;
    public int TEMP_NumResources;

    public List<FO_PG_ShipPart> FreeParts = new List<FO_PG_ShipPart>();
    public List<FO_EnemyShip> Enemies = new List<FO_EnemyShip>();
    public List<FO_FreightVessel> FreightVessels = new List<FO_FreightVessel>();

    // PRIVATE
    // PROTECTED
    #region STATIC
    private static FO_InstanceData _instance = null;
    #endregion
    #endregion

    #region PROPERTIES
    // PUBLIC
    public bool IsInBase { get { return ActiveShip == null; } }

    // PRIVATE
    // PROTECTED
    #region STATIC
    public static FO_InstanceData Instance
    {
        get
        {
            if (Application.isEditor && !Application.isPlaying && _instance == null)
            {
                _instance = FindObjectOfType<FO_InstanceData>();
            }
            return _instance;
        }
    }
    public static bool IsInitialized
    {
        get
        {
            return _instance != null;
        }
    }
    #endregion
    #endregion

    #region METHODS
    // PUBLIC
    // PRIVATE
    private void OnEnable()
    {
        // Registered in OnEnable and removed in OnDisable, so a disabled or destroyed instance no
        // longer reacts to the event.
        CX_EventSystem.Register<FO_Event_PlayerShipDestroyed>(OnPlayerShipDestroyed);
    }
    private void OnDisable()
    {
        CX_EventSystem.Remove<FO_Event_PlayerShipDestroyed>(OnPlayerShipDestroyed);
    }
    private void Awake()
    {
        if (IsInitialized)
        {
            Destroy( gameObject );
            return;
        }
        _instance = this;

        // With automatic simulation off, physics moves only through the Physics.Simulate call in
        // Update; at the 60 frame target each step is about 0.0167 s, and longer when frames drop.
        Physics.autoSimulation = false;
        Application.targetFrameRate = 60;
    }
    private void Update()
    {
        Physics.Simulate( Time.deltaTime );
    }

    // PROTECTED
    #region EVENT_CALLBACKS

    internal void Register( FO_EnemyShip enemy )
    {
        // Duplicates are ignored, so registering the same object twice leaves one entry;
        // Unregister on an absent object does nothing.
        if (!Enemies.Contains( enemy ))
            Enemies.Add( enemy );
    }

    internal void Unregister( FO_EnemyShip enemy )
    {
        Enemies.Remove( enemy );
    }

    private void OnPlayerShipDestroyed( FO_Event_PlayerShipDestroyed eventData )
    {
        // Unloads and reloads the scene at build index 0, both asynchronously, without waiting for
        // either to finish.
        SceneManager.UnloadSceneAsync(0);
        SceneManager.LoadSceneAsync(0);
    }

    internal void Register( FO_FreightVessel vessel )
    {
        if (!FreightVessels.Contains( vessel ))
            FreightVessels.Add( vessel );
    }

    internal void Unregister( FO_FreightVessel vessel )
    {
        FreightVessels.Remove( vessel );
    }

    /// <summary>
    /// True if any registered enemy targets the active ship. With no active ship (docked), none
    /// does.
    /// </summary>
    internal bool IsPlayerTargeted()
    {
        foreach (var enemy in Enemies)
        {
            if (ActiveShip != null && enemy.TargetedShip == ActiveShip)
                return true;
        }
        return false;
    }
    #endregion
    #endregion
}

public class FO_Event_PlayerShipDestroyed : CX_Event
{
    public FO_Event_PlayerShipDestroyed() : base() { }
}
