/*
 * Drives a first-person character on a CharacterController from keyboard and mouse input, and runs
 * its stamina, health, leap charges, noise level and camera feel. Each Update ticks the timers for
 * coyote time, jump buffer and resources, then handles crouch, jump and movement, and last adds
 * head bob, strafe tilt, charge shake and damage shake into the camera pose. A jump is either an
 * instant walk jump or a held Space charge. On release the charge follows a path copied from
 * trajectorySystem, makes a forward leap when crouched, or makes a stronger vertical jump. Fields
 * such as verticalVelocity, horizontalVelocity, isCharging and isInFlight carry state between
 * these steps, so the call order in Update matters. Public methods and events let other scripts
 * take over movement, deal damage, restore resources or react, and while dead only the death
 * camera runs until Respawn.
 */
using UnityEngine;
using System;

/// <summary>
/// ПРОКАЧАННЫЙ ПЛЕЕР: Стамина, жесткая посадка, настраиваемые кривые движения
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class PlayerController : MonoBehaviour
{
    #region Inspector

    /// <summary>
    /// HandleMovement multiplies forwardSpeed by the stance, slow and direction multipliers below.
    /// For example, running diagonally gives 5 × 1.7 × 0.9 = 7.65 units per second.
    /// </summary>
    [Header("=== ДВИЖЕНИЕ ===")]
    [SerializeField] private float forwardSpeed = 5f;
    [SerializeField] private float backwardSpeedMult = 0.6f;
    [SerializeField] private float strafeSpeedMult = 0.8f;
    [SerializeField] private float diagonalSpeedMult = 0.9f;
    [SerializeField] private float runSpeedMult = 1.7f;
    [SerializeField] private float crouchSpeedMult = 0.5f;
    /// <summary>
    /// This must be negative. It is added to verticalVelocity every airborne frame, and the derived
    /// launch speeds use its absolute value.
    /// </summary>
    [SerializeField] private float gravity = -20f;
    /// <summary>
    /// While airborne, moveDirection moves toward the input direction at a rate of airControl × 5
    /// per second. At 0.5 and 60 fps that is about 4% of the gap per frame.
    /// </summary>
    [SerializeField] private float airControl = 0.5f;
    
    [Header("=== ОБЫЧНЫЙ ПРЫЖОК ===")]
    [Tooltip("Высота прыжка в метрах")]
    [SerializeField] private float walkJumpHeight = 1.5f;  // Высота обычного прыжка
    /// <summary>
    /// PerformWalkJump does nothing when currentStamina is below this cost, even when the other
    /// jump conditions pass.
    /// </summary>
    [SerializeField] private float walkJumpStaminaCost = 8f;
    
    [Header("=== ОТЗЫВЧИВОСТЬ ПРЫЖКА ===")]
    [Tooltip("Время после схода с платформы, когда ещё можно прыгнуть (Coyote Time)")]
    [SerializeField] private float coyoteTime = 0.18f;
    /// <summary>
    /// HandleJump sets the buffer only when Space is pressed while CanJump is false.
    /// HandleJumpBuffer then fires the jump on the first frame within this window in which CanJump
    /// becomes true.
    /// </summary>
    [Tooltip("Буфер прыжка - если нажал раньше приземления")]
    [SerializeField] private float jumpBufferTime = 0.12f;
    /// <summary>
    /// This multiplies gravity on frames after Space is released while verticalVelocity is still
    /// above minJumpVelocity.
    /// </summary>
    [Tooltip("Множитель гравитации при отпускании прыжка (Jump Cut)")]
    [SerializeField] private float jumpCutMultiplier = 2.5f;
    /// <summary>
    /// CalculateJumpVelocities multiplies jumpStartVelocity by this value to get minJumpVelocity.
    /// With the defaults that is √60 ≈ 7.75 × 0.4 ≈ 3.10.
    /// </summary>
    [Tooltip("Минимальная высота прыжка (% от полной)")]
    [SerializeField] private float minJumpHeightPercent = 0.4f;
    
    [Header("=== ЗАРЯЖЕННЫЙ ПРЫЖОК ===")]
    [SerializeField] private float standMinJumpForce = 8f;
    /// <summary>
    /// A standing charged jump sets verticalVelocity to Lerp(standMinJumpForce, standMaxJumpForce,
    /// chargeProgress). A half charge gives 13.
    /// </summary>
    [SerializeField] private float standMaxJumpForce = 18f;
    /// <summary>
    /// A crouched leap launches at √(2 × leapHeight × |gravity|), which is √120 ≈ 10.95 with the
    /// defaults.
    /// </summary>
    [SerializeField] private float leapHeight = 3f;
    /// <summary>
    /// The leap's horizontal speed is maxLeapDistance × chargeProgress × 0.8, so a full charge
    /// starts at 20. HandleMovement then decays that speed each frame.
    /// </summary>
    [SerializeField] private float maxLeapDistance = 25f;
    
    /// <summary>
    /// chargeProgress rises from 0 to 1 over chargeTime seconds. It starts only after Space has
    /// been held for 0.25 s, so a full charge takes about 1.45 s of holding.
    /// </summary>
    [Header("=== ЗАРЯДКА ===")]
    [SerializeField] private float chargeTime = 1.2f;
    /// <summary>
    /// HandleChargeEffects lowers the camera by chargeProgress times the squat for the current
    /// stance. ApplyCamera keeps the result at or above minCameraY.
    /// </summary>
    [SerializeField] private float standChargeSquat = 0.2f;
    [SerializeField] private float crouchChargeSquat = 0.08f;
    [SerializeField] private float chargeShakeIntensity = 0.03f;
    [SerializeField] private float chargeShakeSpeed = 40f;
    
    /// <summary>
    /// Stamina drains at staminaDrain per second while running. It refills at staminaRegen per
    /// second once staminaRegenDelay has passed. isExhausted is set at 0 and cleared only when
    /// stamina reaches exhaustedThreshold. At the defaults a full bar lasts about 6.7 s of running.
    /// </summary>
    [Header("=== СТАМИНА ===")]
    [SerializeField] private float maxStamina = 100f;
    [SerializeField] private float staminaDrain = 15f;
    [SerializeField] private float staminaRegen = 10f;
    [SerializeField] private float staminaRegenDelay = 1f;
    [SerializeField] private float exhaustedThreshold = 15f;
    
    [Header("=== ЭКСТРА СТАМИНА ===")]
    [SerializeField] private int maxLeapCharges = 5;
    [SerializeField] private float leapChargeRegenTime = 30f;
    
    [Header("=== ЗДОРОВЬЕ И УРОН ===")]
    [SerializeField] private float maxHealth = 100f;
    /// <summary>
    /// Health returns at this many points per second, but only after healthRegenDelay seconds have
    /// passed since the last damage.
    /// </summary>
    [SerializeField] private float healthRegenRate = 0.5f;      // Медленная регенерация
    [SerializeField] private float healthRegenDelay = 3f;       // Задержка перед регенерацией
    /// <summary>
    /// CalculateFallThreshold turns this height into a landing speed of √(2 × |gravity| × h), which
    /// is √160 ≈ 12.65 at the defaults.
    /// </summary>
    [SerializeField] private float safeFallHeight = 4f;
    /// <summary>
    /// Each unit of landing speed above the threshold costs this much health.
    /// </summary>
    [SerializeField] private float fallDamageMultiplier = 2.5f;
    
    [Header("=== ТРЯСКА КАМЕРЫ (УРОН) ===")]
    [SerializeField] private float damageShakeMultiplier = 0.02f;
    [SerializeField] private float damageShakeDuration = 0.4f;
    /// <summary>
    /// When left empty, Awake sets this mask to the "Default" and "Walls" layers. It masks the
    /// camera-collision raycast.
    /// </summary>
    [SerializeField] private LayerMask cameraObstacleLayer;
    
    [Header("=== СМЕРТЬ ===")]
    [Tooltip("Скорость падения камеры при смерти")]
    [SerializeField] private float deathCameraFallSpeed = 8f;
    /// <summary>
    /// The death camera eases its height toward this value in the holder's local space.
    /// </summary>
    [Tooltip("Конечная высота камеры при смерти (уровень пола)")]
    [SerializeField] private float deathCameraTargetY = 0.15f;
    [Tooltip("Максимальный наклон камеры при падении")]
    [SerializeField] private float deathCameraTiltAngle = 45f;
    
    [Header("=== ПРИСЕДАНИЕ ===")]
    [SerializeField] private float standHeight = 2f;
    [SerializeField] private float crouchHeight = 1.2f;
    [SerializeField] private float crouchTransitionSpeed = 10f;
    /// <summary>
    /// These are local Y positions of cameraHolder. ApplyCamera never places the holder below
    /// minCameraY, even during a charge squat.
    /// </summary>
    [SerializeField] private float standCameraY = 0.8f;
    [SerializeField] private float crouchCameraY = 0.35f;
    [SerializeField] private float minCameraY = 0.2f;
    
    [Header("=== КАМЕРА ===")]
    [SerializeField] private float mouseSensitivity = 2f;
    /// <summary>
    /// xRotation is clamped to ±verticalClamp degrees of pitch.
    /// </summary>
    [SerializeField] private float verticalClamp = 85f;
    /// <summary>
    /// After a camera-collision hit, the camera stops this far short of the hit point, but never
    /// closer than 0.1 to the holder.
    /// </summary>
    [SerializeField] private float cameraClipOffset = 0.15f;
    /// <summary>
    /// When this is on, OnControllerColliderHit marks contacts with climbable colliders and stores
    /// their normal for HandleMovement.
    /// </summary>
    [Tooltip("Отключить отталкивание от climbable стен")]
    [SerializeField] private bool disableClimbableWallPush = true;
    /// <summary>
    /// When left empty, Awake sets this mask to the "ClimbableWall" layer. IsClimbableWall also
    /// accepts colliders that have a ClimbableWall component on themselves or a parent.
    /// </summary>
    [Header("=== СТЕНЫ (CLIMBABLE) ===")]
    [Tooltip("Слой стен для лазанья - от них не будет отталкивания")]
    [SerializeField] private LayerMask climbableWallLayer;
    
    [Header("=== ЭФФЕКТЫ ДВИЖЕНИЯ ===")]
    [SerializeField] private float strafeTiltAngle = 5f;
    [SerializeField] private float strafeRunTiltAngle = 8f;
    [SerializeField] private float strafeCrouchTiltAngle = 3f;
    [SerializeField] private float strafeTiltSpeed = 10f;
    
    /// <summary>
    /// These rates advance bobTimer per second. A step event fires at each zero crossing of
    /// sin(bobTimer), which is every π/7 ≈ 0.45 s when walking and π/11 ≈ 0.29 s when running.
    /// </summary>
    [SerializeField] private float walkBobSpeed = 7f;
    [SerializeField] private float runBobSpeed = 11f;
    [SerializeField] private float walkBobVertical = 0.05f;
    [SerializeField] private float walkBobHorizontal = 0.025f;
    [SerializeField] private float runBobVertical = 0.1f;
    [SerializeField] private float runBobHorizontal = 0.05f;
    /// <summary>
    /// These are the peak pitch and roll of the bob in degrees. Running scales them by
    /// runTiltMultiplier, and crouching scales bob position and tilt by crouchBobMultiplier.
    /// </summary>
    [SerializeField] private float bobTiltForward = 1f;
    [SerializeField] private float bobTiltSide = 1.5f;
    [SerializeField] private float runTiltMultiplier = 1.6f;
    [SerializeField] private float crouchBobMultiplier = 0.6f;
    /// <summary>
    /// This is the rate at which the applied bob position and rotation move toward their targets,
    /// as a Lerp factor per second.
    /// </summary>
    [SerializeField] private float bobSmoothing = 14f;
    
    [Header("=== ССЫЛКИ ===")]
    [SerializeField] private Transform cameraHolder;
    /// <summary>
    /// cameraTransform is the child whose position gets the bob, shake and collision offsets. Its
    /// localPosition in Awake becomes cameraDefaultPos.
    /// </summary>
    [SerializeField] private Transform cameraTransform;
    /// <summary>
    /// In flight, distanceTraveled grows by flightSpeed units per second and is divided by the
    /// measured path length.
    /// </summary>
    [SerializeField] private float flightSpeed = 15f;
    /// <summary>
    /// When this is set and IsReady, releasing a charge follows its Path and LandingPosition
    /// instead of the physics jumps.
    /// </summary>
    [SerializeField] private JumpTrajectoryPredictor trajectorySystem;
    
    #endregion

    #region Private Fields
    
    /// <summary>
    /// This is cached in Awake. IsGrounded and most handlers read controller.isGrounded, which
    /// reflects the last controller.Move.
    /// </summary>
    private CharacterController controller;
    
    // Input
    private Vector2 rawMoveInput;
    /// <summary>
    /// This is the horizontal input velocity. It is replaced every frame on the ground and eased
    /// toward the input in the air, so it also carries air momentum.
    /// </summary>
    private Vector3 moveDirection;
    /// <summary>
    /// This is the vertical speed. Gravity changes it in the air, and it is held at -2 on the
    /// ground. HandleMovement copies it into the move's Y each frame.
    /// </summary>
    private float verticalVelocity;
    private Vector3 horizontalVelocity;  // Горизонтальный импульс для прыжков
    /// <summary>
    /// isLeaping is set by charged leaps and flights. It suppresses head bob and is cleared on
    /// landing, in CompleteFlight or in Die.
    /// </summary>
    private bool isLeaping;
    /// <summary>
    /// This holds controller.isGrounded from before the previous frame's Move.
    /// </summary>
    private bool wasGrounded;
    
    // Jump State
    private float jumpHoldTimer;
    /// <summary>
    /// This is true from the press of Space until its release. While it is true, jumpHoldTimer
    /// counts up and can start a charge.
    /// </summary>
    private bool jumpKeyHeld;
    /// <summary>
    /// This is set on release and cleared on the ground or by a walk jump. While it is set, a
    /// rising jump gets the jump-cut gravity.
    /// </summary>
    private bool jumpKeyReleased;
    private float jumpStartVelocity;
    private float minJumpVelocity;
    
    // Coyote Time & Jump Buffer
    private float coyoteTimeCounter;
    /// <summary>
    /// This is set on a buffered press and counted down each frame. PerformWalkJump fires while it
    /// is positive and CanJump holds.
    /// </summary>
    private float jumpBufferCounter;
    /// <summary>
    /// This is set by every jump and cleared only when HandleCoyoteTime sees the ground. It blocks
    /// a second jump in the coyote window.
    /// </summary>
    private bool hasJumpedDuringCoyote;
    
    // Climbable wall detection
    private bool isTouchingClimbableWall;
    /// <summary>
    /// This is the normal of the most recent climbable contact. HandleMovement subtracts any
    /// movement that points against it.
    /// </summary>
    private Vector3 lastWallNormal;
    
    // Flight
    private Vector3[] activeFlightPath;
    /// <summary>
    /// This is the number of valid points in activeFlightPath, copied from
    /// trajectorySystem.PathLength at launch.
    /// </summary>
    private int activePathLength;
    private Vector3 targetLandingPosition;
    private bool isInFlight;
    /// <summary>
    /// This is filled lazily by CheckWallAhead, so the sphere cast can skip this object's own
    /// colliders.
    /// </summary>
    private Collider[] selfColliders;
    private float distanceTraveled;
    /// <summary>
    /// This is the summed segment length of the flight path, kept at 0.1 or more so that dividing
    /// by it is always defined.
    /// </summary>
    private float totalPathLength;
    
    // External Control (для TongueGrappleSystem, WallClimbingSystem, TeleportZone)
    private bool isExternalControl;
    /// <summary>
    /// While set, Update skips HandleCameraRotation in external-control mode, but ApplyCamera still
    /// runs.
    /// </summary>
    private bool isCameraLocked;
    
    // Stamina
    private float currentStamina;
    /// <summary>
    /// This is reset to staminaRegenDelay whenever stamina is spent. Regeneration waits until it
    /// drops to zero or below.
    /// </summary>
    private float staminaRegenTimer;
    private bool isExhausted;
    
    // Leap Charges
    private int currentLeapCharges;
    /// <summary>
    /// This counts down to the next charge refill. It is zeroed when the store is full.
    /// </summary>
    private float leapChargeRegenTimer;
    
    // Health & Damage
    private float currentHealth;
    private float healthRegenTimer;
    /// <summary>
    /// This is the absolute vertical speed from the latest airborne frame. CheckFallDamage compares
    /// it with fallSpeedThreshold and then clears it.
    /// </summary>
    private float lastFallSpeed;
    /// <summary>
    /// This is derived from safeFallHeight and gravity in Awake and OnValidate.
    /// </summary>
    private float fallSpeedThreshold;

    // Noise & Slowdown
    private float impulseNoiseLevel;
    /// <summary>
    /// MakeNoise sets the impulse noise level for 0.5 s. CurrentNoiseLevel reports the larger of it
    /// and the movement noise.
    /// </summary>
    private float impulseNoiseTimer;
    /// <summary>
    /// This multiplies movement speed. ApplySlow sets it, and HandleSlowEffect resets it to 1 when
    /// slowTimer expires.
    /// </summary>
    private float currentSlowFactor = 1f;
    private float slowTimer;
    
    // Damage Shake
    private Vector3 damageShakeOffset;
    private float damageShakeTimer;
    /// <summary>
    /// This is the shake radius set by TriggerDamageShake. HandleDamageShake scales it down as
    /// damageShakeTimer runs out.
    /// </summary>
    private float currentShakeMagnitude;
    
    // Crouch
    private bool isCrouching;
    private bool isCharging;
    /// <summary>
    /// baseCameraY is the stance camera height that HandleCrouch eases toward. currentCameraY is
    /// the smoothed holder height that ApplyCamera writes.
    /// </summary>
    private float baseCameraY;
    private float currentCameraY;
    
    // Charge
    private float chargeProgress;
    /// <summary>
    /// This noise clock advances at chargeShakeSpeed while charging and samples Perlin noise for
    /// the shake and roll.
    /// </summary>
    private float chargeShakeTimer;
    private float currentChargeSquat;
    private Vector3 currentChargeShake;
    private float currentChargeTilt;
    
    // Camera
    private float xRotation;
    /// <summary>
    /// bobTimer is the phase of the bob sine waves. lastBobTimer keeps the previous phase so that a
    /// zero crossing can be detected as a step.
    /// </summary>
    private float bobTimer;
    private float lastBobTimer;
    private Vector3 cameraDefaultPos;
    private Vector3 currentBobPosition;
    private Vector3 targetBobPosition;
    private Vector3 currentBobRotation;
    private Vector3 targetBobRotation;
    private float currentStrafeTilt;
    
    // Death
    private bool isDead;
    /// <summary>
    /// These are used by HandleDeathCamera: the falling camera height and the roll progress from 0
    /// to 1.
    /// </summary>
    private float deathCameraY;
    private float deathTiltProgress;
    
    #endregion

    #region Events

    /// <summary>
    /// OnStep is raised from HandleHeadBob at each zero crossing of the bob's sideways wave while
    /// moving on the ground.
    /// </summary>
    public event Action OnStep;
    public event Action OnJump;
    public event Action OnLeap;
    /// <summary>
    /// OnLand is raised both for a normal landing in HandleMovement and at the end of every flight
    /// in CompleteFlight.
    /// </summary>
    public event Action OnLand;
    public event Action OnStartCharge;
    public event Action OnCancelCharge;
    public event Action OnLeapChargeRestored;
    /// <summary>
    /// This passes the damage after PlayerCombatSystem.HandleDamage has adjusted it, and only when
    /// that amount is positive.
    /// </summary>
    public event Action<float> OnDamageTaken;
    public event Action OnHeal;
    public event Action OnStaminaRestored;
    public event Action<bool> OnSlowStateChanged;
    public event Action OnDeath;

    #endregion

    #region Public Properties

    /// <summary>
    /// The raw axes are -1, 0 or 1 for keys, so any held movement key makes this true.
    /// </summary>
    public bool IsMoving => rawMoveInput.sqrMagnitude > 0.01f;
    /// <summary>
    /// This reads the Shift key directly each time, so it can change within a frame if the key
    /// state changes.
    /// </summary>
    public bool IsRunning => Input.GetKey(KeyCode.LeftShift) && !isCrouching && !isExhausted && IsMoving && !isCharging;
    public bool IsCrouching => isCrouching;
    /// <summary>
    /// This reports false while the controller is disabled, whatever the last ground state was.
    /// </summary>
    public bool IsGrounded => controller.enabled && controller.isGrounded;
    public bool IsExhausted => isExhausted;
    public bool IsCharging => isCharging;
    public bool IsLeaping => isLeaping;
    public bool IsDead => isDead;
    public float ChargeProgress => chargeProgress;
    public float VerticalVelocity => verticalVelocity;
    
    /// <summary>
    /// Включает внешний контроль над движением (для TongueGrappleSystem, WallClimbingSystem, TeleportZone)
    /// Когда true - PlayerController не обрабатывает HandleMovement() и HandleJump()
    /// </summary>
    public bool IsExternalControl 
    { 
        // Turning this on stops movement and jump handling in Update. It clears velocities, coyote
        // time and the jump buffer, and cancels a charge so that no stale jump fires when control
        // returns. Turning it off restores nothing.
        get => isExternalControl; 
        set
        {
            isExternalControl = value;
            // При переходе на внешний контроль сбрасываем состояния
            if (value)
            {
                verticalVelocity = 0f;
                moveDirection = Vector3.zero;
                horizontalVelocity = Vector3.zero;
                if (isCharging) AbortCharging();
                coyoteTimeCounter = 0f;
                jumpBufferCounter = 0f;
            }
        }
    }
    
    /// <summary>
    /// Блокирует обработку камеры (для автоматического вращения при прицеливании)
    /// </summary>
    public bool IsCameraLocked 
    { 
        // This only has an effect while IsExternalControl is on, because the normal Update path
        // always rotates the camera.
        get => isCameraLocked; 
        set => isCameraLocked = value; 
    }
    public float CurrentStamina => currentStamina;
    public float MaxStamina => maxStamina;
    /// <summary>
    /// This returns a value from 0 to 1, because stamina is kept between 0 and maxStamina.
    /// </summary>
    public float StaminaNormalized => currentStamina / maxStamina;
    public int CurrentLeapCharges => currentLeapCharges;
    public int MaxLeapCharges => maxLeapCharges;
    /// <summary>
    /// This is 0 just after a refill countdown starts (timer = 30 of 30) and approaches 1 as the
    /// timer nears zero.
    /// </summary>
    public float LeapChargeRegenProgress => 1f - (leapChargeRegenTimer / leapChargeRegenTime);
    public bool CanLeap => currentLeapCharges > 0;
    public float HealthNormalized => currentHealth / maxHealth;
    public float CurrentHealth => currentHealth;
    public float MaxHealthValue => maxHealth;
    public bool IsTouchingClimbableWall => isTouchingClimbableWall;
    
    /// <summary>
    /// This returns movement noise (30 running, 15 walking, 0 crouched or still) or a recent
    /// impulse, whichever is larger. For example, walking at 15 after a landing impulse of 20
    /// reports 20 for 0.5 s.
    /// </summary>
    public float CurrentNoiseLevel
    {
        get
        {
            float baseNoise = 0f;
            if (isCrouching)
                baseNoise = 0f;
            else if (IsRunning && IsMoving)
                baseNoise = 30f;
            else if (IsMoving)
                baseNoise = 15f;
            return Mathf.Max(baseNoise, impulseNoiseLevel);
        }
    }
    
    #endregion

    #region Unity Lifecycle

    private void Awake()
    {
        controller = GetComponent<CharacterController>();
        
        // All resources start full, and the camera starts at the standing height.
        currentStamina = maxStamina;
        currentLeapCharges = maxLeapCharges;
        currentHealth = maxHealth;
        
        baseCameraY = standCameraY;
        currentCameraY = standCameraY;
        
        // These derive the thresholds from the inspector values. OnValidate calls them again so
        // that edits take effect.
        CalculateFallThreshold();
        CalculateJumpVelocities();
        
        // The camera's starting local position becomes the rest point that bob, shake and
        // collision offsets are added to.
        if (cameraTransform)
            cameraDefaultPos = cameraTransform.localPosition;
        
        if (cameraObstacleLayer == 0)
            cameraObstacleLayer = LayerMask.GetMask("Default", "Walls");
        
        // Инициализация climbable wall layer
        if (climbableWallLayer == 0)
            climbableWallLayer = LayerMask.GetMask("ClimbableWall");
    }
    
    /// <summary>
    /// This locks and hides the cursor for mouse look. GatherInput releases it on Escape.
    /// </summary>
    private void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
    
    private void OnValidate()
    {
        CalculateFallThreshold();
        CalculateJumpVelocities();
    }

    /// <summary>
    /// Update runs the timers before HandleJump and HandleMovement so that both read this frame's
    /// coyote, stamina and crouch state. It runs the camera effects before HandleCameraCollision
    /// and ApplyCamera, which read their offsets.
    /// </summary>
    private void Update()
    {
        // When dead, only the death camera animates. Input, movement and regeneration all stop.
        if (isDead)
        {
            HandleDeathCamera();
            return;
        }
        
        // Under external control the caller moves the body, so only mouse look (unless locked) and
        // the camera pose are updated.
        if (isExternalControl)
        {
            // Только камера
            if (!isCameraLocked)
            {
                HandleCameraRotation();
            }
            ApplyCamera();
            return;
        }
        
        GatherInput();
        HandleCoyoteTime();
        HandleJumpBuffer();
        // This clears the contact flag. OnControllerColliderHit sets it again if a later
        // controller.Move touches a climbable collider.
        ResetClimbableWallContact();
        HandleStamina();
        HandleHealth();
        HandleSlowEffect();
        HandleImpulseNoise();
        HandleLeapCharges();
        HandleCrouch();
        // HandleJump runs before HandleMovement, so a launch velocity set on this frame is applied
        // by this frame's Move.
        HandleJump();
        HandleMovement();
        HandleCameraRotation();
        HandleHeadBob();
        HandleStrafeTilt();
        HandleChargeEffects();
        HandleDamageShake();
        HandleCameraCollision();
        ApplyCamera();
    }
    
    /// <summary>
    /// Вызывается при столкновении с коллайдером
    /// </summary>
    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // Определяем, является ли коллайдер climbable стеной
        // Если да - запоминаем нормаль для игнорирования отталкивания
        if (disableClimbableWallPush && IsClimbableWall(hit.collider))
        {
            // This is raised from inside controller.Move for each collider hit.
            isTouchingClimbableWall = true;
            lastWallNormal = hit.normal;
        }
    }

    #endregion

    #region Initialization

    private void CalculateFallThreshold()
    {
        // A fall from height h reaches √(2·g·h), so landing faster than this means falling further
        // than safeFallHeight.
        fallSpeedThreshold = Mathf.Sqrt(2f * Mathf.Abs(gravity) * safeFallHeight);
    }
    
    /// <summary>
    /// Solving v² = 2·g·h for the launch speed gives the defaults √(2 × 1.5 × 20) = √60 ≈ 7.75.
    /// </summary>
    private void CalculateJumpVelocities()
    {
        // v = sqrt(2 * g * h)
        jumpStartVelocity = Mathf.Sqrt(2f * walkJumpHeight * Mathf.Abs(gravity));
        minJumpVelocity = jumpStartVelocity * minJumpHeightPercent;
    }
    
    #endregion

    #region Coyote Time & Jump Buffer

    private void HandleCoyoteTime()
    {
        // Being grounded refills the coyote window and allows jumping again. In the air the window
        // runs down, and CanJump stays true for coyoteTime seconds after leaving a ledge.
        if (controller.isGrounded)
        {
            coyoteTimeCounter = coyoteTime;
            hasJumpedDuringCoyote = false;
        }
        else
        {
            coyoteTimeCounter -= Time.deltaTime;
        }
    }
    
    private void HandleJumpBuffer()
    {
        // Counting down first means a press buffered 0.12 s before landing expires after about
        // 0.12 s.
        if (jumpBufferCounter > 0)
        {
            jumpBufferCounter -= Time.deltaTime;
        }
        
        // Исполняем буферизированный прыжок
        if (jumpBufferCounter > 0 && CanJump && !isExhausted && !isCharging)
        {
            PerformWalkJump();
            jumpBufferCounter = 0;
        }
    }
    
    private void ResetClimbableWallContact()
    {
        isTouchingClimbableWall = false;
    }
    
    /// <summary>
    /// Определяет, является ли коллайдер climbable стеной
    /// </summary>
    private bool IsClimbableWall(Collider col)
    {
        // Проверяем по слою
        if ((climbableWallLayer.value & (1 << col.gameObject.layer)) != 0)
            return true;
        
        // Проверяем по компоненту ClimbableWall
        if (col.GetComponent<ClimbableWall>() != null)
            return true;
        
        // Проверяем родителя
        if (col.GetComponentInParent<ClimbableWall>() != null)
            return true;
        
        return false;
    }

    /// <summary>
    /// hasJumpedDuringCoyote keeps this false from any jump until the next grounded frame, even
    /// while coyoteTimeCounter is still positive.
    /// </summary>
    private bool CanJump => (controller.isGrounded || coyoteTimeCounter > 0) && !hasJumpedDuringCoyote;

    #endregion

    #region Input & Movement

    private void GatherInput()
    {
        // The raw axes skip input smoothing, so movement input is -1, 0 or 1 per axis for keys.
        rawMoveInput = new Vector2(
            Input.GetAxisRaw("Horizontal"),
            Input.GetAxisRaw("Vertical")
        );
        
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }
    
    private void HandleSlowEffect()
    {
        // When the timer runs out, the speed factor returns to 1 and listeners get false.
        // ApplySlow raises true.
        if (slowTimer > 0)
        {
            slowTimer -= Time.deltaTime;
            if (slowTimer <= 0)
            {
                currentSlowFactor = 1f;
                OnSlowStateChanged?.Invoke(false); // Выключили замедление
            }
        }
    }

    /// <summary>
    /// An impulse lasts while its timer runs and is zeroed when the timer ends.
    /// </summary>
    private void HandleImpulseNoise()
    {
        if (impulseNoiseTimer > 0)
        {
            impulseNoiseTimer -= Time.deltaTime;
            if (impulseNoiseTimer <= 0)
            {
                impulseNoiseLevel = 0;
                impulseNoiseTimer = 0;
            }
        }
        else
        {
            impulseNoiseLevel = 0;
        }
    }
    
    /// <summary>
    /// HandleMovement builds one move per frame from input velocity, impulse velocity and vertical
    /// velocity. It also detects landings for fall damage and OnLand, and it hands over to
    /// ExecuteFlight while a path flight is active.
    /// </summary>
    private void HandleMovement()
    {
        if (!controller.enabled) return;
        
        // При флайте - выполняем полёт без гравитации
        if (isInFlight)
        {
            ExecuteFlight();
            return;
        }
        
        // Во время заряда - полная остановка горизонтального движения
        Vector2 inputForMovement = isCharging ? Vector2.zero : rawMoveInput;
        
        // Crouch takes priority over running. The slow factor applies on top of either.
        float speed = forwardSpeed;
        
        // Модификаторы скорости
        if (isCrouching)
            speed *= crouchSpeedMult;
        else if (IsRunning)
            speed *= runSpeedMult;
        
        speed *= currentSlowFactor;
            
        // Различные компоненты движения
        float forwardWeight = inputForMovement.y;       // W/S - вперёд/назад
        float strafeWeight = inputForMovement.x;        // A/D - стрейф
        
        // Направленные модификаторы скорости
        float directionMult = 1f;
        // Strafe only uses strafeSpeedMult. Any backward input uses backwardSpeedMult, because
        // that check comes before the diagonal one, so S+A gets 0.6 rather than 0.9. W+D gets
        // diagonalSpeedMult, and forward only keeps 1.
        if (Mathf.Abs(strafeWeight) > 0.1f && Mathf.Abs(forwardWeight) < 0.1f)
        {
            // Чистый боковой стрейф - замедление
            directionMult = strafeSpeedMult;
        }
        else if (forwardWeight < -0.1f)
        {
            // Бег назад - замедление
            directionMult = backwardSpeedMult;
        }
        else if (Mathf.Abs(strafeWeight) > 0.1f && Mathf.Abs(forwardWeight) > 0.1f)
        {
            // Диагональ - умеренное замедление
            directionMult = diagonalSpeedMult;
        }
        
        speed *= directionMult;
        
        // Вычисляем мировое направление движения
        Vector3 forward = transform.forward * forwardWeight;
        Vector3 strafeVec = transform.right * strafeWeight;
        // Normalizing stops diagonal input from going faster than the chosen speed. Zero input
        // normalizes to the zero vector.
        Vector3 inputDirection = (forward + strafeVec).normalized * speed;
        
        // Применяем управление воздухом
        if (controller.isGrounded)
        {
            moveDirection = inputDirection;
        }
        else
        {
            // В воздухе - ограниченное управление
            moveDirection = Vector3.Lerp(moveDirection, inputDirection, airControl * Time.deltaTime * 5f);
        }
        
        // Финальное движение с гравитацией
        Vector3 finalMove = moveDirection;
        
        // ВАЖНО: При касании climbable стены не применяем отталкивание
        // Игрок может свободно лазать по этой стене
        if (isTouchingClimbableWall && disableClimbableWallPush)
        {
            // Удаляем компонент движения в сторону стены
            float dotProduct = Vector3.Dot(finalMove, -lastWallNormal);
            // When the move points into the wall (a positive dot with the inward normal), that
            // component is subtracted and the rest remains. For example, (2,0,0) against normal
            // (-1,0,0) becomes (0,0,0).
            if (dotProduct > 0)
            {
                // Вычитаем проекцию на нормаль стены - это убирает отталкивание
                finalMove -= -lastWallNormal * dotProduct;
            }
        }
        
        // Если есть активный горизонтальный импульс - добавляем его
        if (horizontalVelocity.sqrMagnitude > 0.1f)
        {
            finalMove += horizontalVelocity;
            // Плавное затухание импульса
            horizontalVelocity = Vector3.Lerp(horizontalVelocity, Vector3.zero, 1.5f * Time.deltaTime);
        }
        else
        {
            horizontalVelocity = Vector3.zero;
        }
        
        // Гравитация с Jump Cut
        if (!controller.isGrounded)
        {
            // Запоминаем скорость падения для расчёта урона
            lastFallSpeed = Mathf.Abs(verticalVelocity);
            
            float gravityMult = 1f;
            
            // Если отпустили кнопку прыжка во время подъёма - применяем jump cut
            if (jumpKeyReleased && verticalVelocity > minJumpVelocity)
            {
                gravityMult = jumpCutMultiplier;
            }
            
            verticalVelocity += gravity * gravityMult * Time.deltaTime;
        }
        else
        {
            // Приземление
            if (!wasGrounded && verticalVelocity < 0f)
            {
                CheckFallDamage();
                MakeNoise(20); // ШУМ ПРИ ПРИЗЕМЛЕНИИ
                OnLand?.Invoke();
                
                // Если это был прыжок (Charged Jump), сбрасываем флаг
                if (isLeaping)
                {
                    isLeaping = false;
                    horizontalVelocity = Vector3.zero; // Гасим остаток инерции
                }
            }
            
            // Holding a small downward speed keeps the controller pressed to the ground, so that
            // isGrounded stays true across frames.
            if (verticalVelocity < 0f)
                verticalVelocity = -2f;
                
            jumpKeyReleased = false;
        }
        
        finalMove.y = verticalVelocity;
        
        // Read by HandleMovement on the next frame as the previous frame's ground state. It must
        // be taken before controller.Move: taken after it, it always equals the isGrounded that
        // the next frame reads, and landing detection never sees the not-grounded-to-grounded
        // change.
        wasGrounded = controller.isGrounded;
        
        if (controller.enabled)
        {
            controller.Move(finalMove * Time.deltaTime);
        }
    }
    
    /// <summary>
    /// For example, landing at 20 with the threshold ≈ 12.65 gives (20 − 12.65) × 2.5 ≈ 18.4
    /// damage. lastFallSpeed is cleared either way.
    /// </summary>
    private void CheckFallDamage()
    {
        if (lastFallSpeed > fallSpeedThreshold)
        {
            float excessSpeed = lastFallSpeed - fallSpeedThreshold;
            float damage = excessSpeed * fallDamageMultiplier;
            TakeDamage(damage);
        }
        lastFallSpeed = 0f;
    }

    #endregion

    #region Jump System

    /// <summary>
    /// HandleJump turns Space into three actions: a walk jump on press while moving, a walk jump on
    /// a short tap while standing, or a charge after a 0.25 s hold while standing still. Releasing
    /// a charge launches it.
    /// </summary>
    private void HandleJump()
    {
        if (!controller.enabled || isInFlight) return;
        
        // === НАЖАТИЕ ===
        if (Input.GetKeyDown(KeyCode.Space))
        {
            jumpKeyHeld = true;
            jumpKeyReleased = false;
            jumpHoldTimer = 0f;
            
            // Мгновенный прыжок (Walk Jump) - только если двигается
            if (CanJump && !isExhausted && IsMoving)
            {
                PerformWalkJump();
            }
            else if (!CanJump)
            {
                // Буферизация прыжка
                jumpBufferCounter = jumpBufferTime;
            }
        }
        
        // === ОТПУСКАНИЕ ===
        if (Input.GetKeyUp(KeyCode.Space))
        {
            jumpKeyHeld = false;
            jumpKeyReleased = true;
            
            if (isCharging)
            {
                LaunchChargedJump();
            }
            else if (jumpHoldTimer < 0.25f && CanJump && !isExhausted && !IsMoving)
            {
                // Короткое нажатие на месте - обычный прыжок
                PerformWalkJump();
            }
        }
        
        // === УДЕРЖАНИЕ ===
        if (jumpKeyHeld)
        {
            jumpHoldTimer += Time.deltaTime;
            
            // Начинаем заряд после небольшой задержки на земле - только если НЕ двигается
            if (!isCharging && jumpHoldTimer >= 0.25f && controller.isGrounded && CanLeap && !isExhausted && !IsMoving)
            {
                BeginCharging();
            }
            
            // Продолжаем заряд
            if (isCharging)
            {
                // Progress is clamped at 1, so holding longer than chargeTime keeps the full
                // strength.
                chargeProgress = Mathf.Clamp01(chargeProgress + Time.deltaTime / chargeTime);
                chargeShakeTimer += Time.deltaTime * chargeShakeSpeed;
                
                // Отмена зарядки при движении
                if (rawMoveInput.sqrMagnitude > 0.1f)
                {
                    AbortCharging();
                }
            }
        }
    }
    
    /// <summary>
    /// Callers check CanJump and exhaustion. This method itself checks only the stamina cost.
    /// </summary>
    private void PerformWalkJump()
    {
        if (currentStamina < walkJumpStaminaCost) return;
        
        verticalVelocity = jumpStartVelocity;
        // Marking the jump used and emptying the coyote window stops a second jump until the next
        // landing.
        hasJumpedDuringCoyote = true;
        coyoteTimeCounter = 0;
        jumpKeyReleased = false; // Разрешаем применение jump cut
        
        currentStamina -= walkJumpStaminaCost;
        // Spending stamina delays regeneration by the full staminaRegenDelay.
        staminaRegenTimer = staminaRegenDelay;
        
        MakeNoise(15); // ШУМ ПРИ ПРЫЖКЕ
        
        OnJump?.Invoke();
    }
    
    /// <summary>
    /// This only starts the charge state. Progress and the visuals advance in HandleJump and
    /// HandleChargeEffects.
    /// </summary>
    private void BeginCharging()
    {
        isCharging = true;
        chargeProgress = 0f;
        chargeShakeTimer = 0f;
        
        OnStartCharge?.Invoke();
    }
    
    /// <summary>
    /// This clears the charge and its camera offsets immediately. It is used when movement input
    /// arrives and when external control takes over.
    /// </summary>
    private void AbortCharging()
    {
        isCharging = false;
        chargeProgress = 0f;
        currentChargeSquat = 0f;
        currentChargeShake = Vector3.zero;
        currentChargeTilt = 0f;
        
        OnCancelCharge?.Invoke();
    }

    private void LaunchChargedJump()
    {
        // Расход заряда
        currentLeapCharges--;
        
        // Запускаем таймер восстановления если был полон
        if (currentLeapCharges == maxLeapCharges - 1)
        {
            leapChargeRegenTimer = leapChargeRegenTime;
        }
        
        MakeNoise(25); // ШУМ ПРИ ПРЫЖКЕ
        
        // Проверяем есть ли предсказанная траектория
        bool hasTrajectory = trajectorySystem != null && trajectorySystem.IsReady;
        
        if (hasTrajectory)
        {
            activePathLength = trajectorySystem.PathLength;
            // The points are copied into a new array, so later changes to trajectorySystem.Path do
            // not affect this flight.
            activeFlightPath = new Vector3[activePathLength];
            for (int i = 0; i < activePathLength; i++)
            {
                activeFlightPath[i] = trajectorySystem.Path[i];
            }
            targetLandingPosition = trajectorySystem.LandingPosition;
            
            // Вычисляем полную длину пути
            totalPathLength = 0f;
            for (int i = 1; i < activePathLength; i++)
            {
                totalPathLength += Vector3.Distance(activeFlightPath[i - 1], activeFlightPath[i]);
            }
            // The floor of 0.1 keeps the division in ExecuteFlight defined when all points
            // coincide.
            totalPathLength = Mathf.Max(totalPathLength, 0.1f);
            
            distanceTraveled = 0f;
            isInFlight = true;
            isLeaping = true;
            // While in flight, HandleMovement skips gravity and impulses, so both are zeroed here.
            verticalVelocity = 0;
            horizontalVelocity = Vector3.zero;
        }
        else if (isCrouching)
        {
            // Присед + Space = прыжок (Leap)
            verticalVelocity = Mathf.Sqrt(2f * leapHeight * Mathf.Abs(gravity));
            // Дистанция зависит от заряда
            float dist = maxLeapDistance * chargeProgress;
            horizontalVelocity = transform.forward * (dist * 0.8f); // *0.8 для коррекции физики
            isLeaping = true;
        }
        else
        {
            // Стоя + Space = обычный прыжок (Charged Jump)
            verticalVelocity = Mathf.Lerp(standMinJumpForce, standMaxJumpForce, chargeProgress);
        }
        
        // All three kinds of launch use up the jump and clear the charge visuals immediately,
        // instead of letting them fade out.
        hasJumpedDuringCoyote = true;
        coyoteTimeCounter = 0;
        isCharging = false;
        chargeProgress = 0f;
        currentChargeSquat = 0f;
        currentChargeShake = Vector3.zero;
        currentChargeTilt = 0f;
        
        OnLeap?.Invoke();
    }

    #endregion

    #region Flight

    /// <summary>
    /// ExecuteFlight moves the controller along the copied path by distance, blends into the
    /// landing point over the final 10%, and ends the flight early if a steep surface lies ahead.
    /// </summary>
    private void ExecuteFlight()
    {
        // A path with fewer than two points cannot be interpolated, so the flight ends at once.
        if (activeFlightPath == null || activePathLength < 2)
        {
            CompleteFlight();
            return;
        }
        
        if (!controller.enabled)
        {
            return;
        }
        
        // Продвигаемся вдоль пути
        float moveStep = flightSpeed * Time.deltaTime;
        distanceTraveled += moveStep;
        
        // Нормализованная дистанция [0..1]
        float t = Mathf.Clamp01(distanceTraveled / totalPathLength);
        
        // Равномерная интерполяция по индексу
        float exactIndex = t * (activePathLength - 1);
        int index = Mathf.FloorToInt(exactIndex);
        float segmentT = exactIndex - index;
        
        // This keeps index + 1 within the array when t reaches 1.
        index = Mathf.Clamp(index, 0, activePathLength - 2);
        
        // Интерполируем между соседними точками пути
        Vector3 nextTarget = Vector3.Lerp(activeFlightPath[index], activeFlightPath[index + 1], segmentT);
        
        // При приближении к цели - плавная интерполяция в точку приземления
        if (t > 0.9f)
        {
            float blendFactor = (t - 0.9f) / 0.1f;
            nextTarget = Vector3.Lerp(nextTarget, targetLandingPosition, blendFactor);
        }
        
        // Вычисляем движение к следующей точке
        Vector3 moveDelta = nextTarget - transform.position;
        
        // Raycast-check перед движением
        if (moveDelta.sqrMagnitude > 0.001f)
        {
            Vector3 moveDir = moveDelta.normalized;
            // The cast reaches 0.1 past the target so that a wall just beyond this frame's step
            // also stops the flight.
            float moveDist = moveDelta.magnitude + 0.1f;
            if (CheckWallAhead(moveDir, moveDist))
            {
                CompleteFlight();
                return;
            }
        }
        
        // Move-based полёт
        controller.Move(moveDelta);
        
        // Достигли конца пути
        if (t >= 1f)
        {
            // Финальная коррекция позиции к targetLanding
            controller.Move(targetLandingPosition - transform.position);
            CompleteFlight();
        }
    }
    
    /// Raycast-check на препятствия
    private bool CheckWallAhead(Vector3 direction, float distance)
    {
        // The collider list is built on the first check and reused after that.
        if (selfColliders == null)
        {
            selfColliders = GetComponentsInChildren<Collider>();
        }
        
        // The sphere has radius 0.18 and starts 0.5 above the pivot. No layer mask is given, so
        // all layers take part.
        RaycastHit[] hits = Physics.SphereCastAll(
            transform.position + Vector3.up * 0.5f,
            0.18f,
            direction,
            distance
        );
        
        foreach (var hit in hits)
        {
            bool isOurCollider = false;
            foreach (var col in selfColliders)
            {
                if (hit.collider == col)
                {
                    isOurCollider = true;
                    break;
                }
            }
            if (isOurCollider) continue;
            
            // A hit whose normal is more than 65° from straight up counts as a wall and ends the
            // flight. Floors and gentler slopes are ignored.
            float angle = Vector3.Angle(hit.normal, Vector3.up);
            if (angle > 65f)
            {
                return true;
            }
        }
        
        return false;
    }
    
    /// Завершение полёта - восстановление физики
    private void CompleteFlight()
    {
        isInFlight = false;
        isLeaping = false;
        activeFlightPath = null;
        verticalVelocity = -2f;
        horizontalVelocity = Vector3.zero;
        
        OnLand?.Invoke();
    }

    #endregion

    #region Damage & Combat

    public void TakeDamage(float amount)
    {
        if (isDead) return;
        
        // Используем боевую систему если есть блокировка
        var combatSystem = GetComponent<PlayerCombatSystem>();
        if (combatSystem != null)
        {
            amount = combatSystem.HandleDamage(amount);
        }
        
        if (amount > 0)
        {
            currentHealth -= amount;
            healthRegenTimer = healthRegenDelay;
            
            OnDamageTaken?.Invoke(amount);
            // For example, 20 damage × 0.02 gives 0.4 shake. Very small or very large hits are
            // held between 0.1 and 1.5.
            TriggerDamageShake(amount * damageShakeMultiplier);
            
            // Health is held at 0, and Die runs once because it checks isDead.
            if (currentHealth <= 0)
            {
                currentHealth = 0;
                Die();
            }
        }
    }
    
    public void Heal(float amount)
    {
        // Healing at full health raises no OnHeal. An overheal is capped at maxHealth.
        if (isDead || currentHealth >= maxHealth) return;
        
        currentHealth += amount;
        if (currentHealth > maxHealth) currentHealth = maxHealth;
        
        OnHeal?.Invoke();
    }
    
    /// <summary>
    /// A new hit replaces the current shake strength and restarts the full duration, instead of
    /// adding to it.
    /// </summary>
    public void TriggerDamageShake(float strength)
    {
        currentShakeMagnitude = Mathf.Clamp(strength, 0.1f, 1.5f);
        damageShakeTimer = damageShakeDuration;
    }

    #endregion

    #region Resources

    public void ConsumeStamina(float amount)
    {
        // While exhausted, further costs are ignored. Costs that leave stamina above 0 never set
        // exhaustion.
        if (isExhausted) return;
        
        currentStamina -= amount;
        staminaRegenTimer = staminaRegenDelay;
        
        if (currentStamina <= 0)
        {
            currentStamina = 0;
            isExhausted = true;
        }
    }
    
    public void RestoreStamina(float amount)
    {
        currentStamina += amount;
        if (currentStamina > maxStamina) currentStamina = maxStamina;
        
        // Restoring enough stamina to reach exhaustedThreshold ends exhaustion at once, without
        // the regen delay.
        if (isExhausted && currentStamina >= exhaustedThreshold)
        {
            isExhausted = false;
        }
        
        OnStaminaRestored?.Invoke();
    }
    
    public void RestoreLeapCharges(int amount)
    {
        // If the store is already full, nothing happens and no event is raised. Otherwise the
        // count is capped, and the refill timer is zeroed once the store is full.
        if (currentLeapCharges >= maxLeapCharges) return;
        
        currentLeapCharges += amount;
        if (currentLeapCharges > maxLeapCharges) currentLeapCharges = maxLeapCharges;
        
        if (currentLeapCharges == maxLeapCharges)
        {
            leapChargeRegenTimer = 0;
        }
        
        OnLeapChargeRestored?.Invoke();
    }
    
    /// <summary>
    /// SetMomentum replaces both velocity parts. The horizontal part then decays through
    /// HandleMovement's impulse handling, and the small upward move lifts the controller off the
    /// ground so that gravity applies on the next frame.
    /// </summary>
    public void SetMomentum(Vector3 velocity)
    {
        if (controller.enabled)
        {
            // Полная замена вертикальной и горизонтальной скорости (Drag & Throw)
            verticalVelocity = velocity.y;
            horizontalVelocity = new Vector3(velocity.x, 0, velocity.z);
            moveDirection = Vector3.zero; // Сбрасываем прогнозы
            
            // Форсируем небольшой подъем, чтобы отлепиться от земли
            controller.Move(Vector3.up * 0.05f);
        }
    }

    #endregion

    #region Noise & Slowdown

    /// <summary>
    /// A new slow replaces the current one instead of stacking. For example, factor 0.5 halves
    /// movement speed for the duration.
    /// </summary>
    public void ApplySlow(float duration, float factor)
    {
        slowTimer = duration;
        currentSlowFactor = factor;
        OnSlowStateChanged?.Invoke(true); // Включили замедление
    }
    
    /// <summary>
    /// A new impulse replaces the level even if it is quieter. For example, a landing at 20 shortly
    /// after a leap at 25 drops the level to 20.
    /// </summary>
    public void MakeNoise(float volume)
    {
        impulseNoiseLevel = volume;
        impulseNoiseTimer = 0.5f; // Короткий импульс
    }

    #endregion

    #region Death

    /// <summary>
    /// Die freezes all motion and charging, and keeps the current camera height as the starting
    /// point of the death fall.
    /// </summary>
    public void Die()
    {
        if (isDead) return;
        
        isDead = true;
        deathCameraY = currentCameraY;
        deathTiltProgress = 0f;
        
        // Сброс движения
        moveDirection = Vector3.zero;
        horizontalVelocity = Vector3.zero;
        verticalVelocity = 0;
        isInFlight = false;
        isLeaping = false;
        isCharging = false;
        chargeProgress = 0f;
        currentChargeSquat = 0f;
        currentChargeShake = Vector3.zero;
        currentChargeTilt = 0f;
        
        OnDeath?.Invoke();
    }
    
    /// <summary>
    /// Respawn restores health, stamina and the camera pose. Position, leap charges and the other
    /// timers are left as they are.
    /// </summary>
    public void Respawn()
    {
        isDead = false;
        currentHealth = maxHealth;
        currentStamina = maxStamina;
        currentCameraY = standCameraY;
        baseCameraY = standCameraY;
        deathCameraY = standCameraY;
        deathTiltProgress = 0f;
        xRotation = 0f;
        
        currentBobPosition = Vector3.zero;
        currentBobRotation = Vector3.zero;
        currentStrafeTilt = 0f;
        
        damageShakeOffset = Vector3.zero;
    }
    
    /// <summary>
    /// Both values ease toward their targets at a rate proportional to deltaTime. At speed 8 and 60
    /// fps the height closes about 13% of the gap per frame, and the roll closes half as fast.
    /// </summary>
    private void HandleDeathCamera()
    {
        if (!cameraHolder) return;
        
        // Камера падает до уровня пола
        deathCameraY = Mathf.Lerp(deathCameraY, deathCameraTargetY, deathCameraFallSpeed * Time.deltaTime);
        
        // Камера наклоняется (голова упала в бок)
        deathTiltProgress = Mathf.Lerp(deathTiltProgress, 1f, deathCameraFallSpeed * 0.5f * Time.deltaTime);
        float tiltZ = deathTiltProgress * deathCameraTiltAngle;
        
        // Применяем к камере
        cameraHolder.localPosition = new Vector3(0, deathCameraY, 0);
        // At full tilt the roll is 45°, and pitch gets an extra 0.3 × 45 = 13.5° downward.
        cameraHolder.localRotation = Quaternion.Euler(
            xRotation + (tiltZ * 0.3f), // немного вниз
            0f,
            tiltZ // наклон в бок
        );
    }

    #endregion

    #region Stamina

    private void HandleStamina()
    {
        // Running drains stamina per second and keeps pushing back the regen delay. Hitting 0 sets
        // exhaustion, which also stops running through IsRunning.
        if (IsRunning && !isExhausted)
        {
            currentStamina -= staminaDrain * Time.deltaTime;
            staminaRegenTimer = staminaRegenDelay;
            
            if (currentStamina <= 0)
            {
                currentStamina = 0;
                isExhausted = true;
            }
        }
        else if (!isCharging) // Не восстанавливаемся во время заряда
        {
            // The delay timer keeps counting below zero, so regeneration continues without a pause
            // once it has started. Recovery from exhaustion at the defaults takes 1 s of delay
            // plus 1.5 s to reach 15.
            staminaRegenTimer -= Time.deltaTime;
            
            if (staminaRegenTimer <= 0)
            {
                currentStamina = Mathf.Min(currentStamina + staminaRegen * Time.deltaTime, maxStamina);
                
                if (isExhausted && currentStamina >= exhaustedThreshold)
                {
                    isExhausted = false;
                }
            }
        }
    }

    #endregion

    #region Health Regeneration

    /// <summary>
    /// HandleHealth regenerates health once healthRegenDelay has passed since the last damage. At
    /// 0.5 per second, a recovery from 0 to 100 takes 200 s.
    /// </summary>
    private void HandleHealth()
    {
        if (isDead) return;
        
        // Медленная регенерация здоровья вне боя
        if (currentHealth < maxHealth)
        {
            healthRegenTimer -= Time.deltaTime;
            
            if (healthRegenTimer <= 0)
            {
                currentHealth += healthRegenRate * Time.deltaTime;
                currentHealth = Mathf.Min(currentHealth, maxHealth);
            }
        }
    }

    #endregion

    #region Leap Charges

    /// <summary>
    /// Charges return one at a time. The countdown restarts after each refill until the store is
    /// full, and is then zeroed.
    /// </summary>
    private void HandleLeapCharges()
    {
        if (currentLeapCharges < maxLeapCharges)
        {
            leapChargeRegenTimer -= Time.deltaTime;
            
            if (leapChargeRegenTimer <= 0)
            {
                currentLeapCharges++;
                OnLeapChargeRestored?.Invoke();
                
                leapChargeRegenTimer = currentLeapCharges < maxLeapCharges ? leapChargeRegenTime : 0;
            }
        }
    }

    #endregion

    #region Crouch & Camera

    private void HandleCrouch()
    {
        // Crouch is held rather than toggled, and it is re-read every frame from either key.
        isCrouching = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.C);
        
        float targetCameraY = isCrouching ? crouchCameraY : standCameraY;
        baseCameraY = Mathf.Lerp(baseCameraY, targetCameraY, crouchTransitionSpeed * Time.deltaTime);
        
        float targetHeight = isCrouching ? crouchHeight : standHeight;
        controller.height = Mathf.Lerp(controller.height, targetHeight, crouchTransitionSpeed * Time.deltaTime);
        // Keeping the center at half the height anchors the capsule's base at the transform
        // origin, so crouching shrinks the capsule from the top.
        controller.center = new Vector3(0, controller.height / 2f, 0);
    }
    
    /// <summary>
    /// Mouse X turns the whole body. Mouse Y only changes the stored pitch, which ApplyCamera
    /// applies to cameraHolder.
    /// </summary>
    private void HandleCameraRotation()
    {
        float mouseX = Input.GetAxisRaw("Mouse X") * mouseSensitivity;
        float mouseY = Input.GetAxisRaw("Mouse Y") * mouseSensitivity;
        
        xRotation = Mathf.Clamp(xRotation - mouseY, -verticalClamp, verticalClamp);
        transform.Rotate(Vector3.up * mouseX);
    }
    
    private void HandleCameraCollision()
    {
        if (!cameraHolder || !cameraTransform) return;
        
        // This is the camera's desired local point: the rest position plus bob, charge shake and
        // damage shake.
        Vector3 baseCamPos = cameraDefaultPos + currentBobPosition + currentChargeShake + damageShakeOffset;
        Vector3 parentPos = cameraHolder.position;
        Vector3 targetWorldPos = cameraHolder.TransformPoint(baseCamPos);
        
        Vector3 dir = targetWorldPos - parentPos;
        float dist = dir.magnitude;
        
        // A blocked ray places the camera, in world space, just before the hit. A clear ray eases
        // the local position back to the desired point at 20 per second.
        if (Physics.Raycast(parentPos, dir, out RaycastHit hit, dist, cameraObstacleLayer))
        {
            float hitDist = Mathf.Max(hit.distance - cameraClipOffset, 0.1f);
            cameraTransform.position = parentPos + dir.normalized * hitDist;
        }
        else
        {
            cameraTransform.localPosition = Vector3.Lerp(
                cameraTransform.localPosition, baseCamPos, 20f * Time.deltaTime);
        }
    }

    #endregion

    #region Effects

    private void HandleHeadBob()
    {
        if (!cameraTransform) return;
        
        // Bob and steps run only when moving on the ground, and not while charging or leaping.
        bool isMovingAndGrounded = IsMoving && controller.isGrounded;
        
        if (isMovingAndGrounded && !isCharging && !isLeaping)
        {
            bool running = IsRunning;
            float speed = running ? runBobSpeed : walkBobSpeed;
            float vert = running ? runBobVertical : walkBobVertical;
            float horiz = running ? runBobHorizontal : walkBobHorizontal;
            float tilt = running ? runTiltMultiplier : 1f;
            
            // Уменьшаем тряску при приседании
            if (isCrouching)
            {
                vert *= crouchBobMultiplier;
                horiz *= crouchBobMultiplier;
                tilt *= crouchBobMultiplier;
            }
            
            lastBobTimer = bobTimer;
            bobTimer += Time.deltaTime * speed;
            // The sideways sway uses sin(bobTimer). The vertical dip uses −|sin(2·bobTimer)|, so
            // the camera only moves down from rest.
            float bobTimer2 = bobTimer * 2f;
            
            targetBobPosition = new Vector3(
                Mathf.Sin(bobTimer) * horiz,
                -Mathf.Abs(Mathf.Sin(bobTimer2)) * vert,
                0f
            );
            
            targetBobRotation = new Vector3(
                Mathf.Sin(bobTimer2) * bobTiltForward * tilt,
                0f,
                Mathf.Sin(bobTimer) * bobTiltSide * tilt
            );
            
            // Шаги (ловим пересечение нуля)
            bool step1 = Mathf.Sin(lastBobTimer) < 0f && Mathf.Sin(bobTimer) >= 0f;
            bool step2 = Mathf.Sin(lastBobTimer) > 0f && Mathf.Sin(bobTimer) <= 0f;
            if (step1 || step2) OnStep?.Invoke();
        }
        else
        {
            targetBobPosition = Vector3.zero;
            targetBobRotation = Vector3.zero;
            // When not bobbing, the phase eases back to 0 so that the next walk starts from rest.
            bobTimer = Mathf.Lerp(bobTimer, 0f, 6f * Time.deltaTime);
        }
        
        // The applied bob follows its target at bobSmoothing per second, which smooths starts and
        // stops.
        currentBobPosition = Vector3.Lerp(currentBobPosition, targetBobPosition, bobSmoothing * Time.deltaTime);
        currentBobRotation = Vector3.Lerp(currentBobRotation, targetBobRotation, bobSmoothing * Time.deltaTime);
    }
    
    private void HandleStrafeTilt()
    {
        float strafeInput = isCharging ? 0f : rawMoveInput.x;
        
        float angle;
        if (isCrouching)
            angle = strafeCrouchTiltAngle;
        else if (IsRunning)
            angle = strafeRunTiltAngle;
        else
            angle = strafeTiltAngle;
        
        // Input to the right (x = 1) rolls the camera by −angle, for example −5° when walking.
        float targetTilt = -strafeInput * angle;
        currentStrafeTilt = Mathf.Lerp(currentStrafeTilt, targetTilt, strafeTiltSpeed * Time.deltaTime);
    }
    
    /// <summary>
    /// HandleChargeEffects drives the squat, shake and roll from chargeProgress while charging, and
    /// eases all three back to zero otherwise.
    /// </summary>
    private void HandleChargeEffects()
    {
        if (isCharging)
        {
            // Приседание (зависит от стойки)
            float maxSquat = isCrouching ? crouchChargeSquat : standChargeSquat;
            float targetSquat = chargeProgress * maxSquat;
            currentChargeSquat = Mathf.Lerp(currentChargeSquat, targetSquat, 12f * Time.deltaTime);
            
            // Тряска
            float shakeMag = chargeProgress * chargeShakeIntensity;
            // Subtracting 0.5 centers each noise sample near zero. The X axis uses twice the
            // amplitude of Y.
            currentChargeShake = new Vector3(
                (Mathf.PerlinNoise(chargeShakeTimer, 0f) - 0.5f) * shakeMag * 2f,
                (Mathf.PerlinNoise(0f, chargeShakeTimer * 1.2f) - 0.5f) * shakeMag,
                0f
            );
            
            // Крен камеры
            currentChargeTilt = (Mathf.PerlinNoise(chargeShakeTimer * 0.8f, chargeShakeTimer) - 0.5f) * chargeProgress * 4f;
        }
        else
        {
            // Возврат к норме
            currentChargeSquat = Mathf.Lerp(currentChargeSquat, 0f, 10f * Time.deltaTime);
            currentChargeShake = Vector3.Lerp(currentChargeShake, Vector3.zero, 10f * Time.deltaTime);
            currentChargeTilt = Mathf.Lerp(currentChargeTilt, 0f, 10f * Time.deltaTime);
        }
    }
    
    /// <summary>
    /// The offset is a fresh random point each frame, scaled down linearly as the timer runs out.
    /// </summary>
    private void HandleDamageShake()
    {
        if (damageShakeTimer > 0)
        {
            damageShakeTimer -= Time.deltaTime;
            float t = damageShakeTimer / damageShakeDuration;
            damageShakeOffset = UnityEngine.Random.insideUnitSphere * currentShakeMagnitude * t;
        }
        else
        {
            damageShakeOffset = Vector3.zero;
        }
    }
    
    /// <summary>
    /// ApplyCamera sets the holder's height and rotation. Pitch is the mouse pitch plus bob pitch,
    /// and roll is the sum of bob, strafe tilt and charge tilt.
    /// </summary>
    private void ApplyCamera()
    {
        if (!cameraHolder || !cameraTransform) return;
        
        // The charge squat is subtracted from the stance height, and the result is held at or
        // above minCameraY.
        float targetY = Mathf.Max(baseCameraY - currentChargeSquat, minCameraY);
        currentCameraY = Mathf.Lerp(currentCameraY, targetY, 12f * Time.deltaTime);
        
        cameraHolder.localPosition = new Vector3(0, currentCameraY, 0);
        
        float pitch = xRotation + currentBobRotation.x;
        float roll = currentBobRotation.z + currentStrafeTilt + currentChargeTilt;
        cameraHolder.localRotation = Quaternion.Euler(pitch, 0, roll);
    }

    #endregion
}
