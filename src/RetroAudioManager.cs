/*
 * Plays sound effects through a fixed ring of child AudioSources, each paired with a low-pass
 * filter, behind one persistent Instance. Each play request takes the next source in turn and sets
 * its volume from the requested level, a cached per-clip loudness gain and a small random offset,
 * with optional random pitch. The gain comes from scanning the clip's samples once, so
 * PreCacheClips can pay that cost ahead of time. Awake builds the pool, so it must run before any
 * play call.
 */
using UnityEngine;
using System.Collections.Generic;

public class RetroAudioManager : MonoBehaviour
{
    /// <summary>
    /// Set only by the first manager to wake; later copies destroy their own GameObject, so this
    /// one survives scene loads.
    /// </summary>
    public static RetroAudioManager Instance { get; private set; }
    
    [Header("=== РЕТРО ЭФФЕКТ ===")]
    [SerializeField, Tooltip("Включить ретро эффект")]
    private bool enableRetroEffect = true;
    
    [SerializeField, Tooltip("Минимальный питч"), Range(0.5f, 1f)]
    private float pitchVariationMin = 0.85f;
    
    [SerializeField, Tooltip("Максимальный питч"), Range(1f, 1.5f)]
    private float pitchVariationMax = 1.15f;
    
    [SerializeField, Tooltip("Частота среза фильтра низких частот")]
    private float lowPassCutoff = 4000f;
    
    [Header("=== НОРМАЛИЗАЦИЯ ГРОМКОСТИ ===")]
    [SerializeField, Tooltip("Включить нормализацию")]
    private bool enableNormalization = true;
    
    [SerializeField, Tooltip("Целевая громкость"), Range(0.1f, 1f)]
    private float targetVolume = 0.7f;
    
    [SerializeField, Tooltip("Сила нормализации"), Range(0f, 1f)]
    private float normalizationStrength = 0.8f;
    
    [SerializeField, Tooltip("Минимальный порог громкости"), Range(0f, 0.5f)]
    private float minVolumeThreshold = 0.1f;
    
    [SerializeField, Tooltip("Максимальный порог громкости"), Range(0.5f, 1f)]
    private float maxVolumeThreshold = 1f;
    
    [Header("=== ВАРИАЦИЯ ===")]
    [SerializeField, Tooltip("Случайное отклонение громкости"), Range(0f, 0.2f)]
    private float volumeVariation = 0.05f;
    
    [Header("=== ПУЛ АУДИО ===")]
    [SerializeField, Tooltip("Размер пула источников звука")]
    private int poolSize = 15;
    
    private AudioSource[] audioPool;
    private AudioLowPassFilter[] lowPassFilters;
    /// <summary>
    /// Ring position of the next source; it wraps at poolSize, so with 15 sources the 16th request
    /// reuses the first and restarts whatever it was playing.
    /// </summary>
    private int currentPoolIndex = 0;
    
    /// <summary>
    /// Gain per clip, computed once; later changes to targetVolume or normalizationStrength do not
    /// affect clips already stored here.
    /// </summary>
    private Dictionary<AudioClip, float> normalizedVolumeCache = new Dictionary<AudioClip, float>();
    
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            InitializePool();
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    private void InitializePool()
    {
        audioPool = new AudioSource[poolSize];
        lowPassFilters = new AudioLowPassFilter[poolSize];
        
        for (int i = 0; i < poolSize; i++)
        {
            GameObject go = new GameObject($"RetroAudio_{i}");
            go.transform.parent = transform;
            
            audioPool[i] = go.AddComponent<AudioSource>();
            audioPool[i].playOnAwake = false;
            audioPool[i].spatialBlend = 0f;
            
            lowPassFilters[i] = go.AddComponent<AudioLowPassFilter>();
            lowPassFilters[i].cutoffFrequency = lowPassCutoff;
            lowPassFilters[i].lowpassResonanceQ = 1f;
        }
    }
    
