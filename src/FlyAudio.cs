/*
 * Plays an enemy's sounds: a looping 3D buzz from one child emitter and one-shot effects, picked
 * at random from clip lists, from a second child. Update reads the vision component's sight flag
 * and awareness to step through suspicious, alerted and lost cues. It also reads the health
 * component's death flag to play a death clip and stop the buzz once. A shared 0.3 second cooldown
 * spaces these cues, while death and the attack sounds called from outside ignore it.
 */
using UnityEngine;

[RequireComponent(typeof(FlyAI))]
[RequireComponent(typeof(AIVision))]
public class FlyAudio : MonoBehaviour
{
    [Header("=== ГРОМКОСТЬ (SAFETY) ===")]
    [Range(0f, 1f)][SerializeField] private float loopVolume = 0.5f;
    [Range(0f, 1f)][SerializeField] private float sfxVolume = 0.8f;
    [SerializeField] private float maxDistance = 20f;

    [Header("=== ЗВУКИ ПОВЕДЕНИЯ ===")]
    [SerializeField] private AudioClip flyBuzzLoop;
    [SerializeField] private AudioClip[] suspiciousClips;
    [SerializeField] private AudioClip[] alertClips;
    [SerializeField] private AudioClip[] lostClips;

    [Header("=== ЗВУКИ БОЯ ===")]
    [SerializeField] private AudioClip[] attackDashClips;
    [SerializeField] private AudioClip[] attackRangeClips;
    [SerializeField] private AudioClip[] deathClips;

    [Header("=== ПИТЧ ===")]
    [SerializeField] private float minPitch = 0.9f;
    [SerializeField] private float maxPitch = 1.1f;

    private AudioSource flyLoopSource;
    private AudioSource sfxSource;
    
    private FlyAI ai;
    private AIVision vision;
    private EnemyHealth health;

    private bool wasSuspicious = false;
    private bool wasAlerted = false;
    private bool isDead = false;
    private float soundCooldown = 0f;

    void Awake()
    {
        ai = GetComponent<FlyAI>();
        vision = GetComponent<AIVision>();
        // Health is optional here; without it the death branch never runs.
        health = GetComponent<EnemyHealth>();
        SetupAudioSources();
    }

    void SetupAudioSources()
    {
        GameObject loopObj = new GameObject("Audio_Buzz");
        loopObj.transform.SetParent(transform);
        loopObj.transform.localPosition = Vector3.zero;
        flyLoopSource = loopObj.AddComponent<AudioSource>();
        
        flyLoopSource.spatialBlend = 1f;
        flyLoopSource.loop = true;
        flyLoopSource.minDistance = 3f;
        flyLoopSource.maxDistance = maxDistance;
        flyLoopSource.rolloffMode = AudioRolloffMode.Linear;
        flyLoopSource.volume = loopVolume;

        if (flyBuzzLoop)
        {
            flyLoopSource.clip = flyBuzzLoop;
            // Pitch is drawn once, so each instance keeps its own buzz pitch.
            flyLoopSource.pitch = Random.Range(minPitch, maxPitch);
            flyLoopSource.Play();
        }

        GameObject sfxObj = new GameObject("Audio_SFX");
        sfxObj.transform.SetParent(transform);
        sfxObj.transform.localPosition = Vector3.zero;
        sfxSource = sfxObj.AddComponent<AudioSource>();

        sfxSource.spatialBlend = 1f;
        sfxSource.loop = false;
        sfxSource.minDistance = 3f;
        sfxSource.maxDistance = maxDistance;
        sfxSource.rolloffMode = AudioRolloffMode.Linear;
    }

    void Update()
    {
        if (isDead) return;

        if (soundCooldown > 0) soundCooldown -= Time.deltaTime;

        if (health != null && health.IsDead)
        {
            PlayRandomSFX(deathClips, true);
            if (flyLoopSource) flyLoopSource.Stop();
            // isDead latches, so the death clip plays once and Update does nothing afterward.
            isDead = true;
        }
        else
        {
            HandleBehaviorSounds();
        }
    }

    void HandleBehaviorSounds()
    {
        if (!vision) return;

        bool seesPlayer = vision.CanSeePlayer;
        float awareness = vision.Awareness;

        // The suspicious cue fires once per episode while the player is seen and awareness is
        // below 0.99; the flag is set even when the cooldown drops the clip.
        if (seesPlayer && !wasSuspicious && awareness < 0.99f)
        {
            PlayRandomSFX(suspiciousClips);
            wasSuspicious = true;
        }

        // The alert fires once when awareness reaches 0.99, whether or not the suspicious cue came
        // first.
        if (awareness >= 0.99f && !wasAlerted)
        {
            PlayRandomSFX(alertClips);
            wasAlerted = true;
        }

        // Awareness at or below 0 ends the episode. The lost cue plays only if the alert was
        // reached, and both flags reset so the cues can fire again.
        if ((wasSuspicious || wasAlerted) && awareness <= 0f)
        {
            if (wasAlerted) PlayRandomSFX(lostClips);
            wasSuspicious = false;
            wasAlerted = false;
        }
    }

    void PlayRandomSFX(AudioClip[] clips, bool ignoreCooldown = false)
    {
        if (!ignoreCooldown && soundCooldown > 0) return;
        if (sfxSource && clips != null && clips.Length > 0)
        {
            AudioClip clip = clips[Random.Range(0, clips.Length)];
            sfxSource.pitch = Random.Range(minPitch, maxPitch);
            sfxSource.PlayOneShot(clip, sfxVolume);
            // Every clip that plays, including those that skipped the cooldown check, restarts the
            // 0.3 second cooldown.
            soundCooldown = 0.3f;
        }
    }

    public void PlayDashSound() { PlayRandomSFX(attackDashClips, true); }
    public void PlayRangeSound() { PlayRandomSFX(attackRangeClips, true); }
}
