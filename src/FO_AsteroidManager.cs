using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gathers child minable asteroids into a static list shared by every instance and across scene
/// loads.
/// </summary>
public class FO_AsteroidManager : MonoBehaviour {
    public static List<FO_MinableVoxelManager> MinableAsteroids = new List<FO_MinableVoxelManager>();

    private bool _initialized;
    private void Awake() {
        MinableAsteroids.AddRange(GetComponentsInChildren<FO_MinableVoxelManager>());
    }

    private void Start() {
        foreach (FO_MinableVoxelManager asteroid in MinableAsteroids) {
            asteroid.Initialize();   
        }
    }

    /// <summary>
    /// Scaling by 20 happens once, on the first frame after every asteroid has been initialized in
    /// Start.
    /// </summary>
    private void Update() {
        if (!_initialized) {
            _initialized = true;

            foreach (FO_MinableVoxelManager asteroid in MinableAsteroids) {
                asteroid.transform.localScale = asteroid.transform.localScale * 20f;
            }
        }
    }
}
