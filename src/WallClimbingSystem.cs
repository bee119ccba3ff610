using UnityEngine;

/// <summary>
/// Система лазания: мышь управляет лапками, WASD двигает тело вдоль стены.
/// Когда лапки ЗАХВАЧИЛИ стену — они держатся за точку захвата.
/// Когда лапки НЕ ЗАХВАЧИЛИ — они на стандартной дистанции от камеры, можно хватать.
/// </summary>
public class WallClimbingSystem : MonoBehaviour
{
    [SerializeField] private float detectionRange = 2.5f;
    [SerializeField] private float grabRange = 2.0f;
    [Tooltip("Максимальный угол взгляда для показа подсказок (45 градусов)")]
    [SerializeField] private float maxLookAngle = 45f;
    [Header("=== ДЕТЕКЦИЯ СТЕНЫ ===")]
    [SerializeField] private Transform playerCamera;
    [SerializeField] private LayerMask wallLayer;
    [Tooltip("Слои, которые блокируют хватание (обычные стены, пол, препятствия)")]
    [SerializeField] private LayerMask obstacleLayer = 1;
    [Tooltip("Расстояние, при котором используются упрощённые проверки")]
    [SerializeField] private float closeRangeThreshold = 0.8f;

    [Header("=== УПРАВЛЕНИЕ ===")]
    [SerializeField] private KeyCode toggleCameraModeKey = KeyCode.Q;
    [SerializeField] private KeyCode detachKey = KeyCode.Space;
    
    [Header("=== БУФЕР ВВОДА ===")]
    [Tooltip("Время буфера для захвата стены")]
    [SerializeField] private float grabInputBuffer = 0.2f;

    [Header("=== ССЫЛКИ ===")]
    [SerializeField] private PlayerCombatSystem combatSystem;

    [Header("=== ЛАПКИ (ПОЗИЦИЯ) ===")]
    [SerializeField] private float pawMoveSpeed = 25f;
    [SerializeField] private float pawGrabSpeed = 20f;
    [SerializeField] private float maxPawStretch = 1.5f;
    [SerializeField] private float cursorSensitivity = 15f;
    [SerializeField] private Vector3 leftHandRestOffset = new Vector3(-0.35f, -0.2f, 0.8f);
    [SerializeField] private Vector3 rightHandRestOffset = new Vector3(0.35f, -0.2f, 0.8f);
    
    [Header("=== ЛАЗАНЬЕ (WASD) ===")]
    [SerializeField] private float climbSpeed = 2.5f;
    [SerializeField] private float strafeSpeed = 2.5f;
    [SerializeField] private float movementSmoothing = 8f;
    [SerializeField] private float slideDownSpeed = 2f;
    [SerializeField] private float slipperySlideSpeed = 0.5f;
    
    [Header("=== ПОДТЯГИВАНИЕ (LEDGE CLIMB) ===")]
    [SerializeField] private float ledgeCheckDistance = 1.0f;
    [SerializeField] private float ledgeVaultForce = 8f;
    [SerializeField] private float ledgeForwardForce = 4f;
    
    [Header("=== ПРИВЯЗКА К СТЕНЕ ===")]
    [SerializeField] private float wallStickDistance = 0.5f;
    [SerializeField] private float bodyAnchorSpeed = 15f;
    [SerializeField] private float minWallDistance = 0.25f;
    [SerializeField] private float softPushSpeed = 3f;

    [Header("=== ОТСОЕДИНЕНИЕ ОТ СТЕНЫ ===")]
    [SerializeField] private float detachPushForce = 6f;
    [SerializeField] private float detachUpForce = 4f;
    [SerializeField] private float throwForceMultiplier = 1.5f;
    [SerializeField] private float minThrowVelocity = 1.5f;
    [SerializeField] private bool pushOnlyOnIntentionalDetach = true;

    [Header("=== КОЛЛИЗИЯ ===")]
    [SerializeField] private float gravity = 15f;
    [SerializeField] private float bodyRadius = 0.3f;

    [Header("=== СТАМИНА ===")]
    [SerializeField] private float staminaDrainPerSecond = 2f;
    [SerializeField] private float staminaDrainOnGrip = 2f;

    // Компоненты
    private PlayerController playerController;
    private CharacterController characterController;
    
    // Состояние
    private bool isNearWall;
    private bool isFacingWall;
    private bool isClimbing;
    private bool isCameraMode;
    private bool isInitialized;
    private ClimbableWall currentWall;
    private Vector3 wallNormal;
    private Vector3 wallHitPoint;
    
    // Захваты
    private bool leftPawGripped;
    private bool rightPawGripped;
    
    // Позиции лапок
    private Vector3 leftPawWorldPos;
    private Vector3 rightPawWorldPos;
    private Vector3 leftPawGripPoint;
    private Vector3 rightPawGripPoint;
    
    // Статус захвата стены
    private bool leftPawOnWall;
    private bool rightPawOnWall;
    
