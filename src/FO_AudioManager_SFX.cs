/*
 * Singleton pool of sound-effect sources, driven by audio profiles played at transforms. Each Play
 * call finds or creates one FO_ActiveAudio per transform and profile pair in _inUse, then starts
 * each clip type on its own pooled source through StartAudio and RequestSource. Each source
 * reports back through OnCompletion when it finishes. Once every source of a pair is idle, the
 * pair is removed and its sources return to _available. The pool grows by instantiating the prefab
 * when it is empty. PopulateDefaults is an editor menu action that fills zero-valued clip settings
 * from _default.
 */
using System.Collections.Generic;
using UnityEngine;

public class FO_AudioManager_SFX : MonoBehaviour {

	//* Fields

	private static FO_AudioManager_SFX _instance = null;

	/// <summary>
	/// Fallback clip settings, read only by PopulateDefaults.
	/// </summary>
	[SerializeField] private FO_ClipProfile _default;
	[SerializeField] private FO_AudioSource_SFX _audioSourcePrefab;

	[Header("Weapons")]
	public FO_AudioProfile[] Audio_LaserBlast_Profiles;
	public FO_AudioProfile[] Audio_LaserBeam_Profiles; 
	public FO_AudioProfile[] Audio_TractorBeam_Profiles;

	[Header("Ship")]
	public FO_AudioProfile[] Audio_Thruster_Profiles;
	public FO_AudioProfile[] Audio_ShipCollision_Profiles;

	[Header("Misc")]
	public FO_AudioProfile[] Audio_RockDamage_Profiles;

	/// <summary>
	/// Every pooled source, busy or free.
	/// </summary>
	private List<FO_AudioSource_SFX> _sources = new List<FO_AudioSource_SFX>();
	/// <summary>
	/// Free sources, used as a stack: RequestSource takes from the end and OnCompletion adds to the
	/// end.
	/// </summary>
	private List<FO_AudioSource_SFX> _available = new List<FO_AudioSource_SFX>();

	/// <summary>
	/// Transform to profile to playback record. A transform's inner dictionary is removed once it
	/// holds no profiles.
	/// </summary>
	private Dictionary<Transform, Dictionary<FO_AudioProfile, FO_ActiveAudio>> _inUse = new Dictionary<Transform, Dictionary<FO_AudioProfile, FO_ActiveAudio>>();


	//* Properties
	public static FO_AudioManager_SFX Instance { get { return _instance; } }


	public void Play(FO_AudioProfile profile, Transform playAt) { Play(profile, playAt, 1f); }
	/// <summary>
	/// Passing -1 as the stop time means no timed stop, because the source only counts down when
	/// the value is above zero.
	/// </summary>
	public void Play(FO_AudioProfile profile, Transform playAt, FO_ClipTypeControl controlType){ Play(profile, playAt, 1f, -1f, controlType); }

	public void Play(FO_AudioProfile profile, Transform playAt, float volumeModifier) { Play(profile, playAt, volumeModifier, -1f); }

	/// <summary>
	/// This overload differs from the volume overload only by parameter order: the float comes
	/// before the transform here.
	/// </summary>
	public void Play(FO_AudioProfile profile, float stopAfterTime, Transform playAt) { Play(profile, playAt, 1f, stopAfterTime); }
	public void Play(FO_AudioProfile profile, float stopAfterTime, Transform playAt, FO_ClipTypeControl controlType) { Play(profile, playAt, 1f, stopAfterTime, controlType); }