    private float GetNormalizedVolume(AudioClip clip)
    {
        if (clip == null) return 1f;
        
        if (normalizedVolumeCache.TryGetValue(clip, out float cached))
            return cached;
        
        // Samples are interleaved by channel, so the 44100-value window below covers one second of
        // a mono 44.1 kHz clip but only half a second of a stereo one.
        float[] samples = new float[clip.samples * clip.channels];
        clip.GetData(samples, 0);
        
        float sum = 0f;
        int sampleCount = Mathf.Min(samples.Length, 44100);
        for (int i = 0; i < sampleCount; i++)
        {
            sum += samples[i] * samples[i];
        }
        float rms = Mathf.Sqrt(sum / sampleCount);
        
        float peak = 0f;
        for (int i = 0; i < sampleCount; i++)
        {
            float abs = Mathf.Abs(samples[i]);
            if (abs > peak) peak = abs;
        }
        
        // Blends average energy with half the peak, e.g. rms 0.2 and peak 0.8 give (0.2 + 0.4) /
        // 1.5 = 0.4.
        float perceivedLoudness = (rms + peak * 0.5f) / 1.5f;
        
        float normalizedVolume = 1f;
        
        // Near-silent clips keep a gain of 1 rather than dividing by almost nothing.
        if (perceivedLoudness > 0.001f)
        {
            float rmsNormalization = targetVolume / perceivedLoudness;
            
            rmsNormalization = Mathf.Clamp(rmsNormalization, 0.3f, 3.0f);
            
            // Continuing the example with targetVolume 0.7: 0.7 / 0.4 = 1.75, and strength 0.8
            // moves the gain 80% of the way from 1, giving 1.6.
            normalizedVolume = Mathf.Lerp(1f, rmsNormalization, normalizationStrength);
        }
        
        normalizedVolumeCache[clip] = normalizedVolume;
        return normalizedVolume;
    }
    
    private float CalculateFinalVolume(AudioClip clip, float requestedVolume)
    {
        float finalVolume = requestedVolume;
        
        if (enableNormalization && clip != null)
        {
            finalVolume *= GetNormalizedVolume(clip);
        }
        
        finalVolume += Random.Range(-volumeVariation, volumeVariation);
        
        // With gain 1.6 and requested volume 1, the result 1.6 ± 0.05 is cut to
        // maxVolumeThreshold; the floor keeps quiet requests at minVolumeThreshold or above.
        finalVolume = Mathf.Clamp(finalVolume, minVolumeThreshold, maxVolumeThreshold);
        
        return finalVolume;
    }
    
    private AudioSource GetNextSource()
    {
        AudioSource source = audioPool[currentPoolIndex];
        
        // Re-applied on every take so a runtime change to lowPassCutoff reaches each source as it
        // is reused.
        lowPassFilters[currentPoolIndex].cutoffFrequency = lowPassCutoff;
        
        currentPoolIndex = (currentPoolIndex + 1) % poolSize;
        return source;
    }
    
    public void PlayRetro(AudioClip clip, float volume = 1f, bool randomPitch = true)
    {
        if (clip == null) return;
        
        AudioSource source = GetNextSource();
        
        source.clip = clip;
        // Reset because PlayRetroAtPosition may have left this pooled source 3D at an old
        // position.
        source.spatialBlend = 0f;
        source.volume = CalculateFinalVolume(clip, volume);
        
        if (enableRetroEffect && randomPitch)
        {
            source.pitch = Random.Range(pitchVariationMin, pitchVariationMax);
        }
        else
        {
            source.pitch = 1f;
        }
        
        source.Play();
    }
    
    public void PlayRetroRandom(AudioClip[] clips, float volume = 1f)
    {
        if (clips == null || clips.Length == 0) return;
        PlayRetro(clips[Random.Range(0, clips.Length)], volume);
    }
    
    public void PlayRetroAtPosition(AudioClip clip, Vector3 position, float volume = 1f, float spatialBlend = 1f)
    {
        if (clip == null) return;
        
        AudioSource source = GetNextSource();
        source.transform.position = position;
        
        source.clip = clip;
        source.spatialBlend = spatialBlend;
        source.volume = CalculateFinalVolume(clip, volume);
        
        // Unlike PlayRetro there is no opt-out: pitch varies whenever the retro effect is on.
        source.pitch = enableRetroEffect ? Random.Range(pitchVariationMin, pitchVariationMax) : 1f;
        
        source.Play();
    }
    
    public void PreCacheClips(AudioClip[] clips)
    {
        if (clips == null) return;
        
        foreach (var clip in clips)
        {
            if (clip != null)
            {
                // The result is discarded; the call only fills normalizedVolumeCache so the sample
                // scan happens here instead of on first play.
                GetNormalizedVolume(clip);
            }
        }
    }
}
