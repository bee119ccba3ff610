/*
 * Drives a stealth indicator icon from the StealthManager each frame. It picks a sprite, colour
 * and opacity for one of three states (detected, suspicious or hidden) and eases the icon colour
 * and group opacity toward them. Update does nothing if no manager was found in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class StealthUI : MonoBehaviour
{
    [Header("=== КОМПОНЕНТЫ ===")]
    [SerializeField] private Image stealthIcon;
    [SerializeField] private CanvasGroup group;

    [Header("=== СПРАЙТЫ ===")]
    [SerializeField] private Sprite hiddenSprite;
    [SerializeField] private Sprite suspiciousSprite;
    [SerializeField] private Sprite detectedSprite;

    [Header("=== ЦВЕТА ===")]
    [SerializeField] private Color hiddenColor = new Color(1f, 1f, 1f, 1f);
    [SerializeField] private Color suspiciousStartColor = new Color(1f, 1f, 0.5f, 1f);
    [SerializeField] private Color suspiciousEndColor = new Color(1f, 0.5f, 0f, 1f);
    [SerializeField] private Color detectedColor = new Color(1f, 0f, 0f, 1f);

    [Header("=== ПРОЗРАЧНОСТЬ ===")]
    [SerializeField] private float idleAlpha = 0.3f;
    [SerializeField] private float activeAlpha = 1f;

    [Header("=== АНИМАЦИЯ ===")]
    [SerializeField] private float colorSpeed = 5f;
    [SerializeField] private float fadeSpeed = 5f;

    private StealthManager manager;

    void Start()
    {
        // A scene search is the fallback when Instance yields nothing.
        manager = StealthManager.Instance;
        if (!manager)
            manager = FindFirstObjectByType<StealthManager>();

        if (group)
            group.alpha = idleAlpha;
    }

    void Update()
    {
        if (!manager || !stealthIcon)
            return;

        float awareness = manager.MaxAwareness;
        Color targetColor;
        Sprite targetSprite;
        float targetAlpha;

        // Detection wins over awareness, so a detected state always shows the detected sprite and
        // colour.
        if (manager.IsDetected)
        {
            targetSprite = detectedSprite;
            targetColor = detectedColor;
            targetAlpha = activeAlpha;
        }
        else if (awareness > 0.01f)
        {
            targetSprite = suspiciousSprite;
            // Awareness above 0.01 counts as suspicious, and Color.Lerp clamps it to 0..1; with
            // the default colours, 0.5 gives (1, 0.75, 0.25).
            targetColor = Color.Lerp(suspiciousStartColor, suspiciousEndColor, awareness);
            targetAlpha = activeAlpha;
        }
        else
        {
            targetSprite = hiddenSprite;
            targetColor = hiddenColor;
            targetAlpha = idleAlpha;
        }

        // A missing sprite leaves the icon showing its current sprite.
        if (targetSprite != null)
            stealthIcon.sprite = targetSprite;

        // Each frame closes about 8% of the colour gap at 60 fps with the default speed of 5, so
        // state changes blend in.
        stealthIcon.color = Color.Lerp(stealthIcon.color, targetColor, colorSpeed * Time.deltaTime);

        if (group)
            group.alpha = Mathf.Lerp(group.alpha, targetAlpha, fadeSpeed * Time.deltaTime);
    }
}
