// Stand-in for the Unity engine: AudioSource, AudioClip and UnityEngine.Audio.AudioMixerGroup (no sound is made), written from the game's calls.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        // Unity's factory; the host makes placeholder clips with it (length = lengthSamples / frequency seconds).
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (frequency <= 0) throw new ArgumentException("frequency must be positive");
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = Math.Max(0, lengthSamples);
            clip.channels = channels;
            clip.frequency = frequency;
            return clip;
        }
    }

    // Plays nothing; isPlaying stays true for the clip's length (scaled by pitch) after Play, forever when looping.
    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip _clip;
        [SerializeField] private float _volume = 1f;
        [SerializeField] private float _pitch = 1f;
        [SerializeField] private bool _loop;
        [SerializeField] private float _spatialBlend;
        [SerializeField] private float _minDistance = 1f;
        [SerializeField] private float _maxDistance = 500f;
        [SerializeField] private Audio.AudioMixerGroup _outputAudioMixerGroup;

        private bool _playing;
        private float _startTime;

        public AudioClip clip { get { return _clip; } set { _clip = value; } }
        public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
        public float pitch { get { return _pitch; } set { _pitch = Mathf.Clamp(value, -3f, 3f); } }
        public bool loop { get { return _loop; } set { _loop = value; } }
        public float spatialBlend { get { return _spatialBlend; } set { _spatialBlend = Mathf.Clamp01(value); } }
        public float minDistance { get { return _minDistance; } set { _minDistance = Mathf.Max(0f, value); } }
        public float maxDistance { get { return _maxDistance; } set { _maxDistance = Mathf.Max(0f, value); } }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get { return _outputAudioMixerGroup; } set { _outputAudioMixerGroup = value; } }

        public bool isPlaying
        {
            get
            {
                if (!_playing || _clip == null || !isActiveAndEnabled) return false;
                if (_loop) return true;
                float speed = Mathf.Abs(_pitch);
                if (speed < 1e-4f) return true; // a clip at pitch 0 never advances
                return Time.time < _startTime + _clip.length / speed;
            }
        }

        // isPlaying is already true during the delay.
        public void PlayDelayed(float delay)
        {
            if (_clip == null) return;
            _playing = true;
            _startTime = Time.time + Mathf.Max(0f, delay);
        }

        public void Stop() { _playing = false; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
