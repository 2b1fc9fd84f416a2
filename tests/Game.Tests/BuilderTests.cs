/*
 * Drives the game scene through command strings such as "press F", "hold Mouse0" or "frames 10"
 * and checks the base's builder after each step. Most tests first call Dock. Dock waits for the
 * seeded ship and the inventory, moves the ship into a base's access area, docks it and stores the
 * ship in _ship, which every other helper then reads. Forge opens the inventory if it is closed
 * and forges the chosen entry. DragEntry and SnapToCentre move pieces by stepping the mouse across
 * world points that Mouse turns into screen pixels. Each test ends by asserting that Errors is
 * empty.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The base and its ship builder: dock, inventory and forge, parts, components, connections, sliders, camera.</summary>
public class BuilderTests : SceneTest
{
    /// <summary>
    /// Set only by Dock from Instance.ActiveShip, so helpers and asserts that read it need Dock to
    /// have run first in the same test.
    /// </summary>
    FO_Ship _ship;

    /// <summary>Lets the ship finish building, puts it in the access area of the base (or another one) and docks with F.</summary>
    void Dock(GameObject at = null)
    {
        // Part generation runs on worker threads: wait for the seeded ship and the inventory's stock-taking.
        Until(() => !Find("ShipSeeder").GetComponent<ShipSeeder>().enabled && (bool)FO_Inventory.Instance.Get("_isInitialized"));
        // Read only after the wait above, so it is the seeded ship and not an earlier one.
        _ship = Instance.ActiveShip;
        // Off whole units, as a ship flown in stops anywhere.
        Vector3 access = (at ?? Find("Base")).transform.position + new Vector3(0f, 0f, -20.4f);
        // The rigidbody and the transform both get the new place, so the ship has moved whichever
        // of the two the game reads next.
        _ship.GetComponent<Rigidbody>().position = access;
        _ship.transform.position = access;
        Frames(2);
        // The "F" prompt must be showing before the key press, which proves the ship is inside the
        // access area.
        Assert.Equal("F", Find("ActiveMessageText").GetComponent<Text>().text);
        Run("press F", "frames 10");
    }

    /// <summary>
    /// Polls the condition up to 300 times with 5 frames between tries, so it waits at most 1500
    /// frames. The final assert runs the condition once more, which matters when the condition also
    /// assigns a variable, as in GhostClick_ConnectsPartsAndMirrors.
    /// </summary>
    static void Until(System.Func<bool> condition)
    {
        for (int i = 0; i < 300 && !condition(); i++) Frames(5);
        Assert.True(condition());
    }

    static string Mouse(Vector3 world)
    {
        // Only x and y of the screen point are used, and the depth is dropped. The invariant
        // culture keeps a "." decimal point, giving for example "mouse 640.5 360.25", whatever the
        // machine's locale.
        Vector3 s = Camera.main.WorldToScreenPoint(world);
        return "mouse " + s.x.ToString(CultureInfo.InvariantCulture) + " " + s.y.ToString(CultureInfo.InvariantCulture);
    }

    static string Mouse(Component ui)
    {
        // Points at the centre of the element's ScreenRect, which is already in screen pixels, so
        // no camera is needed.
        Rect r = ((RectTransform)ui.transform).ScreenRect;
        return "mouse " + r.center.x.ToString(CultureInfo.InvariantCulture) + " " + r.center.y.ToString(CultureInfo.InvariantCulture);
    }

    static FO_PartButton Entry(FO_ShipComponentType type)
    {
        // None picks the first part entry (PartDetails set). Any other type picks the component
        // entry of that type. First throws when no button matches, which fails the calling test.
        return Object.FindObjectsOfType<FO_PartButton>().First(b => type == FO_ShipComponentType.None
            ? b.PartDetails != null : b.ComponentDetails != null && b.ComponentDetails.ComponentType == type);
    }

    /// <summary>Opens the inventory, selects the entry and forges it count times.</summary>
    FO_PartButton Forge(FO_ShipComponentType type, int count)
    {
        // Plenty of resources, so cost never stops the loop below. One part forge costs 12, as
        // Forge_SpendsResourcesAndRaisesStack shows.
        Instance.TEMP_NumResources = 1000;
        // Checked first because "press I" toggles the panel, and a second press would close it.
        if (!FO_Inventory.Instance.IsOpen) Run("press I", "frames 3");
        FO_PartButton entry = Entry(type);
        // Hover the entry, click to select it, then rest on the Forge button. Each click below
        // forges one item, so a count of 0 only selects the entry.
        Run(Mouse(entry), "frames 2", "press Mouse0", "frames 2", Mouse(Find("Forge").transform), "frames 2");
        for (int i = 0; i < count; i++) Run("press Mouse0", "frames 2");
        return entry;
    }

    /// <summary>Holds the left button on an inventory entry and drags it to a world point in steps.</summary>
    void DragEntry(FO_PartButton entry, Vector3 from, Vector3 to)
    {
        // Press on the entry, then move onto the ship before waiting, so the drag is already in
        // progress while the new part builds.
        Run(Mouse(entry), "frames 2", "hold Mouse0", "frames 1", Mouse(from), "frames 2");
        // Parts are generated on worker threads, so the drag only goes on once every part reports
        // IsInitialized.
        Until(() => _ship.PartManager.Parts.All(p => p.IsInitialized));
        // Ten steps with i/10 running from 0.1 to 1.0, so the last step lands exactly on `to`.
        // Each step waits 3 frames so the builder follows the cursor.
        for (int i = 1; i <= 10; i++) Run(Mouse(Vector3.Lerp(from, to, i / 10f)), "frames 3");
        // Ten frames on the final point let the placement settle before the button is released.
        Run("frames 10", "release Mouse0", "frames 5");
    }

    [Fact]
    public void DockAndLeave_SwitchShipBaseAndCamera()
    {
        Dock();
        GameObject baseObject = Find("Base");
        Assert.True(Instance.IsInBase);
        Assert.Same(baseObject.GetComponent<FO_PlayerBase>(), Instance.ActiveBase);
        Assert.Same(_ship, Instance.ActiveBase.DockedShip.Ship);
        Assert.Equal("BuilderCamera", Camera.main.name);
        Assert.False(_ship.enabled);
        // Dock placed the ship 0.4 off a whole unit. After docking, the first part's z must be a
        // whole number to 3 decimals.
        Assert.Equal(Mathf.Round(_ship.PartManager.Parts[0].transform.position.z), _ship.PartManager.Parts[0].transform.position.z, 3);

        // F again undocks, so the ship, the game camera and ship control come back.
        Run("press F", "frames 10");
        Assert.Same(_ship, Instance.ActiveShip);
        Assert.Null(Instance.ActiveBase);
        Assert.Equal("GameCamera", Camera.main.name);
        Assert.True(_ship.enabled);
        // Holding W for 60 frames must build up more than 1 unit per second, which shows the ship
        // is steerable again.
        Run("hold W", "frames 60");
        Assert.True(_ship.GetComponent<Rigidbody>().velocity.magnitude > 1f);
        Assert.Empty(Errors);
    }

    [Fact]
    public void SecondBase_DocksAndLeavesThere()
    {
        // A second base, made after the first so it updates later in the frame.
        GameObject first = Find("Base");
        // The copy sits 300 units along x, so its access area is far from the first base's.
        GameObject second = Object.Instantiate(first, first.transform.position + new Vector3(300f, 0f, 0f), Quaternion.identity);
        Dock(second);
        // The active base must be the copy's component, not the first base's.
        Assert.Same(second.GetComponent<FO_PlayerBase>(), Instance.ActiveBase);

        Run("press F", "frames 10");
        Assert.Same(_ship, Instance.ActiveShip);
        Assert.Null(Instance.ActiveBase);
        Assert.Empty(Errors);
    }

    [Fact]
    public void Forge_SpendsResourcesAndRaisesStack()
    {
        Dock();
        Run("press I", "frames 3");
        Assert.True(FO_Inventory.Instance.IsOpen);
        FO_PartButton entry = Entry(FO_ShipComponentType.None);
        Run(Mouse(entry), "frames 2");
        Assert.True(Find("PreviewPanel").activeInHierarchy);
        // At least one enabled rotator shows the preview is spinning.
        Assert.True(Object.FindObjectsOfType<CX_RotatePerSecond>().Any(r => r.enabled));

        int stack = entry.NumberOfParts;
        Instance.TEMP_NumResources = 30;
        // Click to select, move to Forge, click once: one forge at a cost of 12 takes the
        // resources from 30 to 18.
        Run("press Mouse0", "frames 2", Mouse(Find("Forge").transform), "frames 2", "press Mouse0", "frames 2");
        Assert.Equal("12", Find("ResourceCostText").GetComponent<Text>().text);
        Assert.Equal(stack + 1, entry.NumberOfParts);
        Assert.Equal(18, Instance.TEMP_NumResources);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ForgeButton_FirstSetWhileHidden_KeepsItsColours()
    {
        Dock();
        // Out of base an entry picked in the inventory sets the hidden forge button (too few resources).
        Run("press F", "frames 5", "press I", "frames 3");
        Run(Mouse(Entry(FO_ShipComponentType.None)), "frames 2", "press Mouse0", "frames 2", "press I", "frames 3");
        Dock();
        // A count of 0 reopens the inventory and selects the entry without forging, so the forge
        // button shows again.
        Forge(FO_ShipComponentType.None, 0);
        Button forge = Find("Forge").GetComponent<Button>();
        Assert.True(forge.gameObject.activeInHierarchy);
        // The pressed colour must still be the default one, so setting the button while it was
        // hidden must not have changed its colours.
        Assert.Equal(ColorBlock.defaultColorBlock.pressedColor, forge.colors.pressedColor);
        Assert.Empty(Errors);
    }

    [Fact]
    public void PartDraggedOffCentre_IsAddedWithMirror()
    {
        Dock();
        // Two are forged because a part placed off centre also takes one for its mirror.
        FO_PartButton entry = Forge(FO_ShipComponentType.None, 2);
        Assert.Equal(2, entry.NumberOfParts);
        int parts = _ship.PartManager.Parts.Count;
        Vector3 centre = _ship.transform.position;
        // The drag starts 35 units right of the centre and 10 up, and ends 28 units right, well
        // off the centre line.
        DragEntry(entry, centre + new Vector3(35f, 10f, 0f), centre + new Vector3(28f, 0f, 0f));

        Assert.Equal(parts + 2, _ship.PartManager.Parts.Count);
        // Index `parts` is the old count, so this is the first part appended by the drop.
        FO_PG_ShipPart added = _ship.PartManager.Parts[parts];
        FO_PG_ShipPart mirror = added.PairedPart;
        Assert.NotSame(added, mirror);
        Assert.Contains(mirror, _ship.PartManager.Parts);
        Assert.True(Mathf.Abs(added.transform.localPosition.x) > 10f);
        // The mirror sits at the negated local x, within 3 decimals.
        Assert.Equal(-added.transform.localPosition.x, mirror.transform.localPosition.x, 3);
        // Both forged parts are used up: one for the part and one for its mirror.
        Assert.Equal(0, entry.NumberOfParts);
        Assert.Empty(Errors);
    }

    [Fact]
    public void GhostClick_ConnectsPartsAndMirrors()
    {
        Dock();
        FO_PartButton entry = Forge(FO_ShipComponentType.None, 2);
        Vector3 centre = _ship.transform.position;
        DragEntry(entry, centre + new Vector3(35f, 10f, 0f), centre + new Vector3(28f, 0f, 0f));

        // The ghost pair between the new part and the ship shows once built and clear of other parts.
        FO_PG_ConnectionPair ghost = null;
        // The lambda assigns `ghost` on each try, and Until's last check runs it again, so `ghost`
        // is not null after this line.
        Until(() => (ghost = Find("GhostConnections").GetComponentsInChildren<FO_PG_ConnectionPair>()
            .FirstOrDefault(g => g.gameObject.activeInHierarchy && g.IsInitialized && g.Renderer.enabled)) != null);
        int pairs = _ship.PartManager.ConnectionPairs.Count;
        // Clicks at the centre of the ghost's world bounds, turned into screen pixels.
        Run(Mouse(ghost.WorldBounds.center), "frames 2", "press Mouse0", "frames 5");

        // The click adds two pairs. The ghost itself is one of them and no longer has the
        // Build_Ghost configuration.
        Assert.Equal(pairs + 2, _ship.PartManager.ConnectionPairs.Count);
        Assert.Contains(ghost, _ship.PartManager.ConnectionPairs);
        Assert.NotEqual(FO_PartConfiguration.Build_Ghost, ghost.GetPartConfiguration());
        Assert.Empty(Errors);
    }

    [Fact]
    public void ScreenSpaceConnectionPoints_KeepOnlyThoseFacingTheCamera()
    {
        Dock();
        Vector3 forward = Camera.main.transform.forward;
        // Sorted by how far each normal points along the camera's forward, smallest first. The
        // first connection faces the camera most and the last faces away from it.
        List<FO_PG_Connection> connections = _ship.PartManager.Parts.SelectMany(p => p.Connections)
            .OrderBy(c => Vector3.Dot(c.WorldNormal, forward)).ToList();
        var visible = FO_ShipBuilderTools.GetScreenSpaceConnectionPoints(connections, false);
        Assert.Contains(connections.First(), visible.Keys);
        Assert.DoesNotContain(connections.Last(), visible.Keys);
    }

    [Fact]
    public void EngineDroppedOnFace_IsPlacedAndGivesThrustAfterLeaving()
    {
        Dock();
        // Engine capacity is recorded before the new engine is added, for comparison after
        // leaving.
        float maxEngine = _ship.MaxEnergy.Engine;
        FO_PartButton entry = Forge(FO_ShipComponentType.Engine, 1);
        // An open face turned toward the builder camera, with nothing on it yet.
        Vector3 forward = Camera.main.transform.forward;
        FO_ComponentManager face = _ship.PartManager.Parts.SelectMany(p => p.ComponentManagers)
            .Where(cm => !cm.Connection.IsConnected && cm.ShipComponents.Count == 0)
            .OrderBy(cm => Vector3.Dot(cm.Connection.WorldNormal, forward)).First();
        // The drop target is the centre of the chosen face's selection collider, and the drag
        // starts 15 units up and 15 to the right of it.
        Vector3 target = face.Connection.SelectionCollider.bounds.center;
        DragEntry(entry, target + new Vector3(15f, 15f, 0f), target);

        // The face must now hold exactly one component, an FO_EngineCore that is also listed among
        // its thrusters, with one thruster visual.
        FO_EngineCore engine = Assert.IsAssignableFrom<FO_EngineCore>(Assert.Single(face.ShipComponents));
        Assert.Contains(engine, face.Thrusters);
        Assert.Single(face.GetComponentsInChildren<FO_ThrusterVisual>());

        // Closes the inventory first, then leaves the base, so the engine counts for the flying
        // ship.
        Run("press I", "frames 2", "press F", "frames 5");
        Assert.Same(_ship, Instance.ActiveShip);
        Assert.Contains(engine, _ship.PartManager.FindEngineCores());
        Assert.True(_ship.MaxEnergy.Engine > maxEngine);
        Assert.Empty(Errors);
    }

    [Fact]
    public void EngineDroppedOverInventory_ShipIsSlowerAfterLeaving()
    {
        Dock();
        // Leaves the base and holds W for 95 frames to record the speed with both engines.
        Run("press F", "frames 5", "hold W", "frames 95", "release W");
        float before = _ship.ShipRigidBody.velocity.magnitude;
        // 120 frames pass before docking again.
        Run("frames 120");
        Dock();
        Run("press I", "frames 3");
        FO_EngineCore engine = _ship.GetComponentsInChildren<FO_EngineCore>().First();
        Vector3 start = engine.GetComponentInChildren<Collider>().bounds.center;
        Run(Mouse(start), "frames 2", "hold Mouse0", "frames 1");
        // Six steps of 3 units along x (18 in all) start a drag of the engine before the cursor
        // moves onto the panel.
        for (int i = 1; i <= 6; i++) Run(Mouse(start + new Vector3(3f * i, 0f, 0f)), "frames 2");
        Run(Mouse(Find("InventoryPanel").transform), "frames 3", "release Mouse0", "frames 3");
        Assert.DoesNotContain(engine, _ship.PartManager.FindEngineCores());

        // Same 95 frames of thrust as before, so the two speeds can be compared.
        Run("press I", "frames 2", "press F", "frames 5", "hold W", "frames 95", "release W");
        Assert.True(_ship.ShipRigidBody.velocity.magnitude < before * 0.5f,
            "top speed " + _ship.ShipRigidBody.velocity.magnitude + " against " + before + " with both engines");
        Assert.Empty(Errors);
    }

    [Fact]
    public void ComponentDroppedOverInventoryWhileOnAFace_LeavesTheFace()
    {
        Dock();
        // Zoomed in, the ship's right side lies under the open inventory panel.
        Run("mouse 650 540");
        // Twelve scroll steps with the cursor at 650,540 zoom the camera in.
        for (int i = 0; i < 12; i++) Run("scroll 10", "frames 3");
        FO_PartButton entry = Forge(FO_ShipComponentType.Engine, 1);
        // From the entry onto the ship, then onto the panel where the cursor ray still meets an open face.
        Run(Mouse(entry), "frames 2", "hold Mouse0", "frames 1", "mouse 1100 440", "frames 3", "mouse 1340 440", "frames 3");
        FO_ComponentManager[] managers = _ship.PartManager.Parts.SelectMany(p => p.ComponentManagers).ToArray();
        // While the button is held, some face holds a component in Build_Invisible configuration.
        Assert.Contains(managers.SelectMany(m => m.ShipComponents), c => c.GetPartConfiguration() == FO_PartConfiguration.Build_Invisible);

        Run("release Mouse0", "frames 3");
        // After the drop, no face may still list a component that compares equal to null.
        Assert.All(managers.SelectMany(m => m.ShipComponents), c => Assert.True(c != null, "a destroyed component is still listed"));
        // The forged engine is back in stock.
        Assert.Equal(1, entry.NumberOfParts);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ItemDroppedOverInventory_GoesBackToStock()
    {
        Dock();
        Run("press I", "frames 3");
        FO_PartButton entry = Entry(FO_ShipComponentType.None);
        FO_PG_ShipPart part = _ship.PartManager.Parts[0];
        int stack = entry.NumberOfParts;
        Vector3 start = part.WorldBounds.center;
        Run(Mouse(start), "frames 2", "hold Mouse0", "frames 1");
        // Six 3-unit steps start the drag before the cursor jumps to the panel.
        for (int i = 1; i <= 6; i++) Run(Mouse(start + new Vector3(3f * i, 0f, 0f)), "frames 2");
        Run(Mouse(Find("InventoryPanel").transform), "frames 3", "release Mouse0", "frames 3");

        // The part and its mirror go back to stock and leave the ship.
        Assert.Equal(stack + 2, entry.NumberOfParts);
        Assert.Empty(_ship.PartManager.Parts);
        // The dropped part compares equal to null once its object is destroyed.
        Assert.True(part == null);
        Assert.Empty(Errors);
    }

    [Fact]
    public void SliderDrag_ChangesEnergySplit()
    {
        Dock();
        Image enginesBar = Find("EnginesBar").GetComponent<Image>();
        float before = enginesBar.fillAmount;
        GameObject handle = Find("Slider_Mobility_Handle");
        Vector3 start = handle.transform.position;
        Vector3 cameraPosition = Camera.main.transform.position;
        Run(Mouse(start), "frames 1", "hold Mouse0", "frames 1");
        // Four steps of 0.5 units down move the handle 2 world units in all.
        for (int i = 1; i <= 4; i++) Run(Mouse(start + Vector3.down * 0.5f * i), "frames 2");
        Run("release Mouse0", "frames 3");

        Assert.True(handle.transform.position.y < start.y - 1f);
        Assert.True(enginesBar.fillAmount < before - 0.1f);
        // The bar and the ship's normalized engine energy agree to 3 decimals.
        Assert.Equal(enginesBar.fillAmount, _ship.Energy.Engine_Normalized, 3);
        // Dragging the handle must not orbit the camera, though a left drag elsewhere does, as
        // BuilderCamera_OrbitsAndZooms shows.
        Assert.Equal(cameraPosition, Camera.main.transform.position);
        Assert.Empty(Errors);
    }

    [Fact]
    public void BuilderCamera_OrbitsAndZooms()
    {
        Dock();
        FO_Builder_Camera camera = Camera.main.GetComponent<FO_Builder_Camera>();
        Vector3 before = camera.transform.position;
        float distance = (before - camera.Target).magnitude;
        // A 200-pixel left drag across empty screen.
        Run("mouse 300 300", "frames 1", "hold Mouse0", "frames 1", "mouse 400 300", "frames 2", "mouse 500 300", "frames 2",
            "release Mouse0", "frames 2");
        Assert.True((camera.transform.position - before).magnitude > 5f);
        // The camera moved more than 5 units yet kept its distance to the target (to 1 decimal),
        // so it orbited.
        Assert.Equal(distance, (camera.transform.position - camera.Target).magnitude, 1);

        Run("scroll 10", "frames 2");
        // One scroll step must bring the camera more than 2 units closer.
        Assert.True((camera.transform.position - camera.Target).magnitude < distance - 2f);
        Assert.Empty(Errors);
    }

    [Fact]
    public void RightDrag_TurnsPartByNearestStep()
    {
        Dock();
        Transform part = _ship.PartManager.Parts[0].transform;
        Quaternion before = part.rotation;
        FO_EngineCore engine = part.GetComponentInChildren<FO_EngineCore>();
        Vector3 torqueBefore = engine.CalculatedTorque;
        // A slow right-drag of 6 degrees about the movement plane's normal turns the part one 5 degree step.
        Vector3 normal = FO_ShipBuilderTools.FindMovementPlane(part.position).normal;
        // The drag starts 2 units above the part's centre.
        Run(Mouse(part.position + Vector3.up * 2f), "frames 1", "hold Mouse1", "frames 1");
        // Each step turns the cursor point 1 more degree about the plane normal, so the drag
        // covers 6 degrees.
        for (int i = 1; i <= 6; i++) Run(Mouse(part.position + Quaternion.AngleAxis(i, normal) * Vector3.up * 2f), "frames 1");
        Run("release Mouse1", "frames 2");
        // The angle between two rotations is 2·acos(|dot|). It must be 5 degrees to 1 decimal: the
        // 6 degrees dragged turn into one 5-degree step.
        Assert.Equal(5f, 2f * Mathf.Acos(Mathf.Abs(Quaternion.Dot(before, part.rotation))) * Mathf.Rad2Deg, 1);
        // Once the ship leaves, the part's engine pushes from its new place.
        Run("press F", "frames 5");
        Assert.True((engine.CalculatedTorque - torqueBefore).magnitude > 10f, "torque " + engine.CalculatedTorque + ", before " + torqueBefore);
        Assert.Empty(Errors);
    }

    [Fact]
    public void StartingShip_ComponentsOfEveryPartAreListed()
    {
        Dock();
        Run("press I", "frames 3");
        foreach (FO_ShipComponent component in _ship.PartManager.Parts.SelectMany(p => p.ComponentManagers).SelectMany(m => m.ShipComponents))
            Assert.Equal(0, Entry(component.ComponentType).NumberOfParts);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ConnectionRemovedAndPutBack_KeepsItsPlace()
    {
        Dock();
        FO_PG_ConnectionPair pair = _ship.PartManager.ConnectionPairs[0];
        Vector3 position = pair.transform.position;
        // A right click over the pair removes it from the ship.
        Run(Mouse(position), "frames 2", "press Mouse1", "frames 3");
        Assert.DoesNotContain(pair, _ship.PartManager.ConnectionPairs);
        // A left click without moving the cursor puts the same pair back where it was, within 2
        // decimals.
        Run("press Mouse0", "frames 3");
        Assert.Contains(pair, _ship.PartManager.ConnectionPairs);
        Assert.Equal(0f, (pair.transform.position - position).magnitude, 2);
        Assert.Empty(Errors);
    }

    /// <summary>Drags the starting ship's first part onto the centre line, which removes its mirror.</summary>
    FO_PG_ShipPart SnapToCentre()
    {
        FO_PG_ShipPart part = _ship.PartManager.Parts[0];
        Vector3 start = part.WorldBounds.center;
        Run(Mouse(start), "frames 2", "hold Mouse0", "frames 1");
        // Six 2-unit steps toward −x (12 in all) bring the part onto the centre line.
        for (int i = 1; i <= 6; i++) Run(Mouse(start - new Vector3(2f * i, 0f, 0f)), "frames 2");
        Run("release Mouse0", "frames 3");
        // Only the dragged part remains, so its mirror was removed.
        Assert.Same(part, Assert.Single(_ship.PartManager.Parts));
        return part;
    }

    [Fact]
    public void PartSnappedToCentre_MirrorTakesItsConnectionsAlong()
    {
        Dock();
        FO_PG_ConnectionPair pair = _ship.PartManager.ConnectionPairs[0];
        SnapToCentre();
        // The first connection pair is gone along with the mirror.
        Assert.DoesNotContain(pair, _ship.PartManager.ConnectionPairs);
        Assert.Empty(Errors);
    }

    [Fact]
    public void PartWithGhostsTakenAway_LeavesNoErrors()
    {
        Dock();
        FO_PG_ShipPart part = SnapToCentre();
        Run("press I", "frames 3");
        FO_PartButton entry = Entry(FO_ShipComponentType.None);
        // The new part is aimed 16 units above the centred part, and the drag starts 10 units
        // higher still.
        Vector3 above = part.transform.position + new Vector3(0f, 16f, 0f);
        DragEntry(entry, above + new Vector3(0f, 10f, 0f), above);
        // Index 1, because SnapToCentre left exactly one part before this one.
        FO_PG_ShipPart added = _ship.PartManager.Parts[1];
        Vector3 start = added.WorldBounds.center;
        Run(Mouse(start), "frames 2", "hold Mouse0", "frames 1", Mouse(start + new Vector3(3f, 0f, 0f)), "frames 2");
        // Sixty frames after the drop let later updates run before Errors is checked.
        Run(Mouse(Find("InventoryPanel").transform), "frames 3", "release Mouse0", "frames 60");
        Assert.True(added == null);
        Assert.Empty(Errors);
    }
}