    // Статус наведения (можно ли захватить)
    private bool leftPawCanGrip;
    private bool rightPawCanGrip;
    
    // Виртуальный контроллер
    private Vector2 handCursorScreenPos;
    private Vector3 targetHandWorldPos;
    
    // Движение
    private Vector3 currentVelocity;
    private float currentSlide;
    
    // Input buffers
    private float leftGrabBufferTimer;
    private float rightGrabBufferTimer;

    private bool intentionalDetach;

    // === Свойства для UI ===
    public bool IsClimbing => isClimbing;
    public bool IsCameraMode => isCameraMode;
    public bool LeftPawOnWall => leftPawOnWall;
    public bool RightPawOnWall => rightPawOnWall;
    public Vector3 LeftPawWorldPos => leftPawWorldPos;
    public Vector3 RightPawWorldPos => rightPawWorldPos;
    public ClimbableWall CurrentWall => currentWall;
    public bool LeftPawCanGrip => leftPawCanGrip;
    public bool RightPawCanGrip => rightPawCanGrip;
    public bool ShowModeToggle => isClimbing && (leftPawOnWall || rightPawOnWall);
    
    // === ДЛЯ WallClimbingUI ===
    /// <summary>Игрок рядом со стеной И смотрит на неё.</summary>
    public bool IsNearWall => isNearWall && isFacingWall;
    
    /// <summary>Обе лапки захватили стену.</summary>
    public bool BothHandsGripped => leftPawOnWall && rightPawOnWall;
    
    /// <summary>Текущая дистанция до ближайшей стены.</summary>
    public float CurrentDistToWall
    {
        get
        {
            // Without a detected wall, MaxValue stands for "no wall", so any distance threshold
            // comparison fails.
            if (!isNearWall) return float.MaxValue;
            Vector3 bodyCenter = transform.position + Vector3.up;
            return Vector3.Distance(bodyCenter, wallHitPoint);
        }
    }
    
    /// <summary>Максимальный ход лапки.</summary>
    public float MaxPawStretch => maxPawStretch;

    // Events
    public event System.Action OnStartClimbing;
    public event System.Action OnStopClimbing;
    public event System.Action<bool> OnPawGrip;
    public event System.Action<bool> OnPawRelease;
    public event System.Action OnToggleCameraMode;
    public event System.Action OnPawTooFar;

    #region Unity Lifecycle

    private void Awake()
    {
        playerController = GetComponent<PlayerController>();
        characterController = GetComponent<CharacterController>();
    }

    private void Start()
    {
        Initialize();
    }

    private void Update()
    {
        if (!isInitialized) return;

        UpdateInputBuffers();

        // Combat mode overrides climbing. The stop counts as non-intentional, so it never applies
        // the Space push-off impulse.
        if (combatSystem != null && combatSystem.IsCombatMode)
        {
            if (isClimbing)
            {
                StopClimbing(intentional: false);
            }
            ResetHandPositions();
            return;
        }

        // The order matters. Input can end the climb or toggle camera mode before the cursor
        // target is computed. Paws move toward that target inside UpdateClimbing, and hover status
        // is then judged on the paw positions from this frame.
        if (isClimbing)
        {
            HandleClimbingInput();
            UpdateVirtualCursor();
            UpdateClimbing();
            CheckPawHoverStatus();
        }
        else
        {
            DetectWall();
            CheckStartClimbing();
            ResetHandPositions();
        }
    }

    #endregion

    #region Initialization

    private void Initialize()
    {
        if (playerCamera == null && Camera.main)
            playerCamera = Camera.main.transform;
        
        if (combatSystem == null)
            combatSystem = GetComponent<PlayerCombatSystem>();
        
        if (playerCamera == null)
        {
            Debug.LogError("[WallClimbingSystem] Camera not found!");
            return;
        }
        
        isInitialized = true;
    }

    /// <summary>
    /// Обработка буферов ввода для гибкого управления
    /// </summary>
    private void UpdateInputBuffers()
    {
        if (Input.GetMouseButtonDown(0)) leftGrabBufferTimer = grabInputBuffer;
        if (Input.GetMouseButtonDown(1)) rightGrabBufferTimer = grabInputBuffer;
        
        // A fresh press sets the timer and is then shortened by this same frame's delta, so a
        // click stays usable for about grabInputBuffer seconds (0.2 s by default) after it
        // happens. The timer can end slightly below zero, which every reader treats as expired.
        if (leftGrabBufferTimer > 0) leftGrabBufferTimer -= Time.deltaTime;
        if (rightGrabBufferTimer > 0) rightGrabBufferTimer -= Time.deltaTime;
    }

    #endregion

    #region Wall Detection

