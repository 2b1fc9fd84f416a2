/*
 * Pairs an engine core with the fraction of it a movement result uses.
 */
using UnityEngine;

public class FO_ThrusterUsage {
    public float Usage;
    public FO_EngineCore Core;
}
