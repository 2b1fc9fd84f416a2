/*
 * Groups the pooled SFX sources that one audio profile is playing at one transform, keyed by clip
 * type. IsCompleted is true only when none of those sources is still playing, which includes the
 * case where there are none.
 */
using System.Collections.Generic;
using UnityEngine;

public class FO_ActiveAudio 
{
	public Transform PlayAt;
	public FO_AudioProfile Profile;
	public Dictionary<FO_ClipType, FO_AudioSource_SFX> ActiveSources = new Dictionary<FO_ClipType, FO_AudioSource_SFX>();

	public FO_ActiveAudio(Transform playAt, FO_AudioProfile profile)
	{
		Profile = profile;
		PlayAt = playAt;
	}

	public static bool IsCompleted(FO_ActiveAudio activeAudio)
	{
		bool completed = true;
		foreach(KeyValuePair<FO_ClipType, FO_AudioSource_SFX> pair in activeAudio.ActiveSources)
		{
			if(pair.Value.IsPlaying)
			{
				completed = false;
				break;
			}
		}
		return completed;
	}
}