    private void DetectWall()
    {
        isNearWall = false;
        isFacingWall = false;
        currentWall = null;

        // Увеличенная зона детекции — 5 лучей для большей устойчивости
        Vector3 bodyPos = transform.position + Vector3.up * 1f;
        Vector3[] rayOrigins = {
            playerCamera.position,                          // Из камеры
            playerCamera.position + Vector3.down * 0.3f,   // Из камеры вниз
            playerCamera.position + Vector3.up * 0.2f,     // Из камеры вверх
            bodyPos,                                        // Из центра тела
            bodyPos + Vector3.up * 0.5f                     // Из верхней части тела
        };
        
        Vector3[] directions = {
            playerCamera.forward,
            (playerCamera.forward + Vector3.down * 0.2f).normalized,
            (playerCamera.forward + Vector3.up * 0.2f).normalized,
            playerCamera.forward,  // Из центра тела — прямо
            playerCamera.forward   // Из верхней части тела
        };
        
        float[] ranges = {
            detectionRange,
            detectionRange,
            detectionRange,
            detectionRange * 0.8f,  // Чуть короче для тела
            detectionRange * 0.8f
        };

        for (int i = 0; i < rayOrigins.Length; i++)
        {
            if (Physics.Raycast(rayOrigins[i], directions[i], out RaycastHit hit, ranges[i], wallLayer))
            {
                // Проверяем, что нет препятствий перед стеной
                if (Vector3.Distance(rayOrigins[i], hit.point) > 0.3f)
                {
                    if (Physics.Linecast(rayOrigins[i], hit.point, obstacleLayer))
                    {
                        continue; // Препятствие перед стеной
                    }
                }

                var climbable = hit.collider.GetComponentInParent<ClimbableWall>();
                if (climbable != null)
                {
                    isNearWall = true;
                    currentWall = climbable;
                    wallNormal = hit.normal;
                    wallHitPoint = hit.point;

                    float angle = Vector3.Angle(playerCamera.forward, -wallNormal);
                    if (angle <= maxLookAngle)
                    {
                        isFacingWall = true;
                    }
                    // The first ray that reaches a ClimbableWall wins, so the order of rayOrigins
                    // sets the priority. Camera rays come first, body rays last.
                    break;
                }
            }
        }
        
        // Дополнительная проверка — SphereCast вперёд для стен на пути
        if (!isNearWall)
        {
            Vector3 bodyCenter = transform.position + Vector3.up;
            if (Physics.SphereCast(bodyCenter, 0.3f, playerCamera.forward, out RaycastHit sphereHit, detectionRange, wallLayer))
            {
                var climbable = sphereHit.collider.GetComponentInParent<ClimbableWall>();
                if (climbable != null)
                {
                    isNearWall = true;
                    currentWall = climbable;
                    wallNormal = sphereHit.normal;
                    wallHitPoint = sphereHit.point;
                    
                    float angle = Vector3.Angle(playerCamera.forward, -wallNormal);
                    if (angle <= maxLookAngle) isFacingWall = true;
                }
            }
        }
    }

    private void CheckStartClimbing()
    {
        if (!isNearWall || !isFacingWall) return;
        if (playerController != null && playerController.IsExhausted) return;

        // Проверяем дистанцию до ТЕЛА, а не камеры
        // Когда крадёшься, камера ниже, но тело может быть ближе к стене
        float bodyDist = Vector3.Distance(transform.position + Vector3.up * 1f, wallHitPoint);
        
        // Также учитываем горизонтальную дистанцию
        Vector3 pos2D = new Vector3(transform.position.x, 0, transform.position.z);
        Vector3 wall2D = new Vector3(wallHitPoint.x, 0, wallHitPoint.z);
        float horizDist = Vector3.Distance(pos2D, wall2D);
        
        bool inRangeByBody = bodyDist <= grabRange;
        // The horizontal test is tighter than the body test. With grabRange 2.0, the feet must be
        // within 1.4 m of the hit point on the XZ plane.
        bool inRangeByHorizontal = horizDist <= grabRange * 0.7f;
        
        if (!inRangeByBody && !inRangeByHorizontal) return;

        // Left has priority. If both buttons are pressed or buffered, climbing always starts with
        // the left paw and the right buffer is left running.
        bool wantLeftGrip = Input.GetMouseButtonDown(0) || leftGrabBufferTimer > 0;
        bool wantRightGrip = Input.GetMouseButtonDown(1) || rightGrabBufferTimer > 0;

        // Независимый захват! Можно начать с любой руки
        if (wantLeftGrip)
        {
            StartClimbing(startWithLeft: true);
            // Clearing the buffer stops the same click from triggering a second grip on later
            // frames.
            leftGrabBufferTimer = 0; // Consume buffer
        }
        else if (wantRightGrip)
        {
            StartClimbing(startWithLeft: false);
            rightGrabBufferTimer = 0; // Consume buffer
        }
    }

