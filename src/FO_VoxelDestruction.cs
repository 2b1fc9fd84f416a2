/*
 * Lifetime is the longest main duration among the child particle systems. Update counts it down
 * and destroys the object at zero. If all durations are zero, the object never self-destructs.
 * SetScale multiplies each system's start size.
 */
using UnityEngine;

public class FO_VoxelDestruction : MonoBehaviour 
{
	private ParticleSystem[] _particleSystems;
	private float _lifeTime;

	private void Awake()
	{
		_particleSystems = GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem particles in _particleSystems)
		{
			_lifeTime = Mathf.Max(_lifeTime, particles.main.duration);
		}
	}

	private void Update()
	{
		if(_lifeTime > 0f)
		{
			_lifeTime -= Time.deltaTime;
			if(_lifeTime <= 0f) CX_Utility.Destroy(transform);
		}
	}

	public void SetScale(float scale)
	{
		foreach(ParticleSystem particles in _particleSystems)
		{
			ParticleSystem.MainModule mainModule = particles.main;
			mainModule.startSizeMultiplier *= scale;
		}
	}
}
