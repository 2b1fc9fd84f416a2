/*
 * Serializable data for the audio system. An audio profile holds up to five clip settings: start,
 * while active, variation start, while variation, and end. Each clip setting carries the clip,
 * delay, mixer group, loop flag, volume, spatial blend, distance falloff and pitch range.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

[Serializable]
public class FO_AudioProfile 
{
	[HideInInspector] public string Name = "PF_001";
	public FO_ClipProfile PlayOnStart;
	public FO_ClipProfile PlayWhileActive;
	public FO_ClipProfile PlayOnVariation;
	public FO_ClipProfile PlayWhileVariation;
	public FO_ClipProfile PlayAtEnd;
}

[Serializable]
public class FO_ClipProfile 
{
	public AudioClip Clip;
	public float StartDelay;
	public AudioMixerGroup AudioMixerGroup;
	public bool Loop;
	public float Volume = 1f;
	public float SpatialBlend = 1f;
	public float DistanceFalloff_Min = 400f;
	public float DistanceFalloff_Max = 2000f;
	[Space(8)]
	public Vector2 PitchRange = new Vector2(0.95f, 1.05f);
}
