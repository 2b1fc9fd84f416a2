/*
 * Turns one region seed into a fixed list of part seeds and builds a ship part for each one,
 * spread over several frames. FO_ShipDesign stores a regional seed and a ship seed alongside an
 * enemy ship. The constructor fills PartSeeds, the Initialize coroutine then fills Parts, and
 * IsInitialized reports when both lists are complete.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FO_ShipDesign
{
    public int RegionalSeed;
    public int ShipSeed;
    public FO_EnemyShip ShipDesign;

    public FO_ShipDesign(int regionalSeed, int shipSeed, FO_EnemyShip shipDesign)
    {
        RegionalSeed = regionalSeed;
        ShipSeed = shipSeed;
        ShipDesign = shipDesign;
    }
}

public class FO_RegionData
{
    public int Seed;
    public int Level;
    public List<int> PartSeeds = new List<int>();
    public List<FO_PG_ShipPart> Parts = new List<FO_PG_ShipPart>();

    public FO_RegionData(int seed, int level, int numParts = 5)
    {
        Seed = seed;
        Level = level;

        // Saves Unity's global random state so that seeding here leaves other random sequences
        // unchanged.
        Random.State cachedState = Random.state;
        Random.InitState(Seed);
        for (int i = 0; i < numParts; i++)
        {
            // The same Seed always produces the same PartSeeds in the same order.
            PartSeeds.Add(Random.Range(int.MinValue, int.MaxValue));
        }
        Random.state = cachedState;
    }

    public bool IsInitialized()
    {
        // False when there are no parts, or while Initialize is still running.
        bool ret = Parts.Count > 0 && Parts.Count == PartSeeds.Count;
        foreach (FO_PG_ShipPart part in Parts)
        {
            if (!part.IsInitialized)
            {
                ret = false;
                break;
            }
        }
        return ret;
    }

    public IEnumerator Initialize(Transform parent)
    {
        GameObject subParent = new GameObject("Region_" + Seed);
        subParent.transform.SetParent(parent);

        for (int i = 0; i < PartSeeds.Count; i++)
        {
            FO_PG_ShipPart part = FO_PG_ShipPart.Generate(PartSeeds[i], FO_PartBuildType.SurfaceOfRevolution_Standard);
            part.name = "Part_" + i;
            part.transform.SetParent(subParent.transform);
            CX_Utility.ResetLocal(part.transform);
            part.PartLevel = Level;
            part.Rebuild();
            part.SetPartConfiguration(FO_PartConfiguration.Build_Invisible);
            Parts.Add(part);
            // Waits one frame after each part, so five parts take five frames.
            yield return new WaitForEndOfFrame();
        }
    }
}
