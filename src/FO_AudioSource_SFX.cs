/*
 * Plays one pooled clip on a Unity AudioSource, optionally follows a transform, and handles
 * stopping. A clip stops when its timer runs out, when a non-looping clip ends, or when a looping
 * clip loses its follow target. If the clip is still audible, stopping fades it out over a quarter
 * second. OnCompleted is raised once the clip is silent.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

public class FO_AudioSource_SFX : MonoBehaviour {
	

	[SerializeField] private AudioSource _source;
	public AudioSource Source { get { return _source; } }

	[SerializeField] private bool _startedPlaying;
	private bool _isPlaying;
	public bool IsPlaying { get { return _isPlaying; } }

	public Action<FO_ActiveAudio, FO_AudioSource_SFX> OnCompleted;

	public FO_ClipType ClipType;
	private FO_ActiveAudio _activeAudio;
	private Transform _followTransform;

	private bool _stopAfterTime;
	private bool _stoppingOverTime;
	private float _timeUntilStop;
	
	//* Play
	public void Play(FO_ActiveAudio activeAudio, FO_ClipProfile profile, Transform follow, FO_ClipType clipType, float volumeModifier, float stopAfterTime = -1f)
	{
		ApplyProfile(profile, _source);
		// The modifier scales the profile volume that ApplyProfile just set. For example, 0.8
		// times 0.5 gives 0.4.
		_source.volume *= volumeModifier;

		_stopAfterTime = stopAfterTime > 0f;
		_timeUntilStop = stopAfterTime;

		// Restarting a looping clip during its fade-out cancels the fade and re-arms LateUpdate,
		// so the loop continues.
		if(profile.Loop && _stoppingOverTime)
		{
			StopAllCoroutines();
			_stoppingOverTime = false;
			_startedPlaying = true;
		}

		ClipType = clipType;
		_followTransform = follow;
		_activeAudio = activeAudio;

		// A source that is already playing only takes on the new settings and target; it is not
		// restarted.
		if(_isPlaying) return;
		_source.PlayDelayed(Mathf.Max(0f, profile.StartDelay));

		_startedPlaying = true;
		_isPlaying = true;
	}

	//* Internal

	private void LateUpdate()
	{
		// Idle sources, and sources already fading out, skip all checks.
		if(!_startedPlaying) return;

		if(_stopAfterTime)
		{
			_timeUntilStop -= Time.deltaTime;
			if(_timeUntilStop <= 0f)
				HandleStop();
		}

		if(!_source.isPlaying && !_source.loop) HandleStop();
		// Without a follow target, a looping clip would never end on its own, so it is stopped.
		if(_followTransform != null)
		{
			transform.position = _followTransform.position;
		}
		else if(_source.loop) HandleStop();
	}

	public void Stop()
	{
		HandleStop();
	}

	private void HandleStop()
	{
		if(!_startedPlaying) return;

		_followTransform = null;
		_startedPlaying = false;

		transform.localPosition = Vector3.zero;

		// Audible clips fade out first and raise completion later. Already-silent clips complete
		// at once.
		if(_source.isPlaying)
		{
			StopAllCoroutines();
			StartCoroutine(StopOverTime());
		}
		else if(OnCompleted != null)
		{
			_isPlaying = false;
			OnCompleted(_activeAudio, this);
		}
	}

	private IEnumerator StopOverTime()
	{
		_stoppingOverTime = true;
		float startVolume = _source.volume;
		float startTime = 0.25f;
		float time = startTime;
		while(time > 0f)
		{
			yield return new WaitForEndOfFrame();
			time -= Time.deltaTime;
			// Linear fade: 0.1 s into the 0.25 s fade, the remaining time is 0.15 s, giving 60% of
			// the starting volume.
			_source.volume = startVolume * time / startTime;
		}

		_source.volume = 0f;
		_source.Stop();
		if(OnCompleted != null)
		{
			_isPlaying = false;
			OnCompleted(_activeAudio, this);
		}
		_stoppingOverTime = false;
	}

	/// <summary>
	/// Clears the record and follow target so the pooled source keeps no link to its previous use.
	/// </summary>
	public void Reset()
	{
		_activeAudio = null;
		_followTransform = null;
	}

	//* Util
	private static void ApplyProfile(FO_ClipProfile profile, AudioSource source)
	{
		source.clip = profile.Clip;
		source.volume = profile.Volume;
		source.spatialBlend = profile.SpatialBlend;
		source.outputAudioMixerGroup = profile.AudioMixerGroup;
		source.loop = profile.Loop;

		source.minDistance = profile.DistanceFalloff_Min;
		source.maxDistance = profile.DistanceFalloff_Max;

		source.pitch = CX_Utility.SelectRandom(profile.PitchRange);
	}	
}