	public void Play(FO_AudioProfile profile, Transform playAt, float volumeModifier, float stopAfterTime) { Play(profile, playAt, volumeModifier, stopAfterTime, FO_ClipTypeControl.Standard); }
	public void Play(FO_AudioProfile profile, Transform playAt, float volumeModifier, FO_ClipTypeControl controlType) { Play(profile, playAt, volumeModifier, -1f, controlType); }
	/// <summary>
	/// Repeated calls for the same transform and profile reuse one record. Only the first call
	/// plays the start clip; later calls re-apply the looping clip's settings and stop time on its
	/// existing source.
	/// </summary>
	public void Play(FO_AudioProfile profile, Transform playAt, float volumeModifier, float stopAfterTime, FO_ClipTypeControl controlType)
	{
		Dictionary<FO_AudioProfile, FO_ActiveAudio> sourceProfiles;
		if(!_inUse.TryGetValue(playAt, out sourceProfiles))
		{
			sourceProfiles = new Dictionary<FO_AudioProfile, FO_ActiveAudio>();
			_inUse.Add(playAt, sourceProfiles);
		}

		FO_ActiveAudio activeAudio;
		bool containsActive = true;
		if(!sourceProfiles.TryGetValue(profile, out activeAudio))
		{
			containsActive = false;
			activeAudio = new FO_ActiveAudio(playAt, profile);
			sourceProfiles.Add(profile, activeAudio);
		}

		if(controlType == FO_ClipTypeControl.Variation)
		{
			// The one-shot clip plays only when this call created the record, so re-triggering an
			// active sound does not replay its start.
			if(!containsActive) StartAudio(activeAudio, profile.PlayOnVariation, playAt, FO_ClipType.OnVariationStart, volumeModifier);
			StartAudio(activeAudio, profile.PlayWhileVariation, playAt, FO_ClipType.WhileVariationActive, volumeModifier, stopAfterTime);
		}
		else
		{
			if(!containsActive) StartAudio(activeAudio, profile.PlayOnStart, playAt, FO_ClipType.OnStart, volumeModifier);
			StartAudio(activeAudio, profile.PlayWhileActive, playAt, FO_ClipType.WhileActive, volumeModifier, stopAfterTime);
		}
	}

	public void Stop(FO_AudioProfile profile, Transform playAt) { Stop(profile, playAt, 1f, FO_ClipTypeControl.All); }
	public void Stop(FO_AudioProfile profile, Transform playAt, FO_ClipTypeControl clipControl) { Stop(profile, playAt, 1f, clipControl); }

	public void Stop(FO_AudioProfile profile, Transform playAt, float volumeModifier) { Stop(profile, playAt, volumeModifier , FO_ClipTypeControl.All); }
	/// <summary>
	/// Does nothing if the profile is not active at this transform.
	/// </summary>
	public void Stop(FO_AudioProfile profile, Transform playAt, float volumeModifier, FO_ClipTypeControl clipControl)
	{
		Dictionary<FO_AudioProfile, FO_ActiveAudio> sourceProfiles;
		FO_ActiveAudio activeAudios;
		if(_inUse.TryGetValue(playAt, out sourceProfiles) && sourceProfiles.TryGetValue(profile, out activeAudios))
		{
			switch(clipControl)
			{
				case FO_ClipTypeControl.All:
					// The end clip is started before the other clips are stopped and is never
					// stopped here, so it plays to its own end and keeps the record alive until
					// then.
					StartAudio(activeAudios, profile.PlayAtEnd, playAt, FO_ClipType.OnEnd, volumeModifier);

					StopAudio(activeAudios, profile.PlayOnStart, FO_ClipType.OnStart);
					StopAudio(activeAudios, profile.PlayWhileActive, FO_ClipType.WhileActive);
					StopAudio(activeAudios, profile.PlayOnVariation, FO_ClipType.OnVariationStart);
					StopAudio(activeAudios, profile.PlayWhileVariation, FO_ClipType.WhileVariationActive);
					break;

				// Standard and Variation stop only their looping clip, leaving the one-shot start
				// clips to finish on their own.
				case FO_ClipTypeControl.Standard:
					StopAudio(activeAudios, profile.PlayWhileActive, FO_ClipType.WhileActive);
					break;
					
				case FO_ClipTypeControl.Variation:
					StopAudio(activeAudios, profile.PlayWhileVariation, FO_ClipType.WhileVariationActive);
					break;
			}
		}
	}

	/// <summary>
	/// Skips clip types whose profile or clip is missing, matching the checks in StartAudio.
	/// </summary>
	private void StopAudio(FO_ActiveAudio activeAudio, FO_ClipProfile profile, FO_ClipType clipType)
	{
		if(profile == null) return;
		if(profile.Clip == null) return;
		
		FO_AudioSource_SFX source;
		if(activeAudio.ActiveSources.TryGetValue(clipType, out source))
		{
			source.Stop();
		}
	}

	private void StartAudio(FO_ActiveAudio activeAudio, FO_ClipProfile profile, Transform playAt, FO_ClipType clipType, float volumeModifier, float stopAfterTime = -1f)
	{
		if(profile == null) return;
		if(profile.Clip == null) return;

		//* Get Available Source
		FO_AudioSource_SFX source;
		// Each clip type owns at most one source per record. A second start of the same type
		// reuses that source instead of requesting another.
		if(!activeAudio.ActiveSources.TryGetValue(clipType, out source))
		{
			source = RequestSource();
			activeAudio.ActiveSources.Add(clipType, source);		
		}

		//* Setup Source
		source.Play(activeAudio, profile, playAt, clipType, volumeModifier, stopAfterTime);
	}


