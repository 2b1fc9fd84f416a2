/*
 * Collects the FO_MinableVoxelManager components under this object into a static list shared by
 * every manager instance, initializes each of them in Start, and enlarges them once on the first
 * Update, so Initialize always sees the unscaled transforms.
 */
using System.Collections.Generic;
using UnityEngine;

public class FO_AsteroidManager : MonoBehaviour {
    public static List<FO_MinableVoxelManager> MinableAsteroids = new List<FO_MinableVoxelManager>();

    private bool _initialized;
    // This manager's own asteroids: each manager initializes and scales only its children.
    private FO_MinableVoxelManager[] _asteroids;
    private void Awake() {
        _asteroids = GetComponentsInChildren<FO_MinableVoxelManager>();
        MinableAsteroids.AddRange(_asteroids);
    }

    private void Start() {
        foreach (FO_MinableVoxelManager asteroid in _asteroids) {
            asteroid.Initialize();   
        }
    }

    private void Update() {
        if (!_initialized) {
            _initialized = true;

            foreach (FO_MinableVoxelManager asteroid in _asteroids) {
                // A local scale of (1,1,1) becomes (20,20,20); the flag above keeps this from
                // repeating on every frame.
                asteroid.transform.localScale = asteroid.transform.localScale * 20f;
            }
        }
    }
}