    private void StartClimbing(bool startWithLeft)
    {
        isClimbing = true;
        isCameraMode = false;
        intentionalDetach = false;

        // The virtual cursor restarts at screen centre, so the free paws begin straight ahead of
        // the camera.
        handCursorScreenPos = new Vector2(Screen.width / 2f, Screen.height / 2f);
        ResetHandPositions();
        ResetGrips();

        currentVelocity = Vector3.zero;
        currentSlide = 0f;

        if (playerController != null)
        {
            playerController.IsExternalControl = true;
            playerController.IsCameraLocked = true;
        }

        // Независимый захват — схватываем выбранную лапку
        if (startWithLeft)
        {
            TryGripPaw(isLeft: true);
        }
        else
        {
            TryGripPaw(isLeft: false);
        }

        OnStartClimbing?.Invoke();
    }
    
    /// <summary>
    /// Сбрасывает все захваты (начало лазания или отвод камеры).
    /// </summary>
    private void ResetGrips()
    {
        leftPawGripped = false;
        rightPawGripped = false;
        leftPawOnWall = false;
        rightPawOnWall = false;
    }

    private void ResetHandPositions()
    {
        // Лапки следуют за камерой на комфортной дистанции
        leftPawWorldPos = playerCamera.TransformPoint(leftHandRestOffset);
        rightPawWorldPos = playerCamera.TransformPoint(rightHandRestOffset);
    }

    public void StopClimbing()
    {
        StopClimbing(intentional: false);
    }

    private void StopClimbing(bool intentional)
    {
        // Repeated calls are ignored, so the stop event and momentum happen once per climb.
        if (!isClimbing) return;

        intentionalDetach = intentional;
        isClimbing = false;
        ResetGrips();

        // MOMENTUM: Передаём импульс игроку при отлипании
        // Также учитываем, был ли игрок на полу (безопасное отсоединение)
        if (playerController != null)
        {
            playerController.IsExternalControl = false;
            playerController.IsCameraLocked = false;

            // Проверяем, находится ли игрок на полу или рядом с землёй
            bool wasNearGround = characterController.isGrounded || 
                                 Physics.Raycast(transform.position, Vector3.down, 0.5f);

            // Отталкиваем только при НАМЕРЕННОМ отлипании (Space)
            // И только если игрок НЕ на полу (не считаем удар об пол падением)
            if (intentional && !wasNearGround)
            {
                // Throw example: with currentVelocity at 2 m/s upward and the defaults, the
                // momentum is 3 m/s up plus 1.5 m/s along the wall normal.
                if (currentVelocity.magnitude > minThrowVelocity)
                {
                    // === БРОСОК — используем скорость движения ===
                    Vector3 releaseMomentum = currentVelocity * throwForceMultiplier;
                    // Добавляем немного отлёта от стены
                    releaseMomentum += wallNormal * 1.5f;
                    playerController.SetMomentum(releaseMomentum);
                }
                else
                {
                    // === СТАНДАРТНОЕ ОТСОЕДИНЕНИЕ ===
                    float pushMult = (currentWall != null && currentWall.IsSlippery) ? 0.5f : 1.0f;
                    // Example with a vertical wall and the defaults: (n + 0.3·up) normalised is
                    // about 0.96n + 0.29up. Times 6, plus 4·up, that gives about 5.75 m/s outward
                    // and 5.7 m/s up. On a slippery wall only the first term is halved.
                    Vector3 releaseMomentum = (wallNormal + Vector3.up * 0.3f).normalized * detachPushForce * pushMult 
                                            + Vector3.up * detachUpForce;
                    playerController.SetMomentum(releaseMomentum);
                }
            }
            else if (!pushOnlyOnIntentionalDetach && !wasNearGround)
            {
                // Мягкое отлипание без толчка
                Vector3 releaseMomentum = wallNormal * 1.0f;
                playerController.SetMomentum(releaseMomentum);
            }
        }

        OnStopClimbing?.Invoke();
    }

    #endregion

    #region Climbing Input (Левая/Правая кнопка мыши управляет соответствующей лапкой)

    private void HandleClimbingInput()
    {
        // Переключение режима камеры
        if (Input.GetKeyDown(toggleCameraModeKey))
        {
            // Пускаем переключать только если есть точка опоры
            if (leftPawOnWall || rightPawOnWall)
            {
                isCameraMode = !isCameraMode;
                if (isCameraMode)
                {
                    handCursorScreenPos = new Vector2(Screen.width / 2f, Screen.height / 2f);
                }
                OnToggleCameraMode?.Invoke();
            }
        }

        // This runs every climbing frame, so the camera stays locked exactly while camera mode is
        // off.
        if (playerController != null)
            playerController.IsCameraLocked = !isCameraMode;

        // Пробел — подтягивание (попробовать залезть)
        if (Input.GetKeyDown(detachKey))
        {
            // Space tries a ledge vault first. It only detaches when no ledge is found.
            if (TryLedgeVault())
            {
                return; // Успешно залезли!
            }
            
            // Нет выступа — отлипаем
            StopClimbing(intentional: true);
            return;
        }

        if (isCameraMode) return;

        // Захват/отпускание лапок
        HandlePawInput();
    }
    