	//* Methods

	private void Awake()
	{
		// A second manager destroys its own object, so the first one stays as Instance.
		if(_instance != null)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;

		// Sources already placed under this object seed the pool. All of them start out free and
		// report to OnCompletion.
		_sources.AddRange(GetComponentsInChildren<FO_AudioSource_SFX>());
		_available.AddRange(_sources);
		for(int i = 0; i < _sources.Count; i++)
		{
			_sources[i].OnCompleted += OnCompletion;
		}
	}

	public FO_AudioSource_SFX RequestSource()
	{
		// An empty pool is grown by one source first, so the pop below always has an element.
		if(_available.Count == 0) GenerateAudioSource();

		FO_AudioSource_SFX source = _available[_available.Count - 1];
		_available.RemoveAt(_available.Count - 1);
		return source;
	}

	/// <summary>
	/// Called once per source that finishes. Sources that finish early stay attached to their
	/// record until the last one is done.
	/// </summary>
	private void OnCompletion(FO_ActiveAudio activeAudio, FO_AudioSource_SFX finished)
	{
		// For example, if the start clip ends while the looping clip still plays, nothing is
		// released yet.
		if(FO_ActiveAudio.IsCompleted(activeAudio))
		{
			Dictionary<FO_AudioProfile, FO_ActiveAudio> sourceProfiles = _inUse[activeAudio.PlayAt];
			sourceProfiles.Remove(activeAudio.Profile);
			// Each source is cleared of its record and follow target before returning to the free
			// stack.
			foreach(KeyValuePair<FO_ClipType, FO_AudioSource_SFX> pair in activeAudio.ActiveSources)
			{
				pair.Value.Reset();
				_available.Add(pair.Value);
			}
			if(sourceProfiles.Count == 0)
			{
				_inUse.Remove(activeAudio.PlayAt);
			}
		}
	}

	/// <summary>
	/// New sources subscribe to OnCompletion exactly like the ones gathered in Awake.
	/// </summary>
	private FO_AudioSource_SFX GenerateAudioSource()
	{
		FO_AudioSource_SFX source = Instantiate(_audioSourcePrefab);
		// The number is taken before parenting, so with 3 existing children the new source is
		// named AudioSource_04.
		source.name = "AudioSource_" + (transform.childCount + 1).ToString("00");
		source.transform.SetParent(transform);
		source.OnCompleted += OnCompletion;
		_sources.Add(source);
		_available.Add(source);
		return source;
	}


	/// <summary>
	/// Editor-invoked: fills the six profile arrays in place.
	/// </summary>
	[ContextMenu("Populate Defaults")]
	public void PopulateDefaults()
	{
		PopulateDefaults(Audio_LaserBlast_Profiles);
		PopulateDefaults(Audio_LaserBeam_Profiles);
		PopulateDefaults(Audio_TractorBeam_Profiles);
		
		PopulateDefaults(Audio_RockDamage_Profiles);
		
		PopulateDefaults(Audio_Thruster_Profiles);
		PopulateDefaults(Audio_ShipCollision_Profiles);
	}

	private void PopulateDefaults(FO_AudioProfile[] profiles)
	{
		FO_AudioProfile profile;
		for (int i = 0; i < profiles.Length; i++)
		{
			profile = profiles[i];
			// Profiles are renamed by array index, giving PF_000, PF_001 and so on.
			profile.Name = "PF_" + i.ToString("000");
			PopulateDefaults(profile.PlayOnStart);
			PopulateDefaults(profile.PlayWhileActive);
			PopulateDefaults(profile.PlayOnVariation);
			PopulateDefaults(profile.PlayWhileVariation);
			PopulateDefaults(profile.PlayAtEnd);
		}
	}

	private void PopulateDefaults(FO_ClipProfile profile)
	{
		// Only fields exactly equal to zero take the default. Any other value is kept.
		if(profile.Volume == 0f)
			profile.Volume = _default.Volume;
		
		if(profile.SpatialBlend == 0f) profile.SpatialBlend = _default.SpatialBlend;
		// A squared magnitude of zero means both pitch bounds are zero.
		if(profile.PitchRange.sqrMagnitude == 0f) profile.PitchRange = _default.PitchRange;

		if(profile.DistanceFalloff_Max == 0f) profile.DistanceFalloff_Max = _default.DistanceFalloff_Max;
		if(profile.DistanceFalloff_Min == 0f) profile.DistanceFalloff_Min = _default.DistanceFalloff_Min;
	}
}
