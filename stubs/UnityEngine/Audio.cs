// Stand-in for the Unity engine: audio sources and clips. It keeps clips, volumes and samples and sounds nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : Object
    {
        float[] data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency == 0 ? 0f : (float)samples / frequency;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        public bool GetData(float[] target, int offset)
        {
            for (int i = 0; i < target.Length; i++) target[i] = data.Length == 0 ? 0f : data[(offset * channels + i) % data.Length];
            return true;
        }
        public bool SetData(float[] source, int offset)
        {
            for (int i = 0; i < source.Length && offset * channels + i < data.Length; i++) data[offset * channels + i] = source[i];
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public AudioRolloffMode rolloffMode { get; set; }
        [NonSerialized] bool playing;
        [NonSerialized] float startTime, oneShotEnd = -1f;
        /// <summary>What PlayOneShot was given, in order: clip and volume scale.</summary>
        public readonly List<(AudioClip clip, float volumeScale)> oneShots = new List<(AudioClip, float)>();

        public bool isPlaying =>
            (playing && clip != null && (loop || Time.time - startTime < clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)))) || Time.time < oneShotEnd;

        public void Play() { playing = true; startTime = Time.time; }
        public void Stop() { playing = false; oneShotEnd = -1f; }
        public void PlayOneShot(AudioClip c) => PlayOneShot(c, 1f);
        public void PlayOneShot(AudioClip c, float scale)
        {
            if (c == null) return;
            oneShots.Add((c, scale));
            oneShotEnd = Mathf.Max(oneShotEnd, Time.time + c.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));
        }
        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() { Stop(); }

        /// <summary>What PlayClipAtPoint was given, in order.</summary>
        public static readonly List<(AudioClip clip, Vector3 position, float volume)> clipsAtPoint = new List<(AudioClip, Vector3, float)>();
        public static void PlayClipAtPoint(AudioClip c, Vector3 p) => PlayClipAtPoint(c, p, 1f);
        public static void PlayClipAtPoint(AudioClip c, Vector3 p, float v)
        {
            if (c == null) return;
            clipsAtPoint.Add((c, p, v));
            var go = new GameObject("One shot audio");
            go.transform.position = p;
            var s = go.AddComponent<AudioSource>();
            s.clip = c; s.volume = v; s.spatialBlend = 1f; s.Play();
            Object.Destroy(go, c.length);
        }
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
        public float lowpassResonanceQ { get; set; } = 1f;
    }

    public class AudioListener : Behaviour { }
}
