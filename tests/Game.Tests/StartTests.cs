/*
 * Runs the host-built scene for 600 frames, then checks that no errors were logged, the player
 * ship is active with parts, every asteroid has voxels, and the health bar's fill matches the
 * ship's normalized health to 3 decimals.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The start: the scene the host builds runs on its own.</summary>
public class StartTests : SceneTest
{
    [Fact]
    public void Scene_RunsTenSeconds()
    {
        Frames(600);
        Assert.Empty(Errors);
        FO_Ship ship = Instance.ActiveShip;
        Assert.NotNull(ship);
        Assert.True(ship.gameObject.activeInHierarchy);
        Assert.True(ship.PartManager.Parts.Count > 0);
        FO_MinableVoxelManager[] asteroids = Object.FindObjectsOfType<FO_MinableVoxelManager>();
        Assert.NotEmpty(asteroids);
        Assert.All(asteroids, a => Assert.NotEmpty(a.GetComponentsInChildren<FO_MinableVoxel>()));
        Assert.Equal(ship.NormalizedHealth, Find("HealthBar").GetComponent<Image>().fillAmount, 3);
        Assert.Contains("HealthBar", Run("show"));
    }
}
