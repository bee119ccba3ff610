/*
 * Plays one looping clip as a 3D sound from a child object set at an offset from this one. Awake
 * creates the child and its AudioSource, and ApplySettings copies the inspector values onto it and
 * starts playback; inspector edits made during play run it again through OnValidate.
 */
using UnityEngine;

public class SimpleAudioEmitter : MonoBehaviour
{
    [Header("=== НАСТРОЙКИ ЗВУКА ===")]
    [SerializeField] private AudioClip clip;

    [Range(0f, 1f)]
    [SerializeField] private float volume = 1f;
    
    [Range(0.1f, 3f)]
    [SerializeField] private float pitch = 1f;

    [Header("=== ПОЗИЦИЯ ===")]
    [Tooltip("Сдвиг источника звука относительно объекта")]
    [SerializeField] private Vector3 soundOffset = Vector3.zero;
    
    [Header("=== 3D НАСТРОЙКИ ===")]
    [SerializeField] private float minDistance = 1f;
    [SerializeField] private float maxDistance = 15f;
    [SerializeField] private AudioRolloffMode rolloffMode = AudioRolloffMode.Linear;
    
    [Header("=== РАНДОМИЗАЦИЯ ===")]
    [SerializeField] private bool randomStartPitch = false;
    [SerializeField] private float randomPitchRange = 0.1f;

    private AudioSource source;
    private GameObject audioChild;

    private void Awake()
    {
        audioChild = new GameObject("Audio_Point");
        audioChild.transform.SetParent(transform);
        audioChild.transform.localPosition = soundOffset;

        source = audioChild.AddComponent<AudioSource>();
        
        source.playOnAwake = true; 
        source.loop = true;
        source.spatialBlend = 1f;
        // Doppler is off, so moving the object does not bend the pitch.
        source.dopplerLevel = 0f;

        ApplySettings();
    }

    private void OnValidate()
    {
        if (Application.isPlaying && source != null)
        {
            ApplySettings();
            
            if (audioChild)
                audioChild.transform.localPosition = soundOffset;
        }
    }

    private void ApplySettings()
    {
        // Without a clip nothing is assigned or played.
        if (!source || !clip) return;

        source.clip = clip;
        source.volume = volume;
        source.pitch = pitch;
        source.minDistance = minDistance;
        source.maxDistance = maxDistance;
        source.rolloffMode = rolloffMode;

        // The random pitch offset is added only when playback starts, so a later edit during play
        // resets pitch to the inspector value; e.g. a range of 0.1 around pitch 1 gives 0.9 to
        // 1.1.
        if (!source.isPlaying && Application.isPlaying)
        {
            if (randomStartPitch) source.pitch += Random.Range(-randomPitchRange, randomPitchRange);
            source.Play();
        }
    }

    /// <summary>
    /// In the editor, draws a green marker and a line to the sound point, a yellow sphere at
    /// minDistance and a faint red one at maxDistance.
    /// </summary>
    private void OnDrawGizmos()
    {
        Vector3 soundPos = transform.TransformPoint(soundOffset);
        
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(soundPos, 0.2f);
        Gizmos.DrawLine(transform.position, soundPos);
        
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(soundPos, minDistance);
        
        Gizmos.color = new Color(1, 0, 0, 0.3f);
        Gizmos.DrawWireSphere(soundPos, maxDistance);
    }
}