    /// <summary>
    /// Проверяет наличие выступа над головой и запускает подтягивание.
    /// </summary>
    private bool TryLedgeVault()
    {
        Vector3 chestPos = transform.position + Vector3.up * 1.8f;
        
        // Проверяем, нет ли стены прямо перед грудью
        if (Physics.Raycast(chestPos, transform.forward, 1f, wallLayer))
            return false; // Стена спереди блокирует
        
        // Проверяем выступ: луч сверху вниз перед грудью
        Vector3 checkPoint = chestPos + transform.forward * ledgeCheckDistance + Vector3.up * 0.5f;
        
        if (Physics.Raycast(checkPoint, Vector3.down, out RaycastHit ledgeHit, 2f, wallLayer | obstacleLayer))
        {
            // Есть поверхность — залезаем!
            isClimbing = false;
            isCameraMode = false;
            ResetGrips();
            
            if (playerController != null)
            {
                playerController.IsExternalControl = false;
                playerController.IsCameraLocked = false;
                
                // Импульс вверх и вперёд
                Vector3 vaultMomentum = Vector3.up * ledgeVaultForce + transform.forward * ledgeForwardForce;
                playerController.SetMomentum(vaultMomentum);
            }
            
            OnStopClimbing?.Invoke();
            return true;
        }
        
        return false;
    }

    private void HandlePawInput()
    {
        // Захват левой лапки
        if (Input.GetMouseButtonDown(0))
        {
            TryGripPaw(isLeft: true);
        }
        // Отпускание левой лапки
        if (Input.GetMouseButtonUp(0))
        {
            // A release is only reported for a paw that is actually gripped, so clicks that failed
            // to grip produce no release event.
            if (leftPawGripped)
            {
                ReleasePaw(isLeft: true);
            }
        }
        
        // Захват правой лапки
        if (Input.GetMouseButtonDown(1))
        {
            TryGripPaw(isLeft: false);
        }
        // Отпускание правой лапки
        if (Input.GetMouseButtonUp(1))
        {
            if (rightPawGripped)
            {
                ReleasePaw(isLeft: false);
            }
        }
    }

    #endregion

    #region Virtual Hand Cursor

    private void UpdateVirtualCursor()
    {
        // В режиме камеры лапки тянутся прямо перед камерой
        if (isCameraMode)
        {
            // In camera mode the cursor is ignored, and free paws reach straight ahead at full
            // stretch.
            targetHandWorldPos = playerCamera.position + playerCamera.forward * maxPawStretch;
            return;
        }

        // Независимое управление лапками!
        float mouseX = Input.GetAxisRaw("Mouse X");
        float mouseY = Input.GetAxisRaw("Mouse Y");

        // The cursor accumulates raw mouse delta scaled to pixels. With sensitivity 15, one axis
        // unit moves it 15 px.
        handCursorScreenPos.x += mouseX * cursorSensitivity;
        handCursorScreenPos.y += mouseY * cursorSensitivity;

        // Ограничиваем курсор в пределах экрана
        handCursorScreenPos.x = Mathf.Clamp(handCursorScreenPos.x, 0, Screen.width);
        handCursorScreenPos.y = Mathf.Clamp(handCursorScreenPos.y, 0, Screen.height);

        // Рейкаст из экранной точки вперёд
        Camera cam = playerCamera.GetComponent<Camera>();
        if (cam == null) return;

        Ray cursorRay = cam.ScreenPointToRay(handCursorScreenPos);

        // The cursor ray only reaches maxPawStretch, so a wall hit is always within paw reach of
        // the camera.
        if (Physics.Raycast(cursorRay, out RaycastHit hit, maxPawStretch, wallLayer))
        {
            if (!Physics.Linecast(playerCamera.position, hit.point, obstacleLayer))
            {
                targetHandWorldPos = hit.point;
            }
            else
            {
                // Стоит препятствие — подтягиваем лапку чуть ближе
                targetHandWorldPos = cursorRay.GetPoint(maxPawStretch * 0.5f);
            }
        }
        else
        {
            targetHandWorldPos = cursorRay.GetPoint(maxPawStretch);
        }
    }

    /// <summary>
    /// Проверяет статус наведения для ОБЕИХ лапок раздельно.
    /// </summary>
    private void CheckPawHoverStatus()
    {
        if (isCameraMode)
        {
            leftPawCanGrip = false;
            rightPawCanGrip = false;
            return;
        }

        // A paw already on the wall never reports that it can grip.
        leftPawCanGrip = !leftPawOnWall && CheckOnePawHover(leftPawWorldPos);
        rightPawCanGrip = !rightPawOnWall && CheckOnePawHover(rightPawWorldPos);
    }
    
