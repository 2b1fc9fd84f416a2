/*
 * Holds a region's inspector-set ID, radius and spawn radius, each exposed as a read-only
 * property. Both radii default to 5000.
 */
using UnityEngine;

/// <summary>
/// Region for spawning ships and asteroids.
/// </summary>
public class FO_Region : MonoBehaviour
{
    // Structure

    #region Fields ------------------------------------------------------------
    #region SerializeField
    [SerializeField] private int _ID;
    [SerializeField] private float _radius = 5000.0f;
    [SerializeField] private float _spawnRadius = 5000.0f;
    #endregion
    #region Properties
    public int ID
    {
        get { return _ID; }
    }

    public float Radius
    {
        get { return _radius; }
    }

    public float SpawnRadius
    {
        get { return _spawnRadius; }
    }
    #endregion
    #endregion
}
