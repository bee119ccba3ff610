using UnityEngine;

/// <summary>
/// Кастомный курсор с контекстными иконками: веревка-кошка, захват предметов.
/// Курсор всегда в центре экрана (как в прицеливании).
/// Иконки показываются только при определенных условиях.
/// ВАЖНО: Реагирует только на предметы На ЭКРАНЕ, не за стенами!
/// </summary>
public class CursorSystem : MonoBehaviour
{
    [Header("=== ССЫЛКИ ===")]
    [SerializeField] private TongueGrappleSystem grappleSystem;
    [SerializeField] private Camera mainCamera;

    [Header("=== ТЕКСТУРЫ ===")]
    [Tooltip("Обычный курсор (можно оставить пустым, если не нужен в покое)")]
    [SerializeField] private Texture2D cursorTexture;
    [Tooltip("Иконка, когда висим на веревке")]
    [SerializeField] private Texture2D ropeTexture;
    [Tooltip("Иконка, когда смотрим на предмет")]
    [SerializeField] private Texture2D pickupTexture;

    [Header("=== РАЗМЕР И МАСШТАБ ===")]
    [SerializeField] private float baseSize = 64f;
    [Tooltip("Множитель размера при активации (статичное увеличение)")]
    [SerializeField] private float activeScaleMultiplier = 1.2f;

    [Header("=== ДЕТЕКЦИЯ И ПРЕПЯТСТВИЯ ===")]
    [SerializeField] private float detectionRange = 25f;
    [Tooltip("Слой предметов, на которые реагирует курсор")]
    [SerializeField] private LayerMask pickupLayer;
    [Tooltip("Слой стен/пола, которые перекрывают видимость предметов")]
    [SerializeField] private LayerMask obstacleLayer = 1;

    [Header("=== ЦВЕТА ===")]
    [SerializeField] private Color ropeColor = new Color(1f, 0.7f, 0.3f, 1f);
    [SerializeField] private Color pickupColor = new Color(0.3f, 1f, 0.5f, 1f);
    [SerializeField] private Color defaultColor = new Color(1f, 1f, 1f, 0.5f);

    [Header("=== АНИМАЦИЯ ===")]
    [SerializeField] private float fadeSpeed = 10f;
    [SerializeField] private float scaleSpeed = 10f;

    // Состояние
    private bool isVisible;
    private bool isOnRope;
    private bool isHoveringPickup;
    private float currentAlpha;
    private float currentScale = 1f;
    private Color currentColor = Color.white;
    private Texture2D activeTexture;

    // Публичное состояние
    public bool IsVisible => isVisible;
    public bool IsOnRope => isOnRope;
    public bool IsHoveringPickup => isHoveringPickup;

    void Start()
    {
        CacheReferences();
        activeTexture = cursorTexture;
        currentColor = defaultColor;
    }

    void Update()
    {
        DetectConditions();
        UpdateAnimation();
    }

    void OnGUI()
    {
        DrawCursor();
    }

