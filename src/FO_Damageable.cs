/*
 * Relays damage amounts to whatever handlers subscribe to OnInflictDamage, and does nothing
 * without subscribers.
 */
using UnityEngine;
using System;

public class FO_Damageable : MonoBehaviour
{
    public System.Action<float> OnInflictDamage;
    
    public void InflictDamage(float damage)
    {
        if(OnInflictDamage != null)
        {
            OnInflictDamage(damage);
        }
    }
}
