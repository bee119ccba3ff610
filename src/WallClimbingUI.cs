/*
 * Drives the climbing HUD each frame from a WallClimbingSystem's state: a fading interaction
 * prompt, flat paw icons, a mode-toggle icon, and two markers that follow the paws' world
 * positions on screen. Initialize fills missing references and hides everything. It enables
 * updates only if a climbing system was found, which lets the update methods read it without null
 * checks. An active combat mode on the optional PlayerCombatSystem hides all four elements. Fades
 * and movement ease toward their targets with Lerp scaled by frame time.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI для системы лазания по стенам
/// Показывает иконку взаимодействия, состояние лапок и режим
/// </summary>
public class WallClimbingUI : MonoBehaviour
{
    [Header("=== ССЫЛКИ ===")]
    [SerializeField] private WallClimbingSystem climbingSystem;
    [SerializeField] private PlayerCombatSystem combatSystem;
    [SerializeField] private Camera mainCamera;
    
    [Header("=== ИКОНКА ВЗАИМОДЕЙСТВИЯ ===")]
    [SerializeField] private CanvasGroup interactionGroup;
    [SerializeField] private Image interactionIcon;
    [SerializeField] private Sprite defaultInteractionSprite;
    [Tooltip("Дополнительный запас дистанции для показа UI. Если 0 - покажет ровно на длине лап.")]
    [SerializeField] private float uiActivationDistanceOffset = 0f;
    
    [Header("=== ЛАПКИ UI ===")]
    [SerializeField] private RectTransform pawsContainer;
    [SerializeField] private Image leftPawOutline;
    [SerializeField] private Image rightPawOutline;
    [SerializeField] private Image leftPawSprite;
    [SerializeField] private Image rightPawSprite;
    
    [Header("=== ЦВЕТА ===")]
    [SerializeField] private Color pawActiveColor = Color.white;
    [SerializeField] private Color pawGrippedColor = new Color(0.5f, 0.5f, 0.5f, 1f);
    
    [Header("=== РЕЖИМ (Q) ===")]
    [SerializeField] private CanvasGroup modeToggleGroup;
    [SerializeField] private Image modeIcon;
    [SerializeField] private Sprite climbModeSprite;
    [SerializeField] private Sprite cameraModeSprite;
    
    [Header("=== 3D ЛАПКИ ===")]
    [SerializeField] private RectTransform trackersContainer;
    [SerializeField] private RectTransform leftPaw3D;
    [SerializeField] private RectTransform rightPaw3D;
    [SerializeField] private Image leftPaw3DImage;
    [SerializeField] private Image rightPaw3DImage;
    
    [Header("=== СПРАЙТЫ ===")]
    [SerializeField] private Sprite pawOpenSprite;
    [SerializeField] private Sprite pawHoverSprite;
    [SerializeField] private Sprite pawClosedSprite;

    [Header("=== SCALING ===")]
    [SerializeField] private float minScale = 0.5f; 
    [SerializeField] private float maxScale = 1.3f; 
    [SerializeField] private float minScaleDist = 0.5f; // Дистанция, где начинается max размер (внизу)
    [SerializeField] private float maxScaleDist = 2.5f; // Дистанция, где заканчивается max размер (высоко вверх)
    
    [Header("=== АНИМАЦИЯ ===")]
    [SerializeField] private float fadeSpeed = 15f;
    [SerializeField] private float pawMoveSpeed = 20f;
    
    private RectTransform canvasRect;
    private bool isInitialized;
    
    void Start()
    {
        Initialize();
    }
    
    void Update()
    {
        if (!isInitialized) return;
        
        UpdateInteractionPrompt();
        UpdatePawsUI();
        UpdateModeToggle();
        Update3DPaws();
    }
    
    void Initialize()
    {
        if (!climbingSystem)
            climbingSystem = FindFirstObjectByType<WallClimbingSystem>();
            
        if (!combatSystem)
            combatSystem = FindFirstObjectByType<PlayerCombatSystem>();
            
        if (!mainCamera)
            mainCamera = Camera.main;
        
        // The parent canvas rect is the space WorldToCanvas maps into; without a canvas the 3D paw
        // markers drift to the canvas origin.
        var canvas = GetComponentInParent<Canvas>();
        if (canvas)
            canvasRect = canvas.GetComponent<RectTransform>();

        SetGroupAlpha(interactionGroup, 0f);
        SetGroupAlpha(modeToggleGroup, 0f);
        
        if (pawsContainer) pawsContainer.gameObject.SetActive(false);
        if (trackersContainer) trackersContainer.gameObject.SetActive(false);
        
        // Initialize runs only once from Start, so without a climbing system every Update is
        // skipped for good.
        isInitialized = climbingSystem != null;
    }
    
    /// <summary>
    /// Shows the prompt only out of combat, near a wall, not already climbing, and with the wall
    /// within paw reach. For example, with MaxPawStretch 1.2 and no offset, a distance of 1.25
    /// hides it even while IsNearWall is true.
    /// </summary>
    void UpdateInteractionPrompt()
    {
        bool inCombat = combatSystem != null && combatSystem.IsCombatMode;
        
        // Проверяем дистанцию
        float dist = climbingSystem.CurrentDistToWall;
        float maxStretch = climbingSystem.MaxPawStretch;
        
        // Показываем, если цель достижима (dist <= max + offset)
        bool isTargetReachable = dist <= (maxStretch + uiActivationDistanceOffset);
        
        bool show = !inCombat && climbingSystem.IsNearWall && !climbingSystem.IsClimbing && isTargetReachable;
        
        if (interactionGroup)
            interactionGroup.alpha = Mathf.Lerp(interactionGroup.alpha, show ? 1f : 0f, fadeSpeed * Time.deltaTime);
        
        // The sprite is refreshed only while shown, so during the fade-out the last wall's icon
        // stays visible.
        if (show && interactionIcon && climbingSystem.CurrentWall)
        {
             // Берем иконку из стены, или дефолтную из UI, если стена пустая
             if (climbingSystem.CurrentWall.InteractionIcon)
                interactionIcon.sprite = climbingSystem.CurrentWall.InteractionIcon;
             else
                interactionIcon.sprite = defaultInteractionSprite;
        }
    }
    
    /// <summary>
    /// While climbing, the paw icons stay visible at any distance; before climbing they need the
    /// same reach check as the prompt. The container switches on and off at once rather than
    /// fading; only the paw colors ease between gripped and free.
    /// </summary>
    void UpdatePawsUI()
    {
        bool inCombat = combatSystem != null && combatSystem.IsCombatMode;
        bool show = !inCombat && (climbingSystem.IsNearWall || climbingSystem.IsClimbing);

        // Дополнительная проверка дистанции
        if (show && !climbingSystem.IsClimbing)
        {
            if (climbingSystem.CurrentDistToWall > (climbingSystem.MaxPawStretch + uiActivationDistanceOffset))
            {
                show = false;
            }
        }

        if (pawsContainer) pawsContainer.gameObject.SetActive(show);
        
        if (show)
        {
            // ЛАПКИ
            if (leftPawSprite)
                leftPawSprite.color = Color.Lerp(leftPawSprite.color,
                    climbingSystem.LeftPawOnWall ? pawGrippedColor : pawActiveColor,
                    fadeSpeed * Time.deltaTime);
                    
            if (rightPawSprite)
                rightPawSprite.color = Color.Lerp(rightPawSprite.color,
                    climbingSystem.RightPawOnWall ? pawGrippedColor : pawActiveColor,
                    fadeSpeed * Time.deltaTime);
        }
    }
    
    /// <summary>
    /// The group fades with ShowModeToggle, while the icon sprite is set every frame from
    /// IsCameraMode, even when hidden.
    /// </summary>
    void UpdateModeToggle()
    {
        bool inCombat = combatSystem != null && combatSystem.IsCombatMode;
        bool show = !inCombat && climbingSystem.ShowModeToggle;
            
        if (modeToggleGroup)
            modeToggleGroup.alpha = Mathf.Lerp(modeToggleGroup.alpha, show ? 1f : 0f, fadeSpeed * Time.deltaTime);
            
        if (modeIcon)
            modeIcon.sprite = climbingSystem.IsCameraMode ? climbModeSprite : cameraModeSprite;
    }
    
    void SetGroupAlpha(CanvasGroup g, float a)
    {
        if (g) g.alpha = a;
    }
    
    /// <summary>
    /// The world-space paw markers appear only while climbing. While hidden, their positions and
    /// colors are not updated, so they resume from their old values when shown again.
    /// </summary>
    void Update3DPaws()
    {
        bool inCombat = combatSystem != null && combatSystem.IsCombatMode;
        bool shouldShow = !inCombat && climbingSystem.IsClimbing;
        
        if (trackersContainer) trackersContainer.gameObject.SetActive(shouldShow);
        
        if (!shouldShow) return;
        
        UpdateSinglePaw(leftPaw3D, leftPaw3DImage, climbingSystem.LeftPawWorldPos, climbingSystem.LeftPawOnWall, climbingSystem.LeftPawCanGrip);
        UpdateSinglePaw(rightPaw3D, rightPaw3DImage, climbingSystem.RightPawWorldPos, climbingSystem.RightPawOnWall, climbingSystem.RightPawCanGrip);
    }
    
    /// <summary>
    /// Moves one marker toward the paw's screen point, scales it by camera distance and picks its
    /// look. A gripping paw shows the closed sprite in the gripped color, and a paw able to grip
    /// shows the hover sprite in the active color. Otherwise the open sprite fades to transparent.
    /// The sprite swaps immediately while the color eases.
    /// </summary>
    void UpdateSinglePaw(RectTransform rt, Image img, Vector3 worldPos, bool onWall, bool canGrip)
    {
        if (!rt || !img) return;
        
        Vector2 targetPos = WorldToCanvas(worldPos);
        rt.anchoredPosition = Vector2.Lerp(rt.anchoredPosition, targetPos, pawMoveSpeed * Time.deltaTime);
        
        if (mainCamera != null)
        {
            float dist = Vector3.Distance(mainCamera.transform.position, worldPos);
            // The bounds are reversed so nearer means larger: with defaults, a paw 1.5 away gives
            // t = 0.5 and scale 0.9; 0.5 or closer gives 1.3, and 2.5 or farther gives 0.5.
            float t = Mathf.InverseLerp(maxScaleDist, minScaleDist, dist);
            float s = Mathf.Lerp(minScale, maxScale, t);
            rt.localScale = Vector3.one * s;
        }
        
        Sprite sprite;
        Color color;
        
        if (onWall)
        {
            sprite = pawClosedSprite;
            color = pawGrippedColor;
        }
        else if (canGrip)
        {
            sprite = pawHoverSprite;
            color = pawActiveColor;
        }
        else
        {
            sprite = pawOpenSprite;
            color = Color.clear;
        }
        
        img.sprite = sprite;
        img.color = Color.Lerp(img.color, color, fadeSpeed * Time.deltaTime);
    }
    
    Vector2 WorldToCanvas(Vector3 worldPos)
    {
        if (!mainCamera || !canvasRect) return Vector2.zero;
        
        Vector3 screenPos = mainCamera.WorldToScreenPoint(worldPos);
        
        // A negative z means the point is behind the camera, where the projected x and y do not
        // match a visible spot; the far-off position moves the marker out of view instead.
        if (screenPos.z < 0)
        {
            return new Vector2(-9999f, -9999f);
        }
        
        Vector2 localPoint;
        // A null camera is the form used for a Screen Space - Overlay canvas; the result is in the
        // canvas rect's local space, relative to its pivot.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvasRect, screenPos, null, out localPoint);
        return localPoint;
    }
}