    /// <summary>
    /// Проверяет наведение для одной лапки.
    /// </summary>
    private bool CheckOnePawHover(Vector3 pawPos)
    {
        float dist = Vector3.Distance(playerCamera.position, pawPos);
        if (dist > maxPawStretch) return false;

        // БОЛЕЕ ЛИБЕРАЛЬНО вблизи стены — разрешаем захват почти всегда
        bool closeToWall = Vector3.Distance(transform.position + Vector3.up, wallHitPoint) < closeRangeThreshold;
        
        if (!closeToWall)
        {
            // Проверяем препятствие только если далеко от стены
            if (Physics.Linecast(playerCamera.position, pawPos, obstacleLayer))
                return false;
        }

        // Multi-point raycast для надёжного обнаружения стен
        Vector3 dirToPaw = (pawPos - playerCamera.position).normalized;
        
        // 1. Основной луч из камеры
        if (Physics.Raycast(playerCamera.position, dirToPaw, out RaycastHit hit1, dist + 0.5f, wallLayer))
            return true;
        
        // 2. SphereCast с увеличенным радиусом
        if (Physics.SphereCast(playerCamera.position, 0.15f, dirToPaw, out RaycastHit hit2, dist + 0.3f, wallLayer))
            return true;
        
        // 3. Вблизи стены — всегда можно
        if (closeToWall && currentWall != null)
            return true;

        return false;
    }

    /// <summary>
    /// Захватывает конкретную лапку по ссылке (РАЗДЕЛЬНЫЙ ЗАХВАТ левой/правой кнопки мыши).
    /// ЛЕВАЯ ЛАПКА = ЛЕВАЯ КНОПКА МЫШИ (mouseButton 0)
    /// ПРАВАЯ ЛАПКА = ПРАВАЯ КНОПКА МЫШИ (mouseButton 1)
    /// </summary>
    private void TryGripPaw(bool isLeft)
    {
        // Выбираем ТУ САМУЮ лапку, которая соответствует нажатой кнопке
        Vector3 currentPawPos = isLeft ? leftPawWorldPos : rightPawWorldPos;
        
        // When close to the wall, the hover test is skipped entirely and the grip goes straight to
        // the raycasts.
        bool closeToWall = Vector3.Distance(transform.position + Vector3.up, wallHitPoint) < closeRangeThreshold;

        if (!closeToWall && !CheckOnePawHover(currentPawPos))
        {
            OnPawTooFar?.Invoke();
            return;
        }

        // Луч из камеры напрямую к позиции лапки
        Vector3 gripPoint = Vector3.zero;
        bool hitSuccess = false;

        Vector3 dirToPaw = (currentPawPos - playerCamera.position).normalized;
        // Each successful cast here replaces wallNormal, which later steers wall attachment and
        // detach pushes.
        if (Physics.Raycast(new Ray(playerCamera.position, dirToPaw), out RaycastHit camHit, maxPawStretch + 0.5f, wallLayer))
        {
            gripPoint = camHit.point;
            wallNormal = camHit.normal;
            hitSuccess = true;
        }

        // Запасной луч вперёд
        if (!hitSuccess)
        {
            Vector3 forwardFrom = transform.position + Vector3.up * 1.2f;
            if (Physics.Raycast(forwardFrom, playerCamera.forward, out RaycastHit forwardHit, maxPawStretch + 0.5f, wallLayer))
            {
                gripPoint = forwardHit.point;
                wallNormal = forwardHit.normal;
                hitSuccess = true;
            }
        }

        // SphereCast как последний вариант
        if (!hitSuccess)
        {
            if (Physics.SphereCast(playerCamera.position, 0.2f, playerCamera.forward, out RaycastHit sphereHit, maxPawStretch, wallLayer))
            {
                gripPoint = sphereHit.point;
                wallNormal = sphereHit.normal;
                hitSuccess = true;
            }
        }
        
        // Если всё ещё не попали, но рядом со стеной — захватываем к общей точке стены
        if (!hitSuccess && closeToWall && currentWall != null)
        {
            // This last fallback keeps the previous wallNormal, because no new surface was hit.
            gripPoint = wallHitPoint;
            hitSuccess = true;
        }

        if (!hitSuccess)
        {
            OnPawTooFar?.Invoke();
            return;
        }

        // Успешный захват
        if (isLeft)
        {
            leftPawGripped = true;
            leftPawOnWall = true;
            leftPawGripPoint = gripPoint;
        }
        else
        {
            rightPawGripped = true;
            rightPawOnWall = true;
            rightPawGripPoint = gripPoint;
        }

        // Stamina multiplier from wall type
        float staminaMult = currentWall != null && currentWall.GripStrength > 0.01f ? (1f / currentWall.GripStrength) : 1f;
        if (playerController)
            playerController.ConsumeStamina(staminaDrainOnGrip * staminaMult);
        
        OnPawGrip?.Invoke(isLeft);
    }

    private void ReleasePaw(bool isLeft)
    {
        if (isLeft)
        {
            leftPawGripped = false;
            leftPawOnWall = false;
        }
        else
        {
            rightPawGripped = false;
            rightPawOnWall = false;
        }
        OnPawRelease?.Invoke(isLeft);
    }

