/*
 * A beam weapon that uses the inherited beam behaviour unchanged.
 */
using UnityEngine;

public class FO_Weapon_LaserBeam : FO_Weapon_Beam 
{
}
