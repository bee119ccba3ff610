/*
 * Runs the tongue-grapple crosshair and its input hints each frame. CheckStatus looks at the
 * grapple state, player exhaustion and a camera-forward raycast, and stores the result in
 * canGrapple, targetColor and targetScale. UpdateMainIcon then eases the icon toward those fields,
 * so the two must run in that order. The mouse and Space hint groups fade in only while grappling
 * outside combat mode, and each hint highlights while its button or key is held. Missing
 * references are filled from the scene in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class TongueGrappleUI : MonoBehaviour
{
    [Header("=== ССЫЛКИ ===")]
    [SerializeField] private TongueGrappleSystem grappleSystem;
    [SerializeField] private PlayerController player;
    [SerializeField] private Camera mainCamera;
    [SerializeField] private PlayerCombatSystem combatSystem;

    [Header("=== ИКОНКА ЯЗЫКА ===")]
    [SerializeField] private CanvasGroup uiGroup;
    [SerializeField] private Image iconFill;
    [SerializeField] private Image iconOutline;

    [Header("=== ПОДСКАЗКИ МЫШИ (LMB/RMB) ===")]
    [SerializeField] private CanvasGroup mouseHintsGroup;
    [SerializeField] private Image lmbIcon;
    [SerializeField] private Image rmbIcon;

    [Header("=== ПОДСКАЗКА SPACE (THROW/RELEASE) ===")]
    [SerializeField] private CanvasGroup spaceHintGroup;
    [SerializeField] private Image spaceIcon;

    [Header("=== ЦВЕТА ПОДСКАЗОК ===")]
    [SerializeField] private Color hintNormalColor = new Color(1f, 1f, 1f, 0.5f);
    [SerializeField] private Color hintPressedColor = Color.white;
    [SerializeField] private float hintScalePunch = 1.2f;

    [Header("=== ЦВЕТА ПРИЦЕЛА ===")]
    [SerializeField] private Color activeColor = Color.white;
    [SerializeField] private Color inactiveColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    [SerializeField] private Color grapplingColor = new Color(1f, 0.5f, 0.5f, 1f);
    [SerializeField] private Color exhaustedColor = new Color(1f, 0f, 0f, 0.5f);

    [Header("=== АНИМАЦИЯ ===")]
    [SerializeField] private float fadeSpeed = 10f;
    [SerializeField] private float scalePunch = 1.2f;

    [Header("=== ПРОВЕРКИ ===")]
    [SerializeField] private float maxDistance = 25f;
    [SerializeField] private LayerMask grappleLayer;
    [SerializeField] private LayerMask pickupLayer;
    [SerializeField] private LayerMask enemyLayer;
    [SerializeField] private LayerMask chestLayer;

    private bool canGrapple;
    private Color targetColor;
    private float targetScale = 1f;

    void Start()
    {
        if (grappleSystem == null)
            grappleSystem = FindFirstObjectByType<TongueGrappleSystem>();
        if (player == null)
            player = FindFirstObjectByType<PlayerController>();
        if (mainCamera == null)
            mainCamera = Camera.main;
        if (combatSystem == null)
            combatSystem = FindFirstObjectByType<PlayerCombatSystem>();
        
        // The crosshair starts fully visible, while both hint groups start hidden and fade in
        // later through Update.
        if (uiGroup)
            uiGroup.alpha = 1f;
        if (mouseHintsGroup)
            mouseHintsGroup.alpha = 0f;
        if (spaceHintGroup)
            spaceHintGroup.alpha = 0f;
    }

    void Update()
    {
        CheckStatus();
        UpdateMainIcon();
        UpdateMouseHints();
        UpdateSpaceHint();
    }

    void CheckStatus()
    {
        // An active grapple overrides exhaustion and the raycast, and returns before canGrapple is
        // touched.
        if (grappleSystem.IsGrappling)
        {
            targetColor = grapplingColor;
            targetScale = 1f;
            return;
        }

        if (player != null && player.IsExhausted)
        {
            targetColor = exhaustedColor;
            // Exhaustion shrinks the icon slightly below its rest size of 1.
            targetScale = 0.9f;
            canGrapple = false;
            return;
        }

        // The ray follows the camera's forward axis, so it tests what lies at screen centre within
        // maxDistance. Only the first collider hit is checked, so a nearer object on another layer
        // blocks a target behind it.
        Ray ray = new Ray(mainCamera.transform.position, mainCamera.transform.forward);
        if (Physics.Raycast(ray, out RaycastHit hit, maxDistance))
        {
            // The hit object's layer number becomes a single-bit mask to test against each
            // LayerMask; layer 8, for example, becomes 256 and matches any mask with that bit set.
            int hitLayer = 1 << hit.collider.gameObject.layer;
            if ((hitLayer & grappleLayer) != 0 ||
                (hitLayer & pickupLayer) != 0 ||
                (hitLayer & enemyLayer) != 0 ||
                (hitLayer & chestLayer) != 0)
            {
                canGrapple = true;
                targetColor = activeColor;
                targetScale = scalePunch;
                return;
            }
        }

        // Reached when nothing is hit or the hit is on none of the four layers.
        canGrapple = false;
        targetColor = inactiveColor;
        targetScale = 1f;
    }

    void UpdateMainIcon()
    {
        if (iconFill == null)
            return;

        iconFill.color = Color.Lerp(iconFill.color, targetColor, fadeSpeed * Time.deltaTime);

        Vector3 targetScaleVec = Vector3.one * targetScale;
        iconFill.rectTransform.localScale = Vector3.Lerp(iconFill.rectTransform.localScale, targetScaleVec, fadeSpeed * Time.deltaTime);

        if (iconOutline)
        {
            // The outline eases to opaque white while a target is in reach or a grapple runs, and
            // otherwise toward half-transparent white.
            bool shouldGlow = (canGrapple || grappleSystem.IsGrappling);
            iconOutline.color = Color.Lerp(iconOutline.color, shouldGlow ? Color.white : new Color(1f, 1f, 1f, 0.5f), fadeSpeed * Time.deltaTime);
        }
    }

    void UpdateMouseHints()
    {
        if (mouseHintsGroup == null)
            return;
        
        bool showHints = grappleSystem.IsGrappling;
        // Combat mode hides the hints even in the middle of a grapple.
        if (combatSystem != null && combatSystem.IsCombatMode)
            showHints = false;
            
        mouseHintsGroup.alpha = Mathf.Lerp(mouseHintsGroup.alpha, showHints ? 1f : 0f, fadeSpeed * Time.deltaTime);
        
        // While hidden, the icons keep their last colour and scale, so they reappear as they were
        // when the group faded out.
        if (!showHints) return;

        if (lmbIcon)
        {
            bool isLmb = Input.GetMouseButton(0);
            ApplyHintEffect(lmbIcon, isLmb);
        }

        if (rmbIcon)
        {
            bool isRmb = Input.GetMouseButton(1);
            ApplyHintEffect(rmbIcon, isRmb);
        }
    }

    void UpdateSpaceHint()
    {
        if (spaceHintGroup == null)
            return;
        
        bool showHint = grappleSystem.IsGrappling;
        if (combatSystem != null && combatSystem.IsCombatMode)
            showHint = false;
            
        spaceHintGroup.alpha = Mathf.Lerp(spaceHintGroup.alpha, showHint ? 1f : 0f, fadeSpeed * Time.deltaTime);
        
        if (showHint && spaceIcon)
        {
            bool isSpace = Input.GetKey(KeyCode.Space);
            ApplyHintEffect(spaceIcon, isSpace);
        }
    }

    /// <summary>
    /// Eases one hint at twice fadeSpeed: with the default 10 that is t = 20 * deltaTime, about
    /// 0.33 at 60 fps. Lerp clamps t at 1, so below 20 fps the change snaps in a single frame.
    /// </summary>
    private void ApplyHintEffect(Image img, bool pressed)
    {
        img.color = Color.Lerp(img.color, pressed ? hintPressedColor : hintNormalColor, fadeSpeed * 2f * Time.deltaTime);
        img.rectTransform.localScale = Vector3.Lerp(img.rectTransform.localScale, pressed ? Vector3.one * hintScalePunch : Vector3.one, fadeSpeed * 2f * Time.deltaTime);
    }
}
