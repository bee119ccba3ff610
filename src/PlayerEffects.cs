/*
 * Turns player, climbing, grapple and combat events into sounds, and drives a set of continuous
 * loops from per-frame state. One-shot sounds go through the shared RetroAudioManager, which is
 * looked up in Start, so any event that fires before Start, or while no manager exists, produces
 * no sound. Each continuous sound (wind, climbing, tongue pull, poison) owns a child AudioSource
 * that starts playing at zero volume in Awake and afterwards is only faded or switched in volume,
 * while the charge loop is started and stopped on demand. Update measures speed first, then runs
 * the handlers that read it, and records grounded, crouching and vertical-velocity state last so
 * the next frame and the landing event compare against it. After the death event Update stops
 * doing anything.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerController))]
public class PlayerEffects : MonoBehaviour
{
    [Header("=== ШАГИ ===")]
    [SerializeField] private AudioClip[] footstepClips;
    [SerializeField, Range(0f, 1f)] private float footstepVolume = 0.7f;
    /// <summary>
    /// Footstep volume is footstepVolume times one of these multipliers, with crouching taking
    /// priority over running; the defaults give 0.28 crouched, 0.7 walking and 0.84 running.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float crouchVolumeMultiplier = 0.4f;
    [SerializeField, Range(0.5f, 2f)] private float runVolumeMultiplier = 1.2f;

    [Header("=== ОБЫЧНЫЙ ПРЫЖОК ===")]
    [SerializeField] private AudioClip[] jumpClips;
    [SerializeField, Range(0f, 1f)] private float jumpVolume = 0.8f;

    [Header("=== СУПЕР ПРЫЖОК ===")]
    [SerializeField] private AudioClip[] leapClips;
    [SerializeField] private AudioClip chargeLoopClip;
    [SerializeField, Range(0f, 1f)] private float leapVolume = 1f;
    [SerializeField, Range(0f, 1f)] private float chargeVolume = 0.3f;

    [Header("=== СКАЛОЛАЗАНИЕ (РУКИ) ===")]
    [SerializeField] private AudioClip[] gripClips;
    [SerializeField, Range(0f, 1f)] private float gripVolume = 0.7f;
    [SerializeField] private AudioClip[] releaseClips;
    [SerializeField, Range(0f, 1f)] private float releaseVolume = 0.5f;
    [SerializeField] private AudioClip climbMoveLoopClip;
    [SerializeField, Range(0f, 1f)] private float climbMoveVolume = 0.6f;
    [SerializeField] private AudioClip dynoJumpClip;
    [SerializeField, Range(0f, 1f)] private float dynoJumpVolume = 0.9f;

    [Header("=== ЯЗЫК-КРЮК ===")]
    [SerializeField] private AudioClip tongueShootClip;
    [SerializeField, Range(0f, 1f)] private float tongueShootVolume = 0.8f;
    [SerializeField] private AudioClip tongueHitWallClip;
    [SerializeField, Range(0f, 1f)] private float tongueHitVolume = 1f;
    [SerializeField] private AudioClip tongueHitItemClip;
    [SerializeField, Range(0f, 1f)] private float tongueHitItemVolume = 1f;
    [SerializeField] private AudioClip tongueRetractClip;
    [SerializeField, Range(0f, 1f)] private float tongueRetractVolume = 0.6f;
    [SerializeField] private AudioClip tonguePullLoopClip;
    [SerializeField, Range(0f, 1f)] private float tonguePullVolume = 0.5f;

    [Header("=== ЗДОРОВЬЕ И УРОН ===")]
    [SerializeField] private AudioClip[] damageClips;
    [SerializeField, Range(0f, 1f)] private float damageVolume = 1f;
    [SerializeField] private AudioClip heavyDamageClip;
    /// <summary>
    /// A hit of at least heavyDamageThreshold picks heavyDamageClip instead of a random damage
    /// clip, and damageSoundCooldown seconds must pass between two damage sounds of either kind.
    /// </summary>
    [SerializeField] private float heavyDamageThreshold = 25f;
    [SerializeField] private float damageSoundCooldown = 2f;
    [SerializeField] private AudioClip healClip;
    [SerializeField, Range(0f, 1f)] private float healVolume = 0.8f;

    [Header("=== СМЕРТЬ ===")]
    [SerializeField] private AudioClip[] deathClips;
    [SerializeField, Range(0f, 1f)] private float deathVolume = 1f;
    [SerializeField] private AudioClip deathFallClip;
    /// <summary>
    /// The fall clip plays this many seconds after the death clips, at 80% of deathVolume.
    /// </summary>
    [SerializeField] private float deathFallSoundDelay = 0.3f;

    [Header("=== ОТРАВЛЕНИЕ (ЯД) ===")]
    [SerializeField] private AudioClip poisonLoopClip;
    [SerializeField, Range(0f, 1f)] private float poisonVolume = 0.5f;

    [Header("=== БОЙ (УДАРЫ) ===")]
    [SerializeField] private AudioClip[] punchWhooshClips;
    [SerializeField, Range(0f, 1f)] private float punchVolume = 0.5f;
    [SerializeField] private AudioClip[] impactClips;
    [SerializeField, Range(0f, 1f)] private float impactVolume = 0.8f;
    [SerializeField, Tooltip("Звук усиленного удара (Комбо/Финишер)")]
    private AudioClip finisherClip;
    [SerializeField, Range(0f, 1f)] private float finisherVolume = 1f;
    [SerializeField] private AudioClip combatModeEnterClip;
    [SerializeField] private AudioClip combatModeExitClip;
    [SerializeField, Range(0f, 1f)] private float modeSwitchVolume = 0.6f;

    [Header("=== БЛОК (ЩИТ) ===")]
    [SerializeField] private AudioClip blockRaiseClip;
    [SerializeField] private AudioClip[] blockHitClips;
    [SerializeField] private float blockVolume = 0.8f;

    [Header("=== ПРИЗЕМЛЕНИЕ ===")]
    [SerializeField] private AudioClip[] landClips;
    [SerializeField] private AudioClip hardLandClip;
    [SerializeField, Range(0f, 1f)] private float landVolume = 0.9f;
    /// <summary>
    /// Both speeds are compared with the absolute vertical velocity of the last airborne frame:
    /// below minLandVelocity no sound plays, and at or above hardLandVelocity the hard landing clip
    /// is chosen.
    /// </summary>
    [SerializeField] private float hardLandVelocity = 10f;
    [SerializeField] private float minLandVelocity = 1f;

    [Header("=== ПРИСЕДАНИЕ ===")]
    [SerializeField] private AudioClip crouchDownClip;
    [SerializeField] private AudioClip crouchUpClip;
    [SerializeField, Range(0f, 1f)] private float crouchVolume = 0.5f;

    [Header("=== ДЫХАНИЕ ===")]
    [SerializeField] private AudioClip[] breathingClips;
    [SerializeField, Range(0f, 1f)] private float breathVolume = 0.3f;
    /// <summary>
    /// Seconds between breaths while stamina is low; exhaustedBreathInterval replaces it while the
    /// player is exhausted.
    /// </summary>
    [SerializeField] private float breathInterval = 4f;
    [SerializeField] private float exhaustedBreathInterval = 1.2f;
    [SerializeField] private AudioClip exhaustedBreathClip;

    [Header("=== ЗАРЯДЫ ПРЫЖКА ===")]
    [SerializeField] private AudioClip leapChargeRestoredClip;
    [SerializeField, Range(0f, 1f)] private float leapChargeRestoredVolume = 0.5f;

    [Header("=== ЗВУК ВЕТРА ===")]
    [SerializeField] private AudioClip windLoopClip;
    /// <summary>
    /// Wind volume and pitch ramp linearly between windMinSpeed and windMaxSpeed, and windSmoothing
    /// is the per-second rate of the Lerp toward those targets.
    /// </summary>
    [SerializeField] private float windMinSpeed = 8f;
    [SerializeField] private float windMaxSpeed = 30f;
    [SerializeField, Range(0f, 1f)] private float windMaxVolume = 0.7f;
    [SerializeField] private float windPitchMin = 0.8f;
    [SerializeField] private float windPitchMax = 1.4f;
    [SerializeField] private float windSmoothing = 5f;

    /// <summary>
    /// MAX_INTENSE_DAMAGE is the damage at which damage volume reaches full damageVolume. The
    /// CLIMB_ constants map climbing speed 0 to 3 onto pitch 0.8 to 1.2. LOOP_MIN_SPEED is the
    /// speed below which the climb loop counts as still.
    /// </summary>
    private const float MAX_INTENSE_DAMAGE = 50f;
    private const float LOOP_VOLUME_SMOOTHING = 5f;
    private const float DYNO_JUMP_SPEED_THRESHOLD = 5f;
    private const float LOOP_MIN_SPEED = 0.1f;
    private const float CLIMB_LOOP_SMOOTHING = 10f;
    private const float CLIMB_PITCH_MIN = 0.8f;
    private const float CLIMB_PITCH_MAX = 1.2f;
    private const float CLIMB_SPEED_MAX = 3f;

    /// <summary>
    /// Climbing, tongue and combat systems come from GetComponent without a RequireComponent, so
    /// each may be null, and every use checks for that.
    /// </summary>
    private PlayerController player;
    private WallClimbingSystem climbingSystem;
    private TongueGrappleSystem tongueSystem;
    private PlayerCombatSystem combatSystem;
    private RetroAudioManager audioManager;
    
    /// <summary>
    /// One looping source per continuous sound, created as children of this object in Awake and all
    /// set to 2D.
    /// </summary>
    private AudioSource chargeAudioSource;
    private AudioSource windAudioSource;
    private AudioSource climbMoveAudioSource;
    private AudioSource tonguePullAudioSource;
    private AudioSource poisonAudioSource;

    /// <summary>
    /// Previous-frame values, written by TrackState at the end of Update and read by
    /// HandleCrouchSounds at the start of the next one.
    /// </summary>
    private bool wasGrounded;
    private bool wasCrouching;
    /// <summary>
    /// Updated only while airborne, so it still holds the falling speed when the landing event
    /// arrives.
    /// </summary>
    private float lastVerticalVelocity;
    private float breathTimer;
    private float currentWindVolume;
    private Vector3 lastPosition;
    private float currentSpeed;
    /// <summary>
    /// Starting at -10 lets the first hit at time zero pass the cooldown check, since 0 is not less
    /// than -10 + 2.
    /// </summary>
    private float lastDamageSoundTime = -10f;
    /// <summary>
    /// Set by the death handler; once true, Update returns at once.
    /// </summary>
    private bool isDead = false;

    /// <summary>
    /// Awake runs before OnEnable, so player is already set when SubscribeEvents dereferences it.
    /// </summary>
    private void Awake()
    {
        player = GetComponent<PlayerController>();
        climbingSystem = GetComponent<WallClimbingSystem>();
        tongueSystem = GetComponent<TongueGrappleSystem>();
        combatSystem = GetComponent<PlayerCombatSystem>();

        CreateAudioSources();
    }

    /// <summary>
    /// Handlers are attached only while the component is enabled, so a disabled component plays no
    /// event sounds and re-enabling attaches them again.
    /// </summary>
    private void OnEnable() => SubscribeEvents();
    private void OnDisable() => UnsubscribeEvents();

    private void Start()
    {
        // The manager is read here rather than in Awake. Handlers subscribed in OnEnable can fire
        // before this line runs and then find audioManager null.
        audioManager = RetroAudioManager.Instance;
        
        // Seeding the previous state with the current one keeps the first frame from seeing a
        // false crouch transition.
        wasGrounded = player.IsGrounded;
        wasCrouching = player.IsCrouching;
        // Seeding lastPosition makes the first CalculateSpeed measure real movement rather than
        // the distance from the world origin.
        lastPosition = transform.position;

        PreCacheAllClips();
    }

    private void Update()
    {
        // After death no loop is updated again, so the zero volumes set by StopAllLoopingSounds
        // stay in place.
        if (isDead) return;

        // CalculateSpeed must come before the climbing, tongue and wind handlers that read
        // currentSpeed. TrackState must come last so the was-values describe the previous frame.
        CalculateSpeed();
        HandleCrouchSounds();
        HandleBreathing();
        HandleChargeSoundPitch();
        HandleClimbingLoop();
        HandleTongueLoop();
        UpdateWindSound();
        TrackState();
    }

    private void CreateAudioSources()
    {
        // The charge source is only configured here and not started; StartChargeSound assigns the
        // clip and plays it.
        GameObject chargeObj = new GameObject("ChargeAudio");
        chargeObj.transform.SetParent(transform);
        chargeAudioSource = chargeObj.AddComponent<AudioSource>();
        chargeAudioSource.loop = true;
        chargeAudioSource.playOnAwake = false;
        chargeAudioSource.spatialBlend = 0f;

        // Each loop source with an assigned clip starts playing at volume 0, and from then on only
        // its volume decides whether it is heard, so the loop never restarts from its beginning.
        // With no clip the source stays silent and never plays.
        GameObject windObj = new GameObject("WindAudio");
        windObj.transform.SetParent(transform);
        windAudioSource = windObj.AddComponent<AudioSource>();
        windAudioSource.loop = true;
        windAudioSource.playOnAwake = false;
        windAudioSource.spatialBlend = 0f; // 2D звук
        windAudioSource.volume = 0f;
        if (windLoopClip != null)
        {
            windAudioSource.clip = windLoopClip;
            windAudioSource.Play();
        }

        GameObject climbObj = new GameObject("ClimbMoveAudio");
        climbObj.transform.SetParent(transform);
        climbMoveAudioSource = climbObj.AddComponent<AudioSource>();
        climbMoveAudioSource.loop = true;
        climbMoveAudioSource.playOnAwake = false;
        climbMoveAudioSource.spatialBlend = 0f;
        climbMoveAudioSource.volume = 0f;
        if (climbMoveLoopClip != null)
        {
            climbMoveAudioSource.clip = climbMoveLoopClip;
            climbMoveAudioSource.Play();
        }

        GameObject tongueObj = new GameObject("TonguePullAudio");
        tongueObj.transform.SetParent(transform);
        tonguePullAudioSource = tongueObj.AddComponent<AudioSource>();
        tonguePullAudioSource.loop = true;
        tonguePullAudioSource.playOnAwake = false;
        tonguePullAudioSource.spatialBlend = 0f;
        tonguePullAudioSource.volume = 0f;
        if (tonguePullLoopClip != null)
        {
            tonguePullAudioSource.clip = tonguePullLoopClip;
            tonguePullAudioSource.Play();
        }

        GameObject poisonObj = new GameObject("PoisonAudio");
        poisonObj.transform.SetParent(transform);
        poisonAudioSource = poisonObj.AddComponent<AudioSource>();
        poisonAudioSource.loop = true;
        poisonAudioSource.playOnAwake = false;
        poisonAudioSource.spatialBlend = 0f;
        poisonAudioSource.volume = 0f;
        if (poisonLoopClip != null)
        {
            poisonAudioSource.clip = poisonLoopClip;
            poisonAudioSource.Play();
        }
    }

    /// <summary>
    /// Every handler added here has a matching removal in UnsubscribeEvents; adding one without the
    /// other leaves a handler attached after disable. Both punch events share PlayPunchSound, and
    /// OnStopClimbing goes to PlayDynoJumpSound, which decides for itself whether the release
    /// counts as a dyno.
    /// </summary>
    private void SubscribeEvents()
    {
        player.OnStep += PlayFootstep;
        player.OnJump += PlayJumpSound;
        player.OnLeap += PlayLeapSound;
        player.OnLand += PlayLandSound;
        player.OnStartCharge += StartChargeSound;
        player.OnCancelCharge += StopChargeSound;
        player.OnLeapChargeRestored += PlayLeapChargeRestoredSound;
        player.OnDamageTaken += PlayDamageSound;
        player.OnHeal += PlayHealSound;
        player.OnSlowStateChanged += TogglePoisonSound;
        player.OnDeath += PlayDeathSound;

        if (climbingSystem != null)
        {
            climbingSystem.OnPawGrip += PlayGripSound;
            climbingSystem.OnPawRelease += PlayReleaseSound;
            climbingSystem.OnStopClimbing += PlayDynoJumpSound;
        }

        if (tongueSystem != null)
        {
            tongueSystem.OnGrappleShoot += PlayTongueShoot;
            tongueSystem.OnGrappleHitWall += PlayTongueHitWall;
            tongueSystem.OnGrappleHitItem += PlayTongueHitItem;
            tongueSystem.OnGrappleStop += PlayTongueRetract;
        }
        
        if (combatSystem != null)
        {
            combatSystem.OnPunchLeft += PlayPunchSound;
            combatSystem.OnPunchRight += PlayPunchSound;
            combatSystem.OnFinisher += PlayFinisherSound;
            combatSystem.OnHitImpact += PlayImpactSound;
            combatSystem.OnCombatModeChanged += PlayCombatModeSwitchSound;
            combatSystem.OnBlockStateChanged += PlayBlockRaiseSound;
            combatSystem.OnBlockHit += PlayBlockHitSound;
        }
    }

    private void UnsubscribeEvents()
    {
        player.OnStep -= PlayFootstep;
        player.OnJump -= PlayJumpSound;
        player.OnLeap -= PlayLeapSound;
        player.OnLand -= PlayLandSound;
        player.OnStartCharge -= StartChargeSound;
        player.OnCancelCharge -= StopChargeSound;
        player.OnLeapChargeRestored -= PlayLeapChargeRestoredSound;
        player.OnDamageTaken -= PlayDamageSound;
        player.OnHeal -= PlayHealSound;
        player.OnSlowStateChanged -= TogglePoisonSound;
        player.OnDeath -= PlayDeathSound;

        if (climbingSystem != null)
        {
            climbingSystem.OnPawGrip -= PlayGripSound;
            climbingSystem.OnPawRelease -= PlayReleaseSound;
            climbingSystem.OnStopClimbing -= PlayDynoJumpSound;
        }

        if (tongueSystem != null)
        {
            tongueSystem.OnGrappleShoot -= PlayTongueShoot;
            tongueSystem.OnGrappleHitWall -= PlayTongueHitWall;
            tongueSystem.OnGrappleHitItem -= PlayTongueHitItem;
            tongueSystem.OnGrappleStop -= PlayTongueRetract;
        }

        if (combatSystem != null)
        {
            combatSystem.OnPunchLeft -= PlayPunchSound;
            combatSystem.OnPunchRight -= PlayPunchSound;
            combatSystem.OnFinisher -= PlayFinisherSound;
            combatSystem.OnHitImpact -= PlayImpactSound;
            combatSystem.OnCombatModeChanged -= PlayCombatModeSwitchSound;
            combatSystem.OnBlockStateChanged -= PlayBlockRaiseSound;
            combatSystem.OnBlockHit -= PlayBlockHitSound;
        }
    }

    /// <summary>
    /// Warms up the clips played through the manager. Arrays are passed as they are, and single
    /// clips are wrapped in one-element arrays and skipped when unassigned, since a missing Unity
    /// object tests false. Nothing is cached when no manager was found.
    /// </summary>
    private void PreCacheAllClips()
    {
        if (audioManager == null) return;

        audioManager.PreCacheClips(footstepClips);
        audioManager.PreCacheClips(jumpClips);
        audioManager.PreCacheClips(leapClips);
        audioManager.PreCacheClips(landClips);
        audioManager.PreCacheClips(breathingClips);
        audioManager.PreCacheClips(gripClips);
        audioManager.PreCacheClips(releaseClips);
        audioManager.PreCacheClips(damageClips);
        audioManager.PreCacheClips(punchWhooshClips);
        audioManager.PreCacheClips(impactClips);
        audioManager.PreCacheClips(deathClips);
        audioManager.PreCacheClips(blockHitClips);
        
        if (tongueShootClip) audioManager.PreCacheClips(new AudioClip[] { tongueShootClip });
        if (tongueHitWallClip) audioManager.PreCacheClips(new AudioClip[] { tongueHitWallClip });
        if (tongueHitItemClip) audioManager.PreCacheClips(new AudioClip[] { tongueHitItemClip });
        if (tongueRetractClip) audioManager.PreCacheClips(new AudioClip[] { tongueRetractClip });
        if (heavyDamageClip) audioManager.PreCacheClips(new AudioClip[] { heavyDamageClip });
        if (healClip) audioManager.PreCacheClips(new AudioClip[] { healClip });
        if (combatModeEnterClip) audioManager.PreCacheClips(new AudioClip[] { combatModeEnterClip });
        if (combatModeExitClip) audioManager.PreCacheClips(new AudioClip[] { combatModeExitClip });
        if (poisonLoopClip) audioManager.PreCacheClips(new AudioClip[] { poisonLoopClip });
        if (blockRaiseClip) audioManager.PreCacheClips(new AudioClip[] { blockRaiseClip });
        if (finisherClip) audioManager.PreCacheClips(new AudioClip[] { finisherClip });
        if (deathFallClip) audioManager.PreCacheClips(new AudioClip[] { deathFallClip });
        if (hardLandClip) audioManager.PreCacheClips(new AudioClip[] { hardLandClip });
        if (crouchDownClip) audioManager.PreCacheClips(new AudioClip[] { crouchDownClip });
        if (crouchUpClip) audioManager.PreCacheClips(new AudioClip[] { crouchUpClip });
        if (exhaustedBreathClip) audioManager.PreCacheClips(new AudioClip[] { exhaustedBreathClip });
        if (leapChargeRestoredClip) audioManager.PreCacheClips(new AudioClip[] { leapChargeRestoredClip });
        if (dynoJumpClip) audioManager.PreCacheClips(new AudioClip[] { dynoJumpClip });
    }

    /// <summary>
    /// While grounded the vertical velocity is not copied, so the value from the final airborne
    /// frame stays available to PlayLandSound after touchdown.
    /// </summary>
    private void TrackState()
    {
        if (!player.IsGrounded)
        {
            lastVerticalVelocity = player.VerticalVelocity;
        }
        wasGrounded = player.IsGrounded;
        wasCrouching = player.IsCrouching;
    }

    /// <summary>
    /// Speed is the position change divided by the frame time: moving 0.5 units in 0.02 s gives 25.
    /// While airborne the result is raised to at least the controller's absolute vertical velocity,
    /// so 6 from position and -12 vertical gives 12.
    /// </summary>
    private void CalculateSpeed()
    {
        Vector3 currentPosition = transform.position;
        Vector3 velocity = (currentPosition - lastPosition) / Time.deltaTime;
        lastPosition = currentPosition;

        currentSpeed = velocity.magnitude;
        
        if (!player.IsGrounded)
        {
            currentSpeed = Mathf.Max(currentSpeed, Mathf.Abs(player.VerticalVelocity));
        }
    }
    
    /// <summary>
    /// Order: mark dead so Update stops, stop the charge loop, silence the other loops, then play a
    /// death clip and schedule the delayed fall clip.
    /// </summary>
    private void PlayDeathSound()
    {
        if (audioManager == null) return;

        isDead = true;
        StopChargeSound(); 
        StopAllLoopingSounds();

        if (deathClips.Length > 0)
        {
            audioManager.PlayRetroRandom(deathClips, deathVolume);
        }

        if (deathFallClip != null)
        {
            // With deathVolume 1 and the default delay, the fall clip plays 0.3 s later at volume
            // 0.8.
            StartCoroutine(PlayDelayedSound(deathFallClip, deathVolume * 0.8f, deathFallSoundDelay));
        }
    }
    
    /// <summary>
    /// Only volume is zeroed; the sources keep playing silently, so setting a volume again makes
    /// them audible without calling Play.
    /// </summary>
    private void StopAllLoopingSounds()
    {
        if (windAudioSource != null) windAudioSource.volume = 0f;
        if (climbMoveAudioSource != null) climbMoveAudioSource.volume = 0f;
        if (tonguePullAudioSource != null) tonguePullAudioSource.volume = 0f;
        if (poisonAudioSource != null) poisonAudioSource.volume = 0f;
    }

    /// <summary>
    /// Runs as a coroutine on this component. The manager is checked again after the wait because
    /// the delay separates scheduling from playback.
    /// </summary>
    private System.Collections.IEnumerator PlayDelayedSound(AudioClip clip, float volume, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (audioManager != null)
        {
            audioManager.PlayRetro(clip, volume);
        }
    }
    
    /// <summary>
    /// Serves both the left and the right punch event with the same random whoosh.
    /// </summary>
    private void PlayPunchSound()
    {
        if (audioManager != null && punchWhooshClips.Length > 0)
        {
            audioManager.PlayRetroRandom(punchWhooshClips, punchVolume);
        }
    }

    /// <summary>
    /// Plays the same finisher clip whichever side the finisher comes from.
    /// </summary>
    private void PlayFinisherSound(bool isLeft)
    {
        if (audioManager != null && finisherClip != null)
        {
            audioManager.PlayRetro(finisherClip, finisherVolume);
        }
    }
    
    private void PlayImpactSound()
    {
        if (audioManager != null && impactClips.Length > 0)
        {
            audioManager.PlayRetroRandom(impactClips, impactVolume);
        }
    }

    /// <summary>
    /// The clip is chosen by direction. If the clip for that direction is unassigned, the switch is
    /// silent and the other clip is not used instead.
    /// </summary>
    private void PlayCombatModeSwitchSound(bool isEntering)
    {
        if (audioManager == null) return;
        
        if (isEntering && combatModeEnterClip != null)
        {
            audioManager.PlayRetro(combatModeEnterClip, modeSwitchVolume);
        }
        else if (!isEntering && combatModeExitClip != null)
        {
            audioManager.PlayRetro(combatModeExitClip, modeSwitchVolume);
        }
    }

    /// <summary>
    /// Only raising the block plays a sound; lowering it is ignored.
    /// </summary>
    private void PlayBlockRaiseSound(bool isRaising)
    {
        if (isRaising && audioManager != null && blockRaiseClip != null)
        {
            audioManager.PlayRetro(blockRaiseClip, blockVolume);
        }
    }

    private void PlayBlockHitSound()
    {
        if (audioManager != null && blockHitClips.Length > 0)
        {
            audioManager.PlayRetroRandom(blockHitClips, blockVolume);
        }
    }
    /// <summary>
    /// The cooldown check comes first, so a suppressed hit neither plays nor restarts the cooldown.
    /// </summary>
    private void PlayDamageSound(float amount)
    {
        if (audioManager == null) return;

        if (Time.time < lastDamageSoundTime + damageSoundCooldown) return;
        lastDamageSoundTime = Time.time;

        // Volume grows with damage: 0 gives 0.6 of damageVolume, 25 gives intensity 0.5 and 0.8,
        // and 50 or more is clamped to 1.0. A negative amount clamps to 0 and gives 0.6.
        float intensity = Mathf.Clamp01(amount / MAX_INTENSE_DAMAGE);
        float finalVolume = damageVolume * (0.6f + intensity * 0.4f);

        // The heavy clip is used only when assigned; without it heavy hits fall through to the
        // random damage clips at the same computed volume.
        if (amount >= heavyDamageThreshold && heavyDamageClip != null)
        {
            audioManager.PlayRetro(heavyDamageClip, finalVolume);
        }
        else if (damageClips.Length > 0)
        {
            audioManager.PlayRetroRandom(damageClips, finalVolume);
        }
    }

    private void PlayHealSound()
    {
        if (audioManager != null && healClip != null)
        {
            audioManager.PlayRetro(healClip, healVolume);
        }
    }

    /// <summary>
    /// The poison loop is already playing, so this switches its volume at once, without the fade
    /// the other loops use.
    /// </summary>
    private void TogglePoisonSound(bool isSlowed)
    {
        if (poisonAudioSource != null)
        {
            poisonAudioSource.volume = isSlowed ? poisonVolume : 0f;
        }
    }

    private void PlayTongueShoot()
    {
        if (audioManager != null && tongueShootClip != null)
        {
            audioManager.PlayRetro(tongueShootClip, tongueShootVolume);
        }
    }

    private void PlayTongueHitWall()
    {
        if (audioManager != null && tongueHitWallClip != null)
        {
            audioManager.PlayRetro(tongueHitWallClip, tongueHitVolume);
        }
    }

    private void PlayTongueHitItem()
    {
        if (audioManager != null && tongueHitItemClip != null)
        {
            audioManager.PlayRetro(tongueHitItemClip, tongueHitItemVolume);
        }
    }

    private void PlayTongueRetract()
    {
        if (audioManager != null && tongueRetractClip != null)
        {
            audioManager.PlayRetro(tongueRetractClip, tongueRetractVolume);
        }
    }

    /// <summary>
    /// Fades the pull loop toward its target. The Lerp factor is 5 times the frame time, about
    /// 0.083 at 60 fps, so each frame closes about 8% of the remaining gap.
    /// </summary>
    private void HandleTongueLoop()
    {
        if (tonguePullAudioSource == null || tongueSystem == null) return;

        bool isPulling = tongueSystem.IsGrappling;
        float targetVolume = isPulling ? tonguePullVolume : 0f;
        
        tonguePullAudioSource.volume = Mathf.Lerp(tonguePullAudioSource.volume, targetVolume, LOOP_VOLUME_SMOOTHING * Time.deltaTime);

        if (isPulling)
        {
            // Speed 5 gives pitch 1.05, and speeds of 10 or more clamp to 1.3. Pitch is left alone
            // while not pulling, so the fade-out keeps the last pitch.
            tonguePullAudioSource.pitch = Mathf.Lerp(0.8f, 1.3f, currentSpeed / 10f);
        }
    }

    /// <summary>
    /// Both paws share one random grip sound; the side argument does not change it.
    /// </summary>
    private void PlayGripSound(bool isLeft)
    {
        if (audioManager != null && gripClips.Length > 0)
        {
            audioManager.PlayRetroRandom(gripClips, gripVolume);
        }
    }

    private void PlayReleaseSound(bool isLeft)
    {
        if (audioManager != null && releaseClips.Length > 0)
        {
            audioManager.PlayRetroRandom(releaseClips, releaseVolume);
        }
    }

    /// <summary>
    /// Plays only if, when climbing ends, the player is airborne and rising faster than 5. Letting
    /// go while grounded, falling or rising slowly makes no sound.
    /// </summary>
    private void PlayDynoJumpSound()
    {
        if (!player.IsGrounded && player.VerticalVelocity > DYNO_JUMP_SPEED_THRESHOLD && dynoJumpClip != null && audioManager != null)
        {
            audioManager.PlayRetro(dynoJumpClip, dynoJumpVolume);
        }
    }

    private void HandleClimbingLoop()
    {
        if (climbMoveAudioSource == null || climbingSystem == null) return;

        // Movement needs active climbing, at least one paw on the wall and a measured speed above
        // 0.1, so hanging still fades the loop out.
        bool isMoving = climbingSystem.IsClimbing && 
                        (climbingSystem.LeftPawOnWall || climbingSystem.RightPawOnWall) &&
                        currentSpeed > LOOP_MIN_SPEED;

        float targetVolume = isMoving ? climbMoveVolume : 0f;
        
        climbMoveAudioSource.volume = Mathf.Lerp(climbMoveAudioSource.volume, targetVolume, 
            CLIMB_LOOP_SMOOTHING * Time.deltaTime);

        if (isMoving)
        {
            // Speed 1.5 gives pitch 1.0, and speeds of 3 or more clamp to 1.2.
            climbMoveAudioSource.pitch = Mathf.Lerp(CLIMB_PITCH_MIN, CLIMB_PITCH_MAX, 
                currentSpeed / CLIMB_SPEED_MAX);
        }
    }
    
    private void PlayLandSound()
    {
        if (audioManager == null) return;

        // Uses the velocity stored by TrackState on the last airborne frame, because the
        // controller's current value may already describe the grounded state.
        float landVelocity = Mathf.Abs(lastVerticalVelocity);

        if (landVelocity < minLandVelocity) return;

        // If the hard clip is unassigned, hard landings take the else branch, where Lerp clamps
        // its factor to 1 and the volume becomes the full landVolume.
        if (landVelocity >= hardLandVelocity && hardLandClip != null)
        {
            audioManager.PlayRetro(hardLandClip, landVolume);
        }
        else if (landClips.Length > 0)
        {
            // A soft landing at 5 with hardLandVelocity 10 gives Lerp(0.4, 1, 0.5) = 0.7, so the
            // volume is 0.9 × 0.7 = 0.63.
            float velocityMultiplier = Mathf.Lerp(0.4f, 1f, landVelocity / hardLandVelocity);
            float finalVolume = landVolume * velocityMultiplier;
            
            audioManager.PlayRetroRandom(landClips, finalVolume);
        }
    }

    private void PlayFootstep()
    {
        if (audioManager == null || footstepClips.Length == 0) return;

        float volumeMultiplier = 1f;
        if (player.IsCrouching)
        {
            volumeMultiplier = crouchVolumeMultiplier;
        }
        else if (player.IsRunning)
        {
            volumeMultiplier = runVolumeMultiplier;
        }

        audioManager.PlayRetroRandom(footstepClips, footstepVolume * volumeMultiplier);
    }

    private void PlayJumpSound()
    {
        if (audioManager != null && jumpClips.Length > 0)
        {
            audioManager.PlayRetroRandom(jumpClips, jumpVolume);
        }
    }

    /// <summary>
    /// The charge loop stops first so it does not overlap the leap. Without leap clips, jump clips
    /// play instead at leapVolume.
    /// </summary>
    private void PlayLeapSound()
    {
        StopChargeSound();

        if (audioManager != null)
        {
            if (leapClips.Length > 0)
            {
                audioManager.PlayRetroRandom(leapClips, leapVolume);
            }
            else if (jumpClips.Length > 0)
            {
                audioManager.PlayRetroRandom(jumpClips, leapVolume);
            }
        }
    }

    /// <summary>
    /// Play restarts the loop from its beginning, and pitch is reset to 0.8, the value
    /// HandleChargeSoundPitch starts from at zero progress.
    /// </summary>
    private void StartChargeSound()
    {
        if (chargeLoopClip != null && chargeAudioSource != null)
        {
            chargeAudioSource.clip = chargeLoopClip;
            chargeAudioSource.volume = chargeVolume;
            chargeAudioSource.pitch = 0.8f;
            chargeAudioSource.Play();
        }
    }

    private void StopChargeSound()
    {
        if (chargeAudioSource != null && chargeAudioSource.isPlaying)
        {
            chargeAudioSource.Stop();
        }
    }

    /// <summary>
    /// With default volume, progress 0.5 gives pitch 1.15 and volume 0.45, and full progress gives
    /// 1.5 and 0.6. It runs only while charging and while the loop is playing.
    /// </summary>
    private void HandleChargeSoundPitch()
    {
        if (player.IsCharging && chargeAudioSource != null && chargeAudioSource.isPlaying)
        {
            chargeAudioSource.pitch = Mathf.Lerp(0.8f, 1.5f, player.ChargeProgress);
            chargeAudioSource.volume = Mathf.Lerp(chargeVolume, chargeVolume * 2f, player.ChargeProgress);
        }
    }

    private void PlayLeapChargeRestoredSound()
    {
        if (audioManager != null && leapChargeRestoredClip != null)
        {
            audioManager.PlayRetro(leapChargeRestoredClip, leapChargeRestoredVolume);
        }
    }

    /// <summary>
    /// Transitions are found by comparing with last frame's wasCrouching. Standing up while
    /// charging makes no sound.
    /// </summary>
    private void HandleCrouchSounds()
    {
        if (player.IsCrouching && !wasCrouching)
        {
            if (crouchDownClip != null && audioManager != null)
            {
                audioManager.PlayRetro(crouchDownClip, crouchVolume);
            }
        }
        else if (!player.IsCrouching && wasCrouching && !player.IsCharging)
        {
            if (crouchUpClip != null && audioManager != null)
            {
                audioManager.PlayRetro(crouchUpClip, crouchVolume);
            }
        }
    }

    /// <summary>
    /// While stamina is above 70% and the player is not exhausted, breathing is skipped. The timer
    /// is not reset on that return, so it resumes from its stored value when stamina drops again.
    /// </summary>
    private void HandleBreathing()
    {
        if (player.StaminaNormalized > 0.7f && !player.IsExhausted)
        {
            return;
        }

        float currentInterval = player.IsExhausted ? exhaustedBreathInterval : breathInterval;
        breathTimer += Time.deltaTime;
        
        if (breathTimer >= currentInterval)
        {
            // Resetting to zero drops any overshoot, so the interval is measured from this breath.
            breathTimer = 0f;

            // The exhausted clip plays at 1.5 times breathVolume (0.45 by default). If it is
            // unassigned, exhausted breathing falls back to the normal clips at normal volume.
            if (player.IsExhausted && exhaustedBreathClip != null && audioManager != null)
            {
                audioManager.PlayRetro(exhaustedBreathClip, breathVolume * 1.5f);
            }
            else if (breathingClips.Length > 0 && audioManager != null)
            {
                audioManager.PlayRetroRandom(breathingClips, breathVolume);
            }
        }
    }

    /// <summary>
    /// Without a wind clip the source never started, so there is nothing to update.
    /// </summary>
    private void UpdateWindSound()
    {
        if (windAudioSource == null || windLoopClip == null) return;
        float targetVolume = 0f;
        float targetPitch = windPitchMin;

        if (currentSpeed > windMinSpeed)
        {
            // With the defaults, speed 19 gives 0.5, so the target volume is 0.35 and the target
            // pitch is 1.1. At or below windMinSpeed the targets stay at 0 volume and minimum
            // pitch.
            float speedNormalized = Mathf.InverseLerp(windMinSpeed, windMaxSpeed, currentSpeed);
            targetVolume = speedNormalized * windMaxVolume;
            targetPitch = Mathf.Lerp(windPitchMin, windPitchMax, speedNormalized);
        }

        // The smoothed volume is kept in its own field and written to the source each frame, using
        // the same smoothing rate as pitch.
        currentWindVolume = Mathf.Lerp(currentWindVolume, targetVolume, windSmoothing * Time.deltaTime);
        windAudioSource.volume = currentWindVolume;
        
        windAudioSource.pitch = Mathf.Lerp(windAudioSource.pitch, targetPitch, windSmoothing * Time.deltaTime);
    }
}