    /// <summary>
    /// Кэшируем ссылки на компоненты.
    /// </summary>
    void CacheReferences()
    {
        if (grappleSystem == null)
        {
            grappleSystem = FindFirstObjectByType<TongueGrappleSystem>();
        }
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }
    }

    /// <summary>
    /// Определяет, нужно ли показывать иконку и какую именно.
    /// </summary>
    void DetectConditions()
    {
        // Both flags are cleared every frame, so a frame that returns early below never leaves a
        // stale rope or pickup state behind.
        isOnRope = false;
        isHoveringPickup = false;

        // Не показываем при активном захвате
        if (grappleSystem != null)
        {
            // While an item or enemy is being pulled the cursor hides, and the rope and pickup
            // checks are skipped for this frame.
            if (grappleSystem.IsPullingItem || grappleSystem.IsPullingEnemy)
            {
                isVisible = false;
                return;
            }
        }

        // Проверяем условие веревки
        if (CheckRopeHanging())
        {
            isOnRope = true;
        }

        // Проверяем условие предмета (только если не на веревке)
        if (!isOnRope && CheckPickupHover())
        {
            isHoveringPickup = true;
        }

        isVisible = isOnRope || isHoveringPickup;
    }

    /// <summary>
    /// Условие: висим на точке захвата (но не тащим).
    /// </summary>
    bool CheckRopeHanging()
    {
        if (grappleSystem == null) return false;
        
        return grappleSystem.IsGrappling && 
               !grappleSystem.IsPullingItem && 
               !grappleSystem.IsPullingEnemy;
    }

    /// <summary>
    /// Условие: смотрим на предмет, который можно захватить.
    /// ВАЖНО: Луч также проверяет стены - если между курсором и предметом есть стена,
    /// то курсор не показывается!
    /// </summary>
    bool CheckPickupHover()
    {
        if (mainCamera == null) return false;

        Ray ray = new Ray(mainCamera.transform.position, mainCamera.transform.forward);
        
        // Комбинируем слои: pickupLayer ИЛИ obstacleLayer (чтобы найти, что первым пересекает луч)
        LayerMask combinedMask = pickupLayer | obstacleLayer;
        
        if (Physics.Raycast(ray, out RaycastHit hit, detectionRange, combinedMask))
        {
            // Первым попали в pickup - показываем курсор
            if ((pickupLayer.value & (1 << hit.collider.gameObject.layer)) != 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Плавная анимация цвета, размера, прозрачности.
    /// </summary>
    void UpdateAnimation()
    {
        float dt = Time.deltaTime;

        // Прозрачность по состоянию
        float targetAlpha = isVisible ? 1f : 0f;

        // Плавно меняем прозрачность
        currentAlpha = Mathf.Lerp(currentAlpha, targetAlpha, fadeSpeed * dt);

        // Цвет по состоянию (веревка имеет приоритет над предметом)
        Color targetColor = defaultColor;
        if (isOnRope)
        {
            targetColor = ropeColor;
        }
        else if (isHoveringPickup)
        {
            targetColor = pickupColor;
        }

        // Плавно меняем цвет
        currentColor = Color.Lerp(currentColor, targetColor, fadeSpeed * dt);

        // Плавно увеличиваем размер при активации (СТАТИЧНЫЙ множитель)
        float targetScale = isVisible ? activeScaleMultiplier : 1f;
        currentScale = Mathf.Lerp(currentScale, targetScale, scaleSpeed * dt);

        // Текстура по состоянию
        UpdateActiveTexture();
    }

    /// <summary>
    /// Выбираем текстуру в зависимости от состояния.
    /// </summary>
    void UpdateActiveTexture()
    {
        // A state texture that is left unassigned falls back to cursorTexture, so a missing icon
        // still shows the base cursor, in the state's colour.
        if (isOnRope && ropeTexture != null)
        {
            activeTexture = ropeTexture;
        }
        else if (isHoveringPickup && pickupTexture != null)
        {
            activeTexture = pickupTexture;
        }
        else
        {
            activeTexture = cursorTexture;
        }
    }

    /// <summary>
    /// Отрисовываем курсор в центре экрана.
    /// </summary>
    void DrawCursor()
    {
        // Below 0.01 alpha nothing is drawn, so a faded cursor costs no draw call; with no texture
        // at all the cursor is never drawn.
        if (currentAlpha < 0.01f || activeTexture == null) return;

        float sizeWithScale = baseSize * currentScale;

        // Top-left corner of a square centred on screen: 1920 wide with size 64*1.2=76.8 gives x =
        // 921.6.
        float cornerX = (Screen.width - sizeWithScale) / 2f;
        float cornerY = (Screen.height - sizeWithScale) / 2f;

        // Применяем цвет с прозрачностью
        Color colorWithAlpha = currentColor;
        colorWithAlpha.a = currentAlpha;
        GUI.color = colorWithAlpha;

        Rect cursorRect = new Rect(cornerX, cornerY, sizeWithScale, sizeWithScale);
        GUI.DrawTexture(cursorRect, activeTexture, ScaleMode.ScaleToFit);

        // GUI.color is global IMGUI state, so it is reset here, otherwise any later OnGUI draw
        // this frame would pick up the cursor tint.
        GUI.color = Color.white;
    }
}
