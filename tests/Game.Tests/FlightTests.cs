using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Flight from the start: keys and mouse through the host, the game camera, the floating origin, the energy
/// modes on the HUD, and the exit menu.
/// </summary>
public class FlightTests : SceneTest
{
    static FO_Ship Ship { get { return Instance.ActiveShip; } }

    static string Text(string name) { return Find(name).GetComponent<Text>().text; }

    static float Fill(string name) { return Find(name).GetComponent<Image>().fillAmount; }

    [Fact]
    public void Fly_WHeldMovesForward_ShipBrakesAfterRelease()
    {
        Frames(60);
        FO_Ship ship = Ship;
        Transform camera = Find("GameCamera").transform;

        Run("hold W", "frames 30");
        float speedHeld = Vector3.Dot(ship.ShipRigidBody.velocity, ship.transform.forward);
        Assert.True(speedHeld > 5f, "forward speed " + speedHeld);
        // The engine cores' thrusters follow the throttle, and the G-force effect follows the accelerating ship.
        Assert.Contains(ship.GetComponentsInChildren<FO_ThrusterController>(), c => c.Throttle > 0f);
        GameObject gForce = Find("GForceEffect");
        Assert.True((gForce.transform.position - ship.transform.position).magnitude < 0.01f);
        Assert.True(gForce.GetComponent<FO_VisualEffect_GForce>().Get("_effectBase") is MeshRenderer shell
            && shell.material.GetColor("_TintColor").a > 0f);

        // Held on, the engines carry the ship well past the speed the gravity device alone guarantees in this mode.
        Run("frames 90");
        float topSpeed = Vector3.Dot(ship.ShipRigidBody.velocity, ship.transform.forward);
        float guaranteed = FO_GameData.Instance.Ship_Speed_MinMax * ship.Energy.Engine / ship.MaxEnergy.Engine;
        Assert.True(topSpeed > guaranteed * 2f, "top speed " + topSpeed + ", guaranteed " + guaranteed);

        Run("release W", "frames 30");
        Vector3 position = ship.transform.position - GameScene.ShipStart;
        Assert.True(position.z > 5f && Mathf.Abs(position.x) < 1f, "position " + position);
        float speedAfter = Vector3.Dot(ship.ShipRigidBody.velocity, ship.transform.forward);
        Assert.True(speedAfter < topSpeed * 0.5f, "speed after release " + speedAfter);
        // The camera stays over the ship's shoulder, behind it at the scene's offset.
        Assert.Equal(GameScene.CameraOffset.magnitude, (camera.position - ship.transform.position).magnitude, 0);
        Assert.True(camera.position.z < ship.transform.position.z);

        // S has no engine behind it: the gravity device backs the ship off at its own pace.
        Run("frames 60", "hold S", "frames 30", "release S");
        float speedBack = -Vector3.Dot(ship.ShipRigidBody.velocity, ship.transform.forward);
        Assert.InRange(speedBack, 1f, guaranteed * 0.5f);
        Assert.Empty(Errors);
    }

    [Fact]
    public void Fly_WReleased_ShipComesToRestAndGForceFades()
    {
        Frames(60);
        Run("hold W", "frames 30", "release W", "frames 300");
        Assert.True(Ship.ShipRigidBody.velocity.magnitude < 0.01f, "velocity " + Ship.ShipRigidBody.velocity);
        Assert.True(Find("GForceEffect").GetComponent<FO_VisualEffect_GForce>().Get("_effectBase") is MeshRenderer shell
            && shell.material.GetColor("_TintColor").a < 0.01f);
    }

    [Fact]
    public void Aim_MouseRightOfCentre_TurnsShipRight()
    {
        Frames(60);
        Run("mouse 1600 540", "frames 60");
        Vector3 forward = Ship.transform.forward;
        Assert.True(forward.x > 0.1f, "forward " + forward);
        Assert.True(Mathf.Abs(forward.y) < 0.05f, "forward " + forward);
    }

    /// <summary>Two engine cores splayed left and right as the movement evaluation reads them (force, energy), sized to
    /// the player's ship's engine budget: alone each needs 10 times its energy from the gravity device to cancel its
    /// sideways push; together the pushes cancel and the pair needs 2 of the budget's 11.5.</summary>
    static List<FO_EngineCore> SplayedCores(FO_Ship ship, out FO_GravityDeviceData device)
    {
        float energy = ship.MaxEnergy.Engine / 11.5f;
        device = new FO_GravityDeviceData(8f, 8f, 10f * energy);
        List<FO_EngineCore> cores = new List<FO_EngineCore>();
        foreach (float side in new[] { 4f, -4f })
        {
            GameObject go = new GameObject("Core");
            go.SetActive(false);
            FO_EngineCore core = go.AddComponent<FO_EngineCore>();
            core.CalculatedForce = new Vector3(side, 0f, 100f);
            core.EnergyRequired_Thrust = energy;
            cores.Add(core);
        }
        return cores;
    }

    static List<FO_ShipMovementEvaluation.ThrusterEvalution> Singles(List<FO_EngineCore> cores)
    {
        return cores.Select(c => new FO_ShipMovementEvaluation.ThrusterEvalution(c)).ToList();
    }