    /// <summary>
    /// Обновляет позиции лапок РАЗДЕЛЬНО.
    /// Схваченные лапки держат позицию, свободные следуют за курсором.
    /// </summary>
    private void UpdatePawPositions()
    {
        // Левая лапка
        if (leftPawOnWall)
        {
            // The Lerp factor is speed times frame time. At 20 and 60 fps, about a third of the
            // remaining gap closes each frame, and the factor clamps at 1 for long frames.
            leftPawWorldPos = Vector3.Lerp(leftPawWorldPos, leftPawGripPoint, pawGrabSpeed * Time.deltaTime);
        }
        else
        {
            // Левая рука следует за курсором (немного левее центра)
            Vector3 target = targetHandWorldPos - playerCamera.right * 0.1f;
            leftPawWorldPos = Vector3.Lerp(leftPawWorldPos, target, pawMoveSpeed * Time.deltaTime);
        }

        // Правая лапка
        if (rightPawOnWall)
        {
            rightPawWorldPos = Vector3.Lerp(rightPawWorldPos, rightPawGripPoint, pawGrabSpeed * Time.deltaTime);
        }
        else
        {
            // Правая рука следует за курсором (немного правее центра)
            Vector3 target = targetHandWorldPos + playerCamera.right * 0.1f;
            rightPawWorldPos = Vector3.Lerp(rightPawWorldPos, target, pawMoveSpeed * Time.deltaTime);
        }
    }

    #endregion

    #region Climbing Physics

    private void UpdateClimbing()
    {
        // Paws move before the body, so the body step and stamina use this frame's grip state. The
        // fall check runs last and may end the climb.
        UpdatePawPositions();
        UpdatePlayerPosition();
        UpdateStamina();
        CheckFallConditions();
    }

    private void UpdatePlayerPosition()
    {
        Vector3 movement = Vector3.zero;

        // ОДНА лапка или ОБЕ?
        bool bothPawsOnWall = leftPawOnWall && rightPawOnWall;
        bool anyPawOnWall = leftPawOnWall || rightPawOnWall;

        // === WASD ЛАЗАНЬЕ ===
        float horizontal = Input.GetAxis("Horizontal");
        float vertical = Input.GetAxis("Vertical");

        // WASD moves the body only while both paws hold. With one paw, movement comes only from
        // sliding and wall attachment.
        if (bothPawsOnWall)
        {
            // Обе лапки — полный контроль (вверх/вниз + влево/вправо)
            if (Mathf.Abs(horizontal) > 0.01f || Mathf.Abs(vertical) > 0.01f)
            {
                Vector3 desiredMove = transform.up * vertical * climbSpeed
                                    + transform.right * horizontal * strafeSpeed;
                
                // БЫСТРАЯ проверка столкновений
                Vector3 testStep = desiredMove * Time.deltaTime;
                if (CanMove(testStep))
                {
                    movement = desiredMove;
                }
            }
        }

        // === ГРАВИТАЦИЯ / ВЫТАЛКИВАНИЕ ===
        if (!anyPawOnWall)
        {
            // КРИТИЧНО: Нет ни одной лапки на стене — падаем!
            currentSlide += gravity * Time.deltaTime;
            // The fall speed builds at gravity per second and is capped at 15 m/s.
            currentSlide = Mathf.Min(currentSlide, 15f);
            movement += Vector3.down * currentSlide;
        }
        else
        {
            // Есть хотя бы одна лапка на стене — соскальзывание
            currentSlide = slideDownSpeed;
            
            // Множитель скольжения зависит от сцепления (1.5 для одной лапки, 1 для двух)
            float slideRate = bothPawsOnWall ? 1f : 1.5f;
            
            // Доп. вниз при slippery стене
            if (currentWall != null && currentWall.IsSlippery)
            {
                Vector3 slideStep = Vector3.down * slipperySlideSpeed * slideRate * Time.deltaTime;
                if (CanMove(slideStep))
                {
                    movement += Vector3.down * slipperySlideSpeed * slideRate;
                }
            }
        }

        // === ПРИВЯЗКА К СТЕНЕ (удержание на дистанции) ===
        // Срабатывает только если хотя бы одна лапка на стене
        if (anyPawOnWall)
        {
            Ray wallRay = new Ray(transform.position + Vector3.up * 0.5f, -wallNormal);
            if (Physics.Raycast(wallRay, out RaycastHit wallHit, 3f, wallLayer))
            {
                float distanceToWall = wallHit.distance;
                wallNormal = wallHit.normal;
                
                if (distanceToWall > wallStickDistance)
                {
                    // Притягиваем к стене
                    float pullAmount = (distanceToWall - wallStickDistance) * bodyAnchorSpeed;
                    movement += -wallNormal * pullAmount;
                }
                else if (distanceToWall < minWallDistance)
                {
                    // Мягкое выталкивание (на случай если втиснулись)
                    float pushAmount = (minWallDistance - distanceToWall) * softPushSpeed;
                    movement += wallNormal * pushAmount;
                }
            }
        }

        // === ПРИМЕНЯЕМ ДВИЖЕНИЕ ===
        currentVelocity = Vector3.Lerp(currentVelocity, movement, movementSmoothing * Time.deltaTime);
        characterController.Move(currentVelocity * Time.deltaTime);
    }

