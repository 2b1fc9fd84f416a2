/*
 * Spawns enemy ships around the active region whenever the shared instance data lists no enemies
 * while a player ship exists. Update polls each frame and starts a coroutine that builds ships
 * half a second apart. Each ship is placed on the region's spawn sphere, given travel materials
 * and the enemy layer, and parented under this manager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FO_ActorManager : MonoBehaviour
{

    [SerializeField]
    private FO_Region _activeRegion;

    [SerializeField]
    private FO_EnemyShipBuilder _enemyBuilder;

    [SerializeField]
    private int _maxSpawnCount = 5;

    [SerializeField]
    private LayerMask _enemyLayer = new LayerMask();

    /// <summary>
    /// Held true for the whole coroutine, including the pause after the last ship, so a wave of 3
    /// blocks new waves for about 1.5 seconds.
    /// </summary>
    private bool _isSpawning;
    private bool _isGenerating;

    private List<FO_Ship> _queuedShips = new List<FO_Ship>();

    private void Update()
    {
        if (FO_InstanceData.Instance.ActiveShip != null)
        {
            UpdatePlayerShip();
        }

        UpdateEnemyCount();
    }

    private void UpdatePlayerShip()
    {

    }
    
    private void UpdateEnemyCount()
    {
        if(_isSpawning)
        {
            return;
        }

        if (FO_InstanceData.Instance.Enemies.Count == 0 && _enemyBuilder.IsReady() && FO_InstanceData.Instance.ActiveShip != null)
        {
            Vector3 shipPos = FO_InstanceData.Instance.ActiveShip.transform.position;
            // 1 to _maxSpawnCount ships are spawned (the int Range excludes its max). shipPos is passed in but not used.
            StartCoroutine(SpawnEnemiesOverTime(shipPos, UnityEngine.Random.Range(1, _maxSpawnCount + 1)));
        }
    }

    private IEnumerator SpawnEnemiesOverTime(Vector3 playerPos, int numShips)
    {
        _isSpawning = true;
        for(int i = 0; i < numShips; i++)
        {
            SpawnEnemy(_activeRegion.transform.position + UnityEngine.Random.onUnitSphere * _activeRegion.SpawnRadius);
            yield return new WaitForSeconds(0.5f);
        }
        _isSpawning = false;
    }

    private void SpawnEnemy(Vector3 position)
    {
        FO_EnemyShip newEnemy = _enemyBuilder.GenerateShip();
        // A null from the builder skips that ship, so a wave can end up with fewer than numShips
        // ships.
        if (newEnemy == null)
        {
            return;
        }

        newEnemy.SetRegion(_activeRegion);

        newEnemy.SetMaterialMode(FO_PartConfiguration.Travel);
        newEnemy.gameObject.SetLayer(_enemyLayer.GetSingleLayer(), true);
        newEnemy.transform.position = position;
        newEnemy.transform.SetParent(transform);        
    }
}
