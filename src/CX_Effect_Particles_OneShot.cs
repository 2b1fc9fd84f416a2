/*
 * Particle effect that activates its object and plays one particle system. If none is assigned, it
 * finds one among its children, inactive ones included, and the effect's raw time is that system's
 * duration.
 */
using UnityEngine;

/// <summary>
/// Plays its particle system once. Its raw time is the particle system's duration.
/// </summary>
public class CX_Effect_Particles_OneShot : CX_Effect
{
    #region Fields ------------------------------------------------------------
    [SerializeField] private ParticleSystem _particles;
    #endregion

    #region Properties
    private ParticleSystem Particles
    {
        get
        {
            if (_particles == null)
            {
                _particles = GetComponentInChildren<ParticleSystem>(true);
            }
            return _particles;
        }
    }

    public override float RawEffectTime
    {
        // With no particle system found, falls back to the inherited _duration.
        get { return Particles != null ? Particles.main.duration : _duration; }
    }
    #endregion

    public override void StartEffect()
    {
        gameObject.SetActive(true);
        if (Particles != null)
        {
            Particles.Play();
        }
    }
}