    [Fact]
    public void MovementEvaluation_SplayedPairWithinBudget_BothPushFully()
    {
        FO_Ship ship = ReadyPlayerShip();
        List<FO_EngineCore> cores = SplayedCores(ship, out FO_GravityDeviceData device);
        FO_ShipMovementEvaluation forward = FO_ShipMovementEvaluation.EvaluateForce(ship, device, Vector3.forward, Singles(cores), cores);
        Assert.Equal(200f, forward.Force, 1);
    }

    [Fact]
    public void MovementEvaluation_UsagesNameTheirCores()
    {
        FO_Ship ship = ReadyPlayerShip();
        List<FO_EngineCore> cores = SplayedCores(ship, out FO_GravityDeviceData device);
        FO_ShipMovementEvaluation forward = FO_ShipMovementEvaluation.EvaluateForce(ship, device, Vector3.forward, Singles(cores), cores);
        FO_ShipMovementEvaluation turn = FO_ShipMovementEvaluation.EvaluateTorque(ship, device, Vector3.up, Singles(cores), cores);
        Assert.Equal(cores, forward.ThrusterUsage.Select(u => u.Core));
        // Neither core turns the ship: unused, each still names its core.
        Assert.Equal(cores, turn.ThrusterUsage.Select(u => u.Core));
    }

    [Fact]
    public void FloatingOrigin_ShipPast2000_ShiftsShipAsteroidsAndEnemiesBack()
    {
        for (int i = 0; i < 600 && Instance.Enemies.Count == 0; i++)
            Frames(1);
        Vector3 far = new Vector3(1800f, 0f, 900f);
        Ship.transform.position = far;
        GameObject[] asteroids = Object.FindObjectsOfType<FO_MinableVoxelManager>().Select(a => a.gameObject).ToArray();
        Vector3[] before = asteroids.Select(a => a.transform.position).ToArray();
        Transform enemy = Instance.Enemies[0].transform;
        Transform region = Find("Region").transform;
        Vector3 enemyFromRegion = enemy.position - region.position;
        Vector3 enemyFromShip = enemy.position - far;

        Frames(1);
        Vector3 offset = Ship.transform.position - far;
        Assert.True(Ship.transform.position.magnitude < 1f, "ship at " + Ship.transform.position);
        Assert.NotEmpty(asteroids);
        for (int i = 0; i < asteroids.Length; i++)
            Assert.True((asteroids[i].transform.position - before[i] - offset).magnitude < 0.5f,
                asteroids[i].name + " moved by " + (asteroids[i].transform.position - before[i]) + ", ship by " + offset);
        Assert.True((Find("Base").transform.position - (GameScene.BasePosition + offset)).magnitude < 0.5f);
        // An enemy moves once, with the region it sits in: it keeps its place relative to both (up to a frame's flight).
        Assert.True((enemy.position - region.position - enemyFromRegion).magnitude < 5f, "enemy from region " + (enemy.position - region.position));
        Assert.True((enemy.position - Ship.transform.position - enemyFromShip).magnitude < 5f, "enemy from ship " + (enemy.position - Ship.transform.position));
    }

    [Fact]
    public void EnergyMode_PickCombat_ChangesModeTextBarsAndWeaponSlots()
    {
        Frames(60);
        Assert.Equal("Mining", Text("EnergyModeText"));
        Assert.Equal("Laser Beam", Text("LMB_Text"));
        Assert.Equal("Tractor Beam", Text("RMB_Text"));
        float engines = Fill("EnginesBar");

        Run("mouse Button_Combat", "press Mouse0", "frames 1");
        Assert.Equal("Combat", Text("EnergyModeText"));
        Assert.NotEqual(engines, Fill("EnginesBar"));
        Assert.Equal(Ship.Energy.Engine_Normalized, Fill("EnginesBar"), 3);
        Assert.Equal(Ship.Energy.Shields_Normalized, Fill("ShieldBar"), 3);
        Assert.Equal("Laser Blaster", Text("LMB_Text"));
        Assert.Equal("Laser Beam", Text("RMB_Text"));
    }

    [Fact]
    public void ExitMenu_EscapeInSpaceOpens_ResumeCloses_DockedEscapeDoesNot()
    {
        Frames(30);
        GameObject panel = Find("ExitMenuPanel");
        Run("press Escape");
        Assert.True(panel.activeSelf);

        // While the menu is open the ship keeps its heading whatever the mouse does.
        Run("mouse 1800 900", "frames 30");
        Assert.True(Vector3.Angle(Vector3.forward, Ship.transform.forward) < 0.5f);

        Run("mouse Button_Resume", "press Mouse0", "frames 1");
        Assert.False(panel.activeSelf);

        // Fly into the base's access area and dock with F, as the player does.
        Run("mouse 960 540", "hold W", "frames 70", "release W", "frames 90", "press F", "frames 2");
        Assert.True(Instance.IsInBase);
        Assert.True(Find("BuilderCamera").activeSelf);
        Assert.False(Find("GameCamera").activeSelf);
        Run("press Escape", "frames 1");
        Assert.False(panel.activeSelf);
    }
}