    /// <summary>
    /// Проверяет, можно ли пройти в указанном направлении.
    /// </summary>
    private bool CanMove(Vector3 step)
    {
        Vector3 predictedCamPos = playerCamera.position + step;
        
        // Проверка коллизии на телу
        if (CheckBodyCollision(step.normalized, step.magnitude)) 
            return false;
        
        // Лапки не должны растягиваться дальше предела
        float maxDist = maxPawStretch + 0.05f;
        if (leftPawOnWall && Vector3.Distance(predictedCamPos, leftPawGripPoint) > maxDist)
            return false;
        if (rightPawOnWall && Vector3.Distance(predictedCamPos, rightPawGripPoint) > maxDist)
            return false;

        // Нельзя подняться выше самой высокой точки захвата
        if (step.y > 0f)
        {
            // The low starting value makes any real grip height replace it. The body may not rise
            // more than 0.1 m above the highest held grip point.
            float highestGrip = -999f;
            if (leftPawOnWall) highestGrip = Mathf.Max(highestGrip, leftPawGripPoint.y);
            if (rightPawOnWall) highestGrip = Mathf.Max(highestGrip, rightPawGripPoint.y);
            if (predictedCamPos.y > highestGrip + 0.1f)
                return false;
        }

        return true;
    }

    private bool CheckBodyCollision(Vector3 dir, float dist)
    {
        if (dist < 0.001f) return false;

        // The capsule spans ±40% of the controller height around its centre, with bodyRadius
        // instead of the controller radius.
        Vector3 p1 = transform.position + characterController.center + Vector3.up * (-characterController.height * 0.4f);
        Vector3 p2 = transform.position + characterController.center + Vector3.up * (characterController.height * 0.4f);

        if (Physics.CapsuleCast(p1, p2, bodyRadius, dir, out RaycastHit hit, dist + 0.1f, obstacleLayer))
        {
            // Hits on the wall being climbed never block movement.
            if (currentWall != null && hit.collider.gameObject == currentWall.gameObject)
                return false;

            // A surface facing within 45° of the current wall normal counts as part of the wall,
            // not as an obstacle.
            if (Vector3.Angle(hit.normal, wallNormal) < 45f)
                return false;

            return true;
        }
        return false;
    }

    private void UpdateStamina()
    {
        if (playerController != null)
        {
            // Подтягивание (только когда есть хотя бы одна лапка на стене)
            if (leftPawOnWall || rightPawOnWall)
            {
                // Stamina multiplier from wall type (higher GripStrength = lower drain)
                float staminaMult = currentWall != null && currentWall.GripStrength > 0.01f ? (1f / currentWall.GripStrength) : 1f;
                
                // Дополнительно влияет количество лапок: одна лапка = больше усталости
                if (!leftPawOnWall || !rightPawOnWall)
                    staminaMult *= 1.5f; // Одна лапка = +50% усталости
                
                playerController.ConsumeStamina(staminaDrainPerSecond * staminaMult * Time.deltaTime);
            }
        }
    }

    private void CheckFallConditions()
    {
        // Проверяем, есть ли хоть одна лапка на стене
        bool anyPawOnWall = leftPawOnWall || rightPawOnWall;
        
        // Падаем ТОЛЬКО если НИ ОДНОЙ лапки на стене
        if (!anyPawOnWall)
        {
            // With no paw on the wall, the climb ends as soon as the controller is grounded or
            // within 0.3 m of the ground. In mid-air it keeps falling in climbing state.
            if (characterController.isGrounded || 
                Physics.Raycast(transform.position, Vector3.down, 0.3f))
            {
                // Отлипаем случайно (не намеренно Space)
                StopClimbing();
                return;
            }
        }

        // Устали (требуется стамина на подтягивание)
        if (playerController != null && playerController.IsExhausted)
        {
            // Exhaustion ends the climb as non-intentional, so there is no push-off.
            StopClimbing();
        }
    }

    #endregion

    #region Gizmos

    private void OnDrawGizmos()
    {
        if (playerCamera == null) return;

        // Зона детекции
        Gizmos.color = new Color(0, 0, 1, 0.2f);
        Gizmos.DrawWireSphere(transform.position + Vector3.up, detectionRange);

        // Радиус досягаемости лап
        Gizmos.color = new Color(1, 0, 0, 0.3f);
        Gizmos.DrawWireSphere(transform.position + Vector3.up, maxPawStretch);

        // Направление к стене
        if (isNearWall)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(transform.position + Vector3.up, wallHitPoint);
            Gizmos.DrawSphere(wallHitPoint, 0.05f);
        }
    }

    #endregion
}
