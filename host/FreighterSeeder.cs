using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene-side helper that finishes the freighter the way the scene file holds it: one seeded hull part
/// with a tractor beam on the face that looks most toward the freighter's forward, parked just off the
/// surface of the asteroid it sits beside, facing it (the asteroid's size is known once it is built). The
/// freighter registers its components in Start, so it waits inactive until the part is built; then the
/// part goes onto it, the freighter is switched on and the beam is placed before its Start.
/// </summary>
public class FreighterSeeder : MonoBehaviour
{
    public const int PartSeed = 11;
    public FO_Ship Ship;
    public FO_PG_ShipPart Part;

    /// <summary>Holds the freighter back and builds its seeded part beside it.</summary>
    public static void Seed(FO_Ship ship)
    {
        ship.gameObject.SetActive(false);
        FO_PG_ShipPart part = FO_PG_ShipPart.Generate(new FO_ShipPart_Details(PartSeed, 0, FO_PartBuildType.SurfaceOfRevolution_Standard));
        part.name = "FreightVessel_Part";
        part.transform.position = ship.transform.position;
        part.transform.rotation = ship.transform.rotation;
        part.gameObject.SetActive(true);
        GameObject go = HostUtil.Make("FreighterSeeder", null, typeof(FreighterSeeder));
        FreighterSeeder seeder = go.GetComponent<FreighterSeeder>();
        seeder.Ship = ship;
        seeder.Part = part;
        go.SetActive(true);
    }

    const float StandOff = 8f;

    /// <summary>The built asteroid nearest to the freighter (the scene puts it beside one), or null while none is built.</summary>
    FO_MinableVoxelManager NearestAsteroid()
    {
        FO_MinableVoxelManager nearest = null;
        float best = float.MaxValue;
        foreach (FO_MinableVoxelManager asteroid in FO_AsteroidManager.MinableAsteroids)
        {
            if (asteroid == null) continue;
            float distance = (asteroid.transform.position - Ship.transform.position).sqrMagnitude;
            if (distance < best) { best = distance; nearest = asteroid; }
        }
        return nearest != null && nearest.IsInitialized ? nearest : null;
    }

    void Update()
    {
        if (Ship == null || Part == null) { enabled = false; return; }
        if (!Part.IsInitialized) return;
        FO_MinableVoxelManager asteroid = NearestAsteroid();
        if (asteroid == null) return;

        enabled = false;
        // Parked just off the asteroid's surface, facing its centre: where the tractor beam holds a rock.
        Vector3 toCenter = (asteroid.WorldCenter - Ship.transform.position).normalized;
        Ship.transform.position = asteroid.WorldCenter - toCenter * (asteroid.Radius + StandOff);
        Ship.transform.rotation = Quaternion.LookRotation(toCenter);
        // The freighter is still inactive, so its part manager is looked up among inactive children.
        Ship.GetComponentInChildren<FO_PG_ShipPartManager>(true).AddPart(Part, Vector3.zero);
        Part.transform.localRotation = Quaternion.identity;
        // Switched on before the beam goes on (components find their ship through active parents);
        // its Start, next frame, registers the beam.
        Ship.gameObject.SetActive(true);
        List<FO_PG_Connection> connections = Part.Connections;
        Vector3 forward = Ship.transform.forward;
        connections.Sort((a, b) => Vector3.Dot(b.WorldNormal, forward).CompareTo(Vector3.Dot(a.WorldNormal, forward)));
        FO_ShipComponent beam = ShipSeeder.PlaceComponent(connections, FO_ShipComponentType.Tractor_Beam, "FreightVessel_TractorBeam");
        if (beam != null)
            beam.ComponentManager.UpdateVisuals();
        else
            Debug.LogWarning("FreighterSeeder: no room for a tractor beam on " + Ship.name);
    }
}
