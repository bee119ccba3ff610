/*
 * Moves a UI element on a damped spring so it lags and sways after camera turns and player
 * walking, and adds a walking bob, tilt, scale squash and jump or landing bumps. In each
 * LateUpdate, GatherInput turns camera rotation and movement input into a drifting target offset,
 * and the spring pulls currentPosition toward it. The bob, rotation and scale steps build on the
 * spring's velocity before ApplyTransform writes their sum over the base position captured at
 * start. DetectLanding runs last, so its impulses and squash show up on the following frame.
 * Public methods let other code reset, rebase or push the element.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Создает эффект инерции для UI элементов.
/// Использует пружинную физику для плавного отклика на движения камеры и персонажа.
/// </summary>
public class UIInertia : MonoBehaviour
{
    [Header("=== ИСТОЧНИКИ ДВИЖЕНИЯ ===")]
    [SerializeField] private Transform targetCamera;
    [SerializeField] private PlayerController playerController;

    // ==================== НАСТРОЙКИ ИНЕРЦИИ ОТ КАМЕРЫ ====================
    [Header("=== ИНЕРЦИЯ ОТ КАМЕРЫ ===")]
    [SerializeField] private float cameraHorizontalStrength = 120f;
    [SerializeField] private float cameraVerticalStrength = 60f;

    // ==================== НАСТРОЙКИ ИНЕРЦИИ ОТ ДВИЖЕНИЯ ====================
    [Header("=== ИНЕРЦИЯ ОТ ХОДЬБЫ ===")]
    [SerializeField] private float walkStrafeStrength = 45f;
    [SerializeField] private float walkForwardStrength = 25f;
    [SerializeField] private float runMultiplier = 1.8f;
    [SerializeField] private float crouchMultiplier = 0.4f;
    
    // ==================== НАСТРОЙКИ ПОКАЧИВАНИЯ ПРИ ХОДЬБЕ ====================
    [Header("=== ПОКАЧИВАНИЕ ПРИ ХОДЬБЕ ===")]
    [SerializeField] private bool enableWalkBob = true;
    [SerializeField] private float walkBobAmountX = 8f;
    [SerializeField] private float walkBobAmountY = 5f;
    [SerializeField] private float walkBobSpeed = 12f;
    [SerializeField] private float runBobMultiplier = 1.4f;
    
    // ==================== НАСТРОЙКИ ПРУЖИНЫ ====================
    [Header("=== ЭФФЕКТ ПРУЖИНЫ ===")]
    [SerializeField] private float springStiffness = 180f;
    [SerializeField] private float springDamping = 12f;
    [SerializeField] private float springMass = 1f;
    
    // ==================== НАСТРОЙКИ ВРАЩЕНИЯ ====================
    [Header("=== ВРАЩЕНИЕ (НАКЛОН) ===")]
    [SerializeField] private bool enableRotation = true;
    [SerializeField] private float rotationStrength = 3f;
    [SerializeField] private float maxRotation = 8f;
    
    // ==================== НАСТРОЙКИ ЭФФЕКТОВ ====================
    [Header("=== МАСШТАБИРОВАНИЕ ===")]
    [SerializeField] private bool enableScale = true;
    [SerializeField] private float scaleOnMove = 0.02f;
    [SerializeField] private float scaleSpeed = 8f;
    
    [Header("=== ОГРАНИЧЕНИЯ ===")]
    [SerializeField] private float maxHorizontalOffset = 80f;
    [SerializeField] private float maxVerticalOffset = 50f;
    
    [Header("=== ЭФФЕКТЫ ПРИ ПРЫЖКЕ ===")]
    [SerializeField] private float jumpSquashAmount = 0.15f;
    [SerializeField] private float landSquashAmount = 0.2f;
    [SerializeField] private float squashRecoverySpeed = 8f;
    
    // ==================== ВНУТРЕННИЕ ПЕРЕМЕННЫЕ ====================
    private RectTransform rectTransform;
    /// <summary>
    /// Anchored position captured at start, with every offset added on top of it; after moving the
    /// element by other means, call RefreshBasePosition.
    /// </summary>
    private Vector2 basePosition;
    
    /// <summary>
    /// Spring state: currentPosition chases targetPosition, and velocity is in UI units per second.
    /// </summary>
    private Vector2 currentPosition;
    private Vector2 velocity;
    private Vector2 targetPosition;
    
    /// <summary>
    /// Camera angles from the previous frame, used to turn rotation into per-frame deltas.
    /// </summary>
    private float lastYaw;
    private float lastPitch;
    
    private float walkBobTimer;
    private Vector2 walkBobOffset;
    
    private float currentRotation;
    private float targetRotation;
    
    private Vector3 currentScale;
    private Vector3 targetScale;
    
    /// <summary>
    /// Positive values widen and flatten the element and negative ones stretch it tall; UpdateScale
    /// decays the value toward zero.
    /// </summary>
    private float squashStretch;
    
    private bool wasGrounded;
    
    private bool isInitialized;

    // ==================== ИНИЦИАЛИЗАЦИЯ ====================
    void Start()
    {
        Initialize();
    }

    void Initialize()
    {
        rectTransform = GetComponent<RectTransform>();
        // Without a RectTransform, isInitialized stays false and LateUpdate does nothing from then
        // on.
        if (rectTransform == null)
        {
            Debug.LogError("[UIInertia] RectTransform не найден!");
            return;
        }
        
        basePosition = rectTransform.anchoredPosition;
        currentPosition = Vector2.zero;
        velocity = Vector2.zero;
        targetPosition = Vector2.zero;
        
        currentScale = Vector3.one;
        targetScale = Vector3.one;
        
        if (targetCamera == null)
        {
            Camera cam = Camera.main;
            if (cam != null)
            {
                targetCamera = cam.transform;
            }
        }
        
        if (playerController == null)
        {
            playerController = FindFirstObjectByType<PlayerController>();
        }
        
        // Seeding the last angles from the current camera keeps the first frame from reading the
        // camera's whole orientation as a sudden turn.
        if (targetCamera != null)
        {
            lastYaw = targetCamera.eulerAngles.y;
            lastPitch = targetCamera.eulerAngles.x;
        }
        
        if (playerController != null)
        {
            // Seeded so that a player who starts on the ground does not trigger a landing on the
            // first frame.
            wasGrounded = playerController.IsGrounded;
        }
        
        isInitialized = true;
    }

    // ==================== ОСНОВНОЙ ЦИКЛ ====================
    void LateUpdate()
    {
        // LateUpdate runs after every Update, so camera and player changes made this frame are
        // already in place when they are read.
        if (!isInitialized)
            return;
        
        GatherInput();
        
        // GatherInput comes first so the spring chases this frame's target; rotation and scale
        // then read the velocity the spring just produced.
        UpdateSpringPhysics();
        
        UpdateWalkBob();
        
        UpdateRotation();

        UpdateScale();
        
        ApplyTransform();
        
        DetectLanding();
    }

    // ==================== СБОР ВХОДНЫХ ДАННЫХ ====================
    private void GatherInput()
    {
        Vector2 inertiaInput = Vector2.zero;
        
        inertiaInput += GetCameraInertia();
        
        inertiaInput += GetWalkInertia();
        
        // The input is a rate, so the target moves by input times deltaTime and is then clamped to
        // the offset limits on each axis.
        targetPosition += inertiaInput * Time.deltaTime;
        
        targetPosition.x = Mathf.Clamp(targetPosition.x, -maxHorizontalOffset, maxHorizontalOffset);
        targetPosition.y = Mathf.Clamp(targetPosition.y, -maxVerticalOffset, maxVerticalOffset);
        
        // The target loses 2 * deltaTime of its value each frame, about 3% at 60 fps, so the
        // element settles back to centre once input stops.
        targetPosition = Vector2.Lerp(targetPosition, Vector2.zero, 2f * Time.deltaTime);
    }

    private Vector2 GetCameraInertia()
    {
        if (targetCamera == null)
            return Vector2.zero;
        
        float currentYaw = targetCamera.eulerAngles.y;
        float currentPitch = targetCamera.eulerAngles.x;
        
        // DeltaAngle takes the short way around, so a yaw step from 359 to 1 reads as +2 degrees
        // instead of -358.
        float deltaYaw = Mathf.DeltaAngle(lastYaw, currentYaw);
        float deltaPitch = Mathf.DeltaAngle(lastPitch, currentPitch);
        
        lastYaw = currentYaw;
        lastPitch = currentPitch;
        

        // The frame's turn becomes a rate at the 60 fps reference, so a turn of the same speed
        // sways the panel alike at any frame rate.
        float toRate = Time.deltaTime > 0f ? 1f / (60f * Time.deltaTime) : 0f;

        // At 60 fps a yaw step of +1 degree gives toRate 1 and -120 units per second, which moves
        // the target 2 units left in that frame.
        float horizontalInertia = -deltaYaw * toRate * cameraHorizontalStrength;
        float verticalInertia = deltaPitch * toRate * cameraVerticalStrength;
        
        return new Vector2(horizontalInertia, verticalInertia);
    }

    private Vector2 GetWalkInertia()
    {
        if (playerController == null)
            return Vector2.zero;
        
        // No walk push while airborne, standing still or charging; the target then only decays.
        if (!playerController.IsMoving || !playerController.IsGrounded)
            return Vector2.zero;
        
        if (playerController.IsCharging)
            return Vector2.zero;
        
        float horizontalInput = Input.GetAxisRaw("Horizontal");
        float verticalInput = Input.GetAxisRaw("Vertical");
        
        float speedMultiplier = 1f;
        // Running is checked before crouching, so a player flagged as both gets the run
        // multiplier.
        if (playerController.IsRunning)
        {
            speedMultiplier = runMultiplier;
        }
        else if (playerController.IsCrouching)
        {
            speedMultiplier = crouchMultiplier;
        }
        
        // Input is negated so the element trails opposite to the motion: holding right while
        // running gives -1 * 45 * 1.8 = -81 units per second.
        float strafeInertia = -horizontalInput * walkStrafeStrength * speedMultiplier;
        float forwardInertia = -verticalInput * walkForwardStrength * speedMultiplier;
        
        return new Vector2(strafeInertia, forwardInertia);
    }

    // ==================== ФИЗИКА ПРУЖИНЫ ====================
    private void UpdateSpringPhysics()
    {
        // A damped spring stepped with semi-implicit Euler: velocity updates first, and the new
        // velocity moves the position. With the defaults (stiffness 180, damping 12, mass 1) the
        // damping ratio is about 0.45, so the element overshoots a little before it settles.
        Vector2 displacement = currentPosition - targetPosition;
        
        Vector2 springForce = -springStiffness * displacement;
        
        Vector2 dampingForce = -springDamping * velocity;
        
        // A springMass of zero would divide by zero here.
        Vector2 acceleration = (springForce + dampingForce) / springMass;
        
        velocity += acceleration * Time.deltaTime;
        currentPosition += velocity * Time.deltaTime;
    }

    // ==================== ПОКАЧИВАНИЕ ПРИ ХОДЬБЕ ====================
    private void UpdateWalkBob()
    {
        if (!enableWalkBob || playerController == null)
        {
            walkBobOffset = Vector2.Lerp(walkBobOffset, Vector2.zero, 10f * Time.deltaTime);
            return;
        }
        
        if (playerController.IsMoving && playerController.IsGrounded && !playerController.IsCharging)
        {
            float speedMultiplier = 1f;
            if (playerController.IsRunning)
            {
                speedMultiplier = runBobMultiplier;
            }
            else if (playerController.IsCrouching)
            {
                // The crouch bob uses a fixed 0.6 factor, not crouchMultiplier.
                speedMultiplier = 0.6f;
            }
            
            walkBobTimer += Time.deltaTime * walkBobSpeed * speedMultiplier;
            
            // Over one 2π sine cycle of bobX, bobY, the negated absolute value of a double-speed
            // sine, dips four times and never rises above zero, so the element only bobs downward
            // from rest.
            float bobX = Mathf.Sin(walkBobTimer) * walkBobAmountX * speedMultiplier;
            float bobY = -Mathf.Abs(Mathf.Sin(walkBobTimer * 2f)) * walkBobAmountY * speedMultiplier;
            
            // Perlin noise adds a slow wobble of roughly ±1 unit horizontally and ±0.5 vertically,
            // so the pattern does not repeat exactly.
            bobX += Mathf.PerlinNoise(walkBobTimer * 0.5f, 0f) * 2f - 1f;
            bobY += Mathf.PerlinNoise(0f, walkBobTimer * 0.5f) * 1f - 0.5f;
            
            walkBobOffset = Vector2.Lerp(walkBobOffset, new Vector2(bobX, bobY), 15f * Time.deltaTime);
        }
        else
        {
            // Плавный возврат к нулю
            walkBobOffset = Vector2.Lerp(walkBobOffset, Vector2.zero, 8f * Time.deltaTime);
            if (walkBobTimer > 0)
            {
                // The timer eases back toward zero after walking stops, so the next steps start
                // near the beginning of the cycle.
                walkBobTimer = Mathf.Lerp(walkBobTimer, 0f, 5f * Time.deltaTime);
            }
        }
    }

    // ==================== ВРАЩЕНИЕ ====================
    private void UpdateRotation()
    {
        if (!enableRotation)
        {
            currentRotation = 0f;
            return;
        }
        
        // Tilt follows the spring's horizontal velocity: 200 units per second gives -200 * 3 *
        // 0.01 = -6 degrees, inside the default ±8 limit.
        targetRotation = -velocity.x * rotationStrength * 0.01f;
        targetRotation = Mathf.Clamp(targetRotation, -maxRotation, maxRotation);
        
        if (playerController != null && playerController.IsMoving && playerController.IsGrounded)
        {
            float strafe = Input.GetAxisRaw("Horizontal");
            // Strafing adds a further lean of -1.5 degrees at full right input with the default
            // strength, and the result is clamped again.
            targetRotation += -strafe * rotationStrength * 0.5f;
            targetRotation = Mathf.Clamp(targetRotation, -maxRotation, maxRotation);
        }
        
        currentRotation = Mathf.Lerp(currentRotation, targetRotation, 10f * Time.deltaTime);
    }

    // ==================== МАСШТАБИРОВАНИЕ ====================
    private void UpdateScale()
    {
        if (!enableScale)
        {
            currentScale = Vector3.one;
            return;
        }
        
        targetScale = Vector3.one;
        
        // At 1000 units per second and 0.02 the scale is 0.98.
        float movementFactor = 1f - velocity.magnitude * scaleOnMove * 0.001f;
        movementFactor = Mathf.Clamp(movementFactor, 0.9f, 1.1f);
        
        // Width changes half as much as height, in the opposite direction. At rest, a landing
        // value of 0.2 gives x 1.1 and y 0.8, and a jump value of -0.15 gives x 0.925 and y 1.15.
        targetScale.x = movementFactor + squashStretch * 0.5f;
        targetScale.y = movementFactor - squashStretch;
        
        squashStretch = Mathf.Lerp(squashStretch, 0f, squashRecoverySpeed * Time.deltaTime);
        
        currentScale = Vector3.Lerp(currentScale, targetScale, scaleSpeed * Time.deltaTime);
    }

    private void DetectLanding()
    {
        if (playerController == null)
            return;
        
        bool isGrounded = playerController.IsGrounded;
        
        // Only the frame where the grounded flag changes counts, and any change from grounded to
        // airborne is treated as a jump.
        if (isGrounded && !wasGrounded)
        {
            OnLand();
        }
        
        if (!isGrounded && wasGrounded)
        {
            OnJump();
        }
        
        wasGrounded = isGrounded;
    }

    private void OnLand()
    {
        squashStretch = landSquashAmount;
        // The kick goes into velocity rather than position, so the spring turns it into a downward
        // dip that swings back.
        velocity.y -= 50f;
    }

    private void OnJump()
    {
        squashStretch = -jumpSquashAmount;
        velocity.y += 30f;
    }

    // ==================== ПРИМЕНЕНИЕ ТРАНСФОРМАЦИИ ====================
    private void ApplyTransform()
    {
        // Rotation and scale are written only when enabled, so disabling them leaves the element
        // with whatever values it already has.
        Vector2 finalPosition = basePosition + currentPosition + walkBobOffset;
        rectTransform.anchoredPosition = finalPosition;
        
        if (enableRotation)
        {
            rectTransform.localRotation = Quaternion.Euler(0f, 0f, currentRotation);
        }
        
        if (enableScale)
        {
            rectTransform.localScale = currentScale;
        }
    }
    
    public void ResetInertia()
    {
        currentPosition = Vector2.zero;
        velocity = Vector2.zero;
        targetPosition = Vector2.zero;
        walkBobOffset = Vector2.zero;
        walkBobTimer = 0f;
        currentRotation = 0f;
        currentScale = Vector3.one;
        squashStretch = 0f;
        
        // Snaps the element back at once instead of waiting for the next LateUpdate.
        rectTransform.anchoredPosition = basePosition;
        rectTransform.localRotation = Quaternion.identity;
        rectTransform.localScale = Vector3.one;
    }
    
    public void RefreshBasePosition()
    {
        // Subtracts the current offsets so the next ApplyTransform keeps the element where it is:
        // with anchored x 100, spring offset 5 and bob 1, the base becomes 94.
        basePosition = rectTransform.anchoredPosition - currentPosition - walkBobOffset;
    }
    
    public void AddImpulse(Vector2 impulse)
    {
        // The impulse is added straight to velocity in units per second, with no deltaTime
        // scaling.
        velocity += impulse;
    }
    
    public void AddSquash(float amount)
    {
        // Adds to any squash already in progress.
        squashStretch += amount;
    }
}
