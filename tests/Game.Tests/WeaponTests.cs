using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Weapons, damage, destruction and sound, driven through the scene the host builds.</summary>
public class WeaponTests : SceneTest
{
    /// <summary>Puts a 1x1 laser blaster on the ship's most forward-facing free grid, as the builder does, and lets the
    /// energy manager answer the update request the builder throws after a change.</summary>
    static FO_Weapon AddBlaster(FO_Ship ship)
    {
        FO_Weapon prefab = GamePrefabs.LaserBlasters[0];
        IEnumerable<FO_ComponentManager> managers = ship.PartManager.Parts.SelectMany(p => p.ComponentManagers)
            .OrderByDescending(m => Vector3.Dot(m.Connection.WorldNormal, ship.transform.forward));
        foreach (FO_ComponentManager manager in managers)
        {
            List<FO_ComponentPlacementOption> options = manager.Grid.FindAvailableAreas(prefab);
            if (options.Count == 0) continue;
            FO_Weapon blaster = Object.Instantiate(prefab);
            manager.AddComponent(blaster, options[0]);
            manager.UpdateVisuals();
            ship.RegisterComponents();
            CX_EventSystem.ThrowEvent(new FO_Event_RequestEnergyUpdate());
            return blaster;
        }
        Assert.Fail("no room for a blaster");
        return null;
    }

    /// <summary>Picks an energy mode with its HUD entry (Mining, Combat or Travel), which sets the weapons of both mouse buttons.</summary>
    static void SelectMode(string mode)
    {
        Run("mouse Button_" + mode, "press Mouse0");
        Frames(90); // shots fired by the click run out of range
    }

    [Fact]
    public void Beam_HeldOnEnemy_LowersItsHealth()
    {
        FO_Ship ship = ReadyPlayerShip();
        SelectMode("Mining");
        FO_Weapon beam = ship.Weapons.First(w => w.ComponentType == FO_ShipComponentType.Laser_Beam);
        FO_EnemyShip enemy = PlaceEnemy(beam.transform.position + ship.transform.forward * 40f);
        float before = enemy.NormalizedHealth;
        AimAt(enemy.transform.position);
        Run("hold Mouse0", "frames 30");
        Assert.True(enemy.NormalizedHealth < before, "health " + enemy.NormalizedHealth);
        // The beam's visual starts where the weapon casts its ray and points at what it hits.
        Transform visual = beam.GetComponentInChildren<CX_VisualEffect_Beam>().transform;
        Assert.True(Vector3.Angle(visual.forward, enemy.transform.position - visual.position) < 5f, "beam turned " + visual.eulerAngles);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void Blaster_ShotDamagesShipInPath_NotItsOwn()
    {
        FO_Ship ship = ReadyPlayerShip();
        FO_Weapon blaster = ship.Weapons.FirstOrDefault(w => w.ComponentType == FO_ShipComponentType.Laser_Blaster) ?? AddBlaster(ship);
        SelectMode("Combat");
        // Beyond the ship's centre as seen from the blaster: the shots cross the firing ship's own hull on their way.
        Vector3 across = ship.Bounds.center - blaster.transform.position;
        FO_EnemyShip enemy = PlaceEnemy(blaster.transform.position + across * 2.5f);
        Frames(2); // its first move forward has ended and it has braked to rest
        float before = enemy.NormalizedHealth;
        AimAt(enemy.transform.position);
        Run("press Mouse0");
        Assert.NotEmpty(Object.FindObjectsOfType<FO_Projectile>());
        Frames(90); // longer than a shot takes to cover the weapon's range
        Assert.True(enemy.NormalizedHealth < before, "enemy health " + enemy.NormalizedHealth);
        Assert.Equal(1f, ship.NormalizedHealth);
        Assert.Empty(Object.FindObjectsOfType<FO_Projectile>());
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void DestroyedEnemy_LeavesFreeParts()
    {
        ReadyPlayerShip();
        FO_EnemyShip enemy = PlaceEnemy(new Vector3(0f, 0f, 80f), 4);
        Assert.Contains(enemy, Instance.Enemies);
        FO_DestructionManager destruction = enemy.GetComponentInChildren<FO_DestructionManager>();
        enemy.InflictDamage(1000f);
        Frames(1);
        Assert.True(enemy == null);
        Assert.DoesNotContain(enemy, Instance.Enemies);
        Assert.NotEmpty(Instance.FreeParts);
        Assert.All(Instance.FreeParts, p => Assert.NotNull(p.GetComponent<Rigidbody>()));
        Assert.True(destruction != null);
        Frames(180);
        Assert.True(destruction == null);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void PlayerDeath_RebuildsSceneWithNewShip()
    {
        FO_Ship ship = ReadyPlayerShip();
        // Damage equal to the hull leaves it at exactly 0, which destroys the ship.
        ship.InflictDamage((float)ship.Get("_totalHullHealth"));
        Frames(10);
        Assert.True(ship == null);
        FO_Ship newShip = Instance.ActiveShip;
        Assert.True(newShip != null);
        Assert.True(newShip.gameObject.activeInHierarchy);
        Assert.Equal(1f, newShip.NormalizedHealth);
        Frames(300);
        Assert.NotEmpty(Instance.ActiveShip.Weapons);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void PlayedProfile_SourcesReturnToPool()
    {
        ReadyPlayerShip();
        FO_AudioManager_SFX audio = FO_AudioManager_SFX.Instance;
        FO_AudioProfile profile = audio.Audio_ShipCollision_Profiles[0];
        Transform at = new GameObject("SoundSpot").transform; // a place no other sound plays at
        HashSet<FO_AudioSource_SFX> busy = new HashSet<FO_AudioSource_SFX>(audio.GetComponentsInChildren<FO_AudioSource_SFX>().Where(s => s.IsPlaying));
        audio.Play(profile, at);
        FO_AudioSource_SFX[] playing = audio.GetComponentsInChildren<FO_AudioSource_SFX>().Where(s => s.IsPlaying && !busy.Contains(s)).ToArray();
        Assert.Equal(2, playing.Length); // the start clip and the clip played while active
        float length = Mathf.Max(profile.PlayOnStart.Clip.length, profile.PlayWhileActive.Clip.length) / profile.PlayWhileActive.PitchRange.x;
        Frames(Mathf.CeilToInt(length * 60f) + 2);
        // Back in the pool, unless another sound of the running game (an enemy's shot) took it since.
        List<FO_AudioSource_SFX> available = (List<FO_AudioSource_SFX>)audio.Get("_available");
        Assert.All(playing, s => Assert.True(available.Contains(s) || s.IsPlaying));
        Assert.False(((System.Collections.IDictionary)audio.Get("_inUse")).Contains(at));
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }
}
